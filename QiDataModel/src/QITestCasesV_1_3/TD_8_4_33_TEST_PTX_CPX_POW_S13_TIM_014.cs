/*
 * Runs one section 13 test case on the tester and then grades the messages it captured, here for a
 * VSN_103 message. ExecuteTestcase starts the service, configures a primary coil with a type byte
 * plus a generated payload, pings, confirms detection, waits for the expected status messages and
 * stores the capture as a QIvalidationhelper. ValidateTest grades the first stored helper: it
 * finds the power transfer phase carrying VSN_103, checks five inserted FC31, VSN_3, VSN_103
 * sequences and the reply time after each, and checks that five replies start within 60 of each
 * other. The helper list is the only state shared by the two steps, so execution must come first.
 */
using AppFrameWork;
using TeldeVio;
using Newtonsoft.Json;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Each instance keeps what its own ExecuteTestcase captured, so execution and grading must use
    /// the same object.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_014 : iTestCase
    {
        #region Variables
        /// <summary>
        /// Obtained from GetTesterCommCfgObject; it drives the tester during execution and supplies
        /// objhelper and the QITimingParameters limits during grading.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run, and ValidateTest reads only index
        /// 0, so later runs on the same instance do not change what is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, since both read TestId or
        /// TestResultObject from it without a null check.
        /// </summary>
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
        /// Replacing the list with null would make ValidateTest throw on Count.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion
        /// <summary>
        /// An empty starting list means automatic-mode validation without a prior run takes the
        /// "could not capture" FAIL path.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_014()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #region Implementation of iTestCase interface methods

        /// <summary>
        /// Method to Execution of the testcase
        /// </summary>
        /// <returns>bool value to indicate execute test method successfully executed or not.</returns>
        public bool ExecuteTestcase()
        {
            bool toReturn = false;
            // Test case Procedure
            //  1.	Establish communication and set up.


            // Start TestCase.
            m_ObjComm.Start_Service(testCase.TestId);
            // if user selects Testcase to execute
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The VSN_103 type byte comes first, then the bytes UpdatePayload(103) returns,
                // and the whole list goes to StartTestCase_V_1_3.
                List<byte> Msg_103 = new List<byte>() { (byte)MsgType.VSN_103 };
                // add ADT/6o payload
                Msg_103.AddRange(m_ObjComm.objhelper.UpdatePayload(103));

                // cT starts the case, confirms TUT detection and tags the capture, while the ping
                // goes to Priamry_Tx_Coil.
                CoilType cT = CoilType.Spec_3b_primary_Coil;
                // Steps run in a fixed order: start, ping, a 500 wait, detection, then
                // waitforvalidMsgs on the AddStatusMsgs entries with the two-minute limit from
                // QITimingParameters.
                m_ObjComm.StartTestCase_V_1_3(3, cT, SectionID.SECTION_13,
                                              true, true, Msg_103, 
                                              false, -1, true, 0, false, false);
                //  ping coil
                m_ObjComm.Pol_UserInteractions(TestAction.PING, CoilType.Priamry_Tx_Coil);
                // Hard Coded delaye added to wait for agreed Params, capture complete.
                m_ObjComm.WaitFor(500);
                // Confirm TUT Detect
                m_ObjComm.Pol_UserInteractions(TestAction.TUT_DETECT, cT);

                // instead of waiting for static data, validate for expected messages
                m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._2_MinutesDelay, 
                                        m_ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Nothing here checks how waitforvalidMsgs ended; whatever Getupdatedmsgs returns
                // is stored, tagged NONE and with cT.
                qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(),
                                                               ComplianceSubtestEnum.NONE, cT));
            }

            // Runs whether or not the case was selected, pairing the Start_Service call above.
            m_ObjComm.Stop_Service(testCase.TestId);
            return toReturn;
        }

        /// <summary>
        /// Method to Validate the testcase
        /// </summary>
        /// <returns>bool value of Valdiate Test method success or not</returns>
        public bool ValidateTest()
        {
            bool bValidateTest = false;
            // Manual mode grades nothing and leaves the stored result unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first stored capture is graded.
                    bValidateTest = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once the overload has added its sub-results, TestResultObject's own
                    // TestResult is passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture, because the case was unselected or not executed, fails
                    // the whole case with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return bValidateTest;
        }

        /// <summary>
        /// Method to Validate the testcase
        /// </summary>
        /// <returns>bool value of Valdiate Test method success or not</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool toReturn = false;
            // Exceptions from the helpers are logged with the test id and swallowed, and
            // sub-results already added stay in qITest.
            try
            {
                // TD_8_4_33 : Verify phase is Power transfer
                QITestResult qIPwrTfrPhase = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                
                QITestResult qIMsgVerPrs = new QITestResult("TD_8_4_33 : Verify ADT/6o packet", 2);
                
                // This object and the one for number 4 are replaced on each loop pass before being
                // added, so only their numbers carry over.
                QITestResult qIPktSeq = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                
                QITestResult qITResponse = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/6o packet", 4);

                QITestResult qITResponseResults = new QITestResult("TD_8_4_33 : Verify ADT/6o response packets timing", 5);
                // Filterout message and response window
                QIPhaseControl qIphase_inactive_digital_ping = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,
                                                                                                                      Phase_Type.Power_Transfer_Phase, msgType: MsgType.VSN_103, -1, 
                                                                                                                      MsgDecodedEnum.VALIDATION_PASSED, false);

                // Only a power transfer phase holding a VSN_103 decoded with VALIDATION_PASSED is
                // accepted; null ends as a phase FAIL.
                if (qIphase_inactive_digital_ping != null)
                {
                    //for all continuous messages in the power transfer phase get the maximum phase

                    qIphase_inactive_digital_ping = m_ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.VSN_103);

                    // The phase found is swapped for GetMaxPhaseMsgs' result, which all later
                    // packet checks search.
                    qIPwrTfrPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIPwrTfrPhase);
                    // Verify ADT packet
                    QIMsg QI_104_Pkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qIphase_inactive_digital_ping,
                                                                                      MsgType.VSN_103, 1);
                    // The packet GetExpectedPacketfromPhase returns for VSN_103 with argument 1;
                    // its global index and timing are mapped onto sub-result 2.
                    if (QI_104_Pkt != null)
                    {
                        qIMsgVerPrs.UpdateTestResult(TestResult.PASS);
                        qIMsgVerPrs.UpdateTestDesc("Tester sent ADT/6o packet at " + ModuleHelper.FormatTime(QI_104_Pkt.dStartTime));
                        qIMsgVerPrs.Map_TestResult_Index_Timing(QI_104_Pkt.GlobalPktIndex, QI_104_Pkt.dStartTime, QI_104_Pkt.dStopTime);
                        qITest.AddTest(qIMsgVerPrs);
                        // verify insered packet sequence
                        List<MsgType> qIDefaultExpectedSequence = new List<MsgType>()
                        {
                            MsgType.HexaDecimal_FC31,
                            MsgType.VSN_3,
                            MsgType.VSN_103, // ADT type 103
                        };

                        // Set through the out parameter on each pass; only its Count is read.
                        List<MsgType> qIPvtExpectedSequence = null;

                        // Five passes, j from 0 to 4, each passing j to GetQImsgSequencefromList
                        // and labelled with nthDescription(j + 1).
                        for (int j = 0; j < 5; j++)
                        {
                            List<QIMsg> qIMsgSeq = m_ObjComm.objhelper.GetQImsgSequencefromList(qIphase_inactive_digital_ping.qIMsgs,
                                                                                                qIDefaultExpectedSequence,
                                                                                                out qIPvtExpectedSequence,
                                                                                                j, true);

                            qIPktSeq = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(j + 1)
                                                        + " Inserted packet sequence", 3);
                            qITResponse = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(j + 1)
                                                           + " ADT/6o packet", 4);

                            // The match must be exactly three packets long, like the expected
                            // list; otherwise both results for the pass FAIL, the response one
                            // without a description.
                            if (qIMsgSeq.Count == qIDefaultExpectedSequence.Count)
                            {
                                // More than one entry in the out list fails the sequence check
                                // even for a full-length match, and the reply time is still
                                // measured.
                                if (qIPvtExpectedSequence.Count > 1)
                                {
                                    qIPktSeq.UpdateTestResult(TestResult.FAIL);
                                    qIPktSeq.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/6o");
                                }
                                else
                                {
                                    qIPktSeq.UpdateTestResult(TestResult.PASS);
                                    qIPktSeq.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/6o at " + ModuleHelper.FormatTime(qIMsgSeq.First().dStartTime));
                                    qIPktSeq.Map_TestResult_Index_Timing(qIMsgSeq.First().GlobalPktIndex, qIMsgSeq.First().dStartTime, qIMsgSeq.First().dStopTime);
                                }

                                // get response for the last message

                                QIMsg qIncomingMsgfromBSUT = m_ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsgSeq.Last(), MsgDecodedEnum.VALIDATION_PASSED);

                                // The reply is searched in the whole capture, keyed on the last
                                // packet of the matched sequence.
                                if (qIncomingMsgfromBSUT != null)
                                {
                                    // check the $T_Response time
                                    double resposnsetime = qIncomingMsgfromBSUT.dStartTime - qIMsgSeq.Last().dStopTime;

                                    // For a last packet stopping at 7.500 and a reply starting at
                                    // 7.512, T_Response is 0.012; inside t_Response_min to
                                    // t_Response_max, bounds included, it is PASS, and outside it
                                    // is only WARNING.
                                    if (resposnsetime >= m_ObjComm.QITimingParameters.t_Response_min
                                        && resposnsetime <= m_ObjComm.QITimingParameters.t_Response_max)
                                        qITResponse.UpdateTestResult(TestResult.PASS);
                                    else
                                        qITResponse.UpdateTestResult(TestResult.WARNING);

                                    qITResponse.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(resposnsetime) + " at " + ModuleHelper.FormatTime(qIncomingMsgfromBSUT.dStartTime));
                                    qITResponse.Map_TestResult_Index_Timing(qIncomingMsgfromBSUT.GlobalPktIndex, qIncomingMsgfromBSUT.dStartTime, qIncomingMsgfromBSUT.dStopTime);
                                }
                                else
                                {
                                    // A missing reply is a FAIL, timed at the start of the last
                                    // matched packet.
                                    qITResponse.UpdateTestResult(TestResult.FAIL);
                                    qITResponse.UpdateTestDesc("No Response is observed for ADT/6o packet at " + ModuleHelper.FormatTime(qIMsgSeq.Last().dStartTime));
                                }
                            }
                            else
                            {
                                qIPktSeq.UpdateTestResult(TestResult.FAIL);
                                qIPktSeq.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/6o for " + (j + 1) + " time.");
                                qITResponse.UpdateTestResult(TestResult.FAIL);
                            }

                            // Both results are added on each completed pass, so up to five of
                            // each, numbered 3 and 4, land in qITest.
                            qITest.AddTest(qIPktSeq);
                            // added test to validate st_response
                            qITest.AddTest(qITResponse);
                        }
                        //verify the timings of response for all the data packets
                        List<QIMsg> qIDatapackets = qIphase_inactive_digital_ping.qIMsgs.FindAll(x => x.msgType == MsgType.VSN_103);
                        // Replies are gathered for every VSN_103 in the phase, skipping packets
                        // with none, so later indices count replies found rather than packets
                        // sent.
                        List<QIMsg> qIResponsepackets = new List<QIMsg>();
                        //get the response packets
                        foreach (QIMsg qIdatapacket in qIDatapackets)
                        {
                            QIMsg qIRes = m_ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIdatapacket, MsgDecodedEnum.VALIDATION_PASSED);

                            if (qIRes != null) qIResponsepackets.Add(qIRes);
                        }
                        // check timing
                        if (qIResponsepackets.Count >= 5)
                        {
                            // The fifth reply must start less than 60 after the first; replies at
                            // 0, 15, 30, 45 and 62 span 62, so sub-result 5 is added as FAIL.
                            if ((qIResponsepackets[4].dStartTime - qIResponsepackets[0].dStartTime) < 60)
                            {
                            }
                            else
                            {
                                qITResponseResults.UpdateTestDesc("5 responses not received within 60 sec");
                                qITResponseResults.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qITResponseResults);
                            }
                        }
                        else
                        {
                            // Fewer than five replies fails sub-result 5 with the same text as an
                            // overlong span.
                            qITResponseResults.UpdateTestDesc("5 responses not received within 60 sec");
                            qITResponseResults.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITResponseResults);
                        }
                    }
                    else
                    {
                        // A phase without the VSN_103 packet adds only sub-results 1 and 2 and
                        // skips the sequence and timing checks.
                        qIMsgVerPrs.UpdateTestResult(TestResult.FAIL);
                        qIMsgVerPrs.UpdateTestDesc("Tester unable to send ADT/6o data packet.");
                        qITest.AddTest(qIMsgVerPrs);
                    }
                }
                else
                {
                    // With no matching phase only sub-result 1 is added, as FAIL.
                    qIPwrTfrPhase.UpdateTestResult(TestResult.FAIL);
                    qIPwrTfrPhase.UpdateTestDesc("Tester unable to send ADT/6o data packet.");
                    qITest.AddTest(qIPwrTfrPhase);
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STEP,
                    testCase.TestId + "--> ValidateTest()" + e.ToString());
            }

            return toReturn;
        }

        #region "Private Methods"
        /// <summary>
        /// This method will add the expected packets to the Status Message Window.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // The VSN_3 and VSN_103 entries built here are what waitforvalidMsgs watches; each
            // carries the text shown once it is received and the prompt shown while it is not.
            List<StatusMessageElement> msgUpdate = new List<StatusMessageElement>();
            StatusMessageElement statusElements = new StatusMessageElement(MsgType.VSN_3, false, 1);
            statusElements.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusElements.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgUpdate.Add(statusElements);
            StatusMessageElement statusElements1 = new StatusMessageElement(MsgType.VSN_103, false, 2);
            statusElements1.strReceivedExpData = "Tester sent ADT/6o data packet.";
            statusElements1.strNotreceivedExpData = "Tester yet to send ADT/6o data packet, please adjust the coil!";
            msgUpdate.Add(statusElements1);
            return new StatusMessage(msgUpdate, 2);
        }
        #endregion
        #endregion
    }
}
