using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Control Error packet (header 0x03): B0 control error value, a signed 8-bit number (two's
    /// complement).
    /// </summary>
    public class ControlErrorPacket
    {
        private byte[] m_ControlErrorPacketObj;
        public byte[] GetControlErrorPacketPayload { get { return m_ControlErrorPacketObj; } }

        public ControlErrorPacket()
        {
            m_ControlErrorPacketObj = new byte[1];
        }
        /// <summary>
        /// Control error value in B0 as a two's complement byte; -1 gives 0xFF. Only the low 8 bits
        /// are kept.
        /// </summary>
        public bool Add_B0_ControlErrorValue(Int32 iValue)
        {
            m_ControlErrorPacketObj[0] = (byte)(iValue & 0xFF);
            return true;
        }
        public void ClearPayloadData()
        {
            m_ControlErrorPacketObj = new byte[1];
        }
    }
}
