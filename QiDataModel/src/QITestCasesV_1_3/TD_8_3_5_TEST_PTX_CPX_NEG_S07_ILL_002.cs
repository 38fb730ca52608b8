/*
 * Runs and checks a negative test in which the tester sends a Charge Status (CHS) packet in place
 * of an SRQ/GP packet, then judges how the unit under test reacts. ExecuteTestcase loads the
 * Illegal_CHS sequence into the tester, guides the user through the coil steps, waits for a CHS
 * packet and stores the captured messages as one QIvalidationhelper. ValidateTest reads only the
 * first stored helper, finds the power transfer phase and adds up to four numbered sub-results to
 * the test result: CHS payload, T_terminate, SRQ/GP presence and CHS packet timing.
 * ExecuteTestcase must run first, because with no stored helper the validation fails outright, and
 * in manual mode nothing is evaluated.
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
    /// testCase must be set before either ExecuteTestcase or ValidateTest runs, since both read its
    /// TestId and TestResultObject.
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_002 : QITestCases.iTestCase
    {
        /// <summary>
        /// Tester communication object through which every hardware, user-prompt and decoding call
        /// in this class goes.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured message sets: each selected run of ExecuteTestcase appends one, and
        /// ValidateTest uses only index 0.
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
        /// Gets the tester communication object from its static factory and starts with an empty
        /// helper list, which ExecuteTestcase fills and ValidateTest reads.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_002()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();

        }
        //QagTTID=53430
        public bool ExecuteTestcase()
        {
            bool status = false;

            // Start_Service and Stop_Service bracket the run with the test id, and Stop_Service is
            // reached whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            // An unselected case does no tester work and stores no helper, so a later automatic
            // ValidateTest reports FAIL for missing messages.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> Msgs = new List<Byte>();
                // The empty list created on the line above is replaced by the byte sequence
                // decoded for the Illegal_CHS scenario.
                Msgs = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CHS);
                // Clears the tester's previous case before StartTestCase_V_1_3 loads this one with
                // the decoded bytes on coil TX2.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.StartTestCase_V_1_3(5, CoilType.TX2, SectionID.Tester, false, false
                   , Msgs, false);
                // The packet-to-packet gap is 78 minus the CHS packet length cast to int. For
                // example, a length of 18 gives 60.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.CHS_Pkt_length);
                // The DPT action is done on TX1, followed by a 500 wait, before the user places
                // the TX2 coil that the case was started on.
                ObjComm.Pol_UserInteractions(TestAction.DPT, CoilType.TX1);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.TX2);
                // Waits up to the one-minute delay for the status messages built by AddStatusMsgs,
                // which is a single CS packet. The result of the wait is not checked, so the
                // helper below is stored either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stores the captured messages with no compliance subtest and coil TX2. This is
                // what ValidateTest later reads as qIvalidationhelpers[0].
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX2));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return status;

        }

        //End User Tasks"
        //"16 BSUT was in Renegotiation phase, and had received CHS message instead of SRQ/GP message
        //17 BSUT terminates power transfer with the detach condition within 1min
        //"

        public bool ValidateTest()
        {
            bool status = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds the sub-results. The overall result is then passed back
                    // through UpdateTestResult with its own current value.
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored helper means ExecuteTestcase did not capture anything, so the
                    // whole case fails with a re-run hint.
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
                // Four sub-results, numbered 1 to 4 by their second argument. Each is added to
                // qITest only on the branches that set it.
                QITestResult ChargeStatus_shouldntbepresent = new QITestResult("TD_8_3_5 : Verify Charge Status packet", 1);
                QITestResult BSUT_Shouldnt_detach = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult VerifySRQ_SRPreplacedwithotherPackets = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult Verify_Timingbw_Packetstoreplaced = new QITestResult("TD_8_3_5 : Verify timing of consecutive CHS packets", 4);
                #endregion


                #region Test Execution
                // The power transfer phase is looked up with both index arguments 0. Every later
                // check depends on it, and without it only sub-result 1 is recorded, as FAIL.
                var QIphaseCrossConnection = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0);
                if (QIphaseCrossConnection != null)
                {
                    var objdesc_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(QIphaseCrossConnection, MsgType.CS);
                    if (objdesc_msg != null)
                    {
                        // The EXTENDED_PREAMBLE element of the first CS packet is the value
                        // compared with the expected payload below.
                        var objmsgelement = ObjComm.objhelper.GetQIdecodedElement(objdesc_msg.iMsgElements, MsgDecodedEnum.EXTENDED_PREAMBLE);
                        ModuleHelper.Map_TestResult_Index_Timing(ChargeStatus_shouldntbepresent, objdesc_msg.GlobalPktIndex, objdesc_msg.dStartTime, objdesc_msg.dStopTime);

                        //"Step 6 The CHS packet contains payload 0x52"
                        if (objmsgelement.DecodedVal == 82)
                        {
                            ChargeStatus_shouldntbepresent.UpdateTestResult(TestResult.SELECTIVEAUTOMATED);
                            ChargeStatus_shouldntbepresent.UpdateTestDesc("Tester sent Charge status data packet at " + ModuleHelper.FormatTime(objdesc_msg.dStartTime) + " with payload as 0x" + objmsgelement.ParamValue.ToString("X"));

                        }
                        else //"Tester unable to send CHS data packet
                        {
                            ChargeStatus_shouldntbepresent.UpdateTestResult(TestResult.FAIL);
                            ChargeStatus_shouldntbepresent.UpdateTestDesc("Tester unable to send Charge status data packet with payload as 0x52.");

                        }
                        qITest.AddTest(ChargeStatus_shouldntbepresent);
                        // Step 17: If BSUT is a PTU using preferred method for packet timing, measure and record time from end of CHS packet and start of next packet

                        var Packets = QIphaseCrossConnection.qIMsgs.FindAll(x => x.msgType == MsgType.CS); ;
                        if (Packets.Count > 0)
                        {
                            objdesc_msg = Packets.Last();
                            ModuleHelper.Map_TestResult_Index_Timing(Verify_Timingbw_Packetstoreplaced, Packets.First().GlobalPktIndex, Packets.First().dStartTime, Packets.First().dStartTime);
                        }
                        else
                        {
                            // With no CS packets, GetT_terminate receives null as its reference
                            // packet.
                            objdesc_msg = null;
                        }
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(Verify_Timingbw_Packetstoreplaced, Packets);

                        // The two helper calls fill sub-result 4's description and verdict from
                        // the packet list, with 60 and 20 passed as given.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(Verify_Timingbw_Packetstoreplaced, Packets,
                            60, 20);
                        qITest.AddTest(Verify_Timingbw_Packetstoreplaced);
                        //Calibration or wait for command from tester
                        var QIphasecalibration = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION, QIphaseCrossConnection.index, 1);
                        // Step 5 : Loop with packets that BSUT sends 
                        var qiconfigmsg = QIphasecalibration != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(QIphasecalibration, MsgType.Configuration) : null;
                        if (qiconfigmsg != null)
                        {
                            //if ( power transfer is terminated with the detach condition (< 8 V)):
                            ObjComm.objhelper.GetT_terminate(BSUT_Shouldnt_detach, qiconfigmsg, objdesc_msg);
                            // The power-category DESC message found before the CFG message's index
                            // is the start point of the delay check.
                            var prevDesc_msg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.DESC, MsgCategory.MSG_CATEGORY_90_POWER, 0, qiconfigmsg.iMsgInd);
                            double tStartCFG = qiconfigmsg.dStartTime;
                            double? tStartdesc = prevDesc_msg?.dStartTime;

                            // delta is null when no DESC message was found. Because null > 60 is
                            // false in C#, the FAIL branch is then skipped and sub-result 2 keeps
                            // what GetT_terminate set. Example: CFG at 75 and DESC at 10 give 65,
                            // which exceeds 60 and fails.
                            double? delta = tStartCFG - tStartdesc;

                            double tarvalue = 60;

                            if (delta > tarvalue)
                            {
                                // BSUT prematurely Detached
                                BSUT_Shouldnt_detach.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                BSUT_Shouldnt_detach.UpdateTestResult(TestResult.FAIL);
                                // Maps the timing to the CFG packet's index, using the DESC start
                                // as the second time.
                                ModuleHelper.Map_TestResult_Index_Timing(BSUT_Shouldnt_detach, qiconfigmsg.GlobalPktIndex, qiconfigmsg.dStartTime, prevDesc_msg.dStartTime);
                            }

                            qITest.AddTest(BSUT_Shouldnt_detach);

                        }
                        else //BSUT doesnt send any Calibration or CFG packets
                        {
                            // With no CALIBRATION phase, or no CFG packet in it, T_terminate
                            // passes.
                            BSUT_Shouldnt_detach.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            BSUT_Shouldnt_detach.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(BSUT_Shouldnt_detach);
                        }
                    }
                    else
                    {
                        // With no CS packet in the power transfer phase, sub-result 2 (not 1) is
                        // the one failed here, and the SRQ/GP check below still runs.
                        BSUT_Shouldnt_detach.UpdateTestDesc("Tester failed to send CHS Packet , Verify the setup and rerun");
                        BSUT_Shouldnt_detach.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(BSUT_Shouldnt_detach);
                    }
                    // step 11: If SRQ/GP packet is reported by BSUT, terminate power transfer and continue at step 16

                    var objprevqiPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.SUSPEND, QIphaseCrossConnection.index);
                    if (objprevqiPhase != null)
                    {
                        var listdocpkts = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objprevqiPhase.qIMsgs, MsgType.SpecificRequest);
                        QIMsg objreported_desc_msg = null;
                        // Stops at the first match, so only that packet's time is reported. A
                        // match fails sub-result 3, while no match or no SUSPEND phase marks it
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
                            VerifySRQ_SRPreplacedwithotherPackets.UpdateTestDesc("SRQ/GP packet is replaced with CHS packet");
                        }
                    }
                    else
                    {
                        VerifySRQ_SRPreplacedwithotherPackets.UpdateTestResult(TestResult.SELECTIVEAUTOMATED);
                        VerifySRQ_SRPreplacedwithotherPackets.UpdateTestDesc("Tester havent send SRQ/GP data packet.");

                    }
                    qITest.AddTest(VerifySRQ_SRPreplacedwithotherPackets);
                }
                else
                {
                    ChargeStatus_shouldntbepresent.UpdateTestResult(TestResult.FAIL);
                    ChargeStatus_shouldntbepresent.UpdateTestDesc("Tester unable to send CHS data packet in place of SRQ packet");
                    qITest.AddTest(ChargeStatus_shouldntbepresent);
                }
                #endregion
            }
            catch (Exception ex)
            {
                // An exception ends validation and is only logged with the test id. Sub-results
                // added before it stay on qITest.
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
            // One expected element, for CS packets, with no decoded field to match. Its two
            // strings are shown when the packet has or has not arrived.
            StatusMessageElement msg = new StatusMessageElement(
                            MsgType.CS,
                            false,
                            1,
                            MsgDecodedEnum.NONE,
                            null
                            );
            msg.strReceivedExpData = "Tester sent CHS data packet.";
            msg.strNotreceivedExpData = "Tester yet to send CHS data packet, please adjust the coil!";
            ExpectedMsg.Add(msg);
            // The one-element list is wrapped in a StatusMessage, which ExecuteTestcase hands to
            // waitforvalidMsgs.
            StatusMessage msgss = new StatusMessage(ExpectedMsg, 1);
            return msgss;
        }
    }
}
