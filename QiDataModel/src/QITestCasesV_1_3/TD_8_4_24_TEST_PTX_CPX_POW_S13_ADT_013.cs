/*
 * Runs one Qi compliance check for ADT_STK_7 packets and grades it. ExecuteTestcase loops one
 * random-payload packet built from 0x76 in response mode, starts the test on COIL_TYPE_6 and
 * restarts polling. It then waits for the status messages from AddStatusMsgs and appends the
 * captured messages as a QIvalidationhelper. ValidateTest grades the first stored helper. It
 * checks entry into the power transfer phase, the first ADT packet's timing after a reason-code
 * message, responses to the first five ADT packets, and five responses within 60 seconds.
 * ValidateTest depends on ExecuteTestcase having filled qIvalidationhelpers first.
 */
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.IO.Ports;
using System;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The public properties pass straight through to the private fields, so the runner can replace
    /// the comm config, test details or capture list.
    /// </summary>
    class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_013 : QITestCases.iTestCase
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
        /// Appended to once per selected ExecuteTestcase run; only the first entry is ever
        /// validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion


        #region Public Member Function
        /// <summary>
        /// Creating the list here keeps ValidateTest from reading a null list when no capture was
        /// made.
        /// </summary>
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_013()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool blStatus = false;
            // Start_Service runs before the selection check and Stop_Service runs on both paths.
            // An unselected test therefore brackets the service but records nothing.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> packets = new List<QiPacket>();
                #region Packet_Setup
                // One packet is looped, with 0x76 given to both the constructor and UpdatePayload,
                // no preamble, and a randomized payload.
                QiPacket packet1 = new QiPacket(3, 0x0, 0x76, 0x00);

                packet1.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x76));
                packet1.PreambleCount = 0;
                packet1.enableRandomPayload = true;
                packets.Add(packet1);
                #endregion
                CoilType coiltobestarted = CoilType.COIL_TYPE_6;

                #region Start_TestSetup
                // The old tester state is cleared before the packet list is loaded in
                // RESPONSE_MODE, and both happen before StartTestCase_V_1_3.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.RESPONSE_MODE, packets);

                ObjComm.StartTestCase_V_1_3(52, CoilType.COIL_TYPE_6, SectionID.COIL_TYPE_A, true, false, null, false, -1, true, 0, false, false);
                #endregion

                #region User_Interactions
                // Polling is stopped on COIL_TYPE_1 and, after a 500 wait, started on
                // coiltobestarted, which is also the coil recorded on the helper.
                ObjComm.Pol_UserInteractions(TestAction.STOP_POLLED, CoilType.COIL_TYPE_1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.START_POLLED, coiltobestarted, true, true);
                #endregion

                #region Getting_dockey_values 

                // Waits against the AddStatusMsgs checklist with the two-minute delay parameter,
                // then stores whatever Getupdatedmsgs returns for validation.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coiltobestarted));
                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId);

            return blStatus;
        }
        /// <summary>
        /// Manual mode skips grading and returns false. With no capture, the test is set to FAIL
        /// with a re-run message.
        /// </summary>
        public bool ValidateTest()
        {
            bool blStatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is graded; the two-argument overload adds its
                    // sub-results to TestResultObject before its TestResult is passed back to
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
        /// Adds a tree of results to qITest at four levels: phase entry, first ADT packet and
        /// spacing, per-packet response, and response window. A failed precondition adds one FAIL
        /// and stops the deeper checks.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blStatus = false;
            try
            {
                QITestResult testPowerTransfer = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", (int)QITestLevel.QI_TEST_LEVEL_1);

                QITestResult testAdtPacket = new QITestResult("TD_8_4_24 : Verify ADT/7e packet", (int)QITestLevel.QI_TEST_LEVEL_2);

                QITestResult testAdtResponsePacket = null;

                QITestResult testAdtResponseTiming = new QITestResult("TD_8_4_24 : Verify ADT/7e response packets timing", (int)QITestLevel.QI_TEST_LEVEL_4);


                // Requires an SSPT phase with ADT_STK_7 traffic. When one is found, it is replaced
                // by the GetMaxPhaseMsgs result, whose messages drive all phase-local searches
                // below.
                QIPhaseControl ptxcpxpwrp = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SSPT, 0, 0, MsgType.ADT_STK_7);
                if (ptxcpxpwrp != null)
                {
                    ptxcpxpwrp = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.SSPT, MsgType.ADT_STK_7);
                    testPowerTransfer.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testPowerTransfer);

                    // The BST_0xFA31 message with decoded reason code 0 is the time anchor;
                    // without it only the ADT packet FAIL is reported.
                    QIMsg rcpReceived = ObjComm.objhelper.GetExpectedQIMessage(ptxcpxpwrp.qIMsgs, MsgType.BST_0xFA31, MsgDecodedEnum.BST_REASON_CODE, 0);

                    if (rcpReceived != null)
                    {


                        // Searches the whole capture for the first outgoing ADT_STK_7 packet at or
                        // after the anchor's iMsgInd.
                        QIMsg adtPacket = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.ADT_STK_7, MsgCategory.OUTGOING_PACKETS, 0, rcpReceived.iMsgInd);
                        if (adtPacket != null)
                        {
                            // The window is open at both ends. With the anchor at 30.0, a packet
                            // at 33.0 passes, while one at 31.0 or 35.0 fails.
                            if (adtPacket.dStartTime < (rcpReceived.dStartTime + 5) && adtPacket.dStartTime > (rcpReceived.dStartTime + 1))
                                testAdtPacket.UpdateTestResult(TestResult.PASS);
                            else
                                testAdtPacket.UpdateTestResult(TestResult.FAIL);
                            testAdtPacket.UpdateTestDesc("ADT/7e packet is sent at " + ModuleHelper.FormatTime(adtPacket.dStartTime) + " Limits[ " + ModuleHelper.FormatTime(rcpReceived.dStartTime + 1) + "~" + ModuleHelper.FormatTime((rcpReceived.dStartTime + 5)) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(testAdtPacket, adtPacket.GlobalPktIndex, adtPacket.dStartTime, adtPacket.dStopTime);
                            qITest.AddTest(testAdtPacket);
                        }
                        else
                        {
                            testAdtPacket.UpdateTestResult(TestResult.FAIL);
                            testAdtPacket.UpdateTestDesc("Tester failed to send ADT/7e data packet.");
                            qITest.AddTest(testAdtPacket);
                        }

                        // Only ADT_STK_7 packets inside the chosen phase are collected; fewer than
                        // five gives a single level-3 FAIL.
                        List<QIMsg> msgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(ptxcpxpwrp.qIMsgs, MsgType.ADT_STK_7);



                        //check 5 packets are sent by the tester

                        if (msgs.Count >= 5)
                        {
                            #region Response for ADT/7e packet.

                            int ADTCountIndex = 1;
                            // Grades exactly five packets. Spacing is checked into testAdtPacket
                            // for the four neighbour pairs, with index 4 skipped to keep
                            // msgs[index + 1] in range. Each response result is numbered 1 to 5 by
                            // ADTCountIndex.
                            for (int index = 0; index < 5; index++)
                            {
                                if(index != 4)
                                ObjComm.objhelper.validateTimingbetweenMsgs(testAdtPacket, msgs[index], msgs[index + 1], 3);

                                testAdtResponsePacket = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/7e packet - {0}", (ADTCountIndex++)), (int)QITestLevel.QI_TEST_LEVEL_3);

                                QIMsg adtPacketResponse = ObjComm.objhelper.GetQImessageResponse(ptxcpxpwrp.qIMsgs, msgs[index], MsgDecodedEnum.BSR_RESPONSE);
                                if (adtPacketResponse != null)
                                {
                                    // A response of type 0xFFFF or 0xFFE9 passes; any other
                                    // response found gives WARNING, and no response at all gives
                                    // FAIL.
                                    if (adtPacketResponse != null && (int)adtPacketResponse.msgType == 0xFFFF || (adtPacketResponse != null && (int)adtPacketResponse.msgType == 0xFFE9))
                                        testAdtResponsePacket.UpdateTestResult(TestResult.PASS);
                                    else
                                        testAdtResponsePacket.UpdateTestResult(TestResult.WARNING);
                                    testAdtResponsePacket.UpdateTestDesc("Response generated for ADT/7e data packet is " + (adtPacketResponse.msgType).ToString() + " at " + ModuleHelper.FormatTime(adtPacketResponse.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(testAdtResponsePacket, adtPacketResponse.GlobalPktIndex, adtPacketResponse.dStartTime, adtPacketResponse.dStopTime);

                                }
                                else
                                {
                                    testAdtResponsePacket.UpdateTestResult(TestResult.FAIL);
                                    testAdtResponsePacket.UpdateTestDesc("No response is generated for ADT/7e data packet at " + ModuleHelper.FormatTime(msgs[index].dStartTime));

                                }
                                qITest.AddTest(testAdtResponsePacket);
                            }

                            List<QIMsg> msgsAdtRep = new List<QIMsg>();
                            // This pass covers every ADT packet in msgs, not just five. It
                            // searches the full capture rather than the phase and keeps each
                            // response found in packet order.
                            foreach (QIMsg adtsMsg in msgs)
                            {
                                var adtPacketResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, adtsMsg, MsgDecodedEnum.BSR_RESPONSE);
                                if (adtPacketResponse != null)
                                    msgsAdtRep.Add(adtPacketResponse);
                            }
                            //verify 5 response packets are sent within 60 seconds window.
                            if (msgsAdtRep.Count >= 5)
                            {
                                // Compares the first and fifth responses: 5.0 and 50.0 give 45.0
                                // and nothing is added, while 5.0 and 70.0 give 65.0 and a FAIL is
                                // added. The timing result reaches qITest only on failure.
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
                            testAdtResponsePacket = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/7e packet"), (int)QITestLevel.QI_TEST_LEVEL_3);

                            testAdtResponsePacket.UpdateTestResult(TestResult.FAIL);
                            testAdtResponsePacket.UpdateTestDesc("Tester unable to send atleast 5 ADT/7e packets");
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
                    testPowerTransfer.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/7e packets.");
                    qITest.AddTest(testPowerTransfer);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id only; sub-results added before the throw
                // remain in qITest, and the method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION_LOG, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return blStatus;

        }
        /// <summary>
        /// Returns the two-element checklist used by waitforvalidMsgs: SR_FAIL with 1 and ADT_STK_7
        /// with 2, both keyed on BSR_RESPONSE, each with operator text for received and
        /// not-yet-received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsg = new List<StatusMessageElement>();

            StatusMessageElement statusMessageElementSR = new StatusMessageElement(MsgType.SR_FAIL, false, 1, MsgDecodedEnum.BSR_RESPONSE);
            statusMessageElementSR.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElementSR.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmsg.Add(statusMessageElementSR);

            StatusMessageElement statusMessageElementadt = new StatusMessageElement(MsgType.ADT_STK_7, false, 2, MsgDecodedEnum.BSR_RESPONSE);
            statusMessageElementadt.strReceivedExpData = "Tester sent ADT/7e data packet.";
            statusMessageElementadt.strNotreceivedExpData = "Tester yet to send ADT/7e data packet, please adjust the coil!";
            statusmsg.Add(statusMessageElementadt);


            StatusMessage statusMessage = new StatusMessage(statusmsg);

            return statusMessage;
        }


        #endregion

    }
}
