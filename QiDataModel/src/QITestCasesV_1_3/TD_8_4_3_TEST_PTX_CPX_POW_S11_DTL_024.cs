/*
 * Runs one capture in which the tester injects illegal proprietary packet bytes during power
 * transfer, then grades the captured packets. ExecuteTestcase starts the service, configures test
 * 3 with those bytes, prompts for coil placement, waits for the conditions built by AddStatusMsgs,
 * and appends one QIvalidationhelper holding the captured messages. ValidateTest() then hands the
 * first stored helper to the two-argument overload, which appends numbered sub-results to the test
 * result object. ExecuteTestcase has to run first; with an empty helper list, validation outside
 * manual mode records a Fail. Every method here that returns bool returns false whatever the
 * outcome.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using QiDataModel.QITestCases;
namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that injects illegal proprietary packets during power transfer and checks the
    /// RP/0, CE, PROP sequence and the device's response to each PROP.
    /// </summary>
    class TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_024 : iTestCase
    {

        #region Instance Variables
        /// <summary>
        /// Set by the constructor and replaceable through ObjComm; every tester call, wait and
        /// helper lookup in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each selected run appends one helper, but ValidateTest reads only index 0, so the first
        /// capture stored is the one that gets graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor
        /// <summary>
        /// testObj stays null until testCase is assigned, and both ExecuteTestcase and ValidateTest
        /// read testCase.TestId or TestResultObject, so the caller must set testCase before calling
        /// either.
        /// </summary>
        public TD_8_4_3_TEST_PTX_CPX_POW_S11_DTL_024()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Public Methods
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
        /// Stop_Service runs whether or not the test is selected, so every Start_Service here is
        /// paired with a stop.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            // Passes 95 as the extra start parameter, which the other test case leaves at its
            // default.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);

            // An unselected test only starts and stops the service and stores no helper, so a
            // later ValidateTest outside manual mode writes a Fail.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> msg_data = new List<byte>();
                // Bytes of the illegal proprietary packet, handed to StartTestCase_V_1_3 as the
                // data to inject.
                msg_data = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PROP_1o);

                CoilType CoilTypeselected = CoilType.TargetProfileCoil;
                // Test number 3 with the injection flag set; the target profile coil is selected,
                // while the adjust prompt still names the low power coil.
                ObjComm.StartTestCase_V_1_3(3, CoilTypeselected, SectionID.StandardSection, true, true, msg_data, false, -1);
                // The user is prompted to adjust the coil, then after a wait of 500 is asked to
                // proceed with the selected coil; this prompting comes after StartTestCase_V_1_3
                // has configured the test.
                ObjComm.Pol_UserInteractions(TestAction.AdjustedCoil, CoilType.LowpowerCoil, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Proceed, CoilTypeselected, true);

                // Waits for communication and for the PROP 0x19 packet, up to the two minute
                // delay.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Getupdatedmsgs supplies the captured messages, and the helper built from them is
                // what the overload later reads for phases and packets.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilTypeselected));

            }
            ObjComm.Stop_Service(testCase.TestId);

            return bRetVal;
        }
        /// <summary>
        /// Validates the test.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // In manual mode nothing is graded, the result object is left as it is, and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload never sets its return value, so bRetVal stays false here as
                    // well.
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applying the current TestResult passes the value the sub-results already
                    // produced through UpdateTestResult once more, committing it as the overall
                    // result.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// The result order is: phase, PROP in ping, then sequence and response for each of four
        /// insertions. Any exception is only logged, and results added before it stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never changed below, so the overload always returns false; the outcome lives only in
            // the sub-results added to qITest.
            bool bRetVal = false;
            try
            {

                #region Verify Power Transfer Phase and PROP packet insertion
                // Used as the message-type argument to both phase lookups below.
                MsgType proprietaryMsg = MsgType.Proprietary;
                // The second constructor argument numbers each sub-result; numbers 3 and 4 are
                // reused for every insertion checked in the loop.
                QITestResult qITest1 = new QITestResult("TD_8_4_3 : Verify Power Transfer Phase", 1);
                QITestResult qITest2 = new QITestResult("TD_8_4_3 : Verify Proprietary 0x19 Packet", 2);
                QITestResult qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                QITestResult qITest4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x19 Packet", 4);

                // With no matching power transfer phase, only the Fail for result 1 is recorded
                // and none of the later checks run.
                QIPhaseControl selectedphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, proprietaryMsg);
                if (selectedphase != null)
                {
                    qITest1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qITest1);

                    #region Ping Phase - Verify PROP 0x19 from Phase2

                    // Searches for a ping phase starting at the power transfer phase index, and
                    // takes the first ProprietaryControlError packet from it.
                    var Ping_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Ping_Phase, selectedphase.index, 0, proprietaryMsg);
                    if (Ping_phase != null)
                    {
                        var pingMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(Ping_phase, MsgType.ProprietaryControlError, 1);
                        if (pingMsg != null)
                        {
                            qITest2.UpdateTestResult(TestResult.PASS);
                            qITest2.UpdateTestDesc("Tester sent Proprietary packet at "
                                + ModuleHelper.FormatTime(pingMsg.dStartTime, Units.Actual));
                            // Links the result to the packet's global index and start and stop
                            // times, so it can be traced back to the captured packet.
                            ModuleHelper.Map_TestResult_Index_Timing(qITest2, pingMsg.GlobalPktIndex, pingMsg.dStartTime, pingMsg.dStopTime);
                            qITest.AddTest(qITest2);

                            #region PTx pings verification for insertion of PROP packet
                            // The order of this list is the sequence that must appear: error
                            // response, control error, then proprietary control error.
                            List<MsgType> arr_MsgtypeExpected = new List<MsgType> { MsgType.ErrorResponse, MsgType.ControlError, MsgType.ProprietaryControlError };
                            List<MsgType> InsertedpacketSequences;
                            // Checks four separate insertions; i selects which occurrence of the
                            // RP, CE, PROP sequence is returned.
                            for (int i = 0; i < 4; i++)
                            {
                                // InsertedpacketSequences is filled as an out value; its count is
                                // what decides the sequence pass or fail further down.
                                List<QIMsg> Msgsequence = ObjComm.objhelper.GetQImsgSequencefromList(selectedphase.qIMsgs, arr_MsgtypeExpected, out InsertedpacketSequences, i);
                                // New result objects are made on every pass so each insertion is
                                // reported on its own.
                                qITest3 = new QITestResult("TD_8_4_3 : Verify Inserted Packet sequence", 3);
                                // Cleared on each pass so that a missing sequence or a sequence
                                // without a PROP packet adds no response result for that pass.
                                qITest4 = null;
                                // A null result or a sequence shorter than three packets goes to
                                // the Fail branch, whose text counts from one; for example i = 2
                                // reports the third time.
                                if (Msgsequence?.Count == arr_MsgtypeExpected.Count)
                                {
                                    //Ping-0x11 RP from BSUT has to be 0
                                    if (Msgsequence[0].msgType == MsgType.ErrorResponse)
                                    {
                                        var RPMsg = ObjComm.objhelper.GetQIdecodedElement(Msgsequence[0].iMsgElements, MsgDecodedEnum.ErrorResponse);
                                        // RP must carry 0; any other value fails and prints the
                                        // decoded value.
                                        if (RPMsg.ParamValue == 0)
                                        {
                                            qITest3.UpdateTestResult(TestResult.PASS);
                                            qITest3.UpdateTestDesc("Tester sent RP/0 in the sequence, at "
                                                + ModuleHelper.FormatTime(Msgsequence.First().dStartTime, Units.Actual));
                                            ModuleHelper.Map_TestResult_Index_Timing(qITest3, Msgsequence.First().GlobalPktIndex, Msgsequence.First().dStartTime, Msgsequence.First().dStopTime);
                                        }
                                        else
                                        {
                                            qITest3.UpdateTestResult(TestResult.FAIL);
                                            qITest3.UpdateTestDesc("Tester sent RP/" + RPMsg.DecodedVal.ToString() + " in the sequence, at "
                                              + ModuleHelper.FormatTime(Msgsequence.First().dStartTime, Units.Actual));
                                        }
                                    }

                                    // A later sequence check overwrites the RP/0 result, so more
                                    // than one inserted sequence fails even after an RP/0 pass,
                                    // and an RP/0 failure can become a pass.
                                    if (InsertedpacketSequences.Count > 1)
                                    {
                                        qITest3.UpdateTestResult(TestResult.FAIL);
                                        qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP");
                                    }
                                    else
                                    {
                                        qITest3.UpdateTestResult(TestResult.PASS);
                                        qITest3.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE PROP at "
                                         + ModuleHelper.FormatTime(Msgsequence.First().dStartTime, Units.Actual));
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest3, Msgsequence.First().GlobalPktIndex, Msgsequence.First().dStartTime, Msgsequence.First().dStopTime);
                                    }

                                    // The PROP packet is located by its type rather than by its
                                    // position in the sequence; if none is found, no response
                                    // result is made.
                                    var msg = Msgsequence.Find(x => x.msgType == MsgType.ProprietaryControlError);
                                    if (msg != null)
                                    {
                                        // Searches the whole power transfer packet list for the
                                        // reply to this PROP packet, matched on the proprietary
                                        // subtype; null means no reply was found.
                                        var Response_qIMsg = ObjComm.objhelper.GetQImessageResponse(selectedphase.qIMsgs, msg, MsgDecodedEnum.ProprietarySubtype);

                                        qITest4 = new QITestResult("TD_8_4_3 : Verify Response of Proprietary 0x19 Packet", 4);
                                        if (Response_qIMsg != null)
                                        {
                                            // EPP5 and EPP15 pass and EPT or EPTExtended are Info;
                                            // any other response type keeps its default result but
                                            // still gets a description.
                                            if (Response_qIMsg.msgType == MsgType.EPP5 || Response_qIMsg.msgType == MsgType.EPP15)
                                                qITest4.UpdateTestResult(TestResult.PASS);
                                            else if (Response_qIMsg.msgType == MsgType.EndPowerTransfer || Response_qIMsg.msgType == MsgType.EPTExtended)
                                                qITest4.UpdateTestResult(TestResult.INFO);

                                            qITest4.UpdateTestDesc("BSUT generated " + Response_qIMsg.msgType.ToString() +
                                                 " response for PROP packet at " + ModuleHelper.FormatTime(Response_qIMsg.dStartTime, Units.Actual));
                                            // Timing is mapped to the response packet, not to the
                                            // PROP packet that caused it.
                                            ModuleHelper.Map_TestResult_Index_Timing(qITest4, Response_qIMsg.GlobalPktIndex, Response_qIMsg.dStartTime, Response_qIMsg.dStopTime);

                                        }
                                        else
                                        {
                                            // With no response there is no packet to time, so the
                                            // description uses the start time of the PROP packet.
                                            qITest4.UpdateTestResult(TestResult.FAIL);
                                            qITest4.UpdateTestDesc("No Response is observed for PROP packet at " +
                                               ModuleHelper.FormatTime(msg.dStartTime, Units.Actual));
                                        }

                                    }
                                }
                                else
                                {
                                    qITest3.UpdateTestResult(TestResult.FAIL);
                                    qITest3.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE PROP for " + (i + 1).ToString() + " time.");
                                }
                                // Result 3 is added on every pass, so four sequence results are
                                // always added once the ping phase and its PROP packet are found.
                                qITest.AddTest(qITest3);
                                // qITest4 is only added when a response check was made for this
                                // occurrence.
                                if (qITest4 != null)
                                    qITest.AddTest(qITest4);
                            }

                            #endregion
                        }
                        else
                        {
                            // Reached when a ping phase exists but holds no
                            // ProprietaryControlError packet; the loop then does not run.
                            qITest2.UpdateTestResult(TestResult.FAIL);
                            qITest2.UpdateTestDesc("Tester failed to send PROP packet.");
                            qITest.AddTest(qITest2);
                        }
                    }
                    else
                    {
                        // Reached when no ping phase is found from the power transfer phase index
                        // onward.
                        qITest2.UpdateTestResult(TestResult.FAIL);
                        qITest2.UpdateTestDesc("Tester failed to send Proprietary packet.");
                        qITest.AddTest(qITest2);
                    }

                    #endregion

                }
                else
                {
                    // Only result 1 is recorded here; results 2 to 4 are never added.
                    qITest1.UpdateTestResult(TestResult.FAIL);
                    qITest1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qITest1);
                }
                #endregion

            }
            catch (Exception ex)
            {
                // The log entry carries the test id and the exception text; any sub-results added
                // before the exception stay in qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Wait conditions: communication established first, then a ProprietaryControlError packet;
        /// both of the 2 elements are needed.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // The elements are added in the order in which they are expected to be met during the
            // wait.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            // Communication is recognised through a ControlError element decoded by proprietary
            // subtype.
            StatusMessageElement key1_1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ProprietarySubtype);
            key1_1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            key1_1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(key1_1);
            // Satisfied by a ProprietaryControlError packet, which is the same type the ping phase
            // check later looks for.
            StatusMessageElement key1_2 = new StatusMessageElement(MsgType.ProprietaryControlError, false, 2, MsgDecodedEnum.ProprietarySubtype);
            key1_2.strReceivedExpData = "Tester sent Prop 0x19 data packet.";
            key1_2.strNotreceivedExpData = "Tester yet to send Prop 0x19, please adjust the coil!";
            statusMessageElements.Add(key1_2);
            return new StatusMessage(statusMessageElements, 2);
        }
        #endregion

    }
}
