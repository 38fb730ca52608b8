/*
 * Runs one compliance check in which the tester sends ADT/1e packets during the Power Transfer
 * phase, then grades what was captured. ExecuteTestcase starts the service, configures the tester
 * with a payload that begins with byte 22, has the operator remove and insert the BSUT, waits for
 * messages, and stores the capture as one QIvalidationhelper. ValidateTest reads the first stored
 * helper and adds sub-results to the test's QITestResult: the phase, the first ADT/1e packet, five
 * EXT_2/RP_0/ADT/1e sequences with their response times, and the spread of the responses.
 * ExecuteTestcase must run before ValidateTest on the same instance.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Implements iTestCase; the host assigns testCase before calling ExecuteTestcase and then
    /// ValidateTest.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_003 : iTestCase
    {
        /// <summary>
        /// Shared tester configuration, set in the constructor and used for every send, wait and
        /// packet lookup.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        #region MemberVariables
        /// <summary>
        /// One entry is added per selected run; validation uses only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion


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
        /// Starting with an empty list lets ValidateTest report a FAIL with the "could not capture"
        /// text when nothing was captured.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Standard Execution format for the module Start
        /// Start the service - mandotry
        /// Stop the service - mandatory
        /// </summary>        
        public bool ExecuteTestcase()
        {
            bool bPass = false;

            ObjComm.Start_Service(testCase.TestId);
            // An unselected test captures nothing but still brackets the run with Start_Service
            // and Stop_Service.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //V_1_3
                // 1. Initialize the PTx to CPX protocol.
                List<byte> ExtendedID2_22 = new List<byte>() { ((byte)22) };
                // The payload is byte 22 followed by the bytes UpdatePayload(22) returns;
                // initialising the list with 22 first puts it at the front.
                ExtendedID2_22.AddRange(ObjComm.objhelper.UpdatePayload(22));
                CoilType nCoil = CoilType.REF_COIL;
                // The reference coil is used for both the start call and the later Insert prompt.
                ObjComm.StartTestCase_V_1_3(3, nCoil, SectionID.Section10, true, true, ExtendedID2_22, false);

                // 2. Remove BSUT from PTx if needed, Push Remove button. 
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.LIFTING);

                // 3. Initialize ADT/1e test.
                // Add necessary test setting to testcase input class                
                ObjComm.WaitFor(500);
                // 4. Once all Test Settings had been applied, insert BSUT into the PTx and push the ReadyToStart button.                
                ObjComm.Pol_UserInteractions(TestAction.Insert, nCoil);
                // The wait is bounded by the two-minute delay parameter and passes no status list;
                // AddStatusMsgs is not called on this path.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount);

                // 5. Continue to power transfer......
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, nCoil));
            }

            // Runs whether or not the test was selected.
            ObjComm.Stop_Service(testCase.TestId);
            return bPass;
        }

        /// <summary>
        /// Manual mode skips grading and returns false; otherwise only qIvalidationhelpers[0] is
        /// graded, or a FAIL is recorded if the list is empty.
        /// </summary>
        public bool ValidateTest()
        {
            bool bPass = false;

            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bPass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bPass;
        }

        /// <summary>
        /// Each level runs only if the one before succeeded; a failure adds one failing sub-result
        /// at that level and stops deeper checks. Exceptions are logged with the test id, and
        /// sub-results added before the throw remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bPass = false;
            try
            {
                QITestResult testPowerTransfer = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult testSendADT1e = new QITestResult("TD_8_4_33 : Verify ADT/1e packet", 2);
                QITestResult testSendInserted = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult testResponseTime = new QITestResult("TD_8_4_33 : Measure T_Response of ADT/1e packet", 4);
                QITestResult testResponseTiming = new QITestResult("TD_8_4_33 : Verify ADT/1e response packets timing", 5);
                //take specific phase by giving msg as third param.
                QIPhaseControl phaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.RP_2_ADT_1e);
                if (phaseControl != null)
                {
                    // The phase examined next is the one GetMaxPhaseMsgs returns for the same
                    // type, replacing the lookup result.
                    phaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.RP_2_ADT_1e);
                    testPowerTransfer.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testPowerTransfer);
                    // Asks for the first ADT/1e packet (index 1) in that phase.
                    QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControl, MsgType.RP_2_ADT_1e, 1);
                    if (qIMsg != null)
                    {
                        testSendADT1e.UpdateTestResult(TestResult.PASS);
                        testSendADT1e.UpdateTestDesc("Tester sent ADT/1e packet at " + ModuleHelper.FormatTime(qIMsg.dStartTime, Units.Milli_Seconds));
                        ModuleHelper.Map_TestResult_Index_Timing(testSendADT1e, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                        qITest.AddTest(testSendADT1e);

                        //5. - Hold down until the end of the Power Transfer phase.
                        // 13. - The PTU provides appropriate responses for each ADT/1e loading adjustment packet received.
                        List<MsgType> lstinserted = new List<MsgType>() { MsgType.EXT_2, MsgType.RP_0_CE_POWER_CONTROL_HOLD_OFF, MsgType.RP_2_ADT_1e };
                        List<MsgType> lstmissed = null;

                        // Checks five occurrences (j = 0..4) and adds two sub-results on every
                        // pass, ten in total.
                        for (int j = 0; j < 5; j++)
                        {
                            var qIMsgs = ObjComm.objhelper.GetQImsgSequencefromList(phaseControl.qIMsgs, lstinserted, out lstmissed, j);
                            // Per-pass results replace those created above, labelled through
                            // nthDescription(j + 1).
                            testSendInserted = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(j + 1) + " Inserted packet sequence", 3);
                            testResponseTime = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(j + 1) + " ADT/1e packet", 4);
                            if (qIMsgs.Count == lstinserted.Count)
                            {
                                // More than one reported missing type fails the sequence;
                                // otherwise it passes, and the first message's index and times are
                                // attached. No payload element is checked in this file.
                                if (lstmissed.Count > 1)
                                {
                                    testSendInserted.UpdateTestResult(TestResult.FAIL);
                                    testSendInserted.UpdateTestDesc("Tester failed to send the sequence of packets " +
                                        "i.e, RP/0 CE ADT/1e");
                                }
                                else
                                {
                                    testSendInserted.UpdateTestResult(TestResult.PASS);
                                    testSendInserted.UpdateTestDesc("Tester sent the sequence of packets " +
                                        "i.e, RP/0 CE ADT/1e at " + ModuleHelper.FormatTime(qIMsgs.First().dStartTime, Units.Milli_Seconds));
                                    ModuleHelper.Map_TestResult_Index_Timing(testSendInserted, qIMsgs.First().GlobalPktIndex,
                                        qIMsgs.First().dStartTime,
                                        qIMsgs.First().dStopTime);
                                }

                                QIMsg qIMsgRm = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsgs.Last());
                                if (qIMsgRm != null)
                                {
                                    // Time from the end of the sent packet to the response start;
                                    // for a stop at 2.000 and a start at 2.012 the gap is 0.012.
                                    // That gap passes only if it lies within
                                    // t_Response_min..t_Response_max, inclusive.
                                    var timediff = qIMsgRm.dStartTime - qIMsgs.Last().dStopTime;
                                    if (timediff >= ObjComm.QITimingParameters.t_Response_min && timediff <= ObjComm.QITimingParameters.t_Response_max)
                                        testResponseTime.UpdateTestResult(TestResult.PASS);
                                    else
                                        testResponseTime.UpdateTestResult(TestResult.INCOMPLETE);
                                    testResponseTime.UpdateTestDesc("Measured Tresponse is " + ModuleHelper.FormatTime(timediff, Units.Milli_Seconds) +
                                        " at " + ModuleHelper.FormatTime(qIMsgRm.dStartTime, Units.Milli_Seconds));
                                    ModuleHelper.Map_TestResult_Index_Timing(testResponseTime, qIMsgRm.GlobalPktIndex, qIMsgRm.dStartTime, qIMsgRm.dStopTime);
                                }
                                else
                                {
                                    // A missing response is a FAIL, while an out-of-window
                                    // response above is only INCOMPLETE.
                                    testResponseTime.UpdateTestResult(TestResult.FAIL);
                                    testResponseTime.UpdateTestDesc("No Response is observed for ADT/1e packet at " + ModuleHelper.FormatTime(qIMsgs.Last().dStartTime, Units.Milli_Seconds));
                                }
                            }
                            else
                            {
                                // A partial match fails both entries; the response-time entry
                                // carries no description here.
                                testSendInserted.UpdateTestResult(TestResult.FAIL);
                                testSendInserted.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADT/1e for " + (j + 1).ToString() + " time.");
                                testResponseTime.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(testSendInserted);
                            qITest.AddTest(testResponseTime);
                        }


                        // Takes every ADT/1e packet in the phase, including ones outside the five
                        // sequences.
                        var listenSndADT1e = phaseControl.qIMsgs.FindAll((x) => x.msgType == MsgType.RP_2_ADT_1e).ToList();
                        List<QIMsg> lstresponse = new List<QIMsg>();
                        foreach (var item in listenSndADT1e)
                        {
                            // Unanswered packets are skipped, so indices 0 and 4 below refer to
                            // the first and fifth answered packets.
                            var Rpkt = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, item, MsgDecodedEnum.TestActuallyAsPmu);
                            if (Rpkt != null)
                                lstresponse.Add(Rpkt);
                        }
                        if (lstresponse.Count >= 5)
                        {
                            // Span from the first to the fifth response start; starts at 5 and 70
                            // give 65, which is not below 60 and fails.
                            double d = lstresponse[4].dStartTime - lstresponse[0].dStartTime;
                            if (d < 60)
                            {
                            }
                            else
                            {
                                testResponseTiming.UpdateTestDesc("5 responses not received within 60 sec");
                                testResponseTiming.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(testResponseTiming);
                            }
                        }
                        else
                        {
                            // Fewer than five responses produces the same failure text as an
                            // overlong span.
                            testResponseTiming.UpdateTestDesc("5 responses not received within 60 sec");
                            testResponseTiming.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(testResponseTiming);
                        }
                    }
                    else
                    {
                        // The phase was found but has no first ADT/1e packet.
                        testSendADT1e.UpdateTestResult(TestResult.FAIL);
                        testSendADT1e.UpdateTestDesc("Tester unable to send ADT/1e data packet.");
                        qITest.AddTest(testSendADT1e);
                    }
                }
                else
                {
                    // No Power Transfer phase containing an ADT/1e packet was found.
                    testPowerTransfer.UpdateTestResult(TestResult.FAIL);
                    testPowerTransfer.UpdateTestDesc("Tester unable to send ADT/1e data packet.");
                    qITest.AddTest(testPowerTransfer);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.M_Error, testCase.TestId + "--> ValidateTest()" + ex.ToString());
            }

            return bPass;

        }

        /// <summary>
        /// Builds two expected indications, RP/0 CE hold-off (1) and ADT/1e (2), with the count of
        /// 2 matching the list; ExecuteTestcase in this file does not pass it to the wait.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsg = new List<StatusMessageElement>();

            StatusMessageElement indMsgEstablishCommunications = new StatusMessageElement(MsgType.RP_0_CE_POWER_CONTROL_HOLD_OFF, false, 1, MsgDecodedEnum.TestActuallyAsPmu);
            indMsgEstablishCommunications.strReceivedExpData = "Tester establishes Communication with BSUT.";
            indMsgEstablishCommunications.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMsg.Add(indMsgEstablishCommunications);

            StatusMessageElement indMsgConfiguration = new StatusMessageElement(MsgType.RP_2_ADT_1e, false, 2, MsgDecodedEnum.TestActuallyAsPmu);
            indMsgConfiguration.strReceivedExpData = "Tester sent ADT/1e data packet.";
            indMsgConfiguration.strNotreceivedExpData = "Tester yet to send ADT/1e data packet, please adjust the coil!";
            lstStatusMsg.Add(indMsgConfiguration);
            return new StatusMessage(lstStatusMsg, 2);
        }
    }
}
