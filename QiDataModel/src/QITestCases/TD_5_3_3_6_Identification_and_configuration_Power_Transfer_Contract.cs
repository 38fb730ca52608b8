/*
 * Reports this test case as not applicable in the supported spec version by marking its first
 * subtest Blank, without starting the tester service or capturing any messages. Validation
 * examines nothing and returns false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_3_6_Identification_and_configuration_Power_Transfer_Contract : iTestCase
    {

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;

        #region Public Variables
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

        #endregion

        #region Constructor
        public TD_5_3_3_6_Identification_and_configuration_Power_Transfer_Contract()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region public Methods
        /// <summary>
        /// Touches only TestList[0], so the list must hold at least one entry. Nothing is added to
        /// qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;

            testObj.TestResultObject.TestList[0].UpdateTestResult(TestResult.Blank);
            testObj.TestResultObject.TestList[0].UpdateTestDesc("Test case is not defined in Spec Version 1.2.4");

            return bStatus;
        }
        /// <summary>
        /// The try block holds no statements, so this returns false and the logger is not reached.
        /// </summary>
        public bool ValidateTest()
        {
            bool bstatus = false;

            try
            {
            }
            catch(Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessage, "TD_5_3_3_6_Identification_and_configuration_Power_Transfer_Contract -> ValidateTest()" + ex);
            }
            return bstatus;
        }
        
        #endregion
    }
}
