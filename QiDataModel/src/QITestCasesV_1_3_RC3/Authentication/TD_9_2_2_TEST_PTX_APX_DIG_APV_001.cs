/*
 * Runs the authentication protocol version test. It captures a cached power-transfer session on
 * coil A11, then checks that the DIGESTS response reports protocol version 1. ExecuteTestcase
 * decides whether the PTx supports authentication, drives the tester through BSUT removal and
 * placement, and stores the capture in qIvalidationhelpers. ValidateTest later reads the first
 * capture and passes it to ValidateSubTest1. ValidateSubTest1 checks the GET_DIGESTS, CHALLENGE
 * and GET_CERTIFICATE exchanges and adds sub-results to the test case's result object.
 * GetDiegestMessageFromList is a separate scan of a phase's messages for the first decodable
 * digest page.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    internal class TD_9_2_2_TEST_PTX_APX_DIG_APV_001:QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one entry per completed capture; an empty list tells ValidateTest that nothing was
        /// captured.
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
        public TD_9_2_2_TEST_PTX_APX_DIG_APV_001()
        {
            // Both members are set here; testCase must be assigned by the caller before
            // ExecuteTestcase or ValidateTest runs.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bReturnValue = false;
            bool _isAIpresent = false;
            DialogResult result = DialogResult.None;

            // Cached capabilities win; the operator is asked only when they were never read, and
            // any answer but Yes means no authentication support.
            if (QIHelper.IsGetCapsValUpdated)
                _isAIpresent = QIHelper.objgetCap.AI;
            else
            {
                result = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                if (result == DialogResult.Yes)
                    _isAIpresent = true;
            }


            // When authentication is unsupported, nothing is sent to the tester and the result is
            // set to Blank, which ValidateTest later keeps.
            if (_isAIpresent)
            {
                // The service is started and stopped around the run by test id, whether or not the
                // case is selected.
                ObjComm.Start_Service(testCase.TestId.ToString());
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.objTester.CoilSelection(CoilType.COIL_A11);
                    ObjComm.StartTestCase_V_1_3(1, CoilType.COIL_A11, SectionID.Flow_And_Foreign_Object_Detection);
                    // Caching is on for the entire removal, placement and capture sequence and is
                    // switched off after the capture is stored.
                    ObjComm.objTester.EnableCaching(true);
                    // The BSUT is removed from all coils, and after a short wait it is placed back
                    // on A11 alone.
                    ObjComm.Pol_UserInteractions(TestAction.ActiveBSUTRemoval, CoilType.CoilAll);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.ActiveBSUTPlacement, CoilType.COIL_A11);
                    // Waits for messages for up to the five-minute timing parameter, showing the
                    // operator the texts from AddStatusMsgs.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Stores the updated messages as one capture tagged with coil A11 and no
                    // compliance subtest.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.COIL_A11));
                    ObjComm.objTester.EnableCaching(false);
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
                    // A WARNING result becomes INFO and skips all sub-tests.
                    if (res.TestResult == TestResult.WARNING)
                        res.TestResult = TestResult.INFO;
                    else
                        ValidateSubTest1(res, qIvalidationhelpers[0]);
                }
                else
                {
                    // A Blank result means the case did not apply. Otherwise an empty capture list
                    // marks the test INVALID.
                    if (testCase.TestResultObject.TestResult != TestResult.Blank)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged and not rethrown; sub-results added before it stay on
                // the result object.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_9_2_2_TEST_PTX_APX_DIG_APV_001-> ValidateTest()" + ex);

            }
            return retRes;
        }
        public bool ValidateSubTest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool retRes = false;
            QITestResult SubTest1 = new QITestResult("TD 9_2_2 : Validate Power transfer phase", (int)ComplianceSubtestEnum.Step1);
            QITestResult SubTest2 = new QITestResult("TD 9_2_2 : Validate Flow with caching", (int)ComplianceSubtestEnum.Step2);
            QITestResult SubTest3 = new QITestResult("TD 9_2_2 : Validate Authentication Protocol Version", (int)ComplianceSubtestEnum.Step3);

            AuthenticationHelper objSM = new AuthenticationHelper();
            // If the capture never reached the power transfer phase, only SubTest1 is recorded, as
            // INVALID, and no flow or version check runs.
            QIPhaseControl expQIControlPwrTrnsfr = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
            if (expQIControlPwrTrnsfr != null)
            {
                // Here GET_DIGESTS is the gate. The DIGESTS response and the CHALLENGE and
                // GET_CERTIFICATE exchanges are all checked into SubTest2 only after it is found,
                // and each response only after its request.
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

                    // The protocol version is read from the DIGESTS message returned above. A
                    // value of 1 gives SubTest3 a Blank result, and any other value gives FAIL.
                    if (resObj != null)
                    {
                        // A DIGESTS message that lacks this element fails SubTest3.
                        QIMsgElement AuthProtocolVersionEle = ObjComm.objhelper.GetQIdecodedElement(resObj.msgElements, MsgDecodedEnum.AuthProtocolVersion);
                        if (AuthProtocolVersionEle != null && AuthProtocolVersionEle.ParamValue == 1)
                        {
                            SubTest3.UpdateTestResult(TestResult.Blank);
                            SubTest3.UpdateTestDesc("Authentication Protocol version is updated as 1 in DIGESTS response.");
                            testobj.AddTest(SubTest3);
                        }
                        else
                        {
                            SubTest3.UpdateTestResult(TestResult.FAIL);
                            SubTest3.UpdateTestDesc("Authentication Protocol version is not updated as 1 in DIGESTS response.");
                            testobj.AddTest(SubTest3);
                        }
                    }
                    else
                    {
                        // A missing DIGESTS response fails the flow sub-test instead of SubTest3,
                        // which is then never added.
                        SubTest2.UpdateTestResult(TestResult.FAIL);
                        SubTest2.UpdateTestDesc("DIGESTS response was not found in protocol.");
                        testobj.AddTest(SubTest2);
                    }
                }
                    
                // Passes this capture's authentication messages to the slot-mask update, which
                // 9.2.5 relies on.
                ObjComm.objhelper.UpdateSlotMaskFromDigest(ObjComm.m_StrmSrv.AuthMsgList);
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
        /// Walks the phase's messages in order and returns the first reply page, start or continued
        /// for pages 001 through 111, that has a decoded MessageType element. Matches without that
        /// element are skipped, and null is returned when none qualifies.
        /// </summary>
        public QIMsg GetDiegestMessageFromList(QIPhaseControl qIPhase)
        {
            QIMsg diegestMsg = null;
            for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
            {
                // Because of the parentheses, the ProtocolMsg category check applies only to
                // ID_RP_Continued_page_111; every other listed page type matches on type alone.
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
        /// Builds the operator status message for waitforvalidMsgs: one element watching ID_Control
        /// byte counts, with texts for communication established and not yet established.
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
