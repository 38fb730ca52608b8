namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.5 power-transfer cases; the value is the one the sibling 8.4 cases pass.
    /// </summary>
    public enum QiCaseID
    {
        ILC_1 = 51,
    }
}
