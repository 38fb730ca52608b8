/*
 * Runs one power-transfer test in which the tester inserts an ADC/auth packet, and only if the
 * BSUT can authenticate. ExecuteTestcase brackets the run with Start_Service and Stop_Service. It
 * decides support from the DUT profile, then starts the capture on Profile6 and blocks until the
 * messages described by AddStatusMsgs arrive or time out. The capture is stored in
 * qIvalidationhelpers. The parameterless ValidateTest hands the first stored capture to the
 * overload. The overload appends sub-results for the phase, the packet, and four repeats of the
 * RP/0, CE, ADC/auth sequence together with the BSUT response to each.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as the ADT/7o test but inserts an ADC/auth packet, and runs only when the BSUT
    /// supports authentication.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_002 : iTestCase
    {
        /// <summary>
        /// Filled from GetTesterCommCfgObject(false) in the constructor, but the public setter can
        /// replace it, and every later call goes through whichever object is current.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase only appends to this list and validation reads index 0. If one instance
        /// runs more than once, the first capture is the one that gets checked.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// The capture list starts empty, so calling ValidateTest before any capture takes the
        /// no-capture branch instead of throwing.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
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
        /// <summary>
        /// Always returns false. The outcome is carried by testCase.TestResultObject and by the
        /// stored capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Runs before the selection check, so every call pairs it with the Stop_Service below,
            // even for an unselected test.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Stays None for any profile other than PTx3CPx2 or BPP, which routes to the
                // not-supported failure.
                DialogResult Res = DialogResult.None;

                // Only PTx3CPx2 asks the operator; BPP is treated as supporting authentication
                // without asking.
                if (QIHelper._dutProfile == DutProfile.PTx3CPx2)
                    Res = FWAppObj.FWHost.ShowMessage("Does BSUT supports Authentication.", ModuleHelper.AppName, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                else if (QIHelper._dutProfile == DutProfile.BPP)
                    Res = DialogResult.Yes;

                // Only Yes proceeds. A No answer, a closed dialog, or any other profile (Res still
                // None) goes to the not-supported branch.
                if (Res == DialogResult.Yes)
                {
                    List<byte> lstPayload = new List<byte>();
                    // The ADC payload is the decoded enum bytes with 0x10 and 0x20 appended, in
                    // that order.
                    lstPayload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADC, -1);
                    lstPayload.Add(0x10);
                    lstPayload.Add(0x20);
                    // The same coil type is used to start the test, to drive both user
                    // interactions and to tag the stored capture.
                    CoilType nCoilType = CoilType.Profile6;
                    // The list passed here is the inserted message itself: the decoded ADC bytes
                    // followed by 0x10 and 0x20, with no extra type byte added in this method.
                    ObjComm.StartTestCase_V_1_3(3, nCoilType, SectionID.Power_Transfer, true, true, lstPayload);
                    // Start, a 500 ms wait, then Stop. The capture is read only after
                    // waitforvalidMsgs returns.
                    ObjComm.Pol_UserInteractions(TestAction.Start, nCoilType, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Stop, nCoilType, true, true);
                    // Blocks until both AddStatusMsgs elements are seen or the two-minute delay
                    // from QITimingParameters runs out.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // A capture is stored even after a timeout, so ValidateTest still takes the
                    // capture path and the checks decide the result.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, nCoilType));
                }
                else
                {
                    // This failure is written during execution and no capture is added, which
                    // ValidateTest relies on to keep it.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is not supported for EPP5 without Authentication support.");
                }
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retval;
        }
        /// <summary>
        /// Returns false on every path, because the overload never sets its retval. In manual mode
        /// nothing is written, so the not-supported failure from ExecuteTestcase stays as it is.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload appends its sub-results to the test's own result object.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Keeps a pass already on record when nothing was captured; otherwise
                    // overwrites with a capture failure, replacing the not-supported text as well.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }
            }

            return retval;
        }
        /// <summary>
        /// Sub-results are appended in order: phase, packet, then a sequence and a response result
        /// per repeat. Full success gives 2 + 4 × 2 = 10 entries. Exceptions are logged and
        /// swallowed, leaving the entries already added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                QITestResult testResult1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult testResult2 = new QITestResult("TD_8_4_3 : Verify ADC/auth Packet", 2);
                QITestResult testResult3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult testResult4 = new QITestResult("TD_8_4_3 : Verify Response of ADC/auth Packet", 4);

                // The phase must hold an Authentication packet whose AIK field decodes to 2,
                // matching the status message below.
                QIPhaseControl PTxQIPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.Authentication, 2, MsgDecodedEnum.AIK);
                // A null phase adds only testResult1 as a failure and skips every later check.
                if (PTxQIPhase != null)
                {
                    // The phase is replaced by what GetMaxPhaseMsgs returns for Authentication.
                    // All later searches use this phase's messages, not the phase that matched the
                    // AIK check.
                    PTxQIPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.Authentication);
                    testResult1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testResult1);
                    // Only the packet's presence is tested here. Its AIK value is not read again
                    // at this step.
                    QIMsg authPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(PTxQIPhase, MsgType.Authentication, 1);
                    if (authPkt != null)
                    {
                        testResult2.UpdateTestResult(TestResult.PASS);
                        testResult2.UpdateTestDesc("Tester sent ADC/auth packet at " + ModuleHelper.FormatTime(authPkt.dStartTime, Units.MS));
                        ModuleHelper.Map_TestResult_Index_Timing(testResult2, authPkt.GlobalPktIndex, authPkt.dStartTime, authPkt.dStopTime);
                        qITest.AddTest(testResult2);
                        // The entry order fixes the indices used below: seqmsg[0] is the RP
                        // packet, seqmsg[1] the Control Error and seqmsg[2] the Authentication
                        // packet.
                        List<MsgType> sequence = new List<MsgType> { MsgType.SuccessfulPowerTransferlimits, MsgType.ControlError, MsgType.Authentication };
                        List<MsgType> identifiedSeq;
                        // Each pass asks GetQImsgSequencefromList for occurrence 0 through 3 of
                        // the sequence. Each pass adds exactly two sub-results, whether it matched
                        // or not.
                        for (int nboolsequence = 0; nboolsequence < 4; nboolsequence++)
                        {
                            List<QIMsg> seqmsg = ObjComm.objhelper.GetQImsgSequencefromList(PTxQIPhase.qIMsgs, sequence, out identifiedSeq, nboolsequence, true);

                            // Fresh objects per pass, named with ordinals 1 to 4 from
                            // nthDescription, so each repeat is reported on its own.
                            testResult3 = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(nboolsequence + 1) + " Inserted Packet sequence", 3);
                            testResult4 = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(nboolsequence + 1) + " ADC/auth Packet", 4);

                            // A null result compares as not equal to 3, so a missing sequence
                            // takes the failure branch like a short one does.
                            if (seqmsg?.Count == sequence.Count)
                            {
                                // Each check below writes testResult3 in turn, so the
                                // identifiedSeq check always decides the final result and
                                // description.
                                if (seqmsg[0].msgType == MsgType.SuccessfulPowerTransferlimits)
                                {
                                    // IDReason is read from the RP packet. A value of 0 is the
                                    // only passing value, and the description otherwise shows the
                                    // decoded value.
                                    QIMsgElement decElement = ObjComm.objhelper.GetQIdecodedElement(seqmsg[0].iMsgElements, MsgDecodedEnum.IDReason);
                                    // The timing first points at the RP packet. Later checks on
                                    // this pass may re-point it.
                                    ModuleHelper.Map_TestResult_Index_Timing(testResult3, seqmsg[0].GlobalPktIndex, seqmsg[0].dStartTime, seqmsg[0].dStopTime);
                                    if (decElement.ParamValue == 0)
                                    {
                                        testResult3.UpdateTestResult(TestResult.PASS);
                                        testResult3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(seqmsg.First().dStartTime, Units.MS));
                                    }

                                    else
                                    {
                                        testResult3.UpdateTestResult(TestResult.FAIL);
                                        testResult3.UpdateTestDesc("Tester sent RP/" + decElement.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(seqmsg.First().dStartTime, Units.MS));
                                    }
                                }
                                // Index 2 is safe because the count was just checked equal to the
                                // three-entry sequence.
                                if (seqmsg[2].msgType == MsgType.Authentication)
                                {
                                    QIMsgElement decElement = ObjComm.objhelper.GetQIdecodedElement(seqmsg[2].iMsgElements, MsgDecodedEnum.AIK);
                                    // The timing moves to the Authentication packet. It stays
                                    // there unless the sequence check below passes and re-points
                                    // it at the first packet.
                                    ModuleHelper.Map_TestResult_Index_Timing(testResult3, seqmsg[2].GlobalPktIndex, seqmsg[2].dStartTime, seqmsg[2].dStopTime);
                                    // The null-conditional makes a missing AIK element fail
                                    // instead of throwing.
                                    if (decElement?.ParamValue == 2)
                                    {
                                        testResult3.UpdateTestResult(TestResult.PASS);
                                        testResult3.UpdateTestDesc("Tester sent ADC/auth in the sequence, at " + ModuleHelper.FormatTime(seqmsg[2].dStartTime, Units.MS));
                                    }
                                    else
                                    {
                                        testResult3.UpdateTestResult(TestResult.FAIL);
                                        testResult3.UpdateTestDesc("Tester unable to send ADC/auth in the sequence, at " + ModuleHelper.FormatTime(seqmsg[2].dStartTime, Units.MS));
                                    }
                                }
                                // When the sequence check fails, both the FAIL result and the
                                // description replace anything the RP or AIK checks wrote. The
                                // timing is left at the last packet mapped above.
                                if (identifiedSeq.Count > 1)
                                {
                                    testResult3.UpdateTestResult(TestResult.FAIL);
                                    testResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/auth");
                                }
                                else
                                {
                                    testResult3.UpdateTestResult(TestResult.PASS);
                                    testResult3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADC/auth at " + ModuleHelper.FormatTime(seqmsg.First().dStartTime, Units.MS));
                                    // On a pass the timing is re-pointed at the sequence's first
                                    // packet, overriding the earlier mappings.
                                    ModuleHelper.Map_TestResult_Index_Timing(testResult3, seqmsg.First().GlobalPktIndex, seqmsg.First().dStartTime, seqmsg.First().dStopTime);
                                }

                                // Find returns the first Authentication entry in the matched
                                // sequence. When the match has the expected shape, that is
                                // seqmsg[2].
                                QIMsg authfrom7o = seqmsg.Find(x => x.msgType == MsgType.Authentication);
                                // If no Authentication entry is found, testResult4 keeps its
                                // default state and no description, yet it is still added below.
                                if (authfrom7o != null)
                                {
                                    // The response is looked up across the whole phase message
                                    // list, relative to this Authentication packet.
                                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(PTxQIPhase.qIMsgs, authfrom7o);
                                    if (response != null)
                                    {
                                        // A contract violation or EndPowerTransfer passes; any
                                        // other response is NA, never unset.
                                        if (response.msgType == MsgType.PowerTransferContractviolation || response.msgType == MsgType.EndPowerTransfer)
                                            testResult4.UpdateTestResult(TestResult.PASS);
                                        else
                                            testResult4.UpdateTestResult(TestResult.NA);
                                        // Written for both outcomes, so a PASS and an NA response
                                        // each record which message type the BSUT sent and when.
                                        testResult4.UpdateTestDesc("BSUT generated " + response.msgType.ToString() + " response for ADC/auth packet at " + ModuleHelper.FormatTime(response.dStartTime, Units.MS));
                                        ModuleHelper.Map_TestResult_Index_Timing(testResult4, response.GlobalPktIndex, response.dStartTime, response.dStopTime);
                                    }
                                    else
                                    {
                                        testResult4.UpdateTestResult(TestResult.FAIL);
                                        testResult4.UpdateTestDesc("No Response is observed for ADC/auth packet at " + ModuleHelper.FormatTime(authfrom7o.dStartTime, Units.MS));
                                    }
                                }
                            }
                            else
                            {
                                // A failed match for, say, the second pass yields "second"-style
                                // wording from nthDescription. testResult4 gets FAIL but no
                                // description.
                                testResult3.UpdateTestResult(TestResult.FAIL);
                                testResult3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/auth for " + ModuleHelper.nthDescription(nboolsequence + 1) + " time.");
                                testResult4.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(testResult3);
                            qITest.AddTest(testResult4);
                        }
                    }
                    else
                    {
                        // A missing packet stops validation after two sub-results: the phase PASS
                        // and this FAIL.
                        testResult2.UpdateTestResult(TestResult.FAIL);
                        testResult2.UpdateTestDesc("Tester unable to send ADC/auth data packet.");
                        qITest.AddTest(testResult2);
                    }
                }
                else
                {
                    // The phase lookup already requires an Authentication packet with AIK 2, so a
                    // null phase is reported as the tester not sending ADC/auth.
                    testResult1.UpdateTestResult(TestResult.FAIL);
                    testResult1.UpdateTestDesc("Tester unable to send ADC/auth data packet.");
                    qITest.AddTest(testResult1);
                }
            }
            catch (System.Exception ex)
            {
                // The test id goes before the exception text so the log entry can be traced back
                // to this case. Validation then returns normally with false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retval;
        }

        /// <summary>
        /// Builds a fresh StatusMessage on each call. It has two elements, and their count (2) is
        /// passed as the second constructor argument.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stmElementsOfValidMessages = new List<StatusMessageElement>();

            // The third arguments 1 and 2 follow the order in which the elements are added to the
            // list.
            StatusMessageElement stmObjSel = new StatusMessageElement(MsgType.ControlError, false, 1);
            stmObjSel.strReceivedExpData = "Tester establishes Communication with BSUT.";
            stmObjSel.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmElementsOfValidMessages.Add(stmObjSel);

            // Same as the phase check: the Authentication packet only counts when AIK equals 2.
            StatusMessageElement stmObjSELoutoflimits = new StatusMessageElement(MsgType.Authentication, false, 2, MsgDecodedEnum.AIK,2);
            stmObjSELoutoflimits.strReceivedExpData = "Tester sent ADC/auth data packet.";
            stmObjSELoutoflimits.strNotreceivedExpData = "Tester yet to send ADC/auth, please adjust the coil!";
            stmElementsOfValidMessages.Add(stmObjSELoutoflimits);

            StatusMessage stmObj = new StatusMessage(stmElementsOfValidMessages, stmElementsOfValidMessages.Count);
            return stmObj;
        }
    }
}
