/*
 * Drives one tester run that sends a built byte payload while a coil is placed on the tester,
 * captures the resulting messages, and grades them afterwards. ExecuteTestcase is called first: it
 * configures the tester, waits for messages and stores them in qIvalidationhelpers. ValidateTest
 * then reads only the first stored capture and adds up to four numbered sub-results to the test's
 * result object. Those sub-results cover the Identification packet, consecutive ID packet timing,
 * T_terminate and the SRQ/GP packet. AddStatusMsgs supplies the Identification prompt shown while
 * waiting for messages.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    ///  Description    : TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_020
    ///   InputParms     : None
    /// <returns>True/False</returns>
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_020 : QITestCases.iTestCase
    {
        #region iTestCase Members

        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, because both read TestId
        /// and TestResultObject from it without a null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }

        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// The constructor fills this from GetTesterCommCfgObject, and every tester action and
        /// packet lookup in this class goes through it.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            set { m_ObjComm = value; }
            get { return m_ObjComm; }
        }

        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// ExecuteTestcase appends one entry per selected run, and ValidateTest reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_020()
        {


            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Keeps the random value from the latest ExecuteTestcase call so its two bytes in the
        /// payload match.
        /// </summary>
        uint mancode = 0x00;
        /// <summary>
        /// Start_Service and Stop_Service bracket the run whether or not the test is selected. The
        /// outcome leaves through qIvalidationhelpers, not through the returned value.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            if (testCase.TestResultObject.m_IsSelected)
            {


                List<byte> lstByte = new List<byte>() { 0x71, 0x13 };

                mancode = ModuleHelper.GetRandomPRMC();
                // The >> binds tighter than &, so this is (mancode >> 8) & 0xFF. For example, a
                // value of 0x1234 adds 0x12 here and 0x34 on the next line, in high-then-low
                // order.
                lstByte.Add((byte)(mancode >> 8 & 0xFF));
                lstByte.Add((byte)(mancode & 0xFF));
                // Random bytes, requested with argument 4, complete the payload after the two
                // fixed bytes and the two bytes of mancode.
                lstByte.AddRange(ObjComm.objhelper.getrandomData(4));
                // Clears the previous run's state before the new test case is started with this
                // payload.
                ObjComm.objTester.ClearPrevTestCase();

                // After start, the packet-to-packet timing is set from 78 minus the configured ID
                // packet length. The operator then selects a coil in the BSUT and, after the pause
                // below, places the coil on the tester.
                ObjComm.StartTestCase_V_1_3(5, CoilType.LWPC_V11, SectionID.All, false, false, lstByte);

                //T_pkt_timing
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ID_Pkt_length);

                //selected coil in BSUT
                ObjComm.Pol_UserInteractions(TestAction.selectCoilInBSUT, CoilType.MP_A18, true);
                // The messages are then awaited using the status prompt from AddStatusMsgs. The
                // captured set is stored with ComplianceSubtestEnum.NONE.
                ObjComm.WaitFor(500);

                //place coil on tester
                ObjComm.Pol_UserInteractions(TestAction.placeCoilOnTester, CoilType.LWPC_V11, true);


                //wait for messages to be updated from scope
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs());

                //add the messages for validation
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.LWPC_V11));

            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return retVal;
        }

        /// <summary>
        /// In manual mode nothing is updated and false is returned. Otherwise an empty capture list
        /// marks the whole test FAIL with a setup hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded, even if ExecuteTestcase ran more than once
                    // on this instance.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retVal;
        }
        #endregion


        #region validatefunctions


        /// <summary>
        /// Looks for the Negotiation phase first, then the ID phase after it, then a Detach phase
        /// after that ID phase; each missing link ends with a FAIL on sub-result 1. Any exception
        /// is written to the debug log and swallowed. Sub-results already added before the
        /// exception stay on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                QITestResult qITest_ID = new QITestResult("TD_8_3_5 : Verify Identification packet", 1);
                QITestResult qITest_Tterminte = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);

                QITestResult qITest_SRQ = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult qITest_timing = new QITestResult("TD_8_3_5 : Verify timing of consecutive ID packets", 4);
                double time_between_0x01 = 0.0;

                QIPhaseControl qiphase_SP = null;
                QIPhaseControl qiphase_NEG = null;

                // Walks the phases from the newest backwards and keeps the Negotiation phase
                // before the latest ID phase that has one. The search stops at index 1.
                for (int i = qIvalidationhelper.QIPhaseControl.Count - 1; i > 0; i--)
                {

                    if (qIvalidationhelper.QIPhaseControl[i].PhaseType == Phase_Type.ID)
                    {
                        // The ?. turns a missing previous phase into null, so that ID phase is
                        // skipped instead of throwing.
                        if (ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qIvalidationhelper.QIPhaseControl[i].index)?.PhaseType == Phase_Type.Negotiation_Phase)
                        {
                            qiphase_NEG = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qIvalidationhelper.QIPhaseControl[i].index);
                            break;
                        }
                    }
                }


                if (qiphase_NEG != null)
                {
                    QIPhaseControl qiphase_ID = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID, qiphase_NEG.index, 0, MsgType.DETACH);
                    if (qiphase_ID != null)
                    {
                        QIMsg qiobjID = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_ID, MsgType.Identification);

                        if (qiobjID != null)
                        {
                            qITest_ID.UpdateTestResult(TestResult.Conditional_Pass);
                            qITest_ID.UpdateTestDesc("Tester sent illegal ID packet at " + ModuleHelper.FormatTime(qiobjID.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_ID, qiobjID.GlobalPktIndex, qiobjID.dStartTime, qiobjID.dStopTime);

                            qITest.AddTest(qITest_ID);

                            // Every Identification packet in the phase is collected. The last one
                            // becomes the reference packet for the T_terminate measurement below.
                            var lstpacket = qiphase_ID.qIMsgs.FindAll(x => x.msgType == MsgType.Identification);

                            if (lstpacket.Count > 0)
                            {
                                qiobjID = lstpacket.Last();
                                // The timing window runs from the first packet's start to the last
                                // packet's start. For example, packets starting at 1.0, 1.5 and
                                // 2.0 map to 1.0 through 2.0.
                                ModuleHelper.Map_TestResult_Index_Timing(qITest_timing, lstpacket.First().GlobalPktIndex, lstpacket.First().dStartTime, lstpacket.Last().dStartTime);
                            }
                            else
                                qiobjID = null;

                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(qITest_timing, lstpacket);
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_timing, lstpacket);
                            qITest.AddTest(qITest_timing);

                            // The Detach phase is searched from the ID phase's index, so a Detach
                            // phase before the ID phase is not picked up.
                            var qiphase_Detach = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DETACH, qiphase_ID.index, 1, MsgType.DETACH);
                            var qiMsg_CFG = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_Detach, MsgType.Configuration);

                            if (qiMsg_CFG != null)
                            {
                                ObjComm.objhelper.GetT_terminate(qITest_Tterminte, qiMsg_CFG, qiobjID);

                                // Finds the latest power DTCT message that comes before the CFG
                                // packet's message index.
                                var qiMsg_TheDetach = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.DTCT, MsgCategory.Power, 0, qiMsg_CFG.iMsgInd);
                                // If no DTCT message is found, time is null and the comparison
                                // below is false, so no FAIL is set. For example, a CFG start of
                                // 75.0 minus a DTCT start of 10.0 gives 65, which is above 60 and
                                // fails.
                                double? time = qiMsg_CFG.dStartTime - qiMsg_TheDetach?.dStartTime;
                                double max = 60;
                                if (time > max && time != null)
                                {
                                    qITest_Tterminte.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    qITest_Tterminte.UpdateTestResult(TestResult.FAIL);
                                    // Reaching this point means time was non-null, so
                                    // qiMsg_TheDetach is known to be present.
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_Tterminte, qiMsg_CFG.GlobalPktIndex, qiMsg_CFG.dStartTime, qiMsg_TheDetach.dStartTime);
                                }

                                qITest.AddTest(qITest_Tterminte);

                            }
                            else
                            {
                                // If no detach phase is found, or it holds no CFG packet,
                                // T_terminate is still reported as Pass.
                                qITest_Tterminte.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                                qITest_Tterminte.UpdateTestResult(TestResult.PASS);
                                qITest.AddTest(qITest_Tterminte);
                            }

                        }
                        else
                        {
                            qITest_ID.UpdateTestResult(TestResult.FAIL);
                            qITest_ID.UpdateTestDesc("Tester unable to send Identification packet after negotiation Phase");
                            qITest.AddTest(qITest_ID);
                        }



                        // The SRQ/GP check runs whenever the ID phase was found, even if it held
                        // no Identification packet.
                        var lstPackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiphase_NEG.qIMsgs, MsgType.PROP_SP);
                        QIMsg qiMsg_SRQ_GP = null;

                        foreach (QIMsg q in lstPackets)
                        {
                            QIMsgElement element_RPP = ObjComm.objhelper.GetQIdecodedElement(q.iMsgElements, MsgDecodedEnum.ID_cfg_received);

                            // The first PROP_SP packet whose ID_cfg_received element decodes to 1
                            // is taken as the SRQ/GP packet, and the loop stops there.
                            if (element_RPP.DecodedVal == 1)
                            {
                                qiMsg_SRQ_GP = q;
                                qITest_SRQ.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(qiMsg_SRQ_GP.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(qITest_SRQ, qiMsg_SRQ_GP.GlobalPktIndex, qiMsg_SRQ_GP.dStartTime, qiMsg_SRQ_GP.dStartTime);

                                break;
                            }
                        }

                        // Finding such a packet fails sub-result 3. Finding none gives it a
                        // Conditional_Pass.
                        if (qiMsg_SRQ_GP != null)
                            qITest_SRQ.UpdateTestResult(TestResult.FAIL);
                        else {
                            qITest_SRQ.UpdateTestResult(TestResult.Conditional_Pass);
                            qITest_SRQ.UpdateTestDesc("SRQ/GP packet is replaced with ID packet");
                        }
                        qITest.AddTest(qITest_SRQ);

                    }
                    else
                    {
                        qITest_ID.UpdateTestResult(TestResult.FAIL);
                        qITest_ID.UpdateTestDesc("BSUT could not enter into Identification and configuration phase after Negotiation Phase ,Verify the setup and rerun");
                        qITest.AddTest(qITest_ID);
                    }
                }
                else
                {
                    qITest_ID.UpdateTestResult(TestResult.FAIL);
                    qITest_ID.UpdateTestDesc("BSUT could not enter into Negotiation phase,Verify the setup and rerun");
                    qITest.AddTest(qITest_ID);
                }


            }
            catch (Exception ex)
            {
                // Records the test id with the exception text, so a failure here leaves only the
                // sub-results already added.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Manual, testCase.TestId.ToString() + "--> ValidateTest()" + ex?.ToString());
            }


            return retVal;
        }

        #endregion validatefunctions

        #region ErrorInjector

        #endregion

        #region statusmsg
        /// <summary>
        /// Builds the prompt used while waiting for messages. It holds a single expected
        /// Identification element, with one text for when the packet is seen and one for when it is
        /// not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMsg = new List<StatusMessageElement>();
            // The arguments are the expected message type, false, 1 and the decoded field
            // powered_state; waitforvalidMsgs uses this element to know which packet to wait for.
            StatusMessageElement _1 = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.powered_state);
            _1.strReceivedExpData = "Tester sent ID data packet.";
            _1.strNotreceivedExpData = "Tester yet to send ID data packet, please adjust the coil!";


            lstMsg.Add(_1);


            StatusMessage strMg = new StatusMessage(lstMsg, 1);
            return strMg;
        }

        #endregion

    }

}
