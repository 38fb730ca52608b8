using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms.VisualStyles;

namespace AppFrameWork
{
    /// <summary>
    /// An HTML report document: a title followed by tables, written out in one go by
    /// CreateHtmlDoc.
    /// </summary>
    public class ReportHtml
    {
        private readonly StringBuilder m_Body = new StringBuilder();
        private string m_Title = "";

        public void AddTitleWithBrivatraLogo(string title)
        {
            m_Title = title;
            m_Body.AppendLine("<h1 style=\"font-family: Arial; color: #1F4E79;\">" + WebUtility.HtmlEncode(title) + "</h1>");
        }

        public void AddTable(HtmlTable table)
        {
            m_Body.AppendLine(table.ToHtml());
        }

        /// <summary>
        /// Writes the document to fileName, replacing any file there.
        /// </summary>
        public void CreateHtmlDoc(string fileName)
        {
            StringBuilder doc = new StringBuilder();
            doc.AppendLine("<!DOCTYPE html>");
            doc.AppendLine("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(m_Title) + "</title>");
            doc.AppendLine("<style>body{font-family:Arial;font-size:10pt;} table{border-collapse:collapse;margin-bottom:16px;} th{background:#D9E2F3;text-align:left;} td,th{padding:3px 6px;vertical-align:top;}</style>");
            doc.AppendLine("</head><body>");
            doc.Append(m_Body.ToString());
            doc.AppendLine("</body></html>");
            File.WriteAllText(fileName, doc.ToString(), Encoding.UTF8);
        }
    }

    /// <summary>
    /// One table of an HTML report with a caption. The cell texts are written as given, so they
    /// may carry markup (result colours, links).
    /// </summary>
    public class HtmlTable
    {
        private readonly string m_Caption;
        private readonly int m_CellSpacing;
        private readonly int m_Border;
        private readonly int m_CellPadding;
        private readonly int m_HeadingLevel;
        private readonly StringBuilder m_Rows = new StringBuilder();
        private int m_RowCount = 0;

        public HtmlTable(string caption, int cellSpacing, int border, int cellPadding, int headingLevel)
        {
            m_Caption = caption;
            m_CellSpacing = cellSpacing;
            m_Border = border;
            m_CellPadding = cellPadding;
            m_HeadingLevel = headingLevel < 1 || headingLevel > 6 ? 2 : headingLevel;
        }

        public int GetTotalRows()
        {
            return m_RowCount;
        }

        /// <summary>
        /// Adds a row. linkColumn/linkTarget make that cell a link to the anchor "#linkTarget";
        /// anchorColumn/anchorName put an anchor of that name on a cell; spanColumn makes that cell
        /// span the rest of the row; underline underlines the row's texts. "null" and -1 mean
        /// none.
        /// </summary>
        public void AddTableRow(List<HtmlColumn> columns, bool isHeader, int linkColumn = -1, string linkTarget = "null",
            int anchorColumn = -1, string anchorName = "null", int spanColumn = -1, bool underline = false)
        {
            StringBuilder row = new StringBuilder("<tr>");
            string tag = isHeader ? "th" : "td";
            for (int i = 0; i < columns.Count; i++)
            {
                HtmlColumn col = columns[i];
                string text = col.Text ?? "";
                if (i == linkColumn && linkTarget != "null")
                    text = "<a href=\"#" + linkTarget + "\">" + text + "</a>";
                if (i == anchorColumn && anchorName != "null")
                    text = "<a name=\"" + anchorName + "\"></a>" + text;
                if (col.IsBold)
                    text = "<b>" + text + "</b>";
                if (underline)
                    text = "<u>" + text + "</u>";

                StringBuilder style = new StringBuilder();
                style.Append("width:" + col.Width + "px;");
                if (col.Indent > 0)
                    style.Append("padding-left:" + (col.Indent * 4) + "px;");
                style.Append("text-align:" + col.Align.ToString().ToLower() + ";");
                if (!col.ForeColor.IsEmpty)
                    style.Append("color:" + ColorTranslator.ToHtml(col.ForeColor) + ";");

                string span = "";
                if (i == spanColumn)
                {
                    span = " colspan=\"" + (columns.Count - i) + "\"";
                    row.Append("<" + tag + span + " style=\"" + style + "\">" + text + "</" + tag + ">");
                    break;
                }
                row.Append("<" + tag + " style=\"" + style + "\">" + text + "</" + tag + ">");
            }
            row.Append("</tr>");
            m_Rows.AppendLine(row.ToString());
            m_RowCount++;
        }

        public string ToHtml()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<h" + m_HeadingLevel + ">" + WebUtility.HtmlEncode(m_Caption) + "</h" + m_HeadingLevel + ">");
            sb.AppendLine("<table border=\"" + m_Border + "\" cellspacing=\"" + m_CellSpacing + "\" cellpadding=\"" + m_CellPadding + "\">");
            sb.Append(m_Rows.ToString());
            sb.AppendLine("</table>");
            return sb.ToString();
        }
    }

    /// <summary>
    /// One cell of an HTML report row: its text, width in pixels, indent steps, bold, alignment
    /// and an optional text colour (an empty colour keeps the default).
    /// </summary>
    public class HtmlColumn
    {
        public string Text;
        public int Width;
        public int Indent;
        public bool IsBold;
        public HorizontalAlign Align;
        public Color ForeColor;

        public HtmlColumn(string text, int width, int indent, bool isBold, HorizontalAlign align = HorizontalAlign.Left, Color foreColor = default(Color))
        {
            Text = text;
            Width = width;
            Indent = indent;
            IsBold = isBold;
            Align = align;
            ForeColor = foreColor;
        }
    }
}
