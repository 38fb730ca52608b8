/*
 * Holds a table's column headers, per-column widths and rows; the constructor creates each one
 * empty for callers to fill.
 */
using System.Collections;
using System.Collections.Generic;

namespace AppFrameWork
{
    public class SubTable
    {
        public List<string> ColumnHeaders;
        public ArrayList Rows;
        public List<int> ColumnWidth;

        public SubTable()
        {
            ColumnHeaders = new List<string>();
            ColumnWidth = new List<int>();
            Rows = new ArrayList();
        }
    }
}
