/*
 * Runs one tester scenario on the A11 coil and checks for a Signal Strength packet and the timing
 * of the phase that contains it. ExecuteTestcase must run first, because it drives the tester,
 * waits for the expected messages and stores the captured set as a validation helper. ValidateTest
 * then reads the first stored helper and writes two sub-results into the test case's result
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TelroTra;
using TeldeVio;
using QiDataModel.QITestCases;


namespace QiDataModel.QITestCasesV_1_3
{
    internal class TD_8_1_5_TEST_PTX_CPX_PNG_S01_TIM_002 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        private TestCaseDetails testObj = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        private List<QIvalidationhelper> _qivalidation = null;



        public TD_8_1_5_TEST_PTX_CPX_PNG_S01_TIM_002()
        {
            // The shared tester configuration comes from GetTesterCommCfgObject. The helper list
            // starts empty so that ValidateTest can tell when no run was captured.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool ret = false;
            // The service is started and stopped even when the case is not selected; only the
            // tester run inside depends on m_IsSelected.
            ObjComm.Start_Service(testCase.TestId.ToString());
      
            if (testCase.TestResultObject.m_IsSelected)
            {
                ObjComm.StartTestCase_V_1_3(5, CoilType.A11, SectionID.Section_8_1, false, true);
                ObjComm.Pol_UserInteractions(TestAction.Stop);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.Start);
                // The status list from AddStatusMsgs tells the wait which message to look for. The
                // next line stores whatever Getupdatedmsgs returns, whether or not the wait saw
                // every expected message.
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                this.qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return ret;
        }

        public bool ValidateTest()
        {
            bool retValue = false;
            // In manual mode nothing is validated, the result object is left untouched and false
            // is returned.
            if (!ModuleHelper.IsManualMode)
            {
                if (this.qIvalidationhelpers.Count > 0)
                {
                    // The overload adds the sub-results; the overall result is then re-applied
                    // from the object's own TestResult value.
                    retValue = ValidateTest(testCase.TestResultObject, this.qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty helper list means ExecuteTestcase stored no capture, for example
                    // because the case was not selected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.Indeterminate);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return retValue;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool ret=false;
            try
            {
                QITestResult testResult = new QITestResult("TD_8_1_5 : Verify Signal Strength Packet", 1);
                QITestResult testResult1 = new QITestResult("TD_8_1_5 : Verify T_wake", 2);

                // If no phase holding a Signal Strength message is found, control goes to the else
                // branch. There only the first sub-result is reported, as FAIL, and the T_wake
                // sub-result is never added.
                QIPhaseControl endphase = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Other, 0, 2, MsgType.SignalStrength);
                if (endphase != null)
                {
                    // First() throws if the phase holds no messages. The catch below only logs
                    // that exception, so in that case no sub-result is added.
                    ModuleHelper.Map_TestResult_Index_Timing(testResult, endphase.qIMsgs.First().GlobalPktIndex, endphase.qIMsgs.First().dStartTime, endphase.qIMsgs.First().dStopTime);
                    var pkt = ObjComm.objhelper.GetExpectedPacketfromPhase(endphase, MsgType.SignalStrength, 1);
                    if (pkt != null)
                    {
                        testResult.UpdateTestResult(TestResult.PASS);
                        testResult.UpdateTestDesc("TPR sent SIG data packet at " + QiDataModel.ModuleHelper.FormatTime(pkt.dStartTime, Units.MS), -1);
                        qITest.AddTest(testResult);
                    }
                    else
                    {
                        testResult.UpdateTestResult(TestResult.FAIL);
                        testResult.UpdateTestDesc("TPR cannot send its SIG data packet", -1);
                        qITest.AddTest(testResult);
                    }
                    // The T_wake check runs whether or not the packet was found, and both numbers
                    // are passed unchanged to ValidatepingPhase.
                    this.ObjComm.objhelper.ValidatepingPhase(testResult1, endphase, 70.100,0.100);
                    qITest.AddTest(testResult1);
                }
                else
                {
                    testResult.UpdateTestDesc("TPR cannot send its SIG data packet", -1);
                    testResult.UpdateTestResult(TestResult.FAIL);
                    qITest.AddTest(testResult);
                }
            }
            catch (Exception ex)
            {
                // Errors are only written to the debug log with the test id. Sub-results already
                // added stay in qITest.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Verbose, this.testCase.TestId + " --> ValidateTest()" + ex);
            }
            return ret;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusmsg = new List<StatusMessageElement>();
            StatusMessageElement strmel2 = new StatusMessageElement(MsgType.SignalStrength, false, 1, MsgDecodedEnum.NULL, null);
            strmel2.strReceivedExpData = "Tester sent Signal Strength packet.";
            strmel2.strNotreceivedExpData = "Tester yet to send Signal Strength packet!";
            statusmsg.Add(strmel2);
            return new StatusMessage(statusmsg, 1);
        }
    }
}
