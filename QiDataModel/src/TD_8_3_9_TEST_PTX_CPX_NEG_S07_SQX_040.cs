/*
 * Drives one test run for a proprietary packet with header 0xA4 and then grades what was captured.
 * ExecuteTestcase brackets the run with Start_Service and Stop_Service, passes a payload to the
 * tester, prompts the user, waits for capture to stop, and stores the captured messages as a
 * single QIvalidationhelper. ValidateTest runs later on that stored helper: it looks for the first
 * 0xA4 packet whose previous packet is CFG_Capabilities, then grades the response to that packet.
 * testCase must be assigned before either method is called, and ExecuteTestcase must run first,
 * because the helper list is the only state the two methods share.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using Microsoft.Win32;
using QiDataModel.QITestCases;

namespace QiDataModel
{
    namespace QITestCasesV_1_3
    {
        /// <summary>
        /// Same flow again for Proprietary/12 with header 0xA4.
        /// </summary>
        class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_040 : iTestCase
        {
            #region valiables
            #region Properties

            private QI_TesterCommCfg m_ObjComm = null;
            /// <summary>
            /// Starts null and is only set from outside; ExecuteTestcase and ValidateTest both read
            /// TestId and TestResultObject through it.
            /// </summary>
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

            #endregion

            TestCaseDetails testObj = null;


            /// <summary>
            /// The constructor replaces this null with an empty list, so ValidateTest can safely
            /// read Count until the setter assigns null.
            /// </summary>
            private List<QIvalidationhelper> _qivalidation = null;
            public List<QIvalidationhelper> qIvalidationhelpers
            {
                get { return _qivalidation; }
                set { _qivalidation = value; }
            }
            #endregion
            public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_040()
            {
                // All tester calls in this class go through the object obtained here, which is
                // exposed as ObjComm.
                m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
                qIvalidationhelpers = new List<QIvalidationhelper>();
            }

            public bool ExecuteTestcase()
            {
                bool bRetValue = false;
                // The test id is the key for this service session, and the same string is passed
                // to Stop_Service at the end.
                ObjComm.Start_Service(testCase.TestId.ToString(), null);
                // Only a selected test builds a payload or captures messages; an unselected test
                // leaves the helper list empty.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // 164 is 0xA4; keep it equal to the UpdatePayload argument.
                    List<byte> payload = new List<byte> { (byte)164 };

                    // For example, if the helper returns bytes b1 and b2, the payload becomes
                    // 0xA4, b1, b2; if it returns no bytes, the payload holds only the header.
                    payload.AddRange(ObjComm.objhelper.UpdatePayload(0xA4));

                    // Start_Service and Stop_Service bracket the run whether or not the test is
                    // selected.
                    ObjComm.StartTestCase_V_1_3(9, CoilType.TestCoil,
                        SectionID.ID09_1a, false, true, payload);

                    // The coil check on Proc300 runs before the display prompt on TestCoil, and
                    // the two are separated by the pause below.
                    ObjComm.Pol_UserInteractions(TestAction.CheckCoils, CoilType.Proc300, true, true);

                    ObjComm.WaitFor(500);

                    ObjComm.Pol_UserInteractions(TestAction.Display, CoilType.TestCoil, true, true);

                    // Capture ends on the 0xA4 status element or after one minute.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // One helper per run; only index 0 is validated.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TestCoil));


                }
                // This call sits outside the selection check, so it runs whether or not anything
                // was captured.
                ObjComm.Stop_Service(testCase.TestId.ToString());
                return bRetValue;
            }

            /// <summary>
            /// Validate Testcase
            /// </summary>
            public bool ValidateTest()
            {

                bool bRetValue = false;
                // In manual mode no verdict is set here.
                if (!ModuleHelper.IsManualMode)
                {
                    // An empty list means ExecuteTestcase did not run, or the test was not
                    // selected.
                    if (qIvalidationhelpers.Count > 0)
                    {
                        // The case's own result object is passed in, so the sub-results are
                        // attached to it.
                        bRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // Re-applying the object's result refreshes the overall verdict from the
                        // added sub-results.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                    else
                    {
                        // Without captured messages, the overall verdict is set to not tested
                        // instead of being derived from sub-results.
                        testCase.TestResultObject.UpdateTestResult(TestResult.NotInTest);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
                return bRetValue;
            }

            /// <summary>
            /// Always returns false; the results are recorded on qITest.
            /// </summary>
            public bool ValidateTest(QiDataModel.QITestResult qITest, QIvalidationhelper qIvalidationhelper)
            {
                bool bRetValue = false;
                try
                {
                    // Both sub-results are created up front; the response one is added only when a
                    // qualifying packet is found.
                    QiDataModel.QITestResult tstRs_10_150 = new QiDataModel.QITestResult("TD_8_3_9 : Verify Proprietary/12 packet", 1);
                    QiDataModel.QITestResult tstRs_10_151 = new QiDataModel.QITestResult("TD_8_3_9 : Verify the Response of Proprietary/12 packet", 2);
                    QIMsg _CFGCaptured = null;
                    // Only messages typed as 0xA4 proprietary are candidates.
                    List<QIMsg> _CFGMsgList = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0xA4);

                    // FindAll keeps capture order, so the earliest 0xA4 packet is checked first.
                    foreach (QIMsg _CFGmsg in _CFGMsgList)
                    {
                        // Picks the first 0xA4 packet whose previous packet is CFG, then stops
                        // looking.
                        QIMsg _prevpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_Capabilities, MsgCategory.Packet, 0, _CFGmsg.iMsgInd);
                        // A null result means no packet comes before this candidate, and that
                        // candidate is skipped.
                        if (_prevpkt != null && _prevpkt.msgType == MsgType.CFG_Capabilities)
                        {
                            _CFGCaptured = _CFGmsg;
                            break;
                        }
                    }

                    if (_CFGCaptured != null)
                    {
                        // The pass verdict rests only on finding a 0xA4 packet whose previous
                        // packet is CFG_Capabilities.
                        tstRs_10_150.UpdateTestResult(TestResult.PASS);
                        // The start time of the chosen packet is formatted in milliseconds for the
                        // report text.
                        tstRs_10_150.UpdateTestDesc("Tester sent Proprietary/12 data packet at " + ModuleHelper.FormatTime(_CFGCaptured.dStartTime, Units.MSEC), -1);
                        // The index of the chosen packet is the search origin, so this lookup
                        // returns the same CFG packet that qualified it in the loop.
                        QIMsg _pkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_Capabilities, MsgCategory.Packet, 0, _CFGCaptured.iMsgInd);
                        // Repeats the qualifying lookup, so the "next immediate" text is the one
                        // written.
                        if (_pkt.msgType == MsgType.CFG_Capabilities)
                            tstRs_10_150.UpdateTestDesc("Proprietary/12 data packet is sent next immediate to CFG/ep packet", -1);
                        else
                            tstRs_10_150.UpdateTestDesc("Proprietary/12 data packet is not sent next immediate to CFG/ep packet", -1);
                        ModuleHelper.Map_TestResult_Index_Timing(tstRs_10_150, _CFGCaptured.GlobalPktIndex,
                            _CFGCaptured.dStartTime, _CFGCaptured.dStopTime);
                        qITest.AddTest(tstRs_10_150);

                        if (_CFGCaptured != null)
                        {
                            // The response is searched for relative to the chosen packet, using
                            // the same TPU decoding that AddStatusMsgs waits for.
                            QIMsg _prevpkt = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, _CFGCaptured, MsgDecodedEnum.TPU);
                            if (_prevpkt != null)
                            {
                                // ACK passes, CRC mismatch, bad or invalid fail, and any other
                                // response is not tested.
                                if (_prevpkt.msgType == MsgType.ACKQPP)
                                    tstRs_10_151.UpdateTestResult(TestResult.PASS);
                                else if (_prevpkt.msgType == MsgType.CRCMismatch || _prevpkt.msgType == MsgType.BadQPP ||
                                    _prevpkt.msgType == MsgType.Invalid)
                                    tstRs_10_151.UpdateTestResult(TestResult.FAIL);
                                else
                                    tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                                // The actual response type is written in every case, so a
                                // not-tested verdict still shows what was received.
                                tstRs_10_151.UpdateTestDesc("Response for Proprietary/12 packet is " +
                                      _prevpkt.msgType.ToString(), -1);
                                // The timing here points at the response, not at the 0xA4 packet,
                                // so the two sub-results can be told apart in the capture.
                                ModuleHelper.Map_TestResult_Index_Timing(tstRs_10_151, _prevpkt.GlobalPktIndex,
                                     _prevpkt.dStartTime, _prevpkt.dStopTime);
                            }
                            else
                            {
                                tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                                tstRs_10_151.UpdateTestDesc("No response was generated for Proprietary/12 packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            tstRs_10_151.UpdateTestDesc("Tester unable to send Proprietary/12 packet ,Verify the setup and rerun", -1);
                            tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                        }
                        // The response sub-result is added after the packet sub-result, so qITest
                        // lists them in that order.
                        qITest.AddTest(tstRs_10_151);
                    }
                    else
                    {
                        // Only the packet sub-result is recorded when nothing qualified.
                        tstRs_10_150.UpdateTestDesc("Tester unable to send Proprietary/12 data packet next immediate to CFG/ep packet, Verfy the setup and rerun.", -1);
                        tstRs_10_150.UpdateTestResult(TestResult.NotInTest);
                        // In this path qITest receives a single not-tested sub-result.
                        qITest.AddTest(tstRs_10_150);
                    }
                }
                catch (Exception ex)
                {
                    // Logged only; sub-results added before the exception stay.
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, testCase.TestId + " --> ValidateTest()" + ex);
                }
                return bRetValue;
            }

            /// <summary>
            /// A new StatusMessage is built on each call; ExecuteTestcase passes it to
            /// waitforvalidMsgs as the stop condition for capture.
            /// </summary>
            public StatusMessage AddStatusMsgs()
            {
                List<StatusMessageElement> statElements = new List<StatusMessageElement>();
                // Must use the same message type as the filter in ValidateTest.
                StatusMessageElement qiendPt = new StatusMessageElement(MsgType.Proprietary_0xA4, false, 1, MsgDecodedEnum.TPU);
                qiendPt.strReceivedExpData = "Tester sent Proprietary 0xA4 data packet.";
                // This text is shown while the packet has not yet arrived, asking the user to
                // adjust the coil.
                qiendPt.strNotreceivedExpData = "Tester yet to send Proprietary 0xA4 data packet, please adjust the coil!";
                statElements.Add(qiendPt);

                // The status message holds one element, the 0xA4 packet that ValidateTest also
                // filters for.
                return new StatusMessage(statElements, 1);
            }

        }
    }
}
