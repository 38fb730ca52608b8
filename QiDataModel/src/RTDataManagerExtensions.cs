using AppFrameWork;

namespace QiDataModel
{
    /// <summary>
    /// Short forms of GRLRTDataManager reads used by the QI helpers.
    /// </summary>
    public static class RTDataManagerExtensions
    {
        /// <summary>
        /// The value of a channel at one time (no averaging window).
        /// </summary>
        public static double GetAverageValue(this GRLRTDataManager manager, int channelNumber, double timeInSeconds)
        {
            return manager.GetValueAtTime(channelNumber, timeInSeconds);
        }

        /// <summary>
        /// The crossover on a falling edge: the time the signal drops through the level after
        /// startTime (power removed); by default the 0.2 V level and 1 % lower limit the callers
        /// pass elsewhere.
        /// </summary>
        public static double GetpeaktoPeakCrossoverTime(this GRLRTDataManager manager, int channel, double startTime, double crossOverVoltage = 0.2, int lowerLimitPerc = 1)
        {
            return manager.GetpeaktoPeakCrossoverTime(channel, startTime, crossOverVoltage, lowerLimitPerc, false);
        }
    }
}
