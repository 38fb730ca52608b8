/*
 * Runs a wireless-power test case for the EPP class 3 profile and judges the captured packets and
 * voltages. ExecuteTestcase makes the tester disconnect and reconnect the receiver, waits for
 * status messages, and stores the captured message phases in the validation list. ValidateTest
 * then reads the first stored entry and, unless the run was skipped, passes it to
 * ValidateSubtestEPP3. That method finds a control error packet of -60 in the power transfer
 * phase, checks the packets before it, and samples rectified voltage at fixed offsets after it,
 * adding each check to the test case's result object as a numbered child result. ExecuteTestcase
 * must run before ValidateTest, because validation reads only the list that ExecuteTestcase fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case exposed through iTestCase; the test details and tester communication object can be
    /// replaced through their properties after construction.
    /// </summary>
    public class TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2: iTestCase
    {
        /// <summary>
        /// Tester communication object; every tester action, packet lookup and measurement record
        /// in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }

        }
        /// <summary>
        /// Holds the captured runs; ValidateTest reads only index 0, so at most one entry is used.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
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
        public TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC2()
        {
            // Fetches the tester communication object and starts with an empty validation list, so
            // Count is 0 until ExecuteTestcase adds a capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }

        /// <summary>
        /// For any profile other than EPP class 3, no tester step runs and the result is set to
        /// PASS with a note, which ValidateTest later leaves untouched.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            if (QIHelper._dutProfile == DutProfile.EPPClass3)
            {
                // The service is started before the selection check and stopped afterwards, so it
                // is also opened and closed when the case is not selected.
                m_ObjComm.Start_Service(testObj.TestId,null,false, 95);
                CoilType rxType = CoilType.Capability_4;
                // When the case is not selected, nothing is captured and the list stays empty, so
                // ValidateTest reports NoPktFoundforValidation unless the result is already PASS.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    m_ObjComm.StartTestCase(24, 6, rxType, true, true, true);

                    // The receiver is removed first and then placed back with the Capability_4
                    // coil, so that the capture starts from a fresh power-up.
                    m_ObjComm.Pol_UserInteractions(TestAction.DisconnectRx, CoilType.Primary_2, true, true);
                    m_ObjComm.Pol_UserInteractions(TestAction.ConnectRx, rxType, true, true);

                    // Blocks until the status messages from AddStatusMsgsTC2 are seen or the
                    // three-minute delay runs out.
                    m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount,AddStatusMsgsTC2());

                    // A skipped run is still added to the list below, so ValidateTest sees Count
                    // above 0 and turns SKIPPED into INCOMPLETE instead of running the checks.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                    }
                    qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE,rxType));

                }
               
                
                m_ObjComm.Stop_Service(testObj.TestId,null,false);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("This test case is applicable only to EPP's.", -1);
            }

            return bResult;
        }

        /// <summary>
        /// Any exception from the checks is written to the debug log file and not rethrown, so
        /// child results added before the exception remain on the test object.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            try
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult _testObj = testCase.TestResultObject;

                    // The property is assigned directly here, without calling UpdateTestResult, so
                    // no description is added.
                    if (_testObj.TestResult == TestResult.SKIPPED)
                    {
                        _testObj.TestResult = TestResult.INCOMPLETE;
                    }
                    else
                    {
                        ValidateSubtestEPP3(_testObj, qIvalidationhelpers[0]);
                       
                    }
                }
                else if ((testCase.TestResultObject.TestResult !=TestResult.PASS))
                {

                    // An empty list with a PASS result is left unchanged, because that is the
                    // outcome already set for profiles the case does not apply to.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NoPktFoundforValidation);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);

                }
            }
            catch (Exception exp)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogFile, testCase.TestId + " -> ValidateTest()" + exp);
            }

            return bStatus;
        }

        /// <summary>
        /// Builds twelve numbered child results, but each one is added to testobj only on the
        /// branch that evaluates it, so the number reported varies with the captured data.
        /// </summary>
        public bool ValidateSubtestEPP3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bresult = false;
            QITestResult testresultobj = new QITestResult("TD 5_3_5_4 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult testresultobj1 = new QITestResult("TD 5_3_5_4 : Verify Signal strength packet", 2);
            QITestResult testresultobj2 = new QITestResult("TD 5_3_5_4 : Verify Identification packet", 3);
            QITestResult testresultobj3 = new QITestResult("TD 5_3_5_4 : Verify Power control hold off Packet", 4);
            QITestResult testresultobj4 = new QITestResult("TD 5_3_5_4 : Verify Configuration Packet", 5);
            QITestResult testresultobj5 = new QITestResult("TD 5_3_5_4 : Verify Tstart = 15ms", 6);
            QITestResult testresultobj6 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V1", 7);
            QITestResult testresultobj7 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V2", 8);
            QITestResult testresultobj8 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V3", 9);
            QITestResult testresultobj9 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmin", 10);
            QITestResult testresultobj10 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmax", 11);
            QITestResult testresultobj11 = new QITestResult("TD 5_3_5_4 : Verify CE -60 packet", 12);

            QIMsg SignalstrengthMsg = null;
            QIMsg IdentificationMsg = null;
            QIMsg ConfgMsg = null;
            // Everything below is keyed to the power transfer phase holding a control error packet
            // with value -60; if no such phase exists, only result 1 is reported, carrying the
            // missing-packet text.
            QIPhaseControl PtPhase = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.PowerTransmit, MsgType.ControlError, (int)-60, MsgDecodedEnum.CE, false);
            if (PtPhase != null)
            {
                // The Power phase before the -60 phase is where the signal strength packet is
                // expected.
                QIPhaseControl po = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Power, PtPhase.index);
                SignalstrengthMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(po, MsgType.SignalStrength, 1);
                // The value 7 matches the 7 V rectified voltage named in result 1; when the check
                // fails, the result is NoPktFoundforValidation rather than FAIL.
                if (m_ObjComm.objhelper.ValidateBSUT_PTC(testresultobj, QipktData.QIPhaseControl, 7, 0, true))
                    testresultobj.UpdateTestResult(TestResult.PASS);
                else
                    testresultobj.UpdateTestResult(TestResult.NoPktFoundforValidation);

                testobj.AddTest(testresultobj);

                if (SignalstrengthMsg != null)
                    testresultobj1.UpdateTestResult(TestResult.PASS);
                else
                {
                    testresultobj1.UpdateTestResult(TestResult.NoPktFoundforValidation);
                    testresultobj1.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", -1);
                }
                testobj.AddTest(testresultobj1);



                // The identification phase is searched from the index of the Power phase found
                // above.
                QIPhaseControl ItPhase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification, po.index, 0, MsgType.DID_ExtdID);
                List<MsgType> lstMsg = new List<MsgType>() { MsgType.Identification, MsgType.PowerControlHoldOff, MsgType.Configuration };

                // Checks the identification, hold-off and configuration sequence with the 15 and
                // 0.25 arguments and records the outcome in result 6, which is always added;
                // results 3 to 5 are evaluated and added only when this call returns true.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(testresultobj5, ItPhase, lstMsg, 15, false, 0.25))
                {
                    IdentificationMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(ItPhase, MsgType.Identification, 1);
                    ConfgMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(ItPhase, MsgType.Configuration, 1);
                    QIMsg HoldoverMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(ItPhase, MsgType.PowerControlHoldOff, 1);

                    m_ObjComm.objhelper.VerifyIdentificationPacket(testresultobj2, IdentificationMsg, 0);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(testresultobj4, ConfgMsg, 1);
                    // The hold-off packet is checked against 50.
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(testresultobj3, HoldoverMsg, 50);


                    testobj.AddTest(testresultobj2);
                    testobj.AddTest(testresultobj3);
                    testobj.AddTest(testresultobj4);

                }
                testobj.AddTest(testresultobj5);

                QIMsg mt37Msg = null;
                QIMsg mt41Msg = null;
                // Picks the first -60 control error packet that is followed by another control
                // error packet and has control errors of value 0 both before and after it; the
                // later packet becomes mt37Msg and the -60 packet becomes mt41Msg.
                for (int j = 0; j < PtPhase.qIMsgs.Count; j++)
                {
                    if (PtPhase.qIMsgs[j].msgType == MsgType.ControlError)
                    {
                        QIMsgElement element1 = m_ObjComm.objhelper.GetQIdecodedElement(PtPhase.qIMsgs[j].iMsgElements, MsgDecodedEnum.CE);
                        if (element1 != null && element1.ParamValue == -60)
                        {
                            QIMsg PreMsg = m_ObjComm.objhelper.GetPrevQImessage(PtPhase.qIMsgs, false, MsgType.ControlError, MsgCategory.Phases, 0, PtPhase.qIMsgs[j].iMsgInd);
                            QIMsg Immediatemsg = m_ObjComm.objhelper.GetImmediateQImsg(PtPhase.qIMsgs, PtPhase.qIMsgs[j], false, MsgDecodedEnum.USED0);

                            // A -60 packet directly followed by USED0, ReceivedPower or either
                            // LongAlert type is passed over, and the search moves on to the next
                            // candidate.
                            if (Immediatemsg != null && (Immediatemsg.msgType == MsgType.USED0 || Immediatemsg.msgType == MsgType.ReceivedPower || Immediatemsg.msgType == MsgType.LongAlert
                                || Immediatemsg.msgType == MsgType.LongAlert_Fej ))
                                continue;
                            // Keeps j + 1 within range, so a -60 packet that is the last message
                            // in the phase is never chosen.
                            if (j + 1 < PtPhase.qIMsgs.Count)
                            {
                                QIMsg Nextmsg = m_ObjComm.objhelper.GetNextQImessage(PtPhase.qIMsgs, false, MsgType.ControlError, MsgCategory.Phases, 0, PtPhase.qIMsgs[j + 1].iMsgInd);
                                if (PreMsg != null && Nextmsg != null)
                                {
                                    if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(PreMsg, 0) && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(Nextmsg, 0))
                                    {
                                        mt37Msg = Nextmsg;
                                        mt41Msg = PtPhase.qIMsgs[j];
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
                // Both voltage checks and the control error report depend on this match; without
                // one, only result 12 is added, carrying the failure text.
                if (mt41Msg != null)
                {
                    testresultobj11.UpdateTestResult(TestResult.PASS);
                    testresultobj11.UpdateTestDesc("Control error packet with value -60 is measured at : " + ModuleHelper.FormatTime(mt41Msg.dStartTime, Units.Base), -1);
                    testresultobj11.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(mt37Msg.dStartTime, Units.Base), -1);

                    double vmin = 0;
                    double vmax = 0;
                    double vminTime = mt41Msg.dStopTime;
                    double vmaxTime = mt41Msg.dStopTime;
                    // V1, V2 and V3 are readings from GetAverageValue on channel 2 at 25, 73 and
                    // 173 ms after the -60 packet ends; for a stop time of 1.200 s they are taken
                    // at 1.225, 1.273 and 1.373 s.
                    double V1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, mt41Msg.dStopTime + 0.025, 0.002);
                    double V2 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, mt41Msg.dStopTime + 0.073, 0.002);
                    double V3 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, mt41Msg.dStopTime + 0.173, 0.002);

                    // Called with a start of +0.025 and a span of 0.048, so the vmin and vmax
                    // search runs from the V1 point to the V2 point at +0.073; the time outputs
                    // overwrite the defaults set above.
                    FWAppObj.FWHost.RTDataManager.GetAverageValue(2, mt41Msg.dStopTime + 0.025, 0.048, out vmin, out vmax, out vminTime, out vmaxTime, 10);
                    // V1 must lie within 2 percent of 7 V, which gives the limits 6.86 V to 7.14
                    // V.
                    if (V1 < 6.86 || V1 > 7.14)
                        testresultobj6.UpdateTestResult(TestResult.FAIL);
                    else
                        testresultobj6.UpdateTestResult(TestResult.PASS);

                    if (V2 < 5 || V2 > 6.8)
                        testresultobj7.UpdateTestResult(TestResult.FAIL);
                    else
                        testresultobj7.UpdateTestResult(TestResult.PASS);
                    // V3 must stay within 2 percent of V2; for V2 = 6.0 V the limits are 5.88 V to
                    // 6.12 V.
                    if (V3 < (V2 - (V2 * 0.02)) || V3 > (V2 + (V2 * 0.02)))
                        testresultobj8.UpdateTestResult(TestResult.FAIL);
                    else
                        testresultobj8.UpdateTestResult(TestResult.PASS);
                    // vmin may fall below V2 by at most a quarter of the drop from V1; for V1 =
                    // 7.0 V and V2 = 6.0 V the limits are 5.75 V to 6.0 V.
                    if (vmin < (V2 - ((V1 - V2) / 4)) || vmin > V2)
                        testresultobj9.UpdateTestResult(TestResult.FAIL);
                    else
                        testresultobj9.UpdateTestResult(TestResult.PASS);
                    // vmax must lie between V2 and V1 plus 2 percent; for V1 = 7.0 V and V2 = 6.0
                    // V the limits are 6.0 V to 7.14 V.
                    if (vmax < V2 || vmax > V1 + (V1 * 2D / 100D))
                        testresultobj10.UpdateTestResult(TestResult.FAIL);
                    else
                        testresultobj10.UpdateTestResult(TestResult.PASS);

                    // The limits in these texts are computed again from the same formulas used in
                    // the checks above, so any change to a threshold has to be made in both
                    // places.
                    testresultobj6.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(V1, Units.Base) + " at " + (mt41Msg.dStopTime + 0.025).ToString("##.####") + "S , Limits: [6.86V ~ 7.14V]", -1);
                    testresultobj7.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(V2, Units.Base) + " at " + (mt41Msg.dStopTime + 0.073).ToString("##.####") + "S , Limits: [5.0V ~ 6.8V]", -1);
                    testresultobj8.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(V3, Units.Base) + " at " + (mt41Msg.dStopTime + 0.173).ToString("##.####") + "S , Limits: [" + (V2 - V2 * 0.02).ToString("##.####") + "V ~ " + (V2 + V2 * 0.02).ToString("##.####") + "V]", -1);
                    testresultobj9.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(vmin, Units.Base) + " at " + vminTime.ToString("##.####") + "S , Limits: [" + (V2 - (V1 - V2) / 4).ToString("##.####") + "V ~ " + V2.ToString("##.####") + "V]", -1);
                    testresultobj10.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(vmax, Units.Base) + " at " + vmaxTime.ToString("##.####") + "S , Limits: [" + V2.ToString("##.####") + "V ~ " + (V1 + ((V1 * 2D) / 100D)).ToString("##.####") + "V]", -1);

                    // The same five values are also stored as measurement records, with their
                    // times as strings, in the tester object's measurement list.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1", (mt41Msg.dStopTime + 0.025).ToString(), V1.ToString(), Measurement_Unit.V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2", (mt41Msg.dStopTime + 0.073).ToString(), V2.ToString(), Measurement_Unit.V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3", (mt41Msg.dStopTime + 0.173).ToString(), V3.ToString(), Measurement_Unit.V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", vminTime.ToString(), vmin.ToString(), Measurement_Unit.V, "None"));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", vmaxTime.ToString(), vmax.ToString(), Measurement_Unit.V, "None"));

                    // Each voltage result is linked to the -60 packet's global index and to the
                    // time at which its value was taken.
                    ModuleHelper.Map_TestResult_Index_Timing(testresultobj6, mt41Msg.GlobalPktIndex, mt41Msg.dStopTime + 0.025, mt41Msg.dStopTime + 0.025);
                    ModuleHelper.Map_TestResult_Index_Timing(testresultobj7, mt41Msg.GlobalPktIndex, mt41Msg.dStopTime + 0.073, mt41Msg.dStopTime + 0.073);
                    ModuleHelper.Map_TestResult_Index_Timing(testresultobj8, mt41Msg.GlobalPktIndex, mt41Msg.dStopTime + 0.173, mt41Msg.dStopTime + 0.173);
                    ModuleHelper.Map_TestResult_Index_Timing(testresultobj9, mt41Msg.GlobalPktIndex, vminTime, vminTime);
                    ModuleHelper.Map_TestResult_Index_Timing(testresultobj10, mt41Msg.GlobalPktIndex, vmaxTime, vmaxTime);

                    testobj.AddTest(testresultobj6);
                    testobj.AddTest(testresultobj7);
                    testobj.AddTest(testresultobj8);
                    testobj.AddTest(testresultobj9);
                    testobj.AddTest(testresultobj10);

                }
                else
                {
                    testresultobj11.UpdateTestResult(TestResult.NoPktFoundforValidation);
                    testresultobj11.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value -60.", -1);
                    testobj.AddTest(testresultobj11);
                }
            }
            else
            {
                // Result 1 is used again here to report the missing -60 packet, since none of the
                // later checks can run.
                testresultobj.UpdateTestResult(TestResult.NoPktFoundforValidation);
                testresultobj.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value -60.", -1);
                testobj.AddTest(testresultobj);
            }

            return bresult;
        }


        /// <summary>
        /// Builds the status message that the wait in ExecuteTestcase uses, with a single control
        /// error element and the texts shown while waiting for the tester to enter power transfer.
        /// </summary>
        public StatusMessage AddStatusMsgsTC2()
        {
            List<StatusMessageElement> lststaus = new List<StatusMessageElement>();
            StatusMessageElement element3 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.USED0);
            element3.strReceivedExpData = "Tester entered Power Transfer Phase";
            element3.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            lststaus.Add(element3);
            return new StatusMessage(lststaus, 4);
        }
    }
}
