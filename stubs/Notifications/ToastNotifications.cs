// Stand-in for the toast part of Microsoft.Toolkit.Uwp.Notifications, which needs the Windows SDK
// contracts. Only the members the program calls. A toast is not shown on a desktop: its text is
// written to the console and the trace log, and it is kept in the history until
// ToastNotificationManagerCompat.History.Clear().
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastDuration
    {
        Short,
        Long,
    }

    public enum ToastScenario
    {
        Default,
        Reminder,
        Alarm,
        IncomingCall,
    }

    /// <summary>A toast as it is handed to the customize callback of ToastContentBuilder.Show.</summary>
    public class ToastNotification
    {
        public ToastNotification(string text, IDictionary<string, string> arguments)
        {
            Text = text;
            Arguments = arguments;
        }

        public string Text { get; }
        public IDictionary<string, string> Arguments { get; }
        public DateTimeOffset? ExpirationTime { get; set; }
    }

    public delegate void CustomizeToast(ToastNotification toast);

    public class ToastContentBuilder
    {
        private readonly List<string> texts = new List<string>();
        private readonly Dictionary<string, string> arguments = new Dictionary<string, string>();

        public ToastDuration Duration { get; private set; } = ToastDuration.Short;
        public ToastScenario Scenario { get; private set; } = ToastScenario.Default;

        public ToastContentBuilder AddArgument(string key, string value)
        {
            arguments[key] = value;
            return this;
        }

        public ToastContentBuilder AddArgument(string key, int value)
        {
            return AddArgument(key, value.ToString());
        }

        public ToastContentBuilder SetToastDuration(ToastDuration duration)
        {
            Duration = duration;
            return this;
        }

        public ToastContentBuilder SetToastScenario(ToastScenario scenario)
        {
            Scenario = scenario;
            return this;
        }

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        /// <summary>Writes the toast text to the console and the trace log.</summary>
        public void Show(CustomizeToast customize)
        {
            var toast = new ToastNotification(string.Join(" | ", texts), new Dictionary<string, string>(arguments));
            customize?.Invoke(toast);
            ToastNotificationManagerCompat.History.Add(toast);
            string line = "[toast] " + toast.Text + (toast.ExpirationTime.HasValue ? " (expires " + toast.ExpirationTime.Value.ToString("HH:mm:ss") + ")" : "");
            Console.WriteLine(line);
            Trace.WriteLine(line);
        }
    }

    public class ToastNotificationHistoryCompat
    {
        private readonly List<ToastNotification> shown = new List<ToastNotification>();

        internal void Add(ToastNotification toast)
        {
            lock (shown) shown.Add(toast);
        }

        public void Clear()
        {
            lock (shown) shown.Clear();
        }
    }

    public static class ToastNotificationManagerCompat
    {
        public static ToastNotificationHistoryCompat History { get; } = new ToastNotificationHistoryCompat();
    }
}
