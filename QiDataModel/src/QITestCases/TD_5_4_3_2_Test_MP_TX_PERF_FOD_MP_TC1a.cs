/*
 * Runs a foreign-object heating test on an EPP base station with the MP3 test coil, with the load
 * current scaled from the potential power value. ExecuteTestcase prompts for the probe and coil
 * setup, then hands control to RunFOD. RunFOD calls RunFODtestCase in a loop. Each run starts a
 * data capture, configures the tester, waits for the transmitter's messages and stores the run's
 * peak FO temperature in itempvalues under the run counter icount. If a run ends early at a high
 * load, RunFOD asks for a cool-down and retries at a lower load. Otherwise it judges the highest
 * stored temperature against the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// This class is created to provide all the data and control required
    /// to run test case – "FOD-MP-TC-1a -Coil- MP – FO Test, 1.250W" 
    /// </summary>
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC1a : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// to get test data
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Create public property of common class instance member
        /// </summary>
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
        /// <summary>
        /// Peak FO temperature of each run, keyed by the icount value of that run. Keys stay unique
        /// because icount is incremented before each Add.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter incremented on every RunFODtestCase call. It is appended to TestId to name
        /// each run's signal capture, and ValidateTest reuses it to address the latest capture.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed unchanged to both message waits in RunFODtestCase.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Constructor to initialize the class
        /// </summary>
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC1a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Function to execute test case, the return value shows Pass/Fail status of test case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Stays false on every path; the verdict is reported through TestResultObject instead.
            bool status = false;

            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // The temperature stream must be on before RunFODtestCase runs, since that method
                // only proceeds when TemperatureStreamEnable and TemperatureDataEnabled are both
                // set.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;

                DialogResult tempres = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux."
                , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply fod_rep = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on BSUT along with centered FOD",
                     "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                    if (fod_rep.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Scales the load linearly from potential power using integer arithmetic,
                        // so the fraction is dropped, e.g. potential power 15 gives 1250 mA and 10
                        // gives 12500/15 = 833 mA.
                        int RunTimeCurrent = ((1250 * ModuleHelper.PotentialPowerValue) / 15);
                        // The result is written into TestResultObject by RunFOD; 60 is the
                        // temperature limit passed to it.
                        RunFOD(RunTimeCurrent, testCase.TestResultObject, 60, CoilType.MP3);
                    }

                }

                // Turned off only after RunFOD has returned, whatever verdict it reached.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                // When the IsFODSCSTest property is set, the eload is put back into TPTD_Coil mode
                // after the test.
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.IsFODSCSTest))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.TPTD_Coil);
            }
            else
            {
                // Base stations with any profile other than EPP are marked PASS with a
                // not-applicable description, and no measurement is taken.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.", -1);
            }
            return status;
        }

        /// <summary>
        /// Function to execute and validate test. result. Returns Pass/Fail based on spec limit given in Microsoft Excel file. 
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool status = false;
            try
            {
                // Passes the latest run's capture name, TestId plus the current icount, together
                // with the plain TestId. This only refers to the right capture after RunFOD has
                // run. Any exception is logged and the method still returns false.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return status;
        }

        /// <summary>
        /// Function to run Test
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            double runTestDuration;

            double detachCurrent;

            bool status = false;

            try
            {
                // Each pass does one run. The loop ends on a recorded verdict, or it repeats with
                // a reduced dmaxcurrent_mA after an early power cutoff that the user confirms
                // through CoolDownFOD.
                while (true)
                {
                    runTestDuration = 0;
                    detachCurrent = 0;
                    // A false return means the run was never carried out. This happens when the
                    // temperature stream or temperature data was unavailable, or when the
                    // force-stop or skip flag was already set, and it is reported as SKIPPED
                    // below.
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out runTestDuration, out detachCurrent, maxtemp))
                    {
                        // The global flags are checked in priority order: force stop gives abort,
                        // max temperature gives fail, and digital ping retries give skipped. The
                        // last two flags are cleared so they do not affect a later test.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.STS_ABORT);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            status = false;
                            break;
                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)", -1);
                            status = false;
                            break;
                        }

                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.SKIPPED);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                            status = false;
                            break;
                        }
                        // A positive duration below 550 counts as the transmitter cutting power
                        // early. A zero duration, or one of 550 or more, goes straight to the
                        // temperature verdict in the else branch.
                        if (runTestDuration > 0 && runTestDuration < 550)
                        {
                            DialogResult res = DialogResult.None;
                            // A cool-down prompt is shown only when the cutoff happened above 400
                            // mA. The -1 that RunFODtestCase sets for a TPTD_Coil assertion also
                            // skips the prompt.
                            if (detachCurrent > 400)
                                res = CoolDownFOD(detachCurrent);
                            else res = DialogResult.OK;
                            if (res == DialogResult.OK)
                            {
                                // At or below 400 mA the run is judged as final. Above it, the
                                // next run's maximum current becomes detachCurrent - 50, clamped
                                // to at least 400. For example, a detach current of 700 gives 650,
                                // and 430 gives 380, which is raised to 400.
                                if (detachCurrent <= 400)
                                {
                                    // Takes the maximum over all runs so far, not just the last
                                    // one. For example, runs {1: 48.2, 2: 55.1} give 55.1 "in run
                                    // 2", which passes against a limit of 60. FirstOrDefault
                                    // reports the first run holding that value.
                                    double itempvaluesmax = itempvalues.Values.Max();
                                    if (itempvaluesmax <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc($"FO reached Max temperature of :" + itempvaluesmax.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == itempvaluesmax).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + itempvaluesmax.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == itempvaluesmax).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]", -1);

                                    }

                                    // The peak temperature is recorded as a measurement on the
                                    // pass path and the fail path alike.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "",
                              itempvaluesmax.ToString(), Measurement_Unit.deg, "None"));
                                    return status;
                                }
                                else
                                dmaxcurrent_mA = (int)(detachCurrent - 50) < 400 ? 400 : (int)(detachCurrent - 50);
                            }
                            else
                            {
                                // Cancel in the cool-down prompt ends the test as aborted, with no
                                // temperature measurement recorded.
                                qITestResult.UpdateTestResult(TestResult.STS_ABORT);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return status;
                            }
                        }
                        else
                        {
                            double itempvaluesmax = itempvalues.Values.Max();
                            if (itempvaluesmax <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc($"FO reached Max temperature of :" + itempvaluesmax.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == itempvaluesmax).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + itempvaluesmax.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == itempvaluesmax).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]", -1);

                            }

                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "",
                      itempvaluesmax.ToString(), Measurement_Unit.deg, "None"));
                            return status;
                        }



                    }
                    else
                    {
                        // Returned when RunFODtestCase could not run.
                        qITestResult.UpdateTestResult(TestResult.SKIPPED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    testCase.TestId + " -> ValidateTest()" + ex);
                // Any exception in the loop, for example from the calls into the tester, ends the
                // test as aborted.
                qITestResult.UpdateTestResult(TestResult.STS_ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }

            return status;
        }

        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil,
            out double TestDuration, out double detachCurrent, int maxTemp)
        {
            // True only when the temperature stream was available and the run was carried out; the
            // outputs are then meaningful.
            bool stataus = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early returns, so a skipped call still uses up a run number.
            icount++;
            // Both early returns happen before Start_Service, so no capture is left open.
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;


            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, $"FOD test case : Start: Max current: {dmaxcurrent_mA} mA");
            List<MeasurementChannels> mc1 = new List<MeasurementChannels> { MeasurementChannels.I_HB, MeasurementChannels.V_HB,
                MeasurementChannels.I_AMB, MeasurementChannels.V_AMB, MeasurementChannels.Power_HB, MeasurementChannels.Power_AMB};

            // The data manager is cleared before each capture, so the max temperature read later
            // belongs to this run only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // Start Capturing Data
            m_ObjComm.Start_Service(testCase.TestId + icount.ToString(), mc1, true, 95);
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable
                    && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                stataus = true;
                // The coil must be off the base station while the tester is cleared and
                // configured; it is placed back only after the test has started.
                m_ObjComm.ShowMessage_Place_and_remove("Remove " + coil + " Coil from base Station and click Ok.",
                    ModuleHelper.AppName, MessageBoxButtons.OK, true);
                m_ObjComm.objTester.ClearPrevTestCase();
                m_ObjComm.objTester.CoilSelection(coil, true);
                int rectified_voltage_mV = 12000;
                m_ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                Thread.Sleep(20);
                m_ObjComm.objTester.ConfigureRectifiedVolt(rectified_voltage_mV);
                m_ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                m_ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                QIHelper.IsFODTestEnabled = true;
                // Set on the controller before StartTestCase, so that the foreign object test
                // starts with this duration.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                m_ObjComm.StartTestCase(29, 1, coil, true); //FOREIGN_OBJECT_TEST

                // The three-range offset list is chosen by potential power, with values above 10
                // taking the first set.
                if (ModuleHelper.PotentialPowerValue > 10)
                {
                    m_ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double> { 0, 0, 0 });

                }
                else
                {
                    m_ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double> { 0, 0, 0 });

                }
                m_ObjComm.ShowMessage_Place_and_remove("Place " + coil + " Coil on base Station along with FOD and click Ok.",
                    ModuleHelper.AppName, MessageBoxButtons.OK, false);

                // To get max temprature reached.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // First wait, bounded by the ten-minute timing parameter. Only this wait gets the
                // expected Power_Signal_Start status from AddStatusMsgs.
                m_ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, m_ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount
                    , AddStatusMsgs(), maxTemp, 60);
                // The second wait runs only while power transfer is still in progress: the last Qi
                // message is Power_Signal_Start, no FOD skip status was asserted, and the max
                // temperature was not reached.
                if (m_ObjComm.m_StrmSrv.QiMsgList.Any() && m_ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.Power_Signal_Start
                     && m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => (x.testStatus == TestStatus.FOD_Skip_MaxTemp_reached)) == null
                    && m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => (x.testStatus == TestStatus.FOD_Skip)) == null
                    && !ModuleHelper.fodReachedMaxTemp)
                {
                    var tgList = ModuleHelper.updatePhasestoList(m_ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Foreign_Object_Detection);
                    var tgLatest = tgList.Last().qIMsgs;
                    // Time already spent in the latest Foreign_Object_Detection phase, from its
                    // first message start to its last message stop.
                    double timeeleftcalcTime = tgLatest.Last().dStopTime - tgLatest.First().dStartTime;
                    int timeLeftTilltime = 0;
                    // The remainder of the ten-minute window is waited out, plus 10. If the
                    // elapsed time already meets or exceeds the window, timeLeftTilltime stays 0
                    // and the wait is just 10.
                    if (timeeleftcalcTime < m_ObjComm.QITimingParameters._10_MinutesDelay)
                        timeLeftTilltime = m_ObjComm.QITimingParameters._10_MinutesDelay - (int)timeeleftcalcTime;
                    m_ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, timeLeftTilltime + 10, iFWmsgCount, null, maxTemp, 60);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double itempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // This Add throws if icount repeats, which cannot happen because icount is
                // incremented on every call.
                itempvalues.Add(icount, itempvalue);

                var end_FOD = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => (x.testStatus == TestStatus.FOD_Skip));
                var start_FFpower = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => (x.testStatus == TestStatus.PowerSignalStart));
                // When both a FOD_Skip and a PowerSignalStart assertion exist, the duration runs
                // from the end of power start to the skip. The detach current is the EloadValue of
                // the nearest ELOAD_ASSERTION before the skip, scanning down to index 1. If none
                // is found it stays 0.
                if (end_FOD != null && start_FFpower != null)
                {
                    TestDuration = end_FOD.dStartTime - start_FFpower.dStopTime;
                    for (int i = end_FOD.iMsgInd - 1; i > 0; i--)
                    {
                        if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // With no skip, the detach current defaults to the configured maximum. If
                    // power did start, the duration runs to the last Qi message, and the detach
                    // current comes from the latest ELOAD_ASSERTION.
                    detachCurrent = dmaxcurrent_mA;
                    if (start_FFpower != null)
                    {
                        TestDuration = m_ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - start_FFpower.dStartTime;
                        bool add = false;
                        for (int i = m_ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.TPTD_Coil)
                                    add = true;
                                else
                                    add = false;
                                break;
                            }
                        }
                        // When that latest assertion was in TPTD_Coil mode, detachCurrent becomes
                        // -1. RunFOD then treats the run as final without a cool-down.
                        if (add)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // The stream or data was off, so the run is reported as not executed. The capture
                // is still stopped below.
                detachCurrent = dmaxcurrent_mA;
                stataus = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            // Stops the capture started under the same TestId plus icount name.
            m_ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return stataus;
        }

        /// <summary>
        /// Enables the thermomux if temperature data is off, so the FOD temperature can be watched
        /// while cooling. It then asks the user to wait for ambient temperature. OK makes RunFOD
        /// retry at a lower load, and Cancel aborts the test.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                m_ObjComm.objTester.ConfigureThermoMux(true);

            result = m_ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
                "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return result;
        }

        /// <summary>
        /// Builds the expected-status list for the first message wait: one Power_Signal_Start
        /// element, with texts for when communication has and has not been established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listOfStatusMsgs = new List<StatusMessageElement>();

            StatusMessageElement establComm = new StatusMessageElement(MsgType.Power_Signal_Start, false, 1, MsgDecodedEnum.null_powerON);
            establComm.strReceivedExpData = "Tester established Communication with BSUT.";
            establComm.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            listOfStatusMsgs.Add(establComm);
            return new StatusMessage(listOfStatusMsgs, 1);
        }

    }
}
