/*
 * Runs one test case in which the tester repeatedly sends an ADT_5 data packet (reported as
 * ADT/3o) during power transfer, and then grades the captured traffic. ExecuteTestcase opens the
 * communication service, sets up the looping packet and walks the operator through coil placement.
 * It then waits using the status list from AddStatusMsgs and stores the captured messages as a
 * QIvalidationhelper. ValidateTest reads the first stored helper and appends sub-results to the
 * case's result object: entry into the P2 phase, the first ADT packet's timing, the responses to
 * five packets, and how far apart those responses are. ExecuteTestcase must run before
 * ValidateTest on the same instance.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;

using QiDataModel;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// The framework must set testCase before either entry method runs, because both dereference it
    /// for TestId and TestResultObject.
    /// </summary>
    class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_006 : iTestCase
    {
        /// <summary>
        /// Shared tester communication object, taken from GetTesterCommCfgObject in the constructor
        /// and replaceable through ObjComm. Every hardware call and every message lookup below goes
        /// through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Captured runs. The list starts empty and gains one entry per selected ExecuteTestcase
        /// run; ValidateTest grades only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase
        {

            get { return testObj; }
            set { testObj = value; }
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

        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRet = false;

            //Start the communication and message monitor service            
            ObjComm.Start_Service(testCase.TestId, null);

            // Start_Service runs before this check and Stop_Service runs after it. An unselected
            // case therefore only opens and closes the service and stores no capture.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> pkts = new List<QiPacket>();//Outgoing packets List for the test case
                // A single outgoing ADT_5 packet with no preamble and random payload enabled. Its
                // payload is first seeded by UpdatePayload for the same message type.
                QiPacket pkt = new QiPacket(3, 0, (byte)MsgType.ADT_5, 0);//Type Id -ADT/3o Packet
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((int)(MsgType.ADT_5)));              

                pkt.PreambleCount = 0;
                pkt.enableRandomPayload = true;
                pkts.Add(pkt);

                CoilType selectedCoilSize = CoilType.Coil_38x12;

                // These steps run in a fixed order: earlier tester state is cleared, the packet
                // list is set looping at full power, and then StartTestCase_V_1_3 begins a probed
                // session for the 38x12 coil.
                ObjComm.objTester.ClearPrevTestCase();

                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.FullPower, pkts);

                ObjComm.StartTestCase_V_1_3(CoilPowerLevelRequirementText.BPP_General_SCPL_5W, selectedCoilSize, SectionID.SECTION_19_5,
                    doProbe: true);

                // Operator prompts follow: place the coil, a 500 wait, then the remove prompt with
                // the chosen coil. waitforvalidMsgs then receives the two-minute timing value,
                // iFWmsupdateCount and the status list built by AddStatusMsgs.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilonPad, CoilType.Unknown);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoilFromPad, selectedCoilSize, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The captured messages, tagged with no compliance subtest and the chosen coil,
                // become the helper that ValidateTest reads.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, selectedCoilSize));
            }

            //Stop the communication and message monitor service              
            ObjComm.Stop_Service(testCase.TestId,null);
            // Returns false on every path; the outcome is carried by TestResultObject instead.
            return bRet;

        }

        public bool ValidateTest()
        {
            bool result = false;
            // Manual mode skips grading and leaves the result object untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured helper is graded. After its sub-results are added,
                    // the object's own TestResult is passed back through UpdateTestResult.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored capture, for example after an unselected run, gives an overall
                    // FAIL with a re-run hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }


        /// <summary>
        /// Builds numbered sub-results: 1 for the phase, 2 for the first packet, 3 for each
        /// response and 4 for the response spread. It adds them to qITest. A missing P2 phase or a
        /// missing start-power-transfer message adds its FAIL and skips every deeper check.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qTest0 = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult qTest1 = new QITestResult("TD_8_4_24 : Verify ADT/3o packet", 2);
                QITestResult qTest2 = null;
                QITestResult qTest3 = new QITestResult("TD_8_4_24 : Verify ADT/3o response packets timing", 4);

                // This first lookup only tests whether a P2 phase with ADT_5 exists. On success,
                // the phase is fetched again through GetMaxPhaseMsgs, and that phase's messages
                // feed the later lookups except the two that search the full capture.
                QIPhaseControl powerTransferPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.P2, 0, 0, MsgType.ADT_5);

                if (powerTransferPhase != null)
                {
                    powerTransferPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.P2, MsgType.ADT_5);

                    qTest0.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qTest0);

                    // The SrtPwrTrns message anchors both the timing window and the search start
                    // index iMsgInd used to find the first ADT packet in the full capture.
                    QIMsg selectionPhase = ObjComm.objhelper.GetExpectedQIMessage(powerTransferPhase.qIMsgs, MsgType.SrtPwrTrns, MsgDecodedEnum.NULL, 0);

                    if (selectionPhase != null)
                    {
                        QIMsg qiadtpkt = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.ADT_5, MsgCategory.PING, 0, selectionPhase.iMsgInd);

                        if (qiadtpkt != null)
                        {
                            // Both bounds are strict, measured after the start-power-transfer
                            // message. With SrtPwrTrns at 10.0 the packet passes only strictly
                            // between 11.0 and 15.0, so 12.3 passes and exactly 11.0 fails.
                            if ((qiadtpkt.dStartTime < (selectionPhase.dStartTime + 5))
                                && (qiadtpkt.dStartTime > (selectionPhase.dStartTime + 1)))
                                qTest1.UpdateTestResult(TestResult.PASS);
                            else
                                qTest1.UpdateTestResult(TestResult.FAIL);

                            qTest1.UpdateTestDesc("ADT/3o packet is sent at " + ModuleHelper.FormatTime(qiadtpkt.dStartTime) + " Limits[ "
                                + ModuleHelper.FormatTime(selectionPhase.dStartTime + 1)
                                + "~" + ModuleHelper.FormatTime(selectionPhase.dStartTime + 5) + " ]");

                            ModuleHelper.Map_TestResult_Index_Timing(qTest1, qiadtpkt.GlobalPktIndex, qiadtpkt.dStartTime, qiadtpkt.dStopTime);
                            qITest.AddTest(qTest1);
                        }
                        else
                        {
                            qTest1.UpdateTestResult(TestResult.FAIL);
                            qTest1.UpdateTestDesc("Tester failed to send ADT/3o data packet.");
                            qITest.AddTest(qTest1);
                        }

                        // Collects every ADT_5 packet inside the phase. With fewer than five, the
                        // per-response and spread checks are replaced by one unnumbered FAIL.
                        List<QIMsg> adtpckets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(powerTransferPhase.qIMsgs, MsgType.ADT_5);

                        if (adtpckets.Count >= 5)//check if atleast 5 ADT/3o msgs
                        {
                            int i = 1;
                            // Walks the first five packets. For x = 0 to 3, the gap between packet
                            // x and packet x+1 is checked and recorded into qTest1 (four gaps,
                            // although qTest1 is already in the report). Every x gets its own
                            // response sub-result, labelled 1 to 5 by i.
                            for (int x = 0; x < 5; x++)
                            {
                                if (x != 4)
                                    ObjComm.objhelper.validateTimingbetweenMsgs(qTest1, adtpckets[x], adtpckets[x + 1], 3.0, false, 2, false);

                                qTest2 = new QITestResult(String.Format("TD_8_4_24 : Verify Response of ADT/3o packet - {0}", i++), 3);
                                // The response is searched for only among the phase's messages.
                                QIMsg nrpktResponse = ObjComm.objhelper.GetQImessageResponse(powerTransferPhase.qIMsgs, adtpckets[x], MsgDecodedEnum.ACKNAK);
                                if (nrpktResponse != null)
                                {
                                    // Only EndPowerTransfer or LEND counts as PASS; any other
                                    // response type becomes NOT_TESTED rather than FAIL.
                                    if ((nrpktResponse == null || nrpktResponse.msgType == MsgType.EndPowerTransfer) || (nrpktResponse != null && nrpktResponse.msgType == MsgType.LEND))
                                        qTest2.UpdateTestResult(TestResult.PASS);
                                    else
                                        qTest2.UpdateTestResult(TestResult.NOT_TESTED);

                                    qTest2.UpdateTestDesc("Response generated for ADT/3o data packet is " + nrpktResponse.msgType.ToString() +
                                        " at " + ModuleHelper.FormatTime(nrpktResponse.dStartTime));

                                    ModuleHelper.Map_TestResult_Index_Timing(qTest2, nrpktResponse.GlobalPktIndex, nrpktResponse.dStartTime, nrpktResponse.dStopTime);
                                }
                                else
                                {
                                    // A missing response is the only FAIL here, and its text cites
                                    // the ADT packet's own start time.
                                    qTest2.UpdateTestResult(TestResult.FAIL);
                                    qTest2.UpdateTestDesc("No response is generated for ADT/3o data packet at " + ModuleHelper.FormatTime(adtpckets[x].dStartTime));
                                }

                                qITest.AddTest(qTest2);
                            }

                            // A second pass covers every ADT packet, not just five, and searches
                            // the whole capture for responses. Packets without a response are
                            // dropped, so index 4 below is the fifth response actually found.
                            List<QIMsg> adtResponsePckts = new List<QIMsg>();
                            foreach (QIMsg adtpkt in adtpckets)
                            {
                                QIMsg nrpktResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, adtpkt, MsgDecodedEnum.ACKNAK);
                                if (nrpktResponse != null)
                                    adtResponsePckts.Add(nrpktResponse);
                            }

                            if (adtResponsePckts.Count >= 5)
                            {
                                // The spread is the fifth response's start minus the first's.
                                // Starts of 20.0 and 70.0 give 50 and add nothing to the report;
                                // 20.0 and 85.0 give 65 and add sub-result 4 as FAIL.
                                if ((adtResponsePckts[4].dStartTime - adtResponsePckts[0].dStartTime) < 60)
                                {
                                }
                                else
                                {
                                    qTest3.UpdateTestDesc("5 responses not received within 60 sec");
                                    qTest3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qTest3);
                                }
                            }
                            else
                            {
                                // Fewer than five responses produces the same FAIL text as a
                                // spread that is too wide.
                                qTest3.UpdateTestDesc("5 responses not received within 60 sec");
                                qTest3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qTest3);
                            }
                        }
                        else
                        {
                            qTest2 = new QITestResult("TD_8_4_24 : Verify Response of ADT/3o packet", 3);
                            qTest2.UpdateTestResult(TestResult.FAIL);
                            qTest2.UpdateTestDesc("Tester unable to send atleast 5 ADT/3o packets");
                            qITest.AddTest(qTest2);
                        }

                    }
                    else
                    {
                        // Without a start-power-transfer message in the phase, sub-result 2 fails
                        // and no packet or response checks run.
                        qTest1.UpdateTestResult(TestResult.FAIL);
                        qTest1.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(qTest1);
                    }
                }
                else
                {
                    qTest0.UpdateTestResult(TestResult.FAIL);
                    qTest0.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/3o packets.");
                    qITest.AddTest(qTest0);
                }
            }
            catch (Exception exp)
            {

                // Any exception ends validation with only a debug-log entry; sub-results added
                // before it stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exp);
            }

            return result;
        }


        /// <summary>
        /// Status list handed to waitforvalidMsgs during execution: first any chirp, then the ADT_5
        /// packet, each expecting ACK/NAK and each carrying operator text for the received and
        /// not-yet-received cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statuslist = new List<StatusMessageElement>();
            StatusMessageElement statusmsg0 = new StatusMessageElement(MsgType.ANY_CHIRP, false, 1, MsgDecodedEnum.ACKNAK);
            statusmsg0.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusmsg0.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statuslist.Add(statusmsg0);

            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.ADT_5, false, 2, MsgDecodedEnum.ACKNAK);
            statusmsg1.strReceivedExpData = "Tester sent ADT/3o data packet.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send ADT/3o data packet, please adjust the coil!";
            statuslist.Add(statusmsg1);

            return new StatusMessage(statuslist, 2);
        }


    } //End of test case class.
}
