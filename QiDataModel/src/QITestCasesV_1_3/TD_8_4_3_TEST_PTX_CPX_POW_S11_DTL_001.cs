/*
 * Runs one tester session that inserts an ADC/end packet during power transfer, then grades what
 * was captured. ExecuteTestcase starts the service, builds the packet, and drives the Subject_3
 * coil setup. It then waits on the conditions from AddStatusMsgs and appends the captured messages
 * as a QIvalidationhelper. ValidateTest grades only the first entry of that list, so it has to run
 * after ExecuteTestcase on the same instance. The detailed ValidateTest overload adds sub-results
 * to the test's result object in a fixed order: the power transfer phase, the ADC/end packet, and
 * then an inserted-sequence result and a response result for each of four occurrences.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The caller assigns testCase before ExecuteTestcase or ValidateTest runs, since both read its
    /// TestId and TestResultObject.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_001 : QiDataModel.QITestCases.iTestCase
    {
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
        /// Holds the captures made by ExecuteTestcase. Each run appends one entry, and validation
        /// reads index 0 only, so a second run on the same instance is never graded.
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
        /// Gets the comm object from GetTesterCommCfgObject with false and starts with an empty
        /// capture list, so ValidateTest called before any run reports NEEDS_REVIEW.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Start_Service and Stop_Service bracket the run whether or not the test is selected; when
        /// it is not selected, nothing is captured and qIvalidationhelpers stays empty.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _ItestPass = false;

            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> FodPacket = new List<byte>();

                // The list returned by EnumDecodeV_1_3 for ADC is extended in place with two zero
                // bytes and becomes the last argument of StartTestCase_V_1_3.
                FodPacket = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADC, -1);
                FodPacket.Add(0x00);
                FodPacket.Add(0x00);

                CoilType testeCoil = CoilType.Subject_3;

                ObjComm.StartTestCase_V_1_3(3,
                    testeCoil, SectionID.Source_Capabilities_Phase, true,
                    true, FodPacket);

                // The load command targets the PRIMARY coil first; only after WaitFor(500) is the
                // user asked to place the Subject_3 coil, and only then does the wait for messages
                // begin.
                ObjComm.Pol_UserInteractions(TestAction.Cmd_Fod_Load_Mod, CoilType.PRIMARY, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Place_Coil, testeCoil, true);

                // The wait uses the AddStatusMsgs conditions with the two-minute timing parameter.
                // Whatever Getupdatedmsgs then returns is stored with ComplianceSubtestEnum.NONE
                // and the coil that was used.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, testeCoil));
            }

            ObjComm.Stop_Service(testCase.TestId);
            return _ItestPass;
        }



        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise the first capture goes
        /// to the overload below; with no capture, the overall result becomes NEEDS_REVIEW with a
        /// re-run note.
        /// </summary>
        public bool ValidateTest()
        {
            bool _ItestPass = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    _ItestPass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the overload has added its sub-results, the result object's current
                    // TestResult is passed back into UpdateTestResult.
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
        /// """ TD_8_4_3 : Verify ADC/end packet """
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _IRetVal = false;
            try
            {

                QITestResult _test1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult _test2 = new QITestResult("TD_8_4_3 : Verify ADC/end Packet", 2);
                QITestResult _test3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult _test4 = new QITestResult("TD_8_4_3 : Verify Response of ADC/end Packet", 4);

                {
                      // This lookup, with ADC_Code_Digit and 0, only decides which branch runs.
                      // Every later check works on the phase returned by GetMaxPhaseMsgs, not on
                      // the one found here.
                      QIPhaseControl ObjPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.AuxiliaryDataControl, 0, MsgDecodedEnum.ADC_Code_Digit);
                    if (ObjPhase != null)
                    {
                        ObjPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.AuxiliaryDataControl);
                        _test1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(_test1);

                        // Looks up an ADC packet in the chosen phase with argument 1. A null
                        // result sets the packet check to NEEDS_REVIEW and skips the sequence loop
                        // entirely.
                        QIMsg tp = ObjComm.objhelper.GetExpectedPacketfromPhase(ObjPhase, MsgType.AuxiliaryDataControl, 1);
                        if (tp != null)
                        {
                            _test2.UpdateTestResult(TestResult.PASS);
                            _test2.UpdateTestDesc("Tester sent ADC/end packet at " + ModuleHelper.FormatTime(tp.dStartTime, Units.MILLI_SEC));
                            ModuleHelper.Map_TestResult_Index_Timing(_test2, tp.GlobalPktIndex, tp.dStartTime, tp.dStopTime);
                            qITest.AddTest(_test2);

                            // Each occurrence must appear as RP, then Control Error, then ADC, and
                            // the checks below index the match by these positions 0 to 2.
                            List<MsgType> iexp = new List<MsgType>() { MsgType.RPx, MsgType.ControlError, MsgType.AuxiliaryDataControl };
                            List<MsgType> iAct;
                            // Passes i as the occurrence index for four passes. Each pass builds
                            // fresh _test3 and _test4 objects and adds both, so the instances
                            // created before the loop are never recorded.
                            for (int i = 0; i < 4; i++)
                            {
                                _test3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1)
                                    + " Inserted Packet sequence",3);
                                _test4 = new QITestResult("TD_8_4_3 : Verify Response of "
                                    + ModuleHelper.nthDescription(i + 1) + " ADC/end Packet", 4);
                                List<QIMsg> T1QIMsgList = ObjComm.objhelper.GetQImsgSequencefromList(ObjPhase.qIMsgs, iexp, out iAct, i);
                                // A null list compares as unequal to 3 and takes the else branch,
                                // just like a short match. Each later UpdateTestDesc replaces the
                                // description: with RP/2, an ADC/end code digit of 0 and one iAct
                                // entry, _test3 stays NEEDS_REVIEW and ends with the ADC/end
                                // description.
                                if (T1QIMsgList?.Count == iexp.Count)
                                {
                                    if (T1QIMsgList[0].msgType == MsgType.RPx)
                                    {
                                        // An RP value of 0 passes. Any other value sets
                                        // NEEDS_REVIEW and puts the decoded value into the
                                        // description.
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

                                    // ADC/end is confirmed by a code digit of 0; any other value,
                                    // or none at all, goes to review. A pass here keeps an RP result
                                    // above that was set to review.
                                    if (T1QIMsgList[2].msgType == MsgType.AuxiliaryDataControl)
                                    {
                                        // The ADC packet's index and timing replace the RP
                                        // packet's mapping on _test3.
                                        QIMsgElement tpp = ObjComm.objhelper.GetQIdecodedElement(T1QIMsgList[2].iMsgElements, MsgDecodedEnum.ADC_Code_Digit);

                                        ModuleHelper.Map_TestResult_Index_Timing(_test3,
                                                T1QIMsgList[2].GlobalPktIndex, T1QIMsgList[2].dStartTime, T1QIMsgList[2].dStopTime);
                                        if (tpp != null && tpp.ParamValue == 0)
                                        {
                                            if (_test3.TestResult != TestResult.NEEDS_REVIEW)
                                                _test3.UpdateTestResult(TestResult.PASS);
                                            _test3.UpdateTestDesc("Tester sent ADC/end in the sequence, at "
                                                + ModuleHelper.FormatTime(T1QIMsgList[2].dStartTime));
                                        }
                                        else
                                        {
                                            _test3.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                            _test3.UpdateTestDesc("Tester unable to send ADC/end in the sequence, at "
                                                + ModuleHelper.FormatTime(T1QIMsgList[2].dStartTime));
                                        }
                                    }

                                    // A wrong order goes to review; otherwise a pass is set only
                                    // when neither check above went to review.
                                    if (iAct.Count > 1)
                                    {
                                        _test3.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                        _test3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/end");
                                    }
                                    else if (_test3.TestResult != TestResult.NEEDS_REVIEW)
                                    {
                                        _test3.UpdateTestResult(TestResult.PASS);
                                        _test3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADC/end at "
                                            + ModuleHelper.FormatTime(T1QIMsgList.First().dStartTime));
                                        // Maps the ADC packet's index together with the first
                                        // packet's start and stop times.
                                        ModuleHelper.Map_TestResult_Index_Timing(_test3,
                                            T1QIMsgList[2].GlobalPktIndex, T1QIMsgList.First().dStartTime, T1QIMsgList.First().dStopTime);
                                    }

                                    // The response is searched for in the whole phase message
                                    // list, starting from the ADC packet of this occurrence. If
                                    // the match holds no ADC entry, _test4 is added without any
                                    // update.
                                    QIMsg tpp2 = T1QIMsgList.Find(x => x.msgType == MsgType.AuxiliaryDataControl);
                                    if (tpp2 != null)
                                    {
                                        QIMsg tpp3 = ObjComm.objhelper.GetQImessageResponse(ObjPhase.qIMsgs, tpp2);
                                        if (tpp3 != null)
                                        {
                                            // Only a Sel_Def_pwr_end or SRQPT response passes, and
                                            // any other type fails. The description names the
                                            // response type in both cases.
                                            if (tpp3.msgType == MsgType.Sel_Def_pwr_end || tpp3.msgType == MsgType.SRQPT)
                                                _test4.UpdateTestResult(TestResult.PASS);
                                            else
                                                _test4.UpdateTestResult(TestResult.FAIL);
                                            _test4.UpdateTestDesc("BSUT generated " + tpp3.msgType + " response for ADC/end packet at "
                                        + ModuleHelper.FormatTime(tpp3.dStartTime));
                                            ModuleHelper.Map_TestResult_Index_Timing(_test4, tpp3.GlobalPktIndex, tpp3.dStartTime, tpp3.dStopTime);
                                        }
                                        else
                                        {
                                            _test4.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                            _test4.UpdateTestDesc("No Response is observed for ADC/end packet at " + ModuleHelper.FormatTime(tpp2.dStartTime));
                                        }
                                    }

                                }
                                else
                                {
                                    // Both results for this occurrence go to review. _test4 gets
                                    // no description here.
                                    _test3.UpdateTestResult(TestResult.NEEDS_REVIEW);
                                    _test3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/end for " 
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
                            _test2.UpdateTestDesc("Tester unable to send ADC/end data packet.");
                            qITest.AddTest(_test2);
                        }

                    }
                    else
                    {
                        _test1.UpdateTestResult(TestResult.NEEDS_REVIEW);
                        _test1.UpdateTestDesc("Tester unable to send ADC/end data packet.");
                        qITest.AddTest(_test1);
                    }

                }
            }
            catch (Exception ex)
            {
                // Logging is the only handling: no result is set for the failure.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);

            }
            return _IRetVal;
        }


        /// <summary>
        /// Builds the two conditions that ExecuteTestcase waits on: a Control Error as element 1,
        /// and an ADC packet filtered by ADC_Code_Digit with 0 as element 2. Each condition carries
        /// the text for its received and not-yet-received states, and the StatusMessage is built
        /// with 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> listMessageElement = new List<StatusMessageElement>();
            StatusMessageElement tp = new StatusMessageElement(MsgType.ControlError, false, 1);
            tp.strReceivedExpData = "Tester establishes Communication with BSUT.";
            tp.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            listMessageElement.Add(tp);

            StatusMessageElement tp2 = new StatusMessageElement(MsgType.AuxiliaryDataControl, false, 2, MsgDecodedEnum.ADC_Code_Digit,0);
            tp2.strReceivedExpData = "Tester sent ADC/end data packet.";
            tp2.strNotreceivedExpData = "Tester yet to send ADC/end, please adjust the coil!";
            listMessageElement.Add(tp2);

            return new StatusMessage(listMessageElement, 2);
        }
    }
}
