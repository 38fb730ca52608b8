/*
 * Holds load-ramp step size and time, minimum and maximum load, and a test duration defaulting to
 * 600. It also has a model for ambient, coil and rectified-voltage readings under load.
 */
using TeldeVio;

namespace C3BrowserApp.Models
{
	public class LoadRampModel
	{
		public double StepLoad = 0;
        public double StepTime = 0;
		public double MinimumLoad = 0;
		public double MaximumLoad = 0;
        public double TestDuration = 600;
    }

    public class LoadRampTemperatureReadingsModel
    {
        public double AmbientTempInLoad = 0;
        public double CoilTempInLoad = 0;
        public double RectVoltInLoad = 0;
    }
}
