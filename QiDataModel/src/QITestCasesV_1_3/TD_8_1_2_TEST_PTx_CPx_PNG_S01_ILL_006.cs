/*
 * Runs a negative test in which the tester sends negotiation traffic while the receiver is idle,
 * and then validates the capture. ExecuteTestcase loads the Illegal_NEGO section bytes and starts
 * the wired run on the A11_Proximity coil with the LPP_FOD section. It walks the user through
 * start and end, waits for a NEGO packet report, and saves the captured messages as a
 * QIvalidationhelper. ValidateTest then sends that first helper to Validate812 with the NEG type
 * and this scenario's code, or marks the test FAIL if nothing was saved.
 */
using System;
using System.Collections.Generic;

using TeldeVio;
using TelroTra;
using System.Windows.Forms;
using QiDataModel;
using QiDataModel.QITestCases;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    [TestCaseAttribute(Id = "TD_8_1_2_TEST_PTx_CPx_PNG_S01_ILL_006", Description = "7.1.1_S11_P1_TEST_PTx_One_FO_P5_7msg_ModuleV1.2.1a_INFO_V1.2;:To check if PTx responds within timelimits to Negotiation after the Control error packkage is sent in the FFh packet", TestType = "Negative", Priority = "3", Path = "Illegal in RXIDLE state")]
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_006 : iTestCase
    {

        #region Properties
        /// <summary>
        /// The caller supplies this before running; it provides the test id and the result object
        /// that both methods use.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }


        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// One entry is added per selected run, but validation only looks at the first.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region "Local declarations"
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region "Constructor"
        /// <summary>
        /// The communication object comes from QI_TesterCommCfg.GetTesterCommCfgObject, and the
        /// capture list starts empty.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_006()
            : base()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region "Implemented legacy code"
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Opened and closed with the same test id, on both the selected and the skipped path.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<Byte> lstSectionData = new List<Byte>();
                    // The Illegal_NEGO scenario supplies the section bytes sent when the run
                    // starts.
                    lstSectionData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_NEGO);
                    ObjComm.StartTestCase_V_1_3((int)TestTechnology.WPC11_Wired, CoilType.A11_Proximity, SectionID.LPP_FOD, false, true, lstSectionData);
                    ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.A11_Proximity);

                    ObjComm.WaitFor(500);

                    //UI user interactions for Place/Remove Coil on A11 Surface
                    ObjComm.Pol_UserInteractions(TestAction.End, CoilType.A11_Proximity);

                    // Waits on the tester for the NEGO report built by AddStatusMsgs, bounded by
                    // the one-minute timing parameter.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The helper saved here is the only input that ValidateTest passes on to
                    // Validate812.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A11_Proximity));
                }
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase skipped or captured nothing, so the test
                    // fails with a hint to check the setup.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return result;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool valRes = false;
            try
            {

                QITestResult FODEx = new QITestResult("TD_8_1_2 : Verify Negotiation packet");
                QITestResult TerStaeq = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double currPwr = 0;

                // Validate812 gets the NEG type, the code for this scenario and the MSG31Xreqc
                // decoded field, and records its outcome in testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.NEG, (int)Sen_MSG00.ILI_0X00_OR_0X79D7, MsgDecodedEnum.MSG31Xreqc);
            }
            catch (Exception ex)
            {
                // Errors are logged against the test id instead of propagating to ValidateTest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogAndConsole, testCase.TestId + " --> ValidateTest()" + (ex));
            }
            return valRes;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> terminateMsgSequence = new List<StatusMessageElement>();
            StatusMessageElement sMessageElement;

            // A single NEG element, whose texts are shown while the NEGO packet is pending and
            // once it has been sent.
            sMessageElement = new StatusMessageElement(MsgType.NEG, false, 1);
            sMessageElement.strReceivedExpData = "Tester sent NEGO packet.";
            sMessageElement.strNotreceivedExpData = "Tester yet to send NEGO packet!";
            terminateMsgSequence.Add(sMessageElement);

            return new StatusMessage(terminateMsgSequence, 1);
        }
        #endregion



    }
}
