/*
 * Runs a Qi foreign-object heating test for EPP power transmitters. The operator places a receiver
 * coil and a foreign object, the tester looks for a coil position where the transmitter accepts
 * FOD status packets, and then it loads the transmitter again and again while it watches the
 * object's temperature on a thermomux channel. ExecuteTestcase drives the sequence: it calls
 * findCriticalPosition once, then calls RUN_Load in a loop until RUN_Load returns true, and
 * CoolDownFOD pauses between load steps. Verdicts and sub-results go into
 * testObj.TestResultObject, and ValidateTest then checks the FOD packet payloads sent during
 * negotiation. MaxLoad and IterateCount are not reset by ExecuteTestcase, so they carry over if
 * the same instance runs again.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using Newtonsoft.Json;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// Test case object; the framework uses its testCase, ObjComm and qIvalidationhelpers
    /// properties and calls ExecuteTestcase and then the ValidateTest overloads.
    /// </summary>
    public class TD_10_1_8_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1a : iTestCase
    {
        /// <summary>
        /// Holds the test id and result object; ExecuteTestcase reads it both through this property
        /// and through testObj, so the two are one object.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
       }

        /// <summary>
        /// Shared tester communication object, taken from QI_TesterCommCfg.GetTesterCommCfgObject
        /// in the constructor.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Captured message sets. ExecuteTestcase appends one entry on each path that starts the
        /// streaming service, and ValidateTest(QIvalidationhelper, QITestResult) reads its messages
        /// from entry 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Counts RUN_Load calls; ExecuteTestcase and ValidateTest build the capture name TestId +
        /// icount from it, so both see the same suffix.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Message-count baselines, passed to every waitforvalidMsgsFOD_PrePower call; they are
        /// refreshed before the load loop and after each cool-down.
        /// </summary>
        int iFWmsgCount = 0;
        int iQImsgCount = 0;
        List<double> itempvalues = new List<double>();
        /// <summary>
        /// Current load figure for RUN_Load: the resistance sent to the tester is (12000 / MaxLoad)
        /// * 1000, and each accepted cool-down lowers MaxLoad by 50.
        /// </summary>
        double MaxLoad = 666.666;
      

        /// <summary>
        /// Resets the firmware message baseline and creates an empty validation list, so
        /// qIvalidationhelpers is never null before the first Add.
        /// </summary>
        public TD_10_1_8_MP_TX_FOD_BEFORE_POWER_FO_CRITIC_TC1a()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        /// <summary>
        /// Entry point; it records its verdicts in the test result object rather than in the return
        /// value.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bSuccess = false;
            DialogResult result = DialogResult.Cancel;            

            // Only EPP profiles with potentialPower of at least 3 run the measurement; any other
            // product gets a BENIGN result and skips straight to the SRQ reset at the end.
            if ((int)ModuleHelper.potentialPower >= 3 && QIHelper._dutProfile == DutProfile.EPP)
            {
                iFWmsgCount = 0;
                // Temperature streaming is switched on before the probe prompt, and the check at
                // 75 needs both this flag and TemperatureDataEnabled to be true.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                result = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.",
                              ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                // An unselected test case still gets the probe prompt but starts no streaming
                // service and records nothing.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    result = FWAppObj.FWHost.ShowMessage("Place the TPR#MP1B simultaneously with the Foreign Object(RFO#4) on the Power Transmitter then click Ok.",
                              ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                            MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                    if (result == DialogResult.OK)
                    {
                        // FOD testing in QIHelper is turned off before streaming; RUN_Load and
                        // findCriticalPosition also set it to false before their own waits.
                        QIHelper.IsFODTestEnabled = false;
                        List<MeasurementChannels> listmeasure = new List<MeasurementChannels>() { MeasurementChannels.Tx_Input_Current_precise, MeasurementChannels.Tx_Input_Voltage_precise, MeasurementChannels.Tx_BuckConverter_Temperature, MeasurementChannels.Thermo_Mux_OUT_1, MeasurementChannels.Thermo_Mux_OUT_2, MeasurementChannels.Tx_BuckConverter_Current };
                        // The capture is first named TestId + "0_Position". The no-thermomux and
                        // no-position paths stop it under that name, and the success path stops it
                        // under TestId + icount.
                        ObjComm.Start_Service(testCase.TestId+"0_Position", listmeasure, true, 495);
                        if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        {
                            // findCriticalPosition returns true only once the transmitter ACKs FOD
                            // status packets; abort, skip, retry exhaustion and missing power
                            // transfer all return false.
                            if (findCriticalPosition(testObj.TestResultObject))
                            {
                                // These counts are taken after positioning, so the load waits in
                                // RUN_Load start from messages that come in later.
                                iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
                                iQImsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
                                ModuleHelper.IsSkip_testCase = false;
                                // RUN_Load returns false only when a cool-down was confirmed while
                                // MaxLoad is still above 400. Each pass of the empty loop
                                // therefore runs one lower-load step; starting from 666.666 the
                                // sixth confirmed cool-down gives 366.666 and ends the loop.
                                while (!RUN_Load(testObj.TestResultObject, CoilType.MP1B_RFO4_60, 60))
                                {
                                }
                                // icount now equals the number of RUN_Load calls, which is the
                                // suffix ValidateTest() later looks for when it renames the
                                // capture.
                                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                            }
                            else
                            {
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                                ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            }
                        }
                        else
                        {
                            qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
                            ObjComm.Stop_Service(testCase.TestId + "0_Position");
                            // A missing thermomux stream gives a WARNING instead of a FAIL,
                            // because no temperature could be judged.
                            testObj.TestResultObject.UpdateTestResult(TestResult.WARNING);
                            testObj.TestResultObject.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.");
                        }
                    }
                }
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.BENIGN);
                testObj.TestResultObject.UpdateTestDesc("This testcase is only applicable to EPP Power Transmitter Products having a Potential Load Power of 8W or higher");
            }
            // Turns off the SRQ configuration that findCriticalPosition switches on with value 8;
            // this runs on every path, the non-EPP one included.
            ObjComm.objTester.ConfigSRQMP(false, 15);
            ObjComm.objTester.ConfigSRQGP(false, 15);
            return bSuccess;
        }

        /// <summary>
        /// Counts findCriticalPosition calls, recursive ones included, and limits the retries
        /// there.
        /// </summary>
        int IterateCount = 0;
        /// <summary>
        /// Runs one load step at the current MaxLoad and reports whether the test has reached a
        /// final verdict. It returns true after a high-temperature stop, abort, skip, cancel, a
        /// final verdict once MaxLoad falls to 400 or below, or any unvalidated wait. It returns
        /// false only to ask the caller for another, lower-load step.
        /// </summary>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {
            bool bSuccess = false;
            icount++;
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            // With MaxLoad at 666.666 this sends (int)(18.000018 * 1000) = 18000, the same value
            // findCriticalPosition uses. After one step MaxLoad is 616.666, which gives 19459.48
            // truncated to 19459, so the resistance rises as MaxLoad falls.
            ObjComm.objTester.FullLoadResistance(true, (int)((12000d / MaxLoad) * 1000d));
            bool ptvalidation = ObjComm.waitforvalidMsgsFOD_PrePower(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount,
                iQImsgCount, AddStatusMsgs_A(), 600, maxtemp);
            // A second wait runs only if the first one failed while power was still being
            // reported: the last Qi message is ReceivedPower, the FOD did not reach its maximum
            // temperature, and the transmitter raised no ePTNoResp assertion.
            if (!ptvalidation && ObjComm.m_StrmSrv.QiMsgList.Last().msgType == MsgType.ReceivedPower && !ModuleHelper.fodReachedMaxTemp
                && ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.ePTNoResp) == null)
            {
                List<QIMsg> qilistMsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.ReceivedPower);
                // Span from the first ReceivedPower start to the last one's stop, taken over the
                // whole message list and not only messages after the baseline.
                double lastimeoutend = qilistMsgs.Last().dStopTime - qilistMsgs.First().dStartTime;
                int ifodstartdelay = 0;
                if (lastimeoutend < ObjComm.QITimingParameters._10_MinutesDelay)
                    ifodstartdelay = ObjComm.QITimingParameters._10_MinutesDelay - (int)lastimeoutend;
                ptvalidation = ObjComm.waitforvalidMsgsFOD_PrePower(10, ifodstartdelay + 10, iFWmsgCount,
                    iQImsgCount, AddStatusMsgs_A(), ifodstartdelay, maxtemp);
            }
            // The maximum temperature is read before max tracking is switched off. values1 holds
            // only this one value, so values1.Max() below is that same reading.
            double max = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
            List<double> values1 = new List<double>();
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
            values1.Add(max);
            QITestResult objqitest = new QITestResult("FOD Temperature check");
            ModuleHelper.IsTestcasesavin = false;
            // The high-temperature flag is cleared here so the next step or test does not see it;
            // this check comes before the abort and skip checks, so it wins over them.
            if (ModuleHelper.fodReachedMaxTemp)
            {
                ModuleHelper.fodReachedMaxTemp = false;
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", values1.Max()));
                return true;
            }
            else if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return true;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return true;
            }
            else
            {
                if (ptvalidation)
                {
                    DialogResult result = DialogResult.None;
                    // A validated wait means the transmitter removed power. The operator must let
                    // the FOD cool and confirm with OK, or cancel to end the test.
                    result = CoolDownFOD(MaxLoad);
                    if (result == DialogResult.OK)
                    {
                        MaxLoad = MaxLoad - 50;
                        // Above 400 the method falls through to return false, and ExecuteTestcase
                        // calls it again at the reduced load.
                        if (MaxLoad <= 400)
                        {
                            var temp = values1.Max();
                            // A maximum of zero or below is treated as a failed thermomux read,
                            // not as a temperature.
                            if (temp > 0)
                            {
                                // The limit is inclusive: a reading equal to maxtemp is BENIGN,
                                // and the text shows the reading with up to three decimals.
                                if (temp <= maxtemp)
                                {
                                    objqitest.UpdateTestResult(TestResult.BENIGN);
                                    objqitest.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                                else
                                {
                                    objqitest.UpdateTestResult(TestResult.FAIL);
                                    objqitest.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                                }
                            }
                            else
                            {
                                objqitest.UpdateTestResult(TestResult.WARNING);
                                objqitest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                            }
                            qITestResult.AddTest(objqitest);
                            bSuccess = true;
                            return bSuccess;
                        }

                    }
                    else
                    {
                        objqitest.UpdateTestResult(TestResult.ABORTED);
                        objqitest.UpdateTestDesc("Test aborted !");
                        qITestResult.AddTest(objqitest);
                        bSuccess = true;
                        return bSuccess;
                    }
                }
                else
                {
                    // Without a validated wait, the temperature verdict is given only if at least
                    // one ReceivedPower message from the power transfer phase was captured;
                    // otherwise the transmitter never delivered power and the result is a WARNING.
                    List<QIMsg> powerTransferPhaseMsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.ReceivedPower && x.phaseType == Phase_Type.Power_Transfer_Phase);
                    var temp = values1.Max();
                    if (powerTransferPhaseMsgs.Count > 0)
                    {
                        if (temp > 0)
                        {
                            if (temp <= maxtemp)
                            {
                                objqitest.UpdateTestResult(TestResult.BENIGN);
                                objqitest.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                            else
                            {
                                objqitest.UpdateTestResult(TestResult.FAIL);
                                objqitest.UpdateTestDesc("FO reached Max temperature of :" + temp.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]");
                            }
                        }
                        else
                        {
                            objqitest.UpdateTestResult(TestResult.WARNING);
                            objqitest.UpdateTestDesc("Error while reading thermomux data, please retry again with changing USB port");
                        }
                    }
                    else
                    {
                        objqitest.UpdateTestResult(TestResult.WARNING);
                        objqitest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase");
                    }
                    qITestResult.AddTest(objqitest);
                    bSuccess = true;
                    return bSuccess;
                }

            }
            return bSuccess;
        }

        /// <summary>
        /// Called between load steps. It moves both message baselines to the current list sizes, so
        /// the next wait ignores messages from earlier steps. It then asks the operator to confirm
        /// cool-down, and the cutoff value is shown with up to three decimals.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            iFWmsgCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;
            iQImsgCount = ObjComm.m_StrmSrv.QiMsgList.Count;
            // Turns the thermomux back on if its data stream dropped, so the next step can still
            // read temperatures.
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true);
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
                "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return result;
        }


        /// <summary>
        /// Configures the tester for the MP1B_RFO4_60 coil with 8 W potential power and waits for a
        /// FOD status response. It recurses while the transmitter neither ACKs the packets nor
        /// stops responding. It returns true only when the response is ACK and the FO position can
        /// be fixed.
        /// </summary>
        public bool findCriticalPosition(QITestResult qITestResult)
        {
            bool bSuccess = false;
            // IterateCount goes up on every call, recursive ones included, and the field is never
            // reset, so the retry limit counts across the whole life of the instance.
            IterateCount++;
            ObjComm.objTester.ClearPrevTestCase();
            ObjComm.objTester.CoilSelection(CoilType.MP1B_RFO4_60, true);
            ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
            ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
            QIHelper.IsFODTestEnabled = false;
            FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
            ObjComm.objTester.SetPotentialPower(8);
            ObjComm.objTester.ConfigSRQMP(true, 8);
            ObjComm.objTester.ConfigSRQGP(true, 8);
            // The tester must be fully configured, with coil, reference Q factor, resonance
            // frequency, potential power and SRQ settings, before this call starts the session;
            // the load and rP offsets follow once it has started.
            ObjComm.StartTestCase_V_1_3(8, CoilType.MP1B_RFO4_60, SectionID.L0_8, false, false, null, false, -1, false, 0, false, false, -1);
            ModuleHelper.IsTestcasesavin = false;
            ObjComm.objTester.FullLoadResistance(true, 18000);
            ObjComm.objTester.rPMultiRangeOffset(true, new List<int>() { 300, 500, 750 }, new List<double>() { 0, -1, -1 });
            // PTacknowledged reports whether the transmitter acknowledged at all; it only chooses
            // which move instruction is shown below.
            bool PTvalidation = ObjComm.waitforexpectedMsgandResponse_multiple(60, ObjComm.QITimingParameters._10_MinutesDelay, out bool PTacknowledged, MsgType.FODStatus, MsgType.NEG_RESPONCE, ObjComm.iFWmsupdateCount);
            if (ModuleHelper.ForceStoptestCase)
            {
                qITestResult.UpdateTestDesc("User Force stopped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return bSuccess;
            }
            else if (ModuleHelper.IsSkip_testCase)
            {
                qITestResult.UpdateTestDesc("User Skipped the testcase.");
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                return bSuccess;
            }
            else
            {
                if (PTvalidation)
                {
                    // Here the assertion is matched on its description string against the
                    // ePTNoResp name, whereas RUN_Load matches on testStatus.
                    AssersionMsg asserdesc = ObjComm.m_StrmSrv.FWAserMsgList.Find(x =>x.MsgDesc == TestStatus.ePTNoResp.ToString());
                    if (asserdesc == null)
                    {
                        if(PTacknowledged)
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter Product NAKs one or more FOD data packets and does not enable the TPR to send RP/0 data packets",
                            "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                            MessageBoxDefaultButton.Button1);
                        else
                            FWAppObj.FWHost.ShowMessage("Move the FO 5mm outward from current position since Power Transmitter does not enable the TPR to send RP/0 data packets",
                            "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                            MessageBoxDefaultButton.Button1);
                        // Call n runs with IterateCount equal to n and recurses while n is at most
                        // 10. So at most 11 positions are tried, and the 11th reports "Maximum
                        // retries are done." The nested result becomes this call's return value.
                        if (IterateCount <= 10)
                            bSuccess = findCriticalPosition(qITestResult);
                        else
                        {
                            qITestResult.UpdateTestDesc("Maximum retries are done.");
                            qITestResult.UpdateTestResult(TestResult.FAIL);
                            return bSuccess;
                        }
                    }
                    else
                    {
                        qITestResult.UpdateTestDesc("Power transmitter unable to enter Power transfer phase");
                        qITestResult.UpdateTestResult(TestResult.WARNING);
                    }
                }
                else
                {
                    // A false PTvalidation is taken as an ACK for the FOD status packets, so this
                    // is the one path that reports the critical position as found.
                    FWAppObj.FWHost.ShowMessage("Fix the FO position and make sure not to change the position of the coil \n since ACK response is observed for FOD status packets.", 
                        "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk,
                        MessageBoxDefaultButton.Button1);
                    bSuccess = true;
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Builds the status expectation passed to each RUN_Load wait: one ReceivedPower element,
        /// with the texts shown to the operator while communication is or is not established.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement stsMESS_1 = new StatusMessageElement(MsgType.ReceivedPower, false, 1, MsgDecodedEnum.MSG_TYPE);
            stsMESS_1.strReceivedExpData = "Tester established Communication with BSUT.";
            stsMESS_1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(stsMESS_1);
            return new StatusMessage(statusMessageElements, 1);
        }

        /// <summary>
        /// Renames the last capture from TestId + icount to TestId. This only matches if icount is
        /// unchanged since ExecuteTestcase stopped the service under that name. Any exception is
        /// logged at INFO level and swallowed.
        /// </summary>
        public bool ValidateTest()
        {
            bool bSuccess = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return bSuccess;
        }

        /// <summary>
        /// Checks the payloads of the last SEARCHING and FODSTOPRESUME FOD status packets in the
        /// negotiation phase against the coil's expected Q factor and resonance frequency. The
        /// result is added to itest as a sub-test. Messages are read from the first entry of
        /// qIvalidationhelpers, while the phase control comes from the qIvalidationhelper argument.
        /// </summary>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool bSuccess = false;
            List<QIMsg> qImsg = qIvalidationhelpers[0].qIMsgs;
            QITestResult qit = new QITestResult("TD_10_1_8 : Verify FOD data packets", 1);
            QIProtocolTimeParams qlpm = new QIProtocolTimeParams();
            // An empty capture skips all checks and records a WARNING asking for a re-run.
            if (qImsg.Count > 0)
            {
                double qFactor = ObjComm.objhelper.updateCoilQFactor(CoilType.MP1B_RFO4_60), cfr = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.MP1B_RFO4_60);
                // Picks out the negotiation-phase slice of the capture; if there is none, the BSUT
                // never reached negotiation and the result is a WARNING.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0,
                        MsgType.PROP_RCVDPOWER);
                if (qIPhaseControl != null)
                {
                    List<QIMsg> lastsearchmsgs = new List<QIMsg>();
                    QIMsg lastsearchmsg1 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus,
                        MsgDecodedEnum.NEG_CODE, (double)NEGO_CODE_Enum.SEARCHING, -1);
                    QIMsg lastsearchmsg2 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.FODStatus,
                        MsgDecodedEnum.NEG_CODE, (double)NEGO_CODE_Enum.FODSTOPRESUME, -1);
                    // Each packet type is optional; if neither was found, the tester sent no FOD
                    // packets and the result is a WARNING.
                    if (lastsearchmsg1 != null)
                        lastsearchmsgs.Add(lastsearchmsg1);
                    if (lastsearchmsg2 != null)
                        lastsearchmsgs.Add(lastsearchmsg2);
                    if(lastsearchmsgs.Count > 0)
                    {
                        foreach(QIMsg qm in lastsearchmsgs)
                        {
                            QIMsgElement qieltype = ObjComm.objhelper.GetQIdecodedElement(qm.iMsgElements, MsgDecodedEnum.NEG_CODE);
                            if (qieltype?.DecodedVal == (double)NEGO_CODE_Enum.SEARCHING)
                            {
                                // The expected Q payload is 90% of the coil Q factor, converted to
                                // an integer, and a tolerance of ±1 is allowed. For a Q factor of
                                // 50 this gives 45, so payloads from 44 to 46 are BENIGN.
                                int qFactor_min = ObjComm.objhelper.nearestNumberToDouble(qFactor - (qFactor * 10) / 100);
                                QIMsgElement qIMsgEl = ObjComm.objhelper.GetQIdecodedElement(qm.iMsgElements, 
                                    MsgDecodedEnum.MSG_PAYLOAD);
                                // If the payload element is missing, both lifted comparisons are
                                // false, so the result is BENIGN and the description shows an
                                // empty value.
                                if (qIMsgEl?.DecodedVal < qFactor_min - 1 || qIMsgEl?.DecodedVal > qFactor_min + 1)
                                    qit.UpdateTestResult(TestResult.WARNING);
                                else
                                    qit.UpdateTestResult(TestResult.BENIGN);
                                qit.UpdateTestDesc("Tester set FOD/QF value to "+qIMsgEl?.DecodedVal.ToString("#0.##"));
                            }
                            else if (qieltype?.DecodedVal == (double)NEGO_CODE_Enum.FODSTOPRESUME)
                            {
                                // The expected frequency payload is 102% of the coil resonance
                                // frequency, converted to an integer, with ±1 tolerance. For a
                                // frequency of 100 this gives 102, so 101 to 103 is BENIGN.
                                int cfr_min = ObjComm.objhelper.nearestNumberToDouble(cfr + (cfr * 2) / 100);
                                QIMsgElement qIMsgEl = ObjComm.objhelper.GetQIdecodedElement(qm.iMsgElements,
                                    MsgDecodedEnum.MSG_PAYLOAD);
                                if (qIMsgEl?.DecodedVal < cfr_min - 1 || qIMsgEl?.DecodedVal > cfr_min + 1)
                                    qit.UpdateTestResult(TestResult.WARNING);
                                else
                                    qit.UpdateTestResult(TestResult.BENIGN);
                                qit.UpdateTestDesc("Tester set FOD/RF value to " + qIMsgEl?.DecodedVal.ToString("#0.##"));
                            }
                        }
                    }
                    else
                    {
                        qit.UpdateTestResult(TestResult.WARNING);
                        qit.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run");
                    }
                }
                else
                {
                    qit.UpdateTestResult(TestResult.WARNING);
                    qit.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run");
                }
                // The sub-test is added to itest on both the found and not-found paths, so there
                // is one FOD packet entry per call.
                itest.AddTest(qit);
            }
            else
            {
                qit.UpdateTestResult(TestResult.WARNING);
                qit.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                itest.AddTest(qit);
            }
            return bSuccess;
        }
    }
}
