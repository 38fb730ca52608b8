/*
 * Runs one section 8.4.44 power-transmitter test in which the tester ends power transfer with an
 * EPT packet whose Reason value is 1 (reported as EPT/cc), then grades what was captured.
 * ExecuteTestcase starts the service, launches the test on the TX coil, pulses the align
 * interaction, waits for the EPT status message and stores the captured messages in
 * qIvalidationhelpers. ValidateTest() passes the first stored capture to the two-argument
 * overload. That overload adds up to three sub-results to the test's result object: the EPT Reason
 * check, the shutdown time and T_nextping. testCase must be set before either entry point is
 * called.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_001 : QITestCases.iTestCase
    {
        /// <summary>
        /// Obtained in the constructor through GetTesterCommCfgObject(false); all tester control
        /// and the message and phase lookups through objhelper go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Null until the testCase setter runs; both entry points dereference it, so it has to be
        /// assigned first.
        /// </summary>
        TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run, while ValidateTest() reads only the
        /// entry at index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public  bool ExecuteTestcase()
        {
            bool res = false;
            // Start_Service and Stop_Service bracket the run with the test id, and Stop_Service
            // runs even when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The 8.4.44 test id below is shared with the EPT/ot class; this run differs
                // through the decoded EPT_CC value passed as b and the final argument 5.
                var b = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_CC);
                ObjComm.StartTestCase_V_1_3((int)ProtectedTestCaseID_V_1_3.TD_8_4_44___PTx_CPx___POW___SxF___EPT__Power_Transmitter_End_of_Power_Transfer, CoilType.TX, SectionID.SECTION_8_4_44, false, true, b, false, -1, true, 5);
                // The align interaction is started and, after WaitFor(500), stopped again before
                // the message wait begins.
                ObjComm.Pol_UserInteractions(TestAction.START_ALIGN_OR_INTERACT, CoilType.TX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP_ALIGN, CoilType.TX);
                // Waits against the EPT status list from AddStatusMsgs, passing 10, 60 and the
                // current iFWmsupdateCount as the starting count.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 60, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages are wrapped with no compliance subtest on the TX coil so
                // that ValidateTest() can grade them later.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return res;
        }

        public  bool ValidateTest()
        {
            bool res = false;
            // In manual mode nothing is graded, and false is returned with the result object left
            // as it was.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                     // Only the first captured run is graded; its sub-results go into
                     // TestResultObject, whose current TestResult is then written back through
                     // UpdateTestResult.
                     res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                     testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no captured run the whole test fails with a setup message.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
             }
            return res;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool res = false;

            try
            {
                QITestResult QITestCORRECT_Value = new QITestResult("TD_8_4_44 : Verify EPT/cc packet", 1);
                QITestResult QIResult_tnextping = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult QIResult_tSDT = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double tnextping = 0;
                // Searches from phase index 0 for a DATA_TRANSFER_RP phase holding an
                // EndPowerTransfer message; without one, only a failed EPT sub-result is added.
                var SendEPT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DATA_TRANSFER_RP, 0, 0, MsgType.EndPowerTransfer);
                if (SendEPT != null)
                {
                    // The last EPT message in that phase is used; its Reason field decides
                    // sub-test 1, and its stop time is the start of the T_nextping measurement.
                    var EPTpkt = SendEPT.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer).Last();
                    if (EPTpkt != null)
                    {
                        // --------------------------- Test case 1 check ------------------------------
                        var msgelm = ObjComm.objhelper.GetQIdecodedElement(EPTpkt.iMsgElements, MsgDecodedEnum.Reason);
                        ModuleHelper.Map_TestResult_Index_Timing(QITestCORRECT_Value, EPTpkt.GlobalPktIndex, EPTpkt.dStartTime, EPTpkt.dStopTime);
                        // Reason 1 is the value reported as EPT/cc; any other value fails sub-test
                        // 1, but the timing checks below still run.
                        if (msgelm.ParamValue == 1)
                        {
                            QITestCORRECT_Value.UpdateTestResult(TestResult.PASS);
                            QITestCORRECT_Value.UpdateTestDesc("Tester sent EPT/cc data packet at " + ModuleHelper.FormatTime(EPTpkt.dStartTime), -1);
                        }
                        else
                        {
                            QITestCORRECT_Value.UpdateTestResult(TestResult.FAIL);
                            QITestCORRECT_Value.UpdateTestDesc("Tester unable to send EPT/cc data packet", -1);
                        }
                        qITest.AddTest(QITestCORRECT_Value);


                        // --------------------------- Test case 2,3 check ------------------------------
                        var phaseShutdown_cd = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SHUTDOWN_CD, SendEPT.index, 0, MsgType.PING_CRAFT);
                        // The SHUTDOWN_CD phase is searched from the EPT phase's index and must
                        // hold a PING_CRAFT message; without it the shutdown sub-result is added
                        // as Blank.
                        if (phaseShutdown_cd != null)
                        {
                            QIMsg qIMsg_FOD = phaseShutdown_cd.qIMsgs.Find(x => x.msgType == MsgType.PING_CRAFT);//++ find the FOD from that phase
                            // The light-off message is the digital LIGHT_OFF_REASON message that
                            // GetPrevQImessage locates relative to the ping message's index.
                            var ptxdet = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.LIGHT_OFF_REASON, MsgCategory.DIGITAL, 0, qIMsg_FOD.iMsgInd);//++ find the ligoff
                            double dFODst = qIMsg_FOD.dStartTime;
                            // When no earlier message is found, diff is null and the sub-test
                            // fails, since no shutdown time can be measured.
                            double? diff = dFODst - ptxdet?.dStartTime;
                            double upper_limit = 60.0;
                            // Shutdown time is ping start minus light-off start: light-off at 12.5
                            // s and ping at 42.0 s give 29.5 and pass, while a gap of 75.0 fails
                            // against the 60 limit.
                            if (diff == null || diff > upper_limit)
                            { 
                                {
                                    QIResult_tSDT.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                    QIResult_tSDT.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                QIResult_tSDT.UpdateTestResult(TestResult.PASS);
                                QIResult_tSDT.UpdateTestDesc("BSUT detached within 1min after the start of CFG packet.", -1);
                            }
                            // Index and timing are mapped only when a light-off message was found.
                            if (ptxdet != null)
                                ModuleHelper.Map_TestResult_Index_Timing(QIResult_tSDT, ptxdet.GlobalPktIndex, ptxdet.dStartTime, ptxdet.dStopTime);
                            qITest.AddTest(QIResult_tSDT);
                        }
                        else
                        {
                            // Blank rather than Fail marks that no shutdown phase was there to
                            // measure.
                            QIResult_tSDT.UpdateTestResult(TestResult.Blank);
                            QIResult_tSDT.UpdateTestDesc("BSUT failed to detach", -1);
                            qITest.AddTest(QIResult_tSDT);
                        }
                        // -------------------------- Test case 4 check ---------------------------------
                        double upper_peak_to_peak = 4.0;
                        double crossover_time1 = phaseShutdown_cd != null ? AppFrameWork.FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime(2, phaseShutdown_cd.qIMsgs.First().dStopTime, upper_peak_to_peak, 1) : 0;

                        // Looks for a PING_DC phase after the EPT phase that holds a Configuration
                        // message, passing 1, 0.025 and 2.8 to the crossover-voltage search.
                        QIPhaseControl findOutNextPingPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.PING_DC, SendEPT.index, 1, MsgType.Configuration, 0.025, 2.8);
                        if (findOutNextPingPhase != null)
                        {
                            // T_nextping runs from the EPT stop to the start of the first
                            // Configuration packet of that phase: an EPT stop at 10.2 s and a
                            // Configuration packet at 18.0 s give 7.8 and pass, while 16.0 would
                            // give 5.8 and fail.
                            QIMsg Expected_NXTPING = ObjComm.objhelper.GetExpectedPacketfromPhase(findOutNextPingPhase, MsgType.Configuration, 0);

                            // Comparing  with 7 sec , pass if its geater than 7 sec
                            tnextping = Expected_NXTPING.dStartTime - EPTpkt.dStopTime;
                            //Seconds
                            if (tnextping >= 7.0)
                                QIResult_tnextping.UpdateTestResult(TestResult.PASS);
                            else
                                QIResult_tnextping.UpdateTestResult(TestResult.FAIL);

                            QIResult_tnextping.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(tnextping) + ", Limit : >=7sec", -1);
                            // The index mapped is the EPT packet's, with the next-ping start and
                            // the EPT stop as the times.
                            ModuleHelper.Map_TestResult_Index_Timing(QIResult_tnextping, EPTpkt.GlobalPktIndex, Expected_NXTPING.dStartTime, EPTpkt.dStopTime);
                        }
                        else
                        {
                            // Without a next-ping phase, the gap is estimated only when shutdown
                            // was seen; otherwise the sub-result is Blank.
                            if (phaseShutdown_cd != null)
                            {
                                double prevDet_time = -1;
                                // The last sample of RTDataStore_Rect marks the end of the
                                // capture: a timestamp of 1,250,000,000 becomes 12.5.
                                double curtime2 = (double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000.0;//--seconds
                                // The first assertion message with VIOLATION status, if any, ends
                                // the window in place of the capture end.
                                var m_asrt = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.VIOLATION);
                                if (m_asrt != null)
                                {
                                    // This reduces to violation start minus EPT stop: a violation
                                    // at 9.0 s and an EPT stop at 1.5 s give 7.5, which passes the
                                    // 7 s check.
                                    prevDet_time = curtime2 - (curtime2 - m_asrt.dStartTime) - EPTpkt.dStopTime;
                                }
                                else
                                {
                                    prevDet_time = curtime2 - EPTpkt.dStopTime;
                                }
                                if (prevDet_time >= 7)
                                {
                                    QIResult_tnextping.UpdateTestResult(TestResult.PASS);
                                    QIResult_tnextping.UpdateTestDesc("T_nextping is > 7sec", -1);
                                }
                                else
                                {
                                    QIResult_tnextping.UpdateTestResult(TestResult.FAIL);
                                    QIResult_tnextping.UpdateTestDesc("BSUT could not enter next ping with 4V(pk-pk) after last EPT packet", -1);
                                }
                            }
                            else
                            {
                                QIResult_tnextping.UpdateTestResult(TestResult.Blank);
                                QIResult_tnextping.UpdateTestDesc("Power transmitter failed to detach", -1);
                            }
                        }
                        // Once an EPT packet is found, T_nextping is added on every path, after
                        // the EPT and shutdown sub-results.
                        qITest.AddTest(QIResult_tnextping);
                    }
                    else
                    {
                        QITestCORRECT_Value.UpdateTestResult(TestResult.FAIL);
                        QITestCORRECT_Value.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.", -1);
                        qITest.AddTest(QITestCORRECT_Value);
                    }
                }
                else
                {
                    // Without the EPT phase only sub-test 1 is reported, as Fail, and the two
                    // timing sub-results are not added.
                    QITestCORRECT_Value.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.", -1);
                    QITestCORRECT_Value.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QITestCORRECT_Value);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed, and sub-results already
                // added to qITest stay there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugLog, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return res;
        }

        /// <summary>
        /// Builds the one-entry status list that waitforvalidMsgs_8_4_44Testcases watches: the
        /// EndPowerTransfer Reason field, with the prompts shown when the packet has or has not
        /// arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMsgs = new List<StatusMessageElement>();
            StatusMessageElement ststMsgs = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.Reason);
            ststMsgs.strReceivedExpData = "Tester sent EPT/cc data packet.";
            ststMsgs.strNotreceivedExpData = "Tester yet to send EPT/cc data packet, please adjust the coil!"; 
            lstMsgs.Add(ststMsgs);
            StatusMessage m_StatusMsg = new StatusMessage(lstMsgs, 1);
            return m_StatusMsg;
        }
    }
}
