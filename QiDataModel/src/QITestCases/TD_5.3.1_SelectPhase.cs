/*
 * Runs one wireless-power selection-phase compliance check against a BSUT on a P9035 coil, then
 * grades the captured traffic. ExecuteTestcase starts the tester service and drives the setup
 * interactions. In automatic mode it waits for the status messages built by AddStatusMsgs, and it
 * stores the captured messages in qIvalidationhelpers. ValidateTest later reads only the first
 * stored helper and builds a chain of subtest results: load setup, regulation to 4.2V, three load
 * steps, the End Power Transfer packet, and a count of later returns to power transfer. The shared
 * communication object and the helper list are the state that links the two phases, so
 * ExecuteTestcase must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;


namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test-case object that the framework drives through iTestCase. Both public entry points
    /// return false on every path, so the outcome is carried by the result objects, not by the
    /// return values.
    /// </summary>
    class TD_5_3_1_Selection_phase : iTestCase
    {
        /// <summary>
        /// Tester communication object taken from GetTesterCommCfgObject(false) in the constructor.
        /// The execute phase and the validate phase both use this same instance.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Details supplied by the caller: the test id passed to Start_Service and Stop_Service,
        /// the enum used as the message-box title, and the result object whose first TestList entry
        /// collects every subtest.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Capture store. ExecuteTestcase appends one helper per run and ValidateTest reads only
        /// index 0, so a second run without clearing the list leaves the first capture in use.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public TestCaseDetails testCase { get => testObj; set => testObj = value; }

        public TD_5_3_1_Selection_phase()
        {
            // The helper list starts empty, so ValidateTest adds no subtests until an automatic or
            // manual run has stored a capture.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public QI_TesterCommCfg ObjComm { get => m_ObjComm; set => m_ObjComm = value; }

        public bool ExecuteTestcase()
        {
            bool _functionReturnValue = false;
            // The service is started before any check, and Stop_Service below closes it whether or
            // not the test body ran, unless an exception escapes first.
            ObjComm.Start_Service(testObj.TestId, null, false, 95);

            // The body runs only when the result object has at least one entry and the first entry
            // is marked selected; otherwise the method just starts and stops the service.
            if (testCase.TestResultObject.TestList.Count > 0)
            {
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    string strMsg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase more than 3 times," + Environment.NewLine + "Update FAIL if enters more than 3 times else PASS";
                    // The three setup interactions run in this order, and only the return value of
                    // the final UserInteraction step gates the capture and grading path.
                    ObjComm.StartTestCase(5, 1, CoilType.P9035, false, true);
                    ObjComm.Pol_UserInteractions(TestAction.ConfigureBSUTposition, CoilType.P9035, true);
                    ObjComm.Pol_UserInteractions(TestAction.BSUTloadInteractions, CoilType.P9035, true);
                    if (ObjComm.Pol_UserInteractions(TestAction.UserInteraction, CoilType.P9035, true))
                    {
                        // Manual mode shows the operator instruction and records a fixed pass
                        // description instead of waiting on tester traffic. ValidateTest() later
                        // does nothing in manual mode, so this entry is the recorded result.
                        if (ModuleHelper.IsManualMode)
                        {
                            AppFrameWork.FWAppObj.FWHost.ShowMessage(strMsg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                            QITestResult manualResult = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                            manualResult.UpdateTestResult(manualResult.TestResult);
                            manualResult.UpdateTestDesc("BSUT entered into Power Transfer phase.", -1);
                            testCase.TestResultObject.TestList[0].AddTest(manualResult);
                        }
                        else
                            ObjComm.waitforvalidMsgs(600, ObjComm.QITimingParameters._15_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                        // When the module is set to skip, the first entry is marked SKIPPED;
                        // ValidateTest() then resets it to PENDING instead of grading it.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.TestList[0].UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.TestList[0].UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // Messages are captured whether the run was manual or automatic. They are
                        // tagged Test_2 on P9035 and become index 0, which the detailed validation
                        // reads.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_2, CoilType.P9035));
                    }
                }
            }
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return _functionReturnValue;
        }

        /// <summary>
        /// Exposed list of captures; replacing it through the setter also replaces what
        /// ValidateTest reads.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers { get => _qivalidation; set => _qivalidation = value; }

        /// <summary>
        /// Top-level grading. In manual mode it returns without changes; otherwise it either resets
        /// a skipped entry or grades the first entry and copies that entry's result up to the whole
        /// result object.
        /// </summary>
        public bool ValidateTest()
        {

            bool _functionReturnValue = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (testCase.TestResultObject.TestList[0].TestResult == TestResult.SKIPPED)
                {
                    testCase.TestResultObject.TestList[0].TestResult = TestResult.PENDING;
                }
                else
                {
                    // Subtests are appended to the first TestList entry; its TestResult is then
                    // read back, so the aggregation inside QITestResult decides the overall
                    // outcome.
                    ValidateTest(testCase.TestResultObject.TestList[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestList[0].TestResult);
                }
            }
            return _functionReturnValue;
        }

        /// <summary>
        /// Builds up to seven subtests from the capture at index 0 and appends them to qITest in
        /// order. An exception is logged, and the subtests added before it are kept.
        /// </summary>
        public bool ValidateTest(QITestResult qITest)
        {
            bool _functionReturnValue = false;
            try
            {

                if (qIvalidationhelpers.Count > 0)
                {
                    /*******************************************************/
                    QITestResult subtest1 = new QITestResult("5.3.1.4(1):Configure_BSUT_to_draw_2.5W_Power ", 1);
                    QIMsg ceMsg = null;
                    // Subtest 1 passes if the firmware assertions contain a BSUTloadInteractions
                    // entry; either way the chain continues.
                    if (m_ObjComm.objhelper.GetFWAssertionMsg(qIvalidationhelpers[0].FWassersionMsgs, TestAction.BSUTloadInteractions) != null)
                    {
                        subtest1.UpdateTestResult(TestResult.PASS);
                        subtest1.UpdateTestDesc("BSUT set to draw power from 2.5W USB power Supply.", -1);
                    }
                    else
                    {
                        subtest1.UpdateTestResult(TestResult.FAIL);
                        subtest1.UpdateTestDesc("BSUT could not set to draw power from 2.5W USB power Supply.verify setup and re-run.", -1);
                    }
                    qITest.AddTest(subtest1);
                    /*******************************************************/
                    QITestResult subtest2 = new QITestResult("5.3.1.4(2): Establish_Communication_with_BSUT_and_Regulate_Vr(4.2V)", 2);
                    // Subtest 2 checks the power transfer control for a 4.2V regulation target. If
                    // it fails, only subtest 2 is added (see the else at the end) and subtests 3
                    // to 7 are not produced.
                    if (m_ObjComm.objhelper.ValidateBSUT_PTC(subtest2, qIvalidationhelpers[0].QIPhaseControl, 4.2, 2))
                    {
                        qITest.AddTest(subtest2);
                        QITestResult subtest3 = new QITestResult("5.3.1.4(3): Set_TPR_to_16ohms_Load", 3);
                        // Each load step first finds the assertion for the given resistance at an
                        // increasing step. It then looks for a control-error message after that
                        // assertion's index whose value is -1, 0 or 1.
                        AssersionMsg tprmsg = m_ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 16, EloadMode.Increased_Load_Step, -1);
                        if (tprmsg != null)
                        {
                            ceMsg = m_ObjComm.objhelper.GetCEMsgwithExpectedValues(qIvalidationhelpers[0].allmgs, tprmsg.iMsgInd, new List<int> { -1, 0, 1 });
                            if (ceMsg != null)
                            {
                                // Peak current and voltage are averaged from real-time data at 5
                                // past the control-error stop time. Their product is only
                                // reported: for example 0.5 × 10 prints "5" with the "#0.##"
                                // format.
                                double dMeasIpeak = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QITypes.tRTdataTypes.RecIpk, ceMsg.dStopTime + 5, 1);
                                double dMeasVpeak = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QITypes.tRTdataTypes.RecVpk, ceMsg.dStopTime + 5, 1);
                                // Both sides of this branch give PASS; the 0.2 current threshold
                                // only decides whether the measured power is added to the
                                // description.
                                if (dMeasIpeak > 0.2)
                                {
                                    subtest3.UpdateTestResult(TestResult.PASS);
                                    subtest3.UpdateTestDesc("TPR_1 Switched its load to 16ohms. Measured power is :" + (dMeasIpeak * dMeasVpeak).ToString("#0.##") + "w", -1);
                                }
                                else { subtest3.UpdateTestResult(TestResult.PASS); }
                            }
                            else
                            {
                                subtest3.UpdateTestResult(TestResult.FAIL);
                                subtest3.UpdateTestDesc("Tester not received expected Voltage, Control Error value is neither 0 nor 1.", -1);
                            }
                        }
                        else
                        {
                            // A missing 16-ohm load assertion gives INFO rather than FAIL, and the
                            // chain continues to the next load step.
                            subtest3.UpdateTestResult(TestResult.INFO);
                            subtest3.UpdateTestDesc("TPR_1 could not switched its load to 16ohms.verify setup and re-run.", -1);
                        }
                        qITest.AddTest(subtest3);

                        QITestResult subtest4 = new QITestResult("5.3.1.4(4): Set_TPR_to 8ohms_Load", 4);
                        // Same pattern as the 16-ohm step, with 8 ohms and a 0.4 current threshold
                        // for reporting the power.
                        AssersionMsg tprmsg2 = m_ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 8, EloadMode.Increased_Load_Step, -1);
                        if (tprmsg2 != null)
                        {
                            ceMsg = m_ObjComm.objhelper.GetCEMsgwithExpectedValues(qIvalidationhelpers[0].allmgs, tprmsg2.iMsgInd, new List<int> { -1, 0, 1 });
                            if (ceMsg != null)
                            {
                                double dMeasIpeak = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QITypes.tRTdataTypes.RecIpk, ceMsg.dStopTime + 5, 1);
                                double dMeasVpeak = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QITypes.tRTdataTypes.RecVpk, ceMsg.dStopTime + 5, 1);
                                // As in the 16-ohm step, the result is PASS either way; the
                                // threshold only controls whether the power text is added.
                                if (dMeasIpeak > 0.4)
                                {
                                    subtest4.UpdateTestResult(TestResult.PASS);
                                    subtest4.UpdateTestDesc("TPR_1 Switched its load to 8ohms. Measured power is :" + (dMeasIpeak * dMeasVpeak).ToString("#0.##") + "w", -1);
                                }
                                else { subtest4.UpdateTestResult(TestResult.PASS); }
                            }
                            else
                            {
                                subtest4.UpdateTestResult(TestResult.FAIL);
                                subtest4.UpdateTestDesc("Tester not received expected Voltage, Control Error value is neither 0 nor 1.", -1);
                            }
                        }
                        else
                        {
                            subtest4.UpdateTestResult(TestResult.INFO);
                            subtest4.UpdateTestDesc("TPR_1 could not switched its load to 8ohms.verify setup and re-run.", -1);
                        }
                        qITest.AddTest(subtest4);

                        QITestResult subtest5 = new QITestResult("5.3.1.4(5): Set_TPR_to_3.5ohms_Load", 4);
                        // Third load step at 3.5 ohms with a 0.9 current threshold. The "###.###"
                        // format drops a leading zero, so a product of 0.5 prints ".5".
                        AssersionMsg tprmsg3 = m_ObjComm.objhelper.GetloadMessage(qIvalidationhelpers[0].FWassersionMsgs, 3.5, EloadMode.Increased_Load_Step, -1);
                        if (tprmsg3 != null)
                        {
                            ceMsg = m_ObjComm.objhelper.GetCEMsgwithExpectedValues(qIvalidationhelpers[0].allmgs, tprmsg3.iMsgInd, new List<int> { -1, 0, 1 });
                            if (ceMsg != null)
                            {
                                double dMeasIpeak = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QITypes.tRTdataTypes.RecIpk, ceMsg.dStopTime + 5, 1);
                                double dMeasVpeak = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)QITypes.tRTdataTypes.RecVpk, ceMsg.dStopTime + 5, 1);
                                if (dMeasIpeak > 0.9)
                                {
                                    subtest5.UpdateTestResult(TestResult.PASS);
                                    subtest5.UpdateTestDesc("TPR_1 Switched its load to 3ohms. Measured power is :" + (dMeasIpeak * dMeasVpeak).ToString("###.###") + "w", -1);
                                }
                                else { subtest5.UpdateTestResult(TestResult.PASS); }
                            }
                            else
                            {
                                subtest5.UpdateTestResult(TestResult.FAIL);
                                subtest5.UpdateTestDesc("Tester not received expected Voltage, Control Error value is neither 0 nor 1.", -1);
                            }
                        }
                        else
                        {
                            subtest5.UpdateTestResult(TestResult.INFO);
                            subtest5.UpdateTestDesc("TPR_1 could not switched its load to 3.5ohms.verify setup and re-run.", -1);
                        }
                        qITest.AddTest(subtest5);

                        /*******************************************************/
                        QITestResult subtest6 = new QITestResult("5.3.1.4(6): Verify_End_Power_Transfer_Packet", 5);
                        // Searches the decoded messages for an End Power Transfer packet of the
                        // EndofpowrOption2 category; this message also marks where the re-entry
                        // count in subtest 7 begins.
                        QIMsg endptMsg = m_ObjComm.objhelper.GetQImessage(qIvalidationhelpers[0].qIMsgs, true, MsgType.EndPowerTransfer, MsgCategory.EndofpowrOption2, 0, 0);
                        if (endptMsg != null)
                        {
                            QIMsgElement endptMag = m_ObjComm.objhelper.GetQIdecodedElement(endptMsg.iMsgElements, MsgDecodedEnum.eEndPowertrasfer);
                            // The decoded end-reason parameter must equal 8, the 0x08 value named
                            // in the INFO text; any other value, or a missing element, gives INFO,
                            // and the chain still continues.
                            if (endptMag != null && endptMag.ParamValue == 8)
                            {
                                subtest6.UpdateTestResult(TestResult.PASS);
                                subtest6.UpdateTestDesc("TPR_1 sent End Power transfer packet.", -1);
                            }
                            else
                            {
                                subtest6.UpdateTestResult(TestResult.INFO);
                                subtest6.UpdateTestDesc("TPR_1 Could not set 0x08(No Response) on End Power transfer packet.", -1);
                            }
                        }
                        else
                        {
                            subtest6.UpdateTestResult(TestResult.INFO);
                            subtest6.UpdateTestDesc("TPR_1 could not send End Power transfer packet.verify setup and re-run.", -1);
                            qITest.AddTest(subtest6);
                            // With no End Power Transfer packet there is no start point for the
                            // count, so the method records INFO for subtest 6 and returns before
                            // subtest 7.
                            return false;
                        }
                        qITest.AddTest(subtest6);

                        /*******************************************************/
                        List<QIMsg> allmgs = qIvalidationhelpers[0].qIMsgs.GetRange(endptMsg.iSubtestmsgind + 1, qIvalidationhelpers[0].qIMsgs.Count - (endptMsg.iSubtestmsgind + 1));
                        QIMsg reenegotiate = null;
                        // The first Control Error after the end packet shows that the transmitter
                        // went back into power transfer; if there is none, subtest 7 passes
                        // outright.
                        for (int i = 0; i < allmgs.Count; i++)
                        {
                            if (allmgs[i].msgType == MsgType.ControlError)
                            {
                                reenegotiate = allmgs[i];
                                break;
                            }
                        }
                        QITestResult subtest7 = new QITestResult("5.3.1.4(7): Verify Power transmitter refrain entering Power transfer Phase", 5);
                        if (reenegotiate != null)
                        {
                            int itxcount = 1; //First time entered in Power transfer phase is not account
                            // Each later End Power Transfer adds one to a count that starts at 1.
                            // For example, two more end packets give 3, which passes, and three
                            // give 4, which fails against the limit of 3.
                            for (int i = 0; i < allmgs.Count; i++)
                            {
                                if (allmgs[i].msgType == MsgType.EndPowerTransfer) itxcount++;
                            }
                            if (itxcount > 3)
                            {
                                subtest7.UpdateTestResult(TestResult.FAIL);
                                subtest7.UpdateTestDesc("TPR_1 entered into Power transfer Phase for " + itxcount.ToString("##") + " times", -1);
                            }
                            else
                            {
                                subtest7.UpdateTestResult(TestResult.PASS);
                                subtest7.UpdateTestDesc("TPR_1 entered into Power transfer Phase for " + itxcount.ToString("##") + " times", -1);
                            }
                            qITest.AddTest(subtest7);
                        }
                        else
                        {
                            subtest7.UpdateTestResult(TestResult.PASS);
                            subtest7.UpdateTestDesc("Power transmitter refrained entering Power transfer Phase", -1);
                            qITest.AddTest(subtest7);
                        }
                    }
                    else qITest.AddTest(subtest2);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged with the class and method name, and the method returns
                // false like every other path.
                AppFrameWork.FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "TD_5_3_1_Selection_phase -> ValidateTest() " + ex?.ToString());
            }
            return _functionReturnValue;
        }

        /// <summary>
        /// Builds the ordered set of tester messages that the automatic wait in ExecuteTestcase
        /// watches for: a Control Error, load assertions at 16, 8 and 3.5 ohms, and End Power
        /// Transfer. The integer arguments and the 7 passed to StatusMessage are kept as given.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StatusMsgs = new List<StatusMessageElement>();
            // Only the Control Error and End Power Transfer entries set a not-received text; those
            // two are built with false as the second argument, while the three load assertions use
            // true.
            StatusMessageElement SME1 = new StatusMessageElement(MsgType.ControlError, false, 2);
            SME1.strReceivedExpData = "Tester establishes Communication with BSUT.";
            SME1.strNotreceivedExpData = "Tester yet to establishes Communication with BSUT, please adjust the coil!";
            StatusMsgs.Add(SME1);

            StatusMessageElement SME2 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 3);
            SME2.EloadinOhms = 16;
            SME2.strReceivedExpData = "Tester draws Load of 16 ohms.";
            StatusMsgs.Add(SME2);

            StatusMessageElement SME3 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 4);
            SME3.EloadinOhms = 8;
            SME3.strReceivedExpData = "Tester draws Load of 8 ohms.";
            StatusMsgs.Add(SME3);

            StatusMessageElement SME4 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 4);
            SME4.EloadinOhms = 3.5;
            SME4.strReceivedExpData = "Tester draws Load of 3.5 ohms.";
            StatusMsgs.Add(SME4);
            StatusMessageElement SME5 = new StatusMessageElement(MsgType.EndPowerTransfer, false, 7);
            // The operator text tells them to leave TPR#1A on the BSUT for at least ten minutes
            // after the end packet; ValidateTest counts End Power Transfer packets captured after
            // that packet to grade subtest 7.
            SME5.strReceivedExpData = "Tester Sent End of power message, Do not remove TPR#1A from BSUT atleast 10mins.";
            SME5.strNotreceivedExpData = "Tester yet to send End of power message!";
            StatusMsgs.Add(SME5);
            return new StatusMessage(StatusMsgs, 7);
        }
    }
}
