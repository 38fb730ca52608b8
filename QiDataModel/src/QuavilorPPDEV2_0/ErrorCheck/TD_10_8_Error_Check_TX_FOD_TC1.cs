/*
 * Runs one scripted error-check case against a base station and then grades the captured traffic.
 * ExecuteTestcase starts the tester service and asks the operator to place two coins on the coil.
 * It then configures the tester, triggers the load-option and power-transfer actions, waits for
 * messages and stores the capture as a QIvalidationhelper. ValidateTest hands the first stored
 * capture to ValidateTest1, which walks a nested chain of checks: voltage regulation, two load
 * steps, runs of control error packets, three proprietary request/response pairs, authentication,
 * chip signature, a charge-status stop, and ping duration and interval after the stop. The
 * communication object, the test case details and the capture list are shared state, so testCase
 * must be assigned and ExecuteTestcase run before ValidateTest.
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
    /// Each individual check is reported as a sub-result added to the test case's QITestResult, and
    /// the boolean return values are separate from those sub-results.
    /// </summary>
    public class TD_10_8_Error_Check_TX_FOD_TC1 : iTestCase
    {
        /// <summary>
        /// Communication object used for every tester action in ExecuteTestcase. It also supplies
        /// the decoding helpers (objhelper) and the stream server's authentication list used during
        /// validation.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase. It is null until a caller assigns it, and both
        /// ExecuteTestcase and ValidateTest dereference it, so assignment has to happen before
        /// either runs.
        /// </summary>
        TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Lets a caller replace the object obtained in the constructor; validation reads objhelper
        /// and m_StrmSrv from whatever object is set here at that time.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Captures produced by ExecuteTestcase. Entries are only appended, and ValidateTest grades
        /// index 0 alone, so a capture appended by a later run is not examined.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Fetches the communication object with the argument false and starts with an empty
        /// capture list. ValidateTest therefore reports ERROR if it runs before any capture has
        /// been stored.
        /// </summary>
        public TD_10_8_Error_Check_TX_FOD_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Performs the tester-side run only; grading is left to ValidateTest, which reads the
        /// capture this method appends.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Status = false;
            // The service is started with the test id before the selection check and stopped after
            // it. An unselected test therefore still opens and closes a service session, but it
            // stores no capture.
            m_ObjComm.Start_Service(testCase.TestId.ToString());
            // Only a selected test drives the tester; otherwise the capture list stays as it was
            // and ValidateTest reports ERROR for an empty list.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Two bytes handed to startTestCaseQuavilorPpdeV20 as its rate list; their meaning
                // lies in that method.
                List<byte> app_rate = new List<byte>();
                app_rate.Add(0x02);
                app_rate.Add(0x03);
                // The operator prompt comes before the tester is configured, so the coins and coil
                // are placed before the run is started.
                FWAppObj.FWHost.ShowMessage("Keep two 100won[Korean coin] at the maximum coil position along with PP1A coil and click OK");

                // Configures the tester for this run with the two-coil array type and the ND
                // section. The load option and power transfer actions below act on this setup, so
                // this call must come first.
                m_ObjComm.startTestCaseQuavilorPpdeV20(2, CoilType.PPDEcoil_PD1_4_2CoilArray_Type, SectionID_PPDE_2_0.ND, true, true, true, app_rate, false);
                // set error mode load
                m_ObjComm.Pol_UserInteractions(TestAction.PPDE_LOADOPTION, CoilType.PPTX_Coil1_Type);
                // apply power transfer
                m_ObjComm.WaitFor(500);
                // Power transfer is requested with the coil array type, while the load option
                // above used PPTX_Coil1_Type. The 500 ms wait separates the two actions.
                m_ObjComm.Pol_UserInteractions(TestAction.PPDE, CoilType.PPDEcoil_PD1_4_2CoilArray_Type);

                // Collects messages for this case. It passes the firmware update count read from
                // the same object and the single ControlError status element built by
                // AddStatusMsgs.
                m_ObjComm.waitforvalidMsgs_PPDE_10_8(60, 1200, m_ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stores everything collected as one capture with no compliance subtest and the
                // coil array type. This is the only place the capture list grows.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PPDEcoil_PD1_4_2CoilArray_Type));
            }
            // Reached whether or not the test was selected, pairing with Start_Service above under
            // the same test id.
            m_ObjComm.Stop_Service(testCase.TestId.ToString());
            return Status;
        }
        /// <summary>
        /// Entry point for grading. It checks that a capture exists and hands only the first one to
        /// ValidateTest1 together with the test case's result object.
        /// </summary>
        public bool ValidateTest()
        {
            var status = false;

            // An empty list means no capture was stored, because the test was not selected or
            // ExecuteTestcase never ran. That case is reported as ERROR with a setup hint instead
            // of being graded.
            if (qIvalidationhelpers.Count > 0)
            {
                // ValidateTest1 adds its sub-results to testCase.TestResultObject, and its return
                // value becomes this method's return value.
                status = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);

                // Re-applies the object's current TestResult to itself once all sub-results have
                // been added.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                // The ERROR result and the description are written to the same result object that
                // grading would otherwise fill.
                testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return status;
        }

        /// <summary>
        /// Grades one capture. Each check fills a QITestResult and adds it to qITest. The checks
        /// are nested, so a missing prerequisite message records an ERROR for that step and skips
        /// every check inside its branch. Any exception ends grading and is written to the debug
        /// log with the test id, and results already added remain on qITest.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Status = false;
            // The single try covers the whole chain, so an exception in any nested step stops all
            // later checks rather than just the current one.
            try
            {

                // All results are created up front so each branch can fill and add only the ones
                // it reaches. A result that no branch reaches is never added to qITest.
                QITestResult TD_10_8_Voltage = new QITestResult("TD_10_8 : Regulate to 5.5V", 1);
                QITestResult Switch_load_current_to_250mA = new QITestResult("TD_10_8 : Switch load current to 250mA", 18);
                QITestResult TD_10_8_Verify_10_consequent_control_error_packets_between_Load = new QITestResult("TD_10_8 : Verify 10 consequent control error packets between Load", 19);
                QITestResult Switch_load_current_to_500mA = new QITestResult("TD_10_8 : Switch load current to 500mA", 2);
                QITestResult TD_10_8_Verify_10_consequent_control_error_packets = new QITestResult("TD_10_8 : Verify 10 consequent control error packets", 3);
                QITestResult Verify_Request_PP_TX_0x28__0x0C_0x00_ = new QITestResult("TD_10_8 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult Verify_PP_TX_0x02__0x01_ = new QITestResult("TD_10_8 : Verify PP_TX(0x02 0x01)", 5);
                QITestResult TD_10_8_Verify_10_consequent_control_error_packets_ = new QITestResult("TD_10_8 : Verify 10 consequent control error packets", 6);
                QITestResult Verify_Request_PP_ID_0x28__0x01_0x00_ = new QITestResult("TD_10_8 : Verify Request_PP_ID(0x28 0x01 0x00)", 7);
                QITestResult Verify_PP_ID_0x01__0xB0_ = new QITestResult("TD_10_8 : Verify PP_ID(0x01 0xB0)", 8);
                QITestResult Verify_Authentication = new QITestResult("TD_10_8 : Verify Authentication", 16);
                QITestResult Verify_Chip_Signature = new QITestResult("TD_10_8 : Verify Chip Signature", 17);
                QITestResult Verify_Request_PP_SET_0x28__0x06_0x69_ = new QITestResult("TD_10_8 : Verify Request_PP_SET(0x28 0x06 0x69)", 9);
                QITestResult Verify_PP_SET_0x0A__0x96_ = new QITestResult("TD_10_8 : Verify PP_SET(0x0A 0x96)", 10);
                QITestResult Verify_Charge_stop_FOD_packet = new QITestResult("TD_10_8 : Verify Charge stop/FOD packet", 11);
                QITestResult Verify_Error_mode_Ping_Duration = new QITestResult("TD_10_8 : Verify Error mode Ping Duration", 14);
                QITestResult Verify_Error_mode_Ping_Interval = new QITestResult("TD_10_8 : Verify Error mode Ping Interval", 16);


                // Locates the command phase holding the proprietary test message; the value 6 is
                // passed to the helper unchanged. Every later message search runs over
                // propPhasePacket.qIMsgs, except the TX_STOP and detach/attach searches, which
                // read the whole capture.
                var propPhasePacket = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_CMD, MsgType.MSGTYPE_PROPTEST, 6, MsgDecodedEnum.PROPRIETARY);

                // Without this phase nothing else can be graded, and only the voltage result is
                // added, as ERROR.
                if (propPhasePacket != null)
                {
                    // Checks the phase messages against a 5.5 V target; the further 5 and true are
                    // passed to validateVR as they stand. The result is added whatever validateVR
                    // decided, but only a PASS lets grading continue.
                    m_ObjComm.objhelper.validateVR(TD_10_8_Voltage, propPhasePacket.qIMsgs, 5.5, 5, true);
                    qITest.AddTest(TD_10_8_Voltage);
                    if (TD_10_8_Voltage.TestResult == TestResult.PASS)
                    {
                        // The 250 mA step must match exactly. Unlike the 500 mA step below, there
                        // is no tolerance fallback, so a missing exact match ends grading with
                        // ERROR.
                        AssersionMsg asr250mA = m_ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250, EloadMode.ConstantCurrent);

                        if (asr250mA != null)
                        {
                            Switch_load_current_to_250mA.UpdateTestResult(TestResult.PASS);
                            Switch_load_current_to_250mA.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(asr250mA.dStartTime, Units.MSEC));
                            // Links the result to the assertion's global packet index and its
                            // start and stop times, so a report can point at the load change.
                            ModuleHelper.Map_TestResult_Index_Timing(Switch_load_current_to_250mA, asr250mA.GlobalPktIndex, asr250mA.dStartTime, asr250mA.dStopTime);
                            qITest.AddTest(Switch_load_current_to_250mA);

                            // An exact 500 mA match is preferred. Failing that, a constant-current
                            // assertion within the 490 to 510 mA range given to
                            // GetloadMessageIn_mA is accepted, so a reading of 503 mA would still
                            // satisfy the step.
                            AssersionMsg asr500mA = m_ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.ConstantCurrent);
                            if (asr500mA == null)
                                asr500mA = m_ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.ConstantCurrent);
                            // Everything from here down, including all proprietary request checks,
                            // depends on the 500 mA step having been found.
                            if (asr500mA != null)
                            {
                                Switch_load_current_to_500mA.UpdateTestResult(TestResult.PASS);
                                Switch_load_current_to_500mA.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(asr500mA.dStartTime, Units.MSEC));
                                ModuleHelper.Map_TestResult_Index_Timing(Switch_load_current_to_500mA, asr500mA.GlobalPktIndex, asr500mA.dStartTime, asr500mA.dStopTime);
                                qITest.AddTest(Switch_load_current_to_500mA);

                                // Counts ControlError messages that start inside the closed window
                                // from the 250 mA start to the 500 mA start. For example, with the
                                // 250 mA step at 2.0 s and the 500 mA step at 4.0 s, twelve
                                // control errors starting between 2.1 s and 3.9 s give a count of
                                // 12, which meets the threshold.
                                List<QIMsg> lstctrlerrmsgs = propPhasePacket.qIMsgs.FindAll(x => x.dStartTime >= asr250mA.dStartTime && x.dStartTime <= asr500mA.dStartTime && x.msgType == MsgType.ControlError);
                                // Only the number of matches is compared with 10. The mapped span
                                // runs from the first match's packet index and start time to the
                                // last match's stop time.
                                if (lstctrlerrmsgs.Count >= 10)
                                {
                                    TD_10_8_Verify_10_consequent_control_error_packets_between_Load.UpdateTestResult(TestResult.PASS);
                                    TD_10_8_Verify_10_consequent_control_error_packets_between_Load.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA");
                                    ModuleHelper.Map_TestResult_Index_Timing(TD_10_8_Verify_10_consequent_control_error_packets_between_Load, lstctrlerrmsgs.First().GlobalPktIndex, lstctrlerrmsgs.First().dStartTime, lstctrlerrmsgs.Last().dStopTime);
                                    qITest.AddTest(TD_10_8_Verify_10_consequent_control_error_packets_between_Load);
                                }
                                else
                                {
                                    // A short run is reported as ERROR rather than FAIL, and
                                    // grading continues with the proprietary requests regardless.
                                    TD_10_8_Verify_10_consequent_control_error_packets_between_Load.UpdateTestResult(TestResult.ERROR);
                                    TD_10_8_Verify_10_consequent_control_error_packets_between_Load.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA");
                                    qITest.AddTest(TD_10_8_Verify_10_consequent_control_error_packets_between_Load);
                                }
                                #region Request_PP_TX
                                // Stays null unless the request below is found and answered.
                                QIMsg Resp_PropTX = null;
                                // Searches for the proprietary test message with code 12, which is
                                // 0x0C as in the Request_PP_TX result name. The second
                                // control-error window ends at its start time.
                                var Prop280C = m_ObjComm.objhelper.GetExpectedQIMessage(propPhasePacket.qIMsgs, MsgType.MSGTYPE_PROPTEST, MsgDecodedEnum.PROPRIETARY, 12);
                                if (Prop280C != null)
                                {
                                    // The second window runs from the 500 mA start to the
                                    // Request_PP_TX start, both ends included, and uses the same
                                    // threshold of 10.
                                    var lstctrlerrmsgsbetween2 = propPhasePacket.qIMsgs.FindAll(x => x.dStartTime >= asr500mA.dStartTime && x.dStartTime <= Prop280C.dStartTime && x.msgType == MsgType.ControlError);

                                    if (lstctrlerrmsgsbetween2.Count >= 10)
                                    {
                                        TD_10_8_Verify_10_consequent_control_error_packets.UpdateTestResult(TestResult.PASS);
                                        TD_10_8_Verify_10_consequent_control_error_packets.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Prop_28 0C");
                                        ModuleHelper.Map_TestResult_Index_Timing(TD_10_8_Verify_10_consequent_control_error_packets, lstctrlerrmsgsbetween2.First().GlobalPktIndex, lstctrlerrmsgsbetween2.First().dStartTime, lstctrlerrmsgsbetween2.Last().dStopTime);
                                        qITest.AddTest(TD_10_8_Verify_10_consequent_control_error_packets);
                                    }
                                    else
                                    {
                                        TD_10_8_Verify_10_consequent_control_error_packets.UpdateTestResult(TestResult.ERROR);
                                        TD_10_8_Verify_10_consequent_control_error_packets.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Prop_28 0C");
                                        qITest.AddTest(TD_10_8_Verify_10_consequent_control_error_packets);
                                    }

                                    // Finding the request counts as PASS on its own; the
                                    // run-length verdict above does not change this result.
                                    Verify_Request_PP_TX_0x28__0x0C_0x00_.UpdateTestResult(TestResult.PASS);
                                    Verify_Request_PP_TX_0x28__0x0C_0x00_.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop280C.dStartTime, Units.MSEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(Verify_Request_PP_TX_0x28__0x0C_0x00_, Prop280C.GlobalPktIndex, Prop280C.dStartTime, Prop280C.dStopTime);
                                    qITest.AddTest(Verify_Request_PP_TX_0x28__0x0C_0x00_);

                                    // Pairs the request with its response among the same phase
                                    // messages. Verify_PPDE_2_0_Response then sets the PP_TX
                                    // result by comparing the response against the expected
                                    // response type.
                                    Resp_PropTX = m_ObjComm.objhelper.GetQImessageResponse_PPDE(propPhasePacket.qIMsgs, MsgType.MSGTYPE_PROPTEST, Prop280C);

                                    if (Resp_PropTX != null)
                                    {
                                        m_ObjComm.objhelper.Verify_PPDE_2_0_Response(Resp_PropTX, MsgType.MSGTYPE_RESPONSE_PROPTX, Verify_PP_TX_0x02__0x01_);

                                        qITest.AddTest(Verify_PP_TX_0x02__0x01_);

                                    }
                                    else
                                    {
                                        Verify_PP_TX_0x02__0x01_.UpdateTestDesc("Response message for Request_PPTX was not found.");
                                        Verify_PP_TX_0x02__0x01_.UpdateTestResult(TestResult.ERROR);
                                        qITest.AddTest(Verify_PP_TX_0x02__0x01_);
                                    }
                                }
                                else
                                {
                                    // When the request is absent, neither the control-error window
                                    // nor the response check is recorded for this block. The
                                    // Request_PP_ID block below still runs.
                                    Verify_Request_PP_TX_0x28__0x0C_0x00_.UpdateTestResult(TestResult.ERROR);
                                    Verify_Request_PP_TX_0x28__0x0C_0x00_.UpdateTestDesc("Tester failed to send Request_PP_TX packet, verify the setup and rerun.");

                                    qITest.AddTest(Verify_Request_PP_TX_0x28__0x0C_0x00_);
                                }
                                #endregion

                                #region Request_PP_ID
                                QIMsg Resp_PropID = null;


                                // Request_PP_ID is searched with code 0x01. Its window starts at
                                // the Request_PP_TX start time found above and ends at this
                                // request's start.
                                var Prop2801 = m_ObjComm.objhelper.GetExpectedQIMessage(propPhasePacket.qIMsgs, MsgType.MSGTYPE_PROPTEST, MsgDecodedEnum.PROPRIETARY, 0x01);
                                if (Prop2801 != null)
                                {
                                    // Counts control errors between the two proprietary requests.
                                    // For example, Request_PP_TX at 5.0 s and Request_PP_ID at 6.5
                                    // s, with 11 control errors starting in between, give a PASS.
                                    var lstavePings = propPhasePacket.qIMsgs.FindAll(x => x.dStartTime >= Prop280C.dStartTime && x.dStartTime <= Prop2801.dStartTime && x.msgType == MsgType.ControlError);

                                    if (lstavePings.Count >= 10)
                                    {
                                        TD_10_8_Verify_10_consequent_control_error_packets_.UpdateTestResult(TestResult.PASS);
                                        TD_10_8_Verify_10_consequent_control_error_packets_.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(TD_10_8_Verify_10_consequent_control_error_packets_, lstavePings.First().GlobalPktIndex, lstavePings.First().dStartTime, lstavePings.Last().dStopTime);
                                        qITest.AddTest(TD_10_8_Verify_10_consequent_control_error_packets_);
                                    }
                                    else
                                    {
                                        TD_10_8_Verify_10_consequent_control_error_packets_.UpdateTestResult(TestResult.ERROR);
                                        TD_10_8_Verify_10_consequent_control_error_packets_.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                        qITest.AddTest(TD_10_8_Verify_10_consequent_control_error_packets_);
                                    }
                                    // As with Request_PP_TX, finding the request is its own PASS,
                                    // independent of the window count above.
                                    Verify_Request_PP_ID_0x28__0x01_0x00_.UpdateTestResult(TestResult.PASS);
                                    Verify_Request_PP_ID_0x28__0x01_0x00_.UpdateTestDesc("Tester sent Request_PP_ID at " + ModuleHelper.FormatTime(Prop2801.dStartTime, Units.MSEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(Verify_Request_PP_ID_0x28__0x01_0x00_, Prop2801.GlobalPktIndex, Prop2801.dStartTime, Prop2801.dStopTime);
                                    qITest.AddTest(Verify_Request_PP_ID_0x28__0x01_0x00_);

                                    // Response lookup and verification follow the same pattern as
                                    // the PP_TX block, this time against the PP_ID response type.
                                    Resp_PropID = m_ObjComm.objhelper.GetQImessageResponse_PPDE(propPhasePacket.qIMsgs, MsgType.MSGTYPE_PROPTEST, Prop2801);
                                    if (Resp_PropID != null)
                                    {
                                        m_ObjComm.objhelper.Verify_PPDE_2_0_Response(Resp_PropID, MsgType.MSGTYPE_RESPONSE_PROPID, Verify_PP_ID_0x01__0xB0_);
                                        qITest.AddTest(Verify_PP_ID_0x01__0xB0_);
                                    }
                                    else
                                    {
                                        Verify_PP_ID_0x01__0xB0_.UpdateTestDesc("Response message for Request_PPID was not found.");
                                        Verify_PP_ID_0x01__0xB0_.UpdateTestResult(TestResult.ERROR);
                                        qITest.AddTest(Verify_PP_ID_0x01__0xB0_);
                                    }


                                    // Takes the first firmware assertion of type AUTH_STATUS from
                                    // the capture; any later AUTH_STATUS assertions are ignored.
                                    var asr2 = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.AUTH_STATUS);
                                    if (asr2 != null)
                                    {
                                        // The type test repeats the Find predicate, so the verdict
                                        // depends only on AuthStat being PASS. Any other status is
                                        // a FAIL, while no assertion at all is an ERROR.
                                        if (((asr2.AuthPktType == Auth_Pkt_Type.AUTH_STATUS) && (asr2.AuthStat == Auth_Status.PASS)))
                                        {
                                            Verify_Authentication.UpdateTestResult(TestResult.PASS);

                                            ModuleHelper.Map_TestResult_Index_Timing(Verify_Authentication, asr2.GlobalPktIndex, asr2.dStartTime, asr2.dStopTime);
                                            Verify_Authentication.UpdateTestDesc("Signature found in the Authentication sequence was Valid");
                                            qITest.AddTest(Verify_Authentication);
                                        }
                                        else
                                        {
                                            Verify_Authentication.UpdateTestResult(TestResult.FAIL);
                                            Verify_Authentication.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(Verify_Authentication);
                                        }
                                    }
                                    else
                                    {
                                        Verify_Authentication.UpdateTestResult(TestResult.ERROR);
                                        Verify_Authentication.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                        qITest.AddTest(Verify_Authentication);
                                    }


                                    // Looks up the chip-signature response in the stream server's
                                    // current authentication list, not in the stored capture. The
                                    // QITestResult passed in is created only for this call and is
                                    // never added to qITest.
                                    var sig_auth_comp = m_ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), m_ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.RespChipSignature);

                                    if (sig_auth_comp != null)
                                    {
                                        CertificateEngine m_CertEngine = new CertificateEngine();
                                        // A response with no decoded elements is treated as FAIL
                                        // rather than ERROR.
                                        if (sig_auth_comp.msgElements.Count > 0)
                                        {
                                            // Passes the signed data payload and the RSA modulus
                                            // and exponent bytes from the response to the
                                            // certificate engine. A true return is PASS and false
                                            // is FAIL. Timing comes from the first message of the
                                            // response.
                                            if (m_CertEngine.VerifyQuavilorChipSignature(sig_auth_comp.msgElements.GetMsgElement(MsgDecodedEnum.DATA_Auth).PayloadBytes, sig_auth_comp.msgElements.GetMsgElement(MsgDecodedEnum.ModulusN_RSAPublicKey1).PayloadBytes, sig_auth_comp.msgElements.GetMsgElement(MsgDecodedEnum.ExponentE_RSAPublicKey1).PayloadBytes))
                                            {
                                                Verify_Chip_Signature.UpdateTestResult(TestResult.PASS);
                                                ModuleHelper.Map_TestResult_Index_Timing(Verify_Chip_Signature, sig_auth_comp.QiMsgs.First().GlobalPktIndex, sig_auth_comp.QiMsgs.First().dStartTime, sig_auth_comp.QiMsgs.First().dStopTime);
                                                Verify_Chip_Signature.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");
                                                qITest.AddTest(Verify_Chip_Signature);
                                            }
                                            else
                                            {
                                                Verify_Chip_Signature.UpdateTestResult(TestResult.FAIL);
                                                Verify_Chip_Signature.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                qITest.AddTest(Verify_Chip_Signature);
                                            }

                                        }

                                        else
                                        {
                                            Verify_Chip_Signature.UpdateTestResult(TestResult.FAIL);
                                            Verify_Chip_Signature.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                            qITest.AddTest(Verify_Chip_Signature);
                                        }


                                    }
                                    else
                                    {
                                        // ERROR is reserved for a missing response; a response
                                        // that is present but unusable ends as FAIL above.
                                        Verify_Chip_Signature.UpdateTestResult(TestResult.ERROR);
                                        Verify_Chip_Signature.UpdateTestDesc("Key Response is not found in protocol, Verify setup and rerun.");
                                        qITest.AddTest(Verify_Chip_Signature);
                                    }

                                    #region Request_PP_SET
                                    // Stays null unless the request below is found and answered.
                                    QIMsg Resp_PropSet = null;

                                    // Request_PP_SET is searched with code 0x06, and only after a
                                    // Request_PP_ID was found, since this region is nested inside
                                    // that branch.
                                    var Prop2806 = m_ObjComm.objhelper.GetExpectedQIMessage(propPhasePacket.qIMsgs, MsgType.MSGTYPE_PROPTEST, MsgDecodedEnum.PROPRIETARY, 0x06);
                                    if (Prop2806 != null)
                                    {
                                        Verify_Request_PP_SET_0x28__0x06_0x69_.UpdateTestResult(TestResult.PASS);
                                        ModuleHelper.Map_TestResult_Index_Timing(Verify_Request_PP_SET_0x28__0x06_0x69_, Prop2806.GlobalPktIndex, Prop2806.dStartTime, Prop2806.dStopTime);
                                        Verify_Request_PP_SET_0x28__0x06_0x69_.UpdateTestDesc("Tester sent Request_PP_SET message at " + ModuleHelper.FormatTime(Prop2806.dStartTime, Units.uSEC));
                                        qITest.AddTest(Verify_Request_PP_SET_0x28__0x06_0x69_);

                                        // Response lookup and verification follow the PP_TX
                                        // pattern, this time against the PP_SET response type.
                                        Resp_PropSet = m_ObjComm.objhelper.GetQImessageResponse_PPDE(propPhasePacket.qIMsgs, MsgType.MSGTYPE_PROPTEST, Prop2806);

                                        if (Resp_PropSet != null)
                                        {
                                            m_ObjComm.objhelper.Verify_PPDE_2_0_Response(Resp_PropSet, MsgType.MSGTYPE_RESPONSE_PROPSET, Verify_PP_SET_0x0A__0x96_);
                                            qITest.AddTest(Verify_PP_SET_0x0A__0x96_);
                                        }
                                        else
                                        {
                                            Verify_PP_SET_0x0A__0x96_.UpdateTestDesc("Response message for Request_PPSET was not found.");
                                            Verify_PP_SET_0x0A__0x96_.UpdateTestResult(TestResult.ERROR);
                                            qITest.AddTest(Verify_PP_SET_0x0A__0x96_);
                                        }

                                        // Looks for a charge-status message in the phase messages,
                                        // passing 33 to the helper. It is searched only after
                                        // Request_PP_SET was found, and a PASS is recorded as soon
                                        // as it is present.
                                        var msgChargeStat = m_ObjComm.objhelper.GetExpectedQIMessage(propPhasePacket.qIMsgs, MsgType.CHARGE_STATUS, MsgDecodedEnum.CHARGE_STATUS, 33);
                                        if (msgChargeStat != null)
                                        {
                                            Verify_Charge_stop_FOD_packet.UpdateTestDesc("DUT initiated Charge stop packet at " + ModuleHelper.FormatTime(msgChargeStat.dStartTime, Units.MSEC));
                                            Verify_Charge_stop_FOD_packet.UpdateTestResult(TestResult.PASS);
                                            qITest.AddTest(Verify_Charge_stop_FOD_packet);

                                            // Searches the whole capture for a TX_STOP whose
                                            // message index comes after the charge-status message.
                                            // Without one, the charge-stop result is set to FAIL
                                            // and no ping checks run.
                                            var msgtxstop = qIvalidationhelper.qIMsgs.Find(x => x.iMsgInd > msgChargeStat.iMsgInd && x.msgType == MsgType.TX_STOP);
                                            if (msgtxstop != null)
                                            {
                                                // Collects detach and attach events from the
                                                // charge-status packet onward. The detach event and
                                                // TX_STOP picked from this list bound the ping
                                                // duration measurement.
                                                var lstdetachattach = m_ObjComm.objhelper.GetAttachDetach(qIvalidationhelper.qIMsgs, msgChargeStat.GlobalPktIndex);
                                                var txdetach = m_ObjComm.objhelper.GetQImessage(lstdetachattach, true, MsgType.DETACH, MsgCategory.TX_DETACH_EVENT);
                                                if (txdetach != null)
                                                {
                                                    var AtTxStop = m_ObjComm.objhelper.GetQImessage(lstdetachattach, true, MsgType.TX_STOP, MsgCategory.MSGTYPE_TX_STOP);

                                                    if (AtTxStop != null)
                                                    {
                                                        // Get50perStabletime measures between the detach
                                                        // event and the TX_STOP. The 0.1 threshold alongside
                                                        // the "<100ms" limit text means the value is in
                                                        // seconds. For example, 0.085 gives PASS, while
                                                        // exactly 0.1 gives FAIL because the comparison is
                                                        // strict.
                                                        var durationPing = m_ObjComm.objhelper.Get50perStabletime(txdetach, AtTxStop);

                                                        if (durationPing < 0.1)
                                                            Verify_Error_mode_Ping_Duration.UpdateTestResult(TestResult.PASS);
                                                        else
                                                            Verify_Error_mode_Ping_Duration.UpdateTestResult(TestResult.FAIL);
                                                        Verify_Error_mode_Ping_Duration.UpdateTestDesc("Error mode Ping Duration is " + ModuleHelper.FormatTime(durationPing, Units.MSEC) + ", Measured at: " + ModuleHelper.FormatTime(txdetach.dStartTime, Units.MSEC) + ", Limit [<100ms]");
                                                        qITest.AddTest(Verify_Error_mode_Ping_Duration);
                                                    }
                                                    else
                                                    {
                                                        // A missing TX_STOP here and a missing detach event
                                                        // below produce the same ERROR text.
                                                        Verify_Error_mode_Ping_Duration.UpdateTestResult(TestResult.ERROR);
                                                        Verify_Error_mode_Ping_Duration.UpdateTestDesc("BSUT could not initiate Digital Ping, verify capture and re-run if required.");
                                                        qITest.AddTest(Verify_Error_mode_Ping_Duration);
                                                    }
                                                }
                                                else
                                                {
                                                    Verify_Error_mode_Ping_Duration.UpdateTestResult(TestResult.ERROR);
                                                    Verify_Error_mode_Ping_Duration.UpdateTestDesc("BSUT could not initiate Digital Ping, verify capture and re-run if required.");
                                                    qITest.AddTest(Verify_Error_mode_Ping_Duration);
                                                }

                                                // Error mode Ping Interval
                                                var lstaveDigitalPings = m_ObjComm.objhelper.GetAttachDetach(qIvalidationhelper.qIMsgs, lstdetachattach.Last().GlobalPktIndex);
                                                // At least two events must follow. The reported
                                                // value is the single gap between the first of them
                                                // and the last event of the first list.
                                                if (lstaveDigitalPings.Count > 1)
                                                {
                                                    double avepinginterval = lstaveDigitalPings.First().dStartTime - lstdetachattach.Last().dStartTime;
                                                    // For example, a last first-list event at 5.20 s and
                                                    // a next event at 5.45 s give 0.25 s, which is above
                                                    // 0.2 s (200 ms), so the check passes. A gap of
                                                    // exactly 0.2 fails.
                                                    if (avepinginterval > 0.2)
                                                        Verify_Error_mode_Ping_Interval.UpdateTestResult(TestResult.PASS);
                                                    else
                                                        Verify_Error_mode_Ping_Interval.UpdateTestResult(TestResult.FAIL);
                                                    Verify_Error_mode_Ping_Interval.UpdateTestDesc("Measured Ping interval is " + ModuleHelper.FormatTime(avepinginterval, Units.MSEC));
                                                    qITest.AddTest(Verify_Error_mode_Ping_Interval);
                                                }
                                                else
                                                {
                                                    Verify_Error_mode_Ping_Interval.UpdateTestResult(TestResult.ERROR);
                                                    Verify_Error_mode_Ping_Interval.UpdateTestDesc("BSUT could not initiate atleast two digital pings, Verify the setup and rerun.");
                                                    qITest.AddTest(Verify_Error_mode_Ping_Interval);
                                                }
                                            }

                                            else
                                            {
                                                // Reached when no TX_STOP follows the charge-status
                                                // message; the ping duration and interval checks are
                                                // skipped.
                                                Verify_Charge_stop_FOD_packet.UpdateTestResult(TestResult.FAIL);
                                                Verify_Charge_stop_FOD_packet.UpdateTestDesc("BSUT Failed to detach after Charge Stop packet.");
                                                qITest.AddTest(Verify_Charge_stop_FOD_packet);
                                            }


                                        }
                                        else
                                        {
                                            // No charge-status message was found, so the TX_STOP
                                            // and ping checks are never attempted.
                                            Verify_Charge_stop_FOD_packet.UpdateTestDesc("DUT failed to initiate Charge stop/FOD packet after inserting the FO#1.");
                                            Verify_Charge_stop_FOD_packet.UpdateTestResult(TestResult.ERROR);
                                            qITest.AddTest(Verify_Charge_stop_FOD_packet);
                                        }

                                    }
                                    else
                                    {
                                        // Without Request_PP_SET, the charge-stop and ping checks
                                        // are skipped as well.
                                        Verify_Request_PP_SET_0x28__0x06_0x69_.UpdateTestDesc("Tester failed to initiate Request_PP_SET message ,verify the setup and rerun.");
                                        Verify_Request_PP_SET_0x28__0x06_0x69_.UpdateTestResult(TestResult.ERROR);
                                        qITest.AddTest(Verify_Request_PP_SET_0x28__0x06_0x69_);
                                    }
                                    #endregion
                                }
                                else
                                {
                                    // Without Request_PP_ID, authentication, chip signature,
                                    // PP_SET and every check after them are skipped.
                                    Verify_Request_PP_ID_0x28__0x01_0x00_.UpdateTestResult(TestResult.ERROR);
                                    Verify_Request_PP_ID_0x28__0x01_0x00_.UpdateTestDesc("Tester failed to send Request_PP_ID packet, verify the setup and rerun.");
                                    qITest.AddTest(Verify_Request_PP_ID_0x28__0x01_0x00_);
                                }
                                #endregion
                            }
                            else
                            {
                                // Without a 500 mA step, neither the control-error windows nor any
                                // proprietary request is graded.
                                Switch_load_current_to_500mA.UpdateTestResult(TestResult.ERROR);
                                Switch_load_current_to_500mA.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(Switch_load_current_to_500mA);
                            }
                        }
                        else
                        {
                            // Without an exact 250 mA step, grading ends after the voltage result.
                            Switch_load_current_to_250mA.UpdateTestResult(TestResult.ERROR);
                            Switch_load_current_to_250mA.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.");
                            qITest.AddTest(Switch_load_current_to_250mA);
                        }
                    }
                }
                else
                {
                    // Only the voltage result is added, as ERROR; no other check runs when the
                    // phase is missing.
                    TD_10_8_Voltage.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    TD_10_8_Voltage.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(TD_10_8_Voltage);
                }

            }
            catch (Exception ex)
            {
                // Logs the exception text with the test id, and grading stops at the point where
                // it was thrown.
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Test, testCase.TestId + " --> " + $"ValidateTest()" + ex);
            }
            // The returned flag is separate from the sub-results, which are the per-check outcomes
            // recorded on qITest.
            return Status;
        }

        /// <summary>
        /// Builds the status set passed to waitforvalidMsgs_PPDE_10_8. It holds one element keyed
        /// on ControlError messages with EPPMinorVersion as the decoded field.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> Status = new List<StatusMessageElement>();
            var GetIdentification = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.EPPMinorVersion, null);
            // The two strings hold the texts for the received and the not-yet-received states of
            // this element.
            GetIdentification.strReceivedExpData = "Tester established Communication with BSUT.";
            GetIdentification.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Status.Add(GetIdentification);

            // Wraps the one-element list, together with the number 10, into the StatusMessage
            // consumed by the wait call in ExecuteTestcase.
            return new StatusMessage(Status, 10);
        }
    }
}
