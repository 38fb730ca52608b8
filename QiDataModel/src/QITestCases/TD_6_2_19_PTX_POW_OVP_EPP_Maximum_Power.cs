/*
 * Runs Qi test case TD_6_2_19, but only for a BSUT whose profile is EPP. It captures the exchange
 * with the BSUT and judges rectified voltage (Vr) around a switch to an 820 ohm load, with limits
 * of 15 V before the switch, at least 240 positive control error packets after it, and 20 V after
 * it. ExecuteTestcase calls RUN_6_2_19, which sets up the tester, waits for 240 packets and stores
 * the capture as a QIvalidationhelper, restarting itself when the wait returns true. ValidateTest
 * then renames the capture and checks the first stored helper. The icount field links both halves,
 * so they must run in order on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Holds the state of one execute-then-validate cycle: the tester link, the case details, the
    /// stored helpers and the capture counter.
    /// </summary>
    class TD_6_2_19_PTX_POW_OVP_EPP_Maximum_Power:iTestCase
    {
        #region Private Properties
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
		private List<QIvalidationhelper> _qivalidation = null;


		/// <summary>
		/// Numbers each run's capture as TestId followed by this value. Stop_Service and
		/// ChangeLastSignalCapturename rebuild the same name, so it must stay fixed between a run
		/// and its validation.
		/// </summary>
		private int icount = 0;

        #endregion Private Properties
        #region Construction

        public TD_6_2_19_PTX_POW_OVP_EPP_Maximum_Power()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();
        }
        #endregion Construction
        #region Public Properties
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
		#endregion Public Properties
		#region Public Methods

		/// <summary>
		/// Execute Test Case
		/// </summary>
		public bool ExecuteTestcase()
        {
            bool retVal = false;

            if (testCase.TestResultObject.m_IsSelected == true)
            {
				// The profile is read from the static QIHelper._dutProfile. Any profile other than
				// EPP gets INFO with a not-applicable note and no capture, so ValidateTest later
				// finds no helper.
				if (QIHelper._dutProfile == DutProfile.ProfileEPP)
				{
					RUN_6_2_19();

					///if Test skipped then no need to validate
					if (ModuleHelper.IsSkip_testCase == true)
					{
						ObjComm.objTester.CEFixedSlowIncreamenetEnable(false);
						ModuleHelper.IsTestcasesavin = false;
						ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null);
					}
				}
				else
				{
					testCase.TestResultObject.UpdateTestResult(TestResult.INFO);
					testCase.TestResultObject.UpdateTestDesc("Test Case is not applicable to Base Power Profile BSUT.", -1);
				}
            }

            return retVal;
        }

        /// <summary>
        /// Validate Test Case
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
			if (ModuleHelper.IsManualMode == false)
			{
				// Renames the latest run's capture to plain TestId, which relies on icount being
				// unchanged since RUN_6_2_19.
				ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
				// With no helper stored, the result is left as it is; this is also the path for a
				// non-EPP BSUT.
				if (qIvalidationhelpers.Count > 0)
				{
					QITestResult tesresObj = testCase.TestResultObject;
					// A SKIPPED result becomes NOT_EXECUTED instead of being checked.
					if (tesresObj.TestResult == TestResult.SKIPPED)
					{
						testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
						testCase.TestResultObject.UpdateTestDesc("User Skipped the Testcase.", -1);
					}
					else
						ValidateTest(tesresObj, qIvalidationhelpers[0]);
				}
			}
			return retVal;
        }

        /// <summary>
        /// If a power transfer phase with a 240-long control error sequence is found, it reports
        /// the phase, the 820 ohm switch, Vr before the switch, the positive control error count
        /// after it, and Vr after it. Otherwise it judges only the last Vr sample of a phase with
        /// the 820 ohm load.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool retVal = false;

            QITestResult result1Obj = new QITestResult("TD_6_2_19 : Verify Power Transfer Phase", 1);
            QITestResult result2Obj = new QITestResult("TD_6_2_19 : Set TPR to 820_Ohms Load", 2);
            QITestResult result3Obj = new QITestResult("TD_6_2_19 : Verify Vr while applying 820Ohm load", 3);
            QITestResult result4Obj = new QITestResult("TD_6_2_19 : Verify Control Error Packets", 4);
            QITestResult result5Obj = new QITestResult("TD_6_2_19 : Monitor Vr while adjusting coil", 5);

            QIPhaseControl QiPacketData = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.PTProfiletransfer, 0, 240, MsgType.CtrlErrorSeq);

            if (QiPacketData != null)
            {
                result1Obj.UpdateTestResult(TestResult.INFO);
                testobj.AddTest(result1Obj);
                AssersionMsg switchMsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 820.0, EloadMode.Set);
                if (switchMsg != null)
                {
                    double measuredVout = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, switchMsg.dStartTime + 1, 0.5);
                    double measuredVrect = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, switchMsg.dStartTime + 1, 0.5);
                    ModuleHelper.Map_TestResult_Index_Timing(result2Obj, switchMsg.GlobalPktIndex, switchMsg.dStartTime, switchMsg.dStopTime);
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance",switchMsg.dStartTime.ToString(), "820",Measurement_Unit.Resistance,"None"));
                    result2Obj.UpdateTestResult(TestResult.INFO);
                    testobj.AddTest(result2Obj);


					double controlErrrVal = 0;

					// A throwaway result for GetNextMsg; it is never added to testobj.
					QITestResult otherRes = new QITestResult("TD_6_2_19 : dummy", 6);
					// Searches from the phase's first message for a received-power packet with
					// mode value 2, passing SerNum in the type list. First throws if the phase
					// holds no messages.
					QIMsg nextMsg = ObjComm.objhelper.GetNextMsg(otherRes, QiPacketData.qIMsgs, QiPacketData.qIMsgs.First(), MsgType.ReceivedPower, (MsgDecodedEnum)ReceivedPowerPkt.ModeValue, 2, new List<MsgType> { MsgType.SerNum }, false);

					
					List<QIMsg> controlErrorResultList = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPacketData.qIMsgs, MsgType.ControlError);
					foreach (QIMsg item1 in controlErrorResultList)
					{
						// When nextMsg is null, nextMsg?.dStartTime is null and the lifted
						// comparison is false, so no packet is checked and step 3 ends as INFO.
						if (item1.dStartTime < switchMsg.dStartTime && item1.dStartTime > nextMsg?.dStartTime)
						{
							// Reads channel 2, recorded as rectified voltage, 0.1 s after the
							// packet ends, with 0.01 as the window. Unrounded, so 15.001 V already
							// fails step 3; the break keeps only the first exceedance.
							controlErrrVal = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, item1.dStopTime + 0.1, 0.01);
							if (controlErrrVal > 15)
							{
								result3Obj.UpdateTestDesc("BSUT exceeded 15V measured Vr is " + ModuleHelper.FormatVolt(controlErrrVal) + " at " + ModuleHelper.FormatTime(item1.dStartTime+0.01), -1);
								result3Obj.UpdateTestResult(TestResult.FAIL);
                                // Points the result at this packet's index and the sampling
                                // moment.
                                ModuleHelper.Map_TestResult_Index_Timing(result3Obj, item1.GlobalPktIndex, item1.dStopTime + 0.1, item1.dStopTime + 0.1);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", item1.dStartTime.ToString(), controlErrrVal.ToString(), Measurement_Unit.Voltage, "None"));
                                testobj.AddTest(result3Obj);
                                break;
							}
						}
					}
					// Step 3 is added once either way: in the loop on FAIL, or here as INFO.
					if(result3Obj.TestResult != TestResult.FAIL)
					{
						result3Obj.UpdateTestResult(TestResult.INFO);
						result3Obj.UpdateTestDesc("BSUT doesnot exceeded 15V while switching to 820Ohm.",-1);
						testobj.AddTest(result3Obj);
					}

					//Control Error packets verification
					List<QIMsg> controlErrorResults = QiPacketData.qIMsgs.FindAll(x => x.msgType == MsgType.ControlError);
					List<QIMsg> positiveControlerrorValuePackets = new List<QIMsg>();
					List<QIMsg> capturedMsgs = QiPacketData.qIMsgs;
					foreach (QIMsg msg in controlErrorResults)
					{
						
						// Only control error packets whose index is after the switch count, and
						// only when the decoded control error value is above zero; a missing
						// element compares as false.
						if (msg.iMsgInd > switchMsg.iMsgInd)
						{
							QIMsgElement controlErrorVal = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, (MsgDecodedEnum)ErrorPkt.ControlErrorValue);
							if (controlErrorVal?.DecodedVal > 0)
								positiveControlerrorValuePackets.Add(msg);
						}
					}

					// Exactly 240 gives INFO; 239 fails step 4.
					if (positiveControlerrorValuePackets.Count >= 240)
						result4Obj.UpdateTestResult(TestResult.INFO);
					else
						result4Obj.UpdateTestResult(TestResult.FAIL);

					result4Obj.UpdateTestDesc("Tester sent " + positiveControlerrorValuePackets.Count + " Positive valued Control error packets", -1);
					testobj.AddTest(result4Obj);


					// Scans every captured message of any type starting after the switch. The
					// first Vr above 20 V makes step 5 PASS; otherwise it is only INFO.
					foreach (QIMsg item in capturedMsgs)
					{
						if (item.dStartTime > switchMsg.dStartTime)
						{
							controlErrrVal = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, item.dStopTime + 0.1, 0.01);
							// Rounded before comparing, so 20.004 V becomes 20.00 and does not
							// pass.
							controlErrrVal = Math.Round(controlErrrVal, 2);
							if (controlErrrVal > 20)
							{
								result5Obj.UpdateTestDesc("BSUT exceeded 20V measured Vr is " + ModuleHelper.FormatVolt(controlErrrVal) + " at " + ModuleHelper.FormatTime(item.dStartTime+0.01), -1);
								result5Obj.UpdateTestResult(TestResult.PASS);
                                ModuleHelper.Map_TestResult_Index_Timing(result5Obj, item.GlobalPktIndex, item.dStopTime + 0.1, item.dStopTime + 0.1);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", item.dStartTime.ToString(), controlErrrVal.ToString(), Measurement_Unit.Voltage, "None"));
                                testobj.AddTest(result5Obj);
                                break;
							}
						}
					}
					if (result5Obj.TestResult != TestResult.PASS)
					{
						result5Obj.UpdateTestResult(TestResult.INFO);
						result5Obj.UpdateTestDesc("BSUT doesnot exceeded 20V through out the test.", -1);
						testobj.AddTest(result5Obj);
					}
				}
                else
                {
                    result2Obj.UpdateTestResult(TestResult.FAIL);
                    result2Obj.UpdateTestDesc("TPR_MP1B could not switched its load to 820 ohms.verify setup and re-run.", -1);
                    testobj.AddTest(result2Obj);
                }
            }
            else
            {
                // Fallback when the 240-packet phase is not found: searches for a phase with the
                // 820 ohm load, passing 10 as the count.
                QiPacketData = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(QiPktData, Phase_Type.PTProfiletransfer, 0, 10, 820.0);
                if (QiPacketData != null)
				{
					// Samples Vr 0.02 s before the start of the phase's last message; Last throws
					// on an empty message list.
					var controlErrrVal = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, QiPacketData.qIMsgs.Last().dStartTime - 0.02, 0.01);
					controlErrrVal = Math.Round(controlErrrVal, 2);
					// Above 20 V passes step 1; anything else fails it with the 240-packet
					// message.
					if (controlErrrVal > 20)
					{
						result1Obj.UpdateTestDesc("BSUT exceeded 20V measured Vr is " + ModuleHelper.FormatVolt(controlErrrVal) + " at " + ModuleHelper.FormatTime(QiPacketData.qIMsgs.Last().dStartTime - 0.01), -1);
						result1Obj.UpdateTestResult(TestResult.PASS);
						m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (QiPacketData.qIMsgs.Last().dStartTime-0.02).ToString(), controlErrrVal.ToString(), Measurement_Unit.Voltage, "None"));
					}
					else
					{
						result1Obj.UpdateTestResult(TestResult.FAIL);
						result1Obj.UpdateTestDesc("Tester unable to send 240 Control error packets in final step", -1);
					}
				}
                else
                {
                    result1Obj.UpdateTestDesc("BSUT couldnot enter into Power Transfer Phase with 240 Control error packets", -1);
                    result1Obj.UpdateTestDesc("TPR failed to switch 820 Ohm", -1);
                    result1Obj.UpdateTestResult(TestResult.FAIL);
                }
                // Step 1 is added once for every fallback outcome.
                testobj.AddTest(result1Obj);
            }

            return retVal;
        }
		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// Get Status Object Messages
		/// </summary>
		/// <returns></returns>
		public StatusMessage AddStatusMsgs()
        {
            // Builds the progress items used by the message wait: BSUT communication shown by
            // control error packets, then the tester drawing 820 ohms.
            List<StatusMessageElement> element = new List<StatusMessageElement>();
            StatusMessageElement conDet = new StatusMessageElement(MsgType.ControlError, false, 1);
            conDet.strReceivedExpData = "Tester established Communication with BSUT.";
            conDet.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            element.Add(conDet);
            StatusMessageElement powertrans = new StatusMessageElement(MsgType.EloadSwitch, true, 2);
            powertrans.EloadinOhms = 820;
            powertrans.strReceivedExpData = "Tester draws Load of 820 ohms.";
            element.Add(powertrans);
            StatusMessage statObj = new StatusMessage(element, 3);
            return statObj;
        }

		/// <summary>
		/// TD_6_2_19 : Test Script
		/// </summary>
		/// <returns></returns>
		public bool RUN_6_2_19()
        {
            bool retVal = false;
			// Incremented before the capture starts, so a restart records under a new name.
			icount++;
			//Start Capture Tool 
			ObjComm.Start_Service(testCase.TestId + icount, null, false, 95);
			ObjComm.objTester.ClearPrevTestCase();

			ObjComm.objTester.CoilSelection(CoilType.WPC_DH124_T41_015_V02, true);
			// This class disables the slow increment again only on a skipped case.
			ObjComm.objTester.CEFixedSlowIncreamenetEnable(true);
			ObjComm.StartTestCase_V_1_3(19, CoilType.WPC_DH124_T41_015_V02, SectionID.SectionFive, true);
			ObjComm.Pol_UserInteractions(TestAction.BSUTOrientation, CoilType.NONE, true, true);
			ObjComm.WaitFor(500, null, false);
            ObjComm.Pol_UserInteractions(TestAction.WPC_Enable,CoilType.WPC_DH124_T41_015_V02, true, true);
            // Waits, with a five-minute limit, for 240 messages as described by AddStatusMsgs; a
            // true result restarts the script with the next icount. The inner call appends its
            // helper before the outer one does, so index 0 holds the latest run's capture.
            if (ObjComm.waitforvalidMsgs_5_4_10(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, 240, AddStatusMsgs(), testCase.TestId, icount))
				RUN_6_2_19();

			//Intialise Qi DataPacket Validation child
			qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_DH124_T41_015_V02));

			return retVal;
        }
		#endregion Private Methods
	}
}
