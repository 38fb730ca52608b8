/*
 * Drives a transmitter-side PPDE 2.0 error-check test through a shared tester communication
 * object, then grades the captured trace. ExecuteTestcase configures and starts the tester only
 * when the test is selected, waits for messages, and stores one validation helper that holds the
 * captured messages and firmware assertions. ValidateTest hands the first stored helper to
 * ValidateTest1, which walks a deeply nested chain of checks: voltage regulation, load steps, runs
 * of control error packets, proprietary 0x28 requests and their responses, authentication, End
 * Power Transfer, error-mode pings and recovery time. Each check becomes a QITestResult added to
 * the caller's result object, and most checks sit inside earlier ones, so a missing step skips the
 * checks that depend on it. ExecuteTestcase must run before ValidateTest on the same instance,
 * because the helper list it fills is the only input ValidateTest reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QuavilorPPDEV2_0.ErrorCheck
{
    /// <summary>
    /// One test case behind the iTestCase interface; its three fields carry all state from the
    /// execution step to the validation step.
    /// </summary>
    public class TD_10_9_Error_Check_TX_OTP_TC2 : iTestCase
    {
        /// <summary>
        /// Must be assigned before either ExecuteTestcase or ValidateTest runs, since both
        /// dereference TestId and TestResultObject without a null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// The constructor fills this from QI_TesterCommCfg.GetTesterCommCfgObject(); every tester
        /// call and every helper lookup in this class goes through it, including objhelper and
        /// m_StrmSrv.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Starts empty. ExecuteTestcase appends one helper per selected run, and ValidateTest
        /// reads only index 0, so on a reused instance later runs are appended but the first
        /// capture is the one graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Gets the communication object from QI_TesterCommCfg and creates the empty helper list,
        /// so both are non-null before any property is set.
        /// </summary>
        public TD_10_9_Error_Check_TX_OTP_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service bracket the whole method and run whether or not the test
        /// is selected; only the tester sequence in between depends on selection.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bExecutionSuccess = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            // When the test is not selected no helper is added, which makes ValidateTest take its
            // empty-list branch and report NA.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // The two bytes, 2 and 3, go to startTestCaseQuavilorPpdeV20 as its byte-list
                // argument; this method does nothing else with them.
                List<byte> piGroupsIN_ByteArray = new List<byte>();
                piGroupsIN_ByteArray.Add(Convert.ToByte(2));
                piGroupsIN_ByteArray.Add(Convert.ToByte(3));
                // Configures the tester for this run: the TX_OTP coil type, the SS section of PPDE
                // 2.0, three true flags, the byte list and a final false flag.
                ObjComm.startTestCaseQuavilorPpdeV20(Convert.ToByte(3), CoilType.TX_OTP, SectionID_PPDE_2_0.SS,
                    true, true, true, piGroupsIN_ByteArray, false);
                // Start is issued with the WPC_Reference_RX coil type but Stop with TX_OTP; the
                // pause of 500 passed to WaitFor sits between them.
                ObjComm.Pol_UserInteractions(TestAction.Test_Start, CoilType.WPC_Reference_RX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Test_Stop, CoilType.TX_OTP);
                // Blocks until the messages named by AddStatusMsgs arrive or the wait ends; the
                // count read from iFWmsupdateCount is passed at call time, so it reflects the
                // tester state after the start/stop sequence.
                ObjComm.waitforvalidMsgs(60, Convert.ToUInt16(1200), ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the messages gathered so far into a single helper with no compliance
                // subtest; ValidateTest1 later reads its QIPhaseControl, FWassersionMsgs and
                // qIMsgs.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,
                    CoilType.TX_OTP));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bExecutionSuccess;
        }

        /// <summary>
        /// Entry point for grading. The only path to a result goes through the first stored helper;
        /// with no helper the whole test is marked NA with a setup hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool bExecutionSuccess = false;

            if (qIvalidationhelpers.Count > 0)
            {
                // ValidateTest1 adds its sub-results to TestResultObject directly, so the return
                // value is not what decides the overall result here.
                bExecutionSuccess = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);

                // Passes the object's current TestResult back into UpdateTestResult after all
                // sub-results have been added by ValidateTest1.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run"
                    );
            }
            return bExecutionSuccess;
        }

        /// <summary>
        /// Grades one captured run. It builds one QITestResult per check, then walks the trace in
        /// order: a power-transfer phase holding a 0x28/0x06 proprietary packet, the 5.5V
        /// regulation, the 250mA and 500mA load assertions, three runs of at least 10 control error
        /// packets around the Request_PP_TX and Request_PP_ID packets, their responses,
        /// chip-signature and firmware authentication checks, Request_PP_SET and its response, End
        /// Power Transfer, then the error-mode ping duration, ping interval and time until power
        /// transfer resumes. Every check that is reached ends with its result added to qITest as
        /// PASS, FAIL or NA.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, 
            QIvalidationhelper qIvalidationhelper)
        {
            bool bExecutionSuccess = false;

            // The integer given to each QITestResult does not follow the order the checks run in:
            // for example the 250mA step uses 18 and the 500mA step uses 2.
            QITestResult setMode = new QITestResult("TD_10_9 : Regulate to 5.5V", 1);
            QITestResult load250mA = new QITestResult("TD_10_9 : Switch load current to 250mA",
                18);
            QITestResult ConError10PktsArray = new QITestResult("TD_10_9 : Verify 10 consequent control error packets" +
                " between Load", 19);
            QITestResult load500mA = new QITestResult("TD_10_9 : Switch load current to 500mA", 2);
            QITestResult Con10ErrorPktsbeforePropNmissing = new QITestResult("TD_10_9 : Verify 10 consequent control error packets",
                3);
            QITestResult msg_280C = new QITestResult("TD_10_9 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
            QITestResult msg_28_0XPktResp = new QITestResult("TD_10_9 : Verify PP_TX(0x02 0x01)", 5);
            QITestResult Con10ErrorPktsBetweenMiss = new QITestResult("TD_10_9 : Verify 10 consequent control error packets",
                6);
            QITestResult msg_2801 = new QITestResult("TD_10_9 : Verify Request_PP_ID(0x28 0x01 0x00)",
                7);
            QITestResult msg_2801Response = new QITestResult("TD_10_9 : Verify PP_ID(0x01 0xB0)", 8);
            QITestResult Msg_Auth = new QITestResult("TD_10_9 : Verify Authentication", 15);
            QITestResult msg_Chip = new QITestResult("TD_10_9 : Verify Chip Signature", 17);
            QITestResult msg_SET = new QITestResult("TD_10_9 : Verify Request_PP_SET(0x28 0x06 0x69)", 9);
            QITestResult msg_280A_PacketResp = new QITestResult("TD_10_9 : Verify PP_SET(0x0A 0x96)", 10);
            QITestResult msg_0x203 = new QITestResult("TD_10_9 : Verify EPT/OT(0x02 0x03)", 11);
            QITestResult BSUT_Error_Menberdin1Second = new QITestResult("TD_10_9 : Verify BSUT enters error mode with in 1 second",
                12);
            QITestResult verify15Minpower = new QITestResult("TD_10_9 : Verify BSUT enters power transfer phase after 15mins",
                13);
                QITestResult verifyErrorModePingDuration = new QITestResult("TD_10_9 : Verify Error mode Ping Duration",
                14);
                QITestResult verifyErrorModePingInterval = new QITestResult("TD_10_9 : Verify Error mode Ping Interval",
                16);

            // Any exception inside the chain is logged and swallowed; sub-results added before the
            // throw stay in qITest, and later checks are simply not added.
            try
            {
                // Finds the power-transfer phase that contains a Proprietary2_0_HighPowPkt whose
                // 0x28 descriptor is 0x06; that phase's qIMsgs is the pool for almost every later
                // search, except the End Power Transfer follow-ups, which read the helper's full
                // qIMsgs.
                var msg_0x08 = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(
                    qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.Proprietary2_0_HighPowPkt, 0x06, MsgDecodedEnum._0x28_Descriptor);

                // Without this phase only setMode is reported, as NA, and nothing else is checked.
                if (msg_0x08 != null)
                {
                    // validateVR sets setMode's result by comparing the phase's messages against a
                    // target of 5.5.
                    ObjComm.objhelper.validateVR(setMode, msg_0x08.qIMsgs, 5.5);

                    qITest.AddTest(setMode);

                    // Only a PASS lets the test go on; a FAIL or NA regulation result adds setMode
                    // and stops, with no NA entries for the skipped checks.
                    if (setMode.TestResult == TestResult.PASS)
                    {
                        // The 250mA assertion must match exactly; unlike the 500mA step there is
                        // no range fallback.
                        var asr250mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(
                            qIvalidationhelper.FWassersionMsgs, 250);
                        if (asr250mA != null)
                        {
                            load250mA.UpdateTestResult(TestResult.PASS);
                            load250mA.UpdateTestDesc("Tester applied 250mA load current at " 
                                + ModuleHelper.FormatTime(asr250mA.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(load250mA,
                                asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                            qITest.AddTest(load250mA);

                            // An exact 500mA match is tried first, then any assertion between 490
                            // and 510mA, so a logged 495mA load still counts as the 500mA step.
                            var asr500mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500);
                            if (asr500mA == null) asr500mA = ObjComm.objhelper.GetloadMessageIn_mA(
                                qIvalidationhelper.FWassersionMsgs, 490, 510);

                            if (asr500mA != null)
                            {
                                load500mA.UpdateTestResult(TestResult.PASS);
                                load500mA.UpdateTestDesc("Tester applied 500mA load current at " 
                                    + ModuleHelper.FormatTime(asr500mA.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(load500mA,
                                    asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                                qITest.AddTest(load500mA);

                                // Counts ControlError messages whose start time falls between the
                                // 250mA and 500mA assertion starts, both ends included. For
                                // example 12 such packets give PASS, mapped from the first
                                // packet's start to the last packet's stop, while 9 give NA.
                                var ConError10PktsArrayMsgs = msg_0x08.qIMsgs.FindAll(m => m.dStartTime >= asr250mA.dStartTime &&
                                      m.dStartTime <= asr500mA.dStartTime && m.msgType == MsgType.ControlError);
                                if (ConError10PktsArrayMsgs.Count >= 10)
                                {
                                    ConError10PktsArray.UpdateTestResult(TestResult.PASS);
                                    ConError10PktsArray.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA"
                                        );
                                    ModuleHelper.Map_TestResult_Index_Timing(ConError10PktsArray,
                                        ConError10PktsArrayMsgs.First().GlobalPktIndex, ConError10PktsArrayMsgs.First().dStartTime,
                                        ConError10PktsArrayMsgs.Last().dStopTime);
                                }
                                else
                                {
                                    // A short run is graded NA, not FAIL, and the flow continues
                                    // to the Request_PP_TX search regardless.
                                    ConError10PktsArray.UpdateTestResult(TestResult.NA);
                                    ConError10PktsArray.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA"
                                        );
                                }
                                qITest.AddTest(ConError10PktsArray);
                                
                                QIMsg qIMsg_PP_TX = null;
                                // Searches the phase pool for the 0x28 proprietary packet with
                                // descriptor value 0x0C, reported here as Request_PP_TX.
                                var Prop280C = ObjComm.objhelper.GetExpectedQIMessage(msg_0x08.qIMsgs, MsgType.Proprietary2_0_HighPowPkt,
                                    MsgDecodedEnum._0x28_Descriptor, 0x0C);

                                if (Prop280C != null)
                                {

                                    // This window runs from the 500mA assertion start to the
                                    // Request_PP_TX start, both ends included, and uses the same
                                    // rule of at least 10 ControlError packets.
                                    var con10ErrorPktsMsgsbeforePropN = msg_0x08.qIMsgs.FindAll(m => m.dStartTime >= asr500mA.dStartTime &&
                                         m.dStartTime <= Prop280C.dStartTime && m.msgType == MsgType.ControlError);

                                    if (con10ErrorPktsMsgsbeforePropN.Count >= 10)
                                    {
                                        Con10ErrorPktsbeforePropNmissing.UpdateTestResult(TestResult.PASS);
                                        Con10ErrorPktsbeforePropNmissing.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Prop_28 0C");
                                        ModuleHelper.Map_TestResult_Index_Timing(Con10ErrorPktsbeforePropNmissing,
                                            con10ErrorPktsMsgsbeforePropN.First().GlobalPktIndex, con10ErrorPktsMsgsbeforePropN.First().dStartTime,
                                            con10ErrorPktsMsgsbeforePropN.Last().dStopTime);
                                    }
                                    else
                                    {
                                        Con10ErrorPktsbeforePropNmissing.UpdateTestResult(TestResult.NA);
                                        Con10ErrorPktsbeforePropNmissing.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Prop_28 0C");
                                    }

                                    qITest.AddTest(Con10ErrorPktsbeforePropNmissing);

                                    // Finding the request is itself the pass condition for
                                    // msg_280C; its timing is mapped to the request packet.
                                    msg_280C.UpdateTestResult(TestResult.PASS);
                                    msg_280C.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop280C.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(msg_280C, Prop280C.GlobalPktIndex,
                                        Prop280C.dStartTime, Prop280C.dStopTime);

                                    qITest.AddTest(msg_280C);

                                    // Looks for the packet answering the request in the same pool;
                                    // Verify_PPDE_2_0_Response then grades it against the _2802
                                    // type and writes the outcome into msg_28_0XPktResp.
                                    qIMsg_PP_TX = ObjComm.objhelper.GetQImessageResponse_PPDE(msg_0x08.qIMsgs, MsgType.Proprietary2_0_HighPowPkt, Prop280C);
                                    if (qIMsg_PP_TX != null)
                                    {
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(qIMsg_PP_TX,
                                           MsgType._2802, msg_28_0XPktResp, false);
                                        qITest.AddTest(msg_28_0XPktResp);
                                    }
                                    else
                                    {
                                        msg_28_0XPktResp.UpdateTestDesc("Response message for Request_PP_TX was not found.");
                                        msg_28_0XPktResp.UpdateTestResult(TestResult.NA);
                                        qITest.AddTest(msg_28_0XPktResp);
                                    }
                                }
                                else
                                {
                                    // When Request_PP_TX is missing, only msg_280C is reported as
                                    // NA; the Request_PP_ID block below still runs because it is
                                    // not nested in this branch.
                                    msg_280C.UpdateTestResult(TestResult.NA);
                                    msg_280C.UpdateTestDesc("Tester failed to send Request_PP_TX packet, verify the setup and rerun.");

                                    qITest.AddTest(msg_280C);
                                }

                                QIMsg qIMsg_PP_ID = null;
                                // Everything from here to the end of the chain, including
                                // authentication and End Power Transfer, is nested under finding
                                // this 0x01 request, so a missing Request_PP_ID skips all of it.
                                var Prop2801 = ObjComm.objhelper.GetExpectedQIMessage(msg_0x08.qIMsgs, MsgType.Proprietary2_0_HighPowPkt,
                                    MsgDecodedEnum._0x28_Descriptor, 0x01);
                                if (Prop2801 != null)
                                {

                                    // This window starts at Request_PP_TX. When Request_PP_TX was
                                    // not found above, the window starts at the 500mA assertion
                                    // instead.
                                    var Con10ErrorPktsBetweenMissMsgs = msg_0x08.qIMsgs.FindAll(m => 
                                        m.dStartTime >= (Prop280C != null ? Prop280C.dStartTime : asr500mA.dStartTime) && m.dStartTime <= Prop2801.dStartTime && 
                                        m.msgType == MsgType.ControlError);

                                    // Same rule as the earlier windows: at least 10 ControlError
                                    // packets give PASS with first-to-last timing, fewer give NA.
                                    if (Con10ErrorPktsBetweenMissMsgs.Count >= 10)
                                    {
                                        Con10ErrorPktsBetweenMiss.UpdateTestResult(TestResult.PASS);
                                        Con10ErrorPktsBetweenMiss.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(Con10ErrorPktsBetweenMiss,
                                            Con10ErrorPktsBetweenMissMsgs.First().GlobalPktIndex, Con10ErrorPktsBetweenMissMsgs.First().dStartTime,
                                            Con10ErrorPktsBetweenMissMsgs.Last().dStopTime);
                                    }
                                    else
                                    {
                                        Con10ErrorPktsBetweenMiss.UpdateTestResult(TestResult.NA);
                                        Con10ErrorPktsBetweenMiss.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                    }

                                    qITest.AddTest(Con10ErrorPktsBetweenMiss);

                                    // As with Request_PP_TX, the presence of the request alone is
                                    // graded PASS.
                                    msg_2801.UpdateTestResult(TestResult.PASS);
                                    msg_2801.UpdateTestDesc("Tester sent Request_PP_ID at " + ModuleHelper.FormatTime(Prop2801.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(msg_2801, Prop2801.GlobalPktIndex,
                                        Prop2801.dStartTime, Prop2801.dStopTime);

                                    qITest.AddTest(msg_2801);


                                    // The PP_ID response is graded against the _2801 type; a
                                    // missing response is NA rather than FAIL.
                                    qIMsg_PP_ID = ObjComm.objhelper.GetQImessageResponse_PPDE(msg_0x08.qIMsgs, 
                                        MsgType.Proprietary2_0_HighPowPkt, Prop2801);
                                    if (qIMsg_PP_ID != null)
                                    {

                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(qIMsg_PP_ID, 
                                            MsgType._2801, msg_2801Response, false);
                                        qITest.AddTest(msg_2801Response);
                                    }
                                    else
                                    {
                                        msg_2801Response.UpdateTestDesc("Response message PP_ID was not found");
                                        msg_2801Response.UpdateTestResult(TestResult.NA);
                                        qITest.AddTest(msg_2801Response);
                                    }

                                    // The ProximityKeyResponse is taken from the stream server's
                                    // AuthMsgList, not from the captured phase pool. A fresh
                                    // QITestResult is passed in and never added to qITest, so only
                                    // the returned message is used.
                                    var msgs_0x14 = ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(),
                                        ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.ProximityKeyResponse);
                                    if (msgs_0x14 != null)
                                    {
                                        CertificateEngine certEngine = new CertificateEngine();

                                        // A key response with no decoded elements is graded FAIL,
                                        // the same as a signature that does not verify.
                                        if (msgs_0x14.msgElements.Count > 0)
                                        {
                                            // Passes the ChipID payload together with the R and S
                                            // signature payloads to CertificateEngine; a true
                                            // result is the only way msg_Chip can pass.
                                            if (certEngine.VerifyQuavilorChipSignature(
                                                msgs_0x14.msgElements.GetMsgElement(MsgDecodedEnum.ChipID_Xmtrdecode).PayloadBytes,
                                                msgs_0x14.msgElements.GetMsgElement(MsgDecodedEnum.ChipSignature_R_Xmtrdecode).PayloadBytes,
                                                msgs_0x14.msgElements.GetMsgElement(MsgDecodedEnum.ChipSignature_S_Xmtrdecode).PayloadBytes))
                                            {
                                                msg_Chip.UpdateTestResult(TestResult.PASS);
                                                // Both start and stop times for the chip check come
                                                // from the first message of the key response.
                                                ModuleHelper.Map_TestResult_Index_Timing(msg_Chip,
                                                    msgs_0x14.QiMsgs.First().GlobalPktIndex, msgs_0x14.QiMsgs.First().dStartTime,
                                                    msgs_0x14.QiMsgs.First().dStopTime);
                                                msg_Chip.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                qITest.AddTest(msg_Chip);
                                            }
                                            else
                                            {
                                                msg_Chip.UpdateTestResult(TestResult.FAIL);
                                                msg_Chip.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                qITest.AddTest(msg_Chip);
                                            }
                                        }
                                        else
                                        {
                                            msg_Chip.UpdateTestResult(TestResult.FAIL);
                                            msg_Chip.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(msg_Chip);
                                        }
                                    }
                                    else
                                    {
                                        // NA here means the key response was absent, as opposed to
                                        // the FAIL results for an empty or invalid response.
                                        msg_Chip.UpdateTestResult(TestResult.NA);
                                        msg_Chip.UpdateTestDesc("Key Response is not found in protocol, Verify setup and rerun.");
                                        qITest.AddTest(msg_Chip);
                                    }

                                    // Takes the first firmware assertion flagged as a
                                    // digital-signature packet; later assertions of the same type
                                    // are ignored.
                                    var asrAuthSign = qIvalidationhelper.FWassersionMsgs.Find(m => m.AuthPktType ==
                                        Auth_Pkt_Type.Digital_Signature);
                                    if (asrAuthSign != null)
                                    {
                                        // The type test repeats the Find predicate and is always
                                        // true here, so AuthStat alone decides between PASS and
                                        // FAIL.
                                        if (asrAuthSign.AuthPktType == Auth_Pkt_Type.Digital_Signature &&
                                            asrAuthSign.AuthStat == Auth_Status.SUCCESS)
                                        {
                                            Msg_Auth.UpdateTestResult(TestResult.PASS);
                                            ModuleHelper.Map_TestResult_Index_Timing(Msg_Auth, asrAuthSign.GlobalPktIndex,
                                                asrAuthSign.dStartTime, asrAuthSign.dStopTime);
                                            Msg_Auth.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                            qITest.AddTest(Msg_Auth);
                                        }
                                        else
                                        {
                                            Msg_Auth.UpdateTestResult(TestResult.FAIL);
                                            Msg_Auth.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(Msg_Auth);
                                        }
                                    }
                                    else
                                    {
                                        Msg_Auth.UpdateTestResult(TestResult.NA);
                                        Msg_Auth.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                        qITest.AddTest(Msg_Auth);
                                    }

                                    QIMsg qIMsg_PPSET = null;
                                    // Searches the phase pool for the 0x28 packet with descriptor
                                    // value 0x06 and treats its presence as a PASS for msg_SET;
                                    // this description formats the time with Units.S, unlike the
                                    // other request checks.
                                    var Prop2806 = ObjComm.objhelper.GetExpectedQIMessage(msg_0x08.qIMsgs, MsgType.Proprietary2_0_HighPowPkt,
                                        MsgDecodedEnum._0x28_Descriptor, 0x06);
                                    if (Prop2806 != null)
                                    {
                                        msg_SET.UpdateTestResult(TestResult.PASS);
                                        ModuleHelper.Map_TestResult_Index_Timing(msg_SET, Prop2806.GlobalPktIndex,
                                            Prop2806.dStartTime, Prop2806.dStopTime);
                                        msg_SET.UpdateTestDesc("Tester sent Request_PP_SET message at " + 
                                            ModuleHelper.FormatTime(Prop2806.dStartTime, Units.S));
                                        qITest.AddTest(msg_SET);

                                        // The PP_SET response is graded against the _280A type
                                        // through the same helper used for PP_TX and PP_ID.
                                        qIMsg_PPSET = ObjComm.objhelper.GetQImessageResponse_PPDE(msg_0x08.qIMsgs, 
                                            MsgType.Proprietary2_0_HighPowPkt, Prop2806);
                                        if (qIMsg_PPSET != null)
                                        {

                                            ObjComm.objhelper.Verify_PPDE_2_0_Response(qIMsg_PPSET, MsgType._280A, msg_280A_PacketResp, false);
                                            qITest.AddTest(msg_280A_PacketResp);
                                        }
                                        else
                                        {
                                            msg_280A_PacketResp.UpdateTestDesc("Response message PP_SET was not found.");
                                            msg_280A_PacketResp.UpdateTestResult(TestResult.NA);
                                            qITest.AddTest(msg_280A_PacketResp);
                                        }

                                        // End Power Transfer is the Power_Transfer_Phase_Commands
                                        // packet whose EpowTxType descriptor is 0x03; every
                                        // error-mode check below is nested under finding it, and
                                        // its absence is NA.
                                        var msgEndPow = ObjComm.objhelper.GetExpectedQIMessage(msg_0x08.qIMsgs, MsgType.Power_Transfer_Phase_Commands,
                                            MsgDecodedEnum.EpowTxType_Descriptor, 0x03);

                                        if (msgEndPow != null)
                                        {

                                            msg_0x203.UpdateTestDesc("DUT initiated End Power Transfer packet at " +
                                                ModuleHelper.FormatTime(msgEndPow.dStartTime));
                                            msg_0x203.UpdateTestResult(TestResult.PASS);
                                            qITest.AddTest(msg_0x203);

                                            // Takes the first BSC_PacketOut_Power_Transfer_Phase
                                            // message after End Power Transfer by iMsgInd,
                                            // searching the helper's full message list rather than
                                            // the phase pool. Without one,
                                            // BSUT_Error_Menberdin1Second is failed and no ping or
                                            // recovery checks run.
                                            var asrResps = qIvalidationhelper.qIMsgs.Find(m => m.iMsgInd > msgEndPow.iMsgInd &&
                                                  m.msgType == MsgType.BSC_PacketOut_Power_Transfer_Phase);
                                            if (asrResps != null)
                                            {

                                                // Collects the attach/detach messages from that
                                                // message's GlobalPktIndex onward; the first group
                                                // is the basis for both ping checks.
                                                List<QIMsg> attachDetach = ObjComm.objhelper.GetAttachDetach(qIvalidationhelper.qIMsgs,
                                                    asrResps.GlobalPktIndex);
                                                if (attachDetach.Count > 0)
                                                {
                                                    // Picks the first BSC_PacketIn_Power_Transfer_Phase
                                                    // message of ASR category in the group, searching
                                                    // from index 0.
                                                    var msgAttach = ObjComm.objhelper.GetQImessage(attachDetach, true, MsgType.BSC_PacketIn_Power_Transfer_Phase,
                                                        MsgCategory.ASR, 0);
                                                    if (msgAttach != null)
                                                    {
                                                        // Picks the first BSC_PacketOut_Power_Transfer_Phase
                                                        // message of ASK category in the same group.
                                                        var msgDetach = ObjComm.objhelper.GetQImessage(attachDetach, 
                                                            true, MsgType.BSC_PacketOut_Power_Transfer_Phase, 
                                                            MsgCategory.ASK);

                                                        if (msgDetach != null)
                                                        {
                                                            // The ping duration comes from Get50perStabletime
                                                            // between the attach and detach messages; the limit
                                                            // is strict, so 0.085 passes and 0.100 fails,
                                                            // matching the [<100ms] text.
                                                            double dblDigPingTime = ObjComm.objhelper.Get50perStabletime(msgAttach, msgDetach, false);
                                                            if (dblDigPingTime < 0.100) verifyErrorModePingDuration.UpdateTestResult(TestResult.PASS);
                                                            else verifyErrorModePingDuration.UpdateTestResult(TestResult.FAIL);

                                                            verifyErrorModePingDuration.UpdateTestDesc("Error mode Ping Duration is " + ModuleHelper.FormatTime(dblDigPingTime) +
                                                                ", Measured at: " + ModuleHelper.FormatTime(msgAttach.dStartTime) +
                                                                ", Limit [<100ms]");
                                                            qITest.AddTest(verifyErrorModePingDuration);
                                                        }
                                                        else
                                                        {
                                                            // A missing detach and a missing attach give the
                                                            // same NA result and text.
                                                            verifyErrorModePingDuration.UpdateTestResult(TestResult.NA);
                                                            verifyErrorModePingDuration.UpdateTestDesc("BSUT could not initiate Digital Ping, verify capture and re-run if required.");
                                                            qITest.AddTest(verifyErrorModePingDuration);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        verifyErrorModePingDuration.UpdateTestResult(TestResult.NA);
                                                        verifyErrorModePingDuration.UpdateTestDesc("BSUT could not initiate Digital Ping, verify capture and re-run if required.");
                                                        qITest.AddTest(verifyErrorModePingDuration);
                                                    }

                                                    // Looks for the next attach/detach group after the
                                                    // last message of the first group, and needs more
                                                    // than one message there to measure an interval.
                                                    var nextAttachDetach = ObjComm.objhelper.GetAttachDetach(qIvalidationhelper.qIMsgs,
                                                        attachDetach.Last().GlobalPktIndex);
                                                    if (nextAttachDetach.Count > 1)
                                                    {

                                                        // The interval runs from the last message of the
                                                        // first group to the first message of the next one;
                                                        // the limit is strict, so 0.35 passes and 0.2 fails.
                                                        double dPingTime = nextAttachDetach.First().dStartTime - attachDetach.Last().dStartTime;

                                                        if (dPingTime > 0.2) verifyErrorModePingInterval.UpdateTestResult(TestResult.PASS);
                                                        else verifyErrorModePingInterval.UpdateTestResult(TestResult.FAIL);

                                                        verifyErrorModePingInterval.UpdateTestDesc("Measured Ping interval is " +
                                                            ModuleHelper.FormatTime(dPingTime));

                                                        qITest.AddTest(verifyErrorModePingInterval);
                                                    }
                                                    else
                                                    {
                                                        verifyErrorModePingInterval.UpdateTestResult(TestResult.NA);
                                                        verifyErrorModePingInterval.UpdateTestDesc("BSUT could not initiate atleast two digital pings, Verify the setup and rerun."
                                                            );
                                                        qITest.AddTest(verifyErrorModePingInterval);
                                                    }

                                                }
                                                else
                                                {
                                                    // An empty first attach/detach group fails
                                                    // BSUT_Error_Menberdin1Second, but the recovery-time
                                                    // check below still runs.
                                                    BSUT_Error_Menberdin1Second.UpdateTestResult(TestResult.FAIL);
                                                    BSUT_Error_Menberdin1Second.UpdateTestDesc("Error mode ping is not found after EPT/ot packet"
                                                        );
                                                    qITest.AddTest(BSUT_Error_Menberdin1Second);
                                                }

                                                // The first Communication-category ControlError from
                                                // the End Power Transfer index onward marks the
                                                // return to power transfer.
                                                var msgPwtranstime = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs,
                                                    true, MsgType.ControlError, MsgCategory.Communication, msgEndPow.iMsgInd);

                                                if (msgPwtranstime != null)
                                                {
                                                    // Measured from the End Power Transfer stop time to
                                                    // that ControlError start time. For example a stop
                                                    // at 100.0 and a start at 1050.0 give 950, which
                                                    // meets the 900 limit the description reports as 15
                                                    // minutes; a 700 gap fails and its value is quoted.
                                                    double dblDeltaPower = msgPwtranstime.dStartTime - msgEndPow.dStopTime;

                                                    if (dblDeltaPower >= 900)
                                                    {
                                                        verify15Minpower.UpdateTestResult(TestResult.PASS);
                                                        verify15Minpower.UpdateTestDesc("BSUT stayed in Error mode for 15mins");
                                                    }
                                                    else
                                                    {
                                                        verify15Minpower.UpdateTestResult(TestResult.FAIL);
                                                        verify15Minpower.UpdateTestDesc("BSUT failed to be in Error mode for 15mins, Measured error mode duration is " + ModuleHelper.FormatTime(dblDeltaPower, Units.S)
                                                            );
                                                    }

                                                    qITest.AddTest(verify15Minpower);
                                                }
                                                else
                                                {
                                                    // No ControlError after End Power Transfer gives NA,
                                                    // since no end to error mode was seen.
                                                    verify15Minpower.UpdateTestResult(TestResult.NA);
                                                    verify15Minpower.UpdateTestDesc("BSUT failed to recover back after entering into error mode."
                                                        );
                                                    qITest.AddTest(verify15Minpower);
                                                }
                                            }
                                            else
                                            {
                                                BSUT_Error_Menberdin1Second.UpdateTestResult(TestResult.FAIL);
                                                BSUT_Error_Menberdin1Second.UpdateTestDesc("BSUT failed to enter into Error mode after sending End Power Transfer packet."
                                                    );
                                                qITest.AddTest(BSUT_Error_Menberdin1Second);
                                            }
                                        }
                                        else
                                        {
                                            // The End Power Transfer check is graded NA, with a
                                            // setup hint, when the packet is missing, and no
                                            // error-mode checks are added.
                                            msg_0x203.UpdateTestDesc("Tester failed to initiate End_Power_Transfer packet, verify the setup and rerun.");
                                            msg_0x203.UpdateTestResult(TestResult.NA);
                                            qITest.AddTest(msg_0x203);
                                        }

                                    }
                                    else
                                    {
                                        msg_SET.UpdateTestDesc("Tester failed to initiate Request_PP_SET.");
                                        msg_SET.UpdateTestResult(TestResult.NA);
                                        qITest.AddTest(msg_SET);
                                    }
                                }
                                else
                                {
                                    msg_2801.UpdateTestResult(TestResult.NA);
                                    msg_2801.UpdateTestDesc("Tester failed to send Request_PP_ID packet, verify the setup and rerun.");

                                    qITest.AddTest(msg_2801);
                                }
                            }
                            else
                            {
                                load500mA.UpdateTestResult(TestResult.NA);
                                load500mA.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(load500mA);
                            }
                        }
                        else
                        {
                            load250mA.UpdateTestResult(TestResult.NA);
                            load250mA.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun."
                                );
                            qITest.AddTest(load250mA);
                        }
                    }
                }
                else
                {
                    setMode.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    setMode.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(setMode);
                }
            }
            catch (Exception ex)
            {
                // Logs the test id and the exception at ERROR level through the framework host's
                // debug logger; the method then returns normally.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId +
                 " --> ValidateTest()" + ex);
            }

            return bExecutionSuccess;
        }

        /// <summary>
        /// Builds the status messages that waitforvalidMsgs uses in ExecuteTestcase: one for
        /// ControlError traffic and one for the 0x28 proprietary packet, each with a text for when
        /// it has been received and when it has not. The integers 1 and 2 on the elements and 2 on
        /// the StatusMessage are passed as they stand.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> sm = new List<StatusMessageElement>();
            var sme = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.pingtoXmtr_Xmtrdecode);
            sme.strReceivedExpData = "Tester established communication with BSUT.";
            sme.strNotreceivedExpData = "Tester yet to establish communication, please adjust the coil!";
            sm.Add(sme);
            // The second element uses the same pingtoXmtr_Xmtrdecode decode value as the first,
            // with the proprietary high-power packet type instead of ControlError.
            var sme1 = new StatusMessageElement(MsgType.Proprietary2_0_HighPowPkt, false, 2, MsgDecodedEnum.pingtoXmtr_Xmtrdecode);
            sme1.strReceivedExpData = "Tester sent Proprietary 0x28 data packet.";
            sme1.strNotreceivedExpData = "Tester yet to send Proprietary 0x28 data packet, please adjust the coil!";
            sm.Add(sme1);
            return new StatusMessage(sm, 2);
        }
    }
}
