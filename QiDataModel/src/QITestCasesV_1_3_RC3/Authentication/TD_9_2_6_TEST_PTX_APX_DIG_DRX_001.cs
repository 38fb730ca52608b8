/*
 * Runs a Qi authentication test in which the tester caches digests with slot mask 15, and then
 * judges the size of the DIGEST response. ExecuteTestcase confirms authentication support, enables
 * caching and sets the mask, places the coil, waits for traffic, stores the capture and turns
 * caching off. ValidateTest must be called afterwards; it passes the first stored capture to its
 * two-argument overload. That overload checks that power transfer was reached, that GET_DIGEST
 * requested mask 15, and that the digest, challenge and certificate exchanges appear. It then
 * checks that the DIGEST payload length equals 32 bytes per set bit of the returned slot mask plus
 * 2. Each finding is written onto the test case's result object as a numbered subtest.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using System.Linq;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    class TD_9_2_6_TEST_PTX_APX_DIG_DRX_001: iTestCase
    {
        #region Public Properties
        /// <summary>
        /// ExecuteTestcase and both ValidateTest overloads read the TestId, the selection flag and
        /// the result object from here, so it must be set first.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        /// <summary>
        /// Every tester action and the authentication message list used during validation come
        /// through this object; the constructor fills it from GetTesterCommCfgObject.
        /// </summary>
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        #endregion

        #region PrivateVariables
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        #endregion

        #region Constructors
        public TD_9_2_6_TEST_PTX_APX_DIG_DRX_001()
        {
            #region Instance Creation
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starts empty, so a count of 0 in ValidateTest means that no capture was stored.
            _qivalidation = new List<QIvalidationhelper>();
            #endregion
        }
        #endregion

        private List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// ExecuteTestcase adds one capture for each selected run; validation reads only index 0.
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
                // runs whether or not the test case is selected.
                ObjComm.Start_Service(testCase.TestId.ToString(), null);
                #region Select Tester
                if (testCase.TestResultObject.m_IsSelected)
                {
                    ObjComm.objTester.CoilSelection(CoilType.PTX_2_0_CUSTOM, false);
                    ObjComm.StartTestCase_V_1_3(1, CoilType.PTX_2_0_CUSTOM, SectionID._Qi_Auth,false);

                    // Caching and slot mask 15 are set before placement so that they govern the
                    // captured exchange; the GET_DIGEST check below expects this same 15.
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

                    // The capture is stored for validation as it is, and only after that is
                    // caching turned off.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTX_2_0_CUSTOM));

                    ObjComm.objTester.EnableCaching(false);
                }
                #endregion

                #region Stop Service
                ObjComm.Stop_Service(testCase.TestId.ToString(), null);
                #endregion
            }
            else
            {
                // Transmitters without authentication are marked NA, which ValidateTest then
                // leaves unchanged.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication", -1);
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
            }
            return bStatus;
        }

        /// <summary>
        /// Entry point for validation: a result still at Selected becomes NOT_EXECUTED, a stored
        /// capture is passed to the two-argument overload, and a missing capture fails the test
        /// unless it is NA.
        /// </summary>
        public bool ValidateTest()
        {
            bool bStatus = false;
            int i = 0;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult tempobj = testCase.TestResultObject;
                    if (tempobj.TestResult == TestResult.Selected)
                        tempobj.TestResult = TestResult.NOT_EXECUTED;
                    else
                        ValidateTest(tempobj, qIvalidationhelpers[i]);
                }
                else
                {
                    if (testCase.TestResultObject.TestResult != TestResult.NA)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ErrorMsg, "TD_9_2_5_TEST_PTX_APX_FLW_SFX_001-> ValidateTest()" + ex);
            }

            return bStatus;
        }

        /// <summary>
        /// Validate with capture data
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="qIvalidationhelper"></param>
        /// <returns></returns>
        public bool ValidateTest(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            #region Local Variable Declaration
            bool bStatus = false; 
            #endregion

            #region Instance Creation
            AuthenticationHelper _Authhelper = new AuthenticationHelper();
            #endregion
            #region Power-Transfer Phase
            QITestResult SubResult1 = new QITestResult("TD 9_2_6 : Validate Power transfer phase", 1);
            QITestResult SubResult2 = new QITestResult("TD 9_2_6 : Validate Flow with caching", 2);
            QITestResult SubResult3 = new QITestResult("TD 9_2_6 : Validate Slot Returned Mask and Digest Byte Count", 3);
            QITestResult SubResult4 = new QITestResult("TD 9_2_6 : Validate Flow with caching sequence", 4);
            // Looks for the PT_CTR2 phase; a null result means power transfer was not reached, and
            // then only SubResult1 is reported.
            QIPhaseControl expPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Others, 0, 0, MsgType.PT_CTR2);
            if (expPhase != null)
            {
                AuthMsg obAuthMsg;
                // This first lookup only tests whether GET_DIGEST is present; without it, no
                // digest, challenge, certificate or size check runs.
                if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_DIGEST, 0, true) != null)
                {
                    // A separate result object is used so that this repeat lookup, done only to
                    // obtain the GET_DIGEST message, stays apart from SubResult2.
                    QITestResult testRes = new QITestResult("", 2);
                    obAuthMsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(testRes, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_DIGEST, 0, true);
                    if (obAuthMsg != null)
                    {
                        QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(obAuthMsg.msgElements, MsgDecodedEnum.GET_DIGEST_Slot_Requested_Mask);                       
                        // A missing requested-mask element fails SubResult2, and so does any value
                        // other than 15.
                        if (element == null || element.ParamValue != 15)
                        {
                            SubResult2.UpdateTestResult(TestResult.FAIL);
                            SubResult2.UpdateTestDesc("Slot Mask in GET_DIEGESTS is not set to 0xF", -1);
                            testobj.AddTest(SubResult2);
                        }
                    }
                    // The DIGEST message is kept for the size check; the challenge and certificate
                    // responses are checked only once their requests have been found.
                    AuthMsg AuthdigestMsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.DIGEST, 0, false);
                    if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Challenge, 0, true)!=null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CHALLENGE_AUTH, 0, false);
                    if (ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATES, 0, true)!=null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(SubResult2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATES_RSP, 0, false);

                    if (AuthdigestMsg != null)
                    {
                        // The raw payload length of DIGEST, which is compared below with a size
                        // worked out from the returned slot mask.
                        int Digest_byteCount = AuthdigestMsg.Payload.Count;
                        QIMsgElement element = ObjComm.objhelper.GetQIdecodedElement(AuthdigestMsg.msgElements, MsgDecodedEnum.DIGEST_Slot_Returned_Mask);                      
                        int iBitCount = 0;
                        if (element != null)
                        {
                            iBitCount = Convert.ToInt32(element.ParamValue);
                            // A returned mask of 0 fails SubResult3 here, and the size check below
                            // is then skipped.
                            if (iBitCount == 0)
                            {
                                SubResult3.UpdateTestResult(TestResult.FAIL);
                                SubResult3.UpdateTestDesc("Slot Returned Mask in DIGESTS is not set to ONE", -1);
                                testobj.AddTest(SubResult3);
                            }
                            else
                            {
                                // Counts the set bits through the binary text of the mask: 5 gives
                                // "101", which is two bits, and 15 gives "1111", which is four.
                                String temp = Convert.ToString(iBitCount, 2);
                                if (temp != "") iBitCount = temp.ToCharArray().Count(x => x == '1');
                            }
                        }
                        else
                        {
                            SubResult3.UpdateTestResult(TestResult.FAIL);
                            SubResult3.UpdateTestDesc("Slot Returned Mask is not found in DIGESTS response", -1);
                            testobj.AddTest(SubResult3);
                        }
                        // Only a mask that was found and is greater than zero reaches the size
                        // check, so a missing or zero mask reports only the failure above.
                        if (element!=null && element.ParamValue > 0)
                        {
                            // Expected size is 32 times the bit count plus 2: two bits give 66, so
                            // a 66-byte payload passes and a 70-byte payload fails. From here on
                            // this variable holds that expected size, and the descriptions show
                            // it.
                            iBitCount = (32 * iBitCount) + 2;
                            if (iBitCount == Digest_byteCount)
                            {
                                SubResult3.UpdateTestResult(TestResult.PASS);
                                SubResult3.UpdateTestDesc($"Number of bytes in DIGESTS response [{Digest_byteCount}] is matching with Slot Returned Mask [{iBitCount}]", -1);
                                testobj.AddTest(SubResult3);
                            }
                            else
                            {
                                SubResult3.UpdateTestResult(TestResult.FAIL);
                                SubResult3.UpdateTestDesc($"Number of bytes in DIGESTS response [{Digest_byteCount}] is not matching with Slot Returned Mask [{iBitCount}]", -1);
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
