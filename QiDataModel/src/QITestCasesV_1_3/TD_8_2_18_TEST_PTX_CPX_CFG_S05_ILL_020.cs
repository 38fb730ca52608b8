/*
 * Runs and judges the TD_8_2_18 case in which the tester is set up with Illegal_WPID_HI data and
 * the unit under test is expected to end power transfer. ExecuteTestcase drives the tester through
 * the QI_TesterCommCfg object and appends the captured messages as a QIvalidationhelper to
 * qIvalidationhelpers. ValidateTest() passes the first stored capture to the two-argument
 * ValidateTest, which checks the NEGOTIATIONS packet's WPID and CRC, its order after the
 * configuration packet, T_terminate and the configuration packet. Validation depends on a prior
 * execute; an empty capture list only gives NA.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_020: QiDataModel.QITestCases.iTestCase
    {
        //Test case details object for this test case, updated from Scope configuration panel
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Has to be set before ExecuteTestcase or ValidateTest, both of which read its TestId and
        /// TestResultObject.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One capture is appended per selected run; only the first one is ever validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set
            {
                testObj = value;
            }
        }
        /// <summary>
        /// Tester Communication object for this test case, updated from Scope configuration panel
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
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
        /// Uses the object from GetTesterCommCfgObject(false) and an empty capture list, so
        /// validating before any run marks the case NA.
        /// </summary>
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_020()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service run even for an unselected test case, which then captures
        /// nothing.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            ObjComm.Start_Service(testCase.TestId, null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> DataArr = new List<byte>();

                // The bytes EnumDecodeV_1_3 returns for Illegal_WPID_HI replace the empty list and
                // are handed to StartTestCase_V_1_3.
                DataArr = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_HI);

                // CoilType.EPP057 is repeated in the user interactions and the QIvalidationhelper,
                // so all of them must change together.
                ObjComm.StartTestCase_V_1_3(18, CoilType.EPP057, SectionID.Eight, false, true, DataArr, false, -1, true, 0, false, false);
                // The load is removed, WaitFor(500) pauses, and the load is put back before the
                // wait for messages begins.
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.QIPPSetUnLoad, CoilType.EPP057);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.QIPPSetLoad, CoilType.EPP057);

                // Waits for the PRM and NEGOTIATIONS packets described by AddStatusMsgs, with 10,
                // the one-minute delay and iFWmsupdateCount.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the messages from Getupdatedmsgs, tagged with ComplianceSubtestEnum.NONE
                // and the coil, for ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.EPP057));
            }

            ObjComm.Stop_Service(testCase.TestId, null, false);
            return bRet;
        }

        /// <summary>
        /// In manual mode the result is left as is and false is returned; otherwise the first
        /// capture is validated, or the case is NA when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current TestResult after the sub-results were
                    // added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            return bRet;
        }
        /// <summary>
        /// Validates TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_020 with help of the captured messages from QIvalidationhelper
        /// </summary>
        /// <param name="qITest">test case result object</param>
        /// <param name="qIvalidationhelper">Captured qi messages from COMstopped to COMstopped</param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                // Sub-results numbered 1 to 3; each branch adds only those it reaches.
                QITestResult PacketValidation = new QITestResult("TD_8_2_18 : Verify WPID/hi packet", 1);
                QITestResult TermTimeMeasure = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult Configuration = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);

                // Searches from index 0 for a SubscriptionExchnage phase; without one, the
                // negative check at the end is used.
                QIPhaseControl PrixyPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SubscriptionExchnage, 0, 1, MsgType.PROXIMITY);
                if (PrixyPhase != null)
                {
                    // The packet sought in this phase is of type NEGOTIATIONS, and the WPID fields
                    // are decoded from it.
                    QIMsg PingPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(PrixyPhase, MsgType.NEGOTIATIONS, 1);
                    if (PingPkt != null)
                    {
                        // CFGPhase is the Ping_Phase before this phase's index, and its first PRM
                        // packet is the configuration packet.
                        QIPhaseControl CFGPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, PrixyPhase.index);
                        if (CFGPhase != null)
                        {
                            QIMsg CfgPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase, MsgType.PRM, 1);
                            if (CfgPkt != null)
                            {
                                QIMsgElement WPID = ObjComm.objhelper.GetQIdecodedElement(PingPkt.iMsgElements, MsgDecodedEnum.WPID);
                                QIMsgElement CRC1 = ObjComm.objhelper.GetQIdecodedElement(PingPkt.iMsgElements, MsgDecodedEnum.WPID_CRC);
                                // Both decoded ParamValues must match exactly, WPID 2330273 and
                                // CRC 21446; a mismatch in either gives NA, and both values are
                                // written into the description in each case.
                                if (WPID.ParamValue == 2330273 && CRC1.ParamValue == 21446)
                                {
                                    PacketValidation.UpdateTestResult(TestResult.PASS);
                                    PacketValidation.UpdateTestDesc("Tester sent WPID data packet is " + WPID.ParamValue + " at " + ModuleHelper.FormatTime(PingPkt.dStartTime));
                                    PacketValidation.UpdateTestDesc("Tester sent WPID packet With CRC value " + CRC1.ParamValue);
                                }
                                else
                                {
                                    PacketValidation.UpdateTestResult(TestResult.NA);
                                    PacketValidation.UpdateTestDesc("Tester sent WPID data packet is " + WPID.ParamValue + " at " + ModuleHelper.FormatTime(PingPkt.dStartTime));
                                    PacketValidation.UpdateTestDesc( "Tester sent WPID packet With CRC value " + CRC1.ParamValue);
                                }
                                // The message GetImmediateQImsg returns for the CFG packet gives
                                // PacketValidation its index and timing; a message type equal to
                                // the NEGOTIATIONS packet's means it followed the CFG directly.
                                QIMsg CfgPkt2 = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, CfgPkt, true);
                                ModuleHelper.Map_TestResult_Index_Timing(PacketValidation, CfgPkt2.GlobalPktIndex, CfgPkt2.dStartTime, CfgPkt2.dStopTime);
                                if (CfgPkt2.msgType == PingPkt.msgType)
                                {
                                    PacketValidation.UpdateTestResult(TestResult.PASS);
                                    PacketValidation.UpdateTestDesc("WPID packet is sent next after to CFG packet");
                                    qITest.AddTest(PacketValidation);
                                }
                                else
                                {
                                    PacketValidation.UpdateTestResult(TestResult.NA);
                                    PacketValidation.UpdateTestDesc("WPID packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(PacketValidation);
                                }
                                // Termination phase searched from this phase's index; its
                                // EndPowerTransfer packet and the NEGOTIATIONS packet go to
                                // GetT_terminate, which fills TermTimeMeasure.
                                QIPhaseControl TermPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, PrixyPhase.index, 1, MsgType.PROXIMITY);
                                if (TermPhase != null)
                                {
                                    QIMsg detachCmd = ObjComm.objhelper.GetExpectedPacketfromPhase(TermPhase, MsgType.EndPowerTransfer, 1);
                                    ObjComm.objhelper.GetT_terminate(TermTimeMeasure, detachCmd, PingPkt);
                                    qITest.AddTest(TermTimeMeasure);
                                }
                                else
                                {
                                    // No termination phase found, so T_terminate is FAIL with a
                                    // fixed text.
                                    TermTimeMeasure.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    TermTimeMeasure.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(TermTimeMeasure);
                                }
                                // The configuration packet is checked whatever the earlier results
                                // were.
                                ObjComm.objhelper.VerifyConfigurationPacket(Configuration, CfgPkt);
                                qITest.AddTest(Configuration);
                            }
                            else
                            {
                                // Missing CFG packet or phase: Configuration alone is added; the
                                // other two sub-results are not.
                                Configuration.UpdateTestResult(TestResult.NA);
                                Configuration.UpdateTestDesc("Tester unable to send CFG packet , verify the set up and rerun.");
                                qITest.AddTest(Configuration);
                            }
                        }
                        else
                        {
                            Configuration.UpdateTestResult(TestResult.NA);
                            Configuration.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(Configuration);
                        }
                    }
                    else
                    {
                        // A subscription phase without a NEGOTIATIONS packet makes the packet
                        // check NA.
                        PacketValidation.UpdateTestResult(TestResult.NA);
                        PacketValidation.UpdateTestDesc("Tester unable to send WPID/hi data packet");
                        qITest.AddTest(PacketValidation);
                    }
                }
                else
                {
                    // Without a subscription-exchange phase, ValidateIllegalPacketsTermination_Neg
                    // decides, given the NEGOTIATIONS message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(PacketValidation, qIvalidationhelper, MsgType.NEGOTIATIONS.GetMsgLengthfromEnum());
                    qITest.AddTest(PacketValidation);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged with the test id; sub-results added before remain in
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Builds the two packets ExecuteTestcase waits for, PRM numbered 1 and NEGOTIATIONS
        /// numbered 2, both keyed on PID, each with a received and a not-yet-received text, inside
        /// a StatusMessage with 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgs = new List<StatusMessageElement>();
            StatusMessageElement msgpartxFSK = new StatusMessageElement(TeldeVio.MsgType.PRM, false, 1, MsgDecodedEnum.PID);
            msgpartxFSK.strReceivedExpData = "Tester sent Configuration packet.";
            msgpartxFSK.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            msgs.Add(msgpartxFSK);
            StatusMessageElement msgpartxFSK1 = new StatusMessageElement(TeldeVio.MsgType.NEGOTIATIONS, false, 2, MsgDecodedEnum.PID);
            msgpartxFSK1.strReceivedExpData = "Tester sent WPID/hi data packet.";
            msgpartxFSK1.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            msgs.Add(msgpartxFSK1);
            return new StatusMessage(msgs, 2);
        }

    }
}
