using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Signal Strength packet (header 0x01): B0 signal strength value.
    /// </summary>
    public class SignalStrengthPacket
    {
        private byte[] m_SignalStrengthPacketObj;
        public byte[] GetSignalStrengthPacketPayload { get { return m_SignalStrengthPacketObj; } }

        public SignalStrengthPacket()
        {
            m_SignalStrengthPacketObj = new byte[1];
        }
        /// <summary>
        /// Signal strength value in B0.
        /// </summary>
        public bool Add_B0_SigalStrengthValue(UInt32 iValue)
        {
            PayloadBits.Set(m_SignalStrengthPacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_SignalStrengthPacketObj = new byte[1];
        }
    }
}
