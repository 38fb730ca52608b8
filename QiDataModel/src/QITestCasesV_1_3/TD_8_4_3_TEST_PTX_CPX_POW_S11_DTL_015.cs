/*
 * Runs one tester scenario in which the tester is expected to insert ADT/4e data packets into the
 * power transfer phase, then grades the captured traffic. ExecuteTestcase configures the tester
 * with a payload headed by 70, prompts the operator, waits for the status messages built by
 * AddStatusMsgs, and stores the captured messages in qIvalidationhelpers. ValidateTest grades the
 * first stored entry and adds sub-results to the case's TestResultObject: the phase, the ADT/4e
 * packet, and, for four occurrences, the RP, CE, ADT/4e sequence and the reply to each ADT/4e.
 * ExecuteTestcase must run before ValidateTest, or the list is empty and the case fails.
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
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_015 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// All tester commands in this class are sent through this object, which the constructor
        /// takes from GetTesterCommCfgObject.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private TestCaseDetails testObj = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// ExecuteTestcase adds one entry per selected run; ValidateTest grades only index 0, so
        /// entries from later runs are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Overwritten with the list UpdatePayload returns during ExecuteTestcase; until then it is
        /// empty.
        /// </summary>
        List<byte> payload = new List<byte>();
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_015()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool testresult = false;
            // The service is started and stopped even when the case is not selected; then nothing
            // is captured and qIvalidationhelpers keeps its contents.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.UpdatePayload(70);
                // sendList is 70 followed by the bytes UpdatePayload(70) returned, so a payload of
                // n bytes gives a list of n + 1 bytes.
                List<byte> sendList = new List<byte>() { 70 };
                sendList.AddRange(payload);
                CoilType ctype = CoilType.Coil_A_11_Alien;
                // start the test... section ID : 10 is BPP
                ObjComm.StartTestCase_V_1_3(3, ctype, SectionID.BPP, true, true, sendList);
                // The operator prompt uses Alien_Current_Limit, although the tester was started
                // with ctype.
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.Alien_Current_Limit);
                ObjComm.WaitFor(500); // wait for 500 ms for tester to receive the pings and decode the power transfer phase packets
                ObjComm.Pol_UserInteractions(TestAction.REQUIRED_CONFIG, ctype);
                // Waits until the messages listed by AddStatusMsgs are seen or the two-minute
                // delay passes; 10 and iFWmsupdateCount are passed through unchanged.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are stored with ctype and ComplianceSubtestEnum.NONE for
                // the later validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, ctype));
            }

            ObjComm.Stop_Service(testCase.TestId);

            // testresult stays false; the real outcome is kept in TestResultObject.
            return testresult;
        }

        public bool ValidateTest()
        {
            bool testResult = false;
            // In manual mode grading is skipped, TestResultObject is untouched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    testResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the overload has added its sub-results, the TestResult the object now
                    // holds is applied again through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No captured entry means ExecuteTestcase captured nothing, so the case fails
                    // with a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return testResult;
        }

        /// <summary>
        /// Adds the sub-results to qITest through AddTest; the return value is false on every path,
        /// exceptions included.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool testResult = false;
            try
            {
                QITestResult qITest_ADT = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITest_ADT_pkt = new QITestResult("TD_8_4_3 : Verify ADT/4e Packet", 2);

                QITestResult qITest_RP = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITest_CE_ADT_1 = new QITestResult("TD_8_4_3 : Verify Response of ADT/4e Packet", 4);


                // This lookup only decides whether a power transfer phase with an ADT/4e message
                // exists; -1 and Power_Class are passed as given.
                QIPhaseControl InsertPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_4e, -1, MsgDecodedEnum.Power_Class);


                if (InsertPhase != null)
                {
                    // If it exists, the phase from GetMaxPhaseMsgs replaces it and is used for all
                    // later lookups.
                    InsertPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_4e);

                    qITest_ADT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_ADT);

                    QIMsg msgADT = ObjComm.objhelper.GetExpectedPacketfromPhase(InsertPhase, MsgType.ADT_4e, 1);

                    if (msgADT != null)
                    {
                        qITest_ADT_pkt.UpdateTestResult(TestResult.PASS);
                        qITest_ADT_pkt.UpdateTestDesc("Tester sent ADT/4e packet at " + ModuleHelper.FormatTime(msgADT.dStartTime, Units.SECONDS));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_ADT_pkt, msgADT.GlobalPktIndex, msgADT.dStartTime, msgADT.dStopTime);

                        qITest.AddTest(qITest_ADT_pkt);

                        // The expected order of one inserted sequence; its count of 3 is the
                        // length a match must have.
                        List<MsgType> lstmsgType = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_4e };
                        List<MsgType> lstmsgTypecopy = null;
                        // Four passes: i is the index given to the sequence search, and
                        // nthDescription(i + 1) labels them 1 to 4; two results per pass plus the
                        // phase and packet results make 10 report entries.
                        for (int i = 0; i < 4; i++)
                        {
                            List<QIMsg> qIMsgs = ObjComm.objhelper.GetQImsgSequencefromList(InsertPhase.qIMsgs, lstmsgType, out lstmsgTypecopy, i);
                            // New result objects are made on each pass, so each occurrence is
                            // reported on its own.
                            qITest_RP = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            qITest_CE_ADT_1 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/4e Packet", 4);

                            // A null list makes this comparison false, so both a missing and a
                            // partial sequence take the failing branch.
                            if (qIMsgs?.Count == lstmsgType.Count)
                            {
                                // RP is graded only when it comes first; a TP_STRENGTH ParamValue
                                // of 0 passes, and any other value fails and is quoted as
                                // RP/value.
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

                                // Runs after the RP check and overwrites its result and
                                // description, so this outcome remains: more than one entry left
                                // in lstmsgTypecopy fails, otherwise it passes.
                                if (lstmsgTypecopy.Count > 1)
                                {
                                    qITest_RP.UpdateTestResult(TestResult.FAIL);
                                    qITest_RP.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/4e");
                                }
                                else
                                {
                                    qITest_RP.UpdateTestResult(TestResult.PASS);
                                    qITest_RP.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/4e at " + ModuleHelper.FormatTime(qIMsgs.First().dStartTime, Units.SECONDS));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_RP, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);
                                }

                                // The ADT/4e comes from the matched sequence, while its reply is
                                // searched for across the whole phase.
                                QIMsg adt_msg1 = qIMsgs.Find(x => x.msgType == MsgType.ADT_4e);
                                if (adt_msg1 != null)
                                {
                                    QIMsg msg1 = ObjComm.objhelper.GetQImessageResponse(InsertPhase.qIMsgs, adt_msg1, MsgDecodedEnum.Power_Class);
                                    if (msg1 != null)
                                    {
                                        // ACK or NONE passes and NAK or PTN gives NOT_DONE; any
                                        // other type keeps the initial result of the new
                                        // QITestResult, while description and timing are still
                                        // written.
                                        if ((int)msg1.msgType == (int)MsgType.ACK || (int)msg1.msgType == (int)MsgType.NONE)
                                            qITest_CE_ADT_1.UpdateTestResult(TestResult.PASS);
                                        else if ((int)msg1.msgType == (int)MsgType.NAK || (int)msg1.msgType == (int)MsgType.PTN)
                                            qITest_CE_ADT_1.UpdateTestResult(TestResult.NOT_DONE);
                                        qITest_CE_ADT_1.UpdateTestDesc("BSUT generated " + msg1.msgType.ToString() + " response for ADT/4e packetat at" + ModuleHelper.FormatTime(msg1.dStartTime, Units.SECONDS));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest_CE_ADT_1, msg1.GlobalPktIndex, msg1.dStartTime, msg1.dStopTime);
                                    }
                                    else
                                    {
                                        // With no reply found, the failure is timed at the ADT/4e
                                        // packet.
                                        qITest_CE_ADT_1.UpdateTestResult(TestResult.FAIL);
                                        qITest_CE_ADT_1.UpdateTestDesc("No Response is observed for ADT/4e packet at " + ModuleHelper.FormatTime(adt_msg1.dStartTime, Units.SECONDS));
                                    }
                                }
                            }
                            else
                            {
                                // Both results of this pass fail, and the response result gets no
                                // description.
                                qITest_RP.UpdateTestResult(TestResult.FAIL);
                                qITest_RP.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/4e for " + ModuleHelper.nthDescription(i + 1) + " time.");
                                qITest_CE_ADT_1.UpdateTestResult(TestResult.FAIL);
                            }

                            // Both results are added whether they passed or not, so all four
                            // occurrences appear in the report.
                            qITest.AddTest(qITest_RP);
                            qITest.AddTest(qITest_CE_ADT_1);
                        }
                    }
                    else
                    {
                        // Without an ADT/4e packet the loop never runs, and only the phase and
                        // packet results are added.
                        qITest_ADT_pkt.UpdateTestResult(TestResult.FAIL);
                        qITest_ADT_pkt.UpdateTestDesc("Tester unable to send ADT/4e data packet.");
                        qITest.AddTest(qITest_ADT_pkt);
                    }
                }
                else
                {
                    // With no matching phase, only this single failed result is added.
                    qITest_ADT.UpdateTestResult(TestResult.FAIL);
                    qITest_ADT.UpdateTestDesc("Tester unable to send ADT/4e data packet.");
                    qITest.AddTest(qITest_ADT);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the TestId; results already added to qITest are kept.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return testResult;
        }

        /// <summary>
        /// Lists what waitforvalidMsgs waits for: a ControlError with order 1, then an ADT/4e with
        /// order 2, each with the text shown while it is received or still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstselmsgs = new List<StatusMessageElement>();
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Power_Class);
            msg1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstselmsgs.Add(msg1);

            StatusMessageElement msg2 = new StatusMessageElement(MsgType.ADT_4e, false, 2, MsgDecodedEnum.Power_Class);
            msg2.strReceivedExpData = "Tester sent ADT/4e data packet.";
            msg2.strNotreceivedExpData = "Tester yet to send ADT/4e, please adjust the coil!";
            lstselmsgs.Add(msg2);
            // The 2 passed here equals the number of elements in the list.
            return (new StatusMessage(lstselmsgs, 2));
        }
    }
}
