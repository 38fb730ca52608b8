/*
 * Holds one port's settings for five-port testing: port number, project name, cable and device
 * type, enable and VIF state, and the selected MOI names.
 */
using System.Collections.Generic;

namespace AppFrameWork.WebAppModels
{
    public class FivePortTestingConfigModel
    {
        public int PortNumber;

        public string NewProjectName;

        public string CableType;

        public bool IsEnabled;

        public bool IsVifLoaded;

        public string VifFilePath;

        public string DutType;

        public List<string> MoiSelected;

        public FivePortTestingConfigModel() 
        {
            PortNumber = 0;
            NewProjectName = "";
            CableType = "";
            IsEnabled = false;
            IsVifLoaded = false;
            // VifFilePath starts null while the other strings start empty, so check it for null
            // before use.
            VifFilePath = null;
            DutType = "";
            MoiSelected = new List<string>();
        }
    }
}
