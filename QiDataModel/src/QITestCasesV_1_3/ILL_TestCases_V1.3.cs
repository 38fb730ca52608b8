/*
 * Two test cases, each with the same flow, drive a tester that loops one packet type with a random
 * payload: ADT/3o in the first class and ADT/4e in the second. They capture the messages exchanged
 * with the BSUT and grade them. ExecuteTestcase sets up and starts the tester, prompts the coil
 * adjustments, waits for update messages and appends the captured messages to qIvalidationhelpers.
 * ValidateTest() then hands the first stored capture to its overload. The overload adds three
 * sub-results to the test result object: control error, looped-packet timing and count, and power
 * termination. Both methods use the shared ObjComm, and ExecuteTestcase must run before
 * ValidateTest for there to be anything to grade.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCasesV_1_3
{
    // TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_020 - Illegal(0x37) Packet with Random Payload
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_020 : iTestCase
    {
        #region Veriables
        /// <summary>
        /// Tester communication object taken from QI_TesterCommCfg.GetTesterCommCfgObject(false) in
        /// the constructor; every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase; it must be assigned before ExecuteTestcase or ValidateTest,
        /// because both dereference its TestId and TestResultObject.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures collected by ExecuteTestcase; each run appends one entry, and ValidateTest
        /// reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Members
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
        /// <summary>
        /// Replacing the list with null would make the Add in ExecuteTestcase and the Count check
        /// in ValidateTest throw, so callers should assign a list.
        /// </summary>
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
        #endregion Members

        #region Constructor
        /// <summary>
        /// Builds the tester link and an empty capture list, so a fresh instance has nothing to
        /// validate until ExecuteTestcase has run.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_020()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion 

        #region Methods


        /// <summary>
        /// This Method collects the Actual Info from the DTS and return it to test engine.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Nothing reassigns this, so the method returns false on every path; callers should
            // not read the return value as the test outcome.
            bool result = default;
            // Start_Service and Stop_Service bracket the run and are called even when the test is
            // not selected.
            ObjComm.Start_Service(testCase.TestId);
            // When the test is unselected, no capture is appended, so a later automatic
            // ValidateTest takes its else branch and reports FAIL with the "Could not capture"
            // text.
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region Auto Tester Setup

                //Create CE Test packet
                List<TeldeVio.QiPacket> CEPackets = new List<TeldeVio.QiPacket>();
                // The packet's header byte comes from converting the ADT_3o control value to a
                // byte, and its payload is seeded from UpdatePayload for the same control value.
                TeldeVio.QiPacket p1 = new TeldeVio.QiPacket(5, 0, Convert.ToByte(TeldeVio.Control.ADT_3o), 0);
                p1.payload = new List<Byte>();
                p1.payload.AddRange(ObjComm.objhelper.UpdatePayload(TeldeVio.Control.ADT_3o));
                p1.PreambleCount = 0;
                // With random payload enabled and a preamble count of zero, the tester sends this
                // ADT/3o packet with varying payload bytes on each loop.
                p1.enableRandomPayload = true;
                CEPackets.Add(p1);


                // Clears the previous test case so that only the single ADT/3o packet is looped
                // from here on.
                ObjComm.objTester.ClearPrevTestCase();
                // Loads the one-element list into the tester loop before StartTestCase_V_1_3
                // begins the run.
                ObjComm.objTester.LoopPacketwithTimer(false, TeldeVio.ModeFieldValues.NONE, CEPackets);

                //Start Running Test case
                ObjComm.StartTestCase_V_1_3((int)TeldeVio.Timer.T_In_test, AppFrameWork.CoilType.PRIMARY);
                //Remove L test Margin coil from Tx B
                ObjComm.Pol_UserInteractions(TestAction.Adjust_Coil_L_Margin, AppFrameWork.CoilType.PRIMARY, true);
                // Short pause between the two coil prompts so the first adjustment takes effect
                // before the PTx position prompt.
                ObjComm.WaitFor(500);
                // Adjust PTx coil from X to A
                ObjComm.Pol_UserInteractions(TestAction.Neg_PTx_To_A, AppFrameWork.CoilType.PRIMARY);

                //Validate data, need to wait for update messages count
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Snapshots the updated messages after the wait and tags the capture with
                // ComplianceSubtestEnum.NONE; the overload later reads both its phase list and its
                // flat message list.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));

                #endregion Auto Tester Setup
            }

            // Runs after the capture, whether or not the test was selected.
            ObjComm.Stop_Service(testCase.TestId);
            return result;
        }

        /// <summary>
        /// This Method compares the Expected power transfer results with Actual results Received and updates test result.
        /// </summary>
        public bool ValidateTest()
        {
            // Stays false on all paths, because the overload never sets its own result to true.
            bool res = false;
            // In manual mode this method changes nothing and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means ExecuteTestcase did not capture anything, so the test fails
                // outright with a setup hint.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is graded; entries appended by repeated
                    // ExecuteTestcase runs are ignored.
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Pushes the object's current TestResult back through UpdateTestResult after
                    // the overload has added its sub-tests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return res;
        }

        /// <summary>
        /// This function validates the Test results obtained from Actual and Updates Test Case Result.
        /// </summary>
        /// <param name="qITest">QITestresult Instance to which the validation results are added</param>
        /// <param name="qIvalidationhelper">validation Helper payload containing update messages</param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // The return value is never changed below; the verdicts are recorded only through the
            // QITestResult objects added to qITest.
            bool res = false; //Default result is fail
            try
            {
                #region Variables
                // Three sub-results, numbered 1 to 3, for the control error, the looped ADT/3o
                // packet and the termination check; each is added to qITest only on the paths that
                // reach it.
                QITestResult qITest_Control_Error = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult qITest_CE_Power_Pkt = new QITestResult("TD_8_4_5 : Verify ADT/3o packet", 2);
                QITestResult qITest_t_terminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                #endregion Variables

                // Looks up the power transfer phase in the capture; if none is found, only the
                // control-error sub-result is added, carrying the failure.
                QIPhaseControl CE_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20);
                if (CE_Phase != null)
                {
                    // The first control error in the phase is the reference time for the ADT/3o
                    // timing window below.
                    QIMsg CE_Error_Pkt1 = ObjComm.objhelper.GetExpectedPacketfromPhase(CE_Phase, MsgType.ControlError, 1);
                    if (CE_Error_Pkt1 != null)
                    {
                        // The same start time is passed as both timing values, so the sub-result
                        // shows a single instant.
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_Control_Error, CE_Error_Pkt1.GlobalPktIndex, CE_Error_Pkt1.dStartTime, CE_Error_Pkt1.dStartTime);
                        qITest_Control_Error.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(qITest_Control_Error);
                        //validate the power packet and check the timing
                        var Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CE_Phase, MsgType.ADT_3o);
                        // If no ADT/3o packet is in the phase, the else branch grades termination
                        // from the last message of the phase instead.
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_CE_Power_Pkt, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);

                            // The packet must start strictly inside the window. Example: a control
                            // error at 100 gives limits 102 and 108; a start at 105 passes, while
                            // 102 or 108 fail.
                            if (Illegal_pkt.dStartTime < (CE_Error_Pkt1.dStartTime + 8) && Illegal_pkt.dStartTime > (CE_Error_Pkt1.dStartTime + 2))
                                qITest_CE_Power_Pkt.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_CE_Power_Pkt.UpdateTestResult(TestResult.FAIL);

                            // The description reports the actual start time against the same two
                            // limits used in the check, both formatted with Units.MS.
                            qITest_CE_Power_Pkt.UpdateTestDesc("Tester sent ADT/3o packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.MS) +
                                " Limits[ " + ModuleHelper.FormatTime(CE_Error_Pkt1.dStartTime + 2, Units.MS) + "~" + ModuleHelper.FormatTime(CE_Error_Pkt1.dStartTime + 8, Units.MS) + " ]");

                            // Collects every ADT/3o message in the phase, including the one
                            // checked above, and moves Illegal_pkt to the last one in list order.
                            // The termination search then measures from the final looped packet.
                            var Illegal_List = CE_Phase.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_3o);
                            if (Illegal_List.Count > 0)
                                Illegal_pkt = Illegal_List.Last();
                            else
                               Illegal_pkt = null;
                            qITest_CE_Power_Pkt.UpdateTestDesc("Tester sent " + Illegal_List.Count.ToString() + " consecutive ADT/3o packets.");
                            // Checks the spacing of the collected ADT/3o packets with the
                            // arguments 5000 and 3000, writing its outcome into the packet
                            // sub-result.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_CE_Power_Pkt, Illegal_List, 5000, 3000);
                            qITest.AddTest(qITest_CE_Power_Pkt);
                            //check for T termination
                            var t_terminate = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.T_terminate_1 && x.dStartTime > Illegal_pkt.dStartTime);
                            if (t_terminate != null)
                            {
                                // Fills the termination sub-result from the termination message
                                // and the last ADT/3o packet.
                                ObjComm.objhelper.GetT_terminate(qITest_t_terminate, t_terminate, Illegal_pkt);
                                // Finds the Configuration message that precedes the termination
                                // index; it anchors the 60 limit below.
                                var cfg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PowerTransfer_A1_High_level, 0, t_terminate.iMsgInd);
                                // Verifying power is removed with in One min after CFG message start
                                double tLL = t_terminate.dStartTime;
                                // If no configuration message is found, cfgStart and tResp are
                                // null, the lifted comparison below is false, and no failure is
                                // recorded here.
                                double? cfgStart = cfg?.dStartTime;
                                double? tResp = tLL - cfgStart;
                                double limit = 60; // in Sec
                                // Example: with a configuration message at 10 and termination at
                                // 75, tResp is 65, which exceeds 60, so the sub-result fails; at
                                // 70 it would be exactly 60 and not fail.
                                if (tResp > limit)
                                {
                                    qITest_t_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    qITest_t_terminate.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(qITest_t_terminate);
                            }
                            else
                            {
                                // No termination after the looped packets is graded as the BSUT
                                // keeping power.
                                qITest_t_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qITest_t_terminate.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qITest_t_terminate);
                            }
                        }
                        else
                        {
                            // Without an ADT/3o packet, the last message of the power transfer
                            // phase becomes the reference point for termination.
                            var lastQIMsg = CE_Phase.qIMsgs.Last();

                            #region Start building interface connection phase
                            // Looks for an Interface_Connection phase after the power transfer
                            // phase's index; the T_terminate_1 is taken from that phase.
                            var interfaceconnection_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Interface_Connection, CE_Phase.index, 1);
                            if (interfaceconnection_Phase != null)
                            {
                                var IdSegment_MSG = ObjComm.objhelper.GetExpectedPacketfromPhase(interfaceconnection_Phase, MsgType.T_terminate_1);
                                // The ADT/3o message length from EnumHelper is passed so that the
                                // helper can grade termination relative to an illegal packet of
                                // that size.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITest_t_terminate, lastQIMsg, IdSegment_MSG, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_3o));

                            }
                            else
                            {
                                qITest_t_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qITest_t_terminate.UpdateTestResult(TestResult.FAIL);
                            }
                            // The termination sub-result is added on both branches of this block.
                            qITest.AddTest(qITest_t_terminate);
                            #endregion

                        }
                    }
                    else
                    {
                        // Without a control error, the packet and termination sub-results are
                        // never built or added.
                        qITest_Control_Error.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        qITest_Control_Error.UpdateTestResult(TestResult.FAIL);
                        // We should not Upadte test case Result.
                        qITest.AddTest(qITest_Control_Error);
                    }
                }
                else
                {
                    // No power transfer phase means neither the control error nor the looped
                    // packet can be judged.
                    qITest_Control_Error.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/3o,Verify the setup and re run");
                    qITest_Control_Error.UpdateTestResult(TestResult.FAIL);
                    // We should not Upadte test case Result.
                    qITest.AddTest(qITest_Control_Error);
                }

            }
            catch (Exception Ex)
            {
                // Any exception in the checks is logged with the test id, and the method still
                // returns false. Sub-results added before the throw stay on qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Builds the two expected messages shown while ExecuteTestcase waits: the control error
        /// first, then the looped ADT/3o packet, each with texts for the received and
        /// not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> masters = new List<StatusMessageElement>();

            // Order 1: the control error is expected before the looped data packet.
            StatusMessageElement n_2 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ALL);
            n_2.strReceivedExpData = "Tester establishes Communication with BSUT.";
            n_2.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            masters.Add(n_2);

            // Order 2: the ADT/3o packet is expected after the control error.
            StatusMessageElement n1 = new StatusMessageElement(MsgType.ADT_3o, false, 2, MsgDecodedEnum.ALL);
            n1.strReceivedExpData = "Tester sent ADT/3o data packet.";
            n1.strNotreceivedExpData = "Tester yet to send ADT/3o data packet, please adjust the coil!";
            masters.Add(n1);

            return new StatusMessage(masters);
        }
        #endregion Methods
    }

    // TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_021 - Illegal(0x46) Packet with Random Payload
    class TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_021 : iTestCase
    {
        #region Veriables
        /// <summary>
        /// Shared tester link for this ADT/4e case, set up in the constructor as in the first
        /// class.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Appended to by ExecuteTestcase and read at index 0 by ValidateTest.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        #endregion

        #region Members
        /// <summary>
        /// Must be set before either test method runs, because both use TestId and
        /// TestResultObject.
        /// </summary>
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
        #endregion Members

        #region Constructor
        /// <summary>
        /// Starts with an empty capture list, so validating before executing takes the "Could not
        /// capture" failure path.
        /// </summary>
        public TD_8_4_5_TEST_PTX_CPX_POW_S11_ILL_021()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Methods

        /// <summary>
        /// This Method collects the Actual Info from the DTS and return it to test engine.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Returned unchanged, so this method yields false on every path.
            bool result = default;
            ObjComm.Start_Service(testCase.TestId);
            // An unselected test skips all tester work but still stops the service below.
            if (testCase.TestResultObject.m_IsSelected)
            {
                #region Auto Tester Setup

                //Create CE Test packet
                List<TeldeVio.QiPacket> CEPackets = new List<TeldeVio.QiPacket>();
                // The only difference from the first class: ADT_4e supplies both the header byte
                // and the payload seed.
                TeldeVio.QiPacket p1 = new TeldeVio.QiPacket(5, 0, Convert.ToByte(TeldeVio.Control.ADT_4e), 0);
                p1.payload = new List<Byte>();
                p1.payload.AddRange(ObjComm.objhelper.UpdatePayload(TeldeVio.Control.ADT_4e));
                p1.PreambleCount = 0;
                // Random payload with no preamble, looped exactly as in the ADT/3o case.
                p1.enableRandomPayload = true;
                CEPackets.Add(p1);


                // Clearing first keeps packets from a previous case out of this loop.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.LoopPacketwithTimer(false, TeldeVio.ModeFieldValues.NONE, CEPackets);

                //Start Running Test case
                ObjComm.StartTestCase_V_1_3((int)TeldeVio.Timer.T_In_test, AppFrameWork.CoilType.PRIMARY);
                //Remove L test Margin coil from Tx B
                ObjComm.Pol_UserInteractions(TestAction.Adjust_Coil_L_Margin, CoilType.PRIMARY, true);
                // Gives the margin-coil adjustment time before the PTx position prompt.
                ObjComm.WaitFor(500);
                // Adjust PTx coil from X to A
                ObjComm.Pol_UserInteractions(TestAction.Neg_PTx_To_A, CoilType.PRIMARY);

                //Validate data, need to wait for update messages count
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Only the first capture stored here is later validated.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));

                #endregion Auto Tester Setup
            }

            ObjComm.Stop_Service(testCase.TestId);
            return result;
        }

        /// <summary>
        /// This Method compares the Expected power transfer results with Actual results Received and updates test result.
        /// </summary>
        public bool ValidateTest()
        {
            bool res = false;
            // Manual mode leaves the result untouched and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Grades the first capture and then re-applies the aggregated result.
                    res = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty capture list becomes a FAIL with a setup hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }

            return res;
        }

        /// <summary>
        /// This function validates the Test results obtained from Actual and Updates Test Case Result.
        /// </summary>
        /// <param name="qITest">QITestresult Instance to which the validation results are added</param>
        /// <param name="qIvalidationhelper">validation Helper payload containing update messages</param>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Never changed, so the overload always returns false; the outcome lives in qITest.
            bool res = false; //Default result is fail
            try
            {
                #region Variables
                QITestResult qITest_Control_Error = new QITestResult("TD_8_4_5 : Verify Control Error packet", 1);
                QITestResult qITest_CE_Power_Pkt = new QITestResult("TD_8_4_5 : Verify ADT/4e packet", 2);
                QITestResult qITest_t_terminate = new QITestResult("TD_8_4_5 : Verify T-terminate", 3);
                #endregion Variables

                // Same phase lookup as in the ADT/3o case; a missing phase fails only the
                // control-error sub-result.
                QIPhaseControl CE_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 20);
                if (CE_Phase != null)
                {
                    // The first control error in the phase anchors the ADT/4e timing window.
                    QIMsg CE_Error_Pkt1 = ObjComm.objhelper.GetExpectedPacketfromPhase(CE_Phase, MsgType.ControlError, 1);
                    if (CE_Error_Pkt1 != null)
                    {
                        ModuleHelper.Map_TestResult_Index_Timing(qITest_Control_Error, CE_Error_Pkt1.GlobalPktIndex, CE_Error_Pkt1.dStartTime, CE_Error_Pkt1.dStartTime);
                        qITest_Control_Error.UpdateTestResult(TestResult.PASS);
                        qITest.AddTest(qITest_Control_Error);

                        //validate the power packet and check the timing
                        var Illegal_pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(CE_Phase, MsgType.ADT_4e);
                        // If no ADT/4e packet is present, termination is graded from the last
                        // phase message in the else branch.
                        if (Illegal_pkt != null)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(qITest_CE_Power_Pkt, Illegal_pkt.GlobalPktIndex, Illegal_pkt.dStartTime, Illegal_pkt.dStartTime);
                            // Strict window, for example a control error at 50 gives 52 to 58,
                            // both exclusive.
                            if (Illegal_pkt.dStartTime < (CE_Error_Pkt1.dStartTime + 8) && Illegal_pkt.dStartTime > (CE_Error_Pkt1.dStartTime + 2))
                                qITest_CE_Power_Pkt.UpdateTestResult(TestResult.PASS);
                            else
                                qITest_CE_Power_Pkt.UpdateTestResult(TestResult.FAIL);
                            qITest_CE_Power_Pkt.UpdateTestDesc("Tester sent ADT/4e packet at " + ModuleHelper.FormatTime(Illegal_pkt.dStartTime, Units.MS) +
                                " Limits[ " + ModuleHelper.FormatTime(CE_Error_Pkt1.dStartTime + 2, Units.MS) + "~" + ModuleHelper.FormatTime(CE_Error_Pkt1.dStartTime + 8, Units.MS) + " ]");

                            // Illegal_pkt becomes the last ADT/4e message in the phase, so
                            // termination is measured from the final looped packet.
                            var Illegal_List = CE_Phase.qIMsgs.FindAll(x => x.msgType == MsgType.ADT_4e);
                            if (Illegal_List.Count > 0)
                                Illegal_pkt = Illegal_List.Last();
                            else
                                Illegal_pkt = null;
                            qITest_CE_Power_Pkt.UpdateTestDesc("Tester sent " + Illegal_List.Count.ToString() + " consecutive ADT/4e packets.");
                            // Same spacing check, with arguments 5000 and 3000, applied to the
                            // ADT/4e list.
                            ObjComm.objhelper.ValidateConsecutivePacketTiming(qITest_CE_Power_Pkt, Illegal_List, 5000, 3000);
                            qITest.AddTest(qITest_CE_Power_Pkt);
                            //check for T termination
                            var t_terminate = qIvalidationhelper.qIMsgs.Find(x => x.msgType == MsgType.T_terminate_1 && x.dStartTime > Illegal_pkt.dStartTime);
                            if (t_terminate != null)
                            {
                                ObjComm.objhelper.GetT_terminate(qITest_t_terminate, t_terminate, Illegal_pkt);
                                // The preceding Configuration message is the start point for the
                                // 60 limit.
                                var cfg = ObjComm.objhelper.GetPrevQImessage(qIvalidationhelper.qIMsgs, false, MsgType.Configuration, MsgCategory.PowerTransfer_A1_High_level, 0, t_terminate.iMsgInd);
                                // Verifying power is removed with in One min after CFG message start
                                double tLL = t_terminate.dStartTime;
                                double? cfgStart = cfg?.dStartTime;
                                // Null when no configuration message is found, in which case the
                                // comparison below is false and nothing fails here.
                                double? tResp = tLL - cfgStart;
                                double limit = 60; // in Sec
                                // Example: a configuration message at 0 and termination at 61 give
                                // 61, which is over 60 and fails.
                                if (tResp > limit)
                                {
                                    qITest_t_terminate.UpdateTestDesc("BSUT failed to detach within 1min after the start of CFG packet");
                                    qITest_t_terminate.UpdateTestResult(TestResult.FAIL);
                                }
                                qITest.AddTest(qITest_t_terminate);
                            }
                            else
                            {
                                // Missing termination is recorded as a FAIL of sub-result 3.
                                qITest_t_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qITest_t_terminate.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qITest_t_terminate);
                            }
                        }
                        else
                        {
                            // Reference point when the phase holds no ADT/4e packet.
                            var lastQIMsg = CE_Phase.qIMsgs.Last();

                            #region Start building interface connection phase
                            // Only an Interface_Connection phase after the power transfer phase's
                            // index is considered.
                            var interfaceconnection_Phase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Interface_Connection, CE_Phase.index, 1);
                            if (interfaceconnection_Phase != null)
                            {
                                var IdSegment_MSG = ObjComm.objhelper.GetExpectedPacketfromPhase(interfaceconnection_Phase, MsgType.T_terminate_1);
                                // Uses the ADT/4e message length for the termination grading.
                                ObjComm.objhelper.ValidateIllegalPacketsTermination_PT(qITest_t_terminate, lastQIMsg, IdSegment_MSG, EnumHelper.GetMsgLengthfromEnum(MsgType.ADT_4e));

                            }
                            else
                            {
                                qITest_t_terminate.UpdateTestDesc("BSUT didn't removed power signal");
                                qITest_t_terminate.UpdateTestResult(TestResult.FAIL);
                            }
                            qITest.AddTest(qITest_t_terminate);
                            #endregion

                        }
                    }
                    else
                    {
                        // Failure is recorded only in the control-error sub-result; the other two
                        // are not added.
                        qITest_Control_Error.UpdateTestDesc("Tester unable to send CE packets,Verify the setup and re run");
                        qITest_Control_Error.UpdateTestResult(TestResult.FAIL);
                        // We should not Upadte test case Result.
                        qITest.AddTest(qITest_Control_Error);
                    }
                }
                else
                {
                    // Without a power transfer phase, only the control-error failure is reported.
                    qITest_Control_Error.UpdateTestDesc("BSUT could not enter into Power Transfer phase with ADT/4e,Verify the setup and re run");
                    qITest_Control_Error.UpdateTestResult(TestResult.FAIL);
                    // We should not Upadte test case Result.
                    qITest.AddTest(qITest_Control_Error);
                }
            }
            catch (Exception Ex)
            {
                // Exceptions are logged with the test id; sub-results already added remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + "--> ValidateTest()" + Ex.ToString());
            }
            return res;
        }

        /// <summary>
        /// Expected-message list for the ADT/4e wait, with the control error at order 1 and the
        /// ADT/4e packet at order 2.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> masters = new List<StatusMessageElement>();

            StatusMessageElement n_2 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ALL);
            n_2.strReceivedExpData = "Tester establishes Communication with BSUT.";
            n_2.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            masters.Add(n_2);

            // Watches for the looped ADT/4e packet after the control error.
            StatusMessageElement n1 = new StatusMessageElement(MsgType.ADT_4e, false, 2, MsgDecodedEnum.ALL);
            n1.strReceivedExpData = "Tester sent ADT/4e data packet.";
            n1.strNotreceivedExpData = "Tester yet to send ADT/4e data packet, please adjust the coil!";
            masters.Add(n1);

            return new StatusMessage(masters);
        }
        #endregion Methods
    }
}
