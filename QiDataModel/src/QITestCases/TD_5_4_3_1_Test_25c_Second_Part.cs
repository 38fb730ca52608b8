/*
 * Runs a foreign-object heating test as a single test case. ExecuteTestcase prompts the operator
 * about probe and spacer setup, then hands over to RunFOD, which calls RunFODtestCase repeatedly
 * until it can record a result. Each RunFODtestCase run starts a capture, configures the tester's
 * load limits, and waits for power-transfer messages. It also stores the run's peak temperature in
 * itempvalues and derives a test duration and the load current at which power was removed. RunFOD
 * uses those two values either to grade the peak temperature against the limit or to lower the
 * maximum current and retry after a cool-down prompt.
 */
namespace QiDataModel.QITestCases
{
    using AppFrameWork;
    using TelroTra;
    using TeldeVio;
    using QiDataModel;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    public class TD_5_4_3_1_Test_25c_Second_Part : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return this.m_ObjComm;
            }
            set
            {
                this.m_ObjComm = value;
            }
        }

        /// <summary>
        /// Run counter, incremented on every RunFODtestCase call, even calls that return early.
        /// Together with the test id it names each capture, and it keys itempvalues. Nothing in
        /// this class resets it.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Message count passed to every waitforvalidMsgsFOD call; it is zeroed in the constructor
        /// and at the start of ExecuteTestcase.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature per run, keyed by icount. Nothing here removes entries, so the maximum
        /// RunFOD reports covers every run this instance has made. Keys stay unique because icount
        /// rises before each Add.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TestCaseDetails testCase
        {
            get
            {
                return this.testObj;
            }
            set
            {
                this.testObj = value;
            }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return this._qivalidation;
            }
            set
            {
                this._qivalidation = value;
            }
        }




        public TD_5_4_3_1_Test_25c_Second_Part()
        {
            this.iFWmsgCount = 0;
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Temperature streaming stays enabled for the whole test and is switched off afterwards.
        /// The probe prompt is always shown, but RunFOD only runs when the test is selected, not
        /// force-stopped, and the spacer prompt returns OK. Returns ret, which stays false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            iFWmsgCount = 0;
            AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

            DialogResult dialogresult = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                    return false;
                dialogresult = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and FOD Aluminium ring (FOD#2) then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (dialogresult == DialogResult.OK)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts at a 1000 mA maximum load with a 60 °C temperature limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }
            AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            // In debug mode the load is left with load control on after the test.
            if (AppFrameWork.FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.DebugMode))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.LoadControlOn);

            return ret;

        }

        /// <summary>
        /// Grades the test from one or more runs and writes the outcome into qITestResult. The loop
        /// repeats only through the continue that lowers the current; every other branch returns or
        /// breaks.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool ret = false;
            try
            {
                // Each iteration is one full RunFODtestCase run with the current value of
                // dmaxcurrent_mA.
                while(true)
                {
                    double detachcurrent = 0.0;
                    double testduration = 0.0;
                    // A false return means the run never started or temperature data was not
                    // available, and it is reported as DIGITAL_PING_RETRIES at the bottom of the
                    // loop.
                    if (RunFODtestCase(dmaxcurrent_mA, out testduration, out detachcurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }
                        else if(ModuleHelper.fodReachedMaxTemp)
                        {
                            // The shared flag is cleared before returning so a later run does not
                            // see it still set.
                            ModuleHelper.fodReachedMaxTemp = false;

                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                            return false;
                        }
                        else if(ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.DIGITAL_PING_RETRIES);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                            return false;
                        }
                        else if(testduration > 0.0&&testduration<550)
                        {
                            DialogResult coolDownSelection = DialogResult.None;

                            // A detach current above 50 means power was cut above the 50 mA
                            // minimum load, so the FOD must cool before a retry. Otherwise no
                            // prompt is needed.
                            if (detachcurrent> 50)
                                coolDownSelection = CoolDownFOD(detachcurrent);
                            else
                                coolDownSelection = DialogResult.OK;

                            if (coolDownSelection == DialogResult.OK)
                            {
                                if (detachcurrent <= 50)
                                {
                                    // The maximum is taken over all runs so far. FirstOrDefault
                                    // reports the key of the first run that reached that value,
                                    // which is why the message names a run number.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // "##.###" keeps up to three decimals, so 45.12345 is
                                        // shown as 45.123.
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", (dmaxtemp).ToString(), Measurement_Unit.Degree_celsius, "None"));
                                    return ret;
                                }
                                else
                                {
                                    // Retries 50 mA below the detach current. For example, a
                                    // detach current of 730 gives a new maximum of 680, while 80
                                    // gives 30, which is raised to the 50 mA floor.
                                    dmaxcurrent_mA = (int)(detachcurrent - 50.0);
                                    if (dmaxcurrent_mA < 50)
                                        dmaxcurrent_mA = 50;
                                    continue;
                                }
                            }
                            else
                            {
                                // Cancel on the cool-down prompt ends the test as INCOMPLETE
                                // without another run.
                                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return ret;
                            }
                        }
                        else
                        {
                            // Reached when the run never saw power removed inside the window;
                            // grading then uses the recorded maxima directly.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", (dmaxtemp).ToString(), Measurement_Unit.Degree_celsius, "None"));
                            return ret;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.DIGITAL_PING_RETRIES);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception eb)
            {
                // Any exception, including one from RunFODtestCase, ends the test as INCOMPLETE
                // after logging.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOGGING_ENABLED, testCase.TestId + " -> ValidateTest()" + eb);
                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return ret;
        }

        /// <summary>
        /// Performs one powered run and reports its duration and detach current through the out
        /// parameters. It returns true only when temperature streaming and temperature data are
        /// both enabled. Force stop and skip return false before any capture starts, after icount
        /// has already been incremented.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent,int maxTemp)
        {
            bool flag = false;
            TestDuration = 0.0;
            detachCurrent = 0.0;
            this.icount++;
            if (ModuleHelper.ForceStoptestCase)
            {
                return false;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                return false;
            }
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOGGING_ENABLED, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            // Channels recorded by the capture service for this run.
            List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>()
            {
                MeasurementChannels.Ambient,
                MeasurementChannels.Coil,
                MeasurementChannels.ColdPlateDevice,
                MeasurementChannels.ColdPlateTPR,
                MeasurementChannels.ChanneCpToDevice,
                MeasurementChannels.ChanneCpToTpr
            };
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture is named test id plus run counter; run 3 of a test "X" becomes "X3". The
            // same name is used by Stop_Service and by ValidateTest's rename.
            this.ObjComm.Start_Service(this.testCase.TestId + this.icount.ToString(), measurementChannels, true, 495);
            // The finally block stops the capture service even when a step below throws.
            try
            {
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                flag = true;
                // Setup order: the operator removes the coil, the previous test case is cleared,
                // and the coil is selected. Then RPP, rectified voltage, the maximum load (this
                // run's current) and the 50 mA minimum load are configured, the FOD settings are
                // applied, and test 29 starts. Only then is the operator asked to place the coil.
                this.m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                this.ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                this.ObjComm.objTester.CoilSelection(CoilType.spreeTPRG2, true);
                Thread.Sleep(20);
                this.ObjComm.objTester.ConfigureRPP(true, 3900);
                this.ObjComm.objTester.ConfigureRectifiedVolt(5000);
                this.ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                this.ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                this.ObjComm.StartTestCase(29, 1, CoilType.spreeTPRG2, false, false, false);
                this.m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // The first wait uses the status message from AddStatusMsgs_A, which watches for a
                // full-power message.
                this.ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, this.AddStatusMsgs_A(), maxTemp, false);

                // If the last Qi message is still full power, with no foreign-object or FODD
                // assertion and no over-temperature stop, the run waits again until the power
                // transfer has lasted the ten-minute delay.
                if ((this.ObjComm.m_StrmSrv.QiMsgList.Any() && this.ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.Fullpwr && this.ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOREIGNOBJECTS) == null && this.ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FODD) == null) && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Last() throws if no power-transfer phase was found. The exception leaves
                    // through the finally and is caught in RunFOD.
                    var _LastPowerTranserMsgs = ModuleHelper.updatePhasestoList(this.ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                    double _lastPowerTransferTime = _LastPowerTranserMsgs.Last().dStopTime - _LastPowerTranserMsgs.First().dStartTime;

                    int iExtratime = 0;
                    if (_lastPowerTransferTime < ObjComm.QITimingParameters._10_MinutesDelay)
                        iExtratime = ObjComm.QITimingParameters._10_MinutesDelay - (int)_lastPowerTransferTime;

                    this.ObjComm.waitforvalidMsgsFOD(10, iExtratime + 10, iFWmsgCount, null, maxTemp, false);

                }


                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double maxTemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // The peak temperature for this run is read after the max-value tracking is
                // switched off and then stored under the run counter.
                itempvalues.Add(icount, maxTemperature);
                AssersionMsg FODmsg = this.ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FODD);
                AssersionMsg Fullpwrmsg = this.ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FULL_PWR);
                if (FODmsg != null && Fullpwrmsg != null)
                {
                    // With both assertions present, the duration runs from the end of full power
                    // to the start of the FODD assertion.
                    TestDuration = FODmsg.dStartTime - Fullpwrmsg.dStopTime;


                    // iMsgInd is used as an index into FWAserMsgList. The scan walks backwards to
                    // index 1 for the nearest ELOAD assertion before the FODD message; if none is
                    // found, detachCurrent stays 0, which RunFOD grades directly.
                    for (int i = FODmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if(this.ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = this.ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a FODD assertion, the detach current defaults to this run's maximum.
                    // With a full-power assertion, the duration runs to the stop time of the last
                    // captured Qi message, and the last ELOAD assertion overrides the current.
                    detachCurrent = dmaxcurrent_mA;
                    if (Fullpwrmsg != null)
                    {
                        TestDuration = this.ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - Fullpwrmsg.dStartTime;
                        bool loadControlOn = false;

                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.LoadControlOn)
                                    loadControlOn = true;
                                else
                                    loadControlOn = false;
                                break;
                            }
                        }
                        if (loadControlOn)
                        {
                            // The last load assertion being LoadControlOn yields -1, which RunFOD
                            // treats like a low detach current and grades directly. Setting
                            // dmaxcurrent_mA changes only the local copy, because the parameter is
                            // passed by value.
                            detachCurrent = -1.0;
                            dmaxcurrent_mA = -1;
                        }

                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                flag = false;
            }
            }
            finally
            {
            // Always clears the saving flag and stops the capture opened under the same name.
            ModuleHelper.IsTestcasesavin = false;
            this.ObjComm.Stop_Service(this.testCase.TestId + this.icount.ToString(), null,false);
            }
            return flag;
        }

        /// <summary>
        /// Switches the thermomux on if temperature data is off, so the operator can watch the FOD
        /// cool. Returns OK to retry or Cancel to abort. "#0.###" shows 730 as "730" and 0.5 as
        /// "0.5".
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dialogResult = DialogResult.Cancel;

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            dialogResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return dialogResult;
        }

        /// <summary>
        /// Renames the last capture from test id plus run counter to the bare test id. Failures are
        /// only logged, and the result is always false.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception eb)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOGGING_ENABLED, testCase.TestId + " -> ValidateTest()" + eb);
            }
            return ret;
        }

        /// <summary>
        /// Builds a one-element status message that expects a Fullpwr message, with the texts shown
        /// when it is and is not received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            int ishowMsgCount = 1;
            List<StatusMessageElement> _srmesg = new List<StatusMessageElement>();
            StatusMessageElement mesg = new StatusMessageElement(MsgType.Fullpwr, false, ishowMsgCount, MsgDecodedEnum.NONE_AMP_TESTER_PAIRED, null);
            mesg.strReceivedExpData = "Tester established Communication with BSUT.";
            mesg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _srmesg.Add(mesg);
            return new StatusMessage(_srmesg, 1);
        }


    }
}
