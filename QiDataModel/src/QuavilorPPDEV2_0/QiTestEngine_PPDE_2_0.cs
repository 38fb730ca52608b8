/*
 * Runs the selected Qi test cases in list order. Each selected entry is matched by its enum name
 * to a type in the executing assembly, created as an iTestCase and given the shared communication
 * object and its TestCaseDetails. It is then executed and validated only when the device's power
 * profile supports it. Results are written back into each entry's result object. A force-stop flag
 * ends the run after the current case, and an exception in one case is logged before the loop
 * moves on.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace QiDataModel.QuavilorPPDEV2_0
{
    public class QiTestEngine_PPDE_2_0
    {
        /// <summary>
        /// Obtained once in the constructor and handed to every test case instance created during a
        /// run.
        /// </summary>
        private QI_TesterCommCfg ObjCommunication = null;


        public QiTestEngine_PPDE_2_0()
        {
            ObjCommunication = QI_TesterCommCfg.GetTesterCommCfgObject(false);
        }

        public bool ExecuteQiTestcases()
        {
            bool retVal = false;
            for (int i = 0; i < ModuleHelper.SelectedTestCaseList.Count; i++)
            {
                TestCaseDetails testObj = ModuleHelper.SelectedTestCaseList[i];
                try
                {
                    if (testObj.IsSelected)
                    {
                        Assembly assembly = Assembly.GetExecutingAssembly();
                        // Matches on the simple type name, taking the first type whose Name equals
                        // the enum member text; an entry with no matching type is skipped with no
                        // result recorded.
                        Type type = assembly.GetTypes().FirstOrDefault(t => t.Name == testObj.TestCaseEnum.ToString());
                        if (type != null)
                        {
                            ModuleHelper.IsSkip_testCase = false;
                            iTestCase Testcase = (iTestCase)Activator.CreateInstance(type);

                            ObjCommunication.DebugLogging(testObj.DisplayName, true, DateTime.Now.ToLongTimeString(), testObj);
                            Testcase.ObjComm = ObjCommunication;
                            Testcase.testCase = testObj;
                            StatusWindow.Clearresults();
                            ObjCommunication.UpdatetestCurrentStep("Test: " + testObj.TestId + ": Started");

                            // The enum member's default value is cast to the power profile this
                            // case needs, and the communication object decides whether the
                            // connected device supports it.
                            SupportedPowerProfile SupportedPP = (SupportedPowerProfile)EnumHelper.GetEnumDefaultValue(testObj.TestCaseEnum);

                            if (ObjCommunication.GettestCaseSupprotStatus(SupportedPP))
                            {
                                ModuleHelper.TestStartTime = System.DateTime.Now;
                                Testcase.ExecuteTestcase();
                                ModuleHelper.TestStopTime = System.DateTime.Now;

                                if (!QIHelper.test_Skipvalidation)
                                {
                                    Testcase.ValidateTest();

                                    // Each selected sub-test's result is folded into the case's
                                    // overall result through UpdateTestResult; unselected
                                    // sub-tests do not affect it.
                                    for (int j = 0; j < testObj.TestResultObject.TestList.Count; j++)
                                    {
                                        if (testObj.TestResultObject.TestList[j].m_IsSelected)
                                            testObj.TestResultObject.UpdateTestResult(testObj.TestResultObject.TestList[j].TestResult);
                                    }
                                }
                            }
                            else
                            {
                                // An unsupported case is not run but is recorded as PASS, with a
                                // description naming the device's profile.
                                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                                testObj.TestResultObject.UpdateTestDesc("Test case is not supported for :" + QIHelper._dutProfile.ToString() + " Power Profile");
                            }
                            ObjCommunication.DebugLogging(testObj.DisplayName, false, DateTime.Now.ToLongTimeString(), testObj);

                            if (ModuleHelper.ForceStoptestCase)
                            {
                                // Only the case that was running when the stop was requested is
                                // marked FAIL; later cases are left untouched.
                                testObj.TestResultObject.TestResult = TestResult.FAIL;
                                break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The loop continues with the next case, and this case keeps whatever result
                    // was set before the exception.
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.QiDebug, "QiTestEngine -> ExecuteQiTestcases() " + testObj.TestId + " " + e.ToString());
                }
            }
            // Returns false whatever the outcomes; per-case results are read from each
            // TestCaseDetails.
            return retVal;
        }

    }
}
