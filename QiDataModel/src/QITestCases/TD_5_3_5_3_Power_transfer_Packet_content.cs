/*
 * Implements a test case that performs no measurement: execution marks the first test entry as not
 * applicable with an explanatory description, and validation returns false without checking
 * anything. The constructor gets the tester communication configuration and an empty validation
 * list. Callers must assign testCase before ExecuteTestcase, which dereferences it.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_5_3_Power_transfer_Packet_content : iTestCase
    {

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        #region properties to fill data collected

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion

        public TD_5_3_5_3_Power_transfer_Packet_content()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        public bool ExecuteTestcase()
        {
            bool blnRetValue = false;
            // Needs testCase to be set and its TestList to hold at least one entry, or this line
            // throws.
            testObj.TestResultObject.TestList[0].UpdateTestResult(TestResult.NA);
            testObj.TestResultObject.TestList[0].UpdateTestDesc("Test case is not defined in Spec Version 1.2.4", -1);
            // Returns false even though the result was recorded as NA.
            return blnRetValue;
        }

        public bool ValidateTest()
        {
            bool blnRetValue = false;

            try
            {

            }
            catch (Exception ex)
            {
                // The log line is prefixed with the class and method name so the error can be
                // traced to this test case.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_5_3_Power_transfer_Packet_content -> ValidateTest()" + ex?.ToString());
            }

            return blnRetValue;
        }

    }
}
