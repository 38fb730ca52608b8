/*
 * Captures one session and grades a calibration phase that contains a ReceivedPower packet.
 * ExecuteTestcase runs the place, pause and remove prompts, waits for the messages named in
 * AddStatusMsgs, and stores the capture in qIvalidationhelpers. ValidateTest() grades only the
 * first stored capture through the two-argument overload. That overload decodes every
 * ReceivedPower packet in the phase, grades packets with value 2 together with the reply that
 * follows each one, and stops at the first packet with value 1. Verdicts live in QITestResult
 * entries, and the returned flags stay false.
 */
using System;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Grades RP/2 packets sent in the calibration phase. Any SS, alignment or SR reply to one of
    /// them is a FAIL, and the total RP/2 count must not exceed 5.
    /// </summary>
    class TD_8_4_27_TEST_PTX_CPX_POW_S13_CAL_003 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run appends a capture here, but only element 0 is ever graded.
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

        public TD_8_4_27_TEST_PTX_CPX_POW_S13_CAL_003()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool _status = false;
            // The service is started and stopped whether or not the test is selected; only a
            // selected test produces a capture.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Order matters: the test case starts before the placement prompt, the pause
                // separates BSS placement from tester coil removal, and the capture is read only
                // after waitforvalidMsgs returns.
                ObjComm.StartTestCase_V_1_3(27, CoilType.Tester_Coil, SectionID.PROTECTION_MITIGATION_OPERATING_MODE_NEGOTIATION);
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
            // Manual mode skips grading and leaves the result untouched.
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
        //TD_8.4.27:  Verification of the RP/2 control error packet while in Power Transfer phase(Tester at DUT)
        //Place the tester coil at the DUT such that the DUT enters Power Transfer Phase..(Check this as pre-condition)
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _status = false;
            try
            {
                // A successful phase search adds no entry of its own; the first entries come from
                // the packet loop.
                QITestResult _testcaseoutcome = null;
                QITestResult _testcaseoutcome2 = null;
                //1. Check whether the BSUT enter into calibration phase
                QIPhaseControl objPower_Transfer_Phase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.CALIBRATION_PHASE, MsgType.ReceivedPower, -1, MsgDecodedEnum.MsgRecord);
                if (objPower_Transfer_Phase != null)
                {
                    List<QIMsg> ControlRPackets = new List<QIMsg>();
                    // Holds all ReceivedPower packets of the phase; ControlRPackets keeps only
                    // those whose decoded control error packet number is 2.
                    List<QIMsg> objControlRPackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objPower_Transfer_Phase.qIMsgs, MsgType.ReceivedPower);
                    foreach (QIMsg objqi in objControlRPackets)
                    {
                        QIMsgElement objdecodedelemet = ObjComm.objhelper.GetQIdecodedElement(objqi.iMsgElements, MsgDecodedEnum.BSSReceivedControlErrorPacketNumber);
                        // Fresh entries are built for each packet but added only for values 2 and
                        // 1, so any other value leaves no trace in qITest.
                        _testcaseoutcome = new QITestResult($"TD_8_4_27 : Verify RP/2 packets", 2);
                        _testcaseoutcome2 = new QITestResult($"TD_8_4_27 : Verify responses of RP/2 packets", 3);
                        if (objdecodedelemet.DecodedVal == 2)
                        {
                            _testcaseoutcome.UpdateTestResult(TestResult.PASS);
                            _testcaseoutcome.UpdateTestDesc($"Tester sent RP packet with mode {objdecodedelemet.DecodedVal} at {ModuleHelper.FormatTime(objqi.dStartTime)}");
                            ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome, objqi.GlobalPktIndex, objqi.dStartTime, objqi.dStopTime);
                            qITest.AddTest(_testcaseoutcome);
                            ControlRPackets.Add(objqi);
                            // The reply is searched within the phase messages. Example: an RP/2
                            // followed by a signal strength packet gives FAIL with that type in
                            // the text, while no reply found gives PASS and maps no reply timing.
                            QIMsg objqimsgresponse = ObjComm.objhelper.GetQImessageResponse(objPower_Transfer_Phase.qIMsgs, objqi, MsgDecodedEnum.MsgRecord);
                            if (objqimsgresponse != null && (objqimsgresponse.msgType == MsgType.SignalStrength || objqimsgresponse.msgType == MsgType.Qi_MsgSS_Type2 || objqimsgresponse.msgType == MsgType.Qi_MsgAlign_Accepted || objqimsgresponse.msgType == MsgType.Qi_MsgSR))
                            {
                                _testcaseoutcome2.UpdateTestResult(TestResult.FAIL);
                                _testcaseoutcome2.UpdateTestDesc($"Response received for RP/2 packet at {ModuleHelper.FormatTime(objqi.dStartTime)} is {objqimsgresponse.msgType}");
                            }
                            else
                            {
                                _testcaseoutcome2.UpdateTestResult(TestResult.PASS);
                                _testcaseoutcome2.UpdateTestDesc($"No response received for RP/2 packet at {ModuleHelper.FormatTime(objqi.dStartTime)}");
                            }
                            if (objqimsgresponse != null)
                                ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome2, objqimsgresponse.GlobalPktIndex, objqimsgresponse.dStartTime, objqimsgresponse.dStopTime);
                            qITest.AddTest(_testcaseoutcome2);
                        }
                        // A value-1 packet is reported UNDEFINED and stops the loop, so RP/2
                        // packets after it are neither graded nor counted.
                        if (objdecodedelemet.DecodedVal == 1)
                        {
                            _testcaseoutcome.UpdateTestResult(TestResult.UNDEFINED);
                            _testcaseoutcome.UpdateTestDesc($"Tester sent RP packet with mode {objdecodedelemet.DecodedVal } at {ModuleHelper.FormatTime(objqi.dStartTime)}");
                            qITest.AddTest(_testcaseoutcome);
                            break;
                        }
                    }
                    _testcaseoutcome = new QITestResult($"TD_8_4_27 : Verify RP/2 packets count", 2);
                    // Counts only the RP/2 packets in the phase. For example, 6 RP/2
                    // packets gives FAIL, and 5 gives PASS.
                    if (ControlRPackets.Count > 5)
                        _testcaseoutcome.UpdateTestResult(TestResult.FAIL);
                    else
                        _testcaseoutcome.UpdateTestResult(TestResult.PASS);
                    _testcaseoutcome.UpdateTestDesc($"Tester sent {ControlRPackets.Count} RP/2 packets");
                    // Timing points at the first ReceivedPower packet of the phase, of any value,
                    // and this need not be an RP/2 packet.
                    if(objControlRPackets.Count > 0)
                        ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome, objControlRPackets.First().GlobalPktIndex, objControlRPackets.First().dStartTime, objControlRPackets.First().dStopTime);
                    qITest.AddTest(_testcaseoutcome);
                }
                else
                {
                    // Only this single entry is added when the phase is missing.
                    _testcaseoutcome = new QITestResult($"TD_8_4_27 : Verify RP/2 packets", 2);
                    _testcaseoutcome.UpdateTestDesc($"Tester unable to send RP/2 data packet..");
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
            // The list shown while ExecuteTestcase waits holds a setup message, then a
            // ReceivedPower packet decoded to 2.
            StatusMessageElement _element1 = new StatusMessageElement(MsgType.Qi_MsgSetup, false, 1, MsgDecodedEnum.MsgRecord);

            _element1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            _element1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            ObjMessagetoDisplay.Add(_element1);
            StatusMessageElement _element2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.BSSReceivedControlErrorPacketNumber, 2);

            _element2.strReceivedExpData = "Tester sent RP/2 data packet.";
            _element2.strNotreceivedExpData = "Tester yet to send RP/2 data packet, please adjust the coil!";
            
            ObjMessagetoDisplay.Add(_element2);
            return new StatusMessage(ObjMessagetoDisplay, ObjMessagetoDisplay.Count);
        }
    }
}
