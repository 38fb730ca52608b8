using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;
using QiDataModel;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Compliance case that makes the tester send an ADC/auth packet during configuration, then
    /// checks its parameter and that power transfer ends. ExecuteTestcase must run before
    /// ValidateTest, since validation reads the capture it stores.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_016 : QiDataModel.QITestCases.iTestCase
    {
        //Implement Additional TestMethods as required

        #region Initialization ...Start

        //Must Declare TeldeVio.QI_TesterComm OR TeldeVio.QI_TesterQiCommCfg object
        //Must Declare TeldeVio.QI_TesterComm OR TeldeVio.QI_TesterQiCommCfg object
        private QI_TesterCommCfg m_ObjComm = null;    //ObjComm Corresponds to TeldeVio.QI_TesterComm
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        //Implement Additional Variable as required
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_016()
        {
            //m_ObjComm should be always set using the below API
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
            //Re-Initialize member elements as required
        }     
        #endregion


        #region ImplementInterface Methods
        public bool ExecuteTestcase()
        {
            bool bExecutionStatus = false;
            ////'#. Define Each TestCase steps as procedures in this file....(Atleast Two Procedures need to be defined (ExecuteProc() & ValidationProc()))
            ////'#. Execution steps will have detail GUI stepping....
            ////'#. Validation Steps will go about verifying the TestCase Execution ...(May or May Not have GUI stepping)
            ////'#.No  Execution status is expected to be returned from within the Proc .The ExecutionStatus will have to verified by the TestCase-Module overall execution logic
            ////'#. Each Test Case Step would  have a Sucessful validation result & a failed validation result--STEP-N-PASS & STEP-N-FAIL ------

            ////'***TD_8_2_6_TEST_PTX_CPX_CFG_ILL_016 : Set DE/auth.
            ////(may occur as part of ND7). If dlxsite−pkt rcd = ERR−PKT, raise illegal
            ////packet flag and clear the packet in 2 consecutive odd cycles beginning on
            ////or after the end of F_dlx_start beginning ping. Retry for up to 1 second if
            ////illegal termination criterion is not satisfied.

            ////'#. Set TestID to commObject at start of every testcase-- if any LOG File is to be generated
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            //'#. Call the RunTest Procedure....
             if (testCase.TestResultObject.m_IsSelected)
            {
                // The empty list is replaced at once by the bytes the tester library gives for
                // Illegal_ADC_AUTH. Unlike the other cases, no header byte is added here.
                List<byte> UnexpecpktBytes = new List<byte>();
                UnexpecpktBytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_ADC_AUTH);
                //Single Packet is Set
                ObjComm.StartTestCase_V_1_3((int)(PingType.DPing), CoilType.PTX, TeldeVio.SectionID.Sid8_TestFixture, false, true, UnexpecpktBytes, false, -1, true, 0, false, false, -1);
                //Place Coil Detection
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.PTX, true, true);
                
                // Holds the coil in place for 500 ms before the remove prompt, so there is time
                // for the configuration phase and the injected packet.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.PTX, true, true);
                // Waits up to the one-minute limit for the capture. AddStatusMsgs prompts the
                // operator until ADC/auth is seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                
                // Only one capture is stored per run, and ValidateTest reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),  ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            //'#. Clear Test mode at the end of TestCase Execution 
            ObjComm.Stop_Service(testCase.TestId, null, false);

            // Always returns false. The outcome is held in the test result object.
            return bExecutionStatus;
        }
        /// <summary>
        /// In manual mode nothing is checked. With no capture the result is an information message,
        /// not a fail.
        /// </summary>
        public bool ValidateTest()
        {
            bool ValidationResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidationResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    string info = "Could not capture complete messages, verify setup and re-run";
                    testCase.TestResultObject.UpdateTestResult(TestResult.Test_InformationMsg);
                    testCase.TestResultObject.UpdateTestDesc(info, -1);
                }
            }
            return ValidationResult;
        }
        #endregion

        #region StepValidation
        /// <summary>
        /// Follows the chain OL, then EXT holding ADC/auth, then OLTerm. Sub-result 1 also checks
        /// the decoded parameter. Any exception is only logged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ValidationResult = false;
            try
            {
                QITestResult IllegalTerminationPacketInfo = new QITestResult(@"TD_8_2_6 : Verify ADC packet", 1);
                QITestResult IDBit_B1_B4 = new QITestResult(@"TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Tterminate = new QITestResult(@"TD_8_2_6 : Measure T_terminate", 3);
                double dStarttime = 0;
                // The first OL phase, occurrence 1, marks entry into configuration. Without it the
                // result is only informational.
                QIPhaseControl Phase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.OL, 0, 1, MsgType.DataPTx7);
                if (Phase2 != null)
                {
                    // ADC/auth must show up in an EXT phase that comes after configuration
                    // started.
                    QIPhaseControl Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.EXT, Phase2.index, 1, MsgType.ADC_AUTH);
                    if (Phase3 != null)
                    {
                        QIMsg IllegalTerminationPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase3, MsgType.ADC_AUTH,1);
                        if (IllegalTerminationPacket != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(IllegalTerminationPacketInfo, IllegalTerminationPacket.GlobalPktIndex, IllegalTerminationPacket.dStartTime
                            , IllegalTerminationPacket.dStopTime);
                            //Byte Information Capture
                            QIMsgElement ADC_ParamElement = ObjComm.objhelper.GetQIdecodedElement(IllegalTerminationPacket.iMsgElements, MsgDecodedEnum.Param_Value);//Get Decoded Parameter Element
                            // The packet passes only when the decoded parameter equals 16. Any
                            // other value is reported as information with its hex value, and the
                            // checks below still run.
                            if (ADC_ParamElement.DecodedVal == 16)
                            {
                                IllegalTerminationPacketInfo.UpdateTestResult(TestResult.PASS);
                                // Prints ParamValue in hex, while the test above reads DecodedVal.
                                IllegalTerminationPacketInfo.UpdateTestDesc(@"Tester sent ADC data packet with parameter as 0x" + ADC_ParamElement.ParamValue.ToString("X") + @" at " + ModuleHelper.FormatTime(IllegalTerminationPacket.dStartTime, Units.mseconds_Text), -1);
                                qITest.AddTest(IllegalTerminationPacketInfo);
                            }
                            else
                            {
                                IllegalTerminationPacketInfo.UpdateTestResult(TestResult.Test_InformationMsg);
                                IllegalTerminationPacketInfo.UpdateTestDesc(@"Tester sent ADC data packet with parameter as 0x" + ADC_ParamElement.ParamValue.ToString("X"), -1);
                                qITest.AddTest(IllegalTerminationPacketInfo);
                            }
                            // The identification packet is taken from the OL phase, not from the
                            // EXT phase where the injected packet was found.
                            QIMsg Identificationpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase2, MsgType.Identification, 1);
                            ObjComm.objhelper.VerifyIdentificationPacket(IDBit_B1_B4, Identificationpacket,1, -1, -1, 0);
                            qITest.AddTest(IDBit_B1_B4);
                            // Searching from Phase3.index means only a termination after the
                            // injected packet is counted.
                            QIPhaseControl Phase4 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.OLTerm, Phase3.index, 1, MsgType.DataPTx7);
                            if (Phase4 != null)
                            {
                                QIMsg IllegalTstopPulse = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase4, MsgType.TStop, 1);
                                // T_terminate is measured from the ADC/auth packet to the TStop
                                // pulse.
                                ObjComm.objhelper.GetT_terminate(Tterminate, IllegalTstopPulse, IllegalTerminationPacket);
                                qITest.AddTest(Tterminate);
                            }
                            else
                            {
                                // A missing termination phase counts as a failure to stop power
                                // transfer in time, so sub-result 3 fails.
                                string failinfo = "BSUT failed to detach, Tterminate > 28ms";
                                Tterminate.UpdateTestDesc(failinfo, -1);
                                Tterminate.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(Tterminate);
                            }
                        }
                        else
                        {
                            IllegalTerminationPacketInfo.UpdateTestResult(TestResult.Test_InformationMsg);
                            IllegalTerminationPacketInfo.UpdateTestDesc(@"Tester unable to send ADC packet, Verify the setup and rerun", -1);
                            qITest.AddTest(IllegalTerminationPacketInfo);
                        }
                    }
                    else
                    {
                        // With no EXT phase holding ADC/auth, the helper judges termination from
                        // the whole capture, using the ADC_AUTH message length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(IllegalTerminationPacketInfo, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADC_AUTH));
                        qITest.AddTest(IllegalTerminationPacketInfo);
                    }
                }
                else
                {
                    IllegalTerminationPacketInfo.UpdateTestResult(TestResult.Test_InformationMsg);
                    IllegalTerminationPacketInfo.UpdateTestDesc(@"BSUT unable to enter configuration phase, Verify the setup and rerun", -1);
                    qITest.AddTest(IllegalTerminationPacketInfo);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return ValidationResult;
        }
        #endregion

        #region ADD STATUS MSGS 
        /// <summary>
        /// Defines what the capture wait looks for: one ADC/auth packet, with any decoded value.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> maplist = new List<StatusMessageElement>();
            StatusMessageElement maplistop = new StatusMessageElement(MsgType.ADC_AUTH, false, 1, MsgDecodedEnum.ANY);
            maplistop.strReceivedExpData = "Tester sent ADC/auth data packet.";
            maplistop.strNotreceivedExpData = "Tester yet to send ADC/auth data packet, please adjust the coil!";
            maplist.Add(maplistop);           
            StatusMessage updatelist = new StatusMessage(maplist, 1);
            return updatelist;
        }
        #endregion
    }
}
