/*
 * Drives a tester through one ADT/2e case and then grades what it captured. ExecuteTestcase starts
 * the service and configures the tester with an ADT payload and packet spacing. It then prompts
 * the user to swap coils, waits for traffic and stores one capture in qIvalidationhelpers.
 * ValidateTest() takes the first stored capture and passes it to the two-argument ValidateTest,
 * which adds up to four sub-results to the test's result object. The capture list is the only
 * state the two stages share, so ExecuteTestcase must run first or validation reports a capture
 * failure.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    using QiDataModel.QITestCasesV_1_3;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// testCase must be set before ExecuteTestcase or either ValidateTest runs, since they read
    /// testCase.TestId and TestResultObject without a null check.
    /// </summary>
    internal class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_009 : iTestCase
    {
        /// <summary>
        /// Private Members Declaration
        /// </summary>

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Supplies the test id used for the service calls and the result object that validation
        /// fills.
        /// </summary>
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        /// <summary>
        /// Holds captured message sets: ExecuteTestcase appends one per selected run, and
        /// ValidateTest reads only element 0, so any later entries are ignored.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value; ;
            }
        }


        /// <summary>
        /// Fetches the tester communication object through GetTesterCommCfgObject and starts with
        /// an empty capture list, so validating before any run takes the capture-failure branch.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Start_Service and Stop_Service bracket the run whether or not the case is selected; only
        /// a selected case configures the tester, waits for traffic and adds a capture.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected case adds nothing to qIvalidationhelpers, so a later ValidateTest
            // marks it MSG_FAIL with the re-run message.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Packet count corresponding to this testcase
                List<byte> TestPacketsCnt = new List<byte>() { 0x26 };

                // Payload for the tester packets
                TestPacketsCnt.AddRange(ObjComm.objhelper.UpdatePayload(0x26));

                // Configuring tester to start testcase
                ObjComm.objTester.ClearPrevTestCase();

                // Configuring tester to start testcase with BF rating class 5
                ObjComm.StartTestCase_V_1_3(5, CoilType.PTx_BPP, SectionID.BPP_PRx_load, false, false, TestPacketsCnt, true, -1);

                // Timing constraint to configure tester to send packets back to back
                ObjComm.objTester.Configurable_PacketTOPacket_timing(testsetp_ms: 78 - (int)ObjComm.QITimingParameters.ADT_2_Pkt_length);

                // Polling the user for coil placement
                ObjComm.Pol_UserInteractions(TestAction.Coil_Off, CoilType.PRx_BPP);
                // Puts a 500 pause between the prompt to take the PRx_BPP coil off and the prompt
                // to put the PTx_BPP coil on.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Coil_On, CoilType.PTx_BPP);


                // Starting thread to start the timer to caaptrue all messages for 1minute
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Reads the messages only after waitforvalidMsgs returns, so the stored capture
                // covers the whole wait; it is tagged ComplianceSubtestEnum.NONE and PTx_BPP.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTx_BPP));

            }


            // Runs for selected and unselected cases alike, ending the service started at the top.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }

        /// <summary>
        /// In manual mode nothing is validated and false is returned with the result untouched;
        /// otherwise the first capture is checked, or the whole test fails with a re-run hint when
        /// none was stored.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetval = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRetval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the sub-results are added, passes the object's current TestResult back
                    // through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.MSG_FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetval;
        }

        /// <summary>
        /// Creates four sub-results numbered 1 to 4 (ADT packet, T_terminate, SRQ/GP, consecutive
        /// ADT timing) and adds to qITest only those the path reaches; any exception is logged and
        /// swallowed, so sub-results added before it stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;

            try
            {
                Debug.WriteLine("=======> started : " + testCase.TestId.ToString() + " Validating");
                QITestResult Auxpkttest = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/2e packet", 1);
                QITestResult T_terminate = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult packetreplacetest = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                // Numbered 4, but added to qITest right after the ADT sub-result when an ADT
                // packet is found.
                QITestResult TforConsecutivePackets = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);

                #region "Aux Pkt - 2nd Pkt-2e"

                double dOverhead = 0;

                //Get QI_UE Negotiation Phase msg list
                QIPhaseControl CurQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_UE_Negotiation_Phase);

                // Without a negotiation phase only the ADT sub-result is added, as MSG_FAIL; the
                // other three never reach qITest.
                if (CurQIphase != null)
                {
                    QIMsg Tx_AuxMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(CurQIphase, MsgType.Auxillary_Data_Transport, 1);

                    if (Tx_AuxMsg != null)
                    {
                        Auxpkttest.UpdateTestResult(TestResult.MSG_SUCCESS);
                        Auxpkttest.UpdateTestDesc("Tester sent ADT/2e packet at " + ModuleHelper.FormatTime(Tx_AuxMsg.dStartTime));
                        // Maps the sub-result to the packet's global index and start time so it
                        // can be located in the capture.
                        ModuleHelper.Map_TestResult_Index_Timing(Auxpkttest, Tx_AuxMsg.GlobalPktIndex, Tx_AuxMsg.dStartTime, Tx_AuxMsg.dStartTime);
                        qITest.AddTest(Auxpkttest);

                        // Taking all Aux pkts from this phase
                        List<QIMsg> Tx_ADT = CurQIphase.qIMsgs.FindAll(x => x.msgType == MsgType.Auxillary_Data_Transport);

                        // Considering tester sent one ADT packet here
                        if (Tx_ADT.Count > 0)
                        {
                            // From here Tx_AuxMsg is the last ADT packet of the phase, so
                            // T_terminate is measured from the final ADT rather than from the
                            // packet found above.
                            Tx_AuxMsg = Tx_ADT.Last();

                            //Mapping this for going to that pacekt with double click in station selection
                            ModuleHelper.Map_TestResult_Index_Timing(TforConsecutivePackets, Tx_ADT.First().GlobalPktIndex, Tx_ADT.First().dStartTime, Tx_ADT.First().dStartTime);
                        }
                        else
                        {
                            Tx_AuxMsg = null;
                        }



                        // Both helpers receive the whole ADT list of the phase, which may be
                        // empty; the timing sub-result is added whatever they set.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(TforConsecutivePackets, Tx_ADT);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(TforConsecutivePackets, Tx_ADT);
                        qITest.AddTest(TforConsecutivePackets);

                        #region "Tterminate"


                        // Only a termination phase after the negotiation phase counts; without one,
                        // or without a termination packet in it, the result is a warning rather
                        // than a failure.
                        QIPhaseControl CurT_TermQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TerminationPhase, CurQIphase.index, 1);
                        QIMsg Tterm = ObjComm.objhelper.GetExpectedPacketfromPhase(CurT_TermQIphase, MsgType.ReversedPowerTermination);

                        if (Tterm != null)
                        {
                            // GetT_terminate fills T_terminate from the termination packet and the
                            // last ADT packet chosen above.
                            ObjComm.objhelper.GetT_terminate(T_terminate, Tterm, Tx_AuxMsg);

                            //Check for 1Minute detach afterwards, refer D-PFT-CITRH PP52
                            QIMsg FinalCFGpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.COMMON_PACKETS, 0, Tterm.iMsgInd);
                            // Example: a Configuration packet starting at 10 and the termination
                            // packet at 75 give 65 > 60, so T_terminate is overwritten as
                            // MSG_FAIL. If no earlier Configuration packet is found, the ?. yields
                            // null, the lifted comparison is false and the GetT_terminate outcome
                            // stands.
                            if ((Tterm.dStartTime - FinalCFGpkt?.dStartTime) > 1 * 60)
                            {
                                T_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                T_terminate.UpdateTestResult(TestResult.MSG_FAIL);
                                // Maps the failure to the termination packet, spanning from its
                                // start to the Configuration packet's start.
                                ModuleHelper.Map_TestResult_Index_Timing(T_terminate, Tterm.GlobalPktIndex, Tterm.dStartTime, FinalCFGpkt.dStartTime);
                            }
                            qITest.AddTest(T_terminate);
                        }
                        else
                        {
                            // A missing termination packet after the negotiation phase gives
                            // MSG_SUCCESS_W_WARNING, not a failure.
                            T_terminate.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            T_terminate.UpdateTestResult(TestResult.MSG_SUCCESS_W_WARNING);
                            qITest.AddTest(T_terminate);
                        }

                        #endregion
                    }
                    else
                    {
                        // The negotiation phase exists but holds no expected ADT packet. Only this
                        // failure is added, the T_terminate and timing sub-results are skipped,
                        // and the SRQ/GP check below still runs.
                        Auxpkttest.UpdateTestResult(TestResult.MSG_FAIL);
                        Auxpkttest.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                        qITest.AddTest(Auxpkttest);
                    }

                    #region "SRQ/Reply/gp"
                    //Updated during 1.2.1.32 update

                    // Check If SRQ pkt = gp, list the SRQ/gp
                    // Else mention in the description
                    QIPhaseControl Curpoll = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Start_Phase, CurQIphase.index);

                    // Looks back from the negotiation phase's index for the preceding Start_Phase;
                    // with none, the SRQ/GP sub-result passes.
                    if (Curpoll != null)
                    {
                        List<QIMsg> QI_4polls = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Curpoll.qIMsgs, MsgType.SignalStrength);
                        QIMsg replied_gp_message = null;

                        foreach (QIMsg QItemp in QI_4polls)
                        {
                            // A SignalStrength packet whose decoded OperatingMode is 1 is taken as
                            // the SRQ/gp packet; the break keeps the first such packet.
                            var nDecodedValue = ObjComm.objhelper.GetQIdecodedElement(QItemp.iMsgElements, MsgDecodedEnum.OperatingMode);
                            if (nDecodedValue.DecodedVal == 1)
                            {
                                replied_gp_message = QItemp;
                                packetreplacetest.UpdateTestDesc($"Tester sent SRQ/gp data packet at {ModuleHelper.FormatTime(replied_gp_message.dStartTime)}");
                                break;
                            }
                        }

                        if (replied_gp_message != null)
                        {
                            // Finding that packet fails the sub-result; finding none means the
                            // slot went to ADT, and the sub-result passes.
                            packetreplacetest.UpdateTestResult(TestResult.MSG_FAIL);
                            ModuleHelper.Map_TestResult_Index_Timing(packetreplacetest, replied_gp_message.GlobalPktIndex, replied_gp_message.dStartTime, replied_gp_message.dStartTime);
                        }
                        else
                        {
                            packetreplacetest.UpdateTestResult(TestResult.MSG_SUCCESS);
                            packetreplacetest.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet");
                        }
                    }
                    else
                    {
                        packetreplacetest.UpdateTestResult(TestResult.MSG_SUCCESS);
                        packetreplacetest.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
                    }
                    qITest.AddTest(packetreplacetest);
                    #endregion
                }
                else
                {
                    Auxpkttest.UpdateTestResult(TestResult.MSG_FAIL);
                    Auxpkttest.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                    qITest.AddTest(Auxpkttest);
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Logs the test id and full exception text through the framework debug logger;
                // nothing is rethrown and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId.ToString() + "--> ValidateTest()" + ex.ToString());
            }

            return bRetVal;
        }

        /// <summary>
        /// Builds the status watch list handed to waitforvalidMsgs: one element for the ADT/2e
        /// packet, with the texts shown to the user when it has and has not yet arrived.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement T1sttestmsgs = new StatusMessageElement(MsgType.Auxillary_Data_Transport, false, 1, MsgDecodedEnum.Data_0);
            T1sttestmsgs.strReceivedExpData = "Tester sent ADT/2e data packet.";
            T1sttestmsgs.strNotreceivedExpData = "Tester yet to send ADT/2e data packet, please adjust the coil!";
            statusMessageElements.Add(T1sttestmsgs);
            return new StatusMessage(statusMessageElements);
        }
    }
}
