/*
 * Runs one tester scenario that loops a data packet of message type 22 with a randomised payload,
 * captures the exchange, and grades it. ExecuteTestcase drives the tester and appends the captured
 * messages as a QIvalidationhelper to qIvalidationhelpers. ValidateTest later reads only the first
 * entry of that list, so execution must run before validation. The grading checks four things:
 * that a power transfer phase holding type 22 packets exists; that the first such packet falls
 * inside a window after the phase-start message; that at least five packets arrive with checked
 * spacing and each draws a response; and that five responses span less than 60.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;

    #region TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_001
    /// <summary>
    /// Both public entry points dereference testCase without a null check, so it must be assigned
    /// through its property before either runs.
    /// </summary>
    class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_001 : iTestCase
    {
        #region Variable Initialization
        /// <summary>
        /// Obtained from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor; every tester
        /// call, helper lookup and timing parameter in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Holds captured-message sets, one appended per selected execution; validation reads only
        /// index 0, so entries from a repeated run are ignored.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Properties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion

        #region Ctor
        /// <summary>
        /// Creates the list empty rather than null so ValidateTest can test its Count even when
        /// ExecuteTestcase captured nothing.
        /// </summary>
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Execute TestCase
        /// <summary>
        /// Start_Service and Stop_Service bracket the run and both execute even when the test is
        /// not selected; only the capture sequence depends on m_IsSelected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blnRetValue = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // The packet type 22 here must agree with UpdatePayload(22) and with
                // MsgType.TYPE_22 in validation and AddStatusMsgs; changing one without the others
                // makes validation look for packets that were never sent.
                List<QiPacket> DataPackets = new List<QiPacket>() { new QiPacket(3, 0, 22, 0, false, false) };
                DataPackets[0].payload.AddRange(ObjComm.objhelper.UpdatePayload(22));
                // Both packet settings are applied before the list is handed to
                // LoopPacketwithTimer.
                DataPackets[0].PreambleCount = 0;
                DataPackets[0].enableRandomPayload = true;

                CoilType dTestCoilNo = (CoilType)6;
                // Previous test state is cleared before this case's packet is queued for looping,
                // and looping is set up before StartTestCase_V_1_3 starts the sub-test.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.DATA, DataPackets);
                ObjComm.StartTestCase_V_1_3((int)SubTests._24_2_Cxn_PwrXfr_Pwr, dTestCoilNo, SectionID.COILCURRENT, true, false, null, false, -1, true, 0);
                // The user is prompted twice with a WaitFor(500) pause between: first the
                // standby-coil action, then the action for the same coil passed to
                // StartTestCase_V_1_3.
                ObjComm.Pol_UserInteractions(TestAction.COIL_AS_STAND_BY_MODE_ACTION);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.USER_ACTION_NEEDED, dTestCoilNo);
                // Waits using the expectations built by AddStatusMsgs and the two-minute timing
                // parameter; the capture below is stored whatever this wait returns, since its
                // result is not checked.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, dTestCoilNo));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return blnRetValue;
        }
        #endregion

        #region Validation
        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise an empty capture list
        /// yields a FAIL with a re-run hint, and a non-empty one is graded from its first entry
        /// only.
        /// </summary>
        public bool ValidateTest()
        {
            bool blnRetValue = false;


            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blnRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result object's current TestResult, as left by the sub-test
                    // grading, back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return blnRetValue;
        }

        /// <summary>
        /// Grades one capture into sub-results numbered 1 to 4 added to qITest. Each stage runs
        /// only if the previous one located its message. A missing phase therefore yields just
        /// sub-result 1, and a missing phase-start message yields just 1 and 2. Any exception is
        /// logged, and the sub-results added so far remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnRetValue = false;
            try
            {
                QITestResult qITest_1 = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult qITest_2 = new QITestResult("TD_8_4_24 : Verify ADT/1e packet", 2);
                QITestResult qITest_3 = null;
                QITestResult qITest_4 = new QITestResult("TD_8_4_24 : Verify ADT/1e response packets timing", 4);

                // This first lookup only decides whether a power transfer phase with type 22
                // packets exists; the phase actually examined afterwards is the one
                // GetMaxPhaseMsgs returns, which replaces it.
                QIPhaseControl qiPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWERTRANSFER_5, 0, 0, MsgType.TYPE_22);
                if (qiPhaseControl != null)
                {
                    qiPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.POWERTRANSFER_5, MsgType.TYPE_22);
                    qITest_1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_1);

                    // The FC31 message decoded as CALIBRATIONPHASE anchors all later timing; its
                    // iMsgInd is passed to GetQImessage, which searches the helper's message list
                    // rather than the phase's.
                    QIMsg qiMsgStartofPhase = ObjComm.objhelper.GetExpectedQIMessage(qiPhaseControl.qIMsgs, MsgType.HexaDecimal_FC31, MsgDecodedEnum.CALIBRATIONPHASE, 0);
                    if (qiMsgStartofPhase != null)
                    {
                        QIMsg qiMsgExpected = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.TYPE_22, MsgCategory.QiRPMessages, 0, qiMsgStartofPhase.iMsgInd);
                        if (qiMsgExpected != null)
                        {
                            // Both bounds are strict: with the phase start at 10.0, a packet at
                            // 12.3 passes, while one at exactly 11.0 or 15.0 fails.
                            if (qiMsgExpected.dStartTime < qiMsgStartofPhase.dStartTime + 5 && qiMsgExpected.dStartTime > qiMsgStartofPhase.dStartTime + 1)
                                qITest_2.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_2.UpdateTestResult(TestResult.FAIL);

                            qITest_2.UpdateTestDesc("ADT/1e packet is sent at " + ModuleHelper.FormatTime(qiMsgExpected.dStartTime) +
                                                  " Limits[ " + ModuleHelper.FormatTime(qiMsgStartofPhase.dStartTime + 1) +
                                                  "~" + ModuleHelper.FormatTime(qiMsgStartofPhase.dStartTime + 5) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_2, qiMsgExpected.GlobalPktIndex, qiMsgExpected.dStartTime, qiMsgExpected.dStopTime);
                            qITest.AddTest(qITest_2);
                        }
                        else
                        {
                            qITest_2.UpdateTestResult(TestResult.FAIL);
                            qITest_2.UpdateTestDesc("Tester failed to send ADT/1e data packet.");
                            qITest.AddTest(qITest_2);
                        }

                        // At least five type 22 packets are required; only the first five are
                        // graded one by one, while the response timing check further down walks
                        // the whole list.
                        List<QIMsg> lstQImsggroup = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiPhaseControl.qIMsgs, MsgType.TYPE_22);
                        if (lstQImsggroup.Count >= 5)
                        {
                            int sOneSecValPktSeq = 1;
                            for (int groupInd = 0; groupInd < 5; groupInd++)
                            {
                                if (groupInd != 4)
                                    ObjComm.objhelper.validateTimingbetweenMsgs(qITest_2, lstQImsggroup[groupInd], lstQImsggroup[groupInd + 1], 3, false, 2);
                                // A new sub-result 3 is built per packet, titled with a running
                                // count from 1 to 5, so five entries numbered 3 are added.
                                qITest_3 = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/1e packet - {0}", sOneSecValPktSeq++), 3);
                                QIMsg qiMsgResp = ObjComm.objhelper.GetQImessageResponse(qiPhaseControl.qIMsgs, lstQImsggroup[groupInd], MsgDecodedEnum.UNKNOWN_MESSAGE);
                                if (qiMsgResp != null)
                                {
                                    // A response of type EPOL_65535 or RPT_65513 passes; any other
                                    // response type is only a warning, and no response at all is a
                                    // FAIL.
                                    if ((qiMsgResp != null && qiMsgResp.msgType == MsgType.EPOL_65535) || (qiMsgResp != null && qiMsgResp.msgType == MsgType.RPT_65513))
                                        qITest_3.UpdateTestResult(TestResult.PASS);
                                    else
                                        qITest_3.UpdateTestResult(TestResult.TST_RESULT_WARNING);

                                    qITest_3.UpdateTestDesc("Response generated for ADT/1e data packet is " + qiMsgResp.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiMsgResp.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_3, qiMsgResp.GlobalPktIndex, qiMsgResp.dStartTime, qiMsgResp.dStopTime);
                                }
                                else
                                {
                                    qITest_3.UpdateTestResult(TestResult.FAIL);
                                    qITest_3.UpdateTestDesc("No response is generated for ADT/1e data packet at " + ModuleHelper.FormatTime(lstQImsggroup[groupInd].dStartTime));

                                }

                                qITest.AddTest(qITest_3);
                            }

                            // Responses are looked up again, this time in the helper's message
                            // list instead of the phase's, for every packet in the group; packets
                            // without a response are skipped, so this list can be shorter than the
                            // group.
                            List<QIMsg> lstQImsggroupRespmsg = new List<QIMsg>();
                            foreach (var item in lstQImsggroup)
                            {
                                QIMsg qiMsgResp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, item, MsgDecodedEnum.UNKNOWN_MESSAGE);
                                if (qiMsgResp != null)
                                    lstQImsggroupRespmsg.Add(qiMsgResp);
                            }

                            if(lstQImsggroupRespmsg.Count>=5)
                            {
                                // Measures from the first to the fifth found response: responses
                                // at 20.0 and 38.0 give 18, under 60, and no sub-result 4 is
                                // added; a gap of 60 or more, or fewer than five responses, adds
                                // sub-result 4 as FAIL.
                                if ((lstQImsggroupRespmsg[4].dStartTime - lstQImsggroupRespmsg[0].dStartTime) < 60)
                                {

                                }
                                else
                                {
                                    qITest_4.UpdateTestDesc("5 responses not received within 60 sec");
                                    qITest_4.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITest_4);
                                }
                            }
                            else
                            {
                                qITest_4.UpdateTestDesc("5 responses not received within 60 sec");
                                qITest_4.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qITest_4);
                            }
                        }
                        else
                        {
                            // Fewer than five packets yields a single sub-result 3 with no count
                            // in its title, marked FAIL; neither the spacing checks nor sub-result
                            // 4 run.
                            qITest_3 = new QITestResult("TD_8_4_24 : Verify Response of ADT/1e packet", 3);
                            qITest_3.UpdateTestResult(TestResult.FAIL);
                            qITest_3.UpdateTestDesc("Tester unable to send atleast 5 ADT/1e packets");
                            qITest.AddTest(qITest_3);
                        }
                    }
                    else
                    {
                        qITest_2.UpdateTestResult(TestResult.FAIL);
                        qITest_2.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(qITest_2);
                    }
                }
                else
                {

                    qITest_1.UpdateTestResult(TestResult.FAIL);
                    qITest_1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/1e packets.");
                    qITest.AddTest(qITest_1);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id; false is still returned, and the
                // caller still re-applies whatever result was set before the throw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return blnRetValue;
        }
        #endregion

        #region Status Message
        /// <summary>
        /// Builds the expectations used by the capture wait: a TYPE_3 message at position 1, then a
        /// TYPE_22 message at position 2, each with text for when it is received and for when it is
        /// still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgExpList = new List<StatusMessageElement>();

            StatusMessageElement BC0exp = new StatusMessageElement(MsgType.TYPE_3, false, (int)StatusMsgPosition.POS_1, MsgDecodedEnum.UNKNOWN_MESSAGE);
            BC0exp.strReceivedExpData = "Tester establishes Communication with BSUT.";
            BC0exp.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgExpList.Add(BC0exp);

            StatusMessageElement RP0exp = new StatusMessageElement(MsgType.TYPE_22, false, (int)StatusMsgPosition.POS_2, MsgDecodedEnum.UNKNOWN_MESSAGE);
            RP0exp.strReceivedExpData = "Tester sent ADT/1e data packet.";
            RP0exp.strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!";
            msgExpList.Add(RP0exp);

            StatusMessage msgTemp = new StatusMessage(msgExpList, 2);

            return msgTemp;
        }

        #endregion
    }
    #endregion
}
