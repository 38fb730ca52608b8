/*
 * Runs a Qi tester case that queues one forward-mode packet of a randomly chosen reserved message
 * type, then grades the captured traffic. ExecuteTestcase picks the type, starts the service with
 * a modulation from ModuleHelper and queues the packet. It then prompts for coil cleanup and
 * coupling removal, waits for the messages from AddStatusMsgs, and stores the capture. The chosen
 * type is kept in randomReservedPacket, which AddStatusMsgs reads, so it must be set first.
 * ValidateTest grades the first capture for a control error packet, the number of reserved packets
 * and when the first one arrives.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using static QiDataModel.QI_TesterCommCfg;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_015 : QITestCases.iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Chosen in ExecuteTestcase and read by AddStatusMsgs through First(), so it must hold at
        /// least one type before that call; an empty list would throw InvalidOperationException.
        /// </summary>
        List<MsgType> randomReservedPacket = new List<MsgType>();
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_015()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool iRetVal = false;
            // No data-start-burst wrapping, and the modulation type comes from ModuleHelper based
            // on coil and protocol.
            ObjComm.Start_Service(testCase.TestId, null, wrapWithDataStartBurst: false, packetModType: ModuleHelper.GetModulationTypebasedOnCoilandProtocol());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Requests one random reserved message type. Its byte value becomes the packet's
                // data field and the input to UpdatePayload, and AddStatusMsgs waits for that same
                // type.
                randomReservedPacket = ObjComm.objhelper.getRandomReservedPacket(1);

                List<QiPacket> qiPackets = new List<QiPacket>();
                QiPacket qiPacket = new QiPacket(5, 0, (byte)randomReservedPacket.First(), 0) { PreambleCount = 0, enableRandomPayload = false };
                qiPacket.payload.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomReservedPacket.First()));
                // These settings take effect on the queued packet: no preamble, with random
                // payload and random reserved payload both enabled.
                qiPacket.PreambleCount = 0; qiPacket.enableRandomPayload = true; qiPacket.enableRandomReservedPayload = true;
                qiPackets.Add(qiPacket);
                
                ObjComm.objTester.ClearPrevTestCase();
                // DefaultReqCode runs between clearing the tester and queuing the packet.
                ObjComm.objTester.DefaultReqCode();
                ObjComm.objTester.LoopPacketwithTimer(repeat: false, ModeFieldValues.Forward, qiPackets);
                ObjComm.StartTestCase_V_1_3(6, CoilType.WPC_Coil, SectionID.NONE, false, false, null);
                // The prompts and the stored capture use the coil type from
                // ModuleHelper.GetCoiltype, while StartTestCase_V_1_3 above is given WPC_Coil.
                ObjComm.Pol_UserInteractions(TestAction.Coil_Cleanup, ModuleHelper.GetCoiltype(), true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove_Coupling, ModuleHelper.GetCoiltype(), true, true);
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, this.AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, ModuleHelper.GetCoiltype()));
            }


            ObjComm.Stop_Service(testCase.TestId, null);
            return iRetVal;
        }
        public bool ValidateTest()
        {
            bool iRetVal = false;

            // Manual mode writes no result and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; the aggregated TestResult is then passed
                    // back to UpdateTestResult.
                    iRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture, for example when the case was not selected, marks the case
                    // INVALID.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return iRetVal;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool iRetVal = false;
            QITestResult tatal_cnt = new QITestResult("TD_8_4_6 : Verify Reserved Packet", 1), packet_timing = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2), packettimingcheck = new QITestResult("TD_8_4_6 : Measure timing of Reserved packet ", 3);
            try
            {
                // Picks a cpp phase through GetMaxPhaseMsgs from the capture helper and message
                // type 0xFF33; null leads to a single INVALID packet_timing.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.cpp, (MsgType)0xFF33);

                if (qIPhaseControl != null)
                {
                    // Matches by enum name containing "Reserved", so any reserved type counts, not
                    // only the one chosen in ExecuteTestcase. A value with no named member prints
                    // as a number and is not matched.
                    List<QIMsg> reserved_pkt = qIPhaseControl.qIMsgs.FindAll(x => x.msgType.ToString().Contains("Reserved"));
                    /* Control error packet validation */
                    QIMsg controlerrorpkt =  ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.cpp,1);

                    if (controlerrorpkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(packet_timing, controlerrorpkt.GlobalPktIndex, controlerrorpkt.dStartTime, controlerrorpkt.dStartTime);/* Mandatory step for updating timing of failures */
                        packet_timing.UpdateTestResult(TestResult.PASS);
                        // Five or more matches give PASS at the first one's position; for example,
                        // 2 matches give FAIL and "Tester sent 2 Reserved packets".
                        if (reserved_pkt.Count >= 5)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(tatal_cnt, reserved_pkt.First().GlobalPktIndex, reserved_pkt.First().dStartTime, reserved_pkt.First().dStartTime);/* Mandatory step for updating timing of failures */
                            tatal_cnt.UpdateTestResult(TestResult.PASS);
                        }
                        else
                            tatal_cnt.UpdateTestResult(TestResult.FAIL);
                        tatal_cnt.UpdateTestDesc("Tester sent " + reserved_pkt.Count + " Reserved packets");

                        // Timing is measured only when at least one reserved packet exists. With
                        // zero, packettimingcheck is INVALID and tatal_cnt has already been set to
                        // FAIL.
                        if (reserved_pkt.Count > 0)
                        {
                            // The first reserved packet must start strictly between control error
                            // start +2 and +8. With the control error at 50, 53 passes and 58
                            // gives INVALID.
                            if (reserved_pkt.First().dStartTime < controlerrorpkt.dStartTime + 8 && reserved_pkt.First().dStartTime > controlerrorpkt.dStartTime + 2)
                                packettimingcheck.UpdateTestResult(TestResult.PASS);
                            else
                                packettimingcheck.UpdateTestResult(TestResult.INVALID);
                            packettimingcheck.UpdateTestDesc("Tester sent Reserved packet at " + ModuleHelper.FormatTime(reserved_pkt.First().dStartTime, Units._Second) + " Limits[ " + ModuleHelper.FormatTime(controlerrorpkt.dStartTime + 2, Units._Second) + "~" + ModuleHelper.FormatTime(controlerrorpkt.dStartTime + 8, Units._Second) + " ]");

                            // All matched reserved packets, not just the first, go to
                            // ValidateConsecutivePacketTiming, which writes to packettimingcheck.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(packettimingcheck, reserved_pkt);

                        }
                        else
                        {
                            packettimingcheck.UpdateTestResult(TestResult.INVALID);
                            packettimingcheck.UpdateTestDesc("Tester failed to send Reserved Packet .");
                        }
                        // All three sub-results are added only when a control error packet was
                        // found.
                        qITest.AddTest(tatal_cnt); qITest.AddTest(packet_timing); qITest.AddTest(packettimingcheck);

                    }
                    else
                    {
                        packet_timing.UpdateTestResult(TestResult.INVALID);
                        packet_timing.UpdateTestDesc("Tester failed to send Control error Packet .");
                        qITest.AddTest(packet_timing);
                    }

                }
                else
                {
                    packet_timing.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Random Reserved Packets packets.");
                    packet_timing.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(packet_timing);
                }
                

            }
            catch (Exception ex)
            {
                // The exception is logged with the test id, false is returned, and sub-results not
                // yet added are dropped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return iRetVal;
        }
        /// <summary>
        /// The second status element and both of its texts use the type chosen in ExecuteTestcase;
        /// the first watches for cpp, and the count 2 equals the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lststatusmsg = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.cpp, false, 1);
            statusMessageElement1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatusmsg.Add(statusMessageElement1);
            StatusMessageElement statusMessageElement2 = new StatusMessageElement(randomReservedPacket.First(), false, 2);
            statusMessageElement2.strReceivedExpData = "Tester sent " + randomReservedPacket.First() + " data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send " + randomReservedPacket.First() + " data packet, please adjust the coil!";
            lststatusmsg.Add(statusMessageElement2);
            StatusMessage objectStatus = new StatusMessage(lststatusmsg, 2);

            return objectStatus;
        }
    }
}
