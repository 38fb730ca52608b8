/*
 * Runs and grades one power-transfer-phase timing case in which the tester inserts ADT_76 packets
 * among RP/CE traffic and the device's replies are timed. ExecuteTestcase starts the service,
 * configures the run with a blocked coil and a one-byte header plus generated payload, performs
 * two user interactions, waits for traffic and stores the capture as a QIvalidationhelper.
 * ValidateTest reads the first stored helper, so it must run after ExecuteTestcase; an empty list
 * is reported as NONE. The grading overload appends numbered sub-results to the result object:
 * phase presence, the first ADT_76 packet, five sequence and response-time checks, and a 60-second
 * span check over five responses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;
using QiDataModel;
using TelroTra;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Each instance keeps its own list of captured runs; the tester communication object is
    /// fetched once in the constructor and used for both stimulus and message lookup.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_015 : iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, since both read TestId and
        /// TestResultObject from it without a null check.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        TestCaseDetails testObj = null;

        /// <summary>
        /// Filled by ExecuteTestcase with one entry per selected run; ValidateTest only ever grades
        /// index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }


        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_015()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Created empty here so ValidateTest can test Count even when ExecuteTestcase never
            // added a capture.
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bTestResult = false;

            // The service is started whether or not the case is selected, and the Stop_Service
            // call below pairs with it on the normal path.
            ObjComm.Start_Service(testCase.TestId);
            // An unselected case sends nothing and leaves qIvalidationhelpers empty, which
            // ValidateTest later reports as "Could not capture complete messages".
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region TP_8_4_33_TEST_PTX/CPX/POW_S13_TIM_015
                // The payload is one leading byte followed by the bytes UpdatePayload(118)
                // returns; the combined list goes to StartTestCase_V_1_3.
                List<byte> lstDataBytes = new List<byte> { 0x76 };
                lstDataBytes.AddRange(ObjComm.objhelper.UpdatePayload(118));
                // The same coil value is used for the second interaction and stored in the
                // validation helper, so changing it affects both.
                CoilType ct = CoilType.BLOCKED;

                ObjComm.StartTestCase_V_1_3
                    (
                        (int)TeldeVio.Phase_Type.Power_Transfer_Phase,
                        ct,
                        SectionID.PTX_ID_100,
                        true,
                        true,
                        lstDataBytes,
                        false
                    );

                #region New Code
                // The first interaction uses the OPEN coil, then a 500 wait, then a second
                // interaction with the blocked coil; the captured traffic is only read after both.
                ObjComm.Pol_UserInteractions(TestAction.INSERT_MANUALLY, CoilType.OPEN);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.NO, ct);
                // Waits using a count of 10, the two-minute delay parameter and the current update
                // count; no status-message list is passed here.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount);
                // The snapshot from Getupdatedmsgs is taken after the wait, so it holds the
                // traffic gathered during the interactions above.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, ct));
                #endregion

                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId);

            return bTestResult;
        }

        public bool ValidateTest()
        {
            bool bTestResult = false;

            // In manual mode nothing is graded, false is returned and the result object is left
            // unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the sub-results are added, the result object's own TestResult is
                    // passed back to UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NONE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }  // if manual Mode
            return bTestResult;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bTestResult = false;
            try
            {
                // The five result objects carry fixed indexes 1 to 5; indexes 3 and 4 are rebuilt
                // on each loop pass below, so the instances created here are never added.
                QITestResult qIPTx_Chk = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);

                QITestResult temqItestres2 = new QITestResult("TD_8_4_33 : Verify ADT/7e packet", 2);
                QITestResult temqItestres3 = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult temqItestres4 = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/7e packet", 4);
                QITestResult temqItestres5 = new QITestResult("TD_8_4_33 : Verify ADT/7e response packets timing", 5);

                // This call serves only as a presence check: a null means no Power Transfer Phase
                // with an ADT_76 message was found, and the value is then replaced by the
                // GetMaxPhaseMsgs result.
                QIPhaseControl ptx_AV_CPX_PowDetails = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_76);
                if (ptx_AV_CPX_PowDetails != null)
                {
                    #region Build Hi-Resolution Test
                    ptx_AV_CPX_PowDetails = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_76);


                    //All sub_requirements are satisfied for TP_8_4_33_TEST_PTX/CPX/POW_S13_TIM_015

                    // TestResult
                    qIPTx_Chk.UpdateTestResult(TestResult.PASS);
                    // The phase result is added as PASS before any packet check, so it always
                    // precedes the other sub-results in qITest.
                    qITest.AddTest(qIPTx_Chk);


                    #region TR_1
                    /********************Get the Data Value messages*********************/
                    QIMsg ptx_AV_CPX_POW_TR_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(ptx_AV_CPX_PowDetails, MsgType.ADT_76, 1);
                    // A null here means no ADT_76 packet was found in the chosen phase messages;
                    // only index 2 is then added as NONE, and the sequence and TR_5 checks are
                    // skipped.
                    if (ptx_AV_CPX_POW_TR_msg != null)
                    {
                        #region TestResult

                        temqItestres2.UpdateTestResult(TestResult.PASS);
                        temqItestres2.UpdateTestDesc("Tester sent ADT/7e packet at " + ModuleHelper.FormatTime(ptx_AV_CPX_POW_TR_msg.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(temqItestres2, ptx_AV_CPX_POW_TR_msg.GlobalPktIndex,
                                    ptx_AV_CPX_POW_TR_msg.dStartTime, ptx_AV_CPX_POW_TR_msg.dStopTime);
                        qITest.AddTest(temqItestres2);

                        // A sequence counts as found only when exactly these three message types
                        // come back, so First() and Last() below always see a non-empty list.
                        List<MsgType> msgs = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_76 };
                        List<MsgType> sErrorDesc = null;
                        // Five passes, each appending one index-3 and one index-4 result, so ten
                        // entries are added whatever the outcome; i + 1 labels each pass.
                        for (int i = 0; i < 5; i++)
                        {
                            List<QIMsg> expmsgslist = ObjComm.objhelper.GetQImsgSequencefromList(ptx_AV_CPX_PowDetails.qIMsgs, msgs, out sErrorDesc, i, true);

                            temqItestres3 = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted packet sequence", 3);
                            temqItestres4 = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/7e packet", 4);

                            if (expmsgslist.Count == msgs.Count)
                            {
                                // Zero or one error entries still pass the sequence; two or more
                                // give NONE, yet the response time below is still measured.
                                if (sErrorDesc.Count > 1)
                                {
                                    temqItestres3.UpdateTestResult(TestResult.NONE);
                                    temqItestres3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7e");
                                }
                                else
                                {
                                    temqItestres3.UpdateTestResult(TestResult.PASS);
                                    temqItestres3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/7e at " + ModuleHelper.FormatTime(expmsgslist.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(temqItestres3, expmsgslist.First().GlobalPktIndex,
                                        expmsgslist.First().dStartTime, expmsgslist.First().dStopTime);
                                }
                                // The reply is searched in all captured messages of the helper,
                                // not just the phase messages, and must decode as ADT_CRC5_VALID.
                                QIMsg rspmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, expmsgslist.Last(), MsgDecodedEnum.ADT_CRC5_VALID);
                                if (rspmsg != null)
                                {
                                    // The gap runs from the end of the ADT_76 packet to the start
                                    // of the reply: stop at 4.200 and reply start at 4.205 give
                                    // 0.005, which passes if it falls inclusively between
                                    // t_Response_min and t_Response_max.
                                    double tResponse = rspmsg.dStartTime - expmsgslist.Last().dStopTime;

                                    if (tResponse >= ObjComm.QITimingParameters.t_Response_min && tResponse <= ObjComm.QITimingParameters.t_Response_max)
                                        temqItestres4.UpdateTestResult(TestResult.PASS);
                                    else
                                        temqItestres4.UpdateTestResult(TestResult.FAIL);

                                    temqItestres4.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(tResponse) + " at " + ModuleHelper.FormatTime(rspmsg.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(temqItestres4, rspmsg.GlobalPktIndex,
                                        rspmsg.dStartTime, rspmsg.dStopTime);
                                }
                                else
                                {
                                    // A missing reply gives NONE rather than FAIL.
                                    temqItestres4.UpdateTestResult(TestResult.NONE);
                                    temqItestres4.UpdateTestDesc("No Response is observed for ADT/7e packet at " + ModuleHelper.FormatTime(expmsgslist.Last().dStartTime));
                                }
                            }
                            else
                            {
                                // With an incomplete sequence both results are NONE, and no timing
                                // is mapped for either.
                                temqItestres3.UpdateTestResult(TestResult.NONE);
                                temqItestres3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7e for " + (i + 1) + " time.");
                                temqItestres4.UpdateTestResult(TestResult.NONE);
                            }
                            qITest.AddTest(temqItestres3);
                            qITest.AddTest(temqItestres4);
                        }
                        #endregion

                        #region TR_5
                        // Every ADT_76 message in the phase is paired with its reply; unanswered
                        // packets are skipped, so lstRspMsgs can be shorter than lstRPMsgs.
                        List<QIMsg> lstRPMsgs = ptx_AV_CPX_PowDetails.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_76);
                        List<QIMsg> lstRspMsgs = new List<QIMsg>();
                        foreach (var iterRPmsg in lstRPMsgs)
                        {
                            var iterRspMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, iterRPmsg, MsgDecodedEnum.ADT_CRC5_VALID);
                            if (iterRspMsg != null)
                                lstRspMsgs.Add(iterRspMsg);
                        }

                        // Fewer than five replies go to the else branch and give NONE.
                        if (lstRspMsgs.Count >= 5)
                        {
                            // The span is from the first reply to the fifth: starts at 12.0 and
                            // 70.5 give 58.5 and add nothing, while 12.0 and 72.1 give 60.1 and
                            // add index 5 as NONE.
                            if (!((lstRspMsgs[4].dStartTime - lstRspMsgs[0].dStartTime) < 60))
                            {
                                temqItestres5.UpdateTestDesc("5 responses not received within 60 sec");
                                temqItestres5.UpdateTestResult(TestResult.NONE);
                                qITest.AddTest(temqItestres5);
                            }
                        }
                        else
                        {
                            temqItestres5.UpdateTestDesc("5 responses not received within 60 sec");
                            temqItestres5.UpdateTestResult(TestResult.NONE);
                            qITest.AddTest(temqItestres5);
                        }
                        #endregion
                    }
                    else
                    {
                        // The phase result was already added as PASS, so the missing packet shows
                        // up only in this index-2 entry.
                        temqItestres2.UpdateTestResult(TestResult.NONE);
                        temqItestres2.UpdateTestDesc("Tester unable to send ADT/7e data packet.");
                        qITest.AddTest(temqItestres2);
                    }
                    #endregion


                    #endregion
                }
                else
                {
                    // No matching phase was found, so only index 1 is reported and no packet
                    // checks run.
                    qIPTx_Chk.UpdateTestResult(TestResult.NONE);
                    qIPTx_Chk.UpdateTestDesc("Tester unable to send ADT/7e data packet.");
                    qITest.AddTest(qIPTx_Chk);
                }
            }
            catch (Exception excp)
            {
                // Sub-results added before the exception stay in qITest; the exception is only
                // logged with the test id, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEEP_DEBUGGING, testCase.TestId + "--> ValidateTest()" + excp);
            }  // try-catch
            return bTestResult;
        }

        /// <summary>
        /// Builds two expected-message entries in order: ControlError first, then ADT_76, each with
        /// the text for received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msges = new List<StatusMessageElement>();

			//Msg 1----------
            StatusMessageElement msg1 = new StatusMessageElement(TeldeVio.MsgType.ControlError, false, 1);
            msg1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            msg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msges.Add(msg1);

            //Msg 2----------
            StatusMessageElement msg2 = new StatusMessageElement(TeldeVio.MsgType.ADT_76, false, 2);
            msg2.strReceivedExpData = "Tester sent ADT/7e data packet.";
            msg2.strNotreceivedExpData = "Tester yet to send ADT/7e data packet, please adjust the coil!";
            msges.Add(msg2);

            // The list and the count 2 are handed to StatusMessage together; keep the count in
            // step with the number of entries if one is added.
            return new StatusMessage(msges,2);
        }
    }
}
