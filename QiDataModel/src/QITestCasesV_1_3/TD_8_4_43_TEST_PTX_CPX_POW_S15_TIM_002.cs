/*
 * Checks a transmitter that supports authentication: it looks at the power transfer phase, the
 * GET_CERTIFICATE message and the spacing of data transport packets sent during authentication.
 * ExecuteTestcase first decides whether the case applies, using cached capabilities or a Yes/No
 * prompt. If it applies, it configures one certificate sequence on the A6 coil, runs the tester
 * and stores the captured messages as a validation helper; otherwise it marks the case FAIL.
 * ValidateTest then passes the first helper to ValidateSubTest, which adds up to three
 * sub-results, and validateGetCertElements inspects decoded fields of the GET_CERTIFICATE message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_4_43_TEST_PTX_CPX_POW_S15_TIM_002 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private TestCaseDetails testObj = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_4_43_TEST_PTX_CPX_POW_S15_TIM_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool ret = false;
            bool value = false;
            DialogResult res = DialogResult.None;
            // Capability data already read from the device takes precedence. The operator is asked
            // only when that data has not been updated, and any answer other than Yes counts as
            // unsupported.
            if (QIHelper.IsGetCapsValUpdated)
                value = QIHelper.objgetCap.AI;
            else
            {
                res = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?",
                    "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, (List<String>)null);
                if (res == DialogResult.Yes)
                    value = true;
            }
            if (value)
            {

                // Service start and stop happen only for an applicable device, so the
                // non-applicable branch leaves qIvalidationhelpers empty.
                ObjComm.Start_Service(testCase.TestId);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // The previous case is cleared, and the A6 coil and a GET_CERTIFICATE sequence
                    // count of 1 are set before StartTestCase_V_1_3 begins the run.
                    this.ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(CoilType.A6, false);
                    ObjComm.objTester.ConfigureAuthGetCertSequence_count(1);
                    ObjComm.StartTestCase_V_1_3(43, CoilType.A6, SectionID.Section_8_4, true, false);
                    ObjComm.Pol_UserInteractions(TestAction.Stop);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.A6);
                    // The wait takes the five-minute delay from QITimingParameters and the XID91
                    // element from AddStatusMsgs. The helper is tagged with CoilType.A6 to match
                    // the coil chosen above.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    this.qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A6));
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            else
            {
                // The case is set to FAIL here so that ValidateTest, finding no helper, keeps this
                // FAIL and its description instead of switching to Indeterminate.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication", -1);
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
            }
            return ret;
        }

        public bool ValidateTest()
        {
            bool retValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    retValue = ValidateSubTest(testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // This guard preserves the FAIL written by ExecuteTestcase for devices without
                    // authentication support.
                    if (testCase.TestResultObject.TestResult != TestResult.FAIL)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.Indeterminate);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
            }
            return retValue;
        }

        public bool ValidateSubTest(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            // Sub-result ids 1 to 3 cover three checks. The power transfer result is reported only
            // when that phase is missing; the other two cover the certificate request and the
            // spacing between data transport packets.
            QITestResult testRes = new QITestResult("TD 8_4_43 : Validate Power transfer phase", 1);
            QITestResult testRes1 = new QITestResult("TD 8_4_43 : Validate GET_CERTIFICATE", 2);
            QITestResult testRes2 = new QITestResult("TD 8_4_43 : Validate Tdts between ADC/ADT datat packets in Certificate_Chain", 3);
            AuthenticationHelper objAuthhelper = new AuthenticationHelper();
            QIPhaseControl QIphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 0, MsgType.SignalStrength);
            AuthMsg msgGetCert = null;
            if (QIphase != null)
            {
                int authMsgCount = 0;
                List<QIMsg> QIadtadc = new List<QIMsg>();
                // The first lookup records its outcome in testRes1. A null return skips every
                // later check and adds testRes1 as it stands.
                if (ObjComm.objhelper.ValidateAuthExpectedMsgs(testRes1, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, authMsgCount) != null)
                {
                    QITestResult testRes3 = new QITestResult("", 2);
                    // The same lookup is repeated against a throwaway result, so the message is
                    // obtained without writing the second outcome into testRes1.
                    msgGetCert = ObjComm.objhelper.ValidateAuthExpectedMsgs(testRes3, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.GET_CERTIFICATE, authMsgCount);
                    if (msgGetCert != null)
                        validateGetCertElements(msgGetCert, testRes1);
                    // After validateGetCertElements, testRes1 is added only when it is PASS or
                    // Indeterminate. The DIGEST lookup below writes into the same testRes1, which
                    // is then added again under the same rule.
                    if (testRes1.TestResult == TestResult.PASS || testRes1.TestResult == TestResult.Indeterminate)
                        testobj.AddTest(testRes1);

                    AuthMsg getdigest = ObjComm.objhelper.ValidateAuthExpectedMsgs(testRes1, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.DIGEST, authMsgCount);
                    if (testRes1.TestResult == TestResult.PASS || testRes1.TestResult == TestResult.Indeterminate)
                        testobj.AddTest(testRes1);
                    // authMsgCount is raised only when the DIGEST message is found; every lookup
                    // above already ran with 0.
                    if (getdigest != null)
                    {
                        authMsgCount++;
                        QIadtadc = new List<QIMsg>();
                        // Only ADT, ADC and the listed auxiliary types are kept from the DIGEST
                        // message's packets, in received order. Proprietary_0x68 is kept only when
                        // its category is Payload.
                        for (int j = 0; j < getdigest.QiMsgs.Count; j++)
                        {
                            if (getdigest.QiMsgs[j].msgType == MsgType.ADT ||
                                getdigest.QiMsgs[j].msgType == MsgType.AuxiliaryDataControl ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT00 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT01 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT02 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT03 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT04 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT05 ||
                                getdigest.QiMsgs[j].msgType == MsgType.PowerControlHoldOff ||
                                getdigest.QiMsgs[j].msgType == MsgType.GeneralRequest ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT08 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADT09 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADC00 ||
                                getdigest.QiMsgs[j].msgType == MsgType.ADC01 ||
                                (getdigest.QiMsgs[j].msgType == MsgType.Proprietary_0x68 && getdigest.QiMsgs[j].msgCategory == MsgCategory.Payload))
                                QIadtadc.Add(getdigest.QiMsgs[j]);
                        }
                        if (QIadtadc.Count > 0)
                        {
                            // Each adjacent pair of kept packets is compared by start time: a gap
                            // of up to 1.5 takes the FAIL branch and a larger gap the PASS branch.
                            // For example, starts of 10.0 and 11.2 give 1.2, so FAIL; 10.0 and
                            // 12.0 give 2.0, so PASS. The last index has no successor and changes
                            // nothing, so with a single packet testRes2 is added with no update.
                            for (int i = 0; i < QIadtadc.Count; i++)
                            {
                                if (i + 1 < QIadtadc.Count && (QIadtadc[i + 1]?.dStartTime - QIadtadc[i]?.dStartTime) <= 1.5)
                                {
                                    testRes2.UpdateTestResult(TestResult.FAIL);
                                    testRes2.UpdateTestDesc($"Measured Tdts between {QIadtadc[i].msgType} at {Math.Round(QIadtadc[i].dStartTime, 3)}S and {QIadtadc[i + 1].msgType} at {Math.Round(QIadtadc[i + 1].dStartTime, 3)}S is within limit, Measured value: {Math.Round(QIadtadc[i + 1].dStartTime - QIadtadc[i].dStartTime, 3)}S, Limit [<=1000ms]", -1);
                                }
                                else
                                {
                                    if (i + 1 < QIadtadc.Count)
                                    {
                                        testRes2.UpdateTestResult(TestResult.PASS);
                                        testRes2.UpdateTestDesc($"Measured Tdts between {QIadtadc[i].msgType} at {Math.Round(QIadtadc[i].dStartTime, 3)}S and {QIadtadc[i + 1].msgType} at {Math.Round(QIadtadc[i + 1].dStartTime, 3)}S is more than 1S, Measured value: {Math.Round(QIadtadc[i + 1].dStartTime - QIadtadc[i].dStartTime, 3)}S, Limit [<=1000ms]", -1);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A DIGEST message with no matching packets gives Indeterminate, not
                            // FAIL.
                            testRes2.UpdateTestResult(TestResult.Indeterminate);
                            testRes2.UpdateTestDesc("ADT/ADC packets are not found in Data Transport Stream", -1);
                        }
                    }
                    else
                    {
                        testRes2.UpdateTestResult(TestResult.Indeterminate);
                        testRes2.UpdateTestDesc("No Certificate chain sent from BSUT", -1);
                    }
                    // testRes2 is added whenever the first GET_CERTIFICATE lookup returned a
                    // message, whichever branch set its result.
                    testobj.AddTest(testRes2);
                }
                else
                    testobj.AddTest(testRes1);
            }
            else
            {
                // Without a power transfer phase no authentication check runs, and only testRes is
                // reported.
                testRes.UpdateTestResult(TestResult.Indeterminate);
                testRes.UpdateTestDesc("BSUT could not enter into Power Trasfer phase..", -1);
                testobj.AddTest(testRes);
            }
            return ret;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsg = new List<StatusMessageElement>();
            // One XID91 element is expected, and its two texts describe whether the tester has
            // established communication yet.
            StatusMessageElement strmel = new StatusMessageElement(MsgType.XID91, false, 1, MsgDecodedEnum.NULL, null);
            strmel.strReceivedExpData = "Tester established Communication with BSUT.";
            strmel.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmsg.Add(strmel);
            return new StatusMessage(statusmsg, 3);
        }

        public void validateGetCertElements(AuthMsg msgGetCert, QITestResult testRes)
        {
            // Each field is fetched from the decoded element list. A missing element gives null,
            // which makes the ?. comparisons below false, so the else branch runs for it.
            QIMsgElement slotNumber = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.SLOTNUMBER);
            QIMsgElement offset70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.OFFSET70);
            QIMsgElement offset98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.OFFSET98);
            QIMsgElement Length70 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.LENGTH70);
            QIMsgElement Length98 = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.LENGTH98);
            // The five checks run in sequence on the same result object, each calling
            // UpdateTestDesc and UpdateTestResult, with Length70 checked last. A field equal to 0
            // (64 for Length70) takes the FAIL branch; any other or missing value takes the
            // Indeterminate branch.
            if (slotNumber?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Slot number field was updated as 0 Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            else
            {
                testRes.UpdateTestDesc("Slot number was not updated as 0 Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.Indeterminate);
            }
            if (offset70?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset70 field was updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            else
            {
                testRes.UpdateTestDesc("Offset70 was not updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.Indeterminate);
            }
            if (offset98?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset98 field was updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            else
            {
                testRes.UpdateTestDesc("Offset98 was not updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.Indeterminate);
            }
            if (Length98?.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Length98 field was updated as 0", -1);
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            else
            {
                testRes.UpdateTestDesc("Length98 was not updated as 0", -1);
                testRes.UpdateTestResult(TestResult.Indeterminate);
            }
            if (Length70?.ParamValue == 64)
            {
                testRes.UpdateTestDesc("Length70 field was updated as 64", -1);
                testRes.UpdateTestResult(TestResult.FAIL);
            }
            else
            {
                testRes.UpdateTestDesc("Length70 was not updated as 64", -1);
                testRes.UpdateTestResult(TestResult.Indeterminate);
            }
        }

    }
}
