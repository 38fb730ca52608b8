/*
 * Runs an authentication test on the RefAT coil that captures the PTx's certificate messages. For
 * up to two leaf certificates, it checks that the PTMC held in the leaf issuer DN matches the
 * PTx's own PTMC, and that the subject DN matches the configured Qi-ID. ExecuteTestcase drives the
 * tester and stores the captured messages as a QIvalidationhelper. ValidateTest() later hands the
 * first stored helper to the overload, which parses each certificate and adds subtests to the test
 * result, so execution must run before validation on the same instance. The certificate messages
 * are read from the stream service on ObjComm, while the GET CAPS message is looked up in the
 * stored helper.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace QiDataModel.QITestCasesV_1_3_3
{
    /// <summary>
    /// Per-run state is the test details set by the caller, the tester object fetched in the
    /// constructor, and the list of captured message sets that ExecuteTestcase fills and
    /// ValidateTest reads.
    /// </summary>
    public class TD_1_1_10_PTX_AUT_010 : iTestCase
    {
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        public TD_1_1_10_PTX_AUT_010()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // The list starts empty so that ValidateTest() can tell a run that captured nothing
            // (Count 0) from one that stored a helper.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path; the outcome is written to the test result object by
        /// ValidateTest, not carried by this return value.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool rslt = false;
            // The service is started before the selection check and stopped after it, so an
            // unselected test still starts and stops the service but stores no helper.
            this.ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // Selects the RefAT coil, starts the V1.3 test case in the authentication section,
                // issues the remove-token and, 500 ms later, place-token interactions, then waits
                // for the authentication messages before keeping what was captured.
                this.ObjComm.objTester.CoilSelection(CoilType.RefAT, false);
                this.ObjComm.StartTestCase_V_1_3(3, CoilType.RefAT, SectionID.AUTH_SECTION, true,
                                   true);
                this.ObjComm.Pol_UserInteractions(TestAction.RemoveToken);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.PlaceToken, CoilType.RefAT);
                this.ObjComm.waitforvalidMsgs133Authentication(30, this.ObjComm.QITimingParameters._10_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only one helper is added per run, and ValidateTest() only ever reads index 0 of
                // the list.
                qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RefAT));
            }
            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null, false);
            return rslt;
        }

        /// <summary>
        /// With no captured helper, a result that is not already PASS becomes RETEST, while an
        /// earlier PASS is left as it is.
        /// </summary>
        public bool ValidateTest()
        {
            bool rslt = false;
            if (qIvalidationhelpers.Count > 0)
            {
                rslt = ValidateTest(this.testCase.TestResultObject, qIvalidationhelpers[0]);
                this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
            }
            else if (this.testCase.TestResultObject.TestResult != TestResult.PASS)
            {
                this.testCase.TestResultObject.UpdateTestResult(TestResult.RETEST);
                this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
            }
            return rslt;
        }

        /// <summary>
        /// The PTMC and Qi-ID subtests are created once and shared by every certificate, so up to
        /// two certificates write into the same two results. Both are added after the loop, and
        /// with no certificate messages they are added without having been updated.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rslt = false;
            QITestResult qiPTMCofLeafs = new QITestResult("Verify PTMC of Leafs", 1);
            QITestResult qiQIIDofLeafs = new QITestResult("Verify Qi-ID of Leafs", 2);
            try
            {
                int i = 0;
                List<AuthMsg> authMsgList = ObjComm.m_StrmSrv.AuthMsgList;
                // Certificate messages come from the stream service's list, not from
                // qIvalidationhelper; FindAll keeps their list order, which decides which one is
                // Certificate 1 and which is Certificate 2.
                List<AuthMsg> certmsgs = authMsgList.FindAll(x => x.AuthMsgType == AuthenticationMsgType.Cert);
                foreach (var item in certmsgs)
                {
                    i++;
                    QITestResult qIRSIDLength_testsub = new QITestResult(String.Format("Verify Certificate {0}",i), i);
                    // The counter is raised and a subtest built before this check, so the loop
                    // reads at most two certificates; a third only creates a subtest that is never
                    // added.
                    if (i > 2) break;
                    if (item != null)
                    {
                        // The issuer and subject raw data of one message are each parsed into
                        // their own certificate object; the subject one supplies every field
                        // compared below.
                        var IssuerRawData = ObjComm.objhelper.GetQIdecodedElement(item.msgElements, MsgDecodedEnum.AUTCertIssuerRawData);
                        ManufacturerCACert prodUnitCert = new ManufacturerCACert();
                        prodUnitCert.UpdateCertificateFields(IssuerRawData.PayloadBytes, null);

                        var subjectRawData = ObjComm.objhelper.GetQIdecodedElement(item.msgElements, MsgDecodedEnum.AUTCertSubjectRawData);
                        ProductCACert productCACert = new ProductCACert();
                        productCACert.UpdateCertificateFields(subjectRawData.PayloadBytes, null);

                        List<MsgDecodedEnum> lstCertificatefields = new List<MsgDecodedEnum>() { MsgDecodedEnum.TXSubjectDN };
                        // Checks only the TXSubjectDN field, recording any finding in this
                        // certificate's subtest, which then decides whether the NOT_PERFORMED
                        // check below marks it PASS.
                        ObjComm.objhelper.validateAuthenticationCertificateFields(qIRSIDLength_testsub, prodUnitCert, productCACert, lstCertificatefields);

                        // Find returns null when the parsed subject has no TXIssuerDN field;
                        // reading Value then throws and the catch marks the whole test
                        // INVALID_TEST.
                        var PTMC_Capscert = productCACert.certificateFields.Find(x => x.FieldName == MsgDecodedEnum.TXIssuerDN);
                        List<byte> TX_SubjectDN = new List<byte>();
                        TX_SubjectDN.AddRange(PTMC_Capscert.Value);
                        // Keeps the first four bytes of the issuer DN; if it is shorter than four
                        // bytes, RemoveRange throws and the catch marks the test invalid.
                        TX_SubjectDN.RemoveRange(4, TX_SubjectDN.Count - 4);
                        // The four bytes are read as UTF-8 text, so a PTMC written in the DN as
                        // the characters 002A compares equal to the hex string 002A built below.
                        string PTMC_Subject = Encoding.UTF8.GetString(TX_SubjectDN.ToArray());
                        // Stays empty when neither source yields a value; four decoded bytes
                        // always give at least one character, so that case always ends in FAIL.
                        string PTMC_Get_Cap = "";
                        QIMsg qIMsg = ObjComm.objhelper.GetExpectedQIMessage(qIvalidationhelper.qIMsgs, MsgType.AuthenticationMsg, MsgDecodedEnum.AUTCAPS, -1);
                        if (qIMsg != null)
                        {
                            // Packet bytes 2 and 3 hold the PTMC and are written as four hex
                            // characters to compare with the certificate.
                            byte[] manufacturer = new byte[2] { qIMsg.PktByteList[2], qIMsg.PktByteList[3] };
                            // BitConverter gives uppercase hex pairs joined by dashes: bytes 0x00
                            // and 0x2A yield 00-2A, and removing the dash gives 002A.
                            PTMC_Get_Cap = BitConverter.ToString(manufacturer).Replace("-", "");
                        }
                        else if (QIHelper.IsGetCapsValUpdated) //Get CAPS message PTMC from cfg
                        {
                            // The configured manufacturer code has its first two characters
                            // dropped, and the remainder is then compared as it stands.
                            PTMC_Get_Cap = QIHelper.objgetCap.manufacturerCode.Remove(0,2);
                        }                        
                        // String equality is ordinal and case-sensitive, so a lowercase configured
                        // value never matches the uppercase hex that BitConverter produces.
                        if (PTMC_Get_Cap == PTMC_Subject)
                        {
                            qiPTMCofLeafs.UpdateTestResult(TestResult.PASS);
                            qiPTMCofLeafs.UpdateTestDesc("PTMC value from Leaf Issuer field matches with PTx's PTMC");
                        }
                        else
                        {
                            qiPTMCofLeafs.UpdateTestResult(TestResult.FAIL);
                            qiPTMCofLeafs.UpdateTestDesc("PTMC value from Leaf Issuer field doesn't match with PTx's PTMC");
                        }
                        var PTxSubjectDN = productCACert.certificateFields.Find(x => x.FieldName == MsgDecodedEnum.TXSubjectDN);
                        List<byte> LeafSubjectDN = new List<byte>();
                        string LeafSubjectDN_String = "";
                        // The whole subject DN is decoded, not a prefix, and must equal the
                        // configured Qi-ID exactly. A missing TXSubjectDN field makes PTxSubjectDN
                        // null, so reading Value throws into the catch.
                        LeafSubjectDN.AddRange(PTxSubjectDN.Value);
                        LeafSubjectDN_String = Encoding.UTF8.GetString(LeafSubjectDN.ToArray());
                        if (LeafSubjectDN_String == QIHelper.qIConfiguration.qiID)
                        {
                            qiQIIDofLeafs.UpdateTestResult(TestResult.PASS);
                            qiQIIDofLeafs.UpdateTestDesc("Qi-ID value from Leaf SubjectDN field matches with Qi-ID in SDF");
                        }
                        else
                        {
                            qiQIIDofLeafs.UpdateTestResult(TestResult.FAIL);
                            qiQIIDofLeafs.UpdateTestDesc("Qi-ID value from Leaf SubjectDN field doesn't matches with Qi-ID in SDF");
                        }
                    }
                    else
                    {
                        qIRSIDLength_testsub.UpdateTestResult(TestResult.INCOMPLETE);
                        qIRSIDLength_testsub.UpdateTestDesc(string.Format("Tester unable to find Certificate {0}", i));
                    }
                    // A subtest that no step updated is treated as passed, while any result
                    // already set by the field validation, such as FAIL, is kept.
                    if (qIRSIDLength_testsub.TestResult == TestResult.NOT_PERFORMED)
                    {
                        qIRSIDLength_testsub.UpdateTestResult(TestResult.PASS);
                        qIRSIDLength_testsub.UpdateTestDesc("PTMC and QI-ID are present in WPC Qi product registration form.");
                    }
                    qITest.AddTest(qIRSIDLength_testsub);
                }
                qITest.AddTest(qiPTMCofLeafs);
                qITest.AddTest(qiQIIDofLeafs);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.INVALID_TEST);
                qITest.UpdateTestDesc("Could not validate captured certificate messages, Verify the setup and rerun", -1);
            }
            return rslt;
        }

        /// <summary>
        /// Builds a status message with an empty element list, which ExecuteTestcase hands to the
        /// authentication wait.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statMsgList = new List<StatusMessageElement>();

            StatusMessage statusMsg = new StatusMessage(statMsgList, 1);
            return statusMsg;
        }
        /// <summary>
        /// Reads one DER element from the front of the queue: tag 0x30 or 0x31, then a 0x82
        /// long-form length (two length bytes) or a 0x81 one (one length byte), then that many
        /// content bytes. For 30 82 01 2C the length is 0x012C = 300, and the list returned holds 4
        /// + 300 bytes. A short-form length records FAIL after taking only the two header bytes.
        /// With two or fewer bytes queued, nothing is read and qITest is left unchanged.
        /// </summary>
        private List<byte> GetCertificateRawData(QITestResult qITest, Queue<byte> CertRawdata)
        {
            List<byte> rawcert = new List<byte>();
            if (CertRawdata.Count > 2)
            {

                int firstByte = CertRawdata.Dequeue();
                rawcert.Add((byte)firstByte);
                int secondByte = CertRawdata.Dequeue();
                rawcert.Add((byte)secondByte);

                bool bCheckFlag = false;

                if (firstByte == 48 || firstByte == 49)
                {
                    if (secondByte == 130)
                    {
                        bCheckFlag = true;
                        byte byte1 = CertRawdata.Dequeue();
                        byte byte2 = CertRawdata.Dequeue();
                        rawcert.Add(byte1);
                        rawcert.Add(byte2);
                        int totalDequebytes = byte1 << 8 | byte2;
                        rawcert.AddRange(DequeCertainBytes(CertRawdata, totalDequebytes));

                    }
                    else if (secondByte == 129)
                    {
                        bCheckFlag = true;
                        byte byte1 = CertRawdata.Dequeue();
                        rawcert.Add(byte1);
                        rawcert.AddRange(DequeCertainBytes(CertRawdata, byte1));

                    }

                    if (!bCheckFlag)
                    {
                        qITest.UpdateTestResult(TestResult.FAIL);
                        qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30, 0x82");
                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc("The first two bytes of Certificate contain 0x"
                            + firstByte.ToString("X").PadLeft(2, '0').ToUpper()
                            + ", 0x"
                            + secondByte.ToString("X").PadLeft(2, '0').ToUpper());
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30 or 0x31");
                }

            }

            return rawcert;
        }

        /// <summary>
        /// Dequeues exactly the requested count or, when fewer bytes are queued, nothing at all; in
        /// that case it returns an empty list and leaves the queue as it was.
        /// </summary>
        private List<byte> DequeCertainBytes(Queue<byte> QueRawdata, int totalDequebytes)
        {
            List<byte> value = new List<byte>();
            if (QueRawdata.Count >= totalDequebytes)
            {
                for (int dqCount = 0; dqCount < totalDequebytes; dqCount++)
                {
                    value.Add(QueRawdata.Dequeue());
                }
            }
            return value;
        }

    }
}
