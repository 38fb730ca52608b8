namespace QiDataModel
{
    /// <summary>
    /// Sub-test ids passed to StartTestCase by the 5.4.1 Test_23 cases: case n is n, as 23a to 23c
    /// pass 1 to 3 and 23f passes 6.
    /// </summary>
    public enum SubtestCases
    {
        Sub_Case4 = 4,
        Sub_Case5 = 5,
    }
}
