/*
 * Loops a single illegal data packet with message type 0x26 during inband power transfer on a
 * low-power coil, records what the tester captured, and then grades the capture. ExecuteTestcase
 * builds the packet, clears and starts the tester loop, starts the test and prompts the user. It
 * then waits for the status set from AddStatusMsgs and stores one capture in qIvalidationhelpers.
 * ValidateTest reads that capture and adds up to three sub-results: the control error packet, the
 * ADT/2e timing and spacing, and the power removal timing. ExecuteTestcase has to run first,
 * because ValidateTest only sees what it stored.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace QiDataModel.QITestCasesV_1_3
{

    /// <summary>
    /// Same flow as the ADT/7o case, but with message type 0x26 and the ADT/2e packet as the
    /// illegal packet.
    /// </summary>
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_016: iTestCase
    {
        /// <summary>
        /// Shared tester communication object, taken in the constructor. Every call in
        /// ExecuteTestcase and the helper calls in ValidateTest go through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the captures. ExecuteTestcase adds at most one per run, and ValidateTest reads
        /// only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
        /// <summary>
        /// Must be set before ExecuteTestcase or ValidateTest runs, because both read TestId and
        /// TestResultObject from it.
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

        /// <summary>
        /// Starts with an empty capture list, so ValidateTest's Count check has a list to read
        /// unless the setter later replaces it.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_016()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Always returns false; results go into qIvalidationhelpers for ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Nothing in the method assigns Ok again.
            bool Ok = false;

            // Runs before the selection check, so an unselected case still starts and stops the
            // service.
            ObjComm.Start_Service(testCase.TestId);

            // When the case is not selected, nothing is sent or captured. ValidateTest then finds
            // an empty list and reports WARNING, unless manual mode skips it.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<QiPacket> qilist = new List<QiPacket>();
                // Header type 0x26 matches the UpdatePayload argument below; change both together.
                QiPacket qi = new QiPacket(5, 0x00, 0x26, 0, false, false);
                qi.payload = new List<byte>();
                qi.payload.AddRange(ObjComm.objhelper.UpdatePayload(0x26));
                qi.PreambleCount = 0;
                qi.enableRandomPayload = true;
                qilist.Add(qi);
                // Clear before starting the loop so no packets from an earlier case remain queued.
                ObjComm.objTester.ClearPrevTestCase();
                // The list holds only the one 0x26 packet, and it is looped in continuous mode.
                ObjComm.objTester.LoopPacketwithTimer(false, ModeFieldValues.ContinuousMode, qilist);

                // The loop list is already set up by the time the test case is started here.
                ObjComm.StartTestCase_V_1_3(0x33, CoilType.QiLowPower, SectionID.PowerTransfer_Inband, false, false, null, false, -1, true, 0, false, false, -1);

                // The two prompts differ only in their TestAction, and they are separated by the
                // WaitFor call.
                ObjComm.Pol_UserInteractions(TestAction.NotSpecified, CoilType.QiLowPower, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.NA, CoilType.QiLowPower, true, true);

                // Waits up to three minutes for the CE and ADT/2e status messages.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());


                // Stored even if waitforvalidMsgs returned without seeing every status message, so
                // ValidateTest judges incomplete captures too.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.QiLowPower));

            }
            // Always runs, pairing Start_Service even when the case is not selected.
            ObjComm.Stop_Service(testCase.TestId);

            // Returns false whether or not anything was captured.
            return Ok;
        }

        public bool ValidateTest()
        {
            bool Ok = false;

            // In manual mode neither branch runs, so no result or description is written and false
            // is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated.
                    Ok = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the overall result after the nested ValidateTest has added its
                    // sub-results to TestResultObject.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when the case was not selected or no capture was stored.
                    testCase.TestResultObject.UpdateTestResult(TestResult.WARNING);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }

            }
            return Ok;
        }


        /// <summary>
        /// Exceptions are logged only, so results added before a failure stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool Ok = false;
            try
            {
                QITestResult des = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult des_response = new QITestResult("TD_8_4_5 : Verify ADT/2e packet", 1);
                QITestResult term = new QITestResult("TD_8_4_5 : Verify T-terminate", 2);
                double AverageDLPowerRecvInMilliWatts = 0;

                // Looks for the power transfer phase, passing 0 and 20 to the helper. A null
                // result leads to the WARNING at the bottom of the method.
                QIPhaseControl id = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QiModePhase, 0, 20, ProDecodedMessage.MeasuredPowerTransfer);
                if (id != null)
                {

                    // Finds the first control error packet in that phase. Its start time anchors
                    // the ADT/2e window below.
                    QIMsg id_resType = ObjComm.objhelper.GetExpectedPacketfromPhase(id, MsgType.ControlError, 1);
                    if (id_resType != null)
                    {
                        // The same start time is passed for both timing arguments, so the result
                        // points at a single instant.
                        ModuleHelper.Map_TestResult_Index_Timing(des, id_resType.GlobalPktIndex, id_resType.dStartTime, id_resType.dStartTime);
                        des.UpdateTestResult(TestResult.PASS);

                        qITest.AddTest(des);

                        // Finds the first ADT/2e in the phase. Only this packet is checked against
                        // the 2 to 8 window.
                        QIMsg adt_resType = ObjComm.objhelper.GetExpectedPacketfromPhase(id, MsgType.ADT_2e, 1);

                        if (adt_resType != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(des_response, adt_resType.GlobalPktIndex, adt_resType.dStartTime, adt_resType.dStartTime);
                            // Exclusive window of 2 to 8 after the first CE; with a CE at 10 s the
                            // packet must start strictly between 12 s and 18 s.
                            if (adt_resType.dStartTime < id_resType.dStartTime + 8 && adt_resType.dStartTime>(id_resType.dStartTime + 2))
                                des_response.UpdateTestResult(TestResult.PASS);
                            else
                                des_response.UpdateTestResult(TestResult.WARNING);
                            // The description shows the actual start and both limits, so a WARNING
                            // can be read directly from the report.
                            des_response.UpdateTestDesc("Tester sent ADT/2e packet at "+ModuleHelper.FormatTime((adt_resType.dStartTime), Units.SECONDS)+" Limits[ " + ModuleHelper.FormatTime((id_resType.dStartTime + 2), Units.SECONDS) + '~' + ModuleHelper.FormatTime((id_resType.dStartTime + 8), Units.SECONDS)+" ]");

                            // adt_resType is reset to the last ADT/2e, so power removal is timed
                            // from the final illegal packet.
                            List<QIMsg> Illegal_pkt = id.qIMsgs.FindAll(x => x.msgType==MsgType.ADT_2e);

                             // For example, with ADT/2e packets at 13 s and 17 s, adt_resType
                             // becomes the 17 s packet.
                             if (Illegal_pkt.Count > 0)
                                adt_resType = Illegal_pkt.ElementAt((Illegal_pkt.Count - 1));
                            else
                                adt_resType = null;

                            // Updates the same description a second time, this time with the
                            // packet count.
                            des_response.UpdateTestDesc("Tester sent " + Illegal_pkt.Count + " consecutive ADT/2e packets.");

                            // Checks the gaps between successive ADT/2e packets against the 5000
                            // and 3000 limits.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(des_response, Illegal_pkt, 5000,3000);

                            // Added after the spacing check, so des_response carries that outcome
                            // as well.
                            qITest.AddTest(des_response);

                            // Only a power removal event after the last illegal packet is
                            // accepted.
                            QIMsg re_detected = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.REEnd && x.dStartTime > adt_resType.dStartTime);

                            // The REEnd search above scans the whole capture, not only the power
                            // transfer phase.
                            if (re_detected != null)
                            {
                                // Fills term from the power removal event and the last ADT/2e.
                                ObjComm.objhelper.GetT_terminate(term, re_detected,adt_resType);
                                // Verify Disconnect time
                                QIMsg prevrec = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.ReceivedPower, MsgCategory.DL, 0, re_detected.iMsgInd);
                                // Disconnect check: measures the time from the previous downlink
                                // received power packet to power removal.
                                double re_start = re_detected.dStartTime;
                                double? rec;
                                // A missing preceding downlink RPP makes rec null, and a null
                                // comparison never raises the one-minute warning.
                                rec = re_start - prevrec?.dStartTime;
                                // For example, with REEnd at 95 s and the previous downlink RPP at
                                // 30 s, rec is 65 and a WARNING is raised. With the RPP at 50 s,
                                // rec is 45 and term keeps what GetT_terminate set.
                                if (rec > 60)
                                {
                                     term.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    term.UpdateTestResult(TestResult.WARNING);
                                }
                                // term is added in both outcomes of the disconnect check.
                                qITest.AddTest(term);
                            }
                            else
                            {
                                // No power removal event starts after the last ADT/2e.
                                term.UpdateTestDesc("BSUT didn't removed power signal");
                                term.UpdateTestResult(TestResult.WARNING);
                                qITest.AddTest(term);
                            }
                        }
                        else
                        {
                            // Without any ADT/2e, timing falls back to the last message of the
                            // power transfer phase.
                            id_resType = id.qIMsgs.Last();

                            // Searches for the termination phase starting from the power transfer
                            // phase's index, passing 1.
                            QIPhaseControl terminate = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QiTerminationPhase, id.index, 1, ProDecodedMessage.MeasuredPowerTransfer);
                            if (terminate != null)
                            {
                                // Finds the first REEnd in the termination phase. It may be null
                                // and is passed on as it is.
                                QIMsg re_detected = ObjComm.objhelper.GetExpectedPacketfromPhase(terminate, MsgType.REEnd, 1);

                                // The ADT/2e length feeds the termination timing check.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(term, id_resType, re_detected, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_2e));
                            }
                            else
                            {
                                term.UpdateTestDesc("BSUT didn't removed power signal");
                                term.UpdateTestResult(TestResult.WARNING);
                            }
                            // term is added whether or not a termination phase was found.
                            qITest.AddTest(term);
                        }
                    }
                    else
                    {
                        // Without a control error packet, only des is added. The ADT/2e and
                        // termination results never reach qITest.
                        des.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        des.UpdateTestResult(TestResult.WARNING);
                        qITest.AddTest(des);
                    }
                }
                else
                {
                    // No power transfer phase was found, so only the control error result is
                    // reported, as a WARNING.
                    des.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/2e,Verify the setup and re run");
                    des.UpdateTestResult(TestResult.WARNING);
                    qITest.AddTest(des);
                }
            }
            catch (Exception ex)
            {
                // The log line carries the test id and the exception text. No result is written
                // for the failure itself.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugModeString, testCase.TestId + "--> ValidateTest()" + ex);
            }
            // Returns false on every path, including after a pass.
            return Ok;
        }

        /// <summary>
        /// Both CE and ADT/2e must be observed; the required count 2 equals the number of elements.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Lists control error first and ADT/2e second. Their third arguments are 1 and 2, and
            // both use BSUTPOW.
            List<StatusMessageElement> ely = new List<StatusMessageElement>
            {
                new StatusMessageElement(MsgType.ControlError, false, 1,MsgDecodedEnum.BSUTPOW)
            { strReceivedExpData = "Tester establishes Communication with BSUT.",
              strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
              },

                new StatusMessageElement(MsgType.ADT_2e, false, 2,MsgDecodedEnum.BSUTPOW)
            { strReceivedExpData = "Tester sent ADT/2e data packet.",
              strNotreceivedExpData = "Tester yet to send ADT/2e data packet, please adjust the coil!" }
                };

            StatusMessage validateStatus = new StatusMessage(ely, 2);

            return validateStatus;
        }
    }


}
