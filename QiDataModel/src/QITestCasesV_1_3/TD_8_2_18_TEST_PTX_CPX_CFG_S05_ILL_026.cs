/*
 * Runs a tester scenario that sends an ADS packet and grades the capture. ExecuteTestcase sends
 * the list EnumDecodeV_1_3 returns for ADC with two 0x10 bytes appended, then prompts the operator
 * and waits for configuration and ADS messages. It stores whatever was captured. ValidateTest must
 * follow on the same instance and grades only the first capture into up to three subtests: whether
 * the ADS packet came directly after the configuration packet, the termination time, and the
 * configuration packet. Its payload is never decoded or compared.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Implements QITestCases.iTestCase. testCase has to be assigned before either ExecuteTestcase
    /// or ValidateTest runs, since both read its members directly.
    /// </summary>
    internal class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_026 : QITestCases.iTestCase
    {
        /// <summary>
        /// Obtained once in the constructor from GetTesterCommCfgObject(). The ObjComm property
        /// lets a caller swap it before execution.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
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

        /// <summary>
        /// One entry is appended per selected run of ExecuteTestcase. Only entry 0 is ever
        /// validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_026()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false in every case; results are reported through testCase.TestResultObject. The
        /// service is started and stopped even when the case is not selected, and then no capture
        /// is added.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> data = new List<byte>();
                // The ADC enum encoding comes first, and the two 0x10 bytes are appended after it
                // before the list is passed to StartTestCase_V_1_3.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADC);
                data.Add(0x10);
                data.Add(0x10);
                ObjComm.StartTestCase_V_1_3(18, CoilType.StandardCoil, SectionID.Power_Transmitter, false, true, data, false, -1, true, 0);
                ObjComm.Pol_UserInteractions(TestAction.PositionDevice, CoilType.StandardCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PlaceDevice, CoilType.StandardCoil);
                // The return value of the wait is ignored, so a capture is stored even if the
                // status messages from AddStatusMsgs never all arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.StandardCoil));
            }
            ObjComm.Stop_Service(testCase.TestId, null);
            return status;
        }

        /// <summary>
        /// Skipped entirely in manual mode. With no stored capture the case becomes NOT_TESTED with
        /// a setup hint; otherwise the first capture is graded and the case result is re-applied.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return status;
        }
        /// <summary>
        /// Same branch layout as the RP variant: a missing ADS packet reports only subtest 1, and a
        /// missing CT phase or configuration packet reports only subtest 3. Exceptions are logged
        /// with the test id and leave status false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool status = false;
            try
            {
                QITestResult qITestSubtest1 = new QITestResult("TD_8_2_18 : Verify ADC/auth packet", 1);
                QITestResult qITestSubtest3 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult qITestSubtest4 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);

                // The third argument 0 is the same value the RP variant uses. The index of the
                // phase found is reused for the CT and NT lookups.
                QIPhaseControl ExpectedQIphase_Subtest1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.Ltt);
                if (ExpectedQIphase_Subtest1 != null)
                {
                    QIMsg ExpectedPkt_Subtest1 = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedQIphase_Subtest1, MsgType.ADS, 1);
                    if (ExpectedPkt_Subtest1 != null)
                    {
                        // Finding the ADS packet alone sets PASS, but subtest 1 is only added to
                        // qITest in the branches further down, where this result is overwritten.
                        qITestSubtest1.UpdateTestResult(TestResult.PASS);
                        QIPhaseControl ConfigurationPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CT, ExpectedQIphase_Subtest1.index);
                        if (ConfigurationPhase != null)
                        {
                            QIMsg CFGPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(ConfigurationPhase, MsgType.Configuration, 1);
                            if (CFGPacket != null)
                            {
                                // The message GetImmediateQImsg pairs with CFGPacket decides
                                // subtest 1. A matching message type is PASS, and any other type
                                // is NOT_TESTED.
                                QIMsg ImmedPkt = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, CFGPacket, true, MsgDecodedEnum.CoilID);
                                if (ImmedPkt.msgType == ExpectedPkt_Subtest1.msgType)
                                {
                                    qITestSubtest1.UpdateTestResult(TestResult.PASS);
                                    // The time shown is the ADS packet's own start time formatted
                                    // in milliseconds, not the time of the paired message.
                                    qITestSubtest1.UpdateTestDesc("ADC packet is sent next after to CFG packet at " + ModuleHelper.FormatTime(ExpectedPkt_Subtest1.dStartTime, Units.MSEC));
                                    qITest.AddTest(qITestSubtest1);
                                }
                                else
                                {
                                    qITestSubtest1.UpdateTestResult(TestResult.NOT_TESTED);
                                    qITestSubtest1.UpdateTestDesc("ADC packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITestSubtest1);
                                }
                                // When no NT phase is found from the power transfer phase's index,
                                // subtest 2 is marked FAIL. Otherwise T_terminate is computed from
                                // that phase's received-power packet and the ADS packet.
                                QIPhaseControl NegoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.NT, ExpectedQIphase_Subtest1.index, 1, MsgType.Ltt);
                                if (NegoPhase != null)
                                {
                                    QIMsg RPPPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegoPhase, MsgType.ReceivedPower, 1);
                                    ObjComm.objhelper.GetT_terminate(qITestSubtest3, RPPPacket, ExpectedPkt_Subtest1);
                                    qITest.AddTest(qITestSubtest3);
                                }
                                else
                                {
                                    qITestSubtest3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITestSubtest3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITestSubtest3);
                                }
                                // Argument 1 here differs from the RP variant, which passes 0 for
                                // the same check.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITestSubtest4, CFGPacket, 1);
                                qITest.AddTest(qITestSubtest4);

                            }
                            else
                            {
                                qITestSubtest4.UpdateTestResult(TestResult.NOT_TESTED);
                                qITestSubtest4.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qITestSubtest4);
                            }
                        }
                        else
                        {
                            qITestSubtest4.UpdateTestResult(TestResult.NOT_TESTED);
                            qITestSubtest4.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITestSubtest4);
                        }
                    }
                    else
                    {
                        qITestSubtest1.UpdateTestResult(TestResult.NOT_TESTED);
                        qITestSubtest1.UpdateTestDesc("Tester unable to send ADC/auth data packet");
                        qITest.AddTest(qITestSubtest1);
                    }
                }
                else
                {
                    // Without a power transfer phase, subtest 1 is judged by
                    // ValidateIllegalPacketsTermination_Neg using the ADS message length, and
                    // subtests 2 and 3 are absent.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITestSubtest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADS));
                    qITest.AddTest(qITestSubtest1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MessageLogging, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return status;
        }
        /// <summary>
        /// Lists configuration as order 1 and ADS as order 2, each with prompt texts shown while
        /// waitforvalidMsgs runs. The 2 given to StatusMessage matches the two elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusmsgLst = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.CoilID);
            statusmsg1.strReceivedExpData = "Tester sent Configuration packet.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            StatusmsgLst.Add(statusmsg1);
            StatusMessageElement statusmsg2 = new StatusMessageElement(MsgType.ADS, false, 2, MsgDecodedEnum.CoilID);
            statusmsg2.strReceivedExpData = "Tester sent ADC data packet.";
            statusmsg2.strNotreceivedExpData = "Tester yet to send ADC data packet, please adjust the coil!";
            StatusmsgLst.Add(statusmsg2);
            return new StatusMessage(StatusmsgLst, 2);
        }
    }
}
