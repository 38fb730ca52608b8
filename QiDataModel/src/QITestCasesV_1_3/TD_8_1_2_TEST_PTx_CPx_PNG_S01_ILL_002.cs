/*
 * Runs one negative test on the tester and then checks what it captured. ExecuteTestcase opens the
 * service for the test id and loads the Illegal_RP8 section bytes. It then starts the run for the
 * wired technology with the A11_Proximity coil and LPP_FOD section, takes the user through the
 * start and end prompts, waits for the tester to report an RP8 packet, and stores the captured
 * messages as one QIvalidationhelper. ValidateTest has to run after ExecuteTestcase, because it
 * reads that first stored helper and passes it to Validate812 with the received-power message type
 * and the code for this scenario.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TeldeVio;
using TelroTra;
using System.Windows.Forms;
using QiDataModel;
using QiDataModel.QITestCases;
using AppFrameWork;

namespace QiDataModel.QITestCasesV_1_3
{
    [TestCaseAttribute(Id = "TD_8_1_2_TEST_PTx_CPx_PNG_S01_ILL_002", Description = "7.1.1_S11_P1_TEST_PTx_One_FO_P5_7msg_ModuleV1.2.1a_NG:Perform timing check while driving the received power above and below the specified time of Digital Ping from the known good Power Transmitter for valid Digital Ping in the FFh packet", TestType = "Negative", Priority = "3", Path = "Illegal Perfoming timing check while driving the received power above and below the specified time of Digital Ping from the known good Power Transmitter for valid Digital Ping")]
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_002 : iTestCase
    {

        #region Properties
        /// <summary>
        /// The caller must set this before ExecuteTestcase or ValidateTest runs, because both read
        /// the test id and result object from it.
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
        /// ExecuteTestcase appends one entry for each selected run, but ValidateTest only reads
        /// index 0, so a second run added without clearing the list is never validated.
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
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_002()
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
                // If the test is not selected, nothing is captured, and a later automatic
                // ValidateTest finds the list empty and reports FAIL.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<Byte> lstSectionData = new List<Byte>();
                    // The bytes decoded for the Illegal_RP8 scenario become the section data sent
                    // with the start command.
                    lstSectionData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_RP8);
                    ObjComm.StartTestCase_V_1_3((int)TestTechnology.WPC11_Wired, CoilType.A11_Proximity, SectionID.LPP_FOD, false, true, lstSectionData);
                    ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.A11_Proximity);

                    ObjComm.WaitFor(500);

                    //UI user interactions for Place/Remove Coil on A11 Surface
                    ObjComm.Pol_UserInteractions(TestAction.End, CoilType.A11_Proximity);

                    // Waits on the tester for the sequence built by AddStatusMsgs, using the
                    // one-minute delay from the timing parameters.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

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
                    // Commits, through UpdateTestResult, whatever TestResult the validation left
                    // on the result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when ExecuteTestcase captured nothing, for example because the test
                    // was not selected.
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

                QITestResult FODEx = new QITestResult("TD_8_1_2 : Verify Received Packet packet");
                QITestResult TerStaeq = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double currPwr = 0;

                // Validate812 receives the captured messages, the result object to update, the
                // received-power message type, the scenario's code and the decoded field to check.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.RECEIVED_POWER_PKT_8BIT, (int)Sen_RecvdPackID.EPT_MING_PINGIntrvl_Enexcd, MsgDecodedEnum.MING_PINGIntrvl_EN);
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed, so the caller still
                // commits the result object afterwards.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogAndConsole, testCase.TestId + " --> ValidateTest()" + (ex));
            }
            return valRes;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> terminateMsgSequence = new List<StatusMessageElement>();
            StatusMessageElement sMessageElement;

            sMessageElement = new StatusMessageElement(MsgType.RECEIVED_POWER_PKT_8BIT, false, 1);
            sMessageElement.strReceivedExpData = "Tester sent RP8 packet.";
            sMessageElement.strNotreceivedExpData = "Tester yet to send RP8 packet!";
            terminateMsgSequence.Add(sMessageElement);
            return new StatusMessage(terminateMsgSequence, 1);
        }
        #endregion



    }
}
