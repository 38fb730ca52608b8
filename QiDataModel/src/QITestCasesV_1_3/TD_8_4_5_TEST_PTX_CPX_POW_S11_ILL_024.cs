/*
 * Runs the same illegal-packet flow with ADT/5o as the illegal packet: the tester sends control
 * error packets and then ADT/5o packets during power transfer. ExecuteTestcase captures the
 * traffic into qIvalidationhelpers, and ValidateTest grades the first capture into control error,
 * ADT/5o timing and T-terminate sub-results. Termination is found by searching the whole capture
 * for a terminate message after the last ADT/5o packet, not by looking in an end phase. testCase
 * must be assigned before either method runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_024 : iTestCase
    {
        #region PeroperityandDetails
        QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest, which uses only index 0. Repeated
        /// runs append more captures.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion
        #region Constructor
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_024()
        {
            // The capture list starts empty so the no-capture branch of ValidateTest is reachable
            // instead of a null dereference.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region ExecuteTestMethod

        /// <summary>
        /// The service is stopped even when the test is not selected. Only a selected test drives
        /// the coil and stores a capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ResultValue = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<TeldeVio.QiPacket> txPackets = new List<TeldeVio.QiPacket>();
                // The header value 0X57 is used both for the packet and for UpdatePayload. The
                // packet has no preamble and random payload is enabled.
                QiPacket ADpacket = new QiPacket(5, 0, 0X57, 0, false, false);
                ADpacket.payload = new List<byte>();
                ADpacket.payload.AddRange(ObjComm.objhelper.UpdatePayload(0X57));
                ADpacket.PreambleCount = 0;
                ADpacket.enableRandomPayload = true;
                txPackets.Add(ADpacket);
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.NONE, txPackets);
                ObjComm.StartTestCase_V_1_3(51, AppFrameWork.CoilType.BPP, TeldeVio.SectionID.TEST_C_PROPRIETARY_MODE);
                ObjComm.Pol_UserInteractions(TestAction.StartCoil, AppFrameWork.CoilType.BPP, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopCoil, AppFrameWork.CoilType.BPP, true, true);
                // Waits for up to the three-minute delay for the packets AddStatusMsgs lists, then
                // stores the updated messages for ValidateTest.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.BPP));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return ResultValue;
        }
        #endregion
        #region testvalidationmethod

        /// <summary>
        /// Manual mode returns false without grading. A missing capture fails the test with a setup
        /// message, and otherwise the first capture is graded.
        /// </summary>
        public bool ValidateTest()
        {
            bool ResultValue = false;
            if (ModuleHelper.IsManualMode) return ResultValue;
            if (qIvalidationhelpers.Count > 0)
            {
                ResultValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
            }

            return ResultValue;
        }

        /// <summary>
        /// Each failed step adds its failing sub-result to qITest and stops the chain. Exceptions
        /// are logged with the test id and swallowed, so sub-results already added are kept and
        /// false is returned.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ResultValue = false;
            try
            {
                QITestResult _ce = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult _ics = new QITestResult("TD_8_4_5 : Verify ADT/5o packet", 2);
                QITestResult _T_terminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                int index = 0;

                // A null phase means no power transfer phase with status packets was found from
                // index 0. Only _ce is then reported.
                QIPhaseControl powerTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, index, 20, MsgType.STATUSPACKET);
                if (powerTransfer != null)
                {
                    QIMsg StatusPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer, MsgType.ControlError, 1);
                    if (StatusPacket != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(_ce, StatusPacket.GlobalPktIndex, StatusPacket.dStartTime, StatusPacket.dStartTime);
                        _ce.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        qITest.AddTest(_ce);
                        #region validateICs
                        // Looks for the first ADT/5o packet in the power transfer phase. Its
                        // absence selects the branch that judges termination against the phase's
                        // last message.
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer, MsgType.ADT_5o, 1);

                        if (Illegal_pkt != null)
                        {

                            ModuleHelper.Map_TestResult_Index_Timing(_ics, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);

                            // The pass window is exclusive on both ends: with the control error at
                            // 4.0 s, the first ADT/5o must start after 6.0 s and before 12.0 s, so
                            // 9.0 s passes and 12.0 s fails.
                            if (Illegal_pkt.dStartTime < StatusPacket.dStartTime + 8 && Illegal_pkt.dStartTime > StatusPacket.dStartTime + 2) _ics.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            else _ics.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            _ics.UpdateTestDesc("Tester sent ADT/5o packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, AppFrameWork.Units._Second) + " Limits[ " + ModuleHelper.FormatTime(StatusPacket.dStartTime + 2, AppFrameWork.Units._Second) + "~" + ModuleHelper.FormatTime(StatusPacket.dStartTime + 8, AppFrameWork.Units._Second) + " ]");

                            // Illegal_pkt now points at the last ADT/5o packet of the phase, and
                            // the terminate search below starts from that packet's time.
                            List<QIMsg> lstPkts = powerTransfer.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_5o);
                            if (lstPkts.Count > 0) Illegal_pkt = lstPkts.Last();
                            else Illegal_pkt = null;
                            _ics.UpdateTestDesc("Tester sent " + lstPkts.Count.ToString() + " consecutive ADT/5o packets.");
                            // Checks the spacing of the consecutive ADT/5o packets against the two
                            // limits passed here and records the outcome on _ics.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(_ics, lstPkts, 5000, 3000);


                            qITest.AddTest(_ics);
                            #endregion

                            #region validatePackets
                            // Find returns the first terminate message in capture order whose
                            // start is later than the last ADT/5o packet. Terminate messages
                            // before that packet are ignored.
                            QIMsg T_term_pkt = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.TERMINATE && x.dStartTime > Illegal_pkt.dStartTime);
                            if (T_term_pkt != null)
                            {
                                ObjComm.objhelper.GetT_terminate(_T_terminate, T_term_pkt, Illegal_pkt);

                                // A terminate more than 60 seconds after the TX Configuration
                                // message found before it fails T-terminate. For example, 30.0 s
                                // to 95.0 s is 65 seconds. A missing Configuration leaves
                                // timedelta null, so the comparison is false.
                                QIMsg powerSignalPresent = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.TX, 0, T_term_pkt.iMsgInd);
                                double? timedelta = T_term_pkt.dStartTime - powerSignalPresent?.dStartTime;

                                if (timedelta > 60)
                                {
                                    _T_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    _T_terminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                }
                                qITest.AddTest(_T_terminate);
                            }
                            else
                            {
                                // No terminate after the last ADT/5o means the station kept power
                                // on, so T-terminate fails.
                                _T_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                _T_terminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                qITest.AddTest(_T_terminate);
                            }
                            #endregion
                        }
                        else
                        {
                            // Without any ADT/5o packet, the phase's last message stands in as the
                            // reference. The end phase is searched only from the power transfer
                            // index onward.
                            StatusPacket = powerTransfer.qIMsgs.Last();
                            QIPhaseControl endphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.END, powerTransfer.index, 1, MsgType.STATUSPACKET);
                            if (endphase != null)
                            {
                                QIMsg T_term_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(endphase, MsgType.TERMINATE, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(_T_terminate, StatusPacket, T_term_pkt,AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_5o));
                            }
                            else
                            {
                                _T_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                _T_terminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            }
                            qITest.AddTest(_T_terminate);
                        }
                    }
                    else
                    {
                        _ce.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        _ce.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        qITest.AddTest(_ce);
                    }
                }
                else
                {
                    _ce.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/5o,Verify the setup and re run");
                    _ce.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    qITest.AddTest(_ce);
                }
            }
            catch (Exception Ex)
            {
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(AppFrameWork.DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex?.ToString());
            }
            return ResultValue;
        }
        #endregion

        /// <summary>
        /// Builds the two prompts shown while waitforvalidMsgs runs: control error first, ADT/5o
        /// second.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> MsgElements = new List<StatusMessageElement>()
            {
               new StatusMessageElement(MsgType.ControlError,false,1)
                {
                    strReceivedExpData = "Tester establishes Communication with BSUT.",
                    strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
                },
                 new StatusMessageElement(MsgType.ADT_5o,false,2)
                {
                    strReceivedExpData = "Tester sent ADT/5o data packet.",
                    strNotreceivedExpData = "Tester yet to send ADT/5o data packet, please adjust the coil!"
                },
            };
            return new StatusMessage(MsgElements, 2);
        }
    }
}
