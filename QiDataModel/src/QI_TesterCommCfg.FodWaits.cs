using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace QiDataModel
{
    /// <summary>
    /// Class to host BSUT configuration
    /// </summary>
    public partial class QI_TesterCommCfg
    {
        /// <summary>
        /// Wait for valid ping messages
        /// </summary>
        /// <param name="iInitTimeoutSecs"></param>
        /// <param name="iEstTimeSecs"></param>
        /// <param name="iPrevIndex"></param>
        /// <param name="WaitedSec"></param>
        /// <returns></returns>
        public bool waitforvalidMsgsFOD_detach(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null, int WaitedSec = -1, int maxTemp = 60)
        {
            // Stays false unless the negotiation-data to ping-response timing test below succeeds;
            // every other exit returns false.
            bool brtndataflag = false;
            try
            {
                // Both stop flags are checked only here, before any waiting; inside the loop only
                // IsSkip_testCase is looked at.
                if (ModuleHelper.ForceStoptestCase) return brtndataflag;
                if (QIHelper.stopTestCase_CoilDetectionMismatch) return brtndataflag;

                // The assertion exit compares for equality with this value, so it fires on a pass
                // where exactly one FAIL assertion is present.
                int num_tstatus = 1;
                // MAX_TO_VAL turns seconds into the millisecond values given to WaitFordetach and
                // the timer; iTimeoutCntr counts passes that found negotiation data but no ping
                // response yet.
                int iTimeoutCntr = 0, MAX_TO_VAL = 1000;
                List<QIMsg> lstqidata = GetupdatedQImsgs();
                if (statusmsgdatalst != null)
                {
                    // The step counters are reset before the loop calls validateStatusMsgs with
                    // this StatusMessage, so progress is counted from zero against its
                    // TotalnumberofSteps.
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }
                // Initial wait of iInitTimeoutSecs seconds, e.g. 5 becomes 5000; it is part of the
                // overall budget, which is why the timer below only gets the remaining seconds.
                WaitFordetach(iInitTimeoutSecs * MAX_TO_VAL, MsgType.Propriatry_DataPingResp);

                int boolcheck = 0;
                // The timer covers what is left of the estimated time: iEstTimeSecs 30 and
                // iInitTimeoutSecs 5 give 25000 ms. The interval must be positive, so iEstTimeSecs
                // must exceed iInitTimeoutSecs; otherwise the constructor throws and the catch
                // returns false.
                System.Timers.Timer _ttldata = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * MAX_TO_VAL);
                // One shot: Elapsed sets boolcheck once, the loop ends at its next condition
                // check, and the method returns false unless an earlier exit already fired.
                _ttldata.AutoReset = false;
                _ttldata.Elapsed += ((s, args) => { boolcheck = 1; });
                _ttldata.Start();

                // boolcheck is written by the Elapsed handler, which System.Timers.Timer runs on a
                // thread-pool thread, while this loop reads it on the caller's thread.
                while (boolcheck == 0)
                {
                    if (statusmsgdatalst != null) validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                    // A skip request leaves the loop and returns false.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                    lstqidata = GetupdatedQImsgs();

                    // Position of the first data message of the negotiation phase; the
                    // ping-response search below looks only from there to the end of the list.
                    int iindex = lstqidata.FindIndex(x => x.msgType == MsgType.TYPE_DATA && x.phaseType == Phase_Type.Negotiation_Phase);

                    // Assertions are read from iPrevIndex on, and only those with FAIL status
                    // count toward the exit below.
                    List<AssersionMsg> lstAssMsg = GetupdatedAssertionmsgs(iPrevIndex);
                    List<AssersionMsg> lstAssMsg_fail = lstAssMsg.FindAll(x => x.testStatus == TestStatus.FAIL);
                    if (lstAssMsg_fail.Count == num_tstatus)
                    {
                        // The one-second pause sits between the step update and the status text;
                        // the method then returns false.
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }


                    else if (iindex != -1)
                    {
                        // Sublist starting at the negotiation data message, so First() below is
                        // that message itself.
                        List<QIMsg> lstqimsg = lstqidata.GetRange(iindex, lstqidata.Count - iindex);

                        // First ping response at or after the negotiation data message.
                        QIMsg imsgacktmout = lstqimsg.Find(x => (int)x.msgType == (int)MsgType.Propriatry_DataPingResp);
                        if (imsgacktmout != null)
                        {
                            // With the default WaitedSec of -1 a found ping response decides
                            // nothing, and the pass counter is not advanced, so only the timer, a
                            // phase step, the temperature guard or another exit ends the loop.
                            if (WaitedSec > 0)
                            {
                                // Delay from the negotiation data message to the ping response in
                                // dStartTime units; e.g. starts of 12.0 and 14.5 give 2.5, which
                                // is under a WaitedSec of 3 and returns true, while a delay of 3.5
                                // returns false.
                                double ddatestatus = imsgacktmout.dStartTime - lstqimsg.First().dStartTime;
                                if (ddatestatus < WaitedSec)
                                {
                                    brtndataflag = true;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // This second wait makes a counted pass cover two waits of 100 each.
                            WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                            iTimeoutCntr++;
                            // Cap of iEstTimeSecs * 5 counted passes, e.g. 30 allows 150 before
                            // giving up with false; the product is taken first, so 30 * 1000 / 200
                            // is exactly 150.
                            if (iTimeoutCntr > iEstTimeSecs * MAX_TO_VAL / 200)
                            {
                                break;
                            }
                        }
                    }
                    //Break when FOD
                    List<QIPhaseControl> lstPhase = ModuleHelper.updatePhasestoList(GetupdatedQImsgs());
                    // The phase history is rebuilt from a fresh read and scanned on every pass
                    // that reaches here, whether or not the negotiation branch ran.
                    if (lstPhase.Count > 0)
                    {
                        // Each inner pair is a phase followed directly by DETACH; any adjacent
                        // occurrence of one of these pairs in the phase history ends the wait.
                        List<List<Phase_Type>> lstOpPhase = new List<List<Phase_Type>>() { new List<Phase_Type>() { Phase_Type.Power_Transfer_Phase, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_SM, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_FM, Phase_Type.DETACH } };
                        // Phase types in the order updatePhasestoList returned them; e.g.
                        // [Negotiation_Phase, Power_Transfer_Phase, DETACH] matches the first pair
                        // at index 1.
                        List<Phase_Type> lstOpPhse = new List<Phase_Type>();
                        foreach (var shPhase in lstPhase)
                            lstOpPhse.Add(shPhase.PhaseType);
                        foreach (var lst in lstOpPhase)
                        {
                            // A single phase cannot form a pair, so histories with fewer than two
                            // entries skip the scan.
                            if (lstOpPhse.Count > 1)
                            {
                                for (int iPhaseIdx = 0; iPhaseIdx < lstOpPhse.Count; iPhaseIdx++)
                                {
                                    if ((iPhaseIdx + 1 < lstOpPhse.Count))
                                        if (lstOpPhse[iPhaseIdx] == lst[0])
                                            if (lstOpPhse[iPhaseIdx + 1] == lst[1])
                                            {
                                                // brtndataflag is still false here, because the
                                                // success path leaves by break, so this exit always
                                                // reports false.
                                                return brtndataflag;
                                            }
                                }
                            }
                        }
                    }
                    // Temperature guard: with the default maxTemp of 60, a reading above 62 sets
                    // fodReachedMaxTemp for the caller and returns false.
                    if (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue > maxTemp + 2)
                    {
                        //This is to exit the loop there is no test scenario e.g. 
                        ModuleHelper.fodReachedMaxTemp = true;
                        return brtndataflag;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, including the timer constructor's on a non-positive interval, is
                // logged and turned into false.
                brtndataflag = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, @"PD_TesterCommCfg -> waitforvalidMsgsFOD_detach()" + e);
            }
            return brtndataflag;
        }

        /// <summary>
        /// Waits for a qualifying run of negotiation-phase data messages and returns true when one
        /// is found. Unlike the detach variant it has no WaitedSec timing test and no temperature
        /// guard. It adds an exit on a ring-timeout message after DET_ADD_PEERS_NOTIFY and gives up
        /// after more than 50 valid pings.
        /// </summary>
        public bool waitforvalidMsgsFOD_StablePT_Phase(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null, bool benableCESequence = true)
        {
            bool brtndataflag = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase) return brtndataflag;
                if (QIHelper.stopTestCase_CoilDetectionMismatch) return brtndataflag;

                int num_tstatus = 1;
                int iTimeoutCntr = 0, MAX_TO_VAL = 1000;
                List<QIMsg> lstqidata = GetupdatedQImsgs();
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }
                // Same initial wait and timer budget as the detach variant; iEstTimeSecs must
                // exceed iInitTimeoutSecs for the timer to be created.
                WaitFordetach(iInitTimeoutSecs * MAX_TO_VAL, MsgType.Propriatry_DataPingResp);

                int boolcheck = 0;
                System.Timers.Timer _ttldata = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * MAX_TO_VAL);
                _ttldata.AutoReset = false;
                _ttldata.Elapsed += ((s, args) => { boolcheck = 1; });
                _ttldata.Start();

                while (boolcheck == 0)
                {
                    if (statusmsgdatalst != null) validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                    lstqidata = GetupdatedQImsgs();

                    int iindex = lstqidata.FindIndex(x => x.msgType == MsgType.TYPE_DATA && x.phaseType == Phase_Type.Negotiation_Phase);

                    List<AssersionMsg> lstAssMsg = GetupdatedAssertionmsgs(iPrevIndex);
                    List<AssersionMsg> lstAssMsg_fail = lstAssMsg.FindAll(x => x.testStatus == TestStatus.FAIL);

                    // Searched on the full stream list in m_StrmSrv rather than on lstqidata, and
                    // Find returns the first DET_ADD_PEERS_NOTIFY recorded there.
                    QIMsg iindex_TOUT = m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.DET_ADD_PEERS_NOTIFY);
                    if (iindex_TOUT != null)
                    {
                       // The message right after that notification decides this exit: a
                       // PropriatryTX_STOP_RING_TIMEOUT waits another 500 and returns false, while
                       // a null result fails the ?. comparison and the loop goes on. This check
                       // runs before the assertion check, so it wins when both hold.
                       QIMsg iindex_TOupdated= objhelper.GetImmediateQImsg(m_StrmSrv.QiMsgList, iindex_TOUT, false, MsgDecodedEnum.STRING);
                        if (iindex_TOupdated?.msgType == MsgType.PropriatryTX_STOP_RING_TIMEOUT)
                        {
                            WaitFordetach(500, MsgType.Propriatry_DataPingResp);
                            break;
                        }
                    }

                    //Break out while we received assertion
                    if (lstAssMsg_fail.Count == num_tstatus)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        // The status text here says un-expected; the method still returns false.
                        UpdateStatus("‼ BSUT received un-expected message");
                        break;
                    }
                    else if (iindex != -1)
                    {
                        // All negotiation data messages in the fresh read, not only those after
                        // the first, go to the sequence check.
                        List<QIMsg> lstqimsg = lstqidata.FindAll(x => x.msgType == MsgType.TYPE_DATA && x.phaseType == Phase_Type.Negotiation_Phase);
                        // Without the sequence check this list is never empty here, since iindex
                        // found at least one match, so benableCESequence false returns true on the
                        // first pass that sees negotiation data.
                        List<QIMsg> lstCEmsgs = lstqimsg;
                        if (benableCESequence)
                            lstCEmsgs = objhelper.GetMaxConsitiveCEVal(lstqimsg, 10, new List<double> { -1, 0, 1 });

                        if (lstCEmsgs.Count > 0)
                        {
                            brtndataflag = true;
                            break;
                        }

                        // More than 50 valid pings in a fresh read ends the wait with false; this
                        // is checked only when no qualifying sequence came back.
                        if (GetValidPingcount(GetupdatedQImsgs()) > 50)
                        {
                            break;
                        }
                        else
                        {
                            // Extra wait and counted pass, with the same iEstTimeSecs * 5 cap as
                            // the other variants.
                            WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                            iTimeoutCntr++;
                            if (iTimeoutCntr > iEstTimeSecs * MAX_TO_VAL / 200)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Without negotiation data the same 50-ping limit applies first; in this
                        // variant the phase-pair scan below is reached only on this branch.
                        if (GetValidPingcount(GetupdatedQImsgs()) > 50)
                        {
                            break;
                        }
                        //Break when FOD
                        List<QIPhaseControl> lstPhase = ModuleHelper.updatePhasestoList(GetupdatedQImsgs());
                        if (lstPhase.Count > 0)
                        {
                            List<List<Phase_Type>> lstOpPhase = new List<List<Phase_Type>>() { new List<Phase_Type>() { Phase_Type.Power_Transfer_Phase, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_SM, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_FM, Phase_Type.DETACH } };
                            List<Phase_Type> lstOpPhse = new List<Phase_Type>();
                            foreach (var shPhase in lstPhase)
                                lstOpPhse.Add(shPhase.PhaseType);
                            foreach (var lst in lstOpPhase)
                            {
                                if (lstOpPhse.Count > 1)
                                {
                                    for (int iPhaseIdx = 0; iPhaseIdx < lstOpPhse.Count; iPhaseIdx++)
                                    {
                                        if ((iPhaseIdx + 1 < lstOpPhse.Count))
                                            if (lstOpPhse[iPhaseIdx] == lst[0])
                                                if (lstOpPhse[iPhaseIdx + 1] == lst[1])
                                                {
                                                    // Returns false, since the only path that sets true
                                                    // leaves by break.
                                                    return brtndataflag;
                                                }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions, including a failed timer construction, are logged and give false.
                brtndataflag = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, @"PD_TesterCommCfg -> waitforvalidMsgsFOD_detach()" + e);
            }
            return brtndataflag;
        }

        /// <summary>
        /// Works like waitforvalidMsgsFOD_detach but skips the initial wait and adds the
        /// ring-timeout exit with an 800 wait. On passes without negotiation data it sets
        /// ModuleHelper.DigitalPingMaxRetry after more than 50 valid pings and applies a counted
        /// phase-pair rule, before the temperature guard.
        /// </summary>
        public bool waitforvalidMsgsFOD_FOD_NAK_Skip(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null, int WaitedSec = -1, int maxTemp = 60)
        {
            bool brtndataflag = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase) return brtndataflag;
                if (QIHelper.stopTestCase_CoilDetectionMismatch) return brtndataflag;

                int num_tstatus = 1;
                int iTimeoutCntr = 0, MAX_TO_VAL = 1000;
                List<QIMsg> lstqidata = GetupdatedQImsgs();
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                int boolcheck = 0;
                // No WaitFordetach precedes the timer here, yet its interval still subtracts
                // iInitTimeoutSecs, so the loop's budget is iEstTimeSecs minus iInitTimeoutSecs
                // seconds, e.g. 30 and 5 give 25000 ms.
                System.Timers.Timer _ttldata = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * MAX_TO_VAL);
                _ttldata.AutoReset = false;
                _ttldata.Elapsed += ((s, args) => { boolcheck = 1; });
                _ttldata.Start();

                while (boolcheck == 0)
                {
                    if (statusmsgdatalst != null) validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                    lstqidata = GetupdatedQImsgs();

                    int iindex = lstqidata.FindIndex(x => x.msgType == MsgType.TYPE_DATA && x.phaseType == Phase_Type.Negotiation_Phase);

                    List<AssersionMsg> lstAssMsg = GetupdatedAssertionmsgs(iPrevIndex);
                    List<AssersionMsg> lstAssMsg_fail = lstAssMsg.FindAll(x => x.testStatus == TestStatus.FAIL);

                    QIMsg iindex_TOUT = m_StrmSrv.QiMsgList.Find(x => x.msgType == MsgType.DET_ADD_PEERS_NOTIFY);
                    if (iindex_TOUT != null)
                    {
                        // Same ring-timeout exit as the stable power-transfer variant, but it
                        // waits 800 before returning false.
                        QIMsg iindex_TOupdated = objhelper.GetImmediateQImsg(m_StrmSrv.QiMsgList, iindex_TOUT, false, MsgDecodedEnum.STRING);
                        if (iindex_TOupdated?.msgType == MsgType.PropriatryTX_STOP_RING_TIMEOUT)
                        {
                            WaitFordetach(800, MsgType.Propriatry_DataPingResp);
                            break;
                        }
                    }

                    //Break out while we received assertion
                    if (lstAssMsg_fail.Count == num_tstatus)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }
                    else if (iindex != -1)
                    {
                        // Sublist from the negotiation data message, so First() is that message
                        // and the delay below is measured from it.
                        List<QIMsg> lstqimsg = lstqidata.GetRange(iindex, lstqidata.Count - iindex);

                        QIMsg imsgacktmout = lstqimsg.Find(x => (int)x.msgType == (int)MsgType.Propriatry_DataPingResp);
                        if (imsgacktmout != null)
                        {
                            if (WaitedSec > 0)
                            {
                                // Same timing test as the detach variant: a delay under WaitedSec
                                // returns true, otherwise false; with WaitedSec at or below zero
                                // nothing happens and the loop goes on.
                                double ddatestatus = imsgacktmout.dStartTime - lstqimsg.First().dStartTime;
                                if (ddatestatus < WaitedSec)
                                {
                                    brtndataflag = true;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                            iTimeoutCntr++;
                            // Caps counted passes at iEstTimeSecs * 5, then returns false.
                            if (iTimeoutCntr > iEstTimeSecs * MAX_TO_VAL / 200)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Past 50 valid pings, DigitalPingMaxRetry is set so the caller can tell
                        // why false came back.
                        if (GetValidPingcount(GetupdatedQImsgs()) > 50)
                        {
                            ModuleHelper.DigitalPingMaxRetry = true;
                            brtndataflag = false;
                            break;
                        }
                        //Break when FOD
                        List<QIPhaseControl> lstPhase = ModuleHelper.updatePhasestoList(GetupdatedQImsgs());
                        if (lstPhase.Count > 0)
                        {
                            List<List<Phase_Type>> lstOpPhase = new List<List<Phase_Type>>() { new List<Phase_Type>() { Phase_Type.Power_Transfer_Phase, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_SM, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_FM, Phase_Type.DETACH } };
                            List<Phase_Type> lstOpPhse = new List<Phase_Type>();
                            foreach (var shPhase in lstPhase)
                                lstOpPhse.Add(shPhase.PhaseType);
                            // iMatchCount is declared inside the pass, so matches are counted
                            // afresh for each new phase history, not carried across passes.
                            int iMatchCount = 0;
                            foreach (var lst in lstOpPhase)
                            {
                                if (lstOpPhse.Count > 1)
                                {
                                    for (int iPhaseIdx = 0; iPhaseIdx < lstOpPhse.Count; iPhaseIdx++)
                                    {
                                        if ((iPhaseIdx + 1 < lstOpPhse.Count))
                                            if (lstOpPhse[iPhaseIdx] == lst[0])
                                                if (lstOpPhse[iPhaseIdx + 1] == lst[1])
                                                {
                                                    // A FOD_FM to DETACH step ends the wait at once,
                                                    // while other pairs end it only on the third match.
                                                    // Example: [Power_Transfer_Phase, DETACH,
                                                    // Power_Transfer_Phase, DETACH, FOD_SM, DETACH]
                                                    // counts two Power_Transfer_Phase matches, then the
                                                    // FOD_SM match makes 3 and returns false; a history
                                                    // with only the two Power_Transfer_Phase steps keeps
                                                    // waiting.
                                                    if (lstOpPhse[iPhaseIdx] == Phase_Type.FOD_FM && lstOpPhse[iPhaseIdx + 1] == Phase_Type.DETACH)
                                                        return brtndataflag;
                                                    iMatchCount++;
                                                    if (iMatchCount > 2)
                                                        return brtndataflag;
                                                }
                                    }
                                }
                            }
                        }
                    }
                    // Reached on every pass that did not leave earlier, including passes that took
                    // the negotiation branch.
                    if (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue > maxTemp + 2)
                    {
                        //This is to exit the loop there is no test scenario e.g. 
                        ModuleHelper.fodReachedMaxTemp = true;
                        return brtndataflag;
                    }


                }
            }
            catch (Exception e)
            {
                brtndataflag = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, @"PD_TesterCommCfg -> waitforvalidMsgsFOD_detach()" + e);
            }
            return brtndataflag;
        }



        /// <summary>
        /// UW-DV2:: Valid ping checks before FOD
        /// </summary>
        /// <param name="iInitTimeoutSecs"></param>
        /// <param name="iEstTimeSecs"></param>
        /// <param name="iPrevIndex"></param>
        /// <param name="iqimsgindex"></param>
        /// <param name="statusmsgdatalst"></param>
        /// <param name="WaitedSec"></param>
        /// <param name="maxTemp"></param>
        /// <returns></returns>
        public bool waitforvalidMsgsFOD_PrePower(int iInitTimeoutSecs, int iEstTimeSecs, int iPrevIndex = 0, int iqimsgindex = 0, StatusMessage statusmsgdatalst = null, int WaitedSec = -1, int maxTemp = 60)
        {

            // Every message read here passes iqimsgindex to GetupdatedQImsgs, so the negotiation,
            // ping and phase checks all use the list that call returns for that index. There is no
            // initial wait, no ring-timeout exit and no ping-count limit.
            bool brtndataflag = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase) return brtndataflag;
                if (QIHelper.stopTestCase_CoilDetectionMismatch) return brtndataflag;

                int num_tstatus = 1;
                int iTimeoutCntr = 0, MAX_TO_VAL = 1000;
                List<QIMsg> lstqidata = GetupdatedQImsgs(iqimsgindex);
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                int boolcheck = 0;
                // The timer interval is iEstTimeSecs minus iInitTimeoutSecs seconds even though
                // nothing waits for iInitTimeoutSecs first; the difference must be positive.
                System.Timers.Timer _ttldata = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * MAX_TO_VAL);
                _ttldata.AutoReset = false;
                _ttldata.Elapsed += ((s, args) => { boolcheck = 1; });
                _ttldata.Start();

                while (boolcheck == 0)
                {
                    if (statusmsgdatalst != null) validateStatusMsgs(statusmsgdatalst.StatWindowElements);
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }
                    WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                    lstqidata = GetupdatedQImsgs(iqimsgindex);

                    int iindex = lstqidata.FindIndex(x => x.msgType == MsgType.TYPE_DATA && x.phaseType == Phase_Type.Negotiation_Phase);

                    List<AssersionMsg> lstAssMsg = GetupdatedAssertionmsgs(iPrevIndex);
                    List<AssersionMsg> lstAssMsg_fail = lstAssMsg.FindAll(x => x.testStatus == TestStatus.FAIL);

                    //Break out while we received assertion
                    if (lstAssMsg_fail.Count == num_tstatus)
                    {
                        UpdatetestCurrentStep("Test: " + QIHelper.CurrentTestID + ": Ended");
                        Thread.Sleep(1000);
                        UpdateStatus("‼ BSUT received expected message");
                        break;
                    }
                    else if (iindex != -1)
                    {
                        // Sublist from the first negotiation data message, so the delay below is
                        // measured from it.
                        List<QIMsg> lstqimsg = lstqidata.GetRange(iindex, lstqidata.Count - iindex);

                        QIMsg imsgacktmout = lstqimsg.Find(x => (int)x.msgType == (int)MsgType.Propriatry_DataPingResp);
                        if (imsgacktmout != null)
                        {
                            if (WaitedSec > 0)
                            {
                                // Delay test as in the other variants: under WaitedSec gives true,
                                // otherwise false; a WaitedSec at or below zero skips it.
                                double ddatestatus = imsgacktmout.dStartTime - lstqimsg.First().dStartTime;
                                if (ddatestatus < WaitedSec)
                                {
                                    brtndataflag = true;
                                    break;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            WaitFordetach(100, MsgType.Propriatry_DataPingResp);
                            iTimeoutCntr++;
                            if (iTimeoutCntr > iEstTimeSecs * MAX_TO_VAL / 200)
                            {
                                break;
                            }
                        }
                    }



                    //Break when FOD
                    List<QIPhaseControl> lstPhase = ModuleHelper.updatePhasestoList(GetupdatedQImsgs(iqimsgindex));
                    // The phase scan runs on every pass, as in the detach variant, but with the
                    // counted rule: FOD_FM then DETACH returns at once, other pairs return on the
                    // third match within one history.
                    if (lstPhase.Count > 0)
                    {
                        List<List<Phase_Type>> lstOpPhase = new List<List<Phase_Type>>() { new List<Phase_Type>() { Phase_Type.Power_Transfer_Phase, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_SM, Phase_Type.DETACH }, new List<Phase_Type>() { Phase_Type.FOD_FM, Phase_Type.DETACH } };
                        List<Phase_Type> lstOpPhse = new List<Phase_Type>();
                        foreach (var shPhase in lstPhase)
                            lstOpPhse.Add(shPhase.PhaseType);
                        int iMatchCount = 0;
                        foreach (var lst in lstOpPhase)
                        {
                            if (lstOpPhse.Count > 1)
                            {
                                for (int iPhaseIdx = 0; iPhaseIdx < lstOpPhse.Count; iPhaseIdx++)
                                {
                                    if ((iPhaseIdx + 1 < lstOpPhse.Count))
                                        if (lstOpPhse[iPhaseIdx] == lst[0])
                                            if (lstOpPhse[iPhaseIdx + 1] == lst[1])
                                            {
                                                if (lstOpPhse[iPhaseIdx] == Phase_Type.FOD_FM && lstOpPhse[iPhaseIdx + 1] == Phase_Type.DETACH)
                                                    return brtndataflag;
                                                iMatchCount++;
                                                if (iMatchCount > 2)
                                                    return brtndataflag;
                                            }
                                }
                            }
                        }
                    }


                    // With maxTemp 60 the guard trips above 62, sets fodReachedMaxTemp and returns
                    // false.
                    if (FWAppObj.FWHost.RTDataManager.MaxTemperatureValue > maxTemp + 2)
                    {
                        //This is to exit the loop there is no test scenario e.g. 
                        ModuleHelper.fodReachedMaxTemp = true;
                        return brtndataflag;
                    }


                }
            }
            catch (Exception e)
            {
                brtndataflag = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, @"PD_TesterCommCfg -> waitforvalidMsgsFOD_detach()" + e);
            }
            return brtndataflag;
        }





        /// <summary>
        /// Wait for valid message for UW-DV2
        /// </summary>
        /// <param name="iInitTimeoutSecs"></param>
        /// <param name="iEstTimeSecs"></param>
        /// <param name="iPrevIndex"></param>
        /// <returns></returns>
        public bool waitforexpectedMsgandResponse_multiple(int iInitTimeoutSecs, int iEstTimeSecs, out bool isResponseCheck, MsgType expectedMsgType = MsgType.END_TEST_COMMAND, MsgType Response = MsgType.END_TEST_COMMAND, int iPrevIndex = 0, StatusMessage statusmsgdatalst = null)
        {
            // isResponseCheck becomes true only when the responses to the expected message include
            // Response; every other exit leaves it false.
            bool brtndataflag = false; isResponseCheck = false;
            try
            {
                if (ModuleHelper.ForceStoptestCase) return brtndataflag;
                if (QIHelper.stopTestCase_CoilDetectionMismatch) return brtndataflag;

                int iTimeoutCntr = 0, MAX_TO_VAL = 1000;
                // iQImsgCount is a shared field used as the read position; every exit after the
                // stop-flag checks sets it to the stream list count, so the next call reads from
                // where this one stopped.
                List<QIMsg> lstqidata = GetupdatedQImsgs(iQImsgCount);
                if (statusmsgdatalst != null)
                {
                    iFinishedSteps = 0;
                    itotalstepIDs = statusmsgdatalst.TotalnumberofSteps;
                }

                int boolcheck = 0;
                // No initial wait precedes the timer, and its interval is still iEstTimeSecs minus
                // iInitTimeoutSecs seconds, which must be positive.
                System.Timers.Timer _ttldata = new System.Timers.Timer((iEstTimeSecs - iInitTimeoutSecs) * MAX_TO_VAL);
                _ttldata.AutoReset = false;
                _ttldata.Elapsed += ((s, args) => { boolcheck = 1; });
                _ttldata.Start();

                while (boolcheck == 0)
                {
                    // The list is read before the wait below, so each pass inspects messages as
                    // they stood at the start of that pass.
                    lstqidata = GetupdatedQImsgs(iQImsgCount);
                    if (statusmsgdatalst != null) validateStatusMsgs(statusmsgdatalst.StatWindowElements);

                    if (ModuleHelper.IsSkip_testCase)
                    {
                        break;
                    }

                    // WaitForSpecificMsg_multiple gets both types and iPrevIndex; its return value
                    // is not used here, so it acts as the per-pass wait.
                    WaitForSpecificMsg_multiple(100, expectedMsgType, Response, null, true, iPrevIndex);
                    // END_TEST_COMMAND is the default for both types and acts as none: with no
                    // expected type the loop only waits and counts passes until the cap or the
                    // timer.
                    if (expectedMsgType != MsgType.END_TEST_COMMAND)
                    {
                        // Every occurrence of the expected type is collected, and the time checks
                        // below all measure from the last one.
                        List<QIMsg> imsg = lstqidata.FindAll(x => x.msgType == expectedMsgType);
                        //variable Resonse indicated either Ack or NAK is expected
                        if (imsg?.Count > 0 && Response != MsgType.END_TEST_COMMAND)
                        {
                            List<MsgType> lst = new List<MsgType>();
                            foreach (QIMsg mssge in imsg)
                            {
                                // Collects the type of each request's response, skipping requests
                                // that have none yet.
                                QIMsg imsgresp = objhelper.GetQImessageResponse(lstqidata, mssge, MsgDecodedEnum.STRING);
                                if (imsgresp != null)
                                    lst.Add(imsgresp.msgType);
                            }

                            //Break out if we encountered ping messages and resposne
                            QIMsg imsgPingResp = lstqidata.Find(x => (int)x.msgType == (int)MsgType.Propriatry_DataPingResp && x.dStartTime > imsg.Last().dStartTime);

                            // The checks run in a fixed order, and the first that holds decides: a
                            // ping response after the last request with no negotiation PWR_TX_INFO
                            // after it gives true; then a matching response gives true with
                            // isResponseCheck; then more than one PowerSendFail gives false; then
                            // a negotiation PWR_TX_INFO after the last request gives false. If
                            // none holds, the loop goes on without advancing the pass counter.
                            if (imsgPingResp != null)
                            {
                                QIMsg imsgPowTx = lstqidata.Find(x => (int)x.msgType == (int)MsgType.PWR_TX_INFO && x.phaseType == Phase_Type.Negotiation_Phase && x.dStartTime > imsg.Last().dStartTime);
                                if (imsgPowTx == null)
                                {
                                    // The read position moves to the end of the stream list before
                                    // returning, so the next call skips what was just matched.
                                    iQImsgCount = m_StrmSrv.QiMsgList.Count;
                                    brtndataflag = true;
                                    return brtndataflag;
                                }
                            }
                            // Example: a request at 10.0 whose response list holds Response
                            // returns true even if a later PWR_TX_INFO exists, because this check
                            // comes before the PWR_TX_INFO exit.
                            if (lst.Contains(Response))
                            {
                                isResponseCheck = true;
                                iQImsgCount = m_StrmSrv.QiMsgList.Count;
                                brtndataflag = true;
                                return brtndataflag;
                            }
                            // One PowerSendFail response is tolerated; a second among the
                            // responses ends the wait with false.
                            if (lst.FindAll(x => x == MsgType.PowerSendFail).Count > 1)
                            {
                                iQImsgCount = m_StrmSrv.QiMsgList.Count;
                                brtndataflag = false;
                                return brtndataflag;
                            }

                            // Same query as imsgPowTx above; it matches here only after the ping
                            // check failed to find a ping response or found one followed by this
                            // PWR_TX_INFO.
                            QIMsg imsgrespNeg = lstqidata.Find(x => (int)x.msgType == (int)MsgType.PWR_TX_INFO && x.phaseType == Phase_Type.Negotiation_Phase && x.dStartTime > imsg.Last().dStartTime);

                            //Break out if we receabka PWR_TX after BskPower
                            if (imsgrespNeg != null)
                            {
                                iQImsgCount = m_StrmSrv.QiMsgList.Count;
                                brtndataflag = false;
                                return brtndataflag;
                            }
                        }
                        else
                        {
                            // Reached when no expected message exists yet, or when Response is
                            // END_TEST_COMMAND; in both cases the loop only waits, counts the pass
                            // and stops at the iEstTimeSecs * 5 cap or the timer, returning false.
                            WaitForSpecificMsg_multiple(100, expectedMsgType, Response, null, true, iPrevIndex);
                            iTimeoutCntr++;
                            if (iTimeoutCntr > iEstTimeSecs * MAX_TO_VAL / 200)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // With no expected type a plain WaitFor paces the loop; the same pass cap
                        // applies.
                        WaitFor(100);
                        iTimeoutCntr++;
                        if (iTimeoutCntr > iEstTimeSecs * MAX_TO_VAL / 200)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                brtndataflag = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, @"PD_TesterCommCfg -> waitforvalidMsgsFOD()" + e);
            }
            // Runs after a break, the timer or an exception, so the read position moves to the end
            // of the stream list even when the result is false.
            iQImsgCount = m_StrmSrv.QiMsgList.Count;
            return brtndataflag;
        }
    }
}
