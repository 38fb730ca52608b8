using System;

namespace PacketModuleLib
{
    /// <summary>
    /// General Request packet (header 0x07): B0 header byte of the power transmitter data packet
    /// requested.
    /// </summary>
    public class GeneralRequestPacket
    {
        private byte[] m_GeneralRequestPacketObj;
        public byte[] GetGeneralRequestPacketPayload { get { return m_GeneralRequestPacketObj; } }

        public GeneralRequestPacket()
        {
            m_GeneralRequestPacketObj = new byte[1];
        }
        /// <summary>
        /// Requested packet header in B0.
        /// </summary>
        public bool Add_B0_RequestPowerTransmitterDataPacket(UInt32 iValue)
        {
            PayloadBits.Set(m_GeneralRequestPacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_GeneralRequestPacketObj = new byte[1];
        }
    }
}
