/*
 * Sends the tester a two-byte payload, 0x02 followed by a byte from getEPTRandomPayload, then
 * records the traffic on the primary coil. The chosen byte is kept in a field so that ValidateTest
 * can pass the same value to Validate812 as the expected value. The sequence is a service start, a
 * test case start, a clear-check toggle, a wait for an extended control packet, storage of a
 * validation helper, and a service stop. ValidateTest then checks the first stored helper, or sets
 * ERROR if none was captured.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    using System;
    using System.Collections.Generic;

    internal class TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_301 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Chosen in ExecuteTestcase and reused by ValidateTest; it stays 0 until a selected run
        /// sets it.
        /// </summary>
        private byte eptRandom = 0;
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

        public TD_8_1_1_TEST_PTX_CPX_PNG_S01_EPT_301()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRet = false;
            // The session opens before the selection check and is closed by Stop_Service on both
            // paths.
            ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // The random byte is drawn once per run; if it is 0x15, the payload is {0x02,
                // 0x15} and Validate812 later expects 0x15.
                eptRandom = ObjComm.objhelper.getEPTRandomPayload();
                List<Byte> lstByte = new List<Byte>();
                lstByte.Add(0x02);
                lstByte.Add(eptRandom);
                ObjComm.StartTestCase_V_1_3(1, CoilType.PRIMARY_COIL, SectionID.CommPhaseCommVerificationSection, false, true, lstByte, false, -1, true, 0, false, false, -1);
                // Sets the clear check, waits through WaitFor(500), then clears it.
                ObjComm.Pol_UserInteractions(TestAction.DoCheckClear, CoilType.PRIMARY_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DoUnCheckClear, CoilType.PRIMARY_COIL, true, true);
                // Waits for the AddStatusMsgs expectation with the one-minute timing parameter;
                // the helper is added afterwards regardless.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }
            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null);
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bret = false;
            // Manual mode returns false and leaves the result untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only the first helper is checked, against the eptRandom value from the same
                    // object's last selected run.
                    bret = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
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

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bret = false;
            try
            {
                QITestResult qITest1 = new QITestResult("TD_8_1_1 : Verify EPT/random packet");
                QITestResult qITest2 = new QITestResult("TD_8_1_1 : Verify T-terminate", 1);

                // eptRandom is the byte sent in ExecuteTestcase; the verdict goes into
                // testCase.TestResultObject, and any exception is logged with the test id rather
                // than thrown.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ExtendedControl, eptRandom, MsgDecodedEnum.UnknownMsg);
            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bret;
        }

        /// <summary>
        /// One extended control message, not decoded, is the single expectation that
        /// waitforvalidMsgs waits on.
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
