/*
 * Runs a foreign-object heating test on a base station with coil PTU_COIL_10 and grades the
 * hottest temperature from all runs against a limit. A run is repeated with a lower maximum load
 * current when the transmitter removes power early. ExecuteTestcase prompts the operator and hands
 * over to RunFOD, which drives the retry loop and writes the verdict straight into the test
 * result. Each pass calls RunFODtestCase, which opens a capture named by the test id plus the run
 * counter icount, runs the tester and waits out the FOD window. It then stores that run's peak
 * temperature in itempvalues and reports the duration and cut-off current. CoolDownFOD pauses
 * between runs, and ValidateTest only renames the last capture.
 */
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppFrameWork;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25b : QiDataModel.QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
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
        /// Counts calls to RunFODtestCase on this instance, including calls that return early; it
        /// is never reset, so it gives each entry in itempvalues a unique key and each capture a
        /// distinct name suffix.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to zero by the constructor and by ExecuteTestcase, and passed as the message count
        /// to every waitforvalidMsgsFOD call.
        /// </summary>
        int iFWmsgCount = 0;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_10_2_2_Test_25b()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Peak temperature per run, keyed by icount. It is never cleared, so a second
        /// ExecuteTestcase on the same instance also grades against peaks from earlier runs; Add
        /// would throw on a repeated key, which the increment of icount before each run prevents.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();

        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            iFWmsgCount = 0;
            // This probe prompt appears even when the test case is not selected; the run itself
            // only proceeds when the case is selected and the placement prompt returns OK.
            AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,MessageBoxDefaultButton.Button1,MessageBoxOptions.DefaultDesktopOnly);
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place RFO#1 off center in between TPR#5 and Base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly) == DialogResult.OK)
                {
                    
                    // Clearing the skip flag matters because RunFODtestCase returns false at once
                    // while it is set, which RunFOD would report as a thermomux WARNING.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA load ceiling and a 60 °C limit; RunFOD records PASS,
                    // FAIL, NA or WARNING itself, so its return value is not used here.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    // The captured messages are stored after RunFOD returns, whatever its outcome.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.PTU_COIL_10));
                }
            }
            return retStatus;
        }
        /// <summary>
        /// Each loop pass performs one heating run with dmaxcurrent_mA as the load ceiling. The
        /// loop repeats only when a run ends early (duration above 0 and below 550) with a cut-off
        /// above 50 mA and the operator confirms cool-down; every other outcome sets the result and
        /// returns.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp)
        {
            bool retStatus = false;
            try
            {
                while (true)
                {
                    double testDuration = 0;
                    double cutoffcurrent = 0;
                    // A false return means the temperature stream was unavailable, or the run was
                    // force-stopped or skipped before starting; all of these land in the WARNING
                    // branch below.
                    if (RunFODtestCase(dmaxcurrent_mA, out testDuration, out cutoffcurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.NA);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else
                        {
                            // The flag is cleared so it does not carry into later runs; the
                            // failure text shows the live maximum temperature from the data
                            // manager.
                            if (ModuleHelper.fodReachedMaxTemp)
                            {
                                ModuleHelper.fodReachedMaxTemp = false;
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                                return false;
                            }
                            else
                            {
                                // Exceeding the digital ping retries counts as PASS; the flag is
                                // reset for later runs.
                                if (ModuleHelper.DigitalPingMaxRetry)
                                {
                                    ModuleHelper.DigitalPingMaxRetry = false;
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                                    return false;
                                }
                                else
                                {
                                    // A short run means power was removed before the window ended.
                                    // A duration of 0 means no FODTestStarted assertion was found,
                                    // and such runs are graded directly, like full-length ones.
                                    if (testDuration > 0 && testDuration < 550)
                                    {
                                        DialogResult isok = DialogResult.None;

                                        // Cool-down is only requested for a cut-off above 50 mA; a
                                        // cut-load result of -1, or any value at or below 50, goes
                                        // straight to grading.
                                        if (cutoffcurrent > 50)
                                        {

                                            isok = CoolDownFOD(cutoffcurrent);

                                        }
                                        else isok = DialogResult.OK;

                                        if (isok == DialogResult.OK)
                                        {
                                            // At or below 50 mA there is no lower ceiling to try,
                                            // so the hottest run so far is graded.
                                            if (cutoffcurrent <= 50)
                                            {
                                                // Maximum over all runs; the dictionary holds at
                                                // least this run's entry, because RunFODtestCase
                                                // adds one before returning true.
                                                double tempmax=itempvalues.Values.Max();
                                                
                                                if (tempmax <=maxtemp)
                                                {
                                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                                    // The run number reported is the key of the first
                                                    // entry whose value equals the maximum.
                                                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempmax.ToString("##.###") + " °C in run"+itempvalues.FirstOrDefault(x=>x.Value==tempmax).Key+", Spec Limit is [ <"+maxtemp.ToString()+ " °C]");
                                                   
                                                }
                                                else
                                                {
                                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                                    qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempmax.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == tempmax).Key + ", Spec Limit is [ <"+maxtemp.ToString()+ " °C]");
                                                    
                                                }
                                                return retStatus;
                                            }
                                            else
                                            {
                                                // The next ceiling is 50 mA below the cut-off: 400
                                                // mA gives 350 mA, while 90 mA gives 40 mA, which is
                                                // raised to the 50 mA floor that also matches the
                                                // minimum load set in RunFODtestCase.
                                                dmaxcurrent_mA = (int)(cutoffcurrent - 50);
                                                if (dmaxcurrent_mA <= 50) dmaxcurrent_mA = 50;
                                            }
                                        }
                                        else
                                        {
                                            // Cancel in the cool-down dialog ends the test as NA.
                                            qITestResult.UpdateTestResult(TestResult.NA);
                                            qITestResult.UpdateTestDesc("Test aborted !");
                                            return retStatus;
                                        }
                                    }
                                    else
                                    {
                                        // A run that lasted the full window, or has no measured
                                        // duration, ends the retries and is graded by the same
                                        // rule as above.
                                        double tempmax = itempvalues.Values.Max();
                                        if (tempmax <=maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempmax.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == tempmax).Key + ", Spec Limit is [ <"+maxtemp.ToString()+ " °C]");
                                           
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + tempmax.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == tempmax).Key + ", Spec Limit is [ <"+maxtemp.ToString()+ " °C]");
                                            
                                        }
                                        return retStatus;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.WARNING);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        return retStatus;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example Last on an empty FOD phase list inside
                // RunFODtestCase, is logged and the result set to NA.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.NA);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return retStatus;
        }
        /// <summary>
        /// Returns true only when temperature streaming and temperature data are both enabled after
        /// the service starts. TestDuration is measured between assertion messages, and
        /// detachCurrent is the e-load value of a ControlError, the ceiling when no max-temperature
        /// assertion exists, or -1 after a load cut. Both stay 0 unless set below.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA,out double TestDuration,out double detachCurrent,int maxTemp)
        {
            bool FODStatus = false;
            TestDuration = 0; detachCurrent = 0;
            // Incremented before the early returns, so stopped or skipped calls still use up a run
            // number.
            icount += 1;
            // These early returns skip Stop_Service and leave both outputs at 0.
            if (ModuleHelper.ForceStoptestCase) return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            List<MeasurementChannels> lstmessages = new List<MeasurementChannels>() { MeasurementChannels.CH1, MeasurementChannels.CH2, MeasurementChannels.CH3, MeasurementChannels.CH4, MeasurementChannels.Ch11, MeasurementChannels.Ch12 };
            // Resetting first makes MaxTemperatureValue below reflect only this run.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture name is the test id plus the run counter; ValidateTest later renames the
            // last one to the bare test id.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), lstmessages, true,495);       
                if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    FODStatus = true;
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                        ObjComm.objTester.ClearPrevTestCase();
                        Thread.Sleep(30);
                        ObjComm.objTester.CoilSelection(CoilType.PTU_COIL_10, true);
                    Thread.Sleep(20);
                    
                    // The ceiling comes from RunFOD's retry loop; the floor stays at 50 mA for
                    // every run.
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                    ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                    
                    // Peak tracking is on only until after the waits below, so the stored peak
                    // covers the FOD window of this run.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                    TeldeVio.QIHelper.IsFODTestEnabled = true;
                    // The FOD flag and duration are set before StartTestCase_V_1_3 so the run uses
                    // them.
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase_V_1_3(2, CoilType.PTU_COIL_10, SectionID.FUNCTIONAL_AND_FOD_SECTION, false, false, null, false, -1, false, 0, false, false, -1);
                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                    ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);
                    // If the last message is still a digital ping response and no max-temperature
                    // assertion arrived, the FOD phase ended early; this waits the remainder of
                    // the ten-minute window so the object gets its full heating time. An empty
                    // QiMsgList skips the extra wait.
                    if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.DIGITAL_PING_RESPONSE && 
                        ObjComm.m_StrmSrv.FWAserMsgList.Find(x=>x.testStatus==TestStatus.ReportedMaxTempandPTRemovesPowerSignal)==null && 
                        ObjComm.m_StrmSrv.FWAserMsgList.Find(x=>x.testStatus==TestStatus.ReachedMaxTempActualTempDetectedOrNoAdditionalHeating)==null 
                        && ModuleHelper.fodReachedMaxTemp==false)
                    {
                        // Phases are rebuilt from the captured messages, and the last FOD
                        // detection phase gives how long FOD has actually run; if there is none,
                        // Last throws and RunFOD's catch reports NA.
                        var pList = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.FOD_Detection_Phase);
                        QIPhaseControl qIPhase = pList.Last();
                        // Example: a phase spanning the ten-minute delay minus 1000 yields 1000
                        // extra, so the second wait below gets 1010.
                        double qiDuration = qIPhase.qIMsgs.Last().dStopTime - qIPhase.qIMsgs.First().dStartTime;
                        int extramiliseconds = 0;
                        if (qiDuration < ObjComm.QITimingParameters._10_MinutesDelay)
                        {
                            extramiliseconds=ObjComm.QITimingParameters._10_MinutesDelay- (int)qiDuration;
                        }
                        // The second wait has no status message, and its timeout is only the
                        // remainder plus 10.
                        ObjComm.waitforvalidMsgsFOD(10, extramiliseconds + 10, iFWmsgCount, null, maxTemp, false);
                    }

                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    // Read after tracking is switched off, so this is this run's peak only.
                    double dmaxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    
                    itempvalues.Add(icount, dmaxtemp);
                    TeldeVio.AssersionMsg aers1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FODTestStarted);
                    TeldeVio.AssersionMsg aers = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ReachedMaxTempActualTempDetectedOrNoAdditionalHeating);
                    // With both assertions, the duration runs from the end of FODTestStarted to
                    // the start of the max-temperature assertion.
                    if (aers != null && aers1 != null)
                    {
                        TestDuration = aers.dStartTime - aers1.dStopTime;
                        // iMsgInd is used as a position in FWAserMsgList. The backward scan takes
                        // the nearest ControlError before it and stops above index 0, so index 0
                        // is never checked; if none is found detachCurrent stays 0 and RunFOD
                        // grades.
                        for (int i = aers.iMsgInd - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType ==MsgType.ControlError)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without the max-temperature assertion the ceiling is the default
                        // cut-off, overwritten below by the last ControlError if there is one.
                        detachCurrent = dmaxcurrent_mA;
                        if (aers1 != null)
                        {
                            // Here the duration runs from the start of FODTestStarted to the stop
                            // of the last captured QI message.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - aers1.dStartTime;
                            bool iseloadcutoff = false;
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ControlError)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.CutLoad)
                                        iseloadcutoff = true;
                                    else
                                        iseloadcutoff = false;
                                    break;
                                }
                            }
                            // A ControlError in cut-load mode gives -1, which RunFOD treats as at
                            // or below 50 mA, so no further run follows.
                            if (iseloadcutoff)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = - 1;
                            }
                        }
                    }
            }
            else
            {
                
                // Streaming is unavailable: the false return makes RunFOD report a WARNING.
                detachCurrent = dmaxcurrent_mA;
                FODStatus = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            // Reached after both streaming outcomes, so this run's service is stopped before
            // returning.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null,false);
            return FODStatus;
        }
        /// <summary>
        /// Switches the thermomux on when temperature data is off, then blocks on an OK/Cancel
        /// prompt showing the cut-off current. RunFOD retries on OK and reports NA on any other
        /// result.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {

            DialogResult dr = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " + "\n" +
                                        "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return dr;
        }
        /// <summary>
        /// The verdict was already written by RunFOD. This only renames the last run's capture
        /// (test id plus the current icount) to the bare test id, logs any failure and returns
        /// false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bFodStatus = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex); }
            return bFodStatus;
        }
        /// <summary>
        /// Builds the status message passed to the first FOD wait: a single DIGITAL_PING_RESPONSE
        /// element, with texts for whether communication with the BSUT has been established.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> elementList = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.DIGITAL_PING_RESPONSE, false, 1, MsgDecodedEnum.MsgType, null);
            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            elementList.Add(element);
            StatusMessage sMessage = new StatusMessage(elementList, 1);
            return sMessage;

        }

    }
}
