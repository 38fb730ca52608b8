/*
 * Runs one test case in which the tester repeatedly sends an ADT_7 data packet (reported as
 * ADT/4e) during power transfer, and then grades what was captured. ExecuteTestcase opens the
 * communication service, sets up the looping packet and leads the operator through the coil steps.
 * It then waits on the status list from AddStatusMsgs and saves the capture as a
 * QIvalidationhelper. ValidateTest grades the first saved helper, adding sub-results for P2 phase
 * entry, the first ADT packet's timing, responses to five packets, and the spread of those
 * responses. The two methods must be called in that order on the same instance.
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
    /// Both entry methods dereference testCase for TestId and TestResultObject, so the framework
    /// must assign it first.
    /// </summary>
    class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_007 : iTestCase
    {
        /// <summary>
        /// Tester communication object, set in the constructor from GetTesterCommCfgObject and
        /// replaceable through ObjComm. All hardware control and message searches go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Holds one capture per selected execution run; validation reads only the first entry.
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

        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_007()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bRet = false;

            //Start the communication and message monitor service            
            ObjComm.Start_Service(testCase.TestId, null);

            // The service is started before this check and stopped after it whether or not the
            // case is selected. An unselected run stores nothing.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> pkts = new List<QiPacket>();//Outgoing packets List for the test case
                // A single ADT_7 packet with zero preamble count and random payload enabled, with
                // its payload first filled by UpdatePayload for ADT_7.
                QiPacket pkt = new QiPacket(3, 0, (byte)MsgType.ADT_7, 0);//Type Id -ADT/4e Packet
                pkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((int)(MsgType.ADT_7)));

                pkt.PreambleCount = 0;
                pkt.enableRandomPayload = true;
                pkts.Add(pkt);

                CoilType selectedCoilSize = CoilType.Coil_38x12;

                // Fixed sequence: clear the previous case, loop the packet list at full power,
                // then start the probed session for the 38x12 coil.
                ObjComm.objTester.ClearPrevTestCase();

                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.FullPower, pkts);

                ObjComm.StartTestCase_V_1_3(CoilPowerLevelRequirementText.BPP_General_SCPL_5W, selectedCoilSize, SectionID.SECTION_19_5,
                    doProbe: true);

                // Operator prompts to place the coil, a 500 wait, and the remove prompt.
                // waitforvalidMsgs then gets the two-minute timing value, iFWmsupdateCount and the
                // status list from AddStatusMsgs.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilonPad, CoilType.Unknown);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoilFromPad, selectedCoilSize, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The capture is stored with no compliance subtest and the chosen coil; this is
                // the entry ValidateTest grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, selectedCoilSize));
            }
            //Stop the communication and message monitor service              
            ObjComm.Stop_Service(testCase.TestId, null);
            // False on every path; results travel through TestResultObject.
            return bRet;

        }

        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is graded and the result object is left as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades only index 0. Afterwards, the result object's own TestResult is
                    // passed back to its UpdateTestResult.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list, as after an unselected run, sets an overall FAIL
                    // asking for a re-run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }


        /// <summary>
        /// Adds numbered sub-results to qITest: 1 for the phase, 2 for the first packet, 3 for each
        /// response and 4 for the spread. Failing to find the P2 phase, or the start-power-transfer
        /// message inside it, records that FAIL and skips the rest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qTest0 = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult qTest1 = new QITestResult("TD_8_4_24 : Verify ADT/4e packet", 2);
                QITestResult qTest2 = null;
                QITestResult qTest3 = new QITestResult("TD_8_4_24 : Verify ADT/4e response packets timing", 4);

                // Only checks that a P2 phase with ADT_7 exists. The phase is then fetched again
                // through GetMaxPhaseMsgs, and its message list is searched by the later lookups,
                // except the two that scan the full capture.
                QIPhaseControl powerTransferPhase = ObjComm.objhelper.GetExpectedQIphase ( qIvalidationhelper.QIPhaseControl,  Phase_Type.P2, 0, 0, MsgType.ADT_7);

                if (powerTransferPhase != null)
                {
                    powerTransferPhase = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper,  Phase_Type.P2, MsgType.ADT_7);

                    qTest0.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qTest0);

                    // SrtPwrTrns supplies both the reference time for the window and the index
                    // iMsgInd from which the first ADT packet is searched.
                    QIMsg selectionPhase = ObjComm.objhelper.GetExpectedQIMessage(powerTransferPhase.qIMsgs, MsgType.SrtPwrTrns, MsgDecodedEnum.NULL, 0);

                    if (selectionPhase != null)
                    {
                        QIMsg qiadtpkt = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.ADT_7, MsgCategory.PING, 0, selectionPhase.iMsgInd);

                        if (qiadtpkt != null)
                        {
                            // Both bounds are strict. With SrtPwrTrns at 30.0 the allowed range is
                            // 31.0 to 35.0 exclusive: 33.5 passes, while 35.0 fails.
                            if ((qiadtpkt.dStartTime < (selectionPhase.dStartTime + 5))
                                && (qiadtpkt.dStartTime > (selectionPhase.dStartTime + 1)))
                                qTest1.UpdateTestResult(TestResult.PASS);
                            else
                                qTest1.UpdateTestResult(TestResult.FAIL);

                            qTest1.UpdateTestDesc("ADT/4e packet is sent at " + ModuleHelper.FormatTime(qiadtpkt.dStartTime) + " Limits[ "
                                + ModuleHelper.FormatTime(selectionPhase.dStartTime + 1)
                                + "~" + ModuleHelper.FormatTime(selectionPhase.dStartTime + 5) + " ]");

                            ModuleHelper.Map_TestResult_Index_Timing(qTest1, qiadtpkt.GlobalPktIndex, qiadtpkt.dStartTime, qiadtpkt.dStopTime);
                            qITest.AddTest(qTest1);
                        }
                        else
                        {
                            qTest1.UpdateTestResult(TestResult.FAIL);
                            qTest1.UpdateTestDesc("Tester failed to send ADT/4e data packet.");
                            qITest.AddTest(qTest1);
                        }

                        // All ADT_7 packets in the phase. Below five, a single unnumbered response
                        // FAIL replaces the per-response and spread checks.
                        List<QIMsg> nrpckets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(powerTransferPhase.qIMsgs, MsgType.ADT_7);

                        if (nrpckets.Count >= 5)//check if atleast 5 ADT/4e msgs
                        {
                            int i = 1;
                            // Covers the first five packets. For x = 0 to 3, the gap to the next
                            // packet is recorded into qTest1 (four gaps in total), and each packet
                            // gets a response sub-result numbered 1 to 5 via i.
                            for (int x = 0; x < 5; x++)
                            {
                                if (x != 4)
                                    ObjComm.objhelper.validateTimingbetweenMsgs(qTest1, nrpckets[x], nrpckets[x + 1], 3.0, false, 2, false);

                                qTest2 = new QITestResult(String.Format("TD_8_4_24 : Verify Response of ADT/4e packet - {0}", i++), 3);
                                // Searches for the response only within the phase's messages.
                                QIMsg nrpktResponse = ObjComm.objhelper.GetQImessageResponse(powerTransferPhase.qIMsgs, nrpckets[x], MsgDecodedEnum.ACKNAK);
                                if (nrpktResponse != null)
                                {
                                    // EndPowerTransfer or LEND gives PASS; any other response type
                                    // gives NOT_TESTED, not FAIL.
                                    if ((nrpktResponse == null || nrpktResponse.msgType == MsgType.EndPowerTransfer)  || (nrpktResponse != null && nrpktResponse.msgType == MsgType.LEND))
                                        qTest2.UpdateTestResult(TestResult.PASS);
                                    else
                                        qTest2.UpdateTestResult(TestResult.NOT_TESTED);

                                    qTest2.UpdateTestDesc("Response generated for ADT/4e data packet is " + nrpktResponse.msgType.ToString() +
                                        " at " + ModuleHelper.FormatTime(nrpktResponse.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qTest2, nrpktResponse.GlobalPktIndex, nrpktResponse.dStartTime, nrpktResponse.dStopTime);
                                }
                                else
                                {
                                    // FAIL is given only when no response exists, with the time
                                    // taken from the ADT packet itself.
                                    qTest2.UpdateTestResult(TestResult.FAIL);
                                    qTest2.UpdateTestDesc("No response is generated for ADT/4e data packet at " + ModuleHelper.FormatTime(nrpckets[x].dStartTime));
                                }

                                qITest.AddTest(qTest2);
                            }

                            // Second pass over all ADT packets, with responses searched in the
                            // full capture. Packets without a response contribute nothing, so
                            // index 4 is the fifth response found.
                            List<QIMsg> nrResponsePckts = new List<QIMsg>();
                            foreach (QIMsg nrpkt in nrpckets)
                            {
                                QIMsg nrpktResponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, nrpkt, MsgDecodedEnum.ACKNAK);
                                if (nrpktResponse != null)
                                    nrResponsePckts.Add(nrpktResponse);
                            }

                            if (nrResponsePckts.Count >= 5)
                            {
                                // Spread = fifth response start minus first. Starts of 5.0 and
                                // 40.0 give 35, which is under 60, so nothing is added; 5.0 and
                                // 70.0 give 65, which adds sub-result 4 as FAIL.
                                if ((nrResponsePckts[4].dStartTime - nrResponsePckts[0].dStartTime) < 60)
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
                                // Having fewer than five responses is reported with the same FAIL
                                // text as a too-wide spread.
                                qTest3.UpdateTestDesc("5 responses not received within 60 sec");
                                qTest3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qTest3);
                            }
                        }
                        else
                        {
                            qTest2 = new QITestResult("TD_8_4_24 : Verify Response of ADT/4e packet", 3);
                            qTest2.UpdateTestResult(TestResult.FAIL);
                            qTest2.UpdateTestDesc("Tester unable to send atleast 5 ADT/4e packets");
                            qITest.AddTest(qTest2);
                        }

                    }
                    else
                    {
                        // A phase without a start-power-transfer message fails sub-result 2, and
                        // no packet or response checks follow.
                        qTest1.UpdateTestResult(TestResult.FAIL);
                        qTest1.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(qTest1);
                    }
                }
                else
                {
                    qTest0.UpdateTestResult(TestResult.FAIL);
                    qTest0.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/4e packets.");
                    qITest.AddTest(qTest0);
                }
            }
            catch (Exception exp)
            {

                // An exception only writes a debug-log entry; sub-results already added remain in
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + exp);
            }

            return result;
        }


        /// <summary>
        /// Status list given to waitforvalidMsgs: first any chirp, then the ADT_7 packet, each
        /// expecting ACK/NAK and each with operator text for the received and still-missing cases.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statuslist = new List<StatusMessageElement>();
            StatusMessageElement statusmsg0 = new StatusMessageElement(MsgType.ANY_CHIRP, false, 1, MsgDecodedEnum.ACKNAK);
            statusmsg0.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusmsg0.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statuslist.Add(statusmsg0);

            StatusMessageElement statusmsg1 = new StatusMessageElement(MsgType.ADT_7, false, 2, MsgDecodedEnum.ACKNAK);
            statusmsg1.strReceivedExpData = "Tester sent ADT/4e data packet.";
            statusmsg1.strNotreceivedExpData = "Tester yet to send ADT/4e data packet, please adjust the coil!";
            statuslist.Add(statusmsg1);

            return new StatusMessage(statuslist, 2);
        }


    }
}
