/*
 * Drives one tester run on the primary coil and then judges the captured traffic. ExecuteTestcase
 * opens a service session and gets the EPT_REP payload from EnumDecodeV_1_3. It starts the test
 * case, toggles the clear check, waits for an extended control packet and stores the captured
 * messages in a validation helper. ValidateTest passes the first stored helper to Validate812 with
 * 0x0C, and Validate812 records its verdict in the shared test result object. ExecuteTestcase must
 * run first; with no stored helper, ValidateTest sets the result to ERROR.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    using System;
    using System.Collections.Generic;

    internal class TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_011 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One helper is added per selected ExecuteTestcase run, and ValidateTest reads only index
        /// 0, so later entries are not looked at.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;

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

        public TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_011()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // The session is opened whether or not the case is selected, and Stop_Service below
            // closes it on both paths.
            ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            // An unselected case stores no helper, so a later ValidateTest outside manual mode
            // reports ERROR.
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> lstByte = new List<Byte>();
                // The empty list just created is replaced by the bytes decoded from EPT_REP, which
                // become the test case payload.
                lstByte = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_REP, -1);
                ObjComm.StartTestCase_V_1_3(1, CoilType.PRIMARY_COIL, SectionID.CommPhaseCommVerificationSection, false, true, lstByte, false, -1, true, 0, false, false, -1);
                // Sets the clear check, holds it through the WaitFor(500) pause, then clears it.
                ObjComm.Pol_UserInteractions(TestAction.DoCheckClear, CoilType.PRIMARY_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DoUnCheckClear, CoilType.PRIMARY_COIL, true, true);
                // Waits on the expectation built by AddStatusMsgs with the one-minute timing
                // parameter; the Add below does not depend on the wait's outcome.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null);
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bret = false;
            // Manual mode skips all checks and returns false without touching the result object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies, through UpdateTestResult, the result that Validate812 left in
                    // the result object.
                    this.testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    this.testCase.TestResultObject.UpdateTestResult(TestResult.ERROR);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return bret;
        }

        /// <summary>
        /// Validate812 writes into testCase.TestResultObject, which is the object ValidateTest()
        /// passes as qITest; exceptions are logged with the test id and swallowed, so the caller
        /// still re-applies whatever result was set.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bret = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_1_1 : Verify EPT/rep packet");
                QITestResult qITest2 = new QITestResult("TD_8_1_1 : Verify T-terminate", 1);

                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ExtendedControl, 0x0C, MsgDecodedEnum.UnknownMsg);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bret;
        }

        /// <summary>
        /// Builds the single expectation that waitforvalidMsgs watches: one extended control
        /// message, not captured for decoding, with texts for the received and not yet received
        /// states.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.ExtendedControl, false, 1, MsgDecodedEnum.DontCaptureAndDecode);
            statusMessageElement.strReceivedExpData = "Tester sent EPT packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send EPT packet!";
            lstStatusMsgs.Add(statusMessageElement);
            return new StatusMessage(lstStatusMsgs);
        }
    }
}
