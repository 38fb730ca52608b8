/*
 * Runs and judges one illegal-packet test case on a PTX coil. ExecuteTestcase asks the shared
 * tester communication object to inject the bytes for the Illegal_SRQ_RPR entry and runs one
 * power-transfer start and stop. It then waits for the configuration and Specific Request packets
 * listed by AddStatusMsgs and stores the capture as one QIvalidationhelper. ValidateTest is meant
 * to run after ExecuteTestcase: it reads only the first stored helper, and with none stored it
 * marks the case BLANK_TEST. The two-argument ValidateTest looks for a Phase_4 Specific Request
 * and, when it finds one, scores packet order, T_terminate and the configuration packet. When it
 * finds none, it hands the capture to ValidateIllegalPacketsTermination_Neg.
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
    /// This class implements the TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_002 TestCase of the Section 8_2_17
    /// </summary>
    internal class TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_002 : QiDataModel.QITestCases.iTestCase
    {
        #region Private Members

        /// <summary>
        /// Set once in the constructor from GetTesterCommCfgObject. Execution and validation both
        /// go through it, and validation also uses its objhelper for the phase and packet searches.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Supplies TestId for the service start and stop, and the TestResultObject whose
        /// m_IsSelected gates execution and which receives the subtests. It stays null until set
        /// through testCase, so it must be set before either entry point runs.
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
        public TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_002()
        {
            // With the list created here, calling ValidateTest before any execution finds Count 0
            // and reports BLANK_TEST instead of touching a null list.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion Constructor and private methods

        #region iTestCase Members
        /// <summary>
        /// Execute the test for TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_002
        /// </summary>
        /// <returns>bool true on sucess false on failure.</returns>
        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            // Start_Service runs before the selection check and Stop_Service runs after it. An
            // unselected case therefore still opens and closes the service but injects and
            // captures nothing.
            ObjComm.Start_Service(testCase.TestId, null); // No argument, set test name as default
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> PacketData = new List<byte>();
                // The injected payload is whatever EnumDecodeV_1_3 returns for Illegal_SRQ_RPR,
                // with nothing appended.
                PacketData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SRQ_RPR);

                // The sequence is: start the session with these bytes, start power transfer,
                // pause, stop power transfer, then collect the messages.
                ObjComm.StartTestCase_V_1_3(17, CoilType.PTX_Coil, SectionID.Sec_8, false, true, PacketData);
                ObjComm.Pol_UserInteractions(TestAction.STARTPOWERTRANSFER, CoilType.PTX_Coil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOPPOWERTRANSFER, CoilType.PTX_Coil, true, true);
                // The status list from AddStatusMsgs and the one-minute delay from
                // QITimingParameters go to waitforvalidMsgs. The messages returned afterwards by
                // Getupdatedmsgs become the single helper that ValidateTest reads.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_Coil));
            }

            ObjComm.Stop_Service(testCase.TestId);
            // retStatus is never reassigned here, so the method returns false whether or not the
            // case was selected.
            return retStatus;
        }

        /// <summary>
        /// Validates TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_002
        /// </summary>
        /// <returns>true: if data is valid, false: otherwise</returns>
        public bool ValidateTest()
        {
            bool retStatus = false;

            // In manual mode no evaluation happens, the result object is left as it is, and false
            // is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The case's own result object is passed in as qITest, so the subtests are
                    // added straight onto it. The next line then re-applies the TestResult that
                    // object holds after those additions.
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
        /// Validates TD_8_2_17_TEST_PTX_CPX_CFG_S05_ILL_002
        /// </summary>
        /// <returns>true: if data is valid, false: otherwise</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retStatus = false;

            try
            {
                /******************UPDATE TESTRESULTS AND DESC--START */
                QITestResult qIPPTerminateReqSubTest = new QITestResult("TD_8_2_17 : Verify SRQ/rpr packet", SectionNumbers.SubTest1);
                QITestResult qITterminateSubtest = new QITestResult("TD_8_2_17 : Measure T_terminate", SectionNumbers.SubTest2);
                QITestResult qIRepeatedEnumeSubTest = new QITestResult("TD_8_2_17 : Verify Configuration Packet", SectionNumbers.SubTest3);
                /******************UPDATE TESTRESULTS AND DESC--END */
                double totaltimeinms = 0;
                // Searches for a Phase_4 phase carrying a Specific Request, passing 0 where the
                // later BPPExited search passes this phase's index. A null result selects the
                // negative check at the bottom.
                QIPhaseControl Phases_8_2_17 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_4, 0, 1, MsgType.SpecificRequest);
                if (Phases_8_2_17 != null)
                {
                    QIMsg TesterReqPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Phases_8_2_17, MsgType.SpecificRequest);
                    if (TesterReqPacket != null)
                    {
                        #region Verify SRQ/rpr packet was sent immediately after Config packet.
                        // Looks back from the SRQ phase's index for a Phase_2 phase, which should
                        // hold the Tester configuration packet the SRQ is checked against.
                        QIPhaseControl Previousphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_2, Phases_8_2_17.index);
                        if (Previousphase != null)
                        {
                            QIMsg TestercfgPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(Previousphase, MsgType.Tester_ConfigCapabilities);
                            if (TestercfgPacket != null)
                            {
                                // Takes the message directly after the configuration packet in the
                                // full capture, compared by D_MSG_TYPE. Subtest 1 passes only when
                                // that message has the same type as the SRQ packet. If there is no
                                // next message, subtest 1 is never added, but T_terminate and the
                                // configuration check still run.
                                QIMsg TestercfgNxtPacket = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, TestercfgPacket, true, MsgDecodedEnum.D_MSG_TYPE);
                                if (TestercfgNxtPacket != null)
                                {
                                    if (TestercfgNxtPacket.msgType == TesterReqPacket.msgType)
                                    {
                                        qIPPTerminateReqSubTest.UpdateTestResult(TestResult.PASS);
                                        qIPPTerminateReqSubTest.UpdateTestDesc("SRQ packet is send next immediate to CFG packet");
                                        qITest.AddTest(qIPPTerminateReqSubTest);
                                    }
                                    else
                                    {
                                        // A wrong order is scored BLANK_TEST with a rerun hint,
                                        // not FAIL.
                                        qIPPTerminateReqSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                                        qIPPTerminateReqSubTest.UpdateTestDesc("SRQ packet is not send next immediate to CFG packet, Verify the setup and rerun");
                                        qITest.AddTest(qIPPTerminateReqSubTest);
                                    }
                                    // Ties the subtest to the packet that followed the
                                    // configuration packet, using its global index and start and
                                    // stop times, on both branches.
                                    ModuleHelper.Map_TestResult_Index_Timing(qIPPTerminateReqSubTest, TestercfgNxtPacket.GlobalPktIndex, TestercfgNxtPacket.dStartTime, TestercfgNxtPacket.dStopTime);
                                }

                                #region Calculate T_terminate

                                // Searches the Power_Transfer_Phase phases, starting from the SRQ
                                // phase's index, for a BPPExited message. GetT_terminate then
                                // scores the gap between the SRQ packet and that message. If no
                                // such phase exists, subtest 2 is a FAIL.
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

                                // The configuration packet check depends only on the configuration
                                // packet having been found, not on the order or timing outcomes
                                // above.
                                ObjComm.objhelper.VerifyConfigurationPacket(qIRepeatedEnumeSubTest, TestercfgPacket);
                                qITest.AddTest(qIRepeatedEnumeSubTest);
                                #endregion Verify Config Count read Packet was sent with proper read count, start offset and address type
                            }
                            else
                            {
                                // Without a configuration packet, subtests 1 and 2 are skipped and
                                // only subtest 3 is reported.
                                qIRepeatedEnumeSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                                qIRepeatedEnumeSubTest.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(qIRepeatedEnumeSubTest);
                            }
                        }
                        else
                        {
                            // When no Phase_2 phase precedes the SRQ phase, only subtest 3 is
                            // reported, as BLANK_TEST.
                            qIRepeatedEnumeSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                            qIRepeatedEnumeSubTest.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(qIRepeatedEnumeSubTest);
                        }
                        #endregion Verify SRQ/rpr packet was sent immediately after Config packet.
                    }
                    else
                    {
                        // A Phase_4 phase matched, but no Specific Request packet was taken from
                        // it, so only subtest 1 is reported.
                        qIPPTerminateReqSubTest.UpdateTestResult(TestResult.BLANK_TEST);
                        qIPPTerminateReqSubTest.UpdateTestDesc("Tester unable to send SRQ/rpr packet");
                        qITest.AddTest(qIPPTerminateReqSubTest);
                        // Error case
                    }
                }
                else
                {
                    // Negative path: no SRQ phase was found, so subtest 1 is judged from the whole
                    // capture, given the message length EnumHelper maps to SpecificRequest.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(qIPPTerminateReqSubTest, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.SpecificRequest));
                    qITest.AddTest(qIPPTerminateReqSubTest);
                }
            }
            catch (Exception e)
            {
                // An exception ends validation with only a debug-log entry. Subtests already added
                // stay on qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + e);
            }
            return retStatus;
        }

        /// <summary>
        /// Builds the list waitforvalidMsgs tracks: the Tester configuration packet first, then the
        /// Specific Request. Each entry carries the prompt shown while it is still missing and the
        /// text shown once it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> listmsgs = new List<StatusMessageElement>();
            StatusMessageElement Cnfgpacket = new StatusMessageElement(MsgType.Tester_ConfigCapabilities, false, 1);
            Cnfgpacket.strReceivedExpData = "Tester sent Configuration packet.";
            Cnfgpacket.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            listmsgs.Add(Cnfgpacket);
            StatusMessageElement SRQPacket = new StatusMessageElement(MsgType.SpecificRequest, false, 2);
            SRQPacket.strReceivedExpData = "Tester sent Specific Request data packet.";
            SRQPacket.strNotreceivedExpData = "Tester yet to send Specific Request data packet, please adjust the coil!";
            listmsgs.Add(SRQPacket);
            return (new StatusMessage(listmsgs, 2));
        }
        #endregion iTestCase Members

    }
}
