/*
 * Runs the selected test cases in list order. For each selected entry it finds a class in this
 * assembly whose simple name equals the entry's TestCaseEnum text, creates it, and gives it the
 * shared communication object and the test details. It then calls ExecuteTestcase and
 * ValidateTest, and afterwards passes each selected child result to the parent. State between the
 * engine and the tests is shared through static flags on ModuleHelper and QIHelper, which the
 * engine resets around each test. Test classes need a public parameterless constructor and must
 * implement iTestCase.
 */
using System;
using System.Linq;




using Newtonsoft.Json;
using System.Reflection;
using Microsoft.Win32;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    public class QiTestEngine
    {
        /// <summary>
        /// The same instance is handed to every test case, replacing the one each test fetched in
        /// its constructor.
        /// </summary>
        private QI_TesterCommCfg ObjCommunication = null;


        public QiTestEngine()
        {
            ObjCommunication = QI_TesterCommCfg.GetTesterCommCfgObject();
        }

        /// <summary>
        /// Returns false on every path. All outcomes are stored on each TestCaseDetails entry.
        /// </summary>
        public bool ExecuteQiTestcases()
        {
            bool bResult = false;
            try
            {
                for (int i = 0; i < ModuleHelper.SelectedTestCaseList.Count; i++)
                {
                    // Manual mode is cleared before each entry, including unselected ones, so a
                    // test's manual setting never carries over to the next.
                    ModuleHelper.IsManualMode = false;
                    TestCaseDetails testObj = ModuleHelper.SelectedTestCaseList[i];
                    if (testObj.IsSelected != true) continue;

                    Assembly asm = Assembly.GetExecutingAssembly();

                    // If no type name matches, the entry gets no result and the loop moves on.
                    System.Type type = asm.GetTypes().FirstOrDefault(t => t.Name == testObj.TestCaseEnum.ToString());
                    if (type != null)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // An exception here, such as a failed cast, reaches the outer catch and
                        // ends all remaining runs.
                        iTestCase TestCaseObj = (iTestCase)Activator.CreateInstance(type);
                        ObjCommunication.DebugLogging(testObj.DisplayName, true, DateTime.Now.ToLongTimeString(), testObj);

                        TestCaseObj.ObjComm = ObjCommunication;

                        TestCaseObj.testCase = testObj;

                        //Get the Power Profile to which the test case is applicable 
                        SupportedPowerProfile supported_powerProfileType = (SupportedPowerProfile)EnumHelper.GetEnumDefaultValue(testObj.TestCaseEnum);

                        // An EPP-only test on a BPP device is not executed. It is marked PASS with
                        // an explanatory note.
                        if (supported_powerProfileType == SupportedPowerProfile.EPP_Only && QIHelper._dutProfile == DutProfile.BPP)
                        {
                            // not supported 
                            testObj.TestResultObject.UpdateTestResult( TestResult.PASS);
                            testObj.TestResultObject.UpdateTestDesc("Test case is not supported for :" + QIHelper._dutProfile.ToString() + " Power Profile", -1);
                        }
                        else
                        {
                            // Execution and validation are in separate try blocks, so ValidateTest
                            // still runs after ExecuteTestcase throws.
                            try
                            {
                                ModuleHelper.TestStartTime = DateTime.Now;
                                TestCaseObj.ExecuteTestcase();
                                ModuleHelper.TestStopTime = DateTime.Now;
                            }
                            catch (Exception ex)
                            {
                                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QiTestEngine -> ExecuteQiTestcases()->ExecuteTestcase" + ex);
                            }

                            try
                            {
                                // A coil mismatch flagged during execution replaces validation
                                // with ABORTED. The flag is cleared so the next test starts
                                // unaffected.
                                if (QIHelper.stopTestCase_CoilDetectionMismatch == true)
                                {
                                    testObj.TestResultObject.UpdateTestResult(TestResult.ABORTED);
                                    testObj.TestResultObject.UpdateTestDesc("Test execution is stopped due to coil Mismatch", -1);
                                    // this needs to be handler hence reset the stopTestCase_CoilDetectionMismatch
                                    QIHelper.stopTestCase_CoilDetectionMismatch = false;
                                }
                                else
                                    TestCaseObj.ValidateTest();
                            }
                            catch (Exception ex)
                            {
                                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QiTestEngine -> ExecuteQiTestcases()->ValidateTest" + ex);
                            }
                        }

                        // Applying Load must be the last test to do WPC_EtG_Definition_Tests_for_BPP_EPP (Section-4.2) 
                        // So disconnect from Fullload Resistance after each test case 
                        if (QIHelper.IsFullLoadResistanceApplied == true)
                        {
                            // The full load is disconnected after every test that applied it, so
                            // no later test starts with the load attached.
                            ObjCommunication.objTester.FullLoadResistance(false, 0);
                            QIHelper.IsFullLoadResistanceApplied = false;
                        }


                        // Only child results marked selected are passed to the parent's
                        // UpdateTestResult.
                        for (int ii = 0; ii < testObj.TestResultObject.TestList.Count; ii++)
                        {
                            if (testObj.TestResultObject.TestList[ii].m_IsSelected == true)
                                testObj.TestResultObject.UpdateTestResult(testObj.TestResultObject.TestList[ii].TestResult);
                        }


                        ObjCommunication.DebugLogging(testObj.DisplayName, false, DateTime.Now.ToLongTimeString(), testObj);

                        // Stop only if user pressed on Skip button 
                        if (ModuleHelper.ForceStoptestCase == true)
                        {
                            // When a force stop is requested, the current test is marked
                            // INCOMPLETE and the loop ends, so later entries are never run.
                            testObj.TestResultObject.TestResult = TestResult.INCOMPLETE;
                            break;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QiTestEngine -> ExecuteQiTestcases()" + ex);
            }

           
            return bResult;
        }


    }



}
