/*
 * Runs and scores a power-control load-step test on coil SPC05. In power transfer, the tester
 * sends a Control Error of −60 between zero Control Errors, and the rectified voltage is then
 * sampled to check how it settles. ExecuteTestcase wraps the run in service start and stop, drives
 * the coil through start, resume and adjust steps, waits for the messages from AddStatusMsgs, and
 * stores the capture as a QIvalidationhelper. ValidateTest scores the first stored capture: Vr,
 * signal strength, the identification and configuration packets and Tstart, then the −60 packet.
 * It then checks V1, V2, V3, Vmin and Vmax, which are read from the voltage record at fixed
 * offsets after that packet.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Has the same shape as TD_6_2_4_Power_Control; only the coil, the section id, the status
    /// expectation and the scoring differ.
    /// </summary>
    class TD_6_2_5_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2_Power_Control : iTestCase
    {
        #region iTestCase Members

        #region PublicProperties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion PublicProperties

        #region Members
        /// <summary>
        /// The constructor creates this comm object, and ObjComm exposes it; both names refer to
        /// this one field.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run, and validation reads only the
        /// first one.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion Members

        #region PublicMembers
        public TD_6_2_5_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2_Power_Control()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        public bool ExecuteTestcase()
        {
            //********************Normal Test Case Execution********************
            bool bRetStatus = false;
            // The service is started and stopped around the whole method, even when the test is
            // not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // SPC05 starts the test and is used for the final adjust; SPC15 is used only for
                // the resume step.
                CoilType eCoilType = CoilType.SPC05;

                //TD 6_2_5 : Step 2
                ObjComm.StartTestCase_V_1_3(5, eCoilType, TeldeVio.SectionID.Para_6_2, false, true, null, false, -1, true, 0, false, false, -1);

                // Resumes with SPC15, then waits 500 before adjusting back to the test coil.
                ObjComm.Pol_UserInteractions(TestAction.RESUME, CoilType.SPC15, true);
                ObjComm.WaitFor(500);

                //Adjust the coil back, so that we can stop the test and check the Control error = 0
                ObjComm.Pol_UserInteractions(TestAction.ADJUST, eCoilType, true);

                // The capture below is taken after this wait returns, whatever it saw, so missing
                // packets surface as FAULT results during validation.
                ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, eCoilType));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bRetStatus;
        }

        public bool ValidateTest()
        {
            bool IsTestStatus = false;
            // Manual mode leaves the result untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current overall result after the sub-results
                    // have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no run produced a capture, so there is nothing to score.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAULT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return IsTestStatus;
        }

        /// <summary>
        /// Unlike the Vr check in TD_6_2_4, obj_1 here does not gate the rest; every later check
        /// runs once the −60 power transfer phase is found.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool IsTestStatus = false;


            QITestResult obj_1 = new QITestResult("TD_6_2_5 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult obj_2 = new QITestResult("TD_6_2_5 : Verify Signal strength packet", 2);
            QITestResult obj_3 = new QITestResult("TD_6_2_5 : Verify Identification packet", 3);
            QITestResult obj_4 = new QITestResult("TD_6_2_5 : Verify Power control hold off Packet", 4);
            QITestResult obj_5 = new QITestResult("TD_6_2_5 : Verify Configuration Packet", 5);
            QITestResult obj_6 = new QITestResult("TD_6_2_5 : Verify Tstart = 15ms", 6);
            QITestResult obj_7 = new QITestResult("TD 6_2_5 : Measure rectified voltage V1", 7);
            QITestResult obj_8 = new QITestResult("TD 6_2_5 : Measure rectified voltage V2", 8);
            QITestResult obj_9 = new QITestResult("TD 6_2_5 : Measure rectified voltage V3", 9);
            QITestResult obj_10 = new QITestResult("TD 6_2_5 : Measure rectified voltage Vmin", 10);
            QITestResult obj_11 = new QITestResult("TD 6_2_5 : Measure rectified voltage Vmax", 11);
            QITestResult obj_12 = new QITestResult("TD 6_2_5 : Verify CE -60 packet", 12);

            // These stay null unless the phase lookups below find the packet.
            QIMsg expmsg = null;
            QIMsg expmsgIdTab1 = null;
            QIMsg expmsgConf = null;
            QIMsg expmsgPCH = null;
            // Looks for the power transfer phase holding a CE decoded as −60; without it, only
            // obj_1 is reported, as FAULT.
            QIPhaseControl objRPP = this.m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, -60, MsgDecodedEnum.CONTROLERROR, false);
            if (objRPP != null)
            {
                // The setup phase is looked up from the power transfer phase index, and its first
                // Signal Strength packet feeds obj_2.
                QIPhaseControl qisetup = this.m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.SetupPhase, objRPP.index);
                expmsg = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(qisetup, MsgType.SignalStrength, 1);

                // The boolean returned by ValidateBSUT_PTC, called on the whole capture with 7 as
                // the voltage argument, decides PASS or FAULT for obj_1.
                if (this.m_ObjComm.objhelper.ValidateBSUT_PTC(obj_1, QipktData.QIPhaseControl, 7, 0, true))
                { obj_1.UpdateTestResult(TestResult.PASS); }
                else { obj_1.UpdateTestResult(TestResult.FAULT); };
                testobj.AddTest(obj_1);

                // A Signal Strength packet that is found passes outright, with its index and
                // timing linked to obj_2; its content is not checked here.
                if (expmsg != null)
                {
                    obj_2.UpdateTestResult(TestResult.PASS);
                    ModuleHelper.Map_TestResult_Index_Timing(obj_2, expmsg.GlobalPktIndex, expmsg.dStartTime, expmsg.dStopTime);
                }
                else
                {
                    obj_2.UpdateTestResult(TestResult.FAULT);
                    obj_2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                testobj.AddTest(obj_2);

                // The identification and configuration phase is looked up from the setup index;
                // ListMsgs names the three packets handed to the phase check, and 15 is the Tstart
                // figure named in obj_6.
                QIPhaseControl Tstart25ID_Table = this.m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IdentificationAndConfiguration, qisetup.index, 0, MsgType.IdentityandConfiguration);
                List<MsgType> ListMsgs = new List<MsgType>() { MsgType.Identification, MsgType.PowerControlHoldOff, MsgType.Configuration };
                // Only when this check succeeds are the three packets fetched and obj_3, obj_4 and
                // obj_5 added; otherwise they are left out, while obj_6 is added in both cases.
                if (this.m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(obj_6, Tstart25ID_Table, ListMsgs, 15, false, 0.25))
                {
                    expmsgIdTab1 = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(Tstart25ID_Table, MsgType.Identification, 1);
                    expmsgConf = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(Tstart25ID_Table, MsgType.Configuration, 1);
                    expmsgPCH = this.m_ObjComm.objhelper.GetExpectedPacketfromPhase(Tstart25ID_Table, MsgType.PowerControlHoldOff, 1);


                    // The results of obj_3, obj_4 and obj_5 are computed here and added to
                    // the results.
                    this.m_ObjComm.objhelper.VerifyIdentificationPacket(obj_3, expmsgIdTab1, 0 , -1, -1, 0);
                    this.m_ObjComm.objhelper.VerifyConfigurationPacket(obj_5, expmsgConf, 1);
                    this.m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(obj_4, expmsgPCH, 50);
                    testobj.AddTest(obj_3);
                    testobj.AddTest(obj_4);
                    testobj.AddTest(obj_5);
                }
                testobj.AddTest(obj_6);

                //Find the -60 CE and find All the 0 CE before and after

                QIMsg CEMessageMinus60 = null;
                QIMsg Tstart0Minus60 = null;

                // Looks for the first −60 CE that does not directly follow SetupDone,
                // CommandComplete or Userdefined21. It also needs a zero CE before it and one
                // found from the following message onward. The first match ends the loop.
                for (int qiCnt = 0; qiCnt < objRPP.qIMsgs.Count; qiCnt++)
                {
                    if (objRPP.qIMsgs[qiCnt].msgType == MsgType.ControlError)
                    {
                        QIMsgElement qIMsgElement = this.m_ObjComm.objhelper.GetQIdecodedElement(objRPP.qIMsgs[qiCnt].iMsgElements, MsgDecodedEnum.CONTROLERROR);
                        if (qIMsgElement != null && qIMsgElement.ParamValue == -60)
                        {
                            QIMsg prevHQImessage = this.m_ObjComm.objhelper.GetPrevQImessage(objRPP.qIMsgs, false, MsgType.ControlError, MsgCategory.eApp, 0, objRPP.qIMsgs[qiCnt].iMsgInd);
                            QIMsg prevQImsg = this.m_ObjComm.objhelper.GetImmediateQImsg(objRPP.qIMsgs, objRPP.qIMsgs[qiCnt], false, MsgDecodedEnum.QISTATE);
                            if ((prevQImsg != null && prevQImsg.msgType == MsgType.SetupDone)
                                || (prevQImsg != null && prevQImsg.msgType == MsgType.CommandComplete) || (prevQImsg != null && prevQImsg.msgType == MsgType.Userdefined21))
                            {
                                continue;
                            }

                            // A −60 that is the last message has no following index to search from
                            // and is passed over.
                            if (qiCnt + 1 < objRPP.qIMsgs.Count)
                            {
                                QIMsg nextHQImessage = this.m_ObjComm.objhelper.GetNextQImessage(objRPP.qIMsgs, false, MsgType.ControlError, MsgCategory.eApp, 0, objRPP.qIMsgs[qiCnt + 1].iMsgInd);
                                if (prevHQImessage != null && nextHQImessage != null)
                                {
                                    if (this.m_ObjComm.objhelper.VerifyControlErrorExpectedValue(prevHQImessage, 0)
                                        && this.m_ObjComm.objhelper.VerifyControlErrorExpectedValue(nextHQImessage, 0))
                                    {
                                        CEMessageMinus60 = nextHQImessage;
                                        // Tstart0Minus60 is the −60 packet itself, and its
                                        // dStopTime anchors every voltage sample below.
                                        Tstart0Minus60 = objRPP.qIMsgs[qiCnt];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                if (Tstart0Minus60 != null)
                {
                    obj_12.UpdateTestResult(TestResult.PASS);
                    obj_12.UpdateTestDesc("TPR send ten CE/0 data packets, one CE/-60 data packet, and ten CE/0 data packets at " + ModuleHelper.FormatTime(Tstart0Minus60.dStartTime));
                    testobj.AddTest(obj_12);

                    double minOverV = 0;
                    double maxOverV = 0;
                    double minOverT = Tstart0Minus60.dStopTime;
                    double maxOverT = Tstart0Minus60.dStopTime;
                    // These three hold averaged voltage readings, since they are compared with
                    // volt limits and printed with FormatVolt. They are taken 0.044, 0.074 and
                    // 0.104 s after the −60 packet ends, with 0.002 as the last argument.
                    double crossOverTime1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)CalcType.cVoltage, Tstart0Minus60.dStopTime + 0.044, 0.002);
                    double crossOverTime2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)CalcType.cVoltage, Tstart0Minus60.dStopTime + 0.074, 0.002);
                    double crossOverTime3 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)CalcType.cVoltage, Tstart0Minus60.dStopTime + 0.104, 0.002);
                    // This overload fills minOverV, maxOverV, minOverT and maxOverT, starting at
                    // +0.044 with 0.03 and 50 as further arguments; these become Vmin and Vmax
                    // with their times.
                    AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)CalcType.cVoltage, Tstart0Minus60.dStopTime + 0.044, 0.03, out minOverV, out maxOverV, out minOverT, out maxOverT, 50);

                    // V1 must lie within 7 V ±2 %, that is 6.86 to 7.14.
                    if (crossOverTime1 < 6.86 || crossOverTime1 > 7.14)
                    {
                        obj_7.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                        obj_7.UpdateTestResult(TestResult.PASS);

                    // V2 must have dropped into the range 5.0 to 6.8.
                    if (crossOverTime2 < 5 || crossOverTime2 > 6.8)
                    {
                        obj_8.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                        obj_8.UpdateTestResult(TestResult.PASS);

                    // V3 must be within ±2 % of V2; for example, V2 = 6.0 gives 5.88 to 6.12.
                    if (crossOverTime3 < crossOverTime2 - (crossOverTime2 * 0.02) || crossOverTime3 > crossOverTime2 + (crossOverTime2 * 0.02))
                    {
                        obj_9.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                        obj_9.UpdateTestResult(TestResult.PASS);

                    // The Vmin window runs from a quarter of the V1−V2 drop below V2 up to V2; for
                    // example, V1 = 7.0 and V2 = 6.0 give 5.75 to 6.0.
                    if (minOverV < crossOverTime2 - (crossOverTime1 - crossOverTime2) / 4 || minOverV > crossOverTime2)
                    {
                        obj_10.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                        obj_10.UpdateTestResult(TestResult.PASS);

                    // Vmax must lie between V2 and V1 plus 2 %; for example, V1 = 7.0 and V2 = 6.0
                    // give 6.0 to 7.14.
                    if (maxOverV < crossOverTime2 || maxOverV > crossOverTime1 + crossOverTime1 * 0.02)
                    {
                        obj_11.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                        obj_11.UpdateTestResult(TestResult.PASS);

                    // The limits in these texts are recomputed from the same expressions as the
                    // checks, so they follow the measured V1 and V2.
                    obj_7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(crossOverTime1) + " at " + (Tstart0Minus60.dStopTime + 0.044).ToString("##.####") + "S , Limits: [6.86V ~ 7.14V]");

                    obj_8.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(crossOverTime2) + " at " + (Tstart0Minus60.dStopTime + 0.074).ToString("##.####") + "S , Limits: [5.0V ~ 6.8V]");

                    obj_9.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(crossOverTime3) + " at " + (Tstart0Minus60.dStopTime + 0.104).ToString("##.####") + "S , Limits: [" + (crossOverTime2 - (crossOverTime2 * 0.02)).ToString("##.####")  +"V ~ " + (crossOverTime2 + (crossOverTime2 * 0.02)).ToString("##.####")  +"V]");

                    obj_10.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(minOverV) + " at " + minOverT.ToString("##.####") + "S , Limits: [" + (crossOverTime2 - (crossOverTime1 - crossOverTime2) / 4).ToString("##.####") +"V ~ " + crossOverTime2.ToString("##.####") + "V]");

                    obj_11.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(maxOverV) + " at " + maxOverT.ToString("##.####") + "S , Limits: [" + crossOverTime2.ToString("##.####") + "V ~ " + (crossOverTime1 + crossOverTime1 * 0.02).ToString("##.####") +"V]");

                    // Each measurement is logged with its sample time, but Vmin and Vmax are
                    // logged at the +0.044 start rather than at minOverT and maxOverT.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1", (Tstart0Minus60.dStopTime + 0.044).ToString(), crossOverTime1.ToString(), Measurement_Unit.Voltage_V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2", (Tstart0Minus60.dStopTime + 0.074).ToString(), crossOverTime2.ToString(), Measurement_Unit.Voltage_V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3", (Tstart0Minus60.dStopTime + 0.104).ToString(), crossOverTime3.ToString(), Measurement_Unit.Voltage_V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", (Tstart0Minus60.dStopTime + 0.044).ToString(), minOverV.ToString(), Measurement_Unit.Voltage_V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", (Tstart0Minus60.dStopTime + 0.044).ToString(), maxOverV.ToString(), Measurement_Unit.Voltage_V, "None"));

                    // Each voltage result is linked to the −60 packet's global index, with a
                    // zero-length span at the time it was sampled.
                    ModuleHelper.Map_TestResult_Index_Timing(obj_7, Tstart0Minus60.GlobalPktIndex, Tstart0Minus60.dStopTime + 0.044, Tstart0Minus60.dStopTime + 0.044);
                    ModuleHelper.Map_TestResult_Index_Timing(obj_8, Tstart0Minus60.GlobalPktIndex, Tstart0Minus60.dStopTime + 0.074, Tstart0Minus60.dStopTime + 0.074);
                    ModuleHelper.Map_TestResult_Index_Timing(obj_9, Tstart0Minus60.GlobalPktIndex, Tstart0Minus60.dStopTime + 0.104, Tstart0Minus60.dStopTime + 0.104);
                    ModuleHelper.Map_TestResult_Index_Timing(obj_10, Tstart0Minus60.GlobalPktIndex, minOverT, minOverT);
                    ModuleHelper.Map_TestResult_Index_Timing(obj_11, Tstart0Minus60.GlobalPktIndex, maxOverT, maxOverT);

                    testobj.AddTest(obj_7);
                    testobj.AddTest(obj_8);
                    testobj.AddTest(obj_9);
                    testobj.AddTest(obj_10);
                    testobj.AddTest(obj_11);
                }
                else
                {
                    // No suitable −60 packet was found, so obj_12 is FAULT and no voltages are
                    // measured.
                    obj_12.UpdateTestResult(TestResult.FAULT);
                    obj_12.UpdateTestDesc("Tester could send Control Error Message with Control Error value -60.");
                    testobj.AddTest(obj_12);
                }
            }
            else
            {
                // No power transfer phase with a −60 CE was captured, so this FAULT is the only
                // sub-result.
                obj_1.UpdateTestResult(TestResult.FAULT);
                obj_1.UpdateTestDesc("Power Transmitter not entered into power transfer phase with Control Error value -60.");
                testobj.AddTest(obj_1);
            }

            return IsTestStatus;
        }



        /// <summary>
        /// Builds the single status expectation for waitforvalidMsgs: a Control Error keyed on the
        /// decoded state, with received and not-received texts; it differs from TD_6_2_4 only in
        /// the third argument, 1 instead of 3.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmessagelist = new List<StatusMessageElement>();

            StatusMessageElement el1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.QISTATE);
            el1.strReceivedExpData = "Tester entered Power Transfer Phase";
            el1.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            statusmessagelist.Add(el1);

            return new StatusMessage(statusmessagelist, 4);
        }

        #endregion PublicMembers
        #endregion iTestCase Members
    }

}// end namespace
