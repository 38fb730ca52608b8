using System;

namespace PacketModuleLib
{
    /// <summary>
    /// End Power Transfer packet (header 0x02): B0 end power transfer code.
    /// </summary>
    public class EndPowerTransferPacket
    {
        private byte[] m_EndPowerTransferPacketObj;
        public byte[] GetEndPowerTransferPacketPayload { get { return m_EndPowerTransferPacketObj; } }

        public EndPowerTransferPacket()
        {
            m_EndPowerTransferPacketObj = new byte[1];
        }
        /// <summary>
        /// End power transfer code in B0.
        /// </summary>
        public bool Add_B0_EndPowerTransferCode(UInt32 iValue)
        {
            PayloadBits.Set(m_EndPowerTransferPacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_EndPowerTransferPacketObj = new byte[1];
        }
    }
}
