/*
 * Runs one tester scenario like its neighbours, with payload 0x29 followed by the bytes
 * UpdatePayload(0x29) returns. ExecuteTestcase captures messages until a PROP_s29 message shows up
 * or the one-minute delay ends, and stores them in qIvalidationhelpers. ValidateTest grades the
 * first capture: it picks the first PROP_s29 message that a CFG_S precedes, then grades the
 * response, where only c_DRV passes. ExecuteTestcase must run first, or the case is marked
 * INVALID.
 */
using System;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
	/// <summary>
	/// Both ExecuteTestcase and ValidateTest dereference testCase, so it has to be set first.
	/// </summary>
	class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_031 : iTestCase
	{
		#region Properties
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

		/// <summary>
		/// Grows by one capture per selected run; grading reads only the first entry.
		/// </summary>
		public List<QIvalidationhelper> qIvalidationhelpers
		{
			get { return _qivalidation; }
			set { _qivalidation = value; }
		}
		#endregion

		#region Private Members
		QI_TesterCommCfg m_ObjComm = null;
		TestCaseDetails testObj = null;
		List<QIvalidationhelper> _qivalidation = null;
		#endregion

		#region Public Members
		/// <summary>
		/// The empty list lets ValidateTest report INVALID instead of failing when no capture
		/// exists.
		/// </summary>
		public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_031()
		{
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();

		}

		/// <summary>
		/// Opens and closes the tester service around an optional capture; the capture runs only
		/// when m_IsSelected is true. The returned value stays false.
		/// </summary>
		public bool ExecuteTestcase()
		{
			bool bRet = false;

			ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

			if (testCase.TestResultObject.m_IsSelected)
			{

				// The payload starts with 0x29, followed by what UpdatePayload(0x29) returns.
				List<byte> PayloadCfg = new List<byte> { 0x29 };
				PayloadCfg.AddRange(ObjComm.objhelper.UpdatePayload(0x29));

				// Must come before the operator prompts so the tester is configured when the DUT
				// is placed.
				ObjComm.StartTestCase_V_1_3(09, CoilType.GIFW_A11, SectionID.VII8_3_9, false, true, PayloadCfg);

				ObjComm.Pol_UserInteractions(TestAction.PLACE_DUT, CoilType.A11, true, true);
				ObjComm.WaitFor(500);
				ObjComm.Pol_UserInteractions(TestAction.ADJUST_COIL, CoilType.GIFW_A11, true, true);
				// Stops waiting when the PROP_s29 condition is met or the one-minute delay ends;
				// the capture is stored either way.
				ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
				qIvalidationhelpers.Add(new QIvalidationhelper
										(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE
										, CoilType.GIFW_A11));
			}

			ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

			return bRet;

		}

		/// <summary>
		/// Manual mode returns false without grading; otherwise only the first capture is graded,
		/// or the case becomes INVALID if none exists.
		/// </summary>
		public bool ValidateTest()
		{
			bool bRet = false;

			if (!ModuleHelper.IsManualMode)
			{
				if (qIvalidationhelpers.Count > 0)
				{
					bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
					testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
				}
				else
				{
					testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
				}
			}
			return bRet;

		}

		/// <summary>
		/// Exceptions are logged and swallowed, so sub-results added before one can stay in qITest
		/// while false is returned.
		/// </summary>
		public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
		{
			bool bRet = false;

			try
			{
				QITestResult QITest_Req_Rsp1 = new QITestResult("TD_8_3_9 : Verify Proprietary/2o packet", 1);
				QITestResult QITest_Req_Rsp2 = new QITestResult("TD_8_3_9 : Verify the Response of Proprietary/2o packet", 2);
				QIMsg PropPkt = null;
				// The first PROP_s29 message, in log order, for which the backward
				// CFG_S/POWER_CONTROL lookup returns a CFG_S becomes PropPkt; later ones are
				// ignored.
				List<QIMsg> LstPropPkt = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.PROP_s29);
				foreach (QIMsg PktObj in LstPropPkt)
				{
					var QIPropPkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_S, MsgCategory.POWER_CONTROL, 0, PktObj.iMsgInd);
					if (QIPropPkt != null && QIPropPkt.msgType == MsgType.CFG_S)
					{
						PropPkt = PktObj;
						break;
					}
				}

				if (PropPkt != null)//tester sent proprietary packet
				{
					// Finding the packet is enough for PASS; no payload field is checked.
					QITest_Req_Rsp1.UpdateTestResult(TestResult.PASS);
					QITest_Req_Rsp1.UpdateTestDesc("Tester sent Proprietary/2o data packet at " + ModuleHelper.FormatTime(PropPkt.dStartTime, Units.MILLISEC_HHMMSSFFF));
					// The lookup from the loop is repeated to describe whether CFG_S directly
					// precedes the packet.
					var QIPropPktPkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_S, MsgCategory.POWER_CONTROL, 0, PropPkt.iMsgInd);
					if (QIPropPktPkt.msgType == MsgType.CFG_S)//Tester Sent proprietary packet right after cfg/S
						QITest_Req_Rsp1.UpdateTestDesc("Proprietary/2o data packet is sent next immediate to CFG/ep packet");
					else
						QITest_Req_Rsp1.UpdateTestDesc("Proprietary/2o data packet is not sent next immediate to CFG/ep packet");

					ModuleHelper.Map_TestResult_Index_Timing(QITest_Req_Rsp1, PropPkt.GlobalPktIndex, PropPkt.dStartTime, PropPkt.dStopTime);
					qITest.AddTest(QITest_Req_Rsp1);
					//set info
					if (PropPkt != null)
					{
						// Finds the reply to PropPkt in the log, using PROPRIETARY_2o_0x29 as the
						// key.
						var QIPropsetInfoRsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, PropPkt, MsgDecodedEnum.PROPRIETARY_2o_0x29);
						if (QIPropsetInfoRsp != null)
						{
							// c_DRV gives PASS; c_ND_WITHOUT_CE, c_ND_WITH_CE or
							// c_ND_WITH_CE_SRQOC gives FAIL; anything else gives INVALID. All are
							// compared as integers.
							if ((int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_DRV)//success criteria
								QITest_Req_Rsp2.UpdateTestResult(TestResult.PASS);
							else if ((int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_ND_WITHOUT_CE || (int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_ND_WITH_CE || (int)QIPropsetInfoRsp.msgType == (int)BV_DataMask.c_ND_WITH_CE_SRQOC)
								QITest_Req_Rsp2.UpdateTestResult(TestResult.FAIL);
							else
								QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);

							QITest_Req_Rsp2.UpdateTestDesc("Response for Proprietary/2o packet is " + QIPropsetInfoRsp.msgType.ToString());
							ModuleHelper.Map_TestResult_Index_Timing(QITest_Req_Rsp2, QIPropsetInfoRsp.GlobalPktIndex, QIPropsetInfoRsp.dStartTime, QIPropsetInfoRsp.dStopTime);
						}
						else
						{
							QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);
							QITest_Req_Rsp2.UpdateTestDesc("No response was generated for Proprietary/2o packet, verify the setup and rerun");
						}
					}
					else
					{
						QITest_Req_Rsp2.UpdateTestDesc("Tester unable to send Proprietary/2o packet ,Verify the setup and rerun");
						QITest_Req_Rsp2.UpdateTestResult(TestResult.INVALID);
					}
					qITest.AddTest(QITest_Req_Rsp2);
				}
				else
				{
					// Without a qualifying packet only sub-result 1 is added, as INVALID.
					QITest_Req_Rsp1.UpdateTestDesc("Tester unable to send Proprietary/2o data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
					QITest_Req_Rsp1.UpdateTestResult(TestResult.INVALID);
					qITest.AddTest(QITest_Req_Rsp1);
				}
			}

			catch (Exception ex)
			{
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.PROTOCOL, testCase.TestId + " --> ValidateTest()" + ex);
			}
			return bRet;

		}

		/// <summary>
		/// Builds the single wait condition: one PROP_s29 message with PROPRIETARY_2o_0x29 decoded,
		/// plus the operator texts for both states.
		/// </summary>
		public StatusMessage AddStatusMsgs()
		{

			List<StatusMessageElement> lstStatusItems = new List<StatusMessageElement>();

			StatusMessageElement msgItem = new StatusMessageElement(MsgType.PROP_s29, false, 1, MsgDecodedEnum.PROPRIETARY_2o_0x29);
			msgItem.strReceivedExpData = "Tester sent Proprietary 0x29 data packet.";
			msgItem.strNotreceivedExpData = "Tester yet to send Proprietary 0x29 data packet, please adjust the coil!";
			lstStatusItems.Add(msgItem);
			StatusMessage objStatusMessage = new StatusMessage(lstStatusItems, 1);
			return objStatusMessage;

		}

		#endregion
	}
}
