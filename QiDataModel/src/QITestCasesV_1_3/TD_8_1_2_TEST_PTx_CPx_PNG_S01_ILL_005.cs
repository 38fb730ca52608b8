/*
 * Runs a negative test in which the tester sends General Request traffic where a host response is
 * expected, then checks the capture. ExecuteTestcase loads the Illegal_GRQ_CAP section bytes and
 * starts the wired run with the A11_Proximity coil and LPP_FOD section. It prompts the user, waits
 * until a GRQ packet is reported, and keeps the captured messages as a QIvalidationhelper.
 * ValidateTest reads that first helper and calls Validate812 with the GeneralRequest type and this
 * scenario's code, so it only gives a result after ExecuteTestcase has run.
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
    [TestCaseAttribute(Id = "TD_8_1_2_TEST_PTx_CPx_PNG_S01_ILL_005", Description = "7.1.1_S11_P1_TEST_PTx_One_FO_P5_7msg_ModuleV1.2.1a_INFO_V1.2.Verify no errors in Territory Host messages in the FFh packet", TestType = "Negative", Priority = "3", Path = "Illegal GRQ msgs instead of Host Response")]
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_005 : iTestCase
    {

        #region Properties
        /// <summary>
        /// Must be set before either public method runs, because each one dereferences it for the
        /// id or the result object.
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
        /// ExecuteTestcase appends to this list and ValidateTest reads only index 0.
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
        /// Starts with an empty list, so validating before any selected run fails with the setup
        /// hint.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_005()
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
                // Without selection no messages are captured and the list stays empty.
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<Byte> lstSectionData = new List<Byte>();
                    // Illegal_GRQ_CAP is decoded into the section bytes for the start command.
                    lstSectionData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_GRQ_CAP);
                    ObjComm.StartTestCase_V_1_3((int)TestTechnology.WPC11_Wired, CoilType.A11_Proximity, SectionID.LPP_FOD, false, true, lstSectionData);
                    ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.A11_Proximity);

                    ObjComm.WaitFor(500);

                    //UI user interactions for Place/Remove Coil on A11 Surface
                    ObjComm.Pol_UserInteractions(TestAction.End, CoilType.A11_Proximity);

                    // Waits for the GRQ report from AddStatusMsgs, with the one-minute delay from
                    // the timing parameters.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // The capture is tagged with ComplianceSubtestEnum.NONE and the same coil used
                    // to start the run.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.A11_Proximity));
                }
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // Manual mode bypasses validation entirely and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Commits the TestResult that Validate812 set on the result object.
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

                QITestResult FODEx = new QITestResult("TD_8_1_2 : Verify General Request packet");
                QITestResult TerStaeq = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double currPwr = 0;

                // Validate812 receives the GeneralRequest type, the scenario's code and the
                // MSG31Xreqc decoded field, and writes into testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.GeneralRequest, (int)Sen_MSG31Xreqc.ILI_31Xreqc, MsgDecodedEnum.MSG31Xreqc);
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and not rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogAndConsole, testCase.TestId + " --> ValidateTest()" + (ex));

            }
            return valRes;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> terminateMsgSequence = new List<StatusMessageElement>();
            StatusMessageElement sMessageElement;

            // The single element watches for GeneralRequest, and its texts report whether the GRQ
            // packet has arrived yet.
            sMessageElement = new StatusMessageElement(MsgType.GeneralRequest, false, 1);
            sMessageElement.strReceivedExpData = "Tester sent GRQ packet.";
            sMessageElement.strNotreceivedExpData = "Tester yet to send GRQ packet!";
            terminateMsgSequence.Add(sMessageElement);

            return new StatusMessage(terminateMsgSequence, 1);
        }
        #endregion



    }
}
