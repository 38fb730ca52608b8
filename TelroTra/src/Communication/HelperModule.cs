using AppFrameWork;
using System;
using System.Threading;

namespace TelroTra
{
    /// <summary>
    /// Small helpers of the instrument classes.
    /// </summary>
    public static class HelperModule
    {
        public static void Sleep(int milliseconds)
        {
            if (milliseconds > 0)
                Thread.Sleep(milliseconds);
        }

        /// <summary>Writes the message and the exception to the debug log.</summary>
        public static void Debug(string message, Exception ex)
        {
            if (FWAppObj.FWHost != null)
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, message + ex);
        }
    }
}
