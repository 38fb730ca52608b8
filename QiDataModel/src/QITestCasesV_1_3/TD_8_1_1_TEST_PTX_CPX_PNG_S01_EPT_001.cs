/*==========================
File Name   : TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_001.cs
Description : Contains the implementation for executing and validation 

==========================*/
#region NameSpaces
using System;
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using QiDataModel.QITestCases;
#endregion


namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Runs the EPT_NULL variant of the TD_8_1_1 extended-ping check against the A11 transmitter
    /// coil and judges the packet the tester sent. ExecuteTestcase starts the tester service,
    /// injects the EPT_NULL packet bytes, performs the user interactions and waits for the status
    /// messages that AddStatusMsgs describes. It then stores the captured messages in a
    /// QIvalidationhelper. ValidateTest later reads that stored helper and passes it, with the
    /// test's result object, to the shared Validate812 check. ExecuteTestcase must therefore run
    /// before ValidateTest, and both share the tester object and the helper list.
    /// </summary>
    class TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_001 : iTestCase
    {
        #region Private and Public Properties        
        /// <summary>
        /// Filled by the constructor from GetTesterCommCfgObject, and every tester call in this
        /// class goes through it; replacing it through ObjComm changes which tester the test
        /// drives.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private TestCaseDetails testObj = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Written only by ExecuteTestcase and read by ValidateTest, which validates only entry 0,
        /// so a second execution's capture is appended but never checked.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        #endregion

        #region Constructor
        public TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region IsTestCase Members

        /// <summary>
        /// Testcase method to execute the Testcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            bool blnRetFlag = false;

            // The service starts before the selection check, so the Stop_Service call at the end
            // is reached on both the selected and the unselected path.
            this.ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);

            // When the test is not selected, no tester action runs and the helper list stays
            // empty, so an automatic-mode ValidateTest reports DUT_NOT_RESPONDING.
            if (this.testCase.TestResultObject.m_IsSelected == true)
            {
                List<byte> bPacket = new List<byte>();

                // The EPT_NULL bytes built here are handed to StartTestCase_V_1_3 together with
                // the flag set to true that accompanies them.
                bPacket = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NULL);

                ObjComm.StartTestCase_V_1_3((int)SourceCapabilityEnumerations.CapabilityTypes.Pwr_200mw_5w,
                 CoilType.TX_A11, SectionID.PTx_CPx_PNG_S01_ExtendedPingPhase, false, true, bPacket);

                // The steps run in a fixed order: the power-transfer action, then a 500 ms pause,
                // then the maximum-loading action, all on the A11 coil.
                ObjComm.Pol_UserInteractions(TestAction.CousreofActionInPowerTransfer, CoilType.TX_A11);

                ObjComm.WaitFor(ObjComm.QITimingParameters._500_Milliseconds);

                ObjComm.Pol_UserInteractions(TestAction.MaximumLoadingScenario,
                   AppFrameWork.CoilType.TX_A11);

                // Blocks on the tester until the expected status messages from AddStatusMsgs
                // arrive or the given 10 second and one minute timings run out.
                ObjComm.waitforvalidMsgs(ObjComm.QITimingParameters._10seconds,
                    ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // The captured messages are taken only after the wait, so the helper holds
                // everything up to that point for ValidateTest to inspect.
                this.qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(),
                 ComplianceSubtestEnum.NONE, AppFrameWork.CoilType.TX_A11));
            }

            this.ObjComm.Stop_Service(this.testCase.TestId);

            return blnRetFlag;
        }

        /// <summary>
        /// Is Validate Test
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool blnRetFlag = false;
            // In manual mode the result object is left untouched and no validation runs.
            if (ModuleHelper.IsManualMode == false)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    blnRetFlag = ValidateTest(this.testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    // This must follow the overload call, so that it applies the result that
                    // Validate812 left on the result object.
                    this.testCase.TestResultObject.UpdateTestResult(this.testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.DUT_NOT_RESPONDING);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                }
            }

            return blnRetFlag;
        }

        /// <summary>
        /// Actual validateTest Injected with Qi_ValidateAll Object.
        /// </summary>
        /// <param name="qITest">The QITest to add the TestCase Results</param>
        /// <param name="qIvalidationhelper">the Qivali</param>
        /// <returns>Flag</returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool blnRetFlag = false;

            try
            {
                QITestResult qITestResultParam = new QITestResult("TD_8_1_1 : Verify EPT/null packet", 1);
                QITestResult qITestResultObj = new QITestResult("TD_8_1_1 : Verify T-terminate", 2);
                // Validate812 writes into testCase.TestResultObject, which is the same object as
                // qITest when the call comes from the parameterless overload; it checks a
                // QI_SPECIFIC_INIT_REQUEST carrying the EPT field value.
                ObjComm.objhelper.Validate812(qIvalidationhelper,
                this.testCase.TestResultObject, MsgType.QI_SPECIFIC_INIT_REQUEST, (int)PTXeSourceInitCommandFieldValues.EPT,
                MsgDecodedEnum.Extended_Specific_Request_EPT_TERMINATEEPT_CC_packet_Sent);
            }
            catch (Exception ex)
            {
                // Any exception from the checks is logged with the test id and swallowed, so
                // results already written before the throw remain on the result object.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR,
                    this.testCase.TestId + " --> ValidateTest()" + ex);
            }

            return blnRetFlag;
        }

        /// <summary>
        /// Add status messages to be captured for a given test case
        /// </summary>
        /// <returns></returns>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statCnt = new List<StatusMessageElement>();

            // Expects one QI_SPECIFIC_INIT_REQUEST decoded as a general request; the two strings
            // are what the status display shows once it is received or while it is still awaited.
            StatusMessageElement st1 = new StatusMessageElement(MsgType.QI_SPECIFIC_INIT_REQUEST,
                false, 1, MsgDecodedEnum.General_Request_Packet,
                null);
            st1.strReceivedExpData = "Tester sent EPT packet.";
            st1.strNotreceivedExpData = "Tester yet to send EPT packet!";
            statCnt.Add(st1);

            StatusMessage QiSt = new StatusMessage(statCnt, 1);

            return QiSt;
        }
        #endregion
    }
}
