using System;

namespace TelroTra.Utils
{
    /// <summary>
    /// Static events let any component publish display updates without holding a reference to the
    /// subscribers.
    /// </summary>
    public class DisplayMessage
    {
        public static event EventHandler EloadDataChanged;
        /// <summary>
        /// Event 
        /// </summary>
        public static event EventHandler BaseBoardData;

        public static event EventHandler BaseBoardStreamerData;

        public static void OnDataChanged(object obj)
        {
            // The delegate is copied first, but the invoke below uses the field again. An
            // unsubscribe between the check and the call can therefore still see null.
            var raiseEvent = EloadDataChanged;
            // event will be null if there are no subscribers
            if (raiseEvent != null)
            {
                // Invoke the event to notify any subscribers that
                // the event has happened.
                EloadDataChanged(obj, EventArgs.Empty);
            }
        }

        public static void OnBaseBoardDataChanged(object obj)
        {
            var raiseEvent = BaseBoardData;
            // event will be null if there are no subscribers
            if (raiseEvent != null)
            {
                // Invoke the event to notify any subscribers that
                // the event has happened.
                BaseBoardData(obj, EventArgs.Empty);
            }
        }

        public static void OnBaseBoardStreamerDataChanged(object obj)
        {
            var raiseEvent = BaseBoardStreamerData;
            // event will be null if there are no subscribers
            if (raiseEvent != null)
            {
                // Invoke the event to notify any subscribers that
                // the event has happened.
                BaseBoardStreamerData(obj, EventArgs.Empty);
            }
        }
    } //DisplayMessage
}
