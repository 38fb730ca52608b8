/*
 * Drives and grades the GRQ illegal-packet case for a power transmitter coil. ExecuteTestcase
 * loads the GRQ payload, starts the section, prompts coil placement and the 5 V supply, and waits
 * for messages while AddStatusMsgs reports progress. It then stores one QIvalidationhelper.
 * ValidateTest grades the first stored helper. It looks for a General Request packet in a
 * negotiation phase after power transfer, checks its decoded configuration value, the
 * identification Ext bit and T_terminate to the next detach phase.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Sub-results 1 to 3 share the STRTC_REF prefix and are added only once their outcome is
    /// known.
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_007:iTestCase
    {
        //test case
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// ExecuteTestcase appends here; ValidateTest grades only element 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        //test case

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        private const string STRTC_REF = "TD_8_2_6";
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_007()
        {
            // The empty list lets ValidateTest tell a skipped capture from a real one.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The return value carries no outcome; ValidateTest produces the verdicts.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            // This is paired with Stop_Service below, which runs even if the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> data = new List<byte>();
                // This is the GRQ payload that the tester sends as its illegal packet.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_GRQ_CAP);
                // The payload is in place before the coil-placement and supply prompts.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PTX, SectionID.PTX_INBAND_ILLEGALPKT_CPL, false, true, data, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Enable5VProvider, CoilType.PTX);
                // The wait uses AddStatusMsgs so the operator sees whether a General Request has
                // been captured.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // A single capture is stored per run for later grading.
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
                    // No stored capture means the whole case is INCOMPLETE.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return result;
        }

        /// <summary>
        /// Exceptions are logged and swallowed; sub-results already added stay on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult test1 = new QITestResult(STRTC_REF + " : Verify General Request packet", 1);
                QITestResult test2 = new QITestResult(STRTC_REF + " : Verify Ext bit field", 2);
                QITestResult test3 = new QITestResult(STRTC_REF + " : Measure T_terminate", 3);
                double dIdentificationEnd = 0;
                // The power transfer phase is searched from index 0 and must hold ReceivedPower;
                // if none is found, only test1 is reported INCOMPLETE.
                QIPhaseControl powertransphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                    Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.ReceivedPower);
                if (powertransphase != null)
                {
                    // The phase searched after power transfer is a negotiation phase containing a
                    // General Request, not a termination phase.
                    QIPhaseControl tetminatedphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                        Phase_Type.Negotiation_Phase, powertransphase.index, 1, MsgType.GeneralRequest);
                    if (tetminatedphase != null)
                    {
                        QIMsg termination_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(tetminatedphase, MsgType.GeneralRequest);
                        if (termination_msg != null)
                        {
                            // The Desired_Configuration element holds the value under test.
                            QIMsgElement codeelement = ObjComm.objhelper.GetQIdecodedElement(termination_msg.iMsgElements, MsgDecodedEnum.Desired_Configuration);
                            ModuleHelper.Map_TestResult_Index_Timing(test1, termination_msg.GlobalPktIndex, termination_msg.dStartTime, termination_msg.dStopTime);
                            // The check uses DecodedVal, while the description text shows
                            // ParamValue. A DecodedVal of 0x31 (49) passes, and anything else is
                            // INCOMPLETE.
                            if (codeelement.DecodedVal == 0x31)
                            {
                                test1.UpdateTestResult(TestResult.PASS);
                                test1.UpdateTestDesc("Tester sent GRQ data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X") + "at " + ModuleHelper.FormatTime(termination_msg.dStartTime, Units.Milli_Seconds));
                                qITest.AddTest(test1);
                            }
                            else
                            {
                                test1.UpdateTestResult(TestResult.INCOMPLETE);
                                test1.UpdateTestDesc("Tester sent GRQ data packet with payload as 0x" + ((Int32)codeelement.ParamValue).ToString("X"));
                                qITest.AddTest(test1);
                            }
                            // The identification packet comes from the identification and
                            // configuration phase before the power transfer phase; its Ext bit must
                            // be 1.
                            QIMsg Identmsg_end = ObjComm.objhelper.GetExpectedPacketfromPhase(ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, powertransphase.index), MsgType.Identification);
                            ObjComm.objhelper.VerifyIdentificationPacket(test2, Identmsg_end, 1);
                            qITest.AddTest(test2);
                            // The detach phase is searched after the negotiation phase's index.
                            QIPhaseControl tPingphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.LocalDetach,
                                tetminatedphase.index, 1, MsgType.ReceivedPower);
                            if (tPingphase != null)
                            {
                                QIMsg t_Ping1_meas = ObjComm.objhelper.GetExpectedPacketfromPhase(tPingphase, MsgType.PingResp);
                                // T_terminate is measured from the General Request packet to the
                                // ping response in the detach phase.
                                ObjComm.objhelper.GetT_terminate(test3, t_Ping1_meas, termination_msg);
                                qITest.AddTest(test3);
                            }
                            else
                            {
                                // With no detach phase, test3 fails with fixed text.
                                test3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                test3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(test3);
                            }
                        }
                        else
                        {
                            // A negotiation phase was found but held no General Request packet.
                            test1.UpdateTestResult(TestResult.INCOMPLETE);
                            test1.UpdateTestDesc("Tester unable to send GRQ packet, Verify the setup and rerun");
                            qITest.AddTest(test1);
                        }
                    }
                    else
                    {
                        // With no negotiation phase, the helper judges test1 using the
                        // GeneralRequest message length.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.GeneralRequest));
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
                // The exception is logged with the test id, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Builds one status element for GeneralRequest with the operator texts for the captured
        /// and not-yet-captured cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var smList = new List<StatusMessageElement>();
            var grqMSG = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.None);
            grqMSG.strReceivedExpData = "Tester sent GRQ/cap data packet.";
            grqMSG.strNotreceivedExpData = "Tester yet to send GRQ/cap data packet, please adjust the coil!";
            smList.Add(grqMSG);      
            return new StatusMessage(smList);
        }
    }
}
