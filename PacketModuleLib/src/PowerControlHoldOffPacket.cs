using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Power Control Hold-off packet (header 0x06): B0 hold-off time in ms.
    /// </summary>
    public class PowerControlHoldOffPacket
    {
        private byte[] m_PowerControlHoldOffPacketObj;
        public byte[] GetPowerControlHoldOffPacketPayload { get { return m_PowerControlHoldOffPacketObj; } }

        public PowerControlHoldOffPacket()
        {
            m_PowerControlHoldOffPacketObj = new byte[1];
        }
        /// <summary>
        /// Hold-off time in B0.
        /// </summary>
        public bool Add_B0_PowerControlHoldOffTime(UInt32 iValue)
        {
            PayloadBits.Set(m_PowerControlHoldOffPacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_PowerControlHoldOffPacketObj = new byte[1];
        }
    }
}
