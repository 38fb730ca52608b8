/*
 * Drives one power-transfer test on the tester and grades what was captured, in the same two steps
 * as its sibling but with 0x66 as the selector and the CPX_6e packet type. ExecuteTestcase
 * brackets a selected run between Start_Service and Stop_Service and stores the capture as a
 * QIvalidationhelper. ValidateTest() must come afterwards: it grades the first stored capture
 * through the two-argument overload, which writes numbered items into the test's result object.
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
    /// One instance carries the capture from ExecuteTestcase to ValidateTest through the helper
    /// list, so both calls need the same object.
    /// </summary>
    internal class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_019 : iTestCase
    {
        //private properties:
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase, one entry per selected run. Grading reads only index 0, and
        /// an empty list leads to a top-level FAIL.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Reassigned on each selected run with what UpdatePayload returned; the bytes actually
        /// sent are built from it in payloadbytes.
        /// </summary>
        private List<byte> payload = new List<byte>();

        //Instance properties:
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_019()
        {
            // Every method goes through this comm object; replacing it through the ObjComm setter
            // must happen before ExecuteTestcase.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool isexecuted = false;
            // The service is started before the selection check and stopped after it, so an
            // unselected test still opens and closes it.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            // When the test is not selected, no capture is added, and ValidateTest() later sees
            // only entries left by earlier runs.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //construct the payload
                payload = ObjComm.objhelper.UpdatePayload(0x66); // select the power for the test case
                // Worked example: with UpdatePayload(0x66) returning [x, y], the list sent is
                // [0x66, x, y], so the selector appears once at the front.
                List<byte> payloadbytes = new List<byte>() { 0x66 };
                payloadbytes.AddRange(payload);
                CoilType coilToUse = CoilType.MFG_Receiver_Coil;
                // Starts the run on the receiver coil in the power-transfer section, sending
                // payloadbytes; the other arguments are passed as given.
                ObjComm.StartTestCase_V_1_3(3, coilToUse, SectionID.PW_Packets_Power_Transfer, true, true, payloadbytes, false, -1, true, 0, false, false, -1);
                // The base coil gets the click action first, then a WaitFor of 500, and only then
                // does the receiver coil get Run_Mod; the steps follow in that order.
                this.ObjComm.Pol_UserInteractions(TestAction.Click_On_QConly, CoilType.Base_Coil, true, true);
                this.ObjComm.WaitFor(500, null, false, 0, null, false);
                this.ObjComm.Pol_UserInteractions(TestAction.Run_Mod, coilToUse, true, true);
                // Waits using the two status elements from AddStatusMsgs and the two-minute timing
                // value. The messages read on the next line are whatever is available when this
                // returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the messages with the coil used and ComplianceSubtestEnum.NONE; this is
                // the helper the grading overload searches.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilToUse));
            }

            ObjComm.Stop_Service(testCase.TestId, null, false);
            return isexecuted;
        }

        public bool ValidateTest()
        {
            bool isValidated = false;

            // In manual mode nothing is graded, and false is returned with the result object
            // unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Extra captures beyond the first are ignored; sub-results are added into the
                    // test's own result object.
                    isValidated = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list sets FAIL on the top-level result with a re-run
                    // message and adds no numbered items.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return isValidated;
        }

        /// <summary>
        /// Checks in order: phase present (item 1), inserted CPX_6e packet present (item 2), then
        /// four passes over the inserted sequence, each adding a sequence item (3) and a response
        /// item (4). A full run adds 10 items, a missing packet stops after 2, and a missing phase
        /// stops after 1.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool isValidated = false;

            try
            {
                QITestResult qi1All = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qi2All = new QITestResult("TD_8_4_3 : Verify ADT/6e Packet", 2);
                QITestResult qi3All = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qi4All = new QITestResult("TD_8_4_3 : Verify Response of ADT/6e Packet", 4);

                // Acts only as a gate. When it finds the phase, the phase is looked up again
                // through GetMaxPhaseMsgs, and that result is the one used for every later search.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.Proprietary_CPX_6e_Packet, -1, MsgDecodedEnum.CPX_pow_dtl_Num, false);
                if (qIPhaseControl != null) //check the phase and the packet received or not 
                {
                    qIPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.Proprietary_CPX_6e_Packet);
                    qi1All.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qi1All);
                    // A null here fails item 2 and skips the four-pass loop; 1 is passed as the
                    // last argument of the lookup.
                    QIMsg inserted_PTX_CPX_Message = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Proprietary_CPX_6e_Packet, 1);

                    if (inserted_PTX_CPX_Message != null)
                    {
                        qi2All.UpdateTestResult(TestResult.PASS);
                        qi2All.UpdateTestDesc($"Tester sent ADT/6e packet at {ModuleHelper.FormatTime(inserted_PTX_CPX_Message.dStartTime, Units.INSECONDS)}");
                        ModuleHelper.Map_TestResult_Index_Timing(qi2All, inserted_PTX_CPX_Message.GlobalPktIndex, inserted_PTX_CPX_Message.dStartTime, inserted_PTX_CPX_Message.dStopTime);
                        qITest.AddTest(qi2All);

                        // One inserted sequence is expected as ADT packet, Reserved_Tester_Coll
                        // entry, CPX_6e packet. A found sequence must have exactly these 3 entries
                        // to be checked further.
                        List<MsgType> PTX_CPX_ADT = new List<MsgType>() { MsgType.Proprietary_ADT_Packet, MsgType.Reserved_Tester_Coll, MsgType.Proprietary_CPX_6e_Packet };
                        List<MsgType> expMsgTypeArray = null;
                        // Passes i = 0 to 3 are labelled with nthDescription(1) to
                        // nthDescription(4). Items 3 and 4 are recreated each pass, so four
                        // separate pairs are added.
                        for (int i = 0; i < 4; i++)
                        {
                            List<QIMsg> receivedPTXCPXMsgs = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl.qIMsgs, PTX_CPX_ADT, out expMsgTypeArray, i, true);
                            qi3All = new QITestResult("TD_8_4_3 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted Packet sequence", 3);
                            qi4All = new QITestResult("TD_8_4_3 : Verify Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/6e Packet", 4);

                            // A null list yields a null count that is never equal to 3. A null or
                            // short list, say 1 message, fails both items for that pass.
                            if (receivedPTXCPXMsgs?.Count == PTX_CPX_ADT.Count)//if all packets presennt
                            {
                                if (receivedPTXCPXMsgs[0].msgType == MsgType.Proprietary_ADT_Packet) //Check for ADT Data Packet
                                {
                                    QIMsgElement msgElement = ObjComm.objhelper.GetQIdecodedElement(receivedPTXCPXMsgs[0].iMsgElements, MsgDecodedEnum.ADT_pow_dtl_Num);
                                    ModuleHelper.Map_TestResult_Index_Timing(qi3All, receivedPTXCPXMsgs[0].GlobalPktIndex, receivedPTXCPXMsgs[0].dStartTime, receivedPTXCPXMsgs[0].dStopTime);
                                    // Only a decoded value of 0 passes; otherwise the decoded text
                                    // goes into the FAIL description.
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

                                // Applied after the ADT value check on the same item, so its
                                // result and description come last. The out list comes from the
                                // sequence search at the top of this pass.
                                if (expMsgTypeArray.Count > 1)
                                {
                                    qi3All.UpdateTestResult(TestResult.FAIL);
                                    qi3All.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/6e");
                                }
                                else
                                {
                                    qi3All.UpdateTestResult(TestResult.PASS);
                                    qi3All.UpdateTestDesc($"Tester sent the sequence of packets i.e, RP/0 CE ADT/6e at { ModuleHelper.FormatTime(receivedPTXCPXMsgs.First().dStartTime, Units.INSECONDS)}");
                                    ModuleHelper.Map_TestResult_Index_Timing(qi3All, receivedPTXCPXMsgs.First().GlobalPktIndex, receivedPTXCPXMsgs.First().dStartTime, receivedPTXCPXMsgs.First().dStopTime);
                                }

                                // Takes the first CPX_6e message in the found sequence, if any.
                                // When none is found, item 4 is added as created, without a
                                // response lookup.
                                QIMsg sentCPX_0 = receivedPTXCPXMsgs.Find(x => x.msgType == MsgType.Proprietary_CPX_6e_Packet);
                                if (sentCPX_0 != null) // Check for Response from BSUT for sent CPX/0 Packet
                                {
                                    QIMsg recv_0 = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, sentCPX_0, MsgDecodedEnum.CPX_pow_dtl_Num);
                                    if (recv_0 != null)
                                    {
                                        // CPX response or ACK is PASS, NAK or NAK response is
                                        // NOTVERIFIED, and any other type leaves the result unset
                                        // while still updating the description and timing.
                                        if (recv_0.msgType == MsgType.Proprietary_CPX_Response_Packet || recv_0.msgType == MsgType.Proprietary_ACK_Packet)
                                        {
                                            qi4All.UpdateTestResult(TestResult.PASS);
                                        }
                                        else if (recv_0.msgType == MsgType.Proprietary_NAK_Packet || recv_0.msgType == MsgType.Proprietary_NAK_Response_Packet)
                                        {
                                            qi4All.UpdateTestResult(TestResult.NOTVERIFIED);
                                        }

                                        qi4All.UpdateTestDesc($"BSUT generated {recv_0.msgType.ToString()} response for ADT/6e packetat at{ModuleHelper.FormatTime(recv_0.dStartTime, Units.INSECONDS)}");
                                        ModuleHelper.Map_TestResult_Index_Timing(qi4All, recv_0.GlobalPktIndex, recv_0.dStartTime, recv_0.dStopTime);
                                    }
                                    else
                                    {
                                        // With no response, item 4 fails and quotes the sent
                                        // packet's start time.
                                        qi4All.UpdateTestResult(TestResult.FAIL);
                                        qi4All.UpdateTestDesc($"No Response is observed for ADT/6e packet at { ModuleHelper.FormatTime(sentCPX_0.dStartTime, Units.INSECONDS)}");
                                    }
                                }
                            }
                            else
                            {
                                qi3All.UpdateTestResult(TestResult.FAIL);
                                qi3All.UpdateTestDesc($"Tester failed to send the sequence of packets i.e, RP/0 CE ADT/6e for {ModuleHelper.nthDescription(i + 1)} time.");
                                qi4All.UpdateTestResult(TestResult.FAIL);
                            }

                            // Added after every pass whichever branch ran, so each occurrence
                            // appears in the results.
                            qITest.AddTest(qi3All);
                            qITest.AddTest(qi4All);
                        }
                    }
                    else
                    {
                        qi2All.UpdateTestResult(TestResult.FAIL);
                        qi2All.UpdateTestDesc("Tester unable to send ADT/6e data packet.");
                        qITest.AddTest(qi2All);
                    }
                }
                else
                {
                    qi1All.UpdateTestResult(TestResult.FAIL);
                    qi1All.UpdateTestDesc("Tester unable to send ADT/6e data packet.");
                    qITest.AddTest(qi1All);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id. Items added before the throw remain in
                // qITest, and the method returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MSG_BOX, testCase.TestId + "--> ValidateTest()" + ex);
            }

            return isValidated;
        }

        /// <summary>
        /// Supplies the two status elements used while waiting in ExecuteTestcase. Order 1 is for
        /// Reserved_Tester_Coll and order 2 for the CPX_6e packet, each with received and
        /// not-yet-received text. The count of 2 given to StatusMessage equals the elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> testValidation = new List<StatusMessageElement>();
            StatusMessageElement testValidation_PhyestablishElement = new StatusMessageElement(MsgType.Reserved_Tester_Coll, false, 1, MsgDecodedEnum.CPX_pow_dtl_Num);
            testValidation_PhyestablishElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            testValidation_PhyestablishElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            testValidation.Add(testValidation_PhyestablishElement);
            StatusMessageElement testValidation_QiMsgElement = new StatusMessageElement(MsgType.Proprietary_CPX_6e_Packet, false, 2, MsgDecodedEnum.CPX_pow_dtl_Num);
            testValidation_QiMsgElement.strReceivedExpData = "Tester sent ADT/6e data packet.";
            testValidation_QiMsgElement.strNotreceivedExpData = "Tester yet to send ADT/6e, please adjust the coil!";
            testValidation.Add(testValidation_QiMsgElement);

            return new StatusMessage(testValidation, 2);
        }
    }
}
