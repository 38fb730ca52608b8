/*
 * Runs one Qi base-station test in the same two stages as the other test cases: ExecuteTestcase
 * captures messages, and ValidateTest then judges the first capture. Before starting tester
 * scenario 5, it builds extra test data from the ADC enum plus two fixed bytes and sets the
 * tester's packet-to-packet gap from the ADC packet length. Validation searches the first
 * Negotiation phase for Auxiliary Data Control packets and checks their spacing. It then looks for
 * a Detach in a following Good phase to measure T_terminate, and checks that the Power_Control
 * phase before negotiation carries no SRQ/gp packet. Up to four sub-tests are reported through
 * TestResultObject.
 */
using QiDataModel.QITestCases;
using TeldeVio;
using AppFrameWork;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_008 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return this.testObj; } set { this.testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return this.m_ObjComm; } set { this.m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return this._qivalidation; } set { this._qivalidation = value; } }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_008()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool testStatus = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if(testCase.TestResultObject.m_IsSelected)
            {
                // The empty list is replaced by the bytes from EnumDecodeV_1_3, and two 0x10 bytes
                // are then appended before the list goes to StartTestCase_V_1_3.
                List<byte> additionalTestCaseData = new List<byte>();
                additionalTestCaseData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.ADC);
                additionalTestCaseData.Add(0x10);
                additionalTestCaseData.Add(0x10);
                // Clears the tester's previous test case before the new one is started with the
                // extra data.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.StartTestCase_V_1_3(5, CoilType.P1u, SectionID.AT,false,false, additionalTestCaseData);
                // The gap is 78 minus the ADC packet length, so packet length plus gap totals 78.
                // Example: a length of 18 gives a gap of 60.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78- (int)ObjComm.QITimingParameters.ADC_Pkt_length);
                ObjComm.Pol_UserInteractions(TestAction.InsertEOL, CoilType.TPR_1A);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveEOL, CoilType.P1u);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.P1u));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return testStatus;
        }
        public bool ValidateTest()
        {
            bool testStatus = false;
            if(!IsManualMode)
            {
                // Only the first stored capture is validated; an empty list is reported as ERR
                // below.
                if(qIvalidationhelpers.Count>0)
                {
                    testStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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
        /// <summary>
        /// Sub-tests 1, 2 and 4 depend on finding an ADC packet. Sub-test 3 runs whenever a
        /// Negotiation phase exists, even if sub-test 1 fails.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool testStatus = false;
            try
            {
                QITestResult _test_01 = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Control packet", 1);
                QITestResult _test_02 = new QITestResult("TD_8_3_5 : Measure T_terminate", 2);
                QITestResult _test_03 = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3);
                QITestResult _test_04 = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADC packets", 4);


                // Finds the first Negotiation phase, searching from phase index 0; every later
                // lookup is anchored to its index.
                QIPhaseControl negobeginQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 0);
                if (negobeginQIPhase != null)
                {
                    QIMsg adcQImsg = ObjComm.objhelper.GetExpectedPacketfromPhase(negobeginQIPhase, MsgType.AuxiliaryDataControl, 1);
                    if (adcQImsg != null)
                    {
                        _test_01.UpdateTestResult(TestResult.PASS);
                        _test_01.UpdateTestDesc("Tester sent ADC packet at " + FormatTime(adcQImsg.dStartTime, Units.SEC), -1);
                        // The ADC start time is passed as both the start and the stop time of the
                        // mapped range.
                        ModuleHelper.Map_TestResult_Index_Timing(_test_01, adcQImsg.GlobalPktIndex, adcQImsg.dStartTime, adcQImsg.dStartTime);
                        qITest.AddTest(_test_01);
                        // Collects every ADC packet in the phase. The last one becomes the
                        // reference for T_terminate, and the first one anchors sub-test 4.
                        List<QIMsg> adcQIMsgs = negobeginQIPhase.qIMsgs.FindAll(x => x.msgType == MsgType.AuxiliaryDataControl);

                        if (adcQIMsgs.Count > 0)
                        {
                            adcQImsg = adcQIMsgs.Last();
                            ModuleHelper.Map_TestResult_Index_Timing(_test_04, adcQIMsgs.First().GlobalPktIndex, adcQIMsgs.First().dStartTime, adcQIMsgs.First().dStartTime);
                        }
                        else
                            adcQImsg = null;
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(_test_04, adcQIMsgs);
                        // Checks the spacing of consecutive ADC packets against the values 60 and
                        // 20.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(_test_04, adcQIMsgs, 60, 20);

                        qITest.AddTest(_test_04);

                        // A Good phase after negotiation is where the detach is expected; if none
                        // is found, or it holds no detach packet, step 2 fails as no termination.
                        QIPhaseControl goodQIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Good, negobeginQIPhase.index, 1);
                        QIMsg detachQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(goodQIPhase, MsgType.Detach, 1);
                        if (detachQIMsg != null)
                        {
                            // T_terminate is measured from the last ADC packet to the Detach.
                            ObjComm.objhelper.GetT_terminate(_test_02, detachQIMsg, adcQImsg);
                            // Finds the latest PRx Configuration packet before the Detach's
                            // message index, so the overall detach time can be checked against it.
                            QIMsg cfgqiMsg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PRx, 0, detachQIMsg.iMsgInd);

                            double posttime = detachQIMsg.dStartTime;
                            // Without a Configuration packet, pretime and currenttime are null and
                            // null > 60.0 is false, so no ERR is raised. Example: Configuration at
                            // 2.0 s and Detach at 65.5 s gives 63.5, which is ERR.
                            double? pretime = cfgqiMsg?.dStartTime;
                            double? currenttime = posttime - pretime;

                            if (currenttime > 60.0)
                            {
                                _test_02.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet", -1);
                                _test_02.UpdateTestResult(TestResult.ERR);
                                // The Configuration start time is passed as the stop time, so the
                                // mapped range covers both packets.
                                ModuleHelper.Map_TestResult_Index_Timing(_test_02, detachQIMsg.GlobalPktIndex, detachQIMsg.dStartTime, cfgqiMsg.dStartTime);
                            }
                            qITest.AddTest(_test_02);
                        }
                        else
                        {
                            // Also reached when no Good phase follows negotiation, because the
                            // Detach lookup is then made on a null phase.
                            _test_02.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms", -1);
                            _test_02.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(_test_02);
                        }


                    }
                    else
                    {
                        _test_01.UpdateTestResult(TestResult.ERR);
                        _test_01.UpdateTestDesc("Tester unable to send Auxiliary Data Control packet ,Verify the setup and rerun", -1);
                        qITest.AddTest(_test_01);
                    }
                    // Searches backward from the Negotiation phase for the Power_Control phase
                    // that should have carried the tester's SRQ packets.
                    QIPhaseControl prevphase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Control, negobeginQIPhase.index);
                    if (prevphase != null)
                    {
                        List<QIMsg> srqgpQIMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(prevphase.qIMsgs, MsgType.SpecificRequest);
                        QIMsg gppacket = null;
                        foreach (var srqPacket in srqgpQIMsgs)
                        {
                            QIMsgElement reqcode = ObjComm.objhelper.GetQIdecodedElement(srqPacket.iMsgElements, MsgDecodedEnum.SRQ_Req_code);
                            // A SpecificRequest packet whose request code decodes to 1 is taken as
                            // SRQ/gp; only the first match is kept.
                            if (reqcode.DecodedVal == 1)
                            {
                                gppacket = srqPacket;
                                _test_03.UpdateTestDesc("Tester sent SRQ/gp data packet at " + FormatTime(gppacket.dStartTime, Units.SEC), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(_test_03, gppacket.GlobalPktIndex, gppacket.dStartTime, gppacket.dStartTime);
                                break;
                            }
                        }

                        // Finding SRQ/gp is an ERR, because the tester was expected to send ADC in
                        // its place. A missing Power_Control phase also counts as PASS.
                        if (gppacket != null)
                            _test_03.UpdateTestResult(TestResult.ERR);
                        else
                        {
                            _test_03.UpdateTestResult(TestResult.PASS);
                            _test_03.UpdateTestDesc("SRQ/GP packet is replaced with ADC packet", -1);
                        }

                    }
                    else
                    {
                        _test_03.UpdateTestResult(TestResult.PASS);
                        _test_03.UpdateTestDesc("Tester havent send SRQ/GP data packet.", -1);
                    }
                    qITest.AddTest(_test_03);
                }
                else
                {
                    // Without a Negotiation phase, only sub-test 1 is reported; sub-tests 2 to 4
                    // are never added.
                    _test_01.UpdateTestResult(TestResult.ERR);
                    _test_01.UpdateTestDesc("Tester unable to send Auxiliary Data Control packet ,Verify the setup and rerun", -1);
                    qITest.AddTest(_test_01);
                }
            }
            catch (Exception ex)
            {
                // Logs with TestId; the method still returns false, and sub-tests already added
                // stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(
                    DebugModeType.ALWAYS, testCase.TestId.ToString() + "--> ValidateTest()" + ex);
                
            }
            return testStatus;
        }
        /// <summary>
        /// The wait list holds a single ADC expectation, and the count of 1 passed to StatusMessage
        /// matches it.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> SMEs = new List<StatusMessageElement>();
            StatusMessageElement USE_SME = new StatusMessageElement(MsgType.AuxiliaryDataControl, false, 1,MsgDecodedEnum.Rsrvd5,null);
            USE_SME.strReceivedExpData = "Tester sent ADC data packet.";
            USE_SME.strNotreceivedExpData = "Tester yet to send ADC data packet, please adjust the coil!";
            SMEs.Add(USE_SME);
            return new StatusMessage(SMEs, 1);
        }
    }
}
