/*
 * Checks that a transmitter acknowledges an SRQ/en request that comes at the end of an expected
 * chain of specific requests. ExecuteTestcase runs the coil insertion and analog ping setup, waits
 * for the SRQ traffic named by AddStatusMsgs, and stores the captured messages in
 * qIvalidationhelpers. ValidateTest() passes the first stored helper to its overload. The overload
 * locates the phase that holds the requests and follows the packets SRQ/fsk, SRQ/gp, SRQ/rep,
 * SRQ/rp, SRQ/rpr and SRQ/en in that order, then grades the reply to SRQ/en. Results become
 * QITestResult rows under the case's result object, and ExecuteTestcase must run before validation
 * for anything to be graded.
 */
using System;
using System.Collections.Generic;


using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using QiDataModel;
using QiDataModel.QITestCasesV_1_3;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase is null until assigned, and both ExecuteTestcase and ValidateTest dereference it,
    /// so it must be set before either is called.
    /// </summary>
    class TD_8_3_34_TEST_PTX_CPX_NEG_S10_ACK_001 : iTestCase
    {

        #region Constructor and Variables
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
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// One helper is appended per selected execution; validation reads only the first one.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }  // get method
            set { _qivalidation = value; } // set method
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// Creating the list here lets ValidateTest check Count safely before any capture exists.
        /// </summary>
        public TD_8_3_34_TEST_PTX_CPX_NEG_S10_ACK_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();


        }
        #endregion

        #region Testcase Execution
        /// <summary>
        /// Function to execute test procedure
        /// </summary>
        /// <returns>
        /// True/False based on Execution of test procedure
        /// </returns>

        public bool ExecuteTestcase()
        {
            bool retVal = false;

            // Start_Service and Stop_Service bracket the selection check, so they stay paired even
            // when the case is skipped.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // The 34 passed here matches the TD_8_3_34 labels on the validation rows.
                ObjComm.StartTestCase_V_1_3(34, CoilType.Active_PTx_Coil, SectionID.S009_Analog_Ping, false);


                ObjComm.Pol_UserInteractions(TestAction.INSERT_COIL, CoilType.Inactive_TX);


                ObjComm.WaitFor(500);

                ObjComm.Pol_UserInteractions(TestAction.START_ANALOG_PING, CoilType.Active_PTx_Coil);

                // Waits on the single SRQ expectation from AddStatusMsgs, with
                // ObjComm.iFWmsupdateCount as the reference count.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Captured messages are stored even if the wait ended early; validation then
                // reports whichever links of the chain are missing.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Active_PTx_Coil));


            }

            ObjComm.Stop_Service(testCase.TestId);


            return retVal;
        }
        #endregion

        #region ValidateTests

        /// <summary>
        /// Validate Test procedure
        /// </summary>
        /// <returns>
        /// True/False based on Validation
        /// </returns>
        public bool ValidateTest()
        {

            bool retVal = false;

            // Manual mode skips all grading and returns the initial retVal.
            if (!ModuleHelper.IsManualMode)
            {
                // No stored helper means no capture was made, and this is reported as
                // NOT_COMPLETED with a rerun hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);                    
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_COMPLETED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }

            }
            return retVal;
        }



        /// <summary>
        /// Validate Test procedure
        /// </summary>
        /// <param name="qIvalidationhelper">
        /// Validation helper for Mode control messages
        /// </param>
        /// /// <param name="qITest">
        /// Test Case result
        /// </param>
        /// <returns>
        /// True/False based on Validation
        /// </returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool retVal = false;

            // Any exception during lookup or verification is logged with the test id and
            // swallowed; rows added before it remain in qITest.
            try
            {
                // Rows are created up front, and only those passed to AddTest appear in the
                // report.
                QITestResult QI_Neg_TD_8_3_4 = new QITestResult("TD_8_3_34 : Verify Negotation Phase", (int)LEVELS.COL0);
                QITestResult QI_Nego_TD_8_3_t1 = new QITestResult("TD_8_3_34 : Verify Inserted Packet sequence", (int)LEVELS.COL1);
                QITestResult QI_Neg_TD_8_3_t2 = new QITestResult("TD_8_3_34 : Validate Inserted Packets ", (int)LEVELS.COL2);
                QITestResult QI_Nego_TD_8_3_t3 = new QITestResult("TD_8_3_34 : Verify Response of SRQ/en data packet", (int)LEVELS.COL3);

                QIPhaseControl objectphase = null;
                QIPhaseControl previousphase = null;

                // The phase is chosen in three steps. If a Negotiation phase exists, the
                // Identification and Configuration phase before its index is used. Otherwise a
                // phase of that type holding a 6-byte SRQ message is sought with the default last
                // argument, and failing that with false as the last argument. The middle lookup
                // runs twice, once as the test and once for the value.
                objectphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase);

                if (objectphase != null)
                    previousphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, objectphase.index);
                else if (ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, MsgType.rps_type_srq_6bytes, 0, MsgDecodedEnum.IsInvalidBytes) != null)
                    previousphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, MsgType.rps_type_srq_6bytes, 0, MsgDecodedEnum.IsInvalidBytes);
                else
                    previousphase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification_and_Configuration, MsgType.rps_type_srq_6bytes, 0, MsgDecodedEnum.IsInvalidBytes, false);


                // Without a phase, only the top row is added, as NOT_COMPLETED, and none of the
                // sequence or response rows appear.
                if (previousphase != null)
                {
                    QI_Neg_TD_8_3_4.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QI_Neg_TD_8_3_4);
                    List<QIMsg> similarsequencepkts = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(previousphase.qIMsgs, MsgType.rps_type_srq_6bytes);
                    QIMsg en_pkt = null;
                    QIMsg rpr_pkt = null;
                    QIMsg rp_pkt = null;
                    QIMsg rep_pkt = null;
                    QIMsg gp_pkt = null;
                    QIMsg fsk_pkt = null;

                    List<MsgType> srq_sequences_ack = new List<MsgType>() { MsgType.rps_ack, MsgType.rps_ask, MsgType.rps_nak
                        , MsgType.rps_end_5bytes};


                    // The first link, reported as SRQ/fsk, is found with 3 as the match argument;
                    // the added msgType test makes sure it is a 6-byte SRQ before the chain
                    // continues.
                    fsk_pkt = ObjComm.objhelper.GetExpectedQIMessage(previousphase.qIMsgs, MsgType.rps_type_srq_6bytes, MsgDecodedEnum.IsInvalidBytes, 3);
                    if (fsk_pkt != null && fsk_pkt.msgType == MsgType.rps_type_srq_6bytes)
                    {
                        QI_Nego_TD_8_3_t1.UpdateTestResult(TestResult.PASS);
                        QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester sent SRQ/fsk packet at " + ModuleHelper.FormatTime(fsk_pkt.dStartTime));
                        // Each found link is checked by VerifySpecificRequest against the one row
                        // QI_Neg_TD_8_3_t2, so the outcomes for several packets collect on that
                        // single row.
                        ObjComm.objhelper.VerifySpecificRequest(QI_Neg_TD_8_3_t2, fsk_pkt, 3, -1, 0, 0);

                        ModuleHelper.Map_TestResult_Index_Timing(QI_Nego_TD_8_3_t1, fsk_pkt.GlobalPktIndex, fsk_pkt.dStartTime, fsk_pkt.dStopTime);

                        // Each later link is looked up with the message index of the link before
                        // it, so the chain is followed in the order fsk, gp, rep, rp, rpr, en. The
                        // first missing link sets the sequence row to NOT_COMPLETED with its name,
                        // and no later link is searched.
                        gp_pkt = ObjComm.objhelper.GetExpectedLastQIMessage(previousphase.qIMsgs, MsgType.rps_type_srq_6bytes, MsgDecodedEnum.IsInvalidBytes, 1, fsk_pkt.iMsgInd);
                        if (gp_pkt != null)
                        {
                            QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester sent SRQ/gp packet at " + ModuleHelper.FormatTime(gp_pkt.dStartTime));
                            ObjComm.objhelper.VerifySpecificRequest(QI_Neg_TD_8_3_t2, gp_pkt, 1, -1, 10, -1);

                            rep_pkt = ObjComm.objhelper.GetExpectedLastQIMessage(previousphase.qIMsgs, MsgType.rps_type_srq_6bytes, MsgDecodedEnum.IsInvalidBytes, 5, gp_pkt.iMsgInd);
                            if (rep_pkt != null)
                            {
                                QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester sent SRQ/rep packet at " + ModuleHelper.FormatTime(rep_pkt.dStartTime));
                                ObjComm.objhelper.VerifySpecificRequest(QI_Neg_TD_8_3_t2, rep_pkt, 5, -1, 0x3E, -1);

                                rp_pkt = ObjComm.objhelper.GetExpectedLastQIMessage(previousphase.qIMsgs, MsgType.rps_type_srq_6bytes, MsgDecodedEnum.IsInvalidBytes, 4, rep_pkt.iMsgInd);
                                if (rp_pkt != null)
                                {
                                    QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester sent SRQ/rp packet at " + ModuleHelper.FormatTime(rp_pkt.dStartTime));
                                    ObjComm.objhelper.VerifySpecificRequest(QI_Neg_TD_8_3_t2, rp_pkt, 4, -1, 10, -1);

                                    rpr_pkt = ObjComm.objhelper.GetExpectedLastQIMessage(previousphase.qIMsgs, MsgType.rps_type_srq_6bytes, MsgDecodedEnum.IsInvalidBytes, 2, rp_pkt.iMsgInd);
                                    if (rpr_pkt != null)
                                    {
                                        QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester sent SRQ/rpr packet at " + ModuleHelper.FormatTime(rpr_pkt.dStartTime));

                                        en_pkt = ObjComm.objhelper.GetExpectedLastQIMessage(previousphase.qIMsgs, MsgType.rps_type_srq_6bytes, MsgDecodedEnum.IsInvalidBytes, 0, rpr_pkt.iMsgInd);

                                        if (en_pkt != null)
                                        {
                                            QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester sent SRQ/en packet at " + ModuleHelper.FormatTime(en_pkt.dStartTime));

                                            // The top Negotiation row gets this description only
                                            // when all six links have been found.
                                            QI_Neg_TD_8_3_4.UpdateTestDesc("Tester sent expected packet sequence ie, SRQ/fsk SRQ/gp SRQ/rep SRQ/rp SRQ/rpr SRQ/en");
                                            ObjComm.objhelper.VerifySpecificRequest(QI_Neg_TD_8_3_t2, en_pkt, 0, 2, -1, -1);

                                        }
                                        else
                                        {
                                            QI_Nego_TD_8_3_t1.UpdateTestResult(TestResult.NOT_COMPLETED);
                                            QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester unable to send SRQ/en, Verify the setup and rerun");

                                        }
                                    }
                                    else
                                    {
                                        QI_Nego_TD_8_3_t1.UpdateTestResult(TestResult.NOT_COMPLETED);
                                        QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester unable to send SRQ/rpr, Verify the setup and rerun");

                                    }

                                }
                                else
                                {
                                    QI_Nego_TD_8_3_t1.UpdateTestResult(TestResult.NOT_COMPLETED);
                                    QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester unable to send SRQ/rp, Verify the setup and rerun");

                                }
                            }
                            else
                            {
                                QI_Nego_TD_8_3_t1.UpdateTestResult(TestResult.NOT_COMPLETED);
                                QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester unable to send SRQ/rep, Verify the setup and rerun");

                            }
                        }
                        else
                        {
                            QI_Nego_TD_8_3_t1.UpdateTestResult(TestResult.NOT_COMPLETED);
                            QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester unable to send SRQ/gp, Verify the setup and rerun");

                        }

                    }
                    else
                    {
                        QI_Nego_TD_8_3_t1.UpdateTestResult(TestResult.NOT_COMPLETED);
                        QI_Nego_TD_8_3_t1.UpdateTestDesc("Tester unable to send SRQ/fsk, Verify the setup and rerun");

                    }

                    // Both sequence rows are added whatever happened in the chain, so a broken
                    // chain still shows in the report as a NOT_COMPLETED row.
                    qITest.AddTest(QI_Nego_TD_8_3_t1);
                    qITest.AddTest(QI_Neg_TD_8_3_t2);

                    // en_pkt is non-null only when the whole chain was found, so a break anywhere
                    // in it leads to the NOT_COMPLETED branch below.
                    if (en_pkt != null)
                    {
                        // The reply is searched for in the full capture, anchored on the SRQ/en
                        // packet.
                        QIMsg response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, en_pkt, MsgDecodedEnum.EOT_RESPONSE);

                        if (response != null)
                        {
                            // Only an ACK passes; any other reply type, such as a NAK, fails, and
                            // the received type is written into the description.
                            if (response.msgType == MsgType.rps_ack)
                                QI_Nego_TD_8_3_t3.UpdateTestResult(TestResult.PASS);
                            else
                                QI_Nego_TD_8_3_t3.UpdateTestResult(TestResult.FAIL);

                            QI_Nego_TD_8_3_t3.UpdateTestDesc("Response obtained for SRQ/en data packet is " + response.msgType);

                        }
                        else
                        {
                            QI_Nego_TD_8_3_t3.UpdateTestResult(TestResult.NOT_COMPLETED);
                            QI_Nego_TD_8_3_t3.UpdateTestDesc("No Response obtained for SRQ/en data packet");
                        }
                    }
                    else
                    {
                        // This row reports a chain that was broken before SRQ/en, as opposed to an
                        // SRQ/en that got no reply.
                        QI_Nego_TD_8_3_t3.UpdateTestResult(TestResult.NOT_COMPLETED);
                        QI_Nego_TD_8_3_t3.UpdateTestDesc("Tester unable to send SRQ/en data packet with expected sequence.");
                    }
                    qITest.AddTest(QI_Nego_TD_8_3_t3);


                }
                else
                {
                    QI_Neg_TD_8_3_4.UpdateTestResult(TestResult.NOT_COMPLETED);
                    QI_Neg_TD_8_3_4.UpdateTestDesc("BSUT could not enter into Negotiation phase with SRQ/en packet, Verify the setup and rerun.");
                    qITest.AddTest(QI_Neg_TD_8_3_4);
                }



            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMessages, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return retVal;
        }


        #endregion


        #region STATUS MESSAGES
        /// <summary>
        /// Function to add status messages
        /// </summary>
        /// <returns>
        /// Status Message Object containing list of Status Message Elements
        /// </returns>
        public StatusMessage AddStatusMsgs()
        {
            // A single expectation for 6-byte SRQ packets, created with 1 as its third argument;
            // the count passed to StatusMessage equals this one element.
            List<StatusMessageElement> messages = new List<StatusMessageElement>();
            StatusMessageElement cmmelements = new StatusMessageElement(MsgType.rps_type_srq_6bytes, false, 1, MsgDecodedEnum.EOT_RESPONSE);
            cmmelements.strReceivedExpData = "Tester sent sequence of SRQ data packets.";
            cmmelements.strNotreceivedExpData = "Tester yet to send sequence of SRQ packets, please adjust the coil!";
            messages.Add(cmmelements);
            return new StatusMessage(messages, 1);
        }
        #endregion
    }
}
