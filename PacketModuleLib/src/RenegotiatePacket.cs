/*
 * Holds the one-byte Renegotiate payload that Add_B0_Reserved fills and ClearPayloadData resets.
 */
using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Renegotiate packet (header 0x09): B0 reserved.
    /// </summary>
    public class RenegotiatePacket
    {
        private byte[] m_RenegotiatePacketObj;
        public byte[] GetRenegotiatePacketPayload { get { return m_RenegotiatePacketObj; } }

        public RenegotiatePacket()
        {
            m_RenegotiatePacketObj = new byte[1];
        }
        /// <summary>
        /// Reserved byte B0.
        /// </summary>
        public bool Add_B0_Reserved(UInt32 iValue)
        {
            // Width 8 replaces the whole byte and keeps only the value's low 8 bits, so 0x1FF
            // stores 0xFF.
            PayloadBits.Set(m_RenegotiatePacketObj, 0, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            // A new array is assigned, so arrays already taken from the getter keep their old
            // bytes.
            m_RenegotiatePacketObj = new byte[1];
        }
    }
}
