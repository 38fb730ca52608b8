using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Specific Request packet (header 0x20) of Qi v1.2: B0 request, B1 request parameter, whose
    /// layout depends on the request (0x01 guaranteed power: b7:6 reserved, b5:0 value; 0x03 FSK
    /// parameters: b7:3 reserved, b2 polarity, b1:0 depth; 0x04 maximum power: b7:6 reserved, b5:0
    /// value).
    /// </summary>
    public class SpecificRequestPacket
    {
        private byte[] m_SpecificRequestPacketObj;
        public byte[] GetSpecificRequestPacketPayload { get { return m_SpecificRequestPacketObj; } }

        public SpecificRequestPacket()
        {
            m_SpecificRequestPacketObj = new byte[2];
        }
        /// <summary>
        /// Request in B0.
        /// </summary>
        public bool Add_B0_Request(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 0, 0, 8, iValue);
            return true;
        }
        /// <summary>
        /// Whole request parameter byte B1.
        /// </summary>
        public bool Add_B1_Parameter(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 8, iValue);
            return true;
        }
        /// <summary>
        /// Guaranteed power value in B1 b5:0.
        /// </summary>
        public bool Add_B1_GuranteedPowerValue(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 6, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B1 b7:6 of the guaranteed power request.
        /// </summary>
        public bool Add_B1_GP_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 6, 2, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B1 b7:3 of the FSK parameters request.
        /// </summary>
        public bool Add_B1_FSKParam_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 3, 5, iValue);
            return true;
        }
        /// <summary>
        /// FSK polarity in B1 b2.
        /// </summary>
        public bool Add_B1_FSKParam_Polarity(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 2, 1, iValue);
            return true;
        }
        /// <summary>
        /// FSK depth in B1 b1:0.
        /// </summary>
        public bool Add_B1_Depth(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 2, iValue);
            return true;
        }
        /// <summary>
        /// Maximum power value in B1 b5:0.
        /// </summary>
        public bool Add_B1_MaximumPower(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 6, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B1 b7:6 of the maximum power request.
        /// </summary>
        public bool Add_B1_MP_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 6, 2, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_SpecificRequestPacketObj = new byte[2];
        }
    }
}
