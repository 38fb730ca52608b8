/*
 * Runs a foreign-object heating test on a power transmitter: a TPR#5 coil sits on the base station
 * with an off-centred foreign object, while the thermomux streams temperatures and the tester
 * loads the receiver until the transmitter cuts power. ExecuteTestcase asks the operator to set up
 * and calls RunFOD, which loops over RunFODtestCase. Each run stores its peak temperature in
 * itempvalues under the run counter icount. If a run ends early above 50 mA, RunFOD offers a
 * cool-down and retries with the maximum load lowered by 50 mA; otherwise it grades the highest
 * stored temperature. ValidateTest then renames the last run's signal capture to the plain test
 * id.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Threading;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_1_Test_25b_Second_Part : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Run counter, raised on every RunFODtestCase call; it is both the key in itempvalues and
        /// the suffix of the capture name passed to Start_Service, Stop_Service and ValidateTest.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Set to zero here and in ExecuteTestcase, then handed to each waitforvalidMsgsFOD call.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature of each completed run, keyed by run number; RunFOD grades on the
        /// largest value across all runs of this instance.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_5_4_3_1_Test_25b_Second_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The result reaches the caller through testCase.TestResultObject; the returned _state
        /// stays false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _state = false;
            iFWmsgCount = 0;

            // Must be on before RunFODtestCase starts, because it checks TemperatureStreamEnable;
            // if it is off, every run reports missing thermomux data.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

            DialogResult dialogResult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // Only a selected test runs, and a pending force stop leaves at once.
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                {
                    return false;
                }
                dialogResult = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and Off-centered (FOD#1) then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (dialogResult == DialogResult.OK)
                {
                    // Cleared first because RunFODtestCase returns false while the skip flag is
                    // set, and RunFOD reports that as missing thermomux data.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);

                }
            }
            // Temperature streaming is switched off whether or not the run happened.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

            // reset the Controller in FODtestcase loading mode
            if ((bool)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.ENABLEPREQI15POWERSOURCE_IP1ET))
            {
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Controller);
            }

            return _state;
        }

        /// <summary>
        /// Repeats runs, lowering dmaxcurrent_mA between them, until one yields a final verdict; it
        /// records PASS, FAIL, NA or ABORTED in qITestResult and always returns false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool _state = false;

            try
            {
                // Leaves only through a return, the break when a run gives no data, or an
                // exception.
                while (true)
                {
                    double _testDuration = 0;
                    double _detachCurrent = 0;

                    if (RunFODtestCase(dmaxcurrent_mA, out _testDuration, out _detachCurrent, maxtemp))
                    {


                        // Stop conditions are checked before grading; the temperature and ping
                        // flags are reset so later code does not see them still set.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;

                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue + "°C)");
                            return false;
                        }

                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;

                            qITestResult.UpdateTestResult(TestResult.NA);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }

                        // A duration strictly between 0 and 550 means power stopped before the run
                        // finished, so the detach current decides whether to retry.
                        if (_testDuration > 0 && _testDuration < 550)
                        {
                            DialogResult _dialogResult = DialogResult.None;

                            // Only a cut-off above 50 mA asks the operator to let the object cool;
                            // Cancel aborts the test.
                            if (_detachCurrent > 50)
                                _dialogResult = CoolDownFOD(_detachCurrent);
                            else
                                _dialogResult = DialogResult.OK;

                            if (_dialogResult == DialogResult.OK)
                            {
                                if (_detachCurrent <= 50)
                                {
                                    // itempvalues cannot be empty here, because RunFODtestCase
                                    // adds an entry whenever it returns true. The run number
                                    // reported is the first key holding that maximum.
                                    double _maxUnitsTemp = itempvalues.Values.Max();

                                    if (_maxUnitsTemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + _maxUnitsTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == _maxUnitsTemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + _maxUnitsTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == _maxUnitsTemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }

                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", _maxUnitsTemp.ToString(), Measurement_Unit.Temperature, "None"));

                                    return _state;
                                }
                                else
                                    dmaxcurrent_mA = (int)(_detachCurrent - 50);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.ABORTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return _state;
                            }
                        }
                        else
                        {
                            // Reached when no power-transfer start was found (duration 0) or the
                            // run lasted 550 or more; this branch compares against a fixed 60 °C,
                            // the value ExecuteTestcase passes as maxtemp.
                            double _maxUnitsTemp = itempvalues.Values.Max();

                            if (_maxUnitsTemp <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + _maxUnitsTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == _maxUnitsTemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + _maxUnitsTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == _maxUnitsTemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }

                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", _maxUnitsTemp.ToString(), Measurement_Unit.Temperature, "None"));

                            return _state;
                        }
                    }//TestRun
                    else
                    {
                        // False means the temperature stream or data was not enabled, or a skip or
                        // force stop was pending.
                        qITestResult.UpdateTestResult(TestResult.NA);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }//WhileLoop
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the test is reported as not completed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.All_Messages, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return _state;
        }
        /// <summary>
        /// One loaded run: it configures the tester, waits for messages, stores the run's peak
        /// temperature and derives how long power lasted and at what load it stopped. It returns
        /// true only when temperature data was available.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool _state = false;
            TestDuration = 0;
            detachCurrent = 0;

            // Incremented before the early returns, so run numbers can skip values.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            // Those early returns happen before Start_Service, so no Stop_Service is needed for
            // them.
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.All_Messages, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            List<MeasurementChannels> mlist = new List<MeasurementChannels>()
            {
                MeasurementChannels.PowerFactor, MeasurementChannels.InputPower, MeasurementChannels.InputVoltage, MeasurementChannels.InputCurrent, MeasurementChannels.ExternalThermistor, MeasurementChannels.AmbientThermistor
            };

            // Clearing the data manager keeps earlier samples out of this run's
            // MaxTemperatureValue.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();

            ObjComm.Start_Service(testCase.TestId + icount.ToString(), mlist, true, 495);

            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                _state = true;

                // Setup order: remove the coil, clear the old case, select TPR_5, set RPP,
                // rectified voltage and load limits, start the case, then the operator places the
                // coil and object.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR_5, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                // The load ramp's upper bound is the only value that changes between runs.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);

                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.TPR_5, false, false, false);

                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // First wait, using the status message that tells the operator whether
                // communication with the BSUT is established.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);

                // Waits further only when the last message is FSK_RX and no ping freeze,
                // max-temperature report or max-temperature flag was seen.
                if (m_ObjComm.m_StrmSrv.QiMsgList.Any() && m_ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.FSK_RX && m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PingFreeze) == null && m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TempMaxReached) == null && !ModuleHelper.fodReachedMaxTemp)
                {
                    // The wait is topped up by whatever the last digital ping phase fell short of
                    // the delay constant. Example: a phase spanning 250 units under a limit D
                    // waits D - 250 + 10 more.
                    List<QIMsg> qIMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Digital_Ping_Phase).Last().qIMsgs;
                    var phasedelta = qIMsgs.Last().dStopTime - qIMsgs.First().dStartTime;
                    int delay = 0;
                    if (phasedelta < ObjComm.QITimingParameters._10_MinutesDelay) delay = ObjComm.QITimingParameters._10_MinutesDelay - (int)phasedelta;
                    ObjComm.waitforvalidMsgsFOD(10, delay + 10, iFWmsgCount, null, maxTemp, false);
                }

                // Max tracking stops before the value is read, so the stored peak covers only this
                // run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var max = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Never a duplicate key, since icount grows on every call.
                itempvalues.Add(icount, max);

                var dMaxReached = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TempMaxReached);
                var dissm = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PowerTransferStart);
                
                if (dissm != null && dMaxReached != null)
                {
                    // With both reports present, duration runs from the end of the power-transfer
                    // start to the max-temperature report.
                    TestDuration = (dMaxReached.dStartTime - dissm.dStopTime);
                    // Scans back from the message before that report for the most recent
                    // EloadReply; its value is the current at which power stopped.
                    int start = dMaxReached.iMsgInd - 1;
                    for (int i = start; i > 0; i--)
                    {
                        if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.EloadReply)
                        {
                            detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else 
                {
                    // Defaults to the configured maximum when no EloadReply is found.
                    detachCurrent = dmaxcurrent_mA;
                    if (dissm != null)
                    {
                        // Without a max-temperature report, duration runs from the power-transfer
                        // start to the last captured Qi message.
                        TestDuration = (m_ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - dissm.dStartTime);

                        bool isShort = false;

                        for (int i = m_ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.EloadReply)
                            {
                                detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;

                                // The latest EloadReply in Controller mode marks the run as short.
                                if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Controller)
                                    isShort = true;
                                else
                                    isShort = false;

                                break;
                            }
                        }

                        if (isShort)
                        {
                            // A -1 detach current is at most 50, so RunFOD grades straight away
                            // without a cool-down.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                _state = false;
            }

            // Runs whenever the service was started, whether or not data was available.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null);
            return _state;
        }

        /// <summary>
        /// Returns OK when the operator confirms the object has cooled, or Cancel to skip; the
        /// thermomux is switched on first if temperature data is off.
        /// </summary>
        public System.Windows.Forms.DialogResult CoolDownFOD(double cutOffCurrent)
        {
            System.Windows.Forms.DialogResult _result = System.Windows.Forms.DialogResult.Cancel;

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            // Example: 812.5 prints as "812.5" and 830 as "830".
            var cutOff = cutOffCurrent.ToString("#0.###");
            
            _result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOff + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return _result;
        }

        /// <summary>
        /// Gives the final run's capture, saved as TestId plus icount, the plain test id; it always
        /// returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool _state = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.All_Messages, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return _state;
        }




        /// <summary>
        /// Builds the status message used during the first wait: it expects one FSK_RX message
        /// decoded as dfc, with operator texts for the received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> messageElements = new List<StatusMessageElement>();

            StatusMessageElement element = new StatusMessageElement(MsgType.FSK_RX, false, 1, MsgDecodedEnum.dfc);
            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            messageElements.Add(element);

            return new StatusMessage(messageElements, 1);
        }
    }
}
