/*
 * Runs a tester session that sends a specific-request packet with a fixed first data byte of 0xF0
 * and one random byte. It then checks the capture for that packet sent right after a configuration
 * packet, and for its reply. ExecuteTestcase sends the request, waits up to a minute for the
 * expected transmit packet, and stores the capture as one validation helper. ValidateTest reads
 * the first helper and records two sub-results in the test result object. Both methods return
 * false in every path, so the outcome is read only from that result object.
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

    class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_009 : iTestCase {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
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
        /// Gets the comm object from GetTesterCommCfgObject and starts an empty capture list.
        /// ExecuteTestcase must add to this list before ValidateTest has anything to check.
        /// </summary>
        public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_009() {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase() {
            bool success = false;
            //Step 1:
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test skips straight to Stop_Service, so the service is always stopped.
            if (testCase.TestResultObject.m_IsSelected) {
                List<byte> LcfgReq = new List<byte>();
                // The request is the SRQ encoding, then 0xF0, then one random byte. Only the 0xF0
                // byte is checked later, so the random byte never affects the verdict.
                LcfgReq = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                LcfgReq.Add(0xF0);
                LcfgReq.Add(ObjComm.objhelper.getrandomData(1)[0]);
                ObjComm.StartTestCase_V_1_3(9, CoilType.BPD220, SectionID.S07_I2C_SLAVE_INCOMING, false, true, LcfgReq, false, -1, true);
                // Prompts the operator to remove the object from MCoil, pauses, then prompts a
                // load change on BPD220.
                ObjComm.Pol_UserInteractions(TestAction.RemoveObject, CoilType.MCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ChangeLoadOnPTx, CoilType.BPD220);
                // Waits for the message described by AddStatusMsgs, for at most one minute. The
                // capture is taken even when the wait ran out.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // One helper per run. ValidateTest uses only the first.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.BPD220));
            }
            //Step 1
            //Stop_PTx_EPT_ServicePktTesting
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return success;
        }
        /// <summary>
        /// In manual mode nothing is recorded and false is returned. An empty capture list records
        /// TEST_EXECPTION with a re-run message.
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
        /// Picks the earliest transmit packet, in capture order, whose decoded type is 0xF0 and
        /// that is preceded by an outgoing CableAndConfig message. Sub-result 1 covers the packet
        /// and sub-result 2 covers the reply. With no such packet, only sub-result 1 is added,
        /// marked TEST_EXECPTION.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper) {
            bool success = false;
            try {
                QITestResult qITestResult_FirstCond = new QITestResult("TD_8_3_9 : Verify Specific Request/Prop packet", 1);
                QITestResult qITestResult_SecondCond = new QITestResult("TD_8_3_9 : Verify the Response of Specific Request/Prop packet", 2);
                QIMsg GottenMsg = null;
                var requiredMsg = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.TXPacket);
                foreach (var i in requiredMsg) {
                    QIMsgElement packetTxType = ObjComm.objhelper.GetQIdecodedElement(i.iMsgElements, MsgDecodedEnum.TX_PACKET_TYPE);
                    if (packetTxType.DecodedVal == 0xF0) {
                        // Looks backwards from this packet's index for an outgoing CableAndConfig
                        // message. A packet without one is passed over and the loop continues.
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
                    if (packetTxType.DecodedVal == 0xF0) {
                        qITestResult_FirstCond.UpdateTestResult(TestResult.PASS);
                        // Writes the field in hex. For example, an integer ParamValue of 240
                        // appears as 0xF0.
                        qITestResult_FirstCond.UpdateTestDesc("Tester sent SRQ/prop data packet with request field as 0x" + packetTxType.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(GottenMsg.dStartTime, Units.SEC_MICRO));
                    }
                    else {
                        qITestResult_FirstCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                        qITestResult_FirstCond.UpdateTestDesc("Tester unable to send SRQ/prop data packet");
                    }
                    // Ties sub-result 1 to the packet's global index and timing so the result can
                    // be located in the capture.
                    ModuleHelper.Map_TestResult_Index_Timing(qITestResult_FirstCond, GottenMsg.GlobalPktIndex, GottenMsg.dStartTime, GottenMsg.dStopTime);
                    QIMsg previousmessage = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CableAndConfig, MsgCategory.Outgoing, (int)ReceivedPingErrorResponse.ANY, GottenMsg.iMsgInd);
                    if (previousmessage.msgType == MsgType.CableAndConfig)
                        qITestResult_FirstCond.UpdateTestDesc("SRQ/prop data packet is sent next immediate to CFG/ep packet");
                    else
                        qITestResult_FirstCond.UpdateTestDesc("SRQ/prop data packet is not sent next immediate to CFG/ep packet");
                    qITest.AddTest(qITestResult_FirstCond);
                    //Second Condition
                    if (GottenMsg != null) {
                        // Finds the reply to the chosen packet through the RX_DATA decoding. A
                        // null here leads to TEST_EXECPTION below.
                        QIMsg responseMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, GottenMsg, MsgDecodedEnum.RX_DATA);
                        if (responseMsg != null) {
                            // ACK passes. NAK, NULL or NONE fail. Any other reply type is
                            // TEST_EXECPTION. For example, an ACK reply gives PASS with the text
                            // "Response for SRQ/prop packet is ACK".
                            if (responseMsg.msgType == MsgType.ACK)
                                qITestResult_SecondCond.UpdateTestResult(TestResult.PASS);
                            else if (responseMsg.msgType == MsgType.NAK || responseMsg.msgType == MsgType.NULL || responseMsg.msgType == MsgType.NONE)
                                qITestResult_SecondCond.UpdateTestResult(TestResult.FAIL);
                            else
                                qITestResult_SecondCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                            qITestResult_SecondCond.UpdateTestDesc("Response for SRQ/prop packet is " + responseMsg.msgType.ToString());
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult_SecondCond, responseMsg.GlobalPktIndex, responseMsg.dStartTime, responseMsg.dStopTime);
                        }
                        else {
                            qITestResult_SecondCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                            qITestResult_SecondCond.UpdateTestDesc("No response was generated for SRQ/prop packet, verify the setup and rerun");
                        }
                    }
                    else {
                        qITestResult_SecondCond.UpdateTestDesc("Tester unable to send SRQ/prop packet ,Verify the setup and rerun");
                        qITestResult_SecondCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                    }
                    qITest.AddTest(qITestResult_SecondCond);
                }
                else {
                    qITestResult_FirstCond.UpdateTestDesc("Tester unable to send SRQ/prop data packet next immediate to CFG/ep packet, Verfy the setup and rerun.");
                    qITestResult_FirstCond.UpdateTestResult(TestResult.TEST_EXECPTION);
                    qITest.AddTest(qITestResult_FirstCond);
                }
            }
            catch (Exception e) {
                // Exceptions are only logged. Sub-results added before the throw stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + "  --> ValidateTest()" + e);
            }
            return success;
        }
        /// <summary>
        /// Builds the wait condition for ExecuteTestcase: one transmit packet decoded with
        /// MfrSpecificRequestReply. The two texts are shown to the operator while the packet is
        /// seen or still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs() {
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            StatusMessageElement SRQMsgs = new StatusMessageElement(MsgType.TXPacket, false, 1, MsgDecodedEnum.MfrSpecificRequestReply);
            SRQMsgs.strReceivedExpData = "Tester sent SRQ/Prop data packet.";
            SRQMsgs.strNotreceivedExpData = "Tester yet to send SRQ/Prop data packet, please adjust the coil!";
            list.Add(SRQMsgs);
            StatusMessage message = new StatusMessage(list);
            return message;
        }
    }
}
