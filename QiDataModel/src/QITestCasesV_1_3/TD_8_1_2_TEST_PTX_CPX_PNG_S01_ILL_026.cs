/*
 * Runs a tester scenario built from the Illegal_CFG_BP entry: the tester is expected to send a
 * configuration packet, and the capture is then checked for it. The constructor binds the shared
 * tester configuration and an empty capture list. For a selected case, ExecuteTestcase obtains the
 * tester input bytes from EnumDecodeV_1_3 instead of random data, issues START and then TEST 500
 * ms apart, waits for the AddStatusMsgs expectation, and stores the capture. ValidateTest then
 * checks the first stored capture with Validate812, or marks the run incomplete if there is none;
 * manual mode skips both.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_026 : iTestCase
    {
        /// <summary>
        /// Shared tester connection, which also supplies EnumDecodeV_1_3 for building the input
        /// bytes.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Must be set before either entry point runs, because both read TestId and
        /// TestResultObject directly.
        /// </summary>
        public TestCaseDetails testCase
        {
            get
            {
                return this.testObj;
            }
            set
            {
                this.testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return this.m_ObjComm;
            }
            set
            {
                this.m_ObjComm = value;
            }
        }

        /// <summary>
        /// Gains one capture per selected run. Only index 0 is ever validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_026()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }

        #region Pseudocode

        public bool ExecuteTestcase()
        {
            bool retval = false;

            //+++start monitor service markers+++
            ObjComm.Start_Service(testCase.TestId.ToString());


            //---Start of TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_026---
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                //start test case
                List<byte> getinputparams = new List<byte>();
                // The tester input comes entirely from EnumDecodeV_1_3 with Illegal_CFG_BP and 5.
                // No message-type byte or random payload is added here.
                getinputparams = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_CFG_BP, 5);
                // Starts the tester with the decoded bytes before the START interaction.
                ObjComm.StartTestCase_V_1_3(2, CoilType.TPR_1A,
                     SectionID.TEST_PTX_CPX_PNG_S01, false, true, getinputparams, false, -1, true);

                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.TPR_1A, true, true);

                //wait for 500 ms before evaluating TX blocks
                ObjComm.WaitFor(500);

                //Evaluate pinging
                ObjComm.Pol_UserInteractions(TestAction.TEST, CoilType.TPR_1A, true, true);

                // Waits up to the configured one-minute delay from the current iFWmsupdateCount.
                // The capture follows whatever the outcome.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // This is the only line that fills the list ValidateTest depends on.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));

            }
            //---End of TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_026---

            //+++end monitor service markers+++
            ObjComm.Stop_Service(testCase.TestId.ToString());

            return retval;
        }

        /// <summary>
        /// In manual mode no result is written and false is returned.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    // Re-submits the TestResult set during validation.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // The list is empty, so the run is reported as incomplete with a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TestRunIncomplete);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Validate812 here gets two extra arguments, 0 and MsgDecodedEnum.CFG_MSG, whereas the
        /// wait expectation uses OK_MSG. Keep them in step with Validate812 if the expected packet
        /// changes. Exceptions are logged with the test id.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;

            try
            {
                QITestResult CFG = new QITestResult("TD_8_1_2 : Verify Configuration packet");
                QITestResult TTERM = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double _inconclusive = 0;

                //Check if CFG message received
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.NEG_CFG, 0, MsgDecodedEnum.CFG_MSG);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DebugInfo, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return retVal;

        }

        #endregion

        #region StatusMessage
        /// <summary>
        /// The wait expectation is a single NEG_CFG element decoded as OK_MSG, with received and
        /// pending texts and a count of 1.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessage = new List<StatusMessageElement>();
            statusMessage.Add(new StatusMessageElement(MsgType.NEG_CFG, false, 1, MsgDecodedEnum.OK_MSG) { strReceivedExpData = "Tester sent CFG packet.", strNotreceivedExpData = "Tester yet to send CFG packet!" });
            return new StatusMessage(statusMessage, 1);
        }
        #endregion
    }
}
