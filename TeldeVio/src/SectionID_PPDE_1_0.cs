namespace TeldeVio
{
    /// <summary>
    /// Test sections of the PPDE 1.0 test cases.
    /// </summary>
    public enum SectionID_PPDE_1_0
    {
        ANALOG_PING_GUPTA_5V_DEFAULT_RES_1 = 0,
        PartI = 1,
        PingCalibration = 2,
        POM_TEST_HEAT_ENV_TX = 3,
        POW_OVP_PP = 4,
        PPDE_1_0_TX_PREF_FOD = 5,
        SECTION_3 = 6,
        SpecialSection_FOD = 7,
        Test_2 = 8,
        UpTo_HP_4 = 9
    }
}
