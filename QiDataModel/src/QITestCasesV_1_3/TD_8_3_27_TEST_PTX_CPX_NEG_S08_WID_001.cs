/*
 * Runs and checks one compliance case: after an SRQ/rpr request the tester injects a WPID/hi
 * packet, and the device's reply is judged. ExecuteTestcase first decides whether the device
 * supports WPID, from a Yes/No prompt or the stored wpid capability flag. If it does not, the case
 * is marked PASS as not applicable and nothing is captured. Otherwise the payload is sent under
 * case 27 on coil APP1, and the capture is stored as one QIvalidationhelper. ValidateTest reads
 * that helper afterwards and fills three numbered sub-results.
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
     /// testCase must be assigned before ExecuteTestcase or ValidateTest runs, since both use it
     /// without a null check.
     /// </summary>
     class TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_001 : iTestCase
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
        /// Backs qIvalidationhelpers. It stays empty on the not-applicable path, and validation
        /// reads index 0 only.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        
        /// <summary>
		/// Constructor
		/// </summary>
		public TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_001()
        {
            // The list starts empty so that ValidateTest can tell a skipped or failed capture from
            // a real one.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Test execution requirements
        /// </summary>
		public bool ExecuteTestcase() 
		{
            bool pass = false;
            DialogResult selection = DialogResult.None;
            // When manufacturerCode is empty, the operator answers a Yes/No box; otherwise the
            // wpid capability flag is turned into the same Yes/No selection.
            if (QIHelper.objgetCap.manufacturerCode == "")
                selection = FWAppObj.FWHost.ShowMessage("Does PTx supports WPID functionality?", FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
            else
            {
                if (QIHelper.objgetCap.wpid)
                    selection = DialogResult.Yes;
                else
                    selection = DialogResult.No;
            }


            if (selection == DialogResult.Yes)
            {
                // Only a Yes selection opens the service and injects, and Stop_Service closes it
                // on that same path.
                ObjComm.Start_Service(testCase.TestId,null);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<byte> lstbytes = new List<byte>();

                    // The payload is the WPID_HI prefix followed by 79, 114, 92 (0x4F, 0x72, 0x5C)
                    // and 213, 210 (0xD5, 0xD2). Validation expects the manufacturer element
                    // 0x4F725C and the CRC element 0xD5D2, which are exactly these bytes.
                    lstbytes = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_HI,-1);
                    lstbytes.Add(79);
                    lstbytes.Add(114);
                    lstbytes.Add(92);
                    lstbytes.Add(213);
                    lstbytes.Add(210);
                    


                    // Case 27 matches the TD_8_3_27 labels. The payload goes out on coil APP1.
                    ObjComm.StartTestCase_V_1_3(27, CoilType.APP1, SectionID.NP_TP, false, true, lstbytes, false, -1,true,0,false,false,-1);

                    // Coil placement is prompted first, then the APP1 injection after
                    // WaitFor(500).
                    ObjComm.Pol_UserInteractions(TestAction.placecoil_packetinjection, CoilType.NONE);

                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.corepacketInjection, CoilType.APP1);

                    // Waits with the limits 10 and 180 and the QI_WPID hint from AddStatusMsgs,
                    // then stores whatever Getupdatedmsgs returns.
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.APP1));


                }
                ObjComm.Stop_Service(testCase.TestId);
            }
            else
            {
                // Not-applicable path: PASS with an explanation. No helper is stored, so
                // ValidateTest must not overwrite this result.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting WPID functionality");
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
            }
            return pass;
        }

        /// <summary>
        /// Validations requirements
        /// </summary>
        public bool ValidateTest()
        {
            bool pass = false;
            // Manual mode leaves the result untouched and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    pass = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if(testCase.TestResultObject.TestResult != TestResult.PASS)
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
                

                // Sub-results 1 to 3 are phase, injected packet and response. Each is added to
                // qITest only when its branch is reached.
                QITestResult PhaseMsgStart = new QITestResult("TD_8_3_27 : Verify Negotiation Phase", 1);
                QITestResult UserPackettest = new QITestResult("TD_8_3_27 : Verify inserted WPID/hi packet", 2);
                QITestResult testresulttest = new QITestResult("TD_8_3_27 : Verify the Response of WPID/hi packet", 3);
                // 5206620 equals 0x4F725C, the injected manufacturer value. The lookup asks for a
                // Negotiation_Phase containing a QI_WPID whose QI_WPID_MFNVAL matches it, and a
                // null result fails sub-result 1 alone.
                QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.QI_WPID, 5206620, MsgDecodedEnum.QI_WPID_MFNVAL, false);

                if (qIPhaseControl != null)
                {
                    PhaseMsgStart.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(PhaseMsgStart);
                    QIMsg user_msg = null;
                    // The anchor is still a SpecificRequest with header element 2 (SRQ/rpr). The
                    // WPID packet is expected as the message directly after it.
                    QIMsg expectedQIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIPhaseControl.qIMsgs, MsgType.SpecificRequest, MsgDecodedEnum.QI_SRQ_MsgHeader, 2);

                    if (expectedQIMsg != null)
                    {
                        
                        QIMsg immQIMsg = ObjComm.objhelper.GetImmediateQImsg(qIPhaseControl.qIMsgs, expectedQIMsg,true, MsgDecodedEnum.QI_SRQ_MsgHeader);

                        // Unlike the SRQ cases, the follower must be a QI_WPID, and no header
                        // value is checked before user_msg is set.
                        if (immQIMsg != null && immQIMsg.msgType == MsgType.QI_WPID)
                        {
                            user_msg = immQIMsg;
                            QIMsgElement WPIDMFCVALue = ObjComm.objhelper.GetQIdecodedElement(user_msg.iMsgElements, MsgDecodedEnum.QI_WPID_MFNVAL);
                            // Both elements are read from the same packet. If either lookup
                            // returned null, the comparison below would throw and be caught and
                            // logged.
                            QIMsgElement CRCResponse = ObjComm.objhelper.GetQIdecodedElement(user_msg.iMsgElements, MsgDecodedEnum.MISC_DEC_CRC16_BROKENDOWN);

                            // ParamValue is compared, not DecodedVal. For example, bytes 0x4F,
                            // 0x72, 0x5C give 0x4F725C and 0xD5, 0xD2 give 0xD5D2, which passes.
                            // Both values are written in hex in either branch.
                            if (WPIDMFCVALue.ParamValue == 0x4F725C && CRCResponse.ParamValue == 0xD5D2)
                            {

                                UserPackettest.UpdateTestResult(TestResult.PASS);
                                UserPackettest.UpdateTestDesc("Tester sent WPID/hi data packet is 0x" + WPIDMFCVALue.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(user_msg.dStartTime, Units._Second));
                                UserPackettest.UpdateTestDesc("Tester sent WPID/hi packet With CRC value 0x" + (CRCResponse.ParamValue).ToString("X"));
                            }
                            else
                            {
                                UserPackettest.UpdateTestResult(TestResult.FAIL);
                                UserPackettest.UpdateTestDesc("Tester sent WPID/hi data packet is 0x" + WPIDMFCVALue.ParamValue.ToString("X") + " observed at " + ModuleHelper.FormatTime(user_msg.dStartTime, Units._Second));
                                UserPackettest.UpdateTestDesc("Tester sent WPID/hi packet With CRC value 0x" + (CRCResponse.ParamValue).ToString("X"));    

                            }
                            // This description and the timing map are added whether the value
                            // check passed or failed.
                            UserPackettest.UpdateTestDesc("WPID/hi is sent next immediate to SRQ/rpr packet");
                            ModuleHelper.Map_TestResult_Index_Timing(UserPackettest, user_msg.GlobalPktIndex, user_msg.dStartTime, user_msg.dStopTime);
                        }
                        else
                        {
                            UserPackettest.UpdateTestResult(TestResult.FAIL);
                            UserPackettest.UpdateTestDesc("WPID/hi is not sent next immediate to SRQ/rpr packet");
                            UserPackettest.UpdateTestDesc("Tester sent " + (immQIMsg != null ? immQIMsg.msgType.ToString() : "no packet") + " as next immediate to SRQ/rpr packet");
                        }
                        qITest.AddTest(UserPackettest);
                      
                        // user_msg is null whenever the follower was missing or not QI_WPID, and
                        // then sub-result 3 fails with a setup message.
                        if (user_msg != null)
                        {
                            // The response is searched in the helper's full message list rather
                            // than in the phase alone.
                            QIMsg Response_msg = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, user_msg, MsgDecodedEnum.GENERICDECODEENUM_MAX);
                            if (Response_msg != null)
                            {
                                // DTA_NAK_PRC passes, and DTA_DET_NACK, DTA_DET_FOD or
                                // DTA_RCVD_ACK give NONE. Any other type keeps the earlier result
                                // but is still described and timed.
                                if (Response_msg.msgType == MsgType.DTA_NAK_PRC)
                                { testresulttest.UpdateTestResult(TestResult.PASS); }
                                else if (Response_msg.msgType == MsgType.DTA_DET_NACK || Response_msg.msgType == MsgType.DTA_DET_FOD || Response_msg.msgType == MsgType.DTA_RCVD_ACK)
                                {
                                    testresulttest.UpdateTestResult(TestResult.NONE);
                                }
                                testresulttest.UpdateTestDesc("Response for WPID/hi packet is " + Response_msg.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(testresulttest, Response_msg.GlobalPktIndex, Response_msg.dStartTime, Response_msg.dStopTime);

                            }
                            else
                            {
                                testresulttest.UpdateTestResult(TestResult.FAIL);
                                testresulttest.UpdateTestDesc("No response was generated for WPID/hi packet, verify the setup and rerun");

                            }
                        }
                        else
                        {
                            testresulttest.UpdateTestDesc("Tester unable to send WPID/hi packet ,Verify the setup and rerun");
                            testresulttest.UpdateTestResult(TestResult.FAIL);
                        }
                        qITest.AddTest(testresulttest);
                    }
                    else
                    {
                        // With no SRQ/rpr anchor, only sub-result 2 is added, as failed.
                        UserPackettest.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        UserPackettest.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(UserPackettest);
                    }
                }
                else
                {
                    PhaseMsgStart.UpdateTestDesc("Could not find expected WPID/hi packet");
                    PhaseMsgStart.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(PhaseMsgStart);
                   
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id. Sub-results already added to qITest
                // stay, and the remaining ones are skipped.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }

             return pass;

        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> EventMessages = new List<StatusMessageElement>();


            // The waiting hint watches for a QI_WPID message rather than a SpecificRequest, with
            // received and not-received texts, wrapped with count 1.
            StatusMessageElement stsms_1 = new StatusMessageElement(MsgType.QI_WPID, false, 1, MsgDecodedEnum.GENERICDECODEENUM_MAX);
            stsms_1.strReceivedExpData = "Tester sent WPID/hi data packet.";
            stsms_1.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            EventMessages.Add(stsms_1);

            return new StatusMessage(EventMessages, 1);
        }
    }
}
