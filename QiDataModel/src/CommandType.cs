namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 10.1.12 case: the sibling 10.1.x cases pass
    /// their own number (10.1.1 passes 1, 10.1.10 to 10.1.14 pass 10 to 14).
    /// </summary>
    public enum CommandType
    {
        CMD_ANALOGIC_PING = 12,
    }
}
