/*
 * Checks the power control response of a mid-sized-coil receiver to a single +60 control error.
 * ExecuteTestcase drives the tester into power transfer, waits for the control-error expectation
 * from AddStatusMsgs and stores one capture. ValidateTest then finds the power transfer phase
 * containing a decoded control error of 60 and checks regulation to 7V. It steps back to the
 * preceding selection and identification and configuration phases to check their packets, then
 * locates the first +60 packet that sits between two zero control errors. Rectified voltage is
 * sampled at fixed offsets after that packet and graded against absolute limits and limits
 * relative to the earlier samples.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    /// <summary>
    ///   TD/6.2.2 Power Control.
    ///  This test validates that  The PRTU controls the power IAW the ‘Extended’ Power Control Algorithm: 
    /// When the TPR transmits twenty (20) Received Power Packets the control error value that it sends shall be CE = +60
    /// </summary>

    class TD_6_2_2_Power_Control : iTestCase
    {
        /// <summary>
        /// Same tester communication object as ObjComm; both names are used below.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Filled by ExecuteTestcase; ValidateTest passes only the first entry to the overload.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_6_2_2_Power_Control()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool breturn = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // Starts the run with the value 2 and a mid-sized coil in the INT_OPER_SUB
                // section.
                ObjComm.StartTestCase_V_1_3(2, CoilType.MID_SIZED, SectionID.INT_OPER_SUB);
                ObjComm.Pol_UserInteractions(TestAction.READY_FOR_WPT, CoilType.STANDARD);
                // Pauses between the ready interaction and the power transfer interaction, so the
                // two requests are not issued back to back.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ENTERED_INTO_PWR_TRANSFER, CoilType.MID_SIZED);
                // Waits on the single control-error expectation from AddStatusMsgs before the
                // captured messages are taken.
                ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MID_SIZED));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return breturn;
        }
        /// <summary>
        /// Checks the capture count itself before calling the overload and marks the whole test
        /// INVALID when nothing was captured; manual mode skips validation.
        /// </summary>
        public bool ValidateTest()
        {
            bool breturn = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                     testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return breturn;
        }
        /// <summary>
        /// All twelve sub-tests are created up front with sequence numbers 1 to 12, but each is
        /// added to testobj only on the branch that evaluates it. An exception is logged with the
        /// test id and swallowed.
        /// </summary>
        public bool ValidateTest(QITestResult testobj,QIvalidationhelper QipktData)
        {
            bool breturn = false;
            try
            {
                QITestResult subTest1 = new QITestResult("TD 6_2_2 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
                QITestResult subTest2 = new QITestResult("TD 6_2_2 : Verify Signal strength packet", 2);
                QITestResult subTest3 = new QITestResult("TD 6_2_2 : Verify Identification packet", 3);
                QITestResult subTest20 = new QITestResult("TD 6_2_2 : Verify Power control hold off Packet", 4);
                QITestResult subTest21 = new QITestResult("TD 6_2_2 : Verify Configuration Packet", 5);
                QITestResult subTest4 = new QITestResult("TD 6_2_2 : Verify Tstart = 15ms", 6);
                QITestResult subTest5 = new QITestResult("TD 6_2_2 : Measure rectified voltage V1", 7);
                QITestResult subTest6 = new QITestResult("TD 6_2_2 : Measure rectified voltage V2", 8);
                QITestResult subTest7 = new QITestResult("TD 6_2_2 : Measure rectified voltage V3", 9);
                QITestResult subTest8 = new QITestResult("TD 6_2_2 : Measure rectified voltage Vmin", 10);
                QITestResult subTest9 = new QITestResult("TD 6_2_2 : Measure rectified voltage Vmax", 11);
                QITestResult subTest10 = new QITestResult("TD 6_2_2 : Verify CE +60 packet", 12);
                QIMsg Identifypkt = null;
                QIMsg configpkt = null;
                QIMsg hldoffMsg = null;

                // Selects the power transfer phase in which a control-error packet decodes to 60.
                // If there is none, only sub-test 10 is recorded, as INVALID.
                QIPhaseControl powerttranfermsgs = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, 60, MsgDecodedEnum.CONTROL_ERROR_VALUE_RECEIVED);
                if (powerttranfermsgs != null)
                {
                    // validateVR writes its verdict into subTest1 for the 7V target; every later
                    // check runs only when that verdict is PASS.
                    m_ObjComm.objhelper.validateVR(subTest1, powerttranfermsgs.qIMsgs, 7f, 2, false);
                    if (subTest1.TestResult == TestResult.PASS)
                    {
                        testobj.AddTest(subTest1);

                        // The selection phase is looked up before the power transfer phase's
                        // index, and its own index then bounds the identification and
                        // configuration phase search.
                        QIPhaseControl selectioncontrol = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.SELECTION_PHASE, powerttranfermsgs.index);
                        QIMsg signalStrth = m_ObjComm.objhelper.GetExpectedPacketfromPhase(selectioncontrol, MsgType.SignalStrength, 1);

                        if (signalStrth != null)
                        {
                            subTest2.UpdateTestResult(TestResult.PASS);                          
                            ModuleHelper.Map_TestResult_Index_Timing(subTest2, signalStrth.GlobalPktIndex, signalStrth.dStopTime, signalStrth.dStopTime);
                        }
                        else
                        {
                            subTest2.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                            subTest2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTest2);

                       QIPhaseControl idcontrol = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IDENTIFICATION_AND_CONFIGURATION_PHASE, selectioncontrol.index, 0, MsgType.NONE);
                        List<MsgType> msglist = new List<MsgType>() { MsgType.Identification, MsgType.PowerControlHoldOff, MsgType.Configuration };
                        // Checks that Identification, Power Control Hold-off and Configuration are
                        // present, with the Tstart value of 15 and 0.25 passed in. Only when this
                        // returns true are the three packets fetched and verified; sub-test 4 is
                        // recorded either way.
                        if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(subTest4, idcontrol, msglist, 15, false,0.25))
                        {
                            Identifypkt =m_ObjComm.objhelper.GetExpectedPacketfromPhase(idcontrol, MsgType.Identification, 1);
                            configpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(idcontrol, MsgType.Configuration, 1);
                            hldoffMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(idcontrol, MsgType.PowerControlHoldOff, 1);
                            m_ObjComm.objhelper.VerifyIdentificationPacket(subTest3, Identifypkt, 0);
                            m_ObjComm.objhelper.VerifyConfigurationPacket(subTest21, configpkt, 1);
                            m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(subTest20, hldoffMsg, 50);
                            testobj.AddTest(subTest3);
                            testobj.AddTest(subTest20);
                            testobj.AddTest(subTest21);
                        }
                        testobj.AddTest(subTest4);
                        QIMsg Expmsg = null;
                        QIMsg Tstart = null;
                        // Scans for the first control error that decodes to 60, that has no PPP,
                        // PPT or raw type 64561 packet returned by GetImmediateQImsg, and whose
                        // previous and next control errors both verify as 0. The break keeps the
                        // first such match.
                        for (int i = 0; i < powerttranfermsgs.qIMsgs.Count; i++)
                        {
                            if (powerttranfermsgs.qIMsgs[i].msgType == MsgType.ControlError)
                            {
                                QIMsgElement ece = m_ObjComm.objhelper.GetQIdecodedElement(powerttranfermsgs.qIMsgs[i].iMsgElements, MsgDecodedEnum.CONTROL_ERROR_VALUE_RECEIVED);
                                if (ece != null && ece.ParamValue == 60)
                                {
                                    QIMsg prev = m_ObjComm.objhelper.GetPrevQImessage(powerttranfermsgs.qIMsgs, false, MsgType.ControlError, MsgCategory.DATA_PACKET, 0, powerttranfermsgs.qIMsgs[i].iMsgInd);
                                    QIMsg PPPTpackt = m_ObjComm.objhelper.GetImmediateQImsg(powerttranfermsgs.qIMsgs, powerttranfermsgs.qIMsgs[i], false, MsgDecodedEnum.PACKET_TYPE);
                                    if (!(PPPTpackt != null && (PPPTpackt.msgType == MsgType.PPP || PPPTpackt.msgType==MsgType.PPT || (int)PPPTpackt.msgType == 64561)))
                                    {
                                        // Guards the i + 1 access, so a +60 packet that ends the
                                        // list is never accepted.
                                        if (i + 1 < powerttranfermsgs.qIMsgs.Count)
                                        {
                                            QIMsg next = m_ObjComm.objhelper.GetNextQImessage(powerttranfermsgs.qIMsgs, false, MsgType.ControlError, MsgCategory.DATA_PACKET, 0, powerttranfermsgs.qIMsgs[i + 1].iMsgInd);
                                            if (prev != null && next != null)
                                            {
                                                if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(prev, 0) && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(next, 0))
                                                {
                                                    Expmsg = next;
                                                    Tstart = powerttranfermsgs.qIMsgs[i];
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Finding the flanked +60 packet alone passes sub-test 10; the voltage
                        // grading follows.
                        if (Tstart != null)
                        {
                            double Vmin1 = 0.0, Vmax1 = 0.0, vminTime1 = 0.0, VmaxTime1 = 0.0;
                            // Averages channel 2 over 2 ms at 44, 74 and 104 ms after the +60
                            // packet stop time, which is in seconds because the descriptions print
                            // these values with "S".
                            var rectifiedVoltage1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Tstart.dStopTime + 0.044, 0.002);
                            var rectifiedVoltage2 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Tstart.dStopTime + 0.074, 0.002);
                            var rectifiedVoltage3 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Tstart.dStopTime + 0.104, 0.002);
                            // Finds the minimum and maximum of channel 2, and their times, in the
                            // 32 ms window starting 44 ms after the packet, so the window spans 44
                            // to 76 ms.
                            FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Tstart.dStopTime + 0.044, 0.032, out Vmin1, out Vmax1, out vminTime1, out VmaxTime1, 20);
                            subTest10.UpdateTestResult(TestResult.PASS);
                            subTest10.UpdateTestDesc("TPR sent ten CE/0 data packets, one CE/+60 data packet, and ten CE/0 data packets");
                            testobj.AddTest(subTest10);

                            // V1 must stay within 7V plus or minus 2 percent, which is 6.86V to
                            // 7.14V.
                            if (rectifiedVoltage1 < 6.86 || rectifiedVoltage1 > 7.14)
                                subTest5.UpdateTestResult(TestResult.FAIL);
                            else
                                subTest5.UpdateTestResult(TestResult.PASS);

                            if (rectifiedVoltage2 < 7.2 || rectifiedVoltage2 > 9)
                                subTest6.UpdateTestResult(TestResult.FAIL);
                            else
                                subTest6.UpdateTestResult(TestResult.PASS);

                            // V3 must stay within 2 percent of V2; for example, V2 = 8.0 gives
                            // 7.84V to 8.16V.
                            if (rectifiedVoltage3 < (rectifiedVoltage2 - rectifiedVoltage2 * 2 / 100) || rectifiedVoltage3 > (rectifiedVoltage2 + rectifiedVoltage2 * 2 / 100))
                                subTest7.UpdateTestResult(TestResult.FAIL);
                            else
                                subTest7.UpdateTestResult(TestResult.PASS);

                            // Vmin must lie between V1 minus 2 percent and V2; for example, V1 =
                            // 7.0 and V2 = 8.0 give 6.86V to 8.0V.
                            if (Vmin1 < (rectifiedVoltage1 - rectifiedVoltage1 * 2 / 100) || Vmin1 > rectifiedVoltage2)
                                subTest8.UpdateTestResult(TestResult.FAIL);
                            else
                                subTest8.UpdateTestResult(TestResult.PASS);

                            // Vmax must lie between V2 and V2 plus a quarter of the V2 − V1 rise;
                            // for example, V1 = 7.0 and V2 = 8.0 give 8.0V to 8.25V.
                            if (Vmax1 < rectifiedVoltage2 || Vmax1 > (rectifiedVoltage2 + (rectifiedVoltage2 - rectifiedVoltage1) / 4))
                                subTest9.UpdateTestResult(TestResult.FAIL);
                            else
                                subTest9.UpdateTestResult(TestResult.PASS);

                            // The measurement records for Vmin and Vmax are stamped with the start
                            // of the 44 ms window, while their descriptions and result timings use
                            // the times where they were found.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1", (Tstart.dStopTime + 0.044).ToString(), rectifiedVoltage1.ToString(), Measurement_Unit.UNIT_VOLT));
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2", (Tstart.dStopTime + 0.074).ToString(), rectifiedVoltage2.ToString(), Measurement_Unit.UNIT_VOLT));
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3", (Tstart.dStopTime + 0.104).ToString(), rectifiedVoltage3.ToString(), Measurement_Unit.UNIT_VOLT));
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", (Tstart.dStopTime + 0.044).ToString(), Vmin1.ToString(), Measurement_Unit.UNIT_VOLT));
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", (Tstart.dStopTime + 0.044).ToString(), Vmax1.ToString(), Measurement_Unit.UNIT_VOLT));
                            subTest5.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(rectifiedVoltage1) + " at " + (Tstart.dStopTime + 0.044).ToString("##.####") + "S, Limits: [6.86V ~ 7.14V]");
                            ModuleHelper.Map_TestResult_Index_Timing(subTest5, Tstart.GlobalPktIndex, Tstart.dStopTime + 0.044, Tstart.dStopTime + 0.044);

                            subTest6.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(rectifiedVoltage2) + " at " + (Tstart.dStopTime + 0.074).ToString("##.####") + "S, Limits: [7.2V ~ 9.0V] ");
                            ModuleHelper.Map_TestResult_Index_Timing(subTest6, Tstart.GlobalPktIndex, Tstart.dStopTime + 0.074, Tstart.dStopTime + 0.074);
                            subTest7.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(rectifiedVoltage3) + " at " + (Tstart.dStopTime + 0.104).ToString("##.####") + "S, Limits: ["
                                                   + (rectifiedVoltage2 - rectifiedVoltage2 * 2 / 100).ToString("##.####") + "V ~ " + (rectifiedVoltage2 + rectifiedVoltage2 * 2 / 100).ToString("##.####") + "V]");
                            ModuleHelper.Map_TestResult_Index_Timing(subTest7, Tstart.GlobalPktIndex, Tstart.dStopTime + 0.104, Tstart.dStopTime + 0.104);
                            subTest8.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(Vmin1) + " at " + vminTime1.ToString("##.####") + "S, Limits: ["
                                                   + (rectifiedVoltage1 - rectifiedVoltage1 * 2 / 100).ToString("##.####") + "V ~ " + rectifiedVoltage2.ToString("##.####") + "V]");
                            // Result timing for Vmin and Vmax points at the moment each extreme
                            // was found, not at a fixed offset.
                            ModuleHelper.Map_TestResult_Index_Timing(subTest8, Tstart.GlobalPktIndex, vminTime1, vminTime1);
                            subTest9.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(Vmax1) + " at " + VmaxTime1.ToString("##.####") + "S , Limits: ["
                                                   + rectifiedVoltage2.ToString("##.####") + "V ~ " + (rectifiedVoltage2 + (rectifiedVoltage2 - rectifiedVoltage1) / 4).ToString("##.####") + "V]");
                            ModuleHelper.Map_TestResult_Index_Timing(subTest9, Tstart.GlobalPktIndex, VmaxTime1, VmaxTime1);
                            testobj.AddTest(subTest5);
                            testobj.AddTest(subTest6);
                            testobj.AddTest(subTest7);
                            testobj.AddTest(subTest8);
                            testobj.AddTest(subTest9);
                        }
                        else
                        {
                            // Reached when no +60 packet is flanked by zero control errors; the
                            // voltage sub-tests 5 to 9 are then not recorded.
                            subTest10.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                            subTest10.UpdateTestDesc("TPR failed to send ten CE/0 data packets, one CE/+60 data packet, and ten CE/0 data packets");
                            testobj.AddTest(subTest10);
                        }
                    }
                    else
                        testobj.AddTest(subTest1);
                }
                else
                {
                    subTest10.UpdateTestResult(TestResult.INVALID_TEST_RESULT);
                    subTest10.UpdateTestDesc("Tester could not sent CE +60 packet, Verify setup and re-run again.");
                    testobj.AddTest(subTest10);
                }
            }
            catch (Exception ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Exceptions, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return breturn;
        }

        /// <summary>
        /// Supplies a single expectation: the wait tracks control-error packets, which only start
        /// arriving once the receiver has reached power transfer.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> collection = new List<StatusMessageElement>();
            StatusMessageElement elementVListTst = new StatusMessageElement(MsgType.ControlError, false, 3);
            elementVListTst.strReceivedExpData = "Tester entered Power Transfer Phase";
            elementVListTst.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            collection.Add(elementVListTst);

            return new StatusMessage(collection, 4);
        }
    }
}
