/*
 * Runs and grades a receiver power-control compliance test. ExecuteTestcase starts the tester
 * service, captures protocol traffic with a TPR_1B coil and stores the captured messages in a
 * QIvalidationhelper. ValidateTest then grades that capture. It finds a control-error packet of
 * -60 in the argument phase, checks the rectified voltage near 7 V, the earlier signal-strength
 * packet and the identification, configuration and hold-off packets. It then samples the rectified
 * voltage after the -60 packet and compares V1, V2, V3, Vmin and Vmax against fixed or derived
 * limits. ExecuteTestcase must run before ValidateTest, because validation reads only the first
 * stored capture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using TelroTra;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or ValidateTest is called, since both
    /// dereference it without a null check.
    /// </summary>
    class TD_6_2_3_Power_Control : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captures collected by ExecuteTestcase, one entry per selected run; ValidateTest reads
        /// only the element at index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get
            {
                return this.testObj;
            }
            set
            {
                this.testObj = value;
            }
        }

        /// <summary>
        /// Shares its backing field with m_ObjComm, and the grading overload uses that field
        /// directly, so an object set here is the one used by both execution and validation.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return this.m_ObjComm;
            }
            set
            {
                this.m_ObjComm = value;
            }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return this._qivalidation;
            }
            set
            {
                this._qivalidation = value;
            }
        }
        /// <summary>
        /// Binds to the tester communication configuration returned by the factory (called with
        /// false) and starts with an empty capture list, so ValidateTest reports INCOMPLETE until a
        /// capture is added.
        /// </summary>
        public TD_6_2_3_Power_Control()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool Result = false;

            // The service is started and stopped around the run whether or not the test is
            // selected; when it is not selected, nothing is captured.
            this.ObjComm.Start_Service(testCase.TestId.ToString());

            if (this.testCase.TestResultObject.m_IsSelected)
            {
                CoilType coilType = CoilType.TPR_1B;
              
                // Starts the test on the tester with the TPR_1B coil; the remaining positional
                // flags and values are passed through as they stand.
                this.ObjComm.StartTestCase_V_1_3(3, coilType, SectionID.Section_6_3_2, false, true, null, false, -1, true, 0, false, false, -1);

                // Capturing runs between these start and stop calls, with WaitFor(500) between
                // them; waitforvalidMsgs then receives the comm object's current update count and
                // the prompts built by AddStatusMsgs.
                this.ObjComm.Pol_UserInteractions(TestAction.START_TEST_CASE_MSGS_CAPTURING, CoilType.WPC_RESONANT_1912311909, true, true);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.STOP_TEST_CASE_MSGS_CAPTURING, coilType, true, true);
                this.ObjComm.waitforvalidMsgs(60, 300, this.ObjComm.iFWmsupdateCount, this.AddStatusMsgs());
               
                // Snapshots the updated messages with no compliance subtest and the coil used, for
                // ValidateTest to grade later.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,coilType));
            }

            this.ObjComm.Stop_Service(testCase.TestId.ToString());

            return Result;
        }

        /// <summary>
        /// Grades the stored capture unless ModuleHelper.IsManualMode is set, in which case nothing
        /// is written to the result object.
        /// </summary>
        public bool ValidateTest()
        {
            bool Result = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    this.ValidateTest(this.testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    // Re-applies the result that the grading overload left on the result object,
                    // passing it through UpdateTestResult.
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list, for example when ExecuteTestcase was not run or the
                    // test was unselected, marks the whole test INCOMPLETE.
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            }
            return Result;
        }

        /// <summary>
        /// Adds sub-results to testobj in the order the checks run, and each later check runs only
        /// when an earlier gate passes. With no -60 argument phase, only the CE -60 entry is added,
        /// as INCOMPLETE. A failed 7 V check adds only that entry.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QipktData)
        {
            Boolean Result = false;

            #region variables
            // Each sub-result is created up front with its own number; only those whose checks are
            // reached are added to testobj.
            QITestResult objMsgTR = new QITestResult("TD 6_2_3 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult subTestCase1 = new QITestResult("TD 6_2_3 : Verify Signal strength packet", 2);
            QITestResult subTestCase2 = new QITestResult("TD 6_2_3 : Verify Identification packet", 3);
            QITestResult subTestCase3 = new QITestResult("TD 6_2_3 : Verify Power control hold off Packet", 4);
            QITestResult subTestCase4 = new QITestResult("TD 6_2_3 : Verify Configuration Packet", 5);
            QITestResult subTestCase5 = new QITestResult("TD 6_2_3 : Verify Tstart = 15ms", 6);
            QITestResult subTestCase6 = new QITestResult("TD 6_2_3 : Measure rectified voltage V1", 7);
            QITestResult subTestCase7 = new QITestResult("TD 6_2_3 : Measure rectified voltage V2", 8);
            QITestResult subTestCase8 = new QITestResult("TD 6_2_3 : Measure rectified voltage V3", 9);
            QITestResult subTestCase9 = new QITestResult("TD 6_2_3 : Measure rectified voltage Vmin", 10);
            QITestResult subTestCase10 = new QITestResult("TD 6_2_3 : Measure rectified voltage Vmax", 11);
            QITestResult subTestCase11 = new QITestResult("TD 6_2_3 : Verify CE -60 packet", 12);

            QIPhaseControl qiArgumentsPhase = null;
            QIMsg qivsyncmsg = null;
            QIMsg qicfgidentification = null;
            QIMsg cfgmsg = null;
            QIMsg qiMsg = null;
            #endregion

            // Finds the BLE argument phase holding a ControlError whose power-control field is
            // -60; every later step uses this phase's message list or its index.
            qiArgumentsPhase = this.m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, TeldeVio.Phase_Type.PT_BLE_ARGUMENT, TeldeVio.MsgType.ControlError, -60, TeldeVio.MsgDecodedEnum.WPC_CTRL_ERROR_FIELD_POWER_CTRL_VAL);
            if (qiArgumentsPhase != null)
            {
                // To validte the rectified voltage to a power control value of 7V
                this.m_ObjComm.objhelper.validateVR(objMsgTR, qiArgumentsPhase.qIMsgs, 7, 2);
                // The outcome of validateVR is read back from objMsgTR, which the helper updates
                // in place.
                if (objMsgTR.TestResult == TestResult.PASS)
                {
                    testobj.AddTest(objMsgTR);
                    // Looks back from the argument phase's index for the phase-detection phase,
                    // where the signal-strength packet is expected.
                    QIPhaseControl CapabilityPhase = this.m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, TeldeVio.Phase_Type.PT_PHASE_DETECTION, qiArgumentsPhase.index);
                 
                    // To validte that Tester has sent the Signal strength Packet value
                    qiMsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(CapabilityPhase, TeldeVio.MsgType.SignalStrength, 1);
                    if (qiMsg != null)
                    {
                        subTestCase1.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(subTestCase1, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                    }
                    else
                    {
                        subTestCase1.UpdateTestResult(TestResult.INCOMPLETE);
                        subTestCase1.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                    }

                    testobj.AddTest(subTestCase1);

                    // The selection-and-init phase is searched from the detection phase's index.
                    // NegotiationMessages lists the identification, power-control and capabilities
                    // packets that phase must hold.
                    QIPhaseControl qiComPhase = this.m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.PT_SELECTION_AND_INIT, CapabilityPhase.index, 0, MsgType.CFG_TX_LIMIT);
                    List<MsgType> NegotiationMessages = new List<MsgType>() { MsgType.IDT_PRMC_IDENTIFICATION, MsgType.CFG_POWER_CONTROL, MsgType.CFG_CAPABILITIES };
                    //To validated Identification, Configuration Packet and Tstart
                    if (this.m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(subTestCase5, qiComPhase, NegotiationMessages, 15))
                    {

                        // Reached only when the phase check returns true; that check also grades
                        // Tstart against 15 into subTestCase5. Otherwise subTestCase2 to
                        // subTestCase4 are never added.
                        qicfgidentification = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiComPhase, MsgType.IDT_PRMC_IDENTIFICATION, 1);
                        cfgmsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiComPhase, MsgType.CFG_CAPABILITIES, 1);
                        qivsyncmsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiComPhase, MsgType.CFG_POWER_CONTROL, 1);

                        this.m_ObjComm.objhelper.VerifyIdentificationPacket(subTestCase2, qicfgidentification, 0, -1, -1, 0);
                        this.m_ObjComm.objhelper.VerifyConfigurationPacket(subTestCase4, cfgmsg, 1);
                        // 50 is the hold-off value the power-control packet is compared against.
                        this.m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(subTestCase3, qivsyncmsg, 50);

                        testobj.AddTest(subTestCase2);
                        testobj.AddTest(subTestCase3);
                        testobj.AddTest(subTestCase4);
                    }

                    // Tstart's entry is added whether or not the phase check passed.
                    testobj.AddTest(subTestCase5);

                    // Scans for the -60 control error that the voltage samples are timed from. A
                    // candidate is skipped when an over-voltage alert packet immediately follows
                    // it. It is accepted only when the nearest received ControlError before it,
                    // and the nearest one from the following message onward, both carry value 0.
                    // The first accepted candidate ends the loop.
                    QIMsg qiCEMsg = null;
                    QIMsg qiCE_DataPacket = null;
                    int qiMsgIndex = 0;
                    while (qiMsgIndex < qiArgumentsPhase.qIMsgs.Count)
                    {
                        if (qiArgumentsPhase.qIMsgs[qiMsgIndex].msgType == TeldeVio.MsgType.ControlError)
                        {
                            QIMsgElement nCE = this.m_ObjComm.objhelper.GetQIdecodedElement(qiArgumentsPhase.qIMsgs[qiMsgIndex].iMsgElements, TeldeVio.MsgDecodedEnum.WPC_CTRL_ERROR_FIELD_POWER_CTRL_VAL);
                            if (nCE != null && nCE.ParamValue == -60 )
                            {

                                QIMsg qi0BeforeCE = this.m_ObjComm.objhelper.GetPrevQImessage(qiArgumentsPhase.qIMsgs, false, TeldeVio.MsgType.ControlError, TeldeVio.MsgCategory.RX, 0, qiArgumentsPhase.qIMsgs[qiMsgIndex].iMsgInd);
                                QIMsg qiAlertMsg = this.m_ObjComm.objhelper.GetImmediateQImsg(qiArgumentsPhase.qIMsgs, qiArgumentsPhase.qIMsgs[qiMsgIndex], false, TeldeVio.MsgDecodedEnum.WPC_ALERT_FIELD_OV);
                                // Any of the three alert packet types counts as an over-voltage
                                // response, so this -60 packet is passed over.
                                if (qiAlertMsg != null && (qiAlertMsg.msgType == MsgType.GO_ALERTS || qiAlertMsg.msgType == MsgType.GO_ALERTS_0C || qiAlertMsg.msgType == MsgType.GO_ALERTS_OLD))
                                {
                                    qiMsgIndex++;
                                    continue;
                                }
                                // Guards qIMsgs[qiMsgIndex + 1]; a -60 packet that is the last
                                // message has no CE/0 after it to check and is never accepted.
                                if (qiMsgIndex + 1 < qiArgumentsPhase.qIMsgs.Count)
                                {
                                    QIMsg qi0AfterCE = this.m_ObjComm.objhelper.GetNextQImessage(qiArgumentsPhase.qIMsgs, false, TeldeVio.MsgType.ControlError, TeldeVio.MsgCategory.RX, 0, qiArgumentsPhase.qIMsgs[qiMsgIndex + 1].iMsgInd);
                                    if (qi0BeforeCE != null && qi0AfterCE != null)
                                    {
                                        if (this.m_ObjComm.objhelper.VerifyControlErrorExpectedValue(qi0BeforeCE, 0) && this.m_ObjComm.objhelper.VerifyControlErrorExpectedValue(qi0AfterCE, 0))
                                        {
                                            qiCE_DataPacket = qi0AfterCE;
                                            qiCEMsg = qiArgumentsPhase.qIMsgs[qiMsgIndex];
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        qiMsgIndex++;
                    }

                    // To Velidate the Rectified Voltage from V1 to Vmax
                    if (qiCEMsg != null)
                    {
                        // Vmin, Vmax, Tmin and Tmax are filled by the out overload below; the
                        // times start at the CE packet's stop time.
                        double Vmin = 0, Vmax = 0,Tmin=qiCEMsg.dStopTime, Tmax = qiCEMsg.dStopTime;

                        // Channel 2 is averaged, with .002 as the third argument, at 0.044 s,
                        // 0.074 s and 0.104 s after the -60 packet ends. The same offsets are the
                        // times reported in the descriptions and the timing map.
                        double V1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qiCEMsg.dStopTime + .044, .002);
                        double V2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qiCEMsg.dStopTime + .074, .002);
                        double V3 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qiCEMsg.dStopTime + .104, .002);

                        // Min and max, with their times, are taken from the V1 point onward, with
                        // .032 in the position where the single samples pass .002.
                        AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, qiCEMsg.dStopTime + .044, .032, out Vmin, out Vmax, out Tmin, out Tmax);

                        // The -60 entry passes once a qualifying packet is found; its description
                        // text is fixed, and only the start time varies.
                        subTestCase11.UpdateTestResult(TestResult.PASS);
                        subTestCase11.UpdateTestDesc("TPR send ten CE/0 data packets, one CE/-60 data packet, and ten CE/0 data packets at " + ModuleHelper.FormatTime(qiCEMsg.dStartTime, Units.UT_PARAM_INFO), -1);
                        testobj.AddTest(subTestCase11);
                        // V1 must be within 7 V ±2%, that is, 6.86 to 7.14 V inclusive.
                        if (V1 < 6.860 || V1 > 7.140)
                        {
                            subTestCase6.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subTestCase6.UpdateTestResult(TestResult.PASS);
                        }
                        // V2 must lie in 5.0 to 6.8 V inclusive.
                        if (V2 < 5 || V2 > 6.8)
                        {
                            subTestCase7.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subTestCase7.UpdateTestResult(TestResult.PASS);
                        }
                        // V3 must be within ±2% of V2: V2 = 6.0 gives 5.88 to 6.12 V.
                        double VmaxMinusValue = V2 - (.02 * V2);
                        double VmaxPlusValue = V2 + (.02 * V2);
                        if (V3 < VmaxMinusValue || V3 > VmaxPlusValue)
                        {
                            subTestCase8.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subTestCase8.UpdateTestResult(TestResult.PASS);
                        }
                        // Vmin may fall below V2 by at most a quarter of the drop from V1 to V2,
                        // and may not exceed V2: V1 = 7.0 and V2 = 6.0 give 5.75 to 6.0 V.
                        if (Vmin < (V2 - ((V1 - V2) / 4)) || Vmin > V2)
                        {
                            subTestCase9.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subTestCase9.UpdateTestResult(TestResult.PASS);
                        }
                        // Vmax must lie between V2 and V1 plus 2%: V1 = 7.0 and V2 = 6.0 give 6.0
                        // to 7.14 V.
                        if (Vmax < V2 || Vmax > (V1 + (0.02 * V1)))
                        {
                            subTestCase10.UpdateTestResult(TestResult.FAIL);
                        }
                        else
                        {
                            subTestCase10.UpdateTestResult(TestResult.PASS);
                        }

                        // Measurements go to the comm object's measurement list, with times and
                        // values as default ToString text rather than the four-decimal format used
                        // in the descriptions.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1", (qiCEMsg.dStopTime + .044).ToString(), V1.ToString(), Measurement_Unit.V));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2", (qiCEMsg.dStopTime + .074).ToString(), V2.ToString(), Measurement_Unit.V));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3", (qiCEMsg.dStopTime + .104).ToString(), V3.ToString(), Measurement_Unit.V));

                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", Tmin.ToString(), Vmin.ToString(), Measurement_Unit.V));
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", Tmax.ToString(), Vmax.ToString(), Measurement_Unit.V));


                        // Each description restates the limit the matching comparison used,
                        // recomputed from V1 and V2. Each sub-result is mapped to the -60 packet's
                        // global index at its own sample time.
                        subTestCase6.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(V1) + " at " + (qiCEMsg.dStopTime + .044).ToString("##.####")+"S , Limits: [6.86V ~ 7.14V]", -1);
                        ModuleHelper.Map_TestResult_Index_Timing(subTestCase6, qiCEMsg.GlobalPktIndex, qiCEMsg.dStopTime + .044, qiCEMsg.dStopTime + .044);
                        subTestCase7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(V2) + " at " + (qiCEMsg.dStopTime + .074).ToString("##.####") + "S , Limits: [5.0V ~ 6.8V]", -1);
                        ModuleHelper.Map_TestResult_Index_Timing(subTestCase7, qiCEMsg.GlobalPktIndex, qiCEMsg.dStopTime + .074, qiCEMsg.dStopTime + .074);
                        subTestCase8.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(V3) + " at " + (qiCEMsg.dStopTime + .104).ToString("##.####") + "S , Limits: ["+ VmaxMinusValue.ToString("##.####") + "V ~ "+ VmaxPlusValue.ToString("##.####") + "V]", -1);
                        ModuleHelper.Map_TestResult_Index_Timing(subTestCase8, qiCEMsg.GlobalPktIndex, qiCEMsg.dStopTime + .104, qiCEMsg.dStopTime + .104);
                        subTestCase9.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(Vmin) + " at " + Tmin.ToString("##.####") + "S , Limits: [" + (V2 - ((V1 - V2) / 4)).ToString("##.####") + "V ~ " +V2.ToString("##.####")+ "V]", -1);
                        ModuleHelper.Map_TestResult_Index_Timing(subTestCase9, qiCEMsg.GlobalPktIndex, Tmin, Tmin);
                        subTestCase10.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(Vmax) + " at " + Tmax.ToString("##.####") + "S , Limits: [" + V2.ToString("##.####") + "V ~ " + (V1 + (0.02 * V1)).ToString("##.####") + "V]", -1);
                        ModuleHelper.Map_TestResult_Index_Timing(subTestCase10, qiCEMsg.GlobalPktIndex, Tmax, Tmax);

                        testobj.AddTest(subTestCase6);
                        testobj.AddTest(subTestCase7);
                        testobj.AddTest(subTestCase8);
                        testobj.AddTest(subTestCase9);
                        testobj.AddTest(subTestCase10);
                    }
                    else
                    {
                        // No -60 packet passed the scan, so none of the V1 to Vmax entries is
                        // added.
                        subTestCase11.UpdateTestResult(TestResult.INCOMPLETE);
                        subTestCase11.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value -60.", -1);
                        testobj.AddTest(subTestCase11);
                    }
                }
                else
                {
                    testobj.AddTest(objMsgTR);
                }
            }
            else
            {
                // No argument phase holds a -60 control error, so nothing past this entry is
                // checked.
                subTestCase11.UpdateTestResult(TestResult.INCOMPLETE);
                subTestCase11.UpdateTestDesc("Tester could not sent CE -60 packet,Verify setup and re-run again.", -1);
                testobj.AddTest(subTestCase11);
            }

            return Result;
        }

        /// <summary>
        /// Builds the prompt passed to waitforvalidMsgs: one ControlError element with the received
        /// and not-received texts, wrapped in a StatusMessage. The numeric arguments pass through
        /// as given.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement ele = new StatusMessageElement(MsgType.ControlError, false, 3,
                                                            MsgDecodedEnum.WPC_ALERT_FIELD_OV, null);

            ele.strReceivedExpData = "Tester entered Power Transfer Phase";
            ele.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            lstStatusMsgs.Add(ele);
            
            StatusMessage objStatusMsGs = new StatusMessage(lstStatusMsgs, 4);
            return objStatusMsGs;

        }

    }
}
