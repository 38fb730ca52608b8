/*
 * Holds an rppVal string, a coilType string and an ethernet status flag.
 */
using TeldeVio;

namespace C3BrowserApp.Models
{
    public class AdditionalInformation
    {
        public string rppVal = "";
        public string coilType = "";
        public bool ethernetStatus = false;
    };
}
