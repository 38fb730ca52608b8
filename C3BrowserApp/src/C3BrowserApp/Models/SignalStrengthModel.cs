/*
 * Pairs an integer signal-strength value with its voltage, both starting at 0.
 */
using TeldeVio;

namespace C3BrowserApp.Models
{
	public class SignalStrengthModel
	{
		public int SignalStrengthValue = 0;
		public double SignalStrengthVoltage = 0;
	}
}
