/*
 * Runs and checks one compliance case: the tester injects a specific-request packet with header
 * value 5 and reping value 0, and the device's reply is judged. ExecuteTestcase opens a service
 * session, builds the payload, starts case 21 on coil APP1, drives two user prompts, waits for
 * traffic and keeps the capture as one QIvalidationhelper. ValidateTest judges only the first
 * stored helper, so it depends on ExecuteTestcase having run first on the same instance. Up to
 * three numbered sub-results are added under the case's result object.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase has to be assigned before ExecuteTestcase or ValidateTest runs, because both use
    /// testCase.TestId or TestResultObject directly.
    /// </summary>
    class TD_8_3_21_TEST_PTX_CPX_NEG_S08_REP_002 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;              // The object to access the tester
        public TestCaseDetails testCase                         // Details of the test-case to be executed - test results and logs are also contained
        {
            get { return testObj; }
            set { testObj = value; }
        }
        
        public QI_TesterCommCfg ObjComm                         // The object to access the tester
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;                 // Details of the test-case to be executed - test results and logs are also contained

        public List<QIvalidationhelper> qIvalidationhelpers     // The object needed to validate the test
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        /// <summary>
        /// Backs qIvalidationhelpers. Each selected run appends one helper, and validation reads
        /// index 0 only.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        
        /// <summary>
		/// Constructor
		/// </summary>
		public TD_8_3_21_TEST_PTX_CPX_NEG_S08_REP_002()
        {
            // The list starts empty; ValidateTest treats an empty list as a failed capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Test execution requirements
        /// </summary>
		public bool ExecuteTestcase() 
		{
            bool pass = false;

            // Opens the service for this test id. Stop_Service below closes it on both the
            // selected and unselected paths.
            ObjComm.Start_Service(testCase.TestId, null);


            // When the case is not selected, no payload is sent and no helper is stored.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstbytes = new List<byte>();

                // The payload is the SRQ prefix from EnumDecodeV_1_3 plus 0x05 and 0x00.
                // Validation later expects header 5 and reping value 0, the decimal forms of these
                // two bytes.
                lstbytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ,-1);
                lstbytes.Add(0x05);
                lstbytes.Add(0x00);

                // Case 21 on coil APP1 carries the payload; 21 matches the TD_8_3_21 labels of the
                // sub-results.
                ObjComm.StartTestCase_V_1_3(21, CoilType.APP1, SectionID.NP_TP, false, true, lstbytes, false, -1, true, 0, false, false, -1);

                // Coil placement is prompted before the APP1 injection prompt, with WaitFor(500)
                // in between.
                ObjComm.Pol_UserInteractions(TestAction.placecoil_packetinjection, CoilType.NONE);

                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.corepacketInjection, CoilType.APP1);

                // Waits using the limits 10 and 180 and the current iFWmsupdateCount, and shows
                // the SpecificRequest hint built by AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stored even if the wait ended without the packet, so that ValidateTest can
                // report which step failed.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.APP1));


            }
            ObjComm.Stop_Service(testCase.TestId);
            return pass;
        }

        /// <summary>
        /// Validations requirements
        /// </summary>
        public bool ValidateTest()
        {
            bool pass = false;
            // Manual mode skips judging entirely and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results go into TestResultObject; the following line re-applies the
                    // object's own TestResult through UpdateTestResult.
                    pass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                        // Only reached when execution stored no helper, for example for an
                        // unselected case.
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return pass;
        }

        /// <summary>
        /// Helper Function
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {

            bool pass = false;
            try
            {


                // Three sub-results, numbered 1 to 3: phase found, injected packet, device
                // response. Each is added to qITest only once its branch is reached.
                QITestResult PhaseMsgStart = new QITestResult("TD_8_3_21 : Verify Negotiation Phase", 1);
                QITestResult UserPackettest = new QITestResult("TD_8_3_21 : Verify inserted SRQ/rep packet", 2);
                QITestResult testresulttest = new QITestResult("TD_8_3_21 : Verify the Response of SRQ/rep packet", 3);
                // Looks for a QI_ForeignObjectDetection phase that has a SpecificRequest whose
                // reping element equals 0, matching the injected 0x00. A null result fails
                // sub-result 1 and stops there.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_ForeignObjectDetection, MsgType.SpecificRequest, 0, MsgDecodedEnum.QI_SRQ_RepingVal,false);

                if (qIPhaseControl != null)
                {
                    PhaseMsgStart.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(PhaseMsgStart);
                    QIMsg user_msg = null;
                    // The anchor is the SpecificRequest with header element 2, which the texts
                    // call SRQ/rpr. GetImmediateQImsg then returns the message that follows it.
                    QIMsg expectedQIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.QI_SRQ_MsgHeader, 2);

                    if (expectedQIMsg != null)
                    {
                        
                        QIMsg immQIMsg = ObjComm.objhelper.GetImmediateQImsg(qIPhaseControl.qIMsgs, expectedQIMsg,true, MsgDecodedEnum.QI_SRQ_MsgHeader);

                        // A missing or non-SpecificRequest follower fails sub-result 2. The
                        // description names its type, or "no packet".
                        if (immQIMsg != null && immQIMsg.msgType == MsgType.SpecificRequest)
                        {
                            QIMsgElement msgheadervalue = ObjComm.objhelper.GetQIdecodedElement(immQIMsg.iMsgElements, MsgDecodedEnum.QI_SRQ_MsgHeader);
                            // 5 is the header byte 0x05 injected in ExecuteTestcase. Only here is
                            // user_msg assigned, which enables the response check.
                            if (msgheadervalue.DecodedVal == 5)
                            {
                                user_msg = immQIMsg;
                                QIMsgElement repingval = ObjComm.objhelper.GetQIdecodedElement(user_msg.iMsgElements, MsgDecodedEnum.QI_SRQ_RepingVal);
                                // A decoded 0 passes, and the description records the value and
                                // the packet's start time in seconds.
                                if (repingval.DecodedVal == 0)
                                {
                                    UserPackettest.UpdateTestResult(TestResult.PASS);
                                    UserPackettest.UpdateTestDesc("Tester sent SRQ/rep reping value is " + repingval.DecodedVal.ToString() + " observed at " + ModuleHelper.FormatTime(user_msg.dStartTime, Units._Second));

                                }
                                else
                                {
                                    UserPackettest.UpdateTestResult(TestResult.FAIL);
                                    UserPackettest.UpdateTestDesc("Tester unable to set SRQ/rep reping value as 0 ,at " + ModuleHelper.FormatTime(user_msg.dStartTime, Units._Second));                                   

                                }
                                // This and the next lines append further descriptions to the same
                                // sub-result, and the timing map links it to the packet's global
                                // index and start and stop times.
                                UserPackettest.UpdateTestDesc("Tester sent SRQ/rep data packet at " + ModuleHelper.FormatTime(user_msg.dStartTime, Units._Second));
                                ModuleHelper.Map_TestResult_Index_Timing(UserPackettest, user_msg.GlobalPktIndex, user_msg.dStartTime, user_msg.dStopTime);
                                UserPackettest.UpdateTestResult(TestResult.PASS);
                                UserPackettest.UpdateTestDesc("SRQ/rep is sent next immediate to SRQ/rpr packet");
                            }
                            else
                            {
                                UserPackettest.UpdateTestResult(TestResult.FAIL);
                                UserPackettest.UpdateTestDesc("SRQ/rep is not sent next immediate to SRQ/rpr packet");

                            }
                        }
                        else
                        {
                            UserPackettest.UpdateTestResult(TestResult.FAIL);
                            UserPackettest.UpdateTestDesc("Tester sent " + (immQIMsg != null ? immQIMsg.msgType.ToString() : "no packet") + " as next immediate to SRQ/rpr packet");
                        }
                        qITest.AddTest(UserPackettest);
                      
                        // If user_msg is null, meaning no matching packet followed the anchor,
                        // sub-result 3 fails with a setup message.
                        if (user_msg != null)
                        {
                            // The response is looked up in the helper's whole message list, not
                            // just in the phase, keyed with GENERICDECODEENUM_MAX.
                            QIMsg Response_msg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, user_msg, MsgDecodedEnum.GENERICDECODEENUM_MAX);
                            if (Response_msg != null)
                            {
                                // Here DTA_DET_NACK passes, while DTA_NAK_PRC, DTA_DET_FOD and
                                // DTA_RCVD_ACK give NONE. Other types keep the previous result but
                                // are still described and timed.
                                if (Response_msg.msgType == MsgType.DTA_DET_NACK)
                                { testresulttest.UpdateTestResult(TestResult.PASS); }
                                else if (Response_msg.msgType == MsgType.DTA_NAK_PRC || Response_msg.msgType == MsgType.DTA_DET_FOD || Response_msg.msgType == MsgType.DTA_RCVD_ACK)
                                {
                                    testresulttest.UpdateTestResult(TestResult.NONE);
                                }
                                testresulttest.UpdateTestDesc("Response for SRQ/rep packet is " + Response_msg.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(testresulttest, Response_msg.GlobalPktIndex, Response_msg.dStartTime, Response_msg.dStopTime);

                            }
                            else
                            {
                                testresulttest.UpdateTestResult(TestResult.FAIL);
                                testresulttest.UpdateTestDesc("No response was generated for SRQ/rep packet, verify the setup and rerun");

                            }
                        }
                        else
                        {
                            testresulttest.UpdateTestDesc("Tester unable to send SRQ/rep packet ,Verify the setup and rerun");
                            testresulttest.UpdateTestResult(TestResult.FAIL);
                        }
                        qITest.AddTest(testresulttest);
                    }
                    else
                    {
                        // Without the SRQ/rpr anchor, sub-result 2 is added as failed and
                        // sub-result 3 is never added.
                        UserPackettest.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        UserPackettest.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(UserPackettest);
                    }
                }
                else
                {
                    PhaseMsgStart.UpdateTestDesc("Could not find SRQ/rep packet");
                    PhaseMsgStart.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(PhaseMsgStart);
                   
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id. Sub-results already added stay in
                // qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

             return pass;

        }
        /// <summary>
        /// Returns the waiting hint: a single SpecificRequest element with received and
        /// not-received texts, wrapped with count 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> EventMessages = new List<StatusMessageElement>();


            StatusMessageElement stsms_1 = new StatusMessageElement(MsgType.SpecificRequest, false, 1, MsgDecodedEnum.GENERICDECODEENUM_MAX);
            stsms_1.strReceivedExpData = "Tester sent SRQ/Rep data packet.";
            stsms_1.strNotreceivedExpData = "Tester yet to send SRQ/Rep data packet, please adjust the coil!";
            EventMessages.Add(stsms_1);

            return new StatusMessage(EventMessages, 1);
        }

    }
}
