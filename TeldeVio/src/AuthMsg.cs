using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// An authentication message put together from the Qi packets that carried it.
    /// </summary>
    public class AuthMsg
    {
        public double dStartTime;
        public double dStopTime;
        public AuthenticationMsgType AuthMsgType;
        public List<byte> Payload = new List<byte>();
        public List<QIMsgElement> msgElements = new List<QIMsgElement>();
        public List<QIMsg> QiMsgs = new List<QIMsg>();
    }
}
