/*
 * Runs one tester session that sends a data payload, cycles the transmitter board, and captures
 * the traffic, then grades that capture in four sub-results. It mirrors the ADT_66 check but works
 * with the leading byte 103 and ADT_67 packets. ExecuteTestcase must come first, since
 * ValidateTest uses only the first QIvalidationhelper it appends. Validation anchors on the
 * configuration phase and checks its ADT_67 packets and their spacing. It times termination from
 * the last of them to a dummy CFG packet, then checks a data delivery phase for high-priority SRQ
 * data packets.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Linq;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using TelroTra;

namespace QiDataModel
{
    namespace QITestCasesV_1_3
    {
        internal class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_019 :  iTestCase
        {
            #region Data members
            /// <summary>
            /// Comm object fetched in the constructor; all tester actions and helper lookups below
            /// go through it via ObjComm.
            /// </summary>
            private QI_TesterCommCfg m_ObjComm = null;
            
            private TestCaseDetails testObj = null;
            
            /// <summary>
            /// Captures appended by ExecuteTestcase; the constructor creates it empty, so
            /// ValidateTest can count it even when no run was made.
            /// </summary>
            private List<QIvalidationhelper> _qivalidation = null;
                        
            #endregion Data members




            #region Properties
            
            /// <summary>
            /// Property for TestObject : TestCase
            /// </summary>
            public TestCaseDetails testCase
            {
                get { return testObj; }
                set { testObj = value; }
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
                get { return _qivalidation; }
                set { _qivalidation = value; }
            }
            
            #endregion Properties.

            #region Constructors

            /// <summary>
            /// Gets the comm object with argument false and an empty capture list, so a missing
            /// capture shows up as a FAIL in ValidateTest rather than a null list.
            /// </summary>
            public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_019()
            {
                m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
                _qivalidation = new List<QIvalidationhelper>();
            }

            #endregion

            #region Methods

            /// <summary>
            /// Method to Execute the test case.
            /// </summary>
            /// <returns>Returns true/false to test manager if the test case execution is done</returns>
            public bool ExecuteTestcase()
            {
                bool exeTemp = false;
                // Start_Service and Stop_Service wrap the run under the test id; Stop_Service is
                // reached whether or not the test is selected.
                ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);


                // An unselected test skips the tester and leaves the capture list empty, which
                // ValidateTest reports as FAIL outside manual mode.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<Byte> datapayload = new List<byte>();

                    // The value 103 is the leading payload byte and also the argument to
                    // UpdatePayload, whose bytes follow it; the two are kept equal here.
                    datapayload.Add((byte)103);
                  
                    datapayload.AddRange(ObjComm.objhelper.UpdatePayload((UInt16)103));
                    
                    // Clears what the tester holds from a previous test case before this one is
                    // started with the new payload.
                    ObjComm.objTester.ClearPrevTestCase();


                    // Starts the run on the Ltx coil in section 9 with the payload built above.
                    ObjComm.StartTestCase_V_1_3(
                        5,
                        CoilType.Ltx,
                        SectionID.Section_9,
                        false,
                        false,
                        datapayload,
                        false,
                        -1,
                        true,
                        0,
                        false,
                        false,
                        -1);

                    //Timing for pkt2pkt for ADT packet payload length to the current packet payload length
                    ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_6_Pkt_length);

                    //After ADT packet has been sent, Tester removes the coil at T1 = 78 ms + 15 ms to a maximum of 23 ms + 15 ms (for tester negative) from the end of the ADT packet in cases where the Communications Window is expected.
                    ObjComm.Pol_UserInteractions(TestAction.TurnTxBoardOff, CoilType.Default, true, true);
                    // The 500 given to WaitFor separates the board-off action from the board-on
                    // action with the Ltx coil.
                    ObjComm.WaitFor(500, null, false, 0, null, false);
                    ObjComm.Pol_UserInteractions(TestAction.TurnTxBoardOn, CoilType.Ltx, true, true);

                    // Waits against the single ADT_67 expectation from AddStatusMsgs, bounded by
                    // the one-minute delay parameter, then stores the messages from Getupdatedmsgs
                    // in a helper tagged NONE and Ltx.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Ltx));

                }
               
                
                ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

                return exeTemp;

            }

            /// <summary>
            /// Method to validat test case. When implemented it should be called with reflection and the return value should 
            /// be handled before returning from the method.
            /// </summary>
            /// <returns>Returns the bool value after validation</returns>
            public bool ValidateTest()
            {
                // Manual mode leaves the result untouched and returns false; otherwise only the
                // first capture is validated and any later ones are ignored.
                bool ret = false;

                if (!ModuleHelper.IsManualMode)
                {

                    if (qIvalidationhelpers.Count > 0)
                    {
                        ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // Re-applies the result object's own TestResult through UpdateTestResult
                        // after the overload has added its sub-results.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                    else
                    {
                        // No capture means nothing was recorded to check, so the test fails with a
                        // setup hint.
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
                

                
                return ret;

            }

            /// <summary>
            /// With the ADT_67 packet present, sub-results go in as qit1, qit4, qit2, qit3; without
            /// it as qit1 and qit3; without a configuration phase only qit1. An exception stops the
            /// rest but keeps what was already added.
            /// </summary>
            public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
            {
                bool ret = false;
                try
                {
                    QITestResult qit1 = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/6o packet", 1);
                    QITestResult qit2 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                    QITestResult qit3 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                    QITestResult qit4 = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);


                    // Every later lookup is anchored on this configuration phase; when it is
                    // missing only the ADT failure is recorded.
                    QIPhaseControl CFG_done = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration_Phase,0, 0, MsgType.TX_Qualification);

                    if (CFG_done != null)
                    {
                        // Finding an ADT_67 packet in the configuration phase passes qit1 and
                        // enables the timing checks that follow.
                        QIMsg CFG_done_ADT_6_msg = ObjComm.objhelper.GetExpectedPacketfromPhase(CFG_done, MsgType.ADT_67, 1);
                                                
                        if (CFG_done_ADT_6_msg != null)
                        {
                            #region ADT_6o
                            qit1.UpdateTestResult(TestResult.PASS);
                            qit1.UpdateTestDesc("Tester sent ADT/6o packet at " + ModuleHelper.FormatTime(CFG_done_ADT_6_msg.dStartTime, Units.US),-1);
                            ModuleHelper.Map_TestResult_Index_Timing(qit1, CFG_done_ADT_6_msg.GlobalPktIndex, CFG_done_ADT_6_msg.dStartTime, CFG_done_ADT_6_msg.dStopTime);

                            qITest.AddTest(qit1);


                            // The variable is reassigned to the last ADT_67 packet, so T_terminate
                            // is measured from the final one, and qit4's range runs from the first
                            // packet's start to the last one's stop, for example packet 1 start to
                            // packet 4 stop with four packets.
                            var somemstglist = CFG_done.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_67);


                            if (somemstglist.Count > 0)
                            {
                                CFG_done_ADT_6_msg = somemstglist.Last();
                                ModuleHelper.Map_TestResult_Index_Timing(qit4, somemstglist.First().GlobalPktIndex, somemstglist.First().dStartTime, somemstglist.Last().dStopTime);
                            }
                            else
                                CFG_done_ADT_6_msg = null;
                            // The helper receives the packet list with 60 and 20 as its timing
                            // arguments; qit4 is added whatever the outcome.
                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(qit4, somemstglist);
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qit4, somemstglist, 60, 20);

                            qITest.AddTest(qit4);
                            #endregion ADT_6o
                            #region T_terminate
                            // The power reduction phase is searched relative to CFG_done.index,
                            // and the dummy packet is looked up only inside it, so CFG_dummy is
                            // null whenever the phase is.
                            QIPhaseControl detatc_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Reduction, CFG_done.index, 1, MsgType.TX_Qualification);
                            QIMsg CFG_dummy = detatc_phase != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(detatc_phase, MsgType.Dummy_CFG_4096_Packet, 1) : null;
                            if (detatc_phase != null && CFG_dummy != null)
                            {
                                // GetT_terminate fills qit2 from the dummy packet and the last
                                // ADT_67 packet; the interrupt check below may override it with
                                // FAIL.
                                ObjComm.objhelper.GetT_terminate(qit2, CFG_dummy, CFG_done_ADT_6_msg);

                                // CFG_dummy is known to be present here. Any
                                // exception falls into the catch below, which keeps the
                                // sub-results already added to qITest.
                                QIMsg phase3 = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Interrupt, MsgCategory.Qi, 0, CFG_dummy.iMsgInd);


                                // When no interrupt is found, t2 is null, t1 - t2 is null, and
                                // null > 60 is false, so qit2 keeps GetT_terminate's outcome. With
                                // t1 = 95 and t2 = 20 the difference is 75, above 60, so qit2
                                // fails and is mapped from the dummy start to the interrupt start.
                                double t1 = CFG_dummy.dStartTime;
                                double? t2;
                                if (phase3 != null)
                                    t2 = phase3.dStartTime;
                                else
                                    t2 = (double?)null;

                                if (t1 - t2 > 60 && t1 - t2 != null)
                                {
                                    qit2.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                    qit2.UpdateTestResult(TestResult.FAIL);
                                    ModuleHelper.Map_TestResult_Index_Timing(qit2, CFG_dummy.GlobalPktIndex, CFG_dummy.dStartTime, phase3.dStartTime);
                                }
                                qITest.AddTest(qit2);
                            }
                            else
                            {
                                // No power reduction phase, or no dummy packet in it, means the
                                // detach was never seen, so this sub-result is recorded as
                                // Not_Executed rather than Fail.
                                qit2.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms", -1);
                                qit2.UpdateTestResult(TestResult.NOT_EXECUTED);
                                qITest.AddTest(qit2);
                            }
                            #endregion T_terminate

                        }
                        else
                        {
                            qit1.UpdateTestResult(TestResult.FAIL);
                            qit1.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun",-1);

                            qITest.AddTest(qit1);

                        }

                        #region SRQ/gp
                        // Runs once a configuration phase exists, even when qit1 failed; the data
                        // delivery phase is looked up from CFG_done.index.
                        QIPhaseControl Prev_Data_trans_done_phase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.DataDelivery_Phase, CFG_done.index);
                        if (Prev_Data_trans_done_phase != null)
                        {
                            List<QIMsg> SRQdata_msgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Prev_Data_trans_done_phase.qIMsgs, MsgType.SRQ_data);
                            QIMsg SRQHP_msg = null;
                            // The first SRQ data packet whose high-priority retransmission element
                            // decodes to 1 ends the loop and supplies qit3's description, index
                            // and timing.
                            foreach (QIMsg razz in SRQdata_msgs)
                            {
                                QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(razz.iMsgElements, MsgDecodedEnum.Request_for_HighPriority_RetransmissionDecodedElement);
                                if (ele.DecodedVal == 1)
                                {
                                    SRQHP_msg = razz;
                                    qit3.UpdateTestDesc("Tester sent SRQ/gp data packet at "+ ModuleHelper.FormatTime(SRQHP_msg.dStartTime, Units.US),-1);
                                    ModuleHelper.Map_TestResult_Index_Timing(qit3, SRQHP_msg.GlobalPktIndex, SRQHP_msg.dStartTime, SRQHP_msg.dStopTime);
                                    break;
                                }
                            }

                            // A flagged packet fails qit3, while no flagged packet, or no data
                            // delivery phase, passes it with a matching description.
                            if (SRQHP_msg != null) // verify any srq/gp packet sent here
                                qit3.UpdateTestResult(TestResult.FAIL);
                            else
                            {
                                qit3.UpdateTestResult(TestResult.PASS);
                                qit3.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet",-1);
                            }
                        }
                        else
                        {
                            qit3.UpdateTestResult(TestResult.PASS);
                            qit3.UpdateTestDesc("Tester havent send SRQ/GP data packet.",-1);
                        }

                        qITest.AddTest(qit3);
                        #endregion  SRQ/gp
                    }

                    else
                    {
                        qit1.UpdateTestResult(TestResult.FAIL);
                        qit1.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun",-1);

                        qITest.AddTest(qit1);
                    }

                }
                catch(Exception e)
                {
                    // Logged with the test id; ret stays false and the sub-results added before
                    // the exception remain in qITest.
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FAIL, testCase.TestId.ToString() + "--> ValidateTest()" + e);
                }
                    return ret;
            }


            /// <summary>
            /// Builds the status message that waitforvalidMsgs checks during ExecuteTestcase: one
            /// element expecting an ADT_67 packet keyed by GlobalPktIndex, plus the prompt texts
            /// shown while it is awaited and once it arrives.
            /// </summary>
            public StatusMessage AddStatusMsgs()
            {
                List<StatusMessageElement> messageElementList = new List<StatusMessageElement>();

                StatusMessageElement msgElement = new StatusMessageElement(MsgType.ADT_67, false, 1, MsgDecodedEnum.GlobalPktIndex, (int?)null);
                msgElement.strReceivedExpData = "Tester sent ADT/6o data packet.";
                msgElement.strNotreceivedExpData = "Tester yet to send ADT/6o data packet, please adjust the coil!";
                messageElementList.Add(msgElement);


                StatusMessage objTestInfo = new StatusMessage(messageElementList, 1);


                return objTestInfo;

            }


            #endregion
        }
    }
}
