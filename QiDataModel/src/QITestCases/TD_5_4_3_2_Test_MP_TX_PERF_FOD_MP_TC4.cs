/*
 * Runs a foreign-object heating test on an EPP base station. The operator sets up the temperature
 * probes and places a receiver with a foreign object, then the code runs powered transfers and
 * records the peak foreign-object temperature of each run. ExecuteTestcase turns on temperature
 * streaming and calls RunFOD, which loops over RunFODtestCase. Each run starts a capture named by
 * the test id plus a run counter, sets up the tester load, waits for messages and stores that
 * run's peak temperature in itempvalues. It also reports how long power lasted and the load
 * current when power stopped. If the transmitter cut power quickly at a high current, RunFOD asks
 * for a cooldown and retries at a lower current; otherwise it checks the highest stored
 * temperature against the limit.
 */
using AppFrameWork;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TeldeVio;
using TelroTra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC4 : iTestCase
    {
        /// <summary>
        /// Tester communication object; the constructor fills it from
        /// GetTesterCommCfgObject(false), and every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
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

        /// <summary>
        /// Backing field for testCase; it must be set before ExecuteTestcase runs, because that
        /// method reads TestResultObject from it.
        /// </summary>
        private TestCaseDetails testObj = null;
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
        /// Peak temperature of each run, keyed by the run number icount. RunFOD takes the maximum
        /// over every entry held by this instance, so earlier runs, including those that ended in a
        /// cooldown retry, count toward the result.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter, raised at the start of each RunFODtestCase call and appended to the test id
        /// to name that run's capture; ValidateTest reuses the current value to find the latest
        /// capture.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed to both message waits; it is not changed anywhere in this class.
        /// </summary>
        int iFWmsgCount = 0;
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC4()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Only the EPP profile runs the test; any other profile is marked PASS with an
            // explanatory note.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // Streaming is switched on before the runs because RunFODtestCase goes ahead only
                // when TemperatureStreamEnable is true; it is switched off again once the runs
                // finish.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                // When the test is not selected, no run happens, but streaming is still switched
                // off and the load reset below still applies.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply ret = FWAppObj.FWHost.ShowMessage("Please place TPR#7 on BSUT along with Offset FOD", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    if (ret.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Starts with a 1000 mA maximum load, a 60 °C temperature limit and coil
                        // A11.
                        RunFOD(1000, this.testCase.TestResultObject, 60, CoilType.COIL_A11);
                    }
                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.FODTestCaseLoad))
                {
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Foreign);
                }
                // The outcome is carried by TestResultObject, not by the returned value.
                return bRetVal;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                this.testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.", -1);
                return bRetVal;
            }
        }
        public bool ValidateTest()
        {
            bool bRetVal = false;
            try
            {
                // Renames the most recent capture, which Start_Service named test id plus icount;
                // a failure is only logged.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), this.testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bRetVal;
        }
        public bool RunFOD(int dmaxcurrent_mA, QiDataModel.QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool bRetVal = false;
            try
            {
                // Each pass is one run. The loop leaves only by return or break, and it repeats
                // only after a quick power cut above 400 mA that the operator confirms with OK.
                while (true)
                {
                    double dTestDurationMS = 0, dDetachCurrent = 0;
                    // A false return, including the early exits for force stop or skip, is
                    // reported below as a tester error.
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out dTestDurationMS, out dDetachCurrent, maxtemp))
                    {
                        // Abort conditions are checked in this order: force stop, then maximum
                        // temperature reached, then digital ping retries exceeded. The last two
                        // flags are cleared so the next test starts clean.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.MANUAL_ABORT);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue + "°C)", -1);
                            return false;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.TESTER_ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                            return false;
                        }
                        // A positive duration under 550 ms counts as the transmitter removing
                        // power. For example, a run lasting 300 ms with 800 mA at cutoff leads to
                        // a cooldown prompt and then a retry at 750 mA.
                        if (dTestDurationMS > 0 && dTestDurationMS < 550)
                        {
                            DialogResult dr = DialogResult.None;
                            // The cooldown prompt appears only above 400 mA; at or below 400 mA,
                            // which also covers the -1 value, the run is judged directly.
                            if (dDetachCurrent > 400)
                                dr = CoolDownFOD(dDetachCurrent);
                            else
                                dr = DialogResult.OK;
                            if (dr == DialogResult.OK)
                            {
                                if (dDetachCurrent <= 400)
                                {
                                    // A run that returned true always added its peak here, so the
                                    // dictionary is not empty.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // The reported run is the first key whose stored value
                                        // equals the maximum.
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }

                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "",
                                   dmaxtemp.ToString(), Measurement_Unit.Celsius, "None"));

                                    return bRetVal;
                                }
                                else
                                {
                                    // The next run's maximum current is set 50 mA below the cutoff
                                    // current, with a floor of 400 mA. For example, a cutoff at
                                    // 430 mA gives 380, which is raised to 400; a cutoff at 900 mA
                                    // gives 850.
                                    dmaxcurrent_mA = (int)(dDetachCurrent - 50);
                                    if (dmaxcurrent_mA <= 400)
                                        dmaxcurrent_mA = 400;
                                }
                            }
                            else
                            {
                                // Cancel in the cooldown prompt ends the test as a manual abort.
                                qITestResult.UpdateTestResult(TestResult.MANUAL_ABORT);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return bRetVal;
                            }
                        }
                        else
                        {
                            // A duration of zero, or of 550 ms or more, means power was not cut
                            // quickly, so the temperature is judged straight away.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "",
                                   dmaxtemp.ToString(), Measurement_Unit.Celsius, "None"));


                            return bRetVal;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.TESTER_ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here, for example from Last() when no power transfer phase was
                // found, is logged and recorded as a manual abort.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.MANUAL_ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }

            return bRetVal;

        }

        /// <summary>
        /// Performs one run. TestDuration and detachCurrent start at 0; the method returns true
        /// only when temperature streaming and temperature data are both enabled.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool status = false;
            TestDuration = 0;
            detachCurrent = 0;
            // The counter is raised before the early returns, so every call uses up a run number.
            icount++;

            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");

            List<MeasurementChannels> _assignedchannels = new List<MeasurementChannels>() { MeasurementChannels.UI_1_CHANNEL_EPT, MeasurementChannels.UI_1_CHANNEL_OCP, MeasurementChannels.UI_1_CHANNEL_OVP, MeasurementChannels.UI_1_CHANNEL_SCP, MeasurementChannels.UI_1_CHANNEL_Q, MeasurementChannels.UI_1_CHANNEL_Thermomux };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();

            ObjComm.Start_Service(testCase.TestId + icount.ToString(), _assignedchannels, true, 95);
            // If either temperature flag is off, the run returns false and reports detachCurrent
            // equal to the requested maximum.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    status = true;
                    // The coil is removed while the tester is configured and the test started, and
                    // it is placed back with the foreign object only after setup.
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(coil, true);
                    int voltMv = 5000;

                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    System.Threading.Thread.Sleep(20);
                    ObjComm.objTester.ConfigureRectifiedVolt(voltMv);
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                    ObjComm.objTester.ConfigureMinimumLoad(50);
                    QIHelper.IsFODTestEnabled = true;
                    TelroTra.Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    // The received-power offset is configured after the test case starts and
                    // before the operator places the coil.
                    ObjComm.StartTestCase(29, 1, coil, true, false, false);
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true);
                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);

                    // Maximum temperature tracking is on only for the waiting period; the value
                    // read after it is switched off is stored as this run's peak.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    // The first wait passes the status message from AddStatusMsgs to check that
                    // communication with the base station was established.
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, this.iFWmsgCount, AddStatusMsgs(), maxTemp);

                    bool bnoassert = false;
                    // A second wait happens only when the last message is SignalStrength, there is
                    // no BSU ID missing or CEP timeout assertion, and the maximum temperature was
                    // not reached.
                    if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.SignalStrength)
                        if (ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.BSU_ID_Packet_Missing) == null)
                            if (ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.CEP_Timeout) == null)
                                if (ModuleHelper.fodReachedMaxTemp == false)
                                    bnoassert = true;

                    if (bnoassert)
                    {
                        // Takes the messages of the last power transfer phase; Last() throws when
                        // there is none, and RunFOD catches that.
                        List<QIMsg> listlastcompletephase = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                        double TimeSpent = listlastcompletephase.Last().dStopTime - listlastcompletephase.First().dStartTime;
                        //if there is still time to wait, wait some more and parse data, otherwise skip this part
                        int iMorWaitTimeMs = 0;
                        // Waits out the rest of the delay. For example, if TimeSpent is 200 units
                        // short of it, the second wait is 200 + 10.
                        if (TimeSpent < ObjComm.QITimingParameters._10_MinutesDelay) iMorWaitTimeMs = ObjComm.QITimingParameters._10_MinutesDelay - (int)TimeSpent;
                        ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, iMorWaitTimeMs + 10, this.iFWmsgCount, null, maxTemp);

                    }
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    double MaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    itempvalues.Add(icount, MaxTemp);

                    // When both assertions are present, the duration runs from the end of the
                    // _5W_3P_5s_BPP assertion to the start of the CEP timeout.
                    AssersionMsg asstest = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.CEP_Timeout);
                    AssersionMsg aserstart = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus._5W_3P_5s_BPP);
                    if (asstest != null && aserstart != null)
                    {
                        TestDuration = asstest.dStartTime - aserstart.dStopTime;
                        // Walks backwards from the entry just before the timeout to the nearest
                        // ControlError and takes its load value. Index 0 is never checked.
                        for (int j = asstest.iMsgInd - 1; j > 0; j--) //go one step back 
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.ControlError)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {


                        // With no CEP timeout, the detach current defaults to the requested
                        // maximum unless a ControlError is found.
                        detachCurrent = dmaxcurrent_mA;
                        if (aserstart != null)
                        {
                            // Without a timeout, the duration runs to the stop time of the last
                            // captured message.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - aserstart.dStartTime;
                            bool bineload = false;
                            for (int j = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; j > 0; j--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.ControlError)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[j].eloadMode == EloadMode.Foreign) bineload = true;
                                    else bineload = false;
                                    break;
                                }
                            }
                            // If the latest ControlError was in Foreign load mode, detachCurrent
                            // becomes -1. RunFOD treats that as at or below 400, so no cooldown or
                            // retry follows.
                            if (bineload)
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
                    status = false;
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                status = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            // Stops the capture under the same name it was started with.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());

            return status;
        }



        /// <summary>
        /// If no temperature data is flowing, the thermomux is turned on so the operator can watch
        /// the object cool. The dialog result goes back to RunFOD, where OK retries and anything
        /// else aborts.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult retVal = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            retVal = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                                      ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return retVal;
        }
        /// <summary>
        /// Builds the expectation for the first wait: a single SignalStrength element with the
        /// texts to show once communication is seen or while it is still missing. The second wait
        /// passes null instead.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            StatusMessage retVal = null;
            List<StatusMessageElement> msglist = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.BSUT_Action_receiving_Power);
            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msglist.Add(element);
            retVal = new StatusMessage(msglist, 1);
            return retVal;
        }
    }
}
