/*
 * Runs one compliance test case against a base station under test (BSUT). ExecuteTestcase starts
 * the tester service and drives the start and heating interactions. It then either waits for
 * captured messages or prompts the operator, and stores the captured messages as a
 * QIvalidationhelper. ValidateSubtest1 walks the captured phases to grade seven sub-results: ping
 * timing, preamble, signal strength, a malformed identification packet, configuration, T_start and
 * Tcommerror. In manual mode that grading runs at the end of ExecuteTestcase; otherwise
 * ValidateTest runs it later, so ExecuteTestcase must run first to fill the helper list that both
 * read at index 0.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace QiDataModel.QITestCases
{
	public class TD_5_3_3_3_Test_11 : iTestCase
	{
		private QI_TesterCommCfg m_ObjComm=null;
		private TestCaseDetails testObj=null;
		/// <summary>
		/// Filled by ExecuteTestcase with a single entry; validation reads only index 0.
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
		public TD_5_3_3_3_Test_11()
		{
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();
		}
		public bool ExecuteTestcase()
		{
			bool functionReturnValue = false;

			// Start_Service and Stop_Service bracket the run even when the test is not selected;
			// every path returns false, and the outcome is carried in TestResultObject.
			ObjComm.Start_Service(testObj.TestId,null,false,95);
			if(testCase.TestResultObject.m_IsSelected)
			{
				string ManualModeMsg = "Monitor Picoscope application and measure Tcommerror to 50% stable value of BSUT .,"+Environment.NewLine+"Update Measured values.";
				double T_Commerror_Measured = 0;
				ObjComm.StartTestCase(12,1,(AppFrameWork.CoilType)1,false,true,true);
				ObjComm.Pol_UserInteractions((TeldeVio.TestAction)2,(AppFrameWork.CoilType)1,true,true);
				m_ObjComm.WaitFor(500);
				// The heating result gates both the wait and the manual-mode grading. The helper
				// below is added even when heating fails, so ValidateTest still grades whatever
				// was captured.
				bool heatingdone = ObjComm.Pol_UserInteractions(TeldeVio.TestAction.Heating,(AppFrameWork.CoilType)1,true,true);
				if(heatingdone==true)
				{
					if(ModuleHelper.IsManualMode)
					{
						// In manual mode the operator is prompted instead of waiting for tester
						// messages.
						AppFrameWork.FWAppObj.FWHost.ShowMessage(ManualModeMsg,testObj.TestCaseEnum.ToString());
					}
					else
					{
						// Automatic mode waits, bounded by the tester's two-minute delay setting,
						// for the status messages built by AddStatusMsgs.
						ObjComm.waitforvalidMsgs( 10,ObjComm.QITimingParameters._2_MinutesDelay,ObjComm.iFWmsupdateCount,AddStatusMsgs());
					}
					if(ModuleHelper.IsSkip_testCase)
					{
						// A SKIPPED result is turned back to PENDING by ValidateTest instead of
						// being graded.
						testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
						testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",1);
					}
				}
				qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,(AppFrameWork.CoilType)1));
				if(ModuleHelper.IsManualMode && heatingdone)
				{
					QITestResult axListResult = testCase.TestResultObject;
					ValidateSubtest1(axListResult, qIvalidationhelpers[0],T_Commerror_Measured);
				}
			}
			ObjComm.Stop_Service(testObj.TestId);
			return functionReturnValue;
		}
		public bool ValidateTest()
		{
			bool functionReturnValue = false;
			if(ModuleHelper.IsManualMode==false)
			{
				if(qIvalidationhelpers.Count>0)
				{
					QITestResult axListResult = testCase.TestResultObject;
					// Only an unskipped result reaches ValidateSubtest1 here; its Tcommerror
					// default of -1 goes unread, because automatic mode computes the interval from
					// the AC signal packets.
					if(axListResult.TestResult == TestResult.SKIPPED) axListResult.TestResult = TestResult.PENDING;
					else ValidateSubtest1(axListResult, qIvalidationhelpers[0]);
				}
				else
				{
					// An empty helper list means ExecuteTestcase never stored a capture.
					testCase.TestResultObject.UpdateTestResult(TestResult.CONDITION_FAIL);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
				}
			}
			return functionReturnValue;
		}
		/// <summary>
		/// Tcommerror is read only in manual mode. Each sub-result is added to testobj as it is
		/// graded, so an early return leaves the later ones out.
		/// </summary>
		public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata,double Tcommerror = -1)
		{
			bool functionReturnValue = false;
			QITestResult x1 = new QITestResult("5.3.3.3_#11(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping",1);
			QITestResult x2 = new QITestResult("5.3.3.3_#11(1.b): 11 bit Preamble checking",2);
			QITestResult x3 = new QITestResult("5.3.3.3_#11(1.c): Signal strength packet as first packet",3);
			QITestResult x4 = new QITestResult("5.3.3.3_#11(1.d) : Verifying Identification Packet",4);
			QITestResult x5 = new QITestResult("5.3.3.3_#11(1.e) : Verifying Configuration Packet",5);
			QITestResult x6 = new QITestResult("5.3.3.3_#11(1.f) : Verify Time Tstart",6);
			QITestResult x7 = new QITestResult("5.3.3.3_#11(3) : Verify time T_Commerror",7);
			TeldeVio.QIMsg acsignalmsg = null;
			TeldeVio.QIMsg signalstrengthmsg = null;
			TeldeVio.QIMsg identificationmsg = null;
			TeldeVio.QIMsg ACheatingmsg = null;
			// Finds the first ID_CONFIG phase from index 0, then steps back to the digital ping
			// before it, so x1 times the ping that led into identification against the 40 ms named
			// in its title.
			QIPhaseControl currphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl,Phase_Type.ID_CONFIG,0,1,MsgType.ANALOG_PING);
			if(currphase!=null)
			{
				currphase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl,Phase_Type.D_PING,currphase.index);
				m_ObjComm.objhelper.ValidatepingPhase(x1,currphase,40.0d,0.25d);
				testobj.AddTest(x1);
				// Both packets come from the ping phase; acsignalmsg is kept as the start point
				// for Tcommerror.
				acsignalmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(currphase,MsgType.AC_SIGNAL,1);
				signalstrengthmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(currphase,MsgType.SignalStrength,1);
				if(signalstrengthmsg != null)
				{
					ModuleHelper.Map_TestResult_Index_Timing(x3,signalstrengthmsg.GlobalPktIndex,signalstrengthmsg.dStartTime,signalstrengthmsg.dStopTime);
					x3.UpdateTestResult(TestResult.PASS);
				}
				else
				{
					x3.UpdateTestResult(TestResult.CONDITION_FAIL);
					x3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
				}
				// Relocates the ID_CONFIG phase starting from the ping's index; its preamble must
				// be 11 bits.
				currphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl,Phase_Type.ID_CONFIG,currphase.index,0,MsgType.ANALOG_PING);
				m_ObjComm.objhelper.ValidatePreamble(x2,currphase,11);
				// x3 is graded earlier but added after x2 so the sub-results keep their numbered
				// order.
				testobj.AddTest(x2);
				testobj.AddTest(x3);
				identificationmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(currphase,MsgType.Identification,1);
				QIMsg configurationmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(currphase,MsgType.Configuration,1);
				m_ObjComm.objhelper.VerifyIdentificationPacket(x4,identificationmsg,-1,-1,-1,0);
				byte originalChksum = identificationmsg != null ? ObjComm.objhelper.CalculateChecksum(identificationmsg.PktByteList) : (byte)0;
				// Passes only when the recomputed checksum differs from the one in the packet,
				// meaning the tester really sent the malformed identification the status text
				// expects.
				if(identificationmsg != null && originalChksum != identificationmsg.Checksum) x4.UpdateTestResult(TestResult.PASS);
				else
				{
					x4.UpdateTestResult(TestResult.CONDITION_FAIL);
					x4.UpdateTestDesc("Tester fails to set incorrect Checksum in Malformed Identification Packet, verify setup and re-run");
				}
				testobj.AddTest(x4);
				// With no configuration packet, x5 is simply not added rather than failed.
				if(configurationmsg != null)
				{
					ModuleHelper.Map_TestResult_Index_Timing(x5,configurationmsg.GlobalPktIndex,configurationmsg.dStartTime,configurationmsg.dStopTime);
					x5.UpdateTestResult(TestResult.PASS);
					testobj.AddTest(x5);
				}
				if((identificationmsg!=null && signalstrengthmsg!=null))
				{
					// T_start runs from the end of signal strength to the identification header;
					// for example, a stop at 1.000 s and a header at 1.015 s gives 0.015 s and
					// passes, while 0.0153 s fails.
					double timebtwsstoiden = identificationmsg.dStartheaderTime - signalstrengthmsg.dStopTime;
					if(timebtwsstoiden< 0.01475 || timebtwsstoiden> 0.01525) x6.UpdateTestResult(TestResult.CONDITION_FAIL);
					else x6.UpdateTestResult(TestResult.PASS);
					x6.UpdateTestDesc("Measured T_start between Signal Strength to Identification packet is :"+ModuleHelper.FormatTime(timebtwsstoiden,Units.SEC)+" Limit [14.75ms ~ 15.25ms]");
					ModuleHelper.Map_TestResult_Index_Timing(x6,signalstrengthmsg.GlobalPktIndex,identificationmsg.dStartheaderTime,signalstrengthmsg.dStopTime);
					testobj.AddTest(x6);
				}

				// Looks for the analog heating phase that follows identification; not finding it
				// fails x7.
				currphase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl,Phase_Type.HEATING_ANALOG,currphase.index,0,MsgType.ANALOG_PING);
				if(currphase!=null)
				{
					ACheatingmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(currphase,MsgType.AC_SIGNALTX,1);
					// Without both AC signal packets, Tcommerror cannot be measured, so x7 is
					// marked and grading stops.
					if(acsignalmsg==null || ACheatingmsg==null)
					{
						x7.UpdateTestResult(TestResult.CONDITION_FAIL);
						x7.UpdateTestDesc("AC signal packets were not captured, verify setup and re-run.");
						testobj.AddTest(x7);
						return functionReturnValue;
					}
					double pwr = 0;
					if(ModuleHelper.IsManualMode) pwr = Tcommerror;
					else pwr = ObjComm.objhelper.Get50perStabletime(acsignalmsg,ACheatingmsg);

					// The window is in seconds, inclusive at 0.118 and exclusive at 0.152; for
					// example, 0.150 passes and 0.152 fails.
					if(pwr>= 0.118 && pwr< 0.152) x7.UpdateTestResult(TestResult.PASS);
					else x7.UpdateTestResult(TestResult.FAIL);
					x7.UpdateTestDesc(" Time interval (Tcommerror) of AC signal is "+ModuleHelper.FormatTime(pwr,Units.SEC)+"Limit [118ms ~ 152ms]");
					// acsignalmsg and ACheatingmsg were checked for null above.
					ModuleHelper.Map_TestResult_Timing(x7,acsignalmsg.dStartTime,ACheatingmsg.dStopTime);
					// Records the measured interval keyed by the AC signal start time.
					m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Tcommerror",acsignalmsg.dStartTime.ToString(),pwr.ToString(),Measurement_Unit.SEC));
					testobj.AddTest(x7);
				}
				else
				{
					x7.UpdateTestResult(TestResult.FAIL);
					x7.UpdateTestDesc("BSUT could not terminate power.");
					testobj.AddTest(x7);
				}

			}
			else
			{
				x1.UpdateTestResult(TestResult.CONDITION_FAIL);
				x1.UpdateTestDesc("BSUT could not enter into Identificaiton and Configuration Phase, verify setup and re-run");
				testobj.AddTest(x1);
				return functionReturnValue;
			}
			return functionReturnValue;
		}
		public StatusMessage AddStatusMsgs()
		{
			List<StatusMessageElement> lstelement = new List<StatusMessageElement>();
			// A single expected element, the Identification message; its two texts are shown
			// depending on whether it has arrived yet.
			StatusMessageElement fwelement = new StatusMessageElement(TeldeVio.MsgType.Identification,false,1,TeldeVio.MsgDecodedEnum.RESERVED);
			fwelement.strReceivedExpData = "Tester sent malformed Identification message.";
			fwelement.strNotreceivedExpData = "Tester yet to send Identification message, please adjust the coil !";
			lstelement.Add(fwelement);
			return new StatusMessage(lstelement,3);
		}
	}
}
