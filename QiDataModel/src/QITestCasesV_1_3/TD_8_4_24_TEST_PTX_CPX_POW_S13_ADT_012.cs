/*
 * Runs one Qi compliance check for ADT_STK_6 packets and grades it. ExecuteTestcase sets the
 * tester to loop one random-payload packet in response mode, starts the test on COIL_TYPE_6, and
 * restarts polling. It then waits for the status messages from AddStatusMsgs and stores the
 * captured messages as a QIvalidationhelper in qIvalidationhelpers. ValidateTest reads the first
 * stored helper. It checks that the power transfer phase was reached and that the first ADT packet
 * falls in a window after a reason-code message. It also checks the responses to the first five
 * ADT packets and that five responses arrive within 60 seconds. ExecuteTestcase must run before
 * ValidateTest, because the list is empty until then.
 */
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.IO.Ports;
using System;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The three public properties are plain pass-throughs to the private fields below, so the test
    /// runner can swap the comm config, test details or captured data from outside.
    /// </summary>
    class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_012 : QITestCases.iTestCase
    {
        #region Public Properties

        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }

        #endregion

        #region Private Variables

        private QI_TesterCommCfg m_ObjComm = null;

        private TestCaseDetails testObj = null;

        /// <summary>
        /// Filled by ExecuteTestcase with one helper per selected run; ValidateTest reads only
        /// index 0, so any later entries are ignored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion


        #region Public Member Function
        /// <summary>
        /// The list is created here so that ValidateTest's Count check works even when
        /// ExecuteTestcase never added anything.
        /// </summary>
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_012()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool blStatus = false;
            // The service is started before the selection check, and Stop_Service below runs on
            // both paths, so an unselected test still opens and closes the service but captures
            // nothing.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> packets = new List<QiPacket>();
                #region Packet_Setup
                // The single looped packet uses 0x67 both as a constructor argument and as the
                // UpdatePayload input, with no preamble and randomized payload bytes.
                QiPacket packet1 = new QiPacket(3, 0x0, 0x67, 0x00);

                packet1.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x67));
                packet1.PreambleCount = 0;
                packet1.enableRandomPayload = true;
                packets.Add(packet1);
                #endregion
                CoilType coiltobestarted = CoilType.COIL_TYPE_6;

                #region Start_TestSetup
                // Earlier tester state is cleared before the packet list is loaded for looping in
                // RESPONSE_MODE, and the list is loaded before the test case is started.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.RESPONSE_MODE, packets);

                ObjComm.StartTestCase_V_1_3(52, CoilType.COIL_TYPE_6, SectionID.COIL_TYPE_A, true, false, null,false,-1,true,0,false, false);
                #endregion

                #region User_Interactions
                // Polling on COIL_TYPE_1 is stopped, then after a 500 wait it is restarted on
                // coiltobestarted, the same coil later stored on the validation helper.
                ObjComm.Pol_UserInteractions(TestAction.STOP_POLLED, CoilType.COIL_TYPE_1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.START_POLLED, coiltobestarted, true, true);
                #endregion

                #region Getting_dockey_values 

                // Blocks with the status checklist from AddStatusMsgs and the two-minute delay
                // parameter. Whatever Getupdatedmsgs then returns is wrapped and kept for
                // ValidateTest.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coiltobestarted));
                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId);

            return blStatus;
        }
        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise an empty capture list
        /// marks the whole test FAIL with a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool blStatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The sub-results are attached to TestResultObject by the two-argument
                    // overload. The result object's own TestResult is then passed back into
                    // UpdateTestResult.
                    blStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }

            }
            return blStatus;
        }
        /// <summary>
        /// Builds a tree of sub-results in qITest: level 1 for the power transfer phase, level 2
        /// for the first ADT packet and its spacing, level 3 for each ADT response, and level 4 for
        /// the 60-second response window. Each failed precondition adds one FAIL result and skips
        /// the deeper checks.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blStatus = false;
            try
            {
                QITestResult testPowerTransfer = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", (int)QITestLevel.QI_TEST_LEVEL_1);

                QITestResult testAdtPacket = new QITestResult("TD_8_4_24 : Verify ADT/6o packet", (int)QITestLevel.QI_TEST_LEVEL_2);

                QITestResult testAdtResponsePacket = null;                

                QITestResult testAdtResponseTiming = new QITestResult("TD_8_4_24 : Verify ADT/6o response packets timing", (int)QITestLevel.QI_TEST_LEVEL_4);


                // Checks for an SSPT phase holding ADT_STK_6 traffic. If one exists, it is
                // replaced by the GetMaxPhaseMsgs result, whose qIMsgs are used for every
                // phase-local lookup below.
                QIPhaseControl ptxcpxpwrp = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SSPT, 0, 0, MsgType.ADT_STK_6);
                if (ptxcpxpwrp != null)
                {
                    ptxcpxpwrp = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.SSPT, MsgType.ADT_STK_6);
                    testPowerTransfer.UpdateTestResult(TestResult.PASS);

                    qITest.AddTest(testPowerTransfer);

                    // The BST_0xFA31 message with decoded reason code 0 anchors the ADT timing.
                    // Without it, the ADT packet result fails with the RP/0 text.
                    QIMsg rcpReceived = ObjComm.objhelper.GetExpectedQIMessage(ptxcpxpwrp.qIMsgs, MsgType.BST_0xFA31, MsgDecodedEnum.BST_REASON_CODE, 0);

                    if (rcpReceived != null)
                    {


                        // Searches the full capture, not just the phase, for the first outgoing
                        // ADT_STK_6 packet from the anchor's iMsgInd onward.
                        QIMsg adtPacket = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.ADT_STK_6, MsgCategory.OUTGOING_PACKETS, 0, rcpReceived.iMsgInd);
                        if (adtPacket != null)
                        {
                            // Both bounds are strict. With the anchor at 10.0, a packet at 12.3
                            // passes, while packets at exactly 11.0 or 15.0 fail.
                            if (adtPacket.dStartTime < (rcpReceived.dStartTime + 5) && adtPacket.dStartTime > (rcpReceived.dStartTime + 1))
                                testAdtPacket.UpdateTestResult(TestResult.PASS);
                            else
                                testAdtPacket.UpdateTestResult(TestResult.FAIL);
                            testAdtPacket.UpdateTestDesc("ADT/6o packet is sent at " + ModuleHelper.FormatTime(adtPacket.dStartTime) + " Limits[ " + ModuleHelper.FormatTime(rcpReceived.dStartTime + 1) + "~" + ModuleHelper.FormatTime((rcpReceived.dStartTime + 5)) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(testAdtPacket, adtPacket.GlobalPktIndex, adtPacket.dStartTime, adtPacket.dStopTime);
                            qITest.AddTest(testAdtPacket);
                        }
                        else
                        {
                            testAdtPacket.UpdateTestResult(TestResult.FAIL);
                            testAdtPacket.UpdateTestDesc("Tester failed to send ADT/6o data packet.");
                            qITest.AddTest(testAdtPacket);
                        }
                        
                        // Collects ADT_STK_6 packets within the chosen phase only; at least five
                        // are needed for the response checks.
                        List<QIMsg> msgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(ptxcpxpwrp.qIMsgs, MsgType.ADT_STK_6);

                        

                        //check 5 packets are sent by the tester

                        if (msgs.Count >= 5)
                        {
                            #region Response for ADT/6o packet.

                            int ADTCountIndex = 1;
                            // Only the first five packets are graded. The spacing check feeds
                            // testAdtPacket for pairs 0-1 through 3-4, and index 4 is skipped so
                            // msgs[index + 1] stays in range. ADTCountIndex numbers the response
                            // results 1 to 5.
                            for (int index = 0; index < 5; index++)
                            {
                                if(index != 4)
                                ObjComm.objhelper.validateTimingbetweenMsgs(testAdtPacket, msgs[index], msgs[index + 1], 3);

                                testAdtResponsePacket = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/6o packet - {0}", (ADTCountIndex++)), (int)QITestLevel.QI_TEST_LEVEL_3);

                                // Each response is searched in the phase messages. A missing
                                // response gives FAIL, and the description then uses the ADT
                                // packet's own time.
                                QIMsg adtPacketResponse = ObjComm.objhelper.GetQImessageResponse(ptxcpxpwrp.qIMsgs, msgs[index], MsgDecodedEnum.BSR_RESPONSE);
                                if (adtPacketResponse != null)
                                {
                                    // Only response types 0xFFFF and 0xFFE9 count as PASS; any
                                    // other response found is a WARNING, not a FAIL.
                                    if (adtPacketResponse != null && (int)adtPacketResponse.msgType == 0xFFFF || (adtPacketResponse != null && (int)adtPacketResponse.msgType == 0xFFE9))
                                        testAdtResponsePacket.UpdateTestResult(TestResult.PASS);
                                    else
                                        testAdtResponsePacket.UpdateTestResult(TestResult.WARNING);
                                    testAdtResponsePacket.UpdateTestDesc("Response generated for ADT/6o data packet is " + (adtPacketResponse.msgType).ToString() + " at " + ModuleHelper.FormatTime(adtPacketResponse.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(testAdtResponsePacket, adtPacketResponse.GlobalPktIndex, adtPacketResponse.dStartTime, adtPacketResponse.dStopTime);

                                }
                                else
                                {
                                    testAdtResponsePacket.UpdateTestResult(TestResult.FAIL);
                                    testAdtResponsePacket.UpdateTestDesc("No response is generated for ADT/6o data packet at "+ ModuleHelper.FormatTime(msgs[index].dStartTime));                                    

                                }                                
                                qITest.AddTest(testAdtResponsePacket);
                            }

                            List<QIMsg> msgsAdtRep = new List<QIMsg>();
                            // Unlike the graded loop above, this goes over every ADT packet in
                            // msgs and looks up responses in the full capture. Each response found
                            // is collected in packet order.
                            foreach (QIMsg adtsMsg in msgs)
                            {
                                var adtPacketResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, adtsMsg, MsgDecodedEnum.BSR_RESPONSE);
                                if (adtPacketResponse != null)
                                    msgsAdtRep.Add(adtPacketResponse);
                            }
                            //verify 5 response packets are sent within 60 seconds window.
                            if (msgsAdtRep.Count >= 5)
                            {
                                // Uses the first and fifth collected responses. Starts at 20.0 and
                                // 75.5 give 55.5 and add nothing, while 20.0 and 85.0 give 65.0
                                // and add a FAIL. The timing result is added to qITest only when
                                // it fails.
                                if ((msgsAdtRep[4].dStartTime - msgsAdtRep[0].dStartTime) < 60)
                                {

                                }
                                else
                                {
                                    testAdtResponseTiming.UpdateTestDesc("5 responses not received within 60 sec");
                                    testAdtResponseTiming.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(testAdtResponseTiming);
                                }
                            }
                            else
                            {
                                testAdtResponseTiming.UpdateTestDesc("5 responses not received within 60 sec");
                                testAdtResponseTiming.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(testAdtResponseTiming);
                            }

                            #endregion
                        }
                        else
                        {
                            testAdtResponsePacket = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/6o packet"), (int)QITestLevel.QI_TEST_LEVEL_3);

                            testAdtResponsePacket.UpdateTestResult(TestResult.FAIL);
                            testAdtResponsePacket.UpdateTestDesc("Tester unable to send atleast 5 ADT/6o packets");
                            qITest.AddTest(testAdtResponsePacket);    
                        }
                    }
                    else
                    {
                        testAdtPacket.UpdateTestResult(TestResult.FAIL);
                        testAdtPacket.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(testAdtPacket);
                    }
                }
                else
                {
                    testPowerTransfer.UpdateTestResult(TestResult.FAIL);
                    testPowerTransfer.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/6o packets.");
                    qITest.AddTest(testPowerTransfer);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged; sub-results added before the throw stay in qITest
                // and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION_LOG, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return blStatus;

        }

        /// <summary>
        /// Builds the checklist that waitforvalidMsgs reports on. It has two elements: an SR_FAIL
        /// element with 1 and an ADT_STK_6 element with 2, both keyed on BSR_RESPONSE and each
        /// carrying operator text for the received and not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsg = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElementSR = new StatusMessageElement(MsgType.SR_FAIL, false, 1, MsgDecodedEnum.BSR_RESPONSE);
            statusMessageElementSR.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElementSR.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmsg.Add(statusMessageElementSR);

            StatusMessageElement statusMessageElementadt = new StatusMessageElement(MsgType.ADT_STK_6, false, 2, MsgDecodedEnum.BSR_RESPONSE);
            statusMessageElementadt.strReceivedExpData = "Tester sent ADT/6o data packet.";
            statusMessageElementadt.strNotreceivedExpData = "Tester yet to send ADT/6o data packet, please adjust the coil!";
            statusmsg.Add(statusMessageElementadt);


            StatusMessage statusMessage = new StatusMessage(statusmsg);

            return statusMessage;
        }
        #endregion

    }
}
