/*
 * Runs an extended power-transfer test with the Illegal_PROP_6 additional case, then checks the
 * captured messages for the PROP_1 packet. ExecuteTestcase starts the tester service and places
 * and connects the coils. It waits for the ControlError and PROP_1 status elements from
 * AddStatusMsgs and stores the capture as one QIvalidationhelper. ValidateTest judges only the
 * first helper, adding sub-results for power transfer phase reached, PROP_1 sent, the RP/0, CE,
 * PROP_1 sequence, and the BSUT's reply. ExecuteTestcase has to run first, since an empty list
 * leads only to a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Both ExecuteTestcase and ValidateTest read testCase.TestId and TestResultObject, so the
    /// testCase property has to be assigned before either runs.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_030 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        /// <summary>
        /// Holds at most one entry per ExecuteTestcase run, and only index 0 is validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Gets the tester communication object from QI_TesterCommCfg.GetTesterCommCfgObject and
        /// starts with an empty helper list, so an uncaptured run fails in ValidateTest.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_030()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool Terminate = false;
            // The service is stopped below whether or not the case is selected; an unselected case
            // leaves the helper list empty.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Illegal_PROP_6 is encoded to bytes and handed to StartTestCase_V_1_3 as its
                // additional test case list.
                List<byte> temp = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PROP_6, -1);

                CoilType coil_type = CoilType.SUT_A11;
                ObjComm.StartTestCase_V_1_3((byte)QIPowerControlClass.PWR_Ctrl_Class_1, coil_type, SectionID.QI_BPP_V1_3_EXTTEST, TerminatePower: true, Enable_Ping_Frquency_control: true, temp/*Additional_Testcase_Enums*/);
                // SUT_A3WPC10 is placed, then after WaitFor(500) SUT_A11 is connected, and that
                // coil_type is recorded with the messages.
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.SUT_A3WPC10);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Connect, coil_type);

                // The return value of this wait is not used, so whatever Getupdatedmsgs returns
                // afterwards is stored even if the expected elements never arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coil_type));

            }
            ObjComm.Stop_Service(testCase.TestId);
            
            return Terminate;
        }

        public bool ValidateTest()
        {
            bool Terminate = false;
            // Manual mode skips all checks and leaves the case result untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload appends sub-results to the case result, which is then updated
                    // with its own TestResult.
                    Terminate = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
					// An empty helper list means nothing was captured, so the whole case fails
					// with a hint to check the setup.
					testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.FAIL);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return Terminate;
        }

        /// <summary>
        /// Each failed gate ends the deeper checks: no phase adds only step 1, and no PROP_1 adds
        /// steps 1 and 2. Otherwise each of four occurrences adds a step 3, and a step 4 when the
        /// sequence held a PROP_1. Terminate is never changed, so false is returned, and exceptions
        /// are only logged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Terminate = false;

            try
            {
                // qITest3 and qITest4 are rebuilt per occurrence inside the loop, so these
                // instances only matter before it.
                QITestResult qITest1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0x68 Packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITest4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x68 Packet", 4);

                // Checking if BSUT entered into Power Transfer Phase.
                QIPhaseControl ptxEphseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, ExpectedmsginPhase: MsgType.PowerControlHoldOff);
                // Without a power transfer phase, step 1 fails and nothing else is checked.
                if (ptxEphseControl != null)
                {
                    qITest1.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    qITest.AddTest(qITest1);

                    // Searches the power transfer phase for a PROP_1 message, whose timing and
                    // global packet index are then attached to step 2.
                    QIMsg proprietary68 = ObjComm.objhelper.GetExpectedPacketfromPhase(ptxEphseControl, MsgType.PROP_1);
                    if (proprietary68 != null)
                    {
                        qITest2.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        qITest2.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(proprietary68.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, proprietary68.GlobalPktIndex, proprietary68.dStartTime, proprietary68.dStopTime);
                        qITest.AddTest(qITest2);

                        // A found sequence is judged only if it has exactly these three messages,
                        // in this order.
                        List<MsgType> IllegalPacketSequence = new List<MsgType> { MsgType.ReceivedPower, MsgType.ControlError, MsgType.PROP_1 };
                        List<MsgType> msgTypes;
                        // attempt runs 0 to 3, so four step 3 entries are always added once PROP_1
                        // was found.
                        for (int attempt = 0; attempt < 4; attempt++)
                        {
                             // attempt picks which occurrence of the sequence is returned, and
                             // msgTypes is set as an out value used in the termination check.
                             List<QIMsg> SequnceMsgs = ObjComm.objhelper.GetQImsgSequencefromList(ptxEphseControl.qIMsgs, IllegalPacketSequence, out msgTypes, attempt);

                            qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            // Cleared so an earlier occurrence's step 4 is not added a second
                            // time.
                            qITest4 = null;
                            
                            // A null result makes this comparison false through the
                            // null-conditional, as does any count other than three, and both fail
                            // step 3.
                            if (SequnceMsgs?.Count == IllegalPacketSequence.Count)
                            {
                                if (SequnceMsgs[0].msgType == MsgType.ReceivedPower)
                                {
                                    // First Packet has to RP/0
                                    QIMsgElement rpMsgElement = ObjComm.objhelper.GetQIdecodedElement(SequnceMsgs[0].iMsgElements, MsgDecodedEnum.RP);

                                    // ReceivedPower must carry ParamValue 0; otherwise the decoded
                                    // value is named, for example DecodedVal 3 gives "Tester sent
                                    // RP/3 in the sequence, at ...".
                                    if (rpMsgElement.ParamValue == 0)
                                    {
                                        qITest3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                        qITest3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(SequnceMsgs.First().dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest3, SequnceMsgs.First().GlobalPktIndex, SequnceMsgs.First().dStartTime, SequnceMsgs.First().dStopTime);
                                    }
                                    else
                                    {
                                        qITest3.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                        qITest3.UpdateTestDesc("Tester sent RP/" + rpMsgElement.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(SequnceMsgs.First().dStartTime));
                                    }
                                }

                                // Running after the RP check, this decides the result and
                                // description that step 3 finally keeps.
                                if (msgTypes.Count > 1)
                                {
                                    // Sequnce has to terminate immediatley after the PROP packet
                                    qITest3.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                    qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                }
                                else
                                {
                                    qITest3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                    qITest3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP at " + ModuleHelper.FormatTime(SequnceMsgs.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3, SequnceMsgs.First().GlobalPktIndex, SequnceMsgs.First().dStartTime, SequnceMsgs.First().dStopTime);
                                }

                                // The first PROP_1 in the sequence is the packet whose response is
                                // searched for in the full phase message list.
                                QIMsg keyPacket = SequnceMsgs.Find(x => x.msgType == MsgType.PROP_1);
                                if (keyPacket != null)
                                {
                                    QIMsg PROP_Response = ObjComm.objhelper.GetQImessageResponse(ptxEphseControl.qIMsgs, keyPacket, MsgDecodedEnum.REN);

                                    qITest4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x68 Packet", 4);
                                    if (PROP_Response != null)
                                    {
                                        // An ACK_0 or ACK_NGCY response passes, while NAK_0 or
                                        // Proprietary_Specific_NAK gives eNONE. Any other type
                                        // leaves the initial result while its name still goes into
                                        // the description.
                                        if(PROP_Response.msgType == MsgType.ACK_0 || PROP_Response.msgType == MsgType.ACK_NGCY)
                                            qITest4.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                        else if(PROP_Response.msgType == MsgType.NAK_0 || PROP_Response.msgType == MsgType.Proprietary_Specific_NAK)
                                            qITest4.UpdateTestResult(AppFrameWork.TestResult.eNONE);
                                        qITest4.UpdateTestDesc("BSUT generated " + PROP_Response.msgType.ToString() + " response for PROP packet at " + ModuleHelper.FormatTime(PROP_Response.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest4, PROP_Response.GlobalPktIndex, PROP_Response.dStartTime, PROP_Response.dStopTime);
                                    }
                                    else
                                    {
                                        // With no response, step 4 fails and takes its time from
                                        // the PROP_1 packet.
                                        qITest4.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                        qITest4.UpdateTestDesc("No Response is observed for PROP packet at " + ModuleHelper.FormatTime(keyPacket.dStartTime));
                                    }
                                    
                                }

                            }

                            else
                            {
                                qITest3.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                // attempt + 1 makes the count one-based, so the last occurrence,
                                // attempt 3, reads "for 4 time.".
                                qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for "+(attempt+1).ToString()+" time.");
                            }


                            // Step 4 is only added when a response check was made for this
                            // occurrence.
                            qITest.AddTest(qITest3);
                            if (qITest4 != null)
                                qITest.AddTest(qITest4);

                        }
                    }
                    else
                    {
                        // A missing PROP_1 skips the sequence loop, so no step 3 or step 4 is
                        // added.
                        qITest2.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        qITest2.UpdateTestDesc("Tester failed to send PROP packet.");
                        qITest.AddTest(qITest2);
                    }

                }
                else
                {
                    qITest1.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    qITest1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qITest1);
                }
            }
            catch(Exception ex)
            {
                // Only the test id and exception are logged; the caller still updates the case
                // result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.On, this.testCase.TestId + "--> ValidateTest()" + ex);
            }


            return Terminate;
        }

        /// <summary>
        /// Returns the status message ExecuteTestcase waits on: ControlError numbered 1 and PROP_1
        /// numbered 2, each with text for the received and not-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            var temp = new List<StatusMessageElement>();

            StatusMessageElement statusMsgElementDTX = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.REN)
            {
                strReceivedExpData = "Tester establishes Communication with BSUT.",
				strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
			};
			temp.Add(statusMsgElementDTX);

			StatusMessageElement statusMsgElementMPP = new StatusMessageElement(MsgType.PROP_1, false, 2, MsgDecodedEnum.REN)
			{
				strReceivedExpData = "Tester sent Prop 0x68 data packet.",
				strNotreceivedExpData = "Tester yet to send Prop 0x68, please adjust the coil!"
			};
			temp.Add(statusMsgElementMPP);

			// The 2 given here matches the two elements in the list.
			var datarecvdMsg = new StatusMessage(temp, 2);
            
            return datarecvdMsg;
        }
    }
}
