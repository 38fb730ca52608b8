namespace QiDataModel
{
    /// <summary>
    /// Test ids passed to StartTestCase by the 5.4.3.3 FOD cases; the value is the one the sibling
    /// 5.4.3.3 cases pass.
    /// </summary>
    public enum ReportTypeEnum
    {
        TD_5_4_3_3_FOD_before_power_transfer = 31,
    }
}
