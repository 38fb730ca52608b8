/*
 * Runs a Qi tester case that queues one packet with data field 0xC4 and a random payload in
 * forward mode, then grades the captured traffic. ExecuteTestcase starts the service, queues the
 * packet and starts the case. It then prompts the user for coil cleanup and coupling removal,
 * waits for the messages described by AddStatusMsgs, and stores the capture in
 * qIvalidationhelpers. ValidateTest() later passes the first stored capture to the two-argument
 * ValidateTest, which fills up to three sub-results: the control error packet, the count and data
 * value of the 0xC4 packets, and when the first 0xC4 packet arrives. Validation reads only what
 * execution stored, so the two must run in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using static QiDataModel.QI_TesterCommCfg;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_013 : QITestCases.iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Filled by ExecuteTestcase with one capture when the case is selected; ValidateTest reads
        /// only element 0, and an empty list makes the whole case INVALID.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_8_4_6_TEST_PTX_CPX_POW_S11_OPT_013()
        {
            // The comm object fetched here drives the tester, the helper routines and message
            // capture for every later step.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool iRetVal = false;


            // The service is started whether or not the case is selected, and Stop_Service at the
            // end is also unconditional; only the packet work between them depends on
            // m_IsSelected.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> qiPackets = new List<QiPacket>();
                // A single packet whose data field is 0xC4; its payload is filled from
                // UpdatePayload(0xC4), and random payload is enabled with no preamble on the same
                // packet.
                QiPacket qiPacket = new QiPacket(5, 0, 0xC4/*data field value*/, 0);
                qiPacket.payload = new List<byte>();
                qiPacket.payload.AddRange(ObjComm.objhelper.UpdatePayload(0xC4));
                qiPacket.PreambleCount = 0; qiPacket.enableRandomPayload = true;
                qiPackets.Add(qiPacket);

                // Tester state from an earlier case is cleared before the packet list is queued
                // without repeat, and both happen before StartTestCase_V_1_3 starts the case.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(repeat: false, ModeFieldValues.Forward, qiPackets);
                ObjComm.StartTestCase_V_1_3(6, CoilType.WPC_Coil, SectionID.NONE, false, false, null);
                // After the case starts, the user is asked for coil cleanup and then, 500 later,
                // for coupling removal.
                ObjComm.Pol_UserInteractions(TestAction.Coil_Cleanup, CoilType.WPC_Coil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove_Coupling, CoilType.WPC_Coil, true, true);
                // Waits for the cpp and 0xC4 messages from AddStatusMsgs, then wraps the updated
                // capture in a helper for ValidateTest.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, this.AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.WPC_Coil));
            }

            ObjComm.Stop_Service(testCase.TestId, null);
            return iRetVal;
        }
        public bool ValidateTest()
        {
            bool iRetVal = false;
            // In manual mode no result is written here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded. The sub-results go into
                    // testCase.TestResultObject, and that object's current TestResult is then
                    // passed back to UpdateTestResult.
                    iRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture, for example when the case was not selected, the whole case
                    // is INVALID.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return iRetVal;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool iRetVal = false;
            // Three numbered sub-results are prepared, but only the ones reached by the checks
            // below are added to qITest.
            QITestResult packetComp = new QITestResult("TD_8_4_6 : Verify Proprietary/16 Packet", 1), packet_timing = new QITestResult("TD_8_4_6 : Verify Control Error Packet", 2), packettimingcheck = new QITestResult("TD_8_4_6 : Measure timing of Proprietary packet ", 3);
            try
            {
                // Finds the cpp phase tied to message type 0xC4; null means it was not found, and
                // only packet_timing is reported, as INVALID.
                QIPhaseControl power_phase_entry = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.cpp, 0, 0, (MsgType)0xC4);
                
                if (power_phase_entry != null)
                {
                    // A cpp packet of that phase, selected with argument 1; its start time anchors
                    // the timing window below.
                    QIMsg controlerrorpkt = ObjComm.objhelper.GetExpectedPacketfromPhase(power_phase_entry, MsgType.cpp,1);

                    if (controlerrorpkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(packet_timing, controlerrorpkt.GlobalPktIndex, controlerrorpkt.dStartTime, controlerrorpkt.dStartTime);/* Mandatory step for updating timing of failures */
                        packet_timing.UpdateTestResult(TestResult.PASS);
                        // Counts the 0xC4 packets in the phase. Five or more give PASS and mark
                        // the first one's position; for example, 4 packets give FAIL and "Tester
                        // sent 4 PROP packets".
                        List<QIMsg> similerPackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(power_phase_entry.qIMsgs, (MsgType)0xC4);
                        if (similerPackets.Count >= 5)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(packetComp, similerPackets.First().GlobalPktIndex, similerPackets.First().dStartTime, similerPackets.First().dStartTime);
                            packetComp.UpdateTestResult(TestResult.PASS);
                        }
                        else
                            packetComp.UpdateTestResult(TestResult.FAIL);
                        packetComp.UpdateTestDesc("Tester sent " + similerPackets.Count + " PROP packets");

                        // msg2 is the 0xC4 packet chosen with argument 1 from the same phase; the
                        // timing window and the data check both use it.
                        QIMsg msg2 = ObjComm.objhelper.GetExpectedPacketfromPhase(power_phase_entry, (MsgType)0xC4, 1);

                        if (msg2 != null)
                        {
                            // Both bounds are strict. With the control error packet at 100, a
                            // start of 105 passes, while 102 or 108 gives INVALID rather than
                            // FAIL.
                            if (msg2.dStartTime < controlerrorpkt.dStartTime + 8 && msg2.dStartTime > controlerrorpkt.dStartTime + 2)
                                packettimingcheck.UpdateTestResult(TestResult.PASS);
                            else
                                packettimingcheck.UpdateTestResult(TestResult.INVALID);
                            packettimingcheck.UpdateTestDesc("Tester sent Proprietary/16 packet at " + ModuleHelper.FormatTime(msg2.dStartTime, Units._Second) + " Limits[ " + ModuleHelper.FormatTime(controlerrorpkt.dStartTime + 2, Units._Second) + "~" + ModuleHelper.FormatTime(controlerrorpkt.dStartTime + 8, Units._Second) + " ]");
                            // All 0xC4 messages of the phase then go to
                            // ValidateConsecutivePacketTiming, which reports into the same
                            // packettimingcheck result.
                            var props = power_phase_entry.qIMsgs.FindAll(x => x.msgType == (MsgType)0xC4);
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(packettimingcheck, props);

                            // This check runs after the count check, so packetComp is updated
                            // again here whenever msg2 exists. A decoded DATA value of 0xC4 gives
                            // PASS with msg2's time, and any other value gives INVALID.
                            QIMsgElement data = ObjComm.objhelper.GetQIdecodedElement(msg2.iMsgElements, MsgDecodedEnum.DATA);
                            if (data.ParamValue == 0xC4)
                            {
                                packetComp.UpdateTestResult(TestResult.PASS);
                                packetComp.UpdateTestDesc("Tester sent " + msg2.msgType + " at " + ModuleHelper.FormatTime(msg2.dStartTime, Units._Second));
                            }

                            else
                            {
                                packetComp.UpdateTestResult(TestResult.INVALID);
                                packetComp.UpdateTestDesc("Tester unable to send Prop 0xC4 data packet");
                            }

                        }
                        else
                        {
                            packettimingcheck.UpdateTestResult(TestResult.INVALID);
                            packettimingcheck.UpdateTestDesc("Tester failed to send Proprietary Packet .");
                        }
                        // All three sub-results are added only on this path; the other branches
                        // add packet_timing alone.
                        qITest.AddTest(packetComp); qITest.AddTest(packet_timing); qITest.AddTest(packettimingcheck);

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
                    packet_timing.UpdateTestDesc("BSUT could not enter into Power transfer phase with 5 Prop 0xC4 packets.");
                    packet_timing.UpdateTestResult(TestResult.INVALID);
                    qITest.AddTest(packet_timing);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged with the test id, sub-results not yet added to qITest
                // are dropped, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return iRetVal;
        }
        /// <summary>
        /// Builds the two messages that waitforvalidMsgs watches for: cpp at position 1 and 0xC4 at
        /// position 2, each with text for the seen and not-yet-seen states. The 2 passed to
        /// StatusMessage equals the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lststatusmsg = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.cpp, false, 1);
            statusMessageElement1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststatusmsg.Add(statusMessageElement1);
            StatusMessageElement statusMessageElement2 = new StatusMessageElement((MsgType)0xC4, false, 2);
            statusMessageElement2.strReceivedExpData = "Tester sent Proprietary/16 data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send Proprietary/16 data packet, please adjust the coil!";
            lststatusmsg.Add(statusMessageElement2);
            StatusMessage objectStatus = new StatusMessage(lststatusmsg, 2);

            return objectStatus;
        }
    }
}
