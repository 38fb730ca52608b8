/*
 * Turns decoded Qi packets captured in a test run into pass/fail verdicts on a QITestResult. Each
 * check reads decoded fields through GetQIdecodedElement, writes its verdict with UpdateTestResult
 * and an explanation with UpdateTestDesc, and usually ties the result to a packet's GlobalPktIndex
 * and start/stop times through ModuleHelper.Map_TestResult_Index_Timing. The per-packet Verify
 * methods share one scheme. Each expected value is optional: a negative argument, or a PRMC code
 * of zero, skips that field. A missing decoded element counts as a mismatch, and a null packet
 * records FAIL with a "failed to send" message. Where several fields are enabled, their result and
 * description calls run one after another in a fixed field order on the same result object.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using TeldeVio;
using AppFrameWork;


namespace QiDataModel
{
    public partial class QI_Helper
    {
        /// <summary>
        /// Checks the gap between each pair of neighbouring packets, in list order. t_ms and t_tol
        /// are in milliseconds and are scaled by .001 before being compared with differences of
        /// dStartTime, so those start times are taken as seconds. With a tolerance given, each gap
        /// must fall inside t_ms ± t_tol. Without one (t_tol == -1), each gap need only reach t_ms.
        /// Checking stops at the first failing pair, which leaves that pair's FAIL and description
        /// on the result.
        /// </summary>
        public bool ValidateConsecutivePacketTiming(QITestResult testResult, List<QIMsg> qIMsgs, double t_ms = -1, double t_tol = -1)
        {
            bool IsPassed = false;

            // An empty list is reported as PASS with an explanatory note and returns early, so no
            // packet index or timing is attached to the result.
            if (qIMsgs.Count == 0)
            {
                testResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                testResult.UpdateTestDesc("No consecutive packets are observed");
                return IsPassed;
            }
            else if (qIMsgs.Count == 1)
            {
                // One packet gives no pair to measure, so the result passes, names the packet type
                // through GetEnumDescription and points at that packet.
                testResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                testResult.UpdateTestDesc("BSUT detached after sending first " + (qIMsgs.First().msgType).GetEnumDescription() + " packet");
                ModuleHelper.Map_TestResult_Index_Timing(testResult, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);
            }
            else
            {
                // With two or more packets the result is anchored at the first packet, and the
                // loop below does not move that anchor, even when a later pair fails.
                ModuleHelper.Map_TestResult_Index_Timing(testResult, qIMsgs.First().GlobalPktIndex, qIMsgs.First().dStartTime, qIMsgs.First().dStopTime);
                // The loop runs Count - 1 times so that i + 1 is always a valid index; for 4
                // packets it compares the pairs (0,1), (1,2) and (2,3).
                for (int i = 0; i < qIMsgs.Count - 1; i++)
                {
                    // The gap is measured from start to start, so the length of the earlier packet
                    // is included in it; dStopTime is not used in this check.
                    double dTime = qIMsgs[i + 1].dStartTime - qIMsgs[i].dStartTime;
                    // -1 is the sentinel for "no tolerance" and selects the minimum-gap check in
                    // the else branch instead of the window check.
                    if (t_tol != -1)
                    {
                        // Both limits are converted from milliseconds to seconds. For example,
                        // t_ms = 250 and t_tol = 25 become 0.25 and 0.025, which gives a window of
                        // 0.225 to 0.275 seconds.
                        double dTargetTime = t_ms * .001;
                        double dTol = t_tol * .001;
                        // Both bounds are inclusive: with the window above, gaps of 0.225 and
                        // 0.275 seconds pass, while a gap of 0.276 seconds fails.
                        if (dTime >= dTargetTime - dTol && dTime <= dTargetTime + dTol)
                            testResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        else
                        {
                            // A failing pair sets FAIL and reports both start times, the measured
                            // gap and the window, each formatted with Units.MSecP3.
                            testResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            testResult.UpdateTestDesc("diff for packet at " + qIMsgs[i + 1].dStartTime.FormatTime(Units.MSecP3) + " and " + qIMsgs[i].dStartTime.FormatTime(Units.MSecP3) +
                                                      " is " + dTime.FormatTime(Units.MSecP3) + " Limit[" + (dTargetTime - dTol).FormatTime(Units.MSecP3) + " ~ " + (dTargetTime + dTol).FormatTime(Units.MSecP3) + " ]");
                            // Leaving the loop here makes this failure's description the last one
                            // written. Later pairs are never measured, so only the first violation
                            // is reported.
                            break;
                        }
                        // A passing pair also records its gap and window, in the same wording as
                        // the failure message, on each pass through the loop.
                        testResult.UpdateTestDesc("diff for packet at " + qIMsgs[i + 1].dStartTime.FormatTime(Units.MSecP3) + " and " + qIMsgs[i].dStartTime.FormatTime(Units.MSecP3) +
                                                    " is " + dTime.FormatTime(Units.MSecP3) + " Limit[" + (dTargetTime - dTol).FormatTime(Units.MSecP3) + " ~ " + (dTargetTime + dTol).FormatTime(Units.MSecP3) + " ]");
                    }
                    else
                    {
                        // Without a tolerance only a lower bound applies: with t_ms = 100, a gap
                        // of 0.15 seconds passes, 0.09 seconds fails, and there is no upper limit.
                        // With both arguments left at -1 the threshold is -0.001 seconds, so any
                        // start times that do not decrease pass.
                        if (dTime >= t_ms * .001)
                            testResult.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        else
                        {
                            // The first gap shorter than t_ms sets FAIL and records both start
                            // times and the expected minimum, and the break below ends the scan.
                            testResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                            testResult.UpdateTestDesc("diff for packet at " + qIMsgs[i + 1].dStartTime.FormatTime(Units.MSecP3) + " and " + qIMsgs[i].dStartTime.FormatTime(Units.MSecP3) + "is not" + t_ms.FormatTime(Units.MSecP3));
                            break;
                        }
                        testResult.UpdateTestDesc("diff for packet at " + qIMsgs[i + 1].dStartTime.FormatTime(Units.MSecP3) + " and " + qIMsgs[i].dStartTime.FormatTime(Units.MSecP3) + "is not" + t_ms.FormatTime(Units.MSecP3));
                    }
                }
            }
            return IsPassed;
        }

        /// <summary>
        /// Checks that the guaranteed power a packet requests equals half the potential power the
        /// BSUT advertised. The advertised value comes from the first CAP packet in the phase. The
        /// request comes from the first RenegotiationGuaranteedPower packet whose SRQType decodes
        /// to 1. For example, a potential power value of 30 expects a guaranteed power value of 15.
        /// </summary>
        public bool ValidateGuarenteedPowerNegotiatedtoPotentialPower(QITestResult testResult, QIPhaseControl qIPhase)
        {
            bool IspotentialPowerFlag = false;
            // List.Find returns the first matching packet or null, so only the first CAP packet in
            // the phase is used.
            QIMsg qIMsg0x18 = qIPhase.qIMsgs.Find(x => x.msgType == MsgType.CAP);
            // Candidate request packets are gathered with GetListOfSimilarPacketsinPhase and then
            // filtered by their SRQType element.
            var lstSRQ = this.GetListOfSimilarPacketsinPhase(qIPhase.qIMsgs, MsgType.RenegotiationGuaranteedPower);
            QIMsg objGP_SRQ = null;
            foreach (var obj in lstSRQ)
            {
                QIMsgElement SRQType = GetQIdecodedElement(obj.iMsgElements, MsgDecodedEnum.SRQType);
                // The null-conditional compare treats a packet without a decoded SRQType element
                // as not matching, so that packet is skipped rather than throwing. The first
                // packet that matches wins.
                if (SRQType?.DecodedVal == 1)
                {
                    objGP_SRQ = obj;
                    break;
                }
            }

            // The CAP check comes first, so when both packets are missing only the CAP failure is
            // reported.
            if (qIMsg0x18 != null)
            {
                QIMsgElement PotentialPowerVal = GetQIdecodedElement(qIMsg0x18.iMsgElements, MsgDecodedEnum.PotentialPowerVal);
                if (objGP_SRQ != null)
                {
                    QIMsgElement GuaranteedPowerVal = GetQIdecodedElement(objGP_SRQ.iMsgElements, MsgDecodedEnum.GuaranteedPowerValue);
                    // Equality is exact against half the potential value, with no tolerance: a
                    // guaranteed value of 12 against a potential value of 30 (expected 15) does
                    // not match. A matching value sets PASS.
                    if (GuaranteedPowerVal?.DecodedVal != PotentialPowerVal?.DecodedVal / 2)
                        testResult.UpdateTestResult(default(AppFrameWork.TestResult));
                    else
                        testResult.UpdateTestResult(AppFrameWork.TestResult.PASS);

                    // The second number printed is already halved, so the description shows the
                    // expected guaranteed value next to the actual one, each with at most one
                    // decimal place ("0.#").
                    testResult.UpdateTestDesc("Guaranteed Power value = " + GuaranteedPowerVal?.DecodedVal.ToString("0.#") + " and Potential Power value = " + 
                                                                         (PotentialPowerVal?.DecodedVal / 2)?.ToString("0.#"));
                    // The result points at the selected request packet, not at the CAP packet.
                    ModuleHelper.Map_TestResult_Index_Timing(testResult, objGP_SRQ.GlobalPktIndex, objGP_SRQ.dStartTime, objGP_SRQ.dStopTime);
                }
                else
                {
                    // Reached when no RenegotiationGuaranteedPower packet in the phase has SRQType
                    // 1, including when the phase holds no such packet at all.
                    testResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    testResult.UpdateTestDesc("Tester failed to send SRQ/GP data packet");
                }
            }
            else
            {
                testResult.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testResult.UpdateTestDesc("BSUT failed to send Power transmitter capability data packet");
            }
            return IspotentialPowerFlag;
        }

        /// <summary>
        /// Checks for a run of Control Error packets with the values -1, 0 or +1 between two
        /// assertion points. Packets are selected by global packet index, from asrLoad_1 to
        /// asrLoad_2, through GetControlErrorMsgsFromphase. GetMaxConsitiveCEVal is then given the
        /// count 10 and the allowed values. A null result and a result with fewer than ten packets
        /// both fail, with different descriptions.
        /// </summary>
        public void ValidateCEbetweenLoad(QITestResult itestObj, List<QIMsg> qIMsgs, AssersionMsg asrLoad_1 , AssersionMsg asrLoad_2)
        {
            var CEMsgs = this.GetControlErrorMsgsFromphase(qIMsgs,asrLoad_1.GlobalPktIndex, asrLoad_2.GlobalPktIndex);
            // The required count of 10 and the allowed values are passed here, and the same 10
            // appears again in the length check and in the messages below.
            var lstCE = this.GetMaxConsitiveCEVal(CEMsgs, 10, new List<double>() { -1, 0, 1 });
            if(lstCE != null)
            {
                // A returned list of ten or more packets passes; for example, a run of 12 packets
                // passes and a run of 9 fails.
                if (lstCE.Count >= 10)
                {
                    itestObj.UpdateTestDesc("Sequence of Control Error packets with -1, 0, +1 sent between "+ asrLoad_1.MsgDesc + " ~ " + asrLoad_2.MsgDesc);
                    itestObj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    // On a pass the result spans from the start of the first returned packet to
                    // the stop time of the last one.
                    ModuleHelper.Map_TestResult_Index_Timing(itestObj, lstCE.First().GlobalPktIndex, lstCE.First().dStartTime, lstCE.Last().dStopTime);
                }
                else
                {
                    itestObj.UpdateTestDesc("Control Error packets with -1, 0, +1 count between load " + asrLoad_1.MsgDesc + " ~ " + asrLoad_2.MsgDesc + " is less than 10");
                    itestObj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    // On failure the result spans from the start of asrLoad_1 to the start of
                    // asrLoad_2, which covers the whole searched window.
                    ModuleHelper.Map_TestResult_Index_Timing(itestObj, asrLoad_1.GlobalPktIndex, asrLoad_1.dStartTime, asrLoad_2.dStartTime);
                }
            }
            else
            {
                // A null result from GetMaxConsitiveCEVal gets its own description, but it is
                // anchored to the same window as a short run.
                itestObj.UpdateTestDesc("10 Control Error packets with -1, 0, +1 was not found between " + asrLoad_1.MsgDesc + " ~ " + asrLoad_2.MsgDesc);
                itestObj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                ModuleHelper.Map_TestResult_Index_Timing(itestObj, asrLoad_1.GlobalPktIndex, asrLoad_1.dStartTime, asrLoad_2.dStartTime);
            }

        }
        /// <summary>
        /// Compares up to four decoded fields of an Identification packet with expected values:
        /// Ext, minor version, major version and the PRMC code, in that order. An int argument
        /// below zero, or a PRMC code of 0, skips that field, so a PRMC code of 0 itself cannot be
        /// checked. Each field is compared with the element's ParamValue. When every check is left
        /// at its default, only the packet's position is recorded and no verdict is set here.
        /// </summary>
        public int VerifyIdentificationPacket(QITestResult testobj, QIMsg qIMsg, int Extfield = -1, int MinorVersionField = -1, int MajorVersionField = -1, uint uiPRMCcode = 0)
        {
            int IsQIDMessagePassed = -1;
            if (qIMsg != null)
            {
                // The packet position is recorded before any field check, so both passing and
                // failing field results point at this packet.
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                if (Extfield >= 0)
                {
                    var objExtenstionfield = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.Ext);
                    // A missing Ext element falls into the failure branch, where the ?. below
                    // prints an empty value instead of throwing.
                    if (objExtenstionfield != null && objExtenstionfield.ParamValue == Extfield)
                    {
                        testobj.UpdateTestDesc("Tester initiated Ext field in Identification message, Tester set Extension field is " + objExtenstionfield.ParamValue.ToString() + ", expected : " + Extfield.ToString());
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Ext field in Identification message, Tester set Extension field is " + objExtenstionfield?.ParamValue.ToString() + ", expected : " + Extfield.ToString());
                    }
                }
                if (MinorVersionField >= 0)
                {
                    // Same pattern as the Ext check, reading the MNRVER element.
                    var objMinorVersionfield = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.MNRVER);
                    if (objMinorVersionfield != null && objMinorVersionfield.ParamValue == MinorVersionField)
                    {
                        testobj.UpdateTestDesc("Tester initiated Minor Version field in Identification message, Tester set Minor version field is " + objMinorVersionfield.ParamValue.ToString() + ", expected : " + MinorVersionField.ToString());
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Minor Version field in Identification message, Tester set Minor version field is " + objMinorVersionfield?.ParamValue.ToString() + ", expected : " + MinorVersionField.ToString());
                    }

                }
                if (MajorVersionField >= 0)
                {
                    // Reads the MJRVER element for the major version comparison.
                    var objMinorVersionfield = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.MJRVER);
                    if (objMinorVersionfield != null && objMinorVersionfield.ParamValue == MajorVersionField)
                    {
                        testobj.UpdateTestDesc("Tester initiated Major Version field in Identification message, Tester set Major version field is " + objMinorVersionfield.ParamValue.ToString() + ", expected : " + MajorVersionField.ToString());
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Major Version field in Identification message, Tester set Major version field is " + objMinorVersionfield?.ParamValue.ToString() + ", expected : " + MajorVersionField.ToString());
                    }

                }
                // Unlike the int fields, the PRMC check is turned off by 0 rather than by a
                // negative value, because uiPRMCcode is unsigned.
                if (uiPRMCcode != 0)
                {
                    var objPRMCfield = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.MFRCODE);
                    if (objPRMCfield != null && objPRMCfield.ParamValue == uiPRMCcode)
                    {
                        // Values above 255 are printed as plain hex, so 4660 gives "0x1234".
                        // Convert.ToUInt16 throws OverflowException for a value above 65535.
                        if(objPRMCfield.ParamValue > 255)
                        {
                            testobj.UpdateTestDesc("Tester set PRMC field is 0x" + System.Convert.ToUInt16(objPRMCfield.ParamValue).ToString("X").ToUpper());
                        }
                        else
                        {
                            // Values of 255 or less get a fixed "0x00" prefix, so 90 is printed as
                            // "0x005A".
                            testobj.UpdateTestDesc("Tester set PRMC field is 0x00" + objPRMCfield.ParamValue.ToString("X").ToUpper());
                        }
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid PRMC field in Identification message, Tester set PRMC field is 0x" + objPRMCfield?.ParamValue.ToString("X").ToUpper().PadLeft(4) + ", expected : 0x" + uiPRMCcode.ToString("X").ToUpper().PadLeft(4));
                    }
                }
            }
            else
            {
                testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send identification packet, verify setup and rerun.");
            }

            return IsQIDMessagePassed;
        }
        /// <summary>
        /// Checks only that the Extended Identification packet exists. Its fields are not compared,
        /// and a pass sets no description.
        /// </summary>
        public int VerifyExtendedIdentificationPacket(QITestResult testobj, QIMsg qIMsg)
        {
            int IsQIDMessagePassed = -1;
            if (qIMsg != null)
            {
                testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
            }
            else
            {
                testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.UpdateTestDesc("Tester Could not initiated Extended identification message after identification message.");
            }
            return IsQIDMessagePassed;
        }
        /// <summary>
        /// Checks a Power Control Hold Off packet. When PowerControlHoldOffTimefield is zero or
        /// more, the decoded hold-off time field must equal it; a negative argument passes on the
        /// packet's presence alone.
        /// </summary>
        public int VerifyPowerControlHoldOffPacket(QITestResult testobj, QIMsg qIMsg, int PowerControlHoldOffTimefield = -1)
        {
            int IsQIDMessagePassed = -1;
            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                if (PowerControlHoldOffTimefield >= 0)
                {
                    var objHoldOfTime = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.power_control_hold_off_time_field);
                    // The comparison is an exact match with ParamValue. A missing element fails,
                    // and its value is printed as empty.
                    if (objHoldOfTime != null && objHoldOfTime.ParamValue == PowerControlHoldOffTimefield)
                    {
                        testobj.UpdateTestDesc("Tester initiated Power Control Hold Off Packet, Tester set field :" + objHoldOfTime.ParamValue.ToString() + " Expected:" + PowerControlHoldOffTimefield.ToString());
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Power Control Hold Off Packet, Tester set field :" + objHoldOfTime?.ParamValue.ToString() + " Expected:" + PowerControlHoldOffTimefield.ToString());
                    }
                }
                else
                {
                    testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                }
            }
            else
            {
                testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send Power Control Hold Off packet, verify setup and rerun.");
            }
            return IsQIDMessagePassed;
        }
        /// <summary>
        /// Checks a Configuration packet against up to eight optional expected fields, in the order
        /// Count, Prop, Neg, Pol, Depth, Reserved bits, Zero bit and AI. Each argument below zero
        /// skips its field. Each enabled field makes its own PASS or FAIL call and description call
        /// on the shared result object.
        /// </summary>
        public int VerifyConfigurationPacket(QITestResult testobj, QIMsg qIMsg, int CountField = -1, int PropField = -1, int NegField = -1, int PolField = -1, int DepthField = -1, int Reservedbits = -1, int ZERObit = -1 ,int AI = -1)
        {
            int IsQIDMessagePassed = -1;
            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                if (CountField >= 0)
                {
                    QIMsgElement CountFieldElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.CountField);
                    // Every field check in this method has the same shape. It looks up the decoded
                    // element and compares ParamValue exactly; on failure it prints the actual
                    // value through ?., so a missing element shows as empty.
                    if (CountFieldElement != null && CountFieldElement.ParamValue == CountField)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set Count field in Configuration message :" + CountFieldElement.ParamValue.ToString() + " Expected :" + CountField.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Count field in Configuration message, tester set :" + CountFieldElement?.ParamValue.ToString() + " Expected :" + CountField.ToString());
                    }
                }
                if (PropField >= 0)
                {
                    QIMsgElement PropFieldElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.PropField);
                    if (PropFieldElement != null && PropFieldElement.ParamValue == PropField)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set Prop field in Configuration message :" + PropFieldElement.ParamValue.ToString() + " Expected :" + PropField.ToString());
                    }
                    else
                    {

                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Prop Field in configuration message, tester Set :" + PropFieldElement?.ParamValue.ToString() + " Expected :" + PropField.ToString());
                    }
                }
                if (NegField >= 0)
                {
                    QIMsgElement NegFieldElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.NegField);
                    if (NegFieldElement != null && NegFieldElement.ParamValue == NegField)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set Neg field in Configuration message :" + NegFieldElement.ParamValue.ToString() + " Expected :" + NegField.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Neg Field in configuration message, tester Set :" + NegFieldElement?.ParamValue.ToString() + " Expected :" + NegField.ToString());
                    }
                }
                if (PolField >= 0)
                {
                    QIMsgElement PolFieldElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.PolField);
                    if (PolFieldElement != null && PolFieldElement.ParamValue == PolField)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set polarity field in Configuration message :" + PolFieldElement.ParamValue.ToString() + " Expected :" + PolField.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Polarity Field in configuration message, tester Set :" + PolFieldElement?.ParamValue.ToString() + " Expected :" + PolField.ToString());
                    }
                }
                if (DepthField >= 0)
                {
                    QIMsgElement DepthFieldElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.DepthField);
                    if (DepthFieldElement != null && DepthFieldElement.ParamValue == DepthField)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set Depth field in Configuration message :" + DepthFieldElement.ParamValue.ToString() + " Expected :" + DepthField.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Depth Field in configuration message, tester Set :" + DepthFieldElement?.ParamValue.ToString() + " Expected :" + DepthField.ToString());
                    }
                }
                if (Reservedbits >= 0)
                {
                    QIMsgElement ReservedBitsElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ReservedBits);
                    if (ReservedBitsElement != null && ReservedBitsElement.ParamValue == Reservedbits)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set Reserved field in Configuration message :" + ReservedBitsElement.ParamValue.ToString() + " Expected :" + Reservedbits.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Reserved Field in configuration message, tester Set :" + ReservedBitsElement?.ParamValue.ToString() + " Expected :" + Reservedbits.ToString());
                    }
                }
                if (ZERObit >= 0)
                {
                    QIMsgElement ZeroBitsElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ZeroBit);
                    if (ZeroBitsElement != null && ZeroBitsElement.ParamValue == ZERObit)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set Zero field in Configuration message :" + ZeroBitsElement.ParamValue.ToString() + " Expected :" + ZERObit.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Zero field in Configuration message, tester set :" + ZeroBitsElement?.ParamValue.ToString() + " Expected :" + ZERObit.ToString());
                    }
                }
                // The AI check reuses the local name from the Zero bit check; only
                // MsgDecodedEnum.AI differs.
                if (AI >= 0)
                {
                    QIMsgElement ZeroBitsElement = this.GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.AI);
                    if (ZeroBitsElement != null && ZeroBitsElement.ParamValue == AI)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester set AI field in Configuration message :" + ZeroBitsElement.ParamValue.ToString() + " Expected :" + AI.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid AI field in Configuration message, tester set :" + ZeroBitsElement?.ParamValue.ToString() + " Expected :" + AI.ToString());
                    }
                }
                else
                {
                    // This branch belongs to the AI check alone. It runs whenever AI is negative,
                    // after the earlier field checks have made their calls.
                    testobj.UpdateTestResult(AppFrameWork.TestResult.PASS); 
                }
            }
            else
            {
                // A null packet skips every field check and records a single FAIL.
                testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send Configuration packet, verify setup and rerun.");
            }
            return IsQIDMessagePassed;
        }
        /// <summary>
        /// Passes whenever the Proprietary packet is present, whatever ProprietaryVal is; a null
        /// packet is the only failure.
        /// </summary>
        public int VerifyProprietaryPacket(QITestResult testobj, QIMsg qIMsg, int ProprietaryVal = -1)
        {
            int IsQIDMessagePassed = -1;
            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);

                if (ProprietaryVal >= 0)
                {
                    var objProprietaryValue = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ProprietaryField);
                    testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                }
                else
                {
                    testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                }
            }
            else
            {
                testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send Proprietary packet, Verify the setup and rerun");
            }
            return IsQIDMessagePassed;
        }
        /// <summary>
        /// Checks an End Power Transfer packet. When EndPowerTransferCode is zero or more, the
        /// decoded code must equal it exactly; a negative argument passes on presence alone.
        /// </summary>
        public int VerifyEndPowerTransferPacket(QITestResult testobj, QIMsg qIMsg, int EndPowerTransferCode = -1)
        {
            int IsQIDMessagePassed = -1;
            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);
                if (EndPowerTransferCode >= 0)
                {
                    var objEndPowerValue = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.EndPowerTransferCode);
                    if (objEndPowerValue != null && objEndPowerValue.ParamValue == EndPowerTransferCode)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        testobj.UpdateTestDesc("Tester initiated End_Power_Transfer_Code field , Tester set field :" + objEndPowerValue.ParamValue.ToString() + " Expected : " + EndPowerTransferCode.ToString());
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid End_Power_Transfer_Code field, Tester set field :" + objEndPowerValue?.ParamValue.ToString() + " Expected:" + EndPowerTransferCode.ToString());
                    }
                }
                else
                {
                    testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                }
            }
            else
            {
                testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send End Power Transfer Packet , verify setup and rerun.");
            }
            return IsQIDMessagePassed;
        }
        /// <summary>
        /// Checks a Charge Status packet. When ChargeStatusValue is zero or more, the decoded value
        /// must equal it exactly; a negative argument passes on presence alone.
        /// </summary>
        public int VerifyChargeStatusPacket(QITestResult testobj, QIMsg qIMsg, int ChargeStatusValue = -1)
        {
            int IsQIDMessagePassed = -1;
            if (qIMsg != null)
            {
                ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex, qIMsg.dStartTime, qIMsg.dStopTime);


                if (ChargeStatusValue >= 0)
                {
                    var objChargeStatus = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.ChargeStatusValue);
                    if (objChargeStatus != null && objChargeStatus.ParamValue == ChargeStatusValue)
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                        // Both values are printed in hex without padding, so an expected charge
                        // status of 100 appears as "0x64".
                        testobj.UpdateTestDesc("Tester initiated Charge Status Value field , Tester set field : 0x" + objChargeStatus.ParamValue.ToString("X") + " Expected : 0x" + ChargeStatusValue.ToString("X"));
                    }
                    else
                    {
                        testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                        testobj.UpdateTestDesc("Tester initiated invalid Charge Status Value field, Tester set field : 0x" + objChargeStatus?.ParamValue.ToString("X") + " Expected: 0x" + ChargeStatusValue.ToString("X"));
                    }
                }
                else
                {
                    testobj.UpdateTestResult(AppFrameWork.TestResult.PASS);
                }
            }
            else
            {
                testobj.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                testobj.UpdateTestDesc("Tester failed to send Charge Status Packet , verify setup and rerun.");
            }
            return IsQIDMessagePassed;
        }
    }
}
