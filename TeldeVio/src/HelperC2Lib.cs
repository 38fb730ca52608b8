using System;

namespace TeldeVio
{
    /// <summary>
    /// Small helpers of the controller library.
    /// </summary>
    public static class HelperC2Lib
    {
        /// <summary>
        /// The computer's clock time of day with milliseconds, for debug-log lines.
        /// </summary>
        public static string GetTime_CPU()
        {
            return DateTime.Now.ToString("HH:mm:ss.fff");
        }
    }
}
