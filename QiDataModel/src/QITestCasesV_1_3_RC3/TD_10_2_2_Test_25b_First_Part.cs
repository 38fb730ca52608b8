/*
 * Runs a foreign-object heating test against a base station. The operator wires the thermomux
 * probes and places the object, then RunFOD calls RunFODtestCase repeatedly with a maximum load
 * current that starts at 1000 mA. Each attempt opens a streaming session, configures the tester
 * coil and load limits, waits for the power-transfer messages, stores the attempt's peak
 * temperature in itempvalues and reports the load current at which power stopped. RunFOD lowers
 * the next attempt by 50 mA, with an operator cool-down in between, until the cut-off reaches 50
 * mA or the timing window is missed. It then grades the highest recorded temperature, while
 * ModuleHelper skip and force-stop flags are read between steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// This Test case shall be used To execute below Test case IDs
    /// 1. TD_10_2_2_Test_25b_First_Part -> Test 25b_First_Part
    /// </summary>
    public class TD_10_2_2_Test_25b_First_Part : iTestCase
    {
        #region PrivateVariables
        /// <summary>
        /// Tester communication object fetched in the constructor; session start and stop, tester
        /// configuration and the captured assertion messages all go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Attempt counter, bumped on each RunFODtestCase call and appended to the test ID so that
        /// every streaming session is started and stopped under its own name.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Message count handed to waitforvalidMsgsFOD; it is set to zero in the constructor and
        /// again at the start of each ExecuteTestcase.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature of each attempt, appended by RunFODtestCase and reduced with Max() by
        /// RunFOD; nothing here clears it, so peaks from earlier runs of the same instance stay in
        /// the maximum.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        #endregion

        #region PublicVariables

        /// <summary>
        /// Gives TestCaseDetails represented by the implementing instance.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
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
        public TD_10_2_2_Test_25b_First_Part()
        {
            iFWmsgCount = 0;

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region PublicMethods

        /// <summary>
        /// Run the Test
        /// </summary>
        /// <returns>It will return "bool"type</returns>
        public bool ExecuteTestcase()
        {
            bool _blnreturn = false;
            iFWmsgCount = 0;

            // RunFODtestCase only runs an attempt while this flag is set, so it is switched on
            // before any prompt and switched off again before returning.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

            #region IDT is placed in Base station
            DialogResult msgresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

            // Only a selected test case is run; otherwise the method just toggles the temperature
            // flag and returns.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                //This Message is to let Operator know that the FOD is to be placed between coil and Base Station
                msgresult = FWAppObj.FWHost.ShowMessage("Please place RFO#1 off center in between TPR#5 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (msgresult == DialogResult.OK)
                {
                    // Clear user abort attempt flag so that the testcase can run successfully.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts the stepping at 1000 mA with a 60 °C limit; the outcome is written
                    // into the test result object, not returned.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }
            #endregion

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;

            return _blnreturn;
        }


        /// <summary>
        /// Run the FOD Test
        /// 1. Induce FOD Temperature upto 50 mA
        /// 2. If Temperature doesn't reach 50 mA then lower the current by 50 mA.
        /// </summary>
        /// <param name="dmaxcurrent_mA">Input Current to start test.</param>
        /// <param name="qITestResult">Test Result to update track test results.</param>
        /// <param name="maxtemp"></param>
        /// <returns></returns>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bret = false;
            try
            {
                // Each pass is one attempt; the loop ends through a return, the skip break, a
                // failed attempt or an exception caught below.
                while (true)
                {
                    double TestDuration = 0;
                    double ocuurentdetachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out ocuurentdetachCurrent))
                    {
                        // Force-stop is checked after a completed attempt, so a stopped run is
                        // reported as ABORT instead of being graded.
                        if(ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORT);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return bret;
                        }
                        // A skip leaves the loop without writing any result.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            //Test Skiped case.
                            break;
                        }
                        // A duration strictly between 0 and 550 lets the cut-off drive another
                        // step; zero, negative or 550 and above grade the run at once in the else
                        // branch.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult testapplyresult=DialogResult.None;
                            // Above 50 mA another, lower attempt follows, so the operator must
                            // confirm the object has cooled, and Cancel there aborts the test; at
                            // or below 50 mA the prompt is skipped.
                            if (ocuurentdetachCurrent > 50)
                                testapplyresult = CoolDownFOD(ocuurentdetachCurrent);
                            else
                                testapplyresult= DialogResult.OK;
                            if (testapplyresult == DialogResult.OK)
                            {
                                // A cut-off of 50 mA or less ends the stepping; for example a
                                // detach at 40 mA grades the maximum of all recorded peaks against
                                // maxtemp.
                                if (ocuurentdetachCurrent <= 50)
                                {
                                    var maxtemperature = itempvalues.Max();
                                    //Test Pass case.
                                    if (maxtemperature < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    return bret;
                                }

                                // Next attempt starts 50 mA below the cut-off and is clamped to
                                // 50: a cut-off of 300 mA gives 250, one of 80 mA gives 30, which
                                // is raised to 50.
                                dmaxcurrent_mA = (int)(ocuurentdetachCurrent - 50);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.ABORT);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return bret;
                            }
                        }
                        else
                        {
                            // Outside the window the recorded peaks are graded immediately, using
                            // 60 as the pass threshold.
                            var maxtemperature = itempvalues.Max();
                            if (maxtemperature < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            return bret;
                        }
                    }
                    else
                    {
                        // RunFODtestCase returns false on a force stop, on a skip, or when
                        // temperature data is not available, and all three cases are reported with
                        // this thermomux message.
                        qITestResult.UpdateTestResult(TestResult.ABORT);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the test is reported as not completed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return bret;
        }

        /// <summary>
        /// Run FOD Test for defined current (ImaxLoad_mA) and Min. load is 50 mA
        /// </summary>
        /// <param name="dmaxcurrent_mA">Max. Load current to initiate FOD Test.</param>
        /// <param name="TestDuration">Test duration</param>
        /// <param name="detachCurrent"></param>
        /// <returns></returns>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            // The return value says whether an attempt actually ran; on the early returns
            // TestDuration and detachCurrent stay 0.
            bool isTestRun = false;
            TestDuration = 0;
            detachCurrent = 0;
            // The counter is bumped before the stop checks, so early returns also use up a session
            // number.
            icount += 1;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
            {
                //Test Skiped case.
                return false;
            }

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "FOD test case : Start: Max current: "+ dmaxcurrent_mA.ToString()+ " mA");

            // Receiver current and voltage, transmitter voltage and power, and the ambient and
            // foreign-object temperature channels are requested for this session.
            List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>() { MeasurementChannels.ChA_Inp_Current_Rx, MeasurementChannels.ChB_Inp_Voltage_Rx, MeasurementChannels.ChC_Out_Voltage_Tx, MeasurementChannels.ChD_Inp_Power_Tx, MeasurementChannels.ChL_Ambient_Temp_1, MeasurementChannels.ChM_FOD_Temp_1
                };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), measurementChannels, true, 495);
            // Both the temperature stream and the flag set by ExecuteTestcase are required;
            // otherwise detachCurrent echoes the requested current and false is returned.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                isTestRun = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.LR_TEST_COIL);
                System.Threading.Thread.Sleep(20);
                // The maximum load is the current under test; the minimum is fixed at 50 mA, the
                // same floor RunFOD clamps to.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Maximum-temperature tracking is enabled only from here until the wait ends, and
                // MaxTemperatureValue is read right after it is disabled.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.LR_TEST_COIL, SectionID.FOD_0, false, false, null);

                //This Message is to let Operator know that FOD placed along with coil
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                //This wait function shall be used to wait for Rd_Q_1_Done 550 s
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A());
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(tempvalue);
                // Find returns the first matching assertion of each kind, or null when the capture
                // does not contain one.
                AssersionMsg startsignal = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Start_Power_Transfer);
                AssersionMsg endsignal = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Charge_Complete);
                //Calculate Test duration
                if ((startsignal != null) && (endsignal != null))
                {
                    TestDuration = startsignal.dStartTime - endsignal.dStopTime;

                    // Walks backward from the entry just before the start-of-transfer message to
                    // the nearest extended test-mode assertion; its EloadValue becomes the
                    // reported cut-off current.
                    for (int j = startsignal.iMsgInd - 1; j > 0; j--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.EXTENEDED_TESTMODE_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without both signals the requested current stands as the cut-off unless an
                    // assertion found below replaces it; with no end signal TestDuration stays 0
                    // and RunFOD grades at once.
                    detachCurrent = dmaxcurrent_mA;
                    //Reaching Tp timeout, continue the Reaching Temperature Test.
                    if (endsignal != null)
                    {
                        // Here the duration runs from the charge-complete signal's start to the
                        // stop time of the last captured message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - endsignal.dStartTime;

                        bool eload_constant = false;
                        for (int j = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; j > 0; j--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.EXTENEDED_TESTMODE_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[j].eloadMode == EloadMode.ET)
                                    eload_constant = true;
                                else
                                    eload_constant = false;
                                break;
                            }
                        }

                        // An ET-mode load on the last assertion sets both values to -1, so the
                        // wait below runs and RunFOD treats the cut-off as at or below 50 mA and
                        // grades.
                        if (eload_constant)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
                // This tests the requested current, not the cut-off, so only attempts requested at
                // 50 mA or flagged -1 wait out the rest of the 550 window: a duration of 200 gives
                // diff 350 and WaitFor(350000), and a zero duration gives WaitFor(550000).
                if ((dmaxcurrent_mA <= 50) && isTestRun)
                {
                    //if TestDuration == 0, means test has not run properly. So wait for 550 s till end of test. do wait for this minus test duration
                    if (TestDuration < 550)
                    {
                        var diff = 550 - (int)TestDuration;
                        ObjComm.WaitFor(diff * 1000);
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                isTestRun = false;
            }
            // The session is stopped on both the run and the not-run path, under the same name it
            // was started with.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return isTestRun;
        }

        /// <summary>
        /// Show User Message to remove the FOD
        /// </summary>
        /// <returns></returns>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            // Cancel is the default; RunFOD steps down only when the operator answers OK and
            // aborts on anything else.
            DialogResult result = DialogResult.Cancel;
            // Both checks read the same flag, so exactly one runs: with temperature data on, the
            // thermomux is closed; with it off, channels 1 and 2 are configured.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });
            //This Message is to let Operator know that FOD removed and wait for sometime
            result = ObjComm.ShowMessageFODTestCases(
                "Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine +
                ""
                , ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            // The thermomux is closed again after the prompt on either path.
            ObjComm.objTester.CloseThermoMux();
            return result;
        }

        /// <summary>
        /// Validate the Received QI packets and update TestResult.
        /// </summary>
        /// <returns>It will return "bool"type</returns>
        public bool ValidateTest()
        {
            bool _blnreturn = false;
            try
            {
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return _blnreturn;
        }

        /// <summary>
        /// Builds the status set passed to waitforvalidMsgsFOD: one signal-strength element whose
        /// two texts tell the operator whether the tester has established communication with the
        /// base station.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> _list = new List<StatusMessageElement>();
            var m_msg = new StatusMessageElement(MsgType.SignalStrength, false, 1);
            m_msg.strReceivedExpData = "Tester established Communication with BSUT.";
            m_msg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _list.Add(m_msg);
            return new StatusMessage(_list, 1);
        }
        #endregion 
    }
}
