using System.Collections.Generic;

namespace TeldeVio
{
    /// <summary>
    /// One Qi packet as the controller saw it on the coil: header and payload bytes with checksum,
    /// the number of preamble bits before it, and whether the tester itself sent it.
    /// </summary>
    public class QIMsg : iMsg
    {
        public double dStartheaderTime;
        public List<byte> PktByteList = new List<byte>();
        public byte Checksum;
        public bool IsTesterMsg;
        public int PreambleCount;
    }
}
