using System;

namespace AppFrameWork
{
    /// <summary>
    /// Enumeration specifying the data type cast.
    /// </summary>
    public enum AgilentDataType
    {
        /// <summary>
        /// Enumerated data type not reconaized
        /// </summary>
        DATA_UNKNOWN = 0,
        /// <summary>
        /// Values 1 to 6 match AgilentBufferType by number, so renumbering either enum breaks that
        /// pairing.
        /// </summary>
        DATA_NORMAL = 1,
        DATA_MAX = 2,
        DATA_MIN = 3,
        DATA_TIME = 4,
        DATA_COUNTS = 5,
        DATA_LOGIC = 6
    }

    /// <summary>
    /// Internal datafile Buffer type
    /// </summary>
    internal enum AgilentBufferType
    {
        /// <summary>
        /// Enumerated buffer type not reconaized
        /// </summary>
        UnKnown = 0,
        /// <summary>
        /// Numbered in step with AgilentDataType.
        /// </summary>
        Normal_32_Bit = 1,
        Maximum_Float_Data = 2,
        Minimum_Float_Data = 3,
        Time_Float_Data = 4,
        Counts_32_Bit_Float_Data = 5,
        Digital_UnSigned_8_Bit = 6,
    }

    /// <summary>
    /// Datafile waveform type enumeration
    /// </summary>
    public enum AgilentWavefromType
    {
        /// <summary>
        /// Enumerated waveform type not reconaized
        /// </summary>
        UNKNOWN = 0,
        /// <summary>
        /// Zero is UNKNOWN here and in the other Agilent enums, so an unset field reads as unknown.
        /// </summary>
        NORMAL = 1,
        PEAK_DETECT = 2,
        AVERAGE = 3,
        HORZ_HISTOGRAM = 4,
        VERT_HISTOGRAM = 5,
        LOGIC = 6
    }
    /// <summary>
    /// Units of Waveform Horizontal time base and Scale
    /// </summary>
    public enum AgilentWfmUnits
    {
        /// <summary>
        /// Zero means the unit was not recognised.
        /// </summary>
        UNKNOWN = 0,
        VOLT = 1,
        SECOND = 2,
        CONSTANT = 3,
        AMP = 4,
        DECIBEL = 5
    }
}
