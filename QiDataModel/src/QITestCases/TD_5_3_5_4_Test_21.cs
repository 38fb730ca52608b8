/*
 * Runs compliance test #21 in two calls that share the stored message list. ExecuteTestcase starts
 * the tester service and puts the tester into power transfer by starting on the test coil and then
 * stopping on the EPP reflect coil. It then waits, for the operator in manual mode or for a
 * Control Error in automatic mode, and saves the captured messages as one helper. ValidateTest
 * reads that helper and, unless the test was skipped, ValidateSubtest3 finds the +60 Control Error
 * phase, checks 7 V regulation and the Power Control Hold-off packet, and times the rectified
 * voltage on channel 2 to 7.2 V. ExecuteTestcase must run before ValidateTest, because the helper
 * it stores is the only input validation reads.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using System.Windows.Forms;
using System.Threading;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Compliance test #21: finds a +60 Control Error bracketed by Control Errors of 0 and measures
    /// the time from its stop bit until the rectified voltage crosses 7.2 V.
    /// </summary>
    public class TD_5_3_5_4_Test_21 : iTestCase
    {
        /// <summary>
        /// Shared tester connection, set in the constructor by GetTesterCommCfgObject(false); its
        /// objhelper does every phase and packet search during validation.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Its TestResultObject receives the overall result and all sub-results, and its TestId
        /// names the service that ExecuteTestcase starts and stops.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds at most one helper per run and ValidateTest reads only index 0, so
        /// an empty list means the test was not selected or not run.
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
        public TD_5_3_5_4_Test_21()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path; the outcome lives in TestResultObject. An unselected test
        /// still starts and stops the service but stores no messages, which later leads
        /// ValidateTest to ERR.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool flag = false;
            ObjComm.Start_Service(testObj.TestId, null, false, 95);
            CoilType reflectcoil = CoilType.EPP; //using to EPP for both A11 and Ax coils in order to apply 8 mohm resistance
            ComplianceSubtestEnum sTest = ComplianceSubtestEnum.NONE;
            if (testCase.TestResultObject.m_IsSelected)
            {
                string strUserMessage = "Monitor Picoscope application and measure 𝑡stabilize between the stop bit of Control Error Value +60 to voltage 7.2V.," + Environment.NewLine + "Update Measured values.";
                // Same flow as test #20(b) except the second StartTestCase argument, 3 instead of
                // 2.
                ObjComm.StartTestCase(24, 3, reflectcoil, false, true, true);
                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.TestCoil, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP, reflectcoil, true, true);
                // In manual mode the OK prompt is the only wait before messages are read;
                // otherwise waitforvalidMsgs waits, bounded by the five-minute timing parameter,
                // for the status list from AddStatusMsgs21.
                if (ModuleHelper.IsManualMode) FWAppObj.FWHost.ShowMessage(strUserMessage, testObj.TestCaseEnum.ToString(), MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                else ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount,AddStatusMsgs21());
                // A skip is recorded but messages are still stored, so ValidateTest turns SKIP
                // into INCON.
                if (ModuleHelper.IsSkip_testCase)
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is skipped",(int)DebugModeType.NONE);
                }
                // This is the only place the helper list grows; messages from Getupdatedmsgs are
                // stored with subtest NONE and the EPP reflect coil.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,reflectcoil)); //to store the messages
            }
            ObjComm.Stop_Service(testObj.TestId, null, false);
            return flag;
        }
        /// <summary>
        /// Returns false on every path. An empty helper list gives ERR with a re-run message, and a
        /// SKIPPED result becomes INCONCLUSIVE with no sub-results. An exception is only logged, so
        /// the overall result and any sub-results already added stay as they were.
        /// </summary>
        public bool ValidateTest()
        {
            bool flag = false;

            try
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult generalTestobj = testCase.TestResultObject;
                    if (generalTestobj.TestResult == TestResult.SKIPPED) generalTestobj.TestResult = TestResult.INCONCLUSIVE;
                    else  ValidateSubtest3(generalTestobj, qIvalidationhelpers[0]);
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
            }
            return flag;
        }
        /// <summary>
        /// Adds sub-results in report order, each only on the branch that reaches it, and returns
        /// false. With no +60 phase only gtres_1 is added, as ERR; when 7 V regulation fails only
        /// gtres_3_3 is added, as ERR; otherwise gtres_1, gtres_2 and gtres_3_3 are added.
        /// </summary>
        public bool ValidateSubtest3(QITestResult testobj, QIvalidationhelper QipktData)
        {
            bool flag = false;
            QITestResult gtres_1 = new QITestResult("TD 5_3_5_4_#21(1.a) : Establish communication with BSUT to a rectified voltage Vr=7V.", 1);
            QITestResult gtres_2 = new QITestResult("TD 5_3_5_4_#21(1.b) : Verify Power control hold off Packet",2);
            // The index 5 is passed to the constructor here; only three sub-results exist in this
            // test.
            QITestResult gtres_3_3 = new QITestResult("TD 5_3_5_4_#21(3) : Measure Tstabilize just before rectified voltage crosses 7.2", 5);

            QIMsg calc_hldofpkt = null;
            #region Control error packet and power control holdoff packet and check message interval

            // Same search as #20(b) but for a Control Error value of +60; a null phase reports
            // only gtres_1 as ERR.
            QIPhaseControl QI_PTC = m_ObjComm.objhelper.GetExpectedQIPhaseWithExpectedMsg(
                QipktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, MsgType.ControlError, 60, MsgDecodedEnum.CTRL_ERR_CONTROL_ERROR_VALUE, false);
            //get the expected control error message in power transfer phase
            if (QI_PTC != null)
            {
                // The ping phase just before the +60 phase; its index is the starting point for
                // finding the communications phase below.
                QIPhaseControl qi_sst_phase = m_ObjComm.objhelper.GetPreviousQIPhase(
                     QipktData.QIPhaseControl, Phase_Type.PING_LOAD_PPB_PHASE, QI_PTC.index);
                // If the 7 V regulation check fails, gtres_1 is not added and only the Tstabilize
                // result is reported, as ERR.
                if (m_ObjComm.objhelper.ValidateBSUT_PTC(gtres_1, QipktData.QIPhaseControl, 7, 2, false))
                {
                    testobj.AddTest(gtres_1);
                    QIPhaseControl qiCommunicatePhase = m_ObjComm.objhelper.GetExpectedQIphase(
                        QipktData.QIPhaseControl, Phase_Type.QI_COMMUNICATIONS, qi_sst_phase.index, 0, MsgType.ANY_MSG);
                    // The first Power Control Hold-off packet of that communications phase is
                    // checked against 100 into gtres_2, which is added whatever the outcome.
                    calc_hldofpkt = m_ObjComm.objhelper.GetExpectedPacketfromPhase(qiCommunicatePhase, MsgType.PowerControlHoldOff, 1);
                    m_ObjComm.objhelper.VerifyPowerControlHoldOffPacket(gtres_2, calc_hldofpkt, 100);
                    testobj.AddTest(gtres_2);

                    // nextPktfromNextCtrlerr keeps the 0 Control Error after the chosen +60 and
                    // tgtMsg keeps the +60 itself; both stay null when no +60 qualifies.
                    QIMsg nextPktfromNextCtrlerr = null;
                    QIMsg tgtMsg = null;
                    // Stops one short of the last message because qIMsgs[i + 1] is read for the
                    // forward search, so a +60 in the final position is never examined.
                    for (int i = 0; i < QI_PTC.qIMsgs.Count - 1; i++)
                    {
                        if (QI_PTC.qIMsgs[i].msgType == MsgType.ControlError)
                        {
                            QIMsgElement cterr = m_ObjComm.objhelper.GetQIdecodedElement(QI_PTC.qIMsgs[i].iMsgElements, MsgDecodedEnum.CTRL_ERR_CONTROL_ERROR_VALUE);
                            if (cterr != null && cterr.ParamValue == 60)
                            {
                                // The nearest tester Control Error before the +60, searched back
                                // from the +60's own message index; null when there is none.
                                QIMsg prevCtrlerr = m_ObjComm.objhelper.GetPrevQImessage(QI_PTC.qIMsgs, false, MsgType.ControlError, MsgCategory.TESTER, 0, QI_PTC.qIMsgs[i].iMsgInd);
                                QIMsg nexttpkt = m_ObjComm.objhelper.GetImmediateQImsg(QI_PTC.qIMsgs, QI_PTC.qIMsgs[i], false, MsgDecodedEnum.GENERIC_MSG_T_PING);
                                // A +60 followed directly by a Received Power packet is passed
                                // over and the search continues with the next +60.
                                if ((nexttpkt.msgType == MsgType.RECEIVED_POWER_PKT_8BIT) || ((int)nexttpkt.msgType == 64516) ||
                                    (nexttpkt.msgType == MsgType.ReceivedPower) || ((int)nexttpkt.msgType == 64561))
                                    continue;
                                // Searches forward from the message right after the +60 for the
                                // next tester Control Error.
                                QIMsg nextCtrlerr = m_ObjComm.objhelper.GetNextQImessage(QI_PTC.qIMsgs, false, MsgType.ControlError, MsgCategory.TESTER, 0, QI_PTC.qIMsgs[i + 1].iMsgInd);
                                if (prevCtrlerr != null && nextCtrlerr != null)
                                {
                                    // Only a +60 with tester Control Errors of 0 on both sides is
                                    // used; the first such one is taken.
                                    if (m_ObjComm.objhelper.VerifyControlErrorExpectedValue(prevCtrlerr, 0)
                                        && m_ObjComm.objhelper.VerifyControlErrorExpectedValue(nextCtrlerr, 0))
                                    {
                                        nextPktfromNextCtrlerr = nextCtrlerr;
                                        tgtMsg = QI_PTC.qIMsgs[i];
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (tgtMsg != null)
                    {
                        // These two descriptions only log the 50 ms channel 2 average from the
                        // start of each packet; they do not decide the result of gtres_3_3.
                        gtres_3_3.UpdateTestDesc("Control error packet with value +60 is measured at : " + ModuleHelper.FormatTime(tgtMsg.dStartTime, Units.Engineering)
                            + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue(2, tgtMsg.dStartTime, 0.05), Units.Engineering));
                        gtres_3_3.UpdateTestDesc("Control error packet with value 0 is measured at : " + ModuleHelper.FormatTime(nextPktfromNextCtrlerr.dStartTime, Units.Engineering)
                            + " measured value is " + ModuleHelper.FormatVolt(FWAppObj.FWHost.RTDataManager.GetAverageValue(2, nextPktfromNextCtrlerr.dStartTime, 0.05), Units.Engineering));

                        // Searches channel 2 for the 7.2 V crossing in a 230 ms window starting 10
                        // ms after the +60 stop bit.
                        long tickvalue = FWAppObj.FWHost.RTDataManager.GetClockTickForValue(2,
                            tgtMsg.dStopTime + 0.01, 0.23, 7.2, true);
                        // Turns the crossing tick into the same time base as dStopTime, so the
                        // difference below is Tstabilize in seconds.
                        double time_of_vout_7point2 = FWAppObj.FWHost.RTDataManager.GetTimeForTicks(tickvalue);
                        // When no crossing is found the returned time is zero or below, and
                        // Tstabilize is forced to 0 so that it fails the 100 ms minimum.
                        double measuredTstamblize = Math.Abs(tgtMsg.dStopTime - time_of_vout_7point2);
                        if (time_of_vout_7point2 <= 0) measuredTstamblize = 0;

                        // Passes only from 100 ms to 220 ms. Below 100 ms the voltage rose too
                        // soon; above 220 ms falls outside the searched window, which ends at 240
                        // ms.
                        if (measuredTstamblize < 0.1)
                        {
                            gtres_3_3.UpdateTestResult(TestResult.FAIL);
                            gtres_3_3.UpdateTestDesc("BSUT unable to set Tstabilize time, Measured Tstabilize time is " + ModuleHelper.FormatTime(measuredTstamblize, Units.Engineering) + "at : " +
                                ModuleHelper.FormatTime(tgtMsg.dStopTime, Units.Engineering) + " Expected is : >=100mS");
                        }
                        else
                        {
                            // Example: a stop bit at 2.000 s and a crossing at 2.150 s give 0.150
                            // s and pass; a crossing at 2.230 s gives 0.230 s and fails here.
                            if (measuredTstamblize > 0.22)
                            {
                                gtres_3_3.UpdateTestResult(TestResult.FAIL);
                                gtres_3_3.UpdateTestDesc("BSUT unable to regulate 7.2V, Measured Tstabilize time is 0ms, Limits : >=100mS");
                            }
                            else
                            {
                                gtres_3_3.UpdateTestResult(TestResult.PASS);
                                gtres_3_3.UpdateTestDesc("Measured BSUT time is " + ModuleHelper.FormatTime(measuredTstamblize, Units.Engineering) + " Limits : >=100mS");
                            }
                        }
                    }
                    else
                    {
                        // Reached when every +60 in the phase either is followed directly by a
                        // Received Power packet or lacks 0-valued tester Control Errors on both
                        // sides.
                        gtres_3_3.UpdateTestResult(TestResult.ERR);
                        gtres_3_3.UpdateTestDesc("Tester could send Control Error Message with Control Error value +60.", (int)DebugModeType.RUNTIME);
                    }
                    // gtres_3_3 is added once here, whether it passed, failed or is ERR.
                    testobj.AddTest(gtres_3_3);
                }
                else
                {
                    gtres_3_3.UpdateTestResult(TestResult.ERR);
                    gtres_3_3.UpdateTestDesc("Since BSUT could not able to regulate 7.2Volts, we cannot measure Tstabilize", (int)DebugModeType.RUNTIME);
                    testobj.AddTest(gtres_3_3);
                }
            }
            else
            {
                gtres_1.UpdateTestResult(TestResult.ERR);
                gtres_1.UpdateTestDesc("Tester could not establish connection to power transfer phase,Verify setup and re-run again.", (int)DebugModeType.RUNTIME);
                testobj.AddTest(gtres_1);
            }
            #endregion
            return flag;
        }
        /// <summary>
        /// Builds the status list that automatic mode waits for: one Control Error element whose
        /// two strings are the operator messages for when the packet has or has not yet been seen,
        /// wrapped in a StatusMessage with the arguments exactly as given.
        /// </summary>
        public StatusMessage AddStatusMsgs21()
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
