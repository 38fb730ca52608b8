/*
 * Runs and judges a Qi test in which the tester, working on the transmitter coil, sends Extended
 * Identification (XID) packets once power transfer has begun, and then checks when the BSUT
 * removes its power signal. ExecuteTestcase loads a single XID packet into the tester's loop,
 * starts the run, toggles negotiation, waits for the expected messages, and appends the captured
 * messages to qIvalidationhelpers. ValidateTest() reads only the first entry of that list and
 * fills three numbered subresults: the Control Error packet, the XID timing and count, and
 * termination. ExecuteTestcase must therefore run before ValidateTest(); in automatic mode an
 * empty list makes the whole case FAIL.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The testCase property must be set before ExecuteTestcase or ValidateTest() is called,
    /// because both read its TestId or TestResultObject without a null check.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_010 : iTestCase
    {
        /// <summary>
        /// Tester communication object used for the run and for the helpers that search the capture
        /// during validation.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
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
        /// Backing field for testCase; it stays null until the harness assigns it.
        /// </summary>
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captures collected by ExecuteTestcase, one entry per run; validation reads index 0 only.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Starting with an empty list rather than null lets ValidateTest() take its Count-is-zero
        /// FAIL path when no capture was stored.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_010()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId);
            // An unselected case only starts and stops the service, so nothing is captured and
            // validation later finds an empty list.
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<QiPacket> gridEntryPackets = new List<QiPacket>();
                // Builds a one-packet loop list: an XID packet whose payload comes from
                // UpdatePayload for that message type, with enableRandomPayload set on it.
                QiPacket preamble = new QiPacket(5.0, 0, (byte)MsgType.ExtendedIdentificationPacket, 0, false);
                preamble.payload = new List<byte>();
                preamble.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.ExtendedIdentificationPacket));
                preamble.PreambleCount = 0;
                preamble.enableRandomPayload = true;
                gridEntryPackets.Add(preamble);

                // Clearing the previous case first means only this XID packet is looped once the
                // run starts.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.MODE_BASIC, gridEntryPackets);

                ObjComm.StartTestCase_V_1_3(51, CoilType.TX_COIL, SectionID.SECTION_5_3, false, false, null, false, -1, true, 0, false, false);

                // Negotiation is started, held for 500 before stopping, and only then does the
                // wait for valid messages begin.
                ObjComm.Pol_UserInteractions(TestAction.Negotiation_start, CoilType.TX_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Negotiation_stop, CoilType.TX_COIL);
                // Waits, bounded by the three-minute timing parameter, for the Control Error and
                // XID elements built by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores a snapshot of the messages received so far; a second run would append
                // rather than replace, and validation still reads index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_COIL));




            }
            ObjComm.Stop_Service(testCase.TestId);
            return result;

        }
        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is updated and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(this.testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    // Commits the result that the subresults left on TestResultObject by passing
                    // its own TestResult back through UpdateTestResult.
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {

                QITestResult testresult1 = new QITestResult("TD_8_4_5 : Verify Control error packet", 1);
                QITestResult testresult2 = new QITestResult("TD_8_4_5 : Verify Extended Identification packet", 2);
                QITestResult testresult3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);

                // The search for the power transfer phase starts at phase index 0; its Control
                // Error packet is the anchor for every later timing check.
                QIPhaseControl CE_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20, (MsgType)MsgType.SignalStrength);

                if (CE_Phase != null)
                {
                    QIMsg CE_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CE_Phase, (MsgType)MsgType.ControlError, 1);

                    if (CE_pkt != null)
                    {
                        // Start and end timing are both set to the Control Error packet's start,
                        // since a single packet is being marked.
                        ModuleHelper.Map_TestResult_Index_Timing(testresult1, CE_pkt.GlobalPktIndex, CE_pkt.dStartTime, CE_pkt.dStartTime);
                        testresult1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(testresult1);


                        //2) TD_8_4_5 : Verify Extended Identification packet

                        QIPhaseControl PT_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDEN, CE_Phase.index, 1, (MsgType)MsgType.SignalStrength);

                        // The identification phase is searched from the Control Error phase's
                        // index, so only a phase at or after it can match.
                        if (PT_Phase != null)
                        {
                          
                            QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(PT_Phase, (MsgType)MsgType.ExtendedIdentificationPacket, 1);

                            if (Illegal_pkt != null)
                            {

                                ModuleHelper.Map_TestResult_Index_Timing(testresult2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                                // The XID start must lie strictly inside the window (CE + 2, CE +
                                // 8). For example, with CE at 100, an XID at 105 passes, while one
                                // at 101 or exactly 108 fails.
                                if (Illegal_pkt.dStartTime < CE_pkt.dStartTime + 8 && Illegal_pkt.dStartTime > CE_pkt.dStartTime + 2)
                                    testresult2.UpdateTestResult(TestResult.PASS);

                                else
                                    testresult2.UpdateTestResult(TestResult.FAIL);

                                testresult2.UpdateTestDesc("Tester sent Extended Identification packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.MS)+ " Limits[ "+ ModuleHelper.FormatTime(CE_pkt.dStartTime + 2, Units.MS)+ "~"+ ModuleHelper.FormatTime(CE_pkt.dStartTime + 8, Units.MS) +" ]");
                                var Illegalmsgs = new List<QIMsg>();
                               // Collects every message of the XID type that starts after the
                               // Control Error packet and stops at the first SIG_STRENGTH_STOP, so
                               // packets sent after power removal are not counted. It reads the
                               // class's first capture, which is the same object ValidateTest()
                               // passes in as qIvalidationhelper.
                               foreach (var item in qIvalidationhelpers[0].qIMsgs)
                                {
                                    if (item.dStartTime > CE_pkt.dStartTime)
                                    {
                                        if (item.msgType == MsgType.SIG_STRENGTH_STOP)
                                            break;
                                        if (item.msgType == Illegal_pkt.msgType)
                                            Illegalmsgs.Add(item);

                                    }
                                }

                                // From here Illegal_pkt is the last XID sent, so termination is
                                // timed from the final illegal packet and not the first.
                                // Illegalmsgs always holds at least the packet found above if it
                                // lies after CE; if it is empty, that packet stays the reference.
                                if (Illegalmsgs.Count > 0)
                                    Illegal_pkt = Illegalmsgs.Last();

                                // Adds the count of collected XID packets to subresult 2's
                                // description, after the timing-window text.
                                testresult2.UpdateTestDesc("Tester sent " + Illegalmsgs.Count + " consecutive XID packets.");

                                // Checks the spacing between the collected XID packets against the
                                // two limits passed here and records the outcome on subresult 2.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(testresult2, Illegalmsgs, 5000, 3000);


                              
                                qITest.AddTest(testresult2);
                                // Termination is the first SIG_STRENGTH_STOP that starts after the
                                // last XID; if none exists, the else branch below fails subresult
                                // 3.
                                var termQIMsg = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.SIG_STRENGTH_STOP && x.dStartTime > Illegal_pkt.dStartTime);
                                if (termQIMsg!=null)
                                {
                                    // 3) TD_8_4_5 : Verify T-terminate
                                    ObjComm.objhelper.GetT_terminate(testresult3, termQIMsg, Illegal_pkt);
                                    // Finds the latest incoming Configuration packet before the
                                    // termination message's index.
                                    QIMsg CFG_msg= ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.IN, 0, termQIMsg.iMsgInd);
                                  
                                    // If no Configuration packet is found, diff1 is null and the
                                    // null > 60 comparison is false, so this check adds no
                                    // failure.
                                    double? diff1= termQIMsg.dStartTime - CFG_msg?.dStartTime;
                                    // A gap over 60 overrides whatever GetT_terminate set. For
                                    // example, with CFG at 10 and termination at 75, the gap is
                                    // 65, so the subresult FAILs.
                                    if (diff1 > 60)
                                    {
                                        testresult3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        testresult3.UpdateTestResult(TestResult.FAIL);
                                        
                                    }
                                    qITest.AddTest(testresult3);
                                }
                                else
                                {
                                    testresult3.UpdateTestDesc("BSUT didn't removed power signal");
                                    testresult3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(testresult3);
                                }



                            }
                            else
                            {
                                
                                // With an identification phase but no XID packet in it, the last
                                // message of that phase becomes the reference for termination
                                // timing.
                                var lastmsg = PT_Phase.qIMsgs.Last();
                                // The power-signal-off phase is searched from the Control Error
                                // phase's index, not from the identification phase's.
                                QIPhaseControl POWER_Signal_off_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_SIGNAL_OFF, CE_Phase.index, 1, (MsgType)MsgType.SignalStrength);
                                if (POWER_Signal_off_phase != null)
                                {
                                   

                                    QIMsg term_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(POWER_Signal_off_phase, MsgType.SIG_STRENGTH_STOP, 1);
                                    // Judges termination from the reference message to the stop
                                    // packet, using the XID message length from EnumHelper.
                                    // term_pkt is passed as found, even if that is null.
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testresult3, lastmsg, term_pkt, EnumHelper.GetMsgLengthfromEnum(MsgType.ExtendedIdentificationPacket));
                                }
                                else
                                {
                                    testresult3.UpdateTestDesc("BSUT didn't removed power signal");
                                    testresult3.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(testresult3);

                            }
                        }
                        else
                        {
                            // 3) TD_8_4_5 : Verify T-terminate
                            var lastmsg = CE_Phase.qIMsgs.Last();
                            // With no identification phase, the last message of the power transfer
                            // phase is the reference, and the same power-off search and
                            // termination check follow.
                            QIPhaseControl POWER_Signal_off_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_SIGNAL_OFF, CE_Phase.index, 1, (MsgType)MsgType.SignalStrength);
                            if (POWER_Signal_off_phase != null)
                            {
                                
                                QIMsg term_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(POWER_Signal_off_phase, MsgType.SIG_STRENGTH_STOP, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testresult3, lastmsg, term_pkt, EnumHelper.GetMsgLengthfromEnum(MsgType.ExtendedIdentificationPacket));
                            }
                            else
                            {
                                testresult3.UpdateTestDesc("BSUT didn't removed power signal");
                                testresult3.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(testresult3);
                        }
                    }
                    else
                    {
                        // A power transfer phase exists but has no Control Error packet, so only
                        // subresult 1 is added, as FAIL.
                        testresult1.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        testresult1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(testresult1);
                    }
                }
                else
                {
                    // No power transfer phase was found, so only subresult 1 is added, as FAIL.
                    testresult1.UpdateTestDesc("BSUT could not able to enter into power transfer with Extended Identification packet,Verify the setup and re run");
                    testresult1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testresult1);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged with the test ID. Subresults added before it stay
                // on qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EnableAll, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the message list that waitforvalidMsgs watches during the run, each with its own
        /// text for the received and not-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            // Control Error element, marked 1 and decoded as CE.
            StatusMessageElement statusmsg = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.CE, null);
            statusmsg.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusmsg);


            // XID element, marked 2; it also uses MsgDecodedEnum.CE as its decode type.
            StatusMessageElement xidmsg = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, false, 2, MsgDecodedEnum.CE, null);
            xidmsg.strReceivedExpData = "Tester sent XID data packet.";
            xidmsg.strNotreceivedExpData = "Tester yet to send XID data packet, please adjust the coil!";
            statusMessageElements.Add(xidmsg);

            // Wraps both elements with the value 2, matching the two elements in the list.
            return new StatusMessage(statusMessageElements, 2);

        }
    }
}
