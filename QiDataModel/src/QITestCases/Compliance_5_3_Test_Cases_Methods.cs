/*
 * Runs and grades two compliance test cases on the ping, identification and configuration exchange
 * with a BSUT, checking message timing, an 11 bit preamble, the identification and configuration
 * packets, the transmitter's operating frequency and the rectified voltage. ExecuteTestcase starts
 * the service, drives coil removal and placement, waits for the expected packets and stores the
 * captured messages as a QIvalidationhelper. ValidateTest() later grades the first stored capture
 * through the detailed overload, which appends up to five step results to the case's result object
 * and adds frequency and voltage entries to the shared measurement list. The two classes differ in
 * the profile they run for, the coil they use, the packet they wait for and where manual mode is
 * graded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
namespace QiDataModel.QITestCases
{
	/// <summary>
	/// Test case for an eObject coil, whose automatic run waits for the Identification packet and
	/// which, in manual mode, is graded straight away inside ExecuteTestcase.
	/// </summary>
	public class TD_5_3_2_3_Test_5 : iTestCase
	{
		/// <summary>
		/// Comm configuration used by every step; the constructor fills it and the ObjComm property
		/// can replace it, and both names refer to this same field.
		/// </summary>
		QI_TesterCommCfg m_ObjComm = null;
		TestCaseDetails testObj = null;
		/// <summary>
		/// Captured message sets; ExecuteTestcase adds one per run and the ValidateTest overloads
		/// read only index 0.
		/// </summary>
		List<QIvalidationhelper> _qivalidation = null;
		public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
		public QI_TesterCommCfg ObjComm { get {return m_ObjComm;} set { m_ObjComm = value;} }
		public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

		public TD_5_3_2_3_Test_5()
		{
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();
		}
		/// <summary>
		/// Drives one capture: reset the coil, wait for the expected messages, then store what was
		/// captured. The outcome is written to TestResultObject; the returned flag stays false.
		/// </summary>
		public bool ExecuteTestcase()
		{
			bool bRetStatus = false;
			try
			{
				// The coil type is fixed here and is also passed to the user prompts and the
				// stored capture, so all three refer to the same coil.
				AppFrameWork.CoilType coilType = AppFrameWork.CoilType.eObject;
				// Start_Service is paired with Stop_Service after the catch block, so the service
				// is stopped even when a step throws.
				ObjComm.Start_Service(testObj.TestId);
				// Only shown to the user in manual mode; _sources_msg and m_tR2a are not read
				// after being set.
				String _msg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 10ms of Signal Strength Packet.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
				String _sources_msg = "Update Measured Rectified Voltage values ";
				double _measuredFrequencyValue = 0.0;
				double _rectifiedVoltageValue = 0.0;
				double m_tR2a = 0.0;

				if (testCase.TestResultObject.m_IsSelected)
				{
					// Remove, wait 500, then place the coil, so capture starts from a fresh
					// placement; the rest of the run depends on the place step reporting success.
					ObjComm.StartTestCase(8, 1, coilType, false, true);
					ObjComm.Pol_UserInteractions(TeldeVio.TestAction.UserRemove_Coil, coilType);
					ObjComm.WaitFor(500);
					var _success = ObjComm.Pol_UserInteractions(TeldeVio.TestAction.UserPlace_Coil, coilType);

					if (_success)
					{
						if (ModuleHelper.IsManualMode)
						{
							AppFrameWork.FWAppObj.FWHost.ShowMessage(_msg, testObj.TestCaseEnum.ToString(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
						}
						else
						{
							// Automatic mode blocks until the messages described by AddStatusMsgs
							// arrive or the two minute delay runs out.
							ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
							// Looks for a frequency message from index 0 of the live stream list;
							// if none is found the user is asked to remove the coil and the wait
							// is repeated once, and the found time in m_tR2a is discarded.
							if (m_ObjComm.objhelper.GetFrequencymsg(m_ObjComm.m_StrmSrv.FWAserMsgList, 0, out m_tR2a) == null)
							{
								AppFrameWork.FWAppObj.FWHost.ShowMessage("Please remove the coil and wait for 5 sec and click OK.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
								ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
							}
						}

						// The skip flag is checked after the wait, so a skip chosen while waiting
						// still marks the case SKIPPED before the capture is stored.
						if (ModuleHelper.IsSkip_testCase)
						{
							testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.SKIPPED);
							testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
						}

						// The capture is stored even when skipped; ValidateTest() then turns
						// SKIPPED into NOT_TESTED instead of grading it.
						qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));

						// Manual mode is graded here with the two local values as the entered
						// frequency and voltage, because ValidateTest() does nothing in manual
						// mode.
						if (ModuleHelper.IsManualMode)
						{
							ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0], _measuredFrequencyValue, _rectifiedVoltageValue);
							testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
						}
					}
				}
				else
				{
					// An unselected case is recorded as PASS with a not applicable note rather
					// than being run.
					testObj.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.PASS);
					testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
				}
			}
			catch (Exception ex)
			{
				AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.DebugOff, testCase.TestId + " -> ExecuteTestcase()" + ex);
			}
			ObjComm.Stop_Service(testObj.TestId);
			return bRetStatus;
		}
		/// <summary>
		/// Entry point for grading in automatic mode only. With a capture it grades index 0 unless
		/// the case was skipped; with none it marks the case INCOMPLETE. The returned flag stays
		/// false.
		/// </summary>
		public bool ValidateTest()
		{
			var _status = false;
			if (!ModuleHelper.IsManualMode)
			{
				QITestResult _inittestset = testCase.TestResultObject;
				if (qIvalidationhelpers.Count > 0)
				{
					// A skipped case is set to NOT_TESTED by direct assignment, with no
					// description update.
					if (testCase.TestResultObject.TestResult == AppFrameWork.TestResult.SKIPPED)
						testCase.TestResultObject.TestResult = AppFrameWork.TestResult.NOT_TESTED;
					else
					{
						ValidateTest(_inittestset, qIvalidationhelpers[0]);
					}
				}
				else
				{
					testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
				}
			}
			return _status;
		}
		/// <summary>
		/// Grades one capture into qITest. It finds the first Identification phase, steps back to
		/// the AnalogPing phase before it and takes that phase's signal strength packet as the time
		/// reference. Timing, preamble and identification checks are then made before frequency and
		/// voltage. dOpepFeq and dRectVolt are the values used in manual mode; -1 marks a frequency
		/// as missing. Steps are added in order, so an early return leaves the earlier steps
		/// recorded. The returned flag stays false.
		/// </summary>
		public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper, double dOpepFeq = -1, double dRectVolt = -1)
		{
			bool _status = false;
			try
			{
				QITestResult _stepResult1 = new QITestResult("5.3.2.3 : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
				QITestResult _stepResult2 = new QITestResult("5.3.2.3 : 11 bit Preamble checking", 2);
				QITestResult _stepResult3 = new QITestResult("5.3.2.3 : Verify Identification and Configuration packet", 3);
				QITestResult _stepResult4 = new QITestResult("5.3.2.3 : Measure F(op) of AC signal ", 4);
				QITestResult _stepResult5 = new QITestResult("5.3.2.3 : Measure V(r) of DC signal ", 5);
				TeldeVio.QIMsg _pingpkt = null;
				// The search starts at phase index 0; if no Identification phase is found, only
				// step 1 is recorded, as INCOMPLETE.
				TeldeVio.QIPhaseControl _phase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Identification_D5B_IsPresent, 0, 2, TeldeVio.MsgType.Unknown);
				if (_phase != null)
				{
					// Searching back from the Identification phase's index picks the ping phase
					// that led to it, not an earlier one.
					_phase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.AnalogPing_D4_Ping, _phase.index);
					if (_phase != null)
					{
						TeldeVio.AssersionMsg _freqMsg = null;
						_pingpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase, TeldeVio.MsgType.QI_ca_Signal_Strength, 1);
						// Checks the ping phase against 40 with a 0.25 tolerance and the preamble
						// against 11 bits, each writing into its own step result.
						m_ObjComm.objhelper.ValidatepingPhase(_stepResult1, _phase, 40, 0.25);
						m_ObjComm.objhelper.ValidatePreamble(_stepResult2, _phase, 11);
						qITest.AddTest(_stepResult1);
						qITest.AddTest(_stepResult2);

						// Verify Identification and Configuration packets received from Tester.
						_phase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Identification_D5B_IsPresent, _phase.index, 0, TeldeVio.MsgType.Unknown);
						TeldeVio.QIMsg _idpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase, TeldeVio.MsgType.Identification, 1);
						// Timing between the signal strength packet and the Identification packet
						// is checked against 0.014 with a 0.00025 tolerance; the phase check then
						// writes to the same step 3 result.
						m_ObjComm.objhelper.validateTimingbetweenMsgs(_stepResult3, _pingpkt, _idpkt, 0.014, false, 0.00025, false);
						m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(_stepResult3, _phase, new List<TeldeVio.MsgType>() { TeldeVio.MsgType.Identification, TeldeVio.MsgType.Configuration }, 14, true, 0.25);
						qITest.AddTest(_stepResult3);

						// Measure Operating Frequency of Tx Signal
						double _operatingFrequency = -1;
						double _frequencyTime = -1;
						// The frequency message is searched from the signal strength packet's message
						// index onward, in both modes: its times place both steps. The out time it
						// returns is the start of the voltage averaging window below.
						_freqMsg = m_ObjComm.objhelper.GetFrequencymsg(qIvalidationhelper.FWassersionMsgs, _pingpkt.iMsgInd, out _frequencyTime);
						// With no frequency message, step 4 is recorded as INCOMPLETE and grading
						// stops, so step 5 is never added.
						if (_freqMsg == null)
						{
							_stepResult4.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
							_stepResult4.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.", -1);
							qITest.AddTest(_stepResult4);
							return false;
						}
						if (ModuleHelper.IsManualMode)
							_operatingFrequency = dOpepFeq;
						else
							_operatingFrequency = _freqMsg.F_operatingFreq_KHz;
						// In manual mode an unset dOpepFeq keeps its -1 default and stops grading
						// here.
						if (_operatingFrequency == -1)
						{
							_stepResult4.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
							_stepResult4.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.", -1);
							qITest.AddTest(_stepResult4);
							return false;
						}

						// Both limits are exclusive and come from the lookup entry for the current
						// transmitter type, so a value equal to either limit fails.
						if (_operatingFrequency > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && _operatingFrequency < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
							_stepResult4.UpdateTestResult(AppFrameWork.TestResult.PASS);
						else
							_stepResult4.UpdateTestResult(AppFrameWork.TestResult.FAIL);
						// The "###.##" format rounds to two decimals without padding, so 127.456
						// shows as 127.46 and 0.5 as .5.
						_stepResult4.UpdateTestDesc("Transmitter Operating Frequency is : " + _operatingFrequency.ToString("###.##") + "KHz, Limit [" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~ " + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(_freqMsg.dStartTime, AppFrameWork.Units.Auto), -1);
						// The measurement is keyed by the frequency message's start time, which
						// also places this step on the timeline.
						m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", _freqMsg.dStartTime.ToString(), _operatingFrequency.ToString(), TeldeVio.Measurement_Unit.Frequency, "K"));
						ModuleHelper.Map_TestResult_Index_Timing(_stepResult4, _freqMsg.GlobalPktIndex, _freqMsg.dStartTime, _freqMsg.dStopTime);
						qITest.AddTest(_stepResult4);

						// Measure Rectified voltage
						double _rectifiedVoltage = -1;
						if (ModuleHelper.IsManualMode)
							_rectifiedVoltage = dRectVolt;
						else
							_rectifiedVoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _frequencyTime, 0.002);

						// The 3 to 9 range is inclusive: 3.0 and 9.0 pass, 9.05 fails, and a
						// manual -1 default fails.
						if (_rectifiedVoltage < 3 || _rectifiedVoltage > 9)
						{
							_stepResult5.UpdateTestResult(AppFrameWork.TestResult.FAIL);
							_stepResult5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(_rectifiedVoltage, AppFrameWork.Units.Auto) + "Measured at " + ModuleHelper.FormatTime(_freqMsg.dStartTime, AppFrameWork.Units.Auto), -1);
						}
						else
						{
							_stepResult5.UpdateTestResult(AppFrameWork.TestResult.PASS);
							_stepResult5.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(_rectifiedVoltage, AppFrameWork.Units.Auto) + "Measured at " + ModuleHelper.FormatTime(_freqMsg.dStartTime, AppFrameWork.Units.Auto), -1);
						}
						m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", _freqMsg.dStartTime.ToString(), _rectifiedVoltage.ToString(), TeldeVio.Measurement_Unit.Voltage, "None"));
						// The voltage step takes the frequency message's index and times, so both
						// measurements point to the same place in the capture.
						ModuleHelper.Map_TestResult_Index_Timing(_stepResult5, _freqMsg.GlobalPktIndex, _freqMsg.dStartTime, _freqMsg.dStopTime);
						qITest.AddTest(_stepResult5);
					}
					else
					{
						// A missing ping phase is reported on step 3, after the Identification
						// phase had been found.
						_stepResult3.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
						_stepResult3.UpdateTestDesc("BSUT not entered into Ping phase, verify setup and re-run", -1);
						qITest.AddTest(_stepResult3);
					}
				}
				else
				{
					_stepResult1.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
					_stepResult1.UpdateTestDesc("BSUT not entered into Identification and Configuration phase, verify setup and re-run", -1);
					qITest.AddTest(_stepResult1);
				}
			}
			catch (Exception ex)
			{
				// Any exception is only logged, so steps added before it stay in qITest and no
				// further steps are recorded.
				AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.DebugOff, testCase.TestId + "  -> ValidateTest() " + ex);
			}
			return _status;
		}
		/// <summary>
		/// Builds the wait condition for ExecuteTestcase: one element for the Identification
		/// header, with the text shown when it has or has not yet been received.
		/// </summary>
		public StatusMessage AddStatusMsgs()
		{
			List<StatusMessageElement> _elements = new List<StatusMessageElement>();
			StatusMessageElement _idElement = new StatusMessageElement(TeldeVio.MsgType.Identification, false, 1, TeldeVio.MsgDecodedEnum.Header, null);
			_idElement.strReceivedExpData = "Tester entered Identification and Configuration phase.";
			_idElement.strNotreceivedExpData = "Tester yet to enter Identification and Configuration phase, please adjust the coil !";
			_elements.Add(_idElement);
			return new StatusMessage(_elements, 3);
		}
	}
	/// <summary>
	/// Variant run only for Base_Extended profiles, with a load coil chosen from the potential
	/// power value. Its run waits for a Start Digital Ping control packet and always waits for
	/// messages, with no manual-mode branch.
	/// </summary>
	public class TD_5_3_2_3_Test_5a : iTestCase
	{
		QI_TesterCommCfg m_ObjComm = null;
		TestCaseDetails testObj = null;
		List<QIvalidationhelper> _qivalidation = null;
		public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
		public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
		public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

		public TD_5_3_2_3_Test_5a()
		{
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();
		}
		/// <summary>
		/// Captures a run for Base_Extended profiles and marks any other profile PASS as not
		/// applicable. The returned flag stays false.
		/// </summary>
		public bool ExecuteTestcase()
		{
			bool bRetStatus = false;
			try
			{
                if (TeldeVio.QIHelper._dutProfile == AppFrameWork.DutProfile.Base_Extended)
                {
                    AppFrameWork.CoilType coilType = AppFrameWork.CoilType.eObject;
                    // Start_Service and Stop_Service both sit inside this branch, so an exception
                    // thrown between them skips Stop_Service.
                    ObjComm.Start_Service(testObj.TestId);
                    String _msg = "Monitor Picoscope application for Rectified Voltage and Operating Frequency excatly after 10ms of Signal Strength Packet.," + Environment.NewLine + "Update Measured values." + Environment.NewLine;
                    String _sources_msg = "Update Measured Rectified Voltage values ";
                    double _measuredFrequencyValue = 0.0;
                    double _rectifiedVoltageValue = 0.0;
                    double m_tR2a = 0.0;

                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        // A potential power of 8.0 or more picks the R1_2 coil, for example 8.0;
                        // anything lower, for example 7.5, picks the R4 coil.
                        if (ModuleHelper.PotentialPowerValue >= 8.0)
                            coilType = AppFrameWork.CoilType.eLoadC_T16_R1_2_Ext;
                        else
                            coilType = AppFrameWork.CoilType.eLoadC_T16_R4_Ext;

                        if (testCase.TestResultObject.m_IsSelected)
                        {
                            ObjComm.StartTestCase(8, 1, coilType, true, true);
                            ObjComm.Pol_UserInteractions(TeldeVio.TestAction.UserRemove_Coil, coilType);
                            ObjComm.WaitFor(500);
                            // The place result is not read here, so the wait below always runs.
                            ObjComm.Pol_UserInteractions(TeldeVio.TestAction.UserPlace_Coil, coilType);

                            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.SKIPPED);
                                testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                            }
                            // The capture is stored even when the case is marked skipped, as in
                            // the other test case.
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                        }
                    }

                    ObjComm.Stop_Service(testObj.TestId);
                }
                else
                {
                    testObj.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
                }
			}
			catch (Exception ex)
			{
				AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.DebugOff, testCase.TestId + " -> ExecuteTestcase()" + ex);
			}
			return bRetStatus;
		}
		/// <summary>
		/// Grades the first capture in automatic mode. With no capture it marks INCOMPLETE only
		/// when the result is not PASS, so the not applicable PASS set for other profiles is kept.
		/// </summary>
		public bool ValidateTest()
		{
			var _status = false;
			if (!ModuleHelper.IsManualMode)
			{
				QITestResult _inittestset = testCase.TestResultObject;
				if (qIvalidationhelpers.Count > 0)
				{
					if (testCase.TestResultObject.TestResult == AppFrameWork.TestResult.SKIPPED)
						testCase.TestResultObject.TestResult = AppFrameWork.TestResult.NOT_TESTED;
					else
					{
						ValidateTest(_inittestset, qIvalidationhelpers[0]);
					}
				}
				else if (testCase.TestResultObject.TestResult != AppFrameWork.TestResult.PASS)
				{
					testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
				}
			}
			return _status;
		}
		/// <summary>
		/// Same grading order as the overload above. Here the frequency message is looked up only
		/// in automatic mode, and its out time is then used as the start of the voltage averaging
		/// window.
		/// </summary>
		public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper, double dOpepFeq = -1, double dRectVolt = -1)
		{
			bool _status = false;
			try
			{
				QITestResult _stepResult1 = new QITestResult("5.3.2.3 : Initiate Tester message at 40mS after BSUT initiate Digital Ping ", 1);
				QITestResult _stepResult2 = new QITestResult("5.3.2.3 : 11 bit Preamble checking", 2);
				QITestResult _stepResult3 = new QITestResult("5.3.2.3 : Verify Identification and Configuration packet", 3);
				QITestResult _stepResult4 = new QITestResult("5.3.2.3 : Measure F(op) of AC signal ", 4);
				QITestResult _stepResult5 = new QITestResult("5.3.2.3 : Measure V(r) of DC signal ", 5);
				TeldeVio.QIMsg _pingpkt = null;
				TeldeVio.QIPhaseControl _phase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Identification_D5B_IsPresent, 0, 2, TeldeVio.MsgType.Unknown);
				if (_phase != null)
				{
					_phase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.AnalogPing_D4_Ping, _phase.index);
					if (_phase != null)
					{
						TeldeVio.AssersionMsg _freqMsg = null;
						_pingpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase, TeldeVio.MsgType.QI_ca_Signal_Strength, 1);
						m_ObjComm.objhelper.ValidatepingPhase(_stepResult1, _phase, 40, 0.25);
						m_ObjComm.objhelper.ValidatePreamble(_stepResult2, _phase, 11);
						qITest.AddTest(_stepResult1);
						qITest.AddTest(_stepResult2);

						// Verify Identification and Configuration packets received from Tester.
						_phase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Identification_D5B_IsPresent, _phase.index, 0, TeldeVio.MsgType.Unknown);
						TeldeVio.QIMsg _idpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_phase, TeldeVio.MsgType.Identification, 1);
						m_ObjComm.objhelper.validateTimingbetweenMsgs(_stepResult3, _pingpkt, _idpkt, 0.014, false, 0.00025, false);
						m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(_stepResult3, _phase, new List<TeldeVio.MsgType>() { TeldeVio.MsgType.Identification, TeldeVio.MsgType.Configuration }, 14, true, 0.25);
						qITest.AddTest(_stepResult3);

						// Measure Operating Frequency of Tx Signal
						double _operatingFrequency = -1;
						double _frequencyTime = -1;
						if (ModuleHelper.IsManualMode)
							_operatingFrequency = dOpepFeq;
						else
						{
							// The search starts at the signal strength packet's message index, so
							// only a frequency message captured after that packet can be used.
							_freqMsg = m_ObjComm.objhelper.GetFrequencymsg(qIvalidationhelper.FWassersionMsgs, _pingpkt.iMsgInd, out _frequencyTime);
							if (_freqMsg == null)
							{
								_stepResult4.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
								_stepResult4.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.", -1);
								qITest.AddTest(_stepResult4);
								return false;
							}
							_operatingFrequency = _freqMsg.F_operatingFreq_KHz;
						}
						if (_operatingFrequency == -1)
						{
							_stepResult4.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
							_stepResult4.UpdateTestDesc("Tester Failed to measure Frequency, verify signal and re-run if required.", -1);
							qITest.AddTest(_stepResult4);
							return false;
						}

						// Exclusive limits from the transmitter lookup table; a value on a limit
						// fails.
						if (_operatingFrequency > ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue && _operatingFrequency < ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue)
							_stepResult4.UpdateTestResult(AppFrameWork.TestResult.PASS);
						else
							_stepResult4.UpdateTestResult(AppFrameWork.TestResult.FAIL);
						_stepResult4.UpdateTestDesc("Transmitter Operating Frequency is : " + _operatingFrequency.ToString("###.##") + "KHz, Limit [" + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dMinvalue.ToString() + " KHz ~ " + ObjComm.objhelper.TrasnmitterLookupTable[ModuleHelper.transmitterType].dmaxvalue.ToString() + " KHz]. Measured at " + ModuleHelper.FormatTime(_freqMsg.dStartTime, AppFrameWork.Units.Auto), -1);
						m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Operating Frequency", _freqMsg.dStartTime.ToString(), _operatingFrequency.ToString(), TeldeVio.Measurement_Unit.Frequency, "K"));
						ModuleHelper.Map_TestResult_Index_Timing(_stepResult4, _freqMsg.GlobalPktIndex, _freqMsg.dStartTime, _freqMsg.dStopTime);
						qITest.AddTest(_stepResult4);

						// Measure Rectified voltage
						double _rectifiedVoltage = -1;
						if (ModuleHelper.IsManualMode)
							_rectifiedVoltage = dRectVolt;
						else
							_rectifiedVoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, _frequencyTime, 0.002);

						// Inclusive 3 to 9 volt range, so 9.0 passes and 9.05 fails.
						if (_rectifiedVoltage < 3 || _rectifiedVoltage > 9)
						{
							_stepResult5.UpdateTestResult(AppFrameWork.TestResult.FAIL);
							_stepResult5.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(_rectifiedVoltage, AppFrameWork.Units.Auto) + "Measured at " + ModuleHelper.FormatTime(_freqMsg.dStartTime, AppFrameWork.Units.Auto), -1);
						}
						else
						{
							_stepResult5.UpdateTestResult(AppFrameWork.TestResult.PASS);
							_stepResult5.UpdateTestDesc("TPR regulated Rectified voltage Vr to [3V ~ 9V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(_rectifiedVoltage, AppFrameWork.Units.Auto) + "Measured at " + ModuleHelper.FormatTime(_freqMsg.dStartTime, AppFrameWork.Units.Auto), -1);
						}
						m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", _freqMsg.dStartTime.ToString(), _rectifiedVoltage.ToString(), TeldeVio.Measurement_Unit.Voltage, "None"));
						ModuleHelper.Map_TestResult_Index_Timing(_stepResult5, _freqMsg.GlobalPktIndex, _freqMsg.dStartTime, _freqMsg.dStopTime);
						qITest.AddTest(_stepResult5);
					}
					else
					{
						_stepResult3.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
						_stepResult3.UpdateTestDesc("BSUT not entered into Ping phase, verify setup and re-run", -1);
						qITest.AddTest(_stepResult3);
					}
				}
				else
				{
					_stepResult1.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
					_stepResult1.UpdateTestDesc("BSUT not entered into Identification and Configuration phase, verify setup and re-run", -1);
					qITest.AddTest(_stepResult1);
				}
			}
			catch (Exception ex)
			{
				AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.DebugOff, testCase.TestId + " -> ValidateTest() " + ex);
			}
			return _status;
		}
		/// <summary>
		/// Builds the wait condition for this variant: one element for the Start Digital Ping
		/// control packet header, with its received and not received texts, passed to StatusMessage
		/// with 1.
		/// </summary>
		public StatusMessage AddStatusMsgs()
		{
			List<StatusMessageElement> _elements = new List<StatusMessageElement>();
			StatusMessageElement _pingElement = new StatusMessageElement(TeldeVio.MsgType.CtrlPkt_Start_Digital_PingPhase, false, 1, TeldeVio.MsgDecodedEnum.Header, null);
			_pingElement.strReceivedExpData = "Tester enabled Digital ping Phase.";
			_pingElement.strNotreceivedExpData = "Tester yet to be in Digital Ping Phase!";
			_elements.Add(_pingElement);
			return new StatusMessage(_elements, 1);
		}
	}
}
