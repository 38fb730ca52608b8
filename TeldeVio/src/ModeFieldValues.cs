namespace TeldeVio
{
    /// <summary>
    /// Values of a packet's mode field (e.g. the Received Power packet mode, Mode_0 = 0); NONE means no
    /// mode is set.
    /// </summary>
    public enum ModeFieldValues
    {
        NONE = -1,
        _0 = 0,
        AfterCalIdentandConfig = 3,
        AfterNegotiation = 5,
        Auto = 6,
        bModeType = 7,
        BPP = 8,
        ContinuousMode = 9,
        Contract = 10,
        DATA = 11,
        eUpTo15Watts = 12,
        FOD_ENABLED = 13,
        FOPMode3 = 14,
        Forward = 15,
        FullPower = 16,
        LoopingNonSync = 17,
        Mode_1 = 1,
        Mode_2 = 2,
        Mode_4 = 4,
        MODE_BASIC = 18,
        MODE_PING = 19,
        NonNegotiated = 20,
        Normal = 21,
        NotApplicable = 22,
        Output_Voltage = 23,
        positivemode = 24,
        Power_transfer_and_not_unspecified = 25,
        PTx_QiV1_3 = 26,
        QI_Mode = 27,
        ReCalAfterPowerTransfer = 28,
        ReceiveData = 29,
        RESPONSE_MODE = 30,
        REV_CURRENT_MODE = 31,
        Static = 32,
        UnknownMode = 33,
    }
}
