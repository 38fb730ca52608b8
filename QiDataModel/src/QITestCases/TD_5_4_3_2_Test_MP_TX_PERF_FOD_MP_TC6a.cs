/*
 * Runs a foreign-object heating test on EPP base stations. A foil object is placed on the coil,
 * the tester drives one or more power-transfer runs, and the peak thermomux temperature of every
 * run is graded against a limit. ExecuteTestcase enables the temperature stream and calls RunFOD,
 * which loops over RunFODtestCase. When a run ends early with a high detach current, the operator
 * is asked to let the object cool, and the run repeats at a lower load. Each run bumps icount,
 * which names the signal capture and keys itempvalues, whose maximum UpdateTemperatureResult
 * grades.
 */
using AppFrameWork;
using TeldeVio;
using TelroTra;

using System;

using System.Collections.Generic;

using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Management;
using System.Xml.XPath;
using Newtonsoft.Json;



namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC6a : iTestCase
    {
        /// <summary>
        /// Assertion messages whose type equals this code are the ones read for EloadValue and
        /// eloadMode when the detach current is sought.
        /// </summary>
        private const int EloadChangeMsgCode = 4076;
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Peak temperature per run, keyed by icount. Keys stay unique because icount is
        /// incremented before each run's single Add.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Incremented at the start of every RunFODtestCase call, even one that returns early. It
        /// suffixes the capture name used by Start_Service, Stop_Service and ValidateTest.
        /// </summary>
        int icount = 0;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// Stays 0 in this class; it is only passed to the wait calls.
        /// </summary>
        private int iFWmsgCount = 0;
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC6a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool binResult = false;
            // Only EPP profiles run the test; any other profile is marked NA with an explanatory
            // description.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;//enable thermomax stream to read ambient temperature
                QIHelper.IsFODTestEnabled = true;
                FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName);
                // An unselected test skips the run but still disables the temperature stream
                // below.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    var resp = FWAppObj.FWHost.ShowMessage("Please place Coil TPR#MP3 on BSUT along with Aluminium Foil FOD", "", "");
                    if (resp.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Integer arithmetic truncates here: a PotentialPowerValue of 15 gives
                        // 1250, and 10 gives 12500 / 15 = 833. The value is the starting maximum
                        // load current passed to RunFOD, and 80 is the °C limit.
                        int dPower_mW = 1250 * ModuleHelper.PotentialPowerValue / 15;
                        RunFOD(dPower_mW, testCase.TestResultObject, 80, CoilType.TPR_MP3);
                    }
                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;//disable thermomax stream to read ambient temperature
                // When the property is set, the electronic load is put back in constant-current
                // mode after the test.
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.RadioButton_NoFODTestNeededforBSUT))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.ConstantCurrent);
                // Both paths return false; the real outcome is carried in TestResultObject.
                return binResult;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.", -1);
            }
            return binResult;

        }

        public bool ValidateTest()
        {
            bool binresult = false;
            try
            {

                // Renames the capture of the latest run (TestId plus icount) to plain TestId.
                // Exceptions are only logged, and the method returns false either way.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Error_0, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return binresult;
        }

        /// <summary>
        /// Repeats RunFODtestCase until a run is graded or stopped. The ModuleHelper flags for
        /// force stop, maximum temperature and ping retries are checked after every run. The
        /// temperature and ping flags are cleared once handled, so a later run starts clean.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool binResult = false;
            try
            {
                while (true)
                {
                    double dTestDuration = 0;
                    double dDetachCurrent = 0;
                    // A false return covers both missing thermomux data and a force-stop or skip
                    // flag seen before the run. It is reported as ERROR before the force-stop
                    // check below is reached.
                    if (!RunFODtestCase(dmaxcurrent_mA, coil, out dTestDuration, out dDetachCurrent, maxtemp))
                    {
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                    if (ModuleHelper.ForceStoptestCase)
                    {
                        qITestResult.UpdateTestResult(TestResult.ABORTED);
                        qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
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
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                        return false;
                    }
                    // Only a run shorter than 550 can trigger a retry, and only when its detach
                    // current exceeds 400. Example: duration 300 and detach 900 gives a cool-down
                    // prompt, then a retry with a maximum of 850. A detach of 420 gives 370, which
                    // is raised to 400. A duration of 0 (no start message) or a detach of 400 or
                    // less (including -1) goes straight to grading.
                    if (dTestDuration > 0 && dTestDuration < 550)
                    {
                        DialogResult dlgResult = DialogResult.None;
                        if (dDetachCurrent > 400)
                            dlgResult = CoolDownFOD(dDetachCurrent);
                        else
                            dlgResult = DialogResult.OK;

                        if (dlgResult != DialogResult.OK)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORTED);
                            qITestResult.UpdateTestDesc("Test aborted !", -1);
                            return binResult;
                        }
                        if (dDetachCurrent > 400)
                        {
                            dmaxcurrent_mA = (int)(dDetachCurrent - 50);
                            if (dmaxcurrent_mA <= 400)
                                dmaxcurrent_mA = 400;
                            continue;
                        }
                    }
                    // Grading uses the peak over every run so far, not just the last one.
                    UpdateTemperatureResult(qITestResult, maxtemp);
                    return binResult;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Error_0, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return binResult;
        }

        private void UpdateTemperatureResult(QITestResult qITestResult, int maxtemp)
        {
            // The dictionary is never empty here, because every run that returns true adds its
            // peak before returning.
            double dmaxtemp = itempvalues.Values.Max();
            // Picks a run whose recorded peak equals the maximum, for the description.
            int iRun = itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key;
            // The "##.###" format drops trailing zeros, so 45.5 prints as "45.5".
            string strDesc = "FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + iRun.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]";
            // A peak at or below the limit is reported as a pass. Only a higher peak
            // marks the test FAIL.
            if (dmaxtemp <= maxtemp)
                qITestResult.UpdateTestResult(TestResult.PASS);
            else
                qITestResult.UpdateTestResult(TestResult.FAIL);
            qITestResult.UpdateTestDesc(strDesc, -1);
            // The overall peak is also stored as a Temperature measurement.
            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DegreeCelsius, "None"));
        }

        /// <summary>
        /// Performs one powered run and reports how long power transfer lasted and the load current
        /// at which it stopped. It returns true only when temperature streaming and data are both
        /// enabled; otherwise the run is skipped and detachCurrent stays at the configured maximum.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool binResult = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            if (ModuleHelper.ForceStoptestCase || ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Error_0, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> channels = new List<MeasurementChannels>()
            {
                MeasurementChannels.VRECT,
                MeasurementChannels.IRECT,
                MeasurementChannels.VOUT,
                MeasurementChannels.IOUT,
                MeasurementChannels.Temperature1,
                MeasurementChannels.Temperature2
            };
            // Resets the real-time data manager before the new capture starts.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), channels, true, 95);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                binResult = true;
                // The coil must be off the base station while the tester is configured. The
                // rectified voltage is 12000 mV, the load range runs from 50 mA to dmaxcurrent_mA,
                // and the FOD duration is set to 600.
                m_ObjComm.ShowMessage_Place_and_remove("Remove " + coil.ToString() + " Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                int iRectifiedVolt_mV = 12000;
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRectifiedVolt(iRectifiedVolt_mV);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, coil, true, false, false);
                // The offset list depends on the potential power: 705 above 10, otherwise 470.
                if (ModuleHelper.PotentialPowerValue > 10)
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 705, 705, 705 }, new List<double>() { 0, 0, 0 });
                else
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 470, 470, 470 }, new List<double>() { 0, 0, 0 });
                m_ObjComm.ShowMessage_Place_and_remove("Place " + coil.ToString() + " Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Peak tracking is on only while the coil and object sit on the station, so
                // MaxTemperatureValue reflects this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // The first wait expects the assertion built by AddStatusMsgs, with the limit
                // maxTemp.
                ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp, 60);

                // Transfer counts as still running when the last message is an assertion, no
                // aborted or stopped status is present, and the temperature limit was not hit.
                bool bStillTransferring = ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.Assersion
                    && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestAborted) == null
                    && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestStopped) == null
                    && !ModuleHelper.fodReachedMaxTemp;
                if (bStillTransferring)
                {
                    // Extends the wait to cover the rest of the delay from the last power-transfer
                    // phase. Example: with a delay of 600 and 420 elapsed, the wait is 180 + 10 =
                    // 190. If elapsed exceeds the delay, the wait is 10.
                    List<QIMsg> powerTransferMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                    double dElapsed = powerTransferMsgs.Last().dStopTime - powerTransferMsgs.First().dStartTime;
                    int iRemaining = 0;
                    if (dElapsed < ObjComm.QITimingParameters._10_MinutesDelay)
                        iRemaining = ObjComm.QITimingParameters._10_MinutesDelay - (int)dElapsed;
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, iRemaining + 10, iFWmsgCount, null, maxTemp, 60);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double dMaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // This Add is what later grading reads; it happens on every successful run, even
                // one that stops early.
                itempvalues.Add(icount, dMaxTemp);

                AssersionMsg stopMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestStopped);
                AssersionMsg startMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestStarted);
                if (stopMsg != null && startMsg != null)
                {
                    // Duration runs from the end of the start message to the start of the stop
                    // message. The backward scan then takes the most recent load change before the
                    // stop as the detach current.
                    TestDuration = stopMsg.dStartTime - startMsg.dStopTime;
                    for (int i = stopMsg.iMsgInd - 1; i > 0; i--)
                    {
                        if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == EloadChangeMsgCode)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // With no stop message, the detach current defaults to the configured maximum.
                    // With no start message either, the duration stays 0, so RunFOD grades without
                    // retrying.
                    detachCurrent = dmaxcurrent_mA;
                    if (startMsg != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - startMsg.dStartTime;
                        bool bCCMode = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == EloadChangeMsgCode)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                bCCMode = ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ConstantCurrent;
                                break;
                            }
                        }
                        // If the last load change was in constant-current mode, -1 keeps RunFOD
                        // from retrying, since -1 is not above 400.
                        if (bCCMode)
                            detachCurrent = -1;
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                binResult = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            // The service is stopped on both branches, under the same capture name given to
            // Start_Service.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
            return binResult;
        }

        /// <summary>
        /// Turns the thermomux on if its data is off, then waits for the operator. OK means the
        /// object is back at ambient temperature, and RunFOD retries; any other result makes RunFOD
        /// abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dlgResult = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dlgResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return dlgResult;
        }

        /// <summary>
        /// Builds the status message with one expected assertion, that base power phase was
        /// established. Only the first wait uses it; the extended wait passes null.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusElement = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElementobj3 = new StatusMessageElement(MsgType.Assersion, false, 1, MsgDecodedEnum.BSUTEstablishedBasePowerPhase);
            statusMsgElementobj3.strReceivedExpData = "Tester established Communication with BSUT.";
            statusMsgElementobj3.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusElement.Add(statusMsgElementobj3);
            return new StatusMessage(statusElement, 1);
        }
    }
}
