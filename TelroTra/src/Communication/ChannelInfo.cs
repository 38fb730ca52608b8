using System.Collections.Generic;
using System.Linq;

using TeldeVio;
using AppFrameWork;

namespace TelroTra.Communication
{
    /// <summary>
    /// Statistics for one oscilloscope channel; the constructor fills in the defaults, and nothing
    /// in this file keeps the statistics consistent with Data.
    /// </summary>
    public class ChannelInfo
    {
        /// <summary>
        /// Current channel
        /// </summary>
        public int ChannelNumber { get; set; }

        /// <summary>
        /// Maximum count of repeated value
        /// </summary>
        public int MaxRepeatedADCCount { get; set; }

        /// <summary>
        /// Maximum value of channel data
        /// </summary>
        public int MaxADCValue { get; set; }

        /// <summary>
        /// Minimum value of channel data
        /// </summary>
        public int MinADCValue { get; set; }

        /// <summary>
        /// Average value of channel data
        /// </summary>
        public double AvgADCValue { get; set; }

        /// <summary>
        /// Capture channel data as list.
        /// </summary>
        public List<int> Data { get; set; }

        /// <summary>
        /// Raw data string collected from the Oscilloscope.
        /// </summary>
        public string RawDataStringFormate { get; set; }

        /// <summary>
        /// Total number of data captured from the oscilloscoppe.
        /// </summary>
        public int TotalRawData { get; set; }
        public ChannelInfo()
        {
            // Data starts as an empty list rather than null, so callers can add to it without
            // checking first.
            this.Data = new List<int>();
            ChannelNumber = 0;
            MaxADCValue = 0;
            MinADCValue = 0;
            AvgADCValue = 0;
            // The raw string starts null, not empty, so readers must check for null before using
            // it.
            RawDataStringFormate = null;
            TotalRawData = 0;
        }        
    }
}
