/*
 * Two test-case classes run the same section 8.4.24 procedure and differ only in the packet the
 * tester loops and the alert message type they grade. ExecuteTestcase opens the service and, if
 * the case is selected, queues one looping packet and starts the test. It then prompts the
 * operator to place and lift coils, waits for the status messages from AddStatusMsgs, and stores
 * the captured messages in qIvalidationhelpers. ValidateTest must run after that, since it grades
 * the first stored capture and fails the case when the list is empty. The overload walks a chain
 * of checks: the power transfer phase, the beacon packet, the first data packet's timing window,
 * five data packets with their responses, and five responses within 60.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Loops TestPowerTransmitData packets and grades the captured exchange against
    /// PowerTransmitDataAlert4WattDecimal, reported under the ADT/4o labels.
    /// </summary>
    internal class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_008 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Filled by ExecuteTestcase with one entry per selected run; ValidateTest reads only index
        /// 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Gets the comm configuration object and starts with an empty capture list, so
        /// ValidateTest can tell that no run was captured.
        /// </summary>
        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            // Start_Service is called before the selection check and Stop_Service after it, so an
            // unselected case still opens and closes the service without sending or capturing
            // anything.
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                #region R/W Test Tool Data Packet
                List<QiPacket> lstQIPacket = new List<QiPacket>();
                // The message type is cast to a byte for the packet and is also passed to
                // UpdatePayload on the next line, so both places must name the same MsgType.
                QiPacket mobjQIPkt = new QiPacket(3, 0x00, (byte)MsgType.TestPowerTransmitData, 0x00, false);
                mobjQIPkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.TestPowerTransmitData));
                // The single packet gets a zero preamble count and a randomised payload before it
                // is queued for looping.
                mobjQIPkt.PreambleCount = 0;
                mobjQIPkt.enableRandomPayload = true;

                lstQIPacket.Add(mobjQIPkt);

                // This coil type goes to StartTestCase_V_1_3, the lift prompt and the validation
                // helper, so changing it here changes all three together.
                CoilType CoilLiftCoilType = CoilType.CoilX_XS_18_34XS;
                // The previous test case is cleared before LoopPacketwithTimer so that state from
                // an earlier run does not carry into this loop.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.NONE, lstQIPacket);

                ObjComm.StartTestCase_V_1_3((int)EPPState.PowerTransfer, CoilLiftCoilType, SectionID.SUBSEC_S3_8_4_24, true, false);
                // The operator places CoilK, the code waits 500, and then the configured coil is
                // lifted; the prompts follow this fixed order.
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.CoilK, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LiftCoil, CoilLiftCoilType, true);
                // Waits up to the two-minute timing parameter while watching for the status
                // elements built by AddStatusMsgs; 10 and iFWmsupdateCount are passed through
                // unchanged.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stores the updated messages paired with no compliance subtest and the lift coil
                // type; this snapshot is what ValidateTest grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilLiftCoilType));
                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return retStatus;
        }

        public bool ValidateTest()
        {
            bool retStatus = false;
            // In manual mode nothing is graded, the result object is left untouched and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its subtests into the case's own result object, and
                    // UpdateTestResult is then called with that object's current TestResult.
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                    
                }
                else
                {
                    // The list is empty when ExecuteTestcase did not run or the case was not
                    // selected, so the whole case fails with a setup message.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStatus;
        }

        /// <summary>
        /// Builds subtests numbered 1 to 4 as they are constructed: phase, first data packet,
        /// per-packet responses and response timing. The checks are nested, so a failure early in
        /// the chain skips everything below it. An exception is logged with the test id, and any
        /// subtests already added to qITest stay there.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retStatus = false;
            try
            {
                QITestResult qItestPT = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult qTestDT = new QITestResult("TD_8_4_24 : Verify ADT/4o packet", 2);
                QITestResult qTestDT2 = null;
                QITestResult qTestDT3 = new QITestResult("TD_8_4_24 : Verify ADT/4o response packets timing", 4);



                // First confirms that a power transfer phase containing the alert message exists.
                // Only then is the phase with the most messages fetched, and it replaces
                // qiphContrl for every later search.
                QIPhaseControl qiphContrl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.PowerTransmitDataAlert4WattDecimal);

                if (qiphContrl != null)
                {
                    qiphContrl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.PowerTransmitDataAlert4WattDecimal);
                    qItestPT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qItestPT);
                   
                    // The decoded beacon packet in the phase gives the reference start time, and
                    // its iMsgInd is passed to the search for the first data packet.
                    QIMsg expBeaconPacket = ObjComm.objhelper.GetExpectedQIMessage(qiphContrl.qIMsgs, MsgType.BeaconPacket, MsgDecodedEnum.Decoded);
                    if (expBeaconPacket != null)
                    {
                        // Searches qIvalidationhelper.qIMsgs, the full capture rather than the
                        // phase subset, for a data packet of the alert type, passing the beacon's
                        // message index.
                        QIMsg validTestData = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.PowerTransmitDataAlert4WattDecimal, MsgCategory.DataPacket, 0, expBeaconPacket.iMsgInd);
                        if (validTestData != null)
                        {
                            // Both ends of the window are exclusive. With a beacon starting at
                            // 10.0, data packets at 11.0 or 15.0 fail, while 11.5 and 14.9 pass.
                            if (validTestData.dStartTime < expBeaconPacket.dStartTime + 5 && validTestData.dStartTime > expBeaconPacket.dStartTime + 1)
                                qTestDT.UpdateTestResult(TestResult.PASS);
                            else
                                qTestDT.UpdateTestResult(TestResult.FAIL);

                            // The description shows the actual start time next to the same +1 and
                            // +5 limits used in the check.
                            qTestDT.UpdateTestDesc("ADT/4o packet is sent at " + ModuleHelper.FormatTime(validTestData.dStartTime) +
                                                                                                        " Limits[ " + ModuleHelper.FormatTime(expBeaconPacket.dStartTime + 1) + "~" +
                                                                                                        ModuleHelper.FormatTime(expBeaconPacket.dStartTime + 5) + " ]");
                            // Links the subtest to the data packet's global index and start/stop
                            // times.
                            ModuleHelper.Map_TestResult_Index_Timing(qTestDT, validTestData.GlobalPktIndex, validTestData.dStartTime, validTestData.dStopTime);
                            qITest.AddTest(qTestDT);
                        }
                        else
                        {
                            qTestDT.UpdateTestResult(TestResult.FAIL);
                            qTestDT.UpdateTestDesc("Tester failed to send ADT/4o data packet.");
                            qITest.AddTest(qTestDT);
                        }

                        // Check Maximum ADT/4o packets
                        List<QIMsg> TesterDataMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiphContrl.qIMsgs, MsgType.PowerTransmitDataAlert4WattDecimal);
                        // At least five data packets of the alert type are required in the phase;
                        // this runs whether or not the first packet passed its window.
                        if (TesterDataMsgs.Count >= 5)
                        {
                            int iPkt = 1;
                            for (int i = 0; i < 5; i++)
                            {
                                // Timing is checked between consecutive packets among the first
                                // five, which gives four pairs because i == 4 has no successor.
                                // The results go into qTestDT, which has already been added to
                                // qITest.
                                if (i != 4) ObjComm.objhelper.validateTimingbetweenMsgs(qTestDT, TesterDataMsgs[i], TesterDataMsgs[i + 1], 3, false, 2, false);
                                // iPkt numbers the per-packet subtests 1 to 5, and all of them
                                // share subtest index 3.
                                qTestDT2 = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/4o packet - {0}", iPkt++), 3);

                                // Responses are looked up in the phase messages here, whereas the
                                // 60-second check below looks them up in the full capture.
                                QIMsg rspMsg = ObjComm.objhelper.GetQImessageResponse(qiphContrl.qIMsgs, TesterDataMsgs[i], MsgDecodedEnum.StartTimeToTolerance);
                                if (rspMsg !=null)
                                {
                                    // Either of the two named response types counts as PASS, any
                                    // other response is WARN, and a missing response falls to the
                                    // FAIL branch below.
                                    if (rspMsg != null && rspMsg.msgType == MsgType.ReceivedWithNoAnomalies || (rspMsg != null && rspMsg.msgType == MsgType.RejectTestCommunication))
                                        qTestDT2.UpdateTestResult(TestResult.PASS);
                                    else
                                        qTestDT2.UpdateTestResult(TestResult.WARN);

                                    qTestDT2.UpdateTestDesc("Response generated for ADT/4o data packet is " + rspMsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(rspMsg.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qTestDT2, rspMsg.GlobalPktIndex, rspMsg.dStartTime, rspMsg.dStopTime);
                                }
                                else
                                {
                                    qTestDT2.UpdateTestResult(TestResult.FAIL);
                                    // The failure text uses the data packet's own start time
                                    // because there is no response time to report.
                                    qTestDT2.UpdateTestDesc("No response is generated for ADT/4o data packet at " + ModuleHelper.FormatTime(TesterDataMsgs[i].dStartTime));
                                }
                                qITest.AddTest(qTestDT2);
                            }

                            // Collects a response for every data packet in the phase, not just the
                            // first five, and skips packets without one. This means the indices of
                            // testResp need not match those of TesterDataMsgs.
                            List<QIMsg> testResp = new List<QIMsg>();
                            foreach (QIMsg testerMsg in TesterDataMsgs)
                            {
                                QIMsg rspMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, testerMsg, MsgDecodedEnum.StartTimeToTolerance);
                                if (rspMsg != null)
                                    testResp.Add(rspMsg);
                            }

                            if (testResp.Count >= 5)
                            {
                                // Measures from the first to the fifth collected response. Starts
                                // at 2.0 and 58.0 give 56, which is within 60; starts at 2.0 and
                                // 63.0 give 61, which fails. Only the failing outcomes add
                                // qTestDT3 to the result.
                                if (testResp[4].dStartTime - testResp[0].dStartTime < 60)
                                {
                                }
                                else
                                {
                                    qTestDT3.UpdateTestDesc("5 responses not received within 60 sec");
                                    qTestDT3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qTestDT3);
                                }
                            }
                            else
                            {
                                // Fewer than five matched responses is reported with the same
                                // 60-second failure text.
                                qTestDT3.UpdateTestDesc("5 responses not received within 60 sec");
                                qTestDT3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qTestDT3);

                            }
                        }
                        else
                        {
                            // With fewer than five data packets, a single unnumbered response
                            // subtest records the failure, and neither the pair timing nor the
                            // 60-second check runs.
                            qTestDT2 = new QITestResult("TD_8_4_24 : Verify Response of ADT/4o packet", 3);
                            qTestDT2.UpdateTestResult(TestResult.FAIL);
                            qTestDT2.UpdateTestDesc("Tester unable to send atleast 5 ADT/4o packets");
                            qITest.AddTest(qTestDT2);
                        }
                    }
                    else
                    {
                        // Without a decoded beacon there is no reference time, so all data packet
                        // checks are skipped and only this subtest is added.
                        qTestDT.UpdateTestResult(TestResult.FAIL);
                        qTestDT.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(qTestDT);
                    }
                }
                else
                {
                    // No power transfer phase containing the alert message was found, so only the
                    // phase subtest is recorded.
                    qItestPT.UpdateTestResult(TestResult.FAIL);
                    qItestPT.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/4o packets.");
                    qITest.AddTest(qItestPT);
                }
            }
            catch (Exception ex)
            {
                // The exception is only logged, so the return value is unchanged and the case
                // result reflects whatever subtests were added before the throw.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retStatus;

        }

        /// <summary>
        /// Builds the status elements that waitforvalidMsgs watches: element 1 for the Power
        /// message and element 2 for the alert message under test. Each element carries operator
        /// text for the received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMessage = new List<StatusMessageElement>();

            StatusMessageElement MC = new StatusMessageElement(MsgType.Power, false, 1, MsgDecodedEnum.StartTimeToTolerance);
            MC.strReceivedExpData = "Tester establishes Communication with BSUT.";
            MC.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMessage.Add(MC);

            // This message type must match the one ValidateTest searches for, or the wait can
            // report progress on a packet that is never graded.
            StatusMessageElement MC2 = new StatusMessageElement(MsgType.PowerTransmitDataAlert4WattDecimal, false, 2, MsgDecodedEnum.StartTimeToTolerance);
            MC2.strReceivedExpData = "Tester sent ADT/4o data packet.";
            MC2.strNotreceivedExpData = "Tester yet to send ADT/4o data packet, please adjust the coil!";
            lstStatusMessage.Add(MC2);

            return new StatusMessage(lstStatusMessage);
        }

       
    }

    /// <summary>
    /// Repeats the flow above but loops TestPowerTransmitDataFFh packets, grades
    /// PowerTransmitDataAlert5FKFDecimal and uses the ADT/5e labels; keep the two classes in step
    /// when changing either.
    /// </summary>
    internal class TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_009 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_4_24_TEST_PTX_CPX_POW_S13_ADT_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool retStatus = false;
            ObjComm.Start_Service(testCase.TestId, null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                #region R/W Test Tool Data Packet
                List<QiPacket> lstQIPacket = new List<QiPacket>();
                // The FFh packet type is used both as the header byte and for UpdatePayload, the
                // same pairing as in the class above.
                QiPacket mobjQIPkt = new QiPacket(3, 0x00, (byte)MsgType.TestPowerTransmitDataFFh, 0x00, false);
                mobjQIPkt.payload.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.TestPowerTransmitDataFFh));
                mobjQIPkt.PreambleCount = 0;
                mobjQIPkt.enableRandomPayload = true;

                lstQIPacket.Add(mobjQIPkt);

                CoilType CoilLiftCoilType = CoilType.CoilX_XS_18_34XS;
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(true, ModeFieldValues.NONE, lstQIPacket);

                ObjComm.StartTestCase_V_1_3((int)EPPState.PowerTransfer, CoilLiftCoilType, SectionID.SUBSEC_S3_8_4_24, true, false);
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoil, CoilType.CoilK, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.LiftCoil, CoilLiftCoilType, true);
                // Uses the same two-minute wait and the status elements below, which track
                // PowerTransmitDataAlert5FKFDecimal instead of the 4WattDecimal alert.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilLiftCoilType));
                #endregion
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return retStatus;
        }

        public bool ValidateTest()
        {
            bool retStatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades only the first capture, the same as the class above; repeated runs
                    // add entries that are not read here.
                    retStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);


                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retStatus;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retStatus = false;
            try
            {
                QITestResult qItestPT = new QITestResult("TD_8_4_24 : Verify Power Transfer Phase", 1);
                QITestResult qTestDT = new QITestResult("TD_8_4_24 : Verify ADT/5e packet", 2);
                QITestResult qTestDT2 = null;
                QITestResult qTestDT3 = new QITestResult("TD_8_4_24 : Verify ADT/5e response packets timing", 4);

                // The phase must contain PowerTransmitDataAlert5FKFDecimal, the same type used by
                // every later search in this overload.
                QIPhaseControl qiphContrl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.PowerTransmitDataAlert5FKFDecimal);

                if (qiphContrl!=null)
                {
                    qiphContrl = ObjComm.objhelper.GetMaxPhaseMsgs(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, MsgType.PowerTransmitDataAlert5FKFDecimal);
                    qItestPT.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qItestPT);

                    QIMsg expBeaconPacket = ObjComm.objhelper.GetExpectedQIMessage(qiphContrl.qIMsgs, MsgType.BeaconPacket, MsgDecodedEnum.Decoded);
                    if (expBeaconPacket != null)
                    {
                        QIMsg validTestData = ObjComm.objhelper.GetQImessage(qIvalidationhelper.qIMsgs, true, MsgType.PowerTransmitDataAlert5FKFDecimal, MsgCategory.DataPacket, 0, expBeaconPacket.iMsgInd);
                        if (validTestData != null)
                        {
                            // Uses the same exclusive +1 to +5 window relative to the beacon
                            // start, for example 10.0 to 15.0 with both endpoints failing.
                            if (validTestData.dStartTime < expBeaconPacket.dStartTime + 5 && validTestData.dStartTime > expBeaconPacket.dStartTime + 1)
                                qTestDT.UpdateTestResult(TestResult.PASS);
                            else
                                qTestDT.UpdateTestResult(TestResult.FAIL);

                            qTestDT.UpdateTestDesc("ADT/5e packet is sent at " + ModuleHelper.FormatTime(validTestData.dStartTime) +
                                                                                                        " Limits[ " + ModuleHelper.FormatTime(expBeaconPacket.dStartTime + 1) + "~" +
                                                                                                        ModuleHelper.FormatTime(expBeaconPacket.dStartTime + 5) + " ]");
                            ModuleHelper.Map_TestResult_Index_Timing(qTestDT, validTestData.GlobalPktIndex, validTestData.dStartTime, validTestData.dStopTime);
                            qITest.AddTest(qTestDT);
                        }
                        else
                        {
                            qTestDT.UpdateTestResult(TestResult.FAIL);
                            qTestDT.UpdateTestDesc("Tester failed to send ADT/5e data packet.");
                            qITest.AddTest(qTestDT);
                        }

                        // Check Maximum ADT/5e packets
                        List<QIMsg> TesterDataMsgs = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(qiphContrl.qIMsgs, MsgType.PowerTransmitDataAlert5FKFDecimal);
                        // The same minimum of five data packets applies; below that, only the
                        // unnumbered failure subtest is added.
                        if (TesterDataMsgs.Count >= 5)
                        {
                            int iPkt = 1;
                            for (int i = 0; i < 5; i++)
                            {
                                if (i != 4) ObjComm.objhelper.validateTimingbetweenMsgs(qTestDT, TesterDataMsgs[i], TesterDataMsgs[i + 1], 3, false, 2, false);
                                qTestDT2 = new QITestResult(string.Format("TD_8_4_24 : Verify Response of ADT/5e packet - {0}", iPkt++), 3);

                                // As above, the response is searched in the phase messages, while
                                // the 60-second check uses the full capture.
                                QIMsg rspMsg = ObjComm.objhelper.GetQImessageResponse(qiphContrl.qIMsgs, TesterDataMsgs[i], MsgDecodedEnum.StartTimeToTolerance);
                                if (rspMsg != null)
                                {
                                    if (rspMsg != null && rspMsg.msgType == MsgType.ReceivedWithNoAnomalies || (rspMsg != null && rspMsg.msgType == MsgType.RejectTestCommunication))
                                        qTestDT2.UpdateTestResult(TestResult.PASS);
                                    else
                                        qTestDT2.UpdateTestResult(TestResult.WARN);

                                    qTestDT2.UpdateTestDesc("Response generated for ADT/5e data packet is " + rspMsg.msgType.ToString() + " at " + ModuleHelper.FormatTime(rspMsg.dStartTime));
                                    ModuleHelper.Map_TestResult_Index_Timing(qTestDT2, rspMsg.GlobalPktIndex, rspMsg.dStartTime, rspMsg.dStopTime);
                                }
                                else
                                {
                                    qTestDT2.UpdateTestResult(TestResult.FAIL);
                                    qTestDT2.UpdateTestDesc("No response is generated for ADT/5e data packet at " + ModuleHelper.FormatTime(TesterDataMsgs[i].dStartTime));
                                }

                                qITest.AddTest(qTestDT2);
                            }

                            List<QIMsg> testResp = new List<QIMsg>();
                            // Every data packet in the phase contributes at most one response, so
                            // testResp[4] is the fifth response found, which need not belong to
                            // the fifth packet.
                            foreach (QIMsg testerMsg in TesterDataMsgs)
                            {
                                QIMsg rspMsg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, testerMsg, MsgDecodedEnum.StartTimeToTolerance);
                                if (rspMsg != null)
                                    testResp.Add(rspMsg);
                            }

                            if (testResp.Count >= 5)
                            {
                                // For example, first and fifth responses at 5.0 and 70.0 differ by
                                // 65, so the FAIL subtest is added.
                                if (testResp[4].dStartTime - testResp[0].dStartTime < 60)
                                {
                                }
                                else
                                {
                                    qTestDT3.UpdateTestDesc("5 responses not received within 60 sec");
                                    qTestDT3.UpdateTestResult(TestResult.FAIL);
                                    qITest.AddTest(qTestDT3);
                                }
                            }
                            else
                            {
                                qTestDT3.UpdateTestDesc("5 responses not received within 60 sec");
                                qTestDT3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qTestDT3);

                            }
                        }
                        else
                        {
                            qTestDT2 = new QITestResult("TD_8_4_24 : Verify Response of ADT/5e packet", 3);
                            qTestDT2.UpdateTestResult(TestResult.FAIL);
                            qTestDT2.UpdateTestDesc("Tester unable to send atleast 5 ADT/5e packets");
                            qITest.AddTest(qTestDT2);
                        }
                    }
                    else
                    {
                        qTestDT.UpdateTestResult(TestResult.FAIL);
                        qTestDT.UpdateTestDesc("Tester failed to send RP/0 data packet.");
                        qITest.AddTest(qTestDT);
                    }
                }
                else
                {
                    qItestPT.UpdateTestResult(TestResult.FAIL);
                    qItestPT.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with ADT/5e packets.");
                    qITest.AddTest(qItestPT);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return retStatus;

        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMessage = new List<StatusMessageElement>();

            StatusMessageElement MC = new StatusMessageElement(MsgType.Power, false, 1, MsgDecodedEnum.StartTimeToTolerance);
            MC.strReceivedExpData = "Tester establishes Communication with BSUT.";
            MC.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMessage.Add(MC);

            // Must match the alert type graded in ValidateTest so the wait and the grading look
            // for the same packet.
            StatusMessageElement MC2 = new StatusMessageElement(MsgType.PowerTransmitDataAlert5FKFDecimal, false, 2, MsgDecodedEnum.StartTimeToTolerance);
            MC2.strReceivedExpData = "Tester sent ADT/5e data packet.";
            MC2.strNotreceivedExpData = "Tester yet to send ADT/5e data packet, please adjust the coil!";
            lstStatusMessage.Add(MC2);

            return new StatusMessage(lstStatusMessage);
        }


    }
}
