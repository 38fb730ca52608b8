/*
 * Holds one signal's samples in a large chunk buffer and finds level statistics and threshold
 * crossings in them. ChunkStartIndex, ChunkEndIndex and ChunkLength map absolute sample indices
 * onto positions in that buffer. CalculateVHighVLow builds a 256-bin histogram of the resident
 * chunk between MinValue and MaxValue and picks two dominant levels as LowValue and HighValue. The
 * FindEdgeCrossings overloads and the FindNextEdge searches run a hysteresis state machine around
 * an Edge reference: they arm on one side of the band and report a linearly interpolated,
 * fractional absolute sample position for each confirmed crossing. Loading data is left to the
 * virtual ReadWaveform and ReadNextChunk methods, which throw NotSupportedException here, so any
 * search that leaves the resident buffer needs a subclass that refills it and updates the chunk
 * indices.
 */
namespace AppFrameWork
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    public class BaseSignal : ISignal
    {
        /// <summary>
        /// Capacity of the sample buffer allocated by every Initialize call, and the initial
        /// ChunkLength; at eight bytes per double this is 400,000,000 bytes per signal.
        /// </summary>
        private int CHUNK_LENGTH = 50000000;
        /// <summary>
        /// Capacity of the display buffer allocated in Initialize.
        /// </summary>
        private int DISPLAY_BUFFER_LENGTH = 200000;
        /// <summary>
        /// Bin count of both histograms; the fallback split in CalculateVHighVLow at bin 128 is
        /// half of it.
        /// </summary>
        private const int NUMBER_OF_HISTOGRAM_BINS = 256;
        /// <summary>
        /// Smoothed copy of m_HistogramData, one truncated long per bin, which the level search in
        /// CalculateVHighVLow actually reads.
        /// </summary>
        private long[] m_AvgHistogramData;
        /// <summary>
        /// Exclusive absolute end of the resident chunk; GetSafeData and the resume check in
        /// FindEdgeCrossings treat [m_ChunkStartIndex, m_ChunkEndIndex) as loaded.
        /// </summary>
        private long m_ChunkEndIndex;
        /// <summary>
        /// Number of valid samples in m_DataChunkBuffer and the loop bound of every buffer scan;
        /// Initialize sets it to the full capacity, not to a data count.
        /// </summary>
        private long m_ChunkLength;
        /// <summary>
        /// Absolute record index of m_DataChunkBuffer[0]; every reported crossing adds this offset
        /// to a buffer position.
        /// </summary>
        private long m_ChunkStartIndex;
        private bool m_CreateDisplayBuffer;
        private double[] m_DataChunkBuffer;
        private double[] m_DisplayBuffer;
        /// <summary>
        /// Upper level chosen by CalculateVHighVLow; NaN after Initialize until that method assigns
        /// it.
        /// </summary>
        private double m_HighValue;
        private long[] m_HistogramData;
        private List<Legends> m_Legents;
        /// <summary>
        /// Lower level chosen by CalculateVHighVLow; NaN after Initialize.
        /// </summary>
        private double m_LowValue;
        /// <summary>
        /// Upper bound of the histogram range; assigned only through MaxValue and Initialize in
        /// this class.
        /// </summary>
        private double m_MaxValue;
        /// <summary>
        /// Lower bound of the histogram range and the value of bin 0's left edge.
        /// </summary>
        private double m_MinValue;
        private string m_Name;
        private long m_RecordLength;
        private double m_SampleRate;
        private long m_SignalIndex;
        private double m_TriggerPosition;
        private Units m_UnitAxisX;
        private Units m_UnitAxisY;
        /// <summary>
        /// Set from the calculateStatistics argument of Initialize.
        /// </summary>
        private bool m_UpdateHighLow;
        private bool m_UpdateMinMax;

        /// <summary>
        /// Edge settings used only by FindNextEdge(double, EdgeType, ref double) and replaced
        /// through SetEdgeReference; the other searches take their Edge as an argument.
        /// </summary>
        private Edge m_Edge;

        /// <summary>
        /// Allocates both buffers and histograms through Initialize(true, true); Name stays null
        /// because only the parameterless Initialize assigns it.
        /// </summary>
        public BaseSignal()
        {
            this.Initialize(true, true);
        }

        /// <summary>
        /// Exclusive absolute end of the loaded chunk, expected to be kept in step with
        /// ChunkStartIndex and ChunkLength by whatever loads data.
        /// </summary>
        public long ChunkEndIndex
        {
            get
            {
                return this.m_ChunkEndIndex;
            }
            set
            {
                this.m_ChunkEndIndex = value;
            }
        }

        /// <summary>
        /// Count of valid samples in DataChunkBuffer; all edge searches throw InvalidDataException
        /// unless it is above 1.
        /// </summary>
        public long ChunkLength
        {
            get
            {
                return this.m_ChunkLength;
            }
            set
            {
                this.m_ChunkLength = value;
            }
        }

        /// <summary>
        /// Absolute index of DataChunkBuffer[0]; a reader must update it, because interpolated
        /// crossing positions are computed as ChunkStartIndex plus the buffer position.
        /// </summary>
        public long ChunkStartIndex
        {
            get
            {
                return this.m_ChunkStartIndex;
            }
            set
            {
                this.m_ChunkStartIndex = value;
            }
        }

        public bool CreateDisplayBuffer
        {
            get
            {
                return this.m_CreateDisplayBuffer;
            }
            set
            {
                this.m_CreateDisplayBuffer = value;
            }
        }

        /// <summary>
        /// Several searches copy this reference into a local before calling ReadNextChunk or
        /// ReadWaveform, so those reads are expected to refill the same array rather than assign a
        /// new one through this setter.
        /// </summary>
        public double[] DataChunkBuffer
        {
            get
            {
                return this.m_DataChunkBuffer;
            }
            set
            {
                this.m_DataChunkBuffer = value;
            }
        }

        public double[] DisplayBuffer
        {
            get
            {
                return this.m_DisplayBuffer;
            }
            set
            {
                this.m_DisplayBuffer = value;
            }
        }

        /// <summary>
        /// Result of CalculateVHighVLow, expressed as the left edge of the chosen histogram bin.
        /// </summary>
        public double HighValue
        {
            get
            {
                return this.m_HighValue;
            }
            set
            {
                this.m_HighValue = value;
            }
        }

        /// <summary>
        /// Backed by m_Legents; every Initialize call replaces it with a new empty list.
        /// </summary>
        public List<Legends> LegendList
        {
            get
            {
                return this.m_Legents;
            }
            set
            {
                this.m_Legents = value;
            }
        }

        /// <summary>
        /// Result of CalculateVHighVLow, expressed as the left edge of the chosen histogram bin.
        /// </summary>
        public double LowValue
        {
            get
            {
                return this.m_LowValue;
            }
            set
            {
                this.m_LowValue = value;
            }
        }

        /// <summary>
        /// Upper histogram bound; with MinValue it sets the bin width, so both must be assigned
        /// before CalculateVHighVLow.
        /// </summary>
        public double MaxValue
        {
            get
            {
                return this.m_MaxValue;
            }
            set
            {
                this.m_MaxValue = value;
            }
        }

        public double MinValue
        {
            get
            {
                return this.m_MinValue;
            }
            set
            {
                this.m_MinValue = value;
            }
        }

        public string Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                this.m_Name = value;
            }
        }

        /// <summary>
        /// Total number of samples in the record; FindNextEdge clamps endIndex to it and the
        /// idle-time search scans up to it.
        /// </summary>
        public long RecordLength
        {
            get
            {
                return this.m_RecordLength;
            }
            set
            {
                this.m_RecordLength = value;
            }
        }

        public double SampleRate
        {
            get
            {
                return this.m_SampleRate;
            }
            set
            {
                this.m_SampleRate = value;
            }
        }

        public long SignalIndex
        {
            get
            {
                return this.m_SignalIndex;
            }
            set
            {
                this.m_SignalIndex = value;
            }
        }

        public double TriggerPosition
        {
            get
            {
                return this.m_TriggerPosition;
            }
            set
            {
                this.m_TriggerPosition = value;
            }
        }

        /// <summary>
        /// Defaults to Units.SECONDS after Initialize.
        /// </summary>
        public Units Unit_AxisX
        {
            get
            {
                return this.m_UnitAxisX;
            }
            set
            {
                this.m_UnitAxisX = value;
            }
        }

        /// <summary>
        /// Defaults to Units.VOLTS after Initialize.
        /// </summary>
        public Units Unit_AxisY
        {
            get
            {
                return this.m_UnitAxisY;
            }
            set
            {
                this.m_UnitAxisY = value;
            }
        }

        public bool UpdateHighLow
        {
            get
            {
                return this.m_UpdateHighLow;
            }
            set
            {
                this.m_UpdateHighLow = value;
            }
        }

        public bool UpdateMinMax
        {
            get
            {
                return this.m_UpdateMinMax;
            }
            set
            {
                this.m_UpdateMinMax = value;
            }
        }

        /// <summary>
        /// Estimates two signal levels from a histogram of the resident chunk: it finds the tallest
        /// smoothed bin, then the tallest bin beyond a dip on each side of it, and keeps the pair
        /// closest together; if neither side has one, it takes the peak of each half. Results go to
        /// HighValue and LowValue and are the left edge of the chosen bin.
        /// </summary>
        public bool CalculateVHighVLow()
        {
            try
            {
                // Bin width for 256 equal bins over [MinValue, MaxValue]; for example min 0 and
                // max 5.12 give 0.02, so a sample of 1.0 falls in bin 50.
                double binWidth = (this.m_MaxValue - this.m_MinValue) / NUMBER_OF_HISTOGRAM_BINS;
                double[] dataChunkBuffer = this.m_DataChunkBuffer;
                Array.Clear(this.m_HistogramData, 0, this.m_HistogramData.Length);
                // Only the first ChunkLength samples are counted. A sample equal to MaxValue maps
                // to index 256 and is dropped, but the int cast truncates toward zero, so a sample
                // less than one bin width below MinValue lands in bin 0 and is counted.
                for (long i = 0L; i < this.m_ChunkLength; i++)
                {
                    int index = (int)((dataChunkBuffer[i] - this.m_MinValue) / binWidth);
                    if ((index >= 0) && (index < NUMBER_OF_HISTOGRAM_BINS))
                    {
                        // The histogram is cleared before this loop, so counts cover this chunk
                        // only.
                        this.m_HistogramData[index]++;
                        this.m_AvgHistogramData[index] = 0L;
                    }
                }
                // Smooths each bin with a forward-only window: the bin itself at weight 1 plus up
                // to nine higher bins at weights 0.5 down to 0.1 in steps of 0.05, so a peak in
                // the smoothed data can sit lower than in the raw counts.
                for (int j = 0; j < NUMBER_OF_HISTOGRAM_BINS; j++)
                {
                    // The window end is exclusive, so it covers bins j+1 to j+9; near the top it
                    // is clipped to 255, so from bin 246 upward the window shrinks and bin 255 is
                    // never added as a neighbour.
                    int windowEnd = j + 10;
                    if (windowEnd >= NUMBER_OF_HISTOGRAM_BINS)
                    {
                        windowEnd = 0xff;
                    }
                    double weight = 0.5;
                    double weightedSum = this.m_HistogramData[j];
                    for (int k = j + 1; k < windowEnd; k++)
                    {
                        weightedSum += this.m_HistogramData[k] * weight;
                        weight -= 0.05;
                    }
                    // For example, with every count in the window equal to 100 the sum is 100 +
                    // 100 × 2.7 = 370, and 370 / 2.75 truncates to 134.
                    this.m_AvgHistogramData[j] = (long)(weightedSum / 2.75);
                }
                // Strict comparison keeps the lowest bin among equal maxima; peakCount is an int,
                // and its tenth (integer division) is the threshold used by every search below.
                int peakCount = 0;
                int vhighBin = 0;
                for (int bin = 0; bin < NUMBER_OF_HISTOGRAM_BINS; bin++)
                {
                    if (this.m_AvgHistogramData[bin] > peakCount)
                    {
                        peakCount = (int)this.m_AvgHistogramData[bin];
                        vhighBin = bin;
                    }
                }
                // Walks upward from the peak to the first bin under a tenth of the peak; if none
                // exists, firstDip stays 0 and the next search starts at bin 1.
                int firstDip = 0;
                int vlowBin = 0;
                for (int upBin = vhighBin; upBin < NUMBER_OF_HISTOGRAM_BINS; upBin++)
                {
                    if (this.m_AvgHistogramData[upBin] < (peakCount / 10))
                    {
                        firstDip = upBin;
                        break;
                    }
                }
                double vlow1Peak = 0.0;
                int vlow1Bin = 0;
                double vlow2Peak = 0.0;
                int vlow2Bin = 0;
                // For example, peakCount 95 gives a threshold of 9; only bins above it can become
                // the upper secondary peak, and vlow1Bin stays 0 when none does.
                vlow1Peak = peakCount / 10;
                // Finds the tallest smoothed bin above the dip; strict comparison keeps the lowest
                // such bin on ties.
                for (int upSearch = firstDip + 1; upSearch < NUMBER_OF_HISTOGRAM_BINS; upSearch++)
                {
                    if (this.m_AvgHistogramData[upSearch] > vlow1Peak)
                    {
                        vlow1Peak = this.m_AvgHistogramData[upSearch];
                        vlow1Bin = upSearch;
                    }
                }
                // Walks downward from the peak to the first bin under the threshold; vlowBin stays
                // 0 if the peak's side never drops that low.
                for (int downBin = vhighBin; downBin >= 0; downBin--)
                {
                    if (this.m_AvgHistogramData[downBin] < (peakCount / 10))
                    {
                        vlowBin = downBin;
                        break;
                    }
                }
                // Finds the tallest bin at or below that dip that exceeds the threshold; vlow2Bin
                // stays 0 when none does, which the check below treats as no lower peak.
                vlow2Peak = peakCount / 10;
                for (int downSearch = vlowBin; downSearch >= 0; downSearch--)
                {
                    if (this.m_AvgHistogramData[downSearch] > vlow2Peak)
                    {
                        vlow2Peak = this.m_AvgHistogramData[downSearch];
                        vlow2Bin = downSearch;
                    }
                }
                // No secondary peak was found on either side, so the levels are taken as the
                // tallest smoothed bin in 0–127 and in 128–255, each starting from int.MinValue so
                // some bin is always chosen.
                if ((vlow2Bin == 0) && (vlow1Bin == 0))
                {
                    int lowerHalfPeak = int.MinValue;
                    int upperHalfPeak = -2147483648;
                    int lowerHalfBin = 0;
                    int upperHalfBin = 0;
                    for (int lowerIndex = 0; lowerIndex < 0x80; lowerIndex++)
                    {
                        if (lowerHalfPeak < this.m_AvgHistogramData[lowerIndex])
                        {
                            lowerHalfPeak = (int)this.m_AvgHistogramData[lowerIndex];
                            lowerHalfBin = lowerIndex;
                        }
                    }
                    for (int upperIndex = 0x80; upperIndex < 0x100; upperIndex++)
                    {
                        if (upperHalfPeak < this.m_AvgHistogramData[upperIndex])
                        {
                            upperHalfPeak = (int)this.m_AvgHistogramData[upperIndex];
                            upperHalfBin = upperIndex;
                        }
                    }
                    // Bin indices become values at the bin's left edge: bin 50 with width 0.02 and
                    // MinValue 0 gives 1.0.
                    this.m_LowValue = (lowerHalfBin * binWidth) + this.m_MinValue;
                    this.m_HighValue = (upperHalfBin * binWidth) + this.m_MinValue;
                }
                else if ((vhighBin - vlow2Bin) < (vlow1Bin - vhighBin))
                {
                    // The peak is closer to the upper secondary peak than to the lower one, so the
                    // peak is the low level. For example, with vhighBin 40, vlow2Bin 0 and
                    // vlow1Bin 200, the distances are 40 and 160, giving HighValue at bin 200 and
                    // LowValue at bin 40.
                    this.m_HighValue = (vlow1Bin * binWidth) + this.m_MinValue;
                    this.m_LowValue = (vhighBin * binWidth) + this.m_MinValue;
                }
                else
                {
                    // Otherwise the peak is the high level. For example, with vhighBin 200,
                    // vlow2Bin 30 and vlow1Bin 0, 170 is not less than −200, so HighValue is bin
                    // 200 and LowValue is bin 30.
                    this.m_HighValue = (vhighBin * binWidth) + this.m_MinValue;
                    this.m_LowValue = (vlow2Bin * binWidth) + this.m_MinValue;
                }
            }
            catch (Exception exception)
            {
                // Any exception is discarded and true is still returned, so the return value does
                // not show whether HighValue and LowValue were updated.
                exception.ToString();
            }
            return true;
        }

        /// <summary>
        /// Scans the resident chunk from buffer index 1, appending up to reqNumberOfEdges
        /// hysteresis-confirmed crossings to edgeCrossing without clearing it. Arming decisions use
        /// the mean of each sample and the one before it. edgeLength receives the count found, and
        /// the method returns false when there were none.
        /// </summary>
        public bool FindEdgeCrossings(int reqNumberOfEdges, long startIndex, EdgeType prevEdge,
                                      Edge edgeRef, ref EdgeType firstEdge, List<EdgeData> edgeCrossing, ref int edgeLength)
        {

            bool retValue = true;
            int numberOfEdges = 0;
            double referenceValue = 0;
            double highReferenceValue = 0;
            double lowReferenceValue = 0;
            bool edgeFlag = false;

            if (edgeRef.Type == EdgeType.NO_EDGE)
            {
                return false;
            }
            double reference = 0;
            long index;
            double[] dataChunkBuffer = this.DataChunkBuffer;
            try
            {
                if (this.ChunkLength > 1)
                {
                    // With Reference 2.0 and Hysterisis 0.5, the crossing level is 2.0,
                    // lowReferenceValue is the upper band edge 2.5, and referenceValue is the
                    // lower band edge 1.5.
                    highReferenceValue = edgeRef.Reference;
                    lowReferenceValue = edgeRef.Reference + edgeRef.Hysterisis;
                    referenceValue = edgeRef.Reference - edgeRef.Hysterisis;
                    firstEdge = EdgeType.NO_EDGE;
                    EdgeType type = EdgeType.NO_EDGE;
                    double crossingIndex = 0;
                    double averageValue = 0;
                    if (prevEdge == EdgeType.NO_EDGE)
                    {
                    }
                    // The loop stops as soon as the requested number of edges has been appended or
                    // the buffer ends.
                    for (index = 1; (index < this.ChunkLength) && (reqNumberOfEdges > numberOfEdges); index++)
                    {
                        // The two-sample mean drives confirmation and arming, which damps
                        // single-sample spikes; the crossing level itself is tested on the raw
                        // sample.
                        averageValue = (dataChunkBuffer[index] + dataChunkBuffer[index - 1]) / 2;
                        if ((type == EdgeType.RISING) && (dataChunkBuffer[index] >= highReferenceValue))
                        {
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.RISING))
                                {
                                    // Linear interpolation between the two samples. For example,
                                    // 1.0 at index 9 and 3.0 at index 10 against 2.0 give a
                                    // fraction of 0.5, and the crossing is ChunkStartIndex + 10 +
                                    // 0.5 − 1, that is ChunkStartIndex + 9.5.
                                    reference = (highReferenceValue - dataChunkBuffer[index - 1]) / (dataChunkBuffer[index] - dataChunkBuffer[index - 1]);
                                    crossingIndex = (this.ChunkStartIndex + index) + reference;
                                    crossingIndex--;
                                }
                                edgeFlag = true;
                            }
                            // An edge is recorded only after the mean has gone past the far side
                            // of the band; until then the pending crossing position is held with
                            // edgeFlag set.
                            if (averageValue >= lowReferenceValue)
                            {
                                type = EdgeType.FALLING;
                                if (((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.RISING)) && edgeFlag)
                                {
                                    edgeCrossing.Add(new EdgeData(crossingIndex, EdgeType.RISING));
                                    numberOfEdges++;
                                }
                                edgeFlag = false;
                                // firstEdge records the direction of the first confirmed
                                // transition even when edgeRef.Type filters that direction out of
                                // the list.
                                if (firstEdge == EdgeType.NO_EDGE)
                                {
                                    firstEdge = EdgeType.RISING;
                                }
                            }
                            continue;
                        }
                        else if ((type == EdgeType.FALLING) && (dataChunkBuffer[index] <= highReferenceValue))
                        {
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING))
                                {
                                    reference = (highReferenceValue - dataChunkBuffer[index - 1]) / (dataChunkBuffer[index] - dataChunkBuffer[index - 1]);
                                    crossingIndex = (this.ChunkStartIndex + index) + reference;
                                    crossingIndex--;
                                }
                                edgeFlag = true;
                            }
                            if (averageValue <= referenceValue)
                            {
                                type = EdgeType.RISING;
                                if (((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING)) && edgeFlag)
                                {
                                    edgeCrossing.Add(new EdgeData(crossingIndex, EdgeType.FALLING));
                                    numberOfEdges++;
                                }
                                edgeFlag = false;
                                if (firstEdge == EdgeType.NO_EDGE)
                                {
                                    firstEdge = EdgeType.FALLING;
                                }
                            }
                            continue;
                        }
                        else if (averageValue < referenceValue)
                        {
                            // Mean below the lower band edge arms the search for a rising
                            // crossing; the mean above the upper edge, below, arms a falling one,
                            // and a mean inside the band leaves the state as it was.
                            type = EdgeType.RISING;
                            edgeFlag = false;
                            continue;
                        }
                        else if (averageValue > lowReferenceValue)
                        {
                            type = EdgeType.FALLING;
                            edgeFlag = false;
                            continue;
                        }

                        if (index == (this.ChunkLength))
                        {
                            if (!this.ReadNextChunk())
                            {
                                break;
                            }
                            index = -1;
                        }
                    }
                }
                else
                {
                    // Fewer than two valid samples leave no pair to interpolate between.
                    throw new InvalidDataException();
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            edgeLength = numberOfEdges;

            if (numberOfEdges == 0)
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Finds up to reqNumberOfEdges further crossings and appends them to edgeCrossing,
        /// resuming after the last entry when the list is not empty. It can run across chunks
        /// through ReadNextChunk, and it sets numberOfEdgesFound and returns false when nothing new
        /// was added. Unlike the overload above, it tests raw samples rather than two-sample means.
        /// </summary>
        public bool FindEdgeCrossings(int reqNumberOfEdges, Edge edgeRef, ref List<EdgeData> edgeCrossing, ref int numberOfEdgesFound)
        {
            bool retValue = true;
            bool edgeFlag = false;
            int numberOfEdges = 0;

            double referenceValue = 0;
            double highReferenceValue = 0;
            double lowReferenceValue = 0;

            if (edgeRef.Type == EdgeType.NO_EDGE)
            {
                return false;
            }
            
            double reference = 0;
            EdgeType waveformEdgeType;

            long index;
            double[] dataChunkBuffer = this.DataChunkBuffer;
            int length = 0;
                        
            try
            {
                if (this.ChunkLength > 1)
                {
                    highReferenceValue = edgeRef.Reference;
                    lowReferenceValue = edgeRef.Reference + edgeRef.Hysterisis;
                    referenceValue = edgeRef.Reference - edgeRef.Hysterisis;
                    waveformEdgeType = EdgeType.NO_EDGE;
                    double crossingIndex = 0;
                    double sampleValue = 0;
                    long tmpIndex = 0;
                    bool edgeConditionMet = true;
                    // An empty list starts a fresh scan at buffer index 1 with no arming; the
                    // state machine needs one sample outside the band before it can report
                    // anything.
                    if (edgeCrossing.Count == 0)
                    {
                        tmpIndex = 1;
                    }
                    else
                    {
                        // Resumes at the first whole sample after the last stored crossing and
                        // restores that edge's direction with edgeFlag set. For example, a rising
                        // edge at 1234.4 resumes at 1235, which is buffer index 235 when the chunk
                        // starts at 1000.
                        tmpIndex = (long)Math.Ceiling(edgeCrossing[edgeCrossing.Count-1].EdgeValue);
                        waveformEdgeType = edgeCrossing[edgeCrossing.Count - 1].Type;
                        edgeFlag = true;
                        if (tmpIndex <= 0)
                        {
                            tmpIndex = 1;
                            waveformEdgeType = EdgeType.NO_EDGE;
                        }
                        else
                        {
                            // The resume index is converted to a buffer position when it lies in
                            // the loaded chunk.
                            if ((tmpIndex >= m_ChunkStartIndex) && (tmpIndex < m_ChunkEndIndex))
                            {
                                tmpIndex = tmpIndex - m_ChunkStartIndex;
                            }
                            else
                            {
                                // Otherwise a chunk is loaded around the resume index and the scan
                                // starts at buffer index 0.
                                this.ReadWaveform(tmpIndex);
                                tmpIndex = 0;
                            }
                            if (tmpIndex < 0) tmpIndex = 0;
                            // Clearing edgeConditionMet makes the first confirmation after
                            // resuming flip the state without appending: it re-confirms the edge
                            // already stored, so the list gets no duplicate.
                            edgeConditionMet = false;
                        }
                    }
                    // previousValue carries the last sample forward, including across
                    // ReadNextChunk, so an edge at buffer index 0 interpolates against the
                    // previous chunk's final sample.
                    double previousValue = dataChunkBuffer[tmpIndex];

                    for (index = tmpIndex ; (index < this.ChunkLength) && (reqNumberOfEdges > numberOfEdges); index++)
                    {
                        sampleValue = dataChunkBuffer[index];
                        if ((waveformEdgeType == EdgeType.RISING) && (dataChunkBuffer[index] >= highReferenceValue))
                        {
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.RISING))
                                {
                                    // Same interpolation as the first overload, but against
                                    // previousValue; for example 1.8 then 2.2 against 2.0 gives
                                    // 0.5.
                                    reference = (highReferenceValue - previousValue) / (dataChunkBuffer[index] - previousValue);
                                    crossingIndex = (this.ChunkStartIndex + index) + reference;
                                    crossingIndex--;
                                }
                                edgeFlag = true;
                            }
                            if (sampleValue >= lowReferenceValue)
                            {
                                waveformEdgeType = EdgeType.FALLING;
                                if (((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.RISING)) && edgeFlag)
                                {
                                    if (edgeConditionMet)
                                    {
                                        edgeCrossing.Add(new EdgeData(crossingIndex, EdgeType.RISING));
                                        numberOfEdges++;
                                    }
                                    // From here on every confirmed edge is appended normally.
                                    edgeConditionMet = true;
                                }
                                edgeFlag = false;
                            }
                            if (sampleValue <= referenceValue)
                            {
                                edgeFlag = false;
                            }
                        }
                        else if ((waveformEdgeType == EdgeType.FALLING) && (dataChunkBuffer[index] <= highReferenceValue))
                        {
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING))
                                {
                                    reference = (highReferenceValue - previousValue) / (dataChunkBuffer[index] - previousValue);
                                    crossingIndex = (this.ChunkStartIndex + index) + reference;
                                    crossingIndex--;
                                }
                                edgeFlag = true;
                            }
                            if (sampleValue <= referenceValue)
                            {
                                waveformEdgeType = EdgeType.RISING;
                                if (((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING)) && edgeFlag)
                                {
                                    if (edgeConditionMet)
                                    {
                                        edgeCrossing.Add(new EdgeData(crossingIndex, EdgeType.FALLING));
                                        numberOfEdges++;
                                    }
                                    edgeConditionMet = true;
                                }
                                edgeFlag = false;
                            }
                            if (sampleValue >= lowReferenceValue)
                            {
                                edgeFlag = false;
                            }
                        }
                        else if (sampleValue < referenceValue)  // Signal Below Ref Low
                        {
                            waveformEdgeType = EdgeType.RISING;
                            edgeFlag = false;
                        }
                        else if (sampleValue > lowReferenceValue)  // Signal Above Ref High
                        {
                            waveformEdgeType = EdgeType.FALLING;
                            edgeFlag = false;
                        }
                        previousValue = dataChunkBuffer[index];
                        length++;

                        // At the last valid sample the next chunk is requested, and setting index
                        // to −1 makes the loop increment restart at buffer index 0. A failed read
                        // ends the scan with the edges found so far; in this base class
                        // ReadNextChunk throws instead.
                        if (index == (this.ChunkLength - 1))
                        {
                            if (!this.ReadNextChunk())
                            {
                                break;
                            }
                            index = -1;
                        }
                    }
                }
                else
                {
                    throw new InvalidDataException();
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            numberOfEdgesFound = numberOfEdges;
            if (numberOfEdgesFound == 0)
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Appends every hysteresis-confirmed crossing in the absolute range [lStIndex, lSpIndex)
        /// to edgeCrossing, with no count limit. It reads samples through GetSafeData, so chunk
        /// loading happens there, and returns false when none were found. It still requires the
        /// resident ChunkLength to exceed 1.
        /// </summary>
        public bool FindEdgeCrossings(long lStIndex, long lSpIndex, Edge edgeRef, ref List<EdgeData> edgeCrossing)
        {
            bool retValue = true;
            bool edgeFlag = false;
            int numberOfEdges = 0;

            double highReferenceValue = 0, lowReferenceValue = 0, referenceValue = 0;
            double edgeReferenceCrossing = 0.0;
            long index;
            EdgeType waveformEdgeType;

            if (edgeRef.Type == EdgeType.NO_EDGE)
            {
                return false;
            }

            try
            {
                if (this.ChunkLength > 1)
                {
                    highReferenceValue = edgeRef.Reference;
                    lowReferenceValue = edgeRef.Reference + edgeRef.Hysterisis;
                    referenceValue = edgeRef.Reference - edgeRef.Hysterisis;
                    waveformEdgeType = EdgeType.NO_EDGE;
                    double edgeTrueIndex = 0.0;
                    double edgeIntIndex = 0.0;

                    long    calcIndex = lStIndex;
                    // The first sample also serves as its own predecessor; no edge can fire on it
                    // because the state starts unarmed.
                    double previousValue = this.GetSafeData(calcIndex);
                    for (index = lStIndex; index < lSpIndex; index++)
                    {
                        // edgeIntIndex holds the sample value at absolute index, not an index.
                        edgeIntIndex = this.GetSafeData(index);
                        if ((waveformEdgeType == EdgeType.RISING) && (edgeIntIndex >= highReferenceValue))
                        {
                            #region "Rising Edge - Rising Crossing Calc"
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.RISING))
                                {
                                    // Positions here are absolute already, since index is a record
                                    // index; for example index 5100 with fraction 0.5 stores
                                    // 5099.5.
                                    edgeReferenceCrossing = (highReferenceValue - previousValue) / (edgeIntIndex - previousValue);
                                    edgeTrueIndex = index + edgeReferenceCrossing;
                                    edgeTrueIndex--;
                                }
                                edgeFlag = true;
                            }
                            #endregion
                            if (edgeIntIndex >= lowReferenceValue)
                            {
                                waveformEdgeType = EdgeType.FALLING;
                                #region "Saturate Line Crossing Rising"
                                if (((edgeRef.Type == EdgeType.BOTH)
                                            || (edgeRef.Type == EdgeType.RISING)) && edgeFlag)
                                {
                                    // Recorded only once the sample reaches the upper band edge,
                                    // so a sample that touches the crossing level and falls back
                                    // stays pending.
                                    edgeCrossing.Add(new EdgeData(edgeTrueIndex, EdgeType.RISING));
                                    numberOfEdges++;
                                }
                                edgeFlag = false;
                                #endregion
                            }
                            if (edgeIntIndex <= referenceValue)
                            {
                                edgeFlag = false;
                            }
                        }
                        else if ((waveformEdgeType == EdgeType.FALLING) && (edgeIntIndex <= highReferenceValue))
                        {
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING))
                                {
                                    edgeReferenceCrossing = (highReferenceValue - previousValue) / (edgeIntIndex - previousValue);
                                    edgeTrueIndex = index + edgeReferenceCrossing;
                                    edgeTrueIndex--;
                                }
                                edgeFlag = true;
                            }
                            if (edgeIntIndex <= referenceValue)
                            {
                                waveformEdgeType = EdgeType.RISING;
                                if (((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING)) && edgeFlag)
                                {
                                    edgeCrossing.Add(new EdgeData(edgeTrueIndex, EdgeType.FALLING));
                                    numberOfEdges++;
                                }
                                edgeFlag = false;
                            }
                            if (edgeIntIndex >= lowReferenceValue)
                            {
                                edgeFlag = false;
                            }
                        }
                        else if (edgeIntIndex < referenceValue)  // Signal Below Ref Low
                        {
                            waveformEdgeType = EdgeType.RISING;
                            edgeFlag = false;
                        }
                        else if (edgeIntIndex > lowReferenceValue)  // Signal Above Ref High
                        {
                            waveformEdgeType = EdgeType.FALLING;
                            edgeFlag = false;
                        }
                        previousValue = edgeIntIndex;                        
                    }
                }
                else
                {
                    throw new InvalidDataException();
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            if (numberOfEdges == 0)
            {
                retValue = false;
            }
            return retValue;
        }

        /// <summary>
        /// Scans from lStIndex toward RecordLength, appending confirmed crossings, and stops early
        /// once more than dMaxIdleTime samples pass without a new edge. Samples come through
        /// GetSafeData, and the method returns false when no edge was added.
        /// </summary>
        public bool FindEdgeCrossings(long lStIndex, Edge edgeRef, ref List<EdgeData> edgeCrossing, long dMaxIdleTime)
        {
            bool retValue = true;
            bool edgeFlag = false;
            int numberOfEdges = 0;

            double highReferenceValue = 0, lowReferenceValue = 0, referenceValue = 0;
            double edgeReferenceCrossing = 0.0;
            long index;
            EdgeType waveformEdgeType;

            if (edgeRef.Type == EdgeType.NO_EDGE)
            {
                return false;
            }

            try
            {
                if (this.ChunkLength > 1)
                {
                    highReferenceValue = edgeRef.Reference;
                    lowReferenceValue = edgeRef.Reference + edgeRef.Hysterisis;
                    referenceValue = edgeRef.Reference - edgeRef.Hysterisis;
                    waveformEdgeType = EdgeType.NO_EDGE;
                    double edgeTrueIndex = 0.0;
                    double edgeIntIndex = 0.0;

                    long calcIndex = lStIndex;
                    // Idle time is measured from the last edge appended by this call, or from
                    // lStIndex before any edge is found.
                    long edgeIndex = calcIndex;
                    long idleTime = 0;
                    double previousValue = this.GetSafeData(calcIndex);
                    for (index = lStIndex; index < this.RecordLength; index++)
                    {
                        edgeIntIndex = this.GetSafeData(index);
                        if ((waveformEdgeType == EdgeType.RISING) && (edgeIntIndex >= highReferenceValue))
                        {
                            #region "Rising Edge - Rising Crossing Calc"
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.RISING))
                                {
                                    edgeReferenceCrossing = (highReferenceValue - previousValue) / (edgeIntIndex - previousValue);
                                    edgeTrueIndex = index + edgeReferenceCrossing;
                                    edgeTrueIndex--;
                                }
                                edgeFlag = true;
                            }
                            #endregion
                            if (edgeIntIndex >= lowReferenceValue)
                            {
                                waveformEdgeType = EdgeType.FALLING;
                                #region "Saturate Line Crossing Rising"
                                if (((edgeRef.Type == EdgeType.BOTH)
                                            || (edgeRef.Type == EdgeType.RISING)) && edgeFlag)
                                {
                                    edgeCrossing.Add(new EdgeData(edgeTrueIndex, EdgeType.RISING));
                                    numberOfEdges++;
                                    // The truncated edge position restarts the idle count.
                                    edgeIndex = (long)edgeTrueIndex; 
                                }
                                edgeFlag = false;
                                #endregion
                            }
                            if (edgeIntIndex <= referenceValue)
                            {
                                edgeFlag = false;
                            }
                        }
                        else if ((waveformEdgeType == EdgeType.FALLING) && (edgeIntIndex <= highReferenceValue))
                        {
                            if (!edgeFlag)
                            {
                                if ((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING))
                                {
                                    edgeReferenceCrossing = (highReferenceValue - previousValue) / (edgeIntIndex - previousValue);
                                    edgeTrueIndex = index + edgeReferenceCrossing;
                                    edgeTrueIndex--;
                                }
                                edgeFlag = true;
                            }
                            if (edgeIntIndex <= referenceValue)
                            {
                                waveformEdgeType = EdgeType.RISING;
                                if (((edgeRef.Type == EdgeType.BOTH) || (edgeRef.Type == EdgeType.FALLING)) && edgeFlag)
                                {
                                    edgeCrossing.Add(new EdgeData(edgeTrueIndex, EdgeType.FALLING));
                                    numberOfEdges++;
                                    edgeIndex = (long)edgeTrueIndex;
                                }
                                edgeFlag = false;
                            }
                            if (edgeIntIndex >= lowReferenceValue)
                            {
                                edgeFlag = false;
                            }
                        }
                        else if (edgeIntIndex < referenceValue)  // Signal Below Ref Low
                        {
                            waveformEdgeType = EdgeType.RISING;
                            edgeFlag = false;
                        }
                        else if (edgeIntIndex > lowReferenceValue)  // Signal Above Ref High
                        {
                            waveformEdgeType = EdgeType.FALLING;
                            edgeFlag = false;
                        }
                        previousValue = edgeIntIndex;
                        // For example, a last edge at 1500.7 with dMaxIdleTime 200 ends the scan
                        // after index 1701, where the idle time is 201.
                        idleTime = index - edgeIndex;
                        // The break also requires a non-empty list. Entries present before the
                        // call count, so with a pre-filled list and no new edge, the scan stops
                        // dMaxIdleTime + 1 samples after lStIndex.
                        if (idleTime > dMaxIdleTime && edgeCrossing.Count > 0)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    throw new InvalidDataException();
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
            if (numberOfEdges == 0)
            {
                retValue = false;
            }
            return retValue;
        }

        public bool FindNextEdge(long startIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            bool retFlag = true;
            double edgeReference = edgeRef.Reference;
            double lowReference = edgeRef.Reference - edgeRef.Hysterisis;
            double highReference = edgeRef.Hysterisis + edgeRef.Reference;

            long calcStart = startIndex - this.ChunkStartIndex;
            if (calcStart < 0)
            {
            }
            return retFlag;
        }

        /// <summary>
        /// Finds the first crossing at or after absolute startIndex and before endIndex. It works
        /// out which side of the hysteresis band the signal last left so that it searches for the
        /// opposite direction. It returns true and sets edgeType on the first crossing of either
        /// direction, and it writes edgeCrossing only when that direction is selected by
        /// edgeRef.Type.
        /// </summary>
        public bool FindNextEdge(long startIndex, long endIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            bool retFlag = false;
            if (edgeRef.Type == EdgeType.NO_EDGE)
            {
                return false;
            }

            double refValue, highRefValue, lowRefValue;
            EdgeType newEdgeType;

            long index;
            double[] dataBuffer = this.DataChunkBuffer;

            try
            {
                // Here lowRefValue is the crossing level, highRefValue the upper band edge and
                // refValue the lower band edge, with names the reverse of those in
                // FindEdgeCrossings.
                lowRefValue = edgeRef.Reference;
                highRefValue = edgeRef.Reference + edgeRef.Hysterisis;
                refValue = edgeRef.Reference - edgeRef.Hysterisis;
                EdgeType waveformEdgeType = EdgeType.NO_EDGE;

                //Check if the buffer has the data, else read it from the file/db
                if ((startIndex < this.ChunkStartIndex) || (startIndex >= this.ChunkEndIndex))
                {
                    // A start beyond the record cannot be loaded, so the method returns false
                    // before any read.
                    if (startIndex > this.RecordLength)
                    {
                        return false;
                    }
                    // Loads a full buffer beginning a tenth of the buffer length before the start,
                    // clamped at 0; with the 50,000,000-sample buffer, a start of 12,000,000 loads
                    // from 7,000,000, and calcStart becomes 5,000,000.
                    long tmpStart = startIndex - (long)(dataBuffer.Length * 0.1);
                    if (tmpStart < 0)
                    {
                        tmpStart = 0;
                    }
                    if (!this.ReadWaveform(tmpStart, dataBuffer.Length))
                    {
                        return false;
                    }
                }

                // An endIndex of −1 or past the record means searching to the end of the record.
                if (endIndex > this.m_RecordLength || endIndex == -1)
                {
                    endIndex = this.m_RecordLength;
                }

                // Both bounds become buffer positions relative to the chunk loaded now.
                long calcStart = startIndex - this.ChunkStartIndex;
                long calcEnd = endIndex - this.ChunkStartIndex;
                // A start sample below the band means the signal last fell, and one above it means
                // it last rose; the search below then looks for the opposite edge.
                if (dataBuffer[calcStart] < refValue)
                {
                    waveformEdgeType = EdgeType.FALLING;
                }
                else if (dataBuffer[calcStart] > highRefValue)
                {
                    waveformEdgeType = EdgeType.RISING;
                }
                else
                {
                    // Inside the band, the code first looks back for the last sample outside it.
                    // It does so only when more than 20 samples of history are in the buffer, and
                    // it stops before buffer index 0.
                    if (calcStart > 20)
                    {
                        for (long searchIndex = calcStart; searchIndex > 0; searchIndex--)
                        {
                            if (dataBuffer[searchIndex] < refValue)
                            {
                                waveformEdgeType = EdgeType.FALLING;
                                break;
                            }
                            else if (dataBuffer[searchIndex] > highRefValue)
                            {
                                waveformEdgeType = EdgeType.RISING;
                                break;
                            }
                        }
                    }

                    // If history gives no answer, the next sample outside the band decides
                    // instead. Going below means a falling edge is ahead, and going above means a
                    // rising one, so the mapping is the reverse of the backward scan.
                    if (waveformEdgeType == EdgeType.NO_EDGE)
                    {
                        for (long searchIndex = calcStart; searchIndex < calcEnd; searchIndex++)
                        {
                            if (dataBuffer[searchIndex] < refValue)
                            {
                                waveformEdgeType = EdgeType.RISING;
                                break;
                            }
                            else if (dataBuffer[searchIndex] > highRefValue)
                            {
                                waveformEdgeType = EdgeType.FALLING;
                                break;
                            }
                        }
                    }
                }

                // The edge searched for is the opposite of the last movement; when no sample left
                // the band, the search defaults to a falling edge.
                if (waveformEdgeType == EdgeType.FALLING)
                {
                    newEdgeType = EdgeType.RISING;
                }
                else
                {
                    newEdgeType = EdgeType.FALLING;
                }
                // At buffer index 0 the start sample stands in as its own predecessor.
                double previousSample = (calcStart > 0) ? dataBuffer[calcStart - 1] : dataBuffer[calcStart];
                for (index = calcStart; index < calcEnd; index++)
                {
                    // Past the last valid sample the next chunk is loaded, calcEnd is recomputed
                    // for it and the scan continues at buffer index 0; a failed read returns
                    // false.
                    if (index >= this.ChunkLength)
                    {
                        if (!this.ReadNextChunk())
                        {
                            return false;
                        }
                        calcEnd = 0;
                        calcEnd = endIndex - this.ChunkStartIndex;
                        index = 0;
                    }
                    // The first sample at or past the crossing level in the armed direction is the
                    // edge; the search stops there.
                    if ((newEdgeType == EdgeType.RISING) && (dataBuffer[index] >= lowRefValue))
                    { //Rising Edge
                        if (!retFlag)
                        {// New Edge Detected //Prepare new crossing
                            if ((edgeRef.Type == EdgeType.BOTH)
                                    || (edgeRef.Type == EdgeType.RISING))
                            { //Calculate the cross over
                                // The previous sample is kept across chunk reads, so an edge at
                                // index 0 of a chunk uses the last sample before it. The position
                                // is the previous index plus the fraction, in absolute samples, as
                                // in FindEdgeCrossings.
                                double refLocation = (dataBuffer[index] != previousSample) ? (lowRefValue - previousSample) / (dataBuffer[index] - previousSample) : 1.0;
                                
                                edgeCrossing = this.ChunkStartIndex + index + refLocation;
                                edgeCrossing--;
                            }
                            // edgeType and the true return are set even when edgeRef.Type excludes
                            // this direction; edgeCrossing then keeps the caller's value.
                            edgeType = EdgeType.RISING;
                            retFlag = true; // Edge Detected
                            break;
                        } // else Same Signal Edge
                        else if (dataBuffer[index] >= highRefValue)
                        { //Check if edge condition (Rising / Falling)
                            newEdgeType = EdgeType.FALLING; //Falling Edge detected indicate 
                            retFlag = false;
                        }
                    }
                    else if ((newEdgeType == EdgeType.FALLING) && (dataBuffer[index] <= lowRefValue))
                    { //Falling Edge
                        if (!retFlag)
                        { //Prepare new crossing
                            if ((edgeRef.Type == EdgeType.BOTH)
                                    || (edgeRef.Type == EdgeType.FALLING))
                            { //Calculate the cross over
                                // Equal samples would divide by zero, so the fraction falls back
                                // to 1.0, placing the crossing at the current sample. For example,
                                // 2.2 then 1.8 against 2.0 at buffer index 100 of a chunk starting
                                // at 5000 gives 5099.5.
                                double refLocation = (dataBuffer[index] != previousSample) ? (lowRefValue - previousSample) / (dataBuffer[index] - previousSample) : 1.0;
                                edgeCrossing = this.ChunkStartIndex + index + refLocation;
                                edgeCrossing--;
                            }
                            edgeType = EdgeType.FALLING;
                            retFlag = true; // Edge Detected
                            break;
                        } // else Same Signal Edge //Check if edge condition (Rising / Falling)
                        else if (dataBuffer[index] <= refValue)
                        {
                            newEdgeType = EdgeType.RISING; //Rising Edge detected indicate 
                            retFlag = false;
                        }
                    }

                    //Check for inditerminate signal levels.
                    if (dataBuffer[index] < refValue)
                    {
                        // Any sample outside the band re-arms the search: below it a rising edge
                        // is expected, above it a falling one. This happens only when no edge
                        // fired on this sample.
                        newEdgeType = EdgeType.RISING;
                    }
                    else if (dataBuffer[index] > highRefValue)
                    {
                        newEdgeType = EdgeType.FALLING;
                    }

                    previousSample = dataBuffer[index];
                    if (index == this.ChunkLength)
                    { // Request for next chunk
                        if (!this.ReadNextChunk())
                        {
                            break;
                        }
                        index = -1;
                    }
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
                        
            return retFlag;
        }

        public bool FindPreviousEdge(long startIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            throw new NotSupportedException();
        }

        public bool FindPreviousEdge(long startIndex, long endIndex, Edge edgeRef, ref double edgeCrossing, ref EdgeType edgeType)
        {
            return false;
        }

        /// <summary>
        /// Returns the sample at an absolute record index, loading a chunk through
        /// ReadWaveform(index) when the index is not resident. The recursive call relies on that
        /// read making ChunkStartIndex ≤ index &lt; ChunkEndIndex; a read that reports failure
        /// becomes an IndexOutOfRangeException naming the record length and the index.
        /// </summary>
        public double GetSafeData(long index)
        {
            if (index >= this.m_ChunkStartIndex && index < this.m_ChunkEndIndex)
            {
                return this.m_DataChunkBuffer[index - this.m_ChunkStartIndex];
            }
            else
            {
                if (this.ReadWaveform(index))
                {
                    return GetSafeData(index);
                }
                else
                {
                    throw new IndexOutOfRangeException("Record Length = " + this.m_RecordLength.ToString() + " , index =" + index.ToString());
                }
            }
        }

        public double GetUnsafeData(long index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Names the signal "No Name" and then resets everything else.
        /// </summary>
        public bool Initialize()
        {
            this.m_Name = "No Name";
            Initialize(true, true);
            return true;
        }

        /// <summary>
        /// Reallocates both data buffers and histograms on every call and resets statistics to NaN,
        /// RecordLength to 0 and the units to seconds and volts. The new buffer is zero-filled and
        /// ChunkLength equals its capacity, so scans run before a read see 50,000,000 zero samples.
        /// ChunkStartIndex and ChunkEndIndex are not reset.
        /// </summary>
        public bool Initialize(bool displayBufferReq, bool calculateStatistics)
        {
            this.LegendList = new List<Legends>();

            this.m_UnitAxisX = Units.SECONDS;
            this.m_UnitAxisY = Units.VOLTS;
            this.m_DataChunkBuffer = new double[this.CHUNK_LENGTH];
            this.m_DisplayBuffer = new double[this.DISPLAY_BUFFER_LENGTH];

            this.m_HistogramData = new long[NUMBER_OF_HISTOGRAM_BINS];
            this.m_AvgHistogramData = new long[NUMBER_OF_HISTOGRAM_BINS];
            for (int i = 0; i < NUMBER_OF_HISTOGRAM_BINS; i++)
            {
                this.m_HistogramData[i] = 0L;
            }
            this.m_RecordLength = 0L;
            this.m_CreateDisplayBuffer = displayBufferReq;
            this.m_UpdateHighLow = calculateStatistics;
            this.m_UpdateMinMax = calculateStatistics;
            this.m_SignalIndex = 0L;
            this.m_ChunkLength = this.CHUNK_LENGTH;
            this.m_MinValue = double.NaN;
            this.m_MaxValue = double.NaN;
            this.m_HighValue = double.NaN;
            this.m_LowValue = double.NaN;
            this.m_Edge = new Edge(2, 1, EdgeType.NO_EDGE);
            return true;
        }

        /// <summary>
        /// Override point: the chunked searches call this at the end of the buffer and expect it to
        /// refill DataChunkBuffer in place, advance ChunkStartIndex and update ChunkLength,
        /// returning false when the record has no more data.
        /// </summary>
        public virtual bool ReadNextChunk()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Override point used by GetSafeData, FindEdgeCrossings and FindNextEdge(double, ...) to
        /// load a chunk containing the given absolute index; the base version throws.
        /// </summary>
        public virtual bool ReadWaveform(long signalIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Override point used by FindNextEdge(long, long, ...) to load chunkLength samples
        /// starting at chunkIndex; the base version throws.
        /// </summary>
        public virtual bool ReadWaveform(long chunkIndex, long chunkLength)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Base version throws NotSupportedException; subclasses supply the load.
        /// </summary>
        public virtual bool ReadWaveform()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Uses the stored m_Edge and starts just after the truncated position signalIndex. It
        /// first waits until the present edge has completed past its hysteresis level, then
        /// searches for the next crossing of m_Edge.Reference. It returns that crossing's type and
        /// writes nextEdgeIndex, or returns NO_EDGE when the record or chunk reads run out. With
        /// the default edge type NO_EDGE no crossing qualifies, so it returns NO_EDGE.
        /// </summary>
        public EdgeType FindNextEdge(double signalIndex, EdgeType presentEdgeType, ref double nextEdgeIndex)
        {
            EdgeType type = EdgeType.NO_EDGE;
            // For example, 5099.5 in a chunk starting at 5000 gives buffer index 100, the first
            // whole sample after the stored position.
            long index = ((long)signalIndex) - this.m_ChunkStartIndex + 1L;
            // An index equal to ChunkLength passes this check; the loop below then treats it as
            // the end of the chunk and reads the next one.
            if ((index < 0) || (index > this.m_ChunkLength))
            {
                if (!this.ReadWaveform((long)signalIndex))
                {
                    return EdgeType.NO_EDGE;
                }
                index = ((long)signalIndex) - this.m_ChunkStartIndex + 1L;
            }
            // The search limit is the record end expressed in buffer positions, so it is
            // recomputed after every chunk read.
            long searchEnd = this.m_RecordLength - this.m_ChunkStartIndex;
            bool levelReached = false;
            long bufferIndex = index;
            double previousValue = 0.0;
            bufferIndex = index;
            while (bufferIndex < searchEnd)
            {
                if (bufferIndex >= this.m_ChunkLength)
                {
                    if (!this.ReadNextChunk())
                    {
                        return EdgeType.NO_EDGE;
                    }
                    searchEnd = this.m_RecordLength - this.m_ChunkStartIndex;
                    bufferIndex = 0L;
                }
                // A present RISING edge is complete once a sample exceeds HighRef; any other
                // present type, including NO_EDGE, waits for a sample below LowRef.
                if (presentEdgeType == EdgeType.RISING)
                {
                    if (this.m_DataChunkBuffer[bufferIndex] > this.m_Edge.HighRef)
                    {
                        levelReached = true;
                        break;
                    }
                }
                else if (this.m_DataChunkBuffer[bufferIndex] < this.m_Edge.LowRef)
                {
                    levelReached = true;
                    break;
                }
                previousValue = this.m_DataChunkBuffer[bufferIndex];
                bufferIndex += 1L;
            }
            if (levelReached)
            {
                // The opposite direction is searched first; a present type other than FALLING
                // starts with a falling search.
                EdgeType searchEdgeType = EdgeType.FALLING;
                if (presentEdgeType == EdgeType.FALLING)
                {
                    searchEdgeType = EdgeType.RISING;
                }
                while (bufferIndex < searchEnd)
                {
                    if (bufferIndex >= this.m_ChunkLength)
                    {
                        if (!this.ReadNextChunk())
                        {
                            return EdgeType.NO_EDGE;
                        }
                        searchEnd = this.m_RecordLength - this.m_ChunkStartIndex;
                        bufferIndex = 0L;
                    }
                    // A crossing whose direction m_Edge.Type does not select is skipped. Once the
                    // signal goes past the far band level, the search switches direction, so only
                    // fully swung transitions are considered.
                    if ((searchEdgeType == EdgeType.RISING) && (this.m_DataChunkBuffer[bufferIndex] >= this.m_Edge.Reference))
                    {
                        if ((this.m_Edge.Type == EdgeType.BOTH) || (this.m_Edge.Type == EdgeType.RISING))
                        {
                            // previousValue keeps the sample before bufferIndex across chunk
                            // reads. It is 0.0 when the level was reached on the very first
                            // sample, because the first loop leaves before updating it.
                            double risingFraction = (this.m_Edge.Reference - previousValue) / (this.m_DataChunkBuffer[bufferIndex] - previousValue);
                            nextEdgeIndex = (this.ChunkStartIndex + bufferIndex) + risingFraction;
                            nextEdgeIndex--;
                            type = EdgeType.RISING;
                            break;
                        }
                        if (this.m_DataChunkBuffer[bufferIndex] > this.m_Edge.HighRef)
                            searchEdgeType = EdgeType.FALLING;
                    }
                    else if ((searchEdgeType == EdgeType.FALLING) && (this.m_DataChunkBuffer[bufferIndex] <= this.m_Edge.Reference))
                    {
                        if ((this.m_Edge.Type == EdgeType.BOTH) || (this.m_Edge.Type == EdgeType.FALLING))
                        {
                            double fallingFraction = (this.m_Edge.Reference - previousValue) / (this.m_DataChunkBuffer[bufferIndex] - previousValue);
                            nextEdgeIndex = (this.ChunkStartIndex + bufferIndex) + fallingFraction;
                            nextEdgeIndex--;
                            type = EdgeType.FALLING;
                            break;
                        }
                        if (this.m_DataChunkBuffer[bufferIndex] < this.m_Edge.LowRef)
                            searchEdgeType = EdgeType.RISING;
                    }
                    previousValue = this.m_DataChunkBuffer[bufferIndex];
                    bufferIndex += 1L;
                }
            }
            // NO_EDGE here means the level was never reached or no selected crossing followed
            // before searchEnd; nextEdgeIndex is then unchanged.
            return type;
        }
        /// <summary>
        /// Replaces the edge settings used by FindNextEdge(double, EdgeType, ref double); it
        /// returns true without checking the value.
        /// </summary>
        public bool SetEdgeReference(Edge objEdge)
        {
            this.m_Edge = objEdge;
            return true;
        }
    }
}
