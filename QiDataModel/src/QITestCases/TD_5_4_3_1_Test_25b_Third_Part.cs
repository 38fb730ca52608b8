/*
 * Runs a foreign-object heating test: the base station under test powers a test coil while a
 * thermomux tracks the object's temperature, and the run is repeated at a lower maximum load when
 * power is cut early. ExecuteTestcase prompts the operator and calls RunFOD, which loops over
 * RunFODtestCase. Each run configures the tester, waits through the power-transfer phase, stores
 * its peak temperature in itempvalues under the shared icount, and reports how long power lasted
 * and the load current at detach. RunFOD then either asks for a cool-down through CoolDownFOD and
 * retries, or judges the hottest recorded peak and writes the result and a temperature
 * measurement. ValidateTest renames the capture named with the current icount, so it belongs after
 * the runs.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_1_Test_25b_Third_Part : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Counts RunFODtestCase calls for the object's life and is never reset; it numbers each
        /// run, keys itempvalues and suffixes the capture name given to Start_Service, Stop_Service
        /// and ValidateTest.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Zeroed before each test and passed unchanged to every waitforvalidMsgsFOD call.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature per run, keyed by icount; entries persist across retries, so the
        /// verdict uses the hottest of all runs, and the ever-rising icount keeps Add from meeting
        /// a repeated key.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int,double>();
        public TD_5_4_3_1_Test_25b_Third_Part()
        {
            iFWmsgCount = 0;
            // ObjComm supplies the tester, the stream service and the message waits that every run
            // uses.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The verdict goes only to testCase.TestResultObject; the returned value is false on every
        /// path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            iFWmsgCount = 0;
            // Switched on before any run because RunFODtestCase drives the tester only when both
            // TemperatureStreamEnable and TemperatureDataEnabled are true; otherwise it returns
            // false and RunFOD marks the test BLOCKED.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

            DialogResult dresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                    return false;

                dresult = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and Off-centered (FOD#1) then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (dresult == DialogResult.OK)
                {

                    ModuleHelper.IsSkip_testCase = false;



                    // Starts at a 1000 mA maximum load with a 60 °C limit; RunFOD lowers the load
                    // on later runs.
                    RunFOD(1000, testCase.TestResultObject, 60);
                }

            }
            // Reached whether or not the test was selected or the operator confirmed, so the
            // stream is switched off after the test either way.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            // When the Test_Case_1037 property is set, the tester's FOD load is put in
            // Auto_Rcovery mode after the test.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(AppFrameWork.PropertyItem.Test_Case_1037))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Auto_Rcovery);
            return ret;
        }
        /// <summary>
        /// Each loop pass is one run at dmaxcurrent_mA. A run counts as cut short when TestDuration
        /// is above 0 and below 550; if the detach current is then over 50, the operator cools the
        /// object and the next maximum load is the detach current minus 50, floored at 50. Example:
        /// a detach at 730 gives 680, and a detach at 80 gives 30, which is raised to 50. A detach
        /// current of 50 or less, or a duration outside that window, ends the loop with a verdict.
        /// Returns false on every path, with results written through qITestResult.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool ret = false;

            try
            {

                while (true)
                {
                    double TestDuration = 0, detachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {

                        // These checks come before the temperature verdict, so a run ended by
                        // force stop, overheating or ping retries is reported as that cause; the
                        // two flags are cleared here so they do not carry into a later test.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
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
                            qITestResult.UpdateTestResult(TestResult.BLOCKED);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult dresult = DialogResult.None;
                            if (detachCurrent > 50)
                                dresult = CoolDownFOD(detachCurrent);
                            else
                                dresult = DialogResult.OK;

                            if (dresult == DialogResult.OK)
                            {
                                // A detach current of -1, set for an Auto_Rcovery load, also
                                // passes this test and ends the loop.
                                if (detachCurrent <= 50)
                                {
                                    // Judges the hottest run so far, not only this one;
                                    // FirstOrDefault names the earliest run holding that peak.
                                    // itempvalues is not empty here, because RunFODtestCase adds
                                    // an entry before it can return true.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()+ ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Celcius, "None"));
                                    return ret;
                                }
                                else
                                    dmaxcurrent_mA = (int)detachCurrent - 50;

                                // Keeps the maximum load from dropping below the 50 minimum load
                                // that RunFODtestCase configures.
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                // Cancel in the cool-down prompt stops the loop with ABORTED, and
                                // no measurement is recorded.
                                qITestResult.UpdateTestResult(TestResult.ABORTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return ret;
                            }
                        }
                        else
                        {
                            // Reached when the run was not cut short inside the 0–550 window, for
                            // example when no load-change message was found and TestDuration
                            // stayed 0.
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
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Celcius, "None"));
                            return ret;
                        }

                    }
                    else
                    {
                        // RunFODtestCase returned false because of force stop, the skip flag, or
                        // temperature data not being available.
                        qITestResult.UpdateTestResult(TestResult.BLOCKED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                }


            }
            catch (Exception ex)
            {
                // An exception from any run is logged and reported as ABORTED, which also ends the
                // loop.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return ret;
        }
        /// <summary>
        /// Performs one powered run at the given maximum load and reports, through the out values,
        /// how long power lasted and the E-load current at detach. Returns true only when
        /// temperature streaming and data are both enabled. The early returns for force stop or
        /// skip happen before Start_Service, so the finally block never stops a service that was
        /// not started.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool ret = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented even when the run returns early, so the run numbers stored in
            // itempvalues can have gaps.
            icount = icount + 1;

            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            List<MeasurementChannels> dataChannels = new List<MeasurementChannels>()
            {
                MeasurementChannels.Rectified_voltage,MeasurementChannels.ApproxRPPValue,MeasurementChannels.RectifiedCurrent,MeasurementChannels.RectifiedPower,
                MeasurementChannels.Output_Current,MeasurementChannels.TemperatureCelcius,

            };
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount, dataChannels);
            try
            {

            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {

                ret = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TestCoil_6, true);


                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                // This maximum load is the value RunFOD lowers between runs; the minimum stays at
                // 50.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                QIHelper.IsFODTestEnabled = true;
                // FOD mode and its duration are set on shared static state before StartTestCase is
                // called.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, CoilType.TestCoil_6, false, false,false);

                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // Peak tracking starts only after the operator places the coil, and it is switched
                // off both after the waits and in finally.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // First wait lasts up to the 10-minute delay and uses AddStatusMsgs_A to assert
                // that the power-transfer phase starts.
                ObjComm.waitforvalidMsgsFOD(10, (int)ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                // Continues only if the latest Qi message is the power-transfer phase start, with
                // no Com_Failed or Coil_UnAtt_Time message and no overheat. The second wait tops
                // the FOD phase up to the full delay: if the last FOD phase spans T and the delay
                // is D, it waits D − T + 10, or only 10 when T is at least D.
                if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PwrTransferPhaseMsgsStart) && ((ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Com_Failed) == null)) && ((ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Coil_UnAtt_Time) == null)) && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Last throws if no FOD phase exists; the exception passes through finally to
                    // RunFOD, which reports ABORTED.
                    List<QIMsg> fodMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.FOD).Last().qIMsgs;
                    double TDuration = fodMsgs.Last().dStopTime - fodMsgs.First().dStartTime;
                    int adddelayduration = 0;
                    if ((int)TDuration < ObjComm.QITimingParameters._10_MinutesDelay)
                        adddelayduration = ObjComm.QITimingParameters._10_MinutesDelay - (int)TDuration;

                    ObjComm.waitforvalidMsgsFOD(10, adddelayduration + 10, iFWmsgCount, null, maxTemp);

                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double tempmaxvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stored under this run's icount for RunFOD's verdict.
                itempvalues.Add(icount, tempmaxvalue);

                var tempattachment = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Coil_UnAtt_Time);
                var loadchangemsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Actual_Load_Change);
                // With both an unattach and a load-change message, TestDuration runs from the end
                // of the load change to the unattach. The detach current comes from the nearest
                // ELOAD_ASSERTION before the unattach message, found by treating iMsgInd as a list
                // index and scanning down to index 1.
                if (tempattachment != null && loadchangemsg != null)
                {
                    TestDuration = tempattachment.dStartTime - loadchangemsg.dStopTime;
                    //ASER message regarding FOD detach eload change
                    for (int iLoctr = (tempattachment.iMsgInd - 1); iLoctr > 0; iLoctr--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[iLoctr].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iLoctr].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    //assumption Eload is not change for FOD test duration
                    detachCurrent = dmaxcurrent_mA;
                    // Without an unattach message, detachCurrent keeps the configured maximum.
                    // With a load change, TestDuration runs from its start to the last Qi message,
                    // and the latest ELOAD_ASSERTION supplies the current. With neither message,
                    // TestDuration stays 0.
                    if (loadchangemsg != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - loadchangemsg.dStartTime;
                        bool isautomoderecovery = false;
                        for (int iLoctr = (ObjComm.m_StrmSrv.FWAserMsgList.Count - 1); iLoctr > 0; iLoctr--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[iLoctr].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iLoctr].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[iLoctr].eloadMode == EloadMode.Auto_Rcovery)
                                    isautomoderecovery = true;
                                else
                                    isautomoderecovery = false;
                                break;
                            }
                        }

                        // An Auto_Rcovery assertion sets detachCurrent to -1, so RunFOD judges the
                        // temperatures without starting another run.
                        if (isautomoderecovery == true)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }

                    }
                }
            }
            else
            {
                // Temperature data is not available, so no run is made and RunFOD marks the test
                // BLOCKED.
                detachCurrent = dmaxcurrent_mA;
                ret = false;
            }
            }
            finally
            {
                // Runs for every run that started the service, including when an exception
                // escapes, so the capture for this run's name is stopped and peak tracking is off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service(testCase.TestId + icount);
            }
            return ret;

        }
        /// <summary>
        /// Called only when a cut-short run detached above 50. It switches the thermomux on if
        /// temperature data is not enabled, then asks the operator to wait for ambient temperature;
        /// OK lets RunFOD retry at a lower load, and Cancel makes it abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dr = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return dr;
        }
        public bool ValidateTest()
        {
            bool ret = false;

            try
            {
                // Renames the capture of the latest run, named from TestId and the current icount,
                // to TestId alone; exceptions are only logged, and the method returns false
                // regardless.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return ret;
        }
        /// <summary>
        /// Builds the expectation for the first wait in RunFODtestCase: one element for the
        /// power-transfer phase start, with the texts shown when it is or is not received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> lstToAssert = new List<StatusMessageElement>();
            StatusMessageElement ImsgTox10Test = new StatusMessageElement(MsgType.PwrTransferPhaseMsgsStart, false, 1, MsgDecodedEnum.selectReceiver, null);
            ImsgTox10Test.strReceivedExpData = "Tester established Communication with BSUT.";
            ImsgTox10Test.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstToAssert.Add(ImsgTox10Test);
            StatusMessage msg2 = new StatusMessage(lstToAssert, 1);
            return msg2;
        }
    }
}
