/*
 * Runs one compliance check in which the tester sends ADC/auth packets during the Power Transfer
 * phase, then grades what was captured. ExecuteTestcase starts the service, configures the tester
 * with an extended-ID payload, has the operator remove and insert the BSUT, and waits for the
 * packets listed by AddStatusMsgs. It then stores the captured messages as one QIvalidationhelper.
 * ValidateTest reads the first stored helper and adds sub-results to the test's QITestResult: the
 * phase, the first ADC packet, five EXT_2/RP_0/ADC sequences with their response times, and the
 * spread of the responses. ExecuteTestcase must run before ValidateTest on the same instance.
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
    /// Implements iTestCase, so the host sets testCase and then calls ExecuteTestcase and
    /// ValidateTest.
    /// </summary>
    class TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_002 : iTestCase
    {
        /// <summary>
        /// Tester configuration, taken from GetTesterCommCfgObject in the constructor; every send,
        /// wait and lookup goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        #region MemberVariables
        /// <summary>
        /// Captures from ExecuteTestcase, one entry per selected run; ValidateTest reads only index
        /// 0.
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
        /// The list starts empty, so if ExecuteTestcase captures nothing, ValidateTest records a
        /// FAIL with the "could not capture" text rather than throwing.
        /// </summary>
        public TD_8_4_33_TEST_PTX_CPX_POW_S13_TIM_002()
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
            // An unselected test skips the capture entirely; the service is still started and
            // stopped, and the helper list stays empty.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //V_1_3
                // 1. Initialize the PTx to CPX protocol.
                List<byte> ExtendedID2_22 = new List<byte>();
                // The payload is the byte sequence EnumDecodeV_1_3 returns for ADC, followed by 16
                // and then 18; the order of the Add calls sets the byte order.
                ExtendedID2_22 = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADC);
                ExtendedID2_22.Add((byte)16);
                ExtendedID2_22.Add((byte)18);
                CoilType nCoil = CoilType.REF_COIL;
                // The same byte list is handed over as the extended-ID payload, with the reference
                // coil and Section10.
                ObjComm.StartTestCase_V_1_3(3, nCoil, SectionID.Section10, true, true, ExtendedID2_22, false);

                // 2. Remove BSUT from PTx if needed, Push Remove button. 
                ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.LIFTING);

                // 3. Initialize ADC/auth test.
                // Add necessary test setting to testcase input class                
                ObjComm.WaitFor(500);
                // 4. Once all Test Settings had been applied, insert BSUT into the PTx and push the ReadyToStart button.                
                ObjComm.Pol_UserInteractions(TestAction.Insert, nCoil);
                // The wait is bounded by the two-minute delay parameter, and the AddStatusMsgs
                // list supplies the received/not-received texts for the RP/0 and ADC packets.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());


                // 5. Continue to power transfer......
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, nCoil));
            }

            // Runs on both the selected and unselected paths, pairing every Start_Service with a
            // Stop_Service.
            ObjComm.Stop_Service(testCase.TestId);
            return bPass;
        }

        /// <summary>
        /// In manual mode nothing is evaluated, the stored result is left untouched, and false is
        /// returned.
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
        /// Each level runs only if the one before succeeded; a failure adds a single failing
        /// sub-result at that level and skips everything deeper. Any exception is logged with the
        /// test id, and sub-results already added stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bPass = false;
            try
            {
                QITestResult testPowerTransfer = new QITestResult("TD_8_4_33 : Verify Power Transfer Phase", 1);
                QITestResult testSendADC = new QITestResult("TD_8_4_33 : Verify ADC/auth packet", 2);
                QITestResult testSendInserted = new QITestResult("TD_8_4_33 : Verify Inserted packet sequence", 3);
                QITestResult testResponseTime = new QITestResult("TD_8_4_33 : Measure T_Response of ADC/auth packet", 4);
                QITestResult testResponseTiming = new QITestResult("TD_8_4_33 : Verify ADC/auth response packets timing", 5);
                //take specific phase by giving msg as third param.
                QIPhaseControl phaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.AuxiliaryDataControl, 2,MsgDecodedEnum.Adc);
                if (phaseControl != null)
                {
                    // The phase examined from here on is whatever GetMaxPhaseMsgs returns for the
                    // same phase and packet type, which replaces the lookup result.
                    phaseControl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.AuxiliaryDataControl);
                    testPowerTransfer.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(testPowerTransfer);
                    // Asks for the first ADC packet (index 1) of that phase; its start and stop
                    // times and global index are attached to the sub-result.
                    QIMsg qIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(phaseControl, MsgType.AuxiliaryDataControl, 1);
                    if (qIMsg != null)
                    {
                        testSendADC.UpdateTestResult(TestResult.PASS);
                        testSendADC.UpdateTestDesc("Tester sent ADC/auth packet at "+ ModuleHelper.FormatTime(qIMsg.dStartTime, Units.Milli_Seconds));
                        ModuleHelper.Map_TestResult_Index_Timing(testSendADC, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                        qITest.AddTest(testSendADC);

                        //5. - Hold down until the end of the Power Transfer phase.
                        // 13. - The PTU provides appropriate responses for each ADC/auth packet received.
                        List<MsgType> lstinserted = new List<MsgType>() { MsgType.EXT_2, MsgType.RP_0_CE_POWER_CONTROL_HOLD_OFF, MsgType.AuxiliaryDataControl };
                        List<MsgType> lstmissed = null;

                        // Looks for five occurrences (j = 0..4) and always adds two sub-results
                        // per pass, so ten entries are added even when sequences are absent.
                        for (int j = 0; j < 5; j++)
                        {
                            var qIMsgs = ObjComm.objhelper.GetQImsgSequencefromList(phaseControl.qIMsgs, lstinserted, out lstmissed, j);
                            // Fresh results replace the ones created above for each pass; the
                            // labels come from nthDescription(j + 1), one through five.
                            testSendInserted = new QITestResult("TD_8_4_33 : Verify " + ModuleHelper.nthDescription(j + 1) + " Inserted packet sequence", 3);
                            testResponseTime = new QITestResult("TD_8_4_33 : Measure T_Response of " + ModuleHelper.nthDescription(j + 1) + " ADC/auth packet", 4);
                            if (qIMsgs.Count == lstinserted.Count)
                            {
                                // The last message of the matched sequence is the one whose
                                // ADC_Preamble is checked and whose response is timed.
                                qIMsg = qIMsgs.Last();
                                var idecodedelements = ObjComm.objhelper.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ADC_Preamble);
                                // Passes only when the element exists and equals 0x12; a missing
                                // element is reported as "NA".
                                if ((idecodedelements != null) && (idecodedelements.ParamValue == 0x12))
                                    testSendInserted.UpdateTestResult(TestResult.PASS);
                                else
                                    testSendInserted.UpdateTestResult(TestResult.FAIL);
                                testSendInserted.UpdateTestDesc("Tester set ADC/auth parameter as 0x"+ (idecodedelements != null ? idecodedelements.ParamValue.ToString("X") : "NA") + " , expected is 0x12");
                                ModuleHelper.Map_TestResult_Index_Timing(testSendInserted, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                                // The sequence is marked failed when more than one type is
                                // reported missing; otherwise it passes, and the description
                                // carries the first message's start time.
                                if (lstmissed.Count > 1)
                                {
                                    testSendInserted.UpdateTestResult(TestResult.FAIL);
                                    testSendInserted.UpdateTestDesc("Tester failed to send the sequence of packets " +
                                        "i.e, RP/0 CE ADC/auth");
                                }
                                else
                                {
                                    testSendInserted.UpdateTestResult(TestResult.PASS);
                                    testSendInserted.UpdateTestDesc("Tester sent the sequence of packets " +
                                        "i.e, RP/0 CE ADC/auth at " + ModuleHelper.FormatTime(qIMsgs.First().dStartTime, Units.Milli_Seconds));
                                }

                                QIMsg qIMsgRm = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, qIMsgs.Last());
                                if (qIMsgRm != null)
                                {
                                    // Gap from the end of the sent packet to the start of the
                                    // response; for example, a stop at 1.040 and a response start
                                    // at 1.050 give 0.010. That gap passes only if it lies within
                                    // t_Response_min..t_Response_max, both bounds inclusive.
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
                                    // No matching response is a FAIL, while a response outside the
                                    // window above is only INCOMPLETE.
                                    testResponseTime.UpdateTestResult(TestResult.FAIL);
                                    testResponseTime.UpdateTestDesc("No Response is observed for ADC/auth packet at " + ModuleHelper.FormatTime(qIMsgs.Last().dStartTime, Units.Milli_Seconds));
                                }
                            }
                            else
                            {
                                // A partial match fails both entries; the response-time entry gets
                                // no description or timing on this path.
                                testSendInserted.UpdateTestResult(TestResult.FAIL);
                                testSendInserted.UpdateTestDesc("Tester failed to send the sequence of packets i.e, RP/0 CE ADC/auth for " + (j + 1).ToString() + " time.");
                                testResponseTime.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(testSendInserted);
                            qITest.AddTest(testResponseTime);
                        }


                        // Collects every ADC packet in the phase, not just the five sequences
                        // checked above.
                        var listenSndADC = phaseControl.qIMsgs.FindAll((x) => x.msgType == MsgType.AuxiliaryDataControl).ToList();
                        List<QIMsg> lstresponse = new List<QIMsg>();
                        foreach (var item in listenSndADC)
                        {
                            // Packets with no response are dropped, so lstresponse[0] and
                            // lstresponse[4] are the first and fifth answered packets rather than
                            // the first and fifth sent.
                            var Rpkt = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, item, MsgDecodedEnum.TestActuallyAsPmu);
                            if (Rpkt != null)
                                lstresponse.Add(Rpkt);
                        }
                        if (lstresponse.Count >= 5)
                        {
                            // Span between the first and fifth responses; with starts at 10 and 45
                            // the span is 35, below the 60 limit.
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
                            // Fewer than five answered packets is reported with the same text as a
                            // span that is too long.
                            testResponseTiming.UpdateTestDesc("5 responses not received within 60 sec");
                            testResponseTiming.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(testResponseTiming);
                        }
                    }
                    else
                    {
                        // The phase exists but holds no first ADC packet.
                        testSendADC.UpdateTestResult(TestResult.FAIL);
                        testSendADC.UpdateTestDesc("Tester unable to send ADC/auth data packet.");
                        qITest.AddTest(testSendADC);
                    }
                }
                else
                {
                    // No Power Transfer phase containing an ADC packet was found in the capture.
                    testPowerTransfer.UpdateTestResult(TestResult.FAIL);
                    testPowerTransfer.UpdateTestDesc("Tester unable to send ADC/auth data packet.");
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
        /// Builds the two indications the wait in ExecuteTestcase looks for, in order: RP/0 CE
        /// hold-off (1), then ADC (2). The count of 2 passed to StatusMessage matches the list
        /// length.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsg = new List<StatusMessageElement>();

            StatusMessageElement indMsgEstablishCommunications = new StatusMessageElement(MsgType.RP_0_CE_POWER_CONTROL_HOLD_OFF, false, 1, MsgDecodedEnum.TestActuallyAsPmu);
            indMsgEstablishCommunications.strReceivedExpData = "Tester establishes Communication with BSUT.";
            indMsgEstablishCommunications.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMsg.Add(indMsgEstablishCommunications);

            StatusMessageElement indMsgConfiguration = new StatusMessageElement(MsgType.AuxiliaryDataControl, false, 2, MsgDecodedEnum.TestActuallyAsPmu);
            indMsgConfiguration.strReceivedExpData = "Tester sent ADC data packet.";
            indMsgConfiguration.strNotreceivedExpData = "Tester yet to send ADC data packet, please adjust the coil!";
            lstStatusMsg.Add(indMsgConfiguration);
            return new StatusMessage(lstStatusMsg, 2);
        }
    }
}
