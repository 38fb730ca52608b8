/*
 * Tests that MsgType values equal the Qi header bytes, that EnumHelper gives each type's duration
 * in milliseconds and its ADT description, and that licence checks follow QIHelper.LicenseInfo.
 * That licence state is static and shared, so each licence test resets it before it starts and
 * again in finally.
 */
using AppFrameWork;
using TeldeVio;
using Xunit;

namespace Tests
{
    public class TeldeVioTests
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
        [InlineData(MsgType.SignalStrength, 0x01, 16.5)]
        [InlineData(MsgType.ControlError, 0x03, 16.5)]
        [InlineData(MsgType.Configuration, 0x51, 38.5)]
        [InlineData(MsgType.ReceivedPower, 0x31, 27.5)]
        [InlineData(MsgType.ExtendedIdentificationPacket, 0x81, 55.0)]
        [InlineData(MsgType.CTLERRPKT_0x41, 0x41, 33.0)]
        [InlineData(MsgType.ADT_4o, 0x47, 33.0)]
        [InlineData(MsgType.Reserved_E8, 0xE8, 132.0)]
        public void APacketTypeHasItsHeaderAndDuration(MsgType type, int header, double durationMs)
        {
            Assert.Equal(header, (int)type);
            // Also callable as an extension method.
            Assert.Equal(durationMs, type.GetMsgLengthfromEnum());
        }

        [Fact]
        public void AdtDescriptionGivesTheDataLengthAtItsFifthCharacter()
        {
            // Index 4 is the description's fifth character.
            Assert.Equal('3', EnumHelper.GetEnumDescription(MsgType.ADT_3o)[4]);
        }

        [Fact]
        public void LicenceComesOnlyFromTheBitsTheControllerReports()
        {
            try
            {
                // Clears whatever state earlier tests left, so the first assertion starts from no
                // licence.
                QIHelper.LicenseInfo.ResetLicense();
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_3_BPP));

                // The licence value is passed as an int bit mask, so one bit grants only that one
                // licence.
                QIHelper.LicenseInfo.UpdateLicense((int)C3_hardwareLicense.QI_V1_3_BPP);
                Assert.True(QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_3_BPP));
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.Quavilor_PPDE_V2_0));

                // Passing zero removes every licence granted before.
                QIHelper.LicenseInfo.UpdateLicense(0);
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_3_BPP));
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
                // A stop year already past gives no licence.
                QIHelper.LicenseInfo.UpdateTemporaryLicense((int)C3_hardwareLicense.Quavilor_V1_1_PPDE, 1, 1, 2001);
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.Quavilor_V1_1_PPDE));

                QIHelper.LicenseInfo.UpdateTemporaryLicense((int)C3_hardwareLicense.Quavilor_V1_1_PPDE, 1, 1, System.DateTime.Now.Year + 1);
                Assert.True(QIHelper.IsLicenseValid(C3_hardwareLicense.Quavilor_V1_1_PPDE));
                // The temporary licence covers only the licence it was given for.
                Assert.False(QIHelper.IsLicenseValid(C3_hardwareLicense.QI_V1_2_4_BPP));
            }
            finally
            {
                QIHelper.LicenseInfo.ResetLicense();
            }
        }
    }
}
