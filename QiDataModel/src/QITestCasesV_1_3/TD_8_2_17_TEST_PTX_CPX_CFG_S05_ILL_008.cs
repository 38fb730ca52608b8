/*
 * Drives the tester to send a configuration packet followed by a received power packet that
 * carries a 0 byte and two value bytes, captures the resulting traffic, and grades the captured
 * sequence. ExecuteTestcase starts the tester service, sends the payload, waits for the messages
 * listed by AddStatusMsgs and stores one capture in qIvalidationhelpers. ValidateTest has to run
 * afterwards, because it reads the first stored capture and passes it to the two-argument
 * overload. That overload locates the phases and packets in the capture and adds up to three sub
 * results under the test case's result object.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as ILL-007, but the illegal packet is a received power packet with mode 0.
    /// </summary>
    class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_008 : QITestCases.iTestCase
    {
        /// <summary>
        /// Communication object used by ExecuteTestcase and by the validation overload; the
        /// constructor fills it, and the setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase, one per selected run; validation reads only index
        /// 0, so captures from later runs of the same instance are never graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Must be assigned before ExecuteTestcase, which always reads TestId and TestResultObject
        /// from it; ValidateTest reads it only outside manual mode.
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
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }

            set
            {
                m_ObjComm = value;
            }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }

            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// The communication object comes from the factory and the capture list starts empty, so
        /// both properties are usable before the framework assigns testCase.
        /// </summary>
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
		
		// TD.8.2.17.TEST.PTX.CPX.CFG.S05.ILL-008

        public bool ExecuteTestcase()
        {
            bool RetVal = false;
            // Paired with the Stop_Service call at the end of the method, so an unselected case
            // only starts and stops the service.
            ObjComm.Start_Service(testCase.TestId,null,false, 95);

            // An unselected case stores no capture, which ValidateTest later reports as an error
            // outside manual mode.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // This list is discarded when the decoder's result is assigned on the next line.
                List<byte> bF_Payload = new List<byte>();
                //Please select the option0 to send RP packet 0
                bF_Payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP,-1);
                // The 0 byte goes in before the two value bytes, so the tester receives the
                // decoded prefix, then 0, then 0x3A, then 0x12.
                bF_Payload.Add((byte)0);
                // 0x3A followed by 0x12 makes the 16 bit value 0x3A12, that is 14866, which the
                // validation compares against.
                bF_Payload.Add(0x3A);
                bF_Payload.Add(0x12);
                // The interaction call shares this line with StartTestCase, so it runs right after
                // the test case is started.
                ObjComm.StartTestCase_V_1_3(17, CoilType.UI80_DR_STD, SectionID.Section_8_2, false,true, bF_Payload, false, -1,true,0, false, false,-1);                ObjComm.Pol_UserInteractions(TestAction.StartAdvance, CoilType.UI80_DR_STD, true, true);
                // A 500 ms pause separates starting the advance interaction from keeping it.
                ObjComm.WaitFor(500,null,false,0,null,false);
                ObjComm.Pol_UserInteractions(TestAction.KeepAdvance, CoilType.UI80_DR_STD, true, true);
                // Waits, with the one-minute timing parameter as the limit, on the configuration
                // and RP messages listed by AddStatusMsgs before the capture on the next line is
                // taken.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay,ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the captured messages with no compliance sub test and the same coil type
                // used to start the run.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.UI80_DR_STD));
            }
            ObjComm.Stop_Service(testCase.TestId,null,false);
            // RetVal is not changed anywhere in this method, so the return value does not reflect
            // the run's outcome.
            return RetVal;
        }

        /// <summary>
        /// Does nothing in manual mode; otherwise it grades the first capture, or marks the whole
        /// case as an error when no capture exists.
        /// </summary>
        public bool ValidateTest()
        {
            bool RetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload returns its own RetVal, which it never sets, so this assignment
                    // always yields false.
                    RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the current aggregate result after the overload has added its sub
                    // tests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase stored nothing, for example when the case was
                    // not selected or was never run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return RetVal;
        }

        /// <summary>
        /// Walks the capture: the CFG_To_WPT phase and its RP packet, then the preceding CFG_To_CNF
        /// phase and its configuration packet, then the power control phase. When any packet or
        /// phase after the first is missing, one error sub result is added and the walk ends there.
        /// </summary>
        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool RetVal = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_17 : Verify RP/0 packet",1);
                QITestResult qITest2 = new QITestResult("TD_8_2_17 : Measure T_terminate",2);
                QITestResult qITest3 = new QITestResult("TD_8_2_17 : Verify Configuration Packet",3);

                //WPT(Tester)->CFG(BSUT) Phase.
                QIPhaseControl qIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFG_To_WPT,0);
                if (qIPhase != null)
                {
                    QIMsg cfg_rp_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.ReceivedPower, 1);

                    if (cfg_rp_pkt != null)
                    {
                        // The mode check runs before the other checks, so qITest1 may already hold
                        // a result that later updates overwrite.
                        ObjComm.objhelper.VerifyRPP(qITest1, cfg_rp_pkt, 0);
                        //CNF(BSUT)->CFG(Tester) Phase.
                        QIPhaseControl qIPhase_cnf = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFG_To_CNF,  qIPhase.index);
                        // The configuration phase is looked up backwards from the RP phase's
                        // index, because the configuration packet comes before the RP packet.
                        if (qIPhase_cnf != null)
                        {
                            QIMsg cfg_pkt2_cnf  = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase_cnf, MsgType.Configuration, 1);
                            if (cfg_pkt2_cnf != null)
                            {
                                // Reads the decoded value element of the RP packet that is
                                // compared against the expected payload below.
                                QIMsgElement qIMsgdecodedEle2 = ObjComm.objhelper.GetQIdecodedElement(cfg_rp_pkt.iMsgElements, MsgDecodedEnum.CMDBTYPE);
                                // 14866 is 0x3A12, the two bytes appended in ExecuteTestcase; the
                                // description prints it in hex so it can be compared with them
                                // directly.
                                if (qIMsgdecodedEle2.ParamValue == 14866)
                                {
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("Tester sent RP data packet with payload as 0x" + qIMsgdecodedEle2.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    // A wrong value points to the tester setup rather than the
                                    // device, so ERROR is used here instead of FAIL.
                                    qITest1.UpdateTestResult(TestResult.ERROR);
                                    qITest1.UpdateTestDesc("Tester sent RP data packet with payload as 0x" + qIMsgdecodedEle2.ParamValue.ToString("X"));
                                }
                                //Store the Timing Results for this test.
                                QIMsg qImsg7 = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, cfg_pkt2_cnf,true, MsgDecodedEnum.TUNEDFREQ);

                                // Sub test 1 records the index and timing of the message found
                                // right after the configuration packet, not those of the
                                // configuration packet itself.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest1, qImsg7.GlobalPktIndex, qImsg7.dStartTime, qImsg7.dStopTime);

                                // The received power packet has to come right after the
                                // configuration packet, otherwise the capture does not show the
                                // intended sequence.
                                if (qImsg7.msgType == cfg_rp_pkt.msgType)
                                {
                                    // When the order is right, PASS is set again only for the
                                    // expected value, so a wrong value keeps the ERROR set above.
                                    if (qIMsgdecodedEle2.ParamValue == 14866)
                                        qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("RP packet is sent next immediate to CFG packet");
                                    qITest.AddTest(qITest1);
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.ERROR);
                                    qITest1.UpdateTestDesc("RP packet is not sent next immediate to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITest1);
                                }

                                // The power control phase lookup starts at the RP phase's index,
                                // so a phase from earlier in the capture is not used.
                                QIPhaseControl qIPhase_PMC = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PMC, qIPhase.index);
                                QIMsg detach_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase_PMC, MsgType.EndPowerTransfer, 1);
                                if (detach_pkt != null)
                                {
                                    // T_terminate is measured from the received power packet to
                                    // the end power transfer packet.
                                    ObjComm.objhelper.GetT_terminate(qITest2, detach_pkt, cfg_rp_pkt);
                                    qITest.AddTest(qITest2);
                                }
                                else
                                {
                                    // Without a power control phase after the illegal packet, or
                                    // without its end power transfer packet, the device is taken to
                                    // have not detached within the limit.
                                    qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITest2.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITest2);
                                }
                                // Runs after sub tests 1 and 2 on this path whatever their
                                // results, so all three sub results are added here.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITest3, cfg_pkt2_cnf, -1, -1, 0, -1);
                                qITest.AddTest(qITest3);
                            }
                            else
                            {
                                // Only sub result 3 is added on this path; qITest1 already holds
                                // the VerifyRPP outcome but is not added.
                                qITest3.UpdateTestResult(TestResult.ERROR);
                                qITest3.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qITest3);
                            }
                        }
                        else
                        {
                            // Without a configuration phase before the RP phase, the configuration
                            // packet cannot be looked up, so the case stops with this error.
                            qITest3.UpdateTestResult(TestResult.ERROR);
                            qITest3.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITest3);
                        }
                    }
                    else
                    {
                        // Without the RP packet no later lookups run, so this is the only sub
                        // result added.
                        qITest1.UpdateTestResult(TestResult.ERROR);
                        qITest1.UpdateTestDesc("Tester unable to send RP/0 packet");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // The fallback uses the length of the RP message type for the negative
                    // termination check.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ReceivedPower));
                    // Reached when the CFG_To_WPT phase is missing; the negative termination check
                    // fills sub test 1 alone.
                    qITest.AddTest(qITest1);
                }
            }
            catch (Exception ex)
            {
                // Only logged; whatever sub tests were added before the exception are kept.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + "--> ValidateTest()" + ex);
            }
            // Always false here; callers read the outcome from qITest instead.
            return RetVal;
        }

        /// <summary>
        /// Lists the two messages, numbered 1 for configuration and 2 for RP, that waitforvalidMsgs
        /// waits on, each with text for when it has been received and for when it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>
            {
                new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.TUNEDFREQ)
                {
                    strReceivedExpData = "Tester sent Configuration packet.",
                    strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!"
                },
                new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.TUNEDFREQ)
                {
                    strReceivedExpData = "Tester sent RP data packet.",
                    strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!"
                }
            };
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
