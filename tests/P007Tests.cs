using AppFrameWork;
using TeldeVio;
using Xunit;

namespace Tests
{
    public class P007Tests
    {
        [Fact]
        public void QiPacketsCarryTheirHeaderByteAndDuration()
        {
            Assert.Equal(0x03, (byte)MsgType.ControlError);
            Assert.Equal(16.5, EnumHelper.GetMsgLengthfromEnum(MsgType.ControlError));
            Assert.Equal(0x71, (byte)MsgType.Identification);
            Assert.Equal(49.5, EnumHelper.GetMsgLengthfromEnum(MsgType.Identification));
        }

        [Theory]
        [InlineData(MsgType.SIGSTRENGTH, 0x01, 16.5)]
        [InlineData(MsgType.Control_Error, 0x03, 16.5)]
        [InlineData(MsgType.CONFIG_PACKET, 0x51, 38.5)]
        [InlineData(MsgType.RP, 0x31, 27.5)]
        [InlineData(MsgType.XID, 0x81, 55.0)]
        [InlineData(MsgType.CTLERRPKT_0x41, 0x41, 33.0)]
        [InlineData(MsgType.ADT_4O, 0x47, 33.0)]
        [InlineData(MsgType.Reserved_E8, 0xE8, 132.0)]
        public void SpellingsOfAPacketShareItsHeaderAndDuration(MsgType type, int header, double durationMs)
        {
            Assert.Equal(header, (int)type);
            Assert.Equal(durationMs, type.GetMsgLengthfromEnum());
        }

        [Fact]
        public void AdtDescriptionGivesTheDataLengthAtItsFifthCharacter()
        {
            Assert.Equal('3', EnumHelper.GetEnumDescription(MsgType.ADT_37)[4]);
        }

        [Fact]
        public void LicenceComesOnlyFromTheBitsTheControllerReports()
        {
            try
            {
                QIHelper.LicenseInfo.ResetLicense();
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.PTC_1_3));

                QIHelper.LicenseInfo.UpdateLicense((int)C3_hardwareLicense.PTC_1_3);
                Assert.True(QIHelper.IsLicenseValid(C3_hardwareLicense.PTC_1_3));
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.PPDE_2_0));

                QIHelper.LicenseInfo.UpdateLicense(0);
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.PTC_1_3));
            }
            finally
            {
                QIHelper.LicenseInfo.ResetLicense();
            }
        }

        [Fact]
        public void TemporaryLicenceHoldsOnlyUntilItsStopDate()
        {
            try
            {
                QIHelper.LicenseInfo.ResetLicense();
                QIHelper.LicenseInfo.UpdateTemporaryLicense((int)C3_hardwareLicense.PPDE_1_1, 1, 1, 2001);
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.PPDE_1_1));

                QIHelper.LicenseInfo.UpdateTemporaryLicense((int)C3_hardwareLicense.PPDE_1_1, 1, 1, System.DateTime.Now.Year + 1);
                Assert.True(QIHelper.IsLicenseValid(C3_hardwareLicense.PPDE_1_1));
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.PTC_1_2_4));
            }
            finally
            {
                QIHelper.LicenseInfo.ResetLicense();
            }
        }
    }
}
