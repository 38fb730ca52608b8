/*
 * Runs a foreign-object heating test in which a TPR#5 coil with an aluminium FOD ring is powered
 * and the FOD temperature is checked against a limit. ExecuteTestcase prompts the operator and
 * calls RunFOD. RunFOD repeatedly calls RunFODtestCase, lowering the maximum load after each run
 * in which the transmitter cut power. Each run stores its peak temperature in a dictionary keyed
 * by a run counter that keeps counting across executions. The highest stored peak becomes the PASS
 * or FAIL verdict and a recorded measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using AppFrameWork;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_1_Test_25c_Third_Part : QiDataModel.QITestCases.iTestCase
    {
        #region
        /// <summary>
        /// Shared tester communication object, fetched once in the constructor and used for all
        /// tester commands, stream capture and operator prompts.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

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
        private TestCaseDetails testObj = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call and never reset. It
        /// names each capture and keys itempvalues, so keys stay unique even after
        /// itempvalues.Clear().
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Firmware message start count passed to every waitforvalidMsgsFOD call; only ever set to
        /// zero here.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak FOD temperature per run, keyed by icount; RunFOD takes the maximum over all runs of
        /// one execution.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
       
        #region constructor
        public TD_5_4_3_1_Test_25c_Third_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region public_Methods
        /// <summary>
        /// This method will control the test Execution 
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bStatus = false;
            // Per-execution state is cleared so peaks from an earlier execution do not enter this
            // verdict.
            iFWmsgCount = 0;
            itempvalues.Clear();
            // Temperature streaming must be on before RunFODtestCase runs, because that method
            // skips the whole run unless both stream flags are set.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            DialogResult res = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK,
                                            MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            // Unselected test cases only get the probe prompt and the cleanup below.
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase) return false;
                res = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and FOD Aluminium ring (FOD#2) then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK,
                                                MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (res == DialogResult.OK)
                {
                    // RunFODtestCase returns at once while this skip flag is set, so it is cleared
                    // before the first run.
                    ModuleHelper.IsSkip_testCase = false;
                    // Runs start at a 1000 mA maximum load with a 60 °C limit. The verdict is
                    // written into TestResultObject by RunFOD, not returned here.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            // Leaves the electronic load in constant mode when TCP clients are active.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(AppFrameWork.ConstantEnums.TCPActiveclients))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.CNSTNT);
            return bStatus;
        }

        /// <summary>
        /// Returns only after a verdict has been written to qITestResult. Any exception, including
        /// one raised inside a run, is logged and reported as COMERROR.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bRetry = false;
            try
            {
                // Target of the retry jump. Each pass declares fresh out variables for the next
                // run.
                runTestagain:
                double TestDuration = 0, detachCurrent = 0;
                if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                {
                    if (ModuleHelper.ForceStoptestCase)
                    {
                        qITestResult.UpdateTestResult(TestResult.USRSTOP);
                        qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                        return false;
                    }
                    // Flags set during the run are checked in this order (user stop,
                    // over-temperature, ping retries), and the two module flags are reset so they
                    // do not carry over into a later test.
                    if (ModuleHelper.fodReachedMaxTemp)
                    {
                        ModuleHelper.fodReachedMaxTemp = false;
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc(string.Format(@"Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                        return false;
                    }
                    if (ModuleHelper.DigitalPingMaxRetry)
                    {
                        ModuleHelper.DigitalPingMaxRetry = false;
                        qITestResult.UpdateTestResult(TestResult.COMERROR);
                        qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                        return false;
                    }
                    // A measured duration in (0, 550) means the transmitter cut power early. A
                    // duration of 0 or 550 and above means the run went full length, and the
                    // result is judged directly in the else branch.
                    if (TestDuration > 0 && TestDuration < 550)
                    {
                        DialogResult res = DialogResult.None;
                        // Above 50 mA the operator must let the FOD cool before another run. A
                        // detach current of -1 from a constant-mode end also takes the direct OK
                        // path.
                        if (detachCurrent > 50)
                            res = CoolDownFOD(detachCurrent);
                        else
                            res = DialogResult.OK;
                        if (res == DialogResult.OK)
                        {
                            if (detachCurrent <= 50)
                            {
                                // itempvalues has an entry here because RunFODtestCase adds one
                                // before returning true. The run key in the text is the first run
                                // whose peak equals the maximum.
                                double dmaxtemp = itempvalues.Values.Max();
                                if (dmaxtemp <= maxtemp)
                                {
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                }
                                else
                                {
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                }
                                // The maximum temperature is stored as a measurement whether the
                                // run passed or failed.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DC, EnumMeasurementValidator.None.ToString()));
                                return bRetry;
                            }
                            else
                            {
                                // The next run's maximum load is 50 mA below the current at which
                                // power was removed, with a floor of 50 mA. Example: 800 mA gives
                                // 750 mA; 70 mA gives 20 mA, then 50 mA.
                                dmaxcurrent_mA = (int)(detachCurrent - 50);
                                if (!(dmaxcurrent_mA > 50)) dmaxcurrent_mA = 50;
                                // detachCurrent is above 50 on this path, so the new limit is
                                // always below it and the run repeats.
                                if (dmaxcurrent_mA < detachCurrent)
                                    goto runTestagain;
                            }

                        }
                        else
                        {
                            // Cancel in the cool-down prompt ends the test as a user stop.
                            qITestResult.UpdateTestResult(TestResult.USRSTOP);
                            qITestResult.UpdateTestDesc("Test aborted !", -1);
                            return bRetry;
                        }
                    }
                    else
                    {
                        double dmaxtemp = itempvalues.Values.Max();
                        if (dmaxtemp <= maxtemp)
                        {
                            qITestResult.UpdateTestResult(TestResult.PASS);
                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DC, EnumMeasurementValidator.None.ToString()));
                        return bRetry;
                    }
                }
                else
                {
                    // A false return covers both a missing thermomux stream and an early exit on
                    // the force-stop or skip flags.
                    qITestResult.UpdateTestResult(TestResult.COMERROR);
                    qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FileLog, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.COMERROR);
                qITestResult.UpdateTestDesc("Unable to run complete Test case.", -1);
            }
            return bRetry;
        }

        /// <summary>
        /// Performs one powered run and reports its timing and the load at which power was removed.
        /// TestDuration stays 0 unless assertion messages give start and end times. detachCurrent
        /// is the configured maximum, an E-load step value, or -1 when the last step was in
        /// constant mode. Returns true only when the temperature stream was active, which is also
        /// the only case that records a peak in itempvalues.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool bStatus = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early returns, so skipped runs still use up a counter value.
            icount++;

            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FileLog, "FOD test case : " + @"Start" + ": Max current: " + dmaxcurrent_mA + " mA");
            List<MeasurementChannels> capture_Channels = new List<MeasurementChannels>()
                                                               {
                                                                    MeasurementChannels.Ich,
                                                                    MeasurementChannels.Iopout,
                                                                    MeasurementChannels.VRECT,
                                                                    MeasurementChannels.VOUT,
                                                                    MeasurementChannels.SystemTemp,
                                                                    MeasurementChannels.DieTemp
                                                                };
            // The data manager is reset before capture starts so the peak temperature read later
            // belongs to this run only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture name comes from TestId and icount. Stop_Service and ValidateTest use the
            // same expression, so all three refer to one capture.
            ObjComm.Start_Service(testCase.TestId + icount, capture_Channels, true, 495);
            try
            {

            // Both flags are needed; otherwise the run reports the configured current as
            // detachCurrent and returns false.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                bStatus = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.L06, true);
                Thread.Sleep(20);
                // The tester is configured before StartTestCase, and the FOD flag and duration are
                // set before it too, so the test starts with these settings.
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                // Only the maximum load varies between runs; RunFOD lowers it after each early
                // cut-off.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                TeldeVio.QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.L06, false, false, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Peak temperature tracking covers only the powered part of the run and is
                // switched off after the waits.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // First wait, bounded by the 10-minute delay, checks for the STRT status message
                // built by AddStatusMsgs_A.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                // A second wait is needed only while power transfer is still in progress: the last
                // Qi message is STRT, no FAIL or BREAK assertion exists, and the over-temperature
                // flag is clear.
                if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.STRT && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAIL) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.BREAK) == null) && !ModuleHelper.fodReachedMaxTemp)
                {
                    var Rrun = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.PTn).Last();
                    // Time spent in the last PTn phase. Only its shortfall from the 10-minute
                    // delay, plus 10, is waited again; if the phase already ran longer, the wait
                    // is just 10.
                    double dRestOfTheTestTime = Rrun.qIMsgs.Last().dStopTime - Rrun.qIMsgs.First().dStartTime;
                    int iMorethenTheTestTime = 0;
                    if (dRestOfTheTestTime < ObjComm.QITimingParameters._10_MinutesDelay)
                        iMorethenTheTestTime = ObjComm.QITimingParameters._10_MinutesDelay - (int)dRestOfTheTestTime;
                    ObjComm.waitforvalidMsgsFOD(10, iMorethenTheTestTime + 10, iFWmsgCount, null, maxTemp);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double dmaxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Peak for this run; keys are unique because icount was just incremented.
                itempvalues.Add(icount, dmaxtemp);

                // A BREAK assertion marks where power stopped and a PASS assertion marks where
                // transfer began. Both are needed to time an early cut-off.
                AssersionMsg stopmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.BREAK);
                AssersionMsg strtmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PASS);
                if (stopmsg != null && strtmsg != null)
                {
                    TestDuration = stopmsg.dStartTime - strtmsg.dStopTime;
                    // Walks back from the entry before the BREAK index, using iMsgInd as an index
                    // into FWAserMsgList, to the nearest E-load step command. Index 0 is not
                    // checked, and detachCurrent stays 0 if no step is found.
                    for (int i = stopmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.MOP_STEP_E_LOAD_CMD)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                    
                }
                else
                {
                    // Without a BREAK, the run defaults to the configured maximum as detach
                    // current.
                    detachCurrent = dmaxcurrent_mA;
                    if (strtmsg != null)
                    {
                        // Duration runs from the PASS assertion start to the end of the last
                        // captured Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - strtmsg.dStartTime;
                        // if fod temperature not reached 60 or max value & test runs complete 10 mins
                        bool bConstantToneFail = false;
                        // Takes the latest E-load step command from the end of the list. Index 0
                        // is not examined.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.MOP_STEP_E_LOAD_CMD)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.CNSTNT)
                                    bConstantToneFail = true;
                                else
                                    bConstantToneFail = false;
                                break;
                            }
                        }
                        if (bConstantToneFail)
                        {
                            // -1 routes RunFOD to its final temperature verdict, since -1 is not
                            // above 50.
                            detachCurrent = -1;
                        }
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                bStatus = false;
            }
            }
            finally
            {
                // Runs even when an exception escapes, so temperature tracking is off and the
                // capture is stopped before RunFOD handles the error.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service(testCase.TestId + icount, null, false);
            }
            return bStatus;
        }

        /// <summary>
        /// Makes sure thermomux data is available, then waits for the operator to confirm the FOD
        /// has cooled. OK lets RunFOD repeat the run at a lower load, and Cancel makes it report a
        /// user stop.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dRes = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.ConfigureThermoMux(true);
            dRes = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " +
                                                        cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine
                                                        , ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return dRes;
        }

        /// <summary>
        /// This will validate Test
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {
                // Renames the last capture from the run-numbered name to the plain TestId.
                // Failures are only logged, and the method returns false in every case.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FileLog, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bStatus;
        }

        #region validation content
        /// <summary>
        /// Builds the expectation list for the first wait: a single STRT element decoded as
        /// firmware TX status, with texts shown while communication with the base station is
        /// missing or once it is established.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> valMsgs = new List<StatusMessageElement>();

            StatusMessageElement qistatusOne = new StatusMessageElement(MsgType.STRT, false, 1, MsgDecodedEnum.FWTXSTATUS, null);
            qistatusOne.strReceivedExpData = "Tester established Communication with BSUT.";
            qistatusOne.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            valMsgs.Add(qistatusOne);

            return new StatusMessage(valMsgs, valMsgs.Count());
        }
        #endregion
        #endregion
        #endregion
    }
}
