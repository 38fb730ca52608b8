/*
 * Runs a thermal foreign-object test on a base station and records pass or fail against a maximum
 * temperature. ExecuteTestcase prompts the operator about the thermomux probes, then calls RunFOD,
 * which calls RunFODtestCase in a loop. Each round runs one power session at a set maximum load
 * current and records the session's peak temperature. After an early power cutoff at 400 mA or
 * more, RunFOD calls CoolDownFOD and retries 50 mA below the cutoff. The loop ends when the
 * current falls under 400 mA or a session runs its full length, and the highest recorded peak is
 * then judged. The captured messages are stored for ValidateTest, which reads the first stored
 * helper.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using static AppFrameWork.FWAppObj;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_3_MP_TX_PREF_MOD_MP_TC1 : iTestCase
    {
        #region Public properties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        #region Private properties

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Counts rounds over the object's life; it is appended to the test id so that each
        /// streaming session gets its own name.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to zero before each run and passed to waitforvalidMsgsFOD in every round.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Holds one peak temperature per successful round and is never cleared, so the max taken
        /// in RunFOD covers every round this instance has run.
        /// </summary>
        List<double> itempvalues = new List<double>();
        #endregion

        #region Public Constructors
        /// <summary>
        /// Gets the shared tester communication object through GetTesterCommCfgObject and starts
        /// with an empty helper list, so ExecuteTestcase must add a helper before ValidateTest can
        /// index it.
        /// </summary>
        public TD_10_2_3_MP_TX_PREF_MOD_MP_TC1()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        /// <summary>
        /// The pass or fail outcome is written into testCase.TestResultObject; the returned flag
        /// stays false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;

            iFWmsgCount = 0;
            // Temperature streaming stays on for the whole run and is switched off before
            // returning; CoolDownFOD also checks this flag.
            FWHost.RTDataManager.TemperatureDataEnabled = true;
            var Resultcheck = FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // If the test is not selected, only the probe prompt and the flag toggling happen, and
            // no helper is added.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                Resultcheck = FWHost.ShowMessage("Please place RFO#1 in between TPR#7 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (Resultcheck == DialogResult.OK)
                {
                    // Clears any skip flag left over from earlier, because RunFOD leaves its loop
                    // as soon as this flag is set.
                    ModuleHelper.IsSkip_testCase = false;
                    RunFOD(1000, testCase.TestResultObject,60);
                    // Captures the messages from the finished run so that ValidateTest can later
                    // check them through qIvalidationhelpers[0].
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.FTT));
                }
            }
            FWHost.RTDataManager.TemperatureDataEnabled = false;
            return result;
        }

        /// <summary>
        /// Retries until a round gives a verdict; the result goes into qITestResult and the return
        /// value is false on every path. For example, a cutoff after 300 of the 550 limit at 620 mA
        /// calls CoolDownFOD and, on OK, retries with a limit of 570 mA. A later cutoff at 430 mA
        /// sets the limit to 380, which is under 400, so the temperature is judged without another
        /// round.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult,int maxtemp)
        {
            bool result = false;
            try
            {
                while (true)
                {
                    double time = 0, cuurnetValue = 0;
                    // A false return means the temperature stream was not running, and the loop
                    // ends with a setup failure.
                    if (RunFODtestCase(dmaxcurrent_mA, out time, out cuurnetValue))
                    {
                        if (ModuleHelper.ForceStoptestCase == true)
                        {
                            qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        if (ModuleHelper.IsSkip_testCase == true)
                        {
                            break;
                        }
                        // A duration strictly between 0 and 550 counts as an early cutoff. A zero
                        // duration, which happens when no start message was found, or one of 550
                        // or more is judged directly in the else branch.
                        if (time > 0 && time < 550)
                        {
                            System.Windows.Forms.DialogResult dialog = System.Windows.Forms.DialogResult.None;
                            // Only cutoffs above 400 mA ask the operator to cool the object. A
                            // cutoff of exactly 400 skips that prompt, then falls to the branch
                            // below, where 400 − 50 = 350 ends the test.
                            if (cuurnetValue > 400)
                                dialog = CoolDownFOD(cuurnetValue);
                            else dialog = System.Windows.Forms.DialogResult.OK;

                            if (dialog == System.Windows.Forms.DialogResult.OK)
                            {
                                // Covers a detach current below 400, which includes the −1 that
                                // RunFODtestCase reports for a constant-current load.
                                if (cuurnetValue < 400)
                                {
                                    // Max cannot meet an empty list here, because a successful
                                    // RunFODtestCase always adds a peak before returning true.
                                    var temp = itempvalues.Max();

                                    if (temp < maxtemp)
                                    {
                                       
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + temp.ToString("##.###") + " °C, Spec Limit is [ <"+maxtemp.ToString()+" °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FailWithDebug);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return result;
                                }
                                else
                                {
                                    // Retries with 50 mA less than the observed cutoff. If the
                                    // result is still 400 or more, the loop runs another round
                                    // with it.
                                    dmaxcurrent_mA = (int)cuurnetValue - 50;
                                    if (dmaxcurrent_mA < 400)
                                    {
                                        var temp = itempvalues.Max();

                                        if (temp < maxtemp)
                                        {
                                            
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FailWithDebug);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        return result;
                                    }
                                }
                            }
                            else
                            {
                                // Any answer other than OK from the cool-down prompt, such as
                                // Cancel, aborts the test instead of retrying.
                                qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return result;
                            }
                        }
                        else
                        {
                            var temp = itempvalues.Max();

                            if (temp < maxtemp)
                            {
                               
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FailWithDebug);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return result;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                }


            }
            catch (Exception ex)
            {
                // Any exception in the loop is logged and the test is marked failed without debug
                // data.
                FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return result;
        }


        /// <summary>
        /// Runs one streaming session with the given maximum load current. It reports how long
        /// power was delivered and the load current at the last matching assertion message before
        /// the stop, or the maximum current when none is found. It returns true only if the
        /// temperature stream was enabled, and the service is stopped in both branches.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool result = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount = icount + 1;
            // Channels are passed to Start_Service for streaming this round.
            var selectChannels = new List<MeasurementChannels>() { MeasurementChannels.DetailedRsens, MeasurementChannels.VRECT,MeasurementChannels.VOUT, MeasurementChannels.IRECT, MeasurementChannels.Uncorrected_Die_Temp, MeasurementChannels.Uncorrected_ExtTemp1};
            // Resetting before the session starts keeps data and the temperature peak from earlier
            // rounds out of this one.
            FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId+icount.ToString(), selectChannels, true, 495);
            if (FWHost.RTDataManager.TemperatureStreamEnable)
            {
                result = true;
                FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.TPR_7);
                System.Threading.Thread.Sleep(20);
                // The tester is set to the TPR_7 coil with reference Q factor 10, a maximum load
                // of dmaxcurrent_mA, and a minimum load of 50 mA at 1 W.
                ObjComm.objTester.ConfigureRefQ_Factor(true, refQfactor: 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.ConfigureMaximumLoad(minsendpocurrent: dmaxcurrent_mA, minsendpowver: 1);
                ObjComm.objTester.ConfigureMinimumLoad(I_init_mA: 50, P_rx_init_W: 1);

                // Peak tracking is on only between session start and the wait below, so the value
                // read after it reflects this session.
                FWHost.RTDataManager.EnableTempMaxValue = true;

                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;

                ObjComm.StartTestCase_V_1_3(1, CoilType.TPR_7, SectionID.WPC_Qi_Sup_10, false,true);
                FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);

               // Blocks until the FOD messages arrive, passing 10 and 550 along with the message
               // count.
               ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount);

                FWHost.RTDataManager.EnableTempMaxValue = false;
                var temp = FWHost.RTDataManager.MaxTemperatureValue;

                itempvalues.Add(temp);
                var lstAsertionmsgStop = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestStopped);
                var lstAsertionmsgStart = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TestStarted);



                // With both start and stop assertions, the duration runs from the start message's
                // stop time to the stop message's start time. The scan then walks back from the
                // message before the stop, down to index 1, for the latest message of type 0xFF4
                // and takes its load value.
                if ((lstAsertionmsgStop != null) && (lstAsertionmsgStart != null))
                {
                    TestDuration = (lstAsertionmsgStop.dStartTime - lstAsertionmsgStart.dStopTime);
                    for (int i = lstAsertionmsgStop.iMsgInd - 1; i > 0; i--)
                    {
                        if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == 0xFF4)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a stop assertion, the configured maximum current is the default. If
                    // a start exists, the duration runs up to the last captured message, and the
                    // newest message of type 0xFF4 supplies the load value.
                    detachCurrent = dmaxcurrent_mA;
                    if ((lstAsertionmsgStart != null))
                    {
                        TestDuration = (ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - lstAsertionmsgStart.dStartTime);
                        bool eLoadmode = false;
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                        {
                            if ((int)ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == 0xFF4)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ConstantCurrent)
                                    eLoadmode = true;
                                else
                                    eLoadmode = false;
                                break;
                            }
                        }
                        // A constant-current load mode sets both the detach current and the local
                        // limit to −1. RunFOD then treats the round as under 400, and the padding
                        // wait below applies.
                        if (eLoadmode == true)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }
                // When the round ends the test, meaning a limit under 400, any time short of 550
                // is waited out. The remainder is multiplied by 1000; for example, a duration of
                // 300.7 gives 550 − 300 = 250, so WaitFor is called with 250000.
                if ((dmaxcurrent_mA < 400))
                {
                    if (TestDuration < 550)
                    {
                        var waittime = 550 - (int)TestDuration;
                        ObjComm.WaitFor(waittime * 1000, null);
                    }
                }

            }
            else
            {
                // No temperature stream means no session data, so only the current is echoed back
                // and the caller reports a setup failure.
                detachCurrent = dmaxcurrent_mA;
                result = false;
            }
            ObjComm.Stop_Service(testCase.TestId+icount.ToString());


            return result;

        }

        /// <summary>
        /// If temperature data is enabled, the thermomux is closed first. If the flag is clear
        /// after that, channels 1 and 2 are set up again. The operator then waits for the object to
        /// reach ambient temperature and confirms, and the thermomux is closed again. OK lets
        /// RunFOD retry at a lower current.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult checkresult = DialogResult.Cancel;
            if (FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            if (!FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 });
            checkresult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            ObjComm.objTester.CloseThermoMux();
            return checkresult;
        }
        /// <summary>
        /// Checks the messages stored by ExecuteTestcase and fails with an IndexOutOfRange
        /// exception, which is logged, if no helper was added. The return value is always false.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            try
            {
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);
            }
            catch (Exception ex)
            {
                FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return result;
        }

        /// <summary>
        /// The packet count check reads qIvalidationhelpers[0], while the phase lookup uses the
        /// helper passed in. The sub-result is added to itest in both the empty and non-empty
        /// cases.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool result = false;
            var qipacketList = qIvalidationhelpers[0].qIMsgs;
            QITestResult qITestResult = new QITestResult("TD_10_2_3 : Verify FOD data packets");
            QIProtocolTimeParams objtimer = new QIProtocolTimeParams();
            if (qipacketList.Count > 0)
            {
                var NegoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (NegoPhase != null)
                {
                    var qimsglist = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(NegoPhase.qIMsgs, MsgType.SpecificRequest);
                    if (qimsglist.Count > 0)
                    {
                        // Each specific-request packet whose measurement duration decodes to 0 or
                        // 1 updates the same sub-result, so the last such packet decides it.
                        // Packets with other or missing durations leave it as it is.
                        foreach (var item in qimsglist)
                        {
                            var sleeptime = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.Duration_of_each_FOD_meaurement_Measured_in_100_ms_LSB);

                            if (sleeptime?.DecodedVal == 0)
                            {
                                var result1 = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.Q_Factor);

                                // Duration 0 expects the Q factor to be 10 percent below
                                // Quality_factor. For a Quality_factor of 100, that is 100 −
                                // 1000/100 = 90.
                                if (result1?.DecodedVal == (objtimer.Quality_factor - ((objtimer.Quality_factor * 10) / 100)))
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                else
                                    qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                                qITestResult.UpdateTestDesc("Tester set FOD/QF value to " + result1?.DecodedVal.ToString("#0.##"));
                            }
                            else if (sleeptime?.DecodedVal == 1)
                            {
                                var result1 = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.Q_Factor);
                                // Duration 1 expects the Q factor to be 2 percent above
                                // Quality_factor. For a Quality_factor of 100, that is 100 +
                                // 200/100 = 102.
                                if (result1?.DecodedVal == (objtimer.Quality_factor + ((objtimer.Quality_factor * 2) / 100)))
                                    qITestResult.UpdateTestResult(TestResult.PASS);
                                else
                                    qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                                qITestResult.UpdateTestDesc("Tester set FOD/RF value to " + result1?.DecodedVal.ToString("#0.##"));

                            }
                        }
                    }
                    else
                    {
                        // A negotiation phase with no specific-request packets means the tester
                        // never sent the FOD packets.
                        qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                        qITestResult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");

                    }
                }
                else
                {
                    qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                    qITestResult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(qITestResult);
            }
            else
            {
                qITestResult.UpdateTestResult(TestResult.FailWithNoDebug);
                qITestResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qITestResult);
            }
            return result;
        }





    }
}
