/*
 * Builds the data that the browser UI polls for and keeps the shared controller objects it reads
 * from. The private constructor, reached through GetControllerHelper, fills the static fields: the
 * engine, the tester controller, the auth API, the property bag and the temperature lock object.
 * Every later static method reads these fields, so GetControllerHelper must be read before any
 * method that touches C2Engine, C3Controller or m_tempbuffer. UpdateBucket is the entry point. It
 * gathers the message box, a test result tree, channel plots, CC line packets, status text and
 * temperatures into one dictionary keyed by PolingBucketEnum. The tree is built from the MOI test
 * lists or from the results keeper, and its pass/fail counts are written into
 * ModuleHelper.TestResultSummary. The temperature readers store the latest values and a running
 * maximum in QIHelper statics.
 */
using AppFrameWork;
using C3BrowserApp.Models;
using PelvoTec.DataPoints;
using TelroTra;
using TeldeVio;
using QiDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using C3WebApp.Models;
using static TeldeVio.QIHelper;

namespace C3WebApp.Helpers

{
    public partial class ControllerHelper
    {
            #region public variables
            /// <summary>
            /// The controller
            /// </summary>
            public static Qi_Controller C3Controller;
        /// <summary>
        /// The testers l_ controller
        /// </summary>
        public static QI_Engine C2Engine;
        /// <summary>
        /// The firmware update manager.
        /// </summary>
        public static FirmwareUpdateManager FirmwareUpdateManager;
            /// <summary>
            /// The authcontroller
            /// </summary>
            public static AuthenticationAPI Authcontroller;
            /// <summary>
            /// The property bag
            /// </summary>
            public static PropertyBag PropertyBag;
            /// <summary>
            /// The singleton instance
            /// </summary>
            private static ControllerHelper _instance;
            /// <summary>
            /// The configuration q ipackets.
            /// </summary>
            public static QiControllerInfoModel ConfigQIpackets;
        /// <summary>
        /// Lock object for ReadTemperatureValues. It is assigned only in the constructor, so it
        /// stays null until GetControllerHelper has been read for the first time.
        /// </summary>
        public static object m_tempbuffer;

        #endregion

        /// <summary>
        /// Signal read by the scope branch of GetAllChannelData. That branch reads RecordLength,
        /// SampleRate, MinValue and MaxValue from it without a null check. The other branch of
        /// GetAllChannelData sets it back to null.
        /// </summary>
        public static ISignal TekScopewfmFIle;

        /// <summary>
        /// Start of the last scope plot, after the ×10^8 scaling in GetAllChannelData. It is
        /// written on every pass through the scope branch.
        /// </summary>
        public static long TekStartTime;
        /// <summary>
        /// End of the last scope plot, on the same ×10^8 scale as TekStartTime.
        /// </summary>
        public static long TekStopTime;
        public static bool TestCaseSkip;
        #region Constructor

        /// <summary>
        /// Prevents a default instance of the <see cref="ControllerHelper"/> class from being created.
        /// </summary>
        private ControllerHelper()
        {
                // The engine must be created first, because the controller on the next line is
                // taken from the engine's objtesterComm.objTester.
                C2Engine = new QI_Engine();
                C3Controller = C2Engine.objtesterComm.objTester;
                FirmwareUpdateManager = new FirmwareUpdateManager();
                Authcontroller = new AuthenticationAPI();
                ConfigQIpackets = new QiControllerInfoModel();
                // Taken from the framework host, so FWAppObj.FWHost must already exist when the
                // singleton is first built.
                PropertyBag = FWAppObj.FWHost.PropertyBag;
                m_tempbuffer = new object();
        }
        /// <summary>
        /// Gets the get controller helper.
        /// </summary>
        /// <value>The get controller helper.</value>
        public static ControllerHelper GetControllerHelper
        {
            get
            {
                // The instance is built on the first read only. Later reads return the same object
                // and do not recreate the static fields.
                if (_instance == null)
                {
                    _instance = new ControllerHelper();
                }
                return _instance;
            }
        }
        #endregion

        /// <summary>
        /// this will called periodically from JSON service controller to plot signal and chanels data
        /// and msg data as well if msg bucket is present in input
        /// </summary>
        /// <returns>Dictionary&lt;PolingBucketEnum, System.Object&gt;.</returns>
        public static Dictionary<PolingBucketEnum, Object> UpdateBucket()
        {
           
            
                // Both values stay 0. GetAllChannelData therefore gets stopTime 0, which makes its
                // scope branch cover the whole record. GetCCLinePackets gets 0 as its first
                // argument.
                double startTime = 0;
                double stopTime = 0;

                // update bucket contains all the packets in bucket required for ui update
                var updateBucket = new Dictionary<PolingBucketEnum, Object>();
                // The message box and the test execution tree are added on every poll, whatever
                // the host state.
                updateBucket.Add(PolingBucketEnum.MsgBox, GetMessageBox());
                // GetTestResults also refreshes ModuleHelper.TestResultSummary as a side effect of
                // building the tree.
                updateBucket.Add(PolingBucketEnum.TestExecution,GetTestResults());
               

                // Channel plots, CC line packets and test status are added only while a test run
                // is busy. In other states the UI receives none of these keys.
                if (FWAppObj.FWHost.HostState == HostState.BusyInRunmode)
                {
                    // 2000 is passed as the sample count for each channel's plot.
                    Dictionary<int, ShortDisplayPoint> channelData = GetAllChannelData(startTime, stopTime, 2000);
                    updateBucket.Add(PolingBucketEnum.AllChannelData, channelData);
                    
                    // Packets are requested from the index held in RTDataManager.m_lastQImsgIndex,
                    // with stop index 0 and the streaming flag set.
                    updateBucket.Add(PolingBucketEnum.CCLine, GetCCLinePackets(startTime, FWAppObj.FWHost.RTDataManager.m_lastQImsgIndex, 0, true));
                    updateBucket.Add(PolingBucketEnum.TestStatus, GetTestStatus());

                }
                // When the thermomux is not required, GetAmbientandCoilTemperatures takes its
                // branch that reports the cached QIHelper values without reading the controller.
                if (!ModuleHelper.IsThermomuxEnableReq)
                    updateBucket.Add(PolingBucketEnum.TempValues, GetAmbientandCoilTemperatures());
                // This is a second path that reads the controller directly. The ContainsKey guard
                // stops Dictionary.Add from throwing ArgumentException if the key was already
                // added above.
                if (QIHelper.IsCustomModeThermoMuxEnabled && !FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && !updateBucket.ContainsKey(PolingBucketEnum.TempValues))
                  updateBucket.Add(PolingBucketEnum.TempValues, ReadTemperatureValues());
                // Only the next statement, after the blank line, depends on this flag. The coil
                // optimum position is added only while GetCoilOptimumPosition is set.
                if (ModuleHelper.btnClickHelper.GetCoilOptimumPosition)

                updateBucket.Add(PolingBucketEnum.CoilOptimumPosition, QIHelper.CoilOptimumPosition);
                // Additional information is added on every poll, after all the conditional keys.
                updateBucket.Add(PolingBucketEnum.GetAdditionalInformation, GetAdditionalInformation());
                return updateBucket;
           
        }



        /// <summary>
        /// Gets the message to show in the UI and sends a toast notification
        /// when the application is not active.
        /// </summary>
        /// <returns>WebUIMessage.</returns>
        public static WebUIMessage GetMessageBox()
        {
            // The host's API and run state are copied into the message before it is returned, so
            // the UI sees the current state with each poll.
            if (FWAppObj.FWHost.UIMessage != null)
            {
                FWAppObj.FWHost.UIMessage.IsAppModeAPI = FWAppObj.FWHost.Host_APIState;
                FWAppObj.FWHost.UIMessage.AppState = FWAppObj.FWHost.HostState;
            }
            // A new toast helper is created on every call. It is used either to send a toast or to
            // clear the toast history.
            var toastasset = new ToastNotificationclass();
            // A null message is treated as not valid and goes to the else branch.
            if (FWAppObj.FWHost.UIMessage?.IsValid ?? false)
            {
                // Toasts are sent only while the application is not active, and at most once every
                // 30 seconds. For example, a poll 20 s after the last toast sends nothing, while
                // one 31 s after sends and restarts the clock.
                if (!FWAppObj.FWHost.IsApplicationActive)
                {
                    if ((DateTime.Now - FWAppObj.FWHost.ToastNotificatioActivetime).TotalSeconds > 30)
                    {
                        FWAppObj.FWHost.ToastNotificatioActivetime = DateTime.Now;
                        toastasset.sendToastNotificaitons(FWAppObj.FWHost.UIMessage.Message);

                    }
                }
                // A valid message is returned whether or not a toast was sent.
                return FWAppObj.FWHost.UIMessage;
            }
            else
            {
                // With no valid message, the toast history is cleared and any message object is
                // marked invalid. The return value may be null.
                toastasset.clearHistory();
                if (FWAppObj.FWHost.UIMessage != null)
                    FWAppObj.FWHost.UIMessage.IsValid = false;
                return FWAppObj.FWHost.UIMessage;
            }
        }


        /// <summary>
        /// this function will take all the packets form DTP , bt engines and hardware server
        ///finally it will return only packet which has not received earlier.
        /// </summary>
        /// <returns>List&lt;CClinePacket&gt;.</returns>
        public static List<CClinePacket> GetCCLinePackets(double stopTime, int lastPacketIndex,int StopIndex = 0,bool IsstreamingbucketPol = false)
        {
                // The empty list is replaced by the engine's out argument.
                var ccLinePacketList = new List<QIPktData>();
                C2Engine.GetCCLinePacketDetails(lastPacketIndex, StopIndex, out ccLinePacketList, IsstreamingbucketPol);

                // Each engine packet is wrapped in a CClinePacket, one for one, in the order the
                // engine returned them.
                List<CClinePacket> ccLinePackets = ccLinePacketList.Select(packet => new CClinePacket(packet)).ToList();
                // The packet count is logged only when the ExecutionLogFile property is set.
                if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.ExecutionLogFile))
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "PlotControl(Broswerapp): CClinePacket COunt: " + ccLinePacketList.Count.ToString());
                return ccLinePackets;

        }
        /// <summary>
        /// Gets the plot data of all signal channels, or of the loaded scope file.
        /// </summary>
        /// <returns>Dictionary{System.Int32, ShortDisplayPoint}.</returns>
        public static Dictionary<int, ShortDisplayPoint> GetAllChannelData(double startTime, double stopTime , int numberOfSamples)
        {
            // Keys are channel numbers. The scope branch uses the single key 19.
            Dictionary<int, ShortDisplayPoint> channelData = new Dictionary<int, ShortDisplayPoint>();

            // The scope file is plotted only when one is loaded and the host is waiting in run
            // mode. Its packet store is emptied so that no CC line packets are shown alongside it.
            if (FWAppObj.FWHost.isTekScopeFile && FWAppObj.FWHost.HostState == HostState.WaitingInRunmode)
            {
                FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.Clear();
                // The end time is RecordLength × SampleRate. For example, 1000 samples × 0.001
                // gives 1.0, which becomes 100000000 after the ×10^8 scaling below.
                var AbsoluteEndTime = TekScopewfmFIle.RecordLength * TekScopewfmFIle.SampleRate;

                ShortDisplayPoint oSignal = new ShortDisplayPoint();
                oSignal.DisplayDataChunk.AddRange(GetDisplaySeries(startTime, stopTime));
                // The Y range is widened by 0.5 on each side, then rounded outwards to whole
                // numbers. For example, a minimum of 2.3 gives Floor(1.8) = 1, and a maximum of
                // 7.0 gives Ceiling(7.5) = 8.
                oSignal.YaxisMin = (int)Math.Floor(TekScopewfmFIle.MinValue - .5);
                oSignal.YaxisMax = (int)Math.Ceiling(TekScopewfmFIle.MaxValue + .5);
                // A stop time of zero or less means the whole record, so the end comes from the
                // computed end time. Otherwise the caller's stop time is used.
                if (stopTime <= 0.0)
                {
                    oSignal.EndDataLongTime = (long)(AbsoluteEndTime *  Math.Pow(10, 8));
                    oSignal.AbsoluteEndTime = (long)(AbsoluteEndTime * Math.Pow(10, 8));
                }
                else
                {
                    oSignal.EndDataLongTime = (long)(stopTime * Math.Pow(10, 8));
                    oSignal.AbsoluteEndTime = (long)(stopTime * Math.Pow(10, 8));
                }
                // Start times use the same ×10^8 scaling and are then cast to long, which drops
                // any fraction.
                oSignal.StartDataLongTime = (long)(startTime * Math.Pow(10, 8));
                oSignal.AbsoluteStartTime = (long)(startTime * Math.Pow(10, 8));

                // The scaled bounds are kept in static fields so that other code can read the span
                // of the last scope plot.
                TekStartTime = oSignal.AbsoluteStartTime;
                TekStopTime = oSignal.AbsoluteEndTime;

                channelData[19] = oSignal;
            }
            else
            {
                // Clearing the scope signal here means it must be set again before the scope
                // branch runs, because that branch reads it without a check.
                TekScopewfmFIle = null;
                // One plot is added per channel number the engine reports. A repeated channel
                // number would make Dictionary.Add throw.
                var channelNumbers = C2Engine.GetSignalChannelNumbers();
                for (var i = 0; i < channelNumbers.Count; i++)
                {

                    // The same start time, stop time and sample count are passed for every
                    // channel.
                    channelData.Add(channelNumbers[i], C2Engine.GetSignalPlotDetails(channelNumbers[i], startTime, stopTime, numberOfSamples));
                }
            }
            // The channel count is logged only when the ExecutionLogFile property is set.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.ExecutionLogFile))
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "PlotControl(Broswerapp): Channel Count: " + channelData.Count.ToString());
            return channelData;

        }
        /// <summary>
        /// Gets the test status.
        /// </summary>
        /// <returns>Dictionary&lt;System.String, System.String&gt;.</returns>
        public static Dictionary<string, string> GetTestStatus()
        {
            // Keys are display labels. Signal strength values are formatted as "value (voltageV)",
            // for example "45 (3.2V)".
            var TestStatus = new Dictionary<string, string>();
            // Outside custom mode, the current step is shown only when the coil optimum button is
            // off. Signal strength appears either with voltages or as a bare value.
            if (!EnabledCustomMode)
            {
                if (!EnableCoiloptimumPositionbtn)
                    TestStatus.Add("Test Status", StatusWindow.TestCurrentstep);
                TestStatus.Add("Status", StatusWindow.Status);
                if (EnableCoiloptimumPositionbtn)
                {
                    TestStatus.Add("SignalStrength", (StatusWindow.signalStrengthValue.ToString() + " (" + StatusWindow.SignalStrengthVoltage.ToString() + "V)"));
                    TestStatus.Add("MaxSignalStrength", (StatusWindow.MaxSignalStrengthValue.ToString() + " (" + StatusWindow.MaxSignalStrengthVoltage.ToString() + "V)"));
                }
                else
                    TestStatus.Add("SignalStrength", (StatusWindow.signalStrengthValue.ToString()));
            }
            else
            {

                // In custom mode there is no step entry, and signal strength keys appear only when
                // the coil optimum button is on.
                TestStatus.Add("Status", StatusWindow.Status);
                if (EnableCoiloptimumPositionbtn)
                {
                    TestStatus.Add("SignalStrength", (StatusWindow.signalStrengthValue.ToString() + " (" + StatusWindow.SignalStrengthVoltage.ToString() + "V)"));
                    TestStatus.Add("MaxSignalStrength", (StatusWindow.MaxSignalStrengthValue.ToString() + " (" + StatusWindow.MaxSignalStrengthVoltage.ToString() + "V)"));
                }
            }
            return TestStatus;
        }
        /// <summary>
        /// Gets the test results.
        /// </summary>
        /// <returns>TestExecutionPollModel.</returns>
        public static TestExecutionPollModel GetTestResults()
        {
            List<TestResultsModel> response;
            // The tree must be built before the initializer below reads
            // ModuleHelper.TestResultSummary, because building the tree updates those counts.
            response = CreateTestResultsTree();

            TestExecutionPollModel temp = new TestExecutionPollModel()
            {
                TestResults = response,
                AppStatus = new StatusModel (FWAppObj.FWHost.HostState, FWAppObj.FWHost.EthernetConnectionStatus),
                Summary = ModuleHelper.TestResultSummary
            };

            return temp;
        }

        /// <summary>
        /// Gets the ambient and coil temperatures.
        /// </summary>
        /// <returns>FODTestExecustionModel.</returns>
        public static FODTestExecustionModel GetAmbientandCoilTemperatures()
        {
            // The thermomux branch reads the controller. The other branch only reports values
            // cached in QIHelper.
            List<float> tempvalue = new List<float>();
            FODTestExecustionModel Temp = new FODTestExecustionModel();
            // Channels 1 and 2 are cast to ThermoMuxChannel. tempvalue[0] becomes the ambient
            // value and tempvalue[1] the coil value.
            List<int> channelNumbers = new List<int>() { 1, 2 };
            if (ModuleHelper.IsThermomuxEnableReq) 
            { 
                try
                {
                    // When temperature data is enabled, the read is handed to
                    // ReadTemperatureValues, which takes the lock. Otherwise the thermomux is
                    // configured first and the controller is read here without the lock.
                    if(FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        return ReadTemperatureValues();
                    else if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        C3Controller.ConfigureThermoMux(true);
                    // The reading is returned as a list of floats, indexed by channel position.
                    tempvalue = C3Controller.GetCurrentTempValues();

                    // Any non-empty list is indexed at both 0 and 1. A single value makes
                    // tempvalue[1] throw, and the catch below then returns Temp with only the
                    // fields set so far.
                    if (tempvalue.Count > 0)
                    {
                        TemperatureValue _tempvalues = new TemperatureValue();
                        Channels ChannelVals = new Channels();
                        for (int i = 0; i < channelNumbers.Count; i++)
                        {
                            ChannelValue _Value = new ChannelValue();
                            _Value.Chnl = (ThermoMuxChannel)channelNumbers[i];
                            _Value.ChnlVal = tempvalue[i];
                            _tempvalues.Tvalues.Add(_Value);
                            if (_Value.Chnl == ThermoMuxChannel.ThermoMuxChannel1)
                                ChannelVals.Channel1 = _Value.ChnlVal;
                            if (_Value.Chnl == ThermoMuxChannel.ThermoMuxChannel2)
                                ChannelVals.Channel2 = _Value.ChnlVal;
                        }
                        // MaxTemp is a running maximum of the coil channel across calls. It is
                        // kept before the rounding on the following lines.
                        QIHelper.MaxTemp = Math.Max(ChannelVals.Channel2, QIHelper.MaxTemp);
                        // Values are rounded to two places before they are cached. For example,
                        // 25.456 is stored as 25.46.
                        QIHelper._AMbTemp = (float)Math.Round(ChannelVals.Channel1, 2);
                        QIHelper._Coiltemp = (float)Math.Round(ChannelVals.Channel2, 2);
                        Temp.AmbientTemp = QIHelper._AMbTemp;
                        Temp.CoilTemp = QIHelper._Coiltemp;
                    }
                    else
                    {
                        // An empty reading repeats the last cached ambient and coil values.
                        Temp.AmbientTemp = QIHelper._AMbTemp;
                        Temp.CoilTemp = QIHelper._Coiltemp;
                    }
                    Temp.CurrentLoad = QIHelper._dCurrentLoad;
                    Temp.MaxTemp = (float)Math.Round(QIHelper.MaxTemp, 2);
                }
                catch(Exception)
                {
                }
            }
            else
            {
                // The cached values are rounded to two places. MaxTemp then takes the larger of
                // the rounded coil value and the previous maximum.
                Temp.AmbientTemp=(float)Math.Round(QIHelper._AMbTemp, 2);
                Temp.CoilTemp =(float)Math.Round(QIHelper._Coiltemp, 2);
                QIHelper.MaxTemp = Math.Max(Temp.CoilTemp, QIHelper.MaxTemp);
                Temp.MaxTemp = (float)Math.Round(QIHelper.MaxTemp, 2);
                Temp.CurrentLoad = QIHelper._dCurrentLoad;
                Temp.MaxTemp = (float)Math.Round(QIHelper.MaxTemp, 2);
            }
            return Temp;
        }
        /// <summary>
        /// Reads the current temperature values from the controller.
        /// </summary>
        /// <returns>FODTestExecustionModel.</returns>
        public static FODTestExecustionModel ReadTemperatureValues()
        {
            // Parses the reading the same way as the thermomux branch of
            // GetAmbientandCoilTemperatures. The read and the QIHelper updates happen inside the
            // m_tempbuffer lock, so callers of this method run them one at a time.
            List<float> tempvalue = new List<float>();
            List<int> channelNumbers = new List<int>() { 1, 2 };
            FODTestExecustionModel Temp = new FODTestExecustionModel();
            try
            {
                lock (m_tempbuffer)
                { 
                    tempvalue = C3Controller.GetCurrentTempValues();

                    // As in the other reader, any non-empty list is indexed at 0 and 1.
                    if (tempvalue.Count > 0)
                    {
                        TemperatureValue _tempvalues = new TemperatureValue();
                        Channels ChannelVals = new Channels();
                        for (int i = 0; i < channelNumbers.Count; i++)
                        {
                            ChannelValue _Value = new ChannelValue();
                            _Value.Chnl = (ThermoMuxChannel)channelNumbers[i];
                            _Value.ChnlVal = tempvalue[i];
                            _tempvalues.Tvalues.Add(_Value);
                            if (_Value.Chnl == ThermoMuxChannel.ThermoMuxChannel1)
                                ChannelVals.Channel1 = _Value.ChnlVal;
                            if (_Value.Chnl == ThermoMuxChannel.ThermoMuxChannel2)
                                ChannelVals.Channel2 = _Value.ChnlVal;
                        }
                        // The running coil maximum is shared with GetAmbientandCoilTemperatures
                        // through QIHelper.MaxTemp.
                        QIHelper.MaxTemp = Math.Max(ChannelVals.Channel2, QIHelper.MaxTemp);
                        QIHelper._AMbTemp = (float)Math.Round(ChannelVals.Channel1, 2);
                        QIHelper._Coiltemp = (float)Math.Round(ChannelVals.Channel2, 2);
                        Temp.AmbientTemp = QIHelper._AMbTemp;
                        Temp.CoilTemp = QIHelper._Coiltemp;
                    }
                    else
                    {
                        // An empty reading returns the last cached values.
                        Temp.AmbientTemp = QIHelper._AMbTemp;
                        Temp.CoilTemp = QIHelper._Coiltemp;
                    }
                    Temp.CurrentLoad = QIHelper._dCurrentLoad;
                    Temp.MaxTemp = (float)Math.Round(QIHelper.MaxTemp, 2);
                }
            }
            catch (Exception)
            {
            }
            // If an exception occurs, whatever fields were filled before it are returned.
            return Temp;
        }
        /// <summary>
        /// Creates the test results tree.
        /// </summary>
        /// <returns>System.Collections.Generic.List&lt; Models.TestResultsModel &gt;.</returns>
        private static List<TestResultsModel> CreateTestResultsTree()
        {
            // These counters feed TestResultSummary. A RUNNING test is counted in none of them.
            int PassCount = 0, FailCount = 0, notExecutedCount = 0, InconclusiveCount = 0, NotSelectedCount = 0;
            List<TestResultsModel> result = new List<TestResultsModel>();

            // While a trace load has asked for results to be cleared and the host is waiting in
            // run mode, an empty tree and all-zero counts are returned.
            if (ModuleHelper.clearTestResultsForLoadTrace && FWAppObj.FWHost.HostState == HostState.WaitingInRunmode)
            {
                ModuleHelper.TestResultSummary.AddTestResultsCount(PassCount, FailCount, InconclusiveCount, notExecutedCount, NotSelectedCount);
                return result;
            }
            else
            {
                // The clear request is dropped once this branch runs, that is, as soon as the flag
                // is unset or the host is no longer waiting in run mode.
                ModuleHelper.clearTestResultsForLoadTrace = false;
                // Each MOI key becomes one parent node, and only selected test cases become its
                // children.
                foreach (QIAppMode a in ModuleHelper.AllMoiTestList.Keys)
                {
                    TestResultsModel moiTest = new TestResultsModel()
                    {
                        DisplayString = EnumHelper.GetEnumDescription(a),
                        Id = a.ToString(),
                        Result = TestResult.NA,
                        Children = new List<TestResultsModel>()
                    };
                    List<TestCaseDetails> p = ModuleHelper.AllMoiTestList[a];
                    for (int i = 0; i < p.Count; i++)
                    {
                        if (p[i].IsSelected)
                        {
                            TestResultsModel test = new TestResultsModel(p[i].TestId, p[i].TestResultObject, p[i].BRIVATRAPlotTraceLoc);
                            // While a run is busy, the test that is executing now is shown as
                            // RUNNING, whatever result it held before.
                            if (FWAppObj.FWHost.HostState == HostState.BusyInRunmode)
                            {
                                if (ModuleHelper.PresentExecuTestEnum == p[i].TestCaseEnum)
                                {
                                    test.Result = TestResult.RUNNING;
                                }
                            }
                            // NA results count as not selected. Any result other than PASS, FAIL,
                            // INCONCLUSIVE, NA or RUNNING counts as not executed.
                            if (test.Result == TestResult.PASS)
                                PassCount++;
                            else if (test.Result == TestResult.FAIL)
                                FailCount++;
                            else if (test.Result == TestResult.INCONCLUSIVE)
                                InconclusiveCount++;
                            else if (test.Result == TestResult.NA)
                                NotSelectedCount++;
                            else if (test.Result != TestResult.RUNNING)
                                notExecutedCount++;

                            // The parent's result rolls up child by child through
                            // UpdateMoiTestResult, starting from NA.
                            moiTest.Result = UpdateMoiTestResult(moiTest.Result, test.Result);

                            moiTest.Children.Add(test);
                        }
                    }
                    // An MOI with no selected tests is left out of the tree.
                    if (moiTest.Children.Count > 0)
                        result.Add(moiTest);
                }
                // With no MOI lists, at most one synthetic parent and child pair is built. The
                // summary is zeroed directly, and the loop counts passed below are all zero.
                if (ModuleHelper.AllMoiTestList.Keys.Count == 0)
                {
                    // These two test IDs get the fixed Ids NonMoiBusyStateParent and
                    // NonMoiBusyStateChild. The capture file is DirSignalPath plus the ID plus
                    // ".grltrace", for example DirSignalPath + "QiSignalCapture.grltrace".
                    if (QIHelper.CurrentTestID == "QiSignalCapture" || QIHelper.CurrentTestID == "FODtestCaseManualExecution")
                    {
                        TestResultsModel moiTest = new TestResultsModel()
                        {
                            DisplayString = QIHelper.CurrentTestID,
                            Id = "NonMoiBusyStateParent",
                            CaptureFileName = ModuleHelper.DirSignalPath + QIHelper.CurrentTestID + ".grltrace",
                            Result = TestResult.PASS,
                        };
                        TestResultsModel test = new TestResultsModel
                        {
                            DisplayString = QIHelper.CurrentTestID,
                            Id = "NonMoiBusyStateChild",
                            CaptureFileName = ModuleHelper.DirSignalPath + QIHelper.CurrentTestID + ".grltrace",
                            Result = TestResult.PASS
                        };
                        moiTest.Children.Add(test);
                        result.Add(moiTest);
                    }
                    else if (QIHelper.CurrentTestID != "")
                    {
                        TestResultsModel moiTest = new TestResultsModel()
                        {
                            DisplayString = QIHelper.CurrentTestID,
                            Id = "",
                            CaptureFileName = ModuleHelper.DirSignalPath + QIHelper.CurrentTestID + ".grltrace",
                            Result = TestResult.PASS,
                        };
                        TestResultsModel test = new TestResultsModel
                        {
                            DisplayString = QIHelper.CurrentTestID,
                            Id = "",
                            CaptureFileName = ModuleHelper.DirSignalPath + QIHelper.CurrentTestID + ".grltrace",
                            Result = TestResult.PASS
                        };
                        moiTest.Children.Add(test);
                        result.Add(moiTest);
                    }
                        
                    else if (ModuleHelper.TestObj_Waveform != null)
                    {
                        result = CreateTestResultForWaveform(ModuleHelper.TestObj_Waveform);
                    }
                    ModuleHelper.TestResultSummary.PassCount = 0;
                    ModuleHelper.TestResultSummary.RepeatLoop = "";
                    ModuleHelper.TestResultSummary.FailCount = 0;
                    ModuleHelper.TestResultSummary.InconclusiveCount = 0;
                    ModuleHelper.TestResultSummary.OtherCount = 0;
                    ModuleHelper.TestResultSummary.notExecutedCount = 0;
                    ModuleHelper.TestResultSummary.TotalTestCaseCount = 0;
                }
                // when ever system is in app mode by loading signal file then we need to clear old test results and create new test results tree from 
                //results keeper.so inside if statement 

                else if (FWAppObj.FWHost.HostState == HostState.WaitingInRunmode)
                {
                    result = CreateTestResultsFromResultsKeeper(ModuleHelper.resultsKeeper);
                    return result;
                }

                // Reached after the MOI loop when the host is not waiting in run mode, or in the
                // no-MOI case.
                ModuleHelper.TestResultSummary.AddTestResultsCount(PassCount, FailCount, InconclusiveCount, notExecutedCount, NotSelectedCount);
                return result;
            }
        }



        /// <summary>
        /// Creates the test results tree.
        /// </summary>
        /// <returns>System.Collections.Generic.List&lt; Models.TestResultsModel &gt;.</returns>
        public static List<TestResultsModel> CreateTestResultForWaveform(TestCaseDetails testCaseDetails)
        {
            // These local counters are not passed on to TestResultSummary.
            int PassCount = 0, FailCount = 0, notExecutedCount = 0, InconclusiveCount = 0;
            List<TestResultsModel> result = new List<TestResultsModel>();
            // A null test case gives an empty list.
            if (testCaseDetails != null)
            {
                string strMOIName = testCaseDetails.MoiEnumValue.ToString();
                TestResultsModel moiTest = new TestResultsModel()
                {
                    DisplayString = strMOIName != "NONE" ? strMOIName : testCaseDetails.MoiEnumValue.ToString(),
                    Id = testCaseDetails.MoiEnumValue.ToString(),
                    Result = TestResult.NA,
                    Children = new List<TestResultsModel>(),
                    CaptureFileName = ModuleHelper.DirSignalPath + @"SignalFile.grltrace"
                };
                TestResultsModel test = new TestResultsModel(testCaseDetails.TestId, testCaseDetails.TestResultObject, ModuleHelper.DirSignalPath + @"SignalFile.grltrace");
                // As in the main tree, the test that is executing now is shown as RUNNING while
                // the host is busy.
                if (FWAppObj.FWHost.HostState == HostState.BusyInRunmode)
                {
                    if (ModuleHelper.PresentExecuTestEnum == testCaseDetails.TestCaseEnum)
                    {
                        test.Result = TestResult.RUNNING;
                    }
                }
                if (test.Result == TestResult.PASS)
                    PassCount++;
                else if (test.Result == TestResult.FAIL)
                    FailCount++;
                else if (test.Result == TestResult.INCONCLUSIVE)
                    InconclusiveCount++;
                else if (test.Result != TestResult.NA && test.Result != TestResult.RUNNING)
                    notExecutedCount++;

                // The parent copies its single child's result directly instead of rolling it up.
                moiTest.Result = test.Result;
                moiTest.Children.Add(test);
                if (moiTest.Children.Count > 0)
                    result.Add(moiTest);
            }
            return result;
        }

        /// <summary>
        /// Creates the test results tree.
        /// </summary>
        /// <returns>System.Collections.Generic.List&lt; Models.TestResultsModel &gt;.</returns>
        public static List<TestResultsModel> CreateTestResultsFromResultsKeeper(List<ResultsKeeperInfo> resultsKeeper)
        {
            int PassCount = 0, FailCount = 0, NonSelectedCount = 0, InconclusiveCount = 0, notExecutedCount = 0;
            List<TestResultsModel> result = new List<TestResultsModel>();
            // A null keeper gives an empty tree, but the summary below is still set to all zeros.
            if (resultsKeeper != null)
            {
                List<QIAppMode> MOIList = new List<QIAppMode>();
                // The groups are taken from ModuleHelper.resultsKeeper, not from the argument.
                // Entries in the argument whose MOI is not in that list are left out.
                MOIList = GetAppModesFromResultKeeper();
                foreach (QIAppMode a in MOIList)
                {
                    string strMOIName = EnumHelper.GetEnumDescription(a);
                    TestResultsModel moiTest = new TestResultsModel()
                    {
                        Id = a.ToString(),
                        DisplayString = strMOIName != "NONE" ? strMOIName : a.ToString(),
                        Result = TestResult.NA,
                        Children = new List<TestResultsModel>()
                    };
                    // For each MOI the whole keeper is scanned, and the matching entries become
                    // children.
                    for (int i = 0; i < resultsKeeper.Count; i++)
                    {
                        if (resultsKeeper[i].updatedTestCaseDetails.MoiEnumValue == a)
                        {
                            // The capture file is named from the test case enum, for example
                            // DirSignalPath + "<TestCaseEnum>.grltrace".
                            TestResultsModel test = new TestResultsModel(resultsKeeper[i].updatedTestCaseDetails.TestId, resultsKeeper[i].updatedTestCaseDetails.TestResultObject, ModuleHelper.DirSignalPath + resultsKeeper[i].updatedTestCaseDetails.TestCaseEnum.ToString() + ".grltrace");
                            if (test.Result == TestResult.PASS)
                                PassCount++;
                            else if (test.Result == TestResult.FAIL)
                                FailCount++;
                            else if (test.Result == TestResult.INCONCLUSIVE)
                                InconclusiveCount++;
                            else if (test.Result == TestResult.NA)
                                NonSelectedCount++;
                            else if (test.Result != TestResult.RUNNING)
                                notExecutedCount++;
                            // Rolls up like the main tree. For example, two PASS entries under A
                            // and one FAIL under B give parent A as PASS, parent B as FAIL, and a
                            // total of 3.
                            moiTest.Result = UpdateMoiTestResult(moiTest.Result, test.Result);
                            moiTest.Children.Add(test);
                        }
                    }

                    if (moiTest.Children.Count > 0)
                        result.Add(moiTest);
                }
            }
            ModuleHelper.TestResultSummary.AddTestResultsCount(PassCount, FailCount, InconclusiveCount, notExecutedCount, NonSelectedCount);
            // The total is the sum of the five counters, so RUNNING entries are not included.
            ModuleHelper.TestResultSummary.TotalTestCaseCount = PassCount + FailCount + InconclusiveCount + notExecutedCount + NonSelectedCount;
            return result;
        }

        /// <summary>
        /// Lists each MOI found in the keeper entries once. A null ModuleHelper.resultsKeeper makes
        /// the foreach throw.
        /// </summary>
        public static List<QIAppMode> GetAppModesFromResultKeeper()
        {
            List<QIAppMode> MOIList = new List<QIAppMode>();
            foreach (ResultsKeeperInfo info in ModuleHelper.resultsKeeper)
                MOIList.Add(info.updatedTestCaseDetails.MoiEnumValue);
            // Distinct removes MOIs that appear in more than one keeper entry, so each MOI gets
            // one parent node.
            MOIList = MOIList.Distinct().ToList();
            return MOIList;
        }

        /// <summary>
        /// Updates the result of a MOI node from the result of one of its children.
        /// A failed node stays failed; an inconclusive node only turns to failed.
        /// </summary>
        /// <returns>TestResult.</returns>
        public static TestResult UpdateMoiTestResult(TestResult moiNode, TestResult childResult)
        {
            // A FAIL parent keeps FAIL. An INCONCLUSIVE parent changes only to FAIL. Any other
            // parent takes the child's result. For example, children PASS, INCONCLUSIVE, PASS give
            // INCONCLUSIVE, and children PASS, RUNNING give RUNNING.
            if (moiNode == TestResult.FAIL)
            {
            }
            else if (moiNode == TestResult.INCONCLUSIVE)
            {
                if (childResult == TestResult.FAIL)
                    moiNode = childResult;
                else
                    moiNode = TestResult.INCONCLUSIVE;
            }
            else
                moiNode = childResult;
            return moiNode;
        }


        /// <summary>
        /// Deletes the packet log file.
        /// </summary>
        public static async void DeletePacketLogFile()
        {
            // The method contains no await, so it runs to the end on the caller's thread. Any
            // exception, such as a file still in use, is swallowed.
            try
            {
                // The path is built by plain string concatenation, so the result depends on
                // whether AppDataFolder ends with a separator.
                var strpktFileloc = FWAppObj.FWHost.AppDataFolder + @"LogFiles\packetData.log";
                if (File.Exists(strpktFileloc))
                    File.Delete(strpktFileloc);
                // This path starts with a backslash, unlike the one above, so the two are joined
                // to AppDataFolder differently.
                var jsonFileLoc = FWAppObj.FWHost.AppDataFolder + @"\LogFiles\TempFile.json";
                if (File.Exists(jsonFileLoc))
                    File.Delete(jsonFileLoc);
            }
            catch (Exception)
            {
            }
        }
    }
}
