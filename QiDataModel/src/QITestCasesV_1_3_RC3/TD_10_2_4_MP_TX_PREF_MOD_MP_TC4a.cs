/*
 * Runs a FOD temperature test on a base station and then checks the FOD packets the tester sent
 * during negotiation. ExecuteTestcase prompts the operator and calls RunFOD. RunFOD loops over
 * RunFODtestCase, where each run streams data, configures the tester's coil and load, records a
 * peak temperature and works out a power duration and detach current from assertion messages.
 * RunFOD uses these to pass or warn against a temperature limit, to cool down and retry at a lower
 * current, or to fail. The captured messages go into qIvalidationhelpers, which ValidateTest reads
 * at index 0, so ExecuteTestcase must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using TelroTra;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Results are written into testCase.TestResultObject; the bool methods return false on every
    /// path.
    /// </summary>
    public class TD_10_2_4_MP_TX_PREF_MOD_MP_TC4a : iTestCase
    {


        #region member variables

        /// <summary>
        /// Shared tester link, fetched in the constructor and used for streaming services, tester
        /// configuration, message lists and dialogs.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;

        #endregion

        #region Property Declaration
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region constructor
        public TD_10_2_4_MP_TX_PREF_MOD_MP_TC4a()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Functions
        /// <summary>
        /// Incremented on every RunFODtestCase call and appended to the test id, so each run starts
        /// and stops its own service name.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Reset to 0 here and in ExecuteTestcase and only passed to waitforvalidMsgsFOD; nothing
        /// in this class raises it.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// One peak temperature per streaming run, never cleared, so Max() in RunFOD covers every
        /// run on this instance; RunFOD reads it only after a run has added a value.
        /// </summary>
        List<double> itempvalues = new List<double>();
        public bool ExecuteTestcase()
        {
            bool bret = false;
            iFWmsgCount = 0;

            // The flag stays true for the whole run so CoolDownFOD sees it set; it is cleared on
            // the way out even when the test is not selected.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
           // This result is overwritten below, so only the placement prompt decides whether the
           // test runs.
           DialogResult  result =  FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName);
            if (testCase.TestResultObject.m_IsSelected)
            {
               result= FWAppObj.FWHost.ShowMessage("Please place RFO#1 off center in between TPR#MP3 and Base Station then click Ok.", ModuleHelper.AppName);
                if (result == DialogResult.OK)
                {
                    // Cleared before the run so the RunFOD loop does not break at once on a skip
                    // flag left over from an earlier test.
                    ModuleHelper.IsSkip_testCase = false;
                    //Step 1:
                    RunFOD(1000, testCase.TestResultObject, 60);
                    // Snapshot of the captured messages taken after RunFOD; ValidateTest later
                    // reads this entry as index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));
                }
            }
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            return bret;
        }
        /// <summary>
        /// Loops until a result is set: each pass runs RunFODtestCase with dmaxcurrent_mA as the
        /// top load, then decides from duration and detachCurrent. Example: start 1000, detach 700
        /// gives cool-down, then restart at 650; detach 420 gives cool-down and a next start of
        /// 370, which is below 400, so the peak temperature is judged and the method returns.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bret = false;
            try
            {
                while (true)
                {
                    double duration = 0;
                    double detachCurrent = 0;
                    if (RunFODtestCase(dmaxcurrent_mA, out duration, out detachCurrent))
                    {
                        // Checked after each completed run; a forced stop ends the test as FAIL.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.");
                            return false;
                        }
                        // A skip leaves the result as it was and returns false.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            break;
                        }
                        else if (duration > 0 && duration < 550)
                        {
                            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
                            // Exactly 400 skips the cool-down but still takes the else branch
                            // below, giving a next start of 350 and so a final verdict. A detach
                            // current of -1, set for a temperature load profile, lands in the
                            // immediate verdict branch.
                            if (detachCurrent > 400)
                                result = CoolDownFOD(detachCurrent);
                            else
                                result = System.Windows.Forms.DialogResult.OK;
                            if (result == System.Windows.Forms.DialogResult.OK)
                            {
                                if (detachCurrent < 400)
                                {
                                    

                                    // Peak over all runs so far, not just this one.
                                    var MaxTemp = itempvalues.Max();

                                    if (MaxTemp < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.WARNING);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                    }
                                    
                                    return bret;
                                }
                                else
                                {
                                    // The new start is a local copy; the loop repeats while it
                                    // stays at or above 400.
                                    dmaxcurrent_mA = (int)detachCurrent - 50; //Starting Current For next run (detach current - 50mA)
                                    if (dmaxcurrent_mA < 400)
                                    {
                                        var MaxTemp = itempvalues.Max();

                                        if (MaxTemp < maxtemp)
                                        {
                                            qITestResult.UpdateTestResult(TestResult.PASS);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                                        }
                                        else
                                        {
                                            qITestResult.UpdateTestResult(TestResult.WARNING);
                                            qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                                        }
                                        return bret;
                                    }
                                }
                            }
                            else
                            {
                                // Cancel in CoolDownFOD ends the test here.
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("Test aborted !");
                                return bret;
                            }
                        }
                        else
                        {
                           
                            // Reached when the duration is 0 or at least 550. The check uses a
                            // literal 60, the same value ExecuteTestcase passes as maxtemp.
                            var MaxTemp = itempvalues.Max();

                            if (MaxTemp < 60)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.WARNING);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + MaxTemp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                            }
                            return bret;
                        }
                    }
                    else
                    {
                        // False from RunFODtestCase means the temperature stream was not enabled,
                        // so no run took place.
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Errors,
                    testCase.TestId + " -> ValidateTest()" +
                    ex);
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("unable to run complete Test case.");
            }
            return bret;
        }
        /// <summary>
        /// Returns whether the temperature stream was enabled. Outputs are the duration between the
        /// first Success and Failure assertion messages and the Eload value of the nearest EPP
        /// message before the stop. When no Failure is found, detachCurrent defaults to the
        /// configured maximum.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool isFODecable = false;
            TestDuration = 0;
            detachCurrent = 0;
            icount++;
            // TEMPERATURE is included so the stream carries the thermomux readings used for the
            // peak value.
            List<MeasurementChannels> channels = new List<MeasurementChannels>() { MeasurementChannels.CH1, MeasurementChannels.CH2,
            MeasurementChannels.CH3,MeasurementChannels.CH4, MeasurementChannels.FSK_TI,MeasurementChannels.TEMPERATURE};
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            ObjComm.Start_Service(testCase.TestId + icount, channels, true, 495);
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
            {
                isFODecable = true;
                // The coil is removed before the tester is configured and the test started, and it
                // is placed again only after StartTestCase_V_1_3, so the capture is already
                // running at placement.
                FWAppObj.FWHost.ShowMessage("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName);
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);
                ObjComm.objTester.CoilSelection(CoilType.RHO_1);
                System.Threading.Thread.Sleep(20);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                ObjComm.objTester.ConfigureReceivedPowerOffsetVal(false, 335);
                // Load range for this run: dmaxcurrent_mA at the top, 50 mA at the bottom.
                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1.0);
                ObjComm.objTester.ConfigureMinimumLoad(50, 1.0);
                // Peak tracking is on only across the wait below and is switched off before
                // MaxTemperatureValue is read.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                QIHelper.IsFODTestEnabled = true;
                // Static setting shared through Qi_Controller, set again before every run.
                Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
                ObjComm.StartTestCase_V_1_3(1, CoilType.RHO_1, SectionID.FOD_TEST, false, true);
                FWAppObj.FWHost.ShowMessage("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName);
                ObjComm.waitforvalidMsgsFOD(10, 550, iFWmsgCount);
                       FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                        var MaxTempValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                  

                
                itempvalues.Add(MaxTempValue);



                // List.Find returns the first match or null, so these are the first Failure and
                // first Success messages.
                AssersionMsg StopMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Failure);
                AssersionMsg StartMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.Success);
                if (StopMsg!=null && StartMsg!=null)
                {
                    // Example: Success ending at 2 and Failure starting at 300 give 298, which
                    // RunFOD treats as an early power removal.
                    TestDuration = (StopMsg.dStartTime - StartMsg.dStopTime);
                    // Walks back from just before the stop message and takes the Eload value of
                    // the most recent EPP message.
                    for (int i = StopMsg.iMsgInd-1; i >0; i--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.EPP)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                            break;
                        }
                    }
                }
                else
                {
                    // No Failure message: the transmitter kept power, so the configured maximum
                    // stands as the detach current unless an EPP value is found below.
                    detachCurrent = dmaxcurrent_mA;
                    if (StartMsg != null)
                    {
                        // With no stop message, the duration runs from the Success message to the
                        // last captured message.
                        TestDuration = ((ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime) - StartMsg.dStartTime);
                        bool DetectedTemploadProfile = false;
                        // The latest EPP message supplies both the Eload value and whether the
                        // load was in temperature mode.
                        for (int i = ObjComm.m_StrmSrv.FWAserMsgList.Count -1; i >0 ; i--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[i].msgType == MsgType.EPP)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[i].EloadValue;
                                if (ObjComm.m_StrmSrv.FWAserMsgList[i].eloadMode == EloadMode.Temperature)
                                    DetectedTemploadProfile = true;
                                else
                                    DetectedTemploadProfile = false;
                                break;
                            }
                        }
                        // A temperature load profile sets both values to -1; dmaxcurrent_mA is a
                        // by-value copy, so this only forces the wait below and RunFOD's final
                        // verdict.
                        if(DetectedTemploadProfile)
                        {
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }
                    }

                }
                // On a final run below 400, or a temperature profile, the rest of the 550 window
                // is waited out. Example: duration 300 gives Diff 250 and WaitFor(250000).
                if (dmaxcurrent_mA < 400&& isFODecable)
                {
                    if (TestDuration < 550)
                    {
                        var Diff = 550 - (int)TestDuration;
                        ObjComm.WaitFor(Diff * 1000);
                    }
                }
            }
            else
            {
                // Without a temperature stream, detachCurrent mirrors the requested maximum and
                // the duration stays 0.
                detachCurrent = dmaxcurrent_mA;
                isFODecable = false;
            }

            // Stops the same service name that Start_Service used, since icount has not changed in
            // between.
            ObjComm.Stop_Service(testCase.TestId + icount);
            return isFODecable;
        }

        /// <summary>
        /// Called from RunFOD while TemperatureDataEnabled was set true, so the first branch closes
        /// the thermomux; the second configures channels 1 and 2 only if the flag reads false at
        /// that point.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.CloseThermoMux();
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });
            // OK means the FOD has cooled and RunFOD may continue; Cancel makes RunFOD fail with
            // "Test aborted".
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at "+ cutOffCurrent.ToString("#0.###") +" mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            // Closed whatever the operator chose.
            ObjComm.objTester.CloseThermoMux();
            return result;

        }
        /// <summary>
        /// If ExecuteTestcase added no helper, the index 0 access throws
        /// ArgumentOutOfRangeException, which is logged here rather than recorded as a result.
        /// </summary>
        public bool ValidateTest()
        {
            bool bret = false;
            try
            {

                ValidateTest(qIvalidationhelpers[0], testCase.TestResultObject);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Errors,
                    testCase.TestId + " -> ValidateTest()" +
                    ex);
            }

            return bret;
        }

        /// <summary>
        /// Adds one sub-result to itest: FAIL unless FODStatus packets from the negotiation phase
        /// carry the expected FOD value. Messages are read from the first entry of
        /// qIvalidationhelpers, and phase data from the helper that is passed in.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool bret = false;
            List<QIMsg> QImsg = qIvalidationhelpers[0].qIMsgs;
            // Starts as FAIL so every path that does not reach a matching packet reports a
            // failure.
            QITestResult qIresult = new QITestResult("TD_10_2_3 : Verify FOD data packets", (int)TestResult.FAIL);
            // A fresh default instance supplies the reference Quality_factor.
            QIProtocolTimeParams protocolTimeParams = new QIProtocolTimeParams();
            if (QImsg.Count > 0)
            {
                QIPhaseControl phaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);

                if (phaseControl != null)
                {
                    List<QIMsg> qimsg = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(phaseControl.qIMsgs, MsgType.FODStatus);
                    if (qimsg.Count > 0)
                    {
                        // Each packet overwrites the result and description, so the last packet
                        // decides. A packet with no PACKET_TYPE_SET element, or one whose value is
                        // neither 0 nor 1, is ignored.
                        foreach (QIMsg qItemp in qimsg)
                        {
                            QIMsgElement Packettype = ObjComm.objhelper.GetQIdecodedElement(qItemp.iMsgElements, MsgDecodedEnum.PACKET_TYPE_SET);
                            if (Packettype?.DecodedVal == 0)
                            {
                                QIMsgElement FODdata = ObjComm.objhelper.GetQIdecodedElement(qItemp.iMsgElements, MsgDecodedEnum.FOD_Q_FACTOR);
                                // Type 0 expects the reference reduced by 10%: with Quality_factor
                                // 50, 50 - 5 = 45. A missing FOD element compares as not equal and
                                // fails.
                                if (FODdata?.DecodedVal == protocolTimeParams.Quality_factor - ((protocolTimeParams.Quality_factor * 10) / 100))
                                    qIresult.UpdateTestResult(TestResult.PASS);
                                else
                                    qIresult.UpdateTestResult(TestResult.FAIL);

                                qIresult.UpdateTestDesc("Tester set FOD/QF value to " + FODdata?.DecodedVal.ToString("#0.##"));

                            }
                            else if (Packettype?.DecodedVal == 1)
                            {
                                QIMsgElement FODdata = ObjComm.objhelper.GetQIdecodedElement(qItemp.iMsgElements, MsgDecodedEnum.FOD_Q_FACTOR);
                                // Type 1 expects the reference raised by 2%: with Quality_factor
                                // 50, 50 + 1 = 51.
                                if (FODdata?.DecodedVal == protocolTimeParams.Quality_factor + ((protocolTimeParams.Quality_factor * 2) / 100))
                                    qIresult.UpdateTestResult(TestResult.PASS);
                                else
                                    qIresult.UpdateTestResult(TestResult.FAIL);

                                qIresult.UpdateTestDesc("Tester set FOD/RF value to " + FODdata?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        qIresult.UpdateTestResult(TestResult.FAIL);
                        qIresult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qIresult.UpdateTestResult(TestResult.FAIL);
                    qIresult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // Added only after the packet checks, so itest gets one sub-result however many
                // packets there were.
                itest.AddTest(qIresult);
            }
            else
            {
                qIresult.UpdateTestResult(TestResult.FAIL);
                qIresult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qIresult);

            }
            return bret;
        }
        #endregion

    }
}
