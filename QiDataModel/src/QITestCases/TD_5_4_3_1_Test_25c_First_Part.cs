/*
 * Runs a foreign-object heating test on a base station as a series of runs, lowering the maximum
 * load current between runs while the transmitter keeps cutting power early, then grades the
 * hottest temperature reading seen against a limit. ExecuteTestcase prompts the operator and calls
 * RunFOD, which loops over RunFODtestCase. Each run starts a capture named after the test id and
 * run counter, configures the tester and waits for messages. It then stores the run's peak
 * temperature in itempvalues and reads the ping-to-end duration and cut-off load from the
 * assertion messages. CoolDownFOD pauses between runs for the FOD to cool, and ValidateTest
 * renames the last capture afterwards; outcomes go to the test result object, not the return
 * values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TeldeVio;
using TelroTra;
using System.Threading;
using System.Linq;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_1_Test_25c_First_Part : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { 
            get { return testObj; } 
            set { testObj = value; } 
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, even one that
        /// returns early; it suffixes capture names and keys itempvalues, and is never reset, so it
        /// keeps counting across executions of the same instance.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed to each waitforvalidMsgsFOD call; zeroed by the constructor and at the start of
        /// ExecuteTestcase and not changed elsewhere here.
        /// </summary>
        private int iFWmsgCount = 0;

        /// <summary>
        /// Peak temperature per run, keyed by icount. Entries are never removed, so the maximum
        /// graded in RunFOD covers every run this instance has made; a key is never reused because
        /// icount only grows.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_5_4_3_1_Test_25c_First_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            Boolean status = false;
            iFWmsgCount = 0;
            // Turned on before any run because RunFODtestCase only proceeds when this flag and
            // TemperatureDataEnabled are both set; it is switched off again after the runs finish.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                      
            // The answer to this prompt is not checked; it is overwritten by the next prompt.
            DialogResult userSelection = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // A forced stop leaves here without touching the test result.
                if (ModuleHelper.ForceStoptestCase)
                {
                    return false;
                }
                userSelection = FWAppObj.FWHost.ShowMessage("Please place FOD Aluminium ring (FOD#2) on Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                if (userSelection == DialogResult.OK)
                {
                    // Cleared so RunFODtestCase does not return early because of a skip flag left
                    // set earlier.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts at 1000 mA maximum load with a 60 °C limit; RunFOD lowers the current
                    // on later runs.
                    RunFOD(1000, testCase.TestResultObject,60);
                }
            }
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            // When the FOD load-control property is set, the tester's electronic load is put back
            // to fixed mode after the test.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.FODLoadControl))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.ELOAD_FIXED);
            // Always false; the outcome is reported through TestResultObject.
            return status;
        }
        /// <summary>
        /// Adds the Received or Not Received Messges to the StatusMesage instance
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> iStatmsgs = new List<StatusMessageElement>();
            
            // One expected firmware-received signature packet; the two texts are shown depending
            // on whether it arrives.
            StatusMessageElement FWMsgObj = new StatusMessageElement(MsgType.FW_Msg_RX, false, 1, MsgDecodedEnum.Signature_Packet);

            FWMsgObj.strReceivedExpData = "Tester established Communication with BSUT.";
            FWMsgObj.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            iStatmsgs.Add(FWMsgObj);
            return new StatusMessage(iStatmsgs, 1);
        }

        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp)
        {
            bool status = false;
            try
            {
                // Each pass is one heating run. The loop ends only by returning or by a failed
                // run; it repeats only when power was cut within the duration window above 50 mA
                // and the operator confirmed cool-down.
                while (true)
                {
                    double testDur = 0;
                    double detachCurrent = 0;

                    // A true result means the temperature stream was active and a temperature was
                    // stored in itempvalues, so the Max calls below always have data.
                    if (RunFODtestCase(dmaxcurrent_mA, out testDur, out detachCurrent,maxtemp))
                    {

                        // The flags are checked in this order after a run; the over-temperature
                        // and ping-retry flags are cleared here so a later test does not see them.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.SKIPPED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }


                        // A positive duration under 550 means the transmitter stopped power early
                        // in the run. Zero (no ping detected) or 550 and above counts as a run
                        // that held power, so the results are graded directly.
                        if (testDur > 0 && testDur < 550)
                        {
                            DialogResult dRes = DialogResult.None;
                            // Above 50 mA another run follows, so the operator must first let the
                            // FOD cool; at 50 mA or less (including the -1 set for a fixed load)
                            // the runs end.
                            if (detachCurrent > 50)
                                dRes = CoolDownFOD(detachCurrent);
                            else
                                dRes = DialogResult.OK;

                            if (dRes == DialogResult.OK)
                            {
                                if(detachCurrent <= 50)
                                {
                                    // Grades the hottest of all runs; the description names the
                                    // first run that reached that value.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    // The peak temperature is also stored as a measurement.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Temp, "None"));
                                    return status;
                                }
                                else
                                {
                                    // Next run uses 50 mA below the cut-off current, but never
                                    // below 50. Example: a cut-off at 820 mA gives 770 mA; one at
                                    // 90 mA gives 40, raised to 50.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Cancel on the cool-down prompt marks the test skipped.
                                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return status;
                            }
                        }
                        else
                        {
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Temp, "None"));
                            return status;
                        }
                    }
                    else
                    {
                        // This text is also used when RunFODtestCase returned early because the
                        // stop or skip flag was set.
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop and marks the test skipped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            // Always false.
            return status;
        }

        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent,int maxTemp)
        {
            Boolean status = false;
            // Outputs are zeroed first so every early return leaves them at 0.
            TestDuration = 0;
            detachCurrent = 0;
            icount++;

            // Both early returns happen before the capture is started, so no Stop_Service is
            // needed for them.
            if (ModuleHelper.ForceStoptestCase)
            {
                return false;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                return false;
            }
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");
            List<MeasurementChannels> eChannel = new List<MeasurementChannels>() { MeasurementChannels.RPP, MeasurementChannels.VOUT, MeasurementChannels.IOUT, MeasurementChannels.FOD, MeasurementChannels.THERMO_MUX_TEMP_CHANNEL_1, MeasurementChannels.THERMO_MUX_TEMP_CHANNEL_2 };
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture name is the test id followed by the run number; Stop_Service at the end
            // uses the same name and ValidateTest renames the last one.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), eChannel, true, 495);

            // Without an active temperature stream the run is not performed and false is returned,
            // which RunFOD reports as incomplete.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                status = true;

                // Setup order: coil removed, previous case cleared, coil selected, RPP, rectified
                // voltage and load limits set, then the case is started before the operator places
                // the receiver coil with the FOD.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.SMSA, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, (ushort)3900);
                ObjComm.objTester.ConfigureRectifiedVolt((ushort)5000);
                // Maximum load is the current chosen by RunFOD; the minimum stays at 50 mA,
                // matching the 50 mA floor there.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.SMSA, false, false, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Peak temperature tracking is on only for the waiting below and is read back
                // afterwards.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // Waits up to the 10-minute delay for the signature packet listed by
                // AddStatusMsgs_A, with maxTemp passed as the temperature limit.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);
                // If the last message is a received firmware message, no FOD pass or fail
                // assertion has arrived and the temperature limit was not hit, the run is treated
                // as unfinished and an extra wait is made.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.FW_Msg_RX &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_Test_Failed) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_Test_Passed) == null &&
                    !ModuleHelper.fodReachedMaxTemp )
                {
                    var digitalPingPhases = (ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs())).FindAll(x => x.PhaseType == Phase_Type.Digitalping);
                    if (digitalPingPhases.Any() && digitalPingPhases.Last().qIMsgs.Any())
                    {
                        var qIPhaseControls = digitalPingPhases.Last().qIMsgs;

                        // Span of the last digital-ping phase, from the start of its first message
                        // to the stop of its last.
                        double voltageWitnTime = qIPhaseControls.Last().dStopTime - qIPhaseControls.First().dStartTime;
                        int addtime = 0;
                        // The extra wait tops the span up to the 10-minute delay, plus 10.
                        // Example: a span of 250 gives the delay minus 250, plus 10; a span at or
                        // over the delay gives just 10.
                        if (voltageWitnTime < ObjComm.QITimingParameters._10_MinutesDelay)
                            addtime = ObjComm.QITimingParameters._10_MinutesDelay - (int)(voltageWitnTime);
                        ObjComm.waitforvalidMsgsFOD(10, addtime + 10, iFWmsgCount,null, maxTemp, false);
                    }
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double dmaxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stored under this run's number; RunFOD later takes the maximum across runs.
                itempvalues.Add(icount, dmaxtemp);

                AssersionMsg asserMsgA_fldstrt = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_Test_Passed);
                AssersionMsg asserMsgA_ExpVoltReached = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Ping_Detected);

                // With both a passed assertion and a detected ping, the duration runs from the end
                // of the ping to the start of the pass.
                if (asserMsgA_fldstrt != null && asserMsgA_ExpVoltReached != null)
                {
                    TestDuration = asserMsgA_fldstrt.dStartTime - asserMsgA_ExpVoltReached.dStopTime;
                    // Walks backwards from just before the pass message down to index 1 for the
                    // latest voltage-shift message; its load value is the cut-off current. If none
                    // is found detachCurrent stays 0, which RunFOD treats as a final run.
                    for (int i = asserMsgA_fldstrt.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.VoltageShiftMessage)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }

                }
                else
                {
                    // Without a pass assertion the cut-off current defaults to the requested
                    // maximum.
                    detachCurrent = dmaxcurrent_mA;
                    if (asserMsgA_ExpVoltReached != null)
                    {
                        // Duration runs from the start of the ping to the stop of the last
                        // captured message; with no ping detected it stays 0 and RunFOD grades the
                        // run directly.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - asserMsgA_ExpVoltReached.dStartTime;

                        bool isfixedLoad = false;
                        // Scans from the end down to index 1 for the newest voltage-shift message,
                        // taking its load value and noting whether the load was fixed.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.VoltageShiftMessage)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ELOAD_FIXED)
                                    isfixedLoad = true;
                                else
                                    isfixedLoad = false;
                                break;
                            }
                        }

                        // A fixed load sets the cut-off current to -1, which RunFOD treats as at
                        // or under 50 mA, so no further run is made.
                        if (isfixedLoad)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // When the stream is unavailable the cut-off current is the requested maximum and
                // the result is false.
                detachCurrent = dmaxcurrent_mA;
                status = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            // Stops the capture started above under the same name.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return status;
        }
       
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult status = DialogResult.Cancel;
            // Turns the thermomux on if temperature data is not flowing, so temperature data is
            // collected while the prompt is open.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            // OK continues with the next run at the lowered current; Cancel makes RunFOD mark the
            // test skipped. The cut-off shows up to three decimals, e.g. 812.5 as 812.5 and 820 as
            // 820.
            status = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
                "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            
            return status;
        }

        public Boolean ValidateTest()
        {
            Boolean status = false;
            try
            {
                // Renames the capture of the last run (test id plus run number) to the plain test
                // id; failures are only logged.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            // Always false.
            return status;
        }
    }
}
