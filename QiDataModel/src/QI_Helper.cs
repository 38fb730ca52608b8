/*
 * Searches ordered lists of captured protocol messages (QIMsg) and load assertion messages
 * (AssersionMsg) for the message a test step needs, filtering by category, type, load mode, load
 * value or a decoded element value. Every search returns null when nothing matches. A message's
 * position in a list is not the same as its iMsgInd identifier, so several methods use FindIndex
 * to turn an iMsgInd into a list position before scanning forwards or backwards. GetNextMsg builds
 * on GetImmediateQImsg and also records PASS or FAIL and a description in the QITestResult it is
 * given. Some searches catch exceptions and log them to the application debug logger instead of
 * throwing.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using static QiDataModel.ModuleHelper;

namespace QiDataModel
{
    public partial class QI_Helper
    {
        /// <summary>
        /// Both lookup tables start as null and are replaced by empty dictionaries in the
        /// constructor; the search methods here don't use them.
        /// </summary>
        public Dictionary<TransmitterType, TransmitterData> TrasnmitterLookupTable = null;
        public Dictionary<CoilType, int> Qfactorelookuptable = null;
        /// <summary>
        /// The dictionaries are created before UpdateTransmitterData is called, so they are already
        /// non-null while that call runs.
        /// </summary>
        public QI_Helper()
        {
            TrasnmitterLookupTable = new Dictionary<TransmitterType, TransmitterData>();
            Qfactorelookuptable = new Dictionary<CoilType, int>();

            UpdateTransmitterData();

        }

        /// <summary>
        /// Returns the first FW_Assert message whose testAction equals action, or null if there is
        /// none; the list must not be null.
        /// </summary>
        public AssersionMsg GetFWAssertionMsg(List<AssersionMsg> imsglist, TestAction action)
        {
            AssersionMsg Iassersionmsg = null;
            for (int i = 0; i < imsglist.Count; i++)
            {
                if (imsglist[i].msgCategory == MsgCategory.FW_Assert)
                {
                    if (imsglist[i].testAction == action)
                    {
                        Iassersionmsg = imsglist[i];
                        break;
                    }
                }
            }

            return Iassersionmsg;
        }

        /// <summary>
        /// Returns the first FW_Assert message at dload that comes after a message at
        /// previousloadValue with the same load mode, using exact double equality.
        /// </summary>
        public AssersionMsg GetloadMessage(List<AssersionMsg> imsglist, double dload, EloadMode eloadMode, double previousloadValue = -1)
        {
            AssersionMsg Iassersionmsg = null;
            // A previous load of zero or below means no earlier load is required, so the first
            // message at dload matches directly.
            if (previousloadValue <= 0)
                previousloadValue = dload;
            for (int i = 0; i < imsglist.Count; i++)
            {
                if (imsglist[i].msgCategory == MsgCategory.FW_Assert)
                {

                    if (imsglist[i].eloadMode == eloadMode)
                    {
                        // Once previousloadValue is seen, the target becomes dload, so later
                        // messages are compared against dload. Example: previous 100, dload 200,
                        // values 200, 100, 150, 200 give the last 200, because the first 200 comes
                        // before any 100.
                        if (imsglist[i].EloadValue == previousloadValue)
                        {
                            previousloadValue = dload;
                            if (imsglist[i].EloadValue == dload)
                            {
                                Iassersionmsg = imsglist[i];
                                break;
                            }
                        }

                    }
                }
            }


            return Iassersionmsg;
        }

        /// <summary>
        /// Returns the first FW_Assert message in eloadMode whose EloadValue lies in the inclusive
        /// range startload_mA to endload_mA.
        /// </summary>
        public AssersionMsg GetloadMessageIn_mA(List<AssersionMsg> imsglist, double startload_mA, double endload_mA, EloadMode eloadMode = EloadMode.ConstantCurrent, int stopInd = -1)
        {
            AssersionMsg Iassersionmsg = null;
            try
            {
                int TotalCount = imsglist.Count;
                // A positive stopInd limits the scan to list positions below it, and zero or a
                // negative value scans the whole list. A stopInd past the end throws when it is
                // reached; the exception is caught below, and null is returned.
                if (stopInd > 0)
                    TotalCount = stopInd;

                for (int k = 0; k < TotalCount; k++)
                {
                    if (imsglist[k].msgCategory == MsgCategory.FW_Assert)
                    {

                        if (imsglist[k].eloadMode == eloadMode)
                        {
                            if (imsglist[k].EloadValue >= startload_mA && imsglist[k].EloadValue <= endload_mA)
                            {
                                Iassersionmsg = imsglist[k];
                                break;

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failed search is logged, not thrown, so callers see only a null result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.APPLICATION, "GetloadMessageIn_mA() " + e);
            }

            return Iassersionmsg;
        }

        /// <summary>
        /// Returns the occurrence of an exact load value selected by the zero-based
        /// msgOccurenceInd, among FW_Assert messages in eloadMode.
        /// </summary>
        public AssersionMsg Get_ExactloadMessageIn_mA(List<AssersionMsg> imsglist, double load_mA, EloadMode eloadMode = EloadMode.ConstantCurrent, int stopInd = -1, int msgOccurenceInd = 0)
        {
            AssersionMsg Iassersionmsg = null;
            try
            {
                int msgcount = 0;
                int TotalCount = imsglist.Count;
                if (stopInd > 0)
                    TotalCount = stopInd;

                for (int k = 0; k < TotalCount; k++)
                {
                    if (imsglist[k].msgCategory == MsgCategory.FW_Assert)
                    {

                        if (imsglist[k].eloadMode == eloadMode)
                        {
                            if (imsglist[k].EloadValue == load_mA)
                            {
                                // The match is stored before the occurrence count is checked. With
                                // msgOccurenceInd 2 and only two matching messages, the second
                                // match is returned instead of null.
                                Iassersionmsg = imsglist[k];
                                if (msgcount < msgOccurenceInd)
                                {
                                    msgcount++;
                                    continue;
                                }
                                else
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.APPLICATION, "Get_ExactloadMessageIn_mA() " + e);
            }

            return Iassersionmsg;
        }

        /// <summary>
        /// Same search as the AssersionMsg overload, but on a base message list: each FW_Assert
        /// entry is cast to AssersionMsg.
        /// </summary>
        public AssersionMsg GetloadMessage(List<iMsg> imsglist, double dload, EloadMode eloadMode, double previousloadValue = -1)
        {
            AssersionMsg Iassersionmsg = null;
            if (previousloadValue <= 0)
                previousloadValue = dload;
            for (int i = 0; i < imsglist.Count; i++)
            {
                if (imsglist[i].msgCategory == MsgCategory.FW_Assert)
                {
                    // This cast throws InvalidCastException for an FW_Assert entry that is not an
                    // AssersionMsg, and nothing here catches it.
                    AssersionMsg com = (AssersionMsg)imsglist[i];
                    if (com.eloadMode == eloadMode)
                    {
                        if (com.EloadValue == previousloadValue)
                        {
                            previousloadValue = dload;
                            if (com.EloadValue == dload)
                            {
                                Iassersionmsg = com;
                                break;
                            }
                        }
                    }
                }
            }


            return Iassersionmsg;
        }

        /// <summary>
        /// Returns a message with the given category and type, after skipping the first icount
        /// matches; icount 2 returns the third match.
        /// </summary>
        public QIMsg GetQImessage(List<QIMsg> msgList, bool Istestermsg, MsgType msgType, MsgCategory msgCategory, int icount = 0, int istartind = 0)
        {
            QIMsg qIMsg = null;
            int Icountind = 0;

            // A nonzero istartind is an iMsgInd, and it is turned into a list position, so that
            // message must be in the list. Zero starts at position 0.
            if (istartind != 0)
                istartind = msgList.FindIndex(x => x.iMsgInd == istartind);
            for (int i = istartind; i < msgList.Count; i++)
            {
                if (msgList[i].msgCategory == msgCategory)
                {
                    if (msgList[i].msgType == msgType)
                    {
                        if (Icountind < icount)
                        {
                            Icountind++;
                            continue;
                        }
                        qIMsg = msgList[i];
                        break;
                    }
                }
            }

            return qIMsg;
        }

        /// <summary>
        /// Returns the first message of msgType. When ExpectedValue is also given, the decoded
        /// element of that message must have a DecodedVal equal to ExpectedValue.
        /// </summary>
        public QIMsg GetExpectedQIMessage(List<QIMsg> qIMsgs, MsgType msgType, MsgDecodedEnum msgDecodedEnum, double ExpectedValue = -1)
        {
            QIMsg expMsg = null;
            foreach (var imsg in qIMsgs)
            {
                if (imsg.msgType == msgType)
                {
                    // The default of -1 means any value, so the first message of msgType is
                    // returned without looking at its elements.
                    if (ExpectedValue == -1)
                    {
                        expMsg = imsg;
                        break;
                    }
                    QIMsgElement qIMsgElement = GetQIdecodedElement(imsg.iMsgElements, msgDecodedEnum);

                    // A missing element makes the left side null, and null never equals
                    // ExpectedValue, so that message is skipped.
                    if (qIMsgElement?.DecodedVal == ExpectedValue)
                    {
                        expMsg = imsg;
                        break;
                    }
                }
            }

            return expMsg;
        }

        /// <summary>
        /// Returns the last message of the first run of consecutive msgType messages whose
        /// ParamValue equals ExpectedValue. Example: A(5), A(5), A(5), B with ExpectedValue 5
        /// returns the third A.
        /// </summary>
        public QIMsg GetExpectedLastQIMessage(List<QIMsg> qIMsgs, MsgType msgType, MsgDecodedEnum msgDecodedEnum, double ExpectedValue = -1, int index = -1)
        {
            QIMsg expMsg = null;
            // A given index skips every message whose iMsgInd is at or below it; the branch below
            // applies the same run logic to the whole list.
            if (index != -1)
            {
                for (int i = 0; i < qIMsgs.Count; i++)
                {
                    if (qIMsgs[i].iMsgInd <= index)
                    {
                        continue;
                    }
                    if (qIMsgs[i].msgType == msgType)
                    {
                        var qIMsgElement = qIMsgs[i].iMsgElements.Find(x => x.msgDecoded == msgDecodedEnum);
                        if ((double?)qIMsgElement?.ParamValue == ExpectedValue)
                        {
                            // The run ends when this is the last message, when the next message
                            // has another type, or when the next message has another value or
                            // lacks the element.
                            if (qIMsgs.Count > i + 1)
                            {
                                if (qIMsgs[i + 1].msgType == msgType)
                                {
                                    var qIMsgElement1 = qIMsgs[i + 1].iMsgElements.Find(x => x.msgDecoded == msgDecodedEnum);
                                    if ((double?)qIMsgElement1?.ParamValue == ExpectedValue)
                                    {
                                        continue;
                                    }
                                    else
                                        expMsg = qIMsgs[i];
                                    break;

                                }
                                else
                                    expMsg = qIMsgs[i];
                                break;
                            }
                            else
                                expMsg = qIMsgs[i];
                            break;
                        }
                    }
                }
            }
            else
            {
                // The element here is found directly by msgDecoded and compared on ParamValue,
                // unlike GetExpectedQIMessage, which compares DecodedVal.
                for (int y = 0; y < qIMsgs.Count; y++)
                {
                    if (qIMsgs[y].msgType == msgType)
                    {
                        var qIMsgElement = qIMsgs[y].iMsgElements.Find(x => x.msgDecoded == msgDecodedEnum);
                        if ((double?)qIMsgElement?.ParamValue == ExpectedValue)
                        {
                            if (qIMsgs.Count > y + 1)
                            {
                                if (qIMsgs[y + 1].msgType == msgType)
                                {
                                    var qIMsgElement1 = qIMsgs[y + 1].iMsgElements.Find(x => x.msgDecoded == msgDecodedEnum);
                                    if ((double?)qIMsgElement1?.ParamValue == ExpectedValue)
                                    {
                                        continue;
                                    }
                                    else
                                        expMsg = qIMsgs[y];
                                    break;

                                }
                                else
                                    expMsg = qIMsgs[y];
                                break;
                            }
                            else
                                expMsg = qIMsgs[y];
                            break;
                        }
                    }
                }
            }

            return expMsg;
        }

        /// <summary>
        /// Returns the message that follows startmsg, optionally skipping WPCResponse messages and
        /// optionally requiring a change in a decoded element value.
        /// </summary>
        public QIMsg GetImmediateQImsg(List<QIMsg> msgList, QIMsg startmsg, bool ignoreResponse = false, MsgDecodedEnum msgDecodedEnum = MsgDecodedEnum.Undefined)
        {
            QIMsg retVal = null;
            // startmsg must be in the list: a missing iMsgInd gives -1, and indexing at -1 in the
            // ignoreResponse branches throws.
            int istartind = msgList.FindIndex(x => x.iMsgInd == startmsg.iMsgInd);

            if (ignoreResponse && msgDecodedEnum != MsgDecodedEnum.Undefined)
            {
                var tmplist = msgList;
                QIMsgElement currQimsgElement = GetQIdecodedElement(startmsg.iMsgElements, msgDecodedEnum);

                // When startmsg is the last message, this loop never runs and null is returned.
                for (int i = istartind; i < tmplist.Count - 1; i++)
                {
                    bool isMatch = false;
                    if (tmplist[i] == startmsg)
                    {
                        for (int j = i; j < tmplist.Count - 1; j++)
                        {
                            QIMsgElement qiMsgElement = GetQIdecodedElement(tmplist[j + 1].iMsgElements, msgDecodedEnum);

                            // Response messages are stepped over, so the comparison is made
                            // against the next message of another category.
                            if (tmplist[j + 1].msgCategory == MsgCategory.WPCResponse)
                                continue;
                            if (qiMsgElement?.DecodedVal == currQimsgElement?.DecodedVal && isMatch)
                            {
                                retVal = tmplist[j + 1];
                                break;
                            }
                            else if (qiMsgElement?.DecodedVal != currQimsgElement?.DecodedVal)
                            {
                                // The first message after startmsg that is not a response is
                                // returned when its decoded value differs from startmsg's.
                                retVal = tmplist[j + 1];
                                break;
                            }
                            // When that next message has the same decoded value, the search stops
                            // with no result instead of looking further.
                            break;
                        }
                    }
                    else
                    {
                        // The outer loop only acts on startmsg's own position; the next position
                        // holds a different message, so the loop ends.
                        break;
                    }
                }
            }
            else if (ignoreResponse)
            {
                // With no element to compare, the result is just the first message after startmsg
                // that is not a WPCResponse, or null if only responses follow.
                var tmplist = msgList;

                for (int i = istartind; i < tmplist.Count - 1; i++)
                {
                    if (tmplist[i] == startmsg)
                    {
                        for (int j = i; j < tmplist.Count - 1; j++)
                        {
                            if (tmplist[j + 1].msgCategory == MsgCategory.WPCResponse)
                                continue;
                            retVal = tmplist[j + 1];
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // Without ignoreResponse, the message at the next list position is returned,
                // whatever its category.
                for (int i = 0; i < msgList.Count; i++)
                {
                    if (msgList[i] == startmsg)
                    {
                        // If startmsg is the last element there is no next message, and the scan
                        // goes on without result, returning null.
                        if (i + 1 < msgList.Count)
                        {
                            retVal = msgList[i + 1];
                            break;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns, in list order, the messages strictly between StartMsg and StopMsg by iMsgInd or
        /// by dStartTime. The bounds are excluded, and reversed bounds give an empty list.
        /// </summary>
        public List<QIMsg> GetQIMsgsbetweenTime(List<QIMsg> qIMsgs, QIMsg StartMsg, QIMsg StopMsg, bool isbasedOnMsgindex = false)
        {
            List<QIMsg> retVal = new List<QIMsg>();
            if (isbasedOnMsgindex)
            {
                for (int i = 0; i < qIMsgs.Count; i++)
                {
                    if (qIMsgs[i].iMsgInd > StartMsg.iMsgInd && qIMsgs[i].iMsgInd < StopMsg.iMsgInd)
                        retVal.Add(qIMsgs[i]);
                }
            }
            else
            {
                for (int i = 0; i < qIMsgs.Count; i++)
                {
                    if (qIMsgs[i].dStartTime > StartMsg.dStartTime && qIMsgs[i].dStartTime < StopMsg.dStartTime)
                        retVal.Add(qIMsgs[i]);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Scans from Current_Msg for the next message of msgType carrying value, optionally checks
        /// its response type and T_response timing, and records the outcome in itest.
        /// </summary>
        public QIMsg GetNextMsg(QITestResult itest, List<QIMsg> qIMsgs, QIMsg Current_Msg, MsgType msgType, MsgDecodedEnum msgDecodedEnum, double value, List<MsgType> response = null, bool Check_T_response = false)
        {
            QIMsg retVal = null;
            // The T_response limits come from a fresh QIProtocolTimeParams and are used as
            // inclusive bounds.
            QIProtocolTimeParams time_params = new QIProtocolTimeParams();
            // The bound is Count - 1, so the last message is never a starting point, because it
            // has no following message.
            for (int i = 0; i < qIMsgs.Count - 1; i++)
            {
                if (qIMsgs[i].iMsgInd < Current_Msg.iMsgInd)
                {
                    continue;
                }
                else
                {
                    if (qIMsgs.Count > i + 1)
                    {
                        // Consecutive messages of the same type with equal decoded values are
                        // collapsed, so only the last message of such a repeat is used as the
                        // starting point.
                        if (qIMsgs[i + 1].msgType == qIMsgs[i].msgType)
                        {
                            MsgType CurrmsgType = qIMsgs[i + 1].msgType;
                            MsgType prevmsgType = qIMsgs[i].msgType;

                            QIMsgElement Qqimsgelement1 = GetQIdecodedElement(qIMsgs[i + 1].iMsgElements, msgDecodedEnum);
                            QIMsgElement Qqimsgelement = GetQIdecodedElement(qIMsgs[i].iMsgElements, msgDecodedEnum);

                            if (Qqimsgelement?.DecodedVal == Qqimsgelement1?.DecodedVal)
                                continue;


                        }
                    }

                    // With no element given, GetImmediateQImsg returns the first message after
                    // qIMsgs[i] that is not a response.
                    QIMsg Msg_next = GetImmediateQImsg(qIMsgs, qIMsgs[i], true);

                    if (Msg_next?.msgType == msgType)
                    {
                        QIMsgElement Qqimsgelement = GetQIdecodedElement(Msg_next.iMsgElements, msgDecodedEnum);
                        if (Qqimsgelement?.DecodedVal == value)
                        {
                            // A null or empty response list skips the response check. The matched
                            // message then passes as soon as it is seen.
                            if (response?.Count >= 1)
                            {
                                QIMsg resp = GetQImessageResponse(qIMsgs, Msg_next);
                                if (resp?.msgCategory == MsgCategory.WPCResponse)
                                {
                                    // List.Find returns default(MsgType) when resp.msgType is not
                                    // in the list; the check against MsgType.Undefined decides
                                    // whether the response counts as expected.
                                    MsgType ExpRessponse = response.Find(x => x == resp.msgType);
                                    if (ExpRessponse != MsgType.Undefined)
                                    {
                                        if (Check_T_response)
                                        {
                                            // T_response is measured as the gap from the stop of
                                            // Msg_next to the start of its response.
                                            double meas_T_response = resp.dStartTime - Msg_next.dStopTime;
                                            // Example: a message stopping at 10.0 ms with a
                                            // response starting at 12.5 ms measures 2.5 ms, which
                                            // must lie within t_Response_min and t_Response_max.
                                            if (meas_T_response >= time_params.t_Response_min && meas_T_response <= time_params.t_Response_max)
                                                itest.UpdateTestResult(TestResult.PASS);
                                            else
                                                itest.UpdateTestResult(TestResult.FAIL);
                                            itest.UpdateTestDesc(String.Concat("Measured T_response is ", FormatTime(meas_T_response, Units.MS)));
                                        }
                                        retVal = Msg_next;

                                        itest.UpdateTestResult(TestResult.PASS);
                                        itest.UpdateTestDesc(String.Concat("Response Observed for ", retVal.msgType.ToString(), " at ", FormatTime(retVal.dStartTime, Units.MS), " is ", ExpRessponse.ToString()));
                                        break;
                                    }
                                    else
                                    {
                                        retVal = Msg_next;
                                        itest.UpdateTestResult(TestResult.FAIL);
                                        itest.UpdateTestDesc(String.Concat("Expected Response is not Observed for ", retVal.msgType.ToString(), " at ", FormatTime(retVal.dStartTime, Units.MS)));
                                        break;
                                    }

                                }
                            }
                            else
                            {
                                // With no expected responses given, the message returned is
                                // Msg_next, the matched message.
                                retVal = Msg_next;
                                itest.UpdateTestResult(TestResult.PASS);
                                itest.UpdateTestDesc(String.Concat(retVal.msgType.ToString(), " is observed at ", FormatTime(retVal.dStartTime, Units.MS)));
                                break;
                            }
                        }
                    }
                }
                continue;
            }

            return retVal;
        }

        /// <summary>
        /// Searches backwards, starting just before the message with iMsgInd istartind, for the
        /// message of the given category and type that follows icount skipped matches.
        /// </summary>
        public QIMsg GetPrevQImessage(List<QIMsg> msgList, bool Istestermsg, MsgType msgType, MsgCategory msgCategory, int icount, int istartind)
        {
            QIMsg retVal = null;
            try
            {
                int Icountind = 0;
                // A start at position 0, or an iMsgInd not in the list (-1 - 1 = -2), clamps to 0,
                // so only position 0 is checked; in the first case that position holds the start
                // message itself.
                int ind = msgList.FindIndex(x => x.iMsgInd == istartind) - 1;
                if (ind < 0)
                    ind = 0;

                for (int i = ind; i >= 0; i--)
                {
                    if (msgList[i].msgCategory == msgCategory)
                    {
                        if (msgList[i].msgType == msgType)
                        {
                            // icount 1 skips the nearest earlier match and returns the one before
                            // it.
                            if (Icountind < icount)
                            {
                                ++Icountind;
                                continue;
                            }
                            retVal = msgList[i];
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.APPLICATION, "GetPrevQImessage() " + e);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the message just before qIMsg in list order, or null when qIMsg is first, absent
        /// or the list is null.
        /// </summary>
        public QIMsg GetPrevQImessage(List<QIMsg> msgList, QIMsg qIMsg)
        {
            QIMsg retVal = null;

            try
            {
                // A null list makes Count null, and the comparison with null is false, so the loop
                // is skipped and null is returned.
                for (int i = 0; i < msgList?.Count; i++)
                {
                    // The loop does not stop after a match, so if qIMsg appears more than once,
                    // the message before its last occurrence is returned.
                    if (msgList[i] == qIMsg)
                    {
                        if (i - 1 >= 0)
                            retVal = msgList[i - 1];
                        else
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.APPLICATION, "GetPrevQImessage1() " + e);
            }

            return retVal;
        }

        /// <summary>
        /// Like GetQImessage, but the scan starts at the start message itself, so with icount 0 a
        /// start message of the right category and type is returned.
        /// </summary>
        public QIMsg GetNextQImessage(List<QIMsg> msgList, bool Istestermsg, MsgType msgType, MsgCategory msgCategory, int icount, int istartind)
        {
            QIMsg qIMsg = null;
            int Icountind = 0;
            // istartind is always treated as an iMsgInd here, so that message must be present; -1
            // would be used as a list index and throw.
            int istartind1 = msgList.FindIndex(x => x.iMsgInd == istartind);
            for (int i = istartind1; i < msgList.Count; i++)
            {
                if (msgList[i].msgCategory == msgCategory)
                {
                    if (msgList[i].msgType == msgType)
                    {
                        if (Icountind < icount)
                        {
                            Icountind++;
                            continue;
                        }
                        qIMsg = msgList[i];
                        break;
                    }
                }
            }

            return qIMsg;
        }

        /// <summary>
        /// Here istartind is a list position, not an iMsgInd, and it must not exceed Count.
        /// Messages are compared on EloadValue alone, with no category or mode filter.
        /// </summary>
        public AssersionMsg GetPrevAssertionMessage(List<AssersionMsg> msgList, int istartind, double previousLoad, double retLoad, int tol = 0)
        {
            AssersionMsg assersionMsg = null;
            int ind = 0;
            // The scan goes backwards from istartind to find previousLoad, and then goes further
            // back to find retLoad. The outer loop stops once a result is found for the hit on
            // previousLoad nearest to istartind.
            for (int i = istartind - 1; i >= 0; i--)
            {
                // Exact double equality is used for previousLoad, even when a tolerance is given
                // for retLoad.
                if (msgList[i].EloadValue == previousLoad)
                {
                    ind = i - 1;
                    if (ind >= 0)
                    {
                        for (int j = ind; j >= 0; j--)
                        {
                            if (tol == 0)
                            {
                                if (msgList[j].EloadValue == retLoad)
                                {
                                    assersionMsg = msgList[j];
                                    break;
                                }
                            }
                            else
                            {
                                // tol is a percentage of retLoad. Example: retLoad 200 with tol 10
                                // accepts EloadValue from 180 to 220.
                                if (msgList[j].EloadValue >= retLoad - ((retLoad * tol) / 100) && msgList[j].EloadValue <= retLoad + ((retLoad * tol) / 100))
                                {
                                    assersionMsg = msgList[j];
                                    break;
                                }
                            }
                        }

                    }
                    if (assersionMsg != null)
                        break;
                }
            }
            return assersionMsg;
        }
    }
}
