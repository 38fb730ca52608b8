/*
 * Runs one tester scenario in which the tester sends one randomly chosen reserved packet type, and
 * then validates how it was handled. ExecuteTestcase picks the type and stores it in randomPacket.
 * The packet is that type's value cast to a byte, followed by its UpdatePayload bytes, sent for
 * the PTx_CPx_PNG section on the primary coil. AddStatusMsgs and ValidateTest both read
 * randomPacket.First(), so they depend on ExecuteTestcase having filled it. The captured messages
 * go into a QIvalidationhelper, and ValidateTest passes the first one to Validate812. testCase
 * must be set first.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using QiDataModel;
using AppFrameWork;
using QiDataModel.QITestCases;
using QiDataModel.QITestCasesV_1_3;

namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_044 : iTestCase
    {
        #region Accesors
        /// <summary>
        /// The constructor leaves this null, so the caller must set it before either public method
        /// runs.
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
        /// Shared between ExecuteTestcase, AddStatusMsgs and ValidateTest. It starts empty, so
        /// First() throws InvalidOperationException if it is read before ExecuteTestcase assigns
        /// it.
        /// </summary>
        private List<MsgType> randomPacket = new List<MsgType>();
        #endregion
        #region Public Functions
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_044()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool IsExecutionCompleted = false;
            ObjComm.Start_Service(testCase.TestId.ToString());

            if (testCase.TestResultObject.m_IsSelected)
            {
                List<byte> packet = new List<byte>();
                // Requests one reserved type, and only its first element is used below.
                randomPacket = ObjComm.objhelper.getRandomReservedPacket(1);
                // The header byte is the chosen MsgType value cast to byte, and the same value
                // selects the payload.
                packet.Add((byte)randomPacket.First());
                packet.AddRange(ObjComm.objhelper.UpdatePayload((byte)randomPacket.First()));

                // The remaining arguments are passed through unchanged.
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY, SectionID.PTx_CPx_PNG, false, true, packet);
                ObjComm.Pol_UserInteractions(TestAction.Start, CoilType.PRIMARY);
                // The start and stop calls hold the tester active for 500 ms.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Stop, CoilType.PRIMARY);

                // AddStatusMsgs is called here, after randomPacket has been assigned, so its
                // First() call finds the chosen type.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // A re-run appends another helper, but validation reads only index 0.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return IsExecutionCompleted;
        }
        public bool ValidateTest()
        {
            bool IsValidationCompleted = false;
            // Manual mode leaves the result untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    IsValidationCompleted = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that Validate812 left on the result object.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // An empty list means nothing was captured, so NullValue and a rerun hint are
                    // recorded.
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
                QITestResult qITestResult = new QITestResult("TD_8_1_2 : Verify Resreved packet");
                QITestResult qITestTerminate = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double time = 0;
                // Validates against the same randomly chosen type that was sent, so the result
                // depends on the ExecuteTestcase call made on this instance.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, randomPacket.First());
            }
            catch (Exception ex)
            {
                // An exception, including one from First() on an empty list, is logged with the
                // test id and swallowed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BURST_MODE, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return IsValidationCompleted;
        }

        /// <summary>
        /// Builds one expected element for whichever reserved type was chosen, with progress texts
        /// for each state.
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
