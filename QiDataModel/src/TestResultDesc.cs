namespace QiDataModel
{
    /// <summary>
    /// Capture index given to UpdateTestDesc with a description: the sibling cases give "Testcase is
    /// skipped" 1 and "Could not capture complete messages" -1.
    /// </summary>
    public enum TestResultDesc
    {
        DescNone = -1,
        Desc1 = 1,
    }
}
