namespace QiDataModel
{
    /// <summary>
    /// Recorded-data channel of the rectified voltage: 2, the RectifiedVoltageChannel of
    /// TD_5_4_1_Guaranteed_power (channel 3 is the rectified current).
    /// </summary>
    public enum QIWaveType
    {
        Rectifiedvoltage = 2,
    }
}
