namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.3.9 negotiation cases; the value is the one the sibling 8.3.9 cases pass.
    /// </summary>
    public enum SectionTimeouts
    {
        CFG_Window = 9,
    }
}
