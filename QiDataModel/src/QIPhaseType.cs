namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.3 power-transfer cases; the value is the one the sibling 8.4.3 cases pass.
    /// </summary>
    public enum QIPhaseType
    {
        PowerTransfer = 3,
    }
}
