/*
 * Drives one tester scenario and grades what was captured. ExecuteTestcase starts the service and
 * attaches, then detaches through Pol_UserInteractions. It then waits either for the operator or
 * for the identification status message built by AddStatusMsgs, and stores the captured messages
 * as one QIvalidationhelper in the shared list. Grading happens in ValidateSubtest1: in manual
 * mode it runs at once if the detach succeeded, and in automated mode ValidateTest calls it later.
 * It walks from the first phase start back to its ping, forward to the identification phase and on
 * to the next ping, adding up to seven items to the Test_11 entry. testCase must be set before
 * ExecuteTestcase, because testObj starts null.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test step that has the tester send a malformed identification packet, then checks the
    /// phases, the bad checksum, the configuration packet, Tstart and Tcommerror. Results are
    /// recorded under Test_11.
    /// </summary>
    public class TD_5_3_3_3_Identification_and_configuration_communication_error : iTestCase
    {
        /// <summary>
        /// Shared tester link used for the start, user interactions, waits and every packet lookup.
        /// The ObjComm property reads and replaces this same field, so assigning it changes what
        /// both the run and the validation use.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Null until the caller assigns testCase. ExecuteTestcase reads testObj.TestId before
        /// anything else, so the assignment must come first.
        /// </summary>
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
        /// Receives one helper per ExecuteTestcase call when entry 0 is selected. The list is never
        /// cleared, so a second run appends behind the first.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_5_3_3_3_Identification_and_configuration_communication_error()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path, and the outcome is written into TestList[0]. With an empty
        /// TestList only the service start and stop happen. Only entry 0 is ever considered.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            ObjComm.Start_Service(testObj.TestId, null, false, 95);
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    string msg_Pick = "Monitor Picoscope application and measure Tcommerror to 50% stable value of BSUT .," + Environment.NewLine + "Update Measured values.";
                    string tMimgMsg = "Updated Measured Tcommerror Time";
                    double Tcommerror = 0;
                    // Runs test case 12, subtest 1, on the transmitter coil. The same coil type is
                    // recorded in the helper below.
                    ObjComm.StartTestCase(12, 1, CoilType.TX_COIL);
                    ObjComm.Pol_UserInteractions(TestAction.AttachTimerStart, CoilType.TX_COIL);
                    ObjComm.WaitFor(500);
                    // The detach result gates the operator prompt, the automated wait and the skip
                    // check. The helper is still captured when it is false.
                    Boolean _UserInteractions = ObjComm.Pol_UserInteractions(TestAction.DetachTimerStart, CoilType.TX_COIL);
                    if (_UserInteractions)
                    {

                        if (ModuleHelper.IsManualMode)
                        {                            
                            int Result = (int)FWAppObj.FWHost.ShowMessage(msg_Pick, testObj.TestCaseEnum.ToString());
                        }
                        else
                        {
                            // The automated wait uses the two-minute delay and the identification
                            // packet described by AddStatusMsgs. The manual branch only shows the
                            // instructions.
                            ObjComm.waitforvalidMsgs(10, (int)ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        }
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            // Skip is recorded as NA. ValidateTest later turns NA into Fail in
                            // automated mode rather than grading it.
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.NA);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                        }
                    }      
                    // Captures the messages after the wait. This happens whether or not the detach
                    // succeeded, so automated validation always has an entry.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_11, CoilType.TX_COIL));
                    // Unlike the packet-timing step, manual validation here also requires the
                    // detach interaction to have succeeded.
                    if (ModuleHelper.IsManualMode && _UserInteractions)
                    {
                        QITestResult qIsubtestobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum.Equals(ComplianceSubtestEnum.Test_11));
                        ValidateSubtest1(qIsubtestobj, qIvalidationhelpers[0], Tcommerror);
                    }
                }               
            }
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return functionReturnValue;
        }
        /// <summary>
        /// Grades only in automated mode, because manual runs were graded inside ExecuteTestcase.
        /// It returns false on every path, and an empty helper list fails the whole test case with
        /// a setup hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool functionReturnValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count>0)
                {
                    // Find returns null when no entry is tagged Test_11, so TestList must contain
                    // one.
                    QITestResult qIsubtestobj = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum.Equals(ComplianceSubtestEnum.Test_11));
                    if (qIsubtestobj.TestResult == TestResult.NA)
                        qIsubtestobj.TestResult = TestResult.FAIL;
                    else
                        ValidateSubtest1(qIsubtestobj, qIvalidationhelpers[0]);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Seven subtest results are built. Pass and fail are inverted for the identification
        /// packet: the step passes only when the checksum does not match.
        /// </summary>
        public bool ValidateSubtest1(QITestResult testobj, QIvalidationhelper qiPktdata, double Tcommerror = -1)
        {
            bool fReturn = false;
            //make new subtestresult
            QITestResult qiResult_0 = new QITestResult("5.3.3.3_#11(1.a) : Initiate Tester message at 40mS after BSUT initiate Digital Ping", 1);

            QITestResult qiResult_1 = new QITestResult("5.3.3.3_#11(1.b): 11 bit Preamble checking", 2);

            QITestResult qiResult_2 = new QITestResult("5.3.3.3_#11(1.c): Signal strength packet as first packet", 3);

            QITestResult qiResult_3 = new QITestResult("5.3.3.3_#11(1.d) : Verifying Identification Packet", 4);

            QITestResult qiResult_4 = new QITestResult("5.3.3.3_#11(1.e) : Verifying Configuration Packet", 5);

            QITestResult qiResult_5 = new QITestResult("5.3.3.3_#11(1.f) : Verify Time Tstart", 6);

            QITestResult qiResult_6 = new QITestResult("5.3.3.3_#11(3) : Verify time T_Commerror", 7);



            // Filled from the ping phase's MsgAttach packet. It is the start point of the
            // automated Tcommerror measure.
            QIMsg testerSignalStrengthMsg = null;

            QIMsg dutSignalStrengthMsg = null;

            QIMsg testerIDMsg = null;

            QIMsg datarate = null;
            // The search starts at index 0 of the captured phases. A null result skips every other
            // check, and only item 1, marked Fail, is recorded.
            QIPhaseControl PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PhaseStart, 0, 1);
            if (PingPhase != null)
            {


                // Steps back to the ping phase that precedes the phase start. Its packets supply
                // the signal strength check and the Tcommerror start.
                PingPhase = m_ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Ping_Phase, PingPhase.index);
                //Check for Ping at 40ms
                m_ObjComm.objhelper.ValidatepingPhase(qiResult_0, PingPhase);

                testobj.AddTest(qiResult_0);
                testerSignalStrengthMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.MsgAttach, 1);

                dutSignalStrengthMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.SignalStrength, 1);

                if (dutSignalStrengthMsg != null)
                    qiResult_2.UpdateTestResult(TestResult.PASS);
                else
                {
                    qiResult_2.UpdateTestResult(TestResult.FAIL);
                    qiResult_2.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.");
                }
                // Moves forward to the phase start after the ping. The preamble, identification
                // and configuration packets are all read from it.
                PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.PhaseStart, PingPhase.index, 0);

                m_ObjComm.objhelper.ValidatePreamble(qiResult_1, PingPhase, 11);
                testobj.AddTest(qiResult_1);
                testobj.AddTest(qiResult_2);

                testerIDMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.Identification, 1);
                QIMsg testerConfigMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.Configuration, 1);
                // The result from VerifyIdentificationPacket is overwritten just below by the
                // checksum check, so only the checksum outcome remains.
                m_ObjComm.objhelper.VerifyIdentificationPacket(qiResult_3, testerIDMsg, Bit.IGNORE, Bit.IGNORE, Bit.IGNORE, 0x27);
                //check the checksum
                Byte expc = testerIDMsg != null ? ObjComm.objhelper.CalculateChecksum(testerIDMsg.PktByteList) : (byte)0;
                // A mismatch means the tester did send a malformed packet, which is the expected
                // behaviour and so passes.
                if (testerIDMsg != null && !(expc == testerIDMsg.Checksum))
                    qiResult_3.UpdateTestResult(TestResult.PASS);
                else
                {
                    // When testerIDMsg is absent, expc is 0, but the null test alone sends item 4
                    // to Fail with this text.
                    qiResult_3.UpdateTestResult(TestResult.FAIL);
                    qiResult_3.UpdateTestDesc("Tester fails to set incorrect Checksum in Malformed Identification Packet, verify setup and re-run");
                }
                testobj.AddTest(qiResult_3);
                // The configuration subtest is only added when the packet is present. There is no
                // Failed entry when it is absent.
                if (testerConfigMsg != null)
                {
                    qiResult_4.UpdateTestResult(TestResult.PASS);
                    testobj.AddTest(qiResult_4);
                }
                // Tstart needs both packets for the subtraction. If either is absent, item 6 is
                // not added at all.
                if (testerIDMsg != null && dutSignalStrengthMsg != null)
                {
                    // The Tstart window is 14.75 to 15.25 ms (15 ms ± 0.25 ms). For example,
                    // 0.0151 s passes and 0.0160 s fails.
                    double dTStart = testerIDMsg.dStartheaderTime - dutSignalStrengthMsg.dStopTime;
                    if (dTStart < 0.01475 || dTStart > 0.01525)
                        qiResult_5.UpdateTestResult(TestResult.FAIL);
                    else
                        qiResult_5.UpdateTestResult(TestResult.PASS);
                    qiResult_5.UpdateTestDesc("Measured T_start between Signal Strength to Identification packet is :" + ModuleHelper.FormatTime(dTStart, Units.SECONDS) + " Limit [14.75ms ~ 15.25ms]");
                    testobj.AddTest(qiResult_5);
                }
                // Looks for the next ping phase after the identification phase. Its MsgDetach
                // packet ends the Tcommerror interval.
                PingPhase = m_ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelpers[0].QIPhaseControl, Phase_Type.Ping_Phase, PingPhase.index, 0);
                if (PingPhase != null)
                {
                    datarate = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.MsgDetach, 1);
                    // Manual mode uses the passed value. Automated mode measures from the
                    // MsgAttach packet of the first ping to the MsgDetach packet of this later
                    // ping.
                    double dTcomerror = 0;
                    if (ModuleHelper.IsManualMode)
                        dTcomerror = Tcommerror;
                    else
                        dTcomerror = ObjComm.objhelper.Get50perStabletime(testerSignalStrengthMsg, datarate);
                    // The lower bound is inclusive and the upper bound exclusive: 0.118 s passes
                    // and 0.152 s gives a Warning. Out of range is a Warning, not Failed.
                    if (dTcomerror >= .118 && dTcomerror < 0.152)
                        qiResult_6.UpdateTestResult(TestResult.PASS);
                    else
                        qiResult_6.UpdateTestResult(TestResult.WARNING);
                    qiResult_6.UpdateTestDesc(" Time interval (Tcommerror) of AC signal is " + ModuleHelper.FormatTime(dTcomerror, Units.SECONDS) + "Limit [118ms ~ 152ms]");
                    testobj.AddTest(qiResult_6);
                }
                else
                {
                    // With no later ping phase the power-off time cannot be measured. Item 7 is
                    // then a Warning rather than Fail, like an out-of-window time.
                    qiResult_6.UpdateTestResult(TestResult.WARNING);
                    qiResult_6.UpdateTestDesc("BSUT could not terminate power.");
                    testobj.AddTest(qiResult_6);
                }
            }
            else
            {
                qiResult_0.UpdateTestResult(TestResult.FAIL);
                qiResult_0.UpdateTestDesc("Tester Could not enter into Identificaiton and Configuration Phase, verify setup and re-run");
                testobj.AddTest(qiResult_0);
                return fReturn;
            }

            return fReturn;
        }
        /// <summary>
        /// Status prompt used while waiting: it watches for one identification message from the
        /// tester.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusMsgList = new List<StatusMessageElement>();

            StatusMessageElement _statusmsg = new StatusMessageElement(MsgType.Identification, false, 1);
            _statusmsg.strReceivedExpData = "Tester sent malformed Identification message.";
            _statusmsg.strNotreceivedExpData = "Tester yet to send Identification message, please adjust the coil !";
            _StatusMsgList.Add(_statusmsg);

            StatusMessage _StatusObj = new StatusMessage(_StatusMsgList, 3);
            return _StatusObj;
        }
    }
}
