/*
 * Runs one compliance check: the tester keeps sending a single Specific Request (SRQ) packet to
 * the transmitter under test, then grades what was captured. ExecuteTestcase opens the service,
 * loops that packet, starts the test case, runs the placement and detection steps, waits for the
 * status messages from AddStatusMsgs and stores the captured messages as one QIvalidationhelper.
 * ValidateTest() passes the first stored capture to its overload. The overload finds the CA packet
 * in the power transfer phase, the SRQ packets after it and the following PT packet, and records
 * three sub-results on the case's result object.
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
    /// ExecuteTestcase must run before ValidateTest; without a stored capture, validation records a
    /// FAIL asking for a re-run.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_004 : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run appends one capture here, and validation uses only index 0, so
        /// later runs do not change what is graded.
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
        /// Shares the tester configuration from QI_TesterCommCfg.GetTesterCommCfgObject and starts
        /// with an empty capture list, so the Count check in ValidateTest works before any run.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_004()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool bResult = false;
            // The service is started and stopped whether or not the case is selected; packet setup
            // and capture happen only when m_IsSelected is set.
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> qIPackets = new List<QiPacket>();
                // The looped packet carries two payload bytes, 0x01 and 12. The overload later
                // expects the decoded SRQORGP_CPX value to equal the first of them.
                QiPacket qIPacket = new QiPacket((5.0d), 0x00, 0x20, 0x00, false, false);
                qIPacket.payload = new List<byte> { (byte)(0x01), (byte)(12) };
                qIPacket.PreambleCount = 0;
                qIPackets.Add(qIPacket);
                // Previous case state is cleared first, then the packet loop is loaded, then the
                // test case is started under section TS_8_4_5.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.ReceiveData, qIPackets);
                ObjComm.StartTestCase_V_1_3((int)QiCaseID.ILC_1, CoilType.TX, SectionID.TS_8_4_5, false, false, null, false, -1, true);
                // Two user interaction steps, with a 500 wait between them, precede the capture
                // wait.
                ObjComm.Pol_UserInteractions(TestAction.OBJPTM, CoilType.TX, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.OBJ_DET, CoilType.TX, true);
                // Waits, bounded by the three-minute timing parameter, for the status messages
                // from AddStatusMsgs, then stores the gathered messages as a TX
                // QIvalidationhelper.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TX));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return bResult;
        }

        /// <summary>
        /// Returns false without grading in manual mode. Otherwise it grades the first capture, or
        /// marks the case FAIL when nothing was captured.
        /// </summary>
        public bool ValidateTest()
        {
            bool bResult = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bResult = ValidateTest(testCase.TestResultObject,qIvalidationhelpers[0]);
                    // After the overload has run, the parent's current TestResult is passed back
                    // through UpdateTestResult.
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
        /// Produces three sub-results on qITest: 1 for the CA packet, 2 for the timing, count and
        /// content of the SRQ packets, and 3 for power termination. A missing phase or packet adds
        /// a FAIL with a reason. An exception is only logged, and sub-results added before it
        /// remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bResult = false;           
                try
                {
                    QITestResult qITestResult1 = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                    QITestResult qITestResult2 = new QITestResult("TD_8_4_5 : Verify Specific Request packet", 2);
                    QITestResult qITestResult3 = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                    double dVirtualLocalTime = 0;
                    // Without a power transfer phase, only sub-result 1 is recorded, as FAIL.
                    QIPhaseControl objPhase_control = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20, MsgType.SignalStrength);
                    if (objPhase_control != null)
                    {
                        QIMsg CA_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objPhase_control, MsgType.CA, 1);
                        if (CA_pkt != null)
                        {
                            // A CA packet passes sub-result 1 and maps its index and timing. Its
                            // start time anchors the SRQ window below.
                            ModuleHelper.Map_TestResult_Index_Timing(qITestResult1, CA_pkt.GlobalPktIndex, CA_pkt.dStartTime, CA_pkt.dStartTime);
                            qITestResult1.UpdateTestResult(TestResult.PASS);
                            qITest.AddTest(qITestResult1);
                            // The SRQ is searched in a negotiation phase found relative to the
                            // power transfer phase's index. If that phase or its SRQ is missing,
                            // termination is graded from the last power transfer message.
                            QIPhaseControl objPhase_control2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, objPhase_control.index, 1, MsgType.SignalStrength);
                        if (objPhase_control2 != null)
                        {
                            QIMsg Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objPhase_control2, MsgType.SpecificRequest, 1);
                            if (Illegal_pkt != null)
                            {
                                ModuleHelper.Map_TestResult_Index_Timing(qITestResult2, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                                // The first SRQ must start strictly inside (CA + 2, CA + 8). With
                                // CA at 20.0, an SRQ at 25.0 passes, and one at 28.0 fails because
                                // the upper bound is exclusive.
                                if (Illegal_pkt.dStartTime < (CA_pkt.dStartTime + 8) && Illegal_pkt.dStartTime > (CA_pkt.dStartTime + 2))
                                    qITestResult2.UpdateTestResult(TestResult.PASS);
                                else
                                    qITestResult2.UpdateTestResult(TestResult.FAIL);
                                qITestResult2.UpdateTestDesc("Tester sent Specific Request packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.MS) + " Limits[ " + ModuleHelper.FormatTime(CA_pkt.dStartTime + 2, Units.MS) + "~" + ModuleHelper.FormatTime(CA_pkt.dStartTime + 8, Units.MS) + " ]");

                                // Gathers every SRQ that starts after the CA packet, stopping at
                                // the first PT message. It scans the first stored capture, the
                                // same one ValidateTest() passes in.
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
                                // The last gathered SRQ becomes Illegal_pkt for the content and
                                // T-terminate checks. If none were gathered, the phase's SRQ
                                // stays.
                                if (consecutivepkts.Count > 0)
                                    Illegal_pkt = consecutivepkts.Last();

                                qITestResult2.UpdateTestDesc("Tester sent " + consecutivepkts.Count + " consecutive SRQ packets.");
                                // The helper checks the spacing of the gathered SRQs against 5.0 *
                                // 1000 and 3.0 * 1000.
                                ObjComm.objhelper.ValidateConsecutivePacketTiming(qITestResult2, consecutivepkts, (5.0d * 1000), (3.0d * 1000));

                                QIMsgElement ele = ObjComm.objhelper.GetQIdecodedElement(Illegal_pkt.iMsgElements, MsgDecodedEnum.SRQORGP_CPX);

                                // The decoded value must equal 1, the first payload byte looped by
                                // ExecuteTestcase. It is printed in decimal, and this verdict
                                // follows the timing verdict on sub-result 2.
                                if (ele.ParamValue == 1)
                                {
                                    qITestResult2.UpdateTestResult(TestResult.PASS);
                                    qITestResult2.UpdateTestDesc("Tester sent Specific Request data packet as " + ele.ParamValue);
                                }
                                else
                                {
                                    qITestResult2.UpdateTestResult(TestResult.FAIL);
                                    qITestResult2.UpdateTestDesc("Tester sent Specific Request data packet as " + ele.ParamValue);
                                }
                                qITest.AddTest(qITestResult2);

                                // Power removal is marked by the first PT message after the last
                                // SRQ; if there is none, sub-result 3 fails.
                                QIMsg mspkt = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.PT && x.dStartTime > Illegal_pkt.dStartTime);
                                if (mspkt != null)
                                {
                                    ObjComm.objhelper.GetT_terminate(qITestResult3, mspkt, Illegal_pkt);
                                    QIMsg CFGpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.GROUP, 0, mspkt.iMsgInd);
                                    // With no preceding Configuration packet, the nullable
                                    // subtraction is null and the comparison is false, so nothing
                                    // fails here. With CFG at 10 and PT at 75 the gap is 65, which
                                    // exceeds 60 and fails sub-result 3.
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
                                // When no SRQ is found, the last power transfer message becomes
                                // the reference. PT is sought in an FSK phase relative to the
                                // power transfer phase, and termination is checked using the
                                // Specific Request message length.
                                CA_pkt = objPhase_control.qIMsgs.Last();
                                QIPhaseControl objphase_control3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FSK, objPhase_control.index, 1, MsgType.SignalStrength);
                                if (objphase_control3 != null)
                                {
                                    QIMsg MSPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase_control3, MsgType.PT, 1);
                                    ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITestResult3, CA_pkt, MSPkt, EnumHelper.GetMsgLengthfromEnum(MsgType.SpecificRequest));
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
                            // Same fallback as when no SRQ is found, taken here because no
                            // negotiation phase was found.
                            CA_pkt = objPhase_control.qIMsgs.Last();
                            QIPhaseControl objphase_control3 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FSK, objPhase_control.index, 1, MsgType.SignalStrength);
                            if (objphase_control3 != null)
                            {
                                QIMsg MSPkt = ObjComm.objhelper.GetExpectedPacketfromPhase(objphase_control3, MsgType.PT, 1);
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITestResult3, CA_pkt, MSPkt, EnumHelper.GetMsgLengthfromEnum(MsgType.SpecificRequest));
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
                        qITestResult1.UpdateTestDesc("BSUT could not enter into Power Transfer phase with SRQ/gp packet,Verify the setup and re run");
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
        /// Builds the two status elements the capture wait watches for, CA first and SRQ second,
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
            StatusMessageElement statusMsgElementSRQ = new StatusMessageElement(MsgType.SpecificRequest, false, 2, MsgDecodedEnum.PRM_POW_UNUSED_BIT);
            statusMsgElementSRQ.strReceivedExpData = "Tester sent SRQ/gp data packet.";
            statusMsgElementSRQ.strNotreceivedExpData = "Tester yet to send SRQ/gp data packet, please adjust the coil!";
            statusMsgs.Add(statusMsgElementSRQ);
            return new StatusMessage(statusMsgs, 2);
        }

    }
}
