using System.Collections.Generic;
using System.Linq;

namespace AppFrameWork
{
    /// <summary>
    /// One linear segment of an ADC channel calibration: code = Gradient * value + Offset for codes
    /// between dStartVal and dStopVal.
    /// </summary>
    [System.Serializable]
    public class Gradientinfo
    {
        public double Gradient;
        public double dStartVal;
        public double dStopVal;
        public double Offset;

        public Gradientinfo(double gradient, double startVal, double stopVal, double offset)
        {
            Gradient = gradient;
            dStartVal = startVal;
            dStopVal = stopVal;
            Offset = offset;
        }
    }

    /// <summary>
    /// Calibration of one measurement channel: its gradient segments keyed by their start value and a
    /// constant offset.
    /// </summary>
    public class CalibrationData
    {
        public MeasurementChannels Channel { get; private set; }
        public Dictionary<int, Gradientinfo> Gradient { get; set; }
        public double ConstantOffset { get; set; }

        /// <summary>
        /// Mean gradient over all segments; 0 when there are none.
        /// </summary>
        public double AvgGradient
        {
            get
            {
                if (Gradient == null || Gradient.Count == 0)
                    return 0;
                return Gradient.Values.Average(x => x.Gradient);
            }
        }

        public CalibrationData(MeasurementChannels channel, double constantOffset)
        {
            Channel = channel;
            ConstantOffset = constantOffset;
            Gradient = new Dictionary<int, Gradientinfo>();
        }
    }

    /// <summary>
    /// One entry of the real-time debug record: the tick it was taken at and either a decoded packet
    /// or an ADC chunk. m_RawData collects the raw ADC frames for the debug dump.
    /// </summary>
    public class DebugData
    {
        public static List<List<byte>> m_RawData = new List<List<byte>>();
        public long m_TimeStamp;
        public QIPktData m_QIPkt;
        public RTDataChunk m_DataChunk;

        public DebugData(long timeStamp, QIPktData qiPkt)
        {
            m_TimeStamp = timeStamp;
            m_QIPkt = qiPkt;
        }

        public DebugData(long timeStamp, RTDataChunk dataChunk)
        {
            m_TimeStamp = timeStamp;
            m_DataChunk = dataChunk;
        }
    }

    /// <summary>
    /// Time from a packet to its neighbouring Qi packet: the neighbour's index and the difference in ticks.
    /// </summary>
    [System.Serializable]
    public class PacketTimeDifference
    {
        public int index;
        public long TimeDifference;
    }

    /// <summary>
    /// A decoded header or payload field of a packet, with its sub-fields.
    /// </summary>
    [System.Serializable]
    public class HeaderElement
    {
        public string sBitIndex = "";
        public string sFieldType = "";
        public string sRawData = "";
        public string sDecodedValue = "";
        public string sDescription = "";
        public List<HeaderElement> Childelement = null;
        public HeaderElement()
        {
            sBitIndex = "";
            sFieldType = "";
            sRawData = "";
            sDecodedValue = "";
            sDescription = "";
            Childelement = new List<HeaderElement>();
        }
    }
}
