using System;

namespace PacketModuleLib
{
    /// <summary>
    /// FOD Status packet (header 0x22): B0 b7:2 reserved, b1:0 mode (v1.2) or type (v1.3); B1 FOD
    /// support data (reference quality factor in v1.2).
    /// </summary>
    public class FOD_StatusPacket
    {
        private byte[] m_FOD_StatusPacketObj;
        public byte[] GetFOD_StatusPacketPayload { get { return m_FOD_StatusPacketObj; } }

        public FOD_StatusPacket()
        {
            m_FOD_StatusPacketObj = new byte[2];
        }
        /// <summary>
        /// Reserved bits B0 b7:2.
        /// </summary>
        public bool Add_B0_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_FOD_StatusPacketObj, 0, 2, 6, iValue);
            return true;
        }
        /// <summary>
        /// Mode/type in B0 b1:0.
        /// </summary>
        public bool Add_B0_Type(UInt32 iValue)
        {
            PayloadBits.Set(m_FOD_StatusPacketObj, 0, 0, 2, iValue);
            return true;
        }
        /// <summary>
        /// FOD support data (reference quality factor) in B1.
        /// </summary>
        public bool Add_B1_FODSupportData(UInt32 iValue)
        {
            PayloadBits.Set(m_FOD_StatusPacketObj, 1, 0, 8, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_FOD_StatusPacketObj = new byte[2];
        }
    }
}
