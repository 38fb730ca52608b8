/*
 * Runs a foreign-object heating test on a base station. The operator places a foreign object with
 * the test coil, and the tester then draws a load current that is stepped down run by run. This
 * repeats until a run shows no early power cut in its window or the current drops below 400 mA.
 * The peak temperature then decides the verdict. ExecuteTestcase drives RunFOD, which repeats
 * RunFODtestCase and calls CoolDownFOD between runs. ValidateTest later checks the FOD status
 * packets in the first saved capture against the protocol quality factor.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_3_MP_TX_PREF_MOD_MP_TC6 : iTestCase
    {
        #region "Declarations"
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Incremented on every RunFODtestCase call and appended to the test id, so each stream
        /// service session gets an identifier different from the previous run's.
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Reset to zero on construction and at the start of ExecuteTestcase, and passed as the
        /// starting message count when waiting for FOD messages.
        /// </summary>
        private int iFWmsgCount = 0;
        /// <summary>
        /// Holds the peak temperature from each run; the verdicts use the maximum across all runs,
        /// not just the last one.
        /// </summary>
        private List<double> itempvalues = new List<double>();
        #endregion 

        #region "properties"
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion 

        /// <summary>
        /// Gets the shared tester communication object and an empty capture list, which
        /// ExecuteTestcase fills and ValidateTest reads at index 0.
        /// </summary>
        public TD_10_2_3_MP_TX_PREF_MOD_MP_TC6()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Always returns false; the pass or fail outcome is written into the test result object
        /// instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;

            iFWmsgCount = 0;
            // Temperature data is enabled for the whole test and disabled again before returning,
            // on every path through this method.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;

           DialogResult retval0 =FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);


            // The FOD run and the message capture happen only when this test case is selected and
            // the operator confirms the placement; otherwise nothing is added to
            // qIvalidationhelpers.
            if(testCase.TestResultObject.m_IsSelected)
            {
               DialogResult retval =  FWAppObj.FWHost.ShowMessage("Please place RFO#3 in between TPR#7 and Base Station then click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                if (retval == DialogResult.OK)
                {
                    ModuleHelper.IsSkip_testCase = false;
                    // Starts with a 1000 mA maximum load and a 60 °C temperature limit.
                    RunFOD(1000,testCase.TestResultObject, 60);
                    // Stores the messages captured during the run so ValidateTest can check the
                    // FOD packets afterwards.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                }
            }
            
            
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return retVal;
        }

        /// <summary>
        /// Repeats capture runs, lowering the maximum load each time, until a verdict is written or
        /// the run is aborted. Example: start 1000 mA, cut-off seen at 700 mA, so cool down and
        /// retry at 650 mA; next cut-off at 420 mA, so cool down and retry at 370 mA, which is
        /// below 400, so the temperature verdict is written. A failed thermomux run or a cancelled
        /// cool-down records FAIL and leaves the loop.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA,QITestResult qITestResult,int maxtemp)
        {
            bool retVal = false;
            try
            {
                while(true)
                {
                double dDuration;
                double deloadvalue;

                    if (RunFODtestCase(dmaxcurrent_mA, out dDuration, out deloadvalue))
                   {
                    // A duration between 0 and 550 means the failure came soon after the pass in
                    // that run; any other duration goes to the final temperature verdict in the
                    // else branch.
                    if (dDuration > 0 & dDuration < 550)
                        {
                    DialogResult result=DialogResult.None;
                            // A cut-off above 400 mA needs the object cooled before the next,
                            // lower-current run; at or below 400 mA no cool-down prompt is shown.
                            if (deloadvalue > 400)
                            result = CoolDownFOD(deloadvalue);
                             else
                             result = DialogResult.OK;
                            if (result == DialogResult.OK)
                            {
                                // A cut-off below 400 mA ends the test right away; itempvalues is
                                // non-empty here because a successful run always adds one value.
                                if(deloadvalue < 400)
                                {
                                double itempMax = itempvalues.Max();

                                    if (itempMax < maxtemp)
                                    { qITestResult.UpdateTestResult(TestResult.PASS); qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itempMax.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1); }
                                    else
                                    { qITestResult.UpdateTestResult(TestResult.INCOMPLETE); qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itempMax.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1); }

                                    return retVal;

                                }
                                // Example: a cut-off at 700 mA gives 650 mA as the next maximum
                                // load.
                                dmaxcurrent_mA = (int)(deloadvalue - 50);

                                // Stops once the next maximum would fall below 400 mA, judging
                                // only the temperatures gathered so far.
                                if (dmaxcurrent_mA < 400)
                                {
                                double itempMax = itempvalues.Max();

                                    if (itempMax < maxtemp)
                                    { qITestResult.UpdateTestResult(TestResult.PASS); qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itempMax.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1); }
                                    else
                                    { qITestResult.UpdateTestResult(TestResult.INCOMPLETE); qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itempMax.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1); }

                                    return retVal;
                                }

                            }

                            else
                            {
                                // Cancel in the cool-down dialog aborts the whole test.
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                break;
                            }
                        }
                        else
                        {
                            // Compares the peak against 60 °C directly, while the message text
                            // reports maxtemp as the limit.
                            double itempMax = itempvalues.Max();

                            if (itempMax < 60)
                            { qITestResult.UpdateTestResult(TestResult.PASS); qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itempMax.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1); }
                            else
                            { qITestResult.UpdateTestResult(TestResult.INCOMPLETE); qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + itempMax.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1); }

                            return retVal;
                        }
                    }
                    else
                    {
                        // RunFODtestCase returns false only when the temperature stream is not
                        // enabled after starting the service.
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// Runs one capture at the given maximum load and reports two values. TestDuration is the
        /// gap between the last pass message and the first failure. detachCurrent is the load of
        /// the last acknowledgment before that failure. With no failure, detachCurrent stays at the
        /// requested maximum. Returns true only when the temperature stream was available.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA,out double TestDuration,out double detachCurrent)
        {
            bool retVal = false;            

            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            List<MeasurementChannels> lstRange = new List<MeasurementChannels>()
                 {
                    MeasurementChannels.Coil,
                    MeasurementChannels.VRECT,
                    MeasurementChannels.IOUT,
                    MeasurementChannels.VOUT,
                    MeasurementChannels.RMSCoilVoltage,
                    MeasurementChannels.RMSCoilCurrent
                  };

            // Clears old real-time data so MaxTemperatureValue and the message lists reflect only
            // this run.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount, lstRange, true, 495);
                // Everything below depends on thermomux data; without it the run reports the
                // requested current as the detach current and returns false.
                if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
                {
                    retVal = true;
                    FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                    // Clears the tester state and selects the coil before the Q-factor, resonance
                    // and load settings, with short sleeps between these first commands.
                    ObjComm.objTester.ClearPrevTestCase();
                    Thread.Sleep(30);
                    
                    ObjComm.objTester.CoilSelection(CoilType.TPR_5);
                    Thread.Sleep(20);
                    
                    ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                    
                    ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                    
                    // The maximum load is the value stepped down by RunFOD; the minimum load stays
                    // fixed at 50.
                    ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1d);
                    
                    ObjComm.objTester.ConfigureMinimumLoad(50, 1d);
                    // Peak temperature tracking is on only while the FOD messages are awaited, and
                    // is switched off before the peak is read.
                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                    QIHelper.IsFODTestEnabled = true;
                    Qi_Controller.mConfigFODtesttimeDuration_mS = 600;

                    // The section is armed before the operator puts the coil and the foreign
                    // object back, so the messages from placement onward are captured.
                    ObjComm.StartTestCase_V_1_3(1, CoilType.TPR_5, SectionID.FOD, false,true);

                    FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                    ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount, null);

                    FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;

                    // Every successful run adds its peak here, whether or not a failure was found.
                    double itempMax = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                    itempvalues.Add(itempMax);

                    // Looks up the first failed and the first passed assertion in this run's
                    // message list.
                    AssersionMsg assertMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TeldeVio.TestStatus.TestFail);
                    AssersionMsg assertMsg1 = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TeldeVio.TestStatus.TestPass);
                    if (assertMsg != null && assertMsg1!=null)
                    {
                        // Example: a failure starting at 320 after a pass that stopped at 100
                        // gives a duration of 220.
                        TestDuration = (assertMsg.dStartTime - assertMsg1.dStopTime);

                        // Walks backwards from just before the failing message to find the load
                        // current of the most recent acknowledgment.
                        for (int i = assertMsg.iMsgInd-1; i > 0; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.MsgAcknowledgment)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                break;
                            }
                        }
                    }
                    else
                    {
                       
                        // With no failure, the run counts as holding power up to the full
                        // requested load; the duration then runs from the pass start to the stop
                        // time of the last captured message.
                        detachCurrent = dmaxcurrent_mA;
                        if (assertMsg1 != null)
                            TestDuration = ((ObjComm.m_StrmSrv.AllQImsgs).Last()).dStopTime - assertMsg1.dStartTime;
                    }

                    // At loads below 400 mA, a short run is padded out to 550. Example: a duration
                    // of 300 waits 250 × 1000 through WaitFor.
                    if (dmaxcurrent_mA < 400 & retVal)
                    {
                        if ((int)TestDuration < 550)
                        {
                            int iwait = 550 - (int)TestDuration;
                            ObjComm.WaitFor(iwait * 1000);
                        }
                    }

                }
                else
                {
                    detachCurrent = dmaxcurrent_mA;
                    retVal = false;
                }

                // The service is stopped under the same id it was started with, whether or not the
                // stream was available.
                ObjComm.Stop_Service(testCase.TestId + icount);

            return retVal;
        }

        /// <summary>
        /// Returns the operator's choice: OK to continue with a lower load, Cancel to abort the
        /// test in RunFOD.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult retVal = DialogResult.Cancel;

            // Closes the thermomux while temperature data is enabled; channels 1 and 2 are
            // reopened only when that flag is off.
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int> { 1, 2 });

            // The prompt shows the cut-off current, for example 700 mA, and waits until the object
            // is back at ambient temperature.
            retVal = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " + "\n" + "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            // The thermomux is closed after the prompt, whichever button was pressed.
            ObjComm.objTester.CloseThermoMux();

            return retVal;
        }

        /// <summary>
        /// Always returns false. An empty capture list makes index 0 throw, which is caught and
        /// logged here.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;

            try
            {
                 // The result is added under the test case's result object; the return value is
                 // not used.
                 ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);
                
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }

            return retVal;
        }

        /// <summary>
        /// Adds one sub-result covering the FOD packets of the received phase. A missing phase, no
        /// FOD status packets, or an empty capture each record a FAIL with a setup message. Each
        /// FOD packet then overwrites the sub-result's pass or fail value, so the last packet
        /// decides it.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retval = false;
            // The packets are taken from qIvalidationhelpers[0]; the phase comes from the
            // qIvalidationhelper parameter.
            List<QIMsg> ilst = qIvalidationhelpers[0].qIMsgs;
            QITestResult resultHolder = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            QIProtocolTimeParams timeparams = new QIProtocolTimeParams();

            if (ilst.Count > 0)
            {
                // Gets the received phase from the capture; the FOD packets are searched only
                // inside that phase.
                QIPhaseControl qIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ReceivedPhase);
                if (qIPhase != null)
                {
                    List<QIMsg> lstFodpkts = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhase.qIMsgs, MsgType.FODStatus);
                    if (lstFodpkts.Count > 0)
                    {
                        foreach (QIMsg fodpkt in lstFodpkts)
                        {
                            QIMsgElement fodresetelemnt = ObjComm.objhelper.GetQIdecodedElement(fodpkt.iMsgElements, MsgDecodedEnum.FODResetToDefaults);
                            // A reset flag of 0 is checked against the QF value and 1 against the
                            // RF value; packets with any other flag, or none, leave the result
                            // unchanged.
                            if (fodresetelemnt != null && fodresetelemnt.DecodedVal == 0)
                            {
                                QIMsgElement fodqfemnt = ObjComm.objhelper.GetQIdecodedElement(fodpkt.iMsgElements, MsgDecodedEnum.FODQFValue);
                                double? iqfvalue = fodqfemnt?.DecodedVal;
                                // Expected QF is the protocol quality factor minus 10%. Example: a
                                // factor of 50 gives 45. The test is an exact equality on doubles.
                                double iqffodvalue = timeparams.Quality_factor - ((timeparams.Quality_factor * 10) / 100);
                                if (!(iqfvalue == iqffodvalue))
                                    resultHolder.UpdateTestResult(TestResult.FAIL);
                                else
                                    resultHolder.UpdateTestResult(TestResult.PASS);
                                resultHolder.UpdateTestDesc("Tester set FOD/QF value to " + fodqfemnt?.DecodedVal.ToString("#0.##"), -1);
                            }
                            else if (fodresetelemnt != null && fodresetelemnt.DecodedVal == 1)
                            {
                                QIMsgElement fodrfemnt = ObjComm.objhelper.GetQIdecodedElement(fodpkt.iMsgElements, MsgDecodedEnum.FODQFValue);
                                double? iqfvalue = fodrfemnt?.DecodedVal;
                                // Expected RF is the quality factor plus 2%. Example: a factor of
                                // 50 gives 51.
                                double irfvalue = timeparams.Quality_factor + ((timeparams.Quality_factor * 2) / 100);
                                if (!(iqfvalue == irfvalue))
                                    resultHolder.UpdateTestResult(TestResult.FAIL);
                                else
                                    resultHolder.UpdateTestResult(TestResult.PASS);
                                resultHolder.UpdateTestDesc("Tester set FOD/RF value to " + fodrfemnt?.DecodedVal.ToString("#0.##"), -1);

                            }

                        }

                    }
                    else
                    {
                        resultHolder.UpdateTestResult(TestResult.FAIL);
                        resultHolder.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run", -1);
                    }
                }
                else
                {
                    resultHolder.UpdateTestResult(TestResult.FAIL);
                    resultHolder.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run", -1);
                }
                // The sub-result is attached in both the found-phase and missing-phase branches,
                // and also when the capture is empty.
                itest.AddTest(resultHolder);
            }
            else
            {
                resultHolder.UpdateTestResult(TestResult.FAIL);
                resultHolder.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                itest.AddTest(resultHolder);
            }

            return retval;
        }
    }
}
