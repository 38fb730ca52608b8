/*
 * Sends one PROPRIETARY_FIXEDLENGTH_1_ODD packet on the primary charging coil and checks the
 * captured traffic for it. ExecuteTestcase brackets its work with Start_Service and Stop_Service.
 * When the test is selected, it sends the type byte plus a random payload, runs the daughter card
 * for one wait, waits for the status message and snapshots the captured messages into the helper
 * list. ValidateTest must follow; it validates only the first snapshot, or records TEST_ERROR when
 * the list is empty.
 */
using AppFrameWork;
using System.Collections.Generic;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_011 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ValidateTest uses index 0 only, so extra runs on the same object add entries that are
        /// not checked.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Replaced on each selected run by a freshly requested payload.
        /// </summary>
        private List<byte> payload = new List<byte>();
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

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool blnTestResult = false;

            // Both service calls run whether or not the test is selected; only the work in between
            // depends on selection.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.getrandomData(1);

                List<byte> byteBuffer = new List<byte>();
                // The type byte comes first and the payload follows: a one-byte payload gives a
                // two-byte buffer.
                byteBuffer.Add((byte)TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_1_ODD);
                byteBuffer.AddRange(payload);

                ObjComm.StartTestCase_V_1_3((int)TestPhaseStep.COMM_START, CoilType.PRIMARY_CHARGING_COIL, SectionID.POWER_CONTROL, false, true, byteBuffer, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TestAction.START_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // Because the daughter card is started just before this wait and stopped right
                // after, the wait is how long it stays active.
                ObjComm.WaitFor(500, null, false, 0);

                ObjComm.Pol_UserInteractions(TestAction.STOP_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // Uses the status element from AddStatusMsgs and the one-minute delay from
                // QITimingParameters. The snapshot on the next step comes after this returns.
                ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_CHARGING_COIL));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return blnTestResult;
        }

        public bool ValidateTest()
        {
            bool blnTestResult = false;


            // In manual mode nothing is written to the result object and the method returns false.
            if (!ModuleHelper.IsManualMode)
            {
                // A missing snapshot, from an unselected or never-executed test, leads to the
                // TEST_ERROR branch.
                if (qIvalidationhelpers.Count > 0)
                {
                    blnTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_ERROR);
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

                QITestResult qITest001 = new QITestResult("TD_8_1_2 : Verify Proprietary 1 Odd packet");

                QITestResult qITest002 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double freq = 0.0;

                // Validates the same odd proprietary type that was sent and awaited, with -1 and
                // POLARITY_CHECK, passing the test's result object rather than qITest.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_1_ODD, -1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged with the test id and swallowed, so ValidateTest() still
                // calls UpdateTestResult.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return blnTestResult;
        }

        #region
        /// <summary>
        /// Builds the single-element status message for waitforvalidMsgs, with the texts for the
        /// Proprietary/1o packet being sent and not yet sent.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StaMsgs = new List<StatusMessageElement>();
            StatusMessageElement staMsgs = new StatusMessageElement(TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_1_ODD, false, 1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            staMsgs.strReceivedExpData = "Tester sent Proprietary/1o packet.";
            staMsgs.strNotreceivedExpData = "Tester yet to send Proprietary/1o packet!";
            StaMsgs.Add(staMsgs);

            StatusMessage statusMessage = new StatusMessage(StaMsgs, 1);

            return statusMessage;
        }
        #endregion
    }

}
