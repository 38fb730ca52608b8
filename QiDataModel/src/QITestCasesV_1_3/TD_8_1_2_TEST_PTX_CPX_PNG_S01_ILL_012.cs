/*
 * Checks a specific request packet on the primary charging coil over two ordered calls.
 * ExecuteTestcase gets its whole send buffer from EnumDecodeV_1_3 for Illegal_SRQ_GP, runs it at
 * COMM_START, pulses the daughter card, waits for the status message and keeps a snapshot of the
 * captured messages. ValidateTest then hands the first snapshot to Validate812 for
 * SpecificRequest. If nothing was captured, it records TEST_ERROR.
 */
using AppFrameWork;
using System.Collections.Generic;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_012 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one snapshot per selected run, and only the first one is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get
            {
                return testObj;
            }

            set
            {
                testObj = value;
            }
        }
        public QI_TesterCommCfg ObjComm
        {
            get
            {
                return m_ObjComm;
            }

            set
            {
                m_ObjComm = value;
            }
        }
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

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_012()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool blnTestResult = false;

            // An unselected test still opens the service here and closes it at Stop_Service.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> byteBuffer = new List<byte>();
                // The empty list made above is replaced by the buffer EnumDecodeV_1_3 returns;
                // unlike the payload-based cases, no random data is used here.
                byteBuffer = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_SRQ_GP, -1);

                ObjComm.StartTestCase_V_1_3((int)TestPhaseStep.COMM_START, CoilType.PRIMARY_CHARGING_COIL, SectionID.POWER_CONTROL, false, true, byteBuffer, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TestAction.START_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // The daughter card runs from the start call above to the stop call below, so this
                // wait sets how long it is active.
                ObjComm.WaitFor(500, null, false, 0);

                ObjComm.Pol_UserInteractions(TestAction.STOP_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // Waits with the SpecificRequest status element and the one-minute delay. The
                // captured messages are read only after this returns.
                ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stores the captured messages, tagged with no compliance subtest and the primary
                // coil, as the input for ValidateTest.
                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_CHARGING_COIL));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return blnTestResult;
        }

        public bool ValidateTest()
        {
            bool blnTestResult = false;

            // Manual mode skips both branches, leaving the result object as it is.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blnTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
                    // Runs when the list is empty, for example when the test was unselected or
                    // ExecuteTestcase was never called.
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return blnTestResult;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnTestResult = false;
            try
            {

                QITestResult qITest001 = new QITestResult("TD_8_1_2 : Verify Specific Request packet");

                QITestResult qITest002 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double freq = 0.0;

                // Validates SpecificRequest with 1 and SPECIFIC_REQ_POINTER against the test's own
                // result object; the qITest parameter is not used.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, TeldeVio.MsgType.SpecificRequest, 1, TeldeVio.MsgDecodedEnum.SPECIFIC_REQ_POINTER);
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged with the test id and not rethrown, so the caller still
                // updates the result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return blnTestResult;
        }

        #region
        /// <summary>
        /// Builds the one-element status message for waitforvalidMsgs around SpecificRequest, with
        /// the texts for the SRQ packet being sent and not yet sent.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StaMsgs = new List<StatusMessageElement>();
            StatusMessageElement staMsgs = new StatusMessageElement(TeldeVio.MsgType.SpecificRequest, false, 1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            staMsgs.strReceivedExpData = "Tester sent SRQ packet.";
            staMsgs.strNotreceivedExpData = "Tester yet to send SRQ packet!";
            StaMsgs.Add(staMsgs);

            StatusMessage statusMessage = new StatusMessage(StaMsgs, 1);

            return statusMessage;
        }
        #endregion
    }
}
