/*
 * Injects an ADC packet with two payload bytes into a tester-driven power-control run, captures
 * the message traffic, and grades how the tester inserted and repeated that packet.
 * ExecuteTestcase opens the tester service, builds the payload, starts the case, runs selection
 * and then execution, waits for the status messages from AddStatusMsgs, stores the capture in
 * qIvalidationhelpers and closes the service. ValidateTest then grades the first stored capture
 * through its overload. That overload appends numbered sub-results for the phase, the packet, four
 * inserted sequences and their responses. In automatic mode ExecuteTestcase must run first, or the
 * list is empty and the case is failed.
 */
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QiDataModel.QITestCases;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as the ADC/auth case, but sends ADC/rst. It expects RequestModelID 5, has no
    /// authentication prompt, and expects an ADConfirm response.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_004 : iTestCase
    {
        /// <summary>
        /// Backs ObjComm. Every tester call and every objhelper parse in both methods goes through
        /// this object, so replacing it through the setter changes the tester used by later calls.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backs testCase. Both ExecuteTestcase and ValidateTest read its TestId and
        /// TestResultObject without a null check, so it must be set before either is called.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one QIvalidationhelper for each capture run. ExecuteTestcase appends to it and
        /// ValidateTest reads only index 0, so running twice on one instance still grades the first
        /// capture.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }

        /// <summary>
        /// Builds the instance with the tester configuration object returned by
        /// GetTesterCommCfgObject(false) and an empty capture list.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        /// <summary>
        /// Replacing this list changes what ValidateTest grades, because it reads index 0 of
        /// whichever list is set.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// There is no profile prompt, so a selected case always runs the capture. Start_Service
        /// and Stop_Service still bracket the run, and the method returns false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Never reassigned. The outcome is carried by qIvalidationhelpers and
            // TestResultObject, not by this value.
            bool _bReturn = false;
            ObjComm.Start_Service(testCase.TestId);
            // When the case is not selected, no capture is stored. A later ValidateTest in
            // automatic mode then marks the case FAIL with the capture message.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // This empty list is replaced on the next line by the list EnumDecodeV_1_3
                // returns, and the two bytes are appended to that returned list.
                List<byte> MsgByteVal = new List<byte>();
                // The ADC encoding comes first, then two payload bytes that differ from the auth
                // case.
                MsgByteVal = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADC);
                // If the ADC encoding is n bytes long, the payload is n + 2 bytes, ending 0x28
                // then 0x00.
                MsgByteVal.Add(0x28);
                MsgByteVal.Add(0x0);
                // The same coil mode is stored with the capture, together with the messages.
                CoilType DutType1 = CoilType.ASCII_MODE_2;
                // The case is started in ASCII_MODE_2. Selection uses ASCII_MODE_1, then execution
                // switches back to DutType1 after a 500 ms pause.
                ObjComm.StartTestCase_V_1_3(3, DutType1, SectionID.PTx_CPx_Power_Control, true, true, MsgByteVal);
                ObjComm.Pol_UserInteractions(TestAction.Selection, CoilType.ASCII_MODE_1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Execution, DutType1, true, true);
                // Waits up to two minutes for the ADC/rst status messages. The capture is stored
                // whether or not they arrive.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Getupdatedmsgs supplies the captured messages, tagged
                // ComplianceSubtestEnum.NONE, with the coil mode used for execution.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, DutType1));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return _bReturn;
        }

        /// <summary>
        /// In automatic mode, grades the first capture into TestResultObject. With no capture it
        /// fails the case. In manual mode nothing is changed and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool _result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload only returns its _bReturn, which stays false, so _result is
                    // false on every path.
                    _result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Runs after the overload returns, including when the overload caught and
                    // logged an exception, so the result is written back on every graded path.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // The result is set to FAIL regardless of its current value, so an earlier
                    // PASS is overwritten when no capture exists.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return _result;
        }

        /// <summary>
        /// Appends sub-results to qITest. If every step is reached, it adds 1 + 1 + 8 = 10 entries.
        /// If no matching phase is found, it adds only a failed 1. If the phase is found but no
        /// packet, it adds 1 and a failed 2.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never set to true, so this overload reports its outcome only through qITest.
            bool _bReturn = false;
            try
            {
                // qITest3 and qITest4 are recreated on every loop pass, so the instances created
                // here are never appended.
                QITestResult qITestResult = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_4_3 : Verify ADC/rst Packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITest4 = new QITestResult("TD_8_4_3 : Verify Response of ADC/rst Packet", 4);
                QIPhaseControl Phase;
                // Value 5 marks the reset request. It must match the check inside the sequence
                // loop and the one in AddStatusMsgs.
                Phase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.CoilTuningRequest, 5, MsgDecodedEnum.RequestModelID);
                if (Phase != null)
                {

                    // Grading uses the Power Transfer phase with the most CoilTuningRequest
                    // messages, not necessarily the phase matched above.
                    Phase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.CoilTuningRequest);
                    qITestResult.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITestResult);

                    // ADC/rst Packet
                    QIMsg _expectedMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase, MsgType.CoilTuningRequest, 1);
                    // A null means no CoilTuningRequest was found in the chosen phase. Then only
                    // sub-result 2 is added, as FAIL, and the sequence loop is skipped.
                    if (_expectedMsg != null)
                    {
                        qITest2.UpdateTestResult(TestResult.PASS);
                        qITest2.UpdateTestDesc("Tester sent ADC/rst packet at " + ModuleHelper.FormatTime(_expectedMsg.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, _expectedMsg.GlobalPktIndex, _expectedMsg.dStartTime, _expectedMsg.dStopTime);
                        qITest.AddTest(qITest2);
                        // sent more than one time //
                        List<MsgType> tosearch = new List<MsgType>
                        {
                            MsgType.RenegotiationRequest,
                            MsgType.ControlError,
                            MsgType.CoilTuningRequest
                        };
                        // Overwritten through the out parameter by each search, so each pass
                        // judges only its own result.
                        List<MsgType> lst_qimsg2 = null;
                        // Four passes, one for each expected RP, CE, ADC/rst insertion. j is the
                        // occurrence index passed to the search.
                        for (int j = 0; j < 4; j++)
                        {
                            // Searches the chosen phase's message list for the j-th occurrence of
                            // the tosearch pattern.
                            List<QIMsg> lst_qimsg = ObjComm.objhelper.GetQImsgSequencefromList(Phase.qIMsgs, tosearch, out lst_qimsg2, j, true);
                            // nthDescription(j + 1) names the attempt, so for example j = 0
                            // produces the first inserted sequence.
                            qITest3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(j + 1) + " Inserted Packet sequence", 3);
                            qITest4 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(j + 1) + " ADC/rst Packet", 4);

                            // Exactly three messages in tosearch order are needed before index 0
                            // and index 2 are read.
                            if (lst_qimsg?.Count == tosearch.Count)
                            {
                                // If the first message is not a RenegotiationRequest, this block
                                // is skipped and only the later checks set sub-result 3.
                                if (lst_qimsg[0].msgType == MsgType.RenegotiationRequest)
                                {
                                    // RP/0 passes. For any other ParamValue, the description shows
                                    // DecodedVal instead.
                                    var res = ObjComm.objhelper.GetQIdecodedElement(lst_qimsg[0].iMsgElements, MsgDecodedEnum.PowerAllocationRenegRespValue);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3, lst_qimsg[0].GlobalPktIndex, lst_qimsg[0].dStartTime, lst_qimsg[0].dStopTime);
                                    if (res.ParamValue == 0)
                                    {
                                        qITest3.UpdateTestResult(TestResult.PASS);
                                        qITest3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(lst_qimsg.First().dStartTime, Units.MILLI_SEC));
                                    }
                                    else
                                    {
                                        qITest3.UpdateTestResult(TestResult.FAIL);
                                        qITest3.UpdateTestDesc("Tester sent RP/" + res.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(lst_qimsg.First().dStartTime, Units.MILLI_SEC));
                                    }
                                }
                                // A RequestModelID other than 5, or a missing decoded element,
                                // sets sub-result 3 to FAIL at this point.
                                if (lst_qimsg[2].msgType == MsgType.CoilTuningRequest)
                                {
                                    var res = ObjComm.objhelper.GetQIdecodedElement(lst_qimsg[2].iMsgElements, MsgDecodedEnum.RequestModelID);
                                    // Timing is mapped onto sub-result 3 again here, after the
                                    // call for the RenegotiationRequest.
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3, lst_qimsg[2].GlobalPktIndex, lst_qimsg[2].dStartTime, lst_qimsg[2].dStopTime);
                                    if (res != null && res.ParamValue == 5)
                                    {
                                        qITest3.UpdateTestResult(TestResult.PASS);
                                        qITest3.UpdateTestDesc("Tester sent ADC/rst in the sequence, at " + ModuleHelper.FormatTime(lst_qimsg[2].dStartTime, Units.MILLI_SEC));
                                    }
                                    else
                                    {
                                        qITest3.UpdateTestResult(TestResult.FAIL);
                                        qITest3.UpdateTestDesc("Tester unable to send ADC/rst in the sequence, at " + ModuleHelper.FormatTime(lst_qimsg[2].dStartTime, Units.MILLI_SEC));
                                    }
                                }

                                // This last write decides sub-result 3. Unlike the auth case, the
                                // pass branch does not remap the timing to the first packet.
                                if (lst_qimsg2.Count > 1)
                                {
                                    // For example, if lst_qimsg2 holds 2 entries, sub-result 3
                                    // ends FAIL even when RP/0 and RequestModelID 5 both passed
                                    // above.
                                    qITest3.UpdateTestResult(TestResult.FAIL);
                                    qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/rst");
                                }
                                else
                                {
                                    qITest3.UpdateTestResult(TestResult.PASS);
                                    qITest3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADC/rst at " + ModuleHelper.FormatTime(lst_qimsg.First().dStartTime, Units.MILLI_SEC));
                                }

                                // Takes the first CoilTuningRequest among the three matched
                                // messages. Its response decides sub-result 4.
                                var aa = lst_qimsg.Find(x => x.msgType == MsgType.CoilTuningRequest);
                                if (aa != null)
                                {
                                    // The response is looked up in the whole phase message list
                                    // relative to aa, not only within the matched three.
                                    var bb = ObjComm.objhelper.GetQImessageResponse(Phase.qIMsgs, aa, MsgDecodedEnum.CoilControlMode);
                                    if (bb != null)
                                    {
                                        // ADConfirm or Unknown passes. Any other response type
                                        // gives QI_ERROR, and no response gives QI_FAIL.
                                        if (bb.msgType == MsgType.ADConfirm || bb.msgType == MsgType.Unknown)
                                        {
                                            qITest4.UpdateTestResult(TestResult.PASS);
                                        }
                                        else
                                            qITest4.UpdateTestResult(TestResult.QI_ERROR);
                                        qITest4.UpdateTestDesc("BSUT generated " + bb.msgType.ToString() + " response for ADC/rst packet at " + ModuleHelper.FormatTime(bb.dStartTime, Units.MILLI_SEC));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest4, bb.GlobalPktIndex, bb.dStartTime, bb.dStopTime);
                                    }
                                    else
                                    {
                                        // With no response, sub-result 4 fails, and its
                                        // description uses the time of the request itself.
                                        qITest4.UpdateTestResult(TestResult.FAIL);
                                        qITest4.UpdateTestDesc("No Response is observed for ADC/rst packet at " + ModuleHelper.FormatTime(aa.dStartTime, Units.MILLI_SEC));
                                    }
                                }

                            }
                            else
                            {
                                // Reached when the search returns null or a count other than
                                // three. Both sub-results fail, and sub-result 4 gets no
                                // description.
                                qITest3.UpdateTestResult(TestResult.FAIL);
                                qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/rst for " + ModuleHelper.nthDescription(j + 1) + " time.");
                                qITest4.UpdateTestResult(TestResult.FAIL);
                            }
                            // Both sub-results are appended on every pass, so the loop always adds
                            // exactly eight entries.
                            qITest.AddTest(qITest3);
                            qITest.AddTest(qITest4);
                        }
                    }
                    else
                    {
                        // The sequence loop is not run on this path, so no sub-results 3 or 4 are
                        // added.
                        qITest2.UpdateTestResult(TestResult.FAIL);
                        qITest2.UpdateTestDesc("Tester unable to send ADC/rst data packet.");
                        qITest.AddTest(qITest2);
                    }
                }
                else
                {
                    // Reached when no Power Transfer phase holds a CoilTuningRequest with
                    // RequestModelID 5. This failed sub-result is then the only one added.
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("Tester unable to send ADC/rst data packet.");
                    qITest.AddTest(qITestResult);
                }

            }
            catch (Exception Ex)
            {
                // Logs with the test id. Any sub-results already appended stay in qITest, and the
                // caller still writes the result back.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex);
            }
            return _bReturn;
        }

        /// <summary>
        /// Waiting shows communication first, then the ADC/rst CoilTuningRequest with
        /// RequestModelID 5.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgelements = new List<StatusMessageElement>();
            var iobje = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.CoilControlMode);
            iobje.strReceivedExpData = "Tester establishes Communication with BSUT.";
            iobje.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgelements.Add(iobje);

            // The second status element is ordered 2 and filtered on RequestModelID 5, the same
            // value the grading checks for.
            var iobje2 = new StatusMessageElement(MsgType.CoilTuningRequest, false, 2, MsgDecodedEnum.RequestModelID, 5);
            iobje2.strReceivedExpData = "Tester sent ADC/rst data packet.";
            iobje2.strNotreceivedExpData = "Tester yet to send ADC/rst, please adjust the coil!";
            msgelements.Add(iobje2);
            // The trailing 2 equals the number of elements added above.
            return new StatusMessage(msgelements, 2);
        }
    }
}
