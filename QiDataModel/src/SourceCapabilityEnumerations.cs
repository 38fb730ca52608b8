namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.1.1 ping cases; the value is the one the
    /// sibling 8.1.1 cases pass. SourceCapabilityLevel5 is the id of 8.1.6 RST_002: the built
    /// 8.1.6 cases RST_001, RST_004 and RST_005 pass 6, 9 and 10.
    /// </summary>
    public static class SourceCapabilityEnumerations
    {
        public enum CapabilityTypes
        {
            Pwr_200mw_5w = 1,
            SourceCapabilityLevel5 = 7,
        }
    }
}
