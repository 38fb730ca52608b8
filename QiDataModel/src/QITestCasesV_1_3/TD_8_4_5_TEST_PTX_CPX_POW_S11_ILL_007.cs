/*
 * Runs one illegal-packet test against a base station. It loops a single five-byte packet of type
 * MSG_WPID_LO_HI through the tester, has the operator place and then remove the receiver, and
 * stores the captured messages in a QIvalidationhelper. ExecuteTestcase must run before
 * ValidateTest, which reads only the first stored helper. The inner ValidateTest follows the
 * capture in order: power-transfer phase, its first ControlError packet, parameter-transition
 * phase, looped packet, terminating message. It adds up to three numbered sub-results to the
 * test's QITestResult, while AddStatusMsgs supplies the prompts shown during the wait.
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
    /// testCase must be assigned before ExecuteTestcase or ValidateTest is called, because both
    /// dereference it (TestId, TestResultObject) without a null check.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_007 : iTestCase
    {
        /// <summary>
        /// Tester link used for starting and stopping the service, queueing the packet, operator
        /// prompts and every helper lookup during validation; set by the constructor and
        /// replaceable through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Capture store: ExecuteTestcase appends one entry per selected run, and ValidateTest only
        /// ever reads index 0, so further runs on the same instance add entries that validation
        /// does not read.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        /// <summary>
        /// Starts with an empty capture list, so ValidateTest reports ABORTED until a selected
        /// ExecuteTestcase run has stored a capture.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_007()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started and stopped on every call, but the packet loop, operator steps
        /// and capture happen only when the case is selected; an unselected run stores nothing.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool Complete = false;
            //Starts the QI service
            ObjComm.Start_Service(testObj.TestId, null, false, 95);


            //Execute the testcases only if it is enabled by the user
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                #region variables declaration
                List<QiPacket> listPackets = new List<QiPacket>();
                #endregion

                #region Initial assignments
                // The looped packet's type is MSG_WPID_LO_HI, the same type AddStatusMsgs waits
                // for and the inner ValidateTest searches the parameter-transition phase for.
                QiPacket QiPacket = new QiPacket(5, 0X00, (Byte)MsgType.MSG_WPID_LO_HI, 0X00, false, false);

                // These payload bytes reappear in the inner ValidateTest: its expected WPL_C value
                // is the first three bytes and its expected WPL_CRC_H value the last two, so
                // changing them here means changing that check too.
                List<byte> PL = new List<byte>();
                PL.Add(0x23);
                PL.Add(0x8E);
                PL.Add(0xA1);
                PL.Add(0x53);
                PL.Add(0xC6);

                QiPacket.payload = PL;
                QiPacket.PreambleCount = 0;

                listPackets.Add(QiPacket);

                #endregion

                // Tester state is cleared and the packet list queued before StartTestCase_V_1_3,
                // so the loop is set before the case begins. The receiver is then placed, held 500
                // ms and removed, and Getupdatedmsgs is read only after waitforvalidMsgs returns,
                // so the capture holds whatever arrived within the three-minute limit.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.NotApplicable, listPackets);

                //Start Testcase 
                ObjComm.StartTestCase_V_1_3(51, CoilType.PRIMARY, SectionID.NotApplicable, false, false);

                // put the object on Rx
                ObjComm.Pol_UserInteractions(TestAction.objRecvr_On, CoilType.PRIMARY, true, true);

                //wait for 500ms as per test case plan
                ObjComm.WaitFor(500);

                //move reciever away from the Pad
                ObjComm.Pol_UserInteractions(TestAction.removeObjRecvr, CoilType.PRIMARY, true, true);

                //wait for valid messages up to three minutes
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                //add the verification packets copy
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY));
            }
            //Stops the QI service
            ObjComm.Stop_Service(testObj.TestId, null, false);

            return Complete;
        }

        /// <summary>
        /// Does nothing in manual mode; otherwise it validates only the first stored capture into
        /// testCase.TestResultObject.
        /// </summary>
        public bool ValidateTest()
        {
            bool Complete = false;
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no capture was stored (ExecuteTestcase not run or the case
                // not selected), so the overall result is set to ABORTED with a re-run hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    // The inner overload adds its sub-results to TestResultObject first;
                    // UpdateTestResult is then called with the object's own TestResult after those
                    // sub-results are in place.
                    Complete = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);

                    //Update Overall Test result and description
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    //Update Overall Test result and description
                    testCase.TestResultObject.UpdateTestResult(TestResult.ABORTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return Complete;
        }

        /// <summary>
        /// Builds three numbered sub-results and adds each to qITest when its stage is reached, so
        /// qITest ends with one, two or three of them. A missing power-transfer phase or CE packet
        /// adds only an ABORTED ping entry; a missing parameter-transition phase or looped packet
        /// adds ping plus termination. Exceptions are logged and the method returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                //map the testresult object for Ping phase
                QITestResult qItestresult_PING = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);

                //map the testresult object for SELECTION phase
                QITestResult qItestresult_SELECTION = new QITestResult("TD_8_4_5 : Verify WPID packet", 2);

                //map the testresult object for Minimum detach status=1
                QITestResult qItestresult_MinAttachStatus = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);

                //Get PT Phase 
                QIPhaseControl expPhaseControlCE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0 /* initial attempt*/, 20, MsgType.MSG_FW_EGDE_END);
                // Null means no power-transfer phase was found in the capture; the else at the end
                // adds an ABORTED ping sub-result and nothing else.
                if (expPhaseControlCE != null)
                {
                    // Get the first CE packet from PT Phase
                    QIMsg qiMsgCE = ObjComm.objhelper.GetExpectedPacketfromPhase(expPhaseControlCE, MsgType.ControlError, 1);
                    // The start time of this first ControlError packet is the reference for the
                    // 2-to-8 window and for the repeat scan further down.
                    if (qiMsgCE != null)
                    {
                        // The CE packet's global index is mapped, with its start time used as both
                        // the start and end bound.
                        ModuleHelper.Map_TestResult_Index_Timing(qItestresult_PING, qiMsgCE.GlobalPktIndex, qiMsgCE.dStartTime, qiMsgCE.dStartTime);
                        qItestresult_PING.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(qItestresult_PING);

                        //Get para transition
                        QIPhaseControl ParaTransition = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PowerTrasmissionParaTransition, expPhaseControlCE.index, 1, MsgType.MSG_FW_EGDE_END);
                        // Without a parameter-transition phase the looped packet is never looked
                        // up; the else below judges termination from the last power-transfer
                        // packet instead.
                        if (ParaTransition != null)
                        {
                            #region testing
                            // Takes the first MSG_WPID_LO_HI packet inside the
                            // parameter-transition phase; null leads to the termination-only
                            // branch further down.
                            QIMsg Illegal_pkt = (QIMsg)ObjComm.objhelper.GetExpectedPacketfromPhase(ParaTransition, MsgType.MSG_WPID_LO_HI, 1);
                            if (Illegal_pkt != null)
                            {
                                // The window test below is strict at both ends: with the CE packet
                                // at 10.0, only start times inside (12.0, 18.0) give PASS, so a
                                // packet at exactly 12.0 or 18.0 gives ABORTED.
                                ModuleHelper.Map_TestResult_Index_Timing(qItestresult_SELECTION, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);

                                //Check if the WPID packet is sent 2 to 8 sec after the CE packet
                                if (Illegal_pkt.dStartTime < qiMsgCE.dStartTime + 8 && Illegal_pkt.dStartTime > qiMsgCE.dStartTime + 2)
                                    qItestresult_SELECTION.UpdateTestResult(TestResult.PASS);
                                else
                                    qItestresult_SELECTION.UpdateTestResult(TestResult.ABORTED);

                                // The description records the packet's start time next to the
                                // computed window bounds, all formatted with Units.MS.
                                qItestresult_SELECTION.UpdateTestDesc("Tester sent WPID packet at " + Illegal_pkt.dStartTime.FormatTime(Units.MS)
                                    + " Limits[ " + (qiMsgCE.dStartTime + 2).FormatTime(Units.MS) + "~" + (qiMsgCE.dStartTime + 8).FormatTime(Units.MS) + " ]");

                                // get the end of selection message count
                                List<QIMsg> qiPackets = new List<QIMsg>();
                                // Walks every message of the first capture in order and keeps
                                // those later than the CE packet whose type equals the looped
                                // packet's. It stops at the first MSG_TEST_FW_DONE after the CE
                                // packet, so CE, WPID, WPID, FW_DONE, WPID keeps two.
                                foreach (QIMsg qiPkt in qIvalidationhelpers[0].qIMsgs)
                                {
                                    if (qiPkt.dStartTime > qiMsgCE.dStartTime)
                                    {
                                        if (qiPkt.msgType == MsgType.MSG_TEST_FW_DONE)
                                            break;
                                        if (qiPkt.msgType == Illegal_pkt.msgType)
                                            qiPackets.Add(qiPkt);
                                    }
                                }

                                // From here on the last collected repeat is used, not the first
                                // one found in the phase; with nothing collected, the packet from
                                // the phase lookup is kept.
                                if (qiPackets.Count > 0)
                                    Illegal_pkt = qiPackets.Last();

                                // The count includes the first packet when it lies after the CE
                                // packet, since it has the same type.
                                qItestresult_SELECTION.UpdateTestDesc("Tester sent " + qiPackets.Count.ToString() + " consecutive WPID/hi packets.");

                                //ValidateConsecutivePacketTiming - WPID
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(qItestresult_SELECTION, qiPackets, 5000, 3000);

                                //Check WPID packet value
                                QIMsgElement qIdata = ObjComm.objhelper.GetQIdecodedElement(Illegal_pkt.iMsgElements, MsgDecodedEnum.WPL_C);
                                // Both decoded elements come from the same packet, the last
                                // repeat, so the value check below judges what the tester sent
                                // last.
                                QIMsgElement qIcrc = ObjComm.objhelper.GetQIdecodedElement(Illegal_pkt.iMsgElements, MsgDecodedEnum.WPL_CRC_H);
                                // PASS needs both values to match and either mismatch gives
                                // ABORTED; this value result is applied to the same sub-result
                                // after the timing result. Both branches log the observed values
                                // with ToString("X"), which writes uppercase hex without leading
                                // zeros.
                                if (qIdata.ParamValue == 0x238EA1 && qIcrc.ParamValue == 0x53C6)
                                {
                                    qItestresult_SELECTION.UpdateTestResult(TestResult.PASS);
                                    qItestresult_SELECTION.UpdateTestDesc("Tester sent WPID data packet is 0x" + qIdata.ParamValue.ToString("X") + " at " + Illegal_pkt.dStartTime.FormatTime(Units.MS));
                                    qItestresult_SELECTION.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + qIcrc.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    qItestresult_SELECTION.UpdateTestResult(TestResult.ABORTED);
                                    qItestresult_SELECTION.UpdateTestDesc("Tester sent WPID data packet is 0x" + qIdata.ParamValue.ToString("X") + " at " + Illegal_pkt.dStartTime.FormatTime(Units.MS));
                                    qItestresult_SELECTION.UpdateTestDesc("Tester sent WPID packet With CRC value 0x" + qIcrc.ParamValue.ToString("X"));
                                }

                                // The selection sub-result is added only on this path, so qITest
                                // lacks it whenever the looped packet was not found.
                                qITest.AddTest(qItestresult_SELECTION);

                                //**********************************************//
                                //Get T-Terminate packet
                                QIMsg qiMsgTTer = qIvalidationhelper.qIMsgs.Find(
                                        x => x.msgType == MsgType.MSG_TEST_FW_DONE
                                        && x.dStartTime > Illegal_pkt.dStartTime);

                                // qiMsgTTer is the first MSG_TEST_FW_DONE starting after the last
                                // repeat; List.Find returns null when none does, which leads to
                                // the ABORTED branch.
                                if (qiMsgTTer != null)
                                {
                                    // GetT_terminate fills the sub-result from the terminating
                                    // message and the last repeat. If no earlier Configuration
                                    // message is found, the ?. makes the difference null and the >
                                    // 60 test false, so no abort is added. With Configuration at
                                    // 20.0 and the terminating message at 85.0, the gap of 65 sets
                                    // ABORTED.
                                    ObjComm.objhelper.GetT_terminate(qItestresult_MinAttachStatus, qiMsgTTer, Illegal_pkt);

                                    // get CFG message
                                    QIMsg PTStart_msg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.MSG_CAT_QUALITATIVE, 0, qiMsgTTer.iMsgInd);

                                    // validate the termination is within 1min
                                    if ((qiMsgTTer.dStartTime - PTStart_msg?.dStartTime) > 60)
                                    {
                                        qItestresult_MinAttachStatus.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        qItestresult_MinAttachStatus.UpdateTestResult(TestResult.ABORTED);
                                    }

                                    qITest.AddTest(qItestresult_MinAttachStatus);
                                }
                                else
                                {
                                    // Reached when nothing of type MSG_TEST_FW_DONE follows the
                                    // last repeat; the sub-result is still added so the report
                                    // shows the abort.
                                    qItestresult_MinAttachStatus.UpdateTestDesc("BSUT didn't removed power signal");
                                    qItestresult_MinAttachStatus.UpdateTestResult(TestResult.ABORTED);
                                    qITest.AddTest(qItestresult_MinAttachStatus);
                                }
                            }
                            else
                            {
                                // If BSUT immediately removes power after an illegal packet ( Timeout=10s) , Power Transfer Termination Packets are optional
                                // BSUT may or may not  remove power even after sending the Power Transfer Termination Packets. As per latest errata 

                                QIMsg lastPacket = expPhaseControlCE.qIMsgs.Last();

                                // Termination is judged against the last message of the
                                // power-transfer phase. Last() throws on an empty list, and the
                                // catch below then logs it and leaves this sub-result unadded.
                                QIPhaseControl ExpPT_term_pkt = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Signal_Transfer_Termination, expPhaseControlCE.index, 1, MsgType.MSG_FW_EGDE_END);
                                if (ExpPT_term_pkt != null)
                                {
                                    // The first MSG_TEST_FW_DONE of the termination phase goes to
                                    // ValidateIllegalPacketsTermination_PT, along with the last
                                    // power-transfer packet and the length looked up for
                                    // WirelessPowerIDPacketLSB; the call receives the sub-result
                                    // to fill.
                                    QIMsg qiMsgTTer = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPT_term_pkt, MsgType.MSG_TEST_FW_DONE, 1);
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qItestresult_MinAttachStatus, lastPacket, qiMsgTTer, EnumHelper.GetMsgLengthfromEnum(MsgType.WirelessPowerIDPacketLSB));
                                }
                                else
                                {
                                    qItestresult_MinAttachStatus.UpdateTestDesc("BSUT didn't removed power signal");
                                    qItestresult_MinAttachStatus.UpdateTestResult(TestResult.ABORTED);
                                }

                                qITest.AddTest(qItestresult_MinAttachStatus);
                            }
                            #endregion
                        }
                        else
                        {
                            //ilegal did not detect even after sending CE, but PT termination sent
                            QIMsg lastPacket = expPhaseControlCE.qIMsgs.Last();

                            // Same termination check as in the packet-not-found branch, taken here
                            // because no parameter-transition phase was found after the
                            // power-transfer phase's index.
                            QIPhaseControl ExpPT_term_pkt = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Signal_Transfer_Termination, expPhaseControlCE.index, 1, MsgType.MSG_FW_EGDE_END);
                            if (ExpPT_term_pkt != null)
                            {
                                QIMsg qiMsgTTer = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpPT_term_pkt, MsgType.MSG_TEST_FW_DONE, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qItestresult_MinAttachStatus, lastPacket, qiMsgTTer, EnumHelper.GetMsgLengthfromEnum(MsgType.WirelessPowerIDPacketLSB));
                            }
                            else
                            {
                                qItestresult_MinAttachStatus.UpdateTestDesc("BSUT didn't removed power signal");
                                qItestresult_MinAttachStatus.UpdateTestResult(TestResult.ABORTED);
                            }

                            qITest.AddTest(qItestresult_MinAttachStatus);
                        }
                    }
                    else
                    {
                        // Reached when the power-transfer phase holds no ControlError packet; only
                        // this ABORTED ping entry is added.
                        qItestresult_PING.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        qItestresult_PING.UpdateTestResult(TestResult.ABORTED);
                        qITest.AddTest(qItestresult_PING);
                    }
                }
                else
                {
                    // Reached when no power-transfer phase was found at all; no selection or
                    // termination sub-result is added.
                    qItestresult_PING.UpdateTestDesc("BSUT could not enter into Power Transfer phase with WPID/hi,Verify the setup and re run");
                    qItestresult_PING.UpdateTestResult(TestResult.ABORTED);
                    qITest.AddTest(qItestresult_PING);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends validation with only the sub-results added so far and is
                // written to the debug log with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Testcase, testCase.TestId + " --> ValidateTest()" + ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Prompts for waitforvalidMsgs: ControlError at position 1, then MSG_WPID_LO_HI at
        /// position 2, each with text for received and not-yet-received. The second type matches
        /// the packet looped in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgElements = new List<StatusMessageElement>();

            StatusMessageElement ePing = new StatusMessageElement(MsgType.ControlError, false, 1);
            ePing.strReceivedExpData = "Tester establishes Communication with BSUT.";
            ePing.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            StatusMessageElement eWPID = new StatusMessageElement(MsgType.MSG_WPID_LO_HI, false, 2);
            eWPID.strReceivedExpData = "Tester sent WPID/hi data packet.";
            eWPID.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";

            StatusMsgElements.Add(ePing);
            StatusMsgElements.Add(eWPID);

            return new StatusMessage(StatusMsgElements, 2);
        }
    }
}
