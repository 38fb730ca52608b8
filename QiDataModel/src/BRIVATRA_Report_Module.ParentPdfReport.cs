/*
 * Builds a multi-page PDF summary of a compliance test run and writes it to disk. It gathers
 * laboratory, device and equipment details from the host property bag, the QIConfiguration object,
 * QIHelper and the module's text fields. It takes each results keeper entry's updated test case
 * details and counts outcomes through GetTestResultCount. Sections are written through one
 * ReportModule_PDF instance in the order they should appear in the document, ending with one table
 * per outcome. The sanitised names and the report path are stored in fields of the partial class
 * as well as being used locally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AppFrameWork;
using AppFrameWork.C3MoiConfigurations;
using PelvoTec;
using TeldeVio;
using MigraDocCore.DocumentObjectModel;

namespace QiDataModel
{
    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// Builds the parent summary PDF and returns true, or false when the save fails or any step
        /// throws; a failure is logged rather than rethrown. timeStamp is not read in this method.
        /// The target path is built from folderLocation and the sanitised manufacturer and model
        /// names, so StrManufactureTxt and StrModalNoTxt must be set before calling.
        /// </summary>
        public bool GenerateParentPDF_Report(string timeStamp, string folderLocation)
        {

            // Starts true and is cleared only by a failed save or by the catch block, so the
            // return value covers both kinds of failure.
            bool isSuccess = true;
            try
            {
                // These zeros are overwritten when GetTestResultCount fills all five through out
                // parameters further down.
                int passCount = 0, failCount = 0, inconclusiveCount = 0, notRunCount = 0, totalCount = 0;
                ///To Get Property List Values:
                propTable = HostRef.ResultsKeeper.GetTable("PropertyListAfterTestRun");

                // Only the sanitised manufacturer and model names go into the file name built
                // below; the unsanitised fields are still the ones printed in the report.
                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);

                // A direct cast, so a property of another type throws InvalidCastException, which
                // the catch turns into false; a null value passes the cast and fails later when
                // qiID is read.
                QIConfiguration QIconfig = (QIConfiguration)FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);
                // The separators are hard-coded backslashes; with folderLocation "C:\Out" and
                // sanitised names "Acme" and "X1", the file becomes
                // C:\Out\Acme_X1_BRIVATRA_C3_ReportParent.pdf.
                string reportPath = folderLocation + "\\" + splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_ReportParent.pdf";
                mFileName = reportPath;

                // This creates a Report folder under AppDataFolder, not the folder the PDF is
                // saved to; no separator is added before "Report", so AppDataFolder must already
                // end with one.
                if (!Directory.Exists(HostRef.AppDataFolder + "Report\\"))
                {
                    Directory.CreateDirectory(HostRef.AppDataFolder + "Report\\");
                }

                // Collects the outcome counts and the pie chart flag that SaveReportToFile
                // receives at the end.
                pdfInfoClass pdfInfo = new pdfInfoClass();


                //model creation
                ReportModule_PDF pdf = new ReportModule_PDF(HostRef, Orientation.Portrait);
                pdf.SetTextFontSize(8);
                pdf.SetTableHeaderFontSize(15);
                pdf.SetTitleFontSize(15);
                pdf.SetSubTitleFontSize(12);

                HeaderInfo headerInfo = new HeaderInfo(ModuleHelper.AppName, true);
                // The logo is looked up beside the executing assembly; if GetParent returns null,
                // the ?. gives null and the concatenation leaves just "\AppLogo.png".
                headerInfo.ImagePathLeft = Directory.GetParent(Assembly.GetExecutingAssembly().Location)?.ToString()
                    + "\\AppLogo.png";
                headerInfo.FooterText = "This report is generated using " + ModuleHelper.AppName + " ( " +
                    "Version: " + ModuleHelper.SWVersion + ")";
                // Uses the current culture's long date and time formats, unlike the fixed
                // yyyy-MM-dd format used for the generation date below.
                headerInfo.Date = DateTime.Now.ToLongDateString() + " : " + DateTime.Now.ToLongTimeString();

                pdf.AddHeaderInfo(headerInfo);

                ///Title
                ParagraphFormat titleStyle = new ParagraphFormat();
                titleStyle.Font.Underline = Underline.Single;
                titleStyle.Font.Bold = true;
                titleStyle.Font.Size = 17;
                titleStyle.Alignment = ParagraphAlignment.Center;

                pdf.AddEmptyLine();
                pdf.Add_SubTitle(ModuleHelper.AppName, titleStyle);
                pdf.AddEmptyLine();

                PropertyBag fwHostPropertyBag = HostRef.PropertyBag;

                List<TestCaseDetails> testsCaseDetails = new List<TestCaseDetails>();
                // One entry per results keeper item, in keeper order; that order carries through
                // to the outcome tables at the end.
                for (int i = 0; i < ModuleHelper.resultsKeeper.Count; i++)
                    testsCaseDetails.Add(ModuleHelper.resultsKeeper[i].updatedTestCaseDetails);

                pdf.Add_SubTitle("Test Session Information");

                pdf.Add_ParameterValuePair("Project Name", ModuleHelper.AppName, Colors.Black);

                pdf.Add_ParameterValuePair("Test Session ID", ModuleHelper.RunCount.ToString(), Colors.Black);

                pdf.Add_ParameterValuePair("Report Generation Date", DateTime.Now.ToString("yyyy-MM-dd"), Colors.Black);

                pdf.Add_ParameterValuePair("PlayList", "Compliance Testing", Colors.Black);

                // First() throws on an empty PRMCcode, which ends generation through the catch;
                // otherwise the hex text is left-padded to four digits, so 0x1A prints as
                // "0x001A".
                pdf.Add_ParameterValuePair("Test Tool PRMC Code", "0x" + ModuleHelper.PRMCcode.First().ToString("X").PadLeft(4, '0'), Colors.Black);

                // A new Random is created on each call, so the printed seed differs every time a
                // report is generated, even for the same run.
                Random rnd = new Random();
                // Next's upper bound is exclusive, so the value lies between 10,000,000 and
                // 999,999,999.
                long randomSeed = rnd.Next(10000000, 1000000000);
                pdf.Add_ParameterValuePair("Randomization Seed", randomSeed.ToString(), Colors.Black);

                pdf.Add_ParameterValuePair("Optimal Position Requirement", "Enabled", Colors.Black);

                #region Details on Test Facility & Operator

                pdf.AddEmptyLine();
                pdf.Add_SubTitle("Test Facility & Operator");

                pdf.Add_ParameterValuePair("Laboratory Name", StrTestLabTxt, Colors.Black);

                pdf.Add_ParameterValuePair("Laboratory Location", FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.Technician_Location), Colors.Black);

                pdf.Add_ParameterValuePair("Laboratory Manager", FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TechnicianName), Colors.Black);

                pdf.Add_ParameterValuePair("Test Engineer", StrTestEngTxt, Colors.Black);

                pdf.Add_ParameterValuePair("Phone Number", StrphoneNumber, Colors.Black);

                pdf.Add_ParameterValuePair("E-mail", StrEmail, Colors.Black);

                pdf.Add_ParameterValuePair("Notes", StrRemarksTxt, Colors.Black);
                pdf.AddEmptyLine();

                #endregion

                pdf.Add_SubTitle("Specifications/standards tested");

                pdf.Add_ParameterValuePair("Standard", EnumHelper.GetEnumDescription(QIHelper.QIAppmode), Colors.Black);
                pdf.AddEmptyLine();

                // The counts come from the same testsCaseDetails list that is split into the
                // outcome tables below.
                GetTestResultCount(testsCaseDetails, out totalCount, out passCount, out failCount, out inconclusiveCount, out notRunCount);

                // The double cast prevents integer division: 7 passes of 20 tests gives 35. When
                // totalCount and the count are both zero, 0 / 0.0 is NaN, so the line prints
                // "NaN%" and nothing throws.
                double passPercent = (passCount / (double)totalCount) * 100;
                double failPercent = (failCount / (double)totalCount) * 100;
                double inconclusivePercent = (inconclusiveCount / (double)totalCount) * 100;
                double notrunPercent = (notRunCount / (double)totalCount) * 100;

                pdfInfo.passCount = passCount;
                pdfInfo.failCount = failCount;
                pdfInfo.inconclusiveCount = inconclusiveCount;
                pdfInfo.notRunCount = notRunCount;
                pdfInfo.totalTests = totalCount;

                pdf.Add_SubTitle("Overview");
                pdf.Add_ParameterValuePair("Started", ModuleHelper.executionStartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Colors.Black);
                pdf.Add_ParameterValuePair("Finished", ModuleHelper.executionStopTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Colors.Black);
                pdf.Add_ParameterValuePair("Total Number Of Tests", totalCount.ToString() + "", Colors.Black);
                // The "00.00" format forces at least two integer digits and two decimals, so 5.5
                // prints as "05.50" and 100 as "100.00".
                pdf.Add_ParameterValuePair("Passed", passPercent.ToString("00.00") + "%", Colors.Black);
                pdf.Add_ParameterValuePair("Failed", failPercent.ToString("00.00") + "%", Colors.Black);
                pdf.Add_ParameterValuePair("Inconclusive", inconclusivePercent.ToString("00.00") + "%", Colors.Black);
                pdf.Add_ParameterValuePair("Not Run", notrunPercent.ToString("00.00") + "%", Colors.Black);

                pdf.AddEmptyLine();

                // The device and equipment sections start on a fresh page after the session
                // overview.
                pdf.StartNewPage();

                pdf.AddEmptyLine();
                pdf.Add_SubTitle("Details on Device Under Test");

                pdf.Add_ParameterValuePair("Brand", ModuleHelper.strDUTname, Colors.Black);

                pdf.Add_ParameterValuePair("Product Name", StrModalNoTxt, Colors.Black);

                pdf.Add_ParameterValuePair("Manufacturer Part Number", StrSerialNoTxt, Colors.Black);

                pdf.Add_ParameterValuePair("QI Registration ID", QIconfig.qiID, Colors.Black);

                pdf.Add_ParameterValuePair("Serial Number", StrSerialNoTxt, Colors.Black);

                pdf.Add_ParameterValuePair("Manufacturer Code", QIHelper.objgetCap.manufacturerCode, Colors.Black);

                pdf.Add_ParameterValuePair("Power Profile", QIHelper._dutProfile.ToString(), Colors.Black);

                pdf.Add_ParameterValuePair("Is WPID Support", QIHelper.objgetCap.wpid.ToString(), Colors.Black);

                pdf.Add_ParameterValuePair("Transmitter Design", StrTrasnmitterType, Colors.Black);

                pdf.Add_ParameterValuePair("Potential Load Power", QIHelper.objgetCap.potentialPower.ToString() + "W", Colors.Black);

                pdf.Add_ParameterValuePair("Is Authentication Support", QIHelper.objgetCap.AI.ToString(), Colors.Black);

                pdf.Add_ParameterValuePair("Is Not Resonance Sensitive", QIHelper.objgetCap.NRS.ToString(), Colors.Black);

                string altProps = "";
                // When supportedProps is null, the lifted comparison with a null count is false,
                // so the loop is skipped and an empty string is printed.
                for (int cnt = 0; cnt < QIHelper.supportedProps?.Count; cnt++)
                {
                    // Each entry is followed by a space, so entries "A" and "B" give "A B " with a
                    // trailing space.
                    altProps = altProps + QIHelper.supportedProps[cnt] + " ";
                }
                pdf.Add_ParameterValuePair("Implemented PROP Data Packets", altProps, Colors.Black);

                pdf.Add_ParameterValuePair("Implemented SRQ/PROP Requests", "NO", Colors.Black);

                pdf.Add_ParameterValuePair("Implemented ADC/PROP Requests", "NO", Colors.Black);

                // The boolean configuration flags are printed as YES or NO rather than True or
                // False.
                if (QIconfig.support25W)
                    pdf.Add_ParameterValuePair("2.5W USB Power Supply", "YES", Colors.Black);
                else
                    pdf.Add_ParameterValuePair("2.5W USB Power Supply", "NO", Colors.Black);

                if (QIconfig.isMultiTx)
                    pdf.Add_ParameterValuePair("Multiple TX BSUT", "YES", Colors.Black);
                else
                    pdf.Add_ParameterValuePair("Multiple TX BSUT", "NO", Colors.Black);

                // noOfCoils is passed as it stands, with no conversion to text in this method.
                pdf.Add_ParameterValuePair("No of Coils", QIconfig.noOfCoils, Colors.Black);

                pdf.AddEmptyLine();
                pdf.Add_SubTitle("Test Equipment");

                pdf.Add_ParameterValuePair("Brand", ModuleHelper.AppName, Colors.Black);

                pdf.Add_ParameterValuePair("Model", "BRIVATRA-WP-TPR-C3", Colors.Black);

                pdf.Add_ParameterValuePair("Software Version", ModuleHelper.AppVersion, Colors.Black);

                pdf.Add_ParameterValuePair("Hardware Version", "E-" + ModuleHelper.EloadVersion.ToString(), Colors.Black);

                pdf.Add_ParameterValuePair("Serial Number", FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.ELoadSerialNumber), Colors.Black);


                // Both calibration values are read from the property bag and passed through
                // GetRFCfrom_TolongDatatype before printing.
                pdf.Add_ParameterValuePair("Calibration Date", ModuleHelper.GetRFCfrom_TolongDatatype(
                    FWAppObj.FWHost.PropertyBag.GetPropertyValue
                    (PropertyItem.Eload_last_calib)), Colors.Black);

                pdf.Add_ParameterValuePair("Calibration Expiration Date", ModuleHelper.GetRFCfrom_TolongDatatype(
                    FWAppObj.FWHost.PropertyBag.GetPropertyValue
                    (PropertyItem.Eload_calib_validity)), Colors.Black);

                pdf.AddEmptyLine();
                // The outcome tables start on their own page.
                pdf.StartNewPage();

                pdf.Add_SubTitle("Testing scope and result summary");


                #region Testing scope

                // Results are split into four lists; a TestResult value other than the four
                // checked below lands in no list and so appears in no table.
                List<TestCaseDetails> testResultDetailsListFailed = new List<TestCaseDetails>();
                List<TestCaseDetails> testResultDetailsListPassed = new List<TestCaseDetails>();
                List<TestCaseDetails> testResultDetailsListNoResult = new List<TestCaseDetails>();
                List<TestCaseDetails> testResultDetailsListNotRun = new List<TestCaseDetails>();

                for (int cou = 0; cou < testsCaseDetails.Count; cou++)
                {
                    if (testsCaseDetails[cou].TestResultObject.TestResult == TestResult.PASS)
                        testResultDetailsListPassed.Add(testsCaseDetails[cou]);
                    else if (testsCaseDetails[cou].TestResultObject.TestResult == TestResult.FAIL)
                        testResultDetailsListFailed.Add(testsCaseDetails[cou]);
                    else if (testsCaseDetails[cou].TestResultObject.TestResult == TestResult.INCONCLUSIVE)
                        testResultDetailsListNoResult.Add(testsCaseDetails[cou]);
                    else if (testsCaseDetails[cou].TestResultObject.TestResult == TestResult.NOT_RUN)
                        testResultDetailsListNotRun.Add(testsCaseDetails[cou]);
                }

                // The same row format, with the bottom border hidden, is passed to all four
                // outcome tables.
                tableInfo info = new tableInfo();
                info.row.Borders.Bottom.Visible = false;

                ReportTable report0 = new ReportTable();
                // The headers set a 30/70 column split; when the list is empty, the second header
                // reads "NONE" and the table has no rows.
                report0.AddHeader("PASSED TESTS", 30);
                if (testResultDetailsListPassed.Count < 1)
                    report0.AddHeader("NONE", 70);
                else
                    report0.AddHeader("", 70);
                List<String> tableRow0 = new List<string>();
                for (int cur = 0; cur < testResultDetailsListPassed.Count; cur++)
                {
                    // Each row is a new two-cell list: a blank first cell, so the test id sits
                    // under the wider second column.
                    tableRow0 = new List<string>();
                    tableRow0.Add("");
                    tableRow0.Add(testResultDetailsListPassed[cur].TestId);
                    report0.AddTableRow(tableRow0);
                }
                pdf.AddReportTable(report0, true, info);

                ReportTable report1 = new ReportTable();
                report1.AddHeader("FAILED TESTS", 30);
                if (testResultDetailsListFailed.Count < 1)
                    report1.AddHeader("NONE", 70);
                else
                    report1.AddHeader("", 70);
                for (int cur = 0; cur < testResultDetailsListFailed.Count; cur++)
                {
                    tableRow0 = new List<string>();
                    tableRow0.Add("");
                    tableRow0.Add(testResultDetailsListFailed[cur].TestId);
                    report1.AddTableRow(tableRow0);
                }
                pdf.AddReportTable(report1, true, info);

                ReportTable report2 = new ReportTable();
                report2.AddHeader("INCONCLUSIVE TESTS", 30);
                if (testResultDetailsListNoResult.Count < 1)
                    report2.AddHeader("NONE", 70);
                else
                    report2.AddHeader("", 70);
                for (int cur = 0; cur < testResultDetailsListNoResult.Count; cur++)
                {
                    tableRow0 = new List<string>();
                    tableRow0.Add("");
                    tableRow0.Add(testResultDetailsListNoResult[cur].TestId);
                    report2.AddTableRow(tableRow0);
                }
                pdf.AddReportTable(report2, true, info);

                ReportTable report3 = new ReportTable();
                report3.AddHeader("TESTS NOT RUN", 30);
                if (testResultDetailsListNotRun.Count < 1)
                    report3.AddHeader("NONE", 70);
                else
                    report3.AddHeader("", 70);
                for (int cur = 0; cur < testResultDetailsListNotRun.Count; cur++)
                {
                    tableRow0 = new List<string>();
                    tableRow0.Add("");
                    tableRow0.Add(testResultDetailsListNotRun[cur].TestId);
                    report3.AddTableRow(tableRow0);
                }
                pdf.AddReportTable(report3, true, info);

                #endregion

                // The pie chart is requested on pdfInfo, which carries the counts set above. A
                // failed save makes the method return false.
                pdfInfo.isPieResultReq = true;
                // SaveReportToFile receives reportPath, the same value stored in mFileName
                // earlier.
                if (!pdf.SaveReportToFile(reportPath, pdfInfo))
                {
                    isSuccess = false;
                }
            }
            catch (Exception e)
            {
                // The log text names GeneratePDF_Report, so log entries from this method appear
                // under that label. Any exception, from the cast, from First() or from a null
                // property, ends generation here, and the file is not saved.
                HostRef.WriteToDebugLogger(DebugModeType.LogFile, "BRIVATRA_Report_Module : GeneratePDF_Report() - ", e);
                isSuccess = false;
            }

            // False means either the save reported failure or an exception was logged; the two
            // cases are not distinguished to the caller.
            return isSuccess;
        }

    }
}
