using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AppFrameWork
{
    /// <summary>
    /// Keeps the results tables of a run by name.
    /// </summary>
    public class ResultsKeeper
    {
        private Host m_Host;
        private Dictionary<string, IResultsTable> m_Tables = new Dictionary<string, IResultsTable>();

        public ResultsKeeper(Host host)
        {
            m_Host = host;
        }

        /// <summary>
        /// Adds a table; a table of the same name is replaced.
        /// </summary>
        public bool AddTable(IResultsTable table)
        {
            lock (m_Tables)
                m_Tables[table.Name] = table;
            return true;
        }

        /// <summary>
        /// Adds a column to the named table; false when there is no such table.
        /// </summary>
        public bool AddTableColumnMetaData(string tableName, ResultsColumnMetaData metaData)
        {
            IResultsTable table = GetTable(tableName);
            if (table == null)
                return false;
            return table.AddColumnMetaData(metaData);
        }

        /// <summary>
        /// The named table, or null when there is none.
        /// </summary>
        public IResultsTable GetTable(string tableName)
        {
            IResultsTable table;
            lock (m_Tables)
                m_Tables.TryGetValue(tableName, out table);
            return table;
        }

        /// <summary>
        /// Closes and drops every table.
        /// </summary>
        public void ClearResults()
        {
            lock (m_Tables)
            {
                foreach (IResultsTable table in m_Tables.Values)
                    table.CloseFile();
                m_Tables.Clear();
            }
        }
    }

    /// <summary>
    /// A column of a results table: its name, display name, whether it is shown and editable, its
    /// field type and display width.
    /// </summary>
    public class ResultsColumnMetaData
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsVisible { get; set; }
        public bool IsEditable { get; set; }
        public ResultsTableField FieldType { get; set; }
        public int Width { get; set; }

        public ResultsColumnMetaData(string name, string displayName, bool isVisible, bool isEditable, ResultsTableField fieldType, int width = 100)
        {
            Name = name;
            DisplayName = displayName;
            IsVisible = isVisible;
            IsEditable = isEditable;
            FieldType = fieldType;
            Width = width;
        }
    }

    /// <summary>
    /// A results table kept in memory and written in chunks to a tab-separated reference file.
    /// In read mode the table is loaded from an existing reference file.
    /// </summary>
    public class ResultsTable : IResultsTable
    {
        private readonly List<ArrayList> m_Rows = new List<ArrayList>();
        private long m_SavedRows = 0;
        private readonly bool m_ReadMode;

        public bool IsBusResult { get; set; }
        public long ChunkLength { get; set; } = 1000;
        public List<ResultsColumnMetaData> ColumsMetaData { get; set; } = new List<ResultsColumnMetaData>();
        public string DisplayName { get; set; }
        public string Name { get; set; }
        public int PARTIAL_CHUNK_COUNT { get; set; }
        public string RefFileName { get; set; }

        /// <summary>
        /// Write mode: (name, display name, host, false, 0). Read mode: (reference file, name, host, true, row count).
        /// </summary>
        public ResultsTable(string name, string displayName, Host host, bool readMode, long rows)
        {
            m_ReadMode = readMode;
            if (readMode)
            {
                RefFileName = name;
                Name = displayName;
                DisplayName = displayName;
                LoadFile(rows);
            }
            else
            {
                Name = name;
                DisplayName = displayName;
                string folder = host != null && !string.IsNullOrEmpty(host.TempFilePath) ? host.TempFilePath + "Temp\\" : Path.GetTempPath();
                RefFileName = folder + name + ".tbl";
            }
        }

        public bool AddColumnMetaData(ResultsColumnMetaData metaData)
        {
            if (ColumsMetaData.Any(x => x.Name == metaData.Name))
                return false;
            ColumsMetaData.Add(metaData);
            return true;
        }

        public bool AddRowData(ArrayList rowData)
        {
            lock (m_Rows)
            {
                m_Rows.Add(rowData);
                PARTIAL_CHUNK_COUNT = (int)((m_Rows.Count - m_SavedRows) % ChunkLength);
                if (!m_ReadMode && m_Rows.Count - m_SavedRows >= ChunkLength)
                    SaveLastChunk();
            }
            return true;
        }

        public bool EditRowData(ArrayList rowData, int index)
        {
            lock (m_Rows)
            {
                if (index < 0 || index >= m_Rows.Count)
                    return false;
                m_Rows[index] = rowData;
                if (index < m_SavedRows)
                    m_SavedRows = 0; // the saved part changed: the next save rewrites the file
            }
            return true;
        }

        public bool CreateFile()
        {
            try
            {
                string folder = Path.GetDirectoryName(RefFileName);
                if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
                using (StreamWriter sw = new StreamWriter(RefFileName, false))
                    sw.WriteLine(string.Join("\t", ColumsMetaData.Select(x => x.Name)));
                m_SavedRows = 0;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Appends the rows not yet written to the reference file (rewriting it when an earlier row changed).
        /// </summary>
        public bool SaveLastChunk()
        {
            lock (m_Rows)
            {
                if (m_ReadMode)
                    return true;
                if (m_SavedRows == 0 && !CreateFile())
                    return false;
                try
                {
                    using (StreamWriter sw = new StreamWriter(RefFileName, true))
                    {
                        for (int i = (int)m_SavedRows; i < m_Rows.Count; i++)
                            sw.WriteLine(string.Join("\t", m_Rows[i].Cast<object>().Select(x => Convert.ToString(x, System.Globalization.CultureInfo.InvariantCulture).Replace("\t", " ").Replace("\r", " ").Replace("\n", " "))));
                    }
                    m_SavedRows = m_Rows.Count;
                    PARTIAL_CHUNK_COUNT = 0;
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public bool CloseFile()
        {
            return SaveLastChunk();
        }

        private void LoadFile(long rows)
        {
            if (!File.Exists(RefFileName))
                return;
            string[] lines = File.ReadAllLines(RefFileName);
            if (lines.Length == 0)
                return;
            foreach (string column in lines[0].Split('\t'))
                ColumsMetaData.Add(new ResultsColumnMetaData(column, column, true, false, ResultsTableField.STRING));
            for (int i = 1; i < lines.Length && (rows <= 0 || i <= rows); i++)
                m_Rows.Add(new ArrayList(lines[i].Split('\t')));
            m_SavedRows = m_Rows.Count;
        }

        /// <summary>
        /// For a bus table (first column = start index of the segment): the row whose segment holds
        /// signalIndex, -1 when none does.
        /// </summary>
        public long GetBusRowIndex(double signalIndex)
        {
            long found = -1;
            lock (m_Rows)
            {
                for (int i = 0; i < m_Rows.Count; i++)
                {
                    if (m_Rows[i].Count == 0)
                        continue;
                    double start = Convert.ToDouble(m_Rows[i][0], System.Globalization.CultureInfo.InvariantCulture);
                    if (start > signalIndex)
                        break;
                    found = i;
                }
            }
            return found;
        }

        public ArrayList GetTableRow(int index)
        {
            lock (m_Rows)
            {
                if (index < 0 || index >= m_Rows.Count)
                    return null;
                return m_Rows[index];
            }
        }

        public long GetTotalRows()
        {
            lock (m_Rows)
                return m_Rows.Count;
        }

        public bool Interchange(int index1, int index2)
        {
            lock (m_Rows)
            {
                if (index1 < 0 || index2 < 0 || index1 >= m_Rows.Count || index2 >= m_Rows.Count)
                    return false;
                ArrayList row = m_Rows[index1];
                m_Rows[index1] = m_Rows[index2];
                m_Rows[index2] = row;
                m_SavedRows = 0;
            }
            return true;
        }

        /// <summary>
        /// Removes every row equal to rowData, value by value.
        /// </summary>
        public bool RemoveAll(ArrayList rowData)
        {
            lock (m_Rows)
            {
                int removed = m_Rows.RemoveAll(x => x.Count == rowData.Count && x.Cast<object>().SequenceEqual(rowData.Cast<object>()));
                if (removed > 0)
                    m_SavedRows = 0;
                return removed > 0;
            }
        }

        public bool RemoveRowData(ArrayList rowData, int index)
        {
            lock (m_Rows)
            {
                if (index < 0 || index >= m_Rows.Count)
                    return false;
                m_Rows.RemoveAt(index);
                m_SavedRows = 0;
            }
            return true;
        }
    }
}
