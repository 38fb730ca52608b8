namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.2.2 configuration cases; the value is the one the sibling 8.2.2 cases pass.
    /// </summary>
    public enum ForeignObjType
    {
        Calibration = 2,
    }
}
