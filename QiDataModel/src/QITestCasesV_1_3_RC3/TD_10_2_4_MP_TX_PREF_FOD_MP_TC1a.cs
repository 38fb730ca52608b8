/*
 * Runs a medium-power foreign-object heating test. ExecuteTestcase prompts the operator to place
 * the object, then calls RUN_Load repeatedly; each pass starts a capture, configures the tester
 * for power transfer at the current MaxLoad, waits for messages or the temperature limit, and
 * records a temperature or failure result. Between passes the operator cools the object and
 * MaxLoad drops by 50. MaxLoad and icount carry state across passes. The captured messages go into
 * qIvalidationhelpers, which the two-argument ValidateTest checks against the coil's Q factor and
 * resonance frequency.
 */
namespace QiDataModel.QITestCasesV_1_3_RC3
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using TeldeVio;
    using AppFrameWork;
    using TelroTra;
    using QiDataModel.QITestCases;

    /// <summary>
    /// One instance holds the load and pass counter for a whole run, so ExecuteTestcase must be
    /// called before either ValidateTest overload.
    /// </summary>
    public class TD_10_2_4_MP_TX_PREF_FOD_MP_TC1a : iTestCase
    {
        #region Members

        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one entry after the load loop; the two-argument
        /// ValidateTest reads element 0, so it throws if ExecuteTestcase never reached that point.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Load set-point for the current pass, in the units CoolDownFOD shows as mA.
        /// ExecuteTestcase recomputes it before the loop, and RUN_Load lowers it by 50 after each
        /// cool-down.
        /// </summary>
        double MaxLoad = 1250;
        /// <summary>
        /// Counts RUN_Load passes and is never reset, so a second ExecuteTestcase on the same
        /// instance continues numbering from where the first stopped.
        /// </summary>
        int icount = 0;



        #region Properties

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
        #endregion

        #endregion



        #region Constructor

        public TD_10_2_4_MP_TX_PREF_FOD_MP_TC1a()
        {
            // The communication object is fetched in the constructor, so ObjComm is non-null from
            // the start unless GetTesterCommCfgObject returns null.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);            
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Always returns false; outcomes are reported only through the test result objects, not
        /// the return value.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Iscancelled = false;
            // Only medium-power transmitters are exercised; every other profile is marked not
            // applicable without touching the tester.
            if (QIHelper._dutProfile == DutProfile.Medium_Power)
            {
                // Turned on before RUN_Load because RUN_Load checks this flag and, if it is off,
                // fails at once with the thermomux error.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                int retVal = 0;

                DialogResult dr = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                // An unselected test case skips the loop but still has the temperature stream
                // switched off below.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    var response = FWAppObj.FWHost.ShowMessage("Please place RFO#1 in between TPR#MP3 and Base Station and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    if (response.ResponseButton == ResponseButton.OK)
                    {
                        // Converts the potential power into the starting load, e.g. a value of 15
                        // gives 15 × 1000 / 12000 × 1000 = 1250.
                        MaxLoad = QIHelper.PotentialPowerValue * 1000d / 12000d * 1000d;

                        ModuleHelper.IsSkip_testCase = false;
                        // RUN_Load returns false only when the operator clicks OK after a
                        // cool-down with MaxLoad at 400 or above. Starting from 1250 with steps of
                        // 50, at most eighteen cool-downs occur before MaxLoad falls below 400 and
                        // the next pass ends the loop.
                        while (!RUN_Load(testCase.TestResultObject, CoilType.COIL_Y1, 60))
                        {
                        }
                        // Snapshots the messages from the whole loop for the two-argument
                        // ValidateTest, which reads this list at index 0.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_A1));

                    }

                    // Undoes the enabling of both SRQ configurations that RUN_Load performs, and
                    // runs even if the operator did not confirm the object placement.
                    ObjComm.objTester.ConfigSRQMP(false, (int)(byte)QIHelper.PotentialPowerValue);
                    ObjComm.objTester.ConfigSRQGP(false, (int)(byte)QIHelper.PotentialPowerValue);

                }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                // Applies to any profile other than Medium_Power, not only the base profile named
                // in the text.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }


            return Iscancelled;
        }




        /// <summary>
        /// Returns true when the run should stop (result recorded, aborted, or setup error) and
        /// false only to request another pass at a lower load; maxtemp is the limit in °C used for
        /// the final pass or fail.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            
            bool Iscancelled = false;
            // Incremented before use, so the first capture is named TestId + "1", the next TestId
            // + "2", and so on.
            icount++;

            List<MeasurementChannels> channels = new List<MeasurementChannels>() { MeasurementChannels.WEST_POWER_1_VOLTAGE_1, MeasurementChannels.WEST_POWER_1_CURRENT_1, MeasurementChannels.WEST_POWER_1_VOLTAGE_2, MeasurementChannels.WEST_POWER_1_CURRENT_2, MeasurementChannels.WEST_SOUTH_TEMPERATURE, MeasurementChannels.WEST_NORTH_TEMPERATURE };
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), channels, true, 495);

            // Both the stream request and actual thermomux data are required; otherwise the pass
            // fails without configuring power transfer.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.COIL_Y1, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);                
                QIHelper.IsFODTestEnabled = false;
                // Enables max-value tracking just before the transfer so MaxTemperatureValue below
                // covers only this pass.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.objTester.SetPotentialPower((byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQMP(true, (int)(byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQGP(true, (int)(byte)QIHelper.PotentialPowerValue);
                ObjComm.StartTestCase_V_1_3(4, CoilType.COIL_Y1, SectionID.BPP_INITIAL_TEST_POWER_TRANSFER, true, false, null);
                ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 335, 500, 750 }, new List<double>() { 0, -.3, -.3 });
                // Derives the load resistance from MaxLoad, e.g. 12000 / 1250 × 1000 = 9600, and
                // 12000 / 1200 × 1000 = 10000, so each 50 step down raises the resistance.
                ObjComm.objTester.FullLoadResistance(true, (int)((12000 / MaxLoad) * 1000));
                // The boolean result selects the branch below: true leads to the load-step or
                // final-result logic, false to the check of whether power transfer was ever
                // reached.
                bool retVal = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
                // Read before tracking is disabled. myvalues then holds just this one reading, so
                // its Max() is this value.
                double thermomax = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                List<double> myvalues = new List<double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                myvalues.Add(thermomax);

                QITestResult fodtempcheck = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;
                // These two module-wide flags are cleared here so the next run starts clean; each
                // stops the capture and writes directly to the parent result, not to fodtempcheck.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                    return true;
                }
                if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    
                    qITestResult.TestResult = TestResult.NA;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                    return true;
                }

                if (retVal)
                {
                    // Below 400 the load is not stepped again, and this pass gives the final
                    // temperature verdict: NA at or under maxtemp, FAIL above it.
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        double m = myvalues.Max();
                        if (m <= maxtemp)
                        {
                            fodtempcheck.UpdateTestResult(TestResult.NA);
                            fodtempcheck.UpdateTestDesc("FO reached Max temperature of :" + m.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        else
                        {
                            fodtempcheck.UpdateTestResult(TestResult.FAIL);
                            fodtempcheck.UpdateTestDesc("FO reached Max temperature of :" + m.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        qITestResult.AddTest(fodtempcheck);
                        Iscancelled = true;
                        return Iscancelled;
                    }
                    else
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        DialogResult res = DialogResult.None;
                        // OK lowers MaxLoad by 50 and returns false so ExecuteTestcase calls
                        // RUN_Load again; Cancel records an aborted subtest and ends the loop.
                        res = CoolDownFOD(MaxLoad);
                        if (res == DialogResult.OK)
                            MaxLoad = MaxLoad - 50;
                        else
                        {
                            fodtempcheck.UpdateTestResult(TestResult.ABORTED);
                            fodtempcheck.UpdateTestDesc("Test aborted !");
                            qITestResult.AddTest(fodtempcheck);
                            Iscancelled = true;
                            return Iscancelled;
                        }
                    }
                }
                else
                {
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());

                    // Checks whether communication got as far as identification in the negotiation
                    // phase. The comparison reads as (msgType == Identification) == true.
                    List<QIMsg> iMsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.Identification == true && x.phaseType == Phase_Type.Negotiation_Phase);
                    // As an alternative sign of progress, finds the first ExIDHeader and checks
                    // whether the next decoded message after it is an ExIDPayload.
                    var iMsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.ExIDHeader == true);

                    var immediateMsg = false;
                    if (iMsg != null)
                    {
                        var reqMsg = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, iMsg, false, MsgDecodedEnum.SDP);
                        if (reqMsg != null && reqMsg.msgType == MsgType.ExIDPayload)
                        {
                            immediateMsg = true;
                        }
                    }

                    // If the transmitter communicated but the wait still failed, the measured
                    // temperature is judged against maxtemp just as on a normal final pass.
                    if (iMsgs.Count > 0 || immediateMsg )
                    {
                        double m = myvalues.Max();
                        if (m <= maxtemp)
                        {
                            fodtempcheck.UpdateTestResult(TestResult.NA);
                            fodtempcheck.UpdateTestDesc("FO reached Max temperature of :" + m.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        else
                        {
                            fodtempcheck.UpdateTestResult(TestResult.FAIL);
                            fodtempcheck.UpdateTestDesc("FO reached Max temperature of :" + m.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                        }
                    }
                    else
                    {
                        // A recorded timeout assertion marks the subtest as an exception; without
                        // one it is NA, with the same description either way.
                        AssersionMsg assMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.TIMEOUT_OCCURED.ToString());
                        if (assMsg != null)
                            fodtempcheck.UpdateTestResult(TestResult.Exception_Occured);
                        else
                            fodtempcheck.UpdateTestResult(TestResult.NA);
                        fodtempcheck.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }
                    qITestResult.AddTest(fodtempcheck);
                    Iscancelled = true;
                    return Iscancelled;
                }
            }
            else
            {
                // Reached when thermomux data is unavailable; the capture is stopped and the run
                // ends with an exception result on the parent.
                Iscancelled = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                qITestResult.UpdateTestResult(TestResult.Exception_Occured);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return Iscancelled;
        }

        /// <summary>
        /// Makes sure thermomux data is being produced, then blocks on an OK/Cancel dialog; the
        /// caller treats any result other than OK as an abort.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dr = DialogResult.Cancel;
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);

            return dr;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> eList = new List<StatusMessageElement>();
            StatusMessageElement e1 = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.SDP);
            e1.strReceivedExpData = "Tester established Communication with BSUT.";
            e1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            eList.Add(e1);

            // Wraps a single expectation for an Identification message, with the texts shown
            // depending on whether it has been received.
            return new StatusMessage(eList, 1);
        }

        #endregion

        /// <summary>
        /// Renames the last capture from TestId plus the final pass number to plain TestId. Any
        /// exception is logged, and the method always returns false.
        /// </summary>
        public bool ValidateTest()
        {

            var isError = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);

            }

            catch (System.Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.StackInfo, testCase.TestId + " -> ValidateTest()" + Ex);
            }


            return isError;
        }





        /// <summary>
        /// Always returns false; the outcome is added to itest as a single subtest whose result and
        /// description are overwritten for each FOD packet checked.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retvalue = false;
            // The emptiness check uses the stored list at index 0, while the phase lookup below
            // uses the qIvalidationhelper argument.
            List<QIMsg> qIMsgsReceived = qIvalidationhelpers[0].qIMsgs;
            QITestResult qiresult = new QITestResult("TD_10_2_4 : Verify FOD data packets", 1);
            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();

            if (qIMsgsReceived.Count > 0)
            {

                double qfactor = ObjComm.objhelper.updateCoilQFactor(CoilType.COIL_Y1);
                double resfreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.COIL_Y1);

                // Looks for the power-transfer phase in the captured phase data; a null result is
                // reported as a failure to reach the negotiation phase.
                var qiphases = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.NONE);
                if (qiphases != null)
                {
                    List<QIMsg> QIMsg_Fods = new List<QIMsg>();
                    // Two lookups that differ only in the fourth argument (0 and 1); each non-null
                    // result is checked below by its decoded ExtendedConfBit.
                    var fodbit = ObjComm.objhelper.GetExpectedLastQIMessage(qiphases.qIMsgs, MsgType.ExIDHeader, MsgDecodedEnum.ExtendedConfBit, 0, -1);
                    var rfbit = ObjComm.objhelper.GetExpectedLastQIMessage(qiphases.qIMsgs, MsgType.ExIDHeader, MsgDecodedEnum.ExtendedConfBit, 1, -1);
                    if (fodbit != null)
                        QIMsg_Fods.Add(fodbit);
                    if (rfbit != null)
                        QIMsg_Fods.Add(rfbit);
                    if (QIMsg_Fods.Count > 0)
                    {
                        foreach (var item in QIMsg_Fods)
                        {
                            var fodelement = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.ExtendedConfBit);
                            // A null element makes the lifted comparison false, so that packet is
                            // skipped. Bit 0 is reported as a Q-factor value, bit 1 as a
                            // resonance-frequency value.
                            if (fodelement?.DecodedVal == 0)
                            {
                                // Expected value is the Q factor less 10 percent, rounded by
                                // nearestNumberToDouble, with ±1 allowed, e.g. a Q factor of 50
                                // gives 45, so readings from 44 to 46 pass.
                                var lowlimit = ObjComm.objhelper.nearestNumberToDouble(qfactor - (qfactor * 10) / 100);
                                var fodaread = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.FOD_Values);
                                // With a null reading both lifted comparisons are false, so a
                                // missing FOD value falls into the NA branch.
                                if (fodaread?.DecodedVal < (lowlimit - 1) || fodaread?.DecodedVal > (lowlimit + 1))
                                    qiresult.UpdateTestResult(TestResult.Exception_Occured);
                                else
                                    qiresult.UpdateTestResult(TestResult.NA);
                                qiresult.UpdateTestDesc("Tester set FOD/QF value to " + fodaread?.DecodedVal.ToString("#0.##"));
                            }

                            else if (fodelement?.DecodedVal == 1)
                            {
                                // Expected value is the resonance frequency plus 2 percent, with
                                // ±1 allowed, e.g. 100 gives 102, so readings from 101 to 103
                                // pass.
                                var highlimit = ObjComm.objhelper.nearestNumberToDouble(resfreq + resfreq * 2 / 100);
                                var rfaread = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.FOD_Values);
                                if (rfaread?.DecodedVal < (highlimit - 1) || rfaread?.DecodedVal > (highlimit + 1))
                                    qiresult.UpdateTestResult(TestResult.Exception_Occured);
                                else
                                    qiresult.UpdateTestResult(TestResult.NA);

                                qiresult.UpdateTestDesc("Tester set FOD/RF value to " + rfaread?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        qiresult.UpdateTestResult(TestResult.Exception_Occured);
                        qiresult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qiresult.UpdateTestResult(TestResult.Exception_Occured);
                    qiresult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(qiresult);
            }
            else
            {
                qiresult.UpdateTestResult(TestResult.Exception_Occured);
                qiresult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qiresult);
            }


            return retvalue;
        }
    }
}
