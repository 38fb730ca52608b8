/*
 * Checks that the WPID payload keeps only the low bits of both values, high byte first.
 */
using PacketModuleLib;
using Xunit;

namespace Tests
{
    public class PacketModuleLibTests
    {
        [Fact]
        public void WpidPayloadKeepsLow24BitsOfIdAndLow16BitsOfCrcHighByteFirst()
        {
            var wpid = new WirelessPowerIDPackets();
            wpid.Add_B0_B2_WPID(0xAB123456);
            wpid.Add_B3_B4_CRC(0x12BEEF);
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0xBE, 0xEF }, wpid.GetWPIDPayload);
        }
    }
}
