/*
 * Runs one tester scenario and grades the traffic it captures. ExecuteTestcase starts the service
 * and, only when the test is selected, starts the run without an input list. It attaches the coil,
 * waits, detaches it, waits on the status list from AddStatusMsgs and stores the captured messages
 * as one QIvalidationhelper. ValidateTest later takes the first stored helper and looks for a
 * reset phase. From that phase's index it finds a configuration phase and a negotiation phase, and
 * records a control-error sub-result and a Tstart timing sub-result. ExecuteTestcase must run
 * first on the same instance, or ValidateTest finds the list empty and marks the case UNDEFINED.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_3_10_TEST_PTX_CPX_NEG_S07_TIM_001 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Grows by one entry per selected ExecuteTestcase call, and ValidateTest reads only index
        /// 0. After repeated runs on one instance, only the first capture is graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Test Case
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        /// <summary>
        /// Handle to global setting object
        /// </summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Object that holds POL data for all coils for validation purpose
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public TD_8_3_10_TEST_PTX_CPX_NEG_S07_TIM_001()
        {
            // Both objects are set here so the caller only has to assign testCase. The list starts
            // empty, so ValidateTest can detect a missing capture with Count == 0.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool result = false;
            // Start_Service and Stop_Service take the same test id and run whether or not the test
            // is selected. Only the work between them depends on m_IsSelected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The input list argument is null here, while the EPT cases pass a byte list in
                // that position. The other positional settings are shared with those cases, apart
                // from the first argument, which is 10 here and 3 there.
                ObjComm.StartTestCase_V_1_3(10, CoilType.GOOD, SectionID.SECTION_12, false, true, null, false, -1, true, 0, false, false,-1);
                ObjComm.Pol_UserInteractions(TestAction.ATTACHCOIL);
                // Handling entry criteria
                ObjComm.WaitFor(500);
                // The coil must be detached after the wait, so the capture covers one attach,
                // WaitFor(500) and detach sequence before the message wait begins.
                ObjComm.Pol_UserInteractions(TestAction.DETACHCOIL, CoilType.GOOD);

                // Waits on the element list built by AddStatusMsgs, passing 10, 20 and the current
                // iFWmsupdateCount as they stand. Whatever has been captured when it returns is
                // read on the next line.
                ObjComm.waitforvalidMsgs(10, 20, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This is the only place the list grows. When the test is not selected, nothing is
                // added, and ValidateTest takes its UNDEFINED branch.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.GOOD));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }

        public bool ValidateTest()
        {
            bool bSuccess = false;

            // In manual mode no sub-results are built and the result object is left untouched. The
            // method returns false.
            if (!QiDataModel.ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The detailed overload appends its sub-results to TestResultObject. Passing
                    // the object's own TestResult back to UpdateTestResult then re-applies its
                    // overall result after those additions.
                    bSuccess = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No stored helper means no capture was made. The whole case is marked
                    // UNDEFINED with a rerun hint rather than FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.UNDEFINED);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return bSuccess;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bSuccess = false;
            try
            {
                // Sub-result 1 records whether a reset phase appeared, and sub-result 2 records
                // Tstart. Only sub-results that reach an AddTest call appear in qITest, so a
                // missing reset phase leaves Tstart out entirely.
                QITestResult qIsCtrltestResult = new QITestResult("TD_8_3_10 : Verify Control Error packet", 1);
                QITestResult qItestResult = new QITestResult("TD_8_3_10 : Verify Tstart", 2);

                // Identify Reset Phase
                QIPhaseControl qIPhase_untilCE = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.RESETPHASE, 0, 0);
                // A found reset phase passes sub-result 1, and its index becomes the anchor for
                // both later phase lookups. No reset phase gives FAIL, the only FAIL outcome in
                // this method.
                if (qIPhase_untilCE != null)
                {
                    qIsCtrltestResult.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIsCtrltestResult);
                    // The CFGPHASE and NEGOPHASE lookups both use the reset phase's index rather
                    // than each other's. So this code does not check their order relative to each
                    // other.
                    QIPhaseControl _qIPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.CFGPHASE, qIPhase_untilCE.index);
                    if (_qIPhase != null)
                    {
                        // Identify send CFG  Packet
                        QIMsg qISentPkt_Tstart = ObjComm.objhelper.GetExpectedPacketfromPhase(_qIPhase, MsgType.Configuration, 1);
                        // The sent Configuration packet with instance 1 is the reference for
                        // finding the response. Each missing link in this chain records Tstart as
                        // UNDEFINED, with a text naming the step that failed.
                        if (qISentPkt_Tstart != null)
                        {
                            // Identify Negotiation phase
                            QIPhaseControl qIPhase_ptx = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.NEGOPHASE, qIPhase_untilCE.index);
                            if (qIPhase_ptx != null)
                            {
                                // The response is searched only within the configuration phase's
                                // own messages, as a CTRL_ERR_STAMP element answering
                                // qISentPkt_Tstart.
                                QIMsg qIRCvPkt_Tstart = ObjComm.objhelper.GetQImessageResponse(_qIPhase.qIMsgs, qISentPkt_Tstart, MsgDecodedEnum.CTRL_ERR_STAMP);
                                if (qIRCvPkt_Tstart != null)
                                {
                                    // Tstart runs from that response to the negotiation phase's
                                    // first message, with 0.299, true and 0.001 passed as they
                                    // stand. An empty negotiation message list would throw on
                                    // qIMsgs[0]. That exception is caught below, and sub-result 1
                                    // is still kept.
                                    ObjComm.objhelper.validateTimingbetweenMsgs(qItestResult, qIRCvPkt_Tstart, qIPhase_ptx.qIMsgs[0], 0.299, true, 0.001);
                                    // Links the Tstart sub-result to the response packet's global
                                    // index and its start and stop times, not to the negotiation
                                    // message.
                                    ModuleHelper.Map_TestResult_Index_Timing(qItestResult, qIRCvPkt_Tstart.GlobalPktIndex, qIRCvPkt_Tstart.dStartTime, qIRCvPkt_Tstart.dStopTime);
                                    qITest.AddTest(qItestResult);
                                }
                                else
                                {
                                    qItestResult.UpdateTestDesc("No response is generated for CFG packet");
                                    qItestResult.UpdateTestResult(TestResult.UNDEFINED);
                                    qITest.AddTest(qItestResult);
                                }
                            }
                            else
                            {
                                qItestResult.UpdateTestDesc("Unable to measure Tstart because BSUT unable to enter into Negotiation phase,Verify the setup and re run");
                                qItestResult.UpdateTestResult(TestResult.UNDEFINED);
                                qITest.AddTest(qItestResult);
                            }
                        }
                        else
                        {
                            qItestResult.UpdateTestDesc("Tester unable to send Configuration packet,Verify the setup and re run");
                            qItestResult.UpdateTestResult(TestResult.UNDEFINED);
                            qITest.AddTest(qItestResult);
                        }
                    }
                    else
                    {
                        qItestResult.UpdateTestDesc("Unable to measure Tstart because BSUT unable to enter into Configuration phase,Verify the setup and re run");
                        qItestResult.UpdateTestResult(TestResult.UNDEFINED);
                        qITest.AddTest(qItestResult);
                    }

                }
                else
                {
                    qIsCtrltestResult.UpdateTestDesc("BSUT detached before sending CE packet,Verify the setup and re run");
                    qIsCtrltestResult.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qIsCtrltestResult);
                }
            }
            catch (Exception _ex)
            {
                // The exception is only written to the file debug log with the test id.
                // Sub-results added before it stay in qITest, and the method returns false as in
                // every other path.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.FILE, (testCase.TestId.ToString() + " --> ValidateTest()" + _ex));
            }
            return bSuccess;
        }

        /// <summary>
        /// A new list is built on each call with one element, which watches ANY_PKT with false, 1
        /// and CTRL_ERR_STAMP. The two strings give the operator text for the received and
        /// not-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //specify what msgs #s are displayed as updated , as mas have been received.
            List<StatusMessageElement> qreceivedMessages = new List<StatusMessageElement>();
            var statusElement1 = new StatusMessageElement(MsgType.ANY_PKT, false, 1, MsgDecodedEnum.CTRL_ERR_STAMP);
            statusElement1.strReceivedExpData = "Tester established Communication with BSUT.";
            statusElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            qreceivedMessages.Add(statusElement1);
            return new StatusMessage(qreceivedMessages);
        }
    }
}
