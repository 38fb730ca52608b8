/*
 * Runs one LED check of a transmitter in error mode in two stages. ExecuteTestcase drives the
 * tester through a scripted capture and stores the captured messages. ValidateTest then turns
 * those messages into graded sub-results under the test case result. State passes between the
 * stages through two places: qIvalidationhelpers, which gets one captured helper per confirmed
 * run, and resAfterEPT, which holds the operator's answer from the wait. ExecuteTestcase must
 * therefore run before ValidateTest, and with nothing captured the case is graded Failed.
 * Validation works inside one selected power-transfer phase and checks events in sequence:
 * regulation, load steps, control-error counts, proprietary request/response pairs,
 * authentication, End_Power_Transfer and the LED answer.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using QiDataModel.QuavilorPPDEV2_0;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QuavilorPPDEV2._0.LEDCheck
{
    /// <summary>
    /// Test case TD_10_11: asks the operator whether the transmitter has an LED, runs the
    /// error-mode capture, then grades the captured messages step by step into sub-results under
    /// the test case result.
    /// </summary>
    public class TD_10_11_LED_Check_TX_Error_Mode_TC1 : iTestCase
    {
        /// <summary>
        /// Wraps testObj, which starts as null. Both ExecuteTestcase and ValidateTest dereference
        /// testCase.TestId and testCase.TestResultObject, so this must be assigned before either is
        /// called.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        /// <summary>
        /// Backing field for ObjComm. Every tester call in this class goes through that property,
        /// including service start and stop, the capture wait, the message lookups and the
        /// validation helpers. Replacing it through the setter changes which instance all of those
        /// reach.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        /// <summary>
        /// Backing field for testCase. It is not set anywhere in this class.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Backing list for qIvalidationhelpers. The constructor creates it and nothing here clears
        /// it between runs. ValidateTest only checks whether it is empty and reads index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Written by the wait in ExecuteTestcase and read during validation as the operator's
        /// answer about the LED after End_Power_Transfer. It stays None when the LED question was
        /// answered No, and None grades the LED step as Warning.
        /// </summary>
        public DialogResult resAfterEPT = DialogResult.None;


        /// <summary>
        /// The constructor fetches its own communication object, but the engine overwrites ObjComm
        /// with its shared instance right after creating the test.
        /// </summary>
        public TD_10_11_LED_Check_TX_Error_Mode_TC1()
        {
            // Called with false. The instance can be replaced later through the ObjComm setter.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Created here so the Add in ExecuteTestcase and the Count check in ValidateTest work
            // on a fresh instance without a null check.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Always returns false, so the engine ignores the return value. Start_Service and
        /// Stop_Service run even when the test is not selected or the operator says there is no
        /// LED. In that case nothing is added to qIvalidationhelpers and ValidateTest reports
        /// Failed.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Never changed below, so the method returns false on every path.
            bool retVal = false;
            // The same TestId string is passed to Stop_Service at the end, which brackets the
            // whole capture between the two calls.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected test skips the prompt and the capture. Only the service start and stop
            // run, leaving qIvalidationhelpers unchanged.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // A modal Yes/No prompt. Any answer other than Yes skips the capture, so
                // validation later finds no helper and grades the case Failed.
                DialogResult dr = FWAppObj.FWHost.ShowMessage("Does PTx has LED indication ?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (dr == DialogResult.Yes)
                {
                    // Two-byte list passed unchanged to the start call below. Its meaning is
                    // defined by startTestCaseQuavilorPpdeV20.
                    List<byte> vs149 = new List<byte>();
                    // Both bytes are 0x02, so the list is {0x02, 0x02}.
                    vs149.Add(0x02);
                    vs149.Add(0x02);

                    // The literal 4, the section ED and the three true flags go unchanged to the
                    // tester call. The coil type QuavilorFreeRange matches the one recorded in the
                    // helper below.
                    ObjComm.startTestCaseQuavilorPpdeV20(4, CoilType.QuavilorFreeRange, SectionID_PPDE_2_0.ED, true, true, true, vs149);
                    // Place, a 500 ms wait, then Remove. These are user-interaction prompts in
                    // that order. The coil type differs between the place and remove calls.
                    ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.WPC_CoilA11, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.QuavilorFreeRange, true, true);

                    // Blocks until the expected messages arrive or the five-minute delay expires.
                    // The status messages from AddStatusMsgs drive what the operator sees while
                    // waiting, and the LED answer comes back in resAfterEPT.
                    ObjComm.waitforvalidMsgs_PPDE_2_0_TC5_10(10, ObjComm.QITimingParameters._5_MinutesDelay, out resAfterEPT, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // Only one helper is ever added per run, and ValidateTest reads only index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.QuavilorFreeRange));
                }
            }
            // Reached on every path out of the selected and unselected branches, so each
            // Start_Service above has a matching stop.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // Always false, as set at the start.
            return retVal;
        }
        /// <summary>
        /// Always returns false. The overall pass or fail lives in TestResultObject, which the
        /// engine later recomputes from the selected sub-results.
        /// </summary>
        public bool ValidateTest()
        {
            // Stays false; the value returned by ValidateTest1 is also false on every path.
            bool retVal = false;
            // The list is non-empty only when the operator answered Yes in ExecuteTestcase on this
            // or an earlier run.
            if (qIvalidationhelpers.Count > 0)
            {
                // Sub-results are added to TestResultObject itself, which is the same object
                // passed as qITest, along with helper 0.
                retVal = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Re-applies the current result through UpdateTestResult after the sub-tests have
                // been added to it.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                // Reached when no capture was stored, for example when the test was not selected
                // or the LED question was answered No.
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                // This text differs from the one set when ValidateTest1 catches an exception. That
                // lets a report reader tell a missing capture from a validation error.
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return retVal;
        }
        /// <summary>
        /// The checks are nested. A failed 250 mA or 500 mA load step, or a missing power-transfer
        /// phase, skips every later step, so those sub-results are never added. Exceptions are
        /// logged and the test is graded Failed.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never set below; every outcome is recorded in qITest and its sub-results instead.
            bool retVal = false;
            try
            {
                // The second constructor argument appears to be a display or order index. The
                // indices do not follow creation order; for example, the 250 mA step is 15 and the
                // 500 mA step is 2.
                QITestResult tr_TD_10_11_VR = new QITestResult("TD_10_11 : Regulate to 5.5V", 1);
                // Each sub-result is created up front, but only the ones reached by the nesting
                // below are added to qITest.
                QITestResult tr_TD_10_11_LoadCurrent250mA = new QITestResult("TD_10_11 : Switch load current to 250mA", 15);
                QITestResult tr_TD_10_11_ControlError1 = new QITestResult("TD_10_11 : Verify 10 consequent control error packets between Load", 16);
                QITestResult tr_TD_10_11_LoadCurrent500mA = new QITestResult("TD_10_11 : Switch load current to 500mA", 2);
                // This and tr_TD_10_11_ControlError3 carry the same title and differ only by the
                // index argument, 3 and 6.
                QITestResult tr_TD_10_11_ControlError2 = new QITestResult("TD_10_11 : Verify 10 consequent control error packets", 3);
                QITestResult tr_TD_10_11_PPTX_HeaderPresence = new QITestResult("TD_10_11 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult tr_TD_10_11_PPTX_ResponseValidity = new QITestResult("TD_10_11 : Verify PP_TX(0x02 0x01)", 5);

                QITestResult tr_TD_10_11_ControlError3 = new QITestResult("TD_10_11 : Verify 10 consequent control error packets", 6);
                QITestResult tr_TD_10_11_PPID_HeaderPresence = new QITestResult("TD_10_11 : Verify Request_PP_ID(0x28 0x01 0x00)", 7);
                QITestResult tr_TD_10_11_PPID_ResponseValidity = new QITestResult("TD_10_11 : Verify PP_ID(0x01 0xB0)", 8);

                // Authentication and chip signature are created here with indices 13 and 14. They
                // are added after the PP_ID step and before the PP_SET step.
                QITestResult tr_TD_10_11_Auth = new QITestResult("TD_10_11 : Verify Authentication", 13);
                QITestResult tr_TD_10_11_chip_sign = new QITestResult("TD_10_11 : Verify Chip Signature", 14);
                QITestResult tr_TD_10_11_PPSET_HeaderPresence = new QITestResult("TD_10_11 : Verify Request_PP_SET(0x28 0x06 0x69)", 9);
                QITestResult tr_TD_10_11_PPSET_ResponseValidity = new QITestResult("TD_10_11 : Verify PP_SET(0x0A 0x96)", 10);

                QITestResult tr_TD_10_11_EPT_ResponseValidity = new QITestResult("TD_10_11 : Verify End_Power_Transfer/if packet", 11);
                // Despite the name, this sub-result carries the LED check title and is graded from
                // resAfterEPT, not from control-error packets.
                QITestResult tr_TD_10_11_ControlError4 = new QITestResult("TD_10_11 : Verify LED indication after sending EPT/if", 12);
                // Selects the power-transfer phase that holds a proprietary request with value 6.
                // Every later message search is limited to this phase's messages.
                QIPhaseControl phase_ControlError = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.Proprietary, 6, MsgDecodedEnum.PropReqtoTx, false);
                // A null phase means no matching phase was captured. Only the regulation
                // sub-result is then added, marked Failed.
                if (phase_ControlError != null)
                {
                    // The expected regulation is 5.5 V with tolerance argument 5. Only a Passed
                    // result here lets the load-current checks run.
                    ObjComm.objhelper.validateVR(tr_TD_10_11_VR, phase_ControlError.qIMsgs, 5.5, 5, true);
                    // Added whatever result validateVR gave it. Any result other than Pass ends
                    // validation here with this one sub-result.
                    qITest.AddTest(tr_TD_10_11_VR);
                    if (tr_TD_10_11_VR.TestResult == TestResult.PASS)
                    {
                        // Searches the helper's full firmware assertion list for a resistive load
                        // of exactly 250 mA, not just the selected phase. The -1 is passed through
                        // unchanged.
                        AssersionMsg asr250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250, EloadMode.RESISTANCE, -1);
                        if (asr250mA != null)
                        {
                            // On success the result also gets a description with the formatted
                            // start time and the assertion's packet index and timing.
                            tr_TD_10_11_LoadCurrent250mA.UpdateTestResult(TestResult.PASS);
                            tr_TD_10_11_LoadCurrent250mA.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(asr250mA.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_LoadCurrent250mA, asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                            qITest.AddTest(tr_TD_10_11_LoadCurrent250mA);

                            // The 500 mA search uses the same assertion list and mode as the 250
                            // mA search.
                            AssersionMsg asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.RESISTANCE, -1);
                            // Falls back to any resistive load between 490 and 510 mA when no
                            // exact 500 mA assertion was logged.
                            if (asr500mA == null)
                                asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.RESISTANCE, -1);
                            // Either the exact match or the 490 to 510 mA fallback satisfies this
                            // check. For example, a logged 505 mA resistive load passes when no
                            // exact 500 mA entry exists.
                            if (asr500mA != null)
                            {
                                tr_TD_10_11_LoadCurrent500mA.UpdateTestResult(TestResult.PASS);
                                tr_TD_10_11_LoadCurrent500mA.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_LoadCurrent500mA, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                                qITest.AddTest(tr_TD_10_11_LoadCurrent500mA);

                                // Counts control-error packets by start time, inclusive at both
                                // ends, between the 250 mA and 500 mA load changes. The count must
                                // be at least 10, and "consequent" is not actually checked.
                                // First() and Last() are safe only inside the branch where the
                                // count is at least 10.
                                var _ControlError1 = phase_ControlError.qIMsgs.FindAll(x => x.dStartTime >= asr250mA.dStartTime && x.dStartTime <= asr500mA.dStartTime && x.msgType == MsgType.ControlError);
                                // Example: with 250 mA applied at 1000 and 500 mA at 3000, a
                                // control-error packet starting at exactly 1000 or 3000 counts.
                                // Nine packets in that window grade Failed and ten or more grade
                                // Pass.
                                if (_ControlError1.Count >= 10)
                                {
                                    tr_TD_10_11_ControlError1.UpdateTestResult(TestResult.PASS);
                                    tr_TD_10_11_ControlError1.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA");
                                    // The timing shown for the check spans from the first counted
                                    // packet's start to the last counted packet's stop.
                                    ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_ControlError1, _ControlError1.First().GlobalPktIndex, _ControlError1.First().dStartTime, _ControlError1.Last().dStopTime);
                                    qITest.AddTest(tr_TD_10_11_ControlError1);
                                }
                                else
                                {
                                    tr_TD_10_11_ControlError1.UpdateTestResult(TestResult.FAIL);
                                    tr_TD_10_11_ControlError1.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA");
                                    // A failed count is added without timing, and validation
                                    // continues with the proprietary request checks.
                                    qITest.AddTest(tr_TD_10_11_ControlError1);
                                }

                                // Assigned only when Request_PP_TX is found; it holds the response
                                // that gets graded.
                                QIMsg prop_PPTX_QimMSg = null;

                                // The request byte 0x0C identifies Request_PP_TX. The PP_ID search
                                // further down does not depend on finding this packet.
                                QIMsg Prop_28_0C = ObjComm.objhelper.GetExpectedQIMessage(phase_ControlError.qIMsgs, MsgType.Proprietary, MsgDecodedEnum.PropReqtoTx, 0x0C);
                                if (Prop_28_0C != null)
                                {
                                    // The window runs from the 500 mA load change to the
                                    // Request_PP_TX start, inclusive at both ends, again within
                                    // the selected phase only.
                                    var _ControlError2 = phase_ControlError.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= Prop_28_0C.dStartTime && x.msgType == MsgType.ControlError);
                                    if (_ControlError2.Count >= 10)
                                    {
                                        tr_TD_10_11_ControlError2.UpdateTestResult(TestResult.PASS);
                                        tr_TD_10_11_ControlError2.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Prop_28 0C");
                                        ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_ControlError2, _ControlError2.First().GlobalPktIndex, _ControlError2.First().dStartTime, _ControlError2.Last().dStopTime);
                                        qITest.AddTest(tr_TD_10_11_ControlError2);
                                    }
                                    else
                                    {
                                        tr_TD_10_11_ControlError2.UpdateTestResult(TestResult.FAIL);
                                        tr_TD_10_11_ControlError2.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Prop_28 0C");
                                        qITest.AddTest(tr_TD_10_11_ControlError2);
                                    }

                                    // Request_PP_TX presence is graded Pass once the request is
                                    // found, independent of the control-error count just before
                                    // it.
                                    tr_TD_10_11_PPTX_HeaderPresence.UpdateTestResult(TestResult.PASS);
                                    tr_TD_10_11_PPTX_HeaderPresence.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop_28_0C.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_PPTX_HeaderPresence, Prop_28_0C.GlobalPktIndex, Prop_28_0C.dStartTime, Prop_28_0C.dStopTime);
                                    qITest.AddTest(tr_TD_10_11_PPTX_HeaderPresence);
                                    // Looks up the proprietary message answering this specific
                                    // request within the same phase.
                                    prop_PPTX_QimMSg = ObjComm.objhelper.GetQImessageResponse_PPDE(phase_ControlError.qIMsgs, MsgType.Proprietary, Prop_28_0C);
                                    if (prop_PPTX_QimMSg != null)
                                    {
                                        // Verify_PPDE_2_0_Response sets the grade and text of the
                                        // passed sub-result against ER_1v1_PP_TX. This method then
                                        // adds that sub-result as graded.
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(prop_PPTX_QimMSg, MsgType.ER_1v1_PP_TX, tr_TD_10_11_PPTX_ResponseValidity);
                                        qITest.AddTest(tr_TD_10_11_PPTX_ResponseValidity);
                                    }
                                    else
                                    {
                                        // The response sub-result is added with Failed only when a
                                        // request was found but no response came back.
                                        tr_TD_10_11_PPTX_ResponseValidity.UpdateTestDesc("Response message for Request_PP_TX was not found.");
                                        tr_TD_10_11_PPTX_ResponseValidity.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(tr_TD_10_11_PPTX_ResponseValidity);
                                    }
                                }
                                else
                                {
                                    // With no Request_PP_TX, neither its response sub-result nor
                                    // tr_TD_10_11_ControlError2 is added. Validation still
                                    // continues to the PP_ID search.
                                    tr_TD_10_11_PPTX_HeaderPresence.UpdateTestResult(TestResult.FAIL);
                                    tr_TD_10_11_PPTX_HeaderPresence.UpdateTestDesc("Tester failed to Request_PP_TX packet, verify the setup and rerun.");
                                    qITest.AddTest(tr_TD_10_11_PPTX_HeaderPresence);
                                }

                                QIMsg prop_PPID_QimMSg = null;
                                // The byte 0x01 matches the Request_PP_ID title of the sub-result,
                                // as 0x0C did for Request_PP_TX.
                                QIMsg Prop28_01 = ObjComm.objhelper.GetExpectedQIMessage(phase_ControlError.qIMsgs, MsgType.Proprietary, MsgDecodedEnum.PropReqtoTx, 0x01);
                                if (Prop28_01 != null)
                                {
                                    // The window starts at Prop_28_0C.dStartTime, or at the
                                    // 500 mA load change when Request_PP_TX was not found.
                                    var _ControlError3 = phase_ControlError.qIMsgs.FindAll(x => x.dStartTime >= (Prop_28_0C != null ? Prop_28_0C.dStartTime : asr500mA.dStartTime) && x.dStartTime <= Prop28_01.dStartTime && x.msgType == MsgType.ControlError);
                                    if (_ControlError3.Count >= 10)
                                    {
                                        tr_TD_10_11_ControlError3.UpdateTestResult(TestResult.PASS);
                                        tr_TD_10_11_ControlError3.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_ControlError3, _ControlError3.First().GlobalPktIndex, _ControlError3.First().dStartTime, _ControlError3.Last().dStopTime);
                                        qITest.AddTest(tr_TD_10_11_ControlError3);
                                    }
                                    else
                                    {
                                        tr_TD_10_11_ControlError3.UpdateTestResult(TestResult.FAIL);
                                        tr_TD_10_11_ControlError3.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                        qITest.AddTest(tr_TD_10_11_ControlError3);
                                    }
                                    // As with PP_TX, the header result passes on presence alone,
                                    // even if tr_TD_10_11_ControlError3 failed.
                                    tr_TD_10_11_PPID_HeaderPresence.UpdateTestResult(TestResult.PASS);
                                    tr_TD_10_11_PPID_HeaderPresence.UpdateTestDesc("Tester sent Request_PP_ID at " + ModuleHelper.FormatTime(Prop28_01.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_PPID_HeaderPresence, Prop28_01.GlobalPktIndex, Prop28_01.dStartTime, Prop28_01.dStopTime);
                                    qITest.AddTest(tr_TD_10_11_PPID_HeaderPresence);
                                    prop_PPID_QimMSg = ObjComm.objhelper.GetQImessageResponse_PPDE(phase_ControlError.qIMsgs, MsgType.Proprietary, Prop28_01);
                                    if (prop_PPID_QimMSg != null)
                                    {
                                        // Graded against the PP_ID message type rather than an ER_
                                        // type, unlike the PP_TX and PP_SET responses.
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(prop_PPID_QimMSg, MsgType.PP_ID, tr_TD_10_11_PPID_ResponseValidity);
                                        qITest.AddTest(tr_TD_10_11_PPID_ResponseValidity);
                                    }
                                    else
                                    {
                                        tr_TD_10_11_PPID_ResponseValidity.UpdateTestDesc("Response message PP_ID found");
                                        tr_TD_10_11_PPID_ResponseValidity.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(tr_TD_10_11_PPID_ResponseValidity);
                                    }

                                    // Uses a throwaway QITestResult so this lookup records nothing
                                    // in the report. It searches the stream server's list of
                                    // authentication messages for the first key-response packet.
                                    AuthMsg AuthMsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.KeyRspPkt1, 0, false);
                                    // The key response comes from the stream server's
                                    // authentication list rather than from the captured helper or
                                    // the selected phase.
                                    if (AuthMsg != null)
                                    {
                                        // Created only when a key response exists, and used for
                                        // the one signature check below.
                                        CertificateEngine cert_engn = new CertificateEngine();
                                        // An empty element list is graded Warning with the same
                                        // text as an invalid signature, so the report cannot tell
                                        // the two apart.
                                        if (AuthMsg.msgElements.Count > 0)
                                        {
                                            // Chip signature verification takes the signature and
                                            // two certificate payload elements. An invalid
                                            // signature is graded Warning, not Failed; only a
                                            // missing key response fails.
                                            if (cert_engn.VerifyQuavilorChipSignature(AuthMsg.msgElements.GetMsgElement(MsgDecodedEnum.Signature)
                                                .PayloadBytes,
                                                AuthMsg.msgElements.GetMsgElement(MsgDecodedEnum.Sub_CertPayload1)
                                                .PayloadBytes,
                                                AuthMsg.msgElements.GetMsgElement(MsgDecodedEnum.Sub_CertPayload2)
                                                .PayloadBytes))
                                            {
                                                tr_TD_10_11_chip_sign.UpdateTestResult(TestResult.PASS);
                                                // The timing attached to a valid signature is that
                                                // of the first Qi message in the authentication
                                                // message.
                                                ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_chip_sign, AuthMsg.QiMsgs.First().GlobalPktIndex, AuthMsg.QiMsgs.First().dStartTime, AuthMsg.QiMsgs.First().dStopTime);
                                                tr_TD_10_11_chip_sign.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                qITest.AddTest(tr_TD_10_11_chip_sign);
                                            }
                                            else
                                            {
                                                tr_TD_10_11_chip_sign.UpdateTestResult(TestResult.WARNING);
                                                tr_TD_10_11_chip_sign.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                qITest.AddTest(tr_TD_10_11_chip_sign);
                                            }
                                        }
                                        else
                                        {
                                            tr_TD_10_11_chip_sign.UpdateTestResult(TestResult.WARNING);
                                            tr_TD_10_11_chip_sign.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(tr_TD_10_11_chip_sign);
                                        }
                                    }
                                    else
                                    {
                                        tr_TD_10_11_chip_sign.UpdateTestResult(TestResult.FAIL);
                                        tr_TD_10_11_chip_sign.UpdateTestDesc("Key Response is not found in protocol, Verify setup and rerun.");
                                        qITest.AddTest(tr_TD_10_11_chip_sign);
                                    }

                                    // Authentication is graded from the firmware assertion log,
                                    // using the first Control_Rsp entry. It is independent of the
                                    // chip-signature check above.
                                    AssersionMsg aasert = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.Control_Rsp);
                                    if (aasert != null)
                                    {
                                        // The AuthPktType test repeats the Find condition, so only
                                        // AuthStat decides between Pass and Warning here.
                                        if (aasert.AuthPktType == Auth_Pkt_Type.Control_Rsp && aasert.AuthStat == Auth_Status.Valid)
                                        {
                                            tr_TD_10_11_Auth.UpdateTestResult(TestResult.PASS);
                                            ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_Auth, aasert.GlobalPktIndex, aasert.dStartTime, aasert.dStopTime);
                                            tr_TD_10_11_Auth.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                            qITest.AddTest(tr_TD_10_11_Auth);
                                        }
                                        else
                                        {
                                            tr_TD_10_11_Auth.UpdateTestResult(TestResult.WARNING);
                                            tr_TD_10_11_Auth.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(tr_TD_10_11_Auth);
                                        }
                                    }
                                    else
                                    {
                                        // No Control_Rsp entry in the assertion log grades
                                        // authentication Failed, even when the chip signature
                                        // above passed.
                                        tr_TD_10_11_Auth.UpdateTestResult(TestResult.FAIL);
                                        tr_TD_10_11_Auth.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                        qITest.AddTest(tr_TD_10_11_Auth);
                                    }

                                    QIMsg prop_PPSET_QimMSg = null;

                                    // The byte 0x06 matches the Request_PP_SET title, as 0x0C and
                                    // 0x01 did for the earlier requests.
                                    QIMsg Prop28_06 = ObjComm.objhelper.GetExpectedQIMessage(phase_ControlError.qIMsgs, MsgType.Proprietary, MsgDecodedEnum.PropReqtoTx, 0x06);
                                    if (Prop28_06 != null)
                                    {
                                        tr_TD_10_11_PPSET_HeaderPresence.UpdateTestResult(TestResult.PASS);
                                        ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_PPSET_HeaderPresence, Prop28_06.GlobalPktIndex, Prop28_06.dStartTime, Prop28_06.dStopTime);
                                        // PP_SET and End_Power_Transfer times are formatted in
                                        // milliseconds explicitly; the PP_TX and PP_ID times use
                                        // FormatTime's default units.
                                        tr_TD_10_11_PPSET_HeaderPresence.UpdateTestDesc("Tester sent Request_PP_SET message at " + ModuleHelper.FormatTime(Prop28_06.dStartTime, Units.Miliseconds));
                                        qITest.AddTest(tr_TD_10_11_PPSET_HeaderPresence);
                                        prop_PPSET_QimMSg = ObjComm.objhelper.GetQImessageResponse_PPDE(phase_ControlError.qIMsgs, MsgType.Proprietary, Prop28_06);
                                        if (prop_PPSET_QimMSg != null)
                                        {
                                            // Graded against ER_2v0_PP_SET. The End_Power_Transfer
                                            // and LED checks run only inside this branch, after a
                                            // PP_SET response is found.
                                            ObjComm.objhelper.Verify_PPDE_2_0_Response(prop_PPSET_QimMSg, MsgType.ER_2v0_PP_SET, tr_TD_10_11_PPSET_ResponseValidity);
                                            qITest.AddTest(tr_TD_10_11_PPSET_ResponseValidity);

                                            // The End_Power_Transfer packet must carry the value
                                            // 0x02. The LED sub-result is added only when that
                                            // packet is found; otherwise it is absent rather than
                                            // failed.
                                            QIMsg EPT_Msg = ObjComm.objhelper.GetExpectedQIMessage(phase_ControlError.qIMsgs, MsgType.EndPowerTransfer, MsgDecodedEnum.EPT, 0x02);
                                            if (EPT_Msg != null)
                                            {
                                                tr_TD_10_11_EPT_ResponseValidity.UpdateTestDesc("Tester sent End_Power_Transfer/if packet at " + ModuleHelper.FormatTime(EPT_Msg.dStartTime, Units.Miliseconds));
                                                tr_TD_10_11_EPT_ResponseValidity.UpdateTestResult(TestResult.PASS);
                                                ModuleHelper.Map_TestResult_Index_Timing(tr_TD_10_11_EPT_ResponseValidity, EPT_Msg.GlobalPktIndex, EPT_Msg.dStartTime, EPT_Msg.dStopTime);
                                                // A Yes from the operator prompt during the wait
                                                // passes the LED check. Any other answer is a
                                                // Warning.
                                                if (resAfterEPT == DialogResult.Yes)
                                                    tr_TD_10_11_ControlError4.UpdateTestResult(TestResult.PASS);
                                                else
                                                    tr_TD_10_11_ControlError4.UpdateTestResult(TestResult.WARNING);
                                                // Added with a result but no description, and before
                                                // the End_Power_Transfer sub-result, so it comes
                                                // first in qITest.
                                                qITest.AddTest(tr_TD_10_11_ControlError4);
                                            }
                                            else
                                            {
                                                tr_TD_10_11_EPT_ResponseValidity.UpdateTestDesc("Tester failed to send End_Power_Transfer/if packet, Please verify setup once.");
                                                tr_TD_10_11_EPT_ResponseValidity.UpdateTestResult(TestResult.FAIL);
                                            }
                                            // Added on both branches: Pass with timing when the
                                            // packet was found, Failed without timing otherwise.
                                            qITest.AddTest(tr_TD_10_11_EPT_ResponseValidity);
                                        }
                                        else
                                        {
                                            tr_TD_10_11_PPSET_ResponseValidity.UpdateTestDesc("Response message PP_SET found.");
                                            tr_TD_10_11_PPSET_ResponseValidity.UpdateTestResult(TestResult.FAIL);
                                            // With no PP_SET response, neither the
                                            // End_Power_Transfer nor the LED sub-result is added.
                                            qITest.AddTest(tr_TD_10_11_PPSET_ResponseValidity);
                                        }
                                    }
                                    else
                                    {
                                        // A missing Request_PP_SET skips its response,
                                        // End_Power_Transfer and LED sub-results.
                                        tr_TD_10_11_PPSET_HeaderPresence.UpdateTestDesc("Tester failed to initiate Request_PP_SET.");
                                        tr_TD_10_11_PPSET_HeaderPresence.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(tr_TD_10_11_PPSET_HeaderPresence);
                                    }
                                }
                                else
                                {
                                    // A missing Request_PP_ID skips everything nested under it:
                                    // control-error window 3, the PP_ID response, chip signature,
                                    // authentication, PP_SET, End_Power_Transfer and LED.
                                    tr_TD_10_11_PPID_HeaderPresence.UpdateTestResult(TestResult.FAIL);
                                    tr_TD_10_11_PPID_HeaderPresence.UpdateTestDesc("Tester failed to Request_PP_ID packet, verify the setup and rerun.");
                                    qITest.AddTest(tr_TD_10_11_PPID_HeaderPresence);
                                }
                            }
                            else
                            {
                                // A missing 500 mA load adds this Failed result after the 250 mA
                                // Pass, and nothing further.
                                tr_TD_10_11_LoadCurrent500mA.UpdateTestResult(TestResult.FAIL);
                                tr_TD_10_11_LoadCurrent500mA.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(tr_TD_10_11_LoadCurrent500mA);
                            }
                        }
                        else
                        {
                            // A missing 250 mA load is the only sub-result added after the
                            // regulation Pass.
                            tr_TD_10_11_LoadCurrent250mA.UpdateTestResult(TestResult.FAIL);
                            tr_TD_10_11_LoadCurrent250mA.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.");
                            qITest.AddTest(tr_TD_10_11_LoadCurrent250mA);
                        }
                    }
                }
                else
                {
                    // Reached when no power-transfer phase held the expected proprietary request.
                    // The regulation sub-result carries this failure, and its check was never run.
                    tr_TD_10_11_VR.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    tr_TD_10_11_VR.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(tr_TD_10_11_VR);
                }
            }
            catch (Exception Ex)
            {
                // Logs the test id and the full exception text to the Qi debug log.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.QiDebug, testCase.TestId + " --> ValidateTest()" + Ex.ToString());
                // Only the overall result is overwritten. Sub-results added before the exception
                // stay in qITest with their own grades.
                qITest.UpdateTestResult(TestResult.FAIL);
                qITest.UpdateTestDesc("Could not validate complete messages, verify setup and re-run");
            }
            // False on every path; the outcome is carried by qITest.
            return retVal;
        }
        /// <summary>
        /// Builds the single status condition watched during the wait. Receiving a control-error
        /// packet is reported as communication being established, and the 10 is passed through to
        /// StatusMessage.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Holds a single element; the returned StatusMessage wraps only this list.
            List<StatusMessageElement> ListElements = new List<StatusMessageElement>();
            // Watches for the first control-error packet. The false and the 1 are passed through
            // unchanged, and the element is tagged TestStart.
            StatusMessageElement test = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.TestStart);
            test.strReceivedExpData = "Tester established Communication with BSUT.";
            test.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            ListElements.Add(test);
            // The 10 matches the first argument given to the wait in ExecuteTestcase.
            StatusMessage StatusLEDCheck = new StatusMessage(ListElements, 10);
            return StatusLEDCheck;
        }
    }
}
