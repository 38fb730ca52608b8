/*
 * Runs one tester session that sends a proprietary data packet and captures the message log, then
 * grades that log later. ExecuteTestcase starts the service, configures the tester with a payload,
 * prompts the operator and waits for the packet. It then stores the captured messages as a
 * QIvalidationhelper. ValidateTest reads the first stored helper and looks for a QiProprietary
 * message preceded by a CFG_Capabilities packet. It then classifies the reply to that message and
 * adds up to two sub-results to the test's result object. Both entry points dereference testCase,
 * so it must be assigned first.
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
        class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_038 : iTestCase
        {

            #region valiables
            #region Properties

            /// <summary>
            /// Communication object used for every service, prompt, wait and capture call; the
            /// constructor fills it and the public setter can replace it.
            /// </summary>
            private QI_TesterCommCfg m_ObjComm = null;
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

            /// <summary>
            /// Backing store for testCase; it stays null until a caller assigns it, and
            /// ExecuteTestcase and ValidateTest both read it.
            /// </summary>
            TestCaseDetails testObj = null;


            /// <summary>
            /// Gets one entry per ExecuteTestcase call that passes the selection check; the
            /// parameterless ValidateTest grades only the first entry.
            /// </summary>
            private List<QIvalidationhelper> _qivalidation = null;
            public List<QIvalidationhelper> qIvalidationhelpers
            {
                get { return _qivalidation; }
                set { _qivalidation = value; }
            }
            #endregion

            /// <summary>
            /// Takes the communication object from QI_TesterCommCfg's static getter and starts with
            /// an empty list, so validating without a run reaches the empty-list branch.
            /// </summary>
            public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_038()
            {
                m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
                qIvalidationhelpers = new List<QIvalidationhelper>();
            }

            public bool ExecuteTestcase()
            {
                bool bRetValue = false;
                // The service is started and stopped around the body whether or not the test is
                // selected; when m_IsSelected is false nothing is captured.
                ObjComm.Start_Service(testCase.TestId.ToString(), null);
                if (testCase.TestResultObject.m_IsSelected)
                {


                    // The payload begins with byte 120, which is 0x78, the same value handed to
                    // UpdatePayload, and the bytes UpdatePayload returns are appended after it.
                    List<byte> payload = new List<byte> { (byte)120 };

                    payload.AddRange(ObjComm.objhelper.UpdatePayload(0x78));

                    ObjComm.StartTestCase_V_1_3(9, CoilType.TestCoil,
                        SectionID.ID09_1a, false, true, payload);

                    ObjComm.Pol_UserInteractions(TestAction.CheckCoils, CoilType.Proc300, true, true);

                    ObjComm.WaitFor(500);

                    ObjComm.Pol_UserInteractions(TestAction.Display, CoilType.TestCoil, true, true);

                    // Waits for the messages described by AddStatusMsgs, passing 10, the
                    // one-minute delay and iFWmsupdateCount through as given.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // Snapshots the gathered messages into a helper tagged with no compliance
                    // subtest and the test coil; ValidateTest grades this snapshot.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TestCoil));


                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
                return bRetValue;
            }

            /// <summary>
            /// Validate Testcase
            /// </summary>
            public bool ValidateTest()
            {
                bool bRetValue = false;
                // In manual mode nothing is graded, the result object is left untouched and false
                // is returned.
                if (!ModuleHelper.IsManualMode)
                {
                    if (qIvalidationhelpers.Count > 0)
                    {
                        bRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // After the sub-results have been added, the parent's current TestResult
                        // is passed back through UpdateTestResult.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                    else
                    {
                        // With no captured run, for example because the test was not selected, the
                        // whole test is marked NotInTest with a re-run hint.
                        testCase.TestResultObject.UpdateTestResult(TestResult.NotInTest);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
                return bRetValue;
            }

            /// <summary>
            /// Grades one captured run into sub-results numbered 1 and 2. Any exception is logged
            /// with the test id and swallowed, and sub-results already added to qITest stay there.
            /// </summary>
            public bool ValidateTest(QiDataModel.QITestResult qITest, QIvalidationhelper qIvalidationhelper)
            {
                bool bRetValue = false;

                try
                {
                    // CFG
                    QiDataModel.QITestResult tstRs_10_150 = new QiDataModel.QITestResult("TD_8_3_9 : Verify Proprietary/7 packet", 1);
                    QiDataModel.QITestResult tstRs_10_151 = new QiDataModel.QITestResult("TD_8_3_9 : Verify the Response of Proprietary/7 packet", 2);
                    QIMsg _CFGCaptured = null;
                    List<QIMsg> _CFGMsgList = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == TeldeVio.MsgType.QiProprietary);

                    // Picks the first QiProprietary message, in log order, whose preceding Packet
                    // message searched from its iMsgInd is CFG_Capabilities. For example, if
                    // candidates sit at indices 40 and 55 and only 55 follows a CFG_Capabilities
                    // packet, 55 is chosen.
                    foreach (QIMsg _CFGmsg in _CFGMsgList)
                    {
                        QIMsg _prevpkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_Capabilities, MsgCategory.Packet, 0, _CFGmsg.iMsgInd);
                        if (_prevpkt != null && _prevpkt.msgType == MsgType.CFG_Capabilities)
                        {
                            _CFGCaptured = _CFGmsg;
                            break;
                        }
                    }

                    if (_CFGCaptured != null)
                    {
                        tstRs_10_150.UpdateTestResult(TestResult.PASS);
                        tstRs_10_150.UpdateTestDesc("Tester sent Proprietary/7 data packet at " + ModuleHelper.FormatTime(_CFGCaptured.dStartTime, Units.MSEC), -1);
                        // Repeats the preceding-packet lookup for the chosen message; the type it
                        // returns selects which placement description is appended.
                        QIMsg _pkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_Capabilities, MsgCategory.Packet, 0, _CFGCaptured.iMsgInd);
                        if (_pkt.msgType == MsgType.CFG_Capabilities)
                            tstRs_10_150.UpdateTestDesc("Proprietary/7 data packet is sent next immediate to CFG/ep packet", -1);
                        else
                            tstRs_10_150.UpdateTestDesc("Proprietary/7 data packet is not sent next immediate to CFG/ep packet", -1);
                        // Ties sub-result 1 to the chosen packet's global index and its start and
                        // stop times.
                        ModuleHelper.Map_TestResult_Index_Timing(tstRs_10_150, _CFGCaptured.GlobalPktIndex,
                            _CFGCaptured.dStartTime, _CFGCaptured.dStopTime);
                        qITest.AddTest(tstRs_10_150);

                        if (_CFGCaptured != null)
                        {
                            // Fetches the TPU-decoded reply to the chosen packet; despite its
                            // name, the variable holds the response, not a preceding packet.
                            QIMsg _prevpkt = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, _CFGCaptured, MsgDecodedEnum.TPU);
                            if (_prevpkt != null)
                            {
                                // ACKQPP passes; CRCMismatch, BadQPP or Invalid fail; any other
                                // reply type is still named in the description but leaves the
                                // check NotInTest.
                                if (_prevpkt.msgType == MsgType.ACKQPP)
                                    tstRs_10_151.UpdateTestResult(TestResult.PASS);
                                else if (_prevpkt.msgType == MsgType.CRCMismatch || _prevpkt.msgType == MsgType.BadQPP ||
                                    _prevpkt.msgType == MsgType.Invalid)
                                    tstRs_10_151.UpdateTestResult(TestResult.FAIL);
                                else
                                    tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                                tstRs_10_151.UpdateTestDesc("Response for Proprietary/7 packet is " +
                                      _prevpkt.msgType.ToString(), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(tstRs_10_151, _prevpkt.GlobalPktIndex,
                                     _prevpkt.dStartTime, _prevpkt.dStopTime);
                            }
                            else
                            {
                                tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                                tstRs_10_151.UpdateTestDesc("No response was generated for Proprietary/7 packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            tstRs_10_151.UpdateTestDesc("Tester unable to send Proprietary/7 packet ,Verify the setup and rerun", -1);
                            tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                        }
                        qITest.AddTest(tstRs_10_151);
                    }
                    else
                    {
                        // Without a qualifying packet only sub-result 1 is added, as NotInTest,
                        // and no response check is recorded.
                        tstRs_10_150.UpdateTestDesc("Tester unable to send Proprietary/7 data packet next immediate to CFG/ep packet, Verfy the setup and rerun.", -1);
                        tstRs_10_150.UpdateTestResult(TestResult.NotInTest);
                        qITest.AddTest(tstRs_10_150);
                    }
                }
                catch (Exception ex)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR_LOG, testCase.TestId + " --> ValidateTest()" + ex);
                }
                return bRetValue;
            }

            /// <summary>
            /// Builds the one-element status description handed to waitforvalidMsgs, expecting a
            /// TPU-decoded QiProprietary message; the two strings are shown for the received and
            /// not-yet-received states.
            /// </summary>
            public StatusMessage AddStatusMsgs()
            {
                List<StatusMessageElement> statElements = new List<StatusMessageElement>();
                StatusMessageElement qiendPt = new StatusMessageElement(MsgType.QiProprietary, false, 1, MsgDecodedEnum.TPU);
                qiendPt.strReceivedExpData = "Tester sent Proprietary 0x78 data packet.";
                qiendPt.strNotreceivedExpData = "Tester yet to send Proprietary 0x78 data packet, please adjust the coil!";
                statElements.Add(qiendPt);

                return new StatusMessage(statElements, 1);
            }

        }
    }
}
