/*
 * Runs an authentication digest test against the unit under test, but only when authentication
 * support comes from the cached objgetCap.AI value or from the operator answering Yes.
 * ExecuteTestcase turns tester caching on around a coil removal and re-placement, waits for
 * messages, and stores one QIvalidationhelper. ValidateTest() hands that first helper to
 * ValidateSubTest1. ValidateSubTest1 checks the order of authentication messages in the stream
 * server's AuthMsgList and the two slot mask elements of the GET_DIGESTS message, then calls
 * UpdateSlotMaskFromDigest. Without support, the case gets PASS and a note that it does not apply,
 * and nothing is captured.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3_RC3.Authentication
{
    class TD_9_2_3_TEST_PTX_APX_DIG_SRM_001 : iTestCase
    {
        /// <summary>
        /// testCase starts null and is read by every entry point, so the caller must assign it
        /// before ExecuteTestcase or ValidateTest.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Holds the stored captures; ValidateTest reads only index 0, and Count &gt; 0 shows that
        /// a capture exists.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        //*************************************************
        //                Constructor
        //*************************************************
        public TD_9_2_3_TEST_PTX_APX_DIG_SRM_001()
        {
            // Every later tester, stream server and helper call goes through this one
            // communication object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        //*************************************************
        //                Execute Test case
        //*************************************************
        public bool ExecuteTestcase()
        {


            bool bReturn = false;

            // bException decides whether the case runs. A cached capability value is used when
            // present, and the dialog appears only when none is cached. Only a Yes answer sets it.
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
                // Only a selected case stores a helper. Otherwise the service opens and closes
                // with nothing captured.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    //1 - Coil(s) placement
                    ObjComm.objTester.CoilSelection(CoilType.P9035, false);// V_1_3RC3_Rev2

                    //2 - start certain testcase

                    ObjComm.StartTestCase_V_1_3(1, CoilType.P9035, SectionID.Poll_TestProcedures, false, true, null, false, -1, true, 0, false, false, -1);

                    // Caching is switched on after the test case starts and before the coil
                    // prompts, and switched off only after the helper is stored, so the
                    // re-placement and the message wait both run with it on.
                    ObjComm.objTester.EnableCaching(true);

                    //3 - User Interaction to remove coils
                    ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.APTx, true, true);

                    ObjComm.WaitFor(500, null, false);

                    //4 - User Interaction to place coils
                    ObjComm.Pol_UserInteractions(TestAction.PlaceCoilAndPerformCommunication, CoilType.P9035, true, true);


                    //5 Wait for Valid message with 30 Seconds and delay Count as 5 Minutes

                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The helper is built from Getupdatedmsgs, the messages gathered by the
                    // preceding wait.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.P9035));
                    ObjComm.objTester.EnableCaching(false);
                }
                #endregion
                // wrap-up , close socket
                ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            }
            else
            {
                // Without support, no service is started and no helper is stored. This PASS
                // survives ValidateTest, which overwrites only non-PASS results when the helper
                // list is empty.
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
            // A case whose result is already FAIL is reset to NORESULT and not validated again;
            // otherwise ValidateSubTest1 adds its sub-results. Exceptions are only logged, so the
            // result stays as it was before the failing call.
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
                        // Validate each sub-cases [validation]
                        ValidateSubTest1(testobj, qIvalidationhelpers[0]);
                    }
                }
                else
                {
                    // An empty helper list means nothing was captured; any result except PASS
                    // becomes INVALID_TEST.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INVALID_TEST);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);

                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ActualDebugger, "TD_9_2_3_TEST_PTX_APX_DIG_SRM_001-> ValidateTest()" + ex);
            }
            return bReturn;
        }


        //*************************************************
        //               VALIDATE SUB TEST1
        //*************************************************
        public bool ValidateSubTest1(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            // Every check depends on a power transfer phase being found. Without one, only the
            // INVALID_TEST phase sub-result is added, and no authentication message is examined.
            bool bReturn = false;

            QITestResult testobjTP = new QITestResult("TD 9_2_3 : Validate Power transfer phase", 1);
            AuthenticationHelper  _objAuthenticationHelper=new AuthenticationHelper ();
            //Validate Power Transfer
            QITestResult testobjFlowSeqResult = new QITestResult("TD 9_2_3 : Validate Flow with caching", 2);
           

            QITestResult testslotMask = new QITestResult("TD 9_2_3 : Validate Slot Returned Mask", 3);
            // The phase is looked up in the helper's phase list by Power_Transfer_Phase with
            // ReceivedPower as the message type; null means the phase was not found.
            QIPhaseControl phaseControlTP = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.ReceivedPower);
           
            if (phaseControlTP != null)
            {

                // SELECTED_SLOTS must be found before anything else is looked up. After it, the
                // pairs are chained by null checks: CERTIFICATE_CHAIN is sought only when DIGESTS
                // is found, and AUTHENTICATION only when SELECT_CERTIFICATE_CHAIN is found. Every
                // lookup reports into testobjFlowSeqResult.
                if (ObjComm.objhelper.ValidateAuthExpectedMsgs(testobjFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.SELECTED_SLOTS, 0, true) != null)
                {
                    // The GET_DIGESTS message is kept because both slot masks are read from its
                    // elements, and it is fetched whether or not DIGESTS exists.
                    AuthMsg getauthmsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(testobjFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_DIGESTS, 0, false);

                    if (ObjComm.objhelper.ValidateAuthExpectedMsgs(testobjFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.DIGESTS, 0, true) != null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(testobjFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATE_CHAIN, 0, false);

                    if (ObjComm.objhelper.ValidateAuthExpectedMsgs(testobjFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.SELECT_CERTIFICATE_CHAIN, 0, true) != null)
                        ObjComm.objhelper.ValidateAuthExpectedMsgs(testobjFlowSeqResult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.AUTHENTICATION, 0, false);

                    if (getauthmsg != null)
                    {
                        QIMsgElement slotreturnMask = ObjComm.objhelper.GetQIdecodedElement(getauthmsg.msgElements, MsgDecodedEnum.Slot_Returned_Mask);
                        QIMsgElement slotPopMask = ObjComm.objhelper.GetQIdecodedElement(getauthmsg.msgElements, MsgDecodedEnum.slot_populated_mask);


                        if (slotreturnMask != null)
                        {
                            // Only a value of exactly 1 passes; for example, 3 records FAIL.
                            if (slotreturnMask.ParamValue == 1)
                            {
                                //Pass result
                                testslotMask.UpdateTestResult(TestResult.PASS);
                                testslotMask.UpdateTestDesc("Slot Returned Mask in DIGESTS message is updated as 1", -1);
                            }
                            else
                            {
                                //Fail result
                                testslotMask.UpdateTestResult(TestResult.FAIL);
                                testslotMask.UpdateTestDesc("Slot Returned Mask in DIGESTS message is not updated as 1", -1);
                            }
                        }

                        if (slotPopMask != null)
                        {

                            // Only the lowest bit is tested: 0x05 & 1 = 1 passes, while 0x04 & 1 =
                            // 0 fails.
                            if ((slotPopMask.ParamValue & 1) == 1)
                            {
                                //Pass result
                                testslotMask.UpdateTestResult((TestResult.PASS));
                                testslotMask.UpdateTestDesc("Slot Populated Mask[Bit-4] in DIGESTS message is updated as 1", -1);

                            }
                            else
                            {
                                //Fail result
                                testslotMask.UpdateTestResult((TestResult.FAIL));
                                testslotMask.UpdateTestDesc("Slot Populated Mask[Bit-4] in DIGESTS message is not updated as 1", -1);
                            }
                        }
                        // Both mask checks write into the same testslotMask. It is left out while
                        // it is still NORESULT, for example when neither mask element was decoded.
                        if (testslotMask.TestResult != TestResult.NORESULT)
                            testobj.AddTest(testslotMask);



                    }
                }

                //fill slot mask info message into FWAuthIfno
                ObjComm.objhelper.UpdateSlotMaskFromDigest(ObjComm.m_StrmSrv.AuthMsgList);
                // The flow sub-result is added, and the slot mask update runs, whenever the power
                // transfer phase was found, even if SELECTED_SLOTS was missing and no other lookup
                // ran.
                testobj.AddTest(testobjFlowSeqResult);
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

        //*************************************************
        //    GET TX DIGEST MESSAGE FROM QI PHASECONTROL
        //*************************************************
        public QIMsg GetDiegestMessageFromList(QIPhaseControl qIPhase)
        {

            // Returns the first message of a listed digest type that also has a Digest_bits
            // element. A type match without that element resets rMsg and the scan goes on; null
            // comes back when no message qualifies. The && binds only to the DIGEST_DPP15_2
            // comparison, so only that type also needs the Authentication category.
            QIMsg rMsg = null;
            for (int iMsgcount = 0; iMsgcount < qIPhase.qIMsgs.Count; iMsgcount++)
            {
                if (qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_RPP_1 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_RPP_2 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_RPP_3 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_RPP_4 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP5_1 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP5_2 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP5_3 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP5_4 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP10_1 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP10_2 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP10_3 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP10_4 ||
                                    qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP15_1 ||
                                    (qIPhase.qIMsgs[iMsgcount].msgType == MsgType.DIGEST_DPP15_2 && qIPhase.qIMsgs[iMsgcount].msgCategory == MsgCategory.Authentication))
                {
                    rMsg = qIPhase.qIMsgs[iMsgcount];


                    QIMsgElement firstbit = ObjComm.objhelper.GetQIdecodedElement(qIPhase.qIMsgs[iMsgcount].iMsgElements, MsgDecodedEnum.Digest_bits);
                    if (firstbit != null)
                    {
                        break;
                    }
                    // Clearing rMsg here keeps a type match that lacks Digest_bits from being
                    // returned if no later message qualifies.
                    rMsg = null;


                }

            }
            return rMsg;
        }
        public StatusMessage AddStatusMsgs()
        {

            // Builds the status message for waitforvalidMsgs: one expected
            // COMMUNICATION_ESTABLISHED element, with the texts shown when it is received and when
            // it is not, wrapped with a second constructor argument of 3.
            List<StatusMessageElement> statusmsgElements = new List<StatusMessageElement>();

            // Add start message
            StatusMessageElement start = new StatusMessageElement(MsgType.COMMUNICATION_ESTABLISHED, false, 1);
            start.strReceivedExpData = "Tester established Communication with BSUT.";
            start.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            statusmsgElements.Add(start);

            StatusMessage statusMsg = new StatusMessage(statusmsgElements,3);

            return statusMsg;
        }
    }
}
