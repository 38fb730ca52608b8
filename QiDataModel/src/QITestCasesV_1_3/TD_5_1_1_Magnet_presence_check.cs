/*
 * Runs a manual magnet-presence check: when the case is selected, it clears the tester's previous
 * case and asks the operator in a dialog to lay magnetic field viewing film over the BSUT. The
 * operator's PASS or FAIL choice becomes one sub-result with a matching description.
 * ExecuteTestcase and both ValidateTest overloads return false in every case.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
namespace QiDataModel.QITestCasesV_1_3
{
    public class TD_5_1_1_Magnet_presence_check : QITestCases.iTestCase
    {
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_5_1_1_Magnet_presence_check()
        {
            // The comm config comes from QI_TesterCommCfg's factory call; ExecuteTestcase reaches
            // the tester only through it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            var result = false;
            // testCase must be assigned before this runs; an unselected case adds no sub-result.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.ClearPrevTestCase();
                QITestResult qITest = new QITestResult("TD_5_1_1 : Test for BSUT", 1);

                var Script = FWAppObj.FWHost.ShowMessage("Please Place the magnetic field viewing film over the active area of BSUT.", "MagneticPresenceTestCase.png", ModuleHelper.AppName, new List<string> { "PASS", "FAIL" });

                TestResult res;
                // The dialog's selection is first parsed as a TestResult name. If that fails,
                // exactly "PASS" maps to PASS and anything else, including a null selection, maps
                // to FAIL.
                if (!Enum.TryParse<TestResult>(Script.SelectedComboBoxValue, out res))
                    res = Script.SelectedComboBoxValue == "PASS" ? TestResult.PASS : TestResult.FAIL;

                qITest.TestResult = res;

                if (qITest.TestResult == TestResult.PASS) qITest.UpdateTestDesc("BSUT Detected Magnet Presence by applying the Magnet ");
                else qITest.UpdateTestDesc("BSUT Failed to detect the presence of Magnet, unable to initiate communication with TX");

                testCase.TestResultObject.AddTest(qITest);

            }
            return result;
        }

        public bool ValidateTest()
        {
            var result = false;
            return result;
        }

        public bool ValidateTest(QITestResult qITest)
        {
            var result = false;
            return result;
        }
    }
}
