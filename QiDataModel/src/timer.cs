namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.2.8 cases; the value is the one the sibling
    /// 8.2.8 cases pass.
    /// </summary>
    public enum timer
    {
        No_Timeout = 8,
    }
}
