/*
 * Numbers the v1.3 controller message headers 0 to 18 with no gaps, so a header read as a number
 * selects its member by a plain cast.
 */
namespace TeldeVio
{
    /// <summary>
    /// Controller message headers of the Qi v1.3 firmware.
    /// </summary>
    public enum MsgHeaderEnum_V_1_3
    {
        ACKI2cGuardTime = 0,
        AdSWJumpToBootloader = 1,
        Authentication = 2,
        DataTransmissionInit = 3,
        EndDataReport = 4,
        EndPowerTranfer = 5,
        FodLogInfo = 6,
        IinOtpInfo = 7,
        LedswtchCCattr = 8,
        LIDStateQuery = 9,
        ModemClkFreqOffsetPctOffset = 10,
        Pingingstart = 11,
        ReqTARange = 12,
        RTCRamgultCalCHRG = 13,
        SearchphaseOpFreq = 14,
        SupplyorgMsgError = 15,
        SupplyormgSrtTime = 16,
        TXConfig = 17,
        VcrcEn = 18
    }
}
