/*
 * Runs a Qi authentication test in which the tester caches digests and requests slot mask 15 (0xF,
 * the four low bits set), and then judges it. ExecuteTestcase confirms authentication support,
 * enables caching and sets the slot mask before the coil is placed, waits for traffic, stores the
 * capture and then turns caching off again. ValidateTest, called afterwards, takes the first
 * stored capture together with the tester's authentication message list. It checks that power
 * transfer was reached, that GET_DIGEST carried a requested mask of 15, that the digest, challenge
 * and certificate exchanges appear, and that the requested and returned slot masks in the DIGEST
 * response are equal. Each finding goes onto the test case's result object as a numbered subtest.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    class TD_9_2_4_TEST_PTX_APX_DIG_SRM_002: iTestCase
    {
        #region Public Properties
        /// <summary>
        /// Holds the TestId, the selection flag and the result object that both ExecuteTestcase and
        /// ValidateTest depend on; it must be set before either is called.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        /// <summary>
        /// Used for coil control, caching, the slot mask and the captured authentication messages;
        /// the constructor obtains it from GetTesterCommCfgObject.
        /// </summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        #endregion

        #region PrivateVariables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        #endregion

        #region Constructors
        public TD_9_2_4_TEST_PTX_APX_DIG_SRM_002()
        {
            #region Instance Creation
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty, so a count of 0 in ValidateTest means no capture was ever stored.
            _qivalidation = new List<QIvalidationhelper>();
            #endregion
        }
        #endregion

        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Filled by ExecuteTestcase with one capture for each selected run; ValidateTest looks
        /// only at index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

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

            // Capabilities already read decide support through their AI flag; otherwise only a Yes
            // from the operator counts as support.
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
                // The service is started and then stopped with the same test id; the stop call
                // also runs when the test case is not selected.
                ObjComm.Start_Service(testCase.TestId.ToString(), null);
                #region Select Tester
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.objTester.CoilSelection(CoilType.PTX_2_0_CUSTOM, false);
                    ObjComm.StartTestCase_V_1_3(1, CoilType.PTX_2_0_CUSTOM, SectionID._Qi_Auth,false);

                    // Caching and slot mask 15 are set before the coil is placed, so they are in
                    // force for the exchange captured below; ValidateSubTest1 expects this same 15
                    // in GET_DIGEST.
                    ObjComm.objTester.EnableCaching(true);
                    ObjComm.objTester.ChangeSlotMask(15);

                    #region Apply Coil
                    // The BSUT coil is lifted first, and only after WaitFor(500) is the custom PTx
                    // coil applied.
                    ObjComm.Pol_UserInteractions(TestAction.Apply_Coil_lift, CoilType.BSUT_2_0, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Apply_Coil, CoilType.PTX_2_0_CUSTOM, true, true);
                    #endregion

                    #region Validate Phase Transitions
                    // Waits until the expected messages arrive or the five-minute delay runs out;
                    // the status from AddStatusMsgs prompts the operator until the tester reaches
                    // the BSUT.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    #endregion

                    // The captured messages are stored for ValidateTest as they are; no checks are
                    // done here.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_2_0_CUSTOM));

                    // Caching is switched off only after the capture has been stored, and only in
                    // the selected branch where it was switched on.
                    ObjComm.objTester.EnableCaching(false);
                }
                #endregion

                #region Stop Service
                ObjComm.Stop_Service(testCase.TestId.ToString(), null);
                #endregion
            }
            else
            {
                // Transmitters without authentication get NA, which ValidateTest then leaves
                // unchanged.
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
                    // other state is checked against the first capture.
                    if (tempobj.TestResult == TestResult.Selected)
                        tempobj.TestResult = TestResult.NOT_EXECUTED;
                    else
                        ValidateSubTest1(tempobj, qIvalidationhelpers[i]);
                }
                else
                {
                    // With no capture the test fails with a setup hint, unless it was already
                    // marked NA.
                    if (testCase.TestResultObject.TestResult != TestResult.NA)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }

            }
            catch (Exception ex)
            {
                // ValidateSubTest1 has no handler of its own, so its exceptions are also caught
                // and logged here, and the result object keeps its partial state.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMsg, "TD_9_2_4_TEST_PTX_APX_DIG_SRM_002-> ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// Validate with capture data
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateSubTest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            #region Local Variable Declaration
            bool bStatus = false; 
            #endregion

            #region Instance Creation
            AuthenticationHelper _Authhelper = new AuthenticationHelper();
            #endregion
            #region Power-Transfer Phase
            QITestResult SubResult1 = new QITestResult("TD 9_2_4 : Validate Power transfer phase", 1);
            QITestResult SubResult2 = new QITestResult("TD 9_2_4 : Validate Flow with caching", 2);
            QITestResult SubResult3 = new QITestResult("TD 9_2_4 : Compare Slot Returned Mask and Slot Populated Mask", 3);
            // Looks for the PT_CTR2 phase; a null result means power transfer was not reached, and
            // then only SubResult1 is reported.
            QIPhaseControl expPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Others, 0, 0, MsgType.PT_CTR2);
            if (expPhase != null)
            {
                AuthMsg obAuthMsg;
                // This first lookup only tests whether GET_DIGEST is present; without it, none of
                // the mask, digest, challenge or certificate checks run and SubResult3 is not
                // reported.
                if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_DIGEST, 0, true) != null)
                {
                    // A second lookup returns the GET_DIGEST message itself; it is given a
                    // separate result object so that this repeat lookup stays apart from
                    // SubResult2.
                    QITestResult testRes = new QITestResult("", 2);
                    obAuthMsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(testRes, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_DIGEST, 0, true);
                    if (obAuthMsg != null)
                    {
                        QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(obAuthMsg.msgElements, MsgDecodedEnum.GET_DIGEST_Slot_Requested_Mask);
                        // A missing requested-mask element fails SubResult2, and so does any value
                        // other than 15; a mask of 7, for example, fails.
                        if (element == null || element.ParamValue != 15)
                        {
                            SubResult2.UpdateTestResult(TestResult.FAIL);
                            SubResult2.UpdateTestDesc("Slot Mask in GET_DIEGESTS is not set to 0xF", -1);
                            testobj.AddTest(SubResult2);
                        }
                    }
                    // The DIGEST message is kept for the mask comparison below; each response
                    // after it is checked only once its request has been found.
                    AuthMsg AuthdigestMsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.DIGEST, 0, false);
                    if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Challenge, 0, true) != null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CHALLENGE_AUTH, 0, false);
                    if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATES, 0, true) != null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATES_RSP, 0, false);
                    if (AuthdigestMsg != null)
                    {
                        QIMsgElement element1 = ObjComm.objhelper.GetQIdecodedElement(AuthdigestMsg.msgElements, MsgDecodedEnum.DIGEST_Slot_Requested_Mask);
                        QIMsgElement element2 = ObjComm.objhelper.GetQIdecodedElement(AuthdigestMsg.msgElements, MsgDecodedEnum.DIGEST_Slot_Returned_Mask);
                        // If either mask element is missing from DIGEST, SubResult3 is not
                        // reported. Equal values pass (15 and 15), while 15 against 3 fails, and
                        // both values are written into the description.
                        if (element1 != null && element2 != null)
                        {
                            if (element1.ParamValue == element2.ParamValue)
                            {
                                SubResult3.UpdateTestResult(TestResult.PASS);
                                SubResult3.UpdateTestDesc("Observed value in Slot Returned Mask and Slot Populated Mask are equal", -1);
                                testobj.AddTest(SubResult3);
                            }
                            else
                            {
                                SubResult3.UpdateTestResult(TestResult.FAIL);
                                SubResult3.UpdateTestDesc($"Observed value in Slot Returned Mask and Slot Populated Mask are mismatching, obtained value in Slot Populdated mask: {element1.ParamValue}, obtained value in Slot Returned mask: {element2.ParamValue}", -1);
                                testobj.AddTest(SubResult3);
                            }
                        }
                    }
                }                
                // This runs whenever power transfer was reached, even when GET_DIGEST was missing,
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
            return bStatus;
        }

        /// <summary>
        /// Builds the status that waitforvalidMsgs watches: a single Control element for
        /// Control_Tester_Estd_Comm, with texts for the received and not-yet-received cases.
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
