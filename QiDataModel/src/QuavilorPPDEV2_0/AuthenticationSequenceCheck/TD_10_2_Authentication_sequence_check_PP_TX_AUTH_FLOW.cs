/*
 * Runs one authentication-sequence test against a tester link and then grades the captured trace
 * into a chain of sub-results. ExecuteTestcase starts the service and, if the test is selected,
 * sets up the test and applies two mode changes in order. It then waits for messages using the
 * criteria from AddStatusMsgs and stores the captured messages as one entry in
 * qIvalidationhelpers. ValidateTest must run afterwards: it reads only the first stored entry and
 * hands it to ValidateTest1. ValidateTest1 walks a nested sequence of checks (voltage regulation,
 * two load steps, control-error windows, two proprietary request/response pairs, key and
 * final-authentication exchanges, and signature checks), adding each outcome to the shared test
 * result object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Linq; using System.Xml;
 
namespace QiDataModel.QuavilorPPDEV2_0.AuthenticationSequenceCheck
{
    /// <summary>
    /// Implements the test-case contract; the constructor fills the comm object and the helper list
    /// so both are non-null before either Execute or Validate is called.
    /// </summary>
    public class TD_10_2_Authentication_sequence_check_PP_TX_AUTH_FLOW : QITestCases.iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Written by ExecuteTestcase and read by ValidateTest; each selected run appends one
        /// entry, but validation only ever looks at index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        List<QIvalidationhelper> _qivalidation = null;

        public TD_10_2_Authentication_sequence_check_PP_TX_AUTH_FLOW()
        {
            // Takes the comm configuration from its static getter, so ObjComm is usable without
            // the caller assigning it first.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty so that ValidateTest sees Count 0, and reports an abort, when
            // ExecuteTestcase captured nothing.
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Start_Service and Stop_Service bracket the whole run with the test id; Stop runs
            // even when the test is not selected, so the service is always closed again.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test captures nothing, which leaves the helper list empty and makes
            // ValidateTest report TEST_ABORT.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.startTestCaseQuavilorPpdeV20(8, CoilType.Coil_34_Coil_73, SectionID_PPDE_2_0.TD_10_2, true, true, true);
                // The pre-provision change uses Coil_34 alone, while the provision change that
                // follows uses the same combined coil type as the setup call.
                ObjComm.Pol_UserInteractions(TestAction.CLIENT_PRE_PROVISION_MODECHANGE, CoilType.Coil_34, true, true);
                // The pause keeps the pre-provision mode change strictly ahead of the provision
                // mode change.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.CLIENT_PROVISION_MODECHANGE, CoilType.Coil_34_Coil_73, true, true);
                // Blocks until the status criteria built by AddStatusMsgs are met or the
                // five-minute delay parameter runs out, using the tester's current update count.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the updated messages together with the coil type used in setup; this
                // entry is the only input ValidateTest1 receives.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Coil_34_Coil_73));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retval;
        }

        /// <summary>
        /// Turns the captured trace into a final test result; an empty capture list is reported as
        /// an abort with a setup hint rather than as a failure.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            if (qIvalidationhelpers.Count > 0)
            {
                // Only the first capture is graded, even if several runs appended entries.
                retval = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Writes the result accumulated by the sub-tests back through UpdateTestResult
                // once ValidateTest1 has added them.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ABORT);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return retval;
        }

        /// <summary>
        /// Each check below runs only if the step it depends on was found, so a missing early
        /// message stops all later sub-results from being added. Any exception is logged and
        /// swallowed, and the sub-results added before it stay in qITest.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                QITestResult m_tr1 = new QITestResult("TD_10_2 : Regulate to 5.5V", 1);
                QITestResult m_tr2 = new QITestResult("TD_10_2 : Switch load current to 250mA", 15);
                QITestResult m_tr3 = new QITestResult("TD_10_2 : Verify 10 consequent control error packets between Load", 16);
                QITestResult m_tr4 = new QITestResult("TD_10_2 : Switch load current to 500mA", 2);
                QITestResult m_tr5 = new QITestResult("TD_10_2 : Verify 10 consequent control error packets", 3);
                QITestResult m_tr6 = new QITestResult("TD_10_2 : Verify Request_PPTX(0x28 0x0C 0x00)", 4);
                QITestResult m_tr7 = new QITestResult("TD_10_2 : Verify PPTX(0x02 0x01)", 5);
                QITestResult m_tr8 = new QITestResult("TD_10_2 : Verify 10 consequent control error packets", 6);
                QITestResult m_tr9 = new QITestResult("TD_10_2 : Verify Request_PPID(0x28 0x01 0x00)", 7);
                QITestResult m_tr10 = new QITestResult("TD_10_2 : Verify PPID(0x01 0xB0)", 8);
                QITestResult m_tr11 = new QITestResult("TD_10_2 : Verify Key Request", 9);
                QITestResult m_tr12 = new QITestResult("TD_10_2 : Verify Key Response", 10);
                QITestResult m_tr13 = new QITestResult("TD_10_2 : Verify Final Authentication Request", 11);
                QITestResult m_tr14 = new QITestResult("TD_10_2 : Verify Final Authentication Response", 12);
                QITestResult m_tr15 = new QITestResult("TD_10_2 : Verify Signature is valid in the Response", 13);
                QITestResult m_tr16 = new QITestResult("TD_10_2 : Verify Chip Signature", 14);

                // Every later search uses this power-transfer phase, which must contain the
                // expected communication-configuration proprietary request; if it is absent, only
                // m_tr1 is added, as an abort.
                QIPhaseControl qIPhase1 = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.PHASE_POWER_TRANSFER, MsgType.QI_HDR_COMMUNICATION_CONFIGURATION, 6, MsgDecodedEnum.PROPRIETARY_REQUEST);
                if (qIPhase1 != null)
                {
                    // The helper sets m_tr1's result from the phase messages; only a PASS lets the
                    // load-step checks run, and any other result ends validation with m_tr1 as the
                    // only entry.
                    ObjComm.objhelper.validateVR(m_tr1, qIPhase1.qIMsgs, 5.5, 5);
                    qITest.AddTest(m_tr1);

                    if (m_tr1.TestResult == TestResult.PASS)
                    {
                        // The 250mA step must match exactly; there is no fallback range for it.
                        AssersionMsg asr250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250);
                        if (asr250mA != null)
                        {
                            m_tr2.UpdateTestResult(TestResult.PASS);
                            m_tr2.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(asr250mA.dStartTime, AppFrameWork.Units.MILLI_SEC));
                            ModuleHelper.Map_TestResult_Index_Timing(m_tr2, asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                            qITest.AddTest(m_tr2);

                            AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500);
                            // Only the 500mA step gets a tolerance: with no exact match, a load
                            // between 490 and 510 is accepted, so a step logged at 495 would still
                            // pass.
                            if (asr500mA == null)
                                asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510);
                            if (asr500mA != null)
                            {
                                m_tr4.UpdateTestResult(TestResult.PASS);
                                m_tr4.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime, AppFrameWork.Units.MILLI_SEC));
                                ModuleHelper.Map_TestResult_Index_Timing(m_tr4, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                                qITest.AddTest(m_tr4);

                                // Collects control-error packets in the phase whose start times
                                // fall between the two load-step starts, both ends included. For
                                // example, 12 matches pass, and the result is mapped from the
                                // first packet's index and start to the last packet's stop.
                                List<QIMsg> ctrlErrMsgsLoad = qIPhase1.qIMsgs.FindAll(x => x.dStartTime >= asr250mA.dStartTime && x.dStartTime <= asr500mA.dStartTime && x.msgType == MsgType.ControlError);
                                if (ctrlErrMsgsLoad.Count >= 10)
                                {
                                    m_tr3.UpdateTestResult(TestResult.PASS);
                                    m_tr3.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA");
                                    // First and Last cannot throw here, because this branch needs
                                    // at least ten entries.
                                    ModuleHelper.Map_TestResult_Index_Timing(m_tr3, ctrlErrMsgsLoad.First().GlobalPktIndex, ctrlErrMsgsLoad.First().dStartTime, ctrlErrMsgsLoad.Last().dStopTime);
                                    qITest.AddTest(m_tr3);
                                }
                                else
                                {
                                    // Too few packets is reported as TEST_ABORT rather than FAIL,
                                    // which marks the tester's run as incomplete; later checks
                                    // still continue.
                                    m_tr3.UpdateTestResult(TestResult.TEST_ABORT);
                                    m_tr3.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA");
                                    qITest.AddTest(m_tr3);
                                }

                                // Finds the first of the two proprietary requests; its start time
                                // closes the next control-error window and opens the one before
                                // the second request.
                                QIMsg QIMsgRPP1 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase1.qIMsgs, MsgType.QI_HDR_COMMUNICATION_CONFIGURATION, MsgDecodedEnum.PROPRIETARY_REQUEST, 12);
                                if (QIMsgRPP1 != null)
                                {
                                    // The window runs from the 500mA step start up to the
                                    // Request_PPTX start, both ends included, again needing ten or
                                    // more packets.
                                    List<QIMsg> ctrlErrMsgsPPTX = qIPhase1.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= QIMsgRPP1.dStartTime && x.msgType == MsgType.ControlError);
                                    if (ctrlErrMsgsPPTX.Count >= 10)
                                    {
                                        m_tr5.UpdateTestResult(TestResult.PASS);
                                        m_tr5.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PPTX");
                                        ModuleHelper.Map_TestResult_Index_Timing(m_tr5, ctrlErrMsgsPPTX.First().GlobalPktIndex, ctrlErrMsgsPPTX.First().dStartTime, ctrlErrMsgsPPTX.Last().dStopTime);
                                        qITest.AddTest(m_tr5);
                                    }
                                    else
                                    {
                                        m_tr5.UpdateTestResult(TestResult.TEST_ABORT);
                                        m_tr5.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PPTX");
                                        qITest.AddTest(m_tr5);
                                    }

                                    // Request_PPTX being found is itself the pass condition for
                                    // m_tr6; only its content is checked further, through the
                                    // response.
                                    m_tr6.UpdateTestResult(TestResult.PASS);
                                    m_tr6.UpdateTestDesc("Tester sent Request_PPTX at " + ModuleHelper.FormatTime(QIMsgRPP1.dStartTime, AppFrameWork.Units.MILLI_SEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(m_tr6, QIMsgRPP1.GlobalPktIndex, QIMsgRPP1.dStartTime, QIMsgRPP1.dStopTime);
                                    qITest.AddTest(m_tr6);

                                    // The response is searched for relative to the request just
                                    // found; the helper then sets m_tr7's result from that
                                    // response against the expected PPTX response type.
                                    QIMsg QIMsgTempRPP = ObjComm.objhelper.GetQImessageResponse_PPDE(qIPhase1.qIMsgs, MsgType.QI_HDR_COMMUNICATION_CONFIGURATION, QIMsgRPP1);
                                    if (QIMsgTempRPP != null)
                                    {
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(QIMsgTempRPP, MsgType.PROPRIETARY_RESPONSE_PPTX, m_tr7);
                                        qITest.AddTest(m_tr7);
                                    }
                                    else
                                    {
                                        m_tr7.UpdateTestDesc("Response message for Request_PPTX was not found.");
                                        m_tr7.UpdateTestResult(TestResult.TEST_ABORT);
                                        qITest.AddTest(m_tr7);
                                    }
                                }
                                else
                                {
                                    m_tr6.UpdateTestResult(TestResult.TEST_ABORT);
                                    m_tr6.UpdateTestDesc("Tester failed to send Request_PPTX packet, verify the setup and rerun.");
                                    qITest.AddTest(m_tr6);
                                }

                                // The second request is searched for whether or not the first one
                                // was found, so m_tr9 and its follow-ups can still be reported
                                // after a missing Request_PPTX.
                                QIMsg QIMsgRPP2 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase1.qIMsgs, MsgType.QI_HDR_COMMUNICATION_CONFIGURATION, MsgDecodedEnum.PROPRIETARY_REQUEST, 1);
                                if (QIMsgRPP2 != null)
                                {
                                    // This window starts at the Request_PPTX start and ends at the
                                    // Request_PPID start, so the two proprietary requests bracket
                                    // the counted packets.
                                    List<QIMsg> ctrlErrMsgsPPID = qIPhase1.qIMsgs.FindAll(x => x.dStartTime >= QIMsgRPP1.dStartTime && x.dStartTime <= QIMsgRPP2.dStartTime && x.msgType == MsgType.ControlError);
                                    if (ctrlErrMsgsPPID.Count >= 10)
                                    {
                                        m_tr8.UpdateTestResult(TestResult.PASS);
                                        m_tr8.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(m_tr8, ctrlErrMsgsPPID.First().GlobalPktIndex, ctrlErrMsgsPPID.First().dStartTime, ctrlErrMsgsPPID.Last().dStopTime);
                                        qITest.AddTest(m_tr8);
                                    }
                                    else
                                    {
                                        m_tr8.UpdateTestResult(TestResult.TEST_ABORT);
                                        m_tr8.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                        qITest.AddTest(m_tr8);
                                    }

                                    m_tr9.UpdateTestResult(TestResult.PASS);
                                    m_tr9.UpdateTestDesc("Tester sent Request_PPID at " + ModuleHelper.FormatTime(QIMsgRPP2.dStartTime, AppFrameWork.Units.MILLI_SEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(m_tr9, QIMsgRPP2.GlobalPktIndex, QIMsgRPP2.dStartTime, QIMsgRPP2.dStopTime);
                                    qITest.AddTest(m_tr9);

                                    QIMsg QIMsgTempRPP2 = ObjComm.objhelper.GetQImessageResponse_PPDE(qIPhase1.qIMsgs, MsgType.QI_HDR_COMMUNICATION_CONFIGURATION, QIMsgRPP2);
                                    if (QIMsgTempRPP2 != null)
                                    {
                                        // The helper grades the PPID response into m_tr10. A
                                        // missing response is a FAIL here, unlike the aborts used
                                        // for missing requests, and it stops the authentication
                                        // checks.
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(QIMsgTempRPP2, MsgType.PROPRIETARY_RESPONSE_PPID, m_tr10);
                                        qITest.AddTest(m_tr10);

                                        // Authentication messages are read from the stream
                                        // server's AuthMsgList, not from the captured helper. A
                                        // null return stops this branch, but m_tr11 is still added
                                        // in both cases.
                                        if (ObjComm.objhelper.ValidateAuthExpectedMsgs(m_tr11, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.REQ_KEY, 0) != null)
                                        {
                                            qITest.AddTest(m_tr11);

                                            // The key response is kept because its elements feed
                                            // the chip-signature check; m_tr12 is added whether or
                                            // not a response was returned.
                                            AuthMsg aUTHResp = ObjComm.objhelper.ValidateAuthExpectedMsgs(m_tr12, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.RESP_KEY, 0, false);
                                            qITest.AddTest(m_tr12);

                                            CertificateEngine certEngine = new CertificateEngine();
                                            // Guards against a missing response or one with no
                                            // decoded elements before individual payloads are
                                            // extracted; both cases report the same FAIL text as
                                            // an invalid signature.
                                            if (aUTHResp != null && aUTHResp.msgElements.Count > 0)
                                            {
                                                // Three payloads from the key response go to the
                                                // verifier: the key response field, the intermediate
                                                // certificate and the primary certificate. A true
                                                // return is the only way m_tr16 passes.
                                                if (certEngine.VerifyQuavilorChipSignature(aUTHResp.msgElements.GetMsgElement(MsgDecodedEnum.AUTH_KEY_RESP_FLD).PayloadBytes, aUTHResp.msgElements.GetMsgElement(MsgDecodedEnum.AUTH_RESP_KEY_CERT_RPU_INTER).PayloadBytes, aUTHResp.msgElements.GetMsgElement(MsgDecodedEnum.AUTH_RESP_KEY_CERT_RPU_PRI).PayloadBytes))
                                                {
                                                    m_tr16.UpdateTestResult(TestResult.PASS);
                                                    // Timing for the chip signature is taken from the
                                                    // first low-level message of the key response.
                                                    ModuleHelper.Map_TestResult_Index_Timing(m_tr16, aUTHResp.QiMsgs.First().GlobalPktIndex, aUTHResp.QiMsgs.First().dStartTime, aUTHResp.QiMsgs.First().dStopTime);
                                                    m_tr16.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                    qITest.AddTest(m_tr16);
                                                }
                                                else
                                                {
                                                    m_tr16.UpdateTestResult(TestResult.FAIL);
                                                    m_tr16.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                    qITest.AddTest(m_tr16);
                                                }
                                            }
                                            else
                                            {
                                                m_tr16.UpdateTestResult(TestResult.FAIL);
                                                m_tr16.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                qITest.AddTest(m_tr16);
                                            }

                                            // The final-authentication checks run after the
                                            // chip-signature result has been added, whatever that
                                            // result was; a null return still adds m_tr13.
                                            if (ObjComm.objhelper.ValidateAuthExpectedMsgs(m_tr13, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.REQ_FINAL_AUTH, 0) != null)
                                            {
                                                qITest.AddTest(m_tr13);

                                                // Its return value is not used; only the outcome
                                                // written into m_tr14 is recorded.
                                                ObjComm.objhelper.ValidateAuthExpectedMsgs(m_tr14, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.RESP_FINAL_AUTH, 0, false);
                                                qITest.AddTest(m_tr14);

                                                // The signature verdict comes from the first
                                                // firmware assertion tagged as a
                                                // final-authentication response, not from the auth
                                                // message list used above.
                                                AssersionMsg FWassersionMsg = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.RESP_FINAL_AUTH);
                                                if (FWassersionMsg != null)
                                                {
                                                    // Only an assertion with PASS status passes m_tr15;
                                                    // any other status is a FAIL, while a missing
                                                    // assertion is reported as an abort below.
                                                    if (FWassersionMsg.AuthPktType== Auth_Pkt_Type.RESP_FINAL_AUTH && FWassersionMsg.AuthStat == Auth_Status.PASS)
                                                    {
                                                        m_tr15.UpdateTestResult(TestResult.PASS);
                                                        ModuleHelper.Map_TestResult_Index_Timing(m_tr15, FWassersionMsg.GlobalPktIndex, FWassersionMsg.dStartTime, FWassersionMsg.dStopTime);
                                                        m_tr15.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                                        qITest.AddTest(m_tr15);
                                                    }
                                                    else
                                                    {
                                                        m_tr15.UpdateTestResult(TestResult.FAIL);
                                                        m_tr15.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                                        qITest.AddTest(m_tr15);
                                                    }
                                                }
                                                else
                                                {
                                                    // Absence of the assertion is treated as a capture
                                                    // or setup problem rather than as a failed
                                                    // signature.
                                                    m_tr15.UpdateTestResult(TestResult.TEST_ABORT);
                                                    m_tr15.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                                    qITest.AddTest(m_tr15);
                                                }
                                            }
                                            else
                                                qITest.AddTest(m_tr13);
                                        }
                                        else
                                            qITest.AddTest(m_tr11);
                                    }
                                    else
                                    {
                                        m_tr10.UpdateTestDesc("Response message PPID not found, Verify the setup and rerun");
                                        m_tr10.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(m_tr10);
                                    }
                                }
                                else
                                {
                                    m_tr9.UpdateTestResult(TestResult.TEST_ABORT);
                                    m_tr9.UpdateTestDesc("Tester failed to Request_PPID packet, verify the setup and rerun.");
                                    qITest.AddTest(m_tr9);
                                }
                            }
                            else
                            {
                                m_tr4.UpdateTestResult(TestResult.TEST_ABORT);
                                m_tr4.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(m_tr4);
                            }
                        }
                        else
                        {
                            m_tr2.UpdateTestResult(TestResult.TEST_ABORT);
                            m_tr2.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.");
                            qITest.AddTest(m_tr2);
                        }
                    }
                }
                else
                {
                    m_tr1.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    m_tr1.UpdateTestResult(TestResult.TEST_ABORT);
                    qITest.AddTest(m_tr1);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the class and method name so a partial result can be
                // traced; the method then returns normally.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_10_2_Authentication_sequence_check_PP_TX_AUTH_FLOW -> ValidateTest1()" + ex);
            }
            return retval;
        }

        /// <summary>
        /// Builds the criteria that waitforvalidMsgs watches: a single element keyed on
        /// control-error messages. Each outcome has its own message text, and the second one asks
        /// the operator to adjust the coil while communication is not yet established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //create Status message

            List<StatusMessageElement> lstStatusMsg = new List<StatusMessageElement>();

            StatusMessageElement StatusMsg = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.SVY_TYPE_FLD);
            StatusMsg.strReceivedExpData = "Tester established Communication with BSUT.";
            StatusMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMsg.Add(StatusMsg);
            return new StatusMessage(lstStatusMsg, 10);
        }
    }
}
