namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.3 power-transfer cases; the value is the one the sibling 8.4.3 cases pass.
    /// </summary>
    public static class TestMode_Type
    {
        public const int Power_Transfer_Test = 3;
    }
}
