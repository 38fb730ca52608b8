/*
 * Runs one compliance test case: the tester loops a single packet with a random payload, the
 * device's reaction to the 7E illegal packet type is captured, and the trace is graded afterwards.
 * ExecuteTestcase brackets the run with service start and stop. While the test is selected it
 * builds the packet, starts the tester, guides the operator and waits for the messages in
 * AddStatusMsgs, then appends the capture to the helper list. ValidateTest then reads the first
 * capture and adds up to three sub-results: a control error packet in power transfer, the timing
 * and count of the 7E packets, and the T-terminate that ends power.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both ExecuteTestcase and ValidateTest read testCase, so the caller must assign it first.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_027 : iTestCase
    {
        /// <summary>
        /// The constructor fills this object, and it carries all tester control, operator prompts
        /// and trace helpers.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// This is null until the caller assigns it, and ExecuteTestcase dereferences it at once.
        /// </summary>
        private TestCaseDetails testObj = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Each selected execution adds one capture here, but only the entry at index 0 is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_027()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starting with an empty list lets ValidateTest detect that nothing was captured.
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            // Never set to true; results are reported through the capture and the result object.
            bool bRetStatus = false;
            // The stop at the end runs even when the test is not selected, so every start is
            // paired with a stop.
            ObjComm.Start_Service(testCase.TestId);
            // When the test is not selected nothing is captured, and ValidateTest later fails the
            // test.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> pkts = new List<QiPacket>();
                // The same header byte feeds UpdatePayload, so the generated payload matches the
                // header.
                QiPacket pkt = new QiPacket(5, 0x00, 0x76, 0x00);
                pkt.payload = new List<byte>();
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x76));
                pkt.PreambleCount = 0;
                // This one packet, with no preamble and randomized payload, is what
                // LoopPacketwithTimer repeats.
                pkt.enableRandomPayload = true;
                pkts.Add(pkt);
                // Tester state from the prior test case is cleared before the loop is configured.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.eUpTo15Watts, pkts);
                ObjComm.StartTestCase_V_1_3(51, CoilType.LowPower, SectionID.SECTION_ID_10);
                // The operator brings the coil close, a WaitFor(500) pause follows, and the
                // operator is then told to hold it still for the capture.
                ObjComm.Pol_UserInteractions(TestAction.In_Close_Proximity);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Do_not_re_position_coil);
                // Waits for the expected messages or the three-minute delay; the messages are
                // collected on the next line whether or not every expected message arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.LowPower));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRetStatus;
        }

        public bool ValidateTest()
        {
            bool returnStatus = false;
            // Manual mode skips grading entirely and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; afterwards the result object's own
                    // TestResult is passed back to UpdateTestResult.
                    returnStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no capture was stored, so the test fails with a hint to
                    // check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return returnStatus;
        }

        /// <summary>
        /// Adds sub-results 1, 2 and 3 in that order to qITest. If the phase or the control error
        /// packet is missing, only sub-result 1 is added. Exceptions are logged, and sub-results
        /// already added stay.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool returnStatus = false;
            try
            {
                QITestResult QIWPTR_1_2 = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult Illegal_Cmd = new QITestResult("TD_8_4_5 : Verify ADT/7e packet", 2);
                QITestResult Illegal_pkt_termination = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                double startTime = 0.000;
                // The power transfer phase is searched with the arguments 0 and 20 and the
                // control-error checker type; null means it was not reached.
                QIPhaseControl phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.Power_Transfer_Phase, 0, 20, MsgType.Control_Error_Checker);
                if (phase != null)
                {
                    // The first control error packet in the phase sets the reference time for the
                    // 7E packet window.
                    QIMsg pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.ControlError, 1); //pkt[1]
                    if (pkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(QIWPTR_1_2, pkt.GlobalPktIndex, pkt.dStartTime, pkt.dStartTime);
                        // Finding the control error packet is all sub-result 1 needs to pass.
                        QIWPTR_1_2.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(QIWPTR_1_2);

                        // If no 7E packet is in the phase, the else branch checks termination
                        // against the phase's last message.
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.Illegal_Packet_7E, 1);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(Illegal_Cmd, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // The first 7E packet passes only when it starts strictly more than 2
                            // and less than 8 after the control error packet. With the control
                            // error at 20.0, a start of 25.0 passes and 28.0 fails.
                            if ((Illegal_pkt.dStartTime < (pkt.dStartTime + 8)) && (Illegal_pkt.dStartTime > (pkt.dStartTime + 2)))
                                Illegal_Cmd.UpdateTestResult(TestResult.PASS);
                            else
                                Illegal_Cmd.UpdateTestResult(TestResult.FAIL);

                            Illegal_Cmd.UpdateTestDesc("Tester sent ADT/7e packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime)
                                + " Limits[ " + ModuleHelper.FormatTime(pkt.dStartTime + 2)
                                + "~" + ModuleHelper.FormatTime(pkt.dStartTime + 8) + " ]");

                            // Every 7E packet in the phase is collected; the last one anchors the
                            // T-terminate search and the termination check.
                            List<QIMsg> QIMs = phase.qIMsgs.FindAll(x => x.msgType == MsgType.Illegal_Packet_7E);
                            if (QIMs.Count > 0)
                                Illegal_pkt = QIMs.Last();
                            else
                                Illegal_pkt = null;
                            Illegal_Cmd.UpdateTestDesc("Tester sent " + QIMs.Count.ToString() +
                                " consecutive ADT/7e packets.");
                            // ValidateConsecutivePacketTiming receives the collected list with
                            // 5000 and 3000 and writes its outcome into Illegal_Cmd.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(Illegal_Cmd, QIMs, 5000, 3000);
                            qITest.AddTest(Illegal_Cmd);

                            // The first T-terminate in the whole capture that starts after the
                            // last 7E packet is used.
                            QIMsg Tterminate = qIvalidationhelper.qIMsgs.Find(x => (x.msgType == MsgType.T_Terminate) && x.dStartTime > Illegal_pkt.dStartTime);
                            if (Tterminate != null)
                            {
                                // Sub-result 3 is filled by GetT_terminate; the check below can
                                // only downgrade it to FAIL.
                                ObjComm.objhelper.GetT_terminate(Illegal_pkt_termination, Tterminate, Illegal_pkt);
                                //Now validate that the PRU removes the power signal within one minute of the start of the CFG packet
                                QIMsg prevCFG = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false
                                    , MsgType.Configuration, MsgCategory.Negotiation, 0, Tterminate.iMsgInd);
                                double _Tterminate_start = Tterminate.dStartTime;
                                // With no earlier configuration message, delta is null, the
                                // comparison is false, and the outcome of GetT_terminate is kept.
                                double? _cfg_msgstart = prevCFG?.dStartTime;
                                double? delta = _Tterminate_start - _cfg_msgstart;
                                double delta_limit = 60;
                                // Configuration at 40.0 and T-terminate at 105.0 give 65, over the
                                // 60 limit, so the sub-result fails; T-terminate at 90.0 gives 50
                                // and leaves it unchanged.
                                if (delta > delta_limit)
                                {
                                    Illegal_pkt_termination.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    Illegal_pkt_termination.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(Illegal_pkt_termination);
                            }
                            else
                            {
                                // No T-terminate after the last 7E packet counts as power not
                                // being removed, so sub-result 3 fails.
                                Illegal_pkt_termination.UpdateTestDesc("BSUT didn't removed power signal");
                                Illegal_pkt_termination.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(Illegal_pkt_termination);
                            }
                        }
                        else
                        {
                            // The last entry of the power transfer phase's message list becomes
                            // the reference for the termination check.
                            pkt = phase.qIMsgs.Last(); //Last Control Error Packet
                            // The end-of-power-transfer phase is searched from the power transfer
                            // phase's index onward.
                            QIPhaseControl endPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, TeldeVio.Phase_Type.End_of_power_Transfer, phase.index, 1, MsgType.Control_Error_Checker);
                            if (endPhase != null)
                            {
                                QIMsg Tterminate = ObjComm.objhelper.GetExpectedPacketfromPhase(endPhase, MsgType.T_Terminate, 1); //pkt[1]
                                // Sub-result 3 is graded from the last phase message, the end
                                // phase's first T-terminate and the 7E message length.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(Illegal_pkt_termination, pkt, Tterminate, EnumHelper.GetMsgLengthfromEnum(MsgType.Illegal_Packet_7E));
                            }
                            else
                            {
                                // No end-of-power-transfer phase means sub-result 3 fails.
                                Illegal_pkt_termination.UpdateTestDesc("BSUT didn't removed power signal");
                                Illegal_pkt_termination.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(Illegal_pkt_termination);
                        }


                    }
                    else
                    {
                        // Sub-result 1 fails, and no illegal-packet or termination sub-results
                        // follow.
                        QIWPTR_1_2.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        QIWPTR_1_2.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(QIWPTR_1_2);
                    }

                }
                else
                {
                    // Without power transfer, only a failed sub-result 1 is recorded.
                    QIWPTR_1_2.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/7e,Verify the setup and re run");
                    QIWPTR_1_2.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QIWPTR_1_2);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged as FAIL with the test id, and grading stops where it
                // was.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FAIL, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return returnStatus;
        }
       /// <summary>
       /// The capture wait reports on these messages, with received and not-yet-received texts:
       /// first the control error packet, then the 7E packet.
       /// </summary>
       public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> TempStatusmsg = new List<StatusMessageElement>();
            StatusMessageElement ele_1 = new StatusMessageElement(MsgType.ControlError, false,1)
            {
                strReceivedExpData = "Tester establishes Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!",
            };
            TempStatusmsg.Add(ele_1);
            StatusMessageElement ele_2 = new StatusMessageElement(MsgType.Illegal_Packet_7E, false, 2)
            {
                strReceivedExpData = "Tester sent ADT/7e data packet.",
                strNotreceivedExpData = "Tester yet to send ADT/7e data packet, please adjust the coil!",
            };
            TempStatusmsg.Add(ele_2);
            return new StatusMessage(TempStatusmsg, 2);
        }
    }
}
