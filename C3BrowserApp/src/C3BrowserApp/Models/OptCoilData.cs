/*
 * Pairs a string key with a double value, defaulting to empty and 0.
 */
namespace C3BrowserApp.Models
{
    public class OptCoilData
    {
        public string key = "";
        public double value;
    }
}
