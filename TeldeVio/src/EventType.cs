namespace TeldeVio
{
    /// <summary>
    /// Events of a test execution (TestExecutionStatus).
    /// </summary>
    public enum EventType
    {
        TEST_ABORT = 0
    }
}
