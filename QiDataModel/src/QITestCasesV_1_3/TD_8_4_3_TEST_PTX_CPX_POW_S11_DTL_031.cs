/*
 * Runs a tester session with a proprietary packet payload, then checks the captured traffic for
 * four things: that the BSUT reached power transfer, that a Proprietary_0x78 packet was sent, that
 * it came after ReceivedPkt_05 and SignalStrength packets, and how the BSUT answered it.
 * ExecuteTestcase drives the session and appends the captured messages as a QIvalidationhelper to
 * qIvalidationhelpers. ValidateTest() later reads the first entry of that list and writes
 * sub-results into testCase.TestResultObject. The two must run in that order, because an empty
 * capture list makes validation record a FAIL. AddStatusMsgs supplies the packet list that the
 * capture step waits on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// ExecuteTestcase and ValidateTest share state only through the captures in
    /// qIvalidationhelpers and the result object reached through testCase.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_031 : iTestCase
    {
        /// <summary>
        /// Comm object used for every session step and, through objhelper, for all packet searches
        /// during validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Holds TestId and TestResultObject; it must be set before ExecuteTestcase or ValidateTest
        /// runs, since both dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One capture is appended per selected run of ExecuteTestcase, but validation reads only
        /// index 0, so a later run's capture is not checked.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {
            get
            {
                return this.testObj;
            }

            set
            {
                this.testObj = value;
            }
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
            get
            {
                return _qivalidation;
            }

            set
            {
                _qivalidation = value;
            }
        }

        /// <summary>
        /// Starts with an empty capture list so that ValidateTest can detect that no capture has
        /// been made yet.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_031()
        {
            ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            qIvalidationhelpers = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// This function executes test the test case steps
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            // Start_Service and Stop_Service bracket the run for this TestId, and Stop_Service is
            // reached whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId);
            // An unselected case skips the session entirely and leaves qIvalidationhelpers empty.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> PROP = new List<Byte>();
                // Payload bytes come from the Illegal_PROP_7 entry; the empty list created on the
                // line above is replaced, not filled.
                PROP = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PROP_7);
                CoilType coil = CoilType.COIL_ID_6;
                // Starts the V_1_3 session on COIL_ID_6, with the payload bytes placed in
                // PROP_SECTION.
                ObjComm.StartTestCase_V_1_3(3, coil, SectionID.PROP_SECTION, true, true, PROP, false);
                // The operator prompts follow the session start: place a coil, wait 500, then
                // remove the coil.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.COIL_ID_1);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, coil);
                // Waits on the packets described by AddStatusMsgs, passing the _2_MinutesDelay
                // timing parameter; the messages fetched afterwards form the capture.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is tagged with ComplianceSubtestEnum.NONE and with the coil used for
                // the session.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retStatus;
        }
        /// <summary>
        /// Validates the Test case
        /// </summary>
        public bool ValidateTest()
        {
            bool retStatus = false;

            // In manual mode nothing is written to the result object and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is checked; the overload below adds its sub-results
                    // to TestResultObject.
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list, such as the one left when the case was not selected during
                    // ExecuteTestcase, fails the whole case with a hint to re-run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return retStatus;
        }
        /// <summary>
        /// Checks run as a chain: power transfer phase, then a Proprietary_0x78 packet in that
        /// phase, then four searches for the RP/CE/PROP sequence, each followed by a response
        /// check. A failed step adds its FAIL sub-result and skips every step after it. When all
        /// steps are reached, qITest receives the power and packet results, four sequence results
        /// and up to four response results. Any exception is logged and ends the chain, and
        /// sub-results already added stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retStatus = false;
            try
            {
                // Declaration
                QITestResult qITPower;
                QITestResult qITPropPkt;
                QITestResult qISequencePkt;
                QITestResult qIResponsePkt;
                QIPhaseControl objPower;
                QIMsg objPOWERPacket;
                List<MsgType> msglist;
                List<MsgType> message;
                int j;
                List<QIMsg> msgSequence;
                QIMsg qIMsgPROP;
                QIMsg objqimessageResponse;
                //Initialisation
                qITPower = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                qITPropPkt = new QITestResult("TD_8_4_3 : Verify Proprietary 0x78 Packet", 2);
                // The sequence and response results built here are replaced inside the loop before
                // they are used.
                qISequencePkt = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                qIResponsePkt = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x78 Packet", 4);
                // A null phase from this lookup is reported as the BSUT not entering Power
                // Transfer Phase.
                objPower = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
                if (objPower != null)
                {
                    qITPower.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITPower);
                    // Any Proprietary_0x78 packet that GetExpectedPacketfromPhase returns from the
                    // power phase passes this step, and its start time is quoted.
                    objPOWERPacket = ObjComm.objhelper.GetExpectedPacketfromPhase(objPower, MsgType.Proprietary_0x78);
                    if (objPOWERPacket != null)
                    {
                        qITPropPkt.UpdateTestResult(TestResult.PASS);
                        qITPropPkt.UpdateTestDesc("Tester sent Proprietary packet at " + ModuleHelper.FormatTime(objPOWERPacket.dStartTime, Units.MILLISECOND));
                        // Links the sub-result to the packet's global index and its start and stop
                        // times.
                        ModuleHelper.Map_TestResult_Index_Timing(qITPropPkt, objPOWERPacket.GlobalPktIndex, objPOWERPacket.dStartTime, objPOWERPacket.dStopTime);
                        qITest.AddTest(qITPropPkt);
                        // The expected order is ReceivedPkt_05, SignalStrength, Proprietary_0x78,
                        // which matches the "RP/0 CE PROP" wording in the descriptions.
                        msglist = new List<MsgType>() { MsgType.ReceivedPkt_05, MsgType.SignalStrength, MsgType.Proprietary_0x78 };
                        message = null;
                        // Runs four passes, j = 0 to 3; j is the last argument to the sequence
                        // search, and j + 1 names the pass in the failure text.
                        for (j = 0; j < 4; j++)
                        {
                            // message receives an out list from the search, and the sequence
                            // verdict below depends on its size.
                            msgSequence = ObjComm.objhelper.GetQImsgSequencefromList(objPower.qIMsgs, msglist, out message, j);
                            qISequencePkt = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                            // Reset to null so that this pass adds a response result only when a
                            // PROP packet was found in its sequence.
                            qIResponsePkt = null;
                            // A null sequence compares unequal through ?. and falls to the FAIL
                            // branch, and so does any length other than three.
                            if (msgSequence?.Count == msglist.Count)
                            {
                                if (msgSequence[0].msgType == MsgType.ReceivedPkt_05)
                                {
                                    // The RP/0 check reads the RP_SignalStrength element of the
                                    // first packet: 0 passes and maps timing, while any other
                                    // value fails and quotes DecodedVal.
                                    QIMsgElement qIMsgElement = ObjComm.objhelper.GetQIdecodedElement(msgSequence[0].iMsgElements, MsgDecodedEnum.RP_SignalStrength);
                                    if (qIMsgElement.ParamValue == 0)
                                    {
                                        qISequencePkt.UpdateTestResult(TestResult.PASS);
                                        qISequencePkt.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(msgSequence.First().dStartTime, Units.MILLISECOND));
                                        ModuleHelper.Map_TestResult_Index_Timing(qISequencePkt, msgSequence.First().GlobalPktIndex, msgSequence.First().dStartTime, msgSequence.First().dStopTime);
                                    }
                                    else
                                    {
                                        qISequencePkt.UpdateTestResult(TestResult.FAIL);
                                        qISequencePkt.UpdateTestDesc("Tester sent RP/" + qIMsgElement.DecodedVal + " in the sequence, at " + ModuleHelper.FormatTime(msgSequence.First().dStartTime, Units.MILLISECOND));
                                    }
                                }
                                // A second verdict comes from the out list: more than one entry
                                // fails and zero or one passes, and this updates the result and
                                // description again after the RP/0 check above.
                                if (message.Count > 1)
                                {
                                    qISequencePkt.UpdateTestResult(TestResult.FAIL);
                                    qISequencePkt.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                }
                                else
                                {
                                    qISequencePkt.UpdateTestResult(TestResult.PASS);
                                    qISequencePkt.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP at " + ModuleHelper.FormatTime(msgSequence.First().dStartTime, Units.MILLISECOND));
                                    ModuleHelper.Map_TestResult_Index_Timing(qISequencePkt, msgSequence.First().GlobalPktIndex, msgSequence.First().dStartTime, msgSequence.First().dStopTime);
                                }

                                // The PROP packet is taken from this pass's sequence, not from
                                // objPOWERPacket, so the response check belongs to this
                                // occurrence.
                                qIMsgPROP = msgSequence.Find(x => x.msgType == MsgType.Proprietary_0x78);
                                if (qIMsgPROP != null)
                                {
                                    // Searches the power-phase messages for the BSUT reply to that
                                    // PROP packet, keyed on PacketErrorResponseCode.
                                    objqimessageResponse = ObjComm.objhelper.GetQImessageResponse(objPower.qIMsgs, qIMsgPROP, MsgDecodedEnum.PacketErrorResponseCode);
                                    qIResponsePkt = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x78 Packet", 4);
                                    if (objqimessageResponse != null)
                                    {
                                        // ACK or P_SPECIFIC_ACK passes, and NAK or P_SPECIFIC_NAK
                                        // is DONTCARE; any other reply type sets no result here
                                        // but still gets the description and timing below.
                                        if (objqimessageResponse.msgType == MsgType.ACK || objqimessageResponse.msgType == MsgType.P_SPECIFIC_ACK)
                                            qIResponsePkt.UpdateTestResult(TestResult.PASS);
                                        else if (objqimessageResponse.msgType == MsgType.NAK || objqimessageResponse.msgType == MsgType.P_SPECIFIC_NAK)
                                            qIResponsePkt.UpdateTestResult(TestResult.DONTCARE);
                                        qIResponsePkt.UpdateTestDesc("BSUT generated " + objqimessageResponse.msgType.ToString() + " response for PROP packet at " + ModuleHelper.FormatTime(objqimessageResponse.dStartTime, Units.MILLISECOND));
                                        ModuleHelper.Map_TestResult_Index_Timing(qIResponsePkt, objqimessageResponse.GlobalPktIndex, objqimessageResponse.dStartTime, objqimessageResponse.dStopTime);
                                    }
                                    else
                                    {
                                        // No reply fails, and the time quoted is the PROP
                                        // packet's, since there is no response packet to time.
                                        qIResponsePkt.UpdateTestResult(TestResult.FAIL);
                                        qIResponsePkt.UpdateTestDesc("No Response is observed for PROP packet at " + ModuleHelper.FormatTime(qIMsgPROP.dStartTime, Units.MILLISECOND));
                                    }
                                }
                            }
                            else
                            {
                                qISequencePkt.UpdateTestResult(TestResult.FAIL);
                                // The count starts at one, so the pass with j = 2 reports "for 3
                                // time."
                                qISequencePkt.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for " + (j + 1) + " time.");
                            }
                            // The sequence result is added on every pass, so four sequence entries
                            // appear once the loop is entered.
                            qITest.AddTest(qISequencePkt);
                            // qIResponsePkt is only added when a response check was made for this
                            // occurrence.
                            if (qIResponsePkt != null)
                                qITest.AddTest(qIResponsePkt);
                        }
                    }
                    else
                    {
                        // Without this packet, neither the sequence loop nor any response check
                        // runs.
                        qITPropPkt.UpdateTestResult(TestResult.FAIL);
                        qITPropPkt.UpdateTestDesc("Tester failed to send PROP packet.");
                        qITest.AddTest(qITPropPkt);
                    }
                }
                else
                {
                    qITPower.UpdateTestResult(TestResult.FAIL);
                    qITPower.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qITPower);
                }
            }
            catch (Exception ex)
            {
                // The log entry carries TestId, and the method still returns retStatus.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retStatus;
        }
        /// <summary>
        /// Add the status messages to a collection name "Statusmessage"
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the StatusMessage that ExecuteTestcase passes to waitforvalidMsgs.
            List<StatusMessageElement> lstStatusmessages = new List<StatusMessageElement>();
            // SignalStrength is listed first and Proprietary_0x78 second; each has one text for
            // when it is received and one asking to adjust the coil when it is not.
            lstStatusmessages.Add(new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.PacketErrorResponseCode)
            {
                strReceivedExpData = "Tester establishes Communication with BSUT."
                , strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
            });

            lstStatusmessages.Add(new StatusMessageElement(MsgType.Proprietary_0x78, false, 2, MsgDecodedEnum.PacketErrorResponseCode)
            {
                strReceivedExpData = "Tester sent Prop 0x78 data packet."
                , strNotreceivedExpData = "Tester yet to send Prop 0x78, please adjust the coil!"
            });
            return new StatusMessage(lstStatusmessages, 2);
        }
    }
}
