/*
 * Runs a foreign-object heating check on the base station under test, then validates the captured
 * power-transfer negotiation, all through the iTestCase contract. ExecuteTestcase prompts the
 * operator and calls RunFOD. RunFOD repeats RunFODtestCase runs, asking the operator to let the
 * object cool and lowering the tester's maximum load after each early power cut, until one run can
 * be judged against the temperature limit. Each run stores its peak temperature in itempvalues,
 * keyed by the run number icount, which also names that run's capture. ExecuteTestcase saves the
 * captured messages as a validation helper, and ValidateTest later checks them in ValidateTest1 as
 * a chain of sub-results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System.Windows.Forms;
using System.Threading;

namespace QiDataModel.Quavilor_PPDE_V1_1
{
    public class TD_6_1_PP_TX_PREF_FOD_PP_TC1d : QITestCases.iTestCase
    {
        #region Public Properties

        /// <summary>
        /// ExecuteTestcase, RunFODtestCase and the validation methods read TestId and
        /// TestResultObject through this property, so it must be assigned before they run.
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

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// ExecuteTestcase adds one entry when the operator confirms the coil placement, and
        /// ValidateTest reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion

        #region Private properties

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Counts RunFODtestCase calls over the object's life. It is appended to TestId to name
        /// each run's capture and keys that run's peak temperature. ValidateTest renames the
        /// capture carrying the latest value back to the plain TestId.
        /// </summary>
        int icount = 0;

        /// <summary>
        /// Reset to zero at the start of ExecuteTestcase and passed to both wait calls in
        /// RunFODtestCase.
        /// </summary>
        int iFWmsgCount = 0;

        /// <summary>
        /// Maps run number to peak temperature. RunFOD clears it before each run, so when a verdict
        /// is made it holds only the latest run's entry.
        /// </summary>
        Dictionary<int, double> itempvalues = new Dictionary<int, double>();
        #endregion

        #region Public Mehtods

        /// <summary>
        /// Obtains the tester communication object and starts with an empty validation list, which
        /// ExecuteTestcase fills.
        /// </summary>
        public TD_6_1_PP_TX_PREF_FOD_PP_TC1d()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path, because the outcome is recorded in
        /// testCase.TestResultObject instead. Only the Standard DUT profile runs the heating check.
        /// Any other profile is marked PASS as not applicable.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRes = false;
            if (QIHelper._dutProfile == DutProfile.Standard)
            {
                // RunFODtestCase only drives the tester when the stream and the temperature data
                // are both enabled, so streaming is switched on first and off again after the run.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

                QIHelper.IsFODTestEnabled = true;
                iFWmsgCount = 0;
                DialogResult result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                // If the test case is not selected, no run happens and no helper is added, so
                // ValidateTest falls to its no-helper branch.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    result = FWAppObj.FWHost.ShowMessage("Please place TPR#PP1A coil at RFO#3 max position and then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                    if (result == DialogResult.OK)
                    {
                        // Cleared here because RunFODtestCase returns false immediately while this
                        // flag is set.
                        ModuleHelper.IsSkip_testCase = false;
                        QITestResult tTest_6_1d = new QITestResult("TD_6_1 : Verify FO Temperature", 1);
                        // Starts with a 1000 mA maximum load and an 80 °C limit.
                        RunFOD(1000, tTest_6_1d, 80);

                        testCase.TestResultObject.AddTest(tTest_6_1d);
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_PP1A));
                    }
                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

                // When this property is set, the tester's FOD load is put into negative-load mode
                // after the test.
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.DynamicItem_60))
                    ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.NEGATIVE_LOAD);
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Extended Power Profile BSUT's.", -1);
            }

            return bRes;
        }

        /// <summary>
        /// Repeats runs until one yields a verdict, writes the outcome into qITestResult, and
        /// returns false on every path. A run whose duration is above 0 and below 550 and whose
        /// cut-off current is above 100 mA triggers a cool-down prompt and a retry with a lower
        /// maximum load. Any other completed run is judged by its peak temperature against maxtemp.
        /// Exceptions are logged and the result is set to ABORT.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bRes = false;

            try
            {
                while (true)
                {
                    double TestDuration;
                    double  detachCurrent;
                        TestDuration = 0;
                        detachCurrent = 0;
                        // Clearing here makes each verdict depend only on the run about to start.
                        itempvalues.Clear();
                    // A false return means the run never started, because of a force stop, a skip,
                    // or no temperature stream or data. That case is reported as NOT_TESTED.
                    if(RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent,  maxtemp))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);                            
                            return false;
                        }
                        // The flag is reset before failing, so it does not carry into later runs.
                        if (ModuleHelper.fodReachedMaxTemp)
                        {
                            ModuleHelper.fodReachedMaxTemp = false;
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc($"Tester Force stopped Testcase due to reading high temperature ({FWAppObj.FWHost.RTDataManager.MaxTemperatureValue}°C)", -1);
                            return false;
                        }
                        // A positive duration below 550 means power was cut early. A zero duration
                        // (no FOD_TEST_START marker was found) or one of 550 or more goes straight
                        // to the temperature verdict.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult coolDownResult = DialogResult.None;
                            // Below 100 mA no cool-down prompt is shown. This includes the -1
                            // marker set when the last load assertion was negative-load.
                            if (detachCurrent >= 100)
                                coolDownResult = CoolDownFOD(detachCurrent);
                            else
                                coolDownResult = DialogResult.OK;

                            if (coolDownResult == DialogResult.OK)
                            {
                                // At exactly 100 mA the prompt is still shown, but the run is
                                // judged here, because the retry floor is 100 mA.
                                if (detachCurrent <= 100)
                                {
                                    // Passing requires the peak to be at most maxtemp. The key
                                    // lookup finds the run number that holds that peak.
                                    var dmaxtemp = itempvalues.Values.Max();
                                    if (dmaxtemp <= maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc(@"FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc(@"FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);

                                    }
                                    return bRes;
                                }
                                else
                                {
                                    // Retries 100 mA below the cut-off current, floored at 100 mA.
                                    // For example, a cut at 450 mA retries at 350 mA, and a cut at
                                    // 150 mA retries at 100 mA.
                                    dmaxcurrent_mA = (int)(detachCurrent - 100);
                                    if (dmaxcurrent_mA <= 100)
                                        dmaxcurrent_mA = 100;
                                }
                            }
                            else
                            {
                                // The operator pressed Cancel in the cool-down dialog.
                                qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return bRes;
                            }
                        }
                        else
                        {
                            // Gives the same verdict as the early-cut branch, for runs that lasted
                            // 550 or more or had no start marker.
                            var dmaxtemp = itempvalues.Values.Max();
                            if (dmaxtemp <= maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc(@"FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc(@"FO reached Max temperature of :" + dmaxtemp.ToString("##.###") + " °C in run" + itempvalues.FirstOrDefault(x => x.Value == dmaxtemp).Key + ", Spec Limit is [ <" + maxtemp + " °C]", -1);

                            }
                            return bRes;
                        }

                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);

                        return bRes;
                    }

                }


            }
            #region catch
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.ABORT);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            #endregion
            return bRes;
        }

        #region
        /// <summary>
        /// Performs one tester run at the given maximum load. Through the out parameters it reports
        /// how long the FOD phase lasted and the load current at cut-off. Returns true only when
        /// the temperature stream and the temperature data are both enabled. Every path that starts
        /// the capture also stops it.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent, int maxTemp)
        {
            bool binitialDetach = false;
            TestDuration = 0;
            detachCurrent = 0;
            // Incremented before the early exits, so a skipped run still uses up a number.
            icount = icount + 1;

            if (ModuleHelper.ForceStoptestCase)
                return false;

            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "FOD test case : Start: Max current: " + dmaxcurrent_mA + " mA");
            List<MeasurementChannels> lstchannelalias = new List<MeasurementChannels>();
            lstchannelalias.Add(MeasurementChannels.Channel1);
            lstchannelalias.Add(MeasurementChannels.Channel2);
            lstchannelalias.Add(MeasurementChannels.Channel3);
            lstchannelalias.Add(MeasurementChannels.CHANNEL_4);
            lstchannelalias.Add(MeasurementChannels.Channel12);
            lstchannelalias.Add(MeasurementChannels.CHANNEL_13);
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // Each run captures under its own name, TestId followed by the run number.
            ObjComm.Start_Service(testCase.TestId + icount, lstchannelalias,true, 240 + 255);

            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                binitialDetach = true;
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, true);
                // The tester is cleared, given the coil, and set to a load between 100 mA and
                // dmaxcurrent_mA before the test starts. The short sleeps space these commands
                // apart.
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.ACCESSORY5maxcoil, true);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                ObjComm.objTester.ConfigureMinimumLoad(100, 1.0);
                // Peak-temperature tracking stays on only through the waits below and is read
                // right after it is switched off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true ;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.startTestCaseQuavilorPpdeV110(1, CoilType.ACCESSORY5maxcoil, SectionID_PPDE_1_0.SECTION_3, false, false, false);


                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, false);
                
                // The first wait lasts up to the ten-minute delay and shows the AddStatusMsgs_A
                // prompt until communication is seen.
                ObjComm.waitforvalidMsgs_PPDE_FOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A(), maxTemp, true);
                // This branch applies when the link is still in control-error packets and no
                // detach or over-temperature assertion has been seen. In that case the
                // power-transfer phase may have lasted less than the full delay, and a second wait
                // covers the remainder.
                if (ObjComm.m_StrmSrv.QiMsgList.Any() && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.QI_CONTROL_ERROR_PACKET_CURRENT && ObjComm.m_StrmSrv.FWAserMsgList.Find(x=>x.testStatus == TestStatus.FOD_DETACH) == null && ObjComm.m_StrmSrv.FWAserMsgList.Find(x=>x.testStatus == TestStatus.FOD_MAX_TEMPERATURE) == null && !ModuleHelper.fodReachedMaxTemp)
                {
                    var tPhases = ModuleHelper.updatePhasestoList(ObjComm.GetupdatedQImsgs()).FindAll(x=>x.PhaseType == Phase_Type.Power_Transfer_Phase).Last().qIMsgs;
                    // Spans the last power-transfer phase, from its first message's start to its
                    // last message's stop.
                    double powerTransferPhaseDuration = (tPhases.Last().dStopTime - tPhases.First().dStartTime);

                    int powerTransferAdditionalDelay = 0;

                    // For example, a phase 150 units shorter than _10_MinutesDelay gives an extra
                    // delay of 150, so the second wait runs for 160.
                    if (powerTransferPhaseDuration < ObjComm.QITimingParameters._10_MinutesDelay)
                        powerTransferAdditionalDelay = ObjComm.QITimingParameters._10_MinutesDelay - (int)powerTransferPhaseDuration;

                    ObjComm.waitforvalidMsgs_PPDE_FOD(10, powerTransferAdditionalDelay + 10, iFWmsgCount, null, maxTemp, false);

                }

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var temp1 = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // The run number is the key. RunFOD clears the dictionary before each run, so the
                // key is never repeated.
                itempvalues.Add(icount, temp1);

                var assersionMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_MAX_TEMPERATURE);

                var lastCEmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FOD_TEST_START);
                // When both an over-temperature assertion and a start marker exist, the duration
                // runs from the end of the start marker to the assertion. The cut-off current is
                // the E-load value of the assertion whose message index is one below it.
                if (assersionMsg != null && lastCEmsg != null)
                {
                    TestDuration = assersionMsg.dStartTime - lastCEmsg.dStopTime;
                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.iMsgInd == (assersionMsg.iMsgInd - 1)).EloadValue;
                }

                else
                {
                    // Without an over-temperature assertion, the cut-off current defaults to the
                    // configured maximum.
                    detachCurrent = (double)dmaxcurrent_mA;
                    if (lastCEmsg != null)
                    {
                        // The duration runs from the start marker to the stop of the last captured
                        // Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - lastCEmsg.dStartTime;

                        bool bone = false;
                        // Scans the assertions from the newest down to index 1 for the latest
                        // E-load assertion and takes its current.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode ==
                                    EloadMode.NEGATIVE_LOAD)
                                    bone = true;
                                else
                                    bone = false;
                                break;
                            }
                        }

                        // A negative-load last assertion is reported as -1. RunFOD treats this as
                        // below 100 mA and judges the run without a cool-down prompt.
                        if (bone)
                        {
                            detachCurrent = -1.0;
                            dmaxcurrent_mA = -1;
                        }
                    }


                }
            }
            else
            {
                // No tester run took place, so the configured maximum is reported and the method
                // returns false.
                detachCurrent = dmaxcurrent_mA;
                binitialDetach = false;

            }

            ModuleHelper.IsTestcasesavin = false;
            ObjComm.Stop_Service(testCase.TestId + icount, null, false);

            return binitialDetach;
        }

        #endregion
        /// <summary>
        /// Asks the operator to wait until the object returns to ambient temperature, showing the
        /// cut-off current with up to three decimals (for example, 350.5 shows as 350.5). The
        /// thermomux is turned on first if temperature data is off. OK leads RunFOD to retry, and
        /// Cancel to a NOT_TESTED abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult tDialogResult = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            tDialogResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA "+ "\n" + "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return tDialogResult;
        }
        /// <summary>
        /// Returns ValidateTest1's result, which is false on every path, since the verdict is kept
        /// in TestResultObject. Exceptions are only logged.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRes = false;

            try
            {
                // Renames the last run's capture, TestId followed by icount, to the plain TestId.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
                if (qIvalidationhelpers.Count > 0)
                {
                    bRes = ValidateTest1(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the object's current result back through UpdateTestResult after
                    // ValidateTest1 has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // A PASS, such as the not-applicable case, is kept. Any other result becomes
                    // NOT_TESTED.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
            }
            #region catch
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            #endregion

            return bRes;
        }

        /// <summary>
        /// Checks the captured power-transfer phase as a chain of steps: regulation to 5 V, a 100
        /// mA load step, at least 10 control-error packets before Request_PP_TX, at least 40 before
        /// PP_SET, and then regulation to 10 V. A missing message or a failed 5 V check marks that
        /// step and ends the chain. Short packet counts are only NOT_TESTED, and the chain
        /// continues after them. Always returns false.
        /// </summary>
        public bool ValidateTest1(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bTestStatus = false;
            try
            {

                QITestResult tTest_6_1a = new QITestResult("TD_6_1 : Regulate to 5V", 1);
                QITestResult tTest_6_1b = new QITestResult("TD_6_1 : Switch load current to 100mA", 2);
                QITestResult tTest_6_1c = new QITestResult("TD_6_1 : Verify 10 consequent control error packets", 3);
                QITestResult tTest_6_1d = new QITestResult("TD_6_1 : Verify Request_PP_TX(0x28 0x0C 0x00)", 4);
                QITestResult tTest_6_1e = new QITestResult("TD_6_1 : Verify 40 consequent control error packets", 5);
                QITestResult tTest_6_1f = new QITestResult("TD_6_1 : Verify PP_SET(0x28 0x06 0x2C)", 6);
                QITestResult tTest_6_1g = new QITestResult("TD_6_1 : Regulate to 10V", 7);

                QIPhaseControl qIPhase_CE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 40, MsgType.QI_PROPRIETARY_PACKET);
                if (qIPhase_CE != null)
                {
                    ObjComm.objhelper.validateVR(tTest_6_1a, qIPhase_CE.qIMsgs, 5.0, 5, true);
                    qITest.AddTest(tTest_6_1a);
                    if (tTest_6_1a.TestResult == TestResult.PASS)
                    {
                        // The search for the load step starts at the first assertion whose type
                        // value is 4085. FindIndex returns -1 when there is none.
                        int fwindex = qIvalidationhelper.FWassersionMsgs.FindIndex(x => (int)x.msgType == 4085);
                        // Looks first for an exact 100 mA positive-load assertion, then for any
                        // between 98 and 102 mA.
                        var asr100mA = ObjComm.objhelper.Get_ExactloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 100, EloadMode.POSITIVE_LOAD, fwindex);
                        if (asr100mA == null)
                            asr100mA = ObjComm.objhelper.GetloadMessageIn_mA(qIvalidationhelper.FWassersionMsgs, 98, 102, EloadMode.POSITIVE_LOAD, fwindex);
                        
                        if (asr100mA != null)
                        {
                            tTest_6_1b.UpdateTestResult(TestResult.PASS);
                            tTest_6_1b.UpdateTestDesc("Tester applied 100mA load current at " + ModuleHelper.FormatTime(asr100mA.dStartTime, Units.Milli_Seconds), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(tTest_6_1b, asr100mA.GlobalPktIndex, asr100mA.dStartTime, asr100mA.dStopTime);
                            qITest.AddTest(tTest_6_1b);
                            // Subtype 12 matches the 0x0C in the Request_PP_TX title.
                            QIMsg Prop28 = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.QI_PROPRIETARY_PACKET, MsgDecodedEnum.QI_PROPRIETARY_PACKET_28, 12);
                            if (Prop28 != null)
                            {
                                // Counts control-error packets whose start lies between the load
                                // step and Request_PP_TX, both ends inclusive.
                                var iceError = qIPhase_CE.qIMsgs.FindAll(x=>x.dStartTime >= asr100mA.dStartTime && x.dStartTime<= Prop28.dStartTime && x.msgType == MsgType.QI_CONTROL_ERROR_PACKET_CURRENT);
                                if (iceError.Count >= 10)
                                {
                                    tTest_6_1c.UpdateTestResult(TestResult.PASS);
                                    tTest_6_1c.UpdateTestDesc("Tester sent 10 consequent control error packets", -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(tTest_6_1c, iceError.First().GlobalPktIndex, iceError.First().dStartTime, iceError.Last().dStopTime);
                                    qITest.AddTest(tTest_6_1c);
                                }
                                else
                                {
                                    tTest_6_1c.UpdateTestResult(TestResult.NOT_TESTED);
                                    tTest_6_1c.UpdateTestDesc("Tester failed to send 10 consequent control error packets", -1);
                                    qITest.AddTest(tTest_6_1c);
                                }

                                // Request_PP_TX passes whenever it was found, whatever the count
                                // above.
                                tTest_6_1d.UpdateTestResult(TestResult.PASS);
                                tTest_6_1d.UpdateTestDesc("Tester sent Request_PP_TX at " + ModuleHelper.FormatTime(Prop28.dStartTime, Units.Milli_Seconds), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(tTest_6_1d, Prop28.GlobalPktIndex, Prop28.dStartTime, Prop28.dStopTime);
                                qITest.AddTest(tTest_6_1d);

                                // Subtype 6 matches the 0x06 in the PP_SET title.
                                QIMsg Prop28062C = ObjComm.objhelper.GetExpectedQIMessage(qIPhase_CE.qIMsgs, MsgType.QI_PROPRIETARY_PACKET, MsgDecodedEnum.QI_PROPRIETARY_PACKET_28, 6);
                                if (Prop28062C != null)
                                {
                                    var iceError1 = qIPhase_CE.qIMsgs.FindAll(x => x.dStartTime >= Prop28.dStartTime && x.dStartTime <= Prop28062C.dStartTime && x.msgType == MsgType.QI_CONTROL_ERROR_PACKET_CURRENT);
                                    if (iceError1.Count >= 40)
                                    {
                                        tTest_6_1e.UpdateTestResult(TestResult.PASS);
                                        tTest_6_1e.UpdateTestDesc("Tester sent 40 consecutive control error packets", -1);
                                        ModuleHelper.Map_TestResult_Index_Timing(tTest_6_1e, iceError1.First().GlobalPktIndex, iceError1.First().dStartTime, iceError1.Last().dStopTime);
                                        qITest.AddTest(tTest_6_1e);
                                    }
                                    else
                                    {
                                        tTest_6_1e.UpdateTestResult(TestResult.NOT_TESTED);
                                        tTest_6_1e.UpdateTestDesc("Tester failed to send 40 consecutive control error packets", -1);
                                        qITest.AddTest(tTest_6_1e);
                                    }
                                    tTest_6_1f.UpdateTestResult(TestResult.PASS);
                                    tTest_6_1f.UpdateTestDesc("Tester sent PP_SET at " + ModuleHelper.FormatTime(Prop28062C.dStartTime, Units.Milli_Seconds), -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(tTest_6_1f, Prop28062C.GlobalPktIndex, Prop28062C.dStartTime, Prop28062C.dStopTime);
                                    qITest.AddTest(tTest_6_1f);
                                    // The messages from PP_SET to the last message of the phase
                                    // are checked for 10 V regulation.
                                    var validateForPower = qIPhase_CE.qIMsgs.FindAll(x=>x.dStartTime >= Prop28062C.dStartTime && x.dStartTime <= qIPhase_CE.qIMsgs.Last().dStartTime);
                                    ObjComm.objhelper.validateVR(tTest_6_1g, validateForPower, 10.0, 5, true);
                                    qITest.AddTest(tTest_6_1g);
                                }
                                else
                                {
                                    tTest_6_1f.UpdateTestResult(TestResult.NOT_TESTED);
                                    tTest_6_1f.UpdateTestDesc("Tester failed to send PP_SET, verify the setup and rerun.", -1);
                                    qITest.AddTest(tTest_6_1f);
                                }
                            }
                            else
                            {
                                tTest_6_1d.UpdateTestResult(TestResult.NOT_TESTED);
                                tTest_6_1d.UpdateTestDesc("Tester failed to send Request_PP_TX, verify the setup and rerun.", -1);
                                qITest.AddTest(tTest_6_1d);
                            }
                        }
                        else
                        {
                            tTest_6_1b.UpdateTestResult(TestResult.NOT_TESTED);
                            tTest_6_1b.UpdateTestDesc("Tester failed to apply 100mA load current, Verify the setup and rerun.", -1);
                            qITest.AddTest(tTest_6_1b);
                        }
                    }
                }
                else
                {
                    // No power-transfer phase of the expected shape was found.
                    tTest_6_1a.UpdateTestDesc("Tester failed to send Request_PP_TX, Verify the setup and rerun.", -1);
                    tTest_6_1a.UpdateTestResult(TestResult.NOT_TESTED);
                    qITest.AddTest(tTest_6_1a);
                }

            }
            #region catch
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            #endregion

            return bTestStatus;
        }


        /// <summary>
        /// Builds the status prompt for the first wait in RunFODtestCase. It has a single expected
        /// element, a current control-error packet, with one text shown once it is received and
        /// another shown while it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> lQIMsgElements = new List<StatusMessageElement>();

            StatusMessageElement pingQIMsg = new StatusMessageElement(MsgType.QI_CONTROL_ERROR_PACKET_CURRENT, false, 1, MsgDecodedEnum.QI_CONTROL_ERROR_PACKET_CURRENT_00);
            pingQIMsg.strReceivedExpData = "Tester established Communication with BSUT.";
            pingQIMsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            lQIMsgElements.Add(pingQIMsg);

            StatusMessage statusMsg = new StatusMessage(lQIMsgElements, 1);

            return statusMsg;
        }


        #endregion

    }

}
