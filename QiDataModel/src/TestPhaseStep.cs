namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.1.2 ping cases; the value is the one the sibling 8.1.2 cases pass.
    /// </summary>
    public enum TestPhaseStep
    {
        COMM_START = 2,
    }
}
