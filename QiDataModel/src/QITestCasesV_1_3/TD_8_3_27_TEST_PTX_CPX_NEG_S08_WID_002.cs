/*
 * Runs a WPID/hi injection test in two calls on one instance. ExecuteTestcase decides whether the
 * test applies, from stored capability data or an operator prompt. If it applies, it queues a
 * fixed WPID/hi packet with the tester, swaps the coils and stores the resulting capture in
 * qIvalidationhelpers. ValidateTest then reads that capture, so it must run afterwards on the same
 * object. The detailed check confirms a negotiation phase holding the packet, that the packet came
 * directly after SRQ/rpr with its bytes intact, and what reply followed. Outcomes go into
 * TestResultObject sub-results, while the boolean returns stay false.
 */
using System;
using System.Collections.Generic;
using TeldeVio;
using QiDataModel.QITestCases;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Compliance test that injects a WPID/hi packet with its CRC during negotiation. An
    /// acknowledgement counts as a pass.
    /// </summary>
    class TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_002 : iTestCase
    {
        /// <summary>
        /// Left null by the constructor. The caller must assign it before ExecuteTestcase or
        /// ValidateTest, because both read TestId and TestResultObject from it.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Every service, coil, wait and capture call goes through this object, so replacing it
        /// redirects the whole run to another tester configuration.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        /// <summary>
        /// Holds the captures taken by ExecuteTestcase. Setting it to null would make the Add in
        /// ExecuteTestcase and the Count check in ValidateTest throw.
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
        /// Prepares the tester connection and an empty capture list. testCase still has to be set
        /// from outside.
        /// </summary>
        public TD_8_3_27_TEST_PTX_CPX_NEG_S08_WID_002()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Both branches below overwrite this value, and only Yes leads to the test run. An
            // operator No or a false wpid flag both end in the NA branch.
            System.Windows.Forms.DialogResult QIWpidDlgRslt = System.Windows.Forms.DialogResult.None;
            // With no manufacturer code read, the operator answers the WPID question. Otherwise
            // the stored wpid flag answers.
            if (QIHelper.objgetCap.manufacturerCode == "")
                QIWpidDlgRslt = FWAppObj.FWHost.ShowMessage("Does PTx supports WPID functionality?", FWAppObj.FWHost.AppDisplayName, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
            else
            {
                // The stored flag is consulted only when a manufacturer code exists, so no dialog
                // appears in that case.
                if (QIHelper.objgetCap.wpid)
                    QIWpidDlgRslt = System.Windows.Forms.DialogResult.Yes;
                else
                    QIWpidDlgRslt = System.Windows.Forms.DialogResult.No;
            }
            // Any result other than Yes, including a dialog closed as No, is treated as not
            // applicable.
            if (QIWpidDlgRslt == System.Windows.Forms.DialogResult.Yes)
            {
                 // This service is always stopped at the end of the Yes branch, even when the test
                 // is not selected.
                 ObjComm.Start_Service(testCase.TestId, null, false, 95);

                if (testCase.TestResultObject.m_IsSelected)
                {
                    // Payload is the WPID/hi header, then data 0x4F,0x72,0x5C and CRC 0xD5,0xD3.
                    // ValidateTest expects 0x4F725C and 0xD5D3, so keep both in step.
                    List<byte> lstcmd = new List<byte>();
                    // The list returned here becomes the packet, with its header first. After the
                    // five appends it ends with 4F 72 5C D5 D3.
                    lstcmd = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.WPID_HI);
                    lstcmd.Add(0x4F);
                    lstcmd.Add(0x72);
                    lstcmd.Add(0x5C);
                    lstcmd.Add(0xD5);
                    lstcmd.Add(0xD3);

                    // Queue the packet before swapping coils so it goes out in the next
                    // negotiation. The 500 ms wait lets the link drop first.
                    ObjComm.StartTestCase_V_1_3(27, CoilType.DWPRx, SectionID.A9, false, true, lstcmd, false, -1, true, 0, false, false, -1);
       
                    ObjComm.Pol_UserInteractions(TestAction.REMOVE_COIL, CoilType.DWPTx);
                    ObjComm.WaitFor(500, null, false, 0);
                    ObjComm.Pol_UserInteractions(TestAction.PLACE_COIL, CoilType.DWPRx);
                                     
                    // The capture is stored even on timeout, so validation reports what is
                    // missing.
                    ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // This is the only place a capture is added. A second ExecuteTestcase on the
                    // same instance would append another one, and ValidateTest would ignore it
                    // because it reads only index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.DWPRx));
                }
                // Runs after the selected block whether or not a capture was taken, pairing with
                // Start_Service above.
                ObjComm.Stop_Service(testCase.TestId, null, false);
            }
            else
            {
                // The NA set here is what ValidateTest checks, so an inapplicable test is not
                // later turned into ERROR.
                testCase.TestResultObject.UpdateTestDesc("Testcase is applicable to EPP5 & EPP PTx's supporting WPID functionality");
                testCase.TestResultObject.UpdateTestResult(TestResult.NA);
            }
            // Always false; the outcome is in TestResultObject.
            return result;
        }
        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is validated, and the result set during execution stands.
            if (!ModuleHelper.IsManualMode)
            {
                // At most one capture exists per run, and only the first is checked.
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes the overall result, as it stands after the sub-results were added,
                    // back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.NA)
                {
                    // This is also reached when WPID applied but the test was not selected: no
                    // capture exists and the result is not NA, so it becomes ERROR.
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {

                // The sub-results are added to qITest only along certain paths. With no phase
                // found, only 1 is added; with no SRQ/rpr, only 1 and 2; otherwise all three.
                QITestResult IsFullPowerStateReached = new QITestResult("TD_8_3_27 : Verify Negotiation Phase", 1);
                QITestResult VerifyWPID_hi = new QITestResult("TD_8_3_27 : Verify inserted WPID/hi packet", 2);
                QITestResult VerifyResp_RPSCF_End = new QITestResult("TD_8_3_27 : Verify the Response of WPID/hi packet", 3);

              
                    // A null phase means no negotiation phase held a WPID/hi packet carrying
                    // 0x4F725C.
                    QIPhaseControl objsubtest1Control1 = ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiation_Phase, MsgType.ccrep_end_pwr_transfer_WPID_hi, 0x4F725C, MsgDecodedEnum.ENG_UNITS_WPIDHI_3BYTES, false);
                if (objsubtest1Control1 != null)
                {
                    // This variant reports the found phase as Pass; the WPID/lo variants report
                    // NA.
                    IsFullPowerStateReached.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(IsFullPowerStateReached);
                    QIMsg objccrep = null;
                    // The message right after the SRQ/rpr specific request must be the injected
                    // WPID/hi.
                    QIMsg objSRQrpr = ObjComm.objhelper.GetExpectedQIMessage(objsubtest1Control1.qIMsgs, MsgType.SRQ_rpr_power_event_CAN, MsgDecodedEnum.ENG_UNITS_INT_NA, 2);
                    if (objSRQrpr != null)
                    {
                        QIMsg objNextccrep = ObjComm.objhelper.GetImmediateQImsg(objsubtest1Control1.qIMsgs, objSRQrpr, true, MsgDecodedEnum.ENG_UNITS_INT_NA);
                        // Any other message type here leaves objccrep null, which later fails
                        // sub-result 3 without searching for a reply.
                        if (objNextccrep != null && objNextccrep.msgType == MsgType.ccrep_end_pwr_transfer_WPID_hi)
                        {
                            objccrep = objNextccrep;

                            // If either lookup yields null, the ParamValue reads below throw, and
                            // the catch only logs. VerifyWPID_hi would then never be added to
                            // qITest.
                            QIMsgElement ccrepWpid = ObjComm.objhelper.GetQIdecodedElement(objccrep.iMsgElements, MsgDecodedEnum.ENG_UNITS_WPIDHI_3BYTES);
                            QIMsgElement ccrepCrc = ObjComm.objhelper.GetQIdecodedElement(objccrep.iMsgElements, MsgDecodedEnum.CRC_16_BIT);
                            // Data and CRC must both equal the injected bytes, giving 0x4F725C and
                            // 0xD5D3.
                            if (ccrepWpid.ParamValue == 0x4F725C & ccrepCrc.ParamValue == 0xD5D3)
                            {
                                // Reached when 0x4F, 0x72 and 0x5C decode as 0x4F725C and 0xD5,
                                // 0xD3 decode as 0xD5D3. The non-short-circuit & still evaluates
                                // both comparisons.
                                VerifyWPID_hi.UpdateTestResult(TestResult.PASS);
                                VerifyWPID_hi.UpdateTestDesc("Tester sent WPID/hi data packet is 0x" + (ccrepWpid.ParamValue).ToString("X") + " observed at " + ModuleHelper.FormatTime(objccrep.dStartTime, Units.MS));
                                VerifyWPID_hi.UpdateTestDesc("Tester sent WPID/hi packet With CRC value 0x" + (ccrepCrc.ParamValue).ToString("X"));

                            }
                            else
                            {
                                // The observed data and CRC are still written out on failure, so
                                // the report shows which value differed.
                                VerifyWPID_hi.UpdateTestResult(TestResult.FAIL);
                                VerifyWPID_hi.UpdateTestDesc("Tester sent WPID/hi data packet is 0x" + (ccrepWpid.ParamValue).ToString("X") + " observed at " + ModuleHelper.FormatTime(objccrep.dStartTime, Units.MS));
                                VerifyWPID_hi.UpdateTestDesc("Tester sent WPID/hi packet With CRC value 0x" + (ccrepCrc.ParamValue).ToString("X"));
                            }
                            // Ties the sub-result to the packet's global index and timing, whether
                            // the comparison passed or failed.
                            ModuleHelper.Map_TestResult_Index_Timing(VerifyWPID_hi, objccrep.GlobalPktIndex, objccrep.dStartTime, objccrep.dStopTime);
                            // Added on both the pass and fail paths, because adjacency to SRQ/rpr
                            // already held.
                            VerifyWPID_hi.UpdateTestDesc("WPID_hi is sent next immediate to SRQ/rpr packet");
                        }
                        else
                        {
                            // Covers both a missing next message and a message of another type.
                            // Only the second case gets the extra description naming the type.
                            VerifyWPID_hi.UpdateTestResult(TestResult.FAIL);
                            VerifyWPID_hi.UpdateTestDesc("WPID/hi is not sent next immediate to SRQ/rpr packet");
                            if (objNextccrep != null)
                                VerifyWPID_hi.UpdateTestDesc("Tester sent " + objNextccrep.msgType.ToString() + " as next immediate to SRQ/rpr packet");
                        }

                        qITest.AddTest(VerifyWPID_hi);

                        // A reply is looked up only when WPID/hi directly followed SRQ/rpr.
                        if (objccrep != null)
                        {
                            // The reply is searched in the whole capture, not just the negotiation
                            // phase messages used above.
                            QIMsg objccresp = ObjComm.objhelper.GetQImessageResponse(qIvalidationhelper.qIMsgs, objccrep, MsgDecodedEnum.NA);
                            if (objccresp != null)
                            {
                                // Only ACK passes. Undefined, reply or not-applicable warn, and
                                // other types leave the result unset.
                                if (objccresp.msgType == MsgType.ACK_ccrsp)
                                    VerifyResp_RPSCF_End.UpdateTestResult(TestResult.PASS);
                                else if (objccresp.msgType == MsgType.Undefined || objccresp.msgType == MsgType.ccrsp_rply || objccresp.msgType == MsgType.ccrsp_na)
                                    VerifyResp_RPSCF_End.UpdateTestResult(TestResult.WARN);
                                // The reply type is recorded for every response, including types
                                // that leave the result unset.
                                VerifyResp_RPSCF_End.UpdateTestDesc("Response for WPID/hi packet is " + objccresp.msgType.ToString());
                                ModuleHelper.Map_TestResult_Index_Timing(VerifyResp_RPSCF_End, objccresp.GlobalPktIndex, objccresp.dStartTime, objccresp.dStopTime);
                            }
                            else
                            {
                                // A packet that was found with no reply at all fails outright,
                                // unlike the WARN cases above.
                                VerifyResp_RPSCF_End.UpdateTestResult(TestResult.FAIL);
                                VerifyResp_RPSCF_End.UpdateTestDesc("No response was generated for WPID/hi packet, verify the setup and rerun");
                            }
                        }
                        else
                        {
                            VerifyResp_RPSCF_End.UpdateTestDesc("Tester unable to send WPID/hi packet ,Verify the setup and rerun");
                            VerifyResp_RPSCF_End.UpdateTestResult(TestResult.FAIL);
                        }
                        qITest.AddTest(VerifyResp_RPSCF_End);
                    }
                    else
                    {
                        // Without SRQ/rpr, sub-result 3 is never created in the report, and only 1
                        // and 2 appear.
                        VerifyWPID_hi.UpdateTestDesc("Tester unable to send Specific request packet,Verify the set up and rerun");
                        VerifyWPID_hi.UpdateTestResult(TestResult.FAIL);
                        qITest.AddTest(VerifyWPID_hi);
                    }
                }
                else
                {
                    // Only sub-result 1 is reported here, as a failure.
                    IsFullPowerStateReached.UpdateTestDesc("Could not find expected WPID/hi packet");
                    IsFullPowerStateReached.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(IsFullPowerStateReached);
                }
            }

            catch (Exception ex)
            {
                // Exceptions are only logged; sub-results added before the failure remain.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> ValidateTest()" + ex);
            }
            // result is never reassigned in this method, so the caller always receives false.
            return result;
        }

        /// <summary>
        /// Names the WPID/hi packet that waitforvalidMsgs waits for and its operator prompts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // ExecuteTestcase passes the object built here to waitforvalidMsgs, which watches the
            // capture for this packet type.
            List<StatusMessageElement> msgList = new List<StatusMessageElement>();
            // The type must be the same WPID/hi type that ValidateTest searches for, or the wait
            // and the validation look for different packets.
            StatusMessageElement Msg1 = new StatusMessageElement(MsgType.ccrep_end_pwr_transfer_WPID_hi );
            Msg1.strReceivedExpData = "Tester sent WPID/hi data packet.";
            Msg1.strNotreceivedExpData = "Tester yet to send WPID/hi data packet, please adjust the coil!";
            msgList.Add(Msg1);

            return new StatusMessage(msgList, 1);
        }
    }
}
