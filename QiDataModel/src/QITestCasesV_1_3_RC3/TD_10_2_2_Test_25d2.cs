/*
 * Runs a foreign-object heating test on the TPR#5/RFO#3 coil and grades it by the peak thermomux
 * temperature against a limit. ExecuteTestcase prompts the operator and hands off to RunFOD, which
 * calls RunFODtestCase in a loop. Each pass starts a capture service, loads the coil up to a
 * maximum current, waits for the transmitter's reaction, and stores that run's peak temperature in
 * itempvalues under the run counter icount. When power was removed early, RunFOD asks the operator
 * to let the object cool and repeats at a lower load; otherwise it grades the highest stored peak
 * and stops. ValidateTest then renames the capture of the latest run, whose name also comes from
 * icount.
 */
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25d2 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        private TestCaseDetails testObj = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// ExecuteTestcase appends one entry here after a confirmed run sequence, holding the
        /// messages gathered during it.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// Run counter, incremented on every RunFODtestCase call even when it returns early; it
        /// suffixes the capture service name and keys itempvalues, so keys never repeat within one
        /// instance.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed to waitforvalidMsgsFOD as its starting message count; reset to zero here and
        /// again at the start of ExecuteTestcase.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature per run, keyed by icount; RunFOD grades on the largest value across
        /// every run this instance has made, not only the last one, since nothing here clears it.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_10_2_2_Test_25d2()
        {
            iFWmsgCount = 0;
            // Shared tester communication object; all coil, load, capture and dialog control below
            // goes through it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool status = false;
            iFWmsgCount = 0;
            // This connection prompt is shown even when the test is not selected, and its result
            // is overwritten by the next prompt.
            DialogResult result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
               MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
            if (testCase.TestResultObject.m_IsSelected)
            {               
                result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and RFO#3 and click Ok.", ModuleHelper.AppName,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (result == DialogResult.OK)
                {
                    // RunFODtestCase returns false at once while the skip flag is set, so it is
                    // cleared first; 1000 is the starting maximum load in mA and 80 the
                    // temperature limit in °C.
                    ModuleHelper.IsSkip_testCase = false;
                    RunFOD(1000, testCase.TestResultObject, 80);
                    // Stored whatever the graded outcome, including ERROR or ABORTED.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.TX_TW160_RevB1_TPR_5_RFO_3));
                }
                
            }
            return status;
        }

        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bstatus = false;
            try
            {
                while (true)
                {
                    double tic = 0;
                    double detachCurrent = 0;
                    // False means the run was stopped or skipped before starting, or temperature
                    // streaming was unavailable; all of these end as ERROR, so a stop requested
                    // before a run never reaches the ABORTED branch.
                    if (RunFODtestCase(dmaxcurrent_mA, out tic, out detachCurrent, maxtemp))
                    {
                        // Checked in this order, so a force stop outranks an over-temperature and
                        // both outrank ping retries; the two ModuleHelper flags below are cleared
                        // after use so they do not carry into later tests, while the force-stop
                        // flag is left set.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(AppFrameWork.TestResult.ABORTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            bstatus = false;
                            break;
                        }
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            bstatus = false;
                            break;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(AppFrameWork.TestResult.WARNING);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            bstatus = false;
                            break;
                        }
                        // A duration strictly between 0 and 550 means power was removed soon after
                        // interference was detected, so a lower load is tried; a zero duration (no
                        // interference recorded) or a longer one goes straight to grading.
                        if (tic > 0 && tic < 550)
                        {
                            DialogResult dialogResult = DialogResult.None;
                            // Above 50 mA the object must cool before another run; a detach
                            // current of 50 or less, including the -1 marker for a reduced-load
                            // stop, skips the prompt and grades at once.
                            if (detachCurrent > 50)
                                dialogResult = CoolDownFOD(detachCurrent);
                            else
                                dialogResult = DialogResult.OK;
                            if (dialogResult == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    double dmaxtemp = (double)itempvalues.Values.Max();
                                    // The limit is inclusive here: a peak equal to maxtemp gives
                                    // Pass, not Fail.
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    bstatus = false;
                                    break;
                                }
                                // Next run's maximum is 50 mA under the detach current, floored at
                                // 50 mA: 820 gives 770, while 90 gives 40, which is raised to 50.
                                dmaxcurrent_mA = (int)(detachCurrent - 50.0);
                                if (dmaxcurrent_mA <= 50)
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test as ABORTED.
                                qITestResult.UpdateTestResult(AppFrameWork.TestResult.ABORTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                bstatus = false;
                                break;
                            }
                        }
                        else
                        {
                            // itempvalues cannot be empty here, because RunFODtestCase returns
                            // true only after adding this run's peak. The "##.###" format prints
                            // 79.5 as "79.5", and the run number shown is the first run holding
                            // the peak value.
                            double dmaxtemp = (double)itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()+", Spec Limit is [ <"+maxtemp.ToString()+" °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            bstatus = false;
                            break;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the loop as ABORTED after logging, replacing whatever result
                // and description were already set.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(AppFrameWork.TestResult.ABORTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return bstatus;
        }

        /// <summary>
        /// Performs one capture-and-heat run at the given maximum load. It returns true once
        /// temperature data was streaming and the run went ahead; TestDuration and detachCurrent
        /// tell RunFOD whether, and at what current, power was removed.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent,int maxTemp)
        {
            bool status = false;
            // Outputs are zeroed first, so the early returns below hand RunFOD a zero duration and
            // current.
            TestDuration = 0.0;
            detachCurrent = 0.0;
            // Incremented before the stop and skip checks, so an aborted call still uses up a run
            // number.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<AppFrameWork.MeasurementChannels> listChannels = new List<AppFrameWork.MeasurementChannels>() { AppFrameWork.MeasurementChannels.Temp_CH1,
                    AppFrameWork.MeasurementChannels.Temp_CH2,
                    AppFrameWork.MeasurementChannels.Temp_CH3,
                    AppFrameWork.MeasurementChannels.Temp_CH4,
                    AppFrameWork.MeasurementChannels.HW_ReportedLoad,
                    AppFrameWork.MeasurementChannels.HW_CalcLoad
            };
            // The service is named TestId plus icount, and the same name is passed to Stop_Service
            // at the end.
            AppFrameWork.FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), listChannels,true, 495);

            // Unless both temperature flags are set, nothing is driven and the call returns false
            // with detachCurrent set to the requested maximum.
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                status = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                // The coil is removed before the tester is cleared and reconfigured. Loads are
                // then set to span 50 mA up to dmaxcurrent_mA before the test starts and the
                // operator places the coil with the object.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(AppFrameWork.CoilType.TX_TW160_RevB1_TPR_5_RFO_3, true);
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                // Peak tracking is switched on only for the run and switched off again right after
                // the waits, before the peak is read.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                TeldeVio.QIHelper.IsFODTestEnabled = true;
                TelroTra.Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(2, AppFrameWork.CoilType.TX_TW160_RevB1_TPR_5_RFO_3, TeldeVio.SectionID.Test_218, false, false, null, false, -1, false, 0, false, false, -1);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // The first wait uses status message A, which reports to the operator whether a
                // ping has been received yet.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                // The second wait happens only while the link is still pinging and there is no
                // timer expiry, no message-count overflow and no over-temperature.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == TeldeVio.MsgType.ping && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TeldeVio.TestStatus.ItTimerExpiry) == null
                    && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TeldeVio.TestStatus.ApbMsgCountExceeded) == null
                    && !ModuleHelper.fodReachedMaxTemp)
                {
                    // With no interference-detection interval recorded, the whole window is waited.
                    var lastPhase = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == TeldeVio.Phase_Type.InterferenceDetectionTimeInterval).LastOrDefault();
                    var lastinterval = lastPhase != null ? lastPhase.qIMsgs : null;
                    // Time already spent is the span from the first to the last message of the
                    // last interference-detection interval. The second wait covers the rest of
                    // _10_MinutesDelay plus 10: a delay D with 150 already spent waits D - 150 +
                    // 10, and if 150 is at least D it waits only 10.
                    var timeAlreadyTaken = (lastinterval != null && lastinterval.Any()) ? lastinterval.Last().dStopTime - lastinterval.First().dStartTime : 0;
                    int additionaltime = 0;
                    if (timeAlreadyTaken < ObjComm.QITimingParameters._10_MinutesDelay)
                        additionaltime = ObjComm.QITimingParameters._10_MinutesDelay - (int)timeAlreadyTaken;
                    ObjComm.waitforvalidMsgsFOD(10, additionaltime + 10, iFWmsgCount, null, maxTemp);
                }
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var iTempC = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Records this run's peak; icount is unique per call, so Add never meets a
                // duplicate key.
                itempvalues.Add(icount, iTempC);
                var strtstatsm = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TeldeVio.TestStatus.ApbMsgCountExceeded);
                var chkstatsm = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TeldeVio.TestStatus.InterfDetected);
                // Both statuses present means power stopped after interference was detected. The
                // duration runs from the interference stop to the count-exceeded start, and the
                // detach current is the load of the nearest ecc message before the count-exceeded
                // entry, scanning back to index 1; if none is found it stays 0.
                if (strtstatsm != null && chkstatsm != null)
                {
                    TestDuration = strtstatsm.dStartTime - chkstatsm.dStopTime;
                    for (int i = strtstatsm.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == TeldeVio.MsgType.ecc)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Otherwise the detach current defaults to the requested maximum. With
                    // interference but no count-exceeded status, the duration runs to the end of
                    // all captured messages and the current comes from the last ecc message in the
                    // list.
                    detachCurrent = dmaxcurrent_mA;
                    if (chkstatsm != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - chkstatsm.dStartTime;
                        bool isforcestopped = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == TeldeVio.MsgType.ecc)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == TeldeVio.EloadMode.Reducuced)
                                    isforcestopped = true;
                                else
                                    isforcestopped = false;
                                break;
                            }
                        }
                        // An ecc message in reduced load mode sets the detach current to -1, which
                        // RunFOD treats as 50 mA or less and so grades without a cool-down.
                        if (isforcestopped)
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
                status = false;
            }
            // Reached on both branches, so any service started above is stopped under the same
            // name.
            ModuleHelper.IsTestcasesavin = false;

            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return status;
        }

        /// <summary>
        /// Asks the operator to let the object cool, turning the thermomux on first if temperature
        /// data is off. It returns the operator's choice: OK reruns at a lower load, Cancel aborts.
        /// The "#0.###" format prints 820 as "820" and 0.5 as "0.5".
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;

            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
            "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
            MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return result;
        }

        /// <summary>
        /// Renames the capture of the latest run, TestId plus the current icount, to the plain
        /// TestId; a failure is only logged.
        /// </summary>
        public bool ValidateTest()
        {
            bool bstatus = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(),testObj.TestId);
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bstatus;
        }
        /// <summary>
        /// Builds the single-element status used during the first wait: it expects a ping message
        /// and supplies the operator text for when it has and has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> aElement = new List<StatusMessageElement>();
            StatusMessageElement QiMsgChkSum = new StatusMessageElement(TeldeVio.MsgType.ping, false, 1, TeldeVio.MsgDecodedEnum.TEST_SS_BOTH, null);
            QiMsgChkSum.strReceivedExpData = "Tester established Communication with BSUT.";
            QiMsgChkSum.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            aElement.Add(QiMsgChkSum);
            var sm = new StatusMessage(aElement, 1);
            return sm;
        }
    }
}
