/*
 * Drives and grades the CHS illegal-packet case for a power transmitter coil. ExecuteTestcase
 * loads the CHS payload, starts the section, prompts coil placement and the 5 V supply, and waits
 * up to the one-minute delay for messages. It then stores the capture as one QIvalidationhelper.
 * ValidateTest, called later, grades only that first helper. It looks for a charge status packet
 * in a termination phase after power transfer, then checks the identification Ext bit and
 * T_terminate, adding each sub-result to the case's result object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The sub-results are numbered 1 to 3 and share the STRTC_REF prefix.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_005:iTestCase
    {
        //test case
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// ExecuteTestcase fills this list and ValidateTest reads index 0 only.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        //test case

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        private const string STRTC_REF = "TD_8_2_6";
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_005()
        {
            // Starting with an empty list lets ValidateTest detect a missed capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Nothing is reported through the return value; grading happens in ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            // This is paired with Stop_Service below, which runs even when the case is not
            // selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> data = new List<byte>();
                // This is the CHS payload that the tester sends in place of a normal packet.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CHS);
                // The section starts with the payload already loaded, before the operator places
                // the coil.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTX_INBAND_ILLEGALPKT_CPL, false, true, data, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.PTX);
                // The pause between the coil prompt and the supply prompt keeps the two steps in
                // that order.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Enable5VProvider, CoilType.PTX);
                // While waiting, AddStatusMsgs reports to the operator whether a charge status
                // packet has been captured.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is kept for grading; repeated runs would append, but only the first
                // entry is graded.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return status;
        }

        public bool ValidateTest()
        { 
            bool result = false;
            // Manual mode skips grading and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means nothing was captured, so the whole case is set to
                    // INCOMPLETE.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return result;
        }
        /// <summary>
        /// Exceptions are caught and logged; any sub-results added before the throw remain on
        /// qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult test1 = new QITestResult(STRTC_REF + " : Verify CHS packet", 1);
                QITestResult test2 = new QITestResult(STRTC_REF + " : Verify Ext bit field", 2);
                QITestResult test3 = new QITestResult(STRTC_REF + " : Measure T_terminate", 3);
                double dIdentificationEnd = 0;
                // The power transfer phase search starts at index 0 and requires a ReceivedPower
                // packet.
                QIPhaseControl powertransphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                    Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.ReceivedPower);
                if (powertransphase != null)
                {
                    // The termination phase must follow the power transfer phase and contain the
                    // CHARGE_STATUS packet.
                    QIPhaseControl tetminatedphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                        Phase_Type.Termination, powertransphase.index, 1, MsgType.CHARGE_STATUS);
                    if (tetminatedphase != null)
                    {
                        QIMsg termination_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(tetminatedphase, MsgType.CHARGE_STATUS);
                        if (termination_msg != null)
                        {
                            // The payload is read from the FC_Error_Fault element of the CHS
                            // packet.
                            QIMsgElement codeelement = ObjComm.objhelper.GetQIdecodedElement(termination_msg.iMsgElements, MsgDecodedEnum.FC_Error_Fault);
                            // Timing is mapped before the verdict so the sub-result points at the
                            // packet.
                            ModuleHelper.Map_TestResult_Index_Timing(test1, termination_msg.GlobalPktIndex, termination_msg.dStartTime, termination_msg.dStopTime);
                            // A payload of 0x52 passes and any other value is INCOMPLETE. In the
                            // description, ParamValue 82 is printed as "52".
                            if (codeelement.ParamValue == 0x52)
                            {
                                test1.UpdateTestResult(TestResult.PASS);
                                test1.UpdateTestDesc("Tester sent CHS data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X") + "at " + ModuleHelper.FormatTime(termination_msg.dStartTime, Units.Milli_Seconds));
                                qITest.AddTest(test1);
                            }
                            else
                            {                              
                                test1.UpdateTestResult(TestResult.INCOMPLETE);
                                test1.UpdateTestDesc("Tester sent CHS data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X"));
                                qITest.AddTest(test1);
                            }
                            // The identification packet is taken from the identification and
                            // configuration phase before the power transfer phase; its Ext bit must
                            // be 1.
                            QIMsg Identmsg_end = ObjComm.objhelper.GetExpectedPacketfromPhase(ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, powertransphase.index), MsgType.Identification);    
                            ObjComm.objhelper.VerifyIdentificationPacket(test2, Identmsg_end, 1);
                            qITest.AddTest(test2);
                            // The local detach phase is searched after the termination phase's
                            // index.
                            QIPhaseControl tPingphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.LocalDetach,
                                tetminatedphase.index, 1, MsgType.ReceivedPower);
                            if (tPingphase != null)
                            {
                                QIMsg t_Ping1_meas = ObjComm.objhelper.GetExpectedPacketfromPhase(tPingphase, MsgType.PingResp);
                                // T_terminate is measured between the CHS packet and the ping
                                // response in the detach phase.
                                ObjComm.objhelper.GetT_terminate(test3, t_Ping1_meas, termination_msg);
                                qITest.AddTest(test3);
                            }
                            else
                            {
                                // With no detach phase, test3 is failed with fixed text instead of
                                // a measurement.
                                test3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                test3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(test3);
                            }
                        }
                        else
                        {
                            // Reached when a termination phase exists but holds no CHS packet.
                            test1.UpdateTestResult(TestResult.INCOMPLETE);
                            test1.UpdateTestDesc("Tester unable to send CHS packet, Verify the setup and rerun");
                            qITest.AddTest(test1);
                        }
                    }
                    else
                    {                     
                        // With no termination phase, the helper decides test1 using the
                        // CHARGE_STATUS message length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.CHARGE_STATUS));
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    test1.UpdateTestResult(TestResult.INCOMPLETE);
                    test1.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(test1);
                }
            }
            catch (Exception ex)
            {
                // The exception is written to the debug log together with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Builds one status element for CHARGE_STATUS; the two strings are the operator messages
        /// for the received and not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var smList = new List<StatusMessageElement>();
            var chsMSG = new StatusMessageElement(MsgType.CHARGE_STATUS, false, 1, MsgDecodedEnum.None);
            chsMSG.strReceivedExpData = "Tester sent CHS data packet.";
            chsMSG.strNotreceivedExpData = "Tester yet to send CHS data packet, please adjust the coil!";
            smList.Add(chsMSG);
            return new StatusMessage(smList);
        }
    }
}
