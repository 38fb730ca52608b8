/*
 * Runs a foreign-object heating test on a base station through a tester, repeats runs as needed,
 * and writes a PASS, FAIL, BLOCKED, INCONCLUSIVE or NOT_TESTED verdict into the selected test
 * result. ExecuteTestcase prompts the operator, then RunFOD loops over RunFODtestCase. Each run
 * starts a capture service, configures coil and load, and waits for messages. It records the run's
 * peak temperature in itempvalues under the run counter icount, reads timing and load values from
 * assertion messages, and stops the service. RunFOD turns those outputs and the global
 * ModuleHelper flags into a verdict, lowering the maximum load and running again after a cool-down
 * prompt in one branch. icount names every capture and ValidateTest renames the latest one, so
 * ValidateTest must follow the final run.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using moduleimports = QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Current Vs Temperature in Airgap and Smallest Coil along with FOD - Configuration device: PWL0007
    /// </summary>
    public class TD_10_2_2_Test_25c2 : iTestCase
    {
        #region variables
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of every RunFODtestCase call, including calls that
        /// exit early; it keys itempvalues and suffixes capture names, so every run in one instance
        /// gets a distinct key.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed as the message count to both waits; it is set to 0 in the constructor and in
        /// ExecuteTestcase and changed nowhere else in this class.
        /// </summary>
        private int iFWmsgCount = 0;

        /// <summary>
        /// Peak temperature per run, keyed by icount. It is never cleared, so RunFOD's maximum
        /// covers every run this instance has made, including runs from earlier ExecuteTestcase
        /// calls.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion
        #region "properties"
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
        /// ExecuteTestcase appends one entry here each time the selected test actually runs.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion "properties-end"

        /// <summary>
        /// Gets the tester communication object with the false flag and starts with an empty
        /// validation list; icount and itempvalues start at zero and empty only here.
        /// </summary>
        public TD_10_2_2_Test_25c2()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool iResult = false;
            iFWmsgCount = 0;
            // This first prompt's result is overwritten below, so only the answer to the spacer
            // prompt decides whether the run happens.
            DialogResult dresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

            // For an unselected test nothing runs, and the method returns false without touching
            // the result.
            if (testCase.TestResultObject.m_IsSelected)
            {
                dresult = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and RFO#2 and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

                if (dresult == DialogResult.OK)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts at a 1000 mA maximum load with a 60 °C limit; RunFOD writes the
                    // verdict into TestResultObject itself, and its return value is ignored here.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    //assertion validation status
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.T10_COIL));


                }

            }
            // iResult is never set in this method, so it returns false on every path; the outcome
            // is read from the test result object.
            return iResult;
        }
        /// <summary>
        /// Repeats runs until one yields a verdict. Only the lower-current branch loops again.
        /// Every other branch returns or breaks after setting the result, and any exception is
        /// logged and reported as BLOCKED, giving false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool iResult = false;

            double dTestDuration;
            double dDetachTime;
            try
            {
                while (true)
                {
                    dTestDuration = 0;
                    dDetachTime = 0;
                    // Both outputs are reset on each pass so values from a previous run cannot
                    // reach the checks below. A false return comes from a force-stop or skip flag,
                    // or from an unavailable temperature stream, and ends the loop as NOT_TESTED.
                    if (RunFODtestCase(dmaxcurrent_mA, out dDetachTime, out dTestDuration, maxtemp))
                    {
                        // The global flags are checked in the order force-stop, over-temperature,
                        // then digital-ping retries; the latter two are reset to false here before
                        // returning.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.BLOCKED);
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

                            qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return false;
                        }
                        // A value strictly between 0 and 550 enters the cool-down branch. A value
                        // of 0, a negative value, or 550 and above goes straight to a verdict on
                        // the recorded temperatures.
                        if (dDetachTime > 0 && dDetachTime < 550)
                        {
                            DialogResult dresult = DialogResult.None;
                            // Above 50 the operator must confirm cool-down, and Cancel aborts as
                            // BLOCKED; at 50 or below no prompt is shown and the verdict is taken
                            // at once.
                            if (dTestDuration > 50)
                                dresult = CoolDownFOD(dTestDuration);
                            else
                                dresult = DialogResult.OK;
                            if (dresult == DialogResult.OK)
                            {
                                if (dTestDuration <= 50)
                                {
                                    // Values cannot be empty here because RunFODtestCase returns
                                    // true only after adding this run's temperature. The reported
                                    // run is the key of the first entry holding the maximum, so
                                    // ties report the earlier-enumerated run.
                                    double dmaxtemp = itempvalues.Values.Max();

                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    return iResult;
                                }
                                else
                                {
                                    // This is the only branch that loops: the next run's maximum
                                    // load becomes dTestDuration minus 50, floored at 50. For
                                    // example, 300 gives 250, while 80 gives 30, which is raised
                                    // to 50.
                                    dmaxcurrent_mA = (int)(dTestDuration - 50);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.BLOCKED);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return iResult;
                            }
                        }
                        else
                        {
                            // Same peak lookup and reporting as above, but this branch ends the
                            // loop after the current run without any cool-down prompt.
                            double dmaxtemp = itempvalues.Values.Max();

                            if (dmaxtemp <= 60.0)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            return iResult;

                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        // Leaving the loop this way returns the unchanged false result.
                        break;
                    }
                }//while end here
            }
            catch (Exception ex)
            {
                // This also catches exceptions raised inside RunFODtestCase, for example from
                // Last() on an empty phase or message list.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.BLOCKED);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return iResult;
        }
        /// <summary>
        /// Performs one capture run and returns true only when both temperature stream and
        /// temperature data are enabled. When it exits early, both outputs stay 0. When no FOD
        /// assertion is found, TestDuration is 0 and detachCurrent is the requested maximum.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool test_result = false;
            double TdetectTime = 0;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early exits, so a skipped or force-stopped call still uses up
            // a run number.
            icount++;

            // Both early exits return false before any service starts, which RunFOD reports as
            // NOT_TESTED.
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");
            // The six channels the service started below captures, in this order.
            List<MeasurementChannels> PacketFormat = new List<MeasurementChannels>() { MeasurementChannels.AMBIENT_TEMP_INDICATION, MeasurementChannels.METAL_OBJECT_DETECTED_CURRENT, MeasurementChannels.METAL_OBJECT_DETECTED_POWER_LOSS, MeasurementChannels.METAL_OBJECT_DETECTED_TEMPERATURE, MeasurementChannels.FO_TEMP_SYNC_INDEX, MeasurementChannels.FOD_TEMP_STATUS_FLAG };//msg pattern channel index for data capture
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // setup TC as in 2.2.2 Test 25c 

            //Start Service
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), PacketFormat, true, 495);
            // Without an active temperature stream and enabled temperature data, the run does
            // nothing more: the else branch sets detachCurrent to the requested maximum and
            // returns false, and the service is still stopped.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled == true)
            {
                test_result = true;
                // The coil must be off the base station while the tester is reconfigured; the
                // short sleeps space out the tester commands.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.T10_COIL, true);

                System.Threading.Thread.Sleep(20);
                // Load range for this run: the maximum comes from the caller (1000 mA first, lower
                // on retries) and the minimum is fixed at 50 mA.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak temperature tracking stays on only until it is switched off after the
                // waits, so it brackets the charging period whose maximum is stored for this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(2, CoilType.T10_COIL, SectionID.D3, false);

                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                // The first wait expects the Identification message built by AddStatusMsgs_A
                // within the ten-minute delay.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp);
                // A second wait happens only when the last message is Identification and no FD
                // assertion, removal assertion or over-temperature has been seen, meaning the
                // session is still running.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.Identification && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FD_Assertion) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Removal_Assertion) == null && ModuleHelper.fodReachedMaxTemp == false)
                {
                    // Takes the messages of the last data-session phase; Last() throws when there
                    // is no such phase or it holds no messages, and RunFOD's catch then reports
                    // BLOCKED.
                    var phases = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.DATA_SESSION_PHASE).Last().qIMsgs;

                    // adaptTime spans that phase, and the second wait covers the rest of the
                    // ten-minute delay plus 10. For example, with delay D and adaptTime 450.7, the
                    // cast gives 450 and the wait is D - 450 + 10; once adaptTime reaches D, the
                    // wait is just 10.
                    var adaptTime = phases.Last().dStopTime - phases.First().dStartTime;
                    int adaptndnego = 0;
                    if (adaptTime < ObjComm.QITimingParameters._10_MinutesDelay)
                    {
                        adaptndnego = (ObjComm.QITimingParameters._10_MinutesDelay - (int)adaptTime);
                    }

                    ObjComm.waitforvalidMsgsFOD(10, (adaptndnego + 10), iFWmsgCount, null, maxTemp);

                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                double temp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stored under this run's icount; Add would throw on a repeated key, which
                // icount's increment prevents within one instance.
                itempvalues.Add(icount, temp);
                var assT3 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_Assertion);
                var assT1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Removal_Assertion);
                // With both FOD and removal assertions, the duration is the removal start minus
                // the FOD stop. The load comes from the nearest CHARGE_STATUS before the removal
                // message's index, searching back to index 1.
                if (assT1 != null && assT3 != null)
                {
                    TdetectTime = assT1.dStartTime - assT3.dStopTime;
                    TestDuration = TdetectTime;
                    for (int j = assT1.iMsgInd - 1; j > 0; j--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.CHARGE_STATUS)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a removal assertion, the load defaults to the requested maximum. If
                    // only the FOD assertion exists, the duration runs from its start to the stop
                    // of the last captured message, and the load comes from the latest
                    // CHARGE_STATUS.
                    detachCurrent = dmaxcurrent_mA;
                    if (assT3 != null)
                    {
                        TdetectTime = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - assT3.dStartTime;
                        TestDuration = TdetectTime;
                        bool elm = false;
                        for (int j = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; j > 0; j--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.CHARGE_STATUS)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[j].eloadMode == EloadMode.FFPing)
                                    elm = true;
                                else
                                    elm = false;
                                break;
                            }
                        }
                        // When that latest CHARGE_STATUS was taken in FFPing eload mode,
                        // detachCurrent is reported as -1 instead of a current value.
                        if (elm)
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
                test_result = false;
            }
            // Every path that passed the early exits without throwing reaches this point, so each
            // Start_Service above is matched by a Stop_Service under the same run name.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);

            return test_result;
        }

        /// <summary>
        /// Re-enables the thermomux if temperature data is off, then blocks on an OK/Cancel prompt
        /// showing the value passed in; RunFOD treats OK as cooled down and Cancel as an abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dresult = DialogResult.Cancel;

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dresult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return dresult;
        }

        /// <summary>
        /// Renames the latest run's capture (TestId plus icount) to the bare TestId, so it must be
        /// called after RunFOD; failures are only logged, and it returns false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool test_result = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return test_result;
        }

        /// <summary>
        /// Expected-message list for the first wait in RunFODtestCase: a single Identification
        /// element with the texts to show when it has or has not arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> b = new List<StatusMessageElement>();
            StatusMessageElement b1 = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.IDENT_MSG);
            b1.strReceivedExpData = "Tester established Communication with BSUT.";
            b1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            b.Add(b1);
            return new StatusMessage(b, 1);
        }

    }
}
