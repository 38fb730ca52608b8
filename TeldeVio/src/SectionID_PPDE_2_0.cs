namespace TeldeVio
{
    /// <summary>
    /// Test sections of the PPDE 2.0 test cases.
    /// </summary>
    public enum SectionID_PPDE_2_0
    {
        NONE = 0,
        _1 = 1,
        e_EPP_REQ_AUTH = 2,
        ED = 3,
        FSK_Response_Control_10_1 = 4,
        ND = 5,
        PP_SET_0 = 6,
        PWRCHK_TD107_Activate_TX_Power_Control_without_Success = 7,
        Section_0 = 8,
        SS = 9,
        TD_10_2 = 10
    }
}
