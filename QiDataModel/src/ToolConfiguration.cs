/*
 * Holds the settings of the test tool as plain auto-properties with no logic; numbers default to
 * zero, and strings and the coil array default to null until set.
 */
namespace QiDataModel
{
    /// <summary>
    /// Class containing tool specific configuration.
    /// </summary>
    public class ToolConfiguration
    {        
        /// <summary>
        /// The array can hold more than one coil name and is null until assigned.
        /// </summary>
        public string[] CoilUsed { get; set; }
        public double TargetVoltage { get; set; }
        public double LoadDuringPingPhase { get; set; }
        public double LoadDuringPowerTransferPhase { get; set; }
        public double ASKModulation { get; set; }
        public int ReceivedPowerWindowSize { get; set; }
        public int ReceivedPowerWindowOffset { get; set; }
        public int PowerControlHoldOff { get; set; }
        /// <summary>
        /// Polarity is stored as text, while the depth next to it is an integer.
        /// </summary>
        public string FSKPolarity { get; set; }
        public int FSKDepth { get; set; }
        public int ReceivedPowerReportingResolution { get; set; }
        public double QfValue { get; set; }
        public double PotentialPowerValue { get; set; }
        public double GuaranteedPowerValue { get; set; }
        public double MaximumPowerValue { get; set; }
        public double RPOffsetValue { get; set; }
        public double RePingDelay { get; set; }
    }
}
