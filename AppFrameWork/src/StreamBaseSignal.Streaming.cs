using System;

namespace AppFrameWork
{
    /// <summary>
    /// The part of StreamBaseSignal that BaseSignal.cs holds for the non-streaming signal (the Read
    /// methods, GetUnsafeData, FindPreviousEdge), and the in-memory streaming members of
    /// IStreamSignal. BRIVATRAWfm overrides the Read methods and brings its own file-backed
    /// streaming members.
    /// </summary>
    public partial class StreamBaseSignal
    {
        private long m_StreamStartTimeStamp;

        public virtual bool ReadWaveform(long signalIndex)
        {
            throw new NotSupportedException();
        }

        public virtual bool ReadWaveform(long chunkIndex, long chunkLength)
        {
            throw new NotSupportedException();
        }

        public virtual bool ReadWaveform()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Backward edge search is not supported by this class.
        /// </summary>
        public bool FindPreviousEdge(long startIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The sample at an absolute index of the loaded chunk, without reloading.
        /// </summary>
        public double GetUnsafeData(long index)
        {
            return m_DataChunkBuffer[index - m_ChunkStartIndex];
        }

        public bool SetStreamProperties(long streamStartTimeStamp, double ADCsampleRate, Int32 subSampleRatio, int TimeStampIncrementPerSample, short bitsPerSample, double offset, double multiplyer,
            bool IscurrentFactor, bool InterpolateSamples, int channelNumber)
        {
            m_StreamStartTimeStamp = streamStartTimeStamp;
            m_SampleRate = ADCsampleRate > 0 ? 1.0 / ADCsampleRate : m_SampleRate;
            return true;
        }

        public bool InitializeStreamer()
        {
            return Initialize(m_CreateDisplayBuffer, m_UpdateMinMax) && ResetStream();
        }

        public bool ResetStream()
        {
            m_RecordLength = 0;
            m_ChunkStartIndex = 0;
            m_ChunkEndIndex = 0;
            m_SignalIndex = 0;
            return true;
        }

        public bool AddPoints(int[] data, int length, double startTimeStamp)
        {
            for (int i = 0; i < length; i++)
            {
                if (!AddPoints(data[i], startTimeStamp))
                    return false;
            }
            return true;
        }

        public bool AddPoints(int data, double startTimeStamp)
        {
            if (m_ChunkEndIndex - m_ChunkStartIndex >= m_DataChunkBuffer.Length)
                return false;
            m_DataChunkBuffer[m_ChunkEndIndex - m_ChunkStartIndex] = data;
            m_ChunkEndIndex++;
            m_RecordLength++;
            return true;
        }

        public bool AddQuantizationData(double timeStamp, int data)
        {
            return AddPoints(data, timeStamp);
        }

        /// <summary>
        /// The sample at a time in seconds from the start of the record.
        /// </summary>
        public double GetValueAtTime(double timestamp)
        {
            return GetSafeData((long)Math.Round(timestamp / m_SampleRate));
        }

        /// <summary>
        /// Time (s) of the first crossing of sampleValue between startTime and stopTime, rising
        /// when isPositiveMovement is set, falling otherwise; -1 when there is none.
        /// </summary>
        public double GetTimeStampForValue(double startTime, double stopTime, double sampleValue, bool isPositiveMovement)
        {
            long start = (long)Math.Round(startTime / m_SampleRate);
            long stop = Math.Min((long)Math.Round(stopTime / m_SampleRate), m_RecordLength - 1);
            for (long i = Math.Max(start, 0); i < stop; i++)
            {
                double present = GetSafeData(i);
                double next = GetSafeData(i + 1);
                if (isPositiveMovement ? (present < sampleValue && next >= sampleValue) : (present > sampleValue && next <= sampleValue))
                    return (i + 1) * m_SampleRate;
            }
            return -1;
        }
    }
}
