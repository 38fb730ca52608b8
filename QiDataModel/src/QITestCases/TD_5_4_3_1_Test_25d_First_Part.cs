/*
 * Runs a foreign-object heating test on a base station. It prompts the operator to set up the
 * thermomux probes and a foil object, then drives the tester at a falling maximum load, and judges
 * the highest temperature recorded across runs against a limit. ExecuteTestcase calls RunFOD,
 * which loops over RunFODtestCase. Each run starts a named capture service, configures the tester
 * load, waits for status messages, stores its peak temperature in itempvalues keyed by the run
 * counter, and reports a duration and the load current at which power was removed. CoolDownFOD
 * pauses between runs, and ValidateTest afterwards renames the last capture using the same
 * counter, so it must follow the runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// State carried between calls is the run counter and the per-run peak temperatures; neither is
    /// cleared between ExecuteTestcase calls on the same instance.
    /// </summary>
    public class TD_5_4_3_1_Test_25d_First_Part : iTestCase
    {
        #region "Data Members"
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Get or Set the Comm Config Object
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Passed as the starting message count to each waitforvalidMsgsFOD call; it is reset to 0
        /// in the constructor and at each ExecuteTestcase and not changed elsewhere here.
        /// </summary>
        private int iFWmsgCount = 0;
        #endregion
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, even one that
        /// returns early, so it numbers both the capture services and the itempvalues keys and no
        /// two runs share a key.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Peak temperature per run, keyed by icount; the verdict in RunFOD takes the maximum over
        /// every entry, including runs from earlier ExecuteTestcase calls on this instance.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_5_4_3_1_Test_25d_First_Part()
        {
            iFWmsgCount = 0;
            // Shared tester communication object; all tester configuration, capture services and
            // message lists below go through it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retvalue = false;

            // Streaming must be on before RunFODtestCase, which returns false, and so ends the
            // loop, when the stream is not enabled and delivering data.
            iFWmsgCount = 0;
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux."
            , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                    return false;

                dr = FWAppObj.FWHost.ShowMessage("Please place FOD Aluminium Foil (FOD#3) on Base Station then click Ok.", ModuleHelper.AppName,
                                                          MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (dr == DialogResult.OK)
                {
                    // Cleared because RunFODtestCase returns false at once while the skip flag is
                    // set.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts at a 1000 mA maximum load with an 80 °C limit; the verdict is written
                    // into TestResultObject rather than returned.
                    RunFOD(1000, testCase.TestResultObject, 80);
                }
            }
            // Streaming is switched off, then, when the property is set, the load is handed back
            // to firmware FOD mode.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QiControllerBFW_Version))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.FWFOD);
            // retvalue is never set, so the method returns false; the outcome is read from the
            // test result object.
            return retvalue;
        }
        /// <summary>
        /// Each loop pass is one run: it either ends with a verdict or lowers the maximum load and
        /// repeats, so the load steps down until the cut-off is 50 mA or less, the duration falls
        /// outside the checked range, or the operator cancels the cool-down.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            double temTempMaxVal, disconnectCurrentVal;
            bool retVal = false;
            try
            {

                while (true)
                {
                    temTempMaxVal = 0; disconnectCurrentVal = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, out temTempMaxVal, out disconnectCurrentVal, maxtemp))
                    {
                        // These flag checks precede any use of the run's numbers; the
                        // max-temperature and ping-retry flags are reset here so they don't carry
                        // into later tests.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.TIMEOUT);
                            qITestResult.UpdateTestDesc(string.Format("unable to run complete Test case."), -1);
                            return false;

                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                            return false;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.CUSTOM_1);
                            qITestResult.UpdateTestDesc(string.Format("Digital Ping Retries Exceeded"), -1);
                            return false;
                        }
                        // The 550 bound comes from the out value that RunFODtestCase fills with
                        // the test duration, not a temperature; a duration outside (0, 550) goes
                        // to the else branch and is judged at once against maxtemp.
                        if (temTempMaxVal > 0 && temTempMaxVal < 550)
                        {
                            DialogResult dres = DialogResult.None;
                            // A cut-off above 50 mA leads to a cool-down prompt and a retry at a
                            // lower load; at 50 mA or below, including the -1 reported in firmware
                            // FOD mode or 0 when no load assertion was found, no cool-down is
                            // asked.
                            if (disconnectCurrentVal > 50)
                                dres = CoolDownFOD(disconnectCurrentVal);
                            else
                                dres = DialogResult.OK;
                            if (dres == DialogResult.OK)
                            {
                                if (disconnectCurrentVal <= 50)
                                {
                                    // itempvalues holds at least this run's entry, because
                                    // RunFODtestCase returns true only after adding it;
                                    // FirstOrDefault reports the earliest run with that peak.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() +
                                            ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() +
                                           ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    // The measurement recorded is the peak across all runs, not
                                    // only the last one.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DEGC, "None"));
                                    return retVal;

                                }
                                else
                                {
                                    // The next run's maximum load is 50 mA below the cut-off,
                                    // floored at 50: a cut-off of 1000 gives 950, while 80 gives
                                    // 30, which is raised to 50.
                                    dmaxcurrent_mA = (int)(disconnectCurrentVal - 50);
                                    if (!(dmaxcurrent_mA > 50))
                                        dmaxcurrent_mA = 50;

                                }

                            }
                            else
                            {
                                // Cancel, or any other non-OK result at the cool-down prompt, ends
                                // the test as TIMEOUT.
                                qITestResult.UpdateTestResult(TestResult.TIMEOUT);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return retVal;
                            }
                        }
                        else
                        {
                            // Reached for example with a duration of 0, which happens when no
                            // STARTED assertion was found, so no cool-down or retry takes place.
                            double dmaxtemp = itempvalues.Values.Max();
                            // This branch judges against maxtemp, the limit the message quotes.
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() +
                                    ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() +
                                    ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DEGC, "None"));
                            return retVal;
                        }



                    }
                    else
                    {
                        // RunFODtestCase returns false on force stop, on skip or when temperature
                        // data is unavailable; all three are reported with this thermomux message.
                        qITestResult.UpdateTestResult(TestResult.CUSTOM_1);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception escaping a run, such as Last() on an empty phase or message list,
                // lands here; retVal stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.TIMEOUT);
                qITestResult.UpdateTestDesc(string.Format("unable to run complete Test case."), -1);
            }
            return retVal;
        }
        /// <summary>
        /// Performs one run and reports, through the out values, a duration and the load current
        /// last asserted before power was removed; the return value only says whether the run went
        /// ahead with temperature data.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool retFlag = false;
            // Outputs are zeroed before the early returns, which leave the capture service
            // unstarted.
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> mChannels = new List<MeasurementChannels>() { MeasurementChannels.BSU_IOUT, MeasurementChannels.BSU_VRECT, MeasurementChannels.BSU_VOUT, MeasurementChannels.EXT_TEMP2, MeasurementChannels.StandaloneTester_IOUT, MeasurementChannels.StandaloneTester_VOUT };

            // The data manager is reset before Start_Service so this run's peak starts fresh; the
            // name testId+icount must match the Stop_Service call in finally and ValidateTest's
            // rename.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), mChannels, true, 495);

            try
            {
            // Without both flags the run returns false and detachCurrent falls back to the
            // configured maximum load.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                retFlag = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);

                // Setup order: clear the previous case, select the FOD coil, then set RPP, the
                // 5000 rectified voltage, this run's maximum load and a 50 mA minimum load.
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.FOD_TESTCASE, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);

                // The global FOD settings are set before StartTestCase so they apply to this run.
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.FOD_TESTCASE, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);

                // Peak tracking is on only during the waits; the value is read back afterwards and
                // stored under this run's number.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // The first wait expects the FOD status element from AddStatusMsgs_A and lasts up
                // to the ten-minute delay.
                this.ObjComm.waitforvalidMsgsFOD(10/*10 acquisition phase*/, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount,
                    AddStatusMsgs_A(), maxTemp);
                // When the run is still in FOD status, with no PASSED or FAILED assertion and no
                // temperature trip, the ending phase is topped up to the ten-minute window by a
                // second wait.
                if (m_ObjComm.m_StrmSrv.QiMsgList.Any() && m_ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.FOD_STATUS_MSG &&
                    m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PASSED) == null &&
                    m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAILED) == null &&
                    !ModuleHelper.fodReachedMaxTemp
                    )
                {
                    var fodphasecontrolslist = ModuleHelper.updatePhasestoList(this.ObjComm.GetupdatedQImsgs());

                    // Takes the last ENDING phase; Last() throws if no ENDING phase was recorded,
                    // and the outer catch in RunFOD logs it and reports the test as not completed.
                    var Endingmsgs = fodphasecontrolslist.FindAll(x => x.PhaseType == Phase_Type.ENDING).Last().qIMsgs;
                    // Example: if the delay were 600 and the last ending phase spanned 450, idelay
                    // becomes 150 and the second wait is 160; an ending phase at least as long as
                    // the delay gives a wait of 10.
                    var endingtime = Endingmsgs.Last().dStopTime - Endingmsgs.First().dStartTime;
                    int idelay = 0;
                    if (endingtime < ObjComm.QITimingParameters._10_MinutesDelay)
                        idelay = ObjComm.QITimingParameters._10_MinutesDelay - (int)endingtime;
                    ObjComm.waitforvalidMsgsFOD(10, idelay + 10, iFWmsgCount, null, maxTemp);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double dmaxvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(icount, dmaxvalue);
                var failstatus = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAILED);
                // passstatus holds the STARTED assertion, which marks where the run's timing
                // begins.
                var passstatus = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.STARTED);
                if (failstatus != null && passstatus != null)
                {
                    // Duration runs from the end of STARTED to the start of FAILED; the backward
                    // scan from the message before the failure takes the nearest load assertion,
                    // stops above index 0, and leaves detachCurrent at 0 if none is found.
                    TestDuration = failstatus.dStartTime - passstatus.dStopTime;
                    for (int iMsg_ind = failstatus.iMsgInd - 1; iMsg_ind > 0; iMsg_ind--)
                    {

                        if (m_ObjComm.m_StrmSrv.FWAserMsgList[iMsg_ind].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[iMsg_ind].EloadValue;
                            break;
                        }

                    }
                }
                else
                {
                    // With no failure, detachCurrent defaults to the maximum load, so a run
                    // lasting under 550 goes on to cool-down and a retry 50 mA lower; if STARTED
                    // is also missing, the duration stays 0 and RunFOD judges at once.
                    detachCurrent = dmaxcurrent_mA;
                    if (passstatus != null)
                    {
                        TestDuration = m_ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - passstatus.dStartTime;
                        bool isFODFWAvailable = false;
                        for (int iMsg_ind = m_ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; iMsg_ind > 0; iMsg_ind--)
                        {

                            if (m_ObjComm.m_StrmSrv.FWAserMsgList[iMsg_ind].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[iMsg_ind].EloadValue;
                                if (m_ObjComm.m_StrmSrv.FWAserMsgList[iMsg_ind].eloadMode == EloadMode.FWFOD)
                                    isFODFWAvailable = true;
                                else
                                    isFODFWAvailable = false;
                                break;
                            }

                        }
                        // When the latest load assertion is in firmware FOD mode, detachCurrent
                        // becomes -1, which RunFOD treats as at or below 50 mA and judges the
                        // temperature.
                        if (isFODFWAvailable)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                retFlag = false;
            }
            }
            finally
            {
                // Runs even when an exception escapes, so the capture service started above is
                // stopped under the same name.
                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            }
            return retFlag;
        }

        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dres = DialogResult.Cancel;
            // The thermomux is switched back on if its data has stopped, so temperature stays
            // available while the object cools.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            // OK leads RunFOD to retry at the lowered load; Cancel aborts the test.
            dres = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
            MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return dres;
        }
        /// <summary>
        /// Renames the last run's capture, named by the test id and the final icount, to the bare
        /// test id; errors are only logged, and the result is always false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bret = false;
            try
            {

                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bret;

        }

        /// <summary>
        /// Builds the expectation for the first FOD wait: one FOD status message, with operator
        /// texts for when communication is or is not established.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> obj = new List<StatusMessageElement>();
            StatusMessageElement stat1 = new StatusMessageElement(MsgType.FOD_STATUS_MSG, false, 1, MsgDecodedEnum.CommEstablished_1, null);
            stat1.strReceivedExpData = "Tester established Communication with BSUT.";
            stat1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            obj.Add(stat1);

            StatusMessage objStatus = new StatusMessage(obj, 1);
            return objStatus;
        }
    }
}
