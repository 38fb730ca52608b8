using System.Collections.Generic;

namespace PacketModuleLib
{
    class AuxilaryDataTransport
    {
        byte[] m_AuxilaryDataTransportPacketObj;
        public byte[] GetAuxilaryDataControlPayload
        {
            get
            {
                return m_AuxilaryDataTransportPacketObj;
            }
        }
        public AuxilaryDataTransport()
        {
            // The payload stays empty until Add_Datalist runs.
            m_AuxilaryDataTransportPacketObj = new byte[0];
        }
        public bool Add_Datalist(List<byte> iByte_B0_Bn_Data)
        {
            m_AuxilaryDataTransportPacketObj = new byte[iByte_B0_Bn_Data.Count];
            // ToArray makes a separate copy, so later changes to the list leave the payload
            // unchanged.
            m_AuxilaryDataTransportPacketObj = iByte_B0_Bn_Data.ToArray();
            return true;
        }
    }
}
