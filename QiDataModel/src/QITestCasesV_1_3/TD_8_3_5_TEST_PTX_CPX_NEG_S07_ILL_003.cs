/*
 * Runs and checks a negative test in which the tester sends a Power Control Hold-off (PCH) packet
 * in place of an SRQ/GP packet during renegotiation. ExecuteTestcase loads the Illegal_PCH
 * sequence, prompts the coil steps, waits for a PCH packet and stores the captured messages as one
 * QIvalidationhelper. ValidateTest reads the first helper and scans back for the latest
 * Negotiation phase that has a SUSPEND phase before it. From those two phases it records
 * sub-results for the PCH payload, PCH timing, T_terminate and SRQ/GP presence. ExecuteTestcase
 * must run before ValidateTest, and manual mode skips evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both main methods read testCase.TestId and testCase.TestResultObject, so testCase must be
    /// assigned before either is called.
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_003 : QITestCases.iTestCase
    {
        /// <summary>
        /// Tester communication object used for the hardware, prompting and packet-decoding calls.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected ExecuteTestcase run appends one captured message set here, and
        /// ValidateTest reads only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get { return (this.testObj); }
            set { this.testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return (this.m_ObjComm); }
            set { this.m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return (this._qivalidation); }
            set { this._qivalidation = value; }
        }

        /// <summary>
        /// Gets the tester communication object from its static factory and creates the empty
        /// helper list that ExecuteTestcase fills.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_003()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();

        }
        //QagTTID=53431
        public bool ExecuteTestcase()
        {
            bool status = false;

            // The service is started and stopped around the run with the test id, and it is
            // stopped even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            // When the case is not selected, no helper is stored, so an automatic ValidateTest
            // later fails the case for missing messages.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> Msgs = new List<Byte>();
                // The byte sequence for the Illegal_PCH scenario replaces the empty list created
                // just above.
                Msgs = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PCH);
                // The previous case is cleared before StartTestCase_V_1_3 loads this one on coil
                // TX2 with the decoded bytes.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.StartTestCase_V_1_3(5, CoilType.TX2, SectionID.Tester, false, false
                   , Msgs, false);
                // The gap is 78 minus the PCH packet length cast to int. For example, a length of
                // 20 gives 58.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.PCH_Pkt_length);
                // DPT is done on TX1, then after a 500 wait the user places the TX2 coil.
                ObjComm.Pol_UserInteractions(TestAction.DPT, CoilType.TX1);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.TX2);
                // Waits up to the one-minute delay for the PCH packet described by AddStatusMsgs.
                // The wait's result is ignored, so the helper is stored even if no PCH arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs());

                // Stores the captured messages for coil TX2 with no compliance subtest, for
                // ValidateTest to read as index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX2));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return status;

        }

        //End User Tasks"
        //"16 BSUT was in Renegotiation phase, and had received PCH message instead of SRQ/GP message
        //17 BSUT terminates power transfer with the detach condition within 1min
        //"

        public bool ValidateTest()
        {
            bool status = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results come from the overload. The overall result is then re-applied
                    // with its own current value.
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list fails the whole case with a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return status;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool status = false;

            try
            {
                #region Test variables
                // Four sub-results numbered 1 to 4. Despite its name, the first one reports on the
                // PCH packet.
                QITestResult SRQ_GPshouldntbepresent = new QITestResult("TD_8_3_5 : Verify Power Control Hold off packet", 1);
                QITestResult BSUT_Shouldnt_detach = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult VerifySRQ_SRPreplacedwithotherPackets = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult Verify_Timingbw_Packetstoreplaced = new QITestResult("TD_8_3_5 : Verify timing of consecutive PCH packets", 4);
                #endregion


                #region Test Execution
                QIPhaseControl objQIphase = null;
                // Walks phases from the last down to index 1, so index 0 is never examined. The
                // first hit, which is the latest Negotiation phase with a preceding SUSPEND phase,
                // leaves that SUSPEND phase in objQIphase. Example: with five phases, qindex takes
                // 4, 3, 2, 1.
                for (int qindex = qIvalidationhelper.QIPhaseControl.Count - 1; qindex > 0; qindex--)
                {
                    if (qIvalidationhelper.QIPhaseControl[qindex].PhaseType == Phase_Type.Negotiation_Phase)
                    {
                        // The ?. turns a missing SUSPEND phase into a non-match instead of an
                        // exception, and the same lookup is repeated on the next line to keep the
                        // phase.
                        if (ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SUSPEND, qIvalidationhelper.QIPhaseControl[qindex].index)?.PhaseType == Phase_Type.SUSPEND)
                        {
                            objQIphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SUSPEND, qIvalidationhelper.QIPhaseControl[qindex].index);
                            break;
                        }
                    }
                }
                if (objQIphase != null)
                {
                    // Finds the Negotiation phase that follows the SUSPEND phase. Without it, only
                    // sub-result 1 is recorded, as FAIL.
                    var QInegotiationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, objQIphase.index, 0);
                    if (QInegotiationPhase != null)
                    {
                        // Takes the PCH packet from the negotiation phase, with extra argument 1.
                        var objdesc_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(QInegotiationPhase, MsgType.PowerControlHoldOff, 1);
                        if (objdesc_msg != null)
                        {
                            var objmsgelement = ObjComm.objhelper.GetQIdecodedElement(objdesc_msg.iMsgElements, MsgDecodedEnum.PAYLOAD_PACKET_BYTE_VALUE);
                            // Maps sub-result 1 to the PCH packet, using its start time for both
                            // times.
                            ModuleHelper.Map_TestResult_Index_Timing(SRQ_GPshouldntbepresent, objdesc_msg.GlobalPktIndex, objdesc_msg.dStartTime, objdesc_msg.dStartTime);

                            //"Step 6 The PCH packet contains payload 0x0A
                            if (objmsgelement.DecodedVal == 10)
                            {
                                SRQ_GPshouldntbepresent.UpdateTestResult(TestResult.SELECTIVEAUTOMATED);
                                SRQ_GPshouldntbepresent.UpdateTestDesc("Tester sent PCH data packet at " + ModuleHelper.FormatTime(objdesc_msg.dStartTime) + " with payload as 0x" + objmsgelement.ParamValue.ToString("X"));

                            }
                            else //"Tester unable to send PCH data packet
                            {
                                SRQ_GPshouldntbepresent.UpdateTestResult(TestResult.FAIL);
                                SRQ_GPshouldntbepresent.UpdateTestDesc("Tester unable to send PCH data packet with payload as 0x0A.");

                            }
                            qITest.AddTest(SRQ_GPshouldntbepresent);
                            // Step 17: If BSUT is a PTU using preferred method for packet timing, measure and record time from end of PCH packet and start of next packet

                            var Packets = QInegotiationPhase.qIMsgs.FindAll(x => x.msgType == MsgType.PowerControlHoldOff);
                            if (Packets.Count > 0)
                            {
                                objdesc_msg = Packets.Last();
                                ModuleHelper.Map_TestResult_Index_Timing(Verify_Timingbw_Packetstoreplaced, Packets.First().GlobalPktIndex, Packets.First().dStartTime, Packets.First().dStartTime);
                            }
                            else
                            {
                                // No PCH packets leaves GetT_terminate with a null reference
                                // packet.
                                objdesc_msg = null;
                            }
                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(Verify_Timingbw_Packetstoreplaced, Packets);

                            // Sub-result 4's description and verdict come from these two helper
                            // calls over the packet list, with 60 and 20 passed as given.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(Verify_Timingbw_Packetstoreplaced, Packets,
                                60, 20);
                            qITest.AddTest(Verify_Timingbw_Packetstoreplaced);
                            //Calibration or wait for command from tester
                            var QIphasecalibration = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION, QInegotiationPhase.index, 1);
                            // Step 5 : Loop with packets that BSUT sends
                            var qiconfigmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(QIphasecalibration, MsgType.Configuration);
                            if (qiconfigmsg != null)
                            {
                                //if ( power transfer is terminated with the detach condition (< 8 V)):
                                ObjComm.objhelper.GetT_terminate(BSUT_Shouldnt_detach, qiconfigmsg, objdesc_msg);
                                // The power-category DESC message before the CFG message's index
                                // is the start point for the delay check.
                                var prevDesc_msg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.DESC, MsgCategory.MSG_CATEGORY_90_POWER, 0, qiconfigmsg.iMsgInd);
                                double tStartCFG = qiconfigmsg.dStartTime;
                                double? tStartdesc = prevDesc_msg?.dStartTime;

                                // A missing DESC message makes delta null. null > 60 is false, so
                                // the FAIL branch is skipped. Example: CFG at 70 and DESC at 5
                                // give 65, which is over 60 and fails.
                                double? delta = tStartCFG - tStartdesc;

                                double tarvalue = 60;

                                if (delta > tarvalue)
                                {
                                    // BSUT prematurely Detached
                                    BSUT_Shouldnt_detach.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    BSUT_Shouldnt_detach.UpdateTestResult(TestResult.FAIL);
                                    // Maps the timing to the CFG packet's index, with the DESC
                                    // start as the second time.
                                    ModuleHelper.Map_TestResult_Index_Timing(BSUT_Shouldnt_detach, qiconfigmsg.GlobalPktIndex, qiconfigmsg.dStartTime, prevDesc_msg.dStartTime);
                                }

                                qITest.AddTest(BSUT_Shouldnt_detach);

                            }
                            else //BSUT doesnt send any Calibration or CFG packets
                            {
                                // With no CALIBRATION phase, or no CFG packet in it, the
                                // transmitter is taken to have stopped power, so the check passes
                                // even though the text says "failed".
                                BSUT_Shouldnt_detach.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                                BSUT_Shouldnt_detach.UpdateTestResult(TestResult.PASS);
                                qITest.AddTest(BSUT_Shouldnt_detach);
                            }

                            // step 11: If SRQ/GP packet is reported by BSUT, terminate power transfer and continue at step 16
                            var listdocpkts = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objQIphase.qIMsgs, MsgType.SpecificRequest);
                            QIMsg objreported_desc_msg = null;
                            // Stops at the first packet whose NOTIFICATION_ID decodes to 1. Any
                            // such packet fails sub-result 3, and none marks it
                            // SELECTIVEAUTOMATED.
                            foreach (QIMsg dmsg in listdocpkts)
                            {
                                QIMsgElement iMsgElement = ObjComm.objhelper.GetQIdecodedElement(dmsg.iMsgElements, MsgDecodedEnum.NOTIFICATION_ID);
                                if (iMsgElement.DecodedVal == 1)
                                {
                                    objreported_desc_msg = dmsg;
                                    VerifySRQ_SRPreplacedwithotherPackets.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(objreported_desc_msg.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(VerifySRQ_SRPreplacedwithotherPackets, objreported_desc_msg.GlobalPktIndex, objreported_desc_msg.dStartTime, objreported_desc_msg.dStartTime);
                                    break;
                                }
                            }
                            if (objreported_desc_msg != null)
                            {
                                VerifySRQ_SRPreplacedwithotherPackets.UpdateTestResult(TestResult.FAIL);

                            }
                            else
                            {
                                VerifySRQ_SRPreplacedwithotherPackets.UpdateTestResult(TestResult.SELECTIVEAUTOMATED);
                                VerifySRQ_SRPreplacedwithotherPackets.UpdateTestDesc("SRQ/GP packet is replaced with PCH packet");
                            }

                            qITest.AddTest(VerifySRQ_SRPreplacedwithotherPackets);
                        }
                        else
                        {
                            // No PCH packet in the negotiation phase: only sub-result 1 is
                            // recorded, as FAIL, and the timing, T_terminate and SRQ/GP checks are
                            // skipped.
                            SRQ_GPshouldntbepresent.UpdateTestDesc("Tester unable to send PCH data packet , Verify the setup and rerun");
                            SRQ_GPshouldntbepresent.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(SRQ_GPshouldntbepresent);
                        }

                    }
                    else
                    {
                        // The SUSPEND phase was found but no Negotiation phase follows it, so only
                        // sub-result 1 fails.
                        SRQ_GPshouldntbepresent.UpdateTestResult(TestResult.FAIL);
                        SRQ_GPshouldntbepresent.UpdateTestDesc("Tester unable to send PCH data packet in place of SRQ packet");
                        qITest.AddTest(SRQ_GPshouldntbepresent);
                    }
                }
                else
                {
                    // No Negotiation phase with a preceding SUSPEND phase was found at indices 1
                    // and above.
                    SRQ_GPshouldntbepresent.UpdateTestResult(TestResult.FAIL);
                    SRQ_GPshouldntbepresent.UpdateTestDesc("BSUT could not enter into Negotiation phase,Verify the setup and rerun");
                    qITest.AddTest(SRQ_GPshouldntbepresent);
                }




                #endregion
            }
            catch (Exception ex)
            {
                // Any exception stops validation and is only logged with the test id. Sub-results
                // already added stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.FLOW, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            #region Return
            return status;
            #endregion
        }
        /// <summary>
        /// Filter the messages to wait for before enabling output current and exiting the testcase if any specific message content detected.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> ExpectedMsg = new List<StatusMessageElement>();
            // One expected element, for PCH packets, with no decoded field to match. Its strings
            // are the texts for packet received and not yet received.
            StatusMessageElement msg = new StatusMessageElement(
                            MsgType.PowerControlHoldOff,
                            false,
                            1,
                            MsgDecodedEnum.NONE,
                            null
                            );
            msg.strReceivedExpData = "Tester sent PCH data packet.";
            msg.strNotreceivedExpData = "Tester yet to send PCH data packet, please adjust the coil!";
            ExpectedMsg.Add(msg);
            // The one-element list is wrapped in a StatusMessage and returned for
            // ExecuteTestcase's waitforvalidMsgs call.
            StatusMessage msgss = new StatusMessage(ExpectedMsg, 1);
            return msgss;
        }
    }
}
