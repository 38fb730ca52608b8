/*
 * Report header details entered by the user, including where to save the report. The constructor
 * sets every field to an empty string, so none is null before the form fills it.
 */
namespace C3WebApp.Models
{
    public class ReportInputs
    {
        public string Manufacturer;
        public string ModelNumber;
        public string Remarks;
        public string SavePath;
        public string SerialNumber;
        public string TestEngineer;
		public string TestLabManager;
        public string TestLab;
		public string TestLabLocation;
		public string PhoneNumber;
		public string Email;

        public ReportInputs()
        {
			SavePath = "";
            Manufacturer = "";
            ModelNumber = "";
            SerialNumber = "";
            TestLab = "";
            TestEngineer = "";
            Remarks = "";
            TestLabManager = "";
			TestLabLocation = "";
			PhoneNumber = "";
			Email = "";
        }
    }
}
