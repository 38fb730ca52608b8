/*
 * Runs one tester pass that injects a NEGO packet as the illegal packet, then grades the capture.
 * ExecuteTestcase starts the service and, for a selected case, starts test 18 of section 8 with
 * the decoded NEGO bytes. It then issues the illegal-data and response interactions, waits for the
 * expected messages and stores the capture as one QIvalidationhelper. ValidateTest() later reads
 * the helper at index 0, and the overload fills the result object with subresults for the NEGO
 * packet, T_terminate and the configuration packet. ExecuteTestcase must run first, or the list is
 * empty and the result becomes INVALID.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Same flow as the DSR/poll case, but the illegal packet is a NEGO packet built only from the
    /// decoded enum bytes, with no extra byte appended.
    /// </summary>
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_029 : QITestCases.iTestCase
    {
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest is called, since both read TestId and
        /// TestResultObject from it.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_029()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty; ValidateTest treats an empty list as an incomplete capture and reports
            // INVALID.
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // Start_Service is called even for an unselected case, and Stop_Service at the end is
            // reached on every path that does not throw.
            ObjComm.Start_Service(testCase.TestId);

            // An unselected case adds no helper, so a later ValidateTest outside manual mode
            // reports INVALID.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> payload = new List<byte>();
                // Unlike the DSR case, nothing is appended to the decoded payload.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_NEGO);

                // The number 18 and Section_8 match the TD_8_2_18 labels used in the subresults,
                // and the payload carries the NEGO bytes sent as the illegal packet.
                ObjComm.StartTestCase_V_1_3(18, CoilType.PTX_V1_3, SectionID.Section_8, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.IllegalData1, CoilType.PTX_V1_3, true, true);
                // The 500 ms pause separates the illegal-data interaction from the response
                // interaction.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Response, CoilType.PTX_V1_3, true, true);
                // AddStatusMsgs supplies the two messages this wait looks for, the configuration
                // packet and then NEGO, with the one-minute delay parameter as the limit.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Exactly one helper is added per run; only index 0 is validated.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_V1_3));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bResult;
        }
        /// <summary>
        /// Returns false on every path; the outcome is only written to testCase.TestResultObject.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload always returns false, so bResult stays false and callers must
                    // read the result object instead.
                    bResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The overall result is read back after the subresults are added and passed to
                    // UpdateTestResult again.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase added no helper, for example because the case
                    // was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bResult;
        }

        /// <summary>
        /// Always returns false; results go into qITest. Exceptions are logged and swallowed, so
        /// earlier subresults stay recorded.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;
            try
            {
                // Each subresult is added only on the paths that reach it: if the illegal phase or
                // the NEGO packet is missing, only subresult 1 is recorded; if the configuration
                // phase or its PT1 packet is missing, only subresult 3; otherwise all three.
                QITestResult TestCaserslt = new QITestResult("TD_8_2_18 : Verify NEGO packet", 1);
                QITestResult TestCaserslt1 = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult TestCaserslt2 = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);
                // A null result skips every check below and hands the capture to
                // ValidateIllegalPacketsTermination_Neg instead.
                QIPhaseControl qIPhaseControl_ = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.illegalpacket1, 0, 1);
                if (qIPhaseControl_ != null)
                {
                    // This NEGO packet is the reference: its start time goes into the PASS text
                    // and it is passed to GetT_terminate.
                    QIMsg qiMessage = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_, MsgType.NEGO, 1);
                    if (qiMessage != null)
                    {
                        // Provisional PASS; the adjacency check below may overwrite it with
                        // INVALID.
                        TestCaserslt.UpdateTestResult(TestResult.PASS);
                        // Only a configuration phase before the illegal phase is accepted.
                        QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, qIPhaseControl_.index);
                        if (qIPhaseControl != null)
                        {
                            QIMsg qiMessage_Active = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.PT1, 1);
                            // Without a PT1 packet in the configuration phase, only subresult 3 is
                            // recorded, as INVALID.
                            if (qiMessage_Active != null)
                            {
                                // The packet right after the configuration packet must be NEGO.
                                // qiMsg is not null-checked, so a missing packet ends in the catch
                                // block.
                                QIMsg qiMsg = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, qiMessage_Active);
                                // The index and timing mapped onto subresult 1 are those of the
                                // packet after the configuration packet, not of the NEGO packet
                                // found in the illegal phase.
                                ModuleHelper.Map_TestResult_Index_Timing(TestCaserslt, qiMsg.GlobalPktIndex, qiMsg.dStartTime, qiMsg.dStopTime);
                                // Only message types are compared: if the packet after PT1 is of
                                // type NEGO the subresult is PASS, and any other type makes it
                                // INVALID.
                                if (qiMsg.msgType == qiMessage.msgType)
                                {
                                    TestCaserslt.UpdateTestResult(TestResult.PASS);
                                    TestCaserslt.UpdateTestDesc("NEGO packet is sent next after to CFG packet at " + ModuleHelper.FormatTime(qiMessage.dStartTime, Units.microsecond));
                                    qITest.AddTest(TestCaserslt);
                                }
                                else
                                {
                                    TestCaserslt.UpdateTestResult(TestResult.INVALID);
                                    TestCaserslt.UpdateTestDesc("NEGO packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(TestCaserslt);
                                }
                                // The power-transfer phase is searched for from the illegal phase
                                // onward.
                                QIPhaseControl qiphasetemp = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, qIPhaseControl_.index, 1);
                                // When no power-transfer phase follows the illegal phase,
                                // subresult 2 is set to FAIL with the fixed text and no
                                // measurement is made.
                                if (qiphasetemp != null)
                                {
                                    // Returns null when no LOC packet is found, and the value goes
                                    // to GetT_terminate unchecked.
                                    QIMsg dummyMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphasetemp, MsgType.LOC, 1);
                                    ObjComm.objhelper.GetT_terminate(TestCaserslt1, dummyMsg, qiMessage);
                                    qITest.AddTest(TestCaserslt1);
                                }
                                else
                                {
                                    TestCaserslt1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    TestCaserslt1.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(TestCaserslt1);
                                }

                                // Runs on both T_terminate branches and checks the PT1 packet
                                // taken from the configuration phase.
                                ObjComm.objhelper.VerifyConfigurationPacket(TestCaserslt2, qiMessage_Active);
                                qITest.AddTest(TestCaserslt2);
                            }
                            else
                            {
                                TestCaserslt2.UpdateTestResult(TestResult.INVALID);
                                TestCaserslt2.UpdateTestDesc("Tester unable to send CFG packet , verify the set up and rerun.");
                                qITest.AddTest(TestCaserslt2);
                            }
                        }
                        else
                        {
                            // Subresult 1 was set to PASS above but is not added on this path, so
                            // only subresult 3 reaches qITest.
                            TestCaserslt2.UpdateTestResult(TestResult.INVALID);
                            TestCaserslt2.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(TestCaserslt2);
                        }
                    }
                    else
                    {
                        TestCaserslt.UpdateTestResult(TestResult.INVALID);
                        TestCaserslt.UpdateTestDesc("Tester unable to send NEGO packet");
                        qITest.AddTest(TestCaserslt);
                    }
                }
                else
                {
                    // The NEGO message length is passed so the termination check can judge the
                    // capture without an illegal-packet phase.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(TestCaserslt, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO));
                    qITest.AddTest(TestCaserslt);
                }
            }
            catch (Exception ex)
            {
                // Subresults added before the exception stay in qITest; the log line carries the
                // TestId.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bResult;
        }

        /// <summary>
        /// Builds the expected-message list that waitforvalidMsgs uses during ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lsmsg = new List<StatusMessageElement>();
            // The configuration packet is expected first, then NEGO; the count 2 below must match.
            StatusMessageElement ste_One = new StatusMessageElement(MsgType.PT1, false, 1) { strReceivedExpData = "Tester sent Configuration packet.", strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!" };
            lsmsg.Add(ste_One);
            StatusMessageElement ste_Two = new StatusMessageElement(MsgType.NEGO, false, 2) { strReceivedExpData = "Tester sent NEGO data packet.", strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!" };
            lsmsg.Add(ste_Two);
            StatusMessage sm = new StatusMessage(lsmsg, 2);
            return sm;
        }
    }
}
