/*
 * Runs a Qi authentication test on a power transmitter and then judges it. ExecuteTestcase first
 * decides whether the transmitter supports authentication, using capabilities already read or
 * asking the operator. It then drives the tester through coil placement, waits for traffic and
 * stores the captured messages as a QIvalidationhelper. ValidateTest must be called afterwards: it
 * reads that stored capture and the tester's authentication message list, checks that power
 * transfer was reached and that the challenge and certificate exchanges appear, and reads the
 * CHALLENGE_AUTH signature verdict from the capture's assertion messages. Each finding is written
 * as a numbered subtest onto the test case's result object.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using System.Runtime;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    class TD_9_2_1_TEST_PTX_APX_FLW_SFX_001: iTestCase
    {
        #region Public Properties
        /// <summary>
        /// Both ExecuteTestcase and ValidateTest read the TestId, the selection flag and the result
        /// object from here, so it must be set before either of them is called.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        /// <summary>
        /// Every hardware step goes through this object, and so does every captured message list;
        /// the constructor fills it from GetTesterCommCfgObject and this setter can replace it.
        /// </summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        #endregion

        #region PrivateVariables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        #endregion

        #region Constructors
        public TD_9_2_1_TEST_PTX_APX_FLW_SFX_001()
        {
            #region Instance Creation
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // The list starts empty so that ValidateTest can tell a run that captured nothing
            // (count 0) from a real capture.
            _qivalidation = new List<QIvalidationhelper>();
            #endregion
        }
        #endregion
        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// ExecuteTestcase adds one entry each time its selected branch runs; ValidateTest reads
        /// only the entry at index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        public AuthenticationHelper objAuthHelper = new AuthenticationHelper();

        /// <summary>
        /// Execute Test Case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            #region Local Variables
            bool bStatus = false;
            bool IsAuthsupport = false;
            DialogResult popres = DialogResult.None;
            #endregion

            #region Instance Creation
            #endregion

            // When capabilities have already been read, their AI flag alone decides support;
            // otherwise the operator is asked, and only a Yes answer counts, so any other answer
            // leads to NA.
            if (QIHelper.IsGetCapsValUpdated)
                IsAuthsupport = QIHelper.objgetCap.AI;
            else
            {
                popres = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (popres == DialogResult.Yes)
                    IsAuthsupport = true;
            }

            if (IsAuthsupport)
            {
                // The service is started and later stopped with the same test id; the stop call
                // also runs when the test case is not selected.
                ObjComm.Start_Service(testCase.TestId.ToString(), null);
                #region Select Tester
                if (testCase.TestResultObject.m_IsSelected)
                {

                    // The custom PTx coil is selected and the authentication section is started on
                    // it before any coil is placed.
                    ObjComm.objTester.CoilSelection(CoilType.PTX_2_0_CUSTOM, false);
                    ObjComm.StartTestCase_V_1_3(1, CoilType.PTX_2_0_CUSTOM, SectionID._Qi_Auth,false);
                    #region Apply Coil
                    // The BSUT coil is lifted first, and only after WaitFor(500) is the custom PTx
                    // coil applied.
                    ObjComm.Pol_UserInteractions(TestAction.Apply_Coil_lift, CoilType.BSUT_2_0, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Apply_Coil, CoilType.PTX_2_0_CUSTOM, true, true);
                    #endregion

                    #region Validate Phase Transitions
                    // Blocks until the expected messages arrive or the five-minute delay runs out;
                    // the status built by AddStatusMsgs tells the operator whether the tester has
                    // reached the BSUT yet.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    #endregion

                    // The messages gathered so far are stored for ValidateTest as they are;
                    // nothing is judged at this point.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_2_0_CUSTOM));

                }
                #endregion

                #region Stop Service
                ObjComm.Stop_Service(testCase.TestId.ToString(), null);
                #endregion
            }
            else
            {
                // Transmitters without authentication are marked NA here; ValidateTest keeps NA
                // because it never fails an NA result that has no capture.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication", -1);
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
            }
            return bStatus;
        }

        public bool ValidateTest()
        {
            bool bStatus = false;
            int i = 0;

            try
            {
                // A capture exists only if the selected branch of ExecuteTestcase has run.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult tempobj = testCase.TestResultObject;
                    // A result still at Selected becomes NOT_EXECUTED and is not checked; any
                    // other state goes on to ValidateSubTest1 with the first capture.
                    if (tempobj.TestResult == TestResult.Selected)
                        tempobj.TestResult = TestResult.NOT_EXECUTED;
                    else
                        ValidateSubTest1(tempobj, qIvalidationhelpers[i]);
                }
                else
                {
                    // With no capture the test fails with a setup hint, unless ExecuteTestcase has
                    // already marked it NA.
                    if (testCase.TestResultObject.TestResult != TestResult.NA)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }

            }
            catch (Exception ex)
            {
                // An exception is only logged, so the result object keeps whatever state it had
                // reached.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMsg, "TD_9_2_1_TEST_PTX_APX_FLW_SFX_001-> ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// Works from one capture: SubResult1 is added only when power transfer was not reached,
        /// SubResult2 holds the message-flow checks, and SubResult3 holds the signature verdict.
        /// </summary>
        public bool ValidateSubTest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool bStatus = false;

            try
            {
                AuthenticationHelper _Authhelper = new AuthenticationHelper();
            #region Power-Transfer Phase
            QITestResult SubResult1 = new QITestResult("TD 9_2_1_SFX : Validate Power transfer phase", 1);
            QITestResult SubResult2 = new QITestResult("TD 9_2_1_SFX : Validate Simple-flow", 2);
            QITestResult SubResult3 = new QITestResult("TD 9_2_1_SFX : Validate Challenge_Auth Signature", 3);
            // Looks for the PT_CTR2 phase in the captured phase control; a null result means power
            // transfer was not reached, and then only SubResult1 is reported.
            QIPhaseControl expPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Others, 0, 0, MsgType.PT_CTR2);
            if (expPhase != null)
            {
                AuthMsg obAuthMsg;
                // CHALLENGE_AUTH is looked for only after a Challenge is found, and
                // CERTIFICATES_RSP only after CERTIFICATES; if no Challenge is found, SubResult3
                // is never reported.
                if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Challenge, 0, true)!=null)
                {
                    ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CHALLENGE_AUTH, 0, false);
                    if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATES, 0, true)!=null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATES_RSP, 0, false);

                    // The first assertion entry with packet type CHALLENGE_AUTH decides the
                    // verdict; a status of Pass passes SubResult3, any other status fails it, and
                    // the status is written into the description.
                    AssersionMsg val = qIvalidationhelper.FWassersionMsgs.Find(x => x.AuthPktType == Auth_Pkt_Type.CHALLENGE_AUTH);

                    if (val != null)
                    {
                        if (val.AuthStat == Auth_Status.Pass)
                            SubResult3.UpdateTestResult(TestResult.PASS);
                        else
                            SubResult3.UpdateTestResult(TestResult.FAIL);

                        SubResult3.UpdateTestDesc($"Signature contained in Challenge_Auth is {val.AuthStat}", -1);
                        testobj.AddTest(SubResult3);
                    }
                    else
                    {
                        SubResult3.UpdateTestResult(TestResult.FAIL);
                        SubResult3.UpdateTestDesc("Challenge_Auth signature was not found", -1);
                        testobj.AddTest(SubResult3);
                    }
                }
                // This runs whenever power transfer was reached, even when no Challenge was found,
                // and SubResult2 is added after it in every such case.
                ObjComm.objhelper.UpdateSlotMaskFromDigest(ObjComm.m_StrmSrv.AuthMsgList);
                testobj.AddTest(SubResult2);
            }
            else
            {
                SubResult1.UpdateTestResult(TestResult.FAIL);
                SubResult1.UpdateTestDesc("BSUT could not enter into Power Trasfer phase, Verify the setup and rerun.", -1);
                testobj.AddTest(SubResult1);
            }
            #endregion
            }
            catch (Exception ex)
            { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMsg, "TD_9_2_1_TEST_PTX_APX_FLW_SFX_001-> ValidateSubTest1()" + ex); }
            return bStatus;
        }
        /// <summary>
        /// Builds the status that waitforvalidMsgs watches: a single Control element for
        /// Control_Tester_Estd_Comm, with one text for when it has been received and another for
        /// when it has not.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stsMsgElement;
            stsMsgElement = new List<StatusMessageElement>();

            StatusMessageElement setsts = new StatusMessageElement(MsgType.Control, false, 1, MsgDecodedEnum.Control_Tester_Estd_Comm);
            setsts.strReceivedExpData = "Tester established Communication with BSUT.";
            setsts.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            stsMsgElement.Add(setsts);

            StatusMessage stsMsg = new StatusMessage(stsMsgElement, 3);

            return stsMsg;
        }
    }
}
