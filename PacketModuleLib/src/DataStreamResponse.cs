using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Data Stream Response packet (header 0x15): B0 response type (for example 0x33, 0x55, 0xFF).
    /// </summary>
    public class DataStreamResponse
    {
        private byte[] m_DataStreamResponsePacketObj;
        public byte[] GetDataStreamResponsePayload { get { return m_DataStreamResponsePacketObj; } }

        public DataStreamResponse()
        {
            m_DataStreamResponsePacketObj = new byte[1];
        }
        /// <summary>
        /// Response type in B0.
        /// </summary>
        public bool Add_B0_Type(UInt32 iValue)
        {
            PayloadBits.Set(m_DataStreamResponsePacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_DataStreamResponsePacketObj = new byte[1];
        }
    }
}
