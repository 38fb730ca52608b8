/*
 * Runs and checks a renegotiation timing test. The tester is first set to loop one packet, the
 * V1.3 flow is started, load and load-off are driven, and the messages captured during a wait with
 * the value 180 are stored as one QIvalidationhelper. Validation needs a power transfer phase and
 * then a renegotiation phase. It checks when the NegotiatePkt arrives relative to the Detach
 * command, the spacing of consecutive NegotiatePkt packets, and the ACK response time of the first
 * five. ValidateTest() must follow ExecuteTestcase because it reads the first stored helper, and
 * results are recorded as numbered sub-results on the test's result object.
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
    ///  S14_TIM_001: Power Transfer Renegotiation timeout
    /// </summary>
    class TD_8_4_35_TEST_PTX_CPX_POW_S14_TIM_001 : iTestCase
    {
        #region Properties
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Each ExecuteTestcase call on a selected test appends a helper, but only element 0 is
        /// ever validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;


        /// <summary>
        /// Takes the tester communication object from the static GetTesterCommCfgObject(false) call
        /// and starts with an empty capture list, which ValidateTest treats as a failed capture.
        /// </summary>
        public TD_8_4_35_TEST_PTX_CPX_POW_S14_TIM_001()
        {
            // Singleton
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool pass = false;

            // The service is started and stopped whether or not the test is selected. An
            // unselected run stores no helper.
            ObjComm.Start_Service(testCase.TestId,null,false,95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                ///Begin test preparations, utilize ux_
                ///
                ///Start the test at B3.1 Baseload signal then force Tester to send 5 NEGO packets with only idle ACK.
                List<QiPacket> sendinPkts = new List<QiPacket>();
                // The header values and one-byte payload are passed as they stand, and
                // PreambleCount is set to 0 before the packet is queued.
                QiPacket Idleack = new QiPacket(3, 0x00, 0x09, 0x00, false, false);
                Idleack.payload =  new List<byte>() { 0x00};
                Idleack.PreambleCount = 0;
                sendinPkts.Add(Idleack);
                // The packet list goes straight to the tester here: it is cleared, then given the
                // single-packet list to loop on its timer. All of this happens before
                // StartTestCase_V_1_3, which is called without a packet list.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.NONE, sendinPkts);
                
                CoilType bsutcoiltype = CoilType._15W_BC;
                //Start the test at B3.1
                ObjComm.StartTestCase_V_1_3(52, bsutcoiltype,SectionID.SectionNumber_11, true, false);

                //Step1: Give load from DUT
                ObjComm.Pol_UserInteractions(TestAction.Load, CoilType.TestCoil_Of_PowerClass_0, true, true);
                //Step2: Wait for some time and give Loadoff from DUT
                ObjComm.WaitFor(500);
                // The order is load with the power-class-0 test coil, WaitFor(500), then load-off
                // with the BSUT coil, and only then the capture wait.
                ObjComm.Pol_UserInteractions(TestAction.LoadOff, bsutcoiltype, true, true);
                ///Wait till 180 sec to complete the test
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount,AddStatusMsgs());

                // Read only after the wait returns, then tagged with ComplianceSubtestEnum.NONE
                // and the coil type for validation.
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
            // Manual mode leaves the result untouched. Otherwise an empty helper list forces an
            // overall FAIL with a re-run hint.
            bool pass = false;
            /// Validating the Test manually.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    pass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes TestResultObject's own current TestResult back through
                    // UpdateTestResult after the sub-results were added.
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
            // Sub-results are numbered 1 to 3 and added to qITest as they are decided. A failed
            // phase check skips all checks below it.
            bool pass = false;
            try
            { 
               //Power Transfer Renegotiation
               QITestResult qIT = new QITestResult("TD_8_4_35 : Verify Power Transfer Phase", 1);
               QITestResult tCMD_PT = new QITestResult($"TD_8_4_35 : Verify NEGO packet", 2);
               QITestResult tCMD_Response = new QITestResult($"TD_8_4_35 : Verify T_Response of NEGO packet", 3);


                // Only the presence of a power transfer phase is required. Its index is then
                // passed to the Detach and RenegotiationPhase lookups that follow.
                QIPhaseControl qIPhasePType_PT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
                if (qIPhasePType_PT != null)
                {
                    
                    qIT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIT);

                    List<QIMsg> qIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime > qIPhasePType_PT.qIMsgs.First().dStartTime);

                    //Verify the Detach packet during Renegotiation  or else verfiy RPP timeout 2.9s)
                    QIPhaseControl qIPhase_Detach = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, qIPhasePType_PT.index);
                    if (qIPhase_Detach != null)
                        qIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime > qIPhasePType_PT.qIMsgs.First().dStartTime && x.dStartTime < qIPhase_Detach.qIMsgs.First().dStartTime);

                    // Without a renegotiation phase the else branch sets the same qIT object,
                    // already added as PASS, to FAIL and adds it again.
                    QIPhaseControl qIphasetype_READ_PING = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,Phase_Type.RenegotiationPhase, qIPhasePType_PT.index);

                    if (qIphasetype_READ_PING != null)
                    {
                       
                        //Check the BSUT responded with which type of packet
                        QIMsg objdetachcommand = ObjComm.objhelper.GetExpectedQIMessage(qIvalidationhelper.qIMsgs,MsgType.CommandPkt, MsgDecodedEnum.Detach_ReasonField);
                        // Both lookups search the whole capture, not only the span between the
                        // phases.
                        QIMsg objrenegotiationpkt = ObjComm.objhelper.GetExpectedQIMessage(qIvalidationhelper.qIMsgs,MsgType.NegotiatePkt, MsgDecodedEnum.RenegotiatePkt);

                        if (objrenegotiationpkt!=null)
                        {
                            if (objrenegotiationpkt != null && objdetachcommand != null)
                            {
                                // The NegotiatePkt must start strictly between 1 s and 5 s after
                                // the Detach command starts. For example, Detach at 20.0 s gives
                                // the open window 21.0–25.0 s, so 23.4 s passes and 25.0 s fails.
                                // If no Detach command was found, this branch sets neither verdict
                                // nor text on result 2.
                                if (objrenegotiationpkt.dStartTime < objdetachcommand.dStartTime + 5 && objrenegotiationpkt.dStartTime > objdetachcommand.dStartTime + 1) //pkt < 5 sec and > 1 sec-- Pass
                                    tCMD_PT.UpdateTestResult(TestResult.PASS);
                                else
                                    tCMD_PT.UpdateTestResult(TestResult.FAIL);
                                tCMD_PT.UpdateTestDesc("NEGO packet is observed at " + ModuleHelper.FormatTime(objrenegotiationpkt.dStartTime, Units.SECONDS) + $" Limits[ {ModuleHelper.FormatTime(objdetachcommand.dStartTime + 1, Units.SECONDS)}~{ModuleHelper.FormatTime(objdetachcommand.dStartTime + 5, Units.SECONDS)} ]");
                                //Map the results of product command.
                                ModuleHelper.Map_TestResult_Index_Timing(tCMD_PT, objrenegotiationpkt.GlobalPktIndex, objrenegotiationpkt.dStartTime, objrenegotiationpkt.dStopTime);
                            }
                        }
                        else
                        {
                            // With no NegotiatePkt found, result 2 is failed here, but the
                            // consecutive-timing check below still receives it.
                            tCMD_PT.UpdateTestResult(TestResult.FAIL);
                            tCMD_PT.UpdateTestDesc("Tester unable to send NEGO packet .");
                        }

                        //Verify the prior 5 NEGO packets to Detach or entering READ_PING phase
                        List<QIMsg> lstNegoPkts = null;
                        // The NEGO window runs from the start of the power transfer phase to the
                        // start of the Detach phase after renegotiation, both ends included, or to
                        // the end of the capture when there is no such Detach phase.
                        QIPhaseControl qiphaseTYPE_D = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Detach, qIphasetype_READ_PING.index);
                        if (qiphaseTYPE_D != null)
                            lstNegoPkts = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qIPhasePType_PT.qIMsgs.First().dStartTime && x.dStartTime <= qiphaseTYPE_D.qIMsgs.First().dStartTime);
                        else
                            lstNegoPkts = qIvalidationhelper.qIMsgs.FindAll(x => x.dStartTime >= qIPhasePType_PT.qIMsgs.First().dStartTime);


                        // Only NegotiatePkt messages in that window are kept.
                        List<QIMsg> qIMsgs3 = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(lstNegoPkts, MsgType.NegotiatePkt);
                        //Verify the timing between consecutive NEGO packets
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(tCMD_PT, qIMsgs3, 3000, 2000);
                        qITest.AddTest(tCMD_PT);

                        // Response limits come from a new QIProtocolTimeParams instance, and both
                        // ends are exclusive. For example, a packet stopping at 30.000 s with its
                        // ACK at 30.015 s gives 0.015 s, which is PASS only if strictly inside the
                        // limits and UNKNOWN otherwise.
                        QIProtocolTimeParams qITP = new QIProtocolTimeParams();
                        ///Verify the T_Response timing
                        if (qIMsgs3.Count >= 5)
                        {
                            
                            // Only the first five NegotiatePkt messages are timed, even if more
                            // were captured. Each pass builds a new result numbered 3, so five
                            // entries are added.
                            for (int i = 0; i < 5; i++)
                            {
                                tCMD_Response = new QITestResult($"TD_8_4_35 : Verify T_Response of NEGO packet", 3);

                                double nTResponse0 = 0;
                                // The ACK is searched for in the NEGO window list, not the whole
                                // capture.
                                QIMsg qimsgres = ObjComm.objhelper.GetQImessageResponse(lstNegoPkts,qIMsgs3[i],MsgDecodedEnum.BSUTAckType_ACK);
                                if (qimsgres != null)
                                {
                                    nTResponse0 = qimsgres.dStartTime - qIMsgs3[i].dStopTime;
                                    if (nTResponse0 < qITP.t_Response_max && nTResponse0 > qITP.t_Response_min) //Pass
                                        tCMD_Response.UpdateTestResult(TestResult.PASS);
                                    else
                                        tCMD_Response.UpdateTestResult(TestResult.UNKNOWN);

                                    tCMD_Response.UpdateTestDesc("Measured T_response for NEGO packet is " + ModuleHelper.FormatTime(nTResponse0, Units.SECONDS) + " at " + ModuleHelper.FormatTime(qimsgres.dStartTime, Units.SECONDS));
                                    //Map the results of NEGO
                                    ModuleHelper.Map_TestResult_Index_Timing(tCMD_Response, qimsgres.GlobalPktIndex, qimsgres.dStartTime, qimsgres.dStopTime);
                                }
                                else
                                {
                                    tCMD_Response.UpdateTestResult(TestResult.FAIL);
                                    tCMD_Response.UpdateTestDesc("Unable to measure Tresponse since no response is observed for NEGO packet at " + ModuleHelper.FormatTime(qIMsgs3[i].dStartTime, Units.SECONDS));
                                }
                                qITest.AddTest(tCMD_Response);
                            }
                        }
                        else
                        {
                            // With fewer than five NegotiatePkt messages, a single FAIL entry
                            // numbered 3 is added and no response time is measured, even for the
                            // packets that exist.
                            tCMD_Response.UpdateTestResult(TestResult.FAIL);
                            tCMD_Response.UpdateTestDesc("Tester unable to send atleast 5 NEGO packets.");
                            qITest.AddTest(tCMD_Response);// Updating the test results to base test
                        }
                    }
                    else
                    {
                        qIT.UpdateTestResult(TestResult.FAIL);
                        qIT.UpdateTestDesc("BSUT could not enter into Renegotiation Phase.");
                        qITest.AddTest(qIT);
                    }
                }
                else
                {
                    qIT.UpdateTestResult(TestResult.FAIL);
                    // Without a power transfer phase, only sub-result 1 is recorded and no timing
                    // is checked.
                    qIT.UpdateTestDesc("BSUT could not enter into Power Transfer Phase.");
                    qITest.AddTest(qIT);
                }
            }
            catch (Exception exp)
            {
                // An exception during the checks is logged with the test id, and the results added
                // before it stay on qITest.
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
            // Builds the capture prompts: element 1 watches for an ACKed Configuration packet
            // showing communication is up, and element 2 for an ACKed NegotiatePkt.
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement obj1 = new StatusMessageElement(MsgType.Configuration, false, 1,MsgDecodedEnum.BSUTAckType_ACK);
            obj1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            obj1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(obj1);

           
            StatusMessageElement obj2 = new StatusMessageElement(MsgType.NegotiatePkt, false, 2, MsgDecodedEnum.BSUTAckType_ACK);
            obj2.strReceivedExpData = "Tester sent NEGO data packet.";
            obj2.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            statusMessageElements.Add(obj2);

            // The two elements are wrapped into the StatusMessage together with the value 2.
            StatusMessage obj = new StatusMessage(statusMessageElements,2);

            return obj;
        }

    }
}
