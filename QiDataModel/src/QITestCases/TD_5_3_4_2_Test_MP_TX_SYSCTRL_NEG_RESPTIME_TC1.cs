/*
 * Runs a negotiation response-time test for a mobile-profile BSUT. ExecuteTestcase picks a coil
 * from the potential power, drives the tester through case start and two user interactions, waits
 * for the request packets that AddStatusMsgs lists, and stores the capture in qIvalidationhelpers.
 * ValidateTest later takes the first stored capture and either resets a skipped result to PENDING
 * or hands the capture to ValidateSubtest1. That method finds the negotiation phase and grades
 * each request's response time as a numbered subresult. ExecuteTestcase must run before
 * ValidateTest; with no capture, ValidateTest reports a condition failure unless the result is
 * already PASS, as it is on the not-applicable path.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
namespace QiDataModel.QITestCases
{
	/// <summary>
	/// Checks negotiation response times of an MP BSUT to the tester's requests.
	/// </summary>
	public class TD_5_3_4_2_Test_MP_TX_SYSCTRL_NEG_RESPTIME_TC1 : iTestCase
	{
		/// <summary>
		/// Shared tester connection fetched in the constructor; service start, interactions,
		/// waiting, capture and stop all go through it.
		/// </summary>
		private QI_TesterCommCfg m_ObjComm=null;
		private TestCaseDetails testObj=null;
		/// <summary>
		/// Each selected run adds one capture, but validation reads only the first entry.
		/// </summary>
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

		public TD_5_3_4_2_Test_MP_TX_SYSCTRL_NEG_RESPTIME_TC1()
		{
			m_ObjComm =QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();
		}

		public bool ExecuteTestcase()
		{
			bool functionReturnValue =false;
			// Only the mobile profile runs this case; every other profile passes as not
			// applicable.
			if(TeldeVio.QIHelper._dutProfile==DutProfile.MOBILE)
			{
				AppFrameWork.CoilType coiltype = CoilType.MP_5W;
				// Potential power above 6 (after int truncation, so 7 and up) selects the
				// MP_PO_BPP_2 coil instead of MP_5W.
				if((int)ModuleHelper.potentialPower>6)
					coiltype = CoilType.MP_PO_BPP_2;
				if (testCase.TestResultObject.m_IsSelected)
				{
					// The service is started only for selected cases, so an unselected mobile case
					// records nothing and ValidateTest takes its empty-list branch.
					ObjComm.Start_Service(testObj.TestId,null,false,95);
				//start testcase object
					ObjComm.StartTestCase(17,1,coiltype,true,true,true);
					// The first interaction uses coil type 1 whatever coil was chosen above.
					ObjComm.Pol_UserInteractions((TeldeVio.TestAction)2,(AppFrameWork.CoilType)1,true,true);
					ObjComm.Pol_UserInteractions((TeldeVio.TestAction)1,coiltype,true,true);

					// Waits up to five minutes for the request packets listed in AddStatusMsgs.
					ObjComm.waitforvalidMsgs( 10,ObjComm.QITimingParameters._5_MinutesDelay,ObjComm.iFWmsupdateCount,AddStatusMsgs());
					// The skip flag is checked after the wait; the capture is still stored below,
					// and ValidateTest turns SKIPPED back into PENDING instead of validating it.
					if(ModuleHelper.IsSkip_testCase)
					{
						testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
						testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",1);
					}
					// Captured messages are tagged with the chosen coil type.
					qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,coiltype));
					// Stop_Service sits inside the same selected branch as Start_Service, so each
					// start is paired with one stop.
					ObjComm.Stop_Service(testObj.TestId);
				}
			}
			else
			{
				testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
				testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
			}
			// The return value is always false; the outcome is reported only through
			// TestResultObject.
			return functionReturnValue;
		}

		public bool ValidateTest()
		{
			bool functionReturnValue = false;
			try
			{
				if(qIvalidationhelpers.Count > 0)
				{
					QITestResult axListResult = testCase.TestResultObject;
					// A skipped case goes back to PENDING rather than being validated, so it can
					// be run again.
					if(axListResult.TestResult == TestResult.SKIPPED) axListResult.TestResult = TestResult.PENDING;
					else ValidateSubtest1(axListResult, qIvalidationhelpers[0]);
				}
				else if(testCase.TestResultObject.TestResult !=TestResult.PASS)
				{
					testCase.TestResultObject.UpdateTestResult(TestResult.CONDITION_FAIL);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
				}
			}
			catch(Exception ex)
			{
				// Any exception raised during validation is only logged, so the result keeps
				// whatever state it had when the exception was thrown.
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.WriteErrorLogMessage, testCase.TestId + " -> ValidateTest()" + ex);
			}
			return functionReturnValue;
		}
		/// <summary>
		/// qiPktdata is the capture that is searched, and every subresult is added to testobj. No
		/// x2 is created, so subresult numbering jumps from 1 to 3.
		/// </summary>
		public  bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata)
		{
			bool functionReturnValue = false;
			QITestResult x1 = new QITestResult("5.3.4.2: Check BSUT entered into Negotiation phase",1);
			QITestResult x3 = new QITestResult("5.3.4.2: Check general request (Power Transmitter Identificaiton Packet)",3);
			QITestResult x4 = new QITestResult("5.3.4.2: Check general request (Power Transmitter Capability Packet)",4);
			QITestResult x5 = new QITestResult("5.3.4.2: Check Specific request Guaranteed Power",5);
			QITestResult x6 = new QITestResult("5.3.4.2: Check specific request RPP type",6);
			QITestResult x7 = new QITestResult("5.3.4.2: Check FOD Status Mode(0) RQF(20)",7);
			QITestResult x8 = new QITestResult("5.3.4.2: Check specific request End Negotiation",8);
			// Searches the capture from index 0 for the negotiation phase. A null result means
			// negotiation never happened, and then only x1 is reported.
			QIPhaseControl currphase = m_ObjComm.objhelper.GetExpectedQIphase(qiPktdata.QIPhaseControl,Phase_Type.NEG,0,0,MsgType.ANALOG_PING);
			if(currphase!=null)
			{
				x1.UpdateTestResult(TestResult.PASS);
				x1.UpdateTestDesc("BSUT entered into Negotiation phase");
				testobj.AddTest(x1);
				// Every request below must be answered within 3 ms to 10 ms, the bounds passed to
				// each check.
				m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetGeneralRequestmsgs(currphase,(byte)MsgDecodedEnum.PTI,0),x3,0.003,0.01);
				testobj.AddTest(x3);
				m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetGeneralRequestmsgs(currphase,(byte)MsgDecodedEnum.PTC,0),x4,0.003,0.01);
				testobj.AddTest(x4);
				// Guaranteed Power request with value 10.
				m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetSpecificRequestMsgs(currphase,MsgDecodedEnum.GP,10,0),x5,0.003,0.01);
				testobj.AddTest(x5);
				// RPP request whose value is UNS_BPP.
				m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetSpecificRequestMsgs(currphase,MsgDecodedEnum.RPP,(byte)MsgDecodedEnum.UNS_BPP,0),x6,0.003,0.01);
				testobj.AddTest(x6);
				// FOD status with mode 0 and reference quality factor 20.
				m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetFODStatustMsgs(currphase,0,20,0),x7,0.003,0.01);
				testobj.AddTest(x7);
				// End Negotiation request, value 1.
				m_ObjComm.objhelper.ValidateNegotiationresponsetime(m_ObjComm.objhelper.GetSpecificRequestMsgs(currphase,MsgDecodedEnum.NP,1,0),x8,0.003,0.01);
				testobj.AddTest(x8);

			}
			else
			{
				// Only x1 is added here as a condition fail; x3 to x8 are never created in the
				// result list.
				x1.UpdateTestDesc("BSUT couldnot entered into Negotiation Phase,Verify the setup and re-run");
				x1.UpdateTestResult(TestResult.CONDITION_FAIL);
				testobj.AddTest(x1);
			}
			return functionReturnValue;
		}
		public StatusMessage AddStatusMsgs()
		{
			List<StatusMessageElement> lstelement = new List<StatusMessageElement>();
			// Expected sequence: General Request, then Specific Request, then FOD Status, with
			// positions 1 to 3.
			StatusMessageElement fwelement = new StatusMessageElement(TeldeVio.MsgType.GeneralRequest,false,1,TeldeVio.MsgDecodedEnum.RESERVED);
			fwelement.strReceivedExpData = "Tester sent General request data packet.";
			fwelement.strNotreceivedExpData = "Tester yet to sent General request data packet, please adjust the coil!";
			lstelement.Add(fwelement);
			StatusMessageElement fwelement2 = new StatusMessageElement(TeldeVio.MsgType.SpecificRequest,true,2,TeldeVio.MsgDecodedEnum.RESERVED);
			fwelement2.strReceivedExpData = "Tester sent Specific request data packet.";
			fwelement2.strNotreceivedExpData = "Tester yet to sent Specific request data packet, please adjust the coil!";
			lstelement.Add(fwelement2);
			StatusMessageElement fodelement = new StatusMessageElement(TeldeVio.MsgType.FODStatus,true,3,TeldeVio.MsgDecodedEnum.RESERVED);
			fodelement.strReceivedExpData = "Tester sent FOD status data packet.";
			fodelement.strNotreceivedExpData = "Tester yet to sent FOD status data packet, please adjust the coil!";
			lstelement.Add(fodelement);
			return new StatusMessage(lstelement,3);
		}
	}
}
