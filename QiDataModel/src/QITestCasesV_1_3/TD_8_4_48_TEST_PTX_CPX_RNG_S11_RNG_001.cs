/*
 * Runs one tester case that drives a PRC coil through Section 11 with a request built from the SRQ
 * code plus two parameter bytes, then grades the captured packet log for repeated renegotiation.
 * ExecuteTestcase opens the service, starts the case, toggles the coil with Start and Stop, waits
 * for the four status messages built by AddStatusMsgs and stores the captured messages as a
 * QIvalidationhelper in qIvalidationhelpers. ValidateTest then passes the first stored helper to
 * the two-argument overload. That overload locates the NEGO and power transfer phases, groups
 * messages into renegotiation sequences and records up to four sub-results on the given
 * QITestResult. ExecuteTestcase must run first; an empty helper list makes ValidateTest report
 * INCOMPLETE outside manual mode.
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
    /// Implements iTestCase; the comm object and validation list come from the constructor and can
    /// be replaced through the public properties.
    /// </summary>
    class TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_001 : QITestCases.iTestCase
    {
        #region Private Variables
        /// <summary>
        /// Tester communication object behind every service, test start, wait and message capture
        /// call in this class.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one helper per run of the selected branch and read by
        /// ValidateTest, which uses only the first entry.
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
        /// Takes the comm object from QI_TesterCommCfg and starts with an empty validation list, so
        /// the properties are usable before any assignment.
        /// </summary>
        public TD_8_4_48_TEST_PTX_CPX_RNG_S11_RNG_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region iTestCase Members

        public bool ExecuteTestcase()
        {
            bool status = false;
            // Start_Service and Stop_Service use the same test id and run whether or not the case
            // is selected, so an unselected case only opens and closes the service.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> coilresistance_ExecuteTestParams = new List<byte>();
                byte parameter1 = 0x03, parameter2 = 0x01;
                coilresistance_ExecuteTestParams = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ);
                // The two bytes are appended after whatever EnumDecodeV_1_3 returns for SRQ, so
                // the order of these Adds fixes their position in the request.
                coilresistance_ExecuteTestParams.Add(parameter1);
                coilresistance_ExecuteTestParams.Add(parameter2);
                CoilType c = CoilType.PRC;
                ObjComm.StartTestCase_V_1_3(50, c, SectionID.Section11, true, true, coilresistance_ExecuteTestParams, false, -1, true, 0, false, false, -1);
                // Start, a wait, then Stop on the same coil type, all before message collection
                // begins.
                ObjComm.Pol_UserInteractions(TestAction.Start, c, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, c, true, true);
                // Waits for the elements listed by AddStatusMsgs, passing the current
                // iFWmsupdateCount as the starting count.
                ObjComm.waitforvalidMsgs(10, 650, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are stored whether or not every expected message arrived;
                // grading is left to ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, c));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return status;
        }


        /// <summary>
        /// Builds the expected message list in order: communication, NEGO, SRQ/fsk and SRQ/en, each
        /// with texts for the received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstELE = new List<StatusMessageElement>();
            StatusMessageElement MsgEle_Coms = new StatusMessageElement(MsgType.EPP_TELDENO, false, 1, MsgDecodedEnum.ETE_ENUM_UNDEFINED);
            MsgEle_Coms.strReceivedExpData = "Tester establishes Communication with BSUT.";
            MsgEle_Coms.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstELE.Add(MsgEle_Coms);

            StatusMessageElement MsgEle_NEGO = new StatusMessageElement(MsgType.EPP_NEGOTIATE_POWER_CTRL, false, 2, MsgDecodedEnum.ETE_ENUM_UNDEFINED);
            MsgEle_NEGO.strReceivedExpData = "Tester sent NEGO data packet.";
            MsgEle_NEGO.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            lstELE.Add(MsgEle_NEGO);

            // Both EPP_CONTROL elements differ only in their decoded value, ACK here and
            // END_POWER_TRANSFER_COMMAND for SRQ/en, and both pass an extra argument of 1 that the
            // first two elements do not.
            StatusMessageElement MsgEle_SRQ_FSK = new StatusMessageElement(MsgType.EPP_CONTROL, false, 3, MsgDecodedEnum.ACK, 1);
            MsgEle_SRQ_FSK.strReceivedExpData = "Tester sent SRQ/fsk data packet.";
            MsgEle_SRQ_FSK.strNotreceivedExpData = "Tester yet to send SRQ/fsk data packet, please adjust the coil!";
            lstELE.Add(MsgEle_SRQ_FSK);

            StatusMessageElement MsgEle_SRQ_en = new StatusMessageElement(MsgType.EPP_CONTROL, false, 4, MsgDecodedEnum.END_POWER_TRANSFER_COMMAND, 1);
            MsgEle_SRQ_en.strReceivedExpData = "Tester sent SRQ/en data packet.";
            MsgEle_SRQ_en.strNotreceivedExpData = "Tester yet to send SRQ/en data packet, please adjust the coil!";
            lstELE.Add(MsgEle_SRQ_en);

            // The count 4 equals the number of elements in lstELE.
            StatusMessage statmsg = new StatusMessage(lstELE, 4);
            return statmsg;
        }
        public bool ValidateTest()
        {
            bool status = false;

            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is graded; the overall result is then reapplied from
                    // the value the overload left on TestResultObject.
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No captured helper means ExecuteTestcase did not store messages, so the
                    // result is INCOMPLETE with a retry hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }             
            }

            return status;
        }

        /// <summary>
        /// Writes its sub-results onto qITest rather than returning them; the returned value stays
        /// false on every path.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool boolResult = false;
            try
            {

                // Sub-results are numbered 1 to 4; Volt is added on every path, sequence whenever
                // the NEGO phase is found, and FSK and fsk_resp only when at least five
                // renegotiation sequences exist.
                QITestResult Volt = new QITestResult("TD_8_4_48 : Verify Power Transfer Phase", 1);
                QITestResult FSK = new QITestResult("TD_8_4_48 : Verify SRQ/fsk and SRQ/en data packet", 2);
                QITestResult sequence = new QITestResult("TD_8_4_48 : Verify Sequence of packets", 3);
                QITestResult fsk_resp = new QITestResult("TD_8_4_48 : Verify the response of SRQ/en from sequences", 4);

                // Searches from index 0 for the first power transfer phase with any message type.
                QIPhaseControl qiPhase_Renegosiate = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EPP_ANY);

                if (qiPhase_Renegosiate != null)
                {
                    // Looks back from that phase's index for the NEGO phase before it; its first
                    // message marks the start of the message window.
                    var qiPT = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEGO, qiPhase_Renegosiate.index);

                    if (qiPT != null)
                    {
                        List<QIMsg> qiMsgs = null;

                        // A power transfer phase searched from the first phase's index bounds the
                        // window; without one the window runs to the end of the log.
                        var qiPhase_Digital = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qiPhase_Renegosiate.index, 0, MsgType.EPP_ANY);

                        if (qiPhase_Digital != null)
                            qiMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qiPT.qIMsgs.First().dStartTime && x.dStartTime <= qiPhase_Digital.qIMsgs.First().dStartTime);
                        else
                            qiMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qiPT.qIMsgs.First().dStartTime);

                        // The out parameter assigns qiMsgs, so the sequence search below works on
                        // the list this call yields.
                        ObjComm.objhelper.GetAttachToShutdownGroups(qIvalidationhelper, out qiMsgs);




                        // Power transfer passes as soon as both the power transfer and preceding
                        // NEGO phases are found.
                        Volt.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(Volt);

                        // At least five sequences are needed; four, for example, send control to
                        // the else branch below.
                        List<List<QIMsg>> renegoSeq = ObjComm.objhelper.GetRenegotiateSequence(qiMsgs);
                        if(renegoSeq.Count > 4)
                        {
                            sequence.UpdateTestResult(TestResult.PASS);
                            sequence.UpdateTestDesc("Tester sent NEGO - SRQ/fsk - SRQ/en sequence for 5 times.");

                            List<List<QIMsg>> renegolist = new List<List<QIMsg>>();
                            List<QIMsg> renegoendresp = new List<QIMsg>();
                            for (int i = 0; i < renegoSeq.Count; i++)
                            {
                                // Each sequence contributes an entry only if one of its messages
                                // has "End Negotiation" in its description.
                                QIMsg endresp = renegoSeq[i].Find(y => y.MsgDesc.Contains("End Negotiation"));
                                if (endresp != null)
                                {
                                    renegoendresp.Add(endresp);
                                    // Only a directly following message of category QI11_RSP
                                    // counts as the logged response, so each entry holds one or
                                    // two messages with the End Negotiation message first.
                                    QIMsg logresp = m_ObjComm.objhelper.GetImmediateQImsg(renegoSeq[i], endresp);
                                    if (logresp != null)
                                    {
                                        if (logresp.msgCategory == MsgCategory.QI11_RSP)
                                            renegoendresp.Add(logresp);
                                    }
                                    // A new list is created after each add so entries do not share
                                    // the same list.
                                    renegolist.Add(renegoendresp);
                                    renegoendresp = new List<QIMsg>();
                                }
                            }
                            // Five or more entries are needed; with fewer, FSK and fsk_resp are
                            // still added below without a result or text set here.
                            if (renegolist.Count > 4)
                            {
                                // A one-message entry means no response was logged for the first
                                // renegotiation.
                                if(renegolist[0].Count > 1)
                                {
                                    // Both ACK and EPP_ATN count as a positive first response.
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
                                // ackcount checks every message of every entry, including the End
                                // Negotiation message at position 0.
                                int ackcount = 0;
                                for (int i = 0; i < renegolist.Count; i++)
                                {
                                    for (int j = 0; j < renegolist[i].Count; j++)
                                    {
                                        if (renegolist[i][j].msgType == MsgType.ACK || renegolist[i][j].msgType == MsgType.EPP_ATN)
                                            ackcount++;
                                    }
                                }
                                // Example: ACK in entry 0 and NAK in entries 1 to 4 gives ackcount
                                // 1, so sequence passes and its earlier text is replaced.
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
                                // nakcount skips entry 0, whose response is judged by FSK; NAKs in
                                // entries 1 to 4 give nakcount 4 and a PASS, while three give
                                // FAIL.
                                int nakcount = 0;
                                for(int i = 1; i < renegolist.Count; i++)
                                {
                                    for (int j = 0; j < renegolist[i].Count; j++)
                                    {
                                        if (renegolist[i][j].msgType == MsgType.NAK)
                                            nakcount++;
                                    }
                                }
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
                            // With too few grouped sequences, five or more NEGO packets in the
                            // window give FAIL instead of INCOMPLETE, since packets were sent
                            // without forming the expected sequences.
                            var seqresult = qiMsgs.FindAll(s => s.msgType == MsgType.EPP_NEGOTIATE_POWER_CTRL);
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
                        
                        qITest.AddTest(sequence);
                    }

                    else
                    {
                        // No NEGO phase before the power transfer phase leaves only Volt, marked
                        // INCOMPLETE.
                        Volt.UpdateTestDesc("BSUT could not able to enter into power transfer phase ,Verify the setup and re run.");
                        Volt.UpdateTestResult(TestResult.INCOMPLETE);
                        qITest.AddTest(Volt);
                    }


                }

                else
                {
                    // No power transfer phase at all also ends with only Volt, marked INCOMPLETE.
                    Volt.UpdateTestDesc("Tester unable to send Sequence of data Packets, Verify the setup and re run.");
                    Volt.UpdateTestResult(TestResult.INCOMPLETE);
                    qITest.AddTest(Volt);



                }

            }


            catch (Exception ex)
            {
                // Any exception, such as First on an empty phase message list, is only logged;
                // sub-results added before it stay on qITest and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return boolResult;
        
        }
        #endregion
        #endregion
    }
}
