namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase_V_1_3 by the 8.4.5 cases; the value is the one the sibling
    /// 8.4.5 cases pass (and the name carries).
    /// </summary>
    public enum csCompliance
    {
        PTx51_10W_LOC_Freq = 51,
    }
}
