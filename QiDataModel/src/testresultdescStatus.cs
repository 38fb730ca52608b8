namespace QiDataModel
{
    /// <summary>
    /// Capture index given to UpdateTestDesc with a description: the sibling cases give "Testcase is
    /// skipped" 1 and "Could not capture complete messages" -1.
    /// </summary>
    public enum testresultdescStatus
    {
        TESTCASE_DESC_ERROR = -1,
        TESTCASE_DESC_INFO = 1,
    }
}
