/*
 * Holds one sampled signal that is read in fixed-size chunks, and offers hysteresis-based edge
 * finding and a histogram estimate of its two logic levels. Initialize allocates the chunk buffer,
 * the display buffer and the histogram arrays and resets the statistics to NaN, so it must run
 * before any scan; the constructor calls it. Scans read m_DataChunkBuffer by chunk offset and turn
 * offsets into absolute sample positions with ChunkStartIndex. They call ReadWaveform or
 * ReadNextChunk when they pass the loaded range. Edge searches take an Edge reference with its
 * hysteresis band, or the stored m_Edge set by SetEdgeReference, and report crossings as
 * fractional sample indices interpolated between neighbouring samples.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AppFrameWork
{
    public partial class StreamBaseSignal : IStreamSignal
    {
        /// <summary>
        /// Total number of samples in the record. Scans that run to the end of the data use it as
        /// the exclusive upper bound on absolute indices, and Initialize resets it to zero.
        /// </summary>
        private long m_RecordLength;
        private double m_SampleRate;
        private String m_Name;      // Name of the data source
        private double m_TriggerPosition;
        /// <summary>
        /// Number of samples in m_DataChunkBuffer that the scan loops treat as valid. Every edge
        /// scan throws InvalidDataException when it is 1 or less, because interpolation needs two
        /// samples.
        /// </summary>
        private long m_ChunkLength;
        private long m_SignalIndex;
        /// <summary>
        /// Absolute index of the sample at offset 0 of the chunk buffer; adding it to a buffer
        /// offset gives the position reported for an edge.
        /// </summary>
        private long m_ChunkStartIndex;
        /// <summary>
        /// Exclusive absolute end of the loaded chunk: GetSafeData serves index i from the buffer
        /// only when ChunkStartIndex &lt;= i &lt; ChunkEndIndex.
        /// </summary>
        private long m_ChunkEndIndex;
        /// <summary>
        /// Samples of the currently loaded chunk. Initialize allocates it with CHUNK_LENGTH
        /// entries, and several scans keep a local reference to this array.
        /// </summary>
        private double[] m_DataChunkBuffer;

        // the following variable are used to buffer a display buffer if required.
        private double[] m_DisplayBuffer;
        private bool m_CreateDisplayBuffer;
        // variables for calculating the statistics
        private bool m_UpdateMinMax;
        /// <summary>
        /// Set together with m_UpdateMinMax from the calculateStatistics argument of Initialize.
        /// </summary>
        private bool m_UpdateHighLow;
        /// <summary>
        /// Signal extremes. CalculateVHighVLow builds its histogram between these two, so they must
        /// hold real values before it runs; Initialize sets both to NaN.
        /// </summary>
        private double m_MinValue;
        private double m_MaxValue;
        /// <summary>
        /// Estimated upper and lower logic levels. CalculateVHighVLow writes each as the lower edge
        /// of the chosen histogram bin, and they stay NaN until then.
        /// </summary>
        private double m_HighValue;
        private double m_LowValue;

        /// <summary>
        /// Raw per-bin sample counts of the current chunk, cleared at the start of each
        /// CalculateVHighVLow call.
        /// </summary>
        private long[] m_HistogramData;
        /// <summary>
        /// Smoothed counts derived from m_HistogramData; the level search works only on these
        /// values.
        /// </summary>
        private long[] m_AvgHistogramData;
        /// <summary>
        /// Bin count for both histograms, so level resolution is (MaxValue - MinValue) / 256.
        /// </summary>
        private const int NUMBER_OF_HISTOGRAM_BINS = 256;

        /// <summary>
        /// Sizes Initialize uses when it allocates the two buffers; CHUNK_LENGTH also becomes the
        /// initial ChunkLength.
        /// </summary>
        private int CHUNK_LENGTH = 1000000;      // 1 million points
        private int DISPLAY_BUFFER_LENGTH = 100000; //100,000 points

        private List<Legends> m_Legents;

        private Units m_UnitAxisX;
        private Units m_UnitAxisY;
        /// <summary>
        /// Edge reference used only by the FindNextEdge overload that takes a double index.
        /// Initialize installs one of type NO_EDGE, and SetEdgeReference replaces it.
        /// </summary>
        private Edge m_Edge;

        /// <summary>
        /// Null after the constructor alone; the parameterless Initialize sets it to "No Name".
        /// </summary>
        public string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
            }
        }

        public long RecordLength
        {
            get
            {
                return m_RecordLength;
            }
            set
            {
                m_RecordLength = value;
            }
        }

        public double SampleRate
        {
            get
            {
                return m_SampleRate;
            }
            set
            {
                m_SampleRate = value;
            }
        }

        public double TriggerPosition
        {
            get
            {
                return m_TriggerPosition;
            }
            set
            {
                m_TriggerPosition = value;
            }
        }

        public long ChunkLength
        {
            get
            {
                return m_ChunkLength;
            }
            set
            {
                m_ChunkLength = value;
            }
        }

        public long SignalIndex
        {
            get
            {
                return m_SignalIndex;
            }
            set
            {
                m_SignalIndex = value;
            }
        }

        public long ChunkStartIndex
        {
            get
            {
                return m_ChunkStartIndex;
            }
            set
            {
                m_ChunkStartIndex = value;
            }
        }

        public long ChunkEndIndex
        {
            get
            {
                return m_ChunkEndIndex;
            }
            set
            {
                m_ChunkEndIndex = value;
            }
        }

        /// <summary>
        /// Replacing the array through this setter leaves ChunkLength, ChunkStartIndex and
        /// ChunkEndIndex unchanged, and the scans still use those as its bounds.
        /// </summary>
        public double[] DataChunkBuffer
        {
            get
            {
                return m_DataChunkBuffer;
            }
            set
            {
                m_DataChunkBuffer = value;
            }
        }

        public double[] DisplayBuffer
        {
            get
            {
                return m_DisplayBuffer;
            }

            set
            {
                m_DisplayBuffer = value;
            }
        }

        public bool CreateDisplayBuffer
        {
            get
            {
                return m_CreateDisplayBuffer;
            }
            set
            {
                m_CreateDisplayBuffer = value;
            }
        }

        public bool UpdateMinMax
        {
            get
            {
                return m_UpdateMinMax;
            }
            set
            {
                m_UpdateMinMax = value;
            }
        }

        public bool UpdateHighLow
        {
            get
            {
                return m_UpdateHighLow;
            }
            set
            {
                m_UpdateHighLow = value;
            }
        }

        /// <summary>
        /// Setting MinValue and MaxValue is how CalculateVHighVLow gets its histogram range.
        /// </summary>
        public double MinValue
        {
            get
            {
                return m_MinValue;
            }
            set
            {
                m_MinValue = value;
            }
        }

        public double MaxValue
        {
            get
            {
                return m_MaxValue;
            }
            set
            {
                m_MaxValue = value;
            }
        }

        public double HighValue
        {
            get
            {
                return m_HighValue;
            }
            set
            {
                m_HighValue = value;
            }
        }

        public double LowValue
        {
            get
            {
                return m_LowValue;
            }
            set
            {
                m_LowValue = value;
            }
        }

        /// <summary>
        /// Allocates the buffers and turns on the display-buffer and statistics flags through
        /// Initialize(true, true). Unlike the parameterless Initialize, it leaves Name null.
        /// </summary>
        public StreamBaseSignal()
        {
            Initialize(true, true);
        }

        /// <summary>
        /// The base version loads nothing and returns true. The scan loops call it when they reach
        /// the buffer end: they stop on false and otherwise continue from buffer offset 0.
        /// </summary>
        public virtual bool ReadNextChunk()
        {
            return true;
        }

        /// <summary>
        /// Returns the sample at absolute position index. When the index lies outside
        /// [ChunkStartIndex, ChunkEndIndex), it calls ReadWaveform(index) and, on success, repeats
        /// the lookup, so it returns only once the loaded range covers index. A failed read raises
        /// IndexOutOfRangeException naming the record length and the index. Example: with
        /// ChunkStartIndex 2,000,000 and ChunkEndIndex 3,000,000, index 2,000,010 is buffer element
        /// 10.
        /// </summary>
        public double GetSafeData(long index)
        {
            if (index >= m_ChunkStartIndex && index < m_ChunkEndIndex)
				return m_DataChunkBuffer[index - m_ChunkStartIndex];          
            else
            {
                if (ReadWaveform(index))
                    return GetSafeData(index);
                else
                    throw new System.IndexOutOfRangeException("Record Length = " + m_RecordLength.ToString() + " , index =" + (index).ToString());
            }
        }

        /// <summary>
        /// Gives the signal its placeholder name, then resets everything through Initialize(true,
        /// true); it always returns true.
        /// </summary>
        public bool Initialize()
        {
            m_Name = "No Name"; // This is not applicable for base signal
            Initialize(true, true);
            return true;
        }

        public List<Legends> LegendList
        {
            get
            {
                return m_Legents;
            }
            set
            {
                m_Legents = value;
            }
        }

        public Units Unit_AxisY
        {
            get
            {
                return m_UnitAxisY;
            }
            set
            {
                m_UnitAxisY = value;
            }
        }

        public Units Unit_AxisX
        {
            get
            {
                return m_UnitAxisX;
            }
            set
            {
                m_UnitAxisX = value;
            }
        }

        /* creaing display buffer and min/max */
        public bool Initialize(bool displayBufferReq, bool calculateStatistics)
        {
            // Every call allocates new chunk, display and histogram arrays. References taken
            // earlier to DataChunkBuffer or DisplayBuffer keep pointing at the old arrays.
            LegendList = new List<Legends>();
            m_UnitAxisX = Units.SECONDS; // Time is the default unit for X-Axis
            m_UnitAxisY = Units.VOLTS; // Volts is the default unit for Y-Axis

            // The chunk buffer holds CHUNK_LENGTH samples (1,000,000 doubles, about 8 MB), and the
            // display buffer holds DISPLAY_BUFFER_LENGTH.
            m_DataChunkBuffer = new Double[CHUNK_LENGTH];
            m_DisplayBuffer = new Double[DISPLAY_BUFFER_LENGTH];

            m_HistogramData = new long[NUMBER_OF_HISTOGRAM_BINS];
            m_AvgHistogramData = new long[NUMBER_OF_HISTOGRAM_BINS];
            for (int loop = 0; loop < NUMBER_OF_HISTOGRAM_BINS; loop++)
                m_HistogramData[loop] = 0;

            // Record length returns to zero, while ChunkStartIndex and ChunkEndIndex are left as
            // they were.
            m_RecordLength = 0;
            m_CreateDisplayBuffer = displayBufferReq;
            m_UpdateHighLow = calculateStatistics;
            m_UpdateMinMax = calculateStatistics;

            m_SignalIndex = 0;
            // ChunkLength is set to the full buffer size before any samples are read, so the scans
            // treat the whole zero-filled buffer as data unless something sets ChunkLength.
            m_ChunkLength = CHUNK_LENGTH;

            // NaN marks the statistics as not yet computed; MinValue and MaxValue must be replaced
            // before CalculateVHighVLow is useful.
            m_MinValue = System.Double.NaN;
            m_MaxValue = System.Double.NaN;
            m_HighValue = System.Double.NaN;
            m_LowValue = System.Double.NaN;

            // The default edge reference has type NO_EDGE, so the double-index FindNextEdge cannot
            // report an edge until SetEdgeReference installs one of type RISING, FALLING or BOTH.
            m_Edge = new Edge(2.0, 1.0, EdgeType.NO_EDGE);

            return true;
        }

        #region Statistics Calculation
        /// <summary>
        /// Estimates the low and high logic levels of a two-level signal from a histogram of the
        /// ChunkLength samples in the chunk buffer and writes them to LowValue and HighValue. It
        /// bins the samples between MinValue and MaxValue, smooths the counts and takes the tallest
        /// smoothed bin as one level. It then looks for a second peak above or below that bin. When
        /// neither side has one, it takes the tallest bin in each half of the range. It returns
        /// true in every case.
        /// </summary>
        public bool CalculateVHighVLow()
        {
            try
            {
                // Bin width. Example: MinValue 0 and MaxValue 5.12 give 0.02 per bin, so a sample
                // of 3.3 falls in bin 165. A sample equal to MaxValue maps to bin 256 and, like
                // values outside the range, is not counted.
                double range = (m_MaxValue - m_MinValue) / NUMBER_OF_HISTOGRAM_BINS;
                double[] dataRef = m_DataChunkBuffer;
                Array.Clear(m_HistogramData, 0, NUMBER_OF_HISTOGRAM_BINS);
                for (long loop = 0; loop < m_ChunkLength; loop++)
                {
                    int index = (int)((dataRef[loop] - m_MinValue) / range);
                    if (index >= 0 && index < NUMBER_OF_HISTOGRAM_BINS)
                    {
                        m_HistogramData[index]++;
                        m_AvgHistogramData[index] = 0;
                    }
                }

                // Smoothing: each bin adds up to nine following bins with weights 0.5, 0.45 and so
                // on down to 0.1, and the sum is divided by 2.75. Near the top the window is cut
                // before bin 255, so fewer neighbours contribute. Example: bin 10 holding 20
                // counts, bin 11 holding 10 and the rest 0 gives (20 + 10 * 0.5) / 2.75 = 9 after
                // truncation.
                for (int loop = 0; loop < NUMBER_OF_HISTOGRAM_BINS; loop++)
                {
                    int startIndex = loop + 10;
                    if (startIndex >= NUMBER_OF_HISTOGRAM_BINS)
                        startIndex = 255;

                    double multiplyer = 0.5;
                    double sumAtIndex = m_HistogramData[loop];
                    for (int index = (loop + 1); index < startIndex; index++, multiplyer -= 0.05)
                    {
                            sumAtIndex += m_HistogramData[index] * multiplyer;
                    }

                    m_AvgHistogramData[loop] = (long)(sumAtIndex / 2.75);
                }

                // The tallest smoothed bin is the main peak. Ties keep the lowest index, and an
                // all-zero histogram leaves maxIndex at 0.
                int maxValue = 0, maxIndex = 0;
                for (int loop = 0; loop < NUMBER_OF_HISTOGRAM_BINS; loop++)
                {
                    if (m_AvgHistogramData[loop] > maxValue)
                    {
                        maxValue = (int)m_AvgHistogramData[loop];
                        maxIndex = loop;
                    }
                }

                // Walk upward from the main peak to the first bin below a tenth of its height
                // (integer division), where the peak has died away. That bin starts the search for
                // a second peak above it.
                int firstSubstantialRise = 0;
                int firstSubstantialFall = 0;

                for (int loop = maxIndex; loop < NUMBER_OF_HISTOGRAM_BINS; loop++)
                {
                    if (m_AvgHistogramData[loop] < maxValue / 10)
                    {
                        firstSubstantialRise = loop;
                        break;
                    }
                }

                // Both second-peak searches accept only bins taller than a tenth of the main peak.
                // An index left at 0 means no such peak was found on that side.
                double nextMaxRiseValue = 0;
                int nextMaxRiseIndex = 0;
                double nextMaxFallValue = 0;
                int nextMaxFallIndex = 0;
                nextMaxRiseValue = maxValue / 10;

                // Tallest qualifying bin above the quiet bin, that is, beyond the main peak on the
                // high side.
                for (int loop = firstSubstantialRise + 1; loop < NUMBER_OF_HISTOGRAM_BINS; loop++)
                {
                    if (m_AvgHistogramData[loop] > nextMaxRiseValue)
                    {
                        nextMaxRiseValue = m_AvgHistogramData[loop];
                        nextMaxRiseIndex = loop;
                    }
                }

                //'Look for falling Edge
                for (int loop = maxIndex; loop >= 0; loop--)
                {
                    if (m_AvgHistogramData[loop] < maxValue / 10)
                    {
                        firstSubstantialFall = loop;
                        break;
                    }
                }

                // Same search mirrored below the main peak. The downward scan from maxIndex found
                // the first quiet bin, and this loop takes the tallest qualifying bin from there
                // down to bin 0.
                nextMaxFallValue = maxValue / 10;
                for (int loop = firstSubstantialFall; loop >= 0; loop--)
                {
                    if (m_AvgHistogramData[loop] > nextMaxFallValue)
                    {
                        nextMaxFallValue = m_AvgHistogramData[loop];
                        nextMaxFallIndex = loop;
                    }
                }

                // No second peak on either side, so the tallest smoothed bin in the lower half
                // (bins 0 to 127) becomes the low level and the tallest in the upper half (128 to
                // 255) the high level.
                if (nextMaxFallIndex == 0 && nextMaxRiseIndex == 0)
                {
                    int firstMaxValue = int.MinValue, secondMaxValue = int.MinValue;
                    int firstMaxIndex = 0, secondMaxIndex = 0;
                    for (int loop = 0; loop < (NUMBER_OF_HISTOGRAM_BINS / 2); loop++)
                    {
                        if (firstMaxValue < m_AvgHistogramData[loop])
                        {
                            firstMaxValue = (int)m_AvgHistogramData[loop];
                            firstMaxIndex = loop;
                        }
                    }

                    for (int loop = (NUMBER_OF_HISTOGRAM_BINS / 2); loop < NUMBER_OF_HISTOGRAM_BINS; loop++)
                    {
                        if (secondMaxValue < m_AvgHistogramData[loop])
                        {
                            secondMaxValue = (int)m_AvgHistogramData[loop];
                            secondMaxIndex = loop;
                        }
                    }

                    // Each level is the lower edge of its bin: bin index times bin width, plus
                    // MinValue.
                    m_LowValue = (firstMaxIndex * range) + m_MinValue;
                    m_HighValue = (secondMaxIndex * range) + m_MinValue;
                }
                else
                {
                    // Choose the second peak nearer to the main peak. If it lies above, the main
                    // peak is the low level; if it lies below, the main peak is the high level.
                    // Example: main peak 40, peak above at 200 and below at 10: 160 is not less
                    // than 30, so High comes from bin 40 and Low from bin 10.
                    if (nextMaxFallIndex == 0 || (nextMaxRiseIndex != 0 && (nextMaxRiseIndex - maxIndex) < (maxIndex - nextMaxFallIndex)))
                    {
                        m_HighValue = (nextMaxRiseIndex * range) + m_MinValue;
                        m_LowValue = (maxIndex * range) + m_MinValue;
                    }
                    else
                    {
                        m_HighValue = (maxIndex * range) + m_MinValue;
                        m_LowValue = (nextMaxFallIndex * range) + m_MinValue;
                    }

                }
            }
            catch (System.Exception)
            {
            }
            return true;
        }

        #endregion

        #region Edge Detection

        /// <summary>
        /// Adds up to reqNumberOfEdges edges from the loaded chunk to edgeCrossing, starting at
        /// offset 1. It reports the count through edgeLength and the direction of the first
        /// confirmed transition through firstEdge. Band tests here use the mean of each sample and
        /// the one before it. It returns false for a NO_EDGE reference or when no edge was added.
        /// </summary>
        public bool FindEdgeCrossings(int reqNumberOfEdges, long startIndex, EdgeType prevEdge, Edge edgeRef, ref EdgeType firstEdge, List<EdgeData> edgeCrossing, ref int edgeLength)
        {
            bool findResult = true;
            bool acceptEdge = false;
            int edgeFound = 0;
            if (edgeRef.Type == EdgeType.NO_EDGE)
                return false;

            double lowRef, highRef, Reference;
            EdgeType presentEdgeType;
            double satisfiedPercent = 0;
            long index;
            double[] dataRef = DataChunkBuffer;
            try
            {
                // Two samples are needed for the first interpolation, so a chunk of one sample or
                // none is rejected.
                if (ChunkLength <= 1)
                    throw new System.IO.InvalidDataException();

                // Hysteresis band: a crossing of Reference counts only after the signal goes
                // beyond Reference + Hysterisis when rising, or below Reference - Hysterisis when
                // falling.
                Reference = edgeRef.Reference;
                highRef = edgeRef.Reference + edgeRef.Hysterisis;
                lowRef = edgeRef.Reference - edgeRef.Hysterisis;

                firstEdge = EdgeType.NO_EDGE;
                // presentEdgeType is the direction the detector waits for: RISING after the signal
                // was seen below the band, FALLING after it was above, and NO_EDGE until the first
                // band exit.
                presentEdgeType = EdgeType.NO_EDGE;
                double edgeValue = 0;
                double avgValue = 0;

                // The loop stops at the end of the chunk or once reqNumberOfEdges edges have been
                // added.
                for (index = 1; index < ChunkLength && reqNumberOfEdges > edgeFound; index++)
                {
                    avgValue = (dataRef[index] + dataRef[index - 1]) / 2;
                    // Waiting for a rise and the sample has reached Reference. The first such
                    // sample fixes the tentative crossing position, and the edge is confirmed once
                    // the averaged value clears the upper band edge.
                    if (presentEdgeType == EdgeType.RISING && dataRef[index] >= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.RISING)
                            {
                                // Linear interpolation between the previous and current samples.
                                // Example: Reference 1.0, previous sample 0.6, current 1.4 at
                                // offset 10 with ChunkStartIndex 1000 give 0.5, so the edge sits
                                // at 1000 + 10 + 0.5 - 1 = 1009.5.
                                satisfiedPercent = (Reference - dataRef[index - 1]) / (dataRef[index] - dataRef[index - 1]);
                                edgeValue = ChunkStartIndex + index + satisfiedPercent - 1;
                            }
                            acceptEdge = true;
                        }
                        // Confirmation flips the detector to wait for the opposite edge. With a
                        // RISING-only reference, falling transitions still flip the state but are
                        // not added.
                        if (avgValue >= highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.RISING && acceptEdge))
                            {
                                edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.RISING));
                                edgeFound++;
                            }
                            acceptEdge = false;
                            // firstEdge records the first confirmed transition, whether or not its
                            // direction passed the type filter.
                            if (firstEdge == EdgeType.NO_EDGE)
                            {
                                firstEdge = EdgeType.RISING;
                            }
                        }
                    }
                    else if (presentEdgeType == EdgeType.FALLING && dataRef[index] <= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.FALLING)
                            {
                                satisfiedPercent = (Reference - dataRef[index - 1]) / (dataRef[index] - dataRef[index - 1]);
                                edgeValue = ChunkStartIndex + index + satisfiedPercent - 1;
                            }
                            acceptEdge = true;
                        }
                        // Mirror of the rising case: a fall is confirmed when the averaged value
                        // reaches the lower band edge.
                        if (avgValue <= lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.FALLING && acceptEdge))
                            {
                                edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.FALLING));
                                edgeFound++;
                            }
                            acceptEdge = false;
                            if (firstEdge == EdgeType.NO_EDGE)
                            {
                                firstEdge = EdgeType.FALLING;
                            }
                        }
                    }
                    else
                    {
                        // With no crossing pending, leaving the band below arms a rising search
                        // and leaving it above arms a falling search; either way any tentative
                        // crossing is discarded.
                        if (avgValue < lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            acceptEdge = false;
                        }
                        else if (avgValue > highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            acceptEdge = false;
                        }
                    }
                    if (index == ChunkLength)
                    {
                        if (!ReadNextChunk())
                            break;
                        index = -1;
                    }
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            // edgeLength receives only the edges added by this call, not the total size of the
            // list.
            edgeLength = edgeFound;
            if (edgeFound == 0)
                findResult = false;

            return findResult;
        }

        /// <summary>
        /// Adds up to reqNumberOfEdges edges to edgeCrossing and can continue an earlier search.
        /// When the list already holds edges, it resumes at the last edge's position with the
        /// detector back in that edge's state. Unlike the first overload, band tests use the raw
        /// sample. It reads further chunks through ReadNextChunk at the buffer end and reports the
        /// number added through numberOfEdgesFound.
        /// </summary>
        public bool FindEdgeCrossings(int reqNumberOfEdges, Edge edgeRef, ref List<EdgeData> edgeCrossing, ref int numberOfEdgesFound)
        {
            bool findResult = true;
            bool acceptEdge = false;
            int edgesCollected = 0;
            if (edgeRef.Type == EdgeType.NO_EDGE)
                return false;

            double lowRef, highRef, Reference;
            EdgeType presentEdgeType;
            double satisfiedPercent = 0;
            long index;
            double[] dataRef = DataChunkBuffer;

            int loopDebug = 0;
            try
            {
                if (ChunkLength <= 1)
                    throw new System.IO.InvalidDataException();

                Reference = edgeRef.Reference;
                highRef = edgeRef.Reference + edgeRef.Hysterisis;
                lowRef = edgeRef.Reference - edgeRef.Hysterisis;
                presentEdgeType = EdgeType.NO_EDGE;

                double edgeValue = 0;
                double avgValue = 0;
                double prevSample = 0;
                long chunkStartPosition = 0;
                bool addEdge = true;
                // An empty list starts the scan at offset 1 with no state.
                if (edgeCrossing.Count == 0)
                    chunkStartPosition = 1;
                else
                {
                    // The resume point is the sample at or just after the last edge. The detector
                    // goes back into that edge's waiting state with acceptEdge set, so the same
                    // edge is walked again without recomputing its position. addEdge stays false
                    // so that edge is not added twice, and the next confirmed edge is added
                    // normally.
                    chunkStartPosition = (long)Math.Ceiling(edgeCrossing[edgeCrossing.Count - 1].EdgeValue);
                    presentEdgeType = edgeCrossing[edgeCrossing.Count - 1].Type;
                    acceptEdge = true;
                    // A last edge at or before position 0 gives no usable resume point. The scan
                    // restarts from offset 1 in the NO_EDGE state, and the first edge it finds is
                    // added.
                    if (chunkStartPosition <= 0)
                    {
                        chunkStartPosition = 1;
                        presentEdgeType = EdgeType.NO_EDGE;
                    }
                    else
                    {
                        // A resume point outside the loaded chunk triggers ReadWaveform for that
                        // position, and the scan then starts at buffer offset 0. Otherwise the
                        // absolute position becomes a buffer offset.
                        if (chunkStartPosition < m_ChunkStartIndex || chunkStartPosition >= m_ChunkEndIndex)
                        {
                            ReadWaveform(chunkStartPosition);
                            chunkStartPosition = 0;
                        }
                        else
                            chunkStartPosition = chunkStartPosition - m_ChunkStartIndex;

                        if (chunkStartPosition < 0)
                            chunkStartPosition = 0;

                        addEdge = false;
                    }
                }

                // prevSample holds the sample before the current one and survives chunk reads, so
                // a crossing at offset 0 of a new chunk is interpolated from the final sample of
                // the previous chunk.
                prevSample = dataRef[chunkStartPosition];
                for (index = chunkStartPosition; index < ChunkLength && reqNumberOfEdges > edgesCollected; index++)
                {
                    // Here the band tests use the current sample itself rather than a two-sample
                    // mean.
                    avgValue = dataRef[index];
                    if (presentEdgeType == EdgeType.RISING && dataRef[index] >= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.RISING)
                            {
                                satisfiedPercent = (Reference - prevSample) / (dataRef[index] - prevSample);
                                edgeValue = ChunkStartIndex + index + satisfiedPercent - 1;
                            }
                            acceptEdge = true;
                        }
                        if (avgValue >= highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.RISING && acceptEdge))
                            {
                                if (addEdge)
                                {
                                    edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.RISING));
                                    edgesCollected++;
                                }
                                addEdge = true;
                            }
                            acceptEdge = false;
                        }

                        if (avgValue <= lowRef)
                        {
                            acceptEdge = false;
                        }
                    }
                    else if (presentEdgeType == EdgeType.FALLING && dataRef[index] <= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.FALLING)
                            {
                                satisfiedPercent = (Reference - prevSample) / (dataRef[index] - prevSample);
                                edgeValue = ChunkStartIndex + index + satisfiedPercent - 1;
                            }
                            acceptEdge = true;
                        }
                        if (avgValue <= lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.FALLING && acceptEdge))
                            {
                                if (addEdge)
                                {
                                    edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.FALLING));
                                    edgesCollected++;
                                }
                                addEdge = true;
                            }
                            acceptEdge = false;
                        }

                        if (avgValue >= highRef)
                        {
                            acceptEdge = false;
                        }
                    }
                    else
                    {
                        if (avgValue < lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            acceptEdge = false;
                        }
                        else if (avgValue > highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            acceptEdge = false;
                        }
                    }
                    // next chunk
                    prevSample = dataRef[index];
                    loopDebug++;
                    // At the last buffer offset the next chunk is requested. Index is set to -1 so
                    // the loop increment continues at offset 0, and a false return ends the scan.
                    if (index == (ChunkLength - 1))
                    {
                        if (!ReadNextChunk())
                            break;
                        index = -1;
                    }
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            // Counts only edges added in this call; the re-walked last edge of a resumed scan is
            // never counted.
            numberOfEdgesFound = edgesCollected;
            if (edgesCollected == 0)
                findResult = false;

            return findResult;
        }

        /// <summary>
        /// Adds every edge between absolute positions lStIndex (inclusive) and lSpIndex (exclusive)
        /// to edgeCrossing, with no count limit. Samples come through GetSafeData, which loads
        /// chunks as needed, so indices stay absolute and positions need no ChunkStartIndex offset.
        /// It returns false if nothing was added, and the number added is not reported.
        /// </summary>
        public bool FindEdgeCrossings(long lStIndex, long lSpIndex, Edge edgeRef, ref List<EdgeData> edgeCrossing)
        {
            bool findResult = true;
            bool acceptEdge = false;
            int edgesFound = 0;
            if (edgeRef.Type == EdgeType.NO_EDGE)
                return false;

            double lowRef, highRef, Reference;
            EdgeType presentEdgeType;
            double satisfiedPercent = 0;
            long index;

            try
            {
                // The chunk-size check applies here too, even though samples come through
                // GetSafeData.
                if (ChunkLength <= 1)
                    throw new System.IO.InvalidDataException();

                Reference = edgeRef.Reference;
                highRef = edgeRef.Reference + edgeRef.Hysterisis;
                lowRef = edgeRef.Reference - edgeRef.Hysterisis;
                presentEdgeType = EdgeType.NO_EDGE;
                double edgeValue = 0;

                long startIndex = lStIndex;
                // oldValue starts as the first sample, so the first iteration compares that sample
                // with itself while the detector is still in the NO_EDGE state.
                double oldValue = GetSafeData(startIndex);
                double newValue;
                for (index = startIndex; index < lSpIndex; index++)
                {
                    newValue = GetSafeData(index);
                    if (presentEdgeType == EdgeType.RISING && newValue >= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.RISING)
                            {
                                // Example: Reference 1.0 with 0.8 at index 499 and 1.2 at index
                                // 500 gives 0.5, so the edge is at 500 + 0.5 - 1 = 499.5.
                                satisfiedPercent = (Reference - oldValue) / (newValue - oldValue);
                                edgeValue = index + (satisfiedPercent) - 1;
                            }
                            acceptEdge = true;
                        }
                        if (newValue >= highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.RISING && acceptEdge))
                            {
                                edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.RISING));
                                edgesFound++;
                            }
                            acceptEdge = false;
                        }

                        if (newValue <= lowRef)
                        {
                            acceptEdge = false;
                        }
                    }
                    else if (presentEdgeType == EdgeType.FALLING && newValue <= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.FALLING)
                            {
                                satisfiedPercent = (Reference - oldValue) / (newValue - oldValue);
                                edgeValue = index + (satisfiedPercent) - 1;
                            }

                            acceptEdge = true;
                        }
                        if (newValue <= lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.FALLING && acceptEdge))
                            {
                                edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.FALLING));
                                edgesFound++;
                            }
                            acceptEdge = false;
                        }
                        if (newValue >= highRef)
                        {
                            acceptEdge = false;
                        }
                    }
                    else
                    {
                        if (newValue < lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            acceptEdge = false;
                        }
                        else if (newValue > highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            acceptEdge = false;
                        }
                    }

                    oldValue = newValue;
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            if (edgesFound == 0)
                findResult = false;

            return findResult;
        }

        /// <summary>
        /// Scans from absolute position lStIndex toward RecordLength and adds every edge. It stops
        /// early once more than dMaxIdleTime samples have passed since the last edge recorded in
        /// this call. The idle stop applies only while edgeCrossing holds at least one entry, so an
        /// empty list waits for the first edge however long that takes. Entries already in the list
        /// before the call make the limit count from lStIndex.
        /// </summary>
        public bool FindEdgeCrossings(long lStIndex, Edge edgeRef, ref List<EdgeData> edgeCrossing, long dMaxIdleTime)
        {
            bool findResult = true;
            bool acceptEdge = false;
            int edgesFound = 0;
            if (edgeRef.Type == EdgeType.NO_EDGE)
                return false;

            double lowRef, highRef, Reference;
            EdgeType presentEdgeType;
            double satisfiedPercent = 0;
            long index;

            try
            {
                if (ChunkLength <= 1)
                    throw new System.IO.InvalidDataException();

                Reference = edgeRef.Reference;
                highRef = edgeRef.Reference + edgeRef.Hysterisis;
                lowRef = edgeRef.Reference - edgeRef.Hysterisis;
                presentEdgeType = EdgeType.NO_EDGE;
                double edgeValue = 0;

                long startIndex = lStIndex;
                long lastFoundIndex = startIndex;
                long idleTime = 0;
                double oldValue = GetSafeData(startIndex);
                double newValue;
                for (index = startIndex; index < m_RecordLength; index++)
                {
                    newValue = GetSafeData(index);
                    if (presentEdgeType == EdgeType.RISING && newValue >= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.RISING)
                            {
                                satisfiedPercent = (Reference - oldValue) / (newValue - oldValue);
                                edgeValue = index + (satisfiedPercent) - 1;
                            }
                            acceptEdge = true;
                        }
                        if (newValue >= highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.RISING && acceptEdge))
                            {
                                edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.RISING));
                                edgesFound++;
                                // Idle time is measured from the truncated edge position.
                                lastFoundIndex = (long)edgeValue;
                            }
                            acceptEdge = false;
                        }

                        if (newValue <= lowRef)
                        {
                            acceptEdge = false;
                        }
                    }
                    else if (presentEdgeType == EdgeType.FALLING && newValue <= Reference)
                    {
                        if (!acceptEdge)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.FALLING)
                            {
                                satisfiedPercent = (Reference - oldValue) / (newValue - oldValue);
                                edgeValue = index + (satisfiedPercent) - 1;
                            }

                            acceptEdge = true;
                        }
                        if (newValue <= lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            if (edgeRef.Type == EdgeType.BOTH || (edgeRef.Type == EdgeType.FALLING && acceptEdge))
                            {
                                edgeCrossing.Add(new EdgeData(edgeValue, EdgeType.FALLING));
                                edgesFound++;
                                lastFoundIndex = (long)edgeValue;
                            }
                            acceptEdge = false;
                        }
                        if (newValue >= highRef)
                        {
                            acceptEdge = false;
                        }
                    }
                    else
                    {
                        if (newValue < lowRef)
                        {
                            presentEdgeType = EdgeType.RISING;
                            acceptEdge = false;
                        }
                        else if (newValue > highRef)
                        {
                            presentEdgeType = EdgeType.FALLING;
                            acceptEdge = false;
                        }
                    }

                    oldValue = newValue;
                    // Example: dMaxIdleTime 500 and a last edge at 12000.4 give lastFoundIndex
                    // 12000, so the scan stops after processing index 12501.
                    idleTime = index - lastFoundIndex;
                    if ((idleTime > dMaxIdleTime) && (edgeCrossing.Count > 0))
                        break;
                }
            }
            catch (System.Exception e)
            {
                throw e;
            }
            if (edgesFound == 0)
                findResult = false;

            return findResult;
        }

        public bool FindNextEdge(long startIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            bool findResult = true;
            double Reference = edgeRef.Reference;
            double lowRef = edgeRef.Reference - edgeRef.Hysterisis;
            double highRef = edgeRef.Hysterisis + edgeRef.Reference;
            long sIndex = startIndex - ChunkStartIndex;

            return findResult;
        }

        /// <summary>
        /// Finds the first edge after absolute position startIndex and before endIndex, where -1 or
        /// any value past RecordLength means the record end, and reports its interpolated position
        /// and direction. It first infers which edge comes next from where the signal sits relative
        /// to the hysteresis band. It then scans forward for the first crossing of Reference in
        /// that direction, reading further chunks as needed. It returns false for a NO_EDGE
        /// reference, a start beyond RecordLength, a failed read, or no crossing.
        /// </summary>
        public bool FindNextEdge(long startIndex, long endIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            bool findResult = false;
            if (edgeRef.Type == EdgeType.NO_EDGE)
                return false;

            double lowRef, highRef, Reference;
            {
                Reference = edgeRef.Reference;
                highRef = edgeRef.Reference + edgeRef.Hysterisis;
                lowRef = edgeRef.Reference - edgeRef.Hysterisis;
                EdgeType actualEdge = EdgeType.NO_EDGE;
                double satisfiedPercent = 0;
                long index;
                double[] dataRef = DataChunkBuffer;

                try
                {
                    /// setting the data for the display
                    if (startIndex < ChunkStartIndex || startIndex >= ChunkEndIndex)
                    {
                        if (startIndex > RecordLength)
                            return false;
                        else
                        {
                            // The read asks for a buffer-length window starting a tenth of a
                            // buffer before startIndex, clamped at 0, which leaves room for the
                            // backward state search. Example: with a 1,000,000-sample buffer and
                            // startIndex 5,000,000, the read starts at 4,900,000.
                            long pos = startIndex - (long)(dataRef.Length * 0.1);
                            if (pos < 0)
                                pos = 0;
                            if (!ReadWaveform(pos, dataRef.Length))
                                return false;
                            // A read may put the chunk in a new array (BRIVATRAWfm does).
                            dataRef = DataChunkBuffer;
                        }
                    }

                    if (endIndex > m_RecordLength || endIndex == -1)
                        endIndex = m_RecordLength;
                    // deal with the fists case
                    long sIndex = startIndex - ChunkStartIndex;
                    // sIndex and eIndex are buffer offsets. eIndex may lie past the loaded chunk,
                    // which the loop handles by reading on.
                    long eIndex = endIndex - ChunkStartIndex;

                    // actualEdge is the last transition the signal made: a start sample below the
                    // band means it last fell, and one above means it last rose.
                    if (dataRef[sIndex] < lowRef)
                        actualEdge = EdgeType.FALLING;
                    else if (dataRef[sIndex] > highRef)
                        actualEdge = EdgeType.RISING;
                    else
                    {
                        // Inside the band, search backward for the most recent band exit, which
                        // fixes the last transition. This happens only when more than 20 samples
                        // precede the start, and offset 0 itself is not examined.
                        if (sIndex > 20)
                        {
                            for (long loop = sIndex; loop > 0; loop--)
                            {
                                if (dataRef[loop] < lowRef)
                                {
                                    actualEdge = EdgeType.FALLING;
                                    break;
                                }
                                else if (dataRef[loop] > highRef)
                                {
                                    actualEdge = EdgeType.RISING;
                                    break;
                                }
                            }
                        }
                        // Failing that, look ahead. The first exit below the band means a fall is
                        // coming, so the last transition is taken as RISING, and the reverse for
                        // an exit above.
                        if (actualEdge == EdgeType.NO_EDGE)
                        {
                            for (long loop = sIndex; loop < eIndex; loop++)
                            {
                                if (dataRef[loop] < lowRef)
                                {
                                    actualEdge = EdgeType.RISING;
                                    break;
                                }
                                else if (dataRef[loop] > highRef)
                                {
                                    actualEdge = EdgeType.FALLING;
                                    break;
                                }
                            }

                        }
                    }

                    EdgeType presentEdgeType;
                    // The detector waits for the edge opposite the last transition; if no
                    // transition was found at all, it waits for a falling edge.
                    if (actualEdge == EdgeType.FALLING)
                        presentEdgeType = EdgeType.RISING;
                    else
                        presentEdgeType = EdgeType.FALLING;

                    // The previous sample is kept across chunk reads, so an edge at offset 0 of a
                    // chunk is interpolated from the last sample before it.
                    double prevSample = (sIndex > 0) ? dataRef[sIndex - 1] : dataRef[sIndex];
                    for (index = sIndex; index < eIndex; index++)
                    {
                        // Past the buffer end: read the next chunk and rebase eIndex on the new
                        // ChunkStartIndex before continuing at offset 0.
                        if (index >= ChunkLength)
                        {
                            if (!ReadNextChunk())
                                return false;
                            eIndex = endIndex - ChunkStartIndex;
                            index = 0;
                        }

                        if (presentEdgeType == EdgeType.RISING && dataRef[index] >= Reference)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.RISING)
                            {
                                // Equal neighbouring samples would divide by zero, so the fraction
                                // becomes 1.0 and the edge lands on the current sample. Example:
                                // ChunkStartIndex 0, index 42, prevSample 0.5, sample 1.5 and
                                // Reference 1.0 give 0.5 and an edge at 41.5.
                                satisfiedPercent = (dataRef[index] != prevSample) ? (Reference - prevSample) / (dataRef[index] - prevSample) : 1.0;
                                edgeCrossing = ChunkStartIndex + index + satisfiedPercent - 1;
                            }
                            edgeType = EdgeType.RISING;
                            findResult = true;
                            break;
                        }
                        else if (presentEdgeType == EdgeType.FALLING && dataRef[index] <= Reference)
                        {
                            if (edgeRef.Type == EdgeType.BOTH || edgeRef.Type == EdgeType.FALLING)
                            {
                                satisfiedPercent = (dataRef[index] != prevSample) ? (Reference - prevSample) / (dataRef[index] - prevSample) : 1.0;
                                edgeCrossing = ChunkStartIndex + index + satisfiedPercent - 1;
                            }
                            edgeType = EdgeType.FALLING;
                            findResult = true;
                            break;
                        }

                        // A band exit re-arms the detector for the following edge when no crossing
                        // was taken on this sample.
                        if (dataRef[index] < lowRef)
                            presentEdgeType = EdgeType.RISING;
                        else if (dataRef[index] > highRef)
                            presentEdgeType = EdgeType.FALLING;

                        prevSample = dataRef[index];
                        if (index == ChunkLength)
                        {
                            if (!ReadNextChunk())
                                break;
                            index = -1;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    throw e;
                }
            }
            return findResult;
        }

        public bool FindPreviousEdge(long startIndex, long endIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            return false;
        }

        /// <summary>
        /// Stores the edge reference used by FindNextEdge(double, EdgeType, ref double); the
        /// overloads that take an Edge argument use their own. It always returns true.
        /// </summary>
        public bool SetEdgeReference(Edge objEdge)
        {
            m_Edge = objEdge;
            return true;
        }

        /// <summary>
        /// Finds the next edge after absolute position signalIndex using the stored m_Edge.
        /// presentEdgeType names the edge the caller is on. The scan first waits for the signal to
        /// clear the band on that side: above HighRef after RISING, below LowRef otherwise. It then
        /// looks for the opposite crossing of Reference and writes its interpolated position to
        /// nextEdgeIndex. It returns the direction found, or NO_EDGE at the record end, on a failed
        /// read, or when no crossing passes the type filter.
        /// </summary>
        public EdgeType FindNextEdge(double signalIndex, EdgeType presentEdgeType, ref double nextEdgeIndex)
        {
            EdgeType foundEdge = EdgeType.NO_EDGE;
            // The scan starts one sample after the truncated signalIndex. Example: signalIndex
            // 500.3 with ChunkStartIndex 0 starts at offset 501. If that offset lies outside the
            // chunk, the position is read and the offset recomputed.
            long startPosition = (long)signalIndex - m_ChunkStartIndex + 1;
            if (startPosition < 0 || startPosition > m_ChunkLength)
            {
                if (!ReadWaveform((long)signalIndex))
                    return EdgeType.NO_EDGE;
                startPosition = (long)signalIndex - m_ChunkStartIndex + 1;
            }

            // endPosition is the record end expressed as a buffer offset; it is recomputed after
            // each chunk read.
            long endPosition = m_RecordLength - m_ChunkStartIndex;
            bool crossedHysterisis = false;
            long index;
            double prevData = 0;
            for (index = startPosition; index < endPosition; index++)
            {
                if (index >= m_ChunkLength)
                {
                    if (!ReadNextChunk())
                        return EdgeType.NO_EDGE;
                    endPosition = m_RecordLength - m_ChunkStartIndex;
                    index = 0;
                }

                if (presentEdgeType == EdgeType.RISING)
                {
                    if (m_DataChunkBuffer[index] > m_Edge.HighRef)
                    {
                        crossedHysterisis = true;
                        break;
                    }
                }
                else
                {
                    if (m_DataChunkBuffer[index] < m_Edge.LowRef)
                    {
                        crossedHysterisis = true;
                        break;
                    }
                }
                prevData = m_DataChunkBuffer[index];
            }

            // From the band crossing, wait for the opposite edge. A crossing whose direction the
            // type filter rejects is skipped, and the expected direction flips once the signal
            // passes the far band edge.
            if (crossedHysterisis)
            {
                EdgeType nextEdge = EdgeType.FALLING;
                if (presentEdgeType == EdgeType.FALLING)
                    nextEdge = EdgeType.RISING;

                for (; index < endPosition; index++)
                {
                    if (index >= m_ChunkLength)
                    {
                        if (!ReadNextChunk())
                            return EdgeType.NO_EDGE;
                        endPosition = m_RecordLength - m_ChunkStartIndex;
                        index = 0;
                    }
                    if (nextEdge == EdgeType.RISING && m_DataChunkBuffer[index] >= m_Edge.Reference)
                    {
                        if (m_Edge.Type == EdgeType.BOTH || m_Edge.Type == EdgeType.RISING)
                        {
                            // prevData is the last sample examined before this one and survives
                            // chunk reads.
                            double satisfiedPercent = (m_Edge.Reference - prevData) / (m_DataChunkBuffer[index] - prevData);
                            nextEdgeIndex = ChunkStartIndex + index + satisfiedPercent - 1;
                            foundEdge = EdgeType.RISING;
                            break;
                        }
                        if (m_DataChunkBuffer[index] > m_Edge.HighRef)
                            nextEdge = EdgeType.FALLING;
                    }
                    else if (nextEdge == EdgeType.FALLING && m_DataChunkBuffer[index] <= m_Edge.Reference)
                    {
                        if (m_Edge.Type == EdgeType.BOTH || m_Edge.Type == EdgeType.FALLING)
                        {
                            double satisfiedPercent = (m_Edge.Reference - prevData) / (m_DataChunkBuffer[index] - prevData);
                            nextEdgeIndex = ChunkStartIndex + index + satisfiedPercent - 1;
                            foundEdge = EdgeType.FALLING;
                            break;
                        }
                        if (m_DataChunkBuffer[index] < m_Edge.LowRef)
                            nextEdge = EdgeType.RISING;
                    }
                    prevData = m_DataChunkBuffer[index];
                }
            }
            return foundEdge;
        }

        #endregion
    }
}
