using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Extended Identification packet (header 0x81): B0-B7 extended device identifier.
    /// </summary>
    public class ExtendedIdentificationPacket
    {
        private byte[] m_ExtendedIdentificationPacketObj;
        public byte[] GetExtendedIdentificationPacketPayload { get { return m_ExtendedIdentificationPacketObj; } }

        public ExtendedIdentificationPacket()
        {
            m_ExtendedIdentificationPacketObj = new byte[8];
        }
        /// <summary>
        /// Extended device identifier in B0-B7, most significant byte first. The layout is the
        /// same in both versions; in v1.3 (iIsV1_3 true) B0 is the XID selector, which the top
        /// byte of the value supplies, and a value of 56 bits or less leaves it 0.
        /// </summary>
        public bool Add_ExtenderDeviceIdentifier(Int64 iByte_0_7, bool iIsV1_3)
        {
            PayloadBits.SetBytes(m_ExtendedIdentificationPacketObj, 0, 8, (ulong)iByte_0_7);
            return true;
        }
        public void ClearPayloadData()
        {
            m_ExtendedIdentificationPacketObj = new byte[8];
        }
    }
}
