/*
 * Runs and grades one test case that checks repeated NEGO, SRQ/fsk and RP/0 packet sequences
 * during power transfer. ExecuteTestcase, when the case is selected, starts the service and drives
 * the tester through its start and user-interaction steps. It then waits for the packets described
 * by AddStatusMsgs and stores the captured messages as one QIvalidationhelper. ValidateTest reads
 * only the first stored helper and adds sub-results to the case's result object for the power
 * transfer phase, SRQ and RP fields, sequence count, ACK response and FSK modulation depth.
 * ValidateTestcaseResponse separately grades a scope capture file by measuring FSK depth and its
 * spread, and execution must precede validation because validation reads the helper list that
 * execution fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;

using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be set before ExecuteTestcase or ValidateTest runs, since both dereference
    /// testCase.TestResultObject.
    /// </summary>
    internal class TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_002 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gains one entry per ExecuteTestcase call on a selected case; ValidateTest reads only
        /// index 0, so later entries on the same instance are not graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        private Dictionary<int, string> Waveformlocation = null;
        private string outloaction = "";
        private int icount = 0;
        /// <summary>
        /// Takes the tester communication object from QI_TesterCommCfg.GetTesterCommCfgObject and
        /// starts with an empty helper list, so qIvalidationhelpers is not null unless a caller
        /// assigns null through the setter.
        /// </summary>
        public TD_8_4_46_TEST_PTX_CPX_RNG_S07_ABT_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
            Waveformlocation = new Dictionary<int, string>();
            outloaction = "";
            icount = 0;
        }
        /// <summary>
        /// Start_Service and Stop_Service both sit inside the selection check, so an unselected
        /// case neither starts nor stops the service; the method returns false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool iRetVal = false;
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                CoilType eCoilMisalignment = CoilType.Type0_Expt;
                ObjComm.StartTestCase_V_1_3(47, eCoilMisalignment, SectionID.UNDEFINED_SECTION, true, true);
                // The click step uses CoilType.Type1_Exact, while the ID sharing step and the
                // stored helper use Type0_Expt held in eCoilMisalignment.
                ObjComm.Pol_UserInteractions(TestAction.ClickMessage, CoilType.Type1_Exact, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.ID_Sharing, eCoilMisalignment, true, false);
                // Waits with 10 and the five-minute timing parameter, reporting progress through
                // the four packets from AddStatusMsgs; the next line stores whatever
                // Getupdatedmsgs returns with no check of how the wait ended.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, eCoilMisalignment));
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            return iRetVal;
        }
        /// <summary>
        /// Grades only in automatic mode and leaves the result object untouched in manual mode;
        /// with no captured helper it marks the case NA instead of calling the detailed overload.
        /// </summary>
        public bool ValidateTest()
        {
            bool iRetVal = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return iRetVal;
        }
        /// <summary>
        /// Adds sub-results to qITest in a fixed order: 1, then 2, then 5 only when at least three
        /// sequences were counted, then 3 and 4. If the power transfer phase is missing, only
        /// sub-result 1 is added, as NA. An exception is logged with the test id and keeps any
        /// sub-results already added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool iRetVal = false;

            try
            {
                QITestResult QItestcase1 = new QITestResult("TD_8_4_46 : Verify Power Transfer Phase", 1);
                QITestResult QItestcase2 = new QITestResult("TD_8_4_46 : Verify SRQ/fsk and RP/0 data packet", 2);
                QITestResult QItestcase3=new QITestResult("TD_8_4_46 : Verify Sequence of packets",3);
                QITestResult QItestcase4 = new QITestResult("TD_8_4_46 : Response of SRQ/fsk", 4);
                QITestResult QItestcase5 = new QITestResult("TD_8_4_46 : Verify FSK modulation depth for first five response patterns", 5);
               
                // A null phase means power transfer was not reached, and this is the only case
                // that skips every later check.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.CE_RP);
                if (qIPhaseControl != null)
                {
                    QItestcase1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(QItestcase1);
                    List<List<QIMsg>> Sequences_List = new List<List<QIMsg>>();
                    // The sequence sought is NEGO, then SRQ (SignalStrength), then RP0, so a
                    // usable result has at least these three entries.
                    List<MsgType> _FindMsgtype = new List<MsgType> { MsgType.NEGOTIATEMEASURES ,MsgType.SignalStrength,MsgType.CE_RP0};
                    List<MsgType> shutdown = new List<MsgType>();
                    QIMsg QIMsgatSRQ = null;
                    QIMsg QIMsgatresponseafterSRQ = null;
                    QIMsg qIMsg = null;
                    // Checks up to five NEGO, SRQ, RP0 sequences by index; an index whose lookup
                    // returns no complete sequence is skipped.
                    for (int i = 0; i < 5; i++)
                    {
                        List<QIMsg> QIMsgsSequence = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs,_FindMsgtype,out shutdown,i,true);
                        // This count check guards the indexing below: with three or more entries
                        // both [1] and Last() exist.
                        if (QIMsgsSequence.Count < _FindMsgtype.Count)
                        {
                            continue;
                        }
                        // Index 1 is taken as the SRQ and the last entry as the RP packet.
                        QIMsgatSRQ = QIMsgsSequence[1];
                        QIMsgatresponseafterSRQ = QIMsgsSequence.Last();
                        if (QIMsgatSRQ != null)
                        {
                            // A sequence is counted whenever its SRQ is non-null, whether or not
                            // its fields pass; sub-result 3 later relies on this count alone.
                            Sequences_List.Add(QIMsgsSequence);
                            QIMsgElement Messagedecoding_SignalStrength = ObjComm.objhelper.GetQIdecodedElement(QIMsgatSRQ.iMsgElements, MsgDecodedEnum.PWR_SO);
                            QIMsgElement Messagedecoding_ModulationControl = ObjComm.objhelper.GetQIdecodedElement(QIMsgatSRQ.iMsgElements, MsgDecodedEnum.FSKModulationContol);
                            QIMsgElement Messagedecoding_SequenceControl = ObjComm.objhelper.GetQIdecodedElement(QIMsgatSRQ.iMsgElements, MsgDecodedEnum.SequenceControl);
                            // Records the SRQ packet index and start time on sub-result 2 before
                            // its fields are checked, whether they pass or not.
                            ModuleHelper.Map_TestResult_Index_Timing(QItestcase2, QIMsgatSRQ.GlobalPktIndex, QIMsgatSRQ.dStartTime, QIMsgatSRQ.dStartTime);
                            // The SRQ passes only when all three decoded elements exist and hold
                            // the expected values: PWR_SO equals PPUIx_REGULAR, FSK modulation
                            // control equals Mode0 and sequence control equals
                            // ReceivedSequenceValid.
                            if (Messagedecoding_SignalStrength != null && Messagedecoding_SignalStrength.DecodedVal == (byte)MessageDecodedElements.PPUIx_REGULAR &&
                                Messagedecoding_ModulationControl != null && Messagedecoding_ModulationControl.DecodedVal == (byte)MessageDecodedElements.Mode0 &&
                                Messagedecoding_SequenceControl != null && Messagedecoding_SequenceControl.DecodedVal == (byte)MessageDecodedElements.ReceivedSequenceValid)
                            {
                                if (QIMsgatresponseafterSRQ != null)
                                {
                                    QIMsgElement Messagedecoding_ReceivedPackettype = ObjComm.objhelper.GetQIdecodedElement(QIMsgatresponseafterSRQ.iMsgElements, MsgDecodedEnum.PPUIx_ShtDwn);
                                    // The RP packet passes when its PPUIx_ShtDwn element equals
                                    // Mode0; this value is compared as int, while the SRQ fields
                                    // are compared as byte.
                                    if (Messagedecoding_ReceivedPackettype != null && Messagedecoding_ReceivedPackettype.DecodedVal == (int)MessageDecodedElements.Mode0)
                                    {
                                        QItestcase2.UpdateTestResult(TestResult.PASS);
                                        // Looks up the tester's response to this SRQ. Only an ACK
                                        // passes sub-result 4, and a missing or different response
                                        // leaves it unchanged, so a later sequence can still pass
                                        // it.
                                        qIMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, QIMsgatSRQ, MsgDecodedEnum.COILx_SATISFACTORY);
                                        if (qIMsg != null && qIMsg.msgType == MsgType.ACK)
                                        {
                                            QItestcase4.UpdateTestResult(TestResult.PASS);
                                            QItestcase4.UpdateTestDesc("Response generated for SRQ/fsk packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime) + " is ACK.");
                                            ModuleHelper.Map_TestResult_Index_Timing(QItestcase4, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStartTime);
                                        }
                                        

                                    }
                                    else
                                    {
                                        // Sub-result 2 is updated once per examined sequence, so
                                        // with several sequences it receives several updates and
                                        // descriptions, which can mix PASS and NA.
                                        QItestcase2.UpdateTestResult(TestResult.NA);
                                        QItestcase2.UpdateTestDesc("Tester failed to set Mode field in RP packet as 0..");
                                    }
                                }
                            }
                            else
                            {
                                QItestcase2.UpdateTestResult(TestResult.NA);
                                QItestcase2.UpdateTestDesc("Tester failed to set requred fields in SRQ/fsk..");
                            }
                    }
                    }
                    // Sub-result 4 becomes FAIL unless some sequence produced an ACK, including
                    // the case where no sequence was found at all.
                    if (QItestcase4.TestResult!=TestResult.PASS)
                    {
                        QItestcase4.UpdateTestResult(TestResult.FAIL);
                        QItestcase4.UpdateTestDesc("TPR unable to log atleast one ACK Response for SRQ/fsk packet");
                    }
                    qITest.AddTest(QItestcase2) ;
                    // At least three counted sequences are needed. For example, sequences found at
                    // loop indexes 0, 2 and 4 give a count of 3 and the checks continue, while two
                    // sequences give NA and skip the depth check.
                    if (Sequences_List.Count >= 3)
                    {
                        QItestcase3.UpdateTestResult(TestResult.PASS);
                        QItestcase3.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk RP/0 for " + Sequences_List.Count.ToString() + " times.");
                        // Keeps FSK assertion messages that start strictly after the RP, the last
                        // message, of the third collected sequence, in list order; when five or
                        // more are found, the first five are checked.
                        List<AssersionMsg> filteredassersionMsgs_ = qIvalidationhelper.FWassersionMsgs.FindAll((x) => (x.dStartTime > Sequences_List[2].Last().dStartTime && x.msgType == AssertionMessageType.FSK));
                        if (filteredassersionMsgs_.Count >= 5)
                        {
                            for (int i = 0; i < 5; i++)
                            {
                                // The value read is F_operatingFreq_KHz, and the same numeric
                                // window is applied to the scope measurement in
                                // ValidateTestcaseResponse.
                                double _fskdepth = filteredassersionMsgs_[i].F_operatingFreq_KHz;
                                // The pass window is -63.25 to -30.25, the limits stated in the
                                // text below. The first reading
                                // outside the window fails and stops the loop.
                                if (_fskdepth >= -63.25 && _fskdepth <= -30.25)
                                {
                                    QItestcase5.UpdateTestResult(TestResult.PASS);
                                }

                                else
                                {
                                    QItestcase5.UpdateTestResult(TestResult.FAIL);
                                    QItestcase5.UpdateTestDesc("Measured modulation depth is not in limits at " + ModuleHelper.FormatTime(filteredassersionMsgs_[i].dStartTime));
                                    break;
                                }
                            }
                            // The result stays PASS only if all five readings were inside the
                            // window. For example, readings -40, -50 and -70 fail at the third,
                            // and the last two are never read.
                            if (QItestcase5.TestResult == TestResult.PASS)
                                QItestcase5.UpdateTestDesc("FSK modulation depth of the first five Response Patterns following data packets following the last inserted data packet sequence are in the limits[-63.25ns ~ -30.25ns]");
                        }
                        else
                        {
                            
                            // Fewer than five FSK assertions after that point gives NA rather than
                            // FAIL.
                            QItestcase5.UpdateTestResult(TestResult.NA);
                            QItestcase5.UpdateTestDesc("BSUT failed to send atlest 5 Response patterns after last inserted data packet");
                        }
                        qITest.AddTest(QItestcase5);
                    }
                    else
                    {
                        // With fewer than three sequences, sub-result 3 is NA and sub-result 5 is
                        // never added to qITest.
                        QItestcase3.UpdateTestDesc("Tester sent sequence of messages i.e, NEGO SRQ/Fsk RP/0 for " + Sequences_List.Count.ToString() + " times.");
                        QItestcase3.UpdateTestResult(TestResult.NA);
                    }
                    qITest.AddTest(QItestcase3);
                    qITest.AddTest(QItestcase4);
                }
                else
                {
                    QItestcase1.UpdateTestDesc("BSUT could not able to enter into power transfer phase ,Verify the setup and re run.");
                    QItestcase1.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(QItestcase1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return iRetVal;
        }
        /// <summary>
        /// Grades a scope capture read from Filelocation into itest. It returns false only when the
        /// file exists but the measured difference lies strictly between -5 and 5, leaving itest
        /// untouched. A missing file returns true and sets NA unless the case's own result is
        /// already PASS.
        /// </summary>
        public bool ValidateTestcaseResponse(QITestResult itest, string Filelocation)
        {
            bool iRetVal = true;
            if (System.IO.File.Exists(Filelocation))
            {
                QISignalLane qISignalLane = new QISignalLane();
                // Reads the signal with 45 as the second argument, then finds edge crossings
                // between the signal's high and low levels across the whole data buffer, from 0 to
                // its length.
                qISignalLane.ReadSignal(Filelocation, 45);
                qISignalLane.UpdateEdgeCrossings(qISignalLane.m_Signal.HighValue, qISignalLane.m_Signal.LowValue, 0, qISignalLane.m_Signal.DataChunkBuffer.Length);
                double fsk_val = 0;
                double stdDev_lowtohigh = 0;
                double stdDev_hightolow = 0;
                // Measures with -15 as the first argument, yielding the cycle-length difference
                // and two standard deviations, all reported below in ns.
                qISignalLane.GetFrequencyModulationDepth(-15, out fsk_val, out stdDev_lowtohigh, out stdDev_hightolow);
                // A difference strictly between -5 and 5 is treated as no usable FSK measurement.
                if(!(fsk_val>-5 && fsk_val < 5))
                {
                    // The sign is flipped before the window check. For example, a measured 45.0
                    // becomes -45.0 and passes, while -45.0 becomes 45.0 and fails.
                    fsk_val = -fsk_val;
                    if(fsk_val >= -63.25 && fsk_val <= -30.25)
                    itest.UpdateTestResult(TestResult.PASS);
                    else
                        itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("Difference of the average cycle lengths is :" + fsk_val.ToString("#0.0#") + "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");
                    // UpdateTestResult keeps a FAIL, so later checks do not turn it back to
                    // PASS. The descriptions are all
                    // appended.
                    if (stdDev_lowtohigh <= 8)
                        itest.UpdateTestResult(TestResult.PASS);
                    else
                        itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("standard deviation of f_op is :" + stdDev_lowtohigh.ToString("#0.0#") + "ns Limit :[<=8ns]");
                    // The second deviation uses the same inclusive 8 ns limit as the first, so 8.0
                    // passes and 8.01 fails.
                    if (stdDev_hightolow <= 8)
                        itest.UpdateTestResult(TestResult.PASS);
                    else
                        itest.UpdateTestResult(TestResult.FAIL);
                    itest.UpdateTestDesc("standard deviation of f_mod is :" + stdDev_hightolow.ToString("#0.0#") + "ns Limit :[<=8ns]");
                }
                else
                    iRetVal = false;
            }
            else
            {
                // A missing capture does not overwrite a case already graded PASS; otherwise this
                // sub-result is set to NA.
                if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    itest.UpdateTestResult(TestResult.NA);
                    itest.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                }
            }

            return iRetVal;
        }
        /// <summary>
        /// Describes the four packets reported while ExecuteTestcase waits, in the order PING,
        /// NEGO, SRQ, RP0, each with text for the received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            #region LogStatus Message preperation
            //Add all expected messgaes to list of StatusMessageElement
            List<StatusMessageElement> statusMsg = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.PING,
                                                         false, 1, MsgDecodedEnum.COILx_SATISFACTORY);
            statusMessageElement1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsg.Add(statusMessageElement1);
            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.NEGOTIATEMEASURES,
                                                         false, 2, MsgDecodedEnum.COILx_SATISFACTORY);
            statusMessageElement2.strReceivedExpData = "Tester sent NEGO data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            statusMsg.Add(statusMessageElement2);
            StatusMessageElement statusMessageElement3 = new StatusMessageElement(MsgType.SignalStrength,
                                                         false, 3, MsgDecodedEnum.SequenceControl);
            statusMessageElement3.strReceivedExpData = "Tester sent SRQ/fsk data packet.";
            statusMessageElement3.strNotreceivedExpData = "Tester yet to send SRQ/fsk data packet, please adjust the coil!";
            statusMsg.Add(statusMessageElement3);
            StatusMessageElement statusMessageElement4 = new StatusMessageElement(MsgType.CE_RP0,
                                                         false, 4, MsgDecodedEnum.PPUIx_ShtDwn, 0);
            statusMessageElement4.strReceivedExpData = "Tester sent RP/0 data packet.";
            statusMessageElement4.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";
            statusMsg.Add(statusMessageElement4);
            //Create status message using above messages and count showing header
            return new StatusMessage(statusMsg, 4);
            #endregion
        }
    }
}
