/*
 * Runs the same authentication capture on the PING_TX_USB coil as its sibling cases, then checks
 * the leaf certificate's subject common name and its extension fields in each product certificate
 * received. ExecuteTestcase prompts the operator, waits for authentication traffic and appends the
 * captured messages to the instance list, which ValidateTest reads afterwards. Validation walks
 * the PRODCERT messages in ObjComm.m_StrmSrv.AuthMsgList, decodes the manufacturer and product
 * certificates, and asks the shared helper to check CN, extension ID, critical flag and extension
 * value. The private queue helpers split one length-prefixed certificate from raw bytes.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3
{
    /// <summary>
    /// testCase must be assigned before either ExecuteTestcase or ValidateTest runs, because both
    /// read its TestId and TestResultObject directly.
    /// </summary>
    public class TD_1_1_7_PTX_AUT_007 : iTestCase
    {
      
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Filled by ExecuteTestcase with one entry per capture; ValidateTest() uses only the
        /// first.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Gets the shared communication object and creates an empty list, so a ValidateTest call
        /// without any capture still finds Count equal to 0.
        /// </summary>
        public TD_1_1_7_PTX_AUT_007()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // The service is stopped with the same TestId at the end, even when the case is not
            // selected.
            ObjComm.Start_Service(testCase.TestId.ToString());            
            // When the case is not selected, no capture happens and ValidateTest reports
            // NORESULTS.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PING_TX_USB);
                // Coil selection comes before starting the authentication section on that coil.
                ObjComm.StartTestCase_V_1_3(3, CoilType.PING_TX_USB, SectionID.AUTHENTICATION, false, true, null);
                // The tester's TX coil is removed, WaitFor(500) pauses, and then the PING_TX_USB
                // coil is placed, in that order.
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.TESTERTX, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.PING_TX_USB, true, true);
                // Waits for valid authentication messages up to the ten-minute timing parameter,
                // using the status message from AddStatusMsgs.
                ObjComm.waitforvalidMsgs133Authentication(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stores the updated messages with no compliance subtest as the entry that
                // ValidateTest() hands on.
                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PING_TX_USB));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // functionReturnValue stays false, so this always returns false.
            return functionReturnValue;
        }
        /// <summary>
        /// If a capture exists, the first one is validated into testCase's result; if not,
        /// NORESULTS is set with a rerun hint, unless the result is already Conditional_Pass.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (_qivalidation.Count > 0)
            {
                result = ValidateTest(testCase.TestResultObject, _qivalidation[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                if (testCase.TestResultObject.TestResult != TestResult.Conditional_Pass)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.NORESULTS);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }
        /// <summary>
        /// Adds one sub-result to qITest for each PRODCERT message in
        /// ObjComm.m_StrmSrv.AuthMsgList, up to two, and returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            
            QITestResult SubTest1 = new QITestResult("Verify Product Unit Certificate", 1);
            QITestResult SubTest_02 = new QITestResult("Verify Leaf Certificate Subject DN", 2);
            QITestResult SubTest_03 = new QITestResult("Verify Leaf Certificate extnID", 3);
            QITestResult SubTest_04 = new QITestResult("Verify Leaf Certificate critical", 4);
            QITestResult SubTest_05 = new QITestResult("Verify Leaf Certificate extnValue", 5);
            try
            {
                int qicertificatenumber = 0;
                List<AuthMsg> lstAuthMsg_r1_2 = ObjComm.m_StrmSrv.AuthMsgList;
                // FindAll keeps arrival order, so certificate 1 is the first PRODCERT message
                // received, and an empty match adds nothing.
                List<AuthMsg> lstGetCert = lstAuthMsg_r1_2.FindAll(x => x.AuthMsgType == AuthenticationMsgType.PRODCERT);
                foreach (AuthMsg objAuthMsg in lstGetCert)
                {
                    qicertificatenumber += 1;
                    QITestResult SubTest1_objAuthMsg = new QITestResult(string.Format("Verify Certificate {0}", qicertificatenumber), qicertificatenumber);
                    // The counter is incremented before this test, so the third message makes it 3
                    // and ends the loop before anything is added: at most two sub-results.
                    if (qicertificatenumber > 2)
                        break;
                    if (objAuthMsg != null)
                    {

                        // Both certificates are decoded from the same message's elements and
                        // parsed from their payload bytes before validation.
                        QIMsgElement decodedMgrCaCert = ObjComm.objhelper.GetQIdecodedElement(objAuthMsg.msgElements, MsgDecodedEnum.MFRCERT);
                        ManufacturerCACert objMfGCA = new ManufacturerCACert();
                        objMfGCA.UpdateCertificateFields(decodedMgrCaCert.PayloadBytes);

                        QIMsgElement decodedproductCaCert = ObjComm.objhelper.GetQIdecodedElement(objAuthMsg.msgElements, MsgDecodedEnum.PRODCERT);
                        ProductCACert objproductCA = new ProductCACert();
                        objproductCA.UpdateCertificateFields(decodedproductCaCert.PayloadBytes);

                        // The common name plus the three extension fields are the attributes
                        // checked for this case; the helper records its verdict on
                        // SubTest1_objAuthMsg.
                        List<MsgDecodedEnum> attributestovalidate = new List<MsgDecodedEnum>()
                            {
                                MsgDecodedEnum.CERTSUBJECTCNATTRIBUTE,
                                MsgDecodedEnum.CERTEXTNID,
                                MsgDecodedEnum.CERTEXTNCRIT,
                                MsgDecodedEnum.CERTEXTNVALUE,
                            };

                        ObjComm.objhelper.validateAuthenticationCertificateFields(SubTest1_objAuthMsg, objMfGCA, objproductCA, attributestovalidate);



                    }
                    else
                    {
                        // A null message is recorded as a failed certificate at its position
                        // rather than skipped.
                        SubTest1_objAuthMsg.UpdateTestResult(TestResult.FAIL);
                        SubTest1_objAuthMsg.UpdateTestDesc(string.Format("Tester unable to find Certificate {0}", qicertificatenumber));
                    }

                    // Only an INFO verdict is raised to Conditional_Pass with this case's
                    // description; FAIL or any other verdict is kept.
                    if (SubTest1_objAuthMsg.TestResult == TestResult.INFO)
                    {
                        SubTest1_objAuthMsg.UpdateTestResult(TestResult.Conditional_Pass);
                        SubTest1_objAuthMsg.UpdateTestDesc("Leaf certificate contains SubjectDN with x.500 common name attribute and RSID extension is a DER encoded OCTET STRING");
                    }
                    // Each processed message contributes exactly one sub-result, whatever its
                    // verdict.
                    qITest.AddTest(SubTest1_objAuthMsg);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged with the test case name and not rethrown, and sub-results
                // already added remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + e);
            }
            return functionReturnValue;
        }    
        /// <summary>
        /// The status message passed to the wait is built from an empty element list with the value
        /// 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _MsgElments = new List<StatusMessageElement>();

            return new StatusMessage(_MsgElments, 1);
        }
        /// <summary>
        /// Dequeues one certificate, header bytes included, from the front of CertRawdata and sets
        /// qITest to PASS or Conditional_Pass depending on the header. With three or fewer bytes
        /// queued, nothing is read and the list is empty.
        /// </summary>
        private List<byte> GetCertificateRawData(QITestResult qITest, Queue<byte> CertRawdata)
        {
            List<byte> lstCertRaw = new List<byte>();
            if (CertRawdata.Count > 2)
            {
                Int32 firstbyte = CertRawdata.Dequeue();
                lstCertRaw.Add((byte)firstbyte);
                Int32 secondbyte = CertRawdata.Dequeue();
                lstCertRaw.Add((byte)secondbyte);

                bool validpattern = false;
                // A first byte other than 0x30 or 0x31 leads to PASS after only two bytes have
                // been consumed.
                if (firstbyte == 0x30 || firstbyte == 0x31)
                {
                    // Two length bytes follow in big-endian order: 0x04 then 0x00 gives (0x04 <<
                    // 8) | 0x00 = 1024 bytes to dequeue.
                    if (secondbyte == 0x82)
                    {
                        validpattern = true;
                        byte numbetbyteslength1 = CertRawdata.Dequeue();
                        byte numbetbyteslength2 = CertRawdata.Dequeue();
                        lstCertRaw.Add(numbetbyteslength1);
                        lstCertRaw.Add(numbetbyteslength2);
                        Int32 totaldequebytes = (numbetbyteslength1 << 8) | numbetbyteslength2;

                        lstCertRaw.AddRange(DequeCertainBytes(CertRawdata, totaldequebytes));
                    }
                    else if (secondbyte == 0x81)
                    {
                        // One length byte follows, which limits the body to 255 bytes.
                        validpattern = true;
                        byte numbetbyteslength = CertRawdata.Dequeue();
                        lstCertRaw.Add(numbetbyteslength);
                        lstCertRaw.AddRange(DequeCertainBytes(CertRawdata, numbetbyteslength));
                    }
                    // An unrecognised second byte after 0x30 or 0x31 gives PASS; a recognised
                    // header gives Conditional_Pass, with both bytes written as two-digit
                    // upper-case hex.
                    if (!validpattern)
                    {
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30, 0x82");
                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.Conditional_Pass);
                        qITest.UpdateTestDesc("The first two bytes of Certificate contain 0x" + firstbyte.ToString("X").PadLeft(2, '0').ToUpper() + ", 0x" + secondbyte.ToString("X").PadLeft(2, '0').ToUpper());
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.PASS);
                    qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30 or 0x31");
                }
            }
            return lstCertRaw;
        }
        /// <summary>
        /// Takes exactly totalDequebytes bytes, or nothing when fewer are queued, so a short queue
        /// stays untouched and an empty list is returned.
        /// </summary>
        private List<byte> DequeCertainBytes(Queue<byte> QueRawdata, Int32 totalDequebytes)
        {
            List<byte> queueData = new List<byte>();
            if (QueRawdata.Count >= totalDequebytes)
            {
                for (int i = 0; i < totalDequebytes; i++)
                {
                    queueData.Add(QueRawdata.Dequeue());
                }
            }
            return queueData;
        }
    }
}
