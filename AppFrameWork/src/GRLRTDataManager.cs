/*
 * Turns raw streamed ADC buffers and packet records into time-stamped chunks of samples, then
 * answers time-based measurement queries over those chunks. Producers call AddRawADCData,
 * AddDCRawADCData, AddTempRawData1/2 and AddQIMsgPkt to fill concurrent queues.
 * OnADCDecodeTimerElapsed, which has the signature of a System.Timers elapsed handler, drains
 * those queues. It decodes each buffer into RTDataChunk objects that start at a 48-bit hardware
 * timestamp counted in 10 ns ticks, and appends them to the coil, rectified or temperature store.
 * Query methods such as GetValueAtTime, GetAverageValue, UpdateEdgeList and the
 * GetClockTickForValue family pick a store by channel number, find the chunk by binary search,
 * interpolate linearly between samples and convert raw counts with piecewise-linear calibration
 * parsed at construction. ResetDataManager replaces the queues and stores before a new capture,
 * and the logging and JSON methods write the stores out.
 */
using AppFrameWork;
using Newtonsoft.Json;

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace AppFrameWork
{
    /// <summary>
    /// The store lists are handed out directly through the properties below, so callers see, and
    /// can change, the same lists the decoders append to. The only locking in this class is inside
    /// the timer handler.
    /// </summary>
    public class GRLRTDataManager
    {
        #region Private Members
        /// <summary>
        /// One timestamp tick is 1e-8 s, or 10 ns, so 100000 ticks make a millisecond, which
        /// matches TicksForOneMilliSecond.
        /// </summary>
        private static double m_ClkTickTimeSec = 0.00000001;

        /// <summary>
        /// Filled by ReadDefaultCalibration and looked up by Decode12BitADCValue. Channels missing
        /// from it fall through to the divide-by-100 branch for 11 and 12, or to 0 for any other
        /// channel.
        /// </summary>
        private Dictionary<MeasurementChannels, CalibrationData> m_CalibrationData;

        private StreamWriter m_DebugLog;

        /// <summary>
        /// Kept sorted by tick so LogRTData writes in time order. Coil chunks, rect chunks and
        /// CC-line packets share this one key space, and an entry whose tick is already present is
        /// skipped rather than replaced.
        /// </summary>
        private SortedDictionary<long, DebugData> m_DebugData;

        /// <summary>
        /// Coil buffers queued by AddRawADCData and drained by the timer handler into
        /// DecodeCoilRawData; the concurrent queue lets the producer enqueue while the handler
        /// dequeues on another thread.
        /// </summary>
        private ConcurrentQueue<AdcRawData> m_ADCRawDataCollection;
        /// <summary>
        /// DecodeTemperatureRawData reads queue 2 into channel 12 and queue 1 into channel 11.
        /// </summary>
        private ConcurrentQueue<AdcRawData> m_TempRawDataCollection1;
        private ConcurrentQueue<AdcRawData> m_TempRawDataCollection2;
        /// <summary>
        /// Rect-stream buffers from AddDCRawADCData, decoded by DecodeRectRawData with its 3-bit
        /// channel layout.
        /// </summary>
        private ConcurrentQueue<AdcRawData> m_DCADCRawDataCollection;
        /// <summary>
        /// Only live packets pass through this queue; offline packets go straight to
        /// m_CCLinePktStore.
        /// </summary>
        private ConcurrentQueue<QIPktData> m_CCLinePackets;
        /// <summary>
        /// Running sample totals per mapped channel id. They grow only while coil or rect logging
        /// is on, are written at the end of LogRTData, and are recreated on reset.
        /// </summary>
        private Dictionary<int, long> m_ChannelSampleCount;

        /// <summary>
        /// Completed chunks in arrival order. GetDataChunkIndex and the early exit in GetSamples
        /// rely on the start ticks rising from one chunk to the next.
        /// </summary>
        private List<RTDataChunk> m_AdcDataStore_coil;
        private List<RTDataChunk> m_AdcDataStore_Rect;
        private List<RTDataChunk> m_AdcDataStore_Temp;
        private List<QIPktData> m_CCLinePktStore;
        private List<AuthenticationPacket> m_AuthpacketStore;

        /// <summary>
        /// Chunks still being filled: samples go into them until the next verified timestamp closes
        /// them. The newest chunk is not yet in any store, so its samples cannot be queried until
        /// another timestamp arrives.
        /// </summary>
        RTDataChunk m_CurrentADCChunk;
        RTDataChunk m_CurrentTempChunk;
        RTDataChunk m_CurrentADCChunk_DC;

        /// <summary>
        /// Holds the start tick of every coil chunk opened while both temperature flags are set.
        /// Each entry makes the timer handler build one temperature chunk with that start tick.
        /// </summary>
        public ConcurrentQueue<long>
             TemperatureTimestampqueue;
        #endregion

        #region public delagates
        public delegate void PushDataDelegate(RTDataChunk chunkData);

        public delegate void ResetSnifferDelegate();
        #endregion
        /// <summary>
        /// Static, so all instances share its subscribers; the constructor and ResetDataManager
        /// both raise it.
        /// </summary>
        public static event ResetSnifferDelegate ResetSniffer;

        #region Public Methods
        /// <summary>
        /// Returns null, not an empty list, when no calibration was loaded; otherwise it returns a
        /// fresh list of the calibrated channels.
        /// </summary>
        public List<MeasurementChannels> GetConfiguredChannles
        {
            get
            {
                if (m_CalibrationData.Keys.Count > 0)
                    return m_CalibrationData.Keys.ToList();
                else
                    return null;
            }
        }

        public Dictionary<MeasurementChannels, CalibrationData>
            ChannelCalibrationInfo { get { return m_CalibrationData; } }

        public double ClockTickTime
        {
            get
            {
                return m_ClkTickTimeSec;
            }
        }


        /// <summary>
        /// Samples storage for coil
        /// </summary>
        public List<RTDataChunk>
        RTDataStore_Coil
        {
            get { return m_AdcDataStore_coil; }
            // Replaces the list the coil decoder appends to; the timer handler locks whichever
            // list object the field holds at that moment.
            set { m_AdcDataStore_coil = value; }
        }

        public List<RTDataChunk>
        RTDataStore_Rect
        {
            get => m_AdcDataStore_Rect;
        }

        public List<RTDataChunk>
      RTDataStore_Temp
        {
            get => m_AdcDataStore_Temp;
        }

        public List<QIPktData>
    RTCCLinePktStore
        {
            get { return m_CCLinePktStore; }
        }

        public List<AuthenticationPacket>
        AuthenticationPacketStore
        {
            get { return m_AuthpacketStore; }
            set { m_AuthpacketStore = value; }
        }


        /// <summary>
        /// Prepares for a new capture by replacing every queue and store with an empty one and the
        /// three in-progress chunks with timestamp-0 placeholders, which the decoders drop rather
        /// than store. It leaves m_DebugData, ChannelsMapping, the calibration, m_InvalidBuffCount,
        /// m_InvalidTimestampCount and m_ExpectedTimeStampDiffrence as they are, so these carry
        /// over to the next capture.
        /// </summary>
        public void ResetDataManager()
        {
            // Resetting the search hint keeps GetDataChunkIndex from seeding its first search with
            // an index into the discarded lists.
            m_LastAccessedChunk = 0;
            FWAppObj.FWHost.isTekScopeFile = false;
            m_TimeStamp = 0;
            m_LastADCTimeStamp_coil = 0;
            m_LastADCTimeStamp_rect = 0;

            m_CCLinePackets = new ConcurrentQueue<QIPktData>();
            m_ADCRawDataCollection = new ConcurrentQueue<AdcRawData>();
            m_DCADCRawDataCollection = new ConcurrentQueue<AdcRawData>();
            m_TempRawDataCollection1 = new ConcurrentQueue<AdcRawData>();
            m_TempRawDataCollection2 = new ConcurrentQueue<AdcRawData>();
            TemperatureTimestampqueue = new ConcurrentQueue<long>();

            m_AuthpacketStore = new List<AuthenticationPacket>();
            m_CCLinePktStore = new List<QIPktData>();
            m_AdcDataStore_coil = new List<RTDataChunk>();
            m_AdcDataStore_Rect = new List<RTDataChunk>();
            m_AdcDataStore_Temp = new List<RTDataChunk>();

            // The timestamp 0 marks these as placeholders: when the first real timestamp arrives,
            // the decoders see TimeStamp 0 and open a new chunk without storing this one.
            m_CurrentADCChunk = new RTDataChunk(0, 250 * 16, 0);
            m_CurrentTempChunk = new RTDataChunk(0, 250 * 16, 0);
            m_CurrentADCChunk_DC = new RTDataChunk(0, 250 * 16, 0);

            m_DictBrivatraWmfSignalData = null;
            // Starting the replay buffers empty keeps DecodeTemperatureRawData from reusing the
            // last temperature buffer of the previous capture.
            iPrevTempdata1 = new AdcRawData(0, null);
            iPrevTempdata2 = new AdcRawData(0, null);
            m_ChannelSampleCount = new Dictionary<int, long>();
            if (ResetSniffer != null)
                ResetSniffer();
            // IsDataDequed stays false until the timer handler next finds the coil, rect and
            // CC-line queues all empty. The temperature values return to -1, the starting point
            // that GetMaxTemp's Math.Max replaces.
            IsDataDequed = false;
            MaxTemperatureValue = -1;
            AmbTemperatureValue = -1;
        }
        #endregion

        /// <summary>
        /// Byte offset added after the 12-byte header where the decoders start scanning. The only
        /// value assigned to it in this class is 0, so scans begin right after the header.
        /// </summary>
        int m_lsadcTimestampFragmentByteCount = 0;

        #region Configuration Parameters

        #region Public Parameters

        // Logging enable

        public bool m_LogEnabled_Coil = false;

        /// <summary>
        /// When set, each closed rect chunk is logged in m_DebugData and its per-channel sample
        /// counts are added to m_ChannelSampleCount.
        /// </summary>
        public bool m_LogEnabled_Rect = false;

        /// <summary>
        /// Gates raw-buffer capture into DebugData.m_RawData and CC-line packet entries in
        /// m_DebugData. The coil and rect flags instead gate chunk entries, and TransferDataToFile
        /// writes only when one of those two is set.
        /// </summary>
        public bool m_LogEnabled = false;

        // Self diagnosis enable

        public bool m_SelfDiagnosisEnabled = false;

        public bool IsValidCalibrationDataRead = false;
        bool _IsTemperatureChannelEnabled = false;

        /// <summary>
        /// This flag and TemperatureStreamEnable must both be true for coil timestamps to be queued
        /// and temperature chunks to be built.
        /// </summary>
        public bool TemperatureDataEnabled
        {
            get
            {
                return _IsTemperatureChannelEnabled;
            }
            set
            {
                _IsTemperatureChannelEnabled = value;
            }
        }

        bool _isTemperatureStreamEnabled = false;

        public bool TemperatureStreamEnable
        {
            get
            {
                return _isTemperatureStreamEnabled;
            }
            set
            {
                _isTemperatureStreamEnabled = value;
            }
        }

        /// <summary>
        /// Each entry maps a hardware channel id plus an is-rect-stream flag to a measurement
        /// channel. UpdateChannelInd fills it once in the constructor, and GetMappedChannel
        /// consults it for every decoded sample word.
        /// </summary>
        public List<Tuple<int, bool, MeasurementChannels>> ChannelsMapping = null;
        /// <summary>
        /// One index hint shared by the binary searches on the coil, rect and temperature stores,
        /// although these are separate lists. GetDataChunkIndex clamps it when it is past the end
        /// of the list being searched.
        /// </summary>
        int m_LastAccessedChunk = 0;

        /// <summary>
        /// 1000 * 100 = 100000 ticks of 10 ns make one millisecond.
        /// </summary>
        public long
        TicksForOneMilliSecond = 1000 * 100;

        /// <summary>
        /// SrampleSize
        /// </summary>
        public int
        SAMPLE_PER_MILLISECOND = 50;

        /// <summary>
        /// Together with Tickspersample_Coil, this sets the coil sample spacing: 24.0 * (100 + 1) =
        /// 2424 ticks, about 24.24 microseconds. Chunk building and lookups on channels 0, 1, 11
        /// and 12 both use it, so changing either value shifts every interpolated time on those
        /// channels.
        /// </summary>
        public int
        Subsample_Coil = 100;

        /// <summary>
        /// Rect spacing is 105.0 * (100 + 1) = 10605 ticks per sample, about 106 microseconds, for
        /// channels 2 and 3.
        /// </summary>
        public int
        Subsample_Rect = 100;

        double Tickspersample_Coil = 24.0;

        double Tickspersample_Rect = 105.0;


        public double
        LS_ADC_DECODE_TIMER = 10.0;

        /// <summary>
        /// Samples begin at byte 12. The byte count in bytes 0 and 1 is checked against the buffer
        /// length minus these 12 bytes.
        /// </summary>
        public int
        LSADC_BUF_LEN_HDR = 12;

        public int m_retryCount = 1;
        #endregion

        #region Private Parameters
        /// <summary>
        /// Its keys are the channel ids that ValidateChunkDataAndTimeStampInterval and
        /// ComputeSampleRateTicksForChannel treat as configured. It is assigned from outside and
        /// cleared to null by ResetDataManager.
        /// </summary>
        public Dictionary<int, BRIVATRAWfm> m_DictBrivatraWmfSignalData = null;

        /// <summary>
        /// Start tick of the newest stored coil chunk. CheckIfADCDataRead compares requested ticks
        /// against it, so a time can be queried only after a chunk starting later than that time
        /// has been stored.
        /// </summary>
        public long
        m_LastADCTimeStamp_coil = 0;

        /// <summary>
        /// GetCurrentADCread returns this rect value for temperature channels 11 and 12 too,
        /// although temperature chunks follow coil timestamps.
        /// </summary>
        public long
         m_LastADCTimeStamp_rect = 0;

        private bool enSniffer = true;
        public bool EnableSniffer { get { return enSniffer; } set { enSniffer = value; } }

        #endregion

        #endregion

        #region RunTime Declarations
        long m_TimeStamp = 0;
        public int m_DmaReadCount = 0;
        int m_DMAReadCount = 0;

        /// <summary>
        /// Both counters are incremented before DisplayMessage is called with their value.
        /// DisplayMessage shows a box only while that value is below m_MessageBoxCounterThreshold,
        /// and ResetDataManager resets neither counter.
        /// </summary>
        int m_InvalidBuffCount = 0;
        int m_InvalidTimestampCount = 0;
        int m_MessageBoxCounterThreshold = 2;


        long TimeDiff_CoilADC = 613272;
        long TimeDiff_RectADC = 2683065;

        /// <summary>
        /// The last buffer taken from each temperature queue. DequeTempdata1 and DequeTempdata2
        /// return it again whenever their queue is empty, so a stalled temperature stream keeps
        /// repeating its last buffer.
        /// </summary>
        AdcRawData iPrevTempdata1 = null;
        AdcRawData iPrevTempdata2 = null;

        public int iCoilRemoveDetect = 0;

        /// <summary>
        /// GetMaxTemp raises MaxTemperatureValue only while this flag is set. The stored value is
        /// the raw value * 0.01 and starts at -1.
        /// </summary>
        public bool EnableTempMaxValue = false;
        public double MaxTemperatureValue = -1;

        public double AmbTemperatureValue = -1;

        /// <summary>
        /// Set true when the timer handler ends with the coil, rect and CC-line queues all empty,
        /// and set false whenever a coil or rect buffer is dequeued. The temperature timestamp
        /// queue does not affect it.
        /// </summary>
        public bool IsDataDequed = false;

        /// <summary>
        /// The tick gap of the first consecutive stored pair with rising timestamps seen by
        /// self-diagnosis; later gaps are compared against it. 0 means no gap has been learned yet.
        /// </summary>
        private long m_ExpectedTimeStampDiffrence = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// Sets up empty queues, stores and placeholder chunks, raises ResetSniffer, builds the
        /// channel map and finally parses the default calibration. A calibration parse error is
        /// logged, not thrown, so the calibration map may be left partly filled.
        /// </summary>
        public GRLRTDataManager()
        {
            m_CurrentADCChunk = null;
            m_CurrentADCChunk_DC = null;
            m_CurrentTempChunk = null;

            m_CCLinePackets = new ConcurrentQueue<QIPktData>();
            m_ADCRawDataCollection = new ConcurrentQueue<AdcRawData>();
            m_DCADCRawDataCollection = new ConcurrentQueue<AdcRawData>();
            m_TempRawDataCollection1 = new ConcurrentQueue<AdcRawData>();
            m_TempRawDataCollection2 = new ConcurrentQueue<AdcRawData>();
            TemperatureTimestampqueue = new ConcurrentQueue<long>();

            m_CCLinePktStore = new List<QIPktData>();
            m_AuthpacketStore = new List<AuthenticationPacket>();


            m_AdcDataStore_coil = new List<RTDataChunk>();
            m_AdcDataStore_Rect = new List<RTDataChunk>();
            m_AdcDataStore_Temp = new List<RTDataChunk>();


            iPrevTempdata1 = new AdcRawData(0, null);
            iPrevTempdata2 = new AdcRawData(0, null);

            m_CurrentTempChunk = new RTDataChunk(0, 250 * 16, 0);
            m_CurrentADCChunk = new RTDataChunk(0, 250 * 16, 0);
            m_CurrentADCChunk_DC = new RTDataChunk(0, 250 * 16, 0);

            m_ChannelSampleCount = new Dictionary<int, long>();
            m_DebugData = new SortedDictionary<long, DebugData>();

            if (ResetSniffer != null)
                ResetSniffer();

            ChannelsMapping = new List<Tuple<int, bool, MeasurementChannels>>();
            // Called only here, so the map is built once per instance; ResetDataManager leaves it
            // as it is.
            UpdateChannelInd();

            IsDataDequed = false;

            MaxTemperatureValue = -1;
            AmbTemperatureValue = -1;

            LoadDefaultCalibration();
        }
        #endregion

        #region Streaming Queue operations

        /// <summary>
        /// Drains four sources in a fixed order: coil buffers, rect buffers, temperature timestamps
        /// (only when both temperature flags are set), then CC-line packets. The coil, rect and
        /// CC-line loops each stop after 101 items per call, so a backlog is spread over several
        /// ticks; the temperature loop has no cap. An exception is logged and ends the rest of the
        /// draining for that call.
        /// </summary>
        public void OnADCDecodeTimerElapsed(object source, ElapsedEventArgs e)
        {
            bool bReadState = true;

            try
            {
                int iDequeSamplesCount = 0;
                int iDequeueMax = 100;
                do
                {
                    // TryDequeue overwrites this placeholder; when it fails the variable becomes
                    // null, but the loop breaks before using it.
                    AdcRawData adcRawdata = new AdcRawData(0, null);
                    bReadState = m_ADCRawDataCollection.TryDequeue(out adcRawdata);
                    if (bReadState)
                    {
                        IsDataDequed = false;
                        // Locks the coil store and the current chunk so that other code locking
                        // the same objects cannot interleave with decoding. DecodeCoilRawData may
                        // replace m_CurrentADCChunk inside this block, but the lock stays on the
                        // object it was taken on.
                        lock (m_AdcDataStore_coil)
                        {
                            lock (m_CurrentADCChunk)
                            {
                                DecodeCoilRawData(adcRawdata);
                                iDequeSamplesCount++;

                                // This break leaves the do-while, not just the lock. The buffer
                                // that reaches the cap has been decoded but is not added to the
                                // raw debug log.
                                if (iDequeSamplesCount > iDequeueMax)
                                {
                                    break;
                                }

                                if (m_LogEnabled)
                                {
                                    //logging raw samples
                                    DebugData.m_RawData.Add(adcRawdata.RawByteArray.ToList());
                                }
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                while (m_ADCRawDataCollection.Count > 0);

                iDequeSamplesCount = 0;

                do
                {
                    AdcRawData adcRawdata = new AdcRawData(0, null);
                    bReadState = m_DCADCRawDataCollection.TryDequeue(out adcRawdata);
                    if (bReadState)
                    {
                        IsDataDequed = false;
                        lock (m_AdcDataStore_Rect)
                        {
                            lock (m_CurrentADCChunk_DC)
                            {
                                DecodeRectRawData(adcRawdata);
                                iDequeSamplesCount++;

                                if (iDequeSamplesCount > iDequeueMax)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                while (m_DCADCRawDataCollection.Count > 0);

                // Runs after coil decoding in the same call, so timestamps queued by
                // DecodeCoilRawData during this call become temperature chunks right away.
                if (TemperatureDataEnabled && TemperatureStreamEnable)
                {
                    iDequeSamplesCount = 0;

                    do
                    {
                        long timeStamp = 0;

                        bReadState = TemperatureTimestampqueue.TryDequeue(out timeStamp);
                        // Each temperature chunk uses the coil spacing of 2424 ticks and 253 as
                        // its third constructor argument, matching the 253 values
                        // DecodeTemperatureRawData adds per channel. 253 samples at 2424 ticks
                        // span 613272 ticks.
                        int temp_TicksDiff = 253;
                        if (bReadState)
                        {
                            m_CurrentTempChunk = new RTDataChunk(timeStamp, (int)(Tickspersample_Coil * (Subsample_Coil + 1)), temp_TicksDiff);
                            DecodeTemperatureRawData(m_CurrentTempChunk);
                            // Added without a lock, unlike the coil and rect stores.
                            m_AdcDataStore_Temp.Add(m_CurrentTempChunk);
                        }
                        else
                        {
                            break;
                        }
                    }
                    while (TemperatureTimestampqueue.Count > 0);
                }

                iDequeSamplesCount = 0;
                do
                {
                    QIPktData ccLinePkt = new QIPktData();
                    bReadState = m_CCLinePackets.TryDequeue(out ccLinePkt);
                    if (bReadState)
                    {
                        lock (m_CCLinePktStore)
                        {
                            m_CCLinePktStore.Add(ccLinePkt);
                            iDequeSamplesCount++;

                            // The cap check sits inside the lock; when it trips, the 101st packet
                            // is already stored but gets no debug entry.
                            if (iDequeSamplesCount > iDequeueMax)
                            {
                                break;
                            }
                        }
                        if (m_LogEnabled)
                        {
                            // Packets are keyed by StartTick in the same map as chunks, so a
                            // packet whose tick matches any earlier key is not logged.
                            if (m_DebugData.ContainsKey(ccLinePkt.StartTick))
                            {
                                //this timestamp already exists
                            }
                            else
                            {
                                m_DebugData.Add(ccLinePkt.StartTick, new DebugData(ccLinePkt.StartTick, ccLinePkt));
                            }
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                while (m_CCLinePackets.Count > 0);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "OnADCDecodeTimerElapsed -> " + ex);
            }
            finally
            {
                // Runs in finally, so the flag is updated even after an exception. A null queue
                // makes its ?. comparison false, which leaves the flag unchanged.
                if (m_ADCRawDataCollection?.Count == 0 && m_CCLinePackets?.Count == 0 && m_DCADCRawDataCollection?.Count == 0)
                    IsDataDequed = true;
            }
        }

        /// <summary>
        /// Returns true only when a new buffer was dequeued, but it always hands back a buffer:
        /// either the fresh one, which becomes the replay copy, or the last one taken from queue 1.
        /// </summary>
        bool
        DequeTempdata1(out AdcRawData adcRawData)
        {

            bool bresult = false;
            adcRawData = new AdcRawData(0, null);
            // On failure TryDequeue sets the out value to null, so the fallback has to come from
            // iPrevTempdata1.
            bresult = m_TempRawDataCollection1.TryDequeue(out adcRawData);
            if (!bresult)
                adcRawData = iPrevTempdata1;
            else
                iPrevTempdata1 = adcRawData;

            return bresult;
        }

        /// <summary>
        /// Same replay rule as DequeTempdata1, for queue 2 and iPrevTempdata2.
        /// </summary>
        bool
        DequeTempdata2(out AdcRawData adcRawData)
        {
            bool bresult = false;
            adcRawData = new AdcRawData(0, null);
            bresult = m_TempRawDataCollection2.TryDequeue(out adcRawData);
            if (!bresult)
                adcRawData = iPrevTempdata2;
            else
                iPrevTempdata2 = adcRawData;


            return bresult;
        }

        /// <summary>
        /// Producer entry point for coil buffers: null or empty arrays are dropped, and otherwise
        /// the count and array are queued together. The decoder later requires a count above 4 and
        /// compares the header byte count with it.
        /// </summary>
        public void
            AddRawADCData(int count, byte[] data)
        {
            if (data == null || data.Length <= 0)
            {
                return;
            }
            else
                m_ADCRawDataCollection.Enqueue(new AdcRawData(count, data));
        }

        public void
            AddTempRawData1(int count, byte[] data)
        {
            if (data == null || data.Length <= 0)
            {
                return;
            }
            else
                m_TempRawDataCollection1.Enqueue(new AdcRawData(count, data));
        }

        public void
        AddTempRawData2(int count, byte[] data)
        {
            if (data == null || data.Length <= 0)
            {
                return;
            }
            else
                m_TempRawDataCollection2.Enqueue(new AdcRawData(count, data));
        }

        public void AddDCRawADCData(int count, byte[] data)
        {
            if (data == null || data.Length <= 0)
            {
                return;
            }
            else
                m_DCADCRawDataCollection.Enqueue(new AdcRawData(count, data));
        }

        /// <summary>
        /// Live packets are queued, with nulls dropped, and appear in RTCCLinePktStore only after
        /// the timer handler runs. Offline packets are appended straight to the store, without
        /// taking the lock the handler uses.
        /// </summary>
        public void
            AddQIMsgPkt(QIPktData ccLinePkt, bool IsOffline)
        {
            if (!IsOffline)
            {
                if (ccLinePkt != null)
                    m_CCLinePackets.Enqueue(ccLinePkt);
            }
            else
            {
                m_CCLinePktStore.Add(ccLinePkt);
            }
        }
        #endregion
        public int m_lastQImsgIndex = 0;

        #region Decode ADC value

        /// <summary>
        /// Walks the buffer after the 12-byte header as 16-bit little-endian words. A word whose
        /// top nibble is 15 begins an 8-byte timestamp: a verified one stores the current chunk in
        /// the coil store and opens a new chunk at that tick. Any other word is a 12-bit sample
        /// appended to the current chunk under its mapped channel. Samples before a capture's first
        /// timestamp go into the timestamp-0 placeholder and are dropped with it.
        /// </summary>
        private void
        DecodeCoilRawData(AdcRawData chDataArr)
        {
            if (m_SelfDiagnosisEnabled)
                ValidateHeader(chDataArr.RawByteArray);

            long iTimestamp = m_TimeStamp;

            //Validating that ADC data is read
            if (chDataArr.Count > 4)
            {
                byte[] chDataBytes = chDataArr.RawByteArray;

                //first 2 bytes contain length of valid data
                int iReaderBufLen = chDataBytes[0];
                // The byte count is little-endian: bytes 0x10, 0x00 give 16, so the loop reads the
                // 8 words at offsets 12 to 26.
                iReaderBufLen |= chDataBytes[1] << 8; // Byte count

                // A byte count of 0 means nothing in the buffer is read.
                if (iReaderBufLen > 0)
                {
                    int iSample = 0;
                    int iChId = 0;
                    // A header count larger than the data after the header is reported, then
                    // replaced by Count, the length the caller passed in.
                    if (iReaderBufLen > chDataArr.Count - LSADC_BUF_LEN_HDR)
                    {
                        m_InvalidBuffCount++;

                        DisplayMessage("Invalid buffer length reported in data streamer : " + iReaderBufLen.ToString() + " bytes,", m_InvalidBuffCount, "");

                        iReaderBufLen = chDataArr.Count;
                    }

                    int iEndIdx = LSADC_BUF_LEN_HDR + (iReaderBufLen);

                    // Stopping at iEndIdx - 1 keeps i + 1 below iEndIdx, so each word has both of
                    // its bytes.
                    for (int i = LSADC_BUF_LEN_HDR + m_lsadcTimestampFragmentByteCount; i < iEndIdx - 1; i += 2)
                    {
                        //everything mentioned in bit.
                        iChId = chDataBytes[i + 1] >> 4; //channel stored in 12th to 15th bit
                        // Example: bytes 0x34, 0x1A give channel 0x1A >> 4 = 1 and sample 0xA34 =
                        // 2612.
                        iSample = (chDataBytes[i + 1] & 0b_1111) << 8 | chDataBytes[i];   //Sample is in 0th to 11th bit;

                        // Only the top nibble marks a timestamp; the low 12 bits of this word are
                        // part of the time value, not a sample.
                        if (iChId == 15) //not a valid sample, it is a timestamp
                        {
                            // Get 8 bytes of timestamp
                            List<byte> lbList = new List<byte>();
                            // Bytes past the array end are padded with 0. VerifyTimestamp needs
                            // the top nibble of byte 7, the last byte, to be 15, so a timestamp
                            // cut off by the array end always fails verification.
                            for (int s = i; s < i + 8; s++)
                            {
                                if (chDataBytes.Length > s)
                                    lbList.Add(chDataBytes[s]);
                                else
                                    lbList.Add((byte)0);
                            }

                            if (VerifyTimestamp(lbList))
                            {
                                // Given that padding rule, a verified timestamp always has all 8
                                // bytes inside the array, so this condition holds whenever it is
                                // reached.
                                if (i + 8 <= chDataBytes.Length)
                                {
                                    // This counter rises for every timestamp accepted here; its
                                    // value is reported in the out-of-order message and passed to
                                    // DisplayMessage.
                                    m_InvalidTimestampCount++;

                                    m_lsadcTimestampFragmentByteCount = 0;
                                    // GetTimestamp joins the four 12-bit fields into one 48-bit
                                    // tick count.
                                    iTimestamp = GetTimestamp(i, chDataBytes);

                                    TimeDiff_CoilADC = Math.Abs(m_CurrentADCChunk.TimeStamp - iTimestamp);
                                    // With the loop's own +2, this moves past all 8 timestamp
                                    // bytes, so none of them is decoded as a sample.
                                    i += 6;

                                    // A timestamp earlier than the current chunk's start is only
                                    // reported; decoding carries on, and the new chunk still
                                    // begins at the earlier tick.
                                    if (m_CurrentADCChunk.TimeStamp > iTimestamp)
                                    {
                                        m_DMAReadCount = m_AdcDataStore_coil.Count;

                                        string sLogData = "Current timestamp" + (iTimestamp).ToString("X") + " previous timestamp value : " + (m_CurrentADCChunk.TimeStamp).ToString("X") + Environment.NewLine;
                                        sLogData += " dma read Count " + (m_DMAReadCount).ToString() + ", Invalid Timestamp Count: " + (m_InvalidTimestampCount).ToString() + ", ";

                                        int invalidbytesCount = chDataBytes.Length;
                                        // Unless the InvalidTimeStampLogCompleteData property is
                                        // set, only the first 24 bytes of the buffer go into the
                                        // log text.
                                        invalidbytesCount = (invalidbytesCount > 24 && FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.InvalidTimeStampLogCompleteData) == false) ? 24 : invalidbytesCount;
                                        string bytes = BitConverter.ToString(chDataBytes, 0, invalidbytesCount);
                                        sLogData += bytes.Replace("-", " 0x");

                                        DisplayMessage("Invalid timestamp detcted in Coil streamer : ", m_InvalidTimestampCount, sLogData);
                                    }
                                }
                            }
                            else
                            {
                                // A word marked as a timestamp that fails verification adds 2 to
                                // the current chunk's errorcount and makes no chunk boundary. The
                                // next word is then examined, so the rest of a broken timestamp
                                // can add further counts.
                                if (m_CurrentADCChunk != null)
                                    m_CurrentADCChunk.errorcount = m_CurrentADCChunk.errorcount + 2;
                            }

                            if (VerifyTimestamp(lbList))
                            {

                                //Adding current chunk to DataStore
                                if (m_CurrentADCChunk != null)
                                {
                                    //Discard last empty instance
                                    if (m_CurrentADCChunk.TimeStamp != 0)
                                    {
                                        // Self-diagnosis compares the closing chunk with the last
                                        // stored one, and only once at least two chunks are
                                        // stored.
                                        if (m_SelfDiagnosisEnabled && m_AdcDataStore_coil.Count > 1)
                                            ValidateChunkDataAndTimeStampInterval(m_CurrentADCChunk, m_AdcDataStore_coil.Last());

                                        // A chunk is stored only when the next verified timestamp
                                        // arrives, and that timestamp is where it ends.
                                        m_AdcDataStore_coil.Add(m_CurrentADCChunk);

                                        if (m_AdcDataStore_coil.Count > 0 && m_AdcDataStore_coil.Last() != null)
                                            m_LastADCTimeStamp_coil = m_AdcDataStore_coil.Last().TimeStamp;

                                        if (m_LogEnabled_Coil)
                                        {
                                            if (m_DebugData.ContainsKey(m_CurrentADCChunk.TimeStamp))
                                            {
                                                //chunk already exists
                                            }
                                            else
                                            {
                                                m_DebugData.Add(m_CurrentADCChunk.TimeStamp, new DebugData(m_CurrentADCChunk.TimeStamp, m_CurrentADCChunk));
                                            }

                                            // Totals are kept per mapped channel id, so coil and
                                            // rect channels that map to the same id add to one
                                            // total.
                                            foreach (int channelId in m_CurrentADCChunk.ChannelInfo.Keys)
                                            {
                                                //Record sample count in each channel
                                                RTChannelData data = m_CurrentADCChunk.ChannelInfo[channelId];
                                                if (m_ChannelSampleCount.ContainsKey(channelId))
                                                {
                                                    m_ChannelSampleCount[channelId] += data.Data.Count;
                                                }
                                                else
                                                {
                                                    m_ChannelSampleCount.Add(channelId, data.Data.Count);
                                                }
                                            }
                                        }
                                    }

                                }
                                // The new chunk starts at the verified tick with the coil spacing.
                                // Its third argument is this buffer's header byte count, or Count
                                // when that was clamped.
                                m_CurrentADCChunk = new RTDataChunk(iTimestamp, (int)(Tickspersample_Coil * (Subsample_Coil + 1)), iReaderBufLen);
                                // Only coil timestamps feed the temperature stream, so temperature
                                // chunks start where coil chunks start.
                                if (TemperatureDataEnabled && TemperatureStreamEnable)
                                    TemperatureTimestampqueue.Enqueue(iTimestamp);
                            }
                        }
                        else
                        {
                            // Hardware ids 2 to 14 have no coil mapping and all land on the id of
                            // MeasurementChannels.NONE.
                            int ichindx = (int)GetMappedChannel(iChId, false);
                            // The first sample of a channel creates its entry through AddChannel,
                            // with SAMPLE_PER_MILLISECOND as the third argument; later samples are
                            // appended with AddPoint.
                            if (m_CurrentADCChunk.ChannelInfo.ContainsKey(ichindx))
                                m_CurrentADCChunk.ChannelInfo[ichindx].AddPoint((short)iSample);
                            else
                                m_CurrentADCChunk.AddChannel(ichindx, (short)iSample, SAMPLE_PER_MILLISECOND);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same buffer walk and chunk handling as DecodeCoilRawData, with two differences.
        /// Samples use a 3-bit channel id and a 13-bit value, and a timestamp is recognised only
        /// when the top three bits are all set and the full top nibble is 15. Rect timestamps do
        /// not feed the temperature queue.
        /// </summary>
        private void
        DecodeRectRawData(AdcRawData chDataArr)
        {
            if (m_SelfDiagnosisEnabled)
                ValidateHeader(chDataArr.RawByteArray);

            long iTimestamp = m_TimeStamp;

            //Validating that ADC data is read
            if (chDataArr.Count > 4)
            {
                byte[] chDataBytes = chDataArr.RawByteArray;

                //first 2 bytes contain length of valid data
                int iReaderBufLen = chDataBytes[0];
                iReaderBufLen |= chDataBytes[1] << 8; // Byte count

                if (iReaderBufLen > 0)
                {
                    int iSample = 0;
                    int iChId = 0;
                    if (iReaderBufLen > chDataArr.Count - LSADC_BUF_LEN_HDR)
                    {
                        m_InvalidBuffCount++;

                        DisplayMessage("Invalid buffer length reported in data streamer : " + iReaderBufLen.ToString() + " bytes,", m_InvalidBuffCount, "");

                        iReaderBufLen = chDataArr.Count;
                    }

                    int iEndIdx = LSADC_BUF_LEN_HDR + (iReaderBufLen);

                    for (int i = LSADC_BUF_LEN_HDR + m_lsadcTimestampFragmentByteCount; i < iEndIdx - 1; i += 2)
                    {
                        //everything mentioned in bit.
                        iChId = chDataBytes[i + 1] >> 5; //channel stored in 13th to 15th bit
                        // Example: bytes 0x34, 0x5A give channel 0x5A >> 5 = 2 and sample (0x1A <<
                        // 8) | 0x34 = 0x1A34 = 6708.
                        iSample = (chDataBytes[i + 1] & 0b_11111) << 8 | chDataBytes[i];   //Sample is in 0th to 12th bit;

                        // A high byte from 0xE0 to 0xEF (top nibble 14) passes this test but not
                        // the check for 15 below, so that word is skipped and nothing is stored.
                        if (iChId == 7)
                        {
                            //Timestamp identifier uses the upper 4 bits
                            iChId = chDataBytes[i + 1] >> 4; //channel stored in 12th to 15th bit
                            iSample = (chDataBytes[i + 1] & 0b_1111) << 8 | chDataBytes[i];   //Sample is in 0th to 11th bit;

                            if (iChId == 15)
                            {
                                // Get 8 bytes of timestamp
                                List<byte> lbList = new List<byte>();
                                for (int s = i; s < i + 8; s++)
                                {
                                    if (chDataBytes.Length > s)
                                        lbList.Add(chDataBytes[s]);
                                    else
                                        lbList.Add((byte)0);
                                }

                                if (VerifyTimestamp(lbList))
                                {
                                    if (i + 8 <= chDataBytes.Length)
                                    {
                                        m_InvalidTimestampCount++;

                                        m_lsadcTimestampFragmentByteCount = 0;
                                        iTimestamp = GetTimestamp(i, chDataBytes);

                                        TimeDiff_RectADC = Math.Abs(m_CurrentADCChunk_DC.TimeStamp - iTimestamp);

                                        if (m_CurrentADCChunk_DC.TimeStamp > iTimestamp)
                                        {
                                            m_DMAReadCount = m_AdcDataStore_Rect.Count;
                                            string sLogData = "Current timestamp" + (iTimestamp).ToString("X") + " previous timestamp value : " + (m_CurrentADCChunk_DC.TimeStamp).ToString("X") + Environment.NewLine;
                                            sLogData += " dma read Count " + (m_DMAReadCount).ToString() + ", Invalid Timestamp Count :" + (m_InvalidTimestampCount).ToString() + ", ";

                                            int invalidbytesCount = chDataBytes.Length;
                                            invalidbytesCount = (invalidbytesCount > 24 && FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.InvalidTimeStampLogCompleteData) == false) ? 24 : invalidbytesCount;
                                            string bytes = BitConverter.ToString(chDataBytes, 0, invalidbytesCount);
                                            sLogData += bytes.Replace("-", " 0x");

                                            DisplayMessage("Invalid timestamp detcted in Rectified voltage streamer : ", m_InvalidTimestampCount, sLogData);
                                        }
                                        // Here the skip past the timestamp comes after the
                                        // out-of-order report; the result is the same as in the
                                        // coil decoder.
                                        i += 6;
                                    }
                                }

                                if (VerifyTimestamp(lbList))
                                {

                                    //Adding current chunk to DataStore
                                    if (m_CurrentADCChunk_DC != null)
                                    {
                                        //Discard last empty instance
                                        if (m_CurrentADCChunk_DC.TimeStamp != 0)
                                        {
                                            if (m_SelfDiagnosisEnabled && m_AdcDataStore_Rect.Count > 1)
                                                ValidateChunkDataAndTimeStampInterval(m_CurrentADCChunk_DC, m_AdcDataStore_Rect.Last());

                                            m_AdcDataStore_Rect.Add(m_CurrentADCChunk_DC);

                                            if (m_AdcDataStore_Rect.Count > 0 && m_AdcDataStore_Rect.Last() != null)
                                                m_LastADCTimeStamp_rect = m_AdcDataStore_Rect.Last().TimeStamp;

                                            if (m_LogEnabled_Rect)
                                            {
                                                if (m_DebugData.ContainsKey(m_CurrentADCChunk_DC.TimeStamp))
                                                {
                                                    //chunk already exists
                                                }
                                                else
                                                {
                                                    m_DebugData.Add(m_CurrentADCChunk_DC.TimeStamp, new DebugData(m_CurrentADCChunk_DC.TimeStamp, m_CurrentADCChunk_DC));
                                                }

                                                foreach (int channelId in m_CurrentADCChunk_DC.ChannelInfo.Keys)
                                                {
                                                    //Record sample count in each channel
                                                    RTChannelData data = m_CurrentADCChunk_DC.ChannelInfo[channelId];
                                                    if (m_ChannelSampleCount.ContainsKey(channelId))
                                                    {
                                                        m_ChannelSampleCount[channelId] += data.Data.Count;
                                                    }
                                                    else
                                                    {
                                                        m_ChannelSampleCount.Add(channelId, data.Data.Count);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Rect chunks use 10605 ticks per sample.
                                    m_CurrentADCChunk_DC = new RTDataChunk(iTimestamp, (int)(Tickspersample_Rect * (Subsample_Rect + 1)), iReaderBufLen);
                                }
                            }
                        }
                        else
                        {
                            // Only hardware ids 0 and 1 have rect mappings; ids 2 to 6 land on
                            // MeasurementChannels.NONE.
                            int ichindx = (int)GetMappedChannel(iChId, true);
                            if (m_CurrentADCChunk_DC.ChannelInfo.ContainsKey(ichindx))
                            {
                                m_CurrentADCChunk_DC.ChannelInfo[ichindx].AddPoint((short)iSample);
                            }
                            else
                                m_CurrentADCChunk_DC.AddChannel(ichindx, (short)iSample, SAMPLE_PER_MILLISECOND);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Fills one temperature chunk with 253 values on channel 12 from queue 2, then 253 on
        /// channel 11 from queue 1. Each byte pair becomes first * 100 + second: bytes 25 and 37
        /// give 2537, which Decode12BitADCValue turns into 25.37. Buffers are pulled until at least
        /// 253 values are gathered, an empty queue repeats its last buffer, and values past the
        /// 253rd are dropped with the local queue. An exception is logged, and the caller still
        /// stores the chunk.
        /// </summary>
        private void
        DecodeTemperatureRawData(RTDataChunk rTDataChunk)
        {
            try
            {
                if (TemperatureDataEnabled && TemperatureStreamEnable)
                {
                    int itotsample = 253;
                    Queue<short> temq = new Queue<short>();
                    int iqueuecount = 0;
                    int icount = 200;

                    do
                    {
                        AdcRawData data = null;

                        DequeTempdata2(out data);
                        if (data.RawByteArray != null)
                        {

                            for (int i = 0; i < data.RawByteArray.Length - 1; i += 2)
                            {
                                temq.Enqueue((short)((data.RawByteArray[i] * 100) + data.RawByteArray[i + 1]));
                            }

                        }
                        // Peak tracking looks only at channel 12 values, and only once more than
                        // two values have been gathered.
                        if (temq.Count > 2)
                            GetMaxTemp(temq.Max());

                        if (iqueuecount > icount)
                        {
                            break;
                        }
                    }
                    while (temq.Count > 0 && temq.Count < itotsample);

                    // Queue 2 feeds channel 12 and queue 1 feeds channel 11; these fixed numbers
                    // match the 11 and 12 cases in GetDataChunkbyChannel, GetTicksperSample and
                    // Decode12BitADCValue.
                    int tempChannel = 12;
                    if (temq.Count > 0)
                    {
                        for (int k = 0; k < itotsample; k++)
                        {
                            if (rTDataChunk.ChannelInfo.ContainsKey(tempChannel))
                                rTDataChunk.ChannelInfo[tempChannel].AddPoint(temq.Dequeue());
                            else
                            {
                                rTDataChunk.AddChannel(tempChannel, temq.Dequeue(), SAMPLE_PER_MILLISECOND);
                            }
                        }
                    }

                    Queue<short> temq1 = new Queue<short>();
                    iqueuecount = 0;

                    do
                    {
                        AdcRawData data = null;

                        DequeTempdata1(out data);
                        if (data.RawByteArray != null)
                        {
                            for (int i = 0; i < data.RawByteArray.Length - 1; i += 2)
                            {
                                temq1.Enqueue((short)((data.RawByteArray[i] * 100) + data.RawByteArray[i + 1]));
                            }

                        }

                        if (iqueuecount > icount)
                        {
                            break;
                        }
                    }
                    while (temq1.Count > 0 && temq1.Count < itotsample);

                    tempChannel = 11;
                    if (temq1.Count > 0)
                    {
                        for (int k = 0; k < itotsample; k++)
                        {
                            if (rTDataChunk.ChannelInfo.ContainsKey(tempChannel))
                                rTDataChunk.ChannelInfo[tempChannel].AddPoint(temq1.Dequeue());
                            else
                            {
                                rTDataChunk.AddChannel(tempChannel, temq1.Dequeue(), SAMPLE_PER_MILLISECOND);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "DecodeTemperatureRawData->" + ex);
            }
        }

        #endregion

        #region Diagnostics
        /// <summary>
        /// Shows a modal notice built around errorLog, pointing the user to DebugLogger.log under
        /// the app data folder, only while errorOccCount is below m_MessageBoxCounterThreshold.
        /// Every call, whether shown or not, writes errorLog followed by debugLog to the debug
        /// logger.
        /// </summary>
        private void
        DisplayMessage(string errorLog, int errorOccCount, string debugLog)
        {
            string notreportingErrorTxt = errorLog + "Please report this to Contoso Instruments (" + "support@contoso.example" + ") " +
            "along with test report and the log file (" + FWAppObj.FWHost.AppDataFolder + "LogFiles\\" + "DebugLogger.log). You may continue to use this controller, BRIVATRA will report back if any action is required.";

            if (errorOccCount < m_MessageBoxCounterThreshold)
                FWAppObj.FWHost.ShowMessage(notreportingErrorTxt, FWAppObj.FWHost.AppDisplayName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

            debugLog = errorLog + debugLog;
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, debugLog);
        }

        /// <summary>
        /// Self-diagnosis of the buffer header: a byte 2 of 0 is logged, a byte 3 above 0 is logged
        /// as an overflow count, and a header byte count that differs from the array length is
        /// examined or logged. It writes only to the debug log and never changes decoding.
        /// </summary>
        private void
        ValidateHeader(byte[] readBytes)
        {
            //first 2 bytes contain length of valid data
            int readerBufLen = readBytes[0];
            readerBufLen |= readBytes[1] << 8; // Byte count

            int iDmatraceEn = readBytes[2];
            int iOverFlow = readBytes[3];
            if (iDmatraceEn == 0)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, $"DMA index set to zero in dma read number {m_DMAReadCount}");
            }
            if (readerBufLen > readBytes.Length)
            {
                int headertype = readBytes[readerBufLen] >> 4;
                int valid = ((readBytes[readerBufLen] & 0b_1111) << 8) | readBytes[readerBufLen - 1];
                if (headertype == 0 && valid == 0)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                    $"DMA Read Header Issue :: No Data present at the end of the chunk in DMA Read number {m_DMAReadCount} \n Raw Bytes : {string.Join(",", readBytes)}");
                }
            }
            else if (readerBufLen != 0)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                        $"DMA Read Header Issue :: Invalid DMA read size, Valid byte count in header {m_DMAReadCount}, Number of bytes received {readBytes.Length} \n Raw Bytes : {string.Join(",", readBytes)}");
            }

            if (iOverFlow > 0)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                    $"DMA Read Header Issue ::DMA Overflow indicated in DMA read count {m_DmaReadCount}, Overflow count {iOverFlow}");
            }
        }

        /// <summary>
        /// The first stored pair with a rising start tick sets the expected gap, and each later
        /// pair is logged if its gap differs. Expected samples per channel are the gap divided by
        /// the spacing of the chunk's first channel: 242400 / 2424 = 100. A channel is logged only
        /// with more than 5 extra samples, so 106 is logged and 105 is not, and shortfalls are
        /// never reported. Channels are also cross-checked both ways against
        /// m_DictBrivatraWmfSignalData.
        /// </summary>
        private void
            ValidateChunkDataAndTimeStampInterval(RTDataChunk currentChunk, RTDataChunk previousChunk)
        {
            long TicksperSample = GetTicksperSample(currentChunk.ChannelInfo.Keys.First());
            if (m_ExpectedTimeStampDiffrence == 0)
            {
                if (currentChunk.TimeStamp > previousChunk.TimeStamp)
                    m_ExpectedTimeStampDiffrence = (currentChunk.TimeStamp - previousChunk.TimeStamp);
                else
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                $"DMA Read Issue :: Current time stamp - {currentChunk.TimeStamp}, less than previous time stamp {previousChunk.TimeStamp}.");
            }
            else
            {
                long cc_TimeStampDiff = (currentChunk.TimeStamp - previousChunk.TimeStamp);
                if (m_ExpectedTimeStampDiffrence != cc_TimeStampDiff)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                $"DMA Read Issue :: Diffrence between current and previous timestamp [{cc_TimeStampDiff}] deviating from expected value [{m_ExpectedTimeStampDiffrence}] in DMA read count {m_DMAReadCount}.");
                }

                int iExpectedSample = (int)(cc_TimeStampDiff / TicksperSample);
                foreach (var chInfo_Key in currentChunk.ChannelInfo.Keys)
                {
                    int sampleCount = currentChunk.ChannelInfo[chInfo_Key].Data.Count;
                    if (sampleCount - iExpectedSample > 5)
                    {
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                    $"DMA Read Issue :: Invalid number of samples {sampleCount} detected for channel {chInfo_Key} in chunk with timestamp {currentChunk.TimeStamp}, Expected sample count to be {iExpectedSample}");
                    }
                    // Requires m_DictBrivatraWmfSignalData to be set when self-diagnosis is on;
                    // reset sets it to null.
                    if (!m_DictBrivatraWmfSignalData.Keys.Contains(chInfo_Key))
                    {
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                    $"DMA Read Issue :: Invalid channel number {chInfo_Key} detected in DMA read data, Contains  {sampleCount} samples");
                    }
                }
                foreach (int key in m_DictBrivatraWmfSignalData.Keys)
                {
                    if (!(currentChunk.ChannelInfo.Keys.Contains(key)))
                    {
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                    $"DMA Read Issue :: Configrued channel number {key}, not detected in chunk with timestamp {currentChunk.TimeStamp}");
                    }
                }

            }
        }
        #endregion

        #region Data read access API

        /// <summary>
        /// Returns the calibrated values of whole chunks whose start tick lies strictly between the
        /// start and start plus interval. A zero start means the first stored chunk, and a zero
        /// interval reaches to the last chunk's start. Because the comparisons are strict, with
        /// chunks at 1000, 3000 and 5000 ticks, a start of 1000 and an interval of 3000 return only
        /// the chunk at 3000.
        /// </summary>
        public List<double>
        GetSamples(int channelNumber, double startTime, double timeIntervalInSeconds)
        {
            List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);

            List<double> lsSamples = new List<double>();
            long fromTime = GetTicksForTime(startTime);
            // toTime is a length in ticks, added to fromTime below.
            long toTime = GetTicksForTime(timeIntervalInSeconds);

            if (fromTime == 0)
            {
                if (lsChunks.Count > 0)
                    fromTime = lsChunks.First().TimeStamp;
            }
            if (toTime == 0)
            {
                if (lsChunks.Count > 0)
                    toTime = lsChunks.Last().TimeStamp - fromTime;
            }
            long endTime = fromTime + toTime;

            foreach (RTDataChunk chunk in lsChunks)
            {
                if (chunk.ChannelInfo.ContainsKey(channelNumber))
                {
                    if (chunk.TimeStamp > fromTime && chunk.TimeStamp < endTime)
                        lsSamples.AddRange(Decode12BitADCValue(channelNumber, chunk.ChannelInfo[channelNumber].Data));
                }
                // Stopping at the first chunk past the end relies on the store being in rising
                // tick order.
                if (chunk.TimeStamp > endTime)
                {
                    break;
                }
            }

            return lsSamples;
        }

        /// <summary>
        /// Get return the time when signal crosses the given voltage 
        /// </summary>
        public double
        GetCrossOverTime(int channelNumber, double startTime, double thresholdValue, int lowerLimitPerc, bool isRaisingEdge = true)
        {
            long s = 0;
            s = GetClockTickForValue(channelNumber, startTime, 0, thresholdValue, isRaisingEdge);
            // 0 is the not-found result. The retry lowers the threshold by thresholdValue *
            // lowerLimitPerc and searches for the opposite edge; lowerLimitPerc multiplies
            // directly, so 0 keeps the threshold and 1 brings it to 0.
            if (s == 0)
            {
                s = GetClockTickForValue(channelNumber, startTime, 0, thresholdValue - (thresholdValue * lowerLimitPerc), !isRaisingEdge);
            }
            // If both searches find nothing, the result is 0 seconds.
            return GetTimeForTicks(s);
        }

        /// <summary>
        /// Get sample value at given time. 
        /// Interpolation is used to get data for intermediate clock ticks
        /// </summary>
        public double
        GetValueAtTime(int channelNumber, double timeInSeconds)
        {
            // Truncates to whole 10 ns ticks, then the tick overload does the lookup.
            long iTargetTimeStampClockTicks = GetTicksForTime(timeInSeconds);
            return GetValueAtTime(channelNumber, iTargetTimeStampClockTicks);
        }

        /// <summary>
        /// Returns -1 when the newest stored chunk for the channel does not start after clockTick,
        /// meaning the data is not yet available. It returns 0 when no chunk is found or an
        /// exception is caught. Otherwise it interpolates linearly between the two samples around
        /// clockTick, assuming samples inside a chunk are evenly spaced from its start, and
        /// calibrates the result for channels other than 11 and 12.
        /// </summary>
        public double
        GetValueAtTime(int channelNumber, long clockTick)
        {
            double decodedValue = 0;
            try
            {
                long ticksPerSample = GetTicksperSample(channelNumber);
                List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);

                if (CheckIfADCDataRead(channelNumber, clockTick))
                {
                    int dataChunkIndex = GetDataChunkIndex(channelNumber, clockTick);
                    if (dataChunkIndex < 0)
                    {
                        return 0;
                    }
                    RTDataChunk chunk = lsChunks[dataChunkIndex];
                    if (chunk.ChannelInfo.ContainsKey(channelNumber))
                    {
                        List<short> sample = chunk.ChannelInfo[channelNumber].Data;
                        // Both operands are long, so the fraction is already dropped here; it
                        // comes back through GetInterpolatedValue. Example: chunk at 10000, 2424
                        // ticks per sample, clockTick 15000. 5000 / 2424 = 2, so samples 2 and 3
                        // at ticks 14848 and 17272 are used, with a ratio of 152 / 2424, about
                        // 0.063.
                        double indexDouble = ((clockTick - chunk.TimeStamp) / ticksPerSample);
                        int indexInt = (int)Math.Floor(indexDouble);
                        int indexIntPlus1 = indexInt + 1;

                        long firstSampleTime = chunk.TimeStamp + (ticksPerSample * indexInt);
                        long nextSampleTime = chunk.TimeStamp + (ticksPerSample * indexIntPlus1);
                        double firstSampleValue = 0;
                        // A chunk holding fewer samples than the requested index reuses its last
                        // sample instead of failing.
                        if (indexInt < sample.Count)
                        {
                            firstSampleValue = sample[indexInt];
                        }
                        else
                        {
                            firstSampleValue = sample.Last();
                        }

                        double nextSampleValue = 0;
                        // The following sample may be in the next chunk: index 5 past a 5-sample
                        // chunk becomes index 0 there. If there is no next chunk, the list index
                        // throws, and the catch below leaves the result at 0.
                        if (indexIntPlus1 >= sample.Count)
                        {
                            int dataIndex = indexIntPlus1 - sample.Count;
                            RTDataChunk nextChunk = lsChunks[dataChunkIndex + 1];
                            if (nextChunk.ChannelInfo[channelNumber].Data.Count > dataIndex)
                                nextSampleValue = nextChunk.ChannelInfo[channelNumber].Data[dataIndex];
                            else
                                nextSampleValue = nextChunk.ChannelInfo[channelNumber].Data.Last();
                        }
                        else
                        {
                            nextSampleValue = sample[indexIntPlus1];
                        }
                        // The interpolated raw value is truncated to an int before calibration, so
                        // 2612.9 becomes 2612.
                        int interpolatedValue = (int)GetInterpolatedValue(clockTick, firstSampleTime, nextSampleTime, firstSampleValue, nextSampleValue);
                        // Temperature channels return raw hundredths unscaled (2537, not 25.37);
                        // the divide by 100 happens only in Decode12BitADCValue's own 11/12
                        // branch.
                        if (channelNumber != 11 && channelNumber != 12)
                            decodedValue = Decode12BitADCValue(channelNumber, interpolatedValue);
                        else
                            decodedValue = interpolatedValue;
                    }
                    else
                    {
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS,
                                    "GRLRTDataManager - GetValueAtTime(): Requied Channel data not found, channel number : " + channelNumber);
                    }
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "GRLRTDataManager - GetValueAtTime(): " + ex);
            }
            return decodedValue;
        }

        /// <summary>
        /// Averages GetValueAtTime at start, start + step and so on while below start +
        /// timeInterval, stepping by the channel spacing: an interval of 5000 with 2424-tick
        /// spacing uses 3 points. A -1 for unread data is averaged in like any other value, and an
        /// interval of 0 or less gives 0 / 0, which is NaN.
        /// </summary>
        public double
        GetAverageValue(int channelNumber, long startClockTick, long timeInterval)
        {
            double average = 0;
            long ticksPerSample = GetTicksperSample(channelNumber);

            double sampleValue = 0;
            double sampleCount = 0;

            long currentTimeStamp = startClockTick;
            while (currentTimeStamp < startClockTick + timeInterval)
            {
                sampleValue += GetValueAtTime(channelNumber, currentTimeStamp);
                currentTimeStamp = currentTimeStamp + ticksPerSample;
                sampleCount++;
            }
            average = (sampleValue / sampleCount);
            return average;
        }

        public double
        GetAverageValue(int channelNumber, double startTime, double timeIntervalInSeconds)
        {
            long startTimeInTicks = GetTicksForTime(startTime);
            long timeIntervalInTicks = GetTicksForTime(timeIntervalInSeconds);
            return GetAverageValue(channelNumber, startTimeInTicks, timeIntervalInTicks);
        }

        public double
        GetAverageValue(int channelNumber, double startTime, double timeIntervalInSeconds, out double minValue,
            out double maxValue)
        {
            long startTimeInTicks = GetTicksForTime(startTime);
            long timeIntervalInTicks = GetTicksForTime(timeIntervalInSeconds);
            return GetAverageValue(channelNumber, startTimeInTicks, timeIntervalInTicks, out minValue, out maxValue);
        }

        /// <summary>
        /// Like the plain tick overload, but a zero start or zero interval is widened to the
        /// channel's stored data. minValue and maxValue come back as -1 when no point was taken.
        /// </summary>
        public double
        GetAverageValue(int channelNumber, long startClockTick, long timeInterval, out double minValue,
            out double maxValue)
        {
            double average = 0;
            long ticksPerSample = GetTicksperSample(channelNumber);

            minValue = double.MaxValue;
            maxValue = double.MinValue;

            double sampleValue = 0;
            double sampleCount = 0;

            List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);
            if (startClockTick == 0)
            {
                if (lsChunks.Count > 0)
                    startClockTick = lsChunks.First().TimeStamp;
            }
            if (timeInterval == 0)
            {
                if (lsChunks.Count > 0)
                    timeInterval = lsChunks.Last().TimeStamp - startClockTick;
            }

            long currentTimeStamp = startClockTick;
            while (currentTimeStamp < startClockTick + timeInterval)
            {
                double val = GetValueAtTime(channelNumber, currentTimeStamp);
                minValue = Math.Min(minValue, val);
                maxValue = Math.Max(maxValue, val);

                sampleValue += val;
                currentTimeStamp = currentTimeStamp + ticksPerSample;
                sampleCount++;
            }
            if (minValue == double.MaxValue)
                minValue = -1;
            if (maxValue == double.MinValue)
                maxValue = -1;

            average = (sampleValue / sampleCount);
            return average;
        }

        public double
        GetAverageValue(int channelNumber, double startTime, double timeIntervalInSeconds, out double minValue, out double maxValue, out double minTime, out double maxTime, int avgSampleCnt = -1)
        {
            long startTimeInTicks = GetTicksForTime(startTime);
            long timeIntervalInTicks = GetTicksForTime(timeIntervalInSeconds);
            return GetAverageValue(channelNumber, startTimeInTicks, timeIntervalInTicks, out minValue, out maxValue, out minTime, out maxTime, avgSampleCnt);
        }

        /// <summary>
        /// Also returns, in seconds (tick / 100000000), the times of the minimum and maximum. With
        /// avgSampleCnt at -1 these are single points. Otherwise min and max are taken over moving
        /// averages of avgSampleCnt points starting at each step, while the returned average is
        /// still over single points.
        /// </summary>
        public double
            GetAverageValue(int channelNumber, long startClockTick, long timeInterval, out double minValue, out double maxValue, out double minTime, out double maxTime, int avgSampleCnt = -1)
        {
            double average = 0;
            long ticksPerSample = GetTicksperSample(channelNumber);

            minValue = double.MaxValue;
            maxValue = double.MinValue;

            // The times default to the given start in seconds. This happens before a zero start is
            // replaced, so a zero start yields 0 here unless a point updates them.
            minTime = (double)(startClockTick) / (double)100000000;
            maxTime = (double)(startClockTick) / (double)100000000;

            double sampleValue = 0;
            double sampleCount = 0;

            List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);
            if (startClockTick == 0)
            {
                if (lsChunks.Count > 0)
                    startClockTick = lsChunks.First().TimeStamp;
            }
            if (timeInterval == 0)
            {
                if (lsChunks.Count > 0)
                    timeInterval = lsChunks.Last().TimeStamp - startClockTick;
            }

            if (avgSampleCnt != -1)
            {
                List<double> avg = new List<double>();
                long currentTimeStamp = startClockTick;
                while (currentTimeStamp < startClockTick + timeInterval)
                {
                    long currentTimeStamp2 = currentTimeStamp;
                    double rval = 0;
                    int k = 0;
                    bool dontProceed = false;
                    // A -1 on the first point of a window ends the whole scan. A -1 later in the
                    // window shortens it, and the sum is divided by the k points taken:
                    // avgSampleCnt 3 with values 2, 4, -1 gives 6 / 2 = 3.
                    for (k = 0; k < avgSampleCnt; k++)
                    {
                        double val = GetValueAtTime(channelNumber, currentTimeStamp2);
                        if (val == -1)
                        {
                            if (k == 0)
                            {
                                dontProceed = true;
                            }
                            break;
                        }
                        rval += val;
                        currentTimeStamp2 = currentTimeStamp2 + ticksPerSample;
                    }
                    if (dontProceed)
                    {
                        break;
                    }
                    avg.Add(rval / k);
                    // Comparing with the min and max of all window averages so far means that on a
                    // tie the time moves to the later window.
                    if (avg.Min() == rval / k)
                    {
                        minTime = (double)(currentTimeStamp) / (double)100000000;
                    }
                    if (avg.Max() == rval / k)
                    {
                        maxTime = (double)(currentTimeStamp) / (double)100000000;
                    }

                    double val1 = GetValueAtTime(channelNumber, currentTimeStamp);

                    sampleValue += val1;
                    currentTimeStamp = currentTimeStamp + ticksPerSample;
                    sampleCount++;
                }
                minValue = avg.Count > 0 ? avg.Min() : -1;
                maxValue = avg.Count > 0 ? avg.Max() : -1;
                average = (sampleValue / sampleCount);

            }
            else
            {
                long currentTimeStamp = startClockTick;
                while (currentTimeStamp < startClockTick + timeInterval)
                {
                    double val = GetValueAtTime(channelNumber, currentTimeStamp);
                    minValue = Math.Min(minValue, val);
                    maxValue = Math.Max(maxValue, val);
                    // Testing equality after Math.Min and Math.Max moves the time to the later
                    // point when values tie.
                    if (minValue == val)
                    {
                        minTime = (double)(currentTimeStamp) / (double)100000000;
                    }
                    if (maxValue == val)
                    {
                        maxTime = (double)(currentTimeStamp) / (double)100000000;
                    }
                    sampleValue += val;
                    currentTimeStamp = currentTimeStamp + ticksPerSample;
                    sampleCount++;
                }
                if (minValue == double.MaxValue)
                    minValue = -1;
                if (maxValue == double.MinValue)
                    maxValue = -1;
                average = (sampleValue / sampleCount);

            }
            return average;
        }


        /// <summary>
        /// Converts seconds to whole ticks, truncating, and hands the work to UpdateEdgeList.
        /// </summary>
        public RTDataMeasInfo GetEdgeList(int channelNumber, double startTime, double timeIntervalInSeconds, Edge edgeRef)
        {
            long startTimeTicks = GetTicksForTime(startTime);
            long timeIntervalInTicks = GetTicksForTime(timeIntervalInSeconds);

            return UpdateEdgeList(channelNumber, startTimeTicks, timeIntervalInTicks, edgeRef);
        }

        /// <summary>
        /// Steps through the channel at its sample spacing and finds edges with hysteresis around
        /// edgeRef's LowRef, Reference and HighRef. An edge is reported once the signal goes on
        /// past HighRef (rising) or LowRef (falling), at the time it first reached Reference. The
        /// range is clamped to the stored chunks, and VoltMin, VoltMax and VoltAvg cover every
        /// point visited. With no stored chunks, an empty result is returned.
        /// </summary>
        public RTDataMeasInfo
        UpdateEdgeList(int chNum, long startClockTick, long timeInterval, Edge edgeRef)
        {
            RTDataMeasInfo edgeDataList = new RTDataMeasInfo();
            try
            {
                var dataChunk_800kHz_Coil = GetDataChunkbyChannel(chNum);
                if (dataChunk_800kHz_Coil.Count <= 0)
                    return edgeDataList;

                long TicksperSample = GetTicksperSample(chNum);
                double Low = 0, Ref = 0, High = 0;

                Low = edgeRef.LowRef;
                Ref = edgeRef.Reference;
                High = edgeRef.HighRef;

                double timeStamp = 0;

                // Starting at the opposite extremes lets the first point set both; with no points
                // they stay at double.MaxValue and double.MinValue.
                edgeDataList.VoltMin = double.MaxValue;
                edgeDataList.VoltMax = double.MinValue;
                double sampleValueAverage = 0;
                double averageCount = 0;

                long currentTimeStamp = dataChunk_800kHz_Coil.First().TimeStamp;
                long endTimeStamp = dataChunk_800kHz_Coil.Last().TimeStamp;

                if (startClockTick == 0)
                    startClockTick = currentTimeStamp;
                if (timeInterval == 0)
                    timeInterval = endTimeStamp - startClockTick;

                // Requests outside the stored data are cut to the span from the first to the last
                // chunk start.
                if (startClockTick < currentTimeStamp)
                    startClockTick = currentTimeStamp;
                if (timeInterval > (endTimeStamp - startClockTick))
                    timeInterval = endTimeStamp - startClockTick;

                // The state names the edge expected next: RISING after the signal has been below
                // LowRef, FALLING after it has been above HighRef. It stays NO_EDGE until one of
                // those happens, so the first edge needs a full excursion.
                EdgeType edgeEarlierState = EdgeType.NO_EDGE;
                bool edgePending = false;
                double lastPointValue = 0;
                double edgeValueAtStateChange = 0;
                double edgeHashFactor = 0;
                currentTimeStamp = startClockTick;

                while (currentTimeStamp < startClockTick + timeInterval)
                {
                    double currentPointValue = GetValueAtTime(chNum, currentTimeStamp);
                    edgeDataList.VoltMin = Math.Min(edgeDataList.VoltMin, currentPointValue);
                    edgeDataList.VoltMax = Math.Max(edgeDataList.VoltMax, currentPointValue);
                    sampleValueAverage += currentPointValue;

                    // The step is taken before the edge checks, so an edge time recorded below is
                    // one sample after the point that reached Reference.
                    currentTimeStamp = currentTimeStamp + TicksperSample;
                    averageCount += 1;

                    // Example with LowRef 1, Reference 2, HighRef 3 and points 0, 2.5, 3.5: 0 sets
                    // RISING, 2.5 marks a pending edge, and 3.5 passes HighRef, which emits a
                    // rising edge at the marked time and switches to FALLING.
                    if (edgeEarlierState == EdgeType.RISING && currentPointValue >= Ref)
                    {
                        if (!edgePending)
                        {
                            if (edgeRef.Type == EdgeType.BOTH ||
                            (edgeRef.Type == EdgeType.RISING))
                            {
                                edgeValueAtStateChange = currentTimeStamp + edgeHashFactor;
                            }
                            edgePending = true;
                        }

                        //if Signal meets hysterisis condtion, flip to falling edge and keep note of rising timestamp
                        if (currentPointValue >= High)
                        {
                            edgeEarlierState = EdgeType.FALLING;
                            if (edgeRef.Type == EdgeType.BOTH ||
                         (edgeRef.Type == EdgeType.RISING && edgePending))
                            {
                                edgeDataList.EdgeList.Add(new EdgeData(edgeValueAtStateChange, EdgeType.RISING));
                            }

                            edgePending = false;
                        }

                        //if Signal doesnot meet edge threshold condition, revert back to Falling Edge 
                        if (Ref <= Low)
                        {
                            edgePending = false;
                        }
                    }
                    else if (edgeEarlierState == EdgeType.FALLING && currentPointValue <= Ref)
                    {
                        if (!edgePending)
                        {
                            if (edgeRef.Type == EdgeType.BOTH ||
                            (edgeRef.Type == EdgeType.FALLING))
                            {
                                timeStamp = currentTimeStamp + edgeHashFactor;
                            }
                            edgePending = true;
                        }

                        //if Signal meets hysterisis condtion, flip to rising edge and keep note of falling timestamp
                        if (currentPointValue <= Low)
                        {
                            edgeEarlierState = EdgeType.RISING;
                            if (edgeRef.Type == EdgeType.BOTH ||
                            (edgeRef.Type == EdgeType.FALLING && edgePending))
                            {
                                edgeDataList.EdgeList.Add(new EdgeData(timeStamp, EdgeType.FALLING));
                            }
                            edgePending = false;
                        }

                        //if Signal doesnot meet edge threshold condition, revert back to rising edge 
                        if (currentPointValue >= High)
                        {
                            edgePending = false;
                        }
                    }
                    else
                    {

                        if (currentPointValue < Low)
                        {
                            edgeEarlierState = EdgeType.RISING;
                            edgePending = false;

                        }
                        else if (currentPointValue > High)
                        {
                            edgeEarlierState = EdgeType.FALLING;
                            edgePending = false;

                        }

                    }

                    lastPointValue = currentPointValue;

                }
                // NaN when the clamped range held no points.
                edgeDataList.VoltAvg = (sampleValueAverage / averageCount);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "RTDataManager->UpdateEdgeList() " + ex);
            }
            return edgeDataList;
        }

        #endregion

        #region Get clock range from value

        public long
        GetClockTickForValue(int channelNumber, double startTime, double timeIntervalInSeconds, double thresholdValue, bool isRisingEdge)
        {
            long startTimeInTicks = GetTicksForTime(startTime);
            long timeIntervalInTicks = GetTicksForTime(timeIntervalInSeconds);
            return GetClockTickForValue(channelNumber, startTimeInTicks, timeIntervalInTicks, thresholdValue, isRisingEdge);
        }

        /// <summary>
        /// Steps forward one sample at a time and returns the first tick whose value is past
        /// thresholdValue and also past the previous point in the edge's direction; 0 means nothing
        /// was found. Example, rising with threshold 2: points 1, 1.5, 2.5 return the tick of 2.5.
        /// </summary>
        public long
        GetClockTickForValue(int channelNumber, long startClockTick, long timeInterval, double thresholdValue, bool isRisingEdge)
        {
            long foundtime = 0;
            List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);

            if (startClockTick == 0)
            {
                if (lsChunks.Count > 0)
                    startClockTick = lsChunks.First().TimeStamp;
            }
            if (timeInterval == 0)
            {
                if (lsChunks.Count > 0)
                    timeInterval = lsChunks.Last().TimeStamp - startClockTick;
            }

            long ticksPerSample = GetTicksperSample(channelNumber);

            long CurrentTimeStamp = ticksPerSample;
            // An average over one sample step takes a single point: the value at startClockTick.
            double avg = GetAverageValue(channelNumber, startClockTick, CurrentTimeStamp);
            long NextTimeStamp = startClockTick + CurrentTimeStamp;
            while (NextTimeStamp < startClockTick + timeInterval)
            {
                double NextValue = GetValueAtTime(channelNumber, NextTimeStamp);

                if (isRisingEdge)
                {
                    if (thresholdValue < NextValue)
                    {
                        if (avg < NextValue)
                        {
                            return NextTimeStamp;
                        }

                    }
                }
                else
                {
                    if (thresholdValue > NextValue)
                    {
                        if (avg > NextValue)
                        {
                            return NextTimeStamp;
                        }

                    }
                }

                // The reference becomes the value just tested, so each step is compared with the
                // point before it.
                avg = GetValueAtTime(channelNumber, NextTimeStamp);

                NextTimeStamp = NextTimeStamp + ticksPerSample;

            }

            return foundtime;

        }


        /// <summary>
        /// Returns -1 if the search finds nothing or an exception is caught here.
        /// </summary>
        public long
        GetClockTickForValue_InReverse(int channelNumber, double startTime, double timeIntervalInSeconds, double thresholdValue, bool isRisingEdge)
        {
            try
            {
                long startTimeInTicks = GetTicksForTime(startTime);
                long timeIntervalInTicks = GetTicksForTime(timeIntervalInSeconds);
                return GetClockTickForValue_InReverse(channelNumber, startTimeInTicks, timeIntervalInTicks, thresholdValue, isRisingEdge);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "RTDataManager -> GetClockTickForValue_InReverse() " + ex);
            }
            return -1;
        }


        /// <summary>
        /// Walks backward from startClockTick, or from the last chunk start when it is 0 or less or
        /// beyond that, down to startClockTick - timeInterval floored at 0. It returns the first
        /// tick whose value is past the threshold and past the value one step later in time, and -1
        /// when nothing matches. A zero interval makes the end equal the start, so no point is
        /// tested.
        /// </summary>
        public long
        GetClockTickForValue_InReverse(int channelNumber, long startClockTick, long timeInterval, double thresholdValue, bool isRisingEdge)
        {
            long foundtime = -1;
            try
            {
                long ticksPerSample = GetTicksperSample(channelNumber);
                List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);
                if (lsChunks.Count > 0)
                {
                    if (startClockTick <= 0 || startClockTick > lsChunks.Last().TimeStamp)
                    {
                        startClockTick = lsChunks.Last().TimeStamp;
                    }

                    long endTime = startClockTick - timeInterval;
                    if (endTime < 0)
                        endTime = 0;

                    long timepershot = ticksPerSample;

                    double avg = GetAverageValue(channelNumber, startClockTick, timepershot);

                    long currentTimeStamp = startClockTick - timepershot;
                    while (currentTimeStamp > endTime)
                    {
                        double currentValue = GetValueAtTime(channelNumber, currentTimeStamp);

                        if (isRisingEdge)
                        {
                            if (thresholdValue < currentValue)
                            {
                                if (avg < currentValue)
                                {
                                    return currentTimeStamp;
                                }

                            }
                        }
                        else
                        {
                            if (thresholdValue > currentValue)
                            {
                                if (avg > currentValue)
                                {
                                    return currentTimeStamp;
                                }

                            }
                        }
                        // Walking backward, the reference becomes the value just tested, which is
                        // the later point in time for the next step.
                        avg = currentValue;

                        currentTimeStamp -= timepershot;
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, "RTDataManager -> GetClockTickForValue_InReverse()" + ex);
            }
            return foundtime;
        }
        /// <summary>
        /// The start of the newest stored chunk for the channel, in seconds; channels 11 and 12
        /// report the rect store's value, and unknown channels give -1 tick, or -1e-8 s.
        /// </summary>
        public double GetCurrentMaxADCTimeStamp(int iChannel)
        {
            long ltimestamp = GetCurrentADCread(iChannel);
            double dtimestamp = GetTimeForTicks(ltimestamp);

            return dtimestamp;
        }

        public bool
        CheckIfADCDataRead(int ichannel, double cclineTimeStampSeconds)
        {
            return CheckIfADCDataRead(ichannel, GetTicksForTime(cclineTimeStampSeconds));
        }

        /// <summary>
        /// errorlimit starts equal to adctimestamp and neither changes before the first test, so
        /// when the newest stored chunk start is at or before ccLineTimeStamp, the first pass
        /// returns false. The result is true only when that start is later than the requested tick:
        /// a last coil chunk at 50000 gives true for 49999 and false for 50000.
        /// </summary>
        public bool
        CheckIfADCDataRead(int ichannel, long ccLineTimeStamp)
        {
            try
            {
                long adctimestamp = GetCurrentADCread(ichannel);
                long errorlimit = adctimestamp;
                int icnt = 0;

                while (adctimestamp <= ccLineTimeStamp)
                {
                    if (errorlimit == adctimestamp)
                    {
                        icnt = icnt + 1;
                        return false;
                    }

                    FWAppObj.FWHost.UpdateStatusDelegate(new StatusObject("Analyzing Captured Data : " + ((adctimestamp * 100) / ccLineTimeStamp).ToString() + "% Done", 0));
                    Thread.Sleep(100);
                    errorlimit = adctimestamp;

                    if (icnt >= m_retryCount)
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "GRLRTDataManager - CheckIfADCDataRead(): " + ex);
            }

            return true;
        }

        public double
GetMaxValueOfChannel(int ichannel, double startTime, double stopTime)
        {
            double maxval = -1;
            return maxval;
        }

        /// <summary>
        /// Max minus min over the points stepped through at the channel spacing. Vmax starts at 0
        /// rather than at the first point, so it is never below 0; points 2, 3 and 2.5 give 3 - 2 =
        /// 1.
        /// </summary>
        public double GetPeaktoPeakVoltage(int ichannel, long startTick, long timeintervaltick)
        {
            double vpkpk = -1;
            double Vmax = 0;
            double Vmin = GetValueAtTime(ichannel, startTick);
            long ticksPerSample = GetTicksperSample(ichannel);
            double val = 0;
            long currenttime = startTick;
            while (currenttime < startTick + timeintervaltick)
            {
                val = GetValueAtTime(ichannel, currenttime);
                currenttime = currenttime + ticksPerSample;
                Vmax = Math.Max(Vmax, val);
                Vmin = Math.Min(Vmin, val);

            }
            vpkpk = Math.Abs(Vmax - Vmin);
            return vpkpk;
        }

        /// <summary>
        /// The start tick is held in the variable named ichannel, and the search covers all
        /// remaining data. Unlike GetCrossOverTime, the retry with the lowered threshold keeps the
        /// same edge direction.
        /// </summary>
        public double
            GetpeaktoPeakCrossoverTime(int iChannel, double Starttime, double dCrossOverVoltage, int lowerLimitPerc, bool IsraiseEdge)
        {
            long clktickdiff = 0;
            long ichannel = GetTicksForTime(Starttime);

            clktickdiff = GetPkPkCrossOverTime(iChannel, ichannel, 0, dCrossOverVoltage, IsraiseEdge);
            if (clktickdiff == 0)
            {
                clktickdiff = GetPkPkCrossOverTime(iChannel, ichannel, 0, dCrossOverVoltage - (dCrossOverVoltage * lowerLimitPerc), IsraiseEdge);
            }

            return GetTimeForTicks(clktickdiff);
        }

        /// <summary>
        /// Same search as GetClockTickForValue, except that the first reference is
        /// GetPeaktoPeakVoltage over one sample step. That covers one point, so for a first point
        /// of 2.5, Vmax and Vmin are both 2.5 and the reference is 0; on a rising search, the first
        /// step then only has to exceed the threshold.
        /// </summary>
        private long GetPkPkCrossOverTime(int channelNumber, long startClockTick, long timeInterval, double thresholdValue, bool isRisingEdge)
        {
            long foundtime = 0;
            List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);

            if (startClockTick == 0)
            {
                if (lsChunks.Count > 0)
                    startClockTick = lsChunks.First().TimeStamp;
            }
            if (timeInterval == 0)
            {
                if (lsChunks.Count > 0)
                    timeInterval = lsChunks.Last().TimeStamp - startClockTick;
            }

            long ticksPerSample = GetTicksperSample(channelNumber);

            long CurrentTimeStamp = ticksPerSample;
            double avg = GetPeaktoPeakVoltage(channelNumber, startClockTick, CurrentTimeStamp);

            long NextTimeStamp = startClockTick + CurrentTimeStamp;
            while (NextTimeStamp < startClockTick + timeInterval)
            {

                double NextValue = GetValueAtTime(channelNumber, NextTimeStamp);

                if (isRisingEdge)
                {
                    if (thresholdValue < NextValue)
                    {
                        if (avg < NextValue)
                        {
                            return NextTimeStamp;
                        }

                    }
                }
                else
                {
                    if (thresholdValue > NextValue)
                    {
                        if (avg > NextValue)
                        {
                            return NextTimeStamp;
                        }

                    }
                }

                avg = GetValueAtTime(channelNumber, NextTimeStamp);

                NextTimeStamp = NextTimeStamp + ticksPerSample;

            }

            return foundtime;

        }

        public double GetPeaktoPeakVoltage(int ichannel, double startTime, double timeIntervalSecs)
        {
            long sttime = GetTicksForTime(startTime);
            long incr = GetTicksForTime(timeIntervalSecs);
            return GetPeaktoPeakVoltage(ichannel, sttime, incr);
        }

        /// <summary>
        /// Uses the same start conversion and lowered-threshold retry as
        /// GetpeaktoPeakCrossoverTime; duration is passed through, in ticks, to the search below.
        /// </summary>
        public double
        GetSinusoidalPkpKCrossOverTime(int channelNumber, double Starttime, double dCrossOverVoltage, int lowerLimitPerc, double dCrossOverVotlageDuration, bool IsraiseEdge, int duration)
        {
            long clktickdiff = 0;
            long ichannel = GetTicksForTime(Starttime);

            clktickdiff = GetSinusoidalPkPkCrossOverTime(channelNumber, ichannel, 0, dCrossOverVoltage, IsraiseEdge, duration);
            if (clktickdiff == 0)
            {
                clktickdiff = GetSinusoidalPkPkCrossOverTime(channelNumber, ichannel, 0, dCrossOverVoltage - (dCrossOverVoltage * lowerLimitPerc), IsraiseEdge, duration);
            }

            return GetTimeForTicks(clktickdiff);
        }

        /// <summary>
        /// With duration -1 this is the GetPkPkCrossOverTime search. With a duration set, a rising
        /// candidate is accepted only if every point from it up to startClockTick + duration stays
        /// above the threshold and keeps increasing. The limit counts from the search start, so a
        /// candidate at or past it is never accepted because no point gets checked. Falling
        /// searches ignore duration.
        /// </summary>
        private long
            GetSinusoidalPkPkCrossOverTime(int channelNumber, long startClockTick, long timeInterval,
            double thresholdValue, bool isRisingEdge, int duration = -1)
        {
            long foundtime = 0;
            List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);

            if (startClockTick == 0)
            {
                if (lsChunks.Count > 0)
                    startClockTick = lsChunks.First().TimeStamp;
            }
            if (timeInterval == 0)
            {
                if (lsChunks.Count > 0)
                    timeInterval = lsChunks.Last().TimeStamp - startClockTick;
            }

            long ticksPerSample = GetTicksperSample(channelNumber);

            long CurrentTimeStamp = ticksPerSample;
            double avg = GetPeaktoPeakVoltage(channelNumber, startClockTick, CurrentTimeStamp);
            bool bMatchingCrosserWithDuration = false;
            long NextTimeStamp = startClockTick + CurrentTimeStamp;
            while (NextTimeStamp < startClockTick + timeInterval)
            {

                double NextValue = GetValueAtTime(channelNumber, NextTimeStamp);
                if (duration != -1)
                {
                    if (isRisingEdge)
                    {
                        double thresholdDurationValueInLoop = avg;
                        if (thresholdValue < NextValue)
                        {
                            if (avg < NextValue)
                            {
                                //find matching edge condition
                                long newNextTimeStamp = NextTimeStamp;
                                while (newNextTimeStamp < startClockTick + duration)
                                {
                                    double durationNextValue = GetValueAtTime(channelNumber, newNextTimeStamp);
                                    if (thresholdValue < durationNextValue)
                                    {
                                        if (thresholdDurationValueInLoop < durationNextValue)
                                        {
                                            bMatchingCrosserWithDuration = true;

                                        }
                                        else
                                        {
                                            bMatchingCrosserWithDuration = false;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        bMatchingCrosserWithDuration = false;
                                        break;
                                    }

                                    thresholdDurationValueInLoop = durationNextValue;

                                    newNextTimeStamp = newNextTimeStamp + ticksPerSample;

                                }
                                if (bMatchingCrosserWithDuration)
                                    return NextTimeStamp;
                            }

                        }
                    }
                    else
                    {
                        if (thresholdValue > NextValue)
                        {
                            if (avg > NextValue)
                            {
                                //find matching edge condition
                                return NextTimeStamp;
                            }

                        }
                    }
                }
                else
                {

                    if (isRisingEdge)
                    {
                        if (thresholdValue < NextValue)
                        {
                            if (avg < NextValue)
                            {
                                //find matching edge condition
                                return NextTimeStamp;
                            }

                        }
                    }
                    else
                    {
                        if (thresholdValue > NextValue)
                        {
                            if (avg > NextValue)
                            {
                                //find matching edge condition
                                return NextTimeStamp;
                            }

                        }
                    }
                }


                avg = GetValueAtTime(channelNumber, NextTimeStamp);

                NextTimeStamp = NextTimeStamp + ticksPerSample;

            }

            return foundtime;

        }

        #endregion

        /// <summary>
        /// Straight-line interpolation: with 10 at tick 0 and 20 at tick 2424, tick 606 gives 10 +
        /// 10 * 0.25 = 12.5. Equal sample times return the mean instead of dividing by zero.
        /// </summary>
        private double
        GetInterpolatedValue(long newSampleTime, long previousSampleTime, long nextSampleTime, double previousSampleValue, double nextSampleValue)
        {
            if (nextSampleTime - previousSampleTime == 0)
            {
                return (previousSampleValue + nextSampleValue) / 2;
            }

            double intermediateRatio = (double)(newSampleTime - previousSampleTime) / (double)(nextSampleTime - previousSampleTime);

            double amt_to_be_added = (nextSampleValue - previousSampleValue) * intermediateRatio;

            double interpolatedValue = previousSampleValue + amt_to_be_added;

            return interpolatedValue;
        }

        /// <summary>
        /// Binary search for the chunk that starts at or before chunkTickIndex and whose next chunk
        /// starts after it, seeded by m_LastAccessedChunk to narrow the range to one side. Example
        /// with starts 100, 200, 300, hint 0 and tick 250: the range is 0 to 3, mid 1 fails, and
        /// mid 2 finds 200 &lt;= 250 &lt; 300, returning 1 and storing it as the new hint. A tick
        /// before the first chunk returns 0, and -1 means not found.
        /// </summary>
        private int
        GetDataChunkIndex(int channelNumber, long chunkTickIndex)
        {

            List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channelNumber);

            int first = 0;
            int last = lsChunks.Count;
            // The hint is shared across the coil, rect and temperature lists, so it is clamped to
            // this list's last index before use.
            if (m_LastAccessedChunk >= last)
                m_LastAccessedChunk = Math.Max(0, last - 1);


            if (chunkTickIndex < lsChunks[m_LastAccessedChunk].TimeStamp)
            {
                last = m_LastAccessedChunk;
            }
            else
            {
                first = m_LastAccessedChunk;
            }

            while (first <= last)
            {

                int mid = (first + last) / 2;

                if (mid >= 1)
                {
                    if (chunkTickIndex < lsChunks[mid].TimeStamp)
                    {
                        if (chunkTickIndex >= lsChunks[mid - 1].TimeStamp)
                        {
                            // The found index becomes the next hint; the mid-0 branch below stores
                            // it only when the tick is not before the first chunk.
                            m_LastAccessedChunk = --mid;
                            return mid;
                        }
                        else
                        {
                            last = mid - 1;
                        }
                    }
                    else
                    {
                        first = mid + 1;
                    }
                }
                else
                {
                    if (chunkTickIndex >= lsChunks[mid].TimeStamp)
                        m_LastAccessedChunk = mid;

                    return mid;
                }

            }
            return -1;

        }

        #region DecodeSampleValues

        /// <summary>
        /// Get physical value from raw sampled data for Coil and Voltage channels
        /// </summary>
        public List<double>
        Decode12BitADCValue(int channel, List<short> sampleValue)
        {
            //mV value , for voltage and coil
            List<double> decodedValues = new List<double>();
            for (int i = 0; i < sampleValue.Count; i++)
            {
                decodedValues.Add(Decode12BitADCValue(channel, sampleValue[i]));
            }

            return decodedValues;
        }

        /// <summary>
        /// For calibrated channels, picks the first segment whose dStartVal to dStopVal range holds
        /// the raw value, falling back to the first or last segment for values below or above every
        /// range. It returns the absolute value of (raw - Offset) / (Gradient * 1000). Channels 11
        /// and 12 return raw / 100 (2537 gives 25.37), and any other uncalibrated channel returns
        /// 0.
        /// </summary>
        public double
        Decode12BitADCValue(int channel, int sampleValue)
        {
            double decodedValue = 0;
            if (m_CalibrationData.ContainsKey((MeasurementChannels)channel))
            {
                CalibrationData calib = m_CalibrationData[(MeasurementChannels)channel];
                double gradientval = 0;
                double offsetval = 0;

                double dval = (double)sampleValue;

                var gradientlist = calib.Gradient.Where((x) => (dval) >= x.Value.dStartVal && (dval) <= x.Value.dStopVal).ToList();

                if (gradientlist.Count > 0)
                {
                    gradientval = gradientlist[0].Value.Gradient * 1000;
                    offsetval = gradientlist[0].Value.Offset;
                }

                if (gradientval <= 0)
                {
                    if (dval <= calib.Gradient.First().Value.dStartVal)
                    {
                        gradientval = calib.Gradient.First().Value.Gradient * 1000;
                        offsetval = calib.Gradient.First().Value.Offset;
                    }
                    else if (dval >= calib.Gradient.Last().Value.dStopVal)
                    {
                        gradientval = calib.Gradient.Last().Value.Gradient * 1000;
                        offsetval = calib.Gradient.Last().Value.Offset;
                    }
                }

                dval = sampleValue - offsetval;

                decodedValue = Math.Abs(dval / (gradientval));

            }
            else if (channel == 11 || channel == 12)
            {
                decodedValue = sampleValue / 100.0;
            }

            return decodedValue;
        }

        /// <summary>
        /// A single straight line using the channel's ConstantOffset and AvgGradient instead of the
        /// segment table; uncalibrated channels return 0.
        /// </summary>
        public double
        DecodeRectifiedVoltagecurrent(int channel, int sampleValue)
        {
            double decodedValue = 0;
            if (m_CalibrationData.ContainsKey((MeasurementChannels)channel))
            {
                double dataafterGainoffset = sampleValue - m_CalibrationData[(MeasurementChannels)channel].ConstantOffset;

                decodedValue = Math.Abs(dataafterGainoffset / (m_CalibrationData[(MeasurementChannels)channel].AvgGradient * 1000));
            }
            return decodedValue;
        }

        #endregion

        #region CalibrationData

        /// <summary>
        /// Creates a new calibration map before parsing, so a parse failure, which is only logged,
        /// leaves the segments added before it. The ?. skips logging when no host exists yet, since
        /// this runs from the constructor.
        /// </summary>
        private void
        LoadDefaultCalibration()
        {
            try
            {
                m_CalibrationData = new Dictionary<MeasurementChannels, CalibrationData>();
                ReadDefaultCalibration();
            }
            catch (System.Exception ex)
            {
                FWAppObj.FWHost?.WriteToDebugLogger(DebugModeType.STATUS, " GRLRTDataManager: LoadDefaultCalibration() -" + ex);
            }
        }

        /// <summary>
        /// Parses segments separated by '$'. The leading '$' makes element 0 empty, so element i
        /// fills channel (MeasurementChannels)(i - 1), which is 0 to 3 here. Each element holds
        /// comma-separated 'x - raw' pairs, and each neighbouring pair becomes one line: pairs 10 -
        /// 100 and 20 - 300 give gradient (300 - 100) / (20 - 10) = 20 and offset 100 - 20 * 10 =
        /// -100, stored under key 10.
        /// </summary>
        public void
        ReadDefaultCalibration()
        {
            string m1_cal_100V_Data = "$0 - 2038, 2498 - 2150, 4999 - 2262, 7497 - 2374, 9998 - 2486, 12497 - 2598, 14996 - 2712, 17497 - 2820, 19997 - 2933, 24996 - 3157"
                + "$ 0 - 2051, 250 - 2194, 500 - 2337, 750 - 2480, 1000 - 2623, 1250 - 2766, 1500 - 2909, 2000 - 3195, 2500 - 3481, 3000 - 3768"
                + "$ 0 - 0, 2498 - 741, 4999 - 1482, 7497 - 2226, 9998 - 2969, 12497 - 3712, 14996 - 4454, 17497 - 5168, 19997 - 5910, 24997 - 7395"
                + "$ 0 - 358, 248 - 808, 499 - 1263, 749 - 1715, 999 - 2169, 1248 - 2622, 1499 - 3077, 1998 - 3983, 2498 - 4891, 3000 - 5795";

            string[] sGainList = m1_cal_100V_Data.Split(new char[] { '$' });
            List<Tuple<int, int>> lsGains = new List<Tuple<int, int>>();
            for (int i = 0; i < sGainList.Length; i++)
            {
                lsGains = new List<Tuple<int, int>>();
                if (sGainList[i] != "")
                {
                    string[] sGains = sGainList[i].Split(new char[] { ',' });
                    for (int j = 0; j < sGains.Length; j++)
                    {
                        if (sGains[j] != "")
                        {
                            string[] sValgain = sGains[j].Split(new char[] { '-' });
                            if (sValgain.Length > 1)
                            {
                                // Convert.ToInt32 accepts the spaces around each number; a
                                // non-numeric field throws and ends the parse in
                                // LoadDefaultCalibration's catch.
                                lsGains.Add(new Tuple<int, int>(Convert.ToInt32(sValgain[0]), Convert.ToInt32(sValgain[1])));
                            }
                        }
                    }
                    // n points give n - 1 segments, so an element with fewer than two points adds
                    // nothing for its channel.
                    for (int j = 0; j < lsGains.Count - 1; j++)
                    {
                        int start = 0;
                        int stop = 0;
                        start = lsGains[j].Item1;
                        stop = lsGains[j + 1].Item1;

                        double startval = 0;
                        double stopval = 0;
                        startval = lsGains[j].Item2;
                        stopval = lsGains[j + 1].Item2;
                        double grad = (stopval - startval) / (stop - start);

                        double offset = startval - (grad * (start));

                        // The channel comes from the element's position, so the order of the '$'
                        // elements decides which channel each table belongs to.
                        if (m_CalibrationData.ContainsKey((MeasurementChannels)(i - 1)))
                            m_CalibrationData[(MeasurementChannels)(i - 1)].Gradient.Add(start, new Gradientinfo(grad, startval, stopval, offset));
                        else
                        {
                            CalibrationData caldata = new CalibrationData((MeasurementChannels)(i - 1), 0);
                            caldata.Gradient.Add(start, new Gradientinfo(grad, startval, stopval, offset));

                            m_CalibrationData.Add((MeasurementChannels)(i - 1), caldata);
                        }
                    }
                }
            }

        }

        #endregion

        #region Logging and Debugging

        /// <summary>
        /// Writes one CSV line per channel per logged chunk, in tick order: key, the chunk's
        /// ValidSampleCount, CH plus channel id, sample count, then each sample wrapped in commas.
        /// A chunk at 100 with ValidSampleCount 50 and samples 7 and 9 on channel 0 gives
        /// '100,50,CH0,2,,7,,9,'. Packet-only entries are skipped, and the per-channel totals from
        /// m_ChannelSampleCount follow.
        /// </summary>
        public
        void
        LogRTData()
        {
            try
            {
                // The culture's date and time text has '/', ':' and spaces turned into underscores
                // so it fits in a file name.
                string dateandtime = DateTime.Now.ToString();
                dateandtime = dateandtime.Replace("/", "_");
                dateandtime = dateandtime.Replace(":", "_");
                dateandtime = dateandtime.Replace(" ", "_");
                // false overwrites any file of the same name.
                m_DebugLog = new StreamWriter((FWAppObj.FWHost.AppDataFolder + "LogFiles\\RTDebug" + dateandtime + ".csv"), false);
                string str = "";
                if (m_DebugData != null)
                {
                    foreach (long key in m_DebugData.Keys)
                    {
                        DebugData debugData = m_DebugData[key];
                        if (debugData.m_DataChunk != null)
                        {
                            RTDataChunk chunk = debugData.m_DataChunk;
                            int validSampleCount = chunk.ValidSampleCount;
                            foreach (int channelid in chunk.ChannelInfo.Keys)
                            {
                                str = "";
                                str = str + key.ToString() + ",";
                                str = str + validSampleCount + ",";
                                int sampleCount = chunk.ChannelInfo[channelid].Data.Count;
                                str = str + "CH" + channelid + "," + sampleCount + ",";
                                for (int i = 0; i < sampleCount; i++)
                                {
                                    str = str + "," + chunk.ChannelInfo[channelid].Data[i] + ",";
                                }
                                m_DebugLog.WriteLine(str);
                            }
                        }

                    }
                    str = "";
                    foreach (int channelId in m_ChannelSampleCount.Keys)
                    {
                        m_DebugLog.WriteLine("Channel " + channelId + ",Sample Count " + m_ChannelSampleCount[channelId]);
                    }
                    m_DebugLog.Close();
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "GRLRTDataManager - LogRTData(): " + ex);
            }
        }

        /// <summary>
        /// Appends every captured raw buffer from the static DebugData.m_RawData as one line of
        /// decimal byte values. The list is not cleared here, so a later call writes the same
        /// buffers again.
        /// </summary>
        public
        void
        LogRawData()
        {
            string dateandtime = DateTime.Now.ToString();
            dateandtime = dateandtime.Replace("/", "_");
            dateandtime = dateandtime.Replace(":", "_");
            dateandtime = dateandtime.Replace(" ", "_");
            m_DebugLog = new StreamWriter((FWAppObj.FWHost.AppDataFolder + "LogFiles\\RawDataLog" + dateandtime + ".csv"), true);

            string str = "";

            foreach (List<byte> rawdata in DebugData.m_RawData)
            {
                str += string.Join(",", rawdata);
                str += Environment.NewLine;
            }

            m_DebugLog.WriteLine(str);

            m_DebugLog.Close();
        }

        /// <summary>
        /// Average ticks per sample: the span from the first to the last stored chunk start,
        /// divided by the samples in chunks 0 to LastChunkIndex - 2. Starts 0 and 242400 with 100
        /// samples counted give 2424. Only channels present in m_DictBrivatraWmfSignalData are
        /// counted; with none counted, the double division gives infinity or NaN.
        /// </summary>
        private double
        ComputeSampleRateTicksForChannel(int LastChunkIndex, int channel)
        {
            double sampleRateticks = 0;
            try
            {

                List<RTDataChunk> lsChunks = GetDataChunkbyChannel(channel);

                int Totalsamples = 0;
                for (int i = 0; i < LastChunkIndex - 1; i++)
                {
                    RTDataChunk chunk = lsChunks[i];
                    if (m_DictBrivatraWmfSignalData.ContainsKey(channel))
                    {
                        RTChannelData dataOf1stchunk = chunk.ChannelInfo[channel];
                        Totalsamples += dataOf1stchunk.Data.Count;
                    }
                }
                double starttime = lsChunks.First().TimeStamp;
                double stoptime = lsChunks.Last().TimeStamp;
                sampleRateticks = ((stoptime - starttime) / Totalsamples);
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "Sample rate: " + sampleRateticks.ToString("##.#####") + "StartTime :" + starttime.ToString("#0.#####") + "stopTime: " + stoptime.ToString("#0.####") + "channel No:" + channel + "last chunk Index :" + LastChunkIndex.ToString());

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "GRLRTDataManager - ComputeSampleRateTicksForChannel(): " + ex);
            }
            return sampleRateticks;

        }

        /// <summary>
        /// Writes both log files only when coil or rect chunk logging is on; m_LogEnabled alone
        /// does not trigger a write.
        /// </summary>
        public
        void
        TransferDataToFile(MeasurementChannels chToSave = MeasurementChannels.NONE)
        {
            try
            {
                if (m_LogEnabled_Coil || m_LogEnabled_Rect)
                {
                    LogRTData();
                    LogRawData();
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "GRLRTDataManager - TransferDataToFile(): " + ex);
            }
        }

        /// <summary>
        /// Exports the rect, coil and temperature stores of FWAppObj.FWHost.RTDataManager, which
        /// need not be this instance, as JSON lists of DecodedDataChunk under
        /// Report/UnitTestFiles/TestName, overwriting earlier files. An empty store writes no file,
        /// so a file from an earlier run can remain.
        /// </summary>
        public
        void
        RTdataChunksToJsonFile(string TestName)
        {
            try
            {
                // Where JSONfileforPackets puts the test's messages, in the platform's form.
                string folderpath = (FWAppObj.FWHost.AppDataFolder + "Report\\UnitTestFiles").Replace('\\', Path.DirectorySeparatorChar);
                // Determine whether the directory exists.
                if (!Directory.Exists(folderpath))
                {
                    // Create the directory it does not exist.
                    Directory.CreateDirectory(folderpath);
                }

                string folderpath1 = Path.Combine(folderpath, TestName);
                // Determine whether the directory exists.
                if (!Directory.Exists(folderpath1))
                {
                    // Create the directory it does not exist.
                    Directory.CreateDirectory(folderpath1);
                }

                if (FWAppObj.FWHost.RTDataManager.RTDataStore_Rect?.Count > 0)
                {
                    List<DecodedDataChunk> rtdatachunk = GetDecodedValuesforcompletechunk(FWAppObj.FWHost.RTDataManager.RTDataStore_Rect);
                    File.WriteAllText(Path.Combine(folderpath1, "RTDRectChunk.json"), JsonConvert.SerializeObject(rtdatachunk));
                }

                if (FWAppObj.FWHost.RTDataManager.RTDataStore_Coil?.Count > 0)
                {
                    List<DecodedDataChunk> rtdatachunk = GetDecodedValuesforcompletechunk(FWAppObj.FWHost.RTDataManager.RTDataStore_Coil);
                    File.WriteAllText(Path.Combine(folderpath1, "RTDCoilChunk.json"), JsonConvert.SerializeObject(rtdatachunk));
                }
                if (FWAppObj.FWHost.RTDataManager.RTDataStore_Temp?.Count > 0)
                {
                    List<DecodedDataChunk> rtdatachunk = GetDecodedValuesforcompletechunk(FWAppObj.FWHost.RTDataManager.RTDataStore_Temp);
                    File.WriteAllText(Path.Combine(folderpath1, "RTDTempChunk.json"), JsonConvert.SerializeObject(rtdatachunk));

                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "GRLRTDataManager - dataToJsonFile(): " + ex);
            }
        }
        #endregion

        #region Time Conversion
        /// <summary>
        /// Divides by the 10 ns tick and truncates toward zero: 0.00025 s gives about 25000 ticks.
        /// Fractions of a tick are dropped, which can cost one tick when the division lands just
        /// below a whole number.
        /// </summary>
        public long
        GetTicksForTime(double timeInSeconds)
        {
            long timeInClockTick = 0;
            timeInClockTick = (long)(timeInSeconds / m_ClkTickTimeSec);
            return timeInClockTick;
        }

        public
        double
        GetTimeForTicks(long ticks)
        {
            double time = 0;
            // m_ClkTickTimeSec, which ClockTickTime also returns, and the 100000000 divisors must all
            // describe the same 10 ns tick.
            time = ticks * m_ClkTickTimeSec;
            // Example: 2424 ticks give 2.424e-5 s.
            return time;
        }
        #endregion

        #region Channel information and mapping

        /// <summary>
        /// The same hardware ids 0 and 1 mean different channels depending on the stream flag: coil
        /// voltage and current on the coil stream, rectified voltage and current on the rect
        /// stream.
        /// </summary>
        private void
        UpdateChannelInd()
        {
            ChannelsMapping.Add(new Tuple<int, bool, MeasurementChannels>(0, false, MeasurementChannels.Coil_Voltage));
            ChannelsMapping.Add(new Tuple<int, bool, MeasurementChannels>(1, false, MeasurementChannels.Coil_Current));

            ChannelsMapping.Add(new Tuple<int, bool, MeasurementChannels>(0, true, MeasurementChannels.Rectified_Voltage_UP));
            ChannelsMapping.Add(new Tuple<int, bool, MeasurementChannels>(1, true, MeasurementChannels.Rectified_Current_UP));
        }

        /// <summary>
        /// Scans the whole map; the last matching entry wins, and no match gives
        /// MeasurementChannels.NONE.
        /// </summary>
        public MeasurementChannels
        GetMappedChannel(int chnlID, bool IsrectifedVolt)
        {
            MeasurementChannels chnl = MeasurementChannels.NONE;
            for (int i = 0; i < ChannelsMapping.Count; i++)
            {
                if (ChannelsMapping[i].Item1 == chnlID)
                {
                    if (ChannelsMapping[i].Item2 == IsrectifedVolt)
                        chnl = ChannelsMapping[i].Item3;
                }

            }
            return chnl;
        }

        //for timestamp verification
        public bool VerifyTimestamp(List<byte> Timestampbytes)
        {
            bool bisvalidation = false;
            if (Timestampbytes.Count >= 8)
            {
                if (((Timestampbytes[1] >> 4) & 0b_1111) == 15 &&
                    ((Timestampbytes[3] >> 4) & 0b_1111) == 15 &&
                    ((Timestampbytes[5] >> 4) & 0b_1111) == 15 &&
                    ((Timestampbytes[7] >> 4) & 0b_1111) == 15)
                {
                    bisvalidation = true;
                }
            }

            return bisvalidation;
        }

        /// <summary>
        /// Joins the low 12 bits of four little-endian words into a 48-bit tick: words 0 and 1 give
        /// bits 0 to 23, and words 2 and 3 give bits 24 to 47. For the first half, bytes 0x34,
        /// 0xF2, 0x78, 0xF5 give 0x5 &lt;&lt; 20 | 0x78 &lt;&lt; 12 | 0x2 &lt;&lt; 8 | 0x34 =
        /// 0x578234. Arrays of 8 bytes or fewer return 0, and startindex + 7 must lie inside the
        /// array.
        /// </summary>
        public long
        GetTimestamp(int startindex, byte[] Chbytes)
        {
            long Timestampvalue = 0;

            if (Chbytes.Length > 8)
            {
                int index = startindex;

                long lval = (Chbytes[index + 3] & 0xF) << 20 | (Chbytes[index + 2] << 12) | ((Chbytes[index + 1] & 0xF) << 8) | Chbytes[index];
                long hval = (Chbytes[index + 7] & 0xF) << 20 | (Chbytes[index + 6] << 12) | ((Chbytes[index + 5] & 0xF) << 8) | Chbytes[index + 4];
                Timestampvalue = ((hval) << (12 + 12) | lval);
            }

            return Timestampvalue;

        }

        /// <summary>
        /// Channels 0 and 1 read the coil store, 2 and 3 the rect store, and 11 and 12 the
        /// temperature store; any other number gets a new empty list, so queries on it find no
        /// data.
        /// </summary>
        private
            List<RTDataChunk>
        GetDataChunkbyChannel(int iChannel)
        {
            if (iChannel <= 1 && iChannel >= 0)
                return m_AdcDataStore_coil;
            else if (iChannel >= 2 && iChannel <= 3)
                return m_AdcDataStore_Rect;
            else if (iChannel >= 11 && iChannel <= 12)
                return m_AdcDataStore_Temp;

            return new List<RTDataChunk>();
        }

        /// <summary>
        /// Any other channel returns -1, which makes CheckIfADCDataRead report no data for every
        /// non-negative tick.
        /// </summary>
        private
        long GetCurrentADCread(int iChannel)
        {
            if (iChannel <= 1 && iChannel >= 0)
                return m_LastADCTimeStamp_coil;
            else if (iChannel >= 2 && iChannel <= 3)
                return m_LastADCTimeStamp_rect;
            else if (iChannel >= 11 && iChannel <= 12)
                return m_LastADCTimeStamp_rect;

            return -1;
        }

        /// <summary>
        /// 2424 ticks for coil and temperature channels, 10605 for rect, and -1 for any other
        /// channel.
        /// </summary>
        private long
        GetTicksperSample(int iChannel)
        {
            if (iChannel == 1 || iChannel == 0)
                return (long)(Tickspersample_Coil * (Subsample_Coil + 1));
            else if (iChannel == 2 || iChannel == 3)
                return (long)(Tickspersample_Rect * (Subsample_Rect + 1));
            else if (iChannel == 11 || iChannel == 12)
                return (long)(Tickspersample_Coil * (Subsample_Coil + 1));

            return -1;
        }
        #endregion

        #region Temperature Sense

        /// <summary>
        /// Scales raw hundredths by 0.01 (2537 becomes 25.37) and keeps the largest value seen
        /// since the last reset; the -1 start is replaced by the first reading above it.
        /// </summary>
        private void
        GetMaxTemp(short imaxvalue)
        {
            if (EnableTempMaxValue)
            {
                double iTemp = imaxvalue * 0.01;

                MaxTemperatureValue = Math.Max(MaxTemperatureValue, iTemp);
            }
        }

        #endregion

        #region Table Usable values
        /// <summary>
        /// Converts each chunk to a DecodedDataChunk with its start in seconds (tick / 100000000)
        /// and its raw sample lists per channel; the samples are not calibrated here.
        /// </summary>
        private List<DecodedDataChunk>
     GetDecodedValuesforcompletechunk(List<RTDataChunk> rTDataChunk)
        {
            List<DecodedDataChunk> decodedRtdataList = new List<DecodedDataChunk>();
            DecodedDataChunk decodertData = null;

            for (int i = 0; i < rTDataChunk.Count; i++)
            {
                RTDataChunk dataChunk = rTDataChunk[i];
                decodertData = new DecodedDataChunk(((double)dataChunk.TimeStamp / 100000000), dataChunk.TicksPerSample, dataChunk.ValidSampleCount);
                foreach (var id in dataChunk.ChannelInfo)
                {
                    decodertData.Channeldata.Add(id.Key, id.Value.Data);
                }
                decodedRtdataList.Add(decodertData);
            }

            return decodedRtdataList;
        }

        /// <summary>
        /// Reverses the conversion above: seconds times 100000000, cast to long with truncation, so
        /// a time whose product lands just below a whole number comes back one tick lower. Chunks
        /// are built with the TicksPerSample and ValidSampleCount read from the objects, not from
        /// the current spacing settings.
        /// </summary>
        public List<RTDataChunk>
        GetRTDataChunkFromDecodedObj(List<DecodedDataChunk> decodedDatas)
        {
            List<RTDataChunk> rtDataChunklist = new List<RTDataChunk>();

            RTDataChunk rtdatachunk = null;
            for (int i = 0; i < decodedDatas.Count; i++)
            {
                rtdatachunk = new RTDataChunk((long)(decodedDatas[i].TimeStamp * 100000000), decodedDatas[i].TicksPerSample, decodedDatas[i].ValidSampleCount);
                foreach (var id in decodedDatas[i].Channeldata)
                {
                    RTChannelData rTChannelData = new RTChannelData(id.Value);
                    rtdatachunk.ChannelInfo.Add(id.Key, rTChannelData);
                }
                rtDataChunklist.Add(rtdatachunk);
            }

            return rtDataChunklist;
        }

        #endregion

        public static double CableComponsation = 0;
    }
}
