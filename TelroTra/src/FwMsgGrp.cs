using System.Collections.Generic;

namespace TelroTra
{
    /// <summary>
    /// Class describes a message group of serial messages. All the messages in the list 
    /// are transmitted and received in sequence during execution. 
    /// Each message config is defined using FwMsgCfg class
    /// </summary>
    public class FwMsgGrp
    {
        /// <summary>
        /// List of Messages configurations 
        /// </summary>
        public List<FwMsgCfg> msgList = null;
        /// <summary>
        /// Messages group configuration type
        /// </summary>
        public FwMsgCfgType cfgType = FwMsgCfgType.Unknown;
        /// <summary>
        /// Constructor. Default confiuguration type signifies messages should be executed before start of power transfer
        /// </summary>
        public FwMsgGrp()
        {
            // The list starts empty, so a new group has a total send time of zero until messages
            // are added.
            msgList = new List<FwMsgCfg>();
            cfgType = FwMsgCfgType.AfterPDC;
        }

        /// <summary>
        /// Calculate total time taken to send all messages in the list
        /// </summary>
        /// <returns></returns>
        public int GetTotalTime_TX()
        {
            int time = 0;
            // Each TxTimer is cast to int and summed with no unit conversion, so groups that mix
            // millisecond and microsecond messages give a sum in mixed units. Example: three
            // messages at the default 100 give 300.
            for (int i = 0; i < msgList.Count; i++)
            {
                time += (int) msgList[i].TxTimer;
            }
            return time;
        }


        /// <summary>
        /// Sums TxTimer and RxExpTimer of every message in the list.
        /// </summary>
        public int GetTotalTime_TxRx()
        {
            int time = 0;
            for (int i = 0; i < msgList.Count; i++)
            {
                time += (int)msgList[i].TxTimer;
                time += (int)msgList[i].RxExpTimer;
            }
            return time;
        }
    }
}
