/*
 * Pairs a DUT name with a coil type, both starting as empty strings.
 */
namespace C3BrowserApp.Models
{
    public class CoilOptimumModel
    {
        public string DutName; 
        public string CoilType; 
        public CoilOptimumModel()
        {
            DutName = "";
            CoilType = "";
        }
    }
}
