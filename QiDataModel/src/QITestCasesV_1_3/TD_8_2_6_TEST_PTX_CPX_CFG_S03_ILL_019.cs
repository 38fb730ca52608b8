/*
 * Runs one tester-driven compliance case and checks what was captured. ExecuteTestcase starts the
 * tester service and, if the case is selected, sends a packet made of the Prop_2e code byte
 * followed by bytes from UpdatePayload. It then prompts the user to place and remove the coil,
 * waits for the status message built by AddStatusMsgs, and stores the captured messages in a
 * QIvalidationhelper. ValidateTest must run after ExecuteTestcase, because it works only on the
 * helpers stored there. It looks for an OL phase and the Prop/2e packet inside it, checks the
 * identification packet, and then looks for a termination phase to measure T_terminate.
 */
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
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_019 : QiDataModel.QITestCases.iTestCase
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
        /// <summary>
        /// Filled by ExecuteTestcase and read only at index 0 by ValidateTest. Each execution
        /// appends, so on repeated runs the earliest capture is the one that gets validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// Replaced on every selected run by the bytes UpdatePayload returns for the Prop_2e code.
        /// </summary>
        List<byte> payload = new List<byte>();
        //Implement Additional Variable as required
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_019()
        {
            //m_ObjComm should be always set using the below API
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty, so ValidateTest takes its information-message branch unless an
            // execution has added a capture.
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

            ////'#. Set TestID to commObject at start of every testcase-- if any LOG File is to be generated
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            //'#. Call the RunTest Procedure....

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The sent packet puts the code byte first and appends the payload after it. For
                // example, if UpdatePayload returns 3 bytes, update holds 4 bytes with the Prop_2e
                // code at index 0.
                payload = ObjComm.objhelper.UpdatePayload((byte)(QIComplianceV_1_3.Prop_2e));
                List<byte> update = new List<byte>() { (byte)(QIComplianceV_1_3.Prop_2e) };
                update.AddRange(payload);
                //Single Packet is Set
                ObjComm.StartTestCase_V_1_3((uint)(PingType.DPing), CoilType.PTX, TeldeVio.SectionID.Sid8_TestFixture, false, true, update, false, -1, true, 0, false, false, -1);
                //Place Coil Detection
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.PTX, true, true);

                // Pauses between the place-coil and remove-coil prompts, so the coil stays on long
                // enough for the exchange to happen.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.PTX, true, true);
                // Blocks until the Prop/2e element from AddStatusMsgs is seen or the one-minute
                // timing parameter runs out. Its texts guide the user while waiting.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the updated messages only inside the selected branch. An unselected
                // case adds nothing, and validation then reports missing messages.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
               
            }
            //'#. Clear Test mode at the end of TestCase Execution 
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return bExecutionStatus;
        }
        public bool ValidateTest()
        {
            bool ValidationResult = false;
            // In manual mode no validation runs: false is returned and the result object is left
            // unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidationResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back through UpdateTestResult
                    // after the overload has added its sub-results.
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
        /// Builds three numbered sub-results: 1 for the packet, 2 for the identification bits, 3
        /// for T_terminate. Each one is added to qITest only when the phase search reaches that
        /// step. Exceptions are logged and not rethrown, so sub-results added before the failure
        /// stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ValidationResult = false;
            try
            {

                QITestResult IllegalTerminationPacketInfo = new QITestResult(@"TD_8_2_6 : Verify Prop/2e packet", 1);
                QITestResult IDBit_B1_B4 = new QITestResult(@"TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult Tterminate = new QITestResult(@"TD_8_2_6 : Measure T_terminate", 3);

                double dStarttime = 0;
                // Searches the captured phases from index 0 for an OL phase, passing 2 and
                // DataPTx7 as the search criteria.
                QIPhaseControl Phase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.OL, 0, 2, MsgType.DataPTx7);
                if (Phase2 != null)
                {
                    // The Prop/2e packet is taken from the same OL phase, not from a separate
                    // extension phase.
                    QIMsg IllegalTerminationPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase2, MsgType.PropTwoE, 1);
                    if (IllegalTerminationPacket != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(IllegalTerminationPacketInfo, IllegalTerminationPacket.GlobalPktIndex, IllegalTerminationPacket.dStartTime
                            , IllegalTerminationPacket.dStopTime);
                        IllegalTerminationPacketInfo.UpdateTestResult(TestResult.PASS);
                        IllegalTerminationPacketInfo.UpdateTestDesc(@"Tester sent Prop/2e data packet at " + ModuleHelper.FormatTime(IllegalTerminationPacket.dStartTime, Units.mseconds_Text), -1);
                        qITest.AddTest(IllegalTerminationPacketInfo);
                        // The identification packet also comes from Phase2, and its check fills
                        // sub-result 2.
                        QIMsg Identificationpacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase2, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(IDBit_B1_B4, Identificationpacket, 1, -1, -1, 0);
                        qITest.AddTest(IDBit_B1_B4);
                        // The search starts at Phase2.index, so only a termination phase at or
                        // after the OL phase can match.
                        QIPhaseControl Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.OLTerm, Phase2.index, 1, MsgType.DataPTx7);
                        if (Phase3 != null)
                        {
                            QIMsg Termpulse = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase3, MsgType.TStop, 1);
                            // T_terminate is computed by GetT_terminate from the illegal packet
                            // and the TStop pulse, and the result is written into sub-result 3.
                            ObjComm.objhelper.GetT_terminate(Tterminate, Termpulse, IllegalTerminationPacket);
                            qITest.AddTest(Tterminate);
                        }
                        else
                        {
                            // With no OLTerm phase found, sub-result 3 is failed with this fixed
                            // text.
                            string failinfo = "BSUT failed to detach, Tterminate > 28ms";
                            Tterminate.UpdateTestDesc(failinfo, -1);
                            Tterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Tterminate);
                        }
                    }
                    else
                    {
                        // The OL phase exists but holds no Prop/2e packet. Only sub-result 1 is
                        // recorded, as an information message, and steps 2 and 3 are skipped.
                        IllegalTerminationPacketInfo.UpdateTestResult(TestResult.Test_InformationMsg);
                        IllegalTerminationPacketInfo.UpdateTestDesc(@"Tester unable to send Prop/2e packet, Verify the setup and rerun", -1);
                        qITest.AddTest(IllegalTerminationPacketInfo);
                    }
                }
                else
                {
                    // With no OL phase at all, sub-result 1 is handed to
                    // ValidateIllegalPacketsTermination_CFG together with the Prop/2e message
                    // length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(IllegalTerminationPacketInfo, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.PropTwoE));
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
        /// Describes what ExecuteTestcase waits for: one Prop/2e element, with the text shown once
        /// it arrives and the text shown while it has not arrived yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> maplist = new List<StatusMessageElement>();
            StatusMessageElement maplistop = new StatusMessageElement(MsgType.PropTwoE, false, 1, MsgDecodedEnum.ANY);
            maplistop.strReceivedExpData = "Tester sent Prop/2e data packet.";
            maplistop.strNotreceivedExpData = "Tester yet to send Prop/2e data packet, please adjust the coil!";
            maplist.Add(maplistop);
          
            StatusMessage updatelist = new StatusMessage(maplist, 1);
            return updatelist;
        }
        #endregion
    }
}
