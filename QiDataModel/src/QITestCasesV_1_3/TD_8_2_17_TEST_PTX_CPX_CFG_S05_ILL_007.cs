/*
 * Drives one base-station test that feeds an illegal WPID/lo payload to the tester, records the
 * packet traffic that follows, and grades it afterwards. ExecuteTestcase starts the tester service
 * and runs the scripted coil interactions. It then waits for the configuration and WPID/lo packets
 * listed by AddStatusMsgs and stores the captured messages as a QIvalidationhelper. ValidateTest
 * later grades the first stored helper in three sub-results: the WPID/lo packet contents and
 * ordering, the T_terminate measurement, and the configuration packet check. ExecuteTestcase has
 * to run first, because ValidateTest reads only what that run appended to qIvalidationhelpers.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_007 : QITestCases.iTestCase
    {
        /// <summary>
        /// Shared tester communication object; every service, capture and helper call in this class
        /// goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captured runs: ExecuteTestcase appends at most one per call, and ValidateTest reads only
        /// index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_007()
        {
            // The list starts empty, so ValidateTest reports ERROR if no capture is ever added.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
		
		// TD.8.2.17.TEST.PTX.CPX.CFG.S05.ILL-007

        public bool ExecuteTestcase()
        {
            bool RetVal = false;
            // The service is started on every call, selected or not, and is stopped at the end on
            // the same path; an exception escaping in between would skip the stop.
            ObjComm.Start_Service(testCase.TestId,null,false, 95);

            // An unselected test case sends no traffic and adds no capture.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> bF_Payload =new List<byte>();
                // The illegal WPID/lo payload bytes come from this enum entry and are handed to
                // StartTestCase_V_1_3 below.
                bF_Payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_LO,-1);
                // Starts test 17 of section 8.2 on the UI80_DR_STD coil with that payload.
                ObjComm.StartTestCase_V_1_3(17, CoilType.UI80_DR_STD, SectionID.Section_8_2, false,true, bF_Payload,false,-1,true,0, false, false,-1);
                ObjComm.Pol_UserInteractions(TestAction.StartAdvance, CoilType.UI80_DR_STD,true, true);
                // A fixed pause of 500 separates the StartAdvance and KeepAdvance interactions.
                ObjComm.WaitFor(500,null,false,0,null,false);
                ObjComm.Pol_UserInteractions(TestAction.KeepAdvance, CoilType.UI80_DR_STD, true, true);
                // Waits for the two expected packets described by AddStatusMsgs. It passes 10, the
                // one-minute timing parameter and the firmware update count as limits.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay,ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the messages from Getupdatedmsgs with no compliance subtest and the coil
                // type, forming the capture that ValidateTest reads.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.UI80_DR_STD));
            }
            ObjComm.Stop_Service(testCase.TestId,null,false);
            return RetVal;
        }

        public bool ValidateTest()
        {
            bool RetVal = false;
            // In manual mode no grading is done, and false is returned without touching the result
            // object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded. Its sub-results are added to the test's
                    // own result object, whose current result is then passed back through
                    // UpdateTestResult.
                    RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no capture was stored, so the test is marked ERROR with
                    // a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return RetVal;
        }
        
        public Boolean ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool RetVal = false;
            try
            {
                // The three sub-results are numbered 1 to 3 and are added to qITest only in the
                // branches below; a path that does not add one leaves it out of the report.
                QITestResult qITest1 = new QITestResult("TD_8_2_17 : Verify WPID/lo packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_17 : Measure T_terminate", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_17 : Verify Configuration Packet", 3);

                //WPT(Tester)->CFG(BSUT) Phase.
                QIPhaseControl qIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.WPT_To_CFG, 0);
                // If there is no tester-to-configuration phase, the else branch hands the whole
                // capture to ValidateIllegalPacketsTermination_Neg with the WPID/lo message
                // length.
                if (qIPhase != null)
                {
                    // The first WirelessPowerIDPacketLSB in that phase is the packet under test.
                    // Its start time and decoded fields feed the description and T_terminate.
                    QIMsg cfg_musg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase, MsgType.WirelessPowerIDPacketLSB, 1);                    
                    if (cfg_musg != null)
                    {
                        //CNF(BSUT)->CFG(Tester) Phase.
                        QIPhaseControl qIPhase_cnf = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFG_To_CNF, qIPhase.index);
                        // The configuration phase is found with GetPreviousQIPhase, relative to
                        // qIPhase.index.
                        if (qIPhase_cnf != null)
                        {
                            QIMsg cfg_pkt2_cnf = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase_cnf, MsgType.Configuration, 1);
                            if (cfg_pkt2_cnf != null)
                            {
                                // WPID and its CRC are decoded from the WPID/lo packet's elements,
                                // not from the configuration packet.
                                QIMsgElement qIMsgdecodedEle2 = ObjComm.objhelper.GetQIdecodedElement(cfg_musg.iMsgElements, MsgDecodedEnum.WPID);
                                QIMsgElement qIMsgdecodedEle3 = ObjComm.objhelper.GetQIdecodedElement(cfg_musg.iMsgElements, MsgDecodedEnum.WPID_CRC);
                                // PASS needs both decoded values to equal the fixed expected pair;
                                // a mismatch in either gives ERROR. Both branches record the
                                // observed values and the packet start time.
                                if (qIMsgdecodedEle2.ParamValue == 2330273 && qIMsgdecodedEle3.ParamValue == 21446)
                                {
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("Tester sent WPID data packet is " + qIMsgdecodedEle2.ParamValue.ToString() + " at " +  ModuleHelper.FormatTime(cfg_musg.dStartTime, Units.MILLI));
                                    qITest1.UpdateTestDesc("Tester sent WPID packet With CRC value " + qIMsgdecodedEle3.ParamValue.ToString());
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.ERROR);
                                    qITest1.UpdateTestDesc("Tester sent WPID data packet is " + qIMsgdecodedEle2.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(cfg_musg.dStartTime, Units.MILLI));
                                    qITest1.UpdateTestDesc("Tester sent WPID packet With CRC value " + qIMsgdecodedEle3.ParamValue.ToString());
                                }
                                //Store the Timing Results for this test.
                                QIMsg qImsg7 = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, cfg_pkt2_cnf,true, MsgDecodedEnum.TUNEDFREQ);
                                // The timing attached to sub-result 1 comes from the message that
                                // GetImmediateQImsg returns relative to the configuration packet,
                                // not from the WPID/lo packet itself.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest1, qImsg7.GlobalPktIndex, qImsg7.dStartTime, qImsg7.dStopTime);

                                // Sub-result 1 is added to qITest here in both branches. A
                                // non-WPID/lo adjacent message overwrites an earlier PASS with
                                // ERROR. A matching one re-sets PASS only if the decoded values
                                // matched, so an earlier ERROR stays.
                                if (qImsg7.msgType == cfg_musg.msgType)
                                {
                                    if (qIMsgdecodedEle2.ParamValue == 2330273 && qIMsgdecodedEle3.ParamValue == 21446)
                                        qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("WPID packet is sent next immediate to CFG packet");
                                    qITest.AddTest(qITest1);
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.ERROR);
                                    qITest1.UpdateTestDesc("WPID packet is not sent next immediate to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITest1);
                                }

                                // The power-transfer phase is looked up from the WPT_To_CFG phase
                                // index. Its first EndPowerTransfer packet is taken as the detach
                                // event.
                                QIPhaseControl qIPhase_PMC = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PMC, qIPhase.index);
                                if (qIPhase_PMC != null)
                                {
                                    QIMsg detach_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhase_PMC, MsgType.EndPowerTransfer, 1);
                                    // GetT_terminate fills sub-result 2 from the EndPowerTransfer
                                    // and WPID/lo packets.
                                    ObjComm.objhelper.GetT_terminate(qITest2, detach_pkt, cfg_musg);
                                    qITest.AddTest(qITest2);
                                }
                                else
                                {
                                    // A missing PMC phase is graded FAIL, unlike the ERROR used
                                    // for setup problems elsewhere.
                                    qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITest2.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITest2);
                                }
                                // The configuration packet check runs whatever the outcomes of
                                // sub-results 1 and 2.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITest3, cfg_pkt2_cnf, -1, -1, 0, -1);
                                qITest.AddTest(qITest3);
                            }
                            else
                            {
                                // When the configuration packet or phase is missing, only
                                // sub-result 3 is reported, as ERROR; sub-results 1 and 2 are
                                // never added.
                                qITest3.UpdateTestResult(TestResult.ERROR);
                                qITest3.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qITest3);
                            }
                        }
                        else
                        {
                            qITest3.UpdateTestResult(TestResult.ERROR);
                            qITest3.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITest3);
                        }
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.ERROR);
                        qITest1.UpdateTestDesc("Tester unable to send WPID/lo packet");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // Only sub-result 1 is reported on this path.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.WirelessPowerIDPacketLSB));
                    qITest.AddTest(qITest1);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id. Sub-results already added to qITest
                // stay, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return RetVal;
        }

        public StatusMessage AddStatusMsgs()
        {
            // Order values 1 and 2 list the configuration packet before the WPID/lo packet. Both
            // elements are keyed on TUNEDFREQ and carry operator prompts for the received and
            // not-yet-received states.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>
            {
                new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.TUNEDFREQ)
                {
                    strReceivedExpData = "Tester sent Configuration packet.",
                    strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!"
                },
                new StatusMessageElement(MsgType.WirelessPowerIDPacketLSB, false, 2, MsgDecodedEnum.TUNEDFREQ)
                {
                    strReceivedExpData = "Tester sent WPID/lo data packet.",
                    strNotreceivedExpData = "Tester yet to send WPID/lo data packet, please adjust the coil!"
                }
            };
            // The second argument is 2, the same as the number of elements built above.
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
