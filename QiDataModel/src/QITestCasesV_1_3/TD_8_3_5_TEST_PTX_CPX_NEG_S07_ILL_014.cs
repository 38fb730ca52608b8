/*
 * Runs one scripted exchange against the device under test and then grades the captured traffic.
 * ExecuteTestcase starts the service, sets up a packet that begins with byte 0x47 followed by the
 * payload UpdatePayload returns for it, toggles the external signal, and waits for the status
 * message described by AddStatusMsgs. It then stores the captured messages as one
 * QIvalidationhelper. ValidateTest reads the first stored helper and builds four step results: the
 * ADT/4o packet, T_terminate, the SRQ/GP packet in the preceding negotiation phase, and the timing
 * of consecutive ADT/4o packets. ExecuteTestcase must run first, because only it fills the helper
 * list.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_014 : iTestCase
    {
        #region PROPERTIES
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry is added per executed run, but ValidateTest grades only the entry at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        #endregion PROPERTIES
        #region CONSTRUCTOR

        /// <summary>
        /// Creating the list here lets ValidateTest check Count without a null check, even when
        /// ExecuteTestcase skipped capture.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_014()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion CONSTRUCTOR

        #region IMPLEMENTATION

        /// <summary>
        /// The return value stays false on every path; the grading is recorded later by
        /// ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bFunctionResult = false;
            // Start_Service is paired with the Stop_Service call below, which runs whether or not
            // the test was selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region 4O_PACKET
                // The packet body is the 0x47 byte followed by the payload the helper builds for
                // that same byte.
                List<byte> data = new List<byte>() { 0x47 };
                data.AddRange(ObjComm.objhelper.UpdatePayload(0x47));
                // Clears what the tester holds from an earlier case before the new case is started
                // with this packet.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.StartTestCase_V_1_3(5, CoilType.CPT, SectionID.UNRESTRICTED_ACCESS, false, false, data, false);
                // The gap is 78 minus the configured ADT/4o packet length, so a length of 20 gives
                // 58.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_4_Pkt_length);
                // The signal is raised on CPR, held for a 500 wait, and then lowered on CPT, in
                // that order.
                ObjComm.Pol_UserInteractions(TestAction.SET_EXT_SIGNAL_HIGH, CoilType.CPR, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.SET_EXT_SIGNAL_LOW, CoilType.CPT, true, true);
                // Blocks until the ADT/4o status from AddStatusMsgs is seen or the one-minute
                // timing parameter runs out.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CPT));
                #endregion

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bFunctionResult;
        }

        /// <summary>
        /// In manual mode nothing is recorded here and the method returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool bFunctionResult = false;
            if (ModuleHelper.IsManualMode == false)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    bFunctionResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that the overload accumulated in TestResultObject
                    // through its step results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing, for example when the
                    // test was not selected, so the test is failed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            }
            return bFunctionResult;
        }

        /// <summary>
        /// Adds step results to qITest and always returns false. An exception is logged, and the
        /// steps added before it stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bFunctionResult = false;
            try
            {
                #region INITIALIZATION
                QITestResult QITstep1 = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/4o packet", 1);
                QITestResult QITstep2 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult QITstep3 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult QITstep4 = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);
                #endregion INITIALIZATION

                #region TEST_STEP_3
                /// Step 3 : Verify Auxiliary Data Transport/4o packet
                {
                    // Without a DC_RPP_RPT phase of type RPP, only step 1 is recorded, as a FAIL,
                    // and no other step is added.
                    QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RPP, 0, 0, MsgType.DC_RPP_RPT);
                    if (qIPhaseControl != null)
                    {
                        // The first ADT/4o packet in the phase proves the tester sent one.
                        QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.ADT_4o, 1);
                        if (qIMsg != null)
                        {
                            #region TEST_RESULT_1 TEST_STEP_3
                            // Finding the packet only shows what the tester sent, so step 1 is
                            // inconclusive rather than a pass.
                            QITstep1.UpdateTestResult(TestResult.INCONCLUSIVE);
                            QITstep1.UpdateTestDesc($"Tester sent ADT/4o packet at {ModuleHelper.FormatTime(qIMsg.dStartTime)}");
                            ModuleHelper.Map_TestResult_Index_Timing(QITstep1, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                            qITest.AddTest(QITstep1);
                            #endregion  TEST_RESULT_1 TEST_STEP_3
                            #region STEP_4
                            // qIMsg is replaced by the last ADT/4o packet in the phase, which
                            // becomes the reference end point for the T_terminate measurement
                            // below.
                            List<QIMsg> qIMsgs = qIPhaseControl.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_4o);
                            if (qIMsgs.Count > 0)
                            {
                                qIMsg = qIMsgs.Last();
                                ModuleHelper.Map_TestResult_Index_Timing(QITstep4, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);

                            }
                            else
                            {
                                qIMsg = null;
                            }
                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(QITstep4, qIMsgs);
                            // Checks the gaps between the collected ADT/4o packets against the 60
                            // and 20 limits.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(QITstep4, qIMsgs, 60, 20);
                            qITest.AddTest(QITstep4);
                            #endregion STEP_4
                            #region STEP_6
                            /// Send AuxData packet STEP_3
                            /// START i.e., TSTART(n) is a time duration < TMAX_POWER_DISRUPT after the termination of
                            /// the last AuxData Transport packet from PTx.
                            
                            QIPhaseControl qIPhaseControl1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Performing_RPP, qIPhaseControl.index, 1, MsgType.DC_RPP_RPT);

                            // The Performing_RPP phase is looked up relative to the RPP phase
                            // index; if it is missing, step 2 is marked not tested.
                            if (qIPhaseControl1 != null)
                            {
                                QIMsg qIMsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl1, MsgType.DC_RPP_CAL, 1);
                                // Without a CAL packet, T_terminate is not measured.
                                if (qIMsg1 == null)
                                {
                                    QITstep2.UpdateTestDesc("CAL packet not found, T_terminate not measured");
                                    QITstep2.UpdateTestResult(TestResult.TST_NOT_TESTED);
                                }
                                else
                                {
                                    // T_terminate is measured from the last ADT/4o packet to the
                                    // CAL packet.
                                    ObjComm.objhelper.GetT_terminate(QITstep2, qIMsg1, qIMsg);
                                    // Finds the PTX DC_RPP_STR packet that precedes the CAL packet
                                    // in the full message list.
                                    QIMsg _Posttx = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.DC_RPP_STR, MsgCategory.PTX, 0, qIMsg1.iMsgInd);
                                    var qIMsg1T = qIMsg1.dStartTime;
                                    var timeout_T = _Posttx?.dStartTime;
                                    // If no STR packet is found, the difference is null, the
                                    // comparison is false, and no failure is recorded. For
                                    // example, CAL at 75 and STR at 10 give 65, which is above 60
                                    // and fails.
                                    double? _timeout = qIMsg1T - timeout_T;
                                    double maxTimeout = 60;
                                    if (_timeout > maxTimeout)
                                    {
                                        QITstep2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        QITstep2.UpdateTestResult(TestResult.FAIL);
                                        ModuleHelper.Map_TestResult_Index_Timing(QITstep2, qIMsg1.GlobalPktIndex,qIMsg1.dStartTime, _Posttx.dStartTime);
                                    }
                                }
                                qITest.AddTest(QITstep2);
                            }
                            else
                            {
                                QITstep2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                                QITstep2.UpdateTestResult(TestResult.TST_NOT_TESTED);
                                qITest.AddTest(QITstep2);
                            }
                            #endregion STEP_6
                        }
                        else
                        {
                            #region TEST_RESULT_1 TEST_STEP_3
                            // The RPP phase exists but holds no ADT/4o packet, so step 1 fails
                            // while the SRQ/GP check below still runs.
                            QITstep1.UpdateTestResult(TestResult.FAIL);
                            QITstep1.UpdateTestDesc($"Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                            qITest.AddTest(QITstep1);
                            #endregion
                        }
                      ;
                        // The negotiation phase that precedes the RPP phase is searched whether or
                        // not the ADT/4o packet was found.
                        QIPhaseControl qIPhaseControlnxt = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qIPhaseControl.index);
                        if (qIPhaseControlnxt != null)
                        {
                            #region STEP_5
                            List<QIMsg> qIMsgsNego = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControlnxt.qIMsgs, MsgType.DC_SRQ);
                            QIMsg qIMsg1 = null;
                            foreach (QIMsg msg in qIMsgsNego)
                            {
                                // The first SRQ whose GP element decodes to 1 counts as an SRQ/GP
                                // packet, and the loop stops there.
                                QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.New_Targeted_DCTM_Device_Power_Levels__GP__Applicable_only_when_COP__1_);
                                if (qIMsgElement.DecodedVal == 1)
                                {
                                    qIMsg1 = msg;
                                    QITstep3.UpdateTestDesc($"Tester sent SRQ/gp data packet at {ModuleHelper.FormatTime(qIMsg1.dStartTime)}");
                                    ModuleHelper.Map_TestResult_Index_Timing(QITstep3, qIMsg1.GlobalPktIndex, qIMsg1.dStartTime, qIMsg1.dStopTime);
                                    break;
                                }

                            }
                            // This is a negative check. No SRQ/GP means the ADT packet took its
                            // place, which is inconclusive, while a sent SRQ/GP fails the step.
                            if (qIMsg1 == null)
                            {
                                QITstep3.UpdateTestResult(TestResult.INCONCLUSIVE);
                                QITstep3.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet");
                            }
                            else
                                QITstep3.UpdateTestResult(TestResult.FAIL);
                            #endregion STEP_5
                        }
                        else
                        {
                            QITstep3.UpdateTestResult(TestResult.INCONCLUSIVE);
                            QITstep3.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
                        }
                        // Step 3 is added on both branches, after steps 1, 4 and 2 when those were
                        // reached.
                        qITest.AddTest(QITstep3);
                    }
                    else
                    {
                        #region TEST_RESULT_1 TEST_STEP_3
                        QITstep1.UpdateTestResult(TestResult.FAIL);
                        QITstep1.UpdateTestDesc($"Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                        qITest.AddTest(QITstep1);
                        #endregion
                    }


                }
                #endregion TEST_STEP_3
            }
            catch (Exception ex)
            {

                // The exception is only logged, so the result keeps whichever steps were added
                // before the throw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CEC_Debug, $"{testCase.TestId}--> ValidateTest()" + ex);
            }
            return bFunctionResult;
        }
        /// <summary>
        /// Defines a single expected status: the ADT/4o packet's transport-control element. The
        /// strings are shown depending on whether the packet has been received yet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lStatusMessages = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ADT_4o,false,1,MsgDecodedEnum.Transport_Control___Identifies_the_total_number_of_packets);
            element.strReceivedExpData = $"Tester sent ADT/4o data packet.";
            element.strNotreceivedExpData = $"Tester yet to send ADT/4o data packet, please adjust the coil!";
            lStatusMessages.Add(element);
            return new StatusMessage(lStatusMessages, 1);
        }

        #endregion IMPLEMENTATION
    }
}
