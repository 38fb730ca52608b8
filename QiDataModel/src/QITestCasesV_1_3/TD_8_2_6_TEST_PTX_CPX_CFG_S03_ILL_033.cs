/*
 * Sends a PROPRIETARY_5 packet during the configuration phase and checks how the capture turned
 * out. ExecuteTestcase starts the tester service, puts the type byte in front of a helper payload,
 * and sends it on coil A. It then waits using the status message from AddStatusMsgs and stores the
 * capture as a QIvalidationhelper. ValidateTest reads the first stored helper, locates one
 * configuration phase and looks for both the Prop/5 packet and the Identification packet inside
 * it. It then looks for a post-illegal phase to measure T_terminate. Results land on the case's
 * result object as up to three numbered subtests, so ExecuteTestcase has to run first.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using TelroTra;
using QiDataModel.QITestCases;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Simulate BSUT Transmitting PROP/5 Data Packet
    /// </summary>
    class TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_033 : iTestCase
    {
        /// <summary>
        /// Set by the caller before ExecuteTestcase or ValidateTest runs; neither method checks it
        /// for null.
        /// </summary>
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
        /// <summary>
        /// Filled by the constructor from GetTesterCommCfgObject(false). It carries all service,
        /// send, wait and lookup calls.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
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
        /// One entry is appended per selected execution. Validation uses only the first, so entries
        /// from repeat runs on the same instance are not read.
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
        /// Overwritten by UpdatePayload before use, so its initial empty value is never sent.
        /// </summary>
        private List<byte> payload = new List<byte>();
        public TD_8_2_6_TEST_PTX_CPX_CFG_S03_ILL_033()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // Started before the selection check and stopped unconditionally at the end, so the
            // service pair runs even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, (int)TestResultSummary.MSGS_NOT_RECEIVED_BSUT_LESS_0);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The helper's returned bytes become the packet body after the type byte.
                payload = ObjComm.objhelper.UpdatePayload(88);
                List<byte> PktContent = new List<byte>();
                {
                    PktContent.Add((byte)MsgType.PROPRIETARY_5);
                }
                PktContent.AddRange(payload);
                // Only PktContent varies from the sibling ILL cases; the other positional
                // arguments match theirs exactly.
                ObjComm.StartTestCase_V_1_3(6, CoilType.CoilA, (TeldeVio.SectionID)8, false, true, PktContent, false, -1, true, 0, false, false);
                // START, a fixed WaitFor(500) pause and WAIT run in this order before the message
                // wait.
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.START, CoilType.CoilA, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TeldeVio.TestAction.WAIT);
                // Receives the _1_MinutesDelay timing parameter and the status message from
                // AddStatusMsgs. The capture is fetched only after this returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the messages gathered by the wait, tagged with no compliance subtest and
                // coil A, as the entry ValidateTest reads.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CoilA));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return retval;
        }
        public bool ValidateTest()
        {
            bool retval = false;
            // Manual mode skips validation entirely and returns false, leaving the result object
            // untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates only index 0. The subtests land on the case's result object, and
                    // its TestResult is then written back through UpdateTestResult.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture exists when execution was unselected, never ran or stopped before
                    // storing one, so the case becomes NOT_PERFORMED.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NOT_PERFORMED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");

                }
            }
            return retval;
        }
        /// <summary>
        /// Up to three numbered subtests are added to qITest depending on the branch taken.
        /// Exceptions are logged with the test id and swallowed, keeping any subtests already
        /// added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                QITestResult QItItest = new QITestResult("TD_8_2_6 : Verify Prop/5 packet", 1);
                QITestResult QIExtValidate = new QITestResult("TD_8_2_6 : Verify Ext bit field", 2);
                QITestResult QITterminate = new QITestResult("TD_8_2_6 : Measure T_terminate", 3);
                double startTimeoffset = 0;
                // Asks for the configuration phase with 2 where ILL_032 passes 1, and searches the
                // phase found here directly for the Prop/5 packet. There is no separate
                // ILLEGAL_PACKET_PHASE lookup.
                QIPhaseControl QICP_illegalPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_ENTER_CONFIGURATION_PHASE, 0, 2, MsgType.POWER_TRANSMITTER);
                if (QICP_illegalPhase != null)
                {
                    QIMsg QImsg = ObjComm.objhelper.GetExpectedPacketfromPhase(QICP_illegalPhase, MsgType.PROPRIETARY_5, 1);
                    if (QImsg != null)
                    {
                        // A found packet passes subtest 1 and records its global index and timing;
                        // the description shows the start time in ms.
                        ModuleHelper.Map_TestResult_Index_Timing(QItItest, QImsg.GlobalPktIndex, QImsg.dStartTime, QImsg.dStopTime);
                        QItItest.UpdateTestResult(TestResult.PASS);
                        QItItest.UpdateTestDesc("Tester sent Prop/5 data packet at " + ModuleHelper.FormatTime(QImsg.dStartTime, Units.MS));
                        qITest.AddTest(QItItest);

                        // The Identification packet comes from the same phase as the Prop/5 packet
                        // and is handed on as returned, including null.
                        QIMsg QImsgA = ObjComm.objhelper.GetExpectedPacketfromPhase(QICP_illegalPhase, MsgType.Identification, 1);
                        ObjComm.objhelper.VerifyIdentificationPacket(QIExtValidate, QImsgA, 1);
                        qITest.AddTest(QIExtValidate);

                        // The post-illegal phase is looked up from the index of the phase found
                        // above.
                        QIPhaseControl QIPostillegalPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.POST_ILLEGAL_PACKET_PHASE, QICP_illegalPhase.index, 1, MsgType.POWER_TRANSMITTER);
                        if (QIPostillegalPhase != null)
                        {
                            QIMsg QImsgend = ObjComm.objhelper.GetExpectedPacketfromPhase(QIPostillegalPhase, MsgType.EndPowerTransfer, 1);
                            // Fills subtest 3 from the EndPowerTransfer message and the Prop/5
                            // packet.
                            ObjComm.objhelper.GetT_terminate(QITterminate, QImsgend, QImsg);
                            qITest.AddTest(QITterminate);

                        }
                        else
                        {
                            // No post-illegal phase means subtest 3 is set to FAIL with fixed text
                            // and no measurement.
                            QITterminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            QITterminate.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(QITterminate);
                        }
                    }
                    else
                    {
                        // The phase holds no Prop/5 packet, so only subtest 1 is reported, as
                        // NOT_PERFORMED.
                        QItItest.UpdateTestResult(TestResult.NOT_PERFORMED);
                        QItItest.UpdateTestDesc("Tester unable to send Prop/5 packet, Verify the setup and rerun");
                        qITest.AddTest(QItItest);
                    }

                }
                else
                {
                    // Here a missing configuration phase goes to the termination check with the
                    // PROPRIETARY_5 message length instead of being reported NOT_PERFORMED. Only
                    // subtest 1 is added.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(QItItest, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.PROPRIETARY_5));
                    qITest.AddTest(QItItest);
                }
            }
            catch (Exception ex)
            {
                // Reads testCase.TestId, so testCase must be non-null on this path too.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.WRITE_DEBUG, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retval;

        }

        /// <summary>
        /// Single-element status message for the wait in ExecuteTestcase. It expects PROPRIETARY_5
        /// and supplies the received and not-yet-received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> smelements = new List<StatusMessageElement>();
            StatusMessageElement smelement = new StatusMessageElement(MsgType.PROPRIETARY_5, false, 1, MsgDecodedEnum.NOT_APPLICABLE);
            smelement.strReceivedExpData = "Tester sent Prop/5 data packet.";
            smelement.strNotreceivedExpData = "Tester yet to send Prop/5 data packet, please adjust the coil!";
            smelements.Add(smelement);

            return new StatusMessage(smelements, 1);
        }
    }
}
