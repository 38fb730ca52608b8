/*
 * Repeats the authentication capture on the PING_TX_USB coil, then checks the subject public key
 * of the leaf certificate in each product certificate received. ExecuteTestcase prompts the
 * operator to swap coils, waits for authentication traffic and stores the captured messages in the
 * instance list, which ValidateTest then consumes. Validation takes the PRODCERT messages in
 * ObjComm.m_StrmSrv.AuthMsgList, decodes the manufacturer and product certificates, and has the
 * shared helper check only the public key. The private queue helpers read one length-prefixed
 * certificate from raw bytes.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3
{
    /// <summary>
    /// The caller assigns testCase before using this case, because the run and validation methods
    /// both read testCase's TestId and TestResultObject.
    /// </summary>
    public class TD_1_1_8_PTX_AUT_008 : iTestCase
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
        /// ExecuteTestcase appends one entry per capture, and ValidateTest() looks only at the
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
        /// Starts with the shared communication object and an empty list, so ValidateTest works on
        /// Count even before any run.
        /// </summary>
        public TD_1_1_8_PTX_AUT_008()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // The start and stop calls use the same TestId string, and the stop runs for
            // unselected cases too.
            ObjComm.Start_Service(testCase.TestId.ToString());            
            // Unselected cases skip the capture, which leads to NORESULTS during validation.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PING_TX_USB);
                // The authentication section starts on the coil that was just selected.
                ObjComm.StartTestCase_V_1_3(3, CoilType.PING_TX_USB, SectionID.AUTHENTICATION, false, true, null);
                // The operator removes the tester TX coil, WaitFor(500) pauses, and the operator
                // then places the PING_TX_USB coil.
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.TESTERTX, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.PING_TX_USB, true, true);
                // Waits for valid authentication messages, bounded by the ten-minute timing
                // parameter, using the status message from AddStatusMsgs.
                ObjComm.waitforvalidMsgs133Authentication(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // This first entry, with no compliance subtest, is the one ValidateTest()
                // validates.
                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PING_TX_USB));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // functionReturnValue is never reassigned, so false is returned.
            return functionReturnValue;
        }
        /// <summary>
        /// Uses the first captured entry if there is one; otherwise it sets NORESULTS and a rerun
        /// hint, unless the result already reads Conditional_Pass.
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
        /// Adds a sub-result to qITest for each PRODCERT message in ObjComm.m_StrmSrv.AuthMsgList,
        /// at most two, and returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            
            QITestResult SubTest1 = new QITestResult("Verify Product Unit Certificate", 1);
            QITestResult SubTest_02 = new QITestResult("Verify Leaf Certificate SubjectPublicKeyInfo", 2);
            QITestResult SubTest_03 = new QITestResult("Verify Leaf Certificate is EC Compressed or Uncompressed", 3);
            try
            {
                int qicertificatenumber = 0;
                List<AuthMsg> lstAuthMsg_r1_2 = ObjComm.m_StrmSrv.AuthMsgList;
                // FindAll keeps arrival order, and no PRODCERT messages means no sub-results are
                // added.
                List<AuthMsg> lstGetCert = lstAuthMsg_r1_2.FindAll(x => x.AuthMsgType == AuthenticationMsgType.PRODCERT);
                foreach (AuthMsg objAuthMsg in lstGetCert)
                {
                    qicertificatenumber += 1;
                    QITestResult SubTest1_objAuthMsg = new QITestResult(string.Format("Verify Certificate {0}", qicertificatenumber), qicertificatenumber);
                    // Because the count rises before this check, the third message breaks out of
                    // the loop before it is processed or added.
                    if (qicertificatenumber > 2)
                        break;
                    if (objAuthMsg != null)
                    {
                        // The manufacturer and product certificates are both decoded from this
                        // message's elements and parsed from their payload bytes.
                        QIMsgElement decodedMgrCaCert = ObjComm.objhelper.GetQIdecodedElement(objAuthMsg.msgElements, MsgDecodedEnum.MFRCERT);
                        ManufacturerCACert objMfGCA = new ManufacturerCACert();
                        objMfGCA.UpdateCertificateFields(decodedMgrCaCert.PayloadBytes);

                        QIMsgElement decodedproductCaCert = ObjComm.objhelper.GetQIdecodedElement(objAuthMsg.msgElements, MsgDecodedEnum.PRODCERT);
                        ProductCACert objproductCA = new ProductCACert();
                        objproductCA.UpdateCertificateFields(decodedproductCaCert.PayloadBytes);

                        // Only the public key is checked in this case; the helper writes the
                        // verdict into SubTest1_objAuthMsg.
                        List<MsgDecodedEnum> attributestovalidate = new List<MsgDecodedEnum>()
                            {
                               MsgDecodedEnum.CERTPUBLICKEY, 
                            };

                        ObjComm.objhelper.validateAuthenticationCertificateFields(SubTest1_objAuthMsg, objMfGCA, objproductCA, attributestovalidate);



                    }
                    else
                    {
                        // A null message counts as a failure for that certificate number.
                        SubTest1_objAuthMsg.UpdateTestResult(TestResult.FAIL);
                        SubTest1_objAuthMsg.UpdateTestDesc(string.Format("Tester unable to find Certificate {0}", qicertificatenumber));
                    }

                    // An INFO verdict from the helper is turned into Conditional_Pass; other
                    // verdicts are left alone.
                    if (SubTest1_objAuthMsg.TestResult == TestResult.INFO)
                    {
                        SubTest1_objAuthMsg.UpdateTestResult(TestResult.Conditional_Pass);
                        SubTest1_objAuthMsg.UpdateTestDesc("");
                    }
                    // One sub-result is added for every message processed, pass or fail.
                    qITest.AddTest(SubTest1_objAuthMsg);
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged with the test case name and swallowed, and earlier
                // sub-results stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + e);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// The wait call receives a status message built from an empty element list and the value
        /// 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _MsgElments = new List<StatusMessageElement>();

            return new StatusMessage(_MsgElments, 1);
        }
        /// <summary>
        /// Dequeues one certificate with its header bytes from CertRawdata and marks qITest
        /// according to the header. If three or fewer bytes are queued, nothing happens and an
        /// empty list is returned.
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
                // Only 0x30 or 0x31 is accepted as a first byte; anything else gives PASS with two
                // bytes consumed.
                if (firstbyte == 0x30 || firstbyte == 0x31)
                {
                    // Two length bytes follow here, and the next lines combine them big-endian.
                    if (secondbyte == 0x82)
                    {
                        validpattern = true;
                        byte numbetbyteslength1 = CertRawdata.Dequeue();
                        byte numbetbyteslength2 = CertRawdata.Dequeue();
                        lstCertRaw.Add(numbetbyteslength1);
                        lstCertRaw.Add(numbetbyteslength2);
                        // For 0x02 then 0x10 this gives (0x02 << 8) | 0x10 = 528 body bytes.
                        Int32 totaldequebytes = (numbetbyteslength1 << 8) | numbetbyteslength2;

                        lstCertRaw.AddRange(DequeCertainBytes(CertRawdata, totaldequebytes));
                    }
                    else if (secondbyte == 0x81)
                    {
                        // A single length byte follows, so the body is at most 255 bytes.
                        validpattern = true;
                        byte numbetbyteslength = CertRawdata.Dequeue();
                        lstCertRaw.Add(numbetbyteslength);
                        lstCertRaw.AddRange(DequeCertainBytes(CertRawdata, numbetbyteslength));
                    }
                    // A second byte other than 0x81 or 0x82 gives PASS; a matched header gives
                    // Conditional_Pass, with both bytes shown as two-digit upper-case hex.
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
        /// Dequeues exactly totalDequebytes bytes, or none when the queue is shorter, in which case
        /// the queue is left as it was.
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
