/*
 * Runs one automated tester scenario and then grades what was captured. ExecuteTestcase starts the
 * service and sends a payload built from the RP enum plus three bytes. It then prompts the
 * operator to position and place the device, waits for configuration and received-power messages,
 * and stores the capture. ValidateTest must be called after ExecuteTestcase on the same instance.
 * It reads only the first stored capture and adds up to three subtests to the case's result
 * object: the received-power packet, the termination time, and the configuration packet.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Implements QITestCases.iTestCase. The caller must assign testCase before calling
    /// ExecuteTestcase or ValidateTest, because both dereference it without a null check.
    /// </summary>
    internal class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_010 : QITestCases.iTestCase
    {
        /// <summary>
        /// Filled in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject(). Every tester
        /// call in this class goes through the ObjComm property that wraps this field.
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
        /// Captures appended by ExecuteTestcase, one per selected run. ValidateTest grades only
        /// element 0, so running again on the same instance keeps validating the first capture.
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
        /// <summary>
        /// The list is created here so ExecuteTestcase can append to it and ValidateTest can read
        /// Count without a null check.
        /// </summary>
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Always returns false; the verdict is carried by testCase.TestResultObject once
        /// ValidateTest has run. Start_Service and Stop_Service bracket the call even when the case
        /// is not selected, and in that case nothing is captured.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> data = new List<byte>();
                // The sent payload is the list returned by EnumDecodeV_1_3 for RP with three bytes
                // appended. The last two, 0x3a and 0x12, form the value 0x3A12 that ValidateTest
                // later expects in the decoded ReceiveExpireDelay element.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP);
                data.Add(0x02);
                data.Add(0x3a);
                data.Add(0x12);
                ObjComm.StartTestCase_V_1_3(17, CoilType.StandardCoil, SectionID.Power_Transmitter, false, true, data, false, -1, true, 0);
                // The operator is prompted to position the device, then after WaitFor(500) to
                // place it, before message collection begins.
                ObjComm.Pol_UserInteractions(TestAction.PositionDevice, CoilType.StandardCoil);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PlaceDevice, CoilType.StandardCoil);
                // Waits using the one-minute timing parameter and the status list from
                // AddStatusMsgs. The wait's result is not checked, so whatever Getupdatedmsgs
                // returns is stored, complete or not.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.StandardCoil));
            }
            ObjComm.Stop_Service(testCase.TestId, null);
            return status;
        }

        /// <summary>
        /// In manual mode nothing is graded and false is returned. Otherwise the first capture is
        /// graded, or the whole case is marked NOT_TESTED when ExecuteTestcase stored none, for
        /// example because the case was not selected.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result object's current TestResult after the overload below
                    // has added its subtests.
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
        /// Moves from the power transfer phase to the configuration phase found relative to it,
        /// adding subtests to qITest only on the branches reached. A missing RP packet reports
        /// subtest 1 alone, and a missing configuration phase or packet reports subtest 3 alone.
        /// Any exception is written to the debug log, and status is never set true here.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool status = false;
            try
            {
                QITestResult qITestSubtest1 = new QITestResult("TD_8_2_17 : Verify RP/2 packet", 1);
                // The variable names skip 2, but the display indices passed are 1, 2 and 3.
                QITestResult qITestSubtest3 = new QITestResult("TD_8_2_17 : Measure T_terminate", 2);
                QITestResult qITestSubtest4 = new QITestResult("TD_8_2_17 : Verify Configuration Packet", 3);
                // Located with 0 as the third argument. The index of this phase then anchors both
                // the CT lookup and the NT lookup further down.
                QIPhaseControl ExpectedQIphase_Subtest1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.Ltt);
                if (ExpectedQIphase_Subtest1 != null)
                {
                    QIMsg ExpectedPkt_Subtest1 = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedQIphase_Subtest1, MsgType.ReceivedPower, 1);
                    if (ExpectedPkt_Subtest1 != null)
                    {
                        // VerifyRPP grades subtest 1 first, and the payload and ordering checks
                        // below then overwrite its result and description.
                        ObjComm.objhelper.VerifyRPP(qITestSubtest1, ExpectedPkt_Subtest1, 2);
                        QIPhaseControl ConfigurationPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CT, ExpectedQIphase_Subtest1.index);
                        if (ConfigurationPhase != null)
                        {
                            QIMsg CFGPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(ConfigurationPhase, MsgType.Configuration, 1);
                            if (CFGPacket != null)
                            {
                                QIMsgElement RP_Data = ObjComm.objhelper.GetQIdecodedElement(ExpectedPkt_Subtest1.iMsgElements, MsgDecodedEnum.ReceiveExpireDelay);
                                // Example: when the element holds 0x3A12, ToString("X") gives
                                // "3A12", so the description ends "payload as 0x3A12" and the
                                // result is PASS. Any other value gives NOT_TESTED, not FAIL.
                                if (RP_Data.ParamValue == 0x3A12)
                                {
                                    qITestSubtest1.UpdateTestResult(TestResult.PASS);
                                    qITestSubtest1.UpdateTestDesc("Tester sent RP data packet with payload as 0x" + RP_Data.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    qITestSubtest1.UpdateTestResult(TestResult.NOT_TESTED);
                                    qITestSubtest1.UpdateTestDesc("Tester sent RP data packet with payload as 0x" + RP_Data.ParamValue.ToString("X"));
                                }
                                // Fetches the message GetImmediateQImsg pairs with CFGPacket in
                                // the full capture. Its packet index and start and stop times are
                                // attached to subtest 1 whatever the message type.
                                QIMsg ImmedPkt = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, CFGPacket, true, MsgDecodedEnum.CoilID);
                                ModuleHelper.Map_TestResult_Index_Timing(qITestSubtest1, ImmedPkt.GlobalPktIndex, ImmedPkt.dStartTime, ImmedPkt.dStopTime);
                                // A payload mismatch keeps its result; otherwise the subtest 1
                                // outcome depends on whether RP/2 directly followed Cfg.
                                if (ImmedPkt.msgType == ExpectedPkt_Subtest1.msgType)
                                {
                                    if (RP_Data.ParamValue == 0x3A12)
                                        qITestSubtest1.UpdateTestResult(TestResult.PASS);
                                    // This replaces the payload description set above, so only the
                                    // ordering verdict remains in subtest 1's text.
                                    qITestSubtest1.UpdateTestDesc("RP packet is sent next immediate to CFG packet");
                                    qITest.AddTest(qITestSubtest1);
                                }
                                else
                                {
                                    qITestSubtest1.UpdateTestResult(TestResult.NOT_TESTED);
                                    qITestSubtest1.UpdateTestDesc("RP packet is not sent next immediate to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITestSubtest1);
                                }
                                // Searches for an NT phase from the power transfer phase's index.
                                // When one is found, T_terminate is measured from its
                                // received-power packet against the RP packet; otherwise subtest 2
                                // is marked FAIL.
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
                                // The configuration packet is graded with argument 0, where the
                                // ADC variant of this test passes 1.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITestSubtest4, CFGPacket, 0);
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
                        qITestSubtest1.UpdateTestDesc("Tester unable to send RP/2 packet");
                        qITest.AddTest(qITestSubtest1);
                    }
                }
                else
                {
                    // No power transfer phase was found, so subtest 1 is judged by
                    // ValidateIllegalPacketsTermination_Neg using the received-power message
                    // length. Subtests 2 and 3 are not reported on this path.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITestSubtest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ReceivedPower));
                    qITest.AddTest(qITestSubtest1);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MessageLogging, this.testCase.TestId + "--> ValidateTest()" + ex);
            }
            return status;
        }
        /// <summary>
        /// Builds the progress list for waitforvalidMsgs: configuration as order 1, then received
        /// power as order 2. Each entry carries text for the found and not-yet-found cases, and the
        /// 2 passed to StatusMessage equals the number of elements added.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusmsgLst = new List<StatusMessageElement>();
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.CoilID);
            statusmsg1.strReceivedExpData = "Tester sent Configuration packet.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            StatusmsgLst.Add(statusmsg1);
            StatusMessageElement statusmsg2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.CoilID);
            statusmsg2.strReceivedExpData = "Tester sent RP data packet.";
            statusmsg2.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            StatusmsgLst.Add(statusmsg2);
            return new StatusMessage(StatusmsgLst, 2);
        }
    }
}
