/*
 * Collects streamed byte chunks into one growing raw list, then finds each 12-byte run of 0xFF in
 * the part not yet processed and treats it as a codeword. The bytes just before each codeword give
 * a 24-bit length in 4-byte words and an info byte, and the payload sits before those.
 * AddCClineRawData only appends, and DecodeCClineData consumes everything from m_iChunkStInd to
 * the current end under a lock, then advances m_iChunkStInd past the last codeword it found.
 * Extracted messages go first to the decode engine and then into the file writer's packet list,
 * and ResetMessageDetails returns the indexes, raw bytes, decoder counts and file state to a fresh
 * start. TestSignal is a separate per-channel square-wave generator.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelroTra
{
    public class QIStreamerData
    {
        #region Private Variables

        /// <summary>
        /// Held by DecodeCClineData while it reads m_RawDataList and moves the chunk indexes;
        /// AddCClineRawData appends without taking it.
        /// </summary>
        private readonly object m_ReadDecodeLock = new object();
        /// <summary>
        /// m_iChunkStInd is the first raw byte not yet scanned, and m_iChunkSpInd is the list
        /// length captured at the start of a decode pass.
        /// </summary>
        public int m_iChunkSpInd = 0, m_iChunkStInd = 0, m_iPrevMsgStartInd = 0;
        public bool m_bAddLastChunk = true, m_bEnDecode = true;
        public double m_SampleRate = 0;
        public int m_iValidChunkCnt = 0, m_iMsgIndex = 0;
        /// <summary>
        /// Codeword of twelve 0xFF bytes; its length sets the minimum data size and the index step
        /// in DecodeCClineData, and GetCodewrdIndlst compares against it directly.
        /// </summary>
        byte[] bCordword = Enumerable.Repeat((byte)0xFF, 12).ToArray();
        public bool m_ErrorOccured = false;
        /// <summary>
        /// increment on error count
        /// </summary>
        public int m_ErrorCnt = 0;
        /// <summary>
        /// max value of m_ErrorCnt. maintioned 10 as default
        /// </summary>
        public int  m_ErrorCntAllowed = 10;

        /// <summary>
        /// Number of chunks read
        /// </summary>
        public int m_BufferReadCnt = 0;

        public bool m_CodeWordExist = false;

        public int m_PacketCount = 0;

        public string m_strCClineFilenamePD = "";

        public string m_strFileName = "";

        public LSADC_DataLogStatus LogStatus = LSADC_DataLogStatus.NONE;

        /// <summary>
        /// Owned by this instance and only ever appended to or cleared, so indexes stored in
        /// m_iChunkStInd stay valid until ResetRawData or ResetMessageDetails.
        /// </summary>
        private List<byte> m_RawDataList = null;

        public QImessageDecodeEngine objpdDecode = null;
        private WritePacketDatatoFile QIFilemanagement = null;
        /// <summary>
        /// List conatining the Snifferdetails
        /// </summary>
        public List<string[]> SnifferDetailsList = null;
        public List<string[]> BRIVATRATesterList = null;
        #endregion

        #region PublicMethods

        /// <summary>
        /// Creates the raw list, the detail lists, the decode engine and the file writer, so every
        /// other method can use them without null checks.
        /// </summary>
        public QIStreamerData()
        {
            m_ErrorOccured = false;
            m_ErrorCnt = 0;
            LogStatus = LSADC_DataLogStatus.NONE;
            m_RawDataList = new List<byte>();
            SnifferDetailsList = new List<string[]>();
            BRIVATRATesterList=new List<string[]>();
            objpdDecode = new QImessageDecodeEngine();
            QIFilemanagement = new WritePacketDatatoFile();
        }

        /// <summary>
        /// Expects a chunk whose first two bytes hold the payload length, low byte first, and whose
        /// payload starts at offset 12. Returns false and sets LogStatus for a chunk of 8 bytes or
        /// fewer or one with zero length; an exception is only logged and leaves the result true.
        /// </summary>
        public bool AddCClineRawData(byte[] chDataArr)
        {
            bool iStatus = true;
            try
            {
                int dataSize = 0;

                if (chDataArr.Length > 8)
                {
                    // Example: leading bytes 0x10, 0x02 give 0x10 | 0x0200 = 528 payload bytes.
                    dataSize = chDataArr[0];
                    dataSize |= chDataArr[1] << 8;
                    m_BufferReadCnt++;
                    if (dataSize > 0)
                    {
                        m_bEnDecode = true;
                        m_iValidChunkCnt++;
                        int strchunkSize = 12;
                        // Caps the copy so that offset 12 plus the length never exceeds the
                        // Ethernet buffer size.
                        int endchunkSize = Qi_Controller.EthernetCommunication.m_databuffersize - strchunkSize;
                        if (dataSize > endchunkSize)
                        {
                            dataSize = endchunkSize;
                        }
                        for (int i = strchunkSize;
                            i < dataSize + strchunkSize;
                            i++)
                        {
                            m_RawDataList.Add(chDataArr[i]);
                        }
                        if (dataSize == 0)
                        {
                            LogStatus = LSADC_DataLogStatus.INVALID_DMA_BufferCnt;
                            iStatus = false;
                        }
                    }
                    else
                    {
                        // m_iValidChunkCnt is zeroed at each decode pass, so decoding is turned
                        // off only when no chunk since that pass carried data.
                        if (m_iValidChunkCnt == 0)
                        {
                            m_bEnDecode = false;
                        }

                        m_ErrorCnt++;
                        LogStatus = LSADC_DataLogStatus.INVALID_DMA_BufferCnt;
                        iStatus = false;
                    }
                }
                else
                {
                    m_ErrorCnt++;
                    LogStatus = LSADC_DataLogStatus.INVALID_DMA_BufferCnt;
                    iStatus = false;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "CClineStreamerData : AddCClineRawData()" + ex);
            }
            return iStatus;
        }

        /// <summary>
        /// Delegates to the file writer's end-of-data write; failures are logged, not rethrown.
        /// </summary>
        public void WriteRawBytesToFile()
        {
            try
            {
                QIFilemanagement.WriteEnddatatoFile();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "CClineStreamerData : AddRawBytesToFile() - PSMessages" + ex);
            }
        }

        /// <summary>
        /// Returns false only when fewer than codeword length minus two bytes (10) have been
        /// collected; otherwise it returns true even if nothing was decoded or an exception was
        /// logged.
        /// </summary>
        public bool DecodeCClineData()
        {
            bool iStatus = true;
            m_ErrorOccured = false;
            int codeWordSize = bCordword.Length;
            try
            {
                m_iValidChunkCnt = 0;
                // m_iValidChunkCnt has already been zeroed here, so the counter restarts even when
                // this early return is taken.
                if (m_RawDataList.Count < (codeWordSize - 2))
                {
                    iStatus=  false;
                    return iStatus;
                }
                // Captures the current list length as the end of this pass, so bytes appended
                // during the scan wait for the next call.
                lock (m_ReadDecodeLock)
                {
                    m_iChunkSpInd = m_RawDataList.Count;
                    if (m_iChunkSpInd - m_iChunkStInd > 0)
                    {
                        byte CCProcessedinfo = 0;
                        int payloadsize = 0;
                        int bytestart = -1;
                        int remainingSize = 0;
                        byte[] payload = null;
                        QiMessageStSpCwInd buffer = null;

                        // Scans a copy of only the unprocessed range, so the indexes it yields are
                        // relative and must be shifted by m_iChunkStInd.
                        IEnumerator<int> enumerator = GetCodewrdInd(m_RawDataList.GetRange(m_iChunkStInd, m_iChunkSpInd - m_iChunkStInd));
                        CClinerawdata<QiMessageStSpCwInd> rawdata = new CClinerawdata<QiMessageStSpCwInd>();
                        int minsize = 16;
                        //minsize is critical, it prevents charging subsystem messages being processed.
                        //because max charging subsystem messages like b3, b9, 27 and should be min 14 bytes
                        int cwindex = m_iChunkStInd - codeWordSize;
                        while (enumerator.MoveNext())
                        {
                            cwindex = enumerator.Current;
                            cwindex += m_iChunkStInd;

                            if (m_RawDataList[cwindex] == 0xFF)
                            {
                                if (cwindex >= minsize & cwindex < m_iChunkSpInd)
                                {
                                    // Example: a codeword at 40 with bytes 36..38 = 03 00 00 gives
                                    // payloadsize 3, so 12 payload bytes are taken from 40 - 12 -
                                    // 4 = 24 up to 35, and byte 39 becomes the info byte.
                                    payloadsize = m_RawDataList[cwindex - 4]
                                    | (m_RawDataList[cwindex - 3] << 8)
                                    | (m_RawDataList[cwindex - 2] << 16);
                                    CCProcessedinfo = m_RawDataList[cwindex - 1];
                                    // Skips a codeword whose stated length would reach before the
                                    // start of the list.
                                    if (cwindex - (payloadsize * 4) - 4 >= 0)
                                    {
                                        bytestart = cwindex - (payloadsize * 4) - 4;
                                        remainingSize = payloadsize * 4;
                                        payload = m_RawDataList.GetRange(bytestart, remainingSize).ToArray();

                                        buffer = new QiMessageStSpCwInd(CCProcessedinfo);

                                        buffer.iMsgInd = -1;
                                        if (payload.Length > 4)
                                        {
                                            // A 12-byte payload whose first four bytes are zero
                                            // gets the selected coil type appended as a 13th byte;
                                            // every other payload is stored unchanged.
                                            if (payload[0] == 0x00 && payload[1] == 0x00 && payload[2] == 0x00 && payload[3] == 0x00 && payload.Length == 12)
                                            {
                                                byte[] filteredPayload = new byte[payload.Length + 1];
                                                Array.Copy(payload, filteredPayload, payload.Length);
                                                filteredPayload[filteredPayload.Length - 1] = (byte)QIHelper.SelectedcoilTypeinFW;
                                                buffer.Rawdatalst.AddRange(filteredPayload);
                                            }
                                            else
                                                buffer.Rawdatalst.AddRange(payload);
                                        }
                                        else
                                            buffer.Rawdatalst.AddRange(payload);
                                        rawdata.Add(buffer);
                                    }
                                }
                            }
                        }

                        // cwindex starts at m_iChunkStInd minus 12, so with no codeword found this
                        // leaves m_iChunkStInd unchanged; otherwise the next pass starts at the
                        // byte right after the last codeword, and unscanned bytes after it are
                        // kept.
                        m_iChunkStInd = cwindex + codeWordSize;

                        // Messages are handed to the decoder before being queued for the file, and
                        // an empty batch is passed through as well.
                        objpdDecode.DecodeCClineInfo(rawdata);
                        QIFilemanagement.QIPktFiledata.AddRange(rawdata);
                    }

                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "CClineStreamerData : DecodeCClineData()" + ex);
            }
            return iStatus;
        }

        /// <summary>
        /// A message whose first word is 0x00010000 gets the fixed offset added
        /// to the 8-byte timestamp that follows it.
        /// </summary>
        /// <param name="FPGAmsgs"></param>
        public void Updatestarttime(QiMessageStSpCwInd FPGAmsgs)
        {
            // Throws if the message holds fewer than four bytes, since nothing here catches it.
            List<byte> iFPGAmsgsStamp = FPGAmsgs.Rawdatalst.GetRange(0, 4);

            iFPGAmsgsStamp.Reverse();
            ulong newTimestamp = 0;
            // Reversing the first four bytes and matching 00 01 00 00 means the stored bytes are
            // 00 00 01 00, the little-endian word 0x00010000.
            if (iFPGAmsgsStamp[0] == 0x00 && iFPGAmsgsStamp[1] == 0x01 && iFPGAmsgsStamp[2] == 0x00 && iFPGAmsgsStamp[3] == 0x00)
            {
                // The timestamp is rewritten in place only when all eight bytes after the first
                // word are present; shorter messages are left untouched.
                ulong offset = 25000;
                if (FPGAmsgs.Rawdatalst.Count >= 12)
                {
                    newTimestamp = GetTimestampCClineStreamerData(FPGAmsgs.Rawdatalst.GetRange(4, 8));
                    newTimestamp += offset;
                    FPGAmsgs.Rawdatalst.RemoveRange(4, 8);
                    FPGAmsgs.Rawdatalst.InsertRange(4, GetTimestampCClineStreamerData(newTimestamp));
                }
            }
        }

        /// <summary>
        /// Reads eight bytes as two little-endian 32-bit words, the first being the high half;
        /// fewer than eight bytes log an exception and give 0.
        /// </summary>
        private ulong GetTimestampCClineStreamerData(List<byte> itime)
        {
            ulong stamp = 0;

            try
            {
                List<byte> itimeU1 = itime.GetRange(0, 4);
                List<byte> itimeU2 = itime.GetRange(4, 4);
                uint s1 = (uint)itimeU2[0] | ((uint)itimeU2[1] << 8) | ((uint)itimeU2[2] << 16) | ((uint)itimeU2[3] << 24);
                uint s0 = (uint)itimeU1[0] | ((uint)itimeU1[1] << 8) | ((uint)itimeU1[2] << 16) | ((uint)itimeU1[3] << 24);

                // Example: bytes 01 00 00 00 02 00 00 00 give s0 = 1 and s1 = 2, so the stamp is
                // 0x0000000100000002.
                stamp = (((ulong)s0) << 32);
                stamp = stamp | s1;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "CClineStreamerData : GetTimestampCClineStreamerData()" + ex);

            }
            return stamp;
        }

        /// <summary>
        /// Inverse of the list overload: writes the high 32 bits first, then the low 32 bits, each
        /// low byte first, so a read, add and write keeps the layout Updatestarttime replaces.
        /// </summary>
        private List<byte> GetTimestampCClineStreamerData(ulong iticks)
        {
            List<byte> output = new List<byte>();

            try
            {
                uint s0 = (uint)((iticks >> 32) & 0xFFFFFFFF);
                output.Add((byte)(s0 & 0xFF));
                output.Add((byte)((s0 >> 8) & 0xFF));
                output.Add((byte)((s0 >> 16) & 0xFF));
                output.Add((byte)((s0 >> 24) & 0xFF));
                uint s1 = (uint)(iticks & 0xFFFFFFFF);
                output.Add((byte)(s1 & 0xFF));
                output.Add((byte)((s1 >> 8) & 0xFF));
                output.Add((byte)((s1 >> 16) & 0xFF));
                output.Add((byte)((s1 >> 24) & 0xFF));
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "CClineStreamerData : GetTimestampCClineStreamerData()" + ex);

            }
            return output;
        }
        
        /// <summary>
        /// Same search as the enumerator but eager, and it compares with Take, so a codeword that
        /// ends exactly at the end of the list is still reported.
        /// </summary>
        public List<int> GetCodewrdIndlst(List<byte> rawbytes)
        {
            List<int> lstcodewdind = new List<int>();

            int count = 1;
            // After a match the scan steps 5 bytes instead of 12, so a run of 17 or more 0xFF
            // bytes is reported again 5 bytes later.
            for (int i = 0; i < rawbytes.Count; i += count)
            {
                if (Enumerable.SequenceEqual(rawbytes.Skip(i).Take(bCordword.Length), bCordword))
                {
                    count = 5;
                    lstcodewdind.Add(i);
                }
                else
                {
                    count = 1;
                }

            }
            return lstcodewdind;
        }

        /// <summary>
        /// Lazy: each MoveNext resumes the scan, so the list passed in must not change while it is
        /// being enumerated.
        /// </summary>
        public IEnumerator<int> GetCodewrdInd(List<byte> rawbytes)
        {
            IEnumerable<int> list = cordwordenumarable(rawbytes);
            return list.GetEnumerator();
        }
        private IEnumerable<int> cordwordenumarable(List<byte> rawbytes)
        {
            for (int count = 1, i = 0; i < rawbytes.Count; i += count)
            {
                // Requires at least 13 bytes from i, so a codeword that ends the list is not
                // yielded until more data arrives, and DecodeCClineData rescans it next pass.
                if (rawbytes.Count > i + 12)
                {
                    if (rawbytes[i] == 0xFF && rawbytes[i + 1] == 0xFF && rawbytes[i + 2] == 0xFF && rawbytes[i + 3] == 0xFF &&
                        rawbytes[i + 4] == 0xFF && rawbytes[i + 5] == 0xFF && rawbytes[i + 6] == 0xFF && rawbytes[i + 7] == 0xFF &&
                        rawbytes[i + 8] == 0xFF && rawbytes[i + 9] == 0xFF && rawbytes[i + 10] == 0xFF && rawbytes[i + 11] == 0xFF)
                    {
                        count = 5;
                        yield return i;
                    }
                    else
                    {
                        count = 1;
                    }
                }


            }
        }
        /// <summary>
        /// Zeroes the start indexes together with clearing the raw list, so DecodeCClineData never
        /// takes a range beyond the list; m_ErrorCnt and m_iChunkSpInd are not touched.
        /// </summary>
        public void ResetMessageDetails()
        {
            try
            {
                m_iPrevMsgStartInd = 0;
                m_iChunkStInd = 0;
                m_BufferReadCnt = 0;

                ResetRawData();
                objpdDecode.ResetMsgList();
                objpdDecode.ResetAllMsgCount();
                QIFilemanagement.Resetpreviousdata();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "ConfigController : ResetMessageDetails()" + ex);
            }
        }

        /// <summary>
        /// Clears collected bytes and removes the output files; when called alone, m_iChunkStInd
        /// keeps its value, and DecodeCClineData reads its range from there.
        /// </summary>
        public void ResetRawData()
        {
            try
            {
                m_RawDataList.Clear();
                QIFilemanagement.DeletFilesifExits();
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.EXCEPTION, "ConfigController : ResetMessageDetails()" + ex);
            }
        }
        /// <summary>
        /// Closes the output file before deleting it, so the delete does not target a file still
        /// held open.
        /// </summary>
        public void ClearAllPacketData()
        {
        QIFilemanagement.CloseFile();
        QIFilemanagement.DeletFilesifExits();

        }
        #endregion

    }
    /// <summary>
    /// Per-channel test waveform generator with six independent channels, indexes 0 to 5; any other
    /// channel throws.
    /// </summary>
    public class TestSignal
    {
        private int[] sampleValue = new int[6];
        private int[] sampleIndex= new int[6];
        private int lowValue = 300;   // 300;
        private int highValue = 3000; // 3000;
        /// <summary>
        /// Every 5000th call on a channel toggles between 300 and 3000. The value starts at 0, so
        /// calls 1 to 4999 return 0, call 5000 returns 300 and call 10000 returns 3000.
        /// </summary>
        public int getSampleValue(int ch)
        {
            sampleIndex[ch]++;
                if ((sampleIndex[ch] % 5000) == 0 )
                { 
                if(sampleValue[ch]== lowValue)
                {
                    sampleValue[ch] = highValue;
                }
                else
                {
                    sampleValue[ch] = lowValue;
                }
            }
            
            return sampleValue[ch];
        }
    }



}
