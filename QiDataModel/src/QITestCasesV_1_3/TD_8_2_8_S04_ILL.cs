/*
 * Four test-case classes that each drive the tester through one scripted packet scenario on the
 * primary coil and then grade the captured message trace. Each class works in two steps.
 * ExecuteTestcase starts the section-8 sequence with a payload chosen from
 * AdditionalTestcasesEnum_V_1_3, waits for the expected packet and stores the captured messages as
 * a QIvalidationhelper. ValidateTest reads the first stored helper, finds phases and packets
 * through ObjComm.objhelper, and adds PASS, FAIL or TR_NONE sub-results to the case's
 * QITestResult. The last three classes share one validation shape; the first checks for a
 * signal-strength packet that follows an identification packet.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case whose payload is built from Illegal_SIG. It passes when the tester answers an
    /// identification packet with a signal-strength packet whose decoded payload equals 226, and it
    /// also measures the termination time after that packet.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_002 : iTestCase
    {
        /// <summary>
        /// Case metadata set by the caller. Every method reads TestId and TestResultObject from it,
        /// so it must be assigned before ExecuteTestcase or ValidateTest is called.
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
        /// Communication object taken from QI_TesterCommCfg.GetTesterCommCfgObject in the
        /// constructor; the setter lets a caller replace it.
        /// </summary>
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
        /// Captures appended by ExecuteTestcase; ValidateTest only ever grades element 0.
        /// </summary>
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Fetches the communication object and creates an empty capture list, so ValidateTest sees
        /// Count == 0 rather than a null list if no run happened.
        /// </summary>
        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Runs the scenario and records the trace. The return value stays false; the outcome is
        /// reported later through ValidateTest and the TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // The service is started before the selection check and stopped after it, so
            // Start_Service and Stop_Service are paired even when the case is not selected and
            // nothing runs.
            ObjComm.Start_Service(testCase.TestId);
            // An unselected case adds no capture, and a later ValidateTest then reports FAIL for
            // missing messages.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> payload = new List<byte>();
                // Converts the scenario enum into the payload bytes that StartTestCase_V_1_3 sends
                // to the tester.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SIG);
               
                // Starts sequence 8 on the primary coil in SECTION_8 with the two flags false and
                // true. The same arguments are used by all four classes; only the payload differs.
                ObjComm.StartTestCase_V_1_3(8, CoilType.PRIMARY_COIL, SectionID.SECTION_8, false, true, payload);
                // Disables the user interaction, pauses with WaitFor(500), then switches to
                // LoadMod. The pause keeps the two interaction changes from being issued back to
                // back.
                ObjComm.Pol_UserInteractions(TestAction.Disabled, CoilType.PRIMARY_COIL, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LoadMod, CoilType.PRIMARY_COIL, true);
                // Blocks until the packet described by AddStatusMsgs is seen or the one-minute
                // delay from QITimingParameters runs out. The 10 and iFWmsupdateCount are passed
                // through unchanged.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshots whatever messages were collected, whether or not the wait succeeded,
                // so validation can still grade a partial trace.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            // Runs after both paths of the selection check, closing the service that was started
            // above.
            ObjComm.Stop_Service(testCase.TestId);
            return retval;
        }
        /// <summary>
        /// Grades the stored capture only in automatic mode. When ModuleHelper.IsManualMode is
        /// true, nothing is written and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            if (ModuleHelper.IsManualMode == false)
            {
                // An empty list means ExecuteTestcase never stored a capture, so the case fails
                // with a setup message instead of grading.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are added to TestResultObject inside the overload. The next line
                    // then passes the object's current TestResult back through UpdateTestResult.
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        /// <summary>
        /// Walks the captured phases in order: identification phase, identification packet, the
        /// immediately following backscatter message, the ping phase after it, the signal-strength
        /// packet, and the termination phase. Each missing step selects its own outcome. The return
        /// value stays false; results go into qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                // ttest holds the packet check (index 1) and ttest1 holds the T_terminate
                // measurement (index 2). Each is added to qITest only on the branch that fills it.
                QITestResult ttest = new QITestResult("TD_8_2_8 : Verify Signal strength packet", 1);
                QITestResult ttest1 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                // Index 0 asks for the first identification phase in the capture. Its index later
                // anchors the searches for the ping and termination phases.
                QIPhaseControl configPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification, 0);
                if (configPhase != null)
                {
                    // Takes the first identification packet in that phase as the reference point
                    // for the reply search.
                    QIMsg ssPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.Identification, 1);
                    // Finds the message right after the identification packet, limited to
                    // MR1_BACKSCATTER_MESSAGING; the false flag is passed as is.
                    QIMsg ssPkt_Rsp = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, ssPkt, false, MsgDecodedEnum.MR1_BACKSCATTER_MESSAGING);
                    // The null-conditional makes a missing reply compare as not equal, so both "no
                    // reply" and "wrong reply type" go to the illegal-packet termination check
                    // below.
                    if ((ssPkt_Rsp?.msgType == MsgType.SignalStrength))
                    {
                       
                        // Searches for the first ping phase at or after the identification phase's
                        // index, so a ping phase from earlier in the trace is not matched.
                        QIPhaseControl idPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, configPhase.index, 1);
                        QIMsg idPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(idPhase, MsgType.SignalStrength,1);
                        if (idPkt != null)
                        {
                            // Stores the packet's global index and start and stop times on ttest
                            // so the report can point to it in the trace.
                            ModuleHelper.Map_TestResult_Index_Timing(ttest, idPkt.GlobalPktIndex, idPkt.dStartTime, idPkt.dStopTime);
                            QIMsgElement matchStatus = ObjComm.objhelper.GetQIdecodedElement(idPkt.iMsgElements, MsgDecodedEnum.payload);
                            // The test passes only when the decoded payload equals 226. Both
                            // outcomes print ParamValue in hexadecimal, so a FAIL shows the value
                            // that was actually sent.
                            if (matchStatus.DecodedVal == 226)
                            {
                                ttest.UpdateTestResult(TestResult.PASS);
                                // ToString("X") gives uppercase hex without a prefix, hence the
                                // literal "0x". For example, a ParamValue of 226 would print as
                                // 0xE2.
                                ttest.UpdateTestDesc("Tester sent SS data packet with payload as 0x" + matchStatus.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(idPkt.dStartTime));

                            }
                            else
                            {
                                ttest.UpdateTestResult(TestResult.FAIL);
                                ttest.UpdateTestDesc("Tester sent SS data packet with payload as 0x" + matchStatus.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(idPkt.dStartTime));
                            }
                            // The packet verdict is recorded before the termination timing, so it
                            // appears in the report even if the timing step throws.
                            qITest.AddTest(ttest);

                            // Looks for the first termination phase after the identification
                            // phase. Its termination packet and the signal-strength packet are the
                            // two endpoints passed to GetT_terminate.
                            QIPhaseControl qITerm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, configPhase.index, 1);
                            if (qITerm != null)
                            {
                                QIMsg termPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qITerm, MsgType.Termination, 1);
                                // GetT_terminate fills ttest1's result and description from the
                                // two packets.
                                ObjComm.objhelper.GetT_terminate(ttest1, termPkt, idPkt);
                                qITest.AddTest(ttest1);



                            }
                            else
                            {
                                // No termination phase was captured, so no time can be measured.
                                // The result is TR_NONE rather than FAIL.
                                ttest1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                ttest1.UpdateTestResult(TestResult.TR_NONE);
                                qITest.AddTest(ttest1);

                            }

                        }
                        else
                        {
                            // An identification reply of the right type existed, but no
                            // signal-strength packet was found in the ping phase, so the packet
                            // check fails.
                            ttest.UpdateTestResult(TestResult.FAIL);
                            ttest.UpdateTestDesc("Tester unable to send Signal strength packet in place of Identification packet,Verify the setup and rerun");
                            qITest.AddTest(ttest);
                        }
                    }
                    else
                    {
                        // When the expected reply is missing, grading is handed to the shared
                        // illegal-packet termination check. It is given the signal-strength
                        // message length and writes into ttest.
                        ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(ttest, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.SignalStrength));
                        qITest.AddTest(ttest);
                    }
                }
                else
                {
                    ttest.UpdateTestResult(TestResult.FAIL);
                    ttest.UpdateTestDesc("Tester unable to enter configuration phase, Verify the setup and rerun");
                    qITest.AddTest(ttest);
                }

            }
            catch (Exception e)
            {
                // Any exception is logged with the test id and not rethrown. Sub-results added
                // before the exception stay in qITest, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Debug_Mode_Basic, testCase.TestId + " --> ValidateTest()" +e);

            }
            return retval;
        }
        /// <summary>
        /// Describes the one packet waitforvalidMsgs must see: a SignalStrength backscatter
        /// message, with the operator texts for the received and not-yet-received cases. The
        /// trailing 1 matches the single element.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> slist = new List<StatusMessageElement>();
            StatusMessageElement s1 = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.MR1_BACKSCATTER_MESSAGING);
            s1.strReceivedExpData = "Tester sent SS data packet.";
            s1.strNotreceivedExpData = "Tester yet to send SS data packet, please adjust the coil!";
            slist.Add(s1);
            return new StatusMessage(slist, 1);
        }
    }

    /// <summary>
    /// Test case whose payload is built from EPT_NULL. It passes when the configuration phase holds
    /// an EndPowerTransfer packet with reason code 0, then times termination from that packet.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_003 : iTestCase
    {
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Same start, interaction, wait and capture sequence as the other classes. Only the
        /// payload enum and the status message differ.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retval = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> payload = new List<byte>();
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);
                ObjComm.StartTestCase_V_1_3(8, CoilType.PRIMARY_COIL, SectionID.SECTION_8, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.Disabled, CoilType.PRIMARY_COIL, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LoadMod, CoilType.PRIMARY_COIL, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retval;
        }
        /// <summary>
        /// Same automatic-mode gate and empty-capture FAIL as the other classes, delegating to the
        /// overload below.
        /// </summary>
        public bool ValidateTest()
        {
            bool retval = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        /// <summary>
        /// Validation tree: first configuration phase, first EndPowerTransfer packet in it,
        /// reason_code check, then termination timing. If no configuration phase was captured, the
        /// illegal-packet termination check decides instead.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                QITestResult ttest = new QITestResult("TD_8_2_8 : Verify EPT packet", 1);
                QITestResult ttest1 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                // Index 0 selects the first configuration phase. Its index anchors the later
                // termination-phase search.
                QIPhaseControl configPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0);
                if (configPhase != null)
                {
                    // A missing EPT packet leaves ttest1 unused; only the FAIL for ttest is added.
                    QIMsg eptPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.EndPowerTransfer, 1);
                    if (eptPkt != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(ttest, eptPkt.GlobalPktIndex, eptPkt.dStartTime, eptPkt.dStopTime);
                        QIMsgElement matchStatus = ObjComm.objhelper.GetQIdecodedElement(eptPkt.iMsgElements, MsgDecodedEnum.reason_code);
                        // A reason code of 0 passes; any other value fails, and the FAIL
                        // description does not show the code.
                        if (matchStatus.DecodedVal == 0)
                        {
                            ttest.UpdateTestResult(TestResult.PASS);
                            ttest.UpdateTestDesc("Tester sent EPT/null data packet at " + ModuleHelper.FormatTime(eptPkt.dStartTime));

                        }
                        else
                        {
                            ttest.UpdateTestResult(TestResult.FAIL);
                            ttest.UpdateTestDesc("Tester unable to send EPT/null data packet");
                        }
                        qITest.AddTest(ttest);

                        // The termination phase is searched from the configuration phase's index.
                        // T_terminate is measured from the EPT packet to the termination packet.
                        QIPhaseControl qITerm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, configPhase.index, 1);
                        if (qITerm != null)
                        {
                            QIMsg termPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qITerm, MsgType.Termination, 1);
                            ObjComm.objhelper.GetT_terminate(ttest1, termPkt, eptPkt);
                            qITest.AddTest(ttest1);



                        }
                        else
                        {
                            // Without a termination phase the timing is left as TR_NONE with an
                            // explanatory description.
                            ttest1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            ttest1.UpdateTestResult(TestResult.TR_NONE);
                            qITest.AddTest(ttest1);

                        }

                    }
                    else
                    {
                        ttest.UpdateTestResult(TestResult.FAIL);
                        ttest.UpdateTestDesc("Tester unable to send EPT packet,Verify the setup and rerun");
                        qITest.AddTest(ttest);
                    }
                }
                else
                {
                    // This branch runs when no configuration phase exists, and passes the
                    // EndPowerTransfer message length to the shared check.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(ttest,qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.EndPowerTransfer));
                    qITest.AddTest(ttest);
                }

            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Debug_Mode_Basic, testCase.TestId + "--> ValidateTest()" +e);

            }
            return retval;
        }
        /// <summary>
        /// One-element status list telling waitforvalidMsgs to wait for an EndPowerTransfer
        /// backscatter message.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> slist = new List<StatusMessageElement>();
            StatusMessageElement s1 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.MR1_BACKSCATTER_MESSAGING);
            s1.strReceivedExpData = "Tester sent EPT data packet.";
            s1.strNotreceivedExpData = "Tester yet to send EPT data packet, please adjust the coil!";
            slist.Add(s1);
            return new StatusMessage(slist, 1);
        }

    }

    /// <summary>
    /// Test case whose payload is built from Illegal_RP8. It passes when the configuration phase
    /// holds an 8-bit received-power packet whose optional field has a ParamValue of 99, then
    /// measures the termination time.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_004 : iTestCase
    {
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retval = false;
            // This class and the next pass TestId.ToString() to the service calls, while the first
            // two pass TestId directly.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> payload = new List<byte>();
                // Selects the RP8 scenario payload; the rest of the run matches the other classes.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_RP8);
                ObjComm.StartTestCase_V_1_3(8, CoilType.PRIMARY_COIL, SectionID.SECTION_8, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.Disabled, CoilType.PRIMARY_COIL, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LoadMod, CoilType.PRIMARY_COIL, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retval;
        }
        public bool ValidateTest()
        {
            bool retval = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                QITestResult ttest = new QITestResult("TD_8_2_8 : Verify RP8 packet", 1);
                QITestResult ttest1 = new QITestResult("TD_8_2_8 : Measure T_terminate", 2);
                QIPhaseControl configPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0);
                if (configPhase != null)
                {
                    // Takes the first RECEIVED_POWER_PKT_8BIT packet in the configuration phase.
                    // If there is none, the RP8 check fails and no timing is recorded.
                    QIMsg rp8Pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.RECEIVED_POWER_PKT_8BIT, 1);
                    if (rp8Pkt != null)
                    {
                        // Decodes the optional field before the timing is mapped; the two steps do
                        // not depend on each other.
                        QIMsgElement matchStatus = ObjComm.objhelper.GetQIdecodedElement(rp8Pkt.iMsgElements, MsgDecodedEnum.optional);
                        ModuleHelper.Map_TestResult_Index_Timing(ttest, rp8Pkt.GlobalPktIndex, rp8Pkt.dStartTime, rp8Pkt.dStopTime);
                        // Unlike the other classes, this check compares ParamValue rather than
                        // DecodedVal, so the hex value printed in the description is the same
                        // value that was tested.
                        if (matchStatus.ParamValue == 99)
                        {
                            ttest.UpdateTestResult(TestResult.PASS);
                            // A passing packet prints as 0x63, since 99 in uppercase hex is 63.
                            ttest.UpdateTestDesc("Tester sent RP8 data packet with payload as 0x" + matchStatus.ParamValue.ToString("X") +" at " + ModuleHelper.FormatTime(rp8Pkt.dStartTime));

                        }
                        else
                        {
                            ttest.UpdateTestResult(TestResult.FAIL);
                            ttest.UpdateTestDesc("Tester sent RP8 data packet with payload as 0x" + matchStatus.ParamValue.ToString("X") + " at " + ModuleHelper.FormatTime(rp8Pkt.dStartTime));
                        }
                        qITest.AddTest(ttest);

                        QIPhaseControl qITerm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, configPhase.index, 1);
                        if (qITerm != null)
                        {
                            QIMsg termPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qITerm, MsgType.Termination, 1);
                            ObjComm.objhelper.GetT_terminate(ttest1, termPkt, rp8Pkt);
                            qITest.AddTest(ttest1);



                        }
                        else
                        {
                            ttest1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            ttest1.UpdateTestResult(TestResult.TR_NONE);
                            qITest.AddTest(ttest1);

                        }

                    }
                    else
                    {
                        ttest.UpdateTestResult(TestResult.FAIL);
                        ttest.UpdateTestDesc("Tester unable to send RP8 packet,Verify the setup and rerun");
                        qITest.AddTest(ttest);
                    }
                }
                else
                {
                    // No configuration phase, so the shared illegal-packet termination check
                    // grades ttest using the 8-bit received-power message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(ttest, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.RECEIVED_POWER_PKT_8BIT));
                    qITest.AddTest(ttest);
                }

            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Debug_Mode_Basic, testCase.TestId + " --> ValidateTest()" + e);

            }
            return retval;
        }
        /// <summary>
        /// One-element status list telling waitforvalidMsgs to wait for an RP8 backscatter message.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> slist = new List<StatusMessageElement>();
            StatusMessageElement s1 = new StatusMessageElement(MsgType.RECEIVED_POWER_PKT_8BIT, false, 1, MsgDecodedEnum.MR1_BACKSCATTER_MESSAGING);
            s1.strReceivedExpData = "Tester sent RP8 data packet.";
            s1.strNotreceivedExpData = "Tester yet to send RP8 data packet, please adjust the coil!";
            slist.Add(s1);
            return new StatusMessage(slist, 1);
        }
    }
    /// <summary>
    /// Test case whose payload is built from Illegal_CHS. It passes when the configuration phase
    /// holds a charge-status packet whose cs field decodes to 82, then measures the termination
    /// time.
    /// </summary>
    class TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_005 : iTestCase
    {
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_2_8_TEST_PTX_CPX_CFG_S04_ILL_005()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool retval = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> payload = new List<byte>();
                // Selects the charge-status scenario payload; the run sequence is otherwise
                // shared.
                payload = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CHS);
                ObjComm.StartTestCase_V_1_3(8, CoilType.PRIMARY_COIL, SectionID.SECTION_8, false, true, payload);
                ObjComm.Pol_UserInteractions(TestAction.Disabled, CoilType.PRIMARY_COIL, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LoadMod, CoilType.PRIMARY_COIL, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return retval;
        }
        public bool ValidateTest()
        {
            bool retval = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retval;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retval = false;
            try
            {
                // ttest is the packet check with index 1; ttest1 is the T_terminate measurement
                // and is created with index 3.
                QITestResult ttest = new QITestResult("TD_8_2_8 : Verify Charge status packet", 1);
                QITestResult ttest1 = new QITestResult("TD_8_2_8 : Measure T_terminate", 3);
                QIPhaseControl configPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, 0);
                if (configPhase != null)
                {
                    // First CHARGE_STATUS packet in the configuration phase. The same packet is
                    // later the start point for T_terminate.
                    QIMsg chsPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(configPhase, MsgType.CHARGE_STATUS, 1);
                    if (chsPkt != null)
                    {
                        // The cs element is decoded, but the descriptions print its ParamValue in
                        // hex while the pass condition tests DecodedVal.
                        QIMsgElement matchStatus = ObjComm.objhelper.GetQIdecodedElement(chsPkt.iMsgElements, MsgDecodedEnum.cs);
                        ModuleHelper.Map_TestResult_Index_Timing(ttest, chsPkt.GlobalPktIndex, chsPkt.dStartTime, chsPkt.dStopTime);
                        // Passes only when the decoded charge status equals 82; every other value,
                        // including a missing field value, falls to FAIL.
                        if (matchStatus.DecodedVal == 82)
                        {
                            ttest.UpdateTestResult(TestResult.PASS);
                            ttest.UpdateTestDesc("Tester sent CHS data packet with payload as 0x" + matchStatus.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(chsPkt.dStartTime));

                        }
                        else
                        {
                            ttest.UpdateTestResult(TestResult.FAIL);
                            ttest.UpdateTestDesc("Tester sent CHS data packet with payload as 0x" + matchStatus.ParamValue.ToString("X") + "at " + ModuleHelper.FormatTime(chsPkt.dStartTime));
                        }
                        qITest.AddTest(ttest);

                        // Termination is searched after the configuration phase, as in the other
                        // classes. A missing phase gives TR_NONE for ttest1.
                        QIPhaseControl qITerm = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Termination, configPhase.index, 1);
                        if (qITerm != null)
                        {
                            QIMsg termPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qITerm, MsgType.Termination, 1);
                            ObjComm.objhelper.GetT_terminate(ttest1, termPkt, chsPkt);
                            qITest.AddTest(ttest1);



                        }
                        else
                        {
                            ttest1.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                            ttest1.UpdateTestResult(TestResult.TR_NONE);
                            qITest.AddTest(ttest1);

                        }

                    }
                    else
                    {
                        ttest.UpdateTestResult(TestResult.FAIL);
                        ttest.UpdateTestDesc("Tester unable to send CHS packet,Verify the setup and rerun");
                        qITest.AddTest(ttest);
                    }
                }
                else
                {
                    // No configuration phase, so the shared check grades ttest using the
                    // charge-status message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_CFG(ttest, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.CHARGE_STATUS));
                    qITest.AddTest(ttest);
                }

            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Debug_Mode_Basic, testCase.TestId + " --> ValidateTest()" + e);

            }
            return retval;
        }
        /// <summary>
        /// One-element status list telling waitforvalidMsgs to wait for a CHARGE_STATUS backscatter
        /// message, with texts that ask the operator to adjust the coil while it is missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> slist = new List<StatusMessageElement>();
            StatusMessageElement s1 = new StatusMessageElement(MsgType.CHARGE_STATUS, false, 1, MsgDecodedEnum.MR1_BACKSCATTER_MESSAGING);
            s1.strReceivedExpData = "Tester sent CHS data packet.";
            s1.strNotreceivedExpData = "Tester yet to send CHS data packet, please adjust the coil!";
            slist.Add(s1);
            return new StatusMessage(slist, 1);
        }

    }
}
