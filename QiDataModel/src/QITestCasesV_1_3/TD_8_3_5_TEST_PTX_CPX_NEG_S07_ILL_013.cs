/*
 * Runs one tester session that sends ADT packets with header 0x46 during power transfer, then
 * grades the captured traffic. ExecuteTestcase starts the service and configures the tester with
 * the payload and the packet gap. It toggles the external signal, waits for an ADT status message,
 * stores the captured messages in one helper, and stops the service. ValidateTest then, outside
 * manual mode, hands that helper to the detailed overload. The overload finds the RPP phase,
 * reports the first ADT, checks the spacing of consecutive ADTs, measures T_terminate against a
 * CAL packet in the following Performing_RPP phase, and looks for SRQ/GP in the preceding
 * negotiation phase. ExecuteTestcase must run first, because the helper list it fills is the only
 * state the two methods share.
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
    /// Same flow as the 4o variant, but uses header 0x46 and MsgType.ADT, labelled ADT/4e. Keep the
    /// two files in step when editing.
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_013 : iTestCase
    {
        #region PROPERTIES
        /// <summary>
        /// Set by the constructor from GetTesterCommCfgObject and replaceable through ObjComm;
        /// every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one helper per selected run of ExecuteTestcase, and ValidateTest reads only
        /// index 0.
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
        /// The validation list starts empty so that ValidateTest can tell a run with nothing
        /// captured from a run with a capture.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_013()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion CONSTRUCTOR

        #region IMPLEMENTATION
            
        /// <summary>
        /// Always returns false; the pass or fail outcome is recorded later by ValidateTest from
        /// the captured messages.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bFunctionResult = false;
            // Start_Service and Stop_Service bracket the run, and Stop_Service is reached even
            // when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region 4E_PACKET
                // The header byte 0x46 and the UpdatePayload argument must match.
                List<byte> data = new List<byte>() { 0x46 };
                data.AddRange(ObjComm.objhelper.UpdatePayload(0x46));
                // Clears state from the previous test case before this one is configured, so
                // earlier traffic does not mix into the capture.
                ObjComm.objTester.ClearPrevTestCase();
                // The payload built above, header byte first, is handed to the tester here, before
                // the packet gap is set and the signal is toggled.
                ObjComm.StartTestCase_V_1_3(5, CoilType.CPT, SectionID.UNRESTRICTED_ACCESS, false, false, data, false);
                // The gap is 78 minus the ADT packet length, which matches the expected spacing of
                // 60 checked at Step 4 when the length is 18.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_4_Pkt_length);
                // The external signal is raised, held for 500 ms, then lowered, in that order,
                // before the wait for traffic begins.
                ObjComm.Pol_UserInteractions(TestAction.SET_EXT_SIGNAL_HIGH, CoilType.CPT, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.SET_EXT_SIGNAL_LOW, CoilType.CPT, true, true);
                // Waits up to one minute for the ADT status element from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The helper is built from Getupdatedmsgs after the wait, so it holds whatever
                // arrived within the one-minute window.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.CPT));
                #endregion
                
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return bFunctionResult;
        }

        /// <summary>
        /// Manual mode skips evaluation. When nothing was captured, the case is failed with a
        /// re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            // In manual mode nothing is evaluated and false is returned with the result left
            // untouched.
            bool bFunctionResult = false;
            if (ModuleHelper.IsManualMode == false)
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    bFunctionResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the overall result so it reflects the steps the detailed
                    // ValidateTest added to the same result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }

            }
            return bFunctionResult;
        }

        /// <summary>
        /// Steps are added in the order 1, 4, 2, 3. An exception is only logged, so steps added
        /// before it stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bFunctionResult = false;
            try
            {
                #region INITIALIZATION
                // Step numbers give each result's position in the report, independent of the order
                // in which the steps are added.
                QITestResult QITstep1 = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/4e packet", 1);
                QITestResult QITstep2 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult QITstep3 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult QITstep4 = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);
                #endregion INITIALIZATION

                #region TEST_STEP_3
                /// Step 3 : Verify Auxiliary Data Transport/4e packet
                {
                    // The RPP phase containing DC_RPP_RPT anchors every later search. When it is
                    // missing, only Step 1 is reported, as a fail, and Steps 2 to 4 are not added.
                    QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RPP, 0, 0, MsgType.DC_RPP_RPT);
                    if (qIPhaseControl != null)
                    {
                        QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.ADT, 1);
                        if (qIMsg != null)
                        {
                            #region TEST_RESULT_1 TEST_STEP_3
                            // Step 1 stays inconclusive even when the ADT is found, because it
                            // only records when and where the packet was sent.
                            QITstep1.UpdateTestResult(TestResult.INCONCLUSIVE);
                            QITstep1.UpdateTestDesc($"Tester sent ADT/4e packet at {ModuleHelper.FormatTime(qIMsg.dStartTime)}");
                            ModuleHelper.Map_TestResult_Index_Timing(QITstep1, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                            qITest.AddTest(QITstep1);
                            #endregion  TEST_RESULT_1 TEST_STEP_3
                            #region STEP_4
                            // Collects every ADT packet in the RPP phase, not just the first one
                            // found above, for the spacing check and the T_terminate reference.
                            List<QIMsg> qIMsgs = qIPhaseControl.qIMsgs.FindAll(x => x.msgType == MsgType.ADT);
                            if (qIMsgs.Count > 0)
                            {
                                // The last ADT packet becomes the reference for T_terminate, and
                                // Step 4's timing is mapped to the first one.
                                qIMsg = qIMsgs.Last();
                                ModuleHelper.Map_TestResult_Index_Timing(QITstep4, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);

                            }
                            else
                            {
                                // With no ADT in the list, GetT_terminate receives null as the
                                // reference packet.
                                qIMsg = null;
                            }
                            // The description is written from the list before the timing check
                            // runs, including when the list is empty.
                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(QITstep4, qIMsgs);
                            // The expected spacing is 60 with a tolerance of 20 between
                            // consecutive ADT packets.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(QITstep4, qIMsgs, 60, 20);
                            qITest.AddTest(QITstep4);
                            #endregion STEP_4
                            #region STEP_6
                            /// Send AuxData packet STEP_3
                            /// START i.e., TSTART(n) is a time duration < TMAX_POWER_DISRUPT after the termination of
                            /// the last AuxData Transport packet from PTx.
                            QIPhaseControl qIPhaseControl1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Performing_RPP, qIPhaseControl.index, 1, MsgType.DC_RPP_RPT);

                            // The Performing_RPP search starts from the RPP phase's index. When it
                            // finds nothing, Step 2 is added as not tested with a fixed message.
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
                                    ObjComm.objhelper.GetT_terminate(QITstep2, qIMsg1, qIMsg);
                                    // Looks backward from the CAL packet's message index for the
                                    // most recent PTX STR packet in the full capture.
                                    QIMsg _Posttx = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.DC_RPP_STR, MsgCategory.PTX, 0, qIMsg1.iMsgInd);
                                    var qIMsg1T = qIMsg1.dStartTime;
                                    var timeout_T = _Posttx?.dStartTime;
                                    // A missing STR leaves _timeout null, so the comparison is false
                                    // and the fail branch is skipped.
                                    double? _timeout = qIMsg1T - timeout_T;
                                    // Worked example, in dStartTime units: a CAL at 75 and a STR
                                    // at 10 give 65, which exceeds 60 and fails Step 2. A CAL at
                                    // 50 gives 40 and leaves the GetT_terminate result in place.
                                    double maxTimeout = 60;
                                    if (_timeout > maxTimeout)
                                    {
                                        QITstep2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        QITstep2.UpdateTestResult(TestResult.FAIL);
                                        // Timing is mapped from the CAL start to the STR start,
                                        // which is non-null here because the comparison above was
                                        // true.
                                        ModuleHelper.Map_TestResult_Index_Timing(QITstep2, qIMsg1.GlobalPktIndex, qIMsg1.dStartTime, _Posttx.dStartTime);
                                    }
                                }
                                // Step 2 is added whether or not a CAL packet was found, so it
                                // always appears when the Performing_RPP phase exists.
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
                            QITstep1.UpdateTestResult(TestResult.FAIL);
                            QITstep1.UpdateTestDesc($"Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                            qITest.AddTest(QITstep1);
                            #endregion
                        }
                      ;
                        // Negotiation is searched before the RPP phase index, independent of
                        // whether the ADT packet was found.
                        QIPhaseControl qIPhaseControlnxt = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qIPhaseControl.index);
                        // A missing negotiation phase makes Step 3 inconclusive rather than
                        // failed.
                        if (qIPhaseControlnxt != null)
                        {
                            #region STEP_5
                            // Gathers every SRQ packet in the negotiation phase; an empty list
                            // leaves qIMsg1 null and Step 3 inconclusive.
                            List<QIMsg> qIMsgsNego = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qIPhaseControlnxt.qIMsgs, MsgType.DC_SRQ);
                            QIMsg qIMsg1 = null;
                            foreach (QIMsg msg in qIMsgsNego)
                            {
                                QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(msg.iMsgElements, MsgDecodedEnum.New_Targeted_DCTM_Device_Power_Levels__GP__Applicable_only_when_COP__1_);
                                // An SRQ with the GP flag equal to 1 fails Step 3, and the first
                                // such SRQ is the one recorded.
                                if(qIMsgElement.DecodedVal==1)
                                {
                                    qIMsg1 = msg;
                                    QITstep3.UpdateTestDesc($"Tester sent SRQ/gp data packet at {ModuleHelper.FormatTime(qIMsg1.dStartTime)}");
                                    ModuleHelper.Map_TestResult_Index_Timing(QITstep3, qIMsg1.GlobalPktIndex, qIMsg1.dStartTime, qIMsg1.dStopTime);
                                    break;
                                }

                            }
                            // Inconclusive means no SRQ carried the GP flag, which the message
                            // reports as the request being replaced by ADT.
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
                        // Step 3 is added on both branches, whether or not the negotiation phase
                        // was found.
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

                // The exception is logged with the test id, and the method still returns false
                // with any steps added so far kept in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CEC_Debug, $"{testCase.TestId}--> ValidateTest()" + ex);
            }
            return bFunctionResult;
        }
        /// <summary>
        /// Builds the status message that waitforvalidMsgs polls during ExecuteTestcase; a new
        /// instance is created on each call.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lStatusMessages = new List<StatusMessageElement>();
            // A single ADT element is expected, keyed on the transport control field.
            StatusMessageElement element = new StatusMessageElement(MsgType.ADT, false, 1, MsgDecodedEnum.Transport_Control___Identifies_the_total_number_of_packets);
            // The received text is shown once the element arrives, and the not-received text is
            // shown while waiting, asking the user to adjust the coil.
            element.strReceivedExpData = $"Tester sent ADT/4e data packet.";
            element.strNotreceivedExpData = $"Tester yet to send ADT/4e data packet, please adjust the coil!";
            lStatusMessages.Add(element);
            return new StatusMessage(lStatusMessages, 1);
        }

        #endregion IMPLEMENTATION
    }
}
