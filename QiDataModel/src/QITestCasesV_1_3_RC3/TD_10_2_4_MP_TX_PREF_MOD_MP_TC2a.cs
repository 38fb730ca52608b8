/*
 * Runs a foreign-object heating test on a power transmitter and grades it by the highest
 * temperature measured. ExecuteTestcase prompts for the probe and spacer setup, then RunFOD calls
 * RunFODtestCase in a loop. Each pass opens a measurement service, configures the tester's coil
 * and load, waits for the FOD start and end messages, and appends that pass's peak temperature to
 * itempvalues. RunFOD uses each pass's duration and detach current to choose between cooling down
 * and retrying at a lower maximum load, or finishing with PASS or WARNING. The messages captured
 * afterwards are stored in qIvalidationhelpers, and ValidateTest checks the power-control packets
 * in them for FOD and quality-factor values.
 */
using AppFrameWork;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_4_MP_TX_PREF_MOD_MP_TC2a : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on every RunFODtestCase pass and appended to TestId, so each pass starts and
        /// stops its own service name.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to zero in both the constructor and ExecuteTestcase, and passed unchanged to
        /// waitforvalidMsgsFOD on every pass.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Holds one peak temperature per pass that had a temperature stream; RunFOD grades on Max
        /// over all of them, so a hot early pass still counts. The list is never cleared, so a
        /// second run on the same instance also includes the earlier peaks.
        /// </summary>
        List<double> itempvalues = new List<double>();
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

        public TD_10_2_4_MP_TX_PREF_MOD_MP_TC2a()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool b_retvalue = false;

            iFWmsgCount = 0;

            //Temperature Data need not to prompt the message while running test cases.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

            DialogResult dlg = System.Windows.Forms.DialogResult.None;
            dlg = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

            // The FOD run and the helper entry happen only when the test is selected and the
            // spacer prompt returns OK; otherwise qIvalidationhelpers stays empty and
            // ValidateTest's index [0] throws into its own catch.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                dlg = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#MP3 coil and RFO#1 then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                if (dlg == System.Windows.Forms.DialogResult.OK)
                {
                    // Clears the skip flag first so that RunFOD does not break out after its first
                    // pass because of an earlier value.
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C temperature limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    // The message snapshot is taken after every retry pass has finished, and this
                    // is the set that ValidateTest examines.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,CoilType.RXCLASS1));
                }
            }

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;

            // Always returns false; the outcome is reported only through TestResultObject.
            return b_retvalue;
        }
        
        /// <summary>
        /// Loops over RunFODtestCase, lowering the maximum load each time power is removed early at
        /// or above 400 mA. Worked example: detach at 700 mA in 300 → cool-down prompt → next pass
        /// at 650 mA; detach at 430 → 380 &lt; 400 → graded. A detach at exactly 400 skips the
        /// cool-down (it is not &gt; 400), but 400 − 50 = 350 &lt; 400, so the run is graded
        /// straight away.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool b_retvalue = false;
            try
            {
                while (true)
                {
                    double TestDuration;
                    double detachCurrent;
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        //TC_10_2_3 Steps # 7
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }

                        // Leaves without writing any result; the method then returns false.
                        if (ModuleHelper.IsSkip_testCase) break;

                        #region AS-16
                        // A duration above zero and below 550 means power was removed within the
                        // test window. A duration of zero (no FOD start message) or one of 550 or
                        // more takes the final else branch.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult dlgr = System.Windows.Forms.DialogResult.None;
                            // The operator cool-down wait is needed only when the detach current
                            // is above 400; otherwise the flow continues as if OK had been
                            // clicked.
                            if (detachCurrent > 400) dlgr = CoolDownFOD(detachCurrent); else dlgr = DialogResult.OK;
                                if (dlgr == System.Windows.Forms.DialogResult.OK)
                                {
                                    // A detach current below 400 (including the -1 that marks an
                                    // idle load) ends the loop with a grade, not a retry.
                                    if (detachCurrent < 400)
                                    {
                                        // Safe to call here because RunFODtestCase adds a value
                                        // before it returns true.
                                        double maxtemp_v = itempvalues.Max();
                                        if(maxtemp_v < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemp_v.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.WARNING);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemp_v.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        return b_retvalue;
                                    }
                                    // Retries with the maximum load 50 mA below the point where
                                    // power was cut; if the result is still 400 or more, the while
                                    // loop runs another pass.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA < 400)
                                    {
                                        double maxtemp_v = itempvalues.Max();
                                        if (maxtemp_v < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemp_v.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.WARNING);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtemp_v.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        return b_retvalue;
                                    }
                                }
                                else
                                {
                                    // Reached when the operator clicks Cancel in the cool-down
                                    // dialog.
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("Test aborted !");
                                    return b_retvalue;
                                }
                        }
                        #endregion
                        else
                        {
                            // The transmitter held power for the full window, or no start/end
                            // timing was found, so the run is graded on the highest peak across
                            // all passes.
                            double max_temp = itempvalues.Max();
                            if(max_temp < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + max_temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.WARNING);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + max_temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return b_retvalue;
                        }
                    }
                    else
                    {
                        // RunFODtestCase returns false only when no temperature stream was
                        // available, so the loop ends with FAIL rather than retrying.
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The log label says ValidateTest although this is RunFOD. Any exception is
                // reported as a run that could not complete.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }

            return b_retvalue;
        }
        

        /// <summary>
        /// Performs one measured pass. It outputs TestDuration and the load current at which power
        /// was removed (detachCurrent), and it returns false only when the temperature stream is
        /// off. The service is stopped at the end on both paths.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool b_retvalue = false;
            TestDuration = 0;
            detachCurrent = 0;

            icount++;
            // The channel list includes TEMPERATURE and TEMPERATURE_LOG because RunFOD grades on
            // the temperature peak.
            List<MeasurementChannels> m_measurements = new List<MeasurementChannels>();
            m_measurements.Add(MeasurementChannels.IOUT);
            m_measurements.Add(MeasurementChannels.VOUT);
            m_measurements.Add(MeasurementChannels.PIN);
            m_measurements.Add(MeasurementChannels.POUT);
            m_measurements.Add(MeasurementChannels.TEMPERATURE);
            m_measurements.Add(MeasurementChannels.TEMPERATURE_LOG);
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), m_measurements, true, 495);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                b_retvalue = true;
                //Remove the Coil from Base Station TC-2a Step 1
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                // The waits between the tester configuration calls keep each command in its set
                // order before the load limits are applied.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.RXCLASS4);
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                // The maximum load comes from RunFOD and drops on every retry; the minimum load
                // stays fixed at 50.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1);
                // Peak tracking is enabled only while messages are awaited, and the peak is read
                // after it is turned off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;   //TC_10_2_3 Step#3
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                // Starts the test before the operator places the coil, so the session is already
                // running when the coil and FOD go onto the base station.
                ObjComm.StartTestCase_V_1_3(1, CoilType.RXCLASS4, SectionID.SECTION11, false, true, null, false, -1);//TC_10_2_3 Steps#6
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);//TC_10_2_3 Steps#2 & 4
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount);//TC_10_2_3 Steps#5
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false; //TC_10_2_3 Step#6
               
                //Record the max temperature value.
                double max_temperature_v = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(max_temperature_v);

                // List.Find returns the first matching message or null, so a missing start or end
                // message shows up as null.
                AssersionMsg tstmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FODENDTEST);
                AssersionMsg cmdmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.FODSTARTTEST);

                if (tstmsg != null && cmdmsg != null)
                {
                    // Duration runs from the stop of the start message to the start of the end
                    // message. The backward scan then takes the last load assertion before the end
                    // message as the detach current; index 0 is never checked.
                    TestDuration = tstmsg.dStartTime - cmdmsg.dStopTime;
                    for (int imgctr = tstmsg.iMsgInd - 1; imgctr > 0; imgctr--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[imgctr].msgType == MsgType.ELOAD_ASSERTION)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[imgctr].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without an end message, detachCurrent keeps the configured maximum unless a
                    // load assertion is found. If the start message is missing too, TestDuration
                    // stays 0.
                    detachCurrent = dmaxcurrent_mA;
                    if (cmdmsg != null)
                    {
                        // Measures from the FOD start to the stop time of the last captured
                        // message, because no end message exists.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - cmdmsg.dStartTime;
                        bool b_isallidle = false;
                        for (int imgctr = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; imgctr > 0; imgctr--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[imgctr].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[imgctr].EloadValue;
                                // Only the most recent load assertion decides the idle state; its
                                // mode being OFF marks the load as idle.
                                if (ObjComm.m_StrmSrv.FWAserMsgList[imgctr].eloadMode == EloadMode.OFF) b_isallidle = true; else b_isallidle = false;
                                break;
                            }
                        }

                        //Test case duration is more than test case internal timer values. Ex: Max Ping duration is 30sec and timer value is 20sec)
                        if(b_isallidle)
                        {
                            // Marks an idle load: RunFOD then sees -1 < 400 and grades the run
                            // instead of retrying, and the lowered dmaxcurrent_mA triggers the
                            // padding wait below.
                            detachCurrent = -1;
                            dmaxcurrent_mA= -1;
                        }
                    }
                }

                // The non-short-circuit & evaluates both sides, and b_retvalue is always true
                // inside this branch. Only the low-load pass waits out the rest of the window.
                if (dmaxcurrent_mA < 400 & b_retvalue) 
                {
                        if(TestDuration < 550)
                        {
                            // Pads the pass to the 550 limit. Example: a duration of 300 gives twt
                            // = 250, which is passed as 250 × 1000 = 250000.
                            int twt = 550 - (int)TestDuration;
                            ObjComm.WaitFor(twt * 1000);
                        }
                }
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                b_retvalue = false;
            }

            // Uses the same name as Start_Service, and it runs whether or not the temperature
            // stream was enabled.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);

            return b_retvalue;
        }

        /// <summary>
        /// Prepares the thermomux and waits until the operator confirms the FOD has cooled to
        /// ambient. It returns OK to continue retrying, or Cancel, which RunFOD records as an
        /// aborted FAIL.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dlg = System.Windows.Forms.DialogResult.Cancel;
            
            // Nothing changes the flag between these two checks, so exactly one of them acts: the
            // thermomux is closed if temperature data is on, and configured for channels 1 and 2
            // if it is off.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.CloseThermoMux();
            //Recnfigure Thermomux to collect the temperature data
            if(!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });

            dlg = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Asterisk);

            // The thermomux is closed after the dialog whatever the operator chose.
            ObjComm.objTester.CloseThermoMux();
            return dlg;
        }
        
        /// <summary>
        /// Validates only the first helper entry. Any exception, including one from an empty helper
        /// list, is logged and swallowed, and the method always returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool b_retvalue = false;
            try
            {
                //Validate Receive Data Packets
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);
            }
            catch (System.Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " -> ValidateTest()" + ex);
            }
            return b_retvalue;
        }

        /// <summary>
        /// Messages are read from qIvalidationhelpers[0], while the phase data comes from the
        /// qIvalidationhelper argument; the outcome goes into itest, and the method always returns
        /// false.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool b_retvalue = false;
            //PTx#2a Message Exchanges
            List<QIMsg> qImsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult Test2_sub_1_res = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            // Default-constructed; only its Quality_factor is used, as the base for the expected
            // decoded values.
            QIProtocolTimeParams iparams = new QIProtocolTimeParams();

            //qIValidationhelper msgs
            if (qImsgs.Count > 0)
            {
                // Finds the power negotiation phase; a null result means the negotiation phase was
                // never reached, and that is recorded as FAIL.
                QIPhaseControl pq_pm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_NEG_PHASE, 0, 0);
                if (pq_pm != null)
                {
                    List<QIMsg> qMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(pq_pm.qIMsgs, MsgType.POWER_CONTROL_CONTINUITY);
                    if (qMsgs.Count > 0)
                    {
                       foreach (QIMsg qImsg in qMsgs)
                       {
                            // Each continuity packet is checked in turn, and every packet with
                            // FOD_USE 0 or 1 calls UpdateTestResult again; a packet with any other
                            // value, or none, changes nothing.
                            QIMsgElement el_FOD = ObjComm.objhelper.GetQIdecodedElement(qImsg.iMsgElements, MsgDecodedEnum.FOD_USE);
                            if (el_FOD != null && el_FOD.DecodedVal == 0)
                            {
                              QIMsgElement el_qf = ObjComm.objhelper.GetQIdecodedElement(qImsg.iMsgElements, MsgDecodedEnum.QUALITY_FACTOR);
                              // With FOD_USE 0 the expected value is Quality_factor less a tenth
                              // of it. A missing element makes el_qf?.DecodedVal null, which is
                              // never equal to the expected value, so the packet fails.
                              if (el_qf?.DecodedVal != (iparams.Quality_factor - iparams.Quality_factor * 10 / 100)) Test2_sub_1_res.UpdateTestResult(TestResult.FAIL); else Test2_sub_1_res.UpdateTestResult(TestResult.PASS);
                              Test2_sub_1_res.UpdateTestDesc("Tester set FOD/QF value to " + el_qf?.DecodedVal.ToString("#0.##"));
                              }
                              else
                              {
                                   if (el_FOD?.DecodedVal == 1)
                                      {
                                        QIMsgElement el_rf = ObjComm.objhelper.GetQIdecodedElement(qImsg.iMsgElements, MsgDecodedEnum.QUALITY_FACTOR);
                                        // With FOD_USE 1 the expected value is Quality_factor plus
                                        // two percent of it; a missing element fails in the same
                                        // way through the null comparison.
                                        if (el_rf?.DecodedVal != (iparams.Quality_factor + iparams.Quality_factor * 2 / 100)) Test2_sub_1_res.UpdateTestResult(TestResult.FAIL); else Test2_sub_1_res.UpdateTestResult(TestResult.PASS);
                                        Test2_sub_1_res.UpdateTestDesc("Tester set FOD/RF value to " + el_rf?.DecodedVal.ToString("#0.##"));
                                      }
                               }
                        }
                    }
                    else
                    {
                        Test2_sub_1_res.UpdateTestResult(TestResult.FAIL);
                        Test2_sub_1_res.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    Test2_sub_1_res.UpdateTestResult(TestResult.FAIL);
                    Test2_sub_1_res.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The sub-result is added once, after all packets have been checked, so it carries
                // the description from the last packet that matched.
                itest.AddTest(Test2_sub_1_res);
            }
            else
            {
                Test2_sub_1_res.UpdateTestResult(TestResult.FAIL);
                Test2_sub_1_res.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(Test2_sub_1_res);
            }
            return b_retvalue;
        }

    }
}
