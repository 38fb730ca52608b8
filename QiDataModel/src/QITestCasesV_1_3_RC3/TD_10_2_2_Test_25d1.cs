/*
 * Runs a foreign-object heating test on coil 25 and repeats it at lower load ceilings while the
 * transmitter keeps cutting power early above 50 mA. ExecuteTestcase prompts the operator and
 * calls RunFOD, which loops over RunFODtestCase. Each run starts a capture, sets the tester's load
 * limits, waits for Qi messages and stores that run's peak temperature in itempvalues, keyed by
 * the run counter icount. It also reports how long power lasted and the load at which it stopped,
 * and RunFOD uses these to either cool down and retry or grade the highest peak. Static
 * ModuleHelper flags are shared with the tester code and are checked after every run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25d1 : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Counts calls to RunFODtestCase. It is the run number in the result text, the key in
        /// itempvalues and the suffix of each capture name, so it must not be reset between runs of
        /// one test.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed unchanged to waitforvalidMsgsFOD; this class only ever sets it to 0.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature of each completed run, keyed by icount. icount grows on every call, so
        /// Add never meets a duplicate key.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_10_2_2_Test_25d1()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            iFWmsgCount = 0;
            DialogResult _dresult = DialogResult.None;
            // Shown every time, even when the test case is not selected; the dialog result is not
            // used.
            _dresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk);


            if (testCase.TestResultObject.m_IsSelected)
            {
                _dresult = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and RFO#3 and click Ok.", ModuleHelper.AppName,
                         MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (_dresult == DialogResult.OK)
                {
                    // Cleared first because RunFODtestCase returns straight away while this flag
                    // is set.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA load ceiling and an 80 °C limit; RunFOD lowers the
                    // ceiling itself on retries.
                    RunFOD(1000, testCase.TestResultObject, 80);
                    // enable for asserion msg validation
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Coil25));
                }
            }
            return retVal;
        }
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp)
        {
            bool retVal = false;
            try
            {
                // Each pass is one run. The loop only continues through the early-cut-off branch
                // after the operator confirms cool-down; every other outcome returns or breaks.
                while (true)
                {
                    double TestDuration_mS = 0;
                    double detachCurrer_mA = 0; 
                    // A false result covers no temperature stream and also a force stop or skip
                    // set before the run. In every such case the result is recorded as NotRunning.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration_mS, out detachCurrer_mA, maxtemp))
                    {
                        // The flags are checked in order: force stop, then over-temperature, then
                        // digital ping retries. The last two are cleared before returning so the
                        // next test case does not see them.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.UNDEFINED);
                            qITestResult.UpdateTestDesc($"unable to run complete Test case.", -1);
                            return false;
                        }
                        if(ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)", -1);
                            return false;
                        }
                        if(ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                            qITestResult.UpdateTestDesc($"Digital Ping Retries Exceeded", -1);
                            return false;
                        }
                        // A positive duration under 550 ms is the case where power ended soon
                        // after the power signal started. A zero duration or a long one falls to
                        // the grading branch.
                        if (TestDuration_mS > 0 && TestDuration_mS < 550)
                        {                            
                            DialogResult dialogResult = DialogResult.None;
                            // At 50 mA or less the run is graded directly without a cool-down
                            // prompt. A detach current of -1, set when the last load command was
                            // off, also takes this path.
                            if (detachCurrer_mA > 50)
                                dialogResult = CoolDownFOD(detachCurrer_mA);
                            else
                                dialogResult = DialogResult.OK;

                            if (dialogResult == DialogResult.OK)
                            {
                                if (detachCurrer_mA <= 50)
                                {
                                    // RunFODtestCase returns true only after adding a reading, so
                                    // itempvalues is non-empty here and Max does not throw.
                                    double maxTemp = itempvalues.Values.Max();
                                    // A peak equal to the limit counts as a pass, not Fail,
                                    // even though the description shows the limit as "<".
                                    if (maxTemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // The run number is the key of the first entry whose peak
                                        // equals maxTemp. "##.###" drops leading zeros, so 0.5
                                        // prints as ".5".
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") +" °C in run" + itempvalues.FirstOrDefault(x => x.Value == maxTemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString()+ " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == maxTemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    return retVal;
                                }
                                    // The next run's ceiling is 50 mA below the load where power
                                    // stopped. For example, a stop at 430 mA gives a ceiling of
                                    // 380 mA, and a stop at 90 mA gives 40, which is raised to the
                                    // 50 mA floor.
                                    dmaxcurrent_mA = (int)(detachCurrer_mA - 50);
                                if (dmaxcurrent_mA <= 50) dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.UNDEFINED);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return retVal;
                            }
                        }
                        else
                        {
                            // Reached when power ran long enough or its duration could not be
                            // measured. The highest peak from all runs so far is graded.
                            double maxTemp = itempvalues.Values.Max();
                            if (maxTemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") +" °C in run" + itempvalues.FirstOrDefault(x => x.Value == maxTemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString()+ " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + maxTemp.ToString("##.###") +" °C in run" + itempvalues.FirstOrDefault(x => x.Value == maxTemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString()+ " °C]", -1);
                            }

                            return retVal;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.NotRunning);
                        qITestResult.UpdateTestDesc($"Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception in a run, for example Last on an empty list, ends here and the
                // result is marked UNDEFINED.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, $"{ testCase.TestId } -> ValidateTest(){ex}");
                qITestResult.UpdateTestResult(TestResult.UNDEFINED);
                qITestResult.UpdateTestDesc($"unable to run complete Test case.", -1);
            }
            return retVal;
        }
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool retVal = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early returns, so a run number can be used up without a
            // reading being stored.
            icount++;
            if (ModuleHelper.ForceStoptestCase) return retVal;
            if (ModuleHelper.IsSkip_testCase) return retVal;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, $"FOD test case : Start: Max current: {dmaxcurrent_mA} mA");
            List<MeasurementChannels> channelsForTC = new List<MeasurementChannels>
            { MeasurementChannels.TEMP_AMBIENT, MeasurementChannels.TEMP_MAX, MeasurementChannels.TEMP1,
                    MeasurementChannels.TEMP2, MeasurementChannels.HALLSENSOR_MAXPEAK, MeasurementChannels.HALLSENSOR_MAXPEAK2};
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture is named TestId plus the run number. Stop_Service and ValidateTest use
            // the same name, so these three must stay in step.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), channelsForTC, true, 495);            
            // A run counts as executed only if temperature streaming and temperature data are both
            // enabled. Otherwise it reports the maximum current and returns false.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                retVal = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase(); System.Threading.Thread.Sleep(30);

                ObjComm.objTester.CoilSelection(CoilType.Coil25, true); System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Enables peak-temperature tracking, which is read back and switched off once the
                // waits end.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                //TESTCASE 10.2.2.25 d (1) Run
                QIHelper.IsFODTestEnabled = true;
                TelroTra.Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(2, CoilType.Coil25, SectionID.Section25, false, false, null, false, -1, false, 0, false, false);

                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // The first wait carries the PowerSearch status element from AddStatusMsgs_A. The
                // follow-up wait below passes null instead.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);


                // This branch applies only if the last Qi message is PowerTransferEnd and no
                // Restart or PTX_temp_reached status was seen. The temperature must not have hit
                // its limit either. The code then keeps waiting until the full delay has elapsed.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PowerTransferEnd && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Restart) == null
                    && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PTX_temp_reached) == null && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Takes the last power transfer phase and measures it from its first message
                    // start to its last message stop. Last throws if no such phase exists, and
                    // RunFOD catches it.
                    var totaltPTExferTimems = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                    var totaltPTExferTime = totaltPTExferTimems.Last().dStopTime - totaltPTExferTimems.First().dStartTime;
                    int delay = 0;
                    // Worked example: with a delay parameter of 600 and a transfer time of 450.7,
                    // the cast truncates to 450, so delay is 150 and the second wait gets 160.
                    if (totaltPTExferTime < ObjComm.QITimingParameters._10_MinutesDelay)
                        delay = ObjComm.QITimingParameters._10_MinutesDelay - (int)totaltPTExferTime;
                    ObjComm.waitforvalidMsgsFOD(10, delay + 10, iFWmsgCount, null, maxTemp);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double Maxstemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Recorded for every run that got this far, whatever the outcome, so the grade
                // later covers all runs.
                itempvalues.Add(icount, Maxstemp);
                var tStop4076 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Restart);
                var tStop2232 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PowerSignalStart);
                if (tStop4076 != null && tStop2232 != null)
                {
                    // Duration runs from the end of the PowerSignalStart message to the start of
                    // the Restart message.
                    TestDuration = tStop4076.dStartTime - tStop2232.dStopTime;
                    // iMsgInd is used as a position in FWAserMsgList. The scan walks backwards
                    // from the message before Restart and takes the load of the nearest
                    // QiApduEloadControl as the detach current.
                    for (int i = tStop4076.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.QiApduEloadControl)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // This default, the configured maximum, is kept when no load-control message
                    // is found. If there is no PowerSignalStart either, the duration stays 0.
                    detachCurrent = dmaxcurrent_mA;
                    if (tStop2232 != null)
                    {
                        // Without a Restart message, the duration is measured up to the stop time
                        // of the last captured Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - tStop2232.dStartTime;
                        bool found4076 = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.QiApduEloadControl)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if(ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.off)
                                    found4076 = true;
                                else
                                    found4076 = false;
                                break;
                            }
                        }
                        // If the latest load command switched the load off, -1 marks the detach
                        // current as unknown. RunFOD then treats it as 50 mA or below and grades
                        // the run.
                        if(found4076==true)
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
                retVal = false; // for testers get connected but only RTD connected and quit, test case proceeds.
            }

            ModuleHelper.IsTestcasesavin = false;
            // Stopped on every path that passes the early returns, including when no temperature
            // stream was found.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return retVal;
        }
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult retVal = DialogResult.Cancel;            
            // Turns the thermomux on if temperature data is off, so the operator can watch the
            // object cool before pressing OK.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            // OK leads RunFOD to retry at a lower load. Cancel, which is also the starting value,
            // ends the test as UNDEFINED.
            retVal = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") +" mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return retVal;
        }
        public bool ValidateTest()
        {
            bool retVal = false;
            try
            {
                // Uses the current icount, so it renames the capture of the last run
                // RunFODtestCase attempted to plain TestId.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, $"{ testCase.TestId } -> ValidateTest(){ex}"); //Exception in ValidateTest();
            }
            return retVal;
        }
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> listMessageElements = new List<StatusMessageElement>();
            // This single PowerSearch element is the only status message the first FOD wait
            // reports on. Its two strings are the texts for received and not yet received.
            StatusMessageElement Testerestablishcomms = new StatusMessageElement(MsgType.PowerSearch, false, 1, MsgDecodedEnum.SendID);
            Testerestablishcomms.strReceivedExpData = "Tester established Communication with BSUT.";
            Testerestablishcomms.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            listMessageElements.Add(Testerestablishcomms);
            return new StatusMessage(listMessageElements, 1);
        }
    }
}
