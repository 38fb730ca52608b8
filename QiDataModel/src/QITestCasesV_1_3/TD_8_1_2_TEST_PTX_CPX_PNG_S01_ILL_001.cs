/*
 * Sends the tester a payload of 0x03 followed by bytes from getrandomData(1), starting the test
 * case with 2 instead of the 1 used by the EPT cases. It then waits for a control error packet on
 * the primary coil. The captured messages are stored as a validation helper. ValidateTest passes
 * the first helper to Validate812 with the ControlError type, -1 and DontCaptureAndDecode, and the
 * verdict goes into the shared result object. ExecuteTestcase must come first; an empty helper
 * list yields ERROR.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using AppFrameWork;
    using TeldeVio;
    using QiDataModel.QITestCases;
    using System;
    using System.Collections.Generic;

    internal class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_001 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Starts as an empty list and is replaced by the random bytes on each selected run.
        /// </summary>
        private List<byte> payload = new List<byte>();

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


        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool bRet= false;
            // Opened before the selection check and closed by Stop_Service on every path through
            // the method.
            ObjComm.Start_Service(this.testCase.TestId.ToString(), null, false, 95);
            if (this.testCase.TestResultObject.m_IsSelected)
            {
                // Whatever getrandomData(1) returns follows the leading 0x03; for a result of
                // {0x7A}, lstByte is {0x03, 0x7A}.
                payload = ObjComm.objhelper.getrandomData(1);
                List<Byte> lstByte = new List<Byte>();
                lstByte.Add(0x03);
                lstByte.AddRange(payload);
                ObjComm.StartTestCase_V_1_3(2, CoilType.PRIMARY_COIL, SectionID.CommPhaseCommVerificationSection, false, true, lstByte, false, -1, true, 0, false, false, -1);
                // Sets the clear check, holds it for WaitFor(500), then clears it.
                ObjComm.Pol_UserInteractions(TestAction.DoCheckClear, CoilType.PRIMARY_COIL, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.DoUnCheckClear, CoilType.PRIMARY_COIL, true, true);
                // Waits for the control error expectation from AddStatusMsgs with the one-minute
                // timing parameter; the helper is added whether or not it arrived.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }

            ObjComm.Stop_Service(this.testCase.TestId.ToString(), null);
            return bRet;
        }

        public bool ValidateTest()
        {
            bool bret = false;
            // Manual mode returns false without changing the result object.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Only index 0 is validated, and the re-applied result is the one Validate812
                    // left behind.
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
                QITestResult qITest1 = new QITestResult("TD_8_1_2 : Verify CE packet");
                QITestResult qITest2 = new QITestResult("TD_8_1_2 : Verify T-terminate", 1);
                double dblDurationOfTterminate = 0;
                
                // Unlike the EPT cases, no payload byte is compared here: -1 and
                // DontCaptureAndDecode are passed, and the result is written to
                // testCase.TestResultObject.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ControlError, -1, MsgDecodedEnum.DontCaptureAndDecode);
            }
            catch (Exception ex)
            {
                // A failure inside validation is logged with the test id and not rethrown, so
                // ValidateTest() still re-applies the current result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return bret;
        }

        /// <summary>
        /// Expects one control error message, not captured for decoding, and supplies the received
        /// and not yet received texts.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> lstStatusMsgs = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.DontCaptureAndDecode);
            statusMessageElement.strReceivedExpData = "Tester sent CE packet.";
            statusMessageElement.strNotreceivedExpData = "Tester yet to send CE packet!";
            lstStatusMsgs.Add(statusMessageElement);
            return new StatusMessage(lstStatusMsgs);
        }
    }
}
