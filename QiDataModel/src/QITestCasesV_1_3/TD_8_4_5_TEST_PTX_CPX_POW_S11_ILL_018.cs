/*
 * Runs one check in which the tester loops a single packet, built from literal type and payload
 * bytes, at the BSUT, captures the traffic, and grades how ReceivedPower (RP) packets follow a
 * Control Error. ExecuteTestcase appends the capture to qIvalidationhelpers. ValidateTest grades
 * the first capture into Control Error, RP-timing and T-terminate subtests on
 * testCase.TestResultObject. AddStatusMsgs gives the capture wait its
 * ControlError-then-ReceivedPower list. testCase must be assigned before either main method runs.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_018:iTestCase
    {
        /// <summary>
        /// Filled by the constructor from GetTesterCommCfgObject(false); all tester and helper
        /// calls in this class go through ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;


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
        TestCaseDetails testObj = null;
        /// <summary>
        /// One capture is appended per selected run of ExecuteTestcase, and ValidateTest grades
        /// only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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

        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_018()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();


        }
        /// <summary>
        /// Service start and stop always run. Packet setup, the run and the capture happen only for
        /// a selected test case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> packets = new List<QiPacket>();
                // The message type and the three payload bytes are literal values passed as they
                // stand, with no preamble.
                QiPacket packet = new QiPacket(5, 0, 0x31, 0, false, false);
                packet.payload = new List<byte>() { 0x00, 0x74, 0x63 };
                packet.PreambleCount = 0;
                packets.Add(packet);

                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.BPP, packets);


                ObjComm.StartTestCase_V_1_3(51, CoilType.A11, SectionID.Fitting);
                ObjComm.Pol_UserInteractions(TestAction.GenerateRx, CoilType.A11);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RXOff, CoilType.A11);
                // The wait's return value is ignored, so the capture stored on the next line may
                // be incomplete.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.A11));
             


            }

            ObjComm.Stop_Service(testCase.TestId);
            return result;
        }


        /// <summary>
        /// Does nothing in manual mode. With no stored capture, the result is set to FAIL
        /// regardless of its earlier value.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                   testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        /// <summary>
        /// Grades the first Check_RX_Status phase in three steps: its Control Error, the RP packets
        /// timed from that Control Error, then T-terminate up to an RPT. Exceptions are logged at
        /// INFO level, and subtests added before the exception are kept.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                 QITestResult qITest_Ctrl = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult qITest_RP = new QITestResult("TD_8_4_5 : Verify RP packet", 2);
                QITestResult qITest_T_Terminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                 //Get Check_RX_Status( before NEGO) phase from the captured message
                QIPhaseControl phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Check_RX_Status, 0);
                if (phase!=null)
                {
                    QIMsg Ctrl_Err = ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.ControlError);
                    if(Ctrl_Err!=null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_Ctrl, Ctrl_Err.GlobalPktIndex, Ctrl_Err.dStartTime, Ctrl_Err.dStartTime);
                        qITest_Ctrl.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(qITest_Ctrl);
                        // RP is searched for in the same Check_RX_Status phase that held the
                        // Control Error, whatever the DUT profile.
                        QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase,MsgType.ReceivedPower);
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_RP, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // The window is strict on both ends. For example, with Control Error
                            // at 3.0, RP at 6.0 passes, while RP at 5.0 or 11.0 fails.
                            if (Illegal_pkt.dStartTime < Ctrl_Err.dStartTime + 8 && Illegal_pkt.dStartTime > Ctrl_Err.dStartTime + 2.0)
                                qITest_RP.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_RP.UpdateTestResult(TestResult.FAIL);
                            qITest_RP.UpdateTestDesc("Tester sent RP packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime,Units.SecMilli) + " Limits[ " + ModuleHelper.FormatTime( Ctrl_Err.dStartTime + 2.0, AppFrameWork.Units.SecMilli) + "~" + ModuleHelper.FormatTime((Ctrl_Err.dStartTime + 8),Units.SecMilli) + " ]");
                            // Every ReceivedPower message in the phase is collected with no RPT
                            // cutoff, and the last one becomes the reference packet for
                            // T-terminate.
                            List<QIMsg> lstallcmd = phase.qIMsgs.FindAll(x => x.msgType == MsgType.ReceivedPower);
                            if (lstallcmd.Count > 0)
                                Illegal_pkt = lstallcmd.Last();
                            else
                                Illegal_pkt = null;
                            qITest_RP.UpdateTestDesc("Tester sent " + lstallcmd.Count.ToString() + " consecutive RP packets.");
                            // The spacing check runs over the collected list with the limits
                            // 5000.0 and 3000.0 as given, and the outcome is recorded into
                            // qITest_RP.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_RP, lstallcmd, 5000.0, 3000.0);
                            qITest.AddTest(qITest_RP);
                            // T-terminate is measured to the first RPT in the whole capture that
                            // starts after the reference RP. With no such RPT, T-terminate fails.
                            QIMsg termination_pkt = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.RPT && x.dStartTime > Illegal_pkt.dStartTime);
                            if (termination_pkt != null)
                            {
                                ObjComm.objhelper.GetT_terminate(qITest_T_Terminate, termination_pkt, Illegal_pkt);
                                // The Configuration DATA message before the RPT gives a second
                                // limit: an RPT starting more than 60 after it sets FAIL, for
                                // example 2.0 to 64.5. With no Configuration message, the check is
                                // skipped.
                                QIMsg prevpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.DATA, 0, termination_pkt.iMsgInd);
                                double Rp_down_current = termination_pkt.dStartTime;
                                double? elapse = prevpkt?.dStartTime;
                                double? Rp_elapsetime = prevpkt != null ? Rp_down_current - elapse : (double?)null;
                                double Rpjumptime = ((double?)60).GetValueOrDefault();
                                if (Rp_elapsetime.GetValueOrDefault() > Rpjumptime && Rp_elapsetime.HasValue)
                                {
                                    qITest_T_Terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    qITest_T_Terminate.UpdateTestResult(TestResult.FAIL);
                                }

                                qITest.AddTest(qITest_T_Terminate);
                            }
                            else
                            {
                                qITest_T_Terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qITest_T_Terminate.UpdateTestResult(TestResult.FAIL);

                                qITest.AddTest(qITest_T_Terminate);
                            }

                        }
                        else
                        {
                            // No RP in the phase: the phase's last message becomes the reference.
                            // Termination is checked against the first RPT of the following
                            // Reset_Recovery phase, using the ReceivedPower message length. An
                            // empty phase makes Last() throw into the catch.
                            Illegal_pkt = phase.qIMsgs.Last();
                            QIPhaseControl expphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Reset_Recovery, phase.index, 1);
                            if (expphase != null)
                            {
                                QIMsg termination_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(expphase,MsgType.RPT,1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITest_T_Terminate, Illegal_pkt, termination_pkt, EnumHelper.GetMsgLengthfromEnum(MsgType.ReceivedPower));
                            }
                            else
                            {
                                qITest_T_Terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qITest_T_Terminate.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(qITest_T_Terminate);

                        }
                    }
                    else
                    {
                        qITest_Ctrl.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        qITest_Ctrl.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qITest_Ctrl);
                    }



                }
                else
                {
                    qITest_Ctrl.UpdateTestDesc("BSUT could not enter into Power Transfer phase with RP,Verify the setup and re run");
                    qITest_Ctrl.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qITest_Ctrl);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Two expected entries, ControlError with 1 and ReceivedPower with 2 as the third
        /// argument, each with texts for received and not yet received, are wrapped in a
        /// StatusMessage built with 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement ele0 = new StatusMessageElement(MsgType.ControlError, false, 1);
            ele0.strReceivedExpData = "Tester establishes Communication with BSUT.";
            ele0.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(ele0);
            StatusMessageElement ele = new StatusMessageElement(MsgType.ReceivedPower, false, 2);
            ele.strReceivedExpData = "Tester sent RP data packet.";
            ele.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            statusMessageElements.Add(ele);
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
