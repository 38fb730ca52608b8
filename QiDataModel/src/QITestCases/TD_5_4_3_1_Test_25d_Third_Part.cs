/*
 * Runs a foreign-object heating test on the TPR#5 coil and grades it by the hottest temperature
 * seen. ExecuteTestcase prompts the operator and hands over to RunFOD, which loops over
 * RunFODtestCase runs. Each run configures the tester, waits for the transmitter's messages while
 * the temperature stream is tracked, stores that run's maximum temperature under the run counter,
 * and works out how long power lasted and the load current at which it stopped. When power stopped
 * early above 50 mA, RunFOD asks for a cool-down and retries with a lower maximum load; otherwise
 * it grades the highest temperature of all runs against the limit. ValidateTest later renames the
 * last run's signal capture, using the same shared run counter icount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case driven through iTestCase: ExecuteTestcase runs the measurement and ValidateTest is
    /// called afterwards to rename the capture.
    /// </summary>
    public class TD_5_4_3_1_Test_25d_Third_Part : iTestCase
    {
        #region Member Variables

        /// <summary>
        /// Tester communication object, fetched in the constructor with
        /// GetTesterCommCfgObject(false); the ObjComm property reads and writes this same field.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call and never reset, so
        /// it numbers the capture names and the itempvalues keys across the whole life of this
        /// instance.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed to every waitforvalidMsgsFOD call and reset to zero in the constructor and at the
        /// start of ExecuteTestcase.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Maps a run number (icount) to the maximum temperature tracked during that run. It is
        /// never cleared, so the grade uses the hottest of all runs this instance has made, and the
        /// always-rising counter keeps the keys distinct.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();

        #endregion

        #region Constructors

        public TD_5_4_3_1_Test_25d_Third_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Member Functions

        /// <summary>
        /// Always returns false; the test's outcome is reported only through the TestResultObject
        /// that RunFOD updates.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool b = false;
            iFWmsgCount = 0;
            // Enabled before any prompt because RunFODtestCase only runs the tester when this flag
            // and TemperatureDataEnabled are both set.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            // Only a selected test case is run, and the spacer prompt must be acknowledged with OK
            // before RunFOD starts.
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                    return false;
                result = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and FOD Aluminium Foil (FOD#3) then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (result == DialogResult.OK)
                {
                    // Cleared here because RunFODtestCase returns false straight away while this
                    // skip flag is set.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and an 80 °C limit.
                    RunFOD(1000, this.testCase.TestResultObject, 80);
                    
                }
            }
            // Turned off after the runs; if the load is marked variable, the tester is put back
            // into fixed eload mode.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.IsFODLoadVariable))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Fixed);
            return b;
        }

        /// <summary>
        /// Repeats runs until one can be graded. Each run leads to one of these outcomes: a forced
        /// stop, an over-temperature stop, too many digital-ping retries, a user cancel, or a
        /// failed run, each of which ends the loop; an early power cut above 50 mA, which lowers
        /// the maximum load and loops again; or a pass/fail grade on the hottest temperature. Any
        /// exception gives Could_Not_Test. The method always returns false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool b = false;
            try
            {
                while (true)
                {
                    double TestDuration = 0, detachCurrent = 0;

                    // A false return means the run was skipped or no thermomux temperature data
                    // was available.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp) == true)
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.Could_Not_Test);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }
                        // The flag is cleared before returning so the next test case does not see
                        // a stale over-temperature stop; DigitalPingMaxRetry below is handled the
                        // same way.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                            return false;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.RetryExecuteTest);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                            return false;
                        }
                        // A positive duration under 550 means the transmitter cut power early. A
                        // duration of 0, when no Begin assertion was found, falls to the direct
                        // grading branch below.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult result = DialogResult.None;
                            // At 50 mA or less, including the -1 that RunFODtestCase sets for a
                            // fixed-mode eload, there is no cool-down prompt and no retry.
                            if (detachCurrent > 50)
                                result = CoolDownFOD(detachCurrent);
                            else
                                result = DialogResult.OK;
                            if (result == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    // Max() has data here because every run that returned true
                                    // added its temperature to itempvalues. FirstOrDefault then
                                    // gives the first run number whose value equals that maximum.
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
                                    //Add maximum temperature
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.C, "None"));
                                    return b;
                                }
                                else
                                {
                                    // Retries below the current at which power was cut. For
                                    // example, a cut at 620 mA gives a next maximum of 570 mA,
                                    // while a cut at 90 mA gives 40, which is raised to the 50 mA
                                    // floor.
                                    dmaxcurrent_mA = (int)detachCurrent - 50;
                                    // if max curr is less than 50mA, set to 50mA
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test without grading.
                                qITestResult.UpdateTestResult(TestResult.Could_Not_Test);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return b;
                            }
                        }
                        else
                        {
                            double dmaxtemp = itempvalues.Values.Max();
                            // A full-length run is judged against maxtemp, the limit the message
                            // quotes.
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
                            //Add maximum temperature
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.C, "None"));
                            return b;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.RetryExecuteTest);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        // Leaves the loop, so the method falls through to return false with
                        // RetryExecuteTest already set.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.Could_Not_Test);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return b;
        }

        /// <summary>
        /// Makes one measured run at the given maximum load and returns true only when the
        /// temperature stream and its data are enabled. TestDuration is the span between the Begin
        /// and Restarted assertions. detachCurrent is the eload value of the last ELOAD_ASSERTION
        /// before power stopped, or dmaxcurrent_mA when that cannot be found. The service is
        /// stopped at the end of every path except the early forced-stop and skip returns.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool b = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early returns, so even a skipped call uses up a run number.
            this.icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase == true) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> mChannelList = new List<MeasurementChannels>() {  MeasurementChannels.TEMP1,
                                                                                                                          MeasurementChannels.TEMP2,
                                                                                                                          MeasurementChannels.Temp3,
                                                                                                                          MeasurementChannels.Temp4,
                                                                                                                         MeasurementChannels.VRECT,
                                                                                                                         MeasurementChannels.ITX};
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture is named from the test id plus the run number; Stop_Service at the end
            // uses the same name.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), mChannelList, true, 495);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                b = true;
                // The coil is removed while the tester is cleared and configured for TPR#5 with
                // the given maximum load and a 50 mA minimum load. The coil is placed again only
                // after StartTestCase.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR_5, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.TPR_5, false, false, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Temperature maximum tracking is on only between coil placement and the end of
                // the waits, so MaxTemperatureValue covers just this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);
                // A second wait is made when messages arrived, the last one is a firmware
                // assertion, no Started or Restarted assertion exists yet, and no over-temperature
                // stop happened.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.FWAssertion && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Started) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Restarted) == null && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Uses the last FOD phase to measure how long signals have already run. The
                    // second wait is the 10-minute delay minus that span plus 10; once the span
                    // reaches the full delay, only the 10 is waited.
                    List<QIMsg> qIMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.FOD).Last().qIMsgs;
                    double TotalSignalTime = qIMsgs.Last().dStopTime - qIMsgs.First().dStartTime;
                    int remainTime = 0;
                    if (TotalSignalTime < (ObjComm.QITimingParameters._10_MinutesDelay))
                        remainTime = ObjComm.QITimingParameters._10_MinutesDelay - (int)TotalSignalTime;
                    ObjComm.waitforvalidMsgsFOD(10, remainTime + 10, iFWmsgCount, null, maxTemp, false);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double Tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(icount, Tempvalue);
                AssersionMsg endmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Restarted);
                AssersionMsg startmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Begin);
                // Restarted marks where power was cut and Begin marks where the test started. The
                // backward search starts just before the Restarted assertion's index and stops
                // before index 0.
                if (endmsg != null && startmsg != null)
                {
                    TestDuration = endmsg.dStartTime - startmsg.dStopTime;
                    for (int i = endmsg.iMsgInd - 1; i > 0; i--)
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
                    // Without both markers, the maximum load stands in for the detach current. If
                    // only Begin is found, the duration runs to the last captured QI message.
                    detachCurrent = dmaxcurrent_mA;
                    if (startmsg != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - startmsg.dStartTime;
                        bool bAbort = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Fixed)
                                    bAbort = true;
                                else
                                    bAbort = false;
                                break;
                            }
                        }
                        // A last eload assertion in Fixed mode sets detachCurrent to -1, which
                        // RunFOD grades directly without another run.
                        if (bAbort)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // No temperature data: the false return makes RunFOD report RetryExecuteTest.
                detachCurrent = dmaxcurrent_mA;
                b = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
            return b;
        }

        /// <summary>
        /// Makes sure the thermomux is on, then asks the operator to wait until the foreign object
        /// cools to ambient. OK lets RunFOD retry with a lower maximum load; Cancel ends the test
        /// as Could_Not_Test.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") +
                                                    " mA \n"
                                                    + "Click OK once FOD reaches Ambient Temperature" +
                                                    " or Click Cancel to skip this test Case" + Environment.NewLine,
                ModuleHelper.AppName,
                MessageBoxButtons.OKCancel,
                MessageBoxIcon.Asterisk);
            return result;
        }

        /// <summary>
        /// Renames the capture of the most recent run (test id plus the current icount) to the
        /// plain test id. Errors are only logged, and the method always returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool b = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(this.testObj.TestId + icount.ToString(), this.testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
            }
            return b;
        }

        /// <summary>
        /// Status expectation used by the first wait in RunFODtestCase: one firmware-assertion
        /// element decoded as CommSatisfied, with the operator texts shown for the received and
        /// not-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> msgList = new List<StatusMessageElement>();
            StatusMessageElement client_connected = new StatusMessageElement(MsgType.FWAssertion, false, 1, MsgDecodedEnum.CommSatisfied);
            client_connected.strReceivedExpData = "Tester established Communication with BSUT.";
            client_connected.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgList.Add(client_connected);
            return new StatusMessage(msgList, 1);
        }

        #endregion


        #region Properties

        /// <summary>
        /// To hold the Test Case
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Wraps m_ObjComm.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return this.m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        /// <summary>
        /// Wraps _qivalidation, which the constructor creates as an empty list.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return this._qivalidation;
            }
            set
            {
                this._qivalidation = value;
            }
        }
        #endregion

    }
}
