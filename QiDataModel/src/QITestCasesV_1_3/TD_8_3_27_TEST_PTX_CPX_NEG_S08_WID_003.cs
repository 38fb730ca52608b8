/*
 * Runs one Qi compliance case in which the tester sends a WPID/lo packet with fixed payload and
 * CRC bytes during the negotiation phase, then checks the captured trace for that packet and for
 * the PTx reply. ExecuteTestcase decides whether the case applies, either from the capability
 * record or from an operator dialog. It then starts the service, starts the case with the command
 * bytes, walks the operator through a coil swap, waits for messages and stores the capture as a
 * QIvalidationhelper. ValidateTest later reads the first stored helper and adds up to three
 * numbered sub-results to the test's result object. AddStatusMsgs supplies the prompts shown while
 * waiting.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or ValidateTest is called, because both
    /// methods dereference it without a null check.
    /// </summary>
    class TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_003 : iTestCase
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
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one entry for each capture stored by ExecuteTestcase; ValidateTest only ever reads
        /// entry 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_003()
        {
            // The list starts empty, so ValidateTest can tell from Count whether any capture was
            // stored.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path; the verdict goes to testCase.TestResultObject and the
        /// captured messages go to qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            System.Windows.Forms.DialogResult QIWpidDlgRslt = System.Windows.Forms.DialogResult.None;
            // With an empty manufacturer code, the operator answers a Yes/No dialog; otherwise the
            // wpid capability flag is mapped to Yes or No, so both routes feed the same check
            // below.
            if (QIHelper.objgetCap.manufacturerCode == "")
                QIWpidDlgRslt = FWAppObj.FWHost.ShowMessage("Does PTx supports WPID functionality?", FWAppObj.FWHost.AppDisplayName, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            else
            {
                if (QIHelper.objgetCap.wpid)
                    QIWpidDlgRslt = System.Windows.Forms.DialogResult.Yes;
                else
                    QIWpidDlgRslt = System.Windows.Forms.DialogResult.No;
            }
            if (QIWpidDlgRslt == System.Windows.Forms.DialogResult.Yes)
            {
                // Start_Service and Stop_Service stay paired for every applicable run, whether or
                // not the case is selected.
                ObjComm.Start_Service(testCase.TestId, null, false, 95);

                // An unselected case skips stimulus and capture, which leaves qIvalidationhelpers
                // empty.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<byte> lstcmd = new List<byte>();
                    // The list returned by EnumDecodeV_1_3 replaces the new one. The five appended
                    // bytes are what ValidateTest expects back: EC A7 32 is read as 0xECA732 and
                    // 56 A4 as the CRC 0x56A4.
                    lstcmd = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_LO);
                    lstcmd.Add(0xEC);
                    lstcmd.Add(0xA7);
                    lstcmd.Add(0x32);
                    lstcmd.Add(0x56);
                    lstcmd.Add(0xA4);

                    // The case starts with the command bytes; then the operator removes the DWPTx
                    // coil and, after a pause, places the DWPRx coil.
                    ObjComm.StartTestCase_V_1_3(27, CoilType.DWPRx, SectionID.A9, false, true, lstcmd, false, -1, true, 0, false, false, -1);
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.DWPTx);
                    ObjComm.WaitFor(500, null, false, 0);
                    ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.DWPRx);
                    // The return of the wait is not checked, so the capture is stored even if
                    // WPID/lo never appeared, and ValidateTest alone decides the verdict.
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.DWPRx));
                }
                ObjComm.Stop_Service(testCase.TestId, null, false);
            }
            else
            {
                // Marking NA here also keeps ValidateTest from turning the empty capture into
                // ERROR.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting WPID functionality");
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
            }
            return result;
        }
        /// <summary>
        /// Runs only outside manual mode; in manual mode the result object is left untouched and
        /// false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first capture is validated; afterwards the current overall result
                    // is passed back through UpdateTestResult once the sub-results have been
                    // added.
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }
        /// <summary>
        /// Builds three sub-results and adds to qITest only those that are reached. It always
        /// returns false. If an exception is thrown, it is logged, and any sub-results already
        /// added stay in qITest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {

                QITestResult IsFullPowerStateReached = new QITestResult("TD_8_3_27 : Verify Negotiation Phase", 1);
                QITestResult VerifyLO = new QITestResult("TD_8_3_27 : Verify inserted WPID/lo packet", 2);
                QITestResult VerifyResp_RPSCF_End = new QITestResult("TD_8_3_27 : Verify the Response of WPID/lo packet", 3);


                // Looks for a negotiation-phase section holding a WPID/lo packet with value
                // 0xECA732; null means no such packet, and sub-result 1 fails.
                QIPhaseControl objsubtest1Control1 = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.ccrep_end_pwr_transfer_WPID_lo, 0xECA732, MsgDecodedEnum.ENG_UNITS_WPIDLO_3BYTES, false);
                if (objsubtest1Control1 != null)
                {
                    // When the phase is found, sub-result 1 is recorded as NA rather than PASS.
                    IsFullPowerStateReached.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(IsFullPowerStateReached);
                    QIMsg objccrep = null;
                    // The SRQ/rpr packet in this phase is the anchor, since WPID/lo must be the
                    // message right after it.
                    QIMsg objSRQrpr = ObjComm.objhelper.GetExpectedQIMessage(objsubtest1Control1.qIMsgs, MsgType.SRQ_rpr_power_event_CAN, MsgDecodedEnum.ENG_UNITS_INT_NA, 2);
                    if (objSRQrpr != null)
                    {
                        // objccrep is set only when the next message is WPID/lo, and that in turn
                        // gates the response check further down.
                        QIMsg objNextccrep = ObjComm.objhelper.GetImmediateQImsg(objsubtest1Control1.qIMsgs, objSRQrpr, true, MsgDecodedEnum.ENG_UNITS_INT_NA);
                        if (objNextccrep != null && objNextccrep.msgType == MsgType.ccrep_end_pwr_transfer_WPID_lo)
                        {
                            objccrep = objNextccrep;

                            QIMsgElement ccrepWpid = ObjComm.objhelper.GetQIdecodedElement(objccrep.iMsgElements, MsgDecodedEnum.ENG_UNITS_WPIDLO_3BYTES);
                            QIMsgElement ccrepCrc = ObjComm.objhelper.GetQIdecodedElement(objccrep.iMsgElements, MsgDecodedEnum.CRC_16_BIT);
                            // Both the payload and the CRC must match the sent bytes, for example
                            // 0xECA732 and 0x56A4; '&' evaluates both comparisons. On either
                            // outcome, the observed values and the time are recorded.
                            if (ccrepWpid.ParamValue == 0xECA732 & ccrepCrc.ParamValue == 0x56A4)
                            {
                                VerifyLO.UpdateTestResult(TestResult.PASS);
                                VerifyLO.UpdateTestDesc("Tester sent WPID/lo data packet is 0x" + (ccrepWpid.ParamValue).ToString("X") + " observed at " + ModuleHelper.FormatTime(objccrep.dStartTime, Units.MS));
                                VerifyLO.UpdateTestDesc("Tester sent WPID/lo packet With CRC value 0x" + (ccrepCrc.ParamValue).ToString("X"));

                            }
                            else
                            {
                                VerifyLO.UpdateTestResult(TestResult.FAIL);
                                VerifyLO.UpdateTestDesc("Tester sent WPID/lo data packet is 0x" + (ccrepWpid.ParamValue).ToString("X") + " observed at " + ModuleHelper.FormatTime(objccrep.dStartTime, Units.MS));
                                VerifyLO.UpdateTestDesc("Tester sent WPID/lo packet With CRC value 0x" + (ccrepCrc.ParamValue).ToString("X"));
                            }
                            // Ties sub-result 2 to the packet's index and timing in the trace.
                            ModuleHelper.Map_TestResult_Index_Timing(VerifyLO, objccrep.GlobalPktIndex, objccrep.dStartTime, objccrep.dStopTime);
                            VerifyLO.UpdateTestDesc("WPID/lo is sent next immediate to SRQ/rpr packet");
                        }
                        else
                        { 
                            // A missing or different next message fails sub-result 2; if there is
                            // a next message, its type is named.
                            VerifyLO.UpdateTestResult(TestResult.FAIL);
                            VerifyLO.UpdateTestDesc("WPID/lo is not sent next immediate to SRQ/rpr packet");
                            if (objNextccrep != null)
                                VerifyLO.UpdateTestDesc("Tester sent " + objNextccrep.msgType.ToString() + " as next immediate to SRQ/rpr packet");
                        }

                        qITest.AddTest(VerifyLO);

                        // Without the WPID/lo packet there is nothing to pair a reply with, so
                        // sub-result 3 fails.
                        if (objccrep != null)
                        {
                            // The reply is searched for in the whole capture, not only in the
                            // phase section.
                            QIMsg objccresp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objccrep, MsgDecodedEnum.NA);
                            if (objccresp != null)
                            {
                                // ccrsp_na passes; Undefined, ccrsp_rply or ACK_ccrsp warn; any
                                // other type leaves the result as constructed, but its name is
                                // still recorded.
                                if (objccresp.msgType == MsgType.ccrsp_na)
                                    VerifyResp_RPSCF_End.UpdateTestResult(TestResult.PASS);
                                else if (objccresp.msgType == MsgType.Undefined || objccresp.msgType == MsgType.ccrsp_rply || objccresp.msgType == MsgType.ACK_ccrsp)
                                    VerifyResp_RPSCF_End.UpdateTestResult(TestResult.WARN);
                                VerifyResp_RPSCF_End.UpdateTestDesc("Response for WPID/lo packet is " + objccresp.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(VerifyResp_RPSCF_End, objccresp.GlobalPktIndex, objccresp.dStartTime, objccresp.dStopTime);
                            }
                            else
                            { 
                                VerifyResp_RPSCF_End.UpdateTestResult(TestResult.FAIL);
                                VerifyResp_RPSCF_End.UpdateTestDesc("No response was generated for WPID/lo packet, verify the setup and rerun");
                            }
                        }
                        else
                        {
                            VerifyResp_RPSCF_End.UpdateTestDesc("Tester unable to send WPID/lo packet ,Verify the setup and rerun");
                            VerifyResp_RPSCF_End.UpdateTestResult(TestResult.FAIL);
                        }
                        qITest.AddTest(VerifyResp_RPSCF_End);
                    }
                    else
                    {
                        // Without SRQ/rpr, only sub-results 1 and 2 are added, and sub-result 3 is
                        // skipped.
                        VerifyLO.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        VerifyLO.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(VerifyLO);
                    }
                }
                else
                {
                    // Phase not found: only sub-result 1 is added, as FAIL.
                    IsFullPowerStateReached.UpdateTestDesc("Could not find expected WPID/lo packet");
                    IsFullPowerStateReached.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(IsFullPowerStateReached);
                }
            }

            catch (Exception ex)
            {
                // Logs the error with the test id; no result is set here.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Builds the prompt set for waitforvalidMsgs: one expected message, WPID/lo, with a text
        /// for when it has been seen and one for when it has not yet been seen.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgList = new List<StatusMessageElement>();
            StatusMessageElement Msg1 = new StatusMessageElement(MsgType.ccrep_end_pwr_transfer_WPID_lo);
            Msg1.strReceivedExpData = "Tester sent WPID/lo data packet.";
            Msg1.strNotreceivedExpData = "Tester yet to send WPID/lo data packet, please adjust the coil!";
            msgList.Add(Msg1);

            return new StatusMessage(msgList, 1);
        }
    }
}
