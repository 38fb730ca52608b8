/*
 * Runs and judges the TD_8_2_18 case in which the tester is set up with Illegal_FOD_QF data and
 * the unit under test is expected to end power transfer. ExecuteTestcase drives the tester through
 * the QI_TesterCommCfg object and appends the captured messages as a QIvalidationhelper to
 * qIvalidationhelpers. ValidateTest() passes the first stored capture to the two-argument
 * ValidateTest, which looks for the Proprietary_0x68 packet, its order after the configuration
 * packet, T_terminate and the configuration packet itself. Execute has to run before validate,
 * since validating an empty capture list only marks the case NA.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_019: QiDataModel.QITestCases.iTestCase
    {
        //Test case details object for this test case, updated from Scope configuration panel
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest, which both read its TestId and
        /// TestResultObject.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run; ValidateTest reads only index 0.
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
        /// Starts with the object from GetTesterCommCfgObject(false) and an empty capture list, so
        /// ValidateTest without a prior run marks the case NA.
        /// </summary>
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_019()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started and stopped even when the test case is not selected, in which
        /// case no capture is added.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            ObjComm.Start_Service(testCase.TestId, null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> DataArr = new List<byte>();

                // The freshly made list is replaced by the bytes EnumDecodeV_1_3 gives for
                // Illegal_FOD_QF, passed on to StartTestCase_V_1_3.
                DataArr = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_FOD_QF);

                // CoilType.EPP057 recurs in both user interactions and the QIvalidationhelper, so
                // the coil must be changed everywhere together.
                ObjComm.StartTestCase_V_1_3(18, CoilType.EPP057, SectionID.Eight, false, true, DataArr, false, -1, true, 0, false, false);
                // Unload, WaitFor(500), then load again; the wait for messages only begins after
                // the reload.
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.QIPPSetUnLoad, CoilType.EPP057);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.QIPPSetLoad, CoilType.EPP057);

                // Waits for the PRM and Proprietary_0x68 packets listed by AddStatusMsgs, passing
                // 10, the one-minute delay and iFWmsupdateCount.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the messages from Getupdatedmsgs with ComplianceSubtestEnum.NONE and the
                // coil; ValidateTest works only on this capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.EPP057));
            }

            ObjComm.Stop_Service(testCase.TestId, null, false);
            return bRet;
        }

        /// <summary>
        /// Manual mode leaves the result untouched and returns false; otherwise the first capture
        /// is validated or the case is set to NA when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRet = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current TestResult once the sub-results have
                    // been added.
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
        /// Validates TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_019 with help of the captured messages from QIvalidationhelper
        /// </summary>
        /// <param name="qITest">test case result object</param>
        /// <param name="qIvalidationhelper">Captured qi messages from COMstopped to COMstopped</param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRet = false;
            try
            {
                // Sub-results numbered 1 to 3; the branches below add to qITest only the ones they
                // reach.
                QITestResult PacketValidation = new QITestResult("TD_8_2_18 : Verify FOD/qf packet", 1);
                QITestResult TermTimeMeasure = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult Configuration = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);

                // SubscriptionExchnage phase searched from index 0; when absent, the negative
                // check at the end takes over.
                QIPhaseControl FODPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SubscriptionExchnage, 0, 1, MsgType.PROXIMITY);
                if (FODPhase != null)
                {
                    QIMsg FODPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(FODPhase, MsgType.Proprietary_0x68, 1);
                    if (FODPkt != null)
                    {
                        // CFGPhase is the Ping_Phase before the FOD phase's index; its first PRM
                        // packet serves as the configuration packet.
                        QIPhaseControl CFGPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, FODPhase.index);
                        if (CFGPhase != null)
                        {
                            QIMsg CfgPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase, MsgType.PRM, 1);
                            if (CfgPkt != null)
                            {
                                QIMsgElement FOD = ObjComm.objhelper.GetQIdecodedElement(FODPkt.iMsgElements, MsgDecodedEnum.ProvideFODSupportData);
                                // The decoded support data must be 57, which the text below writes
                                // as 0x39; any other value gives NA with the received value in
                                // hex.
                                if (FOD.DecodedVal == 57)
                                {
                                    PacketValidation.UpdateTestResult(TestResult.PASS);
                                    PacketValidation.UpdateTestDesc("Tester sent FOD data packet with support data as 0x" + FOD.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    PacketValidation.UpdateTestResult(TestResult.NA);
                                    PacketValidation.UpdateTestDesc("Tester sent FOD data packet with support data as 0x" + FOD.ParamValue.ToString("X") + ", expected is 0x39");
                                    
                                }
                                // The message GetImmediateQImsg returns for the CFG packet
                                // supplies the index and timing for PacketValidation; a type equal
                                // to the FOD packet's means the FOD packet came straight after the
                                // CFG.
                                QIMsg CfgPkt2 = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, CfgPkt, true);
                                ModuleHelper.Map_TestResult_Index_Timing(PacketValidation, CfgPkt2.GlobalPktIndex, CfgPkt2.dStartTime, CfgPkt2.dStopTime);
                                if (CfgPkt2.msgType == FODPkt.msgType)
                                {
                                    // PASS is only set when the value check above did not leave
                                    // NA, so a wrong support value keeps NA even with the right
                                    // order.
                                    if (PacketValidation.TestResult != TestResult.NA)
                                    {
                                        PacketValidation.UpdateTestResult(TestResult.PASS);
                                        PacketValidation.UpdateTestDesc("FOD packet is sent next after to CFG packet");
                                    }
                                    qITest.AddTest(PacketValidation);
                                }
                                else
                                {
                                    PacketValidation.UpdateTestResult(TestResult.NA);
                                    PacketValidation.UpdateTestDesc("FOD packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(PacketValidation);
                                }
                                // Termination phase searched from the FOD phase's index; its
                                // EndPowerTransfer packet and the FOD packet are timed by
                                // GetT_terminate into TermTimeMeasure.
                                QIPhaseControl TermPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, FODPhase.index, 1, MsgType.PROXIMITY);
                                if (TermPhase != null)
                                {
                                    QIMsg detachCmd = ObjComm.objhelper.GetExpectedPacketfromPhase(TermPhase, MsgType.EndPowerTransfer, 1);
                                    ObjComm.objhelper.GetT_terminate(TermTimeMeasure, detachCmd, FODPkt);
                                    qITest.AddTest(TermTimeMeasure);
                                }
                                else
                                {
                                    // No termination phase means T_terminate is recorded as FAIL.
                                    TermTimeMeasure.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    TermTimeMeasure.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(TermTimeMeasure);
                                }
                                // Checked regardless of the packet and termination results.
                                ObjComm.objhelper.VerifyConfigurationPacket(Configuration, CfgPkt);
                                qITest.AddTest(Configuration);
                            }
                            else
                            {
                                // Missing CFG packet or phase: only Configuration is added to
                                // qITest.
                                Configuration.UpdateTestResult(TestResult.NA);
                                Configuration.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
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
                        // A subscription phase without a Proprietary_0x68 packet makes the packet
                        // check NA.
                        PacketValidation.UpdateTestResult(TestResult.NA);
                        PacketValidation.UpdateTestDesc("Tester unable to send FOD/qf packet");
                        qITest.AddTest(PacketValidation);
                    }
                }
                else
                {
                    // With no subscription-exchange phase, ValidateIllegalPacketsTermination_Neg
                    // judges the capture using the Proprietary_0x68 message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(PacketValidation, qIvalidationhelper, MsgType.Proprietary_0x68.GetMsgLengthfromEnum());
                    qITest.AddTest(PacketValidation);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id; sub-results already added remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bRet;
        }

        /// <summary>
        /// Lists the packets ExecuteTestcase waits for: PRM numbered 1 and Proprietary_0x68
        /// numbered 2, both keyed on PID, with received and not-yet-received texts, wrapped in a
        /// StatusMessage with 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgs = new List<StatusMessageElement>();
            StatusMessageElement msgpartxFSK = new StatusMessageElement(TeldeVio.MsgType.PRM, false, 1, MsgDecodedEnum.PID);
            msgpartxFSK.strReceivedExpData = "Tester sent Configuration packet.";
            msgpartxFSK.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            msgs.Add(msgpartxFSK);
            StatusMessageElement msgpartxFSK1 = new StatusMessageElement(TeldeVio.MsgType.Proprietary_0x68, false, 2, MsgDecodedEnum.PID);
            msgpartxFSK1.strReceivedExpData = "Tester sent FOD status data packet.";
            msgpartxFSK1.strNotreceivedExpData = "Tester yet to send FOD status data packet, please adjust the coil!";
            msgs.Add(msgpartxFSK1);
            return new StatusMessage(msgs, 2);
        }

    }
}
