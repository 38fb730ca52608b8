/*
 * Drives a seven-part power transfer and power control test case on a tester and then grades what
 * was captured. ExecuteTestcase wraps every selected sub-test in one service session. For each
 * sub-test it moves the tester through a default and an execution position, waits for messages,
 * and stores the capture as a QIvalidationhelper tagged with its subtest enum. ValidateTest later
 * walks those helpers and hands each to one of seven validators, which find protocol phases and
 * packets through ObjComm.objhelper and sample rectified voltage around a chosen control error
 * packet. The helper list is the only state passed from execution to validation, so
 * ExecuteTestcase has to run first, and testCase must be assigned before either call.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Fulfils the iTestCase contract through three settable properties. The helper list is created
    /// once per instance in the constructor and nothing in this class empties it, so each
    /// ExecuteTestcase call on the same instance appends to whatever earlier calls stored, and
    /// ValidateTest then sees all of them.
    /// </summary>
    public class TD_5_3_5_4_Power_transfer_power_control : iTestCase
    {
        /// <summary>
        /// Exposes the same field as testObj. ExecuteTestcase and ValidateTest both read
        /// TestResultObject through it without a null check, so a caller must assign it before
        /// running either method.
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
        /// Every tester command in ExecuteTestcase and every objhelper lookup in the validators
        /// goes through this object. Replacing it after construction therefore changes where both
        /// execution and validation send their calls.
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
        /// Carries the captured data from ExecuteTestcase to ValidateTest. ValidateTest reads each
        /// entry's CompSubtestEnum to choose a validator, and the validators read its qIMsgs list
        /// and QIPhaseControl data to grade the run.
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
        /// Backing fields for the three properties. m_ObjComm and _qivalidation are filled by the
        /// constructor, while testObj stays null until the testCase setter is called.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;

        List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Takes the tester communication object from GetTesterCommCfgObject and starts with an
        /// empty helper list. With that empty list, a ValidateTest call made before any execution
        /// goes straight to the branch that marks the whole test case NotTested.
        /// </summary>
        public TD_5_3_5_4_Power_transfer_power_control()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Runs each selected sub-test in a fixed order: 20a, 20b and 21 for every DUT, then four
        /// more only for EPP. Each selected sub-test adds one QIvalidationhelper with the messages
        /// it captured. The return value is always false, so callers cannot read pass or fail from
        /// it.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // The service is started once for the whole test case and stopped once at the end.
            // Every sub-test runs inside that one session.
            ObjComm.Start_Service(testObj.TestId);
            // Sub-tests 20a, 20b and 21 always use A11. The EPP block below replaces this with a
            // coil chosen from the potential power.
            CoilType usedcointype = CoilType.A11;

            ComplianceSubtestEnum subtype = ComplianceSubtestEnum.NONE;
            // Indices 0 to 6 are read below, so a list of seven or more entries is required. With
            // fewer entries nothing runs, but Start_Service and Stop_Service still pair up.
            if (testCase.TestResultObject.TestList.Count > 6)
            {
                // Execution picks sub-tests by position in TestList, while ValidateTest later
                // finds their result objects by m_SubtestEnum. The entry at index 0 therefore has
                // to be the one tagged Test_20a; otherwise the Skipped mark set in this block
                // lands on a different object from the one validation inspects.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    // The instruction text is built for every selected run but is read only by the
                    // manual-mode dialog below; in automatic mode it is discarded.
                    string _stepsteps = "Monitor Picoscope application and measure from Control Error Value +60 to next Control Error packet .," + Environment.NewLine + "Update Measured values.";
                    // The second argument selects the step within test 24. EPP sub-tests reuse
                    // steps 1 to 3 and add step 4, each with its own coil.
                    ObjComm.StartTestCase(24, 1, usedcointype);
                    // The tester is first parked at its default position on A13, then driven on
                    // the working coil. The 500 ms wait lets the default position settle before
                    // execution begins.
                    ObjComm.Pol_UserInteractions(TestAction.DefaultPosition, CoilType.A13);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Execution, usedcointype);
                    // In manual mode the operator is shown the measurement steps and confirms
                    // them, so the message wait is skipped. In automatic mode the code blocks
                    // until valid messages arrive or the five-minute limit expires.
                    if (ModuleHelper.IsManualMode)
                    {
                        // The dialog is titled with the test case enum name and offers only an OK
                        // button, so it has no cancel path. Skipping is read separately from
                        // ModuleHelper.IsSkip_testCase after this call returns.
                        FWAppObj.FWHost.ShowMessage(_stepsteps, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                    }
                    else
                    {
                        // The status message from AddStatusMsgs20a tells the operator whether the
                        // tester has reached power transfer while the wait runs.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs20a());
                    }
                    // A skip only sets this sub-test to Skipped here. The captured messages are
                    // still stored, and ValidateTest turns Skipped into NotTested instead of
                    // validating.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        // Only entry 0 is marked Skipped here; the parent test case result is not
                        // changed by a skip.
                        testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                        // The description carries the Minor error code. A skipped sub-test still
                        // goes on to add its helper, which is how ValidateTest later finds it and
                        // turns it into NotTested.
                        testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", (int)ErrorCode.Minor);
                    }
                    // Getupdatedmsgs is read after the wait, so the helper holds whatever was
                    // captured during this sub-test, tagged with the subtest enum that
                    // ValidateTest matches on.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_20a, usedcointype));
                }
                // Index 1 must likewise be the Test_20b entry, for the same reason as index 0:
                // validation finds it by enum, not by position.
                if (testCase.TestResultObject.TestList[1].m_IsSelected)
                {
                    // Same sequence as 20a, but the operator measures the response to a control
                    // error of -60.
                    string _stepsteps = "Monitor Picoscope application and measure from Control Error Value -60 to next Control Error packet .," + Environment.NewLine + "Update Measured values.";
                    // Step 2 of the same test number, still on the A11 coil set at the top of the
                    // method.
                    ObjComm.StartTestCase(24, 2, usedcointype);
                    // Same park on A13, 500 ms settle and execution move as in 20a, so the BPP
                    // sub-tests all start from the same tester position.
                    ObjComm.Pol_UserInteractions(TestAction.DefaultPosition, CoilType.A13);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Execution, usedcointype);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(_stepsteps, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                    }
                    else
                    {
                        // AddStatusMsgs20b builds the same single power-transfer status element as
                        // AddStatusMsgs20a, so the operator sees identical guidance for both
                        // sub-tests.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs20b());
                    }
                    // The skip flag is read once per sub-test, after the wait or dialog, and here
                    // affects entry 1 only.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[1].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[1].UpdateTestDesc("Testcase is skipped", (int)ErrorCode.Minor);
                    }
                    // Tagged Test_20b, so ValidateTest routes these messages to ValidateSubtest2.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_20b, usedcointype));
                }

                // Index 2 must be the Test_21 entry so that ValidateTest's enum lookup sees the
                // same object this block may mark Skipped.
                if (testCase.TestResultObject.TestList[2].m_IsSelected)
                {
                    // Sub-test 21 measures the stabilization time from the stop bit of the +60
                    // packet until the rectified voltage reaches 7.2 V.
                    string _stepsteps = "Monitor Picoscope application and measure 𝑡stabilize between the stop bit of Control Error Value +60 to voltage 7.2V.," + Environment.NewLine + "Update Measured values.";
                    // Step 3 on A11. ValidateSubtest3 grades this capture by the time the voltage
                    // takes to reach 7.2 V rather than by voltage bands.
                    ObjComm.StartTestCase(24, 3, usedcointype);
                    ObjComm.Pol_UserInteractions(TestAction.DefaultPosition, CoilType.A13);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Execution, usedcointype);
                    if (ModuleHelper.IsManualMode)
                    {
                        FWAppObj.FWHost.ShowMessage(_stepsteps, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                    }
                    else
                    {
                        // Same five-minute wait; AddStatusMsgs21 again carries the identical
                        // power-transfer status element.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs21());
                    }
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.TestList[2].UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.TestList[2].UpdateTestDesc("Testcase is skipped", (int)ErrorCode.Minor);
                    }
                    // Tagged Test_21, so ValidateTest routes these messages to ValidateSubtest3.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_21, usedcointype));

                }
                // Sub-tests 3 to 6 apply only to EPP profiles. For any other profile they are
                // marked NA in the else branch instead of run.
                if (QIHelper._dutProfile == DutProfile.EPP)
                {
                    // The thresholds are checked in rising order, so the last one passed wins. For
                    // example, potential power 4 gives EPP5, 6 gives EPP10, 8 gives EPP15, and
                    // anything below 3 stays FPP1. The value is cast to int before comparing.
                    usedcointype = CoilType.FPP1;
                    if ((int)ModuleHelper.potentialPower >= 1)
                        usedcointype = CoilType.FPP1;
                    if ((int)ModuleHelper.potentialPower >= 3)
                        usedcointype = CoilType.EPP5;
                    if ((int)ModuleHelper.potentialPower >= 5)
                        usedcointype = CoilType.EPP10;
                    if ((int)ModuleHelper.potentialPower >= 7)
                        usedcointype = CoilType.EPP15;

                    // Index 3 must hold the TC1 entry. This block and the three after it all run
                    // on the coil chosen from potential power just above, so the four EPP captures
                    // share one coil.
                    if (testCase.TestResultObject.TestList[3].m_IsSelected)
                    {
                        // The EPP sub-tests use a ten-minute wait and pass no status message. They
                        // also show no manual-mode dialog, so they always wait for messages.
                        ObjComm.StartTestCase(24, 1, usedcointype);
                        //GO to standby with A13 coil
                        ObjComm.Pol_UserInteractions(TestAction.DefaultPosition, CoilType.A13);
                        // Unlike sub-tests 20a to 21, no 500 ms wait separates the
                        // default-position move from the execution move in the EPP blocks.
                        ObjComm.Pol_UserInteractions(TestAction.Execution, usedcointype);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        // The skip check applies to entry 3, and as in the earlier blocks the
                        // helper is still added afterwards.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[3].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[3].UpdateTestDesc("Testcase is skipped", (int)ErrorCode.Minor);
                        }
                        // Each EPP sub-test is tagged with its own subtest enum, which
                        // ValidateTest maps to ValidateSubtestEPP1 to EPP4 in that order.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1, usedcointype));
                    }
                    // Index 4 must hold the TC1b entry. ValidateSubtestEPP2 later grades it only
                    // when ModuleHelper.PotentialPowerValue is at least 15.
                    if (testCase.TestResultObject.TestList[4].m_IsSelected)
                    {
                        // Step 2 again, now on the EPP coil instead of A11.
                        ObjComm.StartTestCase(24, 2, usedcointype);
                        //GO to standby with A13 coil
                        ObjComm.Pol_UserInteractions(TestAction.DefaultPosition, CoilType.A13);
                        // The execution move drives the coil chosen from potential power; the park
                        // move before it still uses A13.
                        ObjComm.Pol_UserInteractions(TestAction.Execution, usedcointype);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[4].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[4].UpdateTestDesc("Testcase is skipped", (int)ErrorCode.Minor);
                        }
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1b, usedcointype));

                    }
                    // Index 5 must hold the TC2 entry, which ValidateSubtestEPP3 grades as a -60
                    // step from 7 V.
                    if (testCase.TestResultObject.TestList[5].m_IsSelected)
                    {
                        // Step 3 with the EPP coil; on the BPP path the same step produced the
                        // Tstabilize capture for sub-test 21.
                        ObjComm.StartTestCase(24, 3, usedcointype);
                        //GO to standby with A13 coil
                        ObjComm.Pol_UserInteractions(TestAction.DefaultPosition, CoilType.A13);
                        ObjComm.Pol_UserInteractions(TestAction.Execution, usedcointype);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[5].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[5].UpdateTestDesc("Testcase is skipped", (int)ErrorCode.Minor);
                        }
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2, usedcointype));

                    }

                    // Index 6 must hold the TC2b entry, which ValidateSubtestEPP4 grades as a -60
                    // step from the 11.4 to 12.6 V band.
                    if (testCase.TestResultObject.TestList[6].m_IsSelected)
                    {
                        // Step 4 is used only here. The other three EPP sub-tests reuse steps 1 to
                        // 3 with the EPP coil.
                        ObjComm.StartTestCase(24, 4, usedcointype);
                        //GO to standby with A13 coil
                        ObjComm.Pol_UserInteractions(TestAction.DefaultPosition, CoilType.A13);
                        ObjComm.Pol_UserInteractions(TestAction.Execution, usedcointype);
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount);
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[6].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[6].UpdateTestDesc("Testcase is skipped", (int)ErrorCode.Minor);
                        }
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b, usedcointype));
                    }
                }
                else
                {
                    // Covers indices 3 to 6, exactly the four EPP sub-tests. They are marked NA
                    // with no error code rather than failed.
                    for (int i = 3; i < 7; i++)
                    {
                        // NA is written without checking m_IsSelected, so unselected EPP entries
                        // are marked NA too, and no helper is added for any of them.
                        testCase.TestResultObject.TestList[i].UpdateTestResult(TestResult.NA);
                        testCase.TestResultObject.TestList[i].UpdateTestDesc("This test case is applicable only to EPP's.", (int)ErrorCode.NoError);
                    }
                }
            }
            // Stop_Service is reached on every path through the method, matching the Start_Service
            // at the top.
            ObjComm.Stop_Service(testObj.TestId);
            return result;
        }

        /// <summary>
        /// Walks every stored helper and dispatches it by subtest enum to the matching validator.
        /// Each sub-test's result object is looked up in TestList by the same enum.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            // One try block covers the whole dispatch, so results already written by earlier
            // validators stay in place if a later one throws.
            try
            {
                // No helpers means no sub-test was selected or nothing was captured. The whole
                // test case is then marked NotTested instead of failed.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Helpers are visited in the order ExecuteTestcase added them, which follows
                    // TestList index order for the selected entries.
                    for (int i = 0; i < qIvalidationhelpers.Count; i++)
                    {
                        // The seven checks are separate ifs rather than else-ifs; each helper
                        // carries one enum, so at most one of them acts on a given helper.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_20a)
                        {
                            // Find returns null if no TestList entry carries this enum. The
                            // following property access would then throw, and the catch below
                            // would log it and stop validating the remaining helpers.
                            QITestResult rstestobj1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_20a);
                            // A sub-test skipped during execution is reported as NotTested, and
                            // its captured messages are not evaluated.
                            if (rstestobj1.TestResult == TestResult.SKIPPED)
                            {
                                // Assigns the property directly instead of calling
                                // UpdateTestResult and adds no description, so the only
                                // description on the entry is the one written when it was skipped.
                                rstestobj1.TestResult = TestResult.NOT_TESTED;
                            }
                            else
                            {
                                // The validator adds its sub-results to rstestobj1, the entry
                                // found above, through AddTest.
                                ValidateSubtest1(rstestobj1, qIvalidationhelpers[i]);
                            }
                        }
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_20b)
                        {
                            // List.Find scans TestList from the front and returns the first entry
                            // with this enum, so duplicate enums would send every 20b helper to
                            // that same first entry.
                            QITestResult rstestobj1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_20b);
                            if (rstestobj1.TestResult == TestResult.SKIPPED)
                            {
                                rstestobj1.TestResult = TestResult.NOT_TESTED;
                            }
                            else
                            {
                                ValidateSubtest2(rstestobj1, qIvalidationhelpers[i]);
                            }
                        }

                        // Sub-test 21 results come from ValidateSubtest3, which adds between one
                        // and three sub-results to the entry depending on how far it gets.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_21)
                        {
                            QITestResult rstestobj1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_21);
                            if (rstestobj1.TestResult == TestResult.SKIPPED)
                            {
                                rstestobj1.TestResult = TestResult.NOT_TESTED;
                            }
                            else
                            {
                                ValidateSubtest3(rstestobj1, qIvalidationhelpers[i]);
                            }
                        }
                        // EPP enums reach the helper list only when the profile was EPP during
                        // execution, since the non-EPP branch there adds no helpers.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1)
                        {
                            QITestResult rstestobj1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1);
                            if (rstestobj1.TestResult == TestResult.SKIPPED)
                            {
                                rstestobj1.TestResult = TestResult.NOT_TESTED;
                            }
                            else
                            {
                                ValidateSubtestEPP1(rstestobj1, qIvalidationhelpers[i]);
                            }
                        }
                        // TC1b goes to ValidateSubtestEPP2, which returns without adding anything
                        // to the entry when potential power is below 15.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1b)
                        {
                            QITestResult rstestobj1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1b);
                            if (rstestobj1.TestResult == TestResult.SKIPPED)
                            {
                                rstestobj1.TestResult = TestResult.NOT_TESTED;
                            }
                            else
                            {
                                ValidateSubtestEPP2(rstestobj1, qIvalidationhelpers[i]);
                            }

                        }
                        // TC2 goes to ValidateSubtestEPP3, which, like EPP1, has no
                        // potential-power gate.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2)
                        {
                            QITestResult rstestobj1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2);
                            if (rstestobj1.TestResult == TestResult.SKIPPED)
                            {
                                rstestobj1.TestResult = TestResult.NOT_TESTED;
                            }
                            else
                            {
                                ValidateSubtestEPP3(rstestobj1, qIvalidationhelpers[i]);
                            }

                        }
                        // TC2b goes to ValidateSubtestEPP4, gated on potential power like EPP2.
                        if (qIvalidationhelpers[i].CompSubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b)
                        {
                            QITestResult rstestobj1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b);
                            if (rstestobj1.TestResult == TestResult.SKIPPED)
                            {
                                rstestobj1.TestResult = TestResult.NOT_TESTED;
                            }
                            else
                            {
                                ValidateSubtestEPP4(rstestobj1, qIvalidationhelpers[i]);
                            }

                        }
                    }
                }
                else
                {
                    //Could not parse messages Invalidate the testcase                                
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                    // The NotTested verdict is set on the parent result, not on any sub-test
                    // entry, and carries the NoError code.
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", (int)ErrorCode.NoError);
                }
            }
            catch (Exception e) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "TD_5_3_5_4_Power_transfer_power_control-> ValidateTest()" + e); }
            // Returned unchanged from its initial false, including after an exception has been
            // logged.
            return result;
        }
        /// <summary>
        /// Validates 20a. It checks the phase sequence leading to power transfer, then the
        /// identification and configuration packets, then the rectified-voltage response after a
        /// +60 control error. Sub-results are added to testobj in order 1 to 7.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            //Verify the existence of phases
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4_#20(a)(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            // All seven sub-results are created up front, but each appears in the report only if a
            // path below passes it to testobj.AddTest, so early exits report just testResult1.
            QITestResult testResult2 = new QITestResult("TD 5_3_5_4_#20(a)(1.b) : Verifying Signal strength packet", 2);
            QITestResult testResult3 = new QITestResult("TD 5_3_5_4_#20(a)(1.c) : Verifying Identification packet", 3);
            QITestResult testResult4 = new QITestResult("TD 5_3_5_4_#20(a)(1.d) : Verifying Power control hold off Packet", 4);
            QITestResult testResult5 = new QITestResult("TD 5_3_5_4_#20(a)(1.e) : Verifying Configuration Packet", 5);
            QITestResult testResult6 = new QITestResult("TD 5_3_5_4_#20(a)(1.f) : Verify Tstart = 15ms", 6);
            QITestResult testResult7 = new QITestResult("TD 5_3_5_4_#20(a)(3) : Measure rectified voltages with respective to timings", 8);
            // These hold the signal strength, identification, configuration and capability packets
            // once looked up; only the signal strength lookup runs before the regulation check.
            QIMsg tempobj1 = null;
            QIMsg tempobj2 = null;
            QIMsg tempobj3 = null;
            QIMsg tempobj4 = null;
            //identification and Configuration phase
            QIPhaseControl PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
            // Everything below depends on the power transfer phase index, which anchors the
            // backward search for the ping phase.
            if (PHobj != null)
            {
                // PHobj is reused for each phase in turn: ping here, then identification and
                // configuration, then power transfer, each search starting from the previous
                // phase's index.
                PHobj = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.PingAnalogue, PHobj.index);
                // Only the presence of the signal strength packet is tested; its contents are not
                // inspected.
                tempobj1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.SignalStrength);
                // The BSUT must regulate to 7 V in voltage class 2 before any later check is
                // meaningful. If it does not, only testResult1 is recorded.
                if (ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 7,VoltageClass.Class2))
                {
                    // testResult1 was passed into ValidateBSUT_PTC and is not updated in this
                    // method on the success path, so its verdict and description come from that
                    // call.
                    testobj.AddTest(testResult1);
                    if (tempobj1 != null)
                        testResult2.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.NOT_TESTED);
                        // A missing signal strength packet gives NotTested rather than Failed and
                        // does not stop the checks that follow.
                        testResult2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)ErrorCode.NoError);
                    }
                    testobj.AddTest(testResult2);

                    // Searches forward from the ping phase index, so an identification phase that
                    // occurs earlier in the capture is not picked up.
                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, PHobj.index);
                    // Names the three packet types the identification and configuration phase is
                    // checked for: identification, capability and configuration.
                    List<MsgType> obj = new List<MsgType>() { MsgType.Identification, MsgType.CAP, MsgType.NegotiationConfiguration };
                    // Tstart is checked against 15 ms. The packet checks inside run only when that
                    // phase check succeeds, but testResult6 is recorded either way.
                    if (ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testResult6, PHobj, obj, 15))
                    {
                        // These lookups run only after the phase check has passed, and each reads
                        // from the phase that the check was given.
                        tempobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.Identification);
                        tempobj3 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.NegotiationConfiguration);
                        tempobj4 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.CAP);
                        // The identification packet is verified with 0 as its last argument and
                        // the configuration packet with no extra argument; each call writes into
                        // its own sub-result.
                        ObjComm.objhelper.VerifyIdentificationPacket(testResult3, tempobj2, 0);
                        ObjComm.objhelper.VerifyConfigurationPacket(testResult5, tempobj3);
                        // The hold-off is checked against 100 for the BPP sub-tests, while the EPP
                        // validators use 50.
                        ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult4, tempobj4, 100);
                        testobj.AddTest(testResult3);
                        testobj.AddTest(testResult4);
                        testobj.AddTest(testResult5);
                    }
                    // Added whether or not the phase check passed, so a failing phase reports
                    // sub-results 1, 2 and 6 but not 3, 4 or 5.
                    testobj.AddTest(testResult6);
                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PHobj.index);
                    //Get Error messages with 60 value
                    QIMsg controlErrormsg1 = null; QIMsg controlErrormsg2 = null;
                    // Starts with the first control error of value +60 and the first of value 0
                    // from the start of the capture. The loop below refines the pair so that the 0
                    // packet directly follows the +60 packet.
                    controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 60);
                    controlErrormsg2= ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 0);
                    // The bound is Count - 1 so that index i + 1 is always valid. For an empty or
                    // one-message list the loop does not run and the initial pair is used.
                    for (int i = 0; i < (QipktData.qIMsgs.Count - 1); i++)
                    {
                        // Acts only when index i holds the packet currently chosen as +60. Other
                        // positions are passed over.
                        if (controlErrormsg1 != null && QipktData.qIMsgs[i].GlobalPktIndex == controlErrormsg1.GlobalPktIndex)
                        {
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            // If the next message has the same type as the found packet, the two
                            // are treated as adjacent control errors and the search stops.
                            // Otherwise both are re-fetched starting one position later, and the
                            // loop continues from there.
                            if (QipktData.qIMsgs[i + 1].msgType == controlErrormsg2.msgType)
                            {
                                // Worked case: +60 at index 5 and a ControlError at index 6. At i
                                // = 5 the types match, so the pair becomes the +60 found from 5
                                // and the 0 found from 6, and the loop ends.
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 0);
                                break;
                            }
                            else
                            {
                                // When index i + 1 is not a control error, the +60 candidate moves
                                // to the next one from i + 1 onward, so the loop acts again only
                                // when it reaches that later packet's index.
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            }
                        }
                        else
                        {
                            //Do Nothing
                        }
                    }                        
                    // All timing points below are offsets from the stop time of the +60 packet, in
                    // seconds.
                    if (controlErrormsg1 != null)
                    {
                        // Every sample below is timed from controlErrormsg1 alone;
                        // controlErrormsg2 only feeds the second log line.
                        double minvoltage1 = 0d;
                        double maxvoltage = 0d;
                        // V1 is a 2 ms average taken 50 ms after the packet ends, V2 one taken 123
                        // ms after, and V3 one taken 223 ms after. For example, with a stop time
                        // of 1.000 s, the samples are centred near 1.050, 1.123 and 1.223 s.
                        double potentialvoltagemin = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.002);
                        double potentialvoltagemax = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.123, 0.002);
                        double measuredvoltage3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.223, 0.002);
                        // This overload returns the minimum and maximum over a 0.173 s span
                        // starting at +50 ms, so it covers the region between the V1 and V3
                        // samples.
                        FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.173, out minvoltage1, out maxvoltage);
                        // Both packet times are logged with the average voltage over the first 50
                        // ms of each packet, as context for the limit checks.
                        testResult7.UpdateTestDesc("Control error packet with value +60 is measured at : " + ModuleHelper.FormatTime(controlErrormsg1.dStartTime, Units.MSEC)+" measured value is "+ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStartTime, 0.05)), (int)ErrorCode.NoError);
                        // Logs the 0 packet the same way as the +60 packet, so both timing lines
                        // come before any limit failure text in the description.
                        testResult7.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(controlErrormsg2.dStartTime, Units.MSEC) + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg2.dStartTime, 0.05)), (int)ErrorCode.NoError);
                        // V1 must still be near the 7 V set point, between 6.9 and 7.1 V, before
                        // the step takes effect.
                        if (potentialvoltagemin > 7.1 || potentialvoltagemin < 6.9)
                        {
                            // Each failed band adds its own line, so one run can report up to five
                            // limit violations under a single Failed result.
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage V1 is "+ModuleHelper.FormatVolt(potentialvoltagemin)+" , Limits: [6.9V ~ 7.1V]", (int)ErrorCode.NoError);
                        }
                        // After the +60 step, V2 must have risen into 7.2 to 9.0 V.
                        if (potentialvoltagemax < 7.2 || potentialvoltagemax > 9)
                        {
                            // V2 is the 2 ms sample at +123 ms; a value below 7.2 V means the
                            // voltage had not risen into the band by then.
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax) + " , Limits: [7.2V ~ 9.0V]", (int)ErrorCode.NoError);
                        }
                        // val3 is the lower V3 reference, while the upper bound uses the literal 9
                        // in the expression below.
                        double val3 = 7.2; double factorval = 2;
                        // Worked bounds: 7.2 V minus 2% is 7.056 V, and 9.0 V plus 2% is 9.18 V.
                        if (measuredvoltage3 < (val3 - ((factorval / 100) * val3)) || measuredvoltage3 > (9 + ((factorval / 100) * 9)))
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3) + " , Limits: [(7.2 - 2%)V ~ (9.0 + 2%)V]", (int)ErrorCode.NoError);
                        }
                        // Vmin only has a floor of 6.9 V, so the voltage must not dip below the
                        // start band while rising.
                        if (minvoltage1 < 6.9)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1) + " , Limits: [>=6.9V]", (int)ErrorCode.NoError);
                        }
                        // Vmax must lie between 7.2 and 9.475 V.
                        if (maxvoltage < 7.2 || maxvoltage > 9.475)
                        {
                            // Vmax's ceiling of 9.475 V is above V3's upper bound of 9.18 V, so a
                            // short overshoot between the sampling points can still pass while V3
                            // itself must settle lower.
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage) + " , Limits: [7.2V ~ 9.475V]", (int)ErrorCode.NoError);
                        }
                        // Each failing check sets Failed and adds a description. Passed is set
                        // only if no check has changed the result from NotRun.
                        if (testResult7.TestResult == TestResult.NOT_RUN)
                            testResult7.UpdateTestResult(TestResult.PASS);
                        // The measured values are logged whether the checks pass or fail.
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V1 is "+ModuleHelper.FormatVolt(potentialvoltagemin), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage), (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                    else
                    {
                        // Without a +60 packet no voltage can be sampled, so the step is NotTested
                        // rather than Failed.
                        testResult7.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult7.UpdateTestDesc("Tester could send Control Error Message with Control Error value -60.", (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                }
                else
                {
                    testobj.AddTest(testResult1);
                }
            }
            else
            {
                // With no power transfer phase captured, nothing after the connection step can be
                // measured, so only testResult1 is reported.
                testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)ErrorCode.NoError);
                testobj.AddTest(testResult1);
            }
            return result;
        }
        /// <summary>
        /// Validates 20b. The flow is the same as ValidateSubtest1, but for a -60 control error, so
        /// the voltage limits describe a drop from 7 V.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            //Verify the existence of phases
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4_#20(b)(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            // Labels mirror ValidateSubtest1 with 20(b) in place of 20(a); numbering and creation
            // order are the same.
            QITestResult testResult2 = new QITestResult("TD 5_3_5_4_#20(b)(1.b) : Verifying Signal strength packet", 2);
            QITestResult testResult3 = new QITestResult("TD 5_3_5_4_#20(b)(1.c) : Verifying Identification packet", 3);
            QITestResult testResult4 = new QITestResult("TD 5_3_5_4_#20(b)(1.d) : Verifying Power control hold off Packet", 4);
            QITestResult testResult5 = new QITestResult("TD 5_3_5_4_#20(b)(1.e) : Verifying Configuration Packet", 5);
            QITestResult testResult6 = new QITestResult("TD 5_3_5_4_#20(b)(1.f) : Verify Tstart = 15ms", 6);
            QITestResult testResult7 = new QITestResult("TD 5_3_5_4_#20(b)(3) : Measure rectified voltages with respective to timings", 8);
            QIMsg tempobj1 = null;
            QIMsg tempobj2 = null;
            QIMsg tempobj3 = null;
            QIMsg tempobj4 = null;
            //identification and Configuration phase
            QIPhaseControl PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
            // From here up to the voltage checks the flow repeats ValidateSubtest1 step for step,
            // including 7 V class 2 regulation and the hold-off value of 100.
            if (PHobj != null)
            {
                PHobj = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.PingAnalogue, PHobj.index);
                tempobj1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.SignalStrength);
                if (ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 7, VoltageClass.Class2))
                {
                    testobj.AddTest(testResult1);
                    if (tempobj1 != null)
                        testResult2.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)ErrorCode.NoError);
                    }
                    testobj.AddTest(testResult2);

                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, PHobj.index);
                    List<MsgType> obj = new List<MsgType>() { MsgType.Identification, MsgType.CAP, MsgType.NegotiationConfiguration };
                    if (ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testResult6, PHobj, obj, 15))
                    {
                        tempobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.Identification);
                        tempobj3 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.NegotiationConfiguration);
                        tempobj4 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.CAP);
                        ObjComm.objhelper.VerifyIdentificationPacket(testResult3, tempobj2, 0);
                        ObjComm.objhelper.VerifyConfigurationPacket(testResult5, tempobj3);
                        ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult4, tempobj4, 100);
                        testobj.AddTest(testResult3);
                        testobj.AddTest(testResult4);
                        testobj.AddTest(testResult5);
                    }
                    testobj.AddTest(testResult6);
                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PHobj.index);
                    //Get Error messages with 60 value
                    QIMsg controlErrormsg1 = null; QIMsg controlErrormsg2 = null;
                    // Looks for the -60 packet, and pairs it with a 0 packet fetched with value 0
                    // passed explicitly.
                    controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, -60);
                    // The 0 partner is sought the same way as in 20a; only the first packet's
                    // value changes to -60.
                    controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 0);
                    // Same pairing walk as 20a. Worked case: -60 at index 9 followed by a
                    // ControlError at index 10 ends the loop at i = 9 with the pair taken from 9
                    // and 10.
                    for (int i = 0; i < (QipktData.qIMsgs.Count - 1); i++)
                    {
                        if (controlErrormsg1 != null && QipktData.qIMsgs[i].GlobalPktIndex == controlErrormsg1.GlobalPktIndex)
                        {
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            if (QipktData.qIMsgs[i + 1].msgType == controlErrormsg2.msgType)
                            {
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, -60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 0);
                                break;
                            }
                            else
                            {
                                // When index i + 1 is not a control error, the -60 candidate moves
                                // forward and the loop keeps scanning for its new position.
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, -60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            }
                        }
                        else
                        {
                            //Do Nothing
                        }
                    }
                    if (controlErrormsg1 != null)
                    {
                        double minvoltage1 = 0d;
                        double maxvoltage = 0d;
                        // Same 50, 123 and 223 ms sampling offsets as 20a, measured from the -60
                        // packet's stop time.
                        double potentialvoltagemin = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.002);
                        double potentialvoltagemax = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.123, 0.002);
                        double measuredvoltage3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.223, 0.002);
                        FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.173, out minvoltage1, out maxvoltage);
                        testResult7.UpdateTestDesc("Control error packet with value -60 is measured at : " + ModuleHelper.FormatTime(controlErrormsg1.dStartTime, Units.MSEC) + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStartTime, 0.05)), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(controlErrormsg2.dStartTime, Units.MSEC) + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg2.dStartTime, 0.05)), (int)ErrorCode.NoError);
                        // The starting band of 6.9 to 7.1 V is the same as 20a, since both
                        // sub-tests begin regulated at 7 V.
                        if (potentialvoltagemin > 7.1 || potentialvoltagemin < 6.9)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage V1 is " + ModuleHelper.FormatVolt(potentialvoltagemin) + " , Limits: [6.9V ~ 7.1V]", (int)ErrorCode.NoError);
                        }
                        // After the -60 step, V2 must have fallen into 5.0 to 6.8 V.
                        if (potentialvoltagemax < 5 || potentialvoltagemax > 6.8)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax) + " , Limits: [5.0V ~ 6.8V]", (int)ErrorCode.NoError);
                        }
                        // Here val3 is the upper reference; the lower V3 bound uses the literal 5.
                        double val3 = 6.8; double factorval = 2;
                        // Worked bounds: 5.0 V minus 2% is 4.9 V, and 6.8 V plus 2% is 6.936 V.
                        if (measuredvoltage3 < (5 - ((factorval / 100) * 5)) || measuredvoltage3 > (val3 + ((factorval / 100) * val3)))
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3) + " , Limits: [(5.0 - 2%)V ~ (6.8+ 2%)V]", (int)ErrorCode.NoError);
                        }
                        // Vmin over the window must stay within 4.525 to 6.8 V.
                        if (minvoltage1 < 4.525 || minvoltage1 > 6.8)
                        {
                            // Unlike 20a, Vmin is checked on both sides; its floor of 4.525 V sits
                            // below V3's lower bound of 4.9 V.
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1) + " , Limits: [4.525V ~ 6.8V]", (int)ErrorCode.NoError);
                        }
                        // Vmax has only a ceiling of 7.1 V, so the voltage must not rise above the
                        // start band while falling.
                        if (maxvoltage > 7.1)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage) + " , Limits: [<=7.1V]", (int)ErrorCode.NoError);
                        }
                        if (testResult7.TestResult == TestResult.NOT_RUN)
                            testResult7.UpdateTestResult(TestResult.PASS);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(potentialvoltagemin), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage), (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                    else
                    {
                        // NotTested when no -60 packet was found, so no voltage sample is taken.
                        testResult7.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult7.UpdateTestDesc("Tester could send Control Error Message with Control Error value +60.", (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                }
                else
                {
                    // testResult1 carries whatever verdict ValidateBSUT_PTC gave it, and no later
                    // sub-result is reported.
                    testobj.AddTest(testResult1);
                }
            }
            else
            {
                testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)ErrorCode.NoError);
                testobj.AddTest(testResult1);
            }
            return result;
        }
        /// <summary>
        /// Validates 21. It requires the same regulation to 7 V and the hold-off packet, then
        /// measures how long after the +60 packet the voltage first reaches 7.2 V.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            //Verify the existence of phases
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4_#21(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            // Only three sub-results exist for this sub-test; signal strength, identification,
            // configuration and Tstart are not checked here.
            QITestResult testResult8 = new QITestResult("TD 5_3_5_4_#21(1.b) : Verifying Power control hold off Packet", 2);
            QITestResult testResult9 = new QITestResult("TD 5_3_5_4_#21(3) : Measure Tstabilize just before rectified voltage crosses 7.2", 5);
            QIMsg tempobj4 = null;
            //identification and Configuration phase
            QIPhaseControl PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0);
            // The power transfer search passes 0 as its last argument, where the 20a and 20b
            // validators pass 3.
            if (PHobj != null)
            {
                // The ping phase is found only to anchor the following identification phase
                // search; no packet is read from it.
                PHobj = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.PingAnalogue, PHobj.index);
                if (ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 7, VoltageClass.Class2))
                {
                    // testResult1 is added with the verdict ValidateBSUT_PTC wrote into it.
                    testobj.AddTest(testResult1);
                    // Hold-off is checked on the CapabilityPacket of the identification phase,
                    // with the same value of 100 as 20a.
                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, PHobj.index);
                    // Only the capability packet is looked up, and no phase check guards it,
                    // unlike 20a where the hold-off check runs only after the identification phase
                    // check passes.
                    tempobj4 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.CAP);
                    ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult8, tempobj4, 100);
                    // The hold-off result is added whatever its verdict, before the timing
                    // measurement.
                    testobj.AddTest(testResult8);
                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PHobj.index);
                    //Get Error messages with 60 value
                    QIMsg controlErrormsg1 = null; QIMsg controlErrormsg2 = null;
                    // The +60 and 0 pair is located exactly as in ValidateSubtest1.
                    controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 60);
                    controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 0);
                    for (int i = 0; i < (QipktData.qIMsgs.Count - 1); i++)
                    {
                        if (controlErrormsg1 != null && QipktData.qIMsgs[i].GlobalPktIndex == controlErrormsg1.GlobalPktIndex)
                        {
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            if (QipktData.qIMsgs[i + 1].msgType == controlErrormsg2.msgType)
                            {
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 0);
                                break;
                            }
                            else
                            {
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            }
                        }
                        else
                        {
                            //Do Nothing
                        }
                    }
                    // The sequenced list is built from the pair even when either entry is null.
                    // Nothing below reads it.
                    List<QIMsg> QIMsgs = new List<QIMsg>() { controlErrormsg1, controlErrormsg2 };
                    List<QIMsg> sequenceQIMsgs = ObjComm.objhelper.GetSequencedQIMsgsfromList(QipktData.qIMsgs, QIMsgs);
                    // The timing check needs only the +60 packet's stop time; the 0 packet is used
                    // just for the log lines below.
                    if (controlErrormsg1 != null)
                    {
                        testResult9.UpdateTestDesc("Control error packet with value +60 is measured at : " + ModuleHelper.FormatTime(controlErrormsg1.dStartTime, Units.MSEC) + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStartTime, 0.05)), (int)ErrorCode.NoError);
                        testResult9.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(controlErrormsg2.dStartTime, Units.MSEC) + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg2.dStartTime, 0.05)), (int)ErrorCode.NoError);
                        // Looks on data series 2 for the clock tick where the value reaches 7.2,
                        // searching 0.23 s from the +60 packet's stop time. The tick is then
                        // converted back to seconds.
                        long ticks = FWAppObj.FWHost.RTDataManager.GetClockTickForValue(2, controlErrormsg1.dStopTime, 0.23, 7.2);
                        // The crossing time is then subtracted from dStopTime, so both are treated
                        // as seconds on one time base.
                        double time = FWAppObj.FWHost.RTDataManager.GetTimeForTicks(ticks);
                        // Tstabilize is the gap between the packet stop and the crossing. For
                        // example, a stop at 1.000 s and a crossing at 1.140 s give 0.140 s.
                        double Tstablize = Math.Abs(controlErrormsg1.dStopTime - time);
                        // A non-positive time means no crossing was found. Tstabilize is then
                        // forced to 0 and fails the check below.
                        if (time <= 0)
                            Tstablize = 0;
                        // The limit is a minimum: at least 100 ms must pass before the voltage
                        // reaches 7.2 V.
                        if (Tstablize < 0.1)
                        {
                            // Worked case: a stop at 2.000 s and a crossing at 2.060 s give 0.060
                            // s, below 0.1, so this branch marks the step Failed.
                            testResult9.UpdateTestResult(TestResult.FAIL);
                            testResult9.UpdateTestDesc("BSUT unable to set Tstabilize time, Measured Tstabilize time is "+ModuleHelper.FormatTime(Tstablize)+"at : "+ModuleHelper.FormatTime(controlErrormsg1.dStopTime)+" Expected is : >=100mS", (int)ErrorCode.NoError);
                        }
                        else
                        {
                            // A gap of exactly 0.100 s passes, since the check above is a strict
                            // less-than.
                            testResult9.UpdateTestResult(TestResult.PASS);
                            testResult9.UpdateTestDesc("Measured BSUT time is " + ModuleHelper.FormatTime(Tstablize) + " Limits : >=100mS", (int)ErrorCode.NoError);
                        }
                    }
                    else
                    {
                        // Without a +60 packet there is no stop time to measure from, so
                        // Tstabilize is NotTested.
                        testResult9.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult9.UpdateTestDesc("Tester could send Control Error Message with Control Error value +60.", (int)ErrorCode.NoError);
                    }
                    // testResult9 is added on every branch that got past regulation, whether
                    // Passed, Failed or NotTested.
                    testobj.AddTest(testResult9);
                }
                else
                {
                    // When regulation to 7 V fails, testResult1 is set to Failed but not added.
                    // testResult9 is added with only an explanatory description.
                    testResult1.UpdateTestResult(TestResult.FAIL);
                    testResult9.UpdateTestDesc("Since BSUT could not able to regulate 7.2Volts, we cannot measure Tstabilize", (int)ErrorCode.NoError);
                    testobj.AddTest(testResult9);
                }
            }
            else
            {
                testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)ErrorCode.NoError);
                testobj.AddTest(testResult1);
            }
            return result;
        }

        /// <summary>
        /// EPP counterpart of 20a. testResult1 is recorded as Passed or Failed and the remaining
        /// checks still run, instead of stopping on a regulation failure. It uses voltage class 0
        /// and a hold-off of 50.
        /// </summary>
        public bool ValidateSubtestEPP1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            //Verify the existence of phases
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4_TPR#1F(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            // Labels use the TPR#1F prefix; sub-result creation order and numbering match
            // ValidateSubtest1.
            QITestResult testResult2 = new QITestResult("TD 5_3_5_4_TPR#1F(1.b) : Verifying Signal strength packet", 2);
            QITestResult testResult3 = new QITestResult("TD 5_3_5_4_TPR#1F(1.c) : Verifying Identification packet", 3);
            QITestResult testResult4 = new QITestResult("TD 5_3_5_4_TPR#1F(1.d) : Verifying Power control hold off Packet", 4);
            QITestResult testResult5 = new QITestResult("TD 5_3_5_4_TPR#1F(1.e) : Verifying Configuration Packet", 5);
            QITestResult testResult6 = new QITestResult("TD 5_3_5_4_TPR#1F(1.f) : Verify Tstart = 15ms", 6);
            QITestResult testResult7 = new QITestResult("TD 5_3_5_4_TPR#1F(3) : Measure rectified voltages with respective to timings", 8);
            QIMsg tempobj1 = null;
            QIMsg tempobj2 = null;
            QIMsg tempobj3 = null;
            QIMsg tempobj4 = null;
            //identification and Configuration phase
            QIPhaseControl PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
            // A missing power transfer phase still ends validation with only testResult1 reported
            // as NotTested, as in the BPP validators.
            if (PHobj != null)
            {
                PHobj = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.PingAnalogue, PHobj.index);
                tempobj1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.SignalStrength);
                // In the EPP validators a failed regulation check does not stop validation, so
                // every later sub-result is still produced.
                if (ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 7, VoltageClass.Class0))
                    testResult1.UpdateTestResult(TestResult.PASS);
                else
                testResult1.UpdateTestResult(TestResult.FAIL);
                // testResult1 is added before any further check, whatever its verdict, so an EPP
                // report starts with it whenever a power transfer phase was found.
                testobj.AddTest(testResult1);
                if (tempobj1 != null)
                    testResult2.UpdateTestResult(TestResult.PASS);
                else
                {
                    testResult2.UpdateTestResult(TestResult.NOT_TESTED);
                    testResult2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)ErrorCode.NoError);
                }
                testobj.AddTest(testResult2);

                // Even after a regulation failure, the identification phase search still runs from
                // the ping phase index.
                PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, PHobj.index);
                List<MsgType> obj = new List<MsgType>() { MsgType.Identification, MsgType.CAP, MsgType.NegotiationConfiguration };
                // Same packet list and 15 ms Tstart check as 20a; only the hold-off value passed
                // below differs.
                if (ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testResult6, PHobj, obj, 15))
                {
                    tempobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.Identification);
                    tempobj3 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.NegotiationConfiguration);
                    tempobj4 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.CAP);
                    ObjComm.objhelper.VerifyIdentificationPacket(testResult3, tempobj2, 0);
                    ObjComm.objhelper.VerifyConfigurationPacket(testResult5, tempobj3);
                    ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult4, tempobj4, 50);
                    testobj.AddTest(testResult3);
                    testobj.AddTest(testResult4);
                    testobj.AddTest(testResult5);
                }
                testobj.AddTest(testResult6);
                PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PHobj.index);
                //Get Error messages with 60 value
                QIMsg controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 60);
                // The +60 and 0 pair is found and refined exactly as in ValidateSubtest1.
                QIMsg controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 0);
                for (int i = 0; i < (QipktData.qIMsgs.Count - 1); i++)
                {
                    if (controlErrormsg1 != null && QipktData.qIMsgs[i].GlobalPktIndex == controlErrormsg1.GlobalPktIndex)
                    {
                        
                        controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                        if (QipktData.qIMsgs[i + 1].msgType == controlErrormsg2.msgType)
                        {
                            controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 60);
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 0);
                            break;
                        }
                        else
                        {
                            controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 60);
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                        }
                    }
                    else
                    {
                        //Do Nothing
                    }
                }
                
                // The voltage block needs only the +60 packet; the 0 packet appears only in the
                // second log line.
                if (controlErrormsg1 != null)
                {
                    // Unlike the BPP validators, the EPP log lines give only the packet times,
                    // with no averaged voltage.
                    testResult7.UpdateTestDesc("Control error packet with value 60 is measured at : " + ModuleHelper.FormatTime(controlErrormsg1.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(controlErrormsg2.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                    double minvoltage1 = 0d;
                    double maxvoltage = 0d;
                    // The EPP timing points are 25, 73 and 173 ms after the +60 packet ends. These
                    // are earlier than the 50, 123 and 223 ms used for 20a. The min/max span still
                    // starts at +50 ms.
                    double potentialvoltagemin = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.025, 0.002);
                    double potentialvoltagemax = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.073, 0.002);
                    double measuredvoltage3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.173, 0.002);
                    // The min/max span is the same 0.173 s from +50 ms as in 20a, so it ends at
                    // +223 ms, past the +173 ms V3 point.
                    FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.173, out minvoltage1, out maxvoltage);
                    // Limits for V1, V2, Vmin and Vmax match ValidateSubtest1; only the sampling
                    // times and the way the V3 bounds are written differ.
                    if (potentialvoltagemin > 7.1 || potentialvoltagemin < 6.9)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        // EPP failure lines do not name V1, V2 or V3, so the value and limits
                        // identify which check failed; the Measured lines at the end name each
                        // value.
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemin) + " , Limits: [6.9V ~ 7.1V]", (int)ErrorCode.NoError);
                    }
                    if (potentialvoltagemax < 7.2 || potentialvoltagemax > 9)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemax) + " , Limits: [7.2V ~ 9.0V]", (int)ErrorCode.NoError);
                    }
                    // These bounds are fixed literals rather than computed from a percentage as in
                    // ValidateSubtest1: 7.2 V minus 2% is 7.056 V, and 9.0 V plus 2% is 9.18 V.
                    if (measuredvoltage3 < 7.056 || measuredvoltage3 > 9.18)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(measuredvoltage3) + " , Limits: [(7.2 - 2%)V ~ (9.0 + 2%)V]", (int)ErrorCode.NoError);
                    }
                    if (minvoltage1 < 6.9)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(minvoltage1) + " , Limits: [>=6.9V]", (int)ErrorCode.NoError);
                    }
                    if (maxvoltage < 7.2 || maxvoltage > 9.475)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(maxvoltage) + " , Limits: [7.2V ~ 9.475V]", (int)ErrorCode.NoError);
                    }
                    if (testResult7.TestResult == TestResult.NOT_RUN)
                        testResult7.UpdateTestResult(TestResult.PASS);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(potentialvoltagemin), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage), (int)ErrorCode.NoError);
                    testobj.AddTest(testResult7);
                }
                else
                {
                    // NotTested when no +60 packet was found; sub-results already added keep their
                    // verdicts.
                    testResult7.UpdateTestResult(TestResult.NOT_TESTED);
                    testResult7.UpdateTestDesc("Tester could send Control Error Message with Control Error value -60.", (int)ErrorCode.NoError);
                    testobj.AddTest(testResult7);
                }
            }
            else
            {
                testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)ErrorCode.NoError);
                testobj.AddTest(testResult1);
            }
            return result;
        }

        /// <summary>
        /// Validates the TC1b data captured with the EPP coil. It runs only when the potential
        /// power is at least 15, and regulation is checked at 6 instead of 7.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            //Verify the existence of phases
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            // Labels use the TPR#MP1B prefix. All seven are created before the potential-power
            // gate below.
            QITestResult testResult2 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.b) : Verifying Signal strength packet", 2);
            QITestResult testResult3 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.c) : Verifying Identification packet", 3);
            QITestResult testResult4 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.d) : Verifying Power control hold off Packet", 4);
            QITestResult testResult5 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.e) : Verifying Configuration Packet", 5);
            QITestResult testResult6 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.f) : Verify Tstart = 15ms", 6);
            QITestResult testResult7 = new QITestResult("TD 5_3_5_4_TPR#MP1B(3) : Measure rectified voltages with respective to timings", 8);
            QIMsg tempobj1 = null;
            QIMsg tempobj2 = null;
            QIMsg tempobj3 = null;
            QIMsg tempobj4 = null;
            // Below 15 the sub-test is marked NotTested with a reason. In that branch testResult1
            // is not added to testobj, so the reason appears only on that object.
            if (ModuleHelper.PotentialPowerValue >= 15)
            {
                //identification and Configuration phase
                QIPhaseControl PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
                // Past the gate the flow matches ValidateSubtestEPP1, apart from the regulation
                // target of 6 and the limits around 12 V.
                if (PHobj != null)
                {
                    PHobj = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.PingAnalogue, PHobj.index);
                    tempobj1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.SignalStrength);
                    // Regulation target 6 with voltage class 0; as in EPP1 the result is forced to
                    // Passed or Failed from the return value.
                    if (ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 6, VoltageClass.Class0))
                        testResult1.UpdateTestResult(TestResult.PASS);
                    else
                        testResult1.UpdateTestResult(TestResult.FAIL);
                    testobj.AddTest(testResult1);
                    if (tempobj1 != null)
                        testResult2.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)ErrorCode.NoError);
                    }
                    testobj.AddTest(testResult2);

                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, PHobj.index);
                    List<MsgType> obj = new List<MsgType>() { MsgType.Identification, MsgType.CAP, MsgType.NegotiationConfiguration };
                    if (ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testResult6, PHobj, obj, 15))
                    {
                        tempobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.Identification);
                        tempobj3 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.NegotiationConfiguration);
                        tempobj4 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.CAP);
                        ObjComm.objhelper.VerifyIdentificationPacket(testResult3, tempobj2, 0);
                        ObjComm.objhelper.VerifyConfigurationPacket(testResult5, tempobj3);
                        // Hold-off value 50, the same as the other EPP validators.
                        ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult4, tempobj4, 50);
                        testobj.AddTest(testResult3);
                        testobj.AddTest(testResult4);
                        testobj.AddTest(testResult5);
                    }
                    testobj.AddTest(testResult6);
                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PHobj.index);
                    //Get Error messages with 60 value
                    QIMsg controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 60);
                    // The pair search is for a +60 step, like EPP1.
                    QIMsg controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 0);
                    for (int i = 0; i < (QipktData.qIMsgs.Count - 1); i++)
                    {
                        if (controlErrormsg1 != null && QipktData.qIMsgs[i].GlobalPktIndex == controlErrormsg1.GlobalPktIndex)
                        {

                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            if (QipktData.qIMsgs[i + 1].msgType == controlErrormsg2.msgType)
                            {
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 0);
                                break;
                            }
                            else
                            {
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            }
                        }
                        else
                        {
                            //Do Nothing
                        }
                    }

                    if (controlErrormsg1 != null)
                    {
                        testResult7.UpdateTestDesc("Control error packet with value 60 is measured at : " + ModuleHelper.FormatTime(controlErrormsg1.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(controlErrormsg2.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                        double minvoltage1 = 0d;
                        double maxvoltage = 0d;
                        // EPP timing points of 25, 73 and 173 ms, the same as EPP1.
                        double potentialvoltagemin = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.025, 0.002);
                        double potentialvoltagemax = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.073, 0.002);
                        double measuredvoltage3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.173, 0.002);
                        FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.173, out minvoltage1, out maxvoltage);
                        // The starting band is 11.4 to 12.6 V, and V2 must rise into 13 to 16 V
                        // after the +60 step.
                        if (potentialvoltagemin > 12.6 || potentialvoltagemin < 11.4)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemin) + " , Limits: [11.4V ~ 12.6V]", (int)ErrorCode.NoError);
                        }
                        if (potentialvoltagemax < 13 || potentialvoltagemax > 16)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemax) + " , Limits: [13.0V ~ 16.0V]", (int)ErrorCode.NoError);
                        }
                        // val3 is the lower V3 reference; the upper bound uses the literal 16.
                        double val3 = 13; double factorval = 2;
                        // Worked bounds: 13 V minus 2% is 12.74 V, and 16 V plus 2% is 16.32 V.
                        if (measuredvoltage3 < (val3 - ((factorval / 100) * val3)) || measuredvoltage3 > (16 + ((factorval / 100) * 16)))
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(measuredvoltage3) + " , Limits: [(13.0 - 2%)V ~ (16.0 + 2%)V]", (int)ErrorCode.NoError);
                        }
                        // Vmin has only a floor, at the bottom of the 11.4 to 12.6 V starting
                        // band.
                        if (minvoltage1 < 11.4)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(minvoltage1) + " , Limits: [>=11.4V]", (int)ErrorCode.NoError);
                        }
                        // Vmax is bounded to 13.0 to 13.4 V, a narrower band than V2's 13 to 16 V.
                        if (maxvoltage < 13 || maxvoltage > 13.4)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(maxvoltage) + " , Limits: [13.0V ~ 13.4V]", (int)ErrorCode.NoError);
                        }
                        if (testResult7.TestResult == TestResult.NOT_RUN)
                            testResult7.UpdateTestResult(TestResult.PASS);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(potentialvoltagemin), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage), (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                    else
                    {
                        testResult7.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult7.UpdateTestDesc("Tester could send Control Error Message with Control Error value -60.", (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                }
                else
                {
                    testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                    testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)ErrorCode.NoError);
                    testobj.AddTest(testResult1);
                }
                // Both branches of the gate return the same constant false.
                return result;
            }
            else
            {
                testResult1.UpdateTestDesc("Potential Power value should be grater than 15W , Verify and re-run", (int)ErrorCode.NoError);
                testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                return result;
            }
        }

        /// <summary>
        /// Validates the TC2 data: a -60 step at 7 V with EPP timing points and a hold-off of 50.
        /// The sub-result labels reuse the TPR#1F text.
        /// </summary>
        public bool ValidateSubtestEPP3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            //Verify the existence of phases
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4_TPR#1F(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult testResult2 = new QITestResult("TD 5_3_5_4_TPR#1F(1.b) : Verifying Signal strength packet", 2);
            QITestResult testResult3 = new QITestResult("TD 5_3_5_4_TPR#1F(1.c) : Verifying Identification packet", 3);
            QITestResult testResult4 = new QITestResult("TD 5_3_5_4_TPR#1F(1.d) : Verifying Power control hold off Packet", 4);
            QITestResult testResult5 = new QITestResult("TD 5_3_5_4_TPR#1F(1.e) : Verifying Configuration Packet", 5);
            QITestResult testResult6 = new QITestResult("TD 5_3_5_4_TPR#1F(1.f) : Verify Tstart = 15ms", 6);
            QITestResult testResult7 = new QITestResult("TD 5_3_5_4_TPR#1F(3) : Measure rectified voltages with respective to timings", 8);
            QIMsg tempobj1 = null;
            QIMsg tempobj2 = null;
            QIMsg tempobj3 = null;
            QIMsg tempobj4 = null;
            //identification and Configuration phase
            QIPhaseControl PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
            // No potential-power gate here, unlike EPP2 and EPP4.
            if (PHobj != null)
            {
                PHobj = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.PingAnalogue, PHobj.index);
                tempobj1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.SignalStrength);
                // Regulation to 7 with class 0, as in EPP1.
                if (ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 7, VoltageClass.Class0))
                    testResult1.UpdateTestResult(TestResult.PASS);
                else
                    testResult1.UpdateTestResult(TestResult.FAIL);
                testobj.AddTest(testResult1);
                if (tempobj1 != null)
                    testResult2.UpdateTestResult(TestResult.PASS);
                else
                {
                    testResult2.UpdateTestResult(TestResult.NOT_TESTED);
                    testResult2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)ErrorCode.NoError);
                }
                testobj.AddTest(testResult2);

                PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, PHobj.index);
                List<MsgType> obj = new List<MsgType>() { MsgType.Identification, MsgType.CAP, MsgType.NegotiationConfiguration };
                if (ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testResult6, PHobj, obj, 15))
                {
                    tempobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.Identification);
                    tempobj3 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.NegotiationConfiguration);
                    tempobj4 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.CAP);
                    ObjComm.objhelper.VerifyIdentificationPacket(testResult3, tempobj2, 0);
                    ObjComm.objhelper.VerifyConfigurationPacket(testResult5, tempobj3);
                    ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult4, tempobj4, 50);
                    testobj.AddTest(testResult3);
                    testobj.AddTest(testResult4);
                    testobj.AddTest(testResult5);
                }
                testobj.AddTest(testResult6);
                PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PHobj.index);
                //Get Error messages with 60 value
                QIMsg controlErrormsg1 = null;
                QIMsg controlErrormsg2 = null;
                // Pairs a -60 packet with the 0 packet that follows, using the same walk as
                // ValidateSubtest2.
                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, -60);
                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 0);
                for (int i = 0; i < (QipktData.qIMsgs.Count - 1); i++)
                {
                    if (controlErrormsg1 != null && QipktData.qIMsgs[i].GlobalPktIndex == controlErrormsg1.GlobalPktIndex)
                    {
                        controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                        if (QipktData.qIMsgs[i + 1].msgType == controlErrormsg2.msgType)
                        {
                            controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, -60);
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 0);
                            break;
                        }
                        else
                        {
                            controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, -60);
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                        }
                    }
                    else
                    {
                        //Do Nothing
                    }
                }

                if (controlErrormsg1 != null)
                {
                    testResult7.UpdateTestDesc("Control error packet with value -60 is measured at : " + ModuleHelper.FormatTime(controlErrormsg1.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(controlErrormsg2.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                    double minvoltage1 = 0d;
                    double maxvoltage = 0d;
                    // Sampled at the EPP offsets of 25, 73 and 173 ms after the -60 packet ends.
                    double potentialvoltagemin = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.025, 0.002);
                    double potentialvoltagemax = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.073, 0.002);
                    double measuredvoltage3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.173, 0.002);
                    FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.173, out minvoltage1, out maxvoltage);
                    // V1, V2 and Vmin limits match ValidateSubtest2; V3 uses fixed literals and
                    // Vmax has a floor instead of a ceiling.
                    if (potentialvoltagemin > 7.1 || potentialvoltagemin < 6.9)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemin) + " , Limits: [6.9V ~ 7.1V]", (int)ErrorCode.NoError);
                    }
                    if (potentialvoltagemax < 5 || potentialvoltagemax > 6.8)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemax) + " , Limits: [5.0V ~ 6.8V]", (int)ErrorCode.NoError);
                    }
                    // Fixed literal bounds: 5.0 V minus 2% is 4.9 V, and 6.8 V plus 2% is 6.936 V.
                    if (measuredvoltage3 < (4.9) || measuredvoltage3 > (6.936))
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(measuredvoltage3) + " , Limits: [(5.0 - 2%)V ~ (6.8+ 2%)V]", (int)ErrorCode.NoError);
                    }
                    if (minvoltage1 < 4.525 || minvoltage1 > 6.8)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(minvoltage1) + " , Limits: [4.525V ~ 6.8V]", (int)ErrorCode.NoError);
                    }
                    // Vmax here must be at least 7.1 V, whereas ValidateSubtest2 limits Vmax to at
                    // most 7.1 V.
                    if (maxvoltage < 7.1)
                    {
                        testResult7.UpdateTestResult(TestResult.FAIL);
                        testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(maxvoltage) + " , Limits: [>=7.1V]", (int)ErrorCode.NoError);
                    }
                    if (testResult7.TestResult == TestResult.NOT_RUN)
                        testResult7.UpdateTestResult(TestResult.PASS);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(potentialvoltagemin), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1), (int)ErrorCode.NoError);
                    testResult7.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage), (int)ErrorCode.NoError);
                    testobj.AddTest(testResult7);
                }
                else
                {
                    testResult7.UpdateTestResult(TestResult.NOT_TESTED);
                    testResult7.UpdateTestDesc("Tester could send Control Error Message with Control Error value +60.", (int)ErrorCode.NoError);
                    testobj.AddTest(testResult7);
                }
            }
            else
            {
                testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)ErrorCode.NoError);
                testobj.AddTest(testResult1);
            }
            return result;
        }

        /// <summary>
        /// Validates the TC2b data: a -60 step from the 11.4 to 12.6 V band. It is gated on
        /// potential power of at least 15, like ValidateSubtestEPP2.
        /// </summary>
        public bool ValidateSubtestEPP4(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool result = false;
            //Verify the existence of phases
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult testResult2 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.b) : Verifying Signal strength packet", 2);
            QITestResult testResult3 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.c) : Verifying Identification packet", 3);
            QITestResult testResult4 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.d) : Verifying Power control hold off Packet", 4);
            QITestResult testResult5 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.e) : Verifying Configuration Packet", 5);
            QITestResult testResult6 = new QITestResult("TD 5_3_5_4_TPR#MP1B(1.f) : Verify Tstart = 15ms", 6);
            QITestResult testResult7 = new QITestResult("TD 5_3_5_4_TPR#MP1B(3) : Measure rectified voltages with respective to timings", 8);
            QIMsg tempobj1 = null;
            QIMsg tempobj2 = null;
            QIMsg tempobj3 = null;
            QIMsg tempobj4 = null;
            // Same gate of 15 as EPP2, read from ModuleHelper.PotentialPowerValue rather than the
            // potentialPower value that chose the coil during execution.
            if (ModuleHelper.PotentialPowerValue >= 15)
            {
                //identification and Configuration phase
                QIPhaseControl PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 3);
                if (PHobj != null)
                {
                    PHobj = ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.PingAnalogue, PHobj.index);
                    tempobj1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.SignalStrength);
                    // Regulation target 6 with class 0, matching EPP2.
                    if (ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 6, VoltageClass.Class0))
                        testResult1.UpdateTestResult(TestResult.PASS);
                    else
                        testResult1.UpdateTestResult(TestResult.FAIL);
                    testobj.AddTest(testResult1);
                    if (tempobj1 != null)
                        testResult2.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", (int)ErrorCode.NoError);
                    }
                    testobj.AddTest(testResult2);

                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, PHobj.index);
                    List<MsgType> obj = new List<MsgType>() { MsgType.Identification, MsgType.CAP, MsgType.NegotiationConfiguration };
                    if (ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testResult6, PHobj, obj, 15))
                    {
                        tempobj2 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.Identification);
                        tempobj3 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.NegotiationConfiguration);
                        tempobj4 = ObjComm.objhelper.GetExpectedPacketfromPhase(PHobj, MsgType.CAP);
                        ObjComm.objhelper.VerifyIdentificationPacket(testResult3, tempobj2, 0);
                        ObjComm.objhelper.VerifyConfigurationPacket(testResult5, tempobj3);
                        ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult4, tempobj4, 50);
                        testobj.AddTest(testResult3);
                        testobj.AddTest(testResult4);
                        testobj.AddTest(testResult5);
                    }
                    testobj.AddTest(testResult6);
                    PHobj = ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PHobj.index);
                    //Get Error messages with 60 value
                    QIMsg controlErrormsg1 = null;
                    QIMsg controlErrormsg2 = null;
                    // A -60 step from the 12 V range is paired with its following 0 packet, as in
                    // EPP3.
                    controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, -60);
                    controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, 0, 0);
                    for (int i = 0; i < (QipktData.qIMsgs.Count - 1); i++)
                    {
                        if (controlErrormsg1 != null && QipktData.qIMsgs[i].GlobalPktIndex == controlErrormsg1.GlobalPktIndex)
                        {
                            controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            if (QipktData.qIMsgs[i + 1].msgType == controlErrormsg2.msgType)
                            {
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, -60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, 0);
                                break;
                            }
                            else
                            {
                                controlErrormsg1 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i + 1, -60);
                                controlErrormsg2 = ObjComm.objhelper.GetControlErrormsgwithvalue(QipktData.qIMsgs, i, 0);
                            }
                        }
                        else
                        {
                            //Do Nothing
                        }
                    }

                    if (controlErrormsg1 != null)
                    {
                        testResult7.UpdateTestDesc("Control error packet with value -60 is measured at : " + ModuleHelper.FormatTime(controlErrormsg1.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(controlErrormsg2.dStartTime, Units.MSEC), (int)ErrorCode.NoError);
                        double minvoltage1 = 0d;
                        double maxvoltage = 0d;
                        // EPP timing offsets again, measured from the -60 packet's stop time.
                        double potentialvoltagemin = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.025, 0.002);
                        double potentialvoltagemax = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.073, 0.002);
                        double measuredvoltage3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.173, 0.002);
                        FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTDataSeriesType.Vrect, controlErrormsg1.dStopTime + 0.05, 0.173, out minvoltage1, out maxvoltage);
                        // Starting band of 11.4 to 12.6 V, the same as EPP2.
                        if (potentialvoltagemin > 12.6 || potentialvoltagemin < 11.4)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemin) + " , Limits: [11.4V ~ 12.6V]", (int)ErrorCode.NoError);
                        }
                        // After the -60 step, V2 must fall into 7 to 11 V.
                        if (potentialvoltagemax < 7 || potentialvoltagemax > 11)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(potentialvoltagemax) + " , Limits: [7.0V ~ 11.0V]", (int)ErrorCode.NoError);
                        }
                        // Unlike the other validators, val3 serves as both the lower and the upper
                        // reference here.
                        double val3 = 7.0; double factorval = 2;
                        // V3 is checked against a band centred on 7.0 V: 6.86 to 7.14 V.
                        if (measuredvoltage3 < (val3 - ((factorval / 100) * val3)) || measuredvoltage3 > (val3 + ((factorval / 100) * val3)))
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(measuredvoltage3) + " , Limits: [(7.0 - 2%)V ~ (7.0+ 2%)V]", (int)ErrorCode.NoError);
                        }
                        // Vmin over the window must lie within 5.9 to 7 V.
                        if (minvoltage1 < 5.9 || minvoltage1 > 7)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(minvoltage1) + " , Limits: [5.9V ~ 7V]", (int)ErrorCode.NoError);
                        }
                        // Vmax must reach at least 11.4 V, the lower edge of the starting band.
                        if (maxvoltage < 11.4)
                        {
                            testResult7.UpdateTestResult(TestResult.FAIL);
                            testResult7.UpdateTestDesc("Rectified Voltages are not in limits, measured voltage is " + ModuleHelper.FormatVolt(maxvoltage) + " , Limits: [>=11.4V]", (int)ErrorCode.NoError);
                        }
                        if (testResult7.TestResult == TestResult.NOT_RUN)
                            testResult7.UpdateTestResult(TestResult.PASS);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(potentialvoltagemin), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(potentialvoltagemax), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(measuredvoltage3), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minvoltage1), (int)ErrorCode.NoError);
                        testResult7.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxvoltage), (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                    else
                    {
                        testResult7.UpdateTestResult(TestResult.NOT_TESTED);
                        testResult7.UpdateTestDesc("Tester could send Control Error Message with Control Error value +60.", (int)ErrorCode.NoError);
                        testobj.AddTest(testResult7);
                    }
                }
                else
                {
                    testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                    testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)ErrorCode.NoError);
                    testobj.AddTest(testResult1);
                }
                return result;
            }
            else
            {
                testResult1.UpdateTestDesc("Potential Power value should be grater than 15W , Verify and re-run", (int)ErrorCode.NoError);
                testResult1.UpdateTestResult(TestResult.NOT_TESTED);
                return result;
            }
        }

        /// <summary>
        /// Returns every control error packet whose decoded value equals ierrorvalue, in capture
        /// order. An empty input gives an empty list.
        /// </summary>
        private List<QIMsg> GetControlErrorMsgswith60(List<QIMsg> qIs, int ierrorvalue = 60)
        {
            // Collects matches in capture order; messages that are not ControlError are passed
            // over without decoding.
            List<QIMsg> OfType = new List<QIMsg>();
            for (int i = 0; i < qIs.Count; i++)
            {
                if (qIs[i].msgType == MsgType.ControlError)
                {
                    // Assumes every ControlError message decodes a Control_Error_Value element,
                    // since ParamValue is read without a null check.
                    QIMsgElement objec1 = ObjComm.objhelper.GetQIdecodedElement(qIs[i].iMsgElements, MsgDecodedEnum.Control_Error_Value);
                    // Compares the decoded ParamValue with ierrorvalue; with the default argument
                    // only +60 packets are kept.
                    if (objec1.ParamValue == ierrorvalue)
                        OfType.Add(qIs[i]);
                }
            }
            return OfType;
        }
        /// <summary>
        /// Counts control errors with value 0. Exactly 10 gives Passed, and any other count, more
        /// or fewer, gives NotTested.
        /// </summary>
        private void VerifyControlMsgs(QITestResult qITest, List<QIMsg> Qimessages)
        {
            // Counts only ControlError messages whose decoded value is 0; other message types are
            // ignored.
            int count = 0;
            for (int i = 0; i < Qimessages.Count; i++)
            {
                if (Qimessages[i].msgType == MsgType.ControlError)
                {
                    // As in GetControlErrorMsgswith60, ParamValue is read directly from the
                    // decoded element.
                    QIMsgElement objec1 = ObjComm.objhelper.GetQIdecodedElement(Qimessages[i].iMsgElements, MsgDecodedEnum.Control_Error_Value);
                    if (objec1.ParamValue == 0)
                        count++;
                }
            }
            // Worked cases: 10 zero-value packets give Passed, while 9 or 11 both give NotTested
            // with the same description.
            if (count == 10)
            {
                qITest.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                qITest.UpdateTestResult(TestResult.NOT_TESTED);
                qITest.UpdateTestDesc("Tester could not sent 10 Control Error messages with control error Value 0.", (int)ErrorCode.NoError);
            }
        }
        /// <summary>
        /// The expectation is a ControlError message in the power transfer phase. The operator is
        /// shown the received or not-received text depending on whether it has arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs20a()
        {
            // Builds a fresh single-element list on each call, so each waitforvalidMsgs call gets
            // its own StatusMessage.
            List<StatusMessageElement> statusdata = new List<StatusMessageElement>();
            // The element watches for a ControlError message tied to the power transfer phase.
            StatusMessageElement step_3 = new StatusMessageElement(MsgType.ControlError, false, (int)Phase_Type.Power_Transfer_Phase);
            step_3.strReceivedExpData = "Tester entered Power Transfer Phase";
            step_3.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            statusdata.Add(step_3);
            return new StatusMessage(statusdata, 4);
        }
        /// <summary>
        /// Builds the same status element and texts as AddStatusMsgs20a; ExecuteTestcase passes the
        /// result during the 20b wait.
        /// </summary>
        public StatusMessage AddStatusMsgs20b()
        {
            List<StatusMessageElement> statusdata = new List<StatusMessageElement>();
            StatusMessageElement step_3 = new StatusMessageElement(MsgType.ControlError, false, (int)Phase_Type.Power_Transfer_Phase);
            step_3.strReceivedExpData = "Tester entered Power Transfer Phase";
            step_3.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            statusdata.Add(step_3);
            return new StatusMessage(statusdata, 4);
        }
        /// <summary>
        /// Again identical content, used during the wait for sub-test 21.
        /// </summary>
        public StatusMessage AddStatusMsgs21()
        {
            List<StatusMessageElement> statusdata = new List<StatusMessageElement>();
            StatusMessageElement step_3 = new StatusMessageElement(MsgType.ControlError, false, (int)Phase_Type.Power_Transfer_Phase);
            step_3.strReceivedExpData = "Tester entered Power Transfer Phase";
            step_3.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            statusdata.Add(step_3);
            return new StatusMessage(statusdata, 4);
        }
    }
}
