namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.31 cases; the value is the one the
    /// sibling 8.4.31 case passes.
    /// </summary>
    public enum ProtocolDefaultCMD
    {
        CMD_TYPE_GPP = 31,
    }
}
