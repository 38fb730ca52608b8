/*
 * Runs one tester session that sends a Proprietary_0x84 data packet and captures the message log,
 * then grades that log later. ExecuteTestcase brackets the run with Start_Service and
 * Stop_Service, configures the tester with the payload and prompts the operator. It then waits for
 * the packet and stores the captured messages as a QIvalidationhelper. ValidateTest grades the
 * first stored helper, checking that a Proprietary_0x84 message follows a CFG_Capabilities packet
 * and how the receiver answered it. Results land on testCase's result object, so testCase must be
 * set before either method runs.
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
        class TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_039 : iTestCase
        {

            #region valiables
            #region Properties

            /// <summary>
            /// Shared handle for starting, prompting, waiting and collecting messages; the
            /// constructor assigns it and the setter may swap it.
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
            /// Backing field of testCase; it is null until assigned, and ExecuteTestcase and
            /// ValidateTest both dereference it.
            /// </summary>
            TestCaseDetails testObj = null;


            /// <summary>
            /// Each selected ExecuteTestcase run appends one helper here, but the parameterless
            /// ValidateTest only ever grades index 0.
            /// </summary>
            private List<QIvalidationhelper> _qivalidation = null;
            public List<QIvalidationhelper> qIvalidationhelpers
            {
                get { return _qivalidation; }
                set { _qivalidation = value; }
            }
            #endregion

            /// <summary>
            /// The empty list created here is what makes a ValidateTest call before any run fall
            /// into its NotInTest branch.
            /// </summary>
            public TD_8_3_9_TEST_PTX_CPX_NEG_S07_SQX_039()
            {
                m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
                qIvalidationhelpers = new List<QIvalidationhelper>();
            }

            public bool ExecuteTestcase()
            {
                bool bRetValue = false;
                // Start_Service runs even for an unselected test; in that case no payload is sent
                // and no helper is stored before Stop_Service.
                ObjComm.Start_Service(testCase.TestId.ToString(), null);
                if (testCase.TestResultObject.m_IsSelected)
                {

                    // The first payload byte is 132, equal to the 0x84 passed to UpdatePayload,
                    // whose returned bytes follow it.
                    List<byte> payload = new List<byte> { (byte)132 };

                    payload.AddRange(ObjComm.objhelper.UpdatePayload(0x84));

                    ObjComm.StartTestCase_V_1_3(9, CoilType.TestCoil,
                        SectionID.ID09_1a, false, true, payload);

                    ObjComm.Pol_UserInteractions(TestAction.CheckCoils, CoilType.Proc300, true, true);

                    ObjComm.WaitFor(500);

                    ObjComm.Pol_UserInteractions(TestAction.Display, CoilType.TestCoil, true, true);

                    // Blocks on the message wait described by AddStatusMsgs, forwarding 10, the
                    // one-minute delay and iFWmsupdateCount unchanged.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The messages returned by Getupdatedmsgs become the helper that grading
                    // reads, tagged NONE and TestCoil.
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
                // Manual mode skips grading entirely and returns false without touching the result
                // object.
                if (!ModuleHelper.IsManualMode)
                {
                    if (qIvalidationhelpers.Count > 0)
                    {
                        bRetValue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                        // The parent result's own TestResult is fed back through UpdateTestResult
                        // once the sub-results are in place.
                        testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                    }
                    else
                    {
                        // An empty helper list, as when the test was unselected, marks the test
                        // NotInTest and asks for a re-run.
                        testCase.TestResultObject.UpdateTestResult(TestResult.NotInTest);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
                return bRetValue;
            }

            /// <summary>
            /// Produces sub-result 1 for the packet and sub-result 2 for its reply. An exception is
            /// only logged with the test id, and any sub-result added before it remains.
            /// </summary>
            public bool ValidateTest(QiDataModel.QITestResult qITest, QIvalidationhelper qIvalidationhelper)
            {
                bool bRetValue = false;
                try
                {
                    QiDataModel.QITestResult tstRs_10_150 = new QiDataModel.QITestResult("TD_8_3_9 : Verify Proprietary/8 packet", 1);
                    QiDataModel.QITestResult tstRs_10_151 = new QiDataModel.QITestResult("TD_8_3_9 : Verify the Response of Proprietary/8 packet", 2);
                    QIMsg _CFGCaptured = null;
                    // Only messages typed Proprietary_0x84 are candidates, kept in capture order.
                    List<QIMsg> _CFGMsgList = qIvalidationhelper.qIMsgs.FindAll(x => x.msgType == MsgType.Proprietary_0x84);

                    // The break stops at the first candidate whose earlier Packet message,
                    // searched back from its iMsgInd, is CFG_Capabilities. For example, if the
                    // candidate at index 30 lacks that predecessor and the one at 48 has it, 48 is
                    // used.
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
                        tstRs_10_150.UpdateTestDesc("Tester sent Proprietary/8 data packet at " + ModuleHelper.FormatTime(_CFGCaptured.dStartTime, Units.MSEC), -1);
                        // The same predecessor lookup is repeated, and its result type decides
                        // which placement sentence goes into the description.
                        QIMsg _pkt = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.CFG_Capabilities, MsgCategory.Packet, 0, _CFGCaptured.iMsgInd);
                        if (_pkt.msgType == MsgType.CFG_Capabilities)
                            tstRs_10_150.UpdateTestDesc("Proprietary/8 data packet is sent next immediate to CFG/ep packet", -1);
                        else
                            tstRs_10_150.UpdateTestDesc("Proprietary/8 data packet is not sent next immediate to CFG/ep packet", -1);
                        // Records the chosen packet's global index and start and stop times on
                        // sub-result 1.
                        ModuleHelper.Map_TestResult_Index_Timing(tstRs_10_150, _CFGCaptured.GlobalPktIndex,
                            _CFGCaptured.dStartTime, _CFGCaptured.dStopTime);
                        qITest.AddTest(tstRs_10_150);

                        if (_CFGCaptured != null)
                        {
                            // Retrieves the TPU-decoded response to the chosen packet; the
                            // variable name is reused, but it holds the reply.
                            QIMsg _prevpkt = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, _CFGCaptured, MsgDecodedEnum.TPU);
                            if (_prevpkt != null)
                            {
                                // ACKQPP gives PASS; CRCMismatch, BadQPP and Invalid give FAIL;
                                // other reply types give NotInTest, with the type written into the
                                // description.
                                if (_prevpkt.msgType == MsgType.ACKQPP)
                                    tstRs_10_151.UpdateTestResult(TestResult.PASS);
                                else if (_prevpkt.msgType == MsgType.CRCMismatch || _prevpkt.msgType == MsgType.BadQPP ||
                                    _prevpkt.msgType == MsgType.Invalid)
                                    tstRs_10_151.UpdateTestResult(TestResult.FAIL);
                                else
                                    tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                                tstRs_10_151.UpdateTestDesc("Response for Proprietary/8 packet is " +
                                      _prevpkt.msgType.ToString(), -1);
                                ModuleHelper.Map_TestResult_Index_Timing(tstRs_10_151, _prevpkt.GlobalPktIndex,
                                     _prevpkt.dStartTime, _prevpkt.dStopTime);
                            }
                            else
                            {
                                tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                                tstRs_10_151.UpdateTestDesc("No response was generated for Proprietary/8 packet, verify the setup and rerun", -1);
                            }
                        }
                        else
                        {
                            tstRs_10_151.UpdateTestDesc("Tester unable to send Proprietary/8 packet ,Verify the setup and rerun", -1);
                            tstRs_10_151.UpdateTestResult(TestResult.NotInTest);
                        }
                        qITest.AddTest(tstRs_10_151);
                    }
                    else
                    {
                        // When no candidate qualifies, sub-result 1 is recorded as NotInTest and
                        // sub-result 2 is never added.
                        tstRs_10_150.UpdateTestDesc("Tester unable to send Proprietary/8 data packet next immediate to CFG/ep packet, Verfy the setup and rerun.", -1);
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
            /// Supplies waitforvalidMsgs with one expected TPU-decoded Proprietary_0x84 element;
            /// its two strings are the operator texts for the arrived and not-yet-arrived cases.
            /// </summary>
            public StatusMessage AddStatusMsgs()
            {
                List<StatusMessageElement> statElements = new List<StatusMessageElement>();
                StatusMessageElement qiendPt = new StatusMessageElement(MsgType.Proprietary_0x84, false, 1, MsgDecodedEnum.TPU);
                qiendPt.strReceivedExpData = "Tester sent Proprietary 0x84 data packet.";
                qiendPt.strNotreceivedExpData = "Tester yet to send Proprietary 0x84 data packet, please adjust the coil!";
                statElements.Add(qiendPt);

                return new StatusMessage(statElements, 1);
            }

        }
    }
}
