/*
 * Runs one compliance scenario in which the tester is given the Illegal_DSR_ACK selector, captures
 * traffic on the P1u coil, and then grades the capture. ExecuteTestcase wraps the capture in
 * Start_Service and Stop_Service. When the case is selected, it stores one QIvalidationhelper
 * holding the captured messages. ValidateTest() passes that helper to the two-argument overload,
 * which adds up to four sub-results to the case's result object. AddStatusMsgs gives
 * waitforvalidMsgs the packets to wait for and the prompts to show. ExecuteTestcase must run
 * first; otherwise the helper list is empty and the case is reported as ERR.
 */
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
   /// <summary>
   /// Compliance case TD_8_3_5 variant: the tester injects DSR (acknowledge) packets in negotiation
   /// in place of SRQ/GP; the flow mirrors the ADC variant.
   /// </summary>
   internal class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_005 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return this.testObj; } set { this.testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return this.m_ObjComm; } set { this.m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return this._qivalidation; } set { this._qivalidation = value; } }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// The helper list starts empty, and ValidateTest() reads an empty list as a capture or
        /// setup error.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_005()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool testStatus = false;
            // Start_Service runs before the selection check, and Stop_Service runs after it either
            // way, so an unselected case still opens and closes the service.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if(testCase.TestResultObject.m_IsSelected)
            {
                List<byte> additionalTestCaseData = new List<byte>();
                // Unlike the ADC variant, no payload bytes follow the Illegal_DSR_ACK selector.
                additionalTestCaseData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_DSR_ACK);
                
                // The earlier tester configuration is cleared before the new case starts, so
                // injected data from a previous case does not carry over.
                ObjComm.objTester.ClearPrevTestCase();
                // additionalTestCaseData carries only the Illegal_DSR_ACK selector bytes to the
                // tester.
                ObjComm.StartTestCase_V_1_3(5, CoilType.P1u,SectionID.AT,false,false,additionalTestCaseData);
                // The gap is 78 minus the DSR packet length, which holds the start-to-start period
                // near 78.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.DSR_Pkt_length);
                // The TPR_1A reference is inserted, then removed to the P1u coil after 500 ms,
                // before capture begins.
                ObjComm.Pol_UserInteractions(TestAction.InsertEOL, CoilType.TPR_1A);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveEOL, CoilType.P1u);
                // Returns whether or not the DSR element was seen within the one-minute limit, so
                // validation must cope with a partial capture.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Exactly one helper is added per selected run; validation reads only index 0.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.P1u));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return testStatus;
        }
        public bool ValidateTest()
        {
            bool testStatus = false;
            // In manual mode nothing is graded, false is returned, and the result object keeps its
            // previous state.
            if(!IsManualMode)
            {
                if(qIvalidationhelpers.Count>0)
                {
                    // The overload never sets its status to true, so this is always false; the
                    // verdict is carried by TestResultObject.
                    testStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the aggregate result that the added sub-results built up on the
                    // result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }            
            return testStatus;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool testStatus = false;
            try
            {
                 QITestResult _test_01 = new QITestResult("TD_8_3_5 : Verify Data Stream Response packet", 1);
                 QITestResult _test_02 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                 QITestResult _test_03 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                 QITestResult _test_04 = new QITestResult("TD_8_3_5 : Verify timing of consecutive DSR packets", 4);                


                // Uses the first Negotiation phase in the capture.
                QIPhaseControl negobeginQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0);
                // Without a Negotiation phase, only step 1 is recorded, as ERR; steps 2 to 4 are
                // never added.
                if (negobeginQIPhase!=null)
                {
                    QIMsg dsrQImsg = ObjComm.objhelper.GetExpectedPacketfromPhase(negobeginQIPhase, MsgType.DataStreamResponse, 1);
                    if(dsrQImsg!=null)
                    {
                        _test_01.UpdateTestResult(TestResult.PASS);
                        _test_01.UpdateTestDesc("Tester sent DSR packet at " + FormatTime(dsrQImsg.dStartTime, Units.SEC),-1);
                        // The start time fills both timing slots, so the trace mark is a single
                        // point.
                        ModuleHelper.Map_TestResult_Index_Timing(_test_01, dsrQImsg.GlobalPktIndex, dsrQImsg.dStartTime, dsrQImsg.dStartTime);
                        qITest.AddTest(_test_01);
                        List<QIMsg> dsrQIMsgs = negobeginQIPhase.qIMsgs.FindAll(x => x.msgType == MsgType.DataStreamResponse);

                        if (dsrQIMsgs.Count > 0)
                        {
                            // T_terminate is measured from the last DSR in the phase.
                            dsrQImsg = dsrQIMsgs.Last();
                            // The first DSR's start and stop times anchor step 4 in the trace.
                            ModuleHelper.Map_TestResult_Index_Timing(_test_04, dsrQIMsgs.First().GlobalPktIndex, dsrQIMsgs.First().dStartTime, dsrQIMsgs.First().dStopTime);
                        }
                        else
                            dsrQImsg = null;
                        // The description of the consecutive DSR packets is written before the
                        // timing check grades them.
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(_test_04, dsrQIMsgs);
                        // DSR starts must be about 60 apart, with a tolerance of 20.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(_test_04, dsrQIMsgs, 60, 20);

                        // Step 4 is added before step 2, so the results appear in the order 1, 4,
                        // 2, 3.
                        qITest.AddTest(_test_04);

                        // Searches for a Good phase from the negotiation phase's index onward;
                        // with no Good phase, no detach is found and the else branch runs.
                        QIPhaseControl goodQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Good, negobeginQIPhase.index, 1);
                        QIMsg detachQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(goodQIPhase, MsgType.Detach, 1);
                        if(detachQIMsg!=null)
                        {
                            // dsrQImsg is the last DSR of the phase, or null when the FindAll list
                            // was empty.
                            ObjComm.objhelper.GetT_terminate(_test_02, detachQIMsg, dsrQImsg);
                            // Finds the PRx Configuration packet that comes before the detach,
                            // using the detach's message index as the search point.
                            QIMsg cfgqiMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRx, 0, detachQIMsg.iMsgInd);

                            // Example: a CFG start at 10.0 s and a detach at 75.5 s give 65.5,
                            // which is over 60, so step 2 becomes ERR.
                            double posttime = detachQIMsg.dStartTime;
                            double? pretime = cfgqiMsg?.dStartTime;
                            // A missing CFG gives a null difference, and the 60 s check is then
                            // skipped.
                            double? currenttime = posttime - pretime;

                            // A detach more than 60 s after the CFG start is recorded as ERR.
                            if (currenttime > 60.0)
                            {
                                _test_02.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                _test_02.UpdateTestResult(TestResult.ERR);
                                // cfgqiMsg cannot be null here, because a null difference makes
                                // the comparison above false.
                                ModuleHelper.Map_TestResult_Index_Timing(_test_02, detachQIMsg.GlobalPktIndex, detachQIMsg.dStartTime, cfgqiMsg.dStartTime);
                            }
                            // Step 2 is added in any case; when the 60 s check does not trigger,
                            // its result is whatever GetT_terminate recorded.
                            qITest.AddTest(_test_02);
                        }
                        else
                        {
                            // No Good phase after negotiation, or none with a detach packet.
                            _test_02.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms", -1);
                            // A missing detach is graded FAIL, while the missing-DSR branches use
                            // ERR.
                            _test_02.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(_test_02);
                        }


                    }
                    else
                    {
                        // With no DSR, steps 2 and 4 are skipped, but the SRQ/GP check below still
                        // runs.
                        _test_01.UpdateTestResult(TestResult.ERR);
                        _test_01.UpdateTestDesc("Tester unable to send Data Stream Response packet ,Verify the setup and rerun", -1);
                        qITest.AddTest(_test_01);
                    }
                    // The absence of SRQ/GP is checked in the Power_Control phase before
                    // negotiation, whether or not a DSR was found.
                    QIPhaseControl prevphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Control, negobeginQIPhase.index);
                    if(prevphase!=null)
                    {
                        // Collects every SpecificRequest packet of the Power_Control phase; each
                        // one's request code is then checked for GP.
                        List<QIMsg> srqgpQIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(prevphase.qIMsgs, MsgType.SpecificRequest);
                        QIMsg gppacket = null;
                        foreach (var srqPacket in srqgpQIMsgs)
                        {
                            QIMsgElement reqcode = ObjComm.objhelper.GetQIdecodedElement(srqPacket.iMsgElements, MsgDecodedEnum.SRQ_Req_code);
                            // Request code 1 is treated as GP; its presence means the DSR did not
                            // replace it.
                            if(reqcode.DecodedVal==1)
                            {
                                gppacket = srqPacket;
                                _test_03.UpdateTestDesc("Tester sent SRQ/gp data packet at "+FormatTime(gppacket.dStartTime, Units.SEC), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(_test_03, gppacket.GlobalPktIndex, gppacket.dStartTime, gppacket.dStopTime);
                                // Only the first GP packet is kept, with its description and
                                // timing.
                                break;
                            }
                        }

                        // A GP packet found keeps the description set in the loop and marks step 3
                        // ERR.
                        if (gppacket != null)
                            _test_03.UpdateTestResult(TestResult.ERR);
                        else
                        {
                            _test_03.UpdateTestResult(TestResult.PASS);
                            _test_03.UpdateTestDesc("SRQ/GP packet is replaced with DSR packet", -1);
                        }

                    }
                    else
                    {
                        // With no Power_Control phase before negotiation there is no SRQ to find,
                        // and that counts as PASS.
                        _test_03.UpdateTestResult(TestResult.PASS);
                        _test_03.UpdateTestDesc("Tester havent send SRQ/GP data packet.",-1);
                    }
                    // Step 3 is added in both branches, after steps 1, 4 and 2.
                    qITest.AddTest(_test_03);
                }
                else
                {
                    // Same outcome as a missing DSR, because with no negotiation phase there is no
                    // phase to search for one.
                    _test_01.UpdateTestResult(TestResult.ERR);
                    _test_01.UpdateTestDesc("Tester unable to send Data Stream Response packet ,Verify the setup and rerun", -1);
                    qITest.AddTest(_test_01);
                }
            }
            catch (Exception ex)
            {
                // Sub-results added before an exception stay on qITest; the exception is only
                // logged, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(
                    DebugModeType.ALWAYS, testCase.TestId.ToString() + "--> ValidateTest()" + ex);                
            }
            return testStatus;
        }
        /// <summary>
        /// Builds the prompt set shown while waitforvalidMsgs runs: one message for when the DSR
        /// arrives and one for while it is still awaited.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SMEs = new List<StatusMessageElement>();
            // Capture waits for a single DSR element.
            StatusMessageElement DSR_SME = new StatusMessageElement(MsgType.DataStreamResponse, false, 1,MsgDecodedEnum.Rsrvd5,null);
            DSR_SME.strReceivedExpData = "Tester sent DSR data packet.";
            DSR_SME.strNotreceivedExpData = "Tester yet to send DSR data packet, please adjust the coil!";
            SMEs.Add(DSR_SME);
            // The count 1 matches the single element in the list.
            return new StatusMessage(SMEs, 1);
        }
    }
}
