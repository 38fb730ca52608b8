/*
 * Runs three variants of the TD_8_2_18 illegal-packet subtest against the tester, and each variant
 * works in the same two stages. ExecuteTestcase opens the tester service and, if the test is
 * selected, sends a parameter byte list and prompts the user through the run. It then waits for
 * the status packets named by AddStatusMsgs and stores the captured messages as a
 * QIvalidationhelper. ValidateTest then reads the first stored helper, locates phases and packets
 * in it, and records up to three numbered subtests on the test's result object. ExecuteTestcase
 * must therefore run before ValidateTest, since the helper list is filled only there.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Variant that sends an RP packet whose mode byte is 1 and then checks that the captured RP
    /// packet carries mode 1 and directly follows the configuration packet. It holds one comm
    /// object, the test details and the list of captured message sets.
    /// </summary>
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_023 : iTestCase
    {
        #region PROPERTIES
        /// <summary>
        /// Set by the caller before ExecuteTestcase or ValidateTest runs; both read TestId and
        /// TestResultObject from it without a null check.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets and sets <see cref="QI_TesterCommCfg"/> object
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Gets and sets <see cref="List{QIvalidationhelper}"/> object
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion PROPERTIES
        #region DATA MEMBER
        /// <summary>
        /// Declareation of <see cref="QI_TesterCommCfg"/> object
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Declareation of <see cref="TestCaseDetails"/> object
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Declareation of <see cref="List{QIvalidationhelper}"/> object
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        /// <summary>
        /// Constructor to initialize the remote comm object and qivalidation helper
        /// </summary>
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_023()
        {
            // The comm object comes from the static factory and the helper list starts empty, so
            // ValidateTest can tell "nothing captured" apart from "captured" by the list count
            // alone.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Execute the Illegal sub test for TD_8_2_18
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool flag = false;
            // The service is opened before the selection check and closed at the end whether or
            // not the test is selected, so every call brackets the run with one Start_Service and
            // one Stop_Service.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            // When the test is not selected, nothing is captured and the helper list stays empty;
            // a later ValidateTest outside manual mode then marks the test FAIL with the "Could
            // not capture complete messages" text.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> parameter = new List<byte>();
                // The freshly allocated list is replaced by the bytes EnumDecodeV_1_3 returns for
                // the RP selector; the three bytes appended next follow it in this order and are
                // passed unchanged to StartTestCase_V_1_3.
                parameter = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP, -1);
                // This 1 is the RP mode that ValidateTest later expects in the RP_Mode element;
                // the ILL_022 class sends 0 at the same position and expects 0.
                parameter.Add(Convert.ToByte(1));
                parameter.Add(Convert.ToByte(0x3a));
                parameter.Add(Convert.ToByte(18));
                // Starts the tester run for case 18 on the primary cell in the BPP section with
                // the byte list built above; the other arguments are passed as fixed values.
                ObjComm.StartTestCase_V_1_3(18, CoilType.Primary_Cell, SectionID.BPP, false, true, parameter, false, -1, true, 0, false, false, -1);
                // The user is asked to present the receiver before the short wait and is only told
                // the test is complete after it, so packets exchanged in between fall inside the
                // capture.
                ObjComm.Pol_UserInteractions(TestAction.Present_Series_ResonantRX, CoilType.Primary_Cell, true, true);
                ObjComm.WaitFor(500, null, false, 0, null, false); // a slight delay for the validation helper to get the status messages
                ObjComm.Pol_UserInteractions(TestAction.Test_Complete, CoilType.Primary_Cell, true, true);
                // The wait is keyed to the status list from AddStatusMsgs, which names CFG_TX and
                // ReceivedPower, the same two packets ValidateTest looks for; it also takes the
                // one-minute timing value and the current update count from the comm object.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                var qiValidation = ObjComm.Getupdatedmsgs();
                // Each run appends one helper for the primary cell with no compliance subtest; if
                // ExecuteTestcase runs more than once, later helpers are appended but ValidateTest
                // reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(qiValidation, ComplianceSubtestEnum.NONE, CoilType.Primary_Cell));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);

            // The returned flag is never changed here; the outcome of the run is recorded later on
            // testCase.TestResultObject by ValidateTest.
            return flag;
        }

        /// <summary>
        /// method to check whether there  are enough messages captured to validate the test object
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool flag = false;
            // In manual mode no validation runs, the result object is left as it is and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured set is validated, and the overload below writes its
                    // subtests into the test's own result object.
                    flag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's current TestResult back through UpdateTestResult
                    // after the subtests have been added by the call above.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase captured nothing, for example because the test
                    // was not selected; the whole test is failed with a prompt to re-run.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return flag;
        }

        #region VALIDATE TEST METHODS
        /// <summary>
        /// Perform the validation for the 8.2.18 Illegal testcase 
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Finds a Fault phase, then the first RP packet in it, then the Configuration phase
            // before it and that phase's CFG packet, and grades three subtests numbered 1 to 3.
            // When a lookup returns null, only the subtest for that step is added to qITest and
            // the remaining steps are skipped. Any exception is logged and swallowed, so subtests
            // added before it stay in the report. The returned flag stays false; results live in
            // qITest.
            bool flag = false;

            try
            {
                // The numbers 1, 2 and 3 passed with each name set the order of the RP,
                // T_terminate and configuration subtests.
                QITestResult _qiTestSubtestRP1 = new QITestResult("TD_8_2_18 : Verify RP/1 packet", 1);
                QITestResult _qiTestSubtestT_Terminate = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult _qiTestSubtestSendCfg = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);
                double T_terminate = 0;

                // This phase is the anchor for every later lookup: the configuration phase is
                // searched for before its index and the Normal phase from its index onward.
                QIPhaseControl qiphase_enterfalut = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Fault, 0, 1, MsgType.uMsgALL); // 0 indicates the first occurrence
                // With no Fault phase found, the else branch hands the whole capture to
                // ValidateIllegalPacketsTermination_Neg, sized by the ReceivedPower message
                // length, and reports the result under the RP subtest.
                if (qiphase_enterfalut != null)
                {
                    // Takes the first ReceivedPower packet inside the fault phase; this packet is
                    // used for the mode check, the ordering check and the T_terminate measurement.
                    QIMsg rpmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_enterfalut, MsgType.ReceivedPower, 1);
                    if (rpmsg != null)
                    {

                        // VerifyRPP grades the RP subtest against mode 1 first; the mode check and
                        // the ordering check below then make further updates to the same subtest
                        // object.
                        ObjComm.objhelper.VerifyRPP(_qiTestSubtestRP1, rpmsg, 1);

                        // Looks backward from the fault phase index for the most recent
                        // Configuration phase; if none is found, only the configuration subtest is
                        // added, and the RP subtest graded above is not added.
                        QIPhaseControl qiphase_Config = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, qiphase_enterfalut.index);
                        if (qiphase_Config != null)
                        {
                            // The first CFG_TX packet of that configuration phase is the reference
                            // point for the ordering check and for VerifyConfigurationPacket.
                            QIMsg cfpmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_Config, MsgType.CFG_TX, 1);
                            if (cfpmsg != null)
                            {
                                QIMsgElement msgstring = ObjComm.objhelper.GetQIdecodedElement(rpmsg.iMsgElements, MsgDecodedEnum.RP_Mode);
                                // Example: a decoded RP_Mode of 1 gives PASS with "mode as 1", and
                                // a value of 0 gives FAIL with "mode as 0"; the text has the same
                                // form either way, so only the result shows the outcome.
                                if (msgstring.ParamValue == 1)
                                {
                                    _qiTestSubtestRP1.UpdateTestResult(TestResult.PASS);
                                    _qiTestSubtestRP1.UpdateTestDesc("Tester sent RP data packet with mode as " + msgstring.ParamValue.ToString());
                                }
                                else
                                {
                                    _qiTestSubtestRP1.UpdateTestResult(TestResult.FAIL);
                                    _qiTestSubtestRP1.UpdateTestDesc("Tester sent RP data packet with mode as " + msgstring.ParamValue.ToString());
                                }

                                // Fetches the message that comes right after the CFG packet in the
                                // full captured list, using the MsgStatus decoding, so that its
                                // type can be compared with the RP packet's type.
                                QIMsg immediateMsg =ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, cfpmsg, true, MsgDecodedEnum.MsgStatus);

                                // The RP subtest is added to qITest in both branches here, after
                                // its last update, so the report holds its state at this point.
                                if (immediateMsg.msgType == rpmsg.msgType)
                                {
                                    _qiTestSubtestRP1.UpdateTestResult(TestResult.PASS);
                                    _qiTestSubtestRP1.UpdateTestDesc("RP packet is sent next after to CFG packet");
                                    qITest.AddTest(_qiTestSubtestRP1);
                                }
                                else
                                {
                                    _qiTestSubtestRP1.UpdateTestResult(TestResult.FAIL);
                                    _qiTestSubtestRP1.UpdateTestDesc("RP packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(_qiTestSubtestRP1);
                                }



                                // Searches from the fault phase index for the first Normal phase;
                                // its DET packet and the RP packet are the two packets passed to
                                // GetT_terminate.
                                QIPhaseControl qiphase_selfpowerloss = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Normal, qiphase_enterfalut.index, 1, MsgType.uMsgALL);
                                if (qiphase_selfpowerloss != null)
                                {
                                    QIMsg epmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_selfpowerloss, MsgType.DET, 1);
                                    // GetT_terminate writes its measurement and result into the
                                    // T_terminate subtest.
                                    ObjComm.objhelper.GetT_terminate(_qiTestSubtestT_Terminate, epmsg, rpmsg);
                                    qITest.AddTest(_qiTestSubtestT_Terminate);
                                }
                                else
                                {
                                    // With no Normal phase after the fault, T_terminate is not
                                    // measured; the subtest is marked NOT_RUN rather than FAIL,
                                    // with a description stating the 28ms bound.
                                    _qiTestSubtestT_Terminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    _qiTestSubtestT_Terminate.UpdateTestResult(TestResult.NOT_RUN);
                                    qITest.AddTest(_qiTestSubtestT_Terminate);
                                }

                                // The configuration packet check runs whatever the outcomes of the
                                // RP and T_terminate checks were, with 1 as its last argument.
                                ObjComm.objhelper.VerifyConfigurationPacket(_qiTestSubtestSendCfg, cfpmsg, 1);
                                qITest.AddTest(_qiTestSubtestSendCfg);
                            }
                            else
                            {
                                // The configuration phase exists but holds no CFG_TX packet; only
                                // the configuration subtest is reported, and the RP and
                                // T_terminate subtests are not added.
                                _qiTestSubtestSendCfg.UpdateTestResult(TestResult.FAIL);
                                _qiTestSubtestSendCfg.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(_qiTestSubtestSendCfg);
                            }

                        }
                        else
                        {
                            // No configuration phase was found before the fault phase.
                            _qiTestSubtestSendCfg.UpdateTestResult(TestResult.FAIL);
                            _qiTestSubtestSendCfg.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(_qiTestSubtestSendCfg);
                        }

                    }
                    else
                    {
                        // A Fault phase exists but holds no ReceivedPower packet, so only the RP
                        // subtest is reported, as FAIL.
                        _qiTestSubtestRP1.UpdateTestResult(TestResult.FAIL);
                        _qiTestSubtestRP1.UpdateTestDesc("Tester unable to send RP/1 data packet");
                        qITest.AddTest(_qiTestSubtestRP1);
                    }
                }
                else
                {
                    // The negative path covers captures where no Fault phase was found.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(_qiTestSubtestRP1, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ReceivedPower));
                    qITest.AddTest(_qiTestSubtestRP1);
                }

            }
            catch (Exception ex)
            {
                // The log line carries the test id, the method name and the exception text;
                // nothing is rethrown, so the caller receives false and whatever subtests were
                // added before the failure.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Forced, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return flag;
        }
        #endregion
        #region HELPER METHODS
        /// <summary>
        /// method to add status messages,which are to be displayed on the screen
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Builds the two status entries that waitforvalidMsgs uses to report progress on
            // screen: CFG_TX numbered 1 and ReceivedPower numbered 2, both decoded by MsgStatus.
            // Each entry has one text for "received" and one for "not yet received".
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            StatusMessageElement message = new StatusMessageElement(MsgType.CFG_TX, false, 1, MsgDecodedEnum.MsgStatus);
            message.strReceivedExpData = "Tester sent Configuration packet.";
            message.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            list.Add(message);

            StatusMessageElement message1 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.MsgStatus);
            message1.strReceivedExpData = "Tester sent RP data packet.";
            message1.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            list.Add(message1);
            return new StatusMessage(list);
        }
        #endregion
    }
    /// <summary>
    /// Same flow as the ILL_023 class, except that the RP mode byte sent is 0 and the validation
    /// expects mode 0, with the subtest named RP/0.
    /// </summary>
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_022 : iTestCase
    {
        #region PROPERTIES
        /// <summary>
        /// Must be assigned before use; both ExecuteTestcase and ValidateTest read TestId and
        /// TestResultObject from it.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets and sets <see cref="QI_TesterCommCfg"/> object
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Gets and sets <see cref="List{QIvalidationhelper}"/> object
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion PROPERTIES
        #region DATA MEMBER
        /// <summary>
        /// Declareation of <see cref="QI_TesterCommCfg"/> object
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Declareation of <see cref="TestCaseDetails"/> object
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Declareation of <see cref="List{QIvalidationhelper}"/> object
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        /// <summary>
        /// Constructor to initialize the remote comm object and qivalidation helper
        /// </summary>
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_022()
        {
            // The list starts empty, so a run that never captures leaves Count at 0 and
            // ValidateTest fails the test.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Execute the Illegal sub test for TD_8_2_18
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool flag = false;
            // Start_Service and the Stop_Service call below run even when the test is not
            // selected.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> parameter = new List<byte>();
                // The RP selector bytes come first; the mode byte and the two further bytes are
                // appended after them in this order.
                parameter = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.RP, -1);
                // Mode 0 here is matched by the RP_Mode == 0 check and by VerifyRPP's expected
                // value of 0 in ValidateTest.
                parameter.Add(Convert.ToByte(0));
                parameter.Add(Convert.ToByte(0x3a));
                parameter.Add(Convert.ToByte(18));
                // Same start call as the ILL_023 class; only the byte list differs.
                ObjComm.StartTestCase_V_1_3(18, CoilType.Primary_Cell, SectionID.BPP, false, true, parameter, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.Present_Series_ResonantRX, CoilType.Primary_Cell, true, true);
                ObjComm.WaitFor(500, null, false, 0, null, false); // a slight delay for the validation helper to get the status messages
                ObjComm.Pol_UserInteractions(TestAction.Test_Complete, CoilType.Primary_Cell, true, true);
                // The status list names CFG_TX and ReceivedPower, the packets the validation below
                // searches for.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                var qiValidation = ObjComm.Getupdatedmsgs();
                // Only index 0 of this list is validated, so helpers appended by repeated runs are
                // ignored.
                qIvalidationhelpers.Add(new QIvalidationhelper(qiValidation, ComplianceSubtestEnum.NONE, CoilType.Primary_Cell));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);

            // The flag is returned unchanged; pass or fail is recorded on the result object during
            // validation.
            return flag;
        }

        /// <summary>
        /// method to check whether there  are enough messages captured to validate the test object
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool flag = false;
            // Manual mode skips validation entirely and leaves the result object untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates only the first captured set.
                    flag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No captured set exists, so the whole test is failed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return flag;
        }

        #region VALIDATE TEST METHODS
        /// <summary>
        /// Perform the validation for the 8.2.18 Illegal testcase 
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Follows the same phase and packet search as the ILL_023 class and grades the same
            // three subtests, but against RP mode 0.
            bool flag = false;

            try
            {
                QITestResult _qiTestSubtestRP0 = new QITestResult("TD_8_2_18 : Verify RP/0 packet", 1);
                QITestResult _qiTestSubtestT_Terminate = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult _qiTestSubtestSendCfg = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);
                double T_terminate = 0;

                // The Fault phase index anchors the backward search for configuration and the
                // forward search for the Normal phase.
                QIPhaseControl qiphase_enterfalut = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Fault, 0, 1, MsgType.uMsgALL); // 0 indicates the first occurrence
                if (qiphase_enterfalut != null)
                {
                    // The first ReceivedPower packet in the fault phase is used for the mode
                    // check, the ordering check and the T_terminate measurement.
                    QIMsg rpmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_enterfalut, MsgType.ReceivedPower, 1);
                    if (rpmsg != null)
                    {

                        // Expected mode 0 here must agree with the mode byte sent in
                        // ExecuteTestcase.
                        ObjComm.objhelper.VerifyRPP(_qiTestSubtestRP0, rpmsg, 0);

                        // Without a preceding configuration phase, only the configuration subtest
                        // is reported.
                        QIPhaseControl qiphase_Config = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, qiphase_enterfalut.index);
                        if (qiphase_Config != null)
                        {
                            QIMsg cfpmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_Config, MsgType.CFG_TX, 1);
                            if (cfpmsg != null)
                            {
                                QIMsgElement msgstring = ObjComm.objhelper.GetQIdecodedElement(rpmsg.iMsgElements, MsgDecodedEnum.RP_Mode);
                                // Example: a decoded mode of 0 gives PASS; a decoded 1 gives FAIL,
                                // with "mode as 1" in the description.
                                if (msgstring.ParamValue == 0)
                                {
                                    _qiTestSubtestRP0.UpdateTestResult(TestResult.PASS);
                                    _qiTestSubtestRP0.UpdateTestDesc("Tester sent RP data packet with mode as " + msgstring.ParamValue.ToString());
                                }
                                else
                                {
                                    _qiTestSubtestRP0.UpdateTestResult(TestResult.FAIL);
                                    _qiTestSubtestRP0.UpdateTestDesc("Tester sent RP data packet with mode as " + msgstring.ParamValue.ToString());
                                }

                                // The message that comes right after the CFG packet must have the
                                // RP packet's type for the ordering check to pass.
                                QIMsg immediateMsg = ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, cfpmsg, true, MsgDecodedEnum.MsgStatus);

                                if (immediateMsg.msgType == rpmsg.msgType)
                                {
                                    _qiTestSubtestRP0.UpdateTestResult(TestResult.PASS);
                                    _qiTestSubtestRP0.UpdateTestDesc("RP packet is sent next after to CFG packet");
                                    qITest.AddTest(_qiTestSubtestRP0);
                                }
                                else
                                {
                                    _qiTestSubtestRP0.UpdateTestResult(TestResult.FAIL);
                                    _qiTestSubtestRP0.UpdateTestDesc("RP packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(_qiTestSubtestRP0);
                                }



                                // The DET packet from the first Normal phase at or after the fault
                                // index, together with the RP packet, feeds GetT_terminate.
                                QIPhaseControl qiphase_selfpowerloss = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Normal, qiphase_enterfalut.index, 1, MsgType.uMsgALL);
                                if (qiphase_selfpowerloss != null)
                                {
                                    QIMsg epmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_selfpowerloss, MsgType.DET, 1);
                                    ObjComm.objhelper.GetT_terminate(_qiTestSubtestT_Terminate, epmsg, rpmsg);
                                    qITest.AddTest(_qiTestSubtestT_Terminate);
                                }
                                else
                                {
                                    // NOT_RUN rather than FAIL is recorded when no Normal phase is
                                    // found after the fault.
                                    _qiTestSubtestT_Terminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    _qiTestSubtestT_Terminate.UpdateTestResult(TestResult.NOT_RUN);
                                    qITest.AddTest(_qiTestSubtestT_Terminate);
                                }

                                // Runs whether or not the earlier checks passed.
                                ObjComm.objhelper.VerifyConfigurationPacket(_qiTestSubtestSendCfg, cfpmsg, 1);
                                qITest.AddTest(_qiTestSubtestSendCfg);
                            }
                            else
                            {
                                _qiTestSubtestSendCfg.UpdateTestResult(TestResult.FAIL);
                                _qiTestSubtestSendCfg.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(_qiTestSubtestSendCfg);
                            }

                        }
                        else
                        {
                            _qiTestSubtestSendCfg.UpdateTestResult(TestResult.FAIL);
                            _qiTestSubtestSendCfg.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(_qiTestSubtestSendCfg);
                        }

                    }
                    else
                    {
                        _qiTestSubtestRP0.UpdateTestResult(TestResult.FAIL);
                        _qiTestSubtestRP0.UpdateTestDesc("Tester unable to send RP/0 data packet");
                        qITest.AddTest(_qiTestSubtestRP0);
                    }
                }
                else
                {
                    // With no Fault phase found, the negative validator grades the capture using
                    // the ReceivedPower message length.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(_qiTestSubtestRP0, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.ReceivedPower));
                    qITest.AddTest(_qiTestSubtestRP0);
                }

            }
            catch (Exception ex)
            {
                // Logged and swallowed; subtests added before the exception remain in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Forced, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return flag;
        }
        #endregion
        #region HELPER METHODS
        /// <summary>
        /// method to add status messages,which are to be displayed on the screen
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Two status entries in the order CFG_TX (1), then ReceivedPower (2), with messages
            // for the received and not-received cases.
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            StatusMessageElement message = new StatusMessageElement(MsgType.CFG_TX, false, 1, MsgDecodedEnum.MsgStatus);
            message.strReceivedExpData = "Tester sent Configuration packet.";
            message.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            list.Add(message);

            StatusMessageElement message1 = new StatusMessageElement(MsgType.ReceivedPower, false, 2, MsgDecodedEnum.MsgStatus);
            message1.strReceivedExpData = "Tester sent RP data packet.";
            message1.strNotreceivedExpData = "Tester yet to send RP data packet, please adjust the coil!";
            list.Add(message1);
            return new StatusMessage(list);
        }
        #endregion
    }
    /// <summary>
    /// Variant that sends the WPID_LO selector instead of an RP packet. It anchors on the first
    /// Negotiation_Phase rather than a Fault phase and checks the decoded WPID high and low values
    /// against fixed numbers. It also checks that the WPID packet directly follows the
    /// configuration packet.
    /// </summary>
    class TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_021 : iTestCase
    {
        #region PROPERTIES
        /// <summary>
        /// Must be assigned before ExecuteTestcase or ValidateTest runs.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Gets and sets <see cref="QI_TesterCommCfg"/> object
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Gets and sets <see cref="List{QIvalidationhelper}"/> object
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion PROPERTIES
        #region DATA MEMBER
        /// <summary>
        /// Declareation of <see cref="QI_TesterCommCfg"/> object
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Declareation of <see cref="TestCaseDetails"/> object
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Declareation of <see cref="List{QIvalidationhelper}"/> object
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        /// <summary>
        /// Constructor to initialize the remote comm object and qivalidation helper
        /// </summary>
        public TD_8_2_18_TEST_PTX_CPX_CFG_S05_ILL_021()
        {
            // An empty list here makes an uncaptured run fail in ValidateTest.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Execute the Illegal sub test for TD_8_2_18
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool flag = false;
            // The service is opened and later closed whether or not the test is selected.
            ObjComm.Start_Service(testCase.TestId, null, false, 95);
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> parameter = new List<byte>();
                // The byte list is exactly what EnumDecodeV_1_3 returns for Illegal_WPID_LO;
                // unlike the RP variants, no bytes are appended.
                parameter = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_WPID_LO, -1);
                ObjComm.StartTestCase_V_1_3(18, CoilType.Primary_Cell, SectionID.BPP, false, true, parameter, false, -1, true, 0, false, false, -1);
                ObjComm.Pol_UserInteractions(TestAction.Present_Series_ResonantRX, CoilType.Primary_Cell, true, true);
                ObjComm.WaitFor(500, null, false, 0, null, false); // a slight delay for the validation helper to get the status messages
                ObjComm.Pol_UserInteractions(TestAction.Test_Complete, CoilType.Primary_Cell, true, true);
                // AddStatusMsgs here names CFG_TX and WirelessPowerIDPacketMSB, which ValidateTest
                // then searches for.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                var qiValidation = ObjComm.Getupdatedmsgs();
                // Only index 0 of this list is validated later.
                qIvalidationhelpers.Add(new QIvalidationhelper(qiValidation, ComplianceSubtestEnum.NONE, CoilType.Primary_Cell));
            }
            ObjComm.Stop_Service(testCase.TestId, null, false);
            // The flag is returned unchanged; the outcome is recorded during validation.
            return flag;
        }

        /// <summary>
        /// method to check whether there  are enough messages captured to validate the test object
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool flag = false;
            // Manual mode skips validation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first captured set is validated.
                    flag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Nothing was captured, so the whole test is failed.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return flag;
        }

        #region VALIDATE TEST METHODS
        /// <summary>
        /// Perform the validation for the 8.2.18 Illegal testcase 
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // Grades three subtests numbered 1 to 3: WPID content and ordering, T_terminate
            // measured from the WPID packet, and the configuration packet. A failed lookup reports
            // only that step's subtest, and exceptions are logged and swallowed.
            bool flag = false;

            try
            {
                QITestResult _qiTestSubtestWPID = new QITestResult("TD_8_2_18 : Verify WPID/lo packet", 1);
                QITestResult _qiTestSubtestT_Terminate = new QITestResult("TD_8_2_18 : Measure T_terminate", 2);
                QITestResult _qiTestSubtestSendCfg = new QITestResult("TD_8_2_18 : Verify Configuration Packet", 3);
                double T_terminate = 0;

                // Despite its name, this variable holds the first Negotiation_Phase; its index
                // anchors the configuration and Normal phase searches.
                QIPhaseControl qiphase_enterfalut = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, 0, 1, MsgType.uMsgALL); // 0 indicates the first occurrence
                if (qiphase_enterfalut != null)
                {
                    // The first WirelessPowerIDPacketMSB packet in that phase supplies the values,
                    // the ordering check and the T_terminate start point; if it is missing, only
                    // the WPID subtest is reported, as FAIL.
                    QIMsg wpidmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_enterfalut, MsgType.WirelessPowerIDPacketMSB, 1);
                    if (wpidmsg != null)
                    {
                        // The configuration phase is searched backward from the negotiation phase
                        // index.
                        QIPhaseControl qiphase_Config = ObjComm.objhelper.GetPreviousQIPhase(qIvalidationhelper.QIPhaseControl, Phase_Type.Configuration, qiphase_enterfalut.index);
                        if (qiphase_Config != null)
                        {
                            QIMsg cfpmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_Config, MsgType.CFG_TX, 1);
                            if (cfpmsg != null)
                            {
                                // Both WPID_HI and WPID_LO are decoded from the same packet.
                                QIMsgElement hi = ObjComm.objhelper.GetQIdecodedElement(wpidmsg.iMsgElements, MsgDecodedEnum.WPID_HI);
                                QIMsgElement lo = ObjComm.objhelper.GetQIdecodedElement(wpidmsg.iMsgElements, MsgDecodedEnum.WPID_LO);
                                // Only an exact match of both decoded values with these two
                                // constants gives PASS; the descriptions carry the high value with
                                // the packet start time in milliseconds, and the low value under
                                // the CRC label.
                                if (hi.ParamValue == 2330273 && lo.ParamValue == 21446)
                                {
                                    _qiTestSubtestWPID.UpdateTestResult(TestResult.PASS);
                                    _qiTestSubtestWPID.UpdateTestDesc("Tester sent WPID data packet is " + hi.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(wpidmsg.dStartTime, Units.MS));

                                    _qiTestSubtestWPID.UpdateTestDesc("Tester sent WPID packet With CRC value " + lo.ParamValue.ToString());
                                }
                                else
                                {
                                    _qiTestSubtestWPID.UpdateTestResult(TestResult.FAIL);
                                    _qiTestSubtestWPID.UpdateTestDesc("Tester sent WPID data packet is " + hi.ParamValue.ToString() + " at " + ModuleHelper.FormatTime(wpidmsg.dStartTime, Units.MS));

                                    _qiTestSubtestWPID.UpdateTestDesc("Tester sent WPID packet With CRC value " + lo.ParamValue.ToString());
                                }
                               // Takes the message that comes right after the CFG packet in the
                               // full captured list, decoded by MsgStatus.
                               QIMsg immediateMsg= ObjComm.objhelper.GetImmediateQImsg(qIvalidationhelper.qIMsgs, cfpmsg, true, MsgDecodedEnum.MsgStatus);
                                // Attaches that message's global packet index and start and stop
                                // times to the WPID subtest, which the RP variants do not do.
                                ModuleHelper.Map_TestResult_Index_Timing(_qiTestSubtestWPID, immediateMsg.GlobalPktIndex, immediateMsg.dStartTime, immediateMsg.dStopTime);

                                // PASS only when the message after the CFG packet has the WPID
                                // packet's type; the subtest is added to qITest in both branches.
                                if (immediateMsg.msgType == wpidmsg.msgType)
                                {
                                    _qiTestSubtestWPID.UpdateTestResult(TestResult.PASS);
                                    _qiTestSubtestWPID.UpdateTestDesc("WPID packet is sent next after to CFG packet");
                                    qITest.AddTest(_qiTestSubtestWPID);
                                }
                                else
                                {
                                    _qiTestSubtestWPID.UpdateTestResult(TestResult.FAIL);
                                    _qiTestSubtestWPID.UpdateTestDesc("WPID packet is not sent next after to CFG packet, Verify the setup and rerun");
                                    qITest.AddTest(_qiTestSubtestWPID);
                                }



                                // Searches for the first Normal phase from the negotiation phase
                                // index onward.
                                QIPhaseControl qiphase_selfpowerloss = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Normal, qiphase_enterfalut.index, 1, MsgType.uMsgALL);
                                if (qiphase_selfpowerloss != null)
                                {
                                    QIMsg epmsg = ObjComm.objhelper.GetExpectedPacketfromPhase(qiphase_selfpowerloss, MsgType.DET, 1);
                                    // T_terminate is measured between the DET packet and the WPID
                                    // packet, not an RP packet.
                                    ObjComm.objhelper.GetT_terminate(_qiTestSubtestT_Terminate, epmsg, wpidmsg);
                                    qITest.AddTest(_qiTestSubtestT_Terminate);
                                }
                                else
                                {
                                    // With no Normal phase found, the subtest is marked NOT_RUN
                                    // with the 28ms description.
                                    _qiTestSubtestT_Terminate.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                    _qiTestSubtestT_Terminate.UpdateTestResult(TestResult.NOT_RUN);
                                    qITest.AddTest(_qiTestSubtestT_Terminate);
                                }

                                // The configuration packet check runs whatever the WPID and
                                // T_terminate outcomes were.
                                ObjComm.objhelper.VerifyConfigurationPacket(_qiTestSubtestSendCfg, cfpmsg, 1);
                                qITest.AddTest(_qiTestSubtestSendCfg);
                            }
                            else
                            {
                                // The configuration phase exists but holds no CFG_TX packet; only
                                // the configuration subtest is reported.
                                _qiTestSubtestSendCfg.UpdateTestResult(TestResult.FAIL);
                                _qiTestSubtestSendCfg.UpdateTestDesc("Tester unable to send CFG packet, verify the set up and rerun.");
                                qITest.AddTest(_qiTestSubtestSendCfg);
                            }

                        }
                        else
                        {
                            // No configuration phase was found before the negotiation phase.
                            _qiTestSubtestSendCfg.UpdateTestResult(TestResult.FAIL);
                            _qiTestSubtestSendCfg.UpdateTestDesc("BSUT unable to enter configuration phase, Verify the setup and rerun");
                            qITest.AddTest(_qiTestSubtestSendCfg);
                        }

                    }
                    else
                    {
                        _qiTestSubtestWPID.UpdateTestResult(TestResult.FAIL);
                        _qiTestSubtestWPID.UpdateTestDesc("Tester unable to send WPID/lo data packet");
                        qITest.AddTest(_qiTestSubtestWPID);
                    }
                }
                else
                {
                    // With no negotiation phase found, the negative validator grades the capture
                    // using the WPID message length and reports under the WPID subtest.
                    ObjComm.objhelper.ValidateIllegalPacketsTermination_Neg(_qiTestSubtestWPID, qIvalidationhelper, EnumHelper.GetMsgLengthfromEnum(MsgType.WirelessPowerIDPacketMSB));
                    qITest.AddTest(_qiTestSubtestWPID);
                }

            }
            catch (Exception ex)
            {
                // Logs the test id and the exception without rethrowing; the caller receives
                // false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Forced, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return flag;
        }
        #endregion
        #region HELPER METHODS
        /// <summary>
        /// method to add status messages,which are to be displayed on the screen
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            // Status entries are CFG_TX (1), then WirelessPowerIDPacketMSB (2), matching the
            // packets ValidateTest looks for in this variant.
            List<StatusMessageElement> list = new List<StatusMessageElement>();
            StatusMessageElement message = new StatusMessageElement(MsgType.CFG_TX, false, 1, MsgDecodedEnum.MsgStatus);
            message.strReceivedExpData = "Tester sent Configuration packet.";
            message.strNotreceivedExpData = "Tester yet to send configuration packet, please adjust the coil!";
            list.Add(message);

            // The second entry's texts name WPID/lo, although the tracked message type is
            // WirelessPowerIDPacketMSB.
            StatusMessageElement message1 = new StatusMessageElement(MsgType.WirelessPowerIDPacketMSB, false, 2, MsgDecodedEnum.MsgStatus);
            message1.strReceivedExpData = "Tester sent WPID/lo data packet.";
            message1.strNotreceivedExpData = "Tester yet to send WPID/lo data packet, please adjust the coil!";
            list.Add(message1);
            return new StatusMessage(list);
        }
        #endregion
    }
}
