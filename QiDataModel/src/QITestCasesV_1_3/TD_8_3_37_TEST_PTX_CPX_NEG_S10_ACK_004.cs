/*
 * Runs and grades a Qi tester case in which the tester, after BPP negotiation on the EPP_PRMC
 * coil, sends the SRQ sequence fsk, gp, rep, rp, rpr, gp, en, and the transmitter's reply to
 * SRQ/en is graded. ExecuteTestcase runs the tester only when ModuleHelper.PotentialPowerValue is
 * at least 8; otherwise it marks the case PASS as not applicable. ValidateTest keeps that PASS
 * when no capture exists. When the sequence runs, the captured messages go into
 * qIvalidationhelpers, and ValidateTest grades the first capture into negotiation, sequence,
 * sequence-content and response sub-results. ExecuteTestcase must run before ValidateTest.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
namespace QiDataModel.QITestCasesV_1_3 
{
    /// <summary>
    /// Class which contains test case related functionality of TD_8_3_37 test case
    /// Test_PTX_CPX_NEG_S10_ACK_004
    /// </summary>
    class TD_8_3_37_TEST_PTX_CPX_NEG_S10_ACK_004 : iTestCase
    {
        /// <summary>
        /// Comm configuration obtained in the constructor; tester control and the packet searches
        /// below go through it and its objhelper.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Each applicable, selected run appends one entry here; ValidateTest only reads index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        //Constructor
        public TD_8_3_37_TEST_PTX_CPX_NEG_S10_ACK_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Property to access TestcaseDetail class object
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set
            {
                testObj = value;
            }
        }
        /// <summary>
        /// Properity to access Communication configuration class object 
        /// </summary>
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
        /// The setter lets the list be replaced from outside; a null list would make the
        /// parameterless ValidateTest throw on Count.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Function to execute the TD_8_3_37 Test Case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // The result lives in the test result object; the returned value stays false.
            bool ret = false;

            // Gate on potential power: at 8 or more the tester sequence runs. Below it, for
            // example at 7.5, the case is marked PASS with a not-applicable note, no service is
            // started and no capture is stored.
            if (ModuleHelper.PotentialPowerValue >= 8)
            {
                //Invoke QI_Tester_Comm_Configuration method to start the tester operation and tester command interface
                ObjComm.Start_Service(testCase.TestId);

                // An unselected case skips the sequence, but Stop_Service is still called for the
                // service started above.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The BPP coil only starts negotiation; EPP_PRMC is used to register the case,
                    // for the STOP action and to tag the stored capture.
                    CoilType coilType1 = CoilType.BPP;
                    CoilType coilType = CoilType.EPP_PRMC;
                    //Start the test case under execution
                    ObjComm.StartTestCase_V_1_3(37, coilType, SectionID.PT_I_GUARENTEED_POWER);
                    //Invoke UserInteraction method to initiate BPP Negotiation
                    ObjComm.Pol_UserInteractions(TestAction.START, coilType1);
                    //Wait for FOD operation
                    ObjComm.WaitFor(500);

                    //Invoke UserInteraction method to initiate Power transfer phase
                    ObjComm.Pol_UserInteractions(TestAction.STOP, coilType);

                    //Wait for response messages
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    //Getting the Qi messages
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));

                }
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                // ValidateTest depends on this PASS: with an empty capture list it downgrades to
                // WARNING only when the result is not PASS.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Testecase is applicable to EPP PTx with Potential load power >= 8W"); }

            return ret;

        }
        /// <summary>
        /// Function to validate the TD_8_3_37 Test Case results
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool ret = false;

            // Manual mode skips grading and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; the result produced by the sub-tests is
                    // then re-applied through UpdateTestResult.
                    ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Keeps a PASS, such as the one ExecuteTestcase sets when potential power is
                    // below 8; any other result becomes WARNING with a rerun hint.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    { testCase.TestResultObject.UpdateTestResult(TestResult.WARNING); testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun"); }
                }
            }

            return ret;
        }
        /// <summary>
        /// Grades one capture: it finds the negotiation phase, follows the SRQ chain packet by
        /// packet and verifies each found packet's contents into SpecificValid. It then grades the
        /// transmitter's reply to SRQ/en. Exceptions are logged with the test id and end grading,
        /// keeping the sub-results already added to qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;

            try
            {
                const string teststr = "TD_8_3_37 : ";
                QITestResult nego = new QITestResult(teststr + "Verify Negotation Phase", 2);
                QITestResult SpecificSeq = new QITestResult(teststr + "Verify Inserted Packet sequence", 3);
                QITestResult SpecificValid = new QITestResult(teststr + "Validate Inserted Packet sequence", 4);
                QITestResult SpecificnResponse = new QITestResult(teststr + "Verify Response of SRQ/en data packet", 5);
                // Holds a negotiation phase despite its name; the chain search below runs over its
                // messages.
                QIPhaseControl expctedPTPhase = null;

                // First choice is a power transfer phase containing EN, and then the negotiation
                // phase just before its index is used. If there is none, a negotiation phase with
                // a GeneralRequest carrying POWER_CONTROL_INTERFACE is searched with the extra
                // true argument, and failing that without it.
                QIPhaseControl expctedPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase,
                     0, 0, MsgType.EN);
                if (expctedPhase != null)
                    expctedPTPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, expctedPhase.index);
                else if (ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.GeneralRequest, 0,
                    MsgDecodedEnum.POWER_CONTROL_INTERFACE, true) != null)
                    expctedPTPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
                        MsgType.GeneralRequest, 0, MsgDecodedEnum.POWER_CONTROL_INTERFACE, true);
                else
                    expctedPTPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase,
                        MsgType.GeneralRequest, 0, MsgDecodedEnum.POWER_CONTROL_INTERFACE);

                // Null after all three lookups means only the negotiation warning is reported.
                if (expctedPTPhase != null)
                {
                    nego.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(nego);
                    List<QIMsg> specificseqmsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(expctedPTPhase.qIMsgs, MsgType.GeneralRequest); //Get the SRQ packets
                    QIMsg fsk = null, gp1 = null, rep = null, rp = null, repr = null, gp2 = null, en = null;
                    List<MsgType> interupt = new List<MsgType>() { MsgType.ACK, MsgType.NAK , MsgType.SRQ_EN,MsgType.SRQ_REP};
                    // The chain starts at the GeneralRequest whose interface value is the fsk
                    // code; the msgType check also requires the result to be a GeneralRequest.
                    fsk = ObjComm.objhelper.GetExpectedQIMessage(expctedPTPhase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.POWER_CONTROL_INTERFACE,
                           (double)_SRQ_BYTES._SRQ_FSK);
                    if (fsk != null && fsk.msgType == MsgType.GeneralRequest)
                    {
                        SpecificSeq.UpdateTestResult(TestResult.PASS);
                        SpecificSeq.UpdateTestDesc("Tester sent SRQ/fsk at " + ModuleHelper.FormatTime(fsk.dStartTime, Units.MSEC));
                        // Each found packet is checked into SpecificValid with its code and its
                        // expected arguments: fsk passes 0 and 0, gp GUARENTEE_POWER, rep
                        // RENEGOTIATE_EXTENDED, rp and the second gp RENEGOTIATE_PT, and en the
                        // _PT_GUARANTEED transmission value.
                        ObjComm.objhelper.VerifySpecificRequest(SpecificValid, fsk, ((int)_SRQ_BYTES._SRQ_FSK), -1, 0, 0);
                        // Timing on both sequence sub-results is mapped to the fsk packet, the
                        // start of the sequence.
                        ModuleHelper.Map_TestResult_Index_Timing(SpecificSeq, fsk.GlobalPktIndex, fsk.dStartTime, fsk.dStopTime);
                        ModuleHelper.Map_TestResult_Index_Timing(SpecificValid, fsk.GlobalPktIndex, fsk.dStartTime, fsk.dStopTime);
                            // Each next packet is searched from the previous one's iMsgInd, which
                            // enforces the order fsk, gp, rep, rp, rpr, gp, en. The first missing
                            // packet sets WARNING naming it and leaves every later reference null.
                            gp1 = ObjComm.objhelper.GetExpectedLastQIMessage(expctedPTPhase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.POWER_CONTROL_INTERFACE, 
                                (double)_SRQ_BYTES._SRQ_GP, fsk.iMsgInd);
                        if (gp1 != null)
                            {
                                SpecificSeq.UpdateTestDesc("Tester sent SRQ/gp at " + ModuleHelper.FormatTime(gp1.dStartTime, Units.MSEC));
                                ObjComm.objhelper.VerifySpecificRequest(SpecificValid, gp1, ((int)_SRQ_BYTES._SRQ_GP), -1, (int)_FOD_MODE.GUARENTEE_POWER);
                                rep = ObjComm.objhelper.GetExpectedLastQIMessage(expctedPTPhase.qIMsgs, MsgType.GeneralRequest, 
                                         MsgDecodedEnum.POWER_CONTROL_INTERFACE, (double)_SRQ_BYTES._SRQ_REP_EX, gp1.iMsgInd);

                                if (rep != null)
                                {
                                    SpecificSeq.UpdateTestDesc("Tester sent SRQ/rep at " + ModuleHelper.FormatTime(rep.dStartTime, Units.MSEC));
                                    ObjComm.objhelper.VerifySpecificRequest(SpecificValid, rep, ((int)_SRQ_BYTES._SRQ_REP_EX), -1, (int)_FOD_MODE.RENEGOTIATE_EXTENDED);
                                    rp = ObjComm.objhelper.GetExpectedLastQIMessage(expctedPTPhase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.POWER_CONTROL_INTERFACE,
                                              (double)_SRQ_BYTES._SRQ_RP, rep.iMsgInd);

                                    if (rp != null)
                                    {
                                        SpecificSeq.UpdateTestDesc("Tester sent SRQ/rp at " + ModuleHelper.FormatTime(rp.dStartTime, Units.MSEC));
                                        ObjComm.objhelper.VerifySpecificRequest(SpecificValid, rp, ((int)_SRQ_BYTES._SRQ_RP), -1, (int)(_FOD_MODE.RENEGOTIATE_PT));
                                        repr = ObjComm.objhelper.GetExpectedLastQIMessage(expctedPTPhase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.POWER_CONTROL_INTERFACE,
                                            (double)_SRQ_BYTES._SRQ_REPR, rp.iMsgInd);
                                        if (repr != null)
                                        {
                                            SpecificSeq.UpdateTestDesc("Tester sent SRQ/rpr at " + ModuleHelper.FormatTime(repr.dStartTime, Units.MSEC));
                                            gp2 = ObjComm.objhelper.GetExpectedLastQIMessage(expctedPTPhase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.POWER_CONTROL_INTERFACE,
                                           (double)_SRQ_BYTES._SRQ_GP, repr.iMsgInd);
                                            if (gp2 != null)
                                            {
                                                SpecificSeq.UpdateTestDesc("Tester sent SRQ/gp at " + ModuleHelper.FormatTime(gp2.dStartTime, Units.MSEC));
                                                ObjComm.objhelper.VerifySpecificRequest(SpecificValid, gp2, ((int)_SRQ_BYTES._SRQ_GP), -1, (int)_FOD_MODE.RENEGOTIATE_PT);
                                                // SRQ/en is matched by an interface value of 0 after
                                                // the second gp, then verified with the _SRQ_EN
                                                // code.
                                                en = ObjComm.objhelper.GetExpectedLastQIMessage(expctedPTPhase.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.POWER_CONTROL_INTERFACE,
                                                     0, gp2.iMsgInd);
                                                if (en != null)
                                                {
                                                    SpecificSeq.UpdateTestDesc("Tester sent SRQ/en at " + ModuleHelper.FormatTime(en.dStartTime, Units.MSEC));
                                                    // Added after the per-packet notes once the full
                                                    // chain has been found.
                                                    SpecificSeq.UpdateTestDesc("Tester sent expected packet sequence i.e, SRQ/fsk SRQ/gp SRQ/rep SRQ/rp SRQ/rpr SRQ/gp SRQ/en ");
                                                    ObjComm.objhelper.VerifySpecificRequest(SpecificValid, en, (int)_SRQ_BYTES._SRQ_EN, (int)_SRQ_TRANSMISSION._PT_GUARANTEED
                                                        , -1);
                                                }
                                                else
                                                {
                                                    SpecificSeq.UpdateTestResult(TestResult.WARNING);
                                                    SpecificSeq.UpdateTestDesc("Tester unable to send SRQ/en, Verify the setup and rerun");
                                                }
                                            }
                                            else
                                            {
                                                SpecificSeq.UpdateTestResult(TestResult.WARNING);
                                                SpecificSeq.UpdateTestDesc("Tester unable to send SRQ/gp_2, Verify the setup and rerun");
                                            }
                                        }
                                        else
                                        {
                                            SpecificSeq.UpdateTestResult(TestResult.WARNING);
                                            SpecificSeq.UpdateTestDesc("Tester unable to send SRQ/rpr, Verify the setup and rerun");
                                        }
                                    }
                                    else
                                    {
                                        SpecificSeq.UpdateTestResult(TestResult.WARNING);
                                        SpecificSeq.UpdateTestDesc("Tester unable to send SRQ/rp, Verify the setup and rerun");
                                    }
                                }
                                else
                                {
                                    SpecificSeq.UpdateTestResult(TestResult.WARNING);
                                    SpecificSeq.UpdateTestDesc("Tester unable to send SRQ/rep, Verify the setup and rerun");
                                }
                            }
                            else
                            {
                                SpecificSeq.UpdateTestResult(TestResult.WARNING);
                                SpecificSeq.UpdateTestDesc("Tester unable to send SRQ/gp, Verify the setup and rerun");
                            }
                    }
                    else
                    {
                        SpecificSeq.UpdateTestResult(TestResult.WARNING);
                        SpecificSeq.UpdateTestDesc("Tester unable to send SRQ/fsk, Verify the setup and rerun");
                    }
                    // Both sequence sub-results are added whatever point the chain reached;
                    // SpecificSeq keeps PASS only if fsk was found and no later packet was
                    // missing.
                    qITest.AddTest(SpecificSeq);
                    qITest.AddTest(SpecificValid);
                    // A null en covers every break in the chain, so any missing packet also makes
                    // the response check WARNING.
                    if (en!=null)
                    {
                        // The reply is searched over the whole capture, not only over the
                        // negotiation phase's messages.
                        QIMsg response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, en, MsgDecodedEnum.POWER_TRANSFER_CONTRACT);
                        if (response != null)
                        {
                            // ACK passes; any other reply type fails, and the type found is
                            // written to the description.
                            if (response.msgType == MsgType.ACK)
                                SpecificnResponse.UpdateTestResult(TestResult.PASS);
                            else
                                SpecificnResponse.UpdateTestResult(TestResult.FAIL);
                            SpecificnResponse.UpdateTestDesc("Response obtained for SRQ/en data packet is " + response.msgType);
                        }
                        else
                        {
                            SpecificnResponse.UpdateTestResult(TestResult.WARNING);
                            SpecificnResponse.UpdateTestDesc("No Response obtained for SRQ/en data packet");
                        }
                        // Timing is mapped to the en packet, not to the reply.
                        ModuleHelper.Map_TestResult_Index_Timing(SpecificnResponse, en.GlobalPktIndex, en.dStartTime, en.dStopTime);
                    }
                    else
                    {
                        SpecificnResponse.UpdateTestDesc("Tester unable to send SRQ/en packet, Verify the setup and rerun");
                        SpecificnResponse.UpdateTestResult(TestResult.WARNING);
                    }
                        // Reached in every branch once negotiation passed, so without an exception
                        // qITest holds nego, SpecificSeq, SpecificValid and SpecificnResponse in
                        // that order.
                        qITest.AddTest(SpecificnResponse);
                }
                else
                {
                    // Only this sub-result is added when no negotiation phase was found.
                    nego.UpdateTestResult(TestResult.WARNING);
                    nego.UpdateTestDesc("BSUT could not enter into Negotiation phase with SRQ/en packet, Verify the setup and rerun.");
                    qITest.AddTest(nego);
                }

            }
            catch (Exception e) { FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + e); }
            return ret;
        }
        /// <summary>
        /// Builds the wait condition passed to waitforvalidMsgs: one GeneralRequest element
        /// carrying POWER_TRANSFER_CONTRACT with count 1, and the operator texts shown while the
        /// SRQ packets are awaited and once they arrive.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> oStatusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement oStatusMsgElement = null;
            oStatusMsgElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.POWER_TRANSFER_CONTRACT);
            oStatusMsgElement.strReceivedExpData = "Tester sent sequence of SRQ data packets.";
            oStatusMsgElement.strNotreceivedExpData = "Tester yet to send sequence of SRQ packets, please adjust the coil!";
            oStatusMsgElements.Add(oStatusMsgElement);
            StatusMessage oStatusMsg = new StatusMessage(oStatusMsgElements, 1);
            return oStatusMsg;
        }

    }
}
