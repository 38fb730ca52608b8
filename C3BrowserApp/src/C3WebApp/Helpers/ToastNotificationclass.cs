/*
 * Shows Windows toast notifications: sendToastNotificaitons pops a short toast with the given text
 * plus a fixed prompt pointing to the browser pop-up, and clearHistory removes this app's toasts.
 */
using Microsoft.Toolkit.Uwp.Notifications;
using System;

namespace C3WebApp.Helpers
{
    public class ToastNotificationclass
    {
        public ToastNotificationclass()
        {
        }

        public void sendToastNotificaitons(string str)
        {
            
            new ToastContentBuilder().AddArgument("action", "viewConversation").AddArgument("conversationId", 9813).SetToastDuration(ToastDuration.Short)
    .SetToastScenario(ToastScenario.Default)

            .AddText(str)
            .AddText("Pop-up is waiting to continue in BRIVATRA Application, kindly check Browser and click Okay")
            .Show(toast =>
            {
                // The toast expires 30 seconds after it is shown.
                toast.ExpirationTime = DateTime.Now.AddSeconds(30);
            }
            );
        }
        public void clearHistory()
        {
            ToastNotificationManagerCompat.History.Clear();
        }
    }
}
