using TeldeVio;
using System;
using System.Collections.Concurrent;

namespace TelroTra
{
    /// <summary>
    /// This class is to maintain Execution status of FW Command. 
    /// </summary>
    public class FwConfigStatus
    {
        /// <summary>
        /// This flag indicates if all the messages in the message group are transmitted or not.
        /// </summary>
        public bool IsExecutionCompleted = false;

        /// <summary>
        /// indicates how many messages have been completed
        /// </summary>
        public UInt32 ExecutedpckCount = 0;

        /// <summary>
        /// Constructor. Initialize the data members
        /// </summary>
        public FwConfigStatus()
        {
            // Both fields are already set by their initializers, so these assignments only restate
            // the starting state of no messages sent and execution not finished.
            this.IsExecutionCompleted = false;
            this.ExecutedpckCount = 0;
        }
    }
}
