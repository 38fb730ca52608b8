/*
 * Describes one element of a bus segment: its integer values, color index, direction flag, double
 * start and stop positions, and text.
 */
using System.Collections;

namespace AppFrameWork
{
    /// <summary>
    /// Single element of a bus segment.
    /// </summary>
    public interface IBusElement
    {
        int Data_10BitValue { get; set; }
        int Data_DeScrambledValue { get; set; }
        byte ColorIndex { get; set; }
        bool IsRightDirected { get; set; }
        double StartIndex { get; set; }
        double StopIndex { get; set; }
        string Data { get; set; }

        ArrayList GetResultTableArray();
    }
}
