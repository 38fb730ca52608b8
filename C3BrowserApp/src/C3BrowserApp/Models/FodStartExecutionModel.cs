/*
 * Gathers the inputs for starting a FOD test case as public fields. Most of them are strings, so
 * numeric entries such as loads, durations and deltas are kept as text, and whoever uses them must
 * parse them.
 */
namespace C3BrowserApp.Models
{
    public class FodStartExecutionModel
    {
        public string selectedCoil;
        public string MaxLoad;
        public string MinLoad;
        public string RampLoad;
        public string TestDuration;
        public string deltaP5W;
        public string deltaP10W;
        public string deltaP;
        public string deltaQ;
        public string ResFreq;
        public string Fod_Qfactor;
        public string Fod_Rfactor;
        public string PEst;
        public bool negotiateGuranteedPower;
        public string selectedTestcaseLabel;
        public int[] selectedTestCaseKey;

        /// <summary>
        /// Every string starts empty rather than null, and negotiateGuranteedPower starts false.
        /// </summary>
        public FodStartExecutionModel()
        {

            this.selectedCoil = "";
            this.MaxLoad = "";
            this.MinLoad = "";
            this.RampLoad = "";
            this.TestDuration = "";
            this.deltaP5W = "";
            this.deltaP10W = "";
            this.deltaP = "";
            this.deltaQ = "";
            this.ResFreq = "";
            this.Fod_Qfactor = "";
            this.Fod_Rfactor = "";
            this.negotiateGuranteedPower = false;
            this.selectedTestcaseLabel = "";
            this.PEst = "";

            // The test case key defaults to the two-element pair 29, 1 rather than to an empty
            // array.
            this.selectedTestCaseKey = new int[2] {29, 1};
        }
    }
}
