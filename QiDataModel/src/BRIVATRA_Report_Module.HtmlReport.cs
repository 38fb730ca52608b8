/*
 * Builds an HTML compliance report for one test run and writes it to a folder, then copies it into
 * the current report folder. It draws on values kept elsewhere in the class: device and lab text
 * fields, a property table from the results keeper, and the selected tests in
 * ModuleHelper.AllMoiTestList. Selected tests are gathered once into a single list. That list
 * drives the counts, the result summary rows and the detailed rows, so all three sections show the
 * same tests in the same order. Tables go into one ReportHtml object in the order they are built,
 * and that object is rendered to the file only in the finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel
{
    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// Writes the HTML report only when m_SelectHTML is set. The file name uses the
        /// manufacturer and model, not timeStamp. For example, "Acme", "Q-100" in "C:\R" gives
        /// "C:\R\Acme_Q100_BRIVATRA_C3_Report.html" when RemoveSpecialCharacters drops the hyphen.
        /// The finally block always closes the writer, builds the document from whatever tables
        /// were added before any exception, and copies the file to CurrentReportFolder.
        /// </summary>
        public void GenerateHTML_Report(string timeStamp, string folderLocation)
        {
            int iTestCaseFailedCount = 0;
            // Every table is added here with AddTableRow and AddTable, and nothing reaches the
            // disk until CreateHtmlDoc runs in the finally block, so table order in the report is
            // the order of the AddTable calls below.
            ReportHtml brivatraReportHtml = new ReportHtml();
            string strCurrentReportFile;
            StreamWriter sw;
            // When m_SelectHTML is false the method does nothing: no file is created, and neither
            // mFileName nor ModuleHelper.CurrentReportFilePath is changed.
            if (m_SelectHTML == true)
            {
                // The cleaned values are used only to build the file name, while the table cells
                // below show the raw text. The serial number is cleaned but left out of the name,
                // so two units with the same manufacturer and model write to the same file.
                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);
                strCurrentReportFile = folderLocation + "\\" + splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_Report.html";
                // The finally block copies from ModuleHelper.CurrentReportFilePath, not from the
                // local variable, so this assignment has to happen before that copy runs.
                mFileName = strCurrentReportFile;
                ModuleHelper.CurrentReportFilePath = strCurrentReportFile;
                // The writer is created outside the try, so if the path cannot be opened the
                // exception leaves the method before the finally block and no copy is made.
                // Passing false truncates any existing file with this name.
                sw = new StreamWriter(strCurrentReportFile, false, Encoding.GetEncoding("windows-1250"));
                try
                {
                    brivatraReportHtml.AddTitleWithBrivatraLogo("BRIVATRA-QI-C3 Compliance Test Report");

                    PropertyBag Pb = HostRef.PropertyBag;

                    HtmlTable reportHtmllTable = new HtmlTable("BSUT Information", 0, 1, 0, 2);
                    List<HtmlColumn> reportHtmllColumns;
                    HtmlColumn reportHtmlColumn;

                    // Each row is a new list holding a label cell and a value cell. A null or
                    // empty value still gets an empty cell, so every row in these two tables keeps
                    // two columns.
                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Manufacturer", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmlColumn = !String.IsNullOrEmpty(StrManufactureTxt) ? new HtmlColumn(StrManufactureTxt, 500, 0, false) : new HtmlColumn("", 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Model Number", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmlColumn = !String.IsNullOrEmpty(StrModalNoTxt) ? new HtmlColumn(StrModalNoTxt, 500, 0, false) : new HtmlColumn("", 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Serial Number", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmlColumn = !String.IsNullOrEmpty(StrSerialNoTxt) ? new HtmlColumn(StrSerialNoTxt, 500, 0, false) : new HtmlColumn("", 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);
                    brivatraReportHtml.AddTable(reportHtmllTable);

                    // The second table holds lab, engineer, remarks and the caller's timeStamp.
                    // Empty text fields get an empty cell, as in the table above.
                    reportHtmllTable = new HtmlTable("Test Information", 0, 1, 0, 2);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Test Lab", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmlColumn = !String.IsNullOrEmpty(StrTestLabTxt) ? new HtmlColumn(StrTestLabTxt, 500, 0, false) : new HtmlColumn("", 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Test Engineer", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmlColumn = !String.IsNullOrEmpty(StrTestEngTxt) ? new HtmlColumn(StrTestEngTxt, 300, 0, false) : new HtmlColumn("", 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Remarks", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmlColumn = !String.IsNullOrEmpty(StrRemarksTxt) ? new HtmlColumn(StrRemarksTxt, 500, 0, false) : new HtmlColumn("", 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Date and Time", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    // timeStamp is written as given, with no formatting, and appears only in this
                    // cell.
                    reportHtmlColumn = new HtmlColumn(timeStamp, 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);

                    brivatraReportHtml.AddTable(reportHtmllTable);

                    reportHtmllTable = new HtmlTable("Controller and Instrument Information", 0, 1, 0, 2);
                    reportHtmllColumns = new List<HtmlColumn>();

                    reportHtmlColumn = new HtmlColumn("Parameter", 300, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmlColumn = new HtmlColumn("Value", 500, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    // AddTableRow gets true only for the rows that hold column headings. Data rows
                    // throughout the method pass false.
                    reportHtmllTable.AddTableRow(reportHtmllColumns, true);

                    // propTable is a field, so this lookup replaces whatever it held before. If no
                    // table named "PropertyListAfterTestRun" is found, iTotalRows stays 0 and the
                    // table shows only its heading row.
                    propTable = HostRef.ResultsKeeper.GetTable("PropertyListAfterTestRun");
                    long iTotalRows = 0;

                    if (propTable != null)
                        iTotalRows = propTable.GetTotalRows();
                    for (int i = 0; i < iTotalRows; i++)
                    {
                        if (propTable != null)
                        {
                            ArrayList arrayRow = propTable.GetTableRow(i);
                            if (arrayRow != null)
                            {
                                reportHtmllColumns = new List<HtmlColumn>();

                                // Only elements 1 and 2 of each row are shown, as name and value;
                                // element 0 is not used. A row with exactly two elements yields a
                                // name cell and no value cell.
                                if (arrayRow.Count > 1)
                                    reportHtmlColumn = new HtmlColumn(arrayRow[1].ToString(), 300, 0, false);
                                reportHtmllColumns.Add(reportHtmlColumn);

                                if (arrayRow.Count > 2)
                                {
                                    // Only the row whose name is exactly "VIF info" gets its value
                                    // cell built with the extra alignment and red colour
                                    // arguments. Every other value uses the plain four-argument
                                    // cell.
                                    if (arrayRow[1].ToString() == "VIF info")
                                        reportHtmlColumn = new HtmlColumn(arrayRow[2].ToString(), 500, 0, true, System.Windows.Forms.VisualStyles.HorizontalAlign.Left, System.Drawing.Color.Red);
                                    else
                                        reportHtmlColumn = new HtmlColumn(arrayRow[2].ToString(), 500, 0, false);
                                    reportHtmllColumns.Add(reportHtmlColumn);
                                }
                                reportHtmllTable.AddTableRow(reportHtmllColumns, false);

                            }
                        }
                    }
                    brivatraReportHtml.AddTable(reportHtmllTable);

                    IResultsTable tablePrimTestResultHtml = HostRef.ResultsKeeper.GetTable(m_TestResultTable);
                    if (m_SelectTestResults == true)
                    {

                        if (tablePrimTestResultHtml != null)
                        {
                            int iTotalTestCase = (int)tablePrimTestResultHtml.GetTotalRows();
                            iTestCaseFailedCount = iTestCaseFailedCount + iTotalTestCase;
                        }
                    }
                    // Tests are taken in dictionary enumeration order, then list order within each
                    // mode, and only those with IsSelected set are kept. An empty dictionary
                    // leaves the summary counts to GetTestResultCount and produces no result or
                    // detail rows.
                    List<TestCaseDetails> completeTestList = new List<TestCaseDetails>();
                    foreach (KeyValuePair<QIAppMode, List<TestCaseDetails>> element in ModuleHelper.AllMoiTestList)
                    {
                        for (int testCount = 0; testCount < element.Value.Count; testCount++)
                        {
                            if (element.Value[testCount].IsSelected)
                                completeTestList.Add(element.Value[testCount]);
                        }
                    }
                    reportHtmllTable = new HtmlTable("Compliance Test Summary", 0, 0, 0, 2);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Total TestCases", 278, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Selected TestCases Count", 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Pass Count", 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Fail Count", 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Inconclusive Count", 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Not Run Count", 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, true);


                    // The total comes from GetTestList for the current QIHelper.QIAppmode alone.
                    // The other five counts are computed by GetTestResultCount over the selected
                    // tests of every mode in completeTestList.
                    int iTotalTestCases = GetTestList(QIHelper.QIAppmode);
                    int iTotalSelectedTestCases = 0;
                    int iTotalPassTest = 0;
                    int iTotalFailTest = 0;
                    int iTotalInconclusiveTest = 0;
                    int iTotalNotRun = 0;
                    GetTestResultCount(completeTestList, out iTotalSelectedTestCases, out iTotalPassTest, out iTotalFailTest, out iTotalInconclusiveTest, out iTotalNotRun);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn(iTotalTestCases.ToString(), 278, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn(iTotalSelectedTestCases.ToString(), 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn(iTotalPassTest.ToString(), 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn(iTotalFailTest.ToString(), 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn(iTotalInconclusiveTest.ToString(), 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn(iTotalNotRun.ToString(), 265, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmllTable.AddTableRow(reportHtmllColumns, false);
                    brivatraReportHtml.AddTable(reportHtmllTable);

                    reportHtmllTable = new HtmlTable("Result Summary", 0, 0, 0, 2);

                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Sl No", 100, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Test ID", 400, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Test Name", 900, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Test Result", 210, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmllTable.AddTableRow(reportHtmllColumns, true);
                    // Sl No is the 1-based position in completeTestList, so the third selected
                    // test shows "3".
                    for (int testCaseNo = 0; testCaseNo < completeTestList.Count; testCaseNo++)
                    {
                        TestCaseDetails tcSummaryReport = completeTestList[testCaseNo];
                        reportHtmllColumns = new List<HtmlColumn>();
                        reportHtmlColumn = new HtmlColumn((testCaseNo + 1).ToString(), 100, 0, false);
                        reportHtmllColumns.Add(reportHtmlColumn);

                        reportHtmlColumn = new HtmlColumn(tcSummaryReport.TestId, 400, 0, false);
                        reportHtmllColumns.Add(reportHtmlColumn);

                        reportHtmlColumn = new HtmlColumn(tcSummaryReport.DisplayName, 900, 0, false);
                        reportHtmllColumns.Add(reportHtmlColumn);

                        reportHtmlColumn = new HtmlColumn(tcSummaryReport.TestResultObject.TestResult.ToString(), 210, 0, true);
                        reportHtmllColumns.Add(reportHtmlColumn);
                        // The test row is tagged with "PKT" + TestId, the same string later stored
                        // as Linkdatavalue and written as the anchor name in the detailed table.
                        // Its sub-test rows below carry the same tag.
                        reportHtmllTable.AddTableRow(reportHtmllColumns, false, 3, "PKT" + tcSummaryReport.TestId);
                        
                        // Sub-test numbers come from the index in the full TestList, not from a
                        // count of shown rows. If only entries 0 and 2 are selected, the rows are
                        // numbered 1 and 3.
                        for (int testCount = 0; testCount < tcSummaryReport.TestResultObject.TestList.Count; testCount++)
                        {

                            if (tcSummaryReport.TestResultObject.TestList[testCount].m_IsSelected)
                            {
                                reportHtmllColumns = new List<HtmlColumn>();
                                reportHtmlColumn = new HtmlColumn((testCount + 1).ToString(), 100, 0, false);
                                reportHtmllColumns.Add(reportHtmlColumn);

                                reportHtmlColumn = new HtmlColumn(tcSummaryReport.TestResultObject.TestList[testCount].TestName, 395, 5, false);
                                reportHtmllColumns.Add(reportHtmlColumn);

                                reportHtmlColumn = new HtmlColumn(tcSummaryReport.TestResultObject.TestList[testCount].TestName, 900, 0, false);
                                reportHtmllColumns.Add(reportHtmlColumn);

                                reportHtmlColumn = new HtmlColumn(tcSummaryReport.TestResultObject.TestList[testCount].TestResult.ToString(), 210, 0, true);
                                reportHtmllColumns.Add(reportHtmlColumn);
                                reportHtmllTable.AddTableRow(reportHtmllColumns, false,3, "PKT" + tcSummaryReport.TestId);
                            }
                        }
                    }
                    brivatraReportHtml.AddTable(reportHtmllTable);

                    List<HtmlDetailResult> completeHtmlDetailResult = new List<HtmlDetailResult>();
                    int iCounterModuleTestCase = 0;
                    foreach (TestCaseDetails selectedTest in completeTestList)
                    {
                        // Both prefix fields are reset before every GetPrimaryTestResultsHtml
                        // call, so no value left by one test carries into the next within this
                        // loop.
                        _mIPrimTestPrefix = 5;
                        _mISecTestPrefix = 10;
                        List<HtmlLineDetail> htmlPrimLineDetail = GetPrimaryTestResultsHtml(selectedTest.TestResultObject, selectedTest.TestId);
                        List<HtmlLineDetail> htmlSecLineDetail = new List<HtmlLineDetail>();
                        int iCount = 0;
                        // The counter rises once per selected test, including tests whose line
                        // list is empty, so headings are numbered 1, 2, 3 in completeTestList
                        // order.
                        iCounterModuleTestCase++;
                        HtmlTitleAndLink htmlTitleAndLink = new HtmlTitleAndLink();
                        foreach (HtmlLineDetail htmlDetailResult in htmlPrimLineDetail)
                        {
                            // The first line returned for a test becomes its heading, and every
                            // later line becomes a detail row. If the list is empty, the test
                            // still gets an entry with a default HtmlTitleAndLink and no lines.
                            if (iCount == 0)
                            {
                                // For "TC1 : Pass", the split gives "TC1 " and " Pass", so
                                // HeadDetailData becomes "1.   TC1   Pass" and HeadResultData
                                // becomes "Pass". Text after a second colon is dropped. A line
                                // with no colon is used whole, and HeadResultData is left unset.
                                string[] strHeading = Regex.Split(htmlDetailResult.LineDetail, ":");
                                if (strHeading.Length >= 2)
                                {
                                    htmlTitleAndLink.HeadDetailData = iCounterModuleTestCase.ToString() + ".   " + strHeading[0]+ " " + strHeading[1];
                                    htmlTitleAndLink.HeadResultData = strHeading[1].Trim();
                                }
                                else
                                {
                                    htmlTitleAndLink.HeadDetailData = iCounterModuleTestCase.ToString() + ".   " + htmlDetailResult.LineDetail;
                                }
                                htmlTitleAndLink.TestResultDetails = htmlDetailResult.TestResultDetails;
                                htmlTitleAndLink.Linkdatavalue = "PKT" + selectedTest.TestId;
                                htmlTitleAndLink.Linktargetvalue = selectedTest.TestId;
                            }
                            else
                            {
                                htmlSecLineDetail.Add(htmlDetailResult);
                            }
                            iCount++;
                        }
                        completeHtmlDetailResult.Add(new HtmlDetailResult(htmlTitleAndLink, htmlSecLineDetail));
                    }

                    /* --HTML Details -- */
                    reportHtmllTable = new HtmlTable("Detailed Compliance Test Result", 0, 0, 0, 2);
                    reportHtmllColumns = new List<HtmlColumn>();
                    reportHtmlColumn = new HtmlColumn("Test Status", 160, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);

                    reportHtmlColumn = new HtmlColumn("Test Description", 1458, 0, false);
                    reportHtmllColumns.Add(reportHtmlColumn);
                    reportHtmllTable.AddTableRow(reportHtmllColumns, true);

                    
                    foreach (HtmlDetailResult objHtmlDetailResult in completeHtmlDetailResult)
                    {
                        string name = "";
                        reportHtmllColumns = new List<HtmlColumn>();
                        // AddSpace is called with 0 on the numbered heading text before it goes
                        // into the description cell.
                        string strHeading = AddSpace(objHtmlDetailResult.ObjhtmlTitleAndLinkDetail.HeadDetailData, 0);
                        // Only a test whose result is not GR_Not_Run has an anchor tag fragment
                        // appended, named with its "PKT" key. A test that was not run shows the
                        // plain heading text.
                        if (objHtmlDetailResult.ObjhtmlTitleAndLinkDetail.TestResultDetails != AppFrameWork.TestResult.GR_Not_Run)
                        {
                            name = strHeading + " <a style=\"FONT-SIZE: 10pt;FONT-WEIGHT: bold; \"  name=" + objHtmlDetailResult.ObjhtmlTitleAndLinkDetail.Linkdatavalue + " href=#";
                        }
                        else
                            name = strHeading;
                        // The status cell takes whatever markup AddColorToResult returns for the
                        // result value. Heading rows and detail rows both use it.
                        reportHtmlColumn = new HtmlColumn(AddColorToResult(objHtmlDetailResult.ObjhtmlTitleAndLinkDetail.TestResultDetails), 160, 0, false);
                        reportHtmllColumns.Add(reportHtmlColumn);

                        reportHtmlColumn = new HtmlColumn(name, 1450, 0, false);
                        reportHtmllColumns.Add(reportHtmlColumn);

                        // Only heading rows pass underline: true. The detail rows added below use
                        // the default.
                        reportHtmllTable.AddTableRow(reportHtmllColumns, false , underline: true);

                        if (objHtmlDetailResult.ListHtmlLineDetail.Count > 0)
                        {
                            foreach (HtmlLineDetail objHtmlLineDetail in objHtmlDetailResult.ListHtmlLineDetail)
                            {
                                reportHtmllColumns = new List<HtmlColumn>();
                                reportHtmlColumn = new HtmlColumn(AddColorToResult(objHtmlLineDetail.TestResultDetails), 160, 0, false);
                                reportHtmllColumns.Add(reportHtmlColumn);
                                string tempLinkDetail = objHtmlLineDetail.LineDetail;
                                // The comparison is with the four-character string "null", not
                                // with a null reference. For LinkDataValue "12", the cell gets "
                                // #" and a link to #Packet12 showing LinkDisplayString.
                                if (objHtmlLineDetail.LinkDataValue != "null")
                                {
                                    tempLinkDetail = objHtmlLineDetail.LineDetail + " #"+ @"<a  href=#Packet" + objHtmlLineDetail.LinkDataValue + "> " + objHtmlLineDetail.LinkDisplayString + " </a>";
                                }
                                reportHtmlColumn = new HtmlColumn(tempLinkDetail, 1458, 0, false);
                                reportHtmllColumns.Add(reportHtmlColumn);
                                reportHtmllTable.AddTableRow(reportHtmllColumns, false);
                            }
                        }
                    }
                    brivatraReportHtml.AddTable(reportHtmllTable);
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and swallowed, so the finally block still renders
                    // every table added before the failure. The caller receives a partial report
                    // rather than an exception.
                    HostRef.WriteToDebugLogger(DebugModeType.Production, "BRIVATRA_Report_Module : GenerateHTML_Report() - ", ex);
                }
                finally
                {
                    // The writer only creates or truncates the file and writes nothing itself.
                    // Closing it before CreateHtmlDoc, which is given the same path, means the
                    // writer no longer holds the file open when the document is built.
                    sw.Close();
                    brivatraReportHtml.CreateHtmlDoc(strCurrentReportFile);
                    // A copy from an earlier run of the same name is overwritten; a throw here
                    // would reach the caller and stop the rest of its report set.
                    File.Copy(ModuleHelper.CurrentReportFilePath , Path.Combine(ModuleHelper.CurrentReportFolder, Path.GetFileName(strCurrentReportFile)), true);
                }
            }
        }
    }
}
