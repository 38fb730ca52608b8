/*
 * Runs one authentication test on a transmitter placed on the PING_TX_USB coil, then checks the
 * subject attributes of the leaf certificate in the product certificates it sent. ExecuteTestcase
 * drives the tester and the operator prompts, waits for authentication traffic and stores the
 * captured messages as a QIvalidationhelper in the instance list. ValidateTest must run
 * afterwards, because an empty list yields NORESULTS. Validation takes PRODCERT messages from
 * ObjComm.m_StrmSrv.AuthMsgList, decodes the manufacturer and product certificates in each, and
 * has the shared helper check the CN, tagAfi and LDAP userID attributes. The two private
 * byte-queue helpers split one length-prefixed certificate off a queue.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3_3
{
    /// <summary>
    /// Both ExecuteTestcase and ValidateTest dereference testCase for its TestId and
    /// TestResultObject, so the caller must assign it before calling either one.
    /// </summary>
    public class TD_1_1_6_PTX_AUT_006 : iTestCase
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
        /// Holds one entry per completed capture; ExecuteTestcase appends to it and ValidateTest()
        /// reads only index 0.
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
        /// Gets the communication object from QI_TesterCommCfg.GetTesterCommCfgObject and starts
        /// with an empty, non-null list, so ValidateTest can check Count even when nothing was
        /// captured.
        /// </summary>
        public TD_1_1_6_PTX_AUT_006()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool functionReturnValue = false;
            // Start_Service and Stop_Service bracket the run with the same TestId string, and
            // Stop_Service runs whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());            
            // An unselected case skips the whole hardware sequence, which leaves the list empty,
            // so ValidateTest later reports NORESULTS.
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.objTester.CoilSelection(CoilType.PING_TX_USB);
                // The coil is selected first, then the authentication section starts on that same
                // coil, before any operator prompt.
                ObjComm.StartTestCase_V_1_3(3, CoilType.PING_TX_USB, SectionID.AUTHENTICATION, false, true, null);
                // The operator removes the tester's TX coil, WaitFor(500) pauses, and then the
                // operator places the PING_TX_USB coil; the removal has to come before the
                // placement.
                ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.TESTERTX, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.PING_TX_USB, true, true);
                // Blocks until valid authentication messages arrive or the ten-minute timing
                // parameter runs out, and passes the status message built by AddStatusMsgs.
                ObjComm.waitforvalidMsgs133Authentication(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Takes a snapshot of the updated messages with no compliance subtest;
                // ValidateTest() later passes on this first entry.
                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PING_TX_USB)); 
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            // functionReturnValue is not changed after it is declared, so this returns false, and
            // the outcome is held in the list and in testCase.
            return functionReturnValue;
        }
        /// <summary>
        /// With nothing captured, the result becomes NORESULTS with a rerun hint, unless it is
        /// already Conditional_Pass, in which case it is kept.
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
        /// Adds one sub-result to qITest for each PRODCERT message found in
        /// ObjComm.m_StrmSrv.AuthMsgList, and returns false.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool functionReturnValue = false;
            
            QITestResult SubTest1 = new QITestResult("Verify Product Unit Certificate", 1);
            QITestResult SubTest_02 = new QITestResult("Verify Leaf Certificate SubjectAttribute1", 2);
            QITestResult SubTest_03 = new QITestResult("Verify Leaf Certificate SubjectAttribute2", 3);
            QITestResult SubTest_04 = new QITestResult("Verify Leaf Certificate SubjectAttribute3", 4);
            try
            {
                int qicertificatenumber = 0;
                List<AuthMsg> lstAuthMsg_r1_2 = ObjComm.m_StrmSrv.AuthMsgList;
                // FindAll keeps the order of the list, so certificate numbers follow arrival
                // order, and no match means no sub-results.
                List<AuthMsg> lstGetCert = lstAuthMsg_r1_2.FindAll(x => x.AuthMsgType == AuthenticationMsgType.PRODCERT);
                foreach (AuthMsg objAuthMsg in lstGetCert)
                {
                    qicertificatenumber += 1;
                    QITestResult SubTest1_objAuthMsg = new QITestResult(string.Format("Verify Certificate {0}", qicertificatenumber), qicertificatenumber);
                    // The counter goes up before this check, so at most two messages are handled:
                    // the third raises it to 3 and leaves the loop before anything is added.
                    if (qicertificatenumber > 2)
                        break;
                    if (objAuthMsg != null)
                    {
                        // Each message carries both a manufacturer and a product certificate; each
                        // is pulled from the same element list and parsed from its payload bytes.
                        QIMsgElement decodedMgrCaCert = ObjComm.objhelper.GetQIdecodedElement(objAuthMsg.msgElements, MsgDecodedEnum.MFRCERT);
                        ManufacturerCACert objMfGCA = new ManufacturerCACert();
                        objMfGCA.UpdateCertificateFields(decodedMgrCaCert.PayloadBytes);

                        QIMsgElement decodedproductCaCert = ObjComm.objhelper.GetQIdecodedElement(objAuthMsg.msgElements, MsgDecodedEnum.PRODCERT);
                        ProductCACert objproductCA = new ProductCACert();
                        objproductCA.UpdateCertificateFields(decodedproductCaCert.PayloadBytes);

                        // These three subject attributes are what this case checks; the helper
                        // examines them and writes the verdict into SubTest1_objAuthMsg.
                        List<MsgDecodedEnum> attributestovalidate = new List<MsgDecodedEnum>()
                            {
                                MsgDecodedEnum.CERTSUBJECTCNATTRIBUTE,
                                MsgDecodedEnum.CERTSUBJECTTAGAFITYPEATTRIBUTE,
                                MsgDecodedEnum.CERTSUBJECTLDAPUSERIDATTRIBUTE
                            };

                        ObjComm.objhelper.validateAuthenticationCertificateFields(SubTest1_objAuthMsg, objMfGCA, objproductCA, attributestovalidate);



                    }
                    else
                    {
                        // A null entry in the list is recorded as a failure for that certificate
                        // number rather than skipped.
                        SubTest1_objAuthMsg.UpdateTestResult(TestResult.FAIL);
                        SubTest1_objAuthMsg.UpdateTestDesc(string.Format("Tester unable to find Certificate {0}", qicertificatenumber));
                    }

                    // An INFO verdict left by the helper is raised to Conditional_Pass with a
                    // description; any other verdict stays as it was set.
                    if (SubTest1_objAuthMsg.TestResult == TestResult.INFO)
                    {
                        SubTest1_objAuthMsg.UpdateTestResult(TestResult.Conditional_Pass);
                        SubTest1_objAuthMsg.UpdateTestDesc("Leaf Certificate subject DN contains X.500 common name attribute, X.500 tagAfi attribute and LDAP userID attribute");
                    }
                    // The sub-result is added whatever its verdict, one for each message
                    // processed.
                    qITest.AddTest(SubTest1_objAuthMsg);
                }

                
            }
            catch (Exception e)
            {
                // An exception is logged with the test case name and then swallowed; sub-results
                // added before it stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + e);
            }
            return functionReturnValue;
        }
        /// <summary>
        /// Builds the status message for the wait call from an empty element list and the value 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> _MsgElments = new List<StatusMessageElement>();
            return new StatusMessage(_MsgElments, 1);
        }
        /// <summary>
        /// Takes one length-prefixed certificate off the front of CertRawdata, returns its bytes
        /// with the header included, and records on qITest whether the header matched. If three or
        /// fewer bytes are queued, nothing is taken, qITest is left untouched and the list comes
        /// back empty.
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
                // Any first byte other than 0x30 or 0x31 gives PASS, and only the two bytes
                // already taken are returned.
                if (firstbyte == 0x30 || firstbyte == 0x31)
                {
                    // Here the next two bytes form a big-endian length: for 0x01 then 0x2C it is
                    // (0x01 << 8) | 0x2C = 300 body bytes.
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
                        // A single length byte follows, so at most 255 body bytes are taken.
                        validpattern = true;
                        byte numbetbyteslength = CertRawdata.Dequeue();
                        lstCertRaw.Add(numbetbyteslength);
                        lstCertRaw.AddRange(DequeCertainBytes(CertRawdata, numbetbyteslength));
                    }
                    // A first byte of 0x30 or 0x31 with a second byte other than 0x81 or 0x82 is
                    // reported as PASS; a recognised header gets Conditional_Pass, with both bytes
                    // shown as two-digit upper-case hex.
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
        /// Dequeues exactly totalDequebytes bytes in order, or none when the queue holds fewer; a
        /// short queue is left as it was, and a count of zero returns an empty list.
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
