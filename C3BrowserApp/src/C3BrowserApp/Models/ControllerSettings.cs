using System.ComponentModel;

namespace C3BrowserApp.Models
{
    /// <summary>
    /// Controller actions offered by GetControllerSettings and run by PutControllerSettings,
    /// which receives the description text.
    /// </summary>
    public enum ControllerSettings
    {
        [Description("Set Factory Configuration")]
        Set_Factory_Configuration,
        [Description("Hard Reset")]
        Hard_Reset,
    }
}
