/*
 * Runs and grades one test case in which the tester repeatedly sends a proprietary data packet
 * (header 0x66, checked as PROP_EPP_TX_ADJUSTMENTS) to the BSUT during power transfer, then checks
 * the packet's timing and the BSUT's responses. ExecuteTestcase must run first. It starts the
 * service, loops the packet on a timer, handles coil placement and removal, waits for messages and
 * stores the capture in qIvalidationhelpers. ValidateTest() grades the first stored capture
 * through ValidateTest(QITestResult, QIvalidationhelper), which adds sub-results for phase entry,
 * first-packet timing, each packet's response and the five-response window. AddStatusMsgs builds
 * the status list passed to the capture wait.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_011 : iTestCase
    {
        /// <summary>
        /// Tester communication object shared by all calls in this class; set from
        /// GetTesterCommCfgObject in the constructor and replaceable through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest, as both read testCase without a null
        /// check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one capture per selected run of ExecuteTestcase; only the entry at index 0 is
        /// graded.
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
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_011()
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
                // One packet is looped; the constructor header and the UpdatePayload argument are
                // both 0x66 and must be changed together.
                List<QiPacket> packetstosend = new List<QiPacket>();
                QiPacket repeatpkt = new QiPacket(3.00, 0x00, 0x66, 0x00);
                repeatpkt.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x66));
                repeatpkt.PreambleCount = 0;
                repeatpkt.enableRandomPayload = true;
                packetstosend.Add(repeatpkt);

                // Defaulting S13 to Max Value(6W).
                CoilType coilType = CoilType.MAXW;

                // The order is kept: clear earlier test-case state, arm the packet loop with its
                // timer, then start the test case on the tester.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues._0, packetstosend);
                ObjComm.StartTestCase_V_1_3(COM_MSG.RUN_POWER_TRANSFER_TO_PROP_PKT.Dc(), coilType, SectionID.HAL_S10_PWR_SRC_CAPB, true, false, null, false, -1, true, 0, false, false, -1);
                // Placement names MP_A1; after the 500 wait, removal names coilType (MAXW).
                ObjComm.Pol_UserInteractions(TestAction.Placecoil, CoilType.MP_A1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.removecoil, coilType, true, true);
                // Waits up to the two-minute delay from QITimingParameters for valid messages,
                // with the status list from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the captured messages and coil type for grading; an unselected test
                // stores nothing, so ValidateTest reports an incomplete capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            // Always reached, so every Start_Service above is matched by a stop.
            ObjComm.Stop_Service(testCase.TestId);
            return success;
        }

        public bool ValidateTest()
        {
            bool success = false;
            // Manual mode skips grading and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades only the first capture into the test's result object, whose own
                    // TestResult is then applied again.
                    success = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture stored, the whole test fails with a setup hint.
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
                QITestResult qiuT_S11_TA = new QITestResult("TD_8_4_24 : Verify ADT/6e packet", 2);
                // Created per packet inside the loop, so it starts null.
                QITestResult qiuT_S12_TA = null;
                QITestResult qiuT_S13_TA = new QITestResult("TD_8_4_24 : Verify ADT/6e response packets timing", 4);
                // Finds the power transfer phase expected to hold the ADT packet; null means the
                // BSUT never reached it, which is handled by the last else branch.
                QIPhaseControl qiPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, ExpectedmsginPhase: MsgType.PROP_EPP_TX_ADJUSTMENTS);

                if (qiPhaseControl != null)
                {
                    // Swapped for the power transfer phase with the most ADT messages; all later
                    // phase lookups use its message list.
                    qiPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.PROP_EPP_TX_ADJUSTMENTS);
                    qiuT_S10_TA.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qiuT_S10_TA);

                    //verify BSUT entry in to POWER TRANSFER Phase.
                    QIMsg qiMSG = ObjComm.objhelper.GetExpectedQIMessage(qiPhaseControl.qIMsgs, MsgType.RP0_TCL_COMM_HANDOFF, MsgDecodedEnum.BSUT_TCL_Decoded, 0);

                    // The RP/0 handoff is the time reference for the first ADT packet; without it
                    // S11 fails and the per-packet checks are skipped.
                    if (qiMSG != null)
                    {
                        // Finds the tester's first ADT packet in the CHAPS category in the full
                        // capture, passing the handoff's message index as the search position.
                        QIMsg packetsent = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.PROP_EPP_TX_ADJUSTMENTS, msgCategory: MsgCategory.CHAPS, qiMSG.iMsgInd);

                        if (packetsent!=null)
                        {
                            // Strict bounds: for a handoff at 30.0 the packet must start after
                            // 31.0 and before 35.0, so 33.0 passes and 35.0 fails.
                            if (packetsent.dStartTime < qiMSG.dStartTime + 5 && packetsent.dStartTime > qiMSG.dStartTime + 1)
                                qiuT_S11_TA.UpdateTestResult(TestResult.PASS);
                            else
                                qiuT_S11_TA.UpdateTestResult(TestResult.FAIL);
                            qiuT_S11_TA.UpdateTestDesc("ADT/6e packet is sent at " + ModuleHelper.FormatTime(packetsent.dStartTime) + " Limits[ " + ModuleHelper.FormatTime(qiMSG.dStartTime + 1) + "~" + ModuleHelper.FormatTime(qiMSG.dStartTime + 5) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(qiuT_S11_TA, packetsent.GlobalPktIndex, packetsent.dStartTime, packetsent.dStopTime);
                            qITest.AddTest(qiuT_S11_TA);
                        }
                        else
                        {
                            qiuT_S11_TA.UpdateTestResult(TestResult.FAIL);
                            qiuT_S11_TA.UpdateTestDesc("Tester failed to send ADT/6e data packet.");
                            qITest.AddTest(qiuT_S11_TA);
                        }
                        // ADT packets in the chosen phase; five or more are required before
                        // responses are checked.
                        List<QIMsg> qIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiPhaseControl.qIMsgs, MsgType.PROP_EPP_TX_ADJUSTMENTS);
                        if (qIMsgs.Count >= 5)
                        {
                            // Five passes: the guard limits spacing checks to pairs 0-1 through
                            // 3-4, recorded on the S11 result with the argument 3, while responses
                            // are checked for all of packets 0 to 4.
                            for (int i = 0; i < 5; i++)
                            {
                                if (i != 4)
                                    ObjComm.objhelper.validateTimingbetweenMsgs(qiuT_S11_TA, qIMsgs[i], qIMsgs[i + 1], 3);
                                // Each packet gets a fresh response sub-result, added to qITest on
                                // its own.
                                qiuT_S12_TA = new QITestResult("TD_8_4_24 : Verify Response of ADT/6e packet", 3);

                                QIMsg qiMISG = ObjComm.objhelper.GetQImessageResponse(qiPhaseControl.qIMsgs, qIMsgs[i], MsgDecodedEnum.BSUT_PktResponse);

                                if (qiMISG != null)
                                {
                                    // ACK or PROP_NONE passes, any other response type is a
                                    // warning, and no response is a failure.
                                    if (qiMISG?.msgType == MsgType.ACK || qiMISG?.msgType == MsgType.PROP_NONE)
                                        qiuT_S12_TA.UpdateTestResult(TestResult.PASS);
                                    else
                                        qiuT_S12_TA.UpdateTestResult(TestResult.WARNING);
                                    qiuT_S12_TA.UpdateTestDesc("Response generated for ADT/6e data packet is " + qiMISG.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiMISG.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qiuT_S12_TA, qiMISG.GlobalPktIndex, qiMISG.dStartTime, qiMISG.dStopTime);
                                }
                                else
                                {
                                    qiuT_S12_TA.UpdateTestResult(TestResult.FAIL);
                                    qiuT_S12_TA.UpdateTestDesc("No response is generated for ADT/6e data packet at " + ModuleHelper.FormatTime(qIMsgs[i].dStartTime));
                                }
                                qITest.AddTest(qiuT_S12_TA);
                            }
                            List<QIMsg> qIMsgs1 = new List<QIMsg>();
                            // Responses are searched again in the whole capture rather than the
                            // phase list, and only found ones are kept.
                            foreach (QIMsg qi in qIMsgs)
                            {
                                QIMsg qIMsg1 = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qi, MsgDecodedEnum.BSUT_PktResponse);
                                if (qIMsg1 != null)
                                    qIMsgs1.Add(qIMsg1);
                            }

                            if (qIMsgs1.Count >= 5)
                            {
                                // The fifth response must start less than 60 after the first: 40.0
                                // to 95.0 gives 55, which adds nothing; 40.0 to 101.0 gives 61 and
                                // adds a FAIL.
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
                            // Fewer than five ADT packets yield one failing response sub-result,
                            // and the window check does not run.
                            qiuT_S12_TA = new QITestResult("TD_8_4_24 : Verify Response of ADT/6e packet", 3);
                            qiuT_S12_TA.UpdateTestResult(TestResult.FAIL);
                            qiuT_S12_TA.UpdateTestDesc("Tester unable to send atleast 5 ADT/6e packets");
                            qITest.AddTest(qiuT_S12_TA);
                        }
                    }
                    else
                    {
                        // A missing handoff fails the S11 result, since the first-packet timing
                        // has no reference.
                        qiuT_S11_TA.UpdateTestResult(TestResult.FAIL);
                        qiuT_S11_TA.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(qiuT_S11_TA);
                    }
                }
                else
                {
                    // Without the matching phase, this is the only sub-result added.
                    qiuT_S10_TA.UpdateTestResult(TestResult.FAIL);
                    qiuT_S10_TA.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/6e packets.");
                    qITest.AddTest(qiuT_S10_TA);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and not rethrown; sub-results added
                // earlier remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return success;
        }

        public StatusMessage AddStatusMsgs()
        {
            // Lists PING_FRAME and the ADT packet type, each with texts for received and
            // not-yet-received; StatusMessage gets the value 2.
            List<StatusMessageElement> smelements = new List<StatusMessageElement>();

            StatusMessageElement sme = new StatusMessageElement(MsgType.PING_FRAME, false, 1, MsgDecodedEnum.BSUT_PktResponse);
            sme.strReceivedExpData = "Tester establishes Communication with BSUT.";
            sme.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            smelements.Add(sme);

            sme = new StatusMessageElement(MsgType.PROP_EPP_TX_ADJUSTMENTS, false, 2, MsgDecodedEnum.BSUT_PktResponse);

            sme.strReceivedExpData = "Tester sent ADT/6e data packet.";
            sme.strNotreceivedExpData = "Tester yet to send ADT/6e data packet, please adjust the coil!";
            smelements.Add(sme);

            return new StatusMessage(smelements, 2);

        }
    }
}
