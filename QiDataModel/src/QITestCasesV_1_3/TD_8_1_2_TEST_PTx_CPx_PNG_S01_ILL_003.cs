/*
 * Drives a negative test in which the tester sends Charge Status traffic, then judges the capture.
 * ExecuteTestcase loads the Illegal_CHS section bytes and starts the wired run on the
 * A11_Proximity coil with the LPP_FOD section. It then prompts the user to start and end, waits
 * for the tester to report a CHS packet, and saves the captured messages as a QIvalidationhelper.
 * ValidateTest later takes the first saved helper and passes it to Validate812 with the
 * CHARGE_STATUS message type and this scenario's expected code, so the two methods must be called
 * in that order.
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
    [TestCaseAttribute(Id = "TD_8_1_2_TEST_PTx_CPx_PNG_S01_ILL_003", Description = "7.1.1_S11_P1_TEST_PTx_One_FO_P5_7msg_ModuleV1.2.1a_INFO_V1.2.Violate the timing specifications for Charge Status Messages 810 in the FFh packet", TestType = "Negative", Priority = "3", Path = "Illegal Timing Specification for Charge Status")]
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_003 : iTestCase
    {

        #region Properties
        /// <summary>
        /// Both public methods read the test id and result object from this, so it has to be
        /// assigned first.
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
        /// Obtains the shared communication object and starts with an empty capture list, so
        /// ValidateTest sees a Count of 0 until a selected run completes.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_003()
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
            // The same test id opens and closes the service, and the close is reached whether or
            // not the test is selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<Byte> lstSectionData = new List<Byte>();
                    // The decoded Illegal_CHS bytes are what the start command carries to the
                    // tester.
                    lstSectionData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CHS);
                    ObjComm.StartTestCase_V_1_3((int)TestTechnology.WPC11_Wired, CoilType.A11_Proximity, SectionID.LPP_FOD, false, true, lstSectionData);
                    ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.A11_Proximity);

                    ObjComm.WaitFor(500);

                    //UI user interactions for Place/Remove Coil on A11 Surface
                    ObjComm.Pol_UserInteractions(TestAction.End, CoilType.A11_Proximity);

                    // Blocks on the tester for the one-element sequence from AddStatusMsgs,
                    // bounded by the one-minute timing parameter.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // Stores the messages gathered so far, which is exactly what ValidateTest
                    // reads back from index 0.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A11_Proximity));
                }
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode no result is written here and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means no run was captured, so the test fails with a hint to
                    // check the setup.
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

                QITestResult FODEx = new QITestResult("TD_8_1_2 : Verify Charge Status packet");
                QITestResult TerStaeq = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double currPwr = 0;

                // Validate812 updates testCase.TestResultObject, given the CHARGE_STATUS type, the
                // scenario's code and the MSG82x decoded field.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.CHARGE_STATUS, (int)Sen_MSG82x.EPT_0X5DOr0x5E_EXPIRY, MsgDecodedEnum.MSG82x);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogAndConsole, testCase.TestId + " --> ValidateTest()" + (ex));
            }
            return valRes;
        }

        /// <summary>
        /// Builds the sequence waited on in ExecuteTestcase: a single CHS element whose texts
        /// describe the received and not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> terminateMsgSequence = new List<StatusMessageElement>();
            StatusMessageElement sMessageElement;

            sMessageElement = new StatusMessageElement(MsgType.CHARGE_STATUS, false, 1);
            sMessageElement.strReceivedExpData = "Tester sent CHS packet.";
            sMessageElement.strNotreceivedExpData = "Tester yet to send CHS packet!";
            terminateMsgSequence.Add(sMessageElement);
            return new StatusMessage(terminateMsgSequence, 1);
        }
        #endregion



    }
}
