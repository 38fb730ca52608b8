/*
 * Groups a name, major and minor version, manufacturer code, and guaranteed and potential power.
 * It also holds five feature flags and a buffer size, all zero, empty or false until set.
 */
using TeldeVio;

namespace C3BrowserApp.Models
{
	public class GetCapabilitiesModel
	{
		public string bsutName = "";
		public int MajorVersion = 0;
		public int MinorVersion = 0;
		public string ManufacturerCode = "";
		public double GuaranteedPower = 0;
		public double PotentialPower = 0;

        public bool Wpid = false;
        public bool AI = false;
        public bool OB = false;
        public bool DupSupport = false;
        public bool NRS = false;
        public int BufferSize = 0;
    }
}
