/*
 * Packs a 5-bit request and an 11-bit parameter into a two-byte payload; OR-ed bits accumulate
 * until ClearPayloadData swaps in a zeroed buffer.
 */
using System;

namespace PacketModuleLib
{
    public class AuxiliaryDataControl
    {
        byte[] m_AuxilaryDataControlPacketObj;
        public byte[] GetAuxiliaryDataControlPayload
        {
            get
            {
                return m_AuxilaryDataControlPacketObj;
            }
        }
        public AuxiliaryDataControl()
        {
            m_AuxilaryDataControlPacketObj = new byte[2];
        }
        public bool Add_B0_Request(UInt32 iBit_Req)
        {
            // Keeps 5 bits and shifts them to bits 7..3 of byte 0: 0x1F gives 0xF8.
            iBit_Req = (iBit_Req & 0x1f) << 3;
            uint b0 = m_AuxilaryDataControlPacketObj[0] | iBit_Req;
            m_AuxilaryDataControlPacketObj[0] = (byte)b0;
            return true;
        }
        public bool Add_B0_B1_Parameter(UInt32 iBit_Param)
        {
            // Byte 1 is overwritten with the low 8 bits; bits 10..8 are OR-ed into byte 0 bits
            // 2..0.
            byte b1 = (byte)(iBit_Param & 0xff);
            m_AuxilaryDataControlPacketObj[1] = b1;
            byte b0 = (byte)((iBit_Param >> 8) & 0x07);
            m_AuxilaryDataControlPacketObj[0] = (byte)(m_AuxilaryDataControlPacketObj[0] | b0);
            return true;
        }
        public void ClearPayloadData()
        {
            m_AuxilaryDataControlPacketObj = new byte[2];
        }
    }
}
