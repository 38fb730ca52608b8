/*
 * Checks that the engine's end-of-run steps write a run's PDF, HTML and JSON reports. It also
 * checks that the XML report generator writes a section only for the group of the selected tests,
 * and that the ReportViewer controller finds the run's JSON report and returns its contents.
 * WriteRunReports fills the shared program state with one passed test that has one step, then
 * calls the engine's report writers in order. Two of the tests start from that helper. All of this
 * state is global on ModuleHelper and the host's property bag, so these tests share the "C3
 * controller link" collection with the server and run tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppFrameWork;
using AppFrameWork.C3MoiConfigurations;
using C3BrowserApp.Controllers;
using C3WebApp.Helpers;
using Newtonsoft.Json.Linq;
using QiDataModel;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The report set of a run, written by the end of QI_Engine.RunSelectedTestCases on the
    /// engine the program creates, from a result set built here; then the ReportViewer
    /// controller lists and reads the run's JSON report.
    /// </summary>
    [Collection("C3 controller link")]
    public class ReportTests
    {
        /// <summary>
        /// One run of one test as the engine ends it: the run's configuration as ExecuteTestCases
        /// reads it, the project and run folders, the test's own report, then the run and parent
        /// reports. Returns the run folder.
        /// </summary>
        static string WriteRunReports(string testId)
        {
            ControllerHelper unused = ControllerHelper.GetControllerHelper;
            QI_Engine engine = ControllerHelper.C2Engine;
            // The program's folders, made again in case a server test moved the working folder.
            ModuleHelper.Initialize(FWAppObj.FWHost);
            QIConfiguration config = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);
            // The PRMC code is handed to ModuleHelper before the project folder named by
            // ModuleHelper.Foldername is created, and the engine's report directory is made only
            // after both.
            ModuleHelper.GetPRMCfromdata(config.PRMCCode);
            ModuleHelper.CreateNewProjectFolder(ModuleHelper.Foldername);
            // Cleared here as TestRun.Run also clears it before an engine run.
            ModuleHelper.isTestConfigExecution = false;
            engine.CreateReprotDirectory();

            // The test id is the caller's GUID-based id, so the JSON check can tell this run's
            // entry from entries written by earlier runs.
            TestCaseDetails test = new TestCaseDetails(ComplianceTestEnum.OTHERS, "Sample test", TestGroup.NONE, testId);
            test.IsSelected = true;
            QITestResult step = new QITestResult("Verify ping", 1);
            step.UpdateTestResult(TestResult.PASS);
            step.UpdateTestDesc("Ping seen at 12 ms");
            test.TestResultObject.AddTest(step);
            // The step and the test as a whole are both set to PASS, so the reports carry one
            // passed test with one passed step.
            test.TestResultObject.UpdateTestResult(TestResult.PASS);
            // The test is the only entry in both lists, under V_1_3, so each report lists just
            // this test.
            ModuleHelper.AllMoiTestList.Clear();
            ModuleHelper.AllMoiTestList.Add(QIAppMode.V_1_3, new List<TestCaseDetails> { test });
            ModuleHelper.AllSelectedTestCases = new List<TestCaseDetails> { test };
            // QiTestInfo is set before UpdateTestReport. The first test later finds this TestId
            // under testingScope in the run's JSON report.
            engine.objtesterComm.QiTestInfo = new Testinformation { TestId = testId, TestName = test.DisplayName, TestResult = "Pass" };
            engine.objtesterComm.UpdateTestReport(test);

            // Set before updateTempReport, which writes into the run folder read here from
            // DirTempreport; the parent report then goes to ParentReprtFolder.
            ModuleHelper.IsReportSave = true;
            string run = ModuleHelper.DirTempreport;
            engine.updateTempReport(run);
            engine.UpdateParentValuestoReport(ModuleHelper.ParentReprtFolder);
            return run;
        }

        [Fact]
        public void ARunWritesItsPdfHtmlAndJsonReports()
        {
            // The "N" format gives 32 hex digits with no hyphens, so every call gets a fresh id.
            string id = "Report_" + Guid.NewGuid().ToString("N");
            string run = WriteRunReports(id);

            // The report files are named after the DUT's manufacturer and model.
            PropertyBag bag = FWAppObj.FWHost.PropertyBag;
            string name = ModuleHelper.RemoveSpecialCharacters(bag.GetPropertyValue(PropertyItem.MANUFACTURE_NAME)) + "_" +
                ModuleHelper.RemoveSpecialCharacters(bag.GetPropertyValue(PropertyItem.DUTModelNo)) + "_BRIVATRA_C3_";
            // Three PDFs are checked: Report.pdf and Report_Final.pdf in the run folder, and
            // Final_Report.pdf in the parent folder. Each is read as text and must begin with the
            // "%PDF" header that every PDF file starts with.
            foreach (string pdf in new[] { run + "\\" + name + "Report.pdf", run + "\\" + name + "Report_Final.pdf", ModuleHelper.ParentReprtFolder + "\\" + name + "Final_Report.pdf" })
                Assert.StartsWith("%PDF", File.ReadAllText(pdf));
            Assert.Contains("Sample test", File.ReadAllText(run + "\\" + name + "Report.html"));
            Assert.True(File.Exists(ModuleHelper.ParentReprtFolder + "\\" + name + "Final_Report.html"));
            // Single fails the test unless the run folder holds exactly one JSON file.
            JObject json = JObject.Parse(File.ReadAllText(Directory.GetFiles(run, "*.json").Single()));
            Assert.Contains(json["testingScope"], x => (string)x["TestId"] == id);
        }

        [Fact]
        public void TheXmlReportHasASectionPerGroupOfTheSelectedTests()
        {
            TestCaseDetails test = new TestCaseDetails(ComplianceTestEnum.OTHERS, "Sample test", TestGroup.V_1_3_TEST_CASES, "SAMPLE_XML");
            test.IsSelected = true;
            test.TestResultObject.UpdateTestResult(TestResult.PASS);
            TestCaseDetails notSelected = new TestCaseDetails(ComplianceTestEnum.OTHERS, "Other test", TestGroup.BASE_STATION_TEST_CASES, "OTHER_XML");
            List<TestCaseDetails> tests = ModuleHelper.TestCaseList;
            // The unselected test sits in a different group; the list is swapped in and then
            // restored in the finally block, so later tests see the original list even if
            // generation throws.
            ModuleHelper.TestCaseList = new List<TestCaseDetails> { test, notSelected };
            // A fresh temporary folder per run, so GRLReport.xml can only come from this call.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Xml-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                new C3_XML_Report_Generation().GenerateXMLReport(folder, "");
            }
            finally
            {
                ModuleHelper.TestCaseList = tests;
            }
            System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
            xml.LoadXml(File.ReadAllText(folder + "\\GRLReport.xml"));
            // Only the children of the root section are counted. Exactly one is expected, for
            // V_1_3_TEST_CASES, so the unselected test's group must produce no section.
            System.Xml.XmlNodeList groups = xml.SelectNodes("/section/section");
            Assert.Equal(1, groups.Count);
            Assert.Equal("V_1_3_TEST_CASES", groups[0].Attributes["name"].Value);
            Assert.Equal("PASS", groups[0]["score"].InnerText);
            // TD carries the test id given to the TestCaseDetails constructor.
            Assert.Equal("SAMPLE_XML", groups[0]["test"].Attributes["TD"].Value);
            Assert.Equal("Complete", groups[0]["test"].Attributes["status"].Value);
        }

        [Fact]
        public void TheReportViewerListsTheRunsJsonReportAndReadsIt()
        {
            string id = "Report_" + Guid.NewGuid().ToString("N");
            WriteRunReports(id);

            // GET api/ReportViewer/GetJsonFilesTree, POST api/ReportViewer/PostJsonFilePath
            ReportViewer viewer = new ReportViewer();
            // Single requires exactly one listed parent-node path with this report ending.
            string report = viewer.GetJsonFilesTree().parentNodeReportsPath.Single(x => x.EndsWith("_BRIVATRA_C3_Report.json"));
            // PostJsonFilePath is given that one path and must return one string holding this
            // run's test id.
            Assert.Contains(id, viewer.PostJsonFilePath(new List<string> { report }).Single());
        }
    }
}
