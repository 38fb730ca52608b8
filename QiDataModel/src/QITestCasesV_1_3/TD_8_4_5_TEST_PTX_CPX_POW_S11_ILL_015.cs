/*
 * Runs one compliance test case in which the tester loops an ILLEGAL_PACKET_15 packet to the BSUT
 * and then checks the BSUT's reaction. ExecuteTestcase prepares the tester, powers the BSUT, waits
 * for the messages named by AddStatusMsgs and stores the capture as a QIvalidationhelper.
 * ValidateTest reads the first stored helper and adds up to three sub-results to the case result:
 * the control error, the timing and spacing of the illegal packets, and how power transfer ends
 * afterwards. testCase must be set before either method runs, and ExecuteTestcase must run before
 * ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_015 : iTestCase
    {
        public TestCaseDetails testCase { get => testObj; set => testObj = value; }
        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        /// <summary>
        /// The list grows by one helper per selected ExecuteTestcase run, and validation reads only
        /// index 0, so a rerun without clearing still validates the first capture.
        /// </summary>
        public List<QIvalidationhelper>   qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        private QI_TesterCommCfg m_ObjComm = null; // comm interface object
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation; // Helper class object

        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_015()  
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // An empty list tells ValidateTest that nothing was captured.
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retVal = false;

            // The service is stopped at the end whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId);   // Communicate with tester to start a service

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> IllegalPackets = new List<QiPacket>();
                // The tester gets exactly one packet to loop: type ILLEGAL_PACKET_15 with a
                // two-byte payload and a zero preamble count.
                QiPacket pkt1 = new QiPacket(5, 0, (byte)MsgType.ILLEGAL_PACKET_15, 0);
                pkt1.payload = new List<byte>(){16, 16};
                pkt1.PreambleCount= 0;
                IllegalPackets.Add(pkt1);

                // Make sure to send Tester in proper mode with proper packet and timings while powered off.
                ObjComm.objTester.ClearPrevTestCase();
                // The previous case is cleared before the packet list is loaded, and both happen
                // before StartTestCase_V_1_3, so the looping packet is in place when the BSUT
                // powers on.
                ObjComm.objTester.LoopPacketwithTimer(false,ModeFieldValues.NONE, IllegalPackets);

                ObjComm.StartTestCase_V_1_3();  // Command BSUT to power on
                ObjComm.Pol_UserInteractions(TestAction.COIL_ADJUST);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.COIL_REMOVE); //Bugfix8878, to optimise test time
                // AddStatusMsgs supplies the messages this wait watches for and the prompts it
                // shows. The time argument is ObjComm.QITimingParameters._3_MinutesDelay.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The helper is added only here, so a case that is not selected leaves the list
                // empty.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }

            ObjComm.Stop_Service(testCase.TestId);    // Communicate with tester to stop a service

            return retVal;
        }

        public bool ValidateTest()
        {
            bool retVal = false;
            // Manual mode skips validation entirely, leaving the result object as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is validated. The sub-results it adds shape
                    // TestResultObject, whose TestResult is then handed back to UpdateTestResult.
                    retVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored helper is reported as a system failure with a prompt to re-run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                    testCase.TestResultObject.UpdateTestDesc(Convert.ToString("Could not capture complete messages, verify setup and re-run"));
                }

            }
            return retVal;
        }

        /// <summary>
        /// qITest receives one sub-result if the phase or control error is missing, two if no
        /// illegal packet is found and three otherwise. An exception is logged with the test id,
        /// and anything already added to qITest remains.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false; // returns TRUE if QITest is failed after validation
            try
            {
                QITestResult CE_ten_testresult = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult ILL_testresult = new QITestResult("TD_8_4_5 : Verify ADC packet", 2);
                QITestResult T_resistence_treminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                double maxTime = 0;
                // If the power-transfer phase cannot be found, the outer else fails the
                // control-error sub-result with a setup message.
                QIPhaseControl expPowerTransferPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, (Phase_Type)MsgDecodedEnum.POWER_TRANSFER, 0, 20, (MsgType)MsgDecodedEnum.SGNTH);
                if (expPowerTransferPhase != null)
                {
                    // checking long ten 
                    QIMsg expControlError = ObjComm.objhelper.GetExpectedPacketfromPhase(expPowerTransferPhase, MsgType.ControlError, 1);
                    // The first ControlError in the phase is the reference time for the window
                    // check.
                    if (expControlError != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(CE_ten_testresult, expControlError.GlobalPktIndex, expControlError.dStartTime, expControlError.dStartTime);
                        CE_ten_testresult.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(CE_ten_testresult);

                        //checking consecutive illegal packets
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(expPowerTransferPhase, MsgType.ILLEGAL_PACKET_15, 1);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(ILL_testresult, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // Both limits are exclusive. With a ControlError at 4.0, the ADC
                            // packet passes only if it starts after 6.0 and before 12.0.
                            if ((Illegal_pkt.dStartTime < (expControlError.dStartTime + 8))
                                && (Illegal_pkt.dStartTime > (expControlError.dStartTime + 2)))
                                ILL_testresult.UpdateTestResult(TestResult.PASS);
                            else ILL_testresult.UpdateTestResult(TestResult.TEST_SYS_FAILURE);
                            ILL_testresult.UpdateTestDesc(Convert.ToString("Tester sent ADC packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units._time) + " Limits[ " + ModuleHelper.FormatTime((expControlError.dStartTime + 2), Units._time) + "~" + ModuleHelper.FormatTime((expControlError.dStartTime + 8), Units._time)) + " ]");
                            // Illegal_pkt is moved to the last ILLEGAL_PACKET_15 in the phase, so
                            // the following handover search begins after the final illegal packet.
                            List<QIMsg> LogmsgList = expPowerTransferPhase.qIMsgs.FindAll(x => x.msgType == MsgType.ILLEGAL_PACKET_15);
                            if (LogmsgList.Count > 0) Illegal_pkt = LogmsgList.Last();
                            else Illegal_pkt = null;
                            ILL_testresult.UpdateTestDesc(Convert.ToString("Tester sent " + LogmsgList.Count.ToString() + " consecutive ADC packets."));
                            // The consecutive-packet spacing check writes into the same ADC
                            // sub-result.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(ILL_testresult, LogmsgList, 5000, 3000);
                            qITest.AddTest(ILL_testresult);

                            //Checking Threshold resistence
                            QIMsg QIMsgall = qIvalidationhelper.qIMsgs.Find(x => (int)x.msgType == (int)MsgDecodedEnum.PROT_HANDOVER && x.dStartTime > Illegal_pkt.dStartTime );
                            if (QIMsgall != null)
                            {
                                ObjComm.objhelper.GetT_terminate(T_resistence_treminate, QIMsgall, Illegal_pkt);
                                // A missing SSP makes sspTime and delta null, and a comparison
                                // with null is false, so GetT_terminate's outcome stands.
                                QIMsg SSPMsgall = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.SSP, MsgCategory.DataStreams, 0, QIMsgall.iMsgInd);
                                double tstime = QIMsgall.dStartTime;
                                double? sspTime = SSPMsgall?.dStartTime;
                                double? delta = tstime - sspTime;
                                double temp = 60;
                                // For example, an SSP at 20 and a handover at 90 give a delta of
                                // 70, which is over 60, so the sub-result is forced to
                                // TEST_SYS_FAILURE. A handover at 70 gives 50 and changes nothing.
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
                            // With no illegal packet found, the power-transfer phase's last
                            // message becomes the reference and is stored in expControlError.
                            expControlError = expPowerTransferPhase.qIMsgs.Last();
                            //Check the phase that follows the power transfer phase
                            QIPhaseControl expPowerTransferPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.PING, expPowerTransferPhase.index, 1, (MsgType)MsgDecodedEnum.SGNTH);
                            if (expPowerTransferPhase2 != null)
                            {
                                QIMsg expTerminateQIMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(expPowerTransferPhase2, (MsgType)MsgDecodedEnum.PROT_HANDOVER, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(T_resistence_treminate, expControlError, expTerminateQIMsg, EnumHelper.GetMsgLengthfromEnum(MsgType.ILLEGAL_PACKET_15));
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
                    CE_ten_testresult.UpdateTestDesc(Convert.ToString("BSUT could not enter into Power Transfer phase with ADC packet,Verify the setup and re run"));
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
        /// Supplies waitforvalidMsgs with two entries, ControlError and then ILLEGAL_PACKET_15.
        /// Each entry has operator text for when the message arrives and for while it is still
        /// missing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> PT_msgs = new List<StatusMessageElement>();
            StatusMessageElement element = new StatusMessageElement(MsgType.ControlError, false);
            element.strReceivedExpData = Convert.ToString("Tester establishes Communication with BSUT.");
            element.strNotreceivedExpData = Convert.ToString("Tester yet to establish Communication with BSUT, please adjust the coil!");				//Expected packet not recieved
            PT_msgs.Add(element);

            StatusMessageElement element1 = new StatusMessageElement(MsgType.ILLEGAL_PACKET_15, false, 2);
            element1.strReceivedExpData = Convert.ToString("Tester sent ADC/auth data packet.");
            element1.strNotreceivedExpData = Convert.ToString("Tester yet to send ADC/auth data packet, please adjust the coil!");				//Expected packet not recieved
            PT_msgs.Add(element1);

            return new StatusMessage(PT_msgs, 2);
        }
    }
}
