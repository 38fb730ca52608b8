/*
 * Runs the authentication part of compliance test TD 8.4.41 against a power transmitter and grades
 * the captured traffic. ExecuteTestcase drives the shared tester: it selects the TPR_1B coil,
 * starts test 41 in section 15, prompts the operator, waits for messages and stores the capture in
 * qIvalidationhelpers. ValidateTest then passes the first stored capture to ValidateSubTest. That
 * method walks the tester's authentication message list: it checks the fields of each
 * Get_Certificate request and the PTx/PRx alternation of the ADT fragments in each Certificate
 * response. Results are attached as subtests to testCase.TestResultObject, so testCase must be set
 * first and ExecuteTestcase must run before ValidateTest.
 */
using TeldeVio;
using System.Collections.Generic;
using System.Windows.Forms;
using AppFrameWork;
namespace QiDataModel.QITestCasesV_1_3_RC3.PowerTransferPhase
{
    /// <summary>
    /// Keeps the capture between the execute and validate calls. Its results go into the
    /// TestResultObject of the TestCaseDetails assigned from outside.
    /// </summary>
    class TD_8_4_41_TEST_PTX_CPX_POW_S15_OXE_001 : QITestCases.iTestCase
    {
        #region Constructor
        public TD_8_4_41_TEST_PTX_CPX_POW_S15_OXE_001()
        {
            // Takes the tester communication object from QI_TesterCommCfg instead of building one.
            // Every call in this class goes through it.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Created empty here so ValidateTest can read Count even if ExecuteTestcase added
            // nothing.
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Properties
        QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Null until a caller assigns testCase. Every method below dereferences it, so it must be
        /// set before ExecuteTestcase or ValidateTest.
        /// </summary>
        TestCaseDetails testObj = null;
        List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }
            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }
            set
            {
                m_ObjComm = value;
            }
        }

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Captures traffic only for transmitters that support authentication. Otherwise it records
        /// a PASS with an explanatory description and adds no capture, so the else-if in
        /// ValidateTest leaves that PASS untouched.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retVal = false;
            bool bAuth = false;
            DialogResult dlgobj = DialogResult.None;
            // Uses the authentication flag from already-read capabilities when available.
            // Otherwise it asks the operator, and any answer except Yes counts as not supported.
            if (QIHelper.IsGetCapsValUpdated)
                bAuth = QIHelper.objgetCap.AI;
            else
            {
                dlgobj = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (dlgobj == DialogResult.Yes)
                {
                    bAuth = true;
                }
            }
            if (bAuth)
            {
                // The service is started for every authenticating run and stopped after it, even
                // when the test is not selected and nothing is captured.
                ObjComm.Start_Service(testCase.TestId);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The coil is selected before StartTestCase_V_1_3 is given the same coil type
                    // and section 15.
                    ObjComm.objTester.CoilSelection(CoilType.TPR_1B);
                    ObjComm.StartTestCase_V_1_3(41, CoilType.TPR_1B, SectionID.section15);
                    ObjComm.Pol_UserInteractions(TestAction.Pol_UserInteractions);
                    // Pauses 500 units of the tester's WaitFor between the two operator
                    // interactions.
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Remove_TX_PowerOff, CoilType.TPR_1B);
                    // Waits up to the five-minute delay for traffic, using the status message from
                    // AddStatusMsgs. The capture is read only after this returns.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Only one helper is ever added per run. ValidateTest reads index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1B));
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            else
            {
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication");
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
            }
            return retVal;
        }
        /// <summary>
        /// Validation runs only outside manual mode. With no capture, a result that is not PASS
        /// becomes ABORT, while the PASS from the non-authentication path is kept.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The subtests added by ValidateSubTest are what change TestResultObject; its
                    // return value is only stored.
                    retVal = ValidateSubTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ABORT);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return retVal;
        }
        /// <summary>
        /// Requires a power transfer phase ending in EndPowerTransfer in the capture. It then loops
        /// over Get_Certificate requests by index i until the helper returns null for index i. Each
        /// pass validates request i and its Certificate response i, then moves on.
        /// </summary>
        private bool ValidateSubTest(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;
            // The three result objects stand for the phase check, the current Get_Certificate
            // check and the current certificate-chain ADT check.
            QITestResult testobjB = new QITestResult("TD 8_4_41 : Validate Power transfer phase", 1);
            QITestResult testobj1 = new QITestResult("TD 8_4_41 : Validate GET_CERTIFICATE", 2);
            QITestResult testobjA = new QITestResult("TD 8_4_41 : Validate PTx ADT data packets in Certificate_Chain 0", 3);
            AuthenticationHelper obj = new AuthenticationHelper();
            QIPhaseControl objPwrTransfer = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.EndPowerTransfer);
            if (objPwrTransfer != null)
            {
                int i = 0;
                AuthMsg authmsg = null;
                // The lookup in this condition also records its outcome on the current testobj1.
                // On the pass that ends the loop, that outcome lands on the object that is later
                // aborted.
                while (ObjComm.objhelper.ValidateAuthExpectedMsgs(testobj1, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Get_Certificate, i) != null)
                {
                    // testobjA is recreated for every certificate exchange; a failed or aborted
                    // earlier exchange is attached first, and the last one is reported after the loop.
                    if (i > 0 && (testobjA.TestResult == TestResult.FAIL || testobjA.TestResult == TestResult.ABORT))
                        testobj.AddTest(testobjA);
                    // The index is numbered from 1. For example, on the first pass i is 0 and the
                    // chain name ends in "Certificate_Chain 1".
                    testobjA = new QITestResult(string.Format("TD 8_4_41 : Validate PTx ADT data packets in Certificate_Chain {0}", i + 1), 3);
                    // A throwaway result receives the outcome of this second request lookup, so
                    // only the returned message is used.
                    QITestResult TC8_4_41_GET_CERT = new QITestResult("", 2);
                    authmsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(TC8_4_41_GET_CERT, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Get_Certificate, i);
                    AuthMsg msg = ObjComm.objhelper.ValidateAuthExpectedMsgs(testobj1, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Certificate, i);
                    // The field checks run after the Certificate lookup, whose Pass would otherwise
                    // replace their Abort.
                    if (authmsg != null)
                        validateGetCertElements(authmsg, testobj1);
                    if (testobj1.TestResult == TestResult.FAIL || testobj1.TestResult == TestResult.ABORT)
                        testobj.AddTest(testobj1);
                    // The next Get_Certificate check is named with the count so far. After three
                    // passes it is "Validate GET_CERTIFICATE_3".
                    testobj1 = new QITestResult(string.Format("TD 8_4_41 : Validate GET_CERTIFICATE_{0}", i + 1), 2);
                    i = i + 1;

                    List<QIMsg> DatPktList = new List<QIMsg>();
                    // If no Certificate response was found, msg is null, j < null is false and the
                    // loop is skipped. The empty list then leads to the ABORT below.
                    for (int j = 0; j < msg?.QiMsgs.Count; j++)
                    {
                        // Keeps, in logged order, fragments whose type is any of the thirteen
                        // types listed first. By operator precedence, the last type is kept only
                        // when its category is Fwm.
                        if (!(msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_1_Start_ADT1_Frag_Rx_from_PTx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_1_Start_ADT1_Frag_Tx_from_PRx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_2_ADT2_Frag_Rx_from_PTx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_2_ADT2_Frag_Tx_from_PRx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_3_ADT3_Frag_Rx_from_PTx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_3_ADT3_Frag_Tx_from_PRx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_4_ADT4_Frag_Rx_from_PTx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_4_ADT4_Frag_Tx_from_PRx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_5_ADT5_Frag_Rx_from_PTx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_5_ADT5_Frag_Tx_from_PRx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_6_ADT6_Frag_Rx_from_PTx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_6_ADT6_Frag_Tx_from_PRx &&
                            msg.QiMsgs[j].msgType != MsgType.DataTransferPhase_7_ADT7_Frag_Rx_from_PTx) || msg.QiMsgs[j].msgType == MsgType.DataTransferPhase_7_ADT7_Frag_Tx_from_PRx && msg.QiMsgs[j].msgCategory == MsgCategory.Fwm)//PTx
                        {
                            DatPktList.Add(msg.QiMsgs[j]);

                        }
                    }
                    if (DatPktList.Count > 0)
                    {
                        // The first kept fragment fixes the expected pattern. A fragment from the
                        // PTx first means even positions must be PTx. Otherwise even positions
                        // must be PRx.
                        if (DatPktList[0]?.msgType == MsgType.DataTransferPhase_1_Start_ADT1_Frag_Rx_from_PTx || DatPktList[0]?.msgType == MsgType.DataTransferPhase_2_ADT2_Frag_Rx_from_PTx ||
                            DatPktList[0]?.msgType == MsgType.DataTransferPhase_3_ADT3_Frag_Rx_from_PTx || DatPktList[0]?.msgType == MsgType.DataTransferPhase_4_ADT4_Frag_Rx_from_PTx ||
                            DatPktList[0]?.msgType == MsgType.DataTransferPhase_5_ADT5_Frag_Rx_from_PTx || DatPktList[0]?.msgType == MsgType.DataTransferPhase_6_ADT6_Frag_Rx_from_PTx ||
                            DatPktList[0]?.msgType == MsgType.DataTransferPhase_7_ADT7_Frag_Rx_from_PTx)
                        {
                            ValidateEvenOddSeq(DatPktList, testobjA);
                        }
                        else
                            ValidateOddEvenSeq(DatPktList, testobjA);
                    }
                    else
                    {
                        testobjA.UpdateTestDesc("Power Transmitter Data transport stream is not initialized");
                        testobjA.UpdateTestResult(TestResult.ABORT);
                    }
                }
                // Only the last chain check gets a success text; earlier chain checks are attached
                // only when they failed or aborted.
                if (testobjA.TestResult == TestResult.PASS)
                    testobjA.UpdateTestDesc("Logged ADT packets in Data transport streams are alternatingly in Even and Odd set");
                // With no Get_Certificate at all, i stays 0 and the chain-0 object is never
                // attached. The below-five abort below is still reported.
                if (i > 0)
                    testobj.AddTest(testobjA);
                // For example, three exchanges leave i at 3, so "Validate GET_CERTIFICATE_3" is
                // aborted with the fewer-than-five text. Five or more exchanges add nothing here.
                if (i < 5)
                {
                    testobj1.UpdateTestResult(TestResult.ABORT);
                    testobj1.UpdateTestDesc("Data transport stream opened less than 5 times");
                    testobj.AddTest(testobj1);
                }
            }
            else
            {
                // Without the power transfer phase, no authentication message is examined.
                testobjB.UpdateTestResult(TestResult.ABORT);
                testobjB.UpdateTestDesc("BSUT could not enter into Power Trasfer phase..");
                testobj.AddTest(testobjB);
            }
            return retVal;
        }
        /// <summary>
        /// Method to get Communication established message with Parameter id = 1
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Builds a single element for StopWirelessPower with 1 and Value decoding.
            // ExecuteTestcase hands it to waitforvalidMsgs together with the two texts set here.
            List<StatusMessageElement> stmsglist = new List<StatusMessageElement>();
            StatusMessageElement statElem = new StatusMessageElement(MsgType.StopWirelessPower, false, 1, MsgDecodedEnum.Value);
            statElem.strReceivedExpData = "Tester established Communication with BSUT.";
            statElem.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            stmsglist.Add(statElem);
            return new StatusMessage(stmsglist, 3);
        }
        /// <summary>
        /// Checks a Get_Certificate request in a fixed order: slot number 0, Offset70 0, Offset98
        /// 0, Length98 0, then Length70 32. Only the first Abort's text survives; for example, slot
        /// 0 with Offset70 of 1 leaves "Offset70 was not updated as 0 in Get_Certificate" and the
        /// rest is not examined.
        /// </summary>
        public void validateGetCertElements(AuthMsg msgGetCert, QITestResult testRes)
        {
            //Validate Slot number = 0 in Rx from Tx Get_Cert
            QIMsgElement slotNumber = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.SLOT_NUMBER);
            // A field absent from the decoded elements leads to the Abort at its turn in the order
            // below.
            QIMsgElement Offset70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.OFFSET70);
            QIMsgElement Offset98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.OFFSET98);
            QIMsgElement Length98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length98);
            QIMsgElement Length70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length70);
            // Each check overwrites the same description and result, but the checks stop at
            // the first Abort so it is kept. A missing element yields null, and the null
            // comparison goes to the Abort branch.
            if (slotNumber?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Slot number in Get_Certificate was updated as 0 ");
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Slot number was not updated as 0 Get_Certificate");
                testRes.UpdateTestResult(TestResult.ABORT);
            }
            if (testRes.TestResult == TestResult.ABORT) return;
            if (Offset70?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset70 field in Get_Certificate was updated as 0");
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Offset70 was not updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.ABORT);
            }
            if (testRes.TestResult == TestResult.ABORT) return;
            if (Offset98?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset98 field in Get_Certificate was updated as 0");
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Offset98 was not updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.ABORT);
            }
            if (testRes.TestResult == TestResult.ABORT) return;
            if (Length98?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Length98 field in Get_Certificate was updated as 0");
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Length98 was not updated as 0");
                testRes.UpdateTestResult(TestResult.ABORT);
            }
            if (testRes.TestResult == TestResult.ABORT) return;
            // Length70 is the one field required to be 32 rather than 0.
            if (Length70?.ParamValue == 32)
            {
                testRes.UpdateTestDesc("Length70 field in Get_Certificate was updated as 32");
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Length70 was not updated as 32");
                testRes.UpdateTestResult(TestResult.ABORT);
            }
        }

        /// <summary>
        /// case to varify the Even odd sequence of the ADT
        /// </summary>
        public void ValidateEvenOddSeq(List<QIMsg> msgList, QITestResult testObj)
        {
            for (int i = 0; i < msgList.Count; i++)
            {
                //The Even numbered logged packets must be orginated from the PTx
                if ((i % 2) == 0)
                {
                    if ((msgList[i].msgType == MsgType.DataTransferPhase_1_Start_ADT1_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_2_ADT2_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_3_ADT3_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_4_ADT4_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_5_ADT5_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_6_ADT6_Frag_Rx_from_PTx) ||
                        msgList[i].msgType == MsgType.DataTransferPhase_7_ADT7_Frag_Rx_from_PTx)
                    {
                        testObj.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        testObj.UpdateTestResult(TestResult.FAIL);
                        testObj.UpdateTestDesc("ADT mismatch found in Even and Odd sequence, Observed at " + ModuleHelper.FormatTime(msgList[i].dStartTime, Units.uSEC));
                        // No need to go further
                        return;
                    }
                }
                else //The Odd numbered logged packets must be orginated from the PRx
                {
                    if ((msgList[i].msgType == MsgType.DataTransferPhase_1_Start_ADT1_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_2_ADT2_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_3_ADT3_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_4_ADT4_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_5_ADT5_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_6_ADT6_Frag_Tx_from_PRx) ||
                        msgList[i].msgType == MsgType.DataTransferPhase_7_ADT7_Frag_Tx_from_PRx)
                    {
                        testObj.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        // Mark as fail and no need to go further
                        testObj.UpdateTestResult(TestResult.FAIL);
                        testObj.UpdateTestDesc("ADT mismatch found in Even and Odd sequence, Observed at " + ModuleHelper.FormatTime(msgList[i].dStartTime, Units.uSEC));
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors ValidateEvenOddSeq with the PRx expected at even indexes. For example, PRx, PTx,
        /// PRx, PTx passes. Its mismatch text carries no time stamp.
        /// </summary>
        public void ValidateOddEvenSeq(List<QIMsg> msgList, QITestResult testObj)
        {
            for (int i = 0; i < msgList.Count; i++)
            {
                if ((i % 2) == 0)//The Even numbered logged packets must be orginated from the PRx
                {
                    if (msgList[i].msgType == MsgType.DataTransferPhase_1_Start_ADT1_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_2_ADT2_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_3_ADT3_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_4_ADT4_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_5_ADT5_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_6_ADT6_Frag_Tx_from_PRx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_7_ADT7_Frag_Tx_from_PRx)
                    {
                        testObj.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        // Mark as fail and no need to go further
                        testObj.UpdateTestResult(TestResult.FAIL);
                        testObj.UpdateTestDesc("ADT mismatch found in Even Odd sequence");
                        return;
                    }
                }
                else//The Odd numbered logged packets must be orginated from the PTx
                {
                    if ((msgList[i].msgType == MsgType.DataTransferPhase_1_Start_ADT1_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_2_ADT2_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_3_ADT3_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_4_ADT4_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_5_ADT5_Frag_Rx_from_PTx ||
                        msgList[i].msgType == MsgType.DataTransferPhase_6_ADT6_Frag_Rx_from_PTx) ||
                        msgList[i].msgType == MsgType.DataTransferPhase_7_ADT7_Frag_Rx_from_PTx)
                    {
                        testObj.UpdateTestResult(TestResult.PASS);
                    }
                    else
                    {
                        testObj.UpdateTestResult(TestResult.FAIL);
                        testObj.UpdateTestDesc("ADT mismatch found in Even Odd sequence");
                        // No need to go further
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
