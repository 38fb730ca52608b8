/*
 * Keeps captured signal data per channel as DataStream objects keyed by channel number, alongside
 * a sorted table of protocol packets, and packs both into or out of .grltrace zip archives. Live
 * capture feeds AddRawData and AddData; AddRawData also tracks the earliest start tick and the
 * latest end tick, which MinTime and MaxTime turn into seconds for the x axis. SaveTrace writes
 * each DataStream with BinaryFormatter as "<ch>_DS.bin" next to its raw file stored as
 * "<ch>_DF_<raw name>", and LoadTrace and DecodeSignalwithTrace find files by those same names, so
 * the naming on both sides must match. Loading extracts into a fixed SignalFiles\Temp folder under
 * the app data folder, which each load deletes and recreates first. The plotting getters then read
 * display points, times and values per channel from the loaded or live streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppFrameWork;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using PelvoTec.DataPoints;

namespace PelvoTec
{
    /// <summary>
    /// Not thread-aware: the dictionaries and scale fields are read and replaced without locking,
    /// so live feeding, saving and loading are expected to run one at a time.
    /// </summary>
    public class DataStore
    {
        /// <summary>
        /// One DataStream per channel number. AddRawData creates entries lazily, LoadTrace and
        /// LoadPicoScopeTraceFile replace the whole set, and ClearAllData empties it.
        /// </summary>
        private Dictionary<int, DataStream> _chData;
        /// <summary>
        /// Earliest sample time in clock ticks, turned into seconds by MinTime. AddRawData sets it
        /// from the first channel created with points, and the loaders set it from the first
        /// channel's buffer.
        /// </summary>
        private long m_MinTimeScale;
        /// <summary>
        /// Latest sample end time in clock ticks, turned into seconds by MaxTime. During capture it
        /// only ever grows.
        /// </summary>
        private long m_MaxTimeScale;
        public bool TestApp = false;
        public System.EventHandler<int> PDmessagefetchEvent = null;
        /// <summary>
        /// Keyed by each packet's Index during live capture but by list position after LoadTrace.
        /// Being sorted, its Values come out in key order when SaveTrace writes them.
        /// </summary>
        public SortedDictionary<int, QIPktData> PacketData = null;
        /// <summary>
        /// Cached channel order for the plot. The GetChannelData getter and UpdateChannelList both
        /// rebuild it, and ClearChannelList replaces it.
        /// </summary>
        private List<Int32> _ChannelList = null;
        /// <summary>
        /// Lets the first channel created with points set m_MinTimeScale outright. After that, only
        /// an earlier start time replaces it.
        /// </summary>
        private Boolean MinTimeSacleUpdated = false;

        /// <summary>
        /// Set to IDLE when a load starts, Done when the channel streams have loaded, and ERROR on
        /// any failure path.
        /// </summary>
        public AppFrameWork.HostState SignalLoadstate = HostState.IDLE;
        /// <summary>
        /// Reset to IDLE when LoadTrace starts and set to ERROR when either loader fails.
        /// </summary>
        public AppFrameWork.HostState CClinePktLoadstate = HostState.IDLE;

        /// <summary>
        /// Set to true while SaveTrace and the loaders run.
        /// </summary>
        private Boolean m_StopAddPoints = false;
        private int debugCount = 0;
        /// <summary>
        /// While temperature streaming is on, this returns a fixed six-channel list. Otherwise,
        /// with the host idle, it returns the list UpdateChannelList last built, unchanged. In any
        /// other state it rebuilds the list from the stored channels on every read.
        /// </summary>
        public List<int> GetChannelData
        {
            get
            {
                if (!FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
                {
                    if (FWAppObj.FWHost.HostState == HostState.IDLE)
                        return _ChannelList;
                    // The list is rebuilt on each call and sorted ascending, so stored keys {3, 0,
                    // 2} give [0, 2, 3].
                    _ChannelList = _chData.Keys.ToList();
                    _ChannelList.Sort();
                    return _ChannelList;
                }
                _ChannelList = new List<int>() { 0, 1, 2, 3, 11, 12 };
                return _ChannelList;
            }
        }

        /// <summary>
        /// Both time-scale counters start at 0, so MinTime and MaxTime read 0.0 until data arrives.
        /// A failure here is only logged, leaving any field after the failing step unset.
        /// </summary>
        public DataStore()
        {
            try
            {
                _ChannelList = new List<int>();
                _chData = new Dictionary<int, DataStream>();
                PacketData = new SortedDictionary<int, QIPktData>();
                m_MinTimeScale = 0;
                m_MaxTimeScale = 0;
            }
            catch (System.Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PLOT::DataStore Initialize ::" + Ex.ToString());
            }

        }

        /// <summary>
        /// With no argument, the list is derived from the stored channels and the temperature
        /// flags, replacing the old list. With an argument, the given channels are appended to the
        /// existing list without clearing it or removing duplicates, so ClearChannelList has to run
        /// first for a fresh list.
        /// </summary>
        public void UpdateChannelList(List<MeasurementChannels> channels = null)
        {
            if (channels == null)
            {
                if (_chData.Keys.Count > 0)
                {
                    // With data present and temperature data enabled, the six-channel list is used
                    // whatever keys are actually stored.
                    if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                        _ChannelList = new List<int>() { 0, 1, 2, 3, 11, 12 };
                    else
                    {
                        _ChannelList = _chData.Keys.ToList();
                        _ChannelList.Sort();
                    }
                }
                else
                {
                    // With nothing stored yet, the four base channels are the default, and either
                    // temperature flag adds 11 and 12.
                    if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled || FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable)
                        _ChannelList = new List<int>() { 0, 1, 2, 3, 11, 12 };
                    else
                        _ChannelList = new List<int>() { 0, 1, 2, 3 };
                }
            }
            else
            {
                // An empty list counts as the four base measurement channels. Their enum values
                // are added as integers.
                if (channels.Count <= 0)
                    channels = new List<MeasurementChannels>()
                    {
                        MeasurementChannels.MeasurementSignalCoil,
                        MeasurementChannels.MeasurementVoltageCoil,
                        MeasurementChannels.MeasurementSignalRectOutput,
                        MeasurementChannels.MeasurementOutputRectVoltage
                    };
                for (int i = 0; i < channels.Count; i++)
                {
                    _ChannelList.Add((int)channels[i]);
                }
            }
        }

        /// <summary>
        /// A new list is assigned instead of clearing the old one, so a list already handed out by
        /// GetChannelData is left as it was.
        /// </summary>
        public void ClearChannelList()
        {
            _ChannelList = new List<int>();
        }
        /// <summary>
        /// Does nothing unless PlotHelper.IsLiveUpdate is set. Dictionary.Add throws on a repeated
        /// Index, and any packets added before the repeat stay in the table.
        /// </summary>
        public void AddData(List<AppFrameWork.QIPktData> cclinePktDatas)
        {
            if (!PlotHelper.IsLiveUpdate) return;
            for (int i = 0; i < cclinePktDatas.Count; i++)
                PacketData.Add(cclinePktDatas[i].Index, cclinePktDatas[i]);
        }
        /// <summary>
        /// Same rule as the list overload: ignored when not live, and a repeated Index throws.
        /// </summary>
        public void AddData(AppFrameWork.QIPktData cclinePktData)
        {
            if (!PlotHelper.IsLiveUpdate) return;
            PacketData.Add(cclinePktData.Index, cclinePktData);
        }

        public void ClearPacketData()
        {
            PacketData.Clear();
        }

        /// <summary>
        /// Writes the current trace as "&lt;name&gt;.grltrace" in folderName and, when PicoScope
        /// files are present there, a second "&lt;name&gt;HighsampleCapture.grltrace". Source files
        /// are moved into the archive, meaning copied in and then deleted. Returns false only when
        /// an exception reaches the outer catch; per-channel failures are logged and still return
        /// true.
        /// </summary>
        public bool SaveTrace(string folderName, string toBeSavedFileName, string strCopyfiles = "")
        {
            bool bStatus = false;
            ZipArchive archive = null;
            try
            {
                // Paths are converted with FileBuffer.NativePath before any file call, here and
                // for every path built below.
                folderName = FileBuffer.NativePath(folderName);
                m_StopAddPoints = true;
                // create directory
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }

                if (Directory.Exists(folderName))
                {
                    string fName = FileBuffer.NativePath(folderName + "\\" + toBeSavedFileName);
                    // The extension is forced: "run1" becomes "run1.grltrace", and "run1.zip"
                    // becomes "run1.zip.grltrace".
                    if (Path.GetExtension(fName) != ".grltrace")
                    {
                        fName = fName + ".grltrace";
                    }
                    // move all files to zip folder
                    if (File.Exists(fName))
                    {
                        // ZipFile.Open in Create mode throws if the file already exists. If this
                        // delete fails silently, that Open throws and the outer catch returns
                        // false.
                        try
                        {
                            File.Delete(fName);
                        }
                        catch (Exception )
                        {
                        }
                    }
                    using (archive = ZipFile.Open(fName, ZipArchiveMode.Create))
                    {
                        IFormatter formatter = new BinaryFormatter();

                        // No separator is added, so this relies on AppDataFolder ending in a path
                        // separator. The same holds for the other SignalFiles paths below.
                        string dir = AppFrameWork.FWAppObj.FWHost.AppDataFolder +@"SignalFiles";
                        // An optional JSON file named after the trace is moved into the archive in
                        // both modes.
                        if (File.Exists(dir + "\\" + toBeSavedFileName + ".json"))
                        {
                            string sfile = dir + "\\" + toBeSavedFileName + ".json";
                            archive.CreateEntryFromFile(sfile, Path.GetFileName(sfile));
                            File.Delete(sfile);
                        }
                        // An empty strCopyfiles packs the in-memory state. Otherwise every file
                        // directly inside that folder is copied as-is, and no channel data is
                        // serialized.
                        if (strCopyfiles=="")
                        {
                            // The mdata.gdat and pktdata.gpkt files in SignalFiles are moved into
                            // the archive when they exist.
                            string dir2 = FileBuffer.NativePath(FWAppObj.FWHost.AppDataFolder + @"SignalFiles\mdata.gdat");
                            if (File.Exists(dir2))
                            {
                                archive.CreateEntryFromFile(dir2, Path.GetFileName(dir2));
                                File.Delete(dir2);
                            }
                            string dir3 = FileBuffer.NativePath(FWAppObj.FWHost.AppDataFolder + @"SignalFiles\pktdata.gpkt");
                            if (File.Exists(dir3))
                            {
                                archive.CreateEntryFromFile(dir3, Path.GetFileName(dir3));
                                File.Delete(dir3);
                            }

                            // The packets, which LoadTrace reads back from CClineData.bin.
                            string pktFileName = FileBuffer.NativePath(folderName + "\\CClineData.bin");
                            // The packet list is written in key order. LoadTrace re-keys it by
                            // position, so keys 5, 9, 12 come back as 0, 1, 2.
                            using (Stream output = new FileStream(pktFileName, FileMode.Create, FileAccess.ReadWrite))
                                formatter.Serialize(output, PacketData.Values.ToList());
                            archive.CreateEntryFromFile(pktFileName, Path.GetFileName(pktFileName));
                            File.Delete(pktFileName);

                            // Each stream is closed before its state is serialized and its raw
                            // file is copied into the archive and deleted.
                            foreach (int chNo in _chData.Keys)
                            {
                                DataStream ds = _chData[chNo];
                                ds.Close();
                                string rawFileName = FileBuffer.NativePath(ds.RawFileName);
                                // The channel number must lead the name before the first
                                // underscore, because the loaders parse it from there.
                                string savedFileName = FileBuffer.NativePath(folderName + "\\" + chNo.ToString() + "_DS.bin");
                                using (Stream output = new FileStream(savedFileName, FileMode.Create, FileAccess.ReadWrite))
                                {
                                    formatter.Serialize(output, ds);
                                    output.Flush();
                                }

                                try
                                {

                                    archive.CreateEntryFromFile(savedFileName, Path.GetFileName(savedFileName));
                                    File.Delete(savedFileName);

                                    string fName2 = Path.GetFileName(rawFileName);

                                    //save raw file
                                    archive.CreateEntryFromFile(rawFileName, chNo.ToString() + "_DF_" + fName2);
                                    File.Delete(rawFileName);
                                }
                                catch (System.Exception exz)
                                {
                                    // A failed channel is logged and the loop moves on to the next
                                    // one. Its "_DS.bin" file may stay in folderName.
                                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "Critical ! PLOT::DataStore SaveTrace :: Error when creating zip file"+exz.ToString());
                                }
                            }
                        }
                        else
                        {
                            // GetFiles is not recursive. The first file that fails to copy ends
                            // the copying of the rest, with no log.
                            string[] filesInSignalFolder = Directory.GetFiles(FileBuffer.NativePath(strCopyfiles));
                            try
                            {
                                for (int i = 0; i < filesInSignalFolder.Length; i++)
                                    archive.CreateEntryFromFile(filesInSignalFolder[i], Path.GetFileName(filesInSignalFolder[i]));
                            }
                            catch (Exception )
                            {
                            }
                        }
                        archive.Dispose();
                    }
                    // The high-sampling archive is built only when folderName holds both kinds of
                    // PicoScope file, "*PS_Ch*" and "*_PS_S*". The raw-file pattern used inside
                    // ("*PS_Ch_R*") is narrower than this test.
                    string[] filesPS = Directory.GetFiles(folderName, "*PS_Ch*");
                    string[] filesPS_S = Directory.GetFiles(folderName, "*_PS_S*");
                    if (filesPS.Length > 0 && filesPS_S.Length > 0)
                    {
                        // Built from folderName rather than through NativePath, for example "run1"
                        // gives "run1HighsampleCapture.grltrace".
                        string highSamplingfName = folderName + "\\" + toBeSavedFileName + "HighsampleCapture.grltrace";
                        if (File.Exists(highSamplingfName))
                        {
                            File.Delete(highSamplingfName);
                        }
                        using (archive = ZipFile.Open(highSamplingfName, ZipArchiveMode.Create))
                        {
                            IFormatter formatter = new BinaryFormatter();
                            string[] psFiles = Directory.GetFiles(folderName, "*PS_Ch_R*");
                            foreach (string file in psFiles)
                            {
                                if (File.Exists(file))
                                {
                                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                                    File.Delete(file);
                                }
                            }

                            psFiles = Directory.GetFiles(folderName, "*_PS_S*");
                            foreach (string file in psFiles)
                            {
                                if (File.Exists(file))
                                {
                                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                                    File.Delete(file);
                                }
                            }
                            archive.Dispose();
                        }
                    }
                    // Every channel's file buffer is reset after saving, in both modes.
                    foreach (KeyValuePair<int, DataStream> kv in _chData)
                    {
                        kv.Value.m_Buffer0.ResetFileBuffer();
                    }
                }
                bStatus = true;
            }
            catch (System.Exception Ex)
            {
                // The archive may already be disposed by its using block. Disposing it again here
                // just makes sure a half-written zip is released.
                if (archive != null)
                    archive.Dispose();
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PLOT::DataStore SaveTrace ::" + Ex.ToString());
                bStatus = false;
            }
            // Cleared after success and after failure alike.
            m_StopAddPoints = false;
            return bStatus;
        }

        /// <summary>
        /// Returns false with errorMsg set when the extension is not ".grltrace" or the file is
        /// missing. A channel that fails to load adds a line to errorMsg and sets the result to
        /// false while the other channels still load. IsCClinebin reports whether the archive
        /// carried CClineData.bin.
        /// </summary>
        public bool LoadTrace(string fileName, out string errorMsg,out bool IsCClinebin)
        {
            bool status = true;
            IsCClinebin = false;
            try
            {
                SignalLoadstate = HostState.IDLE;
                CClinePktLoadstate = HostState.IDLE;
                errorMsg = "SUCCESS";
                fileName = FileBuffer.NativePath(fileName);
                m_StopAddPoints = true;
                string ext = Path.GetExtension(fileName);
                // The comparison is ordinal, so "trace.GRLTRACE" is rejected.
                if (ext != ".grltrace")
                {
                    errorMsg = "Not a valid file";
                    SignalLoadstate = HostState.ERROR;
                    CClinePktLoadstate = HostState.ERROR;
                    return false;
                }

                string toFolder = FileBuffer.NativePath(AppFrameWork.FWAppObj.FWHost.AppDataFolder + @"SignalFiles\Temp");

                // close any existing file streams
                CloseFileSteamer();
                if (Directory.Exists(toFolder))
                {
                    Directory.Delete(toFolder, true);
                }
                Directory.CreateDirectory(toFolder);
                
                // This check runs after the Temp folder has been wiped, so a missing file still
                // clears the previous temporary contents.
                if (!File.Exists(fileName))
                {
                    errorMsg = "File Not Found: " + fileName;
                    SignalLoadstate = HostState.ERROR;
                    CClinePktLoadstate = HostState.ERROR;
                    return false;
                }
                using (ZipArchive zip = ZipFile.Open(fileName, ZipArchiveMode.Read))
                {
                    // The folder created above is still empty here, so the non-recursive delete
                    // succeeds, and ExtractToDirectory creates it again.
                    if (Directory.Exists(toFolder)) Directory.Delete(toFolder);
                    zip.ExtractToDirectory(toFolder);
                }

                if (Directory.Exists(toFolder))
                {
                    string fileNamePacketData = FileBuffer.NativePath(toFolder + "\\CClineData.bin");
                    // TraceBinder limits which types this formatter will build. Any other type
                    // named in a file throws, which lands in the catch below.
                    IFormatter formatter = new BinaryFormatter { Binder = new TraceBinder() };
                    // These are the "<ch>_DS.bin" stream files, not folders.
                    string[] chFolders = Directory.GetFiles(toFolder, "*_DS.bin");
                    string[] rawFiles = Directory.GetFiles(toFolder, "*_DF_*");
                    
                    if (File.Exists(fileNamePacketData))
                    {
                        IsCClinebin = true;
                        using (Stream stream = new FileStream(fileNamePacketData, FileMode.Open, FileAccess.Read))
                        {
                            List<AppFrameWork.QIPktData> dataPackets = (List<AppFrameWork.QIPktData>)formatter.Deserialize(stream);
                            // Both PacketData and the data manager's packet store are emptied
                            // before refilling, so no packets from an earlier trace remain in
                            // either.
                            PacketData.Clear();
                            // The packet list (GetCCLinePackets) reads the data manager's store.
                            FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.Clear();
                            for (int i = 0; i < dataPackets.Count; i++)
                            {
                                if (!PacketData.ContainsKey(i))
                                    PacketData.Add(i, dataPackets[i]);
                                // Each packet is also passed to the data manager with the flag
                                // true, keeping its store in step with PacketData.
                                FWAppObj.FWHost.RTDataManager.AddQIMsgPkt(dataPackets[i], true);
                            }

                            // Leftover mdata.gdat and pktdata.gpkt files in SignalFiles are
                            // removed when the archive brings its own packet data.
                            string dir2 = FWAppObj.FWHost.AppDataFolder + @"SignalFiles\mdata.gdat";
                            string dir3 = FWAppObj.FWHost.AppDataFolder + @"SignalFiles\pktdata.gpkt";
                            if (File.Exists(dir2)) File.Delete(dir2);
                            if (File.Exists(dir3)) File.Delete(dir3);
                        }
                    }
                    else
                    {
                        PacketData.Clear();
                    }

                    // Old streams are dropped here, after CloseFileSteamer closed their buffers.
                    _chData.Clear();
                    for (int i = 0; i < chFolders.Length; i++)
                    {
                        // "2_DS.bin" splits into ["2", "DS.bin"], giving channel 2. A name without
                        // a numeric prefix is skipped without any message.
                        string[] strSplit = Path.GetFileName(chFolders[i]).Split('_');

                        int chNo = -1;
                        bool bConvert = Int32.TryParse(strSplit[0], out chNo);
                        if (bConvert)
                        {
                            using (Stream stream = new FileStream(chFolders[i], FileMode.Open, FileAccess.Read))
                            {
                                using (DataStream dataStream = (DataStream)formatter.Deserialize(stream))
                                {
                                    // The key must match the raw entry name exactly, without its
                                    // extension. When no raw file matches, an empty path is passed
                                    // and DataStream.LoadTrace's result decides the outcome.
                                    string rawFileName = GetRawDataFile(rawFiles, strSplit[0] + "_DF_ch_" + strSplit[0]);
                                    bConvert = dataStream.LoadTrace(rawFileName);
                                    if (bConvert)
                                    {
                                        _chData.Add(chNo, dataStream);
                                    }
                                    else
                                    {
                                        status = false;
                                        errorMsg = errorMsg + "\n Channel " + chNo.ToString() + " unable to load the file";
                                    }
                                }
                            }
                        }
                    }
                }
                // identify min and max time scale fro x axis display
                if (_chData.Count > 0)
                {
                    // Only the first channel the dictionary enumerates sets the scale, because the
                    // loop breaks after one pass. The other channels' times are not compared.
                    bool bFirst = true;
                    foreach (int key in _chData.Keys)
                    {
                        if (bFirst)
                        {
                            m_MinTimeScale = _chData[key].m_Buffer0.StartTime;
                            m_MaxTimeScale = _chData[key].m_Buffer0.EndTime;
                            bFirst = false;
                            break;
                        }
                    }
                }

                // Buffers are closed once loading is done.
                foreach (int key in _chData.Keys)
                {
                    _chData[key].m_Buffer0.Close();
                }
                SignalLoadstate = HostState.Done;
            }
            catch (System.Exception Ex)
            {
                status = false;
                errorMsg = "Unknown Error, Could not load the trace file";
                SignalLoadstate = HostState.ERROR;
                foreach (int key in _chData.Keys)
                {
                    _chData[key].m_Buffer0.Close();
                }
                SignalLoadstate = HostState.ERROR;
                CClinePktLoadstate = HostState.ERROR;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PLOT::DataStore LoadTrace ::" + Ex.ToString());
            }
            m_StopAddPoints = false;
            return status;
        }

        /// <summary>
        /// Follows LoadTrace's flow for PicoScope archives, whose stream files match "*_PS_S*" and
        /// whose raw files match "*_PS_Ch_R*". Despite its name, foldername is the archive's file
        /// path. PacketData is not touched.
        /// </summary>
        public bool LoadPicoScopeTraceFile(string foldername, out string Errormsg)
        {
            bool status = true;
            Errormsg = "";
            try
            {
                SignalLoadstate = HostState.IDLE;
                Errormsg = "SUCCESS";
                m_StopAddPoints = true;
                string ext = Path.GetExtension(foldername);
                if (ext != ".grltrace")
                {
                    Errormsg = "Not a valid file";
                    SignalLoadstate = HostState.ERROR;
                    CClinePktLoadstate = HostState.ERROR;
                    return false;
                }

                string toFolder = FileBuffer.NativePath(AppFrameWork.FWAppObj.FWHost.AppDataFolder + @"SignalFiles\Temp");

                // close any existing file streams
                CloseFileSteamer();
                if (Directory.Exists(toFolder))
                {
                    Directory.Delete(toFolder, true);
                }
                Directory.CreateDirectory(toFolder);
              

                if (!File.Exists(foldername))
                {
                    Errormsg = "File Not Found: " + foldername;
                    SignalLoadstate = HostState.ERROR;
                    CClinePktLoadstate = HostState.ERROR;
                    return false;
                }
                using (ZipArchive zip = ZipFile.Open(foldername, ZipArchiveMode.Read))
                {
                    if (Directory.Exists(toFolder)) Directory.Delete(toFolder);
                    zip.ExtractToDirectory(toFolder);
                }

                if (Directory.Exists(toFolder))
                {
                    IFormatter formatter = new BinaryFormatter { Binder = new TraceBinder() };
                    string[] chFolders = Directory.GetFiles(toFolder, "*_PS_S*");
                    string[] rawFiles = Directory.GetFiles(toFolder, "*_PS_Ch_R*");
                    _chData.Clear();
                    foreach (string ss in chFolders)
                    {
                        string fileName = Path.GetFileName(ss);
                        using (Stream stream = new FileStream(ss, FileMode.Open, FileAccess.Read))
                        {
                            using (DataStream dataStream = (DataStream)formatter.Deserialize(stream))
                            {
                                string[] strSplit = fileName.Split('_');
                                // The raw file for channel n must be named exactly "n_PS_Ch_R"
                                // apart from its extension.
                                string rawFileName = GetRawDataFile(rawFiles, strSplit[0] + "_PS_Ch_R");
                                int chNo;
                                // The parse result is ignored: a name without a numeric prefix
                                // leaves chNo at 0. A second file with the same channel number
                                // makes Add throw, and the load ends in the catch.
                                System.Int32.TryParse(strSplit[0], out chNo);
                                bool bConvert = dataStream.LoadPicoScopeTrace(rawFileName);
                                if (bConvert)
                                {
                                    _chData.Add(chNo, dataStream);
                                }
                                else
                                {
                                    status = false;
                                    Errormsg = Errormsg + "\n Unable to load Pico scope Channel File";
                                }
                            }
                        }
                    }
                }
                // identify min and max time scale fro x axis display
                if (_chData.Count > 0)
                {
                    bool bFirst = true;
                    foreach (int key in _chData.Keys)
                    {
                        if (bFirst)
                        {
                            m_MinTimeScale = _chData[key].m_Buffer0.StartTime;
                            m_MaxTimeScale = _chData[key].m_Buffer0.EndTime;
                            bFirst = false;
                            break;
                        }
                    }
                }
                foreach (int key in _chData.Keys)
                {
                    _chData[key].m_Buffer0.Close();
                }
                SignalLoadstate = HostState.Done;
            }
            catch (System.Exception)
            {
                status = false;
                SignalLoadstate = HostState.ERROR;
            }
            return status;
        }

        /// <summary>
        /// Rebuilds the data manager's coil, rect and temperature chunk stores from an already
        /// extracted trace folder. It pairs channels (0,1), (2,3) and (11,12) and splits each pair
        /// into chunks of 253 samples, each stamped with a running tick count. A pair is skipped
        /// when either of its channels is absent.
        /// </summary>
        public void DecodeSignalwithTrace(string folderName)
        {

            FWAppObj.FWHost.RTDataManager.RTDataStore_Coil.Clear();
            FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Clear();
            FWAppObj.FWHost.RTDataManager.RTDataStore_Temp.Clear();

            List<RTDataChunk> lstOfRTDC = new List<RTDataChunk>();

            string[] chFolders = Directory.GetFiles(folderName, "*_DS.bin");
            string[] rawFiles = Directory.GetFiles(folderName, "*_DF_*");

            IFormatter formatter = new BinaryFormatter { Binder = new TraceBinder() };
            // Each channel is loaded into its own chunk, replaced on every pass, holding that
            // channel's full sample list.
            RTDataChunk dataChunk = new RTDataChunk(0, 4000, 0);
            Dictionary<int,RTDataChunk> TempchunkInfo = new Dictionary<int, RTDataChunk>();
            for (int i = 0; i < chFolders.Length; i++)
            {
                string fileName = Path.GetFileName(chFolders[i]);
                string[] strSplit = fileName.Split('_');

                int chNo = -1;
                bool bConvert = Int32.TryParse(strSplit[0], out chNo);
                dataChunk = new RTDataChunk(0, 4000, 0); 
                if (bConvert)
                {
                    using (Stream stream = new FileStream(chFolders[i], FileMode.Open, FileAccess.Read))
                    {
                        using (DataStream dataStream = (DataStream)formatter.Deserialize(stream))
                        {
                            // The start time is multiplied by 1e+8, the inverse of
                            // CLOCK_TICK_TIME, and truncated to a whole tick. The sample interval
                            // is truncated to an int.
                            dataChunk.TimeStamp = (long)(dataStream.StartTime*1e+8);
                            dataChunk.TicksPerSample= (int)dataStream.SampleIntervel;

                            // Uses the same "<n>_DF_ch_<n>" key as LoadTrace to find the raw file.
                            string rawFileName = GetRawDataFile(rawFiles, strSplit[0] + "_DF_ch_" + strSplit[0]);
                            dataChunk.ChannelInfo.Add(chNo, new RTChannelData(dataStream.ReadCompleteData(rawFileName)));
                        }
                    }
                    // When two files give the same channel number, the first one read is kept.
                    if(!TempchunkInfo.ContainsKey(chNo))
                    TempchunkInfo.Add(chNo,dataChunk);
                }

            }
                int currentCounterStart = 0;
                if(TempchunkInfo.ContainsKey(0) && TempchunkInfo.ContainsKey(1))
                {
                    RTDataChunk ch0chunk = TempchunkInfo[0];
                    RTDataChunk ch1chunk = TempchunkInfo[1];

                    // Full chunks are limited to the shorter of the two channels so that both
                    // ranges stay within bounds.
                    int lengthToLoop = ch0chunk.ChannelInfo[0].Data.Count <= ch1chunk.ChannelInfo[1].Data.Count ? ch0chunk.ChannelInfo[0].Data.Count : ch1chunk.ChannelInfo[1].Data.Count;
                    RTDataChunk datachunkCh01 = new RTDataChunk(0,4000,0);
                    if (ch0chunk.ChannelInfo.ContainsKey(0) && ch1chunk.ChannelInfo.ContainsKey(1))
                    {
                        long tickCounter = 0;
                       
                        tickCounter = TempchunkInfo[0].TimeStamp;
                        datachunkCh01.TimeStamp = tickCounter;
                        datachunkCh01.TicksPerSample = TempchunkInfo[0].TicksPerSample;
                        // Example: 600 samples per channel, TicksPerSample 10, start T. The first
                        // chunk holds samples 0–252 at T, the second 253–505 at T+2530, and the
                        // third, taken by the else branch because 600 is not above 759, holds
                        // 506–599 at T+5060. Exactly 253 remaining samples also go to the else
                        // branch.
                        while (lengthToLoop >  currentCounterStart)
                        {
                            try
                            {
                                if (lengthToLoop > currentCounterStart + 253)
                                {
                                    List<Int16> lstOfDataCurr =  ch0chunk.ChannelInfo[0].Data.GetRange(currentCounterStart,253);

                                    datachunkCh01.ChannelInfo.Add(0, new RTChannelData(lstOfDataCurr));
                                    datachunkCh01.ChannelInfo.Add(1, new RTChannelData(ch1chunk.ChannelInfo[1].Data.GetRange(currentCounterStart, 253)));
                                    tickCounter += 253 * TempchunkInfo[0].TicksPerSample;
                                }
                                else
                                {
                                    // The tail takes the rest of each channel up to its own
                                    // length, so with 600 and 620 samples the last chunk holds 94
                                    // and 114.
                                    datachunkCh01.ChannelInfo.Add(0, new RTChannelData(ch0chunk.ChannelInfo[0].Data.GetRange(currentCounterStart, ch0chunk.ChannelInfo[0].Data.Count - currentCounterStart)));
                                    datachunkCh01.ChannelInfo.Add(1, new RTChannelData(ch1chunk.ChannelInfo[1].Data.GetRange(currentCounterStart, ch1chunk.ChannelInfo[1].Data.Count - currentCounterStart)));
                                    tickCounter += (ch0chunk.ChannelInfo[0].Data.Count - currentCounterStart) * TempchunkInfo[0].TicksPerSample;
                                }

                                FWAppObj.FWHost.RTDataManager.RTDataStore_Coil.Add(datachunkCh01);
                                currentCounterStart += 253;
                                datachunkCh01 = new RTDataChunk(0,4000,0);
                                datachunkCh01.TimeStamp = tickCounter;
                                datachunkCh01.TicksPerSample = TempchunkInfo[0].TicksPerSample;
                            }
                            catch (Exception ex)
                            {
                            }
                            
                        }
                        // Records the start time of the last stored chunk, not the tick after its
                        // final sample.
                        FWAppObj.FWHost.RTDataManager.m_LastADCTimeStamp_coil = FWAppObj.FWHost.RTDataManager.RTDataStore_Coil.Last().TimeStamp;
                    }

                }

                 currentCounterStart = 0;
                if (TempchunkInfo.ContainsKey(2) && TempchunkInfo.ContainsKey(3))
                {
                    RTDataChunk ch2chunk = TempchunkInfo[2];
                    RTDataChunk ch3chunk = TempchunkInfo[3];
                    RTDataChunk datachunkCh23 = new RTDataChunk(0, 4000, 0);
                    if (ch2chunk.ChannelInfo.ContainsKey(2) && ch3chunk.ChannelInfo.ContainsKey(3))
                    {
                        long tickCounter = 0;
                        tickCounter = TempchunkInfo[2].TimeStamp;
                        datachunkCh23.TimeStamp = tickCounter;
                        datachunkCh23.TicksPerSample = TempchunkInfo[2].TicksPerSample;

                        int lengthToLoop = ch2chunk.ChannelInfo[2].Data.Count <= ch3chunk.ChannelInfo[3].Data.Count ? ch2chunk.ChannelInfo[2].Data.Count : ch3chunk.ChannelInfo[3].Data.Count;
                        while (lengthToLoop > currentCounterStart)
                        {
                            if (lengthToLoop > currentCounterStart + 253)
                            {
                               datachunkCh23.ChannelInfo.Add(2, new RTChannelData(ch2chunk.ChannelInfo[2].Data.GetRange(currentCounterStart, 253)));
                               datachunkCh23.ChannelInfo.Add(3, new RTChannelData(ch3chunk.ChannelInfo[3].Data.GetRange(currentCounterStart, 253)));
                               tickCounter += 253 * TempchunkInfo[2].TicksPerSample;
                            }
                            else
                            {
                               datachunkCh23.ChannelInfo.Add(2, new RTChannelData(ch2chunk.ChannelInfo[2].Data.GetRange(currentCounterStart, ch2chunk.ChannelInfo[2].Data.Count - currentCounterStart)));
                               datachunkCh23.ChannelInfo.Add(3, new RTChannelData(ch3chunk.ChannelInfo[3].Data.GetRange(currentCounterStart, ch3chunk.ChannelInfo[3].Data.Count - currentCounterStart)));
                               tickCounter += (ch2chunk.ChannelInfo[2].Data.Count - currentCounterStart) * TempchunkInfo[2].TicksPerSample;
                            }

                            // Same chunking as the coil pair, stamped from channel 2's start time
                            // and sample interval.
                            FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Add(datachunkCh23);
                            currentCounterStart += 253;
                            datachunkCh23 = new RTDataChunk(0, 4000, 0);
                            datachunkCh23.TimeStamp = tickCounter;
                            datachunkCh23.TicksPerSample = TempchunkInfo[2].TicksPerSample;
                        }
                        // As with the coil store, this records the start time of the last rect
                        // chunk.
                        FWAppObj.FWHost.RTDataManager.m_LastADCTimeStamp_rect = FWAppObj.FWHost.RTDataManager.RTDataStore_Rect.Last().TimeStamp;
                    }
                }

                currentCounterStart = 0;
                // Temperature channels 11 and 12 are stored under keys 2 and 3 inside each chunk.
                // No last-timestamp field is updated for this store.
                if (TempchunkInfo.ContainsKey(11) && TempchunkInfo.ContainsKey(12))
                {
                    RTDataChunk ch11chunk = TempchunkInfo[11];
                    RTDataChunk ch12chunk = TempchunkInfo[12];
                    RTDataChunk datachunkCh23 = new RTDataChunk(0, 4000, 0);
                    if (ch11chunk.ChannelInfo.ContainsKey(11) && ch12chunk.ChannelInfo.ContainsKey(12))
                    {
                        long tickCounter = 0;
                        tickCounter = TempchunkInfo[11].TimeStamp;
                        datachunkCh23.TimeStamp = tickCounter;
                        datachunkCh23.TicksPerSample = TempchunkInfo[11].TicksPerSample;

                        int lengthToLoop = ch11chunk.ChannelInfo[11].Data.Count <= ch12chunk.ChannelInfo[12].Data.Count ? ch11chunk.ChannelInfo[11].Data.Count : ch12chunk.ChannelInfo[12].Data.Count;
                        while (lengthToLoop > currentCounterStart)
                        {
                            if (lengthToLoop > currentCounterStart + 253)
                            {
                                datachunkCh23.ChannelInfo.Add(2, new RTChannelData(ch11chunk.ChannelInfo[11].Data.GetRange(currentCounterStart, 253)));
                                datachunkCh23.ChannelInfo.Add(3, new RTChannelData(ch12chunk.ChannelInfo[12].Data.GetRange(currentCounterStart, 253)));
                                tickCounter += 253 * TempchunkInfo[11].TicksPerSample;
                            }
                            else
                            {
                                datachunkCh23.ChannelInfo.Add(2, new RTChannelData(ch11chunk.ChannelInfo[11].Data.GetRange(currentCounterStart, ch11chunk.ChannelInfo[11].Data.Count - currentCounterStart)));
                                datachunkCh23.ChannelInfo.Add(3, new RTChannelData(ch12chunk.ChannelInfo[12].Data.GetRange(currentCounterStart, ch12chunk.ChannelInfo[12].Data.Count - currentCounterStart)));
                                tickCounter += (ch11chunk.ChannelInfo[11].Data.Count - currentCounterStart) * TempchunkInfo[11].TicksPerSample;
                            }

                            FWAppObj.FWHost.RTDataManager.RTDataStore_Temp.Add(datachunkCh23);
                            currentCounterStart += 253;
                            datachunkCh23 = new RTDataChunk(0, 4000, 0);
                            datachunkCh23.TimeStamp = tickCounter;
                            datachunkCh23.TicksPerSample = TempchunkInfo[11].TicksPerSample;
                        }
                    }
                }

        }

        /// <summary>
        /// Returns the full path of the first file whose name without extension equals searchStr,
        /// compared exactly and case-sensitively. Returns an empty string when none matches.
        /// </summary>
        private string GetRawDataFile(string[] strFileNames, string searchStr)
        {
            string strFilePathName = "";
            try
            {
                foreach (string fileName in strFileNames)
                {
                    string strFilename = Path.GetFileNameWithoutExtension(fileName);
                    if (strFilename == searchStr)
                    {
                        strFilePathName = fileName;
                        break;
                    }
                }
            }
            catch (System.Exception Ex)
            {
                strFilePathName = "";
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PLOT::DataStore LoadTrace ::" + Ex.ToString());
            }
            return strFilePathName;
        }

        /// <summary>
        /// The first data seen for a channel creates its stream with raw file "ch_&lt;n&gt;.bin"
        /// and sets its calibration and start time. Every call then appends the samples and may
        /// extend the end of the time scale. Errors are logged and the batch is dropped.
        /// </summary>
        public void AddRawData(int channel, List<Int16> points, long startTime, long sampleInterval)
        {
            try
            {
                if (!_chData.ContainsKey(channel))
                {
                    string fileName = "ch_" + channel.ToString() + ".bin";
                    DataStream ds = new DataStream(fileName, 500000, 1000000, 50000);
                    bool bStatus = true;

                    var calibration = AppFrameWork.FWAppObj.FWHost.RTDataManager.ChannelCalibrationInfo;
                    int index = channel;
                    // Channels below 10 take gradient and offset from the calibration table,
                    // indexed through MeasurementChannels. Higher channels such as 11 and 12 get
                    // one fixed gradient entry and no offset.
                    if (index < 10)
                    {
                        ds.Gradient = calibration[(MeasurementChannels)index].Gradient;
                        ds.Offset = calibration[(MeasurementChannels)index].ConstantOffset;
                    }
                    else
                    {
                        Gradientinfo gradientInfo = new Gradientinfo(0.1, 0.0, 10000, 0.0);
                        Dictionary<int, Gradientinfo> g = new Dictionary<int, Gradientinfo>();
                        g.Add(1, gradientInfo);
                        ds.Gradient = g;
                        ds.Offset = 0.0;
                    }
                    _chData.Add(channel, ds);
                    _chData[channel].StartTime = startTime;
                    // The minimum is only checked when a channel is first created, so later
                    // batches with an earlier start do not lower it.
                    if (points.Count > 0)
                    {
                        if (!MinTimeSacleUpdated)
                        {
                            m_MinTimeScale = startTime;
                            MinTimeSacleUpdated = true;
                        }
                        if (m_MinTimeScale > startTime)
                        {
                            m_MinTimeScale = startTime;
                        }
                    }
                }
                // A fresh list is passed on, so later changes to the caller's list do not reach
                // the stream.
                List<Int16> lstData = new List<short>();
                lstData.AddRange(points);
                _chData[channel].AddData(lstData, sampleInterval);

                if (points.Count > 0)
                {
                    // For example, a start of 1000 with 250 points at interval 4 ends at 2000. The
                    // maximum only moves forward.
                    long lastperiodtimestamp = startTime + points.Count * sampleInterval;
                    if (m_MaxTimeScale.Equals(Double.NaN) || m_MaxTimeScale < lastperiodtimestamp)
                    {
                        m_MaxTimeScale = lastperiodtimestamp;
                    }
                }

            }
            catch (System.Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PLOT:: AddRawDataPoints ::" + Ex.ToString());
            }
        }

        //Clock_tick_time= 10ns for a 100MHz clock
        private double CLOCK_TICK_TIME = 0.00000001;

        /// <summary>
        /// For example, 2500 ticks become 2500 × 1e-8 = 2.5e-5 seconds.
        /// </summary>
        public double MinTime
        {
            get
            {
                return (double)m_MinTimeScale * CLOCK_TICK_TIME;
            }
        }
        public double MaxTime
        {
            get
            {
                return (double)m_MaxTimeScale * CLOCK_TICK_TIME;
            }
        }

        /// <summary>
        /// Empties the packet table and the time scale, deletes each channel's "_DS.bin" in
        /// SignalFiles and its raw file, resets the channel buffers and finally drops the streams.
        /// Delete failures are ignored. _ChannelList and MinTimeSacleUpdated are left as they are.
        /// </summary>
        public void ClearAllData()
        {
            if (PacketData != null)
            {
                PacketData.Clear();
            }
            m_MinTimeScale = 0;
            m_MaxTimeScale = 0;
            string toFolder = AppFrameWork.FWAppObj.FWHost.AppDataFolder + @"SignalFiles";
            foreach (int chNo in _chData.Keys)
            {
                DataStream ds = _chData[chNo];
                ds.Close();
                string rawFileName = ds.RawFileName;
                string savedFileName = toFolder + "\\" + chNo.ToString() + "_DS.bin";
                try
                {
                    if (File.Exists(savedFileName)) File.Delete(savedFileName);
                    if (File.Exists(rawFileName)) File.Delete(rawFileName);
                }
                catch (Exception )
                {

                }

                _chData[chNo].m_Buffer0.ResetFileBuffer();
            }
            if (_chData!=null)
                _chData.Clear();
        }

        /// <summary>
        /// A positive channelNumber picks that channel, and indexing throws if it is not stored.
        /// Zero or negative uses the first channel the dictionary enumerates, so asking for channel
        /// 0 gives that channel rather than 0. Returns 0 when nothing is stored.
        /// </summary>
        public double GetSignalEndTime(int channelNumber = -1)
        {
            if (_chData.Count > 0)
            {
                if (channelNumber > 0)
                    return _chData[channelNumber].EndTime;
                else
                    return _chData[_chData.First().Key].EndTime;
            }
            return 0f;
        }

        /// <summary>
        /// Same channel choice and empty result as GetSignalEndTime, but reads EndTimeBuffer3.
        /// </summary>
        public double GetSignalEndTimeBuffer3(int channelNumber = -1)
        {
            if (_chData.Count > 0)
            {
                if (channelNumber > 0)
                    return _chData[channelNumber].EndTimeBuffer3;
                else
                    return _chData[_chData.First().Key].EndTimeBuffer3;
            }
            return 0f;
        }

        /// <summary>
        /// Same channel choice and empty result as GetSignalEndTime, but reads the start time.
        /// </summary>
        public double GetSignalStartTime(int channelNumber = -1)
        {
            if (_chData.Count > 0)
            {
                if (channelNumber > 0)
                    return _chData[channelNumber].StartTime;
                else
                    return _chData[_chData.First().Key].StartTime;
            }
            return 0f;
        }

        /// <summary>
        /// An unknown channel gives an empty ShortDisplayPoint. For channels 2 and 3 the Y minimum
        /// is raised to include zero, so 1.2 becomes 0 and -0.5 stays. Channels 11 and 12 always
        /// start their axis at 0.
        /// </summary>
        public ShortDisplayPoint GetDisplayPoints(int channel)
        {
            ShortDisplayPoint displayPoint = new ShortDisplayPoint();
            if (!_chData.ContainsKey(channel))
                return displayPoint;
            displayPoint = _chData[channel].GetDisplayPoints();
            if (channel == 2 || channel == 3)
            {
                if (displayPoint.YaxisMin > 0)
                    displayPoint.YaxisMin = 0;
            }
            if (channel == 11 || channel == 12)
            {
                displayPoint.YaxisMin = 0;
            }
            return displayPoint;
        }

        /// <summary>
        /// Asks the stream for numberOfPoints padded points between the two times. Only channels 11
        /// and 12 get the zero axis minimum.
        /// </summary>
        public ShortDisplayPoint GetDisplayPoints_withinTimestamp(int channel, double startTime, double endTime, int numberOfPoints)
        {
            ShortDisplayPoint displayPoint = new ShortDisplayPoint();
            if (!_chData.ContainsKey(channel))
                return displayPoint;
            displayPoint = _chData[channel].GetPaddedDisplayPoints(startTime, endTime, numberOfPoints);
            if (channel == 11 || channel == 12)
            {
                displayPoint.YaxisMin = 0;
            }
            return displayPoint;
        }

        /// <summary>
        /// The host's isPicoScopeFile flag chooses between the PicoScope and standard padded
        /// sampling. addFirstAndLast is not read.
        /// </summary>
        public ShortDisplayPoint GetDisplayPointsOffline(int channel, double startTime, double endTime, int numberOfPoints, bool addFirstAndLast = true)
        {
            
            ShortDisplayPoint displayPoint = new ShortDisplayPoint();
            if (!_chData.ContainsKey(channel))
                return displayPoint;
            if(AppFrameWork.FWAppObj.FWHost.isPicoScopeFile)
                displayPoint = _chData[channel].GetPaddedDisplayPointsPicoScope(startTime, endTime, numberOfPoints);
            else
                displayPoint = _chData[channel].GetPaddedDisplayPoints(startTime, endTime, numberOfPoints);

            if (channel == 11 || channel == 12)
            {
                displayPoint.YaxisMin = 0;
            }

            return displayPoint;
        }

        /// <summary>
        /// Returns an empty list for an unknown channel. Otherwise the stream's own series for the
        /// time window is returned.
        /// </summary>
        public List<BasePoint> GetDisplaySeries(int channel, double startTime, double endTime, int numberOfPoints, bool addFirstAndLast=true)
        {
            List<BasePoint> displayPoint = new List<BasePoint>();
            if (!_chData.ContainsKey(channel))
                return displayPoint;
            displayPoint = _chData[channel].GetDisplaySeries(startTime, endTime, numberOfPoints);
            return displayPoint;
        }

        /// <summary>
        /// Assumes evenly spaced points, using the gap between the first two as the step, and
        /// clamps the time to the series range. For points at 0.0, 0.5, 1.0…, 1.3 gives (1.3 − 0) /
        /// 0.5 = 2.6, which truncates to 2, and −1 clamps to 0. An empty list gives −1 and a single
        /// point gives 0.
        /// </summary>
        public int GetIndex(double dTimeStamp, List<BasePoint> basePoints)
        {
            if (basePoints.Count < 1)
                return -1;
            if (basePoints.Count == 1)
                return 0;
            double startTime = basePoints[0].TimeStampInSeconds;
            double endTime = basePoints[basePoints.Count - 1].TimeStampInSeconds;
            dTimeStamp = dTimeStamp < startTime ? startTime : dTimeStamp;
            dTimeStamp = dTimeStamp > endTime ? endTime : dTimeStamp;
            double intervalInSeccond = basePoints[1].TimeStampInSeconds - startTime;
            return (int)((dTimeStamp - startTime) / intervalInSeccond);
        }

        /// <summary>
        /// Retreives the y axis value of the channel given by the channelIndex at the specified timestamp
        /// </summary>
        /// <param name="channel">the index of the channel</param>
        /// <param name="timeStamp">the time stamp for which the y axis value is required</param>
        /// <returns>the y axis voltage for the given channel and timestamp. Returns 0 if the channel is invalid or is not existing</returns>

        public double GetValueAtTimeForChannel(int channel, double timeStamp)
        {
            double volatge = 0.0;
            if (_chData.ContainsKey(channel))
            {
                // The channel number is passed along so the stream can apply its own per-channel
                // handling.
                volatge = _chData[channel].GetVoltageAtTime(timeStamp, channel);
            }
            return volatge;
        }

        /// <summary>
        /// Only buffers whose file size is above zero are closed. An exception is logged and leaves
        /// the remaining channels unclosed.
        /// </summary>
        public void CloseFileSteamer()
        {
            try
            {
                if (_chData != null)
                {
                    foreach (int ch in _chData.Keys)
                    {
                        if (_chData[ch].m_Buffer0.GetFilsize > 0)
                            _chData[ch].m_Buffer0.Close();
                    }
                }
            }
            catch (System.Exception Ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "PLOT::Close File streamer ::" + Ex.ToString());
            }

        }

        /// <summary>
        /// Gets the current file size in file streamer
        /// </summary>
        /// <returns>Return current file size in file streamer in Mb</returns>
        public Double GetCurrentFileSize()
        {
            // NaN means no channels, an empty channel list, or an empty first buffer. The first
            // channel's buffer stands for all channels, so 3,145,728 bytes reads as 3.0. Reading
            // GetChannelData here can also rebuild _ChannelList.
            double d = Double.NaN;
            if (_chData?.Count > 0 && GetChannelData?.Count > 0)
            {
                if (_chData.First().Value.m_Buffer0?.GetFilsize > 0)
                    d = _chData.First().Value.m_Buffer0.GetFilsize / (1024.0 * 1024.0);
            }
            return d;
        }

        /// <summary>
        /// Admits only the types a saved trace holds (the channel streams and the packet list), so
        /// an archive entry naming any other type fails to load instead of being built.
        /// </summary>
        private sealed class TraceBinder : SerializationBinder
        {
            /// <summary>
            /// The default int comparer's type is listed because a serialized Dictionary&lt;int,
            /// Gradientinfo&gt; records its comparer.
            /// </summary>
            static readonly HashSet<Type> StoredTypes = new HashSet<Type>
            {
                typeof(DataStream), typeof(FileBuffer), typeof(MemoryBuffer), typeof(List<short>),
                typeof(Dictionary<int, Gradientinfo>), typeof(KeyValuePair<int, Gradientinfo>), EqualityComparer<int>.Default.GetType(),
                typeof(Gradientinfo), typeof(List<BasePoint>), typeof(BasePoint),
                typeof(List<QIPktData>), typeof(QIPktData), typeof(List<HeaderElement>), typeof(HeaderElement), typeof(PacketTimeDifference)
            };

            /// <summary>
            /// Resolves "typeName, assemblyName" with Type.GetType, which returns null when the
            /// type cannot be found. An unresolved or unlisted type throws SerializationException,
            /// which reaches the loaders' catch blocks through Deserialize.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !StoredTypes.Contains(type))
                    throw new SerializationException("Not a trace type: " + typeName);
                return type;
            }
        }
    }
}
