/*
 * Runs and judges a Qi power-transfer timing test. The tester injects ADT packets built around
 * header byte 0x56, and the device's response times to them are measured. ExecuteTestcase starts
 * the tester service and prompts the operator to move the coil away and back. It then waits for
 * messages while showing the steps from AddStatusMsgs, and stores the capture as a
 * QIvalidationhelper. ValidateTest() passes the first stored capture to the two-argument
 * ValidateTest. That method finds the power transfer phase, checks five RP/ADT insertion sequences
 * and their response times, and checks how closely together the ADT responses arrive, writing
 * numbered sub-results into the case's QITestResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{ 
    /*Test Procedure:

	    1. Enable Test Mode in BSUT .
	    2. Place BSUT accurately .
	    3. Transmit ADT/5e packet without CRC corrupted followed by RP/0 with CE bit reset, and ADT/5e packets over 2 minutes Period
	    3. Check Measured T Response is conforming to Spec
	    4. Verify that PTx devie is placed accurately on Testbed.
	    5. Reset BSUT

    Pass Criteria:
	    Test result is pass if the conditions below are satisfied.
	    1. BSUT sends ADT/5e packets
	    2. Measured T Response is Conforming to spec 
		    500 ms ≤ T Response ≤ 4 s */
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_011 : iTestCase
    {
        /// <summary>
        /// The constructor fills this from QI_TesterCommCfg.GetTesterCommCfgObject, and every
        /// tester call in both the run and the validation goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Holds the test id and the QITestResult tree. It must be set through testCase before
        /// ExecuteTestcase or ValidateTest, because both dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the captures from ExecuteTestcase. Each selected run appends one entry, and
        /// ValidateTest() reads only the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        { get { return testObj; } set { testObj = value; } }

        public QI_TesterCommCfg ObjComm
        { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public List<QIvalidationhelper> qIvalidationhelpers
        { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Starts with an empty capture list, so a ValidateTest() call without a prior run sees
        /// Count 0 and reports inconclusive.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool _iScriptSucceeded = false;
            // Paired with Stop_Service below, which runs whether or not the case is selected.
            ObjComm.Start_Service(this.testCase.TestId);
            // Only a selected case drives the tester and records a capture; an unselected case
            // just starts and stops the service.
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // The packet list begins with header byte 0x56, and the same byte goes to
                // UpdatePayload to produce the bytes appended after it.
                List<byte> ADT_5e = new List<byte>() { 0x56 };
                ADT_5e.AddRange(ObjComm.objhelper.UpdatePayload(0x56));

                CoilType coilType = CoilType.LbHPA1427;

                // Hands the built ADT packet to the tester together with the coil type and PING as
                // the starting section.
                ObjComm.StartTestCase_V_1_3(3, coilType,
                    SectionID.PING, true, true, ADT_5e,
                    false, -1, true, 0);

                /*	3. Move coil of BSUT away from Testbed such that test result shows Power Transfer Phase is not
		        reached(Test Force Step 1) */

                ObjComm.Pol_UserInteractions(TestAction.CHANGE_FORCE_3_TO_1_STEP, CoilType.Tester_Coil, true, true);
                // Pauses between the prompt to move away with the tester coil and the prompt to
                // move back with the test coil.
                ObjComm.WaitFor(500);

                /*	6. Move coil of BSUT back to Testbed(Test Force Step 3) */

                ObjComm.Pol_UserInteractions(TestAction.CHANGE_FORCE_1_TO_3_STEP, coilType, true, true);
                // Collects messages using the two-minute delay parameter. The status messages from
                // AddStatusMsgs tell the operator whether PING and the ADT packet have been seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, this.AddStatusMsgs());

                // Stores the capture with ComplianceSubtestEnum.NONE and the coil type; this is
                // the entry ValidateTest() later reads.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(this.testCase.TestId);

            return _iScriptSucceeded;
        }

        public bool ValidateTest()
        {
            bool _iValidationSucceeded = false;

            // In manual mode nothing is validated, and the test result is left untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked, even if ExecuteTestcase ran more than
                    // once.
                    _iValidationSucceeded = this.ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);

                    // Re-applies the overall result after the call above has added its
                    // sub-results.
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture at all, because the case was unselected or never run, the
                    // overall result is inconclusive with a re-run hint.
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return _iValidationSucceeded;
        }

        /// <summary>
        /// Fills qITest with sub-results for one capture, stopping at the first unmet precondition.
        /// If no power transfer phase carries ADT, only the phase entry is added. If the phase has
        /// no first ADT packet, only the phase and packet entries are added. Otherwise ten entries
        /// follow from the sequence loop, plus possibly one for overall response timing.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _iValidationSucceeded = false;

            try
            {
                // The numbers 1 to 5 are sub-result ids. Ids 3 and 4 are recreated for each
                // sequence in the loop, so these first qIndex and qRspTime instances are never
                // added.
                QITestResult qPhase = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult qResMsg = new QITestResult("TD_8_4_33 : Verify ADT/5e packet", 2);
                QITestResult qIndex = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult qRspTime = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/5e packet", 4);
                QITestResult qITestRspTimeForAllPkt = new QITestResult("TD_8_4_33 : Verify ADT/5e response packets timing", 5);

                // Serves only as an existence check. When a power transfer phase carrying ADT
                // exists, it is replaced below by the GetMaxPhaseMsgs result for the same capture.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT);


                if (qIPhaseControl != null)
                {
                    qIPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT);

                    qPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qPhase);

                    // Index 1 asks for the first ADT packet in the chosen phase.
                    QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.ADT, 1);
                    if (qIMsg != null)
                    {
                        qResMsg.UpdateTestResult(TestResult.PASS);
                        qResMsg.UpdateTestDesc("Tester sent ADT/5e packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qResMsg, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                        qITest.AddTest(qResMsg);

                        /// Verify Inserted packet sequence
                        List<MsgType> listmsgTypes = new List<MsgType>() { MsgType.NONE ,MsgType.RPL_streng, MsgType.ADT};
                        // Filled through out by each GetQImsgSequencefromList call, and read only
                        // when a full three-message sequence came back.
                        List<MsgType> missingmsgs = null;
                        // Checks occurrences 0 to 4. Each iteration adds exactly two entries, so a
                        // missing occurrence still produces an inconclusive pair for it.
                        for (int i = 0; i < 5; i++)
                        {
                            /// Verify nth Inserted packet sequence
                            List<QIMsg> qiMsgsCollection = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl.qIMsgs, listmsgTypes, out missingmsgs, i);
                            qIndex = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted packet sequence", 3);
                            qRspTime = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/5e packet", 4);
                            // A full match has three messages (NONE, RPL_streng, ADT); a shorter
                            // result is treated as missing messages.
                            if (qiMsgsCollection.Count == listmsgTypes.Count)
                            {
                                // When three messages return but more than one type is reported
                                // missing, the sequence is inconclusive, yet the response time is
                                // still measured.
                                if (missingmsgs.Count > 1)
                                {
                                    qIndex.UpdateTestResult(TestResult.INCONCLUSIVE);
                                    qIndex.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/5e");
                                }
                                else
                                {
                                    qIndex.UpdateTestResult(TestResult.PASS);
                                    qIndex.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/5e at " + ModuleHelper.FormatTime(qiMsgsCollection.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qIndex, qiMsgsCollection.First().GlobalPktIndex, qiMsgsCollection.First().dStartTime, qiMsgsCollection.First().dStopTime);
                                }

                                // Verify Response time for last inserted packet
                                QIMsg qIMsgRsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qiMsgsCollection.Last());

                                // The response was searched for in the whole capture, not only in
                                // the chosen phase.
                                if (qIMsgRsp != null)
                                {
                                    // Measured from the end of the inserted ADT to the start of
                                    // its response. For example, an ADT stopping at 20.10 with a
                                    // response starting at 20.95 gives 0.85, which passes only if
                                    // it lies within t_Response_min and t_Response_max inclusive.
                                    double respTime = qIMsgRsp.dStartTime - qiMsgsCollection.Last().dStopTime;
                                    if (respTime >= ObjComm.QITimingParameters.t_Response_min && respTime <= ObjComm.QITimingParameters.t_Response_max)
                                        qRspTime.UpdateTestResult(TestResult.PASS);
                                    else
                                        qRspTime.UpdateTestResult(TestResult.FAIL);

                                    qRspTime.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(respTime) +
                                        " at " + ModuleHelper.FormatTime(qIMsgRsp.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qRspTime, qIMsgRsp.GlobalPktIndex, qIMsgRsp.dStartTime, qIMsgRsp.dStopTime);
                                }
                                else
                                {
                                    qRspTime.UpdateTestResult(TestResult.INCONCLUSIVE);
                                    qRspTime.UpdateTestDesc("No Response is observed for ADT/5e packet at " + ModuleHelper.FormatTime(qiMsgsCollection.Last().dStartTime));
                                }
                            }
                            else  // Missing messages
                            {
                                // The description counts from 1, so i = 2 reports the third time.
                                qIndex.UpdateTestResult(TestResult.INCONCLUSIVE);
                                qIndex.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/5e for " + (i+1).ToString() + " time.");
                                qRspTime.UpdateTestResult(TestResult.INCONCLUSIVE);
                            }
                            qITest.AddTest(qIndex);
                            qITest.AddTest(qRspTime);
                        }

                        // A separate check from the loop: it covers every ADT in the chosen phase,
                        // not just the five sequences.
                        List<QIMsg> qmListExtPack = qIPhaseControl.qIMsgs.FindAll(x => x.msgType == MsgType.ADT);
                        List<QIMsg> adtResponses = new List<QIMsg>();
                        //all inserted ext packets response check.
                        foreach (var item in qmListExtPack)
                        {
                            QIMsg qIMsgRsp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, item);
                            if (qIMsgRsp != null)
                                adtResponses.Add(qIMsgRsp);
                        }
                        // With five or more responses, the span from the first to the fifth
                        // response start decides. A span of 60 or more, e.g. 5.0 to 71.0, adds an
                        // inconclusive entry, while a shorter span adds no entry.
                        if (adtResponses.Count >= 5)
                        {
                            if (adtResponses[4].dStartTime - adtResponses[0].dStartTime >= 60)
                            {
                                qITestRspTimeForAllPkt.UpdateTestDesc("5 responses not received within 60 sec");
                                qITestRspTimeForAllPkt.UpdateTestResult(TestResult.INCONCLUSIVE);
                                qITest.AddTest(qITestRspTimeForAllPkt);
                            }
                        }
                        else
                        {
                            // Fewer than five responses always adds the inconclusive timing entry.
                            qITestRspTimeForAllPkt.UpdateTestDesc("5 responses not received within 60 sec");
                            qITestRspTimeForAllPkt.UpdateTestResult(TestResult.INCONCLUSIVE);
                            qITest.AddTest(qITestRspTimeForAllPkt);
                        }
                    }
                    else
                    {
                        // With no first ADT packet in the phase, only this entry is added and no
                        // sequence checks run.
                        qResMsg.UpdateTestResult(TestResult.INCONCLUSIVE);
                        qResMsg.UpdateTestDesc("Tester unable to send ADT/5e data packet.");
                        qITest.AddTest(qResMsg);
                    }
                }
                else
                {
                    // With no power transfer phase carrying ADT, only the phase entry is added.
                    qPhase.UpdateTestResult(TestResult.INCONCLUSIVE);
                    qPhase.UpdateTestDesc("Tester unable to send ADT/5e data packet.");
                    qITest.AddTest(qPhase);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id, and entries already added to qITest
                // remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CONSOLE, testCase.TestId + "--> ValidateTest()" + ex.ToString());
            }

            return _iValidationSucceeded;
        }
        /// <summary>
        /// Builds the two operator prompts shown while waiting for messages. Step 1 is PING, for
        /// communication established, and step 2 is the ADT packet; each has texts for seen and not
        /// yet seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> messages = new List<StatusMessageElement>();
            StatusMessageElement strElement = new StatusMessageElement(MsgType.PING, stepid: 1);
            strElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            strElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            messages.Add(strElement);
            StatusMessageElement strElement1 = new StatusMessageElement(MsgType.ADT, stepid: 2);
            strElement1.strReceivedExpData = "Tester sent ADT/5e data packet.";
            strElement1.strNotreceivedExpData = "Tester yet to send ADT/5e data packet, please adjust the coil!";
            messages.Add(strElement1);

            StatusMessage statusMessage = new StatusMessage(messages, 2);
            return statusMessage;
        }
    }
}
