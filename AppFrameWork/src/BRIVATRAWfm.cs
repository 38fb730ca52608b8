using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace AppFrameWork
{
    /// <summary>
    /// Holds both the writing and the reading state of one waveform file, so an instance can stream
    /// into a file, read one back, or do both in turn. SampleRate, RecordLength, ChunkLength,
    /// DataChunkBuffer, DisplayBuffer, ChunkStartIndex, ChunkEndIndex, MinValue and MaxValue are
    /// inherited from StreamBaseSignal.
    /// </summary>
    public class BRIVATRAWfm : StreamBaseSignal, ISignal, IStreamSignal
    {
        #region BRIVATRAWfmDataMembers
        //header
        public BRIVATRAWfmHeader m_WfmHeader; 

        //Buffers and Data
        List<int> ChannelData = null;
        bool IsFileBeingRead = false; //as_a_semaphore
        /// <summary>
        /// Sample count at which AddPoints flushes ChannelData to disk; at 2 bytes per stored word,
        /// a flush of 100000 samples appends 200000 bytes.
        /// </summary>
        int m_iChDataLimit = 100000;
        /// <summary>
        /// Entry count at which AddQuantizationData flushes QD_Data; each entry is written as two
        /// doubles, so 500 entries add 8000 bytes.
        /// </summary>
        int m_iQDDataLimit = 500;
        long m_iFilesizelimit = 5000000;//5mb

        //Streaming
        long DataCount = 0;
        /// <summary>
        /// Counts doubles already written to the QD stream, two per entry, so the next entry goes
        /// to byte QDDataCount * 8 + Offset; after 500 entries it holds 1000, and the next write
        /// starts 8000 bytes past the header.
        /// </summary>
        long QDDataCount = 0;
        /// <summary>
        /// A negative value marks the start time as not yet known. The single-sample AddPoints sets
        /// it while it is negative, UpdateAndWriteFileHeader copies it into the header only while
        /// the header's StartTime is still negative, and ReadWaveform overwrites it with
        /// StartTickIndex converted to seconds.
        /// </summary>
        double m_SignalStartTime = -2;
        /// <summary>
        /// Set by TransferSubSampledDataToFile to the tick timestamp just past the last sample
        /// written; UpdateAndWriteFileHeader only lets the header's StopTime grow toward it.
        /// </summary>
        double m_SignalStopTime = -2;
        /// <summary>
        /// When true, WriteData logs the record length next to the actual and the expected file
        /// size after each write.
        /// </summary>
        bool logData = false;
        /// <summary>
        /// When true, the first constructor skips its status messages and the pauses before
        /// throwing.
        /// </summary>
        public bool CalledFromBRIVATRAFormat = false;
        long StreamLastWriteDataCount = 0;
        /// <summary>
        /// Chooses how reads treat the file: false reads one stored word per requested sample; true
        /// treats stored words as every subSampleRatio-th sample and fills the gaps by
        /// interpolation.
        /// </summary>
        bool m_InterpolateData = false;
        /// <summary>
        /// Both AddPoints overloads advance it by the number of samples they add; nothing in this
        /// class resets it.
        /// </summary>
        public long m_sampleIndex = 0; // used in the X-series to pass the movement data (+ions/-ions).


        //QD related , when ADC sample rate <= 3125
        Dictionary<double, QDDetails> m_QDLookup = new Dictionary<double, QDDetails>();
        List<long> QDTimeStampData = new List<long>();
        Tuple<int, long> CurrentQDGroupData = null;
        double m_LastQDTimeStamp = 0;
        double m_QDGroupFirstTimeStamp = 0;
        int m_QDGroupCount = 0;

        //QD Stream
        Dictionary<double, double> QD_Data = new Dictionary<double, double>();

        /// <summary>
        /// Decoded values of the chunk read most recently; Read12BitADCDataFile replaces the list
        /// on every read.
        /// </summary>
        public List<double> ChunkData = null;
        /// <summary>
        /// One stream is shared by the reader and the writer. OpenFileForReading and
        /// OpenFileForWriting each reuse it when it is not null, and CloseReadFile and
        /// CloseWriteFile each close it, so closing one direction also ends the stream that the
        /// other is wrapping.
        /// </summary>
        private FileStream m_RawFileStream = null;
        private BinaryWriter m_FileWriter;
        private BinaryReader m_FileReader = null;
        private string m_FileName = "";
        private string m_QDFileName = "";
        private double m_PlotChunkLength;
        private long m_PlotChunkIndex;
        private long m_PlotChunkOffset;
        long dataBufferOffset = 0;
        long m_PlotPrevEnd = 0;
        long m_PlotPrevStart = 0;
        long m_RecordLength = 0;
        long m_SampleRate = 0;
        /// <summary>
        /// Tick bounds of the record: ReadWaveform copies them from the header,
        /// UpdateAndWriteFileHeader writes them back, and GetTimeStampForValue falls back on them
        /// when given negative limits.
        /// </summary>
        public long m_StartTickIndex = 0;
        public long m_StopTickIndex = 0;
        /// <summary>
        /// Ticks between stored samples on the write side. UpdateAndWriteFileHeader copies it into
        /// the header, while the timestamp and index conversions always use the header's
        /// ADCsampleRateInTicks.
        /// </summary>
        public double ADCSampleRateTicks = 0;
        /// <summary>
        /// Seconds per tick, used to turn tick counts into seconds: a spacing of 100 ticks gives a
        /// SampleRate of 100 * 1E-8 = 1E-6 s, and a StartTickIndex of 5000 gives a start time of
        /// 5E-5 s.
        /// </summary>
        private double m_ClkTickInterval = 1E-8;
        //semaphore
        bool IsWriteEn = false;
        /// <summary>
        /// IsWriteEn and IsReadEn are plain flags, not locks. OpenFileForReading polls IsWriteEn
        /// and OpenFileForWriting polls IsReadEn every 10 ms. After 50000 polls, about 500 s, the
        /// waiting side logs, clears the other flag itself and proceeds. Each close method clears
        /// its own flag.
        /// </summary>
        bool IsReadEn = false;

        bool m_AvgEn = false;
        /// <summary>
        /// Window size for the moving-average decoders; with 8, each averaged output is the mean of
        /// eight decoded values.
        /// </summary>
        int m_AvgPoints = 8;
        /// <summary>
        /// Threshold in millivolts used by the idle-averaging decoder; 50 becomes 0.05 V after
        /// division by 1000.
        /// </summary>
        int m_AvgThresholdVolt = 50;
        public double SignalStartTime
        {
            get { return m_SignalStartTime; }
        }
        public double SignalStopTime
        {
            get { return m_SignalStopTime; }
        }
        public double AdcMultiplyer
        {
            get { return m_WfmHeader.ADCMultiplyer; }
        }
        /// <summary>
        /// Next free slot in DisplayBuffer. FillDisplayBuffer advances it by two for each min/max
        /// pair and stops once it reaches the buffer's length. Nothing resets it after
        /// construction, which matches the display buffer being built once per instance, since
        /// CreateDisplayBuffer is cleared after the first build.
        /// </summary>
        int m_DisplayBuffInd = 0;
        public bool InterpolateSamples
        {
            set { m_InterpolateData = value; }
        }
        /// <summary>
        /// Counts the samples that this instance has handed to WriteData so far; for a file opened
        /// only for reading it stays 0 and is not the header's RecordLength.
        /// </summary>
        public double CurrentRecordLength
        {
            get { return DataCount; }
        }
        /// <summary>
        /// Tick timestamp of the next sample to be written. DataCount counts stored samples, so
        /// with sub-sampling it is first scaled back to ADC samples: DataCount 1000, subSampleRatio
        /// 4, 10 ticks per sample and StartTickIndex 500 give 1000 * 4 * 10 + 500 = 40500.
        /// </summary>
        public double CurrentSampleTimeStamp
        {
            get 
            {
                if (m_WfmHeader.subSampleRatio > 1)
                    return getSampleTimestamp(DataCount * m_WfmHeader.subSampleRatio);
                else
                    return getSampleTimestamp(DataCount);
            }
        }

        public double CurrentSampleRate
        {
            get { return m_WfmHeader.ADCsampleRate; }
        }
        public string FileName
        {
            get { return m_FileName; }
        }

        #endregion BRIVATRAWfmDataMembers

        #region BRIVATRAWfmConstructors
        /// <summary>
        /// In write mode it opens or creates the file and fills the header with the format tag, a
        /// zero record length, the sample interval, the inherited TriggerPosition value and the
        /// waveform type, then writes the header at byte 0. In read mode it parses the header once
        /// and closes the file again, since every later read reopens it. Every exception thrown
        /// inside the try block, including the FileNotFoundException and InvalidDataException
        /// below, is caught and only logged, so construction returns normally even when the file is
        /// missing.
        /// </summary>
        public BRIVATRAWfm(string fileName, bool isCalledFromBRIVATRAFmt = false, bool openForWriting = false,
                                                                        double sampleIntervel = 1E-6,
                                                                        double triggerPos = 10,
                                                                        BRIVATRAWfmType wfmType = BRIVATRAWfmType.ScopeWaveForm)
        {
            try
            {

                m_FileName = fileName;
                ChannelData = new List<int>();
                ChunkData = new List<double>();
                // SampleRate holds 1 until ReadWaveform replaces it with the header's sample
                // spacing in seconds.
                SampleRate = 1;

                bool IsValidBRIVATRAFile = true;
                UpdateHighLow = true;
                UpdateMinMax = true;
                CreateDisplayBuffer = true;
                CalledFromBRIVATRAFormat = isCalledFromBRIVATRAFmt;
                m_WfmHeader = new BRIVATRAWfmHeader();
                // Check if File is valid one
                if (!File.Exists(fileName) && !openForWriting)
                {
                    if (!CalledFromBRIVATRAFormat)
                    {
                        FWAppObj.FWHost.StatusMessage = fileName + "is not a valid WFM Format";
                        // The pause holds the calling thread for 5 s after the status message is
                        // posted and before the exception is raised.
                        Thread.Sleep(5000);
                    }
                    throw new FileNotFoundException("File Not Found", fileName);

                }
                if (openForWriting)
                {
                    //open the file for streaming.
                    OpenFileForWriting();
                    m_WfmHeader.FmtVersion = "##BRIVATRA:001##";
                    m_WfmHeader.RecordLength = 0;
                    m_WfmHeader.SampleIntervel = sampleIntervel;
                    m_WfmHeader.TriggerPosition = TriggerPosition;
                    m_WfmHeader.WfmType = wfmType;
                    // UpdateAndWriteFileHeader calls WriteHeaderInBuffer again after syncing
                    // StartTime, StopTime, RecordLength and the tick fields, so the bytes on disk
                    // come from that second call.
                    m_WfmHeader.WriteHeaderInBuffer();
                    UpdateAndWriteFileHeader();
                }
                else
                {
                    // ReadFileHeader parses whatever stream OpenFileForReading has open, which
                    // here is the main file.
                    OpenFileForReading();
                    if (!ReadFileHeader())
                    {
                        if (!CalledFromBRIVATRAFormat)
                        {
                            FWAppObj.FWHost.StatusMessage = fileName + "is not a valid BRIVATRA Format";
                            Thread.Sleep(4000);
                        }
                        throw new InvalidDataException(fileName + "is not a valid BRIVATRA File Format");
                    }
                    CloseReadFile();
                }
                if (!IsValidBRIVATRAFile)
                {
                    if (!CalledFromBRIVATRAFormat)
                    {
                        FWAppObj.FWHost.StatusMessage = fileName + "is not a valid file Format";
                        Thread.Sleep(4000);
                    }
                    throw new InvalidDataException("Invalid Data Found");
                }
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->BRIVATRAWfm()" + ee);
            }
            // CloseReadFile runs on every path, including after a caught exception, and releases
            // the shared stream.
            CloseReadFile();

        }

        /// <summary>
        /// Unlike the first constructor, this one lets its exceptions reach the caller. In write
        /// mode it only prepares the header in memory: no file is opened and nothing is written
        /// until the first WriteData or TransferQDDataToFile runs UpdateAndWriteFileHeader.
        /// CalledFromBRIVATRAFormat keeps its default of false, so the status messages and pauses
        /// always apply, and the header's SampleIntervel keeps its default.
        /// </summary>
        public BRIVATRAWfm(string fileName, bool openForWriting, BRIVATRAWfmType wfmType)
        {
            m_FileName = fileName;
            ChannelData = new List<int>();
            ChunkData = new List<double>();
            SampleRate = 1;

            bool IsValidBRIVATRAFile = true;
            UpdateHighLow = true;
            UpdateMinMax = true;
            CreateDisplayBuffer = true;

            m_WfmHeader = new BRIVATRAWfmHeader();
            // Check if File is valid one
            if (!File.Exists(fileName) && !openForWriting)
            {
                if (!CalledFromBRIVATRAFormat)
                {
                    FWAppObj.FWHost.StatusMessage = fileName + "is not a valid WFM Format";
                    Thread.Sleep(5000);
                }
                throw new FileNotFoundException("File Not Found", fileName);

            }
            if (openForWriting)
            {

                //open the file for streaming.
                m_WfmHeader.FmtVersion = "##BRIVATRA:001##";
                m_WfmHeader.RecordLength = 0;
                m_WfmHeader.TriggerPosition = TriggerPosition;
                m_WfmHeader.WfmType = wfmType;
                m_WfmHeader.WriteHeaderInBuffer();
            }
            else
            {
                OpenFileForReading();
                if (!ReadFileHeader())
                {
                    if (!CalledFromBRIVATRAFormat)
                    {
                        FWAppObj.FWHost.StatusMessage = fileName + "is not a valid BRIVATRA Format";
                        Thread.Sleep(4000);
                    }
                    throw new InvalidDataException(fileName + "is not a valid BRIVATRA File Format");
                }
                CloseReadFile();
            }
            if (!IsValidBRIVATRAFile)
            {
                if (!CalledFromBRIVATRAFormat)
                {
                    FWAppObj.FWHost.StatusMessage = fileName + "is not a valid file Format";
                    Thread.Sleep(4000);
                }
                throw new InvalidDataException("Invalid Data Found");
            }

        }
        /// <summary>
        /// Creates only the sample list and a default header. No file name is set, so m_FileName
        /// stays empty.
        /// </summary>
        public BRIVATRAWfm()
        {
            ChannelData = new List<int>();
            UpdateHighLow = true;
            UpdateMinMax = true;
            CreateDisplayBuffer = true;
            CalledFromBRIVATRAFormat = false;
            m_WfmHeader = new BRIVATRAWfmHeader();
            m_DisplayBuffInd = 0;

        }
        #endregion BRIVATRAWfmConstructors

        #region BRIVATRAWfmMethods
        /// <summary>
        /// Reads a chunk of ChunkLength samples from the start of the record.
        /// </summary>
        public override bool ReadWaveform()
        {
            return ReadWaveform(0, ChunkLength);
        }
        /// <summary>
        /// Each call reopens the file and parses the header again, so records appended by a writer
        /// since the last read are seen, and it closes the file at the end. It returns false when
        /// the file cannot be opened, or when readStartIndex is at or past RecordLengthNormalized
        /// in non-interpolating mode. Any waveform type other than AdcWaveForm or ScopeWaveForm
        /// also leaves the result false, because only those two types reach Read12BitADCDataFile.
        /// </summary>
        public override bool ReadWaveform(long readStartIndex, long readLength)
        {
            bool retVal = false;
            try
            {
                if (!OpenFileForReading())
                {
                    return false;
                }
                ReadFileHeader();
                // RoundOffRecordLength changes the header's RecordLength in memory only, for this
                // read; the value stored in the file is untouched.
                if (m_WfmHeader.RecordLength > DisplayBuffer.Length)
                    RoundOffRecordLength();

                // Converts the start tick to seconds through m_ClkTickInterval; m_StartTickIndex
                // and m_StopTickIndex keep the raw ticks for the query methods.
                m_SignalStartTime = m_WfmHeader.StartTickIndex * m_ClkTickInterval;
                m_StartTickIndex = m_WfmHeader.StartTickIndex;
                m_StopTickIndex = m_WfmHeader.StopTickIndex;

                // Both branches set the same spacing. Interpolation only changes RecordLength, to
                // the normalized count of ADC samples, which is stored words times subSampleRatio.
                if (m_InterpolateData)
                {
                    SampleRate = m_WfmHeader.ADCsampleRateInTicks * m_ClkTickInterval; //interpolate sample is in sec
                    RecordLength = m_WfmHeader.RecordLengthNormalized;
                }
                else
                {
                    SampleRate = m_WfmHeader.ADCsampleRateInTicks * m_ClkTickInterval; //is in sec
                    RecordLength = m_WfmHeader.RecordLength;

                    // This check compares readStartIndex with the normalized length;
                    // Read12BitADCDataFile checks again against the stored RecordLength.
                    if (readStartIndex >= m_WfmHeader.RecordLengthNormalized)
                    {
                        CloseReadFile();
                        return false;
                    }
                }

                // Positions the reader at the first sample word; Read12BitADCDataFile seeks again
                // to the exact start it computes.
                m_FileReader.BaseStream.Seek(m_WfmHeader.Offset, SeekOrigin.Begin);
                switch (m_WfmHeader.WfmType)
                {
                    case BRIVATRAWfmType.DigitalWaveForm:
                        {
                        }
                        break;
                    case BRIVATRAWfmType.AnalogWaveForm:
                        break;
                    case BRIVATRAWfmType.AdcWaveForm:
                    case BRIVATRAWfmType.ScopeWaveForm:
                        {
                            retVal = Read12BitADCDataFile(readStartIndex, readLength);

                        }
                        break;
                }

            }
            catch (Exception ee)
            {
                throw ee;
            }
            CloseReadFile();
            return retVal;
        }

        /// <summary>
        /// Refills DataChunkBuffer from signalIndex with as many samples as the buffer currently
        /// holds; GetSafeData calls this to load the chunk around an index it cannot find.
        /// </summary>
        public override bool ReadWaveform(long signalIndex)
        {
            return ReadWaveform(signalIndex, DataChunkBuffer.Length);
        }

        /// <summary>
        /// Builds m_QDLookup and refills QD_Data from the companion QD file. Each record is two
        /// doubles, a timestamp and a raw value, so the loop steps by 2 through RecordLength, which
        /// counts doubles. A record whose timestamp is less than 10000 above the previous one joins
        /// the current group; a gap of at least 10000 closes the group and starts a new one at that
        /// record. m_QDLookup is not cleared first, so this runs only while it is empty; a repeated
        /// group key throws and is logged.
        /// </summary>
        private bool ReadQDData()
        {
            bool retVal = false;
            int sampleCount = 0;
            int startSampleIndex = 0;
            double prevTimeStampValue = 0;
            //close the Read file if it is already opened.
            double prevTStampValueInHexTicks = 0;
            double prevQDVolt = 0;
            double prevQDVoltInOhm = 0;
            
            // The reader is closed first because OpenFileForReading reuses any open stream, so the
            // QD file would not be opened while the main file's stream is still held.
            CloseReadFile();
            try
            {
                // The QD file lies in the same folder, and its name keeps only the file name's
                // text before the first dot. For example, "run.a.gwfm" becomes "run.qd.gwfm".
                string qdFileName = Path.Combine(Path.GetDirectoryName(m_FileName), Path.GetFileName(m_FileName).Split('.')[0] + ".qd.gwfm");
                QD_Data.Clear();
                if (File.Exists(qdFileName))
                {

                    OpenFileForReading(qdFileName);
                    // This parse replaces m_WfmHeader with the QD file's header, so Offset,
                    // RecordLength, IscurrentFactor and ADCMultiplyer below are the QD file's
                    // values; the main header is restored at the end.
                    ReadFileHeader();

                    double[] prevDataBuffer = DataChunkBuffer;
                    int StartIndex = m_WfmHeader.Offset;
                    m_FileReader.BaseStream.Seek(StartIndex, SeekOrigin.Begin);
                    for (int i = 0; i < m_WfmHeader.RecordLength; i += 2)
                    {
                        double timeStamp = m_FileReader.ReadDouble();
                        // The stored value is scaled by a fixed factor and then converted either
                        // by the current formula or by ADCMultiplyer, as the QD header's
                        // IscurrentFactor selects.
                        double currentQDValue = 0.0006103515625 * m_FileReader.ReadDouble();

                        double currentData = 0.0;
                        if (m_WfmHeader.IscurrentFactor)
                        {
                            currentData = (currentQDValue * 2 - 2.5) / m_WfmHeader.ADCMultiplyer;
                        }
                        else
                        {
                            currentData = currentQDValue * m_WfmHeader.ADCMultiplyer;
                        }
                        // With timestamps 20000, 25000 and 40000, the first record starts a group
                        // keyed 20000, and the second joins it because 5000 < 10000. The third
                        // closes that group as 20000 to 25000 with 2 records at Offset, then
                        // starts a group keyed 40000 at Offset + 32.
                        if ((timeStamp - prevTimeStampValue) < 10000)
                        {
                            //add and continue
                            sampleCount++;
                        }
                        else
                        {
                            // Testing prevTimeStampValue keeps the first record from closing a
                            // group that does not exist yet; that record only starts one.
                            if (prevTimeStampValue != 0)
                            {
                                m_QDLookup.Add(prevTStampValueInHexTicks, new QDDetails(prevTStampValueInHexTicks, prevTimeStampValue, prevQDVolt, prevQDVoltInOhm, startSampleIndex, sampleCount));
                                sampleCount = 1;
                            }
                            else
                            { sampleCount++;}
                            prevTStampValueInHexTicks = timeStamp;
                            prevQDVolt = currentData;
                            // Each record is 16 bytes, so the stream position minus 16 is where
                            // the record just read began; GetQDSamples later seeks to this offset.
                            startSampleIndex = (int)m_FileReader.BaseStream.Position - 16;
                        }
                        prevQDVoltInOhm = currentData;
                        prevTimeStampValue = timeStamp;

                        // QD_Data.Add throws on a repeated timestamp. The exception is caught
                        // below and stops decoding, leaving the lookup partly built.
                        QD_Data.Add(timeStamp, currentData);
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "QD Decode :" + timeStamp.ToString() + "," + currentData.ToString());

                    }
                }
                // The last open group is added after the loop; sampleCount is 0 only when no
                // record was read, so nothing is added then.
                if (sampleCount > 0)
                {
                    m_QDLookup.Add(prevTStampValueInHexTicks, new QDDetails(prevTStampValueInHexTicks, prevTimeStampValue, prevQDVolt, prevQDVoltInOhm, startSampleIndex, sampleCount));
                }
            }

            catch (Exception ee)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->ReadQDData()" + ee);
            }
            // The main file is reopened and its header parsed again, so m_WfmHeader once more
            // describes the main record for the callers that follow.
            CloseReadFile();
            OpenFileForReading();
            ReadFileHeader();
            return retVal;
        }
        /// <summary>
        /// Reads and decodes samples starting at sampleIndex, opening and closing the file itself.
        /// The array returned holds one entry per decoded value, so its length follows the
        /// decoder's output rather than requiredSamplesCount. After an early return or a logged
        /// error, it is the zero-filled array of the requested size.
        /// </summary>
        private double[] GetSamples(long sampleIndex, long requiredSamplesCount)
        {
            double[] retVal = new double[requiredSamplesCount];
            try
            {
                if (!OpenFileForReading())
                {
                    return retVal;
                }
                ReadFileHeader();

                long StartIndex = 0;
                int requiredLength = 0;
                // The bound uses the inherited RecordLength set by the last ReadWaveform, not the
                // header just parsed.
                if (sampleIndex > RecordLength)
                {
                    //warning: this shouldnt happen..
                    return retVal;
                }
                // Each word takes 2 bytes after the header. When interpolating, the sample index
                // and count are divided by subSampleRatio to reach stored words: sample 100 with
                // ratio 4 and Offset 64 is stored word 25, at byte 25 * 2 + 64 = 114.
                if (m_InterpolateData)
                {
                    requiredLength = (int)(requiredSamplesCount / m_WfmHeader.subSampleRatio);
                    StartIndex = (sampleIndex / m_WfmHeader.subSampleRatio) * 2 + m_WfmHeader.Offset;
                }
                else
                {
                    requiredLength = (int)requiredSamplesCount;
                    StartIndex = sampleIndex * 2 + m_WfmHeader.Offset;
                }
                m_FileReader.BaseStream.Seek(StartIndex, SeekOrigin.Begin);
                List<ushort> recordData = new List<ushort>();
                for (int i = 0; i < requiredLength; i++)
                {
                    recordData.Add(m_FileReader.ReadUInt16());

                }
                retVal = Decode12BitSampleData_HsadcAvgWeightedAvg(recordData.ToArray()).ToArray();
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetSamples()" + ee);
            }
            CloseReadFile();
            return retVal;
        }
        /// <summary>
        /// Reads one QD group back from the QD file, using the offset and record count kept in its
        /// QDDetails, and converts each value exactly as ReadQDData does. It returns
        /// timestamp-to-value pairs added in file order. Like ReadQDData, it closes the current
        /// reader before opening the QD file, then reopens the main file and reparses its header so
        /// m_WfmHeader describes the main record again.
        /// </summary>
        private Dictionary<double, double> GetQDSamples(QDDetails qdDetails)
        {
            Dictionary<double, double> retVal = new Dictionary<double, double>();
            CloseReadFile();
            try
            {
                    string qdFileName = Path.Combine(Path.GetDirectoryName(m_FileName), Path.GetFileName(m_FileName).Split('.')[0] + ".qd.gwfm");
                    if (File.Exists(qdFileName))
                    {
                        OpenFileForReading(qdFileName);
                        ReadFileHeader();

                        int StartIndex = qdDetails.QDGroupFileOffset;
                        m_FileReader.BaseStream.Seek(StartIndex, SeekOrigin.Begin);
                        for (int i = 0; i < qdDetails.QDGroupSize; i++)
                        {
                            Double timeStamp = m_FileReader.ReadDouble();
                            double currentQDValue = 0.0006103515625 * m_FileReader.ReadDouble();

                            double currentData = 0.00;
                            if (m_WfmHeader.IscurrentFactor)
                            {
                                currentData = (currentQDValue * 2 - 2.5) / m_WfmHeader.ADCMultiplyer;
                            }
                            else
                            {
                                currentData = currentQDValue  * m_WfmHeader.ADCMultiplyer;
                            }
                            retVal.Add(timeStamp, currentData);
                        }
                    }
                
            }

            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetSamples()" + ee);
            }
            CloseReadFile();
            OpenFileForReading();
            ReadFileHeader();
            return retVal;
        }
        /// <summary>
        /// Loads one chunk into ChunkData and DataChunkBuffer and records its range in
        /// ChunkStartIndex and ChunkEndIndex, which GetSafeData checks before reading from the
        /// buffer. It expects the reader to be open and the header parsed, as ReadWaveform
        /// arranges. Errors are logged and reported as false.
        /// </summary>
        private bool Read12BitADCDataFile(long readStartIndex, long readLength)
        {
            try
            {
                ChunkData.Clear();
                // A new zero-filled buffer is allocated on every call; interpolation treats slots
                // that still hold 0 as empty.
                DataChunkBuffer = new double[ChunkLength];

                long StartIndex = 0;
                int requiredLength = 0;

                if (readStartIndex >= m_WfmHeader.RecordLength)
                {
                    return false;
                }
                // The length is clamped to the record: RecordLength 1000, start 900 and length 500
                // read 100 samples.
                if (m_WfmHeader.RecordLength < (readStartIndex + readLength))
                {
                    readLength = m_WfmHeader.RecordLength - readStartIndex;
                }
				if(readLength<0)
				{
					return false;
				}
                // Same index-to-byte mapping as GetSamples: 2 bytes per stored word after Offset,
                // with index and length divided by subSampleRatio when interpolating.
                if (m_InterpolateData)
                {
                    requiredLength = (int)(readLength / m_WfmHeader.subSampleRatio);
                    StartIndex = (readStartIndex / m_WfmHeader.subSampleRatio) * 2 + m_WfmHeader.Offset;
                }
                else
                {
                    requiredLength = (int)readLength;
                    StartIndex = readStartIndex * 2 + m_WfmHeader.Offset;
                }
                m_FileReader.BaseStream.Seek(StartIndex, SeekOrigin.Begin);
                List<ushort> recordData = new List<ushort>();
                // Reads requiredLength words, one per stored sample.
                for (int i = 0; i < requiredLength; i++)
                {
                    recordData.Add(m_FileReader.ReadUInt16());

                }


                ChunkData = Decode12BitSampleData_HsadcAvgWeightedAvg(recordData.ToArray());

                // Without interpolation, decoded values go into the buffer slot by slot; with it,
                // InterpolateData spreads them subSampleRatio slots apart and fills the gaps.
                if (!m_InterpolateData)
                {
                    for (int i = 0; i < ChunkData.Count; i++)
                    {
                        DataChunkBuffer[i] = ChunkData[i];
                    }
                }
                else
                {
                    InterpolateData(ChunkData);
                }
                // ChunkEndIndex uses the clamped length, so GetSafeData treats indices from
                // readStartIndex up to, but not including, readStartIndex + readLength as loaded.
                ChunkStartIndex = readStartIndex;
                ChunkEndIndex = readStartIndex + readLength;

                // The display buffer is built from the whole record only on the first read that
                // gets this far; UpdateDisplayBuffer reseeks the reader itself.
                if (CreateDisplayBuffer)
                {
                    UpdateDisplayBuffer();
                    CreateDisplayBuffer = false;
                }
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->Read12BitADCDataFile()" + ee);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Converts raw words to values. For any channel other than 40 it decodes each word on its
        /// own. For channel 40 it applies a 9-point weighted moving average whose weights rise from
        /// 0.4 to 1 and fall back, summing to 6.4. The window starts with the first nine decoded
        /// words; for each later word, the window's weighted mean is emitted before the window
        /// slides to take that word. Output k is the weighted mean of words k to k + 8, so 12 words
        /// give 3 values, and fewer than 9 words end in a caught exception and an empty list.
        /// </summary>
        private List<double> Decode12BitSampleData_HsadcAvgWeightedAvg(ushort[] rawData)
        {
            List<double> retVal = new List<double>();
            try
            {
                if (m_WfmHeader.ChannelNumber != 40)
                {
                    return Decode12BitSampleData(rawData);
                }

                //curve_9_point
                List<double> m_curveData = new List<double>() { 0.4, 0.6, 0.8,0.9,1, 0.9, 0.8, 0.6,0.4};


                double sum_of_weights = 0;
                double val = 0;
                double sum = 0;
                for (int x = 0; x < m_curveData.Count; x++)
                {
                    sum_of_weights += m_curveData[x];
                }

                //calculate 
                val = 0;
                sum = 0;
                List<double> sampleData = new List<double>();
                for (int i = 0; i < m_curveData.Count; i++)
                {
                    // With IscurrentFactor false, CableComponsation is added to the raw word
                    // before decoding; with it true, the word is decoded unchanged.
                    // Decode12BitSampleData and Decode12BitSampleData_HsadcAvg make the same
                    // choice.
                    if (m_WfmHeader.IscurrentFactor)
                    {
                        val = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[i]);
                    }
                    else
                    {
                        val = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[i] + m_WfmHeader.CableComponsation);
                    }
                    sampleData.Add(val);
                }
                for (int x = m_curveData.Count; x < rawData.Length; x++)
                {
                    if (m_WfmHeader.IscurrentFactor)
                    {
                        val = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[x]);
                    }
                    else
                    {
                        val = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[x] + m_WfmHeader.CableComponsation);
                    }
                    // The window holds the nine values before word x, so the value decoded for x
                    // first enters the average emitted for the next word.
                    double weightedAVg = 0;
                    for (int y = 0; y < m_curveData.Count; y++)
                    {
                        weightedAVg += sampleData[y] * m_curveData[y];
                    }
                    sampleData.RemoveAt(0);
                    sampleData.Add(val);
                    retVal.Add(weightedAVg / sum_of_weights);
                }
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRA WFM -> Decode12BitSampleData_HsadcAvg()" + ee);
            }
            return retVal;
        }
        /// <summary>
        /// Moving average over m_AvgPoints values, with one output per input word. The window and
        /// the running sum start with the first AVGPoints_Mod decoded words, and each step
        /// subtracts the oldest entry and adds the current word. With 8 points, outputs 0 to 7 all
        /// equal the mean of words 0 to 7, because the window rotates through the same values. From
        /// output 8 on, output i is the mean of words i - 7 to i. Fewer than 8 words end in a
        /// caught exception and an empty list.
        /// </summary>
        private List<double> Decode12BitSampleData_HsadcAvg(ushort[] rawData)
        {
            List<double> retVal = new List<double>();
            try
            {
                int AVGPoints_Mod = m_AvgPoints;
                double tempDataInVolts = 0.0;
                double avgRunningValue = 0.0;
                List<double> avgBuffer = new List<double>();
                for (int sampleIndex = 0; sampleIndex < AVGPoints_Mod; sampleIndex++)
                {
                    //need to decode the data before the calculation.
                    if (m_WfmHeader.IscurrentFactor)
                    {
                        tempDataInVolts = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[sampleIndex]);
                    }
                    else
                    {
                        tempDataInVolts = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[sampleIndex] + m_WfmHeader.CableComponsation);
                    }
                    avgBuffer.Add(tempDataInVolts);
                    avgRunningValue = avgRunningValue + tempDataInVolts;
                }
                for (int sampleIndex = 0; sampleIndex < rawData.Length; sampleIndex++)
                {

                    int asample = rawData[sampleIndex];
                    double currentData = 0.0;
                    if (m_WfmHeader.IscurrentFactor)
                    {
                        currentData = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, asample);
                    }
                    else
                    {
                        currentData = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, asample + m_WfmHeader.CableComponsation);
                    }
                    //need to decode the data before the calculation.
                    avgRunningValue = avgRunningValue - avgBuffer[0] + currentData;
                    double avgData = avgRunningValue / AVGPoints_Mod;
                    retVal.Add(avgData);
                    avgBuffer.RemoveAt(0);
                    avgBuffer.Add(currentData);
                }
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRA WFM -> Decode12BitSampleData_HsadcAvg()" + ee);
            }
            return retVal;
        }
        /// <summary>
        /// Averages only where the signal is steady. Each decoded value is compared with the one
        /// AVGPoints_Mod words ahead: a difference above thresholdInVolt emits the value as it is
        /// and empties the window. A steady value either refills an empty window from the next
        /// AVGPoints_Mod words and emits their mean, or slides the window by dropping its oldest
        /// value and adding the value ahead. The loop stops AVGPoints_Mod + 2 words before the end,
        /// so 100 words give 90 outputs. Words are decoded without CableComponsation in every case.
        /// </summary>
        private List<double> Decode12BitSampleData_HsadcAvg_WhileIDle(ushort[] rawData)
        {
            List<double> retVal = new List<double>();
            try
            {
                int AVGPoints_Mod = m_AvgPoints;
                double tempDataInVolts = 0.0;
                double avgRunningValue = 0.0;
                List<double> avgBuffer = new List<double>();


                double thresholdInVolt = (double)(m_AvgThresholdVolt) / 1000; //convert mv to volt
                for (int sampleIndex = 0; sampleIndex < rawData.Length - AVGPoints_Mod - 2; sampleIndex++)
                {

                    int currentValue = rawData[sampleIndex];
                    int nextValue = rawData[sampleIndex + AVGPoints_Mod];
                    double currentData = 0;
                    double nextSample = 0;
                    currentData = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber,currentValue);
                    nextSample = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber,nextValue);

                    if (Math.Abs(nextSample - currentData) > thresholdInVolt)
                    {
                        retVal.Add(currentData);
                        avgBuffer.Clear();
                        continue;
                    }
                    else
                    {
                        if (avgBuffer.Count <= 0)
                        {
                            avgRunningValue = 0.0;
                            for (int i = 0; i < AVGPoints_Mod; i++)
                            {
                                //need to decode the data before the calculation.
                               tempDataInVolts = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[sampleIndex + i]);
                                 
                                avgBuffer.Add(tempDataInVolts);
                                avgRunningValue = avgRunningValue + tempDataInVolts;
                            }
                            double avgData = avgRunningValue / AVGPoints_Mod;
                            retVal.Add(avgData);
                            continue;
                        }
                        avgRunningValue = avgRunningValue - avgBuffer[0] + nextSample;
                        double avgData1 = avgRunningValue / AVGPoints_Mod;
                        retVal.Add(avgData1);
                        avgBuffer.RemoveAt(0);
                        avgBuffer.Add(nextSample);
                    }

                }
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRA WFM -> Decode12BitSampleData_HsadcAvg_WhileIDle()" + ee);
            }
            return retVal;
        }
        /// <summary>
        /// Uses the same windowing as the idle decoder, but decides by level. A decoded value
        /// strictly between 0.1 V and 1 V is emitted as it is and empties the window. A value
        /// outside that band is averaged: an empty window is refilled from the next AVGPoints_Mod
        /// words, and otherwise the window slides to take the current value. The loop also stops
        /// AVGPoints_Mod + 2 words before the end.
        /// </summary>
        private List<double> Decode12BitSampleData_HsadcAvg_Btw80p20p(ushort[] rawData)
        {
            List<double> retVal = new List<double>();
            try
            {
                int AVGPoints_Mod = m_AvgPoints;
                double tempDataInVolts = 0.0;
                double avgRunningValue = 0.0;
                List<double> avgBuffer = new List<double>();


                double thresholdInVolt = (double)(m_AvgThresholdVolt) / 1000; //convert mv to volt
                double curLVlInVolts = 0.1;
                double curHlVlInVolts = 1;

                for (int sampleIndex = 0; sampleIndex < rawData.Length - AVGPoints_Mod - 2; sampleIndex++)
                {

                    int currentValue = rawData[sampleIndex];
                    double currentData = 0;
                    currentData = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, currentValue);
                    if (currentData > curLVlInVolts && currentData < curHlVlInVolts)
                    {
                        retVal.Add(currentData);
                        avgBuffer.Clear();
                        continue;
                    }
                    else
                    {
                        if (avgBuffer.Count <= 0)
                        {
                            avgRunningValue = 0.0;
                            for (int i = 0; i < AVGPoints_Mod; i++)
                            {
                                //need to decode the data before the calculation.
                                tempDataInVolts = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, rawData[sampleIndex + i]);

                                avgBuffer.Add(tempDataInVolts);
                                avgRunningValue = avgRunningValue + tempDataInVolts;
                            }
                            double avgData = avgRunningValue / AVGPoints_Mod;
                            retVal.Add(avgData);
                            continue;
                        }
                        avgRunningValue = avgRunningValue - avgBuffer[0] + currentData;
                        double avgData1 = avgRunningValue / AVGPoints_Mod;
                        retVal.Add(avgData1);
                        avgBuffer.RemoveAt(0);
                        avgBuffer.Add(currentData);
                    }
                }
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRA WFM -> Decode12BitSampleData_HsadcAvg_Btw80p20p()" + ee);
            }
            return retVal;
        }

        /// <summary>
        /// Produces one decoded value per word, with IscurrentFactor deciding whether
        /// CableComponsation is added; a failure part way through returns the values decoded so
        /// far.
        /// </summary>
        private List<double> Decode12BitSampleData(ushort[] rawData)
        {
            List<double> retVal = new List<double>();
            try
            {
                for (int i = 0; i < rawData.Length; i++)
                {
                    int currentVal = rawData[i];
                    if (m_WfmHeader.IscurrentFactor)
                    {
                        double val = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, currentVal);
                        retVal.Add(val);
                    }
                    else
                    {
                        double val = FWAppObj.FWHost.RTDataManager.Decode12BitADCValue((int)m_WfmHeader.ChannelNumber, currentVal + m_WfmHeader.CableComponsation);
                        retVal.Add(val);
                    }
                }
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->get12BitSampleData()" + ee);
            }
            return retVal;

        }
        //slow writer
        public bool WriteData(UInt16[] data, double sampleIntervel, double triggerPosition, long dataStartIndex = -1)
        {
            // Appends the words to the end of the file, then rewrites the header at byte 0 and
            // closes the file. While the file is still empty, writing starts at the header Offset
            // so the header's space is kept. Each word takes 2 bytes, and BinaryWriter stores it
            // little-endian. The closing CloseWriteFile also flushes any pending ChannelData and
            // QD_Data, which is why TransferSubSampledDataToFile clears ChannelData before calling
            // here.
            try
            {

                if (!OpenFileForWriting())
                {
                    return false;
                }
                // Writing at the stream length means the record only grows; nothing earlier in the
                // file is rewritten except the header.
                long RecordOffset = m_FileWriter.BaseStream.Length;
                if (RecordOffset == 0)
                    RecordOffset = m_WfmHeader.Offset;
                m_FileWriter.BaseStream.Seek(RecordOffset, SeekOrigin.Begin);
                //write data
                for (int i = 0; i < data.Length; i++)
                {
                    m_FileWriter.Write(data[i]);
                }

                m_FileWriter.BaseStream.Seek(0, SeekOrigin.Begin);
                UpdateAndWriteFileHeader();

                if (logData)
                {
                    // The expected size is two bytes per word plus the header: RecordLength 1000
                    // and Offset 64 give 2064 bytes.
                    long expectedFilesize = m_WfmHeader.RecordLength * 2 + m_WfmHeader.Offset;
                    long actualFilesize = m_FileWriter.BaseStream.Length;
                    string str = "BRIVATRAWfm: write steamer : ";
                    if (expectedFilesize != actualFilesize)
                        str += "False: ";
                    str +=  "RecLen = " + m_WfmHeader.RecordLength.ToString() + " FileSize = " + actualFilesize.ToString() +
                        " ExpFileSize = " + expectedFilesize.ToString();
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, str);
                }
            }
            catch (Exception se)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm : WriteData() - ", se);
            }
            CloseWriteFile();
            return false;
        }

        /// <summary>
        /// Copies the streaming state into the header and writes the serialized header at byte 0
        /// through the writer, which must already be open. StartTime is set only while it is still
        /// negative, and StopTime and RecordLength only grow. RecordLengthNormalized follows
        /// RecordLength times subSampleRatio, so 100000 stored words at ratio 4 give 400000. The
        /// tick fields are copied whenever they differ. The result is true on every path; failures
        /// are only logged.
        /// </summary>
        private bool UpdateAndWriteFileHeader()
        {
            try
            {
                // A format tag that contains "##BRIVATRA" is kept as it is; any other tag is
                // replaced by the default tag.
                if (m_WfmHeader.FmtVersion.Contains("##BRIVATRA"))
                {

                }
                else
                {
                    m_WfmHeader.FmtVersion = "##BRIVATRA:001##";
                }
                if (m_WfmHeader.StartTime < 0)
                {
                    m_WfmHeader.StartTime = m_SignalStartTime;
                }
                if (m_WfmHeader.StopTime < m_SignalStopTime)
                {
                    m_WfmHeader.StopTime = m_SignalStopTime;
                }
                if (m_WfmHeader.RecordLength < RecordLength)
                {
                    m_WfmHeader.RecordLength = RecordLength;
                    m_WfmHeader.RecordLengthNormalized = RecordLength * m_WfmHeader.subSampleRatio;
                }
                if (m_WfmHeader.ADCsampleRateInTicks != ADCSampleRateTicks)
                {
                    m_WfmHeader.ADCsampleRateInTicks = ADCSampleRateTicks;
                }
                if (m_WfmHeader.StopTickIndex != m_StopTickIndex)
                {
                    m_WfmHeader.StopTickIndex = m_StopTickIndex;
                }
                if (m_WfmHeader.StartTickIndex != m_StartTickIndex)
                {
                    m_WfmHeader.StartTickIndex = m_StartTickIndex;
                }
                m_WfmHeader.WriteHeaderInBuffer();
                m_FileWriter.Seek(0, SeekOrigin.Begin);
                m_FileWriter.Write(m_WfmHeader.m_HeaderBuffer);
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm : UpdateAndWriteFileHeader() - ", ee);
            }
            return true;

        }

        /// <summary>
        /// Reads the header's byte length from the 2-byte field at HEADER_LENGTH_POSITION, rereads
        /// that many bytes from byte 0 and hands them to ParseHeader. It parses whichever file the
        /// reader currently wraps, so calling it on the QD file replaces the main header. The
        /// result is true on every path.
        /// </summary>
        private bool ReadFileHeader()
        {

            bool retVal = true;
            //try get length first.
            m_FileReader.BaseStream.Seek(BRIVATRAWfmHeader.HEADER_LENGTH_POSITION, SeekOrigin.Begin);
            Byte[] headerLength = m_FileReader.ReadBytes(2);
            Int16 Length = BitConverter.ToInt16(headerLength, 0);
            m_FileReader.BaseStream.Seek(0, SeekOrigin.Begin);
            Byte[] headerBuffer = m_FileReader.ReadBytes(Length);

            m_WfmHeader.ParseHeader(headerBuffer);
            return retVal;
        }

        /// <summary>
        /// Moves every buffered sample into a single WriteData call. Each int is narrowed to
        /// UInt16, and DataCount and the inherited RecordLength become the total written so far.
        /// m_SignalStopTime becomes the timestamp just past the last sample: with 100000 samples,
        /// 10 ticks per sample and StartTickIndex 0 it is 1000000. ChannelData is cleared before
        /// WriteData because WriteData ends in CloseWriteFile, which would otherwise pass the same
        /// samples back here.
        /// </summary>
        private bool TransferSubSampledDataToFile()
        {
            bool retVal = true;
            //File not valid, write entire data
            List<UInt16> dataToWrite = new List<UInt16>();
            try
            {
                for (int i = 0; i < ChannelData.Count; i++)
                {
                    UInt16 asample = (UInt16)ChannelData[i];
                    dataToWrite.Add(asample);
                    DataCount++;
                }
                RecordLength = DataCount;
                m_SignalStopTime = getSampleTimestamp(RecordLength);
                ChannelData.Clear();

                WriteData(dataToWrite.ToArray(), 0, 0, -1);
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRA WFM File :" + m_FileName + " Current Record Length :" + m_WfmHeader.RecordLength + " Current Stop Time:" + m_WfmHeader.StopTime);

            }

            catch (Exception ee)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->TransferSubSampledDataToFile()" + ee);
            }
            return retVal;
        }
        /// <summary>
        /// Appends the buffered QD entries, each as a timestamp double followed by a value double,
        /// which is the layout that ReadQDData and GetQDSamples read. Writing starts at QDDataCount
        /// * 8 + Offset, and the header's RecordLength is set to the count of doubles. The file
        /// written is m_FileName, opened through OpenFileForWriting. QD_Data is cleared before
        /// CloseWriteFile runs, because CloseWriteFile calls back here whenever QD_Data still holds
        /// entries.
        /// </summary>
        private void TransferQDDataToFile()
        {
            try
            {

                if (!OpenFileForWriting())
                {
                }
                //QDData must be written as double in time and double in volt.

                //Seek the file to correct position.
                
                int RecordOffset = (int)QDDataCount * 8 + m_WfmHeader.Offset;
                m_FileWriter.BaseStream.Seek(RecordOffset, SeekOrigin.Begin);
                
                foreach (double key in QD_Data.Keys)
                {

                    m_FileWriter.Write(key);
                    m_FileWriter.Write(QD_Data[key]);
                    QDDataCount += 2;
                }
                //Write header.
                m_WfmHeader.RecordLength = QDDataCount;
                UpdateAndWriteFileHeader();
                QD_Data.Clear();
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->TransferQDDataToFile()" + ie);
            }
            CloseWriteFile();
        }
        /// <summary>
        /// Returns the live QD_Data dictionary itself, not a copy, so entries added or cleared
        /// later show through to the caller.
        /// </summary>
        private Dictionary<double, double> GetQDDataFromFile()
        {
            Dictionary<double, double> retVal = new Dictionary<double, double>();
            try
            {
                retVal = QD_Data;
            }
            catch (Exception ee)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetQDDataFromFile()" + ee);
            }
            return retVal;
        }

        /// <summary>
        /// Closes the reader and the shared stream. IsReadEn is cleared even when closing fails, so
        /// a waiting OpenFileForWriting can proceed. Closing the BinaryReader also closes the
        /// stream it wraps.
        /// </summary>
        public bool CloseReadFile()
        {
            bool retVal = true;
            try
            {

                if (m_FileReader != null)
                {
                    m_FileReader.Close();
                    m_FileReader = null;
                }
                if (m_RawFileStream != null)
                {
                    m_RawFileStream.Close();
                    m_RawFileStream = null;
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->CloseFile()" + ex);
            }
            IsReadEn = false;
            return retVal;

        }
        /// <summary>
        /// Flushes pending samples and QD entries before closing. Each Transfer call reaches
        /// CloseWriteFile again through its own write and closes the file there, so by the time the
        /// checks below run, the writer may already be null. IsWriteEn is cleared on every path so
        /// that a waiting reader can proceed.
        /// </summary>
        public bool CloseWriteFile()
        {
            bool retVal = true;
            try
            {
                if (ChannelData.Count > 0)
                    TransferSubSampledDataToFile();

                if (QD_Data.Count > 0)
                    TransferQDDataToFile();

                if (m_FileWriter != null)
                {
                    m_FileWriter.Flush();
                    m_FileWriter.Close();
                    m_FileWriter = null;
                }
                if (m_RawFileStream != null)
                {
                    m_RawFileStream.Close();
                    m_RawFileStream = null;
                }

            }
            catch (Exception ex)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->CloseWriteFile()" + ex);
            }
            IsWriteEn = false;
            return retVal;
        }

        /// <summary>
        /// Opens the given file, or the main file when fileName is empty, after waiting for
        /// IsWriteEn to clear. An existing stream or reader is reused whatever file it belongs to,
        /// so callers that switch between the main file and the QD file call CloseReadFile first.
        /// FileShare.ReadWrite lets a writer keep the file open at the same time. Failures are
        /// rethrown; otherwise the result is true.
        /// </summary>
        private bool OpenFileForReading(string fileName = "")
        {
            try
            {

                int i = 0;
                while (IsWriteEn)
                {
                    Thread.Sleep(10);
                    i++;
                    if (i > 50000)
                    {

                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "OpenFileForReading :: Write Lock Enabled !!");
                        IsWriteEn = false;
                        break;

                    }
                }

                IsFileBeingRead = true;
                string file = fileName;
                if (fileName == "")
                    file = m_FileName;
                IsReadEn = true;
                if (m_RawFileStream == null)
                {
                    m_RawFileStream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite);
                }
                if (m_FileReader == null)
                {
                    m_FileReader = new BinaryReader(m_RawFileStream);
                }
            }
            catch (Exception ex)
            {
                //file is in use.
                throw ex;
            }
            IsFileBeingRead = false;
            return true;
        }
        /// <summary>
        /// Opens m_FileName for reading and writing after waiting for IsReadEn to clear, creating
        /// the file when it is missing. FileShare.Read admits readers but not another writer. An
        /// existing stream and writer are reused. Failures are rethrown; otherwise the result is
        /// true.
        /// </summary>
        private bool OpenFileForWriting()
        {
            try
            {

                int i = 0;
                while (IsReadEn)
                {
                    Thread.Sleep(10);
                    i++;
                    if (i > 50000)
                    {

                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "OpenFileForReading :: Read Lock Enabled !!");
                        IsReadEn = false;
                        break;

                    }
                }
                IsWriteEn = true;
                if (m_RawFileStream == null)
                {
                    m_RawFileStream = new FileStream(m_FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
                }
                if (m_FileWriter == null)
                {
                    m_FileWriter = new BinaryWriter(m_RawFileStream);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Builds the min/max display buffer from the whole record in ChunkLength pieces, reading
        /// sequentially from the header Offset with the reader already open. The last piece takes
        /// the remainder: RecordLength 250000 with ChunkLength 100000 gives pieces of 100000,
        /// 100000 and 50000. When the length is an exact multiple, the last piece has size 0, so it
        /// reads nothing and only logs.
        /// </summary>
        private void UpdateDisplayBuffer()
        {
            try
            {
                // Reseeks because Read12BitADCDataFile leaves the reader at the end of its chunk.
                m_FileReader.BaseStream.Seek(m_WfmHeader.Offset, SeekOrigin.Begin);

                long recordLength = m_WfmHeader.RecordLength;
                int chunkSize = (int)ChunkLength;

                int chunkCount = (int)(recordLength / chunkSize);

                if (recordLength > chunkSize)
                {
                    for (int chunkIndex = 0; chunkIndex <= chunkCount; chunkIndex++)
                    {
                        if (chunkIndex == chunkCount)
                            chunkSize = (int)(recordLength - (chunkSize * chunkIndex));
                        FillDisplayBuffer(chunkSize, chunkIndex);
                    }
                }
                else
                {
                    FillDisplayBuffer((int)recordLength, 0);
                }

            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->ReadDoubleDataFile()" + ie);
            }
            CreateDisplayBuffer = false;
        }

        #region HelperFunctions

        /// <summary>
        /// Applies when the record is longer than DisplayBuffer. A length that is an exact multiple
        /// of the buffer length is kept; any other length becomes RecordLength -
        /// DisplayBuffer.Length + remainder. With 2300 words and a 1000-slot buffer, the remainder
        /// is 300 and the result is 1600. Only the in-memory header changes.
        /// </summary>
        private void RoundOffRecordLength()
        {
            try
            {
                long remainder = m_WfmHeader.RecordLength % DisplayBuffer.Length;
                if (remainder == 0) return;

                m_WfmHeader.RecordLength = (m_WfmHeader.RecordLength - DisplayBuffer.Length) + remainder;
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->RoundOffRecordLength()" + ie);
            }
        }

        /// <summary>
        /// Reads chunkSize words from the current reader position, decodes them and reduces them to
        /// min/max pairs. The group size is 2 * RecordLength / DisplayBuffer.Length, at least 1, so
        /// the pairs from the whole record roughly span the buffer. For example, 1000000 samples
        /// and a 2000-slot buffer give groups of 1000, and the resulting 1000 groups fill 2000
        /// slots. MinValue and MaxValue start from the first value of chunk 0 and track the whole
        /// record.
        /// </summary>
        private void FillDisplayBuffer(int chunkSize, int chunkIndex)
        {
            try
            {

                int currentChunkSize = chunkSize;
                // The read happens only while the position plus chunkSize is below the stream
                // length; otherwise nothing is added and the shortfall is logged.
                if ((m_FileReader.BaseStream.Position + currentChunkSize) < m_FileReader.BaseStream.Length)
                {
                    List<UInt16> recordData = new List<UInt16>();
                    for (int i = 0; i < currentChunkSize; i++)
                    {
                        recordData.Add(m_FileReader.ReadUInt16());
                    }
                    List<double> decodedSamples = Decode12BitSampleData_HsadcAvgWeightedAvg(recordData.ToArray());
                    if (decodedSamples.Count <= 0)
                    {
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->FillDisplayBuffer() : Insuf valid samples");
                        return;
                    }

                    int sampleInterval = Math.Max(1, (int)(2 * m_WfmHeader.RecordLength / DisplayBuffer.Length));
                    double minValLocal = 0;
                    double maxValLocal = 0;
                    if (chunkIndex == 0)
                    {
                        MinValue = decodedSamples[0]; //set min to first value in the buffer to be decoded in the first chunk
                        MaxValue = decodedSamples[0]; // set max to the first value in the buffer to be decoded in the first chunk
                    }
                    for (int i = 0; i < decodedSamples.Count; i += sampleInterval)
                    {
                        minValLocal = decodedSamples[i];
                        maxValLocal = minValLocal;
                        int localMax = i + sampleInterval;

                        if (localMax >= decodedSamples.Count)
                            localMax = decodedSamples.Count;

                        for (int j = i; j < localMax; j++)
                        {
                            minValLocal = Math.Min(minValLocal, decodedSamples[j]);
                            maxValLocal = Math.Max(maxValLocal, decodedSamples[j]);
                        }


                        MinValue = Math.Min(MinValue, minValLocal);
                        MaxValue = Math.Max(MaxValue, maxValLocal);

                        DisplayBuffer[m_DisplayBuffInd++] = minValLocal;
                        DisplayBuffer[m_DisplayBuffInd++] = maxValLocal;
                        // Ends this chunk's loop as soon as the last slot is written.
                        if (m_DisplayBuffInd == DisplayBuffer.Length)
                        {
                            break;
                        }
                        
                    }
                }
                else
                {
                    FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->FillDisplayBuffer() : Insuf file content");
                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->FillDisplayBuffer()" + ie);
            }
        }
        /// <summary>
        /// Spreads the decoded stored samples subSampleRatio slots apart in DataChunkBuffer, then
        /// fills each span between two stored samples by recursive midpoint interpolation. With
        /// ratio 4, stored values land in slots 0, 4, 8 and so on, and the span from 0 to 4 fills
        /// slot 2 first, then slots 3 and 1.
        /// </summary>
        private void InterpolateData(List<double> chunkData)
        {
            try
            {
                FillDataBufferWithSubSampleData(chunkData);
                for (int i = 0; i < ChunkLength - m_WfmHeader.subSampleRatio; i += m_WfmHeader.subSampleRatio)
                {
                    InterpolateChunkDataBuffer(i, i + m_WfmHeader.subSampleRatio);
                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->InterpolateData()" + ie);
            }
        }
        #endregion HelperFunctions

        #region Unwanted-Obsolete-Constructs

        /// <summary>
        /// Converts a sample index to an absolute tick timestamp, index * ADCsampleRateInTicks +
        /// StartTickIndex, dropping the fraction of the product. Index 250 with 40 ticks per sample
        /// and StartTickIndex 1000 gives 11000.
        /// </summary>
        public long getSampleTimestamp(long index)
        {
            long timestamp = (long)((index * m_WfmHeader.ADCsampleRateInTicks)) + m_WfmHeader.StartTickIndex;
            return timestamp;
        }
        /// <summary>
        /// Inverts getSampleTimestamp and wraps the result into a chunk by taking it modulo
        /// ChunkLength: timestamp 11000 with StartTickIndex 1000 and 40 ticks per sample is index
        /// 250, and with ChunkLength 100 it becomes slot 50. The slot is relative to a chunk that
        /// starts at a multiple of ChunkLength, not to ChunkStartIndex.
        /// </summary>
        public long getSampleIndex(long timeStampTicks)
        {
            double sampleCount = timeStampTicks - m_WfmHeader.StartTickIndex;
            long sampleIndex = (long)(sampleCount / m_WfmHeader.ADCsampleRateInTicks);
            long safeSampleIndex = sampleIndex % ChunkLength;

            return safeSampleIndex;
        }

        /// <summary>
        /// Performs the same conversion without the wrap, giving the absolute index in the record;
        /// the range queries use it and then read each sample through GetSafeData.
        /// </summary>
        public long getUnsafeSampleIndex(long timeStampTicks)
        {
            double sampleCount = (timeStampTicks - m_WfmHeader.StartTickIndex);
            long sampleIndex = (long)(sampleCount / m_WfmHeader.ADCsampleRateInTicks);

            return sampleIndex;
        }
        /// <summary>
        /// Fills the midpoint slot of a span by linear interpolation between the span's ends, then
        /// recurses into both halves until spans are one slot wide, so a span of width 2^k takes k
        /// levels. A slot is treated as empty when it holds 0; slots that hold any other value keep
        /// it.
        /// </summary>
        private void InterpolateChunkDataBuffer(int startIndex, int stopIndex)
        {
            try
            {
                if (stopIndex - startIndex > 1)
                {
                    int middleIndex = (startIndex + stopIndex) / 2;
                    if (DataChunkBuffer[middleIndex] == 0)
                    {
                        // Slot indices are passed to getSampleTimestamp as if they were sample
                        // indices; all three get the same scale and offset, so the fraction along
                        // the span is unchanged.
                        DataChunkBuffer[middleIndex] = getInterpolatedValue(getSampleTimestamp(middleIndex), getSampleTimestamp(startIndex),
                                                                             getSampleTimestamp(stopIndex), DataChunkBuffer[startIndex],
                                                                             DataChunkBuffer[stopIndex]);
                    }
                    InterpolateChunkDataBuffer(middleIndex, stopIndex);
                    InterpolateChunkDataBuffer(startIndex, middleIndex);
                }
                else
                {
                    return;
                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->InterpolateDataBuffer()" + ie);
            }
        }
        /// <summary>
        /// Interpolates linearly between two samples; when both times are equal it returns their
        /// mean instead of dividing by zero. Previous time 100 with value 1.0, next time 200 with
        /// value 3.0 and new time 150 give 1.0 + 50 * 2.0 / 100 = 2.0.
        /// </summary>
        public static double getInterpolatedValue(double newSampleTime, double previousSampleTime, double nextSampleTime, double previousSampleValue,
                                             double nextSampleValue)
        {
            if (nextSampleTime - previousSampleTime == 0)
                return (previousSampleValue + nextSampleValue) / 2;
            else
                return previousSampleValue + (((newSampleTime - previousSampleTime) * (nextSampleValue - previousSampleValue)) / (nextSampleTime - previousSampleTime));
        }
        /// <summary>
        /// Places stored sample index at slot index * subSampleRatio, wrapped by ChunkLength, by
        /// converting to a tick timestamp and back. When the tick spacing is a whole number with
        /// ratio 4, stored sample 3 lands in slot 12.
        /// </summary>
        private void FillDataBufferWithSubSampleData(List<double> subSampleData)
        {
            try
            {
                for (int index = 0; index < subSampleData.Count; index++)
                {
                    DataChunkBuffer[getSampleIndex(getSampleTimestamp((long)index * m_WfmHeader.subSampleRatio))] = subSampleData[index];
                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->FillDataBufferWithSubSampleData()" + ie);
            }
        }
        /// <summary>
        /// Places the values into DisplayBuffer the same way, displayBufferRatio slots apart, with
        /// getSampleIndex wrapping the slot by ChunkLength.
        /// </summary>
        private void FillDisplayBufferWithSubSampleData(List<double> subSampleData, int displayBufferRatio)
        {
            try
            {
                for (int index = 0; index < subSampleData.Count; index++)
                {
                    DisplayBuffer[getSampleIndex(getSampleTimestamp(index * displayBufferRatio))] = subSampleData[index];
                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->FillDataBufferWithSubSampleData()" + ie);
            }
        }
        /// <summary>
        /// When the DataChunkBuffer midpoint holds 0, writes the DisplayBuffer midpoint from the
        /// DataChunkBuffer ends, then continues through InterpolateChunkDataBuffer for both halves,
        /// so the deeper levels fill DataChunkBuffer.
        /// </summary>
        private void InterpolateDisplayBuffer(int startIndex, int stopIndex)
        {
            try
            {
                if (stopIndex - startIndex > 1)
                {
                    int middleIndex = (startIndex + stopIndex) / 2;
                    if (DataChunkBuffer[middleIndex] == 0)
                    {
                        DisplayBuffer[middleIndex] = getInterpolatedValue(getSampleTimestamp(middleIndex), getSampleTimestamp(startIndex),
                                                                             getSampleTimestamp(stopIndex), DataChunkBuffer[startIndex],
                                                                             DataChunkBuffer[stopIndex]);
                    }
                    InterpolateChunkDataBuffer(middleIndex, stopIndex);
                    InterpolateChunkDataBuffer(startIndex, middleIndex);
                }
                else
                {
                    return;
                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->InterpolateDataBuffer()" + ie);
            }
        }
        /// <summary>
        /// Copies QD values from the live QD_Data dictionary into their wrapped slots in
        /// DataChunkBuffer when their timestamps, truncated to whole ticks, lie in [startTimeStamp,
        /// stopTimeStamp).
        /// </summary>
        private void FillDataBufferWithQD(double startTimeStamp, double stopTimeStamp)
        {
            try
            {
                Dictionary<double, double> quantizationData = GetQDDataFromFile();

                foreach (double key in quantizationData.Keys)
                {
                    long movedBackTimeStamp = (long)key;
                    if (movedBackTimeStamp >= startTimeStamp && movedBackTimeStamp < stopTimeStamp)
                    {
                        DataChunkBuffer[getSampleIndex(movedBackTimeStamp)] = quantizationData[(double)movedBackTimeStamp];
                    }

                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->FillDataBufferWithQD()" + ie);
            }
        }
        #endregion Unwanted-Obsolete-Constructs

        #region StreamBaseMembers

        /// <summary>
        /// Copies the acquisition settings into the in-memory header and marks the waveform as
        /// AdcWaveForm. They reach the file only at the next UpdateAndWriteFileHeader, so calling
        /// this before the first flush puts them in the first header written. IscurrentFactor,
        /// ADCMultiplyer and ChannelNumber later decide how the stored words are decoded.
        /// </summary>
        public bool SetStreamProperties(long streamStartTimeStamp,
                                        double ADCsampleRate,
                                        int subSampleRatio,
                                        int TimeStampIncrementPerSample,
                                        short bitsPerSample,
                                        double offset, 
                                        double multiplyer, 
                                        bool IscurrentFactor,
                                        bool InterpolateSamples,
                                        int channelNumber)
        {
            bool retVal = false;
            try
            {

                m_WfmHeader.ADCsampleRate = ADCsampleRate;
                m_WfmHeader.subSampleRatio = subSampleRatio;
                m_WfmHeader.TimeStampIncrementPerSample = TimeStampIncrementPerSample;
                m_WfmHeader.BitesPerPoint = bitsPerSample;
                m_WfmHeader.ADCMultiplyer = multiplyer;
                m_WfmHeader.ADCoffetValue = offset;
                m_WfmHeader.WfmType = BRIVATRAWfmType.AdcWaveForm;
                m_WfmHeader.IscurrentFactor = IscurrentFactor;
                m_WfmHeader.ChannelNumber = (short)channelNumber;
            }
            catch (Exception se)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->SetStreamProperties()" + se);
            }
            return retVal;
        }

        //Data Streaming
        public bool AddPoints(int[] data, int length, double startTimeStamp)
        {
            // Appends the first length values of data to ChannelData and flushes through
            // TransferSubSampledDataToFile whenever the buffer reaches m_iChDataLimit. Starting
            // from an empty buffer, a call with 250000 values writes two 100000-sample blocks and
            // leaves 50000 pending. m_sampleIndex is advanced by length before the loop. Returns
            // false only when ChannelData is null or an exception is logged.
            bool retVal = false;
            try
            {
                if (ChannelData != null)
                {

                    m_sampleIndex += length;
                    for (int i = 0; i < length; i++)
                    {
                        ChannelData.Add(data[i]);
                        if (ChannelData.Count >= m_iChDataLimit)
                        {
                            TransferSubSampledDataToFile();
                        }

                    }
                    retVal = true;
                }
                else
                    retVal = false;
            }
            catch (Exception ex)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->AddPoints()" + ex);
            }
            return retVal;

        }
        //Add Single data point
        public bool AddPoints(int data, double startTimeStamp = -1)
        {
            // Adds one sample and flushes at m_iChDataLimit like the array overload. The first
            // call that passes a non-negative startTimeStamp fixes m_SignalStartTime; the default
            // of -1 keeps it negative, so a later call can still set it.
            bool retVal = false;
            try
            {
                if (ChannelData != null)
                {
                    if (m_SignalStartTime < 0)
                    {
                        m_SignalStartTime = startTimeStamp;
                    }

                    ChannelData.Add(data);
                    m_sampleIndex++;
                    if (ChannelData.Count >= m_iChDataLimit)
                    {
                        TransferSubSampledDataToFile();
                    }
                    retVal = true;
                }
                else
                    retVal = false;
            }
            catch (Exception ex)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->AddPoints()" + ex);
            }
            return retVal;
        }

        //QD Data.
        public bool AddQuantizationData(double timeStamp, int data)
        {
            // Buffers one QD value under its timestamp; a timestamp that is already buffered is
            // rejected with false, and the earlier value is kept. Reaching m_iQDDataLimit entries
            // writes them out through TransferQDDataToFile, which empties the buffer, so the
            // duplicate check covers only entries not yet flushed.
            bool retVal = false;
            try
            {
                if (QD_Data != null)
                {
                    if (!QD_Data.ContainsKey(timeStamp))
                    {

                        QD_Data.Add(timeStamp, data);
                        if (QD_Data.Count >= m_iQDDataLimit)
                        {
                            TransferQDDataToFile();
                        }
                        retVal = true;
                    }
                    else
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->AddQuantizationData()" + ex);
            }
            return retVal;

        }
        #endregion StreamBaseMembers


        /// <summary>
        /// Returns the value at a tick timestamp, or -1 when none is found or an error is logged.
        /// It loads the QD groups when none are loaded yet, then scans them in enumeration order: a
        /// group whose first timestamp is above the request ends the scan. For a group whose range
        /// covers the request, the group is read back and the request is matched or interpolated
        /// between neighbouring QD records. Without a QD match, it falls back to the main record. A
        /// computed value of exactly -1 is also treated as no match.
        /// </summary>
        public double GetValueAtTime(long timestamp)
        {
            
            double retVal = -1;
            try
            {
                if( m_QDLookup.Count == 0 )
                    ReadQDData();
                foreach (double key in m_QDLookup.Keys)
                {
                    if (timestamp >= key)
                    {
                            if (timestamp <= m_QDLookup[key].QDGroupStopTime)
                            {
                                
                            Dictionary<double, double> samples = GetQDSamples(m_QDLookup[key]);
                                
                                double sampleKeyX = -1;
                            foreach (double sampleKey in samples.Keys)
                            {
                                    // Picks the first record at or after the request whose
                                    // predecessor lies before it. An exact match returns that
                                    // record's value; otherwise the value is interpolated between
                                    // the two records.
                                    if( timestamp > sampleKeyX && timestamp <= sampleKey )
                                    {
                                        if (timestamp == sampleKey)
                                            retVal = samples[sampleKey];
                                        else
                                        {
                                            retVal = getInterpolatedValue(timestamp, sampleKeyX, sampleKey, samples[sampleKeyX], samples[sampleKey]);
                                        }
                                        return retVal;
                                    }
                                    else if (timestamp < sampleKeyX)
                                        break;
                                    sampleKeyX = sampleKey;
                            }
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if(retVal == -1)
                    {
                        long sampleIndex = getUnsafeSampleIndex(timestamp);
                        // The index is rounded down to a multiple of subSampleRatio: with ratio 4,
                        // index 10 becomes 8. The value is then interpolated between the
                        // timestamps of samples 8 and 12, using the two values that GetSamples
                        // returns from 8.
                        long sampleIndexToUse = sampleIndex - (sampleIndex % (long)m_WfmHeader.subSampleRatio);
                        double[] sampleData = GetSamples(sampleIndexToUse, 2);
                        retVal = getInterpolatedValue(timestamp, getSampleTimestamp(sampleIndexToUse), getSampleTimestamp(sampleIndexToUse + m_WfmHeader.subSampleRatio),
                                        sampleData[0], sampleData[1]);
                    }
                
            }
            catch (Exception ie)
            {
                retVal = -1;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetValueAtTime()" + ie);
            }
            return retVal;

        }
        /// <summary>
        /// Scans the samples between two tick timestamps, stop exclusive, and returns the timestamp
        /// of the first one at or above sampleValue for a positive movement, or at or below it
        /// otherwise; -1 means none was found. Negative limits default to the record's start and
        /// stop ticks, and values of exactly -1 are skipped. Searching upward for 0.5 over values
        /// 0.2, 0.5 and 0.9 returns the timestamp of the second sample.
        /// </summary>
        public double GetTimeStampForValue(long startTime, long stopTime, double sampleValue, bool isPositiveMovement)
        {
            double retVal = -1;
            try
            {
                if (stopTime < 0)
                    stopTime = m_StopTickIndex;
                if (startTime < 0)
                    startTime = m_StartTickIndex;

                long startIndex = getUnsafeSampleIndex(startTime);
                long stopIndex = getUnsafeSampleIndex(stopTime);
                
                for (long index = startIndex; index < stopIndex; index++)
                {
                    double val = GetSafeData(index);
                    if (val != -1) //if something wrong
                    {
                        if (isPositiveMovement)
                        {
                            if (sampleValue <= val)
                                return getSampleTimestamp(index);
                        }
                        else
                        {
                            if (sampleValue >= val)
                                return getSampleTimestamp(index);
                        }
                    }
                }
            }
            catch (Exception ie)
            {
                retVal = -1;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetTimeStampForValue()" + ie);
            }
            return retVal;
        }
        /// <summary>
        /// Returns the value at an absolute sample index. When the index lies outside
        /// [ChunkStartIndex, ChunkEndIndex), it loads the chunk that starts at the index and calls
        /// itself again. Inside the chunk, an index on a multiple of subSampleRatio is read
        /// directly, and any other index is interpolated between the surrounding multiples: with
        /// ratio 4 and ChunkStartIndex 0, index 10 lies halfway between slots 8 and 12. When the
        /// reload fails, the exception is logged and 0 is returned.
        /// </summary>
        public double GetSafeData(long index)
        {
            try
            {
                if (index >= ChunkStartIndex && index < ChunkEndIndex)
                {
                    if ((index % m_WfmHeader.subSampleRatio) != 0)
                    {
                        long prevSampleIndex = index - (index % m_WfmHeader.subSampleRatio);
                        long nextSampleIndex = index + (m_WfmHeader.subSampleRatio - (index % m_WfmHeader.subSampleRatio));
                        long prevSample = 0;
                        //The new sample is between previous and next sample indices.
                        long nextSample = 0;
                        prevSample = prevSampleIndex - ChunkStartIndex;
                        nextSample = nextSampleIndex - ChunkStartIndex;
						// A chunk loaded from an index that is not a multiple of subSampleRatio
						// starts after that index's lower multiple, so the lower neighbour would
						// fall before the buffer; slot 0 is used instead.
						if ( prevSample < 0 )
        					prevSample = 0;

                        return getInterpolatedValue(index, prevSampleIndex, nextSampleIndex, DataChunkBuffer[prevSample], DataChunkBuffer[nextSample]);
                    }
                    else
                    {
                        // Aligned indexes map to buffer slot index-ChunkStartIndex, the same slots
                        // used above. For example, with ChunkStartIndex 0, index 12 maps to slot 12.
                        return DataChunkBuffer[index - ChunkStartIndex];
                    }

                }
                else
                {
                    if (ReadWaveform(index))
                    {
                        return GetSafeData(index);
                    }
                    else
                        throw new IndexOutOfRangeException("Record Length = " + m_RecordLength + " , index =" + index);
                }
            }
            catch (Exception ie)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetSafeData()" + ie);
            }
            return 0;
        }

        /// <summary>
        /// Scans the samples from the start tick to the stop tick, stop exclusive, through
        /// GetSafeData, which may reload chunks along the way, and reports their smallest and
        /// largest values.
        /// </summary>
        public bool GetMinMaxValues(long startTime, long stopTime, out double minValue, out double maxValue)
        {
            bool retVal = false;
            try
            {
                minValue = double.MaxValue;
                maxValue = double.MinValue;
                // This uses getUnsafeSampleIndex, like the other range queries. An empty range
                // leaves minValue at double.MaxValue and maxValue at double.MinValue.
                long startIndex = getUnsafeSampleIndex(startTime);
                long stopIndex = getUnsafeSampleIndex(stopTime);
                for (long index = startIndex; index < stopIndex; index++)
                {
                    double val = GetSafeData(index);
                    minValue = Math.Min(minValue, val);
                    maxValue = Math.Max(maxValue, val);
                }
                retVal = true;
            }
            catch (Exception ie)
            {
                minValue = 0;
                maxValue = 0;
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetMinMaxValues()" + ie);
            }
            return retVal;
        }

        /// <summary>
        /// Averages the samples between two tick timestamps, stop exclusive, reading each one
        /// through GetSafeData. The division is in double, so an empty range gives 0 / 0, which is
        /// NaN, and the method still returns true.
        /// </summary>
        public bool GetAverageValue(long startTime, long stopTime, out double avgValue)
        {
            bool retVal = false;
            try
            {
                avgValue = 0;
                long startIndex = getUnsafeSampleIndex(startTime);
                long stopIndex = getUnsafeSampleIndex(stopTime);
                for (long index = startIndex; index < stopIndex; index++)
                {

                    avgValue += GetSafeData(index);

                }
                avgValue = avgValue / (stopIndex - startIndex);
                retVal =  true;
            }
            catch (Exception ie)
            {
                avgValue = 0;
                retVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetAverageValues()" + ie);

            }
            return retVal;
        }

        /// <summary>
        /// Collects the timestamp and value of each sample strictly between minVlt and maxVlt over
        /// the tick range, stop exclusive, sorted by timestamp. It reads the main record through
        /// GetSafeData rather than the QD file. Any error, including a repeated timestamp, makes it
        /// return null.
        /// </summary>
        public SortedDictionary<double, double> GetQDDataBetween(long startTime, long stopTime, double minVlt, double maxVlt)
        {
            double prevLongedGate = -1;
            double prevDataVlt = -1;
            SortedDictionary<double, double> retVal = new SortedDictionary<double, double>();
            try
            {

                long startIndex = getUnsafeSampleIndex(startTime);
                long stopIndex = getUnsafeSampleIndex(stopTime);
                for (long index = startIndex; index < stopIndex; index++)
                {
                    double val = GetSafeData(index);
                    if (val > minVlt && val < maxVlt)
                    {
                        retVal.Add(getSampleTimestamp(index), val);
                    }
                }
            }
            catch (Exception ie)
            {
                retVal = null;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.STATUS, "BRIVATRAWfm->GetQDDataBetween()" + ie);
            }
            return retVal;
        }
        #endregion BRIVATRAWfmMethods
    }
}
