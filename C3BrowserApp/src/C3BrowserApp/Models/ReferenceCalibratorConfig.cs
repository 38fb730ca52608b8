/*
 * Holds two dead-time integers and three flags for half-bridge mode and PWM start and reload, all
 * zero or false by default.
 */
namespace C3BrowserApp.Models
{
    public class ReferenceCalibratorConfig
    {
        public int DeadTime = 0;
        public int DeadTime1 = 0;
        public bool IsHalfBridge = false;
        public bool IsPWMStart = false;
        public bool IsPWMReload = false;
    }
}
