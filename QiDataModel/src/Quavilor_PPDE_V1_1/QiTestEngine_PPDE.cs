/*
 * Runs the selected test cases one after another. For each selected entry it finds a class in the
 * executing assembly whose name equals the entry's test-case enum name and creates it. It hands
 * that object the shared tester communication object and the entry, then calls ExecuteTestcase
 * followed by ValidateTest. Outcomes are recorded on each entry's TestResultObject. Flags in
 * ModuleHelper and QIHelper steer the run: one skips validation, and another stops the loop after
 * the current case.
 */
using System;
using System.Reflection;
using AppFrameWork;
using TeldeVio;
using System.Linq;
using QiDataModel.QITestCases;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
    /// <summary>
    /// Runs the selected test cases of this suite.
    /// </summary>
    public class QiTestEngine_PPDE
    {
        /// <summary>
        /// One communication object is created here and assigned to every test case this engine
        /// runs, so all cases share it.
        /// </summary>
        private QI_TesterCommCfg ObjCommunication = null;
        /// <summary>
        /// Constructor
        /// </summary>
        public QiTestEngine_PPDE()
        {
            ObjCommunication = QI_TesterCommCfg.GetTesterCommCfgObject(false);
        }

        #region
        /// <summary>
        /// Executes and validates every selected test case.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteQiTestcases()
        {
            bool result = false;
            int i;
            Assembly assembly;
            Type type;
            iTestCase testcase;
            for (i = 0; i < ModuleHelper.SelectedTestCaseList.Count; i++)
            {
                TestCaseDetails testObj = ModuleHelper.SelectedTestCaseList[i];
                try
                {
                    if (testObj.IsSelected)
                    {
                        ///Executing Testcase.
                        assembly = Assembly.GetExecutingAssembly();
                        // Matching is by simple type name only, ignoring namespace, and the first
                        // match wins; when no type has that name the entry is passed over without
                        // logging or a result.
                        type = assembly.GetTypes().FirstOrDefault(t => t.Name == testObj.TestCaseEnum.ToString());
                        if (type != null)
                        {
                            // Reset before each case so a skip set by an earlier case does not
                            // carry over.
                            ModuleHelper.IsSkip_testCase = false;
                            // The matched type must implement iTestCase and have a parameterless
                            // constructor, otherwise this throws and the catch below logs it.
                            testcase = (iTestCase)Activator.CreateInstance(type);
                            ObjCommunication.DebugLogging(testObj.DisplayName, true, System.DateTime.Now.ToLongTimeString(), testObj);
                            testcase.ObjComm = ObjCommunication;
                            testcase.testCase = testObj;
                            StatusWindow.Clearresults();
                            ObjCommunication.UpdatetestCurrentStep("Test: " + testObj.TestId + ": Started");

                            //validate test case is supported or not for power profile configured.
                            SupportedPowerProfile enumPowerProfile = (SupportedPowerProfile)EnumHelper.GetEnumDefaultValue(testObj.TestCaseEnum);

                            if (ObjCommunication.GettestCaseSupprotStatus(enumPowerProfile))
                            {
                                ModuleHelper.TestStartTime = System.DateTime.Now;
                                testcase.ExecuteTestcase();

                                ModuleHelper.TestStopTime = System.DateTime.Now;

                                // With validation skipped, neither ValidateTest nor the roll-up of
                                // sub-results below runs, so the entry keeps whatever execution
                                // left in it.
                                if (!QIHelper.test_Skipvalidation)
                                {
                                    testcase.ValidateTest();

                                    // Folds the result of every selected sub-test into the entry's
                                    // overall result.
                                    for (int j = 0; j < testObj.TestResultObject.TestList.Count; j++)
                                    {
                                        if (testObj.TestResultObject.TestList[j].m_IsSelected)
                                            testObj.TestResultObject.UpdateTestResult(testObj.TestResultObject.TestList[j].TestResult);
                                    }
                                }
                            }
                            else
                            {
                                // An unsupported case is recorded as PASS, with the DUT profile
                                // named in the description.
                                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                                testObj.TestResultObject.UpdateTestDesc("Test case is not supported for :" + QIHelper._dutProfile.ToString() + " Power Profile");
                            }
                            ObjCommunication.DebugLogging(testObj.DisplayName, false, System.DateTime.Now.ToLongTimeString(), testObj);
                            // Checked after each case finishes: the current entry is overwritten
                            // as SKIPPED and the loop ends, so later entries are not run.
                            if(ModuleHelper.ForceStoptestCase)
                            {
                                testObj.TestResultObject.TestResult = TestResult.SKIPPED;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged with the test id and the loop moves on to the next
                    // entry.
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, "QiTestEngine -> ExecuteQiTestcases() " + testObj.TestId + " " + (ex == null ? null : ex.ToString()));
                }
            }
            return result;

        }
        #endregion
    }
}
