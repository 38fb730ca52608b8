/*
 * Runs and judges an over-voltage protection check on an export coil: the tester draws a first
 * load, then switches to 2400 ohms while the rectified voltage is watched. ExecuteTestcase
 * captures the message log as one QIvalidationhelper. ValidateTest passes the first entry to the
 * two-argument ValidateTest overload, which adds numbered sub-results to the test's result object.
 * The first load is derived from the SetMPP packet of the negotiation phase before power transfer
 * and stored in FirstLoad_Status_Msg, which AddStatusMsgs reads for its status texts. Because
 * ExecuteTestcase builds that status message before validation runs, a fresh instance shows the
 * initial PotentialPowerValue there.
 */
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    class TD_6_2_21_PTX_POW_OVP_EPP_3_OverVoltage_Protection : iTestCase
    {
        #region iTestCase Members
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
       
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        #endregion

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { set { _qivalidation = value; } get { return _qivalidation; } }

        /// <summary>
        /// Load in ohms for the first load step. It starts at QIHelper.PotentialPowerValue and is
        /// overwritten only by the validation overload.
        /// </summary>
        private double FirstLoad_Status_Msg = QIHelper.PotentialPowerValue;
        public TD_6_2_21_PTX_POW_OVP_EPP_3_OverVoltage_Protection()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            qIvalidationhelpers = new List<QIvalidationhelper>();
           
        }

        #region iTestCase Members

        public bool ExecuteTestcase()
        {
            bool ret = false;
            // No device profile check is made here, and the service starts whether or not the test
            // case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(22, CoilType.ExportCoil, SectionID.Section5);
                ObjComm.Pol_UserInteractions(TestAction.ResetToAppMode, CoilType.BPPQA, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.CoilAdjustment, CoilType.ExportCoil, true, true);

                // Passes 60 and 300, together with the three-element status message from
                // AddStatusMsgs, before the captured messages are stored.
                ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.ExportCoil));

            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // ret is never set, so this always returns false.
            return ret;
        }

        public bool ValidateTest()
        {
            bool ret = false;
            if (!ModuleHelper.IsManualMode)
            {
                // Only the first captured helper is validated. With none, the result becomes
                // INCONCLUSIVE whatever it was before.
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return ret;
        }

        #endregion
        /// <summary>
        /// Adds sub-results only along the path it reaches. A missing power transfer phase stops
        /// after rslt, a missing first-load change stops after MP1Aload, and a missing 2400 ohm
        /// change stops after MP1Aload and MP1A_Rect_voltage. On the full path the order is rslt,
        /// MP1Aload, MP1Aload2400, MP1A_Rect_voltage, err_per, MP1A_Rect_value_2400.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool ret = false;

            QITestResult rslt = new QITestResult("TD 6_2_21 : Verify Power Transfer Phase", 1);
            QITestResult err_per = new QITestResult("TD 6_2_21 : Verify control error packets ", 2);
            QITestResult MP1Aload = new QITestResult("TD 6_2_21 : set TPR to First load", 3);
            QITestResult MP1A_Rect_voltage = new QITestResult("TD 6_2_21 : Monitor Rectfied Voltage through out the recording", 4);
            QITestResult MP1Aload2400 = new QITestResult("TD 6_2_21 : set TPR to 2.4K ohm Load", 5);
            QITestResult MP1A_Rect_value_2400 = new QITestResult("TD 6_2_21 : Monitor Rectfied Voltage After switching load", 6);
            QITestResult t3 = new QITestResult("TD 6_2_21 : Switch 2.4K ohm within 1ms", 7);
            QITestResult IP_Load_volatge = new QITestResult("TD 6_2_21 : Measure Rectified voltage before and after the 2.4K ohm load", 8);

            // Looks up the power transfer phase with a 2400 ohm load. A null result ends
            // validation with INCONCLUSIVE.
            QIPhaseControl PT_PowerTransferPhase = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(QiPktData, Phase_Type.Power_Transfer_Phase, 0, 0, 2400);

            if (PT_PowerTransferPhase != null)
            {
                rslt.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(rslt);

                // Falls back to PotentialPowerValue when there is no earlier negotiation phase or
                // that phase has no SetMPP packet.
                double loadduringphase = QIHelper.PotentialPowerValue;
                QIPhaseControl prevphase = m_ObjComm.objhelper.GetPreviousQIPhase(QiPktData.QIPhaseControl, Phase_Type.Negotiation_Phase, PT_PowerTransferPhase.index);
                if (prevphase != null)
                {
                    QIMsg ciMsg = prevphase.qIMsgs.Find(x => x.msgType == MsgType.SetMPP);
                    if (ciMsg != null)
                    {
                        // Takes half the decoded SetMPP load value, which becomes the divisor in
                        // the next step.
                        loadduringphase = ObjComm.objhelper.GetQIdecodedElement(ciMsg.iMsgElements, MsgDecodedEnum.SetMPP_PowerTransferLoad).DecodedVal / 2;
                    }
                }
                // The resistance is 100 divided by that value, with 20 as the floor. A decoded
                // value of 12 gives 6, and 100/6 is about 16.67, so it becomes 20. A decoded value
                // of 8 gives 4, and 100/4 = 25 goes to getUptoNvaluesInDouble with 3. A zero value
                // yields positive infinity in double division, which is not below 20, so it takes
                // the second branch.
                if (100.0 / loadduringphase < 20)
                    loadduringphase = 20;
                else
                    loadduringphase = ObjComm.objhelper.getUptoNvaluesInDouble((100.0 / loadduringphase), 3);

                FirstLoad_Status_Msg = loadduringphase;
                // Finds the assertion message where the tester switched to this resistance,
                // passing -1 in the position where the later 2400 ohm lookup passes
                // loadduringphase.
                AssersionMsg MP1LoadchangetoX = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, loadduringphase, EloadMode.RESISTANCE, -1);
                if (MP1LoadchangetoX != null)
                {
                    MP1Aload.UpdateTestResult(TestResult.PASS);
                    MP1Aload.UpdateTestDesc("TPR_MP1A Switched its load to " + loadduringphase.ToString() + " ohms. observed at " + ModuleHelper.FormatTime(MP1LoadchangetoX.dStartTime));
                    ModuleHelper.Map_TestResult_Index_Timing(MP1Aload, MP1LoadchangetoX.GlobalPktIndex, MP1LoadchangetoX.dStartTime, MP1LoadchangetoX.dStopTime);

                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", MP1LoadchangetoX.dStartTime.ToString(), loadduringphase.ToString(), Measurement_Unit.OHM, "None"));
                    testobj.AddTest(MP1Aload);

                    AssersionMsg MP1LoadchangedTo2400ohms = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 2400, EloadMode.RESISTANCE, loadduringphase);
                    if (MP1LoadchangedTo2400ohms != null)
                    {
                        MP1Aload2400.UpdateTestResult(TestResult.PASS);
                        MP1Aload2400.UpdateTestDesc("TPR_MP1A Switched its load to 2.4Kohms. Observed at " + ModuleHelper.FormatTime(MP1LoadchangedTo2400ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(MP1Aload2400, MP1LoadchangedTo2400ohms.GlobalPktIndex, MP1LoadchangedTo2400ohms.dStartTime, MP1LoadchangedTo2400ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", MP1LoadchangedTo2400ohms.dStartTime.ToString(), "2400", Measurement_Unit.OHM, "None"));
                        testobj.AddTest(MP1Aload2400);

                        double Previous_Recordedvalue = 0; double Current_RecordedValue = 0;
                        // Called with the 2400 ohm switch time minus 1 and plus 1. Of the two
                        // outputs, only Current_RecordedValue is judged and logged.
                        AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, MP1LoadchangedTo2400ohms.dStartTime - 1, MP1LoadchangedTo2400ohms.dStartTime + 1, out Previous_Recordedvalue, out Current_RecordedValue);

           
                        // A value of 20 or more fails this sub-result, so 19.9 passes and 20.0
                        // fails.
                        if (Current_RecordedValue >= 20)
                        {
                            MP1A_Rect_voltage.UpdateTestResult(TestResult.FAIL);
                            MP1A_Rect_voltage.UpdateTestDesc("TPR regulated Rectified voltage Vr to [20V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(Current_RecordedValue));
                        }
                        else
                        {
                            MP1A_Rect_voltage.UpdateTestResult(TestResult.PASS);
                            MP1A_Rect_voltage.UpdateTestDesc("TPR Could not regulate Rectified voltage Vr to [20V], Measured regulated Voltage is " + ModuleHelper.FormatVolt(Current_RecordedValue));
                        }
                        // Logged against the switch time minus 1, not the switch time itself.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (MP1LoadchangedTo2400ohms.dStartTime - 1).ToString(), Current_RecordedValue.ToString(), Measurement_Unit.VOLT, "None"));
                        testobj.AddTest(MP1A_Rect_voltage);

                        double prevvalues = 0;
                        // Keeps only control-error packets that fall strictly between the
                        // first-load change and the 2400 ohm change and lie inside the power
                        // transfer phase.
                        List<QIMsg> ceqimsg = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(QiPktData.qIMsgs, MsgType.ControlError).FindAll(x => x.dStartTime < MP1LoadchangedTo2400ohms.dStartTime);
                        ceqimsg = ceqimsg.FindAll(x => x.dStartTime > MP1LoadchangetoX.dStartTime);
                        ceqimsg = ceqimsg.FindAll(x => x.phaseType == Phase_Type.Power_Transfer_Phase);

                        int changecnt = 0;
                        foreach (QIMsg msg in ceqimsg)
                        {
                            if (msg.dStartTime > MP1LoadchangetoX.dStartTime && msg.dStartTime < MP1LoadchangedTo2400ohms.dStartTime)
                            {
                                QIMsgElement decodedval = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.CEpowerSignal);

                                // Counts values -1, 0 and +1: the first clause is true for 0 or 1,
                                // the second for -1. A value of 2 or -3 is not counted.
                                if (!(decodedval.DecodedVal != 1 && decodedval.DecodedVal != 0) || decodedval.DecodedVal == -1)
                                    changecnt++;
                            }
                        }
                        // At least 10 such packets pass; fewer give INCONCLUSIVE, not FAIL.
                        if (changecnt >= 10)
                            err_per.UpdateTestResult(TestResult.PASS);
                        else
                            err_per.UpdateTestResult(TestResult.INCONCLUSIVE);
                        err_per.UpdateTestDesc("Tester sent " + changecnt + " CE's with -1,0 and 1 CE values before applying 2.4K ohm.");
                        testobj.AddTest(err_per);
                        
                        prevvalues = 0;
                        // Checks the first message in list order that starts after the 2400 ohm
                        // switch. If that message is not a control-error packet, or there is none,
                        // the device is treated as detached and the sub-result passes.
                        QIMsg checkfortype3 = QiPktData.qIMsgs.Find(x => x.dStartTime > MP1LoadchangedTo2400ohms.dStartTime);
                        if (checkfortype3 != null && checkfortype3.msgType == MsgType.ControlError)
                        {
                            // Scans messages that start more than 0.5 and less than 1 after the
                            // switch; the break at 1 assumes qIMsgs is in ascending start-time
                            // order. Each reading is taken 0.03 after the message start, and the
                            // first reading above 16 fails and stops the scan, so 16.2 fails while
                            // 16.0 does not.
                            foreach (QIMsg msg in QiPktData.qIMsgs)
                            {
                                if (msg.dStartTime >= MP1LoadchangedTo2400ohms.dStartTime + 1)
                                {
                                    break;
                                }
                                else if (msg.dStartTime > MP1LoadchangedTo2400ohms.dStartTime + 0.5)
                                {
                                    prevvalues = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, msg.dStartTime + 0.03, 0.100);
                                    if (prevvalues > 16)
                                    {
                                        MP1A_Rect_value_2400.UpdateTestDesc("Load voltage exceeded 16V measured Vr is " + ModuleHelper.FormatVolt(prevvalues) + " at "
                                            + ModuleHelper.FormatTime(msg.dStartTime + 0.01));
                                        MP1A_Rect_value_2400.UpdateTestResult(TestResult.FAIL);
                                        ModuleHelper.Map_TestResult_Index_Timing(MP1A_Rect_value_2400, msg.GlobalPktIndex, msg.dStartTime, msg.dStartTime);
                                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", msg.dStartTime.ToString(), prevvalues.ToString(), Measurement_Unit.VOLT, "None"));
                                        break;
                                    }

                                }
                            }
                            // Reaching this point without a FAIL gives PASS, including when no
                            // message fell inside the window.
                            if (MP1A_Rect_value_2400.TestResult != TestResult.FAIL)
                            {
                                MP1A_Rect_value_2400.UpdateTestResult(TestResult.PASS);
                                MP1A_Rect_value_2400.UpdateTestDesc("Load voltage does not exceed 16V at any time in between data packets from 500 ms after switching to 2.4Kohms");
                            }
                        }
                        else
                        {
                            MP1A_Rect_value_2400.UpdateTestResult(TestResult.PASS);
                            MP1A_Rect_value_2400.UpdateTestDesc("BSUT detached after applying 2.4K ohm.");
                        }
                        testobj.AddTest(MP1A_Rect_value_2400);
                    }
                    else
                    {
                        // When the 2400 ohm change is missing, the rectified-voltage sub-result
                        // carries the INCONCLUSIVE outcome in place of MP1Aload2400.
                        MP1A_Rect_voltage.UpdateTestResult(TestResult.INCONCLUSIVE);
                        MP1A_Rect_voltage.UpdateTestDesc("TPR_MP1A could not switched its load to 2400 ohms.verify setup and re-run.");
                        testobj.AddTest(MP1A_Rect_voltage);
                    }
                }
                else
                {
                    MP1Aload.UpdateTestResult(TestResult.INCONCLUSIVE);
                    MP1Aload.UpdateTestDesc("Tester failed to apply  " + loadduringphase.ToString() + " ohm.verify setup and re-run.");
                    testobj.AddTest(MP1Aload);
                }
            }

            else
            {
                rslt.UpdateTestDesc("Power Transmitter not entered into power transfer phase.");
                rslt.UpdateTestResult(TestResult.INCONCLUSIVE);
                testobj.AddTest(rslt);
            }

            return ret;
        }
        /// <summary>
        /// Builds three status elements in sequence: a ControlError packet showing communication,
        /// then two Sys_CA elements for the first load and for 2400 ohms. The first-load text and
        /// EloadinOhms use FirstLoad_Status_Msg as it stands when this runs.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement st1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.StrenghStataus_HWParam, null);

            st1.strReceivedExpData = "Tester established Communication with BSUT.";
            st1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            StatusMsgElements.Add(st1);

            StatusMessageElement st2 = new StatusMessageElement(MsgType.Sys_CA, true, 2, MsgDecodedEnum.StrenghStataus_HWParam, null);
            st2.EloadinOhms = FirstLoad_Status_Msg;
            st2.strReceivedExpData = "Tester draws Load of " + FirstLoad_Status_Msg.ToString() + " ohms.";
            StatusMsgElements.Add(st2);

            StatusMessageElement st3 = new StatusMessageElement(MsgType.Sys_CA, true, 3, MsgDecodedEnum.StrenghStataus_HWParam, null);
            st3.EloadinOhms = 2400;
            st3.strReceivedExpData = "Tester draws Load of 2400 ohms.";
            StatusMsgElements.Add(st3);

            return new StatusMessage(StatusMsgElements, 3);
        }
    }
}
