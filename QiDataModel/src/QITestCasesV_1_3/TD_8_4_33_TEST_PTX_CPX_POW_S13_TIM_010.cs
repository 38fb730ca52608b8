/*
 * Runs and grades a Qi tester session in which a packet starting with the MsgType.ADT_o byte is
 * inserted during power transfer. ExecuteTestcase brackets the run with Start_Service and
 * Stop_Service, configures the tester with that packet, waits on the device capture with prompts
 * from AddStatusMsgs, and appends the capture to qIvalidationhelpers. ValidateTest() grades only
 * the first stored capture by calling the two-argument overload. That overload records the phase,
 * the inserted packet, five rounds of sequence and T_Response results, and a check across the
 * first five responses.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// QI TestCase:TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010 containing Test case related information and its validation.
    /// This Test class checks the responses to the ADT/4o packet.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010 : iTestCase
    {
        /// <summary>
        /// Obtained in the constructor through GetTesterCommCfgObject(false). All tester calls in
        /// this class use it, and it can be replaced through the ObjComm setter.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Get/Set QI_Testercommobject.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Null until the setter is called. ExecuteTestcase and ValidateTest both read TestId and
        /// TestResultObject from it, so it has to be assigned first.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Get/Set testObj
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// To store validation data
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Constructor for TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010 test class.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010()
        {
            // Both fields are set here so that ExecuteTestcase can append a capture without
            // creating the list itself.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Get/Set _qivalidation
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Function to Execute TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010 Test case test steps.
        /// TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010 :  This Test function configures 
        /// the QI tester to insert an ADT/4o packet during Power Transfer
        /// and captures the messages from the device.
        /// </summary>
        /// <returns>Boolean value indicating success or failure of test</returns>
        public Boolean ExecuteTestcase()
        {
            bool sts = false;
            // Start_Service runs before the selection check and Stop_Service runs after it, so an
            // unselected test opens and closes the service without capturing anything.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The packet to insert is the MsgType.ADT_o type byte followed by the payload
                // bytes that UpdatePayload produces for the same type. It is handed to
                // StartTestCase_V_1_3 on the next call but one.
                List<byte> ADT_4o = new List<byte>() { (byte)MsgType.ADT_o };
                ADT_4o.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_o));
                CoilType coiltype = CoilType.MCEL1;
                ObjComm.StartTestCase_V_1_3(QI_UI_Options.LPP,coiltype, SectionID.Baseline_1_3, true, true, ADT_4o);
                // The decode prompt names CoilType.TPR_1A, whereas the capture prompt below names
                // the MCEL1 coil from coiltype. WaitFor(500) is called between them.
                ObjComm.Pol_UserInteractions(TestAction.UA_Decode_and_Validate_Messages, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.UA_Capture_Messages_from_device,coiltype, true, true);//Start Capture messages and move the coil
                // Waits for the capture using the two-minute delay parameter and the prompts from
                // AddStatusMsgs. The values 10 and iFWmsupdateCount are passed on as they stand.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // One helper holding the captured messages and the capture coil is appended per
                // run. Only index 0 is graded later.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coiltype));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return sts;
        }
        /// <summary>
        /// 1. This Function is to validate the complete Test case.
        /// 2. The validation depends upon the captured messages.
        /// 3. This function calls other ValidateTest function.
        /// </summary>
        /// <returns>True if success else False for failure</returns>
        public Boolean ValidateTest()
        {
            bool sts = false;
            // Manual mode skips all grading, so the result object is not touched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades the first stored capture into TestResultObject. The object's
                    // TestResult is then re-applied through UpdateTestResult.
                    sts = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture, as happens when ExecuteTestcase ran with the test
                    // unselected, fails the test outright with a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return sts;
        }
        /// <summary>
        /// This function is used to validate 
        /// TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_010 test.
        /// </summary>
        /// <param name="qITest">QITestResult which will have the final test result</param>
        /// <returns>Boolean value indicating success or failure of test validation</returns>
        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool sts = false;
            try
            {
                // Sub-results 1 to 5 are created here but added to qITest only where they are
                // used. A phase or packet failure therefore ends the report at that entry.
                QITestResult qITestResult_ppadt = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult qITestResult_pkt = new QITestResult("TD_8_4_33 : Verify ADT/4o packet", 2);
                QITestResult qITestResult_seq = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult qITestResult_t_response = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/4o packet", 4);
                QITestResult qITestResult_resp_timing = new QITestResult("TD_8_4_33 : Verify ADT/4o response packets timing", 5);
                
                // Looks for a power transfer phase holding a valid ADT_o message. When none
                // exists, only sub-result 1 is reported, as FAIL.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_o, -1, MsgDecodedEnum.validmsg);
                if (qIPhaseControl != null)
                {
                    // From here on, the phase is the one GetMaxPhaseMsgs returns for ADT_o, and
                    // its message list feeds every later lookup in the phase.
                    qIPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_o);
                    
                    qITestResult_ppadt.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITestResult_ppadt);
                    // The ADT_o message fetched with index argument 1 is reported as the inserted
                    // packet, with its index and timing mapped onto sub-result 2.
                    QIMsg qIMsg_ADT_4o = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.ADT_o, 1);
                    if (qIMsg_ADT_4o != null)
                    {
                        qITestResult_pkt.UpdateTestResult(TestResult.PASS);
                        qITestResult_pkt.UpdateTestDesc("Tester sent ADT/4o packet at " + ModuleHelper.FormatTime(qIMsg_ADT_4o.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult_pkt, qIMsg_ADT_4o.GlobalPktIndex, qIMsg_ADT_4o.dStartTime, qIMsg_ADT_4o.dStopTime);
                        qITest.AddTest(qITestResult_pkt);
                        // These are the three message types that make up one round. A round is
                        // found only when the helper returns exactly three messages.
                        List<MsgType> ADT_4o_Responses = new List<MsgType> { MsgType.WPT_Extended_Prop, MsgType.ReceivedPower, MsgType.ADT_o };
                        List<MsgType> qIMsgTypes_ADT_4o;

                        // The loop always runs five rounds and adds two results per round, ten in
                        // total, whether each round passes or fails.
                        for (int i = 0; i < 5; i++)
                        {
                            // The round index i is handed to the helper, and qIMsgTypes_ADT_4o
                            // receives the out type list the helper returns.
                            List<QIMsg> qIMsgs_ADTResponse1 = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl.qIMsgs, ADT_4o_Responses, out qIMsgTypes_ADT_4o, i);

                            // Each round gets its own result objects, replacing those made before
                            // the loop. nthDescription(i+1) titles them, so i = 4 describes round
                            // 5.
                            qITestResult_seq = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(i+1)+ " Inserted packet sequence", 3);
                            qITestResult_t_response = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(i+1) + " ADT/4o packet", 4);
                            if (qIMsgs_ADTResponse1.Count == ADT_4o_Responses.Count)
                            {
                                // When the whole sequence is present but the out type list holds
                                // more than one entry, the sequence is still failed. Otherwise it
                                // passes and is mapped to the first message of the round.
                                if (qIMsgTypes_ADT_4o.Count > 1)
                                {
                                    qITestResult_seq.UpdateTestResult(TestResult.FAIL);
                                    qITestResult_seq.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/4o");
                                }
                                else
                                {
                                    qITestResult_seq.UpdateTestResult(TestResult.PASS);
                                    qITestResult_seq.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/4o at " + ModuleHelper.FormatTime(qIMsgs_ADTResponse1.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_seq, qIMsgs_ADTResponse1.First().GlobalPktIndex, qIMsgs_ADTResponse1.First().dStartTime, qIMsgs_ADTResponse1.First().dStopTime);
                                }
                                // The response to the round's last message, the ADT_o packet, is
                                // searched for among all captured messages rather than only the
                                // phase's messages.
                                QIMsg res2 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsgs_ADTResponse1.Last(), MsgDecodedEnum.validmsg);
                                if (res2 != null)
                                {
                                    // The gap runs from the ADT_o packet's stop time to the
                                    // response's start time. For example, 30.100 and 30.106 give
                                    // 0.006, which passes only when t_Response_min ≤ 0.006 ≤
                                    // t_Response_max.
                                    double T_response_ptx_req_1 = res2.dStartTime - qIMsgs_ADTResponse1.Last().dStopTime;
                                    if (T_response_ptx_req_1 >= ObjComm.QITimingParameters.t_Response_min && T_response_ptx_req_1 <= ObjComm.QITimingParameters.t_Response_max)
                                        qITestResult_t_response.UpdateTestResult(TestResult.PASS);
                                    else
                                        qITestResult_t_response.UpdateTestResult(TestResult.FAIL);
                                    qITestResult_t_response.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(T_response_ptx_req_1) + " at " + ModuleHelper.FormatTime(res2.dStartTime));

                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_t_response, res2.GlobalPktIndex, res2.dStartTime, res2.dStopTime);
                                }
                                else
                                {
                                    // When no valid response follows the packet, T_Response fails,
                                    // and the description cites the packet's start time rather
                                    // than a response time.
                                    qITestResult_t_response.UpdateTestResult(TestResult.FAIL);
                                    qITestResult_t_response.UpdateTestDesc("No Response is observed for ADT/4o packet at " + ModuleHelper.FormatTime(qIMsgs_ADTResponse1.Last().dStartTime));

                                }
                            }
                            else
                            {
                                // A round whose sequence is short or missing fails both results
                                // without searching for a response. The text counts from 1, so i =
                                // 0 reports 1.
                                qITestResult_seq.UpdateTestResult(TestResult.FAIL);
                                qITestResult_seq.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/4o for " + (i + 1) + " time.");
                                qITestResult_t_response.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(qITestResult_seq);
                            qITest.AddTest(qITestResult_t_response);
                        }
                        // Collects every ADT_o message in the phase and keeps, in phase order,
                        // each valid response found for it in the whole capture.
                        var ADT_4o = qIPhaseControl.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_o); //ADT_4o packets
                        List<QIMsg> ADItresponses = new List<QIMsg>();
                        foreach (QIMsg qm in ADT_4o)
                        {
                            QIMsg res2 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qm, MsgDecodedEnum.validmsg);
                            if (res2 != null)
                                ADItresponses.Add(res2);
                        }

                        // This check needs five or more responses, with the fifth starting less
                        // than 60 after the first; for example, starts of 5 and 70 give 65, which
                        // fails. A pass adds nothing to qITest, while a failure adds sub-result 5.
                        if (ADItresponses.Count >= 5 && (ADItresponses[4].dStartTime - ADItresponses[0].dStartTime < 60)) { }
                        else
                        {
                            qITestResult_resp_timing.UpdateTestDesc("5 responses not received within 60 sec");
                            qITestResult_resp_timing.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestResult_resp_timing);
                        }
                    }
                    else
                    {
                        qITestResult_pkt.UpdateTestResult(TestResult.FAIL);
                        qITestResult_pkt.UpdateTestDesc("Tester unable to send ADT/4o data packet.");
                        qITest.AddTest(qITestResult_pkt);
                    }
                }
                else
                {
                    qITestResult_ppadt.UpdateTestResult(TestResult.FAIL);
                    qITestResult_ppadt.UpdateTestDesc("Tester unable to send ADT/4o data packet.");
                    qITest.AddTest(qITestResult_ppadt);
                }
            }
            catch (Exception exs)
            {
                // An exception is logged with the test id and then swallowed. Results added before
                // it remain in qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exs);
            }
            return sts;
        }
        /// <summary>
        /// Status Message for the testcase.
        /// </summary>
        /// <returns>Status Message element</returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> messageElements = new List<StatusMessageElement>();

            // The capture waits on two prompts in order 1 and 2: ReceivedPower for communication
            // being established, then ADT_o for the inserted packet. Each prompt has separate
            // texts for the seen and not-yet-seen states.
            StatusMessageElement _sm1 = new StatusMessageElement(MsgType.ReceivedPower, false, 1) { strReceivedExpData = "Tester establishes Communication with BSUT.", strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!" };
            messageElements.Add(_sm1);
            StatusMessageElement _sm3 = new StatusMessageElement(MsgType.ADT_o, false, 2) { strReceivedExpData = "Tester sent ADT/4o data packet.", strNotreceivedExpData = "Tester yet to send ADT/4o data packet, please adjust the coil!" };
            messageElements.Add(_sm3);
            StatusMessage statusMsgList = new StatusMessage(messageElements, 2);
            return statusMsgList;
        }
    }
}
