/*
 * Builds the BRIVATRA C3 compliance report as an HTML file when HTML output is selected, then
 * copies it into the current report folder. GenerateParentHTML_Report fills a ReportHtml with
 * tables in a fixed order: device details, test details, controller and instrument properties,
 * outcome counts, one row per test case, and a detailed section per test case. Test case data
 * comes from the entries of ModuleHelper.resultsKeeper. GetTestResultCount tallies their outcomes,
 * and GetTestList picks the expected test total for the running app mode. The report path is
 * stored in ModuleHelper.CurrentReportFilePath before writing, and the final copy reads it back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using AppFrameWork;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms.VisualStyles;
using TeldeVio;
using System.Drawing;

namespace QiDataModel
{
    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// Does nothing unless m_SelectHTML is set. timeStamp is written as given into the Date and
        /// Time row, and folderLocation is joined to the file name with a backslash, so it should
        /// not end with one.
        /// </summary>
        public void GenerateParentHTML_Report(string timeStamp,string folderLocation)
        {
            // Counts rows of the test result table, but only when m_SelectTestResults is set.
            int iTestCaseCount = 0;
            ReportHtml rh = new ReportHtml();
            if (m_SelectHTML)
            {
                // The stripped copies are used only to build the file name; the table cells below
                // show the unstripped Str...Txt values. Only manufacturer and model go into the
                // name, so the serial number does not affect it.
                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);
                // For example, folder C:\out with stripped values Acme and X1 gives
                // C:\out\Acme_X1_BRIVATRA_C3_Final_Report.html.
                string HtmlFileName = folderLocation + "\\" + splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_Final_Report.html";
                mFileName = HtmlFileName;
                // The copy in the finally block reads this static path, so it must be set before
                // anything below can throw.
                ModuleHelper.CurrentReportFilePath = HtmlFileName;
                // Passing false for append truncates any existing file of this name. The writer is
                // opened before the try, so if opening fails, neither the catch nor the finally
                // runs.
                StreamWriter HTMLFilePointer = new StreamWriter(HtmlFileName, false, Encoding.GetEncoding("windows-1250"));
                try
                {
                    rh.AddTitleWithBrivatraLogo("BRIVATRA-QI-C3 Compliance Test Report");
                    PropertyBag resultBagHTML;
                    List<AppFrameWork.HtmlColumn> rowItems = new List<HtmlColumn>();
                    HtmlColumn column = null;
                    // Holds three label/value rows: a 300-wide label cell and a 500-wide value
                    // cell.
                    HtmlTable dataTable = new HtmlTable("BSUT Information", 0, 1, 0, 2);
                    resultBagHTML = HostRef.PropertyBag;
                    column = new HtmlColumn("Manufacturer", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);

                    // A null or empty value still produces an empty cell, so every row keeps two
                    // columns.
                    if (!String.IsNullOrEmpty(StrManufactureTxt))
                        column = new AppFrameWork.HtmlColumn(StrManufactureTxt, 500, 0, false, HorizontalAlign.Left, new Color());
                    else
                        column = new AppFrameWork.HtmlColumn("", 500, 0, false, HorizontalAlign.Left, new Color());
                    
                    rowItems.Add(column);    
                    // Data rows pass false as the second argument; the header rows further down
                    // pass true.
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    // Each row is built in a new list, leaving the previous list as it was handed
                    // to AddTableRow.
                    rowItems = new List<HtmlColumn>();
                    column = new AppFrameWork.HtmlColumn("Model Number", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    if (!String.IsNullOrEmpty(StrModalNoTxt))
                        column = new AppFrameWork.HtmlColumn(StrModalNoTxt, 500, 0, false, HorizontalAlign.Left, new Color());
                    else
                        column = new AppFrameWork.HtmlColumn("", 500, 0, false, HorizontalAlign.Left, new Color());
                   
                    rowItems.Add(column);
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    rowItems = new List<HtmlColumn>();
                    column = new AppFrameWork.HtmlColumn("Serial Number", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    if(!String.IsNullOrEmpty(StrSerialNoTxt))
                        column = new AppFrameWork.HtmlColumn(StrSerialNoTxt, 500, 0, false, HorizontalAlign.Left, new Color());
                    else
                        column = new AppFrameWork.HtmlColumn("", 500, 0, false, HorizontalAlign.Left, new Color());

                    rowItems.Add(column); 
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    rh.AddTable(dataTable);

                    // Add Test Information as Html table...
                    dataTable = new HtmlTable("Test Information", 0, 1, 0, 2);
                    rowItems = new List<HtmlColumn>();
                    column = new AppFrameWork.HtmlColumn("Test Lab", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);

                    // Same pattern as above: a blank cell replaces a missing value.
                    if (!String.IsNullOrEmpty(StrTestLabTxt))
                        column = new AppFrameWork.HtmlColumn(StrTestLabTxt, 500, 0, false, HorizontalAlign.Left, new Color());
                    else
                        column = new AppFrameWork.HtmlColumn("", 500, 0, false, HorizontalAlign.Left, new Color());
                                
                   
                    rowItems.Add(column);     
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    rowItems = new List<HtmlColumn>();
                    column = new AppFrameWork.HtmlColumn("Test Engineer", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);

                    if(!String.IsNullOrEmpty(StrTestEngTxt))
                        column = new AppFrameWork.HtmlColumn(StrTestEngTxt, 300, 0, false, HorizontalAlign.Left, new Color());
                    else
                        column = new AppFrameWork.HtmlColumn("", 500, 0, false, HorizontalAlign.Left, new Color());
                    
                    rowItems.Add(column); 
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    rowItems = new List<HtmlColumn>();
                    column = new AppFrameWork.HtmlColumn("Remarks", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    if (!String.IsNullOrEmpty(StrRemarksTxt))
                        column = new AppFrameWork.HtmlColumn(StrRemarksTxt, 500, 0, false, HorizontalAlign.Left, new Color());
                    else
                        column = new AppFrameWork.HtmlColumn("", 500, 0, false, HorizontalAlign.Left, new Color());
                   
                    rowItems.Add(column); 
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    rowItems = new List<HtmlColumn>();
                    // The caller's timeStamp string is shown unchanged, with no formatting applied
                    // here.
                    column = new AppFrameWork.HtmlColumn("Date and Time", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    // Time
                    column = new AppFrameWork.HtmlColumn(timeStamp, 500, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column); 
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    rh.AddTable(dataTable);

                    // Starts with a Parameter/Value header row. It is followed by one row per
                    // entry of the results-keeper table named PropertyListAfterTestRun.
                    dataTable = new HtmlTable("Controller and Instrument Information", 0, 1, 0, 2);
                    rowItems = new List<HtmlColumn>();
                    column = new AppFrameWork.HtmlColumn("Parameter", 300, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Value", 500, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    dataTable.AddTableRow(rowItems, true, -1, "null", -1, "null", -1, false);

                    // If the table is missing, rows stays 0 and the loop below adds nothing,
                    // leaving only the header row.
                    propTable = HostRef.ResultsKeeper.GetTable("PropertyListAfterTestRun");
                    long rows = 0;
                    if (propTable != null)
                        rows = propTable.GetTotalRows();

                    for (int cnt = 0; cnt < rows; cnt++)
                    {
                        if (propTable != null)
                        {
                            // Index 1 of a row is taken as the parameter name and index 2 as its
                            // value. A value cell is added only when the row has at least three
                            // entries.
                            ArrayList row = propTable.GetTableRow(cnt);

                            if (row != null)
                            {
                                rowItems = new List<HtmlColumn>();
                                if (row.Count > 1)
                                    column = new AppFrameWork.HtmlColumn(row[1].ToString(), 300, 0, false, HorizontalAlign.Left, new Color());
                                rowItems.Add(column);
                                if (row.Count > 2)
                                {
                                    // Only the row whose name is exactly "VIF info" gets its value
                                    // drawn in red with the boolean flag set. All other values use
                                    // the default colour.
                                    if (row[1].ToString() == "VIF info")
                                        column = new AppFrameWork.HtmlColumn(row[2].ToString(), 500, 0, true, HorizontalAlign.Left, Color.Red);
                                    else
                                        column = new AppFrameWork.HtmlColumn(row[2].ToString(), 500, 0, false, HorizontalAlign.Left, new Color());

                                    rowItems.Add(column);
                                }
                                dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                            }
                        }
                    }
                    rh.AddTable(dataTable);

                    IResultsTable tableResults = HostRef.ResultsKeeper.GetTable(m_TestResultTable);

                    // The row count of m_TestResultTable is added only when m_SelectTestResults is
                    // true and the table exists.
                    if (m_SelectTestResults == true)
                    {
                        if (tableResults != null)
                        {
                            int totalTstCaseCount = (int)tableResults.GetTotalRows();
                            iTestCaseCount = iTestCaseCount + totalTstCaseCount;
                        }
                    }
                    
                    // One entry per ModuleHelper.resultsKeeper item, in the same order. This list
                    // drives the counts, the Result Summary rows and the detailed section, so all
                    // three stay aligned.
                    List<TestCaseDetails> testCaselst = new List<TestCaseDetails>();

                    for (int i = 0; i < ModuleHelper.resultsKeeper.Count; i++)
                        testCaselst.Add(ModuleHelper.resultsKeeper[i].updatedTestCaseDetails);

                    // A six-column header row followed by a single row of numbers.
                    dataTable = new HtmlTable("Compliance Test Summary", 0, 0, 0, 2);
                    rowItems = new List<HtmlColumn>();

                    column = new AppFrameWork.HtmlColumn("Total TestCases", 278, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Selected TestCases Count", 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Pass Count", 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Fail Count", 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Inconclusive Count", 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Not Run Count", 265, 0, false, HorizontalAlign.Left, new Color());
                    
                    rowItems.Add(column);
                    dataTable.AddTableRow(rowItems, true, -1, "null", -1, "null", -1, false);
                    // The Total TestCases column shows the expected count for the app mode, or -1
                    // when the mode is not one GetTestList handles.
                    int iTestCount = GetTestList(TeldeVio.QIHelper.QIAppmode);
                    int iTotalCount, iPassCount , iFailCount, iInconclusiveCount, iNotExecuted;
                    // Selected TestCases Count is filled with iTotalCount, which is the number of
                    // entries in testCaselst.
                    GetTestResultCount(testCaselst, out iTotalCount, out iPassCount, out iFailCount, out iInconclusiveCount, out iNotExecuted);

                    rowItems = new List<HtmlColumn>();

                    column = new AppFrameWork.HtmlColumn(iTestCount.ToString(), 278, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn(iTotalCount.ToString(), 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn(iPassCount.ToString(), 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn(iFailCount.ToString(), 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn(iInconclusiveCount.ToString(), 265, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn(iNotExecuted.ToString(), 265, 0, false, HorizontalAlign.Left, new Color());

                    rowItems.Add(column);
                    dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);
                    rh.AddTable(dataTable);

                    // One row per test case, numbered in list order.
                    dataTable = new HtmlTable("Result Summary", 0, 0, 0, 2);
                    rowItems = new List<HtmlColumn>();

                    column = new AppFrameWork.HtmlColumn("Sl No", 100, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Test ID", 400, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Test Name", 900, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Test Result", 210, 0, false, HorizontalAlign.Left, new Color());

                    rowItems.Add(column);
                    dataTable.AddTableRow(rowItems, true, -1, "null", -1, "null", -1, false);
                    
                    for (int i = 0; i < testCaselst.Count; i++)
                    {
                        TestCaseDetails newresults = testCaselst[i];
                        rowItems = new List<HtmlColumn>();

                        // Serial numbers start at 1, so the first test case shows 1.
                        column = new AppFrameWork.HtmlColumn((i+1).ToString(), 100, 0, false, HorizontalAlign.Left, new Color());
                        rowItems.Add(column);
                        column = new AppFrameWork.HtmlColumn(newresults.TestId.ToString() , 395, 5, false, HorizontalAlign.Left, new Color());
                        rowItems.Add(column);
                        column = new AppFrameWork.HtmlColumn(newresults.TestResultObject.TestName, 900, 0, false, HorizontalAlign.Left, new Color());
                        rowItems.Add(column);
                        column = new AppFrameWork.HtmlColumn(newresults.TestResultObject.TestResult.ToString(), 210, 0, true, HorizontalAlign.Left, new Color());

                        rowItems.Add(column);

                        // The link value "PKT" plus TestId (for example PKT7 for TestId 7) is the
                        // same string later written as the anchor name in that test's detailed
                        // header. This is how a summary row corresponds to its detail.
                        dataTable.AddTableRow(rowItems, false, 3, "PKT"+newresults.TestId, -1, "null", -1, false);
                        
                    }
                    rh.AddTable(dataTable);

                    //Detail
                    List<HtmlDetailResult> alldetailResultData = new List<HtmlDetailResult>();
                    // Numbers the detailed headers from 1. It advances once per test case, even
                    // when a test yields no lines.
                    int pktCount = 0;
                    foreach (TestCaseDetails tc in testCaselst)
                    {
                        // Both fields are reset to 5 and 10 before every call to
                        // GetPrimaryTestResultsHtml, so each test case starts from the same
                        // values.
                        _mIPrimTestPrefix = 5  ;
                        _mISecTestPrefix = 10  ;

                        List<HtmlLineDetail> primResultListData = GetPrimaryTestResultsHtml(tc.TestResultObject, tc.TestId);
                        List<HtmlLineDetail> packetResultListData = new List<HtmlLineDetail>();
                        int k = 0;
                        pktCount++;
                        HtmlTitleAndLink objhtmlTitleAndLinkDetail = new HtmlTitleAndLink();

                        foreach (HtmlLineDetail hldata in primResultListData)
                        {
                            //First line is ID_PKT Number and Result. Creater header title accordingly.
                           
                            if(k ==0 )
                            {
                                // Splits on a literal colon, and only the first two pieces are
                                // used. For example, "PKT_3: PASS" for the second test gives a
                                // header of "2.   PKT_3  PASS" (two spaces, since aa[1] keeps its
                                // leading blank) and a head result of "PASS".
                                string[] aa = Regex.Split(hldata.LineDetail, ":");
                                if (aa.Length >= 2)
                                {
                                    objhtmlTitleAndLinkDetail.HeadDetailData = pktCount.ToString() + ".   " + aa[0] + " " + aa[1];
                                    objhtmlTitleAndLinkDetail.HeadResultData = aa[1].Trim();
                                }
                                else
                                {
                                    // With no colon, the whole line follows the number, and
                                    // HeadResultData keeps its default.
                                    objhtmlTitleAndLinkDetail.HeadDetailData = pktCount.ToString() + ".   " + hldata.LineDetail;
                                }
                                // The header takes its status and link targets from the first line
                                // only.
                                objhtmlTitleAndLinkDetail.TestResultDetails = hldata.TestResultDetails;
                                objhtmlTitleAndLinkDetail.Linkdatavalue = "PKT" + tc.TestId;
                                objhtmlTitleAndLinkDetail.Linktargetvalue = tc.TestId;
                            }
                                
                            else
                            {
                               // Every line after the first becomes a body row of the detail, kept
                               // in order.
                               packetResultListData.Add(hldata);
                                
                            }
                            k++;
                        }

                        // Added even when GetPrimaryTestResultsHtml returned no lines, in which
                        // case the header object keeps its default values.
                        alldetailResultData.Add(new HtmlDetailResult(objhtmlTitleAndLinkDetail, packetResultListData));
                    }
                    // Each test case contributes one header row and then its body rows, in two
                    // columns: coloured status and description.
                    dataTable = new HtmlTable("Detailed Compliance Test Result", 0, 0, 0, 2);
                    rowItems = new List<HtmlColumn>();

                    column = new AppFrameWork.HtmlColumn("Test Status", 160, 0, false, HorizontalAlign.Left, new Color());
                    rowItems.Add(column);
                    column = new AppFrameWork.HtmlColumn("Test Description", 1458, 0, false, HorizontalAlign.Left, new Color());
                  
                    rowItems.Add(column);
                    dataTable.AddTableRow(rowItems, true, -1, "null", -1, "null", -1, false);

                    foreach (HtmlDetailResult htm in alldetailResultData)
                    {
                        string appendHrefLink="" ;
                        rowItems = new List<HtmlColumn>();
                        string headdetail = AddSpace(htm.ObjhtmlTitleAndLinkDetail.HeadDetailData, 0);
                        // Tests whose status is NOT_EXECUTED get plain header text with no anchor.
                        // Every other status gets an anchor named "PKT" plus TestId appended after
                        // the spaced header text.
                        if (htm.ObjhtmlTitleAndLinkDetail.TestResultDetails != TestResult.NOT_EXECUTED)
                        {
                            appendHrefLink = headdetail + " <a style=\"FONT-SIZE: 10pt;FONT-WEIGHT: bold; \"  name=" + htm.ObjhtmlTitleAndLinkDetail.Linkdatavalue +
                                            " href=#";
                        }
                        else
                            appendHrefLink = headdetail;
                        
                        // AddColorToResult turns the status into the cell content for the status
                        // column.
                        column = new AppFrameWork.HtmlColumn(AddColorToResult(htm.ObjhtmlTitleAndLinkDetail.TestResultDetails), 160, 0, false, HorizontalAlign.Left, new Color());
                        rowItems.Add(column);

                        column = new AppFrameWork.HtmlColumn(appendHrefLink, 1450, 0, false, HorizontalAlign.Left, new Color());

                        rowItems.Add(column);
                        // Only detail header rows pass true as the last argument; body rows pass
                        // false.
                        dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, true);

                        if (htm.ListHtmlLineDetail.Count > 0)
                        {
                            foreach (HtmlLineDetail hld in htm.ListHtmlLineDetail)
                            {
                                HorizontalAlign ha = System.Windows.Forms.VisualStyles.HorizontalAlign.Left;
                                rowItems = new List<HtmlColumn>();

                                column = new AppFrameWork.HtmlColumn(AddColorToResult(hld.TestResultDetails), 160, 0, false, HorizontalAlign.Left, new Color());
                                rowItems.Add(column);
                                string htmallines = hld.LineDetail;
                                // The check compares against the literal string "null", the same
                                // marker this code passes to AddTableRow, not against a null
                                // reference.
                                if (hld.LinkDataValue != "null")
                                {
                                    // For example, LinkDataValue 12 and display text Pkt 12 append
                                    // " #<a  href=#Packet12> Pkt 12 </a>" to the line.
                                    htmallines = hld.LineDetail + " #<a  href=#Packet" +
                                        hld.LinkDataValue + "> " + hld.LinkDisplayString +
                                        " </a>";
                                }
                                column = new AppFrameWork.HtmlColumn(htmallines, 1458, 0, false, HorizontalAlign.Left, new Color());

                                rowItems.Add(column);

                                
                                dataTable.AddTableRow(rowItems, false, -1, "null", -1, "null", -1, false);

                            }
                        }

                    }
                    // This is the last table added. Each earlier table appears in the report in
                    // the order it was added.
                    rh.AddTable(dataTable);

                }
                catch (Exception ex)
                {
                    // Any exception while building the tables is logged here. The finally block
                    // still writes the tables added so far, so the report can be partial.
                    HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateHTML_Report() - ", ex);
                }
                finally
                {
                    // The writer is closed first so that CreateHtmlDoc can write the same path
                    // afterwards.
                    HTMLFilePointer.Close();
                    rh.CreateHtmlDoc(HtmlFileName);
                   // A copy from an earlier run of the same name is overwritten. Because this
                   // runs in the finally block, an exception from CreateHtmlDoc or the copy
                   // leaves the method and is not logged by the catch above.
                   File.Copy(ModuleHelper.CurrentReportFilePath, Path.Combine(ModuleHelper.CurrentReportFolder,
                                        Path.GetFileName(HtmlFileName)), true);
                }
            }

            
        }

        /// <summary>
        /// Every entry counts toward iTotalCount. Each entry adds to at most one of the four
        /// outcome counters, and a result outside those four values is counted in none of them. For
        /// example, PASS, FAIL, PASS, NOT_EXECUTED gives total 4, pass 2, fail 1, inconclusive 0,
        /// not executed 1.
        /// </summary>
        static void GetTestResultCount(List<TestCaseDetails> testCaselst, out int iTotalCount, out int iPassCount
            , out int iFailCount, out int iInconclusiveCount, out int iNotExecuted)
        {
            iTotalCount = testCaselst.Count;
            iPassCount = 0 ;
            iFailCount = 0 ;
            iInconclusiveCount =0 ;
            iNotExecuted =0;
            int iSelectCnt = 0;
            for (int i = 0; i < testCaselst.Count; i++)
            {
                // Selected entries are counted into a local only; that count is not among the out
                // values.
                if (testCaselst[i].TestResultObject.m_IsSelected)
                    iSelectCnt++;
                if (testCaselst[i].TestResultObject.TestResult == TestResult.PASS)
                    iPassCount++;
                else if (testCaselst[i].TestResultObject.TestResult== TestResult.FAIL)
                    iFailCount++;
                else if (testCaselst[i].TestResultObject.TestResult == TestResult.INCONCLUSIVE)
                    iInconclusiveCount++;
                else if (testCaselst[i].TestResultObject.TestResult == TestResult.NOT_EXECUTED)
                    iNotExecuted++;
            }
            
        }


        /// <summary>
        /// Maps each of the five handled app modes to its ModuleHelper total. Any other mode
        /// returns the starting value of -1.
        /// </summary>
        static int GetTestList(QIAppMode selectedAppMode)
        {
            int iTestLstCnt = -1;
            if(selectedAppMode == QIAppMode.QiV1)
                iTestLstCnt = ModuleHelper.TotalTestCaseCount;
            else if(selectedAppMode == QIAppMode.V_1_3 )
                iTestLstCnt = ModuleHelper.TotalTestCaseCountV13;
			else if(selectedAppMode == QIAppMode.Quavilor_PPDE)
                iTestLstCnt = ModuleHelper.TotalTestCaseCountPpdeV11;
			else if(selectedAppMode == QIAppMode.Quavilor_PPDE_2_0)
                iTestLstCnt = ModuleHelper.TotalTestCaseCountPpdeV2_0;
			else if(selectedAppMode == QIAppMode.QiHybridV1_3_3)
                iTestLstCnt = ModuleHelper.TotalTestCaseCountV133;
            // The caller shows this value unchanged, so -1 appears in the report as is.
            return iTestLstCnt;
        }
    }
}
