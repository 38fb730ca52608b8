/*
 * Sends one tester packet made of a fixed command byte and four random bytes, drives the timer
 * actions around a 500 ms pause, and waits up to one minute for the tester to report the packet.
 * ExecuteTestcase stores at most one capture in qIvalidationhelpers. ValidateTest must run
 * afterwards, since it grades only the first stored capture through Validate812 and otherwise
 * marks the run as Information. Both methods return false; the verdict is held in
 * TestResultObject.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using QiDataModel.QITestCases;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that sends an Auxiliary Data 4 Even packet with random contents and grades it with
    /// Validate812.
    /// </summary>
    class TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023 : iTestCase
    {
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
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds the four random bytes of the last run; only ExecuteTestcase sets it.
        /// </summary>
        List<byte> payload = new List<byte>();
        private List<QIvalidationhelper> _qivalidation = null;
        #region iTestCase Members
        public TD_8_1_2_TEST_PTX_CPX_PNG_S01_ILL_023()
        {
            // The factory is called with false here, where the other cases call it with no
            // argument.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
         }
        public bool ExecuteTestcase()
        {
            bool b_RetVal = false;
            // Start_Service and Stop_Service run whether or not the case is selected, so an
            // unselected case opens and closes a session without sending a packet.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {

                // Fresh random bytes each run, so captures differ between runs and the payload
                // content cannot be the graded condition.
                payload = ObjComm.objhelper.getrandomData(4);
                //for command byte
                List<byte> tempdata = new List<byte>();
                // Command byte must come first, ahead of the four payload bytes, giving a
                // five-byte list.
                tempdata.Add(0x46);
                tempdata.AddRange(payload);

                // Mode 2 with the Run coil and section7, passing the five-byte list built above.
                ObjComm.StartTestCase_V_1_3(2, CoilType.Run, SectionID.section7, false, true, tempdata);
                // StartTimer and StopTimer are separated by a fixed 500 ms wait.
                ObjComm.Pol_UserInteractions(TestAction.StartTimer, CoilType.Run, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopTimer, CoilType.Run, true, true);
                // Returns once the ADT_4e status from AddStatusMsgs is seen or after one minute.
                // The next line stores a capture either way, so a timeout still reaches
                // Validate812 rather than the Information branch.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Run));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            return b_RetVal;
        }
        public bool ValidateTest()
        {
            bool b_RetVal = false;
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload never changes its flag, so this is always false. The verdict
                    // comes from what Validate812 wrote into TestResultObject, which the next line
                    // applies again.
                    b_RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // Only an empty capture list reaches this branch, for example when the case
                    // was not selected; the result is Information rather than Fail.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Information);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }

            }
            return b_RetVal;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool b_RetVal = false;
            try
            {
                QITestResult adctest = new QITestResult("TD_8_1_2 : Verify Auxiliary Data 4 Even packet");
                QITestResult tterm = new QITestResult("TD_8_1_2 : Verify T-terminate",1);
                double t_temp = 0;
                // Passes -1 where the ADC case passes a subtype, with Reason as the decode;
                // grading otherwise matches the ADC case.
                ObjComm.objhelper.Validate812(qIvalidationhelper, testCase.TestResultObject, MsgType.ADT_4e, -1, MsgDecodedEnum.Reason);
                
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so the result keeps whatever Validate812 set before
                // the failure.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MsgCategory, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return (b_RetVal);
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> objStatusMessageElementlist = new List<StatusMessageElement>();

            // The type and Reason decode must match the Validate812 call, or the wait looks for a
            // status that grading does not use.
            StatusMessageElement AD4 = new StatusMessageElement(MsgType.ADT_4e, false, 1, MsgDecodedEnum.Reason);
            AD4.strReceivedExpData = "Tester sent ADT/4e packet.";
            AD4.strNotreceivedExpData = "Tester yet to send ADT/4e packet!";
            objStatusMessageElementlist.Add(AD4);

            return new StatusMessage(objStatusMessageElementlist, 1);
        }
        #endregion
    }
}
