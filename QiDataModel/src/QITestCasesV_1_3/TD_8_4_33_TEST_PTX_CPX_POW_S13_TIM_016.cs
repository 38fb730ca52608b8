/*
 * Runs and grades a power-transfer-phase timing case built like its ADT_76 counterpart but with
 * ADT_7o packets inserted among RP/CE traffic. ExecuteTestcase sets up a blocked-coil run with a
 * one-byte header plus generated payload, performs two user interactions, waits using the status
 * messages from AddStatusMsgs, and stores the capture in qIvalidationhelpers. ValidateTest grades
 * only the first stored capture and must follow ExecuteTestcase. The grading overload appends
 * results for the phase, the first ADT_7o packet, five RP/CE/ADT_7o sequences with response times,
 * and a check that five replies arrive within 60 seconds.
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
    /// Holds per-instance capture state in qIvalidationhelpers; the communication object obtained
    /// in the constructor drives both the stimulus and the message lookups.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_016 : iTestCase
    {
        /// <summary>
        /// Has to be set before either public method runs, because both dereference TestId and
        /// TestResultObject directly.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }

        QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        TestCaseDetails testObj = null;

        /// <summary>
        /// ExecuteTestcase appends at most one helper per selected run; validation looks only at
        /// index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_016()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starting with an empty list lets ValidateTest use Count to detect a run that
            // captured nothing.
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bTestResult = false;

            // Started even for unselected cases; Stop_Service at the end closes it on the normal
            // path.
            ObjComm.Start_Service(testCase.TestId);
            // Skipping this block leaves no capture, and validation then reports NONE with the
            // re-run hint.
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region TP_8_4_33_TEST_PTX/CPX/POW_S13_TIM_016
                // One leading byte is followed by the bytes from UpdatePayload(119), and the
                // combined list is passed to StartTestCase_V_1_3.
                List<byte> lstDataBytes = new List<byte> { 0x77 };
                lstDataBytes.AddRange(ObjComm.objhelper.UpdatePayload(119));
                // The blocked coil value is used by the second interaction and recorded in the
                // helper, so both change together.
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
                // The OPEN-coil interaction comes first, then a 500 wait, then the blocked-coil
                // interaction; capture is read only after both.
                ObjComm.Pol_UserInteractions(TestAction.INSERT_MANUALLY, CoilType.OPEN);

                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.NO, ct);

                // The list from AddStatusMsgs is passed to the wait, together with the count of
                // 10, the two-minute delay and the current update count.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Getupdatedmsgs is read after the wait, so the helper holds the traffic gathered
                // during the interactions.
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

            // Manual mode grades nothing and returns false without touching the result object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once sub-results are added, the result object's current TestResult is fed
                    // back through UpdateTestResult.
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
                QITestResult qIPTx_Chk = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);

                // Indexes 1 to 5 are fixed per result; indexes 3 and 4 are recreated on each loop
                // pass, so these initial instances are never added.
                QITestResult temqItestres2 = new QITestResult("TD_8_4_33 : Verify ADT/7o packet", 2);
                QITestResult temqItestres3 = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult temqItestres4 = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/7o packet", 4);
                QITestResult temqItestres5 = new QITestResult("TD_8_4_33 : Verify ADT/7o response packets timing", 5);

                // Used as a presence test only: null means no Power Transfer Phase containing
                // ADT_7o, and a non-null value is replaced by the GetMaxPhaseMsgs result.
                QIPhaseControl ptx_AV_CPX_PowDetails = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_7o);

                if (ptx_AV_CPX_PowDetails != null)
                {
                    #region Build Hi-Resolution Test
                    ptx_AV_CPX_PowDetails = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_7o);


                    //All sub_requirements are satisfied for TP_8_4_33_TEST_PTX/CPX/POW_S13_TIM_016

                    // TestResult
                    qIPTx_Chk.UpdateTestResult(TestResult.PASS);

                    // The phase PASS is added first, ahead of every packet-level result.
                    qITest.AddTest(qIPTx_Chk);


                    #region TR_1
                    /********************Get the Data Value messages*********************/

                    QIMsg ptx_AV_CPX_POW_TR_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(ptx_AV_CPX_PowDetails, MsgType.ADT_7o, 1);
                    // When no ADT_7o packet is found, only index 2 is added as NONE and both the
                    // sequence loop and TR_5 are skipped.
                    if (ptx_AV_CPX_POW_TR_msg != null)
                    {
                        #region TestResult

                        temqItestres2.UpdateTestResult(TestResult.PASS);
                        temqItestres2.UpdateTestDesc("Tester sent ADT/7o packet at " + ModuleHelper.FormatTime(ptx_AV_CPX_POW_TR_msg.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(temqItestres2, ptx_AV_CPX_POW_TR_msg.GlobalPktIndex,
                                    ptx_AV_CPX_POW_TR_msg.dStartTime, ptx_AV_CPX_POW_TR_msg.dStopTime);
                        qITest.AddTest(temqItestres2);

                        // A match requires exactly these three types to come back, which keeps the
                        // First() and Last() calls below on a non-empty list.
                        List<MsgType> msgs = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADT_7o };
                        List<MsgType> sErrorDesc = null;
                        // Each of the five passes appends one index-3 and one index-4 result,
                        // giving ten entries in total; i + 1 names the pass.
                        for (int i = 0; i < 5; i++)
                        {
                            List<QIMsg> expmsgslist = ObjComm.objhelper.GetQImsgSequencefromList(ptx_AV_CPX_PowDetails.qIMsgs, msgs, out sErrorDesc, i, true);

                            temqItestres3 = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted packet sequence", 3);
                            temqItestres4 = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/7o packet", 4);

                            if (expmsgslist.Count == msgs.Count)
                            {
                                // More than one error entry marks the sequence NONE, while zero or
                                // one passes; the reply timing is measured either way.
                                if (sErrorDesc.Count > 1)
                                {
                                    temqItestres3.UpdateTestResult(TestResult.NONE);
                                    temqItestres3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7o ");
                                }
                                else
                                {
                                    temqItestres3.UpdateTestResult(TestResult.PASS);
                                    temqItestres3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/7o at " + ModuleHelper.FormatTime(expmsgslist.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(temqItestres3, expmsgslist.First().GlobalPktIndex,
                                        expmsgslist.First().dStartTime, expmsgslist.First().dStopTime);
                                }
                                // The reply is looked up among all captured messages of the helper
                                // and must decode as ADT_CRC5_VALID.
                                QIMsg rspmsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, expmsgslist.Last(), MsgDecodedEnum.ADT_CRC5_VALID);
                                if (rspmsg != null)
                                {
                                    // Measured from the ADT_7o stop time to the reply start: 8.100
                                    // and 8.106 give 0.006, a PASS only if it lies inclusively
                                    // between t_Response_min and t_Response_max.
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
                                    // No reply is reported as NONE, not FAIL.
                                    temqItestres4.UpdateTestResult(TestResult.NONE);
                                    temqItestres4.UpdateTestDesc("No Response is observed for ADT/7o packet at " + ModuleHelper.FormatTime(expmsgslist.Last().dStartTime));
                                }
                            }
                            else
                            {
                                // An incomplete sequence sets both results to NONE and maps no
                                // timing for them.
                                temqItestres3.UpdateTestResult(TestResult.NONE);
                                temqItestres3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/7o for " + (i + 1) + " time.");
                                temqItestres4.UpdateTestResult(TestResult.NONE);
                            }
                            qITest.AddTest(temqItestres3);
                            qITest.AddTest(temqItestres4);
                        }
                        #endregion

                        #region TR_5
                        // Each ADT_7o message in the phase is paired with its reply; packets
                        // without one are dropped, so fewer replies than packets is possible.
                        List<QIMsg> lstRPMsgs = ptx_AV_CPX_PowDetails.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_7o);
                        List<QIMsg> lstRspMsgs = new List<QIMsg>();
                        foreach (var iterRPmsg in lstRPMsgs)
                        {
                            var iterRspMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, iterRPmsg, MsgDecodedEnum.ADT_CRC5_VALID); 
                            if (iterRspMsg != null)
                                lstRspMsgs.Add(iterRspMsg);
                        }

                        // Under five replies gives NONE through the else branch.
                        if (lstRspMsgs.Count >= 5)
                        {
                            // First reply at 5.0 and fifth at 64.0 give 59.0 and add nothing; a
                            // fifth at 66.2 gives 61.2 and adds index 5 as NONE.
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
                        // The phase was already reported PASS, so this entry alone records the
                        // missing packet.
                        temqItestres2.UpdateTestResult(TestResult.NONE);
                        temqItestres2.UpdateTestDesc("Tester unable to send ADT/7o data packet.");

                        qITest.AddTest(temqItestres2);
                    }
                    #endregion

                    #endregion
                }
                else
                {
                    // Without the phase only index 1 is reported and the packet checks are not
                    // run.
                    qIPTx_Chk.UpdateTestResult(TestResult.NONE);
                    qIPTx_Chk.UpdateTestDesc("Tester unable to send ADT/7o data packet.");
                    qITest.AddTest(qIPTx_Chk);
                }
            }
            catch (Exception excp)
            {
                // The exception is logged with the test id at DEEP_DEBUGGING; results added before
                // it remain and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEEP_DEBUGGING, testCase.TestId + "--> ValidateTest()" + excp);
            }  // try-catch
            return bTestResult;
        }

        /// <summary>
        /// Builds two expected-message entries, ControlError then ADT_7o, each with text for the
        /// received and not-yet-received states, used by the wait in ExecuteTestcase.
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
            StatusMessageElement msg2 = new StatusMessageElement(TeldeVio.MsgType.ADT_7o, false, 2);
            msg2.strReceivedExpData = "Tester sent ADT/7o data packet.";
            msg2.strNotreceivedExpData = "Tester yet to send ADT/7o data packet, please adjust the coil!";
            msges.Add(msg2);

            // The count 2 goes with the two entries; keep it in step if entries are added or
            // removed.
            return new StatusMessage(msges, 2);
        }
    }
}
