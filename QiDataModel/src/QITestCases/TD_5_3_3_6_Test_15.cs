/*
 * Test case that needs no tester run: when selected, it is marked PASS with a note that the test
 * is not defined in that spec version, and validation changes nothing.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
namespace QiDataModel.QITestCases
{
	public class TD_5_3_3_6_Test_15 : iTestCase
	{
		private QI_TesterCommCfg m_ObjComm=null;
		private TestCaseDetails testObj=null;
		private List<QIvalidationhelper> _qivalidation = null;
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
		public TD_5_3_3_6_Test_15()
		{
			m_ObjComm =QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();
		}
		public bool ExecuteTestcase()
		{
			bool functionReturnValue =false;
			// Only a selected test gets the PASS note; an unselected one keeps its prior result.
			if(testObj.TestResultObject.m_IsSelected)
			{
				testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
				testObj.TestResultObject.UpdateTestDesc("5.3.3.6 Test#15 is not defined in V1.2.4 Spec");
			}
			return functionReturnValue;
		}

		/// <summary>
		/// Leaves the result set by ExecuteTestcase as it is and always returns false.
		/// </summary>
		public  bool ValidateTest()
		{
			bool functionReturnValue = false;
			try
			{
			}
			catch(Exception ex)
			{
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.WriteErrorLogMessage, testCase.TestId + " -> ValidateTest()" + ex);
			}
			return functionReturnValue;
		}
	}
}
