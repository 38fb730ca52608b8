/*
 * Runs a wireless-power compliance test on a power transmitter's authentication and then checks
 * what was captured. ExecuteTestcase first decides whether the transmitter supports
 * authentication, using cached capabilities or asking the operator. If it does, it drives a
 * sub-compact coil through power transfer and stop, waits for messages, and stores a snapshot in
 * the qIvalidationhelpers list. ValidateTest must run afterwards, since it reads that list. It
 * checks that the power transfer phase was reached and walks each indexed GET_CERTIFICATE request,
 * checking its fields. It also compares each ADT packet sent before a DSR with value 0 against the
 * ADT packet found as that DSR's response. Verdicts are written into testCase.TestResultObject
 * rather than returned.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Windows.Forms;

namespace QiDataModel.QITestCasesV_1_3_RC3.PowerTransferPhase
{
    /// <summary>
    /// Implements iTestCase; the communication config and the validation helper list are the state
    /// shared between ExecuteTestcase and ValidateTest.
    /// </summary>
    class TD_8_4_39_TEST_PTX_CPX_POW_S15_ADT_002 : iTestCase
    {
        #region Parameters
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        //ADT even/odd packet headers
        private static readonly int[] AdtHeaders = { 0x16, 0x17, 0x26, 0x27, 0x36, 0x37, 0x46, 0x47, 0x56, 0x57, 0x66, 0x67, 0x76, 0x77 };
        #endregion
        public TD_8_4_39_TEST_PTX_CPX_POW_S15_ADT_002()
        {
            // The list starts empty, so ValidateTest sees Count 0 until ExecuteTestcase has
            // captured messages.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool ret = false;
            bool certflag = false;
            DialogResult result = DialogResult.None;

            // When cached GetCaps values exist their AI flag decides; otherwise only a Yes answer
            // to the prompt sets certflag.
            if (QIHelper.IsGetCapsValUpdated)
                certflag = QIHelper.objgetCap.AI;
            else
            {
                result = FWAppObj.FWHost.ShowMessage("Does PTx supports Authentication?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                if (result == DialogResult.Yes)
                    certflag = true;
            }
            if (certflag)
            {
                // The service is started before the selection check and stopped afterwards either
                // way, so an unselected test still opens and closes it.
                ObjComm.Start_Service(testCase.TestId, null, false, 95);
                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Order matters: select the coil, start test case 39 in section S15, request
                    // power transfer, wait 500 ms, request stop, then wait for valid messages.
                    // Only after all of that are the messages snapshotted into a helper.
                    ObjComm.objTester.CoilSelection(CoilType.SubCompact_PrimaryCoil, false);
                    ObjComm.StartTestCase_V_1_3(39, CoilType.SubCompact_PrimaryCoil, SectionID.S15, true, true, null, false, -1, true);
                    ObjComm.Pol_UserInteractions(TestAction.TransmitPower, CoilType.NONE, true, true);
                    ObjComm.WaitFor(500, null, false);//Wait for additional 500ms to pickup the transfer ADT message in case of PTx push/no ADTs
                    ObjComm.Pol_UserInteractions(TestAction.StopOrLeaveCharger, CoilType.SubCompact_PrimaryCoil, true, true);
                    // Waits with the status prompts from AddStatusMsgs, bounded by the five-minute
                    // delay parameter.
                    ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.SubCompact_PrimaryCoil));
                }
                ObjComm.Stop_Service(testCase.TestId.ToString());
            }
            else
            {
                // Without authentication support no hardware step runs and the test is marked
                // PASS. ValidateTest then finds an empty list and leaves that PASS alone.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting Authentication", -1);
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
            }
            // The return value stays false; the outcome lives in testCase.TestResultObject.
            return ret;
        }
        public bool ValidateTest()
        {
            bool ret = false;
            // In manual mode nothing is validated and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is validated; the overall result is then re-applied
                    // through UpdateTestResult.
                    ret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    // An empty list with a result other than PASS means the capture did not
                    // complete, so it is reported as TEST_ERROR.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return ret;
        }
        private bool ValidateTest(QITestResult testobj, QIvalidationhelper qIvalidationhelper)
        {
            bool ret = false;
            // Three sub-results numbered 1 to 3 cover the power transfer phase, GET_CERTIFICATE
            // and ADT content.
            QITestResult PTxstatus = new QITestResult("TD 8_4_39 : Validate Power transfer phase", 1);
            QITestResult Getcertstatus = new QITestResult("TD 8_4_39 : Validate GET_CERTIFICATE", 2);
            QITestResult Adtstatus = new QITestResult("TD 8_4_39 : Validate logged ADT Header and data content", 3);
            AuthenticationHelper AuthenticationHelper = new AuthenticationHelper();
            // A null phase means the transfer phase was not reached; only PTxstatus is then
            // reported, as TEST_ERROR.
            QIPhaseControl EPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Phase_Type3, 0, 0, (MsgType)65331);
            if (EPhase != null)
            {
                int count = 0;
                AuthMsg matchedauthmsggetmsg = null;
                // Each pass looks up the count-th authentication request and continues while one
                // is found, so count ends equal to the number of requests found. Example: six
                // requests give six passes and count 6.
                while (ObjComm.objhelper.ValidateAuthExpectedMsgs(Getcertstatus, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Pti_Authentication_msg, count, true) != null)
                {
                    // A fresh result object receives this lookup's outcome, while Getcertstatus is
                    // filled by the field checks that follow.
                    QITestResult getcertresult = new QITestResult("", 2);
                    matchedauthmsggetmsg = ObjComm.objhelper.ValidateAuthExpectedMsgs(getcertresult, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.Pti_Authentication_msg, count, true);
                    if (matchedauthmsggetmsg != null)
                        validateGetCertElements(matchedauthmsggetmsg, Getcertstatus);
                    // Fetches the certificate reply for the same index. If none is found, the
                    // null-conditional makes the for-loop condition false and the scan is skipped.
                    AuthMsg matchedauthmsgAdt = ObjComm.objhelper.ValidateAuthExpectedMsgs(Getcertstatus, ObjComm.m_StrmSrv.AuthMsgList, AuthenticationMsgType.PtxReply_Data_Cert, count, true);
                    // Getcertstatus is only attached when it failed or errored. It is then
                    // replaced by a new object named with the current index before count
                    // increments, so the first replacement carries suffix _0.
                    if (Getcertstatus.TestResult == TestResult.FAIL || Getcertstatus.TestResult == TestResult.TEST_ERROR)
                        testobj.AddTest(Getcertstatus);
                    Getcertstatus = new QITestResult(string.Format("TD 8_4_39 : Validate GET_CERTIFICATE_{0}", (count)), 2);
                    count++;
                    bool adtfoundflag = false;
                    QIMsg beforeadt = null;
                    bool beforeflag = false;
                    //checking DSR 
                    for (int i = 0; i < matchedauthmsgAdt?.QiMsgs.Count; i++)
                    {
                        /*match ADT*/
                        if (CheckADT_ODDEVEN(matchedauthmsgAdt.QiMsgs[i]) && matchedauthmsgAdt.QiMsgs[i].msgCategory == MsgCategory.Tx)
                        {
                            // Keeps the latest transmitted ADT; beforeflag stays true for the rest
                            // of this reply's messages.
                            beforeadt = matchedauthmsgAdt.QiMsgs[i];
                            beforeflag = true;
                        }
                        /*match DSR for loop*/
                        if (matchedauthmsgAdt.QiMsgs[i].msgType == MsgType.DataStreamResponse && (matchedauthmsgAdt.QiMsgs[i].msgCategory == MsgCategory.Rx))
                        {
                            // A received DSR that appears before any transmitted ADT in this reply
                            // is a FAIL.
                            if (beforeflag)
                            {
                                /*DSR NAK*/
                                QIMsgElement DSRPacket = ObjComm.objhelper.GetQIdecodedElement(matchedauthmsgAdt.QiMsgs[i].iMsgElements, MsgDecodedEnum.Value_PcketByte_Offset_0);
                                // Only a DSR whose first packet byte is 0 (the NAK case per the
                                // file's own comments) triggers a comparison; other DSRs are
                                // skipped.
                                if (DSRPacket != null && DSRPacket.ParamValue == 0)
                                {
                                    adtfoundflag = true;
                                    //finding ADT
                                    QIMsg innermsg = ObjComm.objhelper.GetQImessageResponse(matchedauthmsgAdt.QiMsgs, matchedauthmsgAdt.QiMsgs[i], MsgDecodedEnum.ADT_Offset_1);
                                    // The response found after the DSR must itself carry an ADT
                                    // header; a null or non-ADT response is a FAIL.
                                    if (CheckADT_ODDEVEN(innermsg))
                                    {
                                        // Packets must have the same byte count before any
                                        // byte-by-byte comparison is made.
                                        if (beforeadt.PktByteList.Count == innermsg.PktByteList.Count)
                                        {
                                            for (int j = 0; j < beforeadt.PktByteList.Count; j++)
                                            {
                                                // Every byte position writes a result. A mismatch
                                                // also records the byte index and both timestamps in
                                                // milliseconds.
                                                if (beforeadt.PktByteList[j] == innermsg.PktByteList[j])
                                                {
                                                    Adtstatus.UpdateTestResult(TestResult.PASS);
                                                }
                                                else
                                                {
                                                    Adtstatus.UpdateTestResult(TestResult.FAIL);
                                                    Adtstatus.UpdateTestDesc(string.Format("Byte {0} mismatches between logged ADT packets at {1} and {2}", j, ModuleHelper.FormatTime(beforeadt.dStartTime, Units.MSEC),
                                                       ModuleHelper.FormatTime(innermsg.dStartTime, Units.MSEC)), -1);
                                                }
                                            }
                                            // count has already been incremented, so the
                                            // "identical" description is added only for the first
                                            // five requests, and only while Adtstatus reads PASS.
                                            if (count <= 5 && Adtstatus.TestResult == TestResult.PASS)
                                            {
                                                Adtstatus.UpdateTestDesc("Logged ADT packets at " + ModuleHelper.FormatTime(beforeadt.dStartTime, Units.MSEC) + " and " + ModuleHelper.FormatTime(innermsg.dStartTime, Units.MSEC) + " are identical.", -1);
                                            }
                                        }
                                        else
                                        {
                                            Adtstatus.UpdateTestResult(TestResult.FAIL);
                                            Adtstatus.UpdateTestDesc("Number of bytes between logged ADT packets are not matching in Certificate chain.", -1);
                                        }
                                    }
                                    else
                                    {
                                        Adtstatus.UpdateTestResult(TestResult.FAIL);
                                        Adtstatus.UpdateTestDesc("ADT response not found for DSR[NAK] packet.", -1);

                                    }
                                }
                            }
                            else
                            {
                                Adtstatus.UpdateTestResult(TestResult.FAIL);
                                Adtstatus.UpdateTestDesc("ADT was not found before DSR[NAK] packet.", -1);
                            }
                        }
                    }
                }
                // Adtstatus is attached once, after all requests, even when no comparison
                // happened.
                testobj.AddTest(Adtstatus);
                // Fewer than five requests give TEST_ERROR on the most recently created
                // Getcertstatus. Example: count 3 makes it the object named GET_CERTIFICATE_2;
                // count 0 makes it the original unnumbered one.
                if (count < 5)
                {
                    Getcertstatus.UpdateTestResult(TestResult.TEST_ERROR);
                    Getcertstatus.UpdateTestDesc("Minimum 5 DSR Nak required to perform validation, Please Re-run te test case.", -1);
                    testobj.AddTest(Getcertstatus);
                }
            }
            else
            {
                // Power transfer phase not reached, so no certificate or ADT checks run.
                PTxstatus.UpdateTestResult(TestResult.TEST_ERROR);
                PTxstatus.UpdateTestDesc("BSUT could not enter into Power Trasfer phase..", -1);
                testobj.AddTest(PTxstatus);
            }
            return ret;
        }
        /// <summary>
        /// Builds the prompt used while waiting: one element watching Power_Transfer_Phase, with
        /// texts for the received and not-yet-received cases, wrapped in a StatusMessage.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> elements = new List<StatusMessageElement>();
            StatusMessageElement ele1 = new StatusMessageElement(MsgType.Power_Transfer_Phase, false, 1, MsgDecodedEnum.ADT_Offset_1, null);
            ele1.strReceivedExpData = "Tester established Communication with BSUT.";
            ele1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            elements.Add(ele1);
            StatusMessage stMsg = new StatusMessage(elements, 3);
            return stMsg;
        }
        /// <summary>
        /// validates Get certificate Message Elements
        /// </summary>
        /// <param name="msgGetCert"></param>
        /// <param name="testRes"></param>
        public void validateGetCertElements(AuthMsg msgGetCert, QITestResult testRes)
        {
            // Five decoded fields are read from the request. The four checks before the last
            // expect 0, Length_70 expects 16, and a missing element counts as not matching.
            QIMsgElement Firstquery = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Slot_Num);
            QIMsgElement Secondquery = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Offset_70);
            QIMsgElement Thirdquery = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Offset_98);
            QIMsgElement Securequery = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length_70);
            QIMsgElement Forthquery = ObjComm.objhelper.GetQIdecodedElement(msgGetCert.msgElements, MsgDecodedEnum.Length_98);

            // Each check writes a description and a result to the same testRes, in this fixed
            // order: slot, offset 70, offset 98, length 98, length 70.
            if (Firstquery != null && Firstquery.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Slot number was updated as 0 Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Slot number was not updated as 0 Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.TEST_ERROR);
            }
            if (Secondquery != null && Secondquery.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset70 field was updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Offset70 was not updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.TEST_ERROR);
            }
            if (Thirdquery != null && Thirdquery.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Offset98 field was updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Offset98 was not updated as 0 in Get_Certificate", -1);
                testRes.UpdateTestResult(TestResult.TEST_ERROR);
            }
            if (Forthquery != null && Forthquery.ParamValue == 0)
            {
                testRes.UpdateTestDesc("Length98 field was updated as 0", -1);
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Length98 was not updated as 0", -1);
                testRes.UpdateTestResult(TestResult.TEST_ERROR);
            }
            // Length_70 is the only field expected to be non-zero, at 16.
            if (Securequery != null && Securequery.ParamValue == 16)
            {
                testRes.UpdateTestDesc("Length70 field was updated as 16", -1);
                testRes.UpdateTestResult(TestResult.PASS);
            }
            else
            {
                testRes.UpdateTestDesc("Length70 was not updated as 16", -1);
                testRes.UpdateTestResult(TestResult.TEST_ERROR);
            }
        }
        /// <summary>
        /// Returns true only for a non-null message whose msgType, taken as an int, is in
        /// AdtHeaders. A null lookup result therefore yields false without a separate check.
        /// </summary>
        public bool CheckADT_ODDEVEN(QIMsg msg)
        {
            bool ret = false;
            if (msg != null && AdtHeaders.Contains((int)msg.msgType))
                ret = true;
            return ret;
        }
    }
}
