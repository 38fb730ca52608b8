/*
 * Two test cases grade how long the BSUT takes to remove power after a detach, measured from the
 * Configuration packet header in 17a and from the first Control Error packet header in 17b. In
 * both classes ExecuteTestcase starts the service, drives the tester and waits for messages,
 * either through an operator message box or through waitforvalidMsgs, then stores the captured
 * messages and phases in qIvalidationhelpers. ValidateTest later reads the first stored capture
 * and fills the case's QITestResult with numbered subtest results. The validators match the
 * capture against an expected message-type sequence, trying the longest sequence first and falling
 * back to shorter ones. Phase, preamble, packet and timing checks all go through the shared
 * objhelper. The power-removal check passes only when the measured gap lies from 0.7 to 1.828,
 * reported as 700ms to 1828ms.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Linq;
using TeldeVio;
using TelroTra;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Measures power removal from the Configuration packet header to the End Power Transfer
    /// packet. ExecuteTestcase must run before ValidateTest, because ValidateTest only reads what
    /// ExecuteTestcase stored in qIvalidationhelpers.
    /// </summary>
    public class TD_5_3_5_2_Test_17a : iTestCase
    {
        /// <summary>
        /// Tester communication object used by every step: the service start and stop, user
        /// interactions, message capture and all objhelper checks go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Holds the captured runs; ValidateTest grades only index 0, and an empty list makes the
        /// whole case INCOMPLETE.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Fetches the tester communication object (passing false) and starts with an empty capture
        /// list, so a case that never executes validates as INCOMPLETE.
        /// </summary>
        public TD_5_3_5_2_Test_17a()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The return value stays false; the outcome is carried by TestResultObject and by the
        /// capture added to qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            // Start_Service here and Stop_Service at the end bracket the run; Stop_Service runs
            // even when the case is not selected.
            ObjComm.Start_Service(testObj.TestId, null, false, 95);
            // An unselected case stores no capture, so ValidateTest later finds an empty list and
            // reports INCOMPLETE.
            if (testCase.TestResultObject.m_IsSelected)
            {
                string temps = "Monitor Picoscope application and measure first edge of the header byte of the Configuration Packet to detach," + Environment.NewLine + "Update Measured values.";
                ObjComm.StartTestCase(22, 1, CoilType.Transmitter, false, true, true);
                // The WifiOff action, a 500 wait and the WifiOn action run in this order, before
                // any waiting for messages.
                ObjComm.Pol_UserInteractions(TestAction.WifiOff, CoilType.Transmitter, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.WifiOn, CoilType.Transmitter, true, true);
                // In manual mode the operator gets the instruction in a message box and the
                // capture is read once it is dismissed; otherwise waitforvalidMsgs waits, with the
                // _5_MinutesDelay timing parameter, for the condition built by AddStatusMsgs17a.
                if (ModuleHelper.IsManualMode)
                {
                    AppFrameWork.FWAppObj.FWHost.ShowMessage(temps, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs17a());
                // The skip flag is read only after the wait. The capture is still stored below,
                // and ValidateTest turns the SKIPPED result into NOT_EXECUTED.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
                // Stores the messages from Getupdatedmsgs with no compliance subtest and the
                // transmitter coil; this entry is what ValidateSubtest1 receives as QipktData.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Transmitter));

            }
            ObjComm.Stop_Service(testObj.TestId);
            return ret;
        }
        /// <summary>
        /// A SKIPPED result becomes NOT_EXECUTED and no subtests are added. Otherwise the first
        /// capture is graded by ValidateSubtest1.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult testobj =testCase.TestResultObject;
                if (testobj.TestResult == TestResult.SKIPPED)
                    testobj.TestResult = TestResult.NOT_EXECUTED;
                else
                    ValidateSubtest1(testobj, qIvalidationhelpers[0]);
            }
            else
            {
                // Reached when ExecuteTestcase stored no capture, for example because the case was
                // not selected.
                testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return ret;
        }

        /// <summary>
        /// Grades one capture into up to seven numbered subtests added to testobj. It tries a
        /// six-message sequence that ends with Control Error then End Power Transfer, then a
        /// five-message one that ends directly in End Power Transfer, then a four-message one with
        /// no End Power Transfer. The sequence that matches decides which list index holds which
        /// packet.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool ret = false;
            QITestResult VrfyStart = new QITestResult("5.3.5.2_#17(a)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult VrfyPreamble = new QITestResult("5.3.5.2_#17(a)(1.b): 11 bit Preamble checking", 2);
            QITestResult VrfySignalMsg = new QITestResult("5.3.5.2_#17(a)(1.c): Signal strength packet as first packet", 3);
            QITestResult VrfyIdentificationMsg = new QITestResult("5.3.5.2_#17(a)(1.d) : Verify identification packet", 4);
            QITestResult VrfyconfigMsg = new QITestResult("5.3.5.2_#17(a)(1.e) : Verify configuration packet", 5);
            QITestResult VrfyTstart = new QITestResult("5.3.5.2_#17(a)(1.g) : Verify Time Tstart", 6);
            QITestResult VrfyTimePowerSignal = new QITestResult("5.3.5.2_#17(a)(1.h) : Verify BSUT removes power signal within limits, after the Configuration packet ", 7);

            QIMsg signalmsg = null;
            QIMsg idenmsg = null;
            QIMsg conftmsg = null;
            // Expected order up to the detach. Messages are taken from the result by position:
            // index 1 is Signal Strength, 2 Identification, 3 Configuration and 5 End Power
            // Transfer.
            List<MsgType> sequence = new List<MsgType>() { MsgType.GenericAck, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.ControlError, MsgType.EndPowerTransfer };
            List<QIMsg> lstmsgs = ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, sequence);
            // A count equal to the sequence length is treated as a full match; any other count
            // falls through to the shorter sequences.
            if (lstmsgs.Count == 6)
            {
                // Positive Power Transfer is the anchor phase; when it is not found this branch
                // adds no subtests.
                QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Positive_Power_Transfer, 0, 1, MsgType.QIText);
                if (phase != null)
                {
                    // Steps back from the power transfer phase to the ping phase before it.
                    // VrfyStart then checks the tester's first message against the 40 mS in its
                    // title, with 0.25 passed alongside.
                    phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                    signalmsg = lstmsgs[1];
                    m_ObjComm.objhelper.ValidatepingPhase(VrfyStart, phase, 40d, 0.25);
                    testobj.AddTest(VrfyStart);
                    // The search for the identification and configuration phase starts at the ping
                    // phase's index; the same phase object is passed to the preamble check and to
                    // the Tstart check.
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0, MsgType.QIText);
                    m_ObjComm.objhelper.ValidatePreamble(VrfyPreamble, phase, 11);
                    testobj.AddTest(VrfyPreamble);
                    // A missing Signal Strength message gives INCOMPLETE rather than FAIL,
                    // pointing at the setup rather than the BSUT.
                    if (signalmsg != null)
                        VrfySignalMsg.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        VrfySignalMsg.UpdateTestResult(TestResult.INCOMPLETE);
                        VrfySignalMsg.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                    }
                    testobj.AddTest(VrfySignalMsg);
                    List<MsgType> idConfigSequence = new List<MsgType>() { MsgType.Identification, MsgType.Configuration };
                    // Identification and Configuration are checked only when this phase check
                    // passes. When it fails, subtests 4 and 5 are omitted and conftmsg stays null,
                    // so the power-removal check below FAILs with the detach message.
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(VrfyTstart, phase, idConfigSequence, 15d, false, 0.25))
                    {
                        idenmsg = lstmsgs[2];
                        conftmsg = lstmsgs[3];
                        m_ObjComm.objhelper.VerifyIdentificationPacket(VrfyIdentificationMsg, idenmsg, 0, -1, -1, 0u);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(VrfyconfigMsg, conftmsg, 0, 0, -1, -1, -1, -1, -1, -1);
                        testobj.AddTest(VrfyIdentificationMsg);
                        testobj.AddTest(VrfyconfigMsg);
                    }
                    // VrfyTstart is added whether or not the phase check passed, carrying whatever
                    // ValidateIdentificationAndConfigurationPhase recorded in it.
                    testobj.AddTest(VrfyTstart);
                    // The search for the Power Removal phase starts at the identification phase's
                    // index. Both this phase and the Configuration message must exist before a
                    // time is measured.
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Removal, phase.index, 0, MsgType.QIText);
                    if (phase != null && conftmsg != null)
                    {
                        QIMsg ept = lstmsgs[5];
                        // Gap from the Configuration header to the start of End Power Transfer.
                        // Example: header at 2.000 and End Power Transfer at 3.250 gives 1.25,
                        // which is inside 0.7 to 1.828, so PASS. Header at 2.000 and End Power
                        // Transfer at 3.900 gives 1.9, which FAILs as too long.
                        double delta = ept.dStartTime - conftmsg.dStartheaderTime;
                        // Both bounds pass: exactly 0.7 or exactly 1.828 is a PASS. On a FAIL the
                        // inner checks repeat the outer test, so exactly one of the two
                        // descriptions is written.
                        if (delta < 0.7 || delta > 1.828)
                        {
                            VrfyTimePowerSignal.UpdateTestResult(TestResult.FAIL);
                            if (delta > 1.828)
                                VrfyTimePowerSignal.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms]");
                            else if (delta < 0.7)
                                VrfyTimePowerSignal.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms]");
                        }
                        else
                        {
                            VrfyTimePowerSignal.UpdateTestResult(TestResult.PASS);
                            VrfyTimePowerSignal.UpdateTestDesc("Measured time BSUT to remove power signal is: " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms]");
                        }
                    }
                    else
                    {
                        VrfyTimePowerSignal.UpdateTestResult(TestResult.FAIL);
                        VrfyTimePowerSignal.UpdateTestDesc("BSUT could not able to detach.");
                    }
                    testobj.AddTest(VrfyTimePowerSignal);
                }
            }
            else
            {
                // Fallback for a run with no Control Error before the detach. The same checks run,
                // but End Power Transfer is now at index 4.
                sequence = new List<MsgType>() { MsgType.GenericAck, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.EndPowerTransfer };
                lstmsgs = ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, sequence);
                if (lstmsgs.Count == 5)
                {
                    // Here the anchor is the identification and configuration phase, found with
                    // different arguments, instead of the Positive Power Transfer phase; the ping
                    // phase is then taken from before it.
                    QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, 0, 2, MsgType.QIText);
                    if (phase != null)
                    {
                        phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                        signalmsg = lstmsgs[1];
                        m_ObjComm.objhelper.ValidatepingPhase(VrfyStart, phase, 40d, 0.25);
                        testobj.AddTest(VrfyStart);
                        phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0, MsgType.QIText);
                        m_ObjComm.objhelper.ValidatePreamble(VrfyPreamble, phase, 11);
                        testobj.AddTest(VrfyPreamble);
                        if (signalmsg != null)
                            VrfySignalMsg.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            VrfySignalMsg.UpdateTestResult(TestResult.INCOMPLETE);
                            VrfySignalMsg.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                        }
                        testobj.AddTest(VrfySignalMsg);
                        List<MsgType> idConfigSequence = new List<MsgType>() { MsgType.Identification, MsgType.Configuration };
                        if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(VrfyTstart, phase, idConfigSequence, 15d, false, 0.25))
                        {
                            idenmsg = lstmsgs[2];
                            conftmsg = lstmsgs[3];
                            m_ObjComm.objhelper.VerifyIdentificationPacket(VrfyIdentificationMsg, idenmsg, 0, -1, -1, 0u);
                            m_ObjComm.objhelper.VerifyConfigurationPacket(VrfyconfigMsg, conftmsg, 0, 0, -1, -1, -1, -1, -1, -1);
                            testobj.AddTest(VrfyIdentificationMsg);
                            testobj.AddTest(VrfyconfigMsg);
                        }
                        testobj.AddTest(VrfyTstart);
                        phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Power_Removal, phase.index, 0, MsgType.QIText);
                        if (phase != null && conftmsg != null)
                        {
                            // End Power Transfer sits at index 4 in this shorter sequence.
                            QIMsg ept = lstmsgs[4];
                            double delta = ept.dStartTime - conftmsg.dStartheaderTime;
                            if (delta < 0.7 || delta > 1.828)
                            {
                                VrfyTimePowerSignal.UpdateTestResult(TestResult.FAIL);
                                if (delta > 1.828)
                                    VrfyTimePowerSignal.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms]");
                                else if (delta < 0.7)
                                    VrfyTimePowerSignal.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms]");
                            }
                            else
                            {
                                VrfyTimePowerSignal.UpdateTestResult(TestResult.PASS);
                                VrfyTimePowerSignal.UpdateTestDesc("Measured time BSUT to remove power signal is: " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms]");
                            }
                        }
                        else
                        {
                            VrfyTimePowerSignal.UpdateTestResult(TestResult.FAIL);
                            VrfyTimePowerSignal.UpdateTestDesc("BSUT could not able to detach.");
                        }
                        testobj.AddTest(VrfyTimePowerSignal);
                    }
                }
                else
                {
                    // Last fallback. A run that reached Configuration with no End Power Transfer
                    // gets a FAIL because the BSUT did not detach; a run where even this sequence
                    // is missing gets INCOMPLETE.
                    sequence = new List<MsgType>() { MsgType.GenericAck, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration };
                    lstmsgs = ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, sequence);
                    if (lstmsgs.Count == 4)
                    {
                        VrfyStart.UpdateTestResult(TestResult.FAIL);
                        VrfyStart.UpdateTestDesc("BUST could not able to detach");
                        testobj.AddTest(VrfyStart);
                    }
                    else
                    {
                        // Both outcomes add only VrfyStart, so the report carries a single
                        // subtest.
                        VrfyStart.UpdateTestResult(TestResult.INCOMPLETE);
                        VrfyStart.UpdateTestDesc("Failed to validate the sequence ");
                        testobj.AddTest(VrfyStart);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the condition that waitforvalidMsgs waits on in automatic mode: one Configuration
        /// element, with the texts shown to the operator for the received and not-yet-received
        /// states.
        /// </summary>
        public StatusMessage AddStatusMsgs17a()
        {
            List<StatusMessageElement> statusMsgElementList = new List<StatusMessageElement>();
            StatusMessageElement coilDetached = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.None);
            coilDetached.strReceivedExpData = "Tester sent Configuration message, Monitor power signal for 1800mS.";
            coilDetached.strNotreceivedExpData = "Tester yet to send Configuration message, please adjust the coil !";
            statusMsgElementList.Add(coilDetached);
            return new StatusMessage(statusMsgElementList, 2);
        }
    }


    /// <summary>
    /// Same flow as 17a, but power removal is measured from the first Control Error packet. Two
    /// message-to-message timing checks, from Identification to Configuration and from
    /// Configuration to the first Control Error, take the place of the phase-based Tstart check.
    /// </summary>
    public class TD_5_3_5_2_Test_17b : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Same setup as 17a: the tester communication object and an empty capture list.
        /// </summary>
        public TD_5_3_5_2_Test_17b()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool ret = false;
            ObjComm.Start_Service(testObj.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The instruction differs from 17a only in the packet to watch, the Control Error
                // packet.
                string temps = "Monitor Picoscope application and measure first edge of the header byte of the Control Error Packet to detach," + Environment.NewLine + "Update Measured values.";
                ObjComm.StartTestCase(22, 2, CoilType.Transmitter, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.WifiOff, CoilType.Transmitter, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.WifiOn, CoilType.Transmitter, true, true);
                if (ModuleHelper.IsManualMode)
                {
                    AppFrameWork.FWAppObj.FWHost.ShowMessage(temps, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                }
                else
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs17b());
                // As in 17a, the skip flag is read after the wait, and the capture is stored
                // either way.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                }
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Transmitter));

            }
            ObjComm.Stop_Service(testObj.TestId);
            return ret;
        }
        /// <summary>
        /// Mirrors 17a: SKIPPED becomes NOT_EXECUTED, an empty capture list gives INCOMPLETE, and
        /// otherwise ValidateSubtest2 grades the first capture.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;
            if (qIvalidationhelpers.Count > 0)
            {
                QITestResult testobj = testCase.TestResultObject;
                if (testobj.TestResult == TestResult.SKIPPED)
                    testobj.TestResult = TestResult.NOT_EXECUTED;
                else
                    ValidateSubtest2(testobj, qIvalidationhelpers[0]);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }
            return ret;
        }

        /// <summary>
        /// Grades up to eight numbered subtests. It first looks for the seven-message sequence with
        /// two Control Errors before End Power Transfer, then the six-message sequence with one. If
        /// neither matches, it records a detach FAIL on VrfyStart.
        /// </summary>
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool ret = false;
            QITestResult VrfyStart = new QITestResult("TD 5_3_5_2_#17(b)(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);
            QITestResult VrfyPreamble = new QITestResult("TD 5_3_5_2_#17(b)(1.b): 11 bit Preamble checking", 2);
            QITestResult VrfySignalMsg = new QITestResult("TD 5_3_5_2_#17(b)(1.c): Signal strength packet as first packet", 3);
            QITestResult VrfyIdentificationMsg = new QITestResult("TD 5_3_5_2_#17(b)(1.d) : Verify identification packet", 4);
            QITestResult VrfyconfigMsg = new QITestResult("TD 5_3_5_2_#17(b)(1.e) : Verify configuration packet", 5);
            QITestResult VrfyTstart = new QITestResult("TD 5_3_5_2_#17(b)(1.g) : Verify Time Tstart", 6);
            QITestResult VrfyTpinglimit = new QITestResult("TD 5_3_5_2_#17(b)(1.h) : Verify first control error packet", 7);
            QITestResult VrfyTimePowerSignal = new QITestResult("TD 5_3_5_2_#17(b)(1.i) : Verify BSUT removes power signal within limits, after the Control error packet  ", 8);

            // Two ControlError entries are expected. Messages are then picked by type, not by
            // position.
            List<MsgType> sequence = new List<MsgType>() { MsgType.GenericAck, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.ControlError, MsgType.ControlError, MsgType.EndPowerTransfer };
            List<QIMsg> lstmsgs = ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, sequence);
            if (lstmsgs.Count == 7)
            {
                // Find returns the first message of the given type, or null when there is none, so
                // ctrrpt is the first of the two Control Errors.
                QIMsg signalmsg = lstmsgs.Find(x => x.msgType == MsgType.SignalStrength);
                QIMsg idenmsg = lstmsgs.Find(x => x.msgType == MsgType.Identification);
                QIMsg conftmsg = lstmsgs.Find(x => x.msgType == MsgType.Configuration);
                QIMsg ctrrpt = lstmsgs.Find(x => x.msgType == MsgType.ControlError);
                QIMsg ept = lstmsgs.Find(x => x.msgType == MsgType.EndPowerTransfer);
                // Positive Power Transfer is the anchor phase; when it is missing this branch adds
                // no subtests.
                QIPhaseControl phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Positive_Power_Transfer, 0, 0, MsgType.QIText);
                if (phase != null)
                {
                    phase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, phase.index);
                    m_ObjComm.objhelper.ValidatepingPhase(VrfyStart, phase, 40d, 0.25);
                    testobj.AddTest(VrfyStart);
                    phase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, phase.index, 0, MsgType.QIText);
                    m_ObjComm.objhelper.ValidatePreamble(VrfyPreamble, phase, 11);
                    testobj.AddTest(VrfyPreamble);
                    if (signalmsg != null)
                        VrfySignalMsg.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        VrfySignalMsg.UpdateTestResult(TestResult.INCOMPLETE);
                        VrfySignalMsg.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                    }
                    testobj.AddTest(VrfySignalMsg);
                    m_ObjComm.objhelper.VerifyIdentificationPacket(VrfyIdentificationMsg, idenmsg, 0, -1, -1, 0u);
                    m_ObjComm.objhelper.VerifyConfigurationPacket(VrfyconfigMsg, conftmsg, 0, 0, -1, -1, -1, -1, -1, -1);
                    testobj.AddTest(VrfyIdentificationMsg);
                    testobj.AddTest(VrfyconfigMsg);
                    // Tstart is timed from Identification to Configuration, and the next check
                    // from Configuration to the first Control Error. Both use 0.015 and 0.00025 as
                    // timing arguments.
                    ObjComm.objhelper.validateTimingbetweenMsgs(VrfyTstart, idenmsg, conftmsg, 0.015, true, 0.00025, false);
                    testobj.AddTest(VrfyTstart);
                    ObjComm.objhelper.validateTimingbetweenMsgs(VrfyTpinglimit, conftmsg, ctrrpt, 0.015, true, 0.00025, false);
                    testobj.AddTest(VrfyTpinglimit);
                    // Gap from the first Control Error header to End Power Transfer, judged on the
                    // same 0.7 to 1.828 window as 17a. Example: header at 5.0 and End Power
                    // Transfer at 5.5 gives 0.5, a FAIL as too short.
                    double delta = ept.dStartTime - ctrrpt.dStartheaderTime;
                    // Every description in this check also gives the Control Error start time in
                    // milliseconds, so the measured packet can be found in the capture.
                    if (delta < 0.7 || delta > 1.828)
                    {
                        VrfyTimePowerSignal.UpdateTestResult(TestResult.FAIL);
                        if (delta > 1.828)
                            VrfyTimePowerSignal.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms] , measured at " + ModuleHelper.FormatTime(ctrrpt.dStartTime, Units.Milli_Seconds));
                        else if (delta < 0.7)
                            VrfyTimePowerSignal.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms], measured at " + ModuleHelper.FormatTime(ctrrpt.dStartTime, Units.Milli_Seconds));
                    }
                    else
                    {
                        VrfyTimePowerSignal.UpdateTestResult(TestResult.PASS);
                        VrfyTimePowerSignal.UpdateTestDesc("Measured time BSUT to remove power signal is: " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms], measured at " + ModuleHelper.FormatTime(ctrrpt.dStartTime, Units.Milli_Seconds));
                    }
                    testobj.AddTest(VrfyTimePowerSignal);
                }
            }
            else
            {
                // Fallback to a single Control Error before End Power Transfer. The same checks
                // repeat, with a separate variable for each phase instead of reusing one.
                sequence = new List<MsgType>() { MsgType.GenericAck, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.ControlError, MsgType.EndPowerTransfer };
                List<QIMsg> lstmsgs1 = ObjComm.objhelper.GetDetachtoPreviousMsg(QipktData.qIMsgs, sequence);
                // The null-conditional comparison sends a null list, as well as any other count,
                // to the detach FAIL branch.
                if (lstmsgs1?.Count == 6)
                {
                    QIMsg signalmsg = lstmsgs1.Find(x => x.msgType == MsgType.SignalStrength);
                    QIMsg idenmsg = lstmsgs1.Find(x => x.msgType == MsgType.Identification);
                    QIMsg conftmsg = lstmsgs1.Find(x => x.msgType == MsgType.Configuration);
                    QIMsg ctrrpt = lstmsgs1.Find(x => x.msgType == MsgType.ControlError);
                    QIMsg ept = lstmsgs1.Find(x => x.msgType == MsgType.EndPowerTransfer);
                    // In this fallback a missing Positive Power Transfer phase is reported as
                    // INCOMPLETE on VrfyStart, instead of leaving the result without subtests.
                    QIPhaseControl powerphase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Positive_Power_Transfer, 0, 0, MsgType.QIText);
                    if (powerphase != null)
                    {
                        QIPhaseControl pingphase = m_ObjComm.objhelper.GetPreviousQIPhase(QipktData.QIPhaseControl, Phase_Type.Ping_Phase, powerphase.index);
                        m_ObjComm.objhelper.ValidatepingPhase(VrfyStart, pingphase, 40d, 0.25);
                        testobj.AddTest(VrfyStart);
                        QIPhaseControl idconfigphase = m_ObjComm.objhelper.GetExpectedQIphase(QipktData.QIPhaseControl, Phase_Type.Identification_and_Configuration, pingphase.index, 0, MsgType.QIText);
                        m_ObjComm.objhelper.ValidatePreamble(VrfyPreamble, idconfigphase, 11);
                        testobj.AddTest(VrfyPreamble);
                        if (signalmsg != null)
                            VrfySignalMsg.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            VrfySignalMsg.UpdateTestResult(TestResult.INCOMPLETE);
                            VrfySignalMsg.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                        }
                        testobj.AddTest(VrfySignalMsg);
                        m_ObjComm.objhelper.VerifyIdentificationPacket(VrfyIdentificationMsg, idenmsg, 0, -1, -1, 0u);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(VrfyconfigMsg, conftmsg, 0, 0, -1, -1, -1, -1, -1, -1);
                        testobj.AddTest(VrfyIdentificationMsg);
                        testobj.AddTest(VrfyconfigMsg);
                        ObjComm.objhelper.validateTimingbetweenMsgs(VrfyTstart, idenmsg, conftmsg, 0.015, true, 0.00025, false);
                        testobj.AddTest(VrfyTstart);
                        ObjComm.objhelper.validateTimingbetweenMsgs(VrfyTpinglimit, conftmsg, ctrrpt, 0.015, true, 0.00025, false);
                        testobj.AddTest(VrfyTpinglimit);
                        double delta = ept.dStartTime - ctrrpt.dStartheaderTime;
                        if (delta < 0.7 || delta > 1.828)
                        {
                            VrfyTimePowerSignal.UpdateTestResult(TestResult.FAIL);
                            if (delta > 1.828)
                                VrfyTimePowerSignal.UpdateTestDesc("BSUT took more time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms] , measured at " + ModuleHelper.FormatTime(ctrrpt.dStartTime, Units.Milli_Seconds));
                            else if (delta < 0.7)
                                VrfyTimePowerSignal.UpdateTestDesc("BSUT took less time to remove power signal, Measured BSUT time " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms], measured at " + ModuleHelper.FormatTime(ctrrpt.dStartTime, Units.Milli_Seconds));
                        }
                        else
                        {
                            VrfyTimePowerSignal.UpdateTestResult(TestResult.PASS);
                            VrfyTimePowerSignal.UpdateTestDesc("Measured time BSUT to remove power signal is: " + ModuleHelper.FormatTime(delta, Units.Milli_Seconds) + ", Limit: [700ms ~ 1828ms], measured at " + ModuleHelper.FormatTime(ctrrpt.dStartTime, Units.Milli_Seconds));
                        }
                        testobj.AddTest(VrfyTimePowerSignal);
                    }
                    else
                    {
                        VrfyStart.UpdateTestResult(TestResult.INCOMPLETE);
                        VrfyStart.UpdateTestDesc("BSUT could not enter into power transfer phase , Verify and re-run the setup");
                        testobj.AddTest(VrfyStart);
                    }
                }
                else
                {
                    // Neither sequence matched, and this is reported as FAIL. In 17a, a failed
                    // last match gives INCOMPLETE instead.
                    VrfyStart.UpdateTestResult(TestResult.FAIL);
                    VrfyStart.UpdateTestDesc("BUST could not able to detach , Verify and re-run the setup");
                    testobj.AddTest(VrfyStart);
                }
            }
            return ret;
        }



        /// <summary>
        /// Builds the automatic-mode wait condition: one Control Error element, with operator texts
        /// that refer to the first Control Error.
        /// </summary>
        public StatusMessage AddStatusMsgs17b()
        {
            List<StatusMessageElement> statusMsgElementList = new List<StatusMessageElement>();
            StatusMessageElement coilDetached = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.None);
            coilDetached.strReceivedExpData = "Tester sent First Control Error message, Monitor power signal for 1800mS.";
            coilDetached.strNotreceivedExpData = "Tester yet to send Control Error message, please adjust the coil !";
            statusMsgElementList.Add(coilDetached);
            return new StatusMessage(statusMsgElementList, 2);
        }
    }

}
