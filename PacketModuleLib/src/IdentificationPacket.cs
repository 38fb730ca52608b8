using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Identification packet (header 0x71): B0 major/minor version, B1-B2 manufacturer code, B3 b7
    /// Ext, B3 b6:0 to B6 basic device identifier.
    /// </summary>
    public class IdentificationPacket
    {
        private byte[] m_IdentificationPacketObj;
        public byte[] GetIdentificationPayload { get { return m_IdentificationPacketObj; } }

        public IdentificationPacket()
        {
            m_IdentificationPacketObj = new byte[7];
        }
        /// <summary>
        /// Major version in B0 b7:4; only the low 4 bits are kept.
        /// </summary>
        public bool Add_B0_MajorVersion_ID(UInt32 iValue)
        {
            PayloadBits.Set(m_IdentificationPacketObj, 0, 4, 4, iValue);
            return true;
        }
        /// <summary>
        /// Minor version in B0 b3:0; only the low 4 bits are kept.
        /// </summary>
        public bool Add_B0_MinorVersion_ID(UInt32 iValue)
        {
            PayloadBits.Set(m_IdentificationPacketObj, 0, 0, 4, iValue);
            return true;
        }
        /// <summary>
        /// Manufacturer code in B1-B2, high byte first; only the low 16 bits are kept.
        /// </summary>
        public bool Add_B1_B2_ManufactureCode_ID(UInt32 iValue)
        {
            PayloadBits.SetBytes(m_IdentificationPacketObj, 1, 2, iValue);
            return true;
        }
        /// <summary>
        /// Ext flag in B3 b7 (1: an Extended Identification packet follows).
        /// </summary>
        public bool Add_B3_Bit7_Ext_ID(UInt32 iValue)
        {
            PayloadBits.Set(m_IdentificationPacketObj, 3, 7, 1, iValue);
            return true;
        }
        /// <summary>
        /// Basic device identifier: the low 31 bits go to B3 b6:0 (bits 30..24) and B4-B6 (bits
        /// 23..0); the Ext bit in B3 b7 is kept.
        /// </summary>
        public bool Add_B3_to_B6_BasicDeviceIdentifier_ID(UInt32 iValue)
        {
            PayloadBits.Set(m_IdentificationPacketObj, 3, 0, 7, iValue >> 24);
            PayloadBits.SetBytes(m_IdentificationPacketObj, 4, 3, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_IdentificationPacketObj = new byte[7];
        }
    }
}
