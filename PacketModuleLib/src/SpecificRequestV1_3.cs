using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Specific Request packet (header 0x20) of Qi v1.3: B0 request, B1 parameter, whose layout
    /// depends on the request (0x01 guaranteed load power, 0x04 reference power, 0x05 re-ping
    /// delay: b7:6 reserved, b5:0 value; 0x03 FSK configuration: b7:3 reserved, b2 Pol, b1:0 Depth;
    /// 0x06 recalibration: b7:0 reserved; 0x07 FFSK configuration: b7:6 reserved, b5:3 NCycles, b2
    /// Pol, b1:0 Depth).
    /// </summary>
    public class SpecificRequestV1_3
    {
        private byte[] m_SpecificRequestPacketObj;
        public byte[] GetSpecificRequestPacketPayload { get { return m_SpecificRequestPacketObj; } }

        public SpecificRequestV1_3()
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
        /// Whole parameter byte B1.
        /// </summary>
        public bool Add_B1_Parameter(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 8, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B1 b7:3 of the FSK configuration request.
        /// </summary>
        public bool Add_B1_FSKParam_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 3, 5, iValue);
            return true;
        }
        /// <summary>
        /// FSK polarity in B1 b2.
        /// </summary>
        public bool Add_B1_FSKParam_Pol(UInt32 iValue)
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
        /// Reserved bits B1 b7:6 of the guaranteed load power request.
        /// </summary>
        public bool Add_B1_GP_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 6, 2, iValue);
            return true;
        }
        /// <summary>
        /// Requested load power in B1 b5:0.
        /// </summary>
        public bool Add_B1_RequestedLoadPower(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 6, iValue);
            return true;
        }
        /// <summary>
        /// Reserved byte B1 of the recalibration request.
        /// </summary>
        public bool Add_B1_Recalib_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 8, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B1 b7:6 of the re-ping delay request.
        /// </summary>
        public bool Add_B1_RePing_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 6, 2, iValue);
            return true;
        }
        /// <summary>
        /// Re-ping delay value in B1 b5:0.
        /// </summary>
        public bool Add_B1_Re_ping_Delayval(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 6, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B1 b7:6 of the reference power request.
        /// </summary>
        public bool Add_B1_ReferncePow_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 6, 2, iValue);
            return true;
        }
        /// <summary>
        /// New reference power in B1 b5:0.
        /// </summary>
        public bool Add_B1_RefPower_New_RefPower(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 0, 6, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B1 b7:6 of the FFSK configuration request.
        /// </summary>
        public bool Add_B1_FFSKParam_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 6, 2, iValue);
            return true;
        }
        /// <summary>
        /// NCycles code in B1 b5:3 (0: 512 cycles, 1: 256, 2: 128, 3: 64).
        /// </summary>
        public bool Add_B1_FFSKParam_Ncycles(UInt32 iValue)
        {
            PayloadBits.Set(m_SpecificRequestPacketObj, 1, 3, 3, iValue);
            return true;
        }
    }
}
