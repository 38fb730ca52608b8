/*
 * Runs a negative test in which the tester sends FOD status traffic, then judges the captured
 * messages. ExecuteTestcase loads the Illegal_FOD_QF section bytes and starts the wired run with
 * the A11_Proximity coil and LPP_FOD section. It prompts the user to start and end, waits for an
 * FOD packet report, and stores the capture as a QIvalidationhelper. ValidateTest must follow,
 * because it takes that first stored helper and hands it to Validate812 with the FODStatus type,
 * the enSenFODQF.Sen_EPT code and the FODQF decoded field.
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
    [TestCaseAttribute(Id = "TD_8_1_2_TEST_PTx_CPx_PNG_S01_ILL_013", Description = "7.1.1_S11_P1_TEST_PTx_One_FO_P5_7msg_ModuleV1.2.1a_INFO_V1.2;:It is possible to trigger the Invalid FOD Response behaviours via proximity PTx systems to generate Invalid Status Mask information in the FFh packet", TestType = "Negative", Priority = "3", Path = "Illegal Status from MOT in RXIDLE")]
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_013 : iTestCase
    {

        #region Properties
        /// <summary>
        /// Needed before either method runs, since it supplies the test id and the result object.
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
        /// ValidateTest reads only index 0, so further runs appended without clearing the list are
        /// not checked.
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
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_013()
            : base()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region "Implemented legacy code"
        /// <summary>
        /// Bracketed by Start_Service and Stop_Service with the same test id, the run happens only
        /// for a selected test.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    List<Byte> lstSectionData = new List<Byte>();
                    // The Illegal_FOD_QF scenario becomes the section bytes carried by the start
                    // command.
                    lstSectionData = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_FOD_QF);
                    ObjComm.StartTestCase_V_1_3((int)TestTechnology.WPC11_Wired, CoilType.A11_Proximity, SectionID.LPP_FOD, false, true, lstSectionData);
                    ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.A11_Proximity);

                    // Fixed pause of 500 between the Start and End prompts.
                    ObjComm.WaitFor(500);

                    //UI user interactions for Place/Remove Coil on A11 Surface
                    ObjComm.Pol_UserInteractions(TestAction.End, CoilType.A11_Proximity);

                    // Waits on the tester for the FOD report described by AddStatusMsgs, using the
                    // one-minute timing delay.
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
            // In manual mode nothing is written to the result object and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    result = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Commits whatever TestResult the validation set on the result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture exists, so the test is failed with a prompt to check the setup
                    // and rerun.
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

                QITestResult FODEx = new QITestResult("TD_8_1_2 : Verify FOD packet");
                QITestResult TerStaeq = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double currPwr = 0;

                // Validate812 writes into testCase.TestResultObject after checking the capture
                // against FODStatus, the Sen_EPT code and the FODQF field.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.FODStatus, (int)PelvoTec.enSenFODQF.Sen_EPT, MsgDecodedEnum.FODQF);
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and swallowed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogAndConsole, testCase.TestId + " --> ValidateTest()" + (ex));
            }
            return valRes;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> terminateMsgSequence = new List<StatusMessageElement>();
            StatusMessageElement sMessageElement;

            // The sequence holds one FODStatus element, with texts for the sent and still-pending
            // states of the FOD packet.
            sMessageElement = new StatusMessageElement(MsgType.FODStatus, false, 1);
            sMessageElement.strReceivedExpData = "Tester sent FOD packet.";
            sMessageElement.strNotreceivedExpData = "Tester yet to send FOD packet!";
            terminateMsgSequence.Add(sMessageElement);
            return new StatusMessage(terminateMsgSequence, 1);
        }
        #endregion



    }
}
