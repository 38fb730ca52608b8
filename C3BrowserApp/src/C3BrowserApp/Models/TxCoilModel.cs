/*
 * Coil choice that defaults to BppSelected true and Selected_PP_Value "<5W".
 */
namespace C3BrowserApp.Models
{
    public class TxCoilModel
    {
        public bool BppSelected;
        public string Selected_PP_Value;
        public TxCoilModel()
        {
            this.BppSelected = true;
            this.Selected_PP_Value = "<5W";
        }
    }
}
