/*
 * Runs one tester session against the base station under test and then grades how quickly it
 * answers Received Power (RP) packets. ExecuteTestcase starts the service, drives the tester and
 * operator prompts, and waits for the messages listed by AddStatusMsgs. It then stores the capture
 * as a QIvalidationhelper in qIvalidationhelpers. The parameterless ValidateTest reads only the
 * first stored helper and hands it to the two-argument overload. The overload finds a power
 * transfer phase, pairs RP packets of charge status 0, 1 and 2 with their responses, and checks
 * each delay against QIProtocolTimeParams. ExecuteTestcase must run first; an empty helper list
 * makes validation fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroTra;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both public methods read testCase, so the host must assign it before calling them;
    /// ExecuteTestcase dereferences it immediately.
    /// </summary>
    class TD_8_4_32_TEST_PTX_CPX_POW_S13_TIM_001 : iTestCase
    {
        /// <summary>
        /// Obtained once in the constructor via GetTesterCommCfgObject(false); the public setter
        /// can swap it, and all tester calls below go through the property.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected execution appends one entry; validation reads only index 0, so without
        /// clearing, later runs keep validating the first capture.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_4_32_TEST_PTX_CPX_POW_S13_TIM_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The only job here is to generate the power signal.
        /// This can be used for poll/neg/parallel testcases.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool m_ret = false;
            // Start_Service runs even for unselected test cases, and it is paired with the
            // Stop_Service call after the if block.
            ObjComm.Start_Service(testCase.TestId);
            // Unselected cases skip the tester entirely, which leaves the helper list empty for
            // that run.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The run is started and verified on CoilType.TX_6, while the position-change
                // prompt below names CoilType.TX1.
                ObjComm.StartTestCase_V_1_3(52, CoilType.TX_6, SectionID._1_1_TIM, false, true);
                ObjComm.Pol_UserInteractions(TestAction.ChangePosistion, CoilType.TX1, true, true);
                //this is mandatory to get answer from BSUT 
                ObjComm.WaitFor(500);
               
                ObjComm.Pol_UserInteractions(TestAction.VerificationStart, CoilType.TX_6, true, true);
                // Blocks until the status messages from AddStatusMsgs are seen or the three-minute
                // delay parameter runs out; the other arguments are passed through unchanged.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots whatever messages were captured by then, so a timed-out wait still
                // stores a partial capture that validation will work on.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_6));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return m_ret;
        }

        /// <summary>
        /// This is a Overload function which is minimal information sent.
        /// </summary>
        public bool ValidateTest()
        {
            bool m_ret = false;
            // In manual mode nothing is graded here and the test result is left as the operator
            // sets it.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds step results to TestResultObject and leaves an overall
                    // TestResult on it, which the next line submits back through UpdateTestResult.
                    m_ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase never stored a capture, for example because the
                    // case was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return m_ret;
        }
        /// <summary>
        /// This is the function which to determine whether Tx passes the test or not
        /// Starts validation of requested tests. This starts the actual validation.
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool m_ret = false;
            try {
                // Step 1 records whether a power transfer phase exists; step 2 gathers every
                // response-time check into a single result object.
                QITestResult qItest_PowerTransferPhase = new QITestResult("TD_8_4_32 : Verify Power Transfer Phase", (int)TestStep.Step_1);
                QITestResult qItest_Response = new QITestResult("TD_8_4_32 : Verify Response of RP packets", (int)TestStep.Step_2);

                // A null result fails step 1 and skips every response-time check, so step 2 is
                // never added.
                QIPhaseControl qIPhaseControl_PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ReceivedPower);
               

                if (qIPhaseControl_PT != null)
                {
                    qItest_PowerTransferPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qItest_PowerTransferPhase);

                    // Only RP/0 packets are taken from the power transfer phase itself; RP/1 and
                    // RP/2 come from the earlier PING phase fetched next.
                    List<QIMsg>  qimsg_RP_pkt = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControl_PT.qIMsgs, MsgType.ReceivedPower);
                    // Looks backward from the power transfer phase's index for a PING phase; if
                    // none is returned, the next line throws and the catch below logs it, leaving
                    // only step 1 on qITest.
                    QIPhaseControl qIPhasecontrol_previous = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.PING, qIPhaseControl_PT.index);
                    List<QIMsg> qimsg_RP_pkt_initial = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhasecontrol_previous.qIMsgs, MsgType.ReceivedPower);
                    // Each inner list holds exactly two messages: the RP request at [0] and its
                    // response at [1].
                    List<List<QIMsg>> RP0sequences = new List<List<QIMsg>>();
                    List<List<QIMsg>> RP1sequences = new List<List<QIMsg>>();
                    List<List<QIMsg>> RP2sequences = new List<List<QIMsg>>();



                    foreach (QIMsg qi in qimsg_RP_pkt)
                    {
                        List<QIMsg> qimsg_para = new List<QIMsg>();
                        QIMsgElement qImsgElement_response = ObjComm.objhelper.GetQIdecodedElement(qi.iMsgElements, MsgDecodedEnum.ChargeStatus);
                        // If GetQIdecodedElement returns null here, the exception ends validation
                        // through the catch block.
                        if (qImsgElement_response.DecodedVal == 0)
                        {
                            // The response is looked up in the whole capture, not just the phase;
                            // RP packets with no response are dropped and never reach the timing
                            // checks.
                            QIMsg qIMsgs_response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qi , MsgDecodedEnum.ID);
                            if (qIMsgs_response != null)
                            {
                                qimsg_para.Add(qi);
                                qimsg_para.Add(qIMsgs_response);
                                RP0sequences.Add(qimsg_para);
                                qimsg_para = new List<QIMsg>();
                            }
                        }
                    }
                    // The PING-phase list is scanned twice, once for charge status 1 and once for
                    // 2, to fill the two separate lists.
                    foreach (QIMsg qi in qimsg_RP_pkt_initial)
                    {
                        QIMsgElement qImsgElement_response = ObjComm.objhelper.GetQIdecodedElement(qi.iMsgElements, MsgDecodedEnum.ChargeStatus);
                        if (qImsgElement_response.DecodedVal == 1)
                        {
                            List<QIMsg> qimsg_para = new List<QIMsg>();
                            QIMsg qIMsgs_response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qi , MsgDecodedEnum.ID);
                            if (qIMsgs_response != null)
                            {
                                qimsg_para.Add(qi);
                                qimsg_para.Add(qIMsgs_response);

                                RP1sequences.Add(qimsg_para);
                                qimsg_para = new List<QIMsg>();
                            }
                        }
                    }

                    foreach (QIMsg qi in qimsg_RP_pkt_initial)
                    {
                        QIMsgElement qImsgElement_response = ObjComm.objhelper.GetQIdecodedElement(qi.iMsgElements, MsgDecodedEnum.ChargeStatus);
                        if (qImsgElement_response.DecodedVal == 2)
                        {
                            List<QIMsg> qimsg_para = new List<QIMsg>();
                            QIMsg qIMsgs_response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qi , MsgDecodedEnum.ID);
                            if (qIMsgs_response != null)
                            {
                                qimsg_para.Add(qi);
                                qimsg_para.Add(qIMsgs_response);

                                RP2sequences.Add(qimsg_para);
                                qimsg_para = new List<QIMsg>();
                            }
                        }
                    }
                    // A fresh instance supplies the t_Response_min and t_Response_max limits used
                    // by all four checks below.
                    QIProtocolTimeParams qIProtocolTimeParam = new QIProtocolTimeParams();
                    double timediff = 0;
                    // Only the first pair of each charge status is timed; later pairs are ignored
                    // except for the extra check further down.
                    if (RP0sequences.Count > 0)
                    {
                        QIMsg qi= RP0sequences[0][1];
                        if (qi != null)
                        {
                            // The delay runs from the end of the request to the start of the
                            // response. For example, a request stopping at 1200 and a response
                            // starting at 1205 give 5, in dStartTime units.
                            timediff = qi.dStartTime - RP0sequences[0][0].dStopTime;
                            // Both limits are inclusive, and an out-of-range delay gives WARNING
                            // rather than FAIL. With the 5 from the example, PASS needs
                            // t_Response_min ≤ 5 ≤ t_Response_max.
                            if (timediff <= qIProtocolTimeParam.t_Response_max && timediff >= qIProtocolTimeParam.t_Response_min)
                                qItest_Response.UpdateTestResult(TestResult.PASS);
                            else
                                qItest_Response.UpdateTestResult(TestResult.WARNING);
                            qItest_Response.UpdateTestDesc("Measured Tresponse for RP/0 packet is " + ModuleHelper.FormatTime(timediff) + " at " + ModuleHelper.FormatTime(RP0sequences[0][0].dStopTime));
                            qItest_Response.UpdateTestDesc("Response received for RP/0 packet is " + qi.msgType.ToString() + " at " + ModuleHelper.FormatTime(qi.dStartTime));
                            // Links the step-2 result to the response packet's index and time
                            // span.
                            ModuleHelper.Map_TestResult_Index_Timing(qItest_Response, qi.GlobalPktIndex, qi.dStartTime, qi.dStopTime);

                        }
                        else
                        {
                            qItest_Response.UpdateTestResult(TestResult.FAIL);
                            qItest_Response.UpdateTestDesc("No response received for RP/0 packet at " + ModuleHelper.FormatTime(RP0sequences[0][0].dStartTime));
                        }
                    }
                    else
                    {
                        // Each of the four checks feeds the same qItest_Response object in order:
                        // RP/0, RP/1, RP/2, then the second pair. How successive UpdateTestResult
                        // calls combine is up to QITestResult.
                        qItest_Response.UpdateTestResult(TestResult.FAIL);
                        qItest_Response.UpdateTestDesc("No RP/0 packet is sent .");
                    }

                    if (RP1sequences.Count > 0)
                    {
                        QIMsg qi = RP1sequences[0][1];
                        if (qi != null)
                        {
                            timediff = qi.dStartTime - RP1sequences[0][0].dStopTime;
                            if (timediff <= qIProtocolTimeParam.t_Response_max && timediff >= qIProtocolTimeParam.t_Response_min)
                                qItest_Response.UpdateTestResult(TestResult.PASS);
                            else
                                qItest_Response.UpdateTestResult(TestResult.WARNING);
                            qItest_Response.UpdateTestDesc("Measured response for RP/1 packet is " + ModuleHelper.FormatTime(timediff) + " at " + ModuleHelper.FormatTime(RP1sequences[0][0].dStopTime));
                            qItest_Response.UpdateTestDesc("Response received for RP/1 packet is " + qi.msgType.ToString() + " at " + ModuleHelper.FormatTime(qi.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(qItest_Response, qi.GlobalPktIndex, qi.dStartTime, qi.dStopTime);

                        }
                        else
                        {
                            qItest_Response.UpdateTestResult(TestResult.FAIL);
                            qItest_Response.UpdateTestDesc("No response received for RP/1 packet at " + ModuleHelper.FormatTime(RP1sequences[0][0].dStartTime));
                        }
                    }
                    else
                    {
                        qItest_Response.UpdateTestResult(TestResult.FAIL);
                        qItest_Response.UpdateTestDesc("No RP/1 packet is sent .");
                    }

                    if (RP2sequences.Count > 0)
                    {
                        QIMsg qi = RP2sequences[0][1];
                        if (qi != null)
                        {
                            timediff = qi.dStartTime - RP2sequences[0][0].dStopTime;
                            if (timediff <= qIProtocolTimeParam.t_Response_max && timediff >= qIProtocolTimeParam.t_Response_min)
                                qItest_Response.UpdateTestResult(TestResult.PASS);
                            else
                                qItest_Response.UpdateTestResult(TestResult.WARNING);
                            qItest_Response.UpdateTestDesc("Measured response for RP/2 packet is " + ModuleHelper.FormatTime(timediff) + " at " + ModuleHelper.FormatTime(RP2sequences[0][0].dStopTime));
                            qItest_Response.UpdateTestDesc("Response received for RP/2 packet is " + qi.msgType.ToString() + " at " + ModuleHelper.FormatTime(qi.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(qItest_Response, qi.GlobalPktIndex, qi.dStartTime, qi.dStopTime);

                        }
                        else
                        {
                            qItest_Response.UpdateTestResult(TestResult.FAIL);
                            qItest_Response.UpdateTestDesc("No response received for RP/2 packet at " + ModuleHelper.FormatTime(RP2sequences[0][0].dStartTime));
                        }
                    }
                    else
                    {
                        qItest_Response.UpdateTestResult(TestResult.FAIL);
                        qItest_Response.UpdateTestDesc("No RP/2 packet is sent .");
                    }
                    // Picks a second pair, preferring RP/1, then RP/2, then RP/0. For example, if
                    // RP1sequences has one pair and RP2sequences has three, RP2sequences[1] is
                    // used. If no list has two pairs, the empty list sends control to the FAIL
                    // branch.
                    List<QIMsg> RPsequences = RP1sequences.Count > 1 ? RP1sequences[1] : RP2sequences.Count > 1 ? RP2sequences[1] : RP0sequences.Count > 1 ? RP0sequences[1] : new List<QIMsg>();
                    if (RPsequences.Count > 0)
                    {
                        // A chosen pair always has two items, so index 1 is the response.
                        QIMsg qi = RPsequences[1];
                        if (qi != null)
                        {
                            timediff = qi.dStartTime - RPsequences[0].dStopTime;
                            if (timediff <= qIProtocolTimeParam.t_Response_max && timediff >= qIProtocolTimeParam.t_Response_min)
                                qItest_Response.UpdateTestResult(TestResult.PASS);
                            else
                                qItest_Response.UpdateTestResult(TestResult.WARNING);
                            qItest_Response.UpdateTestDesc("Measured response for RP/2 packet is " + ModuleHelper.FormatTime(timediff) + " at " + ModuleHelper.FormatTime(RPsequences[0].dStopTime));
                            qItest_Response.UpdateTestDesc("Response received for RP/2 packet is " + qi.msgType.ToString() + " at " + ModuleHelper.FormatTime(qi.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(qItest_Response,qi.GlobalPktIndex, qi.dStartTime, qi.dStopTime);

                        }
                        else
                        {
                            qItest_Response.UpdateTestResult(TestResult.FAIL);
                            qItest_Response.UpdateTestDesc("No response received for RP/2 packet at " + ModuleHelper.FormatTime(RPsequences[0].dStartTime));
                        }
                    }
                    else
                    {
                        qItest_Response.UpdateTestResult(TestResult.FAIL);
                        qItest_Response.UpdateTestDesc("No RP/2 packet is sent .");
                    }

                    // Step 2 is added once, after all four checks have updated it.
                    qITest.AddTest(qItest_Response);
                }
                else
                {
                    // Without a power transfer phase, only the failed step 1 is recorded.
                    qItest_PowerTransferPhase.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase with atleast 1 RP/0 packet..");
                    qItest_PowerTransferPhase.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qItest_PowerTransferPhase);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged: steps already added to qITest stay, later ones are
                // missing, and the method still returns m_ret.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }

            return m_ret;
        }

        /// <summary>
        /// Lists the messages the wait in ExecuteTestcase watches for. These are a communication
        /// start keyed on ID and three ReceivedPower packets keyed on ChargeStatus, each with
        /// operator texts for the received and not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //For communication establishment
            List<StatusMessageElement> smelements = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.CommStart, false, 1, MsgDecodedEnum.ID);

            sme.strReceivedExpData = "Tester establishes Communication with BSUT.";
            sme.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            smelements.Add(sme);

            // The trailing 1 here, and the 2 and 0 below, match the RP/1, RP/2 and RP/0 texts of
            // their elements.
            StatusMessageElement sme1 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.ChargeStatus, 1);

            sme1.strReceivedExpData = "Tester sent RP/1 data packet.";
            sme1.strNotreceivedExpData = "Tester yet to send RP/1 data packet, please adjust the coil!";
            smelements.Add(sme1);

            StatusMessageElement sme2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.ChargeStatus, 2);

            sme2.strReceivedExpData = "Tester sent RP/2 data packet.";
            sme2.strNotreceivedExpData = "Tester yet to send RP/2 data packet, please adjust the coil!";
            smelements.Add(sme2);

            StatusMessageElement sme3 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.ChargeStatus, 0);

            sme3.strReceivedExpData = "Tester sent RP/0 data packet.";
            sme3.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";
            smelements.Add(sme3);

            // The count passed here equals the four elements added above, so adding or removing an
            // element means updating it too.
            StatusMessage statusMessage = new StatusMessage(smelements, 4);

            return statusMessage;
        }
    }
}
