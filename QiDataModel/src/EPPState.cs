namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.24 cases; the value is the one the sibling
    /// 8.4.24 cases pass.
    /// </summary>
    public enum EPPState
    {
        PowerTransfer = 52,
    }
}
