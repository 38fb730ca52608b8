/*
 * Runs an illegal Specific Request test on the Tx pad. ExecuteTestcase decodes Illegal_SRQ_RPR
 * into a byte list for the tester sequence, walks through coil placement and removal, waits on the
 * CFG and SRQ status messages, and stores the capture. ValidateTest, called afterwards outside
 * manual mode, evaluates the first stored helper. The overload finds an SRQ in the first
 * configuration phase and the CFG in the ping phase before it. It then records three subtests: SRQ
 * sent right after CFG, T_terminate taken from the following power transfer phase, and the CFG
 * contents. When no configuration phase exists, it falls back to the illegal-packet termination
 * check.
 */
using System;
using System.Collections.Generic;

using QiDataModel.QITestCases;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    #region TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_016 :TEST_PTX_CPX_CFG_S05_ILL_016 specific code

    /// <summary>
    /// This validation handles an illegal Specific Request (SRQ/rpr) packet.
    /// </summary>
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_016 : iTestCase
    {
        /// <summary>
        /// Filled by the constructor from GetTesterCommCfgObject(false); all tester calls and
        /// packet helpers go through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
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
        /// Each selected run appends one helper, but ValidateTest evaluates only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;//List of callback validation.
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_016()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool _IsPass = false;
            // Start_Service and Stop_Service wrap both the selected and the unselected path.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> List = new List<Byte>();


                // The decoded bytes are handed to StartTestCase_V_1_3 as its last argument.
                List = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SRQ_RPR);

                ObjComm.StartTestCase_V_1_3(18, CoilType.Tx_Pad, SectionID.Tx_section_8, false, true, List);//PTx/Iso is placed on top of tx pad

                ObjComm.Pol_UserInteractions(TestAction.Coil_Placement, CoilType.Tx_Pad, true);

                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Coil_Removal, CoilType.Tx_Pad, true);
                // Waits with the one-minute delay on both status elements, CFG and then SRQ.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tx_Pad));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return _IsPass;
        }

        public bool ValidateTest()
        {
            bool _IsPass = false;

            // In manual mode the result object is not touched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    _IsPass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when nothing was captured, including runs where the test was not
                    // selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            return _IsPass;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _IsPass = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_2_18 : Verify SRQ/rpr packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);


                QIPhaseControl PTxcnfg1_Analysis = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration_Phase, expected_index: (int)PhaseIndex.FIRST_PHASE, expected_phaseNumber: 1);
                // Without a configuration phase matching FIRST_PHASE and phase number 1,
                // termination is checked against the Specific Request message length instead, and
                // only subtest 1 is recorded.
                if (PTxcnfg1_Analysis != null)
                {
                    QIMsg SRQ_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(PTxcnfg1_Analysis, MsgType.SpecificRequest, 1);
                    // A missing SRQ in the configuration phase records only subtest 1, as a
                    // complete fail.
                    if (SRQ_1 != null)
                    {
                        // The CFG packet is looked for in the ping phase that comes before the
                        // configuration phase's index; if there is no such phase, only subtest 3
                        // is recorded.
                        QIPhaseControl prevphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, PTxcnfg1_Analysis.index);
                        if (prevphase != null)
                        {
                            QIMsg CFG_1 = ObjComm.objhelper.GetExpectedPacketfromPhase(prevphase, MsgType.Configuration, 1);
                            // If no CFG packet exists in that ping phase, only subtest 3 is
                            // recorded, as a complete fail.
                            if (CFG_1 != null)
                            {
                                //(3)	Verify that the SRQ data packet is sent immediately after the CFG packet.
                                QIMsg CFG_2 = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, CFG_1, true);
                                // CFG_2 is the message right after CFG_1 in the whole capture,
                                // fetched with the flag true. Subtest 1 timing is mapped to CFG_2
                                // even when it is not an SRQ.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest1, CFG_2.GlobalPktIndex, CFG_2.dStartTime, CFG_2.dStopTime);
                                // Only the message types are compared: an SRQ right after the CFG
                                // passes, and any other type is a complete fail.
                                if (CFG_2.msgType == SRQ_1.msgType)
                                {
                                    qITest1.UpdateTestResult(TestResult.PASS);
                                    // The reported time is the start of SRQ_1, the first SRQ in
                                    // the configuration phase, not the start of CFG_2.
                                    qITest1.UpdateTestDesc("SRQ packet is sent next after to CFG packetat " + ModuleHelper.FormatTime(SRQ_1.dStartTime));
                                    qITest.AddTest(qITest1);
                                }
                                else
                                {
                                    qITest1.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                                    qITest1.UpdateTestDesc("SRQ packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qITest1);
                                }




                                //(6)  Calculate T_terminate between two adjacent start modulation(SRQ) and the end of SRQ packet.
                                QIPhaseControl CFGphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, PTxcnfg1_Analysis.index, 1);
                                // Despite its name, this is the power transfer phase searched from
                                // the configuration phase's index with phase number 1.
                                // GetT_terminate takes the first ControlError packet there
                                // together with SRQ_1 and writes subtest 2.
                                if (CFGphase != null)
                                {
                                    QIMsg CE = ObjComm.objhelper.GetExpectedPacketfromPhase(CFGphase, MsgType.ControlError, 1);
                                    ObjComm.objhelper.GetT_terminate(qITest2, CE, SRQ_1);
                                    qITest.AddTest(qITest2);
                                }
                                else
                                {
                                    // When no power transfer phase follows, subtest 2 fails with
                                    // this fixed description.
                                    qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITest2.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITest2);
                                }

                                // The CFG content check runs whenever CFG_1 was found, whatever
                                // subtests 1 and 2 returned.
                                ObjComm.objhelper.VerifyConfigurationPacket(qITest3, CFG_1);
                                qITest.AddTest(qITest3);
                            }
                            else
                            {
                                qITest3.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                                qITest3.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qITest3);
                            }
                        }
                        else
                        {
                            // A missing ping phase before the configuration phase is reported
                            // under subtest 3.
                            qITest3.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                            qITest3.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qITest3);
                        }
                    }
                    else
                    {
                        qITest1.UpdateTestResult(TestResult.TR_COMPLETE_FAIL);
                        qITest1.UpdateTestDesc("Tester unable to send SRQ/rpr packet");
                        qITest.AddTest(qITest1);
                    }
                }
                else
                {
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qITest1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.SpecificRequest));
                    qITest.AddTest(qITest1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, and subtests added before the throw stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BOTH, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return _IsPass;
        }

        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> _smElements = new List<StatusMessageElement>();
            // The CFG element has sequence 1 and the SRQ element has sequence 2; the StatusMessage
            // is built with a count of 2 to cover both.
            StatusMessageElement _msgElement1 = new StatusMessageElement(MsgType.Configuration, false, 1);//CFG packet
            _msgElement1.strReceivedExpData = "Tester sent Configuration packet.";
            _msgElement1.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            _smElements.Add(_msgElement1);
            StatusMessageElement _msgElement2 = new StatusMessageElement(MsgType.SpecificRequest, false, 2);//SRQ packet
            _msgElement2.strReceivedExpData = "Tester sent Specific Request data packet.";
            _msgElement2.strNotreceivedExpData = "Tester yet to send Specific Request data packet, please adjust the coil!";
            _smElements.Add(_msgElement2);
            StatusMessage smsg = new StatusMessage(_smElements, 2);
            return smsg;
        }

    }
    #endregion
}
