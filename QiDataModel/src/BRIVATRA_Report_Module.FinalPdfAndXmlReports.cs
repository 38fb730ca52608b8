/*
 * Builds the end-of-run reports for a test session: a PDF with session, specification,
 * self-declaration and per-test result sections, and an XML file with device, test, controller and
 * environment information. The PDF method gathers values from module fields, ModuleHelper,
 * QIHelper and the host's configuration. It lays them out in order through one ReportModule_PDF
 * builder and then saves the file. The XML method writes nested elements with an XmlWriter and
 * reads most of its values from the host property bag. GetSelectedPacketTestInfo turns one row of
 * the "TestResultPkts" results table into a ReportTable. All three methods catch and log
 * exceptions instead of rethrowing them.
 */
using AppFrameWork;
using AppFrameWork.C3MoiConfigurations;
using TelroTra;
using TeldeVio;
using MigraDocCore.DocumentObjectModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace QiDataModel
{
    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// Builds the final PDF report at folderLocation, named
        /// "&lt;manufacturer&gt;_&lt;model&gt;_BRIVATRA_C3_Final_Report.pdf" from the cleaned
        /// manufacturer and model text. It returns false when the save fails or an exception is
        /// thrown and logged.
        /// </summary>
        public bool GenerateParentPDF_Report_NOK9(string timeStamp, string folderLocation)
        {
            // Starts as true and is cleared in only two cases, a failed save or a caught
            // exception, so a true return means SaveReportToFile reported success.
            bool bRet = true;
            try
            {
                // GetTestResultCount overwrites all five counters through its out parameters
                // before any of them is read.
                int iPassCount = 0, iTotalTests = 0, iFailCount = 0, iInconclusiveCount = 0, iNotRunCount = 0;
                // The four status colours are used twice: for the percentage rows in the overview
                // and for the per-category ID tables further down.
                Color greenColor = Color.Parse("0xFF28A745");// green
                Color redrFailColor = Color.Parse("0xFFDC3545");// red
                Color orangeInconclusiveColor = Color.Parse("0xFFF16A0F");//orange
                Color yellowNotRunColor = Color.Parse("0xFFFFC107");//yellow
                // Kept on the module field so other members of the class can use the table; this
                // method does not read it again.
                this.propTable = this.HostRef.ResultsKeeper.GetTable("PropertyListAfterTestRun");

                // Cleaned copies are kept on fields. The manufacturer and model copies build the
                // file name below, while the self-declaration section prints the raw StrModalNoTxt
                // and StrSerialNoTxt.
                this.splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                this.splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                this.splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);
                // The configuration object supplies the registration id and the two YES/NO flags
                // in the self-declaration section.
                QIConfiguration objqiConfiguration = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);
                // Example: folderLocation "C:\Out", cleaned manufacturer "Maker" and model "X1"
                // give "C:\Out\Maker_X1_BRIVATRA_C3_Final_Report.pdf". The timeStamp argument is
                // not part of this name.
                string FileName = folderLocation + "\\" + this.splStrManufactureTxt + "_" + this.splStrModalNoTxt + "_BRIVATRA_C3_Final_Report.pdf";
                // Stores the full output path on the module so other members can find the saved
                // PDF.
                this.mFileName = FileName;

                // Makes sure the Report folder under the application data folder exists; the PDF
                // itself is written to folderLocation, not to this folder.
                string strFilePath = HostRef.AppDataFolder + "Report\\";
                if (!Directory.Exists(strFilePath))
                {
                    Directory.CreateDirectory(strFilePath);
                }

                // Carries the result counts and the isPieResultReq flag into SaveReportToFile at
                // the end.
                pdfInfoClass pdfInfoObj = new pdfInfoClass();

                // One builder collects every section in the order of the calls below, and nothing
                // reaches disk until SaveReportToFile.
                ReportModule_PDF RMObj = new ReportModule_PDF(HostRef, MigraDocCore.DocumentObjectModel.Orientation.Portrait);

                // The spacing and font sizes are set before any content is added to the builder.
                RMObj.SetLinespacing(1);
                RMObj.SetTextFontSize(8);
                RMObj.SetTableHeaderFontSize(35);
                RMObj.SetTitleFontSize(25);
                RMObj.SetSubTitleFontSize(12);

                // The header holds the title, a left image taken from the folder of the running
                // assembly, a right image from the host's temp path, a footer with the application
                // name and version, and the time the report is built.
                HeaderInfo header = new HeaderInfo("BRIVATRA-WP-TPR-C3 Reference Tester Quality Report", true);
                // If GetParent returns null, the null-conditional yields null and the
                // concatenation gives just "\AppLogo.png".
                header.ImagePathLeft = Directory.GetParent(System.Reflection.Assembly.GetExecutingAssembly().Location)?.ToString() + "\\AppLogo.png";
                header.ImagePathRight = this.HostRef.TempFilePath + "BRIVATRA_Logo.png";
                header.FooterText = "This report is generated using " + ModuleHelper.AppName + " ( Version: " + ModuleHelper.SWVersion + ")";
                // This header date is the moment of report creation; the run's start and stop
                // times appear separately in the overview section.
                header.Date = System.DateTime.Now.ToLongDateString() + " : " + System.DateTime.Now.ToLongTimeString();
                RMObj.AddHeaderInfo(header);

                MigraDocCore.DocumentObjectModel.ParagraphFormat Style1 = new ParagraphFormat();
                Style1.Font.Underline = Underline.None;
                Style1.Font.Bold = false;
                Style1.Font.Size = 15;

                PropertyBag propertyBag = this.HostRef.PropertyBag;
                //ReportDataHeading
                RMObj.AddEmptyLine();
                // The session section lists the application, the playlist, the pool identifier, a
                // random number and the operator's contact details, each as a black
                // parameter/value row.
                RMObj.Add_SubTitle("Test Session Information");
                RMObj.Add_ParameterValuePairNOk9("Name", ModuleHelper.AppName, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("PlayList", "Compliance Testing", Colors.Black);
                // Formats the first PRMC code as upper-case hex padded to four digits, e.g. 26
                // gives "1A", then "001A", shown as "0x001A". An empty collection makes First
                // throw, and the outer catch returns false.
                RMObj.Add_ParameterValuePairNOk9("Test Tool PRMC Pool Identifier", "0x" + ModuleHelper.PRMCcode.First().ToString("X").PadLeft(4, '0'), Colors.Black);
                Random randoInstance = new Random();
                // Next's upper bound is exclusive, so the number has eight or nine digits; a new
                // Random is created on each call.
                long randomNumber = randoInstance.Next(10000000, 1000000000);
                RMObj.Add_ParameterValuePairNOk9("Randomization Seed", randomNumber.ToString(), Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Operator", this.StrTestEngTxt, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Phone", this.StrphoneNumber, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Mail", this.StrEmail, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Note", this.StrRemarksTxt, Colors.Black);
                RMObj.AddEmptyLine();
                RMObj.Add_SubTitle("Specifications/standards tested");

                // Only the application mode selects a value here. The low-power mode marks Qi
                // 1.2.4 with "100", both 1.3 modes mark Qi 1.3 with "100", and any other mode
                // leaves all three rows blank.
                string strQi_124 = "";
                string strQi_130 = "";
                string strQi_131 = "";
                if (QIHelper.QIAppmode == QIAppMode.WPC_QI_1_1_2_LOW_POWER)
                    strQi_124 = "100";
                else if (QIHelper.QIAppmode == QIAppMode.WPC_QI1_3)
                    strQi_130 = "100";
                else if (QIHelper.QIAppmode == QIAppMode.WPC_QI1_3_FEP20)
                    strQi_130 = "100";

                RMObj.Add_ParameterValuePairNOk9("Qi 1.2.4", strQi_124, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Qi 1.3", strQi_130, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Qi Market Inspection", strQi_131, Colors.Black);

                // These specification rows are always printed with empty values.
                RMObj.Add_ParameterValuePairNOk9("IEC FOD (by proxy)", "", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Quavilor Proprietary Extension 1.0.4", "", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Quavilor Proprietary Extension 1.1.0", "", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Qi EnergyStar Efficiency (draft)", "", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("IEC Efficiency (draft)", "", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("CE4A", "", Colors.Black);

                RMObj.AddEmptyLine();

                // Collects the updated details of each resultsKeeper entry in index order, and
                // that order fixes the order of IDs and summaries in the PDF.
                List<TestCaseDetails> testCaseDetailsList = new List<TestCaseDetails>();
                for (int i = 0; i < ModuleHelper.resultsKeeper.Count; i++)
                    testCaseDetailsList.Add(ModuleHelper.resultsKeeper[i].updatedTestCaseDetails);

                // Fills the total and the four per-status counts that drive the percentages and
                // pdfInfoObj.
                GetTestResultCount(testCaseDetailsList, out iTotalTests, out iPassCount, out iFailCount, out iInconclusiveCount, out iNotRunCount);

                // Each percentage is count / total * 100 in double arithmetic, and the float
                // literal is widened to double. For example, 7 passes out of 20 tests give 35,
                // printed with "00.00" as "35.00%"; 5.5 prints as "05.50%" and 100 as "100.00%".
                double fPassPercentage = ((double)iPassCount / (double)iTotalTests) * 100.0f;
                double fFailPercentage = ((double)iFailCount / (double)iTotalTests) * 100.0f;
                double fInconclusivePercentage = ((double)iInconclusiveCount / (double)iTotalTests) * 100.0f;
                double fnotRunPercentage = ((double)iNotRunCount / (double)iTotalTests) * 100.0f;
                //ResultTable
                pdfInfoObj.passCount = iPassCount;
                pdfInfoObj.failCount = iFailCount;
                pdfInfoObj.inconclusiveCount = iInconclusiveCount;
                pdfInfoObj.notRunCount = iNotRunCount;
                pdfInfoObj.totalTests = iTotalTests;
                RMObj.Add_SubTitle("Overview");
                // Start and stop times come from ModuleHelper and are printed to the millisecond
                // in year-month-day order.
                RMObj.Add_ParameterValuePairNOk9("Started", ModuleHelper.executionStartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Finished", ModuleHelper.executionStopTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Total Number Of Tests", iTotalTests.ToString(), Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Passed", fPassPercentage.ToString("00.00") + "%", greenColor);
                RMObj.Add_ParameterValuePairNOk9("Failed", fFailPercentage.ToString("00.00") + "%", redrFailColor);
                RMObj.Add_ParameterValuePairNOk9("Inconclusive", fInconclusivePercentage.ToString("00.00") + "%", orangeInconclusiveColor);
                RMObj.Add_ParameterValuePairNOk9("Not Run", fnotRunPercentage.ToString("00.00") + "%", yellowNotRunColor);
                // Begins a new page so the self-declaration form does not share a page with the
                // overview.
                RMObj.StartNewPage();

                RMObj.AddEmptyLine();

                RMObj.Add_SubTitle("Self Declaration Form");
                // Device values come from three places: ModuleHelper for the brand, module fields
                // for the product name and serial number, and QIHelper's capability object and
                // profile for the rest.
                RMObj.Add_ParameterValuePairNOk9("Brand", ModuleHelper.strDUTname, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Product Name", this.StrModalNoTxt, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Qi Registration id", objqiConfiguration.qiID, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Serial Number", this.StrSerialNoTxt, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Manufacturer Code", QIHelper.objgetCap.manufacturerCode, Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Power Profile", QIHelper._dutProfile.ToString(), Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Tranmitetr Design", "", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Potential Load Power", QIHelper.objgetCap.potentialPower.ToString() + "W", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Is Authentication Support", QIHelper.objgetCap.AI.ToString(), Colors.Black);

                RMObj.Add_ParameterValuePairNOk9("Is Not Resonance Sensitive", QIHelper.objgetCap.NRS.ToString(), Colors.Black);

                // Joins the supported PROP entries with a trailing space each, e.g. "A" and "B"
                // give "A B ". When supportedProps is null, the lifted comparison i < null is
                // false, so the loop does not run and the row stays empty.
                string implmentedProp_DataPacket = "";
                for (int i = 0; i < QIHelper.supportedProps?.Count; i++)
                {
                    implmentedProp_DataPacket = implmentedProp_DataPacket + QIHelper.supportedProps[i] + " ";
                }
                RMObj.Add_ParameterValuePairNOk9("Implemented PROP Data Packets", implmentedProp_DataPacket, Colors.Black);

                // These two request rows always print "NO".
                RMObj.Add_ParameterValuePairNOk9("Implemented SRQ/PROP Requests", "NO", Colors.Black);
                RMObj.Add_ParameterValuePairNOk9("Implemented ADC/PROP Requests", "NO", Colors.Black);


                // The configuration flag alone chooses between "YES" and "NO" for this row.
                if (objqiConfiguration.support25W)
                    RMObj.Add_ParameterValuePairNOk9("2.5W USB Power Supply", "YES", Colors.Black);
                else
                    RMObj.Add_ParameterValuePairNOk9("2.5W USB Power Supply", "NO", Colors.Black);

                if (objqiConfiguration.isMultiTx)
                    RMObj.Add_ParameterValuePairNOk9("Multiple TX BSUT", "YES", Colors.Black);
                else
                    RMObj.Add_ParameterValuePairNOk9("Multiple TX BSUT", "NO", Colors.Black);

                // Printed with an empty value.
                RMObj.Add_ParameterValuePairNOk9("Number of Digital Ping Retries", "", Colors.Black);
                // Last row of the self-declaration form; the results pages follow.
                RMObj.Add_ParameterValuePairNOk9("Is WPID Support", QIHelper.objgetCap.wpid.ToString(), Colors.Black);

                // Splits the tests by result into four lists, and builds four newline-separated ID
                // strings for the category tables, keeping the order of testCaseDetailsList.
                string strPassedTests = "";
                string strFailedTests = "";
                string strInconclusiveTests = "";
                string strNotRunTests = "";
                List<TestCaseDetails> PassedIds = new List<TestCaseDetails>();
                List<TestCaseDetails> failedIds = new List<TestCaseDetails>();
                List<TestCaseDetails> inconclusiveIds = new List<TestCaseDetails>();
                List<TestCaseDetails> notRunIds = new List<TestCaseDetails>();
                // Each test matches at most one of the four result values, so it lands in at most
                // one list. A result outside these four is left out of every list and string.
                for (int i = 0; i < testCaseDetailsList.Count; i++)
                {
                    if (testCaseDetailsList[i].TestResultObject.TestResult == TestResult.PASS)
                    {
                        PassedIds.Add(testCaseDetailsList[i]);
                        strPassedTests = strPassedTests + testCaseDetailsList[i].TestId + "\n";
                    }
                    if (testCaseDetailsList[i].TestResultObject.TestResult == TestResult.FAIL)
                    {
                        failedIds.Add(testCaseDetailsList[i]);
                        strFailedTests = strFailedTests + testCaseDetailsList[i].TestId + "\n";
                    }
                    if (testCaseDetailsList[i].TestResultObject.TestResult == TestResult.INCONCLUSIVE)
                    {
                        inconclusiveIds.Add(testCaseDetailsList[i]);
                        strInconclusiveTests = strInconclusiveTests + testCaseDetailsList[i].TestId + "\n";
                    }
                    if (testCaseDetailsList[i].TestResultObject.TestResult == TestResult.NOT_RUN)
                    {
                        notRunIds.Add(testCaseDetailsList[i]);
                        strNotRunTests = strNotRunTests + testCaseDetailsList[i].TestId + "\n";
                    }
                }
                // The category ID tables and the detailed summaries start on a fresh page.
                RMObj.StartNewPage();


                RMObj.AddEmptyLine();

                RMObj.Add_SubTitle("Passed Tests");//greenColor
                // Each category table holds one ID per line in that category's colour. An empty
                // category still gets its heading and a table with an empty string. The last
                // argument is 11 here and for the per-test title rows, and 7 for the detail rows.
                RMObj.Add_SingleLineTable(strPassedTests, greenColor, "", 11);
                RMObj.Add_SubTitle("Failed Tests");//redrFailColor
                RMObj.Add_SingleLineTable(strFailedTests, redrFailColor, "", 11);
                RMObj.Add_SubTitle("Inconclusive Tests");//orangeInconclusiveColor
                RMObj.Add_SingleLineTable(strInconclusiveTests, orangeInconclusiveColor, "", 11);
                RMObj.Add_SubTitle("NotRun Tests");//yellowNotRunColor
                RMObj.Add_SingleLineTable(strNotRunTests, yellowNotRunColor, "", 11);

                RMObj.AddEmptyLine();
                // Summaries follow the fixed order passed, failed, inconclusive, not run. Each
                // test gets a coloured title row with its status label, then a detail table, then
                // a divider line.
                RMObj.Add_SubTitle("Test Results Summary");

                foreach (TestCaseDetails passedtest in PassedIds)
                {
                    string strTestdesc = "";
                    // The detail text starts with the test's own description line if it has one,
                    // then each sub-result's name on its own line with its description on the next
                    // line after a tab. Example: description "D" and sub-results ("T1","d1") and
                    // ("T2","") give "D\nT1\n\td1\nT2\n".
                    RMObj.Add_SingleLineTable(passedtest.DisplayName, Color.Parse("0xff198754"), "Passed", 11);
                    // A null description is not equal to "", so it is appended, and string
                    // concatenation turns it into an empty line.
                    if (passedtest.TestResultObject.TestDesc != "")
                        strTestdesc = strTestdesc + passedtest.TestResultObject.TestDesc + "\n";
                    foreach (QITestResult tempresult in passedtest.TestResultObject.TestList)
                    {
                        strTestdesc = strTestdesc + tempresult.TestName + "\n";
                        if (tempresult.TestDesc != "")
                            strTestdesc = strTestdesc + "\t" + tempresult.TestDesc + "\n";
                    }
                    // The detail table is added even when the text is empty, so every listed test
                    // produces the same three blocks.
                    RMObj.Add_SingleLineTable(strTestdesc, Color.Parse("Black"), "", 7);
                    RMObj.AddDivLine();
                }
                foreach (TestCaseDetails failedTest in failedIds)
                {
                    string strTestdesc = "";
                    // The failed block repeats the passed block's layout, with its own title
                    // colour and "Failed" label.
                    RMObj.Add_SingleLineTable(failedTest.DisplayName, Color.Parse("0xfff44336"), "Failed", 11);
                    if (failedTest.TestResultObject.TestDesc != "")
                        strTestdesc = strTestdesc + failedTest.TestResultObject.TestDesc + "\n";
                    foreach (QITestResult tempresult in failedTest.TestResultObject.TestList)
                    {
                        strTestdesc = strTestdesc + tempresult.TestName + "\n";
                        if (tempresult.TestDesc != "")
                            strTestdesc = strTestdesc + "\t" + tempresult.TestDesc + "\n";
                    }
                    RMObj.Add_SingleLineTable(strTestdesc, Color.Parse("Black"), "", 7);
                    RMObj.AddDivLine();
                }
                foreach (TestCaseDetails inConcTest in inconclusiveIds)
                {
                    string strTestdesc = "";
                    // The inconclusive block follows the same layout; only the title colour and
                    // label differ.
                    RMObj.Add_SingleLineTable(inConcTest.DisplayName, Color.Parse("0xfff16a0f"), "Inconclusive", 11);
                    if (inConcTest.TestResultObject.TestDesc != "")
                        strTestdesc = strTestdesc + inConcTest.TestResultObject.TestDesc + "\n";
                    foreach (QITestResult tempresult in inConcTest.TestResultObject.TestList)
                    {
                        strTestdesc = strTestdesc + tempresult.TestName + "\n";
                        if (tempresult.TestDesc != "")
                            strTestdesc = strTestdesc + "\t" + tempresult.TestDesc + "\n";
                    }
                    RMObj.Add_SingleLineTable(strTestdesc, Color.Parse("Black"), "", 7);
                    RMObj.AddDivLine();
                }
                foreach (TestCaseDetails notRunTest in notRunIds)
                {
                    string strTestdesc = "";
                    // The not-run block is the last of the four and uses the same layout.
                    RMObj.Add_SingleLineTable(notRunTest.DisplayName, Color.Parse("0xffffc107"), "Not Run", 11);
                    if (notRunTest.TestResultObject.TestDesc != "")
                        strTestdesc = strTestdesc + notRunTest.TestResultObject.TestDesc + "\n";
                    foreach (QITestResult tempresult in notRunTest.TestResultObject.TestList)
                    {
                        strTestdesc = strTestdesc + tempresult.TestName + "\n";
                        if (tempresult.TestDesc != "")
                            strTestdesc = strTestdesc + "\t" + tempresult.TestDesc + "\n";
                    }
                    RMObj.Add_SingleLineTable(strTestdesc, Color.Parse("Black"), "", 7);
                    RMObj.AddDivLine();
                }
                // Set on pdfInfoObj right before the save, together with the counts filled
                // earlier.
                pdfInfoObj.isPieResultReq = true;
                //Saving File
                if (!RMObj.SaveReportToFile(FileName, pdfInfoObj))
                {
                    bRet = false;
                }
            }
            catch (Exception ex)
            {

                // Errors are logged at ERROR level through the host logger, and the method returns
                // false instead of propagating.
                this.HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GeneratePDF_Report() - ", ex);
                bRet = false;

            }
            return bRet;
        }

        /// <summary>
        /// Returns null when the "TestResultPkts" table is missing, when iRowIndex is not below its
        /// row count, or when an exception occurs before the table is created. Otherwise it returns
        /// a seven-column table with one row per record found in the chosen results row.
        /// </summary>
        public ReportTable GetSelectedPacketTestInfo(int iRowIndex, string strSelPktDesc)
        {
            ReportTable reportTable = null;
            try
            {
                IResultsTable results_Table = this.HostRef.ResultsKeeper.GetTable("TestResultPkts");
                if (results_Table != null)
                {
                    // The row count is cast to int before the index comparison below.
                    int iTotalRows = (int)results_Table.GetTotalRows();
                    // Record numbers in the first column count from 1 in reading order; the count
                    // cell read from the row does not affect them.
                    int iCount = 1;
                    if (iRowIndex < iTotalRows)
                    {
                        reportTable = new ReportTable();
                        // The caption has two lines: a fixed title, then the packet description
                        // passed in by the caller.
                        string strHeaderCaption = "Selected Packet Test Result\n";
                        strHeaderCaption += "Selected Packet: " + strSelPktDesc;
                        reportTable.TableHeader = strHeaderCaption;
                        reportTable.TableHeadingRequired = true;
                        // The seven column widths add up to 100, and the headers are in the same
                        // order as the values added to rowData below.
                        reportTable.AddHeader("Sl No", 5);
                        reportTable.AddHeader("Test Name", 25);
                        reportTable.AddHeader("Test Result", 10);
                        reportTable.AddHeader("Test Limit", 15);
                        reportTable.AddHeader("Average Value", 15);
                        reportTable.AddHeader("Minimum Value", 15);
                        reportTable.AddHeader("Maximum Value", 15);
                        ArrayList row = results_Table.GetTableRow(iRowIndex);

                        if (row != null)
                        {
                            // Cell 0 is skipped, and each record uses seven consecutive cells: a
                            // count, then name, result, limit, average, minimum and maximum. The
                            // six j++ in the body plus the loop's own increment move j forward by
                            // seven, so a 15-cell row gives records at cells 1–7 and 8–14.
                            for (int j = 1; j < row.Count; j++)
                            {
                                List<string> rowData = new List<string>();
                                int TempDataCount = 0;
                                int.TryParse(row[j].ToString(), out TempDataCount);
                                j++;
                                // If the row ends partway through a record, the index here throws
                                // ArgumentOutOfRangeException. The catch logs it, and the table
                                // already built, with the complete records so far, is still
                                // returned.
                                string strTestName = row[j].ToString();
                                j++;
                                string strTestResult = row[j].ToString();
                                j++;
                                string testLimit = row[j].ToString();
                                j++;
                                string avgvalue = row[j].ToString();
                                j++;
                                string minvalue = row[j].ToString();
                                j++;
                                string maxvalue = row[j].ToString();

                                rowData.Add(iCount.ToString());
                                rowData.Add(strTestName);
                                rowData.Add(strTestResult);
                                rowData.Add(testLimit);
                                rowData.Add(avgvalue);
                                rowData.Add(minvalue);
                                rowData.Add(maxvalue);

                                // Rows are added in the same column order as the headers.
                                reportTable.AddTableRow(rowData);
                                iCount++;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs at ERROR level; the method then returns whatever reportTable held when the
                // exception occurred.
                this.HostRef.WriteToDebugLogger(DebugModeType.ERROR, "C3 : BRIVATRA_Report_Module : GetSelectedPacketTestInfo() -> ", ex);
            }
            // Callers must handle a null result; GenerateXML_Report checks for it before reading
            // TableData.
            return reportTable;
        }

        /// <summary>
        /// Writes the XML report to folderLocation as "BRIVATRA_PD_Report_&lt;timeStamp&gt;.XML".
        /// Nothing is written unless m_SelectXML is set. Any exception is logged and not rethrown.
        /// </summary>
        public void GenerateXML_Report(string timeStamp, string folderLocation)
        {
            try
            {
                int iPassCount = 0, iTotalTests = 0;
                // Example: folderLocation "C:\Out" and timeStamp "T" give
                // "C:\Out\BRIVATRA_PD_Report_T.XML".
                string strFilePath = folderLocation + "\\BRIVATRA_PD_Report_" + timeStamp + ".XML";

                // When m_SelectXML is false, no file is created, and the method goes straight to
                // the existence check below.
                if (this.m_SelectXML)
                {
                    // One variable is reused for every field; each read resets it, falling back to
                    // "NA" when the property bag value is null or empty.
                    string strTempVal = "NA";
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    // Indent makes the writer put each element on its own line with nesting
                    // indentation.
                    XmlWriter XW = XmlWriter.Create(strFilePath, settings);

                    // Layout: the root C3_Compliance_Test_Report holds DUT_Information,
                    // Test_Information, Controller_and_Instrument_Information and
                    // Environment_Information. Each WriteEndElement closes the most recently
                    // opened element, so the pairs must stay balanced.
                    XW.WriteStartDocument();
                    XW.WriteComment("BRIVATRA C3 Compliance Testing Software");
                    XW.WriteStartElement("C3_Compliance_Test_Report");
                    XW.WriteStartElement("DUT_Information");
                    PropertyBag propertyBag = this.HostRef.PropertyBag;
                    // Property bag keys are the names of the PropertyItem enum members.
                    if (!string.IsNullOrEmpty(propertyBag.GetValue(AppFrameWork.PropertyItem.MANUFACTURE_NAME.ToString())))
                        strTempVal = propertyBag.GetValue(AppFrameWork.PropertyItem.MANUFACTURE_NAME.ToString());
                    else
                        strTempVal = "NA";
                    // WriteString would escape these characters anyway; here they are replaced
                    // with spaces, so "<A>" is written as " A ".
                    strTempVal = strTempVal.Replace('<', ' ').Replace('>', ' ');
                    XW.WriteStartElement("Manufacturer");
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();
                    if (!string.IsNullOrEmpty(propertyBag.GetValue(AppFrameWork.PropertyItem.MODEL_NO.ToString())))
                        strTempVal = propertyBag.GetValue(AppFrameWork.PropertyItem.MODEL_NO.ToString());
                    else
                        strTempVal = "NA";
                    strTempVal = strTempVal.Replace('<', ' ').Replace('>', ' ');
                    XW.WriteStartElement("Model_Number");
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();
                    if (!string.IsNullOrEmpty(propertyBag.GetValue(AppFrameWork.PropertyItem.SERIAL_NO.ToString())))
                        strTempVal = propertyBag.GetValue(AppFrameWork.PropertyItem.SERIAL_NO.ToString());
                    else
                        strTempVal = "NA";
                    strTempVal = strTempVal.Replace('<', ' ').Replace('>', ' ');
                    XW.WriteStartElement("Serial_No");
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();
                    // Closes DUT_Information before Test_Information is opened as its sibling.
                    XW.WriteEndElement();
                    XW.WriteStartElement("Test_Information");
                    if (!string.IsNullOrEmpty(propertyBag.GetValue(AppFrameWork.PropertyItem.TEST_LAB_DETAIL.ToString())))
                        strTempVal = propertyBag.GetValue(AppFrameWork.PropertyItem.TEST_LAB_DETAIL.ToString());
                    else
                        strTempVal = "NA";
                    strTempVal = strTempVal.Replace('<', ' ').Replace('>', ' ');
                    XW.WriteStartElement("Test_Lab");
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();
                    if (!string.IsNullOrEmpty(propertyBag.GetValue(AppFrameWork.PropertyItem.TESTENGINEER_NAME.ToString())))
                        strTempVal = propertyBag.GetValue(AppFrameWork.PropertyItem.TESTENGINEER_NAME.ToString());
                    else
                        strTempVal = "NA";
                    strTempVal = strTempVal.Replace('<', ' ').Replace('>', ' ');
                    XW.WriteStartElement("Test_Engineer");
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();
                    if (!string.IsNullOrEmpty(propertyBag.GetValue(AppFrameWork.PropertyItem.REMARKS_DETAIL.ToString())))
                        strTempVal = propertyBag.GetValue(AppFrameWork.PropertyItem.REMARKS_DETAIL.ToString());
                    else
                        strTempVal = "NA";
                    strTempVal = strTempVal.Replace('<', ' ').Replace('>', ' ');
                    XW.WriteStartElement("Remarks");
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();

                    // The caller's timeStamp is written as given, without the NA fallback or
                    // bracket replacement applied to the other fields.
                    strTempVal = timeStamp;
                    XW.WriteStartElement("Date");
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();

                    // Closes Test_Information.
                    XW.WriteEndElement();

                    // TEST_NODE nests inside the controller element and holds the two version
                    // strings and three elements with no content.
                    XW.WriteStartElement("Controller_and_Instrument_Information");
                    XW.WriteStartElement("TEST_NODE");

                    XW.WriteStartElement("BRIVATRA_C3_Software_Version");
                    XW.WriteString(this.HostRef.AppVersion.ToString());
                    XW.WriteEndElement();
                    XW.WriteStartElement("BRIVATRA_C3_Firmware_Version");
                    XW.WriteString(Qi_Controller.FwVersion.ToString());
                    XW.WriteEndElement();

                    // An element closed with nothing written inside it is output in the short
                    // self-closing form.
                    XW.WriteStartElement("Noise_RX_Calibration");
                    XW.WriteEndElement();

                    XW.WriteStartElement("Instrument_Info");
                    XW.WriteEndElement();

                    XW.WriteStartElement("Load_Information");
                    XW.WriteEndElement();

                    // The first call closes TEST_NODE, the second closes
                    // Controller_and_Instrument_Information.
                    XW.WriteEndElement();
                    XW.WriteEndElement();

                    // The signal source type is compared with the name of SourceType.OFFLINE.
                    // Offline gives an element called Signal_Source_Filename holding the file
                    // name; any other value gives Signal_Source_Channel_Number holding the channel
                    // number.
                    string strSignalSrce = this.HostRef.PropertyBag.GetValue(AppFrameWork.PropertyItem.SIGNAL_SOURCE_TYPE.ToString());
                    string strTagInfo = "Signal Source";
                    if (strSignalSrce.ToString() == SourceType.OFFLINE.ToString())
                    {
                        strTagInfo = "Signal_Source_Filename";
                        strTempVal = this.HostRef.PropertyBag.GetValue(AppFrameWork.PropertyItem.SIGNAL_SOURCE_FILE_NAME.ToString());
                    }
                    else
                    {
                        strTagInfo = "Signal_Source_Channel_Number";
                        strTempVal = this.HostRef.PropertyBag.GetValue(AppFrameWork.PropertyItem.SIGNAL_SOURCE_CHANNELNO.ToString());
                    }

                    XW.WriteStartElement("Environment_Information");
                    XW.WriteStartElement("Tester");
                    XW.WriteString("BRIVATRA C3 Compliance Testing Software");
                    XW.WriteEndElement();

                    XW.WriteStartElement("Signal_Source");
                    XW.WriteString(strSignalSrce);
                    XW.WriteEndElement();

                    // The element name is the one chosen above, so the XML uses one of two tag
                    // names depending on the source type.
                    XW.WriteStartElement(strTagInfo);
                    XW.WriteString(strTempVal);
                    XW.WriteEndElement();
                    XW.WriteEndElement();

                    // Both tables are looked up by the names held in module fields, and either
                    // lookup can return null.
                    IResultsTable testResultPkts = this.HostRef.ResultsKeeper.GetTable(this.m_TestResultTable);
                    IResultsTable signalPkts = this.HostRef.ResultsKeeper.GetTable(this.m_PacketListTable);
                    int iPacketListCount = 0;
                    int iTestResultCount = 0;
                    // Row counts are taken only when the matching selection flag is set and the
                    // table exists; otherwise they stay 0.
                    if (this.m_SelectPacketList)
                    {
                        if (signalPkts != null)
                        {
                            iPacketListCount = (int)signalPkts.GetTotalRows();
                            iTotalTests += iPacketListCount;
                        }
                    }
                    if (this.m_SelectTestResults)
                    {
                        if (testResultPkts != null)
                        {
                            iTestResultCount = (int)testResultPkts.GetTotalRows();
                            iTotalTests += iTestResultCount;
                        }
                    }

                    this.m_SelectTestResults = false;
                    if (this.m_SelectTestResults)
                    {
                        XW.WriteStartElement("Consolidated_Test_Result");
                        for (int i = 0; i < iTestResultCount; i++)
                        {
                            ArrayList row = testResultPkts.GetTableRow(i);
                            XW.WriteStartElement("Test_Result");
                            XW.WriteStartElement("Sl_No");
                            XW.WriteString((i + 1).ToString());
                            XW.WriteEndElement();
                            XW.WriteStartElement("Test_Name");
                            XW.WriteString(row[2].ToString());
                            XW.WriteEndElement();
                            XW.WriteStartElement("Test_Result");
                            XW.WriteString(row[3].ToString());
                            XW.WriteEndElement();
                            string TLimitStr = row[4].ToString();
                            if (TLimitStr.Contains("< X <"))
                            {
                                TLimitStr = TLimitStr.Replace("< X <", "-");
                            }
                            else
                            {
                                if (TLimitStr.Contains("<"))
                                    TLimitStr = TLimitStr.Replace("<", "lesser than");
                                if (TLimitStr.Contains(">"))
                                    TLimitStr = TLimitStr.Replace(">", "greater than");
                            }
                            XW.WriteStartElement("Test_Limit");
                            XW.WriteString(TLimitStr);
                            XW.WriteEndElement();
                            XW.WriteStartElement("Average_Value");
                            XW.WriteString(row[5].ToString());
                            XW.WriteEndElement();
                            XW.WriteStartElement("Minimum_Value");
                            XW.WriteString(row[6].ToString());
                            XW.WriteEndElement();
                            XW.WriteStartElement("Maximum_Value");
                            XW.WriteString(row[7].ToString());
                            XW.WriteEndElement();
                            XW.WriteEndElement();
                        }
                        XW.WriteEndElement();
                    }

                    this.m_IsPacketSelected = false;
                    if (this.m_IsPacketSelected)
                    {
                        string strSelPktDesc = "";
                        if (m_iSelectedPktIndex < iPacketListCount)
                        {
                            ArrayList row = signalPkts.GetTableRow(m_iSelectedPktIndex);
                            strSelPktDesc = (m_iSelectedPktIndex + 1).ToString() + ". ";
                            strSelPktDesc += row[2].ToString();
                            XW.WriteStartElement("Selected_Packet_Test_Result");
                            XW.WriteStartElement("Selected_Packet");
                            XW.WriteString(strSelPktDesc);
                            XW.WriteEndElement();
                            ReportTable rtable = this.GetSelectedPacketTestInfo(m_iSelectedPktIndex, strSelPktDesc);
                            if (rtable != null)
                            {
                                for (int i = 0; i < rtable.TableData.Count; i++)
                                {
                                    List<string> rowData = rtable.TableData[i];

                                    XW.WriteStartElement("Test_Result");
                                    XW.WriteStartElement("Sl_No");
                                    XW.WriteString(rowData[0].ToString());
                                    XW.WriteEndElement();
                                    XW.WriteStartElement("Test_Name");
                                    XW.WriteString(rowData[1].ToString());
                                    XW.WriteEndElement();
                                    XW.WriteStartElement("Test_Result");
                                    XW.WriteString(rowData[2].ToString());
                                    XW.WriteEndElement();

                                    string TLimitStr = rowData[3].ToString();
                                    if (TLimitStr.Contains("< X <"))
                                    {
                                        TLimitStr = TLimitStr.Replace("< X <", "-");
                                    }
                                    else
                                    {
                                        if (TLimitStr.Contains("<"))
                                            TLimitStr = TLimitStr.Replace("<", "lesser than");
                                        if (TLimitStr.Contains(">"))
                                            TLimitStr = TLimitStr.Replace(">", "greater than");
                                    }
                                    XW.WriteStartElement("Test_Limit");
                                    XW.WriteString(TLimitStr);
                                    XW.WriteEndElement();

                                    XW.WriteStartElement("Average_Value");
                                    XW.WriteString(rowData[4].ToString());
                                    XW.WriteEndElement();
                                    XW.WriteStartElement("Minimum_Value");
                                    XW.WriteString(rowData[5].ToString());
                                    XW.WriteEndElement();
                                    XW.WriteStartElement("Maximum_Value");
                                    XW.WriteString(rowData[6].ToString());
                                    XW.WriteEndElement();
                                    XW.WriteEndElement();
                                }
                            }
                            XW.WriteEndElement();
                        }
                    }

                    // Closes the root element; WriteEndDocument then closes anything still open,
                    // and Close flushes the content to the file.
                    XW.WriteEndElement();
                    XW.WriteEndDocument();
                    XW.Close();
                }

                if (File.Exists(strFilePath))
                {
                    try
                    {
                    }
                    catch (Exception ex)
                    {
                        this.HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : BtnGenerate_Click() -> ", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception while writing is logged at ERROR level and not rethrown, so
                // callers get no signal of failure.
                this.HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateCSV_Report() - ", ex);
            }
        }

    }
}
