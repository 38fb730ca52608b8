/*
 * Runs one illegal-packet check on the receive coil and grades it from the captured messages.
 * ExecuteTestcase opens the tester service, loads a packet made of a fixed first byte plus random
 * bytes, and prompts the user to place and then remove the PRU. It then waits for the ADT_2e
 * message and stores the capture in qIvalidationhelpers. ValidateTest passes the first stored
 * capture to Validate812, which writes into testCase.TestResultObject, so testCase must be set and
 * ExecuteTestcase must run first.
 */
using AppFrameWork;
using System;
using System.Collections.Generic;
using TeldeVio;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3
{
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_015 : iTestCase
    {
        #region  Properties And Variables Declarations

        /// <summary>
        /// testCase property is to encapsulate testObj object, which is responsible to hold all required data that needs to validate the 
        /// given testcase.
        /// </summary>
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

        /// <summary>
        /// ObjComm Property is to encapsulate QI_TesterCommCfg object, that is reference to the QI_TesterCommCfg object
        /// </summary>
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


        /// <summary>
        /// Qivalidationhelpers is to encapsulate the _qivalidation collection.
        /// </summary>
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

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        private List<byte> payload = new List<byte>();
        #endregion

        #region Constructor
        /// <summary>
        /// An empty list at start lets the Count check in ValidateTest tell whether any capture was
        /// stored.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_015()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion


        #region ExecuteTestcase

        /// <summary>
        /// Executes the test case.
        /// </summary>
        /// <returns>true if an exception happened during execution, else false.</returns>
        public bool ExecuteTestcase()
        {
            bool isExceptionOccured = false;
            // Start_Service and Stop_Service bracket the run with the same TestId string, even
            // when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // If the test is not selected, nothing is stored, so a later ValidateTest outside
            // manual mode reports TEST_RESULT_FW_ERR.
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.getrandomData(2);
                List<byte> bytelist = new List<byte>();
                // The fixed byte leads: if getrandomData(2) returns two bytes, bytelist holds
                // three, 0X26 and then those two.
                bytelist.Add(0X26);
                bytelist.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.RECEIVE_COIL, SectionID.ILLEGAL_PACKETS, false, true, bytelist);
                ObjComm.Pol_UserInteractions(TestAction.Place_PRU, CoilType.RECEIVE_COIL, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Remove_PRU, CoilType.RECEIVE_COIL, true);
                // Waits with the one-minute delay for the ADT_2e element built by AddStatusMsgs;
                // Getupdatedmsgs is read only after this returns.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Each selected run appends one entry, but ValidateTest reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.RECEIVE_COIL));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return isExceptionOccured;
        }
        #endregion

        #region ValidateTest

        /// <summary>
        /// Validates the captured messages and sets the test result and description.
        /// </summary>
        /// <returns>true if an exception happened during validation, else false.</returns>
        public bool ValidateTest()
        {
            bool isExceptionOccured = false;
            // In manual mode the result is left untouched and false is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    isExceptionOccured = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Validate812 was handed this same TestResultObject, so its TestResult is the
                    // value passed back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase stored no capture, so the run is marked
                    // as a framework error with a rerun hint.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TEST_RESULT_FW_ERR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return isExceptionOccured;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool isExceptionOccured = false;
            try
            {
                QITestResult tm4internal = new QITestResult("TD_8_1_2 : Verify Auxiliary Data Transport 2 Even packet");
                QITestResult terminate = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                // The MsgType here must match the one awaited in AddStatusMsgs, or the wait and
                // the check would concern different packets.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ADT_2e, -1, MsgDecodedEnum.MSG_OK);
            }
            catch (Exception ex)
            {
                // The exception is logged with the test id and not rethrown, so ValidateTest()
                // still goes on to UpdateTestResult.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.REGULAR, testCase.TestId + " --> ValidateTest()" + ex);
            }

            return isExceptionOccured;
        }


        #endregion

        #region AddStatusMsgs

        /// <summary>
        /// Adds the expected messages and their descriptions, used to log the status while capturing.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> messages = new List<StatusMessageElement>();

            // A single expected ADT_5o element is not used here; this one is ADT_2e with decode
            // status MSG_OK, and the StatusMessage below wraps this one-element list.
            StatusMessageElement s1 = new StatusMessageElement(MsgType.ADT_2e, false, 1, MsgDecodedEnum.MSG_OK);
            s1.strReceivedExpData = "Tester sent ADT/2e packet.";
            s1.strNotreceivedExpData = "Tester yet to send ADT/2e packet!";
            messages.Add(s1);
            return new StatusMessage(messages, 1);
        }
        #endregion
    }
}
