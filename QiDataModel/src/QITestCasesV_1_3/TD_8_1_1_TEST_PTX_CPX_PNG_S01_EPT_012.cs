/*
 * Runs the same tester sequence as its EPT sibling, but its payload comes from the EPT_NFC enum
 * value. Captured messages are stored as a validation helper, and Validate812 checks them against
 * 0x0D. ExecuteTestcase fills the helper list and ValidateTest consumes only its first entry, so
 * the calls must come in that order. An empty list makes ValidateTest report ERROR with a request
 * to verify the setup.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    using System;
    using System.Collections.Generic;

    internal class TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_012 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Filled by ExecuteTestcase only when the case is selected; ValidateTest reads only index
        /// 0.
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

        public TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_012()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // Opened before the selection check, so Stop_Service later closes it even when nothing
            // was sent.
            ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                List<Byte> lstByte = new List<Byte>();
                // Payload bytes are whatever EnumDecodeV_1_3 returns for EPT_NFC; the list
                // allocated on the previous line is discarded.
                lstByte = ObjComm.EnumDecodeV_1_3(AdditionalTestcasesEnum_V_1_3.EPT_NFC, -1);
                ObjComm.StartTestCase_V_1_3(1, CoilType.PRIMARY_COIL, SectionID.CommPhaseCommVerificationSection, false, true, lstByte, false, -1, true, 0, false, false, -1);
                // The clear check is set, kept for the WaitFor(500) pause and then cleared, in
                // that order.
                ObjComm.Pol_UserInteractions(TestAction.DoCheckClear, CoilType.PRIMARY_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DoUnCheckClear, CoilType.PRIMARY_COIL, true, true);
                // The expectation from AddStatusMsgs is waited on with the one-minute timing
                // parameter; the helper below is added whatever the wait found.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null);
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bret = false;
            // In manual mode the method returns false and leaves the result object unchanged.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Pushes the result that Validate812 stored back through UpdateTestResult.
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
        /// Validate812 records into testCase.TestResultObject, the object ValidateTest() hands in
        /// as qITest; an exception is written to the debug log with the test id and not rethrown.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bret = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_1_1 : Verify EPT/nfc packet");
                QITestResult qITest2 = new QITestResult("TD_8_1_1 : Verify T-terminate", 1);

                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ExtendedControl, 0x0D, MsgDecodedEnum.UnknownMsg);

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bret;
        }

        /// <summary>
        /// Describes the one extended control message that waitforvalidMsgs waits for, with the
        /// status texts for receipt and non-receipt.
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
