/*
 * Drives one test case from start to finish on the tester. Start_Service resets per-test flags and
 * starts the streamer. A StartTestCase variant records the sizes of the streamer's assertion,
 * Qi-message and all-message lists, then has objTester run the case. A waitforvalidMsgs method
 * polls those lists until a PASS assertion, a skip, a timer or a loop-count limit ends the wait,
 * and Stop_Service stops streaming, saves the trace and logs packets. The recorded counts
 * QImsgCount, FWassertionsCount and AllmsgCount let GetupdatedQImsgs and Getupdatedmsgs search
 * only messages that arrived after the current case began, so a StartTestCase call is needed
 * before those reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroTra;
using AppFrameWork;
using TeldeVio;
using System.Threading;
using System.Timers;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.Compression;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Windows.Forms;

namespace QiDataModel
{
    public partial class QI_TesterCommCfg
    {
        #region UpdateMsgs
        /// <summary>
        /// Waits out the initial timeout, then polls the assertion and Qi message lists. Polling
        /// stops when exactly one PASS assertion exists, the skip flag is set, the timer fires, the
        /// pass counter passes its limit, or the coin-load condition below is met.
        /// ForceStoptestCase or a coil-detection mismatch makes it return at once without waiting.
        /// </summary>
        public bool waitforvalidMsgs_PPDE_10_8(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool result = false;
            try
            {
                // Clears the status text before waiting; the loop writes a success or retry
                // message into it only on those two exits.
                UpdateStatus("");
                if (ModuleHelper.ForceStoptestCase == true)
                    return result;

                if (QIHelper.stopTestCase_CoilDetectionMismatch == true)
                    return result;
                int i = 0;
                int expectedMsgCount = 1, iCounter = 0, WaitTime_ms = 1000;
                // The step counters are reset only when a status list is given; without one,
                // iFinishedSteps and itotalstepIDs keep their previous values.
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }
                List<AssersionMsg> statusupdatemsgs;
                // With iPrevIndex of 0 or less this is the streamer's live list; with a positive
                // index it is a copy taken now, which is why the loop fetches it again after every
                // wait.
                List<AssersionMsg> txConfigAssertionmsgs = GetupdatedAssertionmsgs(iPrevIndex);
                List<QIMsg> Qimsgs = GetupdatedQImsgs();

                // Only this initial wait receives the status list; the waits inside the loop pass
                // null instead.
                WaitFor(iInitTimeoutSecs * WaitTime_ms, txConfigAssertionmsgs, true, 0, statusmsgdatalst);
                i = 0;
                // The interval is (iEstTimeSecs - iInitTimeoutSecs) seconds in ms, e.g. 60 and 10
                // give 50000 ms. If iEstTimeSecs is not larger than iInitTimeoutSecs the interval
                // is zero or negative, the Timer constructor throws ArgumentException, and the
                // catch below logs it before the method returns.
                System.Timers.Timer timeoutTimer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * WaitTime_ms);
                timeoutTimer.AutoReset = false;
                // The Elapsed handler runs on a thread-pool thread and writes the captured local
                // i, which the while condition reads; with AutoReset false it fires once.
                timeoutTimer.Elapsed += (s, args) => i = 1;
                timeoutTimer.Start();
                // loadModOnWindow records that the operator confirmed the coin dialog, so it is
                // shown once; while the answer is not OK the dialog is shown again on each pass
                // where the end message is found.
                bool loadModOnWindow = false;
                DialogResult loadDialogRes = DialogResult.None;
                while (i == 0)
                {
                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                    // The skip flag stays set until Getupdatedmsgs clears it.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitFor(100, txConfigAssertionmsgs, true, 0, null);

                    // Fetched again each pass, because a positive iPrevIndex yields a copy that
                    // would not see new assertions.
                    txConfigAssertionmsgs = GetupdatedAssertionmsgs(iPrevIndex);
                    Qimsgs = GetupdatedQImsgs();
                    // Looks for the assertion with EloadValue 1300 in EloadMode.Simple1, then for
                    // a BRIVATRA_1_3_Cnf assertion with a larger iMsgInd; only when both exist is
                    // the coin dialog raised.
                    AssersionMsg msg1_3A = txConfigAssertionmsgs.Find(x => x.EloadValue == 1300 && x.eloadMode == EloadMode.Simple1);
                    if (msg1_3A != null)
                    {
                        AssersionMsg endmsg = txConfigAssertionmsgs.Find(x => x.msgType == MsgType.BRIVATRA_1_3_Cnf && x.iMsgInd > msg1_3A.iMsgInd);
                        if (endmsg != null)
                        {
                            if (loadModOnWindow == false)
                                loadDialogRes = FWAppObj.FWHost.ShowMessage("Insert two 100won coin to center position and click OK", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);

                            if (loadDialogRes == DialogResult.OK)
                            {
                                loadModOnWindow = true;

                                // After confirmation, the wait ends early when no
                                // BRIVATRA_ExtAddedModulation packet stopped after the load
                                // assertion's dStopTime, and the last BRIVATRA_Data packet after
                                // it started more than 60 dStartTime units after the load
                                // assertion. Example: load assertion at 10 and last data packet at
                                // 75 gives 65 > 60, so the loop breaks.
                                QIMsg Qmsgextaddmod = Qimsgs.Find(x => x.msgType == (MsgType.BRIVATRA_ExtAddedModulation) && x.dStopTime > msg1_3A.dStopTime);
                                QIMsg QmsgLast = Qimsgs.FindLast(x => x.msgType == MsgType.BRIVATRA_Data && x.dStopTime > msg1_3A.dStopTime);
                                if (Qmsgextaddmod == null && QmsgLast != null && QmsgLast.dStartTime - msg1_3A.dStartTime > 60)
                                    break;
                            }
                        }
                    }

                    // Success needs exactly expectedMsgCount PASS assertions in the current list;
                    // with a positive iPrevIndex only assertions from that index on are counted.
                    statusupdatemsgs = txConfigAssertionmsgs.FindAll(x => x.testStatus == TestStatus.PASS);
                    if (statusupdatemsgs.Count == expectedMsgCount)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }

                    // Second WaitFor in each pass, so every pass waits twice before the counter
                    // advances.
                    WaitFor(100, txConfigAssertionmsgs, true, 0, null);
                    iCounter++;
                    // The limit is iEstTimeSecs * 1000 / 180 in integer arithmetic, e.g. 30 gives
                    // 166, so the loop gives up on the 167th pass if neither the timer nor a PASS
                    // ended it first.
                    if (iCounter > iEstTimeSecs * WaitTime_ms / 180)
                    {
                        UpdateStatus("‼ BSUT Could not able to get expected message, re-run this test case again.");
                        break;
                    }
                }

            }
            catch (Exception Exce)
            {
                // Any exception, including the Timer constructor's, ends the wait here; the log
                // text names waitforvalidMsgs for both wait methods.
                result = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs()" + Exce);
            }
            return result;
        }

        /// <summary>
        /// Same polling scheme as waitforvalidMsgs_PPDE_10_8, with the coin-load check replaced by
        /// a prompt. The prompt is raised once for each SEND_CERT assertion newer than the last one
        /// handled, and objTester is then told the user event was handled.
        /// </summary>
        public bool waitforvalidMsgs133Authentication(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool result = false;
            try
            {
                UpdateStatus("");
                if (ModuleHelper.ForceStoptestCase == true)
                    return result;

                if (QIHelper.stopTestCase_CoilDetectionMismatch == true)
                    return result;
                int i = 0;
                int expectedMsgCount = 1, iCounter = 0, WaitTime_ms = 1000;
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }
                List<AssersionMsg> txConfigAssertionmsgs = GetupdatedAssertionmsgs(iPrevIndex);
                WaitFor(iInitTimeoutSecs * WaitTime_ms, txConfigAssertionmsgs, true, 0, statusmsgdatalst);
                i = 0;

                // The marker starts at the dStartTime of the first START test-action assertion. If
                // there is none, Find returns null, reading dStartTime throws
                // NullReferenceException, and the method logs and returns before the loop.
                double assertionUpdateTime = GetupdatedAssertionmsgs(iPrevIndex).Find(x => x.testAction == TestAction.START).dStartTime;
                System.Timers.Timer timeoutTimer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * WaitTime_ms);
                timeoutTimer.AutoReset = false;
                timeoutTimer.Elapsed += (s, args) => i = 1;
                timeoutTimer.Start();
                while (i == 0)
                {
                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitFor(100, txConfigAssertionmsgs, true, 0, null);
                    txConfigAssertionmsgs = GetupdatedAssertionmsgs(iPrevIndex);

                    // Only SEND_CERT assertions later than the marker count, and the marker moves
                    // to each one found, so each certificate is prompted for once. The marker
                    // advances before the dialog, so an answer other than OK does not bring the
                    // prompt back.
                    AssersionMsg newCertMsg = txConfigAssertionmsgs.Find(x => x.dStartTime > assertionUpdateTime && x.testAction == TestAction.SEND_CERT);
                    if (newCertMsg != null)
                    {
                        assertionUpdateTime = newCertMsg.dStartTime;
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, "Enterend block of sending 82 04 after completing one Cert");
                        DialogResult loadDialogRes = FWAppObj.FWHost.ShowMessage("Place the receiver on the 2nd transmitter", ModuleHelper.AppName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null);
                        if (loadDialogRes == DialogResult.OK)
                        {
                            // objTester is notified only when the operator answers OK.
                            objTester.TestControlUserEventhandled();
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, "Event handled for SW Popup of Certificate");
                        }
                    }

                    var statusupdatemsgs = txConfigAssertionmsgs.FindAll(x => x.testStatus == TestStatus.PASS);
                    if (statusupdatemsgs.Count == expectedMsgCount)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }

                    WaitFor(100, txConfigAssertionmsgs, true, 0, null);
                    iCounter++;
                    // Same integer limit as in waitforvalidMsgs_PPDE_10_8, e.g. iEstTimeSecs 18
                    // gives 18000 / 180 = 100 passes.
                    if (iCounter > iEstTimeSecs * WaitTime_ms / 180)
                    {
                        UpdateStatus("‼ BSUT Could not able to get expected message, re-run this test case again.");
                        break;
                    }
                }

            }
            catch (Exception Exce)
            {
                result = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs()" + Exce);
            }
            return result;
        }

        public DialogResult UpdateCoilMismatchPopup(CoilType testCaseCoil, bool IsCustomMode = false)
        {
            DialogResult result = DialogResult.OK;
            if (testCaseCoil != QIHelper.connectedCoilType)
            {
                // Each branch pairs one connected coil with one or two test-case coils and sets
                // OK, e.g. a connected Ctype5n with a ToleranceTestCoil2Turns case; result already
                // starts as OK before any comparison.
                if (QIHelper.connectedCoilType == CoilType.Ctype5n && testCaseCoil == CoilType.ToleranceTestCoil2Turns)
                    result = DialogResult.OK;
                else if (QIHelper.connectedCoilType == CoilType.DX2DY2HybPlus && (testCaseCoil == CoilType.DX2DY1HybPlus || testCaseCoil == CoilType.DX1DY2HybPlus))
                    result = DialogResult.OK;
                else if (QIHelper.connectedCoilType == CoilType.CtypeA7S1S10T2_2 && (testCaseCoil == CoilType.CtypeA7S1S10T2_4 || testCaseCoil == CoilType.CtypeA7S1S10T3_3))
                    result = DialogResult.OK;
                else if (QIHelper.connectedCoilType == CoilType.CtypeA17S1T2 && (testCaseCoil == CoilType.CtypeA17S1T3))
                    result = DialogResult.OK;
                else if (QIHelper.connectedCoilType == CoilType.UnknownA6 && (testCaseCoil == CoilType.DX2DY2HybPlusA6))
                    result = DialogResult.OK;
            }
            return result;
        }
        #endregion

        #region Test Data Controller


        /// <summary>
        /// Prepares state for a new test and starts the streamer. It also clears IsStreamerStopped,
        /// the flag Stop_Service uses to do its work only once, so each Stop_Service run needs a
        /// Start_Service before it.
        /// </summary>
        public bool Start_Service(string testName, List<MeasurementChannels> ADCcnlList = null, bool IsTempSensorEnable = false, int isubsample = 95)
        {
            bool result = false;

            try
            {
                // The resets below clear per-test flags, the last packet and the waveform object
                // so that settings from the previous test do not carry into this one.
                QIlastpacket = null;
                QIHelper.CurrentTestID = testName;
                QIHelper.CurrentTestIDForOfflineLoading = testName;
                IsStreamerStopped = false;
                QIHelper.IgnoreEloadpackets = false;
                IPhaseIndex = 0;
                QIHelper.IsLoadHandleEnabled = false;
                QIHelper.PPDE_Switch_VoltRange_to10V = false;
                QIHelper.PPDE_Switch_VoltRange_to20V = false;
                QIHelper.FODtestCoilSelect = CoilType.NONE;
                QIHelper.FODtestCaseDecode = DutProfile.NA;
                QIHelper.EnableCoiloptimumPositionbtn = false;
                ModuleHelper.TestObj_Waveform = null;
                //Setting it to false for each test, If it is enabled, will be updated when capturing message for test at the time of execution
                QIHelper.IsFODTestEnabled = false;

                // All operands are int, so the division truncates before the value becomes double.
                // The default isubsample 95 gives 105*96/24 - 1 = 419; a value of 10 gives 1155/24
                // = 48, minus 1 = 47.
                double subsamle = (((105 * (isubsample + 1)) / 24) - 1);
                //Making Coil ADC subsample as rectified ADC subample is applied twice 
                FWAppObj.FWHost.RTDataManager.Subsample_Coil = (int)subsamle;
                FWAppObj.FWHost.RTDataManager.Subsample_Rect = isubsample;
                // Without a channel list, the rectified ADC, P2_VAA0, P2_Current and coil ADC
                // channels are plotted and streamed.
                if (ADCcnlList == null)
                {
                    ADCcnlList = new List<MeasurementChannels>();
                    ADCcnlList.Add(MeasurementChannels.RectifiedADC);
                    ADCcnlList.Add(MeasurementChannels.P2_VAA0);
                    ADCcnlList.Add(MeasurementChannels.P2_Current);
                    ADCcnlList.Add(MeasurementChannels.CoilADC);
                }
                iFWmsupdateCount = 0;
                iQImsgCount = 0;

                // In custom mode the tester's previous test case is kept; otherwise it is cleared
                // before streaming starts.
                if (QIHelper.EnabledCustomMode == false)
                    objTester.ClearPrevTestCase();
                if (ModuleHelper.GRLplot != null && ADCcnlList.Count > 0)
                    ModuleHelper.GRLplot.ResetPlot(ADCcnlList);
                // The streamer gets LSADC_FPGA_SUB_SAMPLE, not isubsample; isubsample only reaches
                // the RTDataManager settings above.
                m_StrmSrv.StartStreamer(testName, ADCcnlList, (int)LSADC_FPGA_SUB_SAMPLE, IsTempSensorEnable);

                // The 5 ms pause comes before the thread states are read; "STARTED" is logged only
                // when all three report Started.
                Thread.Sleep(5);
                string streaming = "STOPPED";
                if (m_StrmSrv.QIMsgADCState == StreamerThreadState.Started && m_StrmSrv.CoilADCState == StreamerThreadState.Started && m_StrmSrv.RectifiedADCState == StreamerThreadState.Started)
                    streaming = "STARTED";
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, string.Format("####  STREAMER: {0}, QIMsgThread: {1}, CoilADC Thread: {2}, RectifiedADC Thread: {3}  ####", streaming, m_StrmSrv.QIMsgADCState, m_StrmSrv.CoilADCState, m_StrmSrv.RectifiedADCState));
            }
            catch (Exception Ex)
            {
                // The exception is logged together with the current streamer thread states.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg-> Start_Service()" + Ex);
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, string.Format("####  STREAMER: EXCEPTION, QIMsgThread: {0}, CoilADC Thread: {1}, RectifiedADC Thread: {2}  ####", m_StrmSrv.QIMsgADCState, m_StrmSrv.CoilADCState, m_StrmSrv.RectifiedADCState));
            }
            return result;
        }

        public void Stop_Service(string testName, TestCaseDetails testObj = null, bool IOPDeatchHandle = false)
        {
            try
            {
                // The lock and IsStreamerStopped together make only the first call after
                // Start_Service do the work; later or concurrent callers return without doing
                // anything.
                lock (this)
                {
                    if (IsStreamerStopped == true)
                        return;
                    IsStreamerStopped = true;
                    FWAppObj.FWHost.StatusMessage = "";
                    if (QIHelper.isNegotiateGpBasedOnPp)
                        objTester.negotiateGuarenteedPowerbasedonPotentialPower(false);
                    // With no PASS assertion recorded, the tester's test case is cleared before
                    // streaming stops.
                    if (m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.PASS) == null)
                    {
                        objTester.ClearPrevTestCase();
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LOG, "01 01 00 at Stop Service");
                    }
                    // m_StopServiceDelay and IOPDeatchHandle are passed straight to the streamer.
                    m_StrmSrv.StopStreamer(m_StopServiceDelay, IOPDeatchHandle);

                    // m_testID keeps any earlier value and takes testName only when empty; the
                    // trace path below is built from m_testID while SaveTrace receives testName.
                    if (m_testID == "")
                        m_testID = testName;
                    // Trace saving and the trace location are both skipped while
                    // ModuleHelper.IsTestcasesavin is set.
                    if (!ModuleHelper.IsTestcasesavin)
                    {
                        if (ModuleHelper.GRLplot != null)
                            ModuleHelper.GRLplot.SaveTrace(ModuleHelper.DirSignalPath, testName);
                        if (testObj != null)
                            testObj.BRIVATRAPlotTraceLoc = ModuleHelper.DirSignalPath + m_testID + ".grltrace";
                    }

                    // Packets are logged and the FW API state is reset after streaming stops,
                    // whether or not the trace was saved.
                    ModuleHelper.LogpacketData(m_StrmSrv.AllQImsgs, testName);
                    fWApiResets();
                    // Inverse of the Start_Service check: "STOPPED" is logged only when all three
                    // threads report Stopped.
                    string streaming = "STARTED";
                    if (m_StrmSrv.QIMsgADCState == StreamerThreadState.Stopped && m_StrmSrv.CoilADCState == StreamerThreadState.Stopped && m_StrmSrv.RectifiedADCState == StreamerThreadState.Stopped)
                        streaming = "STOPPED";
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, string.Format("####  STREAMER: {0}, QIMsgThread: {1}, CoilADC Thread: {2}, RectifiedADC Thread: {3}  ####", streaming, m_StrmSrv.QIMsgADCState, m_StrmSrv.CoilADCState, m_StrmSrv.RectifiedADCState));
                }
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, string.Format("####  STREAMER: EXCEPTION, QIMsgThread: {0}, CoilADC Thread: {1}, RectifiedADC Thread: {2}  ####", m_StrmSrv.QIMsgADCState, m_StrmSrv.CoilADCState, m_StrmSrv.RectifiedADCState));
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg-> Stop_Service()" + Ex);
            }
        }

        /// <summary>
        /// Runs one test case on the tester after choosing the message-decode setting and recording
        /// the streamer list sizes that later reads start from.
        /// </summary>
        public void StartTestCase(int itestId, int iSubtestId, CoilType coilType, bool SetPotentialPowerVal = false, bool ClearTestBeforeStart = true, bool enableCoilSelection = true)
        {
            if (ModuleHelper.ForceStoptestCase)
                return;

            // PPDE message decoding is turned on only for DutProfile.DUT_PPDE2_0, then forced off
            // for the coil ranges below.
            bool PPDEmesgdeco = false;
            if (QIHelper._dutProfile == DutProfile.DUT_PPDE2_0)
            {
                PPDEmesgdeco = true;
            }

            // && binds tighter than ||, so this is three alternatives: coils from DX2DY2HybPlus to
            // CtypeA17, coils from ToleranceTestCoilA6 to CtypeA7S1S10T2_4, or UnknownA6. The
            // ranges depend on CoilType's declaration order.
            if ((coilType >= CoilType.DX2DY2HybPlus && coilType <= CoilType.CtypeA17) || coilType >= CoilType.ToleranceTestCoilA6 && coilType <= CoilType.CtypeA7S1S10T2_4 || coilType == CoilType.UnknownA6)
            {
                PPDEmesgdeco = false;
            }
            objTester.ConfigureCableLength(false);
            // Here the second argument is always true, while the other start methods pass the
            // decode flag itself.
            objTester.UpdatepowerProfile(PPDEmesgdeco, true);

            // These counts mark where this test's messages begin in each streamer list.
            // GetupdatedQImsgs and Getupdatedmsgs search from them, so they are taken before
            // objTester starts the case.
            QImsgCount = m_StrmSrv.QiMsgList.Count;
            FWassertionsCount = m_StrmSrv.FWAserMsgList.Count;
            AllmsgCount = m_StrmSrv.AllQImsgs.Count;
            m_StrmSrv.m_objStreamerData.objpdDecode.ResetSubtestCaseMsgCount();
            objTester.StartTestCase(itestId, iSubtestId, coilType, SetPotentialPowerVal, ClearTestBeforeStart, enableCoilSelection);
        }

        /// <summary>
        /// Same sequence as StartTestCase, but DUT_PPDE1_0 also turns decoding on, a random PRMC
        /// code is configured first, and the payload, packet and timing options are passed through
        /// to objTester.
        /// </summary>
        public void StartTestCase_V_1_3(int itestId, CoilType coilType, SectionID ID = SectionID.NONE, bool SetPotentialPowerVal = false, bool ClearTestBeforeStart = true, List<byte> AdditionalBytes = null, bool ISconfigmorethan1packet = false, int packetcount = -1, bool enableCoilSelection = true, int testStopTimer = 0, bool enableRandomDataPayload = false, bool FastFSK = false, int subTestID = -1)
        {
            if (ModuleHelper.ForceStoptestCase)
                return;

            bool PPDEmesgdeco = false;
            if (QIHelper._dutProfile == DutProfile.DUT_PPDE2_0 || QIHelper._dutProfile == DutProfile.DUT_PPDE1_0)
            {
                PPDEmesgdeco = true;
            }

            if ((coilType >= CoilType.DX2DY2HybPlus && coilType <= CoilType.CtypeA17) || coilType >= CoilType.ToleranceTestCoilA6 && coilType <= CoilType.CtypeA7S1S10T2_4 || coilType == CoilType.UnknownA6)
            {
                PPDEmesgdeco = false;
            }

            objTester.ConfigurePRMCCode(ModuleHelper.GetRandomPRMC());
            // Both branches pass the flag as both arguments: (true, true) or (false, false).
            if (PPDEmesgdeco)
                objTester.UpdatepowerProfile(PPDEmesgdeco, true);
            else
                objTester.UpdatepowerProfile(PPDEmesgdeco, false);

            QImsgCount = m_StrmSrv.QiMsgList.Count;
            FWassertionsCount = m_StrmSrv.FWAserMsgList.Count;
            AllmsgCount = m_StrmSrv.AllQImsgs.Count;
            m_StrmSrv.m_objStreamerData.objpdDecode.ResetSubtestCaseMsgCount();
            objTester.StartTestCase_V_1_3(itestId, coilType, ID, SetPotentialPowerVal, ClearTestBeforeStart, AdditionalBytes, ISconfigmorethan1packet, packetcount, enableCoilSelection, testStopTimer, enableRandomDataPayload, FastFSK, subTestID);
        }

        /// <summary>
        /// Variant taking a SectionID_PPDE_1_0. Decoding depends only on DUT_PPDE2_0; unlike
        /// StartTestCase, no coil range forces it off, and neither cable length nor PRMC is
        /// configured.
        /// </summary>
        public void startTestCaseQuavilorPpdeV110(int itestId, CoilType coilType, SectionID_PPDE_1_0 ID, bool SetPotentialPowerVal = false, bool ClearTestBeforeStart = true, bool enableCoilSelection = true)
        {
            if (ModuleHelper.ForceStoptestCase)
                return;

            bool PPDEmesgdeco = false;
            if (QIHelper._dutProfile == DutProfile.DUT_PPDE2_0)
            {
                PPDEmesgdeco = true;
            }
            else
                PPDEmesgdeco = false;

            if (PPDEmesgdeco)
                objTester.UpdatepowerProfile(PPDEmesgdeco, true);
            else
                objTester.UpdatepowerProfile(PPDEmesgdeco, false);

            QImsgCount = m_StrmSrv.QiMsgList.Count;
            FWassertionsCount = m_StrmSrv.FWAserMsgList.Count;
            AllmsgCount = m_StrmSrv.AllQImsgs.Count;
            m_StrmSrv.m_objStreamerData.objpdDecode.ResetSubtestCaseMsgCount();
            objTester.startTestCaseQuavilorPpdeV110(itestId, coilType, ID, SetPotentialPowerVal, ClearTestBeforeStart, enableCoilSelection);
        }
		
        //Quavilor_PPDE_V2_0
        public void startTestCaseQuavilorPpdeV20(int itestId, CoilType coilType, SectionID_PPDE_2_0 ID, bool SetPotentialPowerVal = false, bool ClearTestBeforeStart = true, bool enableCoilSelection = true, List<byte> AdditionalTestBytes = null, bool Configmorethan1packet = false, int PacketCount = -1)
        {
            // Same as startTestCaseQuavilorPpdeV110, but takes a SectionID_PPDE_2_0 and passes the
            // additional test bytes and packet-count options to
            // objTester.startTestCaseQuavilorPpdeV2_0.
            if (ModuleHelper.ForceStoptestCase)
                return;

            bool PPDEmesgdeco = false;
            if (QIHelper._dutProfile == DutProfile.DUT_PPDE2_0)
            {
                PPDEmesgdeco = true;
            }
            else
                PPDEmesgdeco = false;

            if (PPDEmesgdeco)
                objTester.UpdatepowerProfile(PPDEmesgdeco, true);
            else
                objTester.UpdatepowerProfile(PPDEmesgdeco, false);

            QImsgCount = m_StrmSrv.QiMsgList.Count;
            FWassertionsCount = m_StrmSrv.FWAserMsgList.Count;
            AllmsgCount = m_StrmSrv.AllQImsgs.Count;
            m_StrmSrv.m_objStreamerData.objpdDecode.ResetSubtestCaseMsgCount();
            objTester.startTestCaseQuavilorPpdeV2_0(itestId, coilType, ID, SetPotentialPowerVal, ClearTestBeforeStart, enableCoilSelection, AdditionalTestBytes, Configmorethan1packet, PacketCount);
        }
        #endregion

        #region HelperMethods
        /// <summary>
        /// Turns an enum value into a byte list, most significant byte first. Leading zero bytes
        /// are dropped, or the length is fixed when expectedbytes is given.
        /// </summary>
        public List<byte> EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3 enumvar, int expectedbytes = -1)
        {
            List<byte> res = new List<byte>();
            // BitConverter uses machine byte order; on a little-endian machine index 0 holds the
            // least significant byte.
            List<byte> tmpbytes = BitConverter.GetBytes(((long)(enumvar))).ToList();
            int bytes = 0;
            if (expectedbytes < 0)
            {
                // Scans from the most significant byte down to index 1 for the first nonzero byte;
                // its index is the last byte kept. A value that fits in one byte, including 0,
                // leaves bytes at 0 and yields a single byte.
                for (int i = 7; i > 0; i--)
                {
                    if (tmpbytes[i] == 0)
                        continue;//byte is 0x00 continue to next byte from lsb to msb
                    else//byte is non zero
                    {
                        bytes = i;
                        break;
                    }
                }
            }
            else//hard coded
                bytes = expectedbytes;
            // expectedbytes is a highest index, not a count: expectedbytes 1 takes two bytes, and
            // above 7 GetRange throws. Example: 0x0102 gives 02 01 00..., the scan stops at index
            // 1, GetRange(0, 2) takes 02 01, and Reverse makes 01 02.
            res.AddRange(tmpbytes.GetRange(0, (bytes + 1)));
            res.Reverse();
            return res;
        }

        /// <summary>
        /// Picks a payload size from ranges of MsgHeaderEnum_V_1_3, so it depends on that enum's
        /// declaration order. For example, a header from IinOtpInfo to ACKI2cGuardTime gives 4,
        /// Authentication gives 20, and any header in no range gives 1.
        /// </summary>
        private int GetpayloadSize(MsgHeaderEnum_V_1_3 iheader)
        {
            int size = 0;
            if (iheader >= MsgHeaderEnum_V_1_3.TXConfig && iheader <= MsgHeaderEnum_V_1_3.EndPowerTranfer)
                size = 1;
            else if (iheader >= MsgHeaderEnum_V_1_3.LIDStateQuery && iheader <= MsgHeaderEnum_V_1_3.EndDataReport)
                size = 2;
            else if (iheader >= MsgHeaderEnum_V_1_3.Pingingstart && iheader <= MsgHeaderEnum_V_1_3.SupplyormgSrtTime)
                size = 3;
            else if (iheader >= MsgHeaderEnum_V_1_3.IinOtpInfo && iheader <= MsgHeaderEnum_V_1_3.ACKI2cGuardTime)
                size = 4;
            else if (iheader >= MsgHeaderEnum_V_1_3.AdSWJumpToBootloader && iheader <= MsgHeaderEnum_V_1_3.RTCRamgultCalCHRG)
                size = 5;
            else if (iheader >= MsgHeaderEnum_V_1_3.SearchphaseOpFreq && iheader <= MsgHeaderEnum_V_1_3.ModemClkFreqOffsetPctOffset)
                size = 6;
            else if (iheader >= MsgHeaderEnum_V_1_3.ReqTARange && iheader <= MsgHeaderEnum_V_1_3.SupplyorgMsgError)
                size = 7;
            else if (iheader >= MsgHeaderEnum_V_1_3.DataTransmissionInit && iheader <= MsgHeaderEnum_V_1_3.VcrcEn)
                size = 8;
            else if (iheader == MsgHeaderEnum_V_1_3.LedswtchCCattr)
                size = 12;
            else if (iheader == MsgHeaderEnum_V_1_3.FodLogInfo)
                size = 16;
            else if (iheader == MsgHeaderEnum_V_1_3.Authentication)
                size = 20;
            else
                size = 1;
            return size;
        }

        /// <summary>
        /// Counts BRIVATRA_PING messages whose P2_Current average is strictly above 2.8. The
        /// average is read at the ping's dStartTime + 0.025, with 0.005 as the second value; pings
        /// at or below the threshold are not counted.
        /// </summary>
        public int GetValidPingcount(List<QIMsg> qIMsgs)
        {
            int pingfreqcount = 0;
            for (int i = 0; i < qIMsgs.Count; i++)
            {
                if (qIMsgs[i].msgType == (MsgType.BRIVATRA_PING))
                {
                    double Analog_PingpulseHeight = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)MeasurementChannels.P2_Current, (qIMsgs[i]).dStartTime + 0.025, 0.005);
                    if (Analog_PingpulseHeight > 2.8)
                        pingfreqcount++;
                }
            }
            return pingfreqcount;
        }

        /// <summary>
        /// Returns the Qi messages from the first START test-action assertion found at or after
        /// FWassertionsCount; with no such assertion it returns the whole live QiMsgList.
        /// </summary>
        public List<QIMsg> GetupdatedQImsgs()
        {
            List<QIMsg> result = new List<QIMsg>();
            int prevcnt = 0;
            try
            {
                int index = -1;
                if (m_StrmSrv.FWAserMsgList.Count > 0)
                {
                    // FindIndex throws ArgumentOutOfRangeException if FWassertionsCount exceeds
                    // the list's count; the catch then logs and the empty list is returned.
                    index = m_StrmSrv.FWAserMsgList.FindIndex(FWassertionsCount, x => x.msgCategory == MsgCategory.TEST_ACTION && x.testStatus == TestStatus.START);
                    if (index >= 0 && index < m_StrmSrv.FWAserMsgList.Count)
                    {
                        AssersionMsg assertMsg = m_StrmSrv.FWAserMsgList[index];
                        if (assertMsg.testStatus == TestStatus.START)
                        {//Updated the local variable to check the index count,so that we can completely check old count or not
                            prevcnt = m_StrmSrv.QiMsgList.Count;
                            // Overwrites the QImsgCount value from StartTestCase with the index of
                            // the first packet whose GlobalPktIndex reaches the assertion's, or -1
                            // when none does. prevcnt is read first, so the slice stops at the
                            // count seen then; e.g. 50 packets with the match at 20 gives entries
                            // 20 to 49.
                            QImsgCount = m_StrmSrv.QiMsgList.FindIndex(x => x.GlobalPktIndex >= assertMsg.GlobalPktIndex);
                            // A sliced copy from the START point is returned whenever earlier
                            // packets precede it. Otherwise the whole live list is returned,
                            // not a copy, and callers see later additions.
                            if (QImsgCount > 0 && prevcnt >= QImsgCount)
                                result = m_StrmSrv.QiMsgList.GetRange(QImsgCount, prevcnt - QImsgCount);
                            else
                                result = m_StrmSrv.QiMsgList;
                        }
                        else
                        {
                            result = m_StrmSrv.QiMsgList;
                        }
                    }
                    else
                    {
                        result = m_StrmSrv.QiMsgList;
                    }
                }
                else
                {
                    result = m_StrmSrv.QiMsgList;
                }
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QI_TesterCommCfg-> GetupdatedQImsgs()" + Ex);
            }
            return result;
        }

        /// <summary>
        /// Collects the current test case's messages from AllQImsgs. The range starts at the start
        /// marker found after AllmsgCount and ends at the next PASS marker inclusive, or at the end
        /// of the list.
        /// </summary>
        public List<iMsg> Getupdatedmsgs()
        {
            List<iMsg> result = new List<iMsg>();
            int index;
            try
            {
                if (ModuleHelper.ForceStoptestCase == true)
                    return result;

                index = -1;
                // The start marker is tried in three spellings, TestAction.TestStart,
                // TestAction.START and TestStatus.START, in that order, each searched from
                // AllmsgCount. If AllmsgCount exceeds the list count, FindIndex throws and the
                // empty result is returned after logging.
                index = m_StrmSrv.AllQImsgs.FindIndex(AllmsgCount, x => (x.msgCategory == MsgCategory.TEST_ACTION && x.MsgDesc == TestAction.TestStart.ToString()));
                if (index < 0)
                    index = m_StrmSrv.AllQImsgs.FindIndex(AllmsgCount, x => (x.msgCategory == MsgCategory.TEST_ACTION && x.MsgDesc == TestAction.START.ToString()));
                if (index < 0)
                    index = m_StrmSrv.AllQImsgs.FindIndex(AllmsgCount, x => (x.msgCategory == MsgCategory.TEST_ACTION && x.MsgDesc == TestStatus.START.ToString()));

                if (index >= 0 && index < m_StrmSrv.AllQImsgs.Count)
                {//If assertion msg is there get that testcase messages
                    // Example: AllmsgCount 100, start at 105 and PASS at 140 give GetRange(105,
                    // 36), entries 105 through 140 inclusive.
                    int indx = m_StrmSrv.AllQImsgs.FindIndex(index, x => (x.msgCategory == MsgCategory.TEST_ACTION && x.MsgDesc == TestStatus.PASS.ToString()));
                    if (indx > 0 && indx < m_StrmSrv.AllQImsgs.Count)
                    {//Get the range to copy all subtestcases handlers
                        result = m_StrmSrv.AllQImsgs.GetRange(index, (indx - index + 1));
                    }
                    else
                        result = m_StrmSrv.AllQImsgs.GetRange(index, (m_StrmSrv.AllQImsgs.Count - index));
                }
                else//if there is no assertion msg due to reset or undefined error msgs
                {//get last AllMsgCount msgs
                    // The fallback takes every message added since the AllmsgCount snapshot.
                    result = m_StrmSrv.AllQImsgs.GetRange(AllmsgCount, m_StrmSrv.AllQImsgs.Count - AllmsgCount);
                }
                // Records how many assertions have been seen and clears the skip flag the wait
                // loops break on, so a skip does not carry into the next case.
                iFWmsupdateCount = m_StrmSrv.FWAserMsgList.Count;
                ModuleHelper.IsSkip_testCase = false;
            }
            catch (Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QI_TesterCommCfg-> Getupdatedmsgs()" + Ex);
            }
            return result;
        }

        /// <summary>
        /// Returns assertions from index onward as a copy, or the streamer's live list when index
        /// is 0 or less. An index beyond the count makes GetRange throw, and this method does not
        /// catch it.
        /// </summary>
        public List<AssersionMsg> GetupdatedAssertionmsgs(int index)
        {
            int cnt = m_StrmSrv.FWAserMsgList.Count;
            if (index > 0)
                return m_StrmSrv.FWAserMsgList.GetRange(index, cnt - index);
            else
                return m_StrmSrv.FWAserMsgList;
        }
        #endregion
    }
}
