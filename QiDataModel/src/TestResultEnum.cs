namespace QiDataModel
{
    /// <summary>
    /// Sub-result number given to QITestResult: the sibling 10.2.3 and 10.2.4 cases give the same
    /// result ("Verify FOD data packets") 1.
    /// </summary>
    public static class TestResultEnum
    {
        public const int Detail = 1;
    }
}
