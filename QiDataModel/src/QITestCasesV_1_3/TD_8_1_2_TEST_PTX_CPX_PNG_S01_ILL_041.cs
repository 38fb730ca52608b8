/*
 * Runs one tester scenario in which the tester sends a Proprietary/12 packet, and then validates
 * the captured traffic. ExecuteTestcase takes the header bytes from EnumDecodeV_1_3 and appends
 * the payload from UpdatePayload. It sends the packet for the PTx_CPx_PNG section on the primary
 * coil, runs a 500 ms start/stop window, and waits for the single message from AddStatusMsgs. The
 * captured messages are stored as a QIvalidationhelper. ValidateTest hands the first helper to
 * Validate812 with PROP_12. testCase must be set first, and ExecuteTestcase must precede
 * ValidateTest.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_041 : iTestCase
    {

        #region Accesors
        /// <summary>
        /// Null until the caller assigns it, and both public entry points dereference it.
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
        /// Each selected run appends a helper, but validation uses only the first one.
        /// </summary>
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

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_041()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool IsExecutionCompleted = false;
            // The service is stopped below whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> packet = new List<byte>();
                // The header bytes come from decoding the PROP_12 entry, and the PROP_12 payload
                // bytes follow them in order.
                packet = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_12);
                packet.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.PROP_12));

                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.PTx_CPx_PNG, false, true, packet);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY);
                // The start and stop calls leave the tester active for 500 ms.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY);

                // Waits up to the one-minute delay for the PROP_12 message described by
                // AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsExecutionCompleted;
        }
        public bool ValidateTest()
        {
            bool IsValidationCompleted = false;
            // Manual mode skips all result updates.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    IsValidationCompleted = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Pushes the result left by Validate812 back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // No helper stored means nothing was captured, so the result is marked
                    // NullValue and the rerun hint is recorded.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NullValue);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return IsValidationCompleted;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool IsValidationCompleted = false;
            try
            {
                QITestResult qITestResult = new QITestResult("TD_8_1_2 : Verify Proprietary/12 packet");
                QITestResult qITestTerminate = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double time = 0;
                // Validate812 judges the captured messages against PROP_12 and writes the verdict
                // into testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.PROP_12);
            }
            catch (Exception ex)
            {
                // Errors end up only in the debug log, tagged with the test id, and are not
                // rethrown.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BURST_MODE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return IsValidationCompleted;
        }


        /// <summary>
        /// One expected PROP_12 element, carrying progress texts for the received and
        /// not-yet-received states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> mlist = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.PROP_12, false, 1);
            sme.strReceivedExpData = "Tester sent Proprietary/12 packet.";
            sme.strNotreceivedExpData = "Tester yet to send Proprietary/12 packet!";
            mlist.Add(sme);
            return new StatusMessage(mlist, 1);
        }
        #endregion
    }
}
