/*
 * Runs a Qi FOD thermal test against an Extended-profile base station. ExecuteTestcase prompts the
 * operator, then calls RUN_Load repeatedly until it returns true. Each pass starts a capture,
 * configures the tester and drives a resistive load derived from MaxLoad. A pass that receives
 * valid messages and gets OK at the cool-down prompt lowers MaxLoad by 50 and returns false, so
 * the loop runs again; every other outcome records a result and returns true. MaxLoad and icount
 * carry state between passes. The two-argument ValidateTest checks negotiation-phase FOD packets
 * against the values the tester was configured with.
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
    /// Every method reads testCase, so it must be set before ExecuteTestcase or either ValidateTest
    /// runs.
    /// </summary>
    public class TD_10_2_3_MP_TX_PREF_FOD_MP_TC5 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Load setpoint for the next RUN_Load pass. It starts at 1000 and drops by 50 after each
        /// accepted cool-down. The case ends on the first pass run with a value below 400, which is
        /// 350 if every earlier pass completed. Nothing in this class resets it.
        /// </summary>
        int MaxLoad = 1000;
        /// <summary>
        /// Pass counter, incremented at the start of each RUN_Load and appended to TestId to name
        /// that pass's capture, e.g. TestId followed by "3" on the third pass.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// API to get and read test case information
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }


        public TD_10_2_3_MP_TX_PREF_FOD_MP_TC5()
        {
            // The validation list starts empty and is filled by ExecuteTestcase once the load loop
            // has finished.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// API for Executing test steps coded for perticular test case
        /// </summary>
        /// <returns>true/false on sucess or failure</returns>
        public bool ExecuteTestcase()
        {

            bool retVal = false;

            // Only Extended-profile base stations run the thermal test; any other profile is
            // marked NA without touching the tester.
            if (QIHelper._dutProfile == DutProfile.Extended)
            {
                // RUN_Load aborts unless both this stream flag and the temperature-data flag are
                // on, so the stream is switched on before any pass.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;
                DialogResult dRes = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    WebUIMessageReply eMsg1 = FWAppObj.FWHost.ShowMessage("Please place RFO#2 in between TPR#7 and Base Station and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);

                    if (eMsg1.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;

                        // A false return means the load was lowered after cool-down and another
                        // pass is needed; 60 is the °C limit each final pass compares the peak
                        // temperature against.
                        while (!RUN_Load(testCase.TestResultObject, CoilType.RX_TPR7_Application, 60))
                        { }

                        // The two-argument ValidateTest reads the first entry of this list, so
                        // this Add must come before it.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RX_TPR1));
                    }
                }
                // The stream is switched off here on both the OK and the not-selected paths.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }

            return retVal;
        }


        public bool RUN_Load(QITestResult qITestResult, CoilType coil, int maxtemp)
        {

            bool retVal = false;
            // Incremented before the name is built, so the first pass uses TestId plus "1".
            icount++;
            List<MeasurementChannels> test_ch = new List<MeasurementChannels> { MeasurementChannels.TX_I, MeasurementChannels.TX_PING_FREQ, MeasurementChannels.TX_PING_PERIOD, MeasurementChannels.TX_VOUT, MeasurementChannels.TIME_ELAPSED, MeasurementChannels.TX_DUTY_CYCLE };
            // Every exit path below stops the service under this same TestId plus icount name.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), test_ch, true, 495);


            if ((FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled))
            {
                // Resets and configures the tester for this pass: TPR7 coil, reference Q factor
                // setting 10, resonance frequency setting 2. The two-argument ValidateTest expects
                // values 10% below the coil Q factor and 2% above its resonance frequency, the
                // same numbers.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.RX_TPR7_Application, true);
                ObjComm.objTester.ConfigureRefQ_Factor(true, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(false, 2);
                QIHelper.IsFODTestEnabled = false;

                // Peak tracking is on only during the wait, so MaxTemperatureValue read after it
                // reflects this pass.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.StartTestCase_V_1_3(3, CoilType.RX_TPR7_Application, SectionID.ApplicationX, true);
                // The argument is 5000 / MaxLoad * 1000, truncated to int. For example 1000 gives
                // 5000, 950 gives 5263.15… which truncates to 5263, and 350 gives 14285, so the
                // value rises as MaxLoad falls.
                ObjComm.objTester.FullLoadResistance(true, (int)(5000.00 / MaxLoad * 1000.00d));

                // Blocks while messages are awaited, using the 10-minute delay, the DEV status
                // element from AddStatusMsgs and maxtemp. The ModuleHelper flags below are read
                // only after it returns.
                bool IsMsgsReceived = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600, maxtemp);

                Double MaxZoneTemperature = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                
                // The list holds only this one reading, so each Max call below returns
                // MaxZoneTemperature.
                List<Double> ListMaxTemp = new List<Double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                ListMaxTemp.Add(MaxZoneTemperature);

                QITestResult qITest = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;
                // An over-temperature stop takes precedence over every other outcome. The flag is
                // cleared for the next run, and the parent result fails with the current peak.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;

                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc(string.Format("Tester Force stopped Testcase due to reading high temperature ({0}°C)", FWAppObj.FWHost.RTDataManager.MaxTemperatureValue), -1);
                    return true;
                }

                // Checked after the over-temperature flag; it is cleared and the parent result is
                // set to NA rather than failed.
                if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                    qITestResult.TestResult = TestResult.NA;
                    qITestResult.UpdateTestDesc(string.Format("Digital Ping Retries Exceeded"), -1);
                    return true;
                }

                if (IsMsgsReceived)
                {
                    // This is the final pass once the load has dropped below 400. A peak equal to
                    // the limit counts as within it: with maxtemp 60, a peak of 60.0 gives NA and
                    // 60.001 gives FAIL.
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);

                        var maxtemperaure = ListMaxTemp.Max();
                        if (maxtemperaure <= maxtemp)
                        {
                            qITest.UpdateTestResult(TestResult.NA);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + maxtemperaure.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }
                        else
                        {
                            qITest.UpdateTestResult(TestResult.FAIL);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + maxtemperaure.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }

                        qITestResult.AddTest(qITest);



                        retVal = true;
                        return retVal;
                    }

                    // Not yet at the lowest load: stop this capture and wait at the prompt before
                    // the next pass.
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);

                    DialogResult dRes = DialogResult.None;
                    dRes = CoolDownFOD(MaxLoad);
                    // OK lowers MaxLoad by 50 and falls through to return false, so
                    // ExecuteTestcase calls RUN_Load again. Cancel ends the case with a NA
                    // sub-result.
                    if (dRes == DialogResult.OK)
                        MaxLoad = MaxLoad - 50;
                    else
                    {
                        qITest.UpdateTestResult(TestResult.NA);
                        qITest.UpdateTestDesc("Test aborted !", -1);
                        qITestResult.AddTest(qITest);
                        retVal = true;
                        return retVal;
                    }

                }
                else
                {
                    // No valid messages were received. Power transfer counts as reached if either
                    // there is a DEV message in the power transfer phase, or the helper returns an
                    // XPBR message for the first FOD status message.
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);

                    var lstMXSD = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.DEV && x.phaseType == Phase_Type.Power_Transfer_Phase);
                    var lsttest11 = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.FODStatus);
                    bool XPBRcheck = false;
                    if (lsttest11 != null)
                    {
                        var lstele = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, lsttest11, false, MsgDecodedEnum.bxid_transmitter_certification_id_or_cca_qi_manufacturer_id);
                        if (lstele?.msgType == MsgType.XPBR)
                            XPBRcheck = true;
                    }

                    // When power transfer was reached, the peak is judged by the same inclusive
                    // limit rule as the final pass.
                    if (lstMXSD.Count > 0 || XPBRcheck)
                    {
                        var cnt = ListMaxTemp.Max();

                        if (cnt <= maxtemp)
                        {
                            qITest.UpdateTestResult(TestResult.NA);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + cnt.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }
                        else
                        {
                            qITest.UpdateTestResult(TestResult.FAIL);
                            qITest.UpdateTestDesc("FO reached Max temperature of :" + cnt.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                        }
                    }
                    else
                    {
                        // Without power transfer, a firmware assertion recorded as contract
                        // renegotiation makes the sub-test ABORTED; otherwise it is NA.
                        var lstAsr = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.contractarenegot.ToString());
                        if (lstAsr != null)
                            qITest.UpdateTestResult(TestResult.ABORTED);
                        else

                            qITest.UpdateTestResult(TestResult.NA);

                        qITest.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase", -1);

                    }
                    qITestResult.AddTest(qITest);


                    retVal = true;
                    return retVal;
                }
            }
            else
            {
                // Thermomux data is missing: the whole case is aborted, and returning true stops
                // the loop in ExecuteTestcase.
                retVal = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString(), null, false);
                qITestResult.UpdateTestResult(TestResult.ABORTED);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
            }

            return retVal;
        }

        /// <summary>
        /// Renames the last signal capture to the test case id
        /// </summary>
        /// <returns>true/false on sucess or failure</returns>
        public bool ValidateTest()
        {

            bool retVal = false;

            try
            {
                // icount still holds the last pass number, so the last pass's capture is renamed
                // to the bare TestId. Exceptions are logged and not rethrown.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex);
            }



            return retVal;
        }

        /// <summary>
        /// Validates QI messages and compares them with spec limits
        /// </summary>
        /// <returns>true/false on sucess or failure</returns>
        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {

            bool retVal = false;

            // The message count comes from the first helper in the list, while phases come from
            // the parameter. Indexing [0] throws if no helper was added.
            List<QIMsg> lstQIMsgs = qIvalidationhelpers[0].qIMsgs;
            QITestResult test = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);

            QIProtocolTimeParams TimeVal = new QIProtocolTimeParams();


            if (lstQIMsgs.Count > 0)
            {
                var coilqual = ObjComm.objhelper.updateCoilQFactor(CoilType.RX_TPR7_Application);
                var coilfreq = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.RX_TPR7_Application);

                var negotiationmsgs = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.NONE);
                if (negotiationmsgs != null)
                {
                    List<QIMsg> lst = new List<QIMsg>();

                    // Takes the last negotiation-phase FOD status packets with object type 0 and
                    // 1. Each one found is checked, and a missing one is skipped.
                    var msgf0 = ObjComm.objhelper.GetExpectedLastQIMessage(negotiationmsgs.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.object_type, 0, -1);
                    var msgf1 = ObjComm.objhelper.GetExpectedLastQIMessage(negotiationmsgs.qIMsgs, MsgType.FODStatus, MsgDecodedEnum.object_type, 1, -1);

                    if (msgf0 != null)
                        lst.Add(msgf0);
                    if (msgf1 != null)
                        lst.Add(msgf1);
                    
                    if (lst.Count > 0)
                    {
                        foreach (QIMsg elements in lst)
                        {
                            var lastfodobj = ObjComm.objhelper.GetQIdecodedElement(elements.iMsgElements, MsgDecodedEnum.object_type);

                            // Type 0: the expected value is the coil Q factor reduced by 10% (Q 50
                            // gives 45) before nearestNumberToDouble, accepted within ±1
                            // inclusive, otherwise ABORTED. A missing element makes both lifted
                            // comparisons false, so it takes the NA branch, and the value in the
                            // description is empty.
                            if (lastfodobj?.DecodedVal == 0)
                            {
                                var result = ObjComm.objhelper.nearestNumberToDouble(coilqual - (coilqual * 10) / 100);
                                var lastele = ObjComm.objhelper.GetQIdecodedElement(elements.iMsgElements, MsgDecodedEnum.coil_q_factor);
                                if (lastele?.DecodedVal < result - 1 || lastele?.DecodedVal > result + 1)
                                    test.UpdateTestResult(TestResult.ABORTED);
                                else
                                    test.UpdateTestResult(TestResult.NA);

                                test.UpdateTestDesc("Tester set FOD/QF value to " + lastele?.DecodedVal.ToString("#0.##"), -1);

                            }
                            else if (lastfodobj?.DecodedVal == 1)
                            {
                                // Type 1: the expected value is the resonance frequency raised by
                                // 2% (100 gives 102) before nearestNumberToDouble, with the same
                                // ±1 inclusive window.
                                var result = ObjComm.objhelper.nearestNumberToDouble(coilfreq + (coilfreq * 2) / 100);
                                var lastele = ObjComm.objhelper.GetQIdecodedElement(elements.iMsgElements, MsgDecodedEnum.coil_q_factor);
                                if (lastele?.DecodedVal < result - 1 || lastele?.DecodedVal > result + 1)
                                    test.UpdateTestResult(TestResult.ABORTED);
                                else
                                    test.UpdateTestResult(TestResult.NA);
                                test.UpdateTestDesc("Tester set FOD/RF value to " + lastele?.DecodedVal.ToString("#0.##"), -1);
                            }
                        }
                    }
                    else
                    {
                        // Neither FOD status packet was found in negotiation.
                        test.UpdateTestResult(TestResult.ABORTED);
                        test.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run", -1);
                    }
                }
                else
                {
                    test.UpdateTestResult(TestResult.ABORTED);
                    test.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run", -1);
                }



                // The sub-test is attached to itest on every path; the method returns false
                // whatever the outcome.
                itest.AddTest(test);
            }
            else
            {
                test.UpdateTestResult(TestResult.ABORTED);
                test.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                itest.AddTest(test);
            }

            return retVal;
        }

        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            // Cancel is the default until the prompt's reply replaces it.
            DialogResult eMsg = DialogResult.Cancel;

            // The thermomux is configured first if temperature data is not flowing.
            if (!(FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled))
                ObjComm.objTester.ConfigureThermoMux(true);


            // RUN_Load passes MaxLoad here, so the figure shown under the mA label is the current
            // setpoint.
            eMsg = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            return eMsg;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stsmsg = new List<StatusMessageElement>();
            // A single expected element: a DEV message keyed on the certification or manufacturer
            // ID field, with the texts to show when it is received or still missing.
            StatusMessageElement stselement1 = new StatusMessageElement(MsgType.DEV, false, 1, MsgDecodedEnum.bxid_transmitter_certification_id_or_cca_qi_manufacturer_id);
            stselement1.strReceivedExpData = "Tester established Communication with BSUT.";
            stselement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            stsmsg.Add(stselement1);

            StatusMessage statusMessage = new StatusMessage(stsmsg, 1);

            return statusMessage;

        }
    }
}
