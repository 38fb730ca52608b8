/*
 * Runs one tester scenario in which the tester sends a Proprietary/16 packet, and then checks the
 * result. ExecuteTestcase decodes the PROP_16 header bytes with EnumDecodeV_1_3, appends the
 * UpdatePayload bytes, sends the packet for the PTx_CPx_PNG section on the primary coil and runs a
 * 500 ms start/stop window. It waits for the message listed by AddStatusMsgs and saves the
 * captured messages as a QIvalidationhelper. ValidateTest passes the first saved helper and
 * PROP_16 to Validate812. testCase must be assigned first, and ExecuteTestcase must run before
 * ValidateTest.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_042 : iTestCase
    {

        #region Accesors
        /// <summary>
        /// Must be set by the caller, because the constructor leaves it null and every run reads
        /// TestId and TestResultObject from it.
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
        /// Appended to per selected run, while only element 0 is validated.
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

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_042()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool IsExecutionCompleted = false;
            // Paired with Stop_Service at the end, which runs even for unselected cases.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> packet = new List<byte>();
                // PROP_16 supplies both the header bytes and the appended payload.
                packet = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.PROP_16);
                packet.AddRange(ObjComm.objhelper.UpdatePayload((int)MsgType.PROP_16));

                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.PTx_CPx_PNG, false, true, packet);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY);
                // The tester stays active for 500 ms between the start and stop interactions.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY);

                // Waits up to one minute for the PROP_16 message listed in AddStatusMsgs.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsExecutionCompleted;
        }
        public bool ValidateTest()
        {
            bool IsValidationCompleted = false;
            // Result fields are left untouched in manual mode.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    IsValidationCompleted = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that Validate812 stored on the result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // An empty helper list means no capture took place, so NullValue is recorded
                    // with a rerun hint.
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
                QITestResult qITestResult = new QITestResult("TD_8_1_2 : Verify Proprietary/16 packet");
                QITestResult qITestTerminate = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double time = 0;
                // The captured messages are checked for PROP_16, and the verdict lands in
                // testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.PROP_16);
            }
            catch (Exception ex)
            {
                // Any exception is logged with the test id and not propagated.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BURST_MODE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return IsValidationCompleted;
        }


        /// <summary>
        /// Expects a single PROP_16 element, with received and not-received progress texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> mlist = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.PROP_16, false, 1);
            sme.strReceivedExpData = "Tester sent Proprietary/16 packet.";
            sme.strNotreceivedExpData = "Tester yet to send Proprietary/16 packet!";
            mlist.Add(sme);
            return new StatusMessage(mlist, 1);
        }
        #endregion
    }
}
