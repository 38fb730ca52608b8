/*
 * Declares a table of results whose columns are defined by ResultsColumnMetaData entries. Rows are
 * ArrayLists that are added, edited, swapped, read or removed by int index, while the total row
 * count is a long. A backing file is created and closed, the last chunk is saved on its own, and a
 * double signal index can be mapped to a bus row.
 */
using System.Collections;
using System.Collections.Generic;

namespace AppFrameWork
{
    /// <summary>
    /// Table of results stored in chunks.
    /// </summary>
    public interface IResultsTable
    {
        bool IsBusResult { get; set; }
        long ChunkLength { get; set; }
        List<ResultsColumnMetaData> ColumsMetaData { get; set; }
        string DisplayName { get; set; }
        string Name { get; set; }
        int PARTIAL_CHUNK_COUNT { get; set; }
        string RefFileName { get; set; }

        bool AddColumnMetaData(ResultsColumnMetaData metaData);
        bool AddRowData(ArrayList rowData);
        bool EditRowData(ArrayList rowData, int index);
        bool CloseFile();
        bool CreateFile();
        long GetBusRowIndex(double signalIndex);
        ArrayList GetTableRow(int index);
        long GetTotalRows();
        bool SaveLastChunk();
        bool Interchange(int index1, int index2);
        bool RemoveAll(ArrayList rowData);
        bool RemoveRowData(ArrayList rowData, int index);
    }
}
