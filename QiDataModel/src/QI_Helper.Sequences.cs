/*
 * Pulls packet runs and single packets out of decoded QI packet lists and turns some of them into
 * test verdicts. Pattern finders walk a list looking for consecutive matches of message types,
 * phases or packet objects. Three chooser methods call GetQImsgSequencefromList at start offsets
 * 0, 1 and 2 and keep the candidate that scores highest, either by the Analog2 average from
 * FWAppObj.FWHost.RTDataManager or by a time gap between packets. Control error lookups decode the
 * controlerror element of each packet and compare it with wanted values. GetT_terminate and the
 * validators write their results into a QITestResult, and several methods catch exceptions, log
 * them through WriteToDebugLogger and return the result built so far.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel
{
    public partial class QI_Helper
    {
        #region SequenceFunctions
        /// <summary>
        /// Given a list of packets, this function extracts Sequences between Transition to/from Power Transfer phase
        /// Used in MIXPRicing Test to Identify Average power during direction change
        /// </summary>
        /// <param name="QimsgList">input list of packets</param>
        /// <returns></returns>
        public List<List<QIMsg>> GetRenegotiateSequence(List<QIMsg> QimsgList)
        {
            // Each finished run of packets is appended here; a run still open when the list ends
            // is never added.
            List<List<QIMsg>> ResistiveTest = new List<List<QIMsg>>();
            List<QIMsg> temp = new List<QIMsg>();
            // Set when a DC_TX_SW_ON packet is directly followed by a QIResponse packet. While it
            // is set, packets are gathered into temp, and it is cleared when a ControlError or an
            // End Negotiation renegotiation request closes the run.
            bool chkHandOver = false;

            // Any exception ends the scan, and the runs finished so far are returned without
            // logging.
            try
            {
                // Example: DC_TX_SW_ON, response, X, ReceivedPower, ControlError gives one run of
                // DC_TX_SW_ON, response and X. ReceivedPower is filtered out, and the ControlError
                // closes the run without being added.
                for (int i = 0; i < QimsgList.Count; i++)
                {
                    //if DC TXSw ON PRU_Command, check next packet index is SS_Response 
                    if (QimsgList[i].msgType == MsgType.DC_TX_SW_ON)
                    {
                        // The bounds check keeps a DC_TX_SW_ON in last position from reading past
                        // the list; such a packet starts no run.
                        if ((i + 1) < QimsgList.Count)
                        {
                            if (QimsgList[i + 1].msgCategory == MsgCategory.QIResponse)
                            {
                                // A DC_TX_SW_ON seen while a run is already open leaves temp as it
                                // is, so the run goes on rather than restarting.
                                chkHandOver = true;
                            }
                        }
                    }
                    // if chkHandOver is true and packet is Control Error then add list to List<List<QIMsg>>
                    if (chkHandOver && QimsgList[i].msgType == MsgType.ControlError)
                    {
                        // This test comes before the gathering step below, so the ControlError
                        // that ends a run is not part of it.
                        ResistiveTest.Add(temp);
                        temp = new List<QIMsg>(); //refill list if sequence found
                        chkHandOver = false;
                    }

                    //Check for start of Transition Period, it starts with PRU_Command DC_TX_SW_ON
                    if (chkHandOver)
                    {
                        // The DC_TX_SW_ON packet that opened the run is added on the same pass,
                        // because the flag was set just above.
                        if (QimsgList[i].msgType != MsgType.TP_Digital_Ping && QimsgList[i].msgType != MsgType.ReceivedPower)
                            temp.Add(QimsgList[i]);
                    }

                    //Check for end of power transfer, if root packet is RenegotiationRequest it ends with TP_Digital_Ping + End Negotiation(response)
                    if (chkHandOver && QimsgList[i].msgType == MsgType.RenegotiationRequest && QimsgList[i].MsgDesc.Contains("End Negotiation"))
                    {
                        if ((i + 1) < QimsgList.Count)
                        {
                            if (QimsgList[i + 1].msgCategory == MsgCategory.QIResponse)
                            {
                                // The response after an End Negotiation request is added here.
                                // Because the flag is cleared before the next pass, the gathering
                                // step does not add it a second time.
                                temp.Add(QimsgList[i + 1]); //end if Renegotiate request is negotiation(9)
                            }
                        }
                        // The request itself is already in the run, since the gathering step ran
                        // earlier in this pass.
                        ResistiveTest.Add(temp);
                        temp = new List<QIMsg>(); //refill list if sequence found
                        chkHandOver = false;
                    }
                }
            }
            catch (Exception)
            {

            }

            return ResistiveTest;
        }


        /// <summary>
        /// Generic function to extract ,lists of Sequences of expected qimagnitics , related to response, from a given Qimessage list
        /// Need to pass List of MsgTypes to group the element
        /// Implemented Specifically for QI Helper
        /// </summary>
        /// <param name="qIMsgs">Input QIMsgs list,from which QMsgs sequences to be fetched</param>
        /// <param name="msgTypes">QI Magnitics msgTtype that are expected to be in a sequence</param>
        /// <param name="UptoElementsInLists">No.of List of sequences to be search and collected</param>
        /// <param name="ignoreResponse">True: Skips Response packet</param>
        /// <returns> List of Sequences</returns>
        public List<List<QIMsg>> GetListOfQImsgSequencefromList(List<QIMsg> qIMsgs, List<MsgType> msgTypes, int UptoElementsInLists = -1, bool ignoreResponse = false)
        {
            List<List<QIMsg>> ListofQimsgs = new List<List<QIMsg>>();
            // Each call overwrites this out value, and it is not read afterwards.
            List<MsgType> MissedQimsgs = new List<MsgType>();
            // A negative limit tries every start from 0 to qIMsgs.Count - msgTypes.Count. With 10
            // packets and 3 types, that is starts 0 through 7, eight calls.
            if (UptoElementsInLists < 0)
            {
                for (int start = 0; (start <= (qIMsgs.Count - msgTypes.Count)); start++)
                {
                    List<QIMsg> QIMsgs = GetQImsgSequencefromList(qIMsgs, msgTypes, out MissedQimsgs, start, ignoreResponse);
                    // Only a result holding one packet per requested type is kept; shorter results
                    // are dropped.
                    if (QIMsgs.Count == msgTypes.Count)
                        ListofQimsgs.Add(QIMsgs);
                }
            }
            else
            {
                // With a limit, exactly that many start values are tried whatever the list length,
                // so a limit of 0 gives an empty result.
                for (int start = 0; start < UptoElementsInLists; start++)
                {
                    List<QIMsg> QIMsgs = GetQImsgSequencefromList(qIMsgs, msgTypes, out MissedQimsgs, start, ignoreResponse);
                    if (QIMsgs.Count == msgTypes.Count)
                        ListofQimsgs.Add(QIMsgs);
                }
            }
            return ListofQimsgs;
        }

        /// <summary>
        /// Looks for a place where the packets of Qimsgtype occur one after another in qIMsgslist,
        /// compared with the == operator of QIMsg. It returns those packets in order, or an empty
        /// list.
        /// </summary>
        public List<QIMsg> GetSequencedQIMsgsfromList(List<QIMsg> qIMsgslist, List<QIMsg> Qimsgtype)
        {
            List<QIMsg> qIMsgsequence = new List<QIMsg>();
            // Counts down the packets still to match; reaching 0 means the whole pattern was
            // found.
            int QimsgtypeCount = Qimsgtype.Count;
            QIMsg QiMsg = null;

            try
            {
                // An empty pattern skips the scan and gives an empty list.
                if (Qimsgtype.Count > 0)
                {
                    int start = 0;

                    // i walks the list and j is the pattern position, so i - j is where the
                    // current match started. Example: for list A, B, C and pattern B, C, A fails,
                    // B matches at i = 1 and C at i = 2, so B, C is returned.
                    for (int i = 0, j = 0; i < qIMsgslist.Count; i++)
                    {
                        // The scan stops once a match starting at i - j could no longer fit in
                        // the list; no match is in progress then, so the list returned is empty.
                        if ((i - j) > (qIMsgslist.Count - Qimsgtype.Count))
                        {
                            //We are in the end of the list, dont overshot the list
                            return qIMsgsequence;
                        }
                        if (qIMsgslist[i] == Qimsgtype[j])
                        {
                            qIMsgsequence.Add(qIMsgslist[i]);
                            j++;
                            QimsgtypeCount--;
                            if (QimsgtypeCount == 0)
                                return qIMsgsequence;
                        }
                        else
                        {
                            // On a mismatch, the packet at i is not retried as the first pattern
                            // packet; scanning goes on at i + 1 with j back at 0.
                            qIMsgsequence.Clear();
                            QimsgtypeCount = Qimsgtype.Count;
                            j = 0;
                        }
                    }
                }
            }
            catch (Exception es)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QIHelper-> GetSequencedQIMsgsfromList()" + es?.ToString());
            }
            // When no exception occurs, the result is either the full match or empty, since the
            // end check stops any match that could not finish inside the list.
            return qIMsgsequence;
        }


        /// <summary>
        /// Function to extract AtTach and detach for a given sequence
        /// </summary>
        /// <param name="qIMsgslist"></param>
        /// <param name="iindex"></param>
        /// <returns>List of attach and Detach</returns>
        public List<QIMsg> GetAttachDetach(List<QIMsg> qIMsgslist, int iindex = -1)
        {
            // Holds the found attach and detach packets; it stays empty when no pattern matches.
            List<QIMsg> AttachDetach = new List<QIMsg>();
            double dTpduration = 0;
            try
            {
                // List position where the search starts. It stays 0 when iindex is 0 or less, or
                // when no packet has a GlobalPktIndex above iindex, so the whole list is searched
                // then.
                int iGlobalIndex = 0;

                // Find the index with GlobalPktIndex > iindex
                if (iindex > 0)
                {
                    // Example: with GlobalPktIndex values 5, 9 and 14 and iindex 9, the search
                    // starts at position 2, the first value above 9.
                    for (int i = 0; i < qIMsgslist.Count; i++)
                    {
                        if (qIMsgslist[i].GlobalPktIndex > iindex)
                        {
                            iGlobalIndex = i;
                            break;
                        }
                    }
                }

                // With a null list and iindex of 0 or less, the scan ends at once, since i < null
                // is false.
                for (int i = iGlobalIndex; i < qIMsgslist?.Count; i++)
                {
                    // The pattern used depends on the application mode read from
                    // QIHelper.QIAppmode.
                    if (QIHelper.QIAppmode == QIAppMode.Author)
                    {
                        // This check needs two packets after i even for the two-packet pattern. A
                        // DC_TX_SW_On and SSResponse pair in the last two positions is therefore
                        // not found in Author mode.
                        if (i + 2 < qIMsgslist?.Count)
                        {
                            // The first match in list order is returned; the two-packet form is
                            // tried before the form with an ACK between.
                            if (qIMsgslist[i].msgType == MsgType.DC_TX_SW_On && qIMsgslist[i + 1].msgType == MsgType.SSResponse)
                            {
                                AttachDetach.Add(qIMsgslist[i]);
                                AttachDetach.Add(qIMsgslist[i + 1]);
                                return AttachDetach;
                            }
                            else if (qIMsgslist[i].msgType == MsgType.DC_TX_SW_On && qIMsgslist[i + 1].msgType == MsgType.ACK && qIMsgslist[i + 2].msgType == MsgType.SSResponse)
                            {
                                AttachDetach.Add(qIMsgslist[i]);
                                AttachDetach.Add(qIMsgslist[i + 1]);
                                AttachDetach.Add(qIMsgslist[i + 2]); //if ack found(for Pseu mode)
                                return AttachDetach;
                            }
                        }
                    }
                    else
                    {
                        //Basestation packet attach & detach sequence confirmed
                        if (qIMsgslist[i].msgType == MsgType.DC_TX_SW_On && FWAppObj.FWHost.RTDataManager.GetAverageValue((int)FieldSeries.Analog2, qIMsgslist[i].dStartTime) > 3 && (qIMsgslist[i + 1].msgType == MsgType.SSResponse))
                        {
                            // Besides the packet types, the Analog2 average at the DC_TX_SW_On
                            // start time must exceed 3. The gap from its stop time to the
                            // response's start time must also be at least 0.04; a pair that fails
                            // the gap check is skipped and the search goes on. Example: stop 2.000
                            // and response start 2.050 give 0.05, which passes.
                            dTpduration = qIMsgslist[i + 1].dStartTime - qIMsgslist[i].dStopTime;
                            if (dTpduration >= 0.04)
                            {
                                AttachDetach.Add(qIMsgslist[i]);
                                AttachDetach.Add(qIMsgslist[i + 1]);
                                return AttachDetach;
                            }
                        }
                    }
                }

            }
            catch (Exception es)
            {
                // After a logged exception, the empty list is returned, since packets are added
                // only right before a return.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QIHelper-> GetAttachDetach()" + es?.ToString());
            }
            return AttachDetach;
        }



        /// <summary>
        /// Function to extract AtTach and detach for Signalstrength test 
        /// </summary>
        /// <param name="qIMsgslist"></param>
        /// <param name="expectedmsgs"></param>
        /// <returns>List of attach and Detach</returns>
        public List<QIMsg> GetAttachSignalStrengthDetach(List<QIMsg> qIMsgslist, List<MsgType> expectedmsgs)
        {
            List<QIMsg> AttachDetach = new List<QIMsg>();
            List<QIMsg> lastsignalstrengthqimsg = new List<QIMsg>();
            double dAverage = 0, dAverage1 = 0, dAverage2 = 0;

            try
            {
                int istartindex = 0;
                bool istartseq = true;
                List<List<QIMsg>> details = new List<List<QIMsg>>();
                List<MsgType> MissedQimsgs;
                // The loop runs three times, asking GetQImsgSequencefromList for a match at start
                // offsets 0, 1 and 2. istartindex is raised before the test, so the loop ends
                // after offset 2, and each non-empty result becomes one of up to three candidates.
                do
                {
                    MissedQimsgs = new List<MsgType>();
                    var expecteddetails = GetQImsgSequencefromList(qIMsgslist, expectedmsgs, out MissedQimsgs, istartindex, false);
                    istartindex++;
                    if (expecteddetails.Count > 0)
                        details.Add(expecteddetails);

                } while (istartindex <= 2);

                double dcetemp = 0;

                // The candidate returned is the one whose second packet has the highest Analog2
                // average at its header start time. Each candidate must hold at least two packets;
                // otherwise the index throws and the catch leaves the result empty.
                if (details.Count > 2)
                {
                    double dpower1 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)FieldSeries.Analog2, details[0][1].dStartheaderTime);
                    double dpower2 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)FieldSeries.Analog2, details[1][1].dStartheaderTime);
                    double dpower3 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)FieldSeries.Analog2, details[2][1].dStartheaderTime);
                    // Ties go to the later candidate. If all three averages are equal, details[2]
                    // is returned; if the first two are equal and above the third, details[1] is
                    // returned.
                    AttachDetach = dpower1 > dpower2 ? (dpower1 > dpower3 ? details[0] : details[2]) : (dpower2 > dpower3 ? details[1] : details[2]);
                }
                else
                {
                    if (details.Count > 1)
                    {
                        double dpower1 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)FieldSeries.Analog2, details[0][1].dStartheaderTime);
                        double dpower2 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)FieldSeries.Analog2, details[1][1].dStartheaderTime);
                        // With two candidates, equal averages pick details[1].
                        AttachDetach = dpower1 > dpower2 ? details[0] : details[1];
                    }
                    else if (details.Count > 0)
                        AttachDetach = details[0];
                }
            }
            catch (Exception es)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QIHelper-> GetAttachSignalStrengthDetach()" + es?.ToString());
            }
            // With no candidates, the result is the empty list created at the start.
            return (AttachDetach);
        }


        /// <summary>
        /// Picks, among up to three matches found at start offsets 0, 1 and 2, the one with the
        /// longest time from its first packet's start to the start of the packet at position
        /// expectedmsgs.Count - 1. Each candidate must hold that many packets; otherwise the index
        /// throws, the catch logs it and the empty list is returned.
        /// </summary>
        public List<QIMsg> GetProperPing(List<QIMsg> qIMsgslist, List<MsgType> expectedmsgs)
        {
            List<QIMsg> AttachDetach = new List<QIMsg>();
            List<QIMsg> lastsignalstrengthqimsg = new List<QIMsg>();
            double dAverage = 0, dAverage1 = 0;

            try
            {
                int istartindex = 0;
                bool istartseq = true;
                List<List<QIMsg>> details = new List<List<QIMsg>>();
                List<MsgType> MissedQimsgs;
                do
                {
                    MissedQimsgs = new List<MsgType>();
                    var expecteddetails = GetQImsgSequencefromList(qIMsgslist, expectedmsgs, out MissedQimsgs, istartindex, false);
                    istartindex++;
                    if (expecteddetails.Count > 0)
                        details.Add(expecteddetails);

                } while (istartindex <= 2);

                if (details.Count > 2)
                {
                    // Example: spans of 0.10, 0.25 and 0.20 make dpower1 > dpower2 false and
                    // dpower2 > dpower3 true, so details[1] is chosen. Ties go to the later
                    // candidate.
                    double dpower1 = details[0][expectedmsgs.Count - 1].dStartTime - details[0][0].dStartTime;
                    double dpower2 = details[1][expectedmsgs.Count - 1].dStartTime - details[1][0].dStartTime;
                    double dpower3 = details[2][expectedmsgs.Count - 1].dStartTime - details[2][0].dStartTime;
                    AttachDetach = dpower1 > dpower2 ? (dpower1 > dpower3 ? details[0] : details[2]) : (dpower2 > dpower3 ? details[1] : details[2]);
                }
                else
                {
                    if (details.Count > 1)
                    {
                        double dpower1 = details[0][expectedmsgs.Count - 1].dStartTime - details[0][0].dStartTime;
                        double dpower2 = details[1][expectedmsgs.Count - 1].dStartTime - details[1][0].dStartTime;
                        AttachDetach = dpower1 > dpower2 ? details[0] : details[1];
                    }
                    else if (details.Count > 0)
                        AttachDetach = details[0];
                }
            }
            catch (Exception es)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QIHelper-> GetProperPing()" + es?.ToString());
            }
            return (AttachDetach);
        }


        /// <summary>
        /// Chooses among the same up to three candidates as GetProperPing, scoring each by the
        /// start-time gap between its last two expected packets. expectedmsgs therefore needs at
        /// least two entries; the largest gap wins, and ties go to the later candidate.
        /// </summary>
        public List<QIMsg> GetDetachtoPreviousMsg(List<QIMsg> qIMsgslist, List<MsgType> expectedmsgs)
        {
            List<QIMsg> AttachDetach = new List<QIMsg>();
            List<QIMsg> lastsignalstrengthqimsg = new List<QIMsg>();
            double dAverage = 0, dAverage1 = 0;

            try
            {
                int istartindex = 0;
                bool istartseq = true;
                List<List<QIMsg>> details = new List<List<QIMsg>>();
                List<MsgType> MissedQimsgs;
                do
                {
                    MissedQimsgs = new List<MsgType>();
                    var expecteddetails = GetQImsgSequencefromList(qIMsgslist, expectedmsgs, out MissedQimsgs, istartindex, false);
                    istartindex++;
                    if (expecteddetails.Count > 0)
                        details.Add(expecteddetails);

                } while (istartindex <= 2);

                if (details.Count > 2)
                {
                    // Example: with three expected types and start times 1.00, 1.02 and 1.10, the
                    // score is 1.10 - 1.02 = 0.08.
                    double dpower1 = details[0][expectedmsgs.Count - 1].dStartTime - details[0][expectedmsgs.Count - 2].dStartTime;
                    double dpower2 = details[1][expectedmsgs.Count - 1].dStartTime - details[1][expectedmsgs.Count - 2].dStartTime;
                    double dpower3 = details[2][expectedmsgs.Count - 1].dStartTime - details[2][expectedmsgs.Count - 2].dStartTime;

                    AttachDetach = dpower1 > dpower2 ? (dpower1 > dpower3 ? details[0] : details[2]) : (dpower2 > dpower3 ? details[1] : details[2]);
                }
                else
                {
                    if (details.Count > 1)
                    {
                        double dpower1 = details[0][expectedmsgs.Count - 1].dStartTime - details[0][expectedmsgs.Count - 2].dStartTime;
                        double dpower2 = details[1][expectedmsgs.Count - 1].dStartTime - details[1][expectedmsgs.Count - 2].dStartTime;
                        AttachDetach = dpower1 > dpower2 ? details[0] : details[1];
                    }
                    else if (details.Count > 0)
                        AttachDetach = details[0];
                }
            }
            catch (Exception es)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QIHelper-> GetDetachtoPreviousMsg()" + es?.ToString());
            }
            return (AttachDetach);
        }

        /// <summary>
        /// Marks the test Indeterminate and adds one description line per message type in msgTypes,
        /// in list order; an empty list only sets the result.
        /// </summary>
        public void Updatemissingpackettotestcase(QITestResult QitestObj,List<MsgType> msgTypes)
        {
            QitestObj.UpdateTestResult(TestResult.Indeterminate);
            for (int i = 0; i < msgTypes.Count; i++)
            {
                QitestObj.UpdateTestDesc("Tester failed to send " + msgTypes[i].ToString() + ", Verify setup and re-run again.");
            }
        }
        #endregion

        #region QI Decoded Value
        /// <summary>
        /// Fetches Control Error data from a given message
        /// </summary>
        /// <param name="msgs">iMsg list</param>
        /// <returns>returns the control with value 0</returns>
        public QIMsg GetControlErrormsgwithvalue0(List<iMsg> msgs, int istartind)
        {
            // istartind is a position in msgs, not a packet index. The first matching packet at or
            // after that position is returned, or null.
            QIMsg qIMsg1 = null;
            for (int i = istartind; i < msgs.Count; i++)
            {
                var imsg = msgs[i];
                QIMsg qIMsg = null;

                // Only packets in the QIDataPacket category are cast to QIMsg and checked; others
                // are skipped.
                if (imsg.msgCategory == MsgCategory.QIDataPacket)
                {
                    qIMsg = (QIMsg)imsg;
                    if (qIMsg.msgType == MsgType.ControlError)
                    {
                        QIMsgElement control = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.controlerror);

                        if (control != null)
                        {
                            // ParamValue is cast to byte and passed to
                            // QIHelper.ConvertTwosComplementByteToInteger; only a result of 0
                            // matches.
                            int ivalue = QIHelper.ConvertTwosComplementByteToInteger((byte)control.ParamValue);
                            if (ivalue == 0)
                            {
                                qIMsg1 = qIMsg;
                                break;
                            }
                        }
                    }
                }
            }
            return qIMsg1;
        }

        /// <summary>
        /// Fetches Control Error data from a given message
        /// </summary>
        /// <param name="msgs">iMsg list</param>
        /// <returns>returns the control with value 0</returns>
        public QIMsg GetCEMsgwithExpectedValues(List<iMsg> msgs, int istartind, List<int> CEValues)
        {
            // Unlike GetControlErrormsgwithvalue0, this filters on each message's iMsgInd, which
            // must be strictly greater than istartind, and the whole list is scanned from position
            // 0.
            QIMsg qIMsg1 = null;
            for (int i = 0; i < msgs.Count; i++)
            {
                if (msgs[i].iMsgInd > istartind)
                {
                    var imsg = msgs[i];
                    QIMsg qIMsg = null;

                    if (imsg.msgCategory == MsgCategory.QIDataPacket)
                    {
                        qIMsg = (QIMsg)imsg;
                        if (qIMsg.msgType == MsgType.ControlError)
                        {
                            QIMsgElement control = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.controlerror);

                            if (control != null)
                            {
                                int ivalue = QIHelper.ConvertTwosComplementByteToInteger((byte)control.ParamValue);
                                // The break below exits only this foreach, so the outer loop keeps
                                // scanning and a later matching packet replaces qIMsg1. The packet
                                // returned is the last match in the list, or null.
                                foreach (int item in CEValues)
                                {
                                    if (ivalue == item)
                                    {
                                        qIMsg1 = qIMsg;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return qIMsg1;
        }
        /// <summary>
        /// Same search as the overload above, but over a QIMsg list, so no cast is needed. It
        /// returns the last packet after istartind whose converted control error is in CEValues, or
        /// null.
        /// </summary>
        public QIMsg GetCEMsgwithExpectedValues(List<QIMsg> msgs, int istartind, List<int> CEValues)
        {
            QIMsg qIMsg1 = null;
            for (int i = 0; i < msgs.Count; i++)
            {
                if (msgs[i].iMsgInd > istartind)
                {
                    QIMsg imsg = msgs[i];
                    QIMsg qIMsg = null;

                    if (imsg.msgCategory == MsgCategory.QIDataPacket)
                    {
                        qIMsg = imsg;
                        if (qIMsg.msgType == MsgType.ControlError)
                        {
                            QIMsgElement control = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.controlerror);

                            if (control != null)
                            {
                                int ivalue = QIHelper.ConvertTwosComplementByteToInteger((byte)control.ParamValue);
                                foreach (int item in CEValues)
                                {
                                    if (ivalue == item)
                                    {
                                        qIMsg1 = qIMsg;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return qIMsg1;
        }

        /// <summary>
        /// Fetches Control Error data from a given message list based on value 
        /// </summary>
        /// <param name="msgs">iMsg list</param>
        /// <returns>Returns list of control error with Expected values</returns>
        public List<QIMsg> GetCEMsgswithExpectedValues(List<QIMsg> msgs, int istartind, List<int> CEValues,int ElementsToBeInList)
        {
            // Collects, in list order, ControlError data packets whose iMsgInd is above istartind
            // and whose converted value is in CEValues.
            List<QIMsg> qIMsgs = new List<QIMsg>();
            for (int i = 0; i < msgs.Count; i++)
            {
                if (msgs[i].iMsgInd > istartind)
                {
                    QIMsg qIMsg = null;

                    if (msgs[i].msgCategory == MsgCategory.QIDataPacket)
                    {
                        qIMsg = msgs[i];
                        if (qIMsg.msgType == MsgType.ControlError)
                        {
                            QIMsgElement control = GetQIdecodedElement(qIMsg.iMsgElements, MsgDecodedEnum.controlerror);

                            if (control != null)
                            {
                                int ivalue = QIHelper.ConvertTwosComplementByteToInteger((byte)control.ParamValue);
                                // The break leaves only this foreach, and the outer loop still
                                // scans to the end of msgs. A value that appears twice in CEValues
                                // adds the same packet twice while the list is below
                                // ElementsToBeInList.
                                foreach (int item in CEValues)
                                {
                                    if (ivalue == item)
                                    {
                                        qIMsgs.Add(qIMsg);
                                        if (qIMsgs.Count >= ElementsToBeInList)
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return qIMsgs;
        }
        #endregion

        /// <summary>
        /// Function to get expected PHases for a given list 
        /// </summary>
        /// <param name="qIPhases_All"> All QIphases to be Searched</param>
        /// <param name="expectedPhases"> expected phases</param>
        /// <returns></returns>
        public List<QIMsg> GetExpectedPhaselist(List<QIMsg> qIPhases_All, List<Phase_Type> expectedPhases)
        {
            // Looks for consecutive phases whose types follow expectedPhases in order, restarting
            // on a mismatch. If the list ends during a run, the partial run is returned, and an
            // empty expectedPhases gives an empty list.
            List<QIMsg> qIPhases = new List<QIMsg>();
            // j is set to -1 on a mismatch so that j++ brings it to 0 for the next i. The element
            // that mismatched is retried as a first element, and then j++ brings j to 1.
            for (int i = 0, j = 0; (i < qIPhases_All.Count) && (j < expectedPhases.Count); i++, j++)
            {
                if (qIPhases_All[i].phaseType == expectedPhases[j])
                {
                    qIPhases.Add(qIPhases_All[i]);
                    if (qIPhases.Count == expectedPhases.Count)
                        return qIPhases;
                }
                else
                {
                    j = -1;
                    qIPhases.Clear();
                    // Example: for phases P, P, Q with expected P, Q, the first P matches. The
                    // second P mismatches Q but restarts the run, and Q then completes it, giving
                    // the phases at positions 1 and 2.
                    if (qIPhases_All[i].phaseType == expectedPhases[0])
                    {
                        qIPhases.Add(qIPhases_All[i]);
                        j = 0;
                    }
                }
            }
            return qIPhases;
        }

        /// <summary>
        /// Returns the first phase of type phase_Type in qIPhases that holds a packet of type
        /// msgType, or null. When both byte1 and msgDecodedEnum are given, that packet's
        /// msgDecodedEnum element must have DecodedVal equal to byte1. With
        /// isResponseForExpectedPacket, GetQImessageResponse must also find a response to it within
        /// the same phase.
        /// </summary>
        public QIPhaseControl GetExpectedQIPhaseWithExpectedMsg(List<QIPhaseControl> qIPhases, Phase_Type phase_Type, MsgType msgType, int byte1 = -1, MsgDecodedEnum msgDecodedEnum = MsgDecodedEnum.error, bool isResponseForExpectedPacket = false)
        {
            QIPhaseControl expectedQIphase = null;

            List<QIPhaseControl> qIPhaseControls = new List<QIPhaseControl>();

            qIPhaseControls = qIPhases.FindAll(x => x.PhaseType == phase_Type);

            if (qIPhaseControls.Count > 0)
            {
                for (int j = 0; j < qIPhaseControls.Count; j++)
                {
                    for (int i = 0; i < qIPhaseControls[j].qIMsgs.Count; i++)
                    {
                        // Leaving either byte1 at -1 or msgDecodedEnum at error falls back to a
                        // plain type search.
                        if (byte1 != -1 && msgDecodedEnum != MsgDecodedEnum.error)
                        {
                            if (qIPhaseControls[j].qIMsgs[i].msgType == msgType)
                            {
                                QIMsgElement control = GetQIdecodedElement(qIPhaseControls[j].qIMsgs[i].iMsgElements, msgDecodedEnum);

                                // A missing element yields null, which never equals byte1, so such
                                // a packet is skipped.
                                if (control?.DecodedVal == byte1)
                                {
                                    if (isResponseForExpectedPacket)
                                    {
                                        if (GetQImessageResponse(qIPhaseControls[j].qIMsgs, qIPhaseControls[j].qIMsgs[i]) != null)
                                        {
                                            expectedQIphase = qIPhaseControls[j];
                                            return expectedQIphase;
                                        }
                                    }
                                    else
                                    {
                                        expectedQIphase = qIPhaseControls[j];
                                        return expectedQIphase;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // This Find searches the whole phase, so it answers on the first pass
                            // over i; a phase with no packets never reaches it.
                            QIMsg qIMsg = qIPhaseControls[j].qIMsgs.Find(x => x.msgType == msgType);
                            if (qIMsg != null)
                            {
                                expectedQIphase = qIPhaseControls[j];
                                return expectedQIphase;
                            }
                        }
                    }
                }
            }
            return expectedQIphase;
        }

        /// <summary>
        /// Function to verify Control Error Msg
        /// </summary>
        /// <param name="qImsg"></param>
        /// <param name="ival"></param>
        /// <returns></returns>
        public bool VerifyControlErrorExpectedValue(QIMsg qImsg, int ival)
        {
            // Compares DecodedVal rather than the ConvertTwosComplementByteToInteger result used
            // by the lookups above; a packet without a controlerror element gives false.
            bool b = false;
            QIMsgElement ierror = GetQIdecodedElement(qImsg.iMsgElements, MsgDecodedEnum.controlerror);
            if (ierror?.DecodedVal == ival)
            {
                b = true;
            }
            return b;
        }
        /// <summary>
        /// Returns the first ControlError data packet with iMsgInd at or above istartind whose
        /// converted control error equals IerrorValue, or null. This test is inclusive, unlike the
        /// strict test in GetCEMsgwithExpectedValues.
        /// </summary>
        public QIMsg GetControlErrormsgwithvalue(List<QIMsg> msgs, int istartind, int IerrorValue)
        {
            QIMsg qIMsg1 = null;
            for (int i = 0; i < msgs.Count; i++)
            {
                QIMsg imsg = msgs[i];
                if (imsg.iMsgInd >= istartind)
                {

                    if (imsg.msgCategory == MsgCategory.QIDataPacket)
                    {
                        if (imsg.msgType == MsgType.ControlError)
                        {
                            QIMsgElement control = GetQIdecodedElement(imsg.iMsgElements, MsgDecodedEnum.controlerror);

                            if (control != null)
                            {
                                int ival = QIHelper.ConvertTwosComplementByteToInteger((byte)control.ParamValue);
                                if (ival == IerrorValue)
                                {
                                    qIMsg1 = imsg;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return qIMsg1;
        }

        /// <summary>
        /// Returns the packets that follow the first packet whose iMsgInd equals imsgindex, not
        /// including that packet, and keeps at most count of them. A count of -1 keeps all, and no
        /// match gives an empty list.
        /// </summary>
        public List<QIMsg> GetQImsgsfromMsgIndex(List<QIMsg> qimsgs, int imsgindex, int count)
        {
            List<QIMsg> msgstobereturned = new List<QIMsg>();
            for (int i = 0; i < qimsgs.Count; i++)
            {
                if (qimsgs[i].iMsgInd == imsgindex)
                {
                    // Example: with ten packets and the match at position 3 with count 4,
                    // GetRange(4, 6) takes positions 4 to 9, and RemoveRange(4, 2) leaves
                    // positions 4 to 7.
                    msgstobereturned = qimsgs.GetRange(i + 1, qimsgs.Count - i - 1);
                    if (!(count == -1) && count < msgstobereturned.Count)
                    {
                        // A count not smaller than the number of packets that follow keeps
                        // everything that follows, as does a count of -1.
                        msgstobereturned.RemoveRange(count, msgstobereturned.Count - count);
                    }
                    return msgstobereturned;
                }
            }
            return msgstobereturned;
        }

        /// <summary>
        /// Get list of similar MSG type in the list
        /// </summary>
        /// <param name="qIMsgs">Main Packet List</param>
        /// <param name="msgType">Expected MsgType</param>
        /// <returns>Returns list of similar packets</returns>
        public List<QIMsg> GetListOfSimilarPacketsinPhase(List<QIMsg> qIMsgs, MsgType msgType)
        {
            // Keeps the input order; an empty result means no packet of msgType was present.
            List<QIMsg> listOfSimilarPackets = new List<QIMsg>();
            foreach (QIMsg qIMsg in qIMsgs)
                    if (qIMsg.msgType == msgType)
                    listOfSimilarPackets.Add(qIMsg);
            return listOfSimilarPackets;
        }

        /// <summary>
        /// Function to get t_terminate value
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="Detach"></param>
        /// <param name="Illegal_pkt"></param>
        /// <returns></returns>
        public double GetT_terminate(QITestResult qITest, QIMsg Detach, QIMsg Illegal_pkt)
        {
            double dTime = 0;

            // The first measure is the time from the end of the illegal packet to the start of the
            // detach packet. The 28e-3 limit is reported as 28 mS, so these times are in seconds.
            dTime = Detach.dStartTime - Illegal_pkt.dStopTime;


            // Example: illegal stop 1.000 and detach start 1.020 give 0.020, a PASS on the packet
            // timing alone.
            if (dTime <= 28e-3)
            {
                qITest.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(dTime, Units.MS) + ", Limit is <= 28 mS");
                qITest.UpdateTestResult(TestResult.PASS);
                ModuleHelper.Map_TestResult_Timing(qITest, Detach.dStartTime, Illegal_pkt.dStopTime);
            }
            else
            {
                // When the packet gap is over the limit, the Analog2 signal is read instead. Its
                // average at the illegal packet's stop time decides whether to measure at all, and
                // GetpeaktoPeakCrossoverTime from that time gives a second end point.
                double tempPower = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)FieldSeries.Analog2, Illegal_pkt.dStopTime, 0.00001);
                double ddtempt_terminate = FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime((int)FieldSeries.Analog2, Illegal_pkt.dStopTime, 0.2, 1);
                if (tempPower > 0)
                {

                    // Example: illegal stop 1.000, detach start 1.050 and crossover 1.020 give
                    // 0.020 and a PASS. A crossover of 0.990 gives a negative value, so the 0.050
                    // packet gap is used and the test fails.
                    dTime = ddtempt_terminate - Illegal_pkt.dStopTime;

                    if (dTime >= 0)
                        ModuleHelper.Map_TestResult_Timing(qITest, ddtempt_terminate, Illegal_pkt.dStopTime);
                    else
                    {
                        dTime = Detach.dStartTime - Illegal_pkt.dStopTime;
                        ModuleHelper.Map_TestResult_Timing(qITest, Detach.dStartTime, Illegal_pkt.dStopTime);
                    }

                    if (dTime > 28e-3)
                    {
                        qITest.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(dTime, Units.MS) + ", Limit is <= 28 mS");
                        qITest.UpdateTestResult(TestResult.FAIL);
                    }
                    else
                    {
                        qITest.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(dTime, Units.MS) + ", Limit is <= 28 mS");
                        qITest.UpdateTestResult(TestResult.PASS);
                    }
                }
                else
                {
                    // With no positive Analog2 average, the test passes and 0 is returned as the
                    // time.
                    dTime = 0;
                    qITest.UpdateTestDesc("Coil Voltage dropped < 200mW before transmitting illegal packet");
                    qITest.UpdateTestResult(TestResult.PASS);
                }
            }


            // The returned value is the time that was judged, or 0 in the no-signal case.
            return dTime;
        }

        /// <summary>
        /// Function to get RP msg based on mode
        /// </summary>
        /// <param name="qIMsgs"></param>
        /// <param name="iMode"></param>
        /// <returns></returns>
        public QIMsg GetRPMsg(List<QIMsg> qIMsgs, int iMode)
        {
            // Returns the first ReceivedPower packet whose decoded mode element has ParamValue
            // equal to iMode. A packet without a mode element is skipped, and null means none
            // matched.
            QIMsg qimsg = null;
            for (int i = 0; i < qIMsgs.Count; i++)
            {
                if (qIMsgs[i].msgType == MsgType.ReceivedPower)
                {
                    QIMsgElement mode = GetQIdecodedElement(qIMsgs[i].iMsgElements, MsgDecodedEnum.mode);

                    if (mode?.ParamValue == iMode)
                    {
                        qimsg = qIMsgs[i];                        
                        break;
                    }
                }
            }
            return (qimsg);
        }

        /// <summary>
        /// Function to compare BSUT and CE value. Tolerance defined in percentage , calculated from 0.072 i.e., 2529Value
        /// </summary>
        /// <param name="Qitestobj"></param>
        /// <param name="qIphases"></param>
        /// <param name="drectifiedVolt"></param>
        /// <param name="iTolerancePercentage"></param>
        /// <returns></returns>
        public bool ValidateBSUT_PTC(QITestResult Qitestobj, List<QIPhaseControl> qIphases, double drectifiedVolt, int iTolerancePercentage = 2, bool isEPP = false)
        {
            bool b = false;
            // GetBSUT_PTC_index picks a phase index from the rectified voltage. A negative index
            // sends the test to Get_PTC_Failure, and the method returns false.
            int index = GetBSUT_PTC_index(qIphases, drectifiedVolt, isEPP);
            if (index >= 0)
            {
                QIPhaseControl qIPhaseControl = qIphases[index];
                if (qIPhaseControl != null)
                {
                    // The phase at index is only checked for null. The packets validated come from
                    // the phase that GetExpectedQIphase returns for the Power_Transfer_Phase
                    // lookup from index with EPP_Control_Error.
                    qIPhaseControl = GetExpectedQIphase(qIphases, Phase_Type.Power_Transfer_Phase, index, 0, MsgType.EPP_Control_Error);
                    if (qIPhaseControl != null)
                    {
                        // If that lookup returns null, false is returned without calling the
                        // failure path.
                        b = ValidateControlErrormsg(Qitestobj, qIPhaseControl.qIMsgs, drectifiedVolt, 0, iTolerancePercentage, isEPP);
                    }
                }
            }
            else
            {
                Get_PTC_Failure(Qitestobj, qIphases, isEPP);
            }
            return b;
        }

        /// <summary>
        /// Function to validate BSut measured VR and CE value. Tolerance defined in percentage , calculated from 0.072 i.e., 2529Value
        /// </summary>
        /// <param name="qITest"></param>
        /// <param name="qIMsgs"></param>
        /// <param name="vr"></param>
        /// <param name="tol"></param>
        /// <returns></returns>
        public bool validateVR(QITestResult qITest, List<QIMsg> qIMsgs, double vr, int tol = 0, bool isEPP = false)
        {
            // Unlike ValidateBSUT_PTC, no phase lookup is made: the given packets go straight to
            // ValidateControlErrormsg. The tolerance also defaults to 0 here rather than 2.
            bool b = false;

            // The validation result is returned, and the test result updates are made inside the
            // call.
            b = ValidateControlErrormsg(qITest, qIMsgs, vr, 0, tol, isEPP);
            return b;
        }
    }
}
