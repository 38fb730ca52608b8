/*
 * Runs a Qi foreign-object thermal test on an EPP base station. The operator places a receiver
 * coil with a foreign object on the transmitter, the tester draws a set maximum load current, and
 * the object's temperature is recorded. ExecuteTestcase prompts for setup and calls RunFOD. RunFOD
 * repeats RunFODtestCase, lowering the load current whenever the transmitter cuts power early at a
 * high current, and uses CoolDownFOD to wait for the object to cool between runs. Each run gets
 * its own capture session and stores its peak temperature in itempvalues, and RunFOD judges the
 * highest of these against the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using AppFrameWork;
using TeldeVio;
using System.Threading;
using TelroTra;
using System.Windows.Forms;
using System.Drawing.Imaging;
using PelvoTec;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC2 : iTestCase
    {
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            set { m_ObjComm = value; }
            get { return m_ObjComm; }
        }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { set { _qivalidation = value; } get { return _qivalidation; } }

        /// <summary>
        /// Peak temperature of each run in °C, keyed by the run number from icount; RunFOD takes
        /// the maximum over all entries for the verdict.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call; it makes each
        /// capture name and each itempvalues key unique within this instance.
        /// </summary>
        private int icount = 0;
        private int iFWmsgCount = 0;
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Does the real test only for the EPP_BSUT profile and otherwise records a PASS with a
        /// not-applicable note; the returned value is false in both branches.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            if (QIHelper._dutProfile == DutProfile.EPP_BSUT)
            {                
                // Turns temperature streaming on before any run, because RunFODtestCase treats a
                // run as valid only when streaming and temperature data are both enabled.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

                QIHelper.IsFODTestEnabled = true;                

                DialogResult result1 = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true);
                // The placement prompt and the run happen only for a selected test; the streaming
                // shutdown below runs either way.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply result2 = FWAppObj.FWHost.ShowMessage(@"Please place TPR#7 on BSUT along with centered FOD and 2mm spacer in between.", "", "",
            MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                    if (result2.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;

                        // Runs at a 1000 mA starting load with a 60 °C limit on the stated coil.
                        RunFOD(1000, testCase.TestResultObject, 60, CoilType.CoilID0012);
                    }
                }                

                // Ends temperature streaming after the run, and puts the electronic load back to
                // normal-run mode when the door-open property is set.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(AppFrameWork.PropertyItem.IsBRIVATRADoorOpen))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Normalrun);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.", -1);
            }


            return retVal;
        }

        /// <summary>
        /// Renames the last signal capture to the test id plus the current icount, which is the
        /// name of the latest run's capture. Any exception is logged, and the method returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);                

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Retry loop around RunFODtestCase. A run counts as early power removal when the measured
        /// transfer duration is above 0 and below 550. If that happens above 400 mA, the next run
        /// uses the detach current minus 50, with a floor of 400. Otherwise the result is judged
        /// from the highest temperature seen across all runs. The result object is updated on every
        /// exit path.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool bRetVal = false;
            double TestDuration = 0.0, detachCurrent = 0.0;

            try
            {
                // The loop runs again only through the current-reduction branch; every other
                // branch returns or breaks.
                while (true)
                {
                    TestDuration = 0.0;
                    detachCurrent = 0.0;

                    // A false return means force stop, skip or no temperature data, and it is
                    // reported as Indeterminate below.
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out TestDuration, out detachCurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // The max-temperature and ping-retry flags are static, so they are
                            // cleared here; otherwise a later run or test case would see them
                            // still set.
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.Indeterminate);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);                        
                            return false;
                        }
                        else if (TestDuration > 0.0 && TestDuration < 550)
                        {
                            DialogResult prompt = DialogResult.None;
                            
                            // Only a cut-off above 400 mA asks the operator to cool the object
                            // before another run; at 400 mA or below the result is judged straight
                            // away.
                            if (detachCurrent > 400)
                                prompt = CoolDownFOD(detachCurrent);
                            else
                                prompt = DialogResult.OK;

                            if (prompt == DialogResult.OK)
                            {
                                if (detachCurrent <= 400)
                                {
                                    // Takes the highest peak over all runs, not just this one. The
                                    // run named in the text is the first key whose value equals
                                    // that maximum.
                                    var dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                    else
                                        qITestResult.UpdateTestResult(TestResult.FAIL);

                                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +
                                        " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);

                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "",
                                    dmaxtemp.ToString(), Measurement_Unit.Celsius, "None"));
                                    return bRetVal;

                                }
                                else
                                {
                                    // Example: a cut-off at 1000 mA gives 950, so the loop runs
                                    // again. A cut-off at 430 mA gives 380, which is raised to
                                    // 400, and the loop also runs again.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);

                                    if (dmaxcurrent_mA > 400)
                                        continue;
                                    else
                                        dmaxcurrent_mA = 400;
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.ABORTED);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return bRetVal;
                            }
                        }
                        else
                        {
                            // The transfer lasted, or no duration was measured, so the peak
                            // temperature alone decides PASS (at or below maxtemp) or FAIL.
                            var dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                                qITestResult.UpdateTestResult(TestResult.PASS);
                            else
                                qITestResult.UpdateTestResult(TestResult.FAIL);

                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +
                                " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);

                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "",
                            dmaxtemp.ToString(), Measurement_Unit.Celsius, "None"));

                            return bRetVal;
                        }
                    }
                    else
                    {
                        // RunFODtestCase returned false, so no run was judged.
                        qITestResult.UpdateTestResult(TestResult.Indeterminate);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the loop ends the test as ABORTED after it is logged.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }

            return bRetVal;
        }

        /// <summary>
        /// Performs one FOD run. It returns false on force stop, on skip, or when temperature data
        /// is not available. On success it reports two values through out parameters. TestDuration
        /// is the time from the end of normal run to the electronic-load detect, or to the last
        /// message if there was no detect. detachCurrent is the load value of the last
        /// electronic-load assertion before that point, or the requested current when none is
        /// found.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool bRetVal = false;

            TestDuration = 0.0;
            detachCurrent = 0.0;
            // Incremented before the early returns, so a skipped run still uses up a run number.
            icount++;

            // if test case has been successfully deselected from testview, then skip this test case
            if (ModuleHelper.ForceStoptestCase)
                return false;
            // Cleared by ExecuteTestcase before RunFOD is called.
            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, @"FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");

            List<AppFrameWork.MeasurementChannels> MeasurementChannels1 = new List<AppFrameWork.MeasurementChannels>() { MeasurementChannels.F_ICUR, MeasurementChannels.F_RECT, MeasurementChannels.BRIDGE_MEAS, MeasurementChannels.V_TAP1,
                    MeasurementChannels.I_L_TAP1, MeasurementChannels.TEMPERATURE_C };
          
            // Clears real-time data before the new capture starts, so the peak temperature read
            // later belongs to this run only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), MeasurementChannels1, true, 95);

            // Without both streaming and temperature data the run is not attempted; the else
            // branch reports the requested current back as detachCurrent.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                bRetVal = true;

                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);

                ObjComm.objTester.ClearPrevTestCase();                // clear pervious test case configuration
                int dVout = 5000;                              // fixed for FOD test
                ObjComm.objTester.CoilSelection(coil, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);        // else FOD won't be detected

                // Short pause after coil and Q-factor setup, before the voltage and load settings
                // are sent.
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRectifiedVolt(dVout);
                // The load can rise to the requested maximum, with a 50 mA minimum, at 5000 for
                // the rectified voltage.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                QIHelper.IsFODTestEnabled = true;

                // Following tests enter FOD test case 
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, coil, true, false, false);     // Start Power Transfer
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true, 0);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);

                // Peak temperature tracking is enabled only while the waits below run and is
                // turned off afterwards, so MaxTemperatureValue covers only the power-transfer
                // period.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                // First wait, of up to the 10-minute delay, with AddStatusMsgs telling the
                // operator whether communication has been established.
                ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp, 60);

                // The wait is extended only if power transfer is still going and there was no
                // foreign-object or electronic-load detect and no over-temperature.
                if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PowerTransfer) &&
                    ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ForeignObjectDetected) == null &&
                   ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.EloadDetect) == null && ModuleHelper.fodReachedMaxTemp == false)
                {
                    // Measures the length of the last power-transfer phase, from the start of its
                    // first message to the end of its last.
                    var Finalmsglist = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                    double TimeDuration = Finalmsglist.Last().dStopTime - Finalmsglist.First().dStartTime;

                    // The remaining time is the delay minus the truncated duration, so a phase of
                    // 450.7 counts as 450. The second wait adds 10 to that remainder.
                    int iRmanider = 0;
                    if (TimeDuration < ObjComm.QITimingParameters._10_MinutesDelay)
                        iRmanider = ObjComm.QITimingParameters._10_MinutesDelay - (int)TimeDuration;                    

                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, iRmanider + 10, iFWmsgCount, null, maxTemp, 60);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                var index = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Dictionary.Add would throw on a repeated key; icount, incremented every call,
                // keeps the keys distinct.
                itempvalues.Add(icount, index);
                var enegytransferobj = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.EloadDetect);
                var powerenegytransferobj = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.NormalRun);

                // Both a detect and a normal-run message exist, so the power was cut: the duration
                // runs from the end of normal run to the detect.
                if (enegytransferobj != null && powerenegytransferobj != null)
                {
                    TestDuration = (enegytransferobj.dStartTime - powerenegytransferobj.dStopTime);

                    // Searches backwards from just before the detect for the most recent load
                    // assertion, whose value is taken as the current at which power was removed.
                    for (int ik = enegytransferobj.iMsgInd - 1; ik > 0; ik--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[ik].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[ik].EloadValue;
                            break;
                        }
                    }

                }
                else
                {
                    // There was no detect, so the requested current stands unless an assertion is
                    // found below.
                    detachCurrent = dmaxcurrent_mA;
                    if (powerenegytransferobj != null)
                    {
                        // Without a detect, the duration runs from the start of normal run to the
                        // end of the last captured Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - powerenegytransferobj.dStartTime;

                        bool IsNormalRunEnabled = false;
                        // The latest load assertion supplies the current; if its mode is normal
                        // run, detachCurrent becomes -1, which RunFOD handles as a run at or below
                        // 400 mA.
                        for (int ik = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; ik > 0; ik--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[ik].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[ik].EloadValue;

                                if (ObjComm.m_StrmSrv.FWAserMsgList[ik].eloadMode == EloadMode.Normalrun)
                                    IsNormalRunEnabled = true;
                                else
                                    IsNormalRunEnabled = false;
                                break;
                            }
                        }

                        if (IsNormalRunEnabled)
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
                bRetVal = false;

            }
            // Runs on every path that gets past the early returns, so the capture is stopped even
            // when no temperature data was available.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false); // Stop recording testcase
            return bRetVal;
        }


        /// <summary>
        /// Asks the operator to wait until the object is back at ambient temperature. OK lets
        /// RunFOD start another run at the lower current, and Cancel makes RunFOD mark the test
        /// ABORTED.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult ShowMessage = DialogResult.Cancel;
            // Switches the thermomux on if temperature data is off, so readings are available for
            // the next run.
            if (!(FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled))
                ObjComm.objTester.ConfigureThermoMux(true);

            ShowMessage = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") +
                " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
    MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);



            return ShowMessage;
        }

        /// <summary>
        /// Builds the status check for the first wait: it expects one PowerTransfer message and
        /// gives the operator text for when communication with the base station has or has not been
        /// established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elementList = new List<StatusMessageElement>();
            StatusMessageElement DigitalPing = new StatusMessageElement(MsgType.PowerTransfer, false, 1, MsgDecodedEnum.Done);
            DigitalPing.strReceivedExpData = "Tester established Communication with BSUT.";
            DigitalPing.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            elementList.Add(DigitalPing);
            return new StatusMessage(elementList, 1);
        }

    }
}
