/*
 * Executes and grades one test in which the tester inserts Proprietary_0x48 packets into power
 * transfer, checking both the inserted sequence and the base station's reply. ExecuteTestcase
 * opens the service, and only for a selected test does it mask events from Illegal_PROP_4, run the
 * normal-coil prompts and wait for the messages from AddStatusMsgs. It stores the result as a
 * QIvalidationhelper before closing the service. ValidateTest depends on that stored helper and
 * must follow the run. It adds sub-results for the Transmit phase, the 0x48 packet, and four
 * searched occurrences of the RP, RX_SINV, 0x48 sequence with their responses.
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
    /// Implements iTestCase. Execution and validation share state only through the helper list.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_028 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run appends one helper; validation uses only index 0.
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
        /// Takes the shared communication object from GetTesterCommCfgObject(false) and an empty
        /// helper list, so validation sees Count 0 until a selected run completes.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_028()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);

            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRes = false;
            // Start_Service runs before the selection check and Stop_Service after it, so an
            // unselected test opens and closes the service without capturing.
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> iMaskEvents = new List<byte>();

                //Use this location to enable masking and to Generate Bit Error

                iMaskEvents = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PROP_4);

                CoilType iTestCoilType = CoilType.NORMAL;

                // Begins the V1.3 run on a normal coil with the mask list decoded from
                // Illegal_PROP_4.
                ObjComm.StartTestCase_V_1_3(3, iTestCoilType, SectionID.SystemModelParam_BaseReferenceDesign, true, true, iMaskEvents);

                // The error-coil prompt comes first; after WaitFor(500) the user validates the
                // base station on the normal coil.
                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.ERROR_COIL);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VALIDATE_BSUT, iTestCoilType);

                // Waits, bounded by the two-minute timing parameter, for the elements built by
                // AddStatusMsgs. It then wraps the updated messages in a helper with no compliance
                // subtest.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, iTestCoilType));

            }

            ObjComm.Stop_Service(testCase.TestId, null, false);

            return bRes;
        }


        public bool ValidateTest()
        {
            bool ret = false;

            // Manual mode skips grading: the result object is untouched and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ret = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Once sub-results are added, the current TestResult is passed back into
                    // UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No helper means nothing was captured, so the test is failed with a setup
                    // hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return ret;
        }

        /// <summary>
        /// Each level is checked only after the one before it passed: no phase gives just
        /// sub-result 1, and no 0x48 packet gives just sub-results 1 and 2.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            try
            {
                QITestResult subElement1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult subElement2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0x48 Packet", 2);
                // Sub-results 3 and 4 built here are replaced in every loop pass.
                QITestResult subElement3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult subElement4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x48 Packet", 4);

                /************************Validation subElement1 in (Transmit) Phase*******************************/
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Transmit, 0, 0, MsgType.ControlError);
                if (qIPhaseControl != null)
                {
                    subElement1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(subElement1);

                    // The first Proprietary_0x48 packet in the phase supplies the time and packet
                    // index for sub-result 2.
                    QIMsg qi_prop_packet = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControl, MsgType.Proprietary_0x48, 1);

                    if (qi_prop_packet != null)
                    {
                        subElement2.UpdateTestResult(TestResult.PASS);
                        subElement2.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(qi_prop_packet.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(subElement2, qi_prop_packet.GlobalPktIndex, qi_prop_packet.dStartTime, qi_prop_packet.dStopTime);
                        qITest.AddTest(subElement2);

                        // The order sought is the RP power signal, then RX_SINV, then 0x48,
                        // written in the texts as RP/0 CE PROP.
                        List<MsgType> sequence_to_compare = new List<MsgType>() { MsgType.TX_Power_Signal_0xFA11, MsgType.RX_SINV, MsgType.Proprietary_0x48 };
                        List<MsgType> sequencelist_insequencefound = null;
                        List<QIMsg> sequence_found;
                        // Indices 0 to 3 are passed to GetQImsgSequencefromList, one occurrence
                        // per pass. Each pass adds its own sub-result 3 and possibly 4, up to
                        // eight entries in total.
                        for (int index = 0; index < 4; index++)
                        {
                            sequence_found = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseControl.qIMsgs, sequence_to_compare, out sequencelist_insequencefound, index);
                            subElement3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            subElement4 = null;
                            // A null sequence makes the left side null, which never equals 3, so a
                            // null result and fewer than three matches both fail.
                            if (sequence_found?.Count == sequence_to_compare.Count)
                            {
                                if (sequence_found[0].msgType == MsgType.TX_Power_Signal_0xFA11)
                                {
                                    QIMsgElement req = ObjComm.objhelper.GetQIdecodedElement(sequence_found[0].iMsgElements, MsgDecodedEnum.RP);
                                    // RP ParamValue 0 passes; otherwise the decoded RP value is
                                    // reported as a failure.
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

                                // A second update on sub-result 3 follows: the out list failing
                                // with more than one entry, or passing otherwise.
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

                                // A response is looked up only if the 0x48 packet is among the
                                // found messages; without it, no sub-result 4 is made for this
                                // pass.
                                QIMsg msg = sequence_found.Find(x => x.msgType == MsgType.Proprietary_0x48);
                                if (msg != null)
                                {
                                    QIMsg ReceivedPacketResponse = ObjComm.objhelper.GetQImessageResponse(qIPhaseControl.qIMsgs, msg);
                                    subElement4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x48 Packet", 4);

                                    if (ReceivedPacketResponse != null)
                                    {
                                        // ACK or RX_BAD_FSK gives PASS, and NAK or
                                        // RX_BAD_LINK_POINTER_PARITY gives PASS_WITH_WARNING.
                                        // Other types set only the description and timing.
                                        if ((ReceivedPacketResponse.msgType == MsgType.ACK) || (ReceivedPacketResponse.msgType == MsgType.RX_BAD_FSK))
                                            subElement4.UpdateTestResult(TestResult.PASS);
                                        else if ((ReceivedPacketResponse.msgType == MsgType.NAK) || (ReceivedPacketResponse.msgType == MsgType.RX_BAD_LINK_POINTER_PARITY))
                                            subElement4.UpdateTestResult(TestResult.PASS_WITH_WARNING);
                                        subElement4.UpdateTestDesc("BSUT generated " + ReceivedPacketResponse.msgType.ToString() + " response for PROP packet at " + ModuleHelper.FormatTime(ReceivedPacketResponse.dStartTime));
                                        ModuleHelper.Map_TestResult_Index_Timing(subElement4, ReceivedPacketResponse.GlobalPktIndex, ReceivedPacketResponse.dStartTime, ReceivedPacketResponse.dStopTime);
                                    }
                                    else
                                    {
                                        // With no response, the failure is timed at the 0x48
                                        // packet's start.
                                        subElement4.UpdateTestResult(TestResult.FAIL);
                                        subElement4.UpdateTestDesc("No Response is observed for PROP packet at " + ModuleHelper.FormatTime(msg.dStartTime));
                                    }
                                }

                            }
                            else
                            {
                                subElement3.UpdateTestResult(TestResult.FAIL);
                                // The pass number is shown one-based, so index 2 reads "for 3
                                // time".
                                subElement3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for " + (index + 1) + " time.");
                            }
                            qITest.AddTest(subElement3);
                            // subElement4 is only added when a response check was made for this
                            // occurrence.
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
                // Exceptions stop validation. Sub-results added so far remain, and the exception
                // is logged with the test id.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BASIC_LOGS, testCase.TestId + "--> ValidateTest()" + ex?.ToString());
            }
            return ret;
        }


        /// <summary>
        /// Lists what waitforvalidMsgs waits for: RX_Identification numbered 1 and Proprietary_0x48
        /// numbered 2. Each carries received and not-yet-received texts, and both are wrapped in a
        /// StatusMessage with the value 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgs = new List<StatusMessageElement>();

            StatusMessageElement SME1 = new StatusMessageElement(MsgType.RX_Identification, false, 1, MsgDecodedEnum.ALL);
            SME1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            SME1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgs.Add(SME1);

            StatusMessageElement SME2 = new StatusMessageElement(MsgType.Proprietary_0x48, false, 2, MsgDecodedEnum.ALL);
            SME2.strReceivedExpData = "Tester sent Prop 0x48 data packet.";
            SME2.strNotreceivedExpData = "Tester yet to send Prop 0x48, please adjust the coil!";
            statusMsgs.Add(SME2);

            StatusMessage statusMessage = new StatusMessage(statusMsgs,2);

            return statusMessage;
        }
    }
}
