/*
 * Builds a Proprietary/20 packet, has the tester send it on the primary coil in the PTx_CPx_PNG
 * section, then stores a snapshot of the updated messages for later checking. ExecuteTestcase must
 * run before ValidateTest, because validation reads only what execution added to
 * qIvalidationhelpers. ValidateTest hands the first snapshot to Validate812 for PROP_20, which
 * writes into the test case's result object. If nothing was captured, it records a null result
 * with a rerun hint. The tester service is started and stopped around every execution, whether or
 * not the step is selected.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Sends a Proprietary/20 packet during power negotiation.
    /// </summary>
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_043 : iTestCase
    {

        #region Accesors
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
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Private Fields

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Public Functions

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_043()
        {
            // The capture list starts empty, so calling ValidateTest before any execution takes
            // the null-result branch.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            // Always returned as false.
            bool IsExecutionCompleted = false;
            // Start_Service and Stop_Service are keyed on the same test id string and are paired
            // whether or not the step is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            // When the step is not selected, nothing is added to qIvalidationhelpers, so a later
            // automatic validation records a null result.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> packet = new List<byte>();
                // Enum-decoded header first, then the payload for PROP_20. Both calls must use the
                // same type.
                packet = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_20);
                packet.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.PROP_20));

                // The packet must be fully built here, since it is handed over before the Start
                // action opens the send window.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.PTx_CPx_PNG, false, true, packet);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY);
                // The tester sends only inside this 500 ms window.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY);

                // Waits for confirmation, with a one-minute ceiling, before reading the messages.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The snapshot is taken once the wait returns, whether it ended on the
                // confirmation or on the one-minute limit.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsExecutionCompleted;
        }
        public bool ValidateTest()
        {
            bool IsValidationCompleted = false;
            // In manual mode neither branch runs, so no result or description is written here.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates the first captured set only.
                    IsValidationCompleted = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that Validate812 already stored on this same result
                    // object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // Reached when execution was skipped or never ran, so there is no captured set
                    // to check.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NullValue);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return IsValidationCompleted;
        }
        /// <summary>
        /// qITest and the local results go unused. Validate812 updates the test case result, and
        /// errors are only logged.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool IsValidationCompleted = false;
            try
            {
                QITestResult qITestResult = new QITestResult("TD_8_1_2 : Verify Proprietary/20 packet");
                QITestResult qITestTerminate = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double time = 0;
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.PROP_20);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BURST_MODE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            // Nothing in the try block sets this, so the overload returns false on both the normal
            // and the exception path.
            return IsValidationCompleted;
        }


        /// <summary>
        /// Builds a one-element status list for PROP_20, which waitforvalidMsgs watches for while
        /// it waits.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> mlist = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.PROP_20, false,1);
            sme.strReceivedExpData = "Tester sent Proprietary/20 packet.";
            sme.strNotreceivedExpData = "Tester yet to Proprietary/20 send packet!";
            mlist.Add(sme);
            return new StatusMessage(mlist, 1);
        }
        #endregion
    }
}
