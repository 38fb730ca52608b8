/*
 * Runs and then checks a timing test in which the tester inserts a MsgType.SignalStrength data
 * packet during power transfer, and times the ACK replies from the BSUT. ExecuteTestcase starts
 * the service on the QI_TesterCommCfg object and starts the V1.3 flow with that packet queued. It
 * then drives load and load-off, waits for messages while showing the AddStatusMsgs prompts, and
 * stores the capture as one QIvalidationhelper. ValidateTest() must run after ExecuteTestcase
 * because it reads the first stored helper. Its overload then records numbered sub-results for the
 * phase, the packet, five inserted CommandPkt/Configuration/SignalStrength sequences with their
 * response times, and a 60 s spread check on the first five ACKed data packets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    ///  PTx/CPx
    ///  S13_TIM_004:Rx to Tx Turnaround timing
    ///  Test the minimum and maximum response timings for the ADT/1o data packet
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_004 : iTestCase
    {
        
        #region Properties
        /// <summary>
        /// The caller must set testCase before ExecuteTestcase or ValidateTest runs, since both
        /// read testCase.TestId and testCase.TestResultObject without a null check.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Each ExecuteTestcase call on a selected test appends one helper, but validation reads
        /// only element 0, so a second run on the same instance is validated against the first
        /// capture.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// Takes the tester communication object from the static GetTesterCommCfgObject(false)
        /// call. The validation list starts empty so ValidateTest can tell a run that captured
        /// nothing.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_004()
        {
            // Singleton
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            // ExecuteTestcase leaves this at false; the verdict is produced later by ValidateTest
            // from the stored capture.
            bool pass = false;

            // Start_Service and Stop_Service bracket the run even when the test is not selected.
            // In that case nothing is captured, and ValidateTest (outside manual mode) takes its
            // empty-list FAIL branch.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ///Begin test preparations, utilize ux_
                ///
                ///Start the test at B3.1 Baseload signal then force Tester to send 5 data packet with  Res_OK  ACK response.
                List<byte> sendinPkts = new List<byte>() { (byte)MsgType.SignalStrength };
                // The inserted packet is the SignalStrength header byte followed by whatever
                // payload objhelper.UpdatePayload builds for that type. The list is handed to
                // StartTestCase_V_1_3 as the packet to insert.
                sendinPkts.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.SignalStrength));

                // The same coil type starts the flow, drives load-off and tags the stored helper,
                // so the capture is labelled with the coil that was in use.
                CoilType bsutcoiltype = CoilType._15W_BC;
                //Start the test at B3.1
                ObjComm.StartTestCase_V_1_3(3, bsutcoiltype, SectionID.SectionNumber_11, true, true, sendinPkts);

                //Step1: Give load from DUT
                ObjComm.Pol_UserInteractions(TestAction.Load, CoilType.TestCoil_Of_PowerClass_0, true, true);
                //Step2: Wait for some time and give Loadoff from DUT
                ObjComm.WaitFor(500);
                // The order is load with the power-class-0 test coil, WaitFor(500), load-off with
                // the BSUT coil, and only then the message wait. The capture read afterwards
                // covers everything logged across these steps.
                ObjComm.Pol_UserInteractions(TestAction.LoadOff, bsutcoiltype, true, true);
                ///Wait till 2 minutes to complete the test
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay,ObjComm.iFWmsupdateCount,AddStatusMsgs());

                // Read only after waitforvalidMsgs returns. The messages are wrapped with
                // ComplianceSubtestEnum.NONE and the coil type so the validator can pull phases
                // and packets from them.
                var msgs = ObjComm.Getupdatedmsgs();

                qIvalidationhelpers.Add(new QIvalidationhelper(msgs, ComplianceSubtestEnum.NONE, bsutcoiltype));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return pass;
        }


        /// <summary>
        ///  Validating the test case.
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // In manual mode nothing is changed and false is returned. Otherwise an empty helper
            // list means no capture exists, so the overall result is forced to FAIL with a re-run
            // hint.
            bool pass = false;
            /// Validating the Test manually.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    pass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes TestResultObject's own current TestResult back through
                    // UpdateTestResult after the overload has added its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc($"Could not capture complete messages, verify setup and re-run");
                }
            }

            return pass;
        }


        /// <summary>
        /// Validating the Test and map the results
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // The checks are nested: a failure at one level records that level's sub-result and
            // skips everything below it. Sub-results are added to qITest as they are decided.
            bool pass = false;
            try
            {
                // The second constructor argument numbers each sub-result, 1 to 5. Results 3 and 4
                // are rebuilt inside the loop below, so these first instances of them are replaced
                // before use.
                QITestResult qIT = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult tCMD = new QITestResult("TD_8_4_33 : Verify ADT/1o packet", 2);

                QITestResult iframesequence = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult tResponsetest = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/1o packet", 4);

                QITestResult tFivedataframeResponsetest = new QITestResult("TD_8_4_33 : Verify ADT/1o response packets timing", 5);

                // Validation starts only if a power transfer phase holding an ACKed SignalStrength
                // packet exists. The -1 and false arguments are passed to
                // GetExpectedQIPhaseWithExpectedMsg as they stand.
                QIPhaseControl qIPhasePType_PT = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.SignalStrength, -1, MsgDecodedEnum.BSUTAckType_ACK,false);
                if (qIPhasePType_PT != null)
                {
                    // The phase found above only proves existence. It is replaced by the phase
                    // GetMaxPhaseMsgs picks for SignalStrength, and every later lookup searches
                    // that replacement.
                    qIPhasePType_PT = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper,Phase_Type.Power_Transfer_Phase,MsgType.SignalStrength);
                    
                    qIT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIT);

                    //Check that the tester sends the ADT/1o data packet in Power Transfer phase.
                    
                    QIMsg qIMsgDatapkt = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhasePType_PT, MsgType.SignalStrength, 1);
                    // With no SignalStrength packet in the chosen phase, sub-result 2 fails and
                    // none of the sequence or timing checks run.
                    if (qIMsgDatapkt != null)
                    {
                        tCMD.UpdateTestResult(TestResult.PASS);
                        tCMD.UpdateTestDesc("Tester sent ADT/1o packet at " + ModuleHelper.FormatTime(qIMsgDatapkt.dStartTime, Units.SECONDS));

                        //Map the results of data packet
                        ModuleHelper.Map_TestResult_Index_Timing(tCMD, qIMsgDatapkt.GlobalPktIndex, qIMsgDatapkt.dStartTime, qIMsgDatapkt.dStopTime);
                        qITest.AddTest(tCMD);

                        //Verify that the tester sends the RP/0, CE, ADT/1o packet sequence 5 times

                        List<MsgType> qIMsgMsgTypes = new List<MsgType>() { MsgType.CommandPkt, MsgType.Configuration, MsgType.SignalStrength };
                       
                        // Filled as an out value by GetQImsgSequencefromList. A count above 1 is
                        // treated as a broken sequence below.
                        List<MsgType> checkmatch = null;
                        //Five tests

                        for (int ni = 0; ni < 5; ni++)
                        {
                            // The loop index ni is passed with the expected type list for each of
                            // the five passes. Each pass gets fresh results 3 and 4 whose text
                            // carries the ordinal from nthDescription(ni + 1).
                            List<QIMsg> qIMsgsfivetimes = ObjComm.objhelper.GetQImsgSequencefromList(qIPhasePType_PT.qIMsgs, qIMsgMsgTypes, out checkmatch, ni, true);
                            iframesequence = new QITestResult($"TD_8_4_33 : Verify " + ModuleHelper.nthDescription(ni + 1) + " Inserted packet sequence", 3);
                            tResponsetest = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(ni + 1) + " ADT/1o packet", 4);

                            // A complete match returns one message per expected type, three here.
                            // A shorter list fails result 3 and also fails result 4 without
                            // searching for a reply.
                            if (qIMsgsfivetimes.Count == qIMsgMsgTypes.Count)
                            {
                                if (checkmatch.Count > 1)
                                {
                                    //Fail
                                    iframesequence.UpdateTestResult(TestResult.FAIL);
                                    iframesequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/1o");
                                }
                                else
                                {
                                    iframesequence.UpdateTestResult(TestResult.PASS);
                                    iframesequence.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/ CE ADT/1o at " + ModuleHelper.FormatTime(qIMsgsfivetimes.First().dStartTime, Units.SECONDS));

                                    //Map the results of the packet sequence
                                    
                                    ModuleHelper.Map_TestResult_Index_Timing(iframesequence, qIMsgsfivetimes.First().GlobalPktIndex, qIMsgsfivetimes.First().dStartTime, qIMsgsfivetimes.First().dStopTime);

                                }

                                // The ACK is searched for in the whole capture, not only the
                                // chosen phase, keyed on the last message of the sequence.
                                QIMsg qImsgtResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsgsfivetimes.Last(), MsgDecodedEnum.BSUTAckType_ACK);

                                if (qImsgtResponse != null)
                                {
                                    // The gap runs from the end of the sequence's last packet to
                                    // the start of the ACK. For example, a stop at 12.000 s and an
                                    // ACK at 12.012 s give 0.012 s, which passes only inside the
                                    // inclusive t_Response_min..t_Response_max range. Out-of-range
                                    // values are marked UNKNOWN, not FAIL.
                                    double UserMeasured_tResponse = qImsgtResponse.dStartTime - qIMsgsfivetimes.Last().dStopTime;
                                    // Pass criteria: Response time should be between t_Response_min and t_Response_max

                                    if (UserMeasured_tResponse >= ObjComm.QITimingParameters.t_Response_min && UserMeasured_tResponse <= ObjComm.QITimingParameters.t_Response_max)
                                        tResponsetest.UpdateTestResult(TestResult.PASS);
                                    else
                                        tResponsetest.UpdateTestResult(TestResult.UNKNOWN);

                                    tResponsetest.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(UserMeasured_tResponse, Units.SECONDS) + " at " + ModuleHelper.FormatTime(qImsgtResponse.dStartTime, Units.SECONDS));

                                    //Map the results of Response
                                    ModuleHelper.Map_TestResult_Index_Timing(tResponsetest, qImsgtResponse.GlobalPktIndex, qImsgtResponse.dStartTime, qImsgtResponse.dStopTime);
                                }
                                else
                                {
                                    tResponsetest.UpdateTestResult(TestResult.FAIL);
                                    tResponsetest.UpdateTestDesc("No Response is observed for ADT/1o packet at " + ModuleHelper.FormatTime(qIMsgsfivetimes.Last().dStartTime, Units.SECONDS));
                                }
                            }
                            else
                            {
                                iframesequence.UpdateTestResult(TestResult.FAIL);
                                iframesequence.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/1o for " + (ni+1).ToString() + " time.");
                                tResponsetest.UpdateTestResult(TestResult.FAIL); // No dp received means, no response received
                            }

                            // Both results are added on every pass, so the loop always adds ten
                            // entries: five numbered 3 and five numbered 4.
                            qITest.AddTest(iframesequence);

                            qITest.AddTest(tResponsetest);// Updating the test results to base test
                        }

                        // This check is independent of the five sequences. It takes every
                        // SignalStrength packet in the chosen phase and keeps, in list order, only
                        // those that have an ACK reply in the capture.
                        List<QIMsg> qIMsgs = qIPhasePType_PT.qIMsgs.FindAll(x => x.msgType == MsgType.SignalStrength);

                        List<QIMsg> qIMsgsresponse = new List<QIMsg>();
                        foreach (QIMsg qImsg in qIMsgs)
                        {
                            QIMsg qImsgtResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qImsg, MsgDecodedEnum.BSUTAckType_ACK);
                            if (qImsgtResponse != null)
                                qIMsgsresponse.Add(qImsgtResponse);
                        }

                        // Sub-result 5 is added only on failure: fewer than five ACKs, or the
                        // first and fifth ACK starting 60 s or more apart. For example, ACKs at 10
                        // s and 58 s (48 s apart) add nothing, while 10 s and 75 s (65 s) add a
                        // FAIL.
                        if (qIMsgsresponse.Count >= 5 )
                        {
                            if (qIMsgsresponse[4].dStartTime - qIMsgsresponse[0].dStartTime < 60)  //ok
                            { }
                            else
                            {
                                tFivedataframeResponsetest.UpdateTestDesc("5 responses not received within 60 sec");
                                tFivedataframeResponsetest.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(tFivedataframeResponsetest);
                            }
                        }
                        else
                        {
                            tFivedataframeResponsetest.UpdateTestDesc("5 responses not received within 60 sec");
                            tFivedataframeResponsetest.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(tFivedataframeResponsetest);
                        }                       
                    }
                    else
                    {
                        tCMD.UpdateTestResult(TestResult.FAIL);
                        tCMD.UpdateTestDesc("Tester unable to send ADT/1o data packet.");
                        qITest.AddTest(tCMD);// Updating the test results to base test
                    }

                }
                else
                {
                    // No power transfer phase with an ACKed SignalStrength packet was found, so
                    // only sub-result 1 is recorded.
                    qIT.UpdateTestResult(TestResult.FAIL);
                    qIT.UpdateTestDesc("Tester unable to send ADT/1o data packet.");
                    qITest.AddTest(qIT);
                }
            }
            catch (Exception exp)
            {
                // An exception inside the checks is written to the debug log with the test id, and
                // the sub-results already added stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + "--> ValidateTest()" + exp);
            }

            return pass;
        }

        /// <summary>
        /// Monitering Log window messgaes.
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the prompts waitforvalidMsgs shows while capturing. Element 1 watches for an
            // ACKed Configuration packet, meaning communication is up; element 2 watches for an
            // ACKed SignalStrength packet. Each element pairs a received text with a not-received
            // text.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement obj1 = new StatusMessageElement(MsgType.Configuration, false, 1, MsgDecodedEnum.BSUTAckType_ACK);
            obj1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            obj1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(obj1);


            StatusMessageElement obj2 = new StatusMessageElement(MsgType.SignalStrength, false, 2, MsgDecodedEnum.BSUTAckType_ACK);
            obj2.strReceivedExpData = "Tester sent ADT/1o data packet.";
            obj2.strNotreceivedExpData = "Tester yet to send ADT/1o data packet, please adjust the coil!";
            statusMessageElements.Add(obj2);

            // The StatusMessage is built from the two elements together with the value 2.
            StatusMessage obj = new StatusMessage(statusMessageElements, 2);

            return obj;
        }


    }
}
