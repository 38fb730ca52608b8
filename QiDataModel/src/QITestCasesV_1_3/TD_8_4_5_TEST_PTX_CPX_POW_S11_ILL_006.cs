/*
 * Drives one compliance case: the tester loops a single crafted packet at the BSUT, the operator
 * moves the coil on prompt, and the captured traffic is graded. ExecuteTestcase arms the packet,
 * waits on the messages named by AddStatusMsgs, and stores the capture in qIvalidationhelpers.
 * ValidateTest() passes the first stored capture to the two-argument ValidateTest. That overload
 * records three sub-results: the Control Error packet, the looped Configuration packets and their
 * timing, and the time until power is removed. ExecuteTestcase must run first on the same
 * instance, and testCase must be set before either call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using System.Windows;

namespace QiDataModel.QITestCasesV_1_3
{
    /* TD 8.4.5 Control_Error Packet Field Settings and CFG Illegally Employed
        * 
        *  
        * Test Purpose:                            To test that the BSUT is responding adequately when the Control_Error packet is used incorrectly.        
        * Test Method:                             Manual Mode
        * 1.	Connect the BSUT to an energy source and pick up the tester coil on top of the BSUT
        * 2.	Turn on the energy source
        * 3.	Start the test
        * Pass / Fail Criteria:                        The BSUT shall disconnect from the energy source within 1 minute after the CFG packet was sent.
        *                                                The time between the two consecutive data packets Control_Error and CFG shall be greater or equal to TInitialCEPDelay and less or equal to Max (TInitialCEPDelay , 2000).*/
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_006 : QITestCases.iTestCase
    {
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, since both read it without
        /// a null check.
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
        /// <summary>
        /// The list is filled by ExecuteTestcase and only its first entry is read during
        /// validation.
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
        /// Takes the comm object from QI_TesterCommCfg.GetTesterCommCfgObject() and creates an
        /// empty capture list, so a validation run without a capture reaches the Count check
        /// instead of a null list.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            // Never set to true, so ExecuteTestcase returns false on every path.
            bool bRet = false;
            ObjComm.Start_Service(testCase.TestId);
            // When the case is not selected, nothing is captured and only the service start and
            // stop run.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> objectPackets = new List<QiPacket>();
                // The packet is built from the constructor arguments as given, with a five-byte
                // payload; the validation checks only the type and timing of captured packets, not
                // this payload.
                QiPacket packet = new QiPacket(5, (byte)0x00, (byte)0x51, (byte)0x00, false, false);
                packet.payload = new List<byte>() { (byte)0x0A, (byte)0x00, (byte)0x00, (byte)0x24, (byte)0x00 };
                packet.PreambleCount = 0;
                objectPackets.Add(packet);
                // Clears state from a previous case before the loop is armed with the new packet
                // list.
                ObjComm.objTester.ClearPrevTestCase();
             
                
                // Armed before StartTestCase_V_1_3 and before the operator prompts, so the crafted
                // packet is already queued when the case starts.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.REV_CURRENT_MODE, objectPackets);
                ObjComm.StartTestCase_V_1_3((int)csCompliance.PTx51_10W_LOC_Freq, CoilType.PRIMARY_COIL, SectionID.FC_NULL);
                //1.      Pick up the Tester coil and put the coil on top of the BSUT(please make sure the power is turned on). 
                ObjComm.Pol_UserInteractions(TestAction.TESTER_PRIMARY_COIL_ON_TOP_OF_BSUT);
                //Wait for 500ms observe the BSUT, The BSUT Shall not start the power transfer
                ObjComm.WaitFor(500);
                //2.      Remove the Tester coil to get outof range from the BSUT(please make sure the power is turned on)                
                ObjComm.Pol_UserInteractions(TestAction.TESTER_PRIMARY_COIL_AWAY_FROM_BSUT);
                // Uses the three-minute timing parameter together with the status list from
                // AddStatusMsgs, which names the Control Error and Configuration messages tracked
                // during the capture.
                ObjComm.waitforvalidMsgs(Convert.ToInt32(10), ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount,
                    AddStatusMsgs());
                // The capture is stored whether or not all expected messages arrived; the
                // validation reports the first missing step.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bRet;
        }
        public bool ValidateTest()
        {
            bool bRet = false;
            // Manual mode skips grading entirely and returns false without touching the result
            // object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; the overload's flag is never set, so false
                    // is returned.
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no stored capture, the whole case fails with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRet;
        }
        /// <summary>
        /// Grades one capture by chaining lookups. It finds the PT phase and its Control Error
        /// packet, then an ID_CFG phase with a Configuration packet, then the first PT_CPX_PHASE
        /// message after the last such packet. A missing link either marks the current sub-result
        /// FAIL or falls back to ValidateIllegalPacketsTermination_PT. Any exception is logged and
        /// swallowed, so qITest may hold only the sub-results added before it.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                QITestResult testPhase1 = new QITestResult("TD_8_4_5 : Verify Control error packet", 1);
                QITestResult testPhase2 = new QITestResult("TD_8_4_5 : Verify Configuration packet", 2);
                QITestResult testPhase3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                double dPowerXferphaseStartTime = 0;
                // The phase search starts at index 0 with 20 and BPP_MSG passed as given.
                QIPhaseControl uut_power_CEphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_Phase, 0, 20, MsgType.BPP_MSG);
                if (uut_power_CEphase != null)
                {
                    QIMsg uut_power_CEphase_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(uut_power_CEphase, MsgType.ControlError);
                    if (uut_power_CEphase_pkt != null)
                    {
                        // Sub-result 1 passes once a Control Error packet exists; its start time
                        // is the reference for the Configuration window.
                        ModuleHelper.Map_TestResult_Index_Timing(testPhase1, uut_power_CEphase_pkt.GlobalPktIndex, uut_power_CEphase_pkt.dStartTime, uut_power_CEphase_pkt.dStartTime);
                        testPhase1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(testPhase1);
                        // The Configuration packet is only searched for in an ID_CFG phase located
                        // relative to the Control Error phase's index.
                        QIPhaseControl uut_power_phases = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID_CFG_Phase, uut_power_CEphase.index, 1, MsgType.BPP_MSG);
                        if (uut_power_phases != null)
                        {
                            QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(uut_power_phases, MsgType.Configuration);
                            if (Illegal_pkt != null)
                            {
                                ModuleHelper.Map_TestResult_Index_Timing(testPhase2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                                // Both bounds are strict: with the Control Error at 40.0, a
                                // Configuration packet at 46.5 passes, but one at 42.0 or 48.0
                                // fails.
                                if ((Illegal_pkt.dStartTime < (uut_power_CEphase_pkt.dStartTime + 8.0)) && (Illegal_pkt.dStartTime > (uut_power_CEphase_pkt.dStartTime + 2.0)))
                                    testPhase2.UpdateTestResult(TestResult.PASS);
                                else
                                    testPhase2.UpdateTestResult(TestResult.FAIL);
                                testPhase2.UpdateTestDesc("Tester sent Configuration packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.Milli_Seconds) + " Limits[ " + ModuleHelper.FormatTime(uut_power_CEphase_pkt.dStartTime + 2.0, Units.Milli_Seconds) + "~" + ModuleHelper.FormatTime(uut_power_CEphase_pkt.dStartTime + 8.0, Units.Milli_Seconds) + " ]");
                                // Gathers every message of the Configuration packet's type after
                                // the Control Error and stops at the first PT_CPX_PHASE message;
                                // it reads the instance's first capture, which equals the
                                // parameter when called from ValidateTest().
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
                                // With Configuration packets at 45.0, 50.0 and 55.0 before a
                                // PT_CPX_PHASE at 90.0, three are counted and Illegal_pkt becomes
                                // the one at 55.0.
                                if (qIMsgs.Count > 0)
                                    Illegal_pkt = qIMsgs.Last();
                                testPhase2.UpdateTestDesc("Tester sent " + qIMsgs.Count + " consecutive CFG packets.");
                                // Checks spacing of the collected packets with 5000 and 3000 as
                                // given; unlike an FOD content check, nothing later in this branch
                                // sets sub-result 2 again.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(testPhase2, qIMsgs, 5000, 3000);
                                qITest.AddTest(testPhase2);
                                // Takes the first PT_CPX_PHASE message after the last
                                // Configuration packet; none fails sub-result 3.
                                QIMsg uut_power_xfer = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.PT_CPX_PHASE && x.dStartTime > Illegal_pkt.dStartTime);
                                if (uut_power_xfer != null)
                                {
                                    ObjComm.objhelper.GetT_terminate(testPhase3, uut_power_xfer, Illegal_pkt);
                                    // Finds the latest tester Configuration packet before that
                                    // message, scanning up to its iMsgInd.
                                    QIMsg prev_Packet = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, true, MsgType.Configuration,
                                    MsgCategory.TESTER_PKTs, 0, uut_power_xfer.iMsgInd);
                                    // Null when no such packet is found, and a null value compares
                                    // false below, so no FAIL is added.
                                    double? dTerminateTime = uut_power_xfer.dStartTime - prev_Packet?.dStartTime;
                                    // The limit is 60 in dStartTime units: a Configuration packet
                                    // at 55.0 and a PT_CPX_PHASE at 130.0 differ by 75.0 and fail
                                    // sub-result 3.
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
                                // This fallback starts from the last message of the ID_CFG phase
                                // that had no Configuration packet; the branch at 425 uses the
                                // Control Error phase instead, and Last() throws on an empty list,
                                // which the catch logs.
                                QIMsg prev_Packet = uut_power_phases.qIMsgs.Last();
                                QIPhaseControl test_Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_CPX_Phase, uut_power_CEphase.index, 1, MsgType.BPP_MSG);
                                if (test_Phase3 != null)
                                {
                                    QIMsg uut_Power_Cpx_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(test_Phase3, MsgType.PT_CPX_PHASE);
                                    // The message length passed in comes from SpecificRequest; the
                                    // PT_CPX_PHASE packet may be null if the phase lacks one.
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testPhase3, prev_Packet, uut_Power_Cpx_packet, EnumHelper.GetMsgLengthfromEnum(MsgType.SpecificRequest));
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
                            // Used when no ID_CFG phase follows the Control Error phase; the
                            // termination check starts from the Control Error phase's last
                            // message.
                            QIMsg prev_Packet = uut_power_CEphase.qIMsgs.Last();
                            QIPhaseControl test_Phase3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PT_CPX_Phase, uut_power_CEphase.index, 1, MsgType.BPP_MSG);
                            if (test_Phase3 != null)
                            {
                                QIMsg uut_Power_Cpx_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(test_Phase3, MsgType.PT_CPX_PHASE);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(testPhase3, prev_Packet, uut_Power_Cpx_packet, EnumHelper.GetMsgLengthfromEnum(MsgType.SpecificRequest));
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
                    // Reached when no PT phase is found, so only sub-result 1 is recorded.
                    testPhase1.UpdateTestDesc("BSUT could not enter into power transfer with CFG packet,Verify the setup and re run");
                    testPhase1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testPhase1);
                }
            }
            catch (Exception ex)
            {
                // The test id is prefixed to the logged exception; the return value stays false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Lists the two tracked messages in order: Control Error first, then Configuration. Each
        /// carries operator text for the received and not-yet-received states, and the 2 given to
        /// StatusMessage equals the element count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement coilStatus = new StatusMessageElement(MsgType.ControlError, false, 1);
            coilStatus.strReceivedExpData = "Tester establishes Communication with BSUT.";
            coilStatus.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(coilStatus);
            StatusMessageElement RuntimeCoilStatus = new StatusMessageElement(MsgType.Configuration, false, 2);
            RuntimeCoilStatus.strReceivedExpData = "Tester sent CFG data packet.";
            RuntimeCoilStatus.strNotreceivedExpData = "Tester yet to send CFG data packet, please adjust the coil!";
            statusMessageElements.Add(RuntimeCoilStatus);
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
