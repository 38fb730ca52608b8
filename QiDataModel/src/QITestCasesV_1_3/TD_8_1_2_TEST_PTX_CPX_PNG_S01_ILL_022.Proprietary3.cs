/*
 * Runs a PROPRIETARY_FIXEDLENGTH_3 packet check on the primary charging coil in two ordered calls.
 * ExecuteTestcase sends the type byte plus a three-byte random payload, runs the daughter card for
 * one short wait, waits for the matching status message and stores the captured messages.
 * ValidateTest then gives the first stored entry to Validate812 for the same type. When nothing
 * was stored, it sets TEST_ERROR with a setup hint.
 */
using AppFrameWork;
using System.Collections.Generic;
using TelroTra;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_022 : QITestCases.iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ValidateTest reads just the first entry; an empty list leads to TEST_ERROR.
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

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_022()
        {
            // Every later call goes through this comm configuration object, which the ObjComm
            // setter can replace.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool blnTestResult = false;

            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, 95);

            // Outside this block, only Start_Service and Stop_Service run, so an unselected test
            // captures nothing.
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.getrandomData(3);

                List<byte> byteBuffer = new List<byte>();
                // With three payload bytes after the type byte, the buffer is four bytes long.
                byteBuffer.Add((byte)TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_3);
                byteBuffer.AddRange(payload);

                ObjComm.StartTestCase_V_1_3((int)TestPhaseStep.COMM_START, CoilType.PRIMARY_CHARGING_COIL, SectionID.POWER_CONTROL, false, true, byteBuffer, false, -1, true, 0, false, false, -1);

                ObjComm.Pol_UserInteractions(TestAction.START_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // The daughter card is started before this wait and stopped after it, so the wait
                // fixes how long it runs.
                ObjComm.WaitFor(500, null, false, 0);

                ObjComm.Pol_UserInteractions(TestAction.STOP_DAUGHTERCARD, CoilType.PRIMARY_CHARGING_COIL, true, true);

                // Takes the Proprietary/3 status element and the one-minute delay. The captured
                // messages are read after this returns.
                ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                _qivalidation.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_CHARGING_COIL));

            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return blnTestResult;
        }

        public bool ValidateTest()
        {
            bool blnTestResult = false;

            // Manual mode skips validation and leaves the result object unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    blnTestResult = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Writes back the TestResult the result object already holds after the
                    // overload has run.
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

                QITestResult qITest001 = new QITestResult("TD_8_1_2 : Verify Proprietary 3 packet");

                QITestResult qITest002 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);

                double freq = 0.0;

                // Validates PROPRIETARY_FIXEDLENGTH_3 with -1 and POLARITY_CHECK against the
                // test's own result object; the qITest parameter is not used.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_3, -1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            }
            catch (System.Exception ex)
            {
                // Errors are logged with the test id and swallowed, so the caller still updates
                // the result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId + " --> " + "ValidateTest()" + ex);
            }

            return blnTestResult;
        }

        #region
        /// <summary>
        /// Builds the one-element status message for waitforvalidMsgs, with the texts for the
        /// Proprietary/3 packet being sent and not yet sent.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> StaMsgs = new List<StatusMessageElement>();
            StatusMessageElement staMsgs = new StatusMessageElement(TeldeVio.MsgType.PROPRIETARY_FIXEDLENGTH_3, false, 1, TeldeVio.MsgDecodedEnum.POLARITY_CHECK);
            staMsgs.strReceivedExpData = "Tester sent Proprietary/3 packet.";
            staMsgs.strNotreceivedExpData = "Tester yet to send Proprietary/3 packet!";
            StaMsgs.Add(staMsgs);

            StatusMessage statusMessage = new StatusMessage(StaMsgs, 1);

            return statusMessage;
        }
        #endregion
    }

}
