/*
 * Drives a tester through a power-transfer check in which it sends an ADC/auth coil-tuning packet
 * to the BSUT, then scores the captured traffic as numbered sub-results. ExecuteTestcase uses the
 * DUT profile, or a Yes/No prompt, to decide whether the run applies. If it does, it starts the
 * tester with a built payload, waits for the status messages listed by AddStatusMsgs and stores
 * the capture as a QIvalidationhelper. ValidateTest() later passes the first stored helper to the
 * two-argument ValidateTest, which looks for the power transfer phase, the ADC/auth packet, four
 * RP/0–CE–ADC/auth sequences and the BSUT's response to each. The testCase property must be set
 * before either call, and ExecuteTestcase must run before ValidateTest so that the helper list is
 * filled.
 */
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QiDataModel.QITestCases;
using AppFrameWork;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_003 : iTestCase
    {
        /// <summary>
        /// Tester communication object; every tester command and every helper lookup in
        /// ValidateTest goes through it by way of the ObjComm property.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured-message sets from ExecuteTestcase; ValidateTest() reads only index 0, and an
        /// empty list means nothing was captured.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest, since TestId and TestResultObject
        /// are read from it without a null check.
        /// </summary>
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

        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_003()
        {
            // The comm object comes from the static factory, called with false; the list starts
            // empty, so ValidateTest() sees Count 0 until a run adds to it.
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
        public bool ExecuteTestcase()
        {
            bool _bReturn = false;
            // Start_Service and Stop_Service bracket the run with the same TestId; Stop_Service
            // still runs when the case is unselected or rejected.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // None is kept when the profile is neither low nor high power, and that case then
                // falls into the rejection branch below.
                DialogResult auth = DialogResult.None;
               
                    if (QIHelper._dutProfile == DutProfile.BDUT_V1_3_Low_Power)
                    {
                        // The low-power profile asks the operator; only a No answer lets the
                        // tester work go ahead.
                        auth = FWAppObj.FWHost.ShowMessage("Does BSUT supports Authentication?", ModuleHelper.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                    }
                    else if (QIHelper._dutProfile == DutProfile.BDUT_V1_3_High_Power)
                    {
                        // The high-power profile counts as supporting authentication without
                        // asking, so it always reaches the rejection branch.
                        auth = DialogResult.Yes;
                    }

                    // Only No continues; Yes, or a None left unset, ends with FAIL.
                    if (auth == DialogResult.No)
                    {
                        List<byte> MsgByteVal = new List<byte>();
                        // The payload starts with the bytes EnumDecodeV_1_3 returns for the ADC
                        // entry, and two fixed bytes are then appended; the returned list replaces
                        // the empty one made above.
                        MsgByteVal = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADC);
                        MsgByteVal.Add(0x10);
                        MsgByteVal.Add(0x20);
                        CoilType DutType1 = CoilType.ASCII_MODE_2;
                        // Starts the tester for the PTx/CPx power-control section in coil mode
                        // ASCII_MODE_2 with the built payload.
                        ObjComm.StartTestCase_V_1_3(3, DutType1, SectionID.PTx_CPx_Power_Control, true, true, MsgByteVal);
                        // Selection uses ASCII_MODE_1 while execution below uses DutType1; the 500
                        // ms wait separates the two interactions.
                        ObjComm.Pol_UserInteractions(TestAction.Selection, CoilType.ASCII_MODE_1, true, true);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions(TestAction.Execution, DutType1, true, true);
                        // Waits for the status messages defined in AddStatusMsgs, bounded by the
                        // two-minute delay parameter.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        // Stores the capture as the helper ValidateTest() will read; one helper is
                        // added per run, and none on the rejection path.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, DutType1));
                    }
                    else
                    {
                        // The rejection is recorded directly and no capture is stored, so
                        // ValidateTest() later finds the helper list empty.
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is not supported for EPP5 with Authentication support.");
                    }
              
            }
            ObjComm.Stop_Service(testCase.TestId);
            return _bReturn;
        }

        public bool ValidateTest()
        {
            bool _result = false;
            // Manual mode skips scoring entirely and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is scored.
                    _result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the TestResult now on TestResultObject back through UpdateTestResult
                    // once scoring has finished.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    // Reached when nothing was captured; a result already at PASS is left alone,
                    // and anything else becomes FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return _result;
        }

        /// <summary>
        /// Scores one capture into qITest with sub-results numbered 1 to 4, where each check runs
        /// only if the one before it found its packet. When every step is reached, qITest receives
        /// 10 entries: results 1 and 2, then a pair of results 3 and 4 for each of the four loop
        /// passes. Exceptions are logged with the test id and not rethrown.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _bReturn = false;
            try
            {
                // The number after each name is the sub-result id.
                QITestResult qITestResult = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_4_3 : Verify ADC/auth Packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITest4 = new QITestResult("TD_8_4_3 : Verify Response of ADC/auth Packet", 4);
                QIPhaseControl Phase;
                // Non-null only if the power transfer phase holds a CoilTuningRequest matching the
                // arguments RequestModelID and 2; the same pairing appears in AddStatusMsgs and in
                // the element-2 check below.
                Phase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.CoilTuningRequest, 2, MsgDecodedEnum.RequestModelID);
                if (Phase != null)
                {

                    // Replaces the found phase with the one GetMaxPhaseMsgs returns for the same
                    // phase and message type; every later check reads this phase's qIMsgs.
                    Phase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.CoilTuningRequest);
                    qITestResult.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITestResult);

                    // ADC/auth Packet
                    QIMsg _expectedMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(Phase, MsgType.CoilTuningRequest, 1);
                    // A missing packet fails result 2 and skips the sequence loop.
                    if (_expectedMsg != null)
                    {
                        qITest2.UpdateTestResult(TestResult.PASS);
                        qITest2.UpdateTestDesc("Tester sent ADC/auth packet at " + ModuleHelper.FormatTime(_expectedMsg.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, _expectedMsg.GlobalPktIndex, _expectedMsg.dStartTime, _expectedMsg.dStopTime);
                        qITest.AddTest(qITest2);
                        // sent more than one time //
                        List<MsgType> tosearch = new List<MsgType>
                        {
                            MsgType.RenegotiationRequest,
                            MsgType.ControlError,
                            MsgType.CoilTuningRequest
                        };
                        // Filled by each sequence search; its Count decides the final sequence
                        // verdict in each pass.
                        List<MsgType> lst_qimsg2 = null;
                        // Four passes, j = 0 to 3; each passes j to the sequence search and labels
                        // its results with the ordinal for j + 1, so j = 2 yields the
                        // nthDescription(3) labels.
                        for (int j = 0; j < 4; j++)
                        {
                            List<QIMsg> lst_qimsg = ObjComm.objhelper.GetQImsgSequencefromList(Phase.qIMsgs, tosearch, out lst_qimsg2, j, true);
                            qITest3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(j + 1) + " Inserted Packet sequence", 3);
                            qITest4 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(j + 1) + " ADC/auth Packet", 4);

                            // The null-conditional makes a null search result fail like a short
                            // one, since null never equals 3.
                            if (lst_qimsg?.Count == tosearch.Count)
                            {
                                // Element 0 should be the renegotiation packet, and its
                                // PowerAllocationRenegRespValue must be 0 for RP/0.
                                if (lst_qimsg[0].msgType == MsgType.RenegotiationRequest)
                                {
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
                                // Element 2 should be the ADC/auth packet, accepted when
                                // RequestModelID decodes to 2.
                                if (lst_qimsg[2].msgType == MsgType.CoilTuningRequest)
                                {
                                    var res = ObjComm.objhelper.GetQIdecodedElement(lst_qimsg[2].iMsgElements, MsgDecodedEnum.RequestModelID);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3, lst_qimsg[2].GlobalPktIndex, lst_qimsg[2].dStartTime, lst_qimsg[2].dStopTime);
                                    if (res != null && res.ParamValue == 2)
                                    {
                                        qITest3.UpdateTestResult(TestResult.PASS);
                                        qITest3.UpdateTestDesc("Tester sent ADC/auth in the sequence, at " + ModuleHelper.FormatTime(lst_qimsg[2].dStartTime, Units.MILLI_SEC));
                                    }
                                    else
                                    {
                                        qITest3.UpdateTestResult(TestResult.FAIL);
                                        qITest3.UpdateTestDesc("Tester unable to send ADC/auth in the sequence, at " + ModuleHelper.FormatTime(lst_qimsg[2].dStartTime, Units.MILLI_SEC));
                                    }
                                }

                                // Comes after both element checks, so this is the last verdict
                                // written to result 3 in the pass; more than one entry in the out
                                // list fails it.
                                if (lst_qimsg2.Count > 1)
                                {
                                    qITest3.UpdateTestResult(TestResult.FAIL);
                                    qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/auth");
                                }
                                else
                                {
                                    qITest3.UpdateTestResult(TestResult.PASS);
                                    qITest3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADC/auth at " + ModuleHelper.FormatTime(lst_qimsg.First().dStartTime, Units.MILLI_SEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3, lst_qimsg.First().GlobalPktIndex, lst_qimsg.First().dStartTime, lst_qimsg.First().dStopTime);
                                }

                                // The response lookup starts from the CoilTuningRequest in the
                                // sequence; if none is found, result 4 is added without a verdict.
                                var aa = lst_qimsg.Find(x => x.msgType == MsgType.CoilTuningRequest);
                                if (aa != null)
                                {
                                    var bb = ObjComm.objhelper.GetQImessageResponse(Phase.qIMsgs, aa, MsgDecodedEnum.CoilControlMode);
                                    if (bb != null)
                                    {
                                        // AdditionalDataConfirm or Unknown passes, and any other
                                        // response type is a QI_ERROR; the description names
                                        // whichever type arrived.
                                        if (bb.msgType == MsgType.AdditionalDataConfirm || bb.msgType == MsgType.Unknown)
                                        {
                                            qITest4.UpdateTestResult(TestResult.PASS);
                                        }
                                        else
                                            qITest4.UpdateTestResult(TestResult.QI_ERROR);
                                        qITest4.UpdateTestDesc("BSUT generated " + bb.msgType.ToString() + " response for ADC/auth packet at " + ModuleHelper.FormatTime(bb.dStartTime, Units.MILLI_SEC));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest4, bb.GlobalPktIndex, bb.dStartTime, bb.dStopTime);
                                    }
                                    else
                                    {
                                        qITest4.UpdateTestResult(TestResult.FAIL);
                                        qITest4.UpdateTestDesc("No Response is observed for ADC/auth packet at " + ModuleHelper.FormatTime(aa.dStartTime, Units.MILLI_SEC));
                                    }
                                }

                            }
                            else
                            {
                                // A missing or incomplete sequence fails both results of this
                                // pass.
                                qITest3.UpdateTestResult(TestResult.FAIL);
                                qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/auth for " + ModuleHelper.nthDescription(j + 1) + " time.");
                                qITest4.UpdateTestResult(TestResult.FAIL);
                            }
                            // Both results are added in every pass, whichever branch ran.
                            qITest.AddTest(qITest3);
                            qITest.AddTest(qITest4);
                        }
                    }
                    else
                    {
                        qITest2.UpdateTestResult(TestResult.FAIL);
                        qITest2.UpdateTestDesc("Tester unable to send ADC/auth data packet.");
                        qITest.AddTest(qITest2);
                    }
                }
                else
                {
                    // No matching power transfer phase means none of the later sub-results are
                    // added.
                    qITestResult.UpdateTestResult(TestResult.FAIL);
                    qITestResult.UpdateTestDesc("Tester unable to send ADC/auth data packet.");
                    qITest.AddTest(qITestResult);
                }

            }
            catch (Exception Ex)
            {
                // An exception stops scoring at that point; results already added to qITest stay
                // there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex);
            }
            return _bReturn;
        }

        /// <summary>
        /// Builds the progress list that waitforvalidMsgs watches: first a ControlError showing
        /// that communication is up, then the ADC/auth CoilTuningRequest with RequestModelID and 2.
        /// Each element carries the text shown when it has or has not yet been seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgelements = new List<StatusMessageElement>();
            var iobje = new StatusMessageElement(MsgType.ControlError,false, 1, MsgDecodedEnum.CoilControlMode);
            iobje.strReceivedExpData = "Tester establishes Communication with BSUT.";
            iobje.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgelements.Add(iobje);

            var iobje2 = new StatusMessageElement(MsgType.CoilTuningRequest, false, 2, MsgDecodedEnum.RequestModelID, 2);
            iobje2.strReceivedExpData = "Tester sent ADC/auth data packet.";
            iobje2.strNotreceivedExpData = "Tester yet to send ADC/auth, please adjust the coil!";
            msgelements.Add(iobje2);
            // The 2 passed here equals the number of elements added above.
            return new StatusMessage(msgelements, 2);
        }
    }
}
