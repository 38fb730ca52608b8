/*
 * Port and device settings for a test run; every string starts empty and compliance mode starts
 * on.
 */
using AppFrameWork;

namespace C3WebApp.Models
{
	public class PortConfiguration
	{
		public string CableTypePort;
		public string DeviceTypeInputPort;
		public string UutDeviceTypePort;
		public string VifFileNamePort;
		public string VifFileName;
		public bool IsComplianceMode;

		public PortConfiguration()
		{
			DeviceTypeInputPort = "";
			VifFileNamePort = "";
			VifFileName = "";
			IsComplianceMode = true;
			CableTypePort = "";
			UutDeviceTypePort = "";
		}
	}
}
