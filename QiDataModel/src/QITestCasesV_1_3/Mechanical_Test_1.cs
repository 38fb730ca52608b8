/*
 * Runs a manual magnetic-presence check: the operator moves a magnetic film over the DUT and
 * reports PASS or FAIL through a UI prompt. ExecuteTestcase records the answer as a single
 * subtest, and both ValidateTest overloads return false without grading anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    public class Mechanical_Test_1 : iTestCase
    {
        #region Variables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Properties.
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion
        #region Methods.
        public Mechanical_Test_1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Does nothing unless the whole test case is selected. Returns false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool RetVal = false;
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Clears state left by the previous test case before prompting, so the new result
                // is not mixed with earlier data.
                ObjComm.objTester.ClearPrevTestCase();

                QITestResult ObjTestResult1 = new QITestResult("TD_5_1_1 : Test for DUT", 1);

                // The prompt shows an image with PASS and FAIL choices, and the chosen text is
                // parsed as a TestResult below.
                WebUIMessageReply ObjReply = FWAppObj.FWHost.ShowMessage("Please move the magnetic film over the DUT from left to right.", "MagneticPresenceTestCase.png", ModuleHelper.AppName, new List<string> { "PASS", "FAIL" });
                // The operator's pick comes back as the selected combo box value. If it does not
                // parse as a TestResult, outcome stays at default(TestResult). That default value
                // is what gets recorded.
                Enum.TryParse(ObjReply.SelectedComboBoxValue, out TestResult outcome);
                ObjTestResult1.TestResult = outcome;
                if (ObjTestResult1.TestResult == TestResult.PASS)
                {
                    // Both branches leave the description empty, so the recorded result carries no
                    // explanatory text.
                    ObjTestResult1.UpdateTestDesc("");
                }
                else
                {
                    ObjTestResult1.UpdateTestDesc("");
                }
                testCase.TestResultObject.AddTest(ObjTestResult1);
            }
            return RetVal;
        }

        /// <summary>
        /// No automatic validation exists for this case; the verdict comes only from the operator's
        /// reply.
        /// </summary>
        public bool ValidateTest()
        {
            bool RetVal = false;
            return RetVal;
        }

        public bool ValidateTest(QITestResult qITest)
        {
            bool RetVal = false;
            return RetVal;
        }
        #endregion
    }
}
