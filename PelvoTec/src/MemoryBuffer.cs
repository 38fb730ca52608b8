using System;
using System.Collections.Generic;

namespace PelvoTec
{
    /// <summary>
    /// Decimated copy of a stream in memory. Samples are kept as min/max pairs; each pair stands
    /// for SampleMultiplier raw samples. When the buffer reaches its size, neighbouring pairs are
    /// merged and SampleMultiplier doubles, so the buffer always covers the whole stream.
    /// Times are 10 ns ticks.
    /// </summary>
    [Serializable]
    public class MemoryBuffer
    {
        const double CLOCK_TICK_TIME = 0.00000001;

        readonly List<short> m_Data;
        readonly int m_Size;
        long m_SampleCount = 0;

        short m_GroupMin;
        short m_GroupMax;
        int m_GroupMinIndex;
        int m_GroupMaxIndex;
        int m_GroupCount = 0;

        public long StartTime = 0;
        public long EndTime = 0;
        /// <summary>Ticks between two raw samples.</summary>
        public long SampleIntervel = 1;
        /// <summary>Raw samples per stored min/max pair.</summary>
        public int SampleMultiplier = 2;
        public short YAxisMax = 0;
        public short YAxisMin = 0;

        public MemoryBuffer(int size)
        {
            m_Size = size < 4 ? 4 : size;
            m_Data = new List<short>(m_Size);
        }

        /// <summary>Ticks covered by one stored value (half a pair).</summary>
        double TicksPerPoint
        {
            get { return (SampleMultiplier / 2.0) * SampleIntervel; }
        }

        public bool AddData(List<short> newData, long sampleInterval)
        {
            lock (m_Data)
            {
                if (sampleInterval > 0)
                    SampleIntervel = sampleInterval;
                for (int i = 0; i < newData.Count; i++)
                {
                    short value = newData[i];
                    if (m_SampleCount == 0 && i == 0)
                    {
                        YAxisMax = value;
                        YAxisMin = value;
                    }
                    if (value > YAxisMax) YAxisMax = value;
                    if (value < YAxisMin) YAxisMin = value;

                    if (m_GroupCount == 0)
                    {
                        m_GroupMin = value; m_GroupMax = value;
                        m_GroupMinIndex = 0; m_GroupMaxIndex = 0;
                    }
                    else
                    {
                        if (value < m_GroupMin) { m_GroupMin = value; m_GroupMinIndex = m_GroupCount; }
                        if (value > m_GroupMax) { m_GroupMax = value; m_GroupMaxIndex = m_GroupCount; }
                    }
                    m_GroupCount++;
                    if (m_GroupCount >= SampleMultiplier)
                    {
                        AddPair();
                        if (m_Data.Count >= m_Size)
                            Compress();
                    }
                }
                m_SampleCount += newData.Count;
                EndTime = StartTime + m_SampleCount * SampleIntervel;
            }
            return true;
        }

        void AddPair()
        {
            if (m_GroupMinIndex <= m_GroupMaxIndex)
            {
                m_Data.Add(m_GroupMin);
                m_Data.Add(m_GroupMax);
            }
            else
            {
                m_Data.Add(m_GroupMax);
                m_Data.Add(m_GroupMin);
            }
            m_GroupCount = 0;
        }

        /// <summary>
        /// Merges every two stored pairs into one; a pair left over starts the next group.
        /// </summary>
        void Compress()
        {
            List<short> merged = new List<short>(m_Size);
            int fullPairs = (m_Data.Count / 4) * 4;
            for (int i = 0; i < fullPairs; i += 4)
            {
                int iMin = i, iMax = i;
                for (int k = i + 1; k < i + 4; k++)
                {
                    if (m_Data[k] < m_Data[iMin]) iMin = k;
                    if (m_Data[k] > m_Data[iMax]) iMax = k;
                }
                merged.Add(iMin <= iMax ? m_Data[iMin] : m_Data[iMax]);
                merged.Add(iMin <= iMax ? m_Data[iMax] : m_Data[iMin]);
            }
            int oldMultiplier = SampleMultiplier;
            List<short> rest = m_Data.GetRange(fullPairs, m_Data.Count - fullPairs);
            m_Data.Clear();
            m_Data.AddRange(merged);
            SampleMultiplier *= 2;
            if (rest.Count == 2)
            {
                m_GroupMin = Math.Min(rest[0], rest[1]);
                m_GroupMax = Math.Max(rest[0], rest[1]);
                m_GroupMinIndex = rest[0] <= rest[1] ? 0 : 1;
                m_GroupMaxIndex = rest[0] <= rest[1] ? 1 : 0;
                m_GroupCount = oldMultiplier;
            }
        }

        /// <summary>
        /// Returns the stored values between the two times (seconds), decimated to numberOfPoints.
        /// intervalPadding (ticks) moves the start past a point the caller already has. Once the
        /// buffer has been merged, a window holding fewer values than asked for returns an empty
        /// chunk, so the caller takes a finer buffer.
        /// </summary>
        public ShortDisplayChunk GetDisplaySeries(double startTime, double endTime, int numberOfPoints, long intervalPadding)
        {
            ShortDisplayChunk chunk = new ShortDisplayChunk();
            if (numberOfPoints <= 0)
                return chunk;
            lock (m_Data)
            {
                long startL = (long)(startTime / CLOCK_TICK_TIME) + intervalPadding;
                long endL = (long)(endTime / CLOCK_TICK_TIME);
                double ticksPerPoint = TicksPerPoint;
                int i0 = (int)Math.Max(0, Math.Floor((startL - StartTime) / ticksPerPoint));
                int i1 = (int)Math.Min(m_Data.Count, Math.Ceiling((endL - StartTime) / ticksPerPoint) + 1);
                int available = i1 - i0;
                if (available <= 0)
                    return chunk;
                if (available < numberOfPoints && SampleMultiplier > 2)
                    return chunk;
                chunk.DisplayDataChunk = ShortDisplayChunk.Decimate(m_Data, i0, available, numberOfPoints);
                chunk.StartLongTime = StartTime + (long)(i0 * ticksPerPoint);
                chunk.EndLongTime = StartTime + (long)(i1 * ticksPerPoint);
            }
            return chunk;
        }

        /// <summary>
        /// Returns everything the buffer holds.
        /// </summary>
        public ShortDisplayChunk GetDisplayPoints()
        {
            ShortDisplayChunk chunk = new ShortDisplayChunk();
            lock (m_Data)
            {
                chunk.DisplayDataChunk = new List<short>(m_Data);
                chunk.StartLongTime = StartTime;
                chunk.EndLongTime = StartTime + (long)(m_Data.Count * TicksPerPoint);
            }
            return chunk;
        }
    }
}
