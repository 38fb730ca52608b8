/*
 * Runs one tester sequence and judges the captured Qi message trace for how the device reacts
 * after the tester sends an SRQ packet. ExecuteTestcase loops a single packet, runs section 7, and
 * waits until the EPT packet named by AddStatusMsgs shows up. It then stores the captured messages
 * as one QIvalidationhelper. ValidateTest reads only the first stored helper. It looks for a
 * negotiation phase carrying an SRQ Mode message, then the NegotiationFailed phase and its EPT
 * packet after that, then a later ping phase, and grades two timing sub-results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_005 : iTestCase
    {
        /// <summary>
        /// Both ExecuteTestcase and ValidateTest dereference this for TestId and TestResultObject,
        /// so it must be assigned before either is called.
        /// </summary>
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
        /// <summary>
        /// ExecuteTestcase appends one helper per selected run, while ValidateTest reads only index
        /// 0, so helpers from repeated runs on the same instance are never graded.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #region iTestCase Members

        /// <summary>
        /// The helper list starts empty, so ValidateTest takes its "could not capture" branch until
        /// ExecuteTestcase has stored a capture.
        /// </summary>
        public TD_8_1_6_TEST_PTX_CPX_PNG_SXF_RST_005()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();

        }
        public bool ExecuteTestcase()
        {
            bool b_RetVal = false;
            // Start_Service and Stop_Service bracket the run, and the stop call happens even when
            // the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> templist = new List<byte>();
                templist = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL, -1);
                List<QiPacket> lstPacket = new List<QiPacket>();
                //setting at bias value 2.8,to avoid negotiation blue led 
                QiPacket packet1 = new QiPacket(2.8, (byte)0, (byte)0x00, 0x00, false, false);
                lstPacket.Add(packet1);
                // The list holds the single 2.8 bias packet and is looped in power-transfer mode
                // before the section 7 sequence is started.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.Power_transfer_and_not_unspecified, lstPacket);
                ObjComm.StartTestCase_V_1_3(10,CoilType.Type1, SectionID.section7, false, false);
                // The timer is started, held for 500 through WaitFor, then stopped, with the same
                // coil type as the test start.
                ObjComm.Pol_UserInteractions(TestAction.StartTimer, CoilType.Type1,true,true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopTimer, CoilType.Type1, true, true);
                // Blocks until the EPT element from AddStatusMsgs is seen or the 180 limit passes,
                // and then the messages received so far are wrapped for validation.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Type1));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return b_RetVal;
        }

        /// <summary>
        /// In manual mode nothing is graded and false is returned, leaving the result object
        /// untouched.
        /// </summary>
        public bool ValidateTest()
        {
            bool b_RetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    b_RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // The result object's own current result is passed back into UpdateTestResult
                    // after ValidateTest has added its sub-results to it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Information);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }

            }
            return b_RetVal;
        }
        /// <summary>
        /// Each step of the search depends on the previous match: the negotiation phase, its SRQ
        /// message, the NegotiationFailed phase after it, its EPT packet, and the ping phase after
        /// that. The first step that fails records an Information sub-result and skips the later
        /// ones.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool b_RetVal = false; QITestResult res_T_nopower, res_pkt;
            
            try
            {
                    res_T_nopower = new QITestResult("TD_8_1_6 : Measure T_nopower", 1);
                    res_pkt = new QITestResult("TD_8_1_6 : Verify not to send data packets after SRQ/en packet (3000 ± 500)ms", 2);
                double t_nopower = 0;
                QIPhaseControl NegotiationPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.SpecificRequest, 1, MsgDecodedEnum.Mode, false);
                if (NegotiationPhase != null)
                {
                    QIMsg srqmsg = ObjComm.objhelper.GetExpectedQIMessage(NegotiationPhase.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.Mode,1);
                    if (srqmsg != null)
                    {
                        // The search starts from the negotiation phase's index, so only a
                        // NegotiationFailed phase after the SRQ is accepted.
                        QIPhaseControl renegotiationphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.NegotiationFailed, NegotiationPhase.index, 0, MsgType.CompleteMessages);
                        if (renegotiationphase != null)
                        {
                            QIMsg ept_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(renegotiationphase, MsgType.EndPowerTransfer, 1);
                            // Times are in seconds. The packet just before EPT must start strictly
                            // between 2.5 s and 3.5 s after the SRQ stops. For example, with SRQ
                            // stop at 10.0, a start at 12.9 lies inside (12.5, 13.5) and gives
                            // PASS, while 13.6 gives Information.
                            QIMsg lastpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, ept_packet);
                            //3.5 for buffer of 500ms
                            if (lastpkt.dStartTime < (srqmsg.dStopTime + 3.5) && lastpkt.dStartTime > (srqmsg.dStopTime + 2.5))
                                res_pkt.UpdateTestResult(TestResult.PASS);
                            else
                                res_pkt.UpdateTestResult(TestResult.Information);
                            res_pkt.UpdateTestDesc("Tester stopped sending data packets from " + ModuleHelper.FormatTime(lastpkt.dStopTime, Units.MS) + " Limits[ " + ModuleHelper.FormatTime((srqmsg.dStopTime + 2.5), Units.MS) + "~" + ModuleHelper.FormatTime((srqmsg.dStopTime + 3.5), Units.MS) + " ]", -1);

                            // The ping phase is searched only after the NegotiationFailed phase,
                            // and it must contain a signal strength packet. The 0.025 and 2.8
                            // values are passed through to the helper unchanged.
                            QIPhaseControl IPpinged_phase = ObjComm.objhelper.GetExpectedQIphasewithCrossOverVoltage(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, renegotiationphase.index, 1, MsgType.Signal_Strength_meesurement, 0.025, 2.8);
                            if (IPpinged_phase != null)
                            {
                                QIMsg ssp = ObjComm.objhelper.GetExpectedPacketfromPhase(IPpinged_phase, MsgType.Signal_Strength_meesurement, 0);
                                // For example, an EPT stop at 13.20 and a signal strength start at
                                // 13.25 give 0.05 s. That is at least 0.032 s (32 ms), so the
                                // result is PASS, while a gap of 0.02 s gives FAIL.
                                t_nopower = ssp.dStartTime - ept_packet.dStopTime;
                                if (t_nopower >= 32e-3)
                                    res_T_nopower.UpdateTestResult(TestResult.PASS);
                                else
                                    res_T_nopower.UpdateTestResult(TestResult.FAIL);
                                res_T_nopower.UpdateTestDesc("Measured T_nopower is " + ModuleHelper.FormatTime(t_nopower, Units.MS), -1);
                                // Links the sub-result to the EPT packet index and to the span
                                // from EPT stop to signal strength start.
                                ModuleHelper.Map_TestResult_Index_Timing(res_T_nopower, ept_packet.GlobalPktIndex, ept_packet.dStopTime, ssp.dStartTime);
                            }
                            else
                            {
                                // When no later ping phase is found, T_nopower is still recorded
                                // as PASS, with this description in place of a measured value.
                                res_T_nopower.UpdateTestDesc("BSUT could not enter Ping phase after tester stops sending data packet", -1);
                                res_T_nopower.UpdateTestResult(TestResult.PASS);
                            }
                            // In this branch both sub-results are added, T_nopower first.
                            qITest.AddTest(res_T_nopower);
                            qITest.AddTest(res_pkt);
                        }
                        else
                        {
                            // Without a NegotiationFailed phase only the packet-timing sub-result
                            // is added, and T_nopower is left out.
                            res_pkt.UpdateTestResult(TestResult.Information);
                            res_pkt.UpdateTestDesc("BSUT failed to detach, Verify the setup and re run", -1);
                            qITest.AddTest(res_pkt);
                        }
                     }
                    else
                    {
                        // Srq packet not sent by tester
                        res_T_nopower.UpdateTestResult(TestResult.Information);
                        res_T_nopower.UpdateTestDesc("Tester unable to send SRQ/en data packet, Verify the setup and rerun", -1);
                        qITest.AddTest(res_T_nopower);
                    }
                }
                else
                {
                    // not entered negotiation phase
                    res_T_nopower.UpdateTestResult(TestResult.Information);
                    res_T_nopower.UpdateTestDesc("BSUT could not enter into negotiation phase with SRQ/en packet,Verify the setup and rerun",-1);
                    qITest.AddTest(res_T_nopower);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Any sub-results already added to qITest
                // remain, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MsgCategory, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return (b_RetVal);
        }
        /// <summary>
        /// Builds the wait condition for waitforvalidMsgs: a single element that expects an
        /// EndPowerTransfer packet decoded by Reason, with 1 passed both for the element and for
        /// the status message.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> objStatusMessageElementlist = new List<StatusMessageElement>();
            
            StatusMessageElement EPT = new StatusMessageElement(MsgType.EndPowerTransfer, false, 1, MsgDecodedEnum.Reason);
            EPT.strReceivedExpData = "Tester sent EPT packet.";
            EPT.strNotreceivedExpData = "Tester yet to send EPT packet!";
            
            objStatusMessageElementlist.Add(EPT);
                        
            return new StatusMessage(objStatusMessageElementlist, 1);
        }
        #endregion
    }
}
