/*
 * Runs the WPID_LO variant of the same tester session and grades its capture. ExecuteTestcase
 * starts the service and, only when the test is selected, builds a payload from the WPID_LO enum
 * plus five literal bytes, starts section 13 of the negotiation scripts, pulses the primary coil
 * and stores the captured messages as a QIvalidationhelper. ValidateTest grades the first stored
 * helper by walking from a power transfer phase back through negotiation to configuration,
 * checking that DATA_lo follows CFG and how it is answered. The helper list carries the capture
 * from the first call to the second, so the order of calls matters.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be set before either public method runs, as both dereference it; the
    /// constructor only fetches the tester configuration object and creates an empty helper list.
    /// </summary>
    class TD_8_3_13_TEST_PTX_CPX_NEG_S07_WID_002 : iTestCase
    {
        #region - - - - - - Declarations - - - - - -
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Appended once per selected run by ExecuteTestcase; ValidateTest reads index 0 only and
        /// treats an empty list as FAIL.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion
        #region - - - - - - Constructor - - - - - -

        public TD_8_3_13_TEST_PTX_CPX_NEG_S07_WID_002()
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
            // Service start and stop use the same test id and happen whether or not the test is
            // selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> itUID_List = new List<byte>();
                // EnumDecodeV_1_3 supplies the leading bytes for WPID_LO; the five literals are
                // appended after them in this order, and the list is passed whole to
                // StartTestCase_V_1_3.
                itUID_List = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_LO);
                itUID_List.Add(0x34);
                itUID_List.Add(0xE6);
                itUID_List.Add(0x31);
                itUID_List.Add(0x94);
                itUID_List.Add(0x0F);
                ObjComm.StartTestCase_V_1_3(13, CoilType.PRIMARY_COIL, SectionID.Negotiation, false, true, itUID_List);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY_COIL, true, true);
                // The primary coil is started, and then stopped after 500 ms.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY_COIL, true, true);
                // Waits for the DATA_lo and ControlError elements from AddStatusMsgs, counting
                // from iFWmsupdateCount, before the captured messages are wrapped in a helper.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                //update the valiation helper
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return ret_val;
        }

        public bool ValidateTest()
        {
            bool ret_val = false;
            // Manual mode skips grading entirely and returns false without touching the result
            // object.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are added to TestResultObject first, then its current TestResult
                    // is written back through UpdateTestResult.
                    ret_val = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No helper means no capture, so the overall result is FAIL with a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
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
            bool ret_val = false;
            try
            {
                // Three sub-results numbered 1 to 3; which ones reach qITest depends on how far
                // the phase and packet lookups succeed.
                QITestResult qiTest1 = new QITestResult("TD_8_3_13 : Verify Power Transfer Phase", 1);
                QITestResult qiTest2 = new QITestResult("TD_8_3_13 : Verify WPID/lo packet", 2);
                QITestResult qiTest3 = new QITestResult("TD_8_3_13 : Response of WPID/lo packet", 3);

                //to get expPhase with two exp encodes packets
                QIPhaseControl expPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 2, MsgType.CE_any_enum);

                // A Power_Transfer_Phase matched with 0, 2 and CE_any_enum must exist, or only
                // qiTest1 is reported, as FAIL.
                if (expPhase != null)
                {
                    qiTest1.UpdateTestResult(TestResult.PASS);
                    qiTest1.UpdateTestDesc("Tester sent 2 CE packets");
                    qITest.AddTest(qiTest1);
                    // The Negotiation_Phase found from expPhase.index is kept as NextPhase, and
                    // its messages are later searched for the reply; qiTest1 was added as PASS
                    // above and on the null branch is set to FAIL and added again.
                    QIPhaseControl NextPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl,
                       Phase_Type.Negotiation_Phase, expPhase.index);
                    if (NextPhase != null)
                    {
                        QIPhaseControl prevnegophase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl,
                                                              Phase_Type.ConfigurationPhase, NextPhase.index);


                        // The first CFG packet of the preceding Configuration_Phase is the anchor,
                        // and the packet right after it in the whole capture must be DATA_lo.
                        QIMsg expCFG = ObjComm.objhelper.GetExpectedPacketfromPhase(prevnegophase, MsgType.CFG_enum, 1);
                        QIMsg expDATA = null;
                        if (expCFG != null)
                        {
                            QIMsg CFGresp = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs,
                                               expCFG, true, MsgDecodedEnum.KnownPacket);
                            if (CFGresp != null && CFGresp.msgType == MsgType.DATA_lo_enum)
                            {
                                var IDdata = ObjComm.objhelper.GetQIdecodedElement(CFGresp.iMsgElements, MsgDecodedEnum.MaximumGuaranteedPowerValue);
                                // Exact comparison with 3.466801E+06, the value passed to
                                // VerifyWPIDPacket as 3466801 along with 37903.
                                if (IDdata.DecodedVal == 3.466801E+06)
                                {
                                    expDATA = CFGresp;
                                    qiTest2.UpdateTestDesc("Tester sent WPID/lo data packet at " + ModuleHelper.FormatTime(expDATA.dStartTime));

                                    ObjComm.objhelper.VerifyWPIDPacket(qiTest2, expDATA, 3466801, 37903);
                                    qiTest2.UpdateTestDesc("WPID/lo is sent next immediate to CFG/ep packet");
                                }
                                else
                                {
                                    // On a mismatch expDATA stays null, so the branch below
                                    // overwrites this description with the unable-to-send text,
                                    // and qiTest3 is added with neither a result nor a description
                                    // set here.
                                    qiTest2.UpdateTestResult(TestResult.FAIL);
                                    qiTest2.UpdateTestDesc("WPID is not sent next immediate to FOD packet");
                                }

                                // Unlike the matched-value path, nothing here maps qiTest2 to
                                // packet timing; only qiTest3 gets index and timing, when a reply
                                // exists.
                                if (expDATA != null)
                                {
                                    QIMsg response = ObjComm.objhelper.GetQImessageResponse(NextPhase.qIMsgs, expDATA);
                                    if (response != null)
                                    {
                                        // A CC_enum or NAK reply passes qiTest3; any other type
                                        // fails it, and a missing reply fails it too.
                                        if (response.msgType == MsgType.CC_enum || response.msgType == MsgType.NAK)
                                            qiTest3.UpdateTestResult(TestResult.PASS);
                                        else
                                            qiTest3.UpdateTestResult(TestResult.FAIL);
                                        qiTest3.UpdateTestDesc("Response for WPID packet is " + response.msgType.ToString());
                                        ModuleHelper.Map_TestResult_Index_Timing(qiTest3, response.GlobalPktIndex, response.dStartTime, response.dStopTime);
                                    }
                                    else
                                    {
                                        qiTest3.UpdateTestResult(TestResult.FAIL);
                                        qiTest3.UpdateTestDesc("No response is generated for WPID packet");
                                    }
                                }
                                else
                                {
                                    qiTest2.UpdateTestDesc("Tester unable to send WPID packet ,Verify the setup and rerun");
                                    qiTest2.UpdateTestResult(TestResult.FAIL);
                                }
                                // On this path qiTest2 and qiTest3 are added whether or not the
                                // decoded value matched.
                                qITest.AddTest(qiTest2);
                                qITest.AddTest(qiTest3);
                            }
                            else
                            {
                                qiTest2.UpdateTestResult(TestResult.FAIL);
                                // Reached when the packet after CFG is missing or not DATA_lo; the
                                // description names what was seen.
                                qiTest2.UpdateTestDesc("Tester sent " + (CFGresp != null ? CFGresp.msgType.ToString() : "no packet") + " as next immediate to FOD packet");
                                qITest.AddTest(qiTest2);
                            }
                        }
                        else
                        {
                            // Without a CFG packet, neither the DATA_lo check nor the reply check
                            // runs.
                            qiTest2.UpdateTestDesc("Tester unable to send CFG packet,Verify the setup and rerun");
                            qiTest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qiTest2);
                        }
                    }
                    else
                    {
                        qiTest1.UpdateTestDesc("BSUT could not enter into negotiation Phase with expected packets, Verify the setup and rerun");
                        qiTest1.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(qiTest1);
                    }
                }
                else
                {
                    qiTest1.UpdateTestDesc("Tester failed to send atleast 2 CE packets,Verify the setup and rerun");
                    qiTest1.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(qiTest1);
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test case enum name and not rethrown; any
                // sub-results already added remain.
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
            // Tells waitforvalidMsgs what to wait for: DATA_lo as element 1 and ControlError as
            // element 2, each with a message for received and for still missing.
            List<StatusMessageElement> statusMsgEles = new List<StatusMessageElement>();
            StatusMessageElement message = new StatusMessageElement(MsgType.DATA_lo_enum, false, 1);
            message.strReceivedExpData = ("Tester sent WPID_LO data packet.");
            message.strNotreceivedExpData = ("Tester yet to send WPID_LO data packet, please adjust the coil!");
            statusMsgEles.Add(message);

            StatusMessageElement message2 = new StatusMessageElement(MsgType.ControlError, false, 2);
            message2.strReceivedExpData = ("Tester established communication with BSUT.");
            message2.strNotreceivedExpData = ("Tester yet to establish communication with BSUT, please adjust the coil!");
            statusMsgEles.Add(message2);

            // Built from the two elements with the count 2, matching the list above.
            StatusMessage statusmsg = new StatusMessage(statusMsgEles, 2);
            return statusmsg;
        }
        #endregion
    }
}
