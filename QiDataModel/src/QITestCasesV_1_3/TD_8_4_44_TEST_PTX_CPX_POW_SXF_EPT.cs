/*
 * Two test-case classes drive the same tester sequence and then judge it. They differ only in the
 * extended-data enum passed at start (EPT_NR or EPT_AN), the decoded feed-forward power level
 * value they expect (8 or 10) and the text they report. ExecuteTestcase starts the service, runs
 * test case 44 with an attach, a pause and a detach of the coil, waits for the End Power status
 * message that AddStatusMsgs describes, and stores the captured messages in a QIvalidationhelper.
 * ValidateTest must run after that: it reads the first stored helper and adds up to three subtest
 * results to the test's result object, covering the EPT packet value, the shutdown time and the
 * time until the next ping.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case for the EPT/nr variant; the ValidateTest overload below expects the decoded
    /// feed-forward power level of the last k_Pow packet to equal 8.
    /// </summary>
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_013 : iTestCase
    {
        /// <summary>
        /// Set in the constructor from QI_TesterCommCfg.GetTesterCommCfgObject; every service,
        /// capture and phase-lookup call goes through this object.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase with one helper per selected run; ValidateTest only ever reads
        /// index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Creating the list here lets ValidateTest take its Count == 0 error path, without
        /// throwing, when ExecuteTestcase skipped the capture because the test was not selected.
        /// </summary>
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_013()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service bracket the run whether or not the test is selected, so
        /// an unselected test still opens and closes the service but leaves the helper list empty;
        /// the returned flag stays false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> extendedData = new List<byte>();
                // The EPT_NR enum is turned into the extended bytes handed to StartTestCase_V_1_3;
                // the _014 class passes EPT_AN here, and that is what makes the tester send the
                // other EPT variant.
                extendedData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NR);
                ObjComm.StartTestCase_V_1_3(44, CoilType.k_4dot1Wl_Coil, SectionID.PTx_PwrSx,false,true, extendedData);
                // Attach, a pause of 500 in WaitFor's units, then detach; the capture below starts
                // after this sequence has finished.
                ObjComm.Pol_UserInteractions(TestAction.Attach, CoilType.k_4dot1Wl_Coil, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Detach, CoilType.k_4dot1Wl_Coil, true);
                // Blocks with the arguments 10 and 60 and the current iFWmsupdateCount until the
                // status messages from AddStatusMsgs are seen; the messages gathered are then read
                // back through Getupdatedmsgs.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The helper wraps the captured messages with no compliance subtest and the same
                // coil type used at start, and it is the only input ValidateTest judges.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.k_4dot1Wl_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return ret;
        }

        /// <summary>
        /// Does nothing in manual mode and returns false there; otherwise the verdict goes into
        /// testCase.TestResultObject and the returned flag is only what the overload returns.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Reapplies the result object's current TestResult through UpdateTestResult
                    // after the overload has added its subtests to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase never added a helper, either because the test
                    // was not selected or because it was not run first.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return ret;
        }
        /// <summary>
        /// Builds TR1 to TR3 and adds them to qITest in the order TR1, TR3, TR2. Any exception is
        /// logged with the test id, and subtests already added stay on qITest while later ones are
        /// not added. The returned flag is never set to true.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            try
            {
                QITestResult TR1 = new QITestResult("TD_8_4_44 : Verify EPT/nr packet", 1);
                QITestResult TR2 = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult TR3 = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double nmExpval = 0;
                #region Phase1_NegoMsgValidation

                // Looks up the App Communication End phase that holds a k_Pow message, searching
                // from the start of the captured phases (0, 0); every later lookup starts from
                // this phase's index.
                QIPhaseControl TestcasePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.k_App_Communication_End, 0, 0, MsgType.k_Pow);
                if (TestcasePhase != null)
                {
                    // The last k_Pow message in the phase is taken as the EPT packet; its start
                    // time is reported in TR1, and its stop time is the reference for the
                    // T_nextping measurement.
                    QIMsg ExpectedCFGPacket = TestcasePhase.qIMsgs.FindAll(too => too.msgType == MsgType.k_Pow).Last();
                    if (ExpectedCFGPacket != null)
                    {
                        QIMsgElement PowerType = ObjComm.objhelper.GetQIdecodedElement(ExpectedCFGPacket.iMsgElements, MsgDecodedEnum.POW_feedforwardPowerLevelNr);

                        // Index and timing are mapped before the value check, so TR1 points at the
                        // packet whether it passes or not.
                        ModuleHelper.Map_TestResult_Index_Timing(TR1, ExpectedCFGPacket.GlobalPktIndex, ExpectedCFGPacket.dStartTime, ExpectedCFGPacket.dStartTime);
                      
                        // The expected feed-forward power level value is 8 for this class and 10
                        // for the _014 class; any other value gives ERROR rather than FAIL, which
                        // marks it as a tester or setup problem.
                        if (PowerType.ParamValue == 8)
                        {
                            TR1.UpdateTestResult(TestResult.PASS);
                            TR1.UpdateTestDesc("Tester sent EPT/nr data packet at " + ModuleHelper.FormatTime((ExpectedCFGPacket.dStartTime), AppFrameWork.Units.sec_ms));
                        }
                        else
                        {
                            TR1.UpdateTestResult(TestResult.ERROR);
                            TR1.UpdateTestDesc("Tester unable to send EPT/nr data packet");
                           
                        }
                        qITest.AddTest(TR1);
                        // Searches, from the EPT phase's index onward, for a Power Transfer phase
                        // holding a MSGTYPE_PRMDTCTDCOILPARAMS message; its presence also decides
                        // which fallback TR2 uses further down.
                        QIPhaseControl PowerTransfer_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.k_Power_Transfer, TestcasePhase.index, 0, MsgType.MSGTYPE_PRMDTCTDCOILPARAMS);
                        if (PowerTransfer_Phase != null)
                        {
                            // The first message whose type equals MSGCAT_MISC_PARAMS cast to
                            // MsgType marks the end point of the shutdown interval.
                            QIMsg Debounest2 = PowerTransfer_Phase.qIMsgs.Find(tooo => tooo.msgType == (MsgType)MsgCategory.MSGCAT_MISC_PARAMS);
                            // The nearest earlier ACK of category App, looked up in the full
                            // message list before Debounest2's message index, marks the start
                            // point of that interval.
                            QIMsg Debouncemsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ACK, MsgCategory.App, 0, Debounest2.iMsgInd);

                            double expVal = Debounest2.dStartTime;
                            double? Valreceived = Debouncemsg?.dStartTime;

                            // Shutdown time is the Misc message start minus the ACK start; with
                            // Misc at 75.0 and ACK at 20.0 it is 55.0, which is within the limit.
                            // When no ACK is found the nullable result is null, null > 60 is false
                            // in C#, and the PASS branch is taken.
                            double? Debounce = expVal - Valreceived;
                            // The limit is 60 in the same units as dStartTime; the result text
                            // calls it one minute.
                            double spec = 60;
                            if (Debounce > spec)
                            {
                    
                                TR3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                TR3.UpdateTestResult(TestResult.ERROR);
                            }
                            else
                            {
                                TR3.UpdateTestResult(TestResult.PASS);
                                TR3.UpdateTestDesc("BSUT detached within 1min after the start of CFG packet.");
                            }
                            // Timing is only mapped when an ACK was found, because the ACK packet
                            // is the one it points at.
                            if(Debouncemsg!=null)
                                ModuleHelper.Map_TestResult_Index_Timing(TR3, Debouncemsg.GlobalPktIndex, Debouncemsg.dStartTime, Debouncemsg.dStartTime);

                            qITest.AddTest(TR3);
                        }
                        else
                        {
                            // With no Power Transfer phase after the EPT packet, TR3 is FAIL,
                            // while a slow shutdown above gives ERROR.
                            TR3.UpdateTestResult(TestResult.FAIL);
                            TR3.UpdateTestDesc("Power transmitter failed to detach");
                            qITest.AddTest(TR3);
                        }
                        // Looks for an analog ping phase after the EPT phase using the cross-over
                        // voltage lookup with the arguments 1, MSGTYPE_MODPARAMS, 0.025 and 2.8;
                        // when it is found, the ping's MODPARAMS packet supplies the end of
                        // T_nextping.
                        QIPhaseControl TxFrequencyPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.k_analog_ping_phase, TestcasePhase.index, 1, MsgType.MSGTYPE_MODPARAMS, 0.025, 2.8);
                        if (TxFrequencyPhase != null)
                        {
                            QIMsg TxFrequencyPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(TxFrequencyPhase, MsgType.MSGTYPE_MODPARAMS);
                           
                            // T_nextping runs from the EPT packet stop to the ping packet start; a
                            // stop at 12.300 and a ping at 12.380 give 0.080, which passes against
                            // the 0.06 limit, while a ping at 12.340 gives 0.040 and fails.
                            nmExpval = (TxFrequencyPacket.dStartTime - ExpectedCFGPacket.dStopTime);
                            
                            if (nmExpval >= 0.06)
                                TR2.UpdateTestResult(TestResult.PASS);
                            else
                                TR2.UpdateTestResult(TestResult.FAIL);

                            TR2.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(nmExpval, Units.sec_ms) + ", Limit : >=60ms");
                            ModuleHelper.Map_TestResult_Index_Timing(TR2, TxFrequencyPacket.GlobalPktIndex, TxFrequencyPacket.dStartTime, TxFrequencyPacket.dStartTime);
                           
                        }
                        else
                        {
                            // Fallback used when no ping phase was found: it estimates T_nextping
                            // only if a Power Transfer phase exists, and otherwise marks TR2 as
                            // FAIL.
                            if(PowerTransfer_Phase!=null)
                            {
                                nmExpval = -1;
                                // Uses the timestamp of the last sample in RTDataStore_Rect
                                // divided by 100000000; despite its name, the variable holds that
                                // scaled timestamp.
                                double XCRoundVoltage = (double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000;
                                // Takes the first firmware assertion message whose status is END,
                                // if there is one.
                                var assertionMsg = qIvalidationhelper.FWassersionMsgs.Find(xy => xy.testStatus == TestStatus.END);
                                if (assertionMsg != null)
                                {
                                    // XCRoundVoltage cancels out, so the value is the END
                                    // assertion's start minus the EPT stop; with 15.20 and 15.10
                                    // that gives 0.10, which passes.
                                    nmExpval = XCRoundVoltage - (XCRoundVoltage - assertionMsg.dStartTime) - ExpectedCFGPacket.dStopTime;
                                }
                                else
                                {
                                    // With no END assertion, the scaled last sample timestamp is
                                    // used as the end point instead.
                                    nmExpval = XCRoundVoltage - ExpectedCFGPacket.dStopTime;
                                }
                                if (nmExpval >= 0.06)
                                {
                                    TR2.UpdateTestResult(TestResult.PASS);
                                    TR2.UpdateTestDesc("T_nextping is > 60ms");
                                }
                                else
                                {
                                    // Here a short interval gives ERROR, while the direct
                                    // measurement above gives FAIL for the same shortfall.
                                    TR2.UpdateTestResult(TestResult.ERROR);
                                    TR2.UpdateTestDesc("BSUT could not enter next ping with 4V(pk-pk) after last EPT packet");
                                   
                                }
                                // No ping packet exists on this path, so TR2 is mapped to the EPT
                                // packet's index and start time.
                                ModuleHelper.Map_TestResult_Index_Timing(TR2, ExpectedCFGPacket.GlobalPktIndex, ExpectedCFGPacket.dStartTime, ExpectedCFGPacket.dStartTime);
                            }
                            else
                            {
                                TR2.UpdateTestResult(TestResult.FAIL);
                                TR2.UpdateTestDesc("Power transmitter failed to detach");
                               
                            }
                          
                        }
                        qITest.AddTest(TR2);
                      
                    }
                    else
                    {
                        // Reached only when the last k_Pow lookup yields null; TR1 is then the
                        // only subtest added.
                        TR1.UpdateTestResult(TestResult.ERROR);
                        TR1.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                        qITest.AddTest(TR1);
                    }
                }
                else
                {
                    // No App Communication End phase with a k_Pow message was captured, so TR3 and
                    // TR2 are never created in qITest and TR1 alone reports ERROR.
                    TR1.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                    TR1.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(TR1);
                }
                #endregion
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.k_Normal, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Describes the single status the capture waits for: a k_Pow message decoded as End Power
        /// Transfer Code, plus the operator texts shown when it is received or still missing; it is
        /// passed to waitforvalidMsgs_8_4_44Testcases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _statusmessage = new List<StatusMessageElement>();
            var statusmsg = new StatusMessageElement(MsgType.k_Pow, false, 1, MsgDecodedEnum.POW_EndPowerTransferCode);
            statusmsg.strReceivedExpData = "Tester sent EPT/nr data packet.";
            statusmsg.strNotreceivedExpData = "Tester yet to send EPT/nr data packet, please adjust the coil!";
            _statusmessage.Add(statusmsg);
            
            // One element is wrapped with the count 1 given to StatusMessage.
            return new StatusMessage(_statusmessage, 1);
        }
        }
    /// <summary>
    /// Test case for the EPT/an variant, which keeps the same flow as the _013 class but starts
    /// with EPT_AN and expects the decoded feed-forward power level 10.
    /// </summary>
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_014 : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the helper added by ExecuteTestcase; only index 0 is validated.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }
        /// <summary>
        /// Starting with an empty helper list lets ValidateTest report the missing-capture error
        /// instead of throwing when no run happened.
        /// </summary>
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_014()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Same attach, pause and detach sequence as the _013 class; only the extended data decoded
        /// from EPT_AN differs.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ret = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> extendedData = new List<byte>();
                // The EPT_AN enum supplies the extended bytes that select the EPT/an variant of
                // test case 44.
                extendedData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_AN);
                ObjComm.StartTestCase_V_1_3(44, CoilType.k_4dot1Wl_Coil, SectionID.PTx_PwrSx, false, true, extendedData);
                ObjComm.Pol_UserInteractions(TestAction.Attach, CoilType.k_4dot1Wl_Coil, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Detach, CoilType.k_4dot1Wl_Coil, true);
                // Waits on the status message from this class's AddStatusMsgs, whose texts name
                // EPT/an.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.k_4dot1Wl_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return ret;
        }

        /// <summary>
        /// Skipped in manual mode; otherwise it validates the first helper, or records ERROR when
        /// none was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool ret = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return ret;
        }
        /// <summary>
        /// Produces TR1 to TR3 in the same way as the _013 class, apart from the expected value and
        /// the texts; exceptions are logged with the test id and end the checks early.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            try
            {
                QITestResult TR1 = new QITestResult("TD_8_4_44 : Verify EPT/an packet", 1);
                QITestResult TR2 = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult TR3 = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double nmExpval = 0;
                #region Phase1_NegoMsgValidation

                QIPhaseControl TestcasePhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.k_App_Communication_End, 0, 0, MsgType.k_Pow);
                if (TestcasePhase != null)
                {
                    // The last k_Pow message of the App Communication End phase is the packet
                    // judged for the EPT/an value.
                    QIMsg ExpectedCFGPacket = TestcasePhase.qIMsgs.FindAll(too => too.msgType == MsgType.k_Pow).Last();
                  
                    // In this class the mapping runs before the null check, so the packet is read
                    // before it is tested for null.
                    ModuleHelper.Map_TestResult_Index_Timing(TR1, ExpectedCFGPacket.GlobalPktIndex, ExpectedCFGPacket.dStartTime, ExpectedCFGPacket.dStartTime);
                    if (ExpectedCFGPacket != null)
                    {
                        QIMsgElement PowerType = ObjComm.objhelper.GetQIdecodedElement(ExpectedCFGPacket.iMsgElements, MsgDecodedEnum.POW_feedforwardPowerLevelNr);
                        // The EPT/an variant expects the decoded value 10; a mismatch is reported
                        // as ERROR.
                        if (PowerType.ParamValue == 10)
                        {
                            TR1.UpdateTestResult(TestResult.PASS);
                            TR1.UpdateTestDesc("Tester sent EPT/an data packet at "+ModuleHelper.FormatTime((ExpectedCFGPacket.dStartTime), AppFrameWork.Units.sec_ms));
                        }
                        else
                        {
                            TR1.UpdateTestResult(TestResult.ERROR);
                            TR1.UpdateTestDesc("Tester unable to send EPT/an data packet");
                            
                        }
                        qITest.AddTest(TR1);
                        // The Power Transfer phase lookup starts from the EPT phase index and is
                        // reused below to choose the T_nextping fallback.
                        QIPhaseControl PowerTransfer_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.k_Power_Transfer, TestcasePhase.index, 0, MsgType.MSGTYPE_PRMDTCTDCOILPARAMS);
                        if (PowerTransfer_Phase != null)
                        {
                            QIMsg Debounest2 = PowerTransfer_Phase.qIMsgs.Find(tooo => tooo.msgType == (MsgType)MsgCategory.MSGCAT_MISC_PARAMS);
                            // The previous App ACK before the Misc message's index starts the
                            // shutdown interval.
                            QIMsg Debouncemsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ACK, MsgCategory.App, 0, Debounest2.iMsgInd);

                            double expVal = Debounest2.dStartTime;
                            double? Valreceived = Debouncemsg?.dStartTime;

                            // Same as in _013: if no ACK is found the difference is null, the
                            // comparison is false and TR3 passes; for example 75.0 minus 20.0
                            // gives 55.0, which is within the 60 limit.
                            double? Debounce = expVal - Valreceived;
                            double spec = 60;
                            if (Debounce > spec)
                            {
                                TR3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                TR3.UpdateTestResult(TestResult.ERROR);
                            }
                            else
                            {
                                TR3.UpdateTestResult(TestResult.PASS);
                                TR3.UpdateTestDesc("BSUT detached within 1min after the start of CFG packet.");
                            }
                            if(Debouncemsg!=null)
                                ModuleHelper.Map_TestResult_Index_Timing(TR3, Debouncemsg.GlobalPktIndex, Debouncemsg.dStartTime, Debouncemsg.dStartTime);
                            qITest.AddTest(TR3);
                        }
                        else
                        {
                            // A missing Power Transfer phase gives FAIL for TR3.
                            TR3.UpdateTestResult(TestResult.FAIL);
                            TR3.UpdateTestDesc("Power transmitter failed to detach");
                            qITest.AddTest(TR3);
                        }
                        // Same analog ping lookup and arguments as in _013, starting after the EPT
                        // phase.
                        QIPhaseControl TxFrequencyPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.k_analog_ping_phase, TestcasePhase.index, 1, MsgType.MSGTYPE_MODPARAMS, 0.025, 2.8);
                        if (TxFrequencyPhase != null)
                        {
                            QIMsg TxFrequencyPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(TxFrequencyPhase, MsgType.MSGTYPE_MODPARAMS);
                           
                            // Measured from the EPT packet stop to the MODPARAMS packet start;
                            // 0.06 or more passes.
                            nmExpval = (TxFrequencyPacket.dStartTime - ExpectedCFGPacket.dStopTime);
                            
                            if (nmExpval >= 0.06)
                                TR2.UpdateTestResult(TestResult.PASS);
                            else
                                TR2.UpdateTestResult(TestResult.FAIL);

                            TR2.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(nmExpval, Units.sec_ms) + ", Limit : >=60ms");
                            ModuleHelper.Map_TestResult_Index_Timing(TR2, TxFrequencyPacket.GlobalPktIndex, TxFrequencyPacket.dStartTime, TxFrequencyPacket.dStartTime);
                           
                        }
                        else
                        {
                            // Without a ping phase, the estimate below is only made when a Power
                            // Transfer phase was found.
                            if(PowerTransfer_Phase!=null)
                            {
                                nmExpval = -1;
                                // Scaled timestamp of the last RTDataStore_Rect sample, divided by
                                // 100000000 as in _013.
                                double XCRoundVoltage = (double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000;
                                var assertionMsg = qIvalidationhelper.FWassersionMsgs.Find(xy => xy.testStatus == TestStatus.END);
                                if (assertionMsg != null)
                                {
                                    // Reduces to the END assertion start minus the EPT stop,
                                    // because XCRoundVoltage cancels out.
                                    nmExpval = XCRoundVoltage - (XCRoundVoltage - assertionMsg.dStartTime) - ExpectedCFGPacket.dStopTime;
                                }
                                else
                                {
                                    // With no END assertion, the interval ends at the scaled last
                                    // sample timestamp.
                                    nmExpval = XCRoundVoltage - ExpectedCFGPacket.dStopTime;
                                }
                                if (nmExpval >= 0.06)
                                {
                                    TR2.UpdateTestResult(TestResult.PASS);
                                    TR2.UpdateTestDesc("T_nextping is > 60ms");
                                }
                                else
                                {
                                    TR2.UpdateTestResult(TestResult.ERROR);
                                    TR2.UpdateTestDesc("BSUT could not enter next ping with 4V(pk-pk) after last EPT packet");
                                    
                                }
                                // TR2 points at the EPT packet because no ping packet was found on
                                // this path.
                                ModuleHelper.Map_TestResult_Index_Timing(TR2, ExpectedCFGPacket.GlobalPktIndex, ExpectedCFGPacket.dStartTime, ExpectedCFGPacket.dStartTime);
                            }
                            else
                            {
                                // No ping phase and no Power Transfer phase: TR2 is FAIL.
                                TR2.UpdateTestResult(TestResult.FAIL);
                                TR2.UpdateTestDesc("Power transmitter failed to detach");
                                
                            }
                          
                        }
                        qITest.AddTest(TR2);
                      
                    }
                    else
                    {
                        TR1.UpdateTestResult(TestResult.ERROR);
                        TR1.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                        qITest.AddTest(TR1);
                    }
                }
                else
                {
                    // No App Communication End phase with k_Pow was found, so only TR1 is added,
                    // as ERROR.
                    TR1.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.");
                    TR1.UpdateTestResult(TestResult.ERROR);
                    qITest.AddTest(TR1);
                }
                #endregion
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.k_Normal, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return ret;
        }

        /// <summary>
        /// Builds the single End Power Transfer Code status that the capture waits for, with texts
        /// naming the EPT/an packet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _statusmessage = new List<StatusMessageElement>();
            var statusmsg = new StatusMessageElement(MsgType.k_Pow, false, 1, MsgDecodedEnum.POW_EndPowerTransferCode);
            statusmsg.strReceivedExpData = "Tester sent EPT/an data packet.";
            statusmsg.strNotreceivedExpData = "Tester yet to send EPT/an data packet, please adjust the coil!";
            _statusmessage.Add(statusmsg);
            return new StatusMessage(_statusmessage, 1);
        }
    }
}
