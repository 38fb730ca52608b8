/*
 * Checks that leaf certificates read from a receiver on coil TPR_1B carry positive serial numbers
 * and that the first two differ. ExecuteTestcase runs the same capture sequence as the other
 * authentication cases and stores a message snapshot. ValidateTest then reads certificate messages
 * from ObjComm.m_StrmSrv.AuthMsgList, decodes each of the first two, and checks and remembers its
 * serial string. After the loop, the two remembered serials are compared in one more sub-result.
 * The parent result is promoted to PASS only if it still reads ReceiveData at the end.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;

namespace QiDataModel.QITestCasesV_1_3_3
{
    /// <summary>
    /// 6.1.1.5 Certificate Serial Number
    /// System Architecture: PTx
    /// Recommendation: Mandatory
    /// </summary>

    public class TD_1_1_5_PTX_AUT_005 : iTestCase
    {
        /// <summary>
        /// Tester communication object; execution drives it, and validation reads its captured
        /// authentication message list.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One snapshot per selected run; ValidateTest checks serials only when this list is
        /// non-empty.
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

        public TD_1_1_5_PTX_AUT_005()
        {
            // Fetched at construction; the ObjComm setter can swap it before the case runs.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            // Stays false on every path; outcomes go to testCase.TestResultObject.
            bool retVal = false;
            // The service is started and stopped for every run, selected or not; only the tester
            // steps between them depend on selection.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Coil selection and case start come before power transfer is enabled; the
                // receiver is placed after the WaitFor(500) pause.
                _ = ObjComm.objTester.CoilSelection(CoilType.TPR_1B);
                ObjComm.StartTestCase_V_1_3(3, CoilType.TPR_1B);
                _ = ObjComm.Pol_UserInteractions(TestAction.EnablePowerTransfer, CoilType.TPR_1A);
                ObjComm.WaitFor(500, null);
                _ = ObjComm.Pol_UserInteractions(TestAction.PlaceRx, CoilType.TPR_1B);

                // Waits for authentication messages using the ten-minute timing parameter; the
                // returned value is not used.
                _ = ObjComm.waitforvalidMsgs133Authentication(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Adding this snapshot is what makes ValidateTest() take the detailed path.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1B));

            }

            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retVal;
        }
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // With a snapshot, the serial checks run and the top-level result is written back with
            // its own current value; without one, a result that is not already PASS becomes FAIL.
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
        /// The qIvalidationhelper argument is not read; the messages come from ObjComm.m_StrmSrv.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
		{
            bool bRetVal = false;

            QITestResult ValidateAuthCertData = new QITestResult("Verify Product Unit Certificate", 1);
            QITestResult ValidateAuthCertType = new QITestResult("Verify Leaf Certificate Serial Number", 2);
            QITestResult Compare_Serial_Number = new QITestResult("Compare Leaf Certificate Serial Numbers", 2);

            try
            {
                // These hold the decoded serial strings of the first and second certificates. Both
                // start empty, so with a single certificate the second stays empty.
                string Certificate_Serial_1 = string.Empty;
                string Certificate_Serial_2 = string.Empty;

                int count = 0;

                List<AuthMsg> listAuthMsgs = ObjComm.m_StrmSrv.AuthMsgList;
                List<AuthMsg> allCertMsgs = listAuthMsgs.FindAll(x => x.AuthMsgType == AuthenticationMsgType.CertificateMsg);

                foreach (AuthMsg authMsg in allCertMsgs)
                {
                    count++;
                    QITestResult ValidateAuthCertData_1 = new QITestResult("Verify Certificate " + count, count);
                    // Limits the checks to two certificates; a third message only creates a
                    // sub-result that is never added.
                    if (count > 2)
                    {
                        break;
                    }

                    if (authMsg != null)
                    {
                        QIMsgElement certificateElement = ObjComm.objhelper.GetQIdecodedElement(authMsg.msgElements, MsgDecodedEnum.Manufacturer_CA_Cert);
                        ManufacturerCACert _ManufacturerCACert = new ManufacturerCACert();
                        _ManufacturerCACert.UpdateCertificateFields(certificateElement.PayloadBytes);

                        certificateElement = ObjComm.objhelper.GetQIdecodedElement(authMsg.msgElements, MsgDecodedEnum.Product_CA_Cert);
                        ProductCACert _ProductCACert = new ProductCACert();
                        _ProductCACert.UpdateCertificateFields(certificateElement.PayloadBytes);

                        List<MsgDecodedEnum> certFieldsList = new List<MsgDecodedEnum>
                        {
                            MsgDecodedEnum.Product_Unit_Serial_Num
                        };

                        // The helper judges only the Product_Unit_Serial_Num field and fills the
                        // product certificate's decoded fields, which the next line reads.
                        ObjComm.objhelper.validateAuthenticationCertificateFields(ValidateAuthCertData_1, _ManufacturerCACert, _ProductCACert, certFieldsList);
                        // Find returns null when the decoded fields hold no serial entry, and
                        // reading DecodedData then throws into the catch block.
                        string serial_Number = (_ProductCACert.certificateFields.Find(x => x.FieldName == MsgDecodedEnum.Product_Unit_Serial_Num).DecodedData);

                        // count is 1 for the first message and 2 for the second; the loop exits at
                        // 3, so only these two slots are filled.
                        if (count <= 1)
                        {
                            Certificate_Serial_1 = serial_Number;
                        }
                        else
                        {
                            Certificate_Serial_2 = serial_Number;
                        }

                        // A minus sign marks a negative serial and fails without parsing.
                        // Otherwise the string is parsed as a decimal ulong: "12345" gives 0x3039
                        // and passes, "0" gives 0x0 and fails, and text that is not a number or
                        // exceeds the ulong range throws into the catch block.
                        if (!serial_Number.Contains('-'))
                        {
                            ulong uSerialNum = ulong.Parse(serial_Number);
                            // No ulong exceeds 0xFFFFFFFFFFFFFFFF, so this condition holds exactly
                            // when the serial is nonzero.
                            if (uSerialNum >= 0x1 && (uSerialNum <= 0xFFFFFFFFFFFFFFFF))
                            {
                                // This verdict replaces whatever status
                                // validateAuthenticationCertificateFields left on the sub-result.
                                ValidateAuthCertData_1.UpdateTestResult(TestResult.PASS);
                                ValidateAuthCertData_1.UpdateTestDesc("Received Leaf Certificate's Serial Number is 0x" + uSerialNum.ToString("X"));
                            }
                            else
                            {
                                ValidateAuthCertData_1.UpdateTestResult(TestResult.FAIL);
                                ValidateAuthCertData_1.UpdateTestDesc("Received Leaf Certificate's Serial Number is 0x" + uSerialNum.ToString("X"));
                            }
                        }
                        else
                        {
                            ValidateAuthCertData_1.UpdateTestResult(TestResult.FAIL);
                            ValidateAuthCertData_1.UpdateTestDesc("Received Leaf Certificate's Serial Number is " + serial_Number);
                        }
                    }
                    else
                    {
                        // A null entry gets NoResponse and contributes no serial, so its slot
                        // keeps the empty string.
                        ValidateAuthCertData_1.UpdateTestResult(TestResult.NoResponse);
                        ValidateAuthCertData_1.UpdateTestDesc(("Tester unable to find Certificate " + count));
                    }

                    if (ValidateAuthCertData_1.TestResult == TestResult.ReceiveData)
                    {
                        ValidateAuthCertData_1.UpdateTestResult(TestResult.PASS);
                        ValidateAuthCertData_1.UpdateTestDesc("Leaf certificate Serial Number is positive");
                    }
                    qITest.AddTest(ValidateAuthCertData_1);
                }
                // The branch depends on how many certificate messages were captured, not how many
                // were examined. With one message it reports NoResponse; with three or more, only
                // the first two serials are compared.
                if (allCertMsgs.Count > 1)
                {
                    // Ordinal string comparison of the decoded text: "1001" and "1002" pass, and
                    // two identical strings fail.
                    if (!Certificate_Serial_1.Equals(Certificate_Serial_2))
                    {
                        Compare_Serial_Number.UpdateTestResult(TestResult.PASS);
                        Compare_Serial_Number.UpdateTestDesc("Serial Numbers in certificates are different");
                    }
                    else
                    {
                        Compare_Serial_Number.UpdateTestResult(TestResult.FAIL);
                        Compare_Serial_Number.UpdateTestDesc("Serial Numbers in Certificates are same");
                    }
                }
                else
                {
                    Compare_Serial_Number.UpdateTestResult(TestResult.NoResponse);
                    Compare_Serial_Number.UpdateTestDesc("Tester unable to find two Certificates");
                }
                // Added after the per-certificate sub-results, so it comes last among them.
                qITest.AddTest(Compare_Serial_Number);

               // Promotion happens only if the parent still reads ReceiveData after the
               // sub-results are added; any other status is kept.
               if(qITest.TestResult == TestResult.ReceiveData)
                {
                    qITest.UpdateTestResult(TestResult.PASS);
                    qITest.UpdateTestDesc("Leaf certificates Serial numbers are unique and positive");
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including a missing serial field or a parse overflow, are logged and
                // mark the test invalid. Sub-results added earlier stay in the report.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Standard, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.INVALID_TEST);
                qITest.UpdateTestDesc("Could not validate captured certificate messages, Verify the setup and rerun", -1);
            }
            return bRetVal;
        }

        #region PrivateMethods

        /// <summary>
        /// Supplies an empty StatusMessage to the authentication wait in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> theStatusMsgs = new List<StatusMessageElement>();

            return new StatusMessage(theStatusMsgs, 1);
        }
        /// <summary>
        /// Takes one DER tag-length header and its announced content from the queue and marks
        /// qITest PASS or FAIL by the header. Example: 30 82 00 10 announces 0x0010 = 16 content
        /// bytes, so 20 bytes are returned when at least 16 remain.
        /// </summary>
        private List<byte> GetCertificateRawData(QITestResult qITest, Queue<byte> CertRawdata)
        {
            List<byte> Certbytes = new List<byte>();
            // Needs at least three queued bytes; otherwise the queue and qITest are untouched and
            // an empty list is returned.
            if (CertRawdata.Count > 2)
            {
                int data;
                data = CertRawdata.Dequeue();
                Certbytes.Add((byte)data);
                int data1 = CertRawdata.Dequeue();
                Certbytes.Add((byte)data1);
                bool bValid = false;

                // 0x30 and 0x31 are the ASN.1 SEQUENCE and SET tags. A second byte of 0x82
                // announces two length bytes, 0x81 announces one, and any other value fails.
                if (data == 0x30 || data == 0x31)
                {
                    if (data1 == 0x82)
                    {
                        bValid = true;
                        byte data2 = CertRawdata.Dequeue();
                        byte data3 = CertRawdata.Dequeue();
                        Certbytes.Add(data2);
                        Certbytes.Add(data3);
                        // The high length byte is shifted left eight bits and combined with the
                        // low byte, giving a length from 0 to 65535.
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

                    // bValid stays false for short-form or other long-form lengths, and the result
                    // is FAIL.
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
            // Dequeues the requested count only when that many bytes are available; otherwise it
            // takes none and returns an empty list.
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
