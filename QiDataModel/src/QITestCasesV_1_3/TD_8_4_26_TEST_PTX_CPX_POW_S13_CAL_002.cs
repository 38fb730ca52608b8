/*
 * Runs one capture session and then grades it. ExecuteTestcase walks the tester through a
 * place-and-remove sequence, waits for the messages listed by AddStatusMsgs, and stores the
 * capture as a QIvalidationhelper in qIvalidationhelpers. ValidateTest() then passes the first
 * stored helper to the two-argument ValidateTest. That overload looks for a power transfer phase
 * and decodes every ReceivedPower packet in it: packets with value 0 are graded together with
 * their replies, the first packet with value 2 stops the loop, and a count check closes the run.
 * Verdicts are kept in QITestResult entries, and the returned flags stay false, so ExecuteTestcase
 * must run before ValidateTest() or the empty list gives UNDEFINED.
 */
using System;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_4_26_TEST_PTX_CPX_POW_S13_CAL_002 : iTestCase
    {
        /// <summary>
        /// Communication object from GetTesterCommCfgObject, used for every tester action and every
        /// packet lookup; the constructor sets it and the ObjComm setter can replace it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Each ExecuteTestcase run appends to this list, but ValidateTest() reads only element 0,
        /// so captures from later runs are never graded.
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

        public TD_8_4_26_TEST_PTX_CPX_POW_S13_CAL_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool _status = false;
            // Start_Service and Stop_Service bracket the run and are called even when the test is
            // not selected; an unselected test simply adds nothing to qIvalidationhelpers.
            ObjComm.Start_Service(testCase.TestId);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // Steps run in a fixed order: start the test case, prompt for BSS placement,
                // pause, prompt for tester coil removal, wait using the two-minute timing value
                // and the AddStatusMsgs list, and only then read the capture.
                ObjComm.StartTestCase_V_1_3(26, CoilType.Tester_Coil, SectionID.PROTECTION_MITIGATION_OPERATING_MODE_NEGOTIATION);
                ObjComm.Pol_UserInteractions(TestAction.PLACE, CoilType.BSS, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.Tester_Coil, true, true);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._2_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Snapshot of the messages captured so far, tagged with subtest NONE and the
                // tester coil; this is what ValidateTest() later grades.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Tester_Coil));
            }
            ObjComm.Stop_Service(testCase.TestId);
            return _status;
        }
        public bool ValidateTest()
        {
            bool _status = false;
            // In manual mode nothing is graded and the test result object is left as it was.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    _status = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that the overload left on the test result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when no capture exists, for example because the test was not
                    // selected when ExecuteTestcase ran.
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return _status;
        }
        //TD_8.4.26: Place the tester coil at the DUT such that the DUT enters Power Transfer Phase..(Check this as pre-condition)
        //Over ride the tester in  such a way that tester will send RP/2  packet
        //In power transfer phase continuously the tester should not send RP/2 packet
        //From tester if the QT sent RP/2 packet, the tester should ignore this packet.
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool _status = false;
            try
            {
                // The phase entry is created up front because both the found and not-found
                // branches report it; the per-packet entries are created fresh inside the loop.
                QITestResult _testcaseoutcome = new QITestResult("TD_8_4_26 : Verify Power Transfer Phase", 1);
                QITestResult _testcaseoutcome2 = null;
                QITestResult _testcaseoutcome3 = null;
                //1. Check whether the BSUT enter into power transfer phase
                QIPhaseControl objPower_Transfer_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 1, MsgType.ControlError);
                if (objPower_Transfer_Phase != null)
                {
                    _testcaseoutcome.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(_testcaseoutcome);
                    List<QIMsg> ControlRPackets = new List<QIMsg>();
                    // Holds every ReceivedPower packet in the phase whatever its decoded value;
                    // ControlRPackets keeps only those with value 0.
                    List<QIMsg> objControlRPackets = ObjComm.objhelper.GetListOfSimilarPacketsinPhase(objPower_Transfer_Phase.qIMsgs, MsgType.ReceivedPower);
                    foreach (QIMsg objqi in objControlRPackets)
                    {
                        QIMsgElement objdecodedelemet = ObjComm.objhelper.GetQIdecodedElement(objqi.iMsgElements, MsgDecodedEnum.BSSReceivedControlErrorPacketNumber);
                        // A new pair of entries is built for each packet but added to qITest only
                        // for values 0 and 2, so packets with any other value leave no entry.
                        _testcaseoutcome2 = new QITestResult("TD_8_4_26 : Verify RP/0 packets", 2);
                        _testcaseoutcome3 = new QITestResult($"TD_8_4_26 : Verify responses of RP/0 packets", 3);
                        if (objdecodedelemet.DecodedVal == 0)
                        {
                            _testcaseoutcome2.UpdateTestResult(TestResult.PASS);
                            _testcaseoutcome2.UpdateTestDesc($"Tester sent RP packet with mode {objdecodedelemet.DecodedVal} at {ModuleHelper.FormatTime(objqi.dStartTime)}");
                            ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome2, objqi.GlobalPktIndex, objqi.dStartTime, objqi.dStopTime);
                            qITest.AddTest(_testcaseoutcome2);
                            ControlRPackets.Add(objqi);
                            // The reply is searched among the phase's messages only. A signal
                            // strength, SS type 2, alignment-accepted or SR reply makes the entry
                            // FAIL, and no reply or any other type makes it PASS. Example: an RP/0
                            // followed by SR gives FAIL, and one with no reply found gives PASS.
                            QIMsg objqimsgresponse = ObjComm.objhelper.GetQImessageResponse(objPower_Transfer_Phase.qIMsgs, objqi, MsgDecodedEnum.MsgRecord);
                            if (objqimsgresponse != null && (objqimsgresponse.msgType == MsgType.SignalStrength || objqimsgresponse.msgType == MsgType.Qi_MsgSS_Type2 || objqimsgresponse.msgType == MsgType.Qi_MsgAlign_Accepted || objqimsgresponse.msgType == MsgType.Qi_MsgSR))
                            {
                                _testcaseoutcome3.UpdateTestResult(TestResult.FAIL);
                                _testcaseoutcome3.UpdateTestDesc($"Response received for RP/0 packet at {ModuleHelper.FormatTime(objqi.dStartTime)} is {objqimsgresponse.msgType}");
                            }
                            else
                            {
                                _testcaseoutcome3.UpdateTestResult(TestResult.PASS);
                                _testcaseoutcome3.UpdateTestDesc($"No response received for RP/0 packet at {ModuleHelper.FormatTime(objqi.dStartTime)}");
                            }
                            // Timing is mapped only when a reply exists, so a PASS for no response
                            // is not linked to any packet.
                            if (objqimsgresponse != null)
                                ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome3, objqimsgresponse.GlobalPktIndex, objqimsgresponse.dStartTime, objqimsgresponse.dStopTime);
                            qITest.AddTest(_testcaseoutcome3);
                        }
                        // The first packet with value 2 records an UNDEFINED entry and ends the
                        // loop, so RP/0 packets after it are neither graded nor counted.
                        if (objdecodedelemet.DecodedVal == 2)
                        {
                            _testcaseoutcome2.UpdateTestResult(TestResult.UNDEFINED);
                            _testcaseoutcome2.UpdateTestDesc($"Tester sent RP packet with mode {objdecodedelemet.DecodedVal}");
                            qITest.AddTest(_testcaseoutcome2);
                            break;
                        }
                    }
                    // Example: three RP/0 packets before any value 2 give PASS with the text
                    // "Tester sent 3RP/0 packets", while six give FAIL. With none the result is
                    // PASS and no timing is mapped.
                    _testcaseoutcome2 = new QITestResult("TD_8_4_26 : Verify RP/0 packet count", 2);
                    if (ControlRPackets.Count > 5)
                        _testcaseoutcome2.UpdateTestResult(TestResult.FAIL);
                    else
                        _testcaseoutcome2.UpdateTestResult(TestResult.PASS);
                    if (ControlRPackets.Count == 1)
                        _testcaseoutcome2.UpdateTestDesc($"Tester sent 1 RP/0 packet");
                    else
                        _testcaseoutcome2.UpdateTestDesc($"Tester sent {ControlRPackets.Count}RP/0 packets");
                    if (ControlRPackets.Count > 0)
                        ModuleHelper.Map_TestResult_Index_Timing(_testcaseoutcome2, ControlRPackets.First().GlobalPktIndex, ControlRPackets.First().dStartTime, ControlRPackets.First().dStopTime);
                    qITest.AddTest(_testcaseoutcome2);
                }
                else
                {
                    // Reached when no power transfer phase was found; only the phase entry is
                    // added, as UNDEFINED.
                    _testcaseoutcome.UpdateTestDesc($"Tester unable to replace RP/0 packet in place of RP/2 packet..");
                    _testcaseoutcome.UpdateTestResult(TestResult.UNDEFINED);
                    qITest.AddTest(_testcaseoutcome);
                }
            }
            catch (Exception Ex)
            {
                // Any exception thrown while grading is logged here. Entries already added to
                // qITest stay, and the later ones are never produced.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex?.ToString());
            }
            return _status;
        }

        public StatusMessage AddStatusMsgs()
        {
            // Add what msgs should be displayed in Status msg UI
            List<StatusMessageElement> ObjMessagetoDisplay = new List<StatusMessageElement>();
            // The list shown while ExecuteTestcase waits holds a setup message first, then a
            // ReceivedPower packet whose decoded control error packet number is 0.
            StatusMessageElement _element1 = new StatusMessageElement(MsgType.Qi_MsgSetup, false, 1, MsgDecodedEnum.MsgRecord);

            _element1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            _element1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            
            ObjMessagetoDisplay.Add(_element1);
            StatusMessageElement _element2 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.BSSReceivedControlErrorPacketNumber,0);

            _element2.strReceivedExpData = "Tester sent RP/0 data packet.";
            _element2.strNotreceivedExpData = "Tester yet to send RP/0 data packet, please adjust the coil!";

            ObjMessagetoDisplay.Add(_element2);
            return new StatusMessage(ObjMessagetoDisplay, ObjMessagetoDisplay.Count);
        }
    }
}
