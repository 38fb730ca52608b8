/*
 * Runs one tester scenario that loops a data packet of message type 119 with a randomised payload,
 * captures what comes back, and grades the capture. ExecuteTestcase drives the tester and appends
 * the capture as a QIvalidationhelper to qIvalidationhelpers; ValidateTest reads only the first
 * entry, so it depends on a prior execution. Grading confirms a power transfer phase with type 119
 * packets and times the first packet against the phase-start message. It also checks spacing and
 * responses for five packets, and requires five responses within a span under 60.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;

    #region TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_014
    /// <summary>
    /// testCase is used unchecked by both ExecuteTestcase and ValidateTest, so it has to be set
    /// through its property before either is called.
    /// </summary>
    class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_014 : iTestCase
    {
        #region Variable Initialization
        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; all tester control,
        /// message helpers and timing parameters are reached through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// One captured-message set is appended per selected run, but validation only ever uses
        /// index 0, so later runs on the same instance are not graded.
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
        /// The list starts empty, not null, so the Count test in ValidateTest holds even when
        /// nothing was captured.
        /// </summary>
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_014()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Execute TestCase
        /// <summary>
        /// The service is started and stopped around the run whether or not the test is selected;
        /// m_IsSelected gates only packet setup, tester driving and capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool blnRetValue = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // Type 119 appears again in UpdatePayload(119), MsgType.TYPE_119 in validation and
                // AddStatusMsgs; all must change together, or grading searches for a packet type
                // the tester never looped.
                List<QiPacket> DataPackets = new List<QiPacket>() { new QiPacket(3, 0, 119, 0, false, false) };
                DataPackets[0].payload.AddRange(ObjComm.objhelper.UpdatePayload(119));
                // Both settings are made on the packet before the list reaches
                // LoopPacketwithTimer.
                DataPackets[0].PreambleCount = 0;
                DataPackets[0].enableRandomPayload = true;

                CoilType dTestCoilNo = (CoilType)6;
                // The tester's previous case is cleared first, then the packet loop is configured,
                // and only then does StartTestCase_V_1_3 begin the sub-test with the coil chosen
                // above.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.DATA, DataPackets);
                ObjComm.StartTestCase_V_1_3((int)SubTests._24_2_Cxn_PwrXfr_Pwr, dTestCoilNo, SectionID.COILCURRENT, true, false, null, false, -1, true, 0);
                // Two user prompts separated by WaitFor(500): the standby-coil action first, then
                // the action for the test coil.
                ObjComm.Pol_UserInteractions(TestAction.COIL_AS_STAND_BY_MODE_ACTION);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.USER_ACTION_NEEDED, dTestCoilNo);
                // The wait uses AddStatusMsgs and the two-minute timing parameter; its outcome is
                // not checked, so the capture is stored even if the expected messages never
                // appeared.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, dTestCoilNo));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return blnRetValue;
        }
        #endregion

        #region Validation
        /// <summary>
        /// Manual mode skips grading and returns false. In automatic mode, no capture gives a FAIL
        /// with a re-run hint; otherwise the first capture is graded.
        /// </summary>
        public bool ValidateTest()
        {
            bool blnRetValue = false;


            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blnRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The result object's own TestResult, as set during sub-test grading, is
                    // passed back into UpdateTestResult.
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
        /// Adds sub-results 1 to 4 to qITest in stages, each needing the previous stage's message.
        /// With no phase only sub-result 1 is added; with no phase-start message, sub-results 1 and
        /// 2. An exception is logged and leaves earlier sub-results in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnRetValue = false;
            try
            {
                QITestResult qITest_1 = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult qITest_2 = new QITestResult("TD_8_4_24 : Verify ADT/7o packet", 2);
                QITestResult qITest_3 = null;
                QITestResult qITest_4 = new QITestResult("TD_8_4_24 : Verify ADT/7o response packets timing", 4);

                // This lookup only establishes that the phase exists for the pass/fail of
                // sub-result 1; GetMaxPhaseMsgs then supplies the phase that is actually examined.
                QIPhaseControl qiPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWERTRANSFER_5, 0, 0, MsgType.TYPE_119);
                if (qiPhaseControl != null)
                {
                    qiPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.POWERTRANSFER_5, MsgType.TYPE_119);
                    qITest_1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_1);

                    // The FC31 message decoded as CALIBRATIONPHASE is the timing anchor; its
                    // iMsgInd is given to GetQImessage, which searches the helper's messages, not
                    // only the phase's.
                    QIMsg qiMsgStartofPhase = ObjComm.objhelper.GetExpectedQIMessage(qiPhaseControl.qIMsgs, MsgType.HexaDecimal_FC31, MsgDecodedEnum.CALIBRATIONPHASE, 0);
                    if (qiMsgStartofPhase != null)
                    {
                        QIMsg qiMsgExpected = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.TYPE_119, MsgCategory.QiRPMessages, 0, qiMsgStartofPhase.iMsgInd);
                        if (qiMsgExpected != null)
                        {
                            // The window is open at both ends: for a phase start at 30.0, a packet
                            // at 32.0 passes, but one at 31.0 or 35.0 fails.
                            if (qiMsgExpected.dStartTime < qiMsgStartofPhase.dStartTime + 5 && qiMsgExpected.dStartTime > qiMsgStartofPhase.dStartTime + 1)
                                qITest_2.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_2.UpdateTestResult(TestResult.FAIL);

                            qITest_2.UpdateTestDesc("ADT/7o packet is sent at " + ModuleHelper.FormatTime(qiMsgExpected.dStartTime) +
                                                  " Limits[ " + ModuleHelper.FormatTime(qiMsgStartofPhase.dStartTime + 1) +
                                                  "~" + ModuleHelper.FormatTime(qiMsgStartofPhase.dStartTime + 5) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_2, qiMsgExpected.GlobalPktIndex, qiMsgExpected.dStartTime, qiMsgExpected.dStopTime);
                            qITest.AddTest(qITest_2);
                        }
                        else
                        {
                            qITest_2.UpdateTestResult(TestResult.FAIL);
                            qITest_2.UpdateTestDesc("Tester failed to send ADT/7o data packet.");
                            qITest.AddTest(qITest_2);
                        }

                        // Five or more type 119 packets are needed; the loop grades exactly the
                        // first five, and the later response-span check iterates over all of them.
                        List<QIMsg> lstQImsggroup = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiPhaseControl.qIMsgs, MsgType.TYPE_119);
                        if (lstQImsggroup.Count >= 5)
                        {
                            int sOneSecValPktSeq = 1;
                            for (int groupInd = 0; groupInd < 5; groupInd++)
                            {
                                if (groupInd != 4)
                                    ObjComm.objhelper.validateTimingbetweenMsgs(qITest_2, lstQImsggroup[groupInd], lstQImsggroup[groupInd + 1], 3, false, 2);
                                // Each of the five packets gets its own sub-result numbered 3,
                                // titled with a count from 1 to 5.
                                qITest_3 = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/7o packet - {0}", sOneSecValPktSeq++), 3);
                                QIMsg qiMsgResp = ObjComm.objhelper.GetQImessageResponse(qiPhaseControl.qIMsgs, lstQImsggroup[groupInd], MsgDecodedEnum.UNKNOWN_MESSAGE);
                                if (qiMsgResp != null)
                                {
                                    // EPOL_65535 or RPT_65513 counts as a pass, another response
                                    // type gives a warning, and a missing response is a FAIL.
                                    if ((qiMsgResp != null && qiMsgResp.msgType == MsgType.EPOL_65535) || (qiMsgResp != null && qiMsgResp.msgType == MsgType.RPT_65513))
                                        qITest_3.UpdateTestResult(TestResult.PASS);
                                    else
                                        qITest_3.UpdateTestResult(TestResult.TST_RESULT_WARNING);

                                    qITest_3.UpdateTestDesc("Response generated for ADT/7o data packet is " + qiMsgResp.msgType.ToString() + " at " + ModuleHelper.FormatTime(qiMsgResp.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_3, qiMsgResp.GlobalPktIndex, qiMsgResp.dStartTime, qiMsgResp.dStopTime);
                                }
                                else
                                {
                                    qITest_3.UpdateTestResult(TestResult.FAIL);
                                    qITest_3.UpdateTestDesc("No response is generated for ADT/7o data packet at " + ModuleHelper.FormatTime(lstQImsggroup[groupInd].dStartTime));

                                }

                                qITest.AddTest(qITest_3);
                            }

                            // The second response lookup searches the helper's full message list
                            // for each packet in the group and keeps only responses found, so
                            // fewer than five can result.
                            List<QIMsg> lstQImsggroupRespmsg = new List<QIMsg>();
                            foreach (var item in lstQImsggroup)
                            {
                                QIMsg qiMsgResp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, item, MsgDecodedEnum.UNKNOWN_MESSAGE);
                                if (qiMsgResp != null)
                                    lstQImsggroupRespmsg.Add(qiMsgResp);
                            }

                            if(lstQImsggroupRespmsg.Count>=5)
                            {
                                // The span is the first found response to the fifth: 5.0 to 50.0
                                // gives 45, under 60, and no sub-result 4 is added; 60 or more, or
                                // fewer than five responses, records sub-result 4 as FAIL.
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
                            // With fewer than five packets a single sub-result 3, without a count
                            // in its title, is marked FAIL, and no spacing checks or sub-result 4
                            // follow.
                            qITest_3 = new QITestResult("TD_8_4_24 : Verify Response of ADT/7o packet", 3);
                            qITest_3.UpdateTestResult(TestResult.FAIL);
                            qITest_3.UpdateTestDesc("Tester unable to send atleast 5 ADT/7o packets");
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
                    qITest_1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/7o packets.");
                    qITest.AddTest(qITest_1);
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the test id, false is returned, and the caller
                // re-applies the result already set.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return blnRetValue;
        }
        #endregion

        #region Status Message
        /// <summary>
        /// Defines what the capture wait looks for: a TYPE_3 message at position 1 and a TYPE_119
        /// message at position 2, each paired with a received text and a not-yet-received text
        /// prompting coil adjustment.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgExpList = new List<StatusMessageElement>();

            StatusMessageElement BC0exp = new StatusMessageElement(MsgType.TYPE_3, false, (int)StatusMsgPosition.POS_1, MsgDecodedEnum.UNKNOWN_MESSAGE);
            BC0exp.strReceivedExpData = "Tester establishes Communication with BSUT.";
            BC0exp.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgExpList.Add(BC0exp);

            StatusMessageElement RP0exp = new StatusMessageElement(MsgType.TYPE_119, false, (int)StatusMsgPosition.POS_2, MsgDecodedEnum.UNKNOWN_MESSAGE);
            RP0exp.strReceivedExpData = "Tester sent ADT/7o data packet.";
            RP0exp.strNotreceivedExpData = "Tester yet to send ADT/7o data packet, please adjust the coil!";
            msgExpList.Add(RP0exp);

            StatusMessage msgTemp = new StatusMessage(msgExpList, 2);

            return msgTemp;
        }

        #endregion
    }
    #endregion
}
