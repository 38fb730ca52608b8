/*
 * Runs one compliance test case and then grades what it captured. ExecuteTestcase applies only to
 * the MP_WPC profile with potential power of at least 15. It starts the tester service, asks the
 * operator to place and position the coil, and waits until a control error packet is seen. It then
 * stores the captured messages in qIvalidationhelpers. ValidateTest must run afterwards: it reads
 * the first stored capture and passes it to ValidateSubtestEPP2. That method finds a power
 * transfer phase carrying a control error of +60. It checks the surrounding negotiation and
 * identification/configuration packets, then samples the rectified voltage at fixed offsets after
 * that packet and grades the samples against limits.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1b : iTestCase
    {
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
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

        /// <summary>
        /// Comes from QI_TesterCommCfg.GetTesterCommCfgObject(false) in the constructor;
        /// ExecuteTestcase and ValidateSubtestEPP2 both use it for service control, phase lookup
        /// and the measurement list.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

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

        /// <summary>
        /// Starts empty in the constructor so ValidateTest can tell "nothing captured" from a
        /// capture. ExecuteTestcase adds one entry per run, and ValidateTest reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1b()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bStatus = false;

            // Both conditions must hold. Otherwise the result is set to PASS with a not-applicable
            // note, and ValidateTest, seeing no capture and a PASS result, leaves that verdict
            // alone.
            if (QIHelper._dutProfile == DutProfile.MP_WPC && QIHelper.PotentialPowerValue >= 15)
            {
                ObjComm.Start_Service(testObj.TestId, null, false, 95);

                CoilType coil0 = CoilType.PTx_A14;

                // Unselected cases skip the whole conditioning and capture, but Stop_Service below
                // still runs, so the service started above is always stopped.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    //Confitioning Start: Power Transfer
                    ObjComm.StartTestCase(24, 5, coil0);
                    // CoilType.PTx_A11 is used only for this placement prompt; positioning, the
                    // test start and the stored capture all use coil0.
                    ObjComm.Pol_UserInteractions(TestAction.PLACE_MULTIPLE_ONA_COIL, CoilType.PTx_A11, true);
                    ObjComm.Pol_UserInteractions(TestAction.POSITION_COIL_APPROPRIATELY, coil0);

                    // Waits, up to the three-minute timing parameter, for the status messages
                    // built by AddStatusMsgsTC2a, that is, until a control error packet shows the
                    // tester reached power transfer.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay * 1, ObjComm.iFWmsupdateCount, AddStatusMsgsTC2a());

                    // A skip sets SKIPPED, but the messages are still stored below. ValidateTest
                    // then finds a non-empty capture with a SKIPPED result and turns it into
                    // TEST_MANUAL_INPUT instead of validating packets.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }

                    // Getupdatedmsgs collects whatever was gathered during the wait; it is stored
                    // with ComplianceSubtestEnum.NONE and the same coil used for positioning.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coil0));
                }

                ObjComm.Stop_Service(testObj.TestId);

            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("This test case is applicable only to EPP's with Potential Power >=15W.");

            }

            return bStatus;
        }

        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {

                // Any capture at all, even after a skip, leads into one of the two branches below.
                // Only an empty list can end in INCONCLUSIVE, and only when the result is not
                // already PASS, as it is on the not-applicable path.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult mainParent = testCase.TestResultObject;

                    if (mainParent.TestResult == TestResult.SKIPPED)
                        mainParent.TestResult = TestResult.TEST_MANUAL_INPUT;
                    else
                        ValidateSubtestEPP2(mainParent, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    // Reached when the case was selected but nothing was stored, or when the case
                    // was not selected and the result is anything other than PASS.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            catch (Exception exp)
            {
                // Exceptions from validation are only logged with the test id. Any subtests
                // already added to the result object stay as they were.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_ERROR_MESSAGE, testCase.TestId + " -> ValidateTest()" + exp);
            }

            return bStatus;
        }
        /// <summary>
        /// Builds each subtest as a QITestResult numbered 1 to 12 and attaches only the reached
        /// ones to testobj. Attach order follows the code path below, so a missing CE +60 phase
        /// yields just the communication subtest. The captured phases are searched through
        /// m_ObjComm.objhelper, and measured values are also appended to
        /// m_ObjComm.m_MeasurementObj.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bStatus = false;
            QITestResult subtest_ComVerification = new QITestResult("TD 5_3_5_4 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            #region Subtest
            QITestResult subtest_SignalStrengthPkt = new QITestResult("TD 5_3_5_4 : Verify Signal strength packet", 2);
            QITestResult subtest_Idpkt = new QITestResult("TD 5_3_5_4 : Verify Identification packet", 3);
            QITestResult subtest_PCHpkt = new QITestResult("TD 5_3_5_4 : Verify Power control hold off Packet", 4);
            QITestResult subtest_ConfigPkt = new QITestResult("TD 5_3_5_4 : Verify Configuration Packet", 5);
            QITestResult subtest_Tstart = new QITestResult("TD 5_3_5_4 : Verify Tstart = 15ms", 6);
            QITestResult subtest_measureRectified_7V = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V1", 7);
            QITestResult subtest_measureRectified_10V = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V2", 8);
            QITestResult subtest_measureRectified_14V = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V3", 9);
            QITestResult subtest_measureRectified_Min = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmin", 10);
            QITestResult subtest_measureRectified_Max = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmax", 11);
            QITestResult subtest_measureRectifiedCE60 = new QITestResult("TD 5_3_5_4 : Verify CE +60 packet", 12);

            #endregion

            //Subtest -1: Check message available in Power transfer phase
            QIMsg signalStrengthPkt = null, pchpkt = null;

            // Repeats the power check from ExecuteTestcase. When it fails, only the communication
            // subtest is added, as PASS with the reported potential power in its description.
            if (QIHelper.PotentialPowerValue >= 15)
            {
                // Looks for the power transfer phase whose control error packets include a decoded
                // value of 60. Without it, no other subtest is attempted and communication is
                // marked INCONCLUSIVE.
                QIPhaseControl PowerTransferwithCE60Phase = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, 60, MsgDecodedEnum.CONTROL_ERROR_VALUE);

                if (PowerTransferwithCE60Phase != null)
                {
                    // Goes back from the CE +60 phase's index to the preceding negotiation phase.
                    // The signal strength packet must be found in that phase, not in power
                    // transfer.
                    QIPhaseControl PowerTransferwithCE0Phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.NEGOTIATION_PHASE, PowerTransferwithCE60Phase.index);
                    signalStrengthPkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(PowerTransferwithCE0Phase, MsgType.SignalStrength, 1);

                    // A true result marks communication PASS, anything else INCONCLUSIVE; the
                    // arguments 12, 0 and true are passed to the helper as they stand.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(subtest_ComVerification, QipktData.QIPhaseControl, 12, 0, true))
                        subtest_ComVerification.UpdateTestResult(TestResult.PASS);
                    else
                        subtest_ComVerification.UpdateTestResult(TestResult.INCONCLUSIVE);

                    testobj.AddTest(subtest_ComVerification);

                    if (signalStrengthPkt != null)
                        subtest_SignalStrengthPkt.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        subtest_SignalStrengthPkt.UpdateTestResult(TestResult.INCONCLUSIVE);
                        subtest_SignalStrengthPkt.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                    }
                    testobj.AddTest(subtest_SignalStrengthPkt);

                    //Subtest -2: Verify identification ,Config and PCH packets sent by Tester in Power transfer phase 

                    QIPhaseControl IdCfgPhase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IDENTIFICATION_CONFIGURATION_PHASE, PowerTransferwithCE0Phase.index, 0, MsgType.UNKNOWN);
                    List<MsgType> ExpectedMsgs = new List<MsgType>()
                {MsgType.Identification,MsgType.PowerControlHoldOff,MsgType.Configuration};

                    // The identification/configuration phase is taken before the negotiation
                    // phase's index, and all three packets in ExpectedMsgs must be present; 15 is
                    // passed as the Tstart value. The three packet subtests are verified and
                    // attached only when this check passes, while subtest_Tstart is attached
                    // either way.
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(subtest_Tstart, IdCfgPhase, ExpectedMsgs, 15, false))
                    {
                        QIMsg id = m_ObjComm.objhelper.GetExpectedPacketfromPhase(IdCfgPhase, MsgType.Identification, 1);
                        QIMsg cfg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(IdCfgPhase, MsgType.Configuration, 1);
                        pchpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(IdCfgPhase, MsgType.PowerControlHoldOff, 1);

                        m_ObjComm.objhelper.VerifyIdentificationPacket(subtest_Idpkt, id);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(subtest_ConfigPkt, cfg);
                        m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(subtest_PCHpkt, pchpkt, 50);

                        testobj.AddTest(subtest_Idpkt);
                        testobj.AddTest(subtest_PCHpkt);
                        testobj.AddTest(subtest_ConfigPkt);
                    }
                    testobj.AddTest(subtest_Tstart);

                    //Subtest 3: Verify CE 60 and CE 0 message and measure rectified voltage

                    QIMsg CE60PKT = null, CE0PKT = null;
                    // Walks the CE +60 phase in order and keeps the first control error of +60
                    // that meets three conditions: a CE 0 from the tester sits before it, a CE 0
                    // follows it, and the message right after it is not a received-power packet or
                    // response.
                    for (int i = 0; i < PowerTransferwithCE60Phase.qIMsgs.Count; i++)
                    {
                        if (PowerTransferwithCE60Phase.qIMsgs[i].msgType == MsgType.ControlError)
                        {
                            QIMsgElement mel = m_ObjComm.objhelper.GetQIdecodedElement(PowerTransferwithCE60Phase.qIMsgs[i].iMsgElements, MsgDecodedEnum.CONTROL_ERROR_VALUE);

                            if (mel != null && mel.ParamValue == 60)
                            {
                                // Searches backwards from this packet's message index for a PTX
                                // control error of value 0.
                                QIMsg PrevCE0 = m_ObjComm.objhelper.GetPrevQImessage(PowerTransferwithCE60Phase.qIMsgs, false, MsgType.ControlError, MsgCategory.PTX_PACKET, 0, PowerTransferwithCE60Phase.qIMsgs[i].iMsgInd);
                                // Takes the message directly after the +60 packet. A
                                // received-power type there disqualifies this candidate, and the
                                // loop moves on to the next control error.
                                QIMsg ndrorrectificationStabledPkt = m_ObjComm.objhelper.GetImmediateQImsg(PowerTransferwithCE60Phase.qIMsgs, PowerTransferwithCE60Phase.qIMsgs[i], false, MsgDecodedEnum.PACKET_NAME);
                                if (!(ndrorrectificationStabledPkt != null &&
                                    (ndrorrectificationStabledPkt.msgType == MsgType.RECEIVED_POWER_PKT_8BIT || ndrorrectificationStabledPkt.msgType == MsgType.RP8_RESPONSE || ndrorrectificationStabledPkt.msgType == MsgType.ReceivedPower || ndrorrectificationStabledPkt.msgType == MsgType.RP_RESPONSE)))
                                {
                                    // Guards qIMsgs[i + 1] so a +60 packet that is the last
                                    // message in the phase is never used.
                                    if (i + 1 < PowerTransferwithCE60Phase.qIMsgs.Count)
                                    {
                                        // The forward search for CE 0 starts at the message after
                                        // the +60 packet, so the +60 packet itself is never taken
                                        // as its own follower.
                                        QIMsg nextCE0 = m_ObjComm.objhelper.GetNextQImessage(PowerTransferwithCE60Phase.qIMsgs, false, MsgType.ControlError, MsgCategory.PTX_PACKET, 0, PowerTransferwithCE60Phase.qIMsgs[i + 1].iMsgInd);
                                        if (PrevCE0 != null && nextCE0 != null)
                                        {
                                            // Both neighbours must carry a control error value of
                                            // exactly 0; otherwise the loop keeps looking at later
                                            // +60 packets.
                                            if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(PrevCE0, 0) && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(nextCE0, 0))
                                            {
                                                CE0PKT = nextCE0;
                                                CE60PKT = PowerTransferwithCE60Phase.qIMsgs[i];
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // CE60PKT and CE0PKT are only ever assigned together, so CE0PKT is non-null
                    // here and the second description line is safe.
                    if (CE60PKT != null)
                    {
                        subtest_measureRectifiedCE60.UpdateTestResult(TestResult.PASS);
                        subtest_measureRectifiedCE60.UpdateTestDesc("Control error packet with value +60 is measured at : " + ModuleHelper.FormatTime(CE60PKT.dStartTime));
                        subtest_measureRectifiedCE60.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(CE0PKT.dStartTime));

                        // actualrectavgval holds V1, V2ratval holds V2 and V1ratval holds the V3
                        // sample; the descriptions and measurement names below report them under
                        // those V1, V2 and V3 labels.
                        double minval = 0.0, maxval = 0.0, timemin = CE60PKT.dStopTime, timemax = CE60PKT.dStopTime, actualrectavgval = 0.0, V2ratval = 0.0, V1ratval = 0.0;
                        // All three samples are 0.002-wide averages of the value selected by
                        // argument 2, taken at fixed offsets after the +60 packet's stop time. For
                        // example, a stop time of 1.000 puts V1 at 1.025, V2 at 1.073 and V3 at
                        // 1.173.
                        actualrectavgval = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, CE60PKT.dStopTime + 0.025, 0.002);           //V1 
                        V2ratval = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, CE60PKT.dStopTime + 0.073, 0.002);                 //V2
                        V1ratval = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, CE60PKT.dStopTime + 0.173, 0.002);                   //V3

                        #region [V1]
                        // Scans the 0.048 window that runs from the V1 point up to the V2 point
                        // (1.025 to 1.073 in the example) and returns its lowest and highest
                        // values with their times, for the Vmin and Vmax checks.
                        FWAppObj.FWHost.RTDataManager.GetAverageValue(2, CE60PKT.dStopTime + 0.025, 0.048, out minval, out maxval, out timemin, out timemax, 10);

                        // V1 passes when inside [11.4, 12.6]. Both bounds are inclusive, so
                        // exactly 11.4 passes.
                        if (actualrectavgval < 11.4 || actualrectavgval > 12.6)
                        {
                            subtest_measureRectified_7V.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subtest_measureRectified_7V.UpdateTestResult(TestResult.PASS);
                        }
                        #endregion

                        #region [V2]
                        // V2 passes when inside [13.0, 16.0], inclusive at both ends.
                        if (V2ratval < 13.0 || V2ratval > 16.0)
                        {
                            subtest_measureRectified_10V.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subtest_measureRectified_10V.UpdateTestResult(TestResult.PASS);
                        }
                        #endregion
                        #region [V3]
                        // V3 must lie within plus or minus 2% of V2. For example, V2 = 14.0 gives
                        // limits 13.72 to 14.28, so a V3 of 14.3 fails.
                        if (V1ratval < V2ratval - (V2ratval * 0.02) || V1ratval > V2ratval + (V2ratval * 0.02))
                        {
                            subtest_measureRectified_14V.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subtest_measureRectified_14V.UpdateTestResult(TestResult.PASS);
                        }
                        #endregion
                        #region [Vmin]
                        // The lowest value in the window must not fall below V1; a dip below the
                        // starting level fails Vmin.
                        if (minval < actualrectavgval)
                        {
                            subtest_measureRectified_Min.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subtest_measureRectified_Min.UpdateTestResult(TestResult.PASS);
                        }
                        #endregion
                        #region [Vmax]
                        // The peak must reach at least V2 and may overshoot by at most a quarter
                        // of the V2 minus V1 step. For example, V1 = 12.0 and V2 = 14.0 allow Vmax
                        // between 14.0 and 14.5.
                        if (maxval < V2ratval || maxval > (V2ratval + ((V2ratval - actualrectavgval) / 4)))
                        {
                            subtest_measureRectified_Max.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subtest_measureRectified_Max.UpdateTestResult(TestResult.PASS);
                        }

                        #endregion

                        // The "##.####" format keeps up to four decimals and drops a leading zero,
                        // so a time of 0.5 prints as ".5" and 1.0251 prints as "1.0251".
                        subtest_measureRectified_7V.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(actualrectavgval) +
                                                                " at " + (CE60PKT.dStopTime + 0.025).ToString("##.####") + "S , Limits: [11.4V ~ 12.6V]");

                        subtest_measureRectified_10V.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(V2ratval) +
                                                                   " at " + (CE60PKT.dStopTime + 0.073).ToString("##.####") + "S , Limits: [13.0V ~ 16.0V]");


                        // The limits text repeats the plus or minus 2% band from the V3 check so
                        // the description matches the verdict.
                        subtest_measureRectified_14V.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(V1ratval) +
                                                                   " at " + (CE60PKT.dStopTime + 0.173).ToString("##.####") + "S , Limits: [" + (V2ratval - (V2ratval * 0.02)).ToString("##.####") +
                                                                   "V ~ " + (V2ratval + (V2ratval * 0.02)).ToString("##.####") + "V]");

                        subtest_measureRectified_Min.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minval) + " at " +
                                                                timemin.ToString("##.####") + "S , Limits: [>=" + actualrectavgval.ToString("##.####") + "V]");

                        // The upper limit printed here is the same V2 + (V2 − V1) / 4 expression
                        // used in the Vmax check.
                        subtest_measureRectified_Max.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxval) + " at " +
                                                                timemax.ToString("##.####") + "S , Limits: [" + V2ratval.ToString("##.####") + "V ~" + (V2ratval + ((V2ratval - actualrectavgval) / 4)).ToString("##.####") + "V]");

                        // Five measurement records are appended to the shared list on the comm
                        // object, each with the time it was taken and its value as text.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1", (CE60PKT.dStopTime + 0.025).ToString(), actualrectavgval.ToString(), Measurement_Unit.VOLT, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2", (CE60PKT.dStopTime + 0.073).ToString(), V2ratval.ToString(), Measurement_Unit.VOLT, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3", (CE60PKT.dStopTime + 0.173).ToString(), V1ratval.ToString(), Measurement_Unit.VOLT, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", timemin.ToString(), minval.ToString(), Measurement_Unit.VOLT, "None"));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", timemax.ToString(), maxval.ToString(), Measurement_Unit.VOLT, "None"));

                        // Every voltage subtest is tied to the +60 packet's global index. V1, V2
                        // and V3 use their fixed sample times, while Vmin and Vmax use the times
                        // where the extremes were found.
                        ModuleHelper.Map_TestResult_Index_Timing(subtest_measureRectified_7V, CE60PKT.GlobalPktIndex, CE60PKT.dStopTime + 0.025, CE60PKT.dStopTime + 0.025);
                        ModuleHelper.Map_TestResult_Index_Timing(subtest_measureRectified_10V, CE60PKT.GlobalPktIndex, CE60PKT.dStopTime + 0.073, CE60PKT.dStopTime + 0.073);
                        ModuleHelper.Map_TestResult_Index_Timing(subtest_measureRectified_14V, CE60PKT.GlobalPktIndex, CE60PKT.dStopTime + 0.173, CE60PKT.dStopTime + 0.173);
                        ModuleHelper.Map_TestResult_Index_Timing(subtest_measureRectified_Min, CE60PKT.GlobalPktIndex, timemin, timemin);
                        ModuleHelper.Map_TestResult_Index_Timing(subtest_measureRectified_Max, CE60PKT.GlobalPktIndex, timemax, timemax);

                        testobj.AddTest(subtest_measureRectified_7V);
                        testobj.AddTest(subtest_measureRectified_10V);
                        testobj.AddTest(subtest_measureRectified_14V);
                        testobj.AddTest(subtest_measureRectified_Min);
                        testobj.AddTest(subtest_measureRectified_Max);


                    }
                    else
                    {

                        // With no qualifying +60 packet, none of the voltage subtests are added,
                        // so the result shows only this INCONCLUSIVE entry for the measurement
                        // step.
                        subtest_measureRectifiedCE60.UpdateTestResult(TestResult.INCONCLUSIVE);
                        subtest_measureRectifiedCE60.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value 60.");
                        testobj.AddTest(subtest_measureRectifiedCE60);
                    }
                }
                else
                {
                    subtest_ComVerification.UpdateTestResult(TestResult.INCONCLUSIVE);
                    subtest_ComVerification.UpdateTestDesc("Tester could not establish connection to power transfer phase with Control Error value 60,Verify setup and re-run again.");
                    testobj.AddTest(subtest_ComVerification);

                }

                return bStatus;
            }
            else
            {
                subtest_ComVerification.UpdateTestDesc("Potential Power value should be greater than or equal to 15W, Reported Potential Power is: " + QIHelper.PotentialPowerValue + "W");
                subtest_ComVerification.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(subtest_ComVerification);
                return bStatus;
            }
        }
        /// <summary>
        /// Builds the condition ExecuteTestcase waits on: a single control error element, with the
        /// messages shown to the operator when it is or is not yet seen. The 1 and 4 are passed to
        /// the constructors as they stand.
        /// </summary>
        public StatusMessage AddStatusMsgsTC2a()
        {
            List<StatusMessageElement> qIstatusMessage = new List<StatusMessageElement>();

            StatusMessageElement PowerTransferpkt = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.PACKET_NAME, null);
            PowerTransferpkt.strReceivedExpData = "Tester entered Power Transfer Phase";
            PowerTransferpkt.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";

            qIstatusMessage.Add(PowerTransferpkt);

            return new StatusMessage(qIstatusMessage, 4);
        }

    }

}
