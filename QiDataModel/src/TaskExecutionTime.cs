namespace QiDataModel
{
    /// <summary>
    /// First wait passed to waitforvalidMsgs_8_4_44Testcases: the value every sibling 8.4.44 case passes.
    /// </summary>
    public enum TaskExecutionTime
    {
        TD_8444_ExecutionTime = 10,
    }
}
