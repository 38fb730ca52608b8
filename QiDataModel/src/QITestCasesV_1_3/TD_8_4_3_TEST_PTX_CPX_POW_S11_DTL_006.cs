/*
 * Runs a test case in which the tester injects an ADC/prop packet carrying a value the BSUT does
 * not support, then checks the captured traffic for how the BSUT answers. ExecuteTestcase picks
 * the first unsupported value, builds the injected bytes, prompts the coil swap, waits for the
 * expected messages and stores the capture as a QIvalidationhelper. ValidateTest later reads that
 * capture and the same unSupportedADCProp list, so both must run on one instance, execution first.
 * Validation walks from the power transfer phase to the first ADC/prop packet, then through four
 * repeats of the received power, control error, ADC/prop sequence, checking the BSUT reply after
 * each.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_006 : QITestCases.iTestCase
    {
        /// <summary>
        /// Tester connection taken in the constructor; every execution and validation step goes
        /// through it and its objhelper.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures stored by ExecuteTestcase; ValidateTest reads only the first entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Its first entry is both the value injected by ExecuteTestcase and the value ValidateTest
        /// expects to find in each sequence, so validation depends on execution having filled it on
        /// this same instance.
        /// </summary>
        private List<byte> unSupportedADCProp = new List<byte>();

        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// The helper list starts empty, so ValidateTest sees a count of zero until execution
        /// stores a capture.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_006()
        {
            m_ObjComm = (QI_TesterCommCfg.GetTesterCommCfgObject(false));
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// All work sits between Start_Service and Stop_Service for this test id; when the case is
        /// not selected only the start and stop happen and no capture is stored.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool res = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Asks the helper which ADC/prop values fall outside QIHelper.supportedADCProps;
                // an empty result means there is nothing unsupported to inject.
                unSupportedADCProp = ObjComm.objhelper.getUnsupportedADCPropPacketList(QIHelper.supportedADCProps);
                if (unSupportedADCProp.Count > 0)
                {
                    List<byte> dataPosition = new List<byte>() { 0x25 };//ADC/Prop packet
                                                                         //insert unsupported ADC/prop packet into COM
                    byte next;
                    // Moves the first unsupported value into the upper five bits with the low
                    // three bits zero, e.g. value 5 gives 5 << 3 = 40 (0x28); the byte cast drops
                    // bits above the eighth, so values of 32 or more lose their high bits.
                    next = (byte)((unSupportedADCProp.First()) << 3 | 0b000);
                    // The injected bytes are 0x25, the shifted value, then the data from
                    // getrandomData(1), appended in that order.
                    var data = ObjComm.objhelper.getrandomData(1);
                    dataPosition.Add(next);
                    dataPosition.AddRange(data);
                    var coilType = CoilType.PTx60Cf;
                    // Passes the built bytes and the chosen coil to StartTestCase_V_1_3 before the
                    // coil prompts below; the other arguments are fixed for this case.
                    ObjComm.StartTestCase_V_1_3(3, coilType, SectionID.SID_0x0A, true, true, dataPosition, false, -1, true, 0, false, false, -1);
                    // Asks for removal of the HPP test coil, pauses for 500, then asks for
                    // placement of the chosen coil.
                    ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.HPP_TestCoil, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Place, coilType, true, true);
                    // Waits on the expectations from AddStatusMsgs, bounded by the two-minute
                    // delay parameter; the captured messages are then stored with the coil type
                    // for ValidateTest.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
                }
                else
                {
                    // Writes PASS directly when every ADC/prop value is supported, since no
                    // unsupported packet can be sent; no capture is stored in this branch.
                    testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testObj.TestResultObject.UpdateTestDesc("BSUT supports all ADC/Prop packets");
                }
            }
            // Runs on every path, including when the case is not selected.
            ObjComm.Stop_Service(testCase.TestId);
            return res;
        }
        /// <summary>
        /// Evaluates only the first stored capture, and does nothing in manual mode.
        /// </summary>
        public bool ValidateTest()
        {
            bool res = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are added to the case's own result object, which the overload
                    // below fills in.
                    res = this.ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the result object's current TestResult back through UpdateTestResult
                    // after the sub-results were added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no stored capture there is nothing to check, so the case is marked
                    // NotCaptured.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NotCaptured);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return res;
        }

        /// <summary>
        /// Checks are nested: each later check runs only if the earlier one found its item, and a
        /// branch that stops adds a NotCaptured sub-result naming the step that was not found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool res = false;
            try
            {
                var qITest_phase = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                var qITest_AdcProp_Pkt = new QITestResult("TD_8_4_3 : Verify ADC/prop Packet", 2);
                // Both are replaced inside the loop on every one of its four passes, so the titles
                // set here are never added.
                var qITest_SeqPkt = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                var qITest_AdcProp_Resp = new QITestResult("TD_8_4_3 : Verify Response of ADC/prop Packet", 4);
                // First confirms that some power transfer phase holds an encoded ADC/prop message;
                // only then is the phase replaced below.
                var ptPT_phase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADC_Prop, msgDecodedEnum: MsgDecodedEnum.Encoded_Data);
                if (ptPT_phase != null)
                {
                    // Replaces the found phase with the one GetMaxPhaseMsgs returns for the same
                    // phase type and message; its messages feed every later lookup.
                    ptPT_phase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADC_Prop);
                    qITest_phase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest_phase);
                    // Takes an ADC/prop packet from that phase using the argument 1; its timing is
                    // reported as the point the tester sent the packet.
                    var ADC_EmbPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(ptPT_phase, MsgType.ADC_Prop, 1);
                    if (ADC_EmbPkt != null)
                    {
                        qITest_AdcProp_Pkt.UpdateTestResult(TestResult.PASS);
                        qITest_AdcProp_Pkt.UpdateTestDesc("Tester sent ADC/prop packet at " + ModuleHelper.FormatTime(ADC_EmbPkt.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_AdcProp_Pkt, ADC_EmbPkt.GlobalPktIndex, ADC_EmbPkt.dStartTime, ADC_EmbPkt.dStopTime);
                        qITest.AddTest(qITest_AdcProp_Pkt);

                        // Expected order of each injected sequence: received power, control error,
                        // then ADC/prop, so index 0 is RP and index 2 is ADC/prop in every full
                        // match.
                        var lstMsgs = new List<MsgType>() { MsgType.ReceivedPower, MsgType.ControlError, MsgType.ADC_Prop };
                        List<MsgType> missingPkts = null;
                        // Four passes, one per occurrence i of the sequence; each pass adds one
                        // sequence sub-result and one response sub-result, so a complete run adds
                        // eight after the phase and packet ones.
                        for(var i = 0; i < 4; i++)
                        {
                            // missingPkts is reassigned by every call and lists the expected types
                            // not found for occurrence i.
                            var matchingPkts = ObjComm.objhelper.GetQImsgSequencefromList(ptPT_phase.qIMsgs, lstMsgs, out missingPkts, i, true);
                            qITest_SeqPkt = new QITestResult("TD_8_4_3 : Verify "+ModuleHelper.nthDescription(i+1)+" Inserted Packet sequence", 3);
                            qITest_AdcProp_Resp = new QITestResult("TD_8_4_3 : Verify Response of "+ ModuleHelper.nthDescription(i + 1) + " ADC/prop Packet", 4);
                            // A null match list compares unequal here and falls to the not-matched
                            // branch, as does any match shorter than three packets.
                            if (matchingPkts?.Count == lstMsgs.Count)
                            {
                                //rp-0 check
                                if (matchingPkts[0].msgType == MsgType.ReceivedPower)
                                {
                                    // Decodes the received power value from the first packet and
                                    // points the sequence sub-result at that packet's index and
                                    // timing.
                                    QIMsgElement rp = ObjComm.objhelper.GetQIdecodedElement(matchingPkts[0].iMsgElements, MsgDecodedEnum.ReceivedPower);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_SeqPkt, matchingPkts[0].GlobalPktIndex, matchingPkts[0].dStartTime, matchingPkts[0].dStopTime);
                                    // Zero sets PASS; any other value sets NotCaptured and reports
                                    // the decoded value in the description.
                                    if (rp.ParamValue == 0) //RP must be zero
                                    {
                                        qITest_SeqPkt.UpdateTestResult(TestResult.PASS);
                                        qITest_SeqPkt.UpdateTestDesc("Tester sent RP/0 in the sequence, at " + ModuleHelper.FormatTime(matchingPkts.First().dStartTime, Units.MILLI_SEC));
                                    }
                                    else
                                    {
                                        qITest_SeqPkt.UpdateTestResult(TestResult.NotCaptured); //this should never be the case   
                                        qITest_SeqPkt.UpdateTestDesc("Tester sent RP/" + rp.DecodedVal + " in the sequence, at " + ModuleHelper.FormatTime(matchingPkts.First().dStartTime, Units.MILLI_SEC));
                                    }
                                }
                                if (matchingPkts[2].msgType == MsgType.ADC_Prop)
                                {
                                    QIMsgElement val = ObjComm.objhelper.GetQIdecodedElement(matchingPkts[2].iMsgElements, MsgDecodedEnum.ADC_Prop);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_SeqPkt, matchingPkts[2].GlobalPktIndex, matchingPkts[2].dStartTime, matchingPkts[2].dStopTime);
                                    // Compares the decoded ADC/prop value with the value injected
                                    // during execution; a null decode compares unequal and takes
                                    // the NotCaptured branch.
                                    if (val?.ParamValue == unSupportedADCProp.First())//ADC/Prop should match input
                                    {
                                        // A NotCaptured left by the RP check is kept; only
                                        // otherwise does this match raise the result to PASS.
                                        if (qITest_SeqPkt.TestResult != TestResult.NotCaptured)
                                            qITest_SeqPkt.UpdateTestResult(TestResult.PASS);
                                        qITest_SeqPkt.UpdateTestDesc("Tester sent ADC/prop in the sequence, at " + ModuleHelper.FormatTime(matchingPkts[2].dStartTime, Units.MILLI_SEC));
                                    }
                                    else
                                    {
                                        qITest_SeqPkt.UpdateTestResult(TestResult.NotCaptured); //this should never be the case    
                                        qITest_SeqPkt.UpdateTestDesc("Tester unable to send ADC/prop in the sequence, at " + ModuleHelper.FormatTime(matchingPkts[2].dStartTime, Units.MILLI_SEC));
                                    }
                                }
                                // This check runs last; it passes the sequence only when the RP
                                // and value checks above did not set NotCaptured.
                                if (missingPkts.Count > 1)
                                {
                                    // Two or more missing types override every earlier outcome;
                                    // exactly one missing type can still pass.
                                    qITest_SeqPkt.UpdateTestResult(TestResult.NotCaptured);
                                    qITest_SeqPkt.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/prop");
                                }
                                else if (qITest_SeqPkt.TestResult != TestResult.NotCaptured)
                                {
                                    qITest_SeqPkt.UpdateTestResult(TestResult.PASS);
                                    qITest_SeqPkt.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADC/prop at " + ModuleHelper.FormatTime(matchingPkts.First().dStartTime, Units.MILLI_SEC));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest_SeqPkt, matchingPkts.First().GlobalPktIndex, matchingPkts.First().dStartTime, matchingPkts.First().dStopTime);
                                }
                                // Looks up the ADC/prop packet in the match so its reply is
                                // checked even when the sequence sub-result did not pass.
                                var ADC_Pkt = matchingPkts.Find(x => x.msgType == MsgType.ADC_Prop);
                                if (ADC_Pkt != null)
                                {
                                    // Finds the BSUT message that answers the ADC/prop packet
                                    // within the same phase's messages.
                                    var pkt = ObjComm.objhelper.GetQImessageResponse(ptPT_phase.qIMsgs, ADC_Pkt, MsgDecodedEnum.Encoded_Data);

                                    if (pkt != null)
                                    {   //acceptable responses are PT or End power signal
                                        // A reply of any other type sets FAIL rather than
                                        // NotCaptured, since a reply was seen; the description
                                        // names the reply type either way.
                                        if (pkt.msgType == MsgType.PowerTransmission || pkt.msgType == MsgType.EndPowerSignal)
                                            qITest_AdcProp_Resp.UpdateTestResult(TestResult.PASS);
                                        else
                                            qITest_AdcProp_Resp.UpdateTestResult(TestResult.FAIL);
                                        qITest_AdcProp_Resp.UpdateTestDesc("BSUT generated " + pkt.msgType.ToString() + " response for ADC/prop packet at " + ModuleHelper.FormatTime(pkt.dStartTime, Units.MILLI_SEC));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest_AdcProp_Resp, pkt.GlobalPktIndex, pkt.dStartTime, pkt.dStopTime);
                                    }
                                    else
                                    {
                                        qITest_AdcProp_Resp.UpdateTestResult(TestResult.NotCaptured);
                                        qITest_AdcProp_Resp.UpdateTestDesc("No Response is observed for ADC/prop packet at " + ModuleHelper.FormatTime(ADC_Pkt.dStartTime, Units.MILLI_SEC));
                                    }
                                }

                            }
                            else//packet not matched
                            {
                                // Both sub-results for this occurrence become NotCaptured, and the
                                // loop moves on to the next occurrence.
                                qITest_SeqPkt.UpdateTestResult(TestResult.NotCaptured);
                                qITest_SeqPkt.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/prop for "+ ModuleHelper.nthDescription(i+1)+" time.");
                                qITest_AdcProp_Resp.UpdateTestResult(TestResult.NotCaptured);
                            }
                            // Added on every pass, matched or not, sequence first and response
                            // second.
                            qITest.AddTest(qITest_SeqPkt);
                            qITest.AddTest(qITest_AdcProp_Resp);
                        }
                    }
                    else//msg not matched
                    {
                        // No ADC/prop packet in the phase, so no sequence or response checks run.
                        qITest_AdcProp_Pkt.UpdateTestResult(TestResult.NotCaptured);
                        qITest_AdcProp_Pkt.UpdateTestDesc("Tester unable to send ADC/prop data packet.");
                        qITest.AddTest(qITest_AdcProp_Pkt);
                    }
                }
                else//phase not found
                {
                    // No power transfer phase with an ADC/prop message, so only this sub-result is
                    // added.
                    qITest_phase.UpdateTestResult(TestResult.NotCaptured);
                    qITest_phase.UpdateTestDesc("Tester unable to send ADC/prop data packet.");
                    qITest.AddTest(qITest_phase);
                }
            }
            catch (Exception ex)
            {
                // Any exception stops validation; sub-results added before it remain, and the
                // error is logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex?.ToString());
            }
            return res;
        }

        /// <summary>
        /// Lists the messages waitforvalidMsgs waits for during execution, control error first and
        /// ADC/prop second; the text fields hold what is reported when each is or is not yet seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusElements = new List<StatusMessageElement>();

            StatusMessageElement Establish_Communication = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Encoded_Data);
            Establish_Communication.strReceivedExpData = "Tester establishes Communication with BSUT.";
            Establish_Communication.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusElements.Add(Establish_Communication);

            StatusMessageElement sp_pkt = new StatusMessageElement(MsgType.ADC_Prop, false, 2, MsgDecodedEnum.ADC_Prop, 16);
            sp_pkt.strReceivedExpData = "Tester sent ADC/prop data packet.";
            sp_pkt.strNotreceivedExpData = "Tester yet to send ADC/prop, please adjust the coil!";
            statusElements.Add(sp_pkt);

            return new StatusMessage(statusElements, 2);
        }
    }
}
