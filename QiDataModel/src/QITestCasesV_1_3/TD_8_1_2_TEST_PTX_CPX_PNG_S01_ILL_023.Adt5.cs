/*
 * Runs one tester scenario in which the tester sends an ADT/5 packet carrying five random bytes,
 * then checks the captured traffic for it. The constructor takes the shared tester configuration
 * and an empty capture list. When the case is selected, ExecuteTestcase starts the tester with the
 * packet bytes, issues START and then TEST 500 ms apart, waits on the expectation from
 * AddStatusMsgs, and stores one captured message set. ValidateTest depends on that stored set:
 * outside manual mode it checks the first one with Validate812, or records an incomplete run if
 * the list is empty.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;


namespace QiDataModel.QITestCasesV_1_3
{
    partial class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023 : iTestCase
    {
        /// <summary>
        /// Shared tester connection used by every step. Replacing it through ObjComm affects later
        /// runs and validation alike.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Must be assigned before either entry point runs, since both dereference TestId and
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
        /// Grows by one entry for each selected execution. Only the first entry is ever validated,
        /// so rerunning the same instance does not change the verdict.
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

        /// <summary>
        /// Replaced on every selected run with five fresh random bytes.
        /// </summary>
        private List<byte> payload = new List<byte>();

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023()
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


            //---Start of TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023---
            if (testCase.TestResultObject.m_IsSelected == true)
            {
                //start test case
                payload = ObjComm.objhelper.getrandomData(5);
                // Message-type byte first, then the payload. With five random bytes this gives a
                // six-byte list headed by NEG_ADT5.
                List<byte> getinputparams = new List<byte>();
                getinputparams.Add((byte)MsgType.NEG_ADT5);
                getinputparams.AddRange(payload);

                // Configures the tester with the ADT/5 bytes. This must come before the START
                // interaction that follows.
                ObjComm.StartTestCase_V_1_3(1, CoilType.TPR_1A,
                    SectionID.TEST_PTX_CPX_PNG_S01, true, true, getinputparams, false, -1, true);

                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.TPR_1A, true, true);

                //wait for 500 ms before evaluating TX blocks
                ObjComm.WaitFor(500);

                //Evaluate pinging
                ObjComm.Pol_UserInteractions(TestAction.TEST, CoilType.TPR_1A, true, true);

                // Waits on AddStatusMsgs' expectation, starting from the tester's current
                // iFWmsupdateCount. The capture below is taken after this call returns.
                ObjComm.waitforvalidMsgs(10, 1, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // A missing entry here is what ValidateTest later reports as TestRunIncomplete.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_1A));

            }
            //---End of TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023---

            //+++end monitor service markers+++
            ObjComm.Stop_Service(testCase.TestId.ToString());


            return retval;
        }

        /// <summary>
        /// Skipped entirely in manual mode, returning false with the result object untouched.
        /// </summary>
        public bool ValidateTest()
        {
            bool retVal = false;
            if (ModuleHelper.IsManualMode == false)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    retVal = ValidateTest(testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    // Pushes the TestResult set during validation back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture exists, either because ExecuteTestcase was not called or because
                    // the case was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TestRunIncomplete);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Checks the capture for an ADT/5 packet through Validate812 against the case's own
        /// TestResultObject. Exceptions are written to the debug log with the test id, so a failure
        /// here does not stop the caller.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool retVal = false;

            try
            {
                QITestResult ADT5 = new QITestResult(TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023_Steps_RES[0]);
                QITestResult TTERM = new QITestResult(TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023_Steps_RES[1], 1);

                double _inconclusive = 0;

                //Check if ADT5 message received
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.NEG_ADT5);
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
        /// The single expected element is NEG_ADT5 decoded as OK_MSG. Its two texts describe the
        /// received and the still-awaited state, and the StatusMessage count of 1 equals the
        /// element count.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessage = new List<StatusMessageElement>();
            statusMessage.Add(new StatusMessageElement(MsgType.NEG_ADT5, false, 1, MsgDecodedEnum.OK_MSG) { strReceivedExpData = "Tester sent ADT/5 packet.", strNotreceivedExpData = "Tester yet to send ADT/5 packet!" });
            return new StatusMessage(statusMessage, 1);
        }
        #endregion
    }
}
