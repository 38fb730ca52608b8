/*
 * Drives a tester through one ADT/2o case and then grades the capture. ExecuteTestcase starts the
 * service and configures the tester with an ADT payload and packet spacing. It then asks the user
 * to swap coils, waits for traffic and stores one capture in qIvalidationhelpers. ValidateTest()
 * hands the first stored capture to the two-argument ValidateTest, which adds up to four
 * sub-results: ADT/2o presence, consecutive ADT timing, T_terminate and the SRQ/GP check.
 * ExecuteTestcase must run before validation, since the capture list is the only state the two
 * stages share.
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
    /// testCase must be assigned before any method here runs, because TestId and TestResultObject
    /// are read without a null check.
    /// </summary>
    internal class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_010 : iTestCase
    {
        /// <summary>
        /// Private Members Declaration
        /// </summary>

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Supplies the test id for the service calls and the result object that validation fills.
        /// </summary>
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        /// <summary>
        /// ExecuteTestcase appends one capture per selected run; ValidateTest reads only index 0,
        /// so extra captures are ignored.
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
        /// Obtains the tester communication object through GetTesterCommCfgObject and starts with
        /// an empty capture list, which makes validation before a run report a capture failure.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The service is started and stopped on every call; configuration, user prompts, waiting
        /// and storing a capture happen only when the case is selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;

            ObjComm.Start_Service(testCase.TestId.ToString());

            // An unselected case stores no capture, so ValidateTest later marks it MSG_FAIL with
            // the re-run message.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Packet count corresponding to this testcase
                List<byte> TestPacketsCnt = new List<byte>() { 0x27 };

                // Payload for the tester packets
                TestPacketsCnt.AddRange(ObjComm.objhelper.UpdatePayload(0x27));

                // Configuring tester to start testcase
                ObjComm.objTester.ClearPrevTestCase();

                // Configuring tester to start testcase with BF rating class 5
                ObjComm.StartTestCase_V_1_3(5, CoilType.PTx_BPP, SectionID.BPP_PRx_load, false, false, TestPacketsCnt, true, -1);

                // Timing constraint to configure tester to send packets back to back
                ObjComm.objTester.Configurable_PacketTOPacket_timing(testsetp_ms: 78 - (int)ObjComm.QITimingParameters.ADT_2_Pkt_length);

                // Polling the user for coil placement
                ObjComm.Pol_UserInteractions(TestAction.Coil_Off, CoilType.PRx_BPP);
                // Leaves a 500 pause between asking to remove the PRx_BPP coil and asking to place
                // the PTx_BPP coil.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Coil_On, CoilType.PTx_BPP);


                // Starting thread to start the timer to caaptrue all messages for 1minute
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture is read only after waitforvalidMsgs returns, so it holds the
                // messages gathered over the whole wait.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTx_BPP));

            }


            // Stops the service for selected and unselected cases alike.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bRetVal;
        }

        /// <summary>
        /// Manual mode skips validation and returns false without touching the result; otherwise
        /// the first capture is validated, or the test fails with a re-run hint when none exists.
        /// </summary>
        public bool ValidateTest()
        {
            bool bRetval = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRetval = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back through UpdateTestResult
                    // once the sub-results have been added.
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
        /// Builds four numbered sub-results and adds to qITest only those the path reaches; an
        /// exception is logged and swallowed, leaving earlier sub-results in qITest and returning
        /// false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;

            try
            {
                Debug.WriteLine("=======> started : " + testCase.TestId.ToString() + " Validating");
                QITestResult Auxpkttest = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/2o packet", 1);
                QITestResult T_terminate = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult packetreplacetest = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult TforConsecutivePackets = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);

                #region "Aux Pkt - 2nd Pkt-2o"

                double dOverhead = 0;

                //Get QI_UE Negotiation Phase msg list
                QIPhaseControl CurQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_UE_Negotiation_Phase);

                // If no negotiation phase is found, only a failed ADT sub-result is added and the
                // other three are dropped.
                if (CurQIphase != null)
                {
                    QIMsg Tx_AuxMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(CurQIphase, MsgType.ADT_2o, 1);

                    if (Tx_AuxMsg != null)
                    {
                        Auxpkttest.UpdateTestResult(TestResult.MSG_SUCCESS);
                        Auxpkttest.UpdateTestDesc("Tester sent ADT/2o packet at " + ModuleHelper.FormatTime(Tx_AuxMsg.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(Auxpkttest, Tx_AuxMsg.GlobalPktIndex, Tx_AuxMsg.dStartTime, Tx_AuxMsg.dStartTime);
                        qITest.AddTest(Auxpkttest);
                        // Collects every ADT/2o packet of the negotiation phase for the timing
                        // check and to pick the packet T_terminate is measured from.
                        List<QIMsg> Tx_ADT = CurQIphase.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_2o);
                        
                        // Considering tester sent one ADT packet here
                        if(Tx_ADT.Count > 0)
                        {
                            // Tx_AuxMsg now points at the last ADT/2o packet, so T_terminate
                            // starts from the final one.
                            Tx_AuxMsg = Tx_ADT.Last();
                        }
                        else
                        {
                            Tx_AuxMsg = null;
                        }
                        // The helpers get the whole list, possibly empty; the timing sub-result is
                        // added whatever they set.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(TforConsecutivePackets, Tx_ADT);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(TforConsecutivePackets, Tx_ADT);
                        qITest.AddTest(TforConsecutivePackets);
                        

                        #region "Tterminate"


                        // Looks for a termination phase after the negotiation phase by its index;
                        // if none follows, or it holds no termination packet, the result is only a
                        // warning, not a failure.
                        QIPhaseControl CurT_TermQIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.TerminationPhase, CurQIphase.index, 1);
                        QIMsg Tterm = ObjComm.objhelper.GetExpectedPacketfromPhase(CurT_TermQIphase, MsgType.ReversedPowerTermination);

                        if (Tterm != null)
                        {
                            // GetT_terminate fills T_terminate from the termination packet and the
                            // last ADT/2o packet.
                            ObjComm.objhelper.GetT_terminate(T_terminate, Tterm, Tx_AuxMsg);

                            //Check for 1Minute detach afterwards, refer D-PFT-CITRH PP52
                            QIMsg FinalCFGpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.COMMON_PACKETS, 0, Tterm.iMsgInd);
                            // Example: Configuration at 20 and termination at 90 give 70 > 60,
                            // turning T_terminate into MSG_FAIL. A missing Configuration packet
                            // makes the ?. yield null, the comparison false, and the earlier
                            // result stands.
                            if ((Tterm.dStartTime - FinalCFGpkt?.dStartTime) > 1 * 60)
                            {
                                T_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                T_terminate.UpdateTestResult(TestResult.MSG_FAIL);
                                ModuleHelper.Map_TestResult_Index_Timing(T_terminate, Tterm.GlobalPktIndex, Tterm.dStartTime, FinalCFGpkt.dStartTime);
                            }

                            qITest.AddTest(T_terminate);
                        }
                        else
                        {
                            // No termination packet after the negotiation phase only warns, via
                            // MSG_SUCCESS_W_WARNING.
                            T_terminate.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            T_terminate.UpdateTestResult(TestResult.MSG_SUCCESS_W_WARNING);
                            qITest.AddTest(T_terminate);
                        }

                        #endregion
                    }
                    else
                    {
                        // Negotiation phase found but no ADT/2o packet. Only this failure is
                        // added, T_terminate and timing are skipped, and the SRQ/GP check still
                        // runs.
                        Auxpkttest.UpdateTestResult(TestResult.MSG_FAIL);
                        Auxpkttest.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                        qITest.AddTest(Auxpkttest);
                    }

                    #region "SRQ/Reply/gp"
                    //Updated during 1.2.1.32 update

                    // Check If SRQ pkt = gp, list the SRQ/gp
                    // Else mention in the description
                    QIPhaseControl Curpoll = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Start_Phase, CurQIphase.index);

                    // Searches back from the negotiation phase's index for the Start_Phase; if
                    // there is none, the SRQ/GP sub-result passes.
                    if (Curpoll != null)
                    {
                        List<QIMsg> QI_4polls = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(Curpoll.qIMsgs, MsgType.SignalStrength);
                        QIMsg replied_gp_message = null;

                        foreach (QIMsg QItemp in QI_4polls)
                        {
                            var nDecodedValue = ObjComm.objhelper.GetQIdecodedElement(QItemp.iMsgElements, MsgDecodedEnum.OperatingMode);
                            // The first SignalStrength packet whose decoded OperatingMode equals 1
                            // counts as the SRQ/gp packet.
                            if (nDecodedValue.DecodedVal == 1)
                            {
                                replied_gp_message = QItemp;
                                packetreplacetest.UpdateTestDesc($"Tester sent SRQ/gp data packet at {ModuleHelper.FormatTime(replied_gp_message.dStartTime)}");
                                // Maps the sub-result to that packet before the break, so the
                                // failure set below already points at it.
                                ModuleHelper.Map_TestResult_Index_Timing(packetreplacetest, replied_gp_message.GlobalPktIndex, replied_gp_message.dStartTime, replied_gp_message.dStartTime);
                                break;
                            }
                        }

                        if (replied_gp_message != null)
                        {
                            // A found SRQ/gp packet fails the check; its description was already
                            // set in the loop.
                            packetreplacetest.UpdateTestResult(TestResult.MSG_FAIL);
                        }
                        else
                        {
                            // No such packet means the slot was taken by ADT/2o, so the check
                            // passes.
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
                // Writes the test id and the full exception text to the framework debug logger;
                // nothing is rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestId.ToString() + "--> ValidateTest()" + ex.ToString());
            }

            return bRetVal;
        }

        /// <summary>
        /// Builds the watch list handed to waitforvalidMsgs: a single ADT/2o element with the texts
        /// shown when the packet has and has not yet been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement T1sttestmsgs = new StatusMessageElement(MsgType.ADT_2o, false, 1, MsgDecodedEnum.Data_0);
            T1sttestmsgs.strReceivedExpData = "Tester sent ADT/2o data packet.";
            T1sttestmsgs.strNotreceivedExpData = "Tester yet to send ADT/2o data packet, please adjust the coil!";
            statusMessageElements.Add(T1sttestmsgs);
            return new StatusMessage(statusMessageElements);
        }
    }
}
