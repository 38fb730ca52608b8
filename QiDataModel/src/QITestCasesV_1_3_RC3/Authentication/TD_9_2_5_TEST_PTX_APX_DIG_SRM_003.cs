/*
 * Runs the DIGESTS byte count test. It asks the BSUT for the complement of a slot mask recorded by
 * an earlier test, captures the cached power-transfer session on coil A11, and checks that the
 * DIGESTS response payload is 2 bytes. ExecuteTestcase needs QIHelper to hold a recorded slot
 * mask. Without one it only prompts the operator and stores no capture, so ValidateTest reports
 * INVALID. ValidateTest passes the first capture to ValidateSubTest1, which checks the message
 * flow and byte count and adds sub-results to the test case's result object.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    internal class TD_9_2_5_TEST_PTX_APX_DIG_SRM_003:QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one entry per completed capture; it stays empty when no slot mask was recorded,
        /// and ValidateTest reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_9_2_5_TEST_PTX_APX_DIG_SRM_003()
        {
            // Both members are set here; callers still assign testCase before either execution or
            // validation.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bReturnValue = false;
            bool _isAIpresent = false;
            DialogResult result = DialogResult.None;

            // Capabilities read earlier take precedence; otherwise the operator decides, and
            // anything but Yes means authentication is unsupported.
            if (QIHelper.IsGetCapsValUpdated)
                _isAIpresent = QIHelper.objgetCap.AI;
            else
            {
                result = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                if (result == DialogResult.Yes)
                    _isAIpresent = true;
            }


            // When authentication is unsupported, the result is set to Blank without starting the
            // tester.
            if (_isAIpresent)
            {
                ObjComm.Start_Service(testCase.TestId.ToString());
                // The service is started and stopped around this block by test id, even when the
                // case is not selected or no slot mask exists.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The mask comes from an earlier run. The prompt asks the operator to run a
                    // test case that yields a DIGESTS response first, and the 9.2.1 and 9.2.2
                    // validations pass their captured authentication messages to
                    // UpdateSlotMaskFromDigest.
                    if (QIHelper.IsSlotMaskUpdated)
                    {
                        ObjComm.objTester.CoilSelection(CoilType.COIL_A11);
                        ObjComm.StartTestCase_V_1_3(1, CoilType.COIL_A11, SectionID.Flow_And_Foreign_Object_Detection);
                        ObjComm.objTester.EnableCaching(true);
                        // Sends the ones' complement of the recorded mask, so every bit set in it
                        // is cleared and every clear bit within the mask's width is set. The mask
                        // is changed before the BSUT is removed and replaced, so the new session
                        // uses it.
                        ObjComm.objTester.ChangeSlotMask(ObjComm.objhelper.GetSlotMaskOnesComplement(QIHelper.iSlotMaskVal));
                        ObjComm.Pol_UserInteractions(TestAction.ActiveBSUTRemoval, CoilType.CoilAll);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions(TestAction.ActiveBSUTPlacement, CoilType.COIL_A11);
                        // Waits up to the five-minute timing parameter while the status texts from
                        // AddStatusMsgs keep the operator informed.
                        ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_A11));
                        // Caching is disabled only after the capture has been stored.
                        ObjComm.objTester.EnableCaching(false);
                    }
                    else
                        FWAppObj.FWHost.ShowMessage("Slot Mask was not recorded, Please run any other test case which gives DIGEST response to record slot mask then execute 9.2.5 test case");
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            else
            {
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication");
                testCase.TestResultObject.UpdateTestResult(TestResult.Blank);
            }
            return bReturnValue;
        }
        public bool ValidateTest()
        {
            bool retRes = false;
            try
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult res = testCase.TestResultObject;
                    // A WARNING result is turned into INFO and no sub-tests run.
                    if (res.TestResult == TestResult.WARNING)
                        res.TestResult = TestResult.INFO;
                    else
                        ValidateSubTest1(res, qIvalidationhelpers[0]);
                }
                else
                {
                    // An empty capture list, for example after the slot-mask prompt, marks the
                    // test INVALID unless the result is Blank from the non-applicable path.
                    if (testCase.TestResultObject.TestResult != TestResult.Blank)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, leaving sub-results already added on the
                // result object.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_9_2_5_TEST_PTX_APX_FLW_SFX_001-> ValidateTest()" + ex);
             
            }
            return retRes;
        }
        public bool ValidateSubTest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool retRes = false;
            AuthenticationHelper objAuth = new AuthenticationHelper();
            QITestResult SubTest1 = new QITestResult("TD 9_2_5 : Validate Power transfer phase", (int)ComplianceSubtestEnum.Step1);
            QITestResult SubTest2 = new QITestResult("TD 9_2_5 : Validate Flow with caching", (int)ComplianceSubtestEnum.Step2);
            QITestResult SubTest3 = new QITestResult("TD 9_2_5 : Validate Digest Byte Count", (int)ComplianceSubtestEnum.Step3);

            // Without a power transfer phase, only SubTest1 is recorded, as INVALID.
            QIPhaseControl expQIControlPwrTrnsfr = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
            if (expQIControlPwrTrnsfr != null)
            {
                // Every flow check records into SubTest2. DIGESTS, CHALLENGE and GET_CERTIFICATE
                // are checked only after GET_DIGESTS is found, and each response only after its
                // request.
                AuthMsg resObj1 = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_DIGESTS, 0);
                if (resObj1 != null)
                {
                    AuthMsg resObj = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.DIGESTS, 0, false);
                    AuthMsg resObj3 = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CHALLENGE, 0);
                    if (resObj3 != null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CHALLENGE_AUTH, 0, false);
                    AuthMsg resObj2 = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, 0);
                    if (resObj2 != null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATE, 0, false);
                  
                    // SubTest3 is added only when a DIGESTS message exists. A payload of exactly 2
                    // bytes gives Blank. Any other count gives FAIL, with the count in the
                    // description, for example "DIGESTS response is having 4 Bytes".
                    if (resObj != null)
                    {
                        
                        int digestByteCount = resObj.Payload.Count;
                        if (digestByteCount == 2)
                        {
                            SubTest3.UpdateTestResult(TestResult.Blank);
                            SubTest3.UpdateTestDesc("DIGESTS response is having 2 Bytes");
                            testobj.AddTest(SubTest3);

                        }
                        else
                        {
                            SubTest3.UpdateTestResult(TestResult.FAIL);
                            SubTest3.UpdateTestDesc(String.Format("DIGESTS response is having {0} Bytes", digestByteCount));
                            testobj.AddTest(SubTest3);
                        }
                    }
                }
                // Unlike 9.2.1 and 9.2.2, this validation does not update the slot mask from the
                // digests.
                testobj.AddTest(SubTest2);
            }
            else
            {

                SubTest1.UpdateTestResult(TestResult.INVALID);
                SubTest1.UpdateTestDesc("BSUT could not enter into Power Trasfer phase, Verify the setup and rerun.");
                testobj.AddTest(SubTest1);
            }
            return retRes;
        }
        /// <summary>
        /// Scans the phase's messages in order for the first reply page, start or continued for
        /// pages 001 through 111, that has a decoded MessageType element. Candidates lacking it are
        /// dropped, and null is returned when none is found.
        /// </summary>
        public QIMsg GetDiegestMessageFromList(QIPhaseControl qIPhase)
        {
            QIMsg diegestMsg = null;
            for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
            {
                // The parentheses limit the ProtocolMsg category check to
                // ID_RP_Continued_page_111; the other page types match on message type alone.
                if (qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Start_page_001 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Continued_page_001 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Start_page_010 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Continued_page_010 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Start_page_011 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Continued_page_011 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Start_page_100 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Continued_page_100 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Start_page_101 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Continued_page_101 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Start_page_110 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Continued_page_110 ||
                     qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Start_page_111 ||
                     (qIPhase.qIMsgs[i].msgType == MsgType.ID_RP_Continued_page_111 && qIPhase.qIMsgs[i].msgCategory == MsgCategory.ProtocolMsg))
                {
                    diegestMsg = qIPhase.qIMsgs[i];
                    QIMsgElement emsg = ObjComm.objhelper.GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.MessageType);
                    if (emsg != null)
                    {
                        break;
                    }
                    else
                        diegestMsg = null;
                }
            }
            return diegestMsg;
        }
        /// <summary>
        /// Creates the status message that waitforvalidMsgs shows the operator: one element
        /// tracking ID_Control byte counts, with texts for whether communication with the BSUT has
        /// been established.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgElements = new List<StatusMessageElement>();
            StatusMessageElement ele = new StatusMessageElement(MsgType.ID_Control, false, 1, MsgDecodedEnum.ByteCount, (int?)null);
            ele.strReceivedExpData = "Tester established Communication with BSUT.";
            ele.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lstStatusMsgElements.Add(ele);
            return new StatusMessage(lstStatusMsgElements, 3);
        }
        
    }
}
