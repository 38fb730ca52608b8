/*
 * Runs one power-transfer compliance check for EPP devices in two stages. ExecuteTestcase drives
 * the tester through a single subtest and stores the captured message set in qIvalidationhelpers.
 * ValidateTest then passes the first stored set to ValidateSubtestEPP1. That method checks the
 * ping, identification and configuration packets, finds a Control Error +60 packet with
 * zero-valued Control Error packets on both sides, and grades rectified voltage sampled at fixed
 * offsets after it. ExecuteTestcase must run before ValidateTest on the same instance. Every
 * public method returns false, and results are reported only through testCase.TestResultObject.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Runs one test case through the iTestCase contract, using the shared tester connection and
    /// the list of captured message sets.
    /// </summary>
    public class TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1 : iTestCase
    {
        #region iTestCase Members

        /// <summary>
        /// Tester communication object used by every call here. The constructor sets it, and it
        /// also collects the measurements recorded in ValidateSubtestEPP1.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets: ExecuteTestcase appends at most one, and ValidateTest reads only
        /// index 0, so an empty list means nothing was captured.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        /// <summary>
        /// Replacing the list with null makes the Count check in ValidateTest throw; that exception
        /// is caught and logged, and the result is left unchanged.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation;
            set {
                _qivalidation = value; } }


        public TD_5_3_5_4_Test_MP_TX_SYSCTRL_POWXFER_LDSTP_TC1()
        {

            // The communication object comes from the tester's shared accessor, and the list
            // starts empty so ValidateTest can tell that nothing was captured.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Runs the capture stage. For EPP devices it starts the service, runs the selected subtest
        /// and always stops the service; any other profile passes at once.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // Only the EPP profile is exercised; every other profile takes the informational PASS
            // branch below.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // Opens the tester service for this test id; the matching Stop_Service call comes
                // after the subtest, whether or not the subtest ran.
                m_ObjComm.Start_Service(testObj.TestId, null, false, 95);
                CoilType _coilnumber = CoilType.TestCoil;
                #region SUBTEST-1
                _coilnumber = CoilType.TestCoil;
                // If the subtest is not selected, nothing is added to qIvalidationhelpers, so
                // ValidateTest takes its BLOCKED branch.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    m_ObjComm.StartTestCase(24, 4, _coilnumber, true, true, true);
                    // The operator is asked to place the base coil, then to continue with the test
                    // coil, before any messages are awaited.
                    m_ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.Base_Coil, true, true);
                    m_ObjComm.Pol_UserInteractions(TestAction.Continue, _coilnumber, true, true);
                    // Blocks until the status condition built by AddStatusMsgsTC1a is seen or the
                    // tester's three-minute delay runs out.
                    m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._3_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgsTC1a());
                    // A skipped test is still recorded at the next step, so ValidateTest sees a
                    // non-empty list and changes SKIPPED to INCONCLUSIVE.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", TestCaseHelper.TestStepType.CheckPoint);
                    }
                    // Takes a snapshot of the tester's updated messages for later validation; no
                    // compliance subtest tag is attached.
                    qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, _coilnumber));

                }
                #endregion
                #region Stop Service
                m_ObjComm.Stop_Service(testObj.TestId, null);
                #endregion Stop Service
            }
            else
            {
                // This PASS also keeps ValidateTest from marking the result BLOCKED when the list
                // is empty.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("This test case is applicable only to EPP's.", TestCaseHelper.TestStepType.Information);

            }

            return bResult;
        }

        /// <summary>
        /// Runs the grading stage over the first captured set. Any exception is written to the
        /// debug log and does not change the result.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            try
            {
                // Only the first entry is ever validated; more than one entry would not change the
                // outcome.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult _testResult = testCase.TestResultObject;
                    if (_testResult.TestResult == TestResult.SKIPPED)
                    {
                        //TestCase Is Skipped!
                        _testResult.TestResult = TestResult.INCONCLUSIVE;
                    }
                    else
                    {
                        // Adds the sub-results to the shared test result; the returned value is
                        // ignored.
                        ValidateSubtestEPP1(_testResult, qIvalidationhelpers[0]);
                    }
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    // Reached when nothing was captured and the result is not already PASS, for
                    // example when the subtest was deselected on an EPP device.
                    testCase.TestResultObject.UpdateTestResult(TestResult.BLOCKED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", TestCaseHelper.TestStepType.Information);

                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " -> ValidateTest()" + ex.ToString());
            }
            return bResult;
        }


        /// <summary>
        /// Builds up to twelve numbered sub-results and adds them to testobj. Which ones appear
        /// depends on the path taken: a missing +60 phase adds only step 1, and a missing +60
        /// packet sequence leaves out the five voltage steps.
        /// </summary>
        public bool ValidateSubtestEPP1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool bResult = false;
            // Numbers 1 to 12 give each step's position in the report. The order of the AddTest
            // calls below follows them except for step 6, which is added after steps 3 to 5.
            QITestResult _testResulta = new QITestResult("TD 5_3_5_4 : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult _testResultb = new QITestResult("TD 5_3_5_4 : Verify Signal strength packet", 2);
            QITestResult _testResultb2 = new QITestResult("TD 5_3_5_4 : Verify Identification packet", 3);
            QITestResult _testResultf = new QITestResult("TD 5_3_5_4 : Verify Power control hold off Packet", 4);
            QITestResult _testResultc = new QITestResult("TD 5_3_5_4 : Verify Configuration Packet", 5);
            QITestResult _testResultd = new QITestResult("TD 5_3_5_4 : Verify Tstart = 15ms", 6);
            QITestResult _testResulte = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V1", 7);
            QITestResult _testResulte2 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V2", 8);
            QITestResult _testResulte3 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage V3", 9);
            QITestResult _testResulte4 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmin", 10);
            QITestResult _testResulte5 = new QITestResult("TD 5_3_5_4 : Measure rectified voltage Vmax", 11);
            QITestResult _testResultg = new QITestResult("TD 5_3_5_4 : Verify CE +60 packet", 12);

            QIMsg _SSMsg = null;
            QIMsg _IDMsg = null;
            QIMsg _CFGMsg = null;
            QIMsg _PCHOMsg = null;

            // Looks for the Power Transfer phase containing a Control Error message whose decoded
            // value is 60; everything else is anchored to this phase.
            QIPhaseControl _phase = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, 60, MsgDecodedEnum.RX_CONTROL_ERROR_VALUE);

            if (_phase != null)
            {

                // Signal strength comes from the Ping phase before the +60 phase, taking the first
                // SignalStrength packet found there.
                QIPhaseControl _PhasePrev = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, _phase.index);
                _SSMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_PhasePrev, MsgType.SignalStrength, 1);
                // Checks that communication was set up at the 7.0 V rectified target named in step
                // 1. A failure is reported as BLOCKED rather than FAIL.
                if (m_ObjComm.objhelper.ValidateBSUT_PTC(_testResulta, QipktData.QIPhaseControl, 7.0, 0, true))
                    _testResulta.UpdateTestResult(TestResult.PASS);
                else
                    _testResulta.UpdateTestResult(TestResult.BLOCKED);

                testobj.AddTest(_testResulta);
                //Signal strength packet
                if (_SSMsg != null)
                {
                    _testResultb.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    _testResultb.UpdateTestResult(TestResult.BLOCKED);
                    _testResultb.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.", TestCaseHelper.TestStepType.Information);
                }
                testobj.AddTest(_testResultb);

                // Finds the Identification phase that follows the ping phase selected above.
                QIPhaseControl _phaseId = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification, _PhasePrev.index, 0, (MsgType)65331);

                List<MsgType> _listofmsgtosearch = new List<MsgType> { MsgType.Identification, MsgType.PowerControlHoldOff, MsgType.Configuration };
                // When this phase check fails, the identification, hold-off and configuration
                // results are never added, and only step 6 appears. The 15 matches the Tstart
                // value named in step 6.
                if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(_testResultd, _phaseId, _listofmsgtosearch, 15))
                {
                    _IDMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_phaseId, MsgType.Identification, 1);
                    _CFGMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_phaseId, MsgType.Configuration, 1);
                    _PCHOMsg = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_phaseId, MsgType.PowerControlHoldOff, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(_testResultb2, _IDMsg, 0, -1, -1, 0);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(_testResultc, _CFGMsg, 1, -1, -1, -1, -1, -1, -1, -1);
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(_testResultf, _PCHOMsg, 50);
                    testobj.AddTest(_testResultb2);
                    testobj.AddTest(_testResultf);
                    testobj.AddTest(_testResultc);
                }
                testobj.AddTest(_testResultd);
                

                QIMsg _nextcontrolmsg = null;
                QIMsg _controlmsg = null;


                // Scans for the first Control Error +60 packet whose previous and next Control
                // Error packets both carry value 0; only that packet's timing is used.
                for (int i = 0; i < _phase.qIMsgs.Count; i++)
                {
                    if (_phase.qIMsgs[i].msgType == MsgType.ControlError)
                    {
                        QIMsgElement CEErrValueElement = m_ObjComm.objhelper.GetQIdecodedElement(_phase.qIMsgs[i].iMsgElements, MsgDecodedEnum.RX_CONTROL_ERROR_VALUE);
                        if (CEErrValueElement != null && CEErrValueElement.ParamValue == 60)
                        {
                            // Searches backward from the candidate's message index for the
                            // previous Control Error packet.
                            QIMsg _checkPrev = m_ObjComm.objhelper.GetPrevQImessage(_phase.qIMsgs, false, MsgType.ControlError, MsgCategory.RX_CONTROL_ERROR_PACKET, 0, _phase.qIMsgs[i].iMsgInd);
                            // The candidate is skipped if the message right after it is one of the
                            // extended power packet types listed in the next condition.
                            QIMsg _checkNextexc = m_ObjComm.objhelper.GetImmediateQImsg(_phase.qIMsgs, _phase.qIMsgs[i], false, MsgDecodedEnum.PHASE_TYPE);
                            if ((_checkNextexc?.msgType == MsgType.ExtendedPowerControl) || (_checkNextexc?.msgType == MsgType.ExtendedPowerControlMax)
                                || (_checkNextexc?.msgType == MsgType.ExtendedPowerDemand) || (_checkNextexc?.msgType == (MsgType)64561))
                                continue;
                            //Rountine to fetch next CEP packet from the start packet
                            if (i + 1 < _phase.qIMsgs.Count)
                            {

                                // The search starts at the message after the candidate; the guard
                                // above keeps this from indexing past the end when the candidate
                                // is the last message.
                                QIMsg _checkNext = m_ObjComm.objhelper.GetNextQImessage(_phase.qIMsgs, false, MsgType.ControlError, MsgCategory.RX_CONTROL_ERROR_PACKET, 0, _phase.qIMsgs[(i + 1)].iMsgInd);
                                if (_checkPrev != null && _checkNext != null)
                                {
                                    // Both neighbours must be exactly 0, and the break keeps the
                                    // earliest packet that qualifies.
                                    if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(_checkPrev, 0))

                                        if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(_checkNext, 0))
                                        {
                                            _nextcontrolmsg = _checkNext;
                                            _controlmsg = _phase.qIMsgs[i];
                                            break;
                                        }
                                }
                            }
                        }
                    }
                }

                // A match supplies the reference time for all voltage samples: the stop time of
                // the +60 packet, in seconds.
                if (_controlmsg != null)
                {
                    _testResultg.UpdateTestResult(TestResult.PASS);
                    _testResultg.UpdateTestDesc("Control error packet with value +60 is measured at : " + ModuleHelper.FormatTime(_controlmsg.dStartTime, TestCaseHelper.Timeunits.seconds), TestCaseHelper.TestStepType.Information);
                    _testResultg.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(_nextcontrolmsg.dStartTime, TestCaseHelper.Timeunits.seconds), TestCaseHelper.TestStepType.Information);
                    testobj.AddTest(_testResultg);
                    double _min = 0;
                    double _max = 0;
                    // These starting values are replaced by the out parameters of the min/max call
                    // below.
                    double _minT = _controlmsg.dStopTime;
                    double _maxT = _controlmsg.dStopTime;
                    // Each sample is an average over a 2 ms window at a fixed delay after the +60
                    // packet: 25 ms for V1, 73 ms for V2 and 173 ms for V3. A stop time of 12.000
                    // s gives samples at 12.025, 12.073 and 12.173 s.
                    double value2ms = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AcquisitionDataType.Vrect, _controlmsg.dStopTime + 0.0250, 2 * 0.001);
                    double value7_3ms = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AcquisitionDataType.Vrect, _controlmsg.dStopTime + 0.0730, 2 * 0.001);
                    double value17_3ms = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AcquisitionDataType.Vrect, _controlmsg.dStopTime + 0.1730, 2 * 0.001);
                    // Gets the extremes over a 48 ms window starting 25 ms after the packet, so
                    // the search runs from about the V1 point to the V2 point.
                    FWAppObj.FWHost.RTDataManager.GetAverageValue((int)AcquisitionDataType.Vrect, _controlmsg.dStopTime + 0.0250, 48 * 0.001, out _min, out _max, out _minT, out _maxT,10);

                    //Vr=7.0V (tolerance 100mV).
                    if (value2ms < 6.9 || value2ms > 7.1)
                        _testResulte.UpdateTestResult(TestResult.FAIL);
                    else
                        _testResulte.UpdateTestResult(TestResult.PASS);
                    //7.2-9.0
                    if (value7_3ms < (7.2) || value7_3ms > (9))
                        _testResulte2.UpdateTestResult(TestResult.FAIL);
                    else
                        _testResulte2.UpdateTestResult(TestResult.PASS);
                    //V=+/-2% of the value recorded in Step 13.
                    if (value17_3ms < (value7_3ms - value7_3ms * .02) || value17_3ms > (value7_3ms + value7_3ms * .02))
                        _testResulte3.UpdateTestResult(TestResult.FAIL);
                    else
                        _testResulte3.UpdateTestResult(TestResult.PASS);
                    //Vmin  >= Record in step 13
                    if (_min < value2ms)
                        _testResulte4.UpdateTestResult(TestResult.FAIL);
                    else
                        _testResulte4.UpdateTestResult(TestResult.PASS);
                    //Vmax <= Value recorded in Step 16 + 0.25*(Value recorded in step 13 - Value recorded in step 16
                    if (_max < value7_3ms || _max > (value7_3ms) + ((value7_3ms - value2ms) / 4))
                        _testResulte5.UpdateTestResult(TestResult.FAIL);
                    else
                        _testResulte5.UpdateTestResult(TestResult.PASS);

                    // V1 passes when it lies in 6.9 to 7.1 V inclusive, so 7.05 V passes and 7.12
                    // V fails. Times are printed with the "##.####" format.
                    _testResulte.UpdateTestDesc("Measured Rectified Voltage V1 is " + ModuleHelper.FormatVolt(value2ms, TestCaseHelper.Voltageunits.volts) + " at " + (_controlmsg.dStopTime + 0.025).ToString("##.####") + "S , Limits:[6.9V ~7.1V]", TestCaseHelper.TestStepType.Information);
                    // V2 passes when it lies in 7.2 to 9.0 V inclusive.
                    _testResulte2.UpdateTestDesc("Measured Rectified Voltage V2 is " + ModuleHelper.FormatVolt(value7_3ms, TestCaseHelper.Voltageunits.volts) + " at " + (_controlmsg.dStopTime + 0.073).ToString("##.####") + "S , Limits: [7.2V ~ 9.0V]", TestCaseHelper.TestStepType.Information);
                    // V3 must be within 2% of V2 either way; with V2 = 8.0 V the limits are 7.84
                    // to 8.16 V.
                    _testResulte3.UpdateTestDesc("Measured Rectified Voltage V3 is " + ModuleHelper.FormatVolt(value17_3ms, TestCaseHelper.Voltageunits.volts) + " at " + (_controlmsg.dStopTime + 0.173).ToString("##.####") + "S , Limits: [" + (value7_3ms - value7_3ms * .02).ToString("##.####") + "V ~ " + (value7_3ms + value7_3ms * .02).ToString("##.####") + "V]", TestCaseHelper.TestStepType.Information);
                    // Vmin must be no lower than V1; with V1 = 7.0 V, a dip to 6.95 V inside the
                    // min/max window fails.
                    _testResulte4.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(_min, TestCaseHelper.Voltageunits.volts) + " at " + _minT.ToString("##.####") + "S , Limits: [>=" + (value2ms).ToString("##.####") + "V]", TestCaseHelper.TestStepType.Information);
                    // Vmax must lie between V2 and V2 + (V2 − V1)/4. With V1 = 7.0 V and V2 = 8.0
                    // V the range is 8.0 to 8.25 V. If V2 is below V1, the upper bound falls below
                    // V2 and this step fails.
                    _testResulte5.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(_max, TestCaseHelper.Voltageunits.volts) + " at " + _maxT.ToString("##.####") + "S , Limits: [" + (value7_3ms).ToString("##.####") + "V ~ " + (value7_3ms + ((value7_3ms - value2ms) / 4)).ToString("##.####") + "V]", TestCaseHelper.TestStepType.Information);
                    // Raw values are appended to the tester's shared measurement list, with times
                    // written by default double formatting instead of the four-decimal report
                    // format.
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V1", ((_controlmsg.dStopTime + 0.0250).ToString()), value2ms.ToString(), Measurement_Unit.Volts));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V2", ((_controlmsg.dStopTime + 0.0730).ToString()), value7_3ms.ToString(), Measurement_Unit.Volts));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage V3", ((_controlmsg.dStopTime + 0.1730).ToString()), value17_3ms.ToString(), Measurement_Unit.Volts));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmin", (_minT.ToString()), _min.ToString(), Measurement_Unit.Volts));
                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage Vmax", (_maxT.ToString()), _max.ToString(), Measurement_Unit.Volts));
                    // Each voltage step is linked to the +60 packet's global index and to the time
                    // at which its value was taken.
                    ModuleHelper.Map_TestResult_Index_Timing(_testResulte, _controlmsg.GlobalPktIndex, (_controlmsg.dStopTime + 0.0250), (_controlmsg.dStopTime + 0.0250));
                    ModuleHelper.Map_TestResult_Index_Timing(_testResulte2, _controlmsg.GlobalPktIndex, (_controlmsg.dStopTime + 0.0730), (_controlmsg.dStopTime + 0.0730));
                    ModuleHelper.Map_TestResult_Index_Timing(_testResulte3, _controlmsg.GlobalPktIndex, (_controlmsg.dStopTime + 0.1730), (_controlmsg.dStopTime + 0.1730));
                    ModuleHelper.Map_TestResult_Index_Timing(_testResulte4, _controlmsg.GlobalPktIndex, (_minT), (_minT));
                    ModuleHelper.Map_TestResult_Index_Timing(_testResulte5, _controlmsg.GlobalPktIndex, (_maxT), (_maxT));
                    // The voltage steps are added only in this branch, after the +60 result.
                    testobj.AddTest(_testResulte);
                    testobj.AddTest(_testResulte2);
                    testobj.AddTest(_testResulte3);
                    testobj.AddTest(_testResulte4);
                    testobj.AddTest(_testResulte5);
                }
                else
                {
                    // No +60 packet had zero-valued Control Error packets on both sides, so the
                    // voltage steps are left out entirely.
                    _testResultg.UpdateTestResult(TestResult.BLOCKED);
                    _testResultg.UpdateTestDesc("Tester unable to send Control Error Message with Control Error value 60.", TestCaseHelper.TestStepType.Information);
                    testobj.AddTest(_testResultg);
                }
            }
            else
            {
                // Without the +60 phase, no other step is attempted and only step 1 is reported,
                // as BLOCKED.
                _testResulta.UpdateTestResult(TestResult.BLOCKED);
                _testResulta.UpdateTestDesc("Tester unable to send Control Error +60 packet,Verify setup and re-run again.", TestCaseHelper.TestStepType.Information);
                testobj.AddTest(_testResulta);

            }
            return bResult;
        }


        #endregion
        /// <summary>
        /// Builds the condition that ExecuteTestcase waits on: a single element that watches the
        /// phase type of Control Error messages. Each text is shown to the operator depending on
        /// whether that condition has been received.
        /// </summary>
        public StatusMessage AddStatusMsgsTC1a()
        {
            List<StatusMessageElement> _statusmessagelist = new List<StatusMessageElement>();
            StatusMessageElement _rtcphasedemand = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.PHASE_TYPE);
            _rtcphasedemand.strReceivedExpData = "Tester entered Power Transfer Phase";
            _rtcphasedemand.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            _statusmessagelist.Add(_rtcphasedemand);
            return new StatusMessage(_statusmessagelist, 4);
        }
    }
}
