/*
 * Checks how the packet builders pack field values into payload bits, tracing each expected byte
 * from the values set.
 */
using PacketModuleLib;
using Xunit;

namespace Tests
{
    public class PacketBuilderTests
    {
        [Fact]
        public void ConfigurationPacketPlacesEachFieldInItsBits()
        {
            var cfg = new ConfigurationPacket();
            cfg.Add_B0_MaximumPower(10);
            cfg.Add_B2_Prop(1);
            cfg.Add_B2_Count(2);
            cfg.Add_B3_WindowSize(8);
            cfg.Add_B3_WindowOffset(3);
            cfg.Add_B4_Pol(1);
            cfg.Add_B4_Depth(3);
            // Byte 2: Prop at bit 7 plus Count 2 gives 0x82. Byte 3: window size 8 shifted by 3
            // (0x40) plus offset 3 gives 0x43. Byte 4: Pol as 0x40 plus depth 3 as 0x30 gives
            // 0x70.
            Assert.Equal(new byte[] { 0x0A, 0x00, 0x82, 0x43, 0x70 }, cfg.GetConfigurationPacketPayload);
        }

        [Fact]
        public void FieldValuesAreCutToTheirWidthAndLeaveNeighbouringBits()
        {
            var id = new IdentificationPacket();
            id.Add_B0_MajorVersion_ID(0x1);
            id.Add_B0_MinorVersion_ID(0x13);          // only 3 fits into b3:0
            id.Add_B1_B2_ManufactureCode_ID(0x010E);
            id.Add_B3_Bit7_Ext_ID(1);
            id.Add_B3_to_B6_BasicDeviceIdentifier_ID(0xFFFFFFFF); // 31 bits, Ext stays
            // Major 1 fills the high nibble and 0x13 keeps 3, giving 0x13. 0xFFFFFFFF is cut to 31
            // bits, so byte 3 is 0xFF only because Ext already set bit 7.
            Assert.Equal(new byte[] { 0x13, 0x01, 0x0E, 0xFF, 0xFF, 0xFF, 0xFF }, id.GetIdentificationPayload);

            var srq = new SpecificRequestV1_3();
            srq.Add_B0_Request(0x07);
            srq.Add_B1_FFSKParam_Ncycles(2);
            srq.Add_B1_FSKParam_Pol(1);
            srq.Add_B1_Depth(1);
            // 0x15 is the sum 0x10 + 0x04 + 0x01 of the three byte-1 fields.
            Assert.Equal(new byte[] { 0x07, 0x15 }, srq.GetSpecificRequestPacketPayload);

            var adt = new AuxiliaryDataTransport();
            adt.Add_Datalist(0x0102, 3);
            // 0x0102 written over 3 bytes, high byte first, with a leading zero.
            Assert.Equal(new byte[] { 0x00, 0x01, 0x02 }, adt.GetAuxiliaryDataTransportPayload);
        }
    }
}
