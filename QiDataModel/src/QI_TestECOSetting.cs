namespace QiDataModel
{
    /// <summary>
    /// Wait argument of GetExpectedQIphase in the 5.4.5 to 5.4.7 user-interface cases; the values
    /// are the ones the sibling cases TD_5_4_5_Test_27 and TD_5_4_6_Test_28 pass in that place.
    /// </summary>
    public enum QI_TestECOSetting
    {
        Wait_NoWaitPending = 0,
        Wait_5Seconds = 5,
    }
}
