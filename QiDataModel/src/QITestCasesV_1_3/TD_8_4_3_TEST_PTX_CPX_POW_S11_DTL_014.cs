/*
 * Runs one tester scenario in which the tester is expected to insert ADT/3o data packets into the
 * power transfer phase, then grades the captured traffic. ExecuteTestcase configures the tester
 * with a payload headed by 55, prompts the operator, waits for the status messages from
 * AddStatusMsgs, and stores the captured messages in qIvalidationhelpers. ValidateTest reads the
 * first stored entry and adds sub-results to the case's TestResultObject: the phase, the ADT/3o
 * packet, and, for four occurrences, the RP, CE, ADT/3o sequence and the reply to each ADT/3o.
 * ExecuteTestcase must run first, or the list is empty and the case fails.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_014 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// Every tester call in this class goes through this object; the constructor fills it from
        /// GetTesterCommCfgObject.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private TestCaseDetails testObj = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run, but ValidateTest reads only index 0,
        /// so entries from later runs are not graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Replaced by the list UpdatePayload returns in ExecuteTestcase; the empty list only holds
        /// until then.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_014()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool testresult = false;
            // Start_Service and Stop_Service bracket the run and both execute even when the case
            // is not selected, in which case nothing is captured and qIvalidationhelpers is left
            // unchanged.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(55);
                // sendList is the value 55 followed by the bytes UpdatePayload(55) returned, so a
                // payload of n bytes gives a list of n + 1 bytes.
                List<byte> sendList = new List<byte>() { 55 };
                sendList.AddRange(payload);
                CoilType ctype = CoilType.Coil_A_11_Alien;
                // start the test... section ID : 10 is BPP
                ObjComm.StartTestCase_V_1_3(3, ctype, SectionID.BPP, true, true, sendList);
                // The operator prompt names Alien_Current_Limit, while the tester itself was
                // started with ctype.
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.Alien_Current_Limit);
                ObjComm.WaitFor(500); // wait for 500 ms for tester to receive the pings and decode the power transfer phase packets
                ObjComm.Pol_UserInteractions(TestAction.REQUIRED_CONFIG, ctype);
                // Blocks until the messages listed by AddStatusMsgs are seen or the two-minute
                // delay runs out; 10 and iFWmsupdateCount are passed through as they are.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are stored together with ctype and
                // ComplianceSubtestEnum.NONE for ValidateTest to read later.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, ctype));
            }

            ObjComm.Stop_Service(testCase.TestId);

            // testresult is never changed, so false is returned; the outcome is recorded in
            // TestResultObject instead.
            return testresult;
        }

        public bool ValidateTest()
        {
            bool testResult = false;
            // In manual mode no grading happens: TestResultObject is left untouched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    testResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the overload has added its sub-results, the TestResult the object now
                    // holds is applied again through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing, so the case fails with
                    // a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return testResult;
        }

        /// <summary>
        /// Adds the sub-results to qITest through AddTest and returns false on every path,
        /// including after an exception.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool testResult = false;
            try
            {
                QITestResult qITest_ADT = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITest_ADT_pkt = new QITestResult("TD_8_4_3 : Verify ADT/3o Packet", 2);

                QITestResult qITest_RP = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITest_CE_ADT_1 = new QITestResult("TD_8_4_3 : Verify Response of ADT/3o Packet", 4);


                // Only checks that a power transfer phase holding an ADT/3o message exists; -1 and
                // Power_Class are passed as given.
                QIPhaseControl InsertPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_3o, -1, MsgDecodedEnum.Power_Class);


                if (InsertPhase != null)
                {
                    // Once such a phase exists, InsertPhase is replaced by the phase
                    // GetMaxPhaseMsgs returns, and every later lookup uses that phase.
                    InsertPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_3o);

                    qITest_ADT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_ADT);

                    QIMsg msgADT = ObjComm.objhelper.GetExpectedPacketfromPhase(InsertPhase, MsgType.ADT_3o, 1);

                    if (msgADT != null)
                    {
                        qITest_ADT_pkt.UpdateTestResult(TestResult.PASS);
                        qITest_ADT_pkt.UpdateTestDesc("Tester sent ADT/3o packet at " + ModuleHelper.FormatTime(msgADT.dStartTime, Units.SECONDS));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_ADT_pkt, msgADT.GlobalPktIndex, msgADT.dStartTime, msgADT.dStopTime);

                        qITest.AddTest(qITest_ADT_pkt);

                        // The expected order of one inserted sequence; its count of 3 is what the
                        // check inside the loop compares against.
                        List<MsgType> lstmsgType = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_3o };
                        List<MsgType> lstmsgTypecopy = null;
                        // Four passes, with i passed as the index to the sequence search and
                        // nthDescription(i + 1) labelling them 1 to 4; each pass adds two results,
                        // so together with the phase and packet results the report gets 10
                        // entries.
                        for (int i = 0; i < 4; i++)
                        {
                            List<QIMsg> qIMsgs = ObjComm.objhelper.GetQImsgSequencefromList(InsertPhase.qIMsgs, lstmsgType, out lstmsgTypecopy, i);
                            // Fresh result objects are made on each pass so that each occurrence
                            // is reported separately.
                            qITest_RP = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            qITest_CE_ADT_1 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/3o Packet", 4);

                            // The null-conditional makes a null list compare as not equal, so a
                            // missing sequence and a partial one both go to the failing branch.
                            if (qIMsgs?.Count == lstmsgType.Count)
                            {
                                // The RP value is graded only when RP is first; a TP_STRENGTH
                                // ParamValue of 0 passes, and any other value fails and is quoted
                                // as RP/value.
                                if (qIMsgs[0].msgType == MsgType.ReceivedPower)
                                {
                                    QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qIMsgs[0].iMsgElements, MsgDecodedEnum.TP_STRENGTH);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_RP, qIMsgs[0].GlobalPktIndex, qIMsgs[0].dStartTime, qIMsgs[0].dStopTime);
                                    if (qIMsgElement.ParamValue == 0)
                                    {
                                        qITest_RP.UpdateTestResult(TestResult.PASS);
                                        qITest_RP.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(qIMsgs.First().dStartTime, Units.SECONDS));
                                    }
                                    else
                                    {
                                        qITest_RP.UpdateTestResult(TestResult.FAIL);
                                        qITest_RP.UpdateTestDesc("Tester sent RP/" + qIMsgElement.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(qIMsgs.First().dStartTime, Units.SECONDS));

                                    }
                                }

                                // This check runs after the RP check and sets result and
                                // description again, so its outcome is what stays on qITest_RP:
                                // more than one entry left in lstmsgTypecopy fails, otherwise it
                                // passes.
                                if (lstmsgTypecopy.Count > 1)
                                {
                                    qITest_RP.UpdateTestResult(TestResult.FAIL);
                                    qITest_RP.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/3o");
                                }
                                else
                                {
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_RP, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);
                                    qITest_RP.UpdateTestResult(TestResult.PASS);
                                    qITest_RP.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/3o at " + ModuleHelper.FormatTime(qIMsgs.First().dStartTime, Units.SECONDS));
                                }

                                // The ADT/3o is taken from the matched sequence, but its reply is
                                // searched for in the whole phase.
                                QIMsg adt_msg1 = qIMsgs.Find(x => x.msgType == MsgType.ADT_3o);
                                if (adt_msg1 != null)
                                {
                                    QIMsg msg1 = ObjComm.objhelper.GetQImessageResponse(InsertPhase.qIMsgs, adt_msg1, MsgDecodedEnum.Power_Class);
                                    if (msg1 != null)
                                    {
                                        // ACK or NONE passes and NAK or PTN gives NOT_DONE; any
                                        // other type leaves the result as the new QITestResult
                                        // started, though description and timing are still
                                        // recorded.
                                        if ((int)msg1.msgType == (int)MsgType.ACK || (int)msg1.msgType == (int)MsgType.NONE)
                                            qITest_CE_ADT_1.UpdateTestResult(TestResult.PASS);
                                        else if ((int)msg1.msgType == (int)MsgType.NAK || (int)msg1.msgType == (int)MsgType.PTN)
                                            qITest_CE_ADT_1.UpdateTestResult(TestResult.NOT_DONE);
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest_CE_ADT_1, msg1.GlobalPktIndex, msg1.dStartTime, msg1.dStopTime);
                                        qITest_CE_ADT_1.UpdateTestDesc("BSUT generated " + msg1.msgType.ToString() + " response for ADT/3o packetat at" + ModuleHelper.FormatTime(msg1.dStartTime, Units.SECONDS));
                                    }
                                    else
                                    {
                                        // With no reply found, the failure is timed at the ADT/3o
                                        // packet itself.
                                        qITest_CE_ADT_1.UpdateTestResult(TestResult.FAIL);
                                        qITest_CE_ADT_1.UpdateTestDesc("No Response is observed for ADT/3o packet at " + ModuleHelper.FormatTime(adt_msg1.dStartTime, Units.SECONDS));
                                    }
                                }
                            }
                            else
                            {
                                // Both results of this pass fail; the response result gets no
                                // description.
                                qITest_RP.UpdateTestResult(TestResult.FAIL);
                                qITest_RP.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/3o for " + ModuleHelper.nthDescription(i + 1) + " time.");
                                qITest_CE_ADT_1.UpdateTestResult(TestResult.FAIL);
                            }

                            // Both results are added whether they passed or failed, so each of the
                            // four occurrences always appears in the report.
                            qITest.AddTest(qITest_RP);
                            qITest.AddTest(qITest_CE_ADT_1);
                        }
                    }
                    else
                    {
                        // Without an ADT/3o packet the loop is skipped, and only the phase and
                        // packet results are added.
                        qITest_ADT_pkt.UpdateTestResult(TestResult.FAIL);
                        qITest_ADT_pkt.UpdateTestDesc("Tester unable to send ADT/3o data packet.");
                        qITest.AddTest(qITest_ADT_pkt);
                    }
                }
                else
                {
                    // With no matching phase, only this one failed result is added.
                    qITest_ADT.UpdateTestResult(TestResult.FAIL);
                    qITest_ADT.UpdateTestDesc("Tester unable to send ADT/3o data packet.");
                    qITest.AddTest(qITest_ADT);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the TestId; results already added to qITest stay
                // there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return testResult;
        }

        /// <summary>
        /// Builds what waitforvalidMsgs watches for: a ControlError with order 1, then an ADT/3o
        /// with order 2, each carrying the text shown to the operator while it is received or still
        /// missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstselmsgs = new List<StatusMessageElement>();
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Power_Class);
            msg1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstselmsgs.Add(msg1);

            StatusMessageElement msg2 = new StatusMessageElement(MsgType.ADT_3o, false, 2, MsgDecodedEnum.Power_Class);
            msg2.strReceivedExpData = "Tester sent ADT/3o data packet.";
            msg2.strNotreceivedExpData = "Tester yet to send ADT/3o, please adjust the coil!";
            lstselmsgs.Add(msg2);
            // The 2 passed here matches the two elements in the list.
            return (new StatusMessage(lstselmsgs, 2));
        }
    }
}
