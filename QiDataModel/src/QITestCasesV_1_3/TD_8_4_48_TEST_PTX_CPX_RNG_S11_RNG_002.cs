/*
 * Runs a renegotiation compliance test in which five renegotiations are expected, and grades how
 * the renegotiations are answered. ExecuteTestcase opens the tester service and, only for a
 * selected test, builds the request bytes, starts section 11 with a PRC coil, waits for messages
 * and stores them as a validation helper. ValidateTest grades the first stored helper unless
 * manual mode is on. Its overload finds the first power transfer phase and the NEGO phase before
 * it, groups the messages into renegotiation sequences and grades four sub-results. The helper
 * list is the only state shared between the two steps, so ExecuteTestcase must run first for
 * anything to be graded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as test 001, but the request is SRQ/gp instead of SRQ/fsk. The first renegotiation
    /// must still get one ACK or ATN and the later ones NAKs.
    /// </summary>
    class TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_002 : QITestCases.iTestCase
    {
        #region Private Variables
        /// <summary>
        /// Set by the constructor and replaceable through ObjComm. GetImmediateQImsg is reached
        /// through this field directly while every other call uses the ObjComm property, which
        /// returns the same object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set through testCase before either public method runs, because both read TestId
        /// and TestResultObject from it, and so does the exception logger.
        /// </summary>
        TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one helper per selected run of ExecuteTestcase. It starts empty, which is how
        /// ValidateTest tells that nothing was captured.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Public Properties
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion
        #region Private Methods
        #endregion
        #region Public Methods
        /// <summary>
        /// Creating the helper list here lets ValidateTest check its count even when
        /// ExecuteTestcase never ran.
        /// </summary>
        public TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_002()
        {
            // The comm object comes from the shared accessor, so this test uses the same tester
            // connection as the others.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region iTestCase Members

        /// <summary>
        /// Always returns false, since status is never changed. Captured messages are only stored
        /// here, and the outcome comes from ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test still opens and closes the service but adds no helper, so a later
            // ValidateTest outside manual mode reports INCOMPLETE.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> coilresistance_ExecuteTestParams = new List<byte>();
                // These bytes follow the decoded SRQ request bytes and differ from 001, which
                // selects the gp request here.
                byte parameter1 = 0x01, parameter2 = 0x09;
                // This replaces the empty list above, so the parameters must be appended after it.
                coilresistance_ExecuteTestParams = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                coilresistance_ExecuteTestParams.Add(parameter1);
                coilresistance_ExecuteTestParams.Add(parameter2);
                CoilType c = CoilType.PRC;
                // The same coil value c is reused for both user interactions and for the stored
                // helper, so changing the coil needs only the assignment above.
                ObjComm.StartTestCase_V_1_3(50, c, SectionID.Section11, true, true, coilresistance_ExecuteTestParams, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.Start, c, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, c, true, true);
                // No status messages are passed here, unlike 001, so AddStatusMsgs below is not
                // used by this run.
                ObjComm.waitforvalidMsgs(10, 650, ObjComm.iFWmsupdateCount, null);
                // Only the first helper in this list is validated later.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, c));
            }
            // Runs for selected and unselected tests alike, after any capture has been stored.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return status;
        }


        /// <summary>
        /// Expected packets in order: communication, NEGO, SRQ/gp, then SRQ/en. The count of 4 must
        /// equal the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Each element pairs a message type, a position and a decoded value with the texts
            // shown when that packet is or is not received. Positions 1 to 4 follow the order of
            // the list.
            List<StatusMessageElement> lstELE = new List<StatusMessageElement>();
            StatusMessageElement MsgEle_Coms = new StatusMessageElement(MsgType.EPP_TELDENO, false, 1, MsgDecodedEnum.ETE_ENUM_UNDEFINED);
            MsgEle_Coms.strReceivedExpData = "Tester establishes Communication with BSUT.";
            MsgEle_Coms.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstELE.Add(MsgEle_Coms);

            StatusMessageElement MsgEle_NEGO = new StatusMessageElement(MsgType.EPP_NEGOTIATE_POWER_CTRL, false, 2, MsgDecodedEnum.ETE_ENUM_UNDEFINED);
            MsgEle_NEGO.strReceivedExpData = "Tester sent NEGO data packet.";
            MsgEle_NEGO.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            lstELE.Add(MsgEle_NEGO);

            StatusMessageElement MsgEle_SRQ_GP = new StatusMessageElement(MsgType.EPP_CONTROL, false, 3, MsgDecodedEnum.GP_BUTTON_PUSHED, 9);
            MsgEle_SRQ_GP.strReceivedExpData = "Tester sent SRQ/gp data packet.";
            MsgEle_SRQ_GP.strNotreceivedExpData = "Tester yet to send SRQ/gp data packet, please adjust the coil!";
            lstELE.Add(MsgEle_SRQ_GP);

            StatusMessageElement MsgEle_SRQ_en = new StatusMessageElement(MsgType.EPP_CONTROL, false, 4, MsgDecodedEnum.END_POWER_TRANSFER_COMMAND, 1);
            MsgEle_SRQ_en.strReceivedExpData = "Tester sent SRQ/en data packet.";
            MsgEle_SRQ_en.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            lstELE.Add(MsgEle_SRQ_en);

            StatusMessage statmsg = new StatusMessage(lstELE, 4);
            return statmsg;
        }
        /// <summary>
        /// Manual mode skips grading. A missing capture marks the test INCOMPLETE.
        /// </summary>
        public bool ValidateTest()
        {
            // The overload always returns false, so this method returns false whether or not
            // grading runs.
            bool status = false;

            // Manual mode skips both branches, so the result object is left exactly as it was,
            // even when nothing was captured.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The value passed in is the current result, so it is unchanged, but it goes
                    // through UpdateTestResult again after the overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }             
            }
            return status;
        }

        /// <summary>
        /// Always returns false. Results live only in the sub-results added to qITest, and an
        /// exception is logged after partial results.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never reassigned, so this overload returns false on every path, including after a
            // caught exception.
            bool boolResult = false;
            try
            {

                // On the full path qITest receives Volt, FSK, fsk_resp and sequence in that order.
                // With fewer than five sequences it gets Volt and sequence, and with no NEGO or no
                // power transfer phase it gets Volt alone.
                QITestResult Volt = new QITestResult("TD_8_4_48 : Verify Power Transfer Phase", 1);
                QITestResult FSK = new QITestResult("TD_8_4_48 : Verify SRQ/gp and SRQ/en data packet", 2);
                QITestResult sequence = new QITestResult("TD_8_4_48 : Verify Sequence of packets", 3);
                QITestResult fsk_resp = new QITestResult("TD_8_4_48 : Verify the response of SRQ/en from sequences", 4);

                // When no power transfer phase exists anywhere in the capture, the else branch
                // records only Volt, as INCOMPLETE.
                QIPhaseControl qiPhase_Renegosiate = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EPP_ANY);

                if (qiPhase_Renegosiate != null)
                {
                    // qiPT is the NEGO phase found before the anchor's index. The start time of
                    // its first message is the lower bound of the window built below.
                    var qiPT = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEGO, qiPhase_Renegosiate.index);

                    if (qiPT != null)
                    {
                        List<QIMsg> qiMsgs = null;

                        // Searched from the anchor's index, and when found it bounds the window
                        // from above. If either phase holds no messages, First throws and the
                        // catch logs it before any sub-result is added.
                        var qiPhase_Digital = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qiPhase_Renegosiate.index, 0, MsgType.EPP_ANY);

                        // The window runs from the first NEGO message to the first later power
                        // transfer message, inclusive, or is open-ended if there is none.
                        if (qiPhase_Digital != null)
                            qiMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qiPT.qIMsgs.First().dStartTime && x.dStartTime <= qiPhase_Digital.qIMsgs.First().dStartTime);
                        else
                            qiMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qiPT.qIMsgs.First().dStartTime);

                        // The out argument replaces the windowed list built just above.
                        ObjComm.objhelper.GetAttachToShutdownGroups(qIvalidationhelper, out qiMsgs);




                        // Volt is added before any sequence is examined, so it stays PASS whatever
                        // the later checks find.
                        Volt.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(Volt);

                        // Only the number of sequences decides the branch below. Their contents
                        // matter only once at least five exist.
                        List<List<QIMsg>> renegoSeq = ObjComm.objhelper.GetRenegotiateSequence(qiMsgs);
                        // Five or more renegotiation sequences are needed.
                        if(renegoSeq.Count > 4)
                        {
                            // The ACK count below overwrites this PASS only when renegolist also
                            // reaches five entries.
                            sequence.UpdateTestResult(TestResult.PASS);
                            sequence.UpdateTestDesc("Tester sent NEGO - SRQ/fsk - SRQ/en sequence for 5 times.");

                            // Each entry holds one end packet, optionally followed by the single
                            // response found right after it.
                            List<List<QIMsg>> renegolist = new List<List<QIMsg>>();
                            List<QIMsg> renegoendresp = new List<QIMsg>();
                            for (int i = 0; i < renegoSeq.Count; i++)
                            {
                                // Sequences lacking an "End Negotiation" packet are dropped, so
                                // renegolist may hold fewer than five entries.
                                QIMsg endresp = renegoSeq[i].Find(y => y.MsgDesc.Contains("End Negotiation"));
                                if (endresp != null)
                                {
                                    renegoendresp.Add(endresp);
                                    // Only a response-category message directly after the end
                                    // packet is recorded as its answer.
                                    QIMsg logresp = m_ObjComm.objhelper.GetImmediateQImsg(renegoSeq[i], endresp);
                                    // A following message that is not QI11_RSP is ignored, which
                                    // leaves the end packet alone in its list.
                                    if (logresp != null)
                                    {
                                        if (logresp.msgCategory == MsgCategory.QI11_RSP)
                                            renegoendresp.Add(logresp);
                                    }
                                    renegolist.Add(renegoendresp);
                                    // A fresh list is needed because renegolist keeps a reference
                                    // to the one just added. Clearing and reusing it would change
                                    // that entry too.
                                    renegoendresp = new List<QIMsg>();
                                }
                            }
                            // Below five entries, FSK and fsk_resp are added with their default
                            // results and sequence stays PASS.
                            if (renegolist.Count > 4)
                            {
                                // A count above 1 means a response followed the first end packet,
                                // and index 1 holds that response.
                                if(renegolist[0].Count > 1)
                                {
                                    // For example, a NAK at index 1 makes FSK FAIL, with NAK
                                    // written into its description.
                                    if (renegolist[0][1].msgType != MsgType.ACK && renegolist[0][1].msgType != MsgType.EPP_ATN)
                                    {
                                        FSK.UpdateTestResult(TestResult.FAIL);
                                        FSK.UpdateTestDesc(string.Format("Logged Response for 1st Renego is {0}", renegolist[0][1].msgType));
                                    }
                                    else
                                    {
                                        FSK.UpdateTestResult(TestResult.PASS);
                                        FSK.UpdateTestDesc("Logged Response for 1st Renego is ACK");
                                    }
                                }
                                else
                                {
                                    FSK.UpdateTestResult(TestResult.FAIL);
                                    FSK.UpdateTestDesc("No response for 1st Renegotiation message");
                                }
                                // With exactly one ACK or ATN, or none at all, sequence ends as
                                // PASS. It fails only from two upward.
                                int ackcount = 0;
                                for (int i = 0; i < renegolist.Count; i++)
                                {
                                    for (int j = 0; j < renegolist[i].Count; j++)
                                    {
                                        // ACK or ATN anywhere, including the first sequence,
                                        // counts. Two or more fails.
                                        if (renegolist[i][j].msgType == MsgType.ACK || renegolist[i][j].msgType == MsgType.EPP_ATN)
                                            ackcount++;
                                    }
                                }
                                if (ackcount > 1)
                                {
                                    sequence.UpdateTestResult(TestResult.FAIL);
                                    sequence.UpdateTestDesc("Tester seen more then 1 ACK response");
                                }
                                else
                                {
                                    sequence.UpdateTestResult(TestResult.PASS);
                                    sequence.UpdateTestDesc("Tester seen 1 ACK response");
                                }
                                // With exactly five entries and one response in each later list,
                                // four NAKs means every later response was a NAK. More entries
                                // leave room for some to be missing.
                                int nakcount = 0;
                                // The first sequence is skipped, so four NAKs are needed from
                                // sequences 2 through 5.
                                for(int i = 1; i < renegolist.Count; i++)
                                {
                                    for (int j = 0; j < renegolist[i].Count; j++)
                                    {
                                        if (renegolist[i][j].msgType == MsgType.NAK)
                                            nakcount++;
                                    }
                                }
                                // For example, NAKs in only three of the later sequences give
                                // nakcount 3, so fsk_resp is FAIL.
                                if (nakcount < 4)
                                {
                                    fsk_resp.UpdateTestResult(TestResult.FAIL);
                                    fsk_resp.UpdateTestDesc("Tester seen less than 4 NAK responses");
                                }
                                else
                                {
                                    fsk_resp.UpdateTestResult(TestResult.PASS);
                                    fsk_resp.UpdateTestDesc("Tester seen upto 4 NAK responses");
                                }                                    
                            }                            

                           
                            qITest.AddTest(FSK);
                            qITest.AddTest(fsk_resp);
                        }
                        else
                        {
                            // NEGO packets are counted in the list returned by
                            // GetAttachToShutdownGroups, the same list that was given to
                            // GetRenegotiateSequence.
                            var seqresult = qiMsgs.FindAll(s => s.msgType == MsgType.EPP_NEGOTIATE_POWER_CTRL);
                            // More than four NEGO packets without five grouped sequences is graded
                            // FAIL, otherwise INCOMPLETE.
                            if(seqresult.Count > 4)
                            {                                
                                sequence.UpdateTestResult(TestResult.FAIL);
                                sequence.UpdateTestDesc("Tester failed to receive ACK/ATN and upto 4 NAK sequence.");
                            }
                            else
                            {
                                sequence.UpdateTestResult(TestResult.INCOMPLETE);
                                sequence.UpdateTestDesc("Tester failed to send NEGO - SRQ/fsk - SRQ/en sequence for 5 times.");
                            }
                        }
                        
                        // Added on both branches, after FSK and fsk_resp when those are present,
                        // so sequence's final result is whichever was set last on that path.
                        qITest.AddTest(sequence);
                    }

                    else
                    {
                        // Reached when no NEGO phase comes before PT. Only Volt is recorded, as
                        // INCOMPLETE.
                        Volt.UpdateTestDesc("BSUT could not able to enter into power transfer phase ,Verify the setup and re run.");
                        Volt.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest.AddTest(Volt);
                    }


                }

                else
                {
                    Volt.UpdateTestDesc("Tester unable to send Sequence of data Packets, Verify the setup and re run.");
                    Volt.UpdateTestResult(TestResult.INCOMPLETE);
                    qITest.AddTest(Volt);



                }

            }


            catch (Exception ex)
            {
                // The exception stops here, so ValidateTest() still rewrites the overall result
                // from whatever sub-results were added before the throw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return boolResult;
        
        }
        #endregion
        #endregion
    }
}
