/*
 * Copies results captured during a test into the QiTestInfo report and defines the result
 * containers that tests build. In QI_TesterCommCfg, UpdateMeasurementInfo copies the measurement
 * list, UpdatePlotData turns each non-empty real-time data store into PlotData entries through
 * GetChanneldataAvgValue, and UpdateProtocolTrace turns captured QIMsg packets into ProtocolTrace
 * entries. fWApiResets reverts tester settings that QIHelper flags mark as changed.
 * QITestGrpResult, QISecTest and QITestResult form result trees in which adding a child folds its
 * result into the parent, and a FAIL, once recorded, is kept. ReturnStatus carries error text and
 * rerun state, and SupportedDevice holds device role flags.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using Newtonsoft.Json;
#endregion

namespace QiDataModel
{
    public partial class QI_TesterCommCfg
    {
        /// <summary>
        /// Fills plotObj in place for one channel: title, unit, start time, sample interval, one
        /// timestamp per chunk, and the channel's decoded samples. The samples are averaged in
        /// groups of iSubSampleratio, or copied raw when the ratio is -1. Any exception is logged
        /// and swallowed, leaving plotObj partly filled, and callers still add it to the report.
        /// </summary>
        private List<short> GetChanneldataAvgValue(List<RTDataChunk> rtDataChannel, PlotData plotObj, MeasurementChannels chnl, int iSubSampleratio = 50)
        {
            List<short> avgData = new List<short>();
            try
            {
                plotObj.Title = QiTestInfo.TestName;
                List<RTDataChunk> rtDataCollection = rtDataChannel;

                plotObj.Prefix = "None";
                plotObj.MeasurementName = chnl.ToString();
                // Channels other than the six listed here leave BaseUnit null.
                if (chnl == MeasurementChannels.Coil_Voltage || chnl == MeasurementChannels.RectVoltage)
                    plotObj.BaseUnit = "Volt";
                else if (chnl == MeasurementChannels.Coil_Current || chnl == MeasurementChannels.RectCurrent)
                    plotObj.BaseUnit = "Amps";
                else if (chnl == MeasurementChannels.CoilTemp || chnl == MeasurementChannels.RectTemp)
                    plotObj.BaseUnit = "degreeCelsius";
                // Uses the execution start time with millisecond precision and no time zone
                // suffix, so every plot of a run gets the same start time.
                plotObj.StartTime = ModuleHelper.executionStartTime.ToString("yyyy-MM-dd'T'HH:mm:ss.fff");

                List<double> arry = new List<double>();

                {
                    // The interval is the average of TicksPerSample over every chunk. For example,
                    // 4 chunks of 25 ticks each give 25 ticks, which are converted to time.
                    long totalticks = rtDataCollection.Sum(x => x.TicksPerSample) / Math.Max(1, rtDataCollection.Count);
                    string str = ModuleHelper.FormatTime(FWAppObj.FWHost.RTDataManager.GetTimeForTicks(totalticks), Units.MICRO);
                    str = System.Text.RegularExpressions.Regex.Replace(str, "[^0-9.]", "");
                    plotObj.SampleInterval = System.Convert.ToDouble(str);
                }
                List<double> allchannel = new List<double>();
                // Chunks with no channel entries are skipped entirely and add neither a timestamp
                // nor samples. For the other chunks, the channel's enum value is the index into
                // ChannelInfo, so a chunk with fewer entries throws and aborts the whole plot
                // through the catch.
                foreach (RTDataChunk rt in rtDataChannel)
                {
                    if (rt.ChannelInfo.Count > 0)
                    {
                        arry.Add(Math.Round(FWAppObj.FWHost.RTDataManager.GetTimeForTicks(rt.TimeStamp), 2));
                        allchannel.AddRange(FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)chnl, rt.ChannelInfo[(int)chnl].Data));
                    }
                }

                plotObj.Timestamp = arry.ToArray();
                // Averaging walks the decoded samples with a running count and sum. When the count
                // reaches the ratio, the group average is emitted and both are reset, and the
                // sample arriving at that moment joins no group. With a ratio of 2 and samples 1,
                // 2, 3, 4, 5, 6, the output is 1.5 and 4.5.
                if (iSubSampleratio != -1)
                {
                    int cnt = 0;
                    double sum = 0;
                    List<double> allsubchannel = new List<double>();
                    foreach (double i in allchannel)
                    {
                        if (cnt == iSubSampleratio)
                        {
                            allsubchannel.Add(sum / iSubSampleratio);
                            cnt = 0;
                            sum = 0;
                        }
                        else
                        {
                            cnt += 1;
                            sum += i;
                        }
                    }
                    // A trailing partial group is averaged over its own count, so leftovers 2, 4,
                    // 6 give 4. A trailing group whose samples sum to exactly zero is not emitted.
                    if (sum != 0)
                    {
                        if (cnt > 0)
                            allsubchannel.Add(sum / cnt);
                        else
                            allsubchannel.Add(sum / iSubSampleratio);
                    }

                    // Averaged values are rounded to two decimals, while the raw path below copies
                    // values unrounded.
                    plotObj.Value = new double[allsubchannel.Count];
                    for (int j = 0; j < allsubchannel.Count; j++)
                        plotObj.Value[j] = Math.Round(allsubchannel[j], 2);
                }
                else
                {
                    plotObj.Value = new double[allchannel.Count];
                    for (int j = 0; j < allchannel.Count; j++)
                        plotObj.Value[j] = allchannel[j];
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QITestcomm-> GetChanneldataAvgValue()" + ex);
            }
            return avgData;
        }

        /// <summary>
        /// When the measurement list is null or empty, QiTestInfo.Measurements keeps whatever it
        /// held before.
        /// </summary>
        private void UpdateMeasurementInfo()
        {
            if (m_MeasurementObj?.Count > 0)
            {
                QiTestInfo.Measurements = m_MeasurementObj.ToArray();
            }
        }

        /// <summary>
        /// Rebuilds QiTestInfo.PlotData with two plots per non-empty store, in this order: coil
        /// voltage, coil current, rectifier voltage, rectifier current, coil temperature, rectifier
        /// temperature. An empty store contributes nothing, so the positions of later plots shift.
        /// </summary>
        private void UpdatePlotData()
        {
            List<PlotData> arrPlotData = new List<PlotData>();
            if (FWAppObj.FWHost.RTDataManager.RTDataStore_Coil.Count > 0)
            {
                PlotData plotdataVoltage = new PlotData();
                // Coil and rectifier channels are averaged in groups of 200 samples.
                GetChanneldataAvgValue(FWAppObj.FWHost.RTDataManager.RTDataStore_Coil, plotdataVoltage, MeasurementChannels.Coil_Voltage, 200);
                arrPlotData.Add(plotdataVoltage);

                PlotData plotdataCurrent = new PlotData();
                GetChanneldataAvgValue(FWAppObj.FWHost.RTDataManager.RTDataStore_Coil, plotdataCurrent, MeasurementChannels.Coil_Current, 200);
                arrPlotData.Add(plotdataCurrent);
            }
            if (FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Count > 0)
            {
                PlotData plotdataVoltage = new PlotData();
                GetChanneldataAvgValue(FWAppObj.FWHost.RTDataManager.RTDataStore_Rect, plotdataVoltage, MeasurementChannels.RectVoltage, 200);
                arrPlotData.Add(plotdataVoltage);
                PlotData plotdataCurrent = new PlotData();
                GetChanneldataAvgValue(FWAppObj.FWHost.RTDataManager.RTDataStore_Rect, plotdataCurrent, MeasurementChannels.RectCurrent, 200);
                arrPlotData.Add(plotdataCurrent);
            }
            if (FWAppObj.FWHost.RTDataManager.RTDataStore_Temp.Count > 0)
            {
                PlotData plotTemp = new PlotData();
                // Both temperature plots read the same temperature store and differ only in
                // channel index; each is averaged in groups of 50.
                GetChanneldataAvgValue(FWAppObj.FWHost.RTDataManager.RTDataStore_Temp, plotTemp, MeasurementChannels.CoilTemp, 50);
                arrPlotData.Add(plotTemp);
                PlotData plotTemp1 = new PlotData();
                GetChanneldataAvgValue(FWAppObj.FWHost.RTDataManager.RTDataStore_Temp, plotTemp1, MeasurementChannels.RectTemp, 50);
                arrPlotData.Add(plotTemp1);
            }
            // This is assigned even when no store had data, so earlier plots are replaced by an
            // empty array.
            QiTestInfo.PlotData = arrPlotData.ToArray();
        }

        /// <summary>
        /// Rebuilds QiTestInfo.TestLogs from the captured messages, leaving out the two internal
        /// set-load message types. A null list makes Count throw before TestLogs is assigned, and
        /// the exception is logged.
        /// </summary>
        private void UpdateProtocolTrace(List<QIMsg> qimsgs)
        {
            try
            {

                // The array size and the FindAll filter use the same condition, so slot i matches
                // message i of the filtered list. Changing one condition without the other leaves
                // null slots or overruns the array.
                QiTestInfo.TestLogs = new ProtocolTrace[qimsgs.Count(x => x.msgType != ModuleHelper.InternalApiMsgType.I_SET_LOAD && x.msgType != ModuleHelper.InternalApiMsgType.I_SET_LOAD_W_COIN_DATA)];
                List<QIMsg> qimsgsList = qimsgs.FindAll(x => x.msgType != ModuleHelper.InternalApiMsgType.I_SET_LOAD && x.msgType != ModuleHelper.InternalApiMsgType.I_SET_LOAD_W_COIN_DATA);
                for (int i = 0; i < qimsgsList.Count; i++)
                {
                    ProtocolTrace prObj = new ProtocolTrace();
                    // dStartTime is treated as seconds after ModuleHelper.TestStartTime, so a
                    // message starting at 1.25 gets a timestamp 1.25 s after the test start.
                    TimeSpan timeSpan = TimeSpan.FromSeconds(qimsgsList[i].dStartTime);
                    DateTime convertedTime = ModuleHelper.TestStartTime.AddSeconds(timeSpan.TotalSeconds);
                    prObj.TimeStamp = convertedTime.ToString("yyyy-MM-ddTHH:mm:ss.fff");
                    // Packets default to Sent and become Received when the tester did not
                    // originate them.
                    prObj.OriginOfPacket = OriginOfPacketEnum.Sent;
                    if (!qimsgsList[i].IsTesterMsg)
                        prObj.OriginOfPacket = OriginOfPacketEnum.Received;

                    // Categories not listed here leave PacketType at its default value.
                    if (qimsgsList[i].msgCategory == MsgCategory.WPC_ASK || qimsgsList[i].msgCategory == MsgCategory.DP || qimsgsList[i].msgCategory == MsgCategory.PMA_ASK)
                        prObj.PacketType = PacketTypeEnum.ASK;
                    else if (qimsgsList[i].msgCategory == MsgCategory.WPC_FSK)
                        prObj.PacketType = PacketTypeEnum.FSK;
                    else if (qimsgsList[i].msgCategory == MsgCategory.WIRELESSPWRMGMT)
                        prObj.PacketType = PacketTypeEnum.BLE;
                    else if (qimsgsList[i].msgCategory == MsgCategory.PROTOCOL_NFC)
                        prObj.PacketType = PacketTypeEnum.NFC;
                    prObj.PacketSubType = qimsgsList[i].msgType;
                    // The duration is stop minus start, in the same seconds units, stored as text
                    // with default number formatting.
                    double elapsedtime = qimsgsList[i].dStopTime - qimsgsList[i].dStartTime;
                    prObj.PacketDescription = qimsgsList[i].msgType.ToString() + " " + qimsgsList[i].MsgDesc;
                    prObj.PacketDuration = elapsedtime.ToString();
                    // Packet bytes are widened to int one by one into a new array.
                    prObj.RawData = new int[qimsgsList[i].PktByteList.Count];
                    for (int j = 0; j < qimsgsList[i].PktByteList.Count; j++)
                        prObj.RawData[j] = qimsgsList[i].PktByteList[j];
                    QiTestInfo.TestLogs[i] = prObj;
                }
            }
            catch(Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "QITestcomm-> UpdateProtocolTrace()" + ex);
            }
        }

        /// <summary>
        /// Reverts the tester settings that QIHelper flags mark as changed, checking each flag on
        /// its own. Only the two FOD flags are cleared here; the other flags stay set, so another
        /// call repeats the same tester calls.
        /// </summary>
        public void fWApiResets()
        {
            if (QIHelper.resetConfigureRefQ_Factor)
                objTester.ConfigureRefQ_Factor(false, 0);

            if (QIHelper.resetConfigureResonanse_Freq)
                objTester.ConfigureResonanse_Freq(false, 0);

            if (QIHelper.EnableOverVoltage)
                objTester.EnableOverVoltage(false);

            if (QIHelper.IsFODTestEnabled)
                QIHelper.IsFODTestEnabled = false;
            if (QIHelper.isFODWithNoLoadRamp)
                QIHelper.isFODWithNoLoadRamp = false;

            // The multi-range offset is reset by calling it enabled, with three zero offsets and
            // three zero values.
            if (QIHelper.isMultiOffsetApiEnabled)
                objTester.rPMultiRangeOffset(true, new List<int>() { 0, 0, 0 }, new List<double>() { 0.00, 0.00, 0.00 });

            if (QIHelper.isRpSet)
                objTester.ForceRPPMode(false, 0);

            // Unlike the other resets, RP adjustment is applied again as enabled, with the stored
            // QIHelper start and stop values, rather than switched off.
            if (QIHelper.RP_Adjustment_Enabled)
                objTester.RPP_Adjustment(true, QIHelper.RPPStartMin_Positive_Negative, QIHelper.RPPStartMin_mW, QIHelper.RPPStopMin_Positive_Negative, QIHelper.RPPStoptMax_mW);

            if (QIHelper.isUserSetFodQf)
                objTester.UserDef_QFValue(false, 0);

            if (QIHelper.isUserSetFodRf)
                objTester.UserDef_RFValue(false, 0);
            if (QIHelper.isFastFskEnabled)
                objTester.FastFSKCycleConfiguration(CycleConfiguration.Default, false);

        }

    }
    /// <summary>
    /// Holds the roles a device supports, with one constructor for each way of describing a device.
    /// </summary>
    [Serializable]
    public class SupportedDevice
    {
        public bool IsCable;
        public bool IsProv;
        public bool IsCons;
        public bool IsPC;
        public bool IsCP;
        public bool IsDRP;
        public bool IsAltModeDevice;
        public bool IsAltModeUFP;
        public bool IsAltModeDFP;
        public bool IsType_C_SRC;
        public bool IsType_C_SNK;
        public bool IsType_C_DRP;

        public TestGroup TestGroup;
        /// <summary>
        /// Sets only the six basic role flags and clears TestGroup; the alternate mode and Type-C
        /// flags are left untouched.
        /// </summary>
        public void Init(bool isCab, bool isProv, bool isCons, bool isPC, bool isCP, bool isDRP)
        {
            IsCable = isCab;
            IsProv = isProv;
            IsCons = isCons;
            IsPC = isPC;
            IsCP = isCP;
            IsDRP = isDRP;

            TestGroup = TestGroup.NONE;
        }

        public SupportedDevice()
        {
            Init(false, false, false, false, false, false);
        }
        public SupportedDevice(bool isCab, bool isProv, bool isCons, bool isPC, bool isCP, bool isDRP)
        {
            Init(isCab, isProv, isCons, isPC, isCP, isDRP);
        }
        /// <summary>
        /// Used for DisplayPort Alternate Mode
        /// </summary>
        public SupportedDevice(bool isDpDfp, bool isDpUfp)
        {
            Init(false, false, false, false, false, false);
            IsAltModeUFP = isDpUfp;
            IsAltModeDFP = isDpDfp;
        }

        /// <summary>
        /// Used for Type-C port roles
        /// </summary>
        public SupportedDevice(bool isType_C_Src, bool isType_C_SNK, bool istype_C_DRP)
        {
            // These assignments survive the Init call that follows, because Init does not write
            // the Type-C flags.
            IsType_C_SRC = isType_C_Src;
            IsType_C_SNK = isType_C_SNK;
            IsType_C_DRP = istype_C_DRP;
            Init(false, false, false, false, false, false);
        }

    }

    /// <summary>
    /// Holds a group-level result, its test cases, and a display name derived from the TestGroup
    /// enum name.
    /// </summary>
    public class QITestGrpResult
    {
        public string Testgrpname = "";
        public string TestgrpDisplayName = "";
        public string TestNameDesc = "";
        public string TestIndexStr = "";
        public int TestIndex = 0;
        public TestResult TestResult = TestResult.NOT_SUPPORTED;
        public List<TestCaseDetails> TestList = new List<TestCaseDetails>();
        public TestGroup TestgrpEnum = TestGroup.NONE;
        public bool IsSelected = false;
        public bool IsSupported = false;
        public QITestGrpResult(TestGroup grpname, string description)
        {
            Testgrpname = grpname.ToString();
            // The display name drops the first eight characters of the enum name, plus a ninth
            // when that one is an underscore; a 12-character name with an underscore ninth keeps
            // its last three. Names of eight characters or fewer throw, so every TestGroup value
            // used here needs at least nine.
            string dispName = Testgrpname.Remove(0, 8);
            string indexType = dispName.Substring(0, 1);
            if (indexType == "_")
            {
                dispName = Testgrpname.Remove(0, 9);
            }

            TestgrpDisplayName = dispName;
            TestNameDesc = description;
        }
        public void AddTest(TestCaseDetails subTest)
        {
            // The case's result is folded into the group result before the case is stored.
            UpdateTestResult(subTest.TestResultObject.TestResult);
            TestList.Add(subTest);
        }
        /// <summary>
        /// The group takes each new result, except that a FAIL is never replaced: NOT_SUPPORTED
        /// then PASS gives PASS, and PASS, FAIL, PASS stays FAIL.
        /// </summary>
        public void UpdateTestResult(TestResult testRes)
        {
            if (TestResult == TestResult.FAIL)
                return;
            TestResult = testRes;
        }
    }

    /// <summary>
    /// A node in a tree of secondary checks. Its result is private and read through GetTestResult,
    /// and adding a child folds the child's result into it.
    /// </summary>
    [Serializable]
    public class QISecTest
    {
        public double StartTime;
        public double StopTime;
        public string TestName = "";
        public string TestDesc = "";
        private TestResult TestResult = TestResult.NOT_SUPPORTED;
        public List<QISecTest> TestList = new List<QISecTest>();
        public ReturnStatus RetStatus = new ReturnStatus(false);
        public List<int> MsgRefList = null;
        public int ProtCaptureIndex = -1;

        /// <summary>
        /// The constructor reassigns the initialized fields, so MsgRefList starts as an empty list
        /// rather than null.
        /// </summary>
        public QISecTest(string name, string desc, TestResult res = TestResult.NOT_SUPPORTED)
        {
            TestName = name;
            TestDesc = desc;
            TestResult = res;
            TestList = new List<QISecTest>();
            RetStatus = new ReturnStatus(false);
            MsgRefList = new List<int>();
            ProtCaptureIndex = -1;
        }

        public string GetTestDetails()
        {
            // Joins name, result and description with ":, " markers; a test "T1" that passed with
            // description "ok" gives "T1:, PASS#:, ok".
            string testDetails = TestName + ":, " + TestResult.ToString() + "#:, " + TestDesc;
            return testDetails;
        }

        public TestResult GetTestResult()
        {
            return TestResult;
        }

        public string GetTestDesc()
        {
            string testDesc = TestDesc;
            return testDesc;
        }
        /// <summary>
        /// Appends the text on a new line and ignores empty text, but always overwrites
        /// ProtCaptureIndex, which falls back to -1 when the index is left out.
        /// </summary>
        public void UpdateTestDesc(string strTesDesc, int iProtCaptureIndex = -1)
        {
            if (strTesDesc != "")
            {
                if (TestDesc != "")
                    TestDesc += "\n";
                TestDesc += strTesDesc;
            }
            ProtCaptureIndex = iProtCaptureIndex;
        }

        /// <summary>
        /// Passing -1 clears any capture index set earlier, and a stop time left out is stored as
        /// 0.
        /// </summary>
        public void UpdateTestDesc(string strTesDesc, double startTime, double stopTime = 0.0)
        {
            UpdateTestDesc(strTesDesc, -1);
            StopTime = stopTime;
            StartTime = startTime;
        }
        public void UpdateTestResult(TestResult res)
        {
            if (TestResult == TestResult.FAIL)
                return;
            TestResult = res;
        }
        public void AddTest(QISecTest test)
        {
            // The child's result is read once, here, so a later change to the child does not reach
            // this parent.
            UpdateTestResult(test.GetTestResult());
            TestList.Add(test);
        }

    }
    [Serializable]
    public class QITestResult
    {
        /// <summary>
        /// Result values as the older test cases name them: pass, fail, and not conclusive.
        /// </summary>
        public const TestResult QI_RESULT_PASS = TestResult.PASS;
        public const TestResult QI_RESULT_FAIL = TestResult.FAIL;
        public const TestResult QI_RESULT_NC = TestResult.INCONCLUSIVE;

        /// <summary>
        /// The priority decides, in UpdateTestResult, whether a PASS can be overwritten.
        /// </summary>
        public void SetTestResultUpdatePriority(TestValidationPriority val)
        {
            m_TestResultPriorityType = val;
        }

        /// <summary>
        /// Clears results through the whole child tree but keeps the TestList structure, whereas
        /// Reset drops the children. The waveform location and SecTestResult are reset only on this
        /// root, because ClearTestListResults does not touch them on children.
        /// </summary>
        public void ResetTestResults()
        {
            try
            {
                TestResult = TestResult.NOT_SUPPORTED;
                TestDesc = "";
                ClearTestListResults(this);
                SecTestList.Clear();
                SecTestResult = TestResult.NOT_SUPPORTED;
                WaveformImgLoc = "";
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "USBPD : ModuleHelper : ResetTestResults() - ", ex);
            }
        }
        /// <summary>
        /// Recurses through TestList, so the children must form a tree; a list holding one of its
        /// ancestors would recurse until the stack overflows.
        /// </summary>
        private void ClearTestListResults(QITestResult test)
        {
            try
            {
                test.SecTestList.Clear();
                test.TestResult = TestResult.NOT_SUPPORTED;
                test.TestDesc = "";

                for (int i = 0; i < test.TestList.Count; i++)
                {
                    ClearTestListResults(test.TestList[i]);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "USBPD : ModuleHelper : ClearTestListResults() - ", ex);
            }
        }
        public void AddTest(QITestResult subTest)
        {
            // The sub-test's current result is folded in through UpdateTestResult before the
            // sub-test is stored.
            UpdateTestResult(subTest.TestResult);
            TestList.Add(subTest);
        }
        public void AddSecTest(QISecTest test, bool updToPrimary = true)
        {
            // With updToPrimary false, the test is only stored; otherwise its result updates both
            // the main and the secondary result.
            SecTestList.Add(test);
            if (updToPrimary)
            {
                UpdateTestResult(test.GetTestResult());
                UpdateSecTestResult(test.GetTestResult());
            }
        }
        public string TestName = "";
        public string WaveformImgLoc = "";
        public TestResult TestResult = TestResult.NOT_SUPPORTED;
        public TestResult SecTestResult = TestResult.NOT_SUPPORTED;
        public string TestDesc = "";
        public List<QITestResult> TestList = new List<QITestResult>();
        public List<QISecTest> SecTestList = new List<QISecTest>();
        public int ProtCaptureIndex = -1;
        public double dStartCapTime = 0;
        public double dStopCapTime = 0;
        //---overall test or sub-test scope start time and end time------------------------------------
        public double dStartAssertionCapTime = 0;
        public double dStopAssertionCapTime = 0;
        //---------------------------------------------------------------------------------------
        public CoilType TestCoilType = CoilType.Unknown;
        public SupportedPowerProfile iSupportProfile = SupportedPowerProfile.NONE;
        public ReturnStatus RetStatus = new ReturnStatus(false);
        private TestValidationPriority m_TestResultPriorityType = TestValidationPriority.NONE;

        public TestNotification Testnotification = TestNotification.None;

        public ComplianceSubtestEnum m_SubtestEnum = ComplianceSubtestEnum.NONE;
        public bool m_IsSelected = false;

        public QITestResult(ComplianceTestEnum testE, string testN)
        {
            Init(testN, 0);
        }

        public QITestResult(string testName, int testInd)
        {
            Init(testName, testInd);
        }

        public QITestResult(string testName, uint testInd) : this(testName, (int)testInd)
        {
        }

        /// <summary>
        /// The priority is set after Init because Init resets it to TYPE1_DEFAULT.
        /// </summary>
        public QITestResult(TestValidationPriority tstValidationPriority = TestValidationPriority.TYPE1_DEFAULT)
        {
            Init("", 0);
            m_TestResultPriorityType = tstValidationPriority;
        }

        public QITestResult(string testName)
        {
            Init(testName, 0);
        }

        /// <summary>
        /// Only the field initializers run here, so the priority stays NONE instead of
        /// TYPE1_DEFAULT. A PASS then holds against every later result in UpdateTestResult, FAIL
        /// included.
        /// </summary>
        public QITestResult() { }

        /// <summary>
        /// Sets every result field back to its starting value; ProtCaptureIndex and the capture
        /// times are not touched.
        /// </summary>
        private void Init(string testName, int testInd)
        {
            TestName = testName;
            TestResult = TestResult.NOT_SUPPORTED;
            TestDesc = "";
            TestList = new List<QITestResult>();
            SecTestList = new List<QISecTest>();
            RetStatus = new ReturnStatus(false);
            SecTestResult = TestResult.NOT_SUPPORTED;
            m_TestResultPriorityType = TestValidationPriority.TYPE1_DEFAULT;
            m_SubtestEnum = ComplianceSubtestEnum.NONE;
            m_IsSelected = false;
            iSupportProfile = SupportedPowerProfile.NONE;
            Testnotification = TestNotification.None;
        }

        /// <summary>
        /// Unlike ResetTestResults, this drops all children and secondary tests, and it keeps the
        /// capture index and capture times.
        /// </summary>
        public void Reset()
        {
            try
            {
                SecTestResult = TestResult.NOT_SUPPORTED;
                SecTestList.Clear();
                TestResult = TestResult.NOT_SUPPORTED;
                TestDesc = "";
                TestList.Clear();
                WaveformImgLoc = "";
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "USBPD : ModuleHelper : Reset() - ", ex);
            }
        }

        /// <summary>
        /// Merges a new result as follows. FAIL is final, and MixedResults changes only to FAIL.
        /// PASS is overwritten by any result under TYPE1_DEFAULT and kept otherwise, even against
        /// FAIL. Any other state takes the new result, so under TYPE1_DEFAULT, PASS then
        /// INCONCLUSIVE gives INCONCLUSIVE.
        /// </summary>
        public void UpdateTestResult(TestResult res)
        {
            if (TestResult == TestResult.FAIL)
                return;
            if (TestResult == TestResult.MixedResults)
            {
                if (res == TestResult.FAIL)
                    TestResult = res;
                else
                    TestResult = TestResult.MixedResults;
            }
            else if (TestResult == TestResult.PASS)
            {
                if (m_TestResultPriorityType == TestValidationPriority.TYPE1_DEFAULT)
                    TestResult = res;
            }
            else
            {
                TestResult = res;
            }
        }

        /// <summary>
        /// Only failures are recorded, so SecTestResult stays NotSupported until a secondary check
        /// fails.
        /// </summary>
        /// <summary>
        /// Links this result to the packet that proves it: the packet index (protocol marker) and
        /// the capture times (signal markers).
        /// </summary>
        public void Map_TestResult_Index_Timing(int globalPktIndex, double startTime, double stopTime)
        {
            // Each call overwrites the previous mapping, so the last packet mapped wins.
            ProtCaptureIndex = globalPktIndex;
            dStartCapTime = startTime;
            dStopCapTime = stopTime;
        }

        private void UpdateSecTestResult(TestResult res)
        {
            if (res == TestResult.FAIL)
                SecTestResult = res;
        }


        /// <summary>
        /// Appends the text on a new line; empty text changes nothing.
        /// </summary>
        public void UpdateTestDesc(string strTesDesc, int iProtCaptureIndex = -1)
        {
            if (strTesDesc != "")
            {
                if (TestDesc != "")
                    TestDesc += "\n";
                TestDesc += strTesDesc;
            }
        }
    }

    /// <summary>
    /// Records the outcome of a test step: error type, accumulated error text, rerun flag, status
    /// and capture file names.
    /// </summary>
    [Serializable]
    public class ReturnStatus
    {
        public ErrorType ErrType = ErrorType.No_Error;
        public bool ReqRerun = true;
        private string ErrorDesc = "";
        public bool Status = false;
        public string FilenameCCline = "";
        public string FilenameVBUS = "";
        public string FilenameILOAD = "";
        public TestResult PDCtestRes = TestResult.NOT_SUPPORTED;

        public ReturnStatus(bool stat)
        {
            // A new status starts with no error, rerun requested and empty error text, and stat
            // sets Status.
            Init(ErrorType.No_Error, true, "", stat);
        }

        private void Init(ErrorType err, bool reRunReq, string desc, bool st)
        {
            try
            {
                ErrType = err;
                ReqRerun = reRunReq;
                ErrorDesc = desc;
                Status = st;
                FilenameCCline = "";
                FilenameVBUS = "";
                FilenameILOAD = "";
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "ComplianceTest : Init() -> ", ex);
            }
        }

        public void UpdateError(string errDes)
        {
            // Each call appends the text plus a newline, so "A" then "B" makes GetError return
            // "A\nB\n".
            ErrorDesc = ErrorDesc + errDes + "\n";
        }
        public string GetError()
        {
            return ErrorDesc;
        }
        /// <summary>
        /// Sets the result and the rerun flag together; Init leaves PDCtestRes at its initial
        /// value.
        /// </summary>
        public void UpdateTestStat(TestResult res, bool reRun)
        {
            PDCtestRes = res;
            ReqRerun = reRun;
        }

    }
}
