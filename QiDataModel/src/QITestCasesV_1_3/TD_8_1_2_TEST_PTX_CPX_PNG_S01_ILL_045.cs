/*
 * Runs one tester scenario in which the tester sends a randomly picked reserved packet type and
 * then validates the captured traffic. ExecuteTestcase stores the pick in randomPacket. It builds
 * the packet from that type's byte value plus its UpdatePayload bytes and sends it for the
 * PTx_CPx_PNG section on the primary coil during a 500 ms start/stop window. It then waits for the
 * message set from AddStatusMsgs. The captured messages become a QIvalidationhelper, and
 * ValidateTest checks the first helper against the same randomPacket type. testCase must be
 * assigned first, and ExecuteTestcase must run before AddStatusMsgs or ValidateTest reads
 * randomPacket.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using QiDataModel.QITestCasesV_1_3;
using System.Linq;


namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_045 : iTestCase
    {

        #region Accesors
        /// <summary>
        /// Null until the caller assigns it, and both public methods dereference it.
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
        /// Empty until ExecuteTestcase fills it, and AddStatusMsgs and ValidateTest both call
        /// First() on it, which throws on an empty list.
        /// </summary>
        private List<MsgType> randomPacket = new List<MsgType>();
        #endregion
        #region Public Functions

        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_045()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool IsExecutionCompleted = false;
            // Stop_Service at the end runs whether or not the case is selected.
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> packet = new List<byte>();
                // Only the first of the returned types is used for sending, waiting and
                // validation.
                randomPacket = ObjComm.objhelper.getRandomReservedPacket(1);
                // The MsgType value cast to byte becomes the header, and the same value chooses
                // the payload bytes.
                packet.Add((byte)randomPacket.First());
                packet.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomPacket.First()));

                // The remaining arguments are passed through unchanged.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.PTx_CPx_PNG, false, true, packet);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY);
                // The tester is active for 500 ms between start and stop.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY);

                // Runs after randomPacket is set, so AddStatusMsgs can read the chosen type, and
                // waits up to one minute for it.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The helper list keeps growing on repeat runs, but only the first entry is
                // checked.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsExecutionCompleted;
        }
        public bool ValidateTest()
        {
            bool IsValidationCompleted = false;
            // No result update happens in manual mode.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    IsValidationCompleted = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Pushes the result written by Validate812 through UpdateTestResult.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // With no captured messages, the case is marked NullValue and the rerun hint
                    // is recorded.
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
                QITestResult qITestResult = new QITestResult("TD_8_1_2 : Verify Reserved packet");
                QITestResult qITestTerminate = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double time = 0;
                // Checks the captured messages for the exact reserved type sent in
                // ExecuteTestcase.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, randomPacket.First());
            }
            catch (Exception ex)
            {
                // Exceptions are written to the debug log with the test id and go no further.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BURST_MODE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return IsValidationCompleted;
        }


        /// <summary>
        /// One expected element for the chosen reserved type, with the texts shown while waiting
        /// and once it is received.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> mlist = new List<StatusMessageElement>();
            StatusMessageElement sme = new StatusMessageElement(randomPacket.First(), false, 1);
            sme.strReceivedExpData = "Tester sent Reserved packet.";
            sme.strNotreceivedExpData = "Tester yet to send Reserved packet!";
            mlist.Add(sme);
            return new StatusMessage(mlist, 1);
        }
        #endregion
    }
}
