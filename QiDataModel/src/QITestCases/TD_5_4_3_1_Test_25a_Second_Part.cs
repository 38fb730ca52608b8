/*
 * Runs a temperature test in which a transmitter powers a TPR#5 coil with a FOD beside it, and
 * judges the peak FOD temperature against a limit. ExecuteTestcase prompts the operator, turns on
 * temperature streaming and calls RunFOD. RunFOD loops over RunFODtestCase, which configures the
 * tester, captures one run and records that run's peak temperature in itempvalues under the run
 * counter icount. When a run is cut off early at a load above 50 mA, RunFOD asks the operator to
 * cool the FOD and retries 50 mA lower. Neither icount nor itempvalues is ever reset, and
 * ValidateTest relies on icount still naming the last run's capture.
 */
namespace QiDataModel.QITestCases
{
    using AppFrameWork;
    using TelroTra;
    using TeldeVio;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;

    public class TD_5_4_3_1_Test_25a_Second_Part : iTestCase
    {
        /// <summary>
        /// Obtained in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; every tester
        /// command, capture service and message list in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, including calls that
        /// return early. It suffixes capture names (TestId + icount) and keys itempvalues, so each
        /// run gets a new key and Add never meets a duplicate.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Zeroed in the constructor and in ExecuteTestcase, then passed unchanged to every
        /// waitforvalidMsgsFOD call.
        /// </summary>
        private int iFWmsgCount = 0;

        /// <summary>
        /// Peak temperature of each completed run, keyed by icount. RunFOD takes the maximum over
        /// all entries, so an earlier run that got hotter decides the verdict over later,
        /// lower-current runs.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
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

        public TD_5_4_3_1_Test_25a_Second_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Always returns false, because status is never assigned; the verdict goes into
        /// testCase.TestResultObject through RunFOD. Streaming is turned on before the prompts
        /// because RunFODtestCase only captures data while TemperatureStreamEnable is true, and it
        /// is turned off again after the run.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            iFWmsgCount = 0;
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            DialogResult ret = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly,
                true);

            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                    return false;
                ret = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and FOD#1 then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK,
                   MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (ret == DialogResult.OK)
                {


                    // Cleared so that RunFODtestCase, which returns false at once while this flag
                    // is set, actually runs.
                    ModuleHelper.IsSkip_testCase = false;
                    // First attempt uses a 1000 mA maximum load and a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }

            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

            // When the auto-database property is set, the FOD load is switched to LoadC after the
            // test.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue((PropertyItem)MachineProperties.Pro_IsAutoDatabase))
            {
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.LoadC);
            }



            return status;
        }

        /// <summary>
        /// Repeats runs until a verdict is reached; the return value is always false and only
        /// qITestResult carries the outcome. Force stop gives SKIPPED, reaching maximum temperature
        /// gives FAIL, exceeded ping retries give ERROR, missing thermomux data gives ERROR, and an
        /// operator Cancel gives SKIPPED. Otherwise it gives PASS or FAIL from the highest recorded
        /// temperature, plus one Temperature measurement.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {

            bool status = false;

            try
            {



                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;

                    // A false result means the run was skipped or no temperature data arrived;
                    // force stop is not re-checked on that path, so it is reported as ERROR.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.SKIPPED);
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

                            qITestResult.UpdateTestResult(TestResult.ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }

                        // A duration strictly between 0 and 550 means the run ended early. A zero
                        // duration (no PASS assertion) or a duration of 550 or more goes to the
                        // else branch and is judged directly.
                        if ((TestDuration > 0.0) && (TestDuration < 550))
                        {
                            DialogResult dr = DialogResult.None;
                            // Above 50 mA the operator must let the FOD cool before a retry. At 50
                            // mA or below, including the -1 RunFODtestCase sets when the last
                            // cutoff was in LoadC mode, no cooling is needed because the test ends
                            // here.
                            if (detachCurrent > 50)
                                dr = CoolDownFOD(detachCurrent);
                            else
                                dr = DialogResult.OK;

                            if (dr == DialogResult.OK)
                            {

                                if (detachCurrent <= 50)
                                {
                                    // Maximum over every run so far. FirstOrDefault matches that
                                    // exact value to find the key of a run that reached it, and
                                    // that key is reported as the run number.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DegreeC, "None"));
                                    return status;
                                }
                                else
                                {
                                    // Next run's maximum load is 50 mA under the current at
                                    // cutoff, with a floor of 50 mA. For example, a cutoff at 420
                                    // mA retries at 370 mA, and a cutoff at 80 mA gives 30, which
                                    // is raised to 50.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return status;
                            }

                        }
                        else
                        {
                            // Judged against the fixed value 60, which equals the maxtemp that
                            // ExecuteTestcase passes in; the description still quotes maxtemp.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DegreeC, "None"));
                            return status;
                        }
                    }

                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }



            catch (Exception ex)
            {
                // Any exception, for example Max() on an empty itempvalues, ends the loop here and
                // marks the test SKIPPED.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }

            return status;
        }

        /// <summary>
        /// Returns true only when both temperature flags are on; the out values are then filled
        /// from the assertion messages. TestDuration stays 0 when no PASS assertion exists. When
        /// temperature data is missing, detachCurrent is set to the requested maximum and the
        /// result is false.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool status = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;

            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");


            List<MeasurementChannels> lstMeasRequired = new List<MeasurementChannels>() { MeasurementChannels.Time, MeasurementChannels.InCurr, MeasurementChannels.InVol, MeasurementChannels.OutVol, MeasurementChannels.RPP, MeasurementChannels.COMDPacketsCount };

            // The data manager is reset before each run so that messages and the running maximum
            // temperature come from this run only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();

            // The capture is named TestId + icount. Stop_Service at the end uses the same name,
            // and ValidateTest later renames the last one.
            ObjComm.Start_Service(testCase.TestId + icount, lstMeasRequired, true, 495);

            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                status = true;


                // The coil must be off the base station while the tester is reconfigured. It is
                // placed back only after StartTestCase, so the transmitter first sees it with the
                // new load limits already applied.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.",
                  ModuleHelper.AppName, MessageBoxButtons.OK, true);

                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR5_Vref_BPP_2, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                // The maximum load comes from the caller and is lowered between retries by RunFOD;
                // the minimum load stays at 50 mA.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.TPR5_Vref_BPP_2, false, false);

                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.",
                  ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Enabled only while waiting for messages, so MaxTemperatureValue holds the peak
                // of this run; it is disabled before being read.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                // The first wait requires the Enter_Active status built by AddStatusMsgs_A.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp,false);

                // A run still in the status stream, with no OVERTEMPERATURE or SENSOR_ERROR
                // assertion and no maximum-temperature stop, is kept going until the ten-minute
                // window is filled. The wait is measured from the last ComPackets phase: with a
                // window of 600 and a phase lasting 450, delay is 150 and the wait gets 160.
                if (m_ObjComm.m_StrmSrv.QiMsgList.Any() && m_ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.Status_Strm && m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x =>
                  x.testStatus == TestStatus.OVERTEMPERATURE) == null && m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x =>
                  x.testStatus == TestStatus.SENSOR_ERROR) == null && ModuleHelper.fodReachedMaxTemp == false)
                {
                    List<QIMsg> qiMsgsComPackets = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.ComPackets).Last().qIMsgs;
                    double duration = qiMsgsComPackets.Last().dStopTime - qiMsgsComPackets.First().dStartTime;
                    int delay = 0;
                    if (duration < ObjComm.QITimingParameters._10_MinutesDelay)
                        delay = ObjComm.QITimingParameters._10_MinutesDelay - (int)duration;

                    ObjComm.waitforvalidMsgsFOD(10, delay + 10, iFWmsgCount, null, maxTemp, false);
                }

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double Max_Temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;

                itempvalues.Add(icount, Max_Temp);

                // Both an over-temperature assertion and a PASS assertion mean power was removed
                // after the transfer phase. TestDuration is the gap from the PASS end to the
                // over-temperature start.
                AssersionMsg objAssersionMsg = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.OVERTEMPERATURE);
                AssersionMsg objAssersionMsg1 = m_ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PASS);

                if (objAssersionMsg != null && objAssersionMsg1 != null)
                {
                    TestDuration = objAssersionMsg.dStartTime - objAssersionMsg1.dStopTime;
                    // Scans backwards from just before the over-temperature message for the
                    // nearest ExtenedAb_Fod_Cutoff entry and takes its Eload value as the cutoff
                    // current. The scan stops at index 1, so entry 0 is never examined.
                    for (int final = objAssersionMsg.iMsgInd - 1; final > 0; final--)
                    {
                        if (m_ObjComm.m_StrmSrv.FWAserMsgList[final].msgType == MsgType.ExtenedAb_Fod_Cutoff)
                        {
                            detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[final].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // With no over-temperature pair, the cutoff current defaults to the requested
                    // maximum. If a PASS exists, the duration runs from its start to the last
                    // captured message, and the latest cutoff entry, if any, supplies the current.
                    detachCurrent = dmaxcurrent_mA;
                    if (objAssersionMsg1 != null)
                    {
                        TestDuration = m_ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - objAssersionMsg1.dStartTime;
                        bool ifprotection__occurd = false;
                        for (int i = m_ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {

                            if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ExtenedAb_Fod_Cutoff)
                            {
                                detachCurrent = m_ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;

                                if (m_ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.LoadC)
                                    ifprotection__occurd = true;
                                else
                                    ifprotection__occurd = false;


                                break;
                            }
                        }

                        // A latest cutoff in LoadC mode sets detachCurrent to -1, which RunFOD
                        // treats as 50 mA or below and so ends the test with a verdict instead of
                        // retrying.
                        if (ifprotection__occurd)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                detachCurrent=  dmaxcurrent_mA;
                status=false;
            }
            
            // Runs on both branches, so the capture started above is always stopped under the same
            // name.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount, null);
            


            return status;
        }

        /// <summary>
        /// Turns the thermomux on if temperature data is not already flowing, so the operator can
        /// watch the FOD cool. It returns the operator's choice: OK lets RunFOD retry, and Cancel
        /// makes it record SKIPPED.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult ret = DialogResult.Cancel;

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            ret = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);



            return ret;
        }

        /// <summary>
        /// Renames the last run's capture (TestId + icount) to the plain TestId; earlier runs keep
        /// their suffixed names. It always returns false, and a failed rename is only logged.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;

            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return status;
        }

        /// <summary>
        /// Builds a one-element expectation that the status stream reaches Enter_Active. The two
        /// texts are the messages shown when that status is seen and when it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> PowerLosscontrolStatusElements = new List<StatusMessageElement>();
            StatusMessageElement controlStatusElement = new StatusMessageElement(MsgType.Status_Strm, false, 1, MsgDecodedEnum.Enter_Active);
            controlStatusElement.strReceivedExpData = "Tester established Communication with BSUT.";
            controlStatusElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            PowerLosscontrolStatusElements.Add(controlStatusElement);

            StatusMessage PowerLosscontrolStatus = new StatusMessage(PowerLosscontrolStatusElements, 1);

            return PowerLosscontrolStatus;
        }
    }
}
