/*
 * Runs an EPP-only foreign-object test and then grades the captured traffic. ExecuteTestcase walks
 * the operator through the coil and foreign-object setup, configures the tester, and waits for the
 * FOD status and SRQ/en packets listed by AddStatusMsgs. It then stores the captured messages as
 * one helper in qIvalidationhelpers. ValidateTest runs after it, reads the first stored helper and
 * passes it to ValidateSubtest6, which adds up to five subresults to the test's result object.
 * ExecuteTestcase, ValidateTest and ValidateSubtest6 all return false on every path, so the
 * outcome is read from TestResultObject.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a : iTestCase
	{
		#region  Private Variables   
		/// <summary>
		/// Filled from GetTesterCommCfgObject in the constructor and can be replaced through
		/// ObjComm; every tester call and the measurement list go through it.
		/// </summary>
		private QI_TesterCommCfg m_ObjComm;
		private TestCaseDetails testObj;
		/// <summary>
		/// ExecuteTestcase appends one captured message set per selected run, and ValidateTest
		/// reads only the entry at index 0.
		/// </summary>
		private List<QIvalidationhelper> _qivalidation;
		#endregion  Private Variables   


		#region Public Variabes

		/// <summary>
		/// Must be set before ExecuteTestcase or ValidateTest, since both read its TestId and
		/// TestResultObject.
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



		#endregion  Public Variables

		public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_PRESENT_TC2a()
		{
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
			_qivalidation = new List<QIvalidationhelper>();
		}


		/// <summary>
		/// On a non-EPP profile nothing is sent to the tester and the result is set straight to
		/// PASS with an explanatory note.
		/// </summary>
		public bool ExecuteTestcase()
		{
			Boolean brtnResult = false;
			if (QIHelper._dutProfile == DutProfile.EPP)
			{
				// Capture starts before the profile check on the test selection, so it is stopped
				// even when the test is not selected.
				ObjComm.Start_Service(testCase.TestId, null, false, 95);
				CoilType coil = CoilType.TPR_MP3;
				if (testCase.TestResultObject.m_IsSelected)
				{
					ObjComm.objTester.ClearPrevTestCase();
					// Each dialog blocks until OK is clicked, so the physical placement and the
					// outward move of the object happen before the coil is selected and the test
					// case is started.
					FWAppObj.FWHost.ShowMessage("Place TPR#MP3 Coil with FO#4(Fpositon = Offset_min) on base Station along with FOD#4 and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					FWAppObj.FWHost.ShowMessage("Move the FO outwards 1mm to previous position until it enters negotiation phase and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					ObjComm.objTester.CoilSelection(coil, true);
					ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
					// These QIHelper flags are static, so they keep these values after this test
					// ends; they are set before StartTestCase so the run starts with them in
					// place.
					QIHelper.IsFODTestEnabled = false;
					QIHelper.isFODWithNoLoadRamp = true;
					ObjComm.StartTestCase(31, 1, coil);
					// The received power offset depends on the potential power: 705 on all three
					// ranges above 10, otherwise 470.
					if (ModuleHelper.PotentialPowerValue > 10)
					ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 705, 705, 705 }, new List<double> { 0, 0, 0 });
					else
						ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 470, 470, 470 }, new List<double> { 0, 0, 0 });
					ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
					// A helper is added even when the wait fails; ValidateSubtest6 then reports
					// whichever packets are missing.
					ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
					// The snapshot from Getupdatedmsgs is taken after the wait returns, whether or
					// not all expected packets arrived, and the helper is tagged with
					// CoilType.TPR_3.
					qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_3));
				}
				// Pairs with Start_Service above and runs whether or not the test was selected.
				ObjComm.Stop_Service(testCase.TestId, null, false);
			}
			else
			{
				// No helper is added on this path, so ValidateTest later sees PASS in its else-if
				// branch and leaves this result unchanged.
				testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
				testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
			}
			return brtnResult;
		}


		/// <summary>
		/// Outcomes: ABORT for an interrupted run, subtest grading for a captured run, or ERROR
		/// when nothing was captured. Exceptions are only written to the debug log and are not
		/// rethrown.
		/// </summary>
		public bool ValidateTest()
		{
			bool brtnResult = false;
			try
			{
				if (qIvalidationhelpers.Count > 0)
				{
					QITestResult ReuslttestCase = testCase.TestResultObject;
					// An INCOMPLETE result at this point means the run was interrupted, so it is
					// reported as ABORT without checking any subtests.
					if (ReuslttestCase.TestResult ==TestResult.INCOMPLETE)
						ReuslttestCase.TestResult = TestResult.ABORT;
					else
						ValidateSubtest6(ReuslttestCase, qIvalidationhelpers[0]);
				}
				else if (!(testCase.TestResultObject.TestResult == TestResult.PASS))
				{
					// No helper exists when the test was unselected on an EPP profile or
					// ExecuteTestcase never ran; a result that is already PASS (the non-EPP path)
					// is kept.
					testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
				}
			}
			catch (Exception ex)
			{
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, (string)(testCase.TestId + " -> ValidateTest()" + ex));
			}

			return brtnResult;
		}

		/// <summary>
		/// The checks depend on one another: the timing checks need both the FOD status response
		/// and the SRQ/en packet, and the guaranteed power check runs whenever negotiation was
		/// found.
		/// </summary>
		public bool ValidateSubtest6(QITestResult qitest, QIvalidationhelper qIvalidationhelper)
		{
            Boolean brtnResult = false;

            // The numbers 1 to 5 give the order of the subresults. Which ones are added depends on
            // how far the checks get: 1 alone when negotiation is missing, and up to all five
            // otherwise.
            var TestResultNeg = new QITestResult("TD_5_4_3_3 : Verify Negotiation phase", 1);
            var TestResult1 = new QITestResult("TD_5_4_3_3 : Response for FOD Status packet", 2);
            var testResultTimer1 = new QITestResult("TD_5_4_3_3 : Verify SRQ/en data packet",3);
            var testResultTimer2 = new QITestResult("TD_5_4_3_3 : Verify timing of power signal removal", 4);
            var guaranteedpower_neg = new QITestResult("Verify Guaranteed Power is negotiated to potential power",5);

            // If no negotiation phase is found, only the negotiation subresult is added, as ERROR,
            // and none of the other four checks run.
            QIPhaseControl _NegPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 10, MsgType.ID_PROP_RX);
            if (_NegPhase != null)
            {
                TestResultNeg.UpdateTestResult(TestResult.PASS);
                qitest.AddTest(TestResultNeg);

                // The first FOD status packet is looked up inside the negotiation phase, not
                // across the whole capture.
                QIMsg _FODSatuspkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_NegPhase, MsgType.ID_DATA_PACKET_FOD_STATUS_1, 1);

                if (_FODSatuspkt != null)
                {
                    // The reply to that packet is searched for among the negotiation phase's own
                    // messages.
                    var _fodStatusrspmsg = ObjComm.objhelper.GetQImessageResponse(_NegPhase.qIMsgs, _FODSatuspkt, MsgDecodedEnum.ID_DATA_PKT_FOD_STATUS_X);
                    if (_fodStatusrspmsg != null)
                    {
                        // The timing is mapped before the response type is checked, so both the
                        // PASS and the ERROR subresults carry the packet index and times.
                        ModuleHelper.Map_TestResult_Index_Timing(TestResult1, _fodStatusrspmsg.GlobalPktIndex, _fodStatusrspmsg.dStartTime, _fodStatusrspmsg.dStopTime);
                        // A NAK is the expected rejection of the object status; any other response
                        // is reported as ERROR, not FAIL.
                        if (_fodStatusrspmsg.msgType == MsgType.MEAS_PACKET_NAK)
                        {
                            TestResult1.UpdateTestDesc("Received response is NAK");
                            TestResult1.UpdateTestResult(TestResult.PASS);
                            qitest.AddTest(TestResult1);

                        }

                        else
                        {
                            TestResult1.UpdateTestDesc("Received response is " + _fodStatusrspmsg.msgType.ToString());
                            TestResult1.UpdateTestResult(TestResult.ERROR);
                            qitest.AddTest(TestResult1);
                        }
                        // Timer is set only when both the SRQ/en packet and a following signal
                        // strength packet exist.
                        var Timer = 0.0;
                        // The SRQ/en packet is searched for in the whole negotiation phase, not
                        // only after the FOD status response.
                        QIMsg _SrqPkt = ObjComm.objhelper.GetExpectedQIMessage(_NegPhase.qIMsgs, MsgType.ID_PROP_TX, MsgDecodedEnum.SYN_PACKET_OBJECT_MESSAGE, 0);
                        if (_SrqPkt != null)
                        {
                            testResultTimer1.UpdateTestResult(TestResult.PASS);
                            testResultTimer1.UpdateTestDesc("SRQ/en data packet is observed at " + ModuleHelper.FormatTime(_SrqPkt.dStartTime,Units.SECONDS));
                            ModuleHelper.Map_TestResult_Index_Timing(testResultTimer1, _SrqPkt.GlobalPktIndex, _SrqPkt.dStartTime, _SrqPkt.dStopTime);
                            qitest.AddTest(testResultTimer1);

                            // The power transfer phase is searched from the negotiation phase's
                            // index onward, so an earlier power transfer phase is not matched.
                            var _signalremoval = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, _NegPhase.index, 0, MsgType.ID_PROP_RX);
                            // A power transfer phase without a signal strength packet counts as no detach.
                            QIMsg _FODDetach = ObjComm.objhelper.GetExpectedPacketfromPhase(_signalremoval, MsgType.MEAS_PACKET_SIGNAL_STRENGTH, 1);
                            if (_FODDetach != null)
                            {
                                // Time from the SRQ/en request to the first signal strength packet
                                // of the next power transfer phase, for example 0.012 s, which
                                // passes against the 30 ms limit.
                                Timer = _FODDetach.dStartTime - _SrqPkt.dStartTime;
                                // The comparison is strict, so a gap of exactly 0.030 s fails.
                                if (Timer < 30e-03)
                                    testResultTimer2.UpdateTestResult(TestResult.PASS);
                                else
                                    testResultTimer2.UpdateTestResult(TestResult.FAIL);
                                testResultTimer2.UpdateTestDesc("Tester removed power signal at " + ModuleHelper.FormatTime(Timer, Units.SECONDS));
                                // Unlike the other timing maps, this one passes the end time
                                // before the start time.
                                ModuleHelper.Map_TestResult_Index_Timing(testResultTimer2, _SrqPkt.GlobalPktIndex, _FODDetach.dStartTime, _SrqPkt.dStartTime);
                                // The T_removal measurement stores the detach start time and the
                                // measured gap as strings, in seconds.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_removal", _FODDetach.dStartTime.ToString(), Timer.ToString(), Measurement_Unit.Seconds, "None"));
                                qitest.AddTest(testResultTimer2);
                            }
                            else
                            {
                                testResultTimer2.UpdateTestResult(TestResult.FAIL);
                                testResultTimer2.UpdateTestDesc("BSUT failed to detach , Verfiy the setup and rerun");
                                qitest.AddTest(testResultTimer2);
                            }

                        }
                        else
                        {
                            // Without SRQ/en there is no reference time, so the power removal
                            // subresult (4) is never added in this case.
                            testResultTimer1.UpdateTestDesc("Tester failed to send SRQ/en data packet , Verify the setup and rerun");
                            testResultTimer1.UpdateTestResult(TestResult.ERROR);
                            qitest.AddTest(testResultTimer1);
                        }

                    }
                    else
                    {
                        // A missing response stops the SRQ/en and timing checks; only the
                        // guaranteed power check still follows.
                        TestResult1.UpdateTestResult(TestResult.ERROR);
                        TestResult1.UpdateTestDesc("No response is observed for FOD status packet, Verify the setup and rerun.");
                        qitest.AddTest(TestResult1);
                    }

                }
                else
                {
                    TestResult1.UpdateTestResult(TestResult.ERROR);
                    TestResult1.UpdateTestDesc("Tester failed to send FOD status packet, Verify the setup and rerun.");
                    qitest.AddTest(TestResult1);
                }

                ObjComm.objhelper.ValidateGuarenteedPowerNegotiatedtoPotentialPower(guaranteedpower_neg, _NegPhase);
                qitest.AddTest(guaranteedpower_neg);
            }
            else
            {
                TestResultNeg.UpdateTestDesc("BSUT failed to complete Negotiaton phase, Verify the setup and rerun.");
                TestResultNeg.UpdateTestResult(TestResult.ERROR);
                qitest.AddTest(TestResultNeg);
            }

            return brtnResult;
		}

		/// <summary>
		/// Builds a new list on each call; the result is handed to waitforvalidMsgs, which uses it
		/// to track which packets have arrived and which operator hints to show.
		/// </summary>
		public StatusMessage AddStatusMsgs()
		{
			List<StatusMessageElement> objMsgLst = new List<StatusMessageElement>();
			// The FOD status packet and then SRQ/en are expected in this order, and StatusMessage
			// is given the count of 2.
			StatusMessageElement objStatusMsg;

			// The operator text asks for a coil adjustment while the FOD status packet has not yet
			// been seen.
			objStatusMsg = new StatusMessageElement(MsgType.ID_DATA_PACKET_FOD_STATUS_1, false, 1);
			objStatusMsg.strReceivedExpData = "Tester sent FOD status data packet.";
			objStatusMsg.strNotreceivedExpData = "Tester yet to send FOD status data packet, please adjust the coil!";
			objMsgLst.Add(objStatusMsg);
			// Here SRQ/en is matched by message type ID_PROP_TX alone, while ValidateSubtest6 also
			// requires the decoded kind SYN_PACKET_OBJECT_MESSAGE.
			objStatusMsg = new StatusMessageElement(MsgType.ID_PROP_TX, false, 2);
			objStatusMsg.strReceivedExpData = "Tester sent SRQ/en data packet.";
			objStatusMsg.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
			objMsgLst.Add(objStatusMsg);
			// The count of 2 matches the two elements added above.
			return new StatusMessage(objMsgLst, 2);
		}

	}
	
}
