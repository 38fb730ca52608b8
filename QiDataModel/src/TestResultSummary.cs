namespace QiDataModel
{
    /// <summary>
    /// Sub-sample value passed to Start_Service; 95 is Start_Service's default that the sibling cases pass.
    /// </summary>
    public enum TestResultSummary
    {
        MSGS_NOT_RECEIVED_BSUT_LESS_0 = 95,
    }
}
