/*
 * Checks how a device under test reacts to the ADT/6e packet during power transfer.
 * ExecuteTestcase loops a Self_Center_pulse packet with a random payload, runs a
 * connect/wait/disconnect cycle, waits for the SID and Self_Center_pulse status messages and keeps
 * the capture in qIvalidationhelpers. ValidateTest() passes the first capture to the overload. The
 * overload looks for a Control Error packet, times the first Control_Power_transfer_Hr_Len2 packet
 * against it, and checks that power is removed afterwards. Results are reported as up to three
 * numbered sub-tests on the case's result object, so the capture from ExecuteTestcase has to exist
 * before validation.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_025 : iTestCase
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
        /// Upper offset added to the Control Error start time for the first
        /// Control_Power_transfer_Hr_Len2 packet, in dStartTime units.
        /// </summary>
        const double DELTA_TP = 8;
        /// <summary>
        /// Lower offset of the same window; the packet must start strictly after Control Error plus
        /// this value.
        /// </summary>
        const double DELTA_MIN_TP = 2;
        /// <summary>
        /// Limit on the time from the preceding Configuration download packet to the 0x0FE2
        /// message; exceeding it fails sub-test 3.
        /// </summary>
        const double DELTA_DETACH_LIMIT = 60;

        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_025()
        {
            // Gets the comm object with GetTesterCommCfgObject(false) and starts with an empty
            // helper list, so later Add and Count calls have a list to work on.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The result flag stays false; the useful output is the QIvalidationhelper appended at the
        /// end of a selected run.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retValue = false;
            // The service is started and stopped around the run even if the case is not selected,
            // in which case nothing is captured.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> ListPackets_List = new List<QiPacket>();
                // One Self_Center_pulse packet with preamble count 0; the payload from
                // UpdatePayload is the base, and enableRandomPayload lets it vary.
                QiPacket testpacket = new QiPacket(5, 0, (byte)MsgType.Self_Center_pulse, 0);
                testpacket.payload = new List<byte>();
                testpacket.payload.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.Self_Center_pulse));
                testpacket.PreambleCount = 0;
                testpacket.enableRandomPayload = true;
                ListPackets_List.Add(testpacket);
                // The previous case is cleared before the new loop is loaded, then the test case
                // is started with 51.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.Auto, ListPackets_List);
                ObjComm.StartTestCase_V_1_3(51);
                // The connect and disconnect are separated by a 500 wait.
                ObjComm.Pol_UserInteractions(TestAction.Connect);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Disconnect);
                // Waits for valid messages against the status list from AddStatusMsgs, using the
                // _3_MinutesDelay parameter.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return retValue;
        }


        /// <summary>
        /// Manual mode skips judging and returns false. Otherwise the first helper is validated, or
        /// the case fails with a re-run hint if nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool retvalue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    retvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Reapplies the object's current TestResult once the overload has added its
                    // sub-tests.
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
        /// Exceptions are caught and logged with the test id, and the return value stays false.
        /// Sub-tests added before a throw remain on qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retvalue = false;
            try
            {
                QITestResult test1 = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult test2 = new QITestResult("TD_8_4_5 : Verify ADT/6e packet", 2);
                QITestResult test3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                // Power transfer phase lookup with arguments 0 and 20; if none is found, sub-test
                // 1 fails with the ADT/6e setup message.
                QIPhaseControl Qiphasecontrol = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20);
                if (Qiphasecontrol != null)
                {
                    QIMsg qIMsgPTErr = ObjComm.objhelper.GetExpectedPacketfromPhase(Qiphasecontrol, MsgType.ControlError);
                    if (qIMsgPTErr != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(test1, qIMsgPTErr.GlobalPktIndex, qIMsgPTErr.dStartTime, qIMsgPTErr.dStartTime);
                        test1.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(test1);
                        //part checking for illegal pkt 025
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(Qiphasecontrol, MsgType.Control_Power_transfer_Hr_Len2);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(test2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // With a Control Error at 4.0, the first packet passes only if it
                            // starts strictly between 6.0 and 12.0.
                            if ((Illegal_pkt.dStartTime < (qIMsgPTErr.dStartTime + DELTA_TP)) && (Illegal_pkt.dStartTime > (qIMsgPTErr.dStartTime + DELTA_MIN_TP)))
                            {
                                test2.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                test2.UpdateTestResult(TestResult.FAIL);
                            }
                            test2.UpdateTestDesc("Tester sent ADT/6e packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime) + " Limits[ " + ModuleHelper.FormatTime((qIMsgPTErr.dStartTime + DELTA_MIN_TP)) + "~" + ModuleHelper.FormatTime((qIMsgPTErr.dStartTime + DELTA_TP)) + " ]");
                            // The last of all matching packets in the phase replaces the first as
                            // the reference for the termination checks.
                            List<QIMsg> qIMsgs = Qiphasecontrol.qIMsgs.FindAll(x => x.msgType == MsgType.Control_Power_transfer_Hr_Len2);
                            if (qIMsgs.Count > 0)
                            {
                                Illegal_pkt = qIMsgs.Last();
                            }
                            else
                            {
                                Illegal_pkt = null;
                            }
                            test2.UpdateTestDesc("Tester sent " + qIMsgs.Count.ToString() + " consecutive ADT/6e packets.");
                            // Consecutive packet timing is checked with 5000 and 3000, which can
                            // change sub-test 2 again.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(test2, qIMsgs, 5000, 3000);
                            qITest.AddTest(test2);

                            //validate Part 2 4066 pkt
                            QIMsg qIMsg_FE = qIvalidationhelper.qIMsgs.Find(x => (int)x.msgType == 0x0FE2 && x.dStartTime > Illegal_pkt.dStartTime);
                            if (qIMsg_FE != null)
                            {
                                // Sub-test 3 is first set by GetT_terminate. The detach limit can
                                // only turn it to FAIL, never to PASS.
                                ObjComm.objhelper.GetT_terminate(test3, qIMsg_FE, Illegal_pkt);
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
                            // Without an illegal packet, the last message of the power transfer
                            // phase is the reference, and the ScanPing phase is searched from that
                            // phase's index.
                            QIMsg qIMsg = Qiphasecontrol.qIMsgs.Last();
                            QIPhaseControl qIPhaseControlScanPing = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ScanPing, Qiphasecontrol.index, 1);
                            if (qIPhaseControlScanPing != null)
                            {
                                QIMsg qIMsgFE = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlScanPing, MsgType.Control_ScanPingOrAbort_FE, 1);
                                // The termination check receives the message length of
                                // Control_Power_transfer_Hr_Len2 from EnumHelper.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(test3, qIMsg, qIMsgFE, EnumHelper.GetMsgLengthfromEnum(MsgType.Control_Power_transfer_Hr_Len2));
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
                        // The phase was found but holds no Control Error, so sub-test 1 fails and
                        // sub-tests 2 and 3 are not added.
                        test1.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        test1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(test1);
                    }
                }
                else
                {
                    test1.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/6e,Verify the setup and re run");
                    test1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(test1);
                }
            }
            catch (Exception ex)
            {
                // The error goes to the host's debug logger at ERROR level, prefixed by the test
                // id and "--> ValidateTest()".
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
        /// Returns the two status elements that the wait in ExecuteTestcase expects, SID then
        /// Self_Center_pulse, with ordinals 1 and 2 and the element count 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElementList = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElementSID = new StatusMessageElement(MsgType.SID, false, 1);
            statusMessageElementSID.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMessageElementSID.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElementList.Add(statusMessageElementSID);
            StatusMessageElement statusMessageElementADT = new StatusMessageElement(MsgType.Self_Center_pulse, false, 2);
            statusMessageElementADT.strReceivedExpData = "Tester sent ADT/6e data packet.";
            statusMessageElementADT.strNotreceivedExpData = "Tester yet to send ADT/6e data packet, please adjust the coil!";
            statusMessageElementList.Add(statusMessageElementADT);
            return new StatusMessage(statusMessageElementList, statusMessageElementList.Count);
        }
    }
}
