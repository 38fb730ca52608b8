/*
 * Checks that the tester sends an identification packet. ExecuteTestcase starts the service and,
 * when the case is selected, starts the test with no payload list. It runs the timer around a
 * wait, waits for one ID packet and appends the capture. ValidateTest then grades the first
 * capture by finding the first IdentificationAndConfiguration phase and an Identification packet
 * inside it. It adds one sub-test that passes with the packet time and fails when either the phase
 * or the packet is missing. The properties carry the capture between the two calls.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;
using static QiDataModel.ModuleHelper;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that checks the tester sends an identification packet during the identification
    /// and configuration phase.
    /// </summary>
    class TD_8_1_3_TEST_PTX_CPX_PNG_S01_SIG_001 : iTestCase
    {
        /// <summary>
        /// Read by every stage for TestId and TestResultObject, so it has to be assigned before
        /// ExecuteTestcase.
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
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #region iTestCase Members
        
        public TD_8_1_3_TEST_PTX_CPX_PNG_S01_SIG_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        public bool ExecuteTestcase()
        {
            bool b_RetVal = false; ;
            // Opened before the selection check and closed at the end, so this pairing holds even
            // when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Unlike the ADC case, no payload list is passed, so the tester sends its default
                // packet sequence for this scenario.
                ObjComm.StartTestCase_V_1_3(3,CoilType.Run, SectionID.section7, false, true);
                ObjComm.Pol_UserInteractions(TestAction.StartTimer, CoilType.Run, true, true);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.StopTimer, CoilType.Run, true, true); 
                // Uses a fixed limit of 180 instead of the one-minute timing parameter, polling at
                // 10, until the ID element from AddStatusMsgs is met.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only index 0 is graded later, so captures from repeat runs are kept but ignored.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Run));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(),null, false);
            // Returns false on every path; the outcome is reported only through ValidateTest.
            return b_RetVal;
        }

        public bool ValidateTest()
        {
            bool b_RetVal = false;
            // Grading is skipped in manual mode; with no capture the case becomes Information
            // rather than Fail.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    b_RetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result the added sub-test left on the result object, so the
                    // overall status follows it.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.Information);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }

            }
            return b_RetVal;
        }
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            // b_RetVal stays false, so callers cannot use this return value as a pass flag.
            bool b_RetVal = false; QITestResult r_test_mesIns;
            try
            {
                // The single sub-test is created before the lookups, so every branch below adds
                // this same object.
                r_test_mesIns = new QITestResult("TD_8_1_3 : Verify Identification packet", 1);
                // First IdentificationAndConfiguration phase from index 0 holding complete
                // messages; missing phase is a Fail here, unlike the other cases.
                QIPhaseControl IdentificationandConfigurationPhase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.IdentificationAndConfiguration, 0, 1, MsgType.CompleteMessages);
                if (IdentificationandConfigurationPhase != null)
                {
                    // ID packet absent from the phase grades Fail, not Information.
                    QIMsg idmessage = ObjComm.objhelper.GetExpectedPacketfromPhase(IdentificationandConfigurationPhase, MsgType.Identification, 1);
                    if(idmessage!=null)
                    {
                        r_test_mesIns.UpdateTestResult(TestResult.PASS);
                        // The start time of the packet is shown in milliseconds; for example, a
                        // dStartTime of 0.25 s would display as 250 ms.
                        r_test_mesIns.UpdateTestDesc("Tester sent ID data packet at " + ModuleHelper.FormatTime(idmessage.dStartTime, Units.MS), -1);
                        qITest.AddTest(r_test_mesIns);
                    }
                    else
                    {
                        r_test_mesIns.UpdateTestResult(TestResult.FAIL);
                        r_test_mesIns.UpdateTestDesc("Tester unable to send ID packet, Verify the setup and re-run.", -1);
                        qITest.AddTest(r_test_mesIns);
                    }
                    // Packet timing is mapped after AddTest, so the added result is updated
                    // through the same reference.
                    if (idmessage != null)
                        ModuleHelper.Map_TestResult_Index_Timing(r_test_mesIns, idmessage.GlobalPktIndex, idmessage.dStartTime, idmessage.dStopTime);
                }
                else
                {
                    // A missing phase means no identification packet could be checked, so this
                    // branch records Fail with a setup hint.
                    r_test_mesIns.UpdateTestDesc("BSUT unable to enter into Identification and configuration phase , verify the setup and re-run.", -1);
                    r_test_mesIns.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(r_test_mesIns);
                }
            }
            catch (Exception ex)
            {
                // If an exception is thrown after AddTest, the sub-test stays added with whatever
                // result it had reached.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.MsgCategory, testCase.TestId + " --> ValidateTest()" + ex);
            }
            return (b_RetVal);
        }
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> objStatusMessageElementlist = new List<StatusMessageElement>();
          
            // The wait ends on one Identification message decoded by Reason, and the texts report
            // whether it has arrived yet.
            StatusMessageElement ID = new StatusMessageElement(MsgType.Identification, false, 1, MsgDecodedEnum.Reason);
            ID.strReceivedExpData = "Tester sent ID packet.";
            ID.strNotreceivedExpData = "Tester yet to send ID packet!";
            
            objStatusMessageElementlist.Add(ID);

            return new StatusMessage(objStatusMessageElementlist, 1);
        }
        #endregion
    }
}
