/*
 * Runs a foreign-object heating test on EPP base stations, one or more times, and grades the
 * hottest temperature seen against a limit. ExecuteTestcase prompts the operator to set up, then
 * hands over to RunFOD. RunFOD calls RunFODtestCase in a loop. Each run configures the tester
 * load, waits for power transfer with the foreign object in place, and stores that run's peak
 * temperature in itempvalues, keyed by the icount run number. From the duration and cut-off
 * current a run returns, RunFOD either grades the result or lowers the maximum load after a
 * cool-down prompt and runs again. ModuleHelper flags (ForceStoptestCase, fodReachedMaxTemp,
 * DigitalPingMaxRetry, IsSkip_testCase) are shared with the message-wait code and decide early
 * exits.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// One instance keeps its run counter and per-run temperatures for its whole lifetime, so
    /// repeated executions on the same instance add to the same dictionary.
    /// </summary>
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC5 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Peak temperature of each run, keyed by run number; grading uses the maximum over every
        /// run so far, so a hotter earlier run at higher load still counts.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, including calls that
        /// return early; appended to TestId it names that run's signal capture and keys
        /// itempvalues, so keys never repeat within an instance.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Stays 0 in this class and is passed unchanged to both message waits.
        /// </summary>
        private int iFWmsgCount = 0;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC5()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            // Never set to true, so the method returns false on every path; the outcome is
            // reported only through TestResultObject.
            bool ret = false;
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // Must be on before RunFOD, because RunFODtestCase only performs a run when both
                // TemperatureStreamEnable and TemperatureDataEnabled are true, and otherwise
                // RunFOD records an ERROR.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                int SelectedGroup = 0;
                var resultPopUp = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                            ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    var result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place TPR#7 on BSUT along with Aluminium Ring FOD", String.Empty, String.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    if (result.ResponseButton == AppFrameWork.ResponseButton.OK)
                    {
                        // Must be cleared first because RunFODtestCase returns false at once while
                        // this flag is set.
                        ModuleHelper.IsSkip_testCase = false;
                        // Starts at a 1000 mA maximum load with a 60 °C limit on the special coil;
                        // RunFOD may lower the load on later runs.
                        RunFOD(1000, testCase.TestResultObject, 60, CoilType.V6SpecialCoil);
                    }
                }
                // Switched off whatever the outcome of the run, including when the case was not
                // selected.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem._performPowerOnReset))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.PingMode);
            }
            else
            {
                // Non-EPP profiles are not run at all and are reported as PASS with an explanatory
                // description.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.", -1);
            }
            return ret;
        }
        public bool ValidateTest()
        {
            bool ret = false;
            try
            {
                // Renames the capture of the most recent run, whose name is TestId plus the
                // current icount, as used by Start_Service and Stop_Service; any exception is only
                // logged, and the method always returns false.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, (testCase.TestId + " -> ValidateTest()" + (ex != null ? ex.ToString() : null)));
            }
            return ret;
        }
        /// <summary>
        /// Repeats runs until one of the branches writes a final result into qITestResult; returns
        /// false on every path, so callers must read qITestResult.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        { 
            bool res = false;
            try
            {
                // Only the load-reduction branch lets the loop go round again; every other branch
                // returns or breaks.
                while (true)
                {
                    // attachCurrent receives RunFODtestCase's first out value, which that method
                    // fills with TestDuration.
                    double attachCurrent = 0, detachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out attachCurrent, out detachCurrent, maxtemp))
                    {
                        // Stop conditions are checked in a fixed order: force stop, then
                        // over-temperature, then ping retries; each flag except force stop is
                        // reset after it is reported.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.Cancelled);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return res;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                            return res;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                            return false;
                        }
                        else if (attachCurrent > 0 && attachCurrent < 550)
                        {
                            DialogResult dialogResult = DialogResult.None;
                            // Above 400 mA the operator must confirm the object has cooled; at or
                            // below 400 the run is graded without a prompt.
                            if (detachCurrent > 400)
                                dialogResult = CoolDownFOD(detachCurrent);
                            else
                                dialogResult = DialogResult.OK;
                            if (dialogResult == DialogResult.OK)
                            {
                                if (detachCurrent <= 400)
                                {
                                    // Never empty here, because RunFODtestCase adds an entry on
                                    // every call that returns true.
                                    double dmaxtemp = itempvalues.Values.Max();

                                    // The check is inclusive: a peak of 60.0 with maxtemp 60
                                    // passes. "##.###" prints 45.12345 as "45.123", and the key of
                                    // the entry holding the peak gives the run number shown.
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + (dmaxtemp.ToString("##.###") + " °C in run" +
                                                itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <"
                                                + maxtemp.ToString() + " °C]"), -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + (dmaxtemp.ToString("##.###") + " °C in run" +
                                                                    itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <"
                                                                    + maxtemp.ToString() + " °C]"), -1);
                                    }

                                    // The overall peak, not the last run's value, is stored as the
                                    // Temperature measurement.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.Celesius, "None"));
                                    return res;
                                }
                                else
                                {
                                    // The next run's maximum load is 50 mA below the cut-off,
                                    // floored at 400: 900 gives 850, while 430 gives 380, which is
                                    // raised to 400.
                                    dmaxcurrent_mA = (int)detachCurrent - 50;
                                    if (dmaxcurrent_mA <= 400)
                                        dmaxcurrent_mA = 400;
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down prompt ends the case as Cancelled,
                                // without grading the temperatures gathered so far.
                                qITestResult.UpdateTestResult(TestResult.Cancelled);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return res;
                            }
                        }
                        else
                        {
                            // Grades the same way as the cool-down branch, without any prompt.
                            double dmaxtemp = itempvalues.Values.Max();

                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + (dmaxtemp.ToString("##.###") + " °C in run" +
                                        itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <"
                                        + maxtemp.ToString() + " °C]"), -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + (dmaxtemp.ToString("##.###") + " °C in run" +
                                        itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()+ ", Spec Limit is [ <"
                                        + maxtemp.ToString() + " °C]"), -1);
                            }

                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.Celesius, "None"));
                            return res;
                        }
                    }
                    else
                    {
                        // A false return also happens on force stop or skip, and those cases are
                        // reported with this same ERROR text.
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and the case is marked Cancelled; the result set before
                // the exception is overwritten.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, (testCase.TestId + " -> ValidateTest()" + (ex != null ? ex.ToString() : null)));
                qITestResult.UpdateTestResult(TestResult.Cancelled);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return res;
        }
        /// <summary>
        /// Performs one powered run at the given maximum load and returns true only when
        /// temperature data was available. The first out value is a duration and the second is the
        /// load current at which power was cut.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration,out double detachCurrent, int maxTemp)
        {
            bool ret = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            // Both early exits come before Start_Service, so there is no capture to stop.
            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;

            AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,"FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>() {  MeasurementChannels.IOUTOfTx,
                                                                                             MeasurementChannels.VRECTOfTx,
                                                                                             MeasurementChannels.IRECTOfTx,
                                                                                             MeasurementChannels.VOUTOfTx,
                                                                                             MeasurementChannels.Voltage,
                                                                                             MeasurementChannels.Current};

            // Cleared before each run so the temperature maximum and streams read later belong
            // only to this run.
            AppFrameWork.FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), measurementChannels,true,95);
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ret = true;
                // The coil must be off the base station while the tester is reconfigured; it is
                // placed again after StartTestCase.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                int nominvlv_mV = 5000;
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                // Short pause between the Q-factor and rectified-voltage configuration calls.
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRectifiedVolt(nominvlv_mV);
                // The maximum load is the value RunFOD lowers between runs; the minimum stays at
                // 50 mA.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50,1);
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, coil, true, false, false);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Peak tracking is enabled only for the wait window, so MaxTemperatureValue, read
                // after the waits, covers just the powered period.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // Only this first wait gets the Identification status message from AddStatusMsgs;
                // the second wait passes null.
                ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp);
                // If the session ended back at Identification with no PASS or FAIL assertion and
                // no over-temperature, the transmitter restarted, so the code waits again for the
                // rest of the time.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType==MsgType.Identification &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestPASS) == null &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestFAIL) == null && 
                    !ModuleHelper.fodReachedMaxTemp)
                {
                    List<QIMsg> qIMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                    // Remaining wait = _10_MinutesDelay − TestedTime + 10; with a delay of 600 and
                    // 250 already tested it waits 360, and once TestedTime reaches the delay it
                    // waits only 10.
                    double TestedTime = qIMsgs.Last().dStopTime - qIMsgs.First().dStartTime;
                    int rePingdelay = 0;

                    if (TestedTime < ObjComm.QITimingParameters._10_MinutesDelay)
                        rePingdelay = ObjComm.QITimingParameters._10_MinutesDelay - (int)TestedTime;
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, rePingdelay+10, iFWmsgCount,null,maxTemp);
                }
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double dmaxtemp = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Every run records its own peak, including runs that later trigger a load
                // reduction.
                itempvalues.Add(icount, dmaxtemp);
                AssersionMsg testendmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestFAIL);
                AssersionMsg testStartMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestStart);
                if (testendmsg!=null && testStartMsg!=null)
                {
                    // Duration runs from the end of TestStart to the start of TestFAIL. The
                    // backward scan stops at index 1 and takes the last ReceivedPower load before
                    // the failure; if none is found, detachCurrent stays 0.
                    TestDuration= testendmsg.dStartTime - testStartMsg.dStopTime;
                    for (int i = testendmsg.iMsgInd-1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType==MsgType.ReceivedPower)
                        {
                            detachCurrent= ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a FAIL assertion the cut-off defaults to the requested maximum load,
                    // so RunFOD sees the full load unless a ReceivedPower message overrides it.
                    detachCurrent = dmaxcurrent_mA;
                    if (testStartMsg!=null)
                    {
                        // Without a FAIL, duration runs to the stop time of the last Qi message
                        // captured.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - testStartMsg.dStartTime;
                        bool isPingMode = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count-1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ReceivedPower)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode==EloadMode.PingMode)
                                    isPingMode = true;
                                else
                                    isPingMode = false;
                                break;
                            }
                        }
                        // A last load in ping mode sets detachCurrent to −1, which is at most 400,
                        // so RunFOD grades instead of retrying.
                        if (isPingMode)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // Without temperature data the run reports failure and echoes the requested load;
                // RunFOD then records an ERROR.
                detachCurrent = dmaxcurrent_mA;
                ret = false;
            }
            // Reached by every path after Start_Service, so the capture named for this run is
            // always stopped.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return ret;
        }
        /// <summary>
        /// Turns the thermomux on if no temperature data is flowing, then asks the operator to wait
        /// for ambient temperature. The current is shown with "#0.###", so 612.5 appears as
        /// "612.5"; the function returns the button pressed, and RunFOD continues only on OK.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dialogResult = DialogResult.Cancel;
            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            dialogResult = ObjComm.ShowMessageFODTestCases($"Power Transmitter removed Power Signal at {cutOffCurrent:#0.###} mA " +
                     $"\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" +
                     Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return dialogResult;
        }
        /// <summary>
        /// Builds one status element that expects an Identification message from the base station,
        /// with the texts shown when it is or is not received; used only by the first message wait.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> iStatusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.ExpectedBSUT);
            statusMessageElement.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            iStatusMessageElements.Add(statusMessageElement);
            return new StatusMessage(iStatusMessageElements, 1);
        }
    }
}
