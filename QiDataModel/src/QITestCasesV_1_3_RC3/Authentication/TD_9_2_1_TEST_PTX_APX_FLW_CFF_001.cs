/*
 * Runs an authentication test in which the tester sends the challenge first, then grades the
 * authentication messages it captured. ExecuteTestcase decides whether the transmitter supports
 * authentication, either from cached capabilities or by asking the operator. If it does, it starts
 * a capture service, turns challenge-first on, has the operator remove FOD and enable the load,
 * and waits for messages. It stores one snapshot in qIvalidationhelpers and turns challenge-first
 * off again. ValidateTest must run after ExecuteTestcase, since it reads that snapshot and hands
 * it to ValidateSubTest1. Both methods return false on every path; the outcome is carried in
 * testCase.TestResultObject.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    class TD_9_2_1_TEST_PTX_APX_FLW_CFF_001 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public AuthenticationHelper objAuthHelper = new AuthenticationHelper();
        /// <summary>
        /// Uses the shared communication object and starts with an empty helper list, so if
        /// execution never captures anything ValidateTest sees a count of zero.
        /// </summary>
        public TD_9_2_1_TEST_PTX_APX_FLW_CFF_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRetVal = false;
            bool authsupport = false;
            var sresult = DialogResult.None;
            // Once GetCaps values are cached, the AI flag decides support without a prompt;
            // otherwise any answer other than Yes leaves authsupport false and the test is marked
            // NA.
            if (QIHelper.IsGetCapsValUpdated)
                authsupport = QIHelper.objgetCap.AI;
            else
            {
                sresult = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (sresult == DialogResult.Yes)
                    authsupport = true;
            }
            if (authsupport)
            {
                // The service is started and stopped under the same test id, and it is stopped
                // even when the test is not selected.
                ObjComm.Start_Service(testCase.TestId.ToString());
                // An unselected test adds no helper, so ValidateTest later marks it FAIL unless
                // its result is already NA.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The FOM__09 coil is selected before the test case is started on that same
                    // coil.
                    ObjComm.objTester.CoilSelection(CoilType.FOM__09, false);
                        ObjComm.StartTestCase_V_1_3(1, CoilType.FOM__09, SectionID.Sec_11, false, true, null, false, -1, true, 0, false, false, -1);
                    // Challenge-first is enabled before the load is turned on, so the whole run
                    // follows that flow; it is disabled again once the messages have been taken.
                    ObjComm.objTester.EnableChallangeFirst(true);
                    // remove fod before enabling the LG
                    ObjComm.Pol_UserInteractions(TestAction.RemoveFOD);
                    ObjComm.WaitFor(500);
                    // The load is enabled only after a short pause that follows FOD removal.
                    ObjComm.Pol_UserInteractions(TestAction.EnableLoad, CoilType.FOM__09);
                    //wait for the power transfer phase and the guarenteed power to be highter than potential power
                    // PTx will only support Ceritificate ID and I0 when the guaranteed power is higher than potential power
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // This helper is the only one added, and ValidateSubTest1 reads it at index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.FOM__09));
                    ObjComm.objTester.EnableChallangeFirst(false);
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            else
            {
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication");
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
            }
            return bRetVal;
        }
        public bool ValidateTest()
        {
            bool bRetVal = false;
            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testResult = testCase.TestResultObject;
                    // A skipped run becomes Cant_evaluate rather than being graded.
                    if (testResult.TestResult == TestResult.SKIPPED)
                        testResult.TestResult = TestResult.Cant_evaluate;
                    else
                        ValidateSubTest1(testResult, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged but not rethrown, so the result keeps whatever was set
                // before the error.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.CatchMe, "TD_9_2_1_TEST_PTX_APX_FLW_CFF_001-> ValidateTest()" + ex);
            }
            return bRetVal;
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();
            // status msgs
            StatusMessageElement element = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.InterfaceAssigned);
            element.strReceivedExpData = "Tester established Communication with BSUT.";
            element.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElements.Add(element);
            return new StatusMessage(statusMsgElements, 3);
        }


        /// <summary>
        /// Builds four numbered sub-results. Sub-result 1 is added only when no power transfer
        /// phase is found, and in that case the authentication checks are skipped.
        /// </summary>
        public bool ValidateSubTest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            AuthenticationHelper _objAuthHelper = new AuthenticationHelper();
            QITestResult qITestResult = new QITestResult("TD 9_2_1_CFF : Validate Power transfer phase", 1);
            QITestResult qITestResult1 = new QITestResult("TD 9_2_1_CFF : Validate Challenge First Flow", 2);
            QITestResult qITestResult2 = new QITestResult("TD 9_2_1_CFF : Validate Challenge_Auth Signature", 3);
            QITestResult qITestResult3 = new QITestResult("TD 9_2_1_CFF : Validate Get_Certificate and Ceritificate Sequence", 4);
            // get power transfer phase if not fail the test case.
            QIPhaseControl qIPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.NegoReq);
            if (qIPhaseControl != null)
            {
                //dump the logs
                ObjComm.objhelper.ValidateAuthExpectedMsgs(qITestResult3, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_Certificate, validation: true);
                ObjComm.objhelper.ValidateAuthExpectedMsgs(qITestResult3, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Challenge);

                if (qITestResult3.TestResult == TestResult.PASS || qITestResult3.TestResult == TestResult.FAIL)
                {
                    testobj.AddTest(qITestResult3);
                }
                // A non-null return means Challenge_Auth was matched, and only then is the
                // signature assertion looked up in the firmware messages.
                if (ObjComm.objhelper.ValidateAuthExpectedMsgs(qITestResult1, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Challenge_Auth, validation: true) != null)
                {
                    // This test case also checks for the Signature in the challenge_auth     
                    var digitalsignaturemsg = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.Challenge_Auth_Digitalsignature);
                    if (digitalsignaturemsg != null)
                    {
                        // A signature status of Pass maps to NA and any other status maps to PASS.
                        // A missing signature also gives PASS.
                        if (digitalsignaturemsg.AuthStat == Auth_Status.Pass)
                            qITestResult2.UpdateTestResult(TestResult.NA);
                        else
                            qITestResult2.UpdateTestResult(TestResult.PASS);
                        qITestResult2.UpdateTestDesc($"Signature contained in Challenge_Auth is {digitalsignaturemsg.AuthStat}");
                        testobj.AddTest(qITestResult2);
                    }
                    else
                    {
                        qITestResult2.UpdateTestResult(TestResult.PASS);
                        qITestResult2.UpdateTestDesc("Challenge_Auth signature was not found");
                        testobj.AddTest(qITestResult2);
                    }
                }
                // The challenge-first flow sub-result is added whether or not Challenge_Auth was
                // matched.
                testobj.AddTest(qITestResult1);
            }
            else
            {
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("BSUT could not enter into Power Trasfer phase, Verify the setup and rerun.");
                testobj.AddTest(qITestResult);
            }
            return bRetVal;
        }

    }
}
