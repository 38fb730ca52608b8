/*
 * Runs a foreign-object heating test on a Qi power transmitter and grades it by the highest FOD
 * temperature seen. ExecuteTestcase asks for probe and spacer setup, then RunFOD repeats
 * RunFODtestCase. Each run starts a capture, loads the FOD tune coil up to a maximum current,
 * waits for power transfer to end, and records that run's peak temperature in itempvalues under
 * the run counter icount. From each run's duration and detach current, RunFOD either lowers the
 * next run's maximum load after a cool-down prompt or settles PASS/FAIL on the peak across runs.
 * ValidateTest afterwards renames the last run's capture.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Schema;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
	public class TD_10_2_2_Test_25b2 : iTestCase
	{
		private QI_TesterCommCfg m_ObjComm = null;
		private TestCaseDetails testObj = null;
		private List<QIvalidationhelper> _qivalidation = null;
		/// <summary>
		/// Run counter, bumped at the start of every RunFODtestCase call, even when that call
		/// returns early. It suffixes the capture name and keys itempvalues, so keys never repeat
		/// and Dictionary.Add cannot throw.
		/// </summary>
		private int icount = 0;
		private int iFWmsgCount = 0;

		public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

		public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

		public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
		/// <summary>
		/// Peak FOD temperature per run number; RunFOD takes the maximum over all runs and reports
		/// the first run holding that value.
		/// </summary>
		private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
		public TD_10_2_2_Test_25b2()
		{
			iFWmsgCount = 0;
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
			_qivalidation = new List<QIvalidationhelper>();
		}
		public bool ExecuteTestcase()
		{
			bool retval = false;
			iFWmsgCount = 0;
			// RunFODtestCase does a run only when both the temperature stream and this flag are
			// on; the flag is switched off again before returning.
			FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
			DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);

			if (testCase.TestResultObject.m_IsSelected)
			{
				result = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and RFO#1 off center and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.OK)
				{
					ModuleHelper.IsSkip_testCase = false;
					// The first run uses a 1000 mA maximum load and a 60 °C limit.
					RunFOD(1000, testCase.TestResultObject, 60);
					qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.FODTuneCoil));
				}
			}
			FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
			return retval;
		}

		public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
		{
			bool retval = false;
			double detachCurrent, testDuration;
			try
			{
				// Each pass is one run. The loop repeats only when the detach current lies between
				// 0 and 550 and the run lasted over 50, after the user confirms cool-down.
				while (true)
				{
					testDuration = 0;
					detachCurrent = 0;
					if (RunFODtestCase(dmaxcurrent_mA, out testDuration, out detachCurrent, maxtemp) == true)
					{
						if (ModuleHelper.ForceStoptestCase)
						{
							qITestResult.UpdateTestResult(AppFrameWork.TestResult.NOT_RUN);
							qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
							return retval;
						}
						if (ModuleHelper.fodReachedMaxTemp)
						{
							ModuleHelper.fodReachedMaxTemp = false;
							qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
							qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
							return false;
						}
						if (ModuleHelper.DigitalPingMaxRetry)
						{
							ModuleHelper.DigitalPingMaxRetry = false;
							qITestResult.UpdateTestResult(AppFrameWork.TestResult.NOT_EXECUTED);
							qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
							return false;
						}
						// Example: detachCurrent 400 with testDuration 380 prompts cool-down and
						// loops; detachCurrent 400 with testDuration 30 grades at once.
						if (detachCurrent > 0 && detachCurrent < 550)
						{
							DialogResult result = DialogResult.None;
							if (testDuration > 50)
								result = CoolDownFOD(testDuration);
							else
								result = DialogResult.OK;
							if (result == DialogResult.OK)
							{
								if (testDuration <= 50)
								{
									// itempvalues cannot be empty here, because RunFODtestCase
									// returns true only after adding the run's temperature.
									var dmaxtemp = itempvalues.Values.Max();
									if (dmaxtemp <= maxtemp)
									{
										qITestResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
										qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
									}
									else
									{
										qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
										qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
									}
									return retval;
								}
								// The next maximum load is testDuration minus 50, floored at 50: a
								// duration of 380 gives 330 mA, and one of 80 gives 30, which is
								// raised to 50.
								dmaxcurrent_mA = (int)(testDuration - 50);
								if (dmaxcurrent_mA <= 50)
									dmaxcurrent_mA = 50;
							}
							else
							{
								qITestResult.UpdateTestResult(AppFrameWork.TestResult.NOT_RUN);
								qITestResult.UpdateTestDesc("Test aborted !", -1);
								return retval;
							}
						}
						else
						{
							// Reached when detachCurrent is 0 or below (-1 when the eload was off)
							// or 550 and above, e.g. a 1000 mA run with no limit message; here the
							// peak is compared with a fixed 60.
							var dmaxtemp = itempvalues.Values.Max();
							if (dmaxtemp <= 60)
							{
								qITestResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
								qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
							}
							else
							{
								qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
								qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
							}
							return retval;
						}
					}
					else
					{
						// RunFODtestCase returned false: the temperature stream or flag was off,
						// or a force stop or skip was set before the run.
						qITestResult.UpdateTestResult(AppFrameWork.TestResult.INCOMPLETE);
						qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
				qITestResult.UpdateTestResult(AppFrameWork.TestResult.NOT_RUN);
				qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
			}
			return retval;
		}
		public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
		{
			bool status = false;
			TestDuration = 0;
			detachCurrent = 0;
			// Incremented before the early returns, so a skipped call still uses up a run number.
			icount++;
			if (ModuleHelper.ForceStoptestCase)
				return false;
			if (ModuleHelper.IsSkip_testCase)
				return false;
			FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
			List<MeasurementChannels> ListMesChannels;

			ListMesChannels = new List<MeasurementChannels> { MeasurementChannels.I_LOAD, MeasurementChannels.VRECT, MeasurementChannels.Vload, MeasurementChannels.IRECT, MeasurementChannels.VOUT, MeasurementChannels.TEMPERATURE };
			FWAppObj.FWHost.RTDataManager.ResetDataManager();
			// The capture is named TestId plus run number; Stop_Service at the end stops it under
			// the same name.
			ObjComm.Start_Service(testCase.TestId + icount.ToString(), ListMesChannels, true,495);

			if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
			{
				status = true;
				m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);

				ObjComm.objTester.ClearPrevTestCase();
				Thread.Sleep(30);
				ObjComm.objTester.CoilSelection(CoilType.FODTuneCoil, true);
				Thread.Sleep(20);
				ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
				ObjComm.objTester.ConfigureMinimumLoad(50, 1);
				// Peak tracking stays on only until both waits finish, so the MaxTemperatureValue
				// read afterwards is this run's peak.
				FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
				QIHelper.IsFODTestEnabled = true;
				Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
				ObjComm.StartTestCase_V_1_3(2, CoilType.FODTuneCoil, SectionID.GRL_FOD_TUNE, false, false, null, false, -1, false, 0, false, false, -1);

				m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
				ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
				// If power transfer ended cleanly, with no timeout, no limit and no
				// over-temperature, wait again for whatever remains of the ten-minute window.
				if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.EndPowerTransfer && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TimeOutFailed) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.MaximumLimitReached) == null && !ModuleHelper.fodReachedMaxTemp)
				{
					var phasecontrol = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.PHASE_TYPE_POWER_TRANSFER).Last();

					var timediff = phasecontrol.qIMsgs.Last().dStopTime - phasecontrol.qIMsgs.First().dStartTime;
					int timeout = 0;
					// Example: if the delay were 600 and the last power transfer phase spanned
					// 250, the second wait gets 600 - 250 + 10 = 360; if the phase spanned the
					// whole delay, only 10.
					if (timediff < ObjComm.QITimingParameters._10_MinutesDelay)
						timeout = ObjComm.QITimingParameters._10_MinutesDelay - (int)(timediff);
					ObjComm.waitforvalidMsgsFOD(10, timeout + 10, iFWmsgCount, null, maxTemp);
				}

				FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
				var temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
				itempvalues.Add(icount, temp);

				var tPctxMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.MaximumLimitReached);
				var tdetachMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.DetectionDetach);
				// With both a limit message and a detach message, the duration runs from the
				// detach message's stop to the limit message's start.
				if (tPctxMsg != null && tdetachMsg != null)
				{
					TestDuration = tPctxMsg.dStartTime - tdetachMsg.dStopTime;
					// Walks backward from just before the limit message to the nearest
					// PowerControl message and takes its eload value; index 0 is never checked.
					for (int index = tPctxMsg.iMsgInd - 1; index > 0; index--)
					{
						if (ObjComm.m_StrmSrv.FWAserMsgList[index].msgType == MsgType.PowerControl)
						{
							detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[index].EloadValue;
							break;
						}
					}
				}
				else
				{
					// Without both messages, detachCurrent defaults to the configured maximum
					// load, so a 1000 mA run lands in RunFOD's final grading.
					detachCurrent = dmaxcurrent_mA;
					if (tdetachMsg != null)
					{
						// Here the duration runs from the detach start to the stop of the last
						// captured Qi message.
						TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - tdetachMsg.dStartTime;
						bool stateupdeatesent = false;
						for (int index = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; index > 0; index--)
						{
							if (ObjComm.m_StrmSrv.FWAserMsgList[index].msgType == MsgType.PowerControl)
							{
								detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[index].EloadValue;
								if (ObjComm.m_StrmSrv.FWAserMsgList[index].eloadMode == EloadMode.EloadOff)
									stateupdeatesent = true;
								else
									stateupdeatesent = false;
								break;
							}
						}
						// If the last PowerControl had the eload off, detachCurrent is -1, which
						// skips the lowered-load retry in RunFOD and goes straight to final
						// grading.
						if (stateupdeatesent)
						{
							detachCurrent = -1;
							dmaxcurrent_mA = -1;
						}
					}
				}
			}
			else
			{
				// No temperature data: status stays false, so RunFOD marks the test INCOMPLETE.
				detachCurrent = dmaxcurrent_mA;
				status = false;
			}
			// Runs on every path after the early returns, so each started service is stopped under
			// its run name.
			ModuleHelper.IsTestcasesavin = false;
			ObjComm.Stop_Service(testCase.TestId + icount.ToString());

			return status;

		}
		public DialogResult CoolDownFOD(double cutOffCurrent)
		{
			DialogResult result = DialogResult.Cancel;
			// The thermomux is configured here only when temperature data is off, so the FOD
			// temperature can still be read during cool-down.
			if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.ConfigureThermoMux(true);
			// OK lets RunFOD retry with a lower load; Cancel makes RunFOD record NOT_RUN with
			// "Test aborted !".
			result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " + "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
			return result;
		}

		public bool ValidateTest()
		{
			bool retval = false;
			try
			{
				// Renames the capture of the last run, TestId plus the final icount, to plain
				// TestId; failures are only logged.
				ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
			}
			catch (Exception ex)
			{
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
			}
			return retval;
		}

		public StatusMessage AddStatusMsgs_A()
		{
			List<StatusMessageElement> tmplist = new List<StatusMessageElement>();


			#region check comm established
			StatusMessageElement tmsg;
			// Single expected element: an EndPowerTransfer message that maps to FW_TestStart, with
			// texts shown while waiting on whether communication is established.
			tmsg = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.FW_TestStart);
			tmsg.strReceivedExpData = "Tester established Communication with BSUT.";
			tmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
			tmplist.Add(tmsg);
			#endregion

			return new StatusMessage(tmplist, 1);
		}
	}
}
