/*
 * Runs one tester-side compliance case on the QiStaticLoadCoil_5W coil, in which the tester sends
 * ADT/1o packets during power transfer, and then grades the captured traffic. ExecuteTestcase
 * starts the service and the V1.3 test with a message payload. It then restarts the coil, waits on
 * the status messages that AddStatusMsgs lists, and stores the capture as a QIvalidationhelper.
 * ValidateTest grades the first stored capture, adding sub-results for the power transfer phase,
 * the ADT packet, and four rounds of the RP, CE, ADT sequence with the BSUT reply to each. Both
 * steps share the ObjComm instance, so ExecuteTestcase must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    ///TD_8_4_3_Verify_BSUT_Complies_With_ADT_Packet_EPP
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_010 : QiDataModel.QITestCases.iTestCase
    {
        /// <summary>
        /// Tester communication and parsing helper used by both execution and validation; set in
        /// the constructor and replaceable through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the captured runs: each selected ExecuteTestcase appends one entry, but
        /// ValidateTest grades only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Replaced on each selected run by the bytes UpdatePayload returns.
        /// </summary>
        private List<byte> payload = new List<byte>();
        /// <summary>
        /// Starts with an empty capture list, so ValidateTest sees a count of zero until
        /// ExecuteTestcase has stored a capture.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #region iTestCase Members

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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Starts the service, captures only when the test is selected, and stops the service in
        /// both cases; pass or fail is decided later by ValidateTest, not by the value returned
        /// here.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;

            ObjComm.Start_Service(testCase.TestId, null, false, 95);//PTX_CPX_POW TEST
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The message payload is the byte 0x17 followed by the bytes UpdatePayload builds
                // for that same byte, so it is one byte longer than payload.
                payload = ObjComm.objhelper.UpdatePayload(0x17);
                List<byte> messagePayload = new List<byte>() {0x17 };
                messagePayload.AddRange(payload);
               
                // The same coil type starts the test, restarts the coil and tags the stored
                // capture, so these three uses must change together.
                CoilType coilType = CoilType.QiStaticLoadCoil_5W;
                ObjComm.StartTestCase_V_1_3(3, coilType, SectionID.IndividualTestSections, true, true, messagePayload);

                // The coil is stopped with no load, paused with WaitFor(500) and started again
                // after the test has begun and before the wait, so the awaited messages come from
                // the restarted session.
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.NoLoad, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Start, coilType, true, true);

                // The wait uses the list from AddStatusMsgs and the two-minute delay parameter;
                // the capture below is taken from Getupdatedmsgs afterwards, with no check here on
                // how the wait ended.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return result;
        }

        /// <summary>
        /// In manual mode nothing is updated and false is returned. Otherwise the first stored
        /// capture is graded, or, when ExecuteTestcase stored nothing (for example because the test
        /// was not selected), the whole test fails with a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if(!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Re-applies the result object's own current TestResult once the overload has
                    // added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
                  
            }
            return result;
        }
        /// <summary>
        /// Decides the sub-results in order and adds each to qITest when decided, so a failed gate
        /// leaves the later sub-results out. An exception is logged under the test id, and the
        /// sub-results added before it stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                #region Tests

                QITestResult verifyPowerTransferPhase = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult verifyADT1oPacket = new QITestResult("TD_8_4_3 : Verify ADT/1o Packet", 2);
                QITestResult verifyInsertedPacketSequence = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult verifyResponseOfPacket = new QITestResult("TD_8_4_3 : Verify Response of ADT/1o Packet", 4);
                #endregion


                // First gate: a power transfer phase containing an ADT_ApproxDistance message.
                // Without one, only a failed phase result is recorded.
                QIPhaseControl PowerPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_ApproxDistance, -1, MsgDecodedEnum.Approx_Distance_Value);

                if (PowerPhase != null)
                {
                    // The phase found above is replaced by the one GetMaxPhaseMsgs picks for the
                    // same phase and message type; every later search uses this phase.
                    PowerPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_ApproxDistance);
                    verifyPowerTransferPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(verifyPowerTransferPhase);
                    // Second gate: an ADT_ApproxDistance packet matching 0x01 in that phase, whose
                    // packet index and timing are attached to the result.
                    QIMsg ADT_1o_Packet = ObjComm.objhelper.GetExpectedPacketfromPhase(PowerPhase, MsgType.ADT_ApproxDistance, 0x01);
                    if (ADT_1o_Packet != null)
                    {
                        verifyADT1oPacket.UpdateTestResult(TestResult.PASS);
                        verifyADT1oPacket.UpdateTestDesc("Tester sent ADT/1o packet at " + ModuleHelper.FormatTime(ADT_1o_Packet.dStartTime, Units.uSEC));
                        ModuleHelper.Map_TestResult_Index_Timing(verifyADT1oPacket, ADT_1o_Packet.GlobalPktIndex, ADT_1o_Packet.dStartTime, ADT_1o_Packet.dStopTime);
                        qITest.AddTest(verifyADT1oPacket);
                        // Each round expects three messages in this order: RP, CE, then ADT.
                        List<MsgType> expectedMsgsFlow = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_ApproxDistance };
                        List<MsgType> actualMsgsFlow = null;

                        // Four rounds, i = 0 to 3, each add one sequence result and one response
                        // result, so reaching this loop adds eight sub-results. i + 1 gives the
                        // ordinal in the names; i = 0 gives the first.
                        for (int i = 0; i < 4; i++)
                        {
                            // i selects which occurrence of the sequence is sought; actualMsgsFlow
                            // receives the flow the helper reports and is checked below.
                            List<QIMsg> getMsgSeq = ObjComm.objhelper.GetQImsgSequencefromList(PowerPhase.qIMsgs, expectedMsgsFlow, out actualMsgsFlow, i, true);

                            verifyInsertedPacketSequence = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            verifyResponseOfPacket = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/1o Packet", 4);

                            // A null sequence gives null from ?.Count, which is not equal to 3, so
                            // it goes to the failure branch like a short one and fails both
                            // results of the round.
                            if (getMsgSeq?.Count == expectedMsgsFlow.Count)
                            {

                                // The RP packet must report a received power level of 0; any other
                                // level fails, and its decoded value goes into the description.
                                if (getMsgSeq[0].msgType == MsgType.ReceivedPower)
                                {
                                    QIMsgElement ExpectedMsg = ObjComm.objhelper.GetQIdecodedElement(getMsgSeq[0].iMsgElements, MsgDecodedEnum.Received_Power_Level);
                                    ModuleHelper.Map_TestResult_Index_Timing(verifyInsertedPacketSequence, getMsgSeq[0].GlobalPktIndex, getMsgSeq[0].dStartTime, getMsgSeq[0].dStopTime);
                                    if (ExpectedMsg.ParamValue == 0)
                                    {
                                        verifyInsertedPacketSequence.UpdateTestResult(TestResult.PASS);
                                        verifyInsertedPacketSequence.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(getMsgSeq.First().dStartTime, Units.uSEC));
                                    }
                                    else
                                    {
                                        verifyInsertedPacketSequence.UpdateTestResult(TestResult.FAIL);
                                        verifyInsertedPacketSequence.UpdateTestDesc("Tester sent RP/" + ExpectedMsg.DecodedVal + " in the sequence, at " + ModuleHelper.FormatTime(getMsgSeq.First().dStartTime, Units.uSEC));
                                    }

                                }
                                // More than one entry in actualMsgsFlow fails the sequence.
                                // Otherwise it passes and is mapped to the first packet of the
                                // sequence.
                                if (actualMsgsFlow.Count > 1)
                                {
                                    verifyInsertedPacketSequence.UpdateTestResult(TestResult.FAIL);
                                    verifyInsertedPacketSequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/1o");
                                }
                                else
                                {
                                    verifyInsertedPacketSequence.UpdateTestResult(TestResult.PASS);
                                    verifyInsertedPacketSequence.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/1o at " + ModuleHelper.FormatTime(getMsgSeq.First().dStartTime, Units.uSEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(verifyInsertedPacketSequence, getMsgSeq.First().GlobalPktIndex, getMsgSeq.First().dStartTime, getMsgSeq.First().dStopTime);
                                }

                                // The ADT packet of this round is the one whose reply is sought;
                                // GetQImessageResponse looks for it across the whole phase, not
                                // only the three-message sequence.
                                QIMsg ADTResponse = getMsgSeq.Find(x => x.msgType == MsgType.ADT_ApproxDistance);
                                if (ADTResponse != null)
                                {
                                    QIMsg expmsg;
                                    expmsg = ObjComm.objhelper.GetQImessageResponse(PowerPhase.qIMsgs, ADTResponse, MsgDecodedEnum.Approx_Distance_Value);
                                    if (expmsg != null)
                                    {
                                        // ACK or NOT passes, and NAK or NAKP gives ERROR. Any
                                        // other reply type sets no result but still writes the
                                        // description and timing.
                                        if (expmsg.msgType == MsgType.ACK || expmsg.msgType == MsgType.NOT)
                                            verifyResponseOfPacket.UpdateTestResult(TestResult.PASS);
                                        else if (expmsg.msgType == MsgType.NAK || expmsg.msgType == MsgType.NAKP)
                                            verifyResponseOfPacket.UpdateTestResult(TestResult.ERROR);
                                        verifyResponseOfPacket.UpdateTestDesc("BSUT generated " + expmsg.msgType.ToString() + " response for ADT/1o packetat at" + ModuleHelper.FormatTime(expmsg.dStartTime, Units.uSEC));
                                        ModuleHelper.Map_TestResult_Index_Timing(verifyResponseOfPacket, expmsg.GlobalPktIndex, expmsg.dStartTime, expmsg.dStopTime);

                                    }
                                    else
                                    {
                                        // With no reply found, the response fails and is timed at
                                        // the round's ADT packet.
                                        verifyResponseOfPacket.UpdateTestResult(TestResult.FAIL);
                                        verifyResponseOfPacket.UpdateTestDesc("No Response is observed for ADT packet at " + ModuleHelper.FormatTime(ADTResponse.dStartTime, Units.uSEC));
                                    }
                                }
                            }
                            else
                            {
                                verifyInsertedPacketSequence.UpdateTestResult(TestResult.FAIL);
                                verifyInsertedPacketSequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/1o for " + ModuleHelper.nthDescription(i + 1) + " time.");
                                verifyResponseOfPacket.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(verifyInsertedPacketSequence);
                            qITest.AddTest(verifyResponseOfPacket);
                        }
                    }
                    else
                    {
                        verifyADT1oPacket.UpdateTestResult(TestResult.FAIL);
                        verifyADT1oPacket.UpdateTestDesc("Tester unable to send ADT/1o data packet.");
                        qITest.AddTest(verifyADT1oPacket);
                    }
                }
                else
                {
                    verifyPowerTransferPhase.UpdateTestResult(TestResult.FAIL);
                    verifyPowerTransferPhase.UpdateTestDesc("Tester unable to send ADT/1o data packet.");
                    qITest.AddTest(verifyPowerTransferPhase);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    testCase.TestId + "--> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Lists the two messages the wait in ExecuteTestcase watches for, numbered 1 and 2, each
        /// with text for its seen and not-seen states: a ControlError showing communication is up,
        /// then an ADT_ApproxDistance packet. The 2 given to StatusMessage equals the number of
        /// elements listed.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> messageElement = new List<StatusMessageElement>();

            StatusMessageElement CommEstablished = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Approx_Distance_Value);
            CommEstablished.strReceivedExpData = "Tester establishes Communication with BSUT.";
            CommEstablished.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            messageElement.Add(CommEstablished);

            StatusMessageElement NegPowerControl = new StatusMessageElement(MsgType.ADT_ApproxDistance, false, 2, MsgDecodedEnum.Approx_Distance_Value);
            NegPowerControl.strReceivedExpData = "Tester sent ADT/1o data packet.";
            NegPowerControl.strNotreceivedExpData = "Tester yet to send ADT/1o, please adjust the coil!";
            messageElement.Add(NegPowerControl);

            StatusMessage statmessage = new StatusMessage(messageElement, 2);
            return statmessage;
        }
        #endregion
    }
}
