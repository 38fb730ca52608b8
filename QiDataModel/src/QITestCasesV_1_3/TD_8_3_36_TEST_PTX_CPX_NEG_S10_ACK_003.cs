/*
 * Runs test 36 in the same two stages, linked only by the qIvalidationhelpers list.
 * ExecuteTestcase drives the tester only when ModuleHelper.PotentialPowerValue is at least 8;
 * otherwise it marks the test PASS with a note about the 8 W threshold and captures nothing.
 * ValidateTest reads the first captured helper and locates a control phase. It then walks a chain
 * of seven SRQ packets (fsk, gp, rep, rp, rpr, gp, en), each searched for after the previous
 * packet's index. Finally it checks the response captured for SRQ/en, and the steps must run in
 * that order.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// ExecuteTestcase and ValidateTest both dereference testCase without a null check, so it must
    /// be assigned before either one is called.
    /// </summary>
    class TD_8_3_36_TEST_PTX_CPX_NEG_S10_ACK_003 : iTestCase
    {
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }

        /// <summary>
        /// The constructor sets this to the GetTesterCommCfgObject instance. All tester calls and
        /// packet searches go through it and its objhelper.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Each selected run of ExecuteTestcase appends one helper, but only element 0 is ever
        /// validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// The helper list starts empty, so the Count check in ValidateTest works when nothing was
        /// captured.
        /// </summary>
        public TD_8_3_36_TEST_PTX_CPX_NEG_S10_ACK_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bError = false;
            // For example, a value of 7 skips Start_Service and the whole capture and writes PASS
            // instead. A value of 8 or more runs the full capture.
            if (ModuleHelper.PotentialPowerValue >= 8)
            {
                // When the power gate passes, the service is started and stopped even for an
                // unselected test, which then captures nothing.
                ObjComm.Start_Service(testCase.TestId);
                if (testCase.TestResultObject.m_IsSelected)
                {


                    // Test number 36 matches the TD_8_3_36 labels used in ValidateTest.
                    ObjComm.StartTestCase_V_1_3(36, CoilType.INTERFACE_A, SectionID.STANDARD);

                    // The remove prompt passes NOTAPPLICABLE. After the WaitFor(500) pause, the
                    // confirm prompt names INTERFACE_A, the same coil passed to
                    // StartTestCase_V_1_3 and stored with the helper.
                    ObjComm.Pol_UserInteractions(TestAction.Remove, AppFrameWork.CoilType.NOTAPPLICABLE);

                    ObjComm.WaitFor(500);

                    // Interaction
                    ObjComm.Pol_UserInteractions(TestAction.confirm, AppFrameWork.CoilType.INTERFACE_A);

                    // This waits for the condition built by AddStatusMsgs, starting from the
                    // current iFWmsupdateCount. The messages from Getupdatedmsgs then become the
                    // helper that ValidateTest reads.
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // Validation
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.INTERFACE_A));

                }
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                // No helper is added on this path. ValidateTest depends on that empty list to
                // leave this PASS in place.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testecase is applicable to EPP PTx with Potential load power >= 8W");
            }
            return bError;
        }

        public bool ValidateTest()
        {
            // Validation

            bool bError = false;
            // In manual mode nothing is validated and false is returned.
            if (ModuleHelper.IsManualMode == false)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is validated. The result object's current TestResult
                    // is then passed back through UpdateTestResult.
                    bError = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list keeps a PASS that is already set, such as the one from the
                    // power gate. Otherwise the test becomes UNCERTAIN, for example when it was
                    // unselected at 8 or more.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.UNCERTAIN);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }
            return bError;
        }

        /// <summary>
        /// Builds four sub-results numbered 2 to 5: negotiation, sequence, per-packet checks and
        /// response. Exceptions are caught and logged, and error is never set, so false is returned
        /// on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool error = false;
            try
            {
                //  verify the Negotaion phase tr
                QITestResult testResult_NegotationPhase = new QITestResult("TD_8_3_36 : Verify Negotation Phase", 2);
                // Valdiate the expcted inserted packet and display in test result for resutls
                QITestResult testTesult_Insert_Packet_Sequence = new QITestResult("TD_8_3_36 : Verify Inserted Packet sequence", 3);
                // Valdiate the expcted inserted packet with desired validation and display in test result for resutls.
                QITestResult testTesult_Validate_Insert_Packet = new QITestResult("TD_8_3_36 : Validate Inserted Packet sequence", 4);
                // verify the response
                QITestResult testResult_Response = new QITestResult("TD_8_3_36 : Verify Response of SRQ/en data packet", 5);

                // If a power transfer phase with YP_5 exists, the Control phase before its index
                // is used. Otherwise the Control phase with a matching SpecificRequest is
                // searched, first with the flag true and then with false. A successful true search
                // runs twice.
                QIPhaseControl qIPhaseControl = null;
                // Get the index at which YP/5 received
                QIPhaseControl convertedIntoL1pPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.YP_5);

                // If BSC is converted into L1P to get the index 
                if (convertedIntoL1pPhaseControl != null)
                    qIPhaseControl = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Control, convertedIntoL1pPhaseControl.index);
                else
                {
                    //  Get the phase control of Control phase based on SRQ/gp packet
                    if (ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Control, MsgType.SpecificRequest, 0, MsgDecodedEnum.SRQPrimaryGeneralTestId, true) != null)
                        qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Control, MsgType.SpecificRequest, 0, MsgDecodedEnum.SRQPrimaryGeneralTestId, true);
                    else
                        qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Control, MsgType.SpecificRequest, 0, MsgDecodedEnum.SRQPrimaryGeneralTestId, false);
                }

                // Finding any control phase counts as passing negotiation. The remaining three
                // sub-results are added only inside this branch.
                if (qIPhaseControl != null)
                {
                    testResult_NegotationPhase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testResult_NegotationPhase);

                    List<QIMsg> srqlist = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControl.qIMsgs, MsgType.SpecificRequest);

                    QIMsg srqfsk = null;
                    QIMsg srqgp1 = null;
                    QIMsg srqrep = null;
                    QIMsg srqrp = null;
                    QIMsg srqrpr = null;
                    QIMsg srqgp2 = null;
                    QIMsg srqen = null;


                    List<MsgType> datapkts = new List<MsgType>() { MsgType.D_SRQ, MsgType.D_ID, MsgType.D_XID, MsgType.DID1 };
                    // Each later lookup starts from the previous packet's iMsgInd, so the values
                    // 3, 1, 5, 4, 2, 1, 0 must be found in that order.
                    srqfsk = ObjComm.objhelper.GetExpectedQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 3);
                    // A null srqfsk yields null through the null-conditional, never equals
                    // SpecificRequest, and leads to the UNCERTAIN branch.
                    if (srqfsk?.msgType == MsgType.SpecificRequest)
                    {
                        testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.PASS);
                        testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/fsk at " + ModuleHelper.FormatTime(srqfsk.dStartTime));
                        // Here both results are mapped to the fsk's index and timing before the
                        // fsk is verified. The fsk is verified with 3,-1,0,0.
                        ModuleHelper.Map_TestResult_Index_Timing(testTesult_Insert_Packet_Sequence, srqfsk.GlobalPktIndex, srqfsk.dStartTime, srqfsk.dStopTime);
                        ModuleHelper.Map_TestResult_Index_Timing(testTesult_Validate_Insert_Packet, srqfsk.GlobalPktIndex, srqfsk.dStartTime, srqfsk.dStopTime);
                        ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqfsk, 3, -1, 0, 0);


                        // gp1
                        // Expect (gp1) after ~fsk 
                        srqgp1 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 1, srqfsk.iMsgInd);
                        // Each packet is searched for only if the one before it was found, because
                        // its iMsgInd is where the next search starts.
                        if (srqgp1 != null)
                        {
                            testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/gp at " + ModuleHelper.FormatTime(srqgp1.dStartTime));
                            ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqgp1, 1, -1, 10);
                            // rep
                            // Expect (rep) after ~gp1
                            srqrep = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 5, srqgp1.iMsgInd);

                            if (srqrep != null)
                            {
                                testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/rep at " + ModuleHelper.FormatTime(srqrep.dStartTime));
                                ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqrep, 5, -1, 62);
                                // ping
                                // Expect (rp) after ~rep
                                srqrp = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 4, srqrep.iMsgInd);
                                if (srqrp != null)
                                {

                                    testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/rp at " + ModuleHelper.FormatTime(srqrp.dStartTime));
                                    ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqrp, 4, -1, 10);

                                    // rpr
                                    // Expect (rpr) after ~rp
                                    srqrpr = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 2, srqrp.iMsgInd);
                                    // rpr only gets a description line and is not passed to
                                    // VerifySpecificRequest.
                                    if (srqrpr != null)
                                    {
                                        testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/rpr at " + ModuleHelper.FormatTime(srqrpr.dStartTime));
                                        // gp2
                                        // Expect (gp2) after ~rpr 

                                        srqgp2 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 1, srqrpr.iMsgInd);
                                        // The second gp is searched with value 1, like the first,
                                        // but only after rpr. It is checked with 16, where the
                                        // first gp used 10.
                                        if (srqgp2 != null)
                                        {
                                            testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/gp at " + ModuleHelper.FormatTime(srqgp2.dStartTime));
                                            ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqgp2, 1, -1, 16);
                                            // en
                                            // Expect (en) after ~gp2
                                            srqen = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 0, srqgp2.iMsgInd);
                                            if (srqen != null)
                                            {
                                                testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/en at " + ModuleHelper.FormatTime(srqen.dStartTime));
                                                // This summary line is written only when all seven
                                                // packets were found.
                                                testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent expected packet sequence i.e, SRQ/fsk SRQ/gp SRQ/rep SRQ/rp SRQ/rpr SRQ/gp SRQ/en ");
                                                // en is checked with only two trailing arguments (0,
                                                // 3).
                                                ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqen, 0, 3);
                                            }
                                            else
                                            {
                                                // A missing packet marks the sequence UNCERTAIN, not
                                                // FAIL, and names it. The _2 suffix refers to the
                                                // second gp.
                                                testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                                                testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/en, Verify the setup and rerun");
                                            }

                                        }
                                        else
                                        {
                                            testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);
                                            testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/gp_2, Verify the setup and rerun");

                                        }

                                    }
                                    else
                                    {
                                        testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                                        testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/rpr, Verify the setup and rerun");
                                    }
                                }
                                else
                                {
                                    testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                                    testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/rp, Verify the setup and rerun");
                                }
                            }
                            else
                            {
                                testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                                testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/rep, Verify the setup and rerun");
                            }

                        }
                        else
                        {
                            testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                            testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/gp, Verify the setup and rerun");
                        }

                    }
                    else
                    {
                        testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                        testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/fsk, Verify the setup and rerun");
                    }

                    // Update the test result
                    qITest.AddTest(testTesult_Insert_Packet_Sequence);
                    // Both the sequence result and the validate result are added however far the
                    // chain got.
                    qITest.AddTest(testTesult_Validate_Insert_Packet);


                    // The response check needs srqen. Without it the response result is UNCERTAIN.
                    if (srqen != null)
                    {

                        // The response is looked up in the helper's whole message list, not only
                        // in the control phase, keyed to srqen and BCT_AckDecoded.
                        QIMsg msgResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srqen, MsgDecodedEnum.BCT_AckDecoded);

                        if (msgResponse != null)
                        {
                            // Comparing as int matches a MsgType value against an UpPacket member.
                            // Any other response type gives FAIL.
                            if ((int)msgResponse.msgType == (int)UpPacket.PT_Add24DontCareP24P)
                                testResult_Response.UpdateTestResult(TestResult.PASS);
                            else
                                testResult_Response.UpdateTestResult(TestResult.FAIL);

                            testResult_Response.UpdateTestDesc("Response obtained for SRQ/en data packet is " + msgResponse.msgType);
                        }
                        else
                        {
                            testResult_Response.UpdateTestResult(TestResult.UNCERTAIN);
                            testResult_Response.UpdateTestDesc("No Response obtained for SRQ/en data packet");
                        }

                        // The response result is mapped to en's index and timing whether or not a
                        // response was found.
                        ModuleHelper.Map_TestResult_Index_Timing(testResult_Response, srqen.GlobalPktIndex, srqen.dStartTime, srqen.dStopTime);
                    }
                    else
                    {
                        testResult_Response.UpdateTestDesc("Tester unable to send SRQ/en packet, Verify the setup and rerun");
                        testResult_Response.UpdateTestResult(TestResult.UNCERTAIN);
                    }

                    // Update the test result
                    qITest.AddTest(testResult_Response);
                }

                else
                {
                    // Without a control phase, only this UNCERTAIN negotiation result is added to
                    // qITest.
                    testResult_NegotationPhase.UpdateTestResult(TestResult.UNCERTAIN);
                    testResult_NegotationPhase.UpdateTestDesc("BSUT could not enter into Negotiation phase with SRQ/en packet, Verify the setup and rerun.");

                    qITest.AddTest(testResult_NegotationPhase);


                }
            }

            catch (Exception ex)
            {
                // The log entry carries the test ID. Sub-results added before the exception remain
                // in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return error;
        }
        /// <summary>
        /// Builds the single-element wait condition for ExecuteTestcase: a SpecificRequest with
        /// BCT_AckDecoded, plus the received and not-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {


            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement msg = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.BCT_AckDecoded);
            msg.strReceivedExpData = "Tester sent sequence of SRQ data packets.";
            msg.strNotreceivedExpData = "Tester yet to send sequence of SRQ packets, please adjust the coil!";
            statusMessageElements.Add(msg);

            return new StatusMessage(statusMessageElements, 1);

        }

    }
}
