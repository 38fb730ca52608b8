/*
 * Drives one test case for a wireless power tester: it runs a capture session, then grades the
 * captured traffic against a chain of expected events. ExecuteTestcase starts the service,
 * triggers the test, and waits for messages, using the two status checks built by AddStatusMsgs.
 * It then stores the captured messages as a validation helper in the shared list. ValidateTest
 * reads the first stored helper and hands it to ValidateTest1, which walks the power-transfer
 * traffic in order: voltage, the 250mA load, the 500mA load, Request_PPTX with its response, and
 * Request_PPID with its response. Each check is recorded as a sub-result on the test result
 * object.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QuavilorPPDEV2_0.FSKResponseCheck
{
   /// <summary>
   /// Implements iTestCase, so the caller sets testCase, calls ExecuteTestcase to capture traffic,
   /// and then calls ValidateTest to grade it.
   /// </summary>
   public class TD_10_1_PPID_TX_TC1 : iTestCase
    {
        /// <summary>
        /// Communication object shared by every step; it is replaced through ObjComm, so a caller
        /// may inject another instance after construction.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// One entry is appended per run that captures messages; validation only ever reads the
        /// entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_10_1_PPID_TX_TC1()
        {
            // The tester configuration comes from the static factory rather than being constructed
            // directly, so the list starts empty and the comm object is ready before any call.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool ret = false;
            // The service starts and, further down, stops whether or not the test case is
            // selected; only the capture in between depends on m_IsSelected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false,95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.startTestCaseQuavilorPpdeV20(1, CoilType.MSTester, SectionID_PPDE_2_0.FSK_Response_Control_10_1, true, true, true, null);
                // The BSUT interaction is ended before the tester interaction starts, with a 500
                // ms pause between them.
                ObjComm.Pol_UserInteractions(TestAction.TestCaseEnded, CoilType.BSUT, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.startTestcase, CoilType.MSTester, true, true);
                // Blocks until the status conditions from AddStatusMsgs are met or the five-minute
                // delay parameter expires.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are stored with no compliance subtest and the MSTester
                // coil; ValidateTest later grades them.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MSTester));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // ret is never assigned after initialization, so the pass/fail outcome is read from
            // ValidateTest, not from this return.
            return ret;
        }
        public bool ValidateTest()
        {
            bool bRet = false;
            // An empty list means ExecuteTestcase captured nothing, for example when the case was
            // not selected, so the result is forced to FAIL with a setup hint.
            if (qIvalidationhelpers.Count > 0)
            {
                bRet = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Re-applies the overall result that ValidateTest1 accumulated through AddTest, so
                // the test result object refreshes its reported state.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
            }
            return bRet;
        }
        /// <summary>
        /// Builds the sub-results as a nested cascade. A missing prerequisite event fails that step
        /// and skips every later step that depends on it, so the reported list can stop early. bRet
        /// is never set to true here. Any exception is logged, and the sub-results already added
        /// are kept.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                // The second constructor argument differs from the declaration order; for example,
                // QITest2 gets 9 and QITest4 gets 2. Results are added to qITest in the order the
                // checks run, not in index order.
                QITestResult QITest1 = new QITestResult("TD_10_1 : Regulate to 5.5V", 1);
                QITestResult QITest2 = new QITestResult("TD_10_1 : Switch load current to 250mA", 9);
                QITestResult QITest3 = new QITestResult("TD_10_1 : Verify 10 consequent control error packets between Load", 10);
                QITestResult QITest4 = new QITestResult("TD_10_1 : Switch load current to 500mA", 2);
                QITestResult QITest5 = new QITestResult("TD_10_1 : Verify 10 consequent control error packets", 3);
                QITestResult QITest6 = new QITestResult("TD_10_1 : Verify Request_PPTX(0x28 0x0C 0x00)", 4);
                QITestResult QITest7 = new QITestResult("TD_10_1 : Verify PPTX(0x02 0x01)", 5);
                QITestResult QITest8 = new QITestResult("TD_10_1 : Verify 10 consequent control error packets", 6);
                QITestResult QITest9 = new QITestResult("TD_10_1 : Verify Request_PPID(0x28 0x01 0x00)", 7);
                QITestResult QITest0 = new QITestResult("TD_10_1 : Verify PPID(0x01 0xB0)", 8);

                // Every later search runs on this phase's message list. If no Power Transfer phase
                // containing a Proprietary 0x28 message is found, only QITest1 is reported, as
                // FAIL.
                QIPhaseControl pT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20, MsgType.Proprietary_0x28);
                if (pT != null)
                {
                    // Checks the voltage regulation against 5.5 with the parameter 5. Only a PASS
                    // here lets the load and packet checks run.
                    ObjComm.objhelper.validateVR(QITest1, pT.qIMsgs, 5.5, 5, true);
                    qITest.AddTest(QITest1);
                    if (QITest1.TestResult==TestResult.PASS)
                    {
                        // Needs a load message of exactly 250mA; there is no tolerance range for
                        // this step, unlike the 500mA step below.
                        AssersionMsg asr250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250);
                        if (asr250mA != null)
                        {
                            QITest2.UpdateTestResult(TestResult.PASS);
                            QITest2.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(asr250mA.dStartTime, Units.SEC), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(QITest2, asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                            qITest.AddTest(QITest2);
                            AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500);
                            // Falls back to the first load inside 490–510mA when no exact 500mA
                            // message exists. For example, a 495mA load still passes QITest4.
                            if (asr500mA == null)
                                asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510);
                            if (asr500mA != null)
                            {
                                QITest4.UpdateTestResult(TestResult.PASS);
                                QITest4.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime, Units.SEC), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(QITest4, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                                
                                qITest.AddTest(QITest4);
                                // Counts ControlError packets whose start time falls within the
                                // inclusive window from the 250mA load start to the 500mA load
                                // start. The check is a count of at least 10, not a test that the
                                // packets are adjacent.
                                List<QIMsg> cc = pT.qIMsgs.FindAll(x => x.dStartTime >= asr250mA.dStartTime && x.dStartTime <= asr500mA.dStartTime && x.msgType == MsgType.ControlError);
                                if (cc.Count >= 10)
                                {
                                    QITest3.UpdateTestResult(TestResult.PASS);
                                    QITest3.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA", -1);
                                    // Timing spans from the first counted packet's start to the
                                    // last one's stop, which assumes FindAll kept the list's time
                                    // order.
                                    ModuleHelper.Map_TestResult_Index_Timing(QITest3, cc.First().GlobalPktIndex, cc.First().dStartTime, cc.Last().dStopTime);
                                    qITest.AddTest(QITest3);

                                }
                                else
                                {
                                    QITest3.UpdateTestResult(TestResult.FAIL);
                                    QITest3.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA", -1);
                                    qITest.AddTest(QITest3);

                                }
                                // QITest3's outcome does not gate what follows; the Request_PPTX
                                // search runs whether that count passed or failed.
                                QIMsg Request_PPTX = null;
                                // Looks for a Proprietary 0x28 message decoded as Rx_START_PP_TX
                                // with sub-value 12, matching the 0x0C byte in QITest6's label.
                                QIMsg Prop280C = ObjComm.objhelper.GetExpectedQIMessage(pT.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.Rx_START_PP_TX, 12);
                                if (Prop280C != null)
                                {
                                    // The second window runs from the 500mA load start to the
                                    // Request_PPTX start, again inclusive, and again needs at
                                    // least 10 ControlError packets.
                                    List<QIMsg> cce = pT.qIMsgs.FindAll(x => x.dStartTime >=asr500mA.dStartTime && x.dStartTime <= Prop280C.dStartTime && x.msgType == MsgType.ControlError);
                                    if (cce.Count >= 10)
                                    {
                                        QITest5.UpdateTestResult(TestResult.PASS);
                                        QITest5.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PPTX", -1);
                                        ModuleHelper.Map_TestResult_Index_Timing(QITest5, cce.First().GlobalPktIndex, cce.First().dStartTime, cce.Last().dStopTime);
                                        qITest.AddTest(QITest5);

                                    }
                                    else
                                    {
                                        QITest5.UpdateTestResult(TestResult.FAIL);
                                        QITest5.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PPTX", -1);
                                        qITest.AddTest(QITest5);

                                    }
                                    // Finding the request is what passes QITest6. A short
                                    // control-error count only fails QITest5.
                                    QITest6.UpdateTestResult(TestResult.PASS);
                                    QITest6.UpdateTestDesc("Tester sent Request_PPTX at " + ModuleHelper.FormatTime(Prop280C.dStartTime, Units.SEC), -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(QITest6, Prop280C.GlobalPktIndex, Prop280C.dStartTime, Prop280C.dStopTime);
                                    
                                    qITest.AddTest(QITest6);

                                    // Looks for the reply that follows Prop280C in the same phase.
                                    // Verify_PPDE_2_0_Response then checks it as an FF02
                                    // proprietary response and writes the outcome into QITest7.
                                    Request_PPTX = ObjComm.objhelper.GetQImessageResponse_PPDE(pT.qIMsgs, MsgType.Proprietary_0x28, Prop280C);
                                    if (Request_PPTX != null)
                                    {
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(Request_PPTX, MsgType.SPEC_PROPRIETARY_FF02, QITest7,false);
                                       qITest.AddTest(QITest7);
                                    }
                                    else
                                    {
                                        // The description is set before the result here, the
                                        // reverse of the other branches; both end up on QITest7
                                        // before it is added.
                                        QITest7.UpdateTestDesc("Response message for Request_PPTX was not found.", -1);
                                        QITest7.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(QITest7);
                                    }
                                }
                                else
                                {
                                    QITest6.UpdateTestResult(TestResult.FAIL);
                                    QITest6.UpdateTestDesc("Tester failed to send Request_PPTX packet, verify the setup and rerun.", -1);
                                    qITest.AddTest(QITest6);
                                }
                                QIMsg Request_PPID = null;
                                // Uses the same decoded type as the PPTX search but with sub-value
                                // 1, matching the 0x01 byte in QITest9's label. This search runs
                                // even when Request_PPTX was not found.
                                QIMsg Prop2801 = ObjComm.objhelper.GetExpectedQIMessage(pT.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.Rx_START_PP_TX, 1);
                                if (Prop2801 != null)
                                {
                                    // The third window runs from the Request_PPTX start to the
                                    // Request_PPID start, so it reads Prop280C's start time.
                                    List<QIMsg> cce = pT.qIMsgs.FindAll(x => x.dStartTime >= Prop280C.dStartTime && x.dStartTime <= Prop2801.dStartTime && x.msgType == MsgType.ControlError);
                                    if (cce.Count >= 10)
                                    {
                                        QITest8.UpdateTestResult(TestResult.PASS);
                                        QITest8.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets", -1);
                                        ModuleHelper.Map_TestResult_Index_Timing(QITest8, cce.First().GlobalPktIndex, cce.First().dStartTime, cce.Last().dStopTime);
                                        qITest.AddTest(QITest8);

                                    }
                                    else
                                    {
                                        QITest8.UpdateTestResult(TestResult.FAIL);
                                        QITest8.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets", -1);
                                        qITest.AddTest(QITest8);

                                    }
                                    QITest9.UpdateTestResult(TestResult.PASS);
                                    QITest9.UpdateTestDesc("Tester sent Request_PPID at " + ModuleHelper.FormatTime(Prop2801.dStartTime, Units.SEC), -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(QITest9, Prop2801.GlobalPktIndex, Prop2801.dStartTime, Prop2801.dStopTime);
                                    
                                    qITest.AddTest(QITest9);
                                    Request_PPID = ObjComm.objhelper.GetQImessageResponse_PPDE(pT.qIMsgs, MsgType.Proprietary_0x28, Prop2801);
                                    if (Request_PPID != null)
                                    {
                                        // The final flag differs from the PPTX verification (false
                                        // there, true here); the reply is checked as a Power
                                        // Profile Definition Response.
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(Request_PPID, MsgType.Power_Profile_Definition_Response, QITest0, true);
                                        qITest.AddTest(QITest0);
                                    }
                                    else
                                    {
                                        QITest0.UpdateTestDesc("Response message PPID not found, Verify the setup and rerun", -1);
                                        // A missing PPID reply is reported as NOT_EXECUTED,
                                        // whereas every other missing event in this method is
                                        // reported as FAIL.
                                        QITest0.UpdateTestResult(TestResult.NOT_EXECUTED);
                                        qITest.AddTest(QITest0);
                                    }
                                }
                                else
                                {
                                    QITest9.UpdateTestResult(TestResult.FAIL);
                                    QITest9.UpdateTestDesc("Tester failed to send Request_PPID packet, verify the setup and rerun.", -1);
                                    qITest.AddTest(QITest9);
                                }


                            }
                            else
                            {
                                QITest4.UpdateTestResult(TestResult.FAIL);
                                QITest4.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.", -1);
                                qITest.AddTest(QITest4);
                            }

                        }
                        else
                        {
                            QITest2.UpdateTestResult(TestResult.FAIL);
                            QITest2.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.", -1);
                            qITest.AddTest(QITest2);
                        }
                    }
                }
                else
                {
                    QITest1.UpdateTestDesc("Tester failed to send Prop_0x28 in Power Transfer phase, Verify the setup and rerun.", -1);
                    QITest1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QITest1);
                }
            }
            catch (Exception ex)
            {
                // The log line names ValidateTest, although the exception arises in ValidateTest1;
                // the sub-results added before the failure remain on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;
        }
        /// <summary>
        /// Builds the live status conditions that waitforvalidMsgs watches during capture. Each
        /// element carries one text for when its message is seen and one for while it is still
        /// missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> sms = new List<StatusMessageElement>();
            // First condition: a ControlError message is taken as established communication with
            // the BSUT.
            StatusMessageElement s1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Established_Communication);
            s1.strReceivedExpData = "Tester established communication with BSUT.";
            s1.strNotreceivedExpData = "Tester yet to establish communication, please adjust the coil!";
            sms.Add(s1);
            // Second condition: a Proprietary 0x28 packet from the tester, which is the same
            // message type that ValidateTest1 later needs to locate the power-transfer phase.
            StatusMessageElement s2 = new StatusMessageElement(MsgType.Proprietary_0x28, false, 2, MsgDecodedEnum.Established_Communication);
            s2.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
            s2.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
            sms.Add(s2);
            // Both elements are wrapped together with the value 2, and that count equals the
            // number of elements added above.
            StatusMessage i = new StatusMessage(sms, 2);
            return i;
        }
    }
}
