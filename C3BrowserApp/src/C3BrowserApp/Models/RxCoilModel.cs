/*
 * Holds a coil type with its threshold and coil voltages, Q threshold and protection limits, which
 * default to fixed numbers such as 2400, 2000 and 18000. It also has a model for received power
 * and rectified current and voltage, all starting at 0.
 */
using TeldeVio;

namespace C3BrowserApp.Models
{
	public class RxCoilModel
	{
		public string CoilType = "";
		public double ThresholdVolatge = 0;
		public double CoilVolatge = 2400;
		public double QThershold = 2000;
		public double OverVoltageAcLimit = 18000;
		public double OverVoltageDcLimit = 18000;
		public double OverCurrentLimit = 3600;
		public double ControlErrorLimit = 128;
		public double UnderVoltageLimit = 1000;
	}

	public class RxCoilRectifiedReadingsModel
	{
		public double RxPower = 0;
		public double RectifiedCurrent = 0;
		public double RectifiedVoltage = 0;
	}
}
