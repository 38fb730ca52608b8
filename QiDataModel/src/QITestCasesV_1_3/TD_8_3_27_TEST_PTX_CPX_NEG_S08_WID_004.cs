/*
 * Runs one Qi compliance case in which the tester sends a WPID/lo packet during negotiation, with
 * the payload 0xECA732 and the trailing bytes 76 A4, then checks the capture for that packet and
 * for the PTx reply. ExecuteTestcase settles applicability from the capability record or a dialog.
 * It then starts the service and the case, prompts a coil swap, waits for messages and stores the
 * capture. ValidateTest reads the first stored capture and adds up to three sub-results. Here an
 * ACK_ccrsp reply passes and ccrsp_na only warns.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// testCase must be set before ExecuteTestcase or ValidateTest runs, since both read it without
    /// a null check.
    /// </summary>
    class TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_004 : iTestCase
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
        /// Filled by ExecuteTestcase; ValidateTest checks only the first element.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_004()
        {
            // The empty list lets ValidateTest tell a missing capture from a stored one.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path; outcomes are written to testCase.TestResultObject.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            System.Windows.Forms.DialogResult QIWpidDlgRslt = System.Windows.Forms.DialogResult.None;
            // An empty manufacturer code sends the question to the operator; otherwise the wpid
            // flag is turned into Yes or No for the single branch below.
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
                // Stop_Service at the end pairs with this call for selected and unselected runs
                // alike.
                ObjComm.Start_Service(testCase.TestId, null, false, 95);

                // If the case is not selected, no command is sent and nothing is captured.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<byte> lstcmd = new List<byte>();
                    // The bytes appended after the decoded command are what ValidateTest compares:
                    // EC A7 32 is read as 0xECA732 and 76 A4 as the CRC 0x76A4.
                    lstcmd = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_LO);
                    lstcmd.Add(0xEC);
                    lstcmd.Add(0xA7);
                    lstcmd.Add(0x32);
                    lstcmd.Add(0x76);
                    lstcmd.Add(0xA4);

                    // Starts the case with these bytes, then asks the operator to remove the DWPTx
                    // coil and, after a pause, place the DWPRx coil.
                    ObjComm.StartTestCase_V_1_3(27, CoilType.DWPRx, SectionID.A9, false, true, lstcmd, false, -1, true, 0, false, false, -1);
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.DWPTx);
                    ObjComm.WaitFor(500, null, false, 0);
                    ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.DWPRx);
                    // The capture is stored whatever the wait's outcome, because its return value
                    // is not checked.
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.DWPRx));
                }
                ObjComm.Stop_Service(testCase.TestId, null, false);
            }
            else
            {
                // NA here keeps ValidateTest from reporting ERROR for the empty capture.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting WPID functionality");
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
            }
            return result;
        
        }
        /// <summary>
        /// Does nothing in manual mode and returns false.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates only capture 0, then passes the current overall result back
                    // through UpdateTestResult after the sub-results have been added.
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
        /// Adds sub-results 1 to 3 to qITest as far as the trace allows and returns false.
        /// Exceptions are logged, and sub-results added before the failure remain.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {

                QITestResult IsFullPowerStateReached = new QITestResult("TD_8_3_27 : Verify Negotiation Phase", 1);
                QITestResult VerifyLO = new QITestResult("TD_8_3_27 : Verify inserted WPID/lo packet", 2);
                QITestResult VerifyResp_RPSCF_End = new QITestResult("TD_8_3_27 : Verify the Response of WPID/lo packet", 3);


                // Looks in the negotiation phase for a WPID/lo packet with value 0xECA732; null
                // fails sub-result 1.
                QIPhaseControl objsubtest1Control1 = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.ccrep_end_pwr_transfer_WPID_lo, 0xECA732, MsgDecodedEnum.ENG_UNITS_WPIDLO_3BYTES, false);
                if (objsubtest1Control1 != null)
                {
                    // A found phase records sub-result 1 as NA, not PASS.
                    IsFullPowerStateReached.UpdateTestResult(TestResult.NA);
                    qITest.AddTest(IsFullPowerStateReached);
                    QIMsg objccrep = null;
                    // The SRQ/rpr packet is the anchor after which WPID/lo must follow directly.
                    QIMsg objSRQrpr = ObjComm.objhelper.GetExpectedQIMessage(objsubtest1Control1.qIMsgs, MsgType.SRQ_rpr_power_event_CAN, MsgDecodedEnum.ENG_UNITS_INT_NA, 2);
                    if (objSRQrpr != null)
                    {
                        // Only a WPID/lo as the very next message sets objccrep, which the
                        // response check below depends on.
                        QIMsg objNextccrep = ObjComm.objhelper.GetImmediateQImsg(objsubtest1Control1.qIMsgs, objSRQrpr, true, MsgDecodedEnum.ENG_UNITS_INT_NA);
                        if (objNextccrep != null && objNextccrep.msgType == MsgType.ccrep_end_pwr_transfer_WPID_lo)
                        {
                            objccrep = objNextccrep;

                            QIMsgElement ccrepWpid = ObjComm.objhelper.GetQIdecodedElement(objccrep.iMsgElements, MsgDecodedEnum.ENG_UNITS_WPIDLO_3BYTES);
                            QIMsgElement ccrepCrc = ObjComm.objhelper.GetQIdecodedElement(objccrep.iMsgElements, MsgDecodedEnum.CRC_16_BIT);
                           
                       // The CRC expected here is 0x76A4, matching the bytes 76 A4 that were sent;
                       // '&' evaluates both the payload and the CRC comparison. The values and
                       // time are recorded on pass or fail.
                       if (ccrepWpid.ParamValue == 0xECA732 & ccrepCrc.ParamValue == 0x76A4)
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
                            VerifyLO.UpdateTestDesc("WPID/lo is sent next immediate to SRQ/rpr packet");
                            // Links sub-result 2 to the packet's position and timing in the trace.
                            ModuleHelper.Map_TestResult_Index_Timing(VerifyLO, objccrep.GlobalPktIndex, objccrep.dStartTime, objccrep.dStopTime);
                        }
                        else
                        {
                            // Sub-result 2 fails when the next message is missing or is not
                            // WPID/lo; a message that is present is named by type.
                            VerifyLO.UpdateTestResult(TestResult.FAIL);
                            VerifyLO.UpdateTestDesc("WPID/lo is not sent next immediate to SRQ/rpr packet");
                            if (objNextccrep != null)
                                VerifyLO.UpdateTestDesc("Tester sent " + objNextccrep.msgType.ToString() + " as next immediate to SRQ/rpr packet");
                        }

                        qITest.AddTest(VerifyLO);

                        // Sub-result 3 fails outright if the WPID/lo packet was not found.
                        if (objccrep != null)
                        {
                            // Searches the whole capture for the reply to the WPID/lo packet.
                            QIMsg objccresp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objccrep, MsgDecodedEnum.NA);
                            if (objccresp != null)
                            {
                                // ACK_ccrsp passes; Undefined, ccrsp_rply or ccrsp_na warn; any
                                // other type keeps the constructed result but is still named.
                                if (objccresp.msgType == MsgType.ACK_ccrsp)
                                    VerifyResp_RPSCF_End.UpdateTestResult(TestResult.PASS);
                                else if (objccresp.msgType == MsgType.Undefined || objccresp.msgType == MsgType.ccrsp_rply || objccresp.msgType == MsgType.ccrsp_na)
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
                        // Without SRQ/rpr, sub-result 3 is never added.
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
                // Only logs the exception with the test id.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return result;
        }

        /// <summary>
        /// Gives waitforvalidMsgs one expected message, WPID/lo, with texts for when it has been
        /// received and when it is still pending.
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
