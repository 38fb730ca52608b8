/*
 * Serves a browser front end over HTTP with waveform plot data, decoded packet lists, load status
 * and downloadable trace and log files, and it accepts uploaded or server-side capture files to
 * load. The actions work on shared static state: ControllerHelper holds the engine and any Tek
 * scope file with its start and stop times, while ModuleHelper and FWAppObj.FWHost hold the plot,
 * the sniffer's data store, the packet stores and the host state. A typical flow is to upload or
 * name a capture file, poll GetFileReadStatus until READY, then read the start and stop times,
 * channel lists, plot data and packets. The isTekScopeFile flag set by WaveformFilePut decides
 * whether channel and time queries answer from the Tek file or from the engine. The host's BUSY
 * state decides whether loads run and how a clear behaves.
 */
using AppFrameWork;
using PelvoTec;
using PelvoTec.DataPoints;
using TeldeVio;
using QiDataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using C3WebApp.Helpers;
using C3WebApp.Models;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace C3WebApp.Controllers
{
    /// <summary>
    /// Routes resolve to api/Plot/ plus the name in each method's attribute, not the method name,
    /// so PlotDataGet is served at GetPlotData and WaveformFilePut at PutWaveformFile.
    /// </summary>
    [Route("api/[controller]")]
    [ApiController]
    [EnableCors("MyPolicy")]
    public class PlotController : ControllerBase
    {
        private readonly PropertyBag _propertyBag = ControllerHelper.PropertyBag;

        /// <summary>
        /// Returns points for every channel over one time window and sample count, in a dictionary
        /// keyed by channel number; GetPlotData returns a single channel for the same arguments.
        /// </summary>
        [HttpGet("GetAllChannelData")]
        public Dictionary<Int32, ShortDisplayPoint> GetAllChannelData([FromQuery(Name = "startTime")]double startTime, [FromQuery(Name = "stopTime")]double stopTime, [FromQuery(Name = "numberOfSamples")]int numberOfSamples)
        {
            return ControllerHelper.GetAllChannelData(startTime, stopTime, numberOfSamples);
        }

        /// <summary>
        /// Incremental poll: the client sends its stop time and the index of the last packet it
        /// already holds, and the trailing 0 and false stay fixed for this route.
        /// </summary>
        [HttpGet("GetCCLinePackets")]
        public List<CClinePacket> GetCCLinePackets([FromQuery(Name = "stopTime")]double stopTime, [FromQuery(Name = "lastPacketIndex")]int lastPacketIndex)
        {
            return ControllerHelper.GetCCLinePackets(stopTime, lastPacketIndex, 0, false);
        }

        /// <summary>
        /// Reuses the helper behind GetCCLinePackets, passing a stop time of 0 and putting the two
        /// indices in the slots that carry lastPacketIndex and 0 there.
        /// </summary>
        [HttpGet("GetCCLinePreviousPackets")]
        public List<CClinePacket> GetCCLinePreviousPackets([FromQuery(Name = "StartIndex")]int StartIndex, [FromQuery(Name = "StopIndex")]int StopIndex)
        {
            return ControllerHelper.GetCCLinePackets(0, StartIndex, StopIndex, false);
        }

        [HttpGet("GetSignalMaskData")]
        public List<QiDataModel.SignalMask.CoordinatePoints> GetSignalMaskData()
        {
            // Starts as an empty list, so when the mask calculation throws, the exception is
            // logged and the client receives an empty array rather than an error response.
            List<QiDataModel.SignalMask.CoordinatePoints> SignalMask = new List<QiDataModel.SignalMask.CoordinatePoints>();
            try
            {
                QiDataModel.SignalMask objSignalMask = new QiDataModel.SignalMask();
                SignalMask = objSignalMask.UpdateVoltageMask();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "GetSignalMaskData() -->> " + ex);
            }
            return SignalMask;
        }

        [HttpGet("GetChannelList")]
        public List<int> GetChannelList()
        {
            // For a Tek .wfm upload, the answer is the fixed one-element list used for that file;
            // otherwise the engine reports the channels of the loaded capture.
            if (FWAppObj.FWHost.isTekScopeFile)
            {
                return new List<int>() { 19 };
            }
            else
            {
                return ControllerHelper.C2Engine.GetSignalChannelNumbers();
            }
        }

        [HttpGet("GetEnabledChannels")]
        public List<int> GetEnabledChannels()
        {
            List<int> ch = new List<int>();
            // Keeps the order in which GRLplot lists its signals and sends each enum value as its
            // underlying integer.
            List<MeasurementChannels> channelList = QiDataModel.ModuleHelper.GRLplot.GetSignalList;
            for (int i = 0; i < channelList.Count; i++)
            {
                ch.Add((int)channelList[i]);
            }
            return ch;
        }

        [HttpGet("GetFileReadStatus")]
        public HostState GetFileReadStatus()
        {
            // Precedence is Running, then BUSY, then READY across the two load states. For
            // example, a CC-line state of BUSY with a signal state of Running gives Running. With
            // no plot object at all, nothing can be loading, so the answer is READY.
            HostState state = HostState.BUSY;
            if (ModuleHelper.GRLplot != null)
            {
                // Initializing the sniffer when it has no data store yet keeps the load-state
                // reads below from dereferencing null on the first poll.
                if (ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle == null)
                    ModuleHelper.GRLplot.m_objSniffer.Initialize();
                if (ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.CClinePktLoadstate == HostState.Running || ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.SignalLoadstate == HostState.Running)
                    state = HostState.Running;
                else if (ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.CClinePktLoadstate == HostState.BUSY || ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.SignalLoadstate == HostState.BUSY)
                    state = HostState.BUSY;
                else
                    state = HostState.READY;
            }
            else
                state = HostState.READY;

            return state;
        }

        [HttpGet("GetSaveTraceFile")]
        public async Task<ActionResult> GetSaveTraceFile()
        {
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + " - Start");
            // Earlier .grltrace downloads in the folder are deleted first, so only the file
            // written by this call remains.
            if (!Directory.Exists(ModuleHelper.SavedTracePath))
                Directory.CreateDirectory(ModuleHelper.SavedTracePath);
            else
            {
                DirectoryInfo di = new DirectoryInfo(ModuleHelper.SavedTracePath);
                foreach (FileInfo file in di.GetFiles())
                {
                    if (file.Extension.Contains(".grltrace"))
                        file.Delete();
                }
            }

            // The name carries a 14-digit local timestamp with one-second resolution, so two calls
            // within the same second produce the same name.
            string signalFiles = "GRL_Signal_File_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            string strcopy = FWAppObj.FWHost.AppDataFolder + @"SignalFiles\Temp";
            // The engine writes the capture into SavedTracePath under this name, using the Temp
            // folder passed as its working copy. The file is then read back from disk below.
            ControllerHelper.C2Engine.SaveCaptureFile(ModuleHelper.SavedTracePath, signalFiles, strcopy);
         
            string zipFile = Path.Combine(ModuleHelper.SavedTracePath, signalFiles);
            // Where SaveTrace wrote it; on Windows Path.Combine gave this same rooted path.
            string path = (zipFile + ".grltrace").Replace('\\', Path.DirectorySeparatorChar);
            // The file is copied into memory inside the using block, so the file handle is closed
            // before the response is sent.
            MemoryStream memStream = new MemoryStream();
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                await stream.CopyToAsync(memStream);
            }
            // Rewinds to the start; without this, the result would stream from the end and the
            // download would be empty.
            memStream.Seek(0, SeekOrigin.Begin);
            var res = File(memStream, "application/octet-stream", Path.GetFileName(path));
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + " - Stop");
            return res;
        }

        [HttpGet("GetPacketlogFile")]
        public async Task<ActionResult> GetPacketlogFile()
        {
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + " - Start");
            // The copy goes where GetSaveTraceFile puts the trace, in the platform's form; on
            // Windows this is the same folder.
            string savedTracePath = ModuleHelper.SavedTracePath.Replace('\\', Path.DirectorySeparatorChar);
            // Earlier .log copies are removed, so only this call's copy remains in the folder.
            if (!Directory.Exists(savedTracePath))
                Directory.CreateDirectory(savedTracePath);
            else
            {
                DirectoryInfo di = new DirectoryInfo(savedTracePath);
                foreach (FileInfo file in di.GetFiles())
                {
                    if (file.Extension.Contains(".log"))
                        file.Delete();
                }
            }

            string signalFiles = "GRL_Signal_File_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            // The packet log as ModuleHelper.LogpacketData writes it.
            string strcopy = FWAppObj.FWHost.AppDataFolder + @"LogFiles\packetData.log";
            string path = Path.Combine(savedTracePath, signalFiles + ".log");
            // The log is copied under the stamped name and the copy is what gets streamed.
            // File.Copy throws if the target already exists or the source log is missing, and the
            // clean-up above is what clears earlier copies.
            System.IO.File.Copy(strcopy, path);

            MemoryStream memStream = new MemoryStream();
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                await stream.CopyToAsync(memStream);
            }
            memStream.Seek(0, SeekOrigin.Begin);
            var res = File(memStream, "application/octet-stream", Path.GetFileName(path));
            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, System.Reflection.MethodBase.GetCurrentMethod().Name + " - Stop");
            return res;
        }

        [HttpGet("GetWaveformStartTime")]
        public double GetWaveformStartTime()
        {
            if (FWAppObj.FWHost.isTekScopeFile)
            {
                // Values set by WaveformFilePut from the .wfm record (start 0); otherwise the
                // engine's start time for the loaded capture.
                return ControllerHelper.TekStartTime;
            }
            else
            {
                return ControllerHelper.C2Engine.GetSignalStartTime();
            }
        }

        [HttpGet("GetWaveformStopTime")]
        public double GetWaveformStopTime()
        {
            if (FWAppObj.FWHost.isTekScopeFile)
            {
                // Pairs with GetWaveformStartTime: either the stop time derived from the .wfm
                // record or the engine's stop time.
                return ControllerHelper.TekStopTime;
            }
            else
            {
                return ControllerHelper.C2Engine.GetSignalStopTime();
            }
        }

        [HttpGet("GetPlotData")]
        public ShortDisplayPoint PlotDataGet([FromQuery(Name = "startTime")]double startTime, [FromQuery(Name = "stopTime")]double stopTime, [FromQuery(Name = "numberOfSamples")]int numberOfSamples, [FromQuery(Name = "channelNumber")]int channelNumber)
        {
            return ControllerHelper.C2Engine.GetSignalPlotDetails(channelNumber, startTime, stopTime, numberOfSamples);
        }

        [HttpPut("PutLoadWaveformFile")]
        public async Task<ActionResult> PutLoadWaveformFile([FromBody] WaveformFile WaveformFile)
        {
            // The flag is cleared before any checks, so it stays cleared even when the request is
            // rejected. PutClearCapture is what sets it.
            ModuleHelper.clearTestResultsForLoadTrace = false;
            if (!(string.IsNullOrEmpty(WaveformFile.FilePath)))
            {
                // While the host is BUSY the load is skipped, yet the request still returns Ok.
                // The current test ID is reset only when a load actually starts.
                if (!(FWAppObj.FWHost.HostState == HostState.BUSY))
                {
                    ControllerHelper.C2Engine.LoadSignalCaptureFile(WaveformFile.FilePath);
                    QIHelper.CurrentTestID = "";
                }
            }
            else
            {
                // A null or empty path is the only case that returns 400.
                return BadRequest();
            }
           return Ok();
        }



        [HttpPut("PutWaveformFile")]
        [RequestSizeLimit(209_715_200)]
        [RequestFormLimits(MultipartBodyLengthLimit = 209_715_200)]
        public async Task<ActionResult> WaveformFilePut(IFormFile WaveformFile)
        {
            ModuleHelper.clearTestResultsForLoadTrace = false;
            // Converting backslashes lets the folder path work on hosts whose separator is '/'.
            string saveDir = Path.Combine(FWAppObj.FWHost.AppDataFolder, "SignalFiles").Replace('\\', Path.DirectorySeparatorChar);
            // Dropped before the busy check, so GetWaveformTestResult gets no waveform test object
            // even when the upload is refused.
            ModuleHelper.TestObj_Waveform = null;
            string singlaFileName = Path.Combine(saveDir, "SignalFile.grltrace");
            // Uploads are refused while the host is BUSY. Otherwise both scope-type flags are
            // cleared, so channel and time queries fall back to the engine unless the .wfm branch
            // sets the flag again.
            if (!(FWAppObj.FWHost.HostState == HostState.BUSY))
            {
                ModuleHelper.PresentExecuTestEnum = ComplianceTestEnum.CustomQI_MOI_Display;
                FWAppObj.FWHost.isPicoScopeFile = false;
                FWAppObj.FWHost.isTekScopeFile = false;
                // Any upload whose name contains ".wfm" is stored as SignalFile.wfm, and every
                // other upload as SignalFile.grltrace.
                if (WaveformFile.FileName.Contains(".wfm"))
                    singlaFileName = Path.Combine(saveDir, "SignalFile.wfm");
                // The previous file of the same name is deleted first. An empty upload writes
                // nothing, so the existence check below fails and the request returns 400.
                if (System.IO.File.Exists(singlaFileName))
                    System.IO.File.Delete(singlaFileName);
                if (WaveformFile.Length > 0)
                {
                    if (!Directory.Exists(saveDir))
                        Directory.CreateDirectory(saveDir);
                    using (var stream = new FileStream(singlaFileName, FileMode.Create))
                    {
                        await WaveformFile.CopyToAsync(stream);
                    }
                }
                // Reset here so that a .grltrace load leaves both Tek times at 0 rather than
                // keeping values from an earlier .wfm.
                ControllerHelper.TekStartTime = 0;
                ControllerHelper.TekStopTime = 0;
                if (System.IO.File.Exists(singlaFileName))
                {
                    if (singlaFileName.Contains(".wfm"))
                    {
                        FWAppObj.FWHost.isTekScopeFile = true;
                        ControllerHelper.TekScopewfmFIle = FWAppObj.FWHost.SignalClassFactory.GetSignalObject(singlaFileName);
                        ControllerHelper.TekScopewfmFIle.Name = "SignalFile";
                        ControllerHelper.TekScopewfmFIle.CreateDisplayBuffer = true;
                        ControllerHelper.TekScopewfmFIle.ReadWaveform();
                        // RecordLength times SampleRate, scaled by 100000000 and truncated by the
                        // long cast. For example, a RecordLength of 1000 and a SampleRate of
                        // 0.00001 give 0.01 × 100000000 = 1000000.
                        ControllerHelper.TekStopTime = (long)((ControllerHelper.TekScopewfmFIle.RecordLength * ControllerHelper.TekScopewfmFIle.SampleRate) * 100000000);
                        // The .wfm is read here rather than through the engine, so both load
                        // states are set to READY directly; without this, GetFileReadStatus would
                        // keep reporting the old states.
                        ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.CClinePktLoadstate = HostState.READY;
                        ModuleHelper.GRLplot.m_objSniffer.GetDataStoreHandle.SignalLoadstate = HostState.READY;
                    }
                    else
                    {
                        // A capture file replaces the MOI test list and test ID before the engine
                        // loads it. The Tek object is dropped so that later reads do not use a
                        // stale .wfm.
                        ModuleHelper.AllMoiTestList = new Dictionary<QIAppMode, List<TestCaseDetails>>();
                        QIHelper.CurrentTestID = "";
                        ControllerHelper.C2Engine.LoadSignalCaptureFile(singlaFileName);
                        ControllerHelper.TekScopewfmFIle = null;
                    }
                    return Ok();
                }
                else
                    return BadRequest("Unable to process signal file");
            }
            else
                return BadRequest("Applicaiton is busy State, Unable to process signal file");
        }

        [HttpPut("PutClearCapture")]
        public void PutClearCapture()
        {
            // During a live capture, plotting is switched off, then plot and streamer packet data
            // are cleared, the streamer restarts on the four listed channels and the plot is
            // reset. Plotting is switched back on only after all of that.
            if (FWAppObj.FWHost.HostState == HostState.BUSY)
            {
                List<MeasurementChannels> ChannelNumberList = new List<MeasurementChannels>();
                ChannelNumberList.Add(MeasurementChannels.Trace);
                ChannelNumberList.Add(MeasurementChannels.Alpha1);
                ChannelNumberList.Add(MeasurementChannels.Alpha2);
                ChannelNumberList.Add(MeasurementChannels.Alpha3);
                ModuleHelper.GRLplot.m_objSniffer.PlotEnabled = false;
                ModuleHelper.GRLplot.m_objSniffer.ClearAllPlotData();
                ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.m_objStreamerData.ClearAllPacketData();
                ControllerHelper.C2Engine.objtesterComm.m_StrmSrv.StartStreamer("QiSignalCapture", ChannelNumberList, 167, false, true);
                ModuleHelper.GRLplot.ResetPlot(ChannelNumberList);
                ModuleHelper.GRLplot.m_objSniffer.PlotEnabled = true;
            }
            else
            {
                // When no capture is running, the flag is set for later test-result handling, and
                // both the plot data and the authentication packets are cleared.
                ModuleHelper.clearTestResultsForLoadTrace = true;
                ModuleHelper.GRLplot.m_objSniffer.ClearAllPlotData();
                FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore.Clear();
            }
        }

        [HttpGet("GetWaveformTestResult")]
        public List<TestResultsModel> GetWaveformTestResult()
        {
            // Built from whatever ModuleHelper.TestObj_Waveform holds, which is null right after
            // an upload through PutWaveformFile.
            return ControllerHelper.CreateTestResultForWaveform(ModuleHelper.TestObj_Waveform);
        }

        [HttpGet("GetFilteredPackets")]
        public List<CClinePacket> GetFilteredPackets([FromQuery(Name = "Filteredpacket")]string Filteredpacket)
        {
            List<CClinePacket> pktdata = new List<CClinePacket>();
            List<QIPktData> filteredpacket = new List<QIPktData>();
            // A null value, an empty string or the literal text "null" all mean no filter, which
            // is handled by the tail branch below.
            if ((Filteredpacket != null) && (Filteredpacket != "") && (Filteredpacket != "null"))
            {
                string[] Filteredpacketlst = Filteredpacket.Split(',');
                // "All Messages" anywhere in the raw string returns the whole store, whatever
                // other tokens are present.
                if (Filteredpacket.Contains("All Messages"))
                {
                    filteredpacket = FWAppObj.FWHost.RTDataManager.RTCCLinePktStore;
                }
                else
                { 
                    if (Filteredpacketlst.Length != 0)
                    {
                        if (FWAppObj.FWHost.RTDataManager.RTCCLinePktStore?.Count > 0)
                        {
                            // Matches are appended in token order, so a packet matched by two
                            // tokens appears twice. Tokens are not trimmed, so "Qi Messages, X"
                            // compares the type against " X" with its leading space. "Qi
                            // Messages,X" gives the non-assertion packets followed by those whose
                            // PktType is exactly "X".
                            for (int Indx = 0; Indx < Filteredpacketlst.Length; Indx++)
                            {
                                if (Filteredpacketlst[Indx].Contains("Tester Messages"))
                                    filteredpacket.AddRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.FindAll(x => x.IsFWassertionMsg));
                                else if (Filteredpacketlst[Indx].Contains("Qi Messages"))
                                    filteredpacket.AddRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.FindAll(x => x.IsFWassertionMsg == false));
                                else
                                    filteredpacket.AddRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.FindAll(x => x.PktType == Filteredpacketlst[Indx]));
                            }
                        }
                    }
                    else
                    {
                        if (FWAppObj.FWHost.RTDataManager.RTCCLinePktStore?.Count > 1000)
                            filteredpacket = FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.GetRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.Count - 1000, 1000);
                        else
                            filteredpacket = FWAppObj.FWHost.RTDataManager.RTCCLinePktStore;
                    }
                }

                if (filteredpacket.Count > 0)
                    pktdata = filteredpacket.Select(packet => new CClinePacket(packet)).ToList();
            }
            else
            {
                // Sends only the newest 1000 packets. With 1500 stored, GetRange(500, 1000)
                // returns indices 500 to 1499; with 1000 or fewer, the whole store is returned.
                if (FWAppObj.FWHost.RTDataManager.RTCCLinePktStore?.Count > 1000)
                    filteredpacket = FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.GetRange(FWAppObj.FWHost.RTDataManager.RTCCLinePktStore.Count - 1000, 1000);
                else
                    filteredpacket = FWAppObj.FWHost.RTDataManager.RTCCLinePktStore;
                if (filteredpacket.Count > 0)
                    pktdata = filteredpacket.Select(packet => new CClinePacket(packet)).ToList();
            }


            return pktdata;
        }


        [HttpGet("GetAuthenticationMessages")]
        public List<CClinePacket> GetAuthenticationMessages()
        {
            List<CClinePacket> pktdata = new List<CClinePacket>();
            // Links each stored packet to the next one, recording the next packet's index and the
            // gap from this packet's stopTick to the next packet's startTick. For example, a stop
            // at 500 and a next start at 650 give 150. This changes the shared store itself; the
            // last packet is left as is, and an empty store skips the loop because Count - 1 is
            // -1.
            for (int i = 0; i < FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore.Count - 1; i++)
            {
                FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore[i].m_NextQImsgDif.index = FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore[i + 1].Index;
                FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore[i].m_NextQImsgDif.TimeDifference = FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore[i + 1].startTick - FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore[i].stopTick;
            }
            // Converted only after the links are set, so each CClinePacket carries its successor's
            // index and time gap.
            for (int i = 0; i < FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore.Count; i++)
            {
                pktdata.Add(new CClinePacket(FWAppObj.FWHost.RTDataManager.AuthenticationPacketStore[i]));
            }
            return pktdata;
        }
    }
}
