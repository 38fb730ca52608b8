/*
 * Carries one flag that enables the digital ping, off by default.
 */
namespace C3BrowserApp.Models
{
    public class DigitalPingModel
    {
        public bool EnableDigitalPing = false;
    }
}
