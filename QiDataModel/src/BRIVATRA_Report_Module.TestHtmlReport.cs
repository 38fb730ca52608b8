/*
 * Builds the reports of a test run and copies the files that go with them. GenerateTestHTML_Report
 * writes one HTML page per test with three tables: an information table, a "Detailed Test Result"
 * table and a packet table. The detailed table is built by GetPrimaryTestResultsHtml and
 * AddSubResultLines, which flatten the result tree into HtmlLineDetail rows. Rows that point at a
 * packet link to an anchor "PacketN" set on row N of the packet table. GenerateCSV_Report and
 * GenerateHTMLReportforUnitCase write the run summaries, and the Copy methods gather logs and
 * waveform files into the report folder. Every public method catches and logs its own exceptions,
 * so a failed report never reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms.VisualStyles;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel
{
    /// <summary>
    /// One line of the detailed HTML result: its text, result, and the packet it points at
    /// (LinkDataValue "null" when none).
    /// </summary>
    public class HtmlLineDetail
    {
        public string LineDetail = "";
        public TestResult TestResultDetails = TestResult.NOT_EXECUTED;
        /// <summary>
        /// The text "null", not a null reference, marks a line without a packet;
        /// GenerateTestHTML_Report compares LinkDataValue against that text before it adds an
        /// anchor.
        /// </summary>
        public string LinkDataValue = "null";
        public string LinkDisplayString = "";

        /// <summary>
        /// Description lines use the defaults, so they carry the "null" marker and an empty link
        /// label.
        /// </summary>
        public HtmlLineDetail(string lineDetail, TestResult result, string linkDataValue = "null", string linkDisplayString = "")
        {
            LineDetail = lineDetail;
            TestResultDetails = result;
            LinkDataValue = linkDataValue;
            LinkDisplayString = linkDisplayString;
        }
    }

    /// <summary>
    /// The heading line of one test in the detailed HTML result and the anchor its summary row
    /// links to.
    /// </summary>
    public class HtmlTitleAndLink
    {
        public string HeadDetailData = "";
        public string HeadResultData = "";
        public TestResult TestResultDetails = TestResult.NOT_EXECUTED;
        public string Linkdatavalue = "";
        public string Linktargetvalue = "";
    }

    /// <summary>
    /// Groups the heading of one test with its ordered result lines.
    /// </summary>
    public class HtmlDetailResult
    {
        public HtmlTitleAndLink ObjhtmlTitleAndLinkDetail;
        public List<HtmlLineDetail> ListHtmlLineDetail;

        public HtmlDetailResult(HtmlTitleAndLink titleAndLink, List<HtmlLineDetail> lines)
        {
            ObjhtmlTitleAndLinkDetail = titleAndLink;
            ListHtmlLineDetail = lines;
        }
    }

    /// <summary>
    /// Expected outcome of one offline (unit) test case: the result and what was modified in the
    /// recorded data to provoke it.
    /// </summary>
    public class UnitTestcaseResult
    {
        /// <summary>
        /// Defaults to PASS, so an entry whose result is never set expects the test to pass.
        /// </summary>
        public TestResult Result = TestResult.PASS;
        public string StrModifiedData = "";
    }

    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// The lines of one test's result tree: first "name: result", then each sub-result
        /// indented by its depth (primary steps by _mIPrimTestPrefix, deeper ones by
        /// _mISecTestPrefix spaces), each followed by its description lines; secondary checks
        /// come last. A result that points at a packet links to it.
        /// </summary>
        private List<HtmlLineDetail> GetPrimaryTestResultsHtml(QITestResult result, string testId)
        {
            List<HtmlLineDetail> lines = new List<HtmlLineDetail>();
            // The first line is the test itself, with no indent; the result text is the enum name.
            lines.Add(new HtmlLineDetail(result.TestName + ": " + result.TestResult.ToString(), result.TestResult));
            foreach (string desc in SplitLines(result.TestDesc))
                lines.Add(new HtmlLineDetail(AddSpace(desc, _mIPrimTestPrefix), result.TestResult));
            // Sub-results start at the primary indent, and each deeper level adds the secondary
            // indent.
            AddSubResultLines(lines, result.TestList, _mIPrimTestPrefix);
            foreach (QISecTest sec in result.SecTestList)
            {
                // Only a positive capture index gets a link, so capture index 0 is never linked.
                // Index N links to the packet row whose position in msgList is N.
                string link = sec.ProtCaptureIndex > 0 ? sec.ProtCaptureIndex.ToString() : "null";
                lines.Add(new HtmlLineDetail(AddSpace(sec.TestName + ": " + sec.GetTestDesc(), _mISecTestPrefix), sec.GetTestResult(),
                    link, link != "null" ? "Packet " + link : ""));
            }
            return lines;
        }

        /// <summary>
        /// Recurses depth-first, so every child appears right below its parent. With the indents 5
        /// and 10 set by GenerateTestHTML_Report, a top-level sub-result is indented 5. Its
        /// description lines and its children are indented 15, and the children's descriptions 25.
        /// </summary>
        private void AddSubResultLines(List<HtmlLineDetail> lines, List<QITestResult> tests, int indent)
        {
            foreach (QITestResult test in tests)
            {
                string link = test.ProtCaptureIndex > 0 ? test.ProtCaptureIndex.ToString() : "null";
                lines.Add(new HtmlLineDetail(AddSpace(test.TestName + ": " + test.TestResult.ToString(), indent), test.TestResult,
                    link, link != "null" ? "Packet " + link : ""));
                foreach (string desc in SplitLines(test.TestDesc))
                    lines.Add(new HtmlLineDetail(AddSpace(desc, indent + _mISecTestPrefix), test.TestResult));
                AddSubResultLines(lines, test.TestList, indent + _mISecTestPrefix);
            }
        }

        private static IEnumerable<string> SplitLines(string text)
        {
            if (string.IsNullOrEmpty(text))
                return new string[0];
            // Empty entries are dropped before the trailing '\r' is trimmed. So "a\n\nb" gives
            // "a","b", but "a\r\n\r\nb" gives "a","","b", because the middle piece is "\r" when
            // the check runs.
            return text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.TrimEnd('\r'));
        }

        /// <summary>
        /// Puts count non-breaking spaces in front of text (HTML collapses plain spaces).
        /// </summary>
        private string AddSpace(string text, int count)
        {
            StringBuilder sb = new StringBuilder();
            // A count of zero or less returns the text unchanged.
            for (int i = 0; i < count; i++)
                sb.Append("&nbsp;");
            return sb.Append(text).ToString();
        }

        /// <summary>
        /// The result as coloured text: pass green, fail red, anything else amber.
        /// </summary>
        private string AddColorToResult(TestResult result)
        {
            string colour;
            // Only PASS and FAIL get their own colour; NOT_EXECUTED and every other value share
            // amber.
            if (result == TestResult.PASS)
                colour = "#2E7D32";
            else if (result == TestResult.FAIL)
                colour = "#C62828";
            else
                colour = "#B26A00";
            return "<font color=\"" + colour + "\"><b>" + result.ToString() + "</b></font>";
        }

        /// <summary>
        /// The report of one test in its own folder: its result lines and its packets.
        /// </summary>
        public void GenerateTestHTML_Report(string timeStamp, string folderLocation, TestCaseDetails testCase, List<iMsg> msgList)
        {
            string fileName = Path.Combine(folderLocation, testCase.TestCaseEnum.ToString() + "_Report.html");
            try
            {
                ReportHtml rh = new ReportHtml();
                rh.AddTitleWithBrivatraLogo(testCase.DisplayName);

                HtmlTable table = new HtmlTable("Test Information", 0, 1, 0, 2);
                AddPairRow(table, "Test", testCase.DisplayName);
                AddPairRow(table, "Test ID", testCase.TestId);
                AddPairRow(table, "Result", AddColorToResult(testCase.TestResultObject.TestResult));
                AddPairRow(table, "Date and Time", timeStamp);
                rh.AddTable(table);

                // These shared fields must be set before GetPrimaryTestResultsHtml runs below,
                // because it and AddSubResultLines read them for every indent.
                _mIPrimTestPrefix = 5;
                _mISecTestPrefix = 10;
                table = new HtmlTable("Detailed Test Result", 0, 0, 0, 2);
                table.AddTableRow(new List<HtmlColumn> { new HtmlColumn("Test Status", 160, 0, false), new HtmlColumn("Test Description", 1458, 0, false) }, true);
                foreach (HtmlLineDetail line in GetPrimaryTestResultsHtml(testCase.TestResultObject, testCase.TestId))
                {
                    string text = line.LineDetail;
                    // The href "#PacketN" matches the anchor given to row N of the packet table
                    // further down.
                    if (line.LinkDataValue != "null")
                        text += " #<a href=#Packet" + line.LinkDataValue + "> " + line.LinkDisplayString + " </a>";
                    // The line text goes in as markup, not encoded, so its &nbsp; indents and the
                    // anchor tag take effect.
                    table.AddTableRow(new List<HtmlColumn> { new HtmlColumn(AddColorToResult(line.TestResultDetails), 160, 0, false), new HtmlColumn(text, 1458, 0, false) }, false);
                }
                rh.AddTable(table);

                table = new HtmlTable("Packets", 0, 1, 0, 2);
                table.AddTableRow(new List<HtmlColumn> { new HtmlColumn("Index", 100, 0, false), new HtmlColumn("Time", 200, 0, false), new HtmlColumn("Packet", 1300, 0, false) }, true);
                // A null msgList leaves a packet table with only its header row.
                if (msgList != null)
                {
                    for (int i = 0; i < msgList.Count; i++)
                    {
                        iMsg msg = msgList[i];
                        // The row anchor "Packet"+i is what the result lines link to. Packet
                        // descriptions are HTML-encoded, so angle brackets in them show as text.
                        table.AddTableRow(new List<HtmlColumn> { new HtmlColumn(i.ToString(), 100, 0, false),
                            new HtmlColumn(ModuleHelper.FormatTime(msg.dStartTime, Units.GetOptimumUnits), 200, 0, false),
                            new HtmlColumn(System.Net.WebUtility.HtmlEncode(msg.MsgDesc ?? ""), 1300, 0, false) }, false, -1, "null", 0, "Packet" + i.ToString());
                    }
                }
                rh.AddTable(table);
                rh.CreateHtmlDoc(fileName);
                // mFileName changes only after the page is written; if anything above throws, it
                // keeps the previous report's name.
                mFileName = fileName;
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateTestHTML_Report() - ", ex);
            }
        }

        private static void AddPairRow(HtmlTable table, string name, string value)
        {
            table.AddTableRow(new List<HtmlColumn> { new HtmlColumn(name, 300, 0, false), new HtmlColumn(value ?? "", 500, 0, false) }, false);
        }

        /// <summary>
        /// Copies the packet log the test wrote at its stop (see ModuleHelper.LogpacketData) into
        /// the test's report folder.
        /// </summary>
        public void CopyPacketLog(string folderLocation, TestCaseDetails testCase)
        {
            try
            {
                string source = ModuleHelper.GetPacketLogPath(testCase.TestId);
                // A test with no packet log is skipped without a message; an existing copy in the
                // folder is overwritten.
                if (File.Exists(source))
                    File.Copy(source, Path.Combine(folderLocation, Path.GetFileName(source)), true);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : CopyPacketLog() - ", ex);
            }
        }

        /// <summary>
        /// Copies the waveform files of one test (the files in sourceFolder whose names start with
        /// the test id, and its extracted folder) into the test's report folder.
        /// </summary>
        public void CopyWfmTestCaseFiles(string sourceFolder, string folderLocation, string testId)
        {
            try
            {
                // A missing folder or an empty test id returns without copying anything.
                if (!Directory.Exists(sourceFolder) || string.IsNullOrEmpty(testId))
                    return;
                // The pattern is a plain prefix, so test id "T1" also copies files of a test
                // "T10".
                foreach (string file in Directory.GetFiles(sourceFolder, testId + "*"))
                    File.Copy(file, Path.Combine(folderLocation, Path.GetFileName(file)), true);
                // Only the files directly inside the test's subfolder are copied; nested folders
                // are not.
                string dir = Path.Combine(sourceFolder, testId);
                if (Directory.Exists(dir))
                {
                    string target = Path.Combine(folderLocation, testId);
                    Directory.CreateDirectory(target);
                    foreach (string file in Directory.GetFiles(dir))
                        File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : CopyWfmTestCaseFiles() - ", ex);
            }
        }

        /// <summary>
        /// The run summary as CSV (only when m_SelectCSV is set): device and lab details, then one
        /// row per selected test with its result and each sub-result below it.
        /// </summary>
        public void GenerateCSV_Report(string timeStamp, string folderLocation)
        {
            // CSV output is off unless m_SelectCSV is set, and then the method returns before
            // touching the file system.
            if (!m_SelectCSV)
                return;
            try
            {
                // Only the cleaned manufacturer and model go into the file name; the rows below
                // keep the raw text, quoted by Csv.
                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                string csvFile = folderLocation + "\\" + splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_Report_" + timeStamp + ".csv";
                // The summary path is recorded before the file is opened, so it is set even when
                // writing fails.
                mFileNameCSVSummary = csvFile;
                // Passing false overwrites any file of the same name.
                using (StreamWriter writer = new StreamWriter(csvFile, false, Encoding.UTF8))
                {
                    writer.WriteLine("Manufacturer," + Csv(StrManufactureTxt));
                    writer.WriteLine("Model Number," + Csv(StrModalNoTxt));
                    writer.WriteLine("Serial Number," + Csv(StrSerialNoTxt));
                    writer.WriteLine("Test Lab," + Csv(StrTestLabTxt));
                    writer.WriteLine("Test Engineer," + Csv(StrTestEngTxt));
                    writer.WriteLine("Date and Time," + Csv(timeStamp));
                    writer.WriteLine("");
                    writer.WriteLine("Sl No,Test ID,Test Name,Test Result");
                    int slNo = 1;
                    // Only selected tests are written, and slNo counts the written rows, so the
                    // numbering has no gaps.
                    foreach (TestCaseDetails test in ModuleHelper.AllSelectedTestCases.Where(x => x.IsSelected))
                    {
                        // The post-increment writes the current number and then advances it; the
                        // result is an enum name, so it needs no quoting.
                        writer.WriteLine(slNo++ + "," + Csv(test.TestId) + "," + Csv(test.DisplayName) + "," + test.TestResultObject.TestResult);
                        // Only the direct sub-results are listed, one level deep. The two leading
                        // commas put their names in the Test Name column.
                        foreach (QITestResult sub in test.TestResultObject.TestList)
                            writer.WriteLine(",," + Csv(sub.TestName) + "," + sub.TestResult);
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateCSV_Report() - ", ex);
            }
        }

        private static string Csv(string value)
        {
            // A null value becomes an empty field.
            value = value ?? "";
            // A field with a comma, quote or line break is wrapped in quotes with inner quotes
            // doubled. For example, He said "hi", becomes "He said ""hi"",".
            if (value.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0)
                value = "\"" + value.Replace("\"", "\"\"") + "\"";
            return value;
        }

        /// <summary>
        /// Copies a log file into the report folder. The log is still open for writing, so it is
        /// read with shared access rather than File.Copy.
        /// </summary>
        public void CopyDebugLogger(string sourcePath, string destinationPath)
        {
            try
            {
                // FileShare.ReadWrite lets the copy open the log while the logger still writes to
                // it; the destination is created or truncated.
                using (FileStream src = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream dst = new FileStream(destinationPath, FileMode.Create, FileAccess.Write))
                {
                    src.CopyTo(dst);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : CopyDebugLogger() - ", ex);
            }
        }

        /// <summary>
        /// The report of an offline (unit) run. In exerciser mode the results of the exerciser run
        /// (results) are set against the automatic run (reference) test by test; otherwise each
        /// replayed test's result is set against the result expected for its recording
        /// (expected, by position) and against the first test of its folder (reference).
        /// A row is OK when the results agree.
        /// </summary>
        public void GenerateHTMLReportforUnitCase(string folderLocation, bool isExerciserMode, List<TestCaseDetails> results,
            List<TestCaseDetails> reference, List<UnitTestcaseResult> expected = null)
        {
            try
            {
                ReportHtml rh = new ReportHtml();
                rh.AddTitleWithBrivatraLogo(isExerciserMode ? "Exerciser Mode Unit Test Report" : "Unit Test Report");
                HtmlTable table = new HtmlTable("Unit Test Results", 0, 1, 0, 2);
                int okCount = 0;
                // In exerciser mode, rows are matched by TestCaseEnum rather than by position, so
                // reference must not be null here. A test missing from reference shows "-" and
                // counts as NOK.
                if (isExerciserMode)
                {
                    table.AddTableRow(new List<HtmlColumn> { new HtmlColumn("Sl No", 100, 0, false), new HtmlColumn("Test", 700, 0, false),
                        new HtmlColumn("Exerciser Mode", 200, 0, false), new HtmlColumn("Auto Mode", 200, 0, false), new HtmlColumn("Status", 150, 0, false) }, true);
                    for (int i = 0; i < results.Count; i++)
                    {
                        TestCaseDetails em = results[i];
                        TestCaseDetails am = reference.Find(x => x.TestCaseEnum == em.TestCaseEnum);
                        bool ok = am != null && am.TestResultObject.TestResult == em.TestResultObject.TestResult;
                        if (ok) okCount++;
                        table.AddTableRow(new List<HtmlColumn> { new HtmlColumn((i + 1).ToString(), 100, 0, false), new HtmlColumn(em.DisplayName, 700, 0, false),
                            new HtmlColumn(AddColorToResult(em.TestResultObject.TestResult), 200, 0, false),
                            new HtmlColumn(am != null ? AddColorToResult(am.TestResultObject.TestResult) : "-", 200, 0, false),
                            new HtmlColumn(ok ? "OK" : "NOK", 150, 0, true, HorizontalAlign.Left, ok ? Color.Green : Color.Red) }, false);
                    }
                }
                else
                {
                    table.AddTableRow(new List<HtmlColumn> { new HtmlColumn("Sl No", 100, 0, false), new HtmlColumn("Test", 500, 0, false),
                        new HtmlColumn("Modification", 500, 0, false), new HtmlColumn("Expected", 150, 0, false), new HtmlColumn("Result", 150, 0, false),
                        new HtmlColumn("Reference", 150, 0, false), new HtmlColumn("Status", 100, 0, false) }, true);
                    for (int i = 0; i < results.Count; i++)
                    {
                        TestCaseDetails tc = results[i];
                        // Expected results and reference tests are matched by position. When
                        // expected is shorter than results, the extra rows have no expectation.
                        UnitTestcaseResult exp = expected != null && i < expected.Count ? expected[i] : null;
                        TestCaseDetails refTc = reference != null && i < reference.Count ? reference[i] : null;
                        // A row with no expectation counts as OK. The reference result is only
                        // shown and never affects the status.
                        bool ok = exp == null || exp.Result == tc.TestResultObject.TestResult;
                        if (ok) okCount++;
                        table.AddTableRow(new List<HtmlColumn> { new HtmlColumn((i + 1).ToString(), 100, 0, false), new HtmlColumn(tc.DisplayName, 500, 0, false),
                            new HtmlColumn(exp != null ? exp.StrModifiedData : "", 500, 0, false),
                            new HtmlColumn(exp != null ? AddColorToResult(exp.Result) : "-", 150, 0, false),
                            new HtmlColumn(AddColorToResult(tc.TestResultObject.TestResult), 150, 0, false),
                            new HtmlColumn(refTc != null ? AddColorToResult(refTc.TestResultObject.TestResult) : "-", 150, 0, false),
                            new HtmlColumn(ok ? "OK" : "NOK", 100, 0, true, HorizontalAlign.Left, ok ? Color.Green : Color.Red) }, false);
                    }
                }
                rh.AddTable(table);
                HtmlTable summary = new HtmlTable("Summary", 0, 1, 0, 2);
                // NOK is Total minus OK; for example, 10 rows with 7 OK give NOK 3.
                AddPairRow(summary, "Total", results.Count.ToString());
                AddPairRow(summary, "OK", okCount.ToString());
                AddPairRow(summary, "NOK", (results.Count - okCount).ToString());
                rh.AddTable(summary);
                // The time stamp in the name keeps each run from overwriting an earlier report.
                string fileName = Path.Combine(folderLocation, (isExerciserMode ? "ExerciserModeUnitTestReport_" : "UnitTestReport_") + ModuleHelper.GetCurrentDateAndTime() + ".html");
                rh.CreateHtmlDoc(fileName);
                mFileName = fileName;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateHTMLReportforUnitCase() - ", ex);
            }
        }
    }
}
