/*
 * Runs the five subtests of tester test case 13 and grades the packets each one captures.
 * ExecuteTestcase starts the service once, then handles every selected entry of TestList 0 to 4 on
 * the primary coil. For each it starts subtest 1 to 5 and polls for completion. It then waits
 * either for an operator dialog in manual mode or, in automated mode, for a status message from
 * AddStatusMsgs13 to AddStatusMsgs14. Finally it appends a QIvalidationhelper tagged Test_13,
 * Test_13a, Test_13b, Test_13c or Test_14. In manual mode the matching ValidateSubtest method runs
 * at once with the operator's typed time. In automated mode ValidateTest later pairs each helper
 * with its method by tag. Each ValidateSubtest method walks the captured phases from ping through
 * identification to renegotiation or power transfer, adding numbered items under the subtest's
 * entry.
 */
using System;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System.Collections.Generic;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// The caller must assign testCase before ExecuteTestcase, since testObj starts null and its
    /// TestId is read first. TestList must then hold at least five entries for any subtest to run.
    /// </summary>
    public class TD_5_3_3_4_Identification_and_configuration_Packet_content : iTestCase
    {
        #region local Variable region
        /// <summary>
        /// Shared tester link used for every start, completion poll, message wait and packet
        /// lookup. The ObjComm property returns and replaces this same field.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Accumulates one helper per executed subtest and is never cleared. Running
        /// ExecuteTestcase twice on the same object leaves both runs' helpers in place, and
        /// ValidateTest grades each of them into the same entries.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        List<PsTestSelection> sourcecaps = new List<PsTestSelection>();
        #endregion


        #region Public Properties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Replacing this list through the setter redirects where ExecuteTestcase appends helpers
        /// and what ValidateTest reads.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion


        /// <summary>
        /// Gets the shared tester communication object and starts with an empty helper list; each
        /// executed subtest appends one helper to it.
        /// </summary>
        public TD_5_3_3_4_Identification_and_configuration_Packet_content()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Runs each selected subtest in order, index 0 to 4, then stops the service; the return
        /// value is false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retStatus = false;

            // The service is started once for the whole test case and stopped once after the last
            // subtest.
            ObjComm.Start_Service(testObj.TestId, null, false, 95);

            // Subtests use indices 0 to 4, so fewer than five entries skips all of them and only
            // the service start and stop happen.
            if (testCase.TestResultObject.TestList.Count > 4)
            {
                // Subtest 1 (Test_13). The operator's measured Toutofrange goes into
                // ToutofrangeTime. In automated mode the value is not used, because ValidateTest
                // calls ValidateSubtest1 without it and the time is measured from the capture.
                if (testCase.TestResultObject.TestList[0].m_IsSelected){
                    string msgToConsumer_Manual = "Monitor Picoscope application and measure Toutofrange to 50% stable value of BSUT .,"
                                + System.Environment.NewLine + "Update Measured values.";
                    string expvalu = "Updated Measured Toutofrange Time";
                    // Starts at 0. If the text box holds no number, TryParse also leaves 0, which
                    // lies below 0.149 s and so makes item 8 Incomplete.
                    double ToutofrangeTime = 0;

                    // The second argument selects the subtest, 1 to 5, on test case 13; the coil
                    // type must match the one recorded in the helper below.
                    ObjComm.StartTestCase(13, 1, CoilType.NormalPrim, false, true);
                    // Issues the start command for the subtest chosen above. Its return value is
                    // not kept; only the later completion poll gates the wait and skip steps.
                    ObjComm.Pol_UserInteractions(TestAction.startTest, CoilType.NormalPrim, true);
                    // A 500 ms pause separates the start command from the wait for completion.
                    ObjComm.WaitFor(500);
                    var val = ObjComm.Pol_UserInteractions(TestAction.WaitforPolcompletion, CoilType.NormalPrim, true);

                    // Message waiting and the skip check happen only when the tester reports
                    // completion; the helper is still added either way, so validation always has
                    // an entry for this subtest.
                    if (val == true)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msgToConsumer_Manual, testObj.TestCaseEnum.ToString(),
                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                                                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                    System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, Istextboxrequired: true);
                            // The value is compared directly with limits in seconds, so the
                            // operator must type seconds: 0.2 passes the [0.149, 0.239) window,
                            // while 200 gives Incomplete. Parsing follows the current culture's
                            // number format.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out ToutofrangeTime);
                        }
                        else
                        {
                            // Automated mode waits, up to the three-minute delay, for the status
                            // message that signals the expected packet was seen.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs13());
                        }
                        // Skip is only recorded here; ValidateTest later turns it into Fail in
                        // automated mode.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            // Marks only entry 0, leaving the other four subtests' entries as they
                            // are.
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // Captures the messages collected so far for this subtest; it must happen
                    // after the wait so the capture is complete.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_13, CoilType.NormalPrim));

                    // Manual validation runs whether or not the completion poll succeeded. A
                    // failed poll therefore still produces items, built from whatever
                    // Getupdatedmsgs returned.
                    if (ModuleHelper.IsManualMode)
                    {
                        // Find returns null when no entry is tagged Test_13, so TestList must
                        // contain one for the manual grading to have a target.
                        var temptest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_13);
                        // The helper just added is the last element, since each subtest appends
                        // exactly one before validating.
                        ValidateSubtest1(temptest, qIvalidationhelpers[qIvalidationhelpers.Count - 1], ToutofrangeTime);
                    }

                }
                // Subtest 2 (Test_13a) repeats the subtest 1 flow. It uses StartTestCase subtest
                // 2, the 0 ms hold-off status message and ValidateSubtest2, with the same [0.149,
                // 0.239) window.
                if (testCase.TestResultObject.TestList[1].m_IsSelected){
                    string msgToConsumer_Manual = "Monitor Picoscope application and measure Toutofrange to 50% stable value of BSUT .,"
                                + System.Environment.NewLine + "Update Measured values.";
                    string expvalu = "Updated Measured Toutofrange Time";
                    double ToutofrangeTime = 0;

                    // Pause before starting the next subtest so it does not overlap the previous
                    // run.
                    ObjComm.WaitFor(500);
                    // StartTestCase numbers subtests from 1 while TestList indices start at 0, so
                    // entry 1 drives subtest 2 here.
                    ObjComm.StartTestCase(13, 2, CoilType.NormalPrim, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.startTest, CoilType.NormalPrim, true);
                    ObjComm.WaitFor(500);
                    var val = ObjComm.Pol_UserInteractions(TestAction.WaitforPolcompletion, CoilType.NormalPrim, true);

                    if (val == true)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msgToConsumer_Manual, testObj.TestCaseEnum.ToString(),
                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                                                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                    System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, Istextboxrequired: true);
                            // Same parsing rule as subtest 1: seconds are expected, and unparsable
                            // input leaves 0.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out ToutofrangeTime);
                        }
                        else
                        {
                            // Waits for the 0 ms hold-off status message specific to subtest 2.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs13a());
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            // Only entry 1 is marked. A skip here affects neither subtest 1 nor
                            // the subtests that follow.
                            testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // Tagged Test_13a, so ValidateTest routes it to ValidateSubtest2 whatever its
                    // position in the list.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_13a, CoilType.NormalPrim));

                    if (ModuleHelper.IsManualMode)
                    {
                        var temptest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_13a);
                        // Validates against the helper appended just above for Test_13a.
                        ValidateSubtest2(temptest, qIvalidationhelpers[qIvalidationhelpers.Count - 1], ToutofrangeTime);
                    }

                }
                // Subtest 3 (Test_13b). The operator's Tcountlow reading goes into ToutofrangeTime
                // and is passed to ValidateSubtest3, whose window is [0.201, 0.239) s.
                if (testCase.TestResultObject.TestList[2].m_IsSelected){
                    string msgToConsumer_Manual = "Monitor Picoscope application and measure Tcountlow to 50% stable value of BSUT .,"
                                + System.Environment.NewLine + "Update Measured values.";
                    string expvalu = "Updated Measured Tcountlow Time";
                    double ToutofrangeTime = 0;

                    // The 500 ms pause runs even when subtest 3 is the first one selected, so
                    // every subtest after the first starts the same way.
                    ObjComm.WaitFor(500);
                    ObjComm.StartTestCase(13, 3, CoilType.NormalPrim, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.startTest, CoilType.NormalPrim, true);
                    ObjComm.WaitFor(500);
                    var val = ObjComm.Pol_UserInteractions(TestAction.WaitforPolcompletion, CoilType.NormalPrim, true);

                    if (val == true)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msgToConsumer_Manual, testObj.TestCaseEnum.ToString(),
                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                                                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                    System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, Istextboxrequired: true);
                            // An entry of 0.22 passes subtest 3's window. An entry of 0.2, which
                            // passes for subtests 1 and 2, gives Incomplete here.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out ToutofrangeTime);
                        }
                        else
                        {
                            // Waits for the count field 0 configuration status message specific to
                            // subtest 3.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs13b());
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // Tagged Test_13b, so ValidateTest sends it to ValidateSubtest3.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_13b, CoilType.NormalPrim));

                    if (ModuleHelper.IsManualMode)
                    {
                        var temptest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_13b);
                        ValidateSubtest3(temptest, qIvalidationhelpers[qIvalidationhelpers.Count - 1], ToutofrangeTime);
                    }
                }
                // Subtest 4 (Test_13c) follows subtest 3 except for subtest number 4, the count
                // field 2 status message and ValidateSubtest4.
                if (testCase.TestResultObject.TestList[3].m_IsSelected)
                {
                    string msgToConsumer_Manual = "Monitor Picoscope application and measure Tcountlow to 50% stable value of BSUT .,"
                                + System.Environment.NewLine + "Update Measured values.";
                    string expvalu = "Updated Measured Tcountlow Time";
                    double ToutofrangeTime = 0;

                    ObjComm.WaitFor(500);
                    ObjComm.StartTestCase(13, 4, CoilType.NormalPrim, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.startTest, CoilType.NormalPrim, true);
                    ObjComm.WaitFor(500);
                    var val = ObjComm.Pol_UserInteractions(TestAction.WaitforPolcompletion, CoilType.NormalPrim, true);

                    if (val == true)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msgToConsumer_Manual, testObj.TestCaseEnum.ToString(),
                                                    System.Windows.Forms.MessageBoxButtons.OK,
                                                    System.Windows.Forms.MessageBoxIcon.Asterisk,
                                                    System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                    System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, Istextboxrequired: true);
                            // Same seconds-only parsing as subtest 3, judged against the same
                            // [0.201, 0.239) window.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out ToutofrangeTime);
                        }
                        else
                        {
                            // Waits for the count field 2 configuration status message specific to
                            // subtest 4.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs13c());
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[3].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[3].UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // Tagged Test_13c, so ValidateTest sends it to ValidateSubtest4.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_13c, CoilType.NormalPrim));

                    if (ModuleHelper.IsManualMode)
                    {
                        var temptest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_13c);
                        ValidateSubtest4(temptest, qIvalidationhelpers[qIvalidationhelpers.Count - 1], ToutofrangeTime);
                    }
                    
                }
                // Subtest 5 (Test_14) has no measured time. The operator only confirms power
                // transfer, so the dialog has no text box and nothing is parsed.
                if (testCase.TestResultObject.TestList[4].m_IsSelected){
                    string msgToConsumer_Manual = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase with Control Error Packets  ,"
                                + System.Environment.NewLine + "Update FAIL Either if not entered into Power Transfer Phase else PASS";
                    string expvalu = "FAIL if BSUT not entered into Power Transfer Phase with Atlest 3 Control Error Packets having value 0's else Pass";

                    ObjComm.WaitFor(500);
                    ObjComm.StartTestCase(13, 5, CoilType.NormalPrim, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.startTest, CoilType.NormalPrim, true);
                    ObjComm.WaitFor(500);
                    var val = ObjComm.Pol_UserInteractions(TestAction.WaitforPolcompletion, CoilType.NormalPrim, true);

                    if (val == true)
                    {
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msgToConsumer_Manual, testObj.TestCaseEnum.ToString(),
                                                       System.Windows.Forms.MessageBoxButtons.OK,
                                                       System.Windows.Forms.MessageBoxIcon.Asterisk,
                                                       System.Windows.Forms.MessageBoxDefaultButton.Button1,
                                                       System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true);
                            // In manual mode this entry is added after the operator closes the
                            // message box, before ValidateSubtest5 runs.
                            QITestResult temp = new QITestResult("5.3.3.1_#14(3) : Verify Power Transfer phase", 1);
                            temp.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                            // In manual runs entry 4 therefore holds this confirmation item ahead
                            // of the seven that ValidateSubtest5 adds when it finds the power
                            // transfer phase.
                            testCase.TestResultObject.TestList[4].AddTest(temp);
                        }
                        else
                        {
                            // Subtest 5 waits for a Control_Error packet, which signals the power
                            // transfer phase.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs14());
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[4].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[4].UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }
                    // Tagged Test_14, so ValidateTest routes it to ValidateSubtest5.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_14, CoilType.NormalPrim));

                    if (ModuleHelper.IsManualMode)
                    {
                        var temptest = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_14);
                        // Subtest 5 takes no measured time; its pass depends only on the captured
                        // phases.
                        ValidateSubtest5(temptest, qIvalidationhelpers[qIvalidationhelpers.Count - 1]);
                    }

                }
            }
            // Reached whether or not any subtest was selected.
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return retStatus;
        }

        /// <summary>
        /// Returns false on every path, and grades are written into the subtest entries. In manual
        /// mode nothing here runs, so calling it after a manual run does not grade the subtests a
        /// second time.
        /// </summary>
        public bool ValidateTest()
        {
            bool retStatus = false;

            // Validation here runs only in automated mode; in manual mode each subtest is
            // validated inside ExecuteTestcase right after its run, so this method leaves results
            // untouched.
            if (!ModuleHelper.IsManualMode)
            {
                // Each selected subtest adds exactly one helper, so an empty list means no subtest
                // captured anything and the whole test case is failed with a setup hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Helpers are matched to result entries by subtest enum, not by position, so
                    // the order in which subtests ran does not matter here.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        // Each tag is tested by its own if rather than else-if. A helper carries
                        // one tag, so at most one branch runs per helper.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_13)
                        {
                            // Find returns null if no entry is tagged Test_13, and the result's
                            // TestResult is read next, so the entry must exist.
                            var temptest = testCase.TestResultObject.TestList.Find(x =>
                                x.m_SubtestEnum == ComplianceSubtestEnum.Test_13);
                            // A subtest still marked Skip after an automated run is turned into
                            // Fail rather than validated, so a skipped subtest can never report a
                            // pass.
                            if (temptest.TestResult == TestResult.SKIPPED)
                                temptest.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest1(temptest, qIvalidationhelpers[i]);
                        }
                        // Same pattern for Test_13a: a SKIPPED entry becomes FAIL and its items
                        // are never built.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_13a)
                        {
                            var temptest = testCase.TestResultObject.TestList.Find(x =>
                                x.m_SubtestEnum == ComplianceSubtestEnum.Test_13a);
                            if (temptest.TestResult == TestResult.SKIPPED)
                                temptest.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest2(temptest, qIvalidationhelpers[i]);
                        }
                        // Test_13b goes to ValidateSubtest3 with no measured time, so that method
                        // takes the time from the capture.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_13b)
                        {
                            var temptest = testCase.TestResultObject.TestList.Find(x =>
                                x.m_SubtestEnum == ComplianceSubtestEnum.Test_13b);
                            if (temptest.TestResult == TestResult.SKIPPED)
                                temptest.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest3(temptest, qIvalidationhelpers[i]);
                        }
                        // Test_13c goes to ValidateSubtest4 in the same way.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_13c)
                        {
                            var temptest = testCase.TestResultObject.TestList.Find(x =>
                                x.m_SubtestEnum == ComplianceSubtestEnum.Test_13c);
                            if (temptest.TestResult == TestResult.SKIPPED)
                                temptest.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest4(temptest, qIvalidationhelpers[i]);
                        }
                        // Test_14 goes to ValidateSubtest5, which has no time argument in either
                        // mode.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_14)
                        {
                            var temptest = testCase.TestResultObject.TestList.Find(x =>
                                x.m_SubtestEnum == ComplianceSubtestEnum.Test_14);
                            if (temptest.TestResult == TestResult.SKIPPED)
                                temptest.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest5(temptest, qIvalidationhelpers[i]);
                        }
                    }
                }
                else
                {
                    // Fails the whole test case rather than one subtest, because with no helpers
                    // there is no tag to pick an entry by.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Validates subtest 1: ping timing, preamble, first packet, identification, hold-off 210,
        /// configuration, T_start and the Toutofrange window. Toutofrange is in seconds and used
        /// only in manual mode.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData, double Toutofrange = -1)
        {
            bool retStatus = false;

            // Items are numbered 1 to 8 in letter order a to g, then 3. The number is the second
            // constructor argument, and it follows the letters even though item c is decided
            // before item b.
            QITestResult TP_5_3_3_4_1_a_01 = new QITestResult("5.3.3.4_#13(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult TP_5_3_3_4_1_b_02 = new QITestResult("5.3.3.4_#13(1.b) : 11 bit Preamble checking", 2);
            QITestResult TP_5_3_3_4_1_c_03 = new QITestResult("5.3.3.4_#13(1.c) : Signal strength packet as first packet", 3);
            QITestResult TP_5_3_3_4_1_d_04 = new QITestResult("5.3.3.4_#13(1.d) : Verifying Identification Packet", 4);
            QITestResult TP_5_3_3_4_1_e_05 = new QITestResult("5.3.3.4_#13(1.e) : Verifying PowerControl Holdoff time Packet", 5);
            QITestResult TP_5_3_3_4_1_f_06 = new QITestResult("5.3.3.4_#13(1.f) : Verifying Configuration Packet", 6);
            QITestResult TP_5_3_3_4_1_g_07 = new QITestResult("5.3.3.4_#13(1.g) : Verify Time Tstart", 7);
            QITestResult TP_5_3_3_4_3_08 = new QITestResult("5.3.3.4_#13(3) : Verify time T_Packettiming", 8);

            // SignalStr and cfgmsg bound the T_start check. cfgmsg is filled from the
            // Power_Transmitter_ID packet, not the Configuration packet.
            QIMsg SignalStr = null;
            QIMsg cfgmsg = null;
            // lastmsg holds the ping phase's Start_Qi_Modulation packet, which starts the
            // automated Toutofrange measure.
            QIMsg lastmsg = null;

            //Ping
            //** STEP_1: Identfication and confgiuration 
            //1(a) Initialtte message from the TPR at 40mESC after TPR's initiation of Digital Ping. dont send any more messages in this Qi phase
            var ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0,3);
            // Each check is added to the subtest's result tree in item order a to g, then the
            // timing item.
            if (ExpPhase_1 != null)
            {
                // The ping phase before the identification phase supplies both the 40 ms
                // initiation check and the packets used later; ExpPhase_1 is reused, so its index
                // moves with each lookup.
                ExpPhase_1 = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl,Phase_Type.Ping_Phase,ExpPhase_1.index);
                // The helper writes its outcome into item a. The 40 matches the 40 ms named in
                // that item's text.
                ObjComm.objhelper.ValidatepingPhase(TP_5_3_3_4_1_a_01,ExpPhase_1,40);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                lastmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1,MsgType.Start_Qi_Modulation,1);
                SignalStr = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1,MsgType.SignalStrength,1);
                if (SignalStr != null)
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_c_03.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                //(b)Checking for 11 bit preamble b. Check for 11 ± 0 bit preamble.
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExpPhase_1.index, 0);
                // 11 is the expected preamble length in bits, with no tolerance.
                ObjComm.objhelper.ValidatePreamble(TP_5_3_3_4_1_b_02, ExpPhase_1, 11);
                testobj.AddTest(TP_5_3_3_4_1_b_02);
                // Items are added b then c, so the report follows the item letters even though c
                // was decided first.
                testobj.AddTest(TP_5_3_3_4_1_c_03);
                //(.d) Verify Identification packet
                
                cfgmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1);
                var configmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Configuration, 1);
                ObjComm.objhelper.VerifyIdentificationPacket(TP_5_3_3_4_1_d_04, cfgmsg);
                //(.e)(60, 212 and 210) POWER_CONTROL_HOLD-OFF
                ObjComm.objhelper.VerifyPowerControlHoldOffPacket(TP_5_3_3_4_1_e_05, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.PowerControlHoldOff, 1), 210);
                //(.f)
                var dummymsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Configuration, 1);
                // Subtest 1 expects 1 in the first configuration field; -1 in the other positions
                // leaves those fields unchecked.
                ObjComm.objhelper.VerifyConfigurationPacket(TP_5_3_3_4_1_f_06, dummymsg, 1, -1, -1, -1, -1, -1, -1, -1);
                testobj.AddTest(TP_5_3_3_4_1_d_04);
                testobj.AddTest(TP_5_3_3_4_1_e_05);
                testobj.AddTest(TP_5_3_3_4_1_f_06);
                //.g) Start Timing
                ObjComm.objhelper.validateTimingbetweenMsgs(TP_5_3_3_4_1_g_07, SignalStr, cfgmsg, 0.015);
                testobj.AddTest(TP_5_3_3_4_1_g_07);

                //move to next phase
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Renegotiation_Time, ExpPhase_1.index, 0);
                if (ExpPhase_1 != null)
                {
                    double Toffmsgtotal = 0;
                    var Toffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Stop_Qi_Modulation, 1);
                    if (ModuleHelper.IsManualMode) {
                        // In manual mode the operator-supplied value replaces the captured timing;
                        // the default of -1 lies outside the window and so yields Incomplete.
                        Toffmsgtotal = Toutofrange;
                    } else {
                        // In automated mode the time runs from the Start_Qi_Modulation packet of
                        // the ping phase to the Stop_Qi_Modulation packet of the renegotiation
                        // phase, and the Toutofrange argument is ignored.
                        Toffmsgtotal  =  ObjComm.objhelper.Get50perStabletime(lastmsg, Toffmsg, false, false);
                    }
                    

                    //Updated Application:
                    if (Toffmsgtotal >= 0.149 && Toffmsgtotal < 0.239)
                    {
                        // The window is [0.149, 0.239): 0.149 s and 0.2 s pass, while exactly
                        // 0.239 s does not. Any out-of-window value gives Incomplete rather than
                        // Fail.
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    }
                    TP_5_3_3_4_3_08.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(Toffmsgtotal, Units.Milli_Seconds) + "Limit [149ms ~ 239ms]", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }
                else
                {
                    // Without a renegotiation phase, item 8 is Incomplete and no time is reported.
                    TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    TP_5_3_3_4_3_08.UpdateTestDesc("BSUT could not terminate power.", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }
            }
            else
            {
                // If no identification phase is found with the last argument 3, the search is
                // retried with 2; this fallback path checks the same items except the
                // configuration packet.
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 2);
                if (ExpPhase_1 != null)
                {
                    ExpPhase_1 = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, ExpPhase_1.index);
                    ObjComm.objhelper.ValidatepingPhase(TP_5_3_3_4_1_a_01, ExpPhase_1, 40);
                    testobj.AddTest(TP_5_3_3_4_1_a_01);
                    lastmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Start_Qi_Modulation, 1);
                    SignalStr = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.SignalStrength, 1);
                    if (SignalStr != null)
                    {
                        TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.FAIL);
                        TP_5_3_3_4_1_c_03.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                    }
                    //(b)Checking for 11 bit preamble b. Check for 11 ± 0 bit preamble.
                    ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExpPhase_1.index, 0);
                    ObjComm.objhelper.ValidatePreamble(TP_5_3_3_4_1_b_02, ExpPhase_1, 11);
                    testobj.AddTest(TP_5_3_3_4_1_b_02);
                    testobj.AddTest(TP_5_3_3_4_1_c_03);
                    //(.d) Verify Identification packet

                    cfgmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1);
                    // No Configuration packet is fetched on this path, so item f is never added.
                    // The report holds seven items: a to e, g and 8.
                    ObjComm.objhelper.VerifyIdentificationPacket(TP_5_3_3_4_1_d_04, cfgmsg);
                    //(.e)(60, 212 and 210) POWER_CONTROL_HOLD-OFF
                    ObjComm.objhelper.VerifyPowerControlHoldOffPacket(TP_5_3_3_4_1_e_05, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.PowerControlHoldOff, 1), 210);
                    testobj.AddTest(TP_5_3_3_4_1_d_04);
                    testobj.AddTest(TP_5_3_3_4_1_e_05);
                    //.g) Start Timing
                    ObjComm.objhelper.validateTimingbetweenMsgs(TP_5_3_3_4_1_g_07, SignalStr, cfgmsg, 0.015);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                    //move to next phase
                    ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Renegotiation_Time, ExpPhase_1.index, 0);
                    if (ExpPhase_1 != null)
                    {
                        double Toffmsgtotal = 0;
                        var Toffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Stop_Qi_Modulation, 1);
                        if (ModuleHelper.IsManualMode)
                        {
                            // The operator's value replaces the capture here as on the main path,
                            // so the same window applies.
                            Toffmsgtotal = Toutofrange;
                        }
                        else
                        {
                            Toffmsgtotal = ObjComm.objhelper.Get50perStabletime(lastmsg, Toffmsg, false, false);
                        }
                        
                        //Updated Application:
                        if (Toffmsgtotal >= 0.149 && Toffmsgtotal < 0.239)
                        {
                            TP_5_3_3_4_3_08.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                        TP_5_3_3_4_3_08.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(Toffmsgtotal, Units.Milli_Seconds) + "Limit [149ms ~ 239ms]", -1);
                        testobj.AddTest(TP_5_3_3_4_3_08);
                    }
                    else
                    {
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                        TP_5_3_3_4_3_08.UpdateTestDesc("BSUT could not terminate power.", -1);
                        testobj.AddTest(TP_5_3_3_4_3_08);
                    }
                }
                else
                {
                    // No identification phase was found with either search, so only item a is
                    // recorded and the method returns early.
                    TP_5_3_3_4_1_a_01.UpdateTestResult(TestResult.INCOMPLETE);
                    TP_5_3_3_4_1_a_01.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run", -1);
                    testobj.AddTest(TP_5_3_3_4_1_a_01);
                    return retStatus;
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Validates subtest 2: like subtest 1 but with hold-off 0 and extra timing checks between
        /// identification, hold-off and configuration packets.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData, double Toutofrange = -1)
        {
            bool retStatus = false;

            // Labels carry #13(a), which tells these items apart from subtest 1's identical
            // checks. The numbering 1 to 8 is the same.
            QITestResult TP_5_3_3_4_1_a_01 = new QITestResult("5.3.3.4_#13(a)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult TP_5_3_3_4_1_b_02 = new QITestResult("5.3.3.4_#13(a)(1.b) : 11 bit Preamble checking", 2);
            QITestResult TP_5_3_3_4_1_c_03 = new QITestResult("5.3.3.4_#13(a)(1.c) : Signal strength packet as first packet", 3);
            QITestResult TP_5_3_3_4_1_d_04 = new QITestResult("5.3.3.4_#13(a)(1.d) : Verifying Identification Packet", 4);
            QITestResult TP_5_3_3_4_1_e_05 = new QITestResult("5.3.3.4_#13(a)(1.e) : Verifying PowerControl Holdoff time Packet", 5);
            QITestResult TP_5_3_3_4_1_f_06 = new QITestResult("5.3.3.4_#13(a)(1.f) : Verifying Configuration Packet", 6);
            QITestResult TP_5_3_3_4_1_g_07 = new QITestResult("5.3.3.4_#13(a)(1.g) : Verify Time Tstart", 7);
            QITestResult TP_5_3_3_4_3_08 = new QITestResult("5.3.3.4_#13(a)(3) : Verify time T_Packettiming", 8);

            // st_prevmsg is the ping phase's Start_Qi_Modulation packet, the start of the
            // automated Toutofrange. st_cfgmsg is the Power_Transmitter_ID packet.
            QIMsg st_prevmsg = null;
            QIMsg st_SignalStr = null;
            QIMsg st_cfgmsg = null;

            //Ping
            //** STEP_1: Identfication and confgiuration 
            //1(a) Initialtte message from the TPR at 40mESC after TPR's initiation of Digital Ping. dont send any more messages in this Qi phase
            var ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0,3);
            if (ExpPhase_1 != null)
            {
                ExpPhase_1 = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, ExpPhase_1.index);
                st_prevmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Start_Qi_Modulation, 1);
                ObjComm.objhelper.ValidatepingPhase(TP_5_3_3_4_1_a_01, ExpPhase_1, 40);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                st_SignalStr = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.SignalStrength, 1);
                if (st_SignalStr != null)
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_c_03.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                //(b)Checking for 11 bit preamble b. Check for 11 ± 0 bit preamble.
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExpPhase_1.index, 0);
                // All three identification-phase packets are fetched before any check, because the
                // timing checks below take them in pairs.
                st_cfgmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1);
                var st_Holdoffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.PowerControlHoldOff, 1);
                var st_Configmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Configuration, 1);
                ObjComm.objhelper.ValidatePreamble(TP_5_3_3_4_1_b_02, ExpPhase_1, 11);
                testobj.AddTest(TP_5_3_3_4_1_b_02);
                testobj.AddTest(TP_5_3_3_4_1_c_03);
                //(.d) Verify Identification packet
  
                ObjComm.objhelper.VerifyIdentificationPacket(TP_5_3_3_4_1_d_04, st_cfgmsg);
                //check the timing between signal strength and identification
                ObjComm.objhelper.validateTimingbetweenMsgs(TP_5_3_3_4_1_d_04, st_SignalStr, st_cfgmsg, 0.015);
                //(.e)(60, 212 and 210) POWER_CONTROL_HOLD-OFF
                ObjComm.objhelper.VerifyPowerControlHoldOffPacket(TP_5_3_3_4_1_e_05, st_Holdoffmsg, 0);
                //check the timing between identification and power control hold off 
                ObjComm.objhelper.validateTimingbetweenMsgs(TP_5_3_3_4_1_e_05, st_cfgmsg, st_Holdoffmsg, 0.015);
                //(.f)
                ObjComm.objhelper.VerifyConfigurationPacket(TP_5_3_3_4_1_f_06, st_Configmsg, 1, -1, -1, -1, -1, -1, -1, -1);
                // The hold-off to configuration timing is recorded under the hold-off item, so
                // item e carries two timing checks besides the value check.
                ObjComm.objhelper.validateTimingbetweenMsgs(TP_5_3_3_4_1_e_05, st_Holdoffmsg, st_Configmsg, 0.015);
                testobj.AddTest(TP_5_3_3_4_1_d_04);
                testobj.AddTest(TP_5_3_3_4_1_e_05);
                testobj.AddTest(TP_5_3_3_4_1_f_06);
                //.g) Start Timing
                ObjComm.objhelper.validateTimingbetweenMsgs(TP_5_3_3_4_1_g_07, st_SignalStr, st_cfgmsg, 0.015);
                testobj.AddTest(TP_5_3_3_4_1_g_07);
                //move to next phase
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Renegotiation_Time, ExpPhase_1.index, 0);
                // Same renegotiation lookup and [0.149, 0.239) Toutofrange window as subtest 1.
                if (ExpPhase_1 != null)
                {
                    double Toffmsgtotal = 0;
                    var Toffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Stop_Qi_Modulation, 1);
                    if (ModuleHelper.IsManualMode)
                    {
                        Toffmsgtotal = Toutofrange;
                    }
                    else
                    {
                        Toffmsgtotal = ObjComm.objhelper.Get50perStabletime(st_prevmsg, Toffmsg, false, false);
                    }
                    
                    //Updated Application:
                    if (Toffmsgtotal >= 0.149 && Toffmsgtotal < 0.239)
                    {
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    }
                    TP_5_3_3_4_3_08.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(Toffmsgtotal, Units.Milli_Seconds) + "Limit [149ms ~ 239ms]", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }
                else
                {
                    TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    TP_5_3_3_4_3_08.UpdateTestDesc("BSUT could not terminate power.", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }
            }
            else
            {
                // Fallback search with 2 when the first lookup with 3 fails; the configuration
                // packet and the timing checks between packets are not performed on this path.
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0,2);
                if (ExpPhase_1 != null)
                {
                    ExpPhase_1 = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, ExpPhase_1.index);
                    ObjComm.objhelper.ValidatepingPhase(TP_5_3_3_4_1_a_01, ExpPhase_1, 40);
                    testobj.AddTest(TP_5_3_3_4_1_a_01);
                    st_prevmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Start_Qi_Modulation, 1);
                    st_SignalStr = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.SignalStrength, 1);
                    if (st_SignalStr != null)
                    {
                        TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.FAIL);
                        TP_5_3_3_4_1_c_03.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                    }
                    //(b)Checking for 11 bit preamble b. Check for 11 ± 0 bit preamble.
                    ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExpPhase_1.index, 0);
                    st_cfgmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1);
                    var st_Holdoffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.PowerControlHoldOff, 1);
                    ObjComm.objhelper.ValidatePreamble(TP_5_3_3_4_1_b_02, ExpPhase_1, 11);
                    testobj.AddTest(TP_5_3_3_4_1_b_02);
                    testobj.AddTest(TP_5_3_3_4_1_c_03);
                    //(.d) Verify Identification packet
 
                    ObjComm.objhelper.VerifyIdentificationPacket(TP_5_3_3_4_1_d_04, st_cfgmsg);
                    //(.e)(60, 212 and 210) POWER_CONTROL_HOLD-OFF
                    ObjComm.objhelper.VerifyPowerControlHoldOffPacket(TP_5_3_3_4_1_e_05, st_Holdoffmsg, 0);
                    // This path records seven items: a to e, g and 8.
                    testobj.AddTest(TP_5_3_3_4_1_d_04);
                    testobj.AddTest(TP_5_3_3_4_1_e_05);
                    //.g) Start Timing
                    ObjComm.objhelper.validateTimingbetweenMsgs(TP_5_3_3_4_1_g_07, st_SignalStr, st_cfgmsg, 0.015);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                    //move to next phase
                    ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Renegotiation_Time, ExpPhase_1.index, 0);
                    if (ExpPhase_1 != null)
                    {
                        double Toffmsgtotal = 0;
                        var Toffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Stop_Qi_Modulation, 1);
                        if (ModuleHelper.IsManualMode)
                        {
                            Toffmsgtotal = Toutofrange;
                        }
                        else
                        {
                            Toffmsgtotal = ObjComm.objhelper.Get50perStabletime(st_prevmsg, Toffmsg, false, false);
                        }

                        //Updated Application:
                        if (Toffmsgtotal >= 0.149 && Toffmsgtotal < 0.239)
                        {
                            TP_5_3_3_4_3_08.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                        TP_5_3_3_4_3_08.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(Toffmsgtotal, Units.Milli_Seconds) + "Limit [149ms ~ 239ms]", -1);
                        testobj.AddTest(TP_5_3_3_4_3_08);
                    }
                    else
                    {
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                        TP_5_3_3_4_3_08.UpdateTestDesc("BSUT could not terminate power.", -1);
                        testobj.AddTest(TP_5_3_3_4_3_08);
                    }
                }
                else
                {
                    TP_5_3_3_4_1_a_01.UpdateTestResult(TestResult.INCOMPLETE);
                    TP_5_3_3_4_1_a_01.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run", -1);
                    testobj.AddTest(TP_5_3_3_4_1_a_01);
                    return retStatus;
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Validates subtest 3: hold-off 100, configuration field 0, T_start window and the
        /// Tcountlow window, in seconds.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QipktData, double Tcountlow = -1)
        {
            bool retStatus = false;
   
            // Labels carry #13(b). The layout of eight items matches subtests 1 and 2.
            QITestResult TP_5_3_3_4_1_a_01 = new QITestResult("5.3.3.4_#13(b)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult TP_5_3_3_4_1_b_02 = new QITestResult("5.3.3.4_#13(b)(1.b) : 11 bit Preamble checking", 2);
            QITestResult TP_5_3_3_4_1_c_03 = new QITestResult("5.3.3.4_#13(b)(1.c) : Signal strength packet as first packet", 3);
            QITestResult TP_5_3_3_4_1_d_04 = new QITestResult("5.3.3.4_#13(b)(1.d) : Verifying Identification Packet", 4);
            QITestResult TP_5_3_3_4_1_e_05 = new QITestResult("5.3.3.4_#13(b)(1.e) : Verifying PowerControl Holdoff time Packet", 5);
            QITestResult TP_5_3_3_4_1_f_06 = new QITestResult("5.3.3.4_#13(b)(1.f) : Verifying Configuration Packet", 6);
            QITestResult TP_5_3_3_4_1_g_07 = new QITestResult("5.3.3.4_#13(b)(1.g) : Verify Time Tstart", 7);
            QITestResult TP_5_3_3_4_3_08 = new QITestResult("5.3.3.4_#13(b)(3) : Verify time T_Packettiming", 8);

            // st_prevmsg starts the automated Tcountlow measure, and st_SignalStr is the left end
            // of the inline T_start gap.
            QIMsg st_prevmsg = null;
            QIMsg st_SignalStr = null;

            //Ping
            //** STEP_1: Identfication and confgiuration 
            //1(a) Initialtte message from the TPR at 40mESC after TPR's initiation of Digital Ping. dont send any more messages in this Qi phase
            var ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0,3);
            if (ExpPhase_1 != null)
            {
                ExpPhase_1 = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, ExpPhase_1.index);
                st_prevmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Start_Qi_Modulation, 1);
                ObjComm.objhelper.ValidatepingPhase(TP_5_3_3_4_1_a_01, ExpPhase_1, 40);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                st_SignalStr = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.SignalStrength, 1);
                if (st_SignalStr != null)
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_c_03.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                //(b)Checking for 11 bit preamble b. Check for 11 ± 0 bit preamble.
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExpPhase_1.index, 0);
                // idmsg is the Power_Transmitter_ID packet used for T_start. The same lookup is
                // repeated for item d below.
                var idmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1);
                ObjComm.objhelper.ValidatePreamble(TP_5_3_3_4_1_b_02, ExpPhase_1, 11);
                testobj.AddTest(TP_5_3_3_4_1_b_02);
                testobj.AddTest(TP_5_3_3_4_1_c_03);
                //(.d) Verify Identification packet
   
                ObjComm.objhelper.VerifyIdentificationPacket(TP_5_3_3_4_1_d_04, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1));
                //(.e)(60, 212 and 210) POWER_CONTROL_HOLD-OFF
                ObjComm.objhelper.VerifyPowerControlHoldOffPacket(TP_5_3_3_4_1_e_05, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.PowerControlHoldOff, 1), 100);
                // Subtest 3 expects 0 in the first configuration field, matching the count field 0
                // status message.
                ObjComm.objhelper.VerifyConfigurationPacket(TP_5_3_3_4_1_f_06, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Configuration, 1), 0, -1, -1, -1, -1, -1, -1, -1);
                testobj.AddTest(TP_5_3_3_4_1_d_04);
                testobj.AddTest(TP_5_3_3_4_1_e_05);
                testobj.AddTest(TP_5_3_3_4_1_f_06);
                // Both packets are needed for the subtraction; if either is missing the check
                // fails outright instead of computing a time.
                if (idmsg != null && st_SignalStr != null)
                {
                    //Check moflation time and.Time between ID and configuration packet
                    double i = idmsg.dStartheaderTime - st_SignalStr.dStopTime;
                    // Both limits are inclusive: 0.01475 and 0.01525 s pass, anything outside
                    // fails, so the window is 15 ms ± 0.25 ms.
                    if ((i < 0.01475 || i > 0.01525))
                    {
                        // For example, signal strength ending at 0.1000 s and the identification
                        // header starting at 0.1160 s give 0.0160 s, which fails. A start at
                        // 0.1150 s gives 0.0150 s, which passes.
                        TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                    {
                        TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.PASS);
                    }
                    TP_5_3_3_4_1_g_07.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(i,Units.Milli_Seconds) + " Limit [14.75ms ~ 15.25ms]", -1);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                }
                else
                {
                    // Item g is added on both branches, either with the measured gap or as Fail
                    // with a setup hint.
                    TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_g_07.UpdateTestDesc("TPR unable to send Identification or configuration packet, verify setup and re-run again.", -1);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                }
                //* STEP_3: Power trasnfer phase
                //move to next phase
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Renegotiation_Time, ExpPhase_1.index, 0);
                if (ExpPhase_1 != null)
                {
                    double Toffmsgtotal = 0;
                    var Toffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Stop_Qi_Modulation, 1);
                    if (ModuleHelper.IsManualMode)
                    {
                        // ValidateTest omits this argument but calls only outside manual mode.
                        // This branch therefore sees the operator's value from ExecuteTestcase, as
                        // long as the mode does not change in between.
                        Toffmsgtotal = Tcountlow;
                    }
                    else
                    {
                        Toffmsgtotal = ObjComm.objhelper.Get50perStabletime(st_prevmsg, Toffmsg, false, false);
                    }
                    
                    //Updated Application:
                    if (Toffmsgtotal >= 0.201 && Toffmsgtotal < 0.239)
                    {
                        // The Tcountlow window is [0.201, 0.239), narrower than subtest 1's. A
                        // time of 0.2 s, which passes there, is Incomplete here.
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    }
                    TP_5_3_3_4_3_08.UpdateTestDesc(" Time interval (Tcountlow) of AC signal is " + ModuleHelper.FormatTime(Toffmsgtotal, Units.Milli_Seconds) + "Limit [201ms ~ 239ms]", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }
                else
                {
                    // No renegotiation phase means item 8 is Incomplete with no time reported.
                    TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    TP_5_3_3_4_3_08.UpdateTestDesc("BSUT could not terminate power.", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }

            }
            else
            {
                // Without an identification phase there is no fallback search here; only item a is
                // recorded.
                TP_5_3_3_4_1_a_01.UpdateTestResult(TestResult.INCOMPLETE);
                TP_5_3_3_4_1_a_01.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run", -1);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                return retStatus;
            }
            return retStatus;
        }

        /// <summary>
        /// Validates subtest 4: same as subtest 3 except the configuration field must be 2.
        /// </summary>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper QipktData, double Tcountlow = -1)
        {
            bool retStatus = false;

            // Labels carry #13(c). Items, hold-off and limits are those of subtest 3.
            QITestResult TP_5_3_3_4_1_a_01 = new QITestResult("5.3.3.4_#13(c)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult TP_5_3_3_4_1_b_02 = new QITestResult("5.3.3.4_#13(c)(1.b): 11 bit Preamble checking", 2);
            QITestResult TP_5_3_3_4_1_c_03 = new QITestResult("5.3.3.4_#13(c)(1.c): Signal strength packet as first packet", 3);
            QITestResult TP_5_3_3_4_1_d_04 = new QITestResult("5.3.3.4_#13(c)(1.d) : Verifying Identification Packet", 4);
            QITestResult TP_5_3_3_4_1_e_05 = new QITestResult("5.3.3.4_#13(c)(1.e) : Verifying PowerControl Holdoff time Packet", 5);
            QITestResult TP_5_3_3_4_1_f_06 = new QITestResult("5.3.3.4_#13(c)(1.f) : Verifying Configuration Packet", 6);
            QITestResult TP_5_3_3_4_1_g_07 = new QITestResult("5.3.3.4_#13(c)(1.g) : Verify Time Tstart", 7);
            QITestResult TP_5_3_3_4_3_08 = new QITestResult("5.3.3.4_#13(c)(3) : Verify time T_Packettiming", 8);

            QIMsg st_prevmsg = null;
            QIMsg st_SignalStr = null;

            //Ping
            //** STEP_1: Identfication and confgiuration 
            //1(a) Initialtte message from the TPR at 40mESC after TPR's initiation of Digital Ping. dont send any more messages in this Qi phase
            var ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0,3);
            // Only one search is made. On a miss only item a is recorded, as Incomplete.
            if (ExpPhase_1 != null)
            {
                ExpPhase_1 = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, ExpPhase_1.index);
                st_prevmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Start_Qi_Modulation, 1);
                ObjComm.objhelper.ValidatepingPhase(TP_5_3_3_4_1_a_01, ExpPhase_1, 40);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                st_SignalStr = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.SignalStrength, 1);
                if (st_SignalStr != null)
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_c_03.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                //(b)Checking for 11 bit preamble b. Check for 11 ± 0 bit preamble.
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExpPhase_1.index, 0);
                var idmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1);
                ObjComm.objhelper.ValidatePreamble(TP_5_3_3_4_1_b_02, ExpPhase_1, 11);
                testobj.AddTest(TP_5_3_3_4_1_b_02);
                testobj.AddTest(TP_5_3_3_4_1_c_03);
                //(.d) Verify Identification packet
                ObjComm.objhelper.VerifyIdentificationPacket(TP_5_3_3_4_1_d_04, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1));
                //(.e)(60, 212 and 210) POWER_CONTROL_HOLD-OFF
                ObjComm.objhelper.VerifyPowerControlHoldOffPacket(TP_5_3_3_4_1_e_05, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.PowerControlHoldOff, 1), 100);
                //(.f)
                ObjComm.objhelper.VerifyConfigurationPacket(TP_5_3_3_4_1_f_06, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Configuration, 1), 2, -1, -1, -1, -1, -1, -1, -1);
                testobj.AddTest(TP_5_3_3_4_1_d_04);
                testobj.AddTest(TP_5_3_3_4_1_e_05);
                testobj.AddTest(TP_5_3_3_4_1_f_06);

                // Both packets must be present before subtracting their times; otherwise T_start
                // fails with a setup hint.
                if (idmsg != null && st_SignalStr != null)
                {
                    //Check moflation time and.Time between ID and configuration packet
                    double i = idmsg.dStartheaderTime - st_SignalStr.dStopTime;
                    // Same inclusive window as subtest 3: a gap of 0.01525 s passes and 0.01526 s
                    // fails.
                    if ((i < 0.01475 || i > 0.01525))
                    {
                        TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                    {
                        TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.PASS);
                    }
                    TP_5_3_3_4_1_g_07.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(i, Units.Milli_Seconds) + " Limit [14.75ms ~ 15.25ms]", -1);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                }
                else
                {
                    TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_g_07.UpdateTestDesc("TPR unable to send Identification or configuration packet, verify setup and re-run again.", -1);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                }
                //* STEP_3: Power trasnfer phase
                //move to next phase
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Renegotiation_Time, ExpPhase_1.index, 0);
                if (ExpPhase_1 != null)
                {
                    double Toffmsgtotal = 0;
                    var Toffmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Stop_Qi_Modulation, 1);
                    if (ModuleHelper.IsManualMode)
                    {
                        // The operator's value is in seconds. For example, 0.21 passes and 0.24
                        // gives Incomplete.
                        Toffmsgtotal = Tcountlow;
                    }
                    else
                    {
                        Toffmsgtotal = ObjComm.objhelper.Get50perStabletime(st_prevmsg, Toffmsg, false, false);
                    }
                    
                    //Updated Application:
                    if (Toffmsgtotal >= 0.201 && Toffmsgtotal < 0.239)
                    {
                        // The upper bound is exclusive, so exactly 0.239 s is Incomplete.
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    }
                    TP_5_3_3_4_3_08.UpdateTestDesc(" Time interval (Tcountlow) of AC signal is " + ModuleHelper.FormatTime(Toffmsgtotal, Units.Milli_Seconds) + "Limit [201ms ~ 239ms]", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }
                else
                {
                    TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    TP_5_3_3_4_3_08.UpdateTestDesc("BSUT could not terminate power.", -1);
                    testobj.AddTest(TP_5_3_3_4_3_08);
                }
            }
            else
            {
                // Incomplete rather than Fail, as in subtests 1 to 3.
                TP_5_3_3_4_1_a_01.UpdateTestResult(TestResult.INCOMPLETE);
                TP_5_3_3_4_1_a_01.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run", -1);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                return retStatus;
            }
            return retStatus;
        }


        /// <summary>
        /// Validates subtest 5: identification and configuration followed by entry into the power
        /// transfer phase; there is no hold-off item and items are numbered 1 to 7.
        /// </summary>
        public bool ValidateSubtest5(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool retStatus = false;
    
            // Seven items numbered 1 to 7. Item 7 checks for the power transfer phase instead of a
            // time.
            QITestResult TP_5_3_3_4_1_a_01 = new QITestResult("5.3.3.4_#14(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult TP_5_3_3_4_1_b_02 = new QITestResult("5.3.3.4_#14(1.b): 11 bit Preamble checking", 2);
            QITestResult TP_5_3_3_4_1_c_03 = new QITestResult("5.3.3.4_#14(1.c): Signal strength packet as first packet", 3);
            QITestResult TP_5_3_3_4_1_d_04 = new QITestResult("5.3.3.4_#14(1.d) : Verifying Identification Packet", 4);
            QITestResult TP_5_3_3_4_1_f_06 = new QITestResult("5.3.3.4_#14(1.e) : Verifying Configuration Packet", 5);
            QITestResult TP_5_3_3_4_1_g_07 = new QITestResult("5.3.3.4_#14(1.f) : Verify Time Tstart", 6);
            QITestResult TP_5_3_3_4_3_08 = new QITestResult("5.3.3.4_#14(3) : Verify Power Transfer phase", 7);

            QIMsg st_prevmsg = null;
            QIMsg st_SignalStr = null;

            //Ping
            //** STEP_1: Identfication and confgiuration 
            //1(a) Initialtte message from the TPR at 40mESC after TPR's initiation of Digital Ping. dont send any more messages in this Qi phase
            var ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0,3);
            if (ExpPhase_1 != null)
            {
                // The ping found is the one that precedes the power transfer phase above.
                ExpPhase_1 = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, ExpPhase_1.index);
                st_prevmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Start_Qi_Modulation, 1);
                ObjComm.objhelper.ValidatepingPhase(TP_5_3_3_4_1_a_01, ExpPhase_1, 40);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                st_SignalStr = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.SignalStrength, 1);
                if (st_SignalStr != null)
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    TP_5_3_3_4_1_c_03.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_c_03.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                //(b)Checking for 11 bit preamble b. Check for 11 ± 0 bit preamble.
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, ExpPhase_1.index, 2);
                var idmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1);
                ObjComm.objhelper.ValidatePreamble(TP_5_3_3_4_1_b_02, ExpPhase_1, 11);
                testobj.AddTest(TP_5_3_3_4_1_b_02);
                testobj.AddTest(TP_5_3_3_4_1_c_03);
                //(.d) Verify Identification packet
                ObjComm.objhelper.VerifyIdentificationPacket(TP_5_3_3_4_1_d_04, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Power_Transmitter_ID, 1));
                //(.f)
                ObjComm.objhelper.VerifyConfigurationPacket(TP_5_3_3_4_1_f_06, ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPhase_1, MsgType.Configuration, 1), -1, -1, 0, 1, 3, 255, -1, -1);
                testobj.AddTest(TP_5_3_3_4_1_d_04);
                testobj.AddTest(TP_5_3_3_4_1_f_06);
                // T_start uses the same inline window of 15 ms ± 0.25 ms as subtests 3 and 4.
                if (idmsg != null && st_SignalStr != null)
                {
                    //Check moflation time and.Time between ID and configuration packet
                    double i = idmsg.dStartheaderTime - st_SignalStr.dStopTime;
                    if ((i < 0.01475 || i > 0.01525))
                    {
                        TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                    {
                        TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.PASS);
                    }
                    TP_5_3_3_4_1_g_07.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(i, Units.Milli_Seconds) + " Limit [14.75ms ~ 15.25ms]", -1);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                }
                else
                {
                    TP_5_3_3_4_1_g_07.UpdateTestResult(TestResult.FAIL);
                    TP_5_3_3_4_1_g_07.UpdateTestDesc("TPR unable to send Identification or configuration packet, verify setup and re-run again.", -1);
                    testobj.AddTest(TP_5_3_3_4_1_g_07);
                }
                //* STEP_3: Power trasnfer phase
                //move to next phase
                ExpPhase_1 = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
                if (ExpPhase_1 != null)
                {
                    TP_5_3_3_4_3_08.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    TP_5_3_3_4_3_08.UpdateTestResult(TestResult.INCOMPLETE);
                    TP_5_3_3_4_3_08.UpdateTestDesc("BSUT couldnot transmitt at least 3 control error packets", -1);
                }
                // Item 7 is added on both branches, as Pass or Incomplete, never Fail.
                testobj.AddTest(TP_5_3_3_4_3_08);
            }
            else
            {
                // Without a power transfer phase nothing else is checked; only item a is recorded.
                TP_5_3_3_4_1_a_01.UpdateTestResult(TestResult.INCOMPLETE);
                TP_5_3_3_4_1_a_01.UpdateTestDesc("Tester Could not enter into Power Transfer Phase, verify setup and re-run", -1);
                testobj.AddTest(TP_5_3_3_4_1_a_01);
                return retStatus;

            }

            return retStatus;
        }


        /// <summary>
        /// Builds the status message the automated wait for subtest 1 looks for: a
        /// Power_Control_Hold_off packet, with texts shown when it is and is not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs13()
        {
            // Builds a one-element list watching for a PowerControlHoldOff packet. The 210 ms
            // appears only in the display text; the element itself has the same type and arguments
            // as in AddStatusMsgs13a.
            List<StatusMessageElement> StatusMessageElementTP_5_3_3_4_1_07_08;
            StatusMessageElement LoadModulationMsg;
            /****************Step-02*******************/
            StatusMessageElementTP_5_3_3_4_1_07_08 = new List<StatusMessageElement>();
            LoadModulationMsg = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1);
            LoadModulationMsg.strReceivedExpData = "Tester sent Power_Control_Hold_off message with value 210ms.";
            LoadModulationMsg.strNotreceivedExpData = "Tester yet to send Power_Control_Hold_off message, please adjust the coil !";
            StatusMessageElementTP_5_3_3_4_1_07_08.Add(LoadModulationMsg);

            // Each call returns a new StatusMessage around a new list, so no element is shared
            // between the waits of different subtests.
            return new StatusMessage(StatusMessageElementTP_5_3_3_4_1_07_08, 3);
        }

        /// <summary>
        /// Status message for subtest 2: Power_Control_Hold_off packet, 0 ms text.
        /// </summary>
        public StatusMessage AddStatusMsgs13a()
        {
            // Identical to AddStatusMsgs13 apart from the received text, so the automated waits of
            // subtests 1 and 2 look for the same packet type.
            List<StatusMessageElement> StatusMessageElementTP_5_3_3_4_1_07_08;
            StatusMessageElement LoadModulationMsg;
            /****************Step-02*******************/
            StatusMessageElementTP_5_3_3_4_1_07_08 = new List<StatusMessageElement>();
            LoadModulationMsg = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1);
            LoadModulationMsg.strReceivedExpData = "Tester sent Power_Control_Hold_off message with value 0ms.";
            LoadModulationMsg.strNotreceivedExpData = "Tester yet to send Power_Control_Hold_off message, please adjust the coil !";
            StatusMessageElementTP_5_3_3_4_1_07_08.Add(LoadModulationMsg);

            return new StatusMessage(StatusMessageElementTP_5_3_3_4_1_07_08, 3);
        }

        /// <summary>
        /// Status message for subtest 3: Configuration packet with count field 0 text.
        /// </summary>
        public StatusMessage AddStatusMsgs13b()
        {
            // Watches for a Configuration packet. The count field appears only in the text, so
            // this element matches the one built by AddStatusMsgs13c.
            List<StatusMessageElement> StatusMessageElementTP_5_3_3_4_1_07_08;
            StatusMessageElement LoadModulationMsg;
            /****************Step-02*******************/
            StatusMessageElementTP_5_3_3_4_1_07_08 = new List<StatusMessageElement>();
            LoadModulationMsg = new StatusMessageElement(MsgType.Configuration, false, 1);
            LoadModulationMsg.strReceivedExpData = "Tester sent Configuration message with count field 0.";
            LoadModulationMsg.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
            StatusMessageElementTP_5_3_3_4_1_07_08.Add(LoadModulationMsg);

            return new StatusMessage(StatusMessageElementTP_5_3_3_4_1_07_08, 3);
        }

        /// <summary>
        /// Status message for subtest 4: Configuration packet with count field 2 text.
        /// </summary>
        public StatusMessage AddStatusMsgs13c()
        {
            List<StatusMessageElement> StatusMessageElementTP_5_3_3_4_1_07_08;
            StatusMessageElement LoadModulationMsg;
            /****************Step-02*******************/
            StatusMessageElementTP_5_3_3_4_1_07_08 = new List<StatusMessageElement>();
            LoadModulationMsg = new StatusMessageElement(MsgType.Configuration, false, 1);
            // Only this text differs from AddStatusMsgs13b.
            LoadModulationMsg.strReceivedExpData = "Tester sent Configuration message with count field 2.";
            LoadModulationMsg.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
            StatusMessageElementTP_5_3_3_4_1_07_08.Add(LoadModulationMsg);

            return new StatusMessage(StatusMessageElementTP_5_3_3_4_1_07_08, 3);
        }

        /// <summary>
        /// Status message for subtest 5: a Control_Error packet, which shows the station is in
        /// power transfer.
        /// </summary>
        public StatusMessage AddStatusMsgs14()
        {
            List<StatusMessageElement> StatusMessageElementTP_5_3_3_4_1_07_08;
            StatusMessageElement LoadModulationMsg;
            /****************Step-02*******************/
            StatusMessageElementTP_5_3_3_4_1_07_08 = new List<StatusMessageElement>();
            // Power Transferphase
            LoadModulationMsg = new StatusMessageElement(MsgType.ControlError, false, 1);
            // The waits of subtests 1 to 4 watch for hold-off or configuration packets. This one
            // watches for ControlError.
            LoadModulationMsg.strReceivedExpData = "Tester entered Power Transfer Phase.";
            LoadModulationMsg.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            StatusMessageElementTP_5_3_3_4_1_07_08.Add(LoadModulationMsg);

            return new StatusMessage(StatusMessageElementTP_5_3_3_4_1_07_08, 3);
        }
    }
}
