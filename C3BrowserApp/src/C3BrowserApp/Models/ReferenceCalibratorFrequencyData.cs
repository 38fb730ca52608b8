/*
 * Pairs a duty cycle with a PWM frequency, both starting at 0.
 */
namespace C3BrowserApp.Models
{
    public class ReferenceCalibratorFrequencyData
    {
        public double DutyCycle = 0;
        public double PWM_Freq = 0;
    }
}
