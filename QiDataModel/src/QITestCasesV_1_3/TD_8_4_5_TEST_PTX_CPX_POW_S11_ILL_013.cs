/*
 * Runs one illegal-packet test on a base station: during power transfer the tester sends control
 * error packets and then ADT/1e packets, and the captured traffic is graded afterwards.
 * ExecuteTestcase queues the packet, drives the coil, waits for the expected messages and stores
 * the capture in qIvalidationhelpers. ValidateTest then grades the first stored capture into up to
 * three sub-results: the control error packet, the timing and spacing of the ADT/1e packets, and
 * how soon the station ends power after them. testCase must be set before either method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_013 : iTestCase
    {
        #region PeroperityandDetails
        QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        TestCaseDetails testObj = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase appends to this list and nothing here clears it, so ValidateTest only
        /// ever grades the first capture.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        #endregion
        #region Constructor
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_013()
        {
            // Starts with an empty list rather than null, so ValidateTest can report a missing
            // capture instead of throwing.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region ExecuteTestMethod

        /// <summary>
        /// Start_Service and Stop_Service run whether or not the test is selected. Capturing and
        /// storing happen only when it is selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool ResultValue = false;
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<TeldeVio.QiPacket> txPackets = new List<TeldeVio.QiPacket>();
                // A single packet whose header value 0X16 is also given to UpdatePayload to build
                // the payload. It has no preamble and has random payload enabled.
                QiPacket ADpacket = new QiPacket(5, 0, 0X16, 0, false, false);
                ADpacket.payload = new List<byte>();
                ADpacket.payload.AddRange(ObjComm.objhelper.UpdatePayload(0X16));
                ADpacket.PreambleCount = 0;
                ADpacket.enableRandomPayload = true;
                txPackets.Add(ADpacket);
                // The previous test's state is cleared and this packet list is loaded before
                // StartTestCase_V_1_3 starts the run.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.NONE, txPackets);

                ObjComm.StartTestCase_V_1_3(51, AppFrameWork.CoilType.BPP, TeldeVio.SectionID.TEST_C_PROPRIETARY_MODE);
                ObjComm.Pol_UserInteractions(TestAction.StartCoil, AppFrameWork.CoilType.BPP, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopCoil, AppFrameWork.CoilType.BPP, true, true);
                // Blocks for up to the three-minute delay until the messages listed by
                // AddStatusMsgs are seen. The capture is then wrapped with no compliance subtest
                // and stored for ValidateTest.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.BPP));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return ResultValue;
        }
        #endregion
        #region testvalidationmethod

        /// <summary>
        /// In manual mode nothing is graded and false is returned. With no capture the whole test
        /// fails with a setup message. Otherwise the first capture is graded, and the result
        /// object's own TestResult is passed back through UpdateTestResult.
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
        /// Grading follows a chain: the power transfer phase, its first control error packet, its
        /// first ADT/1e packet, then a terminate packet in the following end phase. A missing link
        /// fails the sub-result at that step and adds it to qITest, and later sub-results are
        /// skipped. Any exception is logged with the test id and swallowed, and sub-results already
        /// added stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ResultValue = false;

            try
            {
                QITestResult _ce = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult _ics = new QITestResult("TD_8_4_5 : Verify ADT/1e packet", 2);
                QITestResult _T_terminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                int index = 0;

                // Searches from phase index 0. A null result means the station never reached power
                // transfer with status packets.
                QIPhaseControl powerTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, index, 20, MsgType.STATUSPACKET);

                if (powerTransfer != null)
                {

                    QIMsg StatusPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer, MsgType.ControlError, 1);
                    if (StatusPacket != null)
                    {
                        // The control error packet passes on presence alone. Its start time is the
                        // reference for the ADT/1e window.
                        ModuleHelper.Map_TestResult_Index_Timing(_ce, StatusPacket.GlobalPktIndex, StatusPacket.dStartTime, StatusPacket.dStartTime);
                        _ce.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        qITest.AddTest(_ce);
                        #region validateICs
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(powerTransfer, MsgType.ADT_1e, 1);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(_ics, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // The first ADT/1e packet must start strictly between 2 and 8 seconds
                            // after the control error packet. For example, with the control error
                            // at 10.0 s the window is 12.0 to 18.0 s, so a start at 15.0 s passes,
                            // while 12.0 s or 18.5 s fails.
                            if (Illegal_pkt.dStartTime < StatusPacket.dStartTime + 8 && Illegal_pkt.dStartTime > StatusPacket.dStartTime + 2) _ics.UpdateTestResult(AppFrameWork.TestResult.PASS);
                            else _ics.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            _ics.UpdateTestDesc("Tester sent ADT/1e packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, AppFrameWork.Units._Second) + " Limits[ " + ModuleHelper.FormatTime(StatusPacket.dStartTime + 2, AppFrameWork.Units._Second) + "~" + ModuleHelper.FormatTime(StatusPacket.dStartTime + 8, AppFrameWork.Units._Second) + " ]");
                            // Illegal_pkt is moved to the last ADT/1e packet in the phase, so
                            // termination is timed from the final illegal packet rather than the
                            // first.
                            List<QIMsg> lstPkts = powerTransfer.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_1e);
                            if (lstPkts.Count > 0) Illegal_pkt = lstPkts.Last();
                            else Illegal_pkt = null;
                            _ics.UpdateTestDesc("Tester sent " + lstPkts.Count.ToString() + " consecutive ADT/1e packets.");
                            // Gaps between the consecutive ADT/1e packets are checked against the
                            // two limits given here and recorded on _ics.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(_ics, lstPkts, 5000, 3000);
                            qITest.AddTest(_ics);
                            #endregion
                            #region validatePackets

                            QIMsg T_term_pkt;
                            // The end phase is searched only from the power transfer phase's index
                            // onward, so an earlier end phase is not used.
                            QIPhaseControl endPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.END, powerTransfer.index, 1, MsgType.STATUSPACKET);
                            if (endPhase != null)
                            {
                                T_term_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(endPhase, MsgType.TERMINATE, 1);
                                ObjComm.objhelper.GetT_terminate(_T_terminate, T_term_pkt, Illegal_pkt);

                                // If the terminate packet starts more than 60 seconds after the TX
                                // Configuration message found before it, T-terminate fails. For
                                // example, Configuration at 5.0 s and terminate at 70.0 s gives 65
                                // > 60. With no Configuration found, timedelta is null, the lifted
                                // comparison is false, and nothing fails here.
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
                                _T_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                _T_terminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                qITest.AddTest(_T_terminate);
                            }
                            #endregion
                        }
                        else
                        {
                            #region IllegalpacketNotFound
                            // With no ADT/1e packet, the last message of the power transfer phase
                            // becomes the reference. ValidateIllegalPacketsTermination_PT then
                            // judges the terminate packet against it, using the ADT/1e message
                            // length.
                            StatusPacket = powerTransfer.qIMsgs.Last();
                            QIPhaseControl endphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.END, powerTransfer.index, 1, MsgType.STATUSPACKET);
                            if (endphase != null)
                            {
                                QIMsg T_term_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(endphase, MsgType.TERMINATE, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(_T_terminate, StatusPacket, T_term_pkt,AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_1e));

                            }
                            else
                            {
                                _T_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                _T_terminate.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            }
                            qITest.AddTest(_T_terminate);
                            #endregion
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
                    _ce.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/1e,Verify the setup and re run");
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
        /// Lists what waitforvalidMsgs waits for: the control error packet first and ADT/1e second.
        /// Each entry has an operator prompt for the received and not-yet-received states.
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
                 new StatusMessageElement(MsgType.ADT_1e,false,2)
                {
                    strReceivedExpData = "Tester sent ADT/1e data packet.",
                    strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!"
                },
            };
            return new StatusMessage(MsgElements, 2);
        }
    }
}
