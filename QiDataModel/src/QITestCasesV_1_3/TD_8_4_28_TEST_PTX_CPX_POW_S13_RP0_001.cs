/*
 * Checks that in a power transfer phase the tester sends at least five ReceivedPower packets whose
 * decoded control error packet number is 0, and grades the replies to the first five of them.
 * ExecuteTestcase runs the place, pause and remove prompts, waits for the messages named in
 * AddStatusMsgs, and saves the capture into qIvalidationhelpers. ValidateTest() then grades
 * capture 0 through the two-argument overload. That overload records a phase entry, collects every
 * value-0 packet without stopping early, adds one reply entry per packet up to five, and adds the
 * count entry last. Verdicts live in QITestResult entries, and the returned flags stay false.
 */
using System;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_28_TEST_PTX_CPX_POW_S13_RP0_001 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run appends a capture here; only the first element is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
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

        public TD_8_4_28_TEST_PTX_CPX_POW_S13_RP0_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool _status = false;
            // Stop_Service runs on both paths, so an unselected test starts and stops the service
            // but stores no capture.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The capture read at the end reflects only what arrived before waitforvalidMsgs
                // returned, so reading it after the wait is required.
                ObjComm.StartTestCase_V_1_3(52, CoilType.Tester_Coil, SectionID.PROTECTION_MITIGATION_OPERATING_MODE_NEGOTIATION);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.BSS, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.Tester_Coil, true, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tester_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return _status;
        }
        public bool ValidateTest()
        {
            bool _status = false;
            // Manual mode skips grading and leaves the result as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    _status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture exists, for example because the test was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return _status;
        }
        //TD_8.4.28:  Verification of the RP/0 packet in the Power Transfer phase(Tester at DUT)
        //2) Place BSUT at DUT. Check whether QT sent at least 5 Control error packet with Update(set to 0). 
        //[NOTE:  If the BSUT is getting into trouble and not transitioning into Power transfer phase correctly, 
        // the user may have to reduce the loading PWM value below 240 to get required number of packets]
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _status = false;
            try
            {
                // All three entries are created up front, and _testcaseoutcome3 is replaced for
                // each graded packet.
                QITestResult _testcaseoutcome = new QITestResult("TD_8_4_28 : Verify Power Transfer Phase", 1);
                QITestResult _testcaseoutcome2 = new QITestResult("TD_8_4_28 : Verify RP/0 packets", 2);
                QITestResult _testcaseoutcome3 = new QITestResult("TD_8_4_28 : Verify Responses RP/0 packets", 3);
                // 1.Check whether the BSUT enter into power transfer phase
                QIPhaseControl objPower_Transfer_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 16, MsgType.ControlError);
                if (objPower_Transfer_Phase != null)
                {
                    _testcaseoutcome.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(_testcaseoutcome);
                    List<QIMsg> ControlRPPackets = new List<QIMsg>();
                    // Every ReceivedPower packet in the phase is checked, and all value-0 packets
                    // are kept in order with no early exit.
                    List<QIMsg> objControlError = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objPower_Transfer_Phase.qIMsgs, MsgType.ReceivedPower);
                    foreach (QIMsg objqi in objControlError)
                    {
                        QIMsgElement objdecodedelemet = ObjComm.objhelper.GetQIdecodedElement(objqi.iMsgElements, MsgDecodedEnum.BSSReceivedControlErrorPacketNumber);
                        if (objdecodedelemet.DecodedVal == 0)
                            ControlRPPackets.Add(objqi);
                    }
                    // Fewer than five gives UNDEFINED, not FAIL. Example: 4 packets give UNDEFINED
                    // with "Tester sent 4 RP/0 packets", and 5 or more give PASS.
                    if (ControlRPPackets.Count >= 5)
                        _testcaseoutcome2.UpdateTestResult(TestResult.PASS);
                    else
                        _testcaseoutcome2.UpdateTestResult(TestResult.UNDEFINED);
                    _testcaseoutcome2.UpdateTestDesc($"Tester sent {ControlRPPackets.Count} RP/0 packets");
                    if (ControlRPPackets.Count > 0)
                        ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome2, ControlRPPackets.First().GlobalPktIndex, ControlRPPackets.First().dStartTime, ControlRPPackets.First().dStopTime);
                    //2. Check whether the BSS and BSR message response has been observed after sending RP/0 packet
                    int _Count = 0;
                    foreach (QIMsg objRPPacket in ControlRPPackets)
                    {
                        if (_Count < 5)
                        {
                            _Count++;
                            _testcaseoutcome3 = new QITestResult($"TD_8_4_28 : Verify Responses RP/0 packet - {_Count}", 3);
                            // The reply is searched in the whole capture, not only in the phase
                            // messages.
                            QIMsg objqimsgresponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objRPPacket, MsgDecodedEnum.MsgRecord);
                            if (objqimsgresponse != null)
                            {
                                // A signal strength, SS type 2 or alignment-accepted reply gives
                                // PASS and an SR reply gives FAIL. Any other type sets no result
                                // here, though its text and timing are still recorded.
                                if (objqimsgresponse.msgType == MsgType.SignalStrength || objqimsgresponse.msgType == MsgType.Qi_MsgSS_Type2 || objqimsgresponse.msgType == MsgType.Qi_MsgAlign_Accepted)
                                    _testcaseoutcome3.UpdateTestResult(TestResult.PASS);
                                else if (objqimsgresponse.msgType == MsgType.Qi_MsgSR)
                                    _testcaseoutcome3.UpdateTestResult(TestResult.FAIL);
                                _testcaseoutcome3.UpdateTestDesc($"Response observed for RP packet at {ModuleHelper.FormatTime(objRPPacket.dStartTime)} is {objqimsgresponse.msgType}");
                                ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome3, objqimsgresponse.GlobalPktIndex, objqimsgresponse.dStartTime, objqimsgresponse.dStopTime);
                            }
                            else
                            {
                                // No reply found counts as UNDEFINED, not FAIL.
                                _testcaseoutcome3.UpdateTestResult(TestResult.UNDEFINED);
                                _testcaseoutcome3.UpdateTestDesc($"No response observed for RP packet at { ModuleHelper.FormatTime(objRPPacket.dStartTime)}");
                            }
                            qITest.AddTest(_testcaseoutcome3);
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The count entry is added after the reply entries.
                    qITest.AddTest(_testcaseoutcome2);
                }
                else
                {
                    _testcaseoutcome.UpdateTestDesc("BSUT could not able to enter into Power Transfer phase with atleast 5 RP packets..");
                    _testcaseoutcome.UpdateTestResult(TestResult.UNDEFINED);
                    qITest.AddTest(_testcaseoutcome);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged here; entries already added to qITest remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex?.ToString());
            }
            return _status;
        }

        public StatusMessage AddStatusMsgs()
        {
            // Add what msgs should be displayed in Status msg UI
            List<StatusMessageElement> ObjMessagetoDisplay = new List<StatusMessageElement>();
            // The list shown while ExecuteTestcase waits holds a setup message first, then a
            // ReceivedPower packet decoded to 0.
            StatusMessageElement _element1 = new StatusMessageElement(MsgType.Qi_MsgSetup, false, 1, MsgDecodedEnum.MsgRecord);

            _element1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            _element1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            ObjMessagetoDisplay.Add(_element1);
            StatusMessageElement _element2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.BSSReceivedControlErrorPacketNumber, 0);

            _element2.strReceivedExpData = "Tester sent RP/0 data packet.";
            _element2.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";

            ObjMessagetoDisplay.Add(_element2);
            return new StatusMessage(ObjMessagetoDisplay, ObjMessagetoDisplay.Count);
        }
    }
}
