using TeldeVio;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using QiDataModel;
using System.Net.NetworkInformation;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Placeholder case: when selected it always reports Pass with a "not defined" note, and
    /// validation does nothing.
    /// </summary>
    public class TD_5_3_3_4_Test_12 : iTestCase
    {
        #region testcase variables
        /// <summary>
        /// Test object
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
        /// loading the communication service object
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
        /// Validation helper object contains captured Qimessges,subtest results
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
        #endregion

        #region local variables
        /// <summary>
        /// communication service object
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// test case object
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// validation helper object
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region EntryPoints
        /// <summary>
        /// Constructor to initialize communication object
        /// </summary>
        public TD_5_3_3_4_Test_12()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// entry point to execute the testcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;

            ObjComm.Start_Service(testObj.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("5.3.3.4 Test#12 is not defined in V1.2.4 Spec", 1);
            }

            ObjComm.Stop_Service(testObj.TestId);
            return bRetVal;


        }


        /// <summary>
        /// entry point to Validate the testcase
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;

            return bRetVal;
        }




        #endregion

    }
}
