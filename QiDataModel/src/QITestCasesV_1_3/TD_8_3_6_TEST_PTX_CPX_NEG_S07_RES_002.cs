/*
 * Runs a negotiation-section test in which the tester is given the FOD selector plus two payload
 * bytes, the primary coil is started and stopped, and the capture is kept once the FOD status
 * message is seen. ExecuteTestcase has to run before ValidateTest, because validation reads the
 * first capture that execution put into the shared helper list. Validation finds the negotiation
 * phase holding an FO_rf packet with payload 0x6F. It then checks that this packet comes right
 * after the second DSQI packet with Q 1.0 and frequency 63, and grades the base's reply as test 3.
 * Each subtest is added to the caller's result object, which holds the outcome, since both methods
 * return false.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that makes the tester send a FOD/rf packet in negotiation and checks that the base
    /// answers with NAK or RE.
    /// </summary>
    class TD_8_3_6_TEST_PTX_CPX_NEG_S07_RES_002 : iTestCase
    {
        #region - - - - - - Declarations - - - - - -
        /// <summary>
        /// Taken from GetTesterCommCfgObject(false) in the constructor; service control, coil
        /// actions, capture and all packet lookups go through this object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase, since TestId and
        /// TestResultObject are read from it with no null check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one capture for each selected run; ValidateTest reads only index 0,
        /// so a second run without a new list is validated against the first capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion
        #region - - - - - - Constructor - - - - - -

        public TD_8_3_6_TEST_PTX_CPX_NEG_S07_RES_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion
        #region - - - - - - Properties - - - - - -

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
        #endregion
        #region - - - - - - Methods - - - - - -
        /// <summary>
        /// Execute the test case using API
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool ret_val = false;
            // The service is started even when the test is not selected, so that it pairs with the
            // Stop_Service call at the end.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected test adds no capture, so a later ValidateTest outside manual mode
            // takes the empty-list branch and reports FAIL.
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                // This empty list is replaced by the list that EnumDecodeV_1_3 returns on the next
                // line.
                List<byte> L = new List<byte>();
                // The FOD selector comes first, then two payload bytes; 0x6F is the same payload
                // value that validation searches for.
                L = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.FOD);
                L.Add(0xFD);
                L.Add(0x6F);
                // Section 6, where the lo and hi cases use 13.
                ObjComm.StartTestCase_V_1_3(6, CoilType.PRIMARY_COIL, SectionID.Negotiation, false, true, L);
                // The coil is started, held for 500 ms and stopped; the packets are gathered
                // afterwards by waitforvalidMsgs.
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY_COIL, true, true);
                // Blocks with limits 10 and 180, starting from the current update count, until the
                // FO_rf element built in AddStatusMsgs is reported; Getupdatedmsgs is read only
                // after that.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //update the valiation helper
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // ret_val is never set, so this is false whether or not the run was selected.
            return ret_val;
        }

        public bool ValidateTest()
        {
            bool ret_val = false;
            // In manual mode both the result and the description are left unchanged, and false is
            // returned.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    ret_val = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the overall result back to itself after the subtests have been added,
                    // so that any later handling of the result sees them.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return ret_val;
        }
        /// <summary>
        /// Validation of test instructions
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // This is never set to true; pass or fail is recorded only through the subtests added
            // to qITest.
            bool ret_val = false;
            try
            {
                QITestResult qiTest1 = new QITestResult("TD_8_3_6 : Verify Negotiation Phase", 1);
                QITestResult qiTest2 = new QITestResult("TD_8_3_6 : Verify FOD packet", 2);
                QITestResult qiTest3 = new QITestResult("TD_8_3_6 : Verify the Response of FOD packet", 3);

                //get the expected negotiation phase
                QIPhaseControl expPhase = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl,
                                            Phase_Type.Negotiation_Phase, MsgType.FO_rf_enum, 0x6F, MsgDecodedEnum.FOD_Payload, false);
                // A null phase means no negotiation phase held an FO_rf packet whose FOD payload
                // decodes to 0x6F; only test 1 is then recorded, as failed.
                if (expPhase != null)
                {
                    // Test 1 passes without a description in this path.
                    qiTest1.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qiTest1);
                    // The second DSQI packet in the phase, selected by its section, is the request
                    // that the FOD packet must follow.
                    QIMsg expectedResponse = ObjComm.objhelper.GetExpectedQIMessage(expPhase.qIMsgs, MsgType.DSQI_enum, MsgDecodedEnum.Section, 2);
                    // Stays null unless the packet after the DSQI is FO_rf with both decoded
                    // values matching; a null here skips the response check and fails test 3.
                    QIMsg expFOD = null;
                    if (expectedResponse != null)
                    {
                        // Takes the next known packet after the DSQI, matched through the Section
                        // decoding, within this phase only.
                        QIMsg immFODresp = ObjComm.objhelper.GetImmediateQImsg(expPhase.qIMsgs, expectedResponse, true, MsgDecodedEnum.Section);
                        // A missing packet and a packet of another type both fail test 2 with the
                        // same text that the value mismatch at 736 uses.
                        if (immFODresp != null && immFODresp.msgType == MsgType.FO_rf_enum)
                        {
                            QIMsgElement fodQ = ObjComm.objhelper.GetQIdecodedElement(immFODresp.iMsgElements, MsgDecodedEnum.Q_id);
                            QIMsgElement fodFreq = ObjComm.objhelper.GetQIdecodedElement(immFODresp.iMsgElements, MsgDecodedEnum.Frequency);
                            // Q must decode to exactly 1.0 and frequency to 63, the values that
                            // VerifyFODPacket checks below.
                            if (fodQ.DecodedVal == 1.0 && fodFreq.DecodedVal == 63)
                            {
                                // For example, a packet decoding to Q 1.0 and frequency 63 is kept
                                // here, while Q 1.0 with frequency 62 falls through to the else
                                // branch.
                                expFOD = immFODresp;
                                // The payload is shown as hex from the raw parameter value of the
                                // frequency element.
                                qiTest2.UpdateTestDesc("Tester sent FOD/rf data packet with payload as 0x" + fodFreq.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(immFODresp.dStartTime));
                                qiTest2.UpdateTestDesc("FOD/rf is sent next immediate to SRQ/rpr packet");
                                ModuleHelper.Map_TestResult_Index_Timing(qiTest2, expFOD.GlobalPktIndex, expFOD.dStartTime, expFOD.dStopTime);
                            }
                            else
                            {
                                qiTest2.UpdateTestResult(TestResult.FAIL);
                                qiTest2.UpdateTestDesc("FOD/rf is not sent next immediate to SRQ/rpr packet");
                            }
                        }
                        else
                        {
                            qiTest2.UpdateTestResult(TestResult.FAIL);
                            qiTest2.UpdateTestDesc("FOD/rf is not sent next immediate to SRQ/rpr packet");
                        }
                        // Test 2 is added before test 3 runs, but VerifyFODPacket still updates
                        // the same object afterwards.
                        qITest.AddTest(qiTest2);
                        if (expFOD != null)
                        {
                            // Checks the packet against frequency 63, Q 1 and payload 0x6F, the
                            // same values used to find and accept it above.
                            ObjComm.objhelper.VerifyFODPacket(qiTest2, expFOD, 63, 1, 0x6F);
                            // The response is searched in the whole capture, not only in the
                            // negotiation phase as the WPID cases do.
                            QIMsg Fodresponse = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, expFOD);
                            // A null response fails test 3. A response of any type gets its
                            // description and its index and timing mapped.
                            if (Fodresponse != null)
                            {
                                // NAK or RE passes, and PT or CC fails; any other type leaves the
                                // result of test 3 untouched.
                                if (Fodresponse.msgType == MsgType.NAK
                                    || Fodresponse.msgType == MsgType.RE_enum)
                                    qiTest3.UpdateTestResult(TestResult.PASS);
                                else if (Fodresponse.msgType == MsgType.PT_enum || Fodresponse.msgType == MsgType.CC_enum)
                                    qiTest3.UpdateTestResult(TestResult.FAIL);
                                qiTest3.UpdateTestDesc("Response for FOD packet is " + Fodresponse.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(qiTest3, Fodresponse.GlobalPktIndex, Fodresponse.dStartTime, Fodresponse.dStopTime);
                            }
                            else
                            {
                                qiTest3.UpdateTestResult(TestResult.FAIL);
                                qiTest3.UpdateTestDesc("No response was generated for FOD packet, verify the setup and rerun");
                            }
                        }
                        else
                        {
                            // Test 2 has already failed in this case; test 3 fails as well, so the
                            // result lists both.
                            qiTest3.UpdateTestDesc("Tester unable to send FOD/rf packet ,Verify the setup and rerun");
                            qiTest3.UpdateTestResult(TestResult.FAIL);
                        }
                        // Test 3 is added on both branches, so whenever the DSQI request is found
                        // the result holds all three subtests.
                        qITest.AddTest(qiTest3);
                    }
                    else
                    {
                        // Without the DSQI request, test 3 is never added to the result.
                        qiTest2.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        qiTest2.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qiTest2);
                    }
                }
                else
                {
                    // Test 1 is the only subtest added in this branch.
                    qiTest1.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packet, Verify the setup and rerun");
                    qiTest1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qiTest1);
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown. Subtests added before the throw stay
                // in qITest, and the method still returns false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Full_Mode, testCase.TestCaseEnum.ToString()
                    + " --> ValidateTest()" + ex);
            }
            return ret_val;
        }

        /// <summary>
        /// Add the status message UI Element and get the messages while user performs the test
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgEles = new List<StatusMessageElement>();
            // Index 1 waits for an FO_rf packet; its two texts are the messages shown for received
            // and not received.
            StatusMessageElement message = new StatusMessageElement(MsgType.FO_rf_enum, false, 1);
            message.strReceivedExpData = ("Tester sent FOD data packet.");
            message.strNotreceivedExpData = ("Tester yet to send FOD data packet, please adjust the coil!");
            statusMsgEles.Add(message);

            // Only one message is awaited, so the count is 1.
            StatusMessage statusmsg = new StatusMessage(statusMsgEles, 1);
            return statusmsg;
        }
        #endregion
    }
}
