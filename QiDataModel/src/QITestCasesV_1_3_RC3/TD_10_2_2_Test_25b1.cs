/*
 * Runs a foreign-object heating check on an RF coil and grades it by the peak temperature the FOD
 * reaches. ExecuteTestcase prompts for the probe and spacer setup, then hands off to RunFOD.
 * RunFOD calls RunFODtestCase once per run: each run streams measurements, configures the tester's
 * load, waits for messages, and records that run's peak FOD temperature. If the transmitter
 * removes power early above 50 mA, CoolDownFOD waits for the operator and the next run uses a
 * lower maximum load. The instance fields icount and itempvalues carry run numbers and
 * temperatures across runs, and ModuleHelper's static flags carry force-stop, overheating and
 * ping-retry outcomes.
 */
#region Includes
using AppFrameWork;
using System;
using System.Collections.Generic;
using TeldeVio;
using TelroTra;
using System.Windows.Forms;
using System.Linq;
#endregion

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase runs, because ExecuteTestcase and
    /// RunFODtestCase read testCase.TestResultObject and testCase.TestId without null checks.
    /// </summary>
    public class TD_10_2_2_Test_25b1 : QITestCases.iTestCase
    {
        #region Members
        /// <summary>
        /// Filled in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; ObjComm reads
        /// and replaces this same field.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented at the start of every RunFODtestCase call, including calls that return
        /// early, and never reset, so a second ExecuteTestcase on the same instance keeps counting
        /// from where the first stopped. It suffixes the stream service and capture names and keys
        /// itempvalues.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to 0 by the constructor and by ExecuteTestcase, and passed unchanged to each
        /// waitforvalidMsgsFOD call.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Maps run number to that run's peak FOD temperature in °C. It is never cleared, so the
        /// verdict in RunFOD uses the hottest run of any earlier call on this instance as well.
        /// Keys stay unique because icount grows before each Add.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion
        # region Constructor
        public TD_10_2_2_Test_25b1()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// The returned value stays at its initial false; the verdict goes into
        /// testCase.TestResultObject through RunFOD.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            iFWmsgCount = 0;

            // The probe prompt appears even when the test is not selected, and its result is
            // overwritten by the spacer prompt below.
            System.Windows.Forms.DialogResult _result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                 System.Windows.Forms.MessageBoxButtons.OK,
                 System.Windows.Forms.MessageBoxIcon.Asterisk);
            if(testCase.TestResultObject.m_IsSelected)
            {
                _result = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and RFO#1 off center and click Ok.", ModuleHelper.AppName,
           System.Windows.Forms.MessageBoxButtons.OK,
           System.Windows.Forms.MessageBoxIcon.Asterisk);
                if (_result==DialogResult.OK)
                {
                    // Cleared here because RunFODtestCase returns false at once while this flag is
                    // set.
                    ModuleHelper.IsSkip_testCase = false;
                    // The first run uses a 1000 mA maximum load and a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject,60);
                    // Stores the messages gathered during the runs for later validation against
                    // the RF coil.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RFCoil));
                }
            }
            return status;
        }
        /// <summary>
        /// Each loop pass is one run, and the loop ends only through a return or the break. Runs
        /// repeat only while power is cut early above 50 mA and the operator confirms cooldown.
        /// Example: the first run at 1000 mA ends at 300 with a detach current of 700 mA, the
        /// operator clicks OK, and the second run uses 650 mA; if that run lasts 550 or more, the
        /// peak temperature decides the verdict. The returned value stays false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bStatus = false;
            try
            {
                while(true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {
                        // The force stop is checked before the overheating and ping-retry flags,
                        // so it takes precedence over them.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return bStatus;
                        }

                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            // The flag is reset before returning so it does not carry over into a
                            // later run or test case.
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)",FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                            return bStatus;
                        }
                        if(ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.NA);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return bStatus;
                        }

                        // A positive duration under 550 means the transmitter ended power transfer
                        // early. A duration of 0, meaning no phase-start message, goes to the
                        // final grading branch instead.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult userresponse = DialogResult.None;
                            // A detach current of 50 mA or less, including the -1 set when the
                            // last load contract used 1 W mode, skips the cooldown prompt.
                            if (detachCurrent > 50)
                                userresponse = CoolDownFOD(detachCurrent);
                            else
                                userresponse = DialogResult.OK;

                            if (userresponse == DialogResult.OK)
                            {
                                // At or below 50 mA no lower load is left to try, so the result is
                                // graded now.
                                if (detachCurrent <= 50)
                                {
                                    // The dictionary is non-empty here, because RunFODtestCase
                                    // returns true only after adding this run's reading.
                                    // FirstOrDefault reports the first run number whose peak
                                    // equals the maximum.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            // The "##.###" format rounds to three decimals, so
                                            // 45.6789 prints as 45.679, and a value below 1 loses
                                            // its leading zero.
                                            qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return bStatus;
                                }
                                else
                                {
                                    // Steps down by 50 mA from the detach current, with a floor of
                                    // 50: a detach current of 700 gives 650, and 80 gives 30,
                                    // which is raised to 50.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return bStatus;
                            }
                        }
                        else
                        {
                            // This branch compares against the literal 60 while the message shows
                            // maxtemp; the call from ExecuteTestcase passes 60 for both.
                            double dmaxtemp = itempvalues.Values.Max();
                            if(dmaxtemp <= 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return bStatus;
                        }
                    }
                    else
                    {
                        // RunFODtestCase returns false when the thermomux temperature stream or
                        // data is not enabled, or when a force-stop or skip flag was already set.
                        qITestResult.UpdateTestResult(TestResult.TestInvalid);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FileLog, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return bStatus;
        }
        /// <summary>
        /// Carries out a single run. It starts a named stream service, prompts the operator to
        /// remove the coil, and configures the tester's coil and loads. It then starts the test,
        /// prompts the operator to place the coil with the FOD, and waits for messages. From the
        /// assertion messages it derives the run duration and the load current at which power was
        /// removed. The finally block always stops the service, even when an exception is passed up
        /// to RunFOD.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool _status = false;
            TestDuration = 0;
            detachCurrent = 0;
            // The counter grows before the flag checks, so skipped runs still use up a run number.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FileLog, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            List<MeasurementChannels> amblist = new List<MeasurementChannels>()
                {
                  MeasurementChannels.LV_WPCvin,
                  MeasurementChannels.LV_WPCdc_VRECTaverage,
                  MeasurementChannels.LV_WPCdc_VRECTmax,
                  MeasurementChannels.LV_WPCdc_VRECTmin,
                  MeasurementChannels.FOD,
                  MeasurementChannels.TEMP_MaximumFOD
                };
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The service name must match the one passed to Stop_Service in the finally block and
            // the one ValidateTest renames.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), amblist, true, 495);
            try
            {
            // Both temperature flags must be set, or no temperature can be read; in that case the
            // detach current falls back to the maximum load and the method returns false.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                _status = true;
                // The coil is off the base station while the tester is reconfigured, and it goes
                // back only after StartTestCase_V_1_3 is called.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName,
                       System.Windows.Forms.MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.RFCoil, true);

                System.Threading.Thread.Sleep(20);
               
                //Configure min. load as 50mA (RFO-388 on FOD voltage telemetry)
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA,1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                
                // The peak temperature is tracked only while this flag is set, and it is read just
                // after the flag is cleared.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                 ObjComm.StartTestCase_V_1_3(2, CoilType.RFCoil, (SectionID)13, false, false, null, false, -1, false, 0, false, false, -1);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName,
                       System.Windows.Forms.MessageBoxButtons.OK);
                // AddStatusMsgs_A supplies the operator guidance shown until the signal strength
                // packet arrives.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                // The wait is extended only if the last Qi message is an ID packet, there is no
                // timeout or assert, and the FOD has not overheated.
                if(ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType==MsgType.QIdPkt&& ObjComm.m_StrmSrv.FWAserMsgList.Find(x=>x.testStatus==TestStatus.TIMEOUT)==null 
                    &&ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Assert) == null
                    &&!ModuleHelper.fodReachedMaxTemp)
                {
                    // Takes the last power transfer phase. If none exists, Last() throws, and the
                    // exception reaches RunFOD's catch after the finally block runs.
                    var pings = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                    double dPingTime = pings.Last().dStopTime - pings.First().dStartTime;
                    int ixtrapings=0;
                    // The second wait covers the rest of the ten-minute window plus 10: with a
                    // delay of 600 and a ping span of 420, it waits 190.
                    if (dPingTime < ObjComm.QITimingParameters._10_MinutesDelay)
                        ixtrapings = ObjComm.QITimingParameters._10_MinutesDelay - (int)dPingTime;
                    ObjComm.waitforvalidMsgsFOD(10, ixtrapings+10, iFWmsgCount, null, maxTemp);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double temperaturevalueFOD = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(icount, temperaturevalueFOD);
                AssersionMsg asmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TIMEOUT);
                AssersionMsg pingphasestart = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PassStartPhase);
                // With both a timeout and a phase start, the duration runs from the end of the
                // phase start to the timeout. The detach current is then the value of the nearest
                // load contract before the timeout; the backward scan stops at index 1.
                if (asmsg!=null &&pingphasestart!=null)
                {
                    TestDuration = asmsg.dStartTime - pingphasestart.dStopTime;
                    for (int i = asmsg.iMsgInd-1; i > 0; i--)
                    {
                        if(ObjComm.m_StrmSrv.FWAserMsgList[i].msgType==MsgDecodedEnum.ELoadContractMsg)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }    
                    }
                }
                else
                {
                    // Without a timeout, the detach current defaults to the maximum load. The
                    // duration then runs to the last Qi message, and the current comes from the
                    // last load contract.
                    detachCurrent = dmaxcurrent_mA;
                    if(pingphasestart!=null)
                    {
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - pingphasestart.dStartTime;
                        bool Lastmsgto1W = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgDecodedEnum.ELoadContractMsg)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Mode_1W)
                                    Lastmsgto1W = true;
                                else
                                    Lastmsgto1W = false;
                                break;
                            }
                        }
                        if (Lastmsgto1W)
                        {
                            // A last load contract in 1 W mode gives -1, which RunFOD treats as at
                            // or below 50 mA and grades without cooldown.
                            detachCurrent = -1;
                        }
                    }
                    
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                _status = false;
            }
            }
            finally
            {
            // These steps run on every path, including exceptions, so temperature tracking and the
            // stream service never stay active after a run.
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            }
            return _status;
        }

        /// <summary>
        /// Turns the thermomux on if temperature data is off, so the operator can watch the FOD
        /// cool. Returns OK to retry at a lower load, or Cancel, which makes RunFOD mark the test
        /// aborted. "#0.###" prints 650 as "650".
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dialogResult = System.Windows.Forms.DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dialogResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
            ModuleHelper.AppName,
            System.Windows.Forms.MessageBoxButtons.OKCancel,
            System.Windows.Forms.MessageBoxIcon.Asterisk);

            return dialogResult;
        }
        /// <summary>
        /// Renames the latest capture from the TestId plus the current icount to the plain TestId;
        /// exceptions are only logged, and the returned value stays false.
        /// </summary>
        public bool ValidateTest()
        {
            bool _status = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.FileLog, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return _status;
        }

        /// <summary>
        /// Expects one signal strength packet within the ID-packet messages, with texts for when it
        /// is received and for when it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> _statusMsgs = new List<StatusMessageElement>();
            StatusMessageElement _status_4032_pass = new StatusMessageElement(MsgType.QIdPkt, false, 1, MsgDecodedEnum.SignalStrengthPkt);
            _status_4032_pass.strReceivedExpData = "Tester established Communication with BSUT.";
            _status_4032_pass.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _statusMsgs.Add(_status_4032_pass);
            return new StatusMessage(_statusMsgs, 1);
        }

        #endregion
    }

    
}
