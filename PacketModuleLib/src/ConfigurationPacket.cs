using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Configuration packet (header 0x51) of Qi v1.2: B0 b7:6 power class, b5:0 maximum power; B1
    /// reserved; B2 b7 Prop, b6:4 reserved, b3 ZERO, b2:0 Count; B3 b7:3 window size, b2:0 window
    /// offset; B4 b7 Neg, b6 Polarity, b5:4 Depth, b3:0 reserved.
    /// </summary>
    public class ConfigurationPacket
    {
        private byte[] m_ConfigurationPacketObj;
        public byte[] GetConfigurationPacketPayload { get { return m_ConfigurationPacketObj; } }

        public ConfigurationPacket()
        {
            m_ConfigurationPacketObj = new byte[5];
        }
        /// <summary>
        /// Maximum power value in B0 b5:0.
        /// </summary>
        public bool Add_B0_MaximumPower(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 0, 0, 6, iValue);
            return true;
        }
        /// <summary>
        /// Reserved byte B1.
        /// </summary>
        public bool Add_B1_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 1, 0, 8, iValue);
            return true;
        }
        /// <summary>
        /// Prop flag in B2 b7.
        /// </summary>
        public bool Add_B2_Prop(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 7, 1, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B2 b6:4.
        /// </summary>
        public bool Add_B2_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 4, 3, iValue);
            return true;
        }
        /// <summary>
        /// ZERO bit B2 b3.
        /// </summary>
        public bool Add_B2_Zero(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 3, 1, iValue);
            return true;
        }
        /// <summary>
        /// Count (number of optional configuration packets) in B2 b2:0.
        /// </summary>
        public bool Add_B2_Count(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 0, 3, iValue);
            return true;
        }
        /// <summary>
        /// Window size in B3 b7:3.
        /// </summary>
        public bool Add_B3_WindowSize(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 3, 3, 5, iValue);
            return true;
        }
        /// <summary>
        /// Window offset in B3 b2:0.
        /// </summary>
        public bool Add_B3_WindowOffset(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 3, 0, 3, iValue);
            return true;
        }
        /// <summary>
        /// Neg flag in B4 b7.
        /// </summary>
        public bool Add_B4_Neg(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 4, 7, 1, iValue);
            return true;
        }
        /// <summary>
        /// FSK polarity in B4 b6.
        /// </summary>
        public bool Add_B4_Pol(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 4, 6, 1, iValue);
            return true;
        }
        /// <summary>
        /// FSK modulation depth in B4 b5:4.
        /// </summary>
        public bool Add_B4_Depth(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 4, 4, 2, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bits B4 b3:0.
        /// </summary>
        public bool Add_B4_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 4, 0, 4, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_ConfigurationPacketObj = new byte[5];
        }
    }
}
