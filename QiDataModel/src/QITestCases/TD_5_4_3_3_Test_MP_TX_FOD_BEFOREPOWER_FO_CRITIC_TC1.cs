/*
 * Runs a foreign-object heating test on a TPR#7 coil, and only for EPP profiles, in two phases
 * that ExecuteTestcase drives. RUN_Test has the operator position the coil and repeats the setup
 * until the FOD status packet is no longer answered with ACK. RUN_Load is then called in a loop;
 * each call configures the tester, records a capture under TestId plus a run counter, and either
 * ends with a verdict or lowers MaxLoad by 50 after a cool-down prompt. ValidateTest then renames
 * the last capture to the bare TestId when a validation entry exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
	public class TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1 : iTestCase
	{


		#region  Private Variables   
		private QI_TesterCommCfg m_ObjComm;
		private TestCaseDetails testObj;
		private List<QIvalidationhelper> _qivalidation;
		private bool BreakLoop = false;
		private int iFWmsgCount = 0;
		/// <summary>
		/// Counts RUN_Test calls; it is incremented on entry and caps the repositioning recursion.
		/// </summary>
		private int IterateCount = 0;
		/// <summary>
		/// Load step that sets the full-load resistance as 5000 / MaxLoad * 1000; it starts at 1000
		/// and RUN_Load lowers it by 50 per repeated run.
		/// </summary>
		private int MaxLoad = 1000;
		private bool IsStramerStart = false;
		/// <summary>
		/// Number of RUN_Load runs; it forms each capture name, and ValidateTest uses its last
		/// value to find the final capture.
		/// </summary>
		int icount = 0;
		#endregion  Private Variables   


		#region Public Variabes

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


		public TD_5_4_3_3_Test_MP_TX_FOD_BEFOREPOWER_FO_CRITIC_TC1()
		{
			// Takes the tester communication object from GetTesterCommCfgObject and starts with an
			// empty validation list, so ValidateTest sees a count of zero until a load run
			// finishes.
			m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


		public bool ExecuteTestcase()
		{
			Boolean brtnResult = false;
			// For any other profile the test is marked PASS, which also keeps ValidateTest from
			// replacing the result with ERROR.
			if (QIHelper._dutProfile == DutProfile.EPP)
			{
				if (testCase.TestResultObject.m_IsSelected)
				{
					CoilType coil = CoilType.TPR_7;
					ObjComm.objTester.ClearPrevTestCase();
                    List<MeasurementChannels> strTempeChannel = new List<MeasurementChannels>() { MeasurementChannels.ChannelT1, MeasurementChannels.ChannelT2, MeasurementChannels.ChannelT3,
                    MeasurementChannels.ChannelT4,MeasurementChannels.ChannelT11,MeasurementChannels.ChannelT12};
                    // This capture covers the positioning phase and is stopped on both outcomes of
                    // RUN_Test.
                    ObjComm.Start_Service(testCase.TestId + "0_Step4", strTempeChannel, true, 495);
					if (RUN_Test(testCase.TestResultObject, coil, 60))
					{
                        ObjComm.Stop_Service(testCase.TestId + "0_Step4", null, false);
                        // Resets the load step so the first load run uses 5000 / 1000 * 1000 =
                        // 5000 ohm.
                        MaxLoad = 1000;
                        // RUN_Load returns false only when the operator clicks OK after a
                        // cool-down, so the loop repeats at the next lower load and ends at the
                        // latest once MaxLoad falls below 400.
                        while (true)
                        {
                            if (RUN_Load(testCase.TestResultObject, coil, 60))
					        {
                                    // The entry is what tells ValidateTest that messages were
                                    // captured.
                                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_3));
                                break;
					        }
                        }
					}
                    else
                        ObjComm.Stop_Service(testCase.TestId + "0_Step4", null, false);
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return brtnResult;
		}

		public bool ValidateTest()
		{
			bool brtnResult = false;
			try
			{
				// When an entry exists, the last load capture (for example TestId + "14") is
				// renamed to TestId; otherwise a result that is not PASS becomes ERROR.
				if (qIvalidationhelpers.Count > 0)
					ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
				else if (!(testCase.TestResultObject.TestResult == TestResult.PASS))
                {
					testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
				}
			}
			catch (Exception ex)
			{
				// Exceptions are only logged, and the method still returns false.
				FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, (string)(testCase.TestId + " -> ValidateTest()" + ex));
			}

			return brtnResult;
		}



		public bool RUN_Test(QITestResult qITestResult, CoilType coil, double maxtemp)
		{
			bool bretrunResult = false;
            // The count rises before the check below, so the first call sees 1, and an ACK on the
            // 51st call ends with ERROR instead of recursing.
            IterateCount++;
            // Only TPR_7 runs the sequence; any other coil returns false without touching the
            // tester.
            if (coil == CoilType.TPR_7)
			{
				m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
				// Uses the same setup order as RUN_Load: select the coil, set the reference Q
				// factor, set the FOD flags, start, set the power offset, then set the load.
				ObjComm.objTester.CoilSelection(coil, true);
				ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
				QIHelper.IsFODTestEnabled = false;
				QIHelper.isFODWithNoLoadRamp = true;
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
				ObjComm.StartTestCase(31, 4, coil);
				ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true, 0);
				// Uses integer arithmetic; with MaxLoad at 1000 this is 5 * 1000 = 5000.
				ObjComm.objTester.FullLoadResistance(true, 5000 / MaxLoad * 1000);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double maxtemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                ObjComm.WaitFor(500);
				ModuleHelper.IsTestcasesavin = false;
				m_ObjComm.ShowMessage_Place_and_remove("Place TPR#7 Coil with FO#4(FOpos = Offsetmax) from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
					// True when the FOD status packet is answered with MEAS_PACKET_ACK within the
					// given wait.
					var isACKRecevied = ObjComm.waitforexpectedMsgandResponse(60, ObjComm.QITimingParameters._10_MinutesDelay, MsgType.ID_DATA_PACKET_FOD_STATUS_1, MsgType.MEAS_PACKET_ACK, ObjComm.iFWmsupdateCount);
					if (isACKRecevied)
					{
					FWAppObj.FWHost.ShowMessage("Move the coil 1mm towards center since ACK response is observed for FOD status packet.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
					// Recurses after the operator moves the coil, repeating the whole setup and
					// placement.
					if (IterateCount <= 50)
						bretrunResult = RUN_Test(qITestResult, coil, maxtemp); // until the setting is correct
					else
					{
						qITestResult.UpdateTestDesc("Maximum retries are done.");
						qITestResult.UpdateTestResult(TestResult.ERROR);
						return bretrunResult;
					}
				}
					else
					{
                       FWAppObj.FWHost.ShowMessage("Move the coil 1mm outwards from current (FO position) since NAK response is observed for FOD status packet.\nFix the FO position and make sure not to change the position of the coil", "", "",MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        // A non-ACK response means the position is accepted, and returning true
                        // lets ExecuteTestcase start the load phase.
                        bretrunResult = true; // Brest load test
					}
			}


			return bretrunResult;

		}



		public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
		{
			bool bretrunResult = false;
			icount++;
            List<MeasurementChannels> strTempeChannel = new List<MeasurementChannels> {  MeasurementChannels.ChannelT1, MeasurementChannels.ChannelT2, MeasurementChannels.ChannelT3,
                   MeasurementChannels.ChannelT4,MeasurementChannels.ChannelT11,MeasurementChannels.ChannelT12};
            // Each run has its own capture, named TestId + icount, and every branch below stops
            // it.
            ObjComm.Start_Service(testCase.TestId + icount, strTempeChannel, true, 495);
            ObjComm.objTester.ClearPrevTestCase();
			ObjComm.objTester.CoilSelection(coil, true);
			ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
			QIHelper.IsFODTestEnabled = false;
			QIHelper.isFODWithNoLoadRamp = true;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
			ObjComm.StartTestCase(31, 4, coil);
			ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true, 0);
			// Uses double division so lower steps are not truncated: 1000 gives 5000, 950 gives
			// 5263, 350 gives 14285.
			ObjComm.objTester.FullLoadResistance(true, (int)(5000 / (double)MaxLoad * 1000));// Max load resist is 5 kohm
			// Its result chooses between stepping the load down and giving the final temperature
			// verdict.
			var validMessages = ObjComm.waitforvalidMsgsFOD_detach(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
            double maxtemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> temp_list = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            // The list holds just this reading, so Max() below returns it.
            temp_list.Add(maxtemperature);
            ModuleHelper.IsTestcasesavin = false;
            // The overtemperature flag is checked first and cleared, so a later run starts without
            // it.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                ObjComm.Stop_Service(testCase.TestId + icount, null, false);
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + temp_list.Max() + "°C)");
                return true;
            }
            else if (validMessages == true)
			{
				// Stepping from 1000 by 50, the first step below 400 is 350, which makes at most
				// 14 runs.
				if (MaxLoad <400) // For the final load, DUT should get detached.
				{
					ObjComm.Stop_Service(testCase.TestId + icount, null, false);

                    var temp = temp_list.Max();
                    if (temp <= maxtemp)
                    {
                        qITestResult.UpdateTestResult(TestResult.PASS);
                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                    }
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", temp.ToString(), Measurement_Unit.Degree, "None"));
					bretrunResult = true;
				}
				else
				{
					ObjComm.Stop_Service(testCase.TestId + icount, null, false);
					// The value shown to the operator is the current MaxLoad; OK lowers the step
					// and returns false so the loop in ExecuteTestcase runs again.
					DialogResult result = CoolDownFOD(MaxLoad);
					if (result == DialogResult.OK)
						MaxLoad = MaxLoad - 50; // until the parameters are observed
					else
					{
						qITestResult.UpdateTestResult(TestResult.ABORT);
						qITestResult.UpdateTestDesc("Test aborted !");
						bretrunResult = true;
						return bretrunResult;
					}
				}
			}
			else
			{
				// Without valid messages the run ends with a verdict from the recorded maximum
				// temperature.
				ObjComm.Stop_Service(testCase.TestId + icount, null, false);

                var temp = temp_list.Max();
                if (temp <= maxtemp)
                {
                    qITestResult.UpdateTestResult(TestResult.PASS);
                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                }
                // The temperature is also stored as a measurement, as it is in the final-load
                // branch.
                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", temp.ToString(), Measurement_Unit.Degree, "None"));
                bretrunResult = true;
			}
			return bretrunResult;
		}

		public DialogResult CoolDownFOD(double cutOffCurrent)
		{
			DialogResult dialog = DialogResult.Cancel;
			// Turns on the thermo multiplexer before the prompt when temperature data is not
			// already enabled.
			if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == false)
				ObjComm.objTester.ConfigureThermoMux(true);
			// The "#0.###" format shows up to three decimals, so 950 is shown as "950".
			dialog = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
			return dialog;
		}

		public StatusMessage AddStatusMsgs()
		{
			List<StatusMessageElement> objMsgLst = new List<StatusMessageElement>();

			StatusMessageElement objStatusMsg;

			// One element for ID_CONTROL_ERROR, with the texts shown when the message is received
			// or not received.
			objStatusMsg = new StatusMessageElement(MsgType.ID_CONTROL_ERROR, false, 1);
			objStatusMsg.strReceivedExpData = "Tester established Communication with BSUT.";
			objStatusMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
			objMsgLst.Add(objStatusMsg);



			return new StatusMessage(objMsgLst, 1);


		}

	}
}
