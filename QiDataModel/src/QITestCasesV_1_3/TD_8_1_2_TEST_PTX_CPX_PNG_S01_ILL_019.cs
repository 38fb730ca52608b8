/*
 * Runs one check in which the bytes that EnumDecodeV_1_3 returns for Illegal_RP are handed to the
 * exchange and the captured traffic is then judged. ExecuteTestcase opens the service, passes
 * those bytes to StartTestCase_V_1_3, issues PTX_LOW_POWER and then PTX_NULL, waits for a
 * ReceivedPower message as described by AddStatusMsgs and stores the capture as a
 * QIvalidationhelper. ValidateTest then passes that capture to Validate812 with ReceivedPower,
 * SendSuccess and Invalid decoding. testCase must be set before either method runs, and validation
 * needs a prior execution.
 */
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// TD_8_1_2 Verify handling of an illegal RP packet sent by the Tester
    /// </summary>
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_019 : iTestCase
    {
        #region "Private Variables"

        /// <summary>
        /// Obtained in the constructor; every tester call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Assigned through testCase; ExecuteTestcase and ValidateTest dereference it without a
        /// check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Receives one capture per selected execution; only index 0 is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region "Constructors"

        /// <summary>
        /// An empty list makes ValidateTest report INCONCLUSIVE when no capture was stored.
        /// </summary>
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_019()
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
            // Opened ahead of the selection check, so it is also started and stopped for an
            // unselected case.
            ObjComm.Start_Service(testCase.TestId.ToString());
            // An unselected case sends nothing and leaves the capture list empty.
            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> msg = new List<byte>();
                // The whole packet comes from EnumDecodeV_1_3 for Illegal_RP; unlike the packet
                // cases built from a leading byte plus getrandomData, nothing is assembled here.
                msg = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.Illegal_RP);

                // The decoded bytes are the sixth positional argument, with coil PTC and section
                // PRU_DYNAMIC_PARAMETERS.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PTC, SectionID.PRU_DYNAMIC_PARAMETERS, false, true, msg, false, -1);
                // Low power, a WaitFor(500) pause and PTX_NULL, in this order, precede the capture
                // wait.
                ObjComm.Pol_UserInteractions(TestAction.PTX_LOW_POWER, CoilType.PTC, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.PTX_NULL, CoilType.PTC, true, true);
                // The wait keys on the AddStatusMsgs expectation, limited by 10 and the one-minute
                // delay.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Stored even if the expected packet was not seen, as the wait result is not
                // checked.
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
            // Manual mode skips validation and returns false.
            if (!ModuleHelper.IsManualMode)
            {
                // No capture exists when the case was not selected or never executed.
                if (qIvalidationhelpers.Count > 0)
                {
                    isverdictfail = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Passes the result object's TestResult, as left after validation, back
                    // through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Without a capture the outcome is INCONCLUSIVE, with a description asking for
                    // a setup check.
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
                QITestResult TempTestRes = new QITestResult("TD_8_1_2 : Verify RP packet");
                QITestResult TemptestResT = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double stoptime = 0;

                // Validation expects ReceivedPower with status (int)RxStatus.SendSuccess and
                // Invalid decoding, whereas the wait in ExecuteTestcase was described with
                // Reserved decoding.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ReceivedPower, (int)RxStatus.SendSuccess, MsgDecodedEnum.Invalid);
            }
            catch (System.Exception Ex)
            {
                // An exception is logged with the test id and swallowed; the method still returns
                // false.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG, testCase.TestId + " --> ValidateTest()" + Ex?.ToString());
            }
            return verdict;
        }
        /// <summary>
        /// Single expectation for the capture wait: ReceivedPower on the PTC coil, decoded as
        /// Reserved.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> stgmgs = new List<StatusMessageElement>();



            StatusMessageElement exp = new StatusMessageElement(MsgType.ReceivedPower, false, (int)CoilType.PTC, MsgDecodedEnum.Reserved);
            // Texts for the received and not-yet-received states of this expectation.
            exp.strReceivedExpData = "Tester sent RP packet.";
            exp.strNotreceivedExpData = "Tester yet to send RP packet!";


            stgmgs.Add(exp);


            return new StatusMessage(stgmgs, (int)CoilType.PTC);
        }
        #endregion
    }
}
