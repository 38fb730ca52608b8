using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// 5.3.5.3.Test_19
    /// </summary>
    public class TD_5_3_5_3_Test_19 : iTestCase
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
        

        public TD_5_3_5_3_Test_19()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Executes Test
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // The PASS is set without any tester or scope activity, and no helper is added. The
            // method returns false whatever the outcome.
            testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
            testObj.TestResultObject.UpdateTestDesc("5.3.5.3 Test#19 is not defined V1.2.4 Spec");
            return result;
        }

        /// <summary>
        ///  validates Test case result
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // To Update test result.
            bool result = false;
            // Nothing runs inside the try, so the catch logging is not reached and the method
            // returns false with ExecuteTestcase's result left as it was.
            try
            {
               

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CONTINUE_MODE, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return result;
        }
    }
}
