/*
 * Runs a foreign-object heating test on a base station, then checks the quality-factor packets
 * captured during it. ExecuteTestcase prompts the operator for the probe and spacer setup and
 * calls RunFOD, which calls RunFODtestCase in a loop. Each run sets the tester's load, streams
 * power and temperature channels, and appends the run's highest temperature to itempvalues. If a
 * run ends early at a detach current above 400, CoolDownFOD waits for the operator, and the next
 * run uses a maximum load 50 below that current. The loop ends when the current falls under 400 or
 * a run is not cut short, and the highest temperature across all runs decides PASS or FAIL. The
 * messages stored in qIvalidationhelpers are read afterwards by ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_3_MP_TX_PREF_MOD_MP_TC3 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Incremented on every RunFODtestCase call, so each streaming session gets its own name
        /// (TestId followed by the count), which Start_Service and Stop_Service must both use.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Set to 0 in the constructor and in ExecuteTestcase and not changed anywhere else here,
        /// so waitforvalidMsgsFOD always receives 0.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Test case constructor
        /// </summary>
        public TD_10_2_3_MP_TX_PREF_MOD_MP_TC3()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty; ValidateTest reads element 0, so ExecuteTestcase must have added an
            // entry before validation runs.
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Test case executuion. Call this method to start the test case execution
        /// </summary>
        /// <returns>true/false</returns>
        /// 
        public bool ExecuteTestcase()
        {
            bool retval = false;
            iFWmsgCount = 0;
            // Temperature data stays enabled for the whole FOD sequence and is switched off again
            // at the end of the method on every path, because RunFOD catches its own exceptions.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
            {
                // If the case is not selected, nothing is added to qIvalidationhelpers, and the
                // later ValidateTest call fails on index 0 and only logs the error.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    dr = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#7 coil and RFO#1 then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (dr == DialogResult.OK)
                    {
                        // run run_fod with 1000mA , TD_10_2_3_1
                        ModuleHelper.IsSkip_testCase = false;
                        // Starts at a 1000 mA maximum load with a 60 °C limit; RunFOD reports the
                        // outcome through TestResultObject rather than its return value.
                        RunFOD(1000, testCase.TestResultObject, 60);
                        // Takes the updated message set only after every RunFOD run has finished,
                        // so validation sees the traffic from the whole sequence.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPCRefCoil1v2));
                    }
                }
            }
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            // Always false; the pass/fail outcome is carried by testCase.TestResultObject.
            return retval;
        }

        /// <summary>
        /// Repeats RunFODtestCase, stepping the maximum load down after each early power cut, and
        /// records the final verdict in qITestResult; the return value is false on every path.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool retval = false;
            try
            {
                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;
                    // A false return means the temperature stream could not be enabled; that case
                    // is handled in the else branch at the end of the loop.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.INVALID);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }
                        if (ModuleHelper.IsSkip_testCase == true)
                        {
                            break;
                        }
                        // A duration between 0 and 550 means the transmitter cut power before the
                        // full run time. A duration of 0 (no timing messages were found) or 550 or
                        // more goes to the final temperature check instead.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult drr = DialogResult.None;
                            // Only cut-offs above 400 need the operator cool-down prompt; at 400
                            // or below the loop goes straight on as if OK was clicked.
                            if (detachCurrent > 400)
                            {
                                drr = CoolDownFOD(detachCurrent);
                            }
                            else
                            {
                                drr = DialogResult.OK;
                            }

                            if (drr == DialogResult.OK)
                            {
                                // Also covers the -1 detach current that RunFODtestCase reports
                                // for a constant-current load, so such a run is judged directly on
                                // temperature.
                                if (detachCurrent < 400)
                                {
                                    // itempvalues is never empty here, because RunFODtestCase only
                                    // returns true after adding a reading.
                                    double maxTemp = itempvalues.Max();
                                    if (maxTemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    return retval;
                                }

                                // Steps the next run's maximum load to 50 below the detach
                                // current. For example, a cut at 900 gives 850; a cut at 420 gives
                                // 370, which is under 400 and ends the loop with a temperature
                                // verdict.
                                dmaxcurrent_mA = (int)(detachCurrent - 50);
                                if (dmaxcurrent_mA < 400)
                                {
                                    double maxTemp = itempvalues.Max();
                                    if (maxTemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                                    }
                                    return retval;
                                }
                                // Runs RunFODtestCase again with the lowered load; the loop has no
                                // other limit besides these exits.
                                continue;
                            }
                            else
                            {
                                // Clicking Cancel in the cool-down dialog ends the case as
                                // INVALID.
                                qITestResult.UpdateTestResult(TestResult.INVALID);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return retval;
                            }
                        }
                        else
                        {
                            double maxTemp = itempvalues.Max();
                            // Compares against 60 °C directly, while the description text quotes
                            // the maxtemp argument.
                            if (maxTemp < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                            }
                            return retval;
                        }
                    }
                    else
                    {
                        // Reached when the temperature stream was not enabled; no verdict is based
                        // on temperature.
                        qITestResult.UpdateTestResult(TestResult.INVALID);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and reported as not completed; the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + e);
                // Any exception is reported as INVALID; the thrown details go only to the debug
                // log.
                qITestResult.UpdateTestResult(TestResult.INVALID);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }
            return retval;
        }

        /// <summary>
        /// Collects one maximum temperature per run and is never cleared, so Max() covers every run
        /// made by this instance.
        /// </summary>
        List<double> itempvalues = new List<double>();

        /// <summary>
        /// Performs one FOD run at the given maximum load. It reports how long power lasted and the
        /// load current at which it stopped, and returns false only when the temperature stream is
        /// not enabled.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool retval = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            // Streams the PRU input and output voltage and current, plus the two ambient
            // temperature channels that match the probe and FOD on thermomux channels 1 and 2.
            List<MeasurementChannels> chList = new List<MeasurementChannels> { MeasurementChannels.PRU_Vin, MeasurementChannels.PRU_Iin, MeasurementChannels.PRU_Vout, MeasurementChannels.PRU_Iout, MeasurementChannels.AmbTempillCh1, MeasurementChannels.AmbTempillCh2 };
            // The data manager is reset before each run so the maximum-temperature reading starts
            // fresh.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), chList, true, 495);
            // Everything below, including the operator prompts, is skipped if the stream did not
            // enable temperature data; the service is still stopped at the end.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                retval = true;
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                // The previous case is cleared and the coil selected with short sleeps between
                // commands before the load is configured.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.MP_Load_Coil);
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                // Maximum load is the current under test, and the minimum load is fixed at 50.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);//Maximum load
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);//Minimum Load
                // Maximum-temperature tracking runs only between this line and the read after
                // waitforvalidMsgsFOD, so the recorded value covers just this run.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.MP_Load_Coil, SectionID.SectionD_PrxLoadCoil, false, true, null, false, -1);
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                // Blocks until FOD messages are collected or the 550 limit passes; the temperature
                // is read only after this returns.
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, null);
                //Read temperature value
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double maxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(maxTemp);
                // Find returns the first matching assertion in each case, so only the first
                // FoD_InitStarted and FoD_Warm_up events are used.
                AssersionMsg ping = ObjComm.m_StrmSrv.FWAserMsgList.Find(a => a.testStatus == TestStatus.FoD_InitStarted);
                AssersionMsg pingStarted = ObjComm.m_StrmSrv.FWAserMsgList.Find(a => a.testStatus == TestStatus.FoD_Warm_up);

                if (ping != null && pingStarted != null)
                {
                    // With both events present, the duration runs from the end of warm-up to the
                    // start of the init event.
                    TestDuration = ping.dStartTime - pingStarted.dStopTime;
                    // Walks backwards from the entry before the init event's iMsgInd, used as an
                    // index into FWAserMsgList, to find the latest E-load assertion; index 0 is
                    // never examined.
                    for (int i = ping.iMsgInd - 1; i > 0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION /*PRU_CTRL & 0xFFF*/)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }

                }
                else
                {
                    // Without both events, the detach current defaults to the configured maximum
                    // load. With no warm-up event either, TestDuration stays 0, which RunFOD
                    // treats as a completed run.
                    detachCurrent = dmaxcurrent_mA;
                    if (pingStarted != null)
                    {
                        // The duration is measured from the start of warm-up to the stop time of
                        // the last captured Qi message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - pingStarted.dStartTime;
                        bool bFoundPROU_Vil = false;
                        {
                            // Scans from the newest assertion backwards, stopping at index 1, for
                            // the last E-load assertion.
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION /*PRU_CTRL & 0xFFF*/)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;

                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ConstantCurrent)
                                        bFoundPROU_Vil = true;
                                    else
                                        bFoundPROU_Vil = false;
                                    break;
                                }
                            }

                            // A constant-current E-load sets both values to -1. The -1 load
                            // current is below 400, so the wait below applies, and RunFOD treats
                            // -1 as a final run.
                            if (bFoundPROU_Vil)
                            {
                                detachCurrent = -1;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }
                }
                // Uses the non-short-circuit &, so both sides are evaluated; retval is always true
                // inside this branch.
                if (dmaxcurrent_mA < 400 & retval)
                {
                    if (TestDuration < 550)
                    {
                        // Keeps the run open for the rest of the 550 span; for example, a duration
                        // of 200 passes 350 * 1000 = 350000 to WaitFor.
                        int remaingTime = 550 - (int)TestDuration;
                        ObjComm.WaitFor(remaingTime * 1000, null);
                    }
                }
            }
            else
            {
                // With no temperature stream, the detach current mirrors the requested load and
                // the run counts as failed.
                detachCurrent = dmaxcurrent_mA;
                retval = false;
            }
            // Stops the session named at Start_Service; this also happens when the stream was not
            // enabled.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
            return retval;
        }

        /// <summary>
        /// Lets the FOD cool after a power cut. It restarts the thermomux on channels 1 and 2, asks
        /// the operator to confirm ambient temperature or skip, closes the thermomux again, and
        /// returns OK or Cancel to RunFOD.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult res = DialogResult.Cancel;
            // Each check reads the flag at that moment, so the thermomux is reconfigured only if
            // the flag reads false when the second check runs.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();// if already Thermomux enabled, Turn off and turn on Thermomux
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 });
            res = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###")
                   + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                  ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            ObjComm.objTester.CloseThermoMux();
            return res;
        }

        /// <summary>
        /// Validates the first stored message set against TestResultObject; any exception,
        /// including an empty list, is only logged, and the method always returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            try
            {
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + e);
            }
            return retval;
        }
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retval = false;
            // Message count is taken from element 0 of qIvalidationhelpers while the phase comes
            // from the parameter; ValidateTest() passes that same element, so both refer to one
            // capture.
            List<QIMsg> QiMsgs = qIvalidationhelpers[0].qIMsgs;
            // A sub-result is created for each call and attached to itest on both outer branches.
            QITestResult qITestResult = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            QIProtocolTimeParams _ProtTime = new QIProtocolTimeParams();
            if (QiMsgs.Count > 0)
            {
                // Only packets inside the negotiation phase are checked; if that phase is not
                // found, the result is INVALID.
                QIPhaseControl mPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0);
                if (mPhase != null)
                {
                    // Impedance-mismatch packets are the FOD packets checked below; if there are
                    // none, the tester is reported as not sending them.
                    List<QIMsg> fod_qiMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(mPhase.qIMsgs, MsgType.ImpedanceMismatch);
                    if (fod_qiMsgs.Count > 0)
                    {

                        foreach (QIMsg qiMsg in fod_qiMsgs)
                        {
                            // The ODType element selects the expected value: 0 for the
                            // quality-factor check and 1 for the resonance-frequency check.
                            // Packets with other values or no element leave the result unchanged.
                            QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.ODType);
                            if (element != null)
                            {
                                if (element.DecodedVal == 0)
                                {
                                    QIMsgElement element1 = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.QualityFactor);
                                    // Expects 10 % below the protocol quality factor; for a
                                    // quality factor of 50 that is 50 - 500/100 = 45. A missing
                                    // QualityFactor element compares null with the value, which
                                    // counts as unequal, so the result is INVALID.
                                    if (element1?.DecodedVal != _ProtTime.Quality_factor - _ProtTime.Quality_factor * 10 / 100)
                                        qITestResult.UpdateTestResult(TestResult.INVALID);
                                    else
                                        qITestResult.UpdateTestResult(TestResult.PASS);

                                    qITestResult.UpdateTestDesc("Tester set FOD/QF value to " + element1?.DecodedVal.ToString("#0.##"), -1);
                                }
                                else if (element.DecodedVal == 1)
                                {
                                    QIMsgElement element1 = ObjComm.objhelper.GetQIdecodedElement(qiMsg.iMsgElements, MsgDecodedEnum.QualityFactor);
                                    // Expects 2 % above the same reference; for a quality factor
                                    // of 50 that is 50 + 100/100 = 51. Each matching packet
                                    // updates the result and description in turn.
                                    if (element1?.DecodedVal != _ProtTime.Quality_factor + _ProtTime.Quality_factor * 2 / 100)
                                        qITestResult.UpdateTestResult(TestResult.INVALID);
                                    else
                                        qITestResult.UpdateTestResult(TestResult.PASS);

                                    qITestResult.UpdateTestDesc("Tester set FOD/RF value to " + element1?.DecodedVal.ToString("#0.##"), -1);
                                }
                            }


                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.INVALID);
                        qITestResult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run", -1);
                    }
                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.INVALID);
                    qITestResult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run", -1);
                }
                // The sub-result is added to the caller's result in both the phase-found and
                // phase-missing branches.
                itest.AddTest(qITestResult);
            }
            else
            {
                qITestResult.UpdateTestResult(TestResult.INVALID);
                qITestResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                itest.AddTest(qITestResult);
            }
            // Always false; the verdict is only in the sub-result added to itest.
            return retval;
        }
    }
}
