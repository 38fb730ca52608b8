namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.33 timing cases; the value is the one the sibling 8.4 cases pass.
    /// </summary>
    public static class QI_UI_Options
    {
        public const int LPP = 3;
    }
}
