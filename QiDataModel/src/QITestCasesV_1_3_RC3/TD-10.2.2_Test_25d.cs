/*
 * Runs a foreign-object heating test in which the tester lowers its load step by step until the
 * base station stops its power signal. The peak FOD temperature of each run is recorded, and the
 * highest one is judged against a limit. ExecuteTestcase prompts for the setup and calls RunFOD.
 * RunFOD repeats RunFODtestCase, one tester session per load step, using each run's duration and
 * detach current to decide whether to step down, stop or grade. Run results are shared through the
 * icount counter and the itempvalues map, and the global ModuleHelper flags can cut the loop
 * short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Verify the temperature the FOD reaches before BSUT removes Power Signal.
    /// </summary>
    public class TD_10_2_2_Test_25d : iTestCase
    {
        #region Private Member

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Validation helpers filled by ExecuteTestcase with the messages captured after the FOD
        /// runs.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call and never reset here;
        /// it keys itempvalues and suffixes the capture name passed to Start_Service, Stop_Service
        /// and ValidateTest.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Only ever assigned zero in this class and passed by value to both waitforvalidMsgsFOD
        /// calls.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Run number mapped to the maximum temperature seen in that run; each key is unique
        /// because icount always grows before an entry is added.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion
        #region Public Memebers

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

        #endregion
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public TD_10_2_2_Test_25d()
        {
            iFWmsgCount = 0;
            // The tester communication object is fetched once per instance and reused for every
            // run.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// method ExecuteTestcase() run the particular test case
        /// and fills the validation helpers with the captured messages.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool _status = false;
            iFWmsgCount = 0;
            DialogResult _result;
            // The probe-connection prompt is shown even when the test case is not selected; its
            // result is overwritten before it is checked.
            _result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            if
                (testCase.TestResultObject.m_IsSelected)
            {

                _result = FWAppObj.FWHost.ShowMessage("Please place RFO#3 in between TPR#5 and Base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                if (_result == System.Windows.Forms.DialogResult.OK)
                {
                    // Clears the skip flag so that RunFODtestCase does not return false straight
                    // away.
                    ModuleHelper.IsSkip_testCase = false;

                    // Starts at a 1000 mA maximum load with an 80 °C limit; the verdict is written
                    // into the test result object, not returned.
                    RunFOD(1000, testCase.TestResultObject, 80);
                    // Captures the messages accumulated over all runs, so it must follow RunFOD.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Alliance));
                }
            }
            // Stays false on every path; callers read the outcome from TestResultObject.
            return _status;
        }


        /// <summary>
        /// Run the FOD test, lowering the load until the Power Signal is removed, and evaluate the maximum FOD temperature
        /// </summary>
        /// <param name="dmaxcurrent_mA"></param>
        /// <param name="qITestResult"></param>
        /// <param name="maxtemp"></param>
        /// <returns></returns>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            // Never set to true, so every return of RunFOD gives false.
            bool testCaseResult = false;
            try
            {
                // Loops one run per load step; every exit path writes a result, a thrown
                // exception as an error.
                while (true)
                {
                    double testDuration = 0;
                    double detachCurrent = 0;
                    // A false result means no temperature stream, a force stop or a skip flagged
                    // before the run, and ends the loop with ERROR below.
                    if (RunFODtestCase(dmaxcurrent_mA, out testDuration, out detachCurrent, maxtemp))
                    {
                        // The flag checks come before the duration check, so a forced stop,
                        // overheating or exhausted digital ping retries end the test even if
                        // timing data exists.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.INFO);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // The global flag is cleared here so that it does not end the next
                            // test case.
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)");
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.SKIPPED);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        else if (testDuration > 0 && testDuration < 550)
                        {
                            // A positive duration below 550 means the station cut power early in
                            // this run. A detach current above 50 mA needs a cool-down before the
                            // next, lower step. At or below 50 mA, including the -1 that
                            // RunFODtestCase sets when the load ended in EndPower mode, the test
                            // is graded at once.
                            DialogResult _result = DialogResult.None;
                            if (detachCurrent > 50)
                                _result = CoolDownFOD(detachCurrent);
                            else
                                _result = DialogResult.OK;

                            if (_result == System.Windows.Forms.DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    // Not empty, because a true return from RunFODtestCase always
                                    // adds this run's temperature first.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // The reported run is the first key whose value equals the
                                        // maximum.
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                                                         itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                                                    itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return testCaseResult;
                                }
                                else
                                {
                                    // Steps the next run 50 mA below the current at which power
                                    // was removed; for example, 700 mA gives 650 mA, while 90 mA
                                    // gives 40 mA, which is raised to the 50 mA floor. The floor
                                    // equals the minimum load set in RunFODtestCase.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test without a verdict.
                                qITestResult.UpdateTestResult(TestResult.INFO);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return testCaseResult;
                            }
                        }
                        else
                        {
                            // Reached when the duration is zero or at least 550, meaning power was
                            // not removed early. Here the peak is compared with a fixed 80.0 while
                            // the description quotes maxtemp.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= 80.0)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                                         itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                                            itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return testCaseResult;
                        }
                    }
                    else
                    {
                        // Exits the loop through break, so execution falls to the final return.
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from the runs or from the dialogs is logged and recorded as ERROR
                // instead of propagating.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, this.testCase.TestId + " -> RunFOD()" + ex);
                qITestResult.UpdateTestResult(TestResult.ERROR);
                qITestResult.UpdateTestDesc("Unable to run complete Test case: " + ex.Message);
            }

            return testCaseResult;
        }
        /// <summary>
        /// Executes a single FOD run with the given maximum load current
        /// </summary>
        /// <param name="dmaxcurrent_mA"></param>
        /// <param name="TestDuration"></param>
        /// <param name="detachCurrent"></param>
        /// <param name="maxTemp"></param>
        /// <returns></returns>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool testresult = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early returns, so skipped calls also consume a run number.
            icount++;
            if (ModuleHelper.ForceStoptestCase) return false;
            else if (ModuleHelper.IsSkip_testCase) return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            // Measurement channels streamed by the service for this run.
            var listMsgType = new List<MeasurementChannels>()
                {
                    MeasurementChannels.VRECT,
                    MeasurementChannels.I_LOAD,
                    MeasurementChannels.POUT,
                    MeasurementChannels.Efficiency,
                    MeasurementChannels.VRectMax,
                    MeasurementChannels.IRectMax,
                };

            // Clears the real-time data, including the maximum temperature, so that each run's
            // peak is measured on its own.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The session name is the test id plus the run number; Stop_Service below must use the
            // same string.
            ObjComm.Start_Service(this.testCase.TestId + icount.ToString(), listMsgType, true, 495);

            // Without an enabled temperature stream the run is not attempted, and the false result
            // makes RunFOD report ERROR.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                testresult = true;
                // The coil must be off the station while the tester is reconfigured, before the
                // test case starts.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.Alliance, true);
                System.Threading.Thread.Sleep(20);
                // The load may range from this run's maximum current down to a fixed 50 mA
                // minimum.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak temperature tracking is enabled only for the active part of the run and is
                // switched off again before the value is read.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                // Sets a global FOD test duration of 600 on the controller before the test case
                // starts.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(2, CoilType.Alliance, SectionID.FOD_SEC, false, false, null);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK);
                // Waits up to the 10-minute delay, expecting the single digital-ping-established
                // status from AddStatusMsgs_A, with maxTemp as the temperature limit.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                // The last Qi message is a stop/start digital ping, with no end-of-test or timeout
                // and no overheat, so the station is still pinging. In that case the wait is
                // extended for whatever remains of the 10-minute window.
                if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.STOP_START_DIGITAL_PING &&
                                                        ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.END_OF_TEST) == null &&
                                                        ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TIME_OUT) == null)
                                                         && !ModuleHelper.fodReachedMaxTemp)
                {

                    // Uses the messages of the last digital ping phase only; its span runs from
                    // its first start time to its last stop time.
                    var _phasecontrolmsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Digital_Ping)
                      .Last().qIMsgs;
                    double _TotalDigitalPtime = _phasecontrolmsgs.Last().dStopTime - _phasecontrolmsgs.First().dStartTime;
                    int extendwaittime = 0;
                    // For example, if the delay value is 600 and the pinging lasted 450, the
                    // second wait gets 150 plus 10; pinging at or beyond the delay gives 0 plus
                    // 10.
                    if (_TotalDigitalPtime < ObjComm.QITimingParameters._10_MinutesDelay)
                        extendwaittime = (ObjComm.QITimingParameters._10_MinutesDelay) - (int)_TotalDigitalPtime;
                    var s = ObjComm.waitforvalidMsgsFOD(10, extendwaittime + 10, iFWmsgCount, null, maxTemp);

                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                // The peak is recorded even when no end-of-test message was captured.
                var tempval = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(icount, tempval);
                // END_OF_TEST marks where power was switched off and START marks where it was
                // switched on.
                var _PBSwitchofffrompt = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.END_OF_TEST);
                var _PBSwitchonfrompt = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.START);
                if (_PBSwitchofffrompt != null && _PBSwitchonfrompt != null)
                {

                    // When both markers exist, the duration runs from the end of START to the
                    // start of END_OF_TEST. The detach current is the most recent eload assertion
                    // before END_OF_TEST.
                    TestDuration = _PBSwitchofffrompt.dStartTime - _PBSwitchonfrompt.dStopTime;
                    for (int i = _PBSwitchofffrompt.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // If power was never switched off, the detach current defaults to the
                    // configured maximum unless an eload assertion is found below.
                    detachCurrent = dmaxcurrent_mA;
                    if (_PBSwitchonfrompt != null)
                    {
                        // With no end marker, the duration is measured up to the last captured Qi
                        // message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - _PBSwitchonfrompt.dStartTime;
                        bool EloadEnded = false;

                        // Takes the newest eload assertion; an EndPower mode means the load
                        // sequence itself finished.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.EndPower)
                                    EloadEnded = true;
                                else
                                    EloadEnded = false;
                                break;
                            }
                        }
                        if (EloadEnded)
                        {
                            // Sets -1 so that RunFOD grades the test instead of stepping the load
                            // down again.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // The data manager had no temperature data, so the run is reported as failed.
                detachCurrent = dmaxcurrent_mA;
                testresult = false;
            }
            // Runs on both branches, so the session is always stopped and the saving flag cleared.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(this.testCase.TestId + icount.ToString());
            return testresult;

        }

        /// <summary>
        /// Re-enables the thermomux if temperature data is off, then shows an OK/Cancel dialog with
        /// the cut-off current. OK lets RunFOD run the next, lower load step, and Cancel aborts the
        /// test.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            // The current is formatted with up to three decimals; for example, 612.5 is shown as
            // 612.5 mA.
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return result;
        }
        /// <summary>
        /// Validate TestCase
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool _result = false;
            try
            {
                // Renames the last capture from the id with the run number to the plain test id,
                // so only the final run's capture keeps that name.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFORMATIONAL, this.testCase.TestId + " -> ValidateTest()" + ex);
            }

            // Always false; failures are only logged.
            return _result;
        }

        /// <summary>
        /// Add faults
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> _lststatus = new List<StatusMessageElement>();

            // Expects one digital-ping-established message, with the prompts shown depending on
            // whether it has been received.
            StatusMessageElement _statuselement = new StatusMessageElement(MsgType.STOP_START_DIGITAL_PING, false, 1, MsgDecodedEnum.DIGITAL_PING_ESTABLISHED);
            _statuselement.strReceivedExpData = "Tester established Communication with BSUT.";
            _statuselement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _lststatus.Add(_statuselement);

            // Wraps the single expected element, passed with a count of one, for the first wait in
            // RunFODtestCase.
            return new StatusMessage(_lststatus, 1);
        }

        #endregion
    }
}
