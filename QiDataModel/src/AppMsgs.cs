namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase by the 5.4.1 Test_23 cases; the value is the one the sibling
    /// Test_23a to 23c and 23f pass.
    /// </summary>
    public enum AppMsgs
    {
        Load_Response = 27,
    }
}
