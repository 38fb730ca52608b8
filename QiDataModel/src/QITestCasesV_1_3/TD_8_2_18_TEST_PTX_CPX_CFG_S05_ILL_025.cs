/*
 * Runs and checks one Qi compliance test case built around an RP/4 data packet. ExecuteTestcase
 * appends three bytes to the RP encoding from EnumDecodeV_1_3 and passes them to
 * StartTestCase_V_1_3 for case 18. It then sends one short power decrease request, waits up to one
 * minute for a configuration packet and an RP packet, and stores the capture as one
 * QIvalidationhelper. ValidateTest reads that first helper and grades three sub-results: the RP
 * packet's mode and its place right after the configuration packet, the T_terminate measurement
 * from a later power transfer phase, and the configuration packet. When no PTx phase was captured,
 * ValidateIllegalPacketsTermination_Neg grades the run instead. ExecuteTestcase must run before
 * ValidateTest.
 */
using System;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_025 : iTestCase
    {
        #region Property
        /// <summary>
        /// Obtained in the constructor from GetTesterCommCfgObject(false); all tester commands and
        /// the objhelper checks go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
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
        /// Assigned by the caller through testCase and dereferenced directly by both
        /// ExecuteTestcase and ValidateTest, so it must be set first.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry per ExecuteTestcase run; ValidateTest reads only index 0.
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
        #endregion
        #region ctor
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_025()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region Exposed Method
        public bool ExecuteTestcase()
        {
            bool _return = false;
            // Start_Service and Stop_Service bracket the whole method, so they also run when the
            // case is not selected.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The empty list is replaced at once by the result of EnumDecodeV_1_3. The three
                // literal bytes are appended after that encoding, and the whole list becomes the
                // last argument of StartTestCase_V_1_3.
                List<byte> bytes = new List<byte>();
                bytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP);
                bytes.Add(4);
                bytes.Add(58);
                bytes.Add(18);
                ObjComm.StartTestCase_V_1_3(18, CoilType.Power, SectionID.Power_Transfer_Phase,false,true,bytes);
                // Decrease lasts only for WaitFor(500) and is then cleared with NA, so it is one
                // short request.
                ObjComm.Pol_UserInteractions(TestAction.Decrease, CoilType.Power);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.NA, CoilType.Power);
                // Uses the one-minute delay; whatever arrives by then is stored, even if
                // incomplete, for ValidateTest to grade.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Power));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return _return;
        }
        public bool ValidateTest()
        {
            bool _return = false;
            // In manual mode nothing is graded and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                // With no captured helper, the whole case is marked REVISE and no sub-results are
                // added.
                if (qIvalidationhelpers.Count > 0)
                {
                    _return = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.REVISE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return _return;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _return = false;
            try
            {
                // test3 carries id 2 and test2 carries id 3; on the full path they are added to
                // qITest in id order: test1, test3, test2.
                QITestResult test1 = new QITestResult("TD_8_2_18 : Verify RP/4 packet", 1);
                QITestResult test3 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult test2 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);
                // The PTx phase is searched from index 0; its absence leads to the termination
                // check in the final else branch rather than to REVISE.
                QIPhaseControl PTxphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PTx, 0);
                if (PTxphase != null)
                {
                    // If the PTx phase holds no RP/4 packet, only test1 is recorded, and it is
                    // marked REVISE.
                    QIMsg qiRP = ObjComm.objhelper.GetExpectedPacketfromPhase(PTxphase, MsgType.RegulationProtection_4_bytes);
                    if (qiRP != null)
                    {
                        // VerifyRPP runs first, but test1 is added only after the mode and
                        // ordering checks further down. If the configuration phase or packet is
                        // missing, test1 is not added and only test2 is recorded.
                        ObjComm.objhelper.VerifyRPP(test1, qiRP, 4);
                        QIPhaseControl CFGPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Opportunity, PTxphase.index);
                        if (CFGPhase != null)
                        {
                            QIMsg qiCFGMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase, MsgType.Configuration);
                            if (qiCFGMsg != null)
                            {
                                // The PT_Mode element must equal 4, the same value passed to
                                // VerifyRPP; any other value marks test1 REVISE and puts the mode
                                // read into the description.
                                QIMsgElement rpeleemnt = ObjComm.objhelper.GetQIdecodedElement(qiRP.iMsgElements, MsgDecodedEnum.PT_Mode);
                                if (rpeleemnt.ParamValue == 4)
                                {
                                    test1.UpdateTestResult(TestResult.PASS);
                                    test1.UpdateTestDesc("Tester sent RP data packet with mode as " + rpeleemnt.ParamValue.ToString());
                                }
                                else
                                {
                                    test1.UpdateTestResult(TestResult.REVISE);
                                    test1.UpdateTestDesc("Tester sent RP data packet with mode as " + rpeleemnt.ParamValue.ToString());
                                }
                                // GetImmediateQImsg receives the full message list and the
                                // configuration message; the packet it returns must have the same
                                // type as the RP packet found in the PTx phase.
                                QIMsg qimsg = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, qiCFGMsg);
                                if (qimsg.msgType == qiRP.msgType)
                                {
                                    test1.UpdateTestResult(TestResult.PASS);
                                    test1.UpdateTestDesc("RP packet is sent next after to CFG packet");
                                    qITest.AddTest(test1);
                                }
                                else
                                {
                                    test1.UpdateTestResult(TestResult.REVISE);
                                    test1.UpdateTestDesc("RP packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(test1);
                                }
                                // The terminating phase is searched from the PTx phase index. Its
                                // ProprietaryPTUStatisticsPacket and the RP packet go to
                                // GetT_terminate, which fills test3; without such a phase, test3
                                // fails.
                                QIPhaseControl TerminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PTxphase.index);
                                if (TerminatePhase != null)
                                {
                                    QIMsg qimsgPTU = ObjComm.objhelper.GetExpectedPacketfromPhase(TerminatePhase, MsgType.ProprietaryPTUStatisticsPacket);
                                    ObjComm.objhelper.GetT_terminate(test3, qimsgPTU, qiRP);
                                    qITest.AddTest(test3);
                                }
                                else
                                {
                                    test3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    test3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(test3);
                                }
                                // The configuration packet is checked only after test1 and test3
                                // are recorded, which keeps qITest in id order.
                                ObjComm.objhelper.VerifyConfigurationPacket(test2, qiCFGMsg, -1, -1, 1);
                                qITest.AddTest(test2);
                            }
                            else
                            {
                                test2.UpdateTestResult(TestResult.REVISE);
                                test2.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(test2);
                            }
                        }
                        else
                        {
                            test2.UpdateTestResult(TestResult.REVISE);
                            test2.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(test2);
                        }
                    }
                    else
                    {
                        test1.UpdateTestResult(TestResult.REVISE);
                        test1.UpdateTestDesc("Tester unable to send RP/4 data packet");
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    // With no PTx phase, test1 is graded by ValidateIllegalPacketsTermination_Neg,
                    // which is given the RP/4 message length from EnumHelper.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.RegulationProtection_4_bytes));
                    qITest.AddTest(test1);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Error_highlevel, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return _return;
        }
        /// <summary>
        /// Lists the packets that waitforvalidMsgs waits for, in order: the configuration packet
        /// first, then the RP/4 packet, each with its received and not-received text.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elements = new List<StatusMessageElement>();
            StatusMessageElement elm1 = new StatusMessageElement(MsgType.Configuration, false, 1);
            elm1.strReceivedExpData = "Tester sent Configuration packet.";
            elm1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            elements.Add(elm1);
            StatusMessageElement elm2 = new StatusMessageElement(MsgType.RegulationProtection_4_bytes, false, 2);
            elm2.strReceivedExpData = "Tester sent RP data packet.";
            elm2.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            elements.Add(elm2);
            return new StatusMessage(elements, 2);
        }
        #endregion
    }
}
