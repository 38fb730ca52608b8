/*
 * Packs a 24-bit value and a 16-bit value into a five-byte big-endian payload, each written by its
 * own setter.
 */
namespace PacketModuleLib
{
    public class WirelessPowerIDPackets
    {
        private byte[] m_WirelessPoweIDrPacketObj;
        public byte[] GetWPIDPayload { get { return m_WirelessPoweIDrPacketObj; } }

        public WirelessPowerIDPackets()
        {
            m_WirelessPoweIDrPacketObj = new byte[5];
        }
        public bool Add_B0_B2_WPID(uint iByte_0_2)
        {
            // The most significant byte goes first and bits above 24 are dropped, so 0x12345678
            // gives 0x34, 0x56, 0x78.
            uint Tmp_B0 = (iByte_0_2 >> 16) & 0xFF;
            uint Tmp_B1 = (iByte_0_2 >> 8) & 0xFF;
            uint Tmp_B2 = (iByte_0_2 >> 0) & 0xFF;
            m_WirelessPoweIDrPacketObj[0] = (byte)Tmp_B0;
            m_WirelessPoweIDrPacketObj[1] = (byte)Tmp_B1;
            m_WirelessPoweIDrPacketObj[2] = (byte)Tmp_B2;

            return true;
        }
        public bool Add_B3_B4_CRC(uint iByte_3_4)
        {
            // Only the low 16 bits are kept, high byte first: 0xABCD gives 0xAB, 0xCD.
            uint Tmp_B3 = (iByte_3_4 >> 8) & 0xFF;
            uint Tmp_B4 = (iByte_3_4 >> 0) & 0xFF;
            m_WirelessPoweIDrPacketObj[3] = (byte)Tmp_B3;
            m_WirelessPoweIDrPacketObj[4] = (byte)Tmp_B4;
            return true;
        }
        public void ClearPayloadData()
        {
            // Allocates a fresh zeroed array, so arrays obtained earlier from GetWPIDPayload keep
            // their old bytes.
            m_WirelessPoweIDrPacketObj = new byte[5];
        }
    }
}
