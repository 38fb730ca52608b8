/*
 * Runs a foreign-object (FOD) thermal test for an EPP base station under test. It steps the
 * tester's maximum load current down until the transmitter no longer cuts power above 400 mA, then
 * checks the highest foreign-object temperature seen against a limit. ExecuteTestcase checks the
 * DUT profile and prompts the operator, then RunFOD loops over RunFODtestCase. RunFODtestCase
 * configures the tester, streams messages and temperatures, and reports the run's FOD duration and
 * detach current. Between runs that cut power above 400 mA, CoolDownFOD lets the operator wait for
 * the object to cool. Each run's peak temperature is kept in itempvalues under the run counter
 * icount, which also names each signal capture and lives as long as the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using System.Threading;
using System.Windows.Forms;
using TelroTra;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC6 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        

        /// <summary>
        /// Peak temperature of each run, keyed by the run number in icount; it is never cleared, so
        /// the final verdict uses the hottest run across all runs of this instance.
        /// </summary>
        private Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Run counter, raised at the start of every RunFODtestCase call; appended to TestId it
        /// gives each run's capture name, which ValidateTest reuses.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed as the message count to both waits in RunFODtestCase and not changed in this
        /// class.
        /// </summary>
        private int iFWmsgCount = 0;
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC6()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// ExecuteTestcase, RunFOD and RunFODtestCase read this, so it must be assigned before
        /// ExecuteTestcase runs.
        /// </summary>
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

        /// <summary>
        /// Reports its outcome through TestResultObject; the returned Status stays false on every
        /// path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Status = false;
            // Any other profile is marked PASS with a not-applicable note and no tester activity.
            if (QIHelper._dutProfile == DutProfile.Tx_EPP_GT_15W5_BSUT)
            {
                QIHelper.IsFODTestEnabled = true;
                DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // An unselected test case gets the probe prompt but no run and no result update
                // here.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply userResult = FWAppObj.FWHost.ShowMessage("Please place TPR#7 on BSUT along with Aluminium Foil FOD", "", "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    if (userResult.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Starts the step-down at 1000 mA with an 80 °C limit on the TPR coil;
                        // IsSkip_testCase is cleared first because RunFODtestCase returns early
                        // while it is set.
                        RunFOD(1000, testCase.TestResultObject, 80, CoilType.CTypeTpr);
                    }
                }
                // Runs after the FOD run whatever its outcome, setting the FOD load to
                // constant-current mode when the property bag allows it.
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.fodtestonliavailable))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.ConstantCurrent);
                return Status;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.",-1);
            }
            return Status;
        }

        /// <summary>
        /// Renames the last signal capture to TestId plus the current icount, so after RunFOD it
        /// points at the final run's capture; failures are only logged.
        /// </summary>
        public bool ValidateTest()
        {
            bool Status = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return Status;
        }

        /// <summary>
        /// Repeats RunFODtestCase, lowering dmaxcurrent_mA after each run whose power cut came
        /// above 400 mA, until one exit condition writes a verdict to qITestResult; the return
        /// value stays false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool status = false;
            double mTestDuration, mdetachCurrent;
            try
            {
                // Every exit writes a result and returns or breaks; the loop repeats only through
                // the step-down branch below.
                while (true)
                {
                    mTestDuration = 0;
                    mdetachCurrent = 0;

                    // A false return means the call was skipped or the temperature stream was not
                    // active, which ends in INCOMPLETE.
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out mTestDuration, out mdetachCurrent, maxtemp))
                    {
                        // Checked in this order: force stop wins over a temperature trip, which
                        // wins over ping retries. The two flags are cleared here so the next test
                        // starts clean.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return status;
                        }

                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);

                            return status;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);

                            return status;
                        }
                        // Only a nonzero FOD duration under 550 leads to cool-down or step-down; a
                        // zero duration or one of 550 or more goes straight to the final
                        // temperature check.
                        if (mTestDuration > 0 && mTestDuration < 550)
                        {
                            DialogResult dialogResult = DialogResult.None;
                            // A detach current of 400 or less, including the -1 and 0 values
                            // RunFODtestCase can report, skips the cool-down prompt.
                            if (mdetachCurrent > 400)
                                dialogResult = CoolDownFOD(mdetachCurrent);
                            else
                                dialogResult = DialogResult.OK;
                            if (dialogResult == DialogResult.OK)
                            {
                                // At or below 400 mA there is no lower current to try, so the run
                                // set is judged now.
                                if (mdetachCurrent <= 400)
                                {
                                    //only perform leg 2 testing
                                    var dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // When two runs tie on the peak, FirstOrDefault reports
                                        // the earliest run number.
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.TEMPERATURE_CELSIUS, "None"));
                                    return status;
                                }
                                // Example: a cut at 820 mA sets the next run to 770 mA; a cut at
                                // 430 mA gives 380, which is raised to the 400 mA floor.
                                dmaxcurrent_mA = (int)(mdetachCurrent - 50);
                                if (dmaxcurrent_mA > 400) { }
                                else
                                    dmaxcurrent_mA = 400;
                            }
                            else
                            {
                                // Any answer other than OK, including Cancel, aborts the whole
                                // test case.
                                qITestResult.UpdateTestResult(TestResult.ABORTED);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return status;
                            }
                        }
                        else
                        {
                            // Same verdict and measurement as the low-current branch, using the
                            // peak across every run so far.
                            var dmaxtemp = itempvalues.Values.Max();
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
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.TEMPERATURE_CELSIUS, "None"));
                            return status;
                        }
                    }
                    else
                    {
                        // Leaves the loop; the method then returns false with this INCOMPLETE
                        // result.
                        qITestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }


            catch (Exception ex)
            {
                // Any exception in the loop, such as a failed phase lookup in RunFODtestCase, ends
                // as ABORTED.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return status;
        }

        /// <summary>
        /// Run FOD  for Specified current and returns the Time taken and detach current
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool status = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the skip checks, so a skipped call still uses up a run number.
            icount = icount + 1;
            
            if (ModuleHelper.ForceStoptestCase)
                return status;
            else if (ModuleHelper.IsSkip_testCase)
                return status;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            List<MeasurementChannels> enMeasurementChannels = new List<MeasurementChannels> { MeasurementChannels.Channel0, MeasurementChannels.Channel1,MeasurementChannels.Channel2, 
                MeasurementChannels.Channel3, MeasurementChannels.Channel11,MeasurementChannels.Channel12};
            // Clears the previous run's real-time data, including the max temperature, before the
            // new capture starts.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();

            // Capture name is TestId plus icount, matched by Stop_Service at the end of this
            // method.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), enMeasurementChannels, true, 95);
            // Without temperature streaming and data the run is not attempted and the method
            // returns false.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                status = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.");
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(coil, true);
                int mVtg = 5000;
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRectifiedVolt(mVtg);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                ObjComm.objTester.ConfigureMinimumLoad(50);
                QIHelper.IsFODTestEnabled = true;
                // Sets the FOD timing for this run to 600 ms; the 550 threshold in RunFOD is
                // checked against durations measured under this setting.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase(29, 1, coil, true, false,false);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true, 0);
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", IscoilRemovepop_up: false);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // First wait, up to the ten-minute delay, with the Identification status message
                // from AddStatusMsgs shown to the operator.
                ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp, 60);
                // If the link is still in identification with no control-error or thermal-timeout
                // exit and no temperature trip, the run is topped up to the full delay.
                if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.Identification) && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ExitControlError) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ExitThermalTimeout) == null && ModuleHelper.fodReachedMaxTemp == false)
                {
                    //get the last phase till where it ran
                    List<QIMsg> qimessagesFoduptophases = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.ContinousPhase).Last().qIMsgs;
                    // Takes the last continuous phase; if none exists, Last throws and RunFOD's
                    // catch marks the test ABORTED.
                    double mFODPhaseDurationms = qimessagesFoduptophases.Last().dStopTime - qimessagesFoduptophases.First().dStartTime;
                    int bWaitt = 0;
                    // Example: a delay D and a phase of P < D give a second wait of D − P + 10; a
                    // phase of D or longer leaves only the 10.
                    if (mFODPhaseDurationms < ObjComm.QITimingParameters._10_MinutesDelay)
                        bWaitt = ObjComm.QITimingParameters._10_MinutesDelay - (int)mFODPhaseDurationms;
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, bWaitt + 10, iFWmsgCount, null, maxTemp, 60);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var dmaxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Records this run's peak temperature under its unique run number.
                itempvalues.Add(icount, dmaxtemp);
                TestDuration = 0;
                //workout start time and end time
                AssersionMsg fododj = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ExitThermalTimeout);
                AssersionMsg fodstart = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PhaseFOD);
                // With both a thermal-timeout exit and an FOD phase, the duration runs from the
                // FOD phase's stop to the timeout.
                if (fododj != null && fodstart != null)
                {
                    TestDuration = fododj.dStartTime - fodstart.dStopTime;
                    // Scans backward from the entry before the timeout and takes the load of the
                    // nearest FOD_BX_ERROR; index 0 is not checked, and if none is found the
                    // detach current stays 0.
                    for (int i = fododj.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FOD_BX_ERROR)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a timeout exit, the detach current defaults to the configured
                    // maximum.
                    detachCurrent = dmaxcurrent_mA;
                    if (fodstart != null)
                    {
                        // Measured up to the end of the last captured Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - fodstart.dStartTime;

                        bool endControlError = false;
                        // The newest FOD_BX_ERROR decides both the detach current and whether its
                        // load was in constant-current mode.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.FOD_BX_ERROR)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;

                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ConstantCurrent)
                                    endControlError = true;
                                else
                                    endControlError = false;
                                break;
                            }
                        }

                        // A constant-current error reports the detach current as -1, which RunFOD
                        // treats as at or below 400.
                        if (endControlError)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;//adding some flag to state this has failed
                        }

                    }
                }
            }
            else
            {
                // Reported as detaching at the configured maximum while status stays false.
                detachCurrent = dmaxcurrent_mA;
                status = false;
            }
            ModuleHelper.IsTestcasesavin = false;
            // Stops the capture named at the start of this run.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return status;
        }

        /// <summary>
        /// Have to display popup to user for cool down
        /// </summary>
        /// <param name="cutOffCurrent"></param>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            // Cancel is the default until the dialog answers.
            DialogResult result = DialogResult.Cancel;
            //check if thermomux is started else start it, no need to stop it
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            // Example: a cutoff of 823.5 appears as "823.5 mA"; RunFOD continues only on OK.
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return result;
        }

        /// <summary>
        /// This function will help in adding Frame work level validation messages
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Builds one expected-message element for Identification with operator texts for its
            // received and not-received states; only the first wait in RunFODtestCase uses it.
            List<StatusMessageElement> statMsgElement = new List<StatusMessageElement>();
            StatusMessageElement statMsgs = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.UNKNOWN);
            statMsgs.strReceivedExpData = "Tester established Communication with BSUT.";
            statMsgs.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statMsgElement.Add(statMsgs);
            return new StatusMessage(statMsgElement, 1);
        }
    }
}
