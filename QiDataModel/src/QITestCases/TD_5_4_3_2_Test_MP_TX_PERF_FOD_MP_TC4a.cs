/*
 * Runs a Qi foreign-object thermal test on an EPP base station. The test powers a reference
 * receiver coil next to a foreign object, records the object's peak temperature over one or more
 * runs, and grades the highest reading against a 60 °C limit. ExecuteTestcase prompts the operator
 * and calls RunFOD, which calls RunFODtestCase once per run. Each run starts a named capture
 * stream, configures the tester load and waits for the power session. It then works out how long
 * power lasted and at what load current the transmitter cut off. If power ended early above 400
 * mA, RunFOD asks for a cool-down through CoolDownFOD and retries at a lower current. The run
 * counter and the per-run temperature dictionary live on the instance, so repeated executions keep
 * adding to them.
 */
using TelroTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;


namespace QiDataModel.QITestCases
{
    /// <summary>
    /// testCase must be set before ExecuteTestcase or RunFODtestCase runs, because both use it for
    /// the test id and the result object.
    /// </summary>
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC4a:iTestCase
    {
        /// <summary>
        /// Shared tester link that drives the tester, owns the stream service whose message lists
        /// are read after each run, and collects measurements.
        /// </summary>
        private global::QiDataModel.QI_TesterCommCfg m_ObjComm = null;
        private global::QiDataModel.TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Peak object temperature per run, keyed by that run's icount; RunFOD grades the maximum
        /// over all entries, so earlier runs in a retry sequence still count.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter that suffixes capture names and keys itempvalues.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed unchanged to both message waits; no method here changes it.
        /// </summary>
        int iFWmsgCount = 0;

        #region Public Properties
        public global::QiDataModel.TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public global::QiDataModel.QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        #endregion

        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC4a()
        {
            m_ObjComm = QiDataModel.QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        public Boolean ExecuteTestcase()
        {
            bool isSuccessful = false;
            // Other profiles skip the whole sequence and are recorded as PASS with a
            // not-applicable note.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // RunFODtestCase attempts a run only when both TemperatureStreamEnable and
                // TemperatureDataEnabled are set, so streaming is switched on first.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;


                int index = 0;
                  DialogResult d =  FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                                              ModuleHelper.AppName,MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // An unselected case skips the prompt and the runs but still has streaming
                // switched off below.
                if (testCase.TestResultObject.m_IsSelected)
                {

                    WebUIMessageReply response = FWAppObj.FWHost.ShowMessage("Please place TPR#MP3 on BSUT along with Offset FOD", "", "",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                    if (response.ResponseButton == ResponseButton.OK)
                    {

                        ModuleHelper.IsSkip_testCase = false;
                        // Scales the maximum load at 1250 mA per 15 units of potential power: 15
                        // gives 1250, and 10 gives 12500 / 15 = 833 after integer division.
                        int dmaxcurrent_mA = (1250 * ModuleHelper.PotentialPowerValue) / 15;
                        // 60 is the temperature limit in °C, used both for grading and inside the
                        // message waits.
                        RunFOD(dmaxcurrent_mA, testCase.TestResultObject, 60, CoilType.MP_TC4);

                    }

                }

                // Streaming is switched off whatever the outcome of the runs.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                // On a STOP request, the FOD load is set to MPLE mode through the tester before
                // returning.
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.STOP) == true)
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.MPLE);


            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc($"Test case is only applicable to EPP BSUT's.");
            }

            return isSuccessful;
        }

        public Boolean ValidateTest()
        {
            Boolean bval = false;
            try
            {
                // Renames the last capture from the latest run's stream name (TestId plus icount)
                // to the bare TestId; failures are only logged.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);

            }


            return bval;

        }

        /// <summary>
        /// Loops run by run until a result is written. A failed run gives ERROR, and stop flags are
        /// checked next. An early cut-off above 400 mA leads to a cool-down prompt and a retry at
        /// lower current. Any other outcome grades the peak temperature against maxtemp.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool ret = false;
            try
            {

                do
                {
                    //Initialize
                    
                    double TestDuration_numeric = 0;
                    double detachCurrent = 0;

                    // Every false return, including the early force-stop and skip exits, is
                    // reported as a thermomux ERROR below.
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out TestDuration_numeric, out detachCurrent, maxtemp))
                    {

                    
                        if (ModuleHelper.ForceStoptestCase)
                        {

                            qITestResult.UpdateTestResult(TestResult.TestCaseStopped);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }

                        // The flag is cleared here so a later evaluation does not see a stale
                        // over-temperature.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {

                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)"
                                                        , FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }

                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }

                        // Treats a positive duration under 550 as an early cut-off; zero (no IMDET
                        // assertion found) or 550 and above goes straight to grading.
                        if (TestDuration_numeric > 0 && TestDuration_numeric < 550)
                        {

                            DialogResult dialogResult = DialogResult.None;
                            // Above 400 mA the object has to cool before a retry; at or below 400
                            // mA no retry follows, so OK is assumed and grading runs.
                            if (detachCurrent > 400)
                                dialogResult = CoolDownFOD(detachCurrent);
                            else
                                dialogResult = DialogResult.OK;



                            if (dialogResult == DialogResult.OK)
                            {

                                // This also covers the -1 that RunFODtestCase reports for an MPLE
                                // load reading, so that case is graded without a retry.
                                if (detachCurrent <= 400)
                                {
                                    // Max would throw on an empty dictionary, but every true
                                    // return from RunFODtestCase has added an entry first.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // The run reported is the key of an entry whose value
                                        // equals the maximum.
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()
                                            + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()
                                            + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    // The peak is recorded as a Temperature measurement in °C
                                    // whether the case passed or failed.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.degC));

                                    return ret;
                                }

                                // Retries 50 mA below the cut-off, with a floor of 400: a cut-off
                                // at 900 gives 850, and one at 430 gives 380, raised to 400.
                                dmaxcurrent_mA = (int)(detachCurrent - 50);
                                if (dmaxcurrent_mA > 400)
                                {
                                }
                                else
                                {
                                    dmaxcurrent_mA = 400;
                                }

                            }
                            else
                            {
                                // Cancel on the cool-down prompt stops the case without grading
                                // any temperature.
                                qITestResult.UpdateTestResult(TestResult.TestCaseStopped);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return ret;
                            }

                        }
                        else
                        {
                            // Outside the early-cut-off window, the peak over all runs so far is
                            // graded the same way.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()
                                    + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()
                                    + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }

                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.degC));

                            return ret;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        // Leaves the loop with ret still false.
                        break;
                    }
                } while (true);
            }
            catch (Exception e)
            {
                // Exceptions from any run or tester call end up here, and the case is marked
                // stopped rather than graded.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + e);
                qITestResult.UpdateTestResult(TestResult.TestCaseStopped);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }

            return ret;
        }

        /// <summary>
        /// Performs one powered run at the given maximum load and returns through out parameters
        /// how long power lasted and the load current at cut-off. It returns true only when
        /// temperature data was available. Once started, the capture stream is stopped in finally
        /// even if an exception escapes.
        /// </summary>
        public Boolean RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {

            bool ret = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Counted before the stop and skip checks, so an aborted call still advances the run
            // number.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;

            AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");


            // The stream captures four measurement channels and both TDC1000 temperatures.
            List<MeasurementChannels> objmcc = new List<MeasurementChannels>() {MeasurementChannels.CH1, MeasurementChannels.CH2, MeasurementChannels.CH3,MeasurementChannels.CH4,
                        MeasurementChannels.TDC1000_T1,MeasurementChannels.TDC1000_T2};

            // The real-time data is reset before the named stream TestId plus icount starts.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), objmcc, true, 95);
            try
            {

            // Without both temperature flags, no run is attempted; detachCurrent falls back to the
            // requested current and false is returned.
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable
                && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {

                ret = true;
                // The coil must be off the base station while the tester is reconfigured;
                // placement is requested only after the test case starts.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.",
                                                                                                ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                int rvoltage_mv = 12000;
                // Order used: coil, reference Q factor, a 20 ms pause, a 12000 mV rectified
                // target, then load limits between 50 mA and dmaxcurrent_mA.
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRectifiedVolt(rvoltage_mv);

                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.000);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.00);

                QIHelper.IsFODTestEnabled = true;
                // The controller FOD duration is set before StartTestCase.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, coil, true, false, false);

                // Above 10 units of potential power the offsets are 705 on all three ranges;
                // otherwise they are 470.
                if (ModuleHelper.PotentialPowerValue > 10)
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
                else
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });

                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.",
                                                                                              ModuleHelper.AppName, MessageBoxButtons.OK, false);


                // Peak tracking stays on only from placement until after the waits, so
                // MaxTemperatureValue covers the powered period.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                // First wait, bounded by _10_MinutesDelay, reporting COMM progress through
                // AddStatusMsgs and watching maxTemp.
                ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount,
                AddStatusMsgs(), maxTemp, 60);
                // If the session still ends in communication with no over-temperature or LONG_FOD
                // assertion, power is still flowing, so the run is extended.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.COMM &&
                                   ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_EXCEEDED_MAXTEMP) == null
                                   && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.LONG_FOD) == null
                                   && ModuleHelper.fodReachedMaxTemp == false)
                {

                    // Last() throws if no PHM phase was found; RunFOD's catch then marks the case
                    // stopped.
                    var str = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.PHM).Last();

                    List<QIMsg> objMsgs = str.qIMsgs;

                    // Measured from the first message's start to the last one's stop. A phase of
                    // 120.8 against a delay D waits D - 120 + 10 more.
                    double phaseDuration = objMsgs.Last().dStopTime - objMsgs.First().dStartTime;
                    int delay = 0;

                    if (phaseDuration < ObjComm.QITimingParameters._10_MinutesDelay)
                        delay = ObjComm.QITimingParameters._10_MinutesDelay - (int)phaseDuration;

                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, delay + 10, iFWmsgCount, null, maxTemp, 60);

                }





                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double MaxTemperatureValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;

                // icount differs on every call, so Add never meets a duplicate key.
                itempvalues.Add(icount, MaxTemperatureValue);

                AssersionMsg aMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.LONG_FOD);
                AssersionMsg aMsg_start = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.IMDET);


                // With both assertions, duration runs from the end of IMDET to the start of
                // LONG_FOD. The cut-off current comes from the nearest
                // FIRST_ALLOWED_FULL_LOADCURRENT before LONG_FOD, using iMsgInd as the list index
                // and scanning down to index 1.
                if (aMsg != null && aMsg_start != null)
                {
                    TestDuration = aMsg.dStartTime - aMsg_start.dStopTime;
                    for (int i = aMsg.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FIRST_ALLOWED_FULL_LOADCURRENT)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }

                    }

                }
                else
                {
                    // Without LONG_FOD, the requested current is the default; with IMDET, duration
                    // runs to the stop of the last Qi message, and the current comes from the
                    // latest FIRST_ALLOWED_FULL_LOADCURRENT entry.
                    detachCurrent = dmaxcurrent_mA;

                    if (aMsg_start != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - aMsg_start.dStartTime;

                        bool addScreenShot = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FIRST_ALLOWED_FULL_LOADCURRENT)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.MPLE)
                                    addScreenShot = true;
                                else
                                    addScreenShot = false;

                                break;
                            }
                        }

                        // dmaxcurrent_mA is a by-value parameter, so only the -1 in detachCurrent
                        // reaches RunFOD.
                        if (addScreenShot)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }

                    }
                }

                if (dmaxcurrent_mA <= 400 & ret)
                {
                    if (TestDuration < 550)
                    {
                        int delay = 550 - (int)TestDuration;

                    }
                }


            }

            else
            {
                detachCurrent = dmaxcurrent_mA;
                ret = false;
            }
            }
            finally
            {
                // The stream is stopped under the same name Start_Service received.
                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            }
            return ret;


        }

        /// <summary>
        /// Switches the thermomux on when temperature data is off, then asks the operator to wait
        /// until the object reaches ambient. OK leads to a retry in RunFOD and Cancel stops the
        /// case. "#0.###" shows 812.5 as 812.5 and 812.0 as 812.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult DR = DialogResult.Cancel;
            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);


            DR = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
                   "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);


            return DR;
        }

        /// <summary>
        /// Builds the status message for the first wait: a single COMM element, with texts for when
        /// communication with the base station has or has not been established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ls = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.COMM, false, 1, MsgDecodedEnum.OK_RECEIVED);
            sme.strReceivedExpData = "Tester established Communication with BSUT.";
            sme.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            ls.Add(sme);
            var str = new StatusMessage(ls);
            return str;
        }


    }





}
