/*
 * Runs a temperature test in which a FOD sits on the base station beside the RFO test coil while
 * the tester draws load current, then grades the hottest thermomux reading against a limit.
 * ExecuteTestcase prompts the operator for setup and hands off to RunFOD, which loops over
 * RunFODtestCase runs. Each run starts a capture service, drives the tester, waits for messages
 * and stores its peak temperature in itempvalues under the run counter icount. When the power
 * signal drops early at a current above 50, RunFOD has the operator let the FOD cool, lowers the
 * maximum load and runs again. ValidateTest afterwards renames the last run's capture, so it
 * relies on icount still holding the last run number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_2_Test_25a2 : iTestCase
    {
        /// <summary>
        /// Message type id compared against each message's msgType cast to int; a matching entry's
        /// EloadValue is taken as the load current at the moment power was removed.
        /// </summary>
        private const int ELoadMsgTypeId = 4076;

        private QI_TesterCommCfg m_ObjComm = null;

        #region Member Variables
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private List<QIvalidationhelper> _qivalidation=null;

        /// <summary>
        /// Run counter, raised on every RunFODtestCase call and not reset by ExecuteTestcase; it
        /// names each run's capture and keys itempvalues.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to 0 before each test and passed as the starting count to every
        /// waitforvalidMsgsFOD call.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature per run, keyed by icount, so the grading in RunFOD can report which run
        /// was hottest.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();

        #endregion Member Variables

        #region Constructor
        /// <summary>
        /// Fetches the shared comm config via GetTesterCommCfgObject(false) and starts an empty
        /// helper list that ExecuteTestcase appends to.
        /// </summary>
        public TD_10_2_2_Test_25a2()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion Constructor

        #region public methods
        public bool ExecuteTestcase()
        {
            bool flag = false;
            iFWmsgCount = 0;
           DialogResult uiDiagRes= AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
               ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // Setup prompts and the run happen only when this test case is selected.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                uiDiagRes = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and RFO#1 and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (uiDiagRes == DialogResult.OK)
                {
                    // Cleared first because RunFODtestCase returns false at once while the skip
                    // flag is set, which RunFOD would record as NotTestedboundary.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a limit of 60 °C; RunFOD may lower
                    // the load on later runs.
                    RunFOD(1000, testCase.TestResultObject,60);
                    // Messages are collected after RunFOD returns, whatever result it recorded.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RFO_Specified_Test_Coil));
                }
            }
            return flag;
        }//Execute

        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool flag = false;
            try
            {
                // Each pass is one run; the loop ends only through a return or the break when a
                // run cannot get temperature data.
                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {
                        // Checked in order: force stop, over-temperature, then ping retries; each
                        // records its own result and ends the test before any grading.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        else
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // Module-wide flag, cleared here so it does not carry into the next
                            // test.
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return false;
                        }
                        else if(ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.NotTestedFRD);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        // A duration inside (0, 550) means the FOD trigger came soon after
                        // initialization; 0 means no duration was measured and goes to the grading
                        // branch below.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult dlgres;
                            // Above 50 the FOD must cool before a rerun; at or below 50 (including
                            // -1 from an ECM run) no prompt is shown.
                            if (detachCurrent > 50)
                            {
                                dlgres = CoolDownFOD(detachCurrent);
                            }else dlgres = DialogResult.OK;

                            if (dlgres == DialogResult.OK)
                            {
                                // With nothing left to lower, the peak over all runs so far is
                                // graded against maxtemp.
                                if (detachCurrent <= 50)
                                {
                                    // The reported run number is the first key whose value equals
                                    // the peak, so ties report the earlier run.
                                    var dmaxtemp = itempvalues.Values.Max();
                                    if (itempvalues.Values.Max() <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + itempvalues.Values.Max().ToString("##.###") + " °C in run" 
                                            +itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString()+", Spec Limit is [ <" + (maxtemp).ToString() + " °C]");
                                    }
                                    else
                                    { 
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + itempvalues.Values.Max().ToString("##.###") + " °C in run" +
                                            itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + (maxtemp).ToString() + " °C]");
                                    }
                                    return flag;
                                }
                                else
                                {
                                    // Next run uses 50 less than the detach current: 730 gives
                                    // 680, while 80 gives 30, which is raised to the floor of 50.
                                    dmaxcurrent_mA = (int)detachCurrent - 50;
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Cancel in CoolDownFOD ends the test here.
                                qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return flag;
                            }
                        }
                        else
                        {
                            // Duration outside the window: the peak over all runs is compared with
                            // 60, while the description quotes maxtemp.
                            var dmaxtemp = itempvalues.Values.Max();
                            if (itempvalues.Values.Max() <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + itempvalues.Values.Max().ToString("##.###") + " °C in run" +
                                            itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + itempvalues.Values.Max().ToString("##.###") + " °C in run" +
                                            itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return flag;
                        }
                    }
                    else
                    {
                        // RunFODtestCase returns false when it was stopped or skipped before
                        // starting, or when the temperature stream was not enabled.
                        qITestResult.UpdateTestResult(TestResult.NotTestedboundary);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }//while
            }
            catch (Exception ex)
            {
                // Any exception from a run or from grading is logged and the test is marked
                // NOT_TESTED.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Normal, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return flag;
        }//RunFOD

        #region user defined functions 
        /// <summary>
        /// Performs one run and reports through out parameters how long after initialization the
        /// FOD trigger arrived and the load current at that point; returns true only when
        /// temperature data was available.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool flag = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the stop and skip checks, so even a skipped call takes a new run
            // number.
            icount = icount + 1;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            else if (ModuleHelper.IsSkip_testCase)
                return false;
            else
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Normal, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
                List<MeasurementChannels> lTempChannels = new List<MeasurementChannels> { MeasurementChannels.AMBIENT_TEMP,MeasurementChannels.Casing_Temp, MeasurementChannels.Cooling_Temp,
                    MeasurementChannels.Surface_Temp, MeasurementChannels.tCoil_Temp,MeasurementChannels.Rectifier_Temp};

                // Reset so that MaxTemperatureValue read after the run reflects this run only.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.ResetDataManager();

                // The capture is named TestId plus run number; Stop_Service and ValidateTest use
                // the same name.
                ObjComm.Start_Service(testCase.TestId + icount.ToString(), lTempChannels, true,495);

                if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    flag = true;

                    ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    System.Threading.Thread.Sleep(30);
                    ObjComm.objTester.CoilSelection(CoilType.RFO_Specified_Test_Coil, true);
                    System.Threading.Thread.Sleep(20);

                    // Maximum load is the current under test; the minimum load is fixed at 50.
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                    ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                    // Peak tracking is enabled only between here and the read after the waits.
                    AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    QIHelper.IsFODTestEnabled = true;
                    TelroTra.Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase_V_1_3(2, CoilType.RFO_Specified_Test_Coil, SectionID.Consumer_testSection, false, false, null, false, -1, false, 0, false, false, -1);
                    ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                    // The first wait uses AddStatusMsgs_A, which expects a StartTest message.
                    ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                    // A second wait happens only if the last message is still StartTest, neither
                    // ping success nor the FOD trigger pass was seen, and the temperature limit
                    // was not hit.
                    if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.StartTest && ObjComm.m_StrmSrv.FWAserMsgList.Find(x=>x.testStatus== TestStatus.PingPhase_Success)==null
                        && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PingPhaseTESTFOD_Trigger_pass) == null
                        && !ModuleHelper.fodReachedMaxTemp)
                    {
                        var pingPhase = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.PhaseType_PingPhase).LastOrDefault();
                        var msgs = pingPhase != null ? pingPhase.qIMsgs : null;
                        double timediff = 0;
                        if (msgs != null && msgs.Any())
                            timediff = msgs.Last().dStopTime - msgs.First().dStartTime;
                        var waittime = 0;
                        // Remaining time is the full delay minus the ping phase span: with a delay
                        // of 600 and a span of 120 the second wait lasts 490 + 10.
                        if (timediff < ObjComm.QITimingParameters._10_MinutesDelay)
                            waittime = ObjComm.QITimingParameters._10_MinutesDelay - (int)timediff;
                        ObjComm.waitforvalidMsgsFOD(10, waittime + 10, iFWmsgCount, null, maxTemp);
                    }
                    AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    var iTemperature = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    // Add keys on icount, so every run must arrive here with a new run number.
                    itempvalues.Add(icount, iTemperature);
                    var msg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PingPhaseTESTFOD_Trigger_pass);
                    var msg1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Initialization_pass);
                    // With both markers, the duration runs from the end of initialization to the
                    // start of the trigger.
                    if (msg != null && msg1 != null)
                    {
                        TestDuration = msg.dStartTime - msg1.dStopTime;
                        // Scans backward from just before the trigger for the nearest e-load
                        // message; the loop stops above index 0, and detachCurrent stays 0 if none
                        // is found.
                        for (int i = msg.iMsgInd - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == ELoadMsgTypeId)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a trigger, the detach current defaults to the maximum load of
                        // this run.
                        detachCurrent = dmaxcurrent_mA;
                        if (msg1 != null)
                        {
                            // Duration then runs from the start of initialization to the end of
                            // the last captured message.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - msg1.dStartTime;
                            bool tempreached = false;
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                            {
                                if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == ELoadMsgTypeId)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                    // The last e-load message's mode decides whether the run ended
                                    // in ECM mode.
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ECM)
                                        tempreached = true;
                                    else tempreached = false;
                                    break;
                                }
                            }
                            if (tempreached)
                            {
                                // A detach current of -1 sends RunFOD straight to grading, with no
                                // cool-down prompt and no further run.
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }
                }
                else
                {
                    // No temperature stream: flag stays false, so RunFOD records
                    // NotTestedboundary.
                    detachCurrent = dmaxcurrent_mA;
                    flag = false;
                }

                ModuleHelper.IsTestcasesavin = false;
                // The service is stopped under the same name it was started with, on both the
                // enabled and disabled paths.
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                return flag;
            }
        }//FOD_testCase
        /// <summary>
        /// Makes sure thermomux data is on, then blocks until the operator confirms the FOD is back
        /// at ambient (OK) or skips the test (Cancel); RunFOD reruns on OK and aborts on Cancel.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dlg = DialogResult.Cancel;

            if(!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);


            // The cut-off current is shown with up to three decimals, e.g. 730.5 shows as "730.5".
            dlg = ObjComm.ShowMessageFODTestCases(
            "Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA "
                        + "\n" + "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                                                  ModuleHelper.AppName, 
                                                  MessageBoxButtons.OKCancel, 
                                                  MessageBoxIcon.Asterisk);



            return dlg;
        }
        #endregion
        /// <summary>
        /// Gives the last run's capture the plain test id; failures are only logged.
        /// </summary>
        public bool ValidateTest()
        {
            bool flag = false;
            try
            {
                // The old name is rebuilt from the current icount, so this must be called before
                // any further run changes the counter.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.Normal, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return flag;
        }

        /// <summary>
        /// Builds the single-element status expectation for the first wait: a StartTest message,
        /// with operator texts for when it is received and when it is not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> Smelements = new List<StatusMessageElement>();

            StatusMessageElement Smem = new StatusMessageElement(MsgType.StartTest, false, 1, MsgDecodedEnum.Data, null);

            Smem.strReceivedExpData = "Tester established Communication with BSUT.";
            Smem.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Smelements.Add(Smem);

            return new StatusMessage(Smelements, 1);
        }
        #endregion public methods

    }//class
}//namespace
