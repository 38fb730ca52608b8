using System;
using System.Collections.Generic;

namespace PelvoTec.DataPoints
{
    /// <summary>
    /// Calibrated display values of one channel with the time span (10 ns ticks) they cover
    /// and the Y axis limits.
    /// </summary>
    [Serializable]
    public class ShortDisplayPoint
    {
        public List<double> DisplayDataChunk = new List<double>();
        public long AbsoluteStartTime { get; set; }
        public long AbsoluteEndTime { get; set; }
        public long StartDataLongTime { get; set; }
        public long EndDataLongTime { get; set; }
        public int YaxisMax { get; set; }
        public int YaxisMin { get; set; }
    }
}
