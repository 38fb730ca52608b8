/*
 * Runs the multiple-certificate readout case on coil TPR_1B and checks the signature algorithm,
 * public key and structure of each leaf certificate found. ExecuteTestcase starts the service,
 * walks the tester through coil selection, power transfer and receiver placement, waits for
 * authentication traffic, and records a snapshot of updated messages. ValidateTest then reads the
 * first two CertificateMsg entries from ObjComm.m_StrmSrv.AuthMsgList. For each entry it builds
 * manufacturer and product CA certificate objects and asks the shared helper to judge three leaf
 * fields. Each per-certificate verdict is added as a sub-result of the test's result object.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;

namespace QiDataModel.QITestCasesV_1_3_3
{
    /// <summary>
    /// 6.1.1.4 Read Out Multiple PTx Certificate Variant
    /// System Architecture: PTx
    /// Recommendation: Mandatory
    /// </summary>

    public class TD_1_1_4_PTX_AUT_004 : iTestCase
    {
        /// <summary>
        /// Source of every tester action and of the stream server holding the captured
        /// authentication messages.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled during ExecuteTestcase; its count decides whether ValidateTest checks
        /// certificates or reports that messages were not captured.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;


        public TestCaseDetails testCase
        {
            get => testObj;
            set { testObj = value; }
        }

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        public TD_1_1_4_PTX_AUT_004()
        {
            // The communication object is fetched once here; assigning ObjComm later replaces it
            // for both execution and validation.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            // retVal is never changed, so the caller always receives false; results are reported
            // only through testCase.TestResultObject.
            bool retVal = false;
            ObjComm.Start_Service(testCase.TestId.ToString());

            // The tester steps run only for a selected case, but the service is started and
            // stopped either way.
            if (testCase.TestResultObject.m_IsSelected)
            {
                _ = ObjComm.objTester.CoilSelection(CoilType.TPR_1B);
                // The case is started on TPR_1B before power transfer is enabled; the receiver is
                // placed after the WaitFor(500) pause.
                ObjComm.StartTestCase_V_1_3(3, CoilType.TPR_1B);
                _ = ObjComm.Pol_UserInteractions(TestAction.EnablePowerTransfer, CoilType.TPR_1A);
                ObjComm.WaitFor(500, null);
                _ = ObjComm.Pol_UserInteractions(TestAction.PlaceRx, CoilType.TPR_1B);

                // The wait's return value is dropped; only the snapshot stored next decides
                // whether validation runs.
                _ = ObjComm.waitforvalidMsgs133Authentication(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // One helper entry per run; ValidateTest() reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1B));

            }

            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retVal;
        }
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // When a snapshot exists, the detailed checks run and the top-level result is
            // re-applied with its current value; otherwise a missing capture turns a non-PASS
            // result into FAIL.
            if (qIvalidationhelpers.Count > 0)
            {
                bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else if (testCase.TestResultObject.TestResult != TestResult.PASS)
            {
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
            }
            return bRetVal;
        }
     
        /// <summary>
        /// The qIvalidationhelper argument is not read; certificates come from the communication
        /// object's stream server.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
		{
            bool bRetVal = false;

            QITestResult ValidateAuthCertData = new QITestResult("Verify Product Unit Certificate", 1);
            QITestResult ValidateAuthCertType = new QITestResult("Verify Leaf Certificate Signature", 2);
            QITestResult ValidateAuthCertPublicKey = new QITestResult("Verify Leaf Certificate ECC Public Key", 3);
            QITestResult ValidateAuthCertVersion = new QITestResult("Verify Leaf Certificate Version", 4);

            try
            {
                int count = 0;

                List<AuthMsg> listAuthMsgs = ObjComm.m_StrmSrv.AuthMsgList;
                // Filters the captured authentication messages down to certificate messages,
                // keeping their list order.
                List<AuthMsg> allCertMsgs = listAuthMsgs.FindAll(x => x.AuthMsgType == AuthenticationMsgType.CertificateMsg);

                foreach (AuthMsg authMsg in allCertMsgs)
                {
                    count++;
                    QITestResult ValidateAuthCertData_1 = new QITestResult("Verify Certificate " + count, count);
                    // Caps the check at two certificates; the sub-result made for the third
                    // message is discarded when the loop exits.
                    if (count > 2)
                    {
                        break;
                    }

                    if (authMsg != null)
                    {
                        // Both CA certificate objects are filled from the payload bytes of their
                        // decoded elements; an exception here skips the remaining messages and
                        // lands in the catch block.
                        QIMsgElement certificateElement = ObjComm.objhelper.GetQIdecodedElement(authMsg.msgElements, MsgDecodedEnum.Manufacturer_CA_Cert);
                        ManufacturerCACert _ManufacturerCACert = new ManufacturerCACert();
                        _ManufacturerCACert.UpdateCertificateFields(certificateElement.PayloadBytes);

                        certificateElement = ObjComm.objhelper.GetQIdecodedElement(authMsg.msgElements, MsgDecodedEnum.Product_CA_Cert);
                        ProductCACert _ProductCACert = new ProductCACert();
                        _ProductCACert.UpdateCertificateFields(certificateElement.PayloadBytes);

                        // Three leaf fields are judged in one helper call: the certificate itself,
                        // its signature algorithm ID and its public key.
                        List<MsgDecodedEnum> certFieldsList = new List<MsgDecodedEnum>
                        {
                            MsgDecodedEnum.Product_Unit_Cert,
                            MsgDecodedEnum.Product_Unit_Signature_Alg_ID,
                            MsgDecodedEnum.Leaf_Public_Key
                        };

                        ObjComm.objhelper.validateAuthenticationCertificateFields(ValidateAuthCertData_1, _ManufacturerCACert, _ProductCACert, certFieldsList);
                    }
                    else
                    {
                        ValidateAuthCertData_1.UpdateTestResult(TestResult.NoResponse);
                        ValidateAuthCertData_1.UpdateTestDesc(("Tester unable to find Certificate " + count));
                    }

                    // Promotion to PASS happens only when the helper left the sub-result at
                    // ReceiveData; FAIL or NoResponse from the helper stays.
                    if (ValidateAuthCertData_1.TestResult == TestResult.ReceiveData)
                    {
                        ValidateAuthCertData_1.UpdateTestResult(TestResult.PASS);
                        // Three descriptions are written in turn, one for each requested field:
                        // signature algorithm, public key curve and certificate version.
                        ValidateAuthCertData_1.UpdateTestDesc("Leaf Certificates Signature is ECDSA-SHA256");
                        ValidateAuthCertData_1.UpdateTestDesc("Leaf Certificates ECC public key specified with NISTp256");
                        ValidateAuthCertData_1.UpdateTestDesc("Leaf Certificates specifier for X.509version 3 certificate");
                    }
                    qITest.AddTest(ValidateAuthCertData_1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and mark the test invalid. Sub-results added before the
                // failure stay in the report.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Standard, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.INVALID_TEST);
                qITest.UpdateTestDesc("Could not validate captured certificate messages, Verify the setup and rerun", -1);
            }
            return bRetVal;
        }

        #region PrivateMethods

        /// <summary>
        /// Returns a StatusMessage built from an empty element list, passed to the authentication
        /// wait in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> theStatusMsgs = new List<StatusMessageElement>();

            return new StatusMessage(theStatusMsgs, 1);
        }
        /// <summary>
        /// Parses one DER header from the front of the queue and returns header plus content,
        /// recording the verdict on qITest. Example: bytes 30 81 7F give a one-byte length of 0x7F
        /// = 127, so 127 more bytes are taken and 130 are returned.
        /// </summary>
        private List<byte> GetCertificateRawData(QITestResult qITest, Queue<byte> CertRawdata)
        {
            List<byte> Certbytes = new List<byte>();
            // At least three bytes must be queued; with exactly three and a 0x82 second byte, the
            // fourth Dequeue throws InvalidOperationException.
            if (CertRawdata.Count > 2)
            {
                int data;
                data = CertRawdata.Dequeue();
                Certbytes.Add((byte)data);
                int data1 = CertRawdata.Dequeue();
                Certbytes.Add((byte)data1);
                bool bValid = false;

                // Only the SEQUENCE (0x30) and SET (0x31) tags are accepted as the first byte; any
                // other first byte fails without reading further.
                if (data == 0x30 || data == 0x31)
                {
                    if (data1 == 0x82)
                    {
                        bValid = true;
                        byte data2 = CertRawdata.Dequeue();
                        byte data3 = CertRawdata.Dequeue();
                        Certbytes.Add(data2);
                        Certbytes.Add(data3);
                        // Two length bytes are combined big-endian: 0x01 and 0xF4 give 0x01F4 =
                        // 500 content bytes.
                        int Conatinerbytes= (data2 << 8) | (data3);
                        List<byte> ByteConatinerList = DequeCertainBytes(CertRawdata, Conatinerbytes);
                        Certbytes.AddRange(ByteConatinerList);
                    }
                    else if (data1 == 0x81)
                    {
                        bValid = true;
                        byte data2 = CertRawdata.Dequeue();
                        Certbytes.Add(data2);
                        List<byte> ByteConatinerList = DequeCertainBytes(CertRawdata, data2);
                        Certbytes.AddRange(ByteConatinerList);
                    }

                    // bValid is set only by the 0x82 and 0x81 long-form lengths; every other
                    // second byte reaches the FAIL branch.
                    if (!bValid)
                    {
                        qITest.UpdateTestResult(TestResult.FAIL);
                        qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30, 0x82");
                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc("The first two bytes of Certificate contain 0x" + data.ToString("X").PadLeft(2, '0').ToUpper()
                                                                                    + ", 0x" + data1.ToString("X").PadLeft(2, '0').ToUpper());
                    }
                   
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30 or 0x31");
                }
            }

            return Certbytes;
        }

        private List<byte> DequeCertainBytes(Queue<byte> QueRawdata, int totalDequebytes)
        {
            List<byte> listBytes = new List<byte>();
            // If the announced length exceeds what is queued, nothing is dequeued and the returned
            // list is empty.
            if (QueRawdata.Count >= totalDequebytes)
            {
                for (int i = 0; i < totalDequebytes; i++)
                {
                    listBytes.Add(QueRawdata.Dequeue());
                }
            }
            return listBytes;
        }
        #endregion
    }
}
