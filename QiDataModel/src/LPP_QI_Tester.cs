namespace QiDataModel
{
    /// <summary>
    /// Tester-side test numbers passed to StartTestCase_V_1_3 by the 8.2.x configuration cases:
    /// the number of sub-clause 8.2.x, as the sibling 8.2.2 and 8.2.6 cases pass it.
    /// </summary>
    public static class LPP_QI_Tester
    {
        public enum TesterTestCasesV_1_3
        {
            TD_8_2_3 = 3,
            TD_8_2_4 = 4,
            TD_8_2_5 = 5,
        }
    }
}
