/*
 * Runs and judges the illegal ADT_1e test case on a PTX coil. ExecuteTestcase injects the ADT_1e
 * enum bytes plus one 0x55 byte and runs one power-transfer start and stop. It then waits for the
 * configuration and ADT_1e packets listed by AddStatusMsgs and stores the capture as one
 * QIvalidationhelper. ValidateTest runs after execution, validates only the first stored helper,
 * and reports BLANK_TEST when none exists. Given a Phase_3 phase with an SRQ_AUTH message, the
 * detailed check scores the ADT_1e payload, whether that packet directly follows the configuration
 * packet, T_terminate and the configuration packet. Without that phase,
 * ValidateIllegalPacketsTermination_Neg judges the capture.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using TelroTra;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// This class implements the TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_013 TestCase of the Section 8_2_17
    /// </summary>
    internal class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_013 : QiDataModel.QITestCases.iTestCase
    {
        #region Private Members

        /// <summary>
        /// Set once in the constructor from GetTesterCommCfgObject. It carries the session control
        /// used in execution and the objhelper used for every lookup in validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Supplies TestId and the TestResultObject used for selection and scoring. It must be set
        /// through testCase before either entry point runs.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one helper per selected run. ValidateTest reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion Private Members

        #region Public Properties

        /// <summary>
        ///  Returns/Sets class instance Testcase for interface member 'testCase'
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        ///  Returns/Sets class instance QI_TesterCommCfg for interface member 'ObjComm'
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Returns/Sets the internal monitoring data structure.
        /// </summary>
        /// <value>List of validation helpers holding the captured messages.</value>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion Public Properties

        #region Constructor and private methods

        /// <summary>
        /// This Constructor create instance for the Tester interface class.
        /// </summary>
        /// <remarks>None.</remarks>
        /// <param name="none">No parameters.</param>
        /// <returns>None.</returns>
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_013()
        {
            // With this empty list, ValidateTest before any execution sees Count 0 and reports
            // BLANK_TEST.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Constructor and private methods

        #region iTestCase Members
        /// <summary>
        /// Execute the test for TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_013
        /// </summary>
        /// <returns>bool true on sucess false on failure.</returns>
        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            // Start_Service and Stop_Service bracket the run whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId, null); // No argument, set test name as default
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> PacketData = new List<byte>();
                // The ADT_1e enum bytes form the base packet. The single 0x55 appended next is the
                // payload ValidateTest later expects in the Authdata element.
                PacketData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADT_1e);
                PacketData.Add(0x55);

                // The order is: start the session with these bytes, start power transfer, pause,
                // stop power transfer, then collect the messages.
                ObjComm.StartTestCase_V_1_3(17, CoilType.PTX_Coil, SectionID.Sec_8, false, true, PacketData);
                ObjComm.Pol_UserInteractions(TestAction.STARTPOWERTRANSFER, CoilType.PTX_Coil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOPPOWERTRANSFER, CoilType.PTX_Coil, true, true);
                // Uses the one-minute delay and the configuration and ADT_1e entries from
                // AddStatusMsgs. The returned messages form the single helper ValidateTest reads.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_Coil));
            }

            ObjComm.Stop_Service(testCase.TestId);
            // retStatus is never reassigned, so false is returned on every path.
            return retStatus;
        }

        /// <summary>
        /// Validates TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_013
        /// </summary>
        /// <returns>true: if data is valid, false: otherwise</returns>
        public bool ValidateTest()
        {
            bool retStatus = false;

            // Manual mode skips evaluation and leaves the result object unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The case's own result object is passed in as qITest, so the subtests are
                    // attached directly to it. The next line re-applies the TestResult it holds
                    // afterwards.
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Update No msgs received 
                    testCase.TestResultObject.UpdateTestResult(TestResult.BLANK_TEST);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Validates TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_013
        /// </summary>
        /// <returns>true: if data is valid, false: otherwise</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retStatus = false;

            try
            {
                /******************UPDATE TESTRESULTS AND DESC--START */
                QITestResult qIPPTerminateReqSubTest = new QITestResult("TD_8_2_17 : Verify ADT/1e packet", SectionNumbers.SubTest1);
                // All three subtests are built here and added only on the branches that reach
                // them, so one to three appear per run.
                QITestResult qITterminateSubtest = new QITestResult("TD_8_2_17 : Measure T_terminate", SectionNumbers.SubTest2);
                QITestResult qIRepeatedEnumeSubTest = new QITestResult("TD_8_2_17 : Verify Configuration Packet", SectionNumbers.SubTest3);
                /******************UPDATE TESTRESULTS AND DESC--END */
                double totaltimeinms = 0;
                // The same Phase_3 and SRQ_AUTH search is used to locate the phase that should
                // carry the ADT_1e packet. No match leads to the negative check.
                QIPhaseControl Phases_8_2_17 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_3, 0, 1, decodedmsgs.SRQ_AUTH);
                if (Phases_8_2_17 != null)
                {
                    // The ADT_1e packet must come from that phase. Its time is also the start
                    // point for T_terminate.
                    QIMsg TesterReqPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phases_8_2_17, MsgType.ADT_1e);
                    if (TesterReqPacket != null)
                    {
                        QIMsgElement ADchargestatus = ObjComm.objhelper.GetQIdecodedElement(TesterReqPacket.iMsgElements, MsgDecodedEnum.Authdata);
                        // Example: an Authdata value of 0x55, matching the byte appended in
                        // ExecuteTestcase, gives PASS. A value of 0x54 gives BLANK_TEST, and
                        // either value is shown in hex in the description.
                        if (ADchargestatus.ParamValue == 0x55)
                        {
                            qIPPTerminateReqSubTest.UpdateTestResult(TestResult.PASS);
                            qIPPTerminateReqSubTest.UpdateTestDesc("Tester sent ADT/1e data packet with payload as 0x" + ADchargestatus.ParamValue.ToString("X"));
                        }
                        else
                        {
                            qIPPTerminateReqSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                            qIPPTerminateReqSubTest.UpdateTestDesc("Tester sent ADT/1e data packet with payload as 0x" + ADchargestatus.ParamValue.ToString("X"));
                        }

                        // Looks back from the SRQ_AUTH phase's index for a Phase_2 phase holding
                        // the Tester configuration packet.
                        QIPhaseControl Previousphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_2, Phases_8_2_17.index);
                        if (Previousphase != null)
                        {
                            QIMsg ADAuthPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Previousphase, MsgType.Tester_ConfigCapabilities);
                            if (ADAuthPacket != null)
                            {

                                // Takes the message directly after the configuration packet in the
                                // full capture, compared by D_MSG_TYPE. Its type is then compared
                                // with the ADT_1e packet's type.
                                QIMsg TestercfgNxtPacket = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, ADAuthPacket, true, MsgDecodedEnum.D_MSG_TYPE);
                                
                                // The subtest is tied to the packet after the configuration packet
                                // before the order decision, so both outcomes carry its index and
                                // timing.
                                ModuleHelper.Map_TestResult_Index_Timing(qIPPTerminateReqSubTest, TestercfgNxtPacket.GlobalPktIndex, TestercfgNxtPacket.dStartTime, TestercfgNxtPacket.dStopTime);
                                // A payload mismatch keeps its result; otherwise the order result
                                // sets the subtest result.
                                if (TestercfgNxtPacket.msgType == TesterReqPacket.msgType)
                                {
                                    if (ADchargestatus.ParamValue == 0x55)
                                        qIPPTerminateReqSubTest.UpdateTestResult(TestResult.PASS);
                                    qIPPTerminateReqSubTest.UpdateTestDesc("ADT/1e packet is sent next immediate to CFG packetat " + TesterReqPacket.dStartTime.FormatTime(Units.MILLISECOND));
                                    qITest.AddTest(qIPPTerminateReqSubTest);
                                }
                                else
                                {
                                    // A wrong order sets BLANK_TEST even when the payload check
                                    // above passed.
                                    qIPPTerminateReqSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                                    qIPPTerminateReqSubTest.UpdateTestDesc("ADT/1e packet is not sent next immediate to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(qIPPTerminateReqSubTest);
                                }


                                #region Calculate T_terminate


                                // Searches the Power_Transfer_Phase phases from the SRQ_AUTH
                                // phase's index for BPPExited. GetT_terminate scores the gap from
                                // the ADT_1e packet to that message, and no such phase gives FAIL.
                                QIPhaseControl AnywhereonCoilPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, Phases_8_2_17.index, 1, decodedmsgs.BPPExited);
                                if (AnywhereonCoilPhase != null)
                                {
                                    QIMsg TestercfgExtPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(AnywhereonCoilPhase, MsgType.BPPExited);
                                    ObjComm.objhelper.GetT_terminate(qITterminateSubtest, TestercfgExtPacket, TesterReqPacket);
                                    qITest.AddTest(qITterminateSubtest);
                                }
                                else
                                {
                                    qITterminateSubtest.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    qITterminateSubtest.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITterminateSubtest);
                                }

                                #endregion Calculate T_terminate

                                #region Verify Config Count read Packet was sent with proper read count, start offset and address type

                                // Depends only on the configuration packet being present, not on
                                // the order or T_terminate outcome.
                                ObjComm.objhelper.VerifyConfigurationPacket(qIRepeatedEnumeSubTest, ADAuthPacket);
                                qITest.AddTest(qIRepeatedEnumeSubTest);
                                #endregion Verify Config Count read Packet was sent with proper read count, start offset and address type
                            }
                            else
                            {
                                // Without the configuration packet, only subtest 3 is reported,
                                // and the payload result in subtest 1 is not added.
                                qIRepeatedEnumeSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                                qIRepeatedEnumeSubTest.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qIRepeatedEnumeSubTest);
                            }

                        }
                        else
                        {
                            // With no Phase_2 phase before the SRQ_AUTH phase, only subtest 3 is
                            // reported, as BLANK_TEST.
                            qIRepeatedEnumeSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                            qIRepeatedEnumeSubTest.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qIRepeatedEnumeSubTest);
                        }
                    }
                    else
                    {
                        // The phase matched, but no ADT_1e packet was taken from it, so only
                        // subtest 1 is reported.
                        qIPPTerminateReqSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                        qIPPTerminateReqSubTest.UpdateTestDesc("Tester unable to send ADT/1e packet");
                        qITest.AddTest(qIPPTerminateReqSubTest);
                        // Error case
                    }
                }
                else
                {
                    // Negative path: subtest 1 is judged from the whole capture, given the message
                    // length EnumHelper maps to ADT_1e.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qIPPTerminateReqSubTest, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_1e));
                    qITest.AddTest(qIPPTerminateReqSubTest);
                }
            }
            catch(Exception et)
            {
                // An exception is only logged. Subtests added before it stay on qITest, and false
                // is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + et);
            }
            return retStatus;
        }

        /// <summary>
        /// Lists what waitforvalidMsgs tracks: the Tester configuration packet, then the ADT_1e
        /// packet, each with the prompts shown while it is missing and once it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listmsgs = new List<StatusMessageElement>();
            StatusMessageElement Cnfgpacket = new StatusMessageElement(MsgType.Tester_ConfigCapabilities, false, 1);
            Cnfgpacket.strReceivedExpData = "Tester sent Configuration packet.";
            Cnfgpacket.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            listmsgs.Add(Cnfgpacket);
            StatusMessageElement SRQPacket = new StatusMessageElement(MsgType.ADT_1e, false, 2);
            SRQPacket.strReceivedExpData = "Tester sent ADT/1e data packet.";
            SRQPacket.strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!";
            listmsgs.Add(SRQPacket);
            return (new StatusMessage(listmsgs, 2));
        }
        #endregion iTestCase Members

    }
}
