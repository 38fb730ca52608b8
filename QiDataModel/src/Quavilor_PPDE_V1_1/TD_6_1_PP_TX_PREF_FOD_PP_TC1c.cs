/*
 * Runs a foreign-object heating test on a base-station device under test, then checks the message
 * sequence captured during it. ExecuteTestcase prompts the operator and calls RunFOD. RunFOD calls
 * RunFODtestCase in a loop: each run sets the tester load, captures messages and the peak
 * thermomux temperature, and works out how long the transmitter kept power and at what load it
 * stopped. If power stops early, the operator lets the object cool and RunFOD retries with a lower
 * maximum load until a temperature verdict is reached. ValidateTest later walks the stored capture
 * and marks the negotiation steps for manual check. The run counter icount names each capture and
 * keys each run's peak temperature.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;
using TeldeVio;
using TelroTra;
using System.Windows.Forms;
using System.Threading;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
    /// <summary>
    /// Sets results through TestCaseDetails.TestResultObject and QITestResult objects. The bool
    /// returns of ExecuteTestcase, RunFOD, RunFODtestCase's callers and ValidateTest carry no
    /// verdict.
    /// </summary>
    public class TD_6_1_PP_TX_PREF_FOD_PP_TC1c : iTestCase
    {
        /// <summary>
        /// Tester communication object from the constructor. All load control, message capture and
        /// operator prompts go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the captured messages of the run. An entry is added only after the coil-placement
        /// prompt is confirmed, and ValidateTest reads only the first entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Incremented once per RunFODtestCase call, even on an early return. It makes each capture
        /// name TestId+icount unique and is the key in itempvalues.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to 0 in ExecuteTestcase and passed unchanged to both waitforvalidMsgs_PPDE_FOD
        /// calls.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Maps run number to the peak temperature seen in that run. RunFOD clears it before each
        /// run, so during a verdict it holds at most the current run's entry.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Gets the shared tester configuration (the false argument is passed as is) and starts
        /// with an empty validation list. Without that list, ExecuteTestcase and ValidateTest would
        /// fail on Add and Count.
        /// </summary>
        public TD_6_1_PP_TX_PREF_FOD_PP_TC1c()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Entry point for the test. Only the BPP profile runs the measurement; any other profile
        /// is recorded as manual check with a not-applicable note, which ValidateTest then leaves
        /// untouched.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool isSuccess = false;

            // For non-BPP profiles no prompt is shown, no capture is made, and qIvalidationhelpers
            // stays empty.
            if(QIHelper._dutProfile==DutProfile.BPP)
            {

                // The temperature stream must be on before RunFODtestCase, which checks this flag
                // together with TemperatureDataEnabled before it measures anything.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                iFWmsgCount = 0;

                DialogResult promptResult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux."
          , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                // If the test case is not selected, only the wiring prompt is shown. The stream is
                // then switched off again and nothing is recorded.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    promptResult = FWAppObj.FWHost.ShowMessage("Please place TPR#PP1A coil at RFO#2 max position and then click Ok."
             , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                    if (promptResult == DialogResult.OK)
                    {
                        // Clears the skip flag so that RunFODtestCase does not return straight
                        // away.
                        ModuleHelper.IsSkip_testCase = false;
                        QITestResult qITest = new QITestResult("TD_6_1 : Verify FO Temperature", 1);
                        // Starts with a 1000 mA maximum load and a 60 °C limit. RunFOD may lower
                        // the load on later runs.
                        RunFOD(1000, qITest, 60);
                        testObj.TestResultObject.AddTest(qITest);
                        // Snapshots the messages of the last capture with coil PP1a for
                        // ValidateTest. This happens even if RunFOD ended as not tested or
                        // aborted.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PP1a));
                    }
                }

                // The stream is switched off after the test. When the ChangeLoadAsPerTestCase
                // property is set, the tester load is then put in FOD mode.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if ((bool)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.ChangeLoadAsPerTestCase))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.FOD);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_MANUAL_CHECK);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.");
            }
            return isSuccess;
        }
   
        #region RunTestCases
        /// <summary>
        /// Retry loop around RunFODtestCase that ends with exactly one verdict on qITestResult.
        /// Example with the caller's 1000 mA: power stops after a short duration at 750 mA. The
        /// operator cools the object and confirms, and the next run uses 650 mA. This repeats until
        /// the detach current is at most 100, the duration is out of range, or a stop, cancel or
        /// missing-data case returns.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool isSuccess = false;
            try
            {
                // Each pass is one heating run. Every exit is a return or the break in the no-data
                // branch.
                do
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;
                    // Clearing first means each verdict uses only the current run's peak
                    // temperature. The key printed as the run is the current icount.
                    itempvalues.Clear();
                    // A false result covers several cases: a force stop, a skip, or no thermomux
                    // stream or data. All of them are reported below as missing thermomux data.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {
                        // Checked after the run so that a stop requested during the capture wins
                        // over any temperature verdict.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return isSuccess;
                        }

                        // Set elsewhere when the tester sees too high a temperature. The flag is
                        // reset here so it does not carry into a later test.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature ("
                            + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue + "°C)");
                            return isSuccess;
                        }

                        // A duration above 0 and below 550 is taken as the transmitter stopping
                        // power early. A duration of 0 means neither FOD assertion was found, and
                        // that case goes to the direct verdict in the final else.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult promptResult = DialogResult.None;
                            // The cool-down prompt is shown only for detach currents of 100 or
                            // more. Lower values, including the -1 from RunFODtestCase, go
                            // straight on as if OK.
                            if (detachCurrent >= 100)
                                promptResult = CoolDownFOD(detachCurrent);
                            else
                                promptResult = DialogResult.OK;

                            // Cancel in the cool-down prompt ends the test as not tested.
                            if (promptResult == DialogResult.OK)
                            {
                                // At or below 100 mA there is no lower load left to try, so the
                                // peak temperature is judged against maxtemp. A detach current of
                                // exactly 100 shows the cool-down prompt first and is then judged
                                // here.
                                if (detachCurrent <= 100)
                                {
                                    // Cannot be empty here, because a successful RunFODtestCase
                                    // has just added this run's entry.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run"
                                        + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run"
                                        + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    return isSuccess;
                                }
                                else
                                {
                                    // Next run's maximum is 100 mA below where power stopped, but
                                    // never under 100. Example: detach at 150 gives 50, which is
                                    // raised to 100.
                                    dmaxcurrent_mA = (int)detachCurrent - 100;
                                    if (dmaxcurrent_mA < 100)
                                        dmaxcurrent_mA = 100;
                                }

                            }
                            else
                            {
                                // The operator chose Cancel in the cool-down prompt.
                                qITestResult.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return isSuccess;
                            }
                        }
                        else
                        {
                            // Duration is 0 or 550 or more: the transmitter kept power, or no FOD
                            // start was seen. The peak is compared with a fixed 60 °C.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run"
                                + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run"
                                + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            return isSuccess;
                        }
                    }
                    else
                    {
                        // Break rather than return so that control reaches the common return after
                        // the loop.
                        qITestResult.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                } while (true);
            }
            catch (Exception Ex)
            {
                // Any exception during a run, such as an unexpected null message, ends the test as
                // ABORT.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.debug_print, testCase.TestId + " -> ValidateTest()" + Ex);
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return isSuccess;
        }

        /// <summary>
        /// One heating run. The out values give the power duration and the load current at detach,
        /// and the return value says whether temperature data was available. It always calls
        /// Stop_Service unless a force stop or skip returns before capture starts.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool isSuccess = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early returns, so a skipped call still uses up a run number.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return isSuccess;

            if (ModuleHelper.IsSkip_testCase)
                return isSuccess;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.debug_print, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");
            // Measurement channels requested from the tester for this capture.
            List<MeasurementChannels> mClmnReqFWdata = new List<MeasurementChannels>() {
                                    MeasurementChannels.VRECT, MeasurementChannels.IRECT, MeasurementChannels.VOUT,
                                    MeasurementChannels.IOUT, MeasurementChannels.Vrecttrim,MeasurementChannels.Voututrim};
            // Clears the previous run's data, including the tracked maximum temperature, before
            // the new capture starts.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture is named TestId plus run number. Stop_Service below uses the same name,
            // and ValidateTest renames the last one.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), mClmnReqFWdata, true, 495);
            // Both the stream flag and live thermomux data are needed. Without them the run is
            // reported as failed with detachCurrent set to the requested maximum.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                isSuccess = true;

                // The coil must be off the base station before the tester is reconfigured and the
                // new session starts.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.",
                    ModuleHelper.AppName,MessageBoxButtons.OK, true);
                // The short sleeps separate the tester commands that clear, select the coil and
                // set the load.
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TP0d, true);
                Thread.Sleep(20);
                // The load range for this run goes from 100 mA up to the current maximum, which
                // RunFOD lowers between runs.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(100, 1);
                // Peak tracking stays on from here until the captures end, so MaxTemperatureValue
                // covers the whole run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                // Sets the FOD test duration in the controller to 600 ms.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;

                // Starts the tester session before the coil is placed, so the capture includes the
                // session from its first messages.
                ObjComm.startTestCaseQuavilorPpdeV110(1, CoilType.TP0d, SectionID_PPDE_1_0.PingCalibration, false, false, false);

                // The operator places the coil together with the foreign object. Power transfer
                // and heating begin after this.
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", 
                    ModuleHelper.AppName, MessageBoxButtons.OK,false);
                // First wait uses the 10-minute delay parameter and the status message from
                // AddStatusMsgs_A, so the operator sees whether communication is up. It also
                // passes maxTemp for temperature monitoring.
                ObjComm.waitforvalidMsgs_PPDE_FOD(10, ObjComm.QITimingParameters._10_MinutesDelay
                    ,iFWmsgCount, AddStatusMsgs_A(), maxTemp, true);
                // The capture is extended only if the session is still in control-error traffic,
                // neither FOD end nor temperature-detection assertion was seen, and the limit was
                // not hit.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.ControlError &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_MonitoringPeriodEnded) == null &&
                   ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_TemperatureDetection) == null
                   && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Takes the messages of the last ID3 phase. This assumes at least one such
                    // phase exists, and an empty result throws into RunFOD's catch.
                    var p= ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.PhaseType_ID3).
                        Last().qIMsgs;
                    // Time span of that phase, from its first start to its last stop.
                    var dur = p.Last().dStopTime - p.First().dStartTime;
                    int extrapktsdelay = 0;
                    // Waits only for what is left of the 10-minute period. Example: a 10-minute
                    // value of 600 and a phase of 450 give 150, plus the 10 added below. A phase
                    // already as long as the period adds only those 10.
                    if (dur < ObjComm.QITimingParameters._10_MinutesDelay)
                        extrapktsdelay = ObjComm.QITimingParameters._10_MinutesDelay - (int)dur;
                    // The second wait passes no status message and false for the last flag.
                    ObjComm.waitforvalidMsgs_PPDE_FOD(10, 
                        extrapktsdelay + 10, iFWmsgCount, null, maxTemp,false);
                }
                // Peak tracking stops before the value is read, so the stored peak belongs only to
                // this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var maxValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // The key is the run number, so entries never collide across runs.
                itempvalues.Add(icount, maxValue);
                // The temperature-detection assertion marks where the transmitter stopped power.
                // The monitoring-start assertion marks where the FOD period began.
                AssersionMsg startCoolDown = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_TemperatureDetection);
                AssersionMsg CoolDownend = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_MonitoringPeriodStart);
                // With both assertions present, the duration runs from the end of monitoring start
                // to the start of detection. The detach current is the load from the assertion
                // just before detection.
                if (startCoolDown != null && CoolDownend != null)
                {
                    TestDuration = startCoolDown.dStartTime - CoolDownend.dStopTime;
                    // The load value comes from the assertion whose index is one less than the
                    // detection assertion's index.
                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.iMsgInd == startCoolDown.iMsgInd - 1).EloadValue;
                }
                else
                {
                    // With no detection assertion, the detach current defaults to the configured
                    // maximum. The duration then stays 0 unless monitoring start was seen.
                    detachCurrent = dmaxcurrent_mA;
                    if (CoolDownend != null)
                    {
                        // Without a detection event, the duration runs from monitoring start to
                        // the end of the last captured message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - CoolDownend.dStartTime;
                        bool isOnmessage = false;
                        // Scans from the newest assertion backwards, and the first ELOAD_ASSERTION
                        // found gives the detach current.
                        for (int i=ObjComm.m_StrmSrv.FWAserMsgList.Count-1;i>0;i--)
                        {
                            if(ObjComm.m_StrmSrv.FWAserMsgList[i].msgType==MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.FOD)
                                    isOnmessage = true;
                                else
                                    isOnmessage = false;
                                break;
                            }
                        }
                        // If that last load assertion was in FOD mode, the detach current becomes
                        // -1. RunFOD then gives a verdict without a cool-down prompt or a retry.
                        if(isOnmessage)
                        {
                            detachCurrent = -1;
                        }
                    }

                }
            }
            else
            {
                // No temperature data: the run reports failure and leaves duration at 0.
                detachCurrent = dmaxcurrent_mA;
                isSuccess = false;
            }

            // Clears the module's saving flag and closes the capture opened under the same name.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return isSuccess;
        }

        /// <summary>
        /// Asks the operator to wait until the object is back at ambient temperature. OK allows
        /// RunFOD to retry and Cancel ends the test. The current is shown with up to three
        /// decimals, so 650 prints as 650 and 412.5 as 412.5.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult res = DialogResult.Cancel;

            // Switches the thermomux on again through the tester if temperature data is not
            // currently enabled.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            res = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") +
                " mA \n" + "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                ModuleHelper.AppName,
                MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);


            return res;
        }
        #endregion
        #region validataion methods
        /// <summary>
        /// Renames the last capture to the plain test id, then checks the stored messages. With no
        /// capture, and unless the case was marked manual check for a non-BPP profile, the result
        /// becomes not tested.
        /// </summary>
        public bool ValidateTest()
        {
            bool IsSuccess = false;
            try
            {
                // Only the last run's capture, TestId plus the current icount, gets the plain test
                // id. Earlier retry captures keep their numbered names.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
                if (qIvalidationhelpers.Count > 0)
                {
                    IsSuccess = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that ValidateTest1 left on the test result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.TEST_RESULT_MANUAL_CHECK)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

                return IsSuccess;
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.debug_print, testCase.TestId + " -> ValidateTest()" + Ex);
            }
            return IsSuccess;
        }

        /// <summary>
        /// Walks the negotiation in phase ID3 and adds up to seven numbered sub-results to qITest.
        /// Steps that are found are marked for manual check and never as pass. The chain stops at
        /// the first step that is missing, except that too few control errors do not stop it.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool IsSuccess = false;
            try
            {

                QITestResult qITest5V = new QITestResult("TD_6_1 : Regulate to 5V", 1);
                QITestResult qITest100mA = new QITestResult("TD_6_1 : Switch load current to 100mA", 2);
                QITestResult qITest10CCEP = new QITestResult("TD_6_1 : Verify 10 consequent control error packets", 3);
                QITestResult qITestReq28 = new QITestResult("TD_6_1 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult qITest40CCEP = new QITestResult("TD_6_1 : Verify 40 consequent control error packets", 5);
                QITestResult qITestPPSET = new QITestResult("TD_6_1 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult qITest10V = new QITestResult("TD_6_1 : Regulate to 10V", 7);
                // Looks for the ID3 phase with the arguments default, 40 and Proprietary_0x28. A
                // null result means the negotiation was not captured.
                var phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PhaseType_ID3, default, 40, MsgType.Proprietary_0x28);
                if (phase3 != null)
                {
                    // Checks voltage regulation at 5 V in the phase. The chain goes on only when
                    // this sets the sub-result to manual check.
                    ObjComm.objhelper.validateVR(qITest5V, phase3.qIMsgs, 5, 5, true);
                    qITest.AddTest(qITest5V);
                    if (qITest5V.TestResult == TestResult.TEST_RESULT_MANUAL_CHECK)
                    {
                        // Start point for the load search: the first assertion whose numeric
                        // msgType is 4085. If there is none, FindIndex gives -1.
                        var startIndex = qIvalidationhelper.FWassersionMsgs.FindIndex(x => (int)x.msgType == 4085);
                        // Looks for an exact 100 mA ping-frequency load assertion first. If none
                        // is found, it accepts any load between 98 and 102 mA.
                        var iExactload100mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 100, EloadMode.PingFrequency, startIndex);
                        if (iExactload100mA==null)
                            iExactload100mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 98, 102, EloadMode.PingFrequency, startIndex);
                        if (iExactload100mA != null)
                        {
                            qITest100mA.UpdateTestResult(TestResult.TEST_RESULT_MANUAL_CHECK);
                            qITest100mA.UpdateTestDesc("Tester applied 100mA load at " +
                                ModuleHelper.FormatTime(iExactload100mA.dStartTime, Units.MSEC));
                            ModuleHelper.Map_TestResult_Index_Timing(qITest100mA, iExactload100mA.GlobalPktIndex, iExactload100mA.dStartTime,
                                iExactload100mA.dStopTime);
                            qITest.AddTest(qITest100mA);
                            // The 0x28 request with value 12 (0x0C) in the phase. Its start time
                            // closes the window for the 10-packet check.
                            var Prop28 = ObjComm.objhelper.GetExpectedQIMessage(phase3.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.PP_TX_Cfg_Req, 12);
                            if (Prop28 != null)
                            {

                                // Counts every control error that starts between the 100 mA load
                                // and the request, both ends included.
                                var list10CCEP =
                                    phase3.qIMsgs.FindAll(x => x.dStartTime >= iExactload100mA.dStartTime &&
                                    x.dStartTime <= Prop28.dStartTime && x.msgType == MsgType.ControlError);
                                // Ten or more are enough. Fewer are marked not tested, but the
                                // request is still reported after this.
                                if (list10CCEP.Count >= 10)
                                {
                                    qITest10CCEP.UpdateTestResult(TestResult.TEST_RESULT_MANUAL_CHECK);
                                    qITest10CCEP.UpdateTestDesc("Tester sent 10 consequent control error packets");
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest10CCEP, list10CCEP.First().GlobalPktIndex,
                                        list10CCEP.First().dStartTime, list10CCEP.Last().dStopTime);
                                    qITest.AddTest(qITest10CCEP);
                                }
                                else
                                {
                                    qITest10CCEP.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                                    qITest10CCEP.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                                    qITest.AddTest(qITest10CCEP);
                                }
                                // The request was found, so it is marked for manual check whether
                                // or not the 10-packet check succeeded.
                                qITestReq28.UpdateTestResult(TestResult.TEST_RESULT_MANUAL_CHECK);
                                qITestReq28.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28.dStartTime, Units.MSEC));
                                ModuleHelper.Map_TestResult_Index_Timing(qITestReq28, Prop28.GlobalPktIndex, Prop28.dStartTime,
                                    Prop28.dStopTime);
                                qITest.AddTest(qITestReq28);

                                // Same message type and decoded enum as the request, but with
                                // value 6. Its start closes the 40-packet window.
                                var PropPP_Set = ObjComm.objhelper.GetExpectedQIMessage(phase3.qIMsgs, MsgType.Proprietary_0x28, MsgDecodedEnum.PP_TX_Cfg_Req, 6);
                                if (PropPP_Set != null)
                                {
                                    // Counts control errors between the request and PP_SET, both
                                    // ends included. Forty or more are needed.
                                    var list40CCEP = phase3.qIMsgs.FindAll(x => x.dStartTime >= Prop28.dStartTime && x.dStartTime <= PropPP_Set.dStartTime && x.msgType == MsgType.ControlError);
                                    if (list40CCEP.Count >= 40)
                                    {
                                        qITest40CCEP.UpdateTestResult(TestResult.TEST_RESULT_MANUAL_CHECK);
                                        qITest40CCEP.UpdateTestDesc("Tester sent 40 consecutive control error packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest40CCEP, list40CCEP.First().GlobalPktIndex,
                                            list40CCEP.First().dStartTime, list40CCEP.Last().dStopTime);
                                        qITest.AddTest(qITest40CCEP);
                                    }
                                    else
                                    {
                                        qITest40CCEP.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                                        qITest40CCEP.UpdateTestDesc("Tester failed to send 40 consecutive control error packets");
                                        qITest.AddTest(qITest40CCEP);
                                    }

                                    // PP_SET was found, so it is marked with its packet index and
                                    // timing whether or not the 40-packet check succeeded.
                                    qITestPPSET.UpdateTestResult(TestResult.TEST_RESULT_MANUAL_CHECK);
                                    qITestPPSET.UpdateTestDesc("Tester sent Request_PP_TX(0x28 0x0C 0x00) at " + ModuleHelper.FormatTime(PropPP_Set.dStartTime, Units.MSEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestPPSET, PropPP_Set.GlobalPktIndex, PropPP_Set.dStartTime,
                                        PropPP_Set.dStopTime);
                                    qITest.AddTest(qITestPPSET);
                                    // Messages from PP_SET up to the start of the phase's last
                                    // message are checked for regulation at 10 V.
                                    var _listCEP = phase3.qIMsgs.FindAll(x => x.dStartTime >= PropPP_Set.dStartTime && x.dStartTime <= phase3.qIMsgs.Last().dStartTime);
                                    ObjComm.objhelper.validateVR(qITest10V, _listCEP, 10, 5,true);
                                    qITest.AddTest(qITest10V);

                                }
                                else
                                {
                                    qITestPPSET.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                                    qITestPPSET.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.");
                                    qITest.AddTest(qITestPPSET);
                                }
                            }
                            else
                            {
                                qITestReq28.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                                qITestReq28.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.");
                                qITest.AddTest(qITestReq28);
                            }
                        }
                        else
                        {
                            qITest100mA.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                            qITest100mA.UpdateTestDesc("Tester failed to apply 100mA load current, Verify the setup and rerun.");
                            qITest.AddTest(qITest100mA);
                        }
                    }
                }

                else
                {
                    // Also reached when the ID3 phase is missing. That case is reported on the 5 V
                    // sub-result.
                    qITest5V.UpdateTestDesc("Tester failed to send Request_PP_TX, Verify the setup and rerun.");
                    qITest5V.UpdateTestResult(TestResult.TEST_RESULT_NOT_TESTED);
                    qITest.AddTest(qITest5V);
                }

            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.debug_print, testCase.TestId + " --> ValidateTest()" + Ex);
            }

            return IsSuccess;
        }

        /// <summary>
        /// Builds the live status check shown during the first wait. It has one element that
        /// expects a control error packet and the texts shown when one is or is not received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> _listElements = new List<StatusMessageElement>();
            // The arguments false, 1 and NONE are passed to StatusMessageElement as they are.
            StatusMessageElement s47 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.NONE);
            s47.strReceivedExpData = "Tester established Communication with BSUT.";
            s47.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _listElements.Add(s47);
            // Wraps the single element, with 1 passed as the second argument.
            return new StatusMessage(_listElements, 1);
        }
        #endregion

    }
}
