/*
 * Runs a FOD heating test on an EPP base station. The operator is guided through placing a
 * receiver coil with a FOD and a spacer, and the tester draws a set maximum load while the FOD
 * temperature is streamed. ExecuteTestcase checks the profile and shows the prompts, then RunFOD
 * calls RunFODtestCase repeatedly, lowering the load each time power is cut early above 400 mA.
 * Between those runs, CoolDownFOD makes the operator wait before the next run. Each run stores its
 * peak temperature in itempvalues under the counter icount, and the highest value across all runs
 * decides PASS or warning against the limit. Static flags in ModuleHelper and QIHelper carry stop,
 * skip, over-temperature and ping-retry conditions between these methods and the rest of the
 * program.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Linq;

using AppFrameWork;
using TeldeVio;
using QiDataModel;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// State across runs lives in instance fields, and icount is never reset in this class, so run
    /// numbers keep rising for the life of an instance.
    /// </summary>
    public class TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC2a : iTestCase
    {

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
            get
            {
                return m_ObjComm;
            }

            set
            {
                m_ObjComm = value;
            }
        }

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
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the peak temperature of each run, keyed by run number. RunFOD takes the maximum
        /// over all entries, so earlier runs at a higher load still count toward the verdict.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        /// <summary>
        /// Incremented at the start of every RunFODtestCase call, even calls that return early, so
        /// the first run is numbered 1. The number names each run's signal capture (TestId followed
        /// by the number) and keys itempvalues.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Passed to each message wait; nothing in this class changes it from 0.
        /// </summary>
        private int iFWmsgCount = 0;

        public TD_5_4_3_2_Test_MP_TX_PERF_FOD_MP_TC2a()
        {
            // ObjComm, objTester and the stream service used below all come from the object
            // returned here.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retstate = false;
            // Only the EPP profile runs the test; any other profile is marked PASS with a note.
            // Both paths return false, because retstate is never set to true.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                #region TestCase Implementation
                // RunFODtestCase loads the coil only when this stream and temperature data are
                // both enabled, so the stream is switched on first and off again after the runs.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

                QIHelper.IsFODTestEnabled = true;
                // The dialog result is not checked, so the test carries on however the operator
                // closes it.
                DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                // If the test is not selected, no run takes place and only the stream and load
                // mode are reset below.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply wmr = FWAppObj.FWHost.ShowMessage("Please place TPR#MP3 on BSUT along with centered FOD and 2mm spacer in between.", "", "", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    if (wmr.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        // Integer arithmetic scales the current from 1250 at a potential power of
                        // 15, and the division truncates: a value of 15 gives 1250, while 10 gives
                        // 12500/15 = 833.
                        int FODMaxCurrent = 1250 * ModuleHelper.PotentialPowerValue / 15;
                        // The 60 is the temperature limit that RunFOD compares the peak against;
                        // it is also passed on to the message waits.
                        RunFOD(FODMaxCurrent, testCase.TestResultObject, 60, CoilType.CoilTypeFODGrade2);
                    }
                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                #endregion

                #region if results returned ok
                // The FOD load is returned to on/off mode only when the thermomux is connected.
                if ((Boolean)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.IsThermoMUXConnected))
                {
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.eOnOff);
                }
                #endregion
                return retstate;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is only applicable to EPP BSUT's.",-1);
                return retstate;
            }
        }

        public bool ValidateTest()
        {
            bool retstate = false;
            #region Validate the result
            try
            {
                // Renames the capture of the last run, started under TestId plus icount, to the
                // plain TestId. Errors are only logged, and the method always returns false.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
        #endregion
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
        return retstate;
        }

        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp, CoilType coil)
        {
            bool retValue = false;
            double TestDuration, detachCurrent;
            try
            {
                // Each pass runs one load test. Every outcome ends the loop with break, except
                // one: an early cut-off above 400 mA that the operator confirms after cool-down,
                // which retries with a lower maximum load.
                do
                {
                    TestDuration = 0;
                    detachCurrent = 0;
                    // A false return means temperature data was missing or the run was stopped or
                    // skipped before starting; the test then ends as auto-aborted.
                    if (RunFODtestCase(dmaxcurrent_mA, coil,out TestDuration, out detachCurrent, maxtemp))
                    {
                        #region For each run, code must not get any Fail status message after TestComplete message
                        // These flags are set outside this class during a run. The
                        // over-temperature and ping-retry flags are cleared here, while
                        // ForceStoptestCase is left unchanged.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.tAbort);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.",-1);
                            retValue = false;
                            break;
                        }
                        else
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.tWARN);
                            qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)",AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue),-1);
                            retValue = false;
                            break;
                        }
                        else
                        if (ModuleHelper.DigitalPingMaxRetry)
                        {
                            ModuleHelper.DigitalPingMaxRetry = false;
                            qITestResult.UpdateTestResult(TestResult.tAutoAbort);
                            qITestResult.UpdateTestDesc(string.Format("Digital Ping Retries Exceeded"), -1);
                            retValue = false;
                            break;
                        }
                        #endregion
                        // Only durations strictly between 0 and 550 lead to the cut-off handling.
                        // A duration of 0, meaning no power-transfer-started assertion was found,
                        // or one of 550 and above goes straight to the temperature verdict.
                        if ((TestDuration > 0) && (TestDuration < 550))
                        {
                            #region Confirm Test Result
                            DialogResult dr = DialogResult.None;
                            // Only cut-offs above 400 mA ask the operator to let the FOD cool
                            // before another run. At 400 or below, including the -1 and 0 values
                            // RunFODtestCase can report, no retry happens.
                            if (detachCurrent > 400)
                                dr = CoolDownFOD(detachCurrent);
                            else
                                dr = DialogResult.OK;


                            if (dr == DialogResult.OK)
                            {
                                if (detachCurrent <= 400)
                                {
                                    // Peaks up to and including maxtemp pass, and higher ones give
                                    // a warning rather than a fail. The run reported is the key of
                                    // the first entry found holding exactly the peak value.
                                    double dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###")+" °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]",-1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.tWARN);
                                        qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###")+" °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]",-1);
                                    }
                                    // The peak temperature is stored as a measurement only on the
                                    // verdict paths, never on the abort paths.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Celsius, "None"));
                                    retValue = false;
                                    break;
                                }
                                else if (detachCurrent > 400)
                                {
                                    // Retries 50 mA below the current at which power was cut, but
                                    // never below 400. A cut-off at 700 mA gives 650; one at 430
                                    // gives 380, which is raised to 400.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA <= 400)
                                        dmaxcurrent_mA = 400;
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down dialog aborts the test.
                                qITestResult.UpdateTestResult(TestResult.tAbort);
                                qITestResult.UpdateTestDesc("Test aborted !",-1);
                                retValue = false;
                                break;
                            }
                            #endregion
                        }
                        else
                        {
                            // The same verdict as above, reached when no early cut-off falls in
                            // the duration window.
                            double dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +" °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]",-1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.tWARN);
                                qITestResult.UpdateTestDesc("FO reached Max temperature of :" + dmaxtemp.ToString("##.###") +" °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key.ToString() + ", Spec Limit is [ <" + maxtemp.ToString() + " °C]",-1);
                            }
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Temperature", "", dmaxtemp.ToString(), Measurement_Unit.Celsius, "None"));
                            retValue = false;
                            break;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.tAutoAbort);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.",-1);
                        break;
                    }
                } while (true);
            }
            catch (Exception ex)
            {
                // Any exception is logged and the test is reported as not completed. The method
                // returns false on every path.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.tAbort);
                qITestResult.UpdateTestDesc("unable to run complete Test case.",-1);
            }
            return retValue;
        }

        public bool RunFODtestCase(int dmaxcurrent_mA, CoilType coil, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool retValue = false;
            TestDuration = 0;
            detachCurrent = 0;
            // The increment comes before the early returns, so a stopped or skipped call still
            // uses up a run number.
            icount++;
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase) return false;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");
            List<MeasurementChannels> lstChannel = new List<MeasurementChannels>();
            lstChannel.Add(MeasurementChannels.InputCurrent);
            lstChannel.Add(MeasurementChannels.InputPower);
            lstChannel.Add(MeasurementChannels.InputVoltage);
            lstChannel.Add(MeasurementChannels.OutputPower);
            lstChannel.Add(MeasurementChannels.TEMPERATURE);
            lstChannel.Add(MeasurementChannels.Temperature2);
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The capture is named by this run's number, and the same name is used to stop it on
            // both exit paths.
            ObjComm.Start_Service((testCase.TestId + icount.ToString()), lstChannel, true, 95);
            // Without streaming and temperature data, the run only stops the capture and returns
            // false, with detachCurrent set to the requested maximum.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                {
                    retValue = true;
                    //Force Remove Coil
                    m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.",ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, true);
                    ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(coil, true);  
                    int vout;

                 

                    // A fixed rectified voltage setting of 12000 is combined with the maximum load
                    // from RunFOD and a minimum load of 50.
                    vout = 12000;
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    Thread.Sleep(20);
                    ObjComm.objTester.ConfigureRectifiedVolt(vout);
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                    ObjComm.objTester.ConfigureMinimumLoad(50, 1);

                    QIHelper.IsFODTestEnabled = true;
                    // Sets the controller's FOD test duration to 600 before the test case starts.
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;

                    

                    ObjComm.StartTestCase((int)TestLoadMode.eMPPConstantLoad,1,coil, true, false, false);
                    // Offsets of 705 are used when the potential power is above 10, and 470
                    // otherwise, each applied to three ranges with zero second values.
                    if(ModuleHelper.PotentialPowerValue >10)
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 705, 705, 705 }, new List<double> { 0, 0, 0 });
                    else
                        ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 470, 470, 470 }, new List<double> { 0, 0, 0 });

                    m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.",ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, false);


                    // Peak tracking runs only from the placement prompt until both waits finish,
                    // so MaxTemperatureValue covers that span.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                    
                    // The first wait runs up to the 10-minute delay and expects the ping element
                    // from AddStatusMsgs.
                    ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs(),maxTemp, 60);
                    // A second wait is needed only when the stream ended on a ping, no
                    // ActEPTNotReceived or ActEPTByFodTemperature assertion exists, and the
                    // over-temperature flag is clear.
                    if ((ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.PingMsg)
                        && (ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ActEPTNotReceived) == null)
                        && (ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ActEPTByFodTemperature) == null) && (!ModuleHelper.fodReachedMaxTemp))
                    {
                            var _phaseControlLst = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs())
                            .FindAll(x => x.PhaseType == Phase_Type.eTestLoad_Phase);
                            List<QIMsg> _qimsgs = _phaseControlLst.Last().qIMsgs;
                            // Dwell runs from the first message start to the last message stop of
                            // the final test-load phase. For example, with a delay of 600 and a
                            // dwell of 420, itimeLeft is 180 and the wait gets 190; a dwell at or
                            // past the delay gives a wait of only 10.
                            double ilastDwellTime = (_qimsgs.Last().dStopTime - _qimsgs.First().dStartTime);
                            int itimeLeft = 0;
                            if (ilastDwellTime < ObjComm.QITimingParameters._10_MinutesDelay)
                                itimeLeft = ObjComm.QITimingParameters._10_MinutesDelay - (int)ilastDwellTime;
                        ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, itimeLeft + 10, iFWmsgCount, null, maxTemp, 60);
                    }
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                    double dmaxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    // Add would throw on a repeated key, but icount rises on every call, so each
                    // run adds a new one.
                    itempvalues.Add(icount, dmaxtemp);
                    AssersionMsg fm = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ActEPTByFodTemperature);
                    AssersionMsg fm2 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ATPowerTransferStarted);
                    // With both assertions found, TestDuration runs from the stop of the
                    // transfer-started assertion to the start of the FOD-temperature assertion.
                    // detachCurrent then becomes the E-load value of the nearest
                    // ReceivedPowerTransmitLoad message before it.
                    if ((fm != null) && (fm2 != null))
                    {
                        TestDuration = (fm.dStartTime - fm2.dStopTime);
                        // Scans backward from the entry just before iMsgInd down to index 1. If no
                        // load message is found, detachCurrent stays 0, and RunFOD treats that
                        // like a cut-off at or below 400 mA.
                        for (int i = fm.iMsgInd - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (MsgType.ReceivedPowerTransmitLoad))
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without a FOD-temperature assertion, detachCurrent defaults to the
                        // requested maximum. If neither assertion exists, TestDuration stays 0,
                        // which sends RunFOD to the temperature verdict.
                        detachCurrent = dmaxcurrent_mA;
                        if (fm2 != null)
                        {
                            // When transfer started, the duration runs to the stop time of the
                            // last Qi message, and the latest load message overrides the default
                            // current.
                            TestDuration = (ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - fm2.dStartTime);
#region new Added
                            bool flag = false;
                            // Scans backward from the newest entry down to index 1 and stops at
                            // the first load message found.
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count-1; i >0; i--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == (MsgType.ReceivedPowerTransmitLoad))
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.eOnOff)// for PLC
                                        flag = true;
                                    else
                                        flag = false;
                                    break;
                                }
                            }
                            // A latest load in eOnOff mode marks the run with -1, which is below
                            // 400 in RunFOD, so no retry follows. dmaxcurrent_mA is a value
                            // parameter, so setting it here never reaches the caller.
                            if (flag)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
#endregion
                        }                        
                    }
                }
                else
                {
                    detachCurrent = dmaxcurrent_mA;
                    retValue = false;
                }
                //Testcase completed. Disable the flag
                ModuleHelper.IsTestcasesavin = false;
                // Stops the capture that was opened under this run's name.
                ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null, false);
                return retValue;
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                retValue = false;
                //Testcase completed. Disable the flag
                ModuleHelper.IsTestcasesavin = false;
                ObjComm.Stop_Service((testCase.TestId + icount.ToString()), null, false);
                return retValue;
            }
        }
        
        /// <summary>
        /// Turns the thermomux on if temperature data is off, then blocks on an OK/Cancel dialog
        /// showing the cut-off current with up to three decimals. RunFOD retries on OK and aborts
        /// on any other answer.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dr = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + System.Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);

            return dr;
        }


        /// <summary>
        /// Builds the expected status for the first wait: a single ping decoded as ready-to-sense,
        /// with the text to show when it is or is not received. The second wait passes null
        /// instead.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstSme = new List<StatusMessageElement>();
            StatusMessageElement sme1 = new StatusMessageElement(MsgType.PingMsg, false, 1, MsgDecodedEnum.Cmd_readytosense);
            sme1.strReceivedExpData = "Tester established Communication with BSUT.";
            sme1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstSme.Add(sme1);

            return new StatusMessage(lstSme, 1);
        }
        

    }
}
