using System;

namespace AppFrameWork
{
    /// <summary>
    /// Exception raised by the framework and its modules for their own faults.
    /// </summary>
    public class AppFrameworkException : Exception
    {
        public AppFrameworkException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An error handed to Host.HandleError: its text, its severity and the module it came from.
    /// </summary>
    public class ErrorHandler
    {
        public string ErrorString { get; set; }
        public ErrorLevel ErrorLevel { get; set; }
        public string SourceModule { get; set; }

        public ErrorHandler(string errorString, ErrorLevel errorLevel, string sourceModule = "")
        {
            ErrorString = errorString;
            ErrorLevel = errorLevel;
            SourceModule = sourceModule;
        }
    }

    /// <summary>
    /// A status line passed to the UpdateStatus delegate, with the progress value that goes with it.
    /// </summary>
    public class StatusObject
    {
        public string StatusMsg { get; set; }
        public int Progress { get; set; }

        public StatusObject(string statusMsg, int progress)
        {
            StatusMsg = statusMsg;
            Progress = progress;
        }
    }
}
