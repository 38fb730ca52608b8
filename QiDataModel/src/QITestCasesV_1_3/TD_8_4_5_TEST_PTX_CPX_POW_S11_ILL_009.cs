/*
 * Runs a test in which the tester loops an identification packet carrying a random manufacturer
 * code during power transfer, then judges the captured traffic. ExecuteTestcase starts the
 * service, loads the packet, starts the test, toggles negotiation, waits for the status messages
 * built by AddStatusMsgs and stores one capture in qIvalidationhelpers. ValidateTest reads the
 * first stored capture and adds up to three sub-results: the control error packet, the timing and
 * repetition of the ID packet, and whether and when power was removed. ExecuteTestcase has to run
 * before ValidateTest; otherwise, outside manual mode, validation records a failure for missing
 * messages.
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
    /// Test case that loops identification (RTP) packets during power transfer, with the same
    /// checks as the XID case but for identification packets.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_009 : iTestCase
    {
        /// <summary>
        /// Supplies the TestId and TestResultObject that both ExecuteTestcase and ValidateTest
        /// read, so it must be set before either is called.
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
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captures in run order; ExecuteTestcase appends one per selected run and validation reads
        /// only index 0, so later captures on the same instance are not validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        uint mancode = 0;
        /// <summary>
        /// The list starts empty, so ValidateTest can check its Count even if no test was executed.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_009()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            // Never assigned afterwards, so ExecuteTestcase always returns false; the outcome is
            // carried by the test result objects.
            bool result = false;
            // The service is started before the selection check, so it is started and stopped even
            // when the case is not selected.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {

                List<QiPacket> gridEntryPackets = new List<QiPacket>();
                // The packet type is RTP, the same type that validation later counts and times as
                // the ID packet.
                QiPacket rtp = new QiPacket(5.0, 0, (byte)MsgType.RTP, 0, false);
                // The payload is the byte 0x13, a two-byte random manufacturer code in big-endian
                // order, then four random bytes. A code of 0x1234 gives 0x12 followed by 0x34.
                rtp.payload = new List<byte>() { 0x13 };
                // A new code is drawn on each run and kept in the field so later steps can use it.
                mancode = ModuleHelper.GetRandomPRMC();
                // The mask keeps only the low 16 bits of the code: 0x1ABCD gives (0x1ABCD >> 8) &
                // 0xFF = 0xAB here and 0xCD on the next line.
                rtp.payload.Add((byte)((mancode>>8)&0xFF));
                rtp.payload.Add((byte)(mancode & 0xff) );
                // With these four bytes the payload is seven bytes long: one fixed byte, two code
                // bytes and four random bytes.
                rtp.payload.AddRange(ObjComm.objhelper.getrandomData(4));
                rtp.PreambleCount = 0;
                gridEntryPackets.Add(rtp);

                // The previous case is cleared first, then the packet list is loaded, and only
                // then is the test started, so the tester loops this packet once power transfer is
                // reached.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.MODE_BASIC, gridEntryPackets);

                ObjComm.StartTestCase_V_1_3(51, CoilType.TX_COIL, SectionID.SECTION_5_3, false, false, null, false, -1, true, 0, false, false);

                // The negotiation start and stop interactions are separated by WaitFor(500).
                ObjComm.Pol_UserInteractions(TestAction.Negotiation_start, CoilType.TX_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Negotiation_stop, CoilType.TX_COIL);
                // Blocks until the messages listed by AddStatusMsgs arrive or the three-minute
                // limit runs out.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored whether or not the wait succeeded; missing packets then
                // show up as failures during validation.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX_COIL));




            }
            // Unlike the XID case, the service is stopped with extra arguments here.
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return result;
        }
        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is written to the result and false is returned.
            if (!ModuleHelper.IsManualMode)
            {                
                if (this.qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked; sub-results are added to the case's own
                    // result object.
                    result = ValidateTest(this.testCase.TestResultObject, this.qIvalidationhelpers[0]);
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
        /// <summary>
        /// Fills qITest with numbered sub-results 1 to 3 and always returns false; an exception
        /// stops it part-way, as the catch comment describes.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {

                QITestResult testresult1 = new QITestResult("TD_8_4_5 : Verify Control error packet", 1);
                QITestResult testresult2 = new QITestResult("TD_8_4_5 : Verify Identification packet", 2);
                QITestResult testresult3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);

                // Searches for a power transfer phase from phase 0 with a range of 20; if none is
                // found, the BSUT never reached power transfer and only sub-result 1 is reported,
                // as a failure.
                QIPhaseControl CE_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20, (MsgType)MsgType.SignalStrength);

                if (CE_Phase != null)
                {
                    // The start time of this control error packet anchors both the ID packet
                    // window and the start of the ID packet count below.
                    QIMsg CE_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CE_Phase, (MsgType)MsgType.ControlError, 1);

                    if (CE_pkt != null)
                    {
                        // The same start time is used for both timing fields, so the result points
                        // at a single instant.
                        ModuleHelper.Map_TestResult_Index_Timing(testresult1, CE_pkt.GlobalPktIndex, CE_pkt.dStartTime, CE_pkt.dStartTime);
                        testresult1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(testresult1);


                        //2) TD_8_4_5 : Verify Identification packet

                        QIPhaseControl PT_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDEN, CE_Phase.index, 1, (MsgType)MsgType.SignalStrength);

                        // The identification phase is searched from the power transfer phase's
                        // index with a range of 1; without it, termination is judged from the last
                        // message of the power transfer phase.
                        if (PT_Phase != null)
                        {
                            QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(PT_Phase, (MsgType)MsgType.RTP, 1);

                            if (Illegal_pkt != null)
                            {

                                ModuleHelper.Map_TestResult_Index_Timing(testresult2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                                // Exclusive window of 2 to 8 after the control error packet; with
                                // CE at 50 the ID packet must start between 52 and 58.
                                if (Illegal_pkt.dStartTime < CE_pkt.dStartTime + 8 && Illegal_pkt.dStartTime > CE_pkt.dStartTime + 2)
                                    testresult2.UpdateTestResult(TestResult.PASS);

                                else
                                    testresult2.UpdateTestResult(TestResult.FAIL);

                                testresult2.UpdateTestDesc("Tester sent Identification packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.MS) + " Limits[ " + ModuleHelper.FormatTime(CE_pkt.dStartTime + 2, Units.MS) + "~" + ModuleHelper.FormatTime(CE_pkt.dStartTime + 8, Units.MS) + " ]");
                                var Illegalmsgs = new List<QIMsg>();
                                // Counts ID packets after the control error packet up to the first
                                // power-stop; the list is read from qIvalidationhelpers[0], not
                                // the parameter.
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

                                // Termination is timed from the last ID packet sent. If none lie
                                // after CE, the ID packet found in the phase stays the reference.
                                if (Illegalmsgs.Count > 0)
                                    Illegal_pkt = Illegalmsgs.Last();

                                testresult2.UpdateTestDesc("Tester sent " + Illegalmsgs.Count + " consecutive ID packets.");

                                // Illegalmsgs can be empty here when no ID packet follows CE; the
                                // spacing check receives the list as it is, with the limits 5000
                                // and 3000.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(testresult2, Illegalmsgs, 5000, 3000);



                                // Sub-result 2 is added before termination is checked, so it is
                                // reported even when no power-stop follows.
                                qITest.AddTest(testresult2);
                                // First power-stop after the last ID packet.
                                var termQIMsg = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.SIG_STRENGTH_STOP && x.dStartTime > Illegal_pkt.dStartTime);
                                if (termQIMsg != null)
                                {
                                    // 3) TD_8_4_5 : Verify T-terminate
                                    ObjComm.objhelper.GetT_terminate(testresult3, termQIMsg, Illegal_pkt);
                                    // Looks back from the power-stop's message index for an
                                    // incoming configuration packet, used for the one-minute
                                    // detach rule.
                                    QIMsg CFG_msg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.IN, 0, termQIMsg.iMsgInd);

                                    // A missing CFG packet makes diff1 null, and a null never
                                    // exceeds 60, so no failure is recorded for that case.
                                    double? diff1 = termQIMsg.dStartTime - CFG_msg?.dStartTime;
                                    // With the stop at 130 and CFG at 50, diff1 is 80 and the test
                                    // fails; with CFG at 100, diff1 is 30 and the result from
                                    // GetT_terminate stands.
                                    if (diff1 > 60)
                                    {
                                        testresult3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        testresult3.UpdateTestResult(TestResult.FAIL);

                                    }
                                    qITest.AddTest(testresult3);
                                }
                                else
                                {
                                    // No power-stop follows the last ID packet, so termination
                                    // fails outright.
                                    testresult3.UpdateTestDesc("BSUT didn't removed power signal");
                                    testresult3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(testresult3);
                                }




                            }
                            else
                            {


                                // No ID packet in the identification phase, so termination is
                                // timed from the last message of that phase; an empty phase throws
                                // into the catch.
                                var lastmsg = PT_Phase.qIMsgs.Last();
                                // The power-off phase is searched from the power transfer phase's
                                // index, not from the identification phase.
                                QIPhaseControl POWER_Signal_off_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_SIGNAL_OFF, CE_Phase.index, 1, (MsgType)MsgType.SignalStrength);
                                if (POWER_Signal_off_phase != null)
                                {

                                    QIMsg term_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(POWER_Signal_off_phase, MsgType.SIG_STRENGTH_STOP, 1);
                                    // Termination is judged from the last message of the
                                    // identification phase, using the RTP message length.
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testresult3, lastmsg, term_pkt, EnumHelper.GetMsgLengthfromEnum(MsgType.RTP));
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
                            // Without an identification phase, termination is timed from the last
                            // message of the power transfer phase; Last() throws on an empty
                            // phase, which lands in the catch.
                            QIPhaseControl POWER_Signal_off_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POWER_SIGNAL_OFF, CE_Phase.index, 1, (MsgType)MsgType.SignalStrength);
                            if (POWER_Signal_off_phase != null)
                            {

                                QIMsg term_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(POWER_Signal_off_phase, MsgType.SIG_STRENGTH_STOP, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testresult3, lastmsg, term_pkt, EnumHelper.GetMsgLengthfromEnum(MsgType.RTP));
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
                        // Power transfer was reached but no control error packet was found, so
                        // none of the later checks run.
                        testresult1.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        testresult1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(testresult1);
                    }
                }
                else
                {
                    // No power transfer phase was found, so sub-result 1 fails and sub-results 2
                    // and 3 are never added.
                    testresult1.UpdateTestDesc("BSUT could not enter into power transfer Phase with ID packet,Verify the setup and re run");
                    testresult1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testresult1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged only; results added before the failure are kept and the
                // rest are not reported.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EnableAll, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the list that waitforvalidMsgs watches in ExecuteTestcase; each element pairs a
        /// message type with the text shown when it has or has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement statusmsg = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.CE, null);
            statusmsg.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusmsg.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusmsg);



            // Ordered second so the operator sees communication established before the ID packet
            // is expected.
            StatusMessageElement idmsg = new StatusMessageElement(MsgType.RTP, false, 2, MsgDecodedEnum.CE, null);
            idmsg.strReceivedExpData = "Tester sent ID data packet.";
            idmsg.strNotreceivedExpData = "Tester yet to send ID data packet, please adjust the coil!";
            statusMessageElements.Add(idmsg);
            // The status list expects CE before the ID packet, with two entries in total.
            return new StatusMessage(statusMessageElements, 2);
                
        }
    }
}
