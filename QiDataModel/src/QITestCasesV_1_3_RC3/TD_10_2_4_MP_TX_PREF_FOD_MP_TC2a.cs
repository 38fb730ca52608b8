/*
 * Runs a thermal foreign-object test on a transmitter under test. After operator setup prompts, it
 * repeatedly drives the tester's MP1 coil with a full-load resistance derived from MaxLoad,
 * captures messages and thermomux temperatures, and judges the object's peak temperature against a
 * limit. ExecuteTestcase loops over RUN_Load, which lowers MaxLoad by 50 after each successful
 * wait, with a cool-down prompt between runs. The loop stops once the load is below 400, a flag or
 * failure ends a run, or the operator cancels. Each run records a capture named TestId plus
 * icount, and ValidateTest() renames the last one to TestId. The two-argument ValidateTest checks
 * the stored negotiation-phase FOD packets against the coil's measured Q factor and resonance
 * frequency.
 */
#region Using Directives
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
#endregion
namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_4_MP_TX_PREF_FOD_MP_TC2a : iTestCase
    {
        #region Private Member Variable
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// ExecuteTestcase replaces this starting value before its RUN_Load loop; the cool-down
        /// prompt reports it in mA.
        /// </summary>
        double MaxLoad = 1250;
        #endregion

        #region Public Member Variables
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        #region Constructor
        public TD_10_2_4_MP_TX_PREF_FOD_MP_TC2a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Public Member Functions
        /// <summary>
        /// Never reset, so it counts every RUN_Load call on this object; appended to TestId it
        /// gives each run its own capture name, and ValidateTest() depends on it still holding the
        /// last run's number.
        /// </summary>
        int icount = 0;

        /// <summary>
        /// Always returns false; outcomes go into testCase.TestResultObject and the child results
        /// RUN_Load adds to it.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret_Value = false;
            if (QIHelper._dutProfile != DutProfile.BASE_POWER)
            {
                // RUN_Load checks this flag and reports INCONCLUSIVE without it, so it must be on
                // before the loop below.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

                // The response is not examined; the prompt only pauses until the probes are wired.
                var res = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk,
                    System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly);

                // An unselected test runs nothing, but the temperature stream is still switched
                // off below.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    var result = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#MP3 coil and RFO#1 and click Ok.",
                        string.Empty, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                    if (result.ResponseButton == ResponseButton.OK)
                    {
                        // Example: with PotentialPowerValue 12 this gives 12000 / 12000 * 1000 =
                        // 1000, which RUN_Load turns into a full-load resistance setting of 12000.
                        MaxLoad = QIHelper.PotentialPowerValue * 1000 / 12000 * 1000;
                        ModuleHelper.IsSkip_testCase = false;
                        // Only one path in RUN_Load returns false: a successful wait at a load of
                        // 400 or more, followed by OK in the cool-down prompt, so each extra pass
                        // runs one 50-step lower load.
                        while (true)
                        {
                            if (RUN_Load(testCase.TestResultObject, CoilType.MP1, 60))
                                break;
                        }
                        // The two-argument ValidateTest reads qIvalidationhelpers[0], so this
                        // entry must exist before validation.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MFC3));
                        // Switches off the SRQ settings that every RUN_Load pass switched on.
                        ObjComm.objTester.ConfigSRQMP(false, (int)(byte)QIHelper.PotentialPowerValue);
                        ObjComm.objTester.ConfigSRQGP(false, (int)(byte)QIHelper.PotentialPowerValue);

                    }


                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            return ret_Value;

        }


        /// <summary>
        /// Returns true when this run settles the outcome (verdict, abort, flag or missing
        /// thermomux data) and false only when the operator agreed to retry at a lower load.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool ret_Value = false;
            icount++;
            List<MeasurementChannels> Measurements = new List<MeasurementChannels>(){  MeasurementChannels.TMux_Channel1
                                                                                                                    , MeasurementChannels.TMux_Channel2
                                                                                                                    , MeasurementChannels.TMux_Channel3
                                                                                                                    , MeasurementChannels.TMux_Channel4
                                                                                                                    , MeasurementChannels.TMux_InternalTmp
                                                                                                                    , MeasurementChannels.TMux_RTD_Tmp
                                                                                                                    
                                                                                      };

            // The name TestId + icount is reused by every Stop_Service call below, so start and
            // stop refer to the same capture.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), Measurements, true, 495);


            // Both the stream flag set by ExecuteTestcase and live temperature data are required;
            // otherwise the else branch marks the run INCONCLUSIVE and returns true, ending the
            // caller's loop.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.MP1, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);

                // FOD testing is disabled before the run starts.
                QIHelper.IsFODTestEnabled = false;

                // Max tracking is enabled before the test starts so the peak covers the whole run;
                // it is read and disabled after the wait.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.objTester.SetPotentialPower((byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQMP(true, (int)(byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQGP(true, (int)(byte)QIHelper.PotentialPowerValue);

                ObjComm.StartTestCase_V_1_3(4, CoilType.MP1, SectionID.QI_Negotiation,
                                                            true, false, null, false, -1, false, 0, false, false, -1);

                ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 335, 500, 750 }, new List<double> { 0, -0.3, -0.3 });


                // Inverse of MaxLoad: 1000 gives 12000, and after one step down 950 gives 12631
                // (12631.57 truncated by the int cast).
                ObjComm.objTester.FullLoadResistance(true, (int)(12000 / MaxLoad * 1000));


                // The wait uses maxtemp as its temperature limit, and AddStatusMsgs supplies the
                // expected control-error message that it reports on.
                bool result = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
                // Read before tracking is turned off on the following lines.
                double MaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;//Get max temp value
                List<double> sensorTemp = new List<double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                sensorTemp.Add(MaxTemp);
                QITestResult TemperatureTestResult = new QITestResult("FOD Temperature check");

                ModuleHelper.IsTestcasesavin = false;
                // Both flags are cleared before returning so a later run or test case does not act
                // on a stale value; each leads to an early stop of the capture.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);

                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                    return true;
                }
                if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    qITestResult.TestResult = TestResult.PASS;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                    return true;
                }

                if (result)
                {
                    // The step-down ends here: from 1000 the runs go 1000, 950, … 400, and only
                    // the run at 350 reaches this branch and is judged.
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                        // sensorTemp holds only the one peak, so cnt equals MaxTemp; with maxtemp
                        // 60, a peak of 60.0 passes and 60.001 fails.
                        double cnt = sensorTemp.Max();
                        if (cnt <= maxtemp)
                        {
                            TemperatureTestResult.UpdateTestResult(TestResult.PASS);
                            TemperatureTestResult.UpdateTestDesc("FO reached Max temperature of :" + cnt.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);

                        }
                        else
                        {
                            TemperatureTestResult.UpdateTestResult(TestResult.FAIL);
                            TemperatureTestResult.UpdateTestDesc("FO reached Max temperature of :" + cnt.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        qITestResult.AddTest(TemperatureTestResult);
                        ret_Value = true;
                        return ret_Value;
                    }
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    DialogResult Result = DialogResult.None;
                    // OK lowers MaxLoad by 50 and falls through to return false, which makes
                    // ExecuteTestcase run again; any other answer aborts the test.
                    Result = CoolDownFOD(MaxLoad);
                    if (Result == DialogResult.OK)
                        MaxLoad = MaxLoad - 50;
                    else
                    {
                        TemperatureTestResult.UpdateTestResult(TestResult.Result_TestAborted);
                        TemperatureTestResult.UpdateTestDesc("Test aborted !", -1);
                        qITestResult.AddTest(TemperatureTestResult);
                        ret_Value = true;
                        return ret_Value;
                    }
                }
                else
                {
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    // Control-error packets seen in power transfer show the transmitter did
                    // transfer power even though the wait reported failure.
                    List<QIMsg> lst_Filterdata = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.ControlError && x.phaseType == Phase_Type.Power_Transfer_Phase);
                    // Only the first FODStatus message is used, to look at the control-error
                    // packet right before it.
                    QIMsg _QIMsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.FODStatus);
                    bool Overtuning = false;
                    if (_QIMsg != null)
                    {
                        QIMsg prevCtrErr = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, _QIMsg, false, MsgDecodedEnum.ControlErrorPacket_8);
                        if (prevCtrErr?.msgType == (MsgType)0xFFE8)//Overtuning
                        {
                            Overtuning = true;
                        }
                    }
                    // Either evidence of power transfer leads to a temperature verdict; otherwise
                    // the run is reported as never entering power transfer.
                    if (lst_Filterdata.Count > 0 | (Overtuning))
                    {
                        double cnt = sensorTemp.Max();
                        if (cnt <= maxtemp)
                        {
                            TemperatureTestResult.UpdateTestResult(TestResult.PASS);
                            TemperatureTestResult.UpdateTestDesc("FO reached Max temperature of :" + cnt.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);


                        }
                        else
                        {
                            TemperatureTestResult.UpdateTestResult(TestResult.FAIL);
                            TemperatureTestResult.UpdateTestDesc("FO reached Max temperature of :" + cnt.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                    }
                    else
                    {
                        // A host-side termination makes the missing power transfer INCONCLUSIVE
                        // rather than PASS.
                        AssersionMsg hostStopMessage = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.TestEnd_Terminated.ToString());
                        if (hostStopMessage != null)
                            TemperatureTestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                        else
                            TemperatureTestResult.UpdateTestResult(TestResult.PASS);
                        TemperatureTestResult.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase", -1);
                    }
                    qITestResult.AddTest(TemperatureTestResult);
                    ret_Value = true;
                    return ret_Value;
                }
            }
            else
            {
                // Returning true stops ExecuteTestcase's loop, so a setup without thermomux data
                // runs only once.
                ret_Value = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                qITestResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
            }
            return ret_Value;
        }

        /// <summary>
        /// Shows cutOffCurrent with up to three decimals (e.g. 950 gives "950 mA") and returns the
        /// operator's answer; RUN_Load treats only OK as a request to continue.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult res = DialogResult.Cancel;
            // Called after Stop_Service; the thermomux is configured only while
            // TemperatureDataEnabled is off, because the next RUN_Load needs that flag on.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            res = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
                "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return res;
        }

        /// <summary>
        /// Builds the single expected-message entry passed to the wait in RUN_Load: one
        /// ControlError packet, decoded as ControlErrorPacket_8, with texts for the received and
        /// not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //Status messages
            List<StatusMessageElement> stsMsges = new List<StatusMessageElement>();
            StatusMessageElement stsMsgElement = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ControlErrorPacket_8, null);
            stsMsgElement.strReceivedExpData = "Tester established Communication with BSUT.";
            stsMsgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stsMsges.Add(stsMsgElement);
            return new StatusMessage(stsMsges, 1);
        }

        /// <summary>
        /// Always returns false; it renames only the capture of the last RUN_Load pass, using the
        /// current icount, and any exception is logged rather than thrown.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret_Value = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ec)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ec);
            }
            return ret_Value;
        }

        /// <summary>
        /// Always returns false and adds exactly one child result to itest. The message count comes
        /// from qIvalidationhelpers[0], while the phase data comes from the qIvalidationhelper
        /// argument.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool ret_Value = false;
            // Indexing an empty list throws, so ExecuteTestcase must have added its helper first.
            List<QIMsg> iMessages = qIvalidationhelpers[0].qIMsgs;
            QITestResult MsgValidationTestCase = new QITestResult("TD_10_2_4 : Verify FOD data packets", 1);
            QIProtocolTimeParams IpkTimings = new QIProtocolTimeParams();
            if (iMessages.Count > 0)
            {
                // Measured MP1 Q factor and resonance frequency, from which the expected FOD
                // reference values are derived below.
                double ResQVal = ObjComm.objhelper.updateCoilQFactor(CoilType.MP1);
                double ResFreqVal = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.MP1);

                QIPhaseControl Negotiation = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QiNegotiation, 0, 0, MsgType.QiHeader);
                if (Negotiation != null)
                {
                    List<QIMsg> qIMsgsfod = new List<QIMsg>();
                    // Two lookups that differ only in the fourth argument (0 and 1); each found
                    // message is checked, and either may be missing.
                    QIMsg qIMsgfod = ObjComm.objhelper.GetExpectedLastQIMessage(Negotiation.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.ChargeStatus, 0, -1);
                    QIMsg qIMsgfod1 = ObjComm.objhelper.GetExpectedLastQIMessage(Negotiation.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.ChargeStatus, 1, -1);
                    if (qIMsgfod != null)
                        qIMsgsfod.Add(qIMsgfod);
                    if (qIMsgfod1 != null)
                        qIMsgsfod.Add(qIMsgfod1);
                    if (qIMsgsfod.Count > 0)
                    {
                        foreach (QIMsg item in qIMsgsfod)
                        {
                            QIMsgElement msgElement = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.ChargeStatus);
                            // ChargeStatus 0 means the reference value is checked against the Q
                            // factor and 1 against the resonance frequency; any other value, or a
                            // missing element, leaves the result untouched.
                            if (msgElement?.DecodedVal == 0)
                            {
                                // Expected value is 90% of the measured Q. Example: ResQVal 50
                                // gives 45, and a returned 45 accepts 44 through 46.
                                int setqfactor = ObjComm.objhelper.nearestNumberToDouble((ResQVal - ((ResQVal * 10) / 100)));
                                QIMsgElement dummyfod = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.FODReferenceValue);
                                // If the FODReferenceValue element is missing, both lifted
                                // comparisons are false and the PASS branch runs.
                                if (dummyfod?.DecodedVal < setqfactor - 1 || dummyfod?.DecodedVal > setqfactor + 1)
                                    MsgValidationTestCase.UpdateTestResult(TestResult.INCONCLUSIVE);
                                else
                                    MsgValidationTestCase.UpdateTestResult(TestResult.PASS);
                                // This runs after a null-tolerant range check; without a
                                // FODReferenceValue element the description shows no value.
                                MsgValidationTestCase.UpdateTestDesc("Tester set FOD/QF value to " + dummyfod?.DecodedVal.ToString("#0.##"));

                            }
                            else if (msgElement?.DecodedVal == 1)
                            {
                                // Expected value is 102% of the measured frequency. Example:
                                // ResFreqVal 100 gives 102, and a returned 102 accepts 101 through
                                // 103.
                                int setfrequency = ObjComm.objhelper.nearestNumberToDouble((ResFreqVal + ((ResFreqVal * 2) / 100)));
                                QIMsgElement dummyfod = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.FODReferenceValue);
                                if (dummyfod?.DecodedVal < setfrequency - 1 || dummyfod?.DecodedVal > setfrequency + 1)
                                    MsgValidationTestCase.UpdateTestResult(TestResult.INCONCLUSIVE);
                                else
                                    MsgValidationTestCase.UpdateTestResult(TestResult.PASS);
                                MsgValidationTestCase.UpdateTestDesc("Tester set FOD/RF value to " + dummyfod?.DecodedVal.ToString("#0.##"));

                            }
                        }
                    }
                    else
                    {
                        MsgValidationTestCase.UpdateTestResult(TestResult.INCONCLUSIVE);
                        MsgValidationTestCase.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }

                }
                else
                {
                    MsgValidationTestCase.UpdateTestResult(TestResult.INCONCLUSIVE);
                    MsgValidationTestCase.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // When both packets are present, they update this one result object in turn before
                // it is attached.
                itest.AddTest(MsgValidationTestCase);
            }
            else
            {
                MsgValidationTestCase.UpdateTestResult(TestResult.INCONCLUSIVE);
                MsgValidationTestCase.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(MsgValidationTestCase);
            }
            return ret_Value;
        }
        #endregion
    }
}
