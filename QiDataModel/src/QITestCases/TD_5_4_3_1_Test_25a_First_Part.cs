/*
 * Runs a foreign-object heating test on a wireless power base station and records a pass, fail,
 * error or killed result. ExecuteTestcase prompts the operator to set up the thermomux probes and
 * the FOD, then hands off to RunFOD. RunFOD calls RunFODtestCase repeatedly with a falling maximum
 * load current until the transmitter stops cutting power above 50 mA, or until a run ends without
 * a measured cutoff. Each RunFODtestCase run configures the tester and streams messages. It stores
 * the peak temperature in itempvalues under the run counter icount and derives a run duration and
 * cutoff current from assertion messages. Between runs CoolDownFOD waits for the operator to
 * confirm the FOD has cooled, and ValidateTest renames the last capture, which is tagged TestId
 * plus icount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using System.Windows.Forms;
using QiDataModel;
using System.Threading;

namespace QiDataModel.QITestCases
{
   /// <summary>
   /// The fields below persist on the instance, and neither icount nor itempvalues is reset in this
   /// class, so both keep growing if the test executes again on the same object.
   /// </summary>
   public class TD_5_4_3_1_Test_25a_First_Part : iTestCase
    {
        #region Variable Declaration 
       public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        /// <summary>
        /// Set in the constructor; its tester, stream service and measurement list are used by
        /// every run.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

       public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
       List<QIvalidationhelper> _qivalidation = null;
       /// <summary>
       /// Run counter, incremented at the start of every RunFODtestCase call, even calls that
       /// return early. It suffixes the capture name and keys itempvalues, so each run gets a
       /// distinct key.
       /// </summary>
       int icount = 0;
       /// <summary>
       /// Stays 0 here and is passed unchanged to every waitforvalidMsgsFOD call.
       /// </summary>
       int iFWmsgCount = 0;
       /// <summary>
       /// Peak temperature per run, keyed by icount. RunFOD takes the maximum over all entries and
       /// reports the key where that maximum first occurs as the run number.
       /// </summary>
       Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion Variable Declaration End 
       
        #region Constructor
        public TD_5_4_3_1_Test_25a_First_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Execute the Actual Test Case - Object Call
        /// <summary>
        /// Returns false in every path; the outcome is written into testCase.TestResultObject by
        /// RunFOD instead. Temperature streaming is switched on before the prompts and off
        /// afterwards, whether or not the test ran.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            iFWmsgCount = 0;

           // ThermoMux Probe Preconditions 
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            DialogResult dialogResult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux."
                                                , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

            // An unselected test skips straight to disabling the temperature stream.
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase == true)
                    return false;
                
                // FOD Coil Placed Preconditions
                dialogResult = FWAppObj.FWHost.ShowMessage("Please place FOD Centered position in between TPR#5 and Base Station then click Ok."
                                                , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly , true);
                if (dialogResult == DialogResult.OK)
                {
                    // Cleared because RunFODtestCase returns false while this flag is set, and
                    // RunFOD would report that as an ERROR.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }

            // ThermoMux Probe Precondition Abort
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

            // Only when the TesterSNCheck property is set does the tester's FOD load control get
            // set to constant current.
            if ((bool)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TesterSNCheck))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.ConstantCurrent);

            return retval;
        }
        #endregion

        #region Execute FOD test cases 
        /// <summary>
        /// Each loop pass calls RunFODtestCase once. A false return ends the test with ERROR. A
        /// true return is checked first for the stop, over-temperature and ping-retry flags, which
        /// are reported, and the latter two are reset. Returns false in every path.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA , QITestResult qITestResult , int maxtemp)
        {
            bool retVal = false;

            try
            {
                while (true)
                {
                    double temp = 0.0;
                    double dcutoffCurrent = 0.0;

                   
                    // temp receives the run duration from RunFODtestCase's TestDuration, not a
                    // temperature. dcutoffCurrent is the load current at which power was cut, or
                    // -1 when the run finished in constant-current mode.
                    if (RunFODtestCase(dmaxcurrent_mA, out temp, out dcutoffCurrent, maxtemp))
                    {
                        // Killed by Tester
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            // Mark Current as Killed Killed
                            qITestResult.UpdateTestResult(TestResult.Killed);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // Reset so the flag does not carry into the next run.
                            ModuleHelper.fodReachedMaxTemp = false;
                            // Mark Current as FAil 
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }

                        // A duration strictly between 0 and 550 takes the cutoff path. A duration
                        // of zero, as when no Normal assertion was found, or one of 550 and above
                        // falls to the else branch and is graded directly.
                        if (temp > 0 && temp < 550)
                        {
                            DialogResult dialogResult = DialogResult.None;
                            // Above 50 mA the operator must let the FOD cool before a
                            // lower-current retry. At or below 50 mA, including -1, the test ends
                            // here, so no cooldown is asked for.
                            if (dcutoffCurrent > 50)
                                dialogResult = CoolDownFOD(dcutoffCurrent);
                            else
                                dialogResult = DialogResult.OK;

                            if (dialogResult == DialogResult.OK)
                            {
                                if (dcutoffCurrent <= 50)
                                {
                                    // The maximum covers every run recorded so far, not only the
                                    // latest one.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + 
                                                                    itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + 
                                                                    ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                                                    itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Degree_CelSius, "None"));
                                    return retVal;
                                }
                                // The next run's maximum load is set 50 mA below the current that
                                // triggered the cutoff, with a floor of 50 mA. Example: a cutoff
                                // at 830 mA gives 780 mA; a cutoff at 90 mA gives 40, which is
                                // raised to 50.
                                dmaxcurrent_mA = (int)(dcutoffCurrent - 50);
                                if(dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            // Killed
                            else
                            {
                                 // Cancel in the cooldown dialog ends the test as Killed.
                                 qITestResult.UpdateTestResult(TestResult.Killed);
                                 qITestResult.UpdateTestDesc("Test aborted !");
                                 return retVal;
                            }
                        }
                        else
                        {
                            double dmaxtemp = itempvalues.Values.Max();
                            // This branch compares the peak against the literal 60.
                            if (dmaxtemp <= 60)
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
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Degree_CelSius, "None"));
                            return retVal;
                        }
                    }
                    else
                    {
                        // A false return comes from disabled temperature streaming or data, or
                        // from the stop or skip flag being set before the run started.
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the tester calls inside RunFODtestCase, is
                // logged and the result is marked Killed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.Killed);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            // An exception is logged, and the test is reported as not completed.
            return retVal;
        }

        /// <summary>
        /// Performs one heating run. Returns true only when temperature streaming and data are both
        /// enabled, so that the run actually took place. TestDuration and detachCurrent stay 0 on
        /// the early returns.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            
            bool retVal = false;
            TestDuration = 0.0;
            detachCurrent = 0.0;
            // Incremented before the early returns, so a skipped call still uses up a run number.
            icount++;

            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> msgs = new List<MeasurementChannels> { MeasurementChannels.Time, MeasurementChannels.Power, MeasurementChannels.Current, MeasurementChannels.Voltage, MeasurementChannels.Eff, MeasurementChannels.TEMPERATURE };
            // Reset before the service starts, so the peak temperature read later belongs to this
            // run.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture name is TestId plus icount, the same name used by Stop_Service below and
            // by ValidateTest's rename.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), msgs, true, 495);

            #region  FOD test case
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                // From here on the method returns true, whatever the tester reports.
                retVal = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);

                //-Configure Master Depends on Requirements 
                ObjComm.objTester.CoilSelection(CoilType.PowerSupply, true);
                Thread.Sleep(20);
                //-Configure TX power
                ObjComm.objTester.ConfigureRPP(true, 3900);

                //-Configure rectified voltage
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                // The maximum load is the value RunFOD lowers between runs; the minimum stays at
                // 50 mA, matching RunFOD's 50 mA floor.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);


                QIHelper.IsFODTestEnabled = true;
                // Both FOD settings are made before StartTestCase is called.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.PowerSupply, false, false, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);

                // Peak-temperature tracking covers both waits, up to the disable below.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                // The first wait runs up to the 10-minute delay, with AddStatusMsgs_A telling the
                // operator whether communication with the BSUT has been established.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A() ,maxTemp, false);

                // A second wait happens only while power transfer is still running: the last QI
                // message is a decode, no FOD or Abort assertion has arrived, and the
                // max-temperature flag is clear.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.QIDecode && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD) == null &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Abort) == null
                    && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Takes the messages of the last power-transfer phase; the span from their
                    // first start to their last stop is how long power has been transferred so
                    // far.
                    List<QIMsg> x = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(s => s.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;

                    double sty = x.Last().dStopTime - x.First().dStartTime;
                    int leftover = 0;

                    // Example: a phase 180 units shorter than the delay gives leftover 180 and a
                    // second wait of 190. A phase at least as long as the delay leaves leftover at
                    // 0, so the wait is 10.
                    if (sty < ObjComm.QITimingParameters._10_MinutesDelay)
                    {
                        leftover = ObjComm.QITimingParameters._10_MinutesDelay - (int)sty;
                    }

                    ObjComm.waitforvalidMsgsFOD(10 , leftover + 10, iFWmsgCount, null , maxTemp, false);
                }

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double maxTemp1 = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // The peak is recorded even when the run was cut short.
                itempvalues.Add(icount , maxTemp1);
               
                // f is the first Abort assertion and g the first Normal one; the pair decides how
                // the duration and cutoff current are derived.
                AssersionMsg f = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Abort);
                AssersionMsg g = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Normal);
                if (f != null && g != null)
                {
                    // With both present, the duration is the gap from the end of the Normal
                    // assertion to the start of the Abort.
                    TestDuration = f.dStartTime - g.dStopTime; // F.dStart - g.dStop  =(t)
                    // Scans backward from just before the Abort's index for the nearest message of
                    // type 0x0FEC and takes its load value as the cutoff current. If none is
                    // found, detachCurrent stays 0 and RunFOD treats the run as below the 50 mA
                    // threshold.
                    for (int i = f.iMsgInd- 1 ; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (MsgType)0x0FEC)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without an Abort assertion, this run's own maximum current is the default
                    // cutoff.
                    detachCurrent = dmaxcurrent_mA;
                    if (g != null)
                    {
                        //test duration = Message time - Actual Test duration 
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - g.dStartTime;
                        // Set when the latest 0x0FEC message shows the load in constant-current
                        // mode.
                        bool iselectedCompleted = false;
                        // Scans from the newest message for the latest 0x0FEC message, taking its
                        // load value and its mode.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (MsgType)0x0FEC)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ConstantCurrent)
                                    iselectedCompleted = true;
                                else
                                    iselectedCompleted = false;
                                
                                break;
                            }
                        }
                        if (iselectedCompleted)
                        {
                            // A value of -1 makes RunFOD treat the run as finished below the 50 mA
                            // threshold, so it grades the temperature without another run.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                    
                }

            }
            else
            {
                // With no temperature data no test is run, and the false return makes RunFOD
                // report ERROR.
                detachCurrent = dmaxcurrent_mA;
                retVal = false;
            }

            #endregion

            // Runs after both branches, so the service started above is stopped under the same
            // capture name.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
            return retVal;
        }

        /// <summary>
        /// Asks the operator to wait for the FOD to cool before the next, lower-current run. OK
        /// continues the loop in RunFOD, while Cancel makes it mark the test Killed.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dts = DialogResult.Cancel;
            // Switches the thermomux on when temperature data is not enabled.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            dts = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                                                   ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);


            return dts;
        }

        #endregion

        #region Validation 

        /// <summary>
        /// Renames the last signal capture from TestId plus the final icount to plain TestId. A
        /// failure is only logged, and the method returns false in every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString() ,testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retval;
        }

        /// <summary>
        /// Builds the status expectation for the first wait in RunFODtestCase: one element for a QI
        /// decode message with the Cprop decoded, with texts for the received and not-yet-received
        /// states.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMsgElemlist = new List<StatusMessageElement>();
            StatusMessageElement ptrMsg1 = new StatusMessageElement(MsgType.QIDecode, false, 1, MsgDecodedEnum.CpropDecoded);
            ptrMsg1.strReceivedExpData = "Tester established Communication with BSUT.";
            ptrMsg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElemlist.Add(ptrMsg1);
            StatusMessage DCp_sm = new StatusMessage(statusMsgElemlist, 1);
            return DCp_sm;
        }
        #endregion
    }
}
