namespace TeldeVio
{
    /// <summary>
    /// Byte of the payload a decoded field sits in (QIMsgElement.ByteIndex).
    /// </summary>
    public enum ByteInd
    {
        UNKNOWN = -1,
        BYTE_0 = 0,
        Byte1 = 1,
    }

    /// <summary>
    /// Header bytes of auxiliary data transport packets (ADT/e and ADT/o with N data bytes are
    /// 0xN6 and 0xN7).
    /// </summary>
    public static class Control
    {
        public const byte ADT_3o = (byte)MsgType.ADT_3o;
        public const byte ADT_4e = (byte)MsgType.ADT_4e;
    }

    /// <summary>
    /// Qi End Power Transfer reason codes (payload of the EPT packet).
    /// </summary>
    public enum ControlError
    {
        Charge_complete = 0x01,
        Internal_fault = 0x02,
        Power_rectified_voltage_incorrect = 0x04
    }

    /// <summary>
    /// Measured values by real-time channel number.
    /// </summary>
    public enum ValueTypes
    {
        Channel_voltage_V = (int)AppFrameWork.MeasurementChannels.Rectified_Voltage_UP
    }

    /// <summary>
    /// Timers of the tester's test sequence.
    /// </summary>
    public enum Timer
    {
        T_In_test
    }

    /// <summary>
    /// Probe channels that have a voltage multiplication factor.
    /// </summary>
    public enum ProbingChannels
    {
        CH1_I_IN,
        Coil_I_Current_Plus,
        Coil_V_Voltage_Plus,
        Coil_V_Voltage_Minus,
        Rect_V_Voltage_Plus,
        Rect_A_Current_Minus
    }
}
