using System.Collections.Generic;
using MigraDocCore.DocumentObjectModel.Tables;

namespace AppFrameWork
{
    /// <summary>
    /// A table for ReportModule_PDF.AddReportTable: an optional heading, the header row with each
    /// column's width in percent of the page, and the data rows.
    /// </summary>
    public class ReportTable
    {
        public string TableHeader { get; set; } = "";
        public bool TableHeadingRequired { get; set; } = false;
        public List<string> HeaderRow { get; set; } = new List<string>();
        public List<int> Size { get; set; } = new List<int>();
        public List<List<string>> TableData { get; set; } = new List<List<string>>();

        /// <summary>
        /// Adds a header column with its width in percent of the page width.
        /// </summary>
        public void AddHeader(string columnName, int widthPercent)
        {
            HeaderRow.Add(columnName);
            Size.Add(widthPercent);
        }

        public void AddTableRow(List<string> rowData)
        {
            TableData.Add(rowData);
        }
    }

    /// <summary>
    /// Page header and footer of a PDF report: title, left and right logos, footer text and date.
    /// </summary>
    public class HeaderInfo
    {
        public string Title { get; set; }
        public bool IsDefaultHeader { get; set; }
        public string ImagePathLeft { get; set; } = "";
        public string ImagePathRight { get; set; } = "";
        public string FooterText { get; set; } = "";
        public string Date { get; set; } = "";

        public HeaderInfo(string title, bool isDefaultHeader)
        {
            Title = title;
            IsDefaultHeader = isDefaultHeader;
        }
    }

    /// <summary>
    /// Result counts for the pie charts drawn on the first page of a PDF report.
    /// </summary>
    public class pdfInfoClass
    {
        public bool isPieResultReq;
        public int totalTests;
        public int passCount;
        public int failCount;
        public int inconclusiveCount;
        public int notRunCount;
    }

    /// <summary>
    /// Row style applied to the data rows of a report table (e.g. hidden bottom borders).
    /// </summary>
    public class tableInfo
    {
        public Row row = new Row();
    }

    /// <summary>
    /// An image added to a PDF report with its title and description; with AutoSize off, ImgWidth
    /// and ImgHeight (points) give its size.
    /// </summary>
    public class ReportImage
    {
        public string ImageTitle { get; set; } = "";
        public string ImagePath { get; set; } = "";
        public string ImageDescription { get; set; } = "";
        public bool AutoSize { get; set; } = true;
        public int ImgWidth { get; set; }
        public int ImgHeight { get; set; }
    }
}
