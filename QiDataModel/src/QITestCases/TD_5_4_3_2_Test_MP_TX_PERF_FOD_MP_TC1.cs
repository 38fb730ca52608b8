/*
 * Runs a thermal foreign-object (FOD) test on an EPP transmitter under test. ExecuteTestcase
 * prompts the operator and calls RunFOD. RunFOD repeats RunFODtestCase until a run gives a final
 * verdict, lowering the maximum receiver load after each run whose power was cut early. Each run
 * stores its peak thermomux temperature in itempvalues under the run counter icount, and the
 * verdict compares the highest stored value with the temperature limit. The shared ObjComm object
 * carries the stream service, tester commands and message lists between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace QiDataModel.QITestCases
{
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC1 : iTestCase
    {
        /// <summary>
        /// Backed by testObj, which ExecuteTestcase and RunFODtestCase dereference, so it must be
        /// assigned before ExecuteTestcase is called.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Create public varibale of <QI_TesterCommCfg QIComm> in order to access in between test cases.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Takes the tester communication configuration from
        /// QI_TesterCommCfg.GetTesterCommCfgObject and starts with an empty validation list.
        /// </summary>
        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Peak temperature of each run, keyed by the icount value of that run; kept across runs so
        /// the verdict uses the hottest run seen by this instance.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Incremented at the start of every RunFODtestCase call. It makes each capture name
        /// (TestId + icount) and each itempvalues key distinct for this instance.
        /// </summary>
        Int32 icount = 0;
        /// <summary>
        /// Passed as the message count argument to both waits in RunFODtestCase.
        /// </summary>
        Int32 iFWmsgCount = 0;
        /// <summary>
        /// Returns retval, which stays false; the outcome is written into testCase.TestResultObject
        /// instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Only the PROP_MP_EPP profile runs the test; any other profile is recorded as PASS
            // with a not-applicable note.
            if (TeldeVio.QIHelper._dutProfile == DutProfile.PROP_MP_EPP)
            {
                AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true; // it is prerequisite for FOD test. Need to open temperature stream
                TeldeVio.QIHelper.IsFODTestEnabled = true;

                DialogResult dlgResult = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                                                                                ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                {
                    {
                        // When the test case is not selected, the coil prompt and RunFOD are
                        // skipped, but the temperature stream is still switched off below.
                        if (testCase.TestResultObject.m_IsSelected == true)
                        {
                            WebUIMessageReply result1 = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please place Coil TPR#7 on BSUT along with centered FOD", "", "", System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                            if (result1.ResponseButton == ResponseButton.OK)
                            {
                                // RunFODtestCase returns false at once while IsSkip_testCase is
                                // set, so the flag is cleared before the first run.
                                ModuleHelper.IsSkip_testCase = false;
                                // Starts at a 1000 mA maximum load, with a 60 °C limit on the N5
                                // coil.
                                RunFOD(1000, testCase.TestResultObject, 60, CoilType.N5_Coil);

                            }
                        }
                    }
                }
                // Cleanup after the test: closes the temperature stream and, when a calibration
                // script is loaded, returns the eload to EloadMode.NONE.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                // Reset the EloadStep setting to Normal MODE
                if ((bool)AppFrameWork.FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.IsCalibScriptLoad))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.NONE);

            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.");
            }
            return retval;
        }
        /// <summary>
        /// Renames the last signal capture from TestId + icount to TestId. Any exception is only
        /// logged, and the method returns false either way.
        /// </summary>
        public bool ValidateTest()
        {
            bool Isretval = false;
            try
            {
                m_ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Minimal, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return Isretval;
        }
        /// <summary>
        /// Loops over runs until one yields a verdict. A run whose power was cut below 550 with a
        /// detach current above 400 triggers a cool-down prompt and a rerun at a lower load. A run
        /// that cannot start or lacks thermomux data ends with ERROR. Results are written to
        /// qITestResult, and the return value stays false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool Isretval = false;

            try
            {

                while (true)
                {
                    double TestDuration = 0, detachCurrent = 0;
                    // A true result means the temperature branch ran, so itempvalues holds an
                    // entry for this run and Values.Max() below has at least one value.
                    if (RunFODtestCase(dmaxcurrent_mA, coil, out TestDuration, out detachCurrent, maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.ABORT);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return Isretval;
                        }

                        // The max-temperature, force-stop and digital-ping-retry flags are checked
                        // in that order. The two latched flags are cleared before returning so a
                        // later test does not see them.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)");
                            return Isretval;
                        }
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.ERROR);
                            qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                            return Isretval;
                        }

                        // A duration of 0 means the run produced no usable timing. Durations of
                        // 550 or more go to the else branch and are judged on temperature
                        // directly.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult ret = DialogResult.None;
                            // Above 400 mA the object must cool to ambient before a rerun, so the
                            // operator is asked to confirm. At or below 400 mA no prompt is shown.
                            if (detachCurrent > 400)
                                ret = CoolDownFOD(detachCurrent);
                            else
                                ret = DialogResult.OK;


                            if (ret == DialogResult.OK)
                            {
                                if (detachCurrent <= 400)
                                {
                                    // If several runs share the maximum, FirstOrDefault reports
                                    // the key of the first matching entry found.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    // The peak temperature is recorded as a measurement both on
                                    // PASS and on FAIL.
                                    ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DegreeCelsius, "None"));
                                    return Isretval;
                                }
                                else
                                {

                                    // The next run uses the detach current minus 50 mA, but never
                                    // less than 400 mA. For example, 620 gives 570, and 430 gives
                                    // 380, which is raised to 400. A run that then detaches at 400
                                    // or less ends the loop.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);//50 -> margin offset to different coils
                                    if (dmaxcurrent_mA <= 400)
                                        dmaxcurrent_mA = 400;
                                }
                            }
                            else
                            {
                                // Cancel on the cool-down prompt aborts the test instead of
                                // rerunning.
                                qITestResult.UpdateTestResult(TestResult.ABORT);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return Isretval;
                            }
                        }
                        else
                        {
                            // Same verdict as the short-duration branch, used when the power cut
                            // time was 0 or at least 550.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.DegreeCelsius, "None"));
                            return Isretval;
                        }
                    }
                    else
                    {
                        // RunFODtestCase returns false when a force stop or skip flag was set
                        // before the run, and when the temperature stream or thermomux data was
                        // not available.
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any run, including those from RunFODtestCase, end the test with
                // ABORT after logging.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Minimal, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return Isretval;
        }
        /// <summary>
        /// Performs one run. It checks the stop and skip flags, starts a stream capture, and
        /// configures the coil and load. It waits up to the 10-minute window with the operator's
        /// coil and FOD in place, then stores the peak temperature. TestDuration and detachCurrent
        /// are derived from the FOD assertion messages and the last EPE message. It returns true
        /// only when temperature streaming and thermomux data were both enabled.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool Isretval = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the flag checks, so a skipped or stopped call still advances the
            // counter.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;

            else if (ModuleHelper.IsSkip_testCase)
            {
                return false;
            }
            AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Minimal, "FOD test case : Start: Max current: " + dmaxcurrent_mA.ToString() + " mA");

            List<MeasurementChannels> channelstoBeSelected = new List<MeasurementChannels> { MeasurementChannels.ADC_CH1_RX_VOLTAGE,
                                                                                                            MeasurementChannels.ADC_CH2_RX_CURRENT,
                                                                                                            MeasurementChannels.ADC_CH3_RX_TEMPERATURE,
                                                                                                            MeasurementChannels.ADC_CH4_TX_VOLTAGE,
                                                                                                            MeasurementChannels.PowerLoss_Shunt_Voltage,
                                                                                                            MeasurementChannels.PowerLoss_Shunt_Current};
            // Clears the previous run's real-time data before the new capture starts.
            AppFrameWork.FWAppObj.FWHost.RTDataManager.ResetDataManager();

            {
                // The capture name TestId + icount must match the name passed to Stop_Service at
                // the end of this method.
                ObjComm.Start_Service(testCase.TestId + icount.ToString(), channelstoBeSelected, true, 95);

                // Both the stream switch set in ExecuteTestcase and live thermomux data are
                // required; without them the run reports false with detachCurrent set to the
                // requested maximum.
                if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    Isretval = true;
                    // The coil must be off the base station while the tester is reconfigured for
                    // this run.
                    m_ObjComm.ShowMessage_Place_and_remove("Remove " + coil.ToString() + " Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(coil, true);
                    int vrect_mv = 5000;
                    ObjComm.objTester.ConfigureRefQ_Factor(true /*OnOff*/, 10 /*100 for coin coils and 10 for 80 mOhms coils*/);
                    System.Threading.Thread.Sleep(20);
                    ObjComm.objTester.ConfigureRectifiedVolt(vrect_mv);
                    // Sets the load ceiling for this run to dmaxcurrent_mA, which RunFOD lowers
                    // between reruns.
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.000 /*delay 1sec*/);
                    ObjComm.objTester.ConfigureMinimumLoad(50 /*50mA*/, 1.000 /*delay 1sec*/);
                    QIHelper.IsFODTestEnabled = true;

                    // Increase the ping time from 1 Min to 10 Min
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    // The tester is started with the coil still removed; the received power offset
                    // is configured right after the start call.
                    ObjComm.StartTestCase(29, 1, coil, true, false, false);
                    ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335, true /*Ref Power offset enable*/);


                    m_ObjComm.ShowMessage_Place_and_remove("Place " + coil.ToString() + " Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK);


                    // The peak temperature is tracked only between this line and the reset below,
                    // so MaxTemperatureValue reflects this run only.
                    AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    // The first wait uses the full 10-minute window, with AddStatusMsgs supplying
                    // the operator text shown until COMREC arrives.
                    this.ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, this.ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(), maxTemp, 60);

                    // A second wait happens only when communication was established and no
                    // FOD-detected or FOD-timeout assertion was raised. It is also skipped when
                    // the maximum-temperature stop has fired.
                    if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.COMREC &&
                       ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAIL_FODDetected) == null &&
                       ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAIL_FODDetectTimedout) == null &&
                       !ModuleHelper.fodReachedMaxTemp) //should waiting for epp ping Message
                    {
                        // Get the Phase3 msg list
                        List<QIMsg> qIMsgs = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x => x.PhaseType == Phase_Type.IDENTIFICATION_PHASE).Last().qIMsgs;

                        // Measures how long the last identification phase lasted, from the first
                        // message start to the last message stop.
                        double dduration = qIMsgs.Last().dStopTime - qIMsgs.First().dStartTime;
                        Int32 iremainingdata = 0;
                        // Tops the run up to the full window. For example, if the window were 600
                        // and the phase lasted 150, the remaining wait would be 450, and 460 is
                        // passed after adding the 10.
                        if (dduration < ObjComm.QITimingParameters._10_MinutesDelay)
                            iremainingdata = ObjComm.QITimingParameters._10_MinutesDelay - (int)dduration;

                        //Wait for the Remaining 10 mins to completed
                        this.ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, iremainingdata + 10, iFWmsgCount, null, maxTemp, 60);
                    }


                    AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    double temp = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    // Stores this run's peak under its run number; RunFOD's verdict takes the
                    // maximum over all stored runs.
                    itempvalues.Add(icount, temp);

                    // The FOD-timeout assertion marks the power cut, and the intact assertion
                    // marks when the FOD phase was running.
                    AssersionMsg startmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FAIL_FODDetectTimedout);
                    AssersionMsg stopmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PASS_FODIntactDuringTest);

                    if (startmsg != null && stopmsg != null)
                    {
                        // When both assertions exist, the duration is the timeout start minus the
                        // intact stop.
                        TestDuration = startmsg.dStartTime - stopmsg.dStopTime;

                        // Walks backward from just before the timeout message down to index 1 and
                        // takes the load of the nearest EPE message as the detach current. If none
                        // is found, detachCurrent stays 0.
                        for (int i = startmsg.iMsgInd - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)MsgType.EPE)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a timeout assertion, the detach current defaults to the
                        // requested maximum load.
                        detachCurrent = dmaxcurrent_mA;
                        if (stopmsg != null)
                        {
                            // Duration runs from the intact assertion to the end of the last
                            // captured Qi message.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - stopmsg.dStartTime;
                            bool IsEsenceProtectionMode = false;
                            // Takes the load of the most recent EPE message. If that message has
                            // EloadMode.NONE, detachCurrent becomes -1, which RunFOD treats as no
                            // more than 400 and judges on temperature.
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                            {
                                if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (int)MsgType.EPE)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.NONE)
                                        IsEsenceProtectionMode = true;
                                    else
                                        IsEsenceProtectionMode = false;
                                    break;
                                }
                            }
                            if (IsEsenceProtectionMode)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }
                }
                else
                {

                    // Without temperature data, the run reports false and no temperature is
                    // stored.
                    detachCurrent = dmaxcurrent_mA;
                    Isretval = false;
                }
                // Both branches reach the capture stop; an early return or an exception above
                // skips it.
                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            }
            return Isretval;
        }

        /// <summary>
        /// Asks the operator to wait for the object to return to ambient temperature before a
        /// rerun, showing the cut-off current. The thermomux is switched on first if its data is
        /// not already enabled. OK continues the rerun; Cancel makes RunFOD abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult ret = DialogResult.Cancel;
            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            ret = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
                                                        "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine ,
                                                                                                                                                ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return ret;
        }

        /// <summary>
        /// Builds the status expectation used by the first wait in RunFODtestCase: a single COMREC
        /// element, with the texts shown while communication is pending and once it is established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var addmsg = new List<StatusMessageElement>();

            addmsg.Add(new StatusMessageElement(MsgType.COMREC, false, 1, MsgDecodedEnum.None, null)
            {
                strReceivedExpData = String.Format("Tester established Communication with BSUT."),
                strNotreceivedExpData = @"Tester yet to establish Communication with BSUT, please adjust the coil!"
            });

            return new StatusMessage(addmsg, 1);

        }
    }
}
