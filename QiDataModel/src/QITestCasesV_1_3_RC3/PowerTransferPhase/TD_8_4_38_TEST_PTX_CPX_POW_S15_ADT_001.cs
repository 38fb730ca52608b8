/*
 * Checks, in one Qi compliance test, which ADT data packets a power transmitter sends inside each
 * CERTIFICATE chain that answers a GET_CERTIFICATE during extended power transfer. ExecuteTestcase
 * decides whether authentication applies, from cached capabilities or an operator prompt, runs the
 * tester setup and stores a snapshot of the captured log. ValidateTest reads that snapshot,
 * requires the extended power transfer phase, and visits the GET_CERTIFICATE requests by index.
 * For each index it records the request-field checks and keeps at most one ADT packet from the
 * matching chain. The kept packets are then graded INFO or PASS by their type.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Windows.Forms;
namespace QiDataModel.QITestCasesV_1_3_RC3.PowerTransferPhase
{
    public class TD_8_4_38_TEST_PTX_CPX_POW_S15_ADT_001 : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase and read by ValidateTest, which uses only element 0 and
        /// reports FAIL when the list is empty and the result is not already INFO.
        /// </summary>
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

        public TD_8_4_38_TEST_PTX_CPX_POW_S15_ADT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool blnStatus = false;
            bool AuthIndex = false;
            DialogResult dlgResult = DialogResult.None;
            // Cached capabilities decide through the AI flag; without them only a Yes from the
            // operator runs the test.
            if (QIHelper.IsGetCapsValUpdated)
                AuthIndex = QIHelper.objgetCap.AI;
            else
            {
                dlgResult = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true);
                if (dlgResult == DialogResult.Yes)
                    AuthIndex = true;
            }
            if (AuthIndex)
            {
                // Start_Service and Stop_Service bracket the run; the capture between them happens
                // only when the test is selected.
                ObjComm.Start_Service(testCase.TestId);
                if (testCase.TestResultObject.m_IsSelected)
                {

                    ObjComm.objTester.CoilSelection(CoilType.PRMTX, false);
                    ObjComm.StartTestCase_V_1_3(38, CoilType.PRMTX, SectionID.TESTER_INTG_SYS_WIRED_CHRG, true, true, null, false, -1, false, 0, false, false, -1);
                    // The TST1 coil is removed first, then, after a wait, the primary coil is
                    // adjusted so the transmitter under test can communicate.
                    ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.TST1, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Adjust, CoilType.PRMTX, true, true);
                    // Blocks until valid messages arrive or the five-minute limit passes, showing
                    // the Identification status text; the captured log becomes the helper
                    // ValidateTest reads.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRMTX));
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());

            }
            else
            {
                // The INFO result also stops ValidateTest from reporting missing captures as FAIL.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication");
                testCase.TestResultObject.UpdateTestResult(TestResult.INFO);
            }
            return blnStatus;
        }
        public bool ValidateTest()
        {
            bool blnStatus = false;
            // Automated checks run only outside manual mode.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Sub-results are added by the private overload; the object's own TestResult
                    // is then re-applied.
                    blnStatus = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.INFO)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return blnStatus;
        }

        private bool ValidateTest(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool blnstatus = false;
            // test1 reports a missing power transfer phase, test2 the GET_CERTIFICATE at the
            // current index, and test3 the ADT packet verdicts.
            QITestResult test1 = new QITestResult("TD 8_4_38 : Validate Power transfer phase", (int)QITestResultGroup.LEVEL_1);
            QITestResult test2 = new QITestResult("TD 8_4_38 : Validate GET_CERTIFICATE", (int)QITestResultGroup.LEVEL_2);
            QITestResult test3 = new QITestResult("TD 8_4_38 : Validate PTx ADT data packets", (int)QITestResultGroup.LEVEL_3);

            AuthenticationHelper authobj = new AuthenticationHelper();

            // Without an EXTENDED_POWER_TRANSFER control message, no certificate check runs and
            // test1 fails.
            var qiphasemsg = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.EXTENDED_POWER_TRANSFER, 0, 0, MsgType.CONTROLMESSAGE);

            if (qiphasemsg != null)
            {
                int index = 0;
                List<QIMsg> ADTList = new List<QIMsg>();
                var isSeq = false;
                AuthMsg msg = null;
                // Loops over index 0, 1, 2 and onward while a GET_CERTIFICATE exists there; the
                // repeat lookup reports into the discarded test4, so test2 only gets the condition
                // call, the field checks and the CERTIFICATE lookup.
                while (ObjComm.objhelper.ValidateAuthExpectedMsgs(test2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, index) != null)
                {
                    QITestResult test4 = new QITestResult("", (int)QITestResultGroup.LEVEL_2);
                    msg = ObjComm.objhelper.ValidateAuthExpectedMsgs(test4, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, index);
                    if (msg != null)
                        validateGetCertElements(msg, test2);
                    isSeq = true;
                    // May be null; the scan below then does nothing because the lifted comparison
                    // with a null count is false.
                    var CertChain = ObjComm.objhelper.ValidateAuthExpectedMsgs(test2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATE, index);
                    index++;
                    // Because && binds tighter than ||, a packet matches if its type is any of the
                    // thirteen listed ADT types in any category, or if it is ADT_AUTH_EXT with
                    // category Response. The break keeps only the first match, so each chain adds
                    // at most one packet. For example, a chain holding ADC_DATA then ADTEXT then
                    // ADT adds only the ADTEXT.
                    for (int iMsgreceived = 0; (iMsgreceived < CertChain?.QiMsgs.Count); iMsgreceived++)
                    {
                        if (!(CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADT &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADTEXT &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADTCUS &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADTEXTCUS &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADTAUTH &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADTAUTHEXT &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADTVERSION &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADT_VERSION_EXT &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADT_EPP &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADT_EPP_EXT &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADT_ALIGNMENT &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADT_ALIGNMENT_EXT &&
                            CertChain.QiMsgs[iMsgreceived].msgType != MsgType.ADT_AUTH)
                            ||
                            CertChain.QiMsgs[iMsgreceived].msgType == MsgType.ADT_AUTH_EXT &&
                            CertChain.QiMsgs[iMsgreceived].msgCategory == MsgCategory.Response)
                        {
                            ADTList.Add(CertChain.QiMsgs[iMsgreceived]);
                            break;
                        }
                    }

                    // Only a PASS or FAIL test2 is attached. index was already incremented, so
                    // after index 0 the next title reads GET_CERTIFICATE_2 while the next lookup
                    // uses index 1.
                    if (test2.TestResult == TestResult.FAIL || test2.TestResult == TestResult.PASS)
                        testobj.AddTest(test2);
                    test2 = new QITestResult(string.Format("TD 8_4_38 : Validate GET_CERTIFICATE_{0}", index + 1), (int)QITestResultGroup.LEVEL_2);
                }
                // True once any GET_CERTIFICATE was found; with no kept ADT packets test3 still
                // reports a count of 0.
                if (isSeq)
                {
                    for (int iMsgreceived = 0; iMsgreceived < ADTList.Count; iMsgreceived++)
                    {
                        // Base types ADT, ADTCUS, ADTAUTH, ADTVERSION, ADT_EPP, ADT_ALIGNMENT and
                        // ADT_AUTH give INFO; the other kept types, such as ADTEXT or
                        // ADT_AUTH_EXT, give PASS. Each packet's type and time are appended to
                        // test3's description.
                        if (!(ADTList[iMsgreceived].msgType != MsgType.ADT &&
                        ADTList[iMsgreceived].msgType != MsgType.ADTCUS &&
                        ADTList[iMsgreceived].msgType != MsgType.ADTAUTH &&
                        ADTList[iMsgreceived].msgType != MsgType.ADTVERSION &&
                        ADTList[iMsgreceived].msgType != MsgType.ADT_EPP &&
                        ADTList[iMsgreceived].msgType != MsgType.ADT_ALIGNMENT)
                        ||
                        ADTList[iMsgreceived].msgType == MsgType.ADT_AUTH)
                            test3.UpdateTestResult(TestResult.INFO);
                        else
                            test3.UpdateTestResult(TestResult.PASS);
                        test3.UpdateTestDesc(string.Format("{0} was found after ADC/auth packet at {1}", ADTList[iMsgreceived].msgType, ModuleHelper.FormatTime(ADTList[iMsgreceived].dStartTime)));
                    }
                    test3.UpdateTestDesc(string.Format("Total number of ADT packets logged and validated from Certificate_Chain is: {0}", ADTList.Count));
                    testobj.AddTest(test3);
                }
                else
                {
                    // No GET_CERTIFICATE at index 0, so the first test2 is reported as FAIL.
                    test2.UpdateTestResult(TestResult.FAIL);
                    test2.UpdateTestDesc("Get_Certificate sequence was not initiated.");
                    testobj.AddTest(test2);
                }
            }
            else
            {
                test1.UpdateTestResult(TestResult.FAIL);
                test1.UpdateTestDesc("BSUT could not enter into Power Trasfer phase..");
                testobj.AddTest(test1);
            }
            return blnstatus;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgElements = new List<StatusMessageElement>();
            // The single status element watches for the Identification message and shows the
            // prompt until it arrives.
            StatusMessageElement msgele = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.iStrProtocol);
            msgele.strReceivedExpData = "Tester established Communication with BSUT.";
            msgele.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgElements.Add(msgele);
            return new StatusMessage(msgElements);
        }
        public void validateGetCertElements(AuthMsg msgGetCert, QITestResult testRes)
        {
            // Each of five fields writes to testRes: INFO with a matching description when it
            // holds the expected value, FAIL otherwise. Slot number, Offset70, Offset98 and
            // Length98 must be 0 and Length70 must be 16; a missing element counts as a mismatch.
            // Every call therefore updates testRes five times, in the order shown.
            QIMsgElement slotNumber = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.SlotNumber);
            QIMsgElement offset70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Offset70);
            QIMsgElement offset98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Offset98);
            QIMsgElement len70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length70);
            QIMsgElement len98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length98);
            if (slotNumber != null && slotNumber.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Slot number was updated as 0 Get_Certificate");
                testRes.UpdateTestResult(TestResult.INFO);
            }
            else
            {
                testRes.UpdateTestDesc("Slot number was not updated as 0 Get_Certificate");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (offset70 != null && offset70.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset70 field was updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.INFO);
            }
            else
            {
                testRes.UpdateTestDesc("Offset70 was not updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (offset98 != null && offset98.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset98 field was updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.INFO);
            }
            else
            {
                testRes.UpdateTestDesc("Offset98 was not updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (len98 != null && len98.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Length98 field was updated as 0");
                testRes.UpdateTestResult(TestResult.INFO);
            }
            else
            {
                testRes.UpdateTestDesc("Length98 was not updated as 0");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (len70 != null && len70.ParamValue == 16)
            {
                testRes.UpdateTestDesc("Length70 field was updated as 16");
                testRes.UpdateTestResult(TestResult.INFO);
            }
            else
            {
                testRes.UpdateTestDesc("Length70 was not updated as 16");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
        }
    }
}
