using System.Collections.Generic;

namespace AppFrameWork
{
    /// <summary>
    /// Edge reference used to find crossings on a signal: a reference level with its hysteresis band
    /// (HighRef = Reference + Hysterisis, LowRef = Reference - Hysterisis unless given) and the edge
    /// kind looked for.
    /// </summary>
    public class Edge
    {
        public double Reference { get; set; }
        public double Hysterisis { get; set; }
        public double HighRef { get; set; }
        public double LowRef { get; set; }
        public EdgeType Type { get; set; }

        public Edge(double reference, double hysterisis, EdgeType type)
            : this(reference, hysterisis, reference + hysterisis, reference - hysterisis, type)
        {
        }

        public Edge(double reference, double hysterisis, double highRef, double lowRef, EdgeType type)
        {
            Reference = reference;
            Hysterisis = hysterisis;
            HighRef = highRef;
            LowRef = lowRef;
            Type = type;
        }
    }

    /// <summary>
    /// One edge crossing found on a signal: where it lies (index or time) and its direction.
    /// </summary>
    public class EdgeData
    {
        public double EdgeValue { get; set; }
        public EdgeType Type { get; set; }

        public EdgeData(double edgeValue, EdgeType type)
        {
            EdgeValue = edgeValue;
            Type = type;
        }
    }

    /// <summary>
    /// A legend entry of a signal plot.
    /// </summary>
    public class Legends
    {
    }

    /// <summary>
    /// Where one group of QD samples lies in a .gwfm file: its first and last time stamps, the QD
    /// voltage, the file offset of the group and its sample count.
    /// </summary>
    public class QDDetails
    {
        public double QDGroupStartTime { get; set; }
        public double QDGroupStopTime { get; set; }
        public double QDVolt { get; set; }
        public double QDVoltInOhm { get; set; }
        public int QDGroupFileOffset { get; set; }
        public int QDGroupSize { get; set; }

        public QDDetails(double groupFirstTs, double groupLastTs, double qdVolt, double qdVoltInOhm, int fileOffset, int sampleCount)
        {
            QDGroupStartTime = groupFirstTs;
            QDGroupStopTime = groupLastTs;
            QDVolt = qdVolt;
            QDVoltInOhm = qdVoltInOhm;
            QDGroupFileOffset = fileOffset;
            QDGroupSize = sampleCount;
        }
    }
}
