/*
 * Carries one coil-modulation string, which the constructor sets to empty.
 */
namespace C3BrowserApp.Models
{
    public class ModulatorModel
    {
        public string CoilModulation;
        public ModulatorModel()
        {
            CoilModulation = "";
        }
    }
}
