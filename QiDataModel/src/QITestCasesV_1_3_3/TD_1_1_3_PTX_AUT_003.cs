/*
 * Runs the single-certificate readout case against a receiver on coil TPR_1B, then judges the
 * certificate messages captured during that run. ExecuteTestcase drives the tester through the
 * QI_TesterCommCfg object and stores one snapshot of updated messages in qIvalidationhelpers.
 * ValidateTest must run afterwards, because it inspects certificates only when that list is
 * non-empty. The certificates themselves are read from ObjComm.m_StrmSrv.AuthMsgList, so
 * validation depends on state the communication object kept from the run. Outcomes are written
 * into testCase.TestResultObject and its sub-results, not into the returned booleans.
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
    /// 6.1.1.3 Read Out Single PTx Certificate Variant
    /// System Architecture: PTx
    /// Recommendation: Mandatory
    /// </summary>

    public class TD_1_1_3_PTX_AUT_003 : iTestCase
    {
        /// <summary>
        /// Communication object used for every tester step; it also holds the stream server whose
        /// authentication message list ValidateTest reads.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one capture snapshot per selected run; an empty list makes ValidateTest report
        /// a capture failure instead of checking certificates.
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

        public TD_1_1_3_PTX_AUT_003()
        {
            // The communication object comes from QI_TesterCommCfg.GetTesterCommCfgObject(), and
            // the ObjComm setter can replace it before ExecuteTestcase runs.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            // Nothing assigns retVal after this, so the method returns false in every case; the
            // pass or fail outcome lives in the test result object.
            bool retVal = false;
            // Start_Service and Stop_Service bracket the run under the test id; the stop call is
            // reached whether or not the case is selected, provided no call in between throws.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Order matters: the coil is selected and the case started before power transfer
                // is enabled, and the receiver is placed only after the WaitFor(500) pause.
                _ = ObjComm.objTester.CoilSelection(CoilType.TPR_1B);
                ObjComm.StartTestCase_V_1_3(3, CoilType.TPR_1B);
                _ = ObjComm.Pol_UserInteractions(TestAction.EnablePowerTransfer, CoilType.TPR_1A);
                ObjComm.WaitFor(500, null);
                _ = ObjComm.Pol_UserInteractions(TestAction.PlaceRx, CoilType.TPR_1B);

                // Waits for authentication messages using the ten-minute timing parameter and the
                // current update count; the return value is discarded, so ValidateTest judges only
                // what was captured.
                _ = ObjComm.waitforvalidMsgs133Authentication(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This snapshot is what lets ValidateTest proceed; when the case is not selected
                // nothing is added, and validation reports a capture failure unless the result
                // already reads PASS.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1B));

            }

            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retVal;
        }
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // With a capture present, the certificate checks run against the top-level result,
            // which is then written back through UpdateTestResult with its own current value.
            if (qIvalidationhelpers.Count > 0)
            {
                bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else if (testCase.TestResultObject.TestResult != TestResult.PASS)
            {
                // No capture and no earlier PASS means the run delivered no messages, so the case
                // is marked FAIL with a hint to rerun.
                testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
            }
            return bRetVal;
        }
     
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
		{
            bool bRetVal = false;

            QITestResult qITest_1 = new QITestResult(String.Empty, 0);
            QITestResult ValidateAuthCertData = new QITestResult("Verify Product Unit Certificate Structure", 4);

            try
            {
                int count = 0;

                // Certificates come from the stream server's message list, not from the
                // qIvalidationhelper argument; FindAll keeps only CertificateMsg entries, in list
                // order.
                List<AuthMsg> listAuthMsgs = ObjComm.m_StrmSrv.AuthMsgList;
                List<AuthMsg> allCertMsgs = listAuthMsgs.FindAll(x => x.AuthMsgType == AuthenticationMsgType.CertificateMsg);

                foreach (AuthMsg authMsg in allCertMsgs)
                {
                    count++;
                    QITestResult ValidateAuthCertData_1 = new QITestResult("Verify Certificate " + count, count);
                    // Only the first two certificate messages are checked: on the third iteration
                    // a sub-result is built and the loop exits before that sub-result is added.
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
                            MsgDecodedEnum.Product_Unit_Cert
                        };

                        // Only Product_Unit_Cert is requested, so this case checks the leaf
                        // certificate's structure and no other field.
                        ObjComm.objhelper.validateAuthenticationCertificateFields(ValidateAuthCertData_1, _ManufacturerCACert, _ProductCACert, certFieldsList);
                    }
                    else
                    {
                        ValidateAuthCertData_1.UpdateTestResult(TestResult.NoResponse);
                        ValidateAuthCertData_1.UpdateTestDesc(("Tester unable to find Certificate " + count));
                    }

                    // A sub-result still at ReceiveData after the helper call is promoted to PASS;
                    // any other status the helper set is kept.
                    if (ValidateAuthCertData_1.TestResult == TestResult.ReceiveData)
                    {
                        ValidateAuthCertData_1.UpdateTestResult(TestResult.PASS);
                        ValidateAuthCertData_1.UpdateTestDesc("Leaf certificate of the certificate chain contains the correct ASN.1 DER encoding for a X.509 certificate with version 3 structure");
                    }
                    qITest.AddTest(ValidateAuthCertData_1);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and mark the test invalid. Sub-results already added stay
                // in the report.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Standard, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.INVALID_TEST);
                qITest.UpdateTestDesc("Could not validate captured certificate messages, Verify the setup and rerun", -1);
            }
            return bRetVal;
        }

        #region PrivateMethods

        /// <summary>
        /// Builds a StatusMessage with no elements, which the authentication wait receives as its
        /// last argument.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> theStatusMsgs = new List<StatusMessageElement>();

            return new StatusMessage(theStatusMsgs, 1);
        }
        /// <summary>
        /// Reads one DER tag-length header and the content bytes it announces, returns them
        /// together, and writes PASS or FAIL into qITest. Example: bytes 30 82 01 F4 give a content
        /// length of 0x01F4 = 500, so 500 more bytes are dequeued and 504 are returned. With two or
        /// fewer queued bytes nothing is read, qITest is untouched and the list comes back empty.
        /// </summary>
        private List<byte> GetCertificateRawData(QITestResult qITest, Queue<byte> CertRawdata)
        {
            List<byte> Certbytes = new List<byte>();
            if (CertRawdata.Count > 2)
            {
                int data;
                data = CertRawdata.Dequeue();
                Certbytes.Add((byte)data);
                int data1 = CertRawdata.Dequeue();
                Certbytes.Add((byte)data1);
                bool bValid = false;

                // 0x30 and 0x31 are the ASN.1 SEQUENCE and SET tags; 0x82 means two length bytes
                // follow and 0x81 means one. Any other second byte, including a short-form length
                // below 0x80, leaves bValid false and the result FAIL.
                if (data == 0x30 || data == 0x31)
                {
                    if (data1 == 0x82)
                    {
                        bValid = true;
                        byte data2 = CertRawdata.Dequeue();
                        byte data3 = CertRawdata.Dequeue();
                        Certbytes.Add(data2);
                        Certbytes.Add(data3);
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
            // All or nothing: if fewer bytes are queued than requested, none are taken and an
            // empty list is returned, so the caller still records PASS from the header alone.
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
