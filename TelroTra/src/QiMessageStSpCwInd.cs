using System.Collections.Generic;

namespace TelroTra
{
    /// <summary>
    /// One record cut from the Qi packet stream: its payload bytes and the processed-info byte
    /// that preceded the end marker. iMsgInd is the index of the decoded message in its list
    /// (-1 until decoded).
    /// </summary>
    public class QiMessageStSpCwInd
    {
        public byte ProcessedInfo;
        public int iMsgInd = -1;
        public List<byte> Rawdatalst = new List<byte>();

        public QiMessageStSpCwInd(byte processedInfo)
        {
            ProcessedInfo = processedInfo;
        }
    }

    /// <summary>
    /// A batch of records handed from the stream reader to the decoder and the packet file.
    /// </summary>
    public class CClinerawdata<T> : List<T>
    {
    }
}
