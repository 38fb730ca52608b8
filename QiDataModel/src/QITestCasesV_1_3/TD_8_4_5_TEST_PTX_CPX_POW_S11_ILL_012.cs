/*
 * Runs one compliance test case in which the tester loops an ILLEGAL_PACKET_12 packet to the BSUT,
 * then judges how the BSUT responds. ExecuteTestcase sets up the tester, powers the BSUT, waits
 * for the messages listed by AddStatusMsgs and stores the capture in a QIvalidationhelper.
 * ValidateTest then reads the first stored helper and adds up to three sub-results to the case
 * result: the control error, the timing and spacing of the illegal packets, and how the BSUT ends
 * power transfer afterwards. ExecuteTestcase must run before ValidateTest, and testCase must be
 * assigned before either because both dereference it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_012 : iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        /// <summary>
        /// Only ExecuteTestcase on a selected case appends to this list, and only index 0 is ever
        /// validated, so a repeated run without clearing keeps the first capture.
        /// </summary>
        public List<QIvalidationhelper>   qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        private QI_TesterCommCfg m_ObjComm = null; // comm interface object
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation; // Helper class object

        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_012()  
        {
            // The list starts empty so that ValidateTest can tell from its count whether a capture
            // was stored.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;

            // Start_Service and Stop_Service bracket the whole method, so the service is stopped
            // even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId);   // Communicate with tester to start a service

            if (testCase.TestResultObject.m_IsSelected)
			{
                List<QiPacket> IllegalPackets = new List<QiPacket>();
                // A single packet of type ILLEGAL_PACKET_12 with a one-byte payload and a zero
                // preamble count is the only entry the tester will loop.
                QiPacket pkt1 = new QiPacket(5, 0, (byte)MsgType.ILLEGAL_PACKET_12, 0);
                pkt1.payload = new List<byte>(){0xFF};
                pkt1.PreambleCount= 0;
                IllegalPackets.Add(pkt1);

                // Make sure to send Tester in proper mode with proper packet and timings while powered off.
                ObjComm.objTester.ClearPrevTestCase();
                // The packet list is loaded after the previous case is cleared and before
                // StartTestCase_V_1_3, so the tester is already looping it when the BSUT powers
                // on.
                ObjComm.objTester.LoopPacketwithTimer(false,ModeFieldValues.NONE, IllegalPackets);

                ObjComm.StartTestCase_V_1_3();  // Command BSUT to power on
                ObjComm.Pol_UserInteractions(TestAction.COIL_ADJUST);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.COIL_REMOVE); //Bugfix8878, to optimise test time
                // The status list built by AddStatusMsgs is passed in here, so its operator
                // prompts apply to this wait. ObjComm.QITimingParameters._3_MinutesDelay is given
                // as the time argument.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // This is the only place a helper is added, so an unselected case leaves the list
                // empty and ValidateTest reports a system failure.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }

            ObjComm.Stop_Service(testCase.TestId);    // Communicate with tester to stop a service

            return retVal;
        }

        public bool ValidateTest()
        {
            bool retVal = false;
            // In manual mode nothing is checked, the result object is left untouched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is checked. The overload adds sub-results to
                    // TestResultObject, and the resulting TestResult is then passed back to
                    // UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no capture was stored, either because the case was not
                    // selected or because ExecuteTestcase did not run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                    testCase.TestResultObject.UpdateTestDesc(Convert.ToString("Could not capture complete messages, verify setup and re-run"));
                }

            }
            return retVal;
        }

        /// <summary>
        /// Sub-results are added to qITest only on the branches that reach them. qITest ends with
        /// one entry when the phase or control error is missing, two when no illegal packet is
        /// found and three otherwise. Any exception is logged with the test id, and sub-results
        /// added before it stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false; // returns TRUE if QITest is failed after validation
            try
            {
                QITestResult CE_ten_testresult = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult DSR_testresult = new QITestResult("TD_8_4_5 : Verify DSR packet", 2);
                QITestResult T_resistence_treminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                double maxTime = 0;
                // The power-transfer phase is looked up in the helper's phase list. A null result
                // leads to the outer else, which fails the control-error sub-result.
                QIPhaseControl expPowerTransferPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, (Phase_Type)MsgDecodedEnum.POWER_TRANSFER, 0, 20, (MsgType)MsgDecodedEnum.SGNTH);
                if (expPowerTransferPhase != null)
                {
                    //checking long ten 
                    QIMsg expControlError = ObjComm.objhelper.GetExpectedPacketfromPhase(expPowerTransferPhase, MsgType.ControlError, 1);
                    // The first ControlError in the phase sets the start of the timing window for
                    // the illegal packet.
                    if (expControlError != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(CE_ten_testresult, expControlError.GlobalPktIndex, expControlError.dStartTime, expControlError.dStartTime);
                        CE_ten_testresult.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(CE_ten_testresult);

                        //checking consecutive illegal packets
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(expPowerTransferPhase, MsgType.ILLEGAL_PACKET_12, 1);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(DSR_testresult, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // Both bounds are exclusive. With a ControlError at 10.0, the packet
                            // passes only if it starts after 12.0 and before 18.0, and a start of
                            // exactly 12.0 or 18.0 gives TEST_SYS_FAILURE.
                            if ((Illegal_pkt.dStartTime < (expControlError.dStartTime + 8))
                                && (Illegal_pkt.dStartTime > (expControlError.dStartTime + 2)))
                                DSR_testresult.UpdateTestResult(TestResult.PASS);
                            else DSR_testresult.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                            DSR_testresult.UpdateTestDesc(Convert.ToString("Tester sent DSR packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units._time) + " Limits[ " + ModuleHelper.FormatTime((expControlError.dStartTime + 2), Units._time) + "~" + ModuleHelper.FormatTime((expControlError.dStartTime + 8), Units._time)) + " ]");
                            // All ILLEGAL_PACKET_12 messages in the phase are collected and
                            // Illegal_pkt is moved to the last one. This makes the handover search
                            // below begin after the final illegal packet rather than the first.
                            List<QIMsg> LogmsgList = expPowerTransferPhase.qIMsgs.FindAll(x => x.msgType == MsgType.ILLEGAL_PACKET_12);
                            if (LogmsgList.Count > 0) Illegal_pkt = LogmsgList.Last();
                            else Illegal_pkt = null;
                            DSR_testresult.UpdateTestDesc(Convert.ToString("Tester sent " + LogmsgList.Count.ToString() + " consecutive DSR packets."));
                            // The helper checks the spacing of the collected packets and writes
                            // the outcome into the same DSR sub-result.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(DSR_testresult, LogmsgList, 5000, 3000);
                            qITest.AddTest(DSR_testresult);

                            //Checking Threshold resistence
                            QIMsg QIMsgall = qIvalidationhelper.qIMsgs.Find(x => (int)x.msgType == (int)MsgDecodedEnum.PROT_HANDOVER && x.dStartTime > Illegal_pkt.dStartTime );
                            if (QIMsgall != null)
                            {
                                ObjComm.objhelper.GetT_terminate(T_resistence_treminate, QIMsgall, Illegal_pkt);
                                // The SSP used is the last one before the handover's message
                                // index. If there is none, sspTime and delta are null, the lifted
                                // comparison delta > temp is false, and the sub-result keeps what
                                // GetT_terminate set.
                                QIMsg SSPMsgall = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SSP, MsgCategory.DataStreams, 0, QIMsgall.iMsgInd);
                                double tstime = QIMsgall.dStartTime;
                                double? sspTime = SSPMsgall?.dStartTime;
                                double? delta = tstime - sspTime;
                                double temp = 60;
                                // For example, an SSP at 100 and a handover at 175 give a delta of
                                // 75, which is above 60, so the T-terminate sub-result becomes
                                // TEST_SYS_FAILURE. A handover at 150 gives 50 and leaves the
                                // result unchanged.
                                if(delta > temp)
                                {
                                    T_resistence_treminate.UpdateTestDesc(Convert.ToString("BSUT failed to detach within 1min after the start of CFG packet")); //bugfix 8830
                                    T_resistence_treminate.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                                }
                                qITest.AddTest(T_resistence_treminate);
                            }
                            else
                            {
                                T_resistence_treminate.UpdateTestDesc(Convert.ToString("BSUT didn't removed power signal"));
                                T_resistence_treminate.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                                qITest.AddTest(T_resistence_treminate);
                            }
                        }
                        else
                        {
                            // When there is no illegal packet in the phase, the last message of
                            // the power-transfer phase becomes the reference point, held in the
                            // reused expControlError variable.
                            expControlError = expPowerTransferPhase.qIMsgs.Last();
                            //Check the phase that follows the power transfer phase
                            QIPhaseControl expPowerTransferPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PING, expPowerTransferPhase.index, 1, (MsgType)MsgDecodedEnum.SGNTH);
                            if (expPowerTransferPhase2 != null)
                            {
                                QIMsg expTerminateQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expPowerTransferPhase2, (MsgType)MsgDecodedEnum.PROT_HANDOVER, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(T_resistence_treminate, expControlError, expTerminateQIMsg, EnumHelper.GetMsgLengthfromEnum(MsgType.ILLEGAL_PACKET_12));
                            }
                            else
                            {
                                T_resistence_treminate.UpdateTestDesc(Convert.ToString("BSUT didn't removed power signal"));
                                T_resistence_treminate.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                            }
                            qITest.AddTest(T_resistence_treminate);
                        }
                    }
                    else
                    {
                        CE_ten_testresult.UpdateTestDesc(Convert.ToString("Tester unable to send CE packets,Verify the setup and re run"));
                        CE_ten_testresult.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                        qITest.AddTest(CE_ten_testresult);
                    }

                }
                else
                {
                    CE_ten_testresult.UpdateTestDesc(Convert.ToString("BSUT could not enter into Power Transfer phase with DSR/ack,Verify the setup and re run"));
                    CE_ten_testresult.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                    qITest.AddTest(CE_ten_testresult);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DIAGNOSTIC, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retVal;
        }
        /// <summary>
        /// Builds what waitforvalidMsgs watches for in ExecuteTestcase: a ControlError entry first,
        /// then an ILLEGAL_PACKET_12 entry. Each entry carries the operator text shown once the
        /// message is received and while it is still missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> PT_msgs = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ControlError, false);
            element.strReceivedExpData = Convert.ToString("Tester establishes Communication with BSUT.");
            element.strNotreceivedExpData = Convert.ToString("Tester yet to establish Communication with BSUT, please adjust the coil!");				//Expected packet not recieved
            PT_msgs.Add(element);

            StatusMessageElement element1 = new StatusMessageElement(MsgType.ILLEGAL_PACKET_12, false, 2);
            element1.strReceivedExpData = Convert.ToString("Tester sent DSR/ack data packet.");
            element1.strNotreceivedExpData = Convert.ToString("Tester yet to send DSR/ack data packet, please adjust the coil!");				//Expected packet not recieved
            PT_msgs.Add(element1);

            return new StatusMessage(PT_msgs, 2);
        }
    }
}
