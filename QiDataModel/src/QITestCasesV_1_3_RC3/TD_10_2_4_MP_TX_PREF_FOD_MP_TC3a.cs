/*
 * Runs a thermal foreign-object test for a transmitter using a spacer on the TPR_MP3 coil, then
 * checks the FOD values the tester sent during negotiation. ExecuteTestcase asks the operator to
 * set up the probes and spacer, then calls RUN_Load until it returns true. Each RUN_Load attempt
 * starts a capture, drives the load and records the peak FOD temperature. If the attempt ends with
 * valid messages and a load of at least 400 mA, it waits for cool-down and returns false so the
 * next attempt runs 50 mA lower. The messages captured at the end are stored in
 * qIvalidationhelpers, and ValidateTest(helper, itest) reads them through index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
	public class TD_10_2_4_MP_TX_PREF_FOD_MP_TC3a : QiDataModel.QITestCases.iTestCase
	{

		#region "public properties"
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
		#endregion

		#region "Variables"

		private QI_TesterCommCfg m_ObjComm = null;
		private TestCaseDetails testObj = null;

		private List<QIvalidationhelper> _qivalidation = null;
		/// <summary>
		/// Load ceiling in mA, shared across RUN_Load attempts. ExecuteTestcase recomputes it
		/// before the first attempt, and each cool-down retry lowers it by 50.
		/// </summary>
		private double MaxLoad = 1250; //mA

		/// <summary>
		/// Incremented on every RUN_Load call so each attempt's capture is named TestId plus a new
		/// suffix. ValidateTest() uses its final value to rename the last capture.
		/// </summary>
		private int icount = 0;
		#endregion

		#region "public Methods"
		public TD_10_2_4_MP_TX_PREF_FOD_MP_TC3a()
		{
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
			_qivalidation = new List<QIvalidationhelper>();
		}
		public bool ExecuteTestcase()
		{
			bool retVal = false;
			// Only the BasePowerProfile3W profile runs the test; any other profile is marked NA.
			if (QIHelper._dutProfile == DutProfile.BasePowerProfile3W)
			{
				// The temperature stream is enabled here because RUN_Load checks this flag before
				// driving the tester, and it is switched off again once the attempts finish.
				FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
				int cnt = 0;
				DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

				if (testCase.TestResultObject.m_IsSelected)
				{
					
					WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#MP3 coil and RFO#1 and click Ok.",
						"", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

					if (reply.ResponseButton == ResponseButton.OK)
					{
						// Calculate From Potential Power received....

						MaxLoad = (QIHelper.PotentialPowerValue * 1000 / 12000) * 1000;

						ModuleHelper.IsSkip_testCase = false;
							
						// RUN_Load returns false only after a completed attempt at 400 mA or more
						// where the operator clicks OK in the cool-down prompt. If every attempt
						// completes and is confirmed, a start at 1250 mA needs 18 reductions of 50
						// mA to fall below 400, and the next attempt ends the loop.
						while (!RUN_Load(testCase.TestResultObject, CoilType.TPR_MP3, 60))
						{
						}
						// Clears the MP and GP settings that each RUN_Load attempt switches on.
						ObjComm.objTester.ConfigSRQMP(false, (int)(byte)QIHelper.PotentialPowerValue);
						ObjComm.objTester.ConfigSRQGP(false, (int)(byte)QIHelper.PotentialPowerValue);

						// Keeps a snapshot of the updated messages so the later validation can
						// inspect them.
						qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1));
					}
				}
				FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
			}
			else
			{
				testObj.TestResultObject.UpdateTestResult(TestResult.NA);
				testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
			}
			return retVal;
		}

		public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
		{
			bool retVal = false;
			// Increments before the service starts, so the first attempt's capture ends in 1.
			icount++;
			List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>()	{
				MeasurementChannels.TemperatureCh1, MeasurementChannels.TemperatureCh2,
				MeasurementChannels.TemperatureCh3, MeasurementChannels.TemperatureCh4 ,
				MeasurementChannels.Temperature5Diff2Channel, MeasurementChannels.Temperature6Diff2Channel};

			// The service is started before the thermomux check, so the else branch at the end
			// still has to stop it.
			ObjComm.Start_Service((testCase.TestId + icount.ToString()), measurementChannels, true, 495);
			if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
			{
				ObjComm.objTester.ClearPrevTestCase();

				ObjComm.objTester.CoilSelection(CoilType.TPR_MP3, true);
				ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
				ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

				QIHelper.IsFODTestEnabled = false;
				// Max-temperature tracking is enabled before the test starts and disabled right
				// after the reading, so the value covers only this attempt.
				FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
				ObjComm.objTester.SetPotentialPower((byte)QIHelper.PotentialPowerValue);
				ObjComm.objTester.ConfigSRQMP(true, (int)(byte)QIHelper.PotentialPowerValue);
				ObjComm.objTester.ConfigSRQGP(true, (int)(byte)QIHelper.PotentialPowerValue);

				ObjComm.StartTestCase_V_1_3(4, CoilType.TPR_MP3, SectionID.RFOMP1, true, false, null, false, -1, false, 0, false, false, -1);
				ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 335, 500, 750 }, new List<double> { 0, -0.3, -0.3 });
				

				// The resistance follows MaxLoad. For example, 12000 / 1250 = 9.6, times 1000
				// gives 9600, and after one retry at 1200 mA it gives 10000.
				ObjComm.objTester.FullLoadResistance(true, (int)((12000 / MaxLoad) * 1000));

				// Blocks until valid messages arrive, the 10-minute timing parameter expires, or
				// maxtemp is involved. The expected-message list comes from AddStatusMsgs.
				bool ResVal = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);

				double temprather = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
				// Holds a single reading, so the Max() calls below return that reading.
				List<double> FODMaxTemperatures = new List<double>();
				FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
				FODMaxTemperatures.Add(temprather);

				QITestResult testcase = new QITestResult("FOD Temperature check");
				ModuleHelper.IsTestcasesavin = false;
				// Flags set during the wait are checked before ResVal and reset here. Otherwise
				// they would stay set and end the next attempt early. Both of these branches
				// return true, which stops the retry loop.
				if (ModuleHelper.fodReachedMaxTemp)
				{
					ModuleHelper.fodReachedMaxTemp = false;
					ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null);
					qITestResult.UpdateTestResult(TestResult.FAIL);
					qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue + "°C)", -1);
					return true;
				}

				if (ModuleHelper.DigitalPingMaxRetry)
				{
					ModuleHelper.DigitalPingMaxRetry = false;
					ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null);
					qITestResult.TestResult = TestResult.NA;
					qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
					return true;
				}

				if (ResVal)
				{
					// Below 400 mA no further reduction is tried, so the peak temperature decides
					// NA or FAIL and the loop ends.
					if (MaxLoad < 400)
					{
						ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null);

						double tempreture = FODMaxTemperatures.Max();
						if (tempreture <= maxtemp)
						{
							
							testcase.UpdateTestResult(TestResult.NA);


							testcase.UpdateTestDesc("FO reached Max temperature of :" + tempreture.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
						}
						else
						{
							testcase.UpdateTestResult(TestResult.FAIL);
							testcase.UpdateTestDesc("FO reached Max temperature of :" + tempreture.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
						}
						qITestResult.AddTest(testcase);
						retVal = true;
						return retVal;
					}
					else
					{
						ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null);
						DialogResult dr = DialogResult.None;
						// On OK, the next attempt runs 50 mA lower. On Cancel, the test is
						// recorded as cancelled and the loop ends.
						dr = CoolDownFOD(MaxLoad);
						if (dr == DialogResult.OK)
							MaxLoad = MaxLoad - 50;
						else
						{
							testcase.UpdateTestResult(TestResult.Cancelled);
							testcase.UpdateTestDesc("Test aborted !", -1);
							qITestResult.AddTest(testcase);
							retVal = true;
							return retVal;
						}
					}

				}
				else
				{

					ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null);

					//Check if the BPP is not entering PT phase or fail PTR[4]
					List<QIMsg> pingLostMsg = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.PowerControlHoldOff && x.phaseType == Phase_Type.Power_Transfer_Phase);
					QIMsg mpBaseMsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.SRR);
					bool bxAttach = false;
					if (mpBaseMsg != null)
					{
						QIMsg bxMsg = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, mpBaseMsg, false, MsgDecodedEnum.MultiProtocol_Base_Container_Type);
						if (bxMsg != null && bxMsg.msgType == MsgType.ExtBasePugwaysMPbase)
							bxAttach = true;
					}


					// The non-short-circuit | evaluates both operands, which are already plain
					// values here.
					if (pingLostMsg.Count > 0 | bxAttach)
					{
						double tempreture = FODMaxTemperatures.Max();
						if (tempreture <= maxtemp)
						{

							testcase.UpdateTestResult(TestResult.NA);

							testcase.UpdateTestDesc("FO reached Max temperature of :" + tempreture.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);

						}
						else
						{
							testcase.UpdateTestResult(TestResult.FAIL);
							testcase.UpdateTestDesc("FO reached Max temperature of :" + tempreture.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
						}

					}
					else
					{
						// When power transfer was not reached, a TX_RateNotCorrect assertion turns
						// the result into INFO instead of NA.
						AssersionMsg pwrStrgMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.TX_RateNotCorrect.ToString());
						if ( pwrStrgMsg != null)
						{
							testcase.UpdateTestResult(TestResult.INFO);
						}
						else
							testcase.UpdateTestResult(TestResult.NA);
						
						testcase.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase", -1);
					}
					qITestResult.AddTest(testcase);
					retVal = true;
					return retVal;
				}
			}
			else
			{
				// No thermomux data means no load is driven. The attempt still returns true so the
				// caller's loop stops.
				retVal = true;
				ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null);
				qITestResult.UpdateTestResult(TestResult.INFO);
				qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
			}
			return retVal;
		}

		public DialogResult CoolDownFOD(double cutOffCurrent)
		{
			DialogResult dr = DialogResult.Cancel;
			// The thermomux is switched on if data is not flowing, so the operator can watch the
			// FOD cool before clicking OK.
			if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
				ObjComm.objTester.ConfigureThermoMux(true);
			dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " + "\n" +
						"Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + System.Environment.NewLine,
						ModuleHelper.AppName
						, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
			return dr;
		}

		public StatusMessage AddStatusMsgs()
		{
			List<StatusMessageElement> TestCaseMessage = new List<StatusMessageElement>();
			// The single expected element is a PowerControlHoldOff message. Its two strings are
			// the prompts shown depending on whether it has been received.
			StatusMessageElement exptomsg = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1, MsgDecodedEnum.MultiProtocol_Base_Container_Type);
			exptomsg.strReceivedExpData = "Tester established Communication with BSUT.";
			exptomsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

			TestCaseMessage.Add(exptomsg);
			return new StatusMessage(TestCaseMessage, 1);
		}

		public bool ValidateTest()
		{
			bool retVal = false;

			try
			{
				// Renames the last capture from the attempt-suffixed name to the plain TestId. Any
				// exception is only logged, and the method returns false either way.
				ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);

			}
			catch (Exception ex)
			{
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogToFile, testCase.TestId + " -> ValidateTest()" + ex);
			}
			return retVal;
		}

		public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
		{
			bool retVal = false;
			// The message count comes from the first stored helper, while the phase lookup below
			// uses the helper passed in.
			List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;

			QITestResult testcase = new QITestResult("TD_10_2_4 : Verify FOD data packets", 1);

			QIProtocolTimeParams QIProtocolTimeParams = new QIProtocolTimeParams();

			if (qIMsgs.Count > 0)
			{
				double qfactor = ObjComm.objhelper.updateCoilQFactor(CoilType.TPR_MP3);
				double resFreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.TPR_MP3);

				#region "Negotiation NAKS"
				QIPhaseControl qIPhase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.BaseMpPropatatesB);

				if (qIPhase3 != null)
				{
					List<QIMsg> negoSRRD = new List<QIMsg>();
					// The last SRR with each setting, 0 and 1, is collected. When both exist they
					// update the same result in turn, so the second one writes after the first.
					QIMsg lastsrrCLR = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhase3.qIMsgs, MsgType.SRR, MsgDecodedEnum.RefQFactorSet, 0, -1);
					QIMsg lastsrrSET = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhase3.qIMsgs, MsgType.SRR, MsgDecodedEnum.RefQFactorSet, 1, -1);
					if (lastsrrCLR != null)
						negoSRRD.Add(lastsrrCLR);
					if (lastsrrSET != null)
						negoSRRD.Add(lastsrrSET);
					if (negoSRRD.Count > 0)
					{
						foreach (QIMsg msgs in negoSRRD)
						{
							QIMsgElement refQFactor = ObjComm.objhelper.GetQIdecodedElement(msgs.iMsgElements, MsgDecodedEnum.RefQFactorSet);
							if (refQFactor != null && refQFactor.DecodedVal == 0)
							{
								// A missing value element makes the comparisons false, giving not
								// applicable, and the description line then shows no value.
								int nearestQFactor = ObjComm.objhelper.nearestNumberToDouble(qfactor - (qfactor * 10) / 100);
								QIMsgElement FODQF = ObjComm.objhelper.GetQIdecodedElement(msgs.iMsgElements, MsgDecodedEnum.RefQFactorVal);
								//verify if the FOD send in SRR is with in the 10% specs expected.
								if (FODQF?.DecodedVal < (nearestQFactor - 1) || FODQF?.DecodedVal > (nearestQFactor + 1))
									testcase.UpdateTestResult(TestResult.INFO);
								else
									testcase.UpdateTestResult(TestResult.NA);

								testcase.UpdateTestDesc("Tester set FOD/QF value to " + FODQF?.DecodedVal.ToString("#0.##"), -1);
							}
							else if (refQFactor?.DecodedVal == 1)
							{
								// The expected value is 2% above the coil resonant frequency; for
								// resFreq 100, 102 is passed, and the same ±1 window decides
								// between NA and INFO.
								int nearestRF = ObjComm.objhelper.nearestNumberToDouble(resFreq + (resFreq * 2) / 100);
								QIMsgElement FODQF = ObjComm.objhelper.GetQIdecodedElement(msgs.iMsgElements, MsgDecodedEnum.RefQFactorVal);
								//verify if the FOD send in SRR is with in the 2% specs expected.
								if (FODQF?.DecodedVal < (nearestRF - 1) || FODQF?.DecodedVal > (nearestRF + 1))
									testcase.UpdateTestResult(TestResult.INFO);
								else
									testcase.UpdateTestResult(TestResult.NA);
								testcase.UpdateTestDesc("Tester set FOD/RF value to " + FODQF?.DecodedVal.ToString("#0.##"), -1);
							}
						}
					}
					else
					{
						testcase.UpdateTestResult(TestResult.INFO);
						testcase.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run", -1);
					}
				}
				else
				{
					testcase.UpdateTestResult(TestResult.INFO);
					testcase.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run", -1);
				}
				#endregion
				// The result is added only once, after all SRR messages have updated it.
				itest.AddTest(testcase);
			}
			else
			{
				testcase.UpdateTestResult(TestResult.INFO);
				testcase.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
				itest.AddTest(testcase);
			}
			return retVal;
		}
		#endregion
	}
}
