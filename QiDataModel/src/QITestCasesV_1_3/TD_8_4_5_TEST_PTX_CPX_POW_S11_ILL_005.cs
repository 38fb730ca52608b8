/*
 * Runs one compliance case against the BSUT: the tester loops a single crafted packet, the
 * operator moves the coil on prompt, and the captured traffic is then graded. ExecuteTestcase arms
 * the packet and prompts the operator. It waits on the messages named by AddStatusMsgs and stores
 * the capture as one QIvalidationhelper in qIvalidationhelpers. ValidateTest() hands the first
 * stored capture to the two-argument ValidateTest, which records three sub-results: the Control
 * Error packet, the looped FOD packet's timing and content, and when power was removed afterwards.
 * ExecuteTestcase must therefore run before ValidateTest on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using System.Xml.Linq;
using System.Windows;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or ValidateTest is called, since both read
    /// it without a null check.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_005 : QITestCases.iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Gives access to the hardware control, the message capture and the lookup helpers used
        /// throughout this class.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Starts null but the constructor replaces it with the object returned by
        /// QI_TesterCommCfg.GetTesterCommCfgObject().
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one entry per completed capture; validation only ever reads index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Fills the comm object and an empty capture list so both are usable without a setter
        /// call; testCase stays null until assigned.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_005()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            // Never set to true, so ExecuteTestcase returns false on every path; its real output
            // is the capture stored in qIvalidationhelpers.
            bool bRet = false;
            // Start_Service and Stop_Service bracket the body, so the service is stopped even when
            // the case is not selected.
            ObjComm.Start_Service(testCase.TestId);
            // An unselected case stores no capture, which later makes ValidateTest() record FAIL
            // in automatic mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> objectPackets = new List<QiPacket>();
                // The packet is built from the constructor arguments as given; the second payload
                // byte, 0x39, is the value the validation later expects in the FOD_TSS field of
                // the captured FOD packet.
                QiPacket packet = new QiPacket(5, (byte)0x00, (byte)0x22, (byte)0x00, false, false);
                packet.payload = new List<byte>() { (byte)0x00, (byte)0x39 };
                packet.PreambleCount = 0;
                objectPackets.Add(packet);
                // Clears state left by a previous case before the new packet loop is armed.
                ObjComm.objTester.ClearPrevTestCase();

                
                // The loop is armed before StartTestCase_V_1_3 and before the operator prompts, so
                // the crafted packet is already queued when the case starts.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.REV_CURRENT_MODE, objectPackets);
                ObjComm.StartTestCase_V_1_3((int)csCompliance.PTx51_10W_LOC_Freq, CoilType.PRIMARY_COIL, SectionID.FC_NULL);
                //1.      Pick up the Tester coil and put the coil on top of the BSUT(please make sure the power is turned on). 
                ObjComm.Pol_UserInteractions(TestAction.TESTER_PRIMARY_COIL_ON_TOP_OF_BSUT);
                //Wait for 500ms observe the BSUT, The BSUT Shall not start the power transfer
                ObjComm.WaitFor(500);
                //2.      Remove the Tester coil to get outof range from the BSUT(please make sure the power is turned on)                
                ObjComm.Pol_UserInteractions(TestAction.TESTER_PRIMARY_COIL_AWAY_FROM_BSUT);
                // Passes the three-minute timing parameter and the status list from AddStatusMsgs,
                // which names the Control Error and FOD messages this capture tracks.
                ObjComm.waitforvalidMsgs(Convert.ToInt32(10), ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount,
                    AddStatusMsgs());
                // The capture is stored even if the expected messages never arrived; the
                // validation then reports which step could not be found.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bRet = false;
            // In manual mode nothing is validated and false is returned, leaving the result object
            // untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; the returned flag stays false because the
                    // overload never sets its own flag.
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture, for example because the case was not selected, fails the
                    // whole case.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRet;
        }
        /// <summary>
        /// Builds a chain of lookups where each step needs the one before: the PT phase and its
        /// Control Error packet, then a following phase holding an FOD packet, then the first
        /// PT_CPX_PHASE message after it. When a link is missing, the method either marks the
        /// current sub-result FAIL or falls back to ValidateIllegalPacketsTermination_PT.
        /// Exceptions are logged and swallowed, so qITest may hold only the sub-results added
        /// before the throw.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                QITestResult testPhase1 = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult testPhase2 = new QITestResult("TD_8_4_5 : Verify FOD packet", 2);
                QITestResult testPhase3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                double dPowerXferphaseStartTime = 0;
                // Searches the phase list starting at index 0, with 20 and BPP_MSG passed as
                // given, for the PT phase that holds the Control Error packet.
                QIPhaseControl uut_power_CEphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_Phase, 0, 20, MsgType.BPP_MSG);
                if (uut_power_CEphase != null)
                {
                    QIMsg uut_power_CEphase_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(uut_power_CEphase, MsgType.ControlError);
                    if (uut_power_CEphase_pkt != null)
                    {
                        // Sub-result 1 passes as soon as a Control Error packet exists; its start
                        // time anchors every later window.
                        ModuleHelper.Map_TestResult_Index_Timing(testPhase1, uut_power_CEphase_pkt.GlobalPktIndex, uut_power_CEphase_pkt.dStartTime, uut_power_CEphase_pkt.dStartTime);
                        testPhase1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(testPhase1);
                        // The FOD packet is only looked for in a TPP_NEG_CALIB_PING phase located
                        // relative to the Control Error phase's index.
                        QIPhaseControl uut_power_phases = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TPP_NEG_CALIB_PING_Phase, uut_power_CEphase.index, 1, MsgType.BPP_MSG);
                        if (uut_power_phases != null)
                        {
                            QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(uut_power_phases, MsgType.FODStatus);
                            if (Illegal_pkt != null)
                            {
                                ModuleHelper.Map_TestResult_Index_Timing(testPhase2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                                // Both bounds are strict and measured from the Control Error
                                // start: with the Control Error at 100.0, an FOD packet at 105.0
                                // passes, while one at 102.0 or 108.0 fails.
                                if ((Illegal_pkt.dStartTime < (uut_power_CEphase_pkt.dStartTime + 8.0)) && (Illegal_pkt.dStartTime > (uut_power_CEphase_pkt.dStartTime + 2.0)))
                                    testPhase2.UpdateTestResult(TestResult.PASS);
                                else
                                    testPhase2.UpdateTestResult(TestResult.FAIL);
                                testPhase2.UpdateTestDesc("Tester sent FOD packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.Milli_Seconds) + " Limits[ " + ModuleHelper.FormatTime(uut_power_CEphase_pkt.dStartTime + 2.0, Units.Milli_Seconds) + "~" + ModuleHelper.FormatTime(uut_power_CEphase_pkt.dStartTime + 8.0, Units.Milli_Seconds) + " ]");
                                // Collects every message of the FOD packet's type after the
                                // Control Error and stops at the first PT_CPX_PHASE message; it
                                // reads the instance's first capture, which is the same object as
                                // the parameter when called from ValidateTest().
                                List<QIMsg> qIMsgs = new List<QIMsg>();
                                foreach (QIMsg qIMsg in qIvalidationhelpers[0].qIMsgs)
                                {
                                    if (qIMsg.dStartTime > uut_power_CEphase_pkt.dStartTime)
                                    {
                                        if (qIMsg.msgType == MsgType.PT_CPX_PHASE)
                                        {
                                            break;
                                        }

                                        if (qIMsg.msgType == Illegal_pkt.msgType)
                                        {
                                            qIMsgs.Add(qIMsg);
                                        }
                                    }
                                }
                                // With FOD packets at 105.0, 110.0 and 115.0 before a PT_CPX_PHASE
                                // at 140.0, Illegal_pkt becomes the one at 115.0, so the content
                                // check and the power-removal search start from the final FOD
                                // packet.
                                if (qIMsgs.Count > 0)
                                    Illegal_pkt = qIMsgs.Last();
                                testPhase2.UpdateTestDesc("Tester sent " + qIMsgs.Count + " consecutive FOD/qf packets.");
                                // The consecutive-packet timing check gets the collected list with
                                // 5000 and 3000 as given, and writes into the same sub-result.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(testPhase2, qIMsgs, 5000, 3000);

                                QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(Illegal_pkt.iMsgElements, MsgDecodedEnum.FOD_TSS);
                                // A missing FOD_TSS element makes the null-conditional comparison
                                // false, so the else branch runs and the hex text in its
                                // description comes out empty.
                                if (qIMsgElement?.ParamValue == 0x39)
                                {
                                    testPhase2.UpdateTestResult(TestResult.PASS);
                                    testPhase2.UpdateTestDesc("Tester sent FOD data packet with support data as 0x" + qIMsgElement.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    testPhase2.UpdateTestResult(TestResult.FAIL);
                                    testPhase2.UpdateTestDesc("Tester sent FOD data packet with support data as 0x" + qIMsgElement?.ParamValue.ToString("X"));
                                }
                                qITest.AddTest(testPhase2);
                                // Takes the first PT_CPX_PHASE message after the final FOD packet;
                                // if there is none, sub-result 3 fails.
                                QIMsg uut_power_xfer = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.PT_CPX_PHASE && x.dStartTime > Illegal_pkt.dStartTime);
                                if (uut_power_xfer != null)
                                {
                                    ObjComm.objhelper.GetT_terminate(testPhase3, uut_power_xfer, Illegal_pkt);
                                    // Finds the latest tester Configuration packet before that
                                    // message, scanning up to its iMsgInd.
                                    QIMsg prev_Packet = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, true, MsgType.Configuration,
                                    MsgCategory.TESTER_PKTs, 0, uut_power_xfer.iMsgInd);
                                    // The result is null when no Configuration packet is found; a
                                    // null value compares false below, so no FAIL is added in that
                                    // case.
                                    double? dTerminateTime = uut_power_xfer.dStartTime - prev_Packet?.dStartTime;
                                    // The limit is 60 in dStartTime units: a PT_CPX_PHASE at 150.0
                                    // after a Configuration packet at 80.0 gives 70.0, which
                                    // exceeds it and fails sub-result 3.
                                    double dPacketMinTime = 30 * 2;
                                    if (dTerminateTime > dPacketMinTime)
                                    {
                                        testPhase3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        testPhase3.UpdateTestResult(TestResult.FAIL);
                                    }
                                    qITest.AddTest(testPhase3);
                                }
                                else
                                {
                                    testPhase3.UpdateTestDesc("BSUT didn't removed power signal");
                                    testPhase3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(testPhase3);
                                }
                            }
                            else
                            {
                                // Without an FOD packet, the termination check starts from the
                                // last message of the Control Error phase; Last() throws on an
                                // empty list and the catch below logs it.
                                QIMsg prev_Packet = uut_power_CEphase.qIMsgs.Last();
                                QIPhaseControl test_Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_CPX_Phase, uut_power_CEphase.index, 1, MsgType.BPP_MSG);
                                if (test_Phase3 != null)
                                {
                                    QIMsg uut_Power_Cpx_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(test_Phase3, MsgType.PT_CPX_PHASE);
                                    // The FOD message length from EnumHelper is passed in;
                                    // uut_Power_Cpx_packet can be null if the phase holds no
                                    // PT_CPX_PHASE message.
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testPhase3, prev_Packet, uut_Power_Cpx_packet, EnumHelper.GetMsgLengthfromEnum(MsgType.FODStatus));
                                }
                                else
                                {
                                    testPhase3.UpdateTestDesc("BSUT didn't removed power signal");
                                    testPhase3.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(testPhase3);
                            }
                        }
                        else
                        {
                            // The same fallback is used when no TPP_NEG_CALIB_PING phase follows
                            // the Control Error phase.
                            QIMsg prev_Packet = uut_power_CEphase.qIMsgs.Last();
                            QIPhaseControl test_Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_CPX_Phase, uut_power_CEphase.index, 1, MsgType.BPP_MSG);
                            if (test_Phase3 != null)
                            {
                                QIMsg uut_Power_Cpx_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(test_Phase3, MsgType.PT_CPX_PHASE);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testPhase3, prev_Packet, uut_Power_Cpx_packet, EnumHelper.GetMsgLengthfromEnum(MsgType.FODStatus));
                            }
                            else
                            {
                                testPhase3.UpdateTestDesc("BSUT didn't removed power signal");
                                testPhase3.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(testPhase3);
                        }
                    }
                    else
                    {
                        testPhase1.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        testPhase1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(testPhase1);
                    }
                }
                else
                {
                    // Reached when no PT phase is found at all, so only sub-result 1 is recorded.
                    testPhase1.UpdateTestDesc("Tester unable to send FOD/qf packet,Verify the setup and re run");
                    testPhase1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testPhase1);
                }

            }
            catch (Exception ex)
            {
                // The test id is prefixed to the log entry; the return value stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;
        }
        /// <summary>
        /// Lists the two messages the capture tracks, in order: Control Error first, then FOD. Each
        /// has operator text for the received and not-yet-received states, and the 2 passed to
        /// StatusMessage equals the element count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement coilStatus = new StatusMessageElement(MsgType.ControlError, false, 1);
            coilStatus.strReceivedExpData = "Tester establishes Communication with BSUT.";
            coilStatus.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(coilStatus);
            StatusMessageElement RuntimeCoilStatus = new StatusMessageElement(MsgType.FODStatus, false, 2);
            RuntimeCoilStatus.strReceivedExpData = "Tester sent FOD/qf data packet.";
            RuntimeCoilStatus.strNotreceivedExpData = "Tester yet to send FOD/qf data packet, please adjust the coil!";
            statusMessageElements.Add(RuntimeCoilStatus);
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
