/*
 * Runs a Qi foreign-object (FOD) heating test, with the thermomux reading the object's temperature
 * while the tester draws load through the TPR#5 coil. ExecuteTestcase walks the operator through
 * the setup and hands off to RunFOD. RunFOD calls RunFODtestCase in a loop, and each call
 * configures the tester, waits for firmware messages, stores that run's peak temperature in
 * itempvalues and reports how long power lasted and the load current at which it was cut. When
 * power is cut early above 50 mA, the operator lets the object cool and the run repeats with a
 * lower maximum load. The verdict compares the highest stored peak with the limit and goes on the
 * result object, not the return value.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Keeps per-instance state across runs: icount numbers each run, and itempvalues collects each
    /// run's peak temperature under that number.
    /// </summary>
    public class TD_5_4_3_1_Test_25a_Third_Part : iTestCase
    {
        /// <summary>
        /// getter & setter of testcasedetails
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        /// <summary>
        /// getter & setter of the Tester object
        /// </summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented at the start of every RunFODtestCase call, even one that returns early, so
        /// each run gets a new number. It is used for the per-run service name and as the
        /// itempvalues key.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to 0 in the constructor and in ExecuteTestcase and passed unchanged to both
        /// waitforvalidMsgsFOD calls.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Maps run number (icount) to the maximum temperature read during that run. Because icount
        /// only grows, every run adds a new key.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_5_4_3_1_Test_25a_Third_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Executes selected test case
        /// </summary>
        /// <returns>success/failure</returns>
        public bool ExecuteTestcase()
        {
            bool status = false;
            iFWmsgCount = 0;
            // Must be set before any run: RunFODtestCase starts the tester only while
            // TemperatureStreamEnable is true. Otherwise it returns false and RunFOD reports
            // missing thermomux data.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            // This first dialog's result is overwritten by the spacer prompt below, so it has no
            // effect on the flow.
            DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                                                              MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                    return false;
                result = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and FOD#1 then click Ok.", ModuleHelper.AppName,
                                                     MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (result == DialogResult.OK)
                {
                    // Cleared because RunFODtestCase returns false immediately while
                    // IsSkip_testCase is set, which RunFOD would report as missing thermomux data.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C temperature limit. The
                    // outcome is written into TestResultObject, and the return value is not used.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }
            }
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            // Only when the ThermoMux property is set does the tester's load control get put into
            // FOD retention mode after the runs.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.ThermoMux))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.FOD_RETENTION_MODE);
            // status is never assigned after its declaration, so this returns false.
            return status;
        }
        /// <summary>
        /// Every exit returns false. Callers read the outcome from qITestResult, which gets
        /// TestAborted, FAIL, Safe or PASS, plus a description.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool status = false;
            double duration, detachcurrent;
            try
            {
                // Only the early-cut-off branch with a detach current above 50 mA continues the
                // loop. Every other branch returns or breaks after recording a result.
                while (true)
                {
                    duration = 0;
                    detachcurrent = 0;
                    // A false return means the run was skipped, force-stopped or had no
                    // temperature stream, and leads to the Safe result in the else branch below.
                    if (RunFODtestCase(dmaxcurrent_mA, out duration, out detachcurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.TestAborted);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // The global flags are cleared when consumed, so a later test case
                            // does not see a stale max-temperature or ping-retry condition.
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.Safe);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        else if (duration > 0 && duration < 550)
                        {
                            
                            DialogResult result = DialogResult.None;
                            // Only a cut-off above 50 mA requires the operator to cool the object.
                            // At or below 50 mA, including the -1 RunFODtestCase reports in
                            // retention mode, the result is evaluated without a prompt.
                            if (detachcurrent > 50)
                                result = CoolDownFOD(detachcurrent);
                            else
                                result = DialogResult.OK;
                            if (result == DialogResult.OK)
                            {
                                if (detachcurrent <= 50)
                                {
                                    // itempvalues holds at least this run's entry, because
                                    // RunFODtestCase adds one whenever it returns true. The
                                    // maximum therefore spans every run stored on this instance.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // FirstOrDefault picks the lowest-inserted run holding the
                                        // maximum. For example, runs {1: 45.2, 2: 52.1} report
                                        // 52.1 in run 2.
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                            itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                            itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(
                                            ModuleHelper.UpdateMeasurementObj("Temperature", "",
                                                                              dmaxtemp.ToString(), Measurement_Unit.Temp,
                                                                              "None"));
                                    return status;
                                }
                                else
                                {
                                    // The next run caps the load 50 mA below the cut-off, with 50
                                    // mA as the floor. For example, a cut-off of 420 gives 370,
                                    // while 80 gives 30, which is raised to 50.
                                    dmaxcurrent_mA = (int)(detachcurrent - 50);
                                    if (!(dmaxcurrent_mA > 50))
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Any dialog result other than OK from CoolDownFOD, such as
                                // Cancel, ends the test as Safe.
                                qITestResult.UpdateTestResult(TestResult.Safe);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return status;
                            }
                        }
                        else
                        {
                            // Reached when power was not cut early. The verdict is the same as in
                            // the early-cut branch at or below 50 mA.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                    itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" +
                                    itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            m_ObjComm.m_MeasurementObj.Add(
                                    ModuleHelper.UpdateMeasurementObj("Temperature", "",
                                                                      dmaxtemp.ToString(), Measurement_Unit.Temp,
                                                                      "None"));
                            return status;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.Safe);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside RunFODtestCase also arrive here, since it is called
                // inside this try block, and the run is recorded as TestAborted.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.TestAborted);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return status;
        }

        /// <summary>
        /// Executes FOD Testcase
        /// </summary>
        /// <returns>returns whether testcase has ran or not</returns>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            // The outputs are zeroed first, so early returns report a duration of 0 and a current
            // of 0.
            bool status = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");
            List<MeasurementChannels> lstChannels = new List<MeasurementChannels>() {MeasurementChannels.EXTERNAL_TEMP1,MeasurementChannels.EXTERNAL_TEMP2,MeasurementChannels.EXTERNAL_TEMP3,MeasurementChannels.EXTERNAL_TEMP4,MeasurementChannels.AMBIENT_TEMP,MeasurementChannels.FOD_DESIRED_TEMP};
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // Each run gets its own service name built from the test id and icount. ValidateTest
            // later renames the last capture back to the plain test id.
            ObjComm.Start_Service(testCase.TestId + icount, lstChannels, true, 495);

            // Both the stream flag set in ExecuteTestcase and live thermomux data must be present,
            // or no tester command is sent.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                status = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName,
                                                        MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.MAX_FOD_HOTSPOT, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                // The maximum load is the only setting that changes between runs, following
                // RunFOD's reduction. The minimum load stays at 50 mA, which matches the 50 mA
                // floor RunFOD applies.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.MAX_FOD_HOTSPOT, false);
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName,
                                                                                   MessageBoxButtons.OK, false);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // The first wait uses the status message from AddStatusMsgs_A to track whether
                // communication has been established, with the ten-minute delay as its timeout.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                // Extends the wait only if the last message is a firmware assertion and no
                // TestComplete or TemperatureExceeded assertion has arrived, and the max
                // temperature was not reached.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.FW_Assersion && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestComplete) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TemperatureExceeded) == null && !ModuleHelper.fodReachedMaxTemp)
                {
                    List<QIMsg> lst2message = new List<QIMsg>();
                    List<QIPhaseControl> lstmsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs());
                    // Takes the last FOD_STA phase. If there is none, Last() throws and RunFOD's
                    // catch records TestAborted.
                    lst2message = lstmsgs.FindAll(x => x.PhaseType == Phase_Type.FOD_STA).Last().qIMsgs;                    
                    double ifodduration = lst2message.Last().dStopTime - lst2message.First().dStartTime;
                    int Additional10sec = 0;
                    // Waits for the rest of the ten-minute window plus 10. For example, if the
                    // delay value is 600 and the phase lasted 420, the second wait is 180 + 10 =
                    // 190.
                    if (ifodduration < ObjComm.QITimingParameters._10_MinutesDelay)
                        Additional10sec = ((int)ObjComm.QITimingParameters._10_MinutesDelay) - (int)ifodduration;
                    ObjComm.waitforvalidMsgsFOD(10, Additional10sec + 10, iFWmsgCount, null, maxTemp);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double dmaxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // This is recorded on every run that got past the stream check, including ones
                // RunFOD later repeats with a lower load.
                itempvalues.Add(icount, dmaxtemp);
                var AsserMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TemperatureExceeded);
                var AsserMsg1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestStarted);
                if ((AsserMsg != null) && (AsserMsg1 != null))
                {
                    // Duration runs from the end of TestStarted to the start of
                    // TemperatureExceeded. The backward scan then takes the nearest earlier ELOAD
                    // result as the current at cut-off.
                    TestDuration = AsserMsg.dStartTime - AsserMsg1.dStopTime;
                    // The loop stops at index 1, so an ELOAD result at index 0 is never read. If
                    // none is found, detachCurrent stays 0.
                    for (int i = (AsserMsg.iMsgInd - 1); i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FOD_ELOAD_RESULT)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a TemperatureExceeded assertion, the configured maximum is the
                    // default cut-off. The last ELOAD result below replaces it when found.
                    detachCurrent = dmaxcurrent_mA;
                    if (AsserMsg1 != null)
                    {
                        // Measured from the start of TestStarted to the stop time of the last
                        // captured message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - AsserMsg1.dStartTime;
                        bool bEloadmode = false;
                        for (int i = (ObjComm.m_StrmSrv.FWAserMsgList.Count - 1); i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FOD_ELOAD_RESULT)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.FOD_RETENTION_MODE)
                                {
                                    bEloadmode = true;
                                }
                                else
                                {
                                    bEloadmode = false;
                                }
                                break;
                            }
                        }
                        if (bEloadmode)
                        {
                            // A latest ELOAD result in retention mode yields -1. In RunFOD that
                            // counts as at or below 50 mA, so the result is evaluated without
                            // cooling or another run.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // With no temperature stream, the cut-off defaults to the requested maximum, and
                // RunFOD reports the missing data.
                detachCurrent = dmaxcurrent_mA;
                status = false;
            }
            // These cleanup steps run after both branches. The early returns above skip them, and
            // they are never reached before Start_Service.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount);
            return status;
        }
        /// <summary>
        /// Switches the thermomux on if its data is not flowing, then asks the operator to wait for
        /// ambient temperature. The current is shown with "#0.###", so 420.5 displays as "420.5".
        /// RunFOD continues only on OK.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult status = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            status = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
            "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
            ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return status;
        }
        /// <summary>
        /// Validates test as per test case specifications
        /// </summary>
        /// <returns>success/failure</returns>
        public bool ValidateTest()
        {
            bool status = false;
            try
            {
                // Renames the capture named after the last run (test id plus icount) to the plain
                // test id. Failures are only logged, and the method returns false in every case.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return status;
        }
        /// <summary>
        /// Builds the single expectation used by the first wait: a firmware assertion decoded as
        /// Test_Status. The two strings are the texts for when that message has or has not been
        /// received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> lstStatusMessageElements = new List<StatusMessageElement>();                       

            StatusMessageElement element3 = new StatusMessageElement(MsgType.FW_Assersion, false, 1, MsgDecodedEnum.Test_Status);
            element3.strReceivedExpData = "Tester established Communication with BSUT.";
            element3.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMessageElements.Add(element3);            

            return new StatusMessage(lstStatusMessageElements, 1);
        }
    }
}
