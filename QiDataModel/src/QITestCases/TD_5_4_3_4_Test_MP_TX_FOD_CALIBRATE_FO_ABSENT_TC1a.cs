/*
 * Runs and judges a calibration-phase test for EPP base stations using the ExtPT coil with a 1.5
 * mm spacer. ExecuteTestcase configures the tester, checks that the unit enters the expected
 * phases and sets received power offsets chosen by the potential power. It then captures up to
 * five minutes of messages into one QIvalidationhelper. ValidateTest passes that helper to
 * Run_5_4_3_4, which finds the calibration phase and measures the time from an RP packet to the
 * response of the next RP packet with mode 2. It also verifies guaranteed power in the preceding
 * negotiation phase. Results are stored as three numbered subtests plus one timing measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_4_Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QiDataModel.QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj=null;
        List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Uses the shared tester communication object and starts with an empty capture list.
        /// </summary>
        public TD_5_4_3_4_Test_MP_TX_FOD_CALIBRATE_FO_ABSENT_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Here the service starts and stops only inside the selected branch, so an unselected
            // EPP test touches nothing and leaves the list empty.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.Start_Service(testCase.TestId, null);
                    // Static QIHelper flag; this code sets it and never clears it.
                    QIHelper.isFODWithNoLoadRamp = true;
					ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(CoilType.ExtPT, selectaccessorytype: true);
                    ObjComm.objTester.ConfigureRefQ_Factor(false,10);
					// The values 32 and 2 are passed to StartTestCase unchanged, together with the
					// ExtPT coil selected just above.
					ObjComm.StartTestCase(32, 2, CoilType.ExtPT, true, false, false);
					m_ObjComm.ShowMessage_Place_and_remove("Place TPR#MP3 Coil along with 1.5mm spacer on the base Station and click Ok.", ModuleHelper.AppName);
                    // Phase entry is checked with the base station first and, after a short wait,
                    // power phase entry with the ExtPT coil, all before any offsets are
                    // configured.
                    ObjComm.Pol_UserInteractions(TestAction.CheckEntryintoPhase, CoilType.BaseStation, false);
					ObjComm.WaitFor(500);
					ObjComm.Pol_UserInteractions(TestAction.CheckEntryintoPowerPhase, CoilType.ExtPT, true);
					// Potential power is read only after the power phase entry check. A value
					// above 10 selects the 705 list and anything up to and including 10 selects
					// 470; e.g. 15 gives 705 and exactly 10 gives 470. Each list holds three
					// entries, paired with three zeros.
					if (ModuleHelper.PotentialPowerValue > 10)
						ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
					else
						ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });
					ObjComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
					// Waits up to the five-minute delay, showing both status texts from
					// AddStatusMsgs meanwhile; the log is tagged ExtPT in the helper.
					ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
					qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.ExtPT));
					// Runs only for a selected test, matching the Start_Service inside the same
					// branch.
					ObjComm.Stop_Service(testCase.TestId, null);
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return retval;
        }
        /// <summary>
        /// Function_Responsible for Overall Testresult
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool retval = false;
            try
            {
                // Only helper index 0 is validated; ExecuteTestcase adds at most one.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult qITestResult = testCase.TestResultObject;
                    if (qITestResult.TestResult == TestResult.NA) // Check IF Not Applicable
                        qITestResult.TestResult = TestResult.NOT_TESTED;
                    else
                        Run_5_4_3_4(qITestResult, qIvalidationhelpers[0]);
                }
                else
                {
					// With no capture, a PASS (the non-EPP case) is kept and anything else becomes
					// ERROR.
					if (testCase.TestResultObject.TestResult != TestResult.PASS)
					{
						testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
						testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
					}
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged under CommErrors and not rethrown, leaving earlier
                // subtests in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CommErrors, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retval;
        }
        /// <summary>
        /// Check Timing between RPP: 1 and Response of next Packet
        /// </summary>
        /// <param name="qITest"></param>
        /// <returns></returns>
        public bool Run_5_4_3_4(QITestResult qITest, QIvalidationhelper qIvalidationhelpers)
        {
            bool retval = false;
            //DefinedSubtest Items
            QITestResult POWER_TRANSFER_PHASE_ENTRY = new QITestResult("TD_5_4_3_4 : Verify Power Transfer phase", 1);
            QITestResult ECHO_TIMING = new QITestResult("TD_5_4_3_4 : Verify timing between RP/1 packet and response of next RP/2 packet", 2);
            QITestResult GUARANTEED_POWER = new QITestResult("TD_5_4_3_4 : Verify Guaranteed Power is negotiated to potential power", 3);
            QIPhaseControl qPhase = new QIPhaseControl();
            // Finds the power transfer phase with the bounds 0 and 0 and the
            // configuration/power-control-holdoff packet type.
            QIPhaseControl qCalibratePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, (MsgType)MsgType.ConfigurationpowerControlHoldoffpacket);
            // When the power transfer phase is found, the calibration phase is the one before it;
            // otherwise the calibration phase is searched for directly. Either lookup may yield
            // null, which reports subtest 1 as ERROR.
            if (qCalibratePhase != null)
                qPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers.QIPhaseControl, Phase_Type.Calibration, qCalibratePhase.index);
            else
                    qPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers.QIPhaseControl, Phase_Type.Calibration, 0, 0, (MsgType)MsgType.ConfigurationpowerControlHoldoffpacket);
                    // Subtest 1 is marked PASS as soon as a calibration phase is held in qPhase,
                    // by either lookup.
                    if (qPhase != null)
            {
                POWER_TRANSFER_PHASE_ENTRY.UpdateTestResult(TestResult.PASS);
                qITest.AddTest(POWER_TRANSFER_PHASE_ENTRY);
                List<QIMsg> qIMsgRPPP = new List<QIMsg>();
                List<QIMsg> qIMsgRPPPRESP = new List<QIMsg>();
                // Collects each RP packet that is immediately followed by an ACK; stopping at
                // Count - 1 keeps i + 1 in range, and a phase with fewer than two messages yields
                // empty lists.
                for (int i = 0; i < qPhase.qIMsgs.Count - 1; i++)
                {
                    if (qPhase.qIMsgs[i].msgType == MsgType.RPPP && qPhase.qIMsgs[i+1].msgType == MsgType.ACK   )
                    {
                        qIMsgRPPP.Add(qPhase.qIMsgs[i]);
                        qIMsgRPPPRESP.Add(qPhase.qIMsgs[i + 1]);
                    }
                }

                QIMsg rppp = null;
                QIMsg rpppresp = null;
                double dAvgTime = 0;
                // Scans the collected RP packets for RPMode 2 and pairs each match with the
                // collected entry just before it. Later matches overwrite earlier ones, so the
                // last mode-2 packet wins, and a match at position 0 has no predecessor and is
                // skipped. E.g. collected modes [1, 2] give rppp = entry 0 and rpppresp = entry 1.
                for (int i = 0; i < qIMsgRPPP.Count; i++)
                {
                    QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(qIMsgRPPP[i].iMsgElements, MsgDecodedEnum.RPMode);
                    if (element != null && element.DecodedVal == 2)
                    {
                        if (i - 1 >= 0)
                        {
                            rppp = qIMsgRPPP[i-1]; //Previous RPP:1
                            rpppresp = qIMsgRPPP[i];  //RPP:2
                        }                            
                    }
                }
                if (rpppresp != null && rppp != null)
                {
                    // The response to the mode-2 packet is searched for across the whole
                    // calibration phase by decoded Status.
                    QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(qPhase.qIMsgs, rpppresp, MsgDecodedEnum.Status);
                    if (qIMsg != null)
                    {
                        // Elapsed time runs from the end of the earlier RP packet to the start of
                        // the response; e.g. a stop at 3.2 and a start at 5.0 give 1.8, which is
                        // below 10 and passes.
                        dAvgTime = qIMsg.dStartTime - rppp.dStopTime;
                        // Adds the value under T_limit, with the response start time, in seconds,
                        // to the shared measurement list.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_limit", qIMsg.dStartTime.ToString(), dAvgTime.ToString(),Measurement_Unit.Seconds));
                        ModuleHelper.Map_TestResult_Index_Timing(ECHO_TIMING, qIMsg.GlobalPktIndex, qIMsg.dStartTime, rppp.dStopTime);
                        if (dAvgTime < 10)
                        {
                            ECHO_TIMING.UpdateTestDesc("Response time from RPP with mode 1 to responnse of RPP with mode 2 is " + ModuleHelper.FormatTime(dAvgTime,Units.Milli_Seconds) + "Secs");
                            ECHO_TIMING.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(ECHO_TIMING);
                        }
                        else
                        {
                            ECHO_TIMING.UpdateTestDesc("Response time from RPP with mode 1 to responnse of RPP with mode 2 is " + ModuleHelper.FormatTime(dAvgTime, Units.Milli_Seconds) + "Secs");
                            ECHO_TIMING.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(ECHO_TIMING);
                        }
                    }
                    else
                    {
                        ECHO_TIMING.UpdateTestDesc("No response observed for RP packet with mode 2");
                        ECHO_TIMING.UpdateTestResult(TestResult.ERROR);
                        qITest.AddTest(ECHO_TIMING);
                    }
                }
                else
                {
					// When no mode-2 RP packet has an earlier ACKed RP packet in the phase, the
					// result is ERROR, not FAIL.
					ECHO_TIMING.UpdateTestResult(TestResult.ERROR);
					ECHO_TIMING.UpdateTestDesc("Tester failed to send calibration phase loads, verify the setup and rerun.");
					qITest.AddTest(ECHO_TIMING);
                }
				//GUARANTEED_POWER
				//Added to verify Guaranteed Power to be negotiated to Potential Power
				QIPhaseControl qPT_Calibration_To_PT_Invalid_RPMode_2_phase_before_power_Transfer_CalibrationPhase_Check1_10 = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers.QIPhaseControl, Phase_Type.Negotiation_Phase, qPhase.index);
				if (qPT_Calibration_To_PT_Invalid_RPMode_2_phase_before_power_Transfer_CalibrationPhase_Check1_10 != null)
				{
					// ValidateGuarenteedPowerNegotiatedtoPotentialPower receives subtest 3 and the
					// negotiation phase found above.
					ObjComm.objhelper.ValidateGuarenteedPowerNegotiatedtoPotentialPower(GUARANTEED_POWER, qPT_Calibration_To_PT_Invalid_RPMode_2_phase_before_power_Transfer_CalibrationPhase_Check1_10);
					qITest.AddTest(GUARANTEED_POWER);
				}
				else
				{
					GUARANTEED_POWER.UpdateTestResult(TestResult.ERROR);
					GUARANTEED_POWER.UpdateTestDesc("BSUT failed to enter into Negotiataion phase, verify the setup and rerun.");
					qITest.AddTest(GUARANTEED_POWER);
				}
			}
            else
            {
                // Without a calibration phase, neither the timing subtest nor the guaranteed-power
                // subtest is added.
                POWER_TRANSFER_PHASE_ENTRY.UpdateTestDesc("BSUT couldnot enter into power transfer phase,Verify the setup and re-run again.");
                POWER_TRANSFER_PHASE_ENTRY.UpdateTestResult(TestResult.ERROR);
                qITest.AddTest(POWER_TRANSFER_PHASE_ENTRY);
            }
            // Returns false on every path; the outcome lives in qITest.
            return retval;
        }
        /// <summary>
        /// To Add which Msg type to capture and Status Message element when a particular msg comes display it as status msg
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> qIStatusMessageElements = new List<StatusMessageElement>();
            // Two watched elements: ControlError for communication, and RP packets, with texts
            // about whether the tester has sent one; the count 2 passed to StatusMessage matches
            // the elements added.
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Status);
            statusMessageElement.strReceivedExpData = "Tester established Communication with BSUT."; 
            statusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            qIStatusMessageElements.Add(statusMessageElement);
            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.RPPP, false, 2, MsgDecodedEnum.Status);
            statusMessageElement2.strReceivedExpData = "Tester sent RP packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send RP packet, please adjust the coil";
            qIStatusMessageElements.Add(statusMessageElement2);

            return new StatusMessage(qIStatusMessageElements, 2);
        }
    }
}
