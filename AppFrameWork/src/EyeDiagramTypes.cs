using System.Collections.Generic;

namespace AppFrameWork
{
    /// <summary>
    /// One unit interval of a signal to overlay in an eye diagram: where it starts and ends.
    /// </summary>
    public class EyeUI
    {
        public double StartOfUI { get; set; }
        public double EndOfUI { get; set; }

        public EyeUI(double startOfUI, double endOfUI)
        {
            StartOfUI = startOfUI;
            EndOfUI = endOfUI;
        }
    }

    /// <summary>
    /// Voltage range of the plotted eye and the pixel rows it maps to.
    /// </summary>
    public class EyeDiagramVoltageLevelData
    {
        public double m_SignalMaxVoltage;
        public double m_SignalMinVoltage;
        public int m_SignalMaxVoltageIndex;
        public int m_SignalMinVoltageIndex;
    }

    /// <summary>
    /// A vertex of an eye mask region: X as a fraction of the UI, Y in volts.
    /// </summary>
    public class EyeDiagramMaskVertex
    {
        public double XCoordinate { get; set; }
        public double YCoordinate { get; set; }

        public EyeDiagramMaskVertex(double x, double y)
        {
            XCoordinate = x;
            YCoordinate = y;
        }
    }

    /// <summary>
    /// The mask regions of an eye diagram, each a list of vertices keyed by its mask id (from 1).
    /// </summary>
    public class EyeDiagramMaskVertexData
    {
        public Dictionary<int, List<EyeDiagramMaskVertex>> ListOfMaskVertex { get; private set; } = new Dictionary<int, List<EyeDiagramMaskVertex>>();

        public void AddVertexData(int maskId, double x, double y)
        {
            if (!ListOfMaskVertex.ContainsKey(maskId))
                ListOfMaskVertex.Add(maskId, new List<EyeDiagramMaskVertex>());
            ListOfMaskVertex[maskId].Add(new EyeDiagramMaskVertex(x, y));
        }
    }
}
