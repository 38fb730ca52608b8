/*
 * Builds the tree of test results that the client polls. Each test step becomes a node, its
 * description becomes a leaf child, and its nested tests become children with dotted ids. The poll
 * model takes a snapshot of host and connection state when created.
 */
using System.Collections.Generic;
using AppFrameWork;
using QiDataModel;

namespace C3WebApp.Models
{

	public class TestExecutionPollModel
	{
		public StatusModel AppStatus;
		public List<TestResultsModel> TestResults;
		public TestResultSummaryModel Summary;
		
		public TestExecutionPollModel()
		{
			this.TestResults = new List<TestResultsModel>();
			this.AppStatus = new StatusModel(FWAppObj.FWHost.HostState,FWAppObj.FWHost.EthernetConnectionStatus);
			this.Summary = new TestResultSummaryModel();
		}
	}
	public class TestResultsModel
	{
		public string DisplayString;
		public string Id;
		public int ProtocolMarker;
		public TestResult Result;
		public double SignalStartMarker;
		public double SignalStopMarker;
		public string CaptureFileName;

		public List<TestResultsModel> Children;
		public TestResultsModel()
		{
			DisplayString = "";
			Id = "";
			Result = TestResult.UNDEFINED;
			Children = new List<TestResultsModel>();
			CaptureFileName = "";
		}

		public TestResultsModel(string testStepId, QITestResult testStep, string captureFile = "")
		{
			int iChildIDCnt = 0;

			Id = testStepId;
			// Shows the name when present, otherwise the description, or an empty string if that
			// is null.
			if (!string.IsNullOrEmpty(testStep.TestName))
				DisplayString = testStep.TestName ?? "";
			else if (string.IsNullOrEmpty(testStep.TestName))
				DisplayString = testStep.TestDesc ?? "";



			CaptureFileName = captureFile;

			Result = testStep.TestResult;
			SignalStartMarker = testStep.dStartCapTime;
			SignalStopMarker = testStep.dStopCapTime;
			ProtocolMarker = testStep.ProtCaptureIndex;

			Children = new List<TestResultsModel>();
			// The description leaf gets the description plus the parent id as its id, so "Check"
			// and "3" give "Check3", which differs from its parent.
			if (!string.IsNullOrEmpty(testStep.TestDesc))
				Children.Add(new TestResultsModel(Id, testStep.TestDesc, Result, SignalStartMarker, SignalStopMarker, ProtocolMarker, CaptureFileName));
			
			// Nested tests are numbered from zero under the parent, so the children of "3" get
			// "3.0", "3.1" and recurse with the same capture file.
			if (testStep.TestList?.Count > 0)
			{
				foreach (QITestResult qiTest in testStep.TestList)
					Children.Add(new TestResultsModel(string.Format("{0}.{1}", Id, iChildIDCnt++), qiTest, captureFile));
			}
		}

		/// <summary>
		/// Children and CaptureFileName are not set here and stay null.
		/// </summary>
		public TestResultsModel(string testStepId, QISecTest secTestStep)
		{
			Id = testStepId;
			DisplayString = secTestStep.TestDesc;
			Result = secTestStep.GetTestResult();
			SignalStartMarker = secTestStep.StartTime;
			SignalStopMarker = secTestStep.StopTime;
			ProtocolMarker = secTestStep.ProtCaptureIndex;
		}

		public TestResultsModel(string strForUiDuplication, string testname, TestResult result, double signalStartMarker, double signalStopMarker, int protocolMarker, string CapFileName = "")
		{
			// DisplayString stays null when testname is null or empty.
			if (!string.IsNullOrEmpty(testname))
				DisplayString = testname ?? "";

			Id = testname + strForUiDuplication;
			Result = result;
			SignalStartMarker = signalStartMarker;
			SignalStopMarker = signalStopMarker;
			ProtocolMarker = protocolMarker;
			CaptureFileName = CapFileName;
		}
	}
}
