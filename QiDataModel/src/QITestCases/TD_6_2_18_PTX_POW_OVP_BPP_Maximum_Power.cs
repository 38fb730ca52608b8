/*
 * Runs Qi test case TD_6_2_18: it drives the tester through setup, captures the exchange with the
 * BSUT, and judges the BSUT's rectified voltage (Vr) around a switch to an 820 ohm load.
 * ExecuteTestcase calls RUN_6_2_18, which starts a named capture and waits for 600 control error
 * packets, restarting itself when the wait returns true. It then stores the captured messages as a
 * QIvalidationhelper. ValidateTest later renames that capture and checks the first stored helper,
 * adding up to five sub-results to the case's result object. The icount field ties the two halves
 * together, so validation has to run after execution on the same instance.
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
    /// Holds the state of one execute-then-validate cycle: the tester link, the case details set
    /// through testCase, the stored helpers and the capture counter.
    /// </summary>
    class TD_6_2_18_PTX_POW_OVP_BPP_Maximum_Power: iTestCase
    {
        #region Private Properties
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
		private List<QIvalidationhelper> _qivalidation = null;


		/// <summary>
		/// Counts RUN_6_2_18 calls on this instance. Start_Service, Stop_Service and
		/// ChangeLastSignalCapturename all build the capture name from TestId followed by this
		/// number, so it must not change between a run and its validation.
		/// </summary>
		private int icount = 0;

        #endregion Private Properties
        #region Construction

        public TD_6_2_18_PTX_POW_OVP_BPP_Maximum_Power()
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

            // Unselected cases are left untouched; this method returns false on every path.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                RUN_6_2_18();

                ///if Test skipped then no need to validate
                if (ModuleHelper.IsSkip_testCase == true)
                {
					ModuleHelper.IsTestcasesavin = false;
					ObjComm.objTester.CEFixedSlowIncreamenetEnable(false);
					ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null);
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
            // In manual mode nothing is validated and the result stays as it is.
            if (ModuleHelper.IsManualMode == false)
            {
				// Renames the capture of the latest run, named TestId plus the current icount, to
				// plain TestId.
				ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
				if (qIvalidationhelpers.Count > 0)
				{
					QITestResult tesresObj = testCase.TestResultObject;
					// A result already marked SKIPPED becomes NOT_EXECUTED instead of being
					// checked; otherwise only the first stored helper is validated.
					if(tesresObj.TestResult == TestResult.SKIPPED)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                        testCase.TestResultObject.UpdateTestDesc("User Skipped the Testcase.", -1);
                    }else
						ValidateTest(tesresObj, qIvalidationhelpers[0]);
				}
				else if (testCase.TestResultObject.TestResult != TestResult.NOT_EXECUTED)
				{
					testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
				}
			}
			return retVal;
        }

        /// <summary>
        /// Judges one capture along two paths. If a power transfer phase with a 600-long control
        /// error sequence is found, it reports the phase and the 820 ohm switch, Vr before the
        /// switch, the count of positive control error packets after it, and Vr after it. Otherwise
        /// it falls back to a phase with the 820 ohm load and judges only its last Vr sample.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool retVal = false;

            QITestResult result1Obj = new QITestResult("TD_6_2_18 : Verify Power Transfer Phase", 1);
            QITestResult result2Obj = new QITestResult("TD_6_2_18 : Set TPR to 820_Ohms Load", 2);
            QITestResult result3Obj = new QITestResult("TD_6_2_18 : Verify Vr while applying 820Ohm load", 3);
            QITestResult result4Obj = new QITestResult("TD_6_2_18 : Verify Control Error Packets", 4);
            QITestResult result5Obj = new QITestResult("TD_6_2_18 : Monitor Vr while adjusting coil", 5);

            QIPhaseControl QiPacketData = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.PTProfiletransfer, 0, 600, MsgType.CtrlErrorSeq);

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

					// otherRes only receives whatever GetNextMsg records and is never added to
					// testobj.
					QITestResult otherRes = new QITestResult("TD_6_2_18 : dummy", 6);
					// The start of the window is the received-power packet with mode 2. If none is
					// found, the window starts at the beginning of the phase.
					QIMsg nextMsg = ObjComm.objhelper.GetNextMsg(otherRes, QiPacketData.qIMsgs, QiPacketData.qIMsgs.First(), MsgType.ReceivedPower, (MsgDecodedEnum)ReceivedPowerPkt.ModeValue, 2, new List<MsgType> { MsgType.SerNum }, false);
					List<QIMsg> controlErrorResultList = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPacketData.qIMsgs, MsgType.ControlError);
					// A control error packet is checked only if it starts before the load switch
					// and after the mode-2 received-power packet; when no such packet exists,
					// every control error packet before the switch is checked.
					foreach (QIMsg item1 in controlErrorResultList)
					{
						if (item1.dStartTime < switchMsg.dStartTime && (nextMsg == null || item1.dStartTime > nextMsg.dStartTime))
						{
							// Reads channel 2, recorded below as rectified voltage, 0.1 s after
							// the packet ends, with 0.01 as the window. Example: a packet ending
							// at 12.30 s is sampled near 12.40 s, and 11.20 V fails step 3. The
							// break keeps only the first exceedance.
							controlErrrVal = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, item1.dStopTime + 0.1, 0.01);
							// This value is not rounded, so even 11.001 V fails.
							if (controlErrrVal > 11)
							{
								result3Obj.UpdateTestDesc("BSUT exceeded 11V measured Vr is " + ModuleHelper.FormatVolt(controlErrrVal) + " at " + ModuleHelper.FormatTime(item1.dStartTime+0.01), -1);
								result3Obj.UpdateTestResult(TestResult.FAIL);
                                ModuleHelper.Map_TestResult_Index_Timing(result3Obj,switchMsg.GlobalPktIndex,item1.dStartTime,item1.dStartTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", item1.dStartTime.ToString(), controlErrrVal.ToString(), Measurement_Unit.Voltage, "None"));
                                testobj.AddTest(result3Obj);
                                break;
							}
						}
					}
					// Reached after a break or after a full loop. Step 3 becomes INFO only when no
					// FAIL was set, so it is added once either way.
					if(result3Obj.TestResult != TestResult.FAIL)
					{
						result3Obj.UpdateTestResult(TestResult.INFO);
						result3Obj.UpdateTestDesc("BSUT doesnot exceeded 11V while switching to 820Ohm.",-1);
						testobj.AddTest(result3Obj);
					}

					//Control Error packets verification
					List<QIMsg> controlErrorResults = QiPacketData.qIMsgs.FindAll(x => x.msgType == MsgType.ControlError);
					List<QIMsg> positiveControlerrorValuePackets = new List<QIMsg>();
					List<QIMsg> capturedMsgs = QiPacketData.qIMsgs;
					foreach (QIMsg msg in controlErrorResults)
					{
						if (msg.iMsgInd > switchMsg.iMsgInd)
						{
							QIMsgElement controlErrorVal = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, (MsgDecodedEnum)ErrorPkt.ControlErrorValue);
							if (controlErrorVal?.DecodedVal > 0)
								positiveControlerrorValuePackets.Add(msg);
						}
					}

					// Exactly 600 passes as INFO; 599 fails step 4.
					if (positiveControlerrorValuePackets.Count >= 600)
						result4Obj.UpdateTestResult(TestResult.INFO);
					else
						result4Obj.UpdateTestResult(TestResult.FAIL);

					result4Obj.UpdateTestDesc("Tester sent " + positiveControlerrorValuePackets.Count + " Positive valued Control error packets", -1);
					testobj.AddTest(result4Obj);


					// Scans every captured message of any type that starts after the switch. The
					// first Vr above 14 V makes step 5 PASS; staying at or below 14 V only gives
					// INFO.
					foreach (QIMsg item in capturedMsgs)
					{
						if (item.dStartTime > switchMsg.dStartTime)
						{
							controlErrrVal = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, item.dStopTime + 0.1, 0.01);
							// Rounding to two places comes before the comparison, so 14.004 V
							// becomes 14.00 and is not above 14.
							controlErrrVal = Math.Round(controlErrrVal, 2);
							if (controlErrrVal > 14)
							{
								result5Obj.UpdateTestDesc("BSUT exceeded 14V measured Vr is " + ModuleHelper.FormatVolt(controlErrrVal) + " at " + ModuleHelper.FormatTime(item.dStartTime+0.01), -1);
								result5Obj.UpdateTestResult(TestResult.PASS);
								testobj.AddTest(result5Obj);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (item.dStopTime+0.1).ToString(), controlErrrVal.ToString(), Measurement_Unit.Voltage, "None"));
                                break;
							}
						}
					}
					if (result5Obj.TestResult != TestResult.PASS)
					{
						result5Obj.UpdateTestResult(TestResult.INFO);
						result5Obj.UpdateTestDesc("BSUT doesnot exceeded 14V through out the test.", -1);
						testobj.AddTest(result5Obj);
					}
				}
                else
                {
                    result2Obj.UpdateTestResult(TestResult.FAIL);
                    result2Obj.UpdateTestDesc("TPR_1E could not switched its load to 820 ohms.verify setup and re-run.", -1);
                    testobj.AddTest(result2Obj);
                }
            }
            else
            {
                // Fallback when the 600-packet phase is not found: searches for a power transfer
                // phase with the 820 ohm load, passing 10 instead of 600.
                QiPacketData = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(QiPktData, Phase_Type.PTProfiletransfer, 0, 10, 820.0);
                if (QiPacketData != null)
				{
					// Samples Vr 0.02 s before the start of the phase's last message; Last throws
					// if that message list is empty.
					var controlErrrVal = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, QiPacketData.qIMsgs.Last().dStartTime - 0.02, 0.01);
					controlErrrVal = Math.Round(controlErrrVal, 2);
					// Above 14 V here passes step 1; anything else fails it with the 600-packet
					// message.
					if (controlErrrVal > 14)
					{
						result1Obj.UpdateTestDesc("BSUT exceeded 14V measured Vr is " + ModuleHelper.FormatVolt(controlErrrVal) + " at " + ModuleHelper.FormatTime(QiPacketData.qIMsgs.Last().dStartTime - 0.01), -1);
						result1Obj.UpdateTestResult(TestResult.PASS);
						m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (QiPacketData.qIMsgs.Last().dStartTime - 0.02).ToString(), controlErrrVal.ToString(), Measurement_Unit.Voltage, "None"));
					}
					else
					{
						result1Obj.UpdateTestResult(TestResult.FAIL);
						result1Obj.UpdateTestDesc("Tester unable to send 600 Control error packets in final step", -1);
					}
				}
                else
                {
                    result1Obj.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with 600 Control error packets", -1);
                    result1Obj.UpdateTestDesc("TPR failed to switch 820 Ohm", -1);
                    result1Obj.UpdateTestResult(TestResult.FAIL);
                }
                // Step 1 is added once for every outcome of the fallback.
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
            // Builds the progress items passed to the message wait: communication with the BSUT
            // shown by control error packets, then the tester drawing 820 ohms.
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
		/// TD_6_2_18 : Test Script
		/// </summary>
		/// <returns></returns>
		public bool RUN_6_2_18()
        {
            bool retVal = false;
			// Incremented first, so every run, including a restart, gets a new capture name.
			icount++;

			//Start Capture Tool 
			ObjComm.Start_Service(testCase.TestId + icount, null, false, 95);
			ObjComm.objTester.ClearPrevTestCase();
			ObjComm.objTester.CoilSelection(CoilType.WPC_DV194_T41_041_R01, true);
			// This class turns the slow increment off again only when the case is skipped.
			ObjComm.objTester.CEFixedSlowIncreamenetEnable(true);
			ObjComm.StartTestCase_V_1_3(18, CoilType.WPC_DV194_T41_041_R01, SectionID.SectionFive);
			ObjComm.Pol_UserInteractions(TestAction.BSUTOrientation, CoilType.NONE, true, true);
			ObjComm.WaitFor(500, null, false);
            ObjComm.Pol_UserInteractions(TestAction.WPC_Enable,CoilType.WPC_DV194_T41_041_R01, true, true);
            // Waits, with a five-minute limit, for 600 messages as described by AddStatusMsgs. A
            // true result restarts the whole script with the next icount. The restarted call
            // appends its helper first and this call appends another after it returns, so index 0,
            // which ValidateTest reads, belongs to the innermost, latest run.
            if (ObjComm.waitforvalidMsgs_5_4_10(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, 600, AddStatusMsgs(), testCase.TestId, icount))
				RUN_6_2_18();

			//Intialise Qi DataPacket Validation child
			qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_DV194_T41_041_R01));

            return retVal;
        }
		#endregion Private Methods
	}
}
