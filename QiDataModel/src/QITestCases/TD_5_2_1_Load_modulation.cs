/*
 * Runs one test case as four back-to-back repetitions on the tester and then judges the messages
 * captured from each. Every repetition restarts the test case on GPP and waits until the BSUT is
 * in power transfer. In manual mode an operator confirms this through a dialog; in automatic mode
 * the code waits for the status messages from AddStatusMsgs. After each repetition that is not
 * skipped, a snapshot of the received messages goes into qIvalidationhelpers. ValidateTest must
 * run after ExecuteTestcase, since it reads those snapshots through the same instance.
 */
namespace QiDataModel.QITestCases
{
    using System.Windows.Forms;
    using AppFrameWork;
    using TeldeVio;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Run state lives on the instance. The snapshot list only grows here, so a reused instance
    /// keeps earlier snapshots, and validation reads just indices 0 to 3.
    /// </summary>
    public class TD_5_2_1_Load_modulation : iTestCase
    {
        /// <summary>
        /// Tester communication object fetched in the constructor. ExecuteTestcase reaches it
        /// through ObjComm and ValidateTest(QITestResult) through this field, so both see the same
        /// object unless the setter replaces it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one snapshot per repetition that passed and was not skipped, in run order: index 0
        /// is run 1, index 3 is run 4.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// Must be set before ExecuteTestcase, which dereferences TestId and TestResultObject
        /// without a null check.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_2_1_Load_modulation()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool isPassed = false;

            // Opens the service for this test id. It is paired with Stop_Service at the end, which
            // runs whichever branch the nesting below stops in.
            ObjComm.Start_Service(testObj.TestId.ToString(), null, false, 95);
            // Only the first TestList entry is consulted. With an empty list or an unselected
            // entry, execution goes straight to Stop_Service and no snapshot is taken.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    string msg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase ot not," + Environment.NewLine
                       + "Update PASS if enters. else FAIL" + Environment.NewLine;
                    string Eventdesc = "Pass if enteres into Power Transfer Phase as FAIL ";
                    // Each repetition uses the same sequence: StartTestCase(3, 1, GPP),
                    // START_TEST, a 500 wait, then USER_ACTIONS. The USER_ACTIONS bool gates
                    // everything after it, so a false here ends all repetitions. That leaves fewer
                    // than four snapshots, and ValidateTest(QITestResult) then records FAIL.
                    // Example: false on run 1 means zero snapshots.
                    ObjComm.StartTestCase(3, 1, CoilType.GPP, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.START_TEST, CoilType.NONE, true);
                    ObjComm.WaitFor(500);
                    bool ispassed = ObjComm.Pol_UserInteractions(TestAction.USER_ACTIONS, CoilType.GPP, true);
                    if (ispassed)
                    {
                        // In manual mode the operator's OK on the dialog stands in for the message
                        // wait, and a sub-result is added to TestList[0] at once. Otherwise
                        // waitforvalidMsgs blocks with the COM_ESTABLISHED status list and the
                        // _3_MinutesDelay timing parameter.
                        if (ModuleHelper.IsManualMode)
                        {
                            FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                            QITestResult _qitest = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                            _qitest.UpdateTestResult(_qitest.TestResult);
                            _qitest.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                            testCase.TestResultObject.TestList[0].AddTest(_qitest);
                        }
                        else
                        {
                            ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        }
                        // The skip flag is checked after every wait. If it is set, the entry is
                        // marked SKIPPED with the run ordinal in its description, no snapshot is
                        // kept for that run, and no further repetitions start.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped at 1st run", 1);
                        }
                        else
                        {
                            // The countdown shown to the operator matches the runs left: 3 after
                            // run 1, 2 after run 2, 1 after run 3.
                            StatusWindow.Status = "Repeat Test Case 3 more times!";
                            StatusWindow.RunTimertoPausestatus(10000);
                            // Stores run 1's messages at index 0, tagged Test_1 and GPP, before
                            // the next StartTestCase begins run 2.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.GPP));
                            ObjComm.StartTestCase(3, 1, CoilType.GPP, false, true);
                            ObjComm.Pol_UserInteractions(TestAction.START_TEST, CoilType.NONE, true);
                            ObjComm.WaitFor(500);
                            ispassed = ObjComm.Pol_UserInteractions(TestAction.USER_ACTIONS, CoilType.GPP, true);

                            if (ispassed)
                            {
                                if (ModuleHelper.IsManualMode)
                                {
                                    FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                                    QITestResult _qitest = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                                    _qitest.UpdateTestResult(_qitest.TestResult);
                                    _qitest.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                                    testCase.TestResultObject.TestList[0].AddTest(_qitest);
                                }
                                else
                                {
                                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                }
                                if (ModuleHelper.IsSkip_testCase)
                                {
                                    testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                    testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped at 2nd run", 1);
                                }
                                else
                                {
                                    StatusWindow.Status = "Repeat Test Case 2 more times!";
                                    StatusWindow.RunTimertoPausestatus(10000);
                                    // Second snapshot, index 1. It is taken after the status
                                    // pause, the same as for run 1.
                                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.GPP));
                                    ObjComm.StartTestCase(3, 1, CoilType.GPP, false, true);
                                    ObjComm.Pol_UserInteractions(TestAction.START_TEST, CoilType.NONE, true);
                                    ObjComm.WaitFor(500);
                                    ispassed = ObjComm.Pol_UserInteractions(TestAction.USER_ACTIONS, CoilType.GPP, true);

                                    if (ispassed)
                                    {
                                        if (ModuleHelper.IsManualMode)
                                        {
                                            FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                                            QITestResult _qitest = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                                            _qitest.UpdateTestResult(_qitest.TestResult);
                                            _qitest.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                                            testCase.TestResultObject.TestList[0].AddTest(_qitest);
                                        }
                                        else
                                        {
                                            ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                        }
                                        if (ModuleHelper.IsSkip_testCase)
                                        {
                                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped at 3rd run", 1);
                                        }
                                        else
                                        {
                                            // Third snapshot, index 2. Here it is stored before
                                            // the status update and pause rather than after.
                                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.GPP));
                                            StatusWindow.Status = "Repeat Test Case 1 more time!";
                                            StatusWindow.RunTimertoPausestatus(10000);
                                            ObjComm.StartTestCase(3, 1, CoilType.GPP, false, true);
                                            ObjComm.Pol_UserInteractions(TestAction.START_TEST, CoilType.NONE, true);
                                            ObjComm.WaitFor(500, null, true);
                                            // Run 4 is the last one. A false result leaves three
                                            // snapshots, which is not enough for validation.
                                            ispassed = ObjComm.Pol_UserInteractions(TestAction.USER_ACTIONS, CoilType.GPP, true);
                                            if (ispassed)
                                            {
                                                if (ModuleHelper.IsManualMode)
                                                {
                                                    FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                                                    QITestResult _qitest = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                                                    _qitest.UpdateTestResult(_qitest.TestResult);
                                                    _qitest.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                                                    testCase.TestResultObject.TestList[0].AddTest(_qitest);
                                                }
                                                else
                                                {
                                                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                                                }
                                                if (ModuleHelper.IsSkip_testCase)
                                                {
                                                    testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                                                    testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped at 4th run", 1);
                                                }
                                                else
                                                {
                                                    // Fourth snapshot, index 3. The list reaches the
                                                    // four entries ValidateTest(QITestResult) needs only
                                                    // when all four runs return true and none is
                                                    // skipped.
                                                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.GPP));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached on every path through the nesting above, closing the service opened at the
            // start.
            ObjComm.Stop_Service(testObj.TestId, null, false);
            // Returns false on every path. The outcome is carried by TestResultObject and the
            // stored snapshots instead.
            return isPassed;
        }
        /// <summary>
        /// Does work only in automatic mode. In manual mode it returns false, and the sub-results
        /// added during execution stand as recorded.
        /// </summary>
        public bool ValidateTest()
        {
            bool isPassed = false;
            if (!ModuleHelper.IsManualMode)
            {
                // For a non-skipped entry, the detailed check fills TestList[0], and its result is
                // then copied up to the overall TestResultObject.
                if (testCase.TestResultObject.TestList[0].TestResult != TestResult.SKIPPED)
                {
                    isPassed = ValidateTest(testCase.TestResultObject.TestList[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestList[0].TestResult);
                }
                else
                {
                    // A skipped entry is set to FAIL directly, and the overall TestResultObject is
                    // not updated on this path.
                    testCase.TestResultObject.TestList[0].TestResult = TestResult.FAIL;
                }
                return isPassed;
            }
            return isPassed;
        }

        public bool ValidateTest(QITestResult qITest)
        {
            bool isPassed = false;
            try
            {
                // Count > 3 means at least four snapshots. Example: three captured runs fall to
                // the else branch and produce FAIL with the re-run message.
                if (qIvalidationhelpers.Count > 3)
                {
                    QITestResult Test_1 = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                    // Each snapshot's QIPhaseControl is checked by ValidateBSUT_PTC with 8.5, the
                    // Vr shown in the sub-test name, and 2. The results are added as sub-tests
                    // numbered 1 to 4, matching snapshot indices 0 to 3.
                    m_ObjComm.objhelper.ValidateBSUT_PTC(Test_1, qIvalidationhelpers[0].QIPhaseControl, 8.5, 2);
                    qITest.AddTest(Test_1);

                    QITestResult Test_2 = new QITestResult("TD_5.2.1(2): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 2);
                    m_ObjComm.objhelper.ValidateBSUT_PTC(Test_2, qIvalidationhelpers[1].QIPhaseControl, 8.5, 2);
                    qITest.AddTest(Test_2);

                    QITestResult Test_3 = new QITestResult("TD_5.2.1(3): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 3);
                    m_ObjComm.objhelper.ValidateBSUT_PTC(Test_3, qIvalidationhelpers[2].QIPhaseControl, 8.5, 2);
                    qITest.AddTest(Test_3);

                    QITestResult Test_4 = new QITestResult("TD_5.2.1(4): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 4);
                    m_ObjComm.objhelper.ValidateBSUT_PTC(Test_4, qIvalidationhelpers[3].QIPhaseControl, 8.5, 2);
                    qITest.AddTest(Test_4);
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the class and method name and not rethrown, so the
                // caller gets false and whatever sub-tests were added before the throw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "TD_5_2_1_Load_modulation-> ValidateTest()" + ex);
            }
            return isPassed;
        }
        /// <summary>
        /// Builds a new status list on each call. It has one COM_ESTABLISHED element whose two
        /// texts are shown depending on whether that message has arrived yet, wrapped in a
        /// StatusMessage with 4.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> _statusmessages = new List<StatusMessageElement>();
            StatusMessageElement iFWmsmessage1 = new StatusMessageElement(MsgType.COM_ESTABLISHED, false, 1);
            iFWmsmessage1.strReceivedExpData = "Tester establishes Communication with BSUT, keep coil atleast 30 Secs";
            iFWmsmessage1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil";
            _statusmessages.Add(iFWmsmessage1);

            return new StatusMessage(_statusmessages, 4);
        }

    }
}
