/*
 * Runs one scripted tester session and then grades the messages it captured. ExecuteTestcase
 * starts the service and, only when the test is selected, builds a byte payload from the WPID_HI
 * enum plus five literal bytes and starts section 13 of the negotiation scripts with it. It then
 * pulses the primary coil, waits for the status messages from AddStatusMsgs and stores the capture
 * as a QIvalidationhelper. ValidateTest reads the first stored helper, walks from a power transfer
 * phase back to the configuration phase, and adds up to three sub-results to the test's result
 * object. The helper list is the only state passed between the two calls, so ExecuteTestcase must
 * run first.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Built with the object returned by GetTesterCommCfgObject(false) and an empty helper list;
    /// testCase must be assigned before ExecuteTestcase or ValidateTest runs, because both
    /// dereference it.
    /// </summary>
    class TD_8_3_13_TEST_PTX_CPX_NEG_S07_WID_001 : iTestCase
    {
        #region - - - - - - Declarations - - - - - -
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one entry per selected run and ValidateTest reads only index 0,
        /// so repeated runs leave the first capture as the one graded.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion
        #region - - - - - - Constructor - - - - - -

        public TD_8_3_13_TEST_PTX_CPX_NEG_S07_WID_001()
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
            // Start_Service and Stop_Service bracket the method with the same test id and run even
            // when the test is not selected, in which case nothing is captured and the helper list
            // stays as it was.
            ObjComm.Start_Service(testCase.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> itUID_List = new List<byte>();
                // The list from EnumDecodeV_1_3 replaces the empty one, and the five literal bytes
                // are appended after it in this order before the whole list goes to
                // StartTestCase_V_1_3.
                itUID_List = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_HI);
                itUID_List.Add(0x5E);
                itUID_List.Add(0xF8);
                itUID_List.Add(0x3A);
                itUID_List.Add(0x59);
                itUID_List.Add(0xB2);
                ObjComm.StartTestCase_V_1_3(13, CoilType.PRIMARY_COIL, SectionID.Negotiation, false, true, itUID_List);
                // The primary coil is started, kept running for 500 ms, then stopped, all before
                // the wait for messages begins.
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY_COIL, true, true);
                // Blocks until the elements described by AddStatusMsgs are seen, counting from the
                // current iFWmsupdateCount; the captured messages are then wrapped in a helper
                // with ComplianceSubtestEnum.NONE for the primary coil.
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
            // In manual mode nothing is graded, the result object is left untouched and false is
            // returned.
            if (ModuleHelper.IsManualMode == false)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is graded; after the sub-results are added, the result
                    // object's own TestResult is passed back through UpdateTestResult.
                    ret_val = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase captured nothing, so the whole test
                    // fails with a rerun hint and no sub-results are added.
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
                // Three sub-results numbered 1 to 3: the power transfer phase, the DATA_hi packet
                // after CFG, and the reply to that packet; each is added to qITest only on a
                // branch that reaches it.
                QITestResult qiTest1 = new QITestResult("TD_8_3_13 : Verify Power Transfer Phase", 1);
                QITestResult qiTest2 = new QITestResult("TD_8_3_13 : Verify WPID/hi packet", 2);
                QITestResult qiTest3 = new QITestResult("TD_8_3_13 : Response of WPID/hi packet", 3);

                //to get expPhase with two exp encodes packets
                QIPhaseControl expPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 2, MsgType.CE_any_enum);

                // expPhase is a Power_Transfer_Phase matched with the arguments 0, 2 and
                // CE_any_enum; when none is found, only qiTest1 is reported, as FAIL.
                if (expPhase != null)
                {
                    qiTest1.UpdateTestResult(TestResult.PASS);
                    qiTest1.UpdateTestDesc("Tester sent 2 CE packets");
                    qITest.AddTest(qiTest1);
                    // The Negotiation_Phase is looked up from expPhase.index and stored as
                    // NextPhase; qiTest1 has already been added as PASS, and on the null branch
                    // below the same object is set to FAIL and added again.
                    QIPhaseControl NextPhase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl,
                       Phase_Type.Negotiation_Phase, expPhase.index);
                    if (NextPhase != null)
                    {
                        // The Configuration_Phase is looked up from the negotiation phase's index,
                        // and the first CFG packet is taken from it.
                        QIPhaseControl prevnegophase = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl,
                                                              Phase_Type.ConfigurationPhase, NextPhase.index);


                        QIMsg expCFG = ObjComm.objhelper.GetExpectedPacketfromPhase(prevnegophase, MsgType.CFG_enum, 1);
                        QIMsg expDATA = null;
                        if (expCFG != null)
                        {
                            // The packet right after the CFG is searched in the whole capture
                            // qIMsgs, not only in one phase, and is expected to be DATA_hi.
                            QIMsg CFGresp = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs,
                                               expCFG, true, MsgDecodedEnum.KnownPacket);
                            if (CFGresp != null && CFGresp.msgType == MsgType.DATA_hi_enum)
                            {
                                // The decoded MaximumGuaranteedPowerValue is compared exactly with
                                // 6.22393E+06, the same number passed to VerifyWPIDPacket below as
                                // 6223930; a mismatch fails qiTest2 and adds it alone.
                                var IDdata = ObjComm.objhelper.GetQIdecodedElement(CFGresp.iMsgElements, MsgDecodedEnum.MaximumGuaranteedPowerValue);
                                if (IDdata.DecodedVal == 6.22393E+06)
                                {
                                    expDATA = CFGresp;
                                    qiTest2.UpdateTestDesc("Tester sent WPID/hi data packet at " + ModuleHelper.FormatTime(expDATA.dStartTime));

                                    // The packet and the expected values 6223930 and 22962 go to
                                    // VerifyWPIDPacket with qiTest2; this method sets no verdict
                                    // for qiTest2 on this path, so any verdict comes from that
                                    // call.
                                    ObjComm.objhelper.VerifyWPIDPacket(qiTest2, expDATA, 6223930, 22962);
                                    qiTest2.UpdateTestDesc("WPID/hi is sent next immediate to CFG/ep data packet");
                                    // Links qiTest2 to the packet's global index and start and
                                    // stop times so the result can point at it.
                                    ModuleHelper.Map_TestResult_Index_Timing(qiTest2, expDATA.GlobalPktIndex, expDATA.dStartTime, expDATA.dStopTime);

                                    if (expDATA != null)
                                    {
                                        // The reply is searched among the negotiation phase's
                                        // messages; CC_enum or NAK passes qiTest3, any other type
                                        // fails it, and no reply fails it as well.
                                        QIMsg response = ObjComm.objhelper.GetQImessageResponse(NextPhase.qIMsgs, expDATA);
                                        if (response != null)
                                        {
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
                                    // qiTest2 and qiTest3 are added together only on the path
                                    // where the decoded value matched.
                                    qITest.AddTest(qiTest2);
                                    qITest.AddTest(qiTest3);
                                }
                                else
                                {
                                    qiTest2.UpdateTestResult(TestResult.FAIL);
                                    qiTest2.UpdateTestDesc("WPID is sent with illegal data ");
                                    qITest.AddTest(qiTest2);
                                }
                            }
                            else
                            {
                                qiTest2.UpdateTestResult(TestResult.FAIL);
                                // Covers both a null CFGresp and a packet of another type; the
                                // description names the type seen, or "no packet".
                                qiTest2.UpdateTestDesc("Tester sent " + (CFGresp != null ? CFGresp.msgType.ToString() : "no packet") + " as next immediate to FOD packet");
                                qITest.AddTest(qiTest2);
                            }
                        }
                        else
                        {
                            // Without a CFG packet in the configuration phase neither the DATA_hi
                            // check nor the reply check runs, and qiTest3 is never added.
                            qiTest2.UpdateTestDesc("Tester unable to send CFG packet,Verify the setup and rerun");
                            qiTest2.UpdateTestResult(TestResult.FAIL);
                            qITest.AddTest(qiTest2);
                        }
                    }
                    else
                    {
                        qiTest1.UpdateTestDesc("BSUT unable to enter into negotiation Phase with expected packets, Verify the setup and rerun");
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
                // An exception is only logged with the test case enum name; sub-results added
                // before it stay in qITest, and the method still returns ret_val.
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
            // Lists what waitforvalidMsgs in ExecuteTestcase waits for: DATA_hi as element 1 and
            // ControlError as element 2, each with a message for received and for still missing.
            List<StatusMessageElement> statusMsgEles = new List<StatusMessageElement>();
            StatusMessageElement message = new StatusMessageElement(MsgType.DATA_hi_enum, false, 1);
            message.strReceivedExpData = ("Tester sent WPID_HI data packet.");
            message.strNotreceivedExpData = ("Tester yet to send WPID_HI data packet, please adjust the coil!");
            statusMsgEles.Add(message);

            StatusMessageElement message2 = new StatusMessageElement(MsgType.ControlError, false, 2);
            message2.strReceivedExpData = ("Tester established communication with BSUT.");
            message2.strNotreceivedExpData = ("Tester yet to establish communication with BSUT, please adjust the coil!");
            statusMsgEles.Add(message2);

            // The list is wrapped together with the count 2, matching the number of elements added
            // above.
            StatusMessage statusmsg = new StatusMessage(statusMsgEles, 2);
            return statusmsg;
        }
        #endregion
    }
}
