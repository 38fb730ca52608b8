using System;

namespace PacketModuleLib
{
    /// <summary>
    /// 8-bit Received Power packet (header 0x04): B0 received power value.
    /// </summary>
    public class _8BitReceivedPowerPacket
    {
        private byte[] m_ReceivedPowerPacketObj;
        public byte[] GetReceivedPowerPayload { get { return m_ReceivedPowerPacketObj; } }

        public _8BitReceivedPowerPacket()
        {
            m_ReceivedPowerPacketObj = new byte[1];
        }
        /// <summary>
        /// Received power value in B0.
        /// </summary>
        public bool Add_B0_EstimatedReceivedPowerValue(UInt32 iValue)
        {
            PayloadBits.Set(m_ReceivedPowerPacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_ReceivedPowerPacketObj = new byte[1];
        }
    }
}
