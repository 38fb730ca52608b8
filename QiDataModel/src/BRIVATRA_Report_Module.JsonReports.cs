/*
 * Builds the report files for a test run from shared module state. Two generators assemble a
 * combined JSON report from lab settings in the host property bag, tallies of test results, device
 * capability and configuration data, and every file found under ModuleHelper.DirSignalPath plus
 * "JsonFiles". Both generators then serialize it to one file named from the manufacturer and
 * model. Other methods write one test's JSON, write a per-test CSV of header data, property rows
 * and decoded messages, and move a per-test JSON out of ModuleHelper.DirTempreport. The combined
 * reports embed only the per-test JSON already sitting in that folder, so those files must be
 * written first. Every method except the single-test JSON writer logs and swallows its exceptions.
 */
namespace QiDataModel
{
    using AppFrameWork;
    using TeldeVio;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Newtonsoft.Json;
    using AppFrameWork.C3MoiConfigurations;
    using System.Dynamic;

    public partial class BRIVATRA_Report_Module
    {
        /// <summary>
        /// Fills a new TestReport section by section: lab, execution details, device info, the
        /// embedded per-test entries and the signature fields. It then writes the whole object as a
        /// single JSON line. The test scope and result tallies come from
        /// ModuleHelper.AllSelectedTestCases, listed by TestId.
        /// </summary>
        public void GenerateJsonReport(string timeStamp, string folderLocation)
        {
            try
            {


                TestReport testreport = new TestReport();

                // The sanitized values are kept in the shared spl* fields;
                // GenerateParentJsonReport recomputes them the same way. The serial number is
                // sanitized here but does not appear in the file name.
                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);
                // With a sanitized manufacturer "Maker" and model "M100" the file is
                // Maker_M100_BRIVATRA_C3_Report.json in folderLocation. GenerateParentJsonReport
                // builds the same name, so whichever generator runs last owns the file.
                string Filepath = Path.Combine(folderLocation, splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_Report.json");
                // Each lab field is read straight from the host property bag; the remarks value is
                // read again for ReportRemark below.
                testreport.TestLab.LabName = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestLaboRATORYNameMOI);
                testreport.TestLab.LabLocation = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestLaboRATORYLoCATIONMOI);
                testreport.TestLab.LabManager = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestLaboRATORYMANAGERMOI);
                testreport.TestLab.TestEngineer = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.testenggMOI);
                testreport.TestLab.Email = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.MaILIDMOI);
                testreport.TestLab.Remarks = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.renarkMOI);


                testreport.TestExecutionDetails.ProjectId = "BRIVATRA-WP-TPR-C3";
                testreport.TestExecutionDetails.ReportSequence = ModuleHelper.RunCount;
                List<string> testscope = new List<string>();
                // The scope lists each selected test's id in list order, and duplicates are kept.
                foreach (TestCaseDetails updatetestScope in ModuleHelper.AllSelectedTestCases)
                {
                    testscope.Add(updatetestScope.TestId);
                }
                testreport.TestExecutionDetails.TestScope = testscope.ToArray();
                if (ModuleHelper.AllSelectedTestCases != null)
                {
                    // Each tally is a separate pass that counts one result value, and results
                    // other than these four are not counted anywhere. For example, three passes
                    // and one fail give "Pass: 3, Fail: 1, Inconclusive: 0, Not Run: 0".
                    int PassCount = ModuleHelper.AllSelectedTestCases.Count(x => x.TestResultObject.TestResult == TestResult.PASS);
                    int FailCount = ModuleHelper.AllSelectedTestCases.Count(x => x.TestResultObject.TestResult == TestResult.FAIL);
                    int InconclusiveCount = ModuleHelper.AllSelectedTestCases.Count(x => x.TestResultObject.TestResult == TestResult.INCONCLUSIVE);
                    int NotRun = ModuleHelper.AllSelectedTestCases.Count(x => x.TestResultObject.TestResult == TestResult.NOT_RUN);
                    string count = $"Pass: {PassCount}, Fail: {FailCount}, Inconclusive: {InconclusiveCount}, Not Run: {NotRun}";
                    testreport.TestExecutionDetails.TestResult = count;
                }

                // Uses the local clock with no zone offset, a literal T between date and time, and
                // millisecond precision.
                testreport.TestExecutionDetails.CreationTime = System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff");
                // The same enum description is reused below as the device's
                // SpecificationSupported.
                testreport.TestExecutionDetails.SpecVersion = EnumHelper.GetEnumDescription(QIHelper.QI_Spec_Version);
                testreport.ReportRemark = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.renarkMOI);

                // This configuration object supplies the brand, product, identifiers and
                // supported-property lists of the device section.
                QIConfiguration MOIconfigobject = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);

 
                testreport.DutInfo.DuTType = "PTx";
                testreport.DutInfo.BrandName = MOIconfigobject.manufacturer;
                testreport.DutInfo.ProductName = MOIconfigobject.productName;
                testreport.DutInfo.QiID = MOIconfigobject.qiID;
                testreport.DutInfo.SerialNumber = MOIconfigobject.serialNumber;
                testreport.DutInfo.PowerProfile = QIHelper._dutProfile.ToString();
                testreport.DutInfo.SpecificationSupported = EnumHelper.GetEnumDescription(QIHelper.QI_Spec_Version);

                // The null-conditional access yields a null code when objgetCap is null.
                testreport.DutInfo.PTx.ManufacturingCode = QIHelper.objgetCap?.manufacturerCode;
                testreport.DutInfo.PTx.TransmitterType = StrTrasnmitterType;
                testreport.DutInfo.PTx.PotentialLoadPower = ModuleHelper.PotentialPowerValue;
                testreport.DutInfo.PTx.IsWPIDSupported = QIHelper.objgetCap.wpid;
                testreport.DutInfo.PTx.IsAuthenticationSupported = QIHelper.objgetCap.AI;
                testreport.DutInfo.PTx.IsSimultaneousIncomingAndOutgoingSupported = QIHelper.objgetCap.dupSupport;
                testreport.DutInfo.PTx.IsOutOfBandCommunicationSupported = QIHelper.objgetCap.OB;
                testreport.DutInfo.PTx.MaxTransportLayerBufferSize = QIHelper.objgetCap.BufferSize;
                testreport.DutInfo.PTx.IsNonResonanceSensitive = QIHelper.objgetCap.NRS;
                // Each property list becomes one comma-joined string with no spaces, so ["a","b"]
                // gives "a,b" and an empty list gives "". A null list makes string.Join throw,
                // which ends in the catch block with no file written.
                testreport.DutInfo.PTx.SupportedPropData = string.Join(",", MOIconfigobject.supportedProps);
                testreport.DutInfo.PTx.SrqProp = string.Join(",", MOIconfigobject.supportedSRQProps);
                testreport.DutInfo.PTx.AdcProp = string.Join(",", MOIconfigobject.supportedADCProps);
                testreport.DutInfo.PTx.Is2W5Support = MOIconfigobject.support25W;
                testreport.DutInfo.PTx.IsMultiTx = MOIconfigobject.isMultiTx;
                // A null noOfCoils converts to 0, while a value that cannot be converted throws
                // and lands in the catch block.
                testreport.DutInfo.PTx.NoOfMultiCoils = Convert.ToInt32(MOIconfigobject.noOfCoils);

                // The PRx section gets fixed empty and false values, matching the "PTx" device
                // type set above.
                testreport.DutInfo.PRx.ManufacturingCode = "";
                testreport.DutInfo.PRx.IsNegotiationSupport = false;
                testreport.DutInfo.PRx.IsAuthenticationSupported = false;
                testreport.DutInfo.PRx.IsOutOfBandCommunication = false;
                testreport.DutInfo.PRx.IsSimultaneousIncomingAndOutgoing = false;
                testreport.DutInfo.PRx.SupportedPropData = "";



                // The path is plain concatenation, so DirSignalPath must already end with a
                // separator; for example, "Sig\\" becomes "Sig\\JsonFiles".
                string fileLoc = ModuleHelper.DirSignalPath + "JsonFiles";


                // Every file in the folder is read, whatever its extension. A missing folder
                // throws DirectoryNotFoundException, and the report is not written.
                String[] MyFiles = Directory.GetFiles(fileLoc);
                // The array is sized to the file count, so slot i holds file i. A file whose
                // content deserializes to null leaves its slot null, and malformed JSON throws and
                // aborts the report.
                testreport.TestingScope = new Testinformation[MyFiles.Length];
                for (int i = 0; i < MyFiles.Length; i++)
                {
                    using (StreamReader r = new StreamReader(MyFiles[i]))
                    {
                        string json = r.ReadToEnd();
                        Testinformation testinfo = JsonConvert.DeserializeObject<Testinformation>(json);
                        testreport.TestingScope[i] = testinfo;
                    }
                }


                // The signature fields are written as empty strings.
                testreport.DigitalSignatureInfo.EnCryptedHash256Bits = "";
                testreport.DigitalSignatureInfo.TestToolPublicKey = "";


                // The output file is opened only after every section has been filled, so a failure
                // earlier leaves any existing report untouched. Once it is opened, the file is
                // overwritten rather than appended.
                using (StreamWriter sw = new StreamWriter(Filepath, false))
                {
                    sw.WriteLine(JsonConvert.SerializeObject(testreport));
                }
            }
            catch (Exception e)
            {
                // The error is only logged, so callers get no signal that the report was not
                // produced.
                HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateJSON_Report() - ", e);
            }
        }


        /// <summary>
        /// Creates folderLocation when it is missing, then overwrites TestId + "_Reslts.json" with
        /// the serialized test entry; TestId "T1" gives T1_Reslts.json. There is no try block here,
        /// so I/O and serialization errors reach the caller.
        /// </summary>
        public void GenerateJsonReportIndividaul(string folderLocation, Testinformation Testinfo)
        {
            if (!System.IO.Directory.Exists(folderLocation))
                System.IO.Directory.CreateDirectory(folderLocation);

            using (StreamWriter sw = new StreamWriter(Path.Combine(folderLocation, Testinfo.TestId + "_Reslts.json"), false))
            {
                sw.WriteLine(JsonConvert.SerializeObject(Testinfo));
            }
        }

        /// <summary>
        /// Builds the same report as GenerateJsonReport and writes it to the same file name. The
        /// scope and result tallies here come from the entries of ModuleHelper.resultsKeeper, and
        /// the scope lists each entry's display name instead of a TestId.
        /// </summary>
        public void GenerateParentJsonReport(string timeStamp, string folderLocation)
        {
            try
            {


                TestReport testreport = new TestReport();

                splStrManufactureTxt = ModuleHelper.RemoveSpecialCharacters(StrManufactureTxt);
                splStrModalNoTxt = ModuleHelper.RemoveSpecialCharacters(StrModalNoTxt);
                splStrSerialNoTxt = ModuleHelper.RemoveSpecialCharacters(StrSerialNoTxt);
                string Filepath = Path.Combine(folderLocation, splStrManufactureTxt + "_" + splStrModalNoTxt + "_BRIVATRA_C3_Report.json");
                testreport.TestLab.LabName = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestLaboRATORYNameMOI);
                testreport.TestLab.LabLocation = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestLaboRATORYLoCATIONMOI);
                testreport.TestLab.LabManager = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.TestLaboRATORYMANAGERMOI);
                testreport.TestLab.TestEngineer = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.testenggMOI);
                testreport.TestLab.Email = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.MaILIDMOI);
                testreport.TestLab.Remarks = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.renarkMOI);


                testreport.TestExecutionDetails.ProjectId = "BRIVATRA-WP-TPR-C3";
                testreport.TestExecutionDetails.ReportSequence = ModuleHelper.RunCount;
                List<string> testscope = new List<string>();
                foreach (ResultsKeeperInfo updatetestScope in ModuleHelper.resultsKeeper)
                {
                    // Each entry contributes the DisplayName of its updatedTestCaseDetails, in
                    // keeper order.
                    testscope.Add(updatetestScope.updatedTestCaseDetails.DisplayName.ToString());
                }
                testreport.TestExecutionDetails.TestScope = testscope.ToArray();
                // The tallies are computed only when SelectedTestCaseList is non-null, but they
                // count resultsKeeper entries. When the list is null, TestResult keeps whatever
                // TestReport starts it with.
                if (ModuleHelper.SelectedTestCaseList != null)
                {
                    int PassCount = ModuleHelper.resultsKeeper.Count(x => x.updatedTestCaseDetails.TestResultObject.TestResult == TestResult.PASS);
                    int FailCount = ModuleHelper.resultsKeeper.Count(x => x.updatedTestCaseDetails.TestResultObject.TestResult == TestResult.FAIL);
                    int InconclusiveCount = ModuleHelper.resultsKeeper.Count(x => x.updatedTestCaseDetails.TestResultObject.TestResult == TestResult.INCONCLUSIVE);
                    int NotRun = ModuleHelper.resultsKeeper.Count(x => x.updatedTestCaseDetails.TestResultObject.TestResult == TestResult.NOT_RUN);
                    string count = $"Pass: {PassCount}, Fail: {FailCount}, Inconclusive: {InconclusiveCount}, Not Run: {NotRun}";
                    testreport.TestExecutionDetails.TestResult = count;
                }

                testreport.TestExecutionDetails.CreationTime = System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff");
                testreport.TestExecutionDetails.SpecVersion = EnumHelper.GetEnumDescription(QIHelper.QI_Spec_Version);
                testreport.ReportRemark = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.renarkMOI);

                // Device details below come from the same property-bag configuration object that
                // GenerateJsonReport uses.
                QIConfiguration MOIconfigobject = FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.QIConfigurationData);


                testreport.DutInfo.DuTType = "PTx";
                testreport.DutInfo.BrandName = MOIconfigobject.manufacturer;
                testreport.DutInfo.ProductName = MOIconfigobject.productName;
                testreport.DutInfo.QiID = MOIconfigobject.qiID;
                testreport.DutInfo.SerialNumber = MOIconfigobject.serialNumber;
                testreport.DutInfo.PowerProfile = QIHelper._dutProfile.ToString();
                testreport.DutInfo.SpecificationSupported = EnumHelper.GetEnumDescription(QIHelper.QI_Spec_Version);

                testreport.DutInfo.PTx.ManufacturingCode = QIHelper.objgetCap?.manufacturerCode;
                testreport.DutInfo.PTx.TransmitterType = StrTrasnmitterType;
                testreport.DutInfo.PTx.PotentialLoadPower = ModuleHelper.PotentialPowerValue;
                testreport.DutInfo.PTx.IsWPIDSupported = QIHelper.objgetCap.wpid;
                testreport.DutInfo.PTx.IsAuthenticationSupported = QIHelper.objgetCap.AI;
                testreport.DutInfo.PTx.IsSimultaneousIncomingAndOutgoingSupported = QIHelper.objgetCap.dupSupport;
                testreport.DutInfo.PTx.IsOutOfBandCommunicationSupported = QIHelper.objgetCap.OB;
                testreport.DutInfo.PTx.MaxTransportLayerBufferSize = QIHelper.objgetCap.BufferSize;
                testreport.DutInfo.PTx.IsNonResonanceSensitive = QIHelper.objgetCap.NRS;
                testreport.DutInfo.PTx.SupportedPropData = string.Join(",", MOIconfigobject.supportedProps);
                testreport.DutInfo.PTx.SrqProp = string.Join(",", MOIconfigobject.supportedSRQProps);
                testreport.DutInfo.PTx.AdcProp = string.Join(",", MOIconfigobject.supportedADCProps);
                testreport.DutInfo.PTx.Is2W5Support = MOIconfigobject.support25W;
                testreport.DutInfo.PTx.IsMultiTx = MOIconfigobject.isMultiTx;
                testreport.DutInfo.PTx.NoOfMultiCoils = Convert.ToInt32(MOIconfigobject.noOfCoils);

                testreport.DutInfo.PRx.ManufacturingCode = "";
                testreport.DutInfo.PRx.IsNegotiationSupport = false;
                testreport.DutInfo.PRx.IsAuthenticationSupported = false;
                testreport.DutInfo.PRx.IsOutOfBandCommunication = false;
                testreport.DutInfo.PRx.IsSimultaneousIncomingAndOutgoing = false;
                testreport.DutInfo.PRx.SupportedPropData = "";



                // The embedded per-test entries are read from the same folder as in
                // GenerateJsonReport, in the order Directory.GetFiles returns them.
                string fileLoc = ModuleHelper.DirSignalPath + "JsonFiles";


                String[] MyFiles = Directory.GetFiles(fileLoc);
                testreport.TestingScope = new Testinformation[MyFiles.Length];
                for (int i = 0; i < MyFiles.Length; i++)
                {
                    using (StreamReader r = new StreamReader(MyFiles[i]))
                    {
                        string json = r.ReadToEnd();
                        Testinformation testinfo = JsonConvert.DeserializeObject<Testinformation>(json);
                        testreport.TestingScope[i] = testinfo;
                    }
                }


                testreport.DigitalSignatureInfo.EnCryptedHash256Bits = "";
                testreport.DigitalSignatureInfo.TestToolPublicKey = "";


                // The file is overwritten in full, replacing any report GenerateJsonReport wrote
                // under this name.
                using (StreamWriter sw = new StreamWriter(Filepath, false))
                {
                    sw.WriteLine(JsonConvert.SerializeObject(testreport));
                }
            }
            catch (Exception e)
            {
                HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateJSON_Report() - ", e);
            }
        }

        /// <summary>
        /// Writes TestId.csv in folderLocation using the windows-1250 code page and records the
        /// path in mFileName. It writes device and test header blocks, then the rows of the
        /// property table, then one row for each non-ADC message in msgList. Any failure is logged
        /// and leaves a partly written file.
        /// </summary>
        public void GenerateCSVfileIndividual(string folderLocation, TestCaseDetails testDet, List<iMsg> msgList)
        {
            try
            {
                // The path is built by concatenating with a backslash; folder "Out" and TestId 7
                // give "Out\\7.csv".
                string csvFile = folderLocation + "\\" + testDet.TestId.ToString() + ".csv";
                mFileName = csvFile;
                int TestCaseCount = 0;

                using (StreamWriter ResultWriter = new StreamWriter(csvFile, false, System.Text.Encoding.GetEncoding("windows-1250")))
                {
                    PropertyBag propRef = HostRef.PropertyBag;
                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("BSUT Information");

                    // Each label ends with a comma so its value lands in the second CSV column.
                    // Values are not quoted, so a value that contains a comma spills into further
                    // columns.
                    if (!string.IsNullOrEmpty(StrManufactureTxt))
                        ResultWriter.WriteLine("Manufacturer: ," + StrManufactureTxt);
                    else
                        ResultWriter.WriteLine("Manufacturer: ," + StrManufactureTxt);

                    if (!string.IsNullOrEmpty(StrModalNoTxt))
                        ResultWriter.WriteLine("Model Number: ," + StrModalNoTxt);
                    else
                        ResultWriter.WriteLine("Model Number: ," + StrModalNoTxt);

                    if (!string.IsNullOrEmpty(StrSerialNoTxt))
                        ResultWriter.WriteLine("Serial Number: ," + StrSerialNoTxt);
                    else
                        ResultWriter.WriteLine("Serial Number: ," + StrSerialNoTxt);

                    ResultWriter.WriteLine("");

                    ResultWriter.WriteLine("Test Information");

                    if (!string.IsNullOrEmpty(StrTestLabTxt))
                        ResultWriter.WriteLine("Test Lab: ," + StrTestLabTxt);
                    else
                        ResultWriter.WriteLine("Test Lab: ," + StrTestLabTxt);

                    if (!string.IsNullOrEmpty(StrTestEngTxt))
                        ResultWriter.WriteLine("Test Engineer: ," + StrTestEngTxt);
                    else
                        ResultWriter.WriteLine("Test Engineer: ," + StrTestEngTxt);

                    if (!string.IsNullOrEmpty(StrRemarksTxt))
                        ResultWriter.WriteLine("Remarks: ," + StrRemarksTxt);
                    else
                        ResultWriter.WriteLine("Remarks: ," + StrRemarksTxt);
                    ResultWriter.WriteLine("");

                    ResultWriter.WriteLine("Controller and Instrument Information");

                    // The table is looked up by name on every call. For each non-null row, cells 1
                    // and 2 are written as a name,value pair and cell 0 is skipped; a row with
                    // fewer than three cells throws.
                    propTable = HostRef.ResultsKeeper.GetTable("PropertyListAfterTestRun");
                    if (propTable != null)
                    {
                        long NoOfRows = propTable.GetTotalRows();
                        ArrayList cellValues = new ArrayList();
                        for (int No = 0; No < NoOfRows; No++)
                        {
                            cellValues = propTable.GetTableRow(No);
                            if (cellValues != null)
                                ResultWriter.WriteLine(cellValues[1].ToString() + "," + cellValues[2].ToString());
                        }
                    }

                    IResultsTable TestResultTable = HostRef.ResultsKeeper.GetTable(m_TestResultTable);
                    IResultsTable PacketListTable = HostRef.ResultsKeeper.GetTable(m_PacketListTable);
                    int PacketListTableRows = 0, TestResultTableRows = 0;

                    // TestCaseCount adds the row count of each table that is both selected and
                    // present; for example, 5 packet rows and 3 result rows give 8.
                    if (m_SelectPacketList == true)
                    {
                        if (PacketListTable != null)
                        {
                            PacketListTableRows = (int)PacketListTable.GetTotalRows();
                            TestCaseCount = TestCaseCount + PacketListTableRows;
                        }
                    }

                    if (m_SelectTestResults == true)
                    {
                        if (TestResultTable != null)
                        {
                            TestResultTableRows = (int)TestResultTable.GetTotalRows();
                            TestCaseCount = TestCaseCount + TestResultTableRows;
                        }
                    }
                    bool ResultColumnsPresent = true;
                    // The shared result serial number is reset to 1 for each file written.
                    m_TestResultSlNo = 1;

                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("Packet Decoded Data");
                    ResultWriter.WriteLine("");
                    ResultWriter.WriteLine("");
                    // DecodedData is not one cell: each element is followed by ", ", so the
                    // elements run across the following columns.
                    ResultWriter.WriteLine("StartTime,StopTime,MessageType,DecodedData");
                    for (int i = 0; i < msgList.Count(); i++)
                    {
                        // ADC messages are skipped, and every other message is cast to QIMsg. A
                        // message of another type throws InvalidCastException, which stops the
                        // file at that row.
                        if (msgList[i].msgCategory != MsgCategory.ADC)
                        {
                            QIMsg qiMsg = (QIMsg)msgList[i];
                            string decodeData = "";
                            for (int j = 0; j < qiMsg.iMsgElements.Count; j++)
                            {
                                // The three parts of an element are joined with no separator;
                                // ByteIndex 2, bitOrderIndex 7 and ElementDes "Hdr" give "27Hdr,
                                // ".
                                decodeData += qiMsg.iMsgElements[j].ByteIndex.ToString() + qiMsg.iMsgElements[j].bitOrderIndex + qiMsg.iMsgElements[j].ElementDes + ", ";
                            }
                            ResultWriter.WriteLine(qiMsg.dStartTime.ToString() + "," + qiMsg.dStopTime.ToString() + "," + qiMsg.msgType.ToString() + "," + decodeData);
                        }
                    }
                    ResultWriter.Close();
                }
            }
            catch (Exception e)
            {
                HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateCSVfileIndividual() - ", e);
            }
        }

        /// <summary>
        /// Moves TestId.json from ModuleHelper.DirTempreport into folderLocation. File.Move throws
        /// when the source is missing or the destination already exists, and the error is then
        /// logged with the file left where it was.
        /// </summary>
        public void GenerateTestcaseobject(string folderLocation, TestCaseDetails objTest)
        {
            try
            {
                System.IO.File.Move(ModuleHelper.DirTempreport + "\\" + objTest.TestId + ".json", folderLocation + "\\" + objTest.TestId + ".json");
            }
            catch (Exception e)
            {
                HostRef.WriteToDebugLogger(DebugModeType.ERROR, "BRIVATRA_Report_Module : GenerateTestcaseobject() - ", e);
            }
        }

    }
}
