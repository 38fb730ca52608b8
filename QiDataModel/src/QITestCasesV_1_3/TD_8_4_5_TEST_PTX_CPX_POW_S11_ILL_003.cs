/*
 * Runs one compliance check: the tester keeps sending a single General Request (GRQ) packet to the
 * transmitter under test, then grades what was captured. ExecuteTestcase opens the service, loads
 * and loops that packet, starts the test case, runs the placement and detection steps, waits for
 * the status messages from AddStatusMsgs and stores the captured messages as one
 * QIvalidationhelper. ValidateTest() then hands the first stored capture to its overload. The
 * overload finds the CA packet in the power transfer phase, the GRQ packets that follow it and the
 * PT packet after them, and adds three sub-results to the case's result object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// ValidateTest depends on ExecuteTestcase having run first; with no stored capture it records
    /// a FAIL asking for a re-run.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_003 : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase fills this with one capture per run. A second run appends rather than
        /// replaces, so validation still reads only index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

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
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Takes the tester configuration from QI_TesterCommCfg.GetTesterCommCfgObject. The capture
        /// list starts empty so that the Count check in ValidateTest works even before any run.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // Start_Service and Stop_Service bracket the method whether or not the case is
            // selected; only the packet setup and capture depend on m_IsSelected.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> qIPackets = new List<QiPacket>();
                // The tester loops one packet whose single payload byte, 0x31, is the value the
                // overload later expects in the decoded SRQORGP_CPX element.
                QiPacket qIPacket = new QiPacket((5.0d), 0x00, 0x7, 0x00, false, false);
                qIPacket.payload = new List<byte> { (byte)(0x31) };
                qIPacket.PreambleCount = 0;
                qIPackets.Add(qIPacket);
                // State from the previous case is cleared before the new packet loop is loaded,
                // and the loop is loaded before the test case starts under section TS_8_4_5.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.ReceiveData, qIPackets);
                ObjComm.StartTestCase_V_1_3((int)QiCaseID.ILC_1, CoilType.TX, SectionID.TS_8_4_5, false, false, null, false, -1, true);
                // Two user interaction steps, with a 500 wait between them, come before the
                // capture wait.
                ObjComm.Pol_UserInteractions(TestAction.OBJPTM, CoilType.TX, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.OBJ_DET, CoilType.TX, true);
                // Waits, bounded by the three-minute timing parameter, for the status messages
                // built by AddStatusMsgs; the messages gathered are then stored as a TX
                // QIvalidationhelper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bResult;
        }

        /// <summary>
        /// In manual mode this does nothing and returns false. Otherwise it grades the first
        /// capture, or marks the case FAIL with a re-run hint when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject,qIvalidationhelpers[0]);
                    // After the overload has added its sub-results, the parent's current
                    // TestResult is passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return bResult;
        }
        /// <summary>
        /// Grades one capture into three sub-results added to qITest: 1 for the CA packet, 2 for
        /// the timing, count and content of the GRQ packets, and 3 for how power is ended
        /// afterwards. A lookup that fails adds a FAIL with a reason. An exception is logged, and
        /// any sub-results already added stay in place.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;           
                try
                {
                    QITestResult qITestResult1 = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                    QITestResult qITestResult2 = new QITestResult("TD_8_4_5 : Verify General Request packet", 2);
                    QITestResult qITestResult3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                    double dVirtualLocalTime = 0;
                    // Without a power transfer phase, only sub-result 1 is added, as FAIL.
                    QIPhaseControl objPhase_control = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20, MsgType.SignalStrength);
                    if (objPhase_control != null)
                    {
                        QIMsg CA_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objPhase_control, MsgType.CA, 1);
                        if (CA_pkt != null)
                        {
                            // A CA packet found in the phase passes sub-result 1 and maps its
                            // index and start time. That start time is the reference for the GRQ
                            // window below.
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, CA_pkt.GlobalPktIndex, CA_pkt.dStartTime, CA_pkt.dStartTime);
                            qITestResult1.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(qITestResult1);
                            // The GRQ is looked up in a negotiation phase found relative to the
                            // power transfer phase's index. If that phase or its GRQ is missing,
                            // termination is graded from the last power transfer message instead.
                            QIPhaseControl objPhase_control2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, objPhase_control.index, 1, MsgType.SignalStrength);
                        if (objPhase_control2 != null)
                        {
                            QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objPhase_control2, MsgType.GeneralRequest, 1);
                            if (Illegal_pkt != null)
                            {
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResult2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                                // The first GRQ must start strictly between CA start + 2 and CA
                                // start + 8. With CA at 10.0, a GRQ at 13.5 passes, while one at
                                // exactly 12.0 fails because both bounds are exclusive.
                                if (Illegal_pkt.dStartTime < (CA_pkt.dStartTime + 8) && Illegal_pkt.dStartTime > (CA_pkt.dStartTime + 2))
                                    qITestResult2.UpdateTestResult(TestResult.PASS);
                                else
                                    qITestResult2.UpdateTestResult(TestResult.FAIL);
                                qITestResult2.UpdateTestDesc("General Request packet is observed at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.MS) + " Limits[ " + ModuleHelper.FormatTime(CA_pkt.dStartTime + 2, Units.MS) + "~" + ModuleHelper.FormatTime(CA_pkt.dStartTime + 8, Units.MS) + " ]");

                                // Collects every GRQ that starts after the CA packet, up to the
                                // first PT message. It reads the first stored capture, which is
                                // the one ValidateTest() passes in as qIvalidationhelper.
                                List<QIMsg> consecutivepkts = new List<QIMsg>();
                                foreach (QIMsg qmsg in qIvalidationhelpers[0].qIMsgs)
                                {
                                    if (qmsg.dStartTime > CA_pkt.dStartTime)
                                    {
                                        if (qmsg.msgType == MsgType.PT)
                                        { break; }
                                        if (qmsg.msgType == Illegal_pkt.msgType)
                                            consecutivepkts.Add(qmsg);
                                    }
                                }
                                // The last collected GRQ replaces Illegal_pkt, so the content
                                // check and T-terminate are judged on it. If none were collected,
                                // the packet found in the phase is kept.
                                if (consecutivepkts.Count > 0)
                                    Illegal_pkt = consecutivepkts.Last();

                                qITestResult2.UpdateTestDesc("Tester sent " + consecutivepkts.Count + " consecutive GRQ packets.");
                                // The helper checks the spacing between the collected GRQs against
                                // 5.0 * 1000 and 3.0 * 1000.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(qITestResult2, consecutivepkts, (5.0d * 1000), (3.0d * 1000));

                                QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(Illegal_pkt.iMsgElements, MsgDecodedEnum.SRQORGP_CPX);

                                // The decoded value must equal the 0x31 payload byte looped by
                                // ExecuteTestcase. This verdict is issued on sub-result 2 after
                                // the timing verdict above.
                                if (ele.ParamValue == 0x31)
                                {
                                    qITestResult2.UpdateTestResult(TestResult.PASS);
                                    qITestResult2.UpdateTestDesc("Tester sent General Request data packet as 0x" + ele.ParamValue.ToString("X"));
                                }
                                else
                                {
                                    qITestResult2.UpdateTestResult(TestResult.FAIL);
                                    qITestResult2.UpdateTestDesc("Tester sent General Request data packet as 0x" + ele.ParamValue.ToString("X"));
                                }
                                qITest.AddTest(qITestResult2);

                                // Power removal is marked by the first PT message that starts
                                // after the last GRQ; if there is none, sub-result 3 fails.
                                QIMsg mspkt = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.PT && x.dStartTime > Illegal_pkt.dStartTime);
                                if (mspkt != null)
                                {
                                    ObjComm.objhelper.GetT_terminate(qITestResult3, mspkt, Illegal_pkt);
                                    QIMsg CFGpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.GROUP, 0, mspkt.iMsgInd);
                                    // If no Configuration packet precedes PT, CFGpkt?.dStartTime
                                    // is null, the lifted subtraction yields null and the
                                    // comparison is false, so no failure is added. With CFG at 5
                                    // and PT at 70 the gap is 65 and sub-result 3 fails.
                                    if ((mspkt.dStartTime - CFGpkt?.dStartTime) > 60)
                                    {
                                        qITestResult3.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                        qITestResult3.UpdateTestResult(TestResult.FAIL);
                                    }
                                    qITest.AddTest(qITestResult3);
                                }
                                else
                                {
                                    qITestResult3.UpdateTestDesc("BSUT didn't removed power signal");
                                    qITestResult3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qITestResult3);
                                }
                            }
                            else
                            {
                                // When no GRQ is found, the last power transfer message becomes
                                // the reference. An FSK phase relative to the power transfer phase
                                // is searched for PT, and termination is checked using the General
                                // Request message length.
                                CA_pkt = objPhase_control.qIMsgs.Last();
                                QIPhaseControl objphase_control3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FSK, objPhase_control.index, 1, MsgType.SignalStrength);
                                if (objphase_control3 != null)
                                {
                                    QIMsg MSPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase_control3, MsgType.PT, 1);
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITestResult3, CA_pkt, MSPkt, EnumHelper.GetMsgLengthfromEnum(MsgType.GeneralRequest));
                                }
                                else
                                {
                                    qITestResult3.UpdateTestDesc("BSUT didn't removed power signal");
                                    qITestResult3.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(qITestResult3);
                            }
                        }
                        else
                        {
                            // Same fallback as when no GRQ is found, used here because no
                            // negotiation phase was found.
                            CA_pkt = objPhase_control.qIMsgs.Last();
                            QIPhaseControl objphase_control3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FSK, objPhase_control.index, 1, MsgType.SignalStrength);
                            if (objphase_control3 != null)
                            {
                                QIMsg MSPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase_control3, MsgType.PT, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITestResult3, CA_pkt, MSPkt, EnumHelper.GetMsgLengthfromEnum(MsgType.GeneralRequest));
                            }
                            else
                            {
                                qITestResult3.UpdateTestDesc("BSUT didn't removed power signal");
                                qITestResult3.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(qITestResult3);
                        }
                        }
                        else
                        {
                            qITestResult1.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                            qITestResult1.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qITestResult1);
                        }

                    }                

                    else
                    {
                        qITestResult1.UpdateTestDesc("BSUT could not enter into Power Transfer phase with GRQ/Cap packet,Verify the setup and re run");
                        qITestResult1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qITestResult1);
                    }

                }
                catch (Exception ex)
                {
                    // Logs the exception with the test id; bResult stays false.
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
                }
           
            return bResult;
        }
        /// <summary>
        /// Builds the two status elements the capture wait watches for, CA first and GRQ second,
        /// each with texts for received and not yet received; the count 2 is passed alongside the
        /// list.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgs = new List<StatusMessageElement>();
            StatusMessageElement statusMsgElement = new  StatusMessageElement(MsgType.CA, false, 1,  MsgDecodedEnum.PRM_POW_UNUSED_BIT);
            statusMsgElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMsgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgs.Add(statusMsgElement);
            StatusMessageElement statusMsgElementSRQ = new StatusMessageElement(MsgType.GeneralRequest, false, 2, MsgDecodedEnum.PRM_POW_UNUSED_BIT);
            statusMsgElementSRQ.strReceivedExpData = "Tester sent GRQ data packet.";
            statusMsgElementSRQ.strNotreceivedExpData = "Tester yet to send GRQ data packet, please adjust the coil!";
            statusMsgs.Add(statusMsgElementSRQ);
            return new StatusMessage(statusMsgs, 2);
        }

    }

}
