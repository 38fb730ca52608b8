/*
 * Runs a foreign-object-detection check on the base station under test and writes pass, fail or
 * incomplete into the test case's result object. ExecuteTestcase has the operator wire the
 * thermomux probes and fit a 5.0 mm spacer between the TPR#5 coil and RFO#2, then calls RunFOD.
 * RunFOD loops over RunFODtestCase, which drives one power-transfer attempt and reports its
 * duration and the load current at cut-off. After an early cut-off above 50 mA it waits on
 * CoolDownFOD and retries with a lower load. Each attempt's peak temperature is appended to a list
 * whose maximum decides the verdict.
 */
#region Namespaces
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using QiDataModel.QITestCases;
using AppFrameWork;
using TelroTra;
using TeldeVio;
#endregion

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// This Class State whether verify BSUT sufficiency to detents a foreign object during power transfer phase on Top-50% of the interface or not,
    /// by comparing foreign temperature with measuring starts inducing power (45 °C) and is either less than the [actual temperature value  - 20 °C] 
    /// or  60 °C .
    /// Equiment used: 5.0mm Platic spacer - TPR#5
    /// </summary>
    public class TD_10_2_2_Test_25c_Third_Part : iTestCase
    {
        #region	Private Members

        // The QI_TesterCommCfg object
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Attempt counter, incremented on every RunFODtestCase call. Appended to the test id, it
        /// gives each attempt its own service name, which pairs Start_Service with Stop_Service.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to 0 by ExecuteTestcase and passed to waitforvalidMsgsFOD as its message-count
        /// argument.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature of each attempt that got thermomux data. It is only appended to in this
        /// class, so Max() over it covers every attempt made by this instance. It is never empty
        /// when RunFOD reads it, because RunFODtestCase returns true only after adding a value.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        #endregion

        #region	Public Members

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// The QI_TesterCommCfg object
        /// </summary>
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

        #region	Private Fields & Constants



        #endregion

        #region	Constructor and Destructor

        /// <summary>
        /// Standard constructor
        /// </summary>
        public TD_10_2_2_Test_25c_Third_Part()
        {
            this.iFWmsgCount = 0;
            // Obtains the tester communication object from the static factory; every tester and
            // service call below goes through it.
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region  Public Methods

        public bool ExecuteTestcase()
        {
            bool ret = false;
            iFWmsgCount = 0;
            // enable temperature monitroing
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

            DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                         ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // The spacer prompt and the run happen only when this test is selected; otherwise only
            // the probe prompt is shown before temperature data is switched off again.
            if (testCase.TestResultObject.m_IsSelected)
            {
                dr = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and RFO#2 then click Ok.",
                        ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (dr == DialogResult.OK)
                {
                    // Clears any skip request left from an earlier test, since both RunFOD and
                    // RunFODtestCase stop as soon as this flag is set.
                    ModuleHelper.IsSkip_testCase = false;
                    // First attempt uses a 1000 mA maximum load and a 60 °C limit; RunFOD writes
                    // the verdict into TestResultObject.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }

            // Temperature data stays enabled for the whole run because RunFODtestCase only
            // proceeds while it is on.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;

            return ret;
        }

        /// <summary>
        /// RunFOD : run complete FOD BC
        /// </summary>
        /// <param name="dmaxcurrent_mA"></param>
        /// <returns></returns>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool ret = false;
            try
            {
                // Each pass runs one attempt at the current maximum load. A duration above 0 and
                // below 550 with a cut-off current over 50 mA leads to cool-down and another pass
                // at a lower load. Every other outcome ends the loop with a verdict or INCOMPLETE.
                while (true)
                {
                    double dur_t = 0, detachCurrent = 0;
                    // A false return, including RunFODtestCase's early exits on stop or skip, ends
                    // the loop with INCOMPLETE and the thermomux message.
                    if (this.RunFODtestCase(dmaxcurrent_mA, out dur_t, out detachCurrent))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc($"unable to run complete Test case.");
                            return false;
                        }

                        // A skip request leaves the loop without changing the result.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }

                        if (dur_t > 0 && dur_t < 550)
                        {
                            DialogResult dr = DialogResult.None;
                            // Only a cut-off above 50 mA needs the cool-down prompt; at or below
                            // 50 mA the code goes straight to the verdict.
                            if (detachCurrent > 50.0)
                                dr = this.CoolDownFOD(detachCurrent);
                            else
                                dr = DialogResult.OK;

                            if (dr == DialogResult.OK)
                            {
                                if (detachCurrent <= 50.0)
                                {
                                    // Maximum over every attempt so far, not just this one; for
                                    // example, peaks of 48.2 and 55.1 give 55.1, which passes
                                    // against 60.
                                    double Maxtemp = itempvalues.Max();
                                    if (Maxtemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :" + Maxtemp.ToString("##.###") + $" °C, Spec Limit is [ <" + maxtemp.ToString() + $" °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :" + Maxtemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + $" °C]");
                                    }
                                    return ret;
                                }
                                else
                                {
                                    // Next attempt's maximum load is 50 mA below the cut-off, but
                                    // never under 50 mA: a cut-off at 420 mA gives 370, and one at
                                    // 90 mA gives 40, which is raised to 50.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50.0);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }

                            }
                            else
                            {
                                // Cancel in the cool-down prompt ends the test as INCOMPLETE.
                                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                                qITestResult.UpdateTestDesc($"Test aborted !");
                                return ret;
                            }

                        }
                        else
                        {
                            //Analyse
                            double Maxtemp = itempvalues.Max();
                            // Reached when the duration is not strictly between 0 and 550,
                            // including 0 when no TESTING message was found. The highest recorded
                            // peak is compared with 60 °C.
                            if (Maxtemp < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :" + Maxtemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + $" °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc($"DUT Reached Max temperature is :" + Maxtemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + $" °C]");
                            }
                            return ret;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc($"Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the loop is logged with the test id, and the result is marked
                // INCOMPLETE.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                qITestResult.UpdateTestDesc($"unable to run complete Test case.");
            }

            return ret;
        }

        /// <summary>
        /// RunFODtestCase
        /// </summary>
        /// <param name="dmaxcurrent_mA"></param>
        /// <returns></returns>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool ret = false;
            TestDuration = 0.0;
            detachCurrent = 0.0;
            // Incremented before the early exits, so every call consumes a number, even one that
            // returns at once.
            icount++;

            // stop the test case execution
            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> mchannels = new List<MeasurementChannels>()
            {
                MeasurementChannels.PinMeasurementChannel ,MeasurementChannels.PoutMeasurementChannel, MeasurementChannels.ItxMeasurementChannel,
               MeasurementChannels.IrectMeasurementChannel ,MeasurementChannels.ThermomuxMeasurementChannel1  , MeasurementChannels.ThermomuxMeasurementChannel2
            };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The name TestId plus icount must match the Stop_Service call at the end of this
            // method.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), mchannels, true, 495);

            // Proceeds only when the temperature stream is running and temperature data is
            // enabled. Otherwise the attempt returns false with detachCurrent set to the requested
            // maximum.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ret = true;
                // remove coil from base
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.",
                    ModuleHelper.AppName, MessageBoxButtons.OK, true);

                // clear previous test case data if any
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);

                // Coil Selection
                ObjComm.objTester.CoilSelection(CoilType.Coil_E);
                System.Threading.Thread.Sleep(20);

                //Config Maximum Load
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);

                //Config Minimum Load
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                // Peak-temperature capture is on from here until the message wait ends, when it is
                // turned off and MaxTemperatureValue is read.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.Coil_E, SectionID.SectionID13);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.",
                    ModuleHelper.AppName, MessageBoxButtons.OK, false);


                // Waits against the single REC_START_CONF expectation built by AddStatusMsgs_A;
                // 550 is also the duration bound used below and in RunFOD.
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, AddStatusMsgs_A());
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(tempvalue);
                //Duration Analysis
                AssersionMsg startTestmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TESTING);
                // Find returns the first matching message or null, so these are the first TESTING
                // and the first ERROR messages in the list.
                AssersionMsg FODmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ERROR);
                if (startTestmsg != null && FODmsg != null)
                {
                    // Duration runs from the stop time of the TESTING message to the start time of
                    // the ERROR message.
                    TestDuration = FODmsg.dStartTime - startTestmsg.dStopTime;
                    // Walks back from the message before the ERROR message to the latest
                    // GETEloadState, whose load value becomes detachCurrent. Index 0 is never
                    // examined. If no such message is found, detachCurrent stays 0, which RunFOD
                    // treats as at or below 50 mA.
                    for (int i = FODmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)MsgType.GETEloadState)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without an ERROR message, the requested maximum is the default cut-off
                    // current. Without a TESTING message as well, the duration stays 0.
                    detachCurrent = dmaxcurrent_mA;
                    if (startTestmsg != null)
                    {
                        // Duration runs from the start of the TESTING message to the stop of the
                        // last message in AllQImsgs.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - startTestmsg.dStartTime;
                        bool isNegotiated = false;
                        // Takes the latest GETEloadState message, again skipping index 0, and
                        // notes whether its load mode was NonLinear.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)MsgType.GETEloadState)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.NonLinear)
                                    isNegotiated = true;
                                else
                                    isNegotiated = false;
                                break;
                            }
                        }

                        // A NonLinear final load state sets both values to -1. Since -1 is at or
                        // below 50, RunFOD goes to the verdict and the padding wait below applies.
                        if (isNegotiated)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }

                // Both operands are bool, so & gives the same result as &&. Attempts with a
                // maximum load at or below 50 are padded up to 550: a duration of 420 gives
                // waitdur 130 and WaitFor(130000).
                if (dmaxcurrent_mA <= 50 & ret == true)
                {
                    if (TestDuration < 550)
                    {
                        int waitdur = 550 - (int)TestDuration;
                        ObjComm.WaitFor((waitdur) * 1000);
                    }
                }
            }
            else
            {
                // Without temperature data the attempt reports the requested maximum as its
                // cut-off current and returns false.
                detachCurrent = (double)dmaxcurrent_mA;
                ret = false;
            }

            // Stops the service under the same name used at start; both branches of the
            // temperature check reach this call.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());

            return ret;
        }

        /// <summary>
        ///  Ask user to remove the load from power transmitter untill FOD returns to Ambient Tempearature.
        /// </summary>
        /// <param name="cutOffCurrent"></param>
        /// <returns></returns>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult ret = DialogResult.Cancel;

            // With temperature data enabled, the thermomux is closed and not reconfigured. With it
            // disabled, the thermomux is configured on channels 1 and 2 for the prompt. In either
            // case it is closed after the prompt.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();


            // thermomux configuration
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });


            // OK lets RunFOD retry at a lower load; Cancel makes RunFOD record INCOMPLETE.
            ret = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
            "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
             ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            ObjComm.objTester.CloseThermoMux();

            return ret;
        }

        /// <summary>
        /// Validate the Test and update test result accordingly.
        /// </summary>
        /// <returns>True if success; False otherwise.</returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;

            try
            {
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
            }

            return bRetVal;
        }

        /// <summary>
        /// Builds the expectation list for waitforvalidMsgsFOD: one REC_START_CONF element, with
        /// the texts to show when it is and is not received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusmsgElements = new List<StatusMessageElement>();

            //REC_START_CONF
            StatusMessageElement FODElement3 = new StatusMessageElement(MsgType.REC_START_CONF, false, 1);
            FODElement3.strReceivedExpData = "Tester established Communication with BSUT.";
            FODElement3.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmsgElements.Add(FODElement3);

            return new StatusMessage(statusmsgElements, 1);
        }

        #endregion

        #region Private Methods



        #endregion

        #region Event Call Back Funtions



        #endregion
    }
}
