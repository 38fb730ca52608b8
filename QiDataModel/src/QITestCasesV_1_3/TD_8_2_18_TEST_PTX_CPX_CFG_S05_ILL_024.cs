/*
 * Runs one tester session that sends an RP packet with mode 2 during power transfer, captures the
 * messages that follow, and grades them into three sub-results. ExecuteTestcase must run before
 * ValidateTest: it starts the service, builds the payload, prompts a coil decrease, waits for the
 * configuration and RP packets, and appends the capture to qIvalidationhelpers. ValidateTest reads
 * only the first stored capture. From it, it finds the first PTx phase, the RP packet in that
 * phase, a Ping_Opportunity phase holding the configuration packet, and a Power_Transfer phase
 * used for timing. The shared ObjComm, created in the constructor, carries both the tester link
 * and the helper used for every lookup and check.
 */
using System;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case for TD_8_2_18 with RP mode 2. It is the same as the RP/4 case except for the mode
    /// byte and the expected mode.
    /// </summary>
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_024 : iTestCase
    {
        #region Property
        /// <summary>
        /// Backing field for ObjComm. The constructor fills it, and the public setter can replace
        /// it, which changes the tester link that both ExecuteTestcase and ValidateTest use.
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
        /// Set only through the testCase setter and null until then. Both ExecuteTestcase and
        /// ValidateTest dereference testCase, so the caller must assign it before calling either.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run of ExecuteTestcase appends one capture, so repeated runs grow this
        /// list. ValidateTest still grades only index 0.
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
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_024()
        {
            // The tester link comes from the GetTesterCommCfgObject factory called with false.
            // ValidateTest also reaches its helper through this object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty so that ValidateTest reports REVISE, rather than indexing into nothing,
            // when no capture was stored.
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion
        #region Exposed Method
        /// <summary>
        /// Always returns false. Results are recorded only through ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool _return = false;
            // Start_Service runs before the selection check, so a deselected case still opens and
            // closes the service but stores no capture.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> bytes = new List<byte>();
                // The first appended byte, 2, is the RP mode. VerifyRPP, the PT_Mode check and the
                // RP/2 descriptions all expect 2 and must change with it.
                bytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP);
                bytes.Add(2);
                bytes.Add(58);
                bytes.Add(18);
                ObjComm.StartTestCase_V_1_3(18, CoilType.Power, SectionID.Power_Transfer_Phase,false,true,bytes);
                // The Decrease prompt stays up for the WaitFor(500) interval and is then replaced
                // by NA before message capture begins.
                ObjComm.Pol_UserInteractions(TestAction.Decrease, CoilType.Power);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.NA, CoilType.Power);
                // Waits up to one minute for the configuration and RP packets.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only the first capture is used by ValidateTest.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Power));
            }
            // Reached on both branches of the selection check.
            ObjComm.Stop_Service(testCase.TestId);
            return _return;
        }
        public bool ValidateTest()
        {
            bool _return = false;
            // In manual mode nothing is graded or updated, and false is returned with the result
            // object left as it was.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its sub-tests to TestResultObject and always returns
                    // false, so this method returns false on every path.
                    _return = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's own current TestResult back through
                    // UpdateTestResult once the sub-tests have been added.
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
        /// <summary>
        /// Always returns false. Exceptions are logged and swallowed, so a partial set of sub-tests
        /// may be reported.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _return = false;
            try
            {
                // The second constructor argument runs 1, 2, 3 across test1, test3 and test2, so
                // the numbering does not follow the variable names.
                QITestResult test1 = new QITestResult("TD_8_2_18 : Verify RP/2 packet", 1);
                QITestResult test3 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult test2 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);
                // The search starts at index 0 of the phase list. If no PTx phase is found, the
                // negative-termination branch at the end runs instead.
                QIPhaseControl PTxphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PTx, 0);
                if (PTxphase != null)
                {
                    // The RP/2 packet is still looked up as RegulationProtection_4_bytes. The
                    // mode, not the packet type, tells this case apart from the RP/4 one.
                    QIMsg qiRP = ObjComm.objhelper.GetExpectedPacketfromPhase(PTxphase, MsgType.RegulationProtection_4_bytes);
                    if (qiRP != null)
                    {
                        // The result from VerifyRPP is overwritten by the mode and ordering checks
                        // below, and only the last update is kept.
                        ObjComm.objhelper.VerifyRPP(test1, qiRP, 2);
                        // The configuration phase is looked up relative to the PTx phase's index,
                        // so it depends on the PTx phase found above.
                        QIPhaseControl CFGPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Opportunity, PTxphase.index);
                        if (CFGPhase != null)
                        {
                            QIMsg qiCFGMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGPhase, MsgType.Configuration);
                            if (qiCFGMsg != null)
                            {
                                // No sub-test has been added to qITest at this point. If the
                                // PT_Mode element is missing and this access throws, the catch
                                // leaves qITest with no sub-tests at all.
                                QIMsgElement rpeleemnt = ObjComm.objhelper.GetQIdecodedElement(qiRP.iMsgElements, MsgDecodedEnum.PT_Mode);
                                // A mode other than 2 gives REVISE.
                                if (rpeleemnt.ParamValue == 2)
                                {
                                    test1.UpdateTestResult(TestResult.PASS);
                                    test1.UpdateTestDesc("Tester sent RP data packet with mode as " + rpeleemnt.ParamValue.ToString());
                                }
                                else
                                {
                                    test1.UpdateTestResult(TestResult.REVISE);
                                    test1.UpdateTestDesc("Tester sent RP data packet with mode as " + rpeleemnt.ParamValue.ToString());
                                }
                                // The next packet after the configuration packet must have the RP
                                // packet's type. A missing next packet would throw, and the catch
                                // would drop the remaining sub-tests.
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
                                // T_terminate is measured from the RP packet to the PTU statistics
                                // packet in the first Power_Transfer phase found from the PTx
                                // index.
                                QIPhaseControl TerminatePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PTxphase.index);
                                if (TerminatePhase != null)
                                {
                                    QIMsg qimsgPTU = ObjComm.objhelper.GetExpectedPacketfromPhase(TerminatePhase, MsgType.ProprietaryPTUStatisticsPacket);
                                    // test3's verdict and description come entirely from
                                    // GetT_terminate, which is given both the PTU statistics
                                    // packet and the RP packet.
                                    ObjComm.objhelper.GetT_terminate(test3, qimsgPTU, qiRP);
                                    qITest.AddTest(test3);
                                }
                                else
                                {
                                    // A missing Power_Transfer phase is reported as a failure to
                                    // detach. This is the only FAIL this method sets directly; the
                                    // other local fallbacks use REVISE.
                                    test3.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    test3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(test3);
                                }
                                // On this path test2 is checked against the captured packet and is
                                // added last, after test1 and test3.
                                ObjComm.objhelper.VerifyConfigurationPacket(test2, qiCFGMsg, -1, -1, 1);
                                qITest.AddTest(test2);
                            }
                            else
                            {
                                // On this path and the next fallback, only test2 is reported. The
                                // result that VerifyRPP wrote into test1 is never added to qITest.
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
                        // When the PTx phase has no RP packet, test1 is the only sub-test
                        // reported.
                        test1.UpdateTestResult(TestResult.REVISE);
                        test1.UpdateTestDesc("Tester unable to send RP/2 data packet");
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    // Without a PTx phase, test1 is graded by
                    // ValidateIllegalPacketsTermination_Neg using the RP packet's message length,
                    // and it is the only sub-test reported.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(test1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.RegulationProtection_4_bytes));
                    qITest.AddTest(test1);
                }

            }
            catch (Exception ex)
            {
                // qITest keeps whatever sub-tests were added before the exception, and nothing
                // further is recorded for the rest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Error_highlevel, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return _return;
        }
        /// <summary>
        /// Prompts shown while waiting: configuration first, then the RP packet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // The elements are added configuration first, then RP. The resulting StatusMessage is
            // the last argument that ExecuteTestcase passes to waitforvalidMsgs.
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
