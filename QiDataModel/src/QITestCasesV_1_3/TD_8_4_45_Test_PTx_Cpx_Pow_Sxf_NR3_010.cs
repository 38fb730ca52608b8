using System;
using System.Collections.Generic;
using System.Linq;
using TelroTra;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case 45 of the 1.3 suite. The tester sends EPT/nr sequences during power transfer, and
    /// the validation checks that the charger keeps power on and how long it waits before its next
    /// ping.
    /// </summary>
    class TD_8_4_45_TEST_PTX_CPX_POW_SXF_NR3_010 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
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
        public TD_8_4_45_TEST_PTX_CPX_POW_SXF_NR3_010()
        {
            // Both test classes get their comm object from GetTesterCommCfgObject(false), so they
            // drive the same tester configuration rather than each building a separate link.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// The only job here is executes the test.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // m_ret is never set to true, so this method always returns false. Callers must read
            // the outcome from testCase.TestResultObject, not from the return value.
            bool m_ret = false;
            // Start_Service and Stop_Service bracket the run even when the test is not selected,
            // so the service is always stopped on return.
            ObjComm.Start_Service(testCase.TestId.ToString(),null);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(45, CoilType.TX1, SectionID._1_1_TIM, false, true);
                ObjComm.Pol_UserInteractions(TestAction.ChangePosistion, CoilType.TX1, true, true);
                //this is mandatory to get answer from BSUT 
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VerificationStart, CoilType.TX1, true, true);
                // Waits for the status messages built in AddStatusMsgs, here a single EPT packet,
                // with 10 and 700 passed as the count and timeout arguments. The capture is then
                // taken as it stands, so an incomplete capture only shows up later, during
                // validation.
                ObjComm.waitforvalidMsgs(10, 700,ObjComm.iFWmsupdateCount,AddStatusMsgs());
                // Only one helper is added per run. The no-argument ValidateTest reads index 0, so
                // any extra entries from a repeated run would be ignored.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX1));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return m_ret;
        }

        /// <summary>
        /// This is Overload function which to determine whether Tx passes the test or not.
        /// </summary>
        public bool ValidateTest()
        {
            // In manual mode nothing is validated and the stored result is left untouched.
            bool m_ret = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    m_ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // This writes the overall result back through UpdateTestResult, presumably so
                    // the steps added during validation get folded into the final verdict.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list means ExecuteTestcase did not run or the test was not
                    // selected. That case is reported as a capture failure, not as a pass.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return m_ret;
        }


        /// <summary>
        /// This is the function which to determine whether Tx passes the test or not.
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool m_ret = false;
            try {
                //Verify EPT Packet is sent.
                //Verify Power Transmitter initiates Power transfer.
                //Verify Tester is able to send EPT/nr data sequence.

        //        Comments
        //------------------------------------------------------------------------------
        //The Tester has to set the EPT/nr bits 15-18 to 0b1000to indicate that the power shall be reduced to a minimum value
        //so that communication can be maintained. Otherwise the PTx will initiate a Digital Ping when the 
        //power is reduced too much.
        //When the PTx is in Power Transfer mode (thus after having received at least two subsequent packets 
        //of one of the Power Transmitter requests: = 0, = 1 or = 2), 
        //the Tester has to start transmitting EPT/nr sequences. The EPT/nr bits 15-18 shall be set to 0b1000, 
        //to make sure that the power transfer continues. Before the packet end time the Tester shall stop transmitting the EPT/nr sequence and start listening for a data packet. 
        //With bits 15-18 set to 0b1000, the PTx is forced to continue power transfer. When the PTx is not in Power Transfer, the Tester shall not transmit an EPT/nr packet.
        //A BPP Tester can only send 3 consecutive sequences if only depth of both the stacks is 3. 
        //After sending the 3rd EPT/nr sequences,the tester sends a CHK. It is allowed to send 3 consecutive EPT/nr sequences only if specification section 4.2.3 is supported. Alternatively, after sending the 2nd EPT/nr sequence, 
        //a SIG packet (equaling a PPP with 0b01 for the channel parameter) is sent to serve as a (second) empty packet to reset the stack. Furthermore, the PTx can abort the sending of an EPT/nr. The ideas discussed here are shown in the figure below
        //^^^^^ Testers are not mandated to check for this. Just they try by sending 04 consecutive EPT/nr alteast once.

        //end of comments
                QITestResult qItest_VerifyEPTPacket_capture = new QITestResult("TD_8_4_45 : Verify EPT packets in capture", (int)TestStep.Step_1);
                QITestResult qItest_VerifyEPTPacket = new QITestResult("TD_8_4_45 : Verify EPT packet", (int)TestStep.Step_2);
                QITestResult qitest_VerifyNextPings = new QITestResult("TD_8_4_45 : Measure T_nextping", (int)TestStep.Step_3);
                double signalDuration = 0;

                // The arguments 0 and 1 with MsgType.EndPowerTransfer select which power-transfer phase
                // containing an EPT packet is used. If no such phase exists, the test fails at
                // step 1 without measuring anything.
                QIPhaseControl qIPhaseControl_PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.EndPowerTransfer);
                QIMsg qIMsgEPT_nr = null;

                if (qIPhaseControl_PT != null)
                {
                    // Searches backwards from the power-transfer phase for the identification
                    // phase before it. The SIG packet used as the start of the timing window is
                    // looked up in that phase.
                    QIPhaseControl qIPhaseControl_idt = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.IDENTIFICATION, qIPhaseControl_PT.index);
                    if (qIPhaseControl_idt != null)
                    {
                        qIMsgEPT_nr = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl_idt, MsgType.SignalStrength, 1);
                        AssersionMsg SignalQualityTimer_started = qIvalidationhelper.FWassersionMsgs.Find(x => x.MsgDesc == TeldeVio.TestStatus.SignalQualityRegulator_02.ToString());
                        double signalQualityRegulatorStartTime = -1;
                        // If the firmware never reported the SignalQualityRegulator_02 assertion,
                        // the last rectifier sample timestamp is used instead. It is multiplied by
                        // 0.00000001, which converts it to the same units as dStartTime, e.g. a
                        // raw 60,000,000,000 gives 600.
                        if (SignalQualityTimer_started == null)
                            signalQualityRegulatorStartTime = (FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp * .00000001);
                        else
                            signalQualityRegulatorStartTime = SignalQualityTimer_started.dStartTime;

                        // A start time of 0 or below is treated as "no reference", which sends the
                        // test to the 600 capture failure.
                        if ((qIMsgEPT_nr != null) && (signalQualityRegulatorStartTime > 0))
                        {
                            
                            signalDuration = signalQualityRegulatorStartTime - qIMsgEPT_nr.dStartTime;
                            // The capture must span at least 600 units from the SIG packet before
                            // the EPT sequences are counted. Anything shorter fails step 3 with
                            // the "600Sec" message.
                            if (signalDuration >= 600)
                            {
                                var QIPhaseControl_list = qIvalidationhelper.QIPhaseControl.FindAll(x => x.PhaseType == TeldeVio.Phase_Type.Power_Transfer_Phase && x.qIMsgs.Find(y => y.msgType == MsgType.EndPowerTransfer) != null);

                                // With three or more EPT phases, the third one is chosen. With one
                                // or two, step 1 passes early and the last one is used. This
                                // variable is not read again after this block.
                                if (QIPhaseControl_list.Count > 2)
                                    qIPhaseControl_PT = QIPhaseControl_list[2];
                                else if (QIPhaseControl_list.Count > 0)
                                {
                                    qItest_VerifyEPTPacket_capture.UpdateTestResult(TestResult.PASS);
                                    qItest_VerifyEPTPacket_capture.UpdateTestDesc(string.Format("TPR sent {0} EPT/nr data sequence from the start of SIG data packet", QIPhaseControl_list.Count));
                                    qIPhaseControl_PT = QIPhaseControl_list.Last();
                                }
                                List<MsgType> msgTypes = new List<MsgType> { MsgType.EndPowerTransfer, MsgType.CHK };
                                // Groups the captured messages into EPT/CHK sequences. The count
                                // of these groups, not the phase count, decides the step 1 and
                                // step 3 outcomes below.
                                var Qimsgs_list = ObjComm.objhelper.GetListOfQImsgSequencefromList(qIvalidationhelper.qIMsgs, msgTypes);

                                if (Qimsgs_list.Count > 0)
                                {

                                    // Only the last sequence's EPT packet is checked. Earlier
                                    // sequences may carry other data values without affecting step
                                    // 2.
                                    var qiEPt_pkt = Qimsgs_list.Last().Find(x => x.msgType == MsgType.EndPowerTransfer);
                                    if (qiEPt_pkt != null)
                                    {
                                        QIMsgElement eptData = ObjComm.objhelper.GetQIdecodedElement(qiEPt_pkt.iMsgElements, MsgDecodedEnum.Data);
                                        // The decoded data value must be 8, matching bits 15-18 =
                                        // 0b1000, which forces the charger to keep transferring
                                        // power.
                                        if (eptData.ParamValue == 8)
                                        {
                                            qItest_VerifyEPTPacket.UpdateTestResult(TestResult.PASS);
                                            qItest_VerifyEPTPacket.UpdateTestDesc("Tester sent EPT/nr data sequence at " + ModuleHelper.FormatTime(qiEPt_pkt.dStartTime));
                                        }
                                        else
                                        {
                                            qItest_VerifyEPTPacket.UpdateTestResult(TestResult.FAIL);
                                            qItest_VerifyEPTPacket.UpdateTestDesc("Tester unable to send EPT/nr data sequence");
                                        }
                                        ModuleHelper.Map_TestResult_Index_Timing(qItest_VerifyEPTPacket, qiEPt_pkt.GlobalPktIndex, qiEPt_pkt.dStartTime, qiEPt_pkt.dStartTime);
                                        qITest.AddTest(qItest_VerifyEPTPacket);
                                    }

                                    // Four or more sequences give a WARNING on step 1. Three or
                                    // fewer pass, and only then is T_nextping measured.
                                    if (Qimsgs_list.Count > 3)
                                    {
                                        qItest_VerifyEPTPacket_capture.UpdateTestDesc("Tester sent fourth EPT/nr sequence");
                                        qItest_VerifyEPTPacket_capture.UpdateTestResult(TestResult.WARNING);
                                    }
                                    else
                                    {
                                        qItest_VerifyEPTPacket_capture.UpdateTestDesc("Tester didnot send EPT/nr sequence more than thrice");
                                        qItest_VerifyEPTPacket_capture.UpdateTestResult(TestResult.PASS);

                                        //Measure T_next_Ping

                                        if (Qimsgs_list.Count > 0 && qiEPt_pkt!=null)
                                        {
                                            // Looks for the first valid ping after the last EPT
                                            // packet ends. The gap from EPT stop to ping start is
                                            // T_nextping, e.g. stop 100 and ping at 750 gives 650,
                                            // which passes the 600 limit.
                                            QIMsg validqipkt = ObjComm.objhelper.GetValidNextPing(qIvalidationhelper.qIMsgs, qiEPt_pkt.dStopTime);
                                            if (validqipkt != null)
                                            {
                                                signalDuration = validqipkt.dStartTime - qiEPt_pkt.dStopTime;
                                                if (signalDuration >= 600)
                                                    qitest_VerifyNextPings.UpdateTestResult(TestResult.PASS);
                                                else
                                                    qitest_VerifyNextPings.UpdateTestResult(TestResult.WARNING);
                                                qitest_VerifyNextPings.UpdateTestDesc("Measured T_nextping is " + ModuleHelper.FormatTime(signalDuration));
                                                ModuleHelper.Map_TestResult_Index_Timing(qitest_VerifyNextPings, validqipkt.GlobalPktIndex, validqipkt.dStartTime, validqipkt.dStartTime);
                                            }
                                            else
                                            {
                                                // If no ping follows the EPT sequence, step 3
                                                // passes, since the charger kept power transfer
                                                // going.
                                                qitest_VerifyNextPings.UpdateTestResult(TestResult.PASS);
                                                qitest_VerifyNextPings.UpdateTestDesc("Power Transmitter does not initiate a Digital Ping after receiving an EPT / nr data sequence");
                                            }
                                            qITest.AddTest(qitest_VerifyNextPings);
                                        }
                                    }


                                    if ( Qimsgs_list.Count>0 && qiEPt_pkt!=null)
                                        ModuleHelper.Map_TestResult_Index_Timing(qItest_VerifyEPTPacket_capture, qiEPt_pkt.GlobalPktIndex,qiEPt_pkt.dStartTime, qiEPt_pkt.dStartTime);


                                    qITest.AddTest(qItest_VerifyEPTPacket_capture);
                                }
                                else
                                {
                                    // This branch is only reached when the list is empty, so the
                                    // "more than 4" case never fires here. It always falls through
                                    // to the FAILED path.
                                    if (Qimsgs_list.Count > 4)
                                    {
                                        qitest_VerifyNextPings.UpdateTestResult(TestResult.WARNING);
                                        qitest_VerifyNextPings.UpdateTestDesc("Tester Sent more then 4 EPT/nr sequences");
                                    }
                                    else
                                    {
                                        qitest_VerifyNextPings.UpdateTestResult(TestResult.FAIL);
                                        qitest_VerifyNextPings.UpdateTestDesc("Tester unable to send EPT/nr Messages");
                                        qITest.AddTest(qitest_VerifyNextPings);
                                    }
                                    // In the FAILED path the step was already added once above, so
                                    // it is added to the result twice.
                                    qITest.AddTest(qitest_VerifyNextPings);
                                }
                            }
                            else
                            {
                                qitest_VerifyNextPings.UpdateTestResult(TestResult.FAIL);
                                qitest_VerifyNextPings.UpdateTestDesc("Tester failed to capture 600Sec.");
                                qITest.AddTest(qitest_VerifyNextPings);
                            }
                        }
                        else
                        {
                            qitest_VerifyNextPings.UpdateTestResult(TestResult.FAIL);
                            qitest_VerifyNextPings.UpdateTestDesc("Tester failed to capture 600Sec.");
                            qITest.AddTest(qitest_VerifyNextPings);
                        }
                    }
                    else
                    {
                        qItest_VerifyEPTPacket_capture.UpdateTestDesc("BSUT unable to enter into power transfer phase with EPT/nr packet ,Verify the setup and re run.");
                        qItest_VerifyEPTPacket_capture.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qItest_VerifyEPTPacket_capture);
                    }


                }
                else
                {
                    qItest_VerifyEPTPacket_capture.UpdateTestDesc("BSUT unable to enter into power transfer phase with EPT/nr packet ,Verify the setup and re run.");
                    qItest_VerifyEPTPacket_capture.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qItest_VerifyEPTPacket_capture);
                }
              

            }
            catch (Exception ex)
            {
                // Exceptions are only logged. Steps already added stay in qITest, and the method
                // returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return m_ret;
        }
        /// <summary>
        /// Builds the live status prompt shown while waiting. It expects one EPT packet and tells
        /// the user to adjust the coil until that packet is seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> smelements = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.ID);

            sme.strReceivedExpData = "Tester sent EPT/nr data packet.";
            sme.strNotreceivedExpData = "Tester yet to send EPT/nr data packet, please adjust the coil!";
            smelements.Add(sme);

            StatusMessage statusMessage = new StatusMessage(smelements, 1);

            return statusMessage;
        }
    }
}
