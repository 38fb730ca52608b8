/*
 * Runs one tester-side compliance case on the QiStaticLoadCoil_5W coil, in which the tester sends
 * ADT/2e packets during power transfer, and then grades the capture. ExecuteTestcase starts the
 * service and the V1.3 test with a payload led by 0x26. It then restarts the coil, waits on the
 * messages from AddStatusMsgs, and stores the capture as a QIvalidationhelper. ValidateTest reads
 * the first stored capture and adds sub-results for the power transfer phase, the ADT_2e packet,
 * and four rounds of the RP, CE, ADT_2e sequence with the BSUT reply to each. Both steps share
 * ObjComm, so ExecuteTestcase has to run first.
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
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_011 : QiDataModel.QITestCases.iTestCase
    {
        /// <summary>
        /// Shared tester communication and parsing helper, obtained in the constructor and
        /// replaceable through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by each selected ExecuteTestcase; only the entry at index 0 is ever
        /// graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Overwritten on each selected run with the bytes UpdatePayload returns.
        /// </summary>
        private List<byte> payload = new List<byte>();
        /// <summary>
        /// The capture list starts empty, so validating before any selected run takes the failure
        /// branch in ValidateTest.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_011()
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
        /// Starts the service, captures only when the test is selected, and stops the service
        /// either way; grading happens later in ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;

            ObjComm.Start_Service(testCase.TestId, null, false, 95);//PTX_CPX_POW TEST
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The list handed to StartTestCase_V_1_3 is 0x26 followed by the bytes
                // UpdatePayload builds for 0x26, one byte longer than payload.
                payload = ObjComm.objhelper.UpdatePayload(0x26);
                List<byte> messagePayload = new List<byte>() {  0x26 };
                messagePayload.AddRange(payload);
                // This coil type is used to start the test, to restart the coil and to tag the
                // capture, so a change must cover all three uses.
                CoilType coilType = CoilType.QiStaticLoadCoil_5W;
                ObjComm.StartTestCase_V_1_3(3, coilType, SectionID.IndividualTestSections, true, true, messagePayload);

                // The stop with no load, the WaitFor(500) pause and the restart on the test coil
                // come after the test starts and before the wait, so the awaited messages come
                // from the restarted session.
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.NoLoad, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Start, coilType, true, true);

                // The wait is given the list from AddStatusMsgs and the two-minute delay
                // parameter. The capture is then taken from Getupdatedmsgs without checking here
                // how the wait ended.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return result;
        }

        /// <summary>
        /// Returns false and touches nothing in manual mode. Otherwise it grades the first capture,
        /// or fails the test with a re-run hint when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Passes the result object's current TestResult back to it after the overload
                    // has added the sub-results.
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
        /// Sub-results are added to qITest as each is decided, so an earlier failed gate leaves the
        /// later ones out. Any exception is logged with the test id, and the sub-results already
        /// added stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                #region Tests

                QITestResult verifyPowerTransferPhase = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult verifyADT2ePacket = new QITestResult("TD_8_4_3 : Verify ADT/2e Packet", 2);
                QITestResult verifyInsertedPacketSequence = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult verifyResponseOfPacket = new QITestResult("TD_8_4_3 : Verify Response of ADT/2e Packet", 4);
                #endregion


                // First gate: a power transfer phase holding an ADT_2e message. Without one, only
                // a failed phase result is added.
                QIPhaseControl PowerPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_2e, -1, MsgDecodedEnum.Approx_Distance_Value);

                if (PowerPhase != null)
                {
                    // From here on, every search uses the phase that GetMaxPhaseMsgs picks for the
                    // same phase and message type.
                    PowerPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_2e);
                    verifyPowerTransferPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(verifyPowerTransferPhase);
                    // Second gate: an ADT_2e packet matching 0x01 in that phase. Its index and
                    // timing are mapped onto the result.
                    QIMsg ADT_1o_Packet = ObjComm.objhelper.GetExpectedPacketfromPhase(PowerPhase, MsgType.ADT_2e, 0x01);
                    if (ADT_1o_Packet != null)
                    {
                        verifyADT2ePacket.UpdateTestResult(TestResult.PASS);
                        verifyADT2ePacket.UpdateTestDesc("Tester sent ADT/2e packet at " + ModuleHelper.FormatTime(ADT_1o_Packet.dStartTime, Units.uSEC));
                        ModuleHelper.Map_TestResult_Index_Timing(verifyADT2ePacket, ADT_1o_Packet.GlobalPktIndex, ADT_1o_Packet.dStartTime, ADT_1o_Packet.dStopTime);
                        qITest.AddTest(verifyADT2ePacket);
                        // A round expects exactly three messages in this order: RP, CE, then
                        // ADT_2e.
                        List<MsgType> expectedMsgsFlow = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_2e };
                        List<MsgType> actualMsgsFlow = null;

                        // The loop runs for i = 0 to 3 and adds two results per round, eight in
                        // all. i + 1 is the ordinal used in the names; i = 3 gives the fourth.
                        for (int i = 0; i < 4; i++)
                        {
                            // i picks which occurrence of the sequence to find; actualMsgsFlow is
                            // filled by the helper and tested below.
                            List<QIMsg> getMsgSeq = ObjComm.objhelper.GetQImsgSequencefromList(PowerPhase.qIMsgs, expectedMsgsFlow, out actualMsgsFlow, i, true);

                            verifyInsertedPacketSequence = new QITestResult("TD_8_4_3 : Verify  " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            verifyResponseOfPacket = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/2e Packet", 4);

                            // A null result makes ?.Count null, which is not equal to 3, so null
                            // and short sequences both fail the round's two results in the else
                            // branch.
                            if (getMsgSeq?.Count == expectedMsgsFlow.Count)
                            {

                                // The RP packet passes only with a received power level of 0;
                                // otherwise the decoded value is reported in a failed result.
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
                                // Otherwise it passes and is mapped to the first packet found.
                                if (actualMsgsFlow.Count > 1)
                                {
                                    verifyInsertedPacketSequence.UpdateTestResult(TestResult.FAIL);
                                    verifyInsertedPacketSequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/2e");
                                }
                                else
                                {
                                    verifyInsertedPacketSequence.UpdateTestResult(TestResult.PASS);
                                    verifyInsertedPacketSequence.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/2e at " + ModuleHelper.FormatTime(getMsgSeq.First().dStartTime, Units.uSEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(verifyInsertedPacketSequence, getMsgSeq.First().GlobalPktIndex, getMsgSeq.First().dStartTime, getMsgSeq.First().dStopTime);
                                }

                                // The round's ADT_2e packet is the one whose reply
                                // GetQImessageResponse looks for across the whole phase.
                                QIMsg ADTResponse = getMsgSeq.Find(x => x.msgType == MsgType.ADT_2e);
                                if (ADTResponse != null)
                                {
                                    QIMsg expmsg;
                                    expmsg = ObjComm.objhelper.GetQImessageResponse(PowerPhase.qIMsgs, ADTResponse, MsgDecodedEnum.Approx_Distance_Value);
                                    if (expmsg != null)
                                    {
                                        // ACK or NOT passes, and NAK or NAKP gives ERROR. Other
                                        // reply types set no result, though the description and
                                        // timing are still written.
                                        if (expmsg.msgType == MsgType.ACK || expmsg.msgType == MsgType.NOT)
                                            verifyResponseOfPacket.UpdateTestResult(TestResult.PASS);
                                        else if (expmsg.msgType == MsgType.NAK || expmsg.msgType == MsgType.NAKP)
                                            verifyResponseOfPacket.UpdateTestResult(TestResult.ERROR);
                                        verifyResponseOfPacket.UpdateTestDesc("BSUT generated " + expmsg.msgType.ToString() + " response for ADT/2e packetat at" + ModuleHelper.FormatTime(expmsg.dStartTime, Units.uSEC));
                                        ModuleHelper.Map_TestResult_Index_Timing(verifyResponseOfPacket, expmsg.GlobalPktIndex, expmsg.dStartTime, expmsg.dStopTime);

                                    }
                                    else
                                    {
                                        // With no reply, the response fails and is timed at the
                                        // ADT_2e packet itself.
                                        verifyResponseOfPacket.UpdateTestResult(TestResult.FAIL);
                                        verifyResponseOfPacket.UpdateTestDesc("No Response is observed for ADT/2e packet at " + ModuleHelper.FormatTime(ADTResponse.dStartTime, Units.uSEC));
                                    }
                                }
                            }
                            else
                            {
                                verifyInsertedPacketSequence.UpdateTestResult(TestResult.FAIL);
                                verifyInsertedPacketSequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/2e for " + ModuleHelper.nthDescription(i + 1) + " time.");
                                verifyResponseOfPacket.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(verifyInsertedPacketSequence);
                            qITest.AddTest(verifyResponseOfPacket);
                        }
                    }
                    else
                    {
                        verifyADT2ePacket.UpdateTestResult(TestResult.FAIL);
                        verifyADT2ePacket.UpdateTestDesc("Tester unable to send ADT/2e data packet.");
                        qITest.AddTest(verifyADT2ePacket);
                    }
                }
                else
                {
                    verifyPowerTransferPhase.UpdateTestResult(TestResult.FAIL);
                    verifyPowerTransferPhase.UpdateTestDesc("Tester unable to send ADT/2e data packet.");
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
        /// Gives the wait in ExecuteTestcase its two watched messages, numbered 1 and 2, each with
        /// seen and not-seen text: a ControlError showing communication is up, then an ADT_2e
        /// packet. The 2 given to StatusMessage matches the two elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> messageElement = new List<StatusMessageElement>();

            StatusMessageElement CommEstablished = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Approx_Distance_Value);
            CommEstablished.strReceivedExpData = "Tester establishes Communication with BSUT.";
            CommEstablished.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            messageElement.Add(CommEstablished);

            StatusMessageElement NegPowerControl = new StatusMessageElement(MsgType.ADT_2e, false, 2, MsgDecodedEnum.Approx_Distance_Value);
            NegPowerControl.strReceivedExpData = "Tester sent ADT/2e data packet.";
            NegPowerControl.strNotreceivedExpData = "Tester yet to send ADT/2e, please adjust the coil!";
            messageElement.Add(NegPowerControl);

            StatusMessage statmessage = new StatusMessage(messageElement, 2);
            return statmessage;
        }
        #endregion
    }
}
