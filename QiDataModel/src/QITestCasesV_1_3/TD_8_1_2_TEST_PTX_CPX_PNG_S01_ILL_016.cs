/*
 * Runs one tester scenario in which the tester sends an ADTF_2_ODD header byte followed by two
 * random payload bytes, and then checks how that packet was handled. ExecuteTestcase builds the
 * packet, hands it to the shared tester object for the PTx_CPx_PNG section on the primary coil,
 * and runs a 500 ms start/stop window. It then waits for the message set from AddStatusMsgs and
 * stores the captured messages as a QIvalidationhelper. ValidateTest later passes the first stored
 * helper to Validate812. testCase must be assigned before either method runs, and ExecuteTestcase
 * must run before ValidateTest.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_016 : iTestCase
    {

        #region Accesors
        /// <summary>
        /// The constructor leaves this null, so the caller must set it before ExecuteTestcase or
        /// ValidateTest, since both read TestId and TestResultObject through it.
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
        /// ExecuteTestcase appends to this list and ValidateTest reads only index 0, so a second
        /// run on the same instance adds a helper that is never validated.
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
        /// <summary>
        /// Random bytes from the latest run; each ExecuteTestcase replaces the list instead of
        /// appending to it.
        /// </summary>
        private List<byte> payload = new List<byte>();
        #endregion
        #region Public Functions

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_016()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool IsExecutionCompleted = false;
            // Start_Service and Stop_Service bracket the run with the test id, and Stop_Service is
            // called even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                // For example, two random bytes here make a three-byte packet: the header byte
                // followed by these two.
                payload = ObjComm.objhelper.getrandomData(2);
                List<Byte> testPacket = new List<Byte>();
                testPacket.Add((byte)ADTF_ODD.ADTF_2_ODD);
                testPacket.AddRange(payload);
           
                // The remaining arguments are passed through unchanged.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.PTx_CPx_PNG , false, true, testPacket);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY);
                // The polling window between Start and Stop is held open for 500 ms.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY);

                // Blocks until the expected status messages arrive or the one-minute delay runs
                // out.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsExecutionCompleted;
        }
        public bool ValidateTest()
        {
            bool IsValidationCompleted = false;
            // In manual mode nothing is written, so the result object keeps whatever it already
            // held.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    IsValidationCompleted = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that Validate812 left on TestResultObject, so the
                    // stored outcome goes through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // An empty list means no messages were captured, for example because the case
                    // was not selected or ExecuteTestcase never ran.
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
                QITestResult qITestResult = new QITestResult("TD_8_1_2 : Verify Auxiliary Data Transport 2 Odd packet");
                QITestResult qITestTerminate = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double time = 0;
                // Validate812 checks the captured messages against ADT_F_2_odd and writes the
                // verdict into testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ADT_F_2_odd);
            }
            catch (Exception ex)
            {
                // Exceptions are logged with the test id and swallowed, so the caller still
                // re-applies whatever result the object holds.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BURST_MODE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return IsValidationCompleted;
        }


        /// <summary>
        /// Builds the expectation list used by waitforvalidMsgs: one ADT_F_2_odd element, with the
        /// texts shown when it has and has not been received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> mlist = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(MsgType.ADT_F_2_odd, false, 1);
            sme.strReceivedExpData = "Tester sent ADT/2o packet.";
            sme.strNotreceivedExpData = "Tester yet to send ADT/2o packet!";
            mlist.Add(sme);
            return new StatusMessage(mlist, 1);
        }
        #endregion
    }
}
