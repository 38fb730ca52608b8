/*
 * Runs one check in which the tester loops a single NEGO packet at the BSUT, captures the message
 * traffic that results, and grades it. ExecuteTestcase drives the tester and appends the capture
 * to qIvalidationhelpers. ValidateTest then reads the first stored capture and adds Control Error,
 * NEGO-timing and T-terminate subtests to testCase.TestResultObject. Both methods read testCase,
 * so it must be assigned first, and validation only grades something after ExecuteTestcase has
 * appended a capture. AddStatusMsgs supplies the ControlError-then-NEGO list that is handed to the
 * capture wait.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_011:iTestCase
    {
        /// <summary>
        /// Filled by the constructor from QI_TesterCommCfg.GetTesterCommCfgObject(false) and
        /// exposed through ObjComm; every tester and helper call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs, since both read TestId and
        /// TestResultObject from it without a null check.
        /// </summary>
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
        /// Starts empty. Each selected run of ExecuteTestcase appends one capture, but ValidateTest
        /// grades only index 0, so later captures on the same instance are never graded.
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

        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();


        }
        /// <summary>
        /// Start_Service and Stop_Service run for every call. The packet setup, the run and the
        /// capture happen only when the test case is marked selected.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> packets = new List<QiPacket>();
                // The single looped packet is a NEGO message type with a one-byte zero payload and
                // no preamble. The other constructor arguments are passed as they stand.
                QiPacket packet = new QiPacket(5, 0, (byte)TeldeVio.MsgType.NEGO, 0, false, false);
                packet.payload = new List<byte>() { 0x00 };
                packet.PreambleCount = 0;
                packets.Add(packet);

                // The tester is cleared and armed with the one-packet list in BPP mode before
                // StartTestCase_V_1_3 starts the run.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.BPP, packets);


                ObjComm.StartTestCase_V_1_3(51, CoilType.A11, SectionID.Fitting);
                // The receiver is generated, held for WaitFor(500), then switched off, all on coil
                // A11.
                ObjComm.Pol_UserInteractions(TestAction.GenerateRx, CoilType.A11);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.RXOff, CoilType.A11);
                // The wait is bounded by the three-minute timing parameter and given the
                // AddStatusMsgs list. Its return value is ignored, so the next line stores
                // whatever Getupdatedmsgs returns even if the expected messages never arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.A11));
          


            }

            ObjComm.Stop_Service(testCase.TestId);
            return result;
        }


        /// <summary>
        /// In manual mode nothing is graded and false is returned. When a capture exists, the
        /// overload fills TestResultObject, and its current TestResult is then passed back through
        /// UpdateTestResult. With no capture, a result already at PASS is kept and any other result
        /// becomes FAIL with a re-run hint.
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
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Grades one capture into three subtests added to qITest: Control Error found in the first
        /// Check_RX_Status phase, the NEGO packets timed from it, and T-terminate measured up to an
        /// RPT message. An exception is logged at INFO level and ends grading, but the subtests
        /// already added stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                 QITestResult qITest_Ctrl = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult qITest_RN = new QITestResult("TD_8_4_5 : Verify Renegotiate packet", 1);
                QITestResult qITest_T_Terminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 2);
                // The Check_RX_Status phase is looked up with argument 0. If it is missing, only
                // the Control Error subtest is added, as FAIL.
                QIPhaseControl phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Check_RX_Status, 0);
                if (phase!=null)
                {
                    QIMsg Ctrl_Err = ObjComm.objhelper.GetExpectedPacketfromPhase(phase, MsgType.ControlError);
                    if(Ctrl_Err!=null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_Ctrl, Ctrl_Err.GlobalPktIndex, Ctrl_Err.dStartTime, Ctrl_Err.dStartTime);
                        qITest_Ctrl.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(qITest_Ctrl);
                        QIPhaseControl phase_RN = null;
                        // For a TX DUT profile the NEGO is searched for in the Check_RX_Status
                        // phase itself; otherwise it is searched for in the Identification phase
                        // found after phase.index.
                        if (QIHelper._dutProfile == DutProfile.TX)
                            phase_RN = phase;
                        else
                            phase_RN = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Identification, phase.index, 1);
                        if (phase_RN != null)
                        {
                            QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_RN, MsgType.NEGO);
                            if (Illegal_pkt != null)
                            {
                                ModuleHelper.Map_TestResult_Index_Timing(qITest_RN, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                                // Both bounds of the pass window are strict, measured from the
                                // Control Error start. For example, with Control Error at 10.0, a
                                // NEGO at 12.5 passes, while one at exactly 12.0 or 18.0 fails.
                                if (Illegal_pkt.dStartTime < Ctrl_Err.dStartTime + 8 && Illegal_pkt.dStartTime > Ctrl_Err.dStartTime + 2.0)
                                    qITest_RN.UpdateTestResult(TestResult.PASS);
                                else
                                    qITest_RN.UpdateTestResult(TestResult.FAIL);
                                qITest_RN.UpdateTestDesc("Tester sent NEGO packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.SecMilli) + " Limits[ " + ModuleHelper.FormatTime(Ctrl_Err.dStartTime + 2.0, Units.SecMilli) + "~" + ModuleHelper.FormatTime((Ctrl_Err.dStartTime + 8), Units.SecMilli) + " ]");
                                // Collects every NEGO after the Control Error start and stops at
                                // the first RPT after it, so NEGOs after termination are not
                                // counted. The loop reads qIvalidationhelpers[0], which is the
                                // same capture as the parameter when the call comes from
                                // ValidateTest().
                                List<QIMsg> lstallcmd = new List<QIMsg>();
                                foreach (QIMsg msg in qIvalidationhelpers[0].qIMsgs)
                                {
                                    if (msg.dStartTime > Ctrl_Err.dStartTime)
                                    {
                                        if (msg.msgType == MsgType.RPT)
                                            break;
                                        else
                                        {
                                            if (msg.msgType == Illegal_pkt.msgType)
                                                lstallcmd.Add(msg);
                                        }
                                    }
                                }
                                // The last collected NEGO becomes the reference for T-terminate.
                                // If none were collected, the NEGO found in phase_RN stays the
                                // reference.
                                if (lstallcmd.Count > 0)
                                    Illegal_pkt = lstallcmd.Last();
                                else
                                    Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(phase_RN, MsgType.NEGO);
                                qITest_RN.UpdateTestDesc("Tester sent " + lstallcmd.Count.ToString() + " consecutive NEGO packets.");
                                // The collected list, which may be empty, is checked for spacing
                                // with the limits 5000.0 and 3000.0 as given, and the outcome is
                                // recorded into qITest_RN.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_RN, lstallcmd, 5000.0, 3000.0);
                                qITest.AddTest(qITest_RN);
                                // T-terminate is measured to the first RPT anywhere in the capture
                                // that starts after the reference NEGO. With no such RPT,
                                // T-terminate fails.
                                QIMsg termination_pkt = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.RPT && x.dStartTime > Illegal_pkt.dStartTime);
                                if (termination_pkt != null)
                                {
                                    ObjComm.objhelper.GetT_terminate(qITest_T_Terminate, termination_pkt, Illegal_pkt);
                                    // Finds the Configuration DATA message that precedes the RPT
                                    // by message index. If the RPT starts more than 60 after it,
                                    // T-terminate is set to FAIL after GetT_terminate has run. For
                                    // example, Configuration at 5.0 and RPT at 70.0 give 65 > 60,
                                    // so FAIL. With no Configuration found, the elapsed time is
                                    // null and the check is skipped.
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
                                // No NEGO in phase_RN: the last message of the Check_RX_Status
                                // phase becomes the reference. Termination is then checked against
                                // the first RPT of the Reset_Recovery phase after it, using the
                                // NEGO message length. An empty phase makes Last() throw, and the
                                // catch below logs it.
                                Illegal_pkt = phase.qIMsgs.Last();
                                QIPhaseControl expphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Reset_Recovery, phase.index, 1);
                                if (expphase != null)
                                {
                                    QIMsg termination_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(expphase, MsgType.RPT, 1);
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITest_T_Terminate, Illegal_pkt, termination_pkt, EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO));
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
                            // phase_RN is missing, which can only happen for a non-TX profile. The
                            // same Reset_Recovery fallback runs, with Ctrl_Err replaced by the
                            // last message of the Check_RX_Status phase.
                            Ctrl_Err = phase.qIMsgs.Last();
                            QIPhaseControl expphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Reset_Recovery, phase.index, 1);
                            if (expphase != null)
                            {
                                QIMsg termination_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(expphase, MsgType.RPT, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITest_T_Terminate, Ctrl_Err, termination_pkt, EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO));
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
                    qITest_Ctrl.UpdateTestDesc("BSUT could not enter into Power Transfer phase with NEGO packet,Verify the setup and re run");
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
        /// Builds the two expected-message entries handed to waitforvalidMsgs: ControlError with 1
        /// and NEGO with 2 as the third argument. Each entry carries one text for when it has been
        /// received and one for when it has not, and the StatusMessage is built with 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            StatusMessageElement ele0 = new StatusMessageElement(MsgType.ControlError, false, 1);
            ele0.strReceivedExpData = "Tester establishes Communication with BSUT.";
            ele0.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMessageElements.Add(ele0);
            StatusMessageElement ele = new StatusMessageElement(MsgType.NEGO, false, 2);
            ele.strReceivedExpData = "Tester sent NEGO data packet.";
            ele.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            statusMessageElements.Add(ele);
            return new StatusMessage(statusMessageElements, 2);
        }
    }
}
