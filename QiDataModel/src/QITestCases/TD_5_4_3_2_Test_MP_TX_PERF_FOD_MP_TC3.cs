/*
 * Runs a foreign object detection (FOD) heating test on an EPP base station under test and records
 * the pass or fail verdict, its description and a "Temperature" measurement in the test case's
 * result. ExecuteTestcase prompts for the setup and calls RunFOD. RunFOD calls RunFODtestCase once
 * per run, each run with a given maximum load current, until the transmitter cuts power at or
 * below 400 mA or the run ends some other way. Each run stores its peak thermomux temperature in
 * itempvalues, keyed by the run counter icount. The verdict is the highest of those peaks compared
 * with the temperature limit. CoolDownFOD and AddStatusMsgs provide the cool-down prompt and the
 * status text used while waiting.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{

    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC3 : iTestCase
    {
        /// <summary>
        /// Shared tester communication object, set in the constructor; it supplies the tester
        /// commands, the stream service message lists and the measurement list.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
        private List<QIvalidationhelper> _qivalidation = null;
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
        /// <summary>
        /// Peak FOD temperature of each run, keyed by the icount value of that run; nothing in this
        /// class clears it, so its maximum covers every run made by this instance.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC3()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, including ones that
        /// return early; it makes each capture name and itempvalues key unique.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed to both message waits; nothing in this class changes it from 0.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Returns false on every path, so callers read the outcome from TestResultObject. Non-EPP
        /// profiles are marked PASS without running anything.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Result = false;
            if (QIHelper._dutProfile == DutProfile.EPP_TRANSMITTER)
            {
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                // The probe wiring prompt's reply is not checked; only the second prompt gates the
                // run.
                DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply result2 = FWAppObj.FWHost.ShowMessage("Please place TPR#7 on BSUT along with centered FOD and 5mm spacer in between.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    if (result2.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Runs with a 1000 mA starting load, a 60 °C limit and the HP coil.
                        RunFOD(1000, testCase.TestResultObject, 60, AppFrameWork.CoilType.HP);
                    }
                }
                // The temperature stream is turned off after the run, and also when the test is
                // not selected or the prompt is not confirmed.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.LabSkuEnable))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.DirectPowerMode);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return Result;
        }
        /// <summary>
        /// Only renames the last signal capture to the name used by the most recent run (TestId
        /// plus icount); any exception is logged, and false is returned either way.
        /// </summary>
        public bool ValidateTest()
        {
            bool Result = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return Result;
        }
        /// <summary>
        /// Repeats FOD runs, lowering the maximum load after each early power cut, until a verdict
        /// or abort is written to qITestResult. Only a run that returns false ends with the loop's
        /// break; every other way out is a direct return. Every path returns false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool Result = false;
            try
            {
                while (true)
                {

                    double detachcurrent = 0, TestDuration = 0;
                    // A false return means the run stopped before testing or found no thermomux
                    // data; that includes a force stop or skip seen at the start of
                    // RunFODtestCase, which is reported here as FWNotAvailable.
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out TestDuration, out detachcurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // The shared flags are cleared before returning so that the next test
                            // case does not see a stale stop reason.
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)",
                                FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.FWNotAvailable);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        else if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult result = System.Windows.Forms.DialogResult.None;
                            // A cut above 400 mA needs a manual cool-down before another run. At
                            // or below 400 mA, including the -1 used for direct power mode, the
                            // run is final, so the result is treated as OK.
                            if (detachcurrent > 400)
                                result = CoolDownFOD(detachcurrent);
                            else
                                result = DialogResult.OK;
                            if (result == DialogResult.OK)
                            {
                                if (detachcurrent <= 400)
                                {
                                    // The verdict uses the highest peak over all recorded runs.
                                    // The run number in the text is the first key holding that
                                    // value.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.Degree_Celsius, "None"));
                                    return Result;
                                }
                                else
                                {
                                    // Next run's maximum load is 50 mA below the detach current,
                                    // with a floor of 400 mA. For example, a cut at 900 mA gives
                                    // 850 mA, and a cut at 430 mA gives 380 mA, which becomes 400
                                    // mA.
                                    dmaxcurrent_mA = (int)(detachcurrent - 50);
                                    if (dmaxcurrent_mA <= 400)
                                        dmaxcurrent_mA = 400;
                                }

                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test without a verdict.
                                qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return Result;
                            }

                        }
                        else
                        {
                            // Also taken when no FOD_PING message was seen, because TestDuration
                            // then stays 0.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.Degree_Celsius, "None"));
                            return Result;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FWNotAvailable);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception leaves the result NOT_EXECUTED instead of a verdict.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return false;

        }
        /// <summary>
        /// Performs one FOD run at the given maximum load current and returns true only when
        /// temperature streaming and thermomux data were both available. TestDuration and
        /// detachCurrent are taken from the assertion messages that the stream service collected.
        /// The stream service is started for each run and stopped once the run finishes.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool Result = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;

            // These early returns come before Start_Service, so no Stop_Service is needed for
            // them.
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> measurement = new List<MeasurementChannels> { MeasurementChannels.CoilX, MeasurementChannels.CoilY, MeasurementChannels.CoilZ, MeasurementChannels.P_Rx, MeasurementChannels.Current_out, MeasurementChannels.Voltage_out };
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // Capture name is TestId plus the new icount, matching the rename in ValidateTest.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), measurement, true, 95);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    // Set before the run, so true here means the data was available, not that the
                    // device passed.
                    Result = true;
                    // The coil must be off the base station while the tester is set up; the order
                    // of selection, Q factor, voltage and load settings matters because
                    // StartTestCase comes after them.
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(coil, true);
                    int mVoltageinmV = 5000;
                    Thread.Sleep(30);

                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    Thread.Sleep(20);
                    ObjComm.objTester.ConfigureRectifiedVolt(mVoltageinmV);
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                    // Electronic load range for the run is 50 mA up to dmaxcurrent_mA.
                    ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                    QIHelper.IsFODTestEnabled = true;
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase((int)TestId.Tester_Info, 0x01, coil, true, false, false);
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true);
                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    // First wait, bounded by the 10 minute delay, shows the PING status prompt
                    // built by AddStatusMsgs.
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp);

                    // Extra waiting happens only while power transfer is still running: the last
                    // Qi message is a PING, and there is no repeated detection, no high
                    // temperature assertion and no max temperature stop.
                    if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PING && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_REPDET) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_TEMP_HIGH) == null && !ModuleHelper.fodReachedMaxTemp)
                    {
                        List<QIMsg> tempQIMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Phase_FOD_Test).Last().qIMsgs;
                        // Time already spent in the latest FOD phase: the stop time of its last
                        // message minus the start time of its first message.
                        double perviousTestStopTime = tempQIMsgs.Last().dStopTime - tempQIMsgs.First().dStartTime;
                        int remainingDelay = 0;
                        if (perviousTestStopTime < ObjComm.QITimingParameters._10_MinutesDelay)
                            remainingDelay = ObjComm.QITimingParameters._10_MinutesDelay - (int)perviousTestStopTime;
                        ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, remainingDelay + 10, iFWmsgCount, null, maxTemp);
                    }
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    double dmaxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    // Stored under this run's icount; RunFOD takes the maximum across all runs.
                    itempvalues.Add(icount, dmaxtemp);
                    AssersionMsg yestStartMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(h => h.testStatus == TestStatus.FOD_TEMP_HIGH);
                    AssersionMsg testEndmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_PING);
                    if (yestStartMsg != null && testEndmsg != null)
                    {
                        // With both messages present, the duration runs from the end of FOD_PING
                        // to the start of FOD_TEMP_HIGH.
                        TestDuration = yestStartMsg.dStartTime - testEndmsg.dStopTime;
                        // Walks backwards from the entry before the one at the FOD_TEMP_HIGH
                        // message's iMsgInd index, stopping at index 1. The first
                        // LoadModulationDepth found gives the load when power was cut. If none is
                        // found, detachCurrent stays 0.
                        for (int iCounter = yestStartMsg.iMsgInd - 1; iCounter > 0; iCounter--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[iCounter].msgType == MsgId.LoadModulationDepth)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iCounter].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a temperature high assertion, the detach current defaults to the
                        // configured maximum.
                        detachCurrent = dmaxcurrent_mA;
                        if (testEndmsg != null)
                        {
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - testEndmsg.dStartTime;
                            bool isPP = false;
                            // Takes the most recent LoadModulationDepth entry (index 0 is not
                            // checked). In direct power mode the current value does not apply, so
                            // -1 is reported instead.
                            for (int iCounter = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; iCounter > 0; iCounter--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[iCounter].msgType == MsgId.LoadModulationDepth)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iCounter].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[iCounter].eloadMode == EloadMode.DirectPowerMode)
                                        isPP = true;
                                    else
                                        isPP = false;
                                    break;
                                }
                            }
                            if (isPP)
                            {
                                // A value of -1 is at or below 400, so RunFOD ends with the
                                // temperature evaluation without a cool-down.
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }
                }
                else
                {
                    detachCurrent = dmaxcurrent_mA;
                    Result = false;
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                Result = false;
            }
            // Runs on every path past the early returns, so the service started for this run is
            // always stopped under the same capture name.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
            return Result;
        }        
        /// <summary>
        /// Makes sure the thermomux is on so the FOD can be watched as it cools. Returns the user's
        /// choice: OK runs again at a lower load, and Cancel aborts.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
            ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return result;
        }
        /// <summary>
        /// Builds the status display for the first wait, a single entry that expects a PING and has
        /// texts for before and after communication is established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgList = new List<StatusMessageElement>();
            StatusMessageElement tempmsg = new StatusMessageElement(MsgType.PING, false, 1, MsgDecodedEnum.Not_Received);
            tempmsg.strReceivedExpData = "Tester established Communication with BSUT.";
            tempmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgList.Add(tempmsg);
            StatusMessage disptemp = new StatusMessage(msgList, 1);

            return disptemp;
        }

    }

}
