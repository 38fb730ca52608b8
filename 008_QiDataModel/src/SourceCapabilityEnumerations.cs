namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.1.1 ping cases; the value is the one the
    /// sibling 8.1.1 cases pass.
    /// </summary>
    public static class SourceCapabilityEnumerations
    {
        public enum CapabilityTypes
        {
            Pwr_200mw_5w = 1,
        }
    }
}
