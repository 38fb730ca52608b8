/*
 * Grades a tester run in which the tester is expected to insert Ctrl_Error_08 packets, reported as
 * ADT/3o, during power transfer. ExecuteTestcase starts the service, loads a payload led by byte
 * 55, prompts removal and re-placement of coil type 5, waits for the messages from AddStatusMsgs
 * and keeps the capture as a QIvalidationhelper. ValidateTest checks the first kept helper: the
 * phase, the packet, five sequence occurrences with their reply times, and the span of the first
 * five replies. The capture must exist before ValidateTest runs, or the parameterless overload
 * reports FAIL.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;

    /// <summary>
    /// Provides methods and properties to test the response to ADT/3o packets
    /// </summary>
    internal class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_008 : iTestCase
    {
        #region public properties.

        /// <summary>
        /// TestObject of test case.TestDetails
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Instance of <see cref="QI_TesterCommCfg"/>
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Instance of <see cref="List<QIvalidationhelper>"/>
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region private variables

        /// <summary>
        /// Instance of QI_TesterCommCfg class.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// test object.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// QIvalidationhelper .
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        #endregion

        #region Constructor .  
        /// <summary>
        /// Initializes a new instance of the <see cref="TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_008" /> class.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_008()
        {
            // Starting with an empty list lets ValidateTest treat a missing capture as Count zero
            // rather than null.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();

        }
        #endregion

        #region public methods

        #region ExecuteTestcase()
        /// <summary>
        /// Run the test case.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool bresult = false;

            // Start_Service and Stop_Service bracket the run whether or not the case is selected.
            // Only a selected case adds a helper.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // Byte 55 leads the payload, followed by the bytes UpdatePayload(55) returns, and
                // the list is passed last to StartTestCase_V_1_3.
                List<byte> Load_RP_0 = new List<byte>() { 55 };
                Load_RP_0.AddRange(ObjComm.objhelper.UpdatePayload(55));

                // coilType feeds the tester start, the placement prompt and the stored helper, so
                // all three stay on the same coil.
                CoilType coilType = CoilType.CoilType_5;
                ObjComm.StartTestCase_V_1_3(3, coilType,
                    SectionID.SE_10,
                    true, true, Load_RP_0);
                // Removal is prompted with CoilType_NA, then WaitFor(500) runs before the
                // placement prompt for coilType, so messages are captured after a new placement.
                ObjComm.Pol_UserInteractions(TestAction.Removal, CoilType.CoilType_NA);
                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.Placement, coilType);

                // The helper is built from Getupdatedmsgs no matter what waitforvalidMsgs returns,
                // so a capture cut short by the two-minute delay is still graded.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bresult;
        }
        #endregion

        #region ValidateTest()
        /// <summary>
        /// Validate the test case.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bValResult = false;
            // Manual mode skips grading entirely and returns false without touching
            // TestResultObject.
            if (ModuleHelper.IsManualMode == false)
            {

                // Only the first helper is used. An empty list, because the case was unselected or
                // never run, is reported as FAIL with a re-run message.
                if (qIvalidationhelpers.Count > 0)
                {
                    bValResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Runs only after the overload has appended its sub-results, feeding
                    // TestResultObject's current result back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return bValResult;
        }
        /// <summary>
        /// QITestCases.iTestCase.ValidateTest
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bTestCaseResult = false;
            try
            {
                // Entries are numbered 1 to 5. invalidResp and Resetauthfail_Msgs are replaced
                // inside the loop before anything is added, so these first instances never reach
                // the report.
                QITestResult Phase_2 = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult Auth_Fail = new QITestResult("TD_8_4_33 : Verify ADT/3o packet", 2);
                QITestResult invalidResp = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult Resetauthfail_Msgs = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/3o packet", 4);
                QITestResult Response_Time = new QITestResult("TD_8_4_33 : Verify ADT/3o response packets timing", 5);

                // A power transfer phase holding a Ctrl_Error_08 decoded as _3_0 must exist. If it
                // does, GetMaxPhaseMsgs chooses the power transfer phase for Ctrl_Error_08 across
                // the helper, and that phase is what the rest reads.
                QIPhaseControl objPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.Ctrl_Error_08, -1, MsgDecodedEnum._3_0, false);

                if (objPhase != null)
                {
                    objPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.Ctrl_Error_08);

                    Phase_2.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(Phase_2);

                    // On success the entry records the packet's time, global index and start and
                    // stop times so the report line points at it.
                    QIMsg Expected_QImsgAtt_Failed = ObjComm.objhelper.GetExpectedPacketfromPhase(objPhase, MsgType.Ctrl_Error_08);

                    if (Expected_QImsgAtt_Failed != null)
                    {
                        Auth_Fail.UpdateTestResult(TestResult.PASS);
                        Auth_Fail.UpdateTestDesc("Tester sent ADT packet at " + ModuleHelper.FormatTime(Expected_QImsgAtt_Failed.dStartTime, Units.MS).ToString(), -1);
                        ModuleHelper.Map_TestResult_Index_Timing(Auth_Fail, Expected_QImsgAtt_Failed.GlobalPktIndex, Expected_QImsgAtt_Failed.dStartTime, Expected_QImsgAtt_Failed.dStopTime);
                        qITest.AddTest(Auth_Fail);

                        // The expected order per occurrence is Ctrl_Alert, ControlError,
                        // Ctrl_Error_08, written RP/0, CE, ADT/3o in the report text.
                        List<MsgType> SequenceMsgs = new List<MsgType>() { MsgType.Ctrl_Alert, MsgType.ControlError, MsgType.Ctrl_Error_08 };
                        List<MsgType> Traversedmessages = null;
                        /* Verifying 5 times that Tester sent the sequence of packets i.e, RP/0 CE ADT/3o packet*/
                        for (int il = 0; il < 5; il++)
                        {
                            // il, from 0 to 4, selects the occurrence. Getting all three messages
                            // back means it was found, and passing also requires Traversedmessages
                            // to have at most one entry. The reply check runs in both found cases.
                            List<QIMsg> gerqIMsgs = ObjComm.objhelper.GetQImsgSequencefromList(objPhase.qIMsgs, SequenceMsgs,
                                out Traversedmessages, il, true);
                            // Fresh entries per pass carry the ordinal from nthDescription(il + 1)
                            // under ids 3 and 4, giving ten added entries over the loop.
                            invalidResp = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(il + 1) + " Inserted packet sequence", 3);
                            Resetauthfail_Msgs = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(il + 1) + " ADT/3o packet", 4);
                            if (gerqIMsgs.Count == SequenceMsgs.Count)
                            {
                                if (Traversedmessages.Count > 1)
                                {
                                    invalidResp.UpdateTestResult(TestResult.FAIL);
                                    invalidResp.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/3o", -1);

                                }
                                else
                                {
                                    invalidResp.UpdateTestResult(TestResult.PASS);
                                    invalidResp.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/3o at " + ModuleHelper.FormatTime(gerqIMsgs.First().dStartTime, Units.MS).ToString(), -1);
                                    ModuleHelper.Map_TestResult_Index_Timing(invalidResp, gerqIMsgs.First().GlobalPktIndex, gerqIMsgs.First().dStartTime, gerqIMsgs.First().dStopTime);
                                }

                                // The reply to the matched Ctrl_Error_08 is searched for across
                                // the full capture, not just the chosen phase.
                                QIMsg ExpectedResponseMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, gerqIMsgs.Last(), MsgDecodedEnum._3_0);
                                if (ExpectedResponseMsg != null)
                                {
                                    // Delta is the reply start minus the packet stop. For example,
                                    // a stop at 20.000 and a reply at 20.010 give 0.010. Inside
                                    // t_Response_min to t_Response_max inclusive this passes,
                                    // outside it warns, and a missing reply fails.
                                    double Delta = ExpectedResponseMsg.dStartTime - gerqIMsgs.Last().dStopTime;

                                    if (Delta >= ObjComm.QITimingParameters.t_Response_min && Delta <= ObjComm.QITimingParameters.t_Response_max)
                                        Resetauthfail_Msgs.UpdateTestResult(TestResult.PASS);

                                    else
                                        Resetauthfail_Msgs.UpdateTestResult(TestResult.WARNING);

                                    ModuleHelper.Map_TestResult_Index_Timing(Resetauthfail_Msgs, ExpectedResponseMsg.GlobalPktIndex, ExpectedResponseMsg.dStartTime, ExpectedResponseMsg.dStopTime);
                                    Resetauthfail_Msgs.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(Delta, Units.MS).ToString() + " at " + ModuleHelper.FormatTime(ExpectedResponseMsg.dStartTime, Units.MS).ToString(), -1);
                                }
                                else
                                {
                                    Resetauthfail_Msgs.UpdateTestResult(TestResult.FAIL);
                                    Resetauthfail_Msgs.UpdateTestDesc("No Response is observed for ADT/3o packet at " + ModuleHelper.FormatTime(gerqIMsgs.Last().dStartTime, Units.MS).ToString(), -1);
                                }



                            }
                            else
                            {
                                // A sequence not found fails both its own entry and the paired
                                // response entry, and the response entry gets no description.
                                invalidResp.UpdateTestResult(TestResult.FAIL);
                                invalidResp.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/3o for " + (il+1).ToString() + " time.", -1);
                                Resetauthfail_Msgs.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(invalidResp);
                            qITest.AddTest(Resetauthfail_Msgs);

                        }
                        /* Verifying that the first five responses to ADT/3o packets are received within 60 sec*/
                        List<QIMsg> Errmsgs = objPhase.qIMsgs.FindAll(x => x.msgType == MsgType.Ctrl_Error_08);
                        // Each Ctrl_Error_08 in the phase is paired with its reply, skipping
                        // packets that got none. Index 4 is therefore the fifth answered packet.
                        List<QIMsg> ExpectedErrorResponseMsgs = new List<QIMsg>();
                        foreach (QIMsg CE08 in Errmsgs)
                        {
                            QIMsg ExpectedResponseMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, CE08, MsgDecodedEnum._3_0);
                            if (ExpectedResponseMsg != null)
                                ExpectedErrorResponseMsgs.Add(ExpectedResponseMsg);
                        }
                        if (ExpectedErrorResponseMsgs.Count >= 5)
                        {
                            // The first and fifth reply starts must be less than 60 apart. For
                            // example, 10.0 and 75.0 differ by 65 and fail. A span under 60 adds
                            // no Response_Time entry.
                            if ((ExpectedErrorResponseMsgs[4].dStartTime - ExpectedErrorResponseMsgs[0].dStartTime) >= 60)
                            {
                                Response_Time.UpdateTestDesc("5 responses not received within 60 sec", -1);
                                Response_Time.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(Response_Time);
                            }
                        }
                        else
                        {
                            // Fewer than five replies fail the timing entry directly.
                            Response_Time.UpdateTestDesc("5 responses not received within 60 sec", -1);
                            Response_Time.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(Response_Time);
                        }
                    }
                    else
                    {
                        // The phase was found but held no expected Ctrl_Error_08, so only entries
                        // 1 and 2 appear.
                        Auth_Fail.UpdateTestResult(TestResult.FAIL);
                        Auth_Fail.UpdateTestDesc("Tester unable to send ADT/3o data packet.", -1);
                        qITest.AddTest(Auth_Fail);
                    }
                }
                else
                {
                    // No suitable phase means only entry 1 is added, with the packet-not-sent
                    // text.
                    Phase_2.UpdateTestResult(TestResult.FAIL);
                    Phase_2.UpdateTestDesc("Tester unable to send ADT/3o data packet.", -1);
                    qITest.AddTest(Phase_2);
                }
            }
            catch (Exception exception)
            {
                // An exception ends grading early: entries already added stay in qITest, and the
                // error is logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exception);
            }
            return bTestCaseResult;
        }
        #endregion

        #region AddStatusMsgs()
        /// <summary>
        /// Add the status messages to validate the test method .
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {

            // These are the status messages ExecuteTestcase passes to waitforvalidMsgs:
            // ControlError, then Ctrl_Error_08, both decoded as _3_0 and numbered 1 and 2. Each
            // has its received and not-yet-received text.
            List<StatusMessageElement> SE = new List<StatusMessageElement>();

            StatusMessageElement SME = new StatusMessageElement(TeldeVio.MsgType.ControlError,
                false, 1, TeldeVio.MsgDecodedEnum._3_0);
            SME.strReceivedExpData = "Tester establishes Communication with BSUT.";
            SME.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            SE.Add(SME);

            SME = new StatusMessageElement(TeldeVio.MsgType.Ctrl_Error_08, false, 2, TeldeVio.MsgDecodedEnum._3_0);
            SME.strReceivedExpData = "Tester sent ADT/3o data packet.";
            SME.strNotreceivedExpData = "Tester yet to send ADT/3o data packet, please adjust the coil!";
            SE.Add(SME);
            return new StatusMessage(SE, 2);
        }

        #endregion

        #endregion

    }
}
