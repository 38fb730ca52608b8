/*
 * Grades captured packet traffic against timing and sequence rules and records verdicts and
 * descriptions on QITestResult objects. The illegal-packet checks pull typed sequences (ping,
 * optional illegal packet, EndPowerTransfer) out of a message list through
 * GetListOfQImsgSequencefromList. Validate812 first narrows the list to a window after the first
 * ping and hands each sequence to Validate812AttachIllegalDetach to measure the delay. The
 * authentication checks find the n-th message of a type, then have VerifyEndOfSeqeunce look for a
 * zero command echo, while the certificate and digest methods inspect decoded elements through
 * GetQIdecodedElement. UpdateSlotMaskFromDigest writes into static fields of TeldeVio.QIHelper, so
 * its effect outlives the call. Message times are in seconds; the checks either multiply by 1000
 * before using millisecond limits or compare against a seconds value directly.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using TeldeVio;
using TelroTra;
using System.Windows;

namespace QiDataModel
{
    public partial class QI_Helper
    {
        /// <summary>
        /// Verifies Illegal packets transmitted by BSUT at the termination of the power signal per section 5.3.12.1.3
        /// </summary>
        /// <param name="qITest">Test Result object for logging.</param>
        /// <param name="qIMsg">If an Illegal packet is seen after the end of transmission, calculate the time difference between the end of packet and termination time </param>
        /// <returns></returns>
        public bool ValidateIllegalPacketsTermination_Neg(QITestResult qITest, QIvalidationhelper qIMsg, double IllegalpacketDuration_ms)
        {
            // paddingmaxval is returned but never changed, so this method always returns false and
            // reports its outcome only through qITest.
            bool paddingmaxval = false; int _index = 0;
            // The order of this list is the order the sequence search is asked to match: ping,
            // signal strength, identification, configuration, then EndPowerTransfer.
            var packetTypes = new List<MsgType> { MsgType.PING_DETECT, MsgType.SignalStrength, MsgType.Identification, MsgType.Configuration, MsgType.EndPowerTransfer };
            var lstNones = new List<MsgType>();
            List<List<QIMsg>> PingCfgEndPTlist = new List<List<QIMsg>>();
            // get Ping CFG End PT packers
            PingCfgEndPTlist = GetListOfQImsgSequencefromList(qIMsg.qIMsgs, packetTypes, -1, false);
            // Each entry is one matched run of messages. The loop stops at the first run that
            // passes the duration check, so later runs are not inspected once a PASS is recorded.
            foreach (var ErrorSeq in PingCfgEndPTlist)
            {
                // Only runs with more than three messages are timed, so runs with three messages
                // or fewer are skipped.
                if (ErrorSeq.Count > 3)
                {
                    // Ties the result to the last message of the run so the reported index and
                    // times point at the end of the sequence.
                    ModuleHelper.Map_TestResult_Index_Timing(qITest, ErrorSeq.Last().GlobalPktIndex, ErrorSeq.Last().dStartTime, ErrorSeq.Last().dStopTime);
                    // Span in seconds from the start of the first message to the end of the last
                    // one. Example: first start 1.200 s, last stop 1.290 s gives 0.090 s, which
                    // becomes 90 ms on the next line.
                    var txEnd_Start_duration = ErrorSeq.Last().dStopTime - ErrorSeq.First().dStartTime;
                    txEnd_Start_duration = txEnd_Start_duration * 1000; // convert to ms .
                                                                         //Duration of transmission for a single packet (ms) = (message length bits * 0.250 ms/bit) + (9.5 ms)
                    var limit_ms = (34.5 + AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.SignalStrength) + 9.5
                        + AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.Identification) + 9.5
                        + AppFrameWork.EnumHelper.GetMsgLengthfromEnum(MsgType.Configuration) + 9.5
                        + 5.5 + 4);
                    // A run longer than the limit means more traffic followed the expected packets
                    // before power ended. That counts as PASS, and the measured terminate time is
                    // reported as 0.0 ms.
                    if (txEnd_Start_duration > limit_ms) // found an illegal packet after the sequence .
                    {
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc("Power transmitter terminates the power signal before the TPR complete sending the illegal packet.", -1);
                        qITest.UpdateTestDesc("Measured Value: Tterminate = 0.0 ms", -1);
                        break;
                    }
                }
            }
            // No matching packet pattern found
            if (((PingCfgEndPTlist != null && PingCfgEndPTlist.Count == 0) || ((PingCfgEndPTlist?.Count > 0) && qITest.TestResult == TestResult.NotSet)) || qITest.TestResult != TestResult.PASS)
            {
                // In effect, every outcome other than PASS becomes FAIL here. That includes an
                // empty sequence list, which fails even if qITest already held PASS from earlier
                // use.
                qITest.TestResult = TestResult.FAIL;
                qITest.UpdateTestDesc("BSUT removed power signal abruptly", -1);
            }
            return paddingmaxval;
        }

        /// <summary>
        /// /// Verifies Illegal packets transmitted by BSUT at the termination of the power signal per section 5.3.12.1.4 for PT
        /// </summary>
        /// <param name="qITest">Test Result object for logging.</param>
        /// <param name="qIMsg">If an Illegal packet is seen after the end of transmission, calculate the time difference between the end of packet and termination time </param>
        /// <param name="qidetch">Detch packet to be checked for termination time</param>
        /// <param name="IllegalpacketDuration_ms">packet time in msec</param>
        /// <returns></returns>
        public bool ValidateIllegalPacketsTermination_PT(QITestResult qITest, QIMsg qIMsg, QIMsg qidetch, double IllegalpacketDuration_ms)
        {
            // Always returned as false; the verdict is carried by qITest.
            bool paddingmaxval = false;
            // The reported index and times are those of the detach message, not of the preceding
            // packet.
            ModuleHelper.Map_TestResult_Index_Timing(qITest, qidetch.GlobalPktIndex, qidetch.dStartTime, qidetch.dStopTime);
            // Gap from the end of qIMsg to the start of qidetch, converted to ms on the next line.
            // Example: stop 1.000 s and detach start 1.025 s give 25 ms, which exceeds 19 and
            // yields PASS.
            var txEnd_Start_duration = qidetch.dStartTime - qIMsg.dStopTime;
            txEnd_Start_duration = txEnd_Start_duration * 1000; // convert to ms .
            // Fixed 19 ms threshold. A gap of exactly 19 ms is not greater than the limit and
            // falls to FAIL.
            var limit_ms = 19;

            if (txEnd_Start_duration > limit_ms) // found an illegal packet after the sequence .
            {
                qITest.UpdateTestResult(TestResult.PASS);
                qITest.UpdateTestDesc("Power transmitter terminates the power signal before the TPR complete sending the illegal packet.", -1);
                qITest.UpdateTestDesc("Measured Value: Tterminate = 0.0 ms", -1);
            }
            else
            {
                qITest.UpdateTestResult(TestResult.FAIL);
                qITest.UpdateTestDesc("BSUT removed power signal abruptly", -1);
            }
            return paddingmaxval;
        }
        /// <summary>
        /// Validate section 1.2 for the DUT by checking the illegal packet termination as per section 5.3.12.1., for section 1.3, additionally verify if the Tester could send illegal packet also.
        /// </summary>
        /// <returns></returns>
        public bool Validate812(QIvalidationhelper qIvalidationhelper, QITestResult qITestResult, MsgType illegalPktType, int idata = -1, MsgDecodedEnum decodedEnum = MsgDecodedEnum.MessageType)
        {
            // Never set to true, so callers always get false; the verdict is written to
            // qITestResult and its child tests.
            bool retval = false;
            //find scope trigger
            var _scopetrigger = qIvalidationhelper.FWassersionMsgs.Find(x => (int)x.msgType == (int)AssertionMsgType.GENERATE_TEST_RISING_EDGE_ON_TRIG_EXT_OUTPUT);
            // If no trigger was found, the comparison against a null time is false for every
            // message, so firstPingPy stays null.
            var firstPingPy = qIvalidationhelper.qIMsgs.Find(x => x.dStartTime > _scopetrigger?.dStartTime && x.msgType == MsgType.PING_DETECT);

            // A private helper is used so the window below can be filtered without changing the
            // caller's message list.
            QIvalidationhelper _qIvalidationhelper = new QIvalidationhelper(new List<iMsg>(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY) { };
            // Keeps messages that start within 32 seconds of the first ping, inclusive at the
            // start and exclusive at the end. With no ping, the list is empty and the method takes
            // the failure branch at the end.
            _qIvalidationhelper.qIMsgs = qIvalidationhelper.qIMsgs.FindAll(x => firstPingPy != null && x.dStartTime >= firstPingPy.dStartTime && x.dStartTime < firstPingPy.dStartTime + 32.0);
            if (_qIvalidationhelper.qIMsgs.Count > 0)
            {
                var _termTimelst = new List<double>();
                // Each verdict kind is removed after its first use, so at most one timing child
                // per verdict (PASS, FAIL, NOT_TESTED) is attached to the parent.
                var TestresList = new List<TestResult> { TestResult.PASS, TestResult.FAIL, TestResult.NOT_TESTED };
                // Sequence order searched for: ping, then the illegal packet type under test, then
                // EndPowerTransfer.
                var packetTypes = new List<MsgType> { MsgType.PING_DETECT, illegalPktType, MsgType.EndPowerTransfer };
                var illegalpackettype = _qIvalidationhelper.qIMsgs.FindAll(s => s.msgType == illegalPktType);
                // If the illegal packet shows up in the window, the tester managed to send it, and
                // the delay branch runs. Otherwise the code treats this as the negative case
                // below.
                if (illegalpackettype.Count > 0)
                {

                    QITestResult illegalpkttyp = new QITestResult($"Verify {EnumHelper.GetEnumDescription(illegalPktType)} Packet", 1);
                    // A non-negative idata asks for a payload check. With the default of -1, the
                    // packet's presence alone passes.
                    if (idata >= 0)
                    {
                        // Only the first illegal packet in the window is checked. Its element
                        // selected by decodedEnum must equal idata exactly.
                        var illegaldata = illegalpackettype[0].iMsgElements.GetMsgElement(decodedEnum);
                        if (illegaldata != null && illegaldata.ParamValue == idata)
                        {
                            illegalpkttyp.UpdateTestResult(TestResult.PASS);
                        }
                        else
                        {
                            illegalpkttyp.UpdateTestResult(TestResult.FAIL);
                            // idata is shown in hex in the description, so 10 appears as 0xA.
                            illegalpkttyp.UpdateTestDesc("Tester unable to send " + illegalPktType.ToString() + $" packet with 0x{idata:X} payload", -1);
                        }
                        qITestResult.AddTest(illegalpkttyp);
                    }
                    else
                    {
                        illegalpkttyp.UpdateTestResult(TestResult.PASS);
                        qITestResult.AddTest(illegalpkttyp);
                    }


                    var PingCfgEndPTlist = GetListOfQImsgSequencefromList(_qIvalidationhelper.qIMsgs, packetTypes, -1, false);

                    // get Ping CFG End PT packers

                    foreach (var ErrorSeq in PingCfgEndPTlist)
                    {
                        QITestResult timingtest = new QITestResult("Verify " + $"Tterminate", 2);

                        // The delay in seconds is collected for every sequence, including ones
                        // whose child test is not attached later.
                        _termTimelst.Add(Validate812AttachIllegalDetach(timingtest, ErrorSeq, EnumHelper.GetMsgLengthfromEnum(illegalPktType), illegalPktType));

                        // Index 1 is the second message of the matched sequence. The timing span
                        // runs from its start to the start of the closing message, so each
                        // sequence needs at least two entries.
                        ModuleHelper.Map_TestResult_Index_Timing(timingtest, ErrorSeq[1].GlobalPktIndex, ErrorSeq[1].dStartTime, ErrorSeq.Last().dStartTime);
                        // The parent result is updated for every sequence, not only for the ones
                        // attached as children.
                        qITestResult.UpdateTestResult(timingtest.TestResult);
                        // Example: results PASS, PASS, NOT_TESTED attach the first PASS and the
                        // NOT_TESTED child; the second PASS is counted in the parent and in
                        // min/max but not shown as a child.
                        if (TestresList.Contains(timingtest.TestResult))
                        {
                            TestresList.Remove(timingtest.TestResult);
                            qITestResult.AddTest(timingtest);
                        }
                    }

                    if (_termTimelst?.Count > 0)
                    {
                        // Min and max come from every measured delay. The values are in seconds
                        // and are rendered in milliseconds by FormatTime.
                        qITestResult.UpdateTestDesc("Min recorded Tterminate : " + ModuleHelper.FormatTime(_termTimelst.Min(), Units.MS), -1);
                        qITestResult.UpdateTestDesc("Max recorded Tterminate : " + ModuleHelper.FormatTime(_termTimelst.Max(), Units.MS), -1);
                    }
                }
                else //Neg Case
                {
                    // get Ping-End PT packers
                    var packetTypes2 = new List<MsgType> { MsgType.PING_DETECT, MsgType.EndPowerTransfer };
                    // The illegal packet never appeared, so the code looks only for ping followed
                    // by EndPowerTransfer.
                    var PingEndPTlist = GetListOfQImsgSequencefromList(_qIvalidationhelper.qIMsgs, packetTypes2, -1, false);

                    // The first run whose gap passes the limit marks PASS and ends the loop.
                    foreach (var ErrorSeq in PingEndPTlist)
                    {

                        //for Neg case BSUT shall not power off for 44ms
                        var txEnd_Start_duration = (ErrorSeq.Last().dStartTime - ErrorSeq.First().dStopTime) * 1000;
                        var limit_ms = 44;
                        if (txEnd_Start_duration > limit_ms) // found an illegal packet after the sequence .
                        {
                            qITestResult.UpdateTestResult(TestResult.PASS);
                            qITestResult.UpdateTestDesc("Power transmitter terminates the power signal before the TPR complete sending the " + illegalPktType.ToString() + " packet.", -1);
                            qITestResult.UpdateTestDesc("Min recorded Tterminate : 0.0 ms", -1);
                            qITestResult.UpdateTestDesc("Max recorded Tterminate : 0.0 ms", -1);
                            break;
                        }

                    }

                    // This catches both the case of no Ping-EPT run and the case where every run
                    // ended within 44 ms.
                    if (qITestResult.TestResult != TestResult.PASS)//BSUT removed power signal abruptly
                    {
                        qITestResult.UpdateTestResult(TestResult.FAIL);
                        qITestResult.UpdateTestDesc("BSUT removed power signal abruptly", -1);

                    }
                }
            }
            else
            {
                // Reached when the 32 second window after the first ping is empty, which includes
                // a missing trigger or a missing ping.
                qITestResult.UpdateTestResult(TestResult.FAIL);
                qITestResult.UpdateTestDesc("No digital ping of proper length was detected within 30sec", -1);
                qITestResult.UpdateTestDesc("Min recorded Tterminate : N/A", -1);
                qITestResult.UpdateTestDesc("Max recorded Tterminate : N/A", -1);


            }

            return retval;
        }
        /// <summary>
        /// Validate section 1.2 for the DUT by checking the illegal packet termination as per section 5.3.12.1., for section 1.3, additionally verify if the Tester could send illegal packet also.returns termination time in seconds .
        /// </summary>
        /// <returns></returns>
        public double Validate812AttachIllegalDetach(QITestResult qITestResult, List<QIMsg> qIMsgs, double length, MsgType illegalPktType)
        {
            // Expects qIMsgs to hold both the illegalPktType message and an EndPowerTransfer
            // message; the first match of each type is used.
            var _pingqmsg = qIMsgs.Find(x => x.msgType == MsgType.PING_DETECT);
            var _illegalqmsg = qIMsgs.Find(x => x.msgType == illegalPktType);
            var _edpqmsg = qIMsgs.Find(x => x.msgType == MsgType.EndPowerTransfer);
            // Delay in seconds from the end of the illegal packet to the start of
            // EndPowerTransfer. A negative value (overlap) also ends up as PASS.
            var terminatedelay = (_edpqmsg.dStartTime - _illegalqmsg.dStopTime);

            // Example: illegal stop 2.100 s and EPT start 2.120 s give 0.020 s, which is PASS;
            // 0.030 s would be NOT_TESTED.
            if (terminatedelay > .028)//28ms
                qITestResult.UpdateTestResult(TestResult.NOT_TESTED);
            else
                qITestResult.UpdateTestResult(TestResult.PASS);

            // The "##.####" format drops a leading zero, so 0.5 prints as ".5" and 2.1 prints as
            // "2.1".
            qITestResult.UpdateTestDesc("Measured Tterminate is " + ModuleHelper.FormatTime(terminatedelay, Units.MS)
            + " at " + _illegalqmsg.dStopTime.ToString("##.####") + "S", -1);
            // Returned in seconds; callers format it with Units.MS for display.
            return terminatedelay;
        }

        /// <summary>
        /// Queries the messagelist for requested message type sequence, set test result to pass if found and the sequence completes.
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="authmsglist"></param>
        /// <param name="expectedmsg"></param>
        /// <param name="icount"></param>
        /// <returns></returns>
        public AuthMsg ValidateAuthExpectedMsgs(QITestResult qITest, List<AuthMsg> authmsglist, AuthenticationMsgType expectedmsg, int icount = 0, bool IstesterInitiatedMsg = false)//Wptr/Wrx send senddigest,3, Rsp to senddigest here .
        {
            // Stays null if fewer than icount + 1 messages of the expected type exist.
            AuthMsg sendmsg = null;
            // icount is a zero-based occurrence number. With icount = 2, the first two matches are
            // skipped and the third is returned.
            for (int i = 0; i < authmsglist.Count; i++)
            {
                if (authmsglist[i].AuthMsgType == expectedmsg)
                {
                    if (icount > 0) icount--;
                    else
                    {
                        sendmsg = authmsglist[i];
                        break;
                    }
                }
            }

            // Once a message is found, VerifyEndOfSeqeunce has already set PASS or FAIL. The extra
            // PASS and description below are added only when it succeeded.
            if (sendmsg != null)
            {
                var _ok = VerifyEndOfSeqeunce(qITest, sendmsg, expectedmsg);
                if (_ok)
                {
                    qITest.UpdateTestDesc(string.Format("{0} message found in protocol sequence at {1}", expectedmsg, ModuleHelper.FormatTime(sendmsg.dStartTime)), -1);
                    qITest.UpdateTestResult(TestResult.PASS);
                }


            }
            else
            {
                qITest.UpdateTestDesc(string.Format("{0} message is not found in protocol sequence", expectedmsg), -1);
                // A missing message the tester was meant to trigger is a FAIL. A missing
                // DUT-initiated message is only NOT_TESTED.
                if (IstesterInitiatedMsg) qITest.UpdateTestResult(TestResult.FAIL);
                else
                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
            }

            return sendmsg;


        }

        /// <summary>
        /// Verifies wether the autmessage there is a ending sequence is fopund in cals of auth challenge.
        /// </summary>
        /// <param name="_qITest"></param>
        /// <param name="_authmsg"></param>
        /// <param name="authMsgTyp"></param>
        /// <returns></returns>
        public bool VerifyEndOfSeqeunce(QITestResult _qITest, AuthMsg _authmsg, AuthenticationMsgType authMsgTyp)
        {
            //After the Challenge completes, the BSUT SHALL respond with a DSR or Poll() packet,
            //      which the TPR SHALL acknowledge with a negative command echo response ACK
            bool _retVal = false;
            // A null message returns false and leaves the test result untouched.
            if (_authmsg != null)
            {
                // Only ADT packets inside the authentication message are examined.
                var _dsr = _authmsg.QiMsgs.FindAll(x => x.msgType == MsgType.ADT);
                if (_dsr != null)
                {
                    for (int i = 0; i < _dsr.Count; i++)
                    {
                        // The first ADT whose CMD_ECHO element decodes to 0 ends the search.
                        // Packets without that element are skipped.
                        var _nackVal = _dsr[i].iMsgElements.GetMsgElement(MsgDecodedEnum.CMD_ECHO);
                        if (_nackVal != null)
                        {
                            if (_nackVal.ParamValue == 0)
                            {
                                _retVal = true;
                                break;
                            }

                        }

                    }

                    // With no ADT packets, or none having a zero echo, the result is FAIL with a
                    // rerun hint.
                    if (_retVal) _qITest.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        _qITest.UpdateTestResult(TestResult.FAIL);
                        _qITest.UpdateTestDesc(string.Format("Complete {0} sequence was not found, Verify setup and rerun", authMsgTyp), -1);
                    }
                }
                else //if message not found ,indicate Fail
                {
                    _qITest.UpdateTestResult(TestResult.FAIL);
                    _qITest.UpdateTestDesc(string.Format("Complete {0} sequence was not found, Verify setup and rerun", authMsgTyp), -1);
                }

            }

            return _retVal;
        }
        /// <summary>
        /// Copies the slot mask from the first SendDigest message that has a decoded m_param10
        /// element into static TeldeVio.QIHelper fields. If no such message exists, those fields
        /// keep their earlier values.
        /// </summary>
        public void UpdateSlotMaskFromDigest(List<AuthMsg> authmsglist)
        {


            for (int i = 0; i < authmsglist.Count; i++)
            {
                if (authmsglist[i].AuthMsgType == AuthenticationMsgType.SendDigest)
                {
                    // Messages of type SendDigest that lack m_param10 are skipped, and the search
                    // continues with the next one.
                    var _sendig = GetQIdecodedElement(authmsglist[i].msgElements, MsgDecodedEnum.m_param10);
                    if (_sendig != null)
                    {
                        // These statics are shared process-wide, so the flag set next stays true
                        // after this call.
                        TeldeVio.QIHelper.iSlotMaskVal = _sendig.ParamValue;
                        //flag that it is updated.
                        TeldeVio.QIHelper.IsSlotMaskUpdated = true;
                        // Returning here makes the first qualifying digest win over any later
                        // ones.
                        return;
                    }


                }
            }
        }

        /// <summary>
        /// Returns 15 minus slotmask, because ~x equals -x-1 and 0x10 is added. Example: slotmask
        /// 0x3 gives ~3 = -4, and 16 + (-4) = 12 (0xC), the 4-bit complement for inputs 0 to 15.
        /// </summary>
        public int GetSlotMaskOnesComplement(int slotmask)
        {
            int retVal = 0;
            var _ones = ~slotmask;
            retVal = 0x10 + _ones;
            return retVal;

        }
        /// <summary>
        /// before fle sequence starts PTR shall send Get_Digest packet(ADT)
        /// if Get Digest is enabled BSUT can skip Digest logic, if disabled it is mandatory
        /// Validate sequence
        /// </summary>
        /// <param name="qITest">test result</param>
        /// <param name="qIPhase">one authentication protocol</param>
        /// <param name="isCacheEnabled">get digest enabled</param>
        /// <returns></returns>
        public bool Validate_FWC_GetCertificateSequence(QITestResult qITest, QIPhaseControl qIPhase, bool isCacheEnabled)
        {
            // Set true once a digest end or certificate step succeeds, and not reset if a later
            // step reports NOT_TESTED. The finer outcome is carried by qITest.
            bool retVal = false;
            // Any exception is logged, and the method returns whatever retVal held at that point.
            try
            {
                // Stays false unless a certificate packet with m_param16 is found; the check after
                // the loop uses it to report a missing start.
                bool ishavingGetCert = false;
                int ADT_getCertendpktidx = 0;

                //if Get cache is supported Then verify the Sequence
                for (int i = 0; i < qIPhase.qIMsgs.Count(); i++)
                {
                    //In the FW, start validateing only when there is ADT in the packet.
                    if (qIPhase.qIMsgs[i].msgType == MsgType.ADT && qIPhase.qIMsgs[i].msgCategory == MsgCategory.Other)
                    {
                        //iterate to find Get_Digest message type
                        if (isCacheEnabled)
                        {
                            // Looks for the first ADT of any category earlier, by both packet
                            // index and start time, than the current Other-category ADT.
                            var ADT_getDigest = qIPhase.qIMsgs.Find(x => x.msgType == MsgType.ADT &&
                            (x.GlobalPktIndex < qIPhase.qIMsgs[i].GlobalPktIndex) &&
                             (x.dStartTime < qIPhase.qIMsgs[i].dStartTime));

                            if (ADT_getDigest != null)
                            {
                                var iparam = GetQIdecodedElement(ADT_getDigest.iMsgElements, MsgDecodedEnum.m_param15);
                                if (iparam != null)
                                {
                                    // A value of 9 in m_param15 marks the request as Get_Digest.
                                    // Any other value is recorded as NOT_TESTED, but the search
                                    // for the digest end still runs.
                                    if (iparam.ParamValue == 9)
                                    {
                                        qITest.UpdateTestDesc("Get_Digest sequence found in protocol.", -1);
                                        qITest.UpdateTestResult(TestResult.PASS);
                                    }
                                    else
                                    {
                                        qITest.UpdateTestDesc(String.Format("First Request doesn't contains Get_Digest parameter in {0} packet", ADT_getDigest.msgType), -1);
                                        qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                    }

                                    //Find the next ADT message whcih contains the digest key
                                    var ADT_getDigestEnd = qIPhase.qIMsgs.Find(x => x.msgType == MsgType.ADT && x.msgCategory == MsgCategory.Other && (x.GlobalPktIndex > ADT_getDigest.GlobalPktIndex));

                                    if (ADT_getDigestEnd != null)
                                    {
                                        ADT_getCertendpktidx = ADT_getDigestEnd.GlobalPktIndex;
                                        qITest.UpdateTestDesc("Get_Digest sequence End found in protocol", -1);
                                        qITest.UpdateTestResult(TestResult.PASS);

                                        retVal = true;
                                    }
                                    else
                                    {
                                        qITest.UpdateTestDesc("Get_Digest sequence End is not found in protocol", -1);
                                        qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                        //break out of for loop
                                        break;
                                    }
                                }
                                else
                                {
                                    qITest.UpdateTestDesc("First ADT message is not GET_DIEGEST in protocol sequence", -1);
                                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                    break;
                                }

                            }
                            else
                            {
                                qITest.UpdateTestDesc("Get_Digest sequence End is not found", -1);
                                qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                break;

                            }


                        } //end of cached .


                        // find the certificate packet that carries the Get_Certificate request
                        QIMsg ADT_getCert = null;
                        // Scans the whole phase from the start, not from i, and keeps the first
                        // certificate-family packet that carries an m_param16 element.
                        for (int j = 0; j < qIPhase.qIMsgs.Count(); j++)
                        {
                            var pktType = qIPhase.qIMsgs[j].msgType;
                            if (pktType == MsgType.Req_BSS_SModeAuth_F20_1
                                || pktType == MsgType.Req_BSS_SModeAuth_F20_2
                                || pktType == MsgType.AskCertificate
                                || pktType == MsgType.AskCertificateCached
                                || pktType == MsgType.NotifyCertificate
                                || pktType == MsgType.NotifyCertificateChanged
                                || pktType == MsgType.ProvideExtCertificate
                                || pktType == MsgType.ProvideExtCertificateCached
                                || pktType == MsgType.SendAKECertificate
                                || pktType == MsgType.SendAKECertificateCached
                                || pktType == MsgType.SendAKEExtCertificate
                                || pktType == MsgType.SendAKEExtCertificateCached
                                || pktType == MsgType.SendAuthUSCertificate
                                || pktType == MsgType.ADT_7o)
                            {
                                ADT_getCert = qIPhase.qIMsgs[j];
                                var certparam = GetQIdecodedElement(qIPhase.qIMsgs[j].iMsgElements, MsgDecodedEnum.m_param16);
                                if (certparam != null)
                                {
                                    break;
                                }
                                // Packets of a listed type without m_param16 are dropped so the
                                // scan keeps going.
                                ADT_getCert = null;
                            }
                        }

                        //if one of the certificate packet found then verify the End of Get Certificate sequence .
                        if (ADT_getCert != null)
                        {
                            ishavingGetCert = true;
                            var certparam = GetQIdecodedElement(ADT_getCert.iMsgElements, MsgDecodedEnum.m_param16);
                            // Only m_param16 equal to 10 counts as a Get_Certificate request. Any
                            // other value ends the check as NOT_TESTED.
                            if (certparam != null && certparam.ParamValue == 10)
                            {
                                qITest.UpdateTestDesc("Get_Certificate sequence was found in protocol", -1);
                                qITest.UpdateTestResult(TestResult.PASS);
                                retVal = true;
                            }
                            else
                            {
                                qITest.UpdateTestDesc(String.Format("First Request doesn't contains Get_Certificate parameter in {0} packet", ADT_getCert.msgType), -1);
                                qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                break;
                            }

                            // The end of the certificate sequence is the next Other-category ADT
                            // after the certificate packet, by packet index.
                            var ADT_getCertEnd = qIPhase.qIMsgs.Find(x => x.msgType == MsgType.ADT && x.msgCategory == MsgCategory.Other && (x.GlobalPktIndex > ADT_getCert.GlobalPktIndex));

                            if (ADT_getCertEnd != null)
                            {
                                qITest.UpdateTestDesc("Get_Certificate sequence End was found in protocol", -1);
                                qITest.UpdateTestResult(TestResult.PASS);
                                retVal = true;
                                // Every path after the cache step leaves the outer loop, so only
                                // the first Other-category ADT in the phase is ever evaluated.
                                break;
                            }
                            else
                            {
                                qITest.UpdateTestDesc("Get_Certificate sequence End is not found", -1);
                                qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                break;
                            }
                        }
                        else
                        {
                            qITest.UpdateTestDesc(String.Format("Get_Certificate sequence is not found after {0} packet", qIPhase.qIMsgs[i].msgType), -1);
                            qITest.UpdateTestResult(TestResult.NOT_TESTED);
                            break;
                        }
                    }
                }


                // Also reached when the phase has no Other-category ADT at all, because the loop
                // body never ran.
                if (ishavingGetCert == false)
                {
                    qITest.UpdateTestDesc("Start of Get_Certificate sequence is not found", -1);
                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
                }


            }
            catch (Exception ex)
            {

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QIHelper-> ValidateGetCertificateSequence()" + ex);
            }
            return retVal;

        }

        public bool ValidateCertificateChain(QITestResult qITest, QIPhaseControl qIPhase)
        {
            // Never assigned true, so this method always returns false and reports only through
            // qITest.
            bool returnval = false;
            try
            {
                //verify Procedure 2. Read Certificate Chain from BSUT just after the GetDigest1/GetCertificate
                bool foundDSR = false;
                for (int i = 0; i < qIPhase.qIMsgs.Count; i++)
                {
                    //find the DSR request to read the first block
                    if (qIPhase.qIMsgs[i].msgType == MsgType.DataStreamResponse)
                    {
                        if (foundDSR == false)
                        {

                            var _elmnt = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.ProtocolEnum);
                            // The first DataStreamResponse whose protocol element equals Read_CERT
                            // opens the chain. Earlier responses with other protocol values are
                            // ignored.
                            if (_elmnt.ParamValue == (int)exAuthProtocolType.Read_CERT)
                            {
                                foundDSR = true;
                                qITest.UpdateTestDesc("Start of Certification chain found in protocol", -1);
                                qITest.UpdateTestResult(TestResult.PASS);

                                // Looks for the reply to this response by type and list position.
                                var _respPAcket = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i].msgType, i);
                                if (_respPAcket != null)
                                {
                                    // The byte count is read from the opening response itself, not
                                    // from the reply packet found above.
                                    var _Bytecount = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.m_param3);
                                    qITest.UpdateTestDesc(String.Format("Received DSR/Poll response at {0}, obtained total byte value is: {1}", _respPAcket.GlobalPktIndex, _Bytecount.ParamValue), -1);
                                    qITest.UpdateTestResult(TestResult.PASS);
                                }
                                else
                                {
                                    qITest.UpdateTestDesc(String.Format("Response message for DSR/Poll was not found at packet index {0}", qIPhase.qIMsgs[i].GlobalPktIndex), -1);
                                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                }



                            }
                        }
                        else
                        {
                            //after the first rsponse from DSR the end of chain is identified by the Crc0=0xFF packet
                            if (qIPhase.qIMsgs[i].msgType == MsgType.DataStreamResponse)
                            {

                                var _elmnt = GetQIdecodedElement(qIPhase.qIMsgs[i].iMsgElements, MsgDecodedEnum.m_param3);

                                // An m_param3 value of 255 marks the final block. Only that
                                // block's reply is checked, and it must be an ACK to log the end
                                // of the chain.
                                if (_elmnt != null && _elmnt.ParamValue == 255)
                                {
                                    //this is the last valid adt scenario , verify the acknowledement .

                                    var _respPAcket = GetQImessageResponse(qIPhase.qIMsgs, qIPhase.qIMsgs[i], MsgDecodedEnum.MessageType);
                                    if (_respPAcket != null)
                                    {
                                        if (_respPAcket.msgType == MsgType.ACK)
                                        {
                                            qITest.UpdateTestDesc(String.Format("End of Certificate chain observed at packet index {0}", _respPAcket.GlobalPktIndex), -1);
                                            qITest.UpdateTestResult(TestResult.PASS);


                                        }

                                    }
                                }
                                else
                                {
                                    // Any later response that is not the final block adds a
                                    // NOT_TESTED note, so a long chain can produce several such
                                    // lines.
                                    qITest.UpdateTestDesc(String.Format("Observed unexpected DSR packets in Certificate chain at packet index {0}", qIPhase.qIMsgs[i].GlobalPktIndex), -1);
                                    qITest.UpdateTestResult(TestResult.NOT_TESTED);
                                }



                            }

                        }
                    }
                }


            }
            catch (Exception ex)
            {

                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QIHelper-> ValidateCertificateChain()" + ex);
            }
            return returnval;
        }
        /// <summary>
        /// Queries the message list for am ADT message with the digest element , get the first ADT message before the digest message
        /// </summary>
        /// <param name="qIMsgs"></param>
        /// <returns></returns>
        public QIMsg GetDiegestMessageFromList(List<QIMsg> qIMsgs)
        {
            // Returns null when no listed message carries a KeyVal element.
            QIMsg _digest = null;
            for (int i = 0; i < qIMsgs.Count; i++)
            {
                // Because && binds tighter than ||, the Other-category condition applies only to
                // ADT_7o. The other listed types match whatever their category.
                if (qIMsgs[i].msgType == MsgType.AskCertificate
                 || qIMsgs[i].msgType == MsgType.AskCertificateCached
                 || qIMsgs[i].msgType == MsgType.NotifyCertificate
                 || qIMsgs[i].msgType == MsgType.NotifyCertificateChanged
                || qIMsgs[i].msgType == MsgType.SendAKECertificate
                || qIMsgs[i].msgType == MsgType.SendAKECertificateCached
                 || qIMsgs[i].msgType == MsgType.ProvideExtCertificate
                 || qIMsgs[i].msgType == MsgType.ProvideExtCertificateCached
                || qIMsgs[i].msgType == MsgType.SendAKEExtCertificate
                || qIMsgs[i].msgType == MsgType.SendAKEExtCertificateCached
                || qIMsgs[i].msgType == MsgType.SendAuthUSCertificate
                 || qIMsgs[i].msgType == MsgType.Req_BSS_SModeAuth_F20_1
                 || qIMsgs[i].msgType == MsgType.Req_BSS_SModeAuth_F20_2
                || qIMsgs[i].msgType == MsgType.ADT_7o && qIMsgs[i].msgCategory == MsgCategory.Other)
                {


                    // The first listed message that has a decoded KeyVal element is returned.
                    // Listed messages without it are skipped.
                    _digest = qIMsgs[i];
                    var _msgelmnt2 = GetQIdecodedElement(qIMsgs[i].iMsgElements, MsgDecodedEnum.KeyVal);
                    if (_msgelmnt2 != null)
                    {
                        break;
                    }
                    else
                        _digest = null;


                }
            }
            return _digest;
        }

    }
}
