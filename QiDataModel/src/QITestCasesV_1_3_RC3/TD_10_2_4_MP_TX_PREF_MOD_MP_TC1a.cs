/*
 * Runs a thermal foreign-object-detection test on tester coil MP3, then checks the FOD packets the
 * tester sent. ExecuteTestcase walks the operator through setup and calls RunFOD. RunFOD calls
 * RunFODtestCase repeatedly with a maximum load current, lowering it after each early power cut,
 * until a run gives a temperature verdict. CoolDownFOD pauses between runs while the object cools.
 * The captured messages are stored in qIvalidationhelpers so that ValidateTest can later compare
 * each FOD packet's quality-factor value with an expected offset, and the fields icount and
 * itempvalues carry over between runs.
 */
#region NameSpaces

using AppFrameWork;
// PRQA S 3219 EOF
// PRQA S 2360 EOF
//-V:MessageBox:1071
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
// PRQA S 3219 EOF
// PRQA S 2360 EOF
#endregion

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_4_MP_TX_PREF_MOD_MP_TC1a : iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or either ValidateTest runs, since they read its
        /// TestResultObject and TestId without a null check.
        /// </summary>
        public TestCaseDetails testCase
        { 
            get 
            {
                return testObj;
            }
            set 
            {
                testObj = value ;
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
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on every RunFODtestCase call and appended to the test id, so each run starts
        /// and stops its own stream service name; it is never reset, so a second ExecuteTestcase on
        /// the same instance continues the numbering.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to zero in the constructor and at the start of ExecuteTestcase, then passed
        /// unchanged to waitforvalidMsgsFOD.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Holds one maximum temperature per run that had a temperature stream, appended by
        /// RunFODtestCase; RunFOD takes the maximum over every entry, so a hot early run still
        /// decides the verdict, and the list is never cleared.
        /// </summary>
        List<double> itempvalues = new List<double>();
        public TD_10_2_4_MP_TX_PREF_MOD_MP_TC1a()
        {
            iFWmsgCount = 0;
             // The helper list starts empty, so ValidateTest has nothing to index until
             // ExecuteTestcase has added a helper.
             m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Temperature streaming is enabled for the whole sequence and switched off again at the
        /// end; if the test is not selected or the placement prompt is not answered with OK, no
        /// validation helper is added. The returned flag stays false; the outcome is written to
        /// testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blRet = false;
            iFWmsgCount = 0;

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            DialogResult resresper = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

            if(testCase.TestResultObject.m_IsSelected)
            {
                resresper = FWAppObj.FWHost.ShowMessage("Please place RFO#1 in between TPR#MP3 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                if (resresper == DialogResult.OK)
                {
                    // Cleared before the run so that RunFOD only breaks out on a skip requested
                    // during this run.
                    ModuleHelper.IsSkip_testCase = false;

                    // 1250 mA is the first maximum load and 60 °C the temperature limit for the
                    // pass check.
                    RunFOD(1250, testCase.TestResultObject, 60);

                    // Captures the messages gathered during the runs for ValidateTest, which reads
                    // only the first helper in the list.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP0));

                }

            }

            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return blRet;
        }
        #region Test Functions
        /// <summary>
        /// Loops until a run yields a verdict. When the transmitter cut power after 0 and before
        /// 550 from load-on at more than 400 mA, the operator cools the object and the next maximum
        /// load becomes the detach current minus 50. Example: a 1250 mA run detaching at 900 mA
        /// leads to cool-down and a next run at 850 mA; a detach at 420 mA gives 370 mA, which is
        /// below 400, so the temperature verdict is written at once.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool blret = false;
        

            try
            {

                    while (true)
                    {
                        double detchcurrent = 0;
                        double testduration = 0;

                        // A false result means no temperature stream was available; the else
                        // branch records FAIL and leaves the loop.
                        if (RunFODtestCase(dmaxcurrent_mA, out testduration, out detchcurrent))
                        {
                            // Force-stop and skip flags are only checked after a run completes.
                            if (ModuleHelper.ForceStoptestCase)
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("unable to run complete Test case.");
                                return false;
                            }
                            else if (ModuleHelper.IsSkip_testCase)
                            {
                                break;
                            }

                            // A duration of zero or below (no usable load-on message) or of 550 or
                            // more skips the retry logic and goes straight to the temperature
                            // verdict in the else branch.
                            if (testduration > 0 && testduration < 550)
                            {

                                DialogResult result=DialogResult.None ;

                                // Exactly 400 mA skips the cool-down prompt but still reaches the
                                // else branch below, lowering the limit to 350 mA and ending with
                                // a verdict.
                                if (detchcurrent > 400)
                                    result = CoolDownFOD(detchcurrent);
                                else
                                    result = DialogResult.OK; 
                                
                                if (result == DialogResult.OK)
                                {
                                    // Covers the -1 returned for a constant-voltage alert, the 0
                                    // left when no alert was found, and any detach current under
                                    // 400 mA; in each case the recorded temperatures decide.
                                    if (detchcurrent < 400)
                                    {
                                        // itempvalues is non-empty here because RunFODtestCase
                                        // appends a value on every call that returns true.
                                        double celciurise = itempvalues.Max();

                                        if (celciurise < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + celciurise.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]" );
                                        }
                                        else
                                        {
                                            // At or above the limit the result is FAIL_OVERRIDE
                                            // rather than FAIL.
                                            qITestResult.UpdateTestResult(TestResult.FAIL_OVERRIDE);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + celciurise.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        return blret;
                                    }
                                    else
                                    { 
                                        // The next pass reloads the receiver 50 mA below the
                                        // current at which the transmitter removed power.
                                        dmaxcurrent_mA = (int)(detchcurrent - 50);
                                    }
                                    // Below 400 mA no further run is made; otherwise the while
                                    // loop repeats with the lowered limit.
                                    if (dmaxcurrent_mA < 400)
                                    {
                                        double celciurise = itempvalues.Max();

                                        if (celciurise < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + celciurise.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL_OVERRIDE);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + celciurise.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        return blret;
                                    }
                                }
                                else
                                {
                                    // Cancel in the cool-down dialog ends the test as FAIL.
                                    qITestResult.UpdateTestResult(TestResult.FAIL);
                                    qITestResult.UpdateTestDesc("Test aborted !");
                                    return blret; 
                                } 
                            }
                            else
                            {
                                // The transmitter did not cut power inside the window, so the
                                // temperature verdict is written without another run.
                                double celciurise = itempvalues.Max();
                                    
                                    if (celciurise < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + celciurise.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL_OVERRIDE);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + celciurise.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return blret;
                            }

                        }
                        else
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                            break;
                        }
                    }
                    
            }
            catch (Exception ex)
            {
                // Any exception in a run, including Max or Last on an empty sequence, is logged
                // and reported as FAIL.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " -> ValidateTest()" + ex);
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }

            return blret;
        }
        /// <summary>
        /// Performs one loaded run. It restarts the stream service under a fresh name, configures
        /// coil MP3 with the given maximum load and a 50 mA minimum, and guides the operator
        /// through removing and replacing the coil. It then derives the run duration and detach
        /// current from the captured assertion messages. Returns true only when the temperature
        /// stream was enabled.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent )
        {
            bool btemperatureEnable = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;

            List<MeasurementChannels> signalsIncShockSense = new List<MeasurementChannels>()
                { MeasurementChannels.Coil_Current, 
                  MeasurementChannels.CoilOutputPower, 
                  MeasurementChannels.CoilInputPower,
                  MeasurementChannels.CoilBridgeCurrent, 
                  MeasurementChannels.ShockSense,
                  MeasurementChannels.FOD_Temperature
                };

            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), signalsIncShockSense, true, 495);
            // Only with an active temperature stream is the tester configured and run; otherwise
            // the caller records a thermomux failure.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                btemperatureEnable = true;
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                ObjComm.objTester.ClearPrevTestCase();
                Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.MP3);
                Thread.Sleep(20);
                ObjComm.objTester.ConfigureRefQ_Factor(true,10);
                ObjComm.objTester.ConfigureResonanse_Freq(false,2);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false,335);
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                ObjComm.objTester.ConfigureMinimumLoad(50);
                // Max-temperature tracking is on only from configuration to the end of the message
                // wait, so the value read afterwards covers the loaded period.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                Qi_Controller.mConfigFODtesttimeDuration_mS =600;
                
                ObjComm.StartTestCase_V_1_3(1, CoilType.MP3, SectionID.LP_FO_1, false, true, null, false,-1);
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                ObjComm.waitforvalidMsgsFOD(10,550,iFWmsgCount);

                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                double maxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(maxtemp );

                // List.Find returns the first LOAD_OFF and the first LOAD_ON assertion, or null
                // when absent.
                AssersionMsg stopMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.LOAD_OFF);
                AssersionMsg startMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.LOAD_ON);
                if (stopMsg!=null && startMsg != null)
                {
                    // Duration is measured from the end of the load-on message to the start of the
                    // load-off message.
                    TestDuration = stopMsg.dStartTime - startMsg.dStopTime;

                    // Scans backward from just before load-off for the nearest PRU_ALERT and takes
                    // its load value as the current at which power was removed. The loop stops at
                    // index 1, so an alert at index 0 is never used, and if none is found
                    // detachCurrent stays 0.
                    for (int j = stopMsg.iMsgInd - 1; j > 0; j--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[j].msgType == MsgType.PRU_ALERT)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[j].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // Without a load-off message detachCurrent defaults to the configured maximum
                    // and is overwritten by the latest PRU_ALERT found below.
                    detachCurrent = dmaxcurrent_mA;
                    if (startMsg != null)
                    {
                        // Duration then runs from the start of load-on to the end of the last
                        // captured message; Last throws if AllQImsgs is empty.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - startMsg.dStartTime;
                        bool bloadModeMatched = false;
                        for (int k = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; k > 0; k--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[k].msgType == MsgType.PRU_ALERT)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[k].EloadValue;
                                bloadModeMatched = ObjComm.m_StrmSrv.FWAserMsgList[k].eloadMode == EloadMode.Constant_Voltage;
                                break;
                            }
                        }

                        // A latest alert in constant-voltage mode sets both values to -1, which
                        // makes RunFOD skip cool-down and write its verdict, and also triggers the
                        // top-up wait below.
                        if (bloadModeMatched)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }
                }

                // For a limit under 400 mA, including the -1 set above, the stream stays open
                // until 550 have passed in total, treating TestDuration as seconds: a duration of
                // 420 waits 130 × 1000. The single & evaluates both operands.
                if(dmaxcurrent_mA < 400 & btemperatureEnable)
                { 
                    if(TestDuration < 550)
                    {
                        int additionaltimeinsec = 550 - (int)TestDuration;
                        ObjComm.WaitFor(additionaltimeinsec*1000);
                    }
                }

            }
            else
            {
                // With no temperature stream, the requested maximum is reported as the detach
                // current and false is returned.
                detachCurrent = dmaxcurrent_mA;
                btemperatureEnable = false ;  
            }

            // Stops the service started above under the same name; this runs on both branches.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());

            return btemperatureEnable;
        }
        /// <summary>
        /// Holds the test while the object returns to ambient temperature after the transmitter cut
        /// power at cutOffCurrent mA. Depending on TemperatureDataEnabled it closes the thermomux
        /// or configures channels 1 and 2. It then shows an OK/Cancel dialog and closes the
        /// thermomux again. OK lets RunFOD lower the load and retry, and Cancel makes it record
        /// FAIL.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {

            DialogResult MsgResult = DialogResult.Cancel;

            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });
            MsgResult = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            ObjComm.objTester.CloseThermoMux();
            return MsgResult;
        }
        #endregion

        #region Validation
        /// <summary>
        /// Validates the first stored helper into testCase.TestResultObject. An empty helper list
        /// throws on the index, and that exception is logged here. Always returns false; the
        /// verdict lives in the result object.
        /// </summary>
        public bool ValidateTest()
        {
            bool Istestvalid = false;
            try
            {
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return Istestvalid;
        }

        /// <summary>
        /// Adds one subtest to itest that judges the FOD packets of the negotiation phase. A
        /// PMU_FOD packet whose Configure_FOD_settings element is 0 must carry a QF value 10% below
        /// the default quality factor, and one whose element is 1 a value 2% above it. Packets with
        /// another setting or no such element are skipped. Every branch adds the subtest once.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool Istestvalid = false;

            // The emptiness check uses the message list of the first stored helper, while the
            // phase lookup uses the qIvalidationhelper argument.
            List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;

            // Defining Test case
            QITestResult testResult = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            // Default-constructed parameters supply the reference Quality_factor.
            QIProtocolTimeParams qIProtocolTimeParams= new QIProtocolTimeParams();
            

            if (qIMsgs.Count > 0)
            {

                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (qIPhaseControl != null)
                {
                    List<QIMsg> qIMsgs_FOD = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControl.qIMsgs, MsgType.PMU_FOD);
                    if (qIMsgs_FOD.Count > 0)
                    {
                        QIMsgElement qIMsgElement ;
                        double Fodvaluestobeset;
                        // Every matching packet updates the same subtest, so all their results and
                        // descriptions go to one entry.
                        foreach (QIMsg qIMsg in qIMsgs_FOD)
                        {
                            QIMsgElement qIMsgElement_QFACTOR = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Configure_FOD_settings);

                            if (qIMsgElement_QFACTOR != null && qIMsgElement_QFACTOR.DecodedVal == 0)
                            {
                                qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.QF);
                                // Example: with a Quality_factor of 50 the expected value is 50 -
                                // 5 = 45.
                                Fodvaluestobeset = qIProtocolTimeParams.Quality_factor - qIProtocolTimeParams.Quality_factor * 10 / 100;
                                // Exact equality is required; a missing QF element yields null,
                                // which compares unequal, so the packet fails.
                                if (qIMsgElement?.DecodedVal != Fodvaluestobeset)
                                    testResult.UpdateTestResult(TestResult.FAIL);
                                else
                                    testResult.UpdateTestResult(TestResult.PASS);

                                testResult.UpdateTestDesc("Tester set FOD/QF value to " + qIMsgElement?.DecodedVal.ToString("#0.##"));
                            }
                            else if (qIMsgElement_QFACTOR != null && qIMsgElement_QFACTOR.DecodedVal == 1)
                            {
                                qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.QF);
                                // With a Quality_factor of 50 this gives 50 + 1 = 51.
                                Fodvaluestobeset = qIProtocolTimeParams.Quality_factor + qIProtocolTimeParams.Quality_factor * 2 / 100;
                                if (qIMsgElement?.DecodedVal != Fodvaluestobeset)
                                    testResult.UpdateTestResult(TestResult.FAIL);
                                else
                                    testResult.UpdateTestResult(TestResult.PASS);

                                testResult.UpdateTestDesc("Tester set FOD/RF value to " + qIMsgElement?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        testResult.UpdateTestResult(TestResult.FAIL);
                        testResult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    testResult.UpdateTestResult(TestResult.FAIL);
                    testResult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The subtest is attached whichever branch set its verdict.
                itest.AddTest(testResult);
            }
            else
            {
                testResult.UpdateTestResult(TestResult.FAIL);
                testResult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(testResult);
            }

            return Istestvalid;
        } 
        #endregion

     



    }
}
