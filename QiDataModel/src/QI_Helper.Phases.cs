/*
 * Checks a captured trace of protocol phases, each a QIPhaseControl holding time-stamped QIMsg
 * packets, and finds phases and packets in that trace for test cases. Validators compare packet
 * order, types, preamble counts and the gaps between packets against expected values. They write
 * PASS, FAIL or INCONCLUSIVE plus a description into the QITestResult they are given, often tying
 * it to a packet index and time span through ModuleHelper.Map_TestResult_Index_Timing. Finder
 * methods scan the phase list forward or backward from a start index, filtering on phase type,
 * packet count, a contained message type, a load assertion or a channel voltage read from
 * FWHost.RTDataManager. Packet times are in seconds, so millisecond limits are scaled by 1000
 * before comparing, and the expected phase sequence for the power transfer checks depends on
 * QIHelper._dutProfile.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel
{
    public partial class QI_Helper
    {
        /// <summary>
        /// Needs at least two packets: the first a Digital_Ping and the second a SignalStrength.
        /// The wake time is the gap from the ping's stop to the signal strength packet's header
        /// start, converted from seconds to milliseconds. Only the pass path sets the return value
        /// to true, and Qitestobj must not be null because every path writes to it.
        /// </summary>
        public bool ValidatepingPhase(QITestResult Qitestobj, QIPhaseControl qIPhase, double twakeTime_ms = 40, double itol = 0.25)
        {
            bool status = false;
            if (qIPhase != null)
            {
                // A null qIMsgs makes the null-conditional comparison false, so a missing list
                // takes the insufficient-messages branch just like a list with fewer than two
                // packets.
                if (qIPhase.qIMsgs?.Count >= 2)
                {
                    // The two type checks are independent, so a wrong first and a wrong second
                    // packet record two FAIL descriptions, and the else branch below then adds a
                    // third.
                    if (qIPhase.qIMsgs[0].msgType != MsgType.Digital_Ping)
                    {
                        Qitestobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        Qitestobj.UpdateTestDesc("Tester failed to send Digital Ping");
                    }

                    if (qIPhase.qIMsgs[1].msgType != MsgType.SignalStrength)
                    {
                        Qitestobj.UpdateTestResult(TestResult.FAIL);
                        Qitestobj.UpdateTestDesc("Tester failed to send Signal Strength");
                    }

                    if (qIPhase.qIMsgs[1].msgType == MsgType.SignalStrength && qIPhase.qIMsgs[0].msgType == MsgType.Digital_Ping)
                    {
                        // Math.Abs makes the gap positive whichever time is larger, so a header
                        // start 0.040 s before the ping stop still measures 40 ms.
                        var measuredtwakeTime = Math.Abs(qIPhase.qIMsgs[1].dStartheaderTime - qIPhase.qIMsgs[0].dStopTime) * 1000;
                        // Both bounds are exclusive; with twakeTime_ms 40 and itol 0.25 the
                        // accepted range is 39.75 < t < 40.25, so 40.1 passes while exactly 40.25
                        // fails.
                        if (measuredtwakeTime > (twakeTime_ms - itol) && measuredtwakeTime < (twakeTime_ms + itol))
                        {
                            Qitestobj.UpdateTestResult(TestResult.PASS);
                            // The description shows the ± tolerance only when itol differs from
                            // its default; with the default only the nominal limit is printed.
                            // Dividing measuredtwakeTime by 1000 hands FormatTime the value back
                            // in seconds.
                            if (itol != 0.25)
                                Qitestobj.UpdateTestDesc($"Tester sent Signal Strength packet in Twake time interval, measured time is  {ModuleHelper.FormatTime(measuredtwakeTime / 1000, AppFrameWork.Units.US)} Limit : [{twakeTime_ms.ToString()} ± {itol}]ms.");
                            else
                                Qitestobj.UpdateTestDesc("Tester sent Signal Strength packet in Twake time interval, measured time is  :" + ModuleHelper.FormatTime(measuredtwakeTime / 1000, AppFrameWork.Units.US) + " Limit :" + twakeTime_ms.ToString() + "ms.");
                            status = true;
                        }
                        else
                        {
                            Qitestobj.UpdateTestResult(TestResult.FAIL);
                            Qitestobj.UpdateTestDesc("Tester failed to send Signal Strength packet with in Twake time interval, measured time is  :" + ModuleHelper.FormatTime(measuredtwakeTime / 1000, AppFrameWork.Units.US) + " Expected is :" + twakeTime_ms.ToString() + "ms.");
                        }

                        // Runs on pass and fail alike, linking the result to the signal strength
                        // packet over the span from the ping stop to that packet's header start.
                        ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, qIPhase.qIMsgs[1].GlobalPktIndex, qIPhase.qIMsgs[0].dStopTime, qIPhase.qIMsgs[1].dStartheaderTime);
                    }
                    else
                    {
                        Qitestobj.UpdateTestResult(TestResult.FAIL);
                        Qitestobj.UpdateTestDesc("BSUT is not detected.");
                    }
                }
                else
                {
                    Qitestobj.UpdateTestResult(TestResult.FAIL);
                    Qitestobj.UpdateTestDesc("Insufficient messages in ping phase.");
                    Qitestobj.UpdateTestDesc("BSUT could not enter into ping phase.");
                }
            }
            else
            {
                Qitestobj.UpdateTestResult(TestResult.FAIL);
                Qitestobj.UpdateTestDesc("BSUT could not enter into ping phase.");
            }

            return status;
        }

        /// <summary>
        /// Checks only the first packet that is neither a Digital_Ping nor an Analog_Ping; both
        /// branches break after it, so later packets are never examined. If the phase holds only
        /// ping packets or none at all, no result is written and false is returned. qIPhase and its
        /// qIMsgs must not be null, as both are dereferenced without a check.
        /// </summary>
        public bool ValidatePreamble(QITestResult Qitestobj, QIPhaseControl qIPhase, int preamblebits)
        {
            bool status = false;
            for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
            {
                if (qIPhase.qIMsgs[i].msgType != MsgType.Digital_Ping && qIPhase.qIMsgs[i].msgType != MsgType.Analog_Ping)
                {
                    // Example: preamblebits 11 and a first non-ping packet with PreambleCount 12
                    // gives FAIL and returns false; a count of 11 gives PASS and returns true.
                    if (qIPhase.qIMsgs[i].PreambleCount != preamblebits)
                    {
                        Qitestobj.UpdateTestResult(TestResult.FAIL);
                        Qitestobj.UpdateTestDesc("Message preamble count is not matching, sent preamble count is :" + qIPhase.qIMsgs[i].PreambleCount + " Expected count is " + preamblebits);
                        ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, qIPhase.qIMsgs[i].GlobalPktIndex, qIPhase.qIMsgs[i].dStartTime, qIPhase.qIMsgs[i].dStopTime);
                        break;
                    }
                    else
                    {
                        Qitestobj.UpdateTestResult(TestResult.PASS);
                        Qitestobj.UpdateTestDesc("Message Preamble Count is :" + qIPhase.qIMsgs[i].PreambleCount + " Expected count is " + preamblebits);
                        ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, qIPhase.qIMsgs[i].GlobalPktIndex, qIPhase.qIMsgs[i].dStartTime, qIPhase.qIMsgs[i].dStopTime);
                        status = true;
                        break;
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// expectedmsgs lists message types in the order they must appear and must hold at least
        /// one entry, since expectedmsgs[0] is read unconditionally. Each packet matching the next
        /// expected type has its timing checked against the previous matched packet; the first
        /// mismatch writes FAIL and stops the scan. The return value is whatever the last timing
        /// check returned, so an earlier timing failure is overwritten in it by a later pass, and
        /// it stays false when no pair was timed. An empty phase gives INCONCLUSIVE.
        /// </summary>
        public bool ValidateIdentificationAndConfigurationPhase(QITestResult Qitestobj, QIPhaseControl qIPhase, List<TeldeVio.MsgType> expectedmsgs, double dTsilentorTstart_ms = 14, bool IstSilent = false, double tol_ms = 0.25)
        {
            bool status = false;
            QIMsg qimsgToValidate = null;
            if (qIPhase.qIMsgs.Count > 0)
            {
                int imsgcount = 0;
                qimsgToValidate = qIPhase.qIMsgs[0];
                // If the first packet is not the first expected type, the counter stays at 0 and
                // the next packet is compared with expectedmsgs[0], yet the first packet is still
                // used as the timing reference.
                if (qimsgToValidate.msgType == expectedmsgs[imsgcount]) imsgcount = 1;

                for (int i = 1; i < qIPhase.qIMsgs.Count; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == expectedmsgs[imsgcount])
                    {
                        // Millisecond arguments are divided by 1000 because packet times are in
                        // seconds, so the default 14 ms gap becomes 0.014 and the 0.25 ms
                        // tolerance becomes 0.00025. IstSilent is inverted before it is passed on.
                        status = validateTimingbetweenMsgs(Qitestobj, qimsgToValidate, qIPhase.qIMsgs[i], dTsilentorTstart_ms / 1000, !IstSilent, tol_ms / 1000, false);
                        imsgcount++;
                        // Trace with expected [A, B, C] and packets A, B, C: A sets the counter to
                        // 1, B is timed against A and raises it to 2, and C is timed against B and
                        // raises it to 3. That equals the count, so C is mapped to the result and
                        // the loop ends.
                        if (imsgcount == expectedmsgs.Count)
                        {
                            ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, qIPhase.qIMsgs[i].GlobalPktIndex, qIPhase.qIMsgs[i].dStartTime, qIPhase.qIMsgs[i].dStopTime);
                            break;
                        }

                        // Only a matched packet becomes the reference, so each timing check spans
                        // two consecutive expected messages.
                        qimsgToValidate = qIPhase.qIMsgs[i];
                    }
                    else
                    {
                        // A packet of any other type ends the scan at once; extra packets between
                        // expected ones are not skipped over.
                        Qitestobj.UpdateTestResult(TestResult.FAIL);
                        Qitestobj.UpdateTestDesc("Tester Sent Unexpected message :" + qIPhase.qIMsgs[i].msgType.ToString() + ", expected message is :" + expectedmsgs[imsgcount].ToString());
                        ModuleHelper.Map_TestResult_Index_Timing(Qitestobj, qIPhase.qIMsgs[i].GlobalPktIndex, qIPhase.qIMsgs[i].dStartTime, qIPhase.qIMsgs[i].dStopTime);
                        break;
                    }
                }
            }
            else
            {
                Qitestobj.UpdateTestResult(TestResult.INCONCLUSIVE);
                Qitestobj.UpdateTestDesc("BSUT could not enter into Idenification and configuration phase");
            }

            return status;
        }

        /// <summary>
        /// Forwards the phase's packet list, the rectified voltage, a fixed 0, the tolerance
        /// percentage and the EPP flag to ValidateControlErrormsg. status starts as true and is
        /// never changed, so this method returns true whatever that check finds.
        /// </summary>
        public bool ValidatePowerTransferPhase(QITestResult Qitestobj, TeldeVio.QIPhaseControl qIPhase, double dRectifedVoltage, int iTolerancePercentage = 2, bool iSEPP = true)
        {
            bool status = true;
            ValidateControlErrormsg(Qitestobj, qIPhase.qIMsgs, dRectifedVoltage, 0, iTolerancePercentage, iSEPP);

            return status;
        }

        /// <summary>
        /// Always returns true without looking at its arguments or writing a result.
        /// </summary>
        public bool ValidateNegotiationPhase(QITestResult Qitestobj, QIPhaseControl qIPhase)
        {
            return true;
        }

        /// <summary>
        /// Verifies that the phases just before the first PTC_Detect phase are, in order, those in
        /// checkphases, and writes a FAIL naming the first missing phase when they are not. status
        /// is never set to true, so the return value is always false and only Qitestobj carries the
        /// outcome.
        /// </summary>
        public bool Get_PTC_Failure(QITestResult Qitestobj, List<TeldeVio.QIPhaseControl> qIphases, bool isEPP = false)
        {
            bool status = false;
            int idetectind = qIphases.FindIndex(x => x.PhaseType == TeldeVio.Phase_Type.PTC_Detect);

            List<TeldeVio.Phase_Type> checkphases = new List<TeldeVio.Phase_Type>() { TeldeVio.Phase_Type.Selection, TeldeVio.Phase_Type.Ping_Phase, TeldeVio.Phase_Type.PTC_Detect };
            // The longer sequence with Idetification and Configuration applies only when the
            // profile is EPP_15W or EPP_35W and isEPP is true; & evaluates both operands but gives
            // the same result as && here.
            if ((QIHelper._dutProfile == DutProfile.EPP_15W || QIHelper._dutProfile == DutProfile.EPP_35W) & isEPP)
                checkphases = new List<TeldeVio.Phase_Type>() { TeldeVio.Phase_Type.Selection, TeldeVio.Phase_Type.Ping_Phase, TeldeVio.Phase_Type.Idetification, TeldeVio.Phase_Type.Configuration, TeldeVio.Phase_Type.PTC_Detect };
            int ipctIndx = 0;

            if (idetectind >= 0)
            {
                // The first PTC_Detect must have more than checkphases.Count phases before it.
                // With the three-phase sequence its index must be at least 4; otherwise the
                // sequence is reported as improper even when the preceding phases are right.
                if ((idetectind - checkphases.Count) > 0 && (idetectind - checkphases.Count) < qIphases.Count)
                {
                    // Walks backwards from PTC_Detect, matching each phase against checkphases
                    // from its end. Example with idetectind 5 and [Selection, Ping_Phase,
                    // PTC_Detect]: index 5 is compared with PTC_Detect, 4 with Ping_Phase and 3
                    // with Selection, and the loop stops once all three have matched.
                    for (int i = idetectind; i > 0; i--)
                    {
                        ipctIndx++;
                        if (qIphases[i].PhaseType != checkphases[checkphases.Count - ipctIndx])
                        {
                            Qitestobj.UpdateTestResult(TestResult.FAIL);
                            Qitestobj.UpdateTestDesc("BSUT entered into Power transfer Phase with out, " + checkphases[checkphases.Count - ipctIndx].ToString());
                            break;
                        }
                        else if (ipctIndx == checkphases.Count)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    Qitestobj.UpdateTestResult(TestResult.FAIL);
                    Qitestobj.UpdateTestDesc("BSUT entered power transfer message with improper Phase sequence.");
                }
            }
            else
            {
                Qitestobj.UpdateTestResult(TestResult.FAIL);
                Qitestobj.UpdateTestDesc("BSUT could not enter into Power transfer Phase.");
            }

            return status;
        }

        /// <summary>
        /// Returns the index of the Selection phase that starts the first complete sequence in
        /// checkphases, or -1 when none is found; a null list returns -1. Phases must appear back
        /// to back in the expected order, and any phase that does not match the next expected one
        /// resets the walk. Reaching PTC_Detect does not complete the sequence by itself: one of
        /// its packets must also be an EndPowerTransfer with an accepted code and a channel voltage
        /// near drectifedVoltage.
        /// </summary>
        public int GetBSUT_PTC_index(List<TeldeVio.QIPhaseControl> qIphases, double drectifedVoltage = 0, bool isEPP = false)
        {
            int iPTCindex = -1;

            List<TeldeVio.Phase_Type> checkphases = new List<TeldeVio.Phase_Type>() { TeldeVio.Phase_Type.Selection, TeldeVio.Phase_Type.Ping_Phase, TeldeVio.Phase_Type.PTC_Detect };
            if ((QIHelper._dutProfile == DutProfile.EPP_15W || QIHelper._dutProfile == DutProfile.EPP_35W) & isEPP)
                checkphases = new List<TeldeVio.Phase_Type>() { TeldeVio.Phase_Type.Selection, TeldeVio.Phase_Type.Ping_Phase, TeldeVio.Phase_Type.Idetification, TeldeVio.Phase_Type.Configuration, TeldeVio.Phase_Type.PTC_Detect };
            int i = 0;
            int ichkphaseind = 0;
            while (i < (qIphases?.Count ?? 0))
            {
                // Every Selection phase records its index before the match test, so a Selection
                // arriving while a later phase is expected is then cleared by the mismatch branch.
                // For example, the sequence Selection, Selection, Ping_Phase, PTC_Detect resets at
                // index 1, never completes and returns -1.
                if (qIphases[i].PhaseType == TeldeVio.Phase_Type.Selection) iPTCindex = i;

                if (qIphases[i].PhaseType == checkphases[ichkphaseind])
                {
                    ichkphaseind++;
                    if (qIphases[i].PhaseType == TeldeVio.Phase_Type.PTC_Detect)
                    {
                        // The counter is zeroed on each packet so that it reaches
                        // checkphases.Count only when a packet passes every test. If the
                        // PTC_Detect phase holds no packets, this loop body never runs and the
                        // counter keeps the value from the increment above. Because PTC_Detect is
                        // last in both lists, that value equals checkphases.Count, so the
                        // Selection index is returned.
                        for (int j = 0; j < qIphases[i].qIMsgs.Count; j++)
                        {
                            ichkphaseind = 0;
                            if (qIphases[i].qIMsgs[j].msgType == TeldeVio.MsgType.EndPowerTransfer)
                            {
                                QIMsgElement qIMsgElement = GetQIdecodedElement(qIphases[i].qIMsgs[j].iMsgElements, TeldeVio.MsgDecodedEnum.EndPowerTransferCode);
                                if (qIMsgElement != null)
                                {
                                    // The code parameter is cast to a byte and passed through
                                    // QIHelper.ConvertTwosComplementByteToInteger before being
                                    // compared with the three accepted ControlError codes.
                                    int encpayload = QIHelper.ConvertTwosComplementByteToInteger((byte)qIMsgElement.ParamValue);
                                    if (encpayload == (int)TeldeVio.ControlError.Charge_complete || encpayload == (int)TeldeVio.ControlError.Internal_fault || encpayload == (int)TeldeVio.ControlError.Power_rectified_voltage_incorrect)
                                    {
                                        // Voltage is read at the packet's stop time plus 0.02 s,
                                        // with 0.001 as the last argument, and must lie within
                                        // drectifedVoltage ± 0.1 V inclusive. With the default
                                        // drectifedVoltage of 0, the reading must fall between
                                        // -0.1 and 0.1.
                                        double measVoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)TeldeVio.ValueTypes.Channel_voltage_V, qIphases[i].qIMsgs[j].dStopTime + 0.02, 0.001);
                                        if (measVoltage >= (drectifedVoltage - 0.1) && measVoltage <= (drectifedVoltage + 0.1))
                                        {
                                            ichkphaseind = checkphases.Count;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // Without an accepted packet the PTC_Detect phase does not count: the
                        // Selection index is discarded and the walk continues with the counter at
                        // 0.
                        if (ichkphaseind != checkphases.Count) iPTCindex = -1;
                    }
                    if (ichkphaseind == checkphases.Count)
                    {
                        break;
                    }
                }
                else
                {
                    ichkphaseind = 0;
                    iPTCindex = -1;
                }
                i++;
            }
            return iPTCindex;
        }

        /// <summary>
        /// Returns the first phase at or after iIndex whose type is expectedPhase and that also
        /// meets two optional filters. It must have at least expectednumberofPackets packets when
        /// that value is above 0, and at least one packet of ExpectedmsginPhase when that is not
        /// unknown_Msg. The four branches below are the combinations of those filters. Returns null
        /// when qIPhases is null or nothing matches.
        /// </summary>
        public QIPhaseControl GetExpectedQIphase(List<TeldeVio.QIPhaseControl> qIPhases, TeldeVio.Phase_Type expectedPhase, int iIndex = 0, int expectednumberofPackets = 0, MsgType ExpectedmsginPhase = MsgType.unknown_Msg)
        {
            QIPhaseControl expectedPhase_Msg = null;

            if (qIPhases == null) return expectedPhase_Msg;
            // Any exception, such as one from a phase with a null packet list, ends the whole
            // search and yields null rather than skipping that phase, because a match is stored
            // only immediately before breaking.
            try
            {
                for (int i = iIndex; i < qIPhases.Count; i++)
                {
                    if (qIPhases[i].PhaseType == expectedPhase)
                    {
                        if (expectednumberofPackets > 0)
                        {
                            if (qIPhases[i].qIMsgs.Count >= expectednumberofPackets)
                            {
                                if (ExpectedmsginPhase != MsgType.unknown_Msg)
                                {
                                    QIMsg _msg = qIPhases[i].qIMsgs.Find(x => x.msgType == ExpectedmsginPhase);
                                    if (_msg != null)
                                    {
                                        expectedPhase_Msg = qIPhases[i];
                                        break;
                                    }
                                }
                                else
                                {
                                    expectedPhase_Msg = qIPhases[i];
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (ExpectedmsginPhase != MsgType.unknown_Msg)
                            {
                                QIMsg _msg = qIPhases[i].qIMsgs.Find(x => x.msgType == ExpectedmsginPhase);
                                if (_msg != null)
                                {
                                    expectedPhase_Msg = qIPhases[i];
                                    break;
                                }
                            }
                            else
                            {
                                expectedPhase_Msg = qIPhases[i];
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return expectedPhase_Msg;
        }

        /// <summary>
        /// Runs the same search as GetExpectedQIphase over qIvalidationhelper.QIPhaseControl, but
        /// the optional second filter is a load. When load is above 0, a phase is accepted only if
        /// FWassersionMsgs holds an assertion for the same phase type. That assertion must have an
        /// EloadValue exactly equal to load and a start time inside the phase's time window.
        /// </summary>
        public QIPhaseControl GetExpectedQIphaseWithLoad(QIvalidationhelper qIvalidationhelper, TeldeVio.Phase_Type expectedPhase, int iIndex = 0, int expectednumberofPackets = 0, double load = -1)
        {
            List<TeldeVio.QIPhaseControl> qIPhases = qIvalidationhelper.QIPhaseControl;
            QIPhaseControl expectedPhase_Msg = null;

            if (qIPhases == null) return expectedPhase_Msg;
            // A candidate phase with no packets makes First() throw InvalidOperationException; it
            // is swallowed here and ends the search with null.
            try
            {
                for (int i = iIndex; i < qIPhases.Count; i++)
                {
                    if (qIPhases[i].PhaseType == expectedPhase)
                    {
                        if (expectednumberofPackets > 0)
                        {
                            if (qIPhases[i].qIMsgs.Count >= expectednumberofPackets)
                            {
                                if (load > 0)
                                {
                                    // The window runs from the start of this phase's first packet
                                    // to the start of the next phase's first packet, inclusive;
                                    // for the last phase in the list it ends at this phase's last
                                    // packet start instead. Example: a phase starting at 1.0 s
                                    // followed by one starting at 3.0 s accepts an assertion
                                    // starting at 2.5 s.
                                    if (i + 1 < qIPhases.Count)
                                    {
                                        AssersionMsg _msg = qIvalidationhelper.FWassersionMsgs.Find(x => x.phaseType == expectedPhase && x.dStartTime >= qIPhases[i].qIMsgs.First().dStartTime && x.dStartTime <= qIPhases[i + 1].qIMsgs.First().dStartTime && x.EloadValue == load);
                                        if (_msg != null)
                                        {
                                            expectedPhase_Msg = qIPhases[i];
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        AssersionMsg _msg = qIvalidationhelper.FWassersionMsgs.Find(x => x.phaseType == expectedPhase && x.dStartTime >= qIPhases[i].qIMsgs.First().dStartTime && x.dStartTime <= qIPhases[i].qIMsgs.Last().dStartTime && x.EloadValue == load);
                                        if (_msg != null)
                                        {
                                            expectedPhase_Msg = qIPhases[i];
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    expectedPhase_Msg = qIPhases[i];
                                    break;
                                }
                            }
                        }
                        else
                        {
                            if (load > 0)
                            {
                                if (i + 1 < qIPhases.Count)
                                {
                                    AssersionMsg _msg = qIvalidationhelper.FWassersionMsgs.Find(x => x.phaseType == expectedPhase && x.dStartTime >= qIPhases[i].qIMsgs.First().dStartTime && x.dStartTime <= qIPhases[i + 1].qIMsgs.First().dStartTime && x.EloadValue == load);
                                    if (_msg != null)
                                    {
                                        expectedPhase_Msg = qIPhases[i];
                                        break;
                                    }
                                }
                                else
                                {
                                    AssersionMsg _msg = qIvalidationhelper.FWassersionMsgs.Find(x => x.phaseType == expectedPhase && x.dStartTime >= qIPhases[i].qIMsgs.First().dStartTime && x.dStartTime <= qIPhases[i].qIMsgs.Last().dStartTime && x.EloadValue == load);
                                    if (_msg != null)
                                    {
                                        expectedPhase_Msg = qIPhases[i];
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                expectedPhase_Msg = qIPhases[i];
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return expectedPhase_Msg;
        }

        /// <summary>
        /// Looks for a phase of expectedPhase whose ExpectedmsginPhase packet shows a channel
        /// voltage above dexpectedvolt when sampled dtimeinterval seconds after that packet's
        /// start. Each candidate from GetExpectedQIphase is tested, and on failure the search
        /// resumes just past it. qIPhases must not be null, since its Count is read directly.
        /// </summary>
        public QIPhaseControl GetExpectedQIphasewithCrossOverVoltage(List<TeldeVio.QIPhaseControl> qIPhases, TeldeVio.Phase_Type expectedPhase, int iIndex, int expectednumberofPackets, MsgType ExpectedmsginPhase, double dtimeinterval = 0, double dexpectedvolt = -1)
        {
            QIPhaseControl expectedPhase_Msg = null;
            int ibackupindex = iIndex;
            int icounter = iIndex;
            while (icounter < qIPhases.Count)
            {
                // ICount 0 is passed below, which makes the packet search return the first
                // qualifying packet, because 0 is never greater than its counter.
                expectedPhase_Msg = GetExpectedQIphase(qIPhases, expectedPhase, ibackupindex, expectednumberofPackets, ExpectedmsginPhase);
                if (GetExpectedPacketfromPhaseWithCrossOverVotlage(expectedPhase_Msg, ExpectedmsginPhase, 0, dtimeinterval, dexpectedvolt) == null)
                {
                    if (expectedPhase_Msg != null)
                    {
                        // Resumes past the rejected phase using its index field, so that field is
                        // taken as the phase's position in qIPhases. When no candidate was found
                        // at all, the same query simply repeats until icounter runs out.
                        ibackupindex = expectedPhase_Msg.index + 1;
                        expectedPhase_Msg = null;
                    }
                }
                else
                {
                    break;
                }
                // icounter limits the number of attempts to qIPhases.Count minus iIndex, whether
                // or not a candidate was found.
                icounter++;
            }
            // If no candidate passes the voltage check, this returns null.
            return expectedPhase_Msg;
        }

        /// <summary>
        /// Searches backwards from the phase just before iIndex for the nearest phase of
        /// expectedPhase, giving up with null at the first Power_Transfer_Phase on the way. Because
        /// that boundary test comes first, asking for Power_Transfer_Phase itself always returns
        /// null. An iIndex past the end of the list, or a null list with iIndex above 0, throws
        /// inside the try and also gives null.
        /// </summary>
        public TeldeVio.QIPhaseControl GetPreviousQIPhase(List<TeldeVio.QIPhaseControl> qIPhases, TeldeVio.Phase_Type expectedPhase, int iIndex = 0)
        {
            QIPhaseControl expectedPhase_Msg = null;
            try
            {
                for (int i = iIndex - 1; i >= 0; i--)
                {
                    if (qIPhases[i].PhaseType == TeldeVio.Phase_Type.Power_Transfer_Phase)
                    {
                        return expectedPhase_Msg;
                    }

                    if (qIPhases[i].PhaseType == expectedPhase)
                    {
                        expectedPhase_Msg = qIPhases[i];
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return expectedPhase_Msg;
        }

        /// <summary>
        /// Returns the ICount-th packet of expectedMsg in the phase, counting from 1, and an ICount
        /// of 1 or less gives the first. With fewer occurrences the last one found is returned:
        /// ICount 3 with matches at positions 2 and 5 returns the packet at 5. A null phase or no
        /// match gives null.
        /// </summary>
        public QIMsg GetExpectedPacketfromPhase(QIPhaseControl qIPhase, TeldeVio.MsgType expectedMsg, int ICount = 1)
        {
            int icount = 1;
            QIMsg expectedPacket = null;
            if (qIPhase != null)
            {
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == expectedMsg)
                    {
                        expectedPacket = qIPhase.qIMsgs[i];
                        if (ICount > icount)
                            icount++;
                        else
                            break;
                    }
                }
            }

            return expectedPacket;
        }

        /// <summary>
        /// Uses the same counting as GetExpectedPacketfromPhase, but when dExpectedvolt is above 0
        /// a packet counts only if it passes a voltage test. The average channel voltage, read
        /// ivoltmeasuretime seconds after the packet's start with 0.005 as the third argument, must
        /// be strictly above dExpectedvolt. Packets that fail this test are neither returned nor
        /// counted.
        /// </summary>
        public QIMsg GetExpectedPacketfromPhaseWithCrossOverVotlage(QIPhaseControl qIPhase, TeldeVio.MsgType expectedMsg, int ICount = 1, double ivoltmeasuretime = 0, double dExpectedvolt = -1)
        {
            int icount = 1;
            QIMsg expectedPacket = null;
            if (qIPhase != null)
            {
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == expectedMsg)
                    {
                        if (dExpectedvolt > 0)
                        {
                            double measrectvoltvalue = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)TeldeVio.ValueTypes.Channel_voltage_V, qIPhase.qIMsgs[i].dStartTime + ivoltmeasuretime, 0.005, out _, out _);
                            if (measrectvoltvalue > dExpectedvolt)
                            {
                                expectedPacket = qIPhase.qIMsgs[i];
                                if (ICount > icount)
                                    icount++;
                                else
                                    break;
                            }
                        }
                        else
                        {
                            expectedPacket = qIPhase.qIMsgs[i];
                            if (ICount > icount)
                                icount++;
                            else
                                break;
                        }
                    }
                }
            }

            return expectedPacket;
        }

        /// <summary>
        /// Finds the first Reference_Negotiation_Request packet in the phase and looks up its
        /// response through GetQImessageResponse. A response whose type is in expectedresp gives
        /// PASS, any other response gives INCONCLUSIVE, and no response or no request gives FAIL.
        /// status is never set to true, so the return value is always false; a null phase returns
        /// false without writing a result.
        /// </summary>
        public bool ValidateRenegotiationPhase(QIPhaseControl qIPhase, QITestResult testobj, List<TeldeVio.MsgType> expectedresp)
        {
            bool status = false;
            if (qIPhase != null)
            {
                QIMsg qIRespMsg = null;
                QIMsg qimsgNegioationReq = null;
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    if (qIPhase.qIMsgs[i].msgType == MsgType.Reference_Negotiation_Request)
                    {
                        qimsgNegioationReq = qIPhase.qIMsgs[i];
                        break;
                    }
                }
                if (qimsgNegioationReq != null)
                {
                    qIRespMsg = GetQImessageResponse(qIPhase.qIMsgs, qimsgNegioationReq, MsgDecodedEnum.Reference_Negotiation_Request_PC);
                    if (qIRespMsg != null)
                    {
                        if (expectedresp.Contains(qIRespMsg.msgType))
                        {
                            testobj.UpdateTestResult(TestResult.PASS);
                            testobj.UpdateTestDesc("Received expected message, Sent message : " + qimsgNegioationReq.msgType.ToString() + ", received message : " + qIRespMsg.msgType.ToString());
                        }
                        else
                        {
                            testobj.UpdateTestResult(TestResult.INCONCLUSIVE);
                            // string.Join lists the expected types by their enum names, separated
                            // by " or ".
                            testobj.UpdateTestDesc("Received un-expected message for " + qimsgNegioationReq.msgType.ToString() + ", received response is " + qIRespMsg.msgType.ToString() + " not matches with Expected Response as per spec: " + string.Join(" or ", expectedresp));
                        }
                    }
                    else
                    {
                        testobj.UpdateTestResult(TestResult.FAIL);
                        testobj.UpdateTestDesc("No Response received for " + qimsgNegioationReq.msgType.ToString());
                    }
                }
                else
                {
                    testobj.UpdateTestResult(TestResult.FAIL);
                    testobj.UpdateTestDesc("Tester could not initiate Renegotiation phase");
                }
            }
            return status;
        }

        /// <summary>
        /// Returns the packet right after the first occurrence of msgType, at or after istartind,
        /// whose immediate successor is a Response. An occurrence followed by a non-Response packet
        /// is passed over and the search continues; null is returned if none qualifies.
        /// </summary>
        public QIMsg GetQImessageResponse(List<QIMsg> qIMsgs, TeldeVio.MsgType msgType, int istartind = 0)
        {
            QIMsg qIMsg = null;
            for (int i = istartind; i < qIMsgs.Count; i++)
            {
                if (qIMsgs[i].msgType == msgType)
                {
                    if (i + 1 < qIMsgs.Count)
                    {
                        if (qIMsgs[i + 1].msgCategory == TeldeVio.MsgCategory.Response)
                        {
                            qIMsg = qIMsgs[i + 1];
                            break;
                        }
                    }
                }
            }
            return qIMsg;
        }

        /// <summary>
        /// Works like the overload above, but an occurrence counts only if its msgDecodedEnum
        /// element exists and its DecodedVal equals DecodeEnumpayload. Example: with
        /// DecodeEnumpayload 2, a request whose element decodes to 3 is skipped even if a response
        /// follows it.
        /// </summary>
        public QIMsg GetQImessageResponse(List<QIMsg> qIMsgs, TeldeVio.MsgType msgType, TeldeVio.MsgDecodedEnum msgDecodedEnum, int DecodeEnumpayload, int istartind = 0)
        {
            QIMsg qIMsg = null;
            for (int i = istartind; i < qIMsgs.Count; i++)
            {
                if (qIMsgs[i].msgType == msgType)
                {
                    QIMsgElement _qim = qIMsgs[i].iMsgElements.GetMsgElement(msgDecodedEnum);
                    if (_qim != null)
                    {
                        if (_qim.DecodedVal == DecodeEnumpayload)
                        {
                            if (i + 1 < qIMsgs.Count)
                            {
                                if (qIMsgs[i + 1].msgCategory == TeldeVio.MsgCategory.Response)
                                {
                                    qIMsg = qIMsgs[i + 1];
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return qIMsg;
        }

        /// <summary>
        /// Starts at the packet whose iMsgInd equals that of qIMsg and takes the Response found two
        /// positions after the first msgType occurrence from there, so the packet in between is not
        /// checked. qIMsg must be in qIMsgs; otherwise FindIndex returns -1 and indexing at -1
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public QIMsg GetQImessageResponse_PPDE(List<QIMsg> qIMsgs, TeldeVio.MsgType msgType, TeldeVio.QIMsg qIMsg)
        {
            QIMsg qIRespMsg = null;
            int istartind = qIMsgs.FindIndex(x => x.iMsgInd == qIMsg.iMsgInd);
            for (int i = istartind; i < qIMsgs.Count; i++)
            {
                if (qIMsgs[i].msgType == msgType)
                {
                    if (i + 2 < qIMsgs.Count)
                    {
                        if (qIMsgs[i + 2].msgCategory == TeldeVio.MsgCategory.Response)
                        {
                            qIRespMsg = qIMsgs[i + 2];
                            break;
                        }
                    }
                }
            }
            return qIRespMsg;
        }

        /// <summary>
        /// Returns the first Digital_Ping starting strictly after startTime whose averaged channel
        /// voltage, read 0.02 s after its start, is above 2.8 V. The whole list is scanned from
        /// index 0, so it need not be sorted by time. When none qualifies, a new empty QIMsg is
        /// returned rather than null, so a null test cannot detect that case.
        /// </summary>
        public TeldeVio.QIMsg GetValidNextPing(List<QIMsg> qIMsgs, double startTime)
        {
            TeldeVio.QIMsg qIMsg = new TeldeVio.QIMsg();

            for (int i = 0; i < qIMsgs.Count; i++)
            {
                if (qIMsgs[i].dStartTime > startTime)
                {
                    if (qIMsgs[i].msgType == MsgType.Digital_Ping)
                    {
                        double measuredVRECT = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue((int)TeldeVio.ValueTypes.Channel_voltage_V, qIMsgs[i].dStartTime + 0.02, 0.005);
                        if (measuredVRECT > 2.8) // Rect voltage in ping is not zero.
                        {
                            qIMsg = qIMsgs[i];
                            break;
                        }
                    }
                }
            }

            return qIMsg;
        }

        /// <summary>
        /// Checks the request parameter in msg that belongs to the given response type against a
        /// fixed set of accepted values; any other responseMsg type is never accepted. Either way,
        /// the outcome is written to testResult together with msg's index and time span.
        /// </summary>
        public bool Verify_PPDE_2_0_Response(QIMsg msg, MsgType responseMsg, QITestResult testResult, bool updateTestResultFail = false)
        {
            bool isResponseCorrect = false;
            if (responseMsg == MsgType.Power_Profile_Definition_Response)
            {
                QIMsgElement itemElement = GetQIdecodedElement(msg.iMsgElements, TeldeVio.MsgDecodedEnum.Power_Profile_Definition_Request_PC);
                if (itemElement != null)
                {
                    // Only the exact listed values are accepted, and a missing element leaves the
                    // result false.
                    if (itemElement.ParamValue == 0xB0 || itemElement.ParamValue == 0xA1)
                        isResponseCorrect = true;
                }
            }
            else if (responseMsg == MsgType.Session_Parameters_Response)
            {
                QIMsgElement itemElement = GetQIdecodedElement(msg.iMsgElements, TeldeVio.MsgDecodedEnum.Power_Profile_Session_Parameters_Request_PC);
                if (itemElement != null)
                {
                    if (itemElement.ParamValue == 0x4B || itemElement.ParamValue == 0x96)
                        isResponseCorrect = true;
                }
            }
            else if (responseMsg == MsgType.SPEC_PROPRIETARY_FF02)
            {
                QIMsgElement itemElement = GetQIdecodedElement(msg.iMsgElements, TeldeVio.MsgDecodedEnum.Power_Profile_Power_Control_Request_PC);
                if (itemElement != null)
                {
                    if (itemElement.ParamValue == 0x01)
                        isResponseCorrect = true;
                }
            }

            if (isResponseCorrect)
            {
                testResult.UpdateTestResult(TestResult.PASS);
                ModuleHelper.Map_TestResult_Index_Timing(testResult, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                testResult.UpdateTestDesc($"Response message {responseMsg} found at {ModuleHelper.FormatTime(msg.dStartTime, Units.S)}");
            }
            else
            {
                // A rejected response is recorded as INCONCLUSIVE when updateTestResultFail is
                // true and as FAIL otherwise.
                if (updateTestResultFail)
                    testResult.UpdateTestResult(TestResult.INCONCLUSIVE);
                else
                    testResult.UpdateTestResult(TestResult.FAIL);

                ModuleHelper.Map_TestResult_Index_Timing(testResult, msg.GlobalPktIndex, msg.dStartTime, msg.dStopTime);
                testResult.UpdateTestDesc($"Response message {responseMsg} found with unknown type at {ModuleHelper.FormatTime(msg.dStartTime, Units.S)}");
            }

            return isResponseCorrect;
        }
    }
}
