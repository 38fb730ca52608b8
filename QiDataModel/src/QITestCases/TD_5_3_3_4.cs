/*
 * Drives a tester through a transmit stop and restart, captures the packet exchange with the BSUT,
 * and grades it as eight subtests. The two classes are near-identical and differ mainly in the
 * sub-case number given to StartTestCase and in the Power Control Hold-off value they expect: 210
 * for test 13 and 0 for test 13a. ExecuteTestcase runs the sequence and stores the captured
 * messages as a QIvalidationhelper. In manual mode it grades them at once; otherwise ValidateTest
 * grades them afterwards. Grading finds a selection phase by CHARGE_STATUS, steps back to its ping
 * phase, moves forward to the selection phase that carries the identification packets, then to the
 * power transfer phase that holds ChargeComplete. testCase must be set before ExecuteTestcase, and
 * ExecuteTestcase must run before ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Variant 13 of the check: it starts sub-case 1 and expects a Power Control Hold-off value of
    /// 210.
    /// </summary>
    public class TD_5_3_3_4_Test_13 : iTestCase
    {
        /// <summary>
        /// Tester communication object; ObjComm and m_ObjComm refer to this same field and are used
        /// interchangeably below.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Test case record that supplies TestId, TestCaseEnum and the TestResultObject that all
        /// subtests attach to; it stays null until set through testCase.
        /// </summary>
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one added per selected ExecuteTestcase run; grading reads only
        /// element 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// Fetches the communication object from QI_TesterCommCfg and starts with an empty capture
        /// list, so ValidateTest sees Count 0 until ExecuteTestcase stores a capture.
        /// </summary>
        public TD_5_3_3_4_Test_13()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Runs the live sequence and returns false in every path; the outcome lives in
        /// TestResultObject instead. Stop_Service is reached whether or not the test was selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bReturn = false;
            // Dereferences testObj, so testCase has to be set beforehand or this throws
            // NullReferenceException.
            ObjComm.Start_Service(testObj.TestId);
            // When the test is not selected nothing is captured, which leaves the list empty, so a
            // later ValidateTest marks the result INCONCLUSIVE.
            if (testCase.TestResultObject.m_IsSelected)
            {
                string _Message = "Monitor Picoscope application and measure Toutofrange to 50% stable value of BSUT .," +
                    Environment.NewLine + "Update Measured values.";
                string txt1 = "Updated Measured Toutofrange Time";
                double Toutofrange = 0;
                // Starts test 13 sub-case 1 on the WPC coil; the 13a variant passes 2 here.
                ObjComm.StartTestCase(13, 1, CoilType.WPC_Coil);
                // Transmit is stopped and then restarted, with WaitFor(500) between the two calls,
                // so the messages captured afterwards begin from a new transmit cycle.
                ObjComm.Pol_UserInteractions(TestAction.StopTx, CoilType.WPC_Coil, true);
                ObjComm.WaitFor(500);
                // Only the StartTx result gates the operator prompt or the message wait below.
                bool _result = ObjComm.Pol_UserInteractions(TestAction.StartTx, CoilType.WPC_Coil, true);
                if (_result)
                {
                    // Manual mode shows the measurement prompt so the operator times the signal on
                    // the scope. Automatic mode waits for the status messages built by
                    // AddStatusMsgs13, passing 10, the three-minute delay and the update count.
                    if (ModuleHelper.IsManualMode)
                        FWAppObj.FWHost.ShowMessage(_Message, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    else ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs13());
                    // The skip flag is checked only after the prompt or wait returns; marking the
                    // result SKIPPED here makes ValidateTest bypass grading.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped");
                    }
                }
                // The capture is stored even when StartTx failed, so ValidateTest grades whatever
                // Getupdatedmsgs returned instead of reporting an empty list.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                // Manual runs are graded here with the local Toutofrange; ValidateTest does
                // nothing in manual mode, so this is the only grading path there.
                if (ModuleHelper.IsManualMode)
                {
                    QITestResult _test_Obj = testCase.TestResultObject;
                    ValidateSubtest1(_test_Obj, qIvalidationhelpers[0], Toutofrange);
                }
            }
            // Pairs with Start_Service at the top for the same TestId.
            ObjComm.Stop_Service(testObj.TestId);
            return bReturn;
        }

        /// <summary>
        /// Grades the stored capture after an automatic run and returns false in every path. In
        /// manual mode it does nothing, because ExecuteTestcase has already graded.
        /// </summary>
        public bool ValidateTest()
        {
            bool bReturn = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    var _result = testCase.TestResultObject;
                    // A skipped result is reset to NotDefined without grading, so no subtests are
                    // added for it. Otherwise -1 is passed as Toutofrange, a value that is read
                    // only in manual mode.
                    if (_result.TestResult == TestResult.SKIPPED) _result.TestResult = TestResult.NotDefined;
                    else ValidateSubtest1(_result, qIvalidationhelpers[0], -1);
                }
                else
                {
                    // Reached when ExecuteTestcase never stored a capture, for example when the
                    // test was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bReturn;

        }
        /// <summary>
        /// Builds eight subtests from the captured phases and adds them to testobj as each one is
        /// settled. It searches first for the selection phase with the argument 3 and falls back to
        /// 2 when that returns null; both branches then walk ping, selection and power transfer
        /// phases in turn. Toutofrange is read only in manual mode.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData, double Toutofrange = -1)
        {
            bool bReturn = false;
            // The numbers 1 to 8 give each subtest's order. The subtests are created fresh on
            // every call, so repeated grading adds a new set to testobj.
            QITestResult _subtest1 = new QITestResult("5.3.3.4_#13(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult _subtest2 = new QITestResult("5.3.3.4_#13(1.b) : 11 bit Preamble checking", 2);
            QITestResult _subtest3 = new QITestResult("5.3.3.4_#13(1.c) : Signal strength packet as first packet", 3);
            QITestResult _subtest4 = new QITestResult("5.3.3.4_#13(1.d) : Verifying Identification Packet", 4);
            QITestResult _subtest5 = new QITestResult("5.3.3.4_#13(1.e) : Verifying PowerControl Holdoff time Packet", 5);
            QITestResult _subtest6 = new QITestResult("5.3.3.4_#13(1.f) : Verifying Configuration Packet", 6);
            QITestResult _subtest7 = new QITestResult("5.3.3.4_#13(1.g) : Verify Time Tstart", 7);
            QITestResult _subtest8 = new QITestResult("5.3.3.4_#13(3) : Verify time T_Packettiming", 8);
            // Packets kept across steps: the SPEED_DETECTION packet opens the Toutofrange interval
            // and ChargeComplete closes it, while the signal strength and identification packets
            // feed the Tstart check.
            QIMsg _SigStrpkpt = null, _StartDigitalPingpkt = null, _ID_pkt = null, _stopTxpkt = null;
            // Searches from phase index 0 for a selection phase with CHARGE_STATUS and the
            // argument 3; a null result sends control to the fallback branch.
            var _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, 0, 3, MsgType.CHARGE_STATUS);
            if (_initial_qp != null)
            {
                // Steps back from that selection phase to the ping phase before it, where the
                // digital ping and signal strength packets are looked up.
                _initial_qp = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, _initial_qp.index);
                // Subtest 1 checks the ping phase with 40 and 0.250, in line with the 40 ms figure
                // in its title.
                m_ObjComm.objhelper.ValidatepingPhase(_subtest1, _initial_qp, 40, 0.250);
                testobj.AddTest(_subtest1);
                _StartDigitalPingpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SPEED_DETECTION, 1);
                _SigStrpkpt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SignalStrength, 1);
                // Subtest 3 passes on the mere presence of a signal strength packet in the ping
                // phase; when found, its index and time span are mapped onto the subtest.
                if (_SigStrpkpt != null)
                {
                    _subtest3.UpdateTestResult(TestResult.PASS);
                    ModuleHelper.Map_TestResult_Index_Timing(_subtest3, _SigStrpkpt.GlobalPktIndex, _SigStrpkpt.dStartTime, _SigStrpkpt.dStopTime);
                }
                else
                {
                    _subtest3.UpdateTestResult(TestResult.INCONCLUSIVE);
                    _subtest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                // Searches forward again from the ping phase index for the selection phase that
                // carries the identification, hold-off and configuration packets. _initial_qp is
                // reused, so the ping phase is no longer held after this line.
                _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                m_ObjComm.objhelper.ValidatePreamble(_subtest2, _initial_qp, 11);
                // Subtests are added in numeric order 1, 2, 3 even though subtest 3 was graded
                // first.
                testobj.AddTest(_subtest2);
                testobj.AddTest(_subtest3);
                _ID_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.Identification, 1);
                var _PCHoffpk = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.PowerControlHoldOff, 1);
                var _configpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.Configuration, 1);
                // Each packet check receives whatever the lookup returned. The expected values are
                // 0x00 for identification, 210 for hold-off, and 1 for configuration, with its
                // other three fields passed as -1.
                m_ObjComm.objhelper.VerifyIdentificationPacket(_subtest4, _ID_pkt, 0x00);
                m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(_subtest5, _PCHoffpk, 210);
                m_ObjComm.objhelper.VerifyConfigurationPacket(_subtest6, _configpkt, 1, -1, -1, -1);
                testobj.AddTest(_subtest4);
                testobj.AddTest(_subtest5);
                testobj.AddTest(_subtest6);
                // Subtest 7 checks Tstart from the signal strength packet to the identification
                // packet with 0.015.
                m_ObjComm.objhelper.validateTimingbetweenMsgs(_subtest7, _SigStrpkpt, _ID_pkt, 0.015);
                testobj.AddTest(_subtest7);
                // Looks for the power transfer phase after the selection phase; when none is
                // found, subtest 8 fails with the power termination message.
                _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                if (_initial_qp != null)
                {
                    double t50perstable = 0;
                    // The first ChargeComplete packet in power transfer closes the measured
                    // interval.
                    _stopTxpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.ChargeComplete, 1);
                    // Manual mode uses the operator-supplied Toutofrange. Automatic mode has the
                    // helper compute it from the two packets, and when either packet is missing
                    // t50perstable stays 0, so the check below fails.
                    if (ModuleHelper.IsManualMode)
                        t50perstable = Toutofrange;
                    else if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                        t50perstable = ObjComm.objhelper.Get50perStabletime(_StartDigitalPingpkt, _stopTxpkt);
                    // The limits are in seconds, with the lower bound inclusive and the upper
                    // bound exclusive: 0.149 passes, 0.200 passes, 0.239 fails, and the default 0
                    // fails.
                    if (t50perstable >= 0.149 && t50perstable < 0.239) _subtest8.UpdateTestResult(TestResult.PASS);
                    else _subtest8.UpdateTestResult(TestResult.FAIL);
                    // The description is set for both pass and fail; it shows the value formatted
                    // in ms followed by the limit text.
                    _subtest8.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(t50perstable, Units.MS) + "Limit [149ms ~ 239ms]");
                    // _StartDigitalPingpkt and _stopTxpkt are mapped only when both were found.
                    // If either packet is missing from its phase, the mapping is skipped and the
                    // result is still recorded.
                    if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                        ModuleHelper.Map_TestResult_Index_Timing(_subtest8, _StartDigitalPingpkt.GlobalPktIndex, _StartDigitalPingpkt.dStartTime, _stopTxpkt.dStopTime);
                    testobj.AddTest(_subtest8);
                }
                else
                {
                    // Subtest 8 is still added as FAIL, so it appears in the report even without a
                    // power transfer phase.
                    _subtest8.UpdateTestResult(TestResult.FAIL);
                    _subtest8.UpdateTestDesc("BSUT could not terminate power.");
                    testobj.AddTest(_subtest8);
                }
            }
            else
            {
                // Fallback search from index 0 with the argument 2 in place of 3; the steps below
                // follow the main branch's phase walk.
                _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, 0, 2, MsgType.CHARGE_STATUS);
                if (_initial_qp != null)
                {
                    _initial_qp = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, _initial_qp.index);
                    m_ObjComm.objhelper.ValidatepingPhase(_subtest1, _initial_qp, 40, 0.250);
                    testobj.AddTest(_subtest1);
                    _StartDigitalPingpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SPEED_DETECTION, 1);
                    _SigStrpkpt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SignalStrength, 1);
                    // In this branch a found signal strength packet sets PASS without mapping its
                    // timing.
                    if (_SigStrpkpt != null)
                        _subtest3.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        _subtest3.UpdateTestResult(TestResult.INCONCLUSIVE);
                        _subtest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                    }
                    _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                    m_ObjComm.objhelper.ValidatePreamble(_subtest2, _initial_qp, 11);
                    testobj.AddTest(_subtest2);
                    testobj.AddTest(_subtest3);
                    _ID_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.Identification, 1);
                    var _PCHoffpk = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.PowerControlHoldOff, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(_subtest4, _ID_pkt, 0x00);
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(_subtest5, _PCHoffpk, 210);
                    testobj.AddTest(_subtest4);
                    testobj.AddTest(_subtest5);
                    m_ObjComm.objhelper.validateTimingbetweenMsgs(_subtest7, _SigStrpkpt, _ID_pkt, 0.015);
                    testobj.AddTest(_subtest7);
                    // The same power transfer lookup as the main branch; null fails subtest 8.
                    _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                    if (_initial_qp != null)
                    {
                        double t50perstable = 0;
                        _stopTxpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.ChargeComplete, 1);
                        if (ModuleHelper.IsManualMode)
                            t50perstable = Toutofrange;
                        else if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                            t50perstable = ObjComm.objhelper.Get50perStabletime(_StartDigitalPingpkt, _stopTxpkt);
                        if (t50perstable >= 0.149 && t50perstable < 0.239) _subtest8.UpdateTestResult(TestResult.PASS);
                        else _subtest8.UpdateTestResult(TestResult.FAIL);
                        _subtest8.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(t50perstable, Units.MS) + "Limit [149ms ~ 239ms]");
                        if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                            ModuleHelper.Map_TestResult_Index_Timing(_subtest8, _StartDigitalPingpkt.GlobalPktIndex, _StartDigitalPingpkt.dStartTime, _stopTxpkt.dStopTime);
                        // The measurement is recorded only when the digital ping packet exists,
                        // using its start time and t50perstable, both converted with ToString.
                        if (_StartDigitalPingpkt != null)
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Toutofrange", _StartDigitalPingpkt.dStartTime.ToString(), t50perstable.ToString(), Measurement_Unit.ms));
                        testobj.AddTest(_subtest8);
                    }
                    else
                    {
                        _subtest8.UpdateTestResult(TestResult.FAIL);
                        _subtest8.UpdateTestDesc("BSUT could not terminate power.");
                        testobj.AddTest(_subtest8);
                    }
                }
                else
                {
                    // Neither search found a selection phase, so only subtest 1 is reported, as
                    // INCONCLUSIVE, and the method returns before the other seven are added.
                    _subtest1.UpdateTestResult(TestResult.INCONCLUSIVE);
                    _subtest1.UpdateTestDesc("BSUT could not enter into Identificaiton and Configuration Phase, verify setup and re-run");
                    testobj.AddTest(_subtest1);
                    return bReturn;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Builds the status list that waitforvalidMsgs watches in automatic mode: a single
        /// PowerControlHoldOff element with operator texts for the received and not-yet-received
        /// states.
        /// </summary>
        public StatusMessage AddStatusMsgs13()
        {
            List<StatusMessageElement> mssgs = new List<StatusMessageElement>();
            StatusMessageElement elemnt3 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1);
            // The 210 ms named here matches the value that VerifyPowerControlHoldOffPacket expects
            // in ValidateSubtest1.
            elemnt3.strReceivedExpData = "Tester sent Power_Control_Hold_off message with value 210ms.";
            elemnt3.strNotreceivedExpData = "Tester yet to send Power_Control_Hold_off message, please adjust the coil !";
            mssgs.Add(elemnt3);
            return new StatusMessage(mssgs);
        }
    }

    /// <summary>
    /// Variant 13a: the same sequence as test 13, but it starts sub-case 2, waits once more before
    /// starting, and expects a hold-off value of 0. Its main grading branch also runs timing checks
    /// between consecutive packets.
    /// </summary>
    public class TD_5_3_3_4_Test_13a : iTestCase
    {
        /// <summary>
        /// Same roles as in test 13: communication object, test case record, and a capture list
        /// read at index 0.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        /// <summary>
        /// An empty capture list makes ValidateTest report INCONCLUSIVE until a run stores one.
        /// </summary>
        public TD_5_3_3_4_Test_13a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Follows test 13's ExecuteTestcase, with an extra WaitFor(500) before StartTestCase and
        /// sub-case 2; it returns false in every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bReturn = false;
            ObjComm.Start_Service(testObj.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                string _Message = "Monitor Picoscope application and measure Toutofrange to 50% stable value of BSUT .," +
                    Environment.NewLine + "Update Measured values.";
                string txt1 = "Updated Measured Toutofrange Time";
                double Toutofrange = 0;
                ObjComm.WaitFor(500);
                // Sub-case 2 pairs with the 0 hold-off value that AddStatusMsgs13a announces and
                // ValidateSubtest2 expects.
                ObjComm.StartTestCase(13, 2, CoilType.WPC_Coil);
                ObjComm.Pol_UserInteractions(TestAction.StopTx, CoilType.WPC_Coil, true);
                ObjComm.WaitFor(500);
                bool _result = ObjComm.Pol_UserInteractions(TestAction.StartTx, CoilType.WPC_Coil, true);
                if (_result)
                {
                    // Automatic mode waits on AddStatusMsgs13a, whose single hold-off element
                    // names 0 ms.
                    if (ModuleHelper.IsManualMode)
                        FWAppObj.FWHost.ShowMessage(_Message, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    else ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs13a());
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped");
                    }
                }
                // Stored whatever the StartTx result was; grading reads index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
                if (ModuleHelper.IsManualMode)
                {
                    QITestResult _test_Obj = testCase.TestResultObject;
                    // The only grading path in manual mode, using the local Toutofrange.
                    ValidateSubtest2(_test_Obj, qIvalidationhelpers[0], Toutofrange);
                }
            }
            ObjComm.Stop_Service(testObj.TestId);
            return bReturn;
        }

        /// <summary>
        /// Same rules as test 13: it acts only in automatic mode, resets SKIPPED to NotDefined,
        /// reports INCONCLUSIVE for an empty list, and returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bReturn = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    var _result = testCase.TestResultObject;
                    if (_result.TestResult == TestResult.SKIPPED) _result.TestResult = TestResult.NotDefined;
                    else ValidateSubtest2(_result, qIvalidationhelpers[0], -1);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Uses the same phase walk and fallback as ValidateSubtest1, with hold-off expected as 0.
        /// In its main branch it also times the packets in the selection phase against 0.015.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData, double Toutofrange = -1)
        {
            bool bReturn = false;
            QITestResult _subtest1 = new QITestResult("5.3.3.4_#13(a)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult _subtest2 = new QITestResult("5.3.3.4_#13(a)(1.b) : 11 bit Preamble checking", 2);
            QITestResult _subtest3 = new QITestResult("5.3.3.4_#13(a)(1.c) : Signal strength packet as first packet", 3);
            QITestResult _subtest4 = new QITestResult("5.3.3.4_#13(a)(1.d) : Verifying Identification Packet", 4);
            QITestResult _subtest5 = new QITestResult("5.3.3.4_#13(a)(1.e) : Verifying PowerControl Holdoff time Packet", 5);
            QITestResult _subtest6 = new QITestResult("5.3.3.4_#13(a)(1.f) : Verifying Configuration Packet", 6);
            QITestResult _subtest7 = new QITestResult("5.3.3.4_#13(a)(1.g) : Verify Time Tstart", 7);
            QITestResult _subtest8 = new QITestResult("5.3.3.4_#13(a)(3) : Verify time T_Packettiming", 8);
            QIMsg _SigStrpkpt = null, _StartDigitalPingpkt = null, _ID_pkt = null, _stopTxpkt = null;
            // Primary search with the argument 3 from index 0; a null result falls through to the
            // search with 2.
            var _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, 0, 3, MsgType.CHARGE_STATUS);
            if (_initial_qp != null)
            {
                _initial_qp = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, _initial_qp.index);
                // Here the digital ping packet is fetched before the ping phase is validated.
                _StartDigitalPingpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SPEED_DETECTION, 1);
                m_ObjComm.objhelper.ValidatepingPhase(_subtest1, _initial_qp, 40, 0.250);
                testobj.AddTest(_subtest1);
                _SigStrpkpt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SignalStrength, 1);
                if (_SigStrpkpt != null)
                {
                    _subtest3.UpdateTestResult(TestResult.PASS);
                    ModuleHelper.Map_TestResult_Index_Timing(_subtest3, _SigStrpkpt.GlobalPktIndex, _SigStrpkpt.dStartTime, _SigStrpkpt.dStopTime);
                }
                else
                {
                    _subtest3.UpdateTestResult(TestResult.INCONCLUSIVE);
                    _subtest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                // All three selection-phase packets are fetched before the preamble check, whereas
                // ValidateSubtest1 validates the preamble first.
                _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                _ID_pkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.Identification, 1);
                var _PCHoffpk = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.PowerControlHoldOff, 1);
                var _configpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.Configuration, 1);
                m_ObjComm.objhelper.ValidatePreamble(_subtest2, _initial_qp, 11);
                testobj.AddTest(_subtest2);
                testobj.AddTest(_subtest3);
                m_ObjComm.objhelper.VerifyIdentificationPacket(_subtest4, _ID_pkt, 0x00);
                // Timing with 0.015 is checked from signal strength to identification on subtest
                // 4, and from identification to hold-off on subtest 5.
                m_ObjComm.objhelper.validateTimingbetweenMsgs(_subtest4, _SigStrpkpt, _ID_pkt, 0.015);
                // Hold-off is expected to be 0 here, against 210 in test 13.
                m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(_subtest5, _PCHoffpk, 0);
                m_ObjComm.objhelper.validateTimingbetweenMsgs(_subtest5, _ID_pkt, _PCHoffpk, 0.015);
                m_ObjComm.objhelper.VerifyConfigurationPacket(_subtest6, _configpkt, 1, -1, -1, -1);
                m_ObjComm.objhelper.validateTimingbetweenMsgs(_subtest5, _PCHoffpk, _configpkt, 0.015);
                testobj.AddTest(_subtest4);
                testobj.AddTest(_subtest5);
                testobj.AddTest(_subtest6);
                // Subtest 7 repeats the signal strength to identification timing with 0.015 as its
                // own result.
                m_ObjComm.objhelper.validateTimingbetweenMsgs(_subtest7, _SigStrpkpt, _ID_pkt, 0.015);
                testobj.AddTest(_subtest7);
                // When no power transfer phase follows the selection phase, subtest 8 fails with
                // the termination message.
                _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                if (_initial_qp != null)
                {
                    double t50perstable = 0;
                    _stopTxpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.ChargeComplete, 1);
                    if (ModuleHelper.IsManualMode)
                        t50perstable = Toutofrange;
                    else if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                        t50perstable = ObjComm.objhelper.Get50perStabletime(_StartDigitalPingpkt, _stopTxpkt);
                    // Same window as test 13: at least 0.149 and below 0.239, so 0.238 passes and
                    // 0.239 fails.
                    if (t50perstable >= 0.149 && t50perstable < 0.239) _subtest8.UpdateTestResult(TestResult.PASS);
                    else _subtest8.UpdateTestResult(TestResult.FAIL);
                    _subtest8.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(t50perstable, Units.MS) + "Limit [149ms ~ 239ms]");
                    if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                        ModuleHelper.Map_TestResult_Index_Timing(_subtest8, _StartDigitalPingpkt.GlobalPktIndex, _StartDigitalPingpkt.dStartTime, _stopTxpkt.dStopTime);
                    // Logs the Toutofrange measurement with the digital ping start time whenever
                    // that packet was found.
                    if (_StartDigitalPingpkt != null)
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Toutofrange", _StartDigitalPingpkt.dStartTime.ToString(), t50perstable.ToString(), Measurement_Unit.ms));
                    testobj.AddTest(_subtest8);
                }
                else
                {
                    _subtest8.UpdateTestResult(TestResult.FAIL);
                    _subtest8.UpdateTestDesc("BSUT could not terminate power.");
                    testobj.AddTest(_subtest8);
                }
            }
            else
            {
                // Fallback search with the argument 2. The steps below leave out the configuration
                // packet and the inter-packet timing checks of the main branch.
                _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, 0, 2, MsgType.CHARGE_STATUS);
                if (_initial_qp != null)
                {
                    _initial_qp = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, _initial_qp.index);
                    m_ObjComm.objhelper.ValidatepingPhase(_subtest1, _initial_qp, 40, 0.250);
                    testobj.AddTest(_subtest1);
                    _StartDigitalPingpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SPEED_DETECTION, 1);
                    _SigStrpkpt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.SignalStrength, 1);
                    if (_SigStrpkpt != null)
                    {
                        _subtest3.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(_subtest3, _SigStrpkpt.GlobalPktIndex, _SigStrpkpt.dStartTime, _SigStrpkpt.dStopTime);
                    }
                    else
                    {
                        _subtest3.UpdateTestResult(TestResult.INCONCLUSIVE);
                        _subtest3.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                    }
                    _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.SelectionPhase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                    m_ObjComm.objhelper.ValidatePreamble(_subtest2, _initial_qp, 11);
                    testobj.AddTest(_subtest2);
                    testobj.AddTest(_subtest3);
                    _ID_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.Identification, 1);
                    var _PCHoffpk = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.PowerControlHoldOff, 1);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(_subtest4, _ID_pkt, 0x00);
                    // Hold-off is again expected to be 0 in the fallback branch.
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(_subtest5, _PCHoffpk, 0);
                    testobj.AddTest(_subtest4);
                    testobj.AddTest(_subtest5);
                    m_ObjComm.objhelper.validateTimingbetweenMsgs(_subtest7, _SigStrpkpt, _ID_pkt, 0.015);
                    testobj.AddTest(_subtest7);
                    _initial_qp = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, _initial_qp.index, 0, MsgType.CHARGE_STATUS);
                    if (_initial_qp != null)
                    {
                        double t50perstable = 0;
                        _stopTxpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(_initial_qp, MsgType.ChargeComplete, 1);
                        if (ModuleHelper.IsManualMode)
                            t50perstable = Toutofrange;
                        else if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                            t50perstable = ObjComm.objhelper.Get50perStabletime(_StartDigitalPingpkt, _stopTxpkt);
                        // Same 149 to 239 ms window; in automatic mode a missing packet leaves the
                        // value at 0, which fails.
                        if (t50perstable >= 0.149 && t50perstable < 0.239) _subtest8.UpdateTestResult(TestResult.PASS);
                        else _subtest8.UpdateTestResult(TestResult.FAIL);
                        _subtest8.UpdateTestDesc(" Time interval (Toutofrange) of AC signal is " + ModuleHelper.FormatTime(t50perstable, Units.MS) + "Limit [149ms ~ 239ms]");
                        // In this branch the measurement is added before the result timing is
                        // mapped. Each is recorded only when the packets it uses were found.
                        if (_StartDigitalPingpkt != null)
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Toutofrange", _StartDigitalPingpkt.dStartTime.ToString(), t50perstable.ToString(), Measurement_Unit.ms));
                        if (_StartDigitalPingpkt != null && _stopTxpkt != null)
                            ModuleHelper.Map_TestResult_Index_Timing(_subtest8, _StartDigitalPingpkt.GlobalPktIndex, _StartDigitalPingpkt.dStartTime, _stopTxpkt.dStopTime);
                        testobj.AddTest(_subtest8);
                    }
                    else
                    {
                        _subtest8.UpdateTestResult(TestResult.FAIL);
                        _subtest8.UpdateTestDesc("BSUT could not terminate power.");
                        testobj.AddTest(_subtest8);
                    }
                }
                else
                {
                    // No selection phase was found with either argument, so only subtest 1 is
                    // added, as INCONCLUSIVE, and the method returns.
                    _subtest1.UpdateTestResult(TestResult.INCONCLUSIVE);
                    _subtest1.UpdateTestDesc("BSUT could not enter into Identificaiton and Configuration Phase, verify setup and re-run");
                    testobj.AddTest(_subtest1);
                    return bReturn;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Status list for the automatic wait in test 13a: one PowerControlHoldOff element whose
        /// received text names 0 ms, matching what ValidateSubtest2 expects.
        /// </summary>
        public StatusMessage AddStatusMsgs13a()
        {
            List<StatusMessageElement> mssgs = new List<StatusMessageElement>();
            StatusMessageElement elemnt2 = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1);
            elemnt2.strReceivedExpData = "Tester sent Power_Control_Hold_off message with value 0ms.";
            elemnt2.strNotreceivedExpData = "Tester yet to send Power_Control_Hold_off message, please adjust the coil !";
            mssgs.Add(elemnt2);
            return new StatusMessage(mssgs);
        }
    }
}
