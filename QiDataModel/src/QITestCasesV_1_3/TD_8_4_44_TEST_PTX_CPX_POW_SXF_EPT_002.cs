/*
 * Runs the section 8.4.44 power-transmitter test in the variant where the tester ends power
 * transfer with an EPT packet of Reason 3, reported as EPT/ot, and then grades the capture.
 * ExecuteTestcase drives the tester through one aligned run with a message wait of 360 and stores
 * the captured messages. ValidateTest() grades only the first stored capture. Grading adds up to
 * three sub-results: the Reason check, the shutdown time against 60 s, and a T_nextping that must
 * reach 300 s. The testCase property has to be assigned before either entry point runs.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_002 : QITestCases.iTestCase
    {
        /// <summary>
        /// Taken from GetTesterCommCfgObject(false) in the constructor; every tester command and
        /// the phase and message lookups through objhelper use it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Stays null until the testCase setter assigns it, and both entry points read it.
        /// </summary>
        TestCaseDetails testObj = null;
        /// <summary>
        /// One entry is appended per selected execution; grading looks only at index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_44_TEST_PTX_CPX_POW_SXF_EPT_002()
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
            // The service is stopped after the selected block even when the test was not selected,
            // so start and stop always pair up.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The EPT_OT value decoded here, together with the final argument 330, separates
                // this run from the EPT/cc class that uses the same 8.4.44 test id.
                var b = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_OT);
                ObjComm.StartTestCase_V_1_3((int)ProtectedTestCaseID_V_1_3.TD_8_4_44___PTx_CPx___POW___SxF___EPT__Power_Transmitter_End_of_Power_Transfer, CoilType.TX, SectionID.SECTION_8_4_44, false, true, b, false, -1, true, 330);
                // Alignment is started and then stopped after WaitFor(500), before the message
                // wait.
                ObjComm.Pol_UserInteractions(TestAction.START_ALIGN_OR_INTERACT, CoilType.TX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP_ALIGN, CoilType.TX);
                // The wait uses 10, 360 and the current iFWmsupdateCount, against the status list
                // built by AddStatusMsgs.
                ObjComm.waitforvalidMsgs_8_4_44Testcases(10, 360, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The collected messages are stored for the TX coil with no compliance subtest,
                // ready for ValidateTest().
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return res;
        }

        public  bool ValidateTest()
        {
            bool res = false;
            // Manual mode skips grading entirely and returns false without touching the result
            // object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured run is graded; its current TestResult is then
                    // written back through UpdateTestResult.
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list fails the whole test with a setup message.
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
                QITestResult QITestCORRECT_Value = new QITestResult("TD_8_4_44 : Verify EPT/ot packet", 1);
                QITestResult QIResult_tnextping = new QITestResult("TD_8_4_44 : Measure T_nextping", 2);
                QITestResult QIResult_tSDT = new QITestResult("TD_8_4_44 : Measure Shutdown time", 3);
                double tnextping = 0;
                // The EPT phase is searched from phase index 0 as a DATA_TRANSFER_RP phase holding
                // EndPowerTransfer; if none exists, only a failed sub-test 1 is added.
                var SendEPT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DATA_TRANSFER_RP, 0, 0, MsgType.EndPowerTransfer);
                if (SendEPT != null)
                {
                    // The last EPT message of that phase supplies both the Reason checked in
                    // sub-test 1 and the stop time from which T_nextping is measured.
                    var EPTpkt = SendEPT.qIMsgs.FindAll(x => x.msgType == MsgType.EndPowerTransfer).Last();
                    if (EPTpkt != null)
                    {
                        // --------------------------- Test case 1 check ------------------------------
                        var msgelm = ObjComm.objhelper.GetQIdecodedElement(EPTpkt.iMsgElements, MsgDecodedEnum.Reason);
                        ModuleHelper.Map_TestResult_Index_Timing(QITestCORRECT_Value, EPTpkt.GlobalPktIndex, EPTpkt.dStartTime, EPTpkt.dStopTime);
                        // Reason 3 is reported as EPT/ot; a different value fails sub-test 1, but
                        // the shutdown and next-ping checks still run.
                        if (msgelm.ParamValue == 3)
                        {
                            QITestCORRECT_Value.UpdateTestResult(TestResult.PASS);
                            QITestCORRECT_Value.UpdateTestDesc("Tester sent EPT/ot data packet at " + ModuleHelper.FormatTime(EPTpkt.dStartTime), -1);
                        }
                        else
                        {
                            QITestCORRECT_Value.UpdateTestResult(TestResult.FAIL);
                            QITestCORRECT_Value.UpdateTestDesc("Tester unable to send EPT/ot data packet", -1);
                        }
                        qITest.AddTest(QITestCORRECT_Value);


                        // --------------------------- Test case 2,3 check ------------------------------
                        var phaseShutdown_cd = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.SHUTDOWN_CD, SendEPT.index, 0, MsgType.PING_CRAFT);
                        // The shutdown phase must start from the EPT phase's index and contain a
                        // PING_CRAFT message; otherwise the shutdown sub-result is Blank.
                        if (phaseShutdown_cd != null)
                        {
                            QIMsg qIMsg_FOD = phaseShutdown_cd.qIMsgs.Find(x => x.msgType == MsgType.PING_CRAFT);//++ find the FOD from that phase
                            // GetPrevQImessage locates the digital LIGHT_OFF_REASON message
                            // relative to the ping message's index.
                            var ptxdet = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.LIGHT_OFF_REASON, MsgCategory.DIGITAL, 0, qIMsg_FOD.iMsgInd);//++ find the ligoff
                            // Timing here is mapped to the EPT packet, before ptxdet is checked,
                            // so it is set even when no light-off message exists.
                            ModuleHelper.Map_TestResult_Index_Timing(QIResult_tSDT, EPTpkt.GlobalPktIndex, EPTpkt.dStartTime, EPTpkt.dStopTime);
                            double dFODst = qIMsg_FOD.dStartTime;
                            // A missing light-off message makes diff null, which is reported
                            // as Fail.
                            double? diff = dFODst - ptxdet?.dStartTime;
                            double upper_limit = 60.0;
                            // A ping at 50.0 s after a light-off at 20.0 s gives 30.0, within the
                            // 60 limit, and passes; a gap of 61.0 fails.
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
                            qITest.AddTest(QIResult_tSDT);
                        }
                        else
                        {
                            // Blank marks that no shutdown phase was found, so the shutdown time
                            // could not be measured.
                            QIResult_tSDT.UpdateTestResult(TestResult.Blank);
                            QIResult_tSDT.UpdateTestDesc("Power transmitter failed to detach", -1);
                            qITest.AddTest(QIResult_tSDT);
                        }

                        // -------------------------- Test case 4 check ---------------------------------
                        QIPhaseControl findOutNextPingPhase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.PING_DC, SendEPT.index, 1, MsgType.Configuration, 0.025, 2.8);
                        if (findOutNextPingPhase != null)
                        {
                           
                            // T_nextping is the first Configuration packet's start minus the EPT
                            // stop: an EPT stop at 12.0 s and a packet at 318.0 s give 306 and
                            // pass, while a packet at 290.0 gives 278 and fails.
                            QIMsg Expected_NXTPING = ObjComm.objhelper.GetExpectedPacketfromPhase(findOutNextPingPhase, MsgType.Configuration, 0);

                            // Comparing  with 5 min , pass if its geater than 5 min
                            tnextping = Expected_NXTPING.dStartTime - EPTpkt.dStopTime;
                            //Seconds
                            if (tnextping >= 300.0)
                                QIResult_tnextping.UpdateTestResult(TestResult.PASS);
                            else
                                QIResult_tnextping.UpdateTestResult(TestResult.FAIL);


                            QIResult_tnextping.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(tnextping) + ", Limit : >=300s", -1);
                        }
                        else
                        {
                          
                            // With no next-ping phase, an estimate is made only when a shutdown
                            // phase was found; otherwise T_nextping is Blank.
                            if (phaseShutdown_cd != null)
                            {
                                double prevDet_time = -1;
                                // The end of the capture comes from the last RTDataStore_Rect
                                // sample: a timestamp of 33,000,000,000 becomes 330.0.
                                double curtime2 = (double)AppFrameWork.FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp / 100000000.0;//--seconds
                                // The first VIOLATION assertion, when present, replaces the
                                // capture end as the end of the window.
                                var m_asrt = qIvalidationhelper.FWassersionMsgs.Find(x => x.testStatus == TestStatus.VIOLATION);
                                if (m_asrt != null)
                                {
                                    // This simplifies to violation start minus EPT stop: a
                                    // violation at 320.0 s and an EPT stop at 15.0 s give 305,
                                    // which passes the 300 s check.
                                    prevDet_time = curtime2 - (curtime2 - m_asrt.dStartTime) - EPTpkt.dStopTime;
                                }
                                    else
                                    {
                                    prevDet_time = curtime2 - EPTpkt.dStopTime;
                                }
                                if (prevDet_time >= 300)
                                {
                                    QIResult_tnextping.UpdateTestResult(TestResult.PASS);
                                    QIResult_tnextping.UpdateTestDesc("T_nextping is > 300sec", -1);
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
                        // Whenever an EPT packet was found, T_nextping is added after the other
                        // two sub-results, whichever branch set it.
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
                    // Without an EPT phase only sub-test 1 is reported, as Fail, and no timing
                    // sub-results are added.
                    QITestCORRECT_Value.UpdateTestDesc("Tester unable to send End power packet, Verify the setup and re run.", -1);
                    QITestCORRECT_Value.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(QITestCORRECT_Value);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and not rethrown, and any sub-results
                // added before the failure remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugLog, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return res;
        }

        /// <summary>
        /// Builds the single status entry that the message wait watches: the EndPowerTransfer
        /// Reason field, with prompt texts for whether the packet has arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMsgs = new List<StatusMessageElement>();
            StatusMessageElement ststMsgs = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.Reason);
            ststMsgs.strReceivedExpData = "Tester sent EPT/ot data packet.";
            ststMsgs.strNotreceivedExpData = "Tester yet to send EPT/ot data packet, please adjust the coil!";
            lstMsgs.Add(ststMsgs);
            StatusMessage m_StatusMsg = new StatusMessage(lstMsgs, 1);
            return m_StatusMsg;
        }
    }
}
