/*
 * Runs one test where the tester sends a payload starting with the 0x81 header, and grades the
 * captured traffic. ExecuteTestcase opens a service session and, when the case is selected, builds
 * the payload, clears the earlier case, starts the test, sets packet timing, prompts the operator
 * and waits for messages. It then stores them as a QIvalidationhelper, and the session is closed
 * either way. ValidateTest() later hands the first stored helper and the case's result object to
 * the overload. The overload finds the ID phase holding an XID packet, the detach phase after it
 * and the negotiation phase before it, and adds up to four sub-results. ExecuteTestcase must run
 * first, because validation sees only what it stored.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    ///  Description    : TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_023
    ///   InputParms     : None
    /// <returns>True/False</returns>
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_023 : QITestCases.iTestCase
    {
        #region iTestCase Members

        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest is called, since both read TestId and
        /// TestResultObject from it.
        /// </summary>
        public TestCaseDetails testCase
        {
            set { testObj = value; }
            get { return testObj; }
        }

        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// The constructor fills this from GetTesterCommCfgObject; the setter lets a caller swap in
        /// another configuration object.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            set { m_ObjComm = value; }
            get { return m_ObjComm; }
        }

        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// ExecuteTestcase appends one entry per selected run, but ValidateTest grades only index
        /// 0, so a repeated run on the same instance is graded on its first capture.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Both fields are ready after construction, so ExecuteTestcase can add to the list without
        /// a null check.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_023()
        {


            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The return value is always false; the captured messages go to qIvalidationhelpers and
        /// are graded later by ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            // Paired with the Stop_Service call before the return, which runs whether or not the
            // case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            // When the case is not selected, nothing is captured, so a later non-manual
            // ValidateTest records FAIL.
            if (testCase.TestResultObject.m_IsSelected)
            {


                // A 0x81 header followed by the payload that UpdatePayload(129) returns.
                List<byte> lstByte = new List<byte>() { 0x81 };
                // The argument 129 is the same value as the 0x81 header byte placed before it.
                lstByte.AddRange(ObjComm.objhelper.UpdatePayload(129));
                // Clears the previous case's state before StartTestCase_V_1_3 loads this payload,
                // so nothing from an earlier run is reused.
                ObjComm.objTester.ClearPrevTestCase();

                ObjComm.StartTestCase_V_1_3(5, CoilType.LWPC_V11, SectionID.All, false, false, lstByte);

                //T_pkt_timing
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.XID_Pkt_length);

                //selected coil in BSUT
                ObjComm.Pol_UserInteractions(TestAction.selectCoilInBSUT, CoilType.MP_A18, true);
                // Pause between the coil-selection prompt and the coil-placement prompt.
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
        /// In manual mode nothing is graded and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured set is graded.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the aggregate result back after the overload has added its
                    // sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no captured set the case fails, so a run that collected nothing is
                    // never reported as passed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retVal;
        }
        #endregion

        #region validatefunctions


        /// <summary>
        /// Exceptions are only logged, so any sub-results added before the throw remain in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            try
            {
                QITestResult qITest_XID = new QITestResult("TD_8_3_5 : Verify Extended ID packet", 1);
                QITestResult qITest_Tterminte = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);

                QITestResult qITest_SRQ = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult qITest_timing = new QITestResult("TD_8_3_5 : Verify timing of consecutive XID packets", 4);

                double time_between_0x01 = 0.0;

                QIPhaseControl qiphase_SP = null;
                QIPhaseControl qiphase_NEG = null;


                // Starts at phase index 0 and looks for the first ID phase that contains an XID
                // packet.
                QIPhaseControl qiphase_ID = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ID, 0, 0, MsgType.ExtendedIdentificationPacket);

                // If no ID phase with an XID packet exists, only the XID sub-test is added, as
                // FAIL.
                if (qiphase_ID != null)
                {
                    QIMsg qiobj_XID = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_ID, MsgType.ExtendedIdentificationPacket);

                    if (qiobj_XID != null)
                    {
                        // The detach phase is required before the XID sub-result is written.
                        // Without it, only T_terminate is recorded, as Pass, and the XID and
                        // timing sub-tests are never added.
                        QIPhaseControl qiphase_Detach = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.DETACH, qiphase_ID.index, 1, MsgType.DETACH);

                        if (qiphase_Detach != null)
                        {

                            // The XID sub-test is graded Conditional_Pass, and its mapped span
                            // uses the packet's start time as both ends.
                            qITest_XID.UpdateTestResult(TestResult.Conditional_Pass);
                            qITest_XID.UpdateTestDesc("Tester sent XID packet at " + ModuleHelper.FormatTime(qiobj_XID.dStartTime));
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_XID, qiobj_XID.GlobalPktIndex, qiobj_XID.dStartTime, qiobj_XID.dStartTime);

                            qITest.AddTest(qITest_XID);

                            // Collects the 0x81 packets that start no earlier than the first
                            // message of the ID phase and stop no later than the first message of
                            // the detach phase. Both phases must therefore have at least one
                            // message, or First() throws and the exception is logged.
                            var lstpacket = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qiphase_ID.qIMsgs.First().dStartTime &&
                                                                                                            x.dStopTime <= qiphase_Detach.qIMsgs.First().dStopTime && (int)x.msgType == 0x81);

                            // For example, with 0x81 packets starting at 1.0, 1.5 and 2.0, the
                            // timing span maps from 1.0 to 2.0 and the 2.0 packet becomes the
                            // T_terminate reference. With an empty list the reference is null.
                            if (lstpacket.Count > 0)
                            {
                                qiobj_XID = lstpacket.Last();
                                ModuleHelper.Map_TestResult_Index_Timing(qITest_timing, lstpacket.First().GlobalPktIndex, lstpacket.First().dStartTime, lstpacket.Last().dStartTime);
                            }
                            else
                                qiobj_XID = null;

                            // Both calls receive the list even when it is empty.
                            ObjComm.objhelper.UpdateConsecutivePacketsDescription(qITest_timing, lstpacket);
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_timing, lstpacket);
                            qITest.AddTest(qITest_timing);



                            // The CFG packet is looked for only inside the detach phase found
                            // above.
                            var qiMsg_CFG = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_Detach, MsgType.Configuration);
                            if (qiMsg_CFG != null)
                            {
                                // T_terminate is measured between the last collected XID packet
                                // and this CFG packet.
                                ObjComm.objhelper.GetT_terminate(qITest_Tterminte, qiMsg_CFG, qiobj_XID);

                                // Finds the DTCT power message before the CFG packet. If none
                                // exists, time stays null and the one-minute check is skipped.
                                var qiMsg_TheDetach = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.DTCT, MsgCategory.Power, 0, qiMsg_CFG.iMsgInd);
                                double? time = qiMsg_CFG.dStartTime - qiMsg_TheDetach?.dStartTime;
                                // Worked case: CFG starting at 75.0 and the DTCT message at 10.0
                                // give 65, which is over 60, so T_terminate is overwritten as
                                // FAIL.
                                double max = 60;
                                // A lifted comparison with a null double? is false, so a null time
                                // already fails the first test.
                                if (time > max && time != null)
                                {
                                    qITest_Tterminte.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    qITest_Tterminte.UpdateTestResult(TestResult.FAIL);
                                    // The failure span runs from the CFG start to the DTCT start.
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_Tterminte, qiMsg_CFG.GlobalPktIndex, qiMsg_CFG.dStartTime, qiMsg_TheDetach.dStartTime);
                                }
                            }
                            else
                            {
                                // A detach phase without a CFG packet is graded as no detach
                                // phase.
                                qITest_Tterminte.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                                qITest_Tterminte.UpdateTestResult(TestResult.PASS);
                            }

                            // T_terminate is added whether or not the CFG packet was found.
                            qITest.AddTest(qITest_Tterminte);
                        }
                        else
                        {
                            // Same Pass grading and text as a detach phase with no CFG packet.
                            qITest_Tterminte.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            qITest_Tterminte.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(qITest_Tterminte);
                        }


                        // Negotiation is looked up as the phase before the ID phase. If it is
                        // missing, the SRQ sub-test fails, but it is still added.
                        qiphase_NEG = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, qiphase_ID.index);

                        if (qiphase_NEG != null)
                        {
                            // Only PROP_SP packets inside the negotiation phase are examined.
                            var lstPackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiphase_NEG.qIMsgs, MsgType.PROP_SP);
                            QIMsg qiMsg_SRQ_GP = null;

                            foreach (QIMsg q in lstPackets)
                            {
                                QIMsgElement element_RPP = ObjComm.objhelper.GetQIdecodedElement(q.iMsgElements, MsgDecodedEnum.ID_cfg_received);

                                // The first packet in list order whose ID_cfg_received decodes to
                                // 1 is taken as the SRQ/GP response; the break keeps that earliest
                                // one.
                                if (element_RPP.DecodedVal == 1)
                                {
                                    qiMsg_SRQ_GP = q;
                                    qITest_SRQ.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(qiMsg_SRQ_GP.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_SRQ, qiMsg_SRQ_GP.GlobalPktIndex, qiMsg_SRQ_GP.dStartTime, qiMsg_SRQ_GP.dStartTime);

                                    break;
                                }
                            }

                            if (qiMsg_SRQ_GP != null)
                                qITest_SRQ.UpdateTestResult(TestResult.FAIL);
                            else {
                                // No such packet means the SRQ/GP slot was taken by the XID
                                // packet, graded Conditional_Pass.
                                qITest_SRQ.UpdateTestResult(TestResult.Conditional_Pass);
                                qITest_SRQ.UpdateTestDesc("SRQ/GP packet is replaced with XID packet");
                            }
						}
						else
						{
                            // A missing negotiation phase fails the SRQ/GP sub-test without
                            // examining any packets.
                            qITest_SRQ.UpdateTestResult(TestResult.FAIL);
                            qITest_SRQ.UpdateTestDesc("BSUT failed to enter Negotiation Phase");
						}
						// Reached only when an XID packet was found, so the SRQ/GP sub-test is
						// never added on the two XID failure paths.
						qITest.AddTest(qITest_SRQ);


					}
					else
					{
						// The ID phase was found but held no XID packet when read back.
						qITest_XID.UpdateTestResult(TestResult.FAIL);
						qITest_XID.UpdateTestDesc("Tester unable to send Extended ID packet after Negotiation Phase");
						qITest.AddTest(qITest_XID);
					}



				}
				else
				{
					// No ID phase containing an XID packet was found anywhere in the capture.
					qITest_XID.UpdateTestResult(TestResult.FAIL);
					qITest_XID.UpdateTestDesc("Tester unable to send XID packet, Verify the setup and rerun");
					qITest.AddTest(qITest_XID);
                }


            }
            catch (Exception ex)
            {
                // The log line carries the test id so the failure can be traced to this case.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Manual, testCase.TestId.ToString() + "--> ValidateTest()" + ex?.ToString());
            }


            // Always false; callers read the outcome from qITest.
            return retVal;
        }

        #endregion validatefunctions

        #region ErrorInjector

        #endregion

        #region statusmsg
        /// <summary>
        /// Builds the expectation that waitforvalidMsgs watches for during capture: a single
        /// element for the XID packet.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstMsg = new List<StatusMessageElement>();
            // The two strings are the operator messages for the received and not-yet-received
            // states of the XID packet.
            StatusMessageElement _1 = new StatusMessageElement(MsgType.ExtendedIdentificationPacket, false, 1, MsgDecodedEnum.powered_state);
            _1.strReceivedExpData = "Tester sent XID data packet.";
            _1.strNotreceivedExpData = "Tester yet to send XID data packet, please adjust the coil!";

            lstMsg.Add(_1);

            StatusMessage strMg = new StatusMessage(lstMsg, 1);
            return strMg;
        }

        #endregion

    }

}
