/*
 * Runs and grades one test in which the tester injects Proprietary_0x38 packets during power
 * transfer, and grades the base station's responses. ExecuteTestcase wraps the run in
 * Start_Service and Stop_Service. When the test is selected, it applies the mask events decoded
 * from Illegal_PROP_3, starts a normal-coil run, prompts the user and waits for the messages
 * listed by AddStatusMsgs. It then stores the capture as a QIvalidationhelper. ValidateTest must
 * run afterwards: it reads that stored helper and adds sub-results for the power transfer phase,
 * the 0x38 packet, up to four RP, RX_SINV, 0x38 sequences and the response to each.
 */
using System;
using System.Collections.Generic;
using QiDataModel.QITestCases;
using System.Windows;
using AppFrameWork;
using System.Linq;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Implements iTestCase. The helper list is the only state passed from execution to validation.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_027 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one helper for each selected run; ValidateTest reads only element
        /// 0.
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

        /// <summary>
        /// Gets the communication object with GetTesterCommCfgObject(false) and starts with an
        /// empty helper list, so ValidateTest sees Count 0 until a selected run has finished.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_027()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // The service is started before the selection check and stopped after it, so an
            // unselected test still opens and closes the service but captures nothing.
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> iMaskEvents = new List<byte>();

                //Use this location to enable masking and to Generate Bit Error

                iMaskEvents = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PROP_3);

                CoilType iTestCoilType = CoilType.NORMAL;

                // Starts the V1.3 run on a normal coil, passing the mask events decoded from
                // Illegal_PROP_3.
                ObjComm.StartTestCase_V_1_3(3, iTestCoilType, SectionID.SystemModelParam_BaseReferenceDesign, true, true, iMaskEvents);

                // The user is first prompted with the error coil; after WaitFor(500) they are
                // asked to validate the base station on the normal coil. The two prompts run in
                // this order.
                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.ERROR_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VALIDATE_BSUT, iTestCoilType);


                // Waits for the status messages from AddStatusMsgs, bounded by the two-minute
                // timing parameter. It then stores the updated messages as a helper tagged with no
                // compliance subtest.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, iTestCoilType));
            }

            ObjComm.Stop_Service(testCase.TestId, null, false);
            return bRes;
        }


        public bool ValidateTest()
        {
            bool ret = false;

            // In manual mode nothing is graded: the result object is left unchanged and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ret = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the detailed checks have added their sub-results, the object's current
                    // TestResult is passed back into UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no captured helper, the whole test fails with a setup hint, and the
                    // detailed checks are not run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return ret;
        }


        /// <summary>
        /// Builds sub-results under qITest. Each check runs only if the one before it passed, so a
        /// missing phase gives a single failing sub-result 1, and a missing 0x38 packet gives only
        /// sub-results 1 and 2.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            try
            {
                // The sub-results 3 and 4 created here are replaced inside the loop; only 1 and 2
                // are used as built.
                QITestResult subElement1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult subElement2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0x38 Packet", 2);
                QITestResult subElement3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet 0x38 sequence", 3);
                QITestResult subElement4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x38 Packet", 4);

                /************************Validation subElement1 in (Transmit) Phase*******************************/
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Transmit, 0, 0, MsgType.ControlError);
                // Looks for a Transmit phase through GetExpectedQIphase, with ControlError as the
                // message type argument. A null result fails sub-result 1.
                if (qIPhaseControl != null)
                {
                    subElement1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(subElement1);

                    // Takes the first Proprietary_0x38 packet in that phase; its time and packet
                    // index are mapped onto sub-result 2.
                    QIMsg qi_prop_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Proprietary_0x38, 1);

                    if (qi_prop_packet != null)
                    {
                        subElement2.UpdateTestResult(TestResult.PASS);
                        subElement2.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(qi_prop_packet.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(subElement2, qi_prop_packet.GlobalPktIndex, qi_prop_packet.dStartTime, qi_prop_packet.dStopTime);
                        qITest.AddTest(subElement2);

                        // The expected order is the power signal carrying RP, then RX_SINV, then
                        // the 0x38 packet. The texts call this RP/0 CE PROP.
                        List<MsgType> sequence_to_compare = new List<MsgType>() { MsgType.TX_Power_Signal_0xFA11, MsgType.RX_SINV, MsgType.Proprietary_0x38 };
                        List<MsgType> sequencelist_insequencefound = null;
                        List<QIMsg> sequence_found;
                        // Each of the four passes asks GetQImsgSequencefromList for the occurrence
                        // at that index and gets fresh sub-results 3 and 4. Up to eight more
                        // entries can therefore follow sub-results 1 and 2.
                        for (int index = 0; index < 4; index++)
                        {
                            sequence_found = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl.qIMsgs, sequence_to_compare, out sequencelist_insequencefound, index);
                            subElement3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet 0x38 sequence", 3);
                            subElement4 = null;
                            // The null-conditional makes a missing sequence compare as null, which
                            // never equals 3. A null result and a partial match both go to the
                            // failure branch.
                            if (sequence_found?.Count == sequence_to_compare.Count)
                            {
                                if (sequence_found[0].msgType == MsgType.TX_Power_Signal_0xFA11)
                                {
                                    QIMsgElement req = ObjComm.objhelper.GetQIdecodedElement(sequence_found[0].iMsgElements, MsgDecodedEnum.RP);
                                    // An RP ParamValue of 0 passes; any other value fails, with
                                    // the decoded value in the text.
                                    if (req.ParamValue == 0)
                                    {
                                        subElement3.UpdateTestResult(TestResult.PASS);
                                        subElement3.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(sequence_found.First().dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(subElement3, sequence_found.First().GlobalPktIndex, sequence_found.First().dStartTime, sequence_found.First().dStopTime);
                                    }
                                    else
                                    {
                                        subElement3.UpdateTestResult(TestResult.FAIL);
                                        subElement3.UpdateTestDesc("Tester sent RP/" + req.DecodedVal.ToString() + " in the sequence, at " + ModuleHelper.FormatTime(sequence_found.First().dStartTime));

                                    }

                                }

                                // The out list is checked next: more than one entry fails
                                // sub-result 3, otherwise it passes. This update follows the RP
                                // update on the same sub-result.
                                if (sequencelist_insequencefound.Count > 1)
                                {
                                    subElement3.UpdateTestResult(TestResult.FAIL);
                                    subElement3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                }
                                else
                                {
                                    subElement3.UpdateTestResult(TestResult.PASS);
                                    subElement3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP at " + ModuleHelper.FormatTime(sequence_found.First().dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(subElement3, sequence_found.First().GlobalPktIndex, sequence_found.First().dStartTime, sequence_found.First().dStopTime);
                                }

                                // A response is looked up, and sub-result 4 created, only when the
                                // 0x38 packet is in the found sequence; otherwise subElement4
                                // stays null for this pass.
                                QIMsg msg = sequence_found.Find(x => x.msgType == MsgType.Proprietary_0x38);
                                if (msg != null)
                                {
                                    QIMsg ReceivedPacketResponse = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, msg);
                                    subElement4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x38 Packet", 4);
                                    if (ReceivedPacketResponse != null)
                                    {
                                        // ACK or RX_BAD_FSK passes, and NAK or
                                        // RX_BAD_LINK_POINTER_PARITY passes with a warning. Any
                                        // other response type gets no result update here but still
                                        // gets the description and timing.
                                        if ((ReceivedPacketResponse.msgType == MsgType.ACK) || (ReceivedPacketResponse.msgType == MsgType.RX_BAD_FSK))
                                            subElement4.UpdateTestResult(TestResult.PASS);
                                        else if ((ReceivedPacketResponse.msgType == MsgType.NAK) || (ReceivedPacketResponse.msgType == MsgType.RX_BAD_LINK_POINTER_PARITY))
                                            subElement4.UpdateTestResult(TestResult.PASS_WITH_WARNING);
                                        subElement4.UpdateTestDesc("BSUT generated " + ReceivedPacketResponse.msgType.ToString() + " response for PROP packet at " + ModuleHelper.FormatTime(ReceivedPacketResponse.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(subElement4, ReceivedPacketResponse.GlobalPktIndex, ReceivedPacketResponse.dStartTime, ReceivedPacketResponse.dStopTime);

                                    }
                                    else
                                    {
                                        // A null response fails sub-result 4. The time reported is
                                        // the 0x38 packet's start, since there is no response
                                        // time.
                                        subElement4.UpdateTestResult(TestResult.FAIL);
                                        subElement4.UpdateTestDesc("No Response is observed for PROP packet at " + ModuleHelper.FormatTime(msg.dStartTime));
                                    }

                                }
                            }
                            else
                            {
                                subElement3.UpdateTestResult(TestResult.FAIL);
                                // The count in the text is one-based: index 0 reports "for 1 time"
                                // and index 3 reports "for 4 time".
                                subElement3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for " + (index + 1) + " time.");
                            }
                            // subElement4 is only added when a response check was made for this
                            // occurrence.
                            qITest.AddTest(subElement3);
                            if (subElement4 != null)
                                qITest.AddTest(subElement4);
                        }

                    }
                    else
                    {
                        subElement2.UpdateTestResult(TestResult.FAIL);
                        subElement2.UpdateTestDesc("Tester failed to send PROP packet.");
                        qITest.AddTest(subElement2);
                    }
                }
                else
                {
                    subElement1.UpdateTestResult(TestResult.FAIL);
                    subElement1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(subElement1);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends validation. Sub-results already added stay in qITest, and the
                // exception text is logged under the test id.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BASIC_LOGS, testCase.TestId + "--> ValidateTest()" + ex?.ToString());
            }
            return ret;
        }


        /// <summary>
        /// Builds the two elements that waitforvalidMsgs watches for: RX_Identification numbered 1
        /// and Proprietary_0x38 numbered 2. Each has a text for received and for not yet received,
        /// and both are wrapped in a StatusMessage with the value 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgs = new List<StatusMessageElement>();

            StatusMessageElement SME1 = new StatusMessageElement(MsgType.RX_Identification, false, 1, MsgDecodedEnum.ALL);
            SME1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            SME1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgs.Add(SME1);

            StatusMessageElement SME2 = new StatusMessageElement(MsgType.Proprietary_0x38, false, 2, MsgDecodedEnum.ALL);
            SME2.strReceivedExpData = "Tester sent Prop 0x38 data packet.";
            SME2.strNotreceivedExpData = "Tester yet to send Prop 0x38, please adjust the coil!";
            statusMsgs.Add(SME2);

            StatusMessage statusMessage = new StatusMessage(statusMsgs, 2);

            return statusMessage;
        }
    }
}
