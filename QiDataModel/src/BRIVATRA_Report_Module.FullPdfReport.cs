/*
 * Builds a multi-page PDF quality report for a finished test session and saves it under the given
 * folder, returning whether the save succeeded. A ReportModule_PDF is configured with fonts and a
 * header, then filled in sequence: session information, specification coverage, result
 * percentages, a self-declaration block, the test IDs per result, and the step details of every
 * test. Data comes from shared state: ModuleHelper (selected test cases, times, app name),
 * TeldeVio.QIHelper (mode, DUT capabilities, supported PROP packets), the host's property bag and
 * results keeper, and string fields of this partial class. As side effects it writes the fields
 * propTable, the splStr* copies and mFileName. Any exception is logged through the host and turned
 * into a false result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.Shapes.Charts;
using System.Deployment.Internal;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;
using System.Security.Policy;
using System.Xml.Linq;
using MigraDocCore.DocumentObjectModel.Tables;
using Microsoft.Win32;
using AppFrameWork;
using TeldeVio;
using TelroTra;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.Fields;
using System.IO.Ports;

namespace QiDataModel
{
    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// Expects the test run to be finished, with every entry of
        /// ModuleHelper.AllSelectedTestCases holding its final TestResultObject; folderLocation is
        /// the directory the PDF is written into.
        /// </summary>
        public bool GeneratePDF_Full_Report(string timeStamp, string folderLocation)
        {
            // Starts true and becomes false only when SaveReportToFile reports failure or the
            // catch block runs.
            bool bRetVal = true;
            try
            {
                // Filled by GetTestResultCount through out parameters; the zero initial values
                // only satisfy definite assignment.
                int AllTestCount = 0;
                int PassTestCount = 0;
                int FailTestCount = 0;
                int InconclusiveCount = 0;
                int NotRunCount = 0;
                // Each colour is parsed from an ARGB hex string and is reused for that category's
                // overview percentage and its test-ID table, so the category keeps one colour in
                // both sections.
                Color passColor = Color.Parse("0xFF28A745");
                Color failColor = Color.Parse("0xFFDC3545");
                Color InconclusiveColor = Color.Parse("0xFFF16A0F");
                Color NotRunColor = Color.Parse("0xFFFFC107");

                // Stored in a field for other members of the partial class; nothing later in this
                // method reads it.
                propTable = HostRef.ResultsKeeper.GetTable("PropertyListAfterTestRun");

                // The stripped copies of manufacturer and model form the file name below, while
                // the report body keeps printing the unstripped values.
                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);

                // Supplies qiID, support25W and isMultiTx for the self-declaration section; a null
                // result surfaces as an exception there and ends in the catch block.
                AppFrameWork.C3MoiConfigurations.QIConfiguration objQIConfiguration = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);

                // No time stamp is part of the name, so with folderLocation "C:\Out", manufacturer
                // "Acme" and model "X1" every run writes
                // "C:\Out\Acme_X1_BRIVATRA_C3_Report_Final.pdf" and overwrites the earlier report.
                string tempFilename = folderLocation + "\\" + splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_Report_Final.pdf";

                // Keeps the output path in a field so other members of the partial class can
                // locate the generated file.
                mFileName = tempFilename;
                // Creates the Report subfolder of the application data folder if needed; the PDF
                // itself goes to folderLocation, not here.
                if (!Directory.Exists(HostRef.AppDataFolder + "Report\\"))
                {
                    Directory.CreateDirectory(HostRef.AppDataFolder + "Report\\");
                }
                // Carries the result counts and the pie flag into SaveReportToFile; it stays
                // outside the document until that call.
                AppFrameWork.pdfInfoClass objpdfInfoClass = new AppFrameWork.pdfInfoClass();
                // Layout settings are applied before any content is added.
                ReportModule_PDF objReportModule_PDF = new ReportModule_PDF(HostRef, MigraDocCore.DocumentObjectModel.Orientation.Portrait);
                objReportModule_PDF.SetLinespacing(1);
                objReportModule_PDF.SetTextFontSize(8);
                objReportModule_PDF.SetTableHeaderFontSize(35);
                objReportModule_PDF.SetTitleFontSize(25);
                objReportModule_PDF.SetSubTitleFontSize(12);

                // The left logo is read from the directory of the executing assembly, the right
                // one from the host's temp path, and Date records when the report was generated,
                // not when the tests ran.
                HeaderInfo headerInform = new HeaderInfo("BRIVATRA-WP-TPR-C3 Reference Tester Quality Report", true);
                headerInform.ImagePathLeft = Directory.GetParent(Assembly.GetExecutingAssembly().Location)?.ToString() + "\\AppLogo.png";
                headerInform.ImagePathRight = HostRef.TempFilePath + "BRIVATRA_Logo.png";
                headerInform.FooterText = "This report is generated using " + ModuleHelper.AppName + " ( Version: " + ModuleHelper.SWVersion + ")";
                headerInform.Date = DateTime.Now.ToLongDateString() + " : " + DateTime.Now.ToLongTimeString();
                objReportModule_PDF.AddHeaderInfo(headerInform);
                ParagraphFormat style = new ParagraphFormat();
                style.Font.Underline = Underline.None;
                style.Font.Bold = false;
                style.Font.Size = 15;
                PropertyBag m_MyBag = HostRef.PropertyBag;
              
                objReportModule_PDF.AddEmptyLine();
                objReportModule_PDF.Add_SubTitle("Test Session Information");
                objReportModule_PDF.Add_ParameterValuePairNOk9("Name", ModuleHelper.AppName, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("PlayList", "Compliance Testing", Colors.Black);
                // Formats the first PRMC code as uppercase hex padded to four digits, so 26
                // becomes "0x001A"; First() throws on an empty collection, which the catch turns
                // into false.
                objReportModule_PDF.Add_ParameterValuePairNOk9("Test Tool PRMC Pool Identifier", "0x" + ModuleHelper.PRMCcode.First().ToString("X").PadLeft(4, '0'), Colors.Black);
                // A fresh value in [10000000, 1000000000) is printed; in this method it seeds
                // nothing and is not kept anywhere else.
                Random r = new Random();
                long randomNumber = r.Next(10000000, 1000000000);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Randomization Seed", randomNumber.ToString(), Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Operator", StrTestEngTxt, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Phone", StrphoneNumber, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Mail", StrEmail, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Note", StrRemarksTxt, Colors.Black);
                objReportModule_PDF.AddEmptyLine();

                objReportModule_PDF.Add_SubTitle("Specifications/standards tested");
                // V_1_2_4 fills only the Qi 1.2.4 row, V_1_3 and Qi13Extended fill only the Qi 1.3
                // row, and any other mode leaves both blank.
                string qi124Coverage = "";
                string qi13Coverage = "";
                if (TeldeVio.QIHelper.QIAppmode == QIAppMode.V_1_2_4)
                    qi124Coverage = "100";
                else if (TeldeVio.QIHelper.QIAppmode == QIAppMode.V_1_3)
                    qi13Coverage = "100";
                else if (TeldeVio.QIHelper.QIAppmode == QIAppMode.Qi13Extended)
                    qi13Coverage = "100";
                objReportModule_PDF.Add_ParameterValuePairNOk9("Qi 1.2.4", qi124Coverage, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Qi 1.3", qi13Coverage, Colors.Black);
                // These rows are always printed with empty values.
                objReportModule_PDF.Add_ParameterValuePairNOk9("Qi Market Inspection", "", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("IEC FOD (by proxy)", "", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Quavilor Proprietary Extension 1.0.4", "", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Quavilor Proprietary Extension 1.1.0", "", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Qi EnergyStar Efficiency (draft)", "", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("IEC Efficiency (draft)", "", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("CE4A", "", Colors.Black);
                objReportModule_PDF.AddEmptyLine();

                // Counts come from the same list that is sorted into per-result lists below, so
                // the totals and the detail sections describe the same tests.
                GetTestResultCount(ModuleHelper.AllSelectedTestCases, out AllTestCount, out PassTestCount, out FailTestCount, out InconclusiveCount, out NotRunCount);
                // Example: 7 passed of 20 gives 35; with no tests, 0.0 / 0 yields NaN instead of
                // throwing, and NaN is what gets printed.
                double tempPassPercentage = ((double)PassTestCount / AllTestCount) * 100;
                double tempFailPercentage = ((double)FailTestCount / AllTestCount) * 100;
                double tempInconclusivePercentage = ((double)InconclusiveCount / AllTestCount) * 100;
                double tempNotRunPercentage = ((double)NotRunCount / AllTestCount) * 100;

                // These counts travel to SaveReportToFile together with isPieResultReq, which is
                // set just before saving.
                objpdfInfoClass.passCount = PassTestCount;
                objpdfInfoClass.failCount = FailTestCount;
                objpdfInfoClass.inconclusiveCount = InconclusiveCount;
                objpdfInfoClass.notRunCount = NotRunCount;
                objpdfInfoClass.totalTests = AllTestCount;
               

                objReportModule_PDF.Add_SubTitle("Overview");
                // Formatted down to milliseconds, unlike the header date, which uses the long date
                // and time strings.
                objReportModule_PDF.Add_ParameterValuePairNOk9("Started", ModuleHelper.executionStartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Finished", ModuleHelper.executionStopTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Total Number Of Tests",AllTestCount.ToString(), Colors.Black);
                // The "00.00" format pads to at least two integer digits, so 5 prints as "05.00%"
                // and 100 as "100.00%".
                objReportModule_PDF.Add_ParameterValuePairNOk9("Passed", tempPassPercentage.ToString("00.00") + "%", passColor);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Failed", tempFailPercentage.ToString("00.00") + "%", failColor);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Inconclusive", tempInconclusivePercentage.ToString("00.00") + "%", InconclusiveColor);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Not Run", tempNotRunPercentage.ToString("00.00") + "%", NotRunColor);
                // Puts the self-declaration form on a page of its own.
                objReportModule_PDF.StartNewPage();
                objReportModule_PDF.AddEmptyLine();


                objReportModule_PDF.Add_SubTitle("Self Declaration Form");
                objReportModule_PDF.Add_ParameterValuePairNOk9("Brand", ModuleHelper.strDUTname, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Product Name", StrModalNoTxt, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Qi Registration id", objQIConfiguration.qiID, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Serial Number", StrSerialNoTxt, Colors.Black);
                // Capabilities are read from TeldeVio.QIHelper.objgetCap, so they reflect whatever
                // that shared object holds when the report is built.
                objReportModule_PDF.Add_ParameterValuePairNOk9("Manufacturer Code", TeldeVio.QIHelper.objgetCap.manufacturerCode, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Power Profile", TeldeVio.QIHelper._dutProfile.ToString(), Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Tranmitetr Design", "", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Potential Load Power", TeldeVio.QIHelper.objgetCap.potentialPower.ToString() + "W", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Is Authentication Support", TeldeVio.QIHelper.objgetCap.AI.ToString(), Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Is Not Resonance Sensitive", TeldeVio.QIHelper.objgetCap.NRS.ToString(), Colors.Black);

                string supportedProp = "";
                // When supportedProps is null the lifted comparison i < null is false, the loop
                // never runs and the row stays empty; otherwise each entry is followed by a space,
                // leaving a trailing one.
                for (int i = 0; i < TeldeVio.QIHelper.supportedProps?.Count; i++)
                    supportedProp += TeldeVio.QIHelper.supportedProps[i] + " ";
                objReportModule_PDF.Add_ParameterValuePairNOk9("Implemented PROP Data Packets", supportedProp, Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Implemented SRQ/PROP Requests", "NO", Colors.Black);
                objReportModule_PDF.Add_ParameterValuePairNOk9("Implemented ADC/PROP Requests", "NO", Colors.Black);
                // Converts the configuration flag into a YES/NO row.
                if (objQIConfiguration.support25W)
                    objReportModule_PDF.Add_ParameterValuePairNOk9("2.5W USB Power Supply", "YES", Colors.Black);
                else
                    objReportModule_PDF.Add_ParameterValuePairNOk9("2.5W USB Power Supply", "NO", Colors.Black);
                if (objQIConfiguration.isMultiTx)
                    objReportModule_PDF.Add_ParameterValuePairNOk9("Multiple TX BSUT", "YES", Colors.Black);
                else
                    objReportModule_PDF.Add_ParameterValuePairNOk9("Multiple TX BSUT", "NO", Colors.Black);

                objReportModule_PDF.Add_ParameterValuePairNOk9("Number of Digital Ping Retries", "", Colors.Black);

                objReportModule_PDF.Add_ParameterValuePairNOk9("Is WPID Support", TeldeVio.QIHelper.objgetCap.wpid.ToString(), Colors.Black);
                string passTestResults = "";
                string failTestResults = "";
                string inconclusiveTestResults = "";
                string notRunTestResults = "";
                List<TestCaseDetails> passTests = new List<TestCaseDetails>();
                List<TestCaseDetails> failTests = new List<TestCaseDetails>();
                List<TestCaseDetails> inconclusiveTests = new List<TestCaseDetails>();
                List<TestCaseDetails> notRunTests = new List<TestCaseDetails>();


                // This is the shared list itself, not a copy; the loop only reads it.
                List<TestCaseDetails> allTests = ModuleHelper.AllSelectedTestCases;
                // One pass puts each test into the list for its result and appends its ID plus a
                // newline to that category's text; a result matching none of the four values is
                // left out of both the ID tables and the step details.
                for (int i = 0; i < allTests.Count; i++)
                {
                    if (allTests[i].TestResultObject.TestResult == TestResult.PASS)
                    {
                        passTests.Add(allTests[i]);
                        passTestResults = passTestResults + allTests[i].TestId + "\n";
                    }

                    if (allTests[i].TestResultObject.TestResult == TestResult.FAIL)
                    {
                        failTests.Add(allTests[i]);
                        failTestResults = failTestResults + allTests[i].TestId + "\n";
                    }
                    if (allTests[i].TestResultObject.TestResult == TestResult.INCONCLUSIVE)
                    {
                        inconclusiveTests.Add(allTests[i]);
                        inconclusiveTestResults = inconclusiveTestResults + allTests[i].TestId + "\n";
                    }
                    if (allTests[i].TestResultObject.TestResult == TestResult.NOT_RUN)
                    {
                        notRunTests.Add(allTests[i]);
                        notRunTestResults = notRunTestResults + allTests[i].TestId + "\n";
                    }
                }

                // The four ID tables start on a new page; a category with no tests passes an empty
                // string and still gets its subtitle.
                objReportModule_PDF.StartNewPage();
                objReportModule_PDF.AddEmptyLine();
                objReportModule_PDF.Add_SubTitle("Passed Tests");
                objReportModule_PDF.Add_SingleLineTable(passTestResults, passColor, "",11);

                objReportModule_PDF.Add_SubTitle("Failed Tests");
                objReportModule_PDF.Add_SingleLineTable(failTestResults, failColor, "",11);

                objReportModule_PDF.Add_SubTitle("Inconclusive Tests");
                objReportModule_PDF.Add_SingleLineTable(inconclusiveTestResults, InconclusiveColor, "",11);

                objReportModule_PDF.Add_SubTitle("NotRun Tests");
                objReportModule_PDF.Add_SingleLineTable(notRunTestResults, NotRunColor, "",11);

                objReportModule_PDF.AddEmptyLine();

                // Every passed test is written first, then failed, inconclusive and not-run tests,
                // each as a size-11 header row with display name and status label, a size-7 block
                // of steps, and a divider.
                objReportModule_PDF.Add_SubTitle("Test Results Summary");
                foreach (TestCaseDetails item in passTests)
                {
                    string passSteps = "";
                    // Each detail loop parses its own header colour literal, separate from the
                    // category colours defined at the top.
                    objReportModule_PDF.Add_SingleLineTable(item.DisplayName, Color.Parse("0xff198754"), "Passed",11);
                    // A null description is not equal to "", so it passes this check and adds an
                    // empty line, because concatenation treats null as empty.
                    if (item.TestResultObject.TestDesc != "")
                        passSteps = passSteps + item.TestResultObject.TestDesc+ "\n";
                    foreach (QITestResult step in item.TestResultObject.TestList)
                    {
                        // Example: step "Ping" with description "ok" appends "Ping\n\tok\n"; a
                        // step with an empty description adds only its name line.
                        passSteps = passSteps + step.TestName + "\n";
                        if (step.TestDesc != "")
                            passSteps = passSteps + "\t" + step.TestDesc + "\n";
                    }
                    objReportModule_PDF.Add_SingleLineTable(passSteps, Color.Parse("Black"), "",7);
                    objReportModule_PDF.AddDivLine();
                }

                foreach (TestCaseDetails item in failTests)
                {
                    string failSteps = "";
                    // Same layout as the passed block, labelled "Failed".
                    objReportModule_PDF.Add_SingleLineTable(item.DisplayName, Color.Parse("0xfff44336"), "Failed",11);
                    if (item.TestResultObject.TestDesc != "")
                        failSteps = failSteps + item.TestResultObject.TestDesc + "\n";
                    foreach (QITestResult step in item.TestResultObject.TestList)
                    {
                        failSteps = failSteps + step.TestName + "\n";
                        if (step.TestDesc != "")
                            failSteps = failSteps + "\t" + step.TestDesc + "\n";
                    }
                    objReportModule_PDF.Add_SingleLineTable(failSteps, Color.Parse("Black"), "",7);
                    objReportModule_PDF.AddDivLine();
                }

                foreach (TestCaseDetails item in inconclusiveTests)
                {
                    string inconclusiveSteps = "";
                    // Same layout as the passed block, labelled "Inconclusive".
                    objReportModule_PDF.Add_SingleLineTable(item.DisplayName, Color.Parse("0xfff16a0f"), "Inconclusive",11);
                    if (item.TestResultObject.TestDesc != "")
                        inconclusiveSteps = inconclusiveSteps + item.TestResultObject.TestDesc + "\n";
                    foreach (QITestResult step in item.TestResultObject.TestList)
                    {
                        inconclusiveSteps = inconclusiveSteps + step.TestName + "\n";
                        if (step.TestDesc != "")
                            inconclusiveSteps = inconclusiveSteps + "\t" + step.TestDesc + "\n";
                    }
                    objReportModule_PDF.Add_SingleLineTable(inconclusiveSteps, Color.Parse("Black"), "",7);
                    objReportModule_PDF.AddDivLine();
                }

                foreach (TestCaseDetails item in notRunTests)
                {
                    string notRunSteps = "";
                    // Same layout as the passed block, labelled "Not Run".
                    objReportModule_PDF.Add_SingleLineTable(item.DisplayName, Color.Parse("0xffffc107"), "Not Run",11);
                    if (item.TestResultObject.TestDesc != "")
                        notRunSteps = notRunSteps + item.TestResultObject.TestDesc + "\n";
                    foreach (QITestResult step in item.TestResultObject.TestList)
                    {
                        notRunSteps = notRunSteps + step.TestName + "\n";
                        if (step.TestDesc != "")
                            notRunSteps = notRunSteps + "\t" + step.TestDesc + "\n";
                    }
                    objReportModule_PDF.Add_SingleLineTable(notRunSteps, Color.Parse("Black"), "",7);
                    objReportModule_PDF.AddDivLine();
                }

                // Has to be set before SaveReportToFile, the only consumer of objpdfInfoClass in
                // this method.
                objpdfInfoClass.isPieResultReq = true;

                // A false return from the save is reported as false; exceptions thrown while
                // saving are handled by the catch below.
                if (!objReportModule_PDF.SaveReportToFile(tempFilename, objpdfInfoClass))
                {
                    bRetVal = false;
                }

            }
            catch (Exception ex)
            {
                // Errors from any step, such as an empty PRMC list or missing configuration, are
                // logged in MessageBox mode; the caller sees only the false result.
                HostRef.WriteToDebugLogger(DebugModeType.MessageBox, "BRIVATRA_Report_Module : GeneratePDF_Report() - ", ex);
                bRetVal = false;
            }

            // True only if every step ran without exception and the save reported success.
            return bRetVal;
        }


    }
}
