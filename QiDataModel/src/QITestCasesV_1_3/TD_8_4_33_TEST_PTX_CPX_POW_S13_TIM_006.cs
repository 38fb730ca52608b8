/*
 * Runs the same power-transfer data-exchange check as its ADT/2e sibling but with an ADT/2o
 * packet. ExecuteTestcase starts section 13 with an ADT/2o packet and steps the operator through
 * StartTest and AcceptTest. It waits for captured traffic within the two-minute delay and appends
 * one QIvalidationhelper. ValidateTest grades the first helper, adding entries for the phase, the
 * ADT/2o packet, five RP/0, EPP_ID, ADT/2o sequences with T_response each, and a
 * five-responses-in-60 check. Validation with no stored helper records only a timeout, so
 * ExecuteTestcase has to run first.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase starts null and must be set before either ExecuteTestcase or ValidateTest runs,
    /// because both dereference it; ObjComm is filled by the constructor.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_006 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set
            {
                testObj = value;
            }
        }
                /// <summary>
        /// Object for QI Tester commands and helper objects
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Appended to once per ExecuteTestcase run on a selected test; validation looks only at
        /// the first entry.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// List of validation helper object that store the messages to be validated
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_006()
        {
            // The tester configuration comes from GetTesterCommCfgObject instead of a new instance
            // and can be swapped through the ObjComm setter.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Executes the test step by step as per specification
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;

            //-- Define Start date time
            ObjComm.Start_Service(testCase.TestId);

            // Unselected tests skip the tester sequence but still reach Stop_Service, and they
            // leave no helper, so ValidateTest then records Event_Time_Out.
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The ADT/2o type byte stays first, and UpdatePayload's bytes for that type follow
                // it.
                List<Byte> ADT2o = new List<byte>
                {
                    (byte)MsgType.ADT_2o
                };
                ADT2o.AddRange(ObjComm.objhelper.UpdatePayload((byte)MsgType.ADT_2o));
                CoilType coilType = CoilType.COIL_TYPE_1;
                // Same setup as the ADT/2e variant, coil type 1 and section 13, with the ADT/2o
                // bytes passed last.
                ObjComm.StartTestCase_V_1_3(ModuleInfo.PTx_EPP_TestCase_Version_1_3, coilType, SectionID.Section_13, notifyTesterStatus: true, validateTesterCapturedMsg: true, ADT2o);
                ObjComm.Pol_UserInteractions(TestAction.StartTest, CoilType.COIL_TYPE_1, true);
                // 5 Times Within 2min sending
                ObjComm.WaitFor(500);
                // AcceptTest follows StartTest only after the WaitFor(500) pause.
                ObjComm.Pol_UserInteractions(TestAction.AcceptTest, coilType, true);
                // The wait is bounded by the two-minute delay, and the AddStatusMsgs prompts cover
                // EPP_ID and ADT/2o not yet seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored whether or not every expected message arrived;
                // ValidateTest decides the outcome.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilType));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return status;
        }

        /// <summary>
        /// This method implements test logic validation for current test case
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            // Manual mode skips grading entirely and leaves the result object unchanged.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades only qIvalidationhelpers[0], then passes the result object's own
                    // TestResult back through UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Event_Time_Out);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retVal;
        }

        /// <summary>
        /// This method implements each message validation based on the requirement
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;

            try
            {
                QITestResult PowTransferphase = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult ADT2o = new QITestResult("TD_8_4_33 : Verify ADT/2o packet", 2);
                QITestResult InsertPackets = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult AdtResponse = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/2o packet", 4);
                QITestResult Adtresponsetims = new QITestResult("TD_8_4_33 : Verify ADT/2o response packets timing", 5);
                // The search first requires a power-transfer phase that holds ADT/2o; then the
                // phase GetMaxPhaseMsgs returns replaces it for every later lookup.
                QIPhaseControl qIPhaseExpectedControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ADT_2o);

                if (qIPhaseExpectedControl != null)
                {
                    qIPhaseExpectedControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.ADT_2o);
                    PowTransferphase.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(PowTransferphase);

                    QIMsg qItransmitterdata = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseExpectedControl, MsgType.ADT_2o);
                    if (qItransmitterdata != null)
                    {
                        ADT2o.UpdateTestResult(TestResult.PASS);
                        ADT2o.UpdateTestDesc("Tester sent ADT/2o packet at " + ModuleHelper.FormatTime(qItransmitterdata.dStartTime, Units.Sec6));
                        ModuleHelper.Map_TestResult_Index_Timing(ADT2o, qItransmitterdata.GlobalPktIndex, qItransmitterdata.dStartTime, qItransmitterdata.dStopTime);
                        qITest.AddTest(ADT2o);

                        // One complete inserted sequence is RP_POP0_MCD_SDE_LDE, EPP_ID, ADT_2o in
                        // that order, three messages with ADT/2o last.
                        List<MsgType> lsttestsendmsgs = new List<MsgType>() {
                        MsgType.RP_POP0_MCD_SDE_LDE,
                        MsgType.EPP_ID,
                        MsgType.ADT_2o
                        };

                        List<MsgType> lstactualmsgs;
                        // Round i asks GetQImsgSequencefromList for occurrence i, and its two
                        // results are created fresh and titled with nthDescription(i + 1).
                        for (int i=0;i<5;i++)
                        {
                            // ADT2eseq holds the ADT/2o sequence here; only its first element (for
                            // the sequence entry) and last element (for the response) are read.
                            List<QIMsg> ADT2eseq = ObjComm.objhelper.GetQImsgSequencefromList(qIPhaseExpectedControl.qIMsgs, lsttestsendmsgs,out lstactualmsgs,i);
                            InsertPackets = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(i + 1) + " Inserted packet sequence", 3);
                            AdtResponse = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(i + 1) + " ADT/2o packet", 4);
                            // Fewer than three matched messages time out both results of the
                            // round, and no response lookup is done.
                            if (ADT2eseq.Count == lsttestsendmsgs.Count)
                            {
                                // More than one entry in lstactualmsgs sets the sequence to
                                // Event_Time_Out, yet T_response is still measured afterwards.
                                if (lstactualmsgs.Count > 1)
                                {
                                    InsertPackets.UpdateTestResult(TestResult.Event_Time_Out);
                                    InsertPackets.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/2o");
                                }
                                else
                                {
                                    InsertPackets.UpdateTestResult(TestResult.PASS);
                                    InsertPackets.UpdateTestDesc("Tester sent the sequence of packets i.e, RP/0 CE ADT/2o at " + ModuleHelper.FormatTime(ADT2eseq.First().dStartTime, Units.Sec6));
                                    ModuleHelper.Map_TestResult_Index_Timing(InsertPackets, ADT2eseq.First().GlobalPktIndex, ADT2eseq.First().dStartTime, ADT2eseq.First().dStopTime);
                                }
                                //Tresponse
                                //Check response packets within t_response parameters
                                QIMsg Transmitter_Response = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, ADT2eseq.Last());
                                // A missing response gives Event_Time_Out, quoting the ADT/2o
                                // start time.
                                if (Transmitter_Response != null)
                                {
                                    // The gap runs from the ADT/2o stop time to the response
                                    // start; e.g. 5.000 to 5.012 gives 0.012, which passes only
                                    // inside the inclusive t_Response_min..t_Response_max range,
                                    // else FAIL.
                                    double motimes = Transmitter_Response.dStartTime - ADT2eseq.Last().dStopTime;
                                    if (motimes >= ObjComm.QITimingParameters.t_Response_min && motimes <= ObjComm.QITimingParameters.t_Response_max)
                                        AdtResponse.UpdateTestResult(TestResult.PASS);
                                    else
                                        AdtResponse.UpdateTestResult(TestResult.FAIL);
                                    AdtResponse.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(motimes, Units.Sec6) + " at " + ModuleHelper.FormatTime(Transmitter_Response.dStartTime, Units.Sec6));
                                    ModuleHelper.Map_TestResult_Index_Timing(AdtResponse, Transmitter_Response.GlobalPktIndex, Transmitter_Response.dStartTime, Transmitter_Response.dStopTime);
                                }
                                else
                                {
                                    AdtResponse.UpdateTestResult(TestResult.Event_Time_Out);
                                    AdtResponse.UpdateTestDesc("No Response is observed for ADT/2o packet at " + ModuleHelper.FormatTime(ADT2eseq.Last().dStartTime, Units.Sec6));
                                }

                            }
                            else
                            {
                                InsertPackets.UpdateTestResult(TestResult.Event_Time_Out);
                                InsertPackets.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/2o for " + (i + 1).ToString() + " time.");
                                AdtResponse.UpdateTestResult(TestResult.Event_Time_Out);
                            }
                            // Two entries are added per round regardless of outcome, ten across
                            // the loop.
                            qITest.AddTest(InsertPackets);
                            qITest.AddTest(AdtResponse);
                        }

                        //get all adt2o messages
                        List<QIMsg> lstadt2emsgs = qIPhaseExpectedControl.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_2o);
                        // Responses are gathered for every ADT/2o in the phase, searched in the
                        // helper's whole message list; unanswered ADT/2o messages add nothing.
                        List<QIMsg> lstTxresponses = new List<QIMsg>();
                        foreach (QIMsg qIMsg in lstadt2emsgs)
                        {
                            QIMsg actualsponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsg);
                            if (actualsponse != null)
                                lstTxresponses.Add(actualsponse);
                        }
                        // The first and fifth responses must start less than 60 apart; e.g. 10 and
                        // 69 differ by 59 and add nothing, while 10 and 70 differ by 60 and add
                        // the timeout entry. Fewer than five responses also add it.
                        if (lstTxresponses.Count >= 5)
                        {
                            //Check 5th response time is within 60 sec from starttime of first response
                            if ((lstTxresponses[4].dStartTime - lstTxresponses[0].dStartTime) >= 60)
                            {
                                Adtresponsetims.UpdateTestDesc("5 responses not received within 60 sec");
                                Adtresponsetims.UpdateTestResult(TestResult.Event_Time_Out);
                                qITest.AddTest(Adtresponsetims);
                            }
                        }
                        else
                        {
                            Adtresponsetims.UpdateTestDesc("5 responses not received within 60 sec");
                            Adtresponsetims.UpdateTestResult(TestResult.Event_Time_Out);
                            qITest.AddTest(Adtresponsetims);
                        }

                    }
                    else
                    {
                        // No ADT/2o in the chosen phase: the rounds and timing check are skipped
                        // and only this timeout is recorded.
                        ADT2o.UpdateTestResult(TestResult.Event_Time_Out);
                        ADT2o.UpdateTestDesc("Tester unable to send ADT/2o data packet.");
                        qITest.AddTest(ADT2o);
                    }
                }
                else
                {
                    // Without a matching power-transfer phase only the phase entry is added,
                    // carrying the ADT/2o failure text.
                    PowTransferphase.UpdateTestResult(TestResult.Event_Time_Out);
                    PowTransferphase.UpdateTestDesc("Tester unable to send ADT/2o data packet.");
                    qITest.AddTest(PowTransferphase);
                }
            }
            catch (Exception ex)
            {
                // On an exception the entries added so far remain in qITest, and the exception is
                // logged with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.WriteMsgToFile, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retVal;
        }

        /// <summary>
        /// Predefined status messages will be displayed when near parameters are meet and during validation
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // EPP_ID (1) and ADT/2o (2) prompts are built in that order, each with a received text
            // and a not-yet-received text, and handed to StatusMessage together with the value 2.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.EPP_ID, false, 1);
            statusMessageElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement);

            statusMessageElement = new StatusMessageElement(MsgType.ADT_2o, false, 2);
            statusMessageElement.strReceivedExpData = "Tester sent ADT/2o data packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send ADT/2o data packet, please adjust the coil!";
            statusMessageElements.Add(statusMessageElement);

            StatusMessage statusMessage = new StatusMessage(statusMessageElements, 2);
            return statusMessage;
        }
    }
}
