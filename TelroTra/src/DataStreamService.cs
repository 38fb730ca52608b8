/*
 * Runs the streaming service as a shared instance. It configures the controller's DMA streams,
 * starts the worker threads that read ADC, temperature and Qi packet data, and stops them again.
 * StartStreamer builds the channel configuration. InitDataStreamService then clears the signal
 * folder, resets the board and the data manager and sends the configuration, after which
 * StartDataRead starts the threads. StopStreamer arms a timer that raises the stop and empty flags
 * after adcStopInterupt ms, waits until the workers report they have stopped or a deadline passes,
 * aborts the threads, turns the streams off when Ethernet is connected and writes the collected
 * data to files. The flags shared between threads are plain fields.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;

namespace TelroTra
{
    public partial class DataStreamService
    {
        /// <summary>
        /// Every hardware command and DMA read in the service goes through this controller.
        /// </summary>
        private Qi_Controller m_objTester;
        public List<QIMsg> QiMsgList { get { return m_objStreamerData.objpdDecode.QImsgList; } }
        public List<AssersionMsg> FWAserMsgList { get { return m_objStreamerData.objpdDecode.FWAssersionList; } }
        public List<QIPhaseControl> qIPhaseDetectlist { get { return m_objStreamerData.objpdDecode.qIPhaseList; } }
        public List<AuthMsg> AuthMsgList { get { return m_objStreamerData.objpdDecode.AuthenticationMsg; } }
        public List<iMsg> AllQImsgs { get => m_objStreamerData.objpdDecode.MsgList;}
        /// <summary>
        /// Created by WorkerThreadQimsg, and stopped and cleared by StopStreamer.
        /// </summary>
        public System.Timers.Timer QIpackettimer;
        /// <summary>
        /// The private StartStreamer resets this list to the DC stream only; ConfigureFile makes
        /// one signal object per channel for each entry.
        /// </summary>
        List<DMAList> m_DMAReadList;
        /// <summary>
        /// Static, so it applies to every instance; it turns on hex logging of raw blocks in the AC
        /// and DMA3 readers.
        /// </summary>
        public static bool m_LogRawDmaData = false;
        public ADC_Configuration m_AdcChnConfig;

        /// <summary>
        /// Private; callers get the instance through getDatastreamerServiceObj. Both read triggers
        /// start as true.
        /// </summary>
        private DataStreamService()
        {
            m_objTester = new Qi_Controller();
            m_objStreamerData = new QIStreamerData();
            m_AdcChnConfig = new ADC_Configuration();
            m_DMAReadList = new List<DMAList>();

            CoilADCState = StreamerThreadState.NONE;
            QIMsgADCState = StreamerThreadState.NONE;
            RectifiedADCState = StreamerThreadState.NONE;
            TempThermoMuxState = StreamerThreadState.NONE;
            TriggerCClineMsgRead = true;
            TriggerADC = true;
        }
        public static DataStreamService m_dataStreamerService;
        /// <summary>
        /// Returns the shared instance, creating it on first use or whenever isNewinstance is true.
        /// A new instance replaces the static reference, and the earlier instance's threads and
        /// timers are left as they are.
        /// </summary>
        public static DataStreamService getDatastreamerServiceObj(bool isNewinstance)
        {
            if (m_dataStreamerService == null | isNewinstance)
                m_dataStreamerService = new DataStreamService();
            return m_dataStreamerService;
        }
        public QIStreamerData m_objStreamerData = null;
        double m_LSADCSampleRate = 0;
        public Dictionary<int, BRIVATRAWfm> dictBrivatraWmfSignalData = null;
        public Dictionary<int, BRIVATRAWfm> dictBrivatraWmfQDSignalData = null;
        /// <summary>
        /// Number of blocks each ADC reader call takes.
        /// </summary>
        int m_iDMAReadFreq = 1;
        /// <summary>
        /// Set by InteruptLasdcRead and by StopStreamer's deadline; cleared by
        /// InitDataStreamService and SafeAbortAllThreads.
        /// </summary>
        bool m_StopStreamer = false;
        /// <summary>
        /// The empty flags are set by the readers' header test during a stop, by InteruptLasdcRead
        /// or by StopStreamer's deadline.
        /// </summary>
        bool m_IsDMA_AC_ADCStreamEmpty = false;
        bool m_IsDMA2_DC_ADCStreamEmpty = false;
        /// <summary>
        /// The reading-stopped flags are cleared by StartDataRead and set by each worker on exit.
        /// StopStreamer waits for all three.
        /// </summary>
        public bool m_ADCDataReadingStopped = false;
        public bool m_QIDataReadStopped = false;
        public bool m_DCADCDataReadingStopped = false;
        string m_SignalDirPath = "";
        /// <summary>
        /// Overwritten by StartStreamer and written into each signal header by ConfigureFile.
        /// </summary>
        private int m_SubSampleRatio = 50;
        public Thread m_DCDMAthread = null;
        public Thread m_ACADCthread = null;
        public Thread m_QImsgthread = null;
        public Thread m_Tempthread = null;
        private string m_Testname = "";
        public bool isDetachreq = true;
        /// <summary>
        /// Thread states go from NONE to BUSY when a worker starts and to STOP after StopStreamer
        /// aborts it. StartDataRead makes a new AC or DC thread only when the reference is null or
        /// the state is STOP.
        /// </summary>
        public StreamerThreadState CoilADCState = StreamerThreadState.NONE;
        public StreamerThreadState QIMsgADCState = StreamerThreadState.NONE;
        public StreamerThreadState RectifiedADCState = StreamerThreadState.NONE;
        public StreamerThreadState TempThermoMuxState = StreamerThreadState.NONE;
        /// <summary>
        /// The workers read only while their trigger is true; otherwise their loops keep running
        /// without reading.
        /// </summary>
        public bool TriggerCClineMsgRead = true;
        public bool TriggerADC = true;
        /// <summary>
        /// When true, StartStreamer configures the board but starts no threads.
        /// </summary>
        bool m_resetStreamer = false;
        int m_DMACount = 0;

        #region "Configure and Initiate the Streamer"
        /// <summary>
        /// Sends the streaming configuration to the controller, or does nothing if there is no
        /// host. The sequence starts with SynchronizeTimeStamp(true) and ends with
        /// SynchronizeTimeStamp(false); all stream settings are sent in between. Exceptions are
        /// logged and the remaining commands are skipped.
        /// </summary>
        private bool ConfigStreamer()
        {
            bool retVal = false;
            try
            {
                if (FWAppObj.FWHost != null)
                {
                    m_objTester.Configure_Temp_Sensor_ADC(false, false);//initial state
                    m_objTester.SynchronizeTimeStamp(true);
                    m_objTester.ConfigQIPktStreaming_TimeStartStop(Config_QI_Timestamp.Start_Timer);
                    m_objTester.ConfigQIPktStreamMsg_StartStop(false, true);
                    m_objTester.ConfigQIPktStreamMsg_StartStop(true, true);

                    m_objTester.Config_AC_DMA_TimeStamp_insertion(1012);
                    // The coil subsample value from the data manager is passed for both ratio
                    // arguments.
                    m_objTester.Config_AC_DMA_SubSampling(true, FWAppObj.FWHost.RTDataManager.Subsample_Coil, FWAppObj.FWHost.RTDataManager.Subsample_Coil);
                    m_objTester.Config_AC_ADC_DMA(true, m_AdcChnConfig);


                    m_objTester.Config_DC_DMA_TimeStamp_insertion(true, 1012);
                    // The rectified subsample value is used for both the upper and the lower DC
                    // settings.
                    m_objTester.Config_DC_DMA_UP_SubSampling(true, FWAppObj.FWHost.RTDataManager.Subsample_Rect, FWAppObj.FWHost.RTDataManager.Subsample_Rect);
                    m_objTester.Config_DC_DMA_LOW_SubSampling(true, FWAppObj.FWHost.RTDataManager.Subsample_Rect, FWAppObj.FWHost.RTDataManager.Subsample_Rect);

                    m_objTester.Config_DC_ADC_DMA(true, m_AdcChnConfig);
                    // The thermo mux is configured only when Port A includes the coil or the
                    // ambient sensor. TemperatureStreamEnable also gates the temperature worker
                    // and the readers.
                    if (m_AdcChnConfig.PortA_Channels.Contains(MeasurementChannels.Tmperature_Sensor_Coil) | m_AdcChnConfig.PortA_Channels.Contains(MeasurementChannels.Tmperature_Sensor_Ambient))
                    {
                        m_objTester.ConfigureThermoMux(true);
                        FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;
                    }

                    else
                    {
                        FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;
                    }

                    m_objTester.PacketTimerConfiguration(Packet_Timers.Timer_SS_Val, true, 35);
                    m_objTester.SynchronizeTimeStamp(false);
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "PD3_CTS_Factory-> ConfigStreamer()" + ex);
            }
            return retVal;
        }
        /// <summary>
        /// Runs its steps in a fixed order: reset the flags, create new signal dictionaries, build
        /// the folder path, delete it, reset the board, reset the data manager, then configure. An
        /// exception skips every later step and is only logged.
        /// </summary>
        public void InitDataStreamService()
        {
            try
            {
                m_StopStreamer = false;
                m_IsDMA_AC_ADCStreamEmpty = false;
                m_IsDMA2_DC_ADCStreamEmpty = false;

                dictBrivatraWmfQDSignalData = new Dictionary<int, BRIVATRAWfm>();
                dictBrivatraWmfSignalData = new Dictionary<int, BRIVATRAWfm>();

                // With the test name "Load Test", which StartStreamer turns into "Load_Test", the
                // folder is ...\SignalFiles\Load_Test\.
                m_SignalDirPath = "C:\\BRIVATRA\\BRIVATRA-C3_Browser_App\\SignalFiles\\" + m_Testname + "\\";
                // The deletion finishes before the board is reset and configured.
                DeleteFilesifExisted(m_SignalDirPath);
                // The board is reset only after the deletion has finished, because
                // DeleteFilesifExisted waits for its task.
                ResetBoard();
                FWAppObj.FWHost.RTDataManager.ResetDataManager();
                ConfigStreamer();
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "C3Lib: StartStreamer(): " + HelperC2Lib.GetTime_CPU());

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "DataStreamService : InitDataStreamService() -> ", ex);
            }
        }
        /// <summary>
        /// Stops Qi timestamping and messaging and disables both ADC DMAs, with pauses of 20 or 50
        /// ms after each command. It then clears the buffers of all four DMA channels.
        /// </summary>
        void ResetBoard()
        {
            m_objTester.ConfigQIPktStreaming_TimeStartStop(Config_QI_Timestamp.Reset_Timstamp);
            System.Threading.Thread.Sleep(20);
            m_objTester.ConfigQIPktStreamMsg_StartStop(false, true);
            System.Threading.Thread.Sleep(20);
            m_objTester.Config_AC_ADC_DMA(false, m_AdcChnConfig);
            System.Threading.Thread.Sleep(50);
            m_objTester.Config_DC_ADC_DMA(false, m_AdcChnConfig);
            System.Threading.Thread.Sleep(50);
            m_objTester.ResetDMAData(DMAList.DMA0_QiPacketStream);
            m_objTester.ResetDMAData(DMAList.DMA1_AC_ADC);
            m_objTester.ResetDMAData(DMAList.DMA2_DC_ADC);
            m_objTester.ResetDMAData(DMAList.DMA3_USB_Power);
        }

        /// <summary>
        /// Create the objects and write signal header details.
        /// </summary>
        void ConfigureFile()
        {
            try
            {
                // Builds one signal object per channel for each entry in m_DMAReadList and keys it
                // by the channel's numeric value. A list with both DMA1 and DMA2 would add the
                // same key twice; the Add throws, and the catch skips the remaining channels.
                int chn_cnt = m_AdcChnConfig.GetAllChannels().Count;

                string fileName;
                for (int chn = 0; chn < chn_cnt; chn++)
                {
                    int channelNumber = (int)(m_AdcChnConfig.GetAllChannels()[chn]);

                    foreach (DMAList type in m_DMAReadList)
                    {
                        fileName = "";
                        double LowPass = 0;
                        bool ACDC_Coupling = false;
                        if (type != DMAList.DMA3_USB_Power)
                        {
                            // The file name is the channel name, an underscore, its number and
                            // ".gwfm"; a channel whose value is 7 gives "<name>_7.gwfm".
                            fileName = m_AdcChnConfig.GetAllChannels()[chn].ToString() + "_" + channelNumber.ToString() + ".gwfm";

                        }

                        BRIVATRAWfm CSignal = new BRIVATRAWfm(m_SignalDirPath + fileName, true, BRIVATRAWfmType.ASDesign);
                        CSignal.SetStreamProperties(-1, m_LSADCSampleRate, m_SubSampleRatio, 0, 12, 0, LowPass, ACDC_Coupling, false, channelNumber);

                        // Only AC and DC entries are added to the dictionary; the object made for
                        // DMA3 is not kept.
                        if (type == DMAList.DMA1_AC_ADC | type == DMAList.DMA2_DC_ADC)
                            dictBrivatraWmfSignalData.Add(channelNumber, CSignal);
                    }
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Read service : ConfigureFile() -> ", ex);
            }
        }
        #endregion

        #region "Start and Stop the Streamer"

        /// <summary>
        /// Common start method called from the UI
        /// </summary>
        public void StartStreamer(string testname, List<MeasurementChannels> ADCChnlList, int SubSamplingRatio, bool enableTempSensor = false, bool IsResetStreamer = false)
        {
            // Converts the channel list into an ADC_Configuration before handing it to the private
            // overload.
            try
            {
                ADC_Configuration adcConfig = new ADC_Configuration();
                adcConfig.AddChannelConfiguration(ADCChnlList);
                m_resetStreamer = IsResetStreamer;
                // The private overload sets both triggers true again after initialisation, so
                // clearing them here only covers the reset and configuration.
                if (m_resetStreamer)
                {
                    TriggerADC = false;
                    TriggerCClineMsgRead = false;
                }

                // Resets the data manager's Qi message index and lets e-load packets through again
                // for the new run.
                FWAppObj.FWHost.RTDataManager.m_lastQImsgIndex = 0;
                QIHelper.IgnoreEloadpackets = false;
                StartStreamer(testname, adcConfig, SubSamplingRatio);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Read service : StartStreamer() -> ", ex);
            }
        }
        private void StartStreamer(string testname, ADC_Configuration ADCChnlList, int SubSamplingRatio)
        {
            try
            {
                m_DMAReadList.Clear();
                m_SubSampleRatio = SubSamplingRatio;
                // Spaces become underscores, for example "Load Test" becomes "Load_Test".
                m_Testname = testname.Replace(" ", "_");

                m_objStreamerData.ResetMessageDetails();
                m_AdcChnConfig = ADCChnlList;
                // Only the DC stream is listed, so ConfigureFile would make one signal per
                // channel.
                m_DMAReadList.Add(DMAList.DMA2_DC_ADC);
                InitDataStreamService();

                TriggerADC = true;
                TriggerCClineMsgRead = true;
                // With a reset, no threads are started, and any worker threads already running
                // keep reading.
                if (!m_resetStreamer)
                    StartDataRead();

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Read service : StartStreamer() -> ", ex);
            }
        }


        /// <summary>
        /// Clears the reading-stopped flags, then starts the worker threads that the channel
        /// configuration needs, plus the Qi thread.
        /// </summary>
        private void StartDataRead()
        {
            try
            {
                m_ADCDataReadingStopped = false;
                m_DCADCDataReadingStopped = false;
                m_QIDataReadStopped = false;

                // With no channels, both ADC flags are marked stopped so that StopStreamer waits
                // only for the Qi thread, and no ADC or temperature thread starts.
                if (m_AdcChnConfig.GetAllChannels().Count <= 0)
                {
                    m_DCADCDataReadingStopped = true;
                    m_ADCDataReadingStopped = true;
                }
                else
                {
                    // This nulls each aborted reference, so the null checks below then pass; it
                    // also clears m_StopStreamer.
                    SafeAbortAllThreads();

                    if (m_ACADCthread == null || CoilADCState == StreamerThreadState.STOP)
                    {
                        m_ACADCthread = new Thread(new ThreadStart(WorkerThread_DMA_AC_ADC));
                        // A new Thread that has not started is never alive, so Start is always
                        // reached here.
                        if (!m_ACADCthread.IsAlive)
                            m_ACADCthread.Start();
                    }

                    if (m_DCDMAthread == null || RectifiedADCState == StreamerThreadState.STOP)
                    {
                        m_DCDMAthread = new Thread(new ThreadStart(WorkerThread_DMA2_DC_ADC));
                        if (!m_DCDMAthread.IsAlive)
                            m_DCDMAthread.Start();
                    }
                    if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled && FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
                    {
                        m_Tempthread = new Thread(new ThreadStart(WorkerThread_DMA3_Temperature));
                        if (!m_Tempthread.IsAlive)
                            m_Tempthread.Start();
                    }
                }

                // Only this channel path calls SafeAbortAllThreads. With no channels, an existing
                // Qi reference stops a new Qi thread from starting.
                if (m_QImsgthread == null)
                {
                    m_QImsgthread = new Thread(WorkerThreadQimsg);
                    m_QImsgthread.Start();
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "Read service : StartDataRead() -> ", ex);
            }

        }

        /// <summary>
        /// adcStopInterupt is the delay in ms before InteruptLasdcRead forces the stop. With
        /// calibration true, the wait for the workers is skipped and the threads are aborted
        /// straight away.
        /// </summary>
        public void StopStreamer(int adcStopInterupt = 10000, bool isforceStop = false, bool calibration = false)
        {
            try
            {
                // The lock makes concurrent stop calls run one after another.
                lock (this)
                {
                    // If no thread was ever started, the method only raises the stop flag and
                    // returns without writing files.
                    if (m_ACADCthread == null && m_QImsgthread == null && m_DCDMAthread == null)
                    {
                        m_StopStreamer = true;
                        return;
                    }

                    DateTime dtstart = DateTime.Now;
                    // A stop that is already in progress or finished makes this call return, again
                    // without writing files.
                    if (m_StopStreamer)
                        return;

                    QIHelper.IgnoreAttachandDetach = false;
                    QIHelper.EnableOnlySSvaluepacket = false;
                    FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

                    // After adcStopInterupt ms (10000 by default) the timer raises the stop and
                    // empty flags, so every worker loop condition turns false.
                    m_SendLSADCStopTimer = new System.Timers.Timer();
                    m_SendLSADCStopTimer.Interval = adcStopInterupt;
                    m_SendLSADCStopTimer.Elapsed += InteruptLasdcRead;
                    m_SendLSADCStopTimer.Start();
                    // The loop checks every 50 ms until all three workers have reported that they
                    // stopped.
                    while (!(m_QIDataReadStopped && m_ADCDataReadingStopped && m_DCADCDataReadingStopped))
                    {
                        if (calibration == true)
                        {
                            break;
                        }

                        // The deadline is adcStopInterupt + 30000 ms, so 40 s with the default.
                        // Past it, all flags are forced and the loop ends at its next check.
                        if ((DateTime.Now - dtstart).TotalMilliseconds > (adcStopInterupt + 30000))
                        {
                            m_SendLSADCStopTimer.Dispose();

                            m_IsDMA_AC_ADCStreamEmpty = true;
                            m_IsDMA2_DC_ADCStreamEmpty = true;
                            m_StopStreamer = true;

                            m_QIDataReadStopped = true;
                            m_ADCDataReadingStopped = true;
                            m_DCADCDataReadingStopped = true;
                        }

                        Thread.Sleep(50);
                    }
                    // After the wait, the AC, Qi, DC and temperature threads are aborted in that
                    // order and marked STOP.
                    m_SendLSADCStopTimer.Dispose();
                    if (m_ACADCthread != null)
                    {
                        try
                        {
                            m_ACADCthread.Abort();
                            m_ACADCthread = null;
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "m_LSADCthread: thread Aborted()");
                            CoilADCState = StreamerThreadState.STOP;
                        }
                        catch (ThreadAbortException)
                        {
                            Thread.ResetAbort();
                        }
                    }
                    if (m_QImsgthread != null)
                    {
                        try
                        {
                            m_QImsgthread.Abort();
                            m_QImsgthread = null;
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "m_QImsgthread: thread Aborted()");
                            QIMsgADCState = StreamerThreadState.STOP;
                        }
                        catch (ThreadAbortException)
                        {
                            Thread.ResetAbort();
                        }
                    }
                    if (m_DCDMAthread != null)
                    {
                        try
                        {
                            m_DCDMAthread.Abort();
                            m_DCDMAthread = null;
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "m_Qdthread: thread Aborted()");
                            RectifiedADCState = StreamerThreadState.STOP;
                        }
                        catch (ThreadAbortException)
                        {
                            Thread.ResetAbort();
                        }
                    }

                    if (m_Tempthread != null)
                    {
                        try
                        {
                            m_Tempthread.Abort();
                            m_Tempthread = null;
                            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "m_Tempthread: thread Aborted()");
                            TempThermoMuxState = StreamerThreadState.STOP;
                        }
                        catch (ThreadAbortException)
                        {
                            Thread.ResetAbort();
                        }
                    }
                    // The streams are turned off on the board only when Ethernet is connected.
                    if (FWAppObj.FWHost.EthernetConnectionStatus == EthernetConnectionState.CONNECTED)
                    {
                        m_objTester.ConfigQIPktStreamMsg_StartStop(false, true);
                        m_objTester.Configure_Temp_Sensor_ADC(false, false);//initial state
                        m_objTester.ConfigQIPktStreaming_TimeStartStop(Config_QI_Timestamp.Reset_Timstamp);

                        m_objTester.Config_AC_ADC_DMA(false, m_AdcChnConfig);
                        m_objTester.Config_DC_ADC_DMA(false, m_AdcChnConfig);
                    }
                }
                // Stopped outside the lock, so the Qi decode timer stops even when nothing was
                // aborted.
                if (QIpackettimer != null)
                {
                    if (QIpackettimer.Enabled)
                        QIpackettimer.Stop();
                    QIpackettimer = null;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "DataStreamService : StopStreamer() -> ", ex);
            }
            // Runs after a caught exception too, but not after the early returns above.
            WriteDataIntoFile();

        }
        /// <summary>
        /// Aborts every thread that is alive or whose state is BUSY and nulls its reference, then
        /// clears m_StopStreamer for the next run. A thread that is neither alive nor BUSY keeps
        /// its reference.
        /// </summary>
        void SafeAbortAllThreads()
        {
            try
            {
                {
                    if (m_QImsgthread != null)
                    {
                        if (m_QImsgthread.IsAlive | QIMsgADCState == StreamerThreadState.BUSY)
                        {
                            m_QImsgthread.Abort();
                            m_QImsgthread = null;
                        }
                    }

                    if (m_ACADCthread != null)
                    {
                        if (m_ACADCthread.IsAlive | CoilADCState == StreamerThreadState.BUSY)
                        {
                            m_ACADCthread.Abort(); m_ACADCthread = null;
                        }
                    }
                    if (m_DCDMAthread != null)
                    {
                        if (m_DCDMAthread.IsAlive | RectifiedADCState == StreamerThreadState.BUSY)
                        {
                            m_DCDMAthread.Abort(); m_DCDMAthread = null;
                        }
                    }
                    if (m_Tempthread != null)
                    {
                        if (m_Tempthread.IsAlive | TempThermoMuxState == StreamerThreadState.BUSY)
                        {
                            m_Tempthread.Abort(); m_Tempthread = null;
                        }
                    }
                }
                m_StopStreamer = false;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "DataStreamService : SafeAbortAllThreads() -> ", ex);
            }
        }
        /// <summary>
        /// Writes the raw Qi bytes and the data manager's data for all channels. When
        /// EnableUnitTestCaseData is on, it also writes JSON files named after the test.
        /// </summary>
        void WriteDataIntoFile(MeasurementChannels chToSave = MeasurementChannels.NONE)
        {
            try
            {
                m_objStreamerData.WriteRawBytesToFile();
                FWAppObj.FWHost.RTDataManager.TransferDataToFile(MeasurementChannels.NONE);
                if (QIHelper.EnableUnitTestCaseData)
                {
                    FWAppObj.FWHost.RTDataManager.RTdataChunksToJsonFile(m_Testname);
                    m_objStreamerData.objpdDecode.JSONfileforPackets(m_Testname);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.INFO, "DataStreamService : StopStreamer() -> ", ex);
            }
        }
        System.Timers.Timer m_SendLSADCStopTimer;
        /// <summary>
        /// Runs on a pool thread once the stop delay has passed. It disposes its timer so it fires
        /// only once, raises the stop and empty flags, waits until every worker reports it has
        /// stopped, pauses 100 ms and then sets the three flags again.
        /// </summary>
        private void InteruptLasdcRead(object sender, ElapsedEventArgs e)
        {
            m_SendLSADCStopTimer.Dispose();
            m_IsDMA_AC_ADCStreamEmpty = true;
            m_IsDMA2_DC_ADCStreamEmpty = true;
            m_StopStreamer = true;

            // If a worker never sets its flag, this wait lasts until StopStreamer's deadline sets
            // all three.
            while (!m_QIDataReadStopped || !m_ADCDataReadingStopped || !m_DCADCDataReadingStopped)
            {
                System.Threading.Thread.Sleep(100);
            }
            System.Threading.Thread.Sleep(100);
            m_QIDataReadStopped = true;
            m_ADCDataReadingStopped = true;
            m_DCADCDataReadingStopped = true;
        }

        #endregion
    }
}
