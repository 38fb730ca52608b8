/*
 * Runs one tester scenario that injects an ADT/1e packet after the configuration packet, then
 * grades the captured traffic into three subtests. ExecuteTestcase starts the service, builds the
 * payload, starts case 18 on the tester, prompts the user, waits for the messages listed by
 * AddStatusMsgs and stores the capture in qIvalidationhelpers. ValidateTest later takes the first
 * stored capture and hands it to its overload, which adds subtest results to the case's result
 * object. ExecuteTestcase must run first, or the helper list is empty and the case is reported
 * NOT_TESTED.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case for subtest 18 with an ADT/1e packet injected after the configuration packet; it
    /// shares the case number 18 with ILL_026.
    /// </summary>
    internal class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_027 : QITestCases.iTestCase
    {
        /// <summary>
        /// Every tester call goes through this object. The constructor fills it from the factory,
        /// and ObjComm can replace it afterwards.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Supplies TestId and TestResultObject; both are dereferenced by ExecuteTestcase and
        /// ValidateTest, so it must be set before either runs.
        /// </summary>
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
        /// ExecuteTestcase appends one capture per selected run; ValidateTest reads only index 0.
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
        /// The comm object is shared through the factory, and the helper list starts empty for each
        /// instance.
        /// </summary>
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_027()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Always returns false; the verdict comes from ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            // The service is started before the selection check, so it is started and stopped even
            // when this case is not selected.
            ObjComm.Start_Service(testCase.TestId, null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The empty list is discarded by the next assignment, so the payload begins with
                // the header bytes returned by EnumDecodeV_1_3.
                List<byte> data = new List<byte>();
                // The ADT/1e header is followed by the single byte 0x55, which validation does not
                // check.
                data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADT_1e);
                data.Add(0x55);
                // Case number 18 is also used by ILL_026; only the payload built above tells the
                // two runs apart on the tester.
                ObjComm.StartTestCase_V_1_3(18, CoilType.StandardCoil, SectionID.Power_Transmitter, false, true, data, false, -1, true, 0);
                ObjComm.Pol_UserInteractions(TestAction.PositionDevice, CoilType.StandardCoil);
                // Pauses 500 ms between the positioning prompt and the placement prompt.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PlaceDevice, CoilType.StandardCoil);
                // Waits up to the one-minute delay for Cfg and ADT/1e in that order.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The return value of the wait is not checked, so a capture is stored even if the
                // wait ended at the one-minute limit; validation decides whether the messages are
                // complete.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.StandardCoil));
            }
            ObjComm.Stop_Service(testCase.TestId, null);
            return status;
        }

        /// <summary>
        /// Manual mode leaves the result as it is. Only qIvalidationhelpers[0] is judged.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result already held by the result object after the overload
                    // has added its subtests, so the combined outcome is committed.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase never stored a capture, for example when the
                    // case was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_TESTED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return status;
        }
        /// <summary>
        /// Same flow as ILL_026 with the ADT1_e message type. The immediate packet's index and
        /// timing are mapped onto subtest 1 for the report.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool status = false;
            try
            {
                QITestResult qITestSubtest1 = new QITestResult("TD_8_2_18 : Verify ADT/1e packet", 1);
                QITestResult qITestSubtest3 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult qITestSubtest4 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);

                // Finds the first power-transfer phase from index 0. Its index is reused below as
                // the start point for the backward search for the configuration phase and the
                // forward search for the negotiation phase.
                QIPhaseControl ExpectedQIphase_Subtest1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.Ltt);
                if (ExpectedQIphase_Subtest1 != null)
                {
                    // Takes the first ADT/1e packet inside that power-transfer phase; it is both
                    // the packet under test and the start point for T_terminate.
                    QIMsg ExpectedPkt_Subtest1 = ObjComm.objhelper.GetExpectedPacketfromPhase(ExpectedQIphase_Subtest1, MsgType.ADT_1e, 1);
                    if (ExpectedPkt_Subtest1 != null)
                    {
                        // Provisional pass, replaced by the immediate-successor check below.
                        qITestSubtest1.UpdateTestResult(TestResult.PASS);
                        // Searching backwards from the power-transfer index ties the configuration
                        // phase to the same exchange rather than an earlier one.
                        QIPhaseControl ConfigurationPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CT, ExpectedQIphase_Subtest1.index);
                        if (ConfigurationPhase != null)
                        {
                            QIMsg CFGPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(ConfigurationPhase, MsgType.Configuration, 1);
                            if (CFGPacket != null)
                            {
                                // Looks in the full capture for the message directly after
                                // CFGPacket; only its type is compared below.
                                QIMsg ImmedPkt = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, CFGPacket, true, MsgDecodedEnum.CoilID);
                                // Throws when no packet follows Cfg; the catch only logs, so the
                                // remaining subtests are not added.
                                ModuleHelper.Map_TestResult_Index_Timing(qITestSubtest1, ImmedPkt.GlobalPktIndex, ImmedPkt.dStartTime, ImmedPkt.dStopTime);
                                // For example, if a ReceivedPower packet directly follows Cfg,
                                // subtest 1 becomes NOT_TESTED even though an ADT/1e packet was
                                // found later in the phase.
                                if (ImmedPkt.msgType == ExpectedPkt_Subtest1.msgType)
                                {
                                    qITestSubtest1.UpdateTestResult(TestResult.PASS);
                                    // The reported time is the start time of the ADT/1e packet
                                    // found in the phase, shown in milliseconds.
                                    qITestSubtest1.UpdateTestDesc("ADT/1e packet is sent next after to CFG packet at " + ModuleHelper.FormatTime(ExpectedPkt_Subtest1.dStartTime, Units.MSEC));
                                    qITest.AddTest(qITestSubtest1);
                                }
                                else
                                {
                                    qITestSubtest1.UpdateTestResult(TestResult.NOT_TESTED);
                                    qITestSubtest1.UpdateTestDesc("ADT/1e packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITestSubtest1);
                                }
                                // Finding a negotiation phase after power transfer stands for the
                                // transmitter having terminated; the RPP packet there ends the
                                // T_terminate measurement.
                                QIPhaseControl NegoPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.NT, ExpectedQIphase_Subtest1.index, 1, MsgType.Ltt);
                                // The search for the negotiation phase starts at the
                                // power-transfer phase's index, so a negotiation phase from before
                                // power transfer is not counted.
                                if (NegoPhase != null)
                                {
                                    QIMsg RPPPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(NegoPhase, MsgType.ReceivedPower, 1);
                                    // Subtest 3's result comes from GetT_terminate, using the RPP
                                    // packet as the end point and the injected packet as the
                                    // start.
                                    ObjComm.objhelper.GetT_terminate(qITestSubtest3, RPPPacket, ExpectedPkt_Subtest1);
                                    qITest.AddTest(qITestSubtest3);
                                }
                                else
                                {
                                    // The failure is reported without a measured time when no
                                    // negotiation phase follows.
                                    qITestSubtest3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITestSubtest3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITestSubtest3);
                                }
                                // The third argument is 1 here, as in ILL_026, while the RP/2 case
                                // passes 0.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITestSubtest4, CFGPacket, 1);
                                qITest.AddTest(qITestSubtest4);

                            }
                            else
                            {
                                // Only subtest 4 is reported on this path; subtests 1 and 3 are
                                // never added, so qITest gains a single subtest.
                                qITestSubtest4.UpdateTestResult(TestResult.NOT_TESTED);
                                qITestSubtest4.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qITestSubtest4);
                            }
                        }
                        else
                        {
                            // No configuration phase lies before the power-transfer index, so
                            // neither the successor check nor T_terminate can be run.
                            qITestSubtest4.UpdateTestResult(TestResult.NOT_TESTED);
                            qITestSubtest4.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITestSubtest4);
                        }
                    }
                    else
                    {
                        // A power-transfer phase exists but holds no ADT/1e packet, so only
                        // subtest 1 is added.
                        qITestSubtest1.UpdateTestResult(TestResult.NOT_TESTED);
                        qITestSubtest1.UpdateTestDesc("Tester unable to send ADT/1e data packet");
                        qITest.AddTest(qITestSubtest1);
                    }
                }
                else
                {
                    // The termination check without a power-transfer phase uses the ADT1_e message
                    // length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITestSubtest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_1e));
                    // Subtest 1 carries the termination verdict on this path; subtests 3 and 4 are
                    // not added.
                    qITest.AddTest(qITestSubtest1);
                }
            }
            catch (Exception ex)
            {
                // Subtests added before the exception stay in qITest; those not yet reached are
                // missing from the report.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MessageLogging, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return status;
        }

        /// <summary>
        /// The two expected messages, ordered 1 and 2; the count 2 must equal the number of
        /// elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusmsgLst = new List<StatusMessageElement>();
            // Order 1 makes the configuration packet the first message the wait looks for.
            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.CoilID);
            statusmsg1.strReceivedExpData = "Tester sent Configuration packet.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            StatusmsgLst.Add(statusmsg1);
            // The message type must stay the same as the one validated at the packet lookup and
            // the termination check, so the wait and the validation look for the same packet.
            StatusMessageElement statusmsg2 = new StatusMessageElement(MsgType.ADT_1e, false, 2, MsgDecodedEnum.CoilID);
            statusmsg2.strReceivedExpData = "Tester sent ADT/1e data packet.";
            statusmsg2.strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!";
            StatusmsgLst.Add(statusmsg2);
            return new StatusMessage(StatusmsgLst, 2);
        }
    }
}
