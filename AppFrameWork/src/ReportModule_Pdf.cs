/*
 * Builds a PDF report with MigraDocCore and PdfSharpCore. The constructor creates the document and
 * its first section and sets usable page dimensions. The Add_ methods and AddHeaderInfo,
 * AddSavedImages, AddReportTable and AddMultipleReportTable append paragraphs and tables to the
 * current section held in m_DocSection. StartNewPage swaps in a fresh section, so later content
 * lands after a section break. SaveReportToFile renders the document, then draws the optional pie
 * gauges and the logo overlay straight onto the rendered pages with XGraphics before saving. Most
 * builders catch any exception, log it through m_Host when one was given, and return false instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.Rendering;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using System.Reflection;
using System.Resources;
using System.IO;

namespace AppFrameWork
{
    public  class ReportModule_PDF
    {
        /// <summary>
        /// Used only to log caught exceptions; every call goes through ?. so a null host just skips
        /// logging.
        /// </summary>
        private Host m_Host = null;
        /// <summary>
        /// The document model being built; it is rendered only when SaveReportToFile runs.
        /// </summary>
        private Document m_PdfDoc;
        /// <summary>
        /// Section that all Add_ methods write into; StartNewPage replaces it, and earlier sections
        /// keep what was already added.
        /// </summary>
        private Section m_DocSection;
        /// <summary>
        /// Start as the full A4 size in points (about 595.3 by 841.9); each constructor then scales
        /// them down. Every column and image width in the class is a fraction of A4_WIDTH.
        /// </summary>
        private double A4_WIDTH = XUnit.FromCentimeter(21).Point;
        private double A4_HEIGHT = XUnit.FromCentimeter(29.7).Point;
        /// <summary>
        /// Returns whichever section is current, so a reference taken before StartNewPage keeps
        /// pointing at the old section.
        /// </summary>
        public Section ReportSection
        {
            get { return m_DocSection; }
        }
        /// <summary>
        /// Style fields are read each time an element is built, so the setters below only affect
        /// elements added after they are called.
        /// </summary>
        private string m_TextFont;
        private bool m_bold = false;
        private bool m_bSubTitleUnderLine = false;
        /// <summary>
        /// Cast to Unit when applied, so the integer is read as points.
        /// </summary>
        private int m_lineSpacing;
        private int m_FontSize_Title;
        private int m_FontSize_SubTitle;
        private int m_FontSize_TableHead;
        private int m_FontSize_Text;
        /// <summary>
        /// Set from the renderer's page count in SaveReportToFile.
        /// </summary>
        private int noOfPagesInPdf = 0;
        #region Setters 
        /// <summary>
        /// Point size of the title. The only write is here.
        /// </summary>
        public void SetTitleFontSize(int iSize)
        {
            this.m_FontSize_Title = iSize;
        }
        /// <summary>
        /// Point size used by the first Add_SubTitle overload and for image titles in
        /// AddSavedImages.
        /// </summary>
        public void SetSubTitleFontSize(int iSize)
        {
            this.m_FontSize_SubTitle = iSize;
        }
        /// <summary>
        /// Point size of the underlined heading paragraph written above tables by AddReportTable
        /// and AddMultipleReportTable.
        /// </summary>
        public void SetTableHeaderFontSize(int iSize)
        {
            this.m_FontSize_TableHead = iSize;
        }
        /// <summary>
        /// Point size of body text in the parameter tables, the report tables and the header title.
        /// Add_SingleLineTable takes its own size argument instead.
        /// </summary>
        public void SetTextFontSize(int iSize)
        {
            this.m_FontSize_Text = iSize;
        }
        /// <summary>
        /// Only the first Add_SubTitle overload reads this flag.
        /// </summary>
        public void SetSubTitleUnderLine(bool bUnderLine)
        {
            this.m_bSubTitleUnderLine = bUnderLine;
        }
        /// <summary>
        /// Bolds subtitles, parameter names and the left column of single-line tables. Header rows
        /// of report tables are always bold regardless.
        /// </summary>
        public void SetBold(bool bBold)
        {
            this.m_bold = bBold;
        }
        public void SetLinespacing(int iSize)
        {
            this.m_lineSpacing = iSize;
        }
        /// <summary>
        /// The name is handed to MigraDoc unchanged. Glyphs come through the font resolver that the
        /// main constructor installs.
        /// </summary>
        public void SetTextFont(string font)
        {
            this.m_TextFont = font;
        }
        #endregion

        #region Constructor 
        /// <summary>
        /// Constructor will intialise PDF document to store test results  
        /// </summary>
        public  ReportModule_PDF(Host host,MigraDocCore.DocumentObjectModel.Orientation pageOrientation = MigraDocCore.DocumentObjectModel.Orientation.Portrait)
        {
            // host may be null; logging is then skipped everywhere.
            m_Host = host;
            // MigraDocCore loads images through ImageSource; it is given the ImageSharp loader once,
            if (ImageSource.ImageSourceImpl == null)
                ImageSource.ImageSourceImpl = new ImageSharpImageSource<Rgba32>();
            // and the font families the report names are resolved by ReportFontResolver.
            if (!(PdfSharpCore.Fonts.GlobalFontSettings.FontResolver is ReportFontResolver))
                PdfSharpCore.Fonts.GlobalFontSettings.FontResolver = new ReportFontResolver();
            // A single section is created up front, so the Add_ methods can be called right away
            // without StartNewPage.
            m_PdfDoc = new Document();
            m_DocSection = m_PdfDoc.AddSection();
            m_TextFont = "Arial";
            m_lineSpacing = 1;
            m_FontSize_Title = 15;
            m_FontSize_SubTitle = 13;
            m_FontSize_TableHead = 12;
            m_FontSize_Text = 11;
            // Portrait scales the A4 size: width 595.3 × 0.8 = 476.2 pt, height 841.9 × 0.95 =
            // 799.8 pt. Otherwise the orientation is set on the default page setup. Width becomes
            // 841.9 × 0.8 = 673.5, and height is then derived from that new width: 673.5 × 0.8 =
            // 538.8.
            if (pageOrientation == MigraDocCore.DocumentObjectModel.Orientation.Portrait)
            {
                A4_WIDTH *= 0.8;
                A4_HEIGHT *= 0.95;
            }
            else
            {

                m_PdfDoc.DefaultPageSetup.Orientation = pageOrientation;
                A4_WIDTH = (A4_HEIGHT*0.8);
                A4_HEIGHT = (A4_WIDTH * 0.8);
            }
        }

        #region old Constructor
        /// <summary>
        /// Same defaults as the portrait case of the main constructor. m_Host stays null, so
        /// caught exceptions in this instance are not logged.
        /// </summary>
        public ReportModule_PDF()
	    {
            // Sets neither ImageSource.ImageSourceImpl nor the global font resolver. Both are
            // process-wide statics, so this instance depends on the main constructor having run at
            // least once in the process.
            m_PdfDoc = new Document();
            m_DocSection = m_PdfDoc.AddSection();
            m_TextFont = "Arial";
            m_lineSpacing = 1;
            m_FontSize_Title = 15;
            m_FontSize_SubTitle = 13;
            m_FontSize_TableHead = 12;
            m_FontSize_Text = 11;
            A4_WIDTH *= 0.8;
            A4_HEIGHT *= 0.95;

        }
        #endregion
        #endregion


        #region Add Report Elements to PDF 

        // method  SubTitle   ////////////////////////////////////
        public bool Add_SubTitle(string subTitleText)
        {
            // Styles the paragraph from the current field values: font, subtitle size, bold,
            // underline chosen by m_bSubTitleUnderLine, and left alignment.
            bool success = true;
            try
            {
                // Despite its name, the variable is a paragraph appended at the end of the current
                // section.
                Paragraph section = m_DocSection.AddParagraph();
                section.AddText(subTitleText);
                section.Format.LineSpacing = (Unit)m_lineSpacing;
                section.Format.Font.Name = this.m_TextFont;
                section.Format.Font.Size = (Unit)m_FontSize_SubTitle;
                section.Format.Font.Bold = m_bold;
                // Underline is set explicitly both ways, so the paragraph never inherits an
                // underline from document styles.
                if (m_bSubTitleUnderLine)
                {
                    section.Format.Font.Underline = Underline.Single;
                }
                else
                {
                    section.Format.Font.Underline = Underline.None;
                }
                section.Format.Alignment = ParagraphAlignment.Left;
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "Reportmodule_PDF : Add_SubTitle() ", ex);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// A call with only a string binds to the overload above, because C# prefers the candidate
        /// that needs no default arguments. This one is chosen only when a format argument is
        /// passed.
        /// </summary>
        public bool Add_SubTitle(string subTitleText, ParagraphFormat format = null)
        {
            bool success = true;
            try
            {
                Paragraph section = m_DocSection.AddParagraph();
                section.AddText(subTitleText);
                // The caller's format is cloned, so later changes to that object do not reach this
                // paragraph. None of the class's font fields are applied here.
                if (format != null)
                    section.Format = format.Clone();
                else
                    section.Format = null;
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "Reportmodule_PDF : Add_SubTitle() ", ex);
                success = false;
            }

            return success;
        }



        /// <summary>
        /// Writes a borderless one-row table: name, colon and value. The columns take 35 %, 3 % and
        /// 60 % of A4_WIDTH, which is 166.7, 14.3 and 285.7 pt in portrait. Each call makes a
        /// separate table, so consecutive pairs stack with 5 pt padding above and below.
        /// </summary>
        public bool Add_ParameterValuePair(string parameter, string value, MigraDocCore.DocumentObjectModel.Color colour)
        {
            bool success = true;
            try
            {
                Table table = m_DocSection.AddTable();
                table.Format.LineSpacing = (Unit)m_lineSpacing;
                table.Format.Font.Name = m_TextFont;
                table.Format.Font.Size = (Unit)m_FontSize_Text;
                table.TopPadding = (Unit)5;
                table.BottomPadding = (Unit)5;
                table.Borders.Color = Colors.Transparent;
                table.Borders.Visible = false;
                table.AddColumn(A4_WIDTH * 0.35);
                table.AddColumn(A4_WIDTH * 0.03);
                table.AddColumn(A4_WIDTH * 0.6);
                Row row = table.AddRow();
                // Only the name paragraph gets the bold flag; the colon and value stay normal
                // weight.
                row.Cells[0].Format.Alignment = ParagraphAlignment.Left;
                Paragraph p = row.Cells[0].AddParagraph(parameter);
                p.Format.Font.Bold = m_bold;
                p = row.Cells[1].AddParagraph(":");
                // The colour is set on the value cell's format, so it tints only the value text.
                row.Cells[2].Format.Font.Color = colour;
                p = row.Cells[2].AddParagraph(value);
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "Reportmodule_PDF : Add_ParameterValuePair() ", ex);
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Two-column variant with no colon cell: 45 % for the name and 55 % for the value, or
        /// 214.3 and 261.9 pt in portrait. Errors are logged under the Add_ParameterValuePair
        /// label.
        /// </summary>
        public bool Add_ParameterValuePairNOk9(string parameter, string value, MigraDocCore.DocumentObjectModel.Color colour)
        {
            bool success = true;
            try
            {
                Table table = m_DocSection.AddTable();
                table.Format.LineSpacing = (Unit)m_lineSpacing;
                table.Format.Font.Name = m_TextFont;
                table.Format.Font.Size = (Unit)m_FontSize_Text;
                table.TopPadding = (Unit)5;
                table.BottomPadding = (Unit)5;
                table.Borders.Color = Colors.Transparent;
                table.Borders.Visible = false;
                table.AddColumn(A4_WIDTH * 0.45);
                table.AddColumn(A4_WIDTH * 0.55);
                Row row = table.AddRow();
                row.Cells[0].Format.Alignment = ParagraphAlignment.Left;
                Paragraph p = row.Cells[0].AddParagraph(parameter);
                p.Format.Font.Bold = m_bold;
                row.Cells[1].Format.Font.Color = colour;
                // An empty value prints as "-", so the row keeps a visible entry. A null value is
                // passed to AddParagraph unchanged.
                if (value=="")
                    value = "-";
                p = row.Cells[1].AddParagraph(value);
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "Reportmodule_PDF : Add_ParameterValuePair() ", ex);
                success = false;
            }

            return success;
        }

        // SingleLineTable  ////////////////////////////////////
        //  value - text to add, one row per line
        //  colour
        public bool Add_SingleLineTable(string value, MigraDocCore.DocumentObjectModel.Color colour, string resultOfTest = "", int TextSize = 11, bool divline = false)
        {
            // Splits value on '\n' and writes one row per non-empty line. The line goes in an 80 %
            // column and resultOfTest in a 20 % column beside it. For example, "a\n\nb" with
            // result "OK" gives two rows, each ending in "OK". A null value throws inside the try,
            // so the method logs and returns false.
            bool retVal = true;
            try
            {
                Table table = m_DocSection.AddTable();
                table.Format.LineSpacing = (Unit)m_lineSpacing;
                table.Format.Font.Name = m_TextFont;
                // TextSize is used instead of m_FontSize_Text, and padding is zero so consecutive
                // lines sit tight.
                table.Format.Font.Size = (Unit)TextSize;
                table.TopPadding = (Unit)0;
                table.BottomPadding = (Unit)0;
                table.Borders.Color = Colors.Transparent;
                table.Borders.Visible = false;
                table.AddColumn(A4_WIDTH * 0.8);
                table.AddColumn(A4_WIDTH * 0.2);
                string[] subValues = value.Split('\n');
                foreach (string subValue in subValues)
                {
                    // Skips the empty pieces that consecutive or trailing newlines produce. A
                    // carriage return from CRLF text is not stripped and stays at the end of its
                    // line.
                    if (subValue != "")
                    {
                        Row row = table.AddRow();
                        row.Cells[0].Format.Alignment = ParagraphAlignment.Left;
                        row.Cells[0].Format.Font.Color = colour;
                        Paragraph p = row.Cells[0].AddParagraph(subValue);
                        p.Format.Font.Bold = m_bold;
                        row.Cells[1].Format.Alignment = ParagraphAlignment.Left;
                        row.Cells[1].Format.Font.Color = colour;
                        p = row.Cells[1].AddParagraph(resultOfTest);
                    }
                }
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "Reportmodule_PDF : Add_ParameterValuePair() ", ex);
                retVal = false;
            }

            return retVal;
        }

        public bool AddDivLine()
        {
            bool retVal = false;
            // Appends a near-empty paragraph whose bottom border, 1 pt light gray, is meant as a
            // separator.
            Paragraph paragraph = m_DocSection.AddParagraph();
            paragraph.Format.Borders.Bottom = new Border()
            {
                Width = "1pt",
                Color = Colors.LightGray
            };
            // Font size 1 keeps the paragraph's own line height close to nothing, so the border
            // sits right under the previous content.
            paragraph.Format.Font.Size = 1;
            paragraph.Format.Borders.Visible = false;
            return retVal;

        }

        /// <summary>
        /// Names: AddHeaderInfo
        /// Function : Add header table with left logo, title and right logo, and the footer table
        /// Description: The left image is inserted in the left side of the header, the title in the center
        /// and the right image in the right side. The footer holds the footer text, the date and the page number.
        /// Note: Support method ReportModule.CreateHeader() ,	ReportModule.CreateFooter() to create the header and footer
        /// </summary>
        public bool AddHeaderInfo(HeaderInfo headerInfo)
        {
            // Fills the primary header and footer of the current section only. Call it after any
            // StartNewPage that should carry this header.
            bool success = true;
            try
            {
                // ADDING Header ****************************
                HeaderFooter header = m_DocSection.Headers.Primary;
                // The header table gets a left logo, a centered gray title and a right logo. The
                // footer gets footer text, date and page number.
                this.CreateHeader(header.AddTable(), headerInfo);

                // ADDING Footer ****************************
                HeaderFooter footer = m_DocSection.Footers.Primary;
                // headerInfo.FooterText arrives in CreateFooter's versionNumber parameter.
                this.CreateFooter(footer.AddTable(), headerInfo.FooterText, headerInfo.Date);
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "ReportModule: AddHeaderInfo() ", ex);
                success = false;
            }
            return success;
        }

        

        public void AddEmptyLine()
        {
                // Appends an empty paragraph, which renders as one blank line at the default
                // style.
                m_DocSection.AddParagraph();
            
        }

        /// <summary>
        /// Methods  : AddSavedImages
        /// Function : Add Images last saved in PDF
        /// Description: Adds the image title, the image (or a placeholder text when the file is missing) and its description
        /// </summary>
        /// <param name="objImage">Image path, title, description, size and auto size flag</param>
        /// <returns> true for succesful and false for failure</returns>
        public bool AddSavedImages(ReportImage objImage)
        {
            // Builds a one-cell table that spans A4_WIDTH. The cell holds the bold title, the
            // picture or a placeholder, and the description.
            bool success = true;
            try
            {

                // Leading empty paragraph separates the block from earlier content.
                m_DocSection.AddParagraph();
                Table table = m_DocSection.AddTable();

                table.Format.Alignment = ParagraphAlignment.Left;
                table.BottomPadding = (Unit)5;

                Column column1 = table.AddColumn(A4_WIDTH);

                Row row1 = table.AddRow();
                row1.BottomPadding = (Unit)5;
                row1.Cells[0].Format.Font.Name = this.m_TextFont;
                row1.Cells[0].Format.Font.Size = (Unit)m_FontSize_SubTitle;
                row1.Cells[0].Format.Font.Color = Colors.Black;
                row1.Cells[0].Format.Font.Bold = true;
                row1.Cells[0].Format.Alignment = ParagraphAlignment.Left;
                row1.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                row1.Cells[0].AddParagraph(objImage.ImageTitle);
                row1.Cells[0].AddParagraph();
                // An image starts at full usable width; the AutoSize flag decides whether explicit
                // dimensions replace it.
                Double imageWidth = A4_WIDTH;
                // A missing file is not an error: the else branch writes a "No Image" placeholder,
                // and the method still returns true.
                if (System.IO.File.Exists(objImage.ImagePath))
                {
                    Image image = row1.Cells[0].AddImage(ImageSource.FromFile(objImage.ImagePath));
                    row1.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                    row1.Cells[0].Format.Alignment = ParagraphAlignment.Left;

                    image.Width = (Unit)imageWidth;
                    // With AutoSize off, oversized dimensions are clamped and written back into
                    // objImage, so the caller sees the changed values. In portrait, ImgWidth 600
                    // becomes (int)476.2 = 476, and ImgHeight 900 becomes (int)(799.8 − 150) =
                    // 649. Values within the limits pass through unchanged.
                    if (objImage.AutoSize == false)
                    {
                        if (objImage.ImgWidth >A4_WIDTH)
                        {
                            objImage.ImgWidth = (int)A4_WIDTH;
                        }
                        if (objImage.ImgHeight > A4_HEIGHT)
                        {
                            objImage.ImgHeight = (int)(A4_HEIGHT - 150);
                        }
                        image.Width = (Unit)objImage.ImgWidth;
                        image.Height = (Unit)objImage.ImgHeight;
                    }
                }
                else //No Images while saving
                {
                    // The placeholder is set in 10 pt gray bold Arial, with empty paragraphs above
                    // and below it.
                    row1.Cells[0].AddParagraph();
                    row1.Cells[0].Format.Font.Name = "Arial";
                    row1.Cells[0].Format.Font.Size = (Unit)10;
                    row1.Cells[0].Format.Font.Color =Colors.Gray;
                    row1.Cells[0].Format.Font.Bold = true;
                    row1.Cells[0].Format.Alignment = ParagraphAlignment.Left;
                    row1.Cells[0].VerticalAlignment = VerticalAlignment.Center;
                    row1.Cells[0].AddParagraph(" ------  No Image  ------");
                    row1.Cells[0].AddParagraph();
                }
                // A blank line separates the image from the description, which is always added,
                // even when the image is missing.
                row1.Cells[0].AddParagraph();
                row1.Cells[0].AddParagraph(objImage.ImageDescription);
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "ReportModule: AddReportedImages() ", ex);
                success = false;
            }
            return success;
        }

        //  Next Page
        public void StartNewPage()
        {
            // A new MigraDoc section starts on a new page by default. Every later Add_ call writes
            // into it, because m_DocSection is reassigned.
            try
            {
                m_DocSection = m_PdfDoc.AddSection();
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "ReportModule_PDF : StartNewPage() ", ex);
            }
        }


        #region Create Header Functions*********
        /// <summary>
        /// Lays out three columns of 20 %, 60 % and 20 % of A4_WIDTH, which is 95.2, 285.8 and 95.2
        /// pt in portrait. Left and right alignment go on the outer columns and centering on the
        /// middle one.
        /// </summary>
        private void CreateHeader(Table objTable, HeaderInfo headerInfo)
        {
            objTable.Borders.Color = Colors.Transparent;

            double ColumnWidth = A4_WIDTH * 0.2;
            Column column = objTable.AddColumn(ColumnWidth);
            column.Format.Alignment = ParagraphAlignment.Left;
            column = objTable.AddColumn(A4_WIDTH - ColumnWidth * 2);
            column.Format.Alignment = ParagraphAlignment.Center;
            column.Format.Font.Name = this.m_TextFont;
            column = objTable.AddColumn(ColumnWidth);
            column.Format.Alignment = ParagraphAlignment.Right;

            Row row = objTable.AddRow();
            ParagraphFormat objParaFormat = new ParagraphFormat();
            // A missing logo file leaves its cell empty rather than failing.
            if (System.IO.File.Exists(headerInfo.ImagePathLeft))
            {
                Image image = row.Cells[0].AddImage(ImageSource.FromFile(headerInfo.ImagePathLeft));
                row.Cells[0].VerticalAlignment = VerticalAlignment.Top;
                row.Cells[0].Format.Alignment = ParagraphAlignment.Left;
                // The left logo is drawn 30 pt high and narrower than its column: 95.2 − 39.75 =
                // 55.5 pt in portrait.
                image.Width = (Unit)(ColumnWidth - 39.75);
                image.Height = (Unit)30;
            }

            var dd = row.Cells[1].AddParagraph();
            // The title uses the body text size, not the title size, and is drawn in gray.
            dd.AddFormattedText(headerInfo.Title, new Font(this.m_TextFont, (Unit)m_FontSize_Text));
            dd.Format.Font.Color = Colors.Gray;
            row.Cells[1].VerticalAlignment = VerticalAlignment.Center;
            row.Cells[1].AddParagraph();

            if (System.IO.File.Exists(headerInfo.ImagePathRight))
            {
                // The right logo is 5 pt narrower than its column (90.2 pt in portrait), with
                // height left to follow the image's proportions.
                Image image = row.Cells[2].AddImage(ImageSource.FromFile(headerInfo.ImagePathRight));
                row.Cells[2].Format.Alignment = ParagraphAlignment.Center;
                row.Cells[2].VerticalAlignment = VerticalAlignment.Center;
                image.Width = (Unit)(ColumnWidth - 5);
            }
            // A 1 pt gray bottom border on each of the three cells forms a single rule under the
            // header. The 3 pt empty paragraph in each cell adds a small gap between the content
            // and that rule.
            for (int index = 0; index < 3; index++)
            {
                row.Cells[index].Borders.Bottom.Visible = true;
                row.Cells[index].Borders.Bottom.Color = Colors.Gray;
                row.Cells[index].Borders.Bottom.Width = (Unit)1;
                Paragraph paragraph = row.Cells[index].AddParagraph();
                paragraph.Format.Font = new Font(this.m_TextFont,(Unit)3);
            }
        }
        #endregion
        #region Create Footer

        private void CreateFooter(Table objTable, string versionNumber, string date)
        {
            // Uses two columns, 90 % and 10 % of A4_WIDTH, each set in 8 pt gray Arial with
            // transparent borders and shading.
            Column column = objTable.AddColumn(A4_WIDTH *0.9);
            column.Borders.Color = Colors.Transparent;
            column.Format.Shading.Color = Colors.Transparent;
            column.Format.Font.Name = "Arial";
            column.Format.Font.Size = (Unit)8;
            column.Format.Font.Color = Colors.Gray;

            column = objTable.AddColumn(A4_WIDTH *0.1);
            column.Borders.Color = Colors.Transparent;
            column.Format.Shading.Color = Colors.Transparent;
            column.Format.Font.Name = "Arial";
            column.Format.Font.Size = (Unit)8;
            column.Format.Font.Color = Colors.Gray;

            Row row = objTable.AddRow();
            // A 3 pt empty paragraph puts a small gap below the top rule before the footer text.
            Paragraph tr = row.Cells[0].AddParagraph();
            tr.Format.Font = new Font(this.m_TextFont,(Unit)3);
            row.Cells[0].AddParagraph(versionNumber);
            row.Cells[0].Format.Font.Size = (Unit)8;
            row.Cells[0].Format.Alignment = ParagraphAlignment.Center;
            row.Cells[0].VerticalAlignment = VerticalAlignment.Bottom;
            // The date is printed as "Date: " followed by the string exactly as given; no
            // formatting is applied here.
            row.Cells[0].AddParagraph("Date: " + date);
            row.Cells[0].Format.Font.Size = (Unit)8;
            row.Cells[0].Format.Alignment = ParagraphAlignment.Center;
            row.Cells[0].VerticalAlignment = VerticalAlignment.Bottom;
            // Gray top borders on both cells form the rule across the top of the footer.
            row.Cells[0].Borders.Top.Visible = true;
            row.Cells[0].Borders.Top.Color = Colors.Gray;

            // AddPageField inserts a field that MigraDoc fills with the current page number when
            // rendering, so every page shows its own number.
            Paragraph p1 = row.Cells[1].AddParagraph("Page:    ");
            p1.AddPageField();
            row.Cells[1].Format.Font.Size = (Unit)8;
            row.Cells[1].Format.Alignment = ParagraphAlignment.Right;
            row.Cells[1].VerticalAlignment = VerticalAlignment.Center;
            row.Cells[1].Borders.Top.Visible = true;
            row.Cells[1].Borders.Top.Color = Colors.Gray;
        }
        #endregion

        /// <summary>
        /// Method:CreateReportTable
        /// function :create report table
        /// Description : Creates a table in the pdf with Header, and table content, it also includs an extra column two colour the row 
        /// Exception
        /// </summary>
        public bool AddReportTable(ReportTable reportTable, bool isColorColumnAdded = false, tableInfo tableInfo = null)
        {
            // Column sizes are percentages of A4_WIDTH. The header row is shaded and repeats as a
            // heading row. When isColorColumnAdded is set, a data row with more than two entries
            // uses its last entry as a flag: "1" turns the row red, and the flag itself is not
            // printed. Caller lists are changed in place, because null cells become "Invalid".
            try
            {
                string tableHeader = reportTable.TableHeader;
                List<string> titleRow = reportTable.HeaderRow;
                List<List<string>> tableContent = reportTable.TableData;
                List<int> columnSizes = reportTable.Size;
                //Lenghth of header and TitleRow collection should be equal.

                m_DocSection.AddParagraph();

                // When a heading is required, it is written underlined and bold at the table-head
                // size, followed by a blank line.
                if (reportTable.TableHeadingRequired)
                {
                    Paragraph para1 = m_DocSection.AddParagraph(tableHeader);
                    para1.Format.Font.Name = m_TextFont;
                    para1.Format.Font.Size = (Unit)m_FontSize_TableHead;
                    para1.Format.Font.Bold = true;
                    para1.Format.Font.Underline = Underline.Single;
                    para1.Format.Alignment = ParagraphAlignment.Left;

                    m_DocSection.AddParagraph();
                }
                //*********************************************************/
                Table table = m_DocSection.AddTable();
                table.Borders.Visible = true;
                table.Format.Font.Name = m_TextFont;
                table.Format.Font.Size = (Unit)m_FontSize_Text;

                // At this point the leading paragraph, any heading and an empty table are already
                // in the section; returning false does not remove them.
                if (titleRow.Count == 0)
                    return false;

                double totalWidth = 0;
                for (int iCnt = 0; iCnt < columnSizes.Count; iCnt++)
                {
                    totalWidth += (columnSizes[iCnt]);
                }
                bool bLeftDummyRows = false;
                double firstColumnSize = 0;
                // When the sizes sum to less than 100, half the remainder becomes a borderless
                // spacer column on the left, which centers the table. For example, sizes 30 and 30
                // give a total of 60 and a 20 % spacer: 95.2 pt, then two columns of 142.9 pt in
                // portrait. Only explicit sizes count toward the total.
                if (totalWidth < 100)
                {
                    bLeftDummyRows = true;
                    // Distribute remaining spaces in left(half) and right(half) column
                    firstColumnSize = ((100 - totalWidth) / 2);
                    Column dummyColumn1 = table.AddColumn((Unit)((firstColumnSize * A4_WIDTH) / 100));
                    dummyColumn1.Borders.Top.Visible = false;
                    dummyColumn1.Borders.Bottom.Visible = false;
                    dummyColumn1.Borders.Left.Visible = false;
                    dummyColumn1.Shading.Visible = false;
                }
                for (int iCnt = 0; iCnt < titleRow.Count; iCnt++)
                {
                    // For example, four headers with two sizes of 30 give columns of 30 %, 30 %,
                    // 25 % and 25 %.
                    double width = 100.0 / titleRow.Count;
                    // A header column with no matching size entry falls back to 100 / count percent.
                    // That value then goes through the same percentage formula as the explicit
                    // sizes.
                    if (iCnt < columnSizes.Count)
                    {
                        width = columnSizes[iCnt];
                    }

                    Column column = table.AddColumn((Unit)((width * A4_WIDTH) / 100));
                }
                //*********************************************************/

                Row row = table.AddRow();
                // HeadingFormat makes MigraDoc repeat this row at the top of each page the table
                // spans.
                row.HeadingFormat = true;
                row.Shading.Color = Colors.Lavender;
                row.Shading.Visible = true;
                row.Format.Font.Bold = true;
                int cellCount = 0;
                // The spacer cell is unshaded, and every later index is offset by one, so headers
                // and data start in the second column.
                if (bLeftDummyRows)
                {
                    row.Cells[cellCount].Shading.Visible = false;
                    cellCount++;
                }

                for (int iCnt = 0; iCnt < titleRow.Count; iCnt++, cellCount++)
                {
                    row.Cells[(cellCount)].AddParagraph(titleRow[iCnt]);
                }

                // Each entry of TableData becomes one row, filled left to right from the first
                // real column.
                for (int iCnt = 0; iCnt < tableContent.Count; iCnt++)
                {
                    row = table.AddRow();
                    cellCount = 0;
                    if (bLeftDummyRows)
                        cellCount++;
                    List<string> rowData = tableContent[iCnt];
                    int dataSize = rowData.Count; MigraDocCore.DocumentObjectModel.Color rowColor = Colors.Black;
                    if (isColorColumnAdded)
                    {
                        // Rows with two or fewer entries keep all their cells and stay black, even
                        // when the colour column is enabled.
                        if (rowData.Count > 2)
                        {
                            dataSize = rowData.Count - 1;
                            if (rowData[dataSize] == "1")
                            {
                                rowColor = Colors.Red;
                            }
                        }
                    }
                    for (int jCnt = 0; jCnt < dataSize; jCnt++, cellCount++)
                    {
                        if (rowData[jCnt] == null)
                        {
                            rowData[jCnt] = "Invalid";
                        }
                        row.Cells[cellCount].AddParagraph(rowData[jCnt]);
                        // With tableInfo set, each cell's bottom border visibility is copied from
                        // tableInfo.row, except in the last data row, which keeps the table's
                        // border.
                        if (tableInfo != null)
                            if (iCnt != tableContent.Count - 1)
                            {
                                row.Cells[cellCount].Borders.Bottom.Visible = tableInfo.row.Borders.Bottom.Visible;
                            }
                        // The colour is assigned to the whole row's format, so it applies to every
                        // cell of the row.
                        row.Format.Font.Color = rowColor;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "ReportModule : CreateReportTable() ", ex);
                return false;
            }
        }

        // save report ////////////////////////////////////////
        public bool SaveReportToFile(string fileName, pdfInfoClass pdfInfoClass)
        {
            try
            {
                // The true argument selects Unicode text encoding in the renderer.
                PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true);

                pdfRenderer.Document = m_PdfDoc;
                // Rendering comes first: the pie gauges and logo overlay are drawn onto the
                // resulting PdfSharp pages, not into the MigraDoc model, so they appear only in
                // the saved file.
                pdfRenderer.RenderDocument();
                noOfPagesInPdf = pdfRenderer.PageCount;
                if (pdfRenderer.PdfDocument != null)
                {
                    // The gauges go on page one only when isPieResultReq is set; the overlay
                    // always goes on every page.
                    if (pdfInfoClass.isPieResultReq)
                        AddTestResultsPieDiagram(pdfRenderer, pdfInfoClass);
                    AddBRIVATRAWatermark(pdfRenderer);

                    // SinglePage layout tells viewers to show one page at a time; the left trim
                    // margin is set to 10.
                    pdfRenderer.PdfDocument.PageLayout = PdfPageLayout.SinglePage;
                    pdfRenderer.PdfDocument.Settings.TrimMargins.Left = 10;
                    pdfRenderer.PdfDocument.Save(fileName);
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "ReportModulePDF : SaveReportToFile(string fileName)", ex);
                return false;
            }
        }
        public void AddBRIVATRAWatermark(PdfDocumentRenderer pdfDocument)
        {
            // Opens a drawing context on each rendered page and draws AppLogo.png, taken from the
            // executing assembly's folder, in a 300 × 165 pt box at (150, 350). The image is
            // loaded again for every page. A missing file throws, which SaveReportToFile catches
            // and reports as false.
            for (int i = 0; i < pdfDocument.PdfDocument.PageCount; i++)
            {
                XGraphics graphics = XGraphics.FromPdfPage(pdfDocument.PdfDocument.Pages[i]);
                XBrush brush = new XSolidBrush(XColor.FromArgb(50, 255, 255, 255));
                graphics.DrawRectangle(brush, new XRect());
                XImage image = XImage.FromFile(System.IO.Path.Combine(System.IO.Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location)?.ToString(), "AppLogo.png"));
                graphics.DrawImage(image, 150, 350, 300, 165);
                // Each page's graphics object is disposed before the next page is opened.
                graphics.Dispose();
            }
        }
        public void AddTestResultsPieDiagram(PdfDocumentRenderer pdfDocument, pdfInfoClass pdfData)
        {
            // A total of zero or less is treated as 1, which avoids division by zero; the
            // percentages are then just the raw counts × 100.
            int total = pdfData.totalTests;
            if (total <= 0)
                total = 1;
            // Sweep angles use integer math, truncated, with a floor of 1 degree. For example, 7
            // passes out of 10 gives 2520 / 10 = 252 degrees, and 1 out of 3 gives 120. A zero
            // count still yields 1, but its pie is skipped by the count check below.
            int passCountAngle = (360 * pdfData.passCount / total) > 0 ? (360 * pdfData.passCount / total) : 1;
            int failCountAngle = (360 * pdfData.failCount / total) > 0 ? (360 * pdfData.failCount / total) : 1;
            int inconclusiveCountAngle = (360 * pdfData.inconclusiveCount / total) > 0 ? (360 * pdfData.inconclusiveCount / total) : 1;
            int notRunCountAngle = (360 * pdfData.notRunCount / total) > 0 ? (360 * pdfData.notRunCount / total) : 1;

            XGraphics graphics = XGraphics.FromPdfPage(pdfDocument.PdfDocument.Pages[0]);
            XBrush passBrush = new XSolidBrush(XColor.FromArgb(255, 25, 135, 84));
            XBrush failBrush = new XSolidBrush(XColor.FromArgb(255, 220, 53, 69));
            XBrush inconclusiveBrush = new XSolidBrush(XColor.FromArgb(255, 241, 106, 15));
            XBrush notRunBrush = new XSolidBrush(XColor.FromArgb(255, 255, 193, 7));
            XBrush whiteBrush = new XSolidBrush(XColor.FromArgb(255, 255, 255, 255));
            XColor passColor = XColor.FromArgb(255, 25, 135, 84);
            XColor failColor = XColor.FromArgb(255, 220, 53, 69);
            XColor inconclusiveColor = XColor.FromArgb(255, 241, 106, 15);
            XColor notRunColor = XColor.FromArgb(255, 255, 193, 7);
            XColor whiteColor = XColor.FromArgb(255, 255, 255, 255);
            // The gauges sit at y = 650 on page one, with labels 5 pt above. The four are spaced
            // 110 pt apart horizontally, at x = 100, 210, 320 and 430.
            int diagramTop = 650;
            int innerDiagramTop = diagramTop +2;
            int labelTop = diagramTop-5;
            // The label shows count / total as a percentage in format "00.00". For example, 7 of
            // 10 prints "70.00%" and 1 of 3 prints "33.33%".
            graphics.DrawString("Pass - " + ((double)pdfData.passCount / (double)total * 100).ToString("00.00") + "%", new XFont("Arial", 10), passBrush, new XPoint(100, labelTop));
            // A filled 50 pt disk with a 46 pt white disk inset by 2 pt leaves a thin colored
            // ring. The pie is then drawn filled over the ring area from 270 degrees, clockwise by
            // the computed angle.
            graphics.DrawEllipse(new XPen(passColor), passBrush, 100, diagramTop, 50, 50);
            graphics.DrawEllipse(new XPen(whiteColor), whiteBrush, 102, innerDiagramTop, 46, 46);
            if (pdfData.passCount!=0)
                graphics.DrawPie(new XPen(passColor), passBrush, 100, diagramTop, 50, 50, 270, passCountAngle);

            // Same ring and pie pattern for failures, in red.
            graphics.DrawString("Fail - " + ((double)pdfData.failCount / (double)total * 100).ToString("00.00") + "%", new XFont("Arial", 10), failBrush, new XPoint(210, labelTop));
            graphics.DrawEllipse(new XPen(failColor), failBrush, 210, diagramTop, 50, 50);
            graphics.DrawEllipse(new XPen(whiteColor), whiteBrush, 212, innerDiagramTop, 46, 46);
            if (pdfData.failCount!=0)
                graphics.DrawPie(new XPen(failColor), failBrush, 210, diagramTop, 50, 50, 270, failCountAngle);

            // Same pattern for inconclusive results, in orange.
            graphics.DrawString("Inconclusive - " + ((double)pdfData.inconclusiveCount / (double)total * 100).ToString("00.00") + "%", new XFont("Arial", 10), inconclusiveBrush, new XPoint(320, labelTop));
            graphics.DrawEllipse(new XPen(inconclusiveColor), inconclusiveBrush, 320, diagramTop, 50, 50);
            graphics.DrawEllipse(new XPen(whiteColor), whiteBrush, 322, innerDiagramTop, 46, 46);
            if (pdfData.inconclusiveCount!=0)
                graphics.DrawPie(new XPen(inconclusiveColor), inconclusiveBrush, 320, diagramTop, 50, 50, 270, inconclusiveCountAngle);

            // Same pattern for tests not run, in amber.
            graphics.DrawString("NotRun - " + ((double)pdfData.notRunCount / (double)total * 100).ToString("00.00") + "%", new XFont("Arial", 10), notRunBrush, new XPoint(430, labelTop));
            graphics.DrawEllipse(new XPen(notRunColor), notRunBrush, 430, diagramTop, 50, 50);
            graphics.DrawEllipse(new XPen(whiteColor), whiteBrush, 432, innerDiagramTop, 46, 46);

            if (pdfData.notRunCount!=0)
                graphics.DrawPie(new XPen(notRunColor), notRunBrush, 430, diagramTop, 50, 50, 270, notRunCountAngle);

            graphics.Dispose();
        }
        /// <summary>
        /// Hands out m_PdfDoc.Clone() rather than the live m_PdfDoc field.
        /// </summary>
        public Document GetCurrentDoc()
        {
            return m_PdfDoc.Clone();
        }

        /// <summary>
        /// Method:AddMultipleReportTable
        /// function :create report table with a nested table below each row
        /// Description : Creates a table in the pdf with Header and table content; below each row of the first table the header and rows of the second table are added
        /// Exception
        /// </summary>
        public bool AddMultipleReportTable(ReportTable reportTable1, ReportTable reportTable2)
        {
            // Writes an outer table from reportTable1. After each outer data row, it adds a
            // light-blue header row from reportTable2's headers and then that table's data, three
            // values per row. The read position in reportTable2's data (ids2) carries over between
            // outer rows, so its rows are handed out in order.
            try
            {

                string tableHeader = reportTable1.TableHeader;
                List<string> titleRow1 = reportTable1.HeaderRow;
                List<List<string>> tableContent1 = reportTable1.TableData;
                List<int> columnSizes1 = reportTable1.Size;

                string tableHeader2 = reportTable2.TableHeader;
                List<string> titleRow2 = reportTable2.HeaderRow;
                List<List<string>> tableContent2 = reportTable2.TableData;
                List<int> columnSizes2 = reportTable2.Size;

                m_DocSection.AddParagraph();

                if (reportTable1.TableHeadingRequired)
                {
                    Paragraph para1 = m_DocSection.AddParagraph(tableHeader);
                    para1.Format.Font.Name = m_TextFont;
                    para1.Format.Font.Size = (Unit)m_FontSize_TableHead;
                    para1.Format.Font.Bold = true;
                    para1.Format.Font.Underline = Underline.Single;
                    para1.Format.Alignment = ParagraphAlignment.Left;

                    m_DocSection.AddParagraph();
                }
                //*********************************************************/
                Table table = m_DocSection.AddTable();
                table.Borders.Visible = true;
                table.Format.Font.Name = m_TextFont;
                table.Format.Font.Size = (Unit)m_FontSize_Text;

                if (titleRow1.Count == 0)
                    return false;

                double totalWidth = 0;
                for (int iCnt = 0; iCnt < columnSizes1.Count; iCnt++)
                {
                    totalWidth += (columnSizes1[iCnt]);
                }
                bool bLeftDummyRows = false;

                // Unlike AddReportTable, the test here is <= 100, so sizes summing to exactly 100
                // still add a spacer column of zero width.
                if (totalWidth <= 100)
                {
                    bLeftDummyRows = true;
                    // Distribute remaining spaces in left(half) and right(half) column
                    double firstColumnSize = ((100 - totalWidth) / 2);
                    Column dummyColumn1 = table.AddColumn((Unit)((firstColumnSize * A4_WIDTH) / 100));
                    dummyColumn1.Borders.Top.Visible = false;
                    dummyColumn1.Borders.Bottom.Visible = false;
                    dummyColumn1.Borders.Left.Visible = false;
                    dummyColumn1.Shading.Visible = false;
                }
                for (int iCnt = 0; iCnt < titleRow1.Count; iCnt++)
                {
                    double width = 100.0 / titleRow1.Count;
                    if (iCnt < columnSizes1.Count)
                    {
                        width = columnSizes1[iCnt];
                    }

                    Column column = table.AddColumn((Unit)((width * A4_WIDTH) / 100));
                }
                //*********************************************************/

                Row row = table.AddRow();
                row.HeadingFormat = true;
                row.Shading.Color = Colors.Lavender;
                row.Shading.Visible = true;
                row.Format.Font.Bold = true;
                int cellCount = 0;
                int cellCount2 = 0;
                if (bLeftDummyRows)
                {
                    row.Cells[cellCount].Shading.Visible = false;
                    cellCount++;
                }

                for (int iCnt = 0; iCnt < titleRow1.Count; iCnt++, cellCount++)
                {
                    row.Cells[cellCount].AddParagraph(titleRow1[iCnt]);
                }

                int ids2 = 0;

                for (int iCnt = 0; iCnt < tableContent1.Count; iCnt++)
                {
                    // The first outer row is created here; each later one is the row added at the
                    // end of the previous iteration.
                    if (iCnt == 0)
                    {
                        row = table.AddRow(); 
                    }
                    cellCount = 0;
                    if (bLeftDummyRows)
                        cellCount++;
                    List<string> rowData = tableContent1[iCnt];
                    for (int jCnt = 0; jCnt < rowData.Count; jCnt++, cellCount++)
                    {
                        if (rowData[jCnt] == null)
                        {
                            rowData[jCnt] = "Invalid";
                        }
                        row.Cells[cellCount].AddParagraph(rowData[jCnt]);
                    }
                    // The nested header starts at cell index 2, one column to the right of where
                    // outer data begins when the spacer exists.
                    cellCount2 = 2;
                    row = table.AddRow();
                    for (int jCnt2 = 0; jCnt2 < titleRow2.Count; jCnt2++, cellCount2++)
                    {
                        row.HeadingFormat = true;
                        row.Shading.Color = Colors.LightBlue;
                        row.Shading.Visible = true;
                        row.Format.Font.Bold = true;
                        row.Cells[cellCount2].AddParagraph(titleRow2[jCnt2]);
                    }
                    // ids2 is not reset per outer row, so each outer row continues from the
                    // reportTable2 row where the previous one stopped.
                    for (;ids2<tableContent2.Count; ids2++)
                    {
                        List<string> rowData2 = tableContent2[ids2];
                        int kCnt2 = 0;
                        for (int lCnt2 = 0; lCnt2 < rowData2.Count; lCnt2++, cellCount2++)
                        {
                            row = table.AddRow();
                            cellCount2 = 1;
                            if (bLeftDummyRows)
                            {
                                // Writes up to three values per added row into cells 2, 3 and 4,
                                // advancing kCnt2 through the data row. Nulls become "Invalid" in
                                // the caller's list.
                                for (int marg2 = 0; marg2 < 3 && kCnt2 < rowData2.Count; marg2++, kCnt2++)
                                {
                                    cellCount2++;
                                    if (rowData2[kCnt2] == null)
                                    {
                                        rowData2[kCnt2] = "Invalid";
                                    }
                                    row.Cells[cellCount2].AddParagraph(rowData2[kCnt2]);
                                }
                            }
                            // Stops once the integer thirds match. For example, a 3-value row
                            // finishes after one added row (1 == 1), and a 6-value row after two
                            // (2 == 2).
                            if (rowData2.Count / 3 == kCnt2 / 3)
                            {
                                break;
                            }
                        }
                        // When the whole data row is consumed, ids2 moves past it and the loop
                        // ends, so each outer row takes one fully written row from reportTable2.
                        if (!(kCnt2 < rowData2.Count))
                        {
                            ids2++;
                            break;
                        }
                    }
                    // A blank row is prepared for the next outer entry, but not after the last
                    // one.
                    if (iCnt < tableContent1.Count - 1)
                    {
                        row = table.AddRow();
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                m_Host?.WriteToDebugLogger(DebugModeType.STATUS, "ReportModule : CreateReportTable() ", ex);
                return false;
            }
        }
        #endregion
    }
}
