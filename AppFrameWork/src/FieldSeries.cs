namespace AppFrameWork
{
    /// <summary>
    /// Series of the real-time data the QI helpers read by number. Both name the rectified
    /// voltage input, channel 2 of the controller's ADC data (MeasurementChannels.Rectified_Voltage_UP),
    /// which the helpers also read by the literal 2.
    /// </summary>
    public enum FieldSeries
    {
        Analog2 = 2,
    }
}
