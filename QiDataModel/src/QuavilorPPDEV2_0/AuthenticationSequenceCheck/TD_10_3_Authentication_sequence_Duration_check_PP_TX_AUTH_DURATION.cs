/*
 * Drives one test case that makes a tester run a power-transfer and authentication sequence,
 * captures what was exchanged, and then grades the capture. ExecuteTestcase starts the
 * communication service and, if the case is selected, plays the tester actions. It then snapshots
 * the captured messages into a QIvalidationhelper that it appends to qIvalidationhelpers.
 * ValidateTest must run afterwards: it hands the first helper to ValidateTest1, which records a
 * chain of named sub-results on the test result object. AddStatusMsgs supplies the status-message
 * set used while waiting for the capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QuavilorPPDEV2_0.AuthenticationSequenceCheck
{
    /// <summary>
    /// Test case for an authentication-sequence duration check. Instances hold one shared tester
    /// connection and an accumulating list of capture snapshots between ExecuteTestcase and
    /// ValidateTest.
    /// </summary>
    public class TD_10_3_Authentication_sequence_Duration_check_PP_TX_AUTH_DURATION : QiDataModel.QITestCases.iTestCase
    {
        /// <summary>
        /// Set in the constructor from GetTesterCommCfgObject(false); every service, wait and
        /// lookup call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled only by ExecuteTestcase, one entry per selected run. ValidateTest reads index 0
        /// alone, so later appends on the same instance are not graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
       
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        /// <summary>
        /// Exposes the capture list; assigning a new list replaces what ExecuteTestcase appended.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get
            { 
            return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            } }

        /// <summary>
        /// Starts with an empty capture list, so ValidateTest on a fresh instance takes its
        /// NT_CAPTURE_ERROR branch.
        /// </summary>
        public TD_10_3_Authentication_sequence_Duration_check_PP_TX_AUTH_DURATION()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// Plays the tester script and stores the capture; the returned value is false on every
        /// path, so callers get the outcome from ValidateTest instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // The service is started before the selection check so that the Stop_Service call at
            // the end pairs with it on both paths.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, (int)TestStepsEnum.COMMUNICATION);
            // When the case is not selected, nothing is captured and the helper list stays as it
            // was, which for a new instance leads ValidateTest to NT_CAPTURE_ERROR.
            if (testCase.TestResultObject.m_IsSelected)
            {

                // Starts the test case on coil type 15 in the e_EPP_REQ_AUTH section; the later
                // user interactions and the helper snapshot reuse coil type 15, except the restart
                // step.
                ObjComm.startTestCaseQuavilorPpdeV20((int)QuavilorTestCaseEnum.TD_10_3_Authentication_Request_Duration, CoilType.uTX_COIL_TYPE_15, SectionID_PPDE_2_0.e_EPP_REQ_AUTH, true, true, true);
                // Restarts power transfer, using coil type 3 in this call, and pauses via
                // WaitFor(500) before authentication is requested.
                ObjComm.Pol_UserInteractions(TestAction.RestartPowerTransfer, CoilType.uTX_COIL_TYPE_3, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PerformAuthentication, CoilType.uTX_COIL_TYPE_15, true, true);
                // Waits for the capture using the five-minute timing parameter and the current
                // firmware message count, and passes the status set from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(60, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the updated messages into a helper tagged with subtest NONE;
                // ValidateTest1 reads its QIPhaseControl and FWassersionMsgs.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.uTX_COIL_TYPE_15));
            }

        
        ObjComm.Stop_Service(testCase.TestId.ToString());

            return bRetVal;

        }


        /// <summary>
        /// Grades the first stored capture. The returned value is ValidateTest1's, which is false
        /// on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;

            if(qIvalidationhelpers.Count>0)
            { 
            bRetVal = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
            // Re-submits the result object's own TestResult, so whatever state the AddTest calls
            // in ValidateTest1 left there is committed through UpdateTestResult.
            testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                // No capture stored, either because ExecuteTestcase was not run or because the
                // case was not selected.
                testCase.TestResultObject.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return bRetVal;
        }
        /// <summary>
        /// Checks the capture stage by stage, each step nested inside the success of the one before
        /// it. A missing stage therefore records its own sub-result and silently skips every later
        /// one. Sub-results reach qITest only through AddTest, so skipped steps never appear. Any
        /// exception is logged and the sub-results already added remain.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;

            try
            {
                // The second constructor argument does not follow the variable order: test2 and
                // test3 take 16 and 17 while test4 takes 2, so ordering must be changed through
                // these numbers, not the names.
                QITestResult test1 = new QITestResult("TD_10_3 : Regulate to 5.5V", 1);

                QITestResult test2 = new QITestResult("TD_10_3 : Switch load current to 250mA", 16);
                QITestResult test3 = new QITestResult("TD_10_3 : Verify 10 consequent control error packets between Load", 17);
                
                QITestResult test4 = new QITestResult("TD_10_3 : Switch load current to 500mA", 2);
                QITestResult test5 = new QITestResult("TD_10_3 : Verify 10 consequent control error packets", 3);
                
                QITestResult test6 = new QITestResult("TD_10_3 : Verify Request_PPTX(0x28 0x0C 0x00)", 4);
                QITestResult test7 = new QITestResult("TD_10_3 : Verify PPTX(0x02 0x01)", 5);
                
                QITestResult test8 = new QITestResult("TD_10_3 : Verify 10 consequent control error packets", 6);


                QITestResult test9 = new QITestResult("TD_10_3 : Verify Request_PPID(0x28 0x01 0x00)", 7);
                QITestResult test10 = new QITestResult("TD_10_3 : Verify PPID(0x01 0xB0)", 8);

                QITestResult test11 = new QITestResult("TD_10_3 : Verify Key Request", 9);
                QITestResult test12 = new QITestResult("TD_10_3 : Verify Key Response", 10);

                QITestResult test13 = new QITestResult("TD_10_3 : Verify Final Authentication Request", 11);
                QITestResult test14 = new QITestResult("TD_10_3 : Verify Final Authentication Response", 12);

                QITestResult test15 = new QITestResult("TD_10_3 : Verify Signature is valid in the Response", 13);
                QITestResult test17 = new QITestResult("TD_10_3 : Verify Authentication Duration", 14);
                QITestResult test19 = new QITestResult("TD_10_3 : Verify Chip Signature", 15);


                // Looks for the power-transfer phase that holds a proprietary PROP_ID_48 message
                // with value 6. Every later packet search, except the authentication ones, scans
                // this phase's qIMsgs.
                QIPhaseControl _qikControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.PTYPE_03_POWER_TRANSFER, MsgType.Proprietary, 6, MsgDecodedEnum.PROP_ID_48, false);

                if(_qikControl != null)
               
                {
                    // Checks regulation against 5.5 using the helper's validateVR with the extra
                    // argument 5, and writes the verdict into test1.
                    ObjComm.objhelper.validateVR(test1, _qikControl.qIMsgs, 5.5, 5);
                    qITest.AddTest(test1);
                  
                    // Only a passing regulation step leads to the load checks; on any other
                    // result, test1 is the last sub-result recorded.
                    if (test1.TestResult == TestResult.PASS)
                    {
                        // Requires an exact 250 mA load assertion; unlike the 500 mA step, there
                        // is no tolerance fallback here.
                        AssersionMsg assersion250 = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 250, EloadMode.eLoad, -1);
                        if (assersion250 != null)
                        {
                            test2.UpdateTestResult(TestResult.PASS);
                            test2.UpdateTestDesc("Tester applied 250mA load current at " + ModuleHelper.FormatTime(assersion250.dStartTime));

                            ModuleHelper.Map_TestResult_Index_Timing(test2, assersion250.GlobalPktIndex, assersion250.dStartTime, assersion250.dStopTime);
                            qITest.AddTest(test2);

                            AssersionMsg assersion500 = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 500, EloadMode.eLoad, -1);
                            // If no exact 500 mA assertion exists, any load between 490 and 510 mA
                            // is accepted, for example a 495 mA step.
                            if (assersion500 == null)
                                assersion500 = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 490, 510, EloadMode.eLoad);
                            if (assersion500 != null)
                            {
                                test4.UpdateTestResult(TestResult.PASS);
                                test4.UpdateTestDesc("Tester applied 500mA load current at " + ModuleHelper.FormatTime(assersion500.dStartTime));

                                ModuleHelper.Map_TestResult_Index_Timing(test4, assersion500.GlobalPktIndex, assersion500.dStartTime, assersion500.dStopTime);
                                qITest.AddTest(test4);



                                // Counts ControlError packets whose start time lies within the 250
                                // mA and 500 mA start times, both ends inclusive. Only the total
                                // is compared, with no contiguity check: 12 packets give PASS, 9
                                // give NT_CAPTURE_ERROR rather than FAIL.
                                List<QIMsg> _qimsgs = _qikControl.qIMsgs.FindAll(x => x.dStartTime >= assersion250.dStartTime && x.dStartTime <= assersion500.dStartTime && x.msgType == MsgType.ControlError);

                                if (_qimsgs.Count >= 10)
                                {
                                    test3.UpdateTestResult(TestResult.PASS);
                                    test3.UpdateTestDesc("Tester sent 10 consequent control error packets between 250mA and 500mA");
                                    // First and Last are reached only when at least ten packets
                                    // matched, so the list is never empty here.
                                    ModuleHelper.Map_TestResult_Index_Timing(test3, _qimsgs.First().GlobalPktIndex, _qimsgs.First().dStartTime, _qimsgs.Last().dStopTime);
                                    qITest.AddTest(test3);

                                }
                                else
                                {
                                    test3.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                    test3.UpdateTestDesc("Tester failed to send 10 consequent control error packets between 250mA and 500mA");
                                    qITest.AddTest(test3);

                                }

                                QIMsg qIMsg = null;




                                // Finds Request_PPTX as a PROP_ID_48 message with value 12
                                // anywhere in the phase, not only after the 500 mA step.
                                var PropQIMsg280C = ObjComm.objhelper.GetExpectedQIMessage(_qikControl.qIMsgs, MsgType.Proprietary, MsgDecodedEnum.PROP_ID_48, 12);
                                if (PropQIMsg280C != null)
                                {
                                    // The window runs from the 500 mA assertion to the
                                    // Request_PPTX start, inclusive, under the same at-least-ten
                                    // rule as the previous window.
                                    List<QIMsg> _qimsgs_ctrlerror = _qikControl.qIMsgs.FindAll(x => x.dStartTime >= assersion500.dStartTime && x.dStartTime <= PropQIMsg280C.dStartTime && x.msgType == MsgType.ControlError);

                                    if (_qimsgs_ctrlerror.Count >= 10)
                                    {
                                        test5.UpdateTestResult(TestResult.PASS);
                                        test5.UpdateTestDesc("Tester sent 10 consequent control error packets before sending Request_PPTX");
                                        ModuleHelper.Map_TestResult_Index_Timing(test5, _qimsgs_ctrlerror.First().GlobalPktIndex, _qimsgs_ctrlerror.First().dStartTime, _qimsgs_ctrlerror.Last().dStopTime);
                                        qITest.AddTest(test5);
                                    }
                                    else
                                    {
                                        test5.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                        test5.UpdateTestDesc("Tester failed to send 10 consequent control error packets before sending Request_PPTX");
                                        qITest.AddTest(test5);

                                    }
                                    // Request_PPTX passes as soon as it is found, whatever the
                                    // control-error window just before it gave.
                                    test6.UpdateTestResult(TestResult.PASS);
                                    test6.UpdateTestDesc("Tester sent Request_PPTX at " + ModuleHelper.FormatTime(PropQIMsg280C.dStartTime));

                                    ModuleHelper.Map_TestResult_Index_Timing(test6, PropQIMsg280C.GlobalPktIndex, PropQIMsg280C.dStartTime, PropQIMsg280C.dStopTime);
                                    qITest.AddTest(test6);
                                    // Pairs the request with its proprietary response.
                                    // Verify_PPDE_2_0_Response then grades it against the cast
                                    // type constant and writes the verdict into test7.
                                    qIMsg = ObjComm.objhelper.GetQImessageResponse_PPDE(_qikControl.qIMsgs, MsgType.Proprietary, PropQIMsg280C);
                                    if (qIMsg != null)
                                    {
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(qIMsg, (MsgType)0xff02, test7, false);
                                        qITest.AddTest(test7);
                                    }
                                    else
                                    {
                                        // A missing response is a capture error, not a failure,
                                        // and the PPID stage still runs afterwards.
                                        test7.UpdateTestDesc("Response message for Request_PPTX was not found.");
                                        test7.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                        qITest.AddTest(test7);
                                    }
                                }

                                else
                                {
                                    test6.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                    test6.UpdateTestDesc("Tester failed to send Request_PPTX packet, verify the setup and rerun.");
                                    qITest.AddTest(test6);
                                }

                                QIMsg qIMsg2 = null;

                                // Finds Request_PPID as a PROP_ID_48 message with value 1. This
                                // search, like the PPTX one, scans the whole phase.
                                var PropQIMsg2801 = ObjComm.objhelper.GetExpectedQIMessage(_qikControl.qIMsgs, MsgType.Proprietary, MsgDecodedEnum.PROP_ID_48, 1);
                                if (PropQIMsg2801 != null)
                                {

                                    // The window starts at Request_PPTX, so it depends on
                                    // PropQIMsg280C. When that request was not found, the
                                    // predicate dereferences null for the first message it tests.
                                    // The catch below then logs the exception and ends grading
                                    // with the sub-results already added.
                                    List<QIMsg> _qimsgs_ctrlerror = _qikControl.qIMsgs.FindAll(x => x.dStartTime >= PropQIMsg280C.dStartTime && x.dStartTime <= PropQIMsg2801.dStartTime && x.msgType == MsgType.ControlError);

                                    if (_qimsgs_ctrlerror.Count >= 10)
                                    {
                                        test8.UpdateTestResult(TestResult.PASS);
                                        test8.UpdateTestDesc("Tester sent 10 consequent control error packets inbetween Proprietary packets");

                                        ModuleHelper.Map_TestResult_Index_Timing(test8, _qimsgs_ctrlerror.First().GlobalPktIndex, _qimsgs_ctrlerror.First().dStartTime, _qimsgs_ctrlerror.Last().dStopTime);
                                        qITest.AddTest(test8);
                                    }
                                    else
                                    {
                                        test8.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                        test8.UpdateTestDesc("Tester failed to send 10 consequent control error packets inbetween Proprietary packets");
                                        qITest.AddTest(test8);
                                    }

                                    // As with Request_PPTX, finding the request is enough for
                                    // PASS, independent of test8.
                                    test9.UpdateTestResult(TestResult.PASS);
                                    test9.UpdateTestDesc("Tester sent Request_PPID at " + ModuleHelper.FormatTime(PropQIMsg2801.dStartTime));

                                    ModuleHelper.Map_TestResult_Index_Timing(test9, PropQIMsg2801.GlobalPktIndex, PropQIMsg2801.dStartTime, PropQIMsg2801.dStopTime);
                                    qITest.AddTest(test9);
                                    qIMsg2 = ObjComm.objhelper.GetQImessageResponse_PPDE(_qikControl.qIMsgs, MsgType.Proprietary, PropQIMsg2801);
                                    if (qIMsg2 != null)
                                    {
                                        // Only a PPID response that is present opens the
                                        // authentication checks; its own verdict in test10 does
                                        // not gate them.
                                        ObjComm.objhelper.Verify_PPDE_2_0_Response(qIMsg2, (MsgType)0xff01, test10, false);
                                        qITest.AddTest(test10);


                                        // Authentication packets come from the stream service's
                                        // live AuthMsgList, not from the helper snapshot. test11
                                        // is recorded whatever the lookup returns, but only a
                                        // found key request continues.
                                        AuthMsg qikIN = ObjComm.objhelper.ValidateAuthExpectedMsgs(test11, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AUTH_KEY_REQ_PKT_0xF1, 0, true);
                                        qITest.AddTest(test11);
                                        if (qikIN != null)
                                        {
                                            // test12 is recorded even when the key response is
                                            // missing. In that case the chip-signature check is
                                            // skipped, but the final-request checks below still
                                            // run.
                                            AuthMsg qikCertX = ObjComm.objhelper.ValidateAuthExpectedMsgs(test12, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AUTH_KEY_RSP_PKT_0xF2, 0, false);
                                            qITest.AddTest(test12);
                                            if (qikCertX != null)
                                            {
                                                CertificateEngine qIcertengine = new CertificateEngine();

                                                // An empty element set counts as an invalid chip
                                                // signature (FAIL), the same as a signature that
                                                // fails verification.
                                                if (qikCertX.msgElements.Count > 0)
                                                {
                                                    // Verifies the chip signature from three payloads
                                                    // taken by element type from the key response: the
                                                    // chip signature, the manufacturer ID and the model
                                                    // ID.
                                                    if (qIcertengine.VerifyQuavilorChipSignature(qikCertX.msgElements.GetMsgElement(MsgDecodedEnum.AUTH_IN_CHIP_SIGN).PayloadBytes, qikCertX.msgElements.GetMsgElement(MsgDecodedEnum.AUTH_CERT_MFRC_ID).PayloadBytes, qikCertX.msgElements.GetMsgElement(MsgDecodedEnum.AUTH_CERT_MODEL_ID).PayloadBytes))
                                                    {
                                                        test19.UpdateTestResult(TestResult.PASS);
                                                        // Timing is taken from the first raw message of the
                                                        // key response.
                                                        ModuleHelper.Map_TestResult_Index_Timing(test19, qikCertX.QiMsgs.First().GlobalPktIndex, qikCertX.QiMsgs.First().dStartTime, qikCertX.QiMsgs.First().dStopTime);
                                                        test19.UpdateTestDesc("Chip Signature found in the Authentication sequence was Valid");

                                                        qITest.AddTest(test19);

                                                    }
                                                    else
                                                    {
                                                        test19.UpdateTestResult(TestResult.FAIL);
                                                        test19.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                        qITest.AddTest(test19);

                                                    }
                                                }
                                                else
                                                {
                                                    test19.UpdateTestResult(TestResult.FAIL);
                                                    test19.UpdateTestDesc("Chip Signature contained in the Authentication sequence was Not Valid.");
                                                    qITest.AddTest(test19);

                                                }
                                            }

                                            // Unlike the other steps, test13 is added only when
                                            // the final request is found; otherwise neither it nor
                                            // any later sub-result is recorded.
                                            AuthMsg qikIFINALN = ObjComm.objhelper.ValidateAuthExpectedMsgs(test13, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AUTH_FINAL_PKT_0xF3, 0, true);
                                            if (qikIFINALN != null)
                                            {
                                                qITest.AddTest(test13);
                                                // The final response may be null here. That is
                                                // recorded in test14, but grading continues and the
                                                // duration falls back to the firmware assertion.
                                                AuthMsg qikFINALX = ObjComm.objhelper.ValidateAuthExpectedMsgs(test14, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AUTH_FINAL_RSP_PKT_0xF4, 0, false);
                                                qITest.AddTest(test14);

                                                // Takes the first firmware assertion marked as an
                                                // authentication response. The type test in the next
                                                // condition repeats this filter, so only AuthStat
                                                // decides PASS or FAIL.
                                                AssersionMsg assersionMsg_QiAuth = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.AUTH_TYPE_RESPONSE);

                                                if (assersionMsg_QiAuth != null)
                                                {
                                                    if (assersionMsg_QiAuth.AuthPktType == Auth_Pkt_Type.AUTH_TYPE_RESPONSE && assersionMsg_QiAuth.AuthStat == Auth_Status.AUTH_STAT_OK)
                                                    {
                                                        test15.UpdateTestResult(TestResult.PASS);
                                                        ModuleHelper.Map_TestResult_Index_Timing(test15, assersionMsg_QiAuth.GlobalPktIndex, assersionMsg_QiAuth.dStartTime, assersionMsg_QiAuth.dStopTime);
                                                        test15.UpdateTestDesc("Signature found in the Authentication sequence was Valid");

                                                        qITest.AddTest(test15);

                                                    }
                                                    else
                                                    {
                                                        test15.UpdateTestResult(TestResult.FAIL);
                                                        test15.UpdateTestDesc("Signature contained in the Authentication sequence was Not Valid.");
                                                        qITest.AddTest(test15);

                                                    }

                                                    // The duration end is the final response's stop time
                                                    // when it exists, otherwise the assertion's stop
                                                    // time.
                                                    double authresponsetime = 0.0;
                                                    if (qikFINALX != null)
                                                        authresponsetime = qikFINALX.dStopTime;
                                                    else
                                                        authresponsetime = assersionMsg_QiAuth.dStopTime;

                                                    // The duration runs from the key request start to
                                                    // that end, with 40 as an inclusive limit. For
                                                    // example, a start of 100.0 and an end of 132.5 give
                                                    // 32.5 and PASS, while an end of 141.0 gives 41.0
                                                    // and FAIL.
                                                    double Timediff = (authresponsetime - qikIN.dStartTime);

                                                    if (Timediff <= 40)
                                                        test17.UpdateTestResult(TestResult.PASS);
                                                    else
                                                        test17.UpdateTestResult(TestResult.FAIL);
                                                    test17.UpdateTestDesc("Measured Authentication duration is " + ModuleHelper.FormatTime(Timediff));

                                                    // This call takes the end time first and the start
                                                    // time second, the reverse of the start/stop order
                                                    // in Map_TestResult_Index_Timing.
                                                    ModuleHelper.Map_TestResult_Timing(test17, authresponsetime, qikIN.dStartTime);


                                                    qITest.AddTest(test17);

                                                }
                                                else
                                                {
                                                    // Without the assertion, neither the signature check
                                                    // nor the duration can be graded, so test17 is never
                                                    // added on this path.
                                                    test15.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                                    test15.UpdateTestDesc("Authentication Signature was not found, Verify the setup and rerun");
                                                    qITest.AddTest(test15);

                                                }
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // A missing PPID response is graded FAIL, not a capture
                                        // error, and all authentication steps are skipped.
                                        test10.UpdateTestDesc("Response message PPID not found, Verify the setup and rerun");
                                        test10.UpdateTestResult(TestResult.FAIL);
                                        qITest.AddTest(test10);

                                    }
                                }
                                else
                                {
                                    test9.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                    test9.UpdateTestDesc("Tester failed to send Request_PPID packet, verify the setup and rerun.");
                                    qITest.AddTest(test9);
                                }

                            }

                            else
                            {
                                // Neither an exact 500 mA match nor a 490–510 mA match exists, so
                                // no later stage is checked.
                                test4.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                                test4.UpdateTestDesc("Tester failed to apply 500mA load current, Verify the setup and rerun.");
                                qITest.AddTest(test4);
                            }


                        }
                        else
                        {
                            // Without the 250 mA point, no window start exists, and every later
                            // step is skipped.
                            test2.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                            test2.UpdateTestDesc("Tester failed to apply 250mA load current, Verify the setup and rerun.");
                            qITest.AddTest(test2);
                        }
                    }

                }
                else
                {
                    // No matching power-transfer phase was found. The description names
                    // Request_PPSET, although the lookup keyed on PROP_ID_48 with value 6.
                    test1.UpdateTestDesc("Request_PPSET message was not found, Verify the setup and rerun.");
                    test1.UpdateTestResult(TestResult.NT_CAPTURE_ERROR);
                    qITest.AddTest(test1);
                }

            }

            catch (Exception ex)
            {
                // The message includes the class and method names so the logged exception can be
                // traced; bRetVal stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Prioritize_Debug, "TD_10_3_Authentication_sequence_Duration_check_PP_TX_AUTH_DURATION -> ValidateTest1()" + ex);
            }

            return bRetVal;

        }

        /// <summary>
        /// Builds one status element for the TESTER_COMM_ESTABLISHED assertion, with texts for the
        /// received and not-yet-received cases. It is wrapped with the value 10 in a StatusMessage
        /// for the capture wait in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstmsgele = new List<StatusMessageElement>();
            StatusMessageElement msg1 = new StatusMessageElement(MsgType.Assersion, false, (int)QiController.TESTER_COMM_ESTABLISHED, MsgDecodedEnum.NONE);

            msg1.strReceivedExpData = "Tester established Communication with BSUT.";
            msg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstmsgele.Add(msg1);

            return new StatusMessage(lstmsgele, 10);
        }


    }
}
