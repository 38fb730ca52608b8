/*
 * Checks, in one Qi compliance test, the ADC data packets a power transmitter sends around each
 * GET_CERTIFICATE/CERTIFICATE exchange during extended power transfer. ExecuteTestcase decides
 * whether authentication applies, drives the tester through coil setup and stores a snapshot of
 * the captured log in qIvalidationhelpers. ValidateTest reads that snapshot, confirms the extended
 * power transfer phase, then walks the GET_CERTIFICATE requests by index. For each request it
 * checks the request fields and collects ADC_DATA responses found before and inside the
 * certificate chain. Each collected packet's Request field then gives an INFO or PASS verdict.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Collections.Generic;
using System.Windows.Forms;
namespace QiDataModel.QITestCasesV_1_3_RC3.PowerTransferPhase
{
    public class TD_8_4_37_TEST_PTX_CPX_POW_S15_ADC_001 : iTestCase
    {
        QI_TesterCommCfg m_ObjComm = null;
        TestCaseDetails testObj = null;
        /// <summary>
        /// Captured snapshots: ExecuteTestcase appends one and ValidateTest reads only element 0,
        /// so an empty list means nothing was captured.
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

        public TD_8_4_37_TEST_PTX_CPX_POW_S15_ADC_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool blnStatus = false;
            bool AuthIndex = false;
            DialogResult dlgResult = DialogResult.None;
            // With capabilities already read, the AI flag decides applicability without a prompt;
            // otherwise only an explicit Yes from the operator enables the test.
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
                // Stop_Service below runs whether or not the capture inside the selection check
                // happens.
                ObjComm.Start_Service(testCase.TestId);
                if (testCase.TestResultObject.m_IsSelected)
                {

                    ObjComm.objTester.CoilSelection(CoilType.PRMTX, false);
                    ObjComm.StartTestCase_V_1_3(37, CoilType.PRMTX, SectionID.TESTER_INTG_SYS_WIRED_CHRG, true, true, null, false, -1, true, 0, false, false, -1);
                    // The operator removes the TST1 coil, then adjusts the primary coil before
                    // message collection starts.
                    ObjComm.Pol_UserInteractions(TestAction.Remove, CoilType.TST1, true, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Adjust, CoilType.PRMTX, true, true);
                    // Waits up to the five-minute timing limit for valid messages, showing the
                    // Identification status from AddStatusMsgs; the log is then stored for
                    // ValidateTest.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRMTX));
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());

            }
            else
            {
                // Marked INFO so ValidateTest does not turn the absent capture into a FAIL.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication");
                testCase.TestResultObject.UpdateTestResult(TestResult.INFO);
            }
            return blnStatus;
        }
        public bool ValidateTest()
        {
            bool blnStatus = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first snapshot is validated; afterwards the result object's current
                    // TestResult is re-applied through UpdateTestResult.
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
            // test1 is reported only when the phase check fails, test2 follows the GET_CERTIFICATE
            // at the current index, and test3 gathers the ADC verdicts.
            QITestResult test1 = new QITestResult("TD 8_4_37 : Validate Power transfer phase", (int)QITestResultGroup.LEVEL_1);
            QITestResult test2 = new QITestResult("TD 8_4_37 : Validate GET_CERTIFICATE_0", (int)QITestResultGroup.LEVEL_2);
            QITestResult test3 = new QITestResult("TD 8_4_37 : Validate PTx ADC data packets", (int)QITestResultGroup.LEVEL_3);

            AuthenticationHelper authobj = new AuthenticationHelper();

            // Without an EXTENDED_POWER_TRANSFER control message in the phase log, no
            // authentication check runs and test1 fails.
            var qiphasemsg = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.EXTENDED_POWER_TRANSFER, 0, 0, MsgType.CONTROLMESSAGE);

            if (qiphasemsg != null)
            {
                int index = 0;
                List<QIMsg> CertList = new List<QIMsg>();
                var isSeq = false;
                AuthMsg msg = null; ;
                // Visits index 0, 1, 2 and onward until no GET_CERTIFICATE exists at that index;
                // the body repeats the lookup into the discarded test4, so only the condition call
                // and the CERTIFICATE lookup report into test2.
                while (ObjComm.objhelper.ValidateAuthExpectedMsgs(test2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, index) != null)
                {
                    QITestResult test4 = new QITestResult("", (int)QITestResultGroup.LEVEL_2);
                    msg = ObjComm.objhelper.ValidateAuthExpectedMsgs(test4, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, index);
                    if (msg != null)
                        validateGetCertElements(msg, test2);
                    isSeq = true;
                    var CertChain = ObjComm.objhelper.ValidateAuthExpectedMsgs(test2, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.CERTIFICATE, index);

                    // Only a PASS or FAIL result is attached; the fresh test2 is titled with
                    // index+1 before the increment, so after index 0 the next is
                    // GET_CERTIFICATE_1.
                    if (test2.TestResult == TestResult.FAIL || test2.TestResult == TestResult.PASS)
                        testobj.AddTest(test2);
                    test2 = new QITestResult(string.Format("TD 8_4_37 : Validate GET_CERTIFICATE_{0}", index + 1), (int)QITestResultGroup.LEVEL_2);
                    index++;
                    if (msg != null && CertChain != null)
                    {
                        // Takes the first reverse-communication packet strictly between the
                        // request's last packet and the chain's first packet; with the request
                        // ending at global index 120 and the chain starting at 130, a packet at
                        // 125 qualifies, and its response is kept only if it is an ADC_DATA
                        // response.
                        var nextpkt = ObjComm.m_StrmSrv.QiMsgList.Find(x => (x.msgType == MsgType.REVERSECOMM
                        && x.GlobalPktIndex > msg.QiMsgs[msg.QiMsgs.Count - 1].GlobalPktIndex && x.GlobalPktIndex < CertChain.QiMsgs[0].GlobalPktIndex));
                        if (nextpkt != null)
                        {
                            var nxt = ObjComm.objhelper.GetQImessageResponse(ObjComm.m_StrmSrv.QiMsgList, nextpkt, MsgDecodedEnum.iStrProtocol);
                            if ((nxt != null) && nxt.msgType == MsgType.ADC_DATA && nxt?.msgCategory == MsgCategory.Response)
                            {
                                CertList.Add(nxt);
                            }
                        }
                    }
                    // A null CertChain makes the lifted comparison false, so no chain packets are
                    // scanned.
                    for (int iMsgreceived = 0; (iMsgreceived < CertChain?.QiMsgs.Count); iMsgreceived++)
                    {
                        if (CertChain.QiMsgs[iMsgreceived].msgType == MsgType.ADC_DATA && CertChain.QiMsgs[iMsgreceived].msgCategory == MsgCategory.Response)
                        {
                            CertList.Add(CertChain.QiMsgs[iMsgreceived]);
                        }
                    }
                }
                // True once any GET_CERTIFICATE was found, even with no ADC packets collected, in
                // which case test3 reports a count of 0.
                if (isSeq)
                {
                    QIMsgElement decodedmsg = null;
                    for (int iMsgreceived = 0; iMsgreceived < CertList.Count; iMsgreceived++)
                    {
                        decodedmsg = ObjComm.objhelper.GetQIdecodedElement(CertList[iMsgreceived].iMsgElements, MsgDecodedEnum.Request);
                        // Packets without a Request field add no verdict. Values 0, 2, 5 and 0x11
                        // through 0x1E give INFO; any other, such as 1, 0x10 or 0x1F, gives PASS.
                        if (decodedmsg != null)
                        {
                            // From Phase 1.3 : Request field being 0x5 is the trigger condition, FOD which will stop the wireless power transfer.
                            if (decodedmsg.ParamValue == 0 || decodedmsg.ParamValue == 2 || decodedmsg.ParamValue == 5
                                || (decodedmsg.ParamValue > 0x10 && decodedmsg.ParamValue < 0x1F))
                                test3.UpdateTestResult(TestResult.INFO);
                            else
                                test3.UpdateTestResult(TestResult.PASS);
                            test3.UpdateTestDesc(string.Format("Logged ADC packet with Request field value is: {0}, observed at {1}", decodedmsg.ParamValue, ModuleHelper.FormatTime(CertList[iMsgreceived].dStartTime)));
                        }
                    }
                    test3.UpdateTestDesc(string.Format("Total number of ADC packets logged and validated from Certificate_Chain is: {0}", CertList.Count));
                    testobj.AddTest(test3);
                }
                else
                {
                    // No GET_CERTIFICATE at index 0 means the sequence never started, so the first
                    // test2 is reported as FAIL.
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
            // One expected element, for the Identification message, with text for when
            // communication is seen and a prompt until then.
            StatusMessageElement msgele = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.iStrProtocol);
            msgele.strReceivedExpData = "Tester established Communication with BSUT.";
            msgele.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgElements.Add(msgele);
            return new StatusMessage(msgElements);
        }

        public void validateGetCertElements(AuthMsg msgGetCert, QITestResult testRes)
        {
            // Slot number, both offsets and Length98 must be 0 and Length70 must be 16; a missing
            // element counts as a mismatch. Only mismatches write to testRes, each with its own
            // description, so a fully matching request leaves it unchanged.
            QIMsgElement slotNumber = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.SlotNumber);
            QIMsgElement offset70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Offset70);
            QIMsgElement offset98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Offset98);
            QIMsgElement len70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length70);
            QIMsgElement len98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length98);
            if (slotNumber == null || slotNumber.ParamValue != 0)
            {
                testRes.UpdateTestDesc("Slot number was not updated as 0 Get_Certificate");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (offset70 == null || offset70.ParamValue != 0)
            {
                testRes.UpdateTestDesc("Offset70 was not updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (offset98 == null || offset98.ParamValue != 0)
            {
                testRes.UpdateTestDesc("Offset98 was not updated as 0 in Get_Certificate");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (len98 == null || len98.ParamValue != 0)
            {
                testRes.UpdateTestDesc("Length98 was not updated as 0");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            if (len70 == null || len70.ParamValue != 16)
            {
                testRes.UpdateTestDesc("Length70 was not updated as 16");
                testRes.UpdateTestResult(TestResult.FAIL);
            }
        }
    }
}
