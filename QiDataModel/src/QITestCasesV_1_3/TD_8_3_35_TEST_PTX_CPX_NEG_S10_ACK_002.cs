/*
 * Runs one automated tester check in two stages that share the qIvalidationhelpers list, so
 * ExecuteTestcase must run before ValidateTest. ExecuteTestcase starts the service, prompts a
 * remove-then-confirm interaction on INTERFACE_A, waits for the messages described by
 * AddStatusMsgs, and stores the captured messages as a QIvalidationhelper. ValidateTest reads the
 * first stored helper and locates a control phase. It then walks a fixed chain of eight SRQ
 * packets (fsk, gp, rep, rp, rpr, fsk, rep, en), searching for each one after the index of the
 * packet before it. Finally it checks the response captured for SRQ/en and adds up to four
 * sub-results to the test case's result object.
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
    class TD_8_3_35_TEST_PTX_CPX_NEG_S10_ACK_002 : iTestCase
    {
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }

        /// <summary>
        /// The constructor sets this to the instance from QI_TesterCommCfg.GetTesterCommCfgObject.
        /// Every tester call and every packet search through objhelper goes through this object.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Each selected run of ExecuteTestcase appends one helper, but ValidateTest reads only
        /// element 0. If ExecuteTestcase runs twice on the same instance, the first capture is
        /// still the one that gets validated.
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
        /// The helper list starts empty rather than null, so the Count check in ValidateTest works
        /// even when ExecuteTestcase added nothing.
        /// </summary>
        public TD_8_3_35_TEST_PTX_CPX_NEG_S10_ACK_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bError = false;

            // Start_Service and Stop_Service bracket the run for this test ID whether or not the
            // test is selected.
            ObjComm.Start_Service(testCase.TestId);
            // An unselected test captures nothing. The helper list stays empty, and ValidateTest
            // later reports UNCERTAIN.
            if (testCase.TestResultObject.m_IsSelected)
            {


                // Test number 35 matches the TD_8_3_35 labels used for the sub-results in
                // ValidateTest.
                ObjComm.StartTestCase_V_1_3(35, CoilType.INTERFACE_A, SectionID.STANDARD);

                // The remove prompt passes NOTAPPLICABLE. The confirm prompt that follows the
                // WaitFor(500) pause names INTERFACE_A, the same coil passed to
                // StartTestCase_V_1_3 and stored with the helper.
                ObjComm.Pol_UserInteractions(TestAction.Remove, AppFrameWork.CoilType.NOTAPPLICABLE);

                ObjComm.WaitFor(500);

                // Interaction
                ObjComm.Pol_UserInteractions(TestAction.confirm, AppFrameWork.CoilType.INTERFACE_A);

                // This waits for the condition built by AddStatusMsgs, starting from the current
                // iFWmsupdateCount. Whatever Getupdatedmsgs then returns becomes the helper that
                // ValidateTest inspects, tagged with ComplianceSubtestEnum.NONE and INTERFACE_A.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Validation
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.INTERFACE_A));

            }
            ObjComm.Stop_Service(testCase.TestId);
            return bError;
        }

        /// <summary>
        /// In manual mode nothing is validated, the result object is left untouched, and false is
        /// returned.
        /// </summary>
        public bool ValidateTest()
        {
            // Validation

            bool bError = false;
            if (ModuleHelper.IsManualMode == false)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is validated, and its sub-results go into the
                    // test case's own result object. That object's current TestResult is then
                    // passed back through UpdateTestResult.
                    bError = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no captured messages, the whole test is marked UNCERTAIN rather than
                    // FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNCERTAIN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bError;
        }

        /// <summary>
        /// Builds four sub-results numbered 2 to 5: negotiation phase, packet sequence, per-packet
        /// checks and response. Each one is added to qITest as soon as its branch settles it. Any
        /// exception is caught and logged, and error is never set, so the method returns false on
        /// every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool error = false;
            try
            {
                //  verify the Negotaion phase tr
                QITestResult testResult_NegotationPhase = new QITestResult("TD_8_3_35 : Verify Negotation Phase", 2);
                // Valdiate the expcted inserted packet and display in test result for resutls
                QITestResult testTesult_Insert_Packet_Sequence = new QITestResult("TD_8_3_35 : Verify Inserted Packet sequence", 3);
                // Valdiate the expcted inserted packet with desired validation and display in test result for resutls.
                QITestResult testTesult_Validate_Insert_Packet = new QITestResult("TD_8_3_35 : Validate Inserted Packet sequence", 4);
                // verify the response
                QITestResult testResult_Response = new QITestResult("TD_8_3_35 : Verify Response of SRQ/en data packet", 5);

                // First the code looks for a power transfer phase containing YP_5. If one exists,
                // the Control phase before its index is used. Otherwise the Control phase holding
                // a SpecificRequest is searched with arguments 0 and SRQPrimaryGeneralTestId,
                // first with the flag true and, only if that returns null, with false. When the
                // true search succeeds it runs twice: once to test for null and once to assign.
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

                // Finding any control phase counts as passing negotiation. The other three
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
                    QIMsg srqfsk2 = null;
                    QIMsg srqrep2 = null;
                    QIMsg srqen = null;


                    List<MsgType> datapkts = new List<MsgType>() { MsgType.D_SRQ, MsgType.D_ID, MsgType.D_XID, MsgType.DID1 };
                    // The chain is anchored on the first SpecificRequest searched with value 3,
                    // which the descriptions report as SRQ/fsk. Each later lookup calls
                    // GetExpectedLastQIMessage with the previous packet's iMsgInd, so the values
                    // 3, 1, 5, 4, 2, 3, 5, 0 must be found in that order.
                    srqfsk = ObjComm.objhelper.GetExpectedQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 3);
                    // A null srqfsk makes the null-conditional yield null, which never equals
                    // SpecificRequest. A missing fsk therefore falls through to the UNCERTAIN
                    // branch without a null dereference.
                    if (srqfsk?.msgType == MsgType.SpecificRequest)
                    {
                        // PASS is set only here. Any packet missing later in the chain sets
                        // UNCERTAIN on this same result, and UpdateTestDesc is called once for
                        // each packet found.
                        testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.PASS);
                        testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/fsk at " + ModuleHelper.FormatTime(srqfsk.dStartTime));
                        // Per-packet checks are recorded on the separate validate result. The
                        // trailing arguments differ by packet: the first fsk uses 3,-1,1,0, the
                        // second fsk 3,-1,0,0, and the two reps 62 and 63.
                        ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqfsk, 3, -1, 1, 0);

                        // Both the sequence result and the validate result are mapped to the first
                        // fsk's packet index and timing, not to any later packet.
                        ModuleHelper.Map_TestResult_Index_Timing(testTesult_Insert_Packet_Sequence, srqfsk.GlobalPktIndex, srqfsk.dStartTime, srqfsk.dStopTime);
                        ModuleHelper.Map_TestResult_Index_Timing(testTesult_Validate_Insert_Packet, srqfsk.GlobalPktIndex, srqfsk.dStartTime, srqfsk.dStopTime);

                        //srqgp1
                        // Expect (gp1) after ~fsk 
                        srqgp1 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 1, srqfsk.iMsgInd);
                        // From here each step is nested inside the previous one. A packet is
                        // searched for only when the one before it was found, because that
                        // packet's iMsgInd is the starting point of the search.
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
                                    // rpr only gets a description line. Unlike the other seven
                                    // packets, it is not passed to VerifySpecificRequest.
                                    if (srqrpr != null)
                                    {
                                        testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/rpr at " + ModuleHelper.FormatTime(srqrpr.dStartTime));
                                        // fsk2 

                                        srqfsk2 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 3, srqrpr.iMsgInd);
                                        // The second fsk is searched with the same value 3 as the
                                        // first. Starting the search at rpr's index is what
                                        // separates it from the first fsk.
                                        if (srqfsk2 != null)
                                        {
                                            testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/fsk at " + ModuleHelper.FormatTime(srqfsk2.dStartTime));
                                            ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqfsk2, 3, -1, 0, 0);
                                            // srq2rep
                                            // Expect (rep) after ~2fsk
                                            srqrep2 = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 5, srqfsk2.iMsgInd);
                                            if (srqrep2 != null)
                                            {
                                                testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/rep at " + ModuleHelper.FormatTime(srqrep2.dStartTime));
                                                ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqrep2, 5, -1, 63);

                                                // srqen
                                                // Expect (en) after ~srqrep2
                                                srqen = ObjComm.objhelper.GetExpectedLastQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.SRQPrimaryGeneralTestId, 0, srqrep2.iMsgInd);
                                                if (srqen != null)
                                                {
                                                    testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent SRQ/en at " + ModuleHelper.FormatTime(srqen.dStartTime));
                                                    // This summary line is written only when all eight
                                                    // packets were found.
                                                    testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester sent expected packet sequence i.e, SRQ/fsk SRQ/gp SRQ/rep SRQ/rp SRQ/rpr SRQ/fsk SRQ/rep SRQ/en ");
                                                    // en is checked with only two trailing arguments (0,
                                                    // 1), while the other packets use three or four.
                                                    ObjComm.objhelper.VerifySpecificRequest(testTesult_Validate_Insert_Packet, srqen, 0, 1);
                                                }
                                                else
                                                {
                                                    // Each missing packet marks the sequence UNCERTAIN
                                                    // rather than FAIL and names the packet that was not
                                                    // found. The _2 suffix refers to the second
                                                    // occurrence of fsk or rep.
                                                    testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                                                    testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/en, Verify the setup and rerun");
                                                }

                                            }
                                            else
                                            {
                                                testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);

                                                testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/rep_2, Verify the setup and rerun");
                                            }

                                        }
                                        else
                                        {
                                            testTesult_Insert_Packet_Sequence.UpdateTestResult(TestResult.UNCERTAIN);
                                            testTesult_Insert_Packet_Sequence.UpdateTestDesc("Tester unable to send SRQ/fsk_2, Verify the setup and rerun");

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
                    // The sequence and validate results are added however far the chain got, so a
                    // partial chain still shows the checks made on the packets that were found.
                    qITest.AddTest(testTesult_Validate_Insert_Packet);


                    // The response check needs srqen. Without it the response result is UNCERTAIN.
                    if (srqen!=null)
                    {

                        // The response is looked up in the helper's full message list, not only in
                        // the control phase, keyed to the srqen packet and BCT_AckDecoded.
                        QIMsg msgResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, srqen, MsgDecodedEnum.BCT_AckDecoded);

                        if (msgResponse != null)
                        {
                            // Casting both sides to int allows a MsgType value to be compared with
                            // an UpPacket member. Any other captured response type gives FAIL.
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

                        // The response result is mapped to the en packet's index and timing
                        // whether or not a response was found.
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
                    // Without a control phase, only this UNCERTAIN negotiation result is added.
                    // The sequence, validate and response results are never attached.
                    testResult_NegotationPhase.UpdateTestResult(TestResult.UNCERTAIN);
                    testResult_NegotationPhase.UpdateTestDesc("BSUT could not enter into Negotiation phase with SRQ/en packet, Verify the setup and rerun.");

                    qITest.AddTest(testResult_NegotationPhase);


                }
            }

            catch (Exception ex)
            {
                // The log entry carries the test ID. Sub-results already added to qITest before
                // the exception stay there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return error;
        }


        /// <summary>
        /// Builds the wait condition used by ExecuteTestcase. It is a single element expecting a
        /// SpecificRequest with BCT_AckDecoded, plus the texts shown when it has or has not been
        /// received.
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
