/*
 * Runs a challenge authentication test against the unit under test. It is gated on authentication
 * support by the cached objgetCap.AI value or else an operator Yes/No prompt, and without support
 * it gets PASS with a note that it does not apply. ExecuteTestcase captures messages through
 * waitforvalidMsgs_9_2_7 and stores a helper built from the stream server's full AllQImsgs list.
 * The two-argument ValidateTest checks the DIGESTS and CERTIFICATE_CHAIN flow, looks for two
 * AUTHENTICATION messages, and judges the AuthStat of the first two Challenge_Auth assertions.
 * Every verdict reaches the summary as a sub-result added to testCase.TestResultObject.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication

{
    class TD_9_2_7_TEST_PTX_APX_CHA_NDS_001 : iTestCase
    {
        /// <summary>
        /// testCase starts null and is read by ExecuteTestcase and both ValidateTest overloads, so
        /// it must be assigned first.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Holds the stored capture; validation reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        //*************************************************
        //                Constructor
        //*************************************************
        public TD_9_2_7_TEST_PTX_APX_CHA_NDS_001()
        {
            // The tester, the stream server and the decoding helper are all reached through this
            // one object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        //*************************************************
        //                Execute Test case
        //*************************************************
        public bool ExecuteTestcase()
        {


            bool bReturn = false;

            // bException is true only from a cached true capability value or a Yes answer; the
            // dialog is skipped whenever a cached value exists.
            bool bException = false;
            DialogResult res = DialogResult.None;
            if (QIHelper.IsGetCapsValUpdated)
                bException = QIHelper.objgetCap.AI;
            else
            {
                res = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                if (res == DialogResult.Yes)
                    bException = true;

            }
            if (bException)
            {
                // Coil placement message and start service 

                ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
                #region Selected TestCase
                // An unselected case opens and closes the service without storing a helper, so
                // ValidateTest later marks it INVALID_TEST unless it is already PASS.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    //1 - Coil(s) placement
                    ObjComm.objTester.CoilSelection(CoilType.P9035, false);// V_1_3RC3_Rev2

                    //2 - start certain testcase

                    ObjComm.StartTestCase_V_1_3(7, CoilType.P9035, SectionID.Poll_TestProcedures, false, true, null, false, -1, true, 0, false, false, -1);

                    //3 - User Interaction to remove coils
                    ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.APTx, true, true);

                    ObjComm.WaitFor(500, null, false);

                    //4 - User Interaction to place coils
                    ObjComm.Pol_UserInteractions(TestAction.PlaceCoilAndPerformCommunication, CoilType.P9035, true, true);


                    //5 Wait for Valid message with 30 Seconds and delay Count as 10 Minutes

                    ObjComm.waitforvalidMsgs_9_2_7(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The helper here is built from AllQImsgs, the stream server's full message
                    // list, rather than from Getupdatedmsgs.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.m_StrmSrv.AllQImsgs, ComplianceSubtestEnum.NONE, CoilType.P9035));
                    // EnableChallangeFirst(false) is issued only on the selected path, after the
                    // helper is stored.
                    ObjComm.objTester.EnableChallangeFirst(false);
                }
                #endregion
                // wrap-up , close socket
                ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            }
            else
            {
                // No service is started on this path. The PASS set here survives ValidateTest,
                // which overwrites only non-PASS results when no helper exists.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication", -1);
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
            }
            return bReturn;
        }


        //*************************************************
        //               VALIDATE TEST
        //*************************************************
        public bool ValidateTest()
        {
            // A case already at FAIL is reset to NORESULT and not validated again. Exceptions are
            // only logged, so sub-results added before the failure stay in place.
            bool bReturn = false;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    if (testobj.TestResult == TestResult.FAIL)
                        testobj.TestResult = TestResult.NORESULT;
                    else
                    {
                        ValidateTest(testobj, qIvalidationhelpers[0]);
                    }
                }
                else
                {
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INVALID_TEST);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);

                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ActualDebugger, "TD_9_2_7_TEST_PTX_APX_CHA_NDS_001-> ValidateTest()" + ex);
            }
            return bReturn;
        }

        public bool ValidateTest(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            // Checks the authentication flow only after a power transfer phase is found. It adds
            // the flow and challenge response sub-results, and adds the signature sub-result only
            // when Challenge_Auth assertions exist.
            bool bReturn = false;

            QITestResult testobjTP = new QITestResult("TD 9_2_7 : Validate Power transfer phase", 1);
            QITestResult testFlowSeqResult = new QITestResult("TD 9_2_7 : Validate Simple flow sequence", 2);


            AuthenticationHelper _objAuthenticationHelper = new AuthenticationHelper();
            //Validate Power Transfer
            QITestResult testchal_auth_responses = new QITestResult("TD 9_2_7 : Validate Challenge Auth Responses", 4);
            

            QITestResult testsignchal_auth_responses = new QITestResult("TD 9_2_7 : Validate Signature in Challenge Auth Responses", 3);

            //Power transfer phase
            QIPhaseControl phaseControlTP = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ReceivedPower);

            // A missing power transfer phase skips every authentication check and adds only the
            // INVALID_TEST phase sub-result.
            if (phaseControlTP != null)
            {
                //Validate and update summary with the authentication flow messages
                ObjComm.objhelper.ValidateAuthExpectedMsgs(testFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.DIGESTS, 0, true);
                ObjComm.objhelper.ValidateAuthExpectedMsgs(testFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATE_CHAIN, 0, false);

                // SELECT_CERTIFICATE_CHAIN and both AUTHENTICATION lookups report into throwaway
                // QITestResult objects, so only the messages they return are used, and their
                // findings never reach testFlowSeqResult.
                ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.SELECT_CERTIFICATE_CHAIN, 0, true);

                //Challenge Auth responses
                AuthMsg getChalAuth1 = ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AUTHENTICATION,0,false); // Authentication
                // The int arguments 0 and 1 fetch what the descriptions below call sequence 1 and
                // sequence 2.
                AuthMsg getChalAuth2 = ObjComm.objhelper.ValidateAuthExpectedMsgs(new QITestResult(), ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AUTHENTICATION,1,false); // Authentication

                //Added to testcase result in TestSummary dialog.
           
                testobj.AddTest(testFlowSeqResult);

                // Both lookups write into the same testchal_auth_responses in order. For example,
                // a found first response and a missing second one record PASS and then
                // INVALID_TEST.
                if (getChalAuth1 != null)
                {
                    testchal_auth_responses.UpdateTestResult(TestResult.PASS);
                    testchal_auth_responses.UpdateTestDesc("Challenge Auth response sequence 1 found at " + ModuleHelper.FormatTime(getChalAuth1.dStartTime, Units.MS), -1);
                }
                else
                {
                    testchal_auth_responses.UpdateTestResult(TestResult.INVALID_TEST);
                    testchal_auth_responses.UpdateTestDesc("Challenge Auth response sequence 1 was not found.", -1);
                }
                if (getChalAuth2 != null)
                {
                    testchal_auth_responses.UpdateTestResult(TestResult.PASS);
                    testchal_auth_responses.UpdateTestDesc("Challenge Auth response sequence 2 found at " + ModuleHelper.FormatTime(getChalAuth2.dStartTime, Units.MS), -1);
                }
                else
                {
                    testchal_auth_responses.UpdateTestResult(TestResult.INVALID_TEST);
                    testchal_auth_responses.UpdateTestDesc("Challenge Auth response sequence 2 was not found.", -1);
                }

                //Added to testcase result in TestSummary dialog.
                testobj.AddTest(testchal_auth_responses);

                // The Challenge_Auth assertions are gathered from qIvalidationhelpers[0] rather
                // than from the qIvalidationhelper parameter. The only caller passes that same
                // element, so the two agree.
                List<AssersionMsg> FWassersionMagcheck = new List<AssersionMsg>();


                for (int iMsgcount = 0; iMsgcount < qIvalidationhelpers[0].FWassersionMsgs.Count; iMsgcount++)
                {
                    if (qIvalidationhelpers[0].FWassersionMsgs[iMsgcount].AuthPktType == Auth_Pkt_Type.Challenge_Auth)
                    {
                        FWassersionMagcheck.Add(qIvalidationhelpers[0].FWassersionMsgs[iMsgcount]);
                    }
                }

                // There are three outcomes: no assertion marks the flow sub-result FAIL, exactly
                // one gives INVALID_TEST, and two or more have their first two judged.
                if (FWassersionMagcheck.Count > 0)
                {
                    if (FWassersionMagcheck.Count > 1)
                    {
                        int outcuont = 0;
                        for (int iMsgcount = 0; iMsgcount < FWassersionMagcheck.Count; iMsgcount++)
                        {
                            // Only entries 0 and 1 of the Challenge_Auth assertions are judged,
                            // and are numbered 1 and 2 in the description. A FAIL for either
                            // entry is kept as the final verdict.
                            if (iMsgcount == 0 || iMsgcount == 1)
                            {
                                outcuont = outcuont + 1;

                                // For example, statuses DUT_passed, DUT_failed, DUT_passed record
                                // "response 1 is valid" with PASS, then "response 2 is not valid"
                                // with FAIL; the third status is never read.
                                if (FWassersionMagcheck[iMsgcount].AuthStat == Auth_Status.DUT_passed)
                                {
                                    testsignchal_auth_responses.UpdateTestResult(TestResult.PASS);
                                    testsignchal_auth_responses.UpdateTestDesc(string.Format("Observed signature in Challenge Auth response {0} is valid in protocol sequence", outcuont), -1); // Valid sequence
                                }
                                else
                                {
                                    testsignchal_auth_responses.UpdateTestDesc(string.Format("Observed signature in Challenge Auth response {0} is not valid in protocol sequence", outcuont), -1);
                                    testsignchal_auth_responses.UpdateTestResult(TestResult.FAIL);
                                }



                            }
                        }

                    }
                    else
                    {
                        testsignchal_auth_responses.UpdateTestResult(TestResult.INVALID_TEST);
                        testsignchal_auth_responses.UpdateTestDesc("Challenge Auth response was not observed two times, Verify the setup and rerun.", -1);
                    }

                    //Added to testcase result in TestSummary dialog.
                    testobj.AddTest(testsignchal_auth_responses);
                }
                else
                {
                    // This FAIL goes onto the flow sub-result; the signature sub-result is not
                    // added on this path.
                    testFlowSeqResult.UpdateTestDesc("Challenge Auth response is not found in the protocol sequence", -1);
                    testFlowSeqResult.UpdateTestResult(TestResult.FAIL);
                    //Added to testcase result in TestSummary dialog.
                    testobj.AddTest(testFlowSeqResult);
                }


            }
            else
            {
                // This is the only sub-result added when the power transfer phase is missing.
                testobjTP.UpdateTestResult(TestResult.INVALID_TEST);
                testobjTP.UpdateTestDesc("BSUT could not enter into Power Trasfer phase, Verify the setup and rerun.", -1);
                testobj.AddTest(testobjTP);
            }
            return bReturn;

        }


        public StatusMessage AddStatusMsgs()
        {

            // Builds the status message for waitforvalidMsgs_9_2_7: one expected
            // COMMUNICATION_ESTABLISHED element, with the texts shown when it is received and when
            // it is not, wrapped with a second constructor argument of 3.
            List<StatusMessageElement> statusmsgElements = new List<StatusMessageElement>();

            // Add start message
            StatusMessageElement start = new StatusMessageElement(MsgType.COMMUNICATION_ESTABLISHED, false, 1);
            start.strReceivedExpData = "Tester established Communication with BSUT.";
            start.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            statusmsgElements.Add(start);

            StatusMessage statusMsg = new StatusMessage(statusmsgElements, 3);

            return statusMsg;
        }
    }
}
