/*
 * Runs and checks one compliance case: the tester injects a specific-request packet with header
 * value 5 and reping value 62, and the device's reply is judged. ExecuteTestcase opens a service
 * session, builds the payload, starts case 21 on coil APP1, steps through two user prompts, waits
 * for traffic and stores the capture as one QIvalidationhelper. ValidateTest reads the first
 * stored helper, so it has to run after ExecuteTestcase on the same instance. It adds up to three
 * numbered sub-results to the case's result object.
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
     /// ExecuteTestcase and ValidateTest both dereference testCase and its TestResultObject without
     /// a null check, so testCase must be set before either is called.
     /// </summary>
     class TD_8_3_21_TEST_PTX_CPX_NEG_S08_REP_001 : iTestCase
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
        private List<QIvalidationhelper> _qivalidation = null;
        
        /// <summary>
		/// Constructor
		/// </summary>
		public TD_8_3_21_TEST_PTX_CPX_NEG_S08_REP_001()
        {
            // Gets the tester object from QI_TesterCommCfg.GetTesterCommCfgObject(false). The list
            // starts empty so that ValidateTest can tell whether anything was captured.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Test execution requirements
        /// </summary>
		public bool ExecuteTestcase() 
		{
            bool pass = false;

            // Start_Service is paired with the Stop_Service call at the end, which runs whether or
            // not the case is selected.
            ObjComm.Start_Service(testCase.TestId,null);


            // An unselected case injects nothing and leaves the helper list empty, which
            // ValidateTest reports as a failed capture.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> lstbytes = new List<byte>();

                // The payload is the SRQ prefix from EnumDecodeV_1_3 followed by 0x05 and 0x3E.
                // ValidateTest expects the header element to decode to 5 and the reping element to
                // decode to 62, and 0x3E is 62.
                lstbytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.SRQ,-1);
                lstbytes.Add(0x05);
                lstbytes.Add(0x3E);

                ObjComm.StartTestCase_V_1_3(21, CoilType.APP1, SectionID.NP_TP, false, true, lstbytes, false, -1,true,0,false,false,-1);

                // The coil-placement prompt comes first and the APP1 injection prompt second, with
                // WaitFor(500) between them.
                ObjComm.Pol_UserInteractions(TestAction.placecoil_packetinjection, CoilType.NONE);

                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.corepacketInjection, CoilType.APP1);

                // Waits using the limits 10 and 180, the current iFWmsupdateCount and the
                // SpecificRequest hint from AddStatusMsgs; Getupdatedmsgs then returns what was
                // captured.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The helper is added unconditionally, so even an incomplete capture reaches
                // ValidateTest and produces specific sub-result failures instead of the generic
                // capture message.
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
            // In manual mode nothing is judged, the result object is left as it is and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its sub-results to TestResultObject; the next line passes
                    // the object's current TestResult back through UpdateTestResult.
                    pass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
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


                // Sub-results are numbered 1 to 3 in report order: phase, injected packet, device
                // response. Only the ones that are reached get added to qITest.
                QITestResult PhaseMsgStart = new QITestResult("TD_8_3_21 : Verify Negotiation Phase", 1);
                QITestResult UserPackettest = new QITestResult("TD_8_3_21 : Verify inserted SRQ/rep packet", 2);
                QITestResult testresulttest = new QITestResult("TD_8_3_21 : Verify the Response of SRQ/rep packet", 3);
                // Asks for a QI_ForeignObjectDetection phase that holds a SpecificRequest whose
                // reping element is 62, the injected value. A null result ends validation with
                // sub-result 1 failed and nothing else added.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.QI_ForeignObjectDetection, MsgType.SpecificRequest, 62, MsgDecodedEnum.QI_SRQ_RepingVal,false);

                if (qIPhaseControl != null)
                {
                    PhaseMsgStart.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(PhaseMsgStart);
                    QIMsg user_msg = null;
                    // Finds the SpecificRequest whose header element is 2, which the descriptions
                    // call SRQ/rpr. The injected packet is expected as the message right after it.
                    QIMsg expectedQIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.QI_SRQ_MsgHeader, 2);

                    if (expectedQIMsg != null)
                    {
                        
                        QIMsg immQIMsg = ObjComm.objhelper.GetImmediateQImsg(qIPhaseControl.qIMsgs, expectedQIMsg,true, MsgDecodedEnum.QI_SRQ_MsgHeader);

                        // If the following message is missing or is not a SpecificRequest,
                        // sub-result 2 fails and names the type seen, or "no packet".
                        if (immQIMsg != null && immQIMsg.msgType == MsgType.SpecificRequest)
                        {
                            QIMsgElement msgheadervalue = ObjComm.objhelper.GetQIdecodedElement(immQIMsg.iMsgElements, MsgDecodedEnum.QI_SRQ_MsgHeader);
                            // Header 5 corresponds to the 0x05 byte appended in ExecuteTestcase.
                            // Only this branch sets user_msg, which gates the response check.
                            if (msgheadervalue.DecodedVal == 5)
                            {
                                user_msg = immQIMsg;
                                QIMsgElement repingval = ObjComm.objhelper.GetQIdecodedElement(user_msg.iMsgElements, MsgDecodedEnum.QI_SRQ_RepingVal);
                                if (repingval.DecodedVal == 62)
                                {
                                    UserPackettest.UpdateTestResult(TestResult.PASS);
                                    UserPackettest.UpdateTestDesc("Tester sent SRQ/rep reping value is " + repingval.DecodedVal.ToString() + " observed at " + ModuleHelper.FormatTime(user_msg.dStartTime, Units._Second));

                                }
                                else
                                {
                                    UserPackettest.UpdateTestResult(TestResult.FAIL);
                                    UserPackettest.UpdateTestDesc("Tester unable to set SRQ/rep reping value as 62 ,at " + ModuleHelper.FormatTime(user_msg.dStartTime, Units._Second));                                   

                                }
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
                      
                        // user_msg stays null if the next packet was missing, of another type or
                        // had another header. In that case sub-result 3 fails without any response
                        // search.
                        if (user_msg != null)
                        {
                            // The response is searched in the helper's full message list rather
                            // than only in the phase's messages.
                            QIMsg Response_msg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, user_msg, MsgDecodedEnum.GENERICDECODEENUM_MAX);
                            if (Response_msg != null)
                            {
                                // DTA_NAK_PRC passes, and DTA_DET_NACK, DTA_DET_FOD or
                                // DTA_RCVD_ACK give NONE. Any other type leaves the result as it
                                // was, but every response that is found is still described and
                                // mapped to its timing.
                                if (Response_msg.msgType == MsgType.DTA_NAK_PRC)
                                { testresulttest.UpdateTestResult(TestResult.PASS); }
                                else if (Response_msg.msgType == MsgType.DTA_DET_NACK || Response_msg.msgType == MsgType.DTA_DET_FOD || Response_msg.msgType == MsgType.DTA_RCVD_ACK)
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
                        // Without the SRQ/rpr anchor, only sub-result 2 is added, as failed, and
                        // sub-result 3 is never reported.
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
                // Any exception is logged with the test id. Sub-results already added to qITest
                // stay, and the remaining ones are skipped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

             return pass;

        }
        /// <summary>
        /// Builds the waiting hint used by ExecuteTestcase: one element for a SpecificRequest with
        /// texts for the received and not-yet-received states, wrapped with count 1.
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
