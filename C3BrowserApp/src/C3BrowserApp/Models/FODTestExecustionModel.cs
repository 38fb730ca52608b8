/*
 * Holds three temperature readings that start at -1 and a load current that starts at 0.
 */
using TeldeVio;
namespace C3BrowserApp.Models
{
    public class FODTestExecustionModel
    {
        public float AmbientTemp = -1;
        public float CoilTemp = -1;
        public float MaxTemp = -1;
        public double CurrentLoad = 0;
    }
}
