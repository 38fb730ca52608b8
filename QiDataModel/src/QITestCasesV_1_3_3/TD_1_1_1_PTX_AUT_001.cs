/*
 * Runs an authentication test on the RefAT coil that captures the PTx's certificate chain and
 * checks its layout. It compares the two-byte chain length with the payload size, the leading
 * 32-byte root hash with the SHA-256 of a root CA file stored locally, and the DER headers of the
 * manufacturer CA and product unit certificates that follow. ExecuteTestcase captures messages and
 * stores them as a QIvalidationhelper, and ValidateTest() passes the first one to the overload.
 * The overload walks the chain payload through a single queue, so each read depends on the bytes
 * the previous one consumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace QiDataModel.QITestCasesV_1_3_3
{
    public class TD_1_1_1_PTX_AUT_001 : iTestCase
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
        public TD_1_1_1_PTX_AUT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starting empty lets ValidateTest() tell whether ExecuteTestcase stored any captured
            // messages.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Follows the same run as the other authentication cases but starts test case 8 and waits
        /// with waitforvalidMsgs; the return value is false on every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool rslt = false;
            // Start and stop wrap the selection check, so an unselected test still starts and
            // stops the service without storing a helper.
            this.ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                this.ObjComm.objTester.CoilSelection(CoilType.RefAT, false);
                this.ObjComm.StartTestCase_V_1_3(8, CoilType.RefAT, SectionID.AUTH_SECTION, true,
                                    true);
                this.ObjComm.Pol_UserInteractions(TestAction.RemoveToken);
                this.ObjComm.WaitFor(500);
                this.ObjComm.Pol_UserInteractions(TestAction.PlaceToken, CoilType.RefAT);
                this.ObjComm.waitforvalidMsgs(30, this.ObjComm.QITimingParameters._10_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RefAT));
            }
            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null, false);
            return rslt;
        }
        public bool ValidateTest()
        {
            bool rslt = false;
            // Only the first stored helper is validated; with none, a result that is not already
            // PASS becomes RETEST.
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
        /// Subtests are added to qITest only after the whole chain has been read, so an exception
        /// anywhere in the try adds none of them. The catch only logs and sets no result, unlike
        /// the branch where no certificate is found.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rslt = false;
            QITestResult cert_chain_len_Test = new QITestResult("Verify Certificate Chain lengths",1);
            QITestResult qiRootCertificateHash = new QITestResult("Verify Root Certificate Hash",2);
            QITestResult qiManufacturerCACert_test = new QITestResult("Verify Manufacturer CA",3);
            QITestResult qiCertificate = new QITestResult("Verify Product Unit Certificate ",4);

            try{
            List<AuthMsg> authMsgList = ObjComm.m_StrmSrv.AuthMsgList;
            // Looks up a Cert message in the stream service's list and also receives
            // cert_chain_len_Test; a null result means no certificate was found.
            AuthMsg certmsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(cert_chain_len_Test, authMsgList, AuthenticationMsgType.Cert, 0, false);

            if (certmsg != null)
            {
                QITestResult qIcert_test = new QITestResult("Verify Certificate", 0);
                QIMsgElement certSize = ObjComm.objhelper.GetQIdecodedElement(certmsg.msgElements, MsgDecodedEnum.Authentication_Cert_Size);

                // The payload is copied into a queue and consumed front to back: one type byte,
                // two chain-length bytes, 32 root-hash bytes, the manufacturer CA certificate,
                // then the product unit certificate.
                Queue<byte> CertRawdata = new Queue<byte>();
                foreach (byte temp in certmsg.Payload)
                {
                    CertRawdata.Enqueue(temp);
                }
                CertRawdata.Dequeue();//for removing type
                X509Certificate2 RootDerCert = new X509Certificate2(FWAppObj.FWHost.AppDataFolder + @"\SampleFiles\Authentication\TestCA.pem");
                // The chain length is big-endian in payload bytes 1 and 2 and counts every byte
                // after the type byte, including the two length bytes; a 600-byte payload must
                // carry 0x0257, which is 599.
                int certificateChainLength = certmsg.Payload[1] << 8 | certmsg.Payload[2];

                if (certificateChainLength == certmsg.Payload.Count - 1)
                {
                    cert_chain_len_Test.UpdateTestResult(TestResult.PASS);
                    cert_chain_len_Test.UpdateTestDesc("Certificate Chain length[" + (certmsg.Payload.Count - 1) + "] matches with first 2 bytes[" + certificateChainLength + "]");
                }
                else
                {
                    cert_chain_len_Test.UpdateTestResult(TestResult.FAIL);
                    cert_chain_len_Test.UpdateTestDesc("Certificate Chain length[" + (certmsg.Payload.Count - 1) + "] not matched with first 2 bytes[" + certificateChainLength + "]");
                }

                CertRawdata.Dequeue();//for removing ChainLength
                CertRawdata.Dequeue();//for removing ChainLength
                // If fewer than 32 bytes remain, this returns an empty list, and compareRootHash
                // then throws on its first index, ending validation in the catch.
                List<byte> RootHash = DequeCertainBytes(CertRawdata, 32);

                //SHA-256 Hash
                SHA256 mySHA256 = SHA256.Create();
                // The hash is taken over the DER bytes of the root certificate loaded above from
                // the application data folder; if that file cannot be loaded, the constructor
                // throws into the catch.
                byte[] hashValue = mySHA256.ComputeHash(RootDerCert.GetRawCertData());

                compareRootHash(qiRootCertificateHash, RootHash, hashValue.ToList<byte>());

                var ManCertificateCA = new ManufacturerCACert();
                // The manufacturer CA is read before the product unit certificate because both are
                // taken in turn from the same queue.
                ManCertificateCA.UpdateCertificateFields(GetCertificateRawData(qiManufacturerCACert_test, CertRawdata));

                var productUnitCert = new ProductCACert();
                productUnitCert.UpdateCertificateFields(GetCertificateRawData(qiCertificate, CertRawdata));

                ObjComm.objhelper.validateAuthenticationCertificateFields(qIcert_test, ManCertificateCA, productUnitCert);

                qITest.AddTest(cert_chain_len_Test);
                qITest.AddTest(qiRootCertificateHash);
                qITest.AddTest(qiManufacturerCACert_test);
                qITest.AddTest(qiCertificate);
                // The certificate-field subtest is reported only when the field validation changed
                // it from NOT_PERFORMED.
                if (qIcert_test.TestResult != TestResult.NOT_PERFORMED)
                    qITest.AddTest(qIcert_test);
            }
            else
            {
                qITest.UpdateTestResult(TestResult.FAIL);
                qITest.UpdateTestDesc("Tester unable to find Certificate");
            }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
            }
            return rslt;
        }

        /// <summary>
        /// Compares the chain's hash with the computed one byte by byte over the computed hash's
        /// length. Each matching byte sets PASS, and the first mismatch sets FAIL and stops, so the
        /// result is PASS only when every byte matches. ChainRootHash must hold at least as many
        /// bytes as RootCA, or indexing throws.
        /// </summary>
        private void compareRootHash(QITestResult qitest, List<byte> ChainRootHash, List<byte> RootCA)
        {
            for (int i = 0; i < RootCA.Count; i++)
            {
                if (ChainRootHash[i] != RootCA[i])
                {
                    qitest.UpdateTestResult(TestResult.FAIL);
                    qitest.UpdateTestDesc("Root CA Certificate is different from Root Certificate Hash");
                    break;
                }else
                    qitest.UpdateTestResult(TestResult.PASS);
            }
            if (qitest.TestResult == TestResult.PASS) qitest.UpdateTestDesc("Root CA Certificate and Root Certificate Hash are equal");
        }

        /// <summary>
        /// Reads one DER element from the queue: tag 0x30 or 0x31, then only the 0x82 long form,
        /// whose next two bytes give the content length; for 30 82 03 10, it takes 0x0310 = 784
        /// more bytes. Any other length form, 0x81 included, records FAIL after taking only the two
        /// header bytes. With two or fewer bytes queued, the queue and qITest are left as they are.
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
        /// Returns exactly totalDequebytes bytes, or an empty list without consuming anything when
        /// the queue is shorter; exceptions are swallowed and whatever was read so far is returned.
        /// </summary>
        private List<byte> DequeCertainBytes(Queue<byte> QueRawdata, int totalDequebytes)
        {
            List<byte> value = new List<byte>();
            try
            {
                if (QueRawdata.Count >= totalDequebytes)
                {
                    for (int dqCount = 0; dqCount < totalDequebytes; dqCount++)
                    {
                        value.Add(QueRawdata.Dequeue());
                    }
                }
            }
            catch (Exception)
            {
            }

            return value;
        }

        /// <summary>
        /// A status message with an empty element list, handed to the wait in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statMsgList = new List<StatusMessageElement>();

            StatusMessage statusMsg = new StatusMessage(statMsgList, 1);
            return statusMsg;
        }
    }
}
