/*
 * Runs one scripted tester session that sends a specific-request packet and then checks, from the
 * captured traffic, that the packet went out right after a configuration packet and got an
 * acknowledgement. ExecuteTestcase builds the request from the SRQ encoding plus two random bytes,
 * kept in the payload field, and drives the session until the expected transmit packet is seen or
 * a minute passes. The captured messages are stored as one validation helper. ValidateTest reads
 * that helper and the first random byte, so it must run on the same instance after
 * ExecuteTestcase. The outcome goes into the test result object as two sub-results, and both
 * methods return false in every path.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3 {
    /*******************************************************************************
  * TestId               :		TD_8_3_9
  * ValidationType       :		DM
  * TestDescription      :		VerifyUsageOfSpecificRequestPkt_TPR
  * TestGroup            :		TPR
  * SectionId            :		S07 - I2C Slave Incoming Communication
  * SubSectionId         :		
  * Category             :		Piggyback
  * Phase                :		PostPv2
  * AutoExecution        :		Y
  * Validation           :		M
  * FwmSupportRequired   :		Y
  ******************************************************************************/

    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_008 : iTestCase {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the two random bytes appended to the request. ValidateTest matches packets against
        /// payload[0], so until ExecuteTestcase has run this list is empty, the index throws, and
        /// the catch block only logs it.
        /// </summary>
        private List<byte> payload = new List<byte>();
        public TestCaseDetails testCase {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Takes the comm object from GetTesterCommCfgObject rather than creating one, and starts
        /// with an empty capture list that ExecuteTestcase fills.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_008() {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase() {
            bool success = false;
            //Step 1:
            ObjComm.Start_Service(testCase.TestId.ToString());
            // Skipped test cases still reach Stop_Service below, so the service is stopped in both
            // cases.
            if (testCase.TestResultObject.m_IsSelected) {
                List<byte> LcfgReq = new List<byte>();
                // The request is the SRQ encoding followed by the random bytes. For example, with
                // random bytes 0x3A 0x7C the request ends in 0x3A 0x7C, and validation later looks
                // for a transmit packet whose decoded type is 0x3A.
                LcfgReq = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                payload = ObjComm.objhelper.getrandomData(2);
                LcfgReq.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(9, CoilType.BPD220, SectionID.S07_I2C_SLAVE_INCOMING, false, true, LcfgReq, false, -1, true);
                // The operator is asked to remove the object from MCoil, then after a pause to
                // change the load on BPD220. The order is fixed by these calls.
                ObjComm.Pol_UserInteractions(TestAction.RemoveObject, CoilType.MCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ChangeLoadOnPTx, CoilType.BPD220);
                // Blocks until the message described by AddStatusMsgs is seen or the one-minute
                // limit runs out. Either way, whatever was captured is taken next.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only one helper is added per run, and ValidateTest reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPD220));
            }
            //Step 1
            //Stop_PTx_EPT_ServicePktTesting
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return success;
        }
        /// <summary>
        /// In manual mode nothing is written and false is returned. With no capture the result
        /// becomes TEST_EXECPTION with a re-run hint.
        /// </summary>
        public bool ValidateTest() {
            bool success = false;
            if (!ModuleHelper.IsManualMode) {
                if (qIvalidationhelpers.Count > 0) {
                    success = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back to UpdateTestResult after
                    // the overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_EXECPTION);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return success;
        }
        /// <summary>
        /// Finds the first captured transmit packet whose decoded type equals payload[0] and that
        /// has an outgoing CableAndConfig message before it. It then adds sub-result 1 for the
        /// packet and sub-result 2 for its response to qITest. If no packet qualifies, only
        /// sub-result 1 is added, as TEST_EXECPTION.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper) {
            bool success = false;
            try {
                QITestResult qITestResult_FirstCond = new QITestResult("TD_8_3_9 : Verify Specific Request packet", 1);
                QITestResult qITestResult_SecondCond = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request packet", 2);
                QIMsg GottenMsg = null;
                // FindAll keeps list order, so the loop below picks the earliest qualifying packet
                // in capture order and stops at the first one.
                var requiredMsg = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.TXPacket);
                foreach (var i in requiredMsg) {
                    QIMsgElement packetTxType = ObjComm.objhelper.GetQIdecodedElement(i.iMsgElements, MsgDecodedEnum.TX_PACKET_TYPE);
                    if (packetTxType.DecodedVal == payload[0]) {
                        // Searches backwards from this packet's index for an outgoing
                        // CableAndConfig message. The packet is accepted only if one is found.
                        QIMsg prevMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CableAndConfig, MsgCategory.Outgoing, (int)ReceivedPingErrorResponse.ANY, i.iMsgInd);
                        if (prevMsg != null && prevMsg.msgType == MsgType.CableAndConfig) {
                            GottenMsg = i;
                            break;
                        }
                    }
                }

                if (GottenMsg != null) {
                    //First Condition
                    QIMsgElement packetTxType = ObjComm.objhelper.GetQIdecodedElement(GottenMsg.iMsgElements, MsgDecodedEnum.TX_PACKET_TYPE);
                    if (packetTxType.DecodedVal == payload[0]) {
                        qITestResult_FirstCond.UpdateTestResult(TestResult.PASS);
                        qITestResult_FirstCond.UpdateTestDesc("Tester sent SRQ data packet with request field as " + packetTxType.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(GottenMsg.dStartTime, Units.SEC_MICRO));
                    }
                    else {
                        qITestResult_FirstCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                        qITestResult_FirstCond.UpdateTestDesc("Tester unable to send SRQ data packet");
                    }
                    // Ties sub-result 1 to the packet's global index and start and stop times.
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_FirstCond, GottenMsg.GlobalPktIndex, GottenMsg.dStartTime, GottenMsg.dStopTime);
                    QIMsg previousmessage = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CableAndConfig, MsgCategory.Outgoing, (int)ReceivedPingErrorResponse.ANY, GottenMsg.iMsgInd);
                    if (previousmessage.msgType == MsgType.CableAndConfig)
                        qITestResult_FirstCond.UpdateTestDesc("SRQ data packet is sent next immediate to CFG/ep packet");
                    else
                        qITestResult_FirstCond.UpdateTestDesc("SRQ data packet is not sent next immediate to CFG/ep packet");
                    qITest.AddTest(qITestResult_FirstCond);
                    //Second Condition
                    if (GottenMsg != null) {
                        // Looks up the message answering the chosen packet, using the RX_DATA
                        // decoding.
                        QIMsg responseMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GottenMsg, MsgDecodedEnum.RX_DATA);
                        if (responseMsg != null) {
                            // ACK gives PASS. NAK, NULL or NONE give FAIL. Any other type gives
                            // TEST_EXECPTION. For example, a NAK reply sets FAIL and the text
                            // "Response for SRQ packet is NAK".
                            if (responseMsg.msgType == MsgType.ACK)
                                qITestResult_SecondCond.UpdateTestResult(TestResult.PASS);
                            else if (responseMsg.msgType == MsgType.NAK || responseMsg.msgType == MsgType.NULL || responseMsg.msgType == MsgType.NONE)
                                qITestResult_SecondCond.UpdateTestResult(TestResult.FAIL);
                            else
                                qITestResult_SecondCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                            qITestResult_SecondCond.UpdateTestDesc("Response for SRQ packet is " + responseMsg.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult_SecondCond, responseMsg.GlobalPktIndex, responseMsg.dStartTime, responseMsg.dStopTime);
                        }
                        else {
                            qITestResult_SecondCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                            qITestResult_SecondCond.UpdateTestDesc("No response was generated for SRQ packet, verify the setup and rerun");
                        }
                    }
                    else {
                        qITestResult_SecondCond.UpdateTestDesc("Tester unable to send SRQ packet ,Verify the setup and rerun");
                        qITestResult_SecondCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                    }
                    qITest.AddTest(qITestResult_SecondCond);
                }
                else {
                    qITestResult_FirstCond.UpdateTestDesc("Tester unable to send SRQ data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    qITestResult_FirstCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                    qITest.AddTest(qITestResult_FirstCond);
                }
            }
            catch (Exception e) {
                // Any exception ends validation here. Sub-results already added to qITest stay,
                // and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " --> ValidateTest()" + e);
            }
            return success;
        }
        /// <summary>
        /// Describes the one message waitforvalidMsgs waits for: a transmit packet decoded with
        /// RX_DATA. It also holds the texts shown to the operator while that packet is seen or
        /// still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs() {
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            StatusMessageElement SRQMsgs = new StatusMessageElement(MsgType.TXPacket, false, 1, MsgDecodedEnum.RX_DATA);
            SRQMsgs.strReceivedExpData = "Tester sent SRQ data packet.";
            SRQMsgs.strNotreceivedExpData = "Tester yet to send SRQ data packet, please adjust the coil!";
            list.Add(SRQMsgs);
            StatusMessage message = new StatusMessage(list);
            return message;
        }
    }
}
