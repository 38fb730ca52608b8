/*
 * Runs a foreign-object heating test for the PP_0 DUT profile, then checks the packet sequence
 * captured while it ran. ExecuteTestcase prompts the operator, and RunFOD then calls
 * RunFODtestCase in a loop. Each run captures data under a name built from the run counter icount
 * and stores that run's peak temperature in itempvalues. When a run ends too soon, the load cap
 * drops by 100 mA and the run repeats. The captured messages go into qIvalidationhelpers, which
 * ValidateTest reads afterward, so ExecuteTestcase has to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using AppFrameWork;
using System.Windows.Forms;
using System.Threading;
using System.Xml.Serialization;
namespace QiDataModel.Quavilor_PPDE_V1_1
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or ValidateTest is called, because both
    /// methods dereference its TestResultObject and TestId without a null check.
    /// </summary>
    public class TD_6_1_PP_TX_PREF_FOD_PP_TC1b : QITestCases.iTestCase
    {
        #region PROPERTIES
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
        /// <summary>
        /// ExecuteTestcase adds at most one entry per call, and ValidateTest reads only index 0, so
        /// any later entries are ignored.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion
        #region FIELDS
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, even calls that
        /// return early. It keys itempvalues and suffixes the capture service name, so each run
        /// gets a distinct name and a distinct dictionary key.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed unchanged to both message waits in RunFODtestCase. ExecuteTestcase resets it to
        /// zero before any run starts.
        /// </summary>
        int iFWmsgCount = 0;
        #endregion
        #region LOCAL_VARIABLES
        /// <summary>
        /// Peak temperature per run, keyed by icount. RunFOD clears it before every run, so when a
        /// result is evaluated it holds only the latest run's single entry.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion
        #region CONSTRUCTOR
        public TD_6_1_PP_TX_PREF_FOD_PP_TC1b()
        {
            // The false argument goes to GetTesterCommCfgObject as given. The validation list
            // starts empty here so that ValidateTest can use its Count to tell whether a run was
            // recorded.
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region PUBLIC_FUNCTIONS
        /// <summary>
        /// Reports its outcome through testCase.TestResultObject rather than the return value,
        /// which stays at its initial false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bexecutestatus = false;
            // Only the PP_0 profile runs the heating test. Any other profile is marked PASS with a
            // not-applicable note and never touches the tester.
            if (QIHelper._dutProfile == DutProfile.PP_0)
            {
                // RunFODtestCase refuses to run unless this stream flag is set, so it must be
                // enabled before RunFOD is called.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                iFWmsgCount = 0;
                DialogResult mydlgresultsFOD = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                // If the test case is not selected, no run takes place and no validation helper is
                // added. ValidateTest then marks the result ABORT.
                if (this.testCase.TestResultObject.m_IsSelected)
                {
                    mydlgresultsFOD = FWAppObj.FWHost.ShowMessage("Please place TPR#PP1A coil at RFO#1 max position and then click Ok.", ModuleHelper.AppName,
                MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                    // Any result other than OK skips the run, leaving qIvalidationhelpers empty
                    // for ValidateTest.
                    if (mydlgresultsFOD == DialogResult.OK)
                    {
                        // The skip flag is cleared here because RunFODtestCase returns false at
                        // once while it is set, which RunFOD would report as missing thermomux
                        // data.
                        ModuleHelper.IsSkip_testCase = false;
                        QITestResult qITestResult = new QITestResult("TD_6_1 : Verify FO Temperature", 1);
                        // Starts with a 1000 mA maximum load and a 60 °C limit. RunFOD may lower
                        // the load cap between runs, but the limit stays fixed.
                        RunFOD(1000, qITestResult, 60);
                        testObj.TestResultObject.AddTest(qITestResult);
                        // Snapshot of the messages gathered during the runs, paired with the coil
                        // type. ValidateTest later hands this entry to ValidateTest1.
                        this.qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_PP1A_MK1_RevA));
                    }
                }

                // The stream is turned off after the runs end. The load is switched to resistance
                // mode only when the FOD_test_enable property is set.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.FOD_test_enable))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.RESISTANCE);
            }
            else
            {
                // Marked PASS directly so that ValidateTest, seeing no helpers, does not overwrite
                // the result with ABORT.
                this.testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                this.testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.");
            }
            return bexecutestatus;
        }
        /// <summary>
        /// Repeats RunFODtestCase until a run lasts long enough or its detach current falls to 100
        /// mA, then grades the peak temperature against maxtemp. Each retry lowers the load cap.
        /// Aborts, failures and exceptions all end as ABORT or FAIL on qITestResult, and every path
        /// returns false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bexecutestatus = false;
            try
            {
                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;
                    // Clearing before each run means Max() below sees only the current run's
                    // temperature, not earlier, cooler runs.
                    itempvalues.Clear();

                    // A false return means the temperature data path was unavailable, or a force
                    // stop or skip was set, so the loop breaks with ABORT.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {
                        // The force-stop flag is checked again after the run because it can be set
                        // while the run is in progress.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORT);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        // The max-temperature flag is reset before returning so it does not carry
                        // over into the next run or test case.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }

                        // A duration between 0 and 550 counts as an early power cut. A duration of
                        // zero means no passing ping was found, so that run falls through to the
                        // final evaluation below.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult dlgResult = DialogResult.None;

                            // The operator waits for the foreign object to cool only when the
                            // transmitter cut power at 100 mA or more. Lower detach currents,
                            // including the -1 used for resistance-mode loads, skip the prompt.
                            if (detachCurrent >= 100)
                                dlgResult = CoolDownFOD(detachCurrent);
                            else
                                dlgResult = DialogResult.OK;

                            if (dlgResult == DialogResult.OK)
                            {
                                // At 100 mA or below the current cannot be stepped down further,
                                // so the result is graded. At exactly 100 the cool-down prompt
                                // still appears first.
                                if (detachCurrent <= 100)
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
                                    return bexecutestatus;
                                }
                                else
                                {
                                    // Example: a detach at 450 mA sets the next cap to 350 mA,
                                    // while a detach at 150 mA gives 50, which is raised to the
                                    // 100 mA floor before the loop runs again.
                                    dmaxcurrent_mA = (int)(detachCurrent - 100);
                                    if (dmaxcurrent_mA <= 100)
                                        dmaxcurrent_mA = 100;
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.ABORT);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return bexecutestatus;
                            }
                        }
                        else
                        {
                            // A run that lasted 550 or more, or had no duration, is graded against
                            // a fixed 60 rather than maxtemp. The description still quotes maxtemp
                            // as the limit.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return bexecutestatus;
                        }
                    }
                    else
                    {
                        // A false return from RunFODtestCase ends the loop here with ABORT.
                        qITestResult.UpdateTestResult(TestResult.ABORT);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the loop, such as Max() on an empty set, is logged and
                // turns the result into ABORT.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CriticalError, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return bexecutestatus;
        }
        /// <summary>
        /// Performs one capture run: starts the stream service, configures the coil and load cap,
        /// prompts the operator, then waits for messages. Afterward it derives TestDuration and
        /// detachCurrent from the assertion list. Returns true only when the temperature stream was
        /// active, and only in that case is a temperature added to itempvalues.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool bexecutestatus = false;

            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early returns, so skipped runs still consume a counter value.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CriticalError, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            // Six channels are captured: input and output voltage and current, plus both
            // thermocouples. Thermocouple 1 reads ambient temperature and thermocouple 2 reads the
            // foreign object, as the operator prompt in ExecuteTestcase says.
            List<MeasurementChannels> dmmChannelList = new List<MeasurementChannels>() { MeasurementChannels.InVoltage, MeasurementChannels.InCurrent, MeasurementChannels.OutVoltage, MeasurementChannels.OutCurrent, MeasurementChannels.Thermocouple_1, MeasurementChannels.Thermocouple_2 };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The service name is TestId plus icount. Stop_Service at the end uses the same name,
            // so these two calls must stay paired.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), dmmChannelList);

            // Both the stream flag and live temperature data are required. Otherwise the else
            // branch sets detachCurrent to the cap and returns false.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                bexecutestatus = true;
                this.m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);

                // Clears the previous test state and selects the coil before the load limits are
                // set. The short sleeps space out these tester commands.
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR_PP1A_MK1_RevA_Current_Tolerance, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                ObjComm.objTester.ConfigureMinimumLoad();

                // Max-temperature tracking is enabled only for the duration of the capture, and
                // MaxTemperatureValue is read after it is disabled.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                // Sets the FOD test duration to 600 ms on the controller before the test case is
                // started on the next line.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.startTestCaseQuavilorPpdeV110(1, CoilType.TPR_PP1A_MK1_RevA_Current_Tolerance, SectionID_PPDE_1_0.Test_2, false, false, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);

                // First wait, up to the ten-minute delay. It uses AddStatusMsgs_A to show the
                // operator whether communication has been established.
                ObjComm.waitforvalidMsgs_PPDE_FOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, true);

                // If the last Qi message is a control error, with no Aborted or TimeoutFail
                // assertion and no over-temperature stop, power transfer is still running, so a
                // second wait covers the rest of the delay.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.ControlError &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Aborted) == null &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TimeoutFail) == null &&
                    !ModuleHelper.fodReachedMaxTemp)
                {
                    // Takes the last PROTECTION phase from the phase-split message list. Its
                    // first-start to last-stop span gives the time already spent.
                    List<TeldeVio.QIMsg> msglist = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.PROTECTION).Last().qIMsgs;
                    double PhaseDuration = msglist.Last().dStopTime - msglist.First().dStartTime;
                    int waitforsometime = 0;
                    // Example: a phase 100 units shorter than the delay gives waitforsometime 100,
                    // so the second wait runs for 110. A phase already past the delay waits only
                    // 10.
                    if (PhaseDuration < ObjComm.QITimingParameters._10_MinutesDelay)
                        waitforsometime = ObjComm.QITimingParameters._10_MinutesDelay - (int)PhaseDuration;
                    ObjComm.waitforvalidMsgs_PPDE_FOD(10, waitforsometime + 10, iFWmsgCount, null, maxTemp, false);
                }

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                double dmaxTempReached = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // A new key each run, because icount is unique per call.
                itempvalues.Add(icount, dmaxTempReached);
                AssersionMsg currentMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TimeoutFail);
                AssersionMsg Ping = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Pass);
                // A TimeoutFail together with a passing ping means the transmitter cut power. The
                // duration runs from the end of the ping to the timeout.
                if (currentMsg != null && Ping != null)
                {
                    TestDuration = currentMsg.dStartTime - Ping.dStopTime;
                    // The detach current is the eload value of the assertion immediately before
                    // the timeout, matched by message index minus one.
                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.iMsgInd == currentMsg.iMsgInd - 1).EloadValue;
                }
                else
                {
                    // Without a timeout, the current defaults to the cap. If there is also no
                    // ping, TestDuration stays 0.
                    detachCurrent = dmaxcurrent_mA;
                    if (Ping != null)
                    {
                        // The duration is measured from the start of the ping to the end of the
                        // last captured Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - Ping.dStartTime;
                        bool stopelolad = false;
                        // This loop's icount is a local index that hides the field, so the run
                        // counter is not changed. It scans backward to index 1 and takes the most
                        // recent ELOAD_ASSERTION.
                        for (int icount = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; icount > 0; icount--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[icount].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[icount].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[icount].eloadMode == EloadMode.RESISTANCE)
                                    stopelolad = true;
                                break;
                            }
                        }
                        // A resistance-mode load has no current value, so detachCurrent becomes
                        // -1. RunFOD then treats this as at or below 100 mA and grades the run.
                        if (stopelolad)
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
                bexecutestatus = false;
            }
            // Runs on both branches, so the service started above is always stopped, including
            // when the temperature stream was unavailable.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());

            return bexecutestatus;
        }
        /// <summary>
        /// Makes sure the thermomux is reporting temperatures, then asks the operator to wait for
        /// the foreign object to cool. OK lets RunFOD retry with a lower cap, while Cancel makes it
        /// abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                        ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return result;
        }
        /// <summary>
        /// Re-applies the run result and refines it with ValidateTest1 when a helper exists.
        /// Exceptions are only logged, and the returned status comes from ValidateTest1.
        /// </summary>
        public bool ValidateTest()
        {
            bool bexecutestatus = false;
            try
            {
                // Renames only the capture from the last run, the one whose suffix is the current
                // icount, to the bare TestId.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
                if (qIvalidationhelpers.Count > 0)
                {
                    bexecutestatus = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the current result through UpdateTestResult after the sub-tests
                    // were added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No helper means no run was recorded. A PASS already set, such as the
                    // not-applicable case, is kept, and anything else becomes ABORT.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.ABORT);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CriticalError, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bexecutestatus;
        }
        /// <summary>
        /// Checks the protection phase as a chain: 5 V regulation, a 100 mA load step, at least 10
        /// control errors, the request packet, at least 40 control errors, the set packet, then 10
        /// V regulation. Each missing packet stops the chain with ABORT, while a short
        /// control-error count marks ABORT but the chain continues.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bresult = false;
            try
            {
                QITestResult qITestResult = new QITestResult("TD_6_1 : Regulate to 5V", 1);
                QITestResult qITestResult1 = new QITestResult("TD_6_1 : Switch load current to 100mA", 2);
                QITestResult qITestResult2 = new QITestResult("TD_6_1 : Verify 10 consequent control error packets", 3);
                QITestResult qITestResult3 = new QITestResult("TD_6_1 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult qITestResult4 = new QITestResult("TD_6_1 : Verify 40 consequent control error packets", 5);
                QITestResult qITestResult5 = new QITestResult("TD_6_1 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult qITestResult6 = new QITestResult("TD_6_1 : Regulate to 10V", 7);
                // All later checks search only the messages of the PROTECTION phase taken from the
                // helper.
                QIPhaseControl CE_MSGS = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PROTECTION);
                if (CE_MSGS != null)
                {
                    // If 5 V regulation does not pass, the chain stops after this first sub-result
                    // and nothing else is added.
                    ObjComm.objhelper.validateVR(qITestResult, CE_MSGS.qIMsgs, 5, 5);
                    qITest.AddTest(qITestResult);
                    if (qITestResult.TestResult == TestResult.PASS)
                    {
                        // The load search starts at the first ApplyLoadSequence assertion.
                        // FindIndex returns -1 if none exists, and that index is passed as given.
                        int loadInd = qIvalidationhelper.FWassersionMsgs.FindIndex(x => x.msgType == MsgType.ApplyLoadSequence);

                        TeldeVio.AssersionMsg asr100mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 100, EloadMode.ConstantCurrent, loadInd);
                        if (asr100mA == null)
                            asr100mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 98, 102, EloadMode.ConstantCurrent, loadInd);
                        if (asr100mA != null)
                        {
                            qITestResult1.UpdateTestResult(TestResult.PASS);
                            qITestResult1.UpdateTestDesc("Tester applied 100mA load current at " + ModuleHelper.FormatTime(asr100mA.dStartTime, Units.MILLI_SEC));
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, asr100mA.GlobalPktIndex, asr100mA.dStartTime, asr100mA.dStopTime);
                            qITest.AddTest(qITestResult1);
                            // The request packet is a PROP28 message matched with argument 12. The
                            // set packet below uses argument 6.
                            TeldeVio.QIMsg Prop28 = ObjComm.objhelper.GetExpectedQIMessage(CE_MSGS.qIMsgs, MsgType.PROP, MsgDecodedEnum.ID005_PROP28, 12);
                            if (Prop28 != null)
                            {
                                // Counts control errors that start between the 100 mA load and the
                                // request packet, both ends inclusive, so a count of 10 or more
                                // passes.
                                List<QIMsg> Prop28c00 = CE_MSGS.qIMsgs.FindAll(x => x.dStartTime >= asr100mA.dStartTime && x.dStartTime <= Prop28.dStartTime && x.msgType == MsgType.ControlError);
                                if (Prop28c00.Count >= 10)
                                {
                                    qITestResult2.UpdateTestResult(TestResult.PASS);
                                    qITestResult2.UpdateTestDesc("Tester sent 10 consequent control error packets");
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult2, Prop28c00.First().GlobalPktIndex, Prop28c00.First().dStartTime, Prop28c00.Last().dStopTime);
                                    qITest.AddTest(qITestResult2);
                                }
                                else
                                {
                                    qITestResult2.UpdateTestResult(TestResult.ABORT);
                                    qITestResult2.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                                    qITest.AddTest(qITestResult2);
                                }
                                qITestResult3.UpdateTestResult(TestResult.PASS);
                                qITestResult3.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28.dStartTime, Units.MILLI_SEC));

                                ModuleHelper.Map_TestResult_Index_Timing(qITestResult3, Prop28.GlobalPktIndex, Prop28.dStartTime, Prop28.dStopTime);
                                qITest.AddTest(qITestResult3);

                                // Only reached once the request packet has been found. The
                                // 40-packet window below starts at the request and ends at this
                                // set packet.
                                TeldeVio.QIMsg Prop28062C = ObjComm.objhelper.GetExpectedQIMessage(CE_MSGS.qIMsgs, MsgType.PROP, MsgDecodedEnum.ID005_PROP28, 6);
                                if (Prop28062C != null)
                                {
                                    List<QIMsg> Prop28get30 = CE_MSGS.qIMsgs.FindAll(x => x.dStartTime >= Prop28.dStartTime && x.dStartTime <= Prop28062C.dStartTime && x.msgType == MsgType.ControlError);
                                    if (Prop28get30.Count >= 40)
                                    {
                                        qITestResult4.UpdateTestResult(TestResult.PASS);
                                        qITestResult4.UpdateTestDesc("Tester sent 40 consecutive control error packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(qITestResult4, Prop28get30.First().GlobalPktIndex, Prop28get30.First().dStartTime, Prop28get30.Last().dStopTime);
                                        qITest.AddTest(qITestResult4);
                                    }
                                    else
                                    {
                                        qITestResult4.UpdateTestResult(TestResult.ABORT);
                                        qITestResult4.UpdateTestDesc("Tester failed to send 40 consecutive control error packets");
                                        qITest.AddTest(qITestResult4);
                                    }

                                    qITestResult5.UpdateTestResult(TestResult.PASS);
                                    qITestResult5.UpdateTestDesc("Tester sent PP_SET at " + ModuleHelper.FormatTime(Prop28062C.dStartTime, Units.MILLI_SEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult5, Prop28062C.GlobalPktIndex, Prop28062C.dStartTime, Prop28062C.dStopTime);
                                    qITest.AddTest(qITestResult5);
                                    // Regulation to 10 V is checked on every phase message from
                                    // the set packet through the last one, with the second
                                    // argument 5 as before.
                                    ObjComm.objhelper.validateVR(qITestResult6, CE_MSGS.qIMsgs.FindAll(x => x.dStartTime >= Prop28062C.dStartTime && x.dStartTime <= CE_MSGS.qIMsgs.Last().dStartTime), 10, 5);
                                    qITest.AddTest(qITestResult6);
                                }
                                else
                                {
                                    qITestResult5.UpdateTestResult(TestResult.ABORT);
                                    qITestResult5.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.");
                                    qITest.AddTest(qITestResult5);
                                }
                            }
                            else
                            {
                                qITestResult3.UpdateTestResult(TestResult.ABORT);
                                qITestResult3.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.");
                                qITest.AddTest(qITestResult3);
                            }
                        }
                        else
                        {
                            qITestResult1.UpdateTestResult(TestResult.ABORT);
                            qITestResult1.UpdateTestDesc("Tester failed to apply 100mA load current, Verify the setup and rerun.");
                            qITest.AddTest(qITestResult1);
                        }
                    }
                }
                else
                {
                    // This message is used when no PROTECTION phase exists at all.
                    qITestResult.UpdateTestDesc("Tester failed to send Request_PP_TX, Verify the setup and rerun.");
                    qITestResult.UpdateTestResult(TestResult.ABORT);
                    qITest.AddTest(qITestResult);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CriticalError, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bresult;
        }
        #endregion
        #region METHODS
        /// <summary>
        /// Builds the single status element shown during the first wait. It watches for a
        /// control-error packet and switches between the two texts depending on whether one has
        /// been received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> Elements = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ID01F_PCH_F_UpdateActiveReceiverInfo);

            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Elements.Add(element);
            return new StatusMessage(Elements, 1);
        }
        #endregion
    }

}
