/*
 * Runs a negative test in which the tester sends Power Control Hold-off packets, and then
 * validates the capture. ExecuteTestcase loads the Illegal_PCH section bytes and starts a wired
 * run on the A11_Proximity coil with the LPP_FOD section. It prompts start and end, waits for the
 * PCH packet report, and records the captured messages in a QIvalidationhelper. ValidateTest
 * depends on that record: it sends the first helper to Validate812 with the PowerControlHoldOff
 * type and this scenario's code, and fails the test when nothing was recorded.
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
    [TestCaseAttribute(Id = "TD_8_1_2_TEST_PTx_CPx_PNG_S01_ILL_004", Description = "7.1.1_S11_P1_TEST_PTx_One_FO_P5_7msg_ModuleV1.2.1a_INFO_V1.2;:Identify the specified Control Error Package to induce the Power Transmitter to report a small reduction in its power output in the FFh packet (Large No. of PCH Reqd)", TestType = "Negative", Priority = "3", Path = "Illegal Small reduction in PTx output power")]
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_004 : iTestCase
    {

        #region Properties
        /// <summary>
        /// Assign this before use, because ExecuteTestcase takes the test id from it and
        /// ValidateTest writes to its result object.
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
        /// Only the first entry is ever validated, so repeated runs keep the first capture unless
        /// the list is cleared.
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
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_004()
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
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            {
                // An unselected test skips the whole run, which later leads ValidateTest to the
                // FAIL branch in automatic mode.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<Byte> lstSectionData = new List<Byte>();
                    // The Illegal_PCH scenario is turned into the section bytes sent with the
                    // start command.
                    lstSectionData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_PCH);
                    ObjComm.StartTestCase_V_1_3((int)TestTechnology.WPC11_Wired, CoilType.A11_Proximity, SectionID.LPP_FOD, false, true, lstSectionData);
                    ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.A11_Proximity);

                    // Fixed pause of 500 between the Start and End user prompts.
                    ObjComm.WaitFor(500);

                    //UI user interactions for Place/Remove Coil on A11 Surface
                    ObjComm.Pol_UserInteractions(TestAction.End, CoilType.A11_Proximity);

                    // Waits for the PCH report described by AddStatusMsgs, using the one-minute
                    // delay from the timing parameters.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A11_Proximity));
                }
            }
            // Called on both the selected and the unselected path, so the service opened for this
            // test id is closed.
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
                    // Pushes the TestResult that validation left on the object back through
                    // UpdateTestResult so it is recorded.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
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

                QITestResult FODEx = new QITestResult("TD_8_1_2 : Verify Power Control Hold-off packet");
                QITestResult TerStaeq = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double currPwr = 0;

                // Validate812 checks the capture against the PowerControlHoldOff type, the
                // scenario's code and the MSG10x decoded field, and writes to
                // testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.PowerControlHoldOff, (int)Sen_MSG10x.EPT_PCE_RED, MsgDecodedEnum.MSG10x);
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id rather than rethrown, so the result
                // object keeps whatever state it had.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogAndConsole, testCase.TestId + " --> ValidateTest()" + (ex));

            }
            return valRes;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> terminateMsgSequence = new List<StatusMessageElement>();
            StatusMessageElement sMessageElement;

            // One PCH element with display texts for the sent and still-pending states makes up
            // the whole sequence.
            sMessageElement = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 1);
            sMessageElement.strReceivedExpData = "Tester sent PCH packet.";
            sMessageElement.strNotreceivedExpData = "Tester yet to send PCH packet!";
            terminateMsgSequence.Add(sMessageElement);

            return new StatusMessage(terminateMsgSequence, 1);
        }
        #endregion



    }
}
