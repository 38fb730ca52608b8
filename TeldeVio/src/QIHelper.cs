/*
 * Holds the program's shared run state as public static fields, each with a starting value set
 * when the class is first used, plus a few small helpers. Any caller reads and writes the fields
 * directly; nothing here coordinates or guards them, so a write is seen by every later reader. The
 * helpers check a licence through LicenseInfo, read a byte as signed, search a dictionary by
 * value, block the calling thread, and write timestamped trace lines.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeldeVio
{
    /// <summary>
    /// State shared by the application, the controller layer and the test cases: the selected
    /// device profile and coil, the user's custom-mode settings, the transmitter's reported
    /// capabilities, temperatures, and the controller's licences.
    /// </summary>
    public static class QIHelper
    {
        /// <summary>
        /// "No message type given" for optional MsgType parameters.
        /// </summary>
        public const MsgType DEFAULT_MSG_TYPE = MsgType.NotDefined;

        // Device under test and coils.
        public static DutProfile _dutProfile = DutProfile.BPP;
        public static DutProfile FODtestCaseDecode = DutProfile.NA;
        public static QIAppMode QIAppmode = QIAppMode.BPP;
        public static QISpecVersion QI_Spec_Version = QISpecVersion.WPCV1_3;
        /// <summary>
        /// Every coil field starts as CoilType.NONE, and nothing here assigns a real coil, so
        /// readers must cope with NONE.
        /// </summary>
        public static CoilType SelectedcoilTypeinFW = CoilType.NONE;
        public static CoilType PreviousSelectedcoilTypeinFW = CoilType.NONE;
        public static CoilType QCoilType = CoilType.NONE;
        public static CoilType connectedCoilType = CoilType.NONE;
        public static CoilType FODtestCoilSelect = CoilType.NONE;
        public static CoilType CoiltypeOfflinepacketupdate = CoilType.NONE;
        public static string CoilFilter = "All Coils";
        /// <summary>
        /// Starts empty, so indexing it with a coil that was never added throws
        /// KeyNotFoundException; TryGetValue avoids that.
        /// </summary>
        public static Dictionary<CoilType, double> CoilOptimumPosition = new Dictionary<CoilType, double>();
        public static bool EnableCoiloptimumPositionbtn = false;
        public static bool IsAutoCoilDetectionEnabled = false;
        public static bool stopTestCase_CoilDetectionMismatch = false;
        /// <summary>
        /// One instance is created at class start-up and shared. Changing its members affects every
        /// holder, while assigning a new object replaces it for later readers only.
        /// </summary>
        public static GetDutCap objgetCap = new GetDutCap();
        public static bool IsGetCapsValUpdated = false;
        public static AppFrameWork.C3MoiConfigurations.QIConfiguration qIConfiguration = new AppFrameWork.C3MoiConfigurations.QIConfiguration();
        /// <summary>
        /// The three lists start empty and are shared; adding to one is seen everywhere.
        /// </summary>
        public static List<string> supportedProps = new List<string>();
        public static List<string> supportedSRQProps = new List<string>();
        public static List<string> supportedADCProps = new List<string>();
        public static bool ssCheckForTestcases = false;
        /// <summary>
        /// The mask starts at zero, and its updated flag starts false.
        /// </summary>
        public static int iSlotMaskVal = 0;
        public static bool IsSlotMaskUpdated = false;

        // Test run.
        public static string CurrentTestID = "";
        public static string CurrentTestIDForOfflineLoading = "";
        public static string LoadConfigJSON_FileName = "ConfigurationFile";
        public static bool IsTestCaseModeExecuted = false;
        public static bool test_Skipvalidation = false;
        public static bool EnableUnitTestCaseData = false;
        public static bool IsCalibrationPhaseCompleted = false;
        public static bool disableCalibrationPhaseTimeout = false;
        public static bool DisCalibphaseinExermodeboolena = false;
        public static bool IsPingenabled = false;

        // FOD and temperatures.
        public static bool IsFODTestEnabled = false;
        public static bool IsFOD_1_3Enabled = false;
        public static bool isFODWithNoLoadRamp = false;
        public static bool isUserSetFodRf = false;
        public static bool isUserSetFodQf = false;
        /// <summary>
        /// The value starts at zero, and the flag that marks it as user-set starts false.
        /// </summary>
        public static double FOD_Qf = 0;
        public static bool resetConfigureResonanse_Freq = false;
        public static bool resetConfigureRefQ_Factor = false;
        public static float _AMbTemp = 0;
        public static float _Coiltemp = 0;
        public static double MaxTemp = 0;
        public static bool IsCustomModeThermoMuxEnabled = false;
        /// <summary>
        /// Starts with no channels, so lookups need the same care as CoilOptimumPosition.
        /// </summary>
        public static Dictionary<ProbingChannels, double> MultipliedFactor_V = new Dictionary<ProbingChannels, double>();

        // Load.
        public static double _dCurrentLoad = 0;
        public static double _dCurrentresistiveload = 0;
        public static bool IsFullLoadResistanceApplied = false;
        public static bool IsLoadHandleEnabled = false;
        public static bool EnabledResistiveLoad = false;
        /// <summary>
        /// With these defaults, MinimumLoad to MaximumLoad spans 950, which is 95 multiples of
        /// StepLoad.
        /// </summary>
        public static double StepLoad = 10;
        public static double StepTime = 1000;
        public static double MinimumLoad = 50;
        public static double MaximumLoad = 1000;
        public static double TestDuration = 600;
        /// <summary>
        /// Starts at -1, unlike the other load values here, which start at zero or above.
        /// </summary>
        public static double CustomLightLoadValue = -1;
        public static bool Custom_load_PTphase = false;

        // Custom mode (packets the tester sends as a receiver).
        public static bool EnabledCustomMode = false;
        public static CustomModeVersion CustomVer = CustomModeVersion.V_1_2_4;
        public static ModeFieldValues Custom_SelectedRpModeVal = ModeFieldValues._0;
        public static bool CustomEnableRetryControl = false;
        public static double PotentialPowerValue = 0;
        /// <summary>
        /// Both values start at 5, but their enable flags start false.
        /// </summary>
        public static int Guaranteedpower_UI = 5;
        public static int MaxpowerProp_UI = 5;
        public static bool EnableGuaranteedpower_UI = false;
        public static bool EnableMaxpowerProp_UI = false;
        public static bool TriggerMsg = false;
        /// <summary>
        /// Starts as MsgType.NotDefined, and TriggerMsg starts false.
        /// </summary>
        public static MsgType TriggerMsgType = DEFAULT_MSG_TYPE;
        public static bool Is_EndNeg_Autoupdate_Enabled = false;
        public static bool RP_Customtiming = false;
        public static bool RP_Defaulttiming_Config = false;
        public static bool RP_Adjustment_Enabled = false;
        public static int RP_Mode = 0;
        public static bool isRpSet = false;
        public static bool RPPStartMin_Positive_Negative = false;
        /// <summary>
        /// Each mW amount is held apart from its own sign flag. The start and stop pairs both
        /// default to false and 0.
        /// </summary>
        public static int RPPStartMin_mW = 0;
        public static bool RPPStopMin_Positive_Negative = false;
        public static int RPPStoptMax_mW = 0;
        public static string additionalInfoRpp = "";
        public static bool isNegotiateGpBasedOnPp = false;
        public static bool isMultiOffsetApiEnabled = false;
        public static bool isFastFskEnabled = false;
        public static bool EnableOverVoltage = false;
        public static bool PPDE_Switch_VoltRange_to10V = false;
        public static bool PPDE_Switch_VoltRange_to20V = false;
        public static int PreviousValueUIUnderVotlage = 0;
        public static int PreviousValueUIPingThVotlage = 0;
        public static int SignalStrengthvalue = 0;
        public static double SignalStrengthVoltage = 0;

        // Filters on the decoded stream.
        public static bool IgnoreAttachandDetach = false;
        public static bool IgnoreEloadpackets = false;
        public static bool EnableOnlySSvaluepacket = false;

        /// <summary>
        /// Licences of the connected controller; filled only from what the controller reports.
        /// </summary>
        public static C3LicenseInfo LicenseInfo = new C3LicenseInfo();

        /// <summary>
        /// True when the connected controller reports a licence for the module.
        /// </summary>
        public static bool IsLicenseValid(C3_hardwareLicense module)
        {
            // Asks whichever C3LicenseInfo instance the public field holds at call time, so the
            // answer depends on what has been loaded into it.
            return LicenseInfo.GetLicenseStatus(module);
        }

        /// <summary>
        /// Reads a byte as a signed 8-bit value (two's complement): 0xFF gives -1.
        /// </summary>
        public static int ConvertTwosComplementByteToInteger(byte value)
        {
            // The cast keeps the sign when widened to int: 0x80 gives -128 and 0x7F gives 127.
            return (sbyte)value;
        }

        /// <summary>
        /// The first key that maps to the value, or "" when none does.
        /// </summary>
        public static string KeyByValue(Dictionary<string, string> dictionary, string value)
        {
            // "First" follows the dictionary's enumeration order. With no match, FirstOrDefault
            // returns a default pair whose Key is null, and ?? turns that into "". A null value
            // matches the first entry whose value is null.
            return dictionary.FirstOrDefault(x => x.Value == value).Key ?? "";
        }

        public static void TimerDelay(int milliseconds)
        {
            // Blocks the calling thread, so a call from a UI thread freezes it. A value of -1
            // waits forever, other negative values throw ArgumentOutOfRangeException, and 0 gives
            // up the rest of the time slice.
            System.Threading.Thread.Sleep(milliseconds);
        }

        public static void WriteDebugLog(string message, Exception ex)
        {
            // Writes the value from HelperC2Lib.GetTime_CPU, a space, then the message with
            // ex.ToString() appended straight after it, with no separator. A null ex adds nothing.
            // The output goes to whatever trace listeners are configured.
            System.Diagnostics.Trace.WriteLine(HelperC2Lib.GetTime_CPU() + " " + message + (ex != null ? ex.ToString() : ""));
        }
    }
}
