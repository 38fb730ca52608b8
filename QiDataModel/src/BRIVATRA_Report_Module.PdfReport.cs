/*
 * Generates the compliance test report as a portrait PDF. It gathers the selected test cases from
 * ModuleHelper and counts their outcomes. It then writes sections for the session, facility,
 * standard, overview percentages, device under test and equipment, followed by four tables that
 * list test IDs by outcome. Content is pushed in order into one ReportModule_PDF instance, so the
 * sequence of Add_ and StartNewPage calls sets the page layout. SaveReportToFile writes the file,
 * with the outcome counts carried in a pdfInfoClass. Values come from the module's string fields,
 * the host and framework property bags, QIHelper static state and the QI configuration object.
 */
using Migr = MigraDocCore.DocumentObjectModel;
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Reflection;
using AppFrameWork;
using System.Collections.Generic;

using TeldeVio;

namespace QiDataModel
{
    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// Builds the compliance PDF into folderLocation and returns true if it is saved; a failed
        /// save, or any exception thrown while building or saving (logged), turns the result into
        /// false. timeStamp is not read here.
        /// </summary>
        public bool GeneratePDF_Report(string timeStamp, string folderLocation)
        {
            // Starts true and becomes false only on a failed save or a caught exception; every
            // path reaches the single return at the end.
            bool res = true;

            try
            {
                int TotalTests = 0;
                int PassCount = 0;
                int FailCount = 0;
                int InconclusiveCount = 0;
                int NotRunCount = 0;

                // The fetched table is stored in the class field propTable as a side effect of
                // building the report.
                propTable = HostRef.ResultsKeeper.GetTable("PropertyListAfterTestRun");

                // Sanitized copies go into fields, and the manufacturer and model copies feed the
                // file name; the report body later prints the unsanitized StrModalNoTxt and
                // StrSerialNoTxt.
                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);


                // The QI configuration supplies qiID, support25W, isMultiTx and noOfCoils for the
                // device section; if it is null, the first member access throws and the catch
                // turns the result into false.
                AppFrameWork.C3MoiConfigurations.QIConfiguration QIjson = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);

                // Example: folderLocation C:\out with sanitized manufacturer M and model N gives
                // C:\out\M_N_BRIVATRA_C3_Report.pdf; the serial number is not part of the name, so
                // two units of the same model share one path.
                mFileName = folderLocation + "\\" + splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_Report.pdf";

                // The Report folder under AppDataFolder is created when absent, independently of
                // folderLocation, where the PDF itself goes.
                if (!Directory.Exists(HostRef.AppDataFolder + "Report\\"))
                {
                    Directory.CreateDirectory(HostRef.AppDataFolder + "Report\\");
                }

                pdfInfoClass PIc = new pdfInfoClass();
                ReportModule_PDF rpt = new ReportModule_PDF(HostRef, Migr.Orientation.Portrait);
                // Font sizes are set before any content is added: 8 for body text, 15 for table
                // headers and titles, and 12 for subtitles.
                rpt.SetTextFontSize(8);
                rpt.SetTableHeaderFontSize(15);
                rpt.SetTitleFontSize(15);
                rpt.SetSubTitleFontSize(12);

                HeaderInfo HI = new HeaderInfo(ModuleHelper.AppName, true);
                // GetParent of the assembly's file path gives the folder holding it, so the logo
                // is expected next to the assembly; a null parent leaves the path as just
                // \AppLogo.png.
                HI.ImagePathLeft = Directory.GetParent(Assembly.GetExecutingAssembly().Location)?.ToString() + "\\AppLogo.png";
                HI.FooterText = "This report is generated using " + ModuleHelper.AppName + " ( Version: " + ModuleHelper.SWVersion + ")";
                // The header date combines the culture's long date and long time strings, while
                // the body's Report Generation Date below uses the fixed yyyy-MM-dd form.
                HI.Date = DateTime.Now.ToLongDateString() + " : " + DateTime.Now.ToLongTimeString();
                rpt.AddHeaderInfo(HI);

                // This format (17 pt, bold, single underline, centered) applies only to the
                // application-name subtitle below; later Add_SubTitle calls pass no format.
                Migr.ParagraphFormat myParaFormat = new Migr.ParagraphFormat();
                myParaFormat.Font.Underline = Migr.Underline.Single;
                myParaFormat.Font.Bold = true;
                myParaFormat.Font.Size = Migr.Unit.FromPoint(17);

                myParaFormat.Alignment = Migr.ParagraphAlignment.Center;
                rpt.AddEmptyLine();
                rpt.Add_SubTitle(ModuleHelper.AppName, myParaFormat);
                rpt.AddEmptyLine();

                PropertyBag pb = HostRef.PropertyBag;
                List<TestCaseDetails> allTests = new List<TestCaseDetails>();
                // Flattens every list in AllMoiTestList and keeps only test cases with IsSelected
                // set, so unselected tests never reach the tables or GetTestResultCount.
                foreach (var item in ModuleHelper.AllMoiTestList)
                {
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        if (item.Value[i].IsSelected)
                            allTests.Add(item.Value[i]);
                    }
                }
                rpt.Add_SubTitle("Test Session Information");
                rpt.Add_ParameterValuePair("Project Name", ModuleHelper.AppName, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Test Session ID", ModuleHelper.RunCount.ToString(), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Report Generation Date", DateTime.Now.ToString("yyyy-MM-dd"), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("PlayList", "Compliance Testing", Migr.Colors.Black);
                // Only the first PRMC code is shown, as at least four uppercase hex digits: 26
                // becomes 1A, is padded to 001A, and prints as 0x001A. An empty PRMCcode makes
                // First() throw, which ends in false.
                rpt.Add_ParameterValuePair("Test Tool PRMC Code", "0x" + ModuleHelper.PRMCcode.First().ToString("X").PadLeft(4, '0'), Migr.Colors.Black);
                Random random = new Random();
                // A new value between 10,000,000 and 999,999,999 is drawn on every call, so two
                // reports of the same run show different seeds.
                long seed = random.Next(10000000, 1000000000);
                rpt.Add_ParameterValuePair("Randomization Seed", seed.ToString(), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Optimal Position Requirement", "Enabled", Migr.Colors.Black);
                rpt.AddEmptyLine();

                rpt.Add_SubTitle("Test Facility & Operator");
                rpt.Add_ParameterValuePair("Laboratory Name", StrTestLabTxt, Migr.Colors.Black);
                // Laboratory location and manager come from the framework property bag, unlike the
                // other facility entries, which come from module fields.
                rpt.Add_ParameterValuePair("Laboratory Location", FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.LaboratoryLocation), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Laboratory Manager", FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.LaboratoryManager), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Test Engineer", StrTestEngTxt, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Phone Number", StrphoneNumber, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("E-mail", StrEmail, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Notes", StrRemarksTxt, Migr.Colors.Black);
                rpt.AddEmptyLine();

                rpt.Add_SubTitle("Specifications/standards tested");
                rpt.Add_ParameterValuePair("Standard", AppFrameWork.EnumHelper.GetEnumDescription(TeldeVio.QIHelper.QIAppmode), Migr.Colors.Black);
                rpt.AddEmptyLine();




                // Fills the five counters from the selected tests; the percentages and the pie
                // data below depend on these values.
                GetTestResultCount(allTests, out TotalTests, out PassCount, out FailCount, out InconclusiveCount, out NotRunCount);


                // The cast makes this floating-point division: 7 passed of 20 gives 35. With
                // TotalTests of 0, the results are NaN instead of an exception.
                double passpc = (double)PassCount / TotalTests * 100;
                double failpc = (double)FailCount / TotalTests * 100;
                double inconpc = (double)InconclusiveCount / TotalTests * 100;
                double notruncount = (double)NotRunCount / TotalTests * 100;

                // The counts travel in PIc to SaveReportToFile, together with isPieResultReq,
                // which is set just before saving.
                PIc.passCount = PassCount;
                PIc.failCount = FailCount;
                PIc.inconclusiveCount = InconclusiveCount;
                PIc.notRunCount = NotRunCount;
                PIc.totalTests = TotalTests;

                rpt.Add_SubTitle("Overview");
                // Start and stop times are printed with millisecond precision in a fixed format
                // that does not depend on culture.
                rpt.Add_ParameterValuePair("Started", ModuleHelper.executionStartTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Finished", ModuleHelper.executionStopTime.ToString("yyyy-MM-dd HH:mm:ss.fff"), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Total Number Of Tests", TotalTests.ToString(), Migr.Colors.Black);
                // The format 00.00 keeps at least two integer digits and two decimals: 5 prints as
                // 05.00%, 35 as 35.00%, and 100 as 100.00%.
                rpt.Add_ParameterValuePair("Passed", passpc.ToString("00.00") + "%", Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Failed", failpc.ToString("00.00") + "%", Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Inconclusive", inconpc.ToString("00.00") + "%", Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Not Run", notruncount.ToString("00.00") + "%", Migr.Colors.Black);
                rpt.AddEmptyLine();

                // The page break puts the device and equipment details on a page of their own
                // after the session summary.
                rpt.StartNewPage();

                rpt.AddEmptyLine();

                rpt.Add_SubTitle("Details on Device Under Test");
                rpt.Add_ParameterValuePair("Brand", ModuleHelper.strDUTname, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Product Name", StrModalNoTxt, Migr.Colors.Black);

                rpt.Add_ParameterValuePair("Manufacturer Part Number", StrSerialNoTxt, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("QI Registration ID", QIjson.qiID, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Serial Number", StrSerialNoTxt, Migr.Colors.Black);

                // Capability values come from the static QIHelper.objgetCap and _dutProfile state
                // as it stands when the report is built; nothing here refreshes them.
                rpt.Add_ParameterValuePair("Manufacturer Code", TeldeVio.QIHelper.objgetCap.manufacturerCode, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Power Profile", TeldeVio.QIHelper._dutProfile.ToString(), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Is WPID Support", TeldeVio.QIHelper.objgetCap.wpid.ToString(), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Transmitter Design", StrTrasnmitterType, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Potential Load Power", TeldeVio.QIHelper.objgetCap.potentialPower + "W", Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Is Authentication Support", TeldeVio.QIHelper.objgetCap.AI.ToString(), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Is Not Resonance Sensitive", TeldeVio.QIHelper.objgetCap.NRS.ToString(), Migr.Colors.Black);
                string dir = "";
                // Comparing against a null Count yields false, so a null supportedProps leaves dir
                // empty; otherwise each entry is followed by a space, so entries 1 and 2 give "1 2
                // " with a trailing space.
                for (int i = 0; i < QIHelper.supportedProps?.Count; i++)
                {
                    dir = dir + (QIHelper.supportedProps[i] + " ");
                }
                rpt.Add_ParameterValuePair("Implemented PROP Data Packets", dir, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Implemented SRQ/PROP Requests", "NO", Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Implemented ADC/PROP Requests", "NO", Migr.Colors.Black);
                // The two configuration flags below are each printed as YES or NO.
                if (QIjson.support25W)
                    rpt.Add_ParameterValuePair("2.5W USB Power Supply", "YES", Migr.Colors.Black);
                else
                    rpt.Add_ParameterValuePair("2.5W USB Power Supply", "NO", Migr.Colors.Black);

                if (QIjson.isMultiTx)
                    rpt.Add_ParameterValuePair("Multiple TX BSUT", "YES", Migr.Colors.Black);
                else
                    rpt.Add_ParameterValuePair("Multiple TX BSUT", "NO", Migr.Colors.Black);

                rpt.Add_ParameterValuePair("No of Coils", QIjson.noOfCoils, Migr.Colors.Black);
                rpt.AddEmptyLine();

                rpt.Add_SubTitle("Test Equipment");
                rpt.Add_ParameterValuePair("Brand", ModuleHelper.AppName, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Model", "BRIVATRA-WP-TPR-C3", Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Software Version", ModuleHelper.AppVersion, Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Hardware Version", "E-" + ModuleHelper.EloadVersion.ToString(), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Serial Number", FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.EloadSN), Migr.Colors.Black);
                // Both calibration dates are read from the property bag and converted by
                // GetRFCfrom_TolongDatatype before printing.
                rpt.Add_ParameterValuePair("Calibration Date", ModuleHelper.GetRFCfrom_TolongDatatype(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.EloadCalibrationDate)), Migr.Colors.Black);
                rpt.Add_ParameterValuePair("Calibration Expiration Date", ModuleHelper.GetRFCfrom_TolongDatatype(FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.EloadCalibrationExpDate)), Migr.Colors.Black);
                rpt.AddEmptyLine();
                // A second page break starts the result tables on a fresh page.
                rpt.StartNewPage();

                rpt.Add_SubTitle("Testing scope and result summary");

                List<TestCaseDetails> PassedTestList = new List<TestCaseDetails>();
                List<TestCaseDetails> FailedTestList = new List<TestCaseDetails>();
                List<TestCaseDetails> InconclusiveTestList = new List<TestCaseDetails>();
                List<TestCaseDetails> NotRunTestList = new List<TestCaseDetails>();

                // Sorts each selected test by its result. A result outside PASS, FAIL, INCOMPLETE
                // and NOT_RUN lands in no list, and a null TestResultObject throws into the catch.
                for (int i = 0; i < allTests.Count; i++)
                {
                    if (allTests[i].TestResultObject.TestResult == TestResult.PASS)
                        PassedTestList.Add(allTests[i]);
                    else if (allTests[i].TestResultObject.TestResult == TestResult.FAIL)
                        FailedTestList.Add(allTests[i]);
                    else if (allTests[i].TestResultObject.TestResult == TestResult.INCOMPLETE)
                        InconclusiveTestList.Add(allTests[i]);
                    else if (allTests[i].TestResultObject.TestResult == TestResult.NOT_RUN)
                        NotRunTestList.Add(allTests[i]);

                }

                //PASSED TEST 

                tableInfo ti = new tableInfo();
                // One tableInfo with the row bottom border hidden is shared by all four tables, so
                // they render alike.
                ti.row.Borders.Bottom.Visible = false;
                ReportTable aTbl_Get = new ReportTable();
                // Each table has two columns at widths 30 and 70; the second header reads NONE
                // when the list is empty and stays blank otherwise. This table is added on one
                // path for both cases, with the loop simply adding no rows when the list is empty.
                aTbl_Get.AddHeader("PASSED TESTS", 30); if (PassedTestList.Count < 1) aTbl_Get.AddHeader("NONE", 70); else aTbl_Get.AddHeader("", 70);

                List<string> testresults = new List<string>();
                for (int index = 0; index < PassedTestList.Count; index++)
                {
                    // Each row leaves the first column blank and puts the test ID in the second,
                    // so IDs line up beneath the blank or NONE header.
                    testresults = new List<string>();
                    testresults.Add("");
                    testresults.Add(PassedTestList[index].TestId);
                    aTbl_Get.AddTableRow(testresults);
                }

                rpt.AddReportTable(aTbl_Get, true, ti);


                //FAILED TEST  
                ReportTable aTbl_Set = new ReportTable();
                // Same layout as the passed table; in the empty case the table is added with only
                // the NONE header and no rows.
                aTbl_Set.AddHeader("FAILED TESTS", 30);
               

                if (FailedTestList.Count == 0)
                {
                    aTbl_Set.AddHeader("NONE", 70);
                    rpt.AddReportTable(aTbl_Set, true, ti);
                }
                else
                {
                    aTbl_Set.AddHeader("", 70);
                    for (int index = 0; index < FailedTestList.Count; index++)
                    {
                        testresults = new List<string>();
                        testresults.Add("");
                        testresults.Add(FailedTestList[index].TestId);
                        aTbl_Set.AddTableRow(testresults);
                    }

                    rpt.AddReportTable(aTbl_Set, true, ti);
                }



                //INCONCLUSIVE TEST 
                ReportTable aTbl_Flash = new ReportTable();
                // Tests whose result is INCOMPLETE are listed under this INCONCLUSIVE heading.
                aTbl_Flash.AddHeader("INCONCLUSIVE TESTS", 30);
                if (InconclusiveTestList.Count == 0)
                {
                    aTbl_Flash.AddHeader("NONE", 70);
                    rpt.AddReportTable(aTbl_Flash, true, ti);
                }
                else
                {
                    aTbl_Flash.AddHeader("", 70);
                    for (int index = 0; index < InconclusiveTestList.Count; index++)
                    {
                        testresults = new List<string>();
                        testresults.Add("");
                        testresults.Add(InconclusiveTestList[index].TestId);
                        aTbl_Flash.AddTableRow(testresults);
                    }

                    rpt.AddReportTable(aTbl_Flash, true, ti);
                }

                ReportTable aTbl2 = new ReportTable();
                // Lists tests whose result is NOT_RUN, with the same empty and non-empty handling
                // as the tables above.
                aTbl2.AddHeader("TESTS NOT RUN", 30);
               

                if (NotRunTestList.Count == 0)
                {
                    aTbl2.AddHeader("NONE", 70);
                    rpt.AddReportTable(aTbl2, true, ti);
                }
                else
                {
                    aTbl2.AddHeader("", 70);
                    for (int index = 0; index < NotRunTestList.Count; index++)
                    {
                        testresults = new List<string>();
                        testresults.Add("");
                        testresults.Add(NotRunTestList[index].TestId);
                        aTbl2.AddTableRow(testresults);
                    }

                    rpt.AddReportTable(aTbl2, true, ti);
                }

                // Set last, just before saving, so SaveReportToFile receives it in PIc along with
                // the counts.
                PIc.isPieResultReq = true;

                // A save that SaveReportToFile reports as failed, like an exception, turns the
                // result into false.
                if (!rpt.SaveReportToFile(mFileName, PIc))
                {
                    res = false;
                }

            }
            catch (Exception Ex)
            {
                // Exceptions from any step, including property reads and the save itself, are
                // logged with the method name and end the method with false instead of
                // propagating.
                HostRef.WriteToDebugLogger(DebugModeType.Debug_withSummary, "BRIVATRA_Report_Module : GeneratePDF_Report() - ", Ex);
                res = false;
            }


            return res;
        }
    }
}
