/*
 * Declares a bus segment that takes elements one at a time through AddBusElement and returns them
 * by integer position. It also maps a double position to a long row index and writes its last
 * chunk. Title, shape, colors, order and display format describe how the segment is shown.
 */
using System.Drawing;

namespace AppFrameWork
{
    /// <summary>
    /// Bus segment holding bus elements.
    /// </summary>
    public interface IBusSegment
    {
        string Title { get; set; }
        BusShape Bus_Shape { get; set; }
        string AssociatedWfm { get; set; }
        int Order { get; set; }
        Color BackColor { get; set; }
        Color ForeColor { get; set; }
        Color SelectColor { get; set; }
        BusDisplayFormat DisplayFormat { get; set; }

        long GetRowIndex(double index);
        void AddBusElement(IBusElement obj);
        IBusElement GetBusElement(int index);
        IBusElement GetBusElementIndexes(int index);
        int GetTotalElements();
        bool WriteLastChunck();
    }
}
