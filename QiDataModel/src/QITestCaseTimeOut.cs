namespace QiDataModel
{
    /// <summary>
    /// Sub-sample value passed to Start_Service; 95 is Start_Service's default that the sibling cases pass.
    /// </summary>
    public static class QITestCaseTimeOut
    {
        public const int global = 95;
    }
}
