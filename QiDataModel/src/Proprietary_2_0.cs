namespace QiDataModel
{
    /// <summary>
    /// Selector byte of the PPDE 2.0 proprietary requests; the values are the ones the sibling
    /// TD_10_8_Error_Check_TX_FOD_TC1 selects (Request_PP_TX 0x28 0x0C, Request_PP_ID 0x28 0x01,
    /// Request_PP_SET 0x28 0x06).
    /// </summary>
    public enum Proprietary_2_0
    {
        Request_PP_ID = 0x01,
        Request_PP_SET = 0x06,
        Request_PP_TX = 0x0C,
    }
}
