/*
 * Sends UI events to a listener over the named pipe "UI_LOGGER". Each Publish method wraps its
 * argument in a fresh UIEventMessage and sets MessageType and that one payload. It then hands the
 * message to LogMessagesToUI, which serializes the whole envelope to JSON with Newtonsoft and
 * pushes the string onto the pipe. The pipe client is started in the constructor, so no separate
 * start call is needed before publishing.
 */
using NamedPipeWrapper;
using Newtonsoft.Json;

namespace AppFrameWork
{
    public class UICommClient
    {
        public NamedPipeClient<string> Client;

        public UICommClient()
        {
            Client = new NamedPipeClient<string>("UI_LOGGER");
            // AutoReconnect is set before Start so that the client reconnects after the server
            // side disconnects.
            Client.AutoReconnect = true;
            Client.Start();
        }

        public void PublishConnectionChangeEvent(bool connectionStatus)
        {
            UIEventMessage uiEventMessage = new UIEventMessage();
            uiEventMessage.MessageType = UiMessageType.C2ConnectivityChange;
            uiEventMessage.ConnectionStatus = connectionStatus;

            LogMessagesToUI(uiEventMessage);
        }

        public void PublishToastNotification(ToastNotification toastMsg)
        {
            UIEventMessage uiEventMessage = new UIEventMessage();
            uiEventMessage.MessageType = UiMessageType.C2ToastNotification;
            uiEventMessage.ToastNotification = toastMsg;

            LogMessagesToUI(uiEventMessage);
        }

        public void PublishIsTestExecutionDoneEvent(TestRunCompletedInfo runSummary)
        {
            UIEventMessage uiEventMessage = new UIEventMessage();
            uiEventMessage.MessageType = UiMessageType.C2TestRunSummaryLog;
            uiEventMessage.RunSummary = runSummary;
            // The summary message always carries ExecutionStatus false; this matches the
            // property's default.
            uiEventMessage.ExecutionStatus = false;

            LogMessagesToUI(uiEventMessage);
        }

        public void PublishStatusMessage(LogItem statusMessage)
        {
            UIEventMessage uiEventMessage = new UIEventMessage();
            uiEventMessage.MessageType = UiMessageType.C2StatusLog;
            uiEventMessage.StatusLogMessage = statusMessage;

            LogMessagesToUI(uiEventMessage);
        }

        public void PublishTestCaseStatusEvent(TestCaseInfo TestCaseDetails)
        {
            UIEventMessage uiEventMessage = new UIEventMessage();
            uiEventMessage.MessageType = UiMessageType.C2TestCaseResultCreated;
            uiEventMessage.TestCaseInfo = TestCaseDetails;

            LogMessagesToUI(uiEventMessage);
        }

        void LogMessagesToUI(UIEventMessage logObject)
        {
            // Under default settings the unset payload slots are written as JSON nulls, so the
            // receiver must choose the field to read by MessageType.
            Client.PushMessage(JsonConvert.SerializeObject(logObject));
        }
    }
}
