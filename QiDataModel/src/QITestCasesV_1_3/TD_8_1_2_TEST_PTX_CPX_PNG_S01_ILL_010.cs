/*
 * Runs one packet check on the primary charging coil: first ExecuteTestcase, then ValidateTest.
 * The execute step sends the PROPRIETARY_FIXEDLENGTH_1 type byte followed by a random payload,
 * runs the daughter card for a short wait, waits for the expected status message and stores a
 * snapshot of the captured messages. The validate step gives the first snapshot to Validate812 for
 * that same type. If no snapshot exists, it sets TEST_ERROR with a setup hint.
 */
using AppFrameWork;
using System.Collections.Generic;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_010 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Only the first entry is validated. The list starts empty, and an empty list is what
        /// makes ValidateTest report TEST_ERROR.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_010()
        {
            // This comm configuration object carries every later call, from Start_Service through
            // Getupdatedmsgs to Validate812.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool blnTestResult = false;

            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // An unselected test skips sending and capture but still passes through Start_Service
            // and Stop_Service.
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.getrandomData(1);

                List<byte> byteBuffer = new List<byte>();
                // The buffer is the type byte followed by the payload, two bytes when the one
                // requested payload byte comes back.
                byteBuffer.Add((byte)TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_1);
                byteBuffer.AddRange(payload);

                ObjComm.StartTestCase_V_1_3((int)TestPhaseStep.COMM_START, CoilType.PRIMARY_CHARGING_COIL, SectionID.POWER_CONTROL, false, true, byteBuffer, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TestAction.START_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // The daughter card runs only between the start call above and the stop call
                // below, for the length of this wait.
                ObjComm.WaitFor(500, null, false, 0);

                ObjComm.Pol_UserInteractions(TestAction.STOP_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // Getupdatedmsgs is called only after this returns, so it sees what was gathered
                // under the status message and the one-minute delay.
                ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Stores the captured messages, tagged with no compliance subtest and the primary
                // coil, for ValidateTest to read.
                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_CHARGING_COIL));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return blnTestResult;
        }

        public bool ValidateTest()
        {
            bool blnTestResult = false;


            // Manual mode leaves the result object untouched and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blnTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the TestResult the result object already holds once the overload
                    // has finished.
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

                QITestResult qITest001 = new QITestResult("TD_8_1_2 : Verify Proprietary 1 even packet");

                QITestResult qITest002 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double freq = 0.0;

                // Validates PROPRIETARY_FIXEDLENGTH_1 with -1 and POLARITY_CHECK, the same type
                // the buffer and the status message use, against the test's own result object.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_1, -1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            }
            catch (System.Exception ex)
            {
                // Failures are only logged, with the test id, so the caller continues normally.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return blnTestResult;
        }

        #region
        /// <summary>
        /// Wraps one status element for PROPRIETARY_FIXEDLENGTH_1 in a StatusMessage built with a
        /// count of 1, with the texts for the Proprietary/1e packet being sent and not yet sent.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StaMsgs = new List<StatusMessageElement>();
            StatusMessageElement staMsgs = new StatusMessageElement(TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_1, false, 1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            staMsgs.strReceivedExpData = "Tester sent Proprietary/1e packet.";
            staMsgs.strNotreceivedExpData = "Tester yet to send Proprietary/1e packet!";
            StaMsgs.Add(staMsgs);

            StatusMessage statusMessage = new StatusMessage(StaMsgs, 1);

            return statusMessage;
        }
        #endregion
    }

}
