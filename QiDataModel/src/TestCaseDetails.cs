/*
 * Describes one compliance test case: its fixed identity (enum, display name, group, id, beta
 * flag, mode), its selection and run state, and a QITestResult that collects its outcome. Both
 * constructors go through Initialize, which also creates the result object and the channel-to-file
 * dictionary, so neither is null after construction. Reset empties the collected results in place
 * and keeps identity and flags. TransferTestResultsToFile saves the selected cases to a file with
 * DataContractSerializer and ReadTestResultsFromFile loads a list back; both log and swallow any
 * exception.
 */
using AppFrameWork;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace QiDataModel
{
    /// <summary>
    /// With [Serializable] and no data contract attributes, DataContractSerializer writes the
    /// fields, private ones included, so DesignerSerializationVisibility on the properties does not
    /// change what goes into the file.
    /// </summary>
    [Serializable]
    public class TestCaseDetails
    {
        /// <summary>
        /// Test ids of the specification, as the test cases print them in result names.
        /// </summary>
        public static class TestIdValues
        {
            /// <summary>
            /// The value equals the name, so the id prints exactly as it is written in code.
            /// </summary>
            public const string TD_8_4_3 = "TD_8_4_3";
        }

        /// <summary>
        /// Initialize, which both constructors call, always overwrites this default; the
        /// initializer only sets the value before the constructor body runs.
        /// </summary>
        public QIAppMode MoiEnumValue = QIAppMode.MOBILE_CHARGING;
        public TestCaseDetails(ComplianceTestEnum compliamceEnum, string displayName, TestGroup testGroup, string testId, bool isBetaVersion = false, QIAppMode qIAppMode = QIAppMode.MOBILE_CHARGING)
        {
            Initialize(compliamceEnum, displayName, testGroup, testId, isBetaVersion, qIAppMode);
        }

        /// <summary>
        /// Fills the case with fixed values: OTHERS, display name "sample", group NONE, id "1", not
        /// beta, and the default mobile charging mode.
        /// </summary>
        public TestCaseDetails()
        {
            Initialize(ComplianceTestEnum.OTHERS, "sample", TestGroup.NONE, "1", false);
        }


        /// <summary>
        /// Public and callable again later: each call replaces the result object and the dictionary
        /// with new empty ones, so references to the old ones that were taken earlier no longer
        /// reach this case.
        /// </summary>
        public void Initialize(ComplianceTestEnum compliamceEnum, string displayName, TestGroup testGroup, string testId, bool isBetaVersion = false, QIAppMode qIAppMode = QIAppMode.MOBILE_CHARGING)
        {
            MoiEnumValue = qIAppMode;
            m_TestCaseEnum = compliamceEnum;
            m_DisplayName = displayName;
            m_TestGroup = testGroup;
            m_TestId = testId;
            m_IsBetaVersion = isBetaVersion;
            // The result is built before TestName is set from displayName, so at this point the
            // result's name matches DisplayName.
            m_TestResults = new QITestResult(TestValidationPriority.TYPE1_DEFAULT);
            m_TestResults.TestName = displayName;
            m_LsadcFileInfo = new Dictionary<MeasurementChannels, string>();
        }

        private ComplianceTestEnum m_TestCaseEnum;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ComplianceTestEnum TestCaseEnum { get { return m_TestCaseEnum; } }

        private string m_DisplayName;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string DisplayName { get { return m_DisplayName; } }

        private TestGroup m_TestGroup;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TestGroup TestGroup { get { return m_TestGroup; } }

        private string m_TestId;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string TestId { get { return m_TestId; } }

        private bool m_IsBetaVersion;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsBetaVersion { get { return m_IsBetaVersion; } }

        private bool m_IsSelected;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsSelected
        {
            get { return m_IsSelected; }
            set { m_IsSelected = value; }
        }

        private bool m_IsSupported = false;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsSupported
        {
            get { return m_IsSupported; }
            set { m_IsSupported = value; }
        }

        private QITestResult m_TestResults;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public QITestResult TestResultObject
        {
            get { return m_TestResults; }
        }

        /// <summary>
        /// Starts null and is replaced in Initialize; keys are measurement channels and values are
        /// strings.
        /// </summary>
        private Dictionary<MeasurementChannels, string> m_LsadcFileInfo = null;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Dictionary<MeasurementChannels, string> LsadcFileInfo
        {
            get { return m_LsadcFileInfo; }
        }

        private string m_FilenameCCLine = "";
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string FilenameCCLine
        {
            get { return m_FilenameCCLine; }
            set { m_FilenameCCLine = value; }
        }

        private bool m_IsExecuted = false;
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsExecuted
        {
            get { return m_IsExecuted; }
            set { m_IsExecuted = value; }
        }

        private TestRunningStatus testStat = TestRunningStatus.NOT_STARTED;
        public TestRunningStatus TestExecutionStatus
        {
            get { return testStat; }
            set { testStat = value; }
        }

        private string m_GRLplotTraceLoc = "";
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string BRIVATRAPlotTraceLoc
        {
            get { return m_GRLplotTraceLoc; }
            set { m_GRLplotTraceLoc = value; }
        }

        /// <summary>
        /// Clears results in place on the same result object, unlike Initialize: each entry of
        /// TestList keeps its place but loses its inner TestList, SecTestList is emptied, both
        /// results go back to NOT_TESTED and TestDesc becomes empty. Selection, IsExecuted and
        /// TestExecutionStatus stay unchanged.
        /// </summary>
        public void Reset()
        {
            m_TestResults.TestResult = TestResult.NOT_TESTED;
            m_TestResults.SecTestResult = TestResult.NOT_TESTED;
            for (int i = 0; i < m_TestResults.TestList.Count; i++)
            {
                m_TestResults.TestList[i].TestList.Clear();
            }
            m_TestResults.SecTestList.Clear();
            m_TestResults.TestResult = TestResult.NOT_TESTED;
            m_TestResults.TestDesc = "";
        }
        /// <summary>
        /// This method writes the selected test case details to a serialized file.
        /// </summary>
        /// <param name="testResults">Test results details.</param>
        /// <param name="testResultsFileName">complete path to which file is to be written.</param>
        public static void TransferTestResultsToFile(List<TestCaseDetails> testResults, string testResultsFileName)
        {
            try
            {
                List<TestCaseDetails> testResultsList = new List<TestCaseDetails>();
                DataContractSerializer serializer = new DataContractSerializer(typeof(List<TestCaseDetails>));
                // FileMode.Create truncates an existing file, so a failure while writing can leave
                // it empty or partial, and the exception is only logged.
                using (FileStream fstream = File.Open(testResultsFileName, FileMode.Create))
                {
                    foreach (TestCaseDetails details in testResults)
                    {
                        // Only cases with IsSelected set are written; if none are selected, an
                        // empty list is still written.
                        if (details.IsSelected)
                        {
                            testResultsList.Add(details);
                        }
                    }
                    serializer.WriteObject(fstream, testResultsList);
                }
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Production, "TestCaseDetails : TransferTestResultsToFile():  " + ex.ToString());
            }
        }
        /// <summary>
        /// Gets the each test cases details from serialized file.
        /// </summary>
        /// <param name="fileName">complete path of the file to read.</param>
        /// <returns>The test case details read, or an empty list on failure.</returns>
        public static List<TestCaseDetails> ReadTestResultsFromFile(string fileName)
        {
            // Created first, so a missing file, a FileMode.Open failure or a parse error each
            // return an empty list instead of null.
            List<TestCaseDetails> testResults = new List<TestCaseDetails>();
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(List<TestCaseDetails>));
                object obj;
                using (FileStream fstream = File.Open(fileName, FileMode.Open))
                {
                    obj = serializer.ReadObject(fstream);
                }
                // Cast only when something was read; a type mismatch throws and is caught below,
                // which again gives the empty list.
                if (obj != null)
                    testResults = (List<TestCaseDetails>)obj;
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Production, "TestCaseDetails : ReadTestResultsFromFile():  " + ex.ToString());
            }
            return testResults;
        }
    }
}
