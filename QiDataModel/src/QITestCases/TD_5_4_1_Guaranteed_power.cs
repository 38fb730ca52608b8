/*
 * Runs and judges one power-transfer compliance test case across two calls on the same instance.
 * ExecuteTestcase starts the tester service and, for each selected subtest in TestList, starts it
 * on a coil, prompts the operator or the tester UI, waits for the status sequence an AddStatusMsgs
 * method builds, and stores the captured packets as a QIvalidationhelper tagged with the subtest
 * enum. ValidateTest then walks those helpers, finds each one's TestList entry by that enum and
 * calls the matching ValidateSubtest method, which adds per-step results to that entry. The base
 * subtests check load assertions and a settled rectified voltage through
 * GetAppropiatePhasepackets, ValidateLoad, Getindexofmsgaftertime and GetGarenteedpowerCEpakets.
 * The MP subtests check current at each load, Control Error packets between loads and a final
 * voltage, and ObjComm, testObj and the helper list are the state all of these share.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;


namespace QiDataModel.QITestCases
{
    /// <summary>
    /// One compliance test case. ExecuteTestcase captures packets for each selected subtest into
    /// qIvalidationhelpers, and ValidateTest later judges that list, so a single instance must
    /// carry the list from one call to the other.
    /// </summary>
    public class TD_5_4_1_Guaranteed_power : iTestCase
    {
        #region Variables
        /// <summary>
        /// Wraps testObj, which starts null and has to be assigned before ExecuteTestcase or
        /// ValidateTest runs. Both methods read TestList through it, so whichever object is
        /// assigned here is the one whose subtest entries get read for selection, marked skipped or
        /// NA, and finally judged.
        /// </summary>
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
        /// <summary>
        /// Every tester command in ExecuteTestcase and every packet search in the validate methods
        /// goes through this object, including its objhelper. Assigning a different one switches
        /// all of them at once, because the property and m_ObjComm share a single field.
        /// </summary>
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
        /// ExecuteTestcase appends one helper per subtest it runs, and ValidateTest reads them back
        /// in the same order. Nothing in this class clears the list, so a second ExecuteTestcase on
        /// the same instance adds to the earlier helpers, and ValidateTest then judges both sets
        /// and adds steps to the same TestList entries twice.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }

            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// The ValidateSubtest methods read this field directly as m_ObjComm, while ExecuteTestcase
        /// and the search helpers go through ObjComm; both names reach the same object.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Null until testCase is set. ExecuteTestcase reads testObj.TestId in its first statement,
        /// so an unset value throws there, before any tester command has been sent.
        /// </summary>
        TestCaseDetails testObj = null;
        /// <summary>
        /// The constructor replaces this null with an empty list, so calling ValidateTest without a
        /// prior execution finds zero helpers and fails the whole test case rather than throwing on
        /// a null list.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Measurement channels read through RTDataManager: 2 is rectified voltage and 3 is
        /// rectified current.
        /// </summary>
        private const int RectifiedVoltageChannel = 2;
        /// <summary>
        /// Always sampled together with RectifiedVoltageChannel at the same start time and window
        /// length, so the current and voltage multiplied into a reported power come from the same
        /// interval.
        /// </summary>
        private const int RectifiedCurrentChannel = 3;
        #endregion

        #region Constructor
        /// <summary>
        /// Prepares the comm object and an empty helper list but leaves testCase null, so the
        /// caller must assign testCase before running either ExecuteTestcase or ValidateTest.
        /// </summary>
        public TD_5_4_1_Guaranteed_power()
        {
            // Taken once at construction. A value later assigned through ObjComm replaces it for
            // every method, since they all read the same field.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Each instance gets its own list, so captures taken by different test case objects
            // never end up judged together.
            _qivalidation = new List<QIvalidationhelper>();

        }
        #endregion

        #region virtual class methods
        /// <summary>
        /// Execute testcase ModuleName = TD 5_4_1_Guaranteed_power
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Runs each selected subtest on the tester and records one QIvalidationhelper per
            // subtest run; judging happens later in ValidateTest. The flag returned is never
            // changed from false.
            bool retVal = false;
            // The service is started once for all subtests, and Stop_Service at the end uses the
            // same TestId, so every StartTestCase call below runs inside this one service session.
            ObjComm.Start_Service(testObj.TestId);

            // Indices 0 to 9 of TestList are read below. With 9 or fewer entries nothing runs, and
            // only the service start and stop take place.
            if (testCase.TestResultObject.TestList.Count > 9)
            {
                //#23_A1
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    // The text is displayed only by the manual-mode dialog below. In automatic
                    // mode the tester UI receives its prompt through Pol_UserInteractions and this
                    // string is never shown, although it is still built.
                    string strCoilAMsg = @"Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;

                    // The second argument is the subtest's position in TestList plus one; the coil
                    // must match the one named in the helper added at the end of this block.
                    ObjComm.StartTestCase(27, 1, CoilType.COIL_A1);
                    // Every subtest in this method sends Plot_Starts with COIL_A1, while
                    // StartTestCase, the user-message call and the helper each name the subtest's
                    // own coil. Changing the coil here would therefore change the plot call for
                    // one subtest only.
                    ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                    // A 500 ms pause between starting the plot and prompting the operator.
                    ObjComm.WaitFor(500);
                    // In manual mode a modal dialog blocks here until the operator confirms.
                    // Otherwise the prompt goes to the tester UI and the run continues without
                    // waiting.
                    if (ModuleHelper.IsManualMode)
                    {
                        // The dialog title is the test case enum's name and the only button is OK,
                        // so the operator can confirm that the receiver is placed but has no way
                        // to abort the subtest from this prompt.
                        FWAppObj.FWHost.ShowMessage(strCoilAMsg, testObj.TestCaseEnum.ToString(),
                              MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.COIL_A1);
                    }
                    // Waits up to five minutes for the stepped status sequence from
                    // AddStatusMsgs_A. The captured messages are taken by the Getupdatedmsgs call
                    // below.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_A());
                    // A skipped subtest still gets a helper added below. ValidateTest then turns
                    // this NotTested result into fail, so a skip is not reported as NotTested in
                    // the end.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        // The skip flag is read only after the wait has returned, and the capture
                        // is still taken further down, so ValidateTest receives a helper for a
                        // skipped run and uses this NotTested value to recognise it.
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.NOT_TESTED);
                        // ValidateTest later changes the result to fail by direct assignment and
                        // leaves this text in place, so the report shows a failed entry whose
                        // description says it was skipped.
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The subtest enum here is the key ValidateTest uses to find the matching
                    // TestList entry, so it must stay paired with the coil and index above.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23a, CoilType.COIL_A1));

                }
                //#23_A2
                if (testCase.TestResultObject.TestList[1].m_IsSelected)
                {

                    // A2 repeats the A1 flow with Coil_A2, TestList[1] and AddStatusMsgs_B, whose
                    // loads are 16 Ω and then 8.7 Ω.
                    string strCoilAMsg = @"Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;

                    // Position 2 is TestList[1] plus one; it matches the Test_23b helper added at
                    // the end of this block, which ValidateTest sends to ValidateSubtest2.
                    ObjComm.StartTestCase(27, 2, CoilType.Coil_A2);
                    ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                    ObjComm.WaitFor(500);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(strCoilAMsg, testObj.TestCaseEnum.ToString(),
                             MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.Coil_A2);
                    }
                    // AddStatusMsgs_B has three elements, communication and two load assertions,
                    // so this wait follows a shorter sequence than A1's four but keeps the same
                    // five-minute limit.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_B());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // The messages are taken as soon as the wait returns. Whether they hold both
                    // load assertions and a long enough Power Transfer phase is decided only
                    // later, in ValidateSubtest2.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23b, CoilType.Coil_A2));

                }
                //#23_A3
                if (testCase.TestResultObject.TestList[2].m_IsSelected)
                {

                    // A3 runs the longest of the base load ladders, 64 → 32 → 16 → 10 Ω, taken
                    // from AddStatusMsgs_C.
                    string strCoilAMsg = @"Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                    // Position 3 maps to TestList[2]; the helper below records Test_23c with
                    // Coil_A3 so that ValidateTest can pair them again.
                    ObjComm.StartTestCase(27, 3, CoilType.Coil_A3);
                    ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                    ObjComm.WaitFor(500);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(strCoilAMsg, testObj.TestCaseEnum.ToString(),
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.Coil_A3);
                    }
                    // AddStatusMsgs_C has five elements, one communication step and four loads,
                    // yet the limit is the same five minutes given to the shorter A1 and A2
                    // sequences.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_C());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // ValidateTest sends Test_23c to ValidateSubtest3, which expects to find the
                    // 64, 32, 16 and 10 Ω assertions in this capture.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23c, CoilType.Coil_A3));

                }
                //#23_A4
                if (testCase.TestResultObject.TestList[3].m_IsSelected)
                {
                    // MP1 receivers on A4 get no operator dialog, even in manual mode; the prompt
                    // always goes through the tester UI.
                    if (QIHelper._dutProfile == DutProfile.MP1)
                    {
                        // Position 4 maps to TestList[3]. Both branches of the profile check start
                        // the subtest, plot and wait in the same way; they differ only in how the
                        // operator is prompted.
                        ObjComm.StartTestCase(27, 4, CoilType.Coil_A4);
                        ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                        ObjComm.WaitFor(500);
                        // The prompt goes straight to the tester UI with no check of IsManualMode,
                        // so no dialog blocks an MP1 receiver on A4.
                        ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.Coil_A4);
                        // Both A4 branches use AddStatusMsgs_D, 127 → 75 Ω, and the same
                        // five-minute limit, so the receiver profile does not change the timing of
                        // A4.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_D());
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[3].UpdateTestResult(TestResult.NOT_TESTED);
                            testCase.TestResultObject.TestList[3].UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // Both branches add Test_23d with Coil_A4, so ValidateTest and
                        // ValidateSubtest4 treat the capture the same whichever branch ran.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23d, CoilType.Coil_A4));
                    }
                    else
                    {
                        // Receivers that are not MP1 follow the A1 pattern here, including the
                        // manual-mode dialog.
                        string strCoilAMsg = @"Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                        ObjComm.StartTestCase(27, 4, CoilType.Coil_A4);
                        ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                        ObjComm.WaitFor(500);
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(strCoilAMsg, testObj.TestCaseEnum.ToString(),
                              MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        else
                        {
                            ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.Coil_A4);
                        }
                        // The same status sequence and limit as the MP1 branch above.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_D());
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[3].UpdateTestResult(TestResult.NOT_TESTED);
                            testCase.TestResultObject.TestList[3].UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // The same helper the MP1 branch adds; ValidateSubtest4 judges it.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23d, CoilType.Coil_A4));
                    }

                }
                //#23_A5
                if (testCase.TestResultObject.TestList[4].m_IsSelected)
                {
                    // A5 follows the A1 pattern with Coil_A5, TestList[4] and the 16 → 8 → 5 Ω
                    // sequence from AddStatusMsgs_E.
                    string strCoilAMsg = @"Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;

                    // Position 5 maps to TestList[4]; the helper below uses Test_23e with Coil_A5.
                    ObjComm.StartTestCase(27, 5, CoilType.Coil_A5);
                    ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                    ObjComm.WaitFor(500);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(strCoilAMsg, testObj.TestCaseEnum.ToString(),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.Coil_A5);
                    }
                    // AddStatusMsgs_E has four elements and the same loads as A11's sequence; only
                    // A11's wait limit is different.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_E());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[4].UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.TestList[4].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // ValidateSubtest5 judges this capture with a 120 s monitoring window after
                    // the 5 Ω assertion.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23e, CoilType.Coil_A5));

                }
                //#23_A6
                if (testCase.TestResultObject.TestList[5].m_IsSelected)
                {
                    // TestList[5] runs on COIL_A11 and is recorded as Test_23f, which ValidateTest
                    // sends to ValidateSubtest6.
                    string strCoilAMsg = @"Monitor Picoscope application and verify BSUT entered into Power Transfer Phase," + Environment.NewLine;
                    // Position 6 is TestList[5] plus one.
                    ObjComm.StartTestCase(27, 6, CoilType.COIL_A11);
                    ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                    ObjComm.WaitFor(500);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(strCoilAMsg, testObj.TestCaseEnum.ToString(),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // The user message names COIL_A11, the same coil as StartTestCase and the
                        // helper below.
                        ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.COIL_A11);
                    }

                    // A11 waits up to ten minutes, not five, because its validation expects 300 s
                    // of Power Transfer Phase.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_6());

                    // Skip handling matches the other subtests and marks TestList[5] NotTested,
                    // which ValidateTest turns into fail.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[5].UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.TestList[5].UpdateTestDesc("Testcase is skipped", 1);
                    }
                    // ValidateSubtest6 needs at least 270 s of Power Transfer phase after the 5 Ω
                    // assertion in this capture, and the ten-minute wait above leaves room for
                    // that.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_23f, CoilType.COIL_A11));

                }

                // The four MP subtests apply only to the MP1 profile. Each is further gated by the
                // potential power the receiver reports, so a selected subtest can be silently left
                // out when that power is too low.
                if (QIHelper._dutProfile == DutProfile.MP1)
                {
                    //#MP1A
                    if (ModuleHelper.potentialPower >= PPType.W3_W5)
                    {
                        // The selection flag is read only after the power gate passes, so a
                        // selected subtest that is gated out gets neither a helper nor a change to
                        // its TestList entry.
                        if (testCase.TestResultObject.TestList[6].m_IsSelected)
                        {
                            // Positions 7 to 10 cover TestList[6] to TestList[9], each on its own
                            // coil: MPNTA here, then MPNTB, MPNTC and MPNTD.
                            ObjComm.StartTestCase(27, 7, CoilType.MPNTA);
                            ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                            ObjComm.WaitFor(500);
                            // The MP subtests never show the manual-mode dialog; their prompt
                            // always goes to the tester UI, as in the MP1 branch of A4.
                            ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.MPNTA);
                            // AddStatusMsgs_MP1A lists eight elements, communication and seven
                            // loads from 84 Ω down to 4.2 Ω.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1A());
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[6].UpdateTestResult(TestResult.NOT_TESTED);
                                testCase.TestResultObject.TestList[6].UpdateTestDesc("Testcase is skipped", 1);
                            }
                            // ValidateTest routes this enum to ValidateSubtestEPP1, which checks
                            // the current drawn at each of those seven loads.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_8W_TC1, CoilType.MPNTA));

                        }
                    }
                    //#MP1B
                    if (ModuleHelper.potentialPower >= PPType.W7_5W)
                    {
                        // MP1B uses the W7_5W gate, as MP3 does below. The tests compare PPType
                        // values with >=, so which gates pass depends on the order in which PPType
                        // declares its members.
                        if (testCase.TestResultObject.TestList[7].m_IsSelected)
                        {
                            // Position 8 maps to TestList[7], run on MPNTB.
                            ObjComm.StartTestCase(27, 8, CoilType.MPNTB);
                            ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.MPNTB);
                            // AddStatusMsgs_MP1B has eleven elements: communication and ten loads
                            // from 192 Ω to 9.6 Ω.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1B());
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[7].UpdateTestResult(TestResult.NOT_TESTED);
                                testCase.TestResultObject.TestList[7].UpdateTestDesc("Testcase is skipped", 1);
                            }
                            // ValidateTest sends this enum to ValidateSubtestEPP2.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_15W_TC1, CoilType.MPNTB));

                        }
                    }

                    //#MP1C
                    if (ModuleHelper.potentialPower >= PPType.W5W_W7_5W)
                    {
                        // MP1C has its own gate, W5W_W7_5W, unlike MP1B and MP3, so a receiver can
                        // qualify for it while being gated out of those two, or the reverse,
                        // depending on PPType's order.
                        if (testCase.TestResultObject.TestList[8].m_IsSelected)
                        {
                            // Position 9 maps to TestList[8], run on MPNTC.
                            ObjComm.StartTestCase(27, 9, CoilType.MPNTC);
                            ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.MPNTC);
                            // AddStatusMsgs_MP1C lists ten elements, communication and nine loads
                            // from 240 Ω down to 12 Ω.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1C());
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[8].UpdateTestResult(TestResult.NOT_TESTED);
                                testCase.TestResultObject.TestList[8].UpdateTestDesc("Testcase is skipped", 1);
                            }
                            // ValidateTest sends this enum to ValidateSubtestEPP3.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_12W_TC1, CoilType.MPNTC));

                        }
                    }
                    //#MP3
                    if (ModuleHelper.potentialPower >= PPType.W7_5W)
                    {
                        // TestList[9] is the highest index read in this method, which is why the
                        // outer check needs more than nine entries.
                        if (testCase.TestResultObject.TestList[9].m_IsSelected)
                        {
                            // Position 10, coil MPNTD.
                            ObjComm.StartTestCase(27, 10, CoilType.MPNTD);
                            ObjComm.Pol_UserInteractions(TestAction.Plot_Starts, CoilType.COIL_A1);
                            ObjComm.WaitFor(500);
                            ObjComm.Pol_UserInteractions(TestAction.UserManualMsgUpdated, CoilType.MPNTD);
                            // AddStatusMsgs_MP3 holds the same eleven elements as MP1B's sequence.
                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP3());
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.TestList[9].UpdateTestResult(TestResult.NOT_TESTED);
                                testCase.TestResultObject.TestList[9].UpdateTestDesc("Testcase is skipped", 1);
                            }
                            // ValidateTest sends this enum to ValidateSubtestEPP4, whose loads and
                            // current windows match EPP2.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_15W_TC2, CoilType.MPNTD));

                        }
                    }
                }
                else
                {
                    // Non-MP1 receivers get entries 6 to 9 marked Not Applicable, whether or not
                    // they were selected.
                    for (int i = 6; i < 10; i++)
                    {
                        // No helper is added for these entries, so ValidateTest never reaches them
                        // and the NA result stays.
                        testObj.TestResultObject.TestList[i].UpdateTestResult(TestResult.NA);
                        // Applied to all four entries, 6 to 9, whether or not they were selected.
                        testObj.TestResultObject.TestList[i].UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.",-1);

                    }
                }
            }
            // Stop_Service runs on every path that returns normally; an exception thrown above
            // would skip it.
            ObjComm.Stop_Service(testObj.TestId);
            // The caller gets false on every return; outcomes are visible only in the TestList
            // entries and in the helpers held for ValidateTest.
            return retVal;
        }

        /// <summary>
        /// Validate ModuleName = TD 5_4_1_Guaranteed_power
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // Judges each captured subtest against its TestList entry. An empty helper list fails
            // the whole test case. Any exception is swallowed, so results written before the
            // exception stay as they were.
            bool retVal = false;

            // The try covers the whole loop, so a throw while handling one helper also skips every
            // helper after it, while results already written for earlier helpers stay as they are.
            try
            {

                // The empty case is the only one that writes to the test case's own result; with
                // any helper present, only the per-subtest entries change.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Helpers are visited in the order ExecuteTestcase added them, which follows
                    // TestList order. Each helper holds one CompSubtestEnum value, so it matches
                    // at most one of the ifs below.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        // A1
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_23a)
                        {
                            // Find returns the first entry with this enum. If no entry carries it,
                            // _test is null and the next line throws into the catch below, which
                            // stops every later helper.
                            QITestResult _test = testCase.TestResultObject.TestList
                                         .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_23a);

                            // NotTested at this point means the subtest was skipped during
                            // execution, and it is reported as a fail. Otherwise the subtest's
                            // steps are judged.
                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest1(_test, qIvalidationhelpers[i]);
                        }
                        //A2
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_23b)
                        {
                            // Same lookup for A2; if TestList has no Test_23b entry, _test is null
                            // and the comparison below throws into the catch.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_23b);

                            // A NotTested result is changed to fail by direct assignment rather
                            // than UpdateTestResult, so the skip description written during
                            // execution remains.
                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest2(_test, qIvalidationhelpers[i]);
                        }
                        //A3
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_23c)
                        {
                            // The A3 lookup; the rest mirrors A1.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_23c);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest3(_test, qIvalidationhelpers[i]);
                        }
                        //A4
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_23d)
                        {
                            // Both A4 branches in ExecuteTestcase record Test_23d, so this one
                            // lookup covers A4 for either receiver profile.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_23d);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest4(_test, qIvalidationhelpers[i]);
                        }
                        //A5
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_23e)
                        {

                            // The A5 lookup.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_23e);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest5(_test, qIvalidationhelpers[i]);
                        }
                        //A11
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_23f)
                        {
                            // The Test_23f entry is TestList[5], which ExecuteTestcase ran on
                            // COIL_A11.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_23f);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtest6(_test, qIvalidationhelpers[i]);
                        }


                        //MP1A 
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_8W_TC1)
                        {
                            // MP helpers exist only when ExecuteTestcase ran them for an MP1
                            // receiver whose potential power passed the gate, so for other
                            // receivers none of the four MP branches is ever taken.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_8W_TC1);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtestEPP1(_test, qIvalidationhelpers[i]);
                        }

                        //MP1B 
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_15W_TC1)
                        {
                            // The MP1B lookup.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_15W_TC1);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtestEPP2(_test, qIvalidationhelpers[i]);
                        }

                        //MP1C
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_12W_TC1)
                        {
                            // The MP1C lookup.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_12W_TC1);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtestEPP3(_test, qIvalidationhelpers[i]);
                        }

                        //MP3
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_15W_TC2)
                        {
                            // The MP3 lookup, last of the ten.
                            QITestResult _test = testCase.TestResultObject.TestList
                                       .Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_PERF_POWGUARANT_15W_TC2);

                            if (_test.TestResult == TestResult.NOT_TESTED)
                                _test.TestResult = TestResult.FAIL;
                            else
                                ValidateSubtestEPP4(_test, qIvalidationhelpers[i]);
                        }
                    }


                }
                else
                {
                    // No helpers means no subtest was run or captured, which includes the case
                    // where TestList had too few entries.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    // The description asks for a re-run; no individual TestList entry is touched
                    // on this path.
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);


                }
            }

            catch (Exception ex)
            {

            }

            // False on every path, including full success.
            return retVal;


        }

        /// <summary>
        /// Validate subtest A1
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QiPktData)
        {//23a
            // A1: receiver regulates Vr to 4.2 V, the tester steps 16 → 8 → 3.5 Ω, and Vr is
            // checked within 4.12 to 4.28 V (about ±1.9%).
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(4.2V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#23(a) : Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) ", 1);
            // wait for 2 minutes
            //set TPR to 16 Ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#23(a) : Set_TPR_to_16ohms_Load ", 2);
            // wait for 2 minutes
            //set TPR to 8 Ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#23(a) : Set_TPR_to 8ohms_Load", 3);
            // wait for 2 minutes
            //set TPR to 3.5 Ohms     
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#23(a) : Set_TPR_to 3.5ohms_Load", 4);
            //verify Rectified voltage Vr(4.2V)        
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#23(a) : Measure rectified voltage Vr after 2 minutes of placing the coil ", 5);

            // The 4.2 and 2 are the target Vr and a count passed to the phase check; a false
            // result records only the first step, as Incomplete.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 4.2, 2))
            {
                // The connection step is added before the phase search, so it remains in the
                // report even when every later step turns out Incomplete.
                testobj.AddTest(_QITestresult);
                //----------------get Power Transfer phase df---------------//
                var _samples = GetAppropiatePhasepackets(QiPktData, 3.5, 120);
                // GetAppropiatePhasepackets never returns null, so the Count test alone chooses
                // between judging the steps and the dropout branch.
                if (_samples.Count > 0)
                {
                    // Each step's stop load is the next step's load, so a step passes only when
                    // the following assertion was also sent.
                    ValidateLoad(_QITestresult1, _samples, 16, 8);

                    // Each load step is added straight after it is judged, keeping the report in
                    // ladder order 16, 8, 3.5 Ω.
                    testobj.AddTest(_QITestresult1);
                    // Passes only when both the 8 Ω and the 3.5 Ω assertions are in _samples; a
                    // missing 3.5 Ω assertion makes this step Incomplete too.
                    ValidateLoad(_QITestresult2, _samples, 8, 3.5);
                    testobj.AddTest(_QITestresult2);
                    // With the default stop load of -1, the final 3.5 Ω step passes as soon as its
                    // own assertion is found.
                    ValidateLoad(_QITestresult3, _samples, 3.5);
                    // All three load steps are in the report before the Vr step is judged.
                    testobj.AddTest(_QITestresult3);
                    //-----------------------------------------------------------------------------------------//
                    //Verify control error packets (specification section 6.3.2.1) always have value 0
                    //------------------------------------------------------------------------------------------//
                    var loadmessage = m_ObjComm.objhelper.GetloadMessage(_samples, 3.5, EloadMode.NtcStarts);
                    // Every message that prints average is reached only after the loop has taken
                    // at least one reading, so this initial 0 never appears in a result.
                    double average = 0;

                    // When the 3.5 Ω assertion is not found in _samples, the Vr step is neither
                    // judged nor added, and the subtest ends with only the connection and load
                    // steps.
                    if (loadmessage != null)
                    {
                        // Control Error packets are searched from 10 s after the final load
                        // assertion, so that the receiver has time to settle after the last step.
                        var lst = GetGarenteedpowerCEpakets(_samples, Getindexofmsgaftertime(_samples, loadmessage.dStartTime + 10));
                        // Stays null unless a reading falls inside the limits; the branches below
                        // use it to tell pass from fail.
                        QIMsg qimsg = null;

                        // Example: readings of 4.05, 4.10 and 4.15 V for the first three settled
                        // packets stop the loop at the third, and 4.15 V is reported with that
                        // packet's time.
                        for (int i = 0; i < lst.Count; i++)
                        {
                            // Vr is averaged just after each settled packet ends; the first
                            // average inside the window marks regulation and ends the search.
                            average = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, lst[i].dStopTime + 0.1, 0.02);

                            // Both bounds are inclusive, so a reading of exactly 4.12 V or 4.28 V
                            // passes; the window is 4.2 V ± 0.08 V.
                            if (average >= 4.12 && average <= 4.28)
                            {
                                qimsg = lst[i];
                                break;
                            }
                        }

                        // A non-empty list with no average in range is a fail. An empty list,
                        // meaning no settled packet after the final load, is Incomplete. In the
                        // failure text, average holds the reading for the last packet tried.
                        if (lst?.Count > 0)
                        {
                            if (qimsg == null)
                            {
                                // The voltage reported here is the reading for the last packet in
                                // lst, not the one that came closest to 4.2 V.
                                _QITestresult4.UpdateTestResult(TestResult.FAIL);
                                _QITestresult4.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.12V ~ 4.28V]", -1);
                            }
                            else
                            {
                                _QITestresult4.UpdateTestResult(TestResult.PASS);
                                // The time printed is the packet's stop time plus 0.01 s, while
                                // the reading itself started 0.1 s after that stop.
                                _QITestresult4.UpdateTestDesc("TPR regulated Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.12V ~ 4.28V], Measured time is: " + ModuleHelper.FormatTime(qimsg.dStopTime + 0.01), -1);

                            }
                        }
                        else
                        {
                            // Incomplete rather than fail: no Control Error of -1, 0 or +1
                            // appeared from 10 s after the last load onward, so no Vr reading was
                            // taken at all.
                            _QITestresult4.UpdateTestDesc("DUT could not regulate voltage and control error value were not in limits", -1);
                            _QITestresult4.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                        // Added for both the judged outcomes and the Incomplete one.
                        testobj.AddTest(_QITestresult4);
                    }

                }
                else
                {
                    // An empty sample list means no long enough phase followed the final load.
                    _QITestresult4.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    // Only the Vr step is added here; the three load steps are never judged on
                    // this path.
                    _QITestresult4.UpdateTestResult(TestResult.INCOMPLETE);
                    testobj.AddTest(_QITestresult4);

                }
            }
            else
            {
                // Only the connection step is recorded, as Incomplete; the load and Vr steps are
                // never added to testobj.
                _QITestresult.UpdateTestResult(TestResult.INCOMPLETE);
                _QITestresult.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 4.2V ", -1);
                testobj.AddTest(_QITestresult);
            }
            // Always false; callers read the steps added to testobj.
            return retVal;

        }

        /// <summary>
        /// Validate subtest A2
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QiPktData)
        { //23b
            // A2: Vr 7 V, loads 16 → 8.7 Ω, and Vr checked within 6.86 to 7.14 V (±2%).
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(7V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#23(b) : Establish_Communication_with_BSUT_and_Regulate_Vr(7V) ", 1);
            // wait for 2 minutes
            //set TPR to 16 Ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#23(b) : Set_TPR_to_16ohms_Load ", 2);
            //set TPR to 8.7 Ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#23(b) : Set_TPR_to 8.7ohms_Load", 3);
            //verify Rectified voltage Vr(7V)        
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#23(b) : Measure rectified voltage Vr after 2 minutes of placing the coil ", 4);

            // Target 7 V for A2, with the same count of 2 as A1.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 7, 2))
            {
                // Added before the phase search, as in A1.
                testobj.AddTest(_QITestresult);
                //----------------get Power Transfer phase df---------------//
                var _samples = GetAppropiatePhasepackets(QiPktData, 8.7, 120);
                // Empty means either the 8.7 Ω assertion was never sent or no Power Transfer phase
                // of at least 108 s contained a packet after it.
                if (_samples.Count > 0)
                {
                    // Passes only when both the 16 Ω and 8.7 Ω assertions are in _samples.
                    ValidateLoad(_QITestresult1, _samples, 16, 8.7, CoilType.Coil_A2);

                    testobj.AddTest(_QITestresult1);
                    // The stop load is -1, so 8.7 Ω is the final step with nothing after it to
                    // check.
                    ValidateLoad(_QITestresult2, _samples, 8.7, -1, CoilType.Coil_A2);

                    testobj.AddTest(_QITestresult2);

                    //-----------------------------------------------------------------------------------------//
                    //Verify control error packets (specification section 6.3.2.1) always have value 0
                    //------------------------------------------------------------------------------------------//
                    var loadmessage = m_ObjComm.objhelper.GetloadMessage(_samples, 8.7, EloadMode.NtcStarts);
                    // Printed only after at least one reading, as in A1, so the 0 never reaches a
                    // result.
                    double average = 0;
                    if (loadmessage != null)
                    {
                        // Settled packets are searched from 10 s after the 8.7 Ω assertion; for an
                        // assertion starting at 42.0 s, the search begins at the first message
                        // starting at or after 52.0 s.
                        var lst = GetGarenteedpowerCEpakets(_samples, Getindexofmsgaftertime(_samples, loadmessage.dStartTime + 10));
                        QIMsg qimsg = null;

                        for (int i = 0; i < lst.Count; i++)
                        {
                            // Each reading averages 0.02 s starting 0.1 s after the packet's stop
                            // time, the same sampling as A1.
                            average = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, lst[i].dStopTime + 0.1, 0.02);

                            // 7 V ± 0.14 V, which is 2% of the target.
                            if (average >= 6.86 && average <= 7.14)
                            {
                                qimsg = lst[i];
                                break;
                            }
                        }

                        // lst cannot be null here, since GetGarenteedpowerCEpakets always returns
                        // its list and the loop above has already read Count; the test only asks
                        // whether it has entries.
                        if (lst?.Count > 0)
                        {
                            if (qimsg == null)
                            {
                                _QITestresult3.UpdateTestResult(TestResult.FAIL);
                                // Reports the last reading tried, for example 6.70 V when every
                                // settled packet reads low.
                                _QITestresult3.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [6.86V ~7.14V]", -1);
                            }
                            else
                            {
                                _QITestresult3.UpdateTestResult(TestResult.PASS);
                                // Reports the first in-range reading and the time 0.01 s after its
                                // packet's stop.
                                _QITestresult3.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [6.86V ~ 7.14V], Measured time is: " + ModuleHelper.FormatTime(qimsg.dStopTime + 0.01), -1);

                            }
                        }
                        else
                        {
                            // Incomplete when no Control Error of -1, 0 or +1 followed the final
                            // load by 10 s or more.
                            _QITestresult3.UpdateTestDesc("DUT could not regulate voltage and control error value were not in limits ", -1);
                            _QITestresult3.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                        // Not reached when the 8.7 Ω assertion is missing from _samples, so in
                        // that case the report has no Vr step.
                        testobj.AddTest(_QITestresult3);
                    }
                }
                else
                {
                    // Reached when the phase was too short or the 8.7 Ω assertion never appeared;
                    // only the Vr step is added.
                    _QITestresult3.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    _QITestresult3.UpdateTestResult(TestResult.INCOMPLETE);
                    testobj.AddTest(_QITestresult3);

                }
            }

            else
            {
                // The connection check failed; only the first step is recorded, as Incomplete.
                _QITestresult.UpdateTestResult(TestResult.INCOMPLETE);
                _QITestresult.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 7V ", -1);
                testobj.AddTest(_QITestresult);
            }

            return retVal;

        }

        /// <summary>
        /// Validate subtest A3
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QiPktData)
        {//23c
            // A3: Vr 4.2 V, loads 64 → 32 → 16 → 10 Ω, and Vr checked within 4.12 to 4.28 V.
            bool retVal = false;

            //Establish communication with BSUT and Regulate Vr(4.2V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#23(c) : Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V) ", 1);
            // wait for 2 minutes
            //set TPR to 64 Ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to_64ohms_Load ", 2);
            //set TPR to 32 Ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to 32ohms_Load", 3);
            //set TPR to 16 Ohms     
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to 16ohms_Load", 4);
            //set TPR to 10 Ohms    
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#23(c) : Set_TPR_to 10ohms_Load", 5);
            //verify Rectified voltage Vr(4.2V)        
            QITestResult _QITestresult5 = new QITestResult("TD 5_4_1_#23(c) : Measure rectified voltage Vr after 2 minutes of placing the coil ", 6);
            // Target 4.2 V, as in A1, with a four-step load ladder.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 4.2, 2))
            {
                // Added first so it heads the subtest's steps.
                testobj.AddTest(_QITestresult);
                //----------------get Power Transfer phase df---------------//
                var _samples = GetAppropiatePhasepackets(QiPktData, 10, 120);
                // _samples comes from a phase lasting at least 108 s that contains a packet after
                // the 10 Ω assertion.
                if (_samples.Count > 0)
                {
                    // 64 → 32 Ω. Each step names the next load as its stop load, so one missing
                    // later assertion also turns the step before it Incomplete.
                    ValidateLoad(_QITestresult1, _samples, 64, 32, CoilType.Coil_A3);

                    testobj.AddTest(_QITestresult1);
                    // 32 → 16 Ω.
                    ValidateLoad(_QITestresult2, _samples, 32, 16, CoilType.Coil_A3);

                    testobj.AddTest(_QITestresult2);
                    // 16 → 10 Ω.
                    ValidateLoad(_QITestresult3, _samples, 16, 10, CoilType.Coil_A3);

                    testobj.AddTest(_QITestresult3);
                    // 10 Ω is the final load, so only its own assertion is needed.
                    ValidateLoad(_QITestresult4, _samples, 10, -1, CoilType.Coil_A3);

                    testobj.AddTest(_QITestresult4);

                    //-----------------------------------------------------------------------------------------//
                    //Verify control error packets (specification section 6.3.2.1) always have value 0
                    //------------------------------------------------------------------------------------------//
                    var loadmessage = m_ObjComm.objhelper.GetloadMessage(_samples, 10, EloadMode.NtcStarts);
                    double average = 0;

                    if (loadmessage != null)
                    {
                        // The search starts 10 s after the 10 Ω assertion.
                        var lst = GetGarenteedpowerCEpakets(_samples, Getindexofmsgaftertime(_samples, loadmessage.dStartTime + 10));
                        QIMsg qimsg = null;

                        for (int i = 0; i < lst.Count; i++)
                        {
                            // The same 0.1 s offset and 0.02 s window as A1.
                            average = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, lst[i].dStopTime + 0.1, 0.02);

                            // 4.2 V ± 0.08 V, bounds inclusive.
                            if (average >= 4.12 && average <= 4.28)
                            {
                                qimsg = lst[i];
                                break;
                            }
                        }

                        if (lst?.Count > 0)
                        {
                            if (qimsg == null)
                            {
                                _QITestresult5.UpdateTestResult(TestResult.FAIL);
                                // Reports the last reading tried.
                                _QITestresult5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.12V ~ 4.28]", -1);
                            }
                            else
                            {
                                _QITestresult5.UpdateTestResult(TestResult.PASS);
                                // Reports the passing reading with the time 0.01 s after its
                                // packet's stop.
                                _QITestresult5.UpdateTestDesc("TPR regulated Rectified voltage Vr to 4.2V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.12V ~ 4.28V], Measured at: " + ModuleHelper.FormatTime(qimsg.dStopTime + 0.01), -1);

                            }
                        }
                        else
                        {
                            // No settled Control Error after the final load.
                            _QITestresult5.UpdateTestDesc("DUT could not regulate voltage and control error value were not in limits", -1);
                            _QITestresult5.UpdateTestResult(TestResult.INCOMPLETE);

                        }
                        // Skipped when the 10 Ω assertion is not in _samples.
                        testobj.AddTest(_QITestresult5);
                    }
                }
                else
                {
                    // Dropout or short phase: only the Vr step is added, as Incomplete.
                    _QITestresult5.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    _QITestresult5.UpdateTestResult(TestResult.INCOMPLETE);
                    testobj.AddTest(_QITestresult5);

                }

            }
            else
            {
                // If the communication check fails, the first step is recorded with whatever state
                // the check left it in, and the Vr step is marked fail.
                testobj.AddTest(_QITestresult); 
                _QITestresult5.UpdateTestResult(TestResult.FAIL);
                _QITestresult5.UpdateTestDesc("Tester Could not establish Communication after full load.verify setup and re-run.", -1);
                testobj.AddTest(_QITestresult5);
                // Returns early; the normal path below also returns false, so callers see no
                // difference in the return value.
                return false;
            }
            return retVal;

        }

        /// <summary>
        /// Validate subtest A4
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtest4(QITestResult testobj, QIvalidationhelper QiPktData)
        { //23d
            // A4: Vr 7.5 V, loads 127 → 75 Ω, and Vr checked within 7.35 to 7.65 V (±2%).
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(7.5V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#23(d) : Establish_Communication_with_BSUT_and_Regulate_Vr(7.5V) ", 1);
            //set TPR to 127 Ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#23(d) : Set_TPR_to_127ohms_Load ", 2);
            //set TPR to 75 Ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#23(d) : Set_TPR_to 75ohms_Load", 3);
            //verify Rectified voltage Vr(7.5V)        
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#23(d) : Measure rectified voltage Vr(7.5v) after 2 minutes of placing the coil ", 4);
            // Target 7.5 V for A4.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 7.5, 2))
            {
                // The connection step is added first.
                testobj.AddTest(_QITestresult);
                //----------------get Power Transfer phase df---------------//

                var _samples = GetAppropiatePhasepackets(QiPktData, 75, 120);
                // Empty when the 75 Ω assertion is missing or no phase of at least 108 s followed
                // it.
                if (_samples.Count > 0)
                {
                    // 127 → 75 Ω passes only with both assertions present.
                    ValidateLoad(_QITestresult1, _samples, 127, 75, CoilType.Coil_A4);

                    testobj.AddTest(_QITestresult1);
                    // 75 Ω is the final load.
                    ValidateLoad(_QITestresult2, _samples, 75, -1, CoilType.Coil_A4);

                    testobj.AddTest(_QITestresult2);
                    //-----------------------------------------------------------------------------------------//
                    //Verify control error packets (specification section 6.3.2.1) always have value 0
                    //------------------------------------------------------------------------------------------//
                    var loadmessage = m_ObjComm.objhelper.GetloadMessage(_samples, 75, EloadMode.NtcStarts);
                    double average = 0;
                    // Unlike A1 to A3, a missing 75 Ω assertion here still reports the Vr step:
                    // the else branch below marks it fail with a communication message and returns
                    // early.
                    if (loadmessage != null)
                    {
                        // The search starts 10 s after the 75 Ω assertion.
                        var lst = GetGarenteedpowerCEpakets(_samples, Getindexofmsgaftertime(_samples, loadmessage.dStartTime + 10));
                        QIMsg qimsg = null;

                        for (int i = 0; i < lst.Count; i++)
                        {
                            average = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, lst[i].dStopTime + 0.1, 0.02);

                            // 7.5 V ± 0.15 V, bounds inclusive.
                            if (average >= 7.35 && average <= 7.65)
                            {
                                qimsg = lst[i];
                                break;
                            }
                        }

                        if (lst?.Count > 0)
                        {
                            if (qimsg == null)
                            {
                                _QITestresult3.UpdateTestResult(TestResult.FAIL);
                                // Reports the last reading tried.
                                _QITestresult3.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [7.35V ~7.65V]", -1);
                            }
                            else
                            {
                                _QITestresult3.UpdateTestResult(TestResult.PASS);
                                // The pass text joins the time straight after the limits, with no
                                // label between them.
                                _QITestresult3.UpdateTestDesc("TPR regulated Rectified voltage Vr to 7.5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [7.35V ~ 7.65V]" + ModuleHelper.FormatTime(qimsg.dStopTime + 0.01), -1);
                            }
                        }
                        else
                        {
                            // Incomplete when no settled Control Error followed the final load.
                            _QITestresult3.UpdateTestDesc("DUT could not regulate voltage and control error value were not in limits", -1);
                            _QITestresult3.UpdateTestResult(TestResult.INCOMPLETE);
                        }

                    }
                    else
                    {
                        _QITestresult3.UpdateTestResult(TestResult.FAIL);
                        _QITestresult3.UpdateTestDesc("Tester Could not establish Communication.verify setup and re-run.", -1);
                        testobj.AddTest(_QITestresult3);
                        // Returns before the shared AddTest below, because this branch already
                        // added the step.
                        return false;
                    }
                    // Added for the pass, fail and Incomplete outcomes of the loop above.
                    testobj.AddTest(_QITestresult3);
                }
                else
                {
                    // The phase was too short or the 75 Ω assertion never appeared.
                    _QITestresult3.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    _QITestresult3.UpdateTestResult(TestResult.INCOMPLETE);
                    testobj.AddTest(_QITestresult3);

                }

            }
            else
            {
                // The connection step is added with whatever state ValidateBSUT_PTC left it in,
                // followed by the Vr step as fail.
                testobj.AddTest(_QITestresult);
                _QITestresult3.UpdateTestResult(TestResult.FAIL);
                _QITestresult3.UpdateTestDesc("Tester Could not establish Communication after applying full load.verify setup and re-run.", -1);
                testobj.AddTest(_QITestresult3);
            }
            return retVal;

        }

        /// <summary>
        /// Validate subtest A5
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtest5(QITestResult testobj, QIvalidationhelper QiPktData)
        { //23e
            // A5: Vr 5 V, loads 16 → 8 → 5 Ω, and Vr checked within 4.9 to 5.1 V (±2%).
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(5V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#23(e) : Establish_Communication_with_BSUT_and_Regulate_Vr(5V) ", 1);
            // wait for 2 minutes
            //set TPR to 16 Ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#23(e) : Set_TPR_to_16ohms_Load ", 2);
            // wait for 2 minutes
            //set TPR to 8 Ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#23(e) : Set_TPR_to 8ohms_Load", 3);
            // wait for 2 minutes
            //set TPR to 5 Ohms     
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#23(e) : Set_TPR_to 5ohms_Load", 4);
            //verify Rectified voltage Vr(5V)        
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#23(e) : Measure rectified voltage Vr(5V) after 2 minutes of placing the coil ", 5);

            // Target 5 V for A5.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 5, 2))
            {
                testobj.AddTest(_QITestresult);
                //----------------get Power Transfer phase df---------------//
                var _samples = GetAppropiatePhasepackets(QiPktData, 5, 120);
                // Empty when no phase of at least 108 s followed the 5 Ω assertion.
                if (_samples.Count > 0)
                {
                    // 16 → 8 Ω.
                    ValidateLoad(_QITestresult1, _samples, 16, 8, CoilType.Coil_A5);

                    testobj.AddTest(_QITestresult1);
                    // 8 → 5 Ω.
                    ValidateLoad(_QITestresult2, _samples, 8, 5, CoilType.Coil_A5);

                    testobj.AddTest(_QITestresult2);
                    // 5 Ω is the final load.
                    ValidateLoad(_QITestresult3, _samples, 5, -1, CoilType.Coil_A5);

                    testobj.AddTest(_QITestresult3);

                    //-----------------------------------------------------------------------------------------//
                    //Verify control error packets (specification section 6.3.2.1) always have value 0
                    //------------------------------------------------------------------------------------------//
                    var loadmessage = m_ObjComm.objhelper.GetloadMessage(_samples, 5, EloadMode.NtcStarts);
                    double average = 0;
                    if (loadmessage != null)
                    {
                        // The search starts 10 s after the 5 Ω assertion.
                        var lst = GetGarenteedpowerCEpakets(_samples, Getindexofmsgaftertime(_samples, loadmessage.dStartTime + 10));
                        QIMsg qimsg = null;

                        for (int i = 0; i < lst.Count; i++)
                        {
                            average = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, lst[i].dStopTime + 0.1, 0.02);

                            // 5 V ± 0.1 V, bounds inclusive.
                            if (average >= 4.9 && average <= 5.1)
                            {
                                qimsg = lst[i];
                                break;
                            }
                        }

                        if (lst?.Count > 0)
                        {
                            if (qimsg == null)
                            {
                                _QITestresult4.UpdateTestResult(TestResult.FAIL);
                                // Reports the last reading tried.
                                _QITestresult4.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.9V ~5.1V]", -1);
                            }
                            else
                            {
                                _QITestresult4.UpdateTestResult(TestResult.PASS);
                                _QITestresult4.UpdateTestDesc("TPR regulated Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.9V ~ 5.1V], Measured at: " + ModuleHelper.FormatTime(qimsg.dStopTime + 0.01), -1);
                            }
                        }
                        else
                        {
                            // No settled Control Error after the final load.
                            _QITestresult4.UpdateTestDesc("DUT could not regulate voltage and control error value were not in limits", -1);
                            _QITestresult4.UpdateTestResult(TestResult.INCOMPLETE);

                        }
                    }


                    // Added even when the 5 Ω assertion was not found in _samples; then the Vr
                    // step goes into the report with the result it was created with, never judged.
                    testobj.AddTest(_QITestresult4);
                }
                else
                {
                    // Dropout branch; only the Vr step is added.
                    _QITestresult4.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    _QITestresult4.UpdateTestResult(TestResult.INCOMPLETE);
                    testobj.AddTest(_QITestresult4);

                }
            }
            else
            {
                // Connection failed: the first step is added as ValidateBSUT_PTC left it, then the
                // Vr step as fail.
                testobj.AddTest(_QITestresult);
                _QITestresult4.UpdateTestResult(TestResult.FAIL);
                _QITestresult4.UpdateTestDesc("Tester Could not establish Communication at full load.verify setup and re-run.", -1);
                testobj.AddTest(_QITestresult4);
                return false;
            }
            return retVal;
        }

        /// <summary>
        /// Validate subtest A11
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtest6(QITestResult testobj, QIvalidationhelper QiPktData)
        { //23f
            // A11: same loads and limits as A5, but the final load must be followed by at least
            // 270 s of Power Transfer Phase, not 108 s.
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(5V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#23(f) : Establish_Communication_with_BSUT_and_Regulate_Vr(5V) ", 1);
            // wait for 2 minutes
            //set TPR to 16 Ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#23(f) : Set_TPR_to_16ohms_Load ", 2);
            // wait for 2 minutes
            //set TPR to 8 Ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#23(f) : Set_TPR_to 8ohms_Load", 3);
            // wait for 2 minutes
            //set TPR to 5 Ohms     
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#23(f) : Set_TPR_to 5ohms_Load", 4);
            //verify Rectified voltage Vr(5V)        
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#23(f) : Measure rectified voltage Vr(5V) after 5 minutes of placing the coil ", 5);

            // Same 5 V target and count as A5.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 5, 2))
            {
                testobj.AddTest(_QITestresult);
                //----------------get Power Transfer phase df---------------//
                var _samples = GetAppropiatePhasepackets(QiPktData, 5, 300);
                // With 300 s requested, a phase of 269 s after the 5 Ω assertion gives an empty
                // list and the Incomplete branch below; 270 s or more is enough.
                if (_samples.Count > 0)
                {
                    // The same 16 → 8 → 5 Ω ladder as A5; the coil argument here is COIL_A11.
                    ValidateLoad(_QITestresult1, _samples, 16, 8, CoilType.COIL_A11);

                    testobj.AddTest(_QITestresult1);
                    ValidateLoad(_QITestresult2, _samples, 8, 5, CoilType.COIL_A11);

                    testobj.AddTest(_QITestresult2);
                    ValidateLoad(_QITestresult3, _samples, 5, -1, CoilType.COIL_A11);

                    testobj.AddTest(_QITestresult3);

                    //-----------------------------------------------------------------------------------------//
                    //Verify control error packets (specification section 6.3.2.1) always have value 0
                    //------------------------------------------------------------------------------------------//
                    var loadmessage = m_ObjComm.objhelper.GetloadMessage(_samples, 5, EloadMode.NtcStarts);
                    double average = 0;
                    if (loadmessage != null)
                    {
                        // The search starts 10 s after the 5 Ω assertion, as in the other base
                        // subtests.
                        var lst = GetGarenteedpowerCEpakets(_samples, Getindexofmsgaftertime(_samples, loadmessage.dStartTime + 10));
                        QIMsg qimsg = null;

                        for (int i = 0; i < lst.Count; i++)
                        {
                            average = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, lst[i].dStopTime + 0.1, 0.02);

                            // The same 4.9 to 5.1 V limits as A5.
                            if (average >= 4.9 && average <= 5.1)
                            {
                                qimsg = lst[i];
                                break;
                            }
                        }

                        if (lst?.Count > 0)
                        {
                            if (qimsg == null)
                            {
                                _QITestresult4.UpdateTestResult(TestResult.FAIL);
                                // Reports the last reading tried.
                                _QITestresult4.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.9V ~5.1V]", -1);
                            }
                            else
                            {
                                _QITestresult4.UpdateTestResult(TestResult.PASS);
                                _QITestresult4.UpdateTestDesc("TPR regulated Rectified voltage Vr to 5V, Measured regulated Voltage is " + ModuleHelper.FormatVolt(average) + " Limits [4.9V ~ 5.1V], measured at" + ModuleHelper.FormatTime(qimsg.dStopTime + 0.01), -1);
                            }
                        }
                        else
                        {
                            // No settled Control Error after the final load.
                            _QITestresult4.UpdateTestDesc("DUT could not regulate voltage and control error value were not in limits", -1);
                            _QITestresult4.UpdateTestResult(TestResult.INCOMPLETE);

                        }
                    }

                    else
                    {
                        // A missing 5 Ω assertion inside _samples is a fail here and returns
                        // early, as in A4.
                        _QITestresult4.UpdateTestResult(TestResult.FAIL);
                        _QITestresult4.UpdateTestDesc("Tester Could not establish Communication.verify setup and re-run.", -1);
                        testobj.AddTest(_QITestresult4);
                        return false;
                    }

                    // Added after any of the loop's outcomes.
                    testobj.AddTest(_QITestresult4);
                }
                else
                {
                    // Reached when no phase of at least 270 s followed the 5 Ω assertion.
                    _QITestresult4.UpdateTestDesc("BSUT detacahed abruptly and tester unable to monitor for 2 minutes", -1);
                    _QITestresult4.UpdateTestResult(TestResult.INCOMPLETE);
                    testobj.AddTest(_QITestresult4);

                }
            }
            else
            {
                // Connection failed: the first step, then the Vr step as fail.
                testobj.AddTest(_QITestresult);
                _QITestresult4.UpdateTestResult(TestResult.FAIL);
                _QITestresult4.UpdateTestDesc("Tester Could not establish Communication.verify setup and re-run.", -1);
                testobj.AddTest(_QITestresult4);
                return false;
            }

            return retVal;
        }

        /// <summary>
        /// Validate subtest MP1A
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtestEPP1(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // MP1A: Vr 5.8 V with seven load steps from 84 down to 4.2 Ω. Each step checks the
            // current 1 s after its assertion against Vr / R ± 0.06 A. Control Error results
            // between steps and a final Vr check within 5.51 to 6.09 V (±5%) follow.
            bool retVal = false;
            
            // The second constructor argument numbers the steps 1 to 15 in the order they are
            // declared: connection, seven loads, Vr, then six Control Error checks.
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#MP1A : Establish_Communication_with_BSUT_and_Regulate_Vr(5.8V) ", 1);
            // wait for 2 minutes
            //verify 84 ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#MP1A : Set_TPR_to_84ohms_Load ", 2);
            //verify 42ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#MP1A : Set_TPR_to 42ohms_Load", 3);
            //verify 24 Ohms  
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#MP1A : Set_TPR_to 24ohms_Load", 4);
            //verify 11 Ohms
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#MP1A : Set_TPR_to 11ohms_Load", 5);
            //verify 6.8 Ohms    
            QITestResult _QITestresult5 = new QITestResult("TD 5_4_1_#MP1A : Set_TPR_to 6.8ohms_Load", 6);
            //verify 5.1 Ohms
            QITestResult _QITestresult6 = new QITestResult("TD 5_4_1_#MP1A : Set_TPR_to 5.1ohms_Load", 7);
            //verify 4.2 Ohms (specification section 5.4.1 test step 49)
            QITestResult _QITestresult7 = new QITestResult("TD 5_4_1_#MP1A : Set_TPR_to 4.2ohms_Load", 8);
            //verify rectified voltage Vr        
            QITestResult _QITestresult8 = new QITestResult("TD 5_4_1_#MP1A : Measured rectified voltage Vr", 9);
            // verify control error packets
            QITestResult _QITestresult9 = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 10);
            // verify control error packets            
            QITestResult _QITestresult10 = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 11);
            // verify control error packets
            QITestResult _QITestresult11 = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 12);
            // verify control error packets
            QITestResult _QITestresult12 = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 13);
            // verify control error packets
            QITestResult _QITestresult13 = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 14);
            // verify control error packets
            QITestResult _QITestresult14 = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 15);


            // Unlike the base subtests, the count passed here is 5.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 5.8, 5))
            {
                // Added before the phase lookup, so it is already in the report if PT turns out
                // null.
                testobj.AddTest(_QITestresult);
                // The Power Transfer Phase is looked up within the given index bounds. Control
                // Error packets between consecutive load assertions are taken from it.
                var PT = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 70);

                // Without a Power Transfer phase none of the load or Control Error steps are
                // judged.
                if (PT != null)
                {
                    // The MP subtests search the full assertion list rather than a trimmed sample
                    // list. The first search passes no preceding load, and every later one passes
                    // the load of the step before it.
                    var _assMsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 84, EloadMode.NtcStarts);
                    //verify 84 ohms
                    if (_assMsg != null)
                    {
                        // In spite of the name, this is current from the current channel, averaged
                        // over 0.5 s starting 1 s after the load assertion. The reported power is
                        // this current multiplied by Vr.
                        double startwatts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg.dStartTime + 1, 0.5);
                        // The same 1 s offset and 0.5 s window as the current, so the reported
                        // power pairs readings taken over one interval.
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg.dStartTime + 1, 0.5);
                       
                        // 5.8 / 84 ≈ 0.069 A; the window 0.01 to 0.13 A is about ±0.06 A around
                        // it. The steps below use the same ±0.06 A rule, for example 5.8 / 4.2 ≈
                        // 1.38 A against 1.32 to 1.44 A.
                        if (startwatts > 0.01 && startwatts < 0.13)
                        {
                            _QITestresult1.UpdateTestResult(TestResult.PASS);
                            // The reported power is current times Vr; 0.07 A at 5.8 V prints about
                            // 0.41 W.
                            _QITestresult1.UpdateTestDesc("TPR_MP1A Switched its load to 84ohms. Measured power is :" + ModuleHelper.FormatPower(startwatts*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult1.UpdateTestResult(TestResult.FAIL);
                            // The "##.##" format drops the leading zero, so 0.12 A prints as .12
                            // and a reading that rounds to zero prints as nothing; the later steps
                            // use "#0.##", which keeps the zero.
                            _QITestresult1.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + startwatts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg.dStartTime + 1)+", Expected [0.01A ~ 0.13A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult1.UpdateTestResult(TestResult.FAIL);
                        // A missing 84 Ω assertion fails this step but does not stop the method.
                        _QITestresult1.UpdateTestDesc("TPR_MP1A could not switched its load to 84ohms.verify setup and re-run.", -1);
                    }
                    // Added whatever the outcome.
                    testobj.AddTest(_QITestresult1);
                    //verify 42ohms
                    var _assMsg2 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42, EloadMode.NtcStarts, 84);
                    // 42 Ω is searched with 84 as the preceding load.
                    if (_assMsg2 != null)
                    {
                        // 5.8 / 42 ≈ 0.138 A lies inside the 0.07 to 0.198 A window below.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg2.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg2.dStartTime + 1, 0.5);
                       
                        // Strict bounds, so a reading of exactly 0.07 A or 0.198 A fails.
                        if (Watts > 0.07 && Watts < 0.198)
                        {
                            _QITestresult2.UpdateTestResult(TestResult.PASS);
                            _QITestresult2.UpdateTestDesc("TPR_MP1A Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult2.UpdateTestResult(TestResult.FAIL);
                            // "#0.##" keeps the leading zero, so 0.05 A prints as 0.05.
                            _QITestresult2.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("#0.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1)+", Expected [0.07A ~ 0.198A]", -1);

                        }
                    }
                    else
                    {
                        _QITestresult2.UpdateTestResult(TestResult.FAIL);
                        _QITestresult2.UpdateTestDesc("TPR_MP1A could not switched its load to 42ohms.verify setup and re-run.", -1);
                    }
                    // The Control Error check that follows reads the message indexes of both the
                    // 84 Ω and 42 Ω assertions. If either was not found, that read throws,
                    // ValidateTest's catch ends validation from this point, and this subtest keeps
                    // only the steps added so far.
                    testobj.AddTest(_QITestresult2);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult9, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg.iMsgInd, _assMsg2.iMsgInd), 5.8);

                    //verify 24 ohms
                    var _assMsg3 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 24, EloadMode.NtcStarts, 42);
                    // 24 Ω is searched with 42 as the preceding load; the later searches pass 24,
                    // 11, 6.8 and 5.1 in turn.
                    if (_assMsg3 != null)
                    {
                        // 5.8 / 24 ≈ 0.242 A, and 0.181 to 0.301 A is that value ± 0.06 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg3.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg3.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.181 && Watts < 0.301)
                        {
                            _QITestresult3.UpdateTestResult(TestResult.PASS);
                            _QITestresult3.UpdateTestDesc("TPR_1A Switched its load to 24ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult3.UpdateTestResult(TestResult.FAIL);
                            _QITestresult3.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("#0.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1) + ", Expected [0.181A ~ 0.301A]", -1);
                        }
                    }

                    else
                    {
                        _QITestresult3.UpdateTestResult(TestResult.FAIL);
                        _QITestresult3.UpdateTestDesc("TPR_MP1A could not switched its load to 24ohms.verify setup and re-run.", -1);
                    }
                    // The 24 Ω step is in the report before the Control Error check between the 42
                    // and 24 Ω assertions runs.
                    testobj.AddTest(_QITestresult3);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult10, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg2.iMsgInd, _assMsg3.iMsgInd), 5.8);
                    //verify 11 ohms
                    var _assMsg4 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 11, EloadMode.NtcStarts, 24);
                    if (_assMsg4 != null)
                    {
                        // 5.8 / 11 ≈ 0.527 A, within 0.467 to 0.587 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg4.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg4.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.467 && Watts < 0.587)
                        {
                            _QITestresult4.UpdateTestResult(TestResult.PASS);
                            _QITestresult4.UpdateTestDesc("TPR_MP1A Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult4.UpdateTestResult(TestResult.FAIL);
                            _QITestresult4.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("#0.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1) + ", Expected [0.467A ~ 0.587A]", -1);
                       }
                    }
                    else
                    {
                        _QITestresult4.UpdateTestResult(TestResult.FAIL);
                        _QITestresult4.UpdateTestDesc("TPR_MP1A could not switched its load to 11ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult4);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult11, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg3.iMsgInd, _assMsg4.iMsgInd), 5.8);
                    //verify 6.8 ohms
                    var _assMsg5 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 6.8, EloadMode.NtcStarts, 11);
                    if (_assMsg5 != null)
                    {
                        // 5.8 / 6.8 ≈ 0.853 A, checked against 0.792 to 0.912 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg5.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg5.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.792 && Watts < 0.912)
                        {
                            _QITestresult5.UpdateTestResult(TestResult.PASS);
                            _QITestresult5.UpdateTestDesc("TPR_MP1A Switched its load to 6.8ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult5.UpdateTestResult(TestResult.FAIL);
                            _QITestresult5.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("#0.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1)+", Expected [0.792A ~ 0.912A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult5.UpdateTestResult(TestResult.FAIL);
                        _QITestresult5.UpdateTestDesc("TPR_MP1A could not switched its load to 6.8ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult5);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult12, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg4.iMsgInd, _assMsg5.iMsgInd), 5.8);
                    //verify 5.1 ohms
                    var _assMsg6 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 5.1, EloadMode.NtcStarts, 6.8);
                    if (_assMsg6 != null)
                    {
                        // 5.8 / 5.1 ≈ 1.137 A, checked against 1.07 to 1.19 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg6.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg6.dStartTime + 1, 0.5);
                       
                        if (Watts > 1.07 && Watts < 1.19)
                        {
                            _QITestresult6.UpdateTestResult(TestResult.PASS);
                            _QITestresult6.UpdateTestDesc("TPR_1A Switched its load to 5.1ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult6.UpdateTestResult(TestResult.FAIL);
                            _QITestresult6.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("#0.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1) + ", Expected [1.07A ~ 1.19A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult6.UpdateTestResult(TestResult.FAIL);
                        _QITestresult6.UpdateTestDesc("TPR_MP1A could not switched its load to 5.1ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult6);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult13, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg5.iMsgInd, _assMsg6.iMsgInd), 5.8);
                    //verify 4.2 ohms (specification section 5.4.1 test step 49)
                    var _assMsg7 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 4.2, EloadMode.NtcStarts, 5.1);
                    if (_assMsg7 != null)
                    {
                        // The last load draws the most current, 5.8 / 4.2 ≈ 1.381 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg7.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg7.dStartTime + 1, 0.5);
                       
                        if (Watts > 1.32 && Watts < 1.44)
                        {
                            _QITestresult7.UpdateTestResult(TestResult.PASS);
                            _QITestresult7.UpdateTestDesc("TPR_MP1A Switched its load to 4.2ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*Rectifiedvoltage)+ "Measured time:" + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult7.UpdateTestResult(TestResult.FAIL);
                            _QITestresult7.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("#0.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1)+", Expected [1.32A ~ 1.44A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult7.UpdateTestResult(TestResult.FAIL);
                        _QITestresult7.UpdateTestDesc("TPR_MP1A could not switched its load to 4.2ohms.verify setup and re-run.", -1);
                    }
                    // The Control Error check between 5.1 and 4.2 Ω is the last of six, each
                    // filling its own result object.
                    testobj.AddTest(_QITestresult7);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult14, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg6.iMsgInd, _assMsg7.iMsgInd), 5.8);
                   
                    // Only compared and never printed, so the initial 0 has no visible effect.
                    double _recytvoltage = 0;
                
                    // The final Vr check needs a zero-valued Control Error after the last load
                    // assertion, then averages Vr over 0.1 s taken 5 s after that assertion. If no
                    // such packet is found the step is Incomplete.
                    if (_assMsg7 != null)
                    {
                        // Searches allmgs, the whole capture, from the final assertion's message
                        // index onward, instead of the Power Transfer phase used by the Control
                        // Error checks.
                        QIMsg _cemsg = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, _assMsg7.iMsgInd);
                        if (_cemsg != null)
                        {
                            // For an assertion starting at 200.0 s, Vr is averaged over 0.1 s from
                            // 205.0 s.
                            _recytvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg7.dStartTime + 5, 0.1);
                            // 5.8 V ± 0.29 V, which is ±5%.
                            if (_recytvoltage < 5.51 || _recytvoltage > 6.09)
                            {
                                // Unlike the base subtests, the failure text carries no measured
                                // value.
                                _QITestresult8.UpdateTestDesc("BSUT failed to regulate voltage", -1);
                                _QITestresult8.UpdateTestResult(TestResult.FAIL);
                            }
                            else
                            {
                                // No description is written on a pass, so the step shows only its
                                // name and result.
                                _QITestresult8.UpdateTestResult(TestResult.PASS);
                            }
                        }
                        else
                        {
                            _QITestresult8.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's", -1);
                            _QITestresult8.UpdateTestResult(TestResult.INCOMPLETE);

                        }
                        // Added only when the 4.2 Ω assertion was found; otherwise the report has
                        // no Vr step for this subtest.
                        testobj.AddTest(_QITestresult8);
                    }
                    // The six Control Error results go in last, in step order, after
                    // ValidateControlErrormsg has filled each one during the load sequence.
                    testobj.AddTest(_QITestresult9);
                    testobj.AddTest(_QITestresult10);
                    testobj.AddTest(_QITestresult11);
                    testobj.AddTest(_QITestresult12);
                    testobj.AddTest(_QITestresult13);
                    testobj.AddTest(_QITestresult14);
                }
                else
                {
                    _QITestresult.UpdateTestResult(TestResult.FAIL);
                    _QITestresult.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run", -1);
                    // The connection step was already added above, so this adds the same object a
                    // second time after changing it to fail.
                    testobj.AddTest(_QITestresult);
                }
            }
            else
            {
                // On this path nothing is added to testobj, so the subtest has no recorded steps.
                _QITestresult.UpdateTestResult(TestResult.INCOMPLETE);
                // Unlike the base subtests, the Incomplete connection step is not added here.
                _QITestresult.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 5.8V ", -1);
            }

            return retVal;
        }

        /// <summary>
        /// Validate subtest MP1B
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // MP1B: Vr 12 V with ten load steps from 192 down to 9.6 Ω. Each current check is
            // centred near 12 / R with ±0.06 A. The final Vr must be within 11.4 to 12.6 V (±5%).
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(12V)
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#MP1B : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            // wait for 2 minutes
            //check 192 ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to_192ohms_Load ", 2);
            //check 96 ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 96ohms_Load", 3);
            //check 82 Ohms  
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 82ohms_Load", 4);
            //check 42 Ohms
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 42ohms_Load", 5);
            //check 27 Ohms    
            QITestResult _QITestresult5 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 27ohms_Load", 6);
            //check 20 Ohms
            QITestResult _QITestresult6 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 20ohms_Load", 7);
            //check 16 Ohms (specification section 5.4.1 test step 48)
            QITestResult _QITestresult7 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 16ohms_Load", 8);
            //check 13 Ohms (specification section 5.4.1 test step 49)
            QITestResult _QITestresult8 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 13ohms_Load", 9);
            //check 11 Ohms (specification section 5.4.1 test step 50)
            QITestResult _QITestresult9 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 11ohms_Load", 10);
            //check 9.6 Ohms (specification section 5.4.1 test step 51)
            QITestResult _QITestresult10 = new QITestResult("TD 5_4_1_#MP1B : Set_TPR_to 9.6ohms_Load", 11);
            //verify rectified voltage Vr        
            QITestResult _QITestresult11 = new QITestResult("TD 5_4_1_#MP1B : Measure rectified voltage Vr", 12);
            // verify control error packets
            QITestResult _QITestresult12 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 13);
            // verify control error packets
            QITestResult _QITestresult13 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 14);
            // verify control error packets
            QITestResult _QITestresult14 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 15);
            // verify control error packets
            QITestResult _QITestresult15 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 16);
            // verify control error packets
            QITestResult _QITestresult16 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 17);
            // verify control error packets
            QITestResult _QITestresult17 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 18);
            // verify control error packets
            QITestResult _QITestresult18 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 19);
            // verify control error packets
            QITestResult _QITestresult19 = new QITestResult("TD 5_4_1_#MP1b :Verify control error packets", 20);
            // verify control error packets
            QITestResult _QITestresult20 = new QITestResult("TD 5_4_1_#MP1b :Verify control error packets", 21);

            // Target 12 V with a count of 5, as for MP1C and MP3.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 12, 5))
            {
                testobj.AddTest(_QITestresult);
                // The same phase lookup and bounds as MP1A.
                var PT = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 70);

                if (PT != null)
                {
                    var _assMsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 192, EloadMode.NtcStarts);
                    //check 192 ohms
                    if (_assMsg != null)
                    {
                        // 12 / 192 = 0.0625 A is expected on the current channel.
                        double startwatts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg.dStartTime + 1, 0.5);

                        // 12 / 192 = 0.0625 A, and the window is 0.0025 to 0.1225 A. Likewise 12 /
                        // 16 = 0.75 A against 0.69 to 0.81 A.
                        if (startwatts > 0.0025 && startwatts < 0.1225)
                        {
                            _QITestresult1.UpdateTestResult(TestResult.PASS);
                            _QITestresult1.UpdateTestDesc("TPR_MP1B Switched its load to 192ohms. Measured power is :" + ModuleHelper.FormatPower(startwatts*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult1.UpdateTestResult(TestResult.FAIL);
                            // The same "##.##" format as MP1A's first step; every current printed
                            // in this method uses it, so readings under 1 A lose their leading
                            // zero.
                            _QITestresult1.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + startwatts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg.dStartTime + 1) + ", Expected [0.0025A ~ 0.1225A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult1.UpdateTestResult(TestResult.FAIL);
                        _QITestresult1.UpdateTestDesc("TPR_MP1B could not switched its load to 192ohms.verify setup and re-run.", -1);
                    }

                    testobj.AddTest(_QITestresult1);

                    //check 96 ohms
                    var _assMsg2 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 96, EloadMode.NtcStarts, 192);
                    // 96 Ω is searched with 192 as the preceding load.
                    if (_assMsg2 != null)
                    {
                        // 12 / 96 = 0.125 A, window 0.065 to 0.185 A.
                        double Wats = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg2.dStartTime + 1, 0.5);
                        double Rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg2.dStartTime + 1, 0.5);

                        if (Wats > 0.065 && Wats < 0.185)
                        {
                            _QITestresult2.UpdateTestResult(TestResult.PASS);
                            _QITestresult2.UpdateTestDesc("TPR_MP1B Switched its load to 96ohms. Measured power is :" + ModuleHelper.FormatPower(Wats*Rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult2.UpdateTestResult(TestResult.FAIL);
                            _QITestresult2.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Wats.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1) + ", Expected [0.065A ~ 0.185A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult2.UpdateTestResult(TestResult.FAIL);
                        _QITestresult2.UpdateTestDesc("TPR_MP1B could not switched its load to 96ohms.verify setup and re-run.", -1);
                    }
                    // The Control Error check between 192 Ω and 96 Ω follows and reads both
                    // assertions' indexes, as in MP1A.
                    testobj.AddTest(_QITestresult2);

                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult12, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg.iMsgInd, _assMsg2.iMsgInd), 12);

                    //check 82 ohms
                    var _assMsg3 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 82, EloadMode.NtcStarts, 96);
                    if (_assMsg3 != null)
                    {
                        // 12 / 82 ≈ 0.146 A, window 0.086 to 0.206 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg3.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg3.dStartTime + 1, 0.5);

                        if (Watts > 0.086 && Watts < 0.206)
                        {
                            _QITestresult3.UpdateTestResult(TestResult.PASS);
                            _QITestresult3.UpdateTestDesc("TPR_MP1B Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult3.UpdateTestResult(TestResult.FAIL);
                            _QITestresult3.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1) + ", Expected [0.086A ~ 0.206A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult3.UpdateTestResult(TestResult.FAIL);
                        _QITestresult3.UpdateTestDesc("TPR_MP1B could not switched its load to 82ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult3);

                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult13, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg2.iMsgInd, _assMsg3.iMsgInd), 12);

                    //check 42 ohms
                    var _assMsg4 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42, EloadMode.NtcStarts, 82);
                    if (_assMsg4 != null)
                    {
                        // 12 / 42 ≈ 0.286 A, window 0.225 to 0.345 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg4.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg4.dStartTime + 1, 0.5);

                        if (Watts > 0.225 && Watts < 0.345)
                        {
                            _QITestresult4.UpdateTestResult(TestResult.PASS);
                            _QITestresult4.UpdateTestDesc("TPR_MP1B Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult4.UpdateTestResult(TestResult.FAIL);
                            _QITestresult4.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1) + ", Expected [0.225A ~ 0.345A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult4.UpdateTestResult(TestResult.FAIL);
                        _QITestresult4.UpdateTestDesc("TPR_MP1B could not switched its load to 42ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult4);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult14, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg3.iMsgInd, _assMsg4.iMsgInd), 12);

                    //check 27 ohms
                    var _assMsg5 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 27, EloadMode.NtcStarts, 42);
                    if (_assMsg5 != null)
                    {
                        // 12 / 27 ≈ 0.444 A, window 0.385 to 0.505 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg5.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg5.dStartTime + 1, 0.5);

                        if (Watts > 0.385 && Watts < 0.505)
                        {
                            _QITestresult5.UpdateTestResult(TestResult.PASS);
                            _QITestresult5.UpdateTestDesc("TPR_MP1B Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult5.UpdateTestResult(TestResult.FAIL);
                            _QITestresult5.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1) + ", Expected [0.385A ~ 0.505A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult5.UpdateTestResult(TestResult.FAIL);
                        _QITestresult5.UpdateTestDesc("TPR_MP1B could not switched its load to 27ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult5);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult15, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg4.iMsgInd, _assMsg5.iMsgInd), 12);
                    //check 20 ohms
                    var _assMsg6 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 20, EloadMode.NtcStarts, 27);
                    if (_assMsg6 != null)
                    {
                        // 12 / 20 = 0.6 A, window 0.54 to 0.66 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg6.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg6.dStartTime + 1, 0.5);

                        if (Watts > 0.54 && Watts < 0.66)
                        {
                            _QITestresult6.UpdateTestResult(TestResult.PASS);
                            _QITestresult6.UpdateTestDesc("TPR_MP1B Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult6.UpdateTestResult(TestResult.FAIL);
                            _QITestresult6.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1) + ", Expected [0.54A ~ 0.66A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult6.UpdateTestResult(TestResult.FAIL);
                        _QITestresult6.UpdateTestDesc("TPR_MP1B could not switched its load to 20ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult6);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult16, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg5.iMsgInd, _assMsg6.iMsgInd), 12);
                    //check 16 ohms
                    var _assMsg7 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 16.0, EloadMode.NtcStarts, 20);
                    // 16.0 is the same value as 16; the preceding load passed is 20.
                    if (_assMsg7 != null)
                    {
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg7.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg7.dStartTime + 1, 0.5);

                        if (Watts > 0.69 && Watts < 0.81)
                        {
                            _QITestresult7.UpdateTestResult(TestResult.PASS);
                            _QITestresult7.UpdateTestDesc("TPR_MP1B Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult7.UpdateTestResult(TestResult.FAIL);
                            _QITestresult7.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1) + ", Expected [0.69A ~ 0.81A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult7.UpdateTestResult(TestResult.FAIL);
                        _QITestresult7.UpdateTestDesc("TPR_MP1B could not switched its load to 16ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult7);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult17, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg6.iMsgInd, _assMsg7.iMsgInd), 12);
                    //check 13 ohms
                    var _assMsg8 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 13, EloadMode.NtcStarts, 16);
                    if (_assMsg8 != null)
                    {
                        // 12 / 13 ≈ 0.923 A, window 0.86 to 0.98 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg8.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg8.dStartTime + 1, 0.5);

                        if (Watts > 0.86 && Watts < 0.98)
                        {
                            _QITestresult8.UpdateTestResult(TestResult.PASS);
                            _QITestresult8.UpdateTestDesc("TPR_MP1B Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg8.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult8.UpdateTestResult(TestResult.FAIL);
                            _QITestresult8.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg8.dStartTime + 1) + ", Expected [0.86A ~ 0.98A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult8.UpdateTestResult(TestResult.FAIL);
                        _QITestresult8.UpdateTestDesc("TPR_MP1B could not switched its load to 13ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult8);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult18, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg7.iMsgInd, _assMsg8.iMsgInd), 12);
                    //check 11 ohms
                    var _assMsg9 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 11, EloadMode.NtcStarts, 13);
                    if (_assMsg9 != null)
                    {
                        // 12 / 11 ≈ 1.091 A, window 1.03 to 1.15 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg9.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg9.dStartTime + 1, 0.5);

                        if (Watts > 1.03 && Watts < 1.15)
                        {
                            _QITestresult9.UpdateTestResult(TestResult.PASS);
                            _QITestresult9.UpdateTestDesc("TPR_MP1B Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg9.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult9.UpdateTestResult(TestResult.FAIL);
                            _QITestresult9.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg9.dStartTime + 1) + ", Expected [1.03A ~ 1.15A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult9.UpdateTestResult(TestResult.FAIL);
                        _QITestresult9.UpdateTestDesc("TPR_MP1B could not switched its load to 11ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult9);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult19, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg8.iMsgInd, _assMsg9.iMsgInd), 12);
                    //check 9.6 ohms
                    var _assMsg10 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 9.6, EloadMode.NtcStarts, 11);
                    if (_assMsg10 != null)
                    {
                        // The highest expected current of the ladder, at 9.6 Ω.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg10.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg10.dStartTime + 1, 0.5);

                        // 12 / 9.6 = 1.25 A, and this window runs from 1.25 to 1.36 A.
                        if (Watts > 1.25 && Watts < 1.36)
                        {
                            // The pass text reports current times the Vr reading; 1.3 A at 12 V
                            // gives 15.6 W.
                            _QITestresult10.UpdateTestResult(TestResult.PASS);
                            _QITestresult10.UpdateTestDesc("TPR_MP1B Switched its load to 9.6ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg10.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult10.UpdateTestResult(TestResult.FAIL);
                            _QITestresult10.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg10.dStartTime + 1) + ", Expected [1.25A ~ 1.36A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult10.UpdateTestResult(TestResult.FAIL);
                        _QITestresult10.UpdateTestDesc("TPR_MP1B could not switched its load to 9.6ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult10);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult20, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg9.iMsgInd, _assMsg10.iMsgInd), 12);
                    // Only compared, never printed.
                    double _recytvoltage = 0;
                   
                    if (_assMsg10 != null)
                    {
                        // The zero-valued Control Error is searched in the full capture from the
                        // 9.6 Ω assertion onward.
                        QIMsg _cemsg = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, _assMsg10.iMsgInd);
                        if (_cemsg != null)
                        {
                            // Vr is averaged over 0.1 s from 5 s after the 9.6 Ω assertion.
                            _recytvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg10.dStartTime + 5, 0.1);
                            // 12 V ± 0.6 V, which is ±5%; the comparisons are strict, so 11.4 V
                            // and 12.6 V themselves pass.
                            if (_recytvoltage < 11.4 || _recytvoltage > 12.6)
                            {
                                _QITestresult11.UpdateTestDesc("BSUT failed to regulate voltage", -1);
                                _QITestresult11.UpdateTestResult(TestResult.FAIL);
                            }
                            else
                            {
                                _QITestresult11.UpdateTestResult(TestResult.PASS);
                            }
                        }
                        else
                        {
                            _QITestresult11.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's", -1);
                            _QITestresult11.UpdateTestResult(TestResult.INCOMPLETE);

                        }
                        // Added only when the 9.6 Ω assertion was found.
                        testobj.AddTest(_QITestresult11);
                    }
                    // Nine Control Error results, one for each gap between consecutive loads,
                    // added after the Vr step.
                    testobj.AddTest(_QITestresult12);
                    testobj.AddTest(_QITestresult13);
                    testobj.AddTest(_QITestresult14);
                    testobj.AddTest(_QITestresult15);
                    testobj.AddTest(_QITestresult16);
                    testobj.AddTest(_QITestresult17);
                    testobj.AddTest(_QITestresult18);
                    testobj.AddTest(_QITestresult19);
                    testobj.AddTest(_QITestresult20);
                }
                else
                {
                    _QITestresult.UpdateTestResult(TestResult.FAIL);
                    _QITestresult.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run", -1);
                    // Adds the already-added connection step a second time, now as fail.
                    testobj.AddTest(_QITestresult);
                }
            }
            else
            {
                // The Incomplete connection step is not added, so the subtest has no recorded
                // steps on this path.
                _QITestresult.UpdateTestResult(TestResult.INCOMPLETE);
                _QITestresult.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ", -1);
            }
            return retVal;

        }

        /// <summary>
        /// Validate subtest MP1C
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtestEPP3(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // MP1C: Vr 12 V with nine load steps from 240 down to 12 Ω, ending with the same 11.4
            // to 12.6 V Vr check as MP1B.
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(12V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#MP1C : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            // wait for 2 minutes
            //verify 240 ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 240ohms_Load ", 2);
            //verify 120ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 120ohms_Load", 3);
            //verify 82 Ohms  
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 82ohms_Load", 4);
            //verify 42 Ohms
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 42ohms_Load", 5);
            //verify 27 Ohms    
            QITestResult _QITestresult5 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 27ohms_Load", 6);
            //verify 20 Ohms
            QITestResult _QITestresult6 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 20ohms_Load", 7);
            //verify 16 Ohms (specification section 5.4.1 test step 48)
            QITestResult _QITestresult7 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 16ohms_Load", 8);
            //verify 14.4 Ohms (specification section 5.4.1 test step 48)
            QITestResult _QITestresult8 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 14.4ohms_Load", 9);
            //verify 12 Ohms (specification section 5.4.1 test step 50)
            QITestResult _QITestresult9 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 12ohms_Load", 10);
            //verify rectified voltage Vr(12V)        
            QITestResult _QITestresult10 = new QITestResult("TD 5_4_1_#MP1C : Measure rectified voltage Vr", 12);
            // verify control error packets
            QITestResult _QITestresult11 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 13);
            // verify control error packets            
            QITestResult _QITestresult12 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 14);
            // verify control error packets
            QITestResult _QITestresult13 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 15);
            // verify control error packets
            QITestResult _QITestresult14 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 16);
            // verify control error packets
            QITestResult _QITestresult15 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 17);
            // verify control error packets
            QITestResult _QITestresult16 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 18);
            // verify control error packets
            QITestResult _QITestresult17 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 19);
            // verify control error packets
            QITestResult _QITestresult18 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 20);

            // 12 V target with a count of 5.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 12, 5))
            {
                testobj.AddTest(_QITestresult);
                // The same phase lookup as MP1A and MP1B.
                var PT = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 70);

                if (PT != null)
                {
                    // The first MP1C load is 240 Ω, searched without a preceding load.
                    var _assMsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 240, EloadMode.NtcStarts);
                    //verify 240 ohms
                    if (_assMsg != null)
                    {
                        double startwatts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg.dStartTime + 1, 0.5);
                       
                        // 12 / 240 = 0.05 A. The bounds checked are 0.01 to 0.11 A, while the
                        // failure text quotes 0.0025 to 0.1225 A.
                        if (startwatts > 0.01 && startwatts < 0.11)
                        {
                            _QITestresult1.UpdateTestResult(TestResult.PASS);
                            _QITestresult1.UpdateTestDesc("TPR_MP1C Switched its load to 240ohms. Measured power is :" + ModuleHelper.FormatPower(startwatts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult1.UpdateTestResult(TestResult.FAIL);
                            _QITestresult1.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + startwatts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg.dStartTime + 1) + ", Expected [0.0025A ~ 0.1225A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult1.UpdateTestResult(TestResult.FAIL);
                        _QITestresult1.UpdateTestDesc("TPR_MP1C could not switched its load to 240ohms.verify setup and re-run.", -1);
                    }

                    testobj.AddTest(_QITestresult1);
                    //verify 120ohms
                    var _assMsg2 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 120, EloadMode.NtcStarts, 240);
                    // 120 Ω is searched with 240 as the preceding load.
                    if (_assMsg2 != null)
                    {
                        // 12 / 120 = 0.1 A, window 0.04 to 0.16 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg2.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg2.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.04 && Watts < 0.16)
                        {
                            _QITestresult2.UpdateTestResult(TestResult.PASS);
                            _QITestresult2.UpdateTestDesc("TPR_MP1C Switched its load to 120ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult2.UpdateTestResult(TestResult.FAIL);
                            _QITestresult2.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1) + ", Expected [0.04A ~ 0.16A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult2.UpdateTestResult(TestResult.FAIL);
                        _QITestresult2.UpdateTestDesc("TPR_MP1C could not switched its load to 120ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult2);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult11, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg.iMsgInd, _assMsg2.iMsgInd), 12);

                    //verify 82 ohms
                    var _assMsg3 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 82, EloadMode.NtcStarts, 120);
                    if (_assMsg3 != null)
                    {
                        // From 82 Ω on, the expected currents and windows match MP1B's for the
                        // same loads.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg3.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg3.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.086 && Watts < 0.206)
                        {
                            _QITestresult3.UpdateTestResult(TestResult.PASS);
                            _QITestresult3.UpdateTestDesc("TPR_MP1C Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult3.UpdateTestResult(TestResult.FAIL);
                            _QITestresult3.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1) + ", Expected [0.086A ~ 0.206A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult3.UpdateTestResult(TestResult.FAIL);
                        _QITestresult3.UpdateTestDesc("TPR_MP1C could not switched its load to 82ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult3);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult12, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg2.iMsgInd, _assMsg3.iMsgInd), 12);
                    //verify 42 ohms
                    var _assMsg4 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42, EloadMode.NtcStarts, 82);
                    if (_assMsg4 != null)
                    {
                        // 12 / 42 ≈ 0.286 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg4.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg4.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.225 && Watts < 0.345)
                        {
                            _QITestresult4.UpdateTestResult(TestResult.PASS);
                            _QITestresult4.UpdateTestDesc("TPR_MP1C Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult4.UpdateTestResult(TestResult.FAIL);
                            _QITestresult4.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1) + ", Expected [0.225A ~ 0.345A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult4.UpdateTestResult(TestResult.FAIL);
                        _QITestresult4.UpdateTestDesc("TPR_MP1C could not switched its load to 42ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult4);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult13, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg3.iMsgInd, _assMsg4.iMsgInd), 12);
                    //verify 27 ohms
                    var _assMsg5 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 27, EloadMode.NtcStarts, 42);
                    if (_assMsg5 != null)
                    {
                        // 12 / 27 ≈ 0.444 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg5.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg5.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.385 && Watts < 0.505)
                        {
                            _QITestresult5.UpdateTestResult(TestResult.PASS);
                            _QITestresult5.UpdateTestDesc("TPR_MP1C Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult5.UpdateTestResult(TestResult.FAIL);
                            _QITestresult5.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1) + ", Expected [0.385A ~ 0.505A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult5.UpdateTestResult(TestResult.FAIL);
                        _QITestresult5.UpdateTestDesc("TPR_MP1C could not switched its load to 27ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult5);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult14, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg4.iMsgInd, _assMsg5.iMsgInd), 12);
                    //verify 20 ohms
                    var _assMsg6 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 20, EloadMode.NtcStarts, 27);
                    if (_assMsg6 != null)
                    {
                        // 12 / 20 = 0.6 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg6.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg6.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.54 && Watts < 0.66)
                        {
                            _QITestresult6.UpdateTestResult(TestResult.PASS);
                            _QITestresult6.UpdateTestDesc("TPR_MP1C Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult6.UpdateTestResult(TestResult.FAIL);
                            _QITestresult6.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1) + ", Expected [0.54A ~ 0.66A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult6.UpdateTestResult(TestResult.FAIL);
                        _QITestresult6.UpdateTestDesc("TPR_MP1C could not switched its load to 20ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult6);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult15, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg5.iMsgInd, _assMsg6.iMsgInd), 12);
                    //verify 16 ohms (specification section 5.4.1 test step 52)
                    var _assMsg7 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 16, EloadMode.NtcStarts, 20);
                    if (_assMsg7 != null)
                    {
                        // 12 / 16 = 0.75 A, window 0.69 to 0.81 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg7.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg7.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.69 && Watts < 0.81)
                        {
                            _QITestresult7.UpdateTestResult(TestResult.PASS);
                            _QITestresult7.UpdateTestDesc("TPR_MP1C Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult7.UpdateTestResult(TestResult.FAIL);
                            _QITestresult7.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1) + ", Expected [0.69A ~ 0.81A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult7.UpdateTestResult(TestResult.FAIL);
                        _QITestresult7.UpdateTestDesc("TPR_MP1C could not switched its load to 16ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult7);


                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult16, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg6.iMsgInd, _assMsg7.iMsgInd), 12);
                    //verify 14.4 ohms (specification section 5.4.1 test step 48)
                    var _assMsg8 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 14.4, EloadMode.NtcStarts, 16);
                    // 14.4 Ω is searched with 16 as the preceding load.
                    if (_assMsg8 != null)
                    {
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg8.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg8.dStartTime + 1, 0.5);
                       
                        // 12 / 14.4 ≈ 0.833 A, and the window is 0.774 to 0.894 A.
                        if (Watts > 0.774 && Watts < 0.894)
                        {
                            _QITestresult8.UpdateTestResult(TestResult.PASS);
                            _QITestresult8.UpdateTestDesc("TPR_MP1C Switched its load to 14.4ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg8.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult8.UpdateTestResult(TestResult.FAIL);
                            _QITestresult8.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg8.dStartTime + 1) + ", Expected [0.774A ~ 0.894A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult8.UpdateTestResult(TestResult.FAIL);
                        _QITestresult8.UpdateTestDesc("TPR_MP1C could not switched its load to 14.4ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult8);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult17, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg7.iMsgInd, _assMsg8.iMsgInd), 12);
                    //verify 12 ohms (specification section 5.4.1 test step 50)
                    var _assMsg9 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 12, EloadMode.NtcStarts, 14.4);
                    // The final load, 12 Ω, is searched with 14.4 as the preceding load.
                    if (_assMsg9 != null)
                    {
                        // 12 / 12 = 1.0 A, window 0.94 to 1.06 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg9.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg9.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.94 && Watts < 1.06)
                        {
                            _QITestresult9.UpdateTestResult(TestResult.PASS);
                            _QITestresult9.UpdateTestDesc("TPR_MP1C Switched its load to 12ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg9.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult9.UpdateTestResult(TestResult.FAIL);
                            _QITestresult9.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg9.dStartTime + 1) + ", Expected [0.94A ~ 1.06A]", -1);

                        }
                    }
                    else
                    {
                        _QITestresult9.UpdateTestResult(TestResult.FAIL);
                        _QITestresult9.UpdateTestDesc("TPR_MP1C could not switched its load to 12ohms.verify setup and re-run.", -1);

                    }
                    testobj.AddTest(_QITestresult9);

                    //verify control error packets (specification section 6.3.2.1) always have value 0              
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult18, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg8.iMsgInd, _assMsg9.iMsgInd), 12);
                    double _recytvoltage = 0;
                   
                    // The final Vr step depends on the 12 Ω assertion having been found.
                    if (_assMsg9 != null)
                    {
                        // The zero-valued Control Error is searched in the full capture from the
                        // 12 Ω assertion onward.
                        QIMsg _cemsg = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, _assMsg9.iMsgInd);
                        if (_cemsg != null)
                        {
                            // The same 5 s offset and 0.1 s window as the other MP subtests.
                            _recytvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg9.dStartTime + 5, 0.1);
                            // The same 11.4 to 12.6 V limits as MP1B; the bounds themselves pass.
                            if (_recytvoltage < 11.4 || _recytvoltage > 12.6)
                            {
                                _QITestresult10.UpdateTestDesc("BSUT failed to regulate voltage", -1);
                                _QITestresult10.UpdateTestResult(TestResult.FAIL);
                            }
                            else
                            {
                                _QITestresult10.UpdateTestResult(TestResult.PASS);
                            }
                        }
                        else
                        {
                            _QITestresult10.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's", -1);
                            _QITestresult10.UpdateTestResult(TestResult.INCOMPLETE);

                        }
                        testobj.AddTest(_QITestresult10);
                    }
                    // Eight Control Error results, one for each gap between the nine loads.
                    testobj.AddTest(_QITestresult11);
                    testobj.AddTest(_QITestresult12);
                    testobj.AddTest(_QITestresult13);
                    testobj.AddTest(_QITestresult14);
                    testobj.AddTest(_QITestresult15);
                    testobj.AddTest(_QITestresult16);
                    testobj.AddTest(_QITestresult17);
                    testobj.AddTest(_QITestresult18);
                }
                else
                {
                    _QITestresult.UpdateTestResult(TestResult.FAIL);
                    _QITestresult.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run", -1);
                    // The connection step is added again, as fail.
                    testobj.AddTest(_QITestresult);
                }
            }
            else
            {
                // Not added on this path.
                _QITestresult.UpdateTestResult(TestResult.INCOMPLETE);
                _QITestresult.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ", -1);
            }
            return retVal;

        }

        /// <summary>
        /// Validate subtest MP3
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        /// <returns></returns>
        public bool ValidateSubtestEPP4(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // MP3: same loads, current windows and Vr limits as MP1B, measured on its own receiver
            // profile.
            bool retVal = false;
            //Establish communication with BSUT and Regulate Vr(12V) 
            QITestResult _QITestresult = new QITestResult("TD 5_4_1_#MP3 : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            // wait for 2 minutes
            //verify 192 ohms
            QITestResult _QITestresult1 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to_192ohms_Load ", 2);
            //verify 96 ohms
            QITestResult _QITestresult2 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 96ohms_Load", 3);
            //verify 82 Ohms  
            QITestResult _QITestresult3 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 82ohms_Load", 4);
            //verify 42 Ohms
            QITestResult _QITestresult4 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 42ohms_Load", 5);
            //verify 27 Ohms    
            QITestResult _QITestresult5 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 27ohms_Load", 6);
            //verify 20 Ohms
            QITestResult _QITestresult6 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 20ohms_Load", 7);
            //verify 16 Ohms (specification section 5.4.1 test step 48)
            QITestResult _QITestresult7 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 16ohms_Load", 8);
            //verify 13 Ohms (specification section 5.4.1 test step 49)
            QITestResult _QITestresult8 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 13ohms_Load", 9);
            //verify 11 Ohms (specification section 5.4.1 test step 50)
            QITestResult _QITestresult9 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 11ohms_Load", 10);
            //verify 9.6 Ohms (specification section 5.4.1 test step 51)
            QITestResult _QITestresult10 = new QITestResult("TD 5_4_1_#MP3 : Set_TPR_to 9.6ohms_Load", 11);
            //verify rectified voltage Vr        
            QITestResult _QITestresult11 = new QITestResult("TD 5_4_1_#MP3 : Measure rectified voltage Vr", 12);
            // verify control error packets
            QITestResult _QITestresult12 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 13);
            // verify control error packets
            QITestResult _QITestresult13 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 14);
            // verify control error packets
            QITestResult _QITestresult14 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 15);
            // verify control error packets
            QITestResult _QITestresult15 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 16);
            // verify control error packets
            QITestResult _QITestresult16 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 17);
            // verify control error packets
            QITestResult _QITestresult17 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 18);
            // verify control error packets
            QITestResult _QITestresult18 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 19);
            // verify control error packets
            QITestResult _QITestresult19 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 20);
            // verify control error packets
            QITestResult _QITestresult20 = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 21);
            QITestResult _QITestresult21 = new QITestResult("TD 5_4_1_#MP3 : Verify ", 22);

            // 12 V with a count of 5, as in MP1B.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(_QITestresult, QiPktData.QIPhaseControl, 12, 5))
            {
                testobj.AddTest(_QITestresult);
                // Phase lookup bounds 0 and 70, as in the other MP subtests.
                var PT = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 70);

                if (PT != null)
                {
                    // 192 Ω comes first, searched without a preceding load.
                    var _assMsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 192, EloadMode.NtcStarts);
                    //verify 192 ohms
                    if (_assMsg != null)
                    {
                        // 12 / 192 = 0.0625 A, inside 0.0025 to 0.1225 A.
                        double startwatts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg.dStartTime + 1, 0.5);
                       
                        if (startwatts > 0.0025 && startwatts < 0.1225)
                        {
                            _QITestresult1.UpdateTestResult(TestResult.PASS);
                            _QITestresult1.UpdateTestDesc("TPR_MP3 Switched its load to 192ohms. Measured power is :" + ModuleHelper.FormatPower(startwatts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult1.UpdateTestResult(TestResult.FAIL);
                            _QITestresult1.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + startwatts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg.dStartTime + 1)+ ", Expected [0.0025A ~ 0.1225A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult1.UpdateTestResult(TestResult.FAIL);
                        _QITestresult1.UpdateTestDesc("TPR_MP3 could not switched its load to 192ohms.verify setup and re-run.", -1);
                    }

                    testobj.AddTest(_QITestresult1);

                    //verify 96 ohms
                    var _assMsg2 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 96, EloadMode.NtcStarts, 192);
                    // 96 Ω with 192 as the preceding load.
                    if (_assMsg2 != null)
                    {
                        // 12 / 96 = 0.125 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg2.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg2.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.065 && Watts < 0.185)
                        {
                            _QITestresult2.UpdateTestResult(TestResult.PASS);
                            _QITestresult2.UpdateTestDesc("TPR_MP3 Switched its load to 96ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult2.UpdateTestResult(TestResult.FAIL);
                            _QITestresult2.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg2.dStartTime + 1) + ", Expected [0.065A ~ 0.185A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult2.UpdateTestResult(TestResult.FAIL);
                        _QITestresult2.UpdateTestDesc("TPR_MP3 could not switched its load to 96ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult2);

                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult12, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg.iMsgInd, _assMsg2.iMsgInd), 12);

                    //verify 82 ohms
                    var _assMsg3 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 82, EloadMode.NtcStarts, 96);
                    if (_assMsg3 != null)
                    {
                        // 12 / 82 ≈ 0.146 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg3.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg3.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.086 && Watts < 0.206)
                        {
                            _QITestresult3.UpdateTestResult(TestResult.PASS);
                            _QITestresult3.UpdateTestDesc("TPR_MP3 Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult3.UpdateTestResult(TestResult.FAIL);
                            _QITestresult3.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg3.dStartTime + 1) + ", Expected [0.086A ~ 0.206A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult3.UpdateTestResult(TestResult.FAIL);
                        _QITestresult3.UpdateTestDesc("TPR_MP3 could not switched its load to 82ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult3);

                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult13, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg2.iMsgInd, _assMsg3.iMsgInd), 12);

                    //verify 42 ohms
                    var _assMsg4 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42, EloadMode.NtcStarts, 82);
                    if (_assMsg4 != null)
                    {
                        // 12 / 42 ≈ 0.286 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg4.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg4.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.225 && Watts < 0.345)
                        {
                            _QITestresult4.UpdateTestResult(TestResult.PASS);
                            _QITestresult4.UpdateTestDesc("TPR_MP3 Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult4.UpdateTestResult(TestResult.FAIL);
                            _QITestresult4.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg4.dStartTime + 1) + ", Expected [0.225A ~ 0.345A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult4.UpdateTestResult(TestResult.FAIL);
                        _QITestresult4.UpdateTestDesc("TPR_MP3 could not switched its load to 42ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult4);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult14, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg3.iMsgInd, _assMsg4.iMsgInd), 12);

                    //verify 27 ohms
                    var _assMsg5 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 27, EloadMode.NtcStarts, 42);
                    if (_assMsg5 != null)
                    {
                        // 12 / 27 ≈ 0.444 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg5.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg5.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.385 && Watts < 0.505)
                        {
                            _QITestresult5.UpdateTestResult(TestResult.PASS);
                            _QITestresult5.UpdateTestDesc("TPR_MP3 Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult5.UpdateTestResult(TestResult.FAIL);
                            _QITestresult5.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg5.dStartTime + 1) + ", Expected [0.385A ~ 0.505A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult5.UpdateTestResult(TestResult.FAIL);
                        _QITestresult5.UpdateTestDesc("TPR_MP3 could not switched its load to 27ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult5);

                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult15, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg4.iMsgInd, _assMsg5.iMsgInd), 12);
                    //verify 20 ohms
                    var _assMsg6 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 20, EloadMode.NtcStarts, 27);
                    if (_assMsg6 != null)
                    {
                        // 12 / 20 = 0.6 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg6.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg6.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.54 && Watts < 0.66)
                        {
                            _QITestresult6.UpdateTestResult(TestResult.PASS);
                            _QITestresult6.UpdateTestDesc("TPR_MP3 Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult6.UpdateTestResult(TestResult.FAIL);
                            _QITestresult6.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg6.dStartTime + 1) + ", Expected [0.54A ~ 0.66A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult6.UpdateTestResult(TestResult.FAIL);
                        _QITestresult6.UpdateTestDesc("TPR_MP3 could not switched its load to 20ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult6);

                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult16, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg5.iMsgInd, _assMsg6.iMsgInd), 12);

                    //verify 16 ohms (specification section 5.4.1 test step 48)
                    var _assMsg7 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 16.0, EloadMode.NtcStarts, 20);
                    if (_assMsg7 != null)
                    {
                        // 12 / 16 = 0.75 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg7.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg7.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.69 && Watts < 0.81)
                        {
                            _QITestresult7.UpdateTestResult(TestResult.PASS);
                            _QITestresult7.UpdateTestDesc("TPR_MP3 Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult7.UpdateTestResult(TestResult.FAIL);
                            _QITestresult7.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg7.dStartTime + 1) + ", Expected [0.69A ~ 0.81A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult7.UpdateTestResult(TestResult.FAIL);
                        _QITestresult7.UpdateTestDesc("TPR_MP3 could not switched its load to 16ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult7);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult17, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg6.iMsgInd, _assMsg7.iMsgInd), 12);
                    //verify 13 ohms (specification section 5.4.1 test step 49)
                    var _assMsg8 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 13, EloadMode.NtcStarts, 16);
                    if (_assMsg8 != null)
                    {
                        // 12 / 13 ≈ 0.923 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg8.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg8.dStartTime + 1, 0.5);
                       
                        if (Watts > 0.86 && Watts < 0.98)
                        {
                            _QITestresult8.UpdateTestResult(TestResult.PASS);
                            _QITestresult8.UpdateTestDesc("TPR_MP3 Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg8.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult8.UpdateTestResult(TestResult.FAIL);
                            _QITestresult8.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg8.dStartTime + 1) + ", Expected [0.86A ~ 0.98A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult8.UpdateTestResult(TestResult.FAIL);
                        _QITestresult8.UpdateTestDesc("TPR_MP3 could not switched its load to 13ohms.verify setup and re-run.", -1);

                    }
                    testobj.AddTest(_QITestresult8);


                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult18, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg7.iMsgInd, _assMsg8.iMsgInd), 12);

                    //verify 11 ohms (specification section 5.4.1 test step 50)
                    var _assMsg9 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 11, EloadMode.NtcStarts, 13);
                    if (_assMsg9 != null)
                    {
                        // 12 / 11 ≈ 1.091 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg9.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg9.dStartTime + 1, 0.5);
                       
                        if (Watts > 1.03 && Watts < 1.15)
                        {
                            _QITestresult9.UpdateTestResult(TestResult.PASS);
                            _QITestresult9.UpdateTestDesc("TPR_MP3 Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg9.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult9.UpdateTestResult(TestResult.FAIL);
                            _QITestresult9.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg9.dStartTime + 1) + ", Expected [1.03A ~ 1.15A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult9.UpdateTestResult(TestResult.FAIL);
                        _QITestresult9.UpdateTestDesc("TPR_MP3 could not switched its load to 11ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult9);

                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult19, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg8.iMsgInd, _assMsg9.iMsgInd), 12);
                   
                    //verify 9.6 ohms (specification section 5.4.1 test step 51)
                    var _assMsg10 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 9.6, EloadMode.NtcStarts, 11);
                    if (_assMsg10 != null)
                    {
                        // The comparison below is strict, so a reading of exactly 12 / 9.6 = 1.25
                        // A does not pass; accepted readings lie above 1.25 A and below 1.36 A.
                        double Watts = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, _assMsg10.dStartTime + 1, 0.5);
                        double rectifiedvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg10.dStartTime + 1, 0.5);
                       
                        if (Watts > 1.25 && Watts < 1.36)
                        {
                            _QITestresult10.UpdateTestResult(TestResult.PASS);
                            _QITestresult10.UpdateTestDesc("TPR_MP3 Switched its load to 9.6ohms. Measured power is :" + ModuleHelper.FormatPower(Watts*rectifiedvoltage) + "Measured time:" + ModuleHelper.FormatTime(_assMsg10.dStartTime + 1), -1);
                        }
                        else
                        {
                            _QITestresult10.UpdateTestResult(TestResult.FAIL);
                            _QITestresult10.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + Watts.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(_assMsg10.dStartTime + 1) + ", Expected [1.25A ~ 1.36A]", -1);
                        }
                    }
                    else
                    {
                        _QITestresult10.UpdateTestResult(TestResult.FAIL);
                        _QITestresult10.UpdateTestDesc("TPR_MP3 could not switched its load to 9.6ohms.verify setup and re-run.", -1);
                    }
                    testobj.AddTest(_QITestresult10);
                    //verify control error packets (specification section 6.3.2.1) always have value 0
                    m_ObjComm.objhelper.ValidateControlErrormsg(_QITestresult20, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PT, _assMsg9.iMsgInd, _assMsg10.iMsgInd), 12);
                    
                    double _recytvoltage = 0;
                    if (_assMsg10 != null)
                    {
                        // The zero-valued Control Error is searched from the 9.6 Ω assertion in
                        // the full capture.
                        QIMsg _cemsg = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, _assMsg10.iMsgInd);
                        if (_cemsg != null)
                        {
                            // Vr from 5 s after the last assertion, over 0.1 s.
                            _recytvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, _assMsg10.dStartTime + 5, 0.1);
                            if (_recytvoltage < 11.4 || _recytvoltage > 12.6)
                            {
                                _QITestresult11.UpdateTestDesc("BSUT failed to regulate voltage", -1);
                                _QITestresult11.UpdateTestResult(TestResult.FAIL);
                            }
                            else
                            {
                                _QITestresult11.UpdateTestResult(TestResult.PASS);
                            }
                        }
                        else
                        {
                            _QITestresult11.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's", -1);
                            _QITestresult11.UpdateTestResult(TestResult.INCOMPLETE);

                        }
                        // Added only when the 9.6 Ω assertion was found.
                        testobj.AddTest(_QITestresult11);
                    }
                    // The Control Error results go in last, in step order.
                    testobj.AddTest(_QITestresult12);
                    testobj.AddTest(_QITestresult13);
                    testobj.AddTest(_QITestresult14);
                    testobj.AddTest(_QITestresult15);
                    testobj.AddTest(_QITestresult16);
                    testobj.AddTest(_QITestresult17);
                    testobj.AddTest(_QITestresult18);
                    testobj.AddTest(_QITestresult19);
                    testobj.AddTest(_QITestresult20);
                }
                else
                {
                    _QITestresult.UpdateTestResult(TestResult.FAIL);
                    _QITestresult.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run", -1);
                    // The connection step is added a second time, as fail.
                    testobj.AddTest(_QITestresult);
                }
            }
            else
            {
                // Not added; the subtest then has no recorded steps.
                _QITestresult.UpdateTestResult(TestResult.INCOMPLETE);
                _QITestresult.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ", -1);
            }
            return retVal;
        }

        /// <summary>
        /// Get garenteed power C/E packets info after certain time stamp
        /// </summary>
        /// <param name="msgs"></param>
        /// <param name="istartind"></param>
        /// <returns></returns>
        public List<QIMsg> GetGarenteedpowerCEpakets(List<iMsg> msgs, int istartind)
        {
            // Collects Control Error packets from istartind onward whose value is -1, 0 or +1, so
            // a near-settled controller still counts as regulating. istartind equal to msgs.Count
            // gives an empty list; a negative one would throw, and the catch below turns that into
            // an empty or partial list.
            List<QIMsg> _ce = new List<QIMsg>();

            // The try covers the whole scan, so a throw at any packet returns whatever was
            // collected before it.
            try
            {
                // Example: with 20 messages and istartind 12, only messages 12 to 19 are examined.
                for (int i = istartind; i < msgs.Count; i++)
                {
                    QIMsg qimsg = null;

                    // Only MsgQuiType messages are read; assertion messages and other categories
                    // are passed over.
                    if (msgs[i].msgCategory == MsgCategory.MsgQuiType)
                    {
                        // The cast relies on MsgQuiType messages being QIMsg instances; one that
                        // is not would throw and end the scan through the catch.
                        qimsg = (QIMsg)msgs[i];
                        if (qimsg.msgType == MsgType.ControlError)
                        {
                            // A packet with no decoded Control_Error element is passed over rather
                            // than counted.
                            var ceElement = ObjComm.objhelper.GetQIdecodedElement(qimsg.iMsgElements, MsgDecodedEnum.Control_Error);
                            if (ceElement != null)
                            {
                                // The raw parameter byte is read as a signed two's-complement
                                // value, so 0xFF becomes -1 and 0x01 stays +1; without this, a -1
                                // error would be read as 255 and dropped.
                                int val = QIHelper.ConvertTwosComplementByteToInteger((byte)ceElement.ParamValue);

                                // Only -1, 0 and +1 are accepted, so one step of error either way
                                // still counts as regulation for the Vr check that uses this list.
                                if (val == 0 || val == 1 || val == -1)
                                {
                                    // Packets keep their capture order, so callers that stop at
                                    // the first in-range reading examine the earliest settled
                                    // packet first.
                                    _ce.Add(qimsg);
                                }
                            }

                        }
                    }
                }

            }
            catch (Exception ex)
            {

            }

            // Never null; callers test only its Count.
            return _ce;
        }

        /// <summary>
        /// Get index of msg after certain time stamp
        /// </summary>
        /// <param name="msgs"></param>
        /// <param name="dtime"></param>
        /// <returns></returns>
        public int Getindexofmsgaftertime(List<iMsg> msgs, double dtime)
        {
            // Returns the index of the first message starting at or after dtime. If none qualifies
            // it returns msgs.Count, so a caller that loops from the result simply reads nothing.
            // An empty list returns 0.
            int retVal = 0;
            // For messages starting at 0.0, 5.2 and 12.8 s, a dtime of 10 gives index 2 and a
            // dtime of 20 gives 3.
            if (msgs.Count > 0)
            {
                bool bfndatime = false;

                // The scan is linear and stops at the first match in list order, so the index
                // marks a time boundary only when msgs are ordered by dStartTime.
                for (int i = 0; i < msgs.Count; i++)
                {
                    // At or after, so a message starting exactly at dtime is included.
                    if (msgs[i].dStartTime >= dtime)
                    {
                        retVal = i;
                        bfndatime = true;
                        break;
                    }
                }

                // Going past the end on purpose makes GetGarenteedpowerCEpakets return an empty
                // list rather than rescanning from the start.
                if (!bfndatime)
                    retVal = msgs.Count;

            }
            // Always between 0 and msgs.Count inclusive, so it is a valid start for a loop bounded
            // by Count.
            return retVal;

        }

        /// <summary>
        /// Validate testcases based on coil
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="QiPktData"></param>
        /// <param name="startload"></param>
        /// <param name="stopload"></param>
        /// <param name="coil"></param>
        /// <returns></returns>

        public bool ValidateLoad_WhileCE0(QITestResult qITest, List<iMsg> QiPktData, double startload, double stopload = -1, CoilType coil = CoilType.COIL_A1)
        {
            // Checks that the current drawn after a settled Control Error in the window between
            // the start-load and stop-load assertions exceeds 80% of the expected Vr/R. Missing
            // either bound marks the step failed.
            bool retVal = false;

            // The start-load assertion is looked up in the same list the window is cut from.
            var Loadmsg = ObjComm.objhelper.GetloadMessage(QiPktData, startload, EloadMode.NtcStarts);
            AssersionMsg assstopmsg = null;
            // 0 stands for no stop bound; the test below treats it as not found.
            int _stopindex = 0;
            //get start msg
            if (stopload > 0)
            {
                assstopmsg = ObjComm.objhelper.GetloadMessage(QiPktData, stopload, EloadMode.NtcStarts);
                // If the stop-load assertion is missing, _stopindex stays 0 and the step fails
                // below.
                if (assstopmsg != null)
                    _stopindex = assstopmsg.GlobalPktIndex;
            }
            else
            {
                // With no stop load the window runs to the last captured packet. An empty
                // QiPktData throws here, because Last() needs at least one element.
                _stopindex = QiPktData.Last().GlobalPktIndex;
            }

            // Fails when either assertion is missing; the failure text then names both loads,
            // including -1 when no stop load was given.
            if (Loadmsg != null && _stopindex > 0)
            {
                // Holds only the messages strictly between the two assertions.
                List<iMsg> _tempmsgs = new List<iMsg>();

                // Selection is by GlobalPktIndex, not by position in QiPktData, so the list order
                // does not matter here.
                for (int i = 0; i < QiPktData.Count; i++)
                {
                    // Both bounds are exclusive, so neither assertion message falls inside the
                    // window.
                    if (QiPktData[i].GlobalPktIndex > Loadmsg.GlobalPktIndex
                        && QiPktData[i].GlobalPktIndex < _stopindex)
                        _tempmsgs.Add(QiPktData[i]);
                }

                // The first Control Error in the window with value -1, 0 or +1 is the point at
                // which the receiver is taken as settled. Current and voltage are sampled 0.2 s
                // after it.
                QIMsg Cemsg = m_ObjComm.objhelper.GetCEMsgwithExpectedValues(_tempmsgs, 0, new List<int>() { -1, 0, 1 });

                if (Cemsg != null)
                {
                    // The current is averaged over 0.5 s starting 0.2 s after the settled packet
                    // starts.
                    double _current = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedCurrentChannel, Cemsg.dStartTime + .2, 0.5);
                    double _recytvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(RectifiedVoltageChannel, Cemsg.dStartTime + .2, 0.5);

                    // Only a lower bound is applied. For coil A1 at 16 Ω the threshold is 4.2 / 16
                    // × 0.8 = 0.21 A.
                    if (_current > GetLoadValuebasedoncoil(coil, Loadmsg.EloadValue))
                    {
                        // The reported power is current times Vr from the same window.
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc(coil.ToString() + " Switched its load to" + Loadmsg.EloadValue.ToString() + " ohms. Measured power is :" + ModuleHelper.FormatPower(_current * _recytvoltage) + "Measured time:" + ModuleHelper.FormatTime(Cemsg.dStartTime + .2), -1);
                    }
                    else
                    {
                        // No threshold is printed, only the measured current and its time.
                        qITest.UpdateTestResult(TestResult.FAIL);
                        qITest.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + _current.ToString("#0.##") + "A, at: " + ModuleHelper.FormatTime(Cemsg.dStartTime + .2), -1);
                    }
                }
                else
                {
                    // Incomplete when no Control Error of -1, 0 or +1 lies inside the window.
                    qITest.UpdateTestResult(TestResult.INCOMPLETE);
                    qITest.UpdateTestDesc("TPR failed to regulated Rectified voltage Vr after applying load to " + Loadmsg.EloadValue.ToString() + " Ohms", -1);
                }
            }
            else
            {
                qITest.UpdateTestResult(TestResult.FAIL);
                qITest.UpdateTestDesc(coil.ToString() + " could not switched its load to " + startload.ToString() + "ohms or" + stopload.ToString() + " ohms.verify setup and re-run.", -1);
            }

            // Always false; the verdict is held only in qITest.
            return retVal;
        }

        /// <summary>
        /// Validate load esponds to message
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="QiPktData"></param>
        /// <param name="startload"></param>
        /// <param name="stopload"></param>
        /// <param name="coil"></param>
        /// <returns></returns>
        public bool ValidateLoad(QITestResult qITest, List<iMsg> QiPktData, double startload, double stopload = -1, CoilType coil = CoilType.COIL_A1)
        {
            // Checks only that the tester issued the expected load assertion or assertions; no
            // current or voltage is measured here. A found start load passes; a missing stop load
            // downgrades the result to Incomplete; a missing start load is Incomplete.
            bool retVal = false;

            // Searches QiPktData, which the base subtests pass as _samples, the messages from the
            // chosen Power Transfer phase onward.
            var assstartmsg = ObjComm.objhelper.GetloadMessage(QiPktData, startload, EloadMode.NtcStarts);

            if (assstartmsg != null)
            {

                // Pass is written first and may be downgraded below.
                qITest.UpdateTestResult(TestResult.PASS);
                // The description names the start load and its assertion's start time; a passing
                // stop-load check leaves it unchanged.
                qITest.UpdateTestDesc("Tester sent " + startload.ToString() + " Ohms, at " + ModuleHelper.FormatTime(assstartmsg.dStartTime), -1);

                // A stopload of zero or less, with -1 as the default, marks the last step in a
                // sequence, so there is no following load to look for.
                if (stopload > 0)
                {
                    // Found by its own search over the same list; only its presence is tested,
                    // with no current or timing check.
                    AssersionMsg assendmsg = ObjComm.objhelper.GetloadMessage(QiPktData, stopload, EloadMode.NtcStarts);

                    if (assendmsg != null)
                    {

                        // The description written for the start load is kept, so a passing result
                        // names only the start load and its time.
                        qITest.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        // Incomplete replaces the earlier pass and its description.
                        qITest.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest.UpdateTestDesc("Tester failed to send " + stopload.ToString() + " Ohms", -1);

                    }
                }
            }
            else
            {
                // Incomplete rather than fail when the start load was never asserted.
                qITest.UpdateTestResult(TestResult.INCOMPLETE);
                qITest.UpdateTestDesc("Tester failed to send " + startload.ToString() + " Ohms", -1);

            }

            // Always false.
            return retVal;
        }

        /// <summary>
        /// Get power transfer phase C/E packets in df
        /// </summary>
        /// <param name="QiPktData"></param>
        /// <param name="Endload"></param>
        /// <param name="dmonitortime"></param>
        /// <returns></returns>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            // Finds the first Power Transfer phase that holds a packet after the end-load
            // assertion and that ran at least 90% of dmonitortime. It then returns every captured
            // message from that phase's first packet onward. It returns an empty list when the end
            // load was never asserted or no phase lasted long enough, and callers treat that as
            // the receiver dropping out.
            List<iMsg> _samples = new List<iMsg>();
            // 0 means no phase has been found yet.
            int iMsgind = 0;
            // Looked up in the assertion list, not in the phase packets.
            var assStartmsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.NtcStarts);

            if (assStartmsg != null)
            {

                // Phases are checked in list order and the first one that qualifies wins.
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    // Other phase types are passed over.
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {

                        // A phase qualifies here if any of its packets comes after the assertion,
                        // so a phase that started before the assertion and continued past it also
                        // counts.
                        QIMsg qimsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (qimsg != null)
                        {
                            // Phase length is measured from the first packet's start to the last
                            // packet's stop, so a phase with a single short packet is very short
                            // and is skipped.
                            double phasestoptime = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            // The 10% margin absorbs capture jitter: 120 s needs at least 108 s of
                            // phase, and 300 s needs at least 270 s.
                            if (phasestoptime >= dmonitortime - (dmonitortime * 0.1))
                            {
                                // The start index is the phase's first packet, which may come
                                // before the end-load assertion.
                                iMsgind = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }

                        }

                    }
                }

                // iMsgind keeps 0 when nothing matched, so the test is > 0. A phase whose first
                // packet has GlobalPktIndex 0 would also be treated as no match.
                if (iMsgind > 0)
                {
                    // Every message at or after the phase's first packet is kept, including those
                    // from any later phases.
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        // Every message type is kept, not only Control Error, because later steps
                        // look up load assertions and control errors in this same list.
                        if (QiPktData.allmgs[i].GlobalPktIndex >= iMsgind)
                            _samples.Add(QiPktData.allmgs[i]);

                    }
                }

            }
            // Empty when the end load was never asserted or no phase qualified.
            return _samples;
        }

        //Update Message for each subtest
        public StatusMessage AddStatusMsgs_A()
        {
            //A1
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            // Each sequence opens with a Control Error element numbered 1; only this element gets
            // a not-received text, which asks the operator to adjust the coil.
            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            // Assertion elements carry the load in ohms; 16 here is the first load
            // ValidateSubtest1 looks for.
            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            _LoadA.EloadinOhms = 16;
            _LoadA.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 8;
            _LoadB.strReceivedExpData = "Tester draws Load of 8 ohms.";
            lststatus.Add(_LoadB);

            // The last load's text mentions 120 S, the monitoring time ValidateSubtest1 passes to
            // GetAppropiatePhasepackets.
            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 3.5;
            _LoadC.strReceivedExpData = "Tester draws Load of 3.5 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadC);

            // The count passed equals the number of steps for the base subtests here.
            return new StatusMessage(lststatus, 4);
        }

        //A2
        public StatusMessage AddStatusMsgs_B()
        {
            // The same layout as AddStatusMsgs_A with one load fewer.
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            _LoadA.EloadinOhms = 16;
            _LoadA.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            // 8.7 Ω matches the end load ValidateSubtest2 searches for.
            _LoadB.EloadinOhms = 8.7;
            _LoadB.strReceivedExpData = "Tester draws Load of 8.7 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadB);

            // Three elements and a count of 3.
            return new StatusMessage(lststatus, 3);

        }

        public StatusMessage AddStatusMsgs_C()
        {
            //A3    
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            // The A3 sequence: communication, then four loads.
            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            _LoadA.EloadinOhms = 64;
            _LoadA.strReceivedExpData = "Tester draws Load of 64 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 32;
            _LoadB.strReceivedExpData = "Tester draws Load of 32 ohms.";
            lststatus.Add(_LoadB);

            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 16;
            _LoadC.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadC);

            StatusMessageElement _LoadD = new StatusMessageElement(MsgType.AssertionMessage, true, 5);
            // 10 Ω is the end load ValidateSubtest3 uses for its phase search.
            _LoadD.EloadinOhms = 10;
            _LoadD.strReceivedExpData = "Tester draws Load of 10 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadD);

            // Five elements and a count of 5.
            return new StatusMessage(lststatus, 5);
        }

        public StatusMessage AddStatusMsgs_D()
        {
            //A4    
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            // The A4 sequence, used by both profile branches in ExecuteTestcase.
            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            // 127 Ω and 75 Ω are the loads ValidateSubtest4 checks.
            _LoadA.EloadinOhms = 127;
            _LoadA.strReceivedExpData = "Tester draws Load of 127 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 75;
            _LoadB.strReceivedExpData = "Tester draws Load of 75 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadB);

            // Three elements and a count of 3.
            return new StatusMessage(lststatus, 3);
        }

        public StatusMessage AddStatusMsgs_E()
        {
            //A5
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            // The A5 sequence: 16, 8, then 5 Ω.
            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            _LoadA.EloadinOhms = 16;
            _LoadA.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 8;
            _LoadB.strReceivedExpData = "Tester draws Load of 8 ohms.";
            lststatus.Add(_LoadB);

            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 5;
            _LoadC.strReceivedExpData = "Tester draws Load of 5 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadC);

            // Four elements and a count of 4.
            return new StatusMessage(lststatus, 4);
        }

        /// <summary>
        /// The elements match AddStatusMsgs_E step for step; A11's longer wait and 300 s window
        /// come from ExecuteTestcase and ValidateSubtest6, not from here.
        /// </summary>
        public StatusMessage AddStatusMsgs_6()
        {
            //A11
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            _LoadA.EloadinOhms = 16;
            _LoadA.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 8;
            _LoadB.strReceivedExpData = "Tester draws Load of 8 ohms.";
            lststatus.Add(_LoadB);

            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 5;
            _LoadC.strReceivedExpData = "Tester draws Load of 5 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadC);

            return new StatusMessage(lststatus, 4);
        }
        //MP1A
        public StatusMessage AddStatusMsgs_MP1A()
        {
            // The MP1A sequence: communication and seven loads.
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            // 84 Ω, the first load ValidateSubtestEPP1 searches for.
            _LoadA.EloadinOhms = 84;
            _LoadA.strReceivedExpData = "Tester draws Load of 84 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 42;
            _LoadB.strReceivedExpData = "Tester draws Load of 42 ohms.";
            lststatus.Add(_LoadB);

            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 24;
            _LoadC.strReceivedExpData = "Tester draws Load of 24 ohms.";
            lststatus.Add(_LoadC);

            StatusMessageElement _LoadD = new StatusMessageElement(MsgType.AssertionMessage, true, 5);
            _LoadD.EloadinOhms = 11;
            _LoadD.strReceivedExpData = "Tester draws Load of 11 ohms.";
            lststatus.Add(_LoadD);

            StatusMessageElement _LoadE = new StatusMessageElement(MsgType.AssertionMessage, true, 6);
            _LoadE.EloadinOhms = 6.8;
            _LoadE.strReceivedExpData = "Tester draws Load of 6.8 ohms.";
            lststatus.Add(_LoadE);

            StatusMessageElement _LoadF = new StatusMessageElement(MsgType.AssertionMessage, true, 7);
            _LoadF.EloadinOhms = 5.1;
            _LoadF.strReceivedExpData = "Tester draws Load of 5.1 ohms.";

            lststatus.Add(_LoadF);
            StatusMessageElement _LoadG = new StatusMessageElement(MsgType.AssertionMessage, true, 8);
            // 4.2 Ω, the last MP1A load, after which the final Vr is checked.
            _LoadG.EloadinOhms = 4.2;
            _LoadG.strReceivedExpData = "Tester draws Load of 4.2 ohms, Monitor power signal for 120S.";

            lststatus.Add(_LoadG);

            // The MP sequences all pass 4, even though they define 8 to 11 steps.
            return new StatusMessage(lststatus, 4);
        }

        //MP1B
        public StatusMessage AddStatusMsgs_MP1B()
        {
            // The MP1B sequence: communication and ten loads.
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            // 192 Ω starts the ladder; ValidateSubtestEPP2 searches for it without a preceding
            // load.
            _LoadA.EloadinOhms = 192;
            _LoadA.strReceivedExpData = "Tester draws Load of 192 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 96;
            _LoadB.strReceivedExpData = "Tester draws Load of 96 ohms.";
            lststatus.Add(_LoadB);

            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 82;
            _LoadC.strReceivedExpData = "Tester draws Load of 82 ohms.";
            lststatus.Add(_LoadC);

            StatusMessageElement _LoadD = new StatusMessageElement(MsgType.AssertionMessage, true, 5);
            _LoadD.EloadinOhms = 42;
            _LoadD.strReceivedExpData = "Tester draws Load of 42 ohms.";
            lststatus.Add(_LoadD);

            StatusMessageElement _LoadE = new StatusMessageElement(MsgType.AssertionMessage, true, 6);
            _LoadE.EloadinOhms = 27;
            _LoadE.strReceivedExpData = "Tester draws Load of 27 ohms.";
            lststatus.Add(_LoadE);

            // The load values here must match the ones ValidateSubtestEPP1 to EPP4 search for, or
            // validation will not find the assertions.
            StatusMessageElement _LoadF = new StatusMessageElement(MsgType.AssertionMessage, true, 7);
            _LoadF.EloadinOhms = 20;
            _LoadF.strReceivedExpData = "Tester draws Load of 20 ohms.";
            lststatus.Add(_LoadF);

            StatusMessageElement _LoadG = new StatusMessageElement(MsgType.AssertionMessage, true, 8);
            _LoadG.EloadinOhms = 16;
            _LoadG.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadG);

            StatusMessageElement _LoadH = new StatusMessageElement(MsgType.AssertionMessage, true, 9);
            _LoadH.EloadinOhms = 13;
            _LoadH.strReceivedExpData = "Tester draws Load of 13 ohms.";
            lststatus.Add(_LoadH);

            StatusMessageElement _LoadI = new StatusMessageElement(MsgType.AssertionMessage, true, 10);
            _LoadI.EloadinOhms = 11;
            _LoadI.strReceivedExpData = "Tester draws Load of 11 ohms.";
            lststatus.Add(_LoadI);

            StatusMessageElement _LoadJ = new StatusMessageElement(MsgType.AssertionMessage, true, 11);
            // 9.6 Ω ends the ladder and anchors the final Vr check.
            _LoadJ.EloadinOhms = 9.6;
            _LoadJ.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadJ);

            return new StatusMessage(lststatus, 4);
        }

        //MP1C
        public StatusMessage AddStatusMsgs_MP1C()
        {
            // The MP1C sequence: communication and nine loads from 240 to 12 Ω.
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            _LoadA.EloadinOhms = 240;
            _LoadA.strReceivedExpData = "Tester draws Load of 240 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 120;
            _LoadB.strReceivedExpData = "Tester draws Load of 120 ohms.";
            lststatus.Add(_LoadB);

            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 82;
            _LoadC.strReceivedExpData = "Tester draws Load of 82 ohms.";
            lststatus.Add(_LoadC);

            StatusMessageElement _LoadD = new StatusMessageElement(MsgType.AssertionMessage, true, 5);
            _LoadD.EloadinOhms = 42;
            _LoadD.strReceivedExpData = "Tester draws Load of 42 ohms.";
            lststatus.Add(_LoadD);

            StatusMessageElement _LoadE = new StatusMessageElement(MsgType.AssertionMessage, true, 6);
            _LoadE.EloadinOhms = 27;
            _LoadE.strReceivedExpData = "Tester draws Load of 27 ohms.";
            lststatus.Add(_LoadE);

            StatusMessageElement _LoadF = new StatusMessageElement(MsgType.AssertionMessage, true, 7);
            _LoadF.EloadinOhms = 20;
            _LoadF.strReceivedExpData = "Tester draws Load of 20 ohms.";
            lststatus.Add(_LoadF);

            StatusMessageElement _LoadG = new StatusMessageElement(MsgType.AssertionMessage, true, 8);
            _LoadG.EloadinOhms = 16;
            _LoadG.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadG);

            StatusMessageElement _LoadH = new StatusMessageElement(MsgType.AssertionMessage, true, 9);
            // 14.4 Ω appears only in MP1C's ladder.
            _LoadH.EloadinOhms = 14.4;
            _LoadH.strReceivedExpData = "Tester draws Load of 14.4 ohms.";
            lststatus.Add(_LoadH);

            StatusMessageElement _LoadI = new StatusMessageElement(MsgType.AssertionMessage, true, 10);
            _LoadI.EloadinOhms = 12;
            _LoadI.strReceivedExpData = "Tester draws Load of 12 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadI);

            return new StatusMessage(lststatus, 4);

        }

        //MP3
        public StatusMessage AddStatusMsgs_MP3()
        {
            // The MP3 sequence, element for element the same as MP1B's.
            List<StatusMessageElement> lststatus = new List<StatusMessageElement>();

            StatusMessageElement _Comm = new StatusMessageElement(MsgType.ControlError, false, 1);
            _Comm.strReceivedExpData = "Tester established Communication with BSUT.";
            _Comm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatus.Add(_Comm);

            StatusMessageElement _LoadA = new StatusMessageElement(MsgType.AssertionMessage, true, 2);
            _LoadA.EloadinOhms = 192;
            _LoadA.strReceivedExpData = "Tester draws Load of 192 ohms.";
            lststatus.Add(_LoadA);

            StatusMessageElement _LoadB = new StatusMessageElement(MsgType.AssertionMessage, true, 3);
            _LoadB.EloadinOhms = 96;
            _LoadB.strReceivedExpData = "Tester draws Load of 96 ohms.";
            lststatus.Add(_LoadB);

            StatusMessageElement _LoadC = new StatusMessageElement(MsgType.AssertionMessage, true, 4);
            _LoadC.EloadinOhms = 82;
            _LoadC.strReceivedExpData = "Tester draws Load of 82 ohms.";
            lststatus.Add(_LoadC);

            StatusMessageElement _LoadD = new StatusMessageElement(MsgType.AssertionMessage, true, 5);
            _LoadD.EloadinOhms = 42;
            _LoadD.strReceivedExpData = "Tester draws Load of 42 ohms.";
            lststatus.Add(_LoadD);

            StatusMessageElement _LoadE = new StatusMessageElement(MsgType.AssertionMessage, true, 6);
            _LoadE.EloadinOhms = 27;
            _LoadE.strReceivedExpData = "Tester draws Load of 27 ohms.";
            lststatus.Add(_LoadE);

            StatusMessageElement _LoadF = new StatusMessageElement(MsgType.AssertionMessage, true, 7);
            _LoadF.EloadinOhms = 20;
            _LoadF.strReceivedExpData = "Tester draws Load of 20 ohms.";
            lststatus.Add(_LoadF);

            StatusMessageElement _LoadG = new StatusMessageElement(MsgType.AssertionMessage, true, 8);
            _LoadG.EloadinOhms = 16;
            _LoadG.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststatus.Add(_LoadG);

            StatusMessageElement _LoadH = new StatusMessageElement(MsgType.AssertionMessage, true, 9);
            _LoadH.EloadinOhms = 13;
            _LoadH.strReceivedExpData = "Tester draws Load of 13 ohms.";
            lststatus.Add(_LoadH);

            StatusMessageElement _LoadI = new StatusMessageElement(MsgType.AssertionMessage, true, 10);
            _LoadI.EloadinOhms = 11;
            _LoadI.strReceivedExpData = "Tester draws Load of 11 ohms.";
            lststatus.Add(_LoadI);

            StatusMessageElement _LoadJ = new StatusMessageElement(MsgType.AssertionMessage, true, 11);
            // 9.6 Ω, the last load ValidateSubtestEPP4 checks.
            _LoadJ.EloadinOhms = 9.6;
            _LoadJ.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            lststatus.Add(_LoadJ);

            return new StatusMessage(lststatus, 4);
        }

        /// <summary>
        /// Get expected current limit for the given coil and load
        /// </summary>
        /// <param name="coil"></param>
        /// <param name="dohms"></param>
        /// <returns></returns>
        public double GetLoadValuebasedoncoil(CoilType coil, double dohms)
        {
            // Returns 80% of the current that the nominal rectified voltage for the coil would
            // push through dohms, by Ohm's law. For example, A2 at 8.7 Ω gives 7.0 / 8.7 × 0.8 ≈
            // 0.64 A. Coils not listed return 0, which any positive current exceeds. A dohms of 0
            // gives infinity, so the check can never pass.
            if (coil == CoilType.COIL_A1)
            {
                // A1 and A3 share 4.2 V, A5 and A11 share 5.0 V; these match the Vr targets their
                // subtests regulate to.
                return 4.2 / dohms * 0.8;
            }
            else if (coil == CoilType.Coil_A2)
            {
                // A2 at 16 Ω gives 7.0 / 16 × 0.8 = 0.35 A.
                return 7.0 / dohms * 0.8;
            }
            else if (coil == CoilType.Coil_A3)
            {
                // A3 at 64 Ω gives 4.2 / 64 × 0.8 ≈ 0.0525 A.
                return 4.2 / dohms * 0.8;
            }
            else if (coil == CoilType.Coil_A4)
            {
                // A4 at 127 Ω gives 7.5 / 127 × 0.8 ≈ 0.047 A.
                return 7.5 / dohms * 0.8;
            }
            else if (coil == CoilType.Coil_A5)
            {
                // A5 at 5 Ω gives 5.0 / 5 × 0.8 = 0.8 A.
                return 5.0 / dohms * 0.8;
            }
            else if (coil == CoilType.Coil_A8)
            {
                // Coil_A8 gets 8.5 V; no subtest in this class starts on that coil.
                return 8.5 / dohms * 0.8;
            }
            else if (coil == CoilType.COIL_A11)
            {
                // A11 shares A5's 5.0 V, so at 8 Ω both give 0.5 A.
                return 5.0 / dohms * 0.8;
            }
            else
                return 0;
        }

        #endregion
    }
}
