/*
 * Runs a Qi foreign-object heating test on an MP coil and then checks the FOD packets captured
 * during it. ExecuteTestcase prompts the operator and turns temperature streaming on. It then
 * calls RunFOD, which repeats RunFODtestCase, lowering the maximum load current after each run in
 * which the transmitter cut power at 400 mA or more. Between those runs the operator cools the FOD
 * in CoolDownFOD. itempvalues keeps the peak temperature of every run, so the final grade uses the
 * highest value over all runs. ExecuteTestcase stores the captured messages in
 * qIvalidationhelpers, and ValidateTest reads entry 0 of that list, so ExecuteTestcase must run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using TelroTra;
using System.Windows.Forms;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3_RC3
{
    #region TD_10_2_3_MP_TX_PREF_MOD_MP_TC5

    public class TD_10_2_3_MP_TX_PREF_MOD_MP_TC5 : iTestCase
    {
        #region members

        /// <summary>
        /// Tester communication object, taken from QI_TesterCommCfg.GetTesterCommCfgObject in the
        /// constructor; every tester, stream and dialog call below goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Incremented on each RunFODtestCase call and appended to the test id, so each run starts
        /// and stops its own service session.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to zero before each run and passed to waitforvalidMsgsFOD.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Peak FOD temperature of each run; never cleared here, so Max() covers every run this
        /// instance has made.
        /// </summary>
        private List<double> itempvalues = new List<double>();

        #endregion

        #region Defaultconstructor

        public TD_10_2_3_MP_TX_PREF_MOD_MP_TC5()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Properties

            
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest, since both read TestResultObject and
        /// TestId from it.
        /// </summary>
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
      
       

        #endregion

        #region Function Members
        /// <summary>
        /// Always returns false; the verdict is written into testCase.TestResultObject by RunFOD.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool res = false;
            iFWmsgCount = 0;
            // Streaming stays on for the whole run and is turned off on the way out; CoolDownFOD
            // chooses its thermomux call from this flag.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
                    
            DialogResult dresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            // An unselected test still shows the connection prompt but runs nothing and adds no
            // validation helper.
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region Part-1

                dresult = FWAppObj.FWHost.ShowMessage("Please place RFO#2 in between TPR#7 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                if (dresult == DialogResult.OK)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts at 1000 mA maximum load with a 60 °C limit.
                    RunFOD(1000, testCase.TestResultObject, 60);
                    // Messages are collected only after RunFOD returns, so they come from the last
                    // run; ValidateTest reads this entry as index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP_A1));
                }
                #endregion
            }
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;

            return res;
        }

        /// <summary>
        /// Loops until one run can be graded. Each pass grades and returns, reports an error, or
        /// lowers dmaxcurrent_mA and tries again. Always returns false.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA,QITestResult qITestResult,int maxtemp)
        {
            bool retVal = false;
            try
            {
                while(true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;

                    // A false result means the temperature stream was not running for that run.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {
                        // Runs of 550 or more, or with no measured duration, skip the current
                        // checks and are graded directly in the else branch below.
                        if (TestDuration > 0 && TestDuration < 550)
                        {
                            DialogResult cooldResult = DialogResult.None;

                            // A cut-off above 400 mA needs the operator to let the FOD cool before
                            // the next, lower-current run. Lower cut-offs are graded without a
                            // pause.
                            if (detachCurrent > 400)
                                cooldResult = CoolDownFOD(detachCurrent);
                            else
                                cooldResult = DialogResult.OK;


                            if (cooldResult == DialogResult.OK)// FOD reached ambient temp
                            {
                                // A detach current of exactly 400 passes the cool-down check as OK
                                // but falls into the else branch, where 400 - 50 = 350 is below
                                // 400 and is graded at once.
                                if(detachCurrent<400)
                                {
                                    double maxtempDetected = itempvalues.Max();
                                    if(maxtempDetected<maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempDetected.ToString("##.###")+ " °C, Spec Limit is [ <"+ maxtemp.ToString() + " °C]");

                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempDetected.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                    }
                                    return retVal;
                                }
                                else
                                {
                                    // Steps the limit to 50 mA under the measured cut-off. For
                                    // example, 700 becomes 650 and the loop runs again, while 420
                                    // becomes 370 and is graded here.
                                    dmaxcurrent_mA = (int)detachCurrent - 50;
                                    if(dmaxcurrent_mA<400)
                                    {
                                        double maxtempDetected = itempvalues.Max();
                                        if (maxtempDetected < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempDetected.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.FAIL);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempDetected.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                        }
                                        return retVal;
                                    }

                                }
                                
                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends the test as ERROR without
                                // grading the temperature.
                                qITestResult.UpdateTestResult(TestResult.ERROR);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return retVal;
                            }

                        }
                        else
                        {
                            double maxtempDetected = itempvalues.Max();
                            // Compares against the fixed value 60 while the text prints maxtemp;
                            // with the argument ExecuteTestcase passes, both are 60.
                            if (maxtempDetected < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempDetected.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");

                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + maxtempDetected.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            return retVal;
                        }

                    }
                    else
                    {
                        qITestResult.UpdateTestResult(TestResult.ERROR);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        // Leaves the loop and returns false with the ERROR result already set.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions only go to the debug log; the result object keeps whatever state it
                // had.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AllMsgs,testCase.TestId +" -> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Runs one tester session at the given maximum load. It reports the run length and the
        /// load current at which the transmitter stopped, and returns false only when the
        /// temperature stream is not active.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool retVal = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;

            #region Step 2 : For Communication with Tester
            List<MeasurementChannels> lstChannels = new List<MeasurementChannels>();
            #region Holistic_QA
            lstChannels.Add(MeasurementChannels.VPOUTMEAS);
            #endregion
            lstChannels.Add(MeasurementChannels.IPOUTMEAS);
            lstChannels.Add(MeasurementChannels.VPOUTAVG);
            lstChannels.Add(MeasurementChannels.IPOUTAVG);
            lstChannels.Add(MeasurementChannels.TEMP_SENSE_1_CONTINUOUS);
            lstChannels.Add(MeasurementChannels.TEMP_SENSE_2_CONTINUOUS);
            

            // The data manager is cleared before the session so that MaxTemperatureValue and the
            // message lists hold only this run's data.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), lstChannels, true, 495);
            #endregion

            // Without the temperature stream nothing is sent to the tester; detachCurrent falls
            // back to the requested current.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                retVal = true;
                #region Part-1

                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                
                    // The short sleeps space out the tester commands after the previous test case
                    // is cleared.
                    ObjComm.objTester.ClearPrevTestCase();
                    System.Threading.Thread.Sleep(30);
                    ObjComm.objTester.CoilSelection(CoilType.MP);
                    System.Threading.Thread.Sleep(20);

                    #region Q-factor

                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);

                    #endregion
                    #region Resonance Frequency 
                    ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

                    #endregion
                    #region Set Load
                    // The maximum load is the value RunFOD lowers between runs; the minimum stays
                    // at 50 mA.
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA);
                    ObjComm.objTester.ConfigureMinimumLoad(50);
                    #endregion
                    // Peak tracking covers only the window from test start until the FOD messages
                    // have been awaited.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    QIHelper.IsFODTestEnabled = true;
                    // Sets a 600 ms FOD test time on the controller before the test starts.
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                    ObjComm.StartTestCase_V_1_3(1,
                                                CoilType.MP,
                                                SectionID.Positive_Checks,
                                                false,
                                                true,
                                                null,
                                                false,
                                                -1);
                    FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    // Blocks until the FOD messages arrive, called with the arguments 10 and 550.
                    ObjComm.waitforvalidMsgsFOD(10, 550,iFWmsgCount);
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                double tempdetect = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Stored before any branch below, so each successful run adds one value and
                // RunFOD's Max() never sees an empty list.
                itempvalues.Add(tempdetect);
                    // The first test-complete and test-start assertions in the framework list mark
                    // the ends of the run.
                    AssersionMsg assertionmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus==TestStatus.testcomplete);
                    AssersionMsg assertionmsg1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Teststart);

                    if (assertionmsg != null && assertionmsg1 != null)
                    {
                        // Duration is measured from the start message's stop time to the complete
                        // message's start time.
                        TestDuration = assertionmsg.dStartTime - assertionmsg1.dStopTime;
                        // Walks back from the message just before test-complete to find the latest
                        // e-load assertion, whose value is taken as the detach current. Index 0 is
                        // never checked.
                        for (int i = assertionmsg.iMsgInd - 1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }
                        
                    }
                    else
                    {
                        // Without a complete message, the requested current is the default detach
                        // value.
                        detachCurrent = dmaxcurrent_mA;
                        if (assertionmsg1 != null)
                        {
                            // The run is then measured up to the stop time of the last captured Qi
                            // message.
                            TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - assertionmsg1.dStartTime;
                            bool iscb = false;
                            for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; i > 0; i--)
                            {
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.ELOAD_ASSERTION)
                                {
                                    detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                    if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.ConstantCurrent)
                                        iscb = true;
                                    else
                                        iscb = false;
                                    break;
                                }
                            }
                            // When the last e-load assertion was in constant-current mode, both
                            // values become -1. RunFOD then grades at once, since -1 is below 400.
                            if (iscb)
                            {
                                detachCurrent = -1.0;
                                dmaxcurrent_mA = -1;
                            }
                        }
                    }

                    // With the currents RunFOD passes, which are always 400 or more, only the -1
                    // case reaches this wait. A duration of 500 gives wait 50 and WaitFor(50000),
                    // filling the run out to 550.
                    if (dmaxcurrent_mA < 400)
                    {
                        if (TestDuration < 550)
                        {
                            int wait = 550 - (int)TestDuration;
                        ObjComm.WaitFor(wait * 1000);
                        }
                    }
                    #endregion

            }
            else
            {
                // No stream means no measurement, so the requested current is echoed back.
                detachCurrent = dmaxcurrent_mA;
                retVal = false;
            }
            // Stopped with the same id used at start, on both branches.
            ObjComm.Stop_Service(testCase.TestId + icount.ToString());
            return retVal;
        }

        /// <summary>
        /// Asks the operator to confirm the FOD has cooled. It returns OK to continue or Cancel to
        /// abort, and RunFOD treats any other result as an abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult retVal = DialogResult.Cancel;

            //call configure thermo mux to start cooling FOD
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();
            // The two checks are on the same flag, so exactly one of close or configure runs
            // before the dialog. Under ExecuteTestcase the flag is on, so the mux is closed.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 });


            // Shows the cut-off current with up to three decimals, e.g. 650 prints as "650".
            retVal= ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            // The thermomux is closed again whichever button was pressed.
            ObjComm.objTester.CloseThermoMux();

            return retVal;
        }

        #endregion

        #region ValidateTest
        /// <summary>
        /// Always returns false; the outcome is added as a subtest to the test result. An empty
        /// helper list throws at index 0, which is caught and logged.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            try
            {
                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AllMsgs, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retVal;
        }
        /// <summary>
        /// Messages are read from qIvalidationhelpers[0], while the phase data comes from the
        /// qIvalidationhelper argument.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retVal = false;
            List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult q1 = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);

            QIProtocolTimeParams Value;
            // A freshly constructed parameter set provides Quality_factor, the reference that the
            // decoded values are compared with.
            Value = new QIProtocolTimeParams();
            if (qIMsgs.Count > 0)
            {
                // Only negotiation-phase packets are inspected; a missing phase gives ERROR.
                QIPhaseControl Prop_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);
                if (Prop_Phase != null)
                {
                    #region 
                    var lstqidata = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Prop_Phase.qIMsgs, MsgType.ControlError);
                    if (lstqidata.Count > 0)
                    {
                        #region foreach loop
                        // The result and text are updated for every ControlError packet whose
                        // QF_Correction is 0 or 1; packets with another or missing value leave q1
                        // unchanged.
                        foreach (QIMsg lstMsg in lstqidata)
                        {
                            #region find factors
                            QIMsgElement timeQF = ObjComm.objhelper.GetQIdecodedElement(lstMsg.iMsgElements, MsgDecodedEnum.QF_Correction);
                            if (timeQF?.DecodedVal == 0)
                            {
                                QIMsgElement qfcor = ObjComm.objhelper.GetQIdecodedElement(lstMsg.iMsgElements, MsgDecodedEnum.In_Band_Frequency);
                                // Expects Quality_factor reduced by 10%. For Quality_factor 50
                                // that is 50 - 500/100 = 45.
                                if (qfcor?.DecodedVal == (Value.Quality_factor - (Value.Quality_factor * 10) / 100))
                                    q1.UpdateTestResult(TestResult.PASS);
                                else
                                    q1.UpdateTestResult(TestResult.ERROR);
                                // If qfcor is null, the comparison above gives ERROR and this line
                                // shows no value.
                                q1.UpdateTestDesc("Tester set FOD/QF value to " + qfcor?.DecodedVal.ToString("#0.##"));
                            }
                            else if (timeQF?.DecodedVal == 1)
                            {
                                QIMsgElement RFcor = ObjComm.objhelper.GetQIdecodedElement(lstMsg.iMsgElements, MsgDecodedEnum.In_Band_Frequency);
                                // Expects Quality_factor raised by 2%. For Quality_factor 50 that
                                // is 50 + 100/100 = 51.
                                if (RFcor?.DecodedVal == (Value.Quality_factor + (Value.Quality_factor * 2) / 100))
                                    q1.UpdateTestResult(TestResult.PASS);
                                else
                                    q1.UpdateTestResult(TestResult.ERROR);


                                q1.UpdateTestDesc("Tester set FOD/RF value to " + RFcor?.DecodedVal.ToString("#0.##"));
                            }
                            #endregion
                        }
                        #endregion
                    }
                    else
                    {
                        // No ControlError packets in the negotiation phase means the tester sent
                        // no FOD data.
                        q1.UpdateTestResult(TestResult.ERROR);
                        q1.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                    #endregion



                }
                else
                {
                    q1.UpdateTestResult(TestResult.ERROR);
                    q1.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }

                // The subtest is attached in every branch where messages were captured, whatever
                // its result.
                itest.AddTest(q1);
            }
            else
            {
                // An empty message list still adds the subtest, marked ERROR.
                q1.UpdateTestResult(TestResult.ERROR);
                q1.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(q1);
            }
            return retVal;
        }
        #endregion
    }
    #endregion
}
