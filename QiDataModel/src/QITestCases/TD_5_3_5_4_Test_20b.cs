/*
 * Runs one compliance test case in two stages that must be called in order. ExecuteTestcase starts
 * the tester service and drives a run with the EPP reflect coil. It then waits for the power
 * transfer phase, either by showing a message in manual mode or by polling for the status criteria
 * from AddStatusMsgs20b, and appends the captured messages to qIvalidationhelpers. ValidateTest
 * reads only the first stored capture and passes it to ValidateSubtest2. That method finds a
 * control error packet of value -60, checks the ping and communication packets before it, and
 * tests the rectified voltage after it against limits, adding sub-results to TestResultObject
 * while every boolean return stays false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using System.Threading;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Exposes its state through the iTestCase properties so the caller can set testCase before
    /// ExecuteTestcase and read the results after ValidateTest.
    /// </summary>
    public class TD_5_3_5_4_Test_20b : iTestCase
    {
        /// <summary>
        /// Tester communication object used for every service, coil and helper call in this class.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry per ExecuteTestcase run; ValidateTest uses index 0 only.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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
        public TD_5_3_5_4_Test_20b()
        {
            // Obtains the communication configuration at construction, so ObjComm is ready before
            // the caller assigns testCase.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts empty, so calling ValidateTest before any selected run takes the ERR branch.
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool flag = false;
            // Started for every call, even when the test is not selected, and paired with
            // Stop_Service at the end of the method.
            ObjComm.Start_Service(testObj.TestId,null,false,95);
            CoilType reflectcoil = CoilType.EPP; //using to EPP for both A11 and Ax coils in order to apply 8 mohm resistance
            ComplianceSubtestEnum sTest = ComplianceSubtestEnum.NONE;
            // An unselected test captures nothing, so a later ValidateTest finds the list empty
            // and reports ERR.
            if (testCase.TestResultObject.m_IsSelected)
            {
                string strUserMessage = "Monitor Picoscope application and measure from Control Error Value -60 to next Control Error packet .," + Environment.NewLine + "Update Measured values.";
                ObjComm.StartTestCase(24, 2, reflectcoil, false, true, true);
                // Starts on the test coil, then after the 500 wait stops on the reflect coil; the
                // order of the two calls is kept as written.
                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.TestCoil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP, reflectcoil, true, true);
                // Manual mode relies on the operator closing the message box. Automated mode waits
                // up to the five-minute delay for the criteria built by AddStatusMsgs20b.
                if (ModuleHelper.IsManualMode) FWAppObj.FWHost.ShowMessage(strUserMessage, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                else ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs20b());
                // A skipped run is still stored below, and ValidateTest turns its SKIPPED result
                // into INCONCLUSIVE rather than validating it.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",(int)DebugModeType.NONE);
                }
                // Saved with ComplianceSubtestEnum.NONE and the same reflect coil used to start
                // the run.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,reflectcoil)); //to store the messages
            }
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return flag;
        }
        /// <summary>
        /// Returns false on every path; the outcome is carried by TestResultObject. Exceptions are
        /// logged and mark the result as ERR, keeping the sub-results added up to that point.
        /// </summary>
        public bool ValidateTest()
        {
            bool flag = false;

            try
            {
                // An empty list means ExecuteTestcase did not capture for this test, for example
                // because it was not selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult generalTestobj = testCase.TestResultObject;
                    if (generalTestobj.TestResult == TestResult.SKIPPED) generalTestobj.TestResult = TestResult.INCONCLUSIVE;
                    else  ValidateSubtest2(generalTestobj, qIvalidationhelpers[0]);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.ERR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run",(int)DebugModeType.RUNTIME);
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.AllErrors, testCase.TestId + " -> ValidateTest()" + e); //this is critical error
                testCase.TestResultObject.UpdateTestResult(TestResult.ERR);
            }
            return flag;
        }
        public bool ValidateSubtest2(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool flag = false;
            // All twelve sub-results are created up front, but each is added to testobj only when
            // the checks reach it. A failure early on therefore leaves the later entries out of
            // the report rather than marking them.
            QITestResult gtres_1 = new QITestResult("TD 5_3_5_4_#20(b)(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult gtres_2_b = new QITestResult("TD 5_3_5_4_#20(b)(1.b) : Verify Signal strength packet", 2);
            QITestResult gtres_3_c = new QITestResult("TD 5_3_5_4_#20(b)(1.c) : Verify Identification packet", 3);
            QITestResult gtres_4_d = new QITestResult("TD 5_3_5_4_#20(b)(1.d) : Verify Power control hold off Packet", 4);
            QITestResult gtres_5_e = new QITestResult("TD 5_3_5_4_#20(b)(1.e) : Verify Configuration Packet", 5);
            QITestResult gtres_6_f = new QITestResult("TD 5_3_5_4_#20(b)(1.f) : Verify Tstart = 15ms", 6);
            QITestResult gtres_7_3 = new QITestResult("TD 5_3_5_4_#20(b)(3) : Measure rectified voltage V1", 7);
            QITestResult gtres_8_4 = new QITestResult("TD 5_3_5_4_#20(b)(3) : Measure rectified voltage V2", 8);
            QITestResult gtres_9_5 = new QITestResult("TD 5_3_5_4_#20(b)(3) : Measure rectified voltage V3", 9);
            QITestResult gtres_10_7 = new QITestResult("TD 5_3_5_4_#20(b)(3) : Measure rectified voltage Vmin", 10);
            QITestResult gtres_11_8 = new QITestResult("TD 5_3_5_4_#20(b)(3) : Measure rectified voltage Vmax", 11);
            QITestResult gtres_12_9 = new QITestResult("TD 5_3_5_4_#20(b)(3) : Verify CE -60 packet", 12);

            //step-1: get the expected control error message in power transfer phase and check for previous signal strength packet
            QIMsg calc_out = null;
            QIMsg calc_idtpkt = null;
            QIMsg calc_configpkt = null;
            QIMsg calc_hldofpkt = null;

            // Looks for a power transfer phase that holds a control error with value -60. With no
            // such phase, only gtres_1 is reported, as ERR.
            QIPhaseControl QI_PTC = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(
                QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, -60, MsgDecodedEnum.CTRL_ERR_CONTROL_ERROR_VALUE, false);
            if (QI_PTC != null)
            {
                // The ping phase just before that power transfer phase supplies the first signal
                // strength packet, and its index anchors the communications phase search below.
                QIPhaseControl prevQi_sstphase = m_ObjComm.objhelper.GetPreviousQIPhase(
                    QipktData.QIPhaseControl, Phase_Type.PING_LOAD_PPB_PHASE, QI_PTC.index);
                calc_out = m_ObjComm.objhelper.GetExpectedPacketfromPhase(
                     prevQi_sstphase, MsgType.SignalStrength, 1);
                // The helper fills gtres_1 itself from the 7 and 2 arguments. When it returns
                // false, gtres_1 is the only sub-result added.
                if (m_ObjComm.objhelper.ValidateBSUT_PTC(gtres_1, QipktData.QIPhaseControl, 7, 2, false))
                {
                    testobj.AddTest(gtres_1);
                    if (calc_out != null) gtres_2_b.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        gtres_2_b.UpdateTestResult(TestResult.ERR);
                        gtres_2_b.UpdateTestDesc("Tester Could not sent Signal Strength message, verify setup and re-run.",
                        (int)DebugModeType.RUNTIME);
                    }
                    testobj.AddTest(gtres_2_b);
                    // Takes the communications phase that follows the ping phase found above.
                    QIPhaseControl qiCommunicatePhase = m_ObjComm.objhelper.GetExpectedQIphase(
                        QipktData.QIPhaseControl, Phase_Type.QI_COMMUNICATIONS, prevQi_sstphase.index, 0, MsgType.ANY_MSG);
                    List<MsgType> dlist = new List<MsgType>();
                    dlist.Add(MsgType.Identification); dlist.Add(MsgType.PowerControlHoldOff); dlist.Add(MsgType.Configuration);
                    // gtres_6_f is always added after this call. The three packet results are
                    // added only when the call returns true, so a timing failure hides them.
                    if (m_ObjComm.objhelper.ValidateIdentificationAndConfigurationPhase(
                           gtres_6_f, qiCommunicatePhase, dlist, 15, false, 0.25))
                    {
                        calc_idtpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiCommunicatePhase, MsgType.Identification, 1);
                        calc_configpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiCommunicatePhase, MsgType.Configuration, 1);
                        calc_hldofpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiCommunicatePhase, MsgType.PowerControlHoldOff, 1);
                        // The numeric arguments are the expected field values passed to each
                        // helper; this file does not interpret them.
                        m_ObjComm.objhelper.VerifyIdentificationPacket(gtres_3_c, calc_idtpkt, 0, -1, -1, 0);
                        m_ObjComm.objhelper.VerifyConfigurationPacket(gtres_5_e, calc_configpkt, 1, -1, -1, -1, -1, -1, -1, -1);
                        m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(gtres_4_d, calc_hldofpkt, 100);
                        testobj.AddTest(gtres_3_c);
                        testobj.AddTest(gtres_4_d);
                        testobj.AddTest(gtres_5_e);
                    }
                    testobj.AddTest(gtres_6_f);

                    // The loop searches for a -60 control error that has a control error of value
                    // 0 on each side. The first such packet wins and stops the search, and the
                    // bound of Count - 1 keeps qIMsgs[i + 1] in range.
                    QIMsg nextCtrlerr = null;
                    QIMsg currctrerr = null;
                    for (int i = 0; i < QI_PTC.qIMsgs.Count - 1; i++)
                    {
                        if (QI_PTC.qIMsgs[i].msgType == MsgType.ControlError)
                        {
                            QIMsgElement cterr = m_ObjComm.objhelper.GetQIdecodedElement(QI_PTC.qIMsgs[i].iMsgElements, MsgDecodedEnum.CTRL_ERR_CONTROL_ERROR_VALUE);
                            if (cterr != null && cterr.ParamValue == -60)
                            {
                                QIMsg prevCtrlerr = m_ObjComm.objhelper.GetPrevQImessage(QI_PTC.qIMsgs, false, MsgType.ControlError, MsgCategory.TESTER, 0, QI_PTC.qIMsgs[i].iMsgInd);
                                QIMsg nexttpkt = m_ObjComm.objhelper.GetImmediateQImsg(QI_PTC.qIMsgs, QI_PTC.qIMsgs[i], false, MsgDecodedEnum.GENERIC_MSG_T_PING);
                                // A -60 packet directly followed by a received power packet is
                                // passed over. That packet type is matched either by its enum
                                // value or by two raw numeric message type values.
                                if ((nexttpkt.msgType == MsgType.RECEIVED_POWER_PKT_8BIT) || ((int)nexttpkt.msgType == 64516) ||
                                    (nexttpkt.msgType == MsgType.ReceivedPower) || ((int)nexttpkt.msgType == 64561))
                                    continue;
                                // The following control error is searched from the index of the
                                // message after the -60 packet, so the -60 packet itself cannot
                                // match.
                                QIMsg followingCtrlerr = m_ObjComm.objhelper.GetNextQImessage(QI_PTC.qIMsgs, false, MsgType.ControlError, MsgCategory.TESTER, 0, QI_PTC.qIMsgs[i + 1].iMsgInd);
                                if (prevCtrlerr != null && followingCtrlerr != null)
                                {
                                    if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(prevCtrlerr, 0)
                                        && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(followingCtrlerr, 0))
                                    {
                                        nextCtrlerr = followingCtrlerr;
                                        currctrerr = QI_PTC.qIMsgs[i];
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // All measurements are offsets in seconds from the stop time of the -60
                    // packet: V1 at +0.05, V2 at +0.123 and V3 at +0.223. Each is read with
                    // channel argument 2 and a 0.002 span.
                    if (currctrerr != null)
                    {
                        double Vmin = 0, Vmax = 0;
                        double VminTime = currctrerr.dStopTime;
                        double VmaxTime = currctrerr.dStopTime;
                        double Vavg_t0 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, currctrerr.dStopTime + 0.05, 0.002);
                        double Vequlibrium = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, currctrerr.dStopTime + 0.123, 0.002);
                        double V3 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, currctrerr.dStopTime + 0.223, 0.002);
                        // The min/max scan starts at +0.05 and spans 0.073, so it ends at +0.123,
                        // the V2 point. It fills Vmin, Vmax and the times at which they occur.
                        FWAppObj.FWHost.RTDataManager.GetAverageValue(2, currctrerr.dStopTime + 0.05, 0.073,
                            out Vmin, out Vmax, out VminTime, out VmaxTime, 10);

                        // Marked PASS whenever the bracketed -60 packet was found. The two
                        // descriptions record the voltage at the start of the -60 packet and of
                        // the following control error.
                        gtres_12_9.UpdateTestResult(TestResult.PASS);
                        gtres_12_9.UpdateTestDesc("Control error packet with value -60 is measured at : " + ModuleHelper.FormatTime(currctrerr.dStartTime, Units.Engineering)
                            + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue(2, currctrerr.dStartTime, 0.05), Units.Engineering));
                        gtres_12_9.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(nextCtrlerr.dStartTime, Units.Engineering)
                            + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue(2, nextCtrlerr.dStartTime, 0.05), Units.Engineering));

                        // V1 must lie within 2 percent of 7 V: 7 × 0.02 = 0.14, giving 6.86 to
                        // 7.14.
                        if (Vavg_t0 < 6.86 || Vavg_t0 > 7.14) gtres_7_3.UpdateTestResult(TestResult.FAIL);
                        else gtres_7_3.UpdateTestResult(TestResult.PASS);
                        // V2 uses fixed absolute limits and is not tied to V1.
                        if (Vequlibrium < 5 || Vequlibrium > 6.8) gtres_8_4.UpdateTestResult(TestResult.FAIL);
                        else gtres_8_4.UpdateTestResult(TestResult.PASS);
                        // V3 must lie within 2 percent of V2. For example, V2 = 6.0 gives 5.88 to
                        // 6.12.
                        if (V3 < Vequlibrium - (Vequlibrium * 0.02) || V3 > Vequlibrium + (Vequlibrium * 0.02)) gtres_9_5.UpdateTestResult(TestResult.FAIL);
                        else gtres_9_5.UpdateTestResult(TestResult.PASS);
                        // Vmin may drop below V2 by at most a quarter of the V1 to V2 fall. For
                        // example, V1 = 7.0 and V2 = 6.0 give 5.75 to 6.0.
                        if (Vmin < (Vequlibrium - ((Vavg_t0 - Vequlibrium) / 4)) || Vmin > Vequlibrium) gtres_10_7.UpdateTestResult(TestResult.FAIL);
                        else gtres_10_7.UpdateTestResult(TestResult.PASS);
                        // Vmax must lie between V2 and V1 plus 2 percent. For example, V1 = 7.0
                        // and V2 = 6.0 give 6.0 to 7.14.
                        if (Vmax < Vequlibrium || Vmax > (Vavg_t0 + ((Vavg_t0 * 2) / 100))) gtres_11_8.UpdateTestResult(TestResult.FAIL);
                        else gtres_11_8.UpdateTestResult(TestResult.PASS);

                        // The limits in each description are recomputed with the same formulas as
                        // the checks above. The "##.####" format drops a leading zero, so 0.5
                        // prints as ".5".
                        gtres_7_3.UpdateTestDesc("Measured Rectified Voltage V1 is  " + ModuleHelper.FormatVolt(Vavg_t0, Units.Engineering) + " at " + (currctrerr.dStopTime + 0.05).ToString("##.####") + "S , Limits: [6.86V ~ 7.14V]");
                        gtres_8_4.UpdateTestDesc("Measured Rectified Voltage V2 is  " + ModuleHelper.FormatVolt(Vequlibrium, Units.Engineering) + " at " + (currctrerr.dStopTime + 0.123).ToString("##.####") + "S , Limits: [5.0V ~ 6.8V]");
                        gtres_9_5.UpdateTestDesc("Measured Rectified Voltage V3 is  " + ModuleHelper.FormatVolt(V3, Units.Engineering) + " at " + (currctrerr.dStopTime + 0.223).ToString("##.####") +
                            "S , Limits: [" + (Vequlibrium - (Vequlibrium * 0.02)).ToString("##.####") + "V ~ " + (Vequlibrium + (Vequlibrium * 0.02)).ToString("##.####") + "V]");
                        gtres_10_7.UpdateTestDesc("Measured Rectified Voltage Vmin is " + ModuleHelper.FormatVolt(Vmin, Units.Engineering) + " at " + VminTime.ToString("##.####") +
                            "S , Limits: [" + (Vequlibrium - ((Vavg_t0 - Vequlibrium) / 4)).ToString("##.####") + "V ~ " + Vequlibrium.ToString("##.####") + "V]");
                        gtres_11_8.UpdateTestDesc("Measured Rectified Voltage Vmax is " + ModuleHelper.FormatVolt(Vmax, Units.Engineering) + " at " + VmaxTime.ToString("##.####") +
                            "S , Limits: [" + Vequlibrium.ToString("##.####") + "V ~ " + (Vavg_t0 + ((Vavg_t0 * 2) / 100)).ToString("##.####") + "V]");

                        // Ties each voltage result to the global index of the -60 packet and to
                        // the single instant where its value was taken, using the same time for
                        // start and end.
                        ModuleHelper.Map_TestResult_Index_Timing(gtres_7_3, currctrerr.GlobalPktIndex, currctrerr.dStopTime + 0.05, currctrerr.dStopTime + 0.05);
                        ModuleHelper.Map_TestResult_Index_Timing(gtres_8_4, currctrerr.GlobalPktIndex, currctrerr.dStopTime + 0.123, currctrerr.dStopTime + 0.123);
                        ModuleHelper.Map_TestResult_Index_Timing(gtres_9_5, currctrerr.GlobalPktIndex, currctrerr.dStopTime + 0.223, currctrerr.dStopTime + 0.223);
                        ModuleHelper.Map_TestResult_Index_Timing(gtres_10_7, currctrerr.GlobalPktIndex, VminTime, VminTime);
                        ModuleHelper.Map_TestResult_Index_Timing(gtres_11_8, currctrerr.GlobalPktIndex, VmaxTime, VmaxTime);
                        // The voltage results and gtres_12_9 are added only on this path, in
                        // sub-result order.
                        testobj.AddTest(gtres_7_3);
                        testobj.AddTest(gtres_8_4);
                        testobj.AddTest(gtres_9_5);
                        testobj.AddTest(gtres_10_7);
                        testobj.AddTest(gtres_11_8);
                        testobj.AddTest(gtres_12_9);
                    }
                    else
                    {
                        // Without a bracketed -60 packet, no voltages are measured and only
                        // gtres_12_9 is reported, as ERR.
                        gtres_12_9.UpdateTestResult(TestResult.ERR);
                        gtres_12_9.UpdateTestDesc("Tester could send Control Error Message with Control Error value -60.", (int)DebugModeType.RUNTIME);
                        testobj.AddTest(gtres_12_9);
                    }
                }
                else testobj.AddTest(gtres_1);
            }
            else
            {
                // Reached when no power transfer phase with a -60 control error exists. The signal
                // strength, communication and voltage checks are all skipped.
                gtres_1.UpdateTestResult(TestResult.ERR);
                gtres_1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)DebugModeType.RUNTIME);
                testobj.AddTest(gtres_1);
            }
            return flag;
        }
        /// <summary>
        /// Builds the criteria that waitforvalidMsgs watches for in automated mode: a single
        /// element for a ControlError message, with texts shown when it is or is not received. The
        /// numeric and enum arguments are passed through as given.
        /// </summary>
        public StatusMessage AddStatusMsgs20b()
        {
            #region Monitoring the PTC phases
            List<StatusMessageElement> QiMessages = new List<StatusMessageElement>();
            StatusMessageElement element1 = new StatusMessageElement(MsgType.ControlError, false, 3, MsgDecodedEnum.GENERIC_MSG_T_PING);
            element1.strReceivedExpData = "Tester entered Power Transfer Phase";
            element1.strNotreceivedExpData = "Tester yet to enter Power Transfer Phase, please adjust the coil !";
            QiMessages.Add(element1);

            return new StatusMessage(QiMessages, 4);
            #endregion
        }

    }
}
