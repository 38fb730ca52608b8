using System;
using System.Collections.Generic;

namespace PelvoTec
{
    /// <summary>
    /// Raw samples taken from one buffer for display, with the tick times of the first and the
    /// last sample.
    /// </summary>
    [Serializable]
    public class ShortDisplayChunk
    {
        public List<short> DisplayDataChunk = new List<short>();
        public long StartLongTime;
        public long EndLongTime;

        /// <summary>
        /// Reduces count values from start to about numberOfPoints: each bucket gives its minimum
        /// and maximum in time order. Fewer values than asked for are returned unchanged.
        /// </summary>
        public static List<short> Decimate(IList<short> source, int start, int count, int numberOfPoints)
        {
            List<short> result = new List<short>();
            if (count <= numberOfPoints)
            {
                for (int i = start; i < start + count; i++)
                    result.Add(source[i]);
                return result;
            }
            int buckets = Math.Max(1, numberOfPoints / 2);
            double bucketSize = (double)count / buckets;
            for (int b = 0; b < buckets; b++)
            {
                int from = start + (int)(b * bucketSize);
                int to = start + (int)((b + 1) * bucketSize);
                if (to > start + count) to = start + count;
                if (to <= from) continue;
                int iMin = from, iMax = from;
                for (int i = from + 1; i < to; i++)
                {
                    if (source[i] < source[iMin]) iMin = i;
                    if (source[i] > source[iMax]) iMax = i;
                }
                result.Add(source[Math.Min(iMin, iMax)]);
                result.Add(source[Math.Max(iMin, iMax)]);
            }
            return result;
        }
    }
}
