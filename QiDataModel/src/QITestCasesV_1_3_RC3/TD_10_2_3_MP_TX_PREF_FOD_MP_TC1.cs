/*
 * Runs a foreign-object (FOD) temperature test against a base station. A reference object, RFO_1,
 * sits between a test receiver and the base station. ExecuteTestcase keeps calling RUN_Load, which
 * streams measurements, configures the tester and runs a power session at a load that drops by 50
 * after each completed run the operator confirms after cool-down. Each run streams under the test
 * id plus the icount counter, and ValidateTest() renames the last capture to the bare id. The
 * messages collected across runs are stored as a QIvalidationhelper, and the two-argument
 * ValidateTest checks them against the coil's Q factor and resonance frequency.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3
{
    public class TD_10_2_3_MP_TX_PREF_FOD_MP_TC1 : iTestCase
    {
        //Class members Declaration
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }       //Test case specific attributes
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }    //Communication object
        /// <summary>
        /// Filled once by ExecuteTestcase after the load loop; the two-argument ValidateTest reads
        /// only the messages of its first entry.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Load value that CoolDownFOD shows in mA. It starts at 1000 and steps down by 50 per
        /// confirmed cool-down until it falls below 400 (1000, 950, ... 400, 350). It is never
        /// reset, so a second execution on the same instance resumes from the last value.
        /// </summary>
        private int MaxLoad = 1000;
        private const int _8_W_Coil = 495;
        private const bool _Yes = true;
        private const bool _No = false;
        /// <summary>
        /// Incremented at the start of every RUN_Load so each run's service name (TestId + icount)
        /// differs; ValidateTest() uses the final value to find the last capture.
        /// </summary>
        private int icount = 0;

        /// <summary> Constructor for Test Case Class</summary>
        public TD_10_2_3_MP_TX_PREF_FOD_MP_TC1()
        {
            // You need to create object for tester communication interface
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Must exist before ExecuteTestcase adds the captured messages to it.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary> This is the starting point for QiTest Software to execute the testcase</summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Base power profile units skip the whole test and only get an INFO result.
            if (QIHelper._dutProfile != DutProfile.BASE_POWER)
            {
                // Must be on here, because RUN_Load runs a session only when both the temperature
                // stream and temperature data flags are set; it is switched off again after the
                // loop.
                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                QIHelper.IsFODTestEnabled = true;

                DialogResult dialogResult = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (testCase.TestResultObject.m_IsSelected)
                {

                    WebUIMessageReply dr1 = FWAppObj.FWHost.ShowMessage("Please place RFO#1 in between TPR#7 and Base Station and click Ok.", "", "", MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
                    if (dr1.ResponseButton == ResponseButton.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false; //TD_10_2_3_MP_TX_PREF_FOD_MP_TC1
                        // RUN_Load returns false only after a successful run whose cool-down
                        // prompt got OK, which has already lowered MaxLoad. Every other outcome
                        // records a result and returns true. From a fresh instance that allows at
                        // most 14 runs (loads 1000 down to 350).
                        while (true)
                        {
                            if (RUN_Load(testCase.TestResultObject, CoilType.RFO_1, 60))
                            {
                                break;
                            }
                        }
                        // Snapshots the messages gathered over all runs for the later two-argument
                        // ValidateTest.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SPC));
                    }
                }

                FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
            }
            else
            {
                // This branch runs only when the DUT profile is BASE_POWER.
                testObj.TestResultObject.UpdateTestResult(TestResult.INFO);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            // result is never assigned again, so this returns false; outcomes are reported through
            // TestResultObject.
            return result;
        }

        /// <summary>
        /// Runs Stream Service and configures Load and validates results
        /// </summary>
        /// <param name="qITestResult"></param>
        /// <param name="coil"></param>
        /// <returns></returns>
        public bool RUN_Load(QITestResult qITestResult, CoilType coil,int maxtemp)
        {
            bool result = false;
            icount++;
            
            List<MeasurementChannels> channelTypes = new List<MeasurementChannels>() { MeasurementChannels.VRECT, MeasurementChannels.IRECT, MeasurementChannels.VOUT,
                MeasurementChannels.IOUT, MeasurementChannels.DieTemp, MeasurementChannels.RealTimeCoilTemp };
            // Opens the stream under this run's name; every branch below stops that same name
            // before returning.
            ObjComm.Start_Service(testCase.TestId + icount.ToString(), channelTypes, _Yes, _8_W_Coil);
            // If the thermomux is not delivering data, no session is run and a WARNING ends the
            // loop.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                //Connect the 8 W coil : Controller GUI
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.RFO_1, _Yes);
                ObjComm.objTester.ConfigureRefQ_Factor(_Yes, 10);
                ObjComm.objTester.ConfigureResonanse_Freq(_No, 2);
                QIHelper.IsFODTestEnabled = false;
                // Maximum-temperature tracking is on only during the session and wait, then read
                // into maxValue and switched off.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;
                ObjComm.StartTestCase_V_1_3(3 /*QI Sessions*/, CoilType.RFO_1, SectionID.TD_10_2_3_QI_Session_3, _Yes, _No, null, false, -1, _No, 0, false, false, -1);
                // Resistance is 5000 / MaxLoad scaled by 1000 and truncated to int. MaxLoad 1000
                // gives 5000, 950 gives 5263 and 350 gives 14285, so each lower load means a
                // higher resistance.
                ObjComm.objTester.FullLoadResistance(_Yes, (int)((5000d / MaxLoad) * 1000));
                // Waits, using the 10-minute timing parameter, for the status message built by
                // AddStatusMsgs, also passing maxtemp; the ModuleHelper flags below are read after
                // this wait returns.
                var result1 = ObjComm.waitforvalidMsgsFOD_FOD_NAK_Skip(10, ObjComm.QITimingParameters._10_MinutesDelay, 0, AddStatusMsgs(), 600,maxtemp);
                double maxValue = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                // Holds only this run's maximum, so Max() below equals maxValue.
                List<double> lstMaxTemp = new List<double>();
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue=false;
                lstMaxTemp.Add(maxValue);
                QITestResult test = new QITestResult("FOD Temperature check");
                ModuleHelper.IsTestcasesavin = false;
                // An over-temperature stop is checked first. The flag is reset, the run fails and
                // the loop ends.
                if (ModuleHelper.fodReachedMaxTemp)
                {
                    ModuleHelper.fodReachedMaxTemp = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("Tester Force stopped Testcase due to reading high temperature (" + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue + "°C)", -1);
                    return true;
                }
                // Exceeded digital ping retries end the loop with INFO rather than FAIL; the flag
                // is reset so a later run starts cleared.
                if (ModuleHelper.DigitalPingMaxRetry)
                {
                    ModuleHelper.DigitalPingMaxRetry = false;
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    qITestResult.TestResult = TestResult.INFO;
                    qITestResult.UpdateTestDesc("Digital Ping Retries Exceeded", -1);
                    return true;
                }

                if (result1)
                {
                    // Below 400 there is no further step. The maximum is judged against maxtemp
                    // (at or below is INFO, above is FAIL) and the loop ends.
                    if (MaxLoad < 400)
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        var tempVal = lstMaxTemp.Max();
                        if (tempVal <= maxtemp)
                        {
                            test.UpdateTestResult(TestResult.INFO);
                            test.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        else
                        {
                            test.UpdateTestResult(TestResult.FAIL);
                            test.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        qITestResult.AddTest(test);
                        result = true;
                        return result;
                    }
                    else
                    {
                        ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                        DialogResult showDialogResult = DialogResult.None;
                        // OK lowers the load by 50 and leaves result false, so ExecuteTestcase
                        // repeats the run. Cancel records ABORT and ends the loop.
                        showDialogResult = CoolDownFOD(MaxLoad);
                        if (showDialogResult == DialogResult.OK)
                            MaxLoad = MaxLoad - 50;
                        else
                        {
                            test.UpdateTestResult(TestResult.ABORT);
                            test.UpdateTestDesc("Test aborted !", -1);
                            qITestResult.AddTest(test);
                            result = true;
                            return result;
                        }
                    }
                }
                else
                {
                    ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                    // When the wait failed, the run still counts as having reached power transfer
                    // if either of two messages appears: a set-property request during
                    // calibration, or an 8 W EPT packet paired with the end-power message. Then
                    // the temperature is judged as above.
                    List<QIMsg> qIMsgs = ObjComm.m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.CMD_SET_PROP_REQUEST_88 && x.phaseType == Phase_Type.TYPE3_CALIBRATION);
                    bool _8_W_EPT_packet = false;
                    QIMsg qIMsg = ObjComm.m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.CMD_END_POWER_36);
                    if (qIMsg != null)
                    {
                        // Takes the message GetImmediateQImsg pairs with the first END_POWER_36
                        // and checks only its type.
                        QIMsg qIMsgcmd = ObjComm.objhelper.GetImmediateQImsg(ObjComm.m_StrmSrv.QiMsgList, qIMsg, false, MsgDecodedEnum.EPTReason_124);                        
                        if (qIMsgcmd != null)
                            if (qIMsgcmd.msgType == MsgType.CMD_EPT_8W_PACKET_FFE8)
                                _8_W_EPT_packet = true;
                    }
                    if (qIMsgs.Count > 0 || _8_W_EPT_packet)
                    {
                        var tempVal = lstMaxTemp.Max();
                        if (tempVal <= maxtemp)
                        {
                            test.UpdateTestResult(TestResult.INFO);
                            test.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }
                        else
                        {
                            test.UpdateTestResult(TestResult.FAIL);
                            test.UpdateTestDesc("FO reached Max temperature of :" + tempVal.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp + " °C]", -1);
                        }                       
                    }
                    else
                    {
                        // Without power transfer, an "Unsupported" assertion from the stream makes
                        // the result WARNING, otherwise INFO; the description is the same either
                        // way.
                        AssersionMsg assersionMsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.MsgDesc == TestStatus.Unsupported.ToString());
                        if (assersionMsg != null)
                            test.UpdateTestResult(TestResult.WARNING);
                        else
                            test.UpdateTestResult(TestResult.INFO);
                        test.UpdateTestDesc("Power transmitter failed to enter Power transfer Phase", -1);
                    }
                    qITestResult.AddTest(test);
                    result = true;
                    return result;
                }
            }
            else
            {
                result = true;
                ObjComm.Stop_Service(testCase.TestId + icount.ToString());
                // This failure goes on the parent result directly, not on a child test, and
                // returns true to end the loop.
                qITestResult.UpdateTestResult(TestResult.WARNING);
                qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
            }
            return result;
        }

        /// <summary>
        /// Show Cool down screen to start FOD
        /// </summary>
        /// <param name="cutOffCurrent"></param>
        /// <returns></returns>
        public DialogResult CoolDownFOD(double cutOffCurrent)
        {
            DialogResult result = DialogResult.Cancel;
            // The thermomux is reconfigured only when temperature data is off. cutOffCurrent is
            // the current MaxLoad, formatted with up to three decimals, so 950 shows as "950 mA".
            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(_Yes);
            result = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \n" +
                                "Click OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine,
                                ModuleHelper.AppName, MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk);
            // Returns the button clicked; RUN_Load treats anything other than OK as an abort.
            return result;
        }

        /// <summary>
        /// Defines the StatusMsg object to establish Communication
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _lstStatusElements = new List<StatusMessageElement>();
            // The single expected element is CMD_SET_PROP_REQUEST_88 with count 1; the two strings
            // are the texts for when it has or has not been received.
            StatusMessageElement element495W = new StatusMessageElement(MsgType.CMD_SET_PROP_REQUEST_88, false, 1, MsgDecodedEnum.EPTReason_124);
            element495W.strReceivedExpData = "Tester established Communication with BSUT.";
            element495W.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _lstStatusElements.Add(element495W);
            StatusMessage statusMsg = new StatusMessage(_lstStatusElements, 1);
            return statusMsg;
        }

        /// <summary>Validates the testcases based on QIMsgs</summary>
        /// <returns></returns>
        public bool ValidateTest()
        {

            bool result = false;
            try
            {
                // Renames the last run's capture (TestId plus final icount) to plain TestId; a
                // failure is only logged, and the method returns false either way.
                ObjComm.ChangeLastSignalCapturename(testObj.TestId + icount.ToString(), testObj.TestId);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Elaborated, testCase.TestId + " -> ValidateTest()" + ex);
            }
            return result;
        }

        public bool ValidateTest(QIvalidationhelper qIvalidationhelper, QITestResult itest)
        {
            bool result1 = false;
            // Messages come from the first stored helper, while the phase data comes from the
            // qIvalidationhelper argument.
            List<QIMsg> qimsglst = qIvalidationhelpers[0].qIMsgs;

            QITestResult _fodtest = new QITestResult("TD_10_2_3 : Verify FOD data packets", 1);
            QIProtocolTimeParams qIProtocolTimeParams = new QIProtocolTimeParams();

            if (qimsglst.Count > 0)
            {
                // The Q factor and resonance frequency configured for RFO_1 are the references for
                // the tolerance windows below.
                double QFactor = ObjComm.objhelper.updateCoilQFactor(CoilType.RFO_1);
                double resfrequency = ObjComm.objhelper.updateCoilResonenseFreq(CoilType.RFO_1);
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TYPE3_POWER_TRANSFER, 0, 0, MsgType.NotDefined);
                if (qIPhaseControl != null)
                {
                    List<QIMsg> fodList = new List<QIMsg>();
                    // Looks up the last END_POWER_36 messages in the power transfer phase with the
                    // Q-control format selector, requested with 0 and with 1; only those found are
                    // checked.
                    QIMsg Msg_for_Q_control = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.CMD_END_POWER_36, MsgDecodedEnum.Formatselector_Q_control_38, 0);
                    QIMsg Msg_for_Frequency_control = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.CMD_END_POWER_36, MsgDecodedEnum.Formatselector_Q_control_38, 1);
                    if (Msg_for_Q_control != null)
                        fodList.Add(Msg_for_Q_control);
                    if (Msg_for_Frequency_control != null)
                        fodList.Add(Msg_for_Frequency_control);

                    if (fodList.Count > 0)
                    {
                        foreach (QIMsg qIMsg in fodList)
                        {
                            QIMsgElement QfactorElement = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Formatselector_Q_control_38);
                            // A decoded selector of 0 marks a Q-factor packet and 1 a
                            // resonance-frequency packet; any other value adds nothing.
                            if (QfactorElement != null && QfactorElement.DecodedVal == 0)
                            {
                                // The expected value is the Q factor minus 10%, turned into an int
                                // by nearestNumberToDouble. The decoded control value may differ
                                // from it by at most 1. If that yields 18, then 17 to 19 is INFO,
                                // while any other value or a missing one is WARNING.
                                int Qfactorlower = ObjComm.objhelper.nearestNumberToDouble(QFactor - QFactor * 10 / 100);//buffer 10%
                                QIMsgElement QfactorElementvalue = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Control_value_47);
                                if (QfactorElementvalue == null || QfactorElementvalue.DecodedVal < Qfactorlower - 1 || QfactorElementvalue.DecodedVal > Qfactorlower + 1)
                                    _fodtest.UpdateTestResult(TestResult.WARNING);
                                else
                                    _fodtest.UpdateTestResult(TestResult.INFO);
                                // With a missing value the ?. yields null, and the text ends right
                                // after "to ".
                                _fodtest.UpdateTestDesc("Tester set FOD/QF value to " + QfactorElementvalue?.DecodedVal.ToString("#0.##"), -1);
                            }
                            else if (QfactorElement != null && QfactorElement.DecodedVal == 1)
                            {
                                // The expected frequency is 2% above the reference, with the same
                                // ±1 tolerance; if that yields 102, then 101 to 103 passes.
                                int resfrequencyupper = ObjComm.objhelper.nearestNumberToDouble(resfrequency + resfrequency * 2 / 100);//buffer 2%
                                QIMsgElement resfrequencyElementvalue = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Control_value_47);
                                if (resfrequencyElementvalue == null || resfrequencyElementvalue.DecodedVal < resfrequencyupper - 1 || resfrequencyElementvalue.DecodedVal > resfrequencyupper + 1)
                                    _fodtest.UpdateTestResult(TestResult.WARNING);
                                else
                                    _fodtest.UpdateTestResult(TestResult.INFO);
                                _fodtest.UpdateTestDesc("Tester set FOD/RF value to " + resfrequencyElementvalue?.DecodedVal.ToString("#0.##"), -1);
                            }
                        }
                    }
                    else
                    {
                        _fodtest.UpdateTestResult(TestResult.WARNING);
                        _fodtest.UpdateTestDesc("Tester failed to send FOD packets, verify setup and re-run", -1);
                    }
                }
                else
                {
                    _fodtest.UpdateTestResult(TestResult.WARNING);
                    _fodtest.UpdateTestDesc("BSUT couldnot enter into Negotiation Phase, verify setup and re-run", -1);
                }
                // The FOD check is added to itest whatever its outcome.
                itest.AddTest(_fodtest);
            }
            else
            {
                _fodtest.UpdateTestResult(TestResult.WARNING);
                _fodtest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                itest.AddTest(_fodtest);
            }
            // result1 is never set, so this overload returns false; findings are reported through
            // itest.
            return result1;
        }
    }
}
