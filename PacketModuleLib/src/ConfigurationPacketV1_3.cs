using System;

namespace PacketModuleLib
{
    /// <summary>
    /// Configuration packet (header 0x51) of Qi v1.3: B0 b7:6 '00', b5:0 reference power; B1
    /// reserved; B2 b7 ZERO, b6 AI, b5 reserved, b4 OB, b3 ZERO, b2:0 Count; B3 b7:3 window size,
    /// b2:0 window offset; B4 b7 Neg, b6 Pol, b5:4 Depth, b3:1 buffer size, b0 Dup.
    /// </summary>
    public class ConfigurationPacketV1_3
    {
        private byte[] m_ConfigurationPacketObj;
        public byte[] GetConfigurationPacketPayload { get { return m_ConfigurationPacketObj; } }

        public ConfigurationPacketV1_3()
        {
            m_ConfigurationPacketObj = new byte[5];
        }
        /// <summary>
        /// The two bits B0 b7:6 ('00' in the specification).
        /// </summary>
        public bool Add_B0_00(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 0, 6, 2, iValue);
            return true;
        }
        /// <summary>
        /// Reference power in B0 b5:0.
        /// </summary>
        public bool Add_B0_Reference(UInt32 iValue)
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
        /// ZERO bit B2 b7.
        /// </summary>
        public bool Add_B2_Zero_bit7(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 7, 1, iValue);
            return true;
        }
        /// <summary>
        /// AI (authentication initiator) flag in B2 b6.
        /// </summary>
        public bool Add_B2_AI(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 6, 1, iValue);
            return true;
        }
        /// <summary>
        /// Reserved bit B2 b5.
        /// </summary>
        public bool Add_B2_Reserved(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 5, 1, iValue);
            return true;
        }
        /// <summary>
        /// OB (out-of-band) flag in B2 b4.
        /// </summary>
        public bool Add_B2_OB(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 2, 4, 1, iValue);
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
        /// Count in B2 b2:0.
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
        /// Buffer size in B4 b3:1.
        /// </summary>
        public bool Add_B4_BufferSize(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 4, 1, 3, iValue);
            return true;
        }
        /// <summary>
        /// Dup flag in B4 b0.
        /// </summary>
        public bool Add_B4_Dup(UInt32 iValue)
        {
            PayloadBits.Set(m_ConfigurationPacketObj, 4, 0, 1, iValue);
            return true;
        }
        public void ClearPayloadData()
        {
            m_ConfigurationPacketObj = new byte[5];
        }
    }
}
