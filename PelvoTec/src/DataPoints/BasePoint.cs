using System;

namespace PelvoTec.DataPoints
{
    /// <summary>
    /// One plotted point: time in seconds and the calibrated value.
    /// </summary>
    [Serializable]
    public class BasePoint
    {
        public double TimeStampInSeconds { get; set; }
        public double Value { get; set; }

        public BasePoint(double time, double value)
        {
            TimeStampInSeconds = time;
            Value = value;
        }
    }
}
