/*
 * Runs one transmitter power-control test in two stages that share the validation-helper list.
 * ExecuteTestcase drives the tester through setup and message capture, then stores what it
 * captured as one list entry. ValidateTest later reads the first entry and builds up to twelve
 * sub-results. It locates the power transfer phase that holds a control error of -60, checks the
 * ping and identification phases before it, and finds a -60 control error with zero-value control
 * errors on both sides. It then samples rectified voltage at fixed offsets after that message.
 * ExecuteTestcase must run before ValidateTest, or validation finds an empty list.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase. The constructor never sets testObj, so the framework has to assign
    /// testCase before ExecuteTestcase or ValidateTest runs, since both dereference it.
    /// </summary>
    class TD_6_2_6_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b_Power_Control : iTestCase
    {
        #region Common Elements
        /// <summary>
        /// This Property offers getting and setting the Testcase object
        /// </summary>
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


        /// <summary>
        /// This property offers getting and setting Communication object
        /// </summary>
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
        #endregion

        #region Variables
        /// <summary>
        /// Filled in the constructor from GetTesterCommCfgObject. The ObjComm setter can replace
        /// it, and the ValidateTest overload reads this field directly rather than the property.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Stays null until the testCase setter assigns it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Starts as an empty list. Each 15W run of ExecuteTestcase appends one entry, and
        /// ValidateTest reads only index 0, so if the test runs again without the list being
        /// cleared, the first capture is still the one validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion
        /// <summary>
        /// This constructor will invoke when test case object got created.
        /// </summary>
        public TD_6_2_6_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2b_Power_Control()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// This block sends instructions to Tester to perform setup and initiate packet capture
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blRetVal = false;
            // Start_Service and Stop_Service bracket the run with the same test id string.
            // Stop_Service is reached on the selected and unselected paths alike.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test case does nothing between start and stop and leaves its result
            // untouched.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Only devices reporting 15W potential power go through the capture. All others
                // are marked PASS with an applicability note, and nothing is added to the list.
                if (ModuleHelper.potentialPower == PotentialPower.Power15W)
                {
                    // The same coil type starts the test, accompanies the coil-aligned interaction
                    // and is stored with the captured messages.
                    CoilType coiltypeto = CoilType.Proprietary;
                    ObjComm.StartTestCase_V_1_3(6, coiltypeto);
                    ObjComm.Pol_UserInteractions(TestAction.Pol_up);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Coil_aligned,coiltypeto);
                    // Uses the criteria built by AddStatusMsgs. It runs before Getupdatedmsgs on
                    // the next line, so the wait completes before the messages are collected.
                    ObjComm.waitforvalidMsgs(60, 300, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // The stored entry's QIPhaseControl is what the ValidateTest overload searches
                    // for phases.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coiltypeto));
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP devices having Potential Load Power value >= 15W");
                }
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return blRetVal;
        }

        /// <summary>
        /// This block perform validation logic of the test case and generates the test report
        /// </summary>
        public bool ValidateTest()
        {
            bool retValue = false;

            // In manual mode nothing is validated, and the result keeps whatever value it already
            // had.
            if (!ModuleHelper.IsManualMode)
            {
                // This branch also runs after the non-15W path, because that path adds no entry.
                // Its earlier PASS is then replaced by NOT_EXECUTED unless manual mode is on.
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds sub-results to the test's result object. The next line
                    // then re-applies that object's own TestResult through UpdateTestResult.
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return retValue;
        }


        /// <summary>
        /// Always returns false. The outcome is reported only through testobj and the sub-result
        /// objects added to it.
        /// </summary>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool retValue = false;

            #region QiTest Params
            // Each sub-result is reported only if it is passed to testobj.AddTest, and which ones
            // are added depends on the branch taken below.
            QITestResult Test1 = new QITestResult("TD_6_2_6 : Establish communication with BSUT to a rectified voltage Vr=12V.", 1);
            QITestResult Test2 = new QITestResult("TD_6_2_6 : Verify Signal strength packet", 2);
            QITestResult Test3 = new QITestResult("TD_6_2_6 : Verify Identification packet", 3);
            QITestResult Test4 = new QITestResult("TD_6_2_6 : Verify Power control hold off Packet", 4);
            QITestResult Test5 = new QITestResult("TD_6_2_6 : Verify Configuration Packet", 5);
            QITestResult Test6 = new QITestResult("TD_6_2_6 : Verify Tstart = 15ms", 6);
            QITestResult Test7 = new QITestResult("TD_6_2_6 : Measure rectified voltage V1", 7);
            QITestResult Test8 = new QITestResult("TD_6_2_6 : Measure rectified voltage V2", 8);
            QITestResult Test9 = new QITestResult("TD_6_2_6 : Measure rectified voltage V3", 9);
            QITestResult Test10 = new QITestResult("TD_6_2_6 : Measure rectified voltage Vmin", 10);
            QITestResult Test11 = new QITestResult("TD_6_2_6 : Measure rectified voltage Vmax", 11);
            QITestResult Test12 = new QITestResult("TD_6_2_6 : Verify CE -60 packet", 12);
            QIMsg pktsig = null, pktid = null, pktpwrhold = null, pktcfg = null;
            #endregion


            // Looks for a power transfer phase containing a control error whose decoded value is
            // -60. A null result sends control to the final else, which reports only Test1, as
            // NOT_EXECUTED.
            QIPhaseControl phasePtc = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.PT_TYPE, MsgType.ControlError, -60, MsgDecodedEnum.CONTROL_ERROR_VALUE);
            if (phasePtc != null)
            {
                // Searches backwards from the power transfer phase's index for the preceding query
                // phase, which is where the signal strength packet is taken from.
                QIPhaseControl selectpinging = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.QUERY_TYPE, phasePtc.index);
                pktsig = m_ObjComm.objhelper.GetExpectedPacketfromPhase(selectpinging, MsgType.SignalStrength); 
                // The 12 is the Vr target named in Test1's description. A failed check marks Test1
                // NOT_EXECUTED rather than FAIL.
                if (m_ObjComm.objhelper.ValidateBSUT_PTC(Test1, QipktData.QIPhaseControl, 12, 0))
                    Test1.UpdateTestResult(TestResult.PASS);
                else
                    Test1.UpdateTestResult(TestResult.NOT_EXECUTED);
                testobj.AddTest(Test1);
                if (pktsig != null)
                {
                    Test2.UpdateTestResult(TestResult.PASS);
                    ModuleHelper.Map_TestResult_Index_Timing(Test2, pktsig.GlobalPktIndex, pktsig.dStartTime, pktsig.dStopTime);
                }
                else
                {
                    Test2.UpdateTestResult(TestResult.NOT_EXECUTED);
                    Test2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                testobj.AddTest(Test2);
                // The identification phase is searched starting from the ping phase's index, so it
                // is tied to the ping found above.
                QIPhaseControl Identfy = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.IDENTIFY_TYPE, selectpinging.index, 0, MsgType.SCHEDULED_REPORT);
                // The expected packets are identification, power control hold off and
                // configuration. The 15 matches the Tstart of 15ms named in Test6.
                List<MsgType> lsttype = new List<MsgType>() { MsgType.IDENTIFICATION_1_1, MsgType.PowerControlHoldOff, MsgType.CONFIGURATION_1_1 };
                // Test6 is added whether this check passes or not. Test4 and Test5 are added only
                // when it passes.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(Test6, Identfy, lsttype, 15, false, 0.25))
                {

                    pktid = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Identfy, MsgType.IDENTIFICATION_1_1);
                    pktcfg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Identfy, MsgType.CONFIGURATION_1_1);
                    pktpwrhold = m_ObjComm.objhelper.GetExpectedPacketfromPhase(Identfy, MsgType.PowerControlHoldOff);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(Test3, pktid);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(Test5, pktcfg);
                    // The 50 is passed as the expected value for the hold-off packet check.
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(Test4, pktpwrhold, 50);
                    testobj.AddTest(Test4);
                    testobj.AddTest(Test5);
                }
                testobj.AddTest(Test6);
                QIMsg Pwrtrans10 = null, extrareqi = null;
                int indxctrl = 0;
                // Scans the power transfer phase in order. The loop stops at the first -60 control
                // error that has a value-0 control error data packet both before and after it and
                // is not followed by an extra ping.
                while (indxctrl < phasePtc.qIMsgs.Count)
                {
                    if (phasePtc.qIMsgs[indxctrl].msgType == MsgType.ControlError)
                    {
                        QIMsgElement valuectrle = m_ObjComm.objhelper.GetQIdecodedElement(phasePtc.qIMsgs[indxctrl].iMsgElements, MsgDecodedEnum.CONTROL_ERROR_VALUE);
                        // A missing decoded element counts as no match instead of throwing.
                        if (valuectrle != null ? valuectrle.ParamValue == -60 : false)
                        {
                            // Finds the previous control error data packet before this message's
                            // iMsgInd, used below as the zero-value packet preceding the -60.
                            QIMsg pwrtrans8 = m_ObjComm.objhelper.GetPrevQImessage(phasePtc.qIMsgs, false, MsgType.ControlError, MsgCategory.DATA_PACKET, 0, phasePtc.qIMsgs[indxctrl].iMsgInd);
                            QIMsg extraqi = m_ObjComm.objhelper.GetImmediateQImsg(phasePtc.qIMsgs, phasePtc.qIMsgs[indxctrl], false, MsgDecodedEnum.QI_PING);
                            //Extra QI ping error check.
                            bool extraPing = extraqi != null && (extraqi.msgType == MsgType.EndPowerTransfer || extraqi.msgType == MsgType.PowerControlHoldOff || extraqi.msgType == MsgType.UNDEFINED);
                            // The bounds check guards the read of indxctrl + 1 on the next line. A
                            // -60 in the phase's last position can therefore never match.
                            if (!extraPing && indxctrl + 1 < phasePtc.qIMsgs.Count)
                            {
                                // Finds the next control error data packet, searching from the
                                // following message's index.
                                QIMsg Pwrtrans10_n = m_ObjComm.objhelper.GetNextQImessage(phasePtc.qIMsgs, false, MsgType.ControlError, MsgCategory.DATA_PACKET, 0, phasePtc.qIMsgs[indxctrl + 1].iMsgInd);

                                if (pwrtrans8 != null && Pwrtrans10_n != null)
                                {
                                    // Both neighbours must carry value 0, matching the CE/0,
                                    // CE/-60, CE/0 pattern quoted in Test12's description. The
                                    // break keeps the earliest match.
                                    if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(pwrtrans8, 0) && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(Pwrtrans10_n, 0))
                                    {
                                        extrareqi = Pwrtrans10_n;
                                        Pwrtrans10 = phasePtc.qIMsgs[indxctrl];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    indxctrl++;
                }
                if (Pwrtrans10 != null)
                {
                    Test12.UpdateTestResult(TestResult.PASS);
                    Test12.UpdateTestDesc("TPR send ten CE/0 data packets, one CE/-60 data packet, and ten CE/0 data packets at " + ModuleHelper.FormatTime(Pwrtrans10.dStartTime, Units.SECS));
                    testobj.AddTest(Test12);
                    // dMinTime and dMaxVolTime start at the -60 packet's stop time and are
                    // overwritten by the out parameters two lines below.
                    double dInitialVoltage = 0, dFinalVol = 0, dMinTime = Pwrtrans10.dStopTime, dMaxVolTime = Pwrtrans10.dStopTime;
                    // The three samples use the same first argument, 2, and a 0.002 window, taken
                    // at the stop time plus 0.044, 0.074 and 0.104. The descriptions print these
                    // times with an S suffix.
                    double value1 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Pwrtrans10.dStopTime + 0.044, 0.002);
                    double value2 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Pwrtrans10.dStopTime + 0.074, 0.002);
                    double value3 = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Pwrtrans10.dStopTime + 0.104, 0.002);
                    // The window starts at +0.044 and is 0.03 wide, so it ends at +0.074, spanning
                    // the V1 to V2 sample points. Its outputs dInitialVoltage and dFinalVol are
                    // later judged as Vmin and Vmax.
                    AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Pwrtrans10.dStopTime + 0.044, 0.03, out dInitialVoltage, out dFinalVol ,out dMinTime, out dMaxVolTime);

                    // Limits are 12V plus or minus 2 percent: 12 × 0.98 = 11.76 and 12 × 1.02 =
                    // 12.24.
                    if (value1 < 11.76 || value1 > 12.24)              
                        Test7.UpdateTestResult(TestResult.FAIL);
                    else
                        Test7.UpdateTestResult(TestResult.PASS);

                    // V2 uses a fixed band from 7V to 11V inclusive.
                    if (value2 < 7 || value2 > 11)
                        Test8.UpdateTestResult(TestResult.FAIL);
                    else
                        Test8.UpdateTestResult(TestResult.PASS);
                    // V3 must lie within 2 percent of V2. For example, V2 = 9 gives limits of 8.82
                    // to 9.18.
                    if (value3 < value2 - value2 * 0.02 || value3 > value2 + value2 * 0.02)
                        Test9.UpdateTestResult(TestResult.FAIL);
                    else
                        Test9.UpdateTestResult(TestResult.PASS);
                    // The Vmin lower limit is V2 minus a quarter of the V1 to V2 drop. For
                    // example, V1 = 12 and V2 = 9 give 9 − 0.75 = 8.25, so Vmin must lie between
                    // 8.25 and 9.
                    if (dInitialVoltage < value2 - (value1 - value2) / 4d || dInitialVoltage > value2)
                        Test10.UpdateTestResult(TestResult.FAIL);
                    else
                        Test10.UpdateTestResult(TestResult.PASS);
                    // Vmax must lie between V2 and V1 plus 2 percent. For example, V2 = 9 and V1 =
                    // 12 allow 9 to 12.24.
                    if (dFinalVol < value2 || dFinalVol > value1 + value1 *0.02)
                        Test11.UpdateTestResult(TestResult.FAIL);
                    else
                        Test11.UpdateTestResult(TestResult.PASS);
                    // The descriptions restate the limits checked above. Because the V3, Vmin and
                    // Vmax limits come from the measured V1 and V2, they change from run to run.
                    Test7.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(value1, Units.SECS) + " at " + (Pwrtrans10.dStopTime + 0.044).ToString("##.#####") + "S , Limits: [11.76V ~ 12.24V]");
                    Test8.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(value2, Units.SECS) + " at " + (Pwrtrans10.dStopTime + 0.074).ToString("##.#####") + "S , Limits: [7V ~ 11V]");
                    Test9.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(value3, Units.SECS) + " at " + (Pwrtrans10.dStopTime + 0.104).ToString("##.#####") +  "S , Limits: [" + (value2 - value2 * 0.02).ToString("##.#####") + "V ~ " + (value2 + value2 * 0.02).ToString("##.#####") + "V]");
                    Test10.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(dInitialVoltage, Units.SECS) + " at " + dMinTime.ToString("##.####") + "S , Limits: [" + (value2 - (value1 - value2) / 4d).ToString("##.####") + "V ~ " + value2.ToString("##.####") + "V]");
                    Test11.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(dFinalVol, Units.SECS) + " at " + dMaxVolTime.ToString("##.####") + "S , Limits: [" + value2.ToString("##.####") + "V ~ " + (value1 + value1 * 0.02).ToString("##.####") + "V]");
                    // Each measurement is appended to the communication object's shared list, with
                    // the time and value converted by the default ToString.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1", (Pwrtrans10.dStopTime + 0.044).ToString(), value1.ToString(), Measurement_Unit.Volts, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2", (Pwrtrans10.dStopTime + 0.074).ToString(), value2.ToString(), Measurement_Unit.Volts, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3", (Pwrtrans10.dStopTime + 0.104).ToString(), value3.ToString(), Measurement_Unit.Volts, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", dMinTime.ToString(), dInitialVoltage.ToString(), Measurement_Unit.Volts, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", dMaxVolTime.ToString(), dFinalVol.ToString(), Measurement_Unit.Volts, "None"));
                    // Every voltage sub-result is tied to the -60 packet's global index, with a
                    // zero-width time range at its own sample point.
                    ModuleHelper.Map_TestResult_Index_Timing(Test7, Pwrtrans10.GlobalPktIndex, Pwrtrans10.dStopTime + 0.044, Pwrtrans10.dStopTime + 0.044);
                    ModuleHelper.Map_TestResult_Index_Timing(Test8, Pwrtrans10.GlobalPktIndex, Pwrtrans10.dStopTime + 0.074, Pwrtrans10.dStopTime + 0.074);
                    ModuleHelper.Map_TestResult_Index_Timing(Test9, Pwrtrans10.GlobalPktIndex, Pwrtrans10.dStopTime + 0.104, Pwrtrans10.dStopTime + 0.104);
                    ModuleHelper.Map_TestResult_Index_Timing(Test10, Pwrtrans10.GlobalPktIndex, dMinTime, dMinTime);
                    ModuleHelper.Map_TestResult_Index_Timing(Test11, Pwrtrans10.GlobalPktIndex,dMaxVolTime, dMaxVolTime );
                    testobj.AddTest(Test7);
                    testobj.AddTest(Test8);
                    testobj.AddTest(Test9);
                    testobj.AddTest(Test10);
                    testobj.AddTest(Test11);



                }
                else
                {
                    // Reached when no -60 in the phase met the neighbour and extra-ping
                    // conditions, so Test7 through Test11 are never added.
                    Test12.UpdateTestResult(TestResult.NOT_EXECUTED);
                    Test12.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value -60.");
                    testobj.AddTest(Test12);
                }
            }
            else
            {
                Test1.UpdateTestResult(TestResult.NOT_EXECUTED);
                Test1.UpdateTestDesc("Power Transmitter not entered into power transfer phase with Control Error value -60.");
                testobj.AddTest(Test1);
            }

            return retValue;
        }
        /// <summary>
        /// Builds the single-entry status criteria that ExecuteTestcase passes to waitforvalidMsgs:
        /// a ControlError entry with QI_PING, plus the texts shown when it has or has not been
        /// received. A new object is created on each call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lststatusmsgs = new List<StatusMessageElement>();
            StatusMessageElement statusmsge = new StatusMessageElement(MsgType.ControlError, false, 3, MsgDecodedEnum.QI_PING);
            statusmsge.strReceivedExpData = "Tester entered Power Transfer Phase";
            statusmsge.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            lststatusmsgs.Add(statusmsge);
            StatusMessage statusmsg = new StatusMessage(lststatusmsgs, 4);
            return statusmsg;
        }
    }
}
