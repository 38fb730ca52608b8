/*
 * Runs a foreign-object heating test with a high-power test coil and then checks the FOD packets
 * the tester sent. ExecuteTestcase has the operator wire the thermomux and place the object.
 * RunFOD then steps RunFODtestCase down from 1000 mA in 50 mA steps until the cut-off drops below
 * 400 mA, grades the highest recorded temperature and stores ObjComm's captured messages in
 * qIvalidationhelpers. ValidateTest later takes the first stored helper, finds the negotiation
 * phase and compares each FOD packet's quality-factor value with a limit derived from
 * QIProtocolTimeParams. No skip or force-stop flag is read during the attempts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// This Test case shall be used To execute below Test case IDs
    /// 1. TD_10_2_4_MP_TX_PREF_MOD_MP_TC6a -> (MP_XTest6a)
    /// </summary>
    public class TD_10_2_4_MP_TX_PREF_MOD_MP_TC6a : iTestCase
    {
        #region PrivateVariables
        /// <summary>
        /// Tester communication object fetched in the constructor; sessions, tester settings,
        /// captured messages and the decoding helper used in validation all come from it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Attempt counter appended to the test ID, giving each streaming session its own start and
        /// stop name.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Message count passed to waitforvalidMsgsFOD, reset in the constructor and at the start
        /// of each run.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak temperature per attempt, appended by RunFODtestCase and reduced with Max() by
        /// RunFOD; nothing here clears it between runs of one instance.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        #endregion

        #region PublicVariables

        /// <summary>
        /// Gives TestCaseDetails represented by the implementing instance.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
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

        #endregion

        #region Constructor
        public TD_10_2_4_MP_TX_PREF_MOD_MP_TC6a()
        {
            iFWmsgCount = 0;

            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region PublicMethods

        /// <summary>
        /// Run the Test
        /// </summary>
        /// <returns>It will return "bool"type</returns>
        public bool ExecuteTestcase()
        {
            bool _blnreturn = false;
            iFWmsgCount = 0;

            // Turned on for the duration of the run and off again before returning.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

            #region IDT is placed in Base station
            DialogResult msgresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

            // An unselected test case only toggles the temperature flag, and no validation helper
            // is added.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                //This Message is to let Operator know that the FOD is to be placed between coil and Base Station
                msgresult = FWAppObj.FWHost.ShowMessage("Please place RFO#3 in between TPR#MP3 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (msgresult == DialogResult.OK)
                {
                    // Clear user abort attempt flag so that the testcase can run successfully.
                    ModuleHelper.IsSkip_testCase = false;

                    // Starts the stepping at 1000 mA with a 60 °C limit; RunFOD writes its verdict
                    // into the test result object.
                    RunFOD(1000, testCase.TestResultObject, 60);

                    // Stores the captured messages as the first validation helper; ValidateTest()
                    // reads index 0, so when this line is not reached its indexer throws inside
                    // the try and the error is only logged.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TEST_COIL_1));
                }
            }
            #endregion

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;

            return _blnreturn;
        }

        /// <summary>
        /// Run the FOD Test
        /// 1. Induce FOD Temperature upto 400 mA
        /// 2. If Temperature doesn't reach 400 mA then lower the current by 50 mA.
        /// </summary>
        /// <param name="dmaxcurrent_mA">Input Current to start test.</param>
        /// <param name="qITestResult">Test Result to update track test results.</param>
        /// <param name="maxtemp"></param>
        /// <returns></returns>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bret = false;
            try
            {
                // Each pass is one attempt; the loop ends through a return, a failed attempt or an
                // exception.
                while (true)
                {
                    double TestDuration = 0;
                    double ocuurentdetachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out ocuurentdetachCurrent))
                    {
                        // A duration strictly between 0 and 550 lets the cut-off drive another
                        // step; any other duration grades immediately in the else branch.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult testapplyresult = DialogResult.None;
                            // Above 400 mA another attempt follows, so the operator confirms
                            // cool-down first, and Cancel aborts; at or below 400 mA the prompt is
                            // skipped.
                            if (ocuurentdetachCurrent > 400)
                                testapplyresult = CoolDownFOD(ocuurentdetachCurrent);
                            else
                                testapplyresult = DialogResult.OK;
                            if (testapplyresult == DialogResult.OK)
                            {
                                // A cut-off under 400 mA is graded at once; exactly 400 falls
                                // through to the step-down below.
                                if (ocuurentdetachCurrent < 400)
                                {
                                    var maxtemperature = itempvalues.Max();
                                    //Test Pass case.
                                    if (maxtemperature < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    return bret;
                                }

                                // Next attempt is 50 mA below the cut-off: 800 gives 750 and
                                // another attempt, while 420 gives 370 and 400 gives 350, both
                                // under 400, so the run is graded instead of repeated.
                                dmaxcurrent_mA = (int)(ocuurentdetachCurrent - 50);
                                if (dmaxcurrent_mA < 400)
                                {
                                    var maxtemperature = itempvalues.Max();
                                    //Test Pass case.
                                    if (maxtemperature < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    return bret;
                                }
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.ABORT);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return bret;
                            }
                        }
                        else
                        {
                            // Outside the window the recorded peaks are graded immediately, using
                            // 60 as the pass threshold.
                            var maxtemperature = itempvalues.Max();
                            if (maxtemperature < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemperature.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            return bret;
                        }
                    }
                    else
                    {
                        // Here a false return only means the temperature stream was not available
                        // for the attempt.
                        qITestResult.UpdateTestResult(TestResult.ABORT);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; any result written before the failure is left as it
                // was.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bret;
        }

        /// <summary>
        /// Run FOD Test for defined current (ImaxLoad_mA) and Min. load is 50 mA
        /// </summary>
        /// <param name="dmaxcurrent_mA">Max. Load current to initiate FOD Test.</param>
        /// <param name="TestDuration">Test duration</param>
        /// <param name="detachCurrent"></param>
        /// <returns></returns>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            // Returns whether an attempt ran; the temperature stream is the only gate, with no
            // skip or force-stop checks.
            bool isTestRun = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount += 1;

            List<MeasurementChannels> measurementChannels = new List<MeasurementChannels>() { MeasurementChannels.ChA_Inp_Current_Rx, MeasurementChannels.ChB_Inp_Voltage_Rx, MeasurementChannels.ChC_Out_Voltage_Tx, MeasurementChannels.ChD_Inp_Power_Tx, MeasurementChannels.ChL_Ambient_Temp_1, MeasurementChannels.ChM_FOD_Temp_1
                };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), measurementChannels, true, 495);
            // Without the stream, detachCurrent echoes the requested current and false is
            // returned.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                isTestRun = true;
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                // The high-power test coil is selected both here and in the StartTestCase_V_1_3
                // call below.
                ObjComm.objTester.CoilSelection(CoilType.TEST_COIL_HPP_1_HR_EXT);
                System.Threading.Thread.Sleep(20);
                // Reference Q factor, resonance frequency and received-power offset are configured
                // for this coil before the load limits are set.
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                // The maximum load is the current under test; the minimum is fixed at 50 mA.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Maximum-temperature tracking covers the span from configuration to the end of
                // the wait; MaxTemperatureValue is read right after it is disabled.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.TEST_COIL_HPP_1_HR_EXT, SectionID.FOD_0, false, true, null, false, -1);

                //This Message is to let Operator know that FOD placed along with coil
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                //This wait function shall be used to wait for Rd_Q_1_Done 550 s
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                var tempvalue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(tempvalue);
                // Each Find returns the first matching assertion, or null when the capture lacks
                // one.
                AssersionMsg startsignal = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Start_Power_Transfer);
                AssersionMsg endsignal = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Charge_Complete);
                //Calculate Test duration
                if ((startsignal != null) && (endsignal != null))
                {
                    TestDuration = startsignal.dStartTime - endsignal.dStopTime;

                    // Walks backward from just before the start-of-transfer message to the nearest
                    // extended test-mode assertion; its EloadValue is the cut-off current.
                    for (int j = startsignal.iMsgInd - 1; j > 0; j--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.EXTENEDED_TESTMODE_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Default cut-off is the requested current; without an end signal TestDuration
                    // stays 0 and RunFOD grades immediately.
                    detachCurrent = dmaxcurrent_mA;
                    //Reaching Tp timeout, continue the Reaching Temperature Test.
                    if (endsignal != null)
                    {
                        // Duration from the charge-complete signal's start to the stop time of the
                        // last captured message.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - endsignal.dStartTime;

                        bool eload_constant = false;
                        for (int j = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; j > 0; j--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.EXTENEDED_TESTMODE_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[j].eloadMode == EloadMode.ET)
                                    eload_constant = true;
                                else
                                    eload_constant = false;
                                break;
                            }
                        }

                        // An ET-mode load on the last assertion sets both values to -1, which
                        // forces the wait below and makes RunFOD grade rather than step down.
                        if (eload_constant)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
                // Compares the requested current, not the cut-off, so the 1000 mA first attempt
                // never waits here; a later attempt at 350 with duration 450 gives
                // WaitFor(100000).
                if ((dmaxcurrent_mA < 400) && isTestRun)
                {
                    //if TestDuration == 0, means test has not run properly. So wait for 550 s till end of test. do wait for this minus test duration
                    if (TestDuration < 550)
                    {
                        var diff = 550 - (int)TestDuration;
                        ObjComm.WaitFor(diff * 1000);
                    }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                isTestRun = false;
            }
            // The session is stopped on both paths, under the same name it was started with.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return isTestRun;
        }

        /// <summary>
        /// Show User Message to remove the FOD
        /// </summary>
        /// <returns></returns>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            // Cancel is the default; only OK lets RunFOD continue stepping down.
            DialogResult result = DialogResult.Cancel;
            // Both checks read the same flag, so only one runs: close the thermomux when
            // temperature data is on, configure channels 1 and 2 when it is off.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });
            //This Message is to let Operator know that FOD removed and wait for sometime
            result = ObjComm.ShowMessageFODTestCases(
                "Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine +
                ""
                , ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            // The thermomux is closed after the prompt in every case.
            ObjComm.objTester.CloseThermoMux();
            return result;
        }

        /// <summary>
        /// Validate the Received QI packets and update TestResult.
        /// </summary>
        /// <returns>It will return "bool"type</returns>
        public bool ValidateTest()
        {
            bool _blnreturn = false;
            try
            {
                // Checks the first stored helper and adds its sub-result to the test case's result
                // object.
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return _blnreturn;
        }

        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool _blnreturn = false;
            // Messages come from the first stored helper, while the argument supplies the phase
            // control.
            List<QIMsg> QIMsgs = qIvalidationhelpers[0].qIMsgs;
            // A separate sub-result is built and attached to itest on both branches of the
            // message-count check.
            QITestResult _testresult = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            // Default protocol parameters supply the Quality_factor from which both limits are
            // derived.
            QIProtocolTimeParams _timeparm = new QIProtocolTimeParams();
            if (QIMsgs.Count > 0)
            {
                // Looks up the negotiation phase entered after the EICD was sent; null means the
                // base station never reached it.
                QIPhaseControl phasetemp = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PHASE_NEGO_EICD_SENT, 0, 0);
                if (phasetemp != null)
                {
                    // Only FOD packets inside that phase are checked; an empty list aborts the
                    // sub-result.
                    List<QIMsg> Msgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(phasetemp.qIMsgs, MsgType.FOREIGN_OBJECT_DETECTION_MSG);
                    if (Msgs.Count > 0)
                    {
                        foreach (var item in Msgs)
                        {
                            // The TESTERMODE value picks the limit; packets where it is missing or
                            // neither 0 nor 1 leave the result untouched.
                            QIMsgElement iMsgElement = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.TESTERMODE);
                            if (iMsgElement != null && iMsgElement.DecodedVal == 0)
                            {
                                QIMsgElement QF_Coilvalue = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.Q_FACTOR_COIL_VALUE);
                                // Mode 0 expects the quality factor lowered by 10 %: a
                                // Quality_factor of 100 gives 90. The match must be exact, and a
                                // missing coil value compares as unequal and fails.
                                double spec = _timeparm.Quality_factor - ((_timeparm.Quality_factor * 10) / 100);
                                if (QF_Coilvalue?.DecodedVal != spec)
                                    _testresult.UpdateTestResult(TestResult.FAIL);
                                else
                                    _testresult.UpdateTestResult(TestResult.PASS);
                                // If the coil element is missing the whole ?. chain yields null,
                                // and the text ends after "to ".
                                _testresult.UpdateTestDesc("Tester set FOD/QF value to " + QF_Coilvalue?.DecodedVal.ToString("#0.##"));
                            }
                            else if (iMsgElement != null && iMsgElement.DecodedVal == 1)
                            {
                                QIMsgElement QF_Coilvalue = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.Q_FACTOR_COIL_VALUE);
                                // Mode 1 expects it raised by 2 %: a Quality_factor of 100 gives
                                // 102; each matching packet calls UpdateTestResult and
                                // UpdateTestDesc in turn.
                                double spec = _timeparm.Quality_factor + ((_timeparm.Quality_factor * 2) / 100);
                                if (QF_Coilvalue?.DecodedVal != spec)
                                    _testresult.UpdateTestResult(TestResult.FAIL);
                                else
                                    _testresult.UpdateTestResult(TestResult.PASS);
                                _testresult.UpdateTestDesc("Tester set FOD/RF value to " + QF_Coilvalue?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        _testresult.UpdateTestResult(TestResult.ABORT);
                        _testresult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }


                }
                else
                {
                    // No negotiation phase means no packets can be checked, so the sub-result is
                    // ABORT.
                    _testresult.UpdateTestResult(TestResult.ABORT);
                    _testresult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // Added only after the phase and packet checks, so it carries whatever the last
                // update set.
                itest.AddTest(_testresult);
            }
            else
            {
                // An empty capture skips all phase checks and is reported as ABORT.
                _testresult.UpdateTestResult(TestResult.ABORT);
                _testresult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(_testresult);
            }
            return _blnreturn;
        }

        #endregion
    }
}
