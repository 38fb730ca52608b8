/*
 * Loads a captured waveform, finds bursts of switching activity in it and measures the switching
 * periods inside a burst. ReadSignal must run first, because it fills m_Signal and trims its
 * sample buffer, and the edge searches and GetTimePeriods read samples and SampleRate through that
 * object. FindNextBurst_Optimized looks for a voltage swing and builds a threshold with hysteresis
 * through GetEdgeReference. It then fills the shared m_EdgeArray with crossings, which
 * FindAverageBitInterval and GetTimePeriods read afterwards. The power-cycle methods turn those
 * edges into periods in nanoseconds and derive from them an operating period, the spread of
 * drifted cycles and the mean length of runs of modulated cycles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TelroTra;
namespace QiDataModel
{
    public class QISignalLane 
    {
        #region Protected Variables
        /// <summary>
        /// Set by ReadSignal; the edge searches and GetTimePeriods dereference it, so ReadSignal
        /// has to be called before them.
        /// </summary>
        public ISignal m_Signal = null;
        /// <summary>
        /// When true, GetEdgeReference ignores the three selected-reference fields below and
        /// derives threshold and hysteresis from the measured high and low levels.
        /// </summary>
        public bool m_ProCalculateRefTypeAuto = true;
        public RefType m_PropSlectedReferenceType = RefType.Threshold;
        public double m_PropSelectedRefVoltage = 0.5;
        public double m_PropSelectedRefHysterisys = 0.1;
        /// <summary>
        /// Shared result buffer: the edge searches fill it through FindEdgeCrossings, and
        /// FindAverageBitInterval and GetTimePeriods read whatever the last search left here.
        /// </summary>
        public List<EdgeData> m_EdgeArray = new List<EdgeData>();
        #endregion
        #region Private Variables
        /// <summary>
        /// Reference edge used by the most recent edge search; it is rebuilt on every call to
        /// UpdateEdgeCrossings or UpdateEdgeCrossings_EdgeGapAsStopCondition.
        /// </summary>
        private Edge m_EdgeRef = null;
        #endregion
        #region Public Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public QISignalLane()
        {
            // Resets to auto reference mode with a 0.5 V threshold, 0.1 V hysteresis and an empty
            // edge list.
            m_ProCalculateRefTypeAuto = true;
            m_PropSlectedReferenceType = RefType.Threshold;
            m_PropSelectedRefVoltage = 0.50;
            m_PropSelectedRefHysterisys = 0.10;
            m_EdgeArray = new List<EdgeData>();
        }

        /// <summary>
        /// ReadSignal
        /// </summary>
        public void ReadSignal(string FilePath, int maxTimeInterval_ms = 45)
        {
            // Gets the signal object for the file from the framework's factory and loads its
            // waveform before the buffer is trimmed.
            m_Signal = FWAppObj.FWHost.SignalClassFactory.GetSignalObject(FilePath);
            m_Signal.Name = "QI Line";
            m_Signal.ReadWaveform();
            // The code treats SampleRate as seconds per sample, so this is the sample count
            // covering maxTimeInterval_ms; e.g. 45 ms at 1e-8 s per sample gives 45 / (1000 ×
            // 1e-8) = 4,500,000 samples.
            int iCapturedDatalength = (int)(maxTimeInterval_ms / (1000 * m_Signal.SampleRate));

            List<double> arrData = new List<double>();
            // A capture shorter than the window is kept whole rather than padded.
            if (m_Signal.DataChunkBuffer.Length < iCapturedDatalength)
                iCapturedDatalength = m_Signal.DataChunkBuffer.Length;

            for (int index = 0; index < iCapturedDatalength; index++)
            {
                arrData.Add(m_Signal.DataChunkBuffer[index]);
            }      
            // Replaces the buffer with the trimmed copy, so later searches see only the first
            // window.
            m_Signal.DataChunkBuffer = arrData.ToArray<double>();
        }

        /// <summary>
        /// Searches forward from dStIndex for the next burst of edges. On success it sets
        /// dStartOfNextBurst to the sample just past the burst's closing gap and dAvgBitInterval to
        /// the mean bit interval in samples. On failure it returns false, dAvgBitInterval stays 5.0
        /// and dStartOfNextBurst is left untouched.
        /// </summary>
        public bool FindNextBurst_Optimized(double dStIndex, out double dAvgBitInterval, ref double dStartOfNextBurst)
        {
            bool bRetVal = true;
            dAvgBitInterval = 5.0;
            try
            {
                long lStIndex = (long)dStIndex;
                long lSpIndex = m_Signal.RecordLength;
                // A swing of more than 0.4 V from the starting voltage is what counts as the
                // signal starting to move.
                double dVariationThreshold = 0.4;
                // Default retreat-from-peak threshold of 0.25 V; it also sets the minimum
                // peak-to-peak swing that a level window must show.
                double dhighLowdifference = 0.25;
                bool applyhighLowdifference = false;
                // If the forced-high setting parses as true, the threshold comes from the
                // configured value in millivolts; if that value fails to parse, it becomes 0,
                // since TryParse zeroes its out argument.
                bool.TryParse(FWAppObj.FWHost.PropertyBag.GetValue(PropertyItem.QI_APPSETTING_IsForcedHivalueEnabled.ToString()), out applyhighLowdifference);
                if (applyhighLowdifference)
                {
                    double.TryParse(FWAppObj.FWHost.PropertyBag.GetValue(PropertyItem.QI_APPSETTING_Hivalue.ToString()), out dhighLowdifference);
                    dhighLowdifference = dhighLowdifference / 1000.0;  // conver volatage from mv 
                }
                double dStartVoltage = m_Signal.GetSafeData(lStIndex);
                double dCurDiff = 0.0;
                double dCurAbsDiff = 0.0;

                // 3.333 µs and 5 µs converted to sample counts; at 1e-8 s per sample these are
                // 333.3 and 500 samples.
                double dHalfBitLength = 3.3333333333333333e-06 / m_Signal.SampleRate;
                double dbitLength = 5e-06 / m_Signal.SampleRate;

                int sampleCountForWAAvg = 100;
                List<EdgeData> edgetimings_for_test = new List<EdgeData>();
                bool dumpedges = false;
                if (dumpedges)
                {
                    List<EdgeData> edgetimings = new List<EdgeData>();
                    Edge edge1 = GetEdgeReference(m_Signal.HighValue, m_Signal.LowValue);
                    int count = 0;
                    if (!m_Signal.FindEdgeCrossings(10000, edge1, ref edgetimings, ref count))
                    {
                    }
                    double fs = m_Signal.SampleRate;
                    for (int i = 2; i < edgetimings.Count; i++)
                    {
                        double del = edgetimings[i].EdgeValue - edgetimings[i - 2].EdgeValue;
                        double freq = 1 / (del * fs);
                        string ss = ModuleHelper.FormatNumber(freq, Units.kHz);
                        FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, ss);
                    }
                }
                EdgeType tracking_Type = EdgeType.NO_EDGE;
                double dhighest = 0;
                double dlowest = 0;
                long lvr_index = 0;

                bool bfoundBurstAlready = false;

                // A start index outside the record fails at once without searching.
                if (dStIndex >= 0 && dStIndex < lSpIndex)
                {
                    while (!bfoundBurstAlready)
                    {
                        bool bIsFound = false;
                        dStartVoltage = m_Signal.GetSafeData(lStIndex);

                        tracking_Type = EdgeType.NO_EDGE;
                        // Each pass re-arms the scan from lStIndex. It waits for a 0.4 V departure
                        // from the start voltage and picks the direction from its sign. It then
                        // follows the peak or trough until the signal falls back from it by more
                        // than dhighLowdifference, and that sample becomes lvr_index.
                        for (long sample = lStIndex; sample < lSpIndex; sample++)
                        {
                            double vout = m_Signal.GetSafeData(sample);
                            dCurDiff = vout - dStartVoltage;
                            dCurAbsDiff = Math.Abs(dCurDiff);
                            if (tracking_Type == EdgeType.RISING)
                            {
                                dhighest = Math.Max(dhighest, vout);
                                dCurDiff = dhighest - vout;
                                if (dCurDiff > dhighLowdifference)
                                {
                                    lvr_index = sample;
                                    bIsFound = true;
                                    break;
                                }
                            }
                            else if (tracking_Type == EdgeType.FALLING)
                            {
                                dlowest = Math.Min(dlowest, vout);
                                dCurDiff = vout - dlowest;
                                if (dCurDiff > dhighLowdifference)
                                {
                                    lvr_index = sample;
                                    bIsFound = true;
                                    break;
                                }
                            }
                            else
                            {
                                if (dCurAbsDiff > dVariationThreshold)
                                {
                                    if (vout > dStartVoltage)
                                        tracking_Type = EdgeType.RISING;
                                    else
                                        tracking_Type = EdgeType.FALLING;
                                    // Peak and trough restart at the crossing sample, so the
                                    // retreat is measured from the extreme of this excursion only.
                                    dhighest = vout; dlowest = vout;
                                }
                            }
                        }
                        // No qualifying excursion before RecordLength ends the search with
                        // failure.
                        if (!bIsFound)
                        {
                            bRetVal = false;
                            break;
                        }

                        // Opens a window from half a bit before the turning point; with 333
                        // samples per half bit and lvr_index 10,000, this gives lStIndex 9,667 and
                        // lvr_index 10,333.
                        lStIndex = lvr_index - (long)dHalfBitLength;
                        lvr_index = lvr_index + (long)dHalfBitLength;

                        if (lStIndex < 0) lStIndex = 0;
                        if (lvr_index < 0) lvr_index = 0;


                        // The level window runs 20 bit lengths past lvr_index, e.g. 10,333 + 20 ×
                        // 500 = 20,333; its minimum and maximum become the trial low and high.
                        long sampleIndex = lvr_index + 20 * (long)dbitLength;
                        dStartVoltage = m_Signal.GetSafeData(lvr_index);
                        dlowest = dStartVoltage;
                        dhighest = dStartVoltage;

                        for (long i = lvr_index; i < sampleIndex; i++)
                        {
                            double W = m_Signal.GetSafeData(i);
                            dlowest = Math.Min(dlowest, W);
                            dhighest = Math.Max(dhighest, W);
                        }


                        dCurAbsDiff = Math.Abs(dhighest - dlowest);

                        // Only a window whose peak-to-peak swing exceeds the threshold is tested
                        // for edges; otherwise the scan resumes at the end of the window.
                        if (dCurAbsDiff > dhighLowdifference)
                        {
                            m_EdgeArray.Clear();
                            UpdateEdgeCrossings(dhighest, dlowest, lStIndex, sampleIndex);
                            // Between 11 and 499 edges in the window makes a candidate burst;
                            // fewer or more resumes the scan at the end of the window.
                            if (m_EdgeArray.Count > 10 && m_EdgeArray.Count < 500)
                            {
                                double High = 0;
                                double Low = 0;
                                // Refines the levels over the window through ModuleHelper before
                                // the open-ended edge search.
                                ModuleHelper.CalculateVHighVLow(m_Signal, lvr_index, sampleIndex, dlowest, dhighest, out High, out Low);

                                // Edge gap that ends the burst: three truncated half-bit counts,
                                // e.g. 3 × 333 = 999 samples.
                                long dEdgeGapForStopCondition = 3 * (long)dHalfBitLength;
                                m_EdgeArray.Clear();
                                // Searches from lStIndex without an end index, passing the gap to
                                // the edge search as its stop condition.
                                UpdateEdgeCrossings_EdgeGapAsStopCondition(Low, High, lStIndex, dEdgeGapForStopCondition);
                                // More than 100 edges confirms a burst, which also gives
                                // FindAverageBitInterval the 100 entries it indexes.
                                if (m_EdgeArray.Count > 100)
                                {
                                    // The next search starts one stop gap after the burst's last
                                    // edge, e.g. a last edge at 80,000 with a 999-sample gap gives
                                    // 80,999.
                                    dStartOfNextBurst = m_EdgeArray[m_EdgeArray.Count - 1].EdgeValue + dEdgeGapForStopCondition;
                                    bfoundBurstAlready = true;
                                    dAvgBitInterval = this.FindAverageBitInterval();
                                    break;
                                }
                                else if(m_EdgeArray.Count>0)
                                {
                                    // A run of 1 to 100 edges is not taken as a burst, and the
                                    // scan resumes one stop gap after its last edge.
                                    lStIndex = ((long)m_EdgeArray[m_EdgeArray.Count - 1].EdgeValue + dEdgeGapForStopCondition);
                                    continue;
                                }
                                else
                                {
                                    // No edges at all with the refined levels ends the search with
                                    // failure.
                                    bRetVal = false;
                                    break;
                                }
                            }
                            else
                            {
                                lStIndex = (sampleIndex);
                                continue;
                            }
                        }
                        else
                        {
                            lStIndex = (sampleIndex);
                            continue;
                        }                    
                    }

                    if (edgetimings_for_test.Count > sampleCountForWAAvg)
                    {
                        double tHigh = double.NaN;
                        double tLow = double.NaN;
                        double High = 0.0;
                        double Low = 0.0;
                        long sStart = 0;
                        long sEnd = 0;
                        double W = m_Signal.GetSafeData(sStart);
                        tHigh = W;
                        tLow = W;

                        for (long i = sStart; i < sEnd; i++)
                        {
                            W = m_Signal.GetSafeData(i);
                            tHigh = Math.Max(tHigh, W);
                            tLow = Math.Min(tLow, W);
                        }

                        ModuleHelper.CalculateVHighVLow(m_Signal, sStart, sEnd, tLow, tHigh, out Low, out High);

                        UpdateEdgeCrossings(High, Low, sStart, sEnd);

                        if (m_EdgeArray.Count > sampleCountForWAAvg)
                        {
                            dAvgBitInterval = this.FindAverageBitInterval();
                        }
                        else
                        {
                            bRetVal = false;
                        }
                    }
                }
                else
                {
                    bRetVal = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and reported as false.
                bRetVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB_PD_Lane : FindNextBurst_New() -> ", ex);
            }

            return bRetVal;
        }

        /// <summary>
        /// UpdateEdgeCrossings
        /// </summary>
        public bool UpdateEdgeCrossings(double dHigh, double dLow, long lStIndex, long lSpIndex)
        {
            bool bRetVal = true;

            try
            {
                // Builds the reference from the given high and low, then has the signal collect
                // crossings between the two indices into m_EdgeArray; callers in this class clear
                // the array first. The method returns false only if this throws.
                m_EdgeRef = GetEdgeReference(dHigh, dLow);
                m_Signal.FindEdgeCrossings(lStIndex, lSpIndex, m_EdgeRef, ref m_EdgeArray);
                DumpEdges();
            }
            catch (Exception ex)
            {
                bRetVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB_PD_Lane : UpdateEdgeCrossings() -> ", ex);
            }

            return bRetVal;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// DumpEdges
        /// </summary>
        private void DumpEdges()
        {
            bool bEnable = false;
            if (bEnable)
            {
                using (System.IO.StreamWriter writer = new System.IO.StreamWriter("C:\\Temp\\Edges.csv"))
                {   
                    for (int index = 0; index < m_EdgeArray.Count; index++)
                    {
                        writer.WriteLine(index + "," + m_EdgeArray[index].Type.ToString() + "," + m_EdgeArray[index].EdgeValue.ToString());
                    }
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// GetEdgeReference
        /// </summary>
        private Edge GetEdgeReference(double dHigh, double dLow)
        {
            // Setting default for case 1
            Edge refEdge = new Edge(0.60, 0.2, EdgeType.BOTH);
            // Example for auto mode: high 1.0 V and low 0.2 V give a 0.6 V threshold with 0.12 V
            // hysteresis.
            double dhalfVout1 = dLow + (dHigh - dLow) / 2.0;
            double dHysterisis = (dHigh - dLow) * 0.15;
            if (m_ProCalculateRefTypeAuto == true)
            {
                //Case-1: if DynamicReference is true  ->> Ref = (Higih + Low)/2 & Hysterisis = 15% of effective (high -  low)
                refEdge = new Edge(dhalfVout1, dHysterisis, EdgeType.BOTH);
            }
            else
            {
                // With the constructor defaults this yields a 0.5 V threshold and 0.1 V
                // hysteresis; any other reference type also passes the measured high and low to
                // Edge.
                if (m_PropSlectedReferenceType == RefType.Threshold)
                {
                    //this is Case-2   Ref = Ref (User Set) Hysterisis = User Set
                    refEdge = new Edge(m_PropSelectedRefVoltage, m_PropSelectedRefHysterisys, EdgeType.BOTH);
                }
                else
                {
                    //this is Case-3 RefMin = Case1-Ref+Ref% (ref - ref%)
                    refEdge = new Edge(m_PropSelectedRefVoltage, m_PropSelectedRefHysterisys, dHigh, dLow, EdgeType.BOTH);
                }
            }
            return refEdge;
        }
        private bool UpdateEdgeCrossings_EdgeGapAsStopCondition(double dHigh, double dLow, long lStIndex, long dEdgeGapForStopCondition)
        {
            bool bRetVal = true;

            try
            {
                // Same as UpdateEdgeCrossings but with no end index: the search runs from lStIndex
                // with dEdgeGapForStopCondition handed to FindEdgeCrossings.
                m_EdgeRef = GetEdgeReference(dHigh, dLow);
                m_Signal.FindEdgeCrossings(lStIndex, m_EdgeRef, ref m_EdgeArray, dEdgeGapForStopCondition);
                DumpEdges();
            }
            catch (Exception ex)
            {
                bRetVal = false;
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB_PD_Lane : UpdateEdgeCrossings() -> ", ex);
            }

            return bRetVal;
        }
        private double FindAverageBitInterval()
        {
            // If the first loop throws on a list shorter than 60 edges, 5.0 is returned; a throw
            // in the second loop returns the maximum gap found so far.
            double dAvtgBitInt = 5.0;
            int istartCounter = 50;
            double dmaxTimeDist = 0.0;
            double dtimeDist = 0.0;
            try
            {

                // Edges 49 to 59 give ten gaps, and their maximum becomes the first estimate of
                // one bit interval in samples.
                for (int i = istartCounter; i < istartCounter + 10; i++)
                {
                    dtimeDist = m_EdgeArray[i].EdgeValue - m_EdgeArray[i - 1].EdgeValue;
                    dmaxTimeDist = Math.Max(dmaxTimeDist, dtimeDist);
                }

                dAvtgBitInt = dmaxTimeDist;

                double dSumBitIntervals = 0.0;
                int ltimecount = 0;

                // Only gaps within ±15% of that maximum count, e.g. a maximum of 500 samples
                // accepts 425 to 575.
                double low = dmaxTimeDist * 0.85;
                double high = 1.15 * dmaxTimeDist;
                // Scans the gaps between edges 49 and 99, so at least 100 edges are needed.
                for (int i = istartCounter; i < 100; i++)
                {
                    dtimeDist = m_EdgeArray[i].EdgeValue - m_EdgeArray[i - 1].EdgeValue;

                    if (dtimeDist >= low && dtimeDist <= high)
                    {
                        dSumBitIntervals += dtimeDist;
                        ltimecount++;
                    }
                }
                // With fewer than two accepted gaps, the maximum itself is returned.
                if (ltimecount > 1)
                {
                    dAvtgBitInt = dSumBitIntervals / ltimecount;
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB_PD_Lane : FindAverageBitInterval() -> ", ex);
            }
            return dAvtgBitInt;
        }
        #endregion

        #region Power Cycle Features
        public List<PowerCycleTimeperiod> GetTimePeriods()
        {
            // Converts the edges into whole periods measured between successive edges of the same
            // type as edge 0; an empty edge list returns an empty list.
            List<PowerCycleTimeperiod> powercycles = new List<PowerCycleTimeperiod>();
            if (m_EdgeArray.Count > 0)
            {
                int cycleCount = 0;

                EdgeData prevCyclerisingedge = m_EdgeArray[0];
                EdgeData prevCycleedge = m_EdgeArray[0];
                PowerCycleTimeperiod onepowerCycle = new PowerCycleTimeperiod();
                double timeDiff = 0.0;
                for (int index = cycleCount + 1; index < m_EdgeArray.Count; index++)
                {

                    // When the type changes, the time since the previous edge is converted to
                    // nanoseconds. If it is under 2439 ns, this edge is skipped and cannot close a
                    // period, though it still becomes the new previous edge.
                    if (m_EdgeArray[index].Type != prevCycleedge.Type)
                    {
                        timeDiff = (m_EdgeArray[index].EdgeValue - prevCycleedge.EdgeValue) * m_Signal.SampleRate * 1000000000.0;
                        prevCycleedge = m_EdgeArray[index];
                        if (timeDiff < 2439)
                            continue;
                    }

                    // An edge of edge 0's type closes a period; e.g. at 1e-8 s per sample, edges
                    // at samples 0 (rising), 1000 (falling) and 2000 (rising) give one period of
                    // 2000 × 1e-8 × 1e9 = 20,000 ns.
                    if (m_EdgeArray[index].Type == prevCyclerisingedge.Type)
                    {
                        onepowerCycle = new PowerCycleTimeperiod();

                        onepowerCycle.TimePeriod_ns = (m_EdgeArray[index].EdgeValue - prevCyclerisingedge.EdgeValue) * m_Signal.SampleRate * 1000000000.0;
                        // Start and end times are in seconds, while the period itself is in
                        // nanoseconds.
                        onepowerCycle.PeriodStartTime = prevCyclerisingedge.EdgeValue * m_Signal.SampleRate;
                        onepowerCycle.PeriodEndTime = m_EdgeArray[index].EdgeValue * m_Signal.SampleRate;
                        powercycles.Add(onepowerCycle);
                        prevCyclerisingedge = m_EdgeArray[index];
                    }
                }
            }
            return powercycles;
        }
        // Get the average value of the first ten cycle periods
        public double GetoperatingFreq(List<PowerCycleTimeperiod> powerCycles)
        {
            double operatingFreq = 0.0;
            List<double> dPowerCyleList = new List<double>();
            // More than 50 periods are required, otherwise 0 is returned; the result is in
            // nanoseconds because it averages TimePeriod_ns.
            if (powerCycles.Count > 50)
            {
                for (int j = 0; j < 10; j++)
                    dPowerCyleList.Add(powerCycles[j].TimePeriod_ns);
                operatingFreq = dPowerCyleList.Average();
            }
            return operatingFreq;
        }
        //get the average of the drift cycles
        public void GetFrequencyModulationDepth(int operFreqDiffer_ns,
                                                     out double AvgCycleDiff,
                                                     out double StndDeviation_upper, out double StndDeviation_lower)
        {
            //Initialization
            AvgCycleDiff = 0;
            StndDeviation_upper = 0;
            StndDeviation_lower = 0;
            // Recomputes the periods from the current m_EdgeArray, so the result reflects the last
            // edge search.
            List<PowerCycleTimeperiod> TimePeriodInfo = GetTimePeriods();
            double dOperatingFreq = GetoperatingFreq(TimePeriodInfo);


            // Periods within ±2 ns of the operating period plus operFreqDiffer_ns count as
            // undrifted; e.g. 10,000 ns with offset 0 gives a band of 9,998 to 10,002 ns. With 50
            // or fewer periods the operating period is 0, so the band centres on operFreqDiffer_ns
            // alone.
            double dMinAvgFreq = dOperatingFreq + operFreqDiffer_ns - 2;
            double dMaxAvgFreq = dOperatingFreq + operFreqDiffer_ns + 2;
            List<double> dDriftCyle_Up = new List<double>();
            List<double> dDriftCyle_Down = new List<double>();
            for (int i = 0; i < TimePeriodInfo.Count; i++)
            {
                if (TimePeriodInfo[i].TimePeriod_ns > dMaxAvgFreq)
                    dDriftCyle_Up.Add(TimePeriodInfo[i].TimePeriod_ns);
                if (TimePeriodInfo[i].TimePeriod_ns < dMinAvgFreq)
                    dDriftCyle_Down.Add(TimePeriodInfo[i].TimePeriod_ns);
            }
            // All three outputs stay 0 unless cycles drifted both above and below the band;
            // AvgCycleDiff is then the mean of the longer cycles minus the mean of the shorter
            // ones.
            if (dDriftCyle_Down.Count > 0 && dDriftCyle_Up.Count > 0)
            {
                StndDeviation_upper = GetStandardDeviation(dDriftCyle_Up);
                StndDeviation_lower = GetStandardDeviation(dDriftCyle_Down);
                AvgCycleDiff = dDriftCyle_Up.Average() - dDriftCyle_Down.Average();
            }

        }
        public double GetStandardDeviation(List<double> dPowerCyleList)
        {
            double dStandardDeviation = 0.0;
            // Sample standard deviation with n − 1 in the divisor: {1, 3} has mean 2, squared
            // deviations 1 and 1, variance 2 / 1 = 2 and result √2 ≈ 1.414.
            double val = dPowerCyleList.Sum() / dPowerCyleList.Count;
            List<double> diffSqr = new List<double>();
            for (int i = 0; i < dPowerCyleList.Count; i++)
            {
                diffSqr.Add(Math.Pow(dPowerCyleList[i] - val, 2));
            }
            // A one-element list divides 0.0 by 0 here and gives NaN.
            double dSumDiffSqr = diffSqr.Sum() / (diffSqr.Count - 1);
            dStandardDeviation = Math.Sqrt(dSumDiffSqr);
            return dStandardDeviation;
        }
        /// <summary>
        /// Averages the lengths of runs of modulated cycles. A run starts where IsValidFSKmod
        /// confirms a crossing of the threshold and ends at the first cycle back on the other side.
        /// The integer mean run length is returned, or 0 when no run closed.
        /// </summary>
        public int GetCyclesPerBitCount(List<PowerCycleTimeperiod> powerCycles, double dOperatingPointFreq, bool IsPositivePolarity, int Depth)
        {
            // 1. OperationPointFreq //
            int iDriftValue = -15;
            double imodFreq = 0.0;
            // The offset in nanoseconds follows polarity and depth: negative polarity raises the
            // threshold by 15, 30, 60 or 125 for depths 0 to 3, and positive polarity lowers it by
            // the same amounts. Any other depth keeps −15 for either polarity.
            if (!IsPositivePolarity && Depth == 0)
                iDriftValue = 15;
            else if (!IsPositivePolarity && Depth == 1)
                iDriftValue = 30;
            else if (IsPositivePolarity && Depth == 1)
                iDriftValue = -30;
            else if (!IsPositivePolarity && Depth == 2)
                iDriftValue = 60;
            else if (IsPositivePolarity && Depth == 2)
                iDriftValue = -60;
            else if (!IsPositivePolarity && Depth == 3)
                iDriftValue = 125;
            else if (IsPositivePolarity && Depth == 3)
                iDriftValue = -125;

            // e.g. an operating period of 10,000 ns with positive polarity and depth 1 gives a
            // threshold of 9,970 ns, and the modulated cycles are those shorter than it.
            imodFreq = dOperatingPointFreq + iDriftValue;
            int TotalCountofcycles = 0;
            List<List<PowerCycleTimeperiod>> CyclesBetweenModulation = new List<List<PowerCycleTimeperiod>>();
            List<PowerCycleTimeperiod> temp_perCyleBetweenMod = new List<PowerCycleTimeperiod>();
            // 2. get the modualtion cycles//

            bool imodfreq_detection = false; ;
            for (int i = 0; i < powerCycles.Count; i++)
            {
                if (!IsPositivePolarity)
                {
                    //1. find a drift
                    if (!imodfreq_detection && powerCycles[i].TimePeriod_ns > imodFreq)
                    {
                        if (IsValidFSKmod(powerCycles, i, imodFreq, IsPositivePolarity))
                            imodfreq_detection = true;
                    }
                }
                else
                {
                    if (!imodfreq_detection && powerCycles[i].TimePeriod_ns < imodFreq)
                    {
                        if (IsValidFSKmod(powerCycles, i, imodFreq, IsPositivePolarity))
                            imodfreq_detection = true;
                    }
                }
                // Runs in the same iteration as detection, so the crossing cycle itself is the
                // first one added to the run.
                if (imodfreq_detection)
                {
                    // fill the list //

                    if (!IsPositivePolarity)
                    {
                        if (powerCycles[i].TimePeriod_ns > imodFreq)
                            temp_perCyleBetweenMod.Add(powerCycles[i]);
                        else //2. add the value to the existing list till we find another modulation value//and reset the list	
                        {

                            //do the calculation out side
                            CyclesBetweenModulation.Add(temp_perCyleBetweenMod);
                            temp_perCyleBetweenMod = new List<PowerCycleTimeperiod>();
                            imodfreq_detection = false;
                        }
                    }
                    else
                    {
                        if (powerCycles[i].TimePeriod_ns < imodFreq)
                            temp_perCyleBetweenMod.Add(powerCycles[i]);
                        else //2. add the value to the existing list till we find another modulation value//and reset the list	
                        {

                            //do the calculation out side
                            CyclesBetweenModulation.Add(temp_perCyleBetweenMod);
                            temp_perCyleBetweenMod = new List<PowerCycleTimeperiod>();
                            imodfreq_detection = false;
                        }
                    }
                }
            }
            // Only closed runs are counted; a run still open when the list ends was never added.
            for (int i = 0; i < CyclesBetweenModulation.Count; i++)
            {
                TotalCountofcycles += CyclesBetweenModulation[i].Count;
            }
            if (CyclesBetweenModulation.Count == 0)
                return 0;
            // Integer division truncates, e.g. runs of 120 and 131 cycles give 251 / 2 = 125.
            return (TotalCountofcycles / CyclesBetweenModulation.Count);
        }
        /// <summary>
        /// Confirms a modulation start: the 100 cycles from istartindex must all lie on the
        /// modulated side of imodFreq, meaning none below it for negative polarity and none above
        /// it for positive. Fewer than 101 cycles from istartindex to the end of the list fails.
        /// </summary>
        public bool IsValidFSKmod(List<PowerCycleTimeperiod> powerCycles, int istartindex, double imodFreq, bool positivePolarity)
        {
            bool bRetVal = true;
            if (istartindex + 100 < powerCycles.Count)
            {
                for (int i = istartindex; i < istartindex + 100; i++)
                {
                    if (!positivePolarity)
                    {
                        if (powerCycles[i].TimePeriod_ns < imodFreq)
                            bRetVal = false;
                    }
                    else
                    {
                        if (powerCycles[i].TimePeriod_ns > imodFreq)
                            bRetVal = false;
                    }
                }
            }
            else
                bRetVal = false;
            return bRetVal;
        }
        #endregion 
    }
}
