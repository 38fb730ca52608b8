/*
 * Runs one authentication test against the unit under test and judges the certificate chain
 * messages it captures. ExecuteTestcase brackets the run with Start_Service and Stop_Service. In
 * between, it places the coil, removes it and places it again, waits for messages, and appends one
 * QIvalidationhelper to qIvalidationhelpers. ValidateTest() then passes the first stored helper
 * and the case's TestResultObject to the two-argument ValidateTest. That method decodes up to two
 * CERTIFICATE_CHAIN messages from the stream server's AuthMsgList and pairs each with a
 * Challenge_1 assertion from the helper. Execution must come first, because only execution fills
 * the helper list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3_3
{
    public class TD_1_1_2_PTX_AUT_002 : iTestCase
    {


        /// <summary>
        /// testCase starts null, and both ExecuteTestcase and ValidateTest read its TestId and
        /// TestResultObject, so it must be assigned before either runs.
        /// </summary>
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// ExecuteTestcase appends at most one helper per run, and ValidateTest reads only index 0.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        //*************************************************
        //                Constructor
        //*************************************************
        public TD_1_1_2_PTX_AUT_002()
        {
            // The communication object is fetched once per instance here, and every later step
            // reaches the tester and the stream server through ObjComm.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // The list starts empty, so ValidateTest can use Count > 0 to tell whether a capture
            // was stored.
            _qivalidation = new List<QIvalidationhelper>();
        }
        //*************************************************
        //                Execute Test case
        //*************************************************
        public bool ExecuteTestcase()
        {
            // The verdict is not carried by this return value; it is recorded in
            // testCase.TestResultObject during validation.
            bool bReturn = false;
            // Coil placement message and start service 

            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            #region Selected TestCase
            // The capture steps run only for a selected case. An unselected case opens and closes
            // the service with nothing stored, so ValidateTest later marks it INVALID_TEST unless
            // it is already PASS.
            if (testCase.TestResultObject.m_IsSelected)
            {
                //1 - Coil(s) placement
                ObjComm.objTester.CoilSelection(CoilType.P9035, false);// V_1_3RC3_Rev2

                //2 - start ceratin testcase

                ObjComm.StartTestCase_V_1_3(3, CoilType.P9035, SectionID.Poll_TestProcedures, false, true, null, false, -1, true,0,false,false, -1);

                //3 - User Interaction to remove coils
                ObjComm.Pol_UserInteractions(TestAction.RemoveCoil, CoilType.APTx, true, true);

                // The place-coil prompt is issued only after this wait returns, so the two coil
                // actions never overlap.
                ObjComm.WaitFor(500, null, false);

                //4 - User Interaction to place coils
                ObjComm.Pol_UserInteractions(TestAction.PlaceCoilAndPerformCommunication, CoilType.P9035, true, true);

                //5 Wait for Valid message with 30 Seconds and delay Count as 10 Minutes

                ObjComm.waitforvalidMsgs133Authentication(30, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());


                //6- start validation process.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.P9035));

            }
            #endregion
            // wrap-up , close socket
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);

            return bReturn;
        }
        //*************************************************
        //               VALIDATE TEST
        //*************************************************
        public bool ValidateTest()
        {
            // With a stored capture, the detailed check adds sub-results, and the overall result
            // is then passed back through UpdateTestResult with its own current value. Without a
            // capture, a case already at PASS is left alone, and any other result becomes
            // INVALID_TEST with a rerun hint.
            bool bReturn = false;

            if (qIvalidationhelpers.Count > 0)
            {
                bReturn = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            else
            {
                if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID_TEST);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return bReturn;

        }
        //*************************************************
        //                VALIDATE TESTCASE
        //*************************************************
        public bool ValidateTest(QITestResult qITest,QIvalidationhelper qIvalidationhelper)
        {
            // Adds one "Verify Certificate n" sub-result to qITest for each chain message handled.
            // An exception anywhere in the loop stops further certificates and sets qITest itself
            // to INVALID_TEST.
            bool bReturn = false;
            QITestResult testresult_2 = new QITestResult("Verify Certificate Chain 1",2);

            QITestResult testresult_3 = new QITestResult("Verify Root Certificate Hash", 2);

            QITestResult testresult_4 = new QITestResult("Verify Manufacturer Certificate 1", 3);

            QITestResult testresult_5 = new QITestResult("Verify Product Unit Certificate 1", 4);

            try
            {


                int icertificatecount = 0;

                // The certificate messages are read straight from the stream server's AuthMsgList,
                // not from the helper; only the Challenge_1 assertions come from
                // qIvalidationhelper.
                List<AuthMsg> FWauth = ObjComm.m_StrmSrv.AuthMsgList;

                // FindAll keeps capture order. When no chain was captured, the list is empty, no
                // sub-result is added and qITest is left unchanged.
                List<AuthMsg> FWauthAssertion = FWauth.FindAll((x) => x.AuthMsgType == AuthenticationMsgType.CERTIFICATE_CHAIN);//find certificate chain messages

                // iFWmsg carries the last matched Challenge_1 assertion from one loop pass to the
                // next.
                AssersionMsg iFWmsg = new AssersionMsg();


                foreach (AuthMsg msg in FWauthAssertion)
                {
                    icertificatecount++;

                    // The sub-result is created before the limit check. For example, chains A, B
                    // and C give counts 1 and 2 for A and B; C reaches count 3, and the break
                    // drops its result object unused.
                    QITestResult testresult = new QITestResult(string.Format("Verify Certificate {0}", icertificatecount), icertificatecount);
                    if (icertificatecount > 2)
                        break;

                    if (msg != null)
                    {
                        // Verify Manufacturer Certificate
                        QIMsgElement certificaterawStreamValue = ObjComm.objhelper.GetQIdecodedElement(msg.msgElements, MsgDecodedEnum.Manufacturer_Certificate);

                        // The manufacturer and product CA certificates both come from the same
                        // chain message and are checked together by
                        // validateAuthenticationCertificateFields, which writes its findings into
                        // testresult.
                        ManufacturerCACert manufacturerCACert = new ManufacturerCACert();

                        // If a Manufacturer_Certificate element is missing, the null access below
                        // throws. The catch then logs it, marks the test invalid and stops any
                        // further certificates.
                        manufacturerCACert.UpdateCertificateFields(certificaterawStreamValue.PayloadBytes, null, 0);

                        // Verify Product Certificate

                        QIMsgElement productCertificaterawStreamValue = ObjComm.objhelper.GetQIdecodedElement(msg.msgElements, MsgDecodedEnum.Product_CA_certificate);

                        ProductCACert productCACert = new ProductCACert();

                        productCACert.UpdateCertificateFields(productCertificaterawStreamValue.PayloadBytes, null, 0);

                        //validate

                        ObjComm.objhelper.validateAuthenticationCertificateFields(testresult, manufacturerCACert, productCACert);

                        // Each pass looks for a Challenge_1 assertion later than the one matched
                        // before. On the first pass the default AssersionMsg's dStartTime is the
                        // lower bound. A failed search returns null, which leaves the previous
                        // match in place and skips the status check.
                        AssersionMsg iChallengeMsg = qIvalidationhelper.FWassersionMsgs.Find((x) => x.AuthPktType == Auth_Pkt_Type.Challenge_1 && x.dStartTime > iFWmsg.dStartTime);
                        if (iChallengeMsg != null)
                            iFWmsg = iChallengeMsg;

                        // Any AuthStat other than DUT_failed leaves the verdict from the field
                        // checks untouched.
                        if (iChallengeMsg != null && iFWmsg.AuthStat == Auth_Status.DUT_failed)
                        {
                            testresult.UpdateTestResult(TestResult.FAIL);
                            testresult.UpdateTestDesc("Failed to validate manufacturer certificate against WPC production root CA certificate", -1);
                            testresult.UpdateTestDesc("Failed to validate leaf certificate against manufacturer certificate", -1);
                        }
                            
                    }
                    else
                    {
                        testresult.UpdateTestResult(TestResult.NORESULT);
                        testresult.UpdateTestDesc(string.Format("Tester unable to find Certificate {0}",icertificatecount),-1);
                    }
                    // A sub-result still at NORESULT after the field checks and the challenge
                    // check becomes PASS; any verdict those checks set is kept as it is.
                    if(testresult.TestResult == TestResult.NORESULT)
                    {
                        testresult.UpdateTestResult(TestResult.PASS);
                        testresult.UpdateTestDesc("Validated manufacturer certificate against WPC production root CA certificate", -1);
                        testresult.UpdateTestDesc("Validated leaf certificate against manufacturer certificate", -1);
                    }
                    qITest.AddTest(testresult);
                }  


            }
            catch (Exception ex)
            {
                // The log line holds the test case enum name and the exception text. Sub-results
                // added before the exception stay in qITest beside the INVALID_TEST overall
                // result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Nilgiris, testCase.TestCaseEnum.ToString() + " --> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.INVALID_TEST);
                qITest.UpdateTestDesc("Could not validate captured certificate messages, Verify the setup and rerun", -1);
            }
            return bReturn;
        }
        /// <summary>
        /// Builds the status message handed to waitforvalidMsgs133Authentication: an empty element
        /// list and a second constructor argument of 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {

            List<StatusMessageElement> statusmsgElements = new List<StatusMessageElement>();

            StatusMessage statusMsg = new StatusMessage(statusmsgElements, 1);

            return statusMsg;
        }
        /// <summary>
        /// Extract complete certificate bytes to validate metadetails in certificate
        /// </summary>
        private List<byte> GetCertificateRawData(QITestResult qITest, Queue<byte> CertRawdata)
        {
            // Copies one tag, length and content block off the front of the queue and records the
            // outcome in qITest. With two or fewer queued bytes, it returns an empty list and
            // leaves qITest untouched.
            List<byte> bRawdata = new List<byte>();
            if (CertRawdata.Count > 2)
            {
                int bMsgId = CertRawdata.Dequeue();
                bRawdata.Add((byte)bMsgId);
                int btype = CertRawdata.Dequeue();
                bRawdata.Add((byte)btype);
                bool bCopyaction = false;
                // Only first bytes 0x30 and 0x31 go on. Any other value records FAIL, yet the two
                // header bytes already copied are still returned.
                if (bMsgId == 0x30 || bMsgId == 0x31)
                {
                    if (btype == 0x82)
                    {
                        bCopyaction = true;
                        // copy above two bytes for length field
                        byte bLengthfield1 = CertRawdata.Dequeue();
                        // Queue.Dequeue throws InvalidOperationException on an empty queue, so
                        // this form needs both length bytes present after the header.
                        byte bLengthfield2 = CertRawdata.Dequeue();
                        bRawdata.Add(bLengthfield1);
                        bRawdata.Add(bLengthfield2);

                        // read certificate length from length field
                        int iLenghfield = (bLengthfield1 << 8 | bLengthfield2);//taken in byte array

                        bRawdata.AddRange(DequeCertainBytes(CertRawdata, iLenghfield));
                    }
                    else if (btype == 0x81)
                    {
                        bCopyaction = true;
                        // A single length byte covers 0 to 255 content bytes. For example, 0x90
                        // copies the next 144 bytes, giving 147 in total.
                        byte bLengthfield1 = CertRawdata.Dequeue();
                        bRawdata.Add(bLengthfield1);
                        bRawdata.AddRange(DequeCertainBytes(CertRawdata, bLengthfield1));
                    }
                    // A second byte other than 0x81 or 0x82 leaves bCopyaction false, records FAIL
                    // and returns just the two header bytes.
                    if (!bCopyaction)
                    {
                        qITest.UpdateTestResult(TestResult.FAIL);
                        qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30, 0x82", -1);
                    }
                    else
                    {
                        // Both bytes are printed as two uppercase hex digits, so the text reads
                        // for example "0x30, 0x82".
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc("The first two bytes of Certificate contain 0x" + bMsgId.ToString("X").PadLeft(2, '0').ToUpper() + ", 0x" + btype.ToString("X").PadLeft(2, '0').ToUpper(), -1);
                    }
                }
                else
                {
                    qITest.UpdateTestResult(TestResult.FAIL);
                    qITest.UpdateTestDesc("The first two bytes of Certificate does not contain 0x30 or 0x31", -1);
                }
            }
            return bRawdata;
        }
        /// <summary>
        /// Dequeue Certain bytes from Certificate
        /// </summary>
        /// <param name="QueRawdata">Certificate bytes</param>
        /// <param name="totalDequebytes">Number of bytes to dequeue</param>
        /// <returns>Dequeued bytes</returns>
        private List<byte> DequeCertainBytes(Queue<byte> QueRawdata, int totalDequebytes)
        {
            // Works all or nothing: when fewer than totalDequebytes remain, it returns an empty
            // list and the queue is not touched. A count of zero or less also returns an empty
            // list.
            List<byte> lBytes = new List<byte>();


            if (QueRawdata.Count >= totalDequebytes)
            {
                for (int ibyte = 0; ibyte < totalDequebytes; ibyte++)
                {
                    lBytes.Add(QueRawdata.Dequeue());
                }
            }
            return lBytes;
        }
    }
}
