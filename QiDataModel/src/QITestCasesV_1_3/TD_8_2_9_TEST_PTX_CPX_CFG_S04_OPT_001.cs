/*
 * Runs an optional-section check in which the capture is expected to show two random proprietary
 * and two random reserved packets between the Identification and Configuration packets, with Power
 * Control Hold-off packets around them. ExecuteTestcase chooses the packets into randomProps and
 * randomReserved, encodes them as custom data, drives the capture and stores the messages in a
 * QIvalidationhelper. ValidateTest reads that helper and the same two lists to rebuild the
 * expected sequence, so ExecuteTestcase must run first on the same instance. AddStatusMsgs uses
 * the lists to show capture progress. Results are recorded as sub-tests for the Control Error
 * packet, the Configuration packet and the packet sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using QiDataModel;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Class for Optional Section TD_8_2_9_TEST_PTX_CPX_CFG_S04_OPT_001
    /// </summary>
    class TD_8_2_9_TEST_PTX_CPX_CFG_S04_OPT_001 : iTestCase
    {
        /// <summary>
        /// Gets or sets the TestCase
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets or Sets the iTesterComms Instance
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Returns the Exptected Validation packets
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Tester connection fetched in the constructor and used for every service, capture and
        /// helper call.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Proprietary packet types chosen in ExecuteTestcase. Only First() and Last() are used,
        /// and they sit at the outer ends of the custom block.
        /// </summary>
        private List<MsgType> randomProps = new List<MsgType>();
        /// <summary>
        /// Reserved packet types chosen in ExecuteTestcase. First() and Last() sit between the
        /// proprietary pair, both in the custom data and in the expected sequence.
        /// </summary>
        private List<MsgType> randomReserved = new List<MsgType>();

        /// <summary>
        /// Class Constructor
        /// </summary>
        public TD_8_2_9_TEST_PTX_CPX_CFG_S04_OPT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        ///  Executes the Test Case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // The packets are chosen before the selection check, so both lists are filled even
            // when the test case is not selected. Start_Service and Stop_Service bracket the whole
            // method in either case.
            ObjComm.Start_Service(testCase.TestId, null, false);
            List<byte> customData = new List<byte>();
            randomProps = ObjComm.objhelper.getRandomPropPacket(2);//take 2 random packet
            randomReserved = ObjComm.objhelper.getRandomReservedPacket(2);//take 2 random packet

            // Each packet is encoded as its header byte, then a count byte, then its payload
            // bytes; for example, a payload of b0, b1 gives four entries: header, 2, b0, b1. The
            // packet order is proprietary, reserved, reserved, proprietary.
            customData.Add((byte)randomProps.First());
            customData.Add((byte)ObjComm.objhelper.UpdatePayload((byte)randomProps.First()).Count);
            customData.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomProps.First()));

            customData.Add((byte)randomReserved.First());
            customData.Add((byte)ObjComm.objhelper.UpdatePayload((byte)randomReserved.First()).Count);
            customData.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomReserved.First()));

            customData.Add((byte)randomReserved.Last());
            customData.Add((byte)ObjComm.objhelper.UpdatePayload((byte)randomReserved.Last()).Count);
            customData.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomReserved.Last()));

            customData.Add((byte)randomProps.Last());
            customData.Add((byte)ObjComm.objhelper.UpdatePayload((byte)randomProps.Last()).Count);
            customData.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomProps.Last()));

            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3((int)QITestCases.testCaseType.OptionalSection, CoilType.PTX,
                        SectionID.TEST_PTX_CPX_CFG_S04_OPT_001,false,true, customData, true, 4, true, 0, false, false);
                ObjComm.Pol_UserInteractions(TestAction.TestStart, CoilType.PTX);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.TestStop, CoilType.PTX);
                // Waits for the capture while AddStatusMsgs reports which of the seven expected
                // PCH, proprietary and reserved packets have appeared.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only a selected test adds a helper; otherwise the list stays empty and
                // ValidateTest reports FAIL_TestCouldNotExecute.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            return result;
        }

        /// <summary>
        /// Validates the Test Case
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool result = false;
            //Validate the testcase only if Manualmode is false
            if (!ModuleHelper.IsManualMode)
            {
                // Only the first captured helper is validated.
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back through UpdateTestResult
                    // after the sub-tests have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }

        #region MyRegion
        /// <summary>
        /// Validates the test
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult testresult1 = new QITestResult("TD_8_2_9 : Verify Control error packet", 1);
                QITestResult testresult2 = new QITestResult("TD_8_2_9 : Verify Configuration Packet", 2);
                QITestResult testresultSquence = new QITestResult("TD_8_2_9 : Verify the sequence of Packets", 3);
                List<QIMsg> _qimsg = new List<QIMsg>();
                List<MsgType> _qiSequence = new List<MsgType>();
                // Locates the start of the ReceivedPowerCharacteristics phase. Whether it is found
                // decides which of the two branches below builds the results.
                QIPhaseControl _qphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                          Phase_Type.ReceivedPowerCharacteristicsPhase, 0, (int)Phase_Index.Start, MsgType.RSI);
                if (_qphase != null)
                {
                    // Sub-test 1 passes when a Control Error packet appears in that phase and
                    // fails otherwise.
                    QIMsg _qimsg1 = ObjComm.objhelper.GetExpectedPacketfromPhase(_qphase, MsgType.ControlError);
                    if (_qimsg1 != null)
                        testresult1.UpdateTestResult(TestResult.PASS);
                    else testresult1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testresult1);

                    // Finds the Communication phase before that phase's index. Its Configuration
                    // packet is the fallback when the full sequence is not found.
                    QIPhaseControl _prevqphaseRPCH = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl,
                     Phase_Type.Communication, _qphase.index);
                    if (_prevqphaseRPCH != null)
                    {
                        // Nine entries: Identification, PCH, first proprietary, first reserved,
                        // PCH, last reserved, last proprietary, PCH, Configuration. The middle
                        // seven mirror AddStatusMsgs, and the non-PCH entries follow the custom
                        // data order.
                        List<MsgType> expectedSequence = new List<MsgType>() { MsgType.Identification, MsgType.PowerControlHoldOff, randomProps.First(), randomReserved.First()
                                , MsgType.PowerControlHoldOff,randomReserved.Last() ,randomProps.Last(), MsgType.PowerControlHoldOff, MsgType.Configuration};
                        // The search runs over all captured messages, not only the phase just
                        // found.
                        _qimsg = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, expectedSequence, out _qiSequence);
                        // The sequence passes only when every expected entry was matched, for
                        // example nine returned messages for nine expected; eight or fewer fall to
                        // the fallback branch. The timing shown comes from the first matched
                        // message.
                        if (_qimsg.Count == expectedSequence.Count)
                        {
                            testresultSquence.UpdateTestResult(TestResult.PASS);
                            ModuleHelper.Map_TestResult_Index_Timing(testresultSquence, _qimsg.First().GlobalPktIndex,
                            _qimsg.First().dStartTime, _qimsg.First().dStopTime);
                            // Configuration is checked from the matched sequence itself, so it
                            // comes from the same run as the custom packets.
                            QIMsg qicfg_msg = _qimsg.Find(x => x.msgType == MsgType.Configuration);
                            if (qicfg_msg != null)
                                ObjComm.objhelper.VerifyConfigurationPacket(testresult2, qicfg_msg);
                            else
                                testresult2.UpdateTestDesc("Tester unable to send Configuration packet,Verify the setup and rerun.");
                            qITest.AddTest(testresult2);
                            testresultSquence.UpdateTestDesc("Tester sent sequence of ID-PCH/10-PROP-reserved-PCH/100-reserved-PROP-PCH/5-CFG");
                            qITest.AddTest(testresultSquence);
                        }
                        else //Validation on next time same packet
                        {
                            // Fallback: Configuration is still checked, now from the preceding
                            // Communication phase, but the sequence is marked could-not-execute
                            // because the tester did not produce it.
                            QIMsg _qimsgpcfg = ObjComm.objhelper.GetExpectedPacketfromPhase(_prevqphaseRPCH, MsgType.Configuration);
                            if (_qimsgpcfg != null)
                                ObjComm.objhelper.VerifyConfigurationPacket(testresult2, _qimsgpcfg);
                            else
                                testresult2.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                            qITest.AddTest(testresult2);
                            testresultSquence.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                            testresultSquence.UpdateTestDesc("Tester failed to send Sequence of packets,Verify the setup and rerun.");
                            qITest.AddTest(testresultSquence);
                        }
                    }
                    else
                    {
                        // No preceding Communication phase: only the sequence result is added, and
                        // sub-test 2 is left off qITest.
                        testresultSquence.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                        testresultSquence.UpdateTestDesc("Tester failed to send the sequence of packets,Verify the setup and rerun.");
                        qITest.AddTest(testresultSquence);
                    }
                }
                else
                {
                    // Without the ReceivedPowerCharacteristics phase there is no Control Error
                    // packet to find, so sub-test 1 fails outright; the sequence is still checked
                    // below.
                    testresult1.UpdateTestDesc("Tester unable to send 1st CE data packet");//already test failed
                    testresult1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testresult1);

                    List<MsgType> expectedSequence = new List<MsgType>() { MsgType.Identification, MsgType.PowerControlHoldOff, randomProps.First(), randomReserved.First()
                                , MsgType.PowerControlHoldOff,randomReserved.Last() ,randomProps.Last(), MsgType.PowerControlHoldOff, MsgType.Configuration};
                    // Same nine-entry search over all captured messages as in the other branch,
                    // with the same all-matched rule.
                    _qimsg = ObjComm.objhelper.GetQImsgSequencefromList(qIvalidationhelper.qIMsgs, expectedSequence, out _qiSequence);
                    if (_qimsg.Count == expectedSequence.Count)
                    {
                        testresultSquence.UpdateTestResult(TestResult.PASS);
                        ModuleHelper.Map_TestResult_Index_Timing(testresultSquence, _qimsg.First().GlobalPktIndex,
                        _qimsg.First().dStartTime, _qimsg.First().dStopTime);
                        QIMsg qicfg_msg = _qimsg.Find(x => x.msgType == MsgType.Configuration);
                        if (qicfg_msg != null)
                            ObjComm.objhelper.VerifyConfigurationPacket(testresult2, qicfg_msg);
                        else
                            testresult2.UpdateTestDesc("Tester unable to send Configuration packet,Verify the setup and rerun.");
                        qITest.AddTest(testresult2);
                        testresultSquence.UpdateTestDesc("Tester sent sequence of ID-PCH/10-PROP-reserved-PCH/100-reserved-PROP-PCH/5-CFG");
                        qITest.AddTest(testresultSquence);
                    }
                    else
                    {
                        // This fallback has no preceding phase to start from, so the Configuration
                        // packet is looked for in the first Communication phase of the capture.
                        QIPhaseControl _qphase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl,
                         Phase_Type.Communication, 0, (int)Phase_Index.Start, MsgType.Configuration);
                        QIMsg _qimsgpcfg = ObjComm.objhelper.GetExpectedPacketfromPhase(_qphase2, MsgType.Configuration);
                        if (_qimsgpcfg != null)
                            ObjComm.objhelper.VerifyConfigurationPacket(testresult2, _qimsgpcfg);
                        else
                            testresult2.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                        qITest.AddTest(testresult2);
                        // The sequence is marked could-not-execute, not FAIL, because it depends
                        // on what the tester sent.
                        testresultSquence.UpdateTestResult(TestResult.FAIL_TestCouldNotExecute);
                        testresultSquence.UpdateTestDesc("Tester failed to send expected sequence ,Verify the setup and rerun.");
                        qITest.AddTest(testresultSquence);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends validation and is only logged. Sub-tests already added to
                // qITest stay there.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, this.testCase.TestId + "--> ValidateTest()" + ex);
            }
            return result;
        }
        #endregion
        /// <summary>
        /// Add Status Messages
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessageElements = new List<StatusMessageElement>();

            // Seven entries numbered 1 to 7, in the order of the expected sequence without its
            // Identification and Configuration ends. PCH entries carry fixed text; the others name
            // the chosen packet type.
            StatusMessageElement smsg1 = new StatusMessageElement(MsgType.PowerControlHoldOff,
                false, 1, MsgDecodedEnum.Default);
            smsg1.strReceivedExpData = "Tester sent PCH packet.";
            smsg1.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            statusMessageElements.Add(smsg1);
            StatusMessageElement smsg2 = new StatusMessageElement(randomProps.First(),
              false, 2, MsgDecodedEnum.Default);
            smsg2.strReceivedExpData = string.Format("Tester sent {0} packet.", randomProps.First());
            smsg2.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomProps.First());
            statusMessageElements.Add(smsg2);
            StatusMessageElement smsg3 = new StatusMessageElement(randomReserved.First(), false, 3, MsgDecodedEnum.Default);
            smsg3.strReceivedExpData = string.Format("Tester sent {0} packet.", randomReserved.First());
            smsg3.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomReserved.First());
            statusMessageElements.Add(smsg3);
            StatusMessageElement smsg4 = new StatusMessageElement(MsgType.PowerControlHoldOff,
                false, 4, MsgDecodedEnum.Default);
            smsg4.strReceivedExpData = "Tester sent PCH packet.";
            smsg4.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            statusMessageElements.Add(smsg4);
            StatusMessageElement smsg5 = new StatusMessageElement(randomReserved.Last(),
              false, 5, MsgDecodedEnum.Default);
            smsg5.strReceivedExpData = string.Format("Tester sent {0} packet.", randomReserved.Last());
            smsg5.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomReserved.Last());
            statusMessageElements.Add(smsg5);
            StatusMessageElement smsg6 = new StatusMessageElement(randomProps.Last(),
              false, 6, MsgDecodedEnum.Default);
            smsg6.strReceivedExpData = string.Format("Tester sent {0} packet.", randomProps.Last());
            smsg6.strNotreceivedExpData = string.Format("Tester yet to send {0} packet, please adjust the coil!", randomProps.Last());
            statusMessageElements.Add(smsg6);
            StatusMessageElement smsg7 = new StatusMessageElement(MsgType.PowerControlHoldOff,
                false, 7, MsgDecodedEnum.Default);
            smsg7.strReceivedExpData = "Tester sent PCH packet.";
            smsg7.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            statusMessageElements.Add(smsg7);

            return new StatusMessage(statusMessageElements, 1);
        }
    }
}
