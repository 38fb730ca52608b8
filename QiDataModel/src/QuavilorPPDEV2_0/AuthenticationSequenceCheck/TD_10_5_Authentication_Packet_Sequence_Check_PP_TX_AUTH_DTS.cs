/*
 * Drives one capture of a power-transfer session through the tester and then grades the captured
 * traffic as up to seventeen sub-results of a parent test result. ExecuteTestcase starts the
 * service, triggers the test-case start and two user-interaction actions, waits for messages and
 * stores the capture in a QIvalidationhelper. ValidateTest must run afterwards, because it reads
 * only the first stored helper and hands it to ValidateTest1. ValidateTest1 walks a nested chain:
 * voltage regulation, the 250mA and 500mA load steps, control-error counts, Request_PPTX and
 * Request_PPID with their responses, then key and final authentication messages. Most steps run
 * only when the step they depend on was found. VerifyEvenHeader serves the last check, and
 * AddStatusMsgs builds the condition ExecuteTestcase waits on.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QuavilorPPDEV2_0.AuthenticationSequenceCheck
{
    /// <summary>
    /// The fields below are shared between the execute and validate phases, so one instance must
    /// serve both calls, in that order.
    /// </summary>
    public class TD_10_5_Authentication_Packet_Sequence_Check_PP_TX_AUTH_DTS : iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// ExecuteTestcase appends one helper per selected run and never clears the list, while
        /// ValidateTest reads only index 0, so a second run on the same instance adds a helper that
        /// is not graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Takes the comm configuration from GetTesterCommCfgObject with false and starts with an
        /// empty helper list, so ValidateTest reports NA if it is called before a selected
        /// ExecuteTestcase has run.
        /// </summary>
        public TD_10_5_Authentication_Packet_Sequence_Check_PP_TX_AUTH_DTS()
        {

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// testCase must be assigned first, since its TestId and TestResultObject are read here.
        /// The service is started even when the case is not selected, and Stop_Service runs on both
        /// paths; only a selected case drives the tester and records a helper.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool rv = false;
            // The test id string names the service session, and the same string is passed to
            // Stop_Service at the end.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Starts the PPDE 2.0 test case on UUT_1 with no section filter; the remaining
                // arguments are passed as they stand.
                ObjComm.startTestCaseQuavilorPpdeV20(8, CoilType.UUT_1, SectionID_PPDE_2_0.NONE, true, true);
                // Action 6D goes to the active tester coil, and action 6B goes to UUT_1 only after
                // WaitFor(500), so the two actions stay separated in this order.
                ObjComm.Pol_UserInteractions(TestAction.ACTION_6D, CoilType.ACTIVE_TESTER, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ACTION_6B, CoilType.UUT_1, true, true);
                // Waits, bounded by the five-minute delay value from QITimingParameters, for the
                // status condition built by AddStatusMsgs; the first argument and iFWmsupdateCount
                // are passed through as given.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the updated messages into a helper tagged with no compliance subtest
                // and UUT_1. The authentication checks later read ObjComm.m_StrmSrv.AuthMsgList
                // directly instead of this snapshot.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.UUT_1));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return rv;
        }
        /// <summary>
        /// Grades the captured run into testCase.TestResultObject and returns what ValidateTest1
        /// returns, or false when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool rv = false;
            if (qIvalidationhelpers.Count > 0)
            {
                // Only the first helper is graded. ValidateTest1 adds its sub-results straight
                // into TestResultObject.
                rv = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Re-applies the TestResult that TestResultObject holds after the sub-results were
                // added, passing it back through UpdateTestResult.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                // Reached when the case was not selected or ExecuteTestcase never ran, because in
                // both cases no helper was added.
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return rv;
        }
        /// <summary>
        /// Every sub-result that is reached goes into qITest through AddTest. Steps that are never
        /// reached add nothing, so the parent holds only as many entries as the chain got through.
        /// An exception is logged, and the sub-results added before it stay in qITest.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rv = false;
            try
            {
                // All seventeen sub-results are built up front with a title and a number. The
                // numbers do not follow the order of the checks below: the 250mA step uses 17 and
                // the control errors between 250mA and 500mA use 18.
                QITestResult qITestCase1 = new QITestResult("TD_10_5 : Regulate to 5.5V", 1);
                QITestResult qITestCase2 = new QITestResult("TD_10_5 : Switch load current to 250mA", 17);
                QITestResult qITestCase3 = new QITestResult("TD_10_5 : Verify 10 consequent control error packets between Load", 18);
                QITestResult qITestCase4 = new QITestResult("TD_10_5 : Switch load current to 500mA", 2);
                QITestResult qITestCase5 = new QITestResult("TD_10_5 : Verify 10 consequent control error packets", 3);
                QITestResult qITestCase6 = new QITestResult("TD_10_5 : Verify Request_PPTX(0x28 0x0C 0x00)", 4);
                QITestResult qITestCase7 = new QITestResult("TD_10_5 : Verify PPTX(0x02 0x01)", 5);
                QITestResult qITestCase8 = new QITestResult("TD_10_5 : Verify 10 consequent control error packets", 6);
                QITestResult qITestCase9 = new QITestResult("TD_10_5 : Verify Request_PPID(0x28 0x01 0x00)", 7);
                QITestResult qITestCase10 = new QITestResult("TD_10_5 : Verify PPID(0x01 0xB0)", 8);
                QITestResult qITestCase11 = new QITestResult("TD_10_5 : Verify Key Request", 9);
                QITestResult qITestCase12 = new QITestResult("TD_10_5 : Verify Key Response", 10);
                QITestResult qITestCase13 = new QITestResult("TD_10_5 : Verify Final Authentication Request", 11);
                QITestResult qITestCase14 = new QITestResult("TD_10_5 : Verify Final Authentication Response", 12);
                QITestResult qITestCase15 = new QITestResult("TD_10_5 : Verify Signature is valid in the Response", 13);
                QITestResult qITestCase16 = new QITestResult("TD_10_5 : Verify Authentication Sequence", 14);
                QITestResult qITestCase17 = new QITestResult("TD_10_5 : Verify Chip Signature", 15);

                //Validate if Reg 5.5V case is passed
                QIPhaseControl qIPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION_TRACKING, MsgType.PROP, 6, MsgDecodedEnum.Proprietary_Request_PPM_PPCAP_PKT, false);
                // The anchor is the CALIBRATION_TRACKING phase holding a PROP message decoded as
                // Proprietary_Request_PPM_PPCAP_PKT, selected with the value 6. Without it, only
                // qITestCase1 is reported, as NA.
                if (qIPhase != null)
                {
                    //Verify expected VRECT level
                    ObjComm.objhelper.validateVR(qITestCase1, qIPhase.qIMsgs, 5.5);
                    // validateVR writes the 5.5V verdict into qITestCase1, which is added before
                    // its result is read on the next line.
                    qITest.AddTest(qITestCase1);

                    // Any result other than PASS stops the chain here, leaving qITestCase1 as the
                    // only sub-result.
                    if (qITestCase1.TestResult == TestResult.PASS)
                    {
                        // Only an exact 250mA load assertion in eNormal mode is accepted; unlike
                        // the 500mA step, there is no range fallback.
                        AssersionMsg asr250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250, EloadMode.eNormal);
                        if (asr250mA != null)
                        {
                            qITestCase2.UpdateTestResult(TestResult.PASS);
                            qITestCase2.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(asr250mA.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(qITestCase2, asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                            qITest.AddTest(qITestCase2);

                            AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.eNormal);
                            // Falls back to a load assertion in the 490 to 510mA range. For
                            // example, a step logged as 498mA is accepted, while 485mA leaves
                            // asr500mA null and ends the chain with qITestCase4 as NA.
                            if (asr500mA == null)
                                asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.eNormal);
                            if (asr500mA != null)
                            {
                                qITestCase4.UpdateTestResult(TestResult.PASS);
                                qITestCase4.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(qITestCase4, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                                qITest.AddTest(qITestCase4);

                                // The window runs from the 250mA step start to the 500mA step
                                // start, both inclusive, and keeps only ControlError messages of
                                // the calibration phase. The check below compares the count alone:
                                // 12 in the window passes, and 9 reports NA rather than FAIL.
                                List<QIMsg> Control_Error_250mA_500mA = qIPhase.qIMsgs.FindAll(x => (x.dStartTime >= asr250mA.dStartTime) && (x.dStartTime <= asr500mA.dStartTime) && (x.msgType == MsgType.ControlError));
                                //TD-10.5 Verify 10 consequent control error packets inbetween change in the load current
                                if (Control_Error_250mA_500mA.Count >= 10)
                                {
                                    qITestCase3.UpdateTestResult(TestResult.PASS);
                                    qITestCase3.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA");
                                    // The mapped span runs from the first to the last control
                                    // error found in the window.
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestCase3, Control_Error_250mA_500mA.First().GlobalPktIndex, Control_Error_250mA_500mA.First().dStartTime, Control_Error_250mA_500mA.Last().dStopTime);
                                    qITest.AddTest(qITestCase3);
                                }
                                else
                                {
                                    // A short count is reported NA, and the chain carries on to
                                    // Request_PPTX regardless.
                                    qITestCase3.UpdateTestResult(TestResult.NA);
                                    qITestCase3.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA");
                                    qITest.AddTest(qITestCase3);
                                }
                                QIMsg Resp_from_BSUT_to_tester_for_PPTX = null;

                                // Finds Request_PPTX as a PROP message of the same decoded kind as
                                // the phase anchor, selected by the value 12. Request_PPID below
                                // uses the same kind with the value 1.
                                QIMsg PPTX_Request7 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase.qIMsgs, MsgType.PROP, MsgDecodedEnum.Proprietary_Request_PPM_PPCAP_PKT, 12);
                                if (PPTX_Request7 != null)
                                {
                                    //TD-10.5 Verify 10 consequent control error packets before Request_PPTX 
                                    List<QIMsg> Control_Error_500mA_Prop = qIPhase.qIMsgs.FindAll(x => (x.dStartTime >= asr500mA.dStartTime) && (x.dStartTime <= PPTX_Request7.dStartTime) && (x.msgType == MsgType.ControlError));
                                    // Second window: from the 500mA step start to the Request_PPTX
                                    // start, again inclusive and count-only.
                                    if (Control_Error_500mA_Prop.Count >= 10)
                                    {
                                        qITestCase5.UpdateTestResult(TestResult.PASS);
                                        qITestCase5.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PPTX");

                                        ModuleHelper.Map_TestResult_Index_Timing(qITestCase5, Control_Error_500mA_Prop.First().GlobalPktIndex, Control_Error_500mA_Prop.First().dStartTime, Control_Error_500mA_Prop.Last().dStopTime);
                                        qITest.AddTest(qITestCase5);
                                    }
                                    else
                                    {
                                        qITestCase5.UpdateTestResult(TestResult.NA);
                                        qITestCase5.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PPTX");
                                        qITest.AddTest(qITestCase5);
                                    }


                                    //TD-10.5 Tester sent Request_PPTX(0x28 0x0C 0x00)

                                    qITestCase6.UpdateTestResult(TestResult.PASS);
                                    // Request_PPTX is reported PASS just for being found; its
                                    // content is not checked here.
                                    qITestCase6.UpdateTestDesc("Tester sent Request_PPTX at " + ModuleHelper.FormatTime(PPTX_Request7.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestCase6, PPTX_Request7.GlobalPktIndex, PPTX_Request7.dStartTime, PPTX_Request7.dStopTime);
                                    qITest.AddTest(qITestCase6);
                                    //Verify the response
                                    Resp_from_BSUT_to_tester_for_PPTX = ObjComm.objhelper.GetQImessageResponse_PPDE(qIPhase.qIMsgs, MsgType.PROP, PPTX_Request7);
                                    if (Resp_from_BSUT_to_tester_for_PPTX != null)
                                    {
                                        // Verify_PPDE_2_0_Response sets qITestCase7's result
                                        // itself, checking the reply against PP_TRANSACTION with
                                        // false as the last flag.
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(Resp_from_BSUT_to_tester_for_PPTX, MsgType.PP_TRANSACTION, qITestCase7, false);
                                        qITest.AddTest(qITestCase7);
                                    }
                                    else
                                    {
                                        // A missing PPTX reply is reported NA, whereas a missing
                                        // PPID reply further down is reported FAIL.
                                        qITestCase7.UpdateTestDesc("Response message for Request_PPTX was not found.");
                                        qITestCase7.UpdateTestResult(TestResult.NA);
                                        qITest.AddTest(qITestCase7);
                                    }
                                }
                                else
                                {
                                    // Without Request_PPTX, qITestCase5 and qITestCase7 are never
                                    // added. The PPID search below sits outside this branch and
                                    // still runs.
                                    qITestCase6.UpdateTestResult(TestResult.NA);
                                    qITestCase6.UpdateTestDesc("Tester failed to send Request_PPTX packet, verify the setup and rerun.");
                                    qITest.AddTest(qITestCase6);
                                }


                                QIMsg Resp_from_BSUT_to_tester_for_PPID = null;

                                // Request_PPID is searched for whether or not Request_PPTX was
                                // found.
                                QIMsg PPID_Request8 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase.qIMsgs, MsgType.PROP, MsgDecodedEnum.Proprietary_Request_PPM_PPCAP_PKT, 1);
                                if (PPID_Request8 != null)
                                {

                                    //TD-10.5 Verify 10 consequent control error packets before Request_PPID
                                    List<QIMsg> Control_Error_Prop_PPID = qIPhase.qIMsgs.FindAll(x => (x.dStartTime >= PPTX_Request7.dStartTime) && (x.dStartTime <= PPID_Request8.dStartTime) && (x.msgType == MsgType.ControlError));
                                    // Third window: from PPTX_Request7.dStartTime to the
                                    // Request_PPID start, inclusive and count-only like the
                                    // others.
                                    if (Control_Error_Prop_PPID.Count >= 10)
                                    {
                                        qITestCase8.UpdateTestResult(TestResult.PASS);
                                        qITestCase8.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(qITestCase8, Control_Error_Prop_PPID.First().GlobalPktIndex, Control_Error_Prop_PPID.First().dStartTime, Control_Error_Prop_PPID.Last().dStopTime);
                                        qITest.AddTest(qITestCase8);
                                    }
                                    else
                                    {
                                        qITestCase8.UpdateTestResult(TestResult.NA);
                                        qITestCase8.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                        qITest.AddTest(qITestCase8);
                                    }

                                    //TD-10.5 Tester sent Request_PPID(0x28 0x01 0x00)
                                    qITestCase9.UpdateTestResult(TestResult.PASS);
                                    qITestCase9.UpdateTestDesc("Tester sent Request_PPID at " + ModuleHelper.FormatTime(PPID_Request8.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestCase9, PPID_Request8.GlobalPktIndex, PPID_Request8.dStartTime, PPID_Request8.dStopTime);
                                    qITest.AddTest(qITestCase9);

                                    //Verify the response
                                    Resp_from_BSUT_to_tester_for_PPID = ObjComm.objhelper.GetQImessageResponse_PPDE(qIPhase.qIMsgs, MsgType.PROP, PPID_Request8);
                                    // The authentication checks run only when the PPID reply is
                                    // present.
                                    if (Resp_from_BSUT_to_tester_for_PPID != null)
                                    {
                                        // The reply is checked against PP_IDENTIFICATION, and the
                                        // helper writes qITestCase10's result.
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(Resp_from_BSUT_to_tester_for_PPID, MsgType.PP_IDENTIFICATION, qITestCase10, false);
                                        qITest.AddTest(qITestCase10);

                                        // ValidateAuthExpectedMsgs fills qITestCase11's result
                                        // itself and returns the matched message. qITestCase11 is
                                        // added on both outcomes, but everything after it needs
                                        // the key request.
                                        AuthMsg KeyReq = ObjComm.objhelper.ValidateAuthExpectedMsgs(qITestCase11, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.KEY_REQ);
                                        if (KeyReq != null)
                                        {
                                            //TD_10.5 Key Request
                                            qITest.AddTest(qITestCase11);

                                            //TD_10.5 Key Response
                                            AuthMsg KeyResponse = ObjComm.objhelper.ValidateAuthExpectedMsgs(qITestCase12, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.KEY_RESP, 0, false);
                                            // qITestCase12 is added whether or not a key response
                                            // was found. This call passes 0 and false in addition
                                            // to the message type.
                                            qITest.AddTest(qITestCase12);
                                            //Signature verification
                                            if (KeyResponse != null)
                                            {
                                                // The chip signature is checked from three decoded
                                                // elements of the key response: the r/s signature
                                                // value, the response nonce and the chip id, each
                                                // passed as raw payload bytes.
                                                CertificateEngine certificateEngine = new CertificateEngine();
                                                // A key response with no elements is reported FAIL.
                                                // With no key response at all, qITestCase17 is never
                                                // added.
                                                if (KeyResponse.msgElements.Count > 0)
                                                {
                                                    if (certificateEngine.VerifyQuavilorChipSignature(KeyResponse.msgElements.GetMsgElement(MsgDecodedEnum.Signature_r_s_Value).PayloadBytes,
                                                                KeyResponse.msgElements.GetMsgElement(MsgDecodedEnum.AuthenticationResponseNonce).PayloadBytes,
                                                                KeyResponse.msgElements.GetMsgElement(MsgDecodedEnum.ChipId).PayloadBytes))
                                                    {
                                                        qITestCase17.UpdateTestResult(TestResult.PASS);
                                                        // Timing maps to the first Qi packet of the key
                                                        // response.
                                                        ModuleHelper.Map_TestResult_Index_Timing(qITestCase17, KeyResponse.QiMsgs.First().GlobalPktIndex, KeyResponse.QiMsgs.First().dStartTime, KeyResponse.QiMsgs.First().dStopTime);
                                                        qITestCase17.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                        qITest.AddTest(qITestCase17);
                                                    }
                                                    else
                                                    {
                                                        qITestCase17.UpdateTestResult(TestResult.FAIL);
                                                        qITestCase17.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                        qITest.AddTest(qITestCase17);
                                                    }
                                                }
                                                else
                                                {
                                                    qITestCase17.UpdateTestResult(TestResult.FAIL);
                                                    qITestCase17.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                    qITest.AddTest(qITestCase17);
                                                }
                                            }


                                            //TD_10.5 Final Authentication Request
                                            AuthMsg FinalAuthReq = ObjComm.objhelper.ValidateAuthExpectedMsgs(qITestCase13, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.FINAL_AUTH_REQ);
                                            // Without a final authentication request, qITestCase13
                                            // is still added with the result the helper gave it,
                                            // and the final-response, signature and sequence
                                            // checks are skipped.
                                            if (FinalAuthReq != null)
                                            {
                                                qITest.AddTest(qITestCase13);

                                                //TD_10.5 Final Authentication Response
                                                AuthMsg FinalAuthResp = ObjComm.objhelper.ValidateAuthExpectedMsgs(qITestCase14, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.FINAL_AUTH_RESP, 0, false);
                                                // qITestCase14 is added whether or not the final
                                                // response was found.
                                                qITest.AddTest(qITestCase14);

                                                // The signature verdict comes from the firmware
                                                // assertion list in the helper, not from the final
                                                // response found above. List.Find returns the first
                                                // assertion tagged FINAL_AUTH_RESP, and that one
                                                // decides.
                                                AssersionMsg FinalAuth = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.FINAL_AUTH_RESP);
                                                if (FinalAuth != null)
                                                {
                                                    //TD_10.5 Verify Signature is valid in theResponse
                                                    if ((FinalAuth.AuthPktType == Auth_Pkt_Type.FINAL_AUTH_RESP) && (FinalAuth.AuthStat == Auth_Status.AUTH_PASS))
                                                    {
                                                        // PASS needs AuthStat AUTH_PASS on that assertion.
                                                        // Any other status is FAIL, and a missing assertion
                                                        // is NA.
                                                        qITestCase15.UpdateTestResult(TestResult.PASS);
                                                        ModuleHelper.Map_TestResult_Index_Timing(qITestCase15, FinalAuth.GlobalPktIndex, FinalAuth.dStartTime, FinalAuth.dStopTime);
                                                        qITestCase15.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                                        qITest.AddTest(qITestCase15);
                                                        // The sequence check in qITestCase16 runs only after
                                                        // a passing signature, and it covers every message
                                                        // in AuthMsgList.
                                                        VerifyEvenHeader(qITestCase16, ObjComm.m_StrmSrv.AuthMsgList);
                                                        qITest.AddTest(qITestCase16);
                                                    }
                                                    else
                                                    {
                                                        qITestCase15.UpdateTestResult(TestResult.FAIL);
                                                        qITestCase15.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                                        qITest.AddTest(qITestCase15);
                                                    }
                                                }
                                                else
                                                {
                                                    // With no FINAL_AUTH_RESP assertion, qITestCase16 is
                                                    // not added either.
                                                    qITestCase15.UpdateTestResult(TestResult.NA);
                                                    qITestCase15.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                                    qITest.AddTest(qITestCase15);
                                                }


                                            }
                                            else
                                                qITest.AddTest(qITestCase13);
                                        }
                                        else
                                            qITest.AddTest(qITestCase11);

                                    }
                                    else
                                    {
                                        // A missing PPID reply is reported FAIL and ends the chain
                                        // before any authentication check.
                                        qITestCase10.UpdateTestDesc("Response message PPID not found, Verify the setup and rerun");
                                        qITestCase10.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(qITestCase10);
                                    }
                                }
                                else
                                {
                                    // Without Request_PPID, none of the PPID, key or final
                                    // authentication sub-results are added.
                                    qITestCase9.UpdateTestResult(TestResult.NA);
                                    qITestCase9.UpdateTestDesc("Tester failed to Request_PPID packet, verify the setup and rerun.");
                                    qITest.AddTest(qITestCase9);
                                }
                            }
                            else
                            {
                                // Without a 500mA step, none of the control-error, PPTX, PPID or
                                // authentication sub-results are added.
                                qITestCase4.UpdateTestResult(TestResult.NA);
                                qITestCase4.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(qITestCase4);
                            }
                        }
                        else
                        {
                            // Without the 250mA step, the chain ends with qITestCase1 and
                            // qITestCase2 as the only sub-results.
                            qITestCase2.UpdateTestResult(TestResult.NA);
                            qITestCase2.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.");
                            qITest.AddTest(qITestCase2);
                        }
                    }
                }
                else
                {
                    // Reported NA rather than FAIL, since without the phase nothing else can be
                    // graded.
                    qITestCase1.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    qITestCase1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(qITestCase1);
                }
            }
            catch (Exception ex)
            {
                // The log entry names the class and method. rv is returned as it stood when the
                // exception was thrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AllLogs, "TD_10_5_Authentication_Packet_Sequence_Check_PP_TX_AUTH_DTS-> ValidateTest1()" + ex);
            }
            return rv;
        }

        /// <summary>
        /// Checks each authentication message's first packet against the seven ADT message types
        /// listed below. The result is updated once per message, and a failing message also writes
        /// a description naming its AuthMsgType and the type that was found. An empty list leaves
        /// testObj untouched. Any exception, such as First() on a message with no Qi packets, is
        /// swallowed, and the updates made so far are kept.
        /// </summary>
        public void VerifyEvenHeader(QITestResult testObj, List<AuthMsg> authMsgList)
        {
            try
            {
                for (int i = 0; i < authMsgList.Count(); i++)
                {
                    // Only the first Qi packet of each message is inspected; the packets after it
                    // are not checked.
                    if (((authMsgList[i].QiMsgs.First().msgType == MsgType.ADT_1e) ||
                        (authMsgList[i].QiMsgs.First().msgType == MsgType.ADT_2e) ||
                        (authMsgList[i].QiMsgs.First().msgType == MsgType.ADT_3e) ||
                        (authMsgList[i].QiMsgs.First().msgType == MsgType.ADT_4e) ||
                        (authMsgList[i].QiMsgs.First().msgType == MsgType.ADT_56) ||
                        (authMsgList[i].QiMsgs.First().msgType == MsgType.ADT_66) ||
                        (authMsgList[i].QiMsgs.First().msgType == MsgType.ADT_76)) != true)
                    {
                        testObj.UpdateTestDesc(string.Format("First packet in the {0} was not contains ADT with Even Header. Obtained packet : {1}",
                            authMsgList[i].AuthMsgType, authMsgList[i].QiMsgs.First().msgType));
                        testObj.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                        testObj.UpdateTestResult(TestResult.PASS);
                }

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Builds the condition ExecuteTestcase waits on: one element expecting ControlError
        /// messages decoded as Tester_BSUT_communication_check, with one text for before and one
        /// for after communication is seen. The false and 1 given to the element, and the 10 given
        /// to StatusMessage, are passed as they stand.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listWaitforMsg = new List<StatusMessageElement>();

            // The not-received text asks the operator to adjust the coil, so this element tracks
            // whether tester and BSUT have started communicating.
            StatusMessageElement msg = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Tester_BSUT_communication_check);
            msg.strReceivedExpData = "Tester established Communication with BSUT.";
            msg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            listWaitforMsg.Add(msg);


            return new StatusMessage(listWaitforMsg, 10);
        }

    }

}
