/*
 * Runs a foreign-object heating check for EPP transmitters, using a test receiver and an aluminium
 * ring placed beside it, with thermocouple readings taken from a thermomux. ExecuteTestcase
 * prompts for the setup, works out a starting maximum load and hands over to RunFOD. RunFOD calls
 * RunFODtestCase one or more times, lowering the load after each early power cut, until it can
 * judge the highest recorded temperature against the limit. Each run increments icount, names its
 * signal capture with it, and stores that run's peak temperature in itempvalues under it.
 * CoolDownFOD pauses between runs, and AddStatusMsgs supplies the expected CHARGE_STATUS message
 * for the first wait.
 */
#region using statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Newtonsoft.Json;
using AppFrameWork;
using TeldeVio;
using TelroTra;
#endregion

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC5a : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Peak temperature for each run, keyed by the run number in icount. RunFOD reports the
        /// largest value and the run it came from.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter. RunFODtestCase increments it before any early return, so every capture name
        /// TestId+icount is unique and itempvalues never sees a duplicate key.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed as is to both message waits in RunFODtestCase.
        /// </summary>
        private int iFWmsgCount = 0;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #region constructor
        /// <summary>
        /// Takes the shared tester communication object and starts with an empty validation list.
        /// </summary>
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC5a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region QI_39

        /// <summary>
        /// Always returns false; the outcome is written to testObj.TestResultObject. Non-EPP
        /// profiles are marked PASS as not applicable, and no hardware is touched.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;

            if (QIHelper._dutProfile != DutProfile.EPP)
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
                return status;
            }

            // Temperature streaming must be on before RunFODtestCase runs, because it only
            // proceeds when TemperatureStreamEnable and TemperatureDataEnabled are both true.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            QIHelper.IsFODTestEnabled = true;

            DialogResult status1 = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK,
                                                               System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true);

            // Only a selected test case runs; otherwise only the setup prompt and the cleanup
            // below take place.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                var message = FWAppObj.FWHost.ShowMessage("Please place TPR#MP3 on BSUT along with Aluminium Ring FOD",
                                                  "",
                                                  "",
                                                  MessageBoxButtons.OK,
                                                  MessageBoxIcon.Asterisk,
                                                  MessageBoxDefaultButton.Button1);
                if (message.ResponseButton == ResponseButton.OK)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    // Integer arithmetic sets the starting maximum load in mA. For example, a
                    // PotentialPowerValue of 15 gives 1250, and 5 gives 6250/15 = 416 after
                    // truncation.
                    int i_maxcurrent = (1250 * ModuleHelper.PotentialPowerValue) / 15;
                    RunFOD(i_maxcurrent, testCase.TestResultObject, 60, CoilType.MP_A11);
                }

            }
            // Streaming is switched off on every path past the EPP check, whether or not the run
            // took place.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.FODTC_AbortTestCases)) ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Constant);

            return status;

        }

        public bool ValidateTest()
        {
            bool status = false;
            try
            {
                // Renames the capture of the latest run (TestId plus the current icount) to the
                // plain TestId. A failure is only logged.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + exp);
            }
            return status;
        }

        /// <summary>
        /// Repeats runs and lowers the load until a verdict is reached; the verdict goes to
        /// qITestResult and the method returns false. dmaxcurrent_mA is the maximum load for the
        /// next run and is changed between iterations. A thrown exception ends in BrivatraQuit.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool status = false;
            try
            {
                bool passstatus = true;
                // passstatus never changes, so the loop ends only by a return or by the break when
                // a run produces no temperature data.
                while (passstatus)
                {
                    double testdurationInS = 0;
                    double detachCurrent = 0;

                    if (this.RunFODtestCase(dmaxcurrent_mA, coil, out testdurationInS, out detachCurrent, maxtemp))
                    {
                        // These three global flags are checked in this order after each run. The
                        // temperature and ping flags are cleared here, so the next test starts
                        // without them.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.BrivatraQuit);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.NoValidationData);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }

                        // A duration between 0 and 550 seconds means power was cut early, after a
                        // foreign-object assertion. A duration of 0 means no PowerTxStarted was
                        // seen, and 550 or more means a full-length run. Both of those go straight
                        // to the final verdict in the else branch.
                        if (testdurationInS > 0 && testdurationInS < 550)
                        {
                            DialogResult result = DialogResult.None;
                            // Only cuts above 400 mA ask the operator to let the ring cool down.
                            // Cancel aborts the whole test.
                            if (detachCurrent > 400) result = CoolDownFOD(detachCurrent);
                            else result = DialogResult.OK;

                            if (result == DialogResult.OK)
                            {
                                // A cut at or below 400 mA ends the search. This includes -1,
                                // which RunFODtestCase reports when the last load assertion was in
                                // constant mode.
                                if (detachCurrent <= 400)
                                {
                                    // Judges the hottest run recorded so far, not only the latest
                                    // one. FirstOrDefault names the earliest run that reached that
                                    // peak, and a maximum equal to maxtemp counts as PASS.
                                    var dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= Convert.ToDouble(maxtemp))
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    // The peak temperature is also added to the shared measurement
                                    // list.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.C, "None"));
                                    return status;
                                }
                                else
                                {
                                    // Retries 50 mA below the point where power was cut, but never
                                    // below 400. For example, a cut at 700 retries at 650, and a
                                    // cut at 420 gives 370, which is raised to 400. Both paths
                                    // fall through to another iteration.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA > 400)
                                        continue;
                                    else
                                        dmaxcurrent_mA = 400;
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.BrivatraQuit);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return status;
                            }
                        }
                        else
                        {
                            // Same verdict as above, reached when the run ended without an early
                            // cut inside the 550-second window.
                            var dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= Convert.ToDouble(maxtemp))
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.C, "None"));
                            return status;
                        }
                    }
                    else
                    {
                        // Reached when RunFODtestCase returns false: there was no temperature
                        // data, or a stop or skip flag was set before the run.
                        qITestResult.UpdateTestResult(TestResult.NoValidationData);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + exp);
                qITestResult.UpdateTestResult(TestResult.BrivatraQuit);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return status;
        }

        /// <summary>
        /// Function to run FOD Hardware test case
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            // Returns true only when temperature data was available. TestDuration and
            // detachCurrent describe the run for RunFOD, which compares them with 550 s and 400
            // mA.
            bool status = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount = icount + 1;

            // Exits before any service is started or stopped, but after icount has already moved
            // on.
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");

            List<MeasurementChannels> signalChannels = new List<MeasurementChannels>() {
                 MeasurementChannels.PTx_COIL_Amplitude,
                 MeasurementChannels.PTx_COIL_Frequency,
                 MeasurementChannels.PTx_HBRIDGE_Amplitude,
                 MeasurementChannels.PTx_HBRIDGE_Frequency,
                 MeasurementChannels.VINVoltage,
                 MeasurementChannels.VinCurrent };

            // Clears the data manager so that this run's maximum temperature does not include
            // earlier readings.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount, signalChannels, true, 95);
            // Without both streaming and live thermomux data, the run is skipped and reported as
            // having no data.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                status = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);

                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                // The rectified voltage is set to 12 V, given in mV.
                int r_mV = (1000 * 12);
                ObjComm.objTester.ConfigureRefQ_Factor();
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRectifiedVolt(r_mV);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                ObjComm.objTester.ConfigureMinimumLoad(50);
                QIHelper.IsFODTestEnabled = true;
                // The two branches differ only in the offset list passed to rPMultiRangeOffset,
                // chosen by whether PotentialPowerValue is above 10.
                if (ModuleHelper.PotentialPowerValue > 10)
                {
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase((int)TestRunType.LegacyPing, (int)ModelType.FoD, coil, true, reEntry: false, shunt: false);
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 705, 705, 705 }, new List<double> { 00, 00, 00 });
                }
                else
                {
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase((int)TestRunType.LegacyPing, (int)ModelType.FoD, coil, true, reEntry: false, shunt: false);
                    ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 470, 470, 470 }, new List<double> { 00, 00, 00 });
                }
                // The coil and ring are placed only after the test has started, so the ping and
                // power transfer begin once they are on the base station.
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK);

                // Turns on max-temperature tracking for the heating period. It is turned off again
                // before the value is read, after the waits.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                // First wait, limited by the 10-minute delay value. It watches for the
                // CHARGE_STATUS message built by AddStatusMsgs and checks maxTemp while waiting.
                ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp);

                // A second wait is needed only when charging is running, no foreign-object
                // assertion was seen (both spellings are checked) and the temperature limit was
                // not hit.
                if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.CHARGE_STATUS && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Foreignobject_Found) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ForeignObject_Found) == null) && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Takes the last Configuration phase and measures it from its first message
                    // start to its last message stop.
                    var phaseCtrl = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Configuration).Last();
                    double dDuration = phaseCtrl.qIMsgs.Last().dStopTime - phaseCtrl.qIMsgs.First().dStartTime;
                    int itimedelay = 0;
                    // Tops the heating time up to the full delay value. If the delay value is D
                    // and the phase lasted d < D, the second wait is D - d + 10. If d is D or
                    // more, the wait is 10.
                    if (dDuration < ObjComm.QITimingParameters._10_MinutesDelay)
                        itimedelay = ObjComm.QITimingParameters._10_MinutesDelay - (int)dDuration;
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, itimedelay + 10, iFWmsgCount, null, maxTemp);

                }

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var tempval = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stores this run's peak under the run number that was also used to name the
                // capture.
                itempvalues.Add(icount, tempval);

                // The foreign-object assertion is matched under either spelling of the status.
                var masserfoundmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ForeignObject_Found || x.testStatus == TestStatus.Foreignobject_Found);
                var passserfoundmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PowerTxStarted);

                // Early cut case: the duration runs from the stop of the PowerTxStarted message to
                // the start of the foreign-object message. The load at the cut is the nearest
                // earlier ELOAD_ASSERTION, treating iMsgInd as an index into FWAserMsgList. If
                // none is found, detachCurrent stays 0.
                if (masserfoundmsg != null && passserfoundmsg != null)
                {
                    TestDuration = masserfoundmsg.dStartTime - passserfoundmsg.dStopTime;
                    // The scan stops before index 0, so an assertion at the first position is
                    // never read.
                    for (int i = masserfoundmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // No cut case: detachCurrent starts as the configured maximum. If power was
                    // never started, TestDuration stays 0.
                    detachCurrent = dmaxcurrent_mA;
                    if (passserfoundmsg != null)
                    {
                        // The duration runs to the stop time of the last captured Qi message, and
                        // the last ELOAD_ASSERTION sets detachCurrent.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - passserfoundmsg.dStartTime;
                        bool eloadFlag = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Constant) eloadFlag = true;
                                else eloadFlag = false;
                                break;

                            }
                        }
                        // A constant-mode last assertion gives detachCurrent -1. RunFOD treats
                        // this as at or below 400, so it does not retry.
                        if (eloadFlag)
                        {

                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // No temperature data: detachCurrent echoes the maximum and the false result leads
                // RunFOD to report NoValidationData.
                detachCurrent = dmaxcurrent_mA;
                status = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            // The service for this run is stopped on both branches, under the same name it was
            // started with.
            ObjComm.Stop_Service(testCase.TestId + icount, null);
            return status;
        }

        /// <summary>
        /// Reconfigures the thermomux if temperature data has stopped. It then shows the cut-off
        /// current, formatted with up to three decimals, and returns the operator's OK or Cancel.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult status = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux();

            status = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
                                                                    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return status;
        }

        /// <summary>
        /// Builds a one-element status list that expects a valid CHARGE_STATUS packet. It carries
        /// operator text for the received and not-yet-received cases, telling the operator whether
        /// communication has been set up or the coil needs adjusting.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> statusMsgLst = new List<StatusMessageElement>();
            StatusMessageElement elem0 = new StatusMessageElement(MsgType.CHARGE_STATUS, false, 1, MsgDecodedEnum.PacketValid)
            {
                strReceivedExpData = "Tester established Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
            };
            statusMsgLst.Add(elem0);
            return new StatusMessage(statusMsgLst, 1);
        }

        #endregion
    }
}
