/*
 * Runs one tester session in which the tester sends an illegal general request after its
 * configuration packet, then grades the captured traffic into up to three subtests.
 * ExecuteTestcase starts the tester service, loads the illegal-packet bytes, prompts the operator
 * to place and remove the coil, waits for the CFG and GRQ prompts, and stores the captured
 * messages in qIvalidationhelpers. ValidateTest then reads the first stored capture and writes its
 * subtests into the test case's result object. ExecuteTestcase must therefore run before
 * ValidateTest, and testCase must be assigned before either call. In manual mode, validation
 * leaves the stored result untouched.
 */
using System;
using System.Collections.Generic;

using QiDataModel.QITestCases;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    #region TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_017 :TEST_PTX_CPX_CFG_S05_ILL_017 specific code

    /// <summary>
    /// This validation handles an illegal General Request (GRQ/cap) packet.
    /// </summary>
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_017 : iTestCase
    {
        /// <summary>
        /// Set in the constructor by GetTesterCommCfgObject(false), so it is non-null as soon as
        /// the object exists, unless the setter replaces it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Supplies TestId for the service calls and the TestResultObject that holds both the
        /// selection flag and the results; both methods dereference it, so it must be set first.
        /// </summary>
        private TestCaseDetails testObj = null;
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
        /// Each entry wraps the messages captured by one run. Both validation paths look only at
        /// Count and index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;//List of callback validation.
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_017()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starting with an empty list lets ValidateTest tell a missing capture apart from a
            // real one through Count.
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool _IsPass = false;
            // The service is started before the selection check, and the Stop_Service call below
            // runs on both paths, so every start has a matching stop.
            ObjComm.Start_Service(testCase.TestId);
            // When the test is not selected, nothing is sent or stored, so a later automatic
            // ValidateTest takes the no-capture branch and records a complete fail.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> List = new List<Byte>();


                // Same flow as the SRQ/rpr test, but configured to send the illegal GRQ/cap
                // packet.
                List = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_GRQ_CAP);

                // The byte list built just above is passed as the last argument. The coil type and
                // section place the device under test on the transmitter pad.
                ObjComm.StartTestCase_V_1_3(18, CoilType.Tx_Pad, SectionID.Tx_section_8, false, true, List);

                // Placement and removal are separate operator prompts, with a fixed 500 ms pause
                // between them.
                ObjComm.Pol_UserInteractions(TestAction.Coil_Placement, CoilType.Tx_Pad, true);

                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Coil_Removal, CoilType.Tx_Pad, true);
                // Waits up to one minute for CFG and then GRQ, as listed in AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // ValidateTest reads only the first stored capture.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tx_Pad));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return _IsPass;
        }

        public bool ValidateTest()
        {
            bool _IsPass = false;

            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase stored nothing, either because it never ran
                // or because the test was not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    _IsPass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall verdict is read back from TestResultObject after the subtests
                    // have been added to it, then passed to UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            return _IsPass;
        }

        /// <summary>
        /// Same structure as the SRQ variant, plus a check on the requested-packet field. The
        /// return value is always false, and exceptions are only logged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _IsPass = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_18 : Verify GRQ/cap packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);

                // The search starts from the first configuration phase, numbered 1. All later
                // lookups are anchored to this phase's index.
                QIPhaseControl PTxcnfg1_Analysis = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration_Phase, expected_index: (int)PhaseIndex.FIRST_PHASE, expected_phaseNumber: 1);
                if (PTxcnfg1_Analysis != null)
                {
                    // If the configuration phase has no general request, only subtest 1 is
                    // recorded, as a complete fail, and subtests 2 and 3 are omitted.
                    QIMsg GRQ_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PTxcnfg1_Analysis, MsgType.GeneralRequest, 1);
                    if (GRQ_1 != null)
                    {
                        // CFG_1 comes from the ping phase just before the first configuration
                        // phase.
                        QIPhaseControl prevphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, PTxcnfg1_Analysis.index);
                        if (prevphase != null)
                        {
                            // CFG_1 becomes the anchor for both the adjacency check and the
                            // configuration-packet check in subtest 3.
                            QIMsg CFG_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(prevphase, MsgType.Configuration, 1);
                            if (CFG_1 != null)
                            {
                                // The requested packet must be the capability packet (0x31).
                                QIMsgElement requestElement = ObjComm.objhelper.GetQIdecodedElement(GRQ_1.iMsgElements, MsgDecodedEnum.Requested_Packet);
                                // 49 decimal equals 0x31. The decoded value is compared here, but
                                // ParamValue is what gets printed.
                                if (requestElement.DecodedVal == 49)
                                {
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("Tester sent GRQ data packet with request as 0x" + requestElement.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                                    qITest1.UpdateTestDesc("Tester sent GRQ data packet with request as 0x" + requestElement.ParamValue.ToString("X"));
                                }

                                // This result overwrites the requested-packet verdict set above,
                                // so a wrong request value is hidden when GRQ directly follows
                                // CFG.
                                QIMsg CFG_2 = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, CFG_1, true);
                                // CFG_2 is used without a null check, and an exception here skips
                                // every later subtest.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest1, CFG_2.GlobalPktIndex, CFG_2.dStartTime, CFG_2.dStopTime);
                                // Only message types are compared, so the message right after
                                // CFG_1 passes if it is any general request, not only the instance
                                // GRQ_1.
                                if (CFG_2.msgType == GRQ_1.msgType)
                                {
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    qITest1.UpdateTestDesc("GRQ packet is sent next after to CFG packet");
                                    qITest.AddTest(qITest1);
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                                    qITest1.UpdateTestDesc("GRQ packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITest1);
                                }

                                // When the transmitter terminates as expected there is no power
                                // transfer phase. When one is present, T_terminate runs from GRQ_1
                                // to its first CE.
                                QIPhaseControl CFGphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PTxcnfg1_Analysis.index, 1);
                                // Despite its name, CFGphase holds the first power transfer phase
                                // found from the configuration phase's index. Its CE is paired
                                // with GRQ_1 for subtest 2.
                                if (CFGphase != null)
                                {
                                    QIMsg CE = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGphase, MsgType.ControlError, 1);
                                    // GetT_terminate receives the CE as returned, which may be
                                    // null if the phase holds no control error, and writes its
                                    // verdict into qITest2 before the subtest is added.
                                    ObjComm.objhelper.GetT_terminate(qITest2, CE, GRQ_1);
                                    qITest.AddTest(qITest2);
                                }
                                else
                                {
                                    qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITest2.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITest2);
                                }

                                // Subtest 3 runs whenever CFG_1 was found, whatever the outcomes
                                // of subtests 1 and 2, so a full pass through this branch adds all
                                // three subtests.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITest3, CFG_1);
                                qITest.AddTest(qITest3);
                            }
                            else
                            {
                                // Without a CFG packet in the ping phase, only subtest 3 is
                                // recorded. Subtests 1 and 2 never reach qITest.
                                qITest3.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                                qITest3.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qITest3);
                            }
                        }
                        else
                        {
                            // This branch is reached when no ping phase precedes the configuration
                            // phase. Again only subtest 3 is recorded.
                            qITest3.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                            qITest3.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITest3);
                        }
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                        qITest1.UpdateTestDesc("Tester unable to send GRQ/cap packet");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    // No configuration phase is treated as termination on the illegal GRQ, located
                    // by its message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.GeneralRequest));
                    // On this path qITest holds a single subtest, filled in by
                    // ValidateIllegalPacketsTermination_Neg.
                    qITest.AddTest(qITest1);
                }
            }
            catch (Exception ex)
            {
                // Subtests added to qITest before the exception stay in place. The log line starts
                // with TestId, so a failure can be traced to this test.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BOTH, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return _IsPass;
        }

        /// <summary>
        /// The CFG prompt comes before the GRQ prompt. The count 2 matches the element count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            // Elements are checked in list order: the CFG prompt comes first, then the GRQ prompt,
            // matching the order in which the tester sends the packets.
            List<StatusMessageElement> _smElements = new List<StatusMessageElement>();
            StatusMessageElement _msgElement1 = new StatusMessageElement(MsgType.Configuration, false, 1);//CFG packet
            // Each element carries two operator texts, one for a received packet and one for a
            // missing packet. The missing-packet text asks the operator to adjust the coil.
            _msgElement1.strReceivedExpData = "Tester sent Configuration packet.";
            _msgElement1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            _smElements.Add(_msgElement1);
            StatusMessageElement _msgElement2 = new StatusMessageElement(MsgType.GeneralRequest, false, 2);//GRQ packet
            _msgElement2.strReceivedExpData = "Tester sent General Request data packet.";
            _msgElement2.strNotreceivedExpData = "Tester yet to send General Request data packet, please adjust the coil!";
            _smElements.Add(_msgElement2);
            // A new StatusMessage is built on every call, so ExecuteTestcase gets fresh elements
            // each run.
            StatusMessage smsg = new StatusMessage(_smElements, 2);
            return smsg;
        }

    }
    #endregion
}
