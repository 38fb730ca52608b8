/*
 * Runs two test cases that share one structure and one tester connection from
 * QI_TesterCommCfg.GetTesterCommCfgObject. During the run, each sends a packet the receiver should
 * treat as illegal: the NEGO variant sends bytes decoded from Illegal_NEGO, and the auxiliary
 * variant sends 0x76 followed by a generated payload. ExecuteTestcase must run first, because it
 * appends the captured messages to qIvalidationhelpers. ValidateTest() then reads only the first
 * capture. From it, validation splits into up to four sub-results: whether the packet was seen,
 * the timing between its repeats, the time until a Configuration packet in the following
 * second-BRQ phase, and whether an SRQ/GP packet with function code 1 appeared in the preceding
 * PropLoad phase.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    #region NEGO

    /// <summary>
    /// The TD_8_3_5 illegal requestpacket NEGO test
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_004 : iTestCase
    {
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest runs, since both read TestId and
        /// TestResultObject from it with no null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Every tester call in this class goes through this object, so assigning a different one
        /// redirects the whole run.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            set
            {
                m_ObjComm = value;
            }
            get
            {
                return m_ObjComm;
            }
        }
        /// <summary>
        /// ExecuteTestcase adds one capture per selected run, but ValidateTest reads only index 0,
        /// so a second run without clearing the list is never validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set
            {
                _qivalidation = value;
            }
            get
            {
                return _qivalidation;
            }
        }
        /// <summary>
        /// Filled by the constructor rather than left null, so a new instance can start the service
        /// without further setup.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Uses the shared tester configuration object and an empty capture list, so Count is 0
        /// until a run completes.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Start_Service and Stop_Service bracket the run even when the case is not selected. brRet
        /// is never changed, so the pass/fail outcome is recorded only by ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool brRet = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> tmpillegalpkt = new List<byte>();

                // The empty list created above is replaced by the bytes that EnumDecodeV_1_3
                // returns for Illegal_NEGO with -1 as its second argument.
                tmpillegalpkt = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_NEGO, -1);
                // Clears the tester's previous case so the new start sequence does not mix with
                // leftover packets.
                ObjComm.objTester.ClearPrevTestCase();
                // Hands the illegal bytes to the tester as part of the PTx8_3 section start, so
                // they are sent during this run.
                ObjComm.StartTestCase_V_1_3(5, CoilType.Approved, SectionID.PTx8_3, false, false, tmpillegalpkt);
                // Packet length and the configured gap add up to 78; for example, a NEGO length of
                // 20 gives 58.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.NEGO_Pkt_length);
                // Moving the tuned coil, pausing 500 and then positioning the approved coil makes
                // the session start again with the approved coil.
                ObjComm.Pol_UserInteractions(TestAction.Move, CoilType.Tuned);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Position, CoilType.Approved);
                // Blocks until messages arrive or the one-minute delay expires. The NEGO status
                // element built by AddStatusMsgs tells the user whether the packet was seen yet.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Wraps everything captured since the start, so ValidateTest can look up phases
                // and messages.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Approved));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return brRet;
        }
        /// <summary>
        /// Does nothing in manual mode and then returns false. With no capture, it marks the case
        /// UNKNOWN rather than FAIL.
        /// </summary>
        public bool ValidateTest()
        {
            bool brRet = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    brRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the result that the sub-tests accumulated on TestResultObject back
                    // through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNKNOWN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return brRet;
        }

        /// <summary>
        /// Builds sub-results 1 to 4 and adds each to qITest only on the branches that reach it, so
        /// the number attached varies from one to four.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool brRet = false;
            try
            {
                QITestResult tRV = new QITestResult("TD_8_3_5 : Verify NEGO packet", 1), tRT = new QITestResult("TD_8_3_5 : Measure T_terminate", 2), QI_T_errorres = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3), ConsecutivePacketTiming = new QITestResult("TD_8_3_5 : Verify timing of consecutive NEGO packets", 4);
                // Finds the first-BRQ phase; the other validation steps all start from its index.
                QIPhaseControl objBRQqIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Type_E_1stBRQ), objQI_error_phase = null, objCFG_phase = null;
                QIMsg tmpMsg = null, objT_terminate = null, objCfg = null;
                if (objBRQqIPhase != null)
                {
                    // Sub-result 1 passes as soon as any NEGO packet is found in that phase.
                    tmpMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(objBRQqIPhase, MsgType.NEGO);
                    if (tmpMsg != null)
                    {
                        tRV.UpdateTestResult(TestResult.PASS);
                        tRV.UpdateTestDesc("Tester sent NEGO packet at " + ModuleHelper.FormatTime(tmpMsg.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(tRV, tmpMsg.GlobalPktIndex, tmpMsg.dStartTime, tmpMsg.dStartTime);
                        qITest.AddTest(tRV);

                        // Takes the last NEGO in the phase, not the first, as the start point for
                        // T_terminate.
                        List<QIMsg> templist = objBRQqIPhase.qIMsgs.FindAll(x => x.msgType == MsgType.NEGO);
                        if(templist.Count > 0)  tmpMsg = templist.Last();
                        else tmpMsg = null;

                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(ConsecutivePacketTiming, templist);
                        // Checks the gaps between the NEGO repeats, passing 60 and 20 to the
                        // helper, and records the outcome in sub-result 4.
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(ConsecutivePacketTiming, templist, 60, 20);
                        qITest.AddTest(ConsecutivePacketTiming);

                        // Looks for the second-BRQ phase after the first-BRQ phase's index; its
                        // presence is treated as the receiver having detached.
                        objQI_error_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl
                            , Phase_Type.Type_E_2ndBRQ, objBRQqIPhase.index, 1);
#region Validate Tterminate

                        if (objQI_error_phase != null)
                        {
                            objT_terminate = ObjComm.objhelper.GetExpectedPacketfromPhase(objQI_error_phase, MsgType.Configuration);
                            // T_terminate runs from the last NEGO to the Configuration packet of
                            // that second phase.
                            ObjComm.objhelper.GetT_terminate(tRT, objT_terminate, tmpMsg);

                            // Searches back from the Configuration packet's index for the nearest
                            // extended-category illegal packet.
                            objCfg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Illegal_Packet, MsgCategory.ExtPkt, 0, objT_terminate.iMsgInd);
                            double CfgTime = objT_terminate.dStartTime;
                            // If no illegal packet is found, illeglTime and diff are null, and
                            // diff > max is false, so tRT stays as GetT_terminate left it.
                            double? illeglTime = objCfg?.dStartTime;
                            double? diff = CfgTime - illeglTime;
                            double max = 60;
                            // For example, a Configuration start of 75 and an illegal start of 10
                            // give diff 65. That exceeds 60, so the result is changed to UNKNOWN.
                            if (diff > max)
                            {
                                tRT.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                tRT.UpdateTestResult(TestResult.UNKNOWN); ModuleHelper.Map_TestResult_Index_Timing(tRT, objT_terminate.GlobalPktIndex, objT_terminate.dStartTime, objCfg.dStartTime);
                            }
                            qITest.AddTest(tRT);
                        }
                        else
                        {
                            // With no second-BRQ phase, sub-result 2 is FAIL.
                            tRT.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            tRT.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(tRT);
                        }
#endregion
                    }
                    else
                    {
                        // Without a NEGO packet, sub-results 2 and 4 are never added.
                        tRV.UpdateTestResult(TestResult.UNKNOWN);
                        tRV.UpdateTestDesc("Tester unable to send NEGO packet ,Verify the setup and rerun");
                        qITest.AddTest(tRV);
                    }
                    // The SRQ/GP check runs whether or not NEGO was found, using the PropLoad
                    // phase before the first-BRQ phase.
                    objCFG_phase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.PropLoad, objBRQqIPhase.index);
                    if(objCFG_phase != null)
                    {
                        List<QIMsg> tmplist = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objCFG_phase.qIMsgs, MsgType.SRQ_GP);
                        QIMsg srq_gp_Pkt = null;
                        foreach (var v in tmplist)
                        {
                            // Only packets whose decoded function code is 1 count; the loop stops
                            // at the first one.
                            QIMsgElement ele_func = ObjComm.objhelper.GetQIdecodedElement(v.iMsgElements, MsgDecodedEnum.Function_Code);
                            if (ele_func.DecodedVal == 1)
                            {
                                srq_gp_Pkt = v;
                                QI_T_errorres.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(srq_gp_Pkt.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(QI_T_errorres, v.GlobalPktIndex, v.dStartTime , v.dStartTime);
                                break;
                            }
                        }
                        // Finding such a packet gives UNKNOWN, while finding none gives PASS,
                        // because the packet is expected to be replaced.
                        if(srq_gp_Pkt != null)
                            QI_T_errorres.UpdateTestResult(TestResult.UNKNOWN);
                        else
                        {
                            QI_T_errorres.UpdateTestResult(TestResult.PASS);
                            QI_T_errorres.UpdateTestDesc("SRQ/GP packet is replaced with NEGO packet");
                        }
                    }
                    else
                    {
                        // A missing PropLoad phase also counts as PASS.
                        QI_T_errorres.UpdateTestResult(TestResult.PASS);
                        QI_T_errorres.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
                    }
                    qITest.AddTest(QI_T_errorres);
                }
                else
                {
                    // With no first-BRQ phase, only sub-result 1 is added, and it is UNKNOWN.
                    tRV.UpdateTestResult(TestResult.UNKNOWN);
                    tRV.UpdateTestDesc("Tester unable to send NEGO packet ,Verify the setup and rerun");
                    qITest.AddTest(tRV);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id. Sub-results added before it stay on
                // qITest, and false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return brRet;
        }
        /// <summary>
        /// Builds one status element for NEGO, with false as its flag. The two strings are what
        /// waitforvalidMsgs shows when the packet is or is not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> tmpList = new List<StatusMessageElement>();
            StatusMessageElement tmp = new StatusMessageElement(TeldeVio.MsgType.NEGO, false);
            tmp.strReceivedExpData = "Tester sent NEGO data packet.";
            tmp.strNotreceivedExpData = "Tester yet to send NEGO data packet, please adjust the coil!";
            tmpList.Add(tmp);
            return new StatusMessage(tmpList);
        }
    }
    #endregion

    #region Auxileary
    /// <summary>
    /// The TD_8_3_5 illegal requestpacket Aux test
    /// </summary>
    class TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_021 : iTestCase
    {
        /// <summary>
        /// Holds the same role as in the NEGO case: it supplies the test id and the result object
        /// that both entry points use.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            set
            {
                m_ObjComm = value;
            }
            get
            {
                return m_ObjComm;
            }
        }
        /// <summary>
        /// As in the NEGO case, only the first stored capture is ever validated.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            set
            {
                _qivalidation = value;
            }
            get
            {
                return _qivalidation;
            }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Uses the same shared tester configuration as the NEGO case, so the two cases run through
        /// one connection.
        /// </summary>
        public TD_8_3_5_TEST_PTX_CPX_NEG_S07_ILL_021()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool brRet = false;
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The packet is the single byte 0x76 followed by whatever UpdatePayload(0x76)
                // returns, so its total length depends on that helper.
                List<byte> tmpillegalpkt = new List<byte>() { 0x76 };
                tmpillegalpkt.AddRange(ObjComm.objhelper.UpdatePayload(0x76));
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.StartTestCase_V_1_3(5, CoilType.Approved, SectionID.PTx8_3, false, false, tmpillegalpkt);
                // Uses the ADT_7 packet length, so packet plus gap again total 78.
                ObjComm.objTester.Configurable_PacketTOPacket_timing(78 - (int)ObjComm.QITimingParameters.ADT_7_Pkt_length);
                ObjComm.Pol_UserInteractions(TestAction.Move, CoilType.Tuned);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Position, CoilType.Approved);
                // The status element asks for ADT instead of NEGO, so the user is told to adjust
                // the coil until an ADT packet is seen.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Approved));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return brRet;
        }
        /// <summary>
        /// Mirrors the NEGO case: nothing is done in manual mode, and a missing capture gives
        /// UNKNOWN.
        /// </summary>
        public bool ValidateTest()
        {
            bool brRet = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    brRet = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNKNOWN);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return brRet;
        }


        /// <summary>
        /// Follows the NEGO validation, except that the packets are looked for in the FOD phase
        /// instead of the first-BRQ phase.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool brRet = false;
            try
            {
                QITestResult tRV = new QITestResult("TD_8_3_5 : Verify Auxiliary Data Transport/7e packet", 1), tRT = new QITestResult("TD_8_3_5 : Measure T_terminate", 2), QI_T_errorres = new QITestResult("TD_8_3_5 : Verify SRQ/GP packet", 3), ConsecutivePacketTiming = new QITestResult("TD_8_3_5 : Verify timing of consecutive ADT packets", 4);
                // The FOD phase index anchors both the second-BRQ lookup and the PropLoad lookup
                // below.
                QIPhaseControl objAdtqIPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FOD)
                    , objQI_error_phase = null;
                QIMsg tmpMsg = null, objT_terminate = null, objCfg = null;
                if (objAdtqIPhase != null)
                {
                    tmpMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(objAdtqIPhase, MsgType.ADT);
                    if (tmpMsg != null)
                    {
                        tRV.UpdateTestResult(TestResult.PASS);
                        tRV.UpdateTestDesc("Tester sent ADT/7e packet at " + ModuleHelper.FormatTime(tmpMsg.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(tRV, tmpMsg.GlobalPktIndex, tmpMsg.dStartTime, tmpMsg.dStartTime);
                        qITest.AddTest(tRV);

                       // The last ADT packet becomes the T_terminate start point.
                       List<QIMsg> templist = objAdtqIPhase.qIMsgs.FindAll(x => x.msgType == MsgType.ADT);
                        if (templist.Count > 0) 
                        {
                            tmpMsg = templist.Last();
                            // Unlike the NEGO case, sub-result 4 is tied to the first ADT packet's
                            // index and time.
                            ModuleHelper.Map_TestResult_Index_Timing(ConsecutivePacketTiming,templist.First().GlobalPktIndex, templist.First().dStartTime , templist.First().dStartTime);
                        }
                        else tmpMsg = null;
                       
                        ObjComm.objhelper.UpdateConsecutivePacketsDescription(ConsecutivePacketTiming, templist);
                        ObjComm.objhelper.ValidateConsecutivePacketTiming(ConsecutivePacketTiming, templist, 60, 20);
                        qITest.AddTest(ConsecutivePacketTiming);

                        // A second-BRQ phase after the FOD phase is read as the receiver having
                        // detached after the ADT packets.
                        objQI_error_phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl
                            , Phase_Type.Type_E_2ndBRQ, objAdtqIPhase.index, 1);
#region Validate Tterminate
                        if (objQI_error_phase != null)
                        {
                            objT_terminate = ObjComm.objhelper.GetExpectedPacketfromPhase(objQI_error_phase, MsgType.Configuration);
                            // Measures T_terminate from the last ADT packet to the Configuration
                            // packet of that phase.
                            ObjComm.objhelper.GetT_terminate(tRT, objT_terminate, tmpMsg);

                            objCfg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Illegal_Packet, MsgCategory.ExtPkt, 0, objT_terminate.iMsgInd);
                            double CfgTime = objT_terminate.dStartTime;
                            double? illeglTime = objCfg?.dStartTime;
                            // A null illegal-packet time makes diff null, so the check at 60
                            // cannot fire.
                            double? diff = CfgTime - illeglTime;
                            double max = 60;
                            if (diff > max)
                            {
                                tRT.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                tRT.UpdateTestResult(TestResult.UNKNOWN); ModuleHelper.Map_TestResult_Index_Timing(tRT, objT_terminate.GlobalPktIndex, objT_terminate.dStartTime, objCfg.dStartTime);
                            }
                            qITest.AddTest(tRT);
                        }
                        else
                        {
                            // With no second-BRQ phase, sub-result 2 is FAIL.
                            tRT.UpdateTestDesc("BSUT failed to detach , Tterminate > 28ms");
                            tRT.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(tRT);
                        }
#endregion
                    }
                    else
                    {
                        // Without an ADT packet, the timing and T_terminate sub-results are
                        // skipped.
                        tRV.UpdateTestResult(TestResult.UNKNOWN);
                        tRV.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                        qITest.AddTest(tRV);
                    }
                    // Looks for the PropLoad phase before the FOD phase; SRQ/GP packets with
                    // function code 1 are searched for there.
                    QIPhaseControl tmpPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.PropLoad, objAdtqIPhase.index);
                    if (tmpPhase != null)
                    {
                        List<QIMsg> tmplist = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(tmpPhase.qIMsgs, MsgType.SRQ_GP);
                        QIMsg srq_gp_Pkt = null;
                        foreach (var v in tmplist)
                        {
                            QIMsgElement ele_func = ObjComm.objhelper.GetQIdecodedElement(v.iMsgElements, MsgDecodedEnum.Function_Code);
                            if (ele_func.DecodedVal == 1)
                            {
                                srq_gp_Pkt = v;
                                QI_T_errorres.UpdateTestDesc("Tester sent SRQ/gp data packet at " + ModuleHelper.FormatTime(srq_gp_Pkt.dStartTime));
                                ModuleHelper.Map_TestResult_Index_Timing(QI_T_errorres, v.GlobalPktIndex, v.dStartTime , v.dStartTime);
                                break;
                            }
                        }
                        // A matching SRQ/GP packet gives UNKNOWN, and none gives PASS.
                        if(srq_gp_Pkt != null)
                            QI_T_errorres.UpdateTestResult(TestResult.UNKNOWN);
                        else
                        {
                            QI_T_errorres.UpdateTestResult(TestResult.PASS);
                            QI_T_errorres.UpdateTestDesc("SRQ/GP packet is replaced with ADT packet");
                        }
                    }
                    else
                    {
                        // A missing PropLoad phase counts as PASS.
                        QI_T_errorres.UpdateTestResult(TestResult.PASS);
                        QI_T_errorres.UpdateTestDesc("Tester havent send SRQ/GP data packet.");
                    }
                    qITest.AddTest(QI_T_errorres);
                }
                else
                {
                    // With no FOD phase, only sub-result 1 is added, as UNKNOWN.
                    tRV.UpdateTestResult(TestResult.UNKNOWN);
                    tRV.UpdateTestDesc("Tester unable to send Auxiliary Data Transport packet ,Verify the setup and rerun");
                    qITest.AddTest(tRV);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception under this test id. Sub-results already added are kept, and
                // false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    testCase.TestId.ToString() + "--> ValidateTest()" + ex);
            }
            return brRet;
        }

        /// <summary>
        /// Builds one ADT status element, with false as its flag, for waitforvalidMsgs to show
        /// while waiting.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> tmpList = new List<StatusMessageElement>();
            StatusMessageElement tmp = new StatusMessageElement(TeldeVio.MsgType.ADT, false);
            tmp.strReceivedExpData = "Tester sent ADT/7e data packet.";
            tmp.strNotreceivedExpData = "Tester yet to send ADT/7e data packet, please adjust the coil!";
            tmpList.Add(tmp);
            return new StatusMessage(tmpList);
        }
        #endregion
    }
}
