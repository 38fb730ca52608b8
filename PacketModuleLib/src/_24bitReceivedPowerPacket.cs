using System;

namespace PacketModuleLib
{
    /// <summary>
    /// 24-bit Received Power packet (header 0x31): B0 b7:3 reserved, b2:0 mode; B1-B2 (estimated)
    /// received power value, high byte first.
    /// </summary>
    public class _24bitReceivedPowerPacket
    {
        private byte[] m_ReceivedPowerPacketObj;
        public byte[] GetReceivedPowerPayload { get { return m_ReceivedPowerPacketObj; } }

        public _24bitReceivedPowerPacket()
        {
            m_ReceivedPowerPacketObj = new byte[3];
        }
        /// <summary>
        /// Reserved bits B0 b7:3.
        /// </summary>
        public bool Add_B0_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_ReceivedPowerPacketObj, 0, 3, 5, iValue);
            return true;
        }
        /// <summary>
        /// Mode in B0 b2:0.
        /// </summary>
        public bool Add_B0_Mode(UInt32 iValue)
        {
            PayloadBits.Set(m_ReceivedPowerPacketObj, 0, 0, 3, iValue);
            return true;
        }
        /// <summary>
        /// Received power value in B1-B2, high byte first; only the low 16 bits are kept.
        /// </summary>
        public bool Add_B1_B2_EstimatedReceivedPowerValue(UInt32 iValue)
        {
            PayloadBits.SetBytes(m_ReceivedPowerPacketObj, 1, 2, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_ReceivedPowerPacketObj = new byte[3];
        }
    }
}
