/*
 * Runs one extended power-transfer test with an additional illegal proprietary case, then judges
 * the captured traffic. ExecuteTestcase starts the tester service and sets up the coils. It then
 * waits for the status messages from AddStatusMsgs and stores the captured messages as one
 * QIvalidationhelper in qIvalidationhelpers. ValidateTest reads the first stored helper and adds
 * sub-results to the case result for four checks: power transfer phase reached, PROP packet sent,
 * the RP/0, CE, PROP sequence, and the BSUT's reply to that PROP. ExecuteTestcase must run first,
 * because an empty list only records a failure.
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
    /// The testCase property must be set before either ExecuteTestcase or ValidateTest runs, as
    /// both read its TestId and TestResultObject.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_029 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        /// <summary>
        /// ExecuteTestcase adds at most one entry per run, and ValidateTest reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// The tester communication object comes from QI_TesterCommCfg.GetTesterCommCfgObject. The
        /// helper list starts empty, so ValidateTest takes its failure branch if nothing was
        /// captured.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_029()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool Terminate = false;
            // Start_Service and Stop_Service bracket the run whether or not the case is selected;
            // an unselected case captures nothing and leaves the list empty.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Encodes Illegal_PROP_5 into bytes, which go to StartTestCase_V_1_3 as the
                // additional test case list.
                List<byte> temp = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PROP_5, -1);

                CoilType coil_type = CoilType.SUT_A11;
                ObjComm.StartTestCase_V_1_3((byte)QIPowerControlClass.PWR_Ctrl_Class_1, coil_type, SectionID.QI_BPP_V1_3_EXTTEST, TerminatePower: true, Enable_Ping_Frquency_control: true, temp/*Additional_Testcase_Enums*/);
                // The SUT_A3WPC10 coil is placed first, and after WaitFor(500) the SUT_A11 coil
                // chosen above is connected; that same coil_type is stored with the captured
                // messages.
                ObjComm.Pol_UserInteractions(TestAction.Place, CoilType.SUT_A3WPC10);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Connect, coil_type);

                // Waits with the two-minute delay parameter for the ControlError and PROP elements
                // built by AddStatusMsgs. The return value is not checked, so the messages
                // gathered so far are stored either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coil_type));
            }
            ObjComm.Stop_Service(testCase.TestId);
            
            return Terminate;
        }

        public bool ValidateTest()
        {
            bool Terminate = false;
            // In manual mode nothing is checked and the case result is left as it was.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is judged; the overload adds its sub-results
                    // to the case result, which is then updated with its own TestResult.
                    Terminate = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
					// An empty list means ExecuteTestcase stored nothing, for example because the
					// case was not selected, so the whole case fails with a setup hint.
					testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.FAIL);
					testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return Terminate;
        }

        /// <summary>
        /// Stops adding deeper sub-results once a check fails: a missing phase adds only step 1,
        /// and a missing PROP adds steps 1 and 2. When both are found, each of four occurrences
        /// adds a step 3, plus a step 4 if a PROP was in that sequence. It returns false on every
        /// path, and an exception is only written to the debug log, leaving any sub-results already
        /// added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Terminate = false;

            try
            {
                // qITest3 and qITest4 are created again for each occurrence in the loop below, so
                // these first instances are used only if the loop is reached.
                QITestResult qITest1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0x58 Packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITest4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x58 Packet", 4);

                // Checking if BSUT entered into Power Transfer Phase.
                QIPhaseControl ptxEphseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, ExpectedmsginPhase: MsgType.PowerControlHoldOff);
                // A null phase fails step 1 and no further checks are made.
                if (ptxEphseControl != null)
                {
                    qITest1.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    qITest.AddTest(qITest1);

                    // The PROP message is searched only within the power transfer phase, and its
                    // timing and global packet index are attached to step 2.
                    QIMsg proprietary58 = ObjComm.objhelper.GetExpectedPacketfromPhase(ptxEphseControl, MsgType.PROP);
                    if (proprietary58 != null)
                    {
                        qITest2.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        qITest2.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(proprietary58.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, proprietary58.GlobalPktIndex, proprietary58.dStartTime, proprietary58.dStopTime);
                        qITest.AddTest(qITest2);

                        // A found sequence must hold exactly these three messages, in this order,
                        // to be checked further.
                        List<MsgType> IllegalPacketSequence = new List<MsgType> { MsgType.ReceivedPower, MsgType.ControlError, MsgType.PROP };
                        List<MsgType> msgTypes;
                        // Attempt values 0 to 3 search four occurrences, so a run where PROP was
                        // found always adds four step 3 entries.
                        for (int attempt = 0; attempt < 4; attempt++)
                        {
                             // attempt selects which occurrence is returned from the phase's
                             // messages, and msgTypes is filled as an out value for the
                             // termination check below.
                             List<QIMsg> SequnceMsgs = ObjComm.objhelper.GetQImsgSequencefromList(ptxEphseControl.qIMsgs, IllegalPacketSequence, out msgTypes, attempt);

                            qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            // Reset to null so a step 4 from an earlier occurrence is not added
                            // again for this one.
                            qITest4 = null;
                            
                            // A null list fails this comparison through the null-conditional and
                            // lands in the failure branch, as does a list of any length other than
                            // three.
                            if (SequnceMsgs?.Count == IllegalPacketSequence.Count)
                            {
                                if (SequnceMsgs[0].msgType == MsgType.ReceivedPower)
                                {
                                    // First Packet has to RP/0
                                    QIMsgElement rpMsgElement = ObjComm.objhelper.GetQIdecodedElement(SequnceMsgs[0].iMsgElements, MsgDecodedEnum.RP);

                                    // The ReceivedPower packet must carry ParamValue 0. Any other
                                    // value puts its decoded value into the text; a DecodedVal of
                                    // 5 reads "Tester sent RP/5 in the sequence, at ...".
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

                                // This check runs after the RP check and sets the final result and
                                // description of step 3.
                                if (msgTypes.Count > 1)
                                {
                                    // Sequence has to terminate immediately after the PROP packet
                                    qITest3.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                    qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                }
                                else
                                {
                                    qITest3.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                    qITest3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP at " + ModuleHelper.FormatTime(SequnceMsgs.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest3, SequnceMsgs.First().GlobalPktIndex, SequnceMsgs.First().dStartTime, SequnceMsgs.First().dStopTime);
                                }

                                // keyPacket is the first PROP in the sequence, and the response is
                                // searched for from it in the phase's full message list.
                                QIMsg keyPacket = SequnceMsgs.Find(x => x.msgType == MsgType.PROP);
                                if (keyPacket != null)
                                {
                                    QIMsg PROP_Response = ObjComm.objhelper.GetQImessageResponse(ptxEphseControl.qIMsgs, keyPacket, MsgDecodedEnum.REN);

                                    qITest4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x58 Packet", 4);
                                    if (PROP_Response != null)
                                    {
                                        // ACK_0 or ACK_NGCY passes, and NAK_0 or
                                        // Proprietary_Specific_NAK records eNONE. Any other type
                                        // keeps the result step 4 was created with, though the
                                        // description still names it.
                                        if(PROP_Response.msgType == MsgType.ACK_0 || PROP_Response.msgType == MsgType.ACK_NGCY)
                                            qITest4.UpdateTestResult(AppFrameWork.TestResult.PASS);
                                        else if(PROP_Response.msgType == MsgType.NAK_0 || PROP_Response.msgType == MsgType.Proprietary_Specific_NAK)
                                            qITest4.UpdateTestResult(AppFrameWork.TestResult.eNONE);
                                        qITest4.UpdateTestDesc("BSUT generated " + PROP_Response.msgType.ToString() + " response for PROP packet at " + ModuleHelper.FormatTime(PROP_Response.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest4, PROP_Response.GlobalPktIndex, PROP_Response.dStartTime, PROP_Response.dStopTime);
                                    }
                                    else
                                    {
                                        // When no reply is found, step 4 fails with the timing of
                                        // the PROP packet itself, since there is no response
                                        // packet to time.
                                        qITest4.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                        qITest4.UpdateTestDesc("No Response is observed for PROP packet at " + ModuleHelper.FormatTime(keyPacket.dStartTime));
                                    }
                                    
                                }

                            }

                            else
                            {
                                qITest3.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                                // The occurrence number is one-based in the text, so attempt 0
                                // reads "... for 1 time.".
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
                        // Without a PROP packet the sequence loop is skipped, so steps 3 and 4 are
                        // never added.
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
                // The exception is logged with the test id; ValidateTest() still updates the case
                // result afterwards.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.On, this.testCase.TestId + "--> ValidateTest()" + ex);
            }


            return Terminate;
        }

        /// <summary>
        /// Builds the two status elements ExecuteTestcase waits on: ControlError numbered 1 and
        /// PROP numbered 2. Each element carries text for when the message was received and for
        /// when it was not.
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

			StatusMessageElement statusMsgElementMPP = new StatusMessageElement(MsgType.PROP, false, 2, MsgDecodedEnum.REN)
			{
				strReceivedExpData = "Tester sent Prop 0x58 data packet.",
				strNotreceivedExpData = "Tester yet to send Prop 0x58, please adjust the coil!"
			};
			temp.Add(statusMsgElementMPP);

			// The value 2 passed here equals the number of elements added above.
			var datarecvdMsg = new StatusMessage(temp, 2);
           
            return datarecvdMsg;
        }
    }
}
