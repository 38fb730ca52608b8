/*
 * Runs and judges one illegal-packet check in the power transfer phase. ExecuteTestcase has the
 * tester loop an ADT_11 packet with a random payload, drives a connect/wait/disconnect cycle,
 * waits for the status messages from AddStatusMsgs and stores the captured traffic as a
 * QIvalidationhelper in qIvalidationhelpers. ValidateTest() takes the first stored helper and
 * hands it, with the case's result object, to the overload. The overload checks for a Control
 * Error packet, checks when the first Control_Power_transfer_Len2 packet arrives relative to it,
 * and checks how the link ends afterwards, recording up to three numbered sub-results.
 * ExecuteTestcase must run before ValidateTest, or there is no capture to judge.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_014 : iTestCase
    {

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Upper offset of the acceptance window for the first Control_Power_transfer_Len2 packet,
        /// added to the Control Error start time and in the same units as dStartTime.
        /// </summary>
        const double DELTA_TP = 8;
        /// <summary>
        /// Lower offset of that window; both bounds are exclusive, so the packet fails if it lands
        /// exactly on either one.
        /// </summary>
        const double DELTA_MIN_TP = 2;
        /// <summary>
        /// Largest gap allowed between the preceding Configuration download packet and the
        /// terminating 0x0FE2 message; the failure text calls this one minute.
        /// </summary>
        const double DELTA_DETACH_LIMIT = 60;

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_014()
        {
            // Takes the comm object from GetTesterCommCfgObject(false) and creates the helper list
            // up front, so ExecuteTestcase can Add and ValidateTest can read Count without a null
            // check.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The returned flag is never set here; the outcome of a run is the capture appended to
        /// qIvalidationhelpers for ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retValue = false;
            // Start_Service and Stop_Service bracket the run and are called even when the case is
            // not selected.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> ListPackets_List = new List<QiPacket>();
                // Builds a single packet of type ADT_11 with no preamble. Its base payload comes
                // from UpdatePayload, and random payload is switched on, so the bytes can differ
                // between loops.
                QiPacket testpacket = new QiPacket(5, 0, (byte)MsgType.ADT_11, 0);
                testpacket.payload = new List<byte>();
                testpacket.payload.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.ADT_11));
                testpacket.PreambleCount = 0;
                testpacket.enableRandomPayload = true;
                ListPackets_List.Add(testpacket);
                // Clears the previous case before loading the loop, so only this packet is
                // repeated.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.Auto, ListPackets_List);
                // The test case is started only after the packet loop has been loaded.
                ObjComm.StartTestCase_V_1_3(51);
                // Connect, a 500 wait, then Disconnect, in that order, before messages are
                // collected.
                ObjComm.Pol_UserInteractions(TestAction.Connect);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Disconnect);
                // Waits for valid messages using the _3_MinutesDelay timing parameter and the
                // SID/ADT_11 status list from AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps the updated message snapshot with subtest NONE; each run adds one helper.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retValue;
        }


        /// <summary>
        /// In manual mode nothing is judged and false is returned. Otherwise only the first stored
        /// helper is validated. An empty list is marked FAIL with a re-run hint.
        /// </summary>
        public bool ValidateTest()
        {
            bool retvalue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // After the sub-tests are added, the object's current TestResult is passed
                    // back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retvalue;
        }


        /// <summary>
        /// Sub-tests are numbered 1 to 3. Any exception is written to the debug logger with the
        /// test id and a method tag and is then swallowed, so sub-tests added before the throw stay
        /// and later ones are missing.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retvalue = false;
            try
            {
                QITestResult test1 = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult test2 = new QITestResult("TD_8_4_5 : Verify ADT/1o packet", 2);
                QITestResult test3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                // Looks up the power transfer phase in the capture with arguments 0 and 20. If
                // none is found, only sub-test 1 is reported, as a failure.
                QIPhaseControl Qiphasecontrol = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20);
                if (Qiphasecontrol != null)
                {
                    QIMsg qIMsgPTErr = ObjComm.objhelper.GetExpectedPacketfromPhase(Qiphasecontrol, MsgType.ControlError);
                    if (qIMsgPTErr != null)
                    {
                        // The Control Error start time is used as both the start and the end of
                        // sub-test 1's timing.
                        ModuleHelper.Map_TestResult_Index_Timing(test1, qIMsgPTErr.GlobalPktIndex, qIMsgPTErr.dStartTime, qIMsgPTErr.dStartTime);
                        test1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(test1);
                        //part checking for illegal pkt 014
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Qiphasecontrol, MsgType.Control_Power_transfer_Len2);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(test2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // The first illegal packet must fall strictly inside the window. For
                            // example, with a Control Error at 10.0, a packet at 12.0 or 18.0
                            // fails and one at 15.0 passes.
                            if ((Illegal_pkt.dStartTime < (qIMsgPTErr.dStartTime + DELTA_TP)) && (Illegal_pkt.dStartTime > (qIMsgPTErr.dStartTime + DELTA_MIN_TP)))
                            {
                                test2.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                test2.UpdateTestResult(TestResult.FAIL);
                            }
                            test2.UpdateTestDesc("Tester sent ADT/1o packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime) + " Limits[ " + ModuleHelper.FormatTime((qIMsgPTErr.dStartTime + DELTA_MIN_TP)) + "~" + ModuleHelper.FormatTime((qIMsgPTErr.dStartTime + DELTA_TP)) + " ]");
                            // Collects every packet of this type in the phase, and the last one
                            // becomes the reference, so termination is measured from the final
                            // illegal packet, not the first.
                            List<QIMsg> qIMsgs = Qiphasecontrol.qIMsgs.FindAll(x => x.msgType == MsgType.Control_Power_transfer_Len2);
                            if (qIMsgs.Count > 0)
                            {
                                Illegal_pkt = qIMsgs.Last();
                            }
                            else
                            {
                                Illegal_pkt = null;
                            }
                            test2.UpdateTestDesc("Tester sent " + qIMsgs.Count.ToString() + " consecutive ADT/1o packets.");
                            // Checks the spacing between those consecutive packets with the
                            // arguments 5000 and 3000 as given; this can further update sub-test 2
                            // after the window check.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(test2, qIMsgs, 5000, 3000);
                            qITest.AddTest(test2);

                            //validate Part 2 4066 pkt
                            QIMsg qIMsg_FE = qIvalidationhelper.qIMsgs.Find(x => (int)x.msgType == 0x0FE2 && x.dStartTime > Illegal_pkt.dStartTime);
                            if (qIMsg_FE != null)
                            {
                                ObjComm.objhelper.GetT_terminate(test3, qIMsg_FE, Illegal_pkt);
                                // Finds the Configuration download message that comes before the
                                // 0x0FE2 message's index, to measure the detach time.
                                QIMsg qIMsgCFG = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.Download, 0, qIMsg_FE.iMsgInd);
                                //check for 1 min timing 
                                double? dT = qIMsg_FE.dStartTime - (qIMsgCFG?.dStartTime);
                                if (dT > DELTA_DETACH_LIMIT)
                                {
                                    test3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    test3.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(test3);
                            }
                            else
                            {
                                test3.UpdateTestDesc("BSUT didn't removed power signal");
                                test3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(test3);
                            }
                        }
                        else //validate Part_2
                        {
                            // No illegal packet is in the phase, so the last message of the phase
                            // serves as the reference.
                            QIMsg qIMsg = Qiphasecontrol.qIMsgs.Last();
                            // Looks for a ScanPing phase starting from the power transfer phase's
                            // index, with argument 1.
                            QIPhaseControl qIPhaseControlScanPing = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ScanPing, Qiphasecontrol.index, 1);
                            if (qIPhaseControlScanPing != null)
                            {
                                QIMsg qIMsgFE = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlScanPing, MsgType.Control_ScanPingOrAbort_FE, 1);
                                // Termination is judged with the message length of
                                // Control_Power_transfer_Len2 passed in.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(test3, qIMsg, qIMsgFE, EnumHelper.GetMsgLengthfromEnum(MsgType.Control_Power_transfer_Len2));
                            }
                            else
                            {
                                test3.UpdateTestDesc("BSUT didn't removed power signal");
                                test3.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(test3);
                        }
                    }
                    else
                    {
                        // When no Control Error is found, the failure is reported as sub-test 2,
                        // and sub-test 1 is not added on this path.
                        test2.UpdateTestDesc("BSUT could not enter into Negotiation after Power Transfer phase,Verify the setup and re run");
                        test2.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(test2);
                    }
                }
                else
                {
                    test1.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                    test1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(test1);
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception text prefixed by the test id and the method tag; the
                // return value stays false.
                Host host1 = FWAppObj.FWHost;
                DebugModeType dMode = DebugModeType.ERROR;
                string strTestCaseID = testCase.TestId;
                string strPreviousTestCaseId = "--> ValidateTest()";
                string eStr = ex?.ToString();
                host1.WriteToDebugLogger(dMode, strTestCaseID + strPreviousTestCaseId + eStr);
            }
            return retvalue;
        }
        /// <summary>
        /// Builds two status elements in order, SID first (ordinal 1) and then ADT_11 (ordinal 2),
        /// each with texts for received and not yet received. The count passed to StatusMessage is
        /// 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElementList = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElementSID = new StatusMessageElement(MsgType.SID, false, 1);
            statusMessageElementSID.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElementSID.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElementList.Add(statusMessageElementSID);
            StatusMessageElement statusMessageElementADT = new StatusMessageElement(MsgType.ADT_11, false, 2);
            statusMessageElementADT.strReceivedExpData = "Tester sent ADT/1o data packet.";
            statusMessageElementADT.strNotreceivedExpData = "Tester yet to send ADT/1o data packet, please adjust the coil!";
            statusMessageElementList.Add(statusMessageElementADT);
            return new StatusMessage(statusMessageElementList, statusMessageElementList.Count);
        }
    }
}
