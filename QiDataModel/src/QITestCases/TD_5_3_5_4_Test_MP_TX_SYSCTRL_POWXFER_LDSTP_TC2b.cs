/*
 * Runs and then judges a Qi power-transfer load-step check for EPP receivers that report at least
 * 15 W potential power. ExecuteTestcase drives the tester through its start, load-control and
 * placement steps, waits for a control-error packet that marks power transfer, and stores the
 * captured messages as a QIvalidationhelper. ValidateTest later passes the first stored capture to
 * ValidateSubtestEPP4. That method finds a control error of -60 framed by zero control errors,
 * samples the rectified voltage at fixed delays after it, and records up to twelve sub-results
 * plus measurement entries.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;
namespace QiDataModel.QITestCases
{
    #region TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b

    /// <summary>
    /// TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b 
    /// </summary>
    public class TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b : iTestCase
    {
        #region Private fields
        /// <summary>
        /// Tester communication object that runs the service, the user prompts, message capture and
        /// packet decoding. The validation methods also add their measurement records to it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures collected during execution; ValidateTest reads only element 0, so execution
        /// must run first for validation to do more than report missing data.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region public members
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion
        #region Constructor
        public TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b()
        {
            // The communication object comes from the shared factory call rather than being built
            // here, so every test case can work against the same tester configuration.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Created empty so the Count check in ValidateTest is valid even when execution never
            // added a capture.
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region public functions
        /// <summary>
        /// Create subtests and based on tetcase whether it is selected or not execute the testcase's subtests.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool status = false;

            // Non-EPP profiles and EPP devices under 15 W skip the tester run entirely and fall
            // into the else branch, which marks the test PASS with a not-applicable note.
            if (QIHelper._dutProfile == DutProfile.EPP && QIHelper.PotentialPowerValue >= 15)
            {
                // Start_Service and Stop_Service are paired around the run using the same TestId,
                // including when the test case is not selected.
                this.m_ObjComm.Start_Service(this.testObj.TestId);
                CoilType TestCoilEnum = CoilType.FST_TESTCOIL; //Default Test coil
                // The assignment above is overwritten, so the unit-under-test coil used for the
                // start, the placement prompt and the stored capture is FST15_TESTCOIL.
                TestCoilEnum = CoilType.FST15_TESTCOIL; //Default UT Coil
                // When the case is not selected, no capture is stored and ValidateTest goes down
                // its empty-list branch.
                if (testCase.TestResultObject.m_IsSelected == true)
                {
                    this.m_ObjComm.StartTestCase(24, 7, TestCoilEnum, true);
                    this.m_ObjComm.Pol_UserInteractions(TestAction.Test_Loadcontrol, CoilType.HST1_TESTCOIL, true, true);
                    this.m_ObjComm.Pol_UserInteractions(TestAction.Place_UT, TestCoilEnum, true, true);
                    // Blocks until the status message from AddStatusMsgsTC2a is satisfied or the
                    // three-minute timing parameter expires. The captured messages are then
                    // fetched below.
                    this.m_ObjComm.waitforvalidMsgs(10, this.m_ObjComm.QITimingParameters._3_MinutesDelay, this.m_ObjComm.iFWmsupdateCount, AddStatusMsgsTC2a());
                    // A user skip is recorded as NOT_EXECUTED here, and ValidateTest turns that
                    // into SKIPPED instead of validating. The capture is still added so that the
                    // list is non-empty.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                   qIvalidationhelpers.Add(new QIvalidationhelper(this.m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, TestCoilEnum));
                }
                this.m_ObjComm.Stop_Service(this.testObj.TestId);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("This test case is applicable only to EPP's with Potential Power >=15.", -1);
            }

            // The returned flag is never set in this method; the outcome travels through
            // testCase.TestResultObject.
            return status;
        }
        /// <summary>
        /// To validate the test.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool status = false;
            try
            {
                // An empty list means nothing was captured, either because the case was unselected
                // or because the profile did not qualify.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult test = testCase.TestResultObject;
                    // A NOT_EXECUTED result set by a skip during execution becomes SKIPPED. Any
                    // other result is validated against the first capture only.
                    if (test.TestResult == TestResult.NOT_EXECUTED) test.TestResult = TestResult.SKIPPED;
                    else
                        ValidateSubtestEPP4(test, qIvalidationhelpers[0]);

                }
                else
                {
                    // Leaving PASS untouched keeps the not-applicable PASS written by
                    // ExecuteTestcase from being downgraded to InCompleteData.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.InCompleteData);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation is only logged with the test id; the result
                // keeps whatever state it had reached.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testObj.TestId + " -> ValidateTest()" + ex);
            }
            return status;
        }
        #endregion
        #region Subtest pointers methods
        /// <summary>
        /// This method is used to validate the testcase object based on packets received from ST and results will be stored in a testcase object.
        /// </summary>
        /// <param name="testobj">Object of a <see cref="QITestResult"/> class represents the required details of the performed/executed test.</param>
        /// <param name="QipktData">Object of a <see cref="QIvalidationhelper"/> class represents all the packets received from ST and properties of Qi data.</param>
        /// <returns>True if it gets validated successfully, otherwise false</returns>
        public bool ValidateSubtestEPP4(QITestResult testobj, QIvalidationhelper QipktData)
        {
            //<Test case:TD 5_3_5_4, Configuration:P2T>
            bool status = false;
            // Each sub-result is created up front with its report index, but it is attached to
            // testobj only on the paths below that reach it.
            QITestResult testResult1 = new QITestResult("TD 5_3_5_4 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult testResult2 = new QITestResult("TD 5_3_5_4 : Verify Signal strength packet", 2);
            QITestResult testResult3 = new QITestResult("TD 5_3_5_4 : Verify Identification packet", 3);
            QITestResult testResult4 = new QITestResult("TD 5_3_5_4 : Verify Power control hold off Packet", 4);
            QITestResult testResult5 = new QITestResult("TD 5_3_5_4 : Verify Configuration Packet", 5);
            QITestResult testResult6 = new QITestResult("TD 5_3_5_4 : Verify Tstart = 15ms", 6);
            QITestResult testResult7 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V1", 7);
            QITestResult testResult8 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V2", 8);
            QITestResult testResult9 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V3", 9);
            QITestResult testResult10 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmin", 10);
            QITestResult testResult11 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmax", 11);
            QITestResult testResult12 = new QITestResult("TD 5_3_5_4 : Verify CE -60 packet", 12);
            // Repeats the power check so the method behaves correctly when called directly. Below
            // 15 W, only sub-result 1 is added, as a PASS with the reported value.
            if (QIHelper.PotentialPowerValue >= 15)
            {
                // Finds the RTT communications phase that contains a control-error packet whose
                // decoded value is -60. Every later step is anchored to this phase.
                var qiCommunicationPhase = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.RTTCOMMUNICATIONSPHASE, MsgType.ControlError, -60, MsgDecodedEnum.CTRLERR_PARAM_PROC_RESULTS);
                if (qiCommunicationPhase != null)
                {
                    // Walks back from the -60 phase's index to the preceding hard-communication
                    // phase, where the signal-strength packet is expected.
                    QIPhaseControl HCCommunicationsPhase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.HARDCOMMUNICATIONSPHASE, qiCommunicationPhase.index);
                    var message = m_ObjComm.objhelper.GetExpectedPacketfromPhase(HCCommunicationsPhase, MsgType.SignalStrength, 1);
                    // Sub-result 1 is PASS when the link-establishment check succeeds and
                    // InCompleteData otherwise. It is added regardless of the outcome.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(testResult1, QipktData.QIPhaseControl, 12, 0, true))
                        testResult1.UpdateTestResult(TestResult.PASS);
                    else
                        testResult1.UpdateTestResult(TestResult.InCompleteData);
                    testobj.AddTest(testResult1);
                    if (message != null)
                        testResult2.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        testResult2.UpdateTestResult(TestResult.InCompleteData);
                        testResult2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                    }
                    testobj.AddTest(testResult2);
                    // The configuration phase is searched starting at the hard-communication
                    // phase's index and at its signal-strength packet, so it belongs to the same
                    // connection attempt.
                    var Qiphase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.CONFIGURATIONPHASE, HCCommunicationsPhase.index, 0, MsgType.SignalStrength);
                    var expectedmsgtypes = new List<MsgType>() { MsgType.Identification, MsgType.PowerControlHoldOff, MsgType.Conf_msg };
                    // Sub-result 6 receives the phase timing verdict. Sub-results 3 to 5 are
                    // checked and added only when this phase validation succeeds.
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testResult6, Qiphase, expectedmsgtypes, 15, false, 0.25))
                    {
                        var Idmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Qiphase, MsgType.Identification, 1);
                        var Confmsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Qiphase, MsgType.Conf_msg, 1);
                        var Releasemsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Qiphase, MsgType.PowerControlHoldOff, 1);
                        m_ObjComm.objhelper.VerifyIdentificationPacket(testResult3, Idmsg, 0, -1, -1, 0);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(testResult5, Confmsg, 1, -1, -1, -1, -1, -1, -1, -1);
                        m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testResult4, Releasemsg, 50);
                        testobj.AddTest(testResult3);
                        testobj.AddTest(testResult4);
                        testobj.AddTest(testResult5);
                    }
                    // Sub-result 6 is added even when the phase validation failed, so the report
                    // still shows why.
                    testobj.AddTest(testResult6);
                    QIMsg ctrlerr1ref = null, ctrlerr1 = null;
                    // Scans the -60 phase for the first control error valued -60 that sits between
                    // a zero-valued baseline control error before it and one after it. That packet
                    // and its following zero become the time reference.
                    for (int i = 0; i < qiCommunicationPhase.qIMsgs.Count; i++)
                    {
                        if (qiCommunicationPhase.qIMsgs[i].msgType == MsgType.ControlError)
                        {
                            var tem1 = m_ObjComm.objhelper.GetQIdecodedElement(qiCommunicationPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.CTRLERR_PARAM_PROC_RESULTS);
                            if (tem1?.ParamValue == -60)
                            {
                                //prev ctrlerr 0
                                var temprevctrlerr1 = m_ObjComm.objhelper.GetPrevQImessage(qiCommunicationPhase.qIMsgs, false, MsgType.ControlError, MsgCategory.BASELINE, 0, qiCommunicationPhase.qIMsgs[i].iMsgInd);
                                // The message immediately after the candidate, as located by the
                                // helper, must be absent or not one of the listed types. Otherwise
                                // the candidate is rejected.
                                var nextqimsg = m_ObjComm.objhelper.GetImmediateQImsg(qiCommunicationPhase.qIMsgs, qiCommunicationPhase.qIMsgs[i], false, MsgDecodedEnum.RTT);
                                if (nextqimsg == null || !(nextqimsg.msgType == MsgType.ReceivedPower || nextqimsg.msgType == MsgType.HexaDecimal_FC04 || nextqimsg.msgType == MsgType.ReceivedPower || nextqimsg.msgType == MsgType.HexaDecimal_FC31))
                                {
                                    // A following message must exist so the forward search for the
                                    // zero control error has a start index.
                                    if (i + 1 < qiCommunicationPhase.qIMsgs.Count)
                                    {
                                        //next ctrlerr 0
                                        var temnextqimsg = m_ObjComm.objhelper.GetNextQImessage(qiCommunicationPhase.qIMsgs, false, MsgType.ControlError, MsgCategory.BASELINE, 0, qiCommunicationPhase.qIMsgs[i + 1].iMsgInd);
                                        if (temprevctrlerr1 != null && temnextqimsg != null)
                                        {
                                            // Both neighbouring control errors must decode to
                                            // exactly 0; otherwise scanning continues with the
                                            // next -60 packet.
                                            if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(temprevctrlerr1, 0) && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(temnextqimsg, 0))
                                            {
                                                ctrlerr1ref = temnextqimsg;
                                                ctrlerr1 = qiCommunicationPhase.qIMsgs[i];
                                                // Only the first qualifying -60 packet is used, even
                                                // if later ones also qualify.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (ctrlerr1 != null)
                    {
                        testResult12.UpdateTestResult(TestResult.PASS);
                        testResult12.UpdateTestDesc("Control error packet with value -60 is measured at : " + ModuleHelper.FormatTime(ctrlerr1.dStartTime, Units.VOLTS), -1);
                        testResult12.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(ctrlerr1ref.dStartTime, Units.VOLTS), -1);

                        double value = 0;
                        double value2 = 0;
                        // Both report times are the stop time of the -60 packet, so Vmin and Vmax
                        // are labelled and mapped at that instant, not at a time returned by the
                        // sampling call.
                        double iStartime = ctrlerr1.dStopTime;
                        double iEndTime = ctrlerr1.dStopTime;
                        // V1, V2 and V3 are rectified-voltage averages taken 25 ms, 73 ms and 173
                        // ms after the -60 packet ends, as the descriptions below state in
                        // seconds.
                        double oldTime = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QIWaveType.Rectifiedvoltage, ctrlerr1.dStopTime + 0.025, 0.002);
                        double newTime = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QIWaveType.Rectifiedvoltage, ctrlerr1.dStopTime + 0.073, 0.002);
                        double returnTime = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QIWaveType.Rectifiedvoltage, ctrlerr1.dStopTime + 0.173, 0.002);
                        double max, maxtime;
                        // Scans from 25 ms to 73 ms after the packet, exactly the span between the
                        // V1 and V2 sample points. The first two outputs are used as Vmin and
                        // Vmax.
                        FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QIWaveType.Rectifiedvoltage, ctrlerr1.dStopTime + 0.025, 0.048, out value, out value2, out max, out maxtime, 10);
                        // The V1 window is 12 V ±2%, so 12 × 0.98 = 11.76 and 12 × 1.02 = 12.24;
                        // values outside it fail.
                        if ((oldTime < 11.76 || oldTime > 12.24)) { testResult7.UpdateTestResult(TestResult.FAIL); }
                        else testResult7.UpdateTestResult(TestResult.PASS);
                        if ((newTime < 7 || newTime > 11)) { testResult8.UpdateTestResult(TestResult.FAIL); }
                        else testResult8.UpdateTestResult(TestResult.PASS);
                        // V3 must lie within ±2% of V2. For example, V2 = 9.0 gives limits of 8.82
                        // to 9.18.
                        if ((returnTime < (newTime - (newTime * 0.02)) || returnTime >( newTime + (newTime * 0.02)))) { testResult9.UpdateTestResult(TestResult.FAIL); }
                        else testResult9.UpdateTestResult(TestResult.PASS);
                        // Vmin may undershoot V2 by at most a quarter of the V1-to-V2 drop. For
                        // example, V1 = 12.0 and V2 = 9.0 give limits of 8.25 to 9.0.
                        if ((value < (newTime - ((oldTime - newTime) / 4)) || value > newTime)) { testResult10.UpdateTestResult(TestResult.FAIL); }
                        else testResult10.UpdateTestResult(TestResult.PASS);
                        // Vmax must lie between V2 and V1 plus 2%. For example, V1 = 12.0 and V2 =
                        // 9.0 give limits of 9.0 to 12.24.
                        if ((value2 < newTime || value2 > oldTime + (oldTime * 2 / 100))) { testResult11.UpdateTestResult(TestResult.FAIL); }
                        else testResult11.UpdateTestResult(TestResult.PASS);
                        // The descriptions repeat the same limits computed for the verdicts above,
                        // so any change to a limit must be made in both places.
                        testResult7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(oldTime, Units.VOLTS) + " at " + (ctrlerr1.dStopTime + 0.025).ToString("##.####") + "S , Limits: [11.76V ~ 12.24V]", -1);
                        testResult8.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(newTime, Units.VOLTS) + " at " + (ctrlerr1.dStopTime + 0.073).ToString("##.####") + "S , Limits: [7.0V ~ 11.0V]", -1);
                        testResult9.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(returnTime, Units.VOLTS) + " at " + (ctrlerr1.dStopTime + 0.173).ToString("##.####") + "S , Limits: [" + (newTime - (newTime * 0.02)).ToString("##.####") + "V ~ " + (newTime + (newTime * 0.02)).ToString("##.####") + "V]", -1);
                        testResult10.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(value, Units.VOLTS) + " at " + (iStartime ).ToString("##.####") + "S , Limits: [" + (newTime - ((oldTime - newTime) / 4)).ToString("##.####") + "V ~ " + newTime.ToString("##.####") + "V]", -1);
                        testResult11.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(value2, Units.VOLTS) + " at " + (iEndTime ).ToString("##.####") + "S , Limits: [" + newTime.ToString("##.####") + "V ~ " + (oldTime + (oldTime * 2 / 100)).ToString("##.####") + "V]", -1);

                        // Each voltage is also stored as a measurement entry on the shared
                        // communication object, with its timestamp and value as strings.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1",  (ctrlerr1.dStopTime + 0.025).ToString(), oldTime.ToString(), Measurement_Unit.VOLTAGE, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2",  (ctrlerr1.dStopTime + 0.073).ToString(), newTime.ToString(), Measurement_Unit.VOLTAGE, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3",  (ctrlerr1.dStopTime + 0.173).ToString(), returnTime.ToString(), Measurement_Unit.VOLTAGE, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", iStartime.ToString(), value.ToString(), Measurement_Unit.VOLTAGE, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", iEndTime.ToString(), value2.ToString(), Measurement_Unit.VOLTAGE, "None"));

                        // Ties each voltage sub-result to the -60 packet's global index and to the
                        // single instant where its value was reported.
                        ModuleHelper.Map_TestResult_Index_Timing(testResult7, ctrlerr1.GlobalPktIndex, ctrlerr1.dStopTime + 0.025, ctrlerr1.dStopTime + 0.025);
                        ModuleHelper.Map_TestResult_Index_Timing(testResult8, ctrlerr1.GlobalPktIndex, ctrlerr1.dStopTime + 0.073,  ctrlerr1.dStopTime + 0.073 );
                        ModuleHelper.Map_TestResult_Index_Timing(testResult9, ctrlerr1.GlobalPktIndex, ctrlerr1.dStopTime + 0.173, ctrlerr1.dStopTime + 0.173);
                        ModuleHelper.Map_TestResult_Index_Timing(testResult10, ctrlerr1.GlobalPktIndex, iStartime, iStartime);
                        ModuleHelper.Map_TestResult_Index_Timing(testResult11, ctrlerr1.GlobalPktIndex, iEndTime, iEndTime);

                        // Sub-results 7 to 12 are added only when a qualifying -60 packet was
                        // found; otherwise only sub-result 12 is added, as InCompleteData.
                        testobj.AddTest(testResult7);
                        testobj.AddTest(testResult8);
                        testobj.AddTest(testResult9);
                        testobj.AddTest(testResult10);
                        testobj.AddTest(testResult11);
                        testobj.AddTest(testResult12);
                    }
                    else
                    {
                        //valdiation failed
                        testResult12.UpdateTestResult(TestResult.InCompleteData);
                        testResult12.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value -60.", -1);
                        testobj.AddTest(testResult12);
                    }
                }
                else
                {
                    // No RTT phase holding a -60 control error was found, so only sub-result 1 is
                    // reported and the rest are never added.
                    testResult1.UpdateTestResult(TestResult.InCompleteData);
                    testResult1.UpdateTestDesc("Tester could not establish connection to power transfer phase with Control Error value -60,Verify setup and re-run again.", -1);
                    testobj.AddTest(testResult1);
                }

                return status;
            }
            else
            {
                testResult1.UpdateTestDesc("Potential Power value should be greater than or equal to 15W, Reported Potential Power is: " + QIHelper.PotentialPowerValue.ToString() + "W", -1);
                testResult1.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(testResult1);
                return status;
            }
        }

        /// <summary>
        /// Builds the condition that waitforvalidMsgs watches for: an RTT control-error packet,
        /// with the prompt text shown before and after it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgsTC2a()
        {
            List<StatusMessageElement> lstStatusmsgs = new List<StatusMessageElement>();
            StatusMessageElement obj2 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.RTT, null);
            obj2.strReceivedExpData = "Tester entered Power Transfer Phase";
            obj2.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            lstStatusmsgs.Add(obj2);
            // Wraps the single expectation together with the numeric argument passed to the
            // StatusMessage constructor.
            StatusMessage obj = new StatusMessage(lstStatusmsgs, 4);
            return obj;
        }
        #endregion
    }
    #endregion
}
