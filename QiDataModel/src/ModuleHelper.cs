using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using AppFrameWork;
using TelroTra;
using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// Run-wide state shared by the engine, the test cases, the reports and the web API: run flags,
    /// report and trace paths, the selected test lists, and the formatting helpers used in every
    /// test description. Initialize must run once the host exists (QI_Engine does it).
    /// </summary>
    public static partial class ModuleHelper
    {
        #region Application and run state

        public static string AppName = "Qi Test Station";
        public static string AppVersion = "";
        public static string SWVersion = "";
        public static string FWversion = "";
        public static double EloadVersion = 0;
        public static bool EnableDebugBuild = false;
        public static bool IsApplicationStarted = false;

        /// <summary>
        /// True while a test case runs without validation (the operator only watches the run).
        /// </summary>
        public static bool IsManualMode = false;
        public static bool IsSkip_testCase = false;
        public static bool ForceStoptestCase = false;
        public static bool fodReachedMaxTemp = false;
        public static bool DigitalPingMaxRetry = false;
        public static bool IsTestcasesavin = false;
        public static bool IsReportSave = true;
        /// <summary>
        /// False while a FOD run (PutFodTestExecutionStart) streams the temperatures: the
        /// temperature routes then answer the streamed values. Otherwise they read the TC-08.
        /// </summary>
        public static bool IsThermomuxEnableReq = true;
        public static bool clearTestResultsForLoadTrace = false;
        public static bool isTestConfigExecution = false;
        public static bool Disable_Popup = false;

        public static TransmitterType transmitterType = TransmitterType.Undefined;
        public static PotentialPower potentialPower = PotentialPower.NONE;
        public static int PotentialPowerValue = 5;
        public static uint BdiValue = 0;
        public static List<ushort> PRMCcode = new List<ushort>();
        public static int RectifiedCurrentOffsetVal = 0;
        public static CoilType CoilTypeToRun = CoilType.Unknown;
        public static QIAppMode AppdModePD = QIAppMode.NONE;
        public static string strDUTname = "";
        public static string ExtProbingData = "";

        public static DateTime TestStartTime = DateTime.Now;
        public static DateTime TestStopTime = DateTime.Now;
        public static DateTime executionStartTime = DateTime.Now;
        public static DateTime executionStopTime = DateTime.Now;
        public static List<string> debugLog_TestStartTime = new List<string>();

        public static int RunCount = 1;
        public static int TotalTestCaseCount = 0;
        public static int TotalTestCaseCountV13 = 0;
        public static int TotalTestCaseCountV133 = 0;
        public static int TotalTestCaseCountPpdeV11 = 0;
        public static int TotalTestCaseCountPpdeV2_0 = 0;

        public static ComplianceTestEnum PresentExecuTestEnum = ComplianceTestEnum.OTHERS;
        public static Dictionary<QIAppMode, List<TestCaseDetails>> AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>();
        public static List<TestCaseDetails> SelectedTestCaseList = new List<TestCaseDetails>();
        public static List<TestCaseDetails> AllSelectedTestCases = new List<TestCaseDetails>();
        public static List<TestCaseDetails> TestCaseList = new List<TestCaseDetails>();
        public static List<TestCaseDetails> TestCaseListv124 = new List<TestCaseDetails>();
        public static List<TestCaseDetails> TestCaseListv1_3 = new List<TestCaseDetails>();
        public static TestCaseDetails TestObj_Waveform = null;
        public static List<ResultsKeeperInfo> resultsKeeper = new List<ResultsKeeperInfo>();
        public static TestResultSummaryModel TestResultSummary = new TestResultSummaryModel();
        public static ButtonClickHelper btnClickHelper = new ButtonClickHelper();
        public static GRLplotHandler GRLplot = null;

        #endregion

        #region Paths

        public static string DirTempreport = "";
        public static string ParentReprtFolder = "";
        public static string DirSignalPath = "";
        public static string SavedTracePath = "";
        public static string DirDebugFilePath = "";
        public static string CurrentReportFilePath = "";
        public static string CurrentReportFolder = "";
        public static string Foldername = "New Project";

        #endregion

        /// <summary>
        /// Result values as the older test cases name them.
        /// </summary>
        public static class _QiTestResult
        {
            public const TestResult PASS = TestResult.PASS;
            public const TestResult FAIL = TestResult.FAIL;
            public const TestResult INVALID = TestResult.INVALID;
            public const TestResult SKIP = TestResult.SKIPPED;
            public const TestResult NOTAPPLICABLE = TestResult.NA;
        }

        /// <summary>
        /// Message types of the controller's own API messages in the Qi message list (load
        /// settings), which are not packets of the device under test.
        /// </summary>
        public static class InternalApiMsgType
        {
            public const MsgType I_SET_LOAD = MsgType.ELOAD_ASSERTION;
            public const MsgType I_SET_LOAD_W_COIN_DATA = MsgType.QI_SET_LOAD_TYPE;
        }

        /// <summary>
        /// Sets the paths under the host's data folder, creates them, and reads the versions and
        /// the application name. Called once when the engine is created.
        /// </summary>
        public static void Initialize(Host host)
        {
            try
            {
                AppName = string.IsNullOrEmpty(host.AppDisplayName) ? AppName : host.AppDisplayName;
                SWVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                AppVersion = SWVersion;

                DirTempreport = host.AppDataFolder + "Report";
                ParentReprtFolder = DirTempreport;
                DirSignalPath = host.AppDataFolder + "Signals\\";
                SavedTracePath = host.AppDataFolder + "SavedTraces\\";
                DirDebugFilePath = host.AppDataFolder + "LogFiles\\DebugLogger.log";
                CurrentReportFolder = host.AppDataFolder + "Projects\\" + Foldername;

                foreach (string dir in new[] { DirTempreport, DirSignalPath, SavedTracePath })
                    if (!Directory.Exists(dir))
                        Directory.CreateDirectory(dir);

                if (GRLplot == null)
                    GRLplot = new GRLplotHandler();

                resultsKeeper = new List<ResultsKeeperInfo>();
                TestResultSummary = new TestResultSummaryModel();
                IsApplicationStarted = true;
            }
            catch (Exception ex)
            {
                host.WriteToDebugLogger(DebugModeType.ERROR, "ModuleHelper -> Initialize()" + ex);
            }
        }

        /// <summary>
        /// Opens the Ethernet link to the controller at ipAddress and records the link state on the
        /// host; QI_Engine reads EthernetConnectionStatus right after this call.
        /// </summary>
        public static void InitHWCommunication(string ipAddress)
        {
            try
            {
                // The controller's port is the C2_HWPort setting when it holds one, else 5002.
                int port;
                if (!int.TryParse(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.C2_HWPort) as string, out port))
                    port = Qi_Controller.EthernetCommunication.DefaultPort;
                bool connected = Qi_Controller.EthernetCommunication.Connect(ipAddress, port);
                FWAppObj.FWHost.EthernetConnectionStatus = connected ? EthernetConnectionState.CONNECTED : EthernetConnectionState.DISCONNECTED;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.EthernetConnectionStatus = EthernetConnectionState.DISCONNECTED;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ModuleHelper -> InitHWCommunication()" + ex);
            }
        }

        /// <summary>
        /// Load ramp of the custom mode (PutLoadRamp): the e-load steps the load between
        /// minLoad_mA and maxLoad_mA every stepTime_mS by the step the caller put in
        /// Qi_Controller.mFODStepSize_mA (stepLoad_mA); the temperatures stream meanwhile.
        /// GetLoadRampStop undoes it.
        /// </summary>
        public static void LoadRamp(int maxLoad_mA, int minLoad_mA, int stepTime_mS, int stepLoad_mA)
        {
            Qi_Controller tester = QI_TesterCommCfg.GetTesterCommCfgObject().objTester;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Tester, string.Format("Load ramp : Start: {0} mA to {1} mA, step {2} mA every {3} ms", minLoad_mA, maxLoad_mA, stepLoad_mA, stepTime_mS));
            btnClickHelper.LoadRamp = true;
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
            QIHelper.IsFODTestEnabled = true;
            QIHelper.IsLoadHandleEnabled = true;
            QIHelper.FODtestCoilSelect = QIHelper.SelectedcoilTypeinFW;
            tester.ConfigureMaximumLoad(maxLoad_mA);
            tester.ConfigureMinimumLoad(minLoad_mA);
            tester.LoadRampMode(true);
            Qi_Controller.mConfigFODtesttimeDuration_mS = stepTime_mS;
            tester.ControlFODtestCaseLoad(EloadMode.Increased_Load_Step);
            Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
        }

        /// <summary>
        /// Manual FOD run (PutFodTestExecutionStart): starts the capture service
        /// "FODtestCaseManualExecution" with the coil and temperature channels, selects the coil and
        /// lets the e-load ramp between minLoad_mA and maxLoad_mA (step in
        /// Qi_Controller.mFODStepSize_mA, one step per stepTime_mS) with the temperatures streaming.
        /// The run goes on until GetFodTestExecutionStop stops the service and undoes each setting.
        /// </summary>
        public static void FODtestCase(bool enableFODStopAssertion, int maxLoad_mA, int minLoad_mA, int stepTime_mS, bool enableTemperature, int testDuration,
            bool negotiateGPfromPP, CoilType coil, int[] testCaseKey, int deltaP, int deltaP5W, int deltaP10W, int deltaQ, bool configSRQ, int resFreq,
            string testCaseLabel, double pEst)
        {
            QI_TesterCommCfg objComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Tester, string.Format("FOD test case : Start: {0} ({1}) coil {2}, load {3}..{4} mA, duration {5}, dP {6}, dP5W {7}, dP10W {8}, dQ {9}, fres {10}, PEst {11}",
                testCaseLabel, testCaseKey == null ? "" : string.Join(".", testCaseKey), coil, minLoad_mA, maxLoad_mA, testDuration, deltaP, deltaP5W, deltaP10W, deltaQ, resFreq, pEst));
            btnClickHelper.FODStartTestCase = true;
            List<MeasurementChannels> channels = new List<MeasurementChannels> {
                MeasurementChannels.CH3_V_COIL, MeasurementChannels.CH4_I_COIL, MeasurementChannels.CH1_I_IN,
                MeasurementChannels.CH2_V_RECT, MeasurementChannels.CH8_COIL_TEMP, MeasurementChannels.CH9_BSUT_TEMP,
                MeasurementChannels.Tmperature_Sensor_Ambient, MeasurementChannels.Tmperature_Sensor_Coil };
            objComm.Start_Service("FODtestCaseManualExecution", channels, enableTemperature, 95);
            // Start_Service clears the FOD flags of the previous test; this run sets them again.
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = enableTemperature;
            QIHelper.IsFODTestEnabled = true;
            QIHelper.IsLoadHandleEnabled = true;
            QIHelper.FODtestCoilSelect = coil;
            QIHelper.FODtestCaseDecode = QIHelper._dutProfile;
            objComm.objTester.CoilSelection(coil, true);
            objComm.objTester.ConfigureMaximumLoad(maxLoad_mA);
            objComm.objTester.ConfigureMinimumLoad(minLoad_mA);
            objComm.objTester.Set_FOD_STOP_AssertionMessage(enableFODStopAssertion);
            if (negotiateGPfromPP)
                objComm.objTester.negotiateGuarenteedPowerbasedonPotentialPower(true);
            if (configSRQ)
            {
                objComm.objTester.ConfigSRQGP(true, PotentialPowerValue);
                objComm.objTester.ConfigSRQMP(true, PotentialPowerValue);
            }
            Qi_Controller.mConfigFODtesttimeDuration_mS = stepTime_mS;
            objComm.objTester.ControlFODtestCaseLoad(EloadMode.FOD);
            Qi_Controller.mConfigFODtesttimeDuration_mS = 600;
        }

        #region Formatting

        private enum Scale { Nano, Micro, Milli, Base, Kilo, Mega, Giga, Optimum }

        /// <summary>
        /// Sorts a Units value by the scale its name denotes; the enum has many spellings of each
        /// scale (MS, MSEC, Milli_Seconds...), so the name decides, not the number.
        /// </summary>
        private static Scale ScaleOf(Units unit)
        {
            string name = (Enum.GetName(typeof(Units), unit) ?? "").ToLowerInvariant();
            if (name.Contains("optimum") || name.Contains("engineering") || name.Contains("auto"))
                return Scale.Optimum;
            if (name.Contains("nano") || name == "ns" || name == "nsec")
                return Scale.Nano;
            if (name.Contains("micro") || name.StartsWith("us") || name.StartsWith("usec") || name == "u")
                return Scale.Micro;
            if (name.Contains("mil") || name.Contains("miil") || name.StartsWith("ms") || name.StartsWith("msec") || name == "m")
                return Scale.Milli;
            if (name.Contains("giga")) return Scale.Giga;
            if (name.Contains("mega")) return Scale.Mega;
            if (name.Contains("kilo") || name.StartsWith("k")) return Scale.Kilo;
            return Scale.Base;
        }

        private static Scale OptimumScale(double value)
        {
            double a = Math.Abs(value);
            if (a == 0 || a >= 1) return Scale.Base;
            if (a >= 1e-3) return Scale.Milli;
            if (a >= 1e-6) return Scale.Micro;
            return Scale.Nano;
        }

        private static string Format(double value, Units unit, string baseUnit)
        {
            Scale s = ScaleOf(unit);
            if (s == Scale.Optimum)
                s = OptimumScale(value);
            double factor;
            string prefix;
            switch (s)
            {
                case Scale.Nano: factor = 1e9; prefix = "n"; break;
                case Scale.Micro: factor = 1e6; prefix = "u"; break;
                case Scale.Milli: factor = 1e3; prefix = "m"; break;
                case Scale.Kilo: factor = 1e-3; prefix = "k"; break;
                case Scale.Mega: factor = 1e-6; prefix = "M"; break;
                case Scale.Giga: factor = 1e-9; prefix = "G"; break;
                default: factor = 1; prefix = ""; break;
            }
            return Math.Round(value * factor, 3).ToString("0.###") + " " + prefix + baseUnit;
        }

        /// <summary>
        /// Formats a time given in seconds, in the unit asked for (ms, us, s...) or, by default,
        /// in the unit that suits its size: 0.0123 gives "12.3 ms".
        /// </summary>
        public static string FormatTime(double timeInSecs, Units unit = Units.GetOptimumUnits)
        {
            return Format(timeInSecs, unit, "s");
        }

        /// <summary>
        /// Formats a voltage given in volts: "5.01 V", or "12 mV" when asked for milli.
        /// </summary>
        public static string FormatVolt(double volts, Units unit = Units.BASE_UNIT)
        {
            return Format(volts, unit, "V");
        }

        /// <summary>
        /// Formats a power given in watts: "4.5 W".
        /// </summary>
        public static string FormatPower(double watts, Units unit = Units.BASE_UNIT)
        {
            return Format(watts, unit, "W");
        }

        /// <summary>
        /// Formats a number that is already in the unit named (for example a frequency in kHz):
        /// "127.7 kHz". The value is not scaled.
        /// </summary>
        public static string FormatNumber(double value, Units unit)
        {
            string name = Enum.GetName(typeof(Units), unit) ?? "";
            return Math.Round(value, 3).ToString("0.###") + " " + name;
        }

        /// <summary>
        /// 1 gives "1st", 2 "2nd", 3 "3rd", 11 "11th", 22 "22nd".
        /// </summary>
        public static string nthDescription(int n)
        {
            int lastTwo = n % 100;
            string suffix = "th";
            if (lastTwo < 11 || lastTwo > 13)
            {
                switch (n % 10)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                }
            }
            return n.ToString() + suffix;
        }

        /// <summary>
        /// "NOT_TESTED" gives "Not Tested", "PASS" gives "Pass".
        /// </summary>
        public static string ToCamelCase(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            string[] words = text.Split(new[] { '_', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", words.Select(w => char.ToUpper(w[0]) + w.Substring(1).ToLower()));
        }

        /// <summary>
        /// Keeps letters, digits, '_', '-' and '.', so the text can be used in a file name.
        /// </summary>
        public static string RemoveSpecialCharacters(string text)
        {
            if (text == null)
                return "";
            return Regex.Replace(text, "[^a-zA-Z0-9_.-]+", "", RegexOptions.Compiled);
        }

        public static string GetCurrentDateAndTime()
        {
            return DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss");
        }

        public static string GetCurrentDateAndTimewithcoln()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// Dates are kept in the property bag as ticks (a long); this gives the RFC 1123 date text,
        /// or "-" when the value is missing or not a number.
        /// </summary>
        public static string GetRFCfrom_TolongDatatype(object ticks)
        {
            try
            {
                long value = Convert.ToInt64(ticks);
                if (value <= 0 || value > DateTime.MaxValue.Ticks)
                    return "-";
                return new DateTime(value).ToString("R");
            }
            catch (Exception)
            {
                return "-";
            }
        }

        /// <summary>
        /// The size of a file as text: "812 B", "12.4 KB", "3.1 MB"; "0 B" if it does not exist.
        /// </summary>
        public static string GetFileSize(string filePath)
        {
            double size = File.Exists(filePath) ? new FileInfo(filePath).Length : 0;
            string[] units = { "B", "KB", "MB", "GB" };
            int i = 0;
            while (size >= 1024 && i < units.Length - 1)
            {
                size /= 1024;
                i++;
            }
            return Math.Round(size, 1).ToString("0.#") + " " + units[i];
        }

        #endregion

        #region Results

        /// <summary>
        /// Links a result to the packet that proves it: the packet index (protocol marker) and the
        /// capture times (signal markers) shown with the result.
        /// </summary>
        public static void Map_TestResult_Index_Timing(QITestResult testResult, int globalPktIndex, double startTime, double stopTime)
        {
            if (testResult != null)
                testResult.Map_TestResult_Index_Timing(globalPktIndex, startTime, stopTime);
        }

        public static void Map_TestResult_Timing(QITestResult testResult, double startTime, double stopTime)
        {
            if (testResult == null)
                return;
            testResult.dStartCapTime = startTime;
            testResult.dStopCapTime = stopTime;
        }

        /// <summary>
        /// Builds one measurement row (name, time, value, unit and its SI prefix, "None" for
        /// none) for the JSON report.
        /// </summary>
        public static Measurement UpdateMeasurementObj(string name, string time, string value, Measurement_Unit unit, string prefix = "None")
        {
            return new Measurement
            {
                MeasurementName = name,
                Timestamp = time,
                Value = value,
                BaseUnit = unit.ToString(),
                Prefix = prefix
            };
        }

        #endregion

        #region Qi messages and signals

        /// <summary>
        /// Groups consecutive messages of the same phase (QIMsg.phaseType, set by the decoder)
        /// into phases, numbered in order from 0.
        /// </summary>
        public static List<QIPhaseControl> updatePhasestoList(List<QIMsg> qIMsgs)
        {
            List<QIPhaseControl> phases = new List<QIPhaseControl>();
            if (qIMsgs == null)
                return phases;
            QIPhaseControl current = null;
            foreach (QIMsg msg in qIMsgs.ToList())
            {
                if (current == null || current.PhaseType != msg.phaseType)
                {
                    current = new QIPhaseControl { index = phases.Count, PhaseType = msg.phaseType };
                    phases.Add(current);
                }
                current.qIMsgs.Add(msg);
            }
            return phases;
        }

        /// <summary>
        /// The coil of the running test: the one its table row names, else the coil connected to
        /// the controller.
        /// </summary>
        public static CoilType GetCoiltype()
        {
            TestCaseDetails running = SelectedTestCaseList?.Find(x => x.TestCaseEnum == PresentExecuTestEnum);
            if (running != null && running.TestResultObject.TestCoilType != CoilType.Unknown)
                return running.TestResultObject.TestCoilType;
            return QIHelper.connectedCoilType;
        }

        /// <summary>
        /// The two signal levels of a modulated stretch between start and end: the mean of the
        /// samples above the midpoint of lowest and highest (vHigh) and of those below (vLow).
        /// Without samples on a side, that side keeps highest or lowest.
        /// </summary>
        public static void CalculateVHighVLow(ISignal signal, long start, long end, double lowest, double highest, out double vHigh, out double vLow)
        {
            double mid = (lowest + highest) / 2;
            double sumHigh = 0, sumLow = 0;
            long nHigh = 0, nLow = 0;
            for (long i = start; i < end; i++)
            {
                double w = signal.GetSafeData(i);
                if (w >= mid) { sumHigh += w; nHigh++; }
                else { sumLow += w; nLow++; }
            }
            vHigh = nHigh > 0 ? sumHigh / nHigh : highest;
            vLow = nLow > 0 ? sumLow / nLow : lowest;
        }

        #endregion

        #region Folders and files

        /// <summary>
        /// Makes name the current project: reports of the following runs are copied into its
        /// folder under the host's data folder.
        /// </summary>
        public static void CreateNewProjectFolder(string name)
        {
            try
            {
                Foldername = name;
                CurrentReportFolder = FWAppObj.FWHost.AppDataFolder + "Projects\\" + name;
                if (!Directory.Exists(CurrentReportFolder))
                    Directory.CreateDirectory(CurrentReportFolder);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ModuleHelper -> CreateNewProjectFolder()" + ex);
            }
        }

        public static void DeletDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ModuleHelper -> DeletDirectory()" + ex);
            }
        }

        /// <summary>
        /// Clears what a previous run left behind: the trace files in the signal folder and/or the
        /// per-test report folders in the temporary report folder.
        /// </summary>
        public static void DeleteAppTempFiles(bool deleteSignalFiles, bool deleteReportFiles)
        {
            try
            {
                if (deleteSignalFiles && Directory.Exists(DirSignalPath))
                {
                    foreach (string file in Directory.GetFiles(DirSignalPath))
                        File.Delete(file);
                    foreach (string dir in Directory.GetDirectories(DirSignalPath))
                        Directory.Delete(dir, true);
                }
                if (deleteReportFiles && Directory.Exists(DirTempreport))
                {
                    foreach (string dir in Directory.GetDirectories(DirTempreport))
                        Directory.Delete(dir, true);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ModuleHelper -> DeleteAppTempFiles()" + ex);
            }
        }

        /// <summary>
        /// Brings a waveform file saved by the scope into the local folder.
        /// </summary>
        public static void CopySignalFileFromScope(string scopeFilePath, string localFolder)
        {
            try
            {
                if (!Directory.Exists(localFolder))
                    Directory.CreateDirectory(localFolder);
                if (File.Exists(scopeFilePath))
                    File.Copy(scopeFilePath, Path.Combine(localFolder, Path.GetFileName(scopeFilePath)), true);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ModuleHelper -> CopySignalFileFromScope()" + ex);
            }
        }

        /// <summary>
        /// Where the packet log of a test is written at its stop.
        /// </summary>
        public static string GetPacketLogPath(string testName)
        {
            return DirSignalPath + testName + "_PacketLog.log";
        }

        /// <summary>
        /// Writes the decoded packets of a test, one line each (time and description), to the
        /// test's own packet log and appends them to the session log LogFiles\packetData.log that
        /// goes with the run report.
        /// </summary>
        public static void LogpacketData(List<iMsg> msgs, string testName)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("#### " + testName + " " + GetCurrentDateAndTimewithcoln() + " ####");
                if (msgs != null)
                {
                    foreach (iMsg msg in msgs.ToList())
                        sb.AppendLine(FormatTime(msg.dStartTime, Units.GetOptimumUnits) + "\t" + msg.MsgDesc);
                }
                File.WriteAllText(GetPacketLogPath(testName), sb.ToString());
                string sessionLog = FWAppObj.FWHost.AppDataFolder + "LogFiles\\packetData.log";
                File.AppendAllText(sessionLog, sb.ToString());
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "ModuleHelper -> LogpacketData()" + ex);
            }
        }

        /// <summary>
        /// After each test the decoded data of that test is no longer needed in memory.
        /// </summary>
        public static void HandleMemoryLeak()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        #endregion

        #region Test tables

        private static Dictionary<QIAppMode, List<TestCaseDetails>> m_C3Tests = null;
        private static Dictionary<QIAppMode, List<TestCaseDetails>> m_C3Tests_V1_3 = null;
        private static Dictionary<QIAppMode, List<TestCaseDetails>> m_C3Tests_V1_3_3 = null;
        private static Dictionary<QIAppMode, List<TestCaseDetails>> m_PpdeTests = null;
        private static Dictionary<QIAppMode, List<TestCaseDetails>> m_Ppde_2_0Tests = null;

        /// <summary>
        /// Builds one row per test of a table: display name from the member's Description, the
        /// member name as test id, and the power profile from its DefaultValue. Rows go under the
        /// mode given for their profile (EPP-only and BPP-only tests have a mode of their own where
        /// the version has one).
        /// </summary>
        private static Dictionary<QIAppMode, List<TestCaseDetails>> BuildTable(ComplianceTestEnum[] table, TestGroup group,
            QIAppMode commonMode, QIAppMode eppMode, QIAppMode bppMode)
        {
            Dictionary<QIAppMode, List<TestCaseDetails>> result = new Dictionary<QIAppMode, List<TestCaseDetails>>();
            foreach (ComplianceTestEnum test in table)
            {
                SupportedPowerProfile profile = (SupportedPowerProfile)EnumHelper.GetEnumDefaultValue(test);
                QIAppMode mode = commonMode;
                if (profile == SupportedPowerProfile.EPP_Only)
                    mode = eppMode;
                else if (profile == SupportedPowerProfile.BPP_Only)
                    mode = bppMode;

                TestCaseDetails row = new TestCaseDetails(test, EnumHelper.GetEnumDescription(test), group, test.ToString(), false, mode);
                row.TestResultObject.iSupportProfile = profile;
                if (!result.ContainsKey(mode))
                    result.Add(mode, new List<TestCaseDetails>());
                result[mode].Add(row);
            }
            return result;
        }

        /// <summary>
        /// The Qi v1.2.4 tests (run by QiTestEngine). With createNew false the rows built before
        /// are returned with their selection and results.
        /// </summary>
        public static Dictionary<QIAppMode, List<TestCaseDetails>> Get_All_C3Tests(bool createNew)
        {
            if (createNew || m_C3Tests == null)
            {
                m_C3Tests = BuildTable(C3TestsTable, TestGroup.BASE_STATION_TEST_CASES,
                    QIAppMode.APP_ALL_V1_2_Only_1F_TX, QIAppMode.APP_ALL_V1_2_Only_1F_TX, QIAppMode.APP_ALL_V1_2_Only_1F_TX);
                TestCaseListv124 = m_C3Tests.Values.SelectMany(x => x).ToList();
            }
            return m_C3Tests;
        }

        /// <summary>
        /// The Qi v1.3 tests (run by QItestEngine1_3).
        /// </summary>
        public static Dictionary<QIAppMode, List<TestCaseDetails>> Get_All_C3Tests_V1_3(bool createNew)
        {
            if (createNew || m_C3Tests_V1_3 == null)
            {
                m_C3Tests_V1_3 = BuildTable(C3Tests_V1_3Table, TestGroup.V_1_3_TEST_CASES,
                    QIAppMode.APP_CTS_V1_3_COMMON, QIAppMode.APP_CTS_V1_3_EPP, QIAppMode.APP_CTS_V1_3_BPP);
                TestCaseListv1_3 = m_C3Tests_V1_3.Values.SelectMany(x => x).ToList();
            }
            return m_C3Tests_V1_3;
        }

        /// <summary>
        /// The Qi v1.3.3 tests (run by QItestEngine1_3_3).
        /// </summary>
        public static Dictionary<QIAppMode, List<TestCaseDetails>> Get_All_C3Tests_V1_3_3(bool createNew)
        {
            if (createNew || m_C3Tests_V1_3_3 == null)
                m_C3Tests_V1_3_3 = BuildTable(C3Tests_V1_3_3Table, TestGroup.V_1_3_3_TEST_CASES,
                    QIAppMode.APP_STATIC_LD_1_3_COMMON, QIAppMode.APP_STATIC_LD_1_3_EPP, QIAppMode.APP_STATIC_LD_1_3_BPP);
            return m_C3Tests_V1_3_3;
        }

        /// <summary>
        /// The PPDE v1.1 tests (run by QiTestEngine_PPDE).
        /// </summary>
        public static Dictionary<QIAppMode, List<TestCaseDetails>> Get_All_PpdeTests(bool createNew)
        {
            if (createNew || m_PpdeTests == null)
                m_PpdeTests = BuildTable(PpdeTestsTable, TestGroup.NONE,
                    QIAppMode.Quavilor_PPDE, QIAppMode.Quavilor_PPDE, QIAppMode.Quavilor_PPDE);
            return m_PpdeTests;
        }

        /// <summary>
        /// The PPDE v2.0 tests (run by QiTestEngine_PPDE_2_0).
        /// </summary>
        public static Dictionary<QIAppMode, List<TestCaseDetails>> Get_All_Ppde_2_0Tests(bool createNew)
        {
            if (createNew || m_Ppde_2_0Tests == null)
                m_Ppde_2_0Tests = BuildTable(Ppde_2_0TestsTable, TestGroup.NONE,
                    QIAppMode.Quavilor_PPDE_2_0, QIAppMode.Quavilor_PPDE_2_0, QIAppMode.Quavilor_PPDE_2_0);
            return m_Ppde_2_0Tests;
        }

        /// <summary>
        /// Sorts v1.3 tests into the chapters of the test specification by the chapter number their
        /// name starts with (TD_8_1_2_... is chapter 8.1). Two tests carry no number: the
        /// mechanical check belongs to 5.1, the TPR4 end-of-power check to 8.4. Chapters without
        /// tests are left out; the order of the tests is kept.
        /// </summary>
        public static Dictionary<V13_CTS_TestGroup, List<TestCaseDetails>> filterV13Testcases(List<TestCaseDetails> testCases)
        {
            Dictionary<V13_CTS_TestGroup, List<TestCaseDetails>> result = new Dictionary<V13_CTS_TestGroup, List<TestCaseDetails>>();
            foreach (V13_CTS_TestGroup chapter in Enum.GetValues(typeof(V13_CTS_TestGroup)))
                result.Add(chapter, new List<TestCaseDetails>());

            foreach (TestCaseDetails test in testCases)
            {
                string name = test.TestCaseEnum.ToString();
                V13_CTS_TestGroup chapter;
                Match m = Regex.Match(name, @"^TD_(\d+)_(\d+)_");
                if (m.Success && Enum.TryParse("TD_" + m.Groups[1].Value + "_" + m.Groups[2].Value, out chapter))
                    result[chapter].Add(test);
                else if (name.StartsWith("Mechanical_Test"))
                    result[V13_CTS_TestGroup.TD_5_1].Add(test);
                else if (name == "TPR4")
                    result[V13_CTS_TestGroup.TD_8_4].Add(test);
            }
            foreach (V13_CTS_TestGroup chapter in result.Keys.ToList())
                if (result[chapter].Count == 0)
                    result.Remove(chapter);
            return result;
        }

        #endregion

        #region PRMC, BDI and power

        private static readonly Random m_Random = new Random();

        /// <summary>
        /// Reads the PRMC pool from its hex text ("010E", or several separated by ',' or ' ').
        /// </summary>
        public static void GetPRMCfromdata(string prmcText)
        {
            List<ushort> codes = new List<ushort>();
            if (!string.IsNullOrEmpty(prmcText))
            {
                foreach (string part in prmcText.Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    ushort code;
                    string hex = part.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? part.Substring(2) : part;
                    if (ushort.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out code))
                        codes.Add(code);
                }
            }
            PRMCcode = codes;
        }

        /// <summary>
        /// One code of the PRMC pool, picked at random for each test start; 0 when the pool is
        /// empty.
        /// </summary>
        public static ushort GetRandomPRMC()
        {
            if (PRMCcode.Count == 0)
                return 0;
            return PRMCcode[m_Random.Next(PRMCcode.Count)];
        }

        /// <summary>
        /// Maps the potential power set for the device (in watts) onto the class the test cases
        /// compare against.
        /// </summary>
        public static void updatePowentialPowervalue()
        {
            potentialPower = (PotentialPower)PotentialPowerValue;
        }

        #endregion
    }

    /// <summary>
    /// The potential power of the device under test; the value is the power in whole watts
    /// (7.5 W is 7), so the test cases may compare it as a number.
    /// </summary>
    public enum PotentialPower
    {
        NONE = 0,
        TwoToFiveWatts = 2,
        V1_2_WITH_FOLD_POWER_ABOVE_5W = 5,
        Watt_7_5 = 7,
        Power15W = 15,
    }

    /// <summary>
    /// One entry per executed test: its details and the trace file of its signals.
    /// </summary>
    public class ResultsKeeperInfo
    {
        public TestCaseDetails updatedTestCaseDetails = null;
        public string updatedPath = "";
    }

    /// <summary>
    /// Which long-running operation started from the UI is in progress; the web API sets these
    /// and the engine clears them when a run ends.
    /// </summary>
    public class ButtonClickHelper
    {
        public bool FODStartTestCase = false;
        public bool GetCoilOptimumPosition = false;
        public bool StartCapture = false;
        public bool LoadRamp = false;
        public bool enableGetTestStatus = false;
        public bool readcaps = false;
        public bool readCertificate = false;
    }
}
