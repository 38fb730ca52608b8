/*
 * Runs a heating test with a foreign object placed on an EPP base station. ExecuteTestcase guides
 * the operator through the setup, derives a maximum load current from the potential power value
 * and passes it to RunFOD with a 60 °C limit. RunFOD calls RunFODtestCase in a loop. Each call
 * drives one streamed tester run and stores that run's peak temperature in itempvalues under the
 * run counter icount. A run that ends in under 550 with a detach current above 400 mA triggers a
 * cool-down prompt and a retry 50 mA lower; otherwise the highest stored temperature is graded.
 * ValidateTest runs afterwards and renames the capture named after the current icount.
 */
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Keeps its run history in instance fields, so icount and itempvalues keep growing across
    /// every call to ExecuteTestcase on the same instance. The maximum temperature graded therefore
    /// covers all of those runs.
    /// </summary>
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC3a : iTestCase
    {
        #region Private data

        /// <summary>
        /// Tester communication object obtained in the constructor. It can be swapped through
        /// ObjComm between runs.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase. It must be set before ExecuteTestcase or ValidateTest runs,
        /// because both dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Maps a run number (icount at that run) to the peak temperature read after it. Keys
        /// cannot repeat, because icount is incremented before each Add.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, including calls that
        /// return early. It also suffixes each capture name, such as TestId plus "3" for the third
        /// run.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed unchanged to every waitforvalidMsgsFOD_FOD_NAK_Skip call, so it stays 0 unless
        /// something outside this class sets it.
        /// </summary>
        int iFWmsgCount = 0;
        #endregion

        #region public members

        /// <summary>
        /// Constructor - this instance of DUT Connection Command object 
        /// </summary>
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC3a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Executes the Test Case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Only EPP profiles run the heating sequence. Every other profile is recorded as PASS
            // with an explanatory note.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {


                // Temperature streaming must be on before RunFODtestCase runs, because that
                // method's thermomux check reads TemperatureStreamEnable.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;

                FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                  ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The run happens only when the test is selected and the operator confirms the
                // receiver placement with OK. In both cases the streaming is switched off
                // afterwards.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply messageReply = FWAppObj.FWHost.ShowMessage("Please place TPR#MP3 on BSUT along with centered FOD and 5mm spacer in between.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    
                    if (messageReply.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Integer arithmetic with the multiplication done first. A potential power
                        // of 15 gives 1250 mA, and 10 gives 12500 / 15 = 833 mA after truncation.
                        int dmaxcurrent_mA = 1250 * ModuleHelper.PotentialPowerValue / 15;

                        // The last argument is the temperature limit in °C that RunFOD grades
                        // against.
                        RunFOD(dmaxcurrent_mA, testCase.TestResultObject, 60);

                    }
                }
                // Disables the stream, and the FOD load when the streamer is enabled, on every EPP
                // path, including when the operator skipped the prompt.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.IsStreamerEnabled))
                    this.ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.OFF);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.", -1);
            }
            // The result is reported through the test-result object, not through this return
            // value.
            return bRetVal;
        }

        /// <summary>
        /// Renames the last signal capture of the Test Case
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;

            try
            {
                // Renames the capture named with the current icount, which is the most recent run,
                // to the plain test id. Calling it before any run would look for TestId plus "0".
                ObjComm.ChangeLastSignalCapturename(this.testObj.TestId + icount.ToString(), this.testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex?.ToString());
            }
            return bRetVal;
        }

        /// <summary>
        /// Retry loop for the heating run. Each pass starts one run and decides from its duration
        /// and detach current whether to stop, grade or retry at a lower current. A false return
        /// from RunFODtestCase covers a forced stop, a skip and a missing thermomux, and all three
        /// are reported here as INCONCLUSIVE. Any exception is logged and marks the result
        /// Canceled.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil = CoilType.LCK3154_BOTTOM)
        {
            double TestDuration;
            double detachCurrent;
            bool retVal = false;
            try
            {
                while (1 == 1)
                {
                    TestDuration = 0;
                    detachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out TestDuration, out detachCurrent, maxtemp))
                    {

                        // The flags are checked in priority order: forced stop, then
                        // over-temperature, then digital ping retries. The last two are cleared
                        // here so that a later test starts clean.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.Canceled);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)", -1);
                            return false;

                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);

                            return false;
                        }
                        else if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult dialogResult = DialogResult.None;

                            // Only detach currents above 400 need a cool-down pause. A value of
                            // -1, set after a steady-state load, counts as OK and is graded
                            // immediately.
                            if (detachCurrent > 400)
                                dialogResult = CoolDownFOD(detachCurrent);
                            else
                                dialogResult = DialogResult.OK;

                            if (dialogResult == DialogResult.OK)
                            {

                                if (detachCurrent <= 400)
                                {


                                    // itempvalues cannot be empty here, because RunFODtestCase
                                    // returns true only after adding that run's peak.
                                    double dmaxtemp = itempvalues.Values.Max();

                                    // The comparison is inclusive, so a peak exactly equal to
                                    // maxtemp passes. The run number in the text is the first
                                    // entry whose value equals the peak.
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc(
                                            "FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +
                                            " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key +
                                            ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc(
                                            "FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +
                                            " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key +
                                            ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }

                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.DegC, "None"));
                                    return retVal;
                                }

                                // The next run starts 50 mA below the detach point. For example, a
                                // detach at 700 gives 650, which is above 400, so the loop
                                // continues. A detach at 420 gives 370, which is clamped to 400,
                                // and the loop body ends and repeats at 400.
                                dmaxcurrent_mA = (int)(detachCurrent - 50);
                                if (dmaxcurrent_mA > 400)
                                    continue;
                                dmaxcurrent_mA = 400;
                            }
                            else
                            {
                                // The operator pressed Cancel in the cool-down prompt.
                                qITestResult.UpdateTestResult(TestResult.Canceled);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return retVal;
                            }


                        }
                        else
                        {
                            // The run lasted long enough, or no duration was measured, so the peak
                            // across all stored runs is graded with the same rule as above.
                            double dmaxtemp = itempvalues.Values.Max();

                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc(
                                    "FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +
                                    " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key +
                                    ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc(
                                    "FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +
                                    " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key +
                                    ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }

                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.DegC, "None"));
                            return retVal;
                        }

                    }
                    else
                    {
                        // No thermomux data, or a forced stop or skip, ends the loop without
                        // grading.
                        qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex?.ToString());
                qITestResult.UpdateTestResult(TestResult.Canceled);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return retVal;
        }

        /// <summary>
        /// Performs one streamed run. It configures the tester and walks the operator through
        /// removing the coil and placing it with the object. It then waits for messages, records
        /// the peak temperature, and derives the run duration and the load current at detach from
        /// the assertion list. It returns true only when thermomux data was available, and in that
        /// case the peak is always added to itempvalues.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool retVal = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            // icount has already advanced, so a forced stop or skip still consumes a run number.
            if (ModuleHelper.ForceStoptestCase)
                return false;
            else
                if (ModuleHelper.IsSkip_testCase)
                return false;
            else
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");
                List<MeasurementChannels> channels = new List<MeasurementChannels> { MeasurementChannels.RPP_mA, MeasurementChannels.VRP_mV, MeasurementChannels.RP_1808_RPOWER, MeasurementChannels.VRP_1809_VRECT, MeasurementChannels.Temperature_Coil, MeasurementChannels.Ambient_Temperature_Probe };
                FWAppObj.FWHost.RTDataManager.ResetDataManager();
                // Resetting the data manager before starting the stream keeps the earlier run's
                // temperatures out of this run's maximum. The stream name must match the
                // Stop_Service call at the end.
                ObjComm.Start_Service($"{testCase.TestId}{icount}", channels, true, 95);

                if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) // Checking if the Thermomux is connected
                {
                    retVal = true;


                    // The coil must be off the base station while the tester is configured. It is
                    // placed back with the object only after StartTestCase.
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(coil);
                    int dRectifiedVoltage_mV = 12000;
                    ObjComm.objTester.ConfigureRefQ_Factor(enable: true, 10);
                    // Short pause between the Q-factor and rectified-voltage configuration
                    // commands.
                    Thread.Sleep(20);
                    ObjComm.objTester.ConfigureRectifiedVolt(dRectifiedVoltage_mV);
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                    ObjComm.objTester.ConfigureMinimumLoad(50);
                    QIHelper.IsFODTestEnabled = true;
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase(29, 1, coil);
                    // The offset set depends on whether the potential power exceeds 10.
                    if (ModuleHelper.PotentialPowerValue > 10)
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 705, 705, 705 }, new List<double> { 0, 0, 0 });
                    else
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 470, 470, 470 }, new List<double> { 0, 0, 0 });

                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK);
                    // Peak tracking is active only between placement and the end of the waits, so
                    // MaxTemperatureValue reflects this run's heating.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    // The first wait uses the full ten-minute delay and the START_STREAM_SRV
                    // status prompt.
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp);

                    // Extends the run only when FOD is still active, no FAILED or INCONCLUSIVE
                    // assertion exists and the temperature limit was not hit.
                    if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.FOD_ACTIVE && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAILED) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.INCONCLUSIVE) == null && !ModuleHelper.fodReachedMaxTemp)
                    {
                        var updatedqiMsgs = ObjComm.GetupdatedQImsgs();
                        // Takes the messages of the last digital-ping phase. If no such phase
                        // exists, Last throws, and RunFOD's handler marks the test Canceled.
                        var lastpingqimsgs = ModuleHelper.updatePhasestoList(updatedqiMsgs).FindAll(x => x.PhaseType == Phase_Type.DigitalPing).Last().qIMsgs;
                        var lastpingtimeduration = lastpingqimsgs.Last().dStopTime - lastpingqimsgs.First().dStartTime;
                        var icounts = 0;
                        // Waits out the remainder of the ten-minute window plus 10. For example,
                        // with a delay of 600 and a last ping spanning 450.7, the cast gives 450,
                        // so icounts is 150 and the wait is 160. A ping already as long as the
                        // window leaves only the extra 10.
                        if (lastpingtimeduration < ObjComm.QITimingParameters._10_MinutesDelay)
                            icounts = ObjComm.QITimingParameters._10_MinutesDelay - (int)lastpingtimeduration;

                        ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, icounts + 10, iFWmsgCount, null, maxTemp);
                    }

                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    double tempMax = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    itempvalues.Add(icount, tempMax);

                    // The first INCONCLUSIVE assertion marks where power was lost, and the first
                    // INFO assertion marks the start of the measured span.
                    AssersionMsg lastPing_assersion = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.INCONCLUSIVE);

                    AssersionMsg signalstrENgt_assersion = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.INFO);

                    if (lastPing_assersion != null && signalstrENgt_assersion != null)
                    {
                        // The duration runs from the end of the INFO assertion to the start of the
                        // INCONCLUSIVE one. The scan then walks backwards from just before the
                        // INCONCLUSIVE assertion's index to find the last load assertion before
                        // it. Index 0 is never examined.
                        TestDuration = lastPing_assersion.dStartTime - signalstrENgt_assersion.dStopTime;
                        for (int i = lastPing_assersion.iMsgInd - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a loss assertion the detach current defaults to the configured
                        // maximum. TestDuration stays 0 unless an INFO assertion exists.
                        detachCurrent = dmaxcurrent_mA;
                        if (signalstrENgt_assersion != null)
                        {
                            // The duration is measured up to the stop time of the last Qi message,
                            // since no loss point was recorded.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - signalstrENgt_assersion.dStartTime;

                            bool retValue = false;
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.STEADY_STATE)
                                        retValue = true;
                                    else
                                        retValue = false;

                                    break;
                                }
                            }
                            // A last load assertion in steady state sets detachCurrent to -1.
                            // RunFOD then treats it as at or below 400 and grades the run without
                            // a cool-down.
                            if (retValue)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }

                }
                else
                {
                    // No thermomux data: the run is reported as failed to RunFOD, and nothing is
                    // added to itempvalues.
                    detachCurrent = dmaxcurrent_mA;
                    retVal = false;
                }

                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service($"{testCase.TestId}{icount}");

                return retVal;
            }
        }

        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult retVal = DialogResult.Cancel;
            // Re-enables the thermomux if its data has stopped, so that the operator can watch the
            // object cool before confirming.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux();
            // The current is formatted with up to three decimals, so 612.5 prints as "612.5". OK
            // lets RunFOD retry at a lower current, and Cancel ends the test as Canceled.
            retVal = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return retVal;
        }

        /// <summary>
        /// Builds a status set containing one element that expects START_STREAM_SRV, with texts for
        /// when communication is and is not established. Only the first wait uses it; the extended
        /// wait passes null.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.START_STREAM_SRV, false, 1, MsgDecodedEnum.FOD_Detection_Testcase, null);
            statusMessageElement1.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement1);
            return new StatusMessage(statusMessageElements, 1);
        }

        /// <summary>
        /// Same object as testObj. ExecuteTestcase, ValidateTest and the stream names read it
        /// through this property.
        /// </summary>
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        /// <summary>
        /// This provides the option to change the Comm Config in the middle of the test case execution.
        /// </summary>
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        /// <summary>
        /// Holds the list created in the constructor; nothing in this class adds to it.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }


        #endregion

    }
}
