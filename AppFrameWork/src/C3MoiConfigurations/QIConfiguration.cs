/*
 * Holds the settings and report details for a QI test configuration as public fields. The
 * constructor gives every field a starting value, so a new instance has no null strings or lists.
 * Power and validation options and the selected property lists sit beside text fields that
 * describe the product and the test lab.
 */
using System.Collections.Generic;

namespace AppFrameWork.C3MoiConfigurations
{
    public class QIConfiguration
    {
        //Transmitter Type (A4/A5)
        public string TransmitterType;
        public int PotentialPower;
        //Validation Mode (True/False)
        public bool ValidationMode;
        //PRMC Code (Txt)
        public string PRMCCode;
        //BDI (Txt)
        public string BdiValue;
        //DUT Profile (Settop Box/Smart Phone)
        public DutProfile DutProfile;
        //RP Mode(Mode 0/Mode 1)
        public string RpMode;
        /// <summary>
        /// Both values start at 5, the same as PotentialPower; each has its own enable flag below,
        /// and both flags start false.
        /// </summary>
        public int guaranteedPower;
        public int maximumPower;
        public bool isGuaranteedPowerEnabled;
        public bool isMaximumPowerEnabled;
        /// <summary>
        /// The three property lists start empty rather than null, so callers can add entries or
        /// enumerate them straight after construction.
        /// </summary>
        public List<string> supportedProps;
        public List<string> supportedSRQProps;
        public List<string> supportedADCProps;

        public string manufacturer;
        public string modelNumber;
        public string serialNumber;
        public string testLab;
        public string testlablocation;
        public string testlabmanager;
        public string testEngineer;
        public string email;
        public string phonenumber;
        public string remarksComments;
        public bool support25W;
        public string qiID;
        public bool isMultiTx;
        /// <summary>
        /// The coil count is kept as text and defaults to "1", while isMultiTx starts false.
        /// </summary>
        public string noOfCoils;
        public bool ssCheckForTestcases;
        public string productName;
        public bool disablePopup;
        public QIConfiguration()
        {
            // The defaults are an A5 transmitter at potential power 5, validation mode on and Mode
            // 0; the PRMC and BDI values are held as plain strings, not numbers.
            TransmitterType = "A5";
            PotentialPower = 5;
            ValidationMode = true;
            PRMCCode = "010E";
            BdiValue = "30313235";
            DutProfile = AppFrameWork.DutProfile.BPP;
            RpMode = "Mode 0";
            guaranteedPower = 5;
            maximumPower = 5;
            isGuaranteedPowerEnabled = false;
            isMaximumPowerEnabled = false;
            
            supportedProps = new List<string>();
            supportedSRQProps = new List<string>();
            supportedADCProps = new List<string>();
            
            manufacturer = "";
            modelNumber = "";
            serialNumber = "";
            testLab = "";
            testEngineer = "";
            remarksComments = "";
            support25W= false;
            qiID = "";
            isMultiTx = false;
            noOfCoils = "1";
            testlabmanager= "";
            testlablocation = "";
            email = "";
            phonenumber = "";
            ssCheckForTestcases = false;
            productName = "";
            disablePopup = false;
    }
    }
}
