/*
 * Runs one compliance test case against a tester through a shared communication object, then
 * judges the captured packet trace. ExecuteTestcase drives the tester through start, place and
 * standby, waits using the status elements built by AddStatusMsgs, and stores the collected
 * messages in qIvalidationhelpers. ValidateTest later reads the first stored set and adds up to
 * five sub-results to the test's result object: power transfer phase, fields of a three-packet
 * sequence, how often that sequence occurred, whether an ACK answered it, and modulation depth
 * readings. ValidateTestcaseResponse is a separate check that measures cycle-length differences
 * and standard deviations in a scope capture file. The testCase property must be set before these
 * methods run, and ExecuteTestcase must run before ValidateTest for there to be data to judge.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using AppFrameWork;
using QiDataModel.QITestCases;

using TeldeVio;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The captured message sets live on the instance, so ValidateTest sees only what
    /// ExecuteTestcase stored on the same object.
    /// </summary>
    internal class TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_003 : iTestCase
    {
        #region private members
        /// <summary>
        /// Tester communication object fetched in the constructor; tester commands and the packet
        /// lookup and decoding helpers used below all go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run, and ValidateTest judges only the
        /// entry at index 0, so any later entries are not judged.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        private Dictionary<int, string> Waveformlocation = null;
        private string outloaction = "";
        private int icount = 0;
        #endregion

        #region Constructor
        public TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

            Waveformlocation = new Dictionary<int, string>();
            outloaction = "";
            icount = 0;
        }
        #endregion

        #region Public members
        /// <summary>
        /// Must be assigned before ExecuteTestcase, ValidateTest or the missing-file branch of
        /// ValidateTestcaseResponse, since they dereference it without a null check.
        /// </summary>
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


        #region public Methods
        /// <summary>
        /// Implementing  Interface Methods  
        /// Note :each test has its own ExcuteTest method 
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool rett = false;

            // An unselected test case sends nothing and stores no message set, so ValidateTest
            // gives the capture warning unless a set is already stored.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());

                // The same coil type is used to start the test, for the standby action and to tag
                // the stored set, while the placement step uses PARAMETER1.
                CoilType actiontype = CoilType.PARAMETER2;

                ObjComm.StartTestCase_V_1_3(48, actiontype, SectionID.ANALOGPING, true, true);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.PARAMETER1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STANDBY, actiontype, true, false);

                // The return value of the wait is not checked, so whatever Getupdatedmsgs holds is
                // stored on the next line whatever the wait's outcome.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // ValidateTest later reads the qIMsgs, QIPhaseControl and FWassersionMsgs of this
                // set.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, actiontype));

                ObjComm.Stop_Service(testCase.TestId.ToString());
            }

            // rett is never changed, so this returns false; the run's outcome is carried by the
            // stored message set.
            return rett;
        }

        public bool ValidateTest()
        {
            bool ret = false;

            // In manual mode the stored messages are not judged and the result object is left as
            // it was.
            if (ModuleHelper.IsManualMode) return ret;

            if (qIvalidationhelpers.Count > 0)
            {
                // Only the first stored set is judged; the inner overload's return value is
                // discarded, and this method returns false on every path.
                ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.WARN);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }


            return ret;
        }

        /// <summary>
        /// Sub-results are added to qITest in this order: phase; then, if the phase was found,
        /// sequence fields, modulation depth (only when at least three sequences were counted),
        /// sequence count and ACK response.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool ret = false;
            try
            {
                // Only _Phase is reported when the phase lookup fails; the other four are created
                // but then dropped.
                QITestResult _Phase = new QITestResult("TD_8_4_46 : Verify Power Transfer Phase", 1);
                QITestResult _SequencesResult = new QITestResult("TD_8_4_46 : Verify Renegotiate,SRQ/fsk and RP/0 data packet", 2);
                QITestResult _PacketSequences = new QITestResult("TD_8_4_46 : Verify Sequence of packets", 3);
                QITestResult _ResponsePatterns = new QITestResult("TD_8_4_46 : Response of SRQ/fsk", 4);
                QITestResult _FSKmodulationDepth = new QITestResult("TD_8_4_46 : Verify FSK modulation depth for first five response patterns", 5);

                //Verify power transfer phase
                QIPhaseControl controlphase_0 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER, 0, 1, MsgType.SignalStrength);
                // A null answer from GetExpectedQIphase for a POWER phase with SignalStrength
                // messages leads to the phase warning and ends the judging.
                if (controlphase_0 != null)
                {
                    _Phase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(_Phase);

                    List<List<QIMsg>> Sequences_List = new List<List<QIMsg>>();

                    // The three packet types searched for as one sequence; the messages of each
                    // found sequence are then read by position.
                    List<MsgType> PacketSequences_0 = new List<MsgType> { MsgType.NEGO_1, MsgType.SRQ_fsk_1_2, MsgType.RP_0_1_3 };
                    List<MsgType> outmsgtype;
                    QIMsg qIMsg_SRQ = null, qIMsg_rePRATIO = null;
                    QIMsg pkt3 = null;
                    // At most five occurrences are examined, with i passed as the occurrence
                    // index; each occurrence that reaches a check calls UpdateTestResult and
                    // UpdateTestDesc on the same sub-results again.
                    for (int i = 0; i < 5; i++)
                    {
                        List<QIMsg> TempList = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, PacketSequences_0, out outmsgtype, i);

                        // An occurrence that is not a complete sequence is skipped without
                        // setting a verdict.
                        if (TempList.Count < PacketSequences_0.Count) continue;
                        // qIMsg_SRQ takes position 0 and qIMsg_rePRATIO position 1 of the found
                        // sequence; pkt3 takes the last position.
                        qIMsg_SRQ = TempList[0];

                        qIMsg_rePRATIO = TempList[1];
                        pkt3 = TempList.Last();

                        if (qIMsg_SRQ != null)
                        {
                            // The second byte of the first message must be 255, all bits set; any
                            // other value gives the reserve-bits warning, and that occurrence is
                            // not counted.
                            if (qIMsg_SRQ.PktByteList[1] == 255)
                            {
                                if (qIMsg_rePRATIO != null)
                                {
                                    // The sequence is added here once; the ACK check below
                                    // does not add it a second time, so one occurrence counts
                                    // once toward the three-sequence threshold.
                                    Sequences_List.Add(TempList);


                                    QIMsgElement _nr_pp = ObjComm.objhelper.GetQIdecodedElement(qIMsg_rePRATIO.iMsgElements, MsgDecodedEnum.PRAIO);
                                    QIMsgElement _np = ObjComm.objhelper.GetQIdecodedElement(qIMsg_rePRATIO.iMsgElements, MsgDecodedEnum.PROTOCOL_CLASS);
                                    QIMsgElement _dsd = ObjComm.objhelper.GetQIdecodedElement(qIMsg_rePRATIO.iMsgElements, MsgDecodedEnum.PROTOCOL_SUBCLASS);

                                    QIMsgElement _t = ObjComm.objhelper.GetQIdecodedElement(qIMsg_rePRATIO.iMsgElements, MsgDecodedEnum.PACKETTYPE);

                                    // Links the sequence sub-result to the second message's packet
                                    // index, using its start time as both start and end, before
                                    // its fields decide the verdict.
                                    ModuleHelper.Map_TestResult_Index_Timing(_SequencesResult, qIMsg_rePRATIO.GlobalPktIndex, qIMsg_rePRATIO.dStartTime, qIMsg_rePRATIO.dStartTime);

                                    // All four decoded fields must exist and equal 3, 0, 3 and 31;
                                    // a missing field counts the same as a wrong value and gives
                                    // the SRQ/fsk warning, while the occurrence stays counted.
                                    if (_nr_pp != null && _nr_pp.DecodedVal == 3 && _np != null && _np.DecodedVal == 0 && _dsd != null && _dsd.DecodedVal == 3 && _t != null && _t.DecodedVal == 31)
                                    {

                                        if (pkt3 != null)
                                        {
                                            QIMsgElement coal = ObjComm.objhelper.GetQIdecodedElement(pkt3.iMsgElements, MsgDecodedEnum.MODE);
                                            QIMsgElement _t2 = ObjComm.objhelper.GetQIdecodedElement(pkt3.iMsgElements, MsgDecodedEnum.PACKETTYPE);
                                            // The last message must decode MODE 0 and PACKETTYPE
                                            // 31; only then is the sequence verdict PASS and the
                                            // response to the second message looked up.
                                            if (coal != null && coal.DecodedVal == 0 && _t2 != null && _t2.DecodedVal == 31)
                                            {
                                                _SequencesResult.UpdateTestResult(TestResult.PASS);

                                                // The response is searched for in the whole capture;
                                                // a missing or non-ACK response sets nothing here,
                                                // so the verdict rests on other occurrences.
                                                QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg_rePRATIO, MsgDecodedEnum.Response);
                                                if (qIMsg != null && qIMsg.msgType == MsgType.ACK)
                                                {
                                                    _ResponsePatterns.UpdateTestResult(TestResult.PASS);
                                                    _ResponsePatterns.UpdateTestDesc("Response generated for SRQ/fsk packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.US) + " is ACK.");
                                                    ModuleHelper.Map_TestResult_Index_Timing(_ResponsePatterns, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStartTime);
                                                }
                                            }
                                            else
                                            {
                                                _SequencesResult.UpdateTestResult(TestResult.WARN);
                                                _SequencesResult.UpdateTestDesc("Tester failed to set Mode field in RP packet as 0..");
                                            }
                                        }                                        
                                    }
                                    else
                                    {
                                        _SequencesResult.UpdateTestResult(TestResult.WARN);
                                        _SequencesResult.UpdateTestDesc("Tester failed to set requred fields in SRQ/fsk..");
                                    }
                                }
                            }
                            else
                            {
                                _SequencesResult.UpdateTestResult(TestResult.WARN);
                                _SequencesResult.UpdateTestDesc("Tester failed to enable Reserve bits in Renegotiation packet..");
                            }
                        }
                        else
                        {
                            _SequencesResult.UpdateTestResult(TestResult.WARN);
                            _SequencesResult.UpdateTestDesc("Tester failed to send Re-Negotiate packet..");
                        }
                    }

                    // Added in whatever state it reached, including when no occurrence got as far
                    // as a check.
                    qITest.AddTest(_SequencesResult);

                    // One ACK among the examined occurrences is enough; with none, the result
                    // becomes FAIL.
                    if (_ResponsePatterns.TestResult != TestResult.PASS) { _ResponsePatterns.UpdateTestResult(TestResult.FAIL); _ResponsePatterns.UpdateTestDesc("TPR unable to log atleast one ACK Response for SRQ/fsk packet"); }

                    // The count includes occurrences that failed the field checks, so three
                    // occurrences that pass the 255 byte check give PASS here even while
                    // _SequencesResult warns.
                    if (Sequences_List.Count >= 3)
                    {
                        _PacketSequences.UpdateTestResult(TestResult.PASS);
                        _PacketSequences.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk RP/0 for " + Sequences_List.Count.ToString() + " times.");

                        // Only modulation-depth assertions that start strictly after the last
                        // message of the third counted sequence are used, even when more than
                        // three were counted. For example, if that message starts at 1000, an
                        // assertion starting at exactly 1000 is left out.
                        var mods =  qIvalidationhelper.FWassersionMsgs.FindAll(x => x.dStartTime > Sequences_List[2].Last().dStartTime 
                        && x.msgType == MsgType.QI_ASSERT_MODULATION_DEPTH);

                        #region Verify Modulation depth 
                        // Only the first five matches in list order are checked; with fewer than
                        // five, none are checked and the result is WARN.
                        if (mods.Count >= 5)
                        {
                            //VERIFY FSK MODULATION DEPTH
                            for (int i = 0; i < 5; i++)
                            {
                                // The depth is read from F_operatingFreq_KHz of each assertion
                                // message and held to the nanosecond limits quoted in the
                                // description.
                                double modulation = mods[i].F_operatingFreq_KHz;

                                // The bounds are inclusive and match the limit of -63.25 to
                                // -30.25 quoted in the message. For example, -70 fails here.
                                if (modulation >= -63.25 && modulation <= -30.25)
                                {
                                    _FSKmodulationDepth.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    _FSKmodulationDepth.UpdateTestResult(TestResult.FAIL);
                                    _FSKmodulationDepth.UpdateTestDesc("Measured modulation depth is not in limits at " + ModuleHelper.FormatTime(mods[i].dStartTime, Units.US));
                                    break;
                                }
                            }
                            if (_FSKmodulationDepth.TestResult == TestResult.PASS)
                                _FSKmodulationDepth.UpdateTestDesc("FSK modulation depth of the first five Response Patterns following data packets following the last inserted data packet sequence are in the limits[-63.25ns ~ -30.25ns]");
                        }
                        else
                        {
                            _FSKmodulationDepth.UpdateTestResult(TestResult.WARN);
                            _FSKmodulationDepth.UpdateTestDesc("BSUT failed to send atlest 5 Response patterns after last inserted data packet");
                        }
                        #endregion Verify Modulation depth 

                        qITest.AddTest(_FSKmodulationDepth);
                    }
                    else
                    {
                        // With fewer than three counted sequences the modulation depth result is
                        // never added to qITest.
                        _PacketSequences.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk RP/0 for " + Sequences_List.Count.ToString() + " times.");
                        _PacketSequences.UpdateTestResult(TestResult.WARN);
                    }

                    qITest.AddTest(_PacketSequences);
                    qITest.AddTest(_ResponsePatterns);
                }
                else
                {
                    _Phase.UpdateTestDesc("BSUT could not able to enter into power transfer phase ,Verify the setup and re run.");
                    _Phase.UpdateTestResult(TestResult.WARN);
                    qITest.AddTest(_Phase);
                  }
            }

            catch (Exception ex)
            {
                // Exceptions are only logged to the debug file; sub-results already added to
                // qITest remain, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILEONLY,
                testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Verdicts are written to itest, not to the test case's own result object; the method
        /// returns false only when the measured difference is too small to judge.
        /// </summary>
        public bool ValidateTestcaseResponse(QITestResult itest, string Filelocation)
        {
            bool ret = true;
            if (File.Exists(Filelocation))
            {
                QISignalLane qISignalLane = new QISignalLane();
                qISignalLane.ReadSignal(Filelocation, 45);
                // Edge crossings are updated over the whole buffer, from index 0 to its length,
                // between the signal's own high and low values, before the modulation depth is
                // measured from them.
                qISignalLane.UpdateEdgeCrossings(qISignalLane.m_Signal.HighValue, qISignalLane.m_Signal.LowValue, 0, qISignalLane.m_Signal.DataChunkBuffer.Length);

                double avgdiff = 0, standarddeviation = 0, standarddeviation_mod = 0;

                qISignalLane.GetFrequencyModulationDepth(-15, out avgdiff, out standarddeviation, out standarddeviation_mod);

                // A difference strictly between -5 and 5 returns false without writing a verdict
                // or a description; exactly 5 or -5 goes on to the limit checks.
                if (avgdiff > -5 && avgdiff < 5) { ret = false; }
                else
                {
                    // The sign is flipped before the limit check: a measured 45 becomes -45 and
                    // passes, while a measured -45 becomes 45 and fails.
                    avgdiff = -avgdiff; //-63.25 ≤ 𝑇1 − 𝑇2 ≤ -30.25 (Negative sign have to added only for first 0.08375  d t -(𝑇1 − 𝑇2))

                    if (avgdiff >= -63.25 && avgdiff <= -30.25) itest.UpdateTestResult(TestResult.PASS);
                    else itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("Difference of the average cycle lengths is :" + avgdiff.ToString("#0.0#") + "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");

                    // Three verdicts are written in turn, for the difference, the f_op deviation
                    // and the f_mod deviation, each with its own description; how they combine
                    // depends on QITestResult.UpdateTestResult.
                    if (standarddeviation <= 8) itest.UpdateTestResult(TestResult.PASS);
                    else itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("standard deviation of f_op is :" + standarddeviation.ToString("#0.0#") + "ns Limit :[<=8ns]");

                    if (standarddeviation_mod <= 8) itest.UpdateTestResult(TestResult.PASS);
                    else itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("standard deviation of f_mod is :" + standarddeviation_mod.ToString("#0.0#") + "ns Limit :[<=8ns]");
                }
            }
            else
            {
                // A missing file warns only when the test case's overall result is not PASS, and
                // the method still returns true.
                if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    itest.UpdateTestResult(TestResult.WARN);
                    itest.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                }
            }
            return ret;
        }

        /// <summary>
        /// Builds the four status elements that ExecuteTestcase passes to waitforvalidMsgs: PN,
        /// NEGO_1, SRQ_fsk_1_2 and RP_0_1_3, numbered 1 to 4, each with texts for the received and
        /// not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusList = new List<StatusMessageElement>();



            StatusMessageElement sA = new StatusMessageElement(MsgType.PN, false, 1, MsgDecodedEnum.Response);
            sA.strReceivedExpData = "Tester establishes Communication with BSUT.";
            sA.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _StatusList.Add(sA);

            StatusMessageElement sB = new StatusMessageElement(MsgType.NEGO_1, false, 2, MsgDecodedEnum.Response);
            sB.strReceivedExpData = "Tester sent NEGO data packet.";
            sB.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            _StatusList.Add(sB);

            StatusMessageElement sC = new StatusMessageElement(MsgType.SRQ_fsk_1_2, false, 3, MsgDecodedEnum.PROTOCOL_SUBCLASS);
            sC.strReceivedExpData = "Tester sent SRQ/fsk data packet.";
            sC.strNotreceivedExpData = "Tester yet to send SRQ/fsk data packet, please adjust the coil!";
            _StatusList.Add(sC);

            // This element also names MODE with the value 0, the same MODE value that ValidateTest
            // requires of the last packet in each sequence.
            StatusMessageElement sD = new StatusMessageElement(MsgType.RP_0_1_3, false, 4, MsgDecodedEnum.MODE, 0);
            sD.strReceivedExpData = "Tester sent RP/0 data packet.";
            sD.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";
            _StatusList.Add(sD);

            // The count 4 equals the number of elements added above.
            return new StatusMessage(_StatusList, 4);
        }
        #endregion

    }
}
