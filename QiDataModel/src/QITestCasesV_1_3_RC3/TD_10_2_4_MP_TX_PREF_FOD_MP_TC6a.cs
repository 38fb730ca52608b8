/*
 * Runs a foreign-object heating test on coil MP3 for extended power profile units, then checks the
 * FOD packets the tester sent. ExecuteTestcase derives a starting load from the potential power
 * and repeats RUN_Load until it reports completion. Each RUN_Load pass starts a capture service,
 * configures the tester, waits for messages, and records a temperature verdict; a pass that ends
 * with a live link lowers the load by 50 after a cool-down prompt and runs again. Captured
 * messages go into qIvalidationhelpers, which the two-argument ValidateTest reads at index 0, so
 * it must run after ExecuteTestcase. icount is shared by the passes and ValidateTest to name each
 * capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or either ValidateTest runs, because all of
    /// them dereference it.
    /// </summary>
    public class TD_10_2_4_MP_TX_PREF_FOD_MP_TC6a : QiDataModel.QITestCases.iTestCase
    {
       
        public TestCaseDetails testCase
        {
            get
            {
                  return testObj;
            }
            set { testObj = value; }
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
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Drives the full-load resistance in RUN_Load. ExecuteTestcase overwrites the 1250
        /// starting value before the first pass, and each successful cool-down lowers it by 50.
        /// </summary>
        private double MaxLoad = 1250;
        /// <summary>
        /// Counts RUN_Load passes. It is appended to TestId so each pass starts and stops its own
        /// capture service, and the parameterless ValidateTest renames the last of them.
        /// </summary>
        int icount = 0;
        public TD_10_2_4_MP_TX_PREF_FOD_MP_TC6a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();           
        }

        public bool ExecuteTestcase()
        {
            bool retValue = false;
            // Only EPP units run. Any other profile is marked SKIPPED without touching the tester.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // RUN_Load checks this flag before configuring anything, and reports a thermomux
                // setup error if it is off.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                DialogResult drslt = AppFrameWork.FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName,
                  MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                    
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply reply = FWAppObj.FWHost.ShowMessage("Please place RFO#3 in between TPR#MP3 and Base Station and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                    if (reply.ResponseButton == ResponseButton.OK)
                    {
                        // The starting load comes from the potential power. RUN_Load turns it into
                        // a resistance as 12000 / MaxLoad * 1000.
                        MaxLoad = QIHelper.PotentialPowerValue * 1000 / 12000 * 1000;
                        ModuleHelper.IsSkip_testCase = false;
                        // RUN_Load returns false only after a load step passed and the user
                        // confirmed the cool-down. Every other outcome returns true and ends the
                        // loop.
                        do
                        {
                        } while (!RUN_Load(testCase.TestResultObject,CoilType.MP3,80));
                        // Switches off the SRQ settings enabled in RUN_Load, then stores the
                        // captured messages as the helper that ValidateTest reads at index 0.
                        ObjComm.objTester.ConfigSRQMP(false, (byte)QIHelper.PotentialPowerValue);
                        ObjComm.objTester.ConfigSRQGP(false, (byte)QIHelper.PotentialPowerValue);
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,CoilType.MP1));
                    }
                }
                // Reached on every EPP path, including when the case is not selected or the
                // placement prompt is not answered OK.
                AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            return retValue;
        }

         public bool RUN_Load(QITestResult qITestResult,CoilType coil,int maxtemp)
        {
            bool retValue = false;

            // Bumped before Start_Service, so every pass uses a new capture name that matches the
            // Stop_Service calls below.
            icount++;
            List<MeasurementChannels> measurements = new List<MeasurementChannels> { MeasurementChannels.VOUT, MeasurementChannels.IOUT, MeasurementChannels.ADPOWER, MeasurementChannels.ADCURRENT, MeasurementChannels.Thermal_CHANNEL_FOD, MeasurementChannels.Thermal_CHANNEL_AMBIENT };
            ObjComm.Start_Service(testCase.TestId + icount, measurements, true, 495);
            // Needs both the stream flag set in ExecuteTestcase and live thermomux data.
            if (AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.MP3, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                // FOD testing is switched off and max-temperature tracking is switched on.
                // MaxTemperatureValue can then be read once the wait returns.
                QIHelper.IsFODTestEnabled = false;
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true; 
                ObjComm.objTester.SetPotentialPower((byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQMP(true, (byte)QIHelper.PotentialPowerValue);
                ObjComm.objTester.ConfigSRQGP(true, (byte)QIHelper.PotentialPowerValue);
                ObjComm.StartTestCase_V_1_3(4, CoilType.MP3, SectionID.CalibrationSection, true, false, null, false, -1, false, 0, false, false, -1);
                ObjComm.objTester.rPMultiRangeOffset(true, new List<int> { 335, 500, 750 }, new List<double> { 0.0, -0.3, -0.3 });
                // Example: with MaxLoad 1250 the resistance is 12000 / 1250 * 1000 = 9600; at 350
                // it is 34285.7, truncated to 34285 by the int cast.
                ObjComm.objTester.FullLoadResistance(true, (int)(12000 / MaxLoad * 1000));

                // AddStatusMsgs supplies the expected CDS element. The returned status, together
                // with the ModuleHelper flags tested below, selects the outcome.
                bool CallBackStatus = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(),600,maxtemp);
                // Tracking is stopped right after the peak is read. Temparr therefore holds a
                // single reading, and Temparr.Max() is just that value.
                double maxtempval = AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                List<double> Temparr = new List<double>();
                AppFrameWork.FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                Temparr.Add(maxtempval);
                QITestResult inner_result = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;
                // The over-temperature and ping-retry flags are checked before CallBackStatus and
                // cleared when they are hit. A later pass or test then does not see a stale flag.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount, null, false);
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", AppFrameWork.FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                    return true;

                }
                else if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount, null, false);
                    qITestResult.TestResult = TestResult.SKIPPED;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                    return true;
                }
                // A true status means the link came up under this load. The load either ends the
                // test or steps down.
                if (CallBackStatus)
               {
                    // With a 400 start the pass still steps down to 350. The next pass sees 350 <
                    // 400 and records the final verdict.
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount,null, false);
                        double max = Temparr.Max();
                        // Example with maxtemp 80: a peak of 72.5 is recorded as SKIPPED with text
                        // 72.5, and a peak of 81 is recorded as FAIL.
                        if (max <= maxtemp)
                        {
                            inner_result.UpdateTestResult(TestResult.SKIPPED);
                            inner_result.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }
                        else
                        {
                            inner_result.UpdateTestResult(TestResult.FAIL);
                            inner_result.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }
                        qITestResult.AddTest(inner_result);
                        return true;
                    }
                    // The service is stopped before the prompt, so the cool-down wait is not
                    // captured.
                    ObjComm.Stop_Service(testCase.TestId + icount,null, false);
                    DialogResult outer_dr = DialogResult.None;
                    outer_dr = CoolDownFOD(MaxLoad);
                    // OK lowers the load and returns false, which makes ExecuteTestcase call
                    // RUN_Load again. Cancel records UserCancelError and ends the loop.
                    if (outer_dr == DialogResult.OK)
                        MaxLoad -= 50;
                    else
                    {                           
                        inner_result.UpdateTestResult(TestResult.UserCancelError);
                        inner_result.UpdateTestDesc("Test aborted !", -1);
                        qITestResult.AddTest(inner_result);
                        return true;
                    }
                }
                else
                {
                    // A false status means the wait ended without success. The captured stream
                    // decides whether the object was detected or power transfer never started.
                    ObjComm.Stop_Service(testCase.TestId + icount,null, false);
                    // CDS messages seen during digital ping, or a termination whose next decoded
                    // message matches the checked value, count as a detection. The temperature
                    // verdict then applies as above.
                    List<QIMsg> ldsFOdetectionmsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.CDS && x.phaseType == Phase_Type.DigitalPing);
                    QIMsg qITerminationmsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.Termination);
                    bool terminationtemperror = false;
                    if(qITerminationmsg !=null)
                    {
                        QIMsg qIImmediatemsg = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList,qITerminationmsg,false, MsgDecodedEnum.TerminationValue);
                        if(qIImmediatemsg!=null && qIImmediatemsg.msgType == (MsgType)TerminationValue.CommError)
                            terminationtemperror = true;
                    }
                    if (ldsFOdetectionmsgs.Count > 0 || terminationtemperror)
                    {
                        double max = Temparr.Max();
                        if (max <= maxtemp)
                        {
                            inner_result.UpdateTestResult(TestResult.SKIPPED);
                            inner_result.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }
                        else
                        {
                            inner_result.UpdateTestResult(TestResult.FAIL);
                            inner_result.UpdateTestDesc("FO reached Max temperature of :" + max.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }
                    }
                    else
                    {
                        // No detection was found. A SignalMismatch firmware assertion marks the
                        // result FwAssertionsError, otherwise SKIPPED, and both cases use the same
                        // description.
                        AssersionMsg assersionMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.SignalMismatch.ToString());
                        if (assersionMsg != null)
                            inner_result.UpdateTestResult(TestResult.FwAssertionsError);
                        else
                            inner_result.UpdateTestResult(TestResult.SKIPPED);

                        inner_result.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase", -1);
                    }
                    qITestResult.AddTest(inner_result);
                    return true;
                }
            }
            else
            {
                // Thermomux data is missing. The pass is reported as a setup error and returns
                // true, so ExecuteTestcase stops looping.
                retValue = true;
                ObjComm.Stop_Service(testCase.TestId+icount);
                qITestResult.UpdateTestResult(TestResult.FwAssertionsError);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
            }
            return retValue;
        }

        /// <summary>
        /// The argument is only shown in the prompt text. It configures the thermomux first if no
        /// temperature data is arriving, so temperature can be watched during the cool-down.
        /// </summary>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult dr = DialogResult.Cancel;
            if (!AppFrameWork.FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled) 
                ObjComm.objTester.ConfigureThermoMux(true);
            dr = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + System.Environment.NewLine, ModuleHelper.AppName,
            MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);                
            return dr;
        }

        /// <summary>
        /// Builds a single expected element for a CDS message. It carries the texts shown when
        /// communication is or is not established, and the wait call in RUN_Load uses it.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
             List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
             StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.CDS, false, 1, MsgDecodedEnum.TerminationValue);
             statusMessageElement.strReceivedExpData = "Tester established Communication with BSUT.";
             statusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
             statusMessageElements.Add(statusMessageElement);
            return new StatusMessage(statusMessageElements,1);            
        }
        /// <summary>
        /// Renames the capture of the last RUN_Load pass from TestId plus icount to plain TestId.
        /// Exceptions are only logged, and the method returns false in every case.
        /// </summary>
        public bool ValidateTest()
       {
            bool retValue = false;
            try
            {
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount, testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return retValue;
        }
        /// <summary>
        /// Verifies the test case.
        /// </summary>
        /// <param name="qIvalidationhelper">QIvalidationhelper object.</param>
        /// <param name="itest">QIResult Class creates new Test result </param>
        /// <returns>Returns validation status</returns>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool retValue = false;

            // Reads the helper at index 0 instead of the argument's messages. The list must
            // already hold the entry added by ExecuteTestcase, or the indexer throws.
            var qIMsgs = qIvalidationhelpers[0].qIMsgs;
            var innertestresult = new QITestResult("TD_10_2_4 : Verify FOD data packets", 1);
            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();
            // With no captured messages, the result is FwAssertionsError and no packets are
            // decoded.
            if (qIMsgs.Count > 0)
            {
                // Reference quality factor and resonance frequency for MP3. They set the expected
                // FOD values below.
                var Qf = ObjComm.objhelper.updateCoilQFactor(CoilType.MP3);
                var Fr = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.MP3);
                // Looks up the power-transfer phase from the argument's phase control. A null
                // result is reported as a failure to reach negotiation.
                var Coilphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.QualityFactor);
                if (Coilphase != null)
                {
                    var qIpingmsg = new List<QIMsg>();
                    // Takes the last termination messages carrying a DigitalPingResponse, at
                    // selector 0 and 1. Each one that exists is checked.
                    var ParamPktFOD = ObjComm.objhelper.GetExpectedLastQIMessage(Coilphase.qIMsgs, MsgType.Termination, MsgDecodedEnum.DigitalPingResponse, 0);
                    var ParamPktFR = ObjComm.objhelper.GetExpectedLastQIMessage(Coilphase.qIMsgs, MsgType.Termination, MsgDecodedEnum.DigitalPingResponse, 1);

                    if (ParamPktFOD != null)
                        qIpingmsg.Add(ParamPktFOD);
                    if (ParamPktFR != null)
                        qIpingmsg.Add(ParamPktFR);

                    if (qIpingmsg.Count > 0)
                    {
                        foreach (var item in qIpingmsg)
                        {
                            var responsetype = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.DigitalPingResponse);
                            double MsgElementdata = 0;
                            if (responsetype != null &&  responsetype.DecodedVal == (int)DigitalPingResponseValue.FOD)
                            {
                                // Expected FOD value is the reference Q reduced by 10 percent,
                                // then passed through nearestNumberToDouble. Example: Qf 50 gives
                                // 45 before the helper, and a measured value within one of the
                                // expected value is accepted. If the measured element is missing,
                                // both lifted comparisons are false, so the result is SKIPPED.
                                var UpperLimit = ObjComm.objhelper.nearestNumberToDouble(Qf - ((Qf * 10) / 100));
                                var lowerLimit = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MeasuredQualityFactor);
                                if (lowerLimit?.DecodedVal < (UpperLimit - 1) || lowerLimit?.DecodedVal > (UpperLimit + 1))
                                    innertestresult.UpdateTestResult(TestResult.FwAssertionsError);
                                else
                                    innertestresult.UpdateTestResult(TestResult.SKIPPED);
                                innertestresult.UpdateTestDesc("Tester set FOD/QF value to " + lowerLimit?.DecodedVal.ToString("#0.##"), -1);

                            }
                            else if (responsetype != null &&  responsetype.DecodedVal == (int)DigitalPingResponseValue.FOD_RF)
                            {
                                // Expected resonance value is the reference frequency raised by 2
                                // percent. Example: Fr 100 gives 102 before the helper. The
                                // decoded MeasuredQualityFactor element must lie within one of it,
                                // and a missing element again falls through to SKIPPED.
                                var UpperLimit = ObjComm.objhelper.nearestNumberToDouble(Fr + ((Fr * 2) / 100));
                                var lowerLimit = ObjComm.objhelper.GetQIdecodedElement(item.iMsgElements, MsgDecodedEnum.MeasuredQualityFactor);
                                if (lowerLimit?.DecodedVal < (UpperLimit - 1) || lowerLimit?.DecodedVal > (UpperLimit + 1))
                                    innertestresult.UpdateTestResult(TestResult.FwAssertionsError);
                                else
                                    innertestresult.UpdateTestResult(TestResult.SKIPPED);
                                innertestresult.UpdateTestDesc("Tester set FOD/RF value to " + lowerLimit?.DecodedVal.ToString("#0.##"), -1);
                            }
                        }

                    }
                    else
                    {
                        // Neither DigitalPingResponse termination was found in the phase.
                        innertestresult.UpdateTestResult(TestResult.FwAssertionsError);
                        innertestresult.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run",-1);
                    }
                }
                else
                {
                    // Raised when GetExpectedQIphase returns null for the power-transfer phase.
                    innertestresult.UpdateTestResult(TestResult.FwAssertionsError);
                    innertestresult.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run",-1);
                }
                itest.AddTest(innertestresult);
            }
            else
            {
                innertestresult.UpdateTestResult(TestResult.FwAssertionsError);
                innertestresult.UpdateTestDesc("Could not capture complete messages, verify setup and re-run",-1);
                itest.AddTest(innertestresult);
            }
            return retValue;
        }
    }
}
