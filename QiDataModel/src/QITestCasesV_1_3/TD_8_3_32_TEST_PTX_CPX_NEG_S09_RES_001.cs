/*
 * Runs and checks the TD_8_3_32 negotiation-phase case. ExecuteTestcase performs the oscillator
 * and TAC coil actions, waits for the expectation from AddStatusMsgs and stores the capture.
 * ValidateTest, in automatic mode only, checks the first stored capture. Here the negotiation
 * phase is found through a GRQ data message with value 0, a GRQ with value 49 must be absent, and
 * the response to the value-0 GRQ must be of type EndPowerTransfer. Results 2 to 5 are appended to
 * the test's result object, and a missing packet makes the matching result INCONCLUSIVE.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using static TeldeVio.QIHelper;
using static QiDataModel.QITestCases.iTestCase;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_32_TEST_PTX_CPX_NEG_S09_RES_001 : QITestCases.iTestCase
    {
        /// <summary>
        /// Tester connection for services, coil actions and message lookups; the constructor takes
        /// it from GetTesterCommCfgObject(false), and the ObjComm setter can swap it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Starts empty; each selected ExecuteTestcase run appends one capture, and ValidateTest
        /// uses only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        public TD_8_3_32_TEST_PTX_CPX_NEG_S09_RES_001()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The coil steps and capture run only when the test is selected, but the service is
        /// stopped in both cases.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool success = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(32, CoilType.TAC, SectionID.SS_9);
                ObjComm.Pol_UserInteractions(TestAction.move_coil_from_tac_position_away_from_ptx_cut_across_tac_for_time_greater_thanequal_to_2sec, CoilType.Oscillator);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.position_pick_up_away_from_ptx_cutacross_tac_for_2sec, CoilType.TAC);
                // Blocks on waitforvalidMsgs with the current iFWmsupdateCount and the
                // AddStatusMsgs expectation; the messages from Getupdatedmsgs are then stored
                // against the TAC coil.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TAC));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return success;
        }

        /// <summary>
        /// Skipped entirely in manual mode, where it returns false. With no stored capture, the
        /// whole test is INCONCLUSIVE. Otherwise the first capture is validated and the current
        /// TestResult is reapplied after the sub-results are added.
        /// </summary>
        public bool ValidateTest()
        {
            bool success = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    success = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }


            }
            return success;
        }

        /// <summary>
        /// Appends result 2 for the phase, then results 3 and 4 for the GRQ/cap and GRQ/null
        /// packets, and result 5 only when the GRQ/null packet exists. Exceptions are logged with
        /// the test id, leaving any results already added in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool success = false;
            try
            {
                QITestResult Neg_qIphaseTest = new QITestResult("TD_8_3_32 : Verify Negotiation phase", 2);
                QITestResult GRQ_cap_Test = new QITestResult("TD_8_3_32 : Verify GRQ/cap packet", 3);
                QITestResult GRQ_Null_Test = new QITestResult("TD_8_3_32 : Verify GRQ/null packet", 4);
                QITestResult GRQ_Null_Response_Test = new QITestResult("TD_8_3_32 : Verify Response of GRQ/null packet", 5);

                // The value 0 in this lookup selects the phase containing the GRQ reported as
                // GRQ/null.
                QIPhaseControl neg_QIPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.Data, 0, MsgDecodedEnum.message_type__GRQ, false);
                if (neg_QIPhase != null)
                {
                    Neg_qIphaseTest.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(Neg_qIphaseTest);
                    List<QIMsg> sc_GRQ_Null_pkt = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(neg_QIPhase.qIMsgs, MsgType.Data);
                    // Searches inside the negotiation phase only: 49 is reported as GRQ/cap and 0
                    // as GRQ/null.
                    QIMsg getcappkt = ObjComm.objhelper.GetExpectedQIMessage(neg_QIPhase.qIMsgs, MsgType.Data, MsgDecodedEnum.message_type__GRQ, 49);
                    QIMsg getnullpkt = ObjComm.objhelper.GetExpectedQIMessage(neg_QIPhase.qIMsgs, MsgType.Data, MsgDecodedEnum.message_type__GRQ, 0);
                    // Seeing a GRQ/cap packet makes result 3 INCONCLUSIVE and maps its index and
                    // timing; not seeing one is a PASS.
                    if (getcappkt != null)
                    {
                        GRQ_cap_Test.UpdateTestResult(TestResult.INCONCLUSIVE);
                        GRQ_cap_Test.UpdateTestDesc("GRQ/cap data packet is observed at " + ModuleHelper.FormatTime(getcappkt.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(GRQ_cap_Test, getcappkt.GlobalPktIndex, getcappkt.dStartTime, getcappkt.dStopTime);

                    }
                    else
                    {
                        GRQ_cap_Test.UpdateTestResult(TestResult.PASS);
                        GRQ_cap_Test.UpdateTestDesc("No GRQ_cap data packet is observed.");
                    }
                    qITest.AddTest(GRQ_cap_Test);
                    if (getnullpkt != null)
                    {
                        GRQ_Null_Test.UpdateTestResult(TestResult.PASS);
                        GRQ_Null_Test.UpdateTestDesc("GRQ/null data packet is observed at " + ModuleHelper.FormatTime(getnullpkt.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(GRQ_Null_Test, getnullpkt.GlobalPktIndex, getnullpkt.dStartTime, getnullpkt.dStopTime);
                        qITest.AddTest(GRQ_Null_Test);
                        // The response lookup runs over the whole capture, relative to the
                        // GRQ/null packet found above.
                        QIMsg SCpacket = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, getnullpkt, MsgDecodedEnum.message_type_power_transfer_command);
                        if (SCpacket != null)
                        {
                            // Any response type other than EndPowerTransfer fails result 5, and
                            // the description names the type that was received.
                            if (SCpacket.msgType == MsgType.EndPowerTransfer)
                                GRQ_Null_Response_Test.UpdateTestResult(TestResult.PASS);
                            else
                                GRQ_Null_Response_Test.UpdateTestResult(TestResult.FAIL);
                            GRQ_Null_Response_Test.UpdateTestDesc("Response for GRQ/null data packet is " + SCpacket.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(GRQ_Null_Response_Test, SCpacket.GlobalPktIndex, SCpacket.dStartTime, SCpacket.dStopTime);
                        }
                        else
                        {
                            // No logged response means result 5 is INCONCLUSIVE rather than FAIL,
                            // and no timing is mapped.
                            GRQ_Null_Response_Test.UpdateTestResult(TestResult.INCONCLUSIVE);
                            GRQ_Null_Response_Test.UpdateTestDesc("No response is logged for GRQ_null packet, Verify the setup and rerun.");
                        }
                        qITest.AddTest(GRQ_Null_Response_Test);
                    }
                    else
                    {
                        GRQ_Null_Test.UpdateTestResult(TestResult.INCONCLUSIVE);
                        GRQ_Null_Test.UpdateTestDesc("Tester failed to send GRQ/null packet, Verify the setup and rerun.");
                        qITest.AddTest(GRQ_Null_Test);
                    }

                }
                else
                {
                    // Without the value-0 GRQ phase, only result 2 is added.
                    Neg_qIphaseTest.UpdateTestResult(TestResult.INCONCLUSIVE);
                    Neg_qIphaseTest.UpdateTestDesc("Could not find GRQ/null packet");
                    qITest.AddTest(Neg_qIphaseTest);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return success;
        }

        /// <summary>
        /// Defines the single Data element on message_type_power_transfer_command that
        /// waitforvalidMsgs waits for, with one operator text for when it is seen and another for
        /// while it is still awaited.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstfoundmsgs = new List<StatusMessageElement>();
            StatusMessageElement SCGRQnull = new StatusMessageElement(MsgType.Data, false, 1, MsgDecodedEnum.message_type_power_transfer_command);
            SCGRQnull.strReceivedExpData = "Tester sent GRQ/CAP data packet.";
            SCGRQnull.strNotreceivedExpData = "Tester yet to send GRQ/CAP data packet, please adjust the coil!";
            lstfoundmsgs.Add(SCGRQnull);
            return new StatusMessage(lstfoundmsgs, 1);
        }
    }
}
