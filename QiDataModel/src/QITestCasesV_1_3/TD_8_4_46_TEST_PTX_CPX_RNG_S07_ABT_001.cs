/*
 * Runs one tester session for a NEGO, SRQ/fsk, PN packet cycle, stores the captured messages in a
 * validation helper, and later grades that helper. ExecuteTestcase and the scope variant
 * ExecuteTestCase share the same start, place, wait and standby steps and wait on the four status
 * steps built by AddStatusMsgs. ValidateTest grades only the first stored helper into testCase's
 * result object as up to five sub-results. ValidateTestcaseResponse grades a scope capture file on
 * its own. testCase must be assigned before ExecuteTestcase, which reads it unconditionally.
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
    /// Test case for the NEGO, SRQ/fsk, PN (CE) packet cycle. It checks power transfer, the SRQ/fsk
    /// fields, the ACK response and the FSK modulation depth.
    /// </summary>
    internal class TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_001 : iTestCase
    {
        #region private members
        /// <summary>
        /// Filled from GetTesterCommCfgObject(false) in the constructor and replaceable through
        /// ObjComm; every tester call and message list in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected ExecuteTestcase run appends one helper, but ValidateTest reads only index
        /// 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        private Dictionary<int, string> Waveformlocation = null;
        private string outloaction = "";
        private int icount = 0;
        #endregion

        #region Constructor
        /// <summary>
        /// testCase stays null here until it is assigned, so it must be set before either execute
        /// or validate is called.
        /// </summary>
        public TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

            Waveformlocation = new Dictionary<int, string>();
            outloaction = "";
        }
        #endregion

        #region Public members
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

        /// <summary>
        /// The setter replaces the whole list; whatever sits at index 0 is what ValidateTest
        /// grades.
        /// </summary>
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
            // Nothing in this method sets rett, so the caller gets false in every case; the
            // outcome is carried by the stored helper instead.
            bool rett = false;

            // An unselected case adds no helper, so a later ValidateTest sees an empty list and
            // sets WARN.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Start_Service and Stop_Service bracket the run and are both keyed by the same
                // test id string.
                ObjComm.Start_Service(testCase.TestId.ToString());

                // PARAMETER2 is used for the start, the standby action and the stored helper,
                // while the place action uses PARAMETER1.
                CoilType actiontype = CoilType.PARAMETER2;

                // 46 is passed as the first argument; the tester is started before the place and
                // standby actions.
                ObjComm.StartTestCase_V_1_3(46, actiontype, SectionID.ANALOGPING, true, true);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.PARAMETER1, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STANDBY, actiontype, true, false);

                // Here iFWmsupdateCount is used as it stands; only the scope variant resets it to
                // the current list size first.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The messages gathered since the wait began become the helper that ValidateTest
                // grades, tagged with no compliance subtest and with actiontype.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, actiontype));

                ObjComm.Stop_Service(testCase.TestId.ToString());
            }

            return rett;
        }

        /// <summary>
        /// This arms the scope, then sets a packet trigger before starting the tester, so that the
        /// capture lines up with the requested packet.
        /// </summary>
        public void ExecuteTestCase(ScopeControl scope, MsgType msgType, SpecificRequest specificRequest, int ipacketcount)
        {
            // A forced stop or skip returns before the scope or tester is touched.
            if (ModuleHelper.ForceStoptestCase) return;
            if (ModuleHelper.IsSkip_testCase) return;

            // The counter is reset to the current list size, so waitforvalidMsgs only considers
            // messages from this run.
            ObjComm.iFWmsupdateCount = ObjComm.m_StrmSrv.FWAserMsgList.Count;

            // The scope is armed before the trigger is set and before the tester starts, so it is
            // ready when the requested packet goes out.
            scope.RunSingle();

            // The trigger is set for the given specific request and packet count. The final
            // argument, 9, is passed as it stands.
            ObjComm.objTester.PicoScopepacketTrigger(false, msgType, false, GeneralRequest.SPECIFIC, specificRequest, ipacketcount, 9);
            CoilType actiontype = CoilType.PARAMETER2;


            // These four steps repeat those of ExecuteTestcase, so both paths drive the tester the
            // same way.
            ObjComm.StartTestCase_V_1_3(46, actiontype, SectionID.ANALOGPING, true, true);
            ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.PARAMETER1, true, true);
            ObjComm.WaitFor(500);
            ObjComm.Pol_UserInteractions(TestAction.STANDBY, actiontype, true, false);

            // Unlike ExecuteTestcase, no helper is stored here, so ValidateTest does not see the
            // messages from this run.
            ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

        }

        /// <summary>
        /// Returns false in every path; the verdict is written to testCase.TestResultObject.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;

            // Manual mode returns before testCase is read, so the result object keeps whatever it
            // held.
            if (ModuleHelper.IsManualMode) return ret;

            if (qIvalidationhelpers.Count > 0)
            {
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
        /// Builds up to five sub-results on qITest; ret is never changed, so false is returned
        /// whether grading passes or an exception is logged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool ret = false;
            try
            {
                // All five results are created up front, but which get added depends on the path:
                // only _Phase when power transfer is missing, and no depth result when fewer than
                // three sequences are found.
                QITestResult _Phase = new QITestResult("TD_8_4_46 : Verify Power Transfer Phase", 1);
                QITestResult _SequencesResult = new QITestResult("TD_8_4_46 : Verify SRQ/fsk data packet", 2);
                QITestResult _PacketSequences = new QITestResult("TD_8_4_46 : Verify Sequence of packets", 3);
                QITestResult _ResponsePatterns = new QITestResult("TD_8_4_46 : Response of SRQ/fsk", 4);
                QITestResult _FSKmodulationDepth = new QITestResult("TD_8_4_46 : Verify FSK modulation depth for first five response patterns", 5);

                //Verify power transfer phase
                QIPhaseControl controlphase_0 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER, 0, 1, MsgType.SignalStrength);
                // A null return means no power phase matching these arguments was found in the
                // helper's phase list, which ends grading with a WARN on _Phase.
                if (controlphase_0 != null)
                {
                    _Phase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(_Phase);

                    // Holds each complete sequence whose SRQ/fsk packet is not null; its count and
                    // its third entry drive the later checks.
                    List<List<QIMsg>> Sequences_List = new List<List<QIMsg>>();

                    List<MsgType> PacketSequences_0 = new List<MsgType> { MsgType.NEGO_1, MsgType.SRQ_fsk_1_2, MsgType.PN };
                    List<MsgType> outmsgtype;
                    QIMsg qIMsg_SRQ = null;
                    // With five tries at most, Sequences_List can hold up to five entries.
                    for (int i = 0; i < 5; i++)
                    {
                        // Up to five occurrences of NEGO, SRQ/fsk, PN are looked up, and
                        // incomplete ones are skipped.
                        List<QIMsg> TempList = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, PacketSequences_0,out outmsgtype, i);
                        if (TempList.Count < PacketSequences_0.Count) continue;

                        // Index 1 is the SRQ/fsk packet in this sequence.
                        qIMsg_SRQ = TempList[1];


                        // A complete sequence with a null SRQ/fsk entry is skipped without a
                        // verdict.
                        if (qIMsg_SRQ != null)
                        {
                            // The sequence is stored before its fields are checked, so malformed
                            // SRQ/fsk packets still count toward the three needed.
                            Sequences_List.Add(TempList);

                            // A missing element counts the same as a wrong value, because each is
                            // null-checked before its value is compared.
                            QIMsgElement _SrqMode = ObjComm.objhelper.GetQIdecodedElement(qIMsg_SRQ.iMsgElements, MsgDecodedEnum.PRAIO);
                            QIMsgElement _FSKmode = ObjComm.objhelper.GetQIdecodedElement(qIMsg_SRQ.iMsgElements, MsgDecodedEnum.PROTOCOL_CLASS);
                            QIMsgElement _dataPacket = ObjComm.objhelper.GetQIdecodedElement(qIMsg_SRQ.iMsgElements, MsgDecodedEnum.PROTOCOL_SUBCLASS);

                            // The result is mapped to each found SRQ/fsk packet in turn, using its
                            // start time as both start and end.
                            ModuleHelper.Map_TestResult_Index_Timing(_SequencesResult, qIMsg_SRQ.GlobalPktIndex, qIMsg_SRQ.dStartTime, qIMsg_SRQ.dStartTime);

                            // SRQ/fsk must have PRAIO 3, protocol class 0 and subclass 3. Packet
                            // type is not checked here.
                            if (_SrqMode != null && _SrqMode.DecodedVal == 3 && _FSKmode !=null && _FSKmode.DecodedVal ==0 && _dataPacket != null && _dataPacket.DecodedVal == 3)
                            {
                                _SequencesResult.UpdateTestResult(TestResult.PASS);

                                #region response 
                                // The response is looked up in the full message list relative to
                                // this SRQ/fsk packet.
                                QIMsg qIMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg_SRQ, MsgDecodedEnum.Response);
                                // A missing or non-ACK response sets nothing here, so only the
                                // final check after the loop can turn the result into FAIL.
                                if (qIMsg != null && qIMsg.msgType == MsgType.ACK)
                                {
                                    _ResponsePatterns.UpdateTestResult(TestResult.PASS);
                                    _ResponsePatterns.UpdateTestDesc("Response generated for SRQ/fsk packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.US) + " is ACK.");
                                    ModuleHelper.Map_TestResult_Index_Timing(_ResponsePatterns, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStartTime);
                                }
                                #endregion response
                            }
                            else
                            {
                                _SequencesResult.UpdateTestResult(TestResult.WARN);
                                _SequencesResult.UpdateTestDesc("Tester failed to set requred fields in SRQ/fsk..");
                            }
                        }
                    }

                    // FAIL is set unless at least one occurrence had an ACK response.
                    if (_ResponsePatterns.TestResult != TestResult.PASS) { _ResponsePatterns.UpdateTestResult(TestResult.FAIL); _ResponsePatterns.UpdateTestDesc("TPR unable to log atleast one ACK Response for SRQ/fsk packet"); }

                    // Added even when no sequence was found, in which case it keeps the state it
                    // was constructed with.
                    qITest.AddTest(_SequencesResult);
                    // For example, two complete sequences give WARN on _PacketSequences, and the
                    // depth result is never added.
                    if (Sequences_List.Count >= 3)
                    {
                        _PacketSequences.UpdateTestResult(TestResult.PASS);
                        _PacketSequences.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk CE for " + Sequences_List.Count.ToString() + " times.");

                        // The window starts after the last packet, the CE, of the third stored
                        // sequence.
                        var mods = qIvalidationhelper.FWassersionMsgs.FindAll(x => x.dStartTime > Sequences_List[2].Last().dStartTime 
                        && x.msgType == MsgType.QI_ASSERT_MODULATION_DEPTH);

                        #region Verify Modulation depth 
                        // Four or fewer assertions in the window give WARN and no per-value
                        // checks.
                        if (mods.Count >= 5)
                        {
                            //VERIFY FSK MODULATION DEPTH
                            for (int i = 0; i < 5; i++)
                            {
                                // The value compared is read from the assertion's
                                // F_operatingFreq_KHz field.
                                double modulation = mods[i].F_operatingFreq_KHz;

                                // The bounds are inclusive, from -63.25 to -30.25, matching the
                                // limit quoted in the description.
                                if (modulation >= -63.25 && modulation <= -30.25)
                                {
                                    _FSKmodulationDepth.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    // For example, with values -40, -50 and -70 the loop stops at
                                    // the third, and the fourth and fifth are never examined.
                                    _FSKmodulationDepth.UpdateTestResult(TestResult.FAIL);
                                    _FSKmodulationDepth.UpdateTestDesc("Measured modulation depth is not in limits at " + ModuleHelper.FormatTime(mods[i].dStartTime, Units.US));
                                    break;
                                }
                            }
                            // The limits text is written only when the result is still PASS after
                            // the loop.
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
                        // The count still appears in the text, for example "for 2 times.", so the
                        // report shows how many were found.
                        _PacketSequences.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk CE for " + Sequences_List.Count.ToString() + " times.");
                        _PacketSequences.UpdateTestResult(TestResult.WARN);
                    }

                    // Results are added in this order: phase, SRQ/fsk fields, depth if checked,
                    // packet sequences, then response.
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
                // The exception is written only to the debug log file; results already added to
                // qITest stay there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILEONLY,
                testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }

            return ret;
        }

        /// <summary>
        /// Returns true unless the capture shows no modulation; a missing file also returns true.
        /// </summary>
        public bool ValidateTestcaseResponse(QITestResult itest, string Filelocation)
        {
            bool ret = true;
            if (File.Exists(Filelocation))
            {
                QISignalLane qISignalLane = new QISignalLane();
                // The file is read with 45 as the second argument, then edge crossings are found
                // over the whole buffer between the signal's high and low values.
                qISignalLane.ReadSignal(Filelocation, 45);
                qISignalLane.UpdateEdgeCrossings(qISignalLane.m_Signal.HighValue, qISignalLane.m_Signal.LowValue, 0, qISignalLane.m_Signal.DataChunkBuffer.Length);

                double avgdiff = 0, standarddeviation = 0, standarddeviation_mod = 0;

                // -15 is passed as it stands; the method fills the average cycle-length difference
                // and the two standard deviations.
                qISignalLane.GetFrequencyModulationDepth(-15, out avgdiff, out standarddeviation, out standarddeviation_mod);

                // A difference between -5 and 5 ns means no modulation was detected. This returns
                // false without grading.
                if (avgdiff > -5 && avgdiff < 5) { ret = false; }
                else
                {
                    // A measured 45 becomes -45 and passes; a measured -45 becomes 45 and fails.
                    avgdiff = -avgdiff; //-63.25 ≤ 𝑇1 − 𝑇2 ≤ -30.25 (Negative sign have to added only for first 0.08375  d t -(𝑇1 − 𝑇2))

                    if (avgdiff >= -63.25 && avgdiff <= -30.25) itest.UpdateTestResult(TestResult.PASS);
                    else itest.UpdateTestResult(TestResult.FAIL);
                    // The text shows the value after the sign flip, not the raw measurement.
                    itest.UpdateTestDesc("Difference of the average cycle lengths is :" + avgdiff.ToString("#0.0#") + "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");

                    // UpdateTestResult keeps a FAIL, so a later check does not replace an earlier
                    // FAIL with PASS and any failing check decides the final verdict.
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
                // When the file is missing and the overall result is already PASS, itest is left
                // unchanged.
                if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    itest.UpdateTestResult(TestResult.WARN);
                    itest.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                }                
            }
            return ret;
        }

        /// <summary>
        /// Builds four status steps, numbered 1 to 4, that waitforvalidMsgs waits on.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _StatusList = new List<StatusMessageElement>();

            // Both the first and the fourth step watch for a PN message with the Response element.
            StatusMessageElement sA = new StatusMessageElement(MsgType.PN, false, 1, MsgDecodedEnum.Response);
            sA.strReceivedExpData = "Tester establishes Communication with BSUT.";
            sA.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            _StatusList.Add(sA);

            StatusMessageElement sB = new StatusMessageElement(MsgType.NEGO_1, false, 2, MsgDecodedEnum.Response);
            sB.strReceivedExpData = "Tester sent NEGO data packet.";
            sB.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            _StatusList.Add(sB);

            // The SRQ/fsk step is keyed on the PROTOCOL_SUBCLASS element rather than Response.
            StatusMessageElement sC = new StatusMessageElement(MsgType.SRQ_fsk_1_2, false, 3, MsgDecodedEnum.PROTOCOL_SUBCLASS);
            sC.strReceivedExpData = "Tester sent SRQ/fsk data packet.";
            sC.strNotreceivedExpData = "Tester yet to send SRQ/fsk data packet, please adjust the coil!";
            _StatusList.Add(sC);

            // The fourth step watches for a PN message, but its text reports it as the CE packet.
            StatusMessageElement sD = new StatusMessageElement(MsgType.PN, false, 4, MsgDecodedEnum.Response);
            sD.strReceivedExpData = "Tester sent CE data packet.";
            sD.strNotreceivedExpData = "Tester yet to send CE data packet, please adjust the coil!";
            _StatusList.Add(sD);

            // 4 matches the number of steps added above.
            return new StatusMessage(_StatusList, 4);
        }
        #endregion
    }
}
