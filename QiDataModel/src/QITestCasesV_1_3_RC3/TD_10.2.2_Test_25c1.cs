/*
 * Runs a foreign-object heating test in which the tester loads a transmitter coil while a foreign
 * object sits on the base station, and the test passes or fails on the highest temperature the
 * object reaches. ExecuteTestcase prompts the operator, then RunFOD repeats RunFODtestCase,
 * lowering the maximum load current after each run in which power was cut too early. Each run
 * starts a streaming service, waits for power transfer and records that run's peak temperature in
 * a dictionary keyed by run number. The final verdict takes the highest of those peaks, and
 * ValidateTest renames the last run's capture.
 */
using AppFrameWork;

using System;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    using QiDataModel.QITestCases;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using TeldeVio;
    using TelroTra;


    /// <summary>
    /// Holds state across runs: the run counter, which names each capture and keys its temperature,
    /// and the per-run peak temperatures that RunFOD compares with its limit.
    /// </summary>
    public class TD_10_2_2_Test_25c1 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Incremented at the start of every RunFODtestCase call, including calls that return
        /// early. Each run's service and capture are named with TestId followed by this number,
        /// which ValidateTest relies on.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to zero before each execution and passed unchanged to every waitforvalidMsgsFOD
        /// call.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Maps run number to the peak temperature seen in that run. Nothing clears it, so peaks
        /// from earlier ExecuteTestcase calls on the same instance still count toward the maximum.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_10_2_2_Test_25c1()
        {
            iFWmsgCount = 0;
            // Takes the tester communication object from GetTesterCommCfgObject, which the
            // remaining methods use to drive the tester and read its message lists.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Always returns false; the verdict is written into testCase.TestResultObject by RunFOD.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Runstatus = false;
            iFWmsgCount = 0;
            DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
            // Runs only when the test is selected and the spacer prompt is confirmed with OK;
            // otherwise nothing is run or recorded.
            if (testCase.TestResultObject.m_IsSelected)
            {
                MessageBoxIcon messageBoxIcon = MessageBoxIcon.Asterisk;
                result = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and RFO#2 and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, messageBoxIcon, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                if (result == DialogResult.OK)
                {
                    // Clears the skip flag first, because RunFODtestCase returns false immediately
                    // while it is set.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts at a 1000 mA maximum load with a 60 °C temperature limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    // Stores the messages gathered across all runs for later validation under the
                    // same coil type used in the runs.
                    this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR1DirectSpacer5));
                }
            }
            return Runstatus;
        }

        /// <summary>
        /// Repeats runs until one yields a verdict and returns false on every path. When power is
        /// cut early (duration between 0 and 550) at a detach current above 50 mA, it lowers the
        /// next run's limit. Example: a detach at 420 mA gives a 370 mA limit, and a detach at 80
        /// mA gives 30 mA, raised to the 50 mA floor.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool retVal = false;

            try
            {
                while (true)
                {
                    double testDuration = 0;
                    double detachCurrent = 0;

                    // A false return means the run was stopped or skipped, or temperature
                    // streaming was not active, and it ends the loop with a partial result.
                    if (RunFODtestCase(dmaxcurrent_mA, out testDuration, out detachCurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.RESULT_ABORTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        // These flags are cleared after they are read so that a later test does
                        // not inherit them. The force-stop flag is left set.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.RESULT_ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        // A run with no detach assertion reports zero duration and takes the else
                        // branch.
                        if (testDuration > 0 && testDuration < 550)
                        {
                            DialogResult result = DialogResult.None;
                            // Detach currents of 50 mA or less need no cool-down. This includes
                            // -1, which marks a detach under constant-current load.
                            if (detachCurrent > 50)
                                result = CoolDownFOD(detachCurrent);
                            else
                                result = DialogResult.OK;
                            if (result == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    // The dictionary holds at least one entry here, because every
                                    // run that returns true adds its peak first. The lookup below
                                    // reports the run number that produced the maximum.
                                    double dmaxtemp = this.itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + this.itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + this.itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return retVal;
                                }
                                else
                                {
                                    // This run did not finish, so the loop starts another run with
                                    // a lower maximum load. No verdict is written yet.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA < 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // The operator pressed Cancel in the cool-down prompt.
                                qITestResult.UpdateTestResult(TestResult.RESULT_ABORTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return retVal;
                            }
                        }
                        else
                        {
                            // Compares the highest recorded peak with a fixed 60 °C and not with
                            // the maxtemp argument.
                            double dmaxtemp = this.itempvalues.Values.Max();
                            if (dmaxtemp <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + this.itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + this.itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return retVal;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.RESULT_PARTIALLY_COMPLETED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from a tester call, ends the test with an error
                // result and no further runs.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> RunFOD()" + ex);
                qITestResult.UpdateTestResult(TestResult.RESULT_ERROR);
                qITestResult.UpdateTestDesc("Unable to run complete Test case: " + ex.Message);
            }
            return retVal;
        }


        #region Local Methods

        /// <summary>
        /// Makes one loaded run and returns whether temperature streaming was active. It returns
        /// the cut-off timing and current through out parameters. Both stay 0 when a stop or skip
        /// flag is set, and the current equals the requested maximum when streaming was inactive or
        /// no detach was seen.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool isValid = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            if (ModuleHelper.ForceStoptestCase == true)
                return false;
            else if (ModuleHelper.IsSkip_testCase == true)
                return false;
            else
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
                List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>() { MeasurementChannels.ADCTemp1, MeasurementChannels.ADCTemp2, MeasurementChannels.ADCTemp3, MeasurementChannels.ADCTemp4, MeasurementChannels.ADCTemp9, MeasurementChannels.ADCTemp10 };
                // Resets the real-time data before the service starts, so the peak read later
                // covers only this run.
                FWAppObj.FWHost.RTDataManager.ResetDataManager();
                // The service name includes the run number. Stop_Service at the end uses the same
                // name.
                ObjComm.Start_Service(testCase.TestId + icount, measurementChannels, true, 495);
                if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    isValid = true;
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    Thread.Sleep(30);
                    ObjComm.objTester.CoilSelection(CoilType.TPR1DirectSpacer5, true);
                    Thread.Sleep(20);
                    // The load may range from 50 mA up to the current maximum for this run.
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                    ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                    // Starts peak temperature tracking, which is read back and switched off once
                    // waiting ends.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    TeldeVio.QIHelper.IsFODTestEnabled = true;
                    TelroTra.Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase_V_1_3(2, CoilType.TPR1DirectSpacer5, SectionID.FSK, false, false, null, false, -1, false, 0);
                    // The coil and foreign object must be placed only after the test case has been
                    // started, so prompt order matters here.
                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                    // The status message tells the wait to expect a negotiation message and
                    // supplies operator hints for whether it arrived.
                    ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, this.iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                    // A second wait happens only if the last Qi message is a negotiation and there
                    // is no FAIL or ERROR assertion or over-temperature stop. Any() stops Last()
                    // from throwing on an empty list.
                    if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == TeldeVio.MsgType.NEGOTIATION && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAIL) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ERROR) == null && ModuleHelper.fodReachedMaxTemp == false)
                    {
                        // Measures how long the last power-up phase lasted, from its first
                        // message's start to its last message's stop.
                        List<QIMsg> qiMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.POWERUP).Last().qIMsgs;
                        double TestTime = qiMsgs.Last().dStopTime - qiMsgs.First().dStartTime;
                        int diff = 0;
                        // If that phase was shorter than the ten-minute delay, the remaining time
                        // plus 10 is waited for. Otherwise the wait is just 10.
                        if (TestTime < ObjComm.QITimingParameters._10_MinutesDelay)
                            diff = ObjComm.QITimingParameters._10_MinutesDelay - (int)TestTime;
                        ObjComm.waitforvalidMsgsFOD(10, diff + 10, this.iFWmsgCount, null, maxTemp);
                    }
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    double FODTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    // Adds one entry per run. The key is unique because icount was incremented on
                    // entry.
                    itempvalues.Add(icount, FODTemp);
                    // The first ERROR assertion marks where power was clamped, and the first
                    // DETACH assertion marks the detach event.
                    AssersionMsg clampMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ERROR);
                    AssersionMsg detachMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.DETACH);
                    if (clampMsg != null && detachMsg != null)
                    {
                        // When both exist, the duration runs from the detach stop to the clamp
                        // start. The detach current is taken from the nearest
                        // PT2T9400ErrorStatusType message before the clamp. Index 0 is never
                        // checked.
                        TestDuration = clampMsg.dStartTime - detachMsg.dStopTime;

                        for (int k = clampMsg.iMsgInd - 1; k > 0; k--)
                        {
                            if ((ObjComm.m_StrmSrv.FWAserMsgList[k].msgType == (iMsgType)QICustomMsgsV_1_3_RC3.PT2T9400ErrorStatusType))
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[k].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Defaults to the requested maximum when no clamp was found. A run with
                        // neither assertion therefore reports zero duration.
                        detachCurrent = dmaxcurrent_mA;
                        if (detachMsg != null)
                        {
                            // With only a detach, the duration runs to the last Qi message. The
                            // current comes from the latest error-status message in the whole
                            // list.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - detachMsg.dStartTime;
                            bool IsConstant = false;
                            for (int k = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; k > 0; k--)
                            {
                                if ((ObjComm.m_StrmSrv.FWAserMsgList[k].msgType == (iMsgType)QICustomMsgsV_1_3_RC3.PT2T9400ErrorStatusType))
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[k].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[k].eloadMode == EloadMode.ConstantCurrent)
                                        IsConstant = true;
                                    else
                                        IsConstant = false;
                                    break;
                                }
                            }
                            // A constant-current load at detach returns -1, which RunFOD treats as
                            // not needing another run.
                            if (IsConstant)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }
                }
                else
                {
                    // Streaming was not active, so the run is reported invalid, but the service is
                    // still stopped below.
                    detachCurrent = dmaxcurrent_mA;
                    isValid = false;
                }
                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null);
                return isValid;
            }
        }
        /// <summary>
        /// Returns OK once the operator confirms the foreign object has cooled to ambient. Cancel
        /// makes RunFOD abort the test.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            // Switches the thermomux on if temperature data is off, before prompting for
            // cool-down.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk); 
            return result;
        }

        /// <summary>
        /// Always returns false. It only renames the capture of the last run, named TestId plus
        /// icount, to the plain TestId, and logs any failure.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false; // Flag to hold the Return value.
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + this.icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Builds the expectation passed to the first wait: one negotiation message, with the text
        /// shown depending on whether it has arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> StatusMessgElementlist = new List<StatusMessageElement>();
            StatusMessageElement eNEGMsge = new StatusMessageElement(MsgType.NEGOTIATION, false, 1, MsgDecodedEnum.TEST_INITIATION_DISPLAY);
            eNEGMsge.strReceivedExpData = "Tester established Communication with BSUT.";
            eNEGMsge.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMessgElementlist.Add(eNEGMsge);

            return new StatusMessage(StatusMessgElementlist, 1);

        }
        #endregion
    }
}
