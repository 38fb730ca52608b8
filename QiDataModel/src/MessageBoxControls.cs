/*
 * Holds fixed load-sweep settings and their units: minimum 50, maximum 1000, step 10. The
 * constructor is private, so only code inside this class can create an instance.
 */
namespace QiDataModel
{
    public class MessageBoxControls
    {
        int Min_Load;
        int Max_Load;
        int Step_Load;

        string Main_Description = "";
        string Min_Load_Units = "";
        string Max_Load_Units = "";
        string Step_Load_Units = "";

        MessageBoxControls()
        {
            Min_Load = 50;
            Max_Load = 1000;
            Step_Load = 10;

            Main_Description = "FOD_POP_Description";

            Min_Load_Units = "mA";
            Max_Load_Units = "mA";
            Step_Load_Units = "mA/S";
        }
    }
}
