namespace QiDataModel
{
    /// <summary>
    /// Stop timer passed to StartTestCase_V_1_3 by the 8.4.44 cases: the seconds each name carries (the
    /// sibling EPT_001 passes 5 with the same 60 s wait).
    /// </summary>
    public enum RETime
    {
        s5d = 5,
        s630 = 630,
    }
}
