/*
 * Runs and grades one test case in which the tester repeatedly sends a proprietary data packet
 * (header 0x57, checked as PROP_EPP_END_POWER_TRANSFER_RX) to the BSUT during power transfer, then
 * checks the packet's timing and the BSUT's responses. ExecuteTestcase must run first. It starts
 * the service, loops the packet on a timer, drives coil placement and removal, waits for messages
 * and stores the capture in qIvalidationhelpers. ValidateTest() then grades the first stored
 * capture through ValidateTest(QITestResult, QIvalidationhelper), which adds sub-results for phase
 * entry, first-packet timing, each packet's response and the response window. AddStatusMsgs
 * supplies the status list used while the capture waits.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_010 : iTestCase
    {
        /// <summary>
        /// Shared tester communication object, taken from GetTesterCommCfgObject in the constructor
        /// and replaceable through ObjComm; every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, since both dereference testCase
        /// without a null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one capture per selected run; grading reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /**
         * class constructor
         */
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool success = false;

            //step -1
            ObjComm.Start_Service(testCase.TestId, null);

            //send X packets and validate each packet received time

            if (testCase.TestResultObject.m_IsSelected)
            {
                // A single packet is looped; its constructor header and the UpdatePayload argument
                // are both 0x57, so changing the packet means changing both values.
                List<QiPacket> packetstosend = new List<QiPacket>();
                QiPacket repeatpkt = new QiPacket(3.00, 0x00, 0x57, 0x00);
                repeatpkt.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x57));
                repeatpkt.PreambleCount = 0;
                repeatpkt.enableRandomPayload = true;
                packetstosend.Add(repeatpkt);

                // Defaulting S13 to Max Value(6W).
                CoilType coilType = CoilType.MAXW;

                // Order matters here: previous test-case state is cleared, then the packet list is
                // armed to loop on a timer, and only then is the test case started on the tester.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues._0, packetstosend);
                ObjComm.StartTestCase_V_1_3(COM_MSG.RUN_POWER_TRANSFER_TO_PROP_PKT.Dc(), coilType, SectionID.HAL_S10_PWR_SRC_CAPB, true, false, null, false, -1, true, 0, false, false, -1);
                // The coil is placed as MP_A1, and after a 500 wait the removal is requested with
                // coilType (MAXW).
                ObjComm.Pol_UserInteractions(TestAction.Placecoil, CoilType.MP_A1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.removecoil, coilType, true, true);
                // Waits for valid messages up to the two-minute delay from QITimingParameters,
                // passing the status list from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are wrapped with the coil type for ValidateTest; an
                // unselected test adds nothing here, so ValidateTest later reports an incomplete
                // capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            // Runs whether or not the test was selected, pairing the Start_Service call above.
            ObjComm.Stop_Service(testCase.TestId);
            return success;
        }

        public bool ValidateTest()
        {
            bool success = false;
            // In manual mode no grading happens here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; the sub-results are added to the test's
                    // own result object, whose current TestResult is then applied again.
                    success = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list means ExecuteTestcase stored nothing, so the whole
                    // test fails with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return success;
        }

        /**
         * function to validate the received COM*= messages from test
         * @param (qITest) (type:QITestResult): QITestResult object to updated the test result
         * @param (QIvalidationhelper) (type: QIvalidationhelper): valid message required to process the test results
         * @return
         */
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool success = false;
            try
            {
                QITestResult qiuT_S10_TA = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult qiuT_S11_TA = new QITestResult("TD_8_4_24 : Verify ADT/5o packet", 2);
                // The response sub-result is created per packet further down, so it starts null.
                QITestResult qiuT_S12_TA = null;
                QITestResult qiuT_S13_TA = new QITestResult("TD_8_4_24 : Verify ADT/5o response packets timing", 4);
                // Looks for the power transfer phase expected to contain the ADT packet; null
                // means the BSUT never reached it, which is handled by the final else branch.
                QIPhaseControl qiPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, ExpectedmsginPhase: MsgType.PROP_EPP_END_POWER_TRANSFER_RX);

                if (qiPhaseControl != null)
                {
                    // Replaced by the power transfer phase holding the most ADT messages; every
                    // later phase search uses this phase's message list.
                    qiPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.PROP_EPP_END_POWER_TRANSFER_RX);
                    qiuT_S10_TA.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qiuT_S10_TA);

                    //verify BSUT entry in to POWER TRANSFER Phase.
                    QIMsg qiMSG = ObjComm.objhelper.GetExpectedQIMessage(qiPhaseControl.qIMsgs, MsgType.RP0_TCL_COMM_HANDOFF, MsgDecodedEnum.BSUT_TCL_Decoded, 0);

                    // The RP/0 handoff message is the time reference for the first ADT packet;
                    // without it S11 fails and no per-packet checks run.
                    if (qiMSG != null)
                    {
                        // Finds the tester's first ADT packet in the CHAPS category in the whole
                        // capture, using the handoff message's index as the search position.
                        QIMsg packetsent = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.PROP_EPP_END_POWER_TRANSFER_RX, msgCategory: MsgCategory.CHAPS, qiMSG.iMsgInd);

                        if (packetsent!=null)
                        {
                            // Both bounds are strict: with the handoff at 10.0 the packet must
                            // start after 11.0 and before 15.0, so 12.3 passes while 11.0 or 15.0
                            // fails.
                            if (packetsent.dStartTime < qiMSG.dStartTime + 5 && packetsent.dStartTime > qiMSG.dStartTime + 1)
                                qiuT_S11_TA.UpdateTestResult(TestResult.PASS);
                            else
                                qiuT_S11_TA.UpdateTestResult(TestResult.FAIL);
                            qiuT_S11_TA.UpdateTestDesc("ADT/5o packet is sent at " + ModuleHelper.FormatTime(packetsent.dStartTime) + " Limits[ " + ModuleHelper.FormatTime(qiMSG.dStartTime + 1) + "~" + ModuleHelper.FormatTime(qiMSG.dStartTime + 5) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(qiuT_S11_TA, packetsent.GlobalPktIndex, packetsent.dStartTime, packetsent.dStopTime);
                            qITest.AddTest(qiuT_S11_TA);
                        }
                        else
                        {
                            qiuT_S11_TA.UpdateTestResult(TestResult.FAIL);
                            qiuT_S11_TA.UpdateTestDesc("Tester failed to send ADT/5o data packet.");
                            qITest.AddTest(qiuT_S11_TA);
                        }
                        // All ADT packets in the chosen phase are collected; at least five are
                        // needed for the response checks.
                        List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiPhaseControl.qIMsgs, MsgType.PROP_EPP_END_POWER_TRANSFER_RX);
                        if (qIMsgs.Count >= 5)
                        {
                            // Four passes: the spacing of pairs 0-1 through 3-4 is checked with
                            // the argument 3 and recorded on the S11 result, and responses are
                            // looked up for packets 0 to 3.
                            for (int i = 0; i < 4; i++)
                            {
                                ObjComm.objhelper.validateTimingbetweenMsgs(qiuT_S11_TA, qIMsgs[i], qIMsgs[i + 1], 3);
                                // Each packet gets its own response sub-result, which is added to
                                // qITest separately.
                                qiuT_S12_TA = new QITestResult("TD_8_4_24 : Verify Response of ADT/5o packet", 3);

                                QIMsg qiMISG = ObjComm.objhelper.GetQImessageResponse(qiPhaseControl.qIMsgs, qIMsgs[i], MsgDecodedEnum.BSUT_PktResponse);

                                if (qiMISG != null)
                                {
                                    // ACK or PROP_NONE passes, any other response type only warns,
                                    // and a missing response fails.
                                    if (qiMISG?.msgType == MsgType.ACK || qiMISG?.msgType == MsgType.PROP_NONE)
                                        qiuT_S12_TA.UpdateTestResult(TestResult.PASS);
                                    else
                                        qiuT_S12_TA.UpdateTestResult(TestResult.WARNING);
                                    qiuT_S12_TA.UpdateTestDesc("Response generated for ADT/5o data packet is " + qiMISG.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiMISG.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qiuT_S12_TA, qiMISG.GlobalPktIndex, qiMISG.dStartTime, qiMISG.dStopTime);
                                }
                                else
                                {
                                    qiuT_S12_TA.UpdateTestResult(TestResult.FAIL);
                                    qiuT_S12_TA.UpdateTestDesc("No response is generated for ADT/5o data packet at " + ModuleHelper.FormatTime(qIMsgs[i].dStartTime));
                                }
                                qITest.AddTest(qiuT_S12_TA);
                            }
                            List<QIMsg> qIMsgs1 = new List<QIMsg>();

                            // This second pass looks for responses in the whole capture rather
                            // than the phase list, keeping only those found.
                            foreach (QIMsg qi in qIMsgs)
                            {
                                QIMsg qIMsg1 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qi, MsgDecodedEnum.BSUT_PktResponse);
                                if (qIMsg1 != null)
                                    qIMsgs1.Add(qIMsg1);
                            }

                            if (qIMsgs1.Count >= 5)
                            {
                                // An S13 result is added only when the window check does not pass:
                                // first response at 20.0 and fifth at 75.0 gives 55, which adds
                                // nothing; a fifth at 81.0 gives 61 and adds a FAIL.
                                if (qIMsgs1[4].dStartTime - qIMsgs1[0].dStartTime < 60)
                                {
                                }
                                else
                                {
                                    qiuT_S13_TA.UpdateTestDesc("5 responses not received within 60 sec");
                                    qiuT_S13_TA.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qiuT_S13_TA);
                                }
                            }
                            else
                            {
                                qiuT_S13_TA.UpdateTestDesc("5 responses not received within 60 sec");
                                qiuT_S13_TA.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qiuT_S13_TA);
                            }
                        }
                        else
                        {
                            // Fewer than five ADT packets produce a single failing response
                            // sub-result, and the window check is skipped.
                            qiuT_S12_TA = new QITestResult("TD_8_4_24 : Verify Response of ADT/5o packet", 3);
                            qiuT_S12_TA.UpdateTestResult(TestResult.FAIL);
                            qiuT_S12_TA.UpdateTestDesc("Tester unable to send atleast 5 ADT/5o packets");
                            qITest.AddTest(qiuT_S12_TA);
                        }
                    }
                    else
                    {
                        // A missing handoff is reported against the S11 result, because the
                        // first-packet timing cannot be measured.
                        qiuT_S11_TA.UpdateTestResult(TestResult.FAIL);
                        qiuT_S11_TA.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(qiuT_S11_TA);
                    }
                }
                else
                {
                    // No matching power transfer phase leaves only this failing sub-result.
                    qiuT_S10_TA.UpdateTestResult(TestResult.FAIL);
                    qiuT_S10_TA.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/5o packets.");
                    qITest.AddTest(qiuT_S10_TA);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed; sub-results added before
                // it stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return success;
        }

        public StatusMessage AddStatusMsgs()
        {
            // Two expected elements, PING_FRAME and the ADT packet type, each with texts for the
            // received and not-received states; StatusMessage is built with the value 2.
            List<StatusMessageElement> smelements = new List<StatusMessageElement>();

            StatusMessageElement sme = new StatusMessageElement(MsgType.PING_FRAME, false, 1, MsgDecodedEnum.BSUT_PktResponse);
            sme.strReceivedExpData = "Tester establishes Communication with BSUT.";
            sme.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            smelements.Add(sme);

            sme = new StatusMessageElement(MsgType.PROP_EPP_END_POWER_TRANSFER_RX, false, 2, MsgDecodedEnum.BSUT_PktResponse);

            sme.strReceivedExpData = "Tester sent ADT/5o data packet.";
            sme.strNotreceivedExpData = "Tester yet to send ADT/5o data packet, please adjust the coil!";
            smelements.Add(sme);

            return new StatusMessage(smelements, 2);

        }
    }
}
