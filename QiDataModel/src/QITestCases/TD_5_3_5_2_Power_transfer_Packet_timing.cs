/*
 * Drives three timing sub-tests (17a, 17b, 18) against a BSUT and then grades the captured
 * traffic. ExecuteTestcase runs each selected sub-test in turn: it starts it through the shared
 * tester link, places and removes the coil, and waits for a person or for the expected status
 * message. It then stores the captured messages in a QIvalidationhelper tagged with that sub-test.
 * ValidateTest must run afterwards; it sends each stored capture to ValidateSubtest1, 2 or 3. Each
 * of those appends numbered QITestResult rows to the sub-test's entry. Every validator ends by
 * measuring how long the BSUT takes to remove power after a given packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements the iTestCase contract, so the caller must assign testCase before ExecuteTestcase
    /// runs, and must call ValidateTest only after ExecuteTestcase has filled the capture list.
    /// </summary>
    public class TD_5_3_5_2_Power_transfer_Packet_timing : iTestCase
    {
        /// <summary>
        /// Tester link used by every method in this class: ExecuteTestcase reaches it through the
        /// ObjComm property, and the validators reach it through this field and its objhelper. Both
        /// read the same reference, so anything assigned through the setter changes both paths.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Holds the test definition and its result tree. It is null until a caller sets testCase,
        /// and ExecuteTestcase dereferences it on its first line.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// One entry per sub-test that actually ran, in run order. ExecuteTestcase only appends to
        /// it, and ValidateTest only reads it.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #region Constructor

        /// <summary>
        /// The constructor takes the tester link from the config class and starts with an empty
        /// capture list. No test details exist yet, so they have to be injected through testCase
        /// before anything else is called.
        /// </summary>
        public TD_5_3_5_2_Power_transfer_Packet_timing()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Plain accessor over testObj. ExecuteTestcase mixes testObj and testCase, and both read
        /// this same field.
        /// </summary>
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

        /// <summary>
        /// Replacing this list discards any captures that ExecuteTestcase has gathered but
        /// ValidateTest has not yet read.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        /// <summary>
        /// depending upon subtest selected, it will play a block
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Nothing reassigns this flag, so the method returns false on every path. Callers
            // learn the outcome from TestResultObject and the capture list, not from the return
            // value.
            bool breturn = false;

            // Opens the service for this test id. The matching Stop_Service call after the
            // sub-test blocks closes it, whichever sub-tests were selected.
            ObjComm.Start_Service(testObj.TestId);
            // Indexes 0, 1 and 2 are read below, so the sub-tests run only when the list has at
            // least three entries. With two or fewer entries, the service starts and stops and the
            // capture list stays empty. ValidateTest then reports the incomplete-capture message.
            if (testCase.TestResultObject.TestList.Count > 2)
            {
                // Sub-test 17a. The three blocks share the same shape and differ only in the
                // StartTestCase sub-number, the status message they wait for, and the enum tag
                // stored with the capture.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    string str_userMsg = "Monitor Picoscope application and measure first edge of the header byte of the Configuration Packet to detach,"
                                    + Environment.NewLine + "Update Measured values.";
                    // Arguments 22 and 1 pick the test and its first sub-test. Blocks two and
                    // three pass 2 and 3.
                    ObjComm.StartTestCase(22, 1, CoilType.Main, false, true);
                    // The coil is first placed (RO) and then removed after a WaitFor(500) pause.
                    // This order has to stay the same, because the capture below is taken after
                    // the removal interaction.
                    ObjComm.Pol_UserInteractions(TestAction.RO, CoilType.Main);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.Main);
                    // In manual mode, a modal message box blocks until the operator confirms the
                    // measurement. Otherwise waitforvalidMsgs polls with the five-minute delay
                    // parameter until the messages described by AddStatusMsgs17a arrive.
                    if (ModuleHelper.IsManualMode)
                        FWAppObj.FWHost.ShowMessage(str_userMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs17a());
                    // A skip flag marks the sub-test SKIPPED, but the capture is still stored
                    // below. ValidateTest then turns SKIPPED into Null instead of grading it.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                    }

                    // Getupdatedmsgs supplies what the tester saw during this sub-test. Tagging it
                    // as Test_17a is what routes it to ValidateSubtest1 later.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_17a, CoilType.Main));
                }
                // Sub-test 17b. It waits for the first Control Error status, and its capture is
                // tagged Test_17b for ValidateSubtest2.
                if (testCase.TestResultObject.TestList[1].m_IsSelected)
                {
                    string str_userMsg = "Monitor Picoscope application and measure first edge of the header byte of the Control Error Packet to detach,"
                                    + Environment.NewLine + "Update Measured values.";
                    ObjComm.StartTestCase(22, 2, CoilType.Main, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.RO, CoilType.Main);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.Main);
                    if (ModuleHelper.IsManualMode)
                        FWAppObj.FWHost.ShowMessage(str_userMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs17b());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", 1);
                    }

                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_17b, CoilType.Main));
                }
                // Sub-test 18. It uses sub-number 3, and the capture is tagged Test_18, which
                // routes it to ValidateSubtest3 and its 8 to 24.028 s window.
                if (testCase.TestResultObject.TestList[2].m_IsSelected)
                {
                    string str_userMsg = "Monitor Picoscope application and measure first edge of the header byte of the Configuration Packet to detach,"
                                    + Environment.NewLine + "Update Measured values.";
                    ObjComm.StartTestCase(22, 3, CoilType.Main, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.RO, CoilType.Main);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.Main);
                    if (ModuleHelper.IsManualMode)
                        FWAppObj.FWHost.ShowMessage(str_userMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                    else
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs18());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped", 1);
                    }

                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_18, CoilType.Main));
                }
            }
            // This runs after all three blocks, whether or not any were selected, so each
            // Start_Service here is paired with a stop.
            ObjComm.Stop_Service(testObj.TestId);

            return breturn;
        }

        /// <summary>
        /// ValidateTest grades what ExecuteTestcase captured. For each stored capture, it finds the
        /// result entry whose m_SubtestEnum matches the capture's tag. A SKIPPED result is reset to
        /// Null and left ungraded; any other result is passed to the matching validator. Two
        /// captures with the same tag would each append rows to the same entry. If the capture list
        /// is empty, the whole test is marked Null with a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool breturn = false;
            // An empty list means ExecuteTestcase did not run any sub-test, for example because
            // fewer than three sub-test entries existed. That case is reported in the else branch.
            if (qIvalidationhelpers.Count > 0)
            {
                for (int i = 0; i < qIvalidationhelpers.Count; i++)
                {
                    #region 17 a
                    // The three tag checks are independent ifs, not else-ifs, but each capture
                    // carries one tag, so exactly one of them can match per iteration.
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_17a)
                    {
                        QITestResult testres = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_17a);
                        // Skipped sub-tests finish as Null rather than SKIPPED, which keeps them
                        // out of pass/fail grading.
                        if (testres.TestResult == TestResult.SKIPPED)
                            #region
                            testres.TestResult = TestResult.Null;
                        #endregion
                        else
                            ValidateSubtest1(testres, qIvalidationhelpers[i]);
                    }
                    #endregion

                    #region 17b
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_17b)
                    {
                        QITestResult testres = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_17b);
                        if (testres.TestResult == TestResult.SKIPPED)
                            #region
                            testres.TestResult = TestResult.Null;
                        #endregion
                        else
                            ValidateSubtest2(testres, qIvalidationhelpers[i]);
                    }
                    #endregion

                    #region 18
                    if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_18)
                    {
                        QITestResult testres = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_18);
                        if (testres.TestResult == TestResult.SKIPPED)
                            #region
                            testres.TestResult = TestResult.Null;
                        #endregion
                        else
                            ValidateSubtest3(testres, qIvalidationhelpers[i]);
                    }
                    #endregion
                }
            }
            else
            {
                // This is the only path that sets the overall result. The other paths update
                // individual sub-test entries.
                testCase.TestResultObject.UpdateTestResult(TestResult.Null);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return breturn;
        }

        /// <summary>
        /// Grades sub-test 17a, in which the BSUT should remove power 0.7 to 1.828 s after the
        /// Configuration packet header. It tries three message layouts, longest first. The first
        /// has a Control Error before Detach (6 messages). The second has Detach straight after
        /// Configuration (5 messages). The third has no Detach at all (4 messages), which is
        /// reported as a failure. Rows are added in order: ping timing, preamble, Signal Strength,
        /// and then the ID and Config rows when present. Tstart and the detach-timing row come
        /// last. The return value is always false.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool ret = false;

            QITestResult res = new QITestResult("5.3.5.2_#17(a)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult res1 = new QITestResult("5.3.5.2_#17(a)(1.b): 11 bit Preamble checking", 2);
            QITestResult res2 = new QITestResult("5.3.5.2_#17(a)(1.c): Signal strength packet as first packet", 3);
            QITestResult res3 = new QITestResult("5.3.5.2_#17(a)(1.d) : Verify identification packet", 4);
            QITestResult res4 = new QITestResult("5.3.5.2_#17(a)(1.e) : Verify configuration packet", 5);
            QITestResult res5 = new QITestResult("5.3.5.2_#17(a)(1.g) : Verify Time Tstart", 6);

            QITestResult res6 = new QITestResult("5.3.5.2_#17(a)(1.h) : Verify BSUT removes power signal within limits, after the Configuration packet ", 7);

            QIMsg msg22 = null;
            QIMsg msg23 = null;
            QIMsg msg24 = null;
            QIMsg msg25 = null;

            // The capture is matched against the expected sequence, ending in Detach. Positions in
            // the returned list follow this order: [1] Signal Strength, [2] Identification, [3]
            // Configuration, [4] Control Error, [5] Detach.
            List<MsgType> mlist2 = new List<MsgType>() { MsgType._content_of_ping_phase, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.ControlError, MsgType.Detach };
            List<QIMsg> qimsgs = m_ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, mlist2);

            // Exactly 6 messages means the full layout with a Control Error matched. Any other
            // count falls through to the shorter layouts.
            if (qimsgs.Count == 6)
            {
                // This branch anchors on a Power Transfer phase, which the 6-message layout is
                // expected to contain. If no such phase is found, no rows are added and the method
                // returns with the entry untouched.
                QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1);

                if (phase != null)
                {
                    #region  Checking the Previous phase and validation of Ping time
                    // The ping phase that precedes the anchor is what ValidatepingPhase times
                    // against the 40.0 and 0.25 arguments. Its index then seeds the forward search
                    // for the Identification and Configuration phase.
                    phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                    // Signal Strength is taken by position from the sequence list, so res2 passes
                    // whenever the 6-message match succeeded.
                    msg22 = qimsgs[1];

                    m_ObjComm.objhelper.ValidatepingPhase(res, phase, 40.0, 0.25);
                    testobj.AddTest(res);
                    #region preamble checking before  Signal strength message
                    // The phase variable is reused as a cursor. Each GetExpectedQIphase call
                    // searches forward from the previous phase's index, so the ping, ID/Config,
                    // and Detach lookups must stay in this order.
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0);
                    m_ObjComm.objhelper.ValidatePreamble(res1, phase, 11);
                    testobj.AddTest(res1);
                    #endregion
                    if (msg22 != null)
                        res2.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        res2.UpdateTestResult(TestResult.Null);
                        res2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                    }
                    testobj.AddTest(res2);

                    List<MsgType> add = new List<MsgType> { MsgType.Identification, MsgType.Configuration };
                    // ValidateIdentificationAndConfigurationPhase fills res5, the Tstart row, with
                    // the 15.0 argument. Only when it returns true are the Identification and
                    // Configuration packets checked and their rows added. When it returns false,
                    // msg24 stays null, and the detach row below reports "could not able to
                    // detach".
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(res5, phase, add, 15.0, false))
                    {
                        msg23 = qimsgs[2];
                        msg24 = qimsgs[3];
                        m_ObjComm.objhelper.VerifyIdentificationPacket(res3, msg23, 0, -1, -1);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(res4, msg24, 0, 0, -1, -1, -1, -1, -1, -1);
                        testobj.AddTest(res3);
                        testobj.AddTest(res4);
                    }
                    testobj.AddTest(res5);
                    #endregion
                    #region  ConfigurationMsg & detach time checking
                    // The search for a Detach phase continues from the ID/Config phase index. The
                    // detach time itself is read from the sequence list, not from this phase.
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Detach, phase.index, 0);
                    if (phase != null && msg24 != null)
                    {
                        msg25 = qimsgs[5];
                        // The gap runs from the Configuration header start to the Detach start.
                        // Values are compared against limits shown as 700ms and 1828ms. For
                        // example, a header at 10.000 and a Detach at 11.900 give 1.900, which is
                        // above 1.828, so the row is a FAIL with the "more time" text. A Detach at
                        // 11.200 gives 1.200, which passes.
                        double timediff = msg25.dStartTime - msg24.dStartheaderTime;
                        if (timediff < 0.7 || timediff > 1.828)
                        {
                            res6.UpdateTestResult(TestResult.FAIL);
                            if (timediff > 1.828)
                                res6.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms]");
                            else if (timediff < 0.7)
                                res6.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms]");
                        }
                        else
                        {
                            res6.UpdateTestResult(TestResult.PASS);
                            res6.UpdateTestDesc("Measured time BSUT to remove power signal is: " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms]");
                        }
                    }
                    else
                    {
                        // Reached when no Detach phase follows, or when msg24 was never set
                        // because ID/Config validation returned false.
                        res6.UpdateTestResult(TestResult.FAIL);
                        res6.UpdateTestDesc("BSUT could not able to detach.");
                    }
                    testobj.AddTest(res6);

                    #endregion
                }
                return (ret);
            }
            else
            {
                // Second layout: there is no Control Error, so Detach comes straight after
                // Configuration and sits at index 4 instead of 5.
                mlist2 = new List<MsgType>() { MsgType._content_of_ping_phase, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.Detach };
                qimsgs = m_ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, mlist2);
                if (qimsgs.Count == 5)
                {
                    // This layout never reaches power transfer, so the anchor is an Identification
                    // and Configuration phase found with the 0, 2 arguments instead of the Power
                    // Transfer phase used above.
                    QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 2);
                    if (phase != null)
                    {
                        #region  Checking the Previous phase and validation of Ping time
                        phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                        msg22 = qimsgs[1];

                        m_ObjComm.objhelper.ValidatepingPhase(res, phase, 40.0, 0.25);
                        testobj.AddTest(res);
                        #region preamble checking before  Signal strength message
                        phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0);
                        m_ObjComm.objhelper.ValidatePreamble(res1, phase, 11);
                        testobj.AddTest(res1);
                        #endregion
                        if (msg22 != null)
                            res2.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            res2.UpdateTestResult(TestResult.Null);
                            res2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                        }
                        testobj.AddTest(res2);

                        List<MsgType> add = new List<MsgType> { MsgType.Identification, MsgType.Configuration };
                        if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(res5, phase, add, 15.0, false))
                        {
                            msg23 = qimsgs[2];
                            msg24 = qimsgs[3];
                            m_ObjComm.objhelper.VerifyIdentificationPacket(res3, msg23, 0, -1, -1);
                            m_ObjComm.objhelper.VerifyConfigurationPacket(res4, msg24, 0, 0, -1, -1, -1, -1, -1, -1);
                            testobj.AddTest(res3);
                            testobj.AddTest(res4);
                        }
                        testobj.AddTest(res5);
                        #endregion
                        #region  ConfigurationMsg & detach time checking
                        phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Detach, phase.index, 0);
                        if (phase != null && msg24 != null)
                        {
                            // Detach is at index 4 in this 5-message layout, which matches the
                            // shortened sequence list above.
                            msg25 = qimsgs[4];
                            double timediff = msg25.dStartTime - msg24.dStartheaderTime;
                            if (timediff < 0.7 || timediff > 1.828)
                            {
                                res6.UpdateTestResult(TestResult.FAIL);
                                if (timediff > 1.828)
                                    res6.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms]");
                                else if (timediff < 0.7)
                                    res6.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms]");
                            }
                            else
                            {
                                res6.UpdateTestResult(TestResult.PASS);
                                res6.UpdateTestDesc("Measured time BSUT to remove power signal is: " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms]");
                            }
                        }
                        else
                        {
                            res6.UpdateTestResult(TestResult.FAIL);
                            res6.UpdateTestDesc("BSUT could not able to detach.");
                        }
                        testobj.AddTest(res6);

                        #endregion
                    }
                    return (ret);
                }
                else
                {
                    // Last attempt: the sequence up to Configuration with no Detach. A match here
                    // means the BSUT never removed power, so only the ping row is added, set to
                    // FAIL.
                    mlist2 = new List<MsgType>() { MsgType._content_of_ping_phase, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration };
                    qimsgs = m_ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, mlist2);
                    if (qimsgs.Count == 4)
                    {
                        res.UpdateTestResult(TestResult.FAIL);
                        res.UpdateTestDesc("BUST could not able to detach");
                        testobj.AddTest(res);
                    }
                    else
                    {
                        // None of the three layouts matched, so the ping row carries a generic
                        // sequence failure and no other rows are added.
                        res.UpdateTestResult(TestResult.FAIL);
                        res.UpdateTestDesc("Failed to validate the sequence ");
                        testobj.AddTest(res);
                    }
                    return (ret);
                }
            }
        }

        /// <summary>
        /// Grades sub-test 17b, in which power removal is timed from the first Control Error header
        /// rather than from Configuration. It first tries a 7-message layout with two Control
        /// Errors and then a 6-message layout with one. In both, index 4 is the first Control Error
        /// and the last element is Detach. Signal Strength is read from the ping phase instead of
        /// from the sequence list. Rows run from ping timing to the detach row, res7. If neither
        /// layout matches, or no Power Transfer phase is found in the 6-message case, only a Null
        /// ping row is added.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool ret = false;

            QITestResult res = new QITestResult("TD 5_3_5_2_#17(b)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult res1 = new QITestResult("TD 5_3_5_2_#17(b)(1.b): 11 bit Preamble checking", 2);
            QITestResult res2 = new QITestResult("TD 5_3_5_2_#17(b)(1.c): Signal strength packet as first packet", 3);
            QITestResult res3 = new QITestResult("TD 5_3_5_2_#17(b)(1.d) : Verify identification packet", 4);
            QITestResult res4 = new QITestResult("TD 5_3_5_2_#17(b)(1.e) : Verify configuration packet", 5);
            QITestResult res5 = new QITestResult("TD 5_3_5_2_#17(b)(1.g) : Verify Time Tstart", 6);

            QITestResult res6 = new QITestResult("TD 5_3_5_2_#17(b)(1.h) : Verify first control error packet", 7);
            QITestResult res7 = new QITestResult("TD 5_3_5_2_#17(b)(1.i) : Verify BSUT removes power signal within limits, after the Control error packet  ", 8);

            QIMsg msg22 = null;
            QIMsg msg23 = null;
            QIMsg msg24 = null;

            // Positions in the returned list: [2] Identification, [3] Configuration, [4] first
            // Control Error, [5] second Control Error, [6] Detach.
            List<MsgType> mlist2 = new List<MsgType>() { MsgType._content_of_ping_phase, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.ControlError, MsgType.ControlError, MsgType.Detach };
            List<QIMsg> qimsgs = m_ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, mlist2);

            if (qimsgs.Count == 7)
            {
                // If no Power Transfer phase is found in the 7-message layout, no rows are added.
                // The 6-message branch instead reports a Null ping row in that case.
                QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0);

                if (phase != null)
                {
                    #region  Checking the Previous phase and validation of Ping time
                    phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                    // The Signal Strength packet is looked up inside the ping phase, so res2 can
                    // be Null even when the sequence matched.
                    msg22 = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.SignalStrength, 1);

                    m_ObjComm.objhelper.ValidatepingPhase(res, phase, 40.0, 0.25);
                    testobj.AddTest(res);
                    #region preamble checking before  Signal strength message
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0);
                    m_ObjComm.objhelper.ValidatePreamble(res1, phase, 11);
                    testobj.AddTest(res1);
                    #endregion
                    if (msg22 != null)
                        res2.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        res2.UpdateTestResult(TestResult.Null);
                        res2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                    }
                    testobj.AddTest(res2);

                    List<MsgType> add = new List<MsgType> { MsgType.Identification, MsgType.Configuration };
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(res5, phase, add, 15.0, false))
                    {
                        msg23 = qimsgs[2];
                        msg24 = qimsgs[3];
                        m_ObjComm.objhelper.VerifyIdentificationPacket(res3, msg23, 0, -1, -1);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(res4, msg24, 0, 0, -1, -1, -1, -1, -1, -1);
                        testobj.AddTest(res3);
                        testobj.AddTest(res4);
                    }
                    testobj.AddTest(res5);
                    #endregion

                    #region  controle error message
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, phase.index, 0);
                    // Index 4 is the first Control Error in both layouts, and it serves as the end
                    // point of res6 and the start point of the detach timing.
                    QIMsg msg26 = qimsgs[4];
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Detach, phase.index, 0);
                    // Checks the spacing from Configuration to the first Control Error with the
                    // 0.015 and 0.00025 arguments, and records the result in res6. The two phase
                    // lookups just before it only move the cursor; their results are not read
                    // later in this branch.
                    m_ObjComm.objhelper.validateTimingbetweenMsgs(res6, msg24, msg26, 0.015, false, 0.00025, false);
                    testobj.AddTest(res6);
                    #endregion

                    #region  ConfigurationMsg & detach time checking
                    // Detach is the last element of the 7-message list. The list came from a
                    // successful Count check, so this element is read by position.
                    QIMsg msg27 = qimsgs[6];
                    if (msg27 != null)
                    {
                        if (qimsgs != null)
                        {
                            QIMsg imsg1 = qimsgs[6];
                            QIMsg imsg2 = qimsgs[4];
                            // The gap runs from the first Control Error header to the Detach
                            // start, using the same 0.7 to 1.828 window as 17a. For example, a
                            // header at 5.000 and a Detach at 5.600 give 0.600, which is below
                            // 0.7, so the row is a FAIL with "less time". The description also
                            // appends the Control Error start time.
                            double timediff = imsg1.dStartTime - imsg2.dStartheaderTime;
                            if (timediff < 0.7 || timediff > 1.828)
                            {
                                res7.UpdateTestResult(TestResult.FAIL);
                                if (timediff > 1.828)
                                    res7.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms] , measured at " + imsg2.dStartTime.FormatTime(Units.MS));
                                else if (timediff < 0.7)
                                    res7.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms], measured at " + imsg2.dStartTime.FormatTime(Units.MS));
                            }
                            else
                            {
                                res7.UpdateTestResult(TestResult.PASS);
                                res7.UpdateTestDesc("Measured time BSUT to remove power signal is: " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms], measured at " + imsg2.dStartTime.FormatTime(Units.MS));
                            }
                            testobj.AddTest(res7);
                        }
                    }
                    else
                    {
                        res7.UpdateTestResult(TestResult.FAIL);
                        res7.UpdateTestDesc("BSUT could not able to detach");
                        testobj.AddTest(res7);
                    }
                    #endregion
                }
                return (ret);
            }
            else
            {
                // Second layout: a single Control Error followed by Detach, with Detach at index
                // 5.
                mlist2 = new List<MsgType>() { MsgType._content_of_ping_phase, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.ControlError, MsgType.Detach };
                qimsgs = m_ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, mlist2);
                // The null-conditional means a null result compares unequal to 6 and falls to the
                // Null ping row below, just as a wrong count does.
                if (qimsgs?.Count == 6)
                {

                    mlist2 = new List<MsgType>() { MsgType._content_of_ping_phase, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.ControlError, MsgType.Detach };
                    qimsgs = m_ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, mlist2);

                    // The rest of this branch mirrors the 7-message path. The only difference is
                    // that Detach is read from index 5 instead of 6.
                    QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0);

                    if (phase != null)
                    {
                        #region  Checking the Previous phase and validation of Ping time
                        phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                        msg22 = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.SignalStrength, 1);

                        m_ObjComm.objhelper.ValidatepingPhase(res, phase, 40.0, 0.25);
                        testobj.AddTest(res);
                        #region preamble checking before  Signal strength message
                        phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0);
                        m_ObjComm.objhelper.ValidatePreamble(res1, phase, 11);
                        testobj.AddTest(res1);
                        #endregion
                        if (msg22 != null)
                            res2.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            res2.UpdateTestResult(TestResult.Null);
                            res2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                        }
                        testobj.AddTest(res2);

                        List<MsgType> add = new List<MsgType> { MsgType.Identification, MsgType.Configuration };
                        if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(res5, phase, add, 15.0, false))
                        {
                            msg23 = qimsgs[2];
                            msg24 = qimsgs[3];
                            m_ObjComm.objhelper.VerifyIdentificationPacket(res3, msg23, 0, -1, -1);
                            m_ObjComm.objhelper.VerifyConfigurationPacket(res4, msg24, 0, 0, -1, -1, -1, -1, -1, -1);
                            testobj.AddTest(res3);
                            testobj.AddTest(res4);
                        }
                        testobj.AddTest(res5);
                        #endregion

                        #region  controle error message
                        phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, phase.index, 0);
                        QIMsg msg26 = qimsgs[4];
                        phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Detach, phase.index, 0);
                        m_ObjComm.objhelper.validateTimingbetweenMsgs(res6, msg24, msg26, 0.015, false, 0.00025, false);
                        testobj.AddTest(res6);
                        #endregion

                        #region  ConfigurationMsg & detach time checking
                        // Index 5 is Detach in the 6-message layout. The timing is still measured
                        // from the first Control Error at index 4.
                        QIMsg msg27 = qimsgs[5];
                        if (msg27 != null)
                        {
                            if (qimsgs != null)
                            {
                                QIMsg imsg1 = qimsgs[5];
                                QIMsg imsg2 = qimsgs[4];
                                double timediff = imsg1.dStartTime - imsg2.dStartheaderTime;
                                if (timediff < 0.7 || timediff > 1.828)
                                {
                                    res7.UpdateTestResult(TestResult.FAIL);
                                    if (timediff > 1.828)
                                        res7.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms] , measured at " + imsg2.dStartTime.FormatTime(Units.MS));
                                    else if (timediff < 0.7)
                                        res7.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms], measured at " + imsg2.dStartTime.FormatTime(Units.MS));
                                }
                                else
                                {
                                    res7.UpdateTestResult(TestResult.PASS);
                                    res7.UpdateTestDesc("Measured time BSUT to remove power signal is: " + timediff.FormatTime(Units.MS) + ", Limit: [700ms ~ 1828ms], measured at " + imsg2.dStartTime.FormatTime(Units.MS));
                                }
                                testobj.AddTest(res7);
                            }
                        }
                        else
                        {
                            res7.UpdateTestResult(TestResult.FAIL);
                            res7.UpdateTestDesc("BSUT could not able to detach");
                            testobj.AddTest(res7);
                        }
                        #endregion
                    }
                    else
                    {
                        // The 6-message layout matched, but no Power Transfer phase was found, so
                        // only the ping row is added, marked Null as a setup problem.
                        res.UpdateTestResult(TestResult.Null);
                        res.UpdateTestDesc("Tester could not enter into power transfer phase , Verify and re-run the setup");
                        testobj.AddTest(res);
                    }

                }
                else
                {
                    // Neither the 7- nor the 6-message layout matched. The result is the same Null
                    // ping row as when the phase is missing.
                    res.UpdateTestResult(TestResult.Null);
                    res.UpdateTestDesc("Tester could not enter into power transfer phase , Verify and re-run the setup");
                    testobj.AddTest(res);
                }
                return (ret);
            }
        }

        /// <summary>
        /// Grades sub-test 18, in which the BSUT should keep power on for 8 to 24.028 s after the
        /// Configuration header. Unlike the other validators, it does not match a message sequence.
        /// Every packet is found by walking the phases: ping, ID/Config, Power Transfer, then
        /// Detach. Rows are added in the order ping, Signal Strength, preamble, then ID, Config and
        /// Tstart, and finally the power-time row. A missing Power Transfer phase yields only a
        /// Null ping row.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool ret = false;

            QITestResult res = new QITestResult("TD 5_3_5_2_#18(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult res1 = new QITestResult("TD 5_3_5_2_#18(1.b): 11 bit Preamble checking", 2);
            QITestResult res2 = new QITestResult("TD 5_3_5_2_#18(1.c): Signal strength packet as first packet", 3);
            QITestResult res3 = new QITestResult("TD 5_3_5_2_#18(1.d) : Verify identification packet", 4);
            QITestResult res4 = new QITestResult("TD 5_3_5_2_#18(1.e) : Verify configuration packet", 5);
            QITestResult res5 = new QITestResult("TD 5_3_5_2_#18(1.g) : Verify Time Tstart", 6);
            QITestResult res6 = new QITestResult("TD  5_3_5_2_#18(1.i) : Verifying recieved power packet exactly 24 seconds after Configuration packet", 8);

            QIMsg msg22 = null;
            QIMsg msg23 = null;
            QIMsg msg24 = null;

            // The first Power Transfer phase anchors the search. Its preceding ping phase and the
            // phases after that are all located relative to it.
            QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0);

            if (phase != null)
            {
                #region  Checking the Previous phase and validation of Ping time
                phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                // Signal Strength comes from the ping phase. Its row is added before the preamble
                // row here, unlike in the other validators.
                msg22 = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.SignalStrength, 1);

                m_ObjComm.objhelper.ValidatepingPhase(res, phase, 40.0, 0.25);
                testobj.AddTest(res);
                if (msg22 != null)
                    res2.UpdateTestResult(TestResult.PASS);
                else
                {
                    res2.UpdateTestResult(TestResult.Null);
                    res2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                testobj.AddTest(res2);
                #region preamble checking before  Signal strength message
                phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0);
                m_ObjComm.objhelper.ValidatePreamble(res1, phase, 11);
                testobj.AddTest(res1);
                #endregion

                List<MsgType> add = new List<MsgType> { MsgType.Identification, MsgType.Configuration };
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(res5, phase, add, 15.0, false))
                {
                    // The Identification and Configuration packets are taken from the ID/Config
                    // phase itself, so msg24 is set only when the phase check passes.
                    msg23 = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.Identification, 1);
                    msg24 = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.Configuration, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(res3, msg23, 0, -1, -1);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(res4, msg24, 0, 0, -1, -1, -1, -1, -1, -1);
                    testobj.AddTest(res3);
                    testobj.AddTest(res4);
                }
                testobj.AddTest(res5);
                #endregion

                #region power time ( 8 sec to 24 sec)
                // Steps forward to the Power Transfer phase and then to the Detach after it. The
                // Detach packet is read from that later phase.
                phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, phase.index, 0);
                phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Detach, phase.index, 0);
                QIMsg imsg1 = m_ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.Detach, 1);
                // A missing Configuration packet makes this row Null, a setup problem. A missing
                // Detach packet makes it FAIL, a BSUT problem.
                if (msg24 != null)
                {
                    if (imsg1 != null)
                    {
                        // The gap runs from the Configuration header to the Detach start. For
                        // example, a header at 2.000 and a Detach at 27.500 give 25.500, which is
                        // above 24.028, so the row is a FAIL with "more time". A Detach at 20.000
                        // gives 18.000, which passes.
                        double timediff = imsg1.dStartTime - msg24.dStartheaderTime;
                        if (timediff < 8.0 || timediff > 24.028)
                        {
                            res6.UpdateTestResult(TestResult.FAIL);
                            if (timediff > 24.028)
                                res6.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [8Sec ~ 24.028Sec]");
                            else if (timediff < 8.0)
                                res6.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + timediff.FormatTime(Units.MS) + ", Limit: [8Sec ~ 24.028Sec]");
                        }
                        else
                        {
                            res6.UpdateTestResult(TestResult.PASS);
                            res6.UpdateTestDesc("Measured time BSUT to remove power signal is: " + timediff.FormatTime(Units.MS) + ", Limit: [8Sec ~ 24.028Sec]");
                        }
                    }
                    else
                    {
                        res6.UpdateTestResult(TestResult.FAIL);
                        res6.UpdateTestDesc("BSUT could not able to detach.");
                    }
                }
                else
                {
                    res6.UpdateTestResult(TestResult.Null);
                    res6.UpdateTestDesc("Tester unable to send Configuration message, Verify setup and re-run.");
                }
                testobj.AddTest(res6);

                #endregion
            }
            else
            {
                // No Power Transfer phase was found, so none of the ping, packet or timing checks
                // can be located, and only the ping row is reported.
                res.UpdateTestResult(TestResult.Null);
                res.UpdateTestDesc("Tester could not enter into power transfer phase , Verify and re-run the setup");
                testobj.AddTest(res);
            }

            return (ret);
        }

        #region status messages
        /// <summary>
        /// Builds the status message that waitforvalidMsgs watches for in automatic mode during
        /// 17a. It holds one element keyed to Configuration, with text for received and
        /// not-yet-received states, wrapped with the argument 2.
        /// </summary>
        public StatusMessage AddStatusMsgs17a()
        {
            List<StatusMessageElement> lstStatusMsgobj = new List<StatusMessageElement>();
            StatusMessageElement sobj5 = new StatusMessageElement(MsgType.Configuration, false, 1);
            sobj5.strReceivedExpData = "Tester sent Configuration message, " + "Monitor power signal for 1800mS.";
            sobj5.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
            lstStatusMsgobj.Add(sobj5);
            return new StatusMessage(lstStatusMsgobj, 2);
        }

        /// <summary>
        /// Same shape as for 17a, but keyed to Control Error, matching 17b's timing from the first
        /// Control Error packet.
        /// </summary>
        public StatusMessage AddStatusMsgs17b()
        {
            List<StatusMessageElement> lstStatusMsgobj = new List<StatusMessageElement>();
            StatusMessageElement sobj5 = new StatusMessageElement(MsgType.ControlError, false, 1);
            sobj5.strReceivedExpData = "Tester sent First Control Error message, " + "Monitor power signal for 1800mS.";
            sobj5.strNotreceivedExpData = "Tester yet to send Control Error message, please adjust the coil !";
            lstStatusMsgobj.Add(sobj5);
            return new StatusMessage(lstStatusMsgobj, 2);
        }

        /// <summary>
        /// Keyed to Control Error, like 17b. Its text speaks of entering Power Transfer and the
        /// 24000mS watch that sub-test 18 grades against.
        /// </summary>
        public StatusMessage AddStatusMsgs18()
        {
            List<StatusMessageElement> lstStatusMsgobj = new List<StatusMessageElement>();
            StatusMessageElement sobj5 = new StatusMessageElement(MsgType.ControlError, false, 1);
            sobj5.strReceivedExpData = "Tester entered Power Transfer phase, " + "Monitor power signal for 24000mS.";
            sobj5.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            lstStatusMsgobj.Add(sobj5);
            return new StatusMessage(lstStatusMsgobj, 2);
        }
        #endregion
    }
}
