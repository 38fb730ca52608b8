namespace TelroTra
{
    /// <summary>
    /// Output channel of the bench power supply; the value is the channel number sent in
    /// "MEAS:...? CH&lt;n&gt;".
    /// </summary>
    public enum RigolChannels
    {
        Channel1 = 1,
    }

    /// <summary>
    /// Power supply models; DP800 takes commands without a channel, DP811 with one.
    /// </summary>
    public enum PowerSupplyType
    {
        RigolDP800,
        RigolDP811,
    }

    /// <summary>
    /// E-load regulation mode: constant current ("MODE CCH") or constant power ("MODE CPH").
    /// </summary>
    public enum EloadModeConfig
    {
        ConstantCurrent,
        ConstantPower,
    }

    /// <summary>
    /// ThermoMux (TC-08) thermocouple channels; the value is the device channel number.
    /// </summary>
    public enum ThermoMuxChannel
    {
        ThermoMuxChannel1 = 1,
        ThermoMuxChannel2 = 2,
    }
}
