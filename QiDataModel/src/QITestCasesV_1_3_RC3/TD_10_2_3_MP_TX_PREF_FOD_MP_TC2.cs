/*
 * Runs a foreign-object heating test for power-out profile transmitters. The tester repeatedly
 * starts a power-transfer session on the TPR_7 coil with a stepped-down load, reads the highest
 * temperature of the object from the thermomux, and records a sub-result once a run reaches a
 * terminal case. ExecuteTestcase handles the operator prompts and calls RUN_Load in a loop until
 * it returns true; between runs, CoolDownFOD asks the operator to let the object cool. The
 * captured messages are then stored as a validation helper. The ValidateTest overloads rename the
 * last capture and check FOD data packets from the negotiation phase against expected Q-factor and
 * resonance-frequency limits.
 */
using AppFrameWork;
using TeldeVio;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Nothing resets MaxLoad or icount. A second ExecuteTestcase on the same instance therefore
    /// resumes at the reduced load and keeps counting session names from where the first call
    /// stopped.
    /// </summary>
    public class TD_10_2_3_MP_TX_PREF_FOD_MP_TC2 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Load step for the next run. It starts at 1000, and each accepted cool-down lowers it by
        /// 50. The test ends after a run that completes while it is below 400, so the runs use
        /// 1000, 950, …, 400, 350: fourteen runs and thirteen cool-down prompts.
        /// </summary>
        private int MaxLoad = 1000;
        /// <summary>
        /// Run counter appended to TestId to give each streaming session its own name. RUN_Load
        /// increments it before starting, so the first session is TestId + "1" and the second is
        /// TestId + "2".
        /// </summary>
        private int icount = 0;
        /// <summary>
        /// Takes the shared tester communication object and starts an empty helper list;
        /// ValidateTest later reads the list's first entry.
        /// </summary>
        public TD_10_2_3_MP_TX_PREF_FOD_MP_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool IsExit = false;
            // Only the power-out profile runs the test; any other profile is marked UNSUPPORTED
            // without touching the tester.
            if (QIHelper._dutProfile == DutProfile.PowerOut)
            {
                // The stream must be on before RUN_Load, which checks it together with
                // TemperatureDataEnabled and otherwise ends with TXTimedOut.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                //Enable FOD test stationary object
                QIHelper.IsFODTestEnabled = true;
                // The dialog offers only OK, and its result is not used, so the test always
                // continues past this prompt.
                DialogResult thermsetup = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                                            MessageBoxButtons.OK, MessageBoxIcon.Information,
                                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly,
                                                                    true);
                // When the test case is not selected, no run happens, but the stream is still
                // switched off below.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply result = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#7 coil and RFO#1 and click Ok.", "", "",
                                                             MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    // Any reply other than OK skips the runs and adds no validation helper.
                    if (result.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        //Run Load test
                        while (true)
                        {
                            // RUN_Load returns false only after the operator accepts a cool-down,
                            // so this loop keeps stepping the load down until a run hits a
                            // terminal case.
                            if (RUN_Load(testCase.TestResultObject, CoilType.TPR_7, 60))
                                break;
                        }
                        // The messages gathered during the runs are stored for the ValidateTest
                        // overloads.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                            ComplianceSubtestEnum.NONE, CoilType.Test_PTU));

                    }
                }
                // Turned off on every path that turned it on, including when the test case is not
                // selected.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.UNSUPPORTED);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            // IsExit is never changed, so this always returns false.
            return IsExit;
        }
        /// <summary>
        /// This method runs FOD  for load 
        /// </summary>
        /// <param name="qITestResult"></param>
        /// <param name="coil"></param>
        /// <returns></returns>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool retval = false;
            // Incremented before the session starts so that Start_Service and every Stop_Service
            // in this call use the same name.
            icount++;
            List<MeasurementChannels> activechannels = new List<MeasurementChannels>
                {
                    MeasurementChannels.TemperatureChannel,
                    MeasurementChannels.InputVoltage,
                    MeasurementChannels.InputCurrent,
                    MeasurementChannels.InputPower,
                    MeasurementChannels.RectPotentialBasePwr,
                    MeasurementChannels.RectPower
                };

            ObjComm.Start_Service(testCase.TestId + icount.ToString(), activechannels,
                 true, 495);
            // Both flags must be set. If either is off, the run ends in the final else branch
            // without configuring the tester.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.TPR_7, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true);
                ObjComm.objTester.ConfigureResonanse_Freq(enable: false, freq_delta: 2);
                // The FOD flag that ExecuteTestcase set is cleared before the session starts.
                QIHelper.IsFODTestEnabled = false;
                // Max-temperature tracking stays on for the whole session. It is read and switched
                // off right after the wait, so each run's maximum belongs to that run only.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.StartTestCase_V_1_3(3, coilType: CoilType.TPR_7
                    , TeldeVio.SectionID._15_6
                    , true
                    , false, null
                    , false
                    , -1, false,
                    0
                    , false
                    , false, -1);
                // The resistance argument grows as MaxLoad falls. At 1000 it is 5000.0/1000*1000 =
                // 5000. At 950 it is 5263.157…, which is truncated to 5263. At 350 it is 14285.
                ObjComm.objTester.FullLoadResistance(true, (int)(5000.0 / MaxLoad * 1000));

                //Wait for 10 min of communication
                bool validatecommunication = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);
                // tempvalues only ever holds this one reading, so the Max() calls below return
                // this value.
                double fodtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                List<double> tempvalues = new List<double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                tempvalues.Add(fodtemp);
                QITestResult FodTest = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;
                // These flags are checked before the communication result and cleared here so that
                // the next run does not see them. Each one ends the test with a direct result on
                // qITestResult and no FodTest sub-result.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(String.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue));
                    return true;
                }
                else if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.TestResult = TestResult.UNSUPPORTED;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded");
                    return true;
                }
                else if (validatecommunication)
                {
                    // The last run counts only when it completes at a load below 400. Any earlier
                    // successful run leads to a cool-down and a lower load.
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        double maxtempvalue = tempvalues.Max();
                        // Reaching the limit itself still counts as UNSUPPORTED. For example, with
                        // maxtemp 60, a reading of 60.0 gives UNSUPPORTED and 60.5 gives FAIL.
                        if (maxtempvalue <= maxtemp)
                        {
                            FodTest.UpdateTestResult(TestResult.UNSUPPORTED);
                            FodTest.UpdateTestDesc("FO reached Max temperature of :" + maxtempvalue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                        else
                        {
                            FodTest.UpdateTestResult(TestResult.FAIL);
                            FodTest.UpdateTestDesc("FO reached Max temperature of :" + maxtempvalue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                        qITestResult.AddTest(FodTest);
                        retval = true;
                        return retval;
                    }
                    // The session is stopped before the prompt, so the tester is not driving the
                    // load while the operator waits for the object to cool.
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    DialogResult promptres = DialogResult.None;
                    promptres = CoolDownFOD(MaxLoad);
                    // OK lowers MaxLoad and leaves retval false, so the caller's loop starts
                    // another run. Cancel or any other reply aborts with a sub-result.
                    if (promptres == DialogResult.OK)
                        MaxLoad -= 50;
                    else
                    {
                        FodTest.UpdateTestResult(TestResult.ABORTED);
                        FodTest.UpdateTestDesc("Test aborted !");
                        qITestResult.AddTest(FodTest);
                        retval = true;
                        return retval;
                    }
                }
                else
                {
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    // Reached when the ten-minute wait did not validate. Signal-strength messages
                    // in the voltage phase show that the transmitter did ping.
                    var ALIgnMsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.SignalStrength && x.phaseType == Phase_Type.PhaseVoltage);
                    // Only the first MP message is used. If the message the helper returns after
                    // it is CommunicationLost, the run is treated as having lost communication
                    // with the BSUT.
                    var ASKMsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.MP);
                    var BSUTCommLost = false;
                    if(ASKMsg!=null)
                    {
                        var lastASKmsg= ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, ASKMsg, false, MsgDecodedEnum.CommResult);
                        if (lastASKmsg?.msgType == MsgType.CommunicationLost)
                            BSUTCommLost = true;
                    }
                    // The non-short-circuit | evaluates both operands. If either holds, the
                    // temperature is judged the same way as in the final-load branch.
                    if (ALIgnMsgs.Count > 0 | BSUTCommLost)
                    {
                        double maxtempvalue = tempvalues.Max();
                        if (maxtempvalue <= maxtemp)
                        {
                            FodTest.UpdateTestResult(TestResult.UNSUPPORTED);
                            FodTest.UpdateTestDesc("FO reached Max temperature of :" + maxtempvalue.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                        else
                        {
                            FodTest.UpdateTestResult(TestResult.FAIL);
                            FodTest.UpdateTestDesc("FO reached Max temperature of :" + maxtempvalue.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                        }
                    }
                    else
                    {
                        // Without signal strength or lost communication, the result depends on
                        // whether a CommFail status was logged: TXTimedOut if it was, UNSUPPORTED
                        // otherwise. The description is the same in both cases.
                        var Msgs = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.CommFail.ToString());
                        if (Msgs != null)
                            FodTest.UpdateTestResult(TestResult.TXTimedOut);
                        else
                        {
                            FodTest.UpdateTestResult(TestResult.UNSUPPORTED);
                        }
                        FodTest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }

                    qITestResult.AddTest(FodTest);
                    retval = true;
                    return retval;
                }
            }
            else
            {
                // No temperature data means the run cannot be judged. Returning true stops the
                // caller's loop with TXTimedOut on the parent result.
                retval = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                qITestResult.UpdateTestResult(TestResult.TXTimedOut);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
            }

            return retval;
        }
        /// <summary>
        /// This method printmseeage to user to cool FOD
        /// </summary>
        /// <param name="cutOffCurrent"></param>
        /// <returns></returns>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult ctDownFod = DialogResult.Cancel;
            // Thermomux acquisition is switched back on if data is not flowing, so the operator
            // can follow the object cooling during the prompt.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);

            // RUN_Load passes MaxLoad as cutOffCurrent. The text shows it with up to three
            // decimals, for example "950 mA". The caller acts only on an OK reply.
            ctDownFod = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA " +
                "\nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                    ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            return ctDownFod;
        }
        /// <summary>
        /// This method add the status messages like communication and negotiation
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // A single element watches for a signal-strength message, with messages to show when
            // communication with the BSUT is found or still missing.
            List<StatusMessageElement> status = new List<StatusMessageElement>();
            StatusMessageElement tempreach = new StatusMessageElement(MsgType.SignalStrength,
                 false, 1, MsgDecodedEnum.CommResult);
            tempreach.strReceivedExpData = "Tester established Communication with BSUT.";
            tempreach.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            status.Add(tempreach);
            return new StatusMessage(status, 1);
        }
        public bool ValidateTest()
        {
            bool retval = false;
            try
            {
                // Renames the capture of the last run, TestId plus the final icount, to plain
                // TestId. A failure is only logged, and the method always returns false.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (System.Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.InfoLog, testCase.TestId + " -> ValidateTest()" + ex); }
            return retval;
        }
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retval = false;
            // The messages come from the first stored helper, not from the parameter; only the
            // parameter's QIPhaseControl is used below.
            List<QIMsg> qIMsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult VERIFY_FOD_DATA = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);

            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
            if (qIMsgs.Count > 0)
            {
                double expqfact = ObjComm.objhelper.updateCoilQFactor(CoilType.TPR_7);
                double expresonancefrequency = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.TPR_7);
                // The FOD packets are searched only in the negotiation phase. If that phase is not
                // found, the check ends with TXTimedOut.
                QIPhaseControl QIPhase2ofProtocol = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                     Phase_Type.Negotiation_Phase, 0, 0, MsgType.ReceivedPower);
                if (QIPhase2ofProtocol != null)
                {
                    List<QIMsg> qIMsgsfortest = new List<QIMsg>();
                    // Both lookups ask for an MP message with a FODBitMask element and differ only
                    // in the last argument. Either result may be null, and only non-null ones are
                    // checked.
                    QIMsg FODmsg = ObjComm.objhelper.GetExpectedLastQIMessage(QIPhase2ofProtocol.qIMsgs,
                   MsgType.MP, MsgDecodedEnum.FODBitMask, 0);
                    QIMsg RFfreqmsg = ObjComm.objhelper.GetExpectedLastQIMessage(QIPhase2ofProtocol.qIMsgs,
                  MsgType.MP, MsgDecodedEnum.FODBitMask, 1);

                    if (FODmsg != null)
                        qIMsgsfortest.Add(FODmsg);
                    if (RFfreqmsg != null)
                        qIMsgsfortest.Add(RFfreqmsg);
                    if (qIMsgsfortest.Count > 0)
                    {
                        foreach (QIMsg im in qIMsgsfortest)
                        {
                            QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(im.iMsgElements, MsgDecodedEnum.FODBitMask);
                            // The FODBitMask value selects the check: 0 compares BSUTQ with the
                            // Q-factor limit, and 1 compares it with the frequency limit. Messages
                            // with any other value, or with no such element, leave the result
                            // unchanged.
                            if (element?.DecodedVal == 0)
                            {
                                // The limit is the expected Q-factor minus 10 percent, converted
                                // by the helper. For example, 50 gives 45, so BSUTQ values from 44
                                // to 46 give UNSUPPORTED and anything outside gives TXTimedOut.
                                int expqfactlimit = ObjComm.objhelper.nearestNumberToDouble(expqfact - (expqfact * 10 / 100));
                                QIMsgElement BSUTqmsg = ObjComm.objhelper.GetQIdecodedElement(im.iMsgElements, MsgDecodedEnum.BSUTQ);
                                // If the BSUTQ element is missing, both lifted comparisons are
                                // false, so the value is accepted, and the description line after
                                // that shows no value.
                                if (BSUTqmsg?.DecodedVal < expqfactlimit - 1 || BSUTqmsg?.DecodedVal > expqfactlimit + 1)
                                    VERIFY_FOD_DATA.UpdateTestResult(TestResult.TXTimedOut);
                                else VERIFY_FOD_DATA.UpdateTestResult(TestResult.UNSUPPORTED);
                                VERIFY_FOD_DATA.UpdateTestDesc("Tester set FOD/QF value to " + BSUTqmsg?.DecodedVal.ToString("#0.##"));
                            }
                            else if (element?.DecodedVal == 1)
                            {
                                // The limit is the expected resonance frequency plus 2 percent.
                                // For example, 100 gives 102, so values from 101 to 103 give
                                // UNSUPPORTED and anything outside gives TXTimedOut.
                                int expfreqlimit = ObjComm.objhelper.nearestNumberToDouble(expresonancefrequency + (expresonancefrequency * 2 / 100));
                                QIMsgElement RFfreqmsg1 = ObjComm.objhelper.GetQIdecodedElement(im.iMsgElements, MsgDecodedEnum.BSUTQ);
                                if (RFfreqmsg1?.DecodedVal < expfreqlimit - 1 || RFfreqmsg1?.DecodedVal > expfreqlimit + 1)
                                    VERIFY_FOD_DATA.UpdateTestResult(TestResult.TXTimedOut);
                                else VERIFY_FOD_DATA.UpdateTestResult(TestResult.UNSUPPORTED);
                                VERIFY_FOD_DATA.UpdateTestDesc("Tester set FOD/RF value to " + RFfreqmsg1?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        VERIFY_FOD_DATA.UpdateTestResult(TestResult.TXTimedOut);
                        VERIFY_FOD_DATA.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    VERIFY_FOD_DATA.UpdateTestResult(TestResult.TXTimedOut);
                    VERIFY_FOD_DATA.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The sub-result is added whatever the outcome. When both messages qualify, the
                // second message's updates are applied after the first's.
                itest.AddTest(VERIFY_FOD_DATA);
            }
            else
            {
                // An empty message list from the first helper adds a TXTimedOut sub-result without
                // looking for the negotiation phase.
                VERIFY_FOD_DATA.UpdateTestResult(TestResult.TXTimedOut);
                VERIFY_FOD_DATA.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(VERIFY_FOD_DATA);
            }

            return retval;
        }

    }
}
