/*
 * Runs a foreign-object heating test on a loosely coupled coil. The operator connects the
 * temperature probes and places the spacer, and the test then repeats runs at a chosen maximum
 * load. RunFOD drives the loop: each RunFODtestCase call configures the tester, logs one session,
 * waits for messages and stores that run's peak temperature in itempvalues under the run number
 * icount. If power is removed early above 50 mA, the operator lets the FOD cool and the next run
 * uses a lower load; otherwise the highest stored temperature is checked against the limit.
 * ExecuteTestcase turns the temperature stream on before the runs and off after them, and
 * ValidateTest renames the capture named after the last run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Class for TD_5.4.3.1 Test 25d - Second part
    /// </summary>
    public class TD_5_4_3_1_Test_25d_Second_Part : iTestCase
    {
        #region Private Members
        /// <summary>
        /// Tester communication object, fetched in the constructor; every tester command, logging
        /// session and message list in this class is reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase; ExecuteTestcase, RunFOD, RunFODtestCase and ValidateTest
        /// read its TestId or TestResultObject, so it must be set before they run.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Backing list for qIvalidationhelpers, created empty in the constructor.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Run counter, incremented at the start of each RunFODtestCase call, before the stop and
        /// skip checks; it is appended to TestId to name each logging session and is the key in
        /// itempvalues.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Message count passed to every waitforvalidMsgsFOD call; reset to zero in the constructor
        /// and at the start of ExecuteTestcase.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature per run, keyed by run number; RunFOD scores the highest value across
        /// all entries. The field is never cleared, so entries from earlier calls on the same
        /// instance remain.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion
        /// <summary>
        /// Get and Sets Current test case details . 
        /// </summary>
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
        /// <summary>
        /// Gets and Sets Communication object . 
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }
        /// <summary>
        /// Gets and sets a list of validation helper objects that contains details that need to validated for all the coils (one or more).
        /// </summary>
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
        /// Parameter less Ctor.
        /// </summary>
        public TD_5_4_3_1_Test_25d_Second_Part()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Executes the Test case . 
        /// Qualifying FOD is active.
        /// Place TPR #5 on loosely coupled test station and activate FO as necessary.
        /// check the Maximum temperature.
        /// </summary>
        /// <returns>Execution success</returns>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            iFWmsgCount = 0;
            // RunFODtestCase proceeds only while this flag and TemperatureDataEnabled are both
            // true.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                                  MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // An unselected case skips all runs and only toggles the stream and the load mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                if (ModuleHelper.ForceStoptestCase)
                    return false;

                result = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and FOD Aluminium Foil (FOD#3) then click Ok.", ModuleHelper.AppName,
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (result == DialogResult.OK)
                {
                    // RunFODtestCase returns false at once while the skip flag is set, so it is
                    // cleared before the first run.
                    ModuleHelper.IsSkip_testCase = false;
                    // First run uses a 1000 mA maximum load and an 80 °C limit; RunFOD may lower
                    // the load for later runs.
                    RunFOD(1000, testCase.TestResultObject, 80);
                }
            }
            // Reached on every path except the early force-stop return above.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

            // With multiple FOD temperature runs enabled, the tester's FOD load control is put
            // back in constant mode.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.IsMultipleFODTempRunsEnabled))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.Constant);

            return retval;
        }

        /// <summary>
        /// Run FOD
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool retval = false;
            try
            {
                // Each pass is one run. The loop repeats only when the run ended early with a
                // detach current above 50 mA and the operator confirmed the cool-down; every other
                // outcome returns or breaks.
                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;

                    // Both out values start at zero and are filled from the logged assertion
                    // messages; a false result means the run had no temperature data or was
                    // stopped or skipped before starting.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent, maxtemp))
                    {
                        // Checked in priority order: force stop, over-temperature, then
                        // digital-ping retries; the last two flags are cleared here so they do not
                        // carry into another test.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.TestLogError);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);

                            return false;
                        }
                        else if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                            return false;
                        }
                        else if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);

                            return false;
                        }
                        else if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult cutOffcurrentStat = DialogResult.None;

                            // Above 50 mA the operator is asked to wait for cooling and may
                            // cancel; at or below 50 mA no prompt appears and the result is scored
                            // directly.
                            if (detachCurrent > 50)
                                cutOffcurrentStat = CoolDownFOD(detachCurrent);
                            else
                                cutOffcurrentStat = DialogResult.OK;

                            if (cutOffcurrentStat == DialogResult.OK)
                            {
                                if (detachCurrent <= 50)
                                {
                                    // The maximum is taken over all runs so far, so a hotter
                                    // earlier run decides the verdict; the run number quoted is
                                    // the first key holding that value.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // The "##.###" format prints up to three decimals and no
                                        // leading zero, so 72.25 prints as 72.25 and 0.5 as .5.
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    // Adds the peak temperature in °C to the shared measurement
                                    // list of the communication object.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.C , "None"));
                                    return retval;
                                }

                                // The next run's maximum load is 50 mA below the detach current,
                                // floored at 50 mA: a detach at 430.7 mA gives (int)380.7 = 380
                                // mA, while 90 mA gives 40, which is raised to 50.
                                dmaxcurrent_mA = (int)(detachCurrent - 50);

                                if (dmaxcurrent_mA > 50)
                                    dmaxcurrent_mA = dmaxcurrent_mA;
                                else
                                    dmaxcurrent_mA = 50;
                            }
                            else
                            {
                                // Cancel in the cool-down prompt ends the test as a log error
                                // without scoring.
                                qITestResult.UpdateTestResult(TestResult.TestLogError);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return retval;
                            }
                        }
                        else
                        {
                            double dmaxtemp = itempvalues.Values.Max();

                            // This branch scores against the maxtemp argument, which the
                            // description also quotes as the limit.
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
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", string.Empty, dmaxtemp.ToString(), Measurement_Unit.C, "None"));
                            return retval;
                        }
                    }
                    else
                    {
                        // Any false result from RunFODtestCase ends the loop with NOT_EXECUTED.
                        qITestResult.UpdateTestResult(TestResult.NOT_EXECUTED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {

                // Any exception during a run or while scoring is written to the debug log and
                // recorded as a log error.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.TestLogError);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return retval;
        }
        /// <summary>
        /// Running FOD test case .
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool retval = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Because the increment comes first, a call that returns early still uses up a run
            // number.
            icount++;
            if (ModuleHelper.ForceStoptestCase == true)
                return false;

            if (ModuleHelper.IsSkip_testCase == true)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            // Channels recorded by the logging session started below; the session name is TestId
            // followed by the run number.
            List<MeasurementChannels> lst_TestTypes = new List<MeasurementChannels>()
            {
                MeasurementChannels.VrectActual,
                MeasurementChannels.VoutActual,
                MeasurementChannels.IinActual,
                MeasurementChannels.IoutActual,
                MeasurementChannels.MeasuredClampVoltage,
                MeasurementChannels.ReportedClampVoltage
            };
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            //Start Logging 
            ObjComm.Start_Service(testCase.TestId + icount.ToString(),
                lst_TestTypes, true, 495);
            //Wait for success message !
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                // Without temperature data no tester commands are sent, detachCurrent is set to
                // the requested load and false is returned.
                retval = true;

                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName,
                    MessageBoxButtons.OK, true);
                // Tester setup order: clear the previous case, select the TPR coil, then set RPP,
                // rectified voltage and the load limits (maximum from dmaxcurrent_mA, minimum
                // fixed at 50 mA) before the case is started.
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                //CFW-8.3.6_FOD
                ObjComm.objTester.CoilSelection(CoilType.ModeTPR, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRPP(true, 3900);
                ObjComm.objTester.ConfigureRectifiedVolt(5000);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                /*CFW-8.5.3_FOD*/
                QIHelper.IsFODTestEnabled = true;

                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                /*CFW-8.3.8_FOD*/
                ObjComm.StartTestCase(29, 1, CoilType.ModeTPR, false, false, false);

                //Place sample !
                m_ObjComm.ShowMessage_Place_and_remove("Place TPR#5 Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName,
                              MessageBoxButtons.OK, false);
                // Peak-temperature tracking covers the whole wait after the sample is placed; its
                // value is read right after tracking is turned off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                // First wait uses the ten-minute delay parameter and a status check expecting one
                // Digital Ping phase-control message.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, false);
                // A second wait happens only if the last message is a phase-control message, no
                // StatBaseX80 or FalsePos assertion was logged and the temperature limit was not
                // reached.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PhaseCtrlMsg && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.StatBaseX80) == null
                    && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FalsePos) == null && ModuleHelper.fodReachedMaxTemp == false)
                {
                    // Takes the messages of the last PowerTx phase and measures its span from the
                    // first start time to the last stop time.
                    List<QIMsg> lstPtrmsgs = ModuleHelper.updatePhasestoList(this.ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.PowerTx).Last().qIMsgs;
                    Double lastsessionTime = lstPtrmsgs.Last().dStopTime - lstPtrmsgs.First().dStartTime;
                    int i = 0;
                    // The second wait makes up the rest of the ten-minute delay plus 10: with a
                    // delay of 600 and a session of 420.8, i = 600 - 420 = 180 and the wait is
                    // 190; a longer session gives a wait of 10.
                    if (lastsessionTime < ObjComm.QITimingParameters._10_MinutesDelay)
                    {
                        i = ObjComm.QITimingParameters._10_MinutesDelay - (int)lastsessionTime;
                    }
                    ObjComm.waitforvalidMsgsFOD(10, (i + 10), iFWmsgCount, null, maxTemp, false);
                }
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double value = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stores this run's peak temperature under its run number for RunFOD to score.
                itempvalues.Add(icount, value);
                AssersionMsg TestStartmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FalsePos);
                AssersionMsg TestendMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Attached);
                // With both FalsePos and Attached assertions present, the duration is the FalsePos
                // start time minus the Attached stop time.
                if (TestStartmsg != null && TestendMsg != null)
                {
                    TestDuration = TestStartmsg.dStartTime - TestendMsg.dStopTime;
                    //to get current
                    for (int i = TestStartmsg.iMsgInd - 1; i > 0; i--)
                    {
                        if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == 0x0FEC)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else /*BSUT didnt behave*/
                {
                    // Without both assertions, detachCurrent defaults to the requested load, and
                    // TestDuration stays 0 unless an Attached assertion exists.
                    detachCurrent = dmaxcurrent_mA;

                    if (TestendMsg != null)
                    {
                        // The duration then runs from the Attached message's start to the stop of
                        // the last logged Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - TestendMsg.dStartTime;
                        bool CComeOff = false;
                        // Scans from the newest assertion back to index 1 for the last 0x0FEC
                        // message, taking its load value and noting whether the load was in
                        // constant mode.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == 0x0FEC)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Constant)
                                    CComeOff = true;
                                else
                                    CComeOff = false;

                                break;
                            }
                        }

                        // In constant mode detachCurrent becomes -1, so in RunFOD an early-range
                        // duration skips the cool-down prompt and is scored directly, since -1 is
                        // at or below 50.
                        if (CComeOff == true) // Constant current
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
                retval = false;
            }

            // Both the data and no-data paths stop the logging session under the name it was
            // started with.
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
            return retval;
        }

        /// <summary>
        /// CoolDownFOD
        /// </summary>
        /// <param name="cutOffCurrent"></param>
        /// <returns></returns>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            // Starts as Cancel and is replaced by the button the operator clicks; RunFOD starts
            // another run only on OK.
            DialogResult dialogResult = DialogResult.Cancel;
            //Get Thermomux temperature if it is off
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            //To allow user to move to next testcase whenever required.
            dialogResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
                               "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName,
                               MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return dialogResult;
        }

        /// <summary>
        /// Validate Test case.
        /// </summary>
        /// <returns>Validation status.</returns>
        public bool ValidateTest()
        {
            bool retval = false;
            // Renames the signal capture of the last run (TestId plus icount) to the bare TestId,
            // so this must run after the runs; any failure is only logged.
            try
            {
                //Change File signal capture file name
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retval;
        }

        /// <summary>
        /// Set the status messages in order to get the reflection of current message type to the one desired status message. 
        /// </summary>
        /// <returns>Status message.</returns>
        public StatusMessage AddStatusMsgs_A()
        {

            // Describes the expected status for the first wait in RunFODtestCase: one
            // phase-control Digital Ping message, with the operator texts shown when it is or is
            // not yet received.
            List<StatusMessageElement> LstStatusMsgElements = new List<StatusMessageElement>();

            StatusMessageElement ele1 = new StatusMessageElement(MsgType.PhaseCtrlMsg, false,
                                                    1, MsgDecodedEnum.Digital_Ping, null);

            ele1.strReceivedExpData = "Tester established Communication with BSUT.";
            ele1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            LstStatusMsgElements.Add(ele1);

            int iExpectmsgcount = 1;
            return new StatusMessage(LstStatusMsgElements, iExpectmsgcount);
        }
    }
}
