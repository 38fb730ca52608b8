using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// What every decoded message has in common: a Qi packet, a controller assertion message or an
    /// authentication message. Times are in seconds from the start of the stream.
    /// </summary>
    public class iMsg
    {
        public double dStartTime;
        public double dStopTime;
        public MsgType msgType;
        public MsgCategory msgCategory;
        public Phase_Type phaseType;
        public string MsgDesc = "";
        public int iMsgInd;
        public int GlobalPktIndex;
        public int iSubtestmsgind;
        public List<QIMsgElement> iMsgElements = new List<QIMsgElement>();
    }
}
