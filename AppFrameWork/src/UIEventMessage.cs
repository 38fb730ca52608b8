/*
 * Defines the JSON envelope that UICommClient sends to the UI, together with its payload types.
 * UIEventMessage holds one slot per payload kind; the sender fills only the slot that matches
 * MessageType and leaves the rest null or false.
 */
namespace AppFrameWork
{
    /// <summary>
    /// Under default Newtonsoft settings this enum is written as its integer, so reordering its
    /// members changes what the receiver decodes.
    /// </summary>
    public enum UiMessageType
    {
        C2ConnectivityChange,
        C2TestCaseResultCreated,
        C2StatusLog,
        C2TestRunSummaryLog,
        C2ToastNotification
    }

    public class LogItem
    {
        public string ImageSource { get; set; }
        public LogType LogType { get; set; }
        public string Message { get; set; }
        public string TimeStamp { get; set; }
        public int WaitTimeSeconds { get; set; }
    }

    public class ToastNotification
    {
        public ToastNotificationType Type;
        public string NotificationMessage;
    }

    public class TestCaseInfo
    {
        public string TestCaseID;
        public QIAppMode TestCaseMoi;
        /// <summary>
        /// A new TestCaseInfo reports NOT_EXECUTED until a status is assigned.
        /// </summary>
        public TestResult TestStatus = TestResult.NOT_EXECUTED;
    }

    public class UIEventMessage
    {
        public bool ConnectionStatus { get; set; } = false;
        public bool ExecutionStatus { get; set; } = false;
        public ToastNotification ToastNotification { get; set; } = null;
        public UiMessageType MessageType { get; set; }
        public LogItem StatusLogMessage { get; set; } = null;
        public TestCaseInfo TestCaseInfo { get; set; } = null;
        public TestRunCompletedInfo RunSummary { get; set; } = null;
    }
}
