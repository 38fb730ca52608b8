/*
 * Polls the tester's message stream for the outcome of a test case, one method per test style, and
 * every method follows the same loop. It returns early on a forced stop or a coil-detection
 * mismatch, resets the shared step counters when a status list is given, and may wait an initial
 * period. It then starts a one-shot timer and loops, refreshing the assertion and Qi message lists
 * until a pass, a failure, a retry cap, the timer or a skip ends the wait. Variants add their own
 * checks: a challenge-first restart, an end-power-transfer prompt, coil-detach phase patterns,
 * temperature limits, a chip signature check, a foreign-object prompt, or matching a request to
 * its response. State is shared through class fields such as iFinishedSteps, itotalstepIDs and
 * iQImsgCount, and through ModuleHelper flags that the caller can read.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace QiDataModel
{
    public partial class QI_TesterCommCfg
    {

        #region Common variables and functions.

        #region test case waitforvalidMsgs

        /// <summary>
        /// Waits for one PASSED assertion while also driving a one-time switch into the Challenge
        /// First flow. Once an assertion for Auth_Pkt_10 shows up, the operator is prompted, the
        /// Challenge_First section is started and the tester enables challenge first. Times are in
        /// seconds: iInitTimeoutSecs is an up-front wait, and the loop is bounded by a timer of
        /// (iEstTimeSecs - iInitTimeoutSecs) seconds and by a retry count. The returned value is
        /// false on every path; the outcome is reported through UpdateStatus and the assertion
        /// list.
        /// </summary>
        public bool waitforvalidMsgs_9_2_7(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool bRet = false;
            try
            {
                // Clears the status text before any early return, so a previous test's message
                // does not stay on screen.
                UpdateStatus("");

                // This method checks both stop flags only once, before waiting; inside the loop
                // only IsSkip_testCase is read.
                if (ModuleHelper.ForceStoptestCase)
                {
                    return bRet;
                }
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                {
                    return bRet;
                }

                int iRetrycounts = 0;
                int iExpectntestRes = 1;
                // Scales second counts to milliseconds. For example, iInitTimeoutSecs = 5 gives an
                // initial WaitFor of 5000, and iEstTimeSecs = 60 with 5 gives a timer interval of
                // 55000 ms.
                int Timeout = 1000; // This is added to reduce the error in the execution time.  

                // Resets the class-level progress counters only when a status list is supplied;
                // without one, the counters keep whatever an earlier call left.
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                // iPrevIndex is forwarded unchanged on every refresh of the assertion list.
                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                List<QIMsg> QiMsgList = GetupdatedQImsgs();
                // The initial wait receives the status list so progress can update during it,
                // while the waits inside the loop pass null.
                WaitFor(iInitTimeoutSecs * Timeout, AssertionMsgList, true, 0, statusmsgdatalst, true);

                int stoploop = 0;
                // AutoReset false makes Elapsed fire once. The handler flips stoploop, which the
                // while condition reads on its next check, so the loop ends at the end of the
                // current pass rather than at once. System.Timers.Timer throws ArgumentException
                // for an interval of zero or less, so iEstTimeSecs must exceed iInitTimeoutSecs;
                // otherwise the catch block logs the error and false is returned.
                System.Timers.Timer timer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = true.ToInt32();
                };
                timer.Start();

                // Two flags make the challenge-first switch happen at most once. Started is raised
                // when Auth_Pkt_10 is first seen, and Verified is set after the restart so the
                // search stops.
                bool IsChallengeFirstFlowStarted = false;
                bool IsChallengeFirstVerified = false;

                while (stoploop == false.ToInt32())
                {
                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);

                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }

                    WaitFor(100, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);
                    QiMsgList = GetupdatedQImsgs();

                    if (IsChallengeFirstVerified == false)
                    {
                        // Start Challenge First Flow  
                        AssersionMsg AuthPkt = AssertionMsgList.Find(x => x.AuthPktType == Auth_Pkt_Type.Auth_Pkt_10);            //  Added for PPDE 2.0.

                        // The operator is asked to remove and reconnect the receiver. The restart
                        // below runs in this same pass once the message call returns.
                        if (AuthPkt != null)
                        {
                            IsChallengeFirstFlowStarted = true;

                            FWAppObj.FWHost.ShowMessage("Simple flow is completed. Remove TPR from the Power Transmitter and connect back after 5 seconds then Click Ok to proceed for Challenge First flow", null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                        }
                    }

                    if (IsChallengeFirstFlowStarted == true)
                    {
                        // Starts the Challenge_First section as a single test, then enables
                        // challenge first on the tester, calling TestControlUserEventhandled twice
                        // with a 500 WaitFor between them. The PASSED check below still uses the
                        // assertion list fetched before this restart.
                        StartTestCase_V_1_3((int)TestExecType.SingleTest, CoilType.A4WP, SectionID.Challenge_First, false, false, null, false);

                        objTester.EnableChallangeFirst(true);    //   For Challlenge First.

                        objTester.TestControlUserEventhandled();

                        WaitFor(500, null, false, 0, null, false);

                        objTester.TestControlUserEventhandled();

                        IsChallengeFirstFlowStarted = false;

                        IsChallengeFirstVerified = true;
                    }

                    // The test ends only when exactly iExpectntestRes (one) PASSED assertion is
                    // present; two or more passes present at once do not satisfy this equality.
                    List<AssersionMsg> iCnt = AssertionMsgList.FindAll(x => x.testStatus == TestStatus.PASSED);
                    if (iCnt.Count == iExpectntestRes)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        // Blocks the calling thread for one second between the step update and the
                        // final status line.
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);

                    // This is the second exit besides the timer. Each pass counts once against a
                    // limit of (iEstTimeSecs * 1000) / 180; for example, iEstTimeSecs = 60 allows
                    // 60000 / 180 = 333 passes in integer division. Whichever of the timer or the
                    // counter is reached first ends the loop.
                    iRetrycounts++;
                    if (iRetrycounts > (iEstTimeSecs * Timeout) / 180)
                    {
                        UpdateStatus("‼ BSUT Could not able to get expected message, re-run this test case again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception lands here, including one raised by a bad timer interval; it is
                // logged and false is returned.
                bRet = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs()" + ex.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// Works like the method above, but the trigger is an EndPowerTransfer sent by the tester.
        /// The operator is asked a yes/no question about the receiver's LED, and the answer goes
        /// back through resAfterEPT. Qi messages are fetched from iQImsgCount, the shared field
        /// that waitforexpectedMsgandResponse updates.
        /// </summary>
        public bool waitforvalidMsgs_PPDE_2_0_TC5_10(int iInitTimeoutSecs, int iEstTimeSecs, out DialogResult resAfterEPT, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool bRet = false;
            // The out parameter is set before the try, so every path leaves it defined, including
            // early returns and exceptions; None means the question was never asked.
            resAfterEPT = DialogResult.None;
            try
            {
                UpdateStatus("");

                if (ModuleHelper.ForceStoptestCase)
                {
                    return bRet;
                }
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                {
                    return bRet;
                }

                int iRetrycounts = 0;
                int iExpectntestRes = 1;

                int Timeout = 1000; // This is added to reduce the error in the execution time.

                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                List<QIMsg> QiMsgList = GetupdatedQImsgs(iQImsgCount);
                WaitFor(iInitTimeoutSecs * Timeout, AssertionMsgList, true, 0, statusmsgdatalst, true);

                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = true.ToInt32();
                };
                timer.Start();


                while (stoploop == false.ToInt32())
                {
                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);

                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }

                    WaitFor(100, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);
                    QiMsgList = GetupdatedQImsgs(iQImsgCount);

                    // Only messages flagged IsTesterMsg count, so an EndPowerTransfer from the
                    // other side does not trigger the question.
                    QIMsg EPT = QiMsgList.Find(x => x.IsTesterMsg && x.msgType == MsgType.EndPowerTransfer);

                    if (EPT != null)
                    {
                        // Ask Question to continue
                        if (resAfterEPT == DialogResult.None)
                        {
                            // The surrounding None check stops the question from being asked
                            // twice. Any answer other than None ends the loop at once, skipping
                            // the PASSED check in that pass.
                            resAfterEPT = FWAppObj.FWHost.ShowMessage("Please verify BSUT LED is blinking with RED indicatoin, Click YES if Red blinking is observed otherwise click NO.", null, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                            if (resAfterEPT != DialogResult.None)
                            {
                                break;
                            }
                        }
                    }

                    // Exactly one PASSED assertion ends the wait.
                    List<AssersionMsg> iCnt = AssertionMsgList.FindAll(x => x.testStatus == TestStatus.PASSED);
                    if (iCnt.Count == iExpectntestRes)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);

                    iRetrycounts++;
                    // For example, iEstTimeSecs = 30 gives 30000 / 180 = 166 passes.
                    if (iRetrycounts > (iEstTimeSecs * Timeout) / 180)
                    {
                        UpdateStatus("‼ BSUT Could not able to get expected message, re-run this test case again.");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgs()" + ex.ToString());
            }
            return bRet;
        }



        /// <summary>
        /// Waits for a foreign-object test to end, with more exits than the other methods. It stops
        /// on a PASSED assertion, more than 50 valid pings, a CoilDetached phase directly after a
        /// start or line phase, exactly one FAILED assertion, the retry cap, the timer, or the
        /// maximum temperature passing maxTemp + 2. Unlike the other methods it has no initial
        /// wait, so the timer starts at once. Several exits set a ModuleHelper flag before leaving.
        /// </summary>
        public bool waitforvalidMsgsFOD(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null, int maxTemp = 60, bool retryForPhaseDetach = false)
        {
            bool bRet = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {

                    return bRet;
                }
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                {
                    return bRet;
                }

                int iRetrycounts = 0;
                int iExpectntestRes = 1;
                int Timeout = 1000; // This is added to reduce the error in the execution time.    // Added for PPDE project.

                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                int stoploop = 0;
                // The interval still subtracts iInitTimeoutSecs even though no initial wait was
                // done. With iInitTimeoutSecs = 10 and iEstTimeSecs = 120, the timer fires after
                // 110000 ms.
                System.Timers.Timer timer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = true.ToInt32();
                };
                timer.Start();

                while (stoploop == false.ToInt32())
                {

                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);


                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }

                    WaitFor(100, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                    // Any PASSED assertion ends the wait here, rather than a count of exactly one.
                    if (AssertionMsgList.Find(x => x.testStatus == TestStatus.PASSED) != null)
                    {
                        break;
                    }

                    // Counts valid pings over the refreshed Qi messages. Above 50,
                    // DigitalPingMaxRetry is raised and the loop ends.
                    if (GetValidPingcount(GetupdatedQImsgs()) > 50)
                    {
                        ModuleHelper.DigitalPingMaxRetry = true;
                        break;
                    }

                    // The phase-control list is rebuilt from the refreshed Qi messages on every
                    // pass.
                    List<QIPhaseControl> iReceivedPhases = ModuleHelper.updatePhasestoList(GetupdatedQImsgs());
                    if (iReceivedPhases.Count > 0)
                    {
                        // Each pair is a phase followed directly by CoilDetached, and the received
                        // phases are scanned for that adjacent pair.
                        List<List<Phase_Type>> phases = new List<List<Phase_Type>>
                        {
                            new List<Phase_Type> { Phase_Type.Started, Phase_Type.CoilDetached },
                            new List<Phase_Type> { Phase_Type.Y_line, Phase_Type.CoilDetached },
                            new List<Phase_Type> { Phase_Type.Z_Line, Phase_Type.CoilDetached },
                            new List<Phase_Type> { Phase_Type.X_Line, Phase_Type.CoilDetached }
                        };
                        var rPhases = new List<Phase_Type>();
                        foreach (QIPhaseControl r in iReceivedPhases)
                            rPhases.Add(r.PhaseType);
                        int dCount = 0;
                        foreach (var p in phases)
                        {
                            // A single phase cannot form a pair, so lists of one entry are
                            // skipped.
                            if (rPhases.Count > 1)
                            {
                                for (int x = 0; x < rPhases.Count; x++)
                                {
                                    // The x + 1 < Count test keeps the lookahead in range. Without
                                    // retryForPhaseDetach, the first adjacent match returns at
                                    // once. With it, dCount counts matches over all four patterns
                                    // in this pass and restarts on each pass, but matches still
                                    // present in the rebuilt list are counted again. For example,
                                    // [Started, CoilDetached, X_Line, CoilDetached] gives dCount 2
                                    // and the wait goes on; a fifth match returns.
                                    if (x + 1 < rPhases.Count)
                                        if (rPhases[x] == p[0])
                                            if (rPhases[x + 1] == p[1])
                                                if (retryForPhaseDetach)
                                                {
                                                    dCount++;
                                                    if (dCount >= 5)
                                                    {
                                                        return bRet;
                                                    }
                                                }
                                                else
                                                {
                                                    return bRet;

                                                }
                                }
                            }
                        }
                    }

                    // Exactly one FAILED assertion ends the loop.
                    List<AssersionMsg> iCnt = AssertionMsgList.FindAll(x => x.testStatus == TestStatus.FAILED);
                    if (iCnt.Count == iExpectntestRes)
                    {
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);

                    // Default retry cap is iEstTimeSecs * 1000 / 200; for example, 60 gives 300
                    // passes.
                    int maxcnt = iEstTimeSecs * Timeout / 200;


                    // If the test is foreign object minimum count will calculated based on max retries
                    QIMsg EPT = m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.EndPowerTransfer);
                    // Reads the whole stream list m_StrmSrv.QiMsgList rather than the refreshed
                    // list. While no EndPowerTransfer exists there and more than 20
                    // PhaseControl_0x0F messages do, the cap becomes 180 * 1000 / 200 = 900 passes
                    // whatever iEstTimeSecs is. The cap is recomputed on every pass, so it falls
                    // back once an EndPowerTransfer appears.
                    if (EPT == null)
                    {
                        int PhaseList = m_StrmSrv.QiMsgList.FindAll(x => x.msgType == MsgType.PhaseControl_0x0F).Count;
                        if (PhaseList > 20)
                            maxcnt = 180 * Timeout / 200;
                    }

                    iRetrycounts++;
                    if (iRetrycounts > maxcnt)
                    {
                        break;
                    }



                    // With the default maxTemp of 60, a maximum temperature above 62 sets
                    // fodReachedMaxTemp and returns. This check runs after the retry check, so a
                    // pass that hits the cap exits without reading the temperature.
                    if (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue > maxTemp + 2)
                    {
                        ModuleHelper.fodReachedMaxTemp = true;
                        return bRet;
                    }


                }
            }
            catch (Exception ex)
            {
                bRet = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgsFOD()" + ex.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// Waits for a thermal test. It ends on any PASSED assertion, exactly one FAILED assertion,
        /// the retry cap, the timer, a skip, or the maximum temperature rising more than 12 above
        /// ambient.
        /// </summary>
        public bool waitforvalidMsgsThermalTest(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool bRet = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {
                    return bRet;
                }
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                {
                    return bRet;
                }

                int iRetrycounts = 0;
                int iExpectntestRes = 1;
                int Timeout = 1000;

                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                // The initial wait gets null for the status list, unlike waitforvalidMsgs_9_2_7.
                WaitFor(iInitTimeoutSecs * Timeout, AssertionMsgList, true, 0, null, true);


                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = true.ToInt32();
                };
                timer.Start();


                while (stoploop == false.ToInt32())
                {
                    if (statusmsgdatalst != null)
                    {
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                        // With an empty element list there are no step messages, so each pass
                        // shows the current maximum temperature instead.
                        if (statusmsgdatalst.StatWindowElements.Count() == 0)
                            UpdateStatus("Observed Maximum temperature: " + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue.ToString() + "°C");
                    }



                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }

                    WaitFor(100, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                    if (AssertionMsgList.Find(x => x.testStatus == TestStatus.PASSED) != null)
                    {
                        break;
                    }

                    List<AssersionMsg> iCnt = AssertionMsgList.FindAll(x => x.testStatus == TestStatus.FAILED);
                    if (iCnt.Count == iExpectntestRes)
                    {
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);

                    iRetrycounts++;
                    // For example, iEstTimeSecs = 600 allows 3000 passes.
                    if (iRetrycounts > (iEstTimeSecs * Timeout) / 200)
                    {
                        break;
                    }

                    // The rise check runs only while the ambient reading is above zero. For
                    // example, ambient 25 and maximum 38 give 13 > 12, so fodReachedMaxTemp is set
                    // and the method returns; a rise of exactly 12 keeps waiting.
                    if (FWAppObj.FWHost.RTDataManager.AmbTemperatureValue > 0)
                        if (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue - FWAppObj.FWHost.RTDataManager.AmbTemperatureValue > 12)
                        {
                            ModuleHelper.fodReachedMaxTemp = true;
                            return bRet;
                        }

                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgsFOD()" + ex.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// Runs the thermal wait of waitforvalidMsgsThermalTest plus a one-time chip signature
        /// check on the Auth_Pkt_00 response. A failed check sets UpdateChpSignFailure through the
        /// ref parameter and returns. That flag is only ever set to true here, so the caller must
        /// clear it before the call.
        /// </summary>
        public bool waitforvalidMsgsThermalTest_2_0(int iInitTimeoutSecs, int iEstTimeSecs, ref bool UpdateChpSignFailure, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool bRet = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {
                    return bRet;
                }
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                {
                    return bRet;
                }

                int iRetrycounts = 0;
                int iExpectntestRes = 1;
                int Timeout = 1000;

                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                WaitFor(iInitTimeoutSecs * Timeout, AssertionMsgList, true, 0, null, true);


                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = true.ToInt32();
                };
                timer.Start();


                // Becomes true once the signature check has run, so the check runs at most once
                // per call.
                bool QuavilorChipSignVerified = false;

                while (stoploop == false.ToInt32())
                {
                    if (statusmsgdatalst != null)
                    {
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                        if (statusmsgdatalst.StatWindowElements.Count() == 0)
                            UpdateStatus("Observed Maximum temperature: " + FWAppObj.FWHost.RTDataManager.MaxTemperatureValue.ToString() + "°C");
                    }

                    if (QuavilorChipSignVerified == false)
                    {
                        // Uses the assertion list from the previous pass, because the list is
                        // refreshed later in the loop. Both the assertion and a matching AuthMsg
                        // in m_StrmSrv.AuthMsgList must exist; until both do, the check is retried
                        // on later passes.
                        AssersionMsg PktAssertion = AssertionMsgList.Find(x => x.AuthPktType == Auth_Pkt_Type.Auth_Pkt_00);            //  Added for PPDE 2.0.

                        if (PktAssertion != null)
                        {
                            AuthMsg Auth00Response = m_StrmSrv.AuthMsgList.Find(x => x.AuthMsgType == AuthenticationMsgType.Auth_Pkt_00);

                            if (Auth00Response != null)
                            {
                                CertificateEngine cEngine = new CertificateEngine();

                                // The flag is set only when the response carries elements, so an
                                // empty response is examined again on the next pass rather than
                                // treated as checked.
                                if (Auth00Response.msgElements.Count > 0)
                                {
                                    QuavilorChipSignVerified = true;

                                    // Passes the payload bytes of the signed challenge value and
                                    // of the two ID elements; a false result marks the signature
                                    // failure and stops the wait.
                                    bool bRetCheck = cEngine.VerifyQuavilorChipSignature(ExtensionMethods.GetMsgElement(Auth00Response.msgElements, MsgDecodedEnum.PTx_CHP_Signed_PTx_ChallengeValue_0x71).PayloadBytes, ExtensionMethods.GetMsgElement(Auth00Response.msgElements, MsgDecodedEnum.SI_ID_LSW_0x4D).PayloadBytes, ExtensionMethods.GetMsgElement(Auth00Response.msgElements, MsgDecodedEnum.SI_ID_MSW_0x4E).PayloadBytes);
                                    if (bRetCheck == false)
                                    {
                                        UpdateChpSignFailure = true;
                                        return bRet;
                                    }
                                }

                            }
                        }
                    }

                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }

                    WaitFor(100, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                    if (AssertionMsgList.Find(x => x.testStatus == TestStatus.PASSED) != null)
                    {
                        break;
                    }

                    List<AssersionMsg> iCnt = AssertionMsgList.FindAll(x => x.testStatus == TestStatus.FAILED);
                    if (iCnt.Count == iExpectntestRes)
                    {
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);

                    iRetrycounts++;
                    if (iRetrycounts > (iEstTimeSecs * Timeout) / 200)
                    {
                        break;
                    }

                    // Applies the same rise-over-ambient rule: with a positive ambient reading,
                    // more than 12 above it stops the wait.
                    if (FWAppObj.FWHost.RTDataManager.AmbTemperatureValue > 0)
                        if (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue - FWAppObj.FWHost.RTDataManager.AmbTemperatureValue > 12)
                        {
                            ModuleHelper.fodReachedMaxTemp = true;
                            return bRet;
                        }

                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgsFOD()" + ex.ToString());
            }
            return bRet;
        }

        /// <summary>
        /// FOD wait for the PPDE flow. It ends on any PASSED assertion, exactly one FAILED
        /// assertion, the retry cap, the timer, a skip, or the maximum temperature above maxTemp +
        /// 2. With IsFOInsertPopupRequired set, it also ends after prompting the operator to insert
        /// the foreign object, once a matching PQ_POR packet is seen.
        /// </summary>
        public bool waitforvalidMsgs_PPDE_FOD(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null, int maxTemp = 60, bool IsFOInsertPopupRequired = false)
        {
            bool bRet = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {

                    return bRet;
                }
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                {
                    return bRet;
                }

                int iRetrycounts = 0;
                int iExpectntestRes = 1;
                int Timeout = 1000; // This is added to reduce the error in the execution time.

                // Qi messages are read from iQImsgCount, the shared count that
                // waitforexpectedMsgandResponse updates.
                List<QIMsg> QiMsgList = GetupdatedQImsgs(iQImsgCount);
                List<AssersionMsg> AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);

                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                WaitFor(iInitTimeoutSecs * Timeout, AssertionMsgList, true, 0, null, true);

                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = true.ToInt32();
                };
                timer.Start();

                while (stoploop == false.ToInt32())
                {

                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);



                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);
                    AssertionMsgList = GetupdatedAssertionmsgs(iPrevIndex);
                    QiMsgList = GetupdatedQImsgs(iQImsgCount);


                    // The Count >= 3 test guards the three byte indexes. After the popup the loop
                    // breaks, so the PASSED and FAILED checks of that pass are skipped and false
                    // is returned.
                    if (IsFOInsertPopupRequired)
                        if (QiMsgList.Find(x => x.msgCategory == MsgCategory.PQ_POR && x.PktByteList.Count >= 3 && (x.PktByteList[0] == 0x28 && x.PktByteList[1] == 0x06 && x.PktByteList[2] == 0x2C)) != null)
                        {
                            FWAppObj.FWHost.ShowMessage("Please Insert the Foreign Object into the centered position.", null, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null, false);
                            break;
                        }

                    if (AssertionMsgList.Find(x => x.testStatus == TestStatus.PASSED) != null)
                    {
                        break;
                    }

                    List<AssersionMsg> iCnt = AssertionMsgList.FindAll(x => x.testStatus == TestStatus.FAILED);
                    if (iCnt.Count == iExpectntestRes)
                    {
                        break;
                    }
                    WaitFor(100, AssertionMsgList, true, 0, null, true);

                    iRetrycounts++;
                    // The cap is iEstTimeSecs * 1000 / 200; for example, 90 gives 450 passes.
                    if (iRetrycounts > (iEstTimeSecs * Timeout) / 200)
                    {
                        break;
                    }



                    // For example, maxTemp 45 trips once the maximum temperature passes 47.
                    if (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue > maxTemp + 2)
                    {
                        ModuleHelper.fodReachedMaxTemp = true;
                        return bRet;
                    }

                }
            }
            catch (Exception ex)
            {
                bRet = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgsFOD()" + ex.ToString());
            }
            return bRet;
        }


        /// <summary>
        /// Waits for a message of expectedMsgType and its paired response of type Response, pairing
        /// them through objhelper.GetQImessageResponse keyed on SA1. It returns true only when the
        /// paired response has the Response type; a PowerControlHold_0xF7 reply ends the wait with
        /// false. When expectedMsgType is AnyMsg, no pairing is done. On exit, iQImsgCount is set
        /// to the current stream length, and the other methods pass that value to GetupdatedQImsgs.
        /// </summary>
        public bool waitforexpectedMsgandResponse(int iInitTimeoutSecs, int iEstTimeSecs, MsgType expectedMsgType = MsgType.AnyMsg, MsgType Response = MsgType.AnyMsg, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            bool bRet = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase)
                {

                    return bRet;
                }
                if (TeldeVio.QIHelper.stopTestCase_CoilDetectionMismatch == true)
                {
                    return bRet;
                }

                int iRetrycounts = 0;
                int Timeout = 1000; // This is added to reduce the error in the execution time.

                List<QIMsg> QiMsgList = GetupdatedQImsgs(iQImsgCount);

                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                // The initial wait looks for the specific message pair rather than assertions, and
                // iPrevIndex is forwarded here instead of to an assertion query.
                WaitForSpecificMsg(iInitTimeoutSecs * Timeout, expectedMsgType, Response, null, true, iPrevIndex, null, true);

                int stoploop = 0;
                System.Timers.Timer timer = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * Timeout);
                timer.AutoReset = false;
                timer.Elapsed += delegate (object s, ElapsedEventArgs args)
                {
                    stoploop = true.ToInt32();
                };
                timer.Start();

                while (stoploop == false.ToInt32())
                {
                    // The list is refreshed at the top of each pass, before the 100 wait below, so
                    // matching uses the messages present at the start of the pass.
                    QiMsgList = GetupdatedQImsgs(iQImsgCount);

                    if (statusmsgdatalst != null)
                        validateStatusMsgs(statusmsgdatalst.StatWindowElements);



                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitForSpecificMsg(100, expectedMsgType, Response, null, true, iPrevIndex, null, true);


                    if (expectedMsgType != MsgType.AnyMsg)
                    {
                        List<QIMsg> QiMsgList_ExpectedMsg = QiMsgList.FindAll(x => x.msgType == expectedMsgType);
                        // FindAll never returns null, so this branch is taken whenever Response is
                        // not AnyMsg, even before any expected message exists. In this branch the
                        // retry counter is not advanced, so only a match, the timer or a skip ends
                        // the loop.
                        if (QiMsgList_ExpectedMsg != null && Response != MsgType.AnyMsg)
                        {
                            bool breakloopforthisCase = false;
                            foreach (QIMsg exmsg in QiMsgList_ExpectedMsg)
                            {
                                // Each expected message is paired with its response, and the first
                                // pair with either final type decides the result.
                                QIMsg matched = objhelper.GetQImessageResponse(QiMsgList, exmsg, MsgDecodedEnum.SA1);
                                if (matched != null)
                                {
                                    if (matched.msgType == Response)
                                    {
                                        bRet = true;
                                        breakloopforthisCase = true;
                                        break;

                                    }
                                    else if (matched.msgType == MsgType.PowerControlHold_0xF7)
                                    {
                                        // Records the stream length at this point; it is set again
                                        // just before returning.
                                        iQImsgCount = m_StrmSrv.QiMsgList.Count;
                                        bRet = false;
                                        breakloopforthisCase = true;
                                        break;
                                    }

                                }
                            }
                            if (breakloopforthisCase)
                            {
                                break;
                            }

                        }
                        else
                        {
                            // Reached only when Response is AnyMsg. The pass counts toward
                            // (iEstTimeSecs * 1000) / 200; for example, 40 gives 200 passes.
                            WaitForSpecificMsg(100, expectedMsgType, Response, null, true, iPrevIndex, null, true);
                            iRetrycounts++;
                            if (iRetrycounts > (iEstTimeSecs * Timeout) / 200)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With AnyMsg as the expected type nothing is matched, so the call waits
                        // out the retry cap, the timer or a skip and returns false.
                        WaitFor(100, null, true, 0, null, true);
                        iRetrycounts++;
                        if (iRetrycounts > (iEstTimeSecs * Timeout) / 200)
                        {
                            break;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                bRet = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PD_TesterCommCfg -> waitforvalidMsgsFOD()" + ex.ToString());
            }

            // Sits outside the try, so it also runs after an exception. The early returns for the
            // stop flags leave from inside the try and skip it.
            iQImsgCount = m_StrmSrv.QiMsgList.Count;
            return bRet;
        }
        #endregion
        #endregion

    }
}
