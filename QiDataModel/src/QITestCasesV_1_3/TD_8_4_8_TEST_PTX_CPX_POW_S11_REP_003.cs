/*
 * Runs one Qi test case and judges the result. The tester, on a small coil, sends an SRQ/rep data
 * packet and then an EPT/rep packet, and the BSUT is expected to acknowledge and later return to
 * pinging. ExecuteTestcase starts the service, arms a looping reply packet and starts the run with
 * the SRQ bytes. It then has the user remove and replace the coil, waits for the status messages
 * built by AddStatusMsgs, and stores the capture as one validation helper. ValidateTest reads that
 * first helper and, outside manual mode, walks the captured selection, negotiation, calibration
 * and ping phases to fill up to six sub-results. testCase must be set before ExecuteTestcase,
 * which must run before ValidateTest.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Implements iTestCase for section 8.4.8. Capture state flows from ExecuteTestcase to
    /// ValidateTest only through qIvalidationhelpers.
    /// </summary>
    class TD_8_4_8_TEST_PTX_CPX_POW_S11_REP_003 : iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest, since both read TestId and
        /// TestResultObject from it without a null check.
        /// </summary>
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
        
        /// <summary>
        /// Set by the constructor; the setter lets the caller replace the communication object
        /// before the test runs.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set
            {
               m_ObjComm=value;
            }
        }

        /// <summary>
        /// Filled by ExecuteTestcase with at most one helper per run; ValidateTest only ever reads
        /// index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Gets the tester communication object from the config factory and starts with an empty
        /// capture list, so ValidateTest sees Count 0 until ExecuteTestcase adds a helper.
        /// </summary>
        public TD_8_4_8_TEST_PTX_CPX_POW_S11_REP_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Drives the hardware side of the test. Its return value is not used to report success;
        /// the verdict is produced later by ValidateTest from the captured messages.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;

            // Opened here and closed by Stop_Service at the end, whether or not the case is
            // selected, so every start is paired with a stop.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            //Send Custom Command                                                 
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> msgList = new List<byte>();
                // The SRQ command bytes come from the enum decoder, and the two appended bytes 5
                // and 25 are the values ValidateTest later expects in MSG_CATEGORY_VALS and
                // MSG_CTRL_TYPE.
                msgList = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ, -1);
                msgList.Add((byte)5);
                msgList.Add((byte)25);

                //Send ACK for CE0 packet
                List<QiPacket> packetList = new List<QiPacket>();
                // One looping packet whose single payload byte 12 matches the MSG_REASON value
                // that AddStatusMsgs waits for and that the EPT check requires.
                QiPacket pkt = new QiPacket(5.0, 0, 2, 0, false, false);
                pkt.payload = new List<byte>() { (byte)12 };
                pkt.PreambleCount = 0;
                packetList.Add(pkt);
                // Clears the previous test case before the new loop is installed and before
                // StartTestCase_V_1_3 begins the run, so the loop sent is this test's packet list.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.FOPMode3, packetList);

                // Starts the section 8.4.8 run on a small coil and passes msgList as the custom
                // command to send.
                ObjComm.StartTestCase_V_1_3(8, CoilType.SMALL, SectionID.ID_8_4_8, true, false, msgList, false, -1, true, 0, false, false);

                // Coil removal, a pause and re-placement make the BSUT go through selection again,
                // which gives the capture the phases that ValidateTest searches for.
                ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.Unknown);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.SMALL);

                // Blocks until the three expected status elements are seen or the wait ends. The
                // elements also supply the prompts shown to the user meanwhile.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots the captured messages into a single helper tagged with no compliance
                // subtest and the small coil; ValidateTest consumes this entry.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SMALL));
            }

            ObjComm.Stop_Service(testCase.TestId, null, false);

            return retval;
        }


        /*
        Expected Result
        -----To be Validated------

        <<<<<<<<<<Phase 1 : Start of Power Transfer>>>>>>>>>>
        Negotiation Phase Start:N+0: [SRQ/rep ; ‘5’ with RE-PING ‘2’]

        <<<<<<<<<<Phase 2 : Negotiation Phase>>>>>>>>>>
        Negotiation Phase End: N+4: [EPT/rep ; ‘12’ ]

        <<<<<<<<<<Phase 4 : Ping Phase>>>>>>>>>>
        Ping Phase Start: N+9 [Qi Dig Ping]
         -------------------------------------------------------------------------------*/
        public bool ValidateTest()
        {
            // Stays false on every path, so callers read the outcome from
            // testCase.TestResultObject rather than from the return value.
            bool retval = false;

            // In manual mode nothing is evaluated or written, and the method returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its sub-tests into TestResultObject. The following call
                    // then passes that object's own TestResult back through UpdateTestResult.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase stored no helper, for example when the case was
                    // not selected, so the result is marked invalid with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.RESULT_INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }

            return retval;
        }

        /*
         Expected Result
        -----To be Validated------

        <<<<<<<<<<Phase 1 : Start of Power Transfer>>>>>>>>>>
        Negotiation Phase Start:N+0: [SRQ/rep ; ‘5’ with RE-PING ‘2’]

        <<<<<<<<<<Phase 2 : Negotiation Phase>>>>>>>>>>
        Negotiation Phase End: N+4: [EPT/rep ; ‘12’ ]

        <<<<<<<<<<Phase 4 : Ping Phase>>>>>>>>>>
        Ping Phase Start: N+9 [Qi Dig Ping]

         */


        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Each sub-test is added to qITest exactly once on every path it reaches; any
            // exception drops the remaining sub-tests, is logged and marks the result invalid,
            // and the method returns false.
            bool retval = false;
            try
            {
                #region declaration
                // Six sub-results numbered 1 to 6 are created up front. Each is attached to qITest
                // only once its branch decides a verdict, so sub-results on branches not reached
                // never appear.
                QITestResult qiTestCheckSRQPacket = new QITestResult("TD_8_4_8 : Verify EPT packet", 1);
                QITestResult qiTestCheckSRQPacketdered = new QITestResult("TD_8_4_8 : Verify SRQ/rep packet", 2);
                QITestResult qiTestCheckSRQPacketresponse = new QITestResult("TD_8_4_8 : Verify response of SRQ/rep packet", 3);
                QITestResult qiTestCheckSRQEN = new QITestResult("TD_8_4_8 : Verify SRQ/en packet", 4);
                QITestResult qiTestCheckEPTPacket = new QITestResult("TD_8_4_8 : Verify EPT/rep packet", 5);
                QITestResult qiTestCheckPingFrequency = new QITestResult("TD_8_4_8 : Measure T_nextping", 6);
                #endregion

                //--Get Negotiation Phase
                QIPhaseControl NegoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0, MsgType.MSG_CAP_DATA_PACKET);

                // A negotiation phase holding a MSG_CAP_DATA_PACKET is enough for sub-test 1 to
                // pass. When there is none, the else branch below searches the selection phases
                // instead.
                if (NegoPhase != null)
                {
                    qiTestCheckSRQPacket.UpdateTestResult(TestResult.PASS);

                    qITest.AddTest(qiTestCheckSRQPacket);
                    QIMsg NegoMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(NegoPhase, MsgType.MSG_PROP_TRANSPARENT);

                    //Check for selection Phase
                    QIPhaseControl SelectionPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SELECTION_PHASE, NegoPhase.index);

                    // The selection phase is the one found before NegoPhase.index. All SRQ checks
                    // search its messages, but the response search uses the whole capture.
                    if (SelectionPhase != null)
                    {
                        QIMsg SendSRQrep = null, SendSRQen = null, qiMsgCE0 = null, qiMsgCE1 = null;

                        // A control packet with category value 2.0 must exist before the SRQ/rep
                        // is looked up. The packet then checked is the last one with value 5.0,
                        // found by the second call.
                        SendSRQrep = ObjComm.objhelper.GetExpectedQIMessage(SelectionPhase.qIMsgs, MsgType.MSG_CTRL_DATA_PACKET, MsgDecodedEnum.MSG_CATEGORY_VALS, 2.0);
                        if (SendSRQrep != null)
                        {
                            SendSRQrep = ObjComm.objhelper.GetExpectedLastQIMessage(SelectionPhase.qIMsgs, MsgType.MSG_CTRL_DATA_PACKET, MsgDecodedEnum.MSG_CATEGORY_VALS, 5.0, -1);

                            if (SendSRQrep != null)
                            {
                                // Timing is mapped before the value check, so the packet's index
                                // and time are recorded even when the check ends INVALID.
                                ModuleHelper.Map_TestResult_Index_Timing(qiTestCheckSRQPacketdered, SendSRQrep.GlobalPktIndex, SendSRQrep.dStartTime, SendSRQrep.dStartTime);
                                QIMsgElement decod1, decod2;
                                decod1 = ObjComm.objhelper.GetQIdecodedElement(SendSRQrep.iMsgElements, MsgDecodedEnum.MSG_CATEGORY_VALS);
                                decod2 = ObjComm.objhelper.GetQIdecodedElement(SendSRQrep.iMsgElements, MsgDecodedEnum.MSG_CTRL_TYPE);
                                // Both decoded elements must be present and equal to the 5 and 25
                                // appended in ExecuteTestcase; a missing element or any other
                                // value gives INVALID, not FAIL.
                                if (((decod1 != null) && (decod1.DecodedVal == 5)) && ((decod2 != null) &&(decod2.DecodedVal == 25)))
                                {
                                    qiTestCheckSRQPacketdered.UpdateTestResult(TestResult.PASS);
                                    qiTestCheckSRQPacketdered.UpdateTestDesc("Tester sent SRQ/rep data packet request is " + decod1.ParamValue + " with re-ping value " + decod2.ParamValue + " at " + ModuleHelper.FormatTime(SendSRQrep.dStartTime,Units.SEC));
                                }
                                else
                                {
                                    qiTestCheckSRQPacketdered.UpdateTestResult(TestResult.RESULT_INVALID);
                                }

                                qITest.AddTest(qiTestCheckSRQPacketdered);

                                // Finds the packet that answers this SRQ/rep in the full capture,
                                // matched on MSG_NXT_ACKNAK.
                                QIMsg NextMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, SendSRQrep, MsgDecodedEnum.MSG_NXT_ACKNAK);

                                if (NextMsg != null)
                                {
                                    // Only a MSG_R_DATA_ACKNAK response passes. Any other response
                                    // type is a FAIL, and no response at all is INVALID, because
                                    // then the exchange could not be judged.
                                    if (NextMsg.msgType == MsgType.MSG_R_DATA_ACKNAK)
                                        qiTestCheckSRQPacketresponse.UpdateTestResult(TestResult.PASS);
                                    else
                                        qiTestCheckSRQPacketresponse.UpdateTestResult(TestResult.FAIL);

                                    ModuleHelper.Map_TestResult_Index_Timing(qiTestCheckSRQPacketresponse, NextMsg.GlobalPktIndex, NextMsg.dStartTime, NextMsg.dStartTime);
                                    qiTestCheckSRQPacketresponse.UpdateTestDesc("Response generated for SRQ/rep is " + NextMsg.msgType);
                                }
                                else
                                {
                                    qiTestCheckSRQPacketresponse.UpdateTestResult(TestResult.RESULT_INVALID);
                                    qiTestCheckSRQPacketresponse.UpdateTestDesc("No response is observed for SRQ/rep data packet");
                                }
                                qITest.AddTest(qiTestCheckSRQPacketresponse);
                            }
                            else
                            {

                                // The value-2.0 packet was present but no value-5.0 packet was
                                // found, so sub-test 2 is recorded invalid and sub-test 3 is never
                                // added.
                                qiTestCheckSRQPacketdered.UpdateTestResult(TestResult.RESULT_INVALID);
                                qiTestCheckSRQPacketdered.UpdateTestDesc("Tester failed to send SRQ/rep packet.");
                                qITest.AddTest(qiTestCheckSRQPacketdered);
                            }

                        }
                        else
                        {
                            // Without the gating packet neither SRQ check runs, and only sub-test
                            // 2 is recorded, as invalid.
                            qiTestCheckSRQPacketdered.UpdateTestResult(TestResult.RESULT_INVALID);
                            qiTestCheckSRQPacketdered.UpdateTestDesc("Tester unable to send SRQ/rep packet.");
                            qITest.AddTest(qiTestCheckSRQPacketdered);
                        }

                        // SendSRQen can be null here; the ping check then records the stop time
                        // instead.
                        SendSRQen = ObjComm.objhelper.GetExpectedQIMessage(SelectionPhase.qIMsgs, MsgType.MSG_CTRL_DATA_PACKET, MsgDecodedEnum.MSG_END_NEGO, 2.0);
                        // Passes as soon as a control packet with MSG_END_NEGO value 2.0 is found
                        // in the selection phase; its start time is also reused by the ping check
                        // further down.
                        if (SendSRQen != null)
                        {
                            qiTestCheckSRQEN.UpdateTestResult(TestResult.PASS);
                            qiTestCheckSRQEN.UpdateTestDesc("Tester sent SRQ/en data packet ,observed at " + ModuleHelper.FormatTime(SendSRQen.dStartTime, Units.SEC));
                            ModuleHelper.Map_TestResult_Index_Timing(qiTestCheckSRQEN, SendSRQen.GlobalPktIndex, SendSRQen.dStartTime, SendSRQen.dStartTime);
                        }
                        else
                        {
                            qiTestCheckSRQEN.UpdateTestResult(TestResult.RESULT_INVALID);
                            qiTestCheckSRQEN.UpdateTestDesc("Tester unable to send SRQ/en packet with end negotiation value as 2.");
                        }
                        qITest.AddTest(qiTestCheckSRQEN);

                        //EPT packet is observed with expected value received from next EPT packet received after SRQ/en packet
                        QIMsg EPT = ObjComm.objhelper.GetExpectedPacketfromPhase(NegoPhase, MsgType.MSG_CAP_DATA_PACKET);
                        if (EPT != null)
                        {
                            // The reason check uses ParamValue, unlike the SRQ check, which
                            // compares DecodedVal.
                            QIMsgElement decod1 = ObjComm.objhelper.GetQIdecodedElement(EPT.iMsgElements, MsgDecodedEnum.MSG_REASON);
                            ModuleHelper.Map_TestResult_Index_Timing(qiTestCheckEPTPacket, EPT.GlobalPktIndex, EPT.dStartTime, EPT.dStartTime);
                            // Reason 12 matches the payload of the looping packet armed in
                            // ExecuteTestcase; any other or missing reason is INVALID.
                            if (decod1 != null && decod1.ParamValue == 12)
                            {
                                qiTestCheckEPTPacket.UpdateTestResult(TestResult.PASS);
                                qiTestCheckEPTPacket.UpdateTestDesc("Tester sent EPT/rep data packet at " + ModuleHelper.FormatTime(EPT.dStartTime, Units.SEC));

                            }
                            else
                            {
                                qiTestCheckEPTPacket.UpdateTestResult(TestResult.RESULT_INVALID);
                                qiTestCheckEPTPacket.UpdateTestDesc("Tester unable to send EPT/rep data packet at " + ModuleHelper.FormatTime(EPT.dStartTime, Units.SEC));
                            }

                            #region EPT Packet evaluation
                            QIPhaseControl qIPhaseCalibration = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION_PHASE, NegoPhase.index);
                            // This assumes a calibration phase exists before the negotiation phase
                            // that contains a MSG_PROP_TRANSPARENT message; if not, the EPT timing
                            // check is marked invalid.
                            QIMsg calibrationMsg = qIPhaseCalibration?.qIMsgs.Find(m => m.msgType == MsgType.MSG_PROP_TRANSPARENT);
                            if (calibrationMsg != null)
                            {
                            // Both bounds are strict and measured in seconds from the calibration
                            // message: an EPT 5.0 s after it passes (2 < 5 < 8), while one exactly
                            // 8.0 s after does not. An INVALID verdict from the reason check above
                            // is kept.
                            if ((EPT.dStartTime < calibrationMsg.dStartTime + 8) && (EPT.dStartTime > calibrationMsg.dStartTime + 2) && (qiTestCheckEPTPacket.TestResult != TestResult.RESULT_INVALID))
                                qiTestCheckEPTPacket.UpdateTestResult(TestResult.PASS);
                            else
                                qiTestCheckEPTPacket.UpdateTestResult(TestResult.RESULT_INVALID);

                            // Seconds from the calibration message to the EPT, used only in the
                            // description. For example, calibration at 12.0 s and EPT at 17.5 s
                            // give 5.5 s.
                            var EPTTime = EPT.dStartTime - calibrationMsg.dStartTime;
                            qiTestCheckEPTPacket.UpdateTestDesc("Tester sent EPT/rep packet at " + ModuleHelper.FormatTime(EPT.dStartTime, Units.SEC) + " and " + ModuleHelper.FormatTime(EPTTime, Units.SEC) + " after first CE data packet, Limit is [5 ± 3]Sec");
                            // qIPhaseCalibration and its first message are non-null here, because
                            // calibrationMsg was found in that list. The window ends at the first
                            // forced stop after that first message.
                            QIMsg stopMsg = qIvalidationhelper.qIMsgs.Find(m => ((m.dStartTime > qIPhaseCalibration.qIMsgs.First().dStartTime) && (m.msgType == MsgType.MSG_QIVAL_FORCED_STOP)));
                            if (stopMsg == null)
                            {
                                // With no forced stop, the window ends at the last captured
                                // message. Because the end bound is exclusive, that message itself
                                // falls outside the window.
                                stopMsg = qIvalidationhelper.qIMsgs.Last();
                            }

                            // The window runs from the first calibration message's start,
                            // inclusive, up to the stop message's start, exclusive.
                            var interestingMessages = qIvalidationhelper.qIMsgs.FindAll(m => ((m.dStartTime >= qIPhaseCalibration.qIMsgs.First().dStartTime) && (m.dStartTime < stopMsg?.dStartTime)));
                            var nextCEpackets = interestingMessages.FindAll(m => m.msgType == MsgType.MSG_CAP_DATA_PACKET);
                            // EPT is reassigned to the last CE packet in the window, so the ping
                            // timing below is measured from that packet and not from the
                            // negotiation-phase EPT. If there are none, EPT is null and the ping
                            // timing is marked invalid.
                            if (nextCEpackets.Count > 0)
                                EPT = nextCEpackets.Last();
                            else
                                EPT = null;

                            // Describes and then times the consecutive cap-data packets in the
                            // window, passing 5000 and 3000 to the helper as the timing arguments.
                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(qiTestCheckEPTPacket, nextCEpackets);
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qiTestCheckEPTPacket, nextCEpackets, 5000, 3000);
                            }
                            else
                            {
                                // With no calibration message before negotiation, neither the
                                // window nor the reassignment happens, so the ping check below
                                // still refers to the negotiation-phase EPT.
                                qiTestCheckEPTPacket.UpdateTestResult(TestResult.RESULT_INVALID);
                                qiTestCheckEPTPacket.UpdateTestDesc("No calibration phase observed before the EPT/rep packet.");
                            }
                            #endregion

                            // Sub-test 5 is attached only after both the reason check and the
                            // timing evaluation have had their say on it.
                            qITest.AddTest(qiTestCheckEPTPacket);

                            //check for Ping Frequency
                            double PINGFreqval = 0;
                            // Looks for a ping phase after the negotiation phase that carries
                            // MSG_PING_FREQUENCY. The 1, 0.025 and 2.8 are passed through to the
                            // helper unchanged.
                            QIPhaseControl PingPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.OP_PING, NegoPhase.index, 1, MsgType.MSG_PING_FREQUENCY, 0.025, 2.8);
                            if (PingPhase != null)
                            {
                                QIMsg PingMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(PingPhase, MsgType.MSG_PING_FREQUENCY);
                                if (PingMsg != null)
                                {
                                    // T_nextping is measured from the end of the first forced stop
                                    // after the reference CE packet to the start of the ping; if
                                    // there is no such stop, or no reference CE packet, the
                                    // sub-test is marked invalid.
                                    QIMsg PINGMsgPresence = qIvalidationhelper.qIMsgs.Find(x => (EPT != null) && (x.msgType == MsgType.MSG_QIVAL_FORCED_STOP) && (x.dStartTime > EPT.dStartTime));
                                    if (PINGMsgPresence == null)
                                    {
                                        qiTestCheckPingFrequency.UpdateTestResult(TestResult.RESULT_INVALID);
                                        qiTestCheckPingFrequency.UpdateTestDesc("No forced stop observed after the last CE packet.");
                                    }
                                    else
                                    {
                                    // The gap runs from the end of the forced stop to the start of
                                    // the ping. For example, a stop ending at 10.0 s and a ping at
                                    // 15.2 s give 5.2 s.
                                    PINGFreqval = PingMsg.dStartTime - PINGMsgPresence.dStopTime;
                                    // The recorded start timing is the SRQ/en time when one was
                                    // seen, otherwise the stop time that the measurement uses.
                                    ModuleHelper.Map_TestResult_Index_Timing(qiTestCheckPingFrequency, PingMsg.GlobalPktIndex, SendSRQen != null ? SendSRQen.dStartTime : PINGMsgPresence.dStopTime, PINGMsgPresence.dStopTime);
                                    // Both limits are inclusive: 4.0 and 6.0 pass, 6.5 fails. Any
                                    // value outside them is FAIL rather than INVALID, since the
                                    // measurement itself succeeded.
                                    if (PINGFreqval >= 4 && PINGFreqval <= 6)
                                        qiTestCheckPingFrequency.UpdateTestResult(TestResult.PASS);
                                    else
                                        qiTestCheckPingFrequency.UpdateTestResult(TestResult.FAIL);

                                    qiTestCheckPingFrequency.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(PINGFreqval, Units.SEC) + " Limts[4 Sec ~ 6 Sec]");
                                    }

                                }
                                else
                                {
                                    // A ping phase exists but holds no ping-frequency message, so
                                    // T_nextping cannot be measured.
                                    qiTestCheckPingFrequency.UpdateTestResult(TestResult.RESULT_INVALID);
                                    qiTestCheckPingFrequency.UpdateTestDesc("BSUT could not attach after EPT packet.");
                                }
                            }
                            else
                            {
                                qiTestCheckPingFrequency.UpdateTestResult(TestResult.RESULT_INVALID);
                                qiTestCheckPingFrequency.UpdateTestDesc("BSUT could not enter into ping phase after EPT packet.");
                            }
                            // Sub-test 6 is added on every path that reaches this point, with
                            // either a verdict or an invalid reason.
                            qITest.AddTest(qiTestCheckPingFrequency);
                        }
                        else
                        {
                            // With no cap-data packet in the negotiation phase there is no EPT
                            // reference, so the ping sub-test is skipped entirely and only
                            // sub-test 5 is recorded.
                            qiTestCheckEPTPacket.UpdateTestResult(TestResult.RESULT_INVALID);
                            qiTestCheckEPTPacket.UpdateTestDesc("Tester unable to send EPT packet..");
                            qITest.AddTest(qiTestCheckEPTPacket);
                        }

                    }
                    else
                    {
                        // Without a selection phase before negotiation, none of sub-tests 2 to 6
                        // is evaluated, and sub-test 1 is overwritten with INVALID.
                        qiTestCheckSRQPacket.UpdateTestDesc("BSUT could not enter into Negotiation phase..");
                        qiTestCheckSRQPacket.UpdateTestResult(TestResult.RESULT_INVALID);
                        qITest.AddTest(qiTestCheckSRQPacket);
                    }

                }
                else
                {
                    // nextPhasecnt is the search start for the next selection phase. It moves
                    // forward to each rejected phase's index, so repeated calls return later
                    // phases.
                    int nextPhasecnt = 0;
                    QIMsg qiMsgCE0 = null, NextMsg = null;
                    // Bounded by the phase count. When the helper finds no further selection
                    // phase, nextPhasecnt stays the same, so the remaining iterations repeat the
                    // same empty search.
                    for (int cnt = 0; cnt < qIvalidationhelper.QIPhaseControl.Count; cnt++)
                    {
                        NegoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SELECTION_PHASE, nextPhasecnt, 0, MsgType.MSG_CTRL_DATA_PACKET);
                        if (NegoPhase != null)
                        {
                            // The last control packet with category value 5.0 is the candidate
                            // SRQ/rep. Its immediate follower must be in the ACK_NAK category for
                            // the loop to stop on this phase.
                            qiMsgCE0 = ObjComm.objhelper.GetExpectedLastQIMessage(NegoPhase.qIMsgs, MsgType.MSG_CTRL_DATA_PACKET, MsgDecodedEnum.MSG_CATEGORY_VALS, 5.0);
                            if (qiMsgCE0 != null)
                            {
                                NextMsg = ObjComm.objhelper.GetImmediateQImsg(NegoPhase.qIMsgs, qiMsgCE0, false, MsgDecodedEnum.MSG_NXT_ACKNAK);
                                if (NextMsg != null && NextMsg.msgCategory == MsgCategory.ACK_NAK)
                                    break;
                                else
                                    nextPhasecnt = NegoPhase.index;
                            }
                            else
                                nextPhasecnt = NegoPhase.index;
                        }
                    }
                    // qiMsgCE0 and NextMsg keep the values from the last phase examined, so they
                    // can be non-null here even when the loop ended without a break.
                    if (qiMsgCE0 != null && NextMsg != null)
                    {
                        // A response in a category other than MSG_R_DATA_ACKNAK counts as a
                        // transmitter FAIL. An ACK here means the SRQ was accepted but no
                        // negotiation-phase EPT followed, which is INVALID.
                        if (NextMsg.msgType != MsgType.MSG_R_DATA_ACKNAK)
                        {
                            qiTestCheckSRQPacket.UpdateTestDesc("Transmitter sent " + NextMsg.msgType + " response for SRQ/rep data packet.");
                            qiTestCheckSRQPacket.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qiTestCheckSRQPacket);
                        }
                        else
                        {
                            qiTestCheckSRQPacket.UpdateTestDesc("Tester unable to send EPT/rep data packet with SRQ/Rep - ACK response.");
                            qiTestCheckSRQPacket.UpdateTestResult(TestResult.RESULT_INVALID);
                            qITest.AddTest(qiTestCheckSRQPacket);
                        }
                    }
                    else
                    {
                        // No candidate SRQ/rep with a response was found in any selection phase.
                        qiTestCheckSRQPacket.UpdateTestDesc("Tester unable to send EPT/rep data packet..");
                        qiTestCheckSRQPacket.UpdateTestResult(TestResult.RESULT_INVALID);
                        qITest.AddTest(qiTestCheckSRQPacket);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and marks the whole result invalid.
                // Sub-tests already added before the throw stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.RESULT_INVALID);
            }
            return retval;
        }

        /// <summary>
        /// Builds the ordered list of events that waitforvalidMsgs in ExecuteTestcase waits for,
        /// with the user prompt to show when each event is or is not yet seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ExpStatusElements = new List<StatusMessageElement>();


            // Step 1 waits for a MSG_PROP_TRANSPARENT message decoded on MSG_NXT_ACKNAK, with no
            // expected value given.
            StatusMessageElement serialNoEle = new StatusMessageElement(MsgType.MSG_PROP_TRANSPARENT, false, 1, MsgDecodedEnum.MSG_NXT_ACKNAK);
            serialNoEle.strReceivedExpData = "Tester establishes Communication with BSUT.";
            serialNoEle.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            ExpStatusElements.Add(serialNoEle);

            // Step 2 expects the control packet with MSG_CATEGORY_VALS 5, which is the same value
            // the SRQ/rep check requires.
            StatusMessageElement terminateEle = new StatusMessageElement(MsgType.MSG_CTRL_DATA_PACKET, false, 2,MsgDecodedEnum.MSG_CATEGORY_VALS, 5);
            terminateEle.strReceivedExpData = "Tester sent SRQ/rep data packet.";
            terminateEle.strNotreceivedExpData = "Tester yet to send SRQ/rep data packet, please adjust the coil!";
            ExpStatusElements.Add(terminateEle);

            // Step 3 expects the cap-data packet with MSG_REASON 12, the value the EPT check
            // requires.
            StatusMessageElement FODTypeExpElement = new StatusMessageElement(MsgType.MSG_CAP_DATA_PACKET, false, 3,MsgDecodedEnum.MSG_REASON, 12);
            FODTypeExpElement.strReceivedExpData = "Tester sent EPT/rep data packet.";
            FODTypeExpElement.strNotreceivedExpData = "Tester yet to send EPT/rep data packet, please adjust the coil!";
            ExpStatusElements.Add(FODTypeExpElement);

            // Wraps the three elements; the 3 is passed to StatusMessage alongside them.
            StatusMessage statusMessageobjMsgHlpr = new StatusMessage(ExpStatusElements, 3);

            return statusMessageobjMsgHlpr;

        }
    }

}
