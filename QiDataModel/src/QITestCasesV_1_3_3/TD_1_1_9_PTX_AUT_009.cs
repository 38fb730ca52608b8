/*
 * Runs an authentication test on the RefAT coil that captures the PTx's certificate messages and
 * checks the RSID of up to two leaf certificates. Each leaf's RSID field is validated, and the two
 * leaves must carry different RSIDs. ExecuteTestcase drives the tester and stores the captured
 * messages as a QIvalidationhelper. ValidateTest() then runs the overload, which reads the
 * certificate messages from the stream service on ObjComm and adds one subtest per certificate
 * plus one comparison subtest.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCasesV_1_3_3
{
    public class TD_1_1_9_PTX_AUT_009 : iTestCase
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
        public TD_1_1_9_PTX_AUT_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starting empty lets ValidateTest() tell whether ExecuteTestcase stored anything to
            // validate.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Returns false on every path; results are written only by ValidateTest.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool rslt = false;
            // Start and stop wrap the selection check, so an unselected test still starts and
            // stops the service but stores no helper.
            this.ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                this.ObjComm.objTester.CoilSelection(CoilType.RefAT, false);
                this.ObjComm.StartTestCase_V_1_3(3, CoilType.RefAT, SectionID.AUTH_SECTION, true,
                                  true);
                this.ObjComm.Pol_UserInteractions(TestAction.RemoveToken);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.PlaceToken, CoilType.RefAT);
                this.ObjComm.waitforvalidMsgs133Authentication(30, this.ObjComm.QITimingParameters._10_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The captured messages become the single helper that ValidateTest() reads at
                // index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RefAT));
            }
            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null, false);
            return rslt;
        }
        public bool ValidateTest()
        {
            bool rslt = false;
            // Only the first helper is validated; with none, a result that is not already PASS
            // becomes RETEST, and a PASS is kept.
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

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rslt = false;
            QITestResult qIRSIDLength_test = new QITestResult("Verify Length of RSID", 1);
            // The comparison subtest is filled after the loop from the two RSID strings gathered
            // during it.
            QITestResult qiRSIDofLeafs = new QITestResult("Compare RSID of Leafs", 2);
            try
            {
                int i = 0;
                List<AuthMsg> authMsgList = ObjComm.m_StrmSrv.AuthMsgList;
                List<AuthMsg> certmsgs = authMsgList.FindAll(x => x.AuthMsgType == AuthenticationMsgType.Cert);
                // SubjectDNHash holds the RSID of Certificate 1 and SubjectDNHash2 that of
                // Certificate 2; both start empty, so a certificate that was never read compares
                // as an empty string.
                string SubjectDNHash = "", SubjectDNHash2 = "";
                foreach (var item in certmsgs)
                {
                    i++;
                    QITestResult qIRSIDLength_testsub = new QITestResult(String.Format("Verify Certificate {0}",i), i);
                    // A fresh field object per iteration, replaced by the parsed RSID field once
                    // the certificate is read; the PASS description below reads its DecodedData.
                    CertificateFieldElement RSIDCertificateField = new CertificateFieldElement();
                    // Raising the counter before this check limits the loop to two certificates; a
                    // third only builds its subtest before breaking.
                    if (i > 2) break;
                    if (item != null)
                    {
                        // Issuer and subject raw data are parsed into separate certificate
                        // objects, and the subject one supplies the RSID.
                        var IssuerRawData = ObjComm.objhelper.GetQIdecodedElement(item.msgElements, MsgDecodedEnum.AUTCertIssuerRawData);
                        ManufacturerCACert prodUnitCert = new ManufacturerCACert();
                        prodUnitCert.UpdateCertificateFields(IssuerRawData.PayloadBytes, null);

                        var subjectRawData = ObjComm.objhelper.GetQIdecodedElement(item.msgElements, MsgDecodedEnum.AUTCertSubjectRawData);
                        ProductCACert productCACert = new ProductCACert();
                        productCACert.UpdateCertificateFields(subjectRawData.PayloadBytes, null);

                        List<MsgDecodedEnum> lstCertificatefields = new List<MsgDecodedEnum>() { MsgDecodedEnum.ProductUnitRSID };
                        // Validates only the ProductUnitRSID field, writing any failure into this
                        // certificate's subtest.
                        ObjComm.objhelper.validateAuthenticationCertificateFields(qIRSIDLength_testsub, prodUnitCert, productCACert, lstCertificatefields);

                        // Find returns null if the parsed subject lacks the RSID field; reading
                        // DecodedData then throws into the catch.
                        RSIDCertificateField = productCACert.certificateFields.Find(x => x.FieldName == MsgDecodedEnum.ProductUnitRSID);
                        if (i > 1)
                            SubjectDNHash2 = RSIDCertificateField.DecodedData;
                        else
                            SubjectDNHash = RSIDCertificateField.DecodedData;
                    }
                    else
                    {
                        qIRSIDLength_testsub.UpdateTestResult(TestResult.INCOMPLETE);
                        qIRSIDLength_testsub.UpdateTestDesc(string.Format("Tester unable to find Certificate {0}",i));
                    }
                    // An untouched subtest means the field validation recorded nothing, so it
                    // passes and reports the decoded RSID.
                    if (qIRSIDLength_testsub.TestResult == TestResult.NOT_PERFORMED)
                    {
                        qIRSIDLength_testsub.UpdateTestResult(TestResult.PASS);
                        qIRSIDLength_testsub.UpdateTestDesc("RSID value is " + RSIDCertificateField.DecodedData);
                    }
                    qITest.AddTest(qIRSIDLength_testsub);
                }
                // Counts every certificate message, even past the second, but only the first two
                // RSIDs are compared.
                if (certmsgs.Count > 1)
                {
                    // The decoded strings are compared with ordinal equality, so equal RSIDs fail
                    // and any difference passes.
                    if (SubjectDNHash == SubjectDNHash2)
                    {
                        qiRSIDofLeafs.UpdateTestResult(TestResult.FAIL);
                        qiRSIDofLeafs.UpdateTestDesc("RSID of Leafs are same");
                    }
                    else
                    {
                        qiRSIDofLeafs.UpdateTestResult(TestResult.PASS);
                        qiRSIDofLeafs.UpdateTestDesc("RSID of Leafs are Unique");
                    }
                }else
                {
                    // Fewer than two certificate messages leaves the uniqueness check INCOMPLETE
                    // rather than FAIL.
                    qiRSIDofLeafs.UpdateTestResult(TestResult.INCOMPLETE);
                    qiRSIDofLeafs.UpdateTestDesc("Tester unable to find two Certificates");
                }
                qITest.AddTest(qiRSIDofLeafs);
            }
            catch (Exception ex)
            {
                // Any exception is logged and marks the test invalid; subtests added before it stay
                // in the result and the rest are missing.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.INVALID_TEST);
                qITest.UpdateTestDesc("Could not validate captured certificate messages, Verify the setup and rerun", -1);
            }
            return rslt;
        }

        /// <summary>
        /// Builds a status message with an empty element list for the authentication wait in
        /// ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statMsgList = new List<StatusMessageElement>();

            StatusMessage statusMsg = new StatusMessage(statMsgList, 1);
            return statusMsg;
        }
        /// <summary>
        /// Reads one DER element from the front of the queue: tag 0x30 or 0x31, then a 0x82 length
        /// with two length bytes or a 0x81 length with one. For 30 82 01 2C, 0x012C = 300 content
        /// bytes follow; for 30 81 40, 0x40 = 64 follow. A short-form length records FAIL after
        /// taking the two header bytes, and with two or fewer bytes queued, nothing is read and
        /// qITest is unchanged.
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
        /// Dequeues exactly the requested count, or nothing when fewer bytes are queued, in which
        /// case it returns an empty list and leaves the queue untouched.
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
