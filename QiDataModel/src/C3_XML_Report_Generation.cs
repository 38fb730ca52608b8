/*
 * Builds an XML report of the selected test cases and saves it as GRLReport.xml in a given folder.
 * GenerateXMLReport resets the per-run state, collects the selected cases through
 * GetSelectedTestList, and writes a root section with a Spec block. It then asks UpdateTestResults
 * for one section per test group. UpdateTestResults walks the TestGroup enum, filters cases with
 * GetTestsResultsList_Group and builds each group element with UpdateTestGroup, which calls
 * GetTestStatus for each test. The methods share xmlDoc, xmlsection, testCaselst and tstGroupPD3,
 * so GenerateXMLReport must set these up before the others run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel
{
    public class C3_XML_Report_Generation
    {
        /// <summary>
        /// Root section element. UpdateTestGroup appends group sections to it, so it must exist
        /// before that method is called.
        /// </summary>
        private XmlNode xmlsection;
        private XmlDocument xmlDoc = null;
        /// <summary>
        /// Selected test cases for the current report. GetSelectedTestList fills it and
        /// GetTestsResultsList_Group reads it.
        /// </summary>
        private List<TestCaseDetails> testCaselst = null;
        private string strFolderLocation = "";
        /// <summary>
        /// Groups written in this run, each mapped to its cases. Dictionary.Add throws on a
        /// repeated group, so the map is recreated for each report.
        /// </summary>
        private Dictionary<TestGroup, List<TestCaseDetails>> tstGroupPD3 = null;

        public C3_XML_Report_Generation()
        {
            testCaselst = new List<TestCaseDetails>();
            tstGroupPD3 = new Dictionary<TestGroup, List<TestCaseDetails>>();
        }

        public void GenerateXMLReport(string folderLocation, string strTimeStamp)
        {
            try
            {
                // Both collections are recreated on every report. GetSelectedTestList only
                // appends, so without this, cases and groups from an earlier call would repeat.
                testCaselst = new List<TestCaseDetails>();
                tstGroupPD3 = new Dictionary<TestGroup, List<TestCaseDetails>>();                

                xmlDoc = new XmlDocument();
                // The file name is fixed, so each run into the same folder overwrites the previous
                // GRLReport.xml.
                string strFileName = folderLocation + "\\GRLReport.xml";

                //Prepare test case list who" ever selected by user
                GetSelectedTestList();

                //Creating XML declaration line                
                XmlNode declaration = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDoc.AppendChild(declaration);

                // This is the single document element, which XmlDocument allows at top level. Spec
                // and every group section go below it.
                xmlsection = xmlDoc.CreateElement("section");
                xmlDoc.AppendChild(xmlsection);

                XmlAttribute xmlSectionName = xmlDoc.CreateAttribute("name");
                // The root's name attribute is the current app mode's enum name.
                xmlSectionName.InnerText = ModuleHelper.AppdModePD.ToString();
                xmlsection.Attributes.Append(xmlSectionName);

                // strCTSObj stays null, so both checks below take the else path and write "Not
                // updated" into the title and the version.
                C3_CTS_Info strCTSObj = null;

                //Spec Title 
                XmlNode TitleSpec = xmlDoc.CreateElement("title");

                if(strCTSObj != null)
                {
                    TitleSpec.InnerText = strCTSObj.strCTS_Name;
                }
                else
                {
                    TitleSpec.InnerText = "Not updated";
                }

                //Spec --> title & Spec -->version
                XmlNode spec = xmlDoc.CreateElement("Spec");
                xmlsection.AppendChild(spec);

                XmlNode versionSpec = xmlDoc.CreateElement("Version");

                if (strCTSObj != null)
                {
                    versionSpec.InnerText = strCTSObj.strCTS_Version;
                    TitleSpec.InnerText = strCTSObj.strCTS_Name;
                }
                else
                {
                    versionSpec.InnerText = "Not updated";
                    TitleSpec.InnerText = "Not updated";
                }

                // Spec ends up holding title first and Version second.
                spec.AppendChild(TitleSpec);
                spec.AppendChild(versionSpec);

                //=============== Start updating test results ==============
                List<XmlNode> lstTests = UpdateTestResults();

                for (int i = 0; i < lstTests.Count; i++)
                    xmlsection.AppendChild(lstTests[i]);

                // If this method throws before Save, the catch logs the exception and no file is
                // written. Failures inside the helpers are logged there, and the report is still
                // saved with whatever was built.
                xmlDoc.Save(strFileName);
            }

            catch (Exception exn)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB-PD : C2_XML_Report_Generation : GenerateXMLReport() -> ", exn);
            }
        }

        /// <summary>
        /// Appends each case in ModuleHelper.TestCaseList that has IsSelected set, keeping list
        /// order. It never clears testCaselst, so repeated calls without a reset add duplicates.
        /// </summary>
        public void GetSelectedTestList()
        {
            //Loop thru test cases
            try
            {
                for (int i = 0; i < ModuleHelper.TestCaseList.Count; i++)
                {
                    if (ModuleHelper.TestCaseList[i].IsSelected)
                        testCaselst.Add(ModuleHelper.TestCaseList[i]);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB-PD : C2_XML_Report_Generation : GetSelectedTestList() -> ", ex);
            }
        }

        /// <summary>
        /// Returns one section node per TestGroup that has selected cases and records each such
        /// group in tstGroupPD3. Enum.GetValues returns values sorted by their numeric value, which
        /// sets the section order. After an exception, the sections built up to that point are
        /// returned.
        /// </summary>
        public List<XmlNode> UpdateTestResults()
        {
            List<XmlNode> lstSections = new List<XmlNode>();

            try
            {
                List<TestGroup> testGroupOrder = new List<TestGroup>((TestGroup[])Enum.GetValues(typeof(TestGroup)));

                for (int i = 0; i < testGroupOrder.Count; i++)
                {
                    List<TestCaseDetails> lstPDTstResult = GetTestsResultsList_Group(testGroupOrder[i]);

                    // A group with no selected cases gets no section and no map entry.
                    if (lstPDTstResult.Count != 0)
                    {
                        XmlNode node = UpdateTestGroup(testGroupOrder[i], lstPDTstResult);
                        lstSections.Add(node);

                        // If the group is already in tstGroupPD3, Add throws and the catch ends
                        // the walk. Only the sections collected so far are returned.
                        tstGroupPD3.Add(testGroupOrder[i], lstPDTstResult);
                    }
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB-PD : C2_XML_Report_Generation : UpdateTestResults() -> ", ex);
            }

            return lstSections;
        }


        /// <summary>
        /// Builds the section element for one group: a name attribute holding the group's enum
        /// name, an empty title, a score with the combined result, and one test element per case.
        /// It also appends the section to xmlsection. CreateElement runs before the try, so a null
        /// xmlDoc throws straight to the caller.
        /// </summary>
        public XmlNode UpdateTestGroup(TestGroup tstGroup, List<TestCaseDetails> lstPDTstResult)
        {
            XmlNode section = xmlDoc.CreateElement("section");
            xmlsection.AppendChild(section);
            try
            {
                XmlAttribute xmlName = xmlDoc.CreateAttribute("name");
                xmlName.Value = tstGroup.ToString();
                section.Attributes.Append(xmlName);

                XmlNode xmlTitle = xmlDoc.CreateElement("title");
                section.AppendChild(xmlTitle);

                XmlNode xmlScore = xmlDoc.CreateElement("score");
                List<XmlNode> lstTestsnode = new List<XmlNode>();

                // The group result starts as NOT_TESTED and is folded over the cases in the loop
                // below.
                TestResult tstGrpResult = TestResult.NOT_TESTED;

                for (int k = 0; k < lstPDTstResult.Count; k++)
                {
                    TestCaseDetails testCase = lstPDTstResult[k];
                    TestCaseDetails tstCaseCollection = new TestCaseDetails();

                    // Once the result is ABORT it stays ABORT. Once it is ProgressAdvisory, only a
                    // FAIL or ABORT case replaces it. From any other value, the case's own result
                    // is taken. Example: PASS, ProgressAdvisory, PASS, FAIL folds to PASS,
                    // ProgressAdvisory, ProgressAdvisory, FAIL.
                    if (tstGrpResult == TestResult.ABORT)
                    {
                        if (tstGrpResult == TestResult.FAIL)
                        {
                            tstGrpResult = testCase.TestResultObject.TestResult;
                        }
                    }
                    else if (tstGrpResult == TestResult.ProgressAdvisory)
                    {
                        if ((testCase.TestResultObject.TestResult == TestResult.FAIL) || (testCase.TestResultObject.TestResult == TestResult.ABORT))
                        {
                            tstGrpResult = testCase.TestResultObject.TestResult;
                        }
                    }
                    else
                    {
                        //I Group PASS!!!!
                        tstGrpResult = testCase.TestResultObject.TestResult;
                    }

                    //Set the xmlScore to the test group results
                    xmlScore.InnerText = tstGrpResult.ToString();
                    // xmlScore is one node, so appending it again only moves it. After the loop it
                    // holds the last folded value.
                    section.AppendChild(xmlScore);
                }

                for (int j = 0; j < lstPDTstResult.Count; j++)
                {
                    TestCaseDetails testCase = lstPDTstResult[j];
                    TestCaseDetails tstCaseCollection = new TestCaseDetails();

                    // Each case gets one test element, with TD, name and status attributes and
                    // Score and Comment children.
                    XmlNode tstnode = xmlDoc.CreateElement("test");
                    section.AppendChild(tstnode);

                    XmlAttribute xmlTest = xmlDoc.CreateAttribute("TD");
                    xmlTest.InnerText = lstPDTstResult[j].TestId;
                    tstnode.Attributes.Append(xmlTest);

                    XmlAttribute xmlTestName = xmlDoc.CreateAttribute("name");
                    xmlTestName.InnerText = lstPDTstResult[j].DisplayName;
                    tstnode.Attributes.Append(xmlTestName);

                    XmlAttribute xmlPDTestCasedescription = xmlDoc.CreateAttribute("status");
                    xmlPDTestCasedescription.InnerText = GetTestStatus(lstPDTstResult[j].TestResultObject);
                    tstnode.Attributes.Append(xmlPDTestCasedescription);

                    // Repeats the same folding, continuing from the value the first loop ended
                    // with.
                    if (tstGrpResult == TestResult.ABORT)
                    {
                        if (tstGrpResult == TestResult.FAIL)
                        {
                            tstGrpResult = testCase.TestResultObject.TestResult;
                        }
                    }
                    else if (tstGrpResult == TestResult.ProgressAdvisory)
                    {
                        if ((testCase.TestResultObject.TestResult == TestResult.FAIL) || (testCase.TestResultObject.TestResult == TestResult.ABORT))
                        {
                            tstGrpResult = testCase.TestResultObject.TestResult;
                        }
                    }
                    else
                    {
                        //I Group PASS!!!!
                        tstGrpResult = testCase.TestResultObject.TestResult;
                    }

                    XmlElement xmlPDTestCaseresult = xmlDoc.CreateElement("Score");
                    xmlPDTestCaseresult.InnerText = tstGroup.ToString();
                    tstnode.AppendChild(xmlPDTestCaseresult);


                    XmlNode xmlPDCommnetNode = xmlDoc.CreateElement("Comment");
                    // If TestDesc is null, ToString throws. The catch then logs, and the section
                    // is returned holding only the tests built so far.
                    xmlPDCommnetNode.InnerText = lstPDTstResult[j].TestResultObject.TestDesc.ToString();
                    tstnode.AppendChild(xmlPDCommnetNode);
                }

                for (int i = 0; i < lstTestsnode.Count; i++)
                    section.AppendChild(lstTestsnode[i]);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB-PD : C2_XML_Report_Generation : UpdateTestGroup() -> ", ex);
            }
            // The section is returned even after an exception, with whatever children were already
            // added.
            return section;
        }

        /// <summary>
        /// Returns the selected cases whose TestGroup equals tstGroup, in testCaselst order. When
        /// none match, the list is empty, and UpdateTestResults skips that group.
        /// </summary>
        public List<TestCaseDetails> GetTestsResultsList_Group(TestGroup tstGroup)
        {
            List<TestCaseDetails> lstPDTstObjects = null;

            try
            {
                lstPDTstObjects = new List<TestCaseDetails>();
                //Loop thru test cases

                for (int i = 0; i < testCaselst.Count; i++)
                {
                    //get test groups for each test case.
                    if (testCaselst[i].TestGroup == tstGroup)
                        lstPDTstObjects.Add(testCaselst[i]);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB-PD : C2_XML_Report_Generation : GetTestsFromGroup() -> ", ex);
            }

            return lstPDTstObjects;
        }
        /// <summary>
        /// Maps a result to status text: PASS, FAIL or WARNING give "Complete", ProgressAdvisory
        /// gives "NA", and any other value, such as ABORT or NOT_TESTED, gives "Incomplete". A null
        /// argument throws inside the try, is logged, and yields an empty string.
        /// </summary>
        public string GetTestStatus(QITestResult objPdTstResult)
        {
            string status = "";
            try
            {
                // The negated clause reduces to result is PASS or FAIL. For FAIL, the inner AND is
                // false, its negation is true, and the status becomes Complete.
                if (!((objPdTstResult.TestResult != TestResult.PASS) && (objPdTstResult.TestResult != TestResult.FAIL)) || ((objPdTstResult.TestResult == TestResult.WARNING)))
                {
                    status = "Complete";
                }
                else if (objPdTstResult.TestResult == TestResult.ProgressAdvisory)
                {
                    status = "NA";
                }
                else
                {
                    status = "Incomplete";
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, "USB-PD : C2_XML_Report_Generation : GetTestStatus() -> ", ex);
            }
            return status;
        }
    }
}
