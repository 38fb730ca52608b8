/*
 * Runs one check in which a three-byte packet, built from a fixed leading byte and two bytes from
 * getrandomData, is handed to the exchange, and the captured traffic is then validated.
 * ExecuteTestcase opens the service, passes the packet to StartTestCase_V_1_3, issues
 * PTX_LOW_POWER and then PTX_NULL, waits for the message that AddStatusMsgs describes and keeps
 * what arrived as a QIvalidationhelper. ValidateTest depends on that stored capture and gives it
 * to Validate812 with the expected type PROP_USE_TWO_ODD. Both methods dereference testCase, so it
 * must be assigned first.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_1_2 Verify handling of a Proprietary/2o packet sent by the Tester
    /// </summary>
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_018 : iTestCase
    {
        #region "Private Variables"

        /// <summary>
        /// Fetched once in the constructor and used for every tester call; replaceable through
        /// ObjComm.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Null until set through testCase; both execution and validation use it without a null
        /// check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One capture is appended per selected execution, and validation reads only the first.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Bytes placed after the leading byte; rewritten each time a selected case executes.
        /// </summary>
        private List<byte> payload = new List<byte>();
        #endregion

        #region "Constructors"

        /// <summary>
        /// Starting with an empty list is what makes ValidateTest fall into its INCONCLUSIVE branch
        /// when no run captured anything.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_018()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region "Public Properties"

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

        #region iTestCase implementation member 

        /// <summary>
        /// Execute the test case TD 8.1.2
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool bStopped = false;
            // Runs before the selection test, so even an unselected case opens and then closes the
            // service.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // When not selected, nothing is sent or captured and the list stays empty.
            if (testCase.TestResultObject.m_IsSelected)
            {
                payload = ObjComm.objhelper.getrandomData(2);
                List<byte> msg = new List<byte>();
                // Packet is this leading byte plus getrandomData(2), e.g. [0x29, b1, b2], three
                // bytes long.
                msg.Add((byte)0x29);
                msg.AddRange(payload);
                // The packet travels as the sixth positional argument, with coil PTC and section
                // PRU_DYNAMIC_PARAMETERS.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTC, SectionID.PRU_DYNAMIC_PARAMETERS, false, true, msg, false, -1);
                // Order matters here: low power first, a WaitFor(500) pause, then PTX_NULL, and
                // only then the capture wait.
                ObjComm.Pol_UserInteractions(TestAction.PTX_LOW_POWER, CoilType.PTC, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PTX_NULL, CoilType.PTC, true, true);
                // Waits against the AddStatusMsgs expectation, with 10 and the one-minute delay as
                // the remaining limits.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Appended whether or not the wait saw the expected packet, since its result is
                // ignored; Validate812 decides the verdict.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PTC));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return bStopped;
        }

        /// <summary>
        /// Validating TD 8.1.2
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool isverdictfail = false;
            // Manual mode leaves the result untouched and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                // An empty list means no capture exists, for example because the case was not
                // selected.
                if (qIvalidationhelpers.Count > 0)
                {
                    isverdictfail = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Feeds the result object's current TestResult, as left by the validation
                    // call, back through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // No capture: the result becomes INCONCLUSIVE and the description asks the
                    // user to verify the setup and rerun.
                    testCase.TestResultObject.UpdateTestResult(TestResult.INCONCLUSIVE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }
            return isverdictfail;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool verdict = false;

            try
            {
                QITestResult TempTestRes = new QITestResult("TD_8_1_2 : Verify Proprietary 2 Odd packet");
                QITestResult TemptestResT = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double stoptime = 0;

                // The capture, the shared result object, PROP_USE_TWO_ODD, -1 and Reserved
                // decoding go to Validate812, which carries the actual check.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.PROP_USE_TWO_ODD, -1, MsgDecodedEnum.Reserved);
            }
            catch (System.Exception Ex)
            {
                // Exceptions are written to the debug log with the test id and not rethrown, so
                // false is still returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " --> ValidateTest()" + Ex?.ToString());
            }
            return verdict;
        }
        /// <summary>
        /// Builds the single expectation for the wait: PROP_USE_TWO_ODD on the PTC coil, decoded as
        /// Reserved.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stgmgs = new List<StatusMessageElement>();



            StatusMessageElement exp = new StatusMessageElement(MsgType.PROP_USE_TWO_ODD, false, (int)CoilType.PTC, MsgDecodedEnum.Reserved);
            // Wording for the received and not-yet-received states of this expectation.
            exp.strReceivedExpData = "Tester sent Proprietary/2o packet.";
            exp.strNotreceivedExpData = "Tester yet to send Proprietary/2o packet!";


            stgmgs.Add(exp);


            return new StatusMessage(stgmgs, (int)CoilType.PTC);
        }
        #endregion
    }
}
