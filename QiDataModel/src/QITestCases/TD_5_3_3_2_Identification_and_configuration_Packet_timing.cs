/*
 * Runs one compliance test case in which a tester performs a digital ping on the TX coil, captures
 * the packets exchanged, and judges their content and timing. ExecuteTestcase starts the service
 * and triggers attach and detach. In manual mode it asks the operator for a measured
 * Tpackettiming; in automatic mode it waits for the expected status messages. The capture is
 * appended to qIvalidationhelpers, and ValidateSubtest1 later reads its first entry. Manual runs
 * are validated inside ExecuteTestcase, automatic runs through ValidateTest, so ValidateTest must
 * be called after ExecuteTestcase.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    public class TD_5_3_3_2_Identification_and_configuration_Packet_timing : iTestCase
    {
        /// <summary>
        /// Shared tester connection; every step of execution and validation goes through it and its
        /// objhelper.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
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
        /// Holds captured message sets; validation only ever reads index 0, the first capture
        /// added.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_5_3_3_2_Identification_and_configuration_Packet_timing()
        {
            // The connection is obtained in the constructor, so ObjComm is ready before testCase
            // is assigned.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            ObjComm.Start_Service(testObj.TestId, null, false, 95);
            // With no sub-tests, nothing is driven or captured, but the service is still stopped
            // below.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                // Only the first sub-test's selection flag decides whether this case runs.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    string msg_Pick = "Monitor Picoscope application and measure Tpackettiming to 50% stable value of BSUT .," + Environment.NewLine + "Update Measured values.";
                    string tMimgMsg = "Updated Measured Tpackettiming Time";
                    // Stays 0 unless manual input parses, and 0 falls outside the 77–110 ms
                    // window, giving WARNING.
                    double Tpackettiming = 0;
                    ObjComm.StartTestCase(11, 1, CoilType.TX_COIL);
                    // Attach, a 500 wait, then detach make the tester send its ping sequence; the
                    // detach call's return value gates capture.
                    ObjComm.Pol_UserInteractions(TestAction.AttachTimerStart, CoilType.TX_COIL);
                    ObjComm.WaitFor(500);
                    Boolean _UserInteractions = ObjComm.Pol_UserInteractions(TestAction.DetachTimerStart, CoilType.TX_COIL);
                    if (_UserInteractions)
                    {
                        if (ModuleHelper.IsManualMode)
                        {                           
                            int Result = (int)FWAppObj.FWHost.ShowMessage(msg_Pick, testObj.TestCaseEnum.ToString(), Istextboxrequired: true);
                            // If the typed text is not a number, TryParse leaves Tpackettiming at
                            // 0.
                            double.TryParse(FWAppObj.FWHost.UIMessageResponse.UserTextBoxInput, out Tpackettiming);
                        }
                        else
                        {
                            // Blocks until the Signal Strength status message from AddStatusMsgs
                            // is seen or the wait ends.
                            ObjComm.waitforvalidMsgs(10, (int)ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        }
                        // A skipped run is marked NA here; in automatic mode ValidateTest later
                        // turns an NA Test_9 result into FAIL.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.NA);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }                                   
                    // The messages are collected even when the detach interaction returned false,
                    // so validation still has data to judge.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_9, CoilType.TX_COIL));
                    if (ModuleHelper.IsManualMode)
                    {
                        // Find returns null when no sub-test carries Test_9.
                        QITestResult qIsubtestobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum.Equals(ComplianceSubtestEnum.Test_9));
                        ValidateSubtest1(qIsubtestobj, qIvalidationhelpers[0], Tpackettiming);
                    }
                }              
            }
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return functionReturnValue;
        }
        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            // Manual runs were already validated with the operator's value during ExecuteTestcase.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count>0)
                {
                    QITestResult qIsubtestobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum.Equals(ComplianceSubtestEnum.Test_9));
                    // NA here means the run was skipped, and it is reported as FAIL instead of
                    // being validated.
                    if (qIsubtestobj.TestResult == TestResult.NA)
                        qIsubtestobj.TestResult = TestResult.FAIL;
                    else
                        ValidateSubtest1(qIsubtestobj, qIvalidationhelpers[0]);
                }
                else
                {
                    // No capture at all fails the whole test case rather than a single sub-test.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
                
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Tpackettiming is used only in manual mode; automatic mode measures it from packets. The
        /// packets are read from qIvalidationhelpers[0], not from qiPktdata.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata ,double Tpackettiming = -1)
        {
            bool fReturn = false;

            // Six child results, numbered 1 to 6, are added to testobj in report order as each is
            // decided. The phase branch can add all six; the fallback branch never adds 1.d or
            // 1.e.
            QITestResult qiResult_0 = new QITestResult("5.3.3.2_#9(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);

            QITestResult qiResult_1 = new QITestResult("5.3.3.2_#9(1.b): 11 bit Preamble checking", 2);

            QITestResult qiResult_2 = new QITestResult("5.3.3.2_#9(1.c): Signal strength packet as first packet", 3);

            QITestResult qiResult_3 = new QITestResult("5.3.3.2_#9(1.d) : Verifying Identification Packet", 4);

            QITestResult qiResult_4 = new QITestResult("5.3.3.2_#9(1.e) : Verify Time Tstart", 5);

            QITestResult qiResult_5 = new QITestResult("5.3.3.2_#9(3) : Verify time T_Packettiming", 6);

            QIMsg objtesterSignalStrengthMsg = null;
            QIMsg objdutSignalStrengthMsg = null;
            QIMsg testerIDMsg = null;
            QIMsg datarate = null;

            // When a PhaseStart phase is found, the phase-based checks run; otherwise the raw
            // packet list is searched instead.
            QIPhaseControl PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PhaseStart, 0, 1);
            if (PingPhase != null)
            {
                // Steps back to the Power_Transfer_Phase before the start index, and the ping
                // timing is judged on that phase.
                PingPhase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, PingPhase.index);
                m_ObjComm.objhelper.ValidatepingPhase(qiResult_0, PingPhase);
                testobj.AddTest(qiResult_0);

                // The tester's attach message is the start reference for Tpackettiming.
                objtesterSignalStrengthMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.MsgAttach, 1);

                objdutSignalStrengthMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.SignalStrength, 1);

                // Decided now but added after the preamble result, so the report keeps the 1.a,
                // 1.b, 1.c order.
                if (objdutSignalStrengthMsg != null)
                    qiResult_2.UpdateTestResult(TestResult.PASS);
                else
                {
                    qiResult_2.UpdateTestResult(TestResult.FAIL);
                    qiResult_2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                // Moves forward to the next PhaseStart, where the preamble and identification
                // packet are checked.
                PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PhaseStart, PingPhase.index, 0);
                m_ObjComm.objhelper.ValidatePreamble(qiResult_1, PingPhase, 11);
                testobj.AddTest(qiResult_1);
                testobj.AddTest(qiResult_2);

                testerIDMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.Identification, 1);

                // Only the fixed value passed last is checked; the three Bit.IGNORE fields are not
                // compared.
                m_ObjComm.objhelper.VerifyIdentificationPacket(qiResult_3, testerIDMsg, Bit.IGNORE, Bit.IGNORE, Bit.IGNORE, 0x27);

                testobj.AddTest(qiResult_3);

                // Tstart needs both packets, so qiResult_4 is omitted from the report when either
                // is missing.
                if (testerIDMsg != null && objdutSignalStrengthMsg != null)
                {
                    // Gap from the end of Signal Strength to the identification header; e.g. stop
                    // 1.000 s and header 1.026 s give 0.026 s, which PASSes, while 1.027 s gives
                    // 27 ms and FAILs.
                    double dTStart = testerIDMsg.dStartheaderTime - objdutSignalStrengthMsg.dStopTime;
                    if (dTStart < 0.02575 || dTStart > 0.02625)
                        qiResult_4.UpdateTestResult(TestResult.FAIL);
                    else

                        qiResult_4.UpdateTestResult(TestResult.PASS);
                    qiResult_4.UpdateTestDesc("Measured T_start between Signal Strength to Configuration packet is :" + ModuleHelper.FormatTime(dTStart, Units.SECONDS) + " Limit [25.75ms ~ 26.25ms]");

                    testobj.AddTest(qiResult_4);
                }

                // A later Ping_Phase shows the BSUT stopped power; with none, the timing cannot be
                // measured and is a WARNING.
                PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Ping_Phase, PingPhase.index, 0);
                if (PingPhase != null)
                {
                    // The detach message is the end reference for Tpackettiming.
                    datarate = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.MsgDetach, 1);
                    double dTpackettiming = 0;
                    if (ModuleHelper.IsManualMode)
                        dTpackettiming = Tpackettiming;
                    else
                        dTpackettiming = ObjComm.objhelper.Get50perStabletime(objtesterSignalStrengthMsg, datarate);
                    // Lower bound inclusive, upper exclusive: 0.095 s passes, 0.110 s does not.
                    // Out-of-window timing is a WARNING, not a FAIL.
                    if (dTpackettiming >= .077 && dTpackettiming < 0.11)
                        qiResult_5.UpdateTestResult(TestResult.PASS);
                    else
                        qiResult_5.UpdateTestResult(TestResult.WARNING);
                    qiResult_5.UpdateTestDesc(" Time interval (Tpackettiming) of AC signal is " + ModuleHelper.FormatTime(dTpackettiming, Units.SECONDS) + "Limit [77ms ~ 110ms]");
                    testobj.AddTest(qiResult_5);
                }
                else
                {
                    qiResult_5.UpdateTestResult(TestResult.WARNING);
                    qiResult_5.UpdateTestDesc("BSUT could not terminate power.");
                    testobj.AddTest(qiResult_5);
                }
            }
            else
            {
                // Fallback when no PhaseStart phase exists: the attach, Signal Strength and detach
                // pattern is searched in the raw packet list.
                List<QIMsg> packetsList = qIvalidationhelpers[0].qIMsgs;
                List<MsgType> expacket = new List<MsgType> { MsgType.MsgAttach, MsgType.SignalStrength, MsgType.MsgDetach };
                // Returns null when the pattern is absent; test[0], test[1] and test[2] are read
                // as attach, Signal Strength and detach, in request order.
                List<QIMsg> test = ObjComm.objhelper.GetAttachSignalStrengthDetach(packetsList, new List<MsgType> { MsgType.MsgAttach, MsgType.SignalStrength, MsgType.MsgDetach });

                if (test != null)
                {
                    // The ping is judged on a Power_Transfer_Phase here instead of stepping back
                    // from a PhaseStart.
                    PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 2);
                    if (PingPhase != null)
                    {
                        m_ObjComm.objhelper.ValidatepingPhase(qiResult_0, PingPhase);

                        testobj.AddTest(qiResult_0);

                        objtesterSignalStrengthMsg = test[0];

                        objdutSignalStrengthMsg = test[1];

                        if (objdutSignalStrengthMsg != null)
                            qiResult_2.UpdateTestResult(TestResult.PASS);
                        else
                        {
                            qiResult_2.UpdateTestResult(TestResult.FAIL);
                            qiResult_2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                        }
                        // Here the preamble is checked on the power transfer phase itself;
                        // identification and Tstart are not checked in this branch.
                        m_ObjComm.objhelper.ValidatePreamble(qiResult_1, PingPhase, 11);
                        testobj.AddTest(qiResult_1);
                        testobj.AddTest(qiResult_2);
                        PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Ping_Phase, PingPhase.index, 0);
                        if (PingPhase != null)
                        {
                            datarate = test[2];
                            double dTpackettiming = 0;
                            if (ModuleHelper.IsManualMode)
                                dTpackettiming = Tpackettiming;
                            else
                                dTpackettiming = ObjComm.objhelper.Get50perStabletime(objtesterSignalStrengthMsg, datarate);
                            if (dTpackettiming >= .077 && dTpackettiming < 0.11)
                                qiResult_5.UpdateTestResult(TestResult.PASS);
                            else
                                qiResult_5.UpdateTestResult(TestResult.WARNING);
                            // Also reports when the attach message started, so the measurement can
                            // be found in the trace.
                            qiResult_5.UpdateTestDesc(" Time interval (Tpackettiming) of AC signal is " + ModuleHelper.FormatTime(dTpackettiming, Units.SECONDS) + "Limit [77ms ~ 110ms],Measured at " + ModuleHelper.FormatTime(objtesterSignalStrengthMsg.dStartTime , Units.SECONDS));
                            testobj.AddTest(qiResult_5);
                        }
                        else
                        {
                            qiResult_5.UpdateTestResult(TestResult.WARNING);
                            qiResult_5.UpdateTestDesc("BSUT could not terminate power.");
                            testobj.AddTest(qiResult_5);
                        }
                    }
                    else
                    {
                        // Without a power transfer phase, only 1.a is reported, as FAIL, and the
                        // method returns early.
                        qiResult_0.UpdateTestResult(TestResult.FAIL);
                        qiResult_0.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run");
                        testobj.AddTest(qiResult_0);
                        return fReturn;
                    }
                }
                else
                {
                    // The attach, Signal Strength, detach pattern was not found, so only 1.a is
                    // reported, as FAIL.
                    qiResult_0.UpdateTestDesc("No Proper Digital ping from the DUT,Verify the setup and re-run");
                    qiResult_0.UpdateTestResult(TestResult.FAIL);
                    testobj.AddTest(qiResult_0);
                }
            }
            return fReturn;
        }
        /// <summary>
        /// Builds the prompt used by waitforvalidMsgs during automatic capture: one expected Signal
        /// Strength message, with texts for received and not-yet-received. A new object is created
        /// on each call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMsgList = new List<StatusMessageElement>();

            StatusMessageElement _statusmsg = new StatusMessageElement(MsgType.SignalStrength, false, 1);
            _statusmsg.strReceivedExpData = "Tester sent Signal Strength message.";
            _statusmsg.strNotreceivedExpData = "Tester yet to send Signal Strength message, please adjust the coil !";
            _StatusMsgList.Add(_statusmsg);

            StatusMessage _StatusObj = new StatusMessage(_StatusMsgList, 3);
            return _StatusObj;
        }
    }
}
