/*
 * Runs one tester session that inserts an ADT/1e data packet during power transfer, then grades
 * the capture. ExecuteTestcase builds the packet from the ADT_HS type byte and a payload from
 * UpdatePayload, starts the test on the Subject_3 coil and waits on the AddStatusMsgs conditions.
 * It then appends the captured messages. ValidateTest grades only the first capture, so it must
 * follow ExecuteTestcase. Grading adds sub-results in order: the phase, the ADT/1e packet, and
 * then a sequence result and a response result for each of four occurrences. The sequence check
 * looks at the RP value and the order only, not at the data packet's content.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The caller assigns testCase before either ExecuteTestcase or ValidateTest, since both read
    /// its TestId and TestResultObject.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_009 : QiDataModel.QITestCases.iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm;}
            set { m_ObjComm = value;}
        }
        
        /// <summary>
        /// Each run appends one capture, and validation reads index 0 only.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Holds the payload from the latest ExecuteTestcase call; each run replaces it rather than
        /// appending to it.
        /// </summary>
        List<byte> payload = new List<byte>();
        /// <summary>
        /// Starts with an empty capture list, so validating before any run gives NEEDS_REVIEW.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The service is started and stopped whether or not the test is selected; an unselected
        /// test captures nothing.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _ItestPass = false;

            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The packet is the ADT_HS enum value cast to one byte, followed by the payload
                // that UpdatePayload returns for the same type.
                payload = ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_HS);

                List<byte> FodPacket = new List<byte>() { (byte)MsgType.ADT_HS };
                FodPacket.AddRange(payload);

                CoilType testeCoil = CoilType.Subject_3;


                ObjComm.StartTestCase_V_1_3(3,
                    testeCoil, SectionID.Source_Capabilities_Phase, true,
                    true, FodPacket);

                // The load command goes to PRIMARY first, and after WaitFor(500) the user places
                // the Subject_3 coil; waiting for messages follows both steps.
                ObjComm.Pol_UserInteractions(TestAction.Cmd_Fod_Load_Mod, CoilType.PRIMARY, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil, testeCoil, true);

                // Waits on the AddStatusMsgs conditions with the two-minute timing parameter, then
                // stores the messages from Getupdatedmsgs with the coil used.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, testeCoil));
            }

            ObjComm.Stop_Service(testCase.TestId);
            return _ItestPass;
        }



        /// <summary>
        /// Manual mode skips grading. With no capture, the overall result is set to NEEDS_REVIEW
        /// with a re-run note.
        /// </summary>
        public bool ValidateTest()
        {
            bool _ItestPass = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    _ItestPass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NEEDS_REVIEW);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return _ItestPass;
        }


        /// <summary>
        /// """ TD_8_4_3 : Verify ADT/1e packet """
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Adds one sub-result if the phase lookup fails, two if the ADT/1e packet is missing,
            // and ten otherwise. An exception keeps the results added so far.
            bool _IRetVal = false;
            try
            {

                QITestResult _test1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult _test2 = new QITestResult("TD_8_4_3 : Verify ADT/1e Packet", 2);
                QITestResult _test3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult _test4 = new QITestResult("TD_8_4_3 : Verify Response of ADT/1e Packet", 4);

                {
                      // This lookup, with DataAvailable_id_CE, -1 and false, only chooses the
                      // branch; the later checks use the phase from GetMaxPhaseMsgs.
                      QIPhaseControl ObjPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_HS, -1, MsgDecodedEnum.DataAvailable_id_CE, false);
                    if (ObjPhase != null)
                    {
                        ObjPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_HS);
                        _test1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(_test1);

                        // A null packet sets the packet check to NEEDS_REVIEW and skips the
                        // four-occurrence loop.
                        QIMsg tp = ObjComm.objhelper.GetExpectedPacketfromPhase(ObjPhase, MsgType.ADT_HS, 1);
                        
                        if (tp != null)
                        {
                            _test2.UpdateTestResult(TestResult.PASS);
                            _test2.UpdateTestDesc("Tester sent ADT/1e packet at " + ModuleHelper.FormatTime(tp.dStartTime, Units.MILLI_SEC));
                            ModuleHelper.Map_TestResult_Index_Timing(_test2, tp.GlobalPktIndex, tp.dStartTime, tp.dStopTime);
                            qITest.AddTest(_test2);

                            // Each occurrence must match RP, then Control Error, then ADT_HS, and
                            // positions 0 to 2 of the match follow this order.
                            List<MsgType> iexp = new List<MsgType>() { MsgType.RPx, MsgType.ControlError, MsgType.ADT_HS };
                            List<MsgType> iAct;
                           // Checks four occurrences with i as the index. The fresh _test3 and
                           // _test4 built in each pass are the only ones recorded.
                           for (int i = 0; i < 4; i++)
                            {
                                List<QIMsg> T1QIMsgList = ObjComm.objhelper.GetQImsgSequencefromList(ObjPhase.qIMsgs, iexp, out iAct, i);
                                _test3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1)
                                    + " Inserted Packet sequence", 3);
                                _test4 = new QITestResult("TD_8_4_3 : Verify Response of " 
                                    + ModuleHelper.nthDescription(i + 1) + " ADT/1e Packet", 4);
                                // A null list fails this comparison like a short one. Tracing a
                                // case: RP/3 with one iAct entry sets NEEDS_REVIEW, the else-if
                                // below is skipped, and the RP description stays.
                                if (T1QIMsgList?.Count == iexp.Count)
                                {
                                    if (T1QIMsgList[0].msgType == MsgType.RPx)
                                    {
                                        // An RP value of 0 passes; any other value sets review and
                                        // shows the decoded value.
                                        QIMsgElement tpp = ObjComm.objhelper.GetQIdecodedElement(T1QIMsgList[0].iMsgElements, MsgDecodedEnum.RP);

                                        ModuleHelper.Map_TestResult_Index_Timing(_test3,
                                                T1QIMsgList[0].GlobalPktIndex, T1QIMsgList[0].dStartTime, T1QIMsgList[0].dStopTime);
                                        if (tpp.ParamValue == 0)
                                        {
                                            _test3.UpdateTestResult(TestResult.PASS);
                                            _test3.UpdateTestDesc("Tester sent RP/0 in the sequence, at "
                                                + ModuleHelper.FormatTime(T1QIMsgList.First().dStartTime));
                                        }
                                        else
                                        {
                                            _test3.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                            _test3.UpdateTestDesc("Tester sent RP/" + tpp.DecodedVal + " in the sequence, at "
                                                + ModuleHelper.FormatTime(T1QIMsgList.First().dStartTime));
                                        }
                                    }

                                    // A wrong order goes to review; otherwise a pass is set only
                                    // when the RP check above did not go to review.
                                    if (iAct.Count > 1)
                                    {
                                        _test3.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                        _test3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/1e");
                                    }
                                    else if (_test3.TestResult != TestResult.NEEDS_REVIEW)
                                    {
                                        _test3.UpdateTestResult(TestResult.PASS);
                                        _test3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/1e at "
                                            + ModuleHelper.FormatTime(T1QIMsgList.First().dStartTime));
                                    }

                                    // The response is searched for in the whole phase list,
                                    // starting from this occurrence's ADT_HS packet; without one,
                                    // _test4 is added unchanged.
                                    QIMsg tpp2 = T1QIMsgList.Find(x => x.msgType == MsgType.ADT_HS);
                                    if (tpp2 != null)
                                    {
                                        QIMsg tpp3 = ObjComm.objhelper.GetQImessageResponse(ObjPhase.qIMsgs, tpp2);
                                        if (tpp3 != null)
                                        {
                                            // SRQPT or Restart_power_transfer_Packet passes, and
                                            // PTx or Sel_Def_pwr_end fails. Any other type leaves
                                            // the result as it was, but the description is still
                                            // set, with the start time of the sequence's last
                                            // packet rather than the response's.
                                            if (tpp3.msgType == MsgType.SRQPT || tpp3.msgType == MsgType.Restart_power_transfer_Packet)
                                                _test4.UpdateTestResult(TestResult.PASS);
                                            else if (tpp3.msgType == MsgType.PTx || tpp3.msgType == MsgType.Sel_Def_pwr_end)
                                                _test4.UpdateTestResult(TestResult.FAIL);
                                            _test4.UpdateTestDesc("BSUT generated " + tpp3.msgType + " response for ADT/1e packetat at"
                                        + ModuleHelper.FormatTime(T1QIMsgList.Last().dStartTime));
                                            ModuleHelper.Map_TestResult_Index_Timing(_test4, tpp3.GlobalPktIndex, tpp3.dStartTime, tpp3.dStopTime);

                                        }
                                        else
                                        {
                                            _test4.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                            _test4.UpdateTestDesc("No Response is observed for ADT/1e packet at " + ModuleHelper.FormatTime(tpp2.dStartTime));
                                        }
                                    }

                                }
                                else
                                {
                                    // The sequence and the response for this occurrence both go to
                                    // review.
                                    _test3.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                    _test3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/1e for "
                                        + ModuleHelper.nthDescription(i+1) + " time.");
                                    _test4.UpdateTestResult(TestResult.NEEDS_REVIEW);

                                }

                                qITest.AddTest(_test3);
                                qITest.AddTest(_test4);
                            }
                        }
                        else
                        {
                            _test2.UpdateTestResult(TestResult.NEEDS_REVIEW);
                            _test2.UpdateTestDesc("Tester unable to send ADT/1e data packet.");
                            qITest.AddTest(_test2);
                        }

                    }
                    else
                    {
                        _test1.UpdateTestResult(TestResult.NEEDS_REVIEW);
                        _test1.UpdateTestDesc("Tester unable to send ADT/1e data packet.");
                        qITest.AddTest(_test1);
                    }

                }
            }
            catch (Exception ex)
            {
                // The error is only logged; no result is set for it.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);

            }
            return _IRetVal;
        }


        /// <summary>
        /// Builds the two wait conditions: a Control Error as element 1 and an ADT_HS packet as
        /// element 2, with no decoded-field filter, each carrying received and not-yet-received
        /// text.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> listMessageElement = new List<StatusMessageElement>();
            StatusMessageElement tp = new StatusMessageElement(MsgType.ControlError, false, 1);
            tp.strReceivedExpData = "Tester establishes Communication with BSUT.";
            tp.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            listMessageElement.Add(tp);

            StatusMessageElement tp2 = new StatusMessageElement(MsgType.ADT_HS, false, 2);
            tp2.strReceivedExpData = "Tester sent ADT/1e data packet.";
            tp2.strNotreceivedExpData = "Tester yet to send ADT/1e, please adjust the coil!";
            listMessageElement.Add(tp2);

            return new StatusMessage(listMessageElement, 2);
        }
    }
}
