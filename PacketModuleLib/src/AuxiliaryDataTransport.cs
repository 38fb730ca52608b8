/*
 * Keeps the payload bytes of an Auxiliary Data Transport packet; each Add_Datalist call replaces
 * them whole, the constructor and ClearPayloadData empty them, and the getter returns the held
 * array itself.
 */
using System.Collections.Generic;

namespace PacketModuleLib
{
    public class AuxiliaryDataTransport
    {
        byte[] m_AuxilaryDataTransportPacketObj;
        public byte[] GetAuxiliaryDataTransportPayload
        {
            get
            {
                return m_AuxilaryDataTransportPacketObj;
            }
        }
        public AuxiliaryDataTransport()
        {
            m_AuxilaryDataTransportPacketObj = new byte[0];
        }
        public bool Add_Datalist(List<byte> iByte_B0_Bn_Data)
        {
            m_AuxilaryDataTransportPacketObj = new byte[iByte_B0_Bn_Data.Count];
            // ToArray copies the list, so later changes to the caller's list do not reach the
            // payload.
            m_AuxilaryDataTransportPacketObj = iByte_B0_Bn_Data.ToArray();
            return true;
        }
        /// <summary>
        /// Writes the low iLength bytes of the value, most significant byte first (B0 first).
        /// Example: 0x0102 with length 3 gives 0x00, 0x01, 0x02.
        /// </summary>
        public bool Add_Datalist(long iData_B0_Bn, int iLength)
        {
            // Bytes above the low iLength are dropped: 0x010203 with length 2 gives 0x02, 0x03.
            m_AuxilaryDataTransportPacketObj = new byte[iLength];
            for (int i = 0; i < iLength; i++)
                m_AuxilaryDataTransportPacketObj[i] = (byte)((iData_B0_Bn >> (8 * (iLength - 1 - i))) & 0xFF);
            return true;
        }
        public void ClearPayloadData()
        {
            // Empty rather than null, so the getter never returns null.
            m_AuxilaryDataTransportPacketObj = new byte[0];
        }
    }
}
