/*
 * Runs a foreign-object heating test on an MP-profile base station. After two operator prompts,
 * ExecuteTestcase calls RUN_Load repeatedly. Each run starts a capture service, configures the
 * tester, waits for FOD data packets and then either stops with a verdict or asks the operator to
 * cool the object down and retries at a load 50 mA lower. The MaxLoad and icount fields carry this
 * state between runs. Afterwards the two ValidateTest overloads rename the last capture and check
 * the FOD reference values the tester sent during negotiation against the coil's quality factor
 * and resonance frequency.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Plugs into the iTestCase framework. ValidateTest(helper, itest) reads the helper that
    /// ExecuteTestcase adds, so it only works after ExecuteTestcase has run to the end.
    /// </summary>
    public class TD_10_2_4_MP_TX_PREF_FOD_MP_TC4a : QITestCases.iTestCase
    {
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
        #endregion Properties

        #region Fields

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Load current in mA, as shown by the cool-down prompt. ExecuteTestcase recomputes it from
        /// the potential power, and each cool-down retry lowers it by 50.
        /// </summary>
        private double MaxLoad = 1250;
        /// <summary>
        /// Counts RUN_Load calls. It is appended to TestId so that each attempt's capture service
        /// has its own name, and ValidateTest() later uses it to find the last capture.
        /// </summary>
        private Int32 icount = 0;
        #endregion Fields

        #region Constructor
        public TD_10_2_4_MP_TX_PREF_FOD_MP_TC4a()
        {
            // The constructor takes the shared tester communication object and creates the empty
            // validation list that ExecuteTestcase fills.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Only MP-profile devices run the test; every other profile is marked NA without
            // touching the tester.
            if (QIHelper._dutProfile == DutProfile.MP)
            {
                // Turns on temperature streaming before the first run, because RUN_Load does
                // nothing but mark NeedsInspection when the stream or thermomux data is off.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                int index = 0;
                DialogResult diagresult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                    ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    // Unselected tests skip the placement prompt and the run loop, but temperature
                    // streaming is still switched off below.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        WebUIMessageReply messageReply = FWAppObj.FWHost.ShowMessage("Please place RFO#1 off center in between TPR#MP3 and Base Station and click Ok.",
                               "", "BaseStation/GUI_TPR/Half_Off_Center_Image.png", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                        if (messageReply.ResponseButton == ResponseButton.OK)
                        {
                            // Scales the potential power by 1000/12000 and again by 1000 to get
                            // the starting load current, which replaces the default of 1250.
                            MaxLoad = (QIHelper.PotentialPowerValue * 1000 / 12000) * 1000;
                            ModuleHelper.IsSkip_testCase = false;
                            // RUN_Load returns false only after a reset when the operator confirms
                            // cool-down with MaxLoad at 400 or more. That path lowers MaxLoad by
                            // 50, so starting from 1250 the loop runs at most 19 times before the
                            // MaxLoad < 400 branch ends it.
                            while (true)
                            {
                                if(RUN_Load(testCase.TestResultObject, CoilType.RFO1_2, 60))
                                    break;
                            }

                          // Stores the messages gathered during the runs so that
                          // ValidateTest(helper, itest) can later read them as
                          // qIvalidationhelpers[0].
                          qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.OBJECT));
                          // Turns off the SRQ MP/GP configuration that RUN_Load turned on for each
                          // run.
                          ObjComm.objTester.ConfigSRQMP(false, (Int32)(byte)QIHelper.PotentialPowerValue);
                        ObjComm.objTester.ConfigSRQGP(false, (Int32)(byte)QIHelper.PotentialPowerValue);
                    }

                    }
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                // The non-MP branch writes only the NA result and description.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }

            return retVal;
        }

        /// <summary>
        /// Runs one load attempt and gives its outcome to ExecuteTestcase's loop. It returns true
        /// when a verdict is recorded or the test is abandoned, and false when the operator has
        /// accepted a cool-down and the next attempt should use a lower load. Every path stops the
        /// capture service it started.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult,CoilType coil,int maxtemp)
        {
            bool retVal = false;
            // Increments before the name is built, so the first attempt's service is TestId + "1".
            icount += 1;
            List<MeasurementChannels> measurementChannelslist =
                new List<MeasurementChannels> {
                    MeasurementChannels.FSK_COMM_CURRENT_RX, MeasurementChannels.I_LOAD, MeasurementChannels.PROP_LEVEL, MeasurementChannels.VSET_PRIM_COIL,
                MeasurementChannels.VFOD_GAIN, MeasurementChannels.NOISE_TEST2_COMM_CURRENT_RX };
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), measurementChannelslist, true, 495);
            // Both the stream flag and live thermomux data are needed; without them the attempt
            // ends at once with NeedsInspection.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.RFO1_2, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                QIHelper.IsFODTestEnabled = false;
                // Turns on max-temperature tracking so that MaxTemperatureValue covers only this
                // attempt; it is turned off again as soon as the wait returns.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.objTester.SetPotentialPower((byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQMP(true, (Int32)(byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQGP(true, (Int32)(byte)QIHelper.PotentialPowerValue);
                ObjComm.StartTestCase_V_1_3(4, CoilType.RFO1_2, SectionID.PWR_CTRL_ERROR_PACKET_HANDLING, true, false, null, false, -1, false, 0);
                ObjComm.objTester.rPMultiRangeOffset(true,new List<int>() { 335,500,750 }, new List<double>() { 0, -0.3, -0.3 });
                // Turns the load current into the value sent to the tester. At MaxLoad 1250 this
                // sends (int)(12000 / 1250 * 1000) = 9600, and after one retry at 1200 it sends
                // 10000.
                ObjComm.objTester.FullLoadResistance(true, (int)(12000 / MaxLoad * 1000));
               // Blocks for up to the ten-minute delay, or until the status element from
               // AddStatusMsgs resolves or maxtemp is exceeded. It returns whether a reset
               // happened. The skip, retry-limit and temperature flags it may set are checked
               // below.
               bool isResetocurred = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, 
                    ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
                Double currmaxTemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                List<Double> listmaxTemp = new List<Double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                // The list holds only this attempt's peak, so Max() below equals currmaxTemp.
                listmaxTemp.Add(currmaxTemp);
                QITestResult test = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;
                // The over-temperature flag is cleared before returning so that a later test does
                // not see it. The FAIL verdict goes on the parent result, not on the sub-test.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)",
                        FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                    return true;
                }

                // A digital-ping retry overflow ends the attempt with NA on the parent result, and
                // its flag is cleared first.
                if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    qITestResult.TestResult = TestResult.NA;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                    return true;
                }
                // A reset means the transmitter cut power. Below 400 mA the temperature is judged;
                // otherwise the load is lowered and the attempt is retried.
                if (isResetocurred)
                {
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                        Double maxValue = listmaxTemp.Max();
                        // A peak equal to maxtemp still counts as NA; only a peak strictly above
                        // it fails. For example, with maxtemp 60 a peak of 60.0 gives NA and 60.5
                        // gives FAIL.
                        if (maxValue <= maxtemp)
                        {
                            test.UpdateTestResult(TestResult.NA);
                            test.UpdateTestDesc(
                                   "FO reached Max temperature of :" + maxValue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        else
                        {
                            test.UpdateTestResult(TestResult.FAIL);
                            test.UpdateTestDesc(
                                         "FO reached Max temperature of :" + maxValue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        qITestResult.AddTest(test);
                        retVal = true;
                        return retVal;
                    }
                    else
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                        DialogResult res = DialogResult.None;
                        // The operator must wait for the object to return to ambient before the
                        // next, lighter attempt. Cancel ends the loop with NOT_TESTED.
                        res = CoolDownFOD(MaxLoad);
                        if (res == DialogResult.OK)
                            MaxLoad -= 50;
                        else
                        {
                            test.UpdateTestResult(TestResult.NOT_TESTED);
                            test.UpdateTestDesc("Test aborted !");
                            qITestResult.AddTest(test);
                            retVal = true;
                            return retVal;
                        }
                    }
                }
                else
                {
                    // With no reset, the verdict depends on whether FOD traffic was actually seen
                    // in the captured messages.
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    List<QIMsg> fodqifmdata =
                        ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.QI_FMD_APP_REPORT && x.phaseType == Phase_Type.PT_FOD_APP);
                    // Only the first negotiation configuration message is checked. The message
                    // right after it, found through the DIGITAL_PING_FOD_ONLY element, shows
                    // whether the device reported too many FOD digital-ping retries, which also
                    // counts as reaching the FOD stage.
                    QIMsg negconQimsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.NEGOTIATION_CONFLG);

                    bool FodDigitalPingRetryExceedExpected = false;
                    if (negconQimsg != null)
                    {
                        QIMsg fodqimsg = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, negconQimsg, false,
                            MsgDecodedEnum.DIGITAL_PING_FOD_ONLY);
                        if (fodqimsg != null && fodqimsg.msgType == MsgType.FODDigitalPingRetryExceedsMaxCount)
                            FodDigitalPingRetryExceedExpected = true;
                    }

                    // The temperature is judged the same way as in the low-load reset branch: at
                    // or below maxtemp gives NA, above it gives FAIL.
                    if (fodqifmdata.Count > 0 || FodDigitalPingRetryExceedExpected)
                    {
                        Double maxValue = listmaxTemp.Max();
                        if (maxValue <= maxtemp)
                        {
                            test.UpdateTestResult(TestResult.NA);
                            test.UpdateTestDesc(
                                   "FO reached Max temperature of :" + maxValue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]");
                        }
                        else
                        {
                            test.UpdateTestResult(TestResult.FAIL);
                            test.UpdateTestDesc(
                                         "FO reached Max temperature of :" + maxValue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]");
                        }
                    }
                    else
                    {
                        // If the firmware asserted a negotiation status, the missing power
                        // transfer needs inspection; otherwise the test is marked NA.
                        AssersionMsg assersionMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.STATUS_NEGOCIATION.ToString());
                        if (assersionMsg != null)
                            test.UpdateTestResult(TestResult.NeedsInspection);
                        else
                            test.UpdateTestResult(TestResult.NA);
                        test.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }
                    qITestResult.AddTest(test);
                    retVal = true;
                    return retVal;
                }
            }
            else
            {
                // Returns true so that ExecuteTestcase's loop ends instead of retrying without
                // temperature data.
                retVal = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                qITestResult.UpdateTestResult(TestResult.NeedsInspection);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }
            return retVal;
        }

        /// <summary>
        /// Asks the operator to wait for cool-down after the transmitter cut power at cutOffCurrent
        /// mA. OK lets RUN_Load retry at a lower load, and any other reply aborts the test.
        /// </summary>
        public DialogResult CoolDownFOD(Double cutOffCurrent)
        {
            DialogResult diag  = DialogResult.Cancel;

            // Turns the thermomux back on if its data has stopped, so that the operator can watch
            // the object cool.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            // The current is formatted with "#0.###", so 1250 shows as "1250" and 1187.5 as
            // "1187.5".
            diag = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
               ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return diag;
        }

        /// <summary>
        /// Builds the one status element that the wait in RUN_Load watches: a QI_FMD_APP_REPORT
        /// with its DIGITAL_PING_FOD_ONLY element. The two strings are the texts shown when that
        /// message has and has not yet been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> element = new List<StatusMessageElement>();
            var statuselement = new StatusMessageElement(MsgType.QI_FMD_APP_REPORT, false, 1,
                MsgDecodedEnum.DIGITAL_PING_FOD_ONLY);
            statuselement.strReceivedExpData = "Tester established Communication with BSUT.";
            statuselement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            element.Add(statuselement);
            return new StatusMessage(element, 1);
        }

        /// <summary>
        /// Renames the capture of the last attempt (TestId + icount) to plain TestId. Any exception
        /// is only written to the debug log, and the method returns false either way.
        /// </summary>
        public bool ValidateTest()
        {
            bool blnretVal = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return blnretVal;
        }

        /// <summary>
        /// Checks the FOD reference values the tester sent in the negotiation phase and adds one
        /// sub-result to itest. The message count comes from qIvalidationhelpers[0], which
        /// ExecuteTestcase must have filled, while the phase search uses the qIvalidationhelper
        /// argument.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool reval = false;
            List<QIMsg> filteredmsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult result = new QITestResult("TD_10_2_4 : Verify FOD data packets", 1);
            QIProtocolTimeParams ptpram = new QIProtocolTimeParams();
            if (filteredmsgs.Count > 0)
            {
                // Quality factor and resonance frequency of the RFO1_2 coil are the bases for the
                // two expected reference values below.
                Double QualityFactor = ObjComm.objhelper.updateCoilQFactor(CoilType.RFO1_2);
                Double _resonanseFreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.RFO1_2);
                // Finds the negotiation phase that holds a FODStatus message. If none is found,
                // the BSUT is reported as never having entered negotiation.
                QIPhaseControl themlphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                    Phase_Type.PT_NEGOTIATION, 0, 0, MsgType.FODStatus);
                if (themlphase != null)
                {
                    List<QIMsg> qimsgs = new List<QIMsg>();
                    // Takes the last configuration message for each digital-ping signal type, 0
                    // and 1. The loop below checks each of them and updates the same result
                    // object.
                    QIMsg petflg = ObjComm.objhelper.GetExpectedLastQIMessage(themlphase.qIMsgs, MsgType.NEGOTIATION_CONFLG, MsgDecodedEnum.DIGITAL_PING_SIG_TYPE, 0);
                    QIMsg plgflg = ObjComm.objhelper.GetExpectedLastQIMessage(themlphase.qIMsgs, MsgType.NEGOTIATION_CONFLG, MsgDecodedEnum.DIGITAL_PING_SIG_TYPE, 1);
                    if (petflg != null)
                        qimsgs.Add(petflg);
                    if (plgflg != null)
                        qimsgs.Add(plgflg);
                    if (qimsgs.Count > 0)
                    {
                        foreach (QIMsg item in qimsgs)
                        {
                            QIMsgElement themlRetools = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.DIGITAL_PING_SIG_TYPE);
                            if (themlRetools != null && themlRetools.DecodedVal == 0)
                            {
                                // Signal type 0 must carry 90% of the quality factor, rounded,
                                // with ±1 allowed. For example, Q 50 gives 45, so RF_REF values
                                // from 44 to 46 give NA.
                                int _ratangl1 = ObjComm.objhelper.nearestNumberToDouble(QualityFactor - (QualityFactor * 10 / 100));
                                QIMsgElement maxtemp = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.RF_REF);
                                // If the RF_REF element is missing, both lifted comparisons with
                                // null are false, so the result is NA and the description ends
                                // without a value.
                                if (maxtemp?.DecodedVal < _ratangl1 - 1 || maxtemp?.DecodedVal > _ratangl1 + 1)
                                    result.UpdateTestResult(TestResult.NeedsInspection);
                                else
                                    result.UpdateTestResult(TestResult.NA);
                                result.UpdateTestDesc("Tester set FOD/QF value to " + maxtemp?.DecodedVal.ToString("#0.##"));
                            }
                            else
                            if (themlRetools != null && themlRetools.DecodedVal == 1)
                            {
                                // Signal type 1 must carry 102% of the resonance frequency,
                                // rounded, with ±1 allowed. For example, 100 gives 102, so values
                                // from 101 to 103 are accepted.
                                int _ratangl2 = ObjComm.objhelper.nearestNumberToDouble(_resonanseFreq + (_resonanseFreq * 2 / 100));
                                QIMsgElement maxtemp = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.RF_REF);
                                if (maxtemp?.DecodedVal < _ratangl2 - 1 || maxtemp?.DecodedVal > _ratangl2 + 1)
                                    result.UpdateTestResult(TestResult.NeedsInspection);
                                else
                                    result.UpdateTestResult(TestResult.NA);
                                result.UpdateTestDesc("Tester set FOD/RF value to " + maxtemp?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        result.UpdateTestResult(TestResult.NeedsInspection);
                        result.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    result.UpdateTestResult(TestResult.NeedsInspection);
                    result.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                itest.AddTest(result);
            }
            else
            {
                // An empty message list from the runs gives NeedsInspection without any phase
                // search.
                result.UpdateTestResult(TestResult.NeedsInspection);
                result.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(result);
            }
            return reval;
        }
        #endregion Constructor
    }
}
