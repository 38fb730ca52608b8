/*
 * Runs a foreign-object heating test on a base-station coil and grades it by the hottest
 * temperature the object reached. ExecuteTestcase prompts the operator and calls RunFOD, which
 * loops over runs made by RunFODtestCase; each run bumps icount and stores that run's peak
 * temperature in itempvalues under icount. When the transmitter cuts power early at a load above
 * 50 mA, CoolDownFOD waits for the operator to let the object cool, and the next run uses a lower
 * maximum load. Shared ModuleHelper flags (force stop, max temperature, digital ping retries) are
 * read after each run, and ValidateTest then renames the last signal capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading;

using TeldeVio;
using TelroTra;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// icount and itempvalues are never reset in this class, so calling ExecuteTestcase twice on
    /// one instance keeps the earlier runs' temperatures in the grading and keeps numbering runs
    /// upward.
    /// </summary>
    public class TD_10_2_2_Test_25c : QiDataModel.QITestCases.iTestCase
    {

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QiDataModel.QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }

            set
            {
                m_ObjComm = value;
            }
        }
        public List<QiDataModel.QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }


        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, even one that
        /// returns early; it suffixes capture names (TestId + icount) and keys itempvalues.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Stays 0 in this class; it is only passed through to waitforvalidMsgsFOD.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Run number to peak temperature of that run; keys stay unique because icount grows before
        /// each Add, so Add never meets a duplicate key.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();



        public TD_10_2_2_Test_25c()
        {
            iFWmsgCount = 0;

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Always returns false; the outcome is reported only through testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            iFWmsgCount = 0;

            // Shown whether or not the test is selected; its result is overwritten by the next
            // prompt.
            DialogResult Dialogresult = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux."
                , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                Dialogresult = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place RFO#2 in between TPR#5 and Base Station and click Ok."
                    , ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (Dialogresult == DialogResult.OK)
                {
                    // Cleared first because RunFODtestCase returns false at once while this flag
                    // is set.
                    ModuleHelper.IsSkip_testCase = false;
                    // First run allows up to 1000 mA of load with a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.P2_22_Base));
                }
            }
            return retVal;
        }
        /// <summary>
        /// Each loop pass is one run; every branch returns except the early-cutoff case with
        /// detachCurrent above 50, which lowers dmaxcurrent_mA and loops. Every return path yields
        /// false. An exception from a run, such as Last() on an empty list, lands in the catch and
        /// marks the test SKIPPED.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool retVal = false;
            try
            {
                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;

                    // The flag checks below are reached only when the run returned true; a false
                    // run goes straight to INCOMPLETE.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.SKIPPED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // Flags are cleared before returning so the next test case does not
                            // inherit them.
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.TC_Warning);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }

                        else if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult res = DialogResult.None;
                            // At or below the 50 mA minimum load no cool-down is asked for and the
                            // test is graded directly.
                            if (detachCurrent > 50)
                                res = CoolDownFOD(detachCurrent);
                            else
                                res = DialogResult.OK;
                            if (res == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    {
                                        // Never empty here, since the run that returned true added
                                        // its peak before returning.
                                        var dmaxtemp = itempvalues.Values.Max();
                                        if (dmaxtemp <= maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            // FirstOrDefault reports the earliest run with that
                                            // peak value; the "##.###" format drops a leading
                                            // zero, so 0.5 prints as ".5".
                                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                    }
                                    return retVal;
                                }
                                else
                                {
                                    //Adjust next step max current
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA > 50)
                                        dmaxcurrent_mA = dmaxcurrent_mA + 0;
                                    else
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Reached when the operator clicks Cancel in CoolDownFOD.
                                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return retVal;
                            }
                        }
                        else
                        {
                            {

                                // Compares against the constant 60 rather than maxtemp; with the
                                // call from ExecuteTestcase both are 60.
                                var dmaxtemp = itempvalues.Values.Max();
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
                            }
                            return retVal;
                        }
                    }
                    else
                    {
                        // Reached when temperature streaming or temperature data was off, or when
                        // RunFODtestCase returned early on a set flag.
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        return retVal;
                    }
                }
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.SKIPPED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return retVal;
        }
        /// <summary>
        /// Performs one run and returns true only when temperature streaming and temperature data
        /// are both enabled after the service starts. TestDuration and detachCurrent are the values
        /// RunFOD uses to choose between grading and a retry.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool retVal = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            if (ModuleHelper.ForceStoptestCase) { return false; }
            if (ModuleHelper.IsSkip_testCase) return false;
            AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> lstMsrChanls = new List<MeasurementChannels> { MeasurementChannels.Coil_Voltage, MeasurementChannels.Coil_Current, MeasurementChannels.Coil_Power, MeasurementChannels.FOPower, MeasurementChannels.TemperatureCh1, MeasurementChannels.TemperatureCh2 };
            // Reset so MaxTemperatureValue read after the run reflects only this run.
            AppFrameWork.FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount, lstMsrChanls, true, 495);

            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                retVal = true;
                // Setup order: the coil is removed, the previous test is cleared, the coil is
                // selected, the load range is set from 50 mA to dmaxcurrent_mA, peak tracking and
                // the FOD mode are enabled, then the test starts before the operator places the
                // coil.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                // Short pauses separate successive tester commands.
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.P2_22_Base, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                TeldeVio.QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(2, CoilType.P2_22_Base, SectionID.FOD, false);


                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);


                // First wait, bounded by the ten-minute timing parameter, watches for the expected
                // ping response listed by AddStatusMsgs_A.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(),maxTemp);

                // Only when communication was established with no failure, no FOD detection and no
                // over-temperature is the wait extended, so the last power-transfer phase covers
                // the full ten-minute span.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.Ping_Response
                    && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Fail) == null
                    && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_Detected) == null
                    && !ModuleHelper.fodReachedMaxTemp
                    )
                {
                    // Last() throws if no power-transfer phase exists; RunFOD's catch turns that
                    // into SKIPPED.
                    var lastPT = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last();
                    var lastPTTime = lastPT.qIMsgs.Last().dStopTime - lastPT.qIMsgs.First().dStartTime;
                    int durTime = 0;
                    // Example: with a delay value of 600 and a last power-transfer span of 450,
                    // durTime is 150 and the second wait gets 160; a span at or above the delay
                    // leaves durTime 0.
                    if (lastPTTime < ObjComm.QITimingParameters._10_MinutesDelay)
                        durTime = ObjComm.QITimingParameters._10_MinutesDelay - (int)lastPTTime;
                    ObjComm.waitforvalidMsgsFOD(10, durTime + 10, iFWmsgCount, null, maxTemp);
                }
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var maxtemp = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Peak temperature of this run, later compared across runs by RunFOD.
                itempvalues.Add(icount, maxtemp);
                var fmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_Detected);
                var pmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Pass);
                // With both FOD detection and a pass message, the duration runs from the end of
                // the pass to the detection, and detachCurrent is the e-load value of the nearest
                // FODStatus message before the detection. Index 0 is never examined, and if no
                // FODStatus is found detachCurrent stays 0, which sends RunFOD to grading.
                if (fmsg != null && pmsg != null)
                {
                    TestDuration = fmsg.dStartTime - pmsg.dStopTime;
                    for (int i = fmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FODStatus)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Defaults to the configured maximum, so an early cutoff without a found
                    // FODStatus retries 50 mA lower.
                    detachCurrent = dmaxcurrent_mA;
                    if (pmsg != null)
                    {
                        // Duration spans from the pass message's start to the last captured
                        // message's stop.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - pmsg.dStartTime;

                        bool isSolasedLoad = false;

                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FODStatus)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.loadReleased)
                                    isSolasedLoad = true;
                                else
                                    isSolasedLoad = false;
                                break;
                            }
                        }
                        if (isSolasedLoad)
                        {
                            // A released load sets detachCurrent to -1, which is at or below 50,
                            // so RunFOD grades without a cool-down.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // No temperature data: the run returns false and RunFOD marks the test INCOMPLETE.
                detachCurrent = dmaxcurrent_mA;
                retVal = false;

            }
            // Both setup outcomes end here and stop the service started above; the early returns
            // at the top never started it.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount);
            return retVal;
        }
        /// <summary>
        /// Turns the thermomux back on if temperature data is not flowing, then blocks on an
        /// OK/Cancel prompt showing the cutoff current; OK lets RunFOD retry and Cancel marks the
        /// test SKIPPED.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            var Dialogresult = DialogResult.Cancel;
            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            Dialogresult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + "\r\n", ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return Dialogresult;
        }

        /// <summary>
        /// Renames the last capture from TestId + icount to TestId, so only the final run's capture
        /// keeps the plain name; it always returns false and only logs errors.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;

            try
            {

                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);

            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testObj.TestId + " -> ValidateTest()" + ex);
            }

            return retVal;
        }
        /// <summary>
        /// Builds the expected-status list for the first wait: a single ping-response element with
        /// the texts shown once communication is or is not established.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> objstatusmsg_lst = new List<StatusMessageElement>();
            StatusMessageElement objstatusmsg = new StatusMessageElement(MsgType.Ping_Response, false, 1, TeldeVio.MsgDecodedEnum.ping_response, null);
            objstatusmsg.strReceivedExpData = "Tester established Communication with BSUT.";
            objstatusmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            objstatusmsg_lst.Add(objstatusmsg);
            return new StatusMessage(objstatusmsg_lst, 1);
        }
    }
}
