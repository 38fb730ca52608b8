/*
 * Runs a foreign-object heating check for a base station and then checks the message sequence
 * captured during it. ExecuteTestcase runs only for the base profile. It calls RunFOD, which
 * repeats RunFODtestCase runs and lowers the maximum load each time the transmitter cuts power
 * early. It stops once a run gives a final temperature verdict or the run is aborted. The messages
 * captured during the run are stored in _qivalidation. ValidateTest later takes the first stored
 * entry and checks it through ValidateTest1. The run counter icount and the per-run temperature
 * dictionary are shared between the run, judging and validation steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using AppFrameWork;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;
using TelroTra;
using Newtonsoft.Json;
using System.Windows.Forms;
using TeldeVio;


namespace QiDataModel.Quavilor_PPDE_V1_1
{
    /// <summary>
    /// Results are reported through testCase.TestResultObject rather than through return values.
    /// ValidateTest only checks messages if ExecuteTestcase has already added an entry to
    /// _qivalidation.
    /// </summary>
    public class TD_6_1_PP_TX_PREF_FOD_PP_TC1a : QITestCases.iTestCase
    {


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

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;

        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, increased on every RunFODtestCase call, even one that returns early. It is
        /// never reset here, so it keeps counting across calls. It names each signal capture as
        /// TestId plus the counter and is also the key into itempvalues.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Passed unchanged as the message count to both waitforvalidMsgs_PPDE_FOD calls;
        /// ExecuteTestcase resets it to 0 before a run.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Maps a run number to the maximum temperature read in that run. RunFOD clears it at the
        /// top of every loop pass, so when a verdict is made it holds only the latest run.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        public TD_6_1_PP_TX_PREF_FOD_PP_TC1a()
        {

            // Takes the shared comm configuration from the static GetTesterCommCfgObject instead
            // of building one, and starts with an empty validation list.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }

        
        /// <summary>
        /// The return value stays false on every path; callers must read the outcome from
        /// TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;

            
            // Any other profile is not run at all and is marked PASS with a not-applicable
            // description.
            if (QIHelper._dutProfile == DutProfile.BaseProfile)
            {
                // The temperature stream must be enabled before the run starts. RunFODtestCase
                // checks this flag together with TemperatureDataEnabled and reports no thermomux
                // data if either is off.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                iFWmsgCount = 0;
                FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    // ******** Load the TPR#PP1A - Reference TX coil  ********* //

                    DialogResult dg = FWAppObj.FWHost.ShowMessage("Please place TPR#PP1A coil at RFO#1 max position and then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    if (dg == DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;

                        
                        QITestResult test_TD_6_1 = new QITestResult("TD_6_1 : Verify FO Temperature", 1);
                        // Starts with a 1000 mA maximum load and a 60 °C limit for the foreign
                        // object.
                        RunFOD(1000, test_TD_6_1,60);
                        testCase.TestResultObject.AddTest(test_TD_6_1);
                        // Keeps the updated message capture for ValidateTest, which checks only
                        // index 0 of this list.
                        _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));
                    }                 

                }
                // Turned off again whether or not the test was selected or the operator pressed
                // OK.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.ReturnToHomeScreen))//Important Do not remove this code
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.ExtendedFOD);

            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.");
            }
            return status;
        }


        /// <summary>
        /// Returns false on every path. Each loop pass is one heating run, and the pass ends in one
        /// of three ways: a verdict, a stop, or a retry with a lower load. An exception anywhere in
        /// the runs, including inside RunFODtestCase, ends the test as ABORT.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp)
        {
            bool status = false;
            try
            {                
                while (true)
                {
                    double TestDuration = 0;
                    double _DetachCurrect = 0;
                    itempvalues.Clear();
                    // A false result means the run was force-stopped, skipped, or had no
                    // temperature data; in each case the loop ends with NOT_TESTED.
                    if (this.RunFODtestCase(dmaxcurrent_mA, out TestDuration, out _DetachCurrect, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            break;
                        }

                        // The flag is cleared before reporting so that a later test does not see a
                        // stale over-temperature state.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            break;
                        }


                        // A duration greater than 0 but below 550 means power was removed early in
                        // the run. A duration of 0 (no QiStart message) or of 550 and above goes
                        // straight to the final temperature check below.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult dr = DialogResult.None;
                            // The operator cool-down prompt is shown only for a detach current of
                            // 100 or more. Smaller values, including the -1 set for an ExtendedFOD
                            // assertion, skip it and count as OK.
                            if (_DetachCurrect >= 100)
                                dr = CoolDownFOD(_DetachCurrect);
                            else
                                dr = DialogResult.OK;
                            if (dr == DialogResult.OK)
                            {
                                // At 100 mA or less the load cannot be lowered further, so this
                                // run's temperature is judged. At exactly 100 the cool-down prompt
                                // has already been shown before this check.
                                if (_DetachCurrect <= 100)
                                {
                                    // Max cannot fail on an empty dictionary here, because
                                    // RunFODtestCase adds the run's value whenever it returns
                                    // true.
                                    var d = itempvalues.Values.Max();
                                    // The result is PASS when the maximum is at or below the
                                    // limit. The run named in the text is the key whose value
                                    // equals that maximum.
                                    if ((d <= maxtemp))
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + d.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == d).Key + ", Spec Limit is [ <"+maxtemp.ToString()+" °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + d.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == d).Key + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    break;
                                }
                                else
                                {
                                    // Retries 100 mA below the current at which power was cut,
                                    // never going below 100. For example, a cut at 450 gives a
                                    // next maximum of 350, and a cut at 180 gives 80, which is
                                    // raised to 100. The loop then starts another run.
                                    dmaxcurrent_mA = (int)(_DetachCurrect - 100);
                                    if (dmaxcurrent_mA <= 100)
                                        dmaxcurrent_mA = 100;
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down prompt ends the test without a verdict.
                                qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                break;
                            }

                        }
                        else
                        {
                            var d = itempvalues.Values.Max();
                            // This branch compares against a fixed 60 while the text quotes
                            // maxtemp. ExecuteTestcase passes 60, so both branches use the same
                            // limit in that call.
                            if ((d <= 60))
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + d.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == d).Key + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + d.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == d).Key + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            break;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Tester, testCase.TestId + " -> RunFOD()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return status;
        }

        /// <summary>
        /// Returns true only when both temperature flags were on and the full run sequence took
        /// place. The out values let RunFOD decide whether to stop or retry. TestDuration is the
        /// time from Qi start to the load cut or to the last message, and detachCurrent is the load
        /// current at that point.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool status = false;
            TestDuration = 0;
            detachCurrent = 0;
            // The counter is increased before the early returns, so a skipped attempt still uses
            // up a run number.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Tester, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");


            // Data streams recorded for this run; they are passed to Start_Service together with
            // the run-specific capture name.
            List<MeasurementChannels> DataTypeFlags = new List<MeasurementChannels>()
                    {
                        //ControlError packet
                        MeasurementChannels.DpDtStream,
                        MeasurementChannels.PingFrequencyStream,
                        MeasurementChannels.PowerStream,
                        MeasurementChannels.LoadStream,
                        //Temperature
                        MeasurementChannels.TemperatureStream,
                        //Ambient Temperature
                        MeasurementChannels.TemperatureAmbientStream,
                    };

            // The data manager is reset before each capture, so the maximum temperature read later
            // belongs to this run only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), DataTypeFlags, true, 95);

            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                status = true;
                // The coil is removed before the tester is reconfigured. The load is then set to
                // range from 100 mA up to the requested maximum for this run.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR_PP1A, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(100, 1);

                // Maximum-temperature tracking stays on only until the waits below finish, and it
                // is switched off just before MaxTemperatureValue is read.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;

                ObjComm.startTestCaseQuavilorPpdeV110(1, CoilType.TPR_PP1A, SectionID_PPDE_1_0.PPDE_1_0_TX_PREF_FOD, true);

                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK);
                // The first wait shows the AddStatusMsgs_A progress text to the operator while
                // communication is being established.
                ObjComm.waitforvalidMsgs_PPDE_FOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp,true);

                // These checks together mean the transmitter is still delivering power with no
                // error and no over-temperature. In that case the wait is extended so the run
                // lasts the full ten-minute period.
                if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.ControlError) && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.QICommError) == null&& ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.LoadactivationStatus)==null && !ModuleHelper.fodReachedMaxTemp)
                {
                    // Takes the last BPP_CE phase of the capture. If there is none, Last throws
                    // and RunFOD records ABORT.
                    var o = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x=>x.PhaseType==Phase_Type.BPP_CE).Last().qIMsgs;
                    var time = o.Last().dStopTime - o.First().dStartTime;
                    int iY = 0;
                    // Waits for whatever is left of the ten-minute period plus 10 more. For
                    // example, if the delay value were 600 and the phase had lasted 420, iY is 180
                    // and the wait is 190. When the phase already lasted the full delay, iY stays
                    // 0 and the wait is 10.
                    if (time < ObjComm.QITimingParameters._10_MinutesDelay)
                        iY = ObjComm.QITimingParameters._10_MinutesDelay - (int)time;
                    ObjComm.waitforvalidMsgs_PPDE_FOD(10, (iY)+10, iFWmsgCount, null, maxTemp,false);
                }

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Keys are unique because icount increases on every call, so Add does not collide
                // within one run.
                itempvalues.Add(icount, temp);
                AssersionMsg assertnmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.LoadactivationStatus);
                var msg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.QiStart);
                // A load-activation assertion means the transmitter removed power. The detach
                // current is taken from the message with the index just before that assertion.
                if ((assertnmsg != null) && msg != null)
                {
                    TestDuration = assertnmsg.dStartTime - msg.dStopTime;
                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.iMsgInd == (assertnmsg.iMsgInd - 1)).EloadValue;
                }
                else
                {
                    // Without a load-activation assertion, the detach current defaults to this
                    // run's maximum. It is replaced if a debug assertion is found below.
                    detachCurrent = dmaxcurrent_mA;

                    if (msg != null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - msg.dStartTime;

                        bool FObelowmax = false;
                        // Scans backwards for the newest Debug_Assersion_Status and stops at the
                        // first one found. The loop stops before index 0, so the first message is
                        // never checked.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.Debug_Assersion_Status)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ExtendedFOD)
                                    FObelowmax = true;
                                else
                                    FObelowmax = false;
                                break;
                            }
                        }

                        // An ExtendedFOD assertion sets the detach current to -1. RunFOD then
                        // treats the run as final without a cool-down prompt.
                        if (FObelowmax)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
            }
            else
            {
                // Without temperature data the run reports false, and RunFOD stops with the
                // thermomux message.
                detachCurrent = dmaxcurrent_mA;
                status = false;
            }

            ModuleHelper.IsTestcasesavin = false;
            // The service is stopped under the same name it was started with, on both branches.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return status;
        }

        /// <summary>
        /// Returns the operator's choice: OK to continue with a lower-load run, or Cancel to abort.
        /// The thermomux is switched on first if temperature data is off, so temperature data is
        /// available while the operator waits for the object to cool.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult DialogResult = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            DialogResult =  ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case"+Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return DialogResult;
        }

        public bool ValidateTest()
        {
            bool retstatus = false;
            try
            {

                // Renames the capture of the last run, TestId plus icount, to the plain test id,
                // so only the final run keeps the test's own name.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);

                // Only the first stored capture is validated. With none stored, a result other
                // than PASS is changed to NOT_TESTED.
                if (_qivalidation.Count > 0)
                {
                    retstatus = ValidateTest1(testCase.TestResultObject, _qivalidation[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Tester, testCase.TestId + " -> ValidateTest()" + e);
            }
            return retstatus;
        }


        
        /// <summary>
        /// Each check runs only if the one before it found its message, so the first missing step
        /// is the last subtest added. Returns false on every path.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;

            try
            {
                QITestResult QIResult_5V = new QITestResult("TD_6_1 : Regulate to 5V", 1);
                QITestResult QIResultLoad1 = new QITestResult("TD_6_1 : Switch load current to 100mA", 2);
                QITestResult QIResultCE10 = new QITestResult("TD_6_1 : Verify 10 consequent control error packets", 3);
                QITestResult QIResultReqPPTX = new QITestResult("TD_6_1 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult QIResultCE40 = new QITestResult("TD_6_1 : Verify 40 consequent control error packets", 5);
                QITestResult QIResultPPSet = new QITestResult("TD_6_1 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult QIResult_10V = new QITestResult("TD_6_1 : Regulate to 10V", 7);

                // Everything below is searched within this BPP_CE phase. If the phase is not
                // found, only the 5V subtest is recorded, as NOT_TESTED.
                QIPhaseControl qIPhase_CE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.BPP_CE, 0, 40, MsgType.REQ);

                if (qIPhase_CE != null)
                {
                    ObjComm.objhelper.validateVR(QIResult_5V, qIPhase_CE.qIMsgs, 5, 5, true);
                    qITest.AddTest(QIResult_5V);
                    // If 5V regulation does not pass, no later subtest is added.
                    if (QIResult_5V.TestResult == TestResult.PASS)
                    {
                        // The 100 mA search starts at the first ELOAD_ASSERTION. If no exact 100
                        // mA NormalFOD assertion exists, it falls back to any value from 98 to
                        // 102.
                        int loadIndex = qIvalidationhelper.FWassersionMsgs.FindIndex(x => x.msgType == MsgType.ELOAD_ASSERTION);
                        AssersionMsg asr100mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 100, EloadMode.NormalFOD, loadIndex, 0);
                        if (asr100mA == null)
                            asr100mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 98, 102, EloadMode.NormalFOD, loadIndex);

                        if (asr100mA != null)
                        {
                            QIResultLoad1.UpdateTestResult(TestResult.PASS);
                            QIResultLoad1.UpdateTestDesc("Tester applied 100mA load current at " + ModuleHelper.FormatTime(asr100mA.dStartTime, Units.SECONDS));
                            ModuleHelper.Map_TestResult_Index_Timing(QIResultLoad1, asr100mA.GlobalPktIndex, asr100mA.dStartTime, asr100mA.dStopTime);
                            qITest.AddTest(QIResultLoad1);

                            QIMsg Prop28 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.REQ, MsgDecodedEnum.SET_100MA, 12);
                            if (Prop28 != null)
                            {
                                // Counts control errors starting from the 100 mA assertion up to
                                // the request, both ends included. Too few gives NOT_TESTED, but
                                // the request subtest below is still marked PASS.
                                var ceBeforeReq = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= asr100mA.dStartTime && x.dStartTime <= Prop28.dStartTime && x.msgType == MsgType.ControlError);
                                if (ceBeforeReq.Count >= 10)
                                {
                                    QIResultCE10.UpdateTestResult(TestResult.PASS);
                                    QIResultCE10.UpdateTestDesc("Tester sent 10 consequent control error packets");
                                    ModuleHelper.Map_TestResult_Index_Timing(QIResultCE10, ceBeforeReq.First().GlobalPktIndex, ceBeforeReq.First().dStartTime, ceBeforeReq.Last().dStopTime);
                                    qITest.AddTest(QIResultCE10);
                                }
                                else
                                {
                                    QIResultCE10.UpdateTestResult(TestResult.NOT_TESTED);
                                    QIResultCE10.UpdateTestDesc("Tester failed to send 10 consequent control error packets");
                                    qITest.AddTest(QIResultCE10);
                                }

                                QIResultReqPPTX.UpdateTestResult(TestResult.PASS);
                                QIResultReqPPTX.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28.dStartTime, Units.SECONDS));
                                ModuleHelper.Map_TestResult_Index_Timing(QIResultReqPPTX, Prop28.GlobalPktIndex, Prop28.dStartTime, Prop28.dStopTime);
                                qITest.AddTest(QIResultReqPPTX);

                                // The request and PP_SET searches both pass SET_100MA and differ
                                // only in the last argument, 12 or 6.
                                QIMsg Prop28062C = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.REQ, MsgDecodedEnum.SET_100MA, 6);
                                if (Prop28062C != null)
                                {
                                    // Counts control errors from the request up to PP_SET; at
                                    // least 40 are needed for PASS.
                                    var ceBeforeSet = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= Prop28.dStartTime && x.dStartTime <= Prop28062C.dStartTime && x.msgType == MsgType.ControlError);
                                    if (ceBeforeSet.Count >= 40)
                                    {
                                        QIResultCE40.UpdateTestResult(TestResult.PASS);
                                        QIResultCE40.UpdateTestDesc("Tester sent 40 consecutive control error packets");
                                        ModuleHelper.Map_TestResult_Index_Timing(QIResultCE40, ceBeforeSet.First().GlobalPktIndex, ceBeforeSet.First().dStartTime, ceBeforeSet.Last().dStopTime);
                                        qITest.AddTest(QIResultCE40);
                                    }
                                    else
                                    {
                                        QIResultCE40.UpdateTestResult(TestResult.NOT_TESTED);
                                        QIResultCE40.UpdateTestDesc("Tester failed to send 40 consecutive control error packets");
                                        qITest.AddTest(QIResultCE40);
                                    }

                                    QIResultPPSet.UpdateTestResult(TestResult.PASS);
                                    QIResultPPSet.UpdateTestDesc("Tester sent PP_SET at " + ModuleHelper.FormatTime(Prop28062C.dStartTime, Units.SECONDS));
                                    ModuleHelper.Map_TestResult_Index_Timing(QIResultPPSet, Prop28062C.GlobalPktIndex, Prop28062C.dStartTime, Prop28062C.dStopTime);
                                    qITest.AddTest(QIResultPPSet);

                                    // 10V regulation is checked over the messages from PP_SET up
                                    // to the last message in the phase.
                                    ObjComm.objhelper.validateVR(QIResult_10V, qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= Prop28062C.dStartTime && x.dStartTime <= qIPhase_CE.qIMsgs.Last().dStartTime), 10, 5, true);
                                    qITest.AddTest(QIResult_10V);
                                }
                                else
                                {
                                    QIResultPPSet.UpdateTestResult(TestResult.NOT_TESTED);
                                    QIResultPPSet.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.");
                                    qITest.AddTest(QIResultPPSet);
                                }
                            }
                            else
                            {
                                QIResultReqPPTX.UpdateTestResult(TestResult.NOT_TESTED);
                                QIResultReqPPTX.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.");
                                qITest.AddTest(QIResultReqPPTX);
                            }
                        }
                        else
                        {
                            QIResultLoad1.UpdateTestResult(TestResult.NOT_TESTED);
                            QIResultLoad1.UpdateTestDesc("Tester failed to apply 100mA load current, Verify the setup and rerun.");
                            qITest.AddTest(QIResultLoad1);
                        }
                    }
                }
                else
                {
                    QIResult_5V.UpdateTestDesc("Tester failed to send Request_PP_TX, Verify the setup and rerun.");
                    QIResult_5V.UpdateTestResult(TestResult.NOT_TESTED);
                    qITest.AddTest(QIResult_5V);
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Tester, testCase.TestId + " --> ValidateTest()" + e);
            }
            return result;
        }

        /// <summary>
        /// Builds the single expected status entry, a ControlError decoded as PWR_2_RND_6_01. Its
        /// two texts tell the operator whether communication has been established yet. It is used
        /// only in the first wait of each run; the follow-up wait passes null.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> _statusMessageElements = new List<StatusMessageElement>();
            _statusMessageElements.Add(new StatusMessageElement(MsgType.ControlError, false, 1, msgDecodedEnum: MsgDecodedEnum.PWR_2_RND_6_01, null) { strReceivedExpData = "Tester established Communication with BSUT.", strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!" });
            return new StatusMessage(_statusMessageElements, 1);
        }
    }
}
