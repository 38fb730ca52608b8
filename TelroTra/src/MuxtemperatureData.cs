/*
 * Holds one temperature sample: its time in seconds and its temperature in degrees Celsius.
 */
namespace TelroTra
{
    public class MuxtemperatureData
    {
        public double dStarttime = -1;
        public double dTemperature = -1;

        public MuxtemperatureData( double dtime_s, double dTemp_C)
        {
            dStarttime = dtime_s;
            dTemperature = dTemp_C;
        }
    }
}
