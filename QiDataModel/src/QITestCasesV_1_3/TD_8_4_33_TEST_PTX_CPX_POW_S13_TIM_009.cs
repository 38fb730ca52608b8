/*
 * Runs and grades a Qi tester session in which a packet starting with the MsgType.ADT byte is
 * inserted during power transfer. ExecuteTestcase opens the service, configures the tester with
 * that packet, captures device messages while status prompts from AddStatusMsgs are shown, stores
 * the capture as a QIvalidationhelper, and closes the service. ValidateTest() later takes the
 * first stored helper and passes it to the two-argument overload. That overload appends
 * sub-results to the test's QITestResult: the power transfer phase, the inserted packet, five
 * rounds of sequence and T_Response checks, and a check over the first five responses.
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
    /// QI TestCase:TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009 containing Test case related information and its validation.
    /// This Test class checks the responses to the ADT/4e packet.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009 : iTestCase
    {
        /// <summary>
        /// Filled in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject(false). Every
        /// tester call in ExecuteTestcase and ValidateTest goes through it, and the public setter
        /// can replace it.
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
        /// Stays null until assigned, and must be set before ExecuteTestcase or ValidateTest runs,
        /// because both read TestId and TestResultObject from it.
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
        /// Constructor for TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009 test class.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009()
        {
            // Creating the list here means qIvalidationhelpers.Add in ExecuteTestcase has a list
            // to append to, unless the setter later assigns null.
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
        /// Function to Execute TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009 Test case test steps.
        /// TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009 :  This Test function configures 
        /// the QI tester to insert an ADT/4e packet during Power Transfer
        /// and captures the messages from the device.
        /// </summary>
        /// <returns>Boolean value indicating success or failure of test</returns>
        public Boolean ExecuteTestcase()
        {
            bool sts = false;
            // The service is started before the selection check and stopped after it on both
            // paths. An unselected test therefore still opens and closes the service but stores no
            // capture.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The inserted packet is the MsgType.ADT header byte followed by the payload bytes
                // that UpdatePayload returns for that type. This list is what StartTestCase_V_1_3
                // receives as the packet to insert.
                List<byte> adt_4e = new List<byte>() { (byte)MsgType.ADT };
                adt_4e.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT));
                CoilType coiltype= CoilType.MCEL1;
                ObjComm.StartTestCase_V_1_3(QI_UI_Options.LPP,coiltype, SectionID.Baseline_1_3, true, true, adt_4e);
                // The decode step is given CoilType.TPR_1A, while the capture step below uses the
                // MCEL1 coil held in coiltype. The WaitFor(500) call sits between the two prompts.
                ObjComm.Pol_UserInteractions(TestAction.UA_Decode_and_Validate_Messages, CoilType.TPR_1A, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.UA_Capture_Messages_from_device,coiltype, true, true);//Start Capture messages and move the coil
                // Waits for the capture, passing the two-minute delay parameter and the status
                // prompts built by AddStatusMsgs. The values 10 and iFWmsupdateCount are passed
                // through as given.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the captured messages together with the capture coil. Each run appends
                // one helper, but ValidateTest grades only the first one.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,coiltype));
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
            // In manual mode nothing is graded and the stored result is left as it was, so the
            // method returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first stored helper is graded, and its sub-results are added to
                    // TestResultObject. That object's own TestResult is then passed back through
                    // UpdateTestResult.
                    sts = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase stored no capture, for example because
                    // the test was not selected, so the whole test fails with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return sts;
        }
        /// <summary>
        /// This function is used to validate 
        /// TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_009 test.
        /// </summary>
        /// <param name="qITest">QITestResult which will have the final test result</param>
        /// <returns>Boolean value indicating success or failure of test validation</returns>
        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool sts = false;
            try
            {
                // Five sub-results, numbered 1 to 5, are built up front. Each is added to qITest
                // only on the branch that uses it, so a failure at an early stage leaves the later
                // ones out of the report.
                QITestResult qITestResult_ppadt = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult qITestResult_pkt = new QITestResult("TD_8_4_33 : Verify ADT/4e packet", 2);
                QITestResult qITestResult_seq = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult qITestResult_t_response = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/4e packet", 4);
                QITestResult qITestResult_resp_timing = new QITestResult("TD_8_4_33 : Verify ADT/4e response packets timing", 5);
                
                // The capture must contain a power transfer phase with a valid ADT message. If
                // none is found, only sub-result 1 is recorded, as FAIL.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT, -1, MsgDecodedEnum.validmsg);
                if (qIPhaseControl != null)
                {
                    // The phase just found is replaced by the one GetMaxPhaseMsgs returns for ADT,
                    // and every later phase lookup reads this phase's message list.
                    qIPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT);
                    qITestResult_ppadt.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITestResult_ppadt);
                    // The ADT message fetched from the phase with index argument 1 is taken as the
                    // inserted packet. Its index and timing are mapped onto sub-result 2 so the
                    // report can point to it.
                    QIMsg qIMsg_ADT_4e = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.ADT, 1);
                    if (qIMsg_ADT_4e != null)
                    {
                        qITestResult_pkt.UpdateTestResult(TestResult.PASS);
                        qITestResult_pkt.UpdateTestDesc("Tester sent ADT/4e packet at " + ModuleHelper.FormatTime(qIMsg_ADT_4e.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult_pkt, qIMsg_ADT_4e.GlobalPktIndex, qIMsg_ADT_4e.dStartTime, qIMsg_ADT_4e.dStopTime);
                        qITest.AddTest(qITestResult_pkt);
                        // This is the expected order of one insertion round. A round counts as
                        // found only when the helper returns exactly this many messages, here
                        // three.
                        List<MsgType> ADT_4e_Responses = new List<MsgType> { MsgType.WPT_Extended_Prop, MsgType.ReceivedPower, MsgType.ADT};
                        List<MsgType> qIMsgTypes_ADT_4e;

                        // Five rounds are checked, and each adds one sequence result and one
                        // T_Response result, so this loop always adds ten entries.
                        for (int i = 0; i < 5; i++)
                        {
                            // The round index i is passed to the helper, and qIMsgTypes_ADT_4e is
                            // filled by the call as an out value.
                            List<QIMsg> qIMsgs_ADTResponse1 = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl.qIMsgs, ADT_4e_Responses, out qIMsgTypes_ADT_4e, i);

                            // Fresh results are made for each round, replacing the ones made
                            // before the loop. Their titles name the round through
                            // nthDescription(i+1), so i = 0 describes round 1.
                            qITestResult_seq = new QITestResult("TD_8_4_33 : Verify "+ModuleHelper.nthDescription(i+1)+ " Inserted packet sequence", 3);
                            qITestResult_t_response = new QITestResult("TD_8_4_33 : Measure T_Response of "+ ModuleHelper.nthDescription(i+1) + " ADT/4e packet", 4);
                            if (qIMsgs_ADTResponse1.Count == ADT_4e_Responses.Count)
                            {
                                // Even when the full sequence is found, more than one entry in the
                                // out type list grades the sequence as FAIL. An out list with zero
                                // or one entry gives PASS.
                                if (qIMsgTypes_ADT_4e.Count > 1)
                                {
                                    qITestResult_seq.UpdateTestResult(TestResult.FAIL);
                                    qITestResult_seq.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/4e");
                                }
                                else
                                {
                                    qITestResult_seq.UpdateTestResult(TestResult.PASS);
                                    qITestResult_seq.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/4e at " + ModuleHelper.FormatTime(qIMsgs_ADTResponse1.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_seq, qIMsgs_ADTResponse1.First().GlobalPktIndex, qIMsgs_ADTResponse1.First().dStartTime, qIMsgs_ADTResponse1.First().dStopTime);
                                }
                                // The response is looked up in the whole capture rather than only
                                // the phase, starting from the last message of the round, which is
                                // the ADT packet.
                                QIMsg res2 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsgs_ADTResponse1.Last(), MsgDecodedEnum.validmsg);
                                if (res2 != null)
                                {
                                    // T_Response is the gap from the end of the ADT packet to the
                                    // start of its response. For example, a stop at 12.000 and a
                                    // response start at 12.008 give 0.008, which passes only if it
                                    // lies within t_Response_min to t_Response_max inclusive.
                                    double T_response_ADT_4e = res2.dStartTime - qIMsgs_ADTResponse1.Last().dStopTime;
                                    if (T_response_ADT_4e >= ObjComm.QITimingParameters.t_Response_min && T_response_ADT_4e <= ObjComm.QITimingParameters.t_Response_max)
                                        qITestResult_t_response.UpdateTestResult(TestResult.PASS);
                                    else
                                        qITestResult_t_response.UpdateTestResult(TestResult.FAIL);
                                    qITestResult_t_response.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(T_response_ADT_4e) + " at " + ModuleHelper.FormatTime(res2.dStartTime));

                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_t_response, res2.GlobalPktIndex, res2.dStartTime, res2.dStopTime);
                                }
                                else
                                {
                                    qITestResult_t_response.UpdateTestResult(TestResult.FAIL);
                                    qITestResult_t_response.UpdateTestDesc("No Response is observed for ADT/4e packet at " + ModuleHelper.FormatTime(qIMsgs_ADTResponse1.Last().dStartTime));

                                }
                            }
                            else
                            {
                                // A short or missing sequence fails both results of the round and
                                // skips the response lookup. The description gives the 1-based
                                // round number, so i = 2 prints 3.
                                qITestResult_seq.UpdateTestResult(TestResult.FAIL);
                                qITestResult_seq.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/4e for " + (i + 1) + " time.");
                                qITestResult_t_response.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(qITestResult_seq);
                            qITest.AddTest(qITestResult_t_response);
                        }
                        // The timing check takes every ADT message in the phase and keeps only the
                        // valid responses found for them in the whole capture, in phase order.
                        var ADT_4e = qIPhaseControl.qIMsgs.FindAll(x => x.msgType == MsgType.ADT); //ADT_4e packets
                        List<QIMsg> ADItresponses = new List<QIMsg>();
                        foreach (QIMsg qm in ADT_4e)
                        {
                            QIMsg res2 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qm, MsgDecodedEnum.validmsg);
                            if (res2 != null)
                                ADItresponses.Add(res2);
                        }
                        // The check passes when at least five responses exist and the fifth starts
                        // less than 60 after the first; for example, starts of 10 and 55 give 45.
                        // Nothing is added on a pass, and sub-result 5 is added as FAIL when there
                        // are only four responses or the gap is 60 or more.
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
                        qITestResult_pkt.UpdateTestDesc("Tester unable to send ADT/4e data packet.");
                        qITest.AddTest(qITestResult_pkt);
                    }
                }
                else
                {
                    qITestResult_ppadt.UpdateTestResult(TestResult.FAIL);
                    qITestResult_ppadt.UpdateTestDesc("Tester unable to send ADT/4e data packet.");
                    qITest.AddTest(qITestResult_ppadt);
                }
            }
            catch (Exception exs)
            {
                // Any exception is only logged with the test id. Sub-results added before the
                // exception stay in qITest, and the method returns false.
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

            // Two prompts are given, ordered 1 and 2: ReceivedPower for communication being
            // established, then ADT for the inserted packet. Each prompt has one text for the
            // received state and one for the not-yet-received state.
            StatusMessageElement _sm1 = new StatusMessageElement(MsgType.ReceivedPower, false, 1) { strReceivedExpData = "Tester establishes Communication with BSUT.", strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!" };
            messageElements.Add(_sm1);
            StatusMessageElement _sm3 = new StatusMessageElement(MsgType.ADT, false, 2) { strReceivedExpData = "Tester sent ADT/4e data packet.", strNotreceivedExpData = "Tester yet to send ADT/4e data packet, please adjust the coil!" };
            messageElements.Add(_sm3);
            StatusMessage statusMsgList = new StatusMessage(messageElements, 2);
            return statusMsgList;
        }
    }
}
