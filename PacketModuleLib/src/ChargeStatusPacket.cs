using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Charge Status packet (header 0x05): B0 charge status value (percent, 0xFF: no battery).
    /// </summary>
    public class ChargeStatusPacket
    {
        private byte[] m_ChargeStatusPacketObj;
        public byte[] GetChargeStatusPayload { get { return m_ChargeStatusPacketObj; } }

        public ChargeStatusPacket()
        {
            m_ChargeStatusPacketObj = new byte[1];
        }
        /// <summary>
        /// Charge status value in B0.
        /// </summary>
        public bool Add_B0_ChargeStatusValue(UInt32 iValue)
        {
            PayloadBits.Set(m_ChargeStatusPacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_ChargeStatusPacketObj = new byte[1];
        }
    }
}
