using AppFrameWork;
using PelvoTec;
using System;
using System.Collections.Generic;
using System.Threading;

namespace TeldeVio
{
    /// <summary>
    /// Feeds the plot's data store: once initialized, a background thread moves the ADC chunks
    /// (coil, rectifier, temperature) and the decoded packets that the real-time data manager
    /// collects into the PelvoTec DataStore, until ForceStop is set. While PlotEnabled is false
    /// nothing is moved.
    /// </summary>
    public class C2SnifferNew
    {
        public List<MeasurementChannels> _measurementChannels;
        public bool ForceStop = false;
        public bool PlotEnabled = true;

        private DataStore m_DataStore = null;
        private Thread m_FeedThread = null;
        private readonly object m_Lock = new object();
        private int m_CoilChunkInd = 0;
        private int m_RectChunkInd = 0;
        private int m_TempChunkInd = 0;
        private int m_PktInd = 0;
        private const int FEED_INTERVAL_MS = 200;

        public C2SnifferNew(List<MeasurementChannels> channels)
        {
            _measurementChannels = channels;
            GRLRTDataManager.ResetSniffer += OnResetSniffer;
        }

        /// <summary>
        /// The plot's data store; null until Initialize has run.
        /// </summary>
        public DataStore GetDataStoreHandle
        {
            get { return m_DataStore; }
        }

        /// <summary>
        /// Creates the data store for the selected channels (once) and starts the feeding thread
        /// if it is not running.
        /// </summary>
        public void Initialize()
        {
            lock (m_Lock)
            {
                if (m_DataStore == null)
                {
                    m_DataStore = new DataStore();
                    m_DataStore.UpdateChannelList(_measurementChannels);
                }
                ForceStop = false;
                if (m_FeedThread == null || !m_FeedThread.IsAlive)
                {
                    m_FeedThread = new Thread(FeedLoop);
                    m_FeedThread.IsBackground = true;
                    m_FeedThread.Start();
                }
            }
        }

        private void FeedLoop()
        {
            while (!ForceStop)
            {
                try
                {
                    if (PlotEnabled)
                        UpdatePlotData();
                }
                catch (Exception ex)
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "C2SnifferNew : FeedLoop() - " + ex.ToString());
                }
                Thread.Sleep(FEED_INTERVAL_MS);
            }
        }

        /// <summary>
        /// Moves the chunks and packets that arrived since the last call into the data store.
        /// </summary>
        private void UpdatePlotData()
        {
            GRLRTDataManager manager = FWAppObj.FWHost.RTDataManager;
            lock (m_Lock)
            {
                if (m_DataStore == null || manager == null)
                    return;
                m_CoilChunkInd = AddChunks(manager.RTDataStore_Coil, m_CoilChunkInd);
                m_RectChunkInd = AddChunks(manager.RTDataStore_Rect, m_RectChunkInd);
                m_TempChunkInd = AddChunks(manager.RTDataStore_Temp, m_TempChunkInd);

                List<QIPktData> packets = manager.RTCCLinePktStore;
                if (packets != null)
                {
                    int count = packets.Count;
                    for (; m_PktInd < count; m_PktInd++)
                    {
                        QIPktData pkt = packets[m_PktInd];
                        if (pkt != null && !m_DataStore.PacketData.ContainsKey(pkt.Index))
                            m_DataStore.AddData(pkt);
                    }
                }
            }
        }

        private int AddChunks(List<RTDataChunk> chunks, int fromIndex)
        {
            if (chunks == null)
                return fromIndex;
            int count = chunks.Count;
            for (int i = fromIndex; i < count; i++)
            {
                RTDataChunk chunk = chunks[i];
                if (chunk == null)
                    continue;
                foreach (KeyValuePair<int, RTChannelData> channel in chunk.ChannelInfo)
                    m_DataStore.AddRawData(channel.Key, channel.Value.Data, chunk.TimeStamp, chunk.TicksPerSample);
            }
            return count;
        }

        /// <summary>
        /// Empties the plot. Data already collected is not fed again; new data is.
        /// </summary>
        public void ClearAllPlotData()
        {
            lock (m_Lock)
            {
                if (m_DataStore != null)
                    m_DataStore.ClearAllData();
                GRLRTDataManager manager = FWAppObj.FWHost.RTDataManager;
                if (manager != null)
                {
                    m_CoilChunkInd = manager.RTDataStore_Coil != null ? manager.RTDataStore_Coil.Count : 0;
                    m_RectChunkInd = manager.RTDataStore_Rect != null ? manager.RTDataStore_Rect.Count : 0;
                    m_TempChunkInd = manager.RTDataStore_Temp != null ? manager.RTDataStore_Temp.Count : 0;
                    m_PktInd = manager.RTCCLinePktStore != null ? manager.RTCCLinePktStore.Count : 0;
                }
            }
        }

        /// <summary>
        /// The data manager started over (new lists): feed from their start again.
        /// </summary>
        private void OnResetSniffer()
        {
            lock (m_Lock)
            {
                m_CoilChunkInd = 0;
                m_RectChunkInd = 0;
                m_TempChunkInd = 0;
                m_PktInd = 0;
            }
        }

        /// <summary>
        /// Starts the plot afresh (a capture or test starts): the data store drops what it holds,
        /// a loaded trace included, and shows the given channels from now on.
        /// </summary>
        public void ResetPlot(List<MeasurementChannels> channelList)
        {
            lock (m_Lock)
            {
                _measurementChannels = channelList;
                if (m_DataStore != null)
                {
                    m_DataStore.ClearAllData();
                    m_DataStore.ClearChannelList();
                    m_DataStore.UpdateChannelList(channelList);
                }
            }
        }

        public bool SaveTrace(string strDir, string strflename, string strCopyfiles = "")
        {
            lock (m_Lock)
            {
                if (m_DataStore == null)
                    return false;
                return m_DataStore.SaveTrace(strDir, strflename, strCopyfiles);
            }
        }

        /// <summary>
        /// Loads a saved trace into the data store (creating it if needed); false with the reason
        /// logged when the file cannot be loaded.
        /// </summary>
        public bool ReloadSavedTrace(string strflename)
        {
            lock (m_Lock)
            {
                if (m_DataStore == null)
                {
                    m_DataStore = new DataStore();
                    m_DataStore.UpdateChannelList(_measurementChannels);
                }
                string errorMsg;
                bool isCClinebin;
                bool result = m_DataStore.LoadTrace(strflename, out errorMsg, out isCClinebin);
                if (!result)
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "C2SnifferNew : ReloadSavedTrace() - " + errorMsg);
                return result;
            }
        }
    }
}
