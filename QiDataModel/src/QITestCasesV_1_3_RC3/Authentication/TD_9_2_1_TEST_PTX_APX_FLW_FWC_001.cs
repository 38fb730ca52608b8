/*
 * Runs an authentication test that captures a cached power-transfer session on coil A11, then
 * checks the authentication message flow and the signature in Challenge_Auth. ExecuteTestcase must
 * run first. It decides whether the PTx supports authentication, drives the tester through a BSUT
 * removal and placement, and stores the capture in qIvalidationhelpers. ValidateTest then passes
 * the first stored capture to ValidateSubTest1, which adds sub-results to the test case's result
 * object. Both stages reach the tester, the message helper and the authentication message list
 * through the shared ObjComm configuration.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    internal class TD_9_2_1_TEST_PTX_APX_FLW_FWC_001:QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one entry per completed capture; ValidateTest treats an empty list as a failed
        /// capture and only ever reads index 0.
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
        public TD_9_2_1_TEST_PTX_APX_FLW_FWC_001()
        {
            // Both members are set here, so ExecuteTestcase and ValidateTest can be called without
            // setting the properties; callers must still set testCase before either runs.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bReturnValue = false;
            bool _isAIpresent = false;
            DialogResult result = DialogResult.None;

            // Cached capabilities take priority; the operator is asked only when they were never
            // read, and any answer other than Yes counts as no authentication support.
            if (QIHelper.IsGetCapsValUpdated)
                _isAIpresent = QIHelper.objgetCap.AI;
            else
            {
                result = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", string.Empty, MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);

                if (result == DialogResult.Yes)
                    _isAIpresent = true;
            }


            // Without authentication support the tester is never started and the result is set to
            // Blank, which ValidateTest later leaves untouched.
            if (_isAIpresent)
            {
                // Start_Service and Stop_Service bracket the run by test id even when the case is
                // not selected, so the service is always stopped after being started.
                ObjComm.Start_Service(testCase.TestId.ToString());
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.objTester.CoilSelection(CoilType.COIL_A11);
                    ObjComm.StartTestCase_V_1_3(1, CoilType.COIL_A11, SectionID.Flow_And_Foreign_Object_Detection);
                    // Caching stays enabled for the whole removal, placement and capture sequence
                    // and is turned off only after the messages have been stored.
                    ObjComm.objTester.EnableCaching(true);
                    // The BSUT is removed from every coil before being placed on A11, so the
                    // capture begins with a fresh session.
                    ObjComm.Pol_UserInteractions(TestAction.ActiveBSUTRemoval, CoilType.CoilAll);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.ActiveBSUTPlacement, CoilType.COIL_A11);
                    // Waits up to the five-minute timing parameter while the status message from
                    // AddStatusMsgs reports to the operator whether communication with the BSUT
                    // has started.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Snapshots the updated messages with no compliance subtest attached, tagged
                    // with coil A11.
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
                    QITestResult res =testCase.TestResultObject;
                    // A WARNING result is turned into INFO and no sub-tests are run or added.
                    if (res.TestResult == TestResult.WARNING)
                        res.TestResult = TestResult.INFO;
                    else
                       ValidateSubTest1(res, qIvalidationhelpers[0]);
                }
                else
                {
                    // Blank means ExecuteTestcase found no authentication support, so only a
                    // selected run that captured nothing is marked INVALID.
                    if (testCase.TestResultObject.TestResult != TestResult.Blank)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INVALID);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so a failure part-way through validation
                // leaves any sub-results already added in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_9_2_1_TEST_PTX_APX_FLW_FWC_001-> ValidateTest()" + ex);
             
            }
            return retRes;
        }
        public bool ValidateSubTest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool retRes = false;
            AuthenticationHelper objAuth = new AuthenticationHelper();
            QITestResult SubTest1 = new QITestResult("TD 9_2_1_FWC : Validate Power transfer phase", (int)ComplianceSubtestEnum.Step1);
            QITestResult SubTest2 = new QITestResult("TD 9_2_1_FWC : Validate Flow with caching", (int)ComplianceSubtestEnum.Step2);
            QITestResult SubTest3 = new QITestResult("TD 9_2_1_FWC : Validate Challenge_Auth Signature", (int)ComplianceSubtestEnum.Step3);

            // Everything else is checked only if the capture reached the power transfer phase; if
            // it did not, only SubTest1 is recorded, as INVALID.
            QIPhaseControl expQIControlPwrTrnsfr = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase);
            if (expQIControlPwrTrnsfr != null)
            {
                // All flow checks record into SubTest2. CHALLENGE_AUTH, GET_DIGESTS and
                // GET_CERTIFICATE are looked for only after a CHALLENGE is found, and each
                // response is looked for only after its request is found.
                AuthMsg resObj = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CHALLENGE, 0);
                if (resObj != null)
                {
                     ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CHALLENGE_AUTH, 0, false);
                    AuthMsg resObj1 = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_DIGESTS, 0);
                    if (resObj1 != null)
                         ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.DIGESTS, 0, false);
                    AuthMsg resObj2 = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, 0);
                    if (resObj2 != null)
                         ObjComm.objhelper.ValidateAuthExpectedMsgs(SubTest2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATE, 0, false);

                    // The signature verdict comes from the capture's assertion messages, not from
                    // the authentication message list; a Valid status gives a Blank result and any
                    // other status or a missing entry gives FAIL.
                    AssersionMsg res = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.Challenge_Response);
                    if (res != null)
                    {
                        if (res.AuthStat == Auth_Status.Valid)
                            SubTest3.UpdateTestResult(TestResult.Blank);
                        else
                            SubTest3.UpdateTestResult(TestResult.FAIL);
                        SubTest3.UpdateTestDesc(string.Format("Signature contained in Challenge_Auth is {0}", res.AuthStat));
                        testobj.AddTest(SubTest3);
                    }
                    else
                    {
                        SubTest3.UpdateTestResult(TestResult.FAIL);
                        SubTest3.UpdateTestDesc("Challenge_Auth signature was not found");
                        testobj.AddTest(SubTest3);
                    }
                }
                // Passes this capture's authentication messages to the slot-mask update, which the
                // 9.2.5 test depends on.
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
        /// Builds the status message used by waitforvalidMsgs: a single element watching ID_Control
        /// byte counts, with one operator text for communication established and one for not yet
        /// established.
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
