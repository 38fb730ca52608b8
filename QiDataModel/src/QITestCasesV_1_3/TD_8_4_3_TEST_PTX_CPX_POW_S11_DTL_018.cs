/*
 * Runs one tester-driven power-transfer test and then grades the captured traffic. ExecuteTestcase
 * opens the service and, when the test is selected, sends a payload led by 0x57, drives the coils,
 * waits using the status elements from AddStatusMsgs, and stores the captured messages in
 * qIvalidationhelpers. ValidateTest() has to run after that capture. It reads the first stored
 * helper and hands it to the two-argument ValidateTest, which adds numbered result items to the
 * test's result object.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;

    /// <summary>
    /// State lives in the comm object, the test details and the list of captured helpers.
    /// ExecuteTestcase fills the list and ValidateTest reads it, so one instance carries data from
    /// capture to grading.
    /// </summary>
    internal class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_018 : iTestCase
    {
        //private properties:
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets, one added per selected run of ExecuteTestcase. Only the element
        /// at index 0 is graded, and an empty list makes ValidateTest() report FAIL.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Holds the bytes UpdatePayload returns for the selector byte and is replaced on each
        /// selected run. It is not the list that is sent; that is payloadbytes, with the selector
        /// in front.
        /// </summary>
        private List<byte> payload = new List<byte>();

        //Instance properties:
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_018()
        {
            // The comm object is fetched at construction and used by every method; the ObjComm
            // setter can swap it before ExecuteTestcase runs.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool isexecuted = false;
            // Start_Service runs whether or not the test is selected, and the matching
            // Stop_Service below also runs on both paths.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            // An unselected test captures nothing, so qIvalidationhelpers gets no new entry and a
            // later ValidateTest() finds it empty unless an earlier run filled it.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //construct the payload
                payload = ObjComm.objhelper.UpdatePayload(0x57); // select the power for the test case
                // Worked example: if UpdatePayload(0x57) returned [a, b], payloadbytes becomes
                // [0x57, a, b]. The same selector byte is both the argument and the first byte
                // sent.
                List<byte> payloadbytes = new List<byte>() { 0x57 };
                payloadbytes.AddRange(payload);
                CoilType coilToUse = CoilType.MFG_Receiver_Coil;
                // Starts the run on the receiver coil in the power-transfer section with
                // payloadbytes; the remaining flags and numbers are passed through as given.
                ObjComm.StartTestCase_V_1_3(3, coilToUse, SectionID.PW_Packets_Power_Transfer, true, true, payloadbytes, false, -1, true, 0, false, false, -1);
                // The order matters here: the click action goes to the base coil, a WaitFor of 500
                // follows, and only then is Run_Mod issued on coilToUse.
                this.ObjComm.Pol_UserInteractions(TestAction.Click_On_QConly, CoilType.Base_Coil, true, true);
                this.ObjComm.WaitFor(500, null, false, 0, null, false);
                this.ObjComm.Pol_UserInteractions(TestAction.Run_Mod, coilToUse, true, true);
                // Waits using the status elements from AddStatusMsgs and the two-minute timing
                // value. Getupdatedmsgs is called right after, so the helper is built from
                // whatever messages are available once this call returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The same coil and ComplianceSubtestEnum.NONE are stored with the messages; this
                // helper is what the two-argument ValidateTest later searches.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilToUse));
            }

            ObjComm.Stop_Service(testCase.TestId, null, false);
            return isexecuted;
        }

        public bool ValidateTest()
        {
            bool isValidated = false;

            // Manual mode skips grading entirely, and the method returns false without touching
            // the result object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is graded, even if several runs added entries; the
                    // sub-results go into the test's own result object.
                    isValidated = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture, the top-level result is set to FAIL directly and no
                    // numbered sub-items are added.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return isValidated;
        }

        /// <summary>
        /// Grades one capture in stages, each adding a QITestResult item: phase found (1), inserted
        /// packet seen (2), then for four occurrences a sequence check (3) and a response check
        /// (4). A failed early stage adds its FAIL item and stops. A full run adds 1 + 1 + 4 × 2 =
        /// 10 items, a missing packet adds 2, and a missing phase adds 1.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool isValidated = false;

            try
            {
                QITestResult qi1All = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qi2All = new QITestResult("TD_8_4_3 : Verify ADT/5o Packet", 2);
                QITestResult qi3All = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qi4All = new QITestResult("TD_8_4_3 : Verify Response of ADT/5o Packet", 4);

                // This call only gates the checks, and a null phase goes to the FAIL branch at the
                // end. On success, the phase is replaced by GetMaxPhaseMsgs, and that replacement
                // is the one searched from here on.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.Proprietary_CPX_Packet, -1, MsgDecodedEnum.CPX_pow_dtl_Num, false);
                if (qIPhaseControl != null) //check the phase and the packet received or not 
                {
                    qIPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.Proprietary_CPX_Packet);
                    qi1All.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qi1All);
                    // Looks up the CPX packet inside the chosen phase, passing 1 as the last
                    // argument. A null result fails item 2 and skips the per-occurrence loop.
                    QIMsg inserted_PTX_CPX_Message = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Proprietary_CPX_Packet, 1);

                    if (inserted_PTX_CPX_Message != null)
                    {
                        qi2All.UpdateTestResult(TestResult.PASS);
                        qi2All.UpdateTestDesc($"Tester sent ADT/5o packet at {ModuleHelper.FormatTime(inserted_PTX_CPX_Message.dStartTime, Units.INSECONDS)}");
                        ModuleHelper.Map_TestResult_Index_Timing(qi2All, inserted_PTX_CPX_Message.GlobalPktIndex, inserted_PTX_CPX_Message.dStartTime, inserted_PTX_CPX_Message.dStopTime);
                        qITest.AddTest(qi2All);

                        // Expected order of one inserted sequence: an ADT packet, then a
                        // Reserved_Tester_Coll entry, then the CPX packet. Its count of 3 is what
                        // each found sequence is compared against.
                        List<MsgType> PTX_CPX_ADT = new List<MsgType>() { MsgType.Proprietary_ADT_Packet, MsgType.Reserved_Tester_Coll, MsgType.Proprietary_CPX_Packet };
                        List<MsgType> expMsgTypeArray = null;
                        // Four occurrences are checked. Item titles use nthDescription(i + 1), so
                        // i = 0 is labelled with position 1, and items 3 and 4 are created anew on
                        // each pass so every occurrence adds its own pair.
                        for (int i = 0; i < 4; i++)
                        {
                            List<QIMsg> receivedPTXCPXMsgs = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl.qIMsgs, PTX_CPX_ADT, out expMsgTypeArray, i, true);
                            qi3All = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            qi4All = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/5o Packet", 4);

                            // The null-conditional makes a null list compare as unequal. A null
                            // list or a short one, such as 2 messages against the expected 3, goes
                            // to the else branch that fails items 3 and 4.
                            if (receivedPTXCPXMsgs?.Count == PTX_CPX_ADT.Count)//if all packets presennt
                            {
                                if (receivedPTXCPXMsgs[0].msgType == MsgType.Proprietary_ADT_Packet) //Check for ADT Data Packet
                                {
                                    QIMsgElement msgElement = ObjComm.objhelper.GetQIdecodedElement(receivedPTXCPXMsgs[0].iMsgElements, MsgDecodedEnum.ADT_pow_dtl_Num);
                                    ModuleHelper.Map_TestResult_Index_Timing(qi3All, receivedPTXCPXMsgs[0].GlobalPktIndex, receivedPTXCPXMsgs[0].dStartTime, receivedPTXCPXMsgs[0].dStopTime);
                                    // A decoded value of 0 passes this part. Any other value fails
                                    // it, and its decoded text is put in the description.
                                    if (msgElement.ParamValue == 0)
                                    {
                                        qi3All.UpdateTestResult(TestResult.PASS);
                                        qi3All.UpdateTestDesc($"Tester sent RP/0 in the sequence, at { ModuleHelper.FormatTime(receivedPTXCPXMsgs.First().dStartTime, Units.INSECONDS)}");
                                    }
                                    else
                                    {
                                        qi3All.UpdateTestResult(TestResult.FAIL);
                                        qi3All.UpdateTestDesc($"Tester sent RP/{msgElement.DecodedVal.ToString()} in the sequence, at { ModuleHelper.FormatTime(receivedPTXCPXMsgs.First().dStartTime, Units.INSECONDS)}");
                                    }
                                }

                                // This check runs after the ADT value check on the same item, so
                                // its result and description are applied last. expMsgTypeArray is
                                // the out value filled by the sequence search above.
                                if (expMsgTypeArray.Count > 1)
                                {
                                    qi3All.UpdateTestResult(TestResult.FAIL);
                                    qi3All.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/5o");
                                }
                                else
                                {
                                    qi3All.UpdateTestResult(TestResult.PASS);
                                    qi3All.UpdateTestDesc($"Tester sent the sequence of packets i.e, RP/0 CE ADT/5o at { ModuleHelper.FormatTime(receivedPTXCPXMsgs.First().dStartTime, Units.INSECONDS)}");
                                    ModuleHelper.Map_TestResult_Index_Timing(qi3All, receivedPTXCPXMsgs.First().GlobalPktIndex, receivedPTXCPXMsgs.First().dStartTime, receivedPTXCPXMsgs.First().dStopTime);
                                }

                                // Find returns the first CPX message in the found sequence, or
                                // null. If it is null, no response lookup happens and item 4 is
                                // still added with the state it was created with.
                                QIMsg sentCPX_0 = receivedPTXCPXMsgs.Find(x => x.msgType == MsgType.Proprietary_CPX_Packet);
                                if (sentCPX_0 != null) // Check for Response from BSUT for sent CPX/0 Packet
                                {
                                    QIMsg recv_0 = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, sentCPX_0, MsgDecodedEnum.CPX_pow_dtl_Num);
                                    if (recv_0 != null)
                                    {
                                        // A CPX response or ACK passes, and a NAK or NAK response
                                        // is marked NOTVERIFIED. Any other type sets no result, so
                                        // only the description and timing below are updated.
                                        if (recv_0.msgType == MsgType.Proprietary_CPX_Response_Packet || recv_0.msgType == MsgType.Proprietary_ACK_Packet)
                                        {
                                            qi4All.UpdateTestResult(TestResult.PASS);
                                        }
                                        else if (recv_0.msgType == MsgType.Proprietary_NAK_Packet || recv_0.msgType == MsgType.Proprietary_NAK_Response_Packet)
                                        {
                                            qi4All.UpdateTestResult(TestResult.NOTVERIFIED);
                                        }

                                        qi4All.UpdateTestDesc($"BSUT generated {recv_0.msgType.ToString()} response for ADT/5o packetat at{ModuleHelper.FormatTime(recv_0.dStartTime, Units.INSECONDS)}");
                                        ModuleHelper.Map_TestResult_Index_Timing(qi4All, recv_0.GlobalPktIndex, recv_0.dStartTime, recv_0.dStopTime);
                                    }
                                    else
                                    {
                                        // No response at all fails item 4, and the time quoted is
                                        // the sent packet's start time, since there is no response
                                        // time to show.
                                        qi4All.UpdateTestResult(TestResult.FAIL);
                                        qi4All.UpdateTestDesc($"No Response is observed for ADT/5o packet at { ModuleHelper.FormatTime(sentCPX_0.dStartTime, Units.INSECONDS)}");
                                    }
                                }
                            }
                            else
                            {
                                qi3All.UpdateTestResult(TestResult.FAIL);
                                qi3All.UpdateTestDesc($"Tester failed to send the sequence of packets i.e, RP/0 CE ADT/5o for {ModuleHelper.nthDescription(i + 1)} time.");
                                qi4All.UpdateTestResult(TestResult.FAIL);
                            }

                            // Both items are added on every pass, whichever branch ran, so each of
                            // the four occurrences appears in the results.
                            qITest.AddTest(qi3All);
                            qITest.AddTest(qi4All);
                        }
                    }
                    else
                    {
                        qi2All.UpdateTestResult(TestResult.FAIL);
                        qi2All.UpdateTestDesc("Tester unable to send ADT/5o data packet.");
                        qITest.AddTest(qi2All);
                    }
                }
                else
                {
                    qi1All.UpdateTestResult(TestResult.FAIL);
                    qi1All.UpdateTestDesc("Tester unable to send ADT/5o data packet.");
                    qITest.AddTest(qi1All);
                }
            }
            catch (Exception ex)
            {
                // An exception is logged with the test id. Items already added stay in qITest, and
                // the method goes on to return false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MSG_BOX, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return isValidated;
        }

        /// <summary>
        /// Builds the two status elements used while waiting during capture. Order 1 is for
        /// Reserved_Tester_Coll and order 2 for the CPX packet, each with its own text for the
        /// received and not-yet-received cases. The 2 passed to StatusMessage matches the two
        /// elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> testValidation = new List<StatusMessageElement>();
            StatusMessageElement testValidation_PhyestablishElement = new StatusMessageElement(MsgType.Reserved_Tester_Coll, false, 1, MsgDecodedEnum.CPX_pow_dtl_Num);
            testValidation_PhyestablishElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            testValidation_PhyestablishElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            testValidation.Add(testValidation_PhyestablishElement);
            StatusMessageElement testValidation_QiMsgElement = new StatusMessageElement(MsgType.Proprietary_CPX_Packet, false, 2, MsgDecodedEnum.CPX_pow_dtl_Num);
            testValidation_QiMsgElement.strReceivedExpData = "Tester sent ADT/5o data packet.";
            testValidation_QiMsgElement.strNotreceivedExpData = "Tester yet to send ADT/5o, please adjust the coil!";
            testValidation.Add(testValidation_QiMsgElement);

            return new StatusMessage(testValidation, 2);
        }
    }
}
