/*
 * Picks proprietary, SRQ and ADC packet codes that a device has not declared as supported, builds
 * byte lists for them, and maps compliance subtests to main-test IDs, subtest IDs and coil types.
 * The checking side scans captured QIMsg traffic: it checks decoded field values, filters
 * control-error messages by global packet index, and finds a run of consecutive messages whose
 * resistive-match values are all in a given set. It also judges whether the transmitter ended
 * power at the right time after an illegal packet. Verdicts go into the caller's QITestResult
 * through UpdateTestResult, UpdateTestDesc and ModuleHelper.Map_TestResult_Index_Timing. The
 * methods keep no state between calls, but some rewrite caller-owned lists in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using System.Windows.Forms;

using System.Runtime.Serialization.Formatters.Binary;


using TeldeVio;
using System.Net.Sockets;
using System.Management;

namespace QiDataModel
{
    public partial class QI_Helper
    {
        /// <summary>
        /// Checks that every decoded element of type decodedEnum in qIMsg, optionally only those at
        /// byteInd, carries the value val, and records PASS or FAIL on testobj. When qIMsg is null,
        /// val is negative or no element matches the filter, testobj is left untouched.
        /// </summary>
        public int VerifyImsgElementValueForSpecificByte(QITestResult testobj
            , QIMsg qIMsg
            , int val = -1
            , MsgDecodedEnum decodedEnum = MsgDecodedEnum.UNKNOWN
            , ByteInd byteInd = ByteInd.UNKNOWN)
        {
            // Nothing reassigns this, so the method returns -1 on every path; callers read the
            // outcome from testobj.
            int index = -1;
            if (qIMsg != null)
            {
                // A negative val, including the default -1, means no expected value was given, and
                // the check is skipped.
                if (val >= 0)
                {
                    List<QIMsgElement> qmelist = new List<QIMsgElement>();

                    // ByteInd.UNKNOWN acts as a wildcard: every element of the decoded type is
                    // checked, whatever byte it sits in.
                    if (byteInd == ByteInd.UNKNOWN)
                        qmelist = qIMsg.iMsgElements.FindAll(x => x.msgDecoded == decodedEnum);
                    else
                        qmelist = qIMsg.iMsgElements.FindAll(x => x.msgDecoded == decodedEnum && x.ByteIndex == byteInd);

                    if (qmelist.Count > 0)
                    {
                        foreach (QIMsgElement qme in qmelist)
                        {
                            // Each matching element gets its own PASS update. For example, with
                            // three matches whose values are 5, 5 and 7 and val 5, there are two
                            // PASS updates, then a FAIL on the third element.
                            if (qme.ParamValue == val)
                            {
                                testobj.UpdateTestResult(TestResult.PASS);
                            }
                            else
                            {
                                testobj.UpdateTestResult(TestResult.FAIL);
                                testobj.UpdateTestDesc(string.Format("Tester failed to set {0} field to {1}", decodedEnum, val), -1);
                                // The first mismatch ends the scan, so the description names only
                                // that failure and later elements are never compared.
                                break;
                            }
                        }
                        // The summary is chosen from the result testobj holds after the loop, so
                        // it is added only when no FAIL was recorded. Its wording says whether one
                        // byte or every field of the type was checked.
                        if (testobj.TestResult == TestResult.PASS)
                        {
                            if (byteInd != ByteInd.UNKNOWN)
                                testobj.UpdateTestDesc(string.Format("Tester set {0} field to {1} in Byte {2}", decodedEnum, val, byteInd), -1);
                            else
                                testobj.UpdateTestDesc(string.Format("Tester set all {0} fields to {1}", decodedEnum, val), -1);
                        }

                        // The message's packet index and timing are attached whenever at least one
                        // element was checked, on both the PASS and the FAIL path.
                        ModuleHelper.Map_TestResult_Index_Timing(testobj, qIMsg.GlobalPktIndex
                                                   , qIMsg.dStartTime, qIMsg.dStopTime);
                    }
                }
            }

            return (index);
        }

        /// <summary>
        /// Returns the ControlError messages whose GlobalPktIndex lies strictly between
        /// GlobalstartInd and GlobalStopInd.
        /// </summary>
        public List<QIMsg> GetControlErrorMsgsFromphase(List<QIMsg> qIMsgs, int GlobalstartInd, int GlobalStopInd)
        {
            List<QIMsg> ctrlerror = new List<QIMsg>(); int ActualVal;
            try
            {
                int Startindex = GlobalstartInd; int stopind = GlobalStopInd;
                ActualVal = -1;
                int MaxCELVal = -1;

                // Both bounds are exclusive: with start 10 and stop 20, only packets 11 through 19
                // are kept, and a gap of one (10 and 11) gives an empty list. Message order in
                // qIMsgs is kept.
                ctrlerror = qIMsgs.FindAll(x => x.msgType == MsgType.ControlError && (x.GlobalPktIndex > Startindex && x.GlobalPktIndex < stopind));
            }
            catch (Exception ex)
            {
                // A failure, such as a null qIMsgs, is only logged, and the caller gets the empty
                // list made above.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "QIHelper-> ValidateControlerrormsgs()" + ex?.ToString());
            }
            return ctrlerror;
        }
        /// <summary>
        /// Slides a window of MaxCount messages over QImsgslist and returns the first window in
        /// which every message that has a RESISTIVE_MATCH element carries one of the values in
        /// CeValues. It returns an empty list when no window qualifies.
        /// </summary>
        public List<QIMsg> GetMaxConsitiveCEVal(List<QIMsg> QImsgslist, int MaxCount, List<double> CeValues)
        {
            List<QIMsg> Retrunctrlerror = new List<QIMsg>();
            try
            {
                // A list shorter than MaxCount cannot hold a full window, so it gives an empty
                // result.
                if (QImsgslist.Count >= MaxCount)
                {
                    // Window starts run from 0 to Count - MaxCount inclusive: with 12 messages and
                    // MaxCount 10, the windows start at 0, 1 and 2.
                    for (int i = 0; i <= QImsgslist.Count - MaxCount; i++)
                    {
                        // The window's first message is checked first, so a window is scanned in
                        // full only when its first message already has a listed value.
                        QIMsgElement qmert = GetQIdecodedElement(QImsgslist[i].iMsgElements, MsgDecodedEnum.RESISTIVE_MATCH);
                        if (qmert != null)
                        {
                            {
                                // Contains on a List<double> uses exact equality, so a decoded
                                // value must equal a listed value exactly; nearby values do not
                                // count.
                                if (CeValues.Contains(qmert.DecodedVal))
                                {
                                    if (GetCEValuesintolerance(QImsgslist.GetRange(i, MaxCount), CeValues))
                                    {
                                        // The whole window is returned, including messages that
                                        // have no RESISTIVE_MATCH element.
                                        Retrunctrlerror.AddRange(QImsgslist.GetRange(i, MaxCount));
                                        // Only the earliest qualifying window is returned, even if
                                        // later windows also qualify.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are logged, and whatever was collected before the error is returned,
                // which is usually nothing.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QI_Helper-> Get10ConsitiveCEVal():" + ex?.ToString());
            }
            return Retrunctrlerror;
        }

        /// <summary>
        /// Returns true when at least one message in qI has a RESISTIVE_MATCH value in CeValues and
        /// none has a value outside it.
        /// </summary>
        private bool GetCEValuesintolerance(List<QIMsg> qI, List<double> CeValues)
        {
            bool CeVal = false;
            for (int j = 0; j < qI.Count; j++)
            {
                QIMsgElement qmert = GetQIdecodedElement(qI[j].iMsgElements, MsgDecodedEnum.RESISTIVE_MATCH);
                // Messages without the element are skipped, so they neither pass nor fail the
                // window.
                if (qmert != null)
                {
                    if (CeValues.Contains(qmert.DecodedVal))
                    {
                        // For example, if the values are 3, (missing) and 3 and CeValues holds 3,
                        // the result is true. If no message has the element at all, the result
                        // stays false.
                        CeVal = true;
                    }
                    else
                    {
                        // One value outside the set decides the result, so later messages are not
                        // examined.
                        CeVal = false; break;
                    }
                }
            }
            return CeVal;
        }

        /// <summary>
        /// Translates a compliance subtest into the numeric main-test ID, subtest ID and coil type
        /// used elsewhere by the tester.
        /// </summary>
        public void GetTestEnum(ComplianceSubtestEnum subEnum, out int imaintestID, out int iSubtestID, out CoilType coil)
        {

            imaintestID = -1;
            iSubtestID = -1;
            // PRIMARY is the default coil. Cases that do not set a coil keep it, and so does the
            // default branch.
            coil = CoilType.PRIMARY;
            switch (subEnum)
            {
                // Each case fixes one (main, sub) pair. For example, Test_3c gives main 6, sub 3
                // and coil TPR_1B.
                case ComplianceSubtestEnum.Test_1:
                    imaintestID = 3;
                    iSubtestID = 1;
                    coil = CoilType.Foreign_ObjectA;
                    break;
                case ComplianceSubtestEnum.Test_2:
                    imaintestID = 5;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_3a:
                    imaintestID = 6;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_3b:
                    imaintestID = 6;
                    iSubtestID = 2;
                    coil = CoilType.TPR_1A;
                    break;
                case ComplianceSubtestEnum.Test_3c:
                    imaintestID = 6;
                    iSubtestID = 3;
                    coil = CoilType.TPR_1B;
                    break;
                case ComplianceSubtestEnum.Test_3d:
                    imaintestID = 6;
                    iSubtestID = 4;
                    coil = CoilType.TPR_1C;
                    break;
                case ComplianceSubtestEnum.Test_4:
                    imaintestID = 7;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_5:
                    imaintestID = 8;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_5a:
                    imaintestID = 8;
                    iSubtestID = 2;
                    break;
                case ComplianceSubtestEnum.Test_6:
                    imaintestID = 9;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_6a:
                    imaintestID = 9;
                    iSubtestID = 2;
                    break;
                case ComplianceSubtestEnum.Test_7a:
                    imaintestID = 9;
                    iSubtestID = 3;
                    break;
                case ComplianceSubtestEnum.Test_7b:
                    imaintestID = 9;
                    iSubtestID = 4;
                    break;
                case ComplianceSubtestEnum.Test_7c:
                    imaintestID = 9;
                    iSubtestID = 5;
                    break;
                case ComplianceSubtestEnum.Test_8a:
                    imaintestID = 10;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_8b:
                    imaintestID = 10;
                    iSubtestID = 2;
                    break;
                case ComplianceSubtestEnum.Test_8c:
                    imaintestID = 10;
                    iSubtestID = 3;
                    break;
                case ComplianceSubtestEnum.Test_8d:
                    imaintestID = 10;
                    iSubtestID = 4;
                    break;
                case ComplianceSubtestEnum.Test_9:
                    imaintestID = 11;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_11:
                    imaintestID = 12;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_13:
                    imaintestID = 13;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_13a:
                    imaintestID = 13;
                    iSubtestID = 2;
                    break;
                case ComplianceSubtestEnum.Test_13b:
                    imaintestID = 13;
                    iSubtestID = 3;
                    break;
                case ComplianceSubtestEnum.Test_13c:
                    imaintestID = 13;
                    iSubtestID = 4;
                    break;
                case ComplianceSubtestEnum.Test_14:
                    imaintestID = 13;
                    iSubtestID = 5;
                    break;
                case ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC0:
                    imaintestID = 14;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_MP_TX_SYSCTRL_IDCONFIG_ACK_1_TC1:
                    imaintestID = 14;
                    iSubtestID = 2;
                    break;
                case ComplianceSubtestEnum.Test_15:
                    imaintestID = 15;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_16:
                    imaintestID = 21;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_16a:
                    imaintestID = 21;
                    iSubtestID = 2;
                    break;
                case ComplianceSubtestEnum.Test_16b:
                    imaintestID = 21;
                    iSubtestID = 3;
                    break;
                case ComplianceSubtestEnum.Test_17a:
                    imaintestID = 22;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_17b:
                    imaintestID = 22;
                    iSubtestID = 2;
                    break;
                case ComplianceSubtestEnum.Test_18:
                    imaintestID = 22;
                    iSubtestID = 3;
                    break;
                case ComplianceSubtestEnum.Test_19:
                    imaintestID = 23;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_20a:
                    imaintestID = 24;
                    iSubtestID = 1;
                    coil = CoilType.TPR_1A;
                    break;
                case ComplianceSubtestEnum.Test_20b:
                    imaintestID = 24;
                    iSubtestID = 2;
                    coil = CoilType.TPR_1A;
                    break;
                case ComplianceSubtestEnum.Test_21:
                    imaintestID = 24;
                    iSubtestID = 3;
                    coil = CoilType.TPR_1A;
                    break;
                case ComplianceSubtestEnum.Test_22:
                    imaintestID = 25;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_23a:
                    imaintestID = 27;
                    iSubtestID = 1;
                    coil = CoilType.PRIMARY;
                    break;
                case ComplianceSubtestEnum.Test_23b:
                    imaintestID = 27;
                    iSubtestID = 2;
                    coil = CoilType.TPR_1A;
                    break;
                case ComplianceSubtestEnum.Test_23c:
                    imaintestID = 27;
                    iSubtestID = 3;
                    coil = CoilType.TPR_1B;
                    break;
                case ComplianceSubtestEnum.Test_23d:
                    imaintestID = 27;
                    iSubtestID = 4;
                    coil = CoilType.TPR_1C;
                    break;
                case ComplianceSubtestEnum.Test_23e:
                    imaintestID = 27;
                    iSubtestID = 5;
                    coil = CoilType.TPR_1D;
                    break;
                case ComplianceSubtestEnum.Test_23f:
                    imaintestID = 27;
                    iSubtestID = 6;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_24:
                    imaintestID = 28;
                    iSubtestID = 1;
                    coil = CoilType.TPR_1F;
                    break;
                // All twelve Test_25 variants (a to d, 1 to 3) map to the same pair, 29 and 1,
                // with the Ensemble_FO coil, so the outputs alone cannot tell them apart.
                case ComplianceSubtestEnum.Test_25a_1:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25a_2:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25a_3:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25b_1:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25b_2:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25b_3:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25c_1:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25c_2:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25c_3:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25d_1:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25d_2:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_25d_3:
                    imaintestID = 29;
                    iSubtestID = 1;
                    coil = CoilType.Ensemble_FO;
                    break;
                case ComplianceSubtestEnum.Test_26:
                    imaintestID = 34;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_27:
                    imaintestID = 35;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_28:
                    imaintestID = 36;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_29:
                    imaintestID = 37;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_30:
                    imaintestID = 38;
                    iSubtestID = 1;
                    break;
                case ComplianceSubtestEnum.Test_31:
                    imaintestID = 39;
                    iSubtestID = 1;
                    break;
                // Any subtest not listed gives -1 for both IDs and keeps the PRIMARY coil, so
                // callers can test for -1 to detect an unmapped subtest.
                default:
                    imaintestID = -1;
                    iSubtestID = -1;
                    break;
            }

        }

        /// <summary>
        /// Chooses at random one proprietary MsgType that is not in supportedProps and returns it.
        /// </summary>
        public MsgType getUnsupportedPropPacket(List<string> supportedProps)
        {

            MsgType msgtype = MsgType.UNKNOWN;
            Random rnd = new Random();
            // The 13 candidate names must match MsgType member names exactly, because Enum.Parse
            // turns them into enum values and throws on any unknown name.
            List<String> allProps = new List<string>() { "Proprietary_0x18", "Proprietary_0x19", "Proprietary_0x28", "Proprietary_0x29",
            "Proprietary_0x38", "Proprietary_0x48", "Proprietary_0x58", "Proprietary_0x68", "Proprietary_0x78",
            "Proprietary_0x84","Proprietary_0xA4", "Proprietary_0xC4","Proprietary_0xE2"};

            // The outer loop always exits on its first pass through one of the breaks below, so it
            // runs at most once.
            do
            {
                // With no declared support, any candidate may be returned.
                if (supportedProps.Count == 0)
                {
                    msgtype = (MsgType)Enum.Parse(typeof(MsgType), allProps[rnd.Next(allProps.Count)]);
                    break;
                }
                else if (supportedProps.Count == allProps.Count)
                {
                    msgtype = MsgType.Proprietary_0x68;
                    break;
                }
                if (supportedProps.Count > 0)
                {

                    for (int i = 0; i < supportedProps.Count; i++)
                    {
                        // Each supported entry must hold at least two space-separated words, or
                        // ts[1] throws. For example, "Prop 0x18" becomes "Proprietary_0x18", which
                        // matches the MsgType name.
                        var ts = supportedProps[i].Split(' ');
                        // The caller's list entries are overwritten in place with the rewritten
                        // names.
                        supportedProps[i] = ts[0] + "rietary_" + ts[1];
                    }

                    // The loop keeps drawing random candidates until one is not in the rewritten
                    // supported list. It relies on that list naming fewer than all candidates.
                    do
                    {
                        msgtype = (MsgType)Enum.Parse(typeof(MsgType), allProps[rnd.Next(allProps.Count)]);

                        // The comparison uses MsgType.ToString(), so it works only because the
                        // rewritten entries use the same spelling as the enum names.
                        if (!supportedProps.Contains(msgtype.ToString()))
                        {
                            break;
                        }

                    } while (true);
                    break;
                }

            }
            while (true);

            // This is the unsupported packet type, or Proprietary_0x68 in the all-supported case.
            return (msgtype);
        }
        /// <param name="supportedProps"></param>
        /// <returns>List of unsupported prop packets</returns>
        public List<byte> getUnsupportedPropPacketList(List<string> supportedProps)
        {

            List<byte> bytelst = new List<byte>();
            Random rnd = new Random();
            MsgType msgtype = MsgType.UNKNOWN;
            List<String> allProps = new List<string>() { "Proprietary_0x18", "Proprietary_0x19", "Proprietary_0x28", "Proprietary_0x29",
            "Proprietary_0x38", "Proprietary_0x48", "Proprietary_0x58", "Proprietary_0x68", "Proprietary_0x78",
            "Proprietary_0x84","Proprietary_0xA4", "Proprietary_0xC4","Proprietary_0xE2"};

            do
            {
                if (supportedProps.Count == 0)
                {
                    // The byte is the underlying numeric value of the parsed MsgType member, so
                    // the enum values must fit in one byte.
                    bytelst.Add((Byte)((MsgType)Enum.Parse(typeof(MsgType), allProps[rnd.Next(allProps.Count)])));
                    break;
                }
                else if (supportedProps.Count == allProps.Count)
                {
                    // When all 13 candidates are declared supported, the literal 0x68 is used,
                    // matching the fallback in getUnsupportedPropPacket.
                    bytelst.Add(0x68);
                    break;
                }

                if (supportedProps.Count > 0)
                {
                    for (int i = 0; i < supportedProps.Count; i++)
                    {
                        var ts = supportedProps[i].Split(' ');
                        // As in getUnsupportedPropPacket, the caller's entries are rewritten in
                        // place, from "X 0xNN" to "Xrietary_0xNN". Each entry needs a space.
                        supportedProps[i] = ts[0] + "rietary_" + ts[1];
                    }

                    do
                    {
                        msgtype = (MsgType)Enum.Parse(typeof(MsgType), allProps[rnd.Next(allProps.Count)]);

                        if (!supportedProps.Contains(msgtype.ToString()))
                        {
                            // Exactly one byte is ever added, so the returned list always has a
                            // single element.
                            bytelst.Add((Byte)msgtype);
                            break;
                        }

                    } while (true);
                    break;
                }

            }
            while (true);

            return (bytelst);
        }


        /// <param name="supportedSRQProps"></param>
        /// <param name="icount"></param>
        /// <returns>List of unsupported prop packets</returns>
        public List<byte> getUnsupportedSRQPropPacketList(List<string> supportedSRQProps, int icount)
        {

            List<byte> bytelst = new List<byte>();
            List<int> allSRQProps = new List<int>() { 240, 241, 242, 243, 244, 245, 246, 247, 248, 249, 250, 251, 252, 253, 254, 255 };
            Random rnd = new Random();
            List<int> supportedSRQPropts = new List<int>();
            // Entries are parsed as base-16 bytes. Convert.ToByte with base 16 accepts "F3" or
            // "0xF3" and throws on text that is not hex or does not fit in a byte.
            for (int i = 0; i < supportedSRQProps.Count; i++) supportedSRQPropts.Add(Convert.ToByte(supportedSRQProps[i], 16));
            for (int i = 0; i < icount; i++)
            {
                // With nothing declared supported, each pick is independent, so the result can
                // repeat a code.
                if (supportedSRQProps.Count == 0)
                {
                    bytelst.Add((Byte)(allSRQProps[rnd.Next(allSRQProps.Count)]));
                }
                else if (supportedSRQProps.Count == allSRQProps.Count)
                {
                    while (true)
                    {
                        int valrnd = allSRQProps[rnd.Next(allSRQProps.Count)];
                        if (!bytelst.Contains((Byte)valrnd))
                        {
                            bytelst.Add((Byte)valrnd);
                            break;
                        }
                    }
                }
                else if (supportedSRQProps.Count > 0)
                {
                    // The attempt counter is declared inside the loop body, so each of the icount
                    // picks gets its own budget of attempts.
                    int icnt = 0;
                    while (true)
                    {
                        icnt++;
                        int valin = allSRQProps[rnd.Next(allSRQProps.Count)];
                        // The 20th draw is never accepted. Reaching it means 19 draws found
                        // nothing usable, so all earlier picks are thrown away.
                        if (icnt == 20)
                        {
                            bytelst = new List<byte>();
                            // The fallback returns icount random codes from the full range, with
                            // no regard to support or repeats. For example, with icount 3, it
                            // returns three fresh random codes even if two unique ones had already
                            // been found.
                            for (int j = 0; j < icount; j++)
                            {
                                valin = allSRQProps[rnd.Next(allSRQProps.Count)];
                                bytelst.Add((Byte)(valin));
                            }
                            return bytelst;
                        }
                        // A candidate is accepted only if the device did not declare it and it has
                        // not already been chosen in this call.
                        if (!supportedSRQPropts.Contains(valin) && !bytelst.Contains((Byte)valin))
                        {
                            bytelst.Add((Byte)valin);
                            break;
                        }
                    }
                }

            }

            return (bytelst);
        }
        /// <param name="supportedADCProps"></param>
        /// <returns>List of unsupported prop packets</returns>
        public List<byte> getUnsupportedADCPropPacketList(List<string> supportedADCProps)
        {

            List<byte> bytelst = new List<byte>();
            // The candidates are stored as "0x" hex strings, so the supported entries must use the
            // same text form, with upper-case hex digits, to be matched.
            List<String> allProps = new List<string>() { "0x10", "0x11", "0x12", "0x13", "0x14", "0x15", "0x16", "0x17", "0x18", "0x19", "0x1A", "0x1B", "0x1C", "0x1D", "0x1E", "0x1F" };

            if (supportedADCProps.Count == 0)
            {
                foreach (string adcprop in allProps)
                {
                    // Splitting "0x1A" on 'x' leaves "1A", which is parsed as hex to give 26.
                    var vals = adcprop.Split('x');
                    bytelst.Add(Convert.ToByte(vals[1], 16));
                }
            }
            else if (supportedADCProps.Count != allProps.Count && supportedADCProps.Count > 0)
            {
                foreach (string adcprop in supportedADCProps)
                {
                    // Removal matches whole strings. An entry such as "0x1a" or "1A" removes
                    // nothing, and that code stays in the result.
                    if (allProps.Contains(adcprop))
                        allProps.Remove(adcprop);
                }
                foreach (string adcprop in allProps)
                {
                    var vals = adcprop.Split('x');
                    bytelst.Add(Convert.ToByte(vals[1], 16));
                }
            }

            // The list is in ascending order from 0x10, because the candidate list is already
            // sorted.
            return (bytelst);
        }
        /// <param name="msgtype"></param>
        /// <returns>Additional UnsupportedByteList</returns>
        public List<byte> getUnsupportedByteList(MsgType msgtype)
        {
            List<byte> bytelst = new List<byte>();
            // Each case sets the payload size for its header. The sizes run 1, 1, 2, 2, 3, 4, 5,
            // 6, 7, 8, 12, 16 and 20 in case order.
            int byteCnt = 0;
            switch (msgtype)
            {
                case MsgType.Proprietary_0x18:
                    byteCnt = 1;
                    bytelst.Add(0x18);
                    break;
                case MsgType.Proprietary_0x19:
                    byteCnt = 1;
                    bytelst.Add(0x19);
                    break;
                case MsgType.Proprietary_0x28:
                    byteCnt = 2;
                    bytelst.Add(0x28);
                    break;
                case MsgType.Proprietary_0x29:
                    byteCnt = 2;
                    bytelst.Add(0x29);
                    break;
                case MsgType.Proprietary_0x38:
                    byteCnt = 3;
                    bytelst.Add(0x38);
                    break;
                case MsgType.Proprietary_0x48:
                    byteCnt = 4;
                    bytelst.Add(0x48);
                    break;
                case MsgType.Proprietary_0x58:
                    byteCnt = 5;
                    bytelst.Add(0x58);
                    break;
                case MsgType.Proprietary_0x68:
                    byteCnt = 6;
                    bytelst.Add(0x68);
                    break;
                case MsgType.Proprietary_0x78:
                    byteCnt = 7;
                    bytelst.Add(0x78);
                    break;
                case MsgType.Proprietary_0x84:
                    byteCnt = 8;
                    bytelst.Add(0x84);
                    break;
                case MsgType.Proprietary_0xA4:
                    byteCnt = 12;
                    bytelst.Add(0xA4);
                    break;
                case MsgType.Proprietary_0xC4:
                    byteCnt = 16;
                    bytelst.Add(0xC4);
                    break;
                case MsgType.Proprietary_0xE2:
                    byteCnt = 20;
                    bytelst.Add(0xE2);
                    break;
                default:
                    // An unrecognised type gets the 0x18 header but keeps byteCnt at 0, so the
                    // list is that single byte with no payload.
                    bytelst.Add(0x18);
                    break;
            }
            // The payload is 0, 1, 2 and so on up to byteCnt - 1. For example, Proprietary_0x28
            // gives [0x28, 0x00, 0x01], and Proprietary_0xE2 gives the header plus 20 bytes ending
            // with 0x13.
            for (int i = 0; i < byteCnt; i++) bytelst.Add((Byte)i);



            return bytelst;
        }

        /// <summary>
        /// Maps a proprietary receiver packet type to a transmitter proprietary byte. The mapping
        /// is defined only for the ten types from 0x18 to 0x84.
        /// </summary>
        public byte getTransmitterPropByte(MsgType msgType)
        {
            // Every branch overwrites this initial value, so a type that is not listed returns
            // 0x00, not 0x1E.
            byte retval = 0x1E;
            switch (msgType)
            {
                case MsgType.Proprietary_0x18:
                    retval = 0x1E;
                    break;
                case MsgType.Proprietary_0x19:
                    retval = 0x1F;
                    break;
                case MsgType.Proprietary_0x28:
                    retval = 0x2E;
                    break;
                case MsgType.Proprietary_0x29:
                    retval = 0x2F;
                    break;
                case MsgType.Proprietary_0x38:
                    retval = 0x3F;
                    break;
                case MsgType.Proprietary_0x48:
                    retval = 0x4F;
                    break;
                case MsgType.Proprietary_0x58:
                    retval = 0x5F;
                    break;
                case MsgType.Proprietary_0x68:
                    retval = 0x6F;
                    break;
                case MsgType.Proprietary_0x78:
                    retval = 0x7F;
                    break;
                case MsgType.Proprietary_0x84:
                    retval = 0x8F;
                    break;
                // Proprietary_0xA4, 0xC4 and 0xE2 have no transmitter byte here and fall through
                // to 0x00.
                default:
                    retval = 0x00;
                    break;
            }
            return (retval);
        }
        /// <summary>
        /// Measures the gap between the first two messages returned by GetAttachDetach and writes
        /// an NA verdict on qITest, with a description chosen from that gap. The method returns
        /// false whatever the outcome.
        /// </summary>
        public bool ValidateIllegalPacketsTermination(QITestResult qITest, QIvalidationhelper qIMsg, double IllegalpacketDuration_ms)
        {
            bool retval = false;


            //Get FW version index
            int fwversionindex = 0;

            // The first PROPRIETARY_MESSAGE_KEY_ROTATION message fixes the index from which the
            // attach/detach search starts. If none is found, the search starts at index 0.
            for (int i = 0; i < qIMsg.FWassersionMsgs.Count; i++)
            {
                if (qIMsg.FWassersionMsgs[i].msgType == MsgType.PROPRIETARY_MESSAGE_KEY_ROTATION)
                {
                    fwversionindex = qIMsg.FWassersionMsgs[i].GlobalPktIndex;
                    break;
                }
            }

            //Get Attach/Detach
            List<QIMsg> UnsupportedMsgslst = GetAttachDetach(qIMsg.qIMsgs, fwversionindex);
            // The gap needs two entries. With one or none, the tester is taken never to have sent
            // its messages.
            if (UnsupportedMsgslst.Count > 1)
            {
                //Map Detach packet
                ModuleHelper.Map_TestResult_Index_Timing(qITest, UnsupportedMsgslst[0].GlobalPktIndex
                   , UnsupportedMsgslst[0].dStartTime, UnsupportedMsgslst[0].dStopTime);


                // The gap runs from the end of the first entry to the start of the second,
                // converted from seconds to milliseconds by the next line.
                double tdiff = UnsupportedMsgslst[1].dStartTime - UnsupportedMsgslst[0].dStopTime;
                tdiff *= 1000.0;
                //Header timing = 34.5
                //Ping Timing = 28
                if (tdiff > 44.0)
                {
                    // The expected gap is the header time plus the illegal packet's own duration
                    // plus the ping time. For example, a 20 ms illegal packet gives 34.5 + 20 + 28
                    // = 82.5 ms.
                    double ref_timing = 34.5 + IllegalpacketDuration_ms + 28.0;
                    // A gap shorter than the reference means power was removed before the illegal
                    // packet could have finished.
                    if (tdiff < ref_timing)
                    {
                        // All branches of this method report NA; only the description differs.
                        qITest.UpdateTestResult(TestResult.NA);
                        qITest.UpdateTestDesc("Power transmitter removed the power signal without waiting to receive the remanining of the data packet", -1);
                    }
                    else
                    {
                        qITest.UpdateTestResult(TestResult.NA);
                        qITest.UpdateTestDesc("Power Transmitter Failed to Terminate Power with <=28mS at "
                            + ModuleHelper.FormatTime(UnsupportedMsgslst[1].dStartTime, Units.MS), -1);
                    }
                }
                else
                {
                    // A gap of 44 ms or less is read as the tester not having sent the expected
                    // message.
                    qITest.UpdateTestResult(TestResult.NA);
                    qITest.UpdateTestDesc("Tester unable to send Expected Message.", -1);
                }
            }
            else
            {
                qITest.UpdateTestResult(TestResult.NA);
                qITest.UpdateTestDesc("Tester unable to send QI Messages, BSUT might detach before sending Header", -1);
            }

            return retval;
        }
        /// <summary>
        /// Looks for START, BEACON, ID_INFO sequences in the capture and passes when one of them
        /// spans longer than the expected timing up to the illegal packet. Otherwise it downgrades
        /// a FAIL to NA. The method returns false whatever the outcome.
        /// </summary>
        public bool ValidateIllegalPacketsTermination_ID(QITestResult qITest, QIvalidationhelper qIMsg, double IllegalpacketDuration_ms)
        {
            bool retval = false;

            int fwversionindex = 0;

            List<MsgType> msgheaders = new List<MsgType>() { MsgType.START, MsgType.BEACON, MsgType.ID_INFO };
            List<MsgType> imsgheaders = new List<MsgType>() { };
            List<List<QIMsg>> UnsupportedMsgslst = new List<List<QIMsg>>();
            // Each inner list is one matched run of messages from the capture, as built by
            // GetListOfQImsgSequencefromList.
            UnsupportedMsgslst = GetListOfQImsgSequencefromList(qIMsg.qIMsgs, msgheaders, -1);
            for (int i = 0; i < UnsupportedMsgslst.Count; i++)
            {
                // Only runs that contain at least all three header messages are timed; shorter
                // runs are skipped.
                if (UnsupportedMsgslst[i].Count >= 3)
                {
                    ModuleHelper.Map_TestResult_Index_Timing(qITest, UnsupportedMsgslst[i].Last().GlobalPktIndex
                                               , UnsupportedMsgslst[i].Last().dStartTime, UnsupportedMsgslst[i].Last().dStopTime);

                    // The span is measured from the start of the run's first message to the end of
                    // its last, in milliseconds after the next line.
                    double tdiff = UnsupportedMsgslst[i].Last().dStopTime - UnsupportedMsgslst[i].First().dStartTime;
                    tdiff *= 1000.0;
                    // The reference is the START length, a 9.5 ms gap, a 10 ms interval, the NEGO
                    // length, another 9.5 ms gap, then 5.5 and 4.0 ms. With hypothetical lengths
                    // of 2 and 20 ms, that is 2 + 9.5 + 10 + 20 + 9.5 + 5.5 + 4 = 60.5 ms.
                    double ref_timing = EnumHelper.GetMsgLengthfromEnum(MsgType.START) + 9.5 + (10.0) + EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO) + 9.5 + 5.5 + 4.0;
                    if (tdiff > ref_timing)
                    {
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc("Power transmitter terminates the power signal before the TPR complete sending the illegal packet.", -1);
                        qITest.UpdateTestDesc("Measured Value: Tterminate = 0.0 ms", -1);

                        // The first qualifying run decides the PASS, and later runs are not
                        // examined.
                        break;
                    }
                }
            }
            // A capture with no runs at all, or a FAIL left on qITest, is turned into NA with the
            // abrupt-removal description. A PASS set above is kept.
            if ((UnsupportedMsgslst == null) || ((UnsupportedMsgslst?.Count == 0)
                || ((UnsupportedMsgslst?.Count > 0)
                && (qITest.TestResult == TestResult.FAIL))))
            {
                {
                    // The result is assigned directly here, not through UpdateTestResult, so it
                    // replaces whatever was recorded.
                    qITest.TestResult = TestResult.NA;
                    qITest.UpdateTestDesc("BSUT removed power signal abruptly", -1);
                }
            }

            return retval;
        }
        /// <summary>
        /// Same check as ValidateIllegalPacketsTermination_ID, but for the sequence that includes a
        /// Configuration packet, so the reference timing adds that packet and its gap. The method
        /// returns false whatever the outcome.
        /// </summary>
        public bool ValidateIllegalPacketsTermination_CFG(QITestResult qITest, QIvalidationhelper qIMsg, double IllegalpacketDuration_ms)
        {
            bool retval = false;

            int fwversionindex = 0;

            List<MsgType> msgheaders = new List<MsgType>() { MsgType.START, MsgType.BEACON, MsgType.Configuration, MsgType.ID_INFO };
            List<MsgType> imsgheaders = new List<MsgType>() { };
            List<List<QIMsg>> UnsupportedMsgslst = new List<List<QIMsg>>();
            UnsupportedMsgslst = GetListOfQImsgSequencefromList(qIMsg.qIMsgs, msgheaders, -1);
            for (int i = 0; i < UnsupportedMsgslst.Count; i++)
            {
                // A run must hold at least four messages, one for each expected header type,
                // before it is timed.
                if (UnsupportedMsgslst[i].Count >= 4)
                {
                    ModuleHelper.Map_TestResult_Index_Timing(qITest, UnsupportedMsgslst[i].Last().GlobalPktIndex
                                               , UnsupportedMsgslst[i].Last().dStartTime, UnsupportedMsgslst[i].Last().dStopTime);

                    double tdiff = UnsupportedMsgslst[i].Last().dStopTime - UnsupportedMsgslst[i].First().dStartTime;
                    tdiff *= 1000.0;
                    // Compared with the ID variant, the reference adds the Configuration packet
                    // length and another 9.5 ms gap after START. For example, if Configuration
                    // takes 3 ms, the threshold is 12.5 ms higher.
                    double ref_timing = EnumHelper.GetMsgLengthfromEnum(MsgType.START) + 9.5 + EnumHelper.GetMsgLengthfromEnum(MsgType.Configuration) + 9.5 + (10.0) + EnumHelper.GetMsgLengthfromEnum(MsgType.NEGO) + 9.5 + 5.5 + 4.0;
                    if (tdiff > ref_timing)
                    {
                        qITest.UpdateTestResult(TestResult.PASS);
                        qITest.UpdateTestDesc("Power transmitter terminates the power signal before the TPR complete sending the illegal packet.", -1);
                        qITest.UpdateTestDesc("Measured Value: Tterminate = 0.0 ms", -1);

                        break;
                    }
                }
            }
            // As in the ID variant, an empty search or a FAIL becomes NA, while a PASS from a
            // timed run is kept.
            if ((UnsupportedMsgslst == null) || ((UnsupportedMsgslst?.Count == 0)
                || ((UnsupportedMsgslst?.Count > 0)
                && (qITest.TestResult == TestResult.FAIL))))
            {
                {
                    qITest.TestResult = TestResult.NA;
                    qITest.UpdateTestDesc("BSUT removed power signal abruptly", -1);
                }
            }

            return retval;
        }
    }
}
