/*
 * Holds shared measurement results and a status text in static fields, so any code in the process
 * reads and writes the same values. The Status setter silently drops new text while
 * DontOverwritestatus is set or a pause is running, and RunTimertoPausestatus starts such a pause.
 * Clearresults resets every value and lifts both locks.
 */
namespace AppFrameWork
{
    public static class StatusWindow
    {
        private static int _signalStrengthValue = 0;
        private static string _status = "";
        private static string _testCurrentstep = "";
        private static bool pausestatusupdate = false;
        public static int MaxSignalStrengthValue = 0;
        public static double MaxSignalStrengthVoltage = 0;
        /// <summary>
        /// While true, assignments to Status are ignored until the flag is reset here or by
        /// Clearresults.
        /// </summary>
        public static bool DontOverwritestatus = false;
        public static int diffTimeMilliseconds = 0;
        public static int signalStrengthValue
        {
            set { _signalStrengthValue = value; }
            get { return _signalStrengthValue; }
        }

        private static double _signalStrengthVoltage = 0;
        public static double SignalStrengthVoltage
        {
            set { _signalStrengthVoltage = value; }
            get { return _signalStrengthVoltage; }
        }

        public static string Status
        {
            set {
                // A blocked assignment is discarded, not queued, so text sent during a lock or
                // pause is lost.
                if (!DontOverwritestatus) {
                    if (!pausestatusupdate)
                        _status = value;
                }
            }
            get { return _status; }
        }

        public static string TestCurrentstep
        {
            set { _testCurrentstep = value; }
            get { return _testCurrentstep; }
        }

        public static int RepingTime = 0;

        public static void Clearresults()
        {
            signalStrengthValue = 0;
            SignalStrengthVoltage = 0.0;
            // Writes the field directly, so the text is cleared even while the status is locked
            // or paused.
            _status = "";
            TestCurrentstep = "";
            MaxSignalStrengthValue = 0;
            MaxSignalStrengthVoltage = 0;
            DontOverwritestatus = false;
            pausestatusupdate = false;
            diffTimeMilliseconds = 0;
            RepingTime = 0;
        }

        /// <summary>
        /// Each call starts its own timer, so after two overlapping calls the first expiry already
        /// lifts the pause.
        /// </summary>
        public static void RunTimertoPausestatus(int ipausetime_mS = 5000)
        {
            pausestatusupdate = true;
            System.Timers.Timer isStatusupdatedelay = new System.Timers.Timer(ipausetime_mS);
            // One-shot: with the default 5000, the pause lifts once, five seconds later.
            isStatusupdatedelay.AutoReset = false;
            // Runs on a timer thread, not on the caller's thread.
            isStatusupdatedelay.Elapsed += (s, args) => pausestatusupdate = false;
            isStatusupdatedelay.Start();
        }
    }
}
