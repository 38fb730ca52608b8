/*
 * Runs one packet check on the primary charging coil in two calls that must come in order.
 * ExecuteTestcase sends a buffer made of the auxiliary data transport type byte and a random
 * payload, runs the daughter card briefly, waits for the status message and stores the captured
 * messages in a helper. ValidateTest then hands the first stored helper to Validate812 for the
 * same message type. If no helper was stored, it records TEST_ERROR instead.
 */
using AppFrameWork;
using System.Collections.Generic;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_009 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one entry each time it runs a selected test. ValidateTest reads
        /// only index 0, so a later run on the same object is not validated.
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

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_009()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool blnTestResult = false;

            // The service is opened before the selection check and Stop_Service runs on both
            // paths, so an unselected test still starts and stops the service.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.getrandomData(1);

                List<byte> byteBuffer = new List<byte>();
                // The type byte goes first and the payload after it; with the one byte asked for
                // above, the buffer holds two bytes.
                byteBuffer.Add((byte)TeldeVio.MsgType.AUXILLARYDATATRANSPORT_FIXEDLENGTH_1);
                byteBuffer.AddRange(payload);

                ObjComm.StartTestCase_V_1_3((int)TestPhaseStep.COMM_START, CoilType.PRIMARY_CHARGING_COIL, SectionID.POWER_CONTROL, false, true, byteBuffer, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TestAction.START_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // The daughter card is started just before this wait and stopped just after it, so
                // this call sets how long the card runs.
                ObjComm.WaitFor(500, null, false, 0);

                ObjComm.Pol_UserInteractions(TestAction.STOP_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // Takes the expected status from AddStatusMsgs and the one-minute delay from
                // QITimingParameters. The captured messages are read only after this call returns.
                ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_CHARGING_COIL));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return blnTestResult;
        }

        public bool ValidateTest()
        {
            bool blnTestResult = false;

            // In manual mode neither branch runs, so the result object is not updated and false is
            // returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blnTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Reached when nothing was captured, for example when the test was unselected
                    // or ExecuteTestcase never ran.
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

                QITestResult qITest001 = new QITestResult("TD_8_1_2 : Verify Auxiliary Data Transport 1 Odd packet");

                QITestResult qITest002 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double freq = 0.0;

                // Checks for the same message type that was sent and awaited, with -1 and
                // POLARITY_CHECK. It is given the test's own result object, not the qITest
                // parameter.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, TeldeVio.MsgType.AUXILLARYDATATRANSPORT_FIXEDLENGTH_1, -1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged with the test id and not rethrown, so ValidateTest() still
                // goes on to update the result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return blnTestResult;
        }

        #region
        /// <summary>
        /// Builds the one-element status message passed to waitforvalidMsgs, with the texts for the
        /// ADT/1o packet being received and not yet received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StaMsgs = new List<StatusMessageElement>();
            StatusMessageElement staMsgs = new StatusMessageElement(TeldeVio.MsgType.AUXILLARYDATATRANSPORT_FIXEDLENGTH_1, false, 1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            staMsgs.strReceivedExpData = "Tester sent ADT/1o packet.";
            staMsgs.strNotreceivedExpData = "Tester yet to send ADT/1o packet!";
            StaMsgs.Add(staMsgs);

            StatusMessage statusMessage = new StatusMessage(StaMsgs, 1);

            return statusMessage;
        }
        #endregion
    }

}
