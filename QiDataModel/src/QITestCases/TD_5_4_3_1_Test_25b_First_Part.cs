/*
 * Runs a thermal test in which an object labelled FOD sits between a TPR#5 receiver coil and a
 * base station, and checks that its peak temperature stays within a limit. ExecuteTestcase prompts
 * the operator, then RunFOD calls RunFODtestCase in a loop. Each run starts a capture, configures
 * the tester load, waits for messages and stores the run's peak temperature in itempvalues, keyed
 * by run number. When power is cut early above 50 mA, the operator waits for cool-down and the
 * next run uses a maximum load 50 mA lower. The shared icount names each capture, which
 * ValidateTest later renames.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_1_Test_25b_First_Part:iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Counts calls to RunFODtestCase over the object's lifetime and is never reset, so it both
        /// numbers the runs and suffixes each capture name.
        /// </summary>
        int icount = 0;
        int iFWmsgCount = 0;
        /// <summary>
        /// Maps run number to that run's peak temperature; keys stay unique because icount is
        /// incremented before each Add.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_5_4_3_1_Test_25b_First_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
           
        }

        public bool ExecuteTestcase()
        {
            bool ret = false; 
            iFWmsgCount =0;
            // RunFODtestCase only proceeds when this flag and TemperatureDataEnabled are both
            // true, so it is raised before any run and lowered again once they finish.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            var result1 = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk,
            System.Windows.Forms.MessageBoxDefaultButton.Button1,
             System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Checked before the placement prompt, so a stopped sequence returns without
                // asking the operator anything.
                if (ModuleHelper.ForceStoptestCase) return false;
                var result = FWAppObj.FWHost.ShowMessage("Please place Off-centered (FOD#1) between TPR#5 and Base Station then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk,
              System.Windows.Forms.MessageBoxDefaultButton.Button1,
               System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // RunFODtestCase returns false at once while this flag is set, which RunFOD
                    // would report as inconclusive, so it is cleared before the first run.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            // Because this if has no braces, it governs the next statement: the tester's FOD load
            // returns to Upper mode only in offline mode.
            if(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.PROP_OFFLINE_MODE))

            ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Upper);
            // Always false; the outcome is reported only through TestResultObject.
            return ret; 
        }

        /// <summary>
        /// Repeats runs, lowering the load each time, until one ends without an early cutoff, the
        /// cutoff current is at or below 50 mA, the operator cancels, a flag ends the test, or a
        /// run cannot start. Detach 730 mA gives a next maximum of 680 mA; detach 90 mA gives 40,
        /// raised to 50.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool ret = false;
            try
            {
                while (true)
                {
                    double testduration = 0;
                    double detachcurrent = 0;
                    // A false return means no thermomux data, a forced stop or a skip; the loop
                    // then ends as inconclusive.
                    if (RunFODtestCase(dmaxcurrent_mA, out testduration, out detachcurrent, maxtemp))
                    {
                        // Force stop wins over the overtemperature and ping-retry flags; those two
                        // are cleared here so later test cases start without them.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.XFAILED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)", -1);
                            return false;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                            qITestResult.UpdateTestDesc($"Digital Ping Retries Exceeded", -1);
                            return false;
                        }
                        // A positive duration below 550 counts as the transmitter cutting power
                        // before the run finished; zero or longer durations go to the final
                        // evaluation.
                        if (testduration > 0 && testduration < 550)
                        {
                            System.Windows.Forms.DialogResult result =    System.Windows.Forms.DialogResult.None ;
                            // Above 50 mA the operator must confirm cool-down before the
                            // lowered-load retry. At or below 50 mA, including the -1 from an
                            // Upper-mode eload, the run is evaluated directly.
                            if (detachcurrent > 50)
                                result = CoolDownFOD(detachcurrent);
                            else
                                result = System.Windows.Forms.DialogResult.OK;
                            if ( result == System.Windows.Forms.DialogResult.OK)
                            {
                                if (detachcurrent <= 50)
                                {
                                    // The hottest peak across all runs decides the result; the
                                    // reported run is the first run holding that value.
                                    double tempVal = itempvalues.Values.Max();
                                    if (tempVal <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == tempVal).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == tempVal).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", tempVal.ToString(), Measurement_Unit.Celcius, "None"));
                                    return ret;
                                }
                                // Next run's maximum is 50 mA below the cutoff current, never less
                                // than the 50 mA minimum load.
                                dmaxcurrent_mA = (int)(detachcurrent - 50);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;

                            }
                            else
                            {
                                // Cancel in the cool-down dialog aborts the whole sequence.
                                qITestResult.UpdateTestResult(TestResult.XFAILED);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return ret;
                            }
                               

                        }
                        else
                        {
                            // Full-length run: the result again comes from the highest peak over
                            // every run so far.
                            double tempVal = itempvalues.Values.Max();
                            if (tempVal <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == tempVal).Key+ ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == tempVal).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", tempVal.ToString(), Measurement_Unit.Celcius, "None"));
                            return ret;
                        }

                    }
                    else
                    {
                        // After break, the method falls through and returns false.
                        qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception marks the test XFAILED instead of propagating to the caller.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.XFAILED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return ret;
        }

        /// <summary>
        /// Performs one run and reports through out values how long power lasted after coil removal
        /// (TestDuration) and the eload current when power stopped (detachCurrent). Returns true
        /// only when temperature data was available.
        /// </summary>
        public bool RunFODtestCase( int dmaxcurrent_mA , out double TestDuration,out double detachCurrent,int maxTemp )
        {
            bool ret = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the stop and skip checks, so run numbers can skip values; those
            // early returns also leave the capture service unstarted.
            icount++;
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, $"FOD test case : Start: Max current: {dmaxcurrent_mA} mA");
            List<MeasurementChannels> MeasurementChannelList = new List<MeasurementChannels>() { MeasurementChannels.M_COIL_CUR, MeasurementChannels.M_COIL_TEMP_TB0, MeasurementChannels.M_COIL_TEMP_TB1, MeasurementChannels.M_COIL_TEMP_TC, MeasurementChannels.M_TS_TB0_TEMP, MeasurementChannels.M_TS_TB1_TEMP }; ;
            // Reset so the peak temperature and message lists reflect only this run.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount, MeasurementChannelList, true, 495);
            // Without streamed temperature data, no load is applied and detachCurrent is set to
            // the requested maximum.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable == true && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == true)
            {
                ret = true;
                #region baseStation Empty message
                // The coil must be off the station before the tester is configured.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, true);
                #endregion
                // The short sleeps separate consecutive tester commands. The load range is set
                // from the requested maximum down to a fixed 50 mA minimum.
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // FOD mode and a 600 ms run duration are set before StartTestCase.
                QIHelper.IsFODTestEnabled = true;
               Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.TPR, false, false, false);
                #region FOD Present Message
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName,System.Windows.Forms.MessageBoxButtons.OK,false);
                #endregion
                // Peak tracking is enabled only while waiting, so MaxTemperatureValue covers the
                // period the object sits on the station.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(),maxTemp);
                // Waits longer only when capture ended in a power-loss message with no
                // voltage-limit or FOD assertion and no overtemperature stop.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PowerLoss && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.VOLT_LIMIT_REACHED) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_DETECTED) == null && ModuleHelper.fodReachedMaxTemp == false)
                {
                  // The wait is not extended if no ADT phase exists.
                  var adtPhases =  ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.ADT);
                  if (adtPhases.Count > 0)
                  {
                    var phases = adtPhases.Last().qIMsgs;
                    // The extra wait tops the last ADT phase up to the ten-minute delay, plus 10.
                    // If that delay were 600 and the phase lasted 420, the wait would be 190. A
                    // phase already longer than the delay gives a wait of 10.
                    var duration = phases.Last().dStopTime - phases.First().dStartTime;
                    int improvisetimecount = 0;
                    if (duration < ObjComm.QITimingParameters._10_MinutesDelay)
                        improvisetimecount = ObjComm.QITimingParameters._10_MinutesDelay - (int)duration;
                    ObjComm.waitforvalidMsgsFOD(10, improvisetimecount + 10, iFWmsgCount, null, maxTemp);
                  }
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double maxTempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stored after the wait so the value includes any extended period.
                itempvalues.Add(icount, maxTempvalue);
                AssersionMsg foddtect = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_DETECTED);
                AssersionMsg coilRemove = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.COIL_REMOVED);
                // With both assertions present, the duration runs from the end of coil removal to
                // the FOD assertion. detachCurrent is the nearest eloadActual value before it, or
                // stays 0 if none is found.
                if (foddtect != null && coilRemove != null)
                {
                    TestDuration = foddtect.dStartTime - coilRemove.dStopTime;
                    for (int i = foddtect.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.eloadActual)

                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a FOD assertion, the requested maximum is the default detach
                    // current.
                    detachCurrent = dmaxcurrent_mA;
                    if (coilRemove != null)
                    {
                        // Here the duration runs from the start of coil removal to the last
                        // captured Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - coilRemove.dStartTime;
                        bool ladderenableDisable = false;
                        // Takes the newest eloadActual entry; if it was in Upper mode,
                        // detachCurrent becomes -1, which RunFOD treats as at or below 50 mA.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.eloadActual)

                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Upper)
                                    ladderenableDisable = true;
                                else
                                    ladderenableDisable = false;
                                break;
                            }
                        }
                        if (ladderenableDisable)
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
                ret = false;
            }


            // Reached on both the success and no-data paths, so the capture service started above
            // is always stopped.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount, null);
            return ret;
        }
        
        /// <summary>
        /// Enables the thermomux if temperature data is off, then asks the operator to wait for
        /// ambient temperature. OK lets RunFOD retry; Cancel aborts.
        /// </summary>
        public System.Windows.Forms.DialogResult CoolDownFOD(double cutOffCurrent)
        {
            System.Windows.Forms.DialogResult dgresult = System.Windows.Forms.DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dgresult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + System.Environment.NewLine, ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);
            return dgresult;

        }
        /// <summary>
        /// Renames the last capture from TestId plus the final run number to TestId alone. Any
        /// failure is only logged, and the method always returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false; 
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId+icount,testObj.TestId );
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ret; 
        }
       


        /// <summary>
        /// Builds the expected-status list for the first wait: one PowerLoss element with operator
        /// texts for communication received or missing. The extended wait passes null instead.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> SspSerMsgList = new List<StatusMessageElement>();
            StatusMessageElement CTypeSMGS_A = new StatusMessageElement(MsgType.PowerLoss, false, 1, MsgDecodedEnum.CommTest, null);
            CTypeSMGS_A.strReceivedExpData = "Tester established Communication with BSUT.";
            CTypeSMGS_A.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            SspSerMsgList.Add(CTypeSMGS_A);
            StatusMessage statusMessage = new StatusMessage(SspSerMsgList, 1);
            return statusMessage;
        }
    }
}
