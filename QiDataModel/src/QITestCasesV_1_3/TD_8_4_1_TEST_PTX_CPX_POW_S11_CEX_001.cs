using System;
using System.Collections.Generic;
using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// Test case that puts the transmitter into the power transfer phase, cuts and restores coil
    /// power, and checks the spacing between two captured packets in that phase.
    /// </summary>
    class TD_8_4_1_TEST_PTX_CPX_POW_S11_CEX_001 : QiDataModel.QITestCases.iTestCase
    {
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }

        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;

        public TD_8_4_1_TEST_PTX_CPX_POW_S11_CEX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool flag = false;
            //Start the service
            ObjComm.Start_Service(testCase.TestId);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Section 11 run with the primary coil; power transfer is enabled before the coil
                // power is cut, so the capture includes the phase entry.
                ObjComm.StartTestCase_V_1_3(1, CoilType.PRIMARY_COIL, SectionID.Section_11, false, true);  //Enable Power transfer phase

                //Remove power to coil 
                ObjComm.Pol_UserInteractions(TestAction.END);

                // Pause of 500 between cutting and restoring coil power, so the power loss is seen
                // before the user is asked to adjust the coil.
                ObjComm.WaitFor(500);

                //Prompt for user to adjust the coil 
                ObjComm.Pol_UserInteractions(TestAction.START);

                // Blocks until the status messages from AddStatusMsgs are seen or the one-minute
                // timeout passes; the capture is taken afterwards either way.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                // Only one helper is ever added per run, and ValidateTest reads index 0 only.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.PRIMARY_COIL));
            }

            //Turn Off service once test run is completed
            ObjComm.Stop_Service(testCase.TestId);
            // Always false; the outcome is carried by TestResultObject, not by this return value.
            return flag;
        }

        public bool ValidateTest()
        {
            bool flag = false;
            // In manual mode nothing is validated and the result is left untouched.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    flag = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result that the overload wrote through AddTest, so the
                    // overall result reflects the sub-tests.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase never captured, for example because the
                    // case was not selected, so this is reported as Error rather than Fail.
                    testCase.TestResultObject.UpdateTestResult(AppFrameWork.TestResult.ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            return flag;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool flag = false;
            try
            {
                // Test description detail - SST_Power_Efficiency(PDF - 615, Ln - 66762)
                #region Description
                //"With the interval between two consecutive STAT Control Error packets, the SST error checking logic would prevent the extra bits that could be received due to the shift register delay from getting processed as a subsequent data, thereby avoiding any errors getting accumulated. With the instruction to the BSUT to enable Power Transfer phase & keeping the power still applied, removal of power shall be simulated and Analog Ping packets (Analog transducers in the Tester shall be disabled for packet transmission) shall be transmitted to maintain the communication link between BSUT & Tester. SST logic in the BSUT shall transmit Control Error packets with a time interval of more than 0.7 seconds"
                #endregion

                QITestResult test1 = new QITestResult("TD_8_4_1 : Verify Power Transfer Phase", 1);
                QITestResult test2 = new QITestResult("TD_8_4_1 : Verify Timing between Control Error packets", 2);

                // Looks for a Power_Transfer phase from index 0 that holds at least 2
                // Control_Error messages; null means the phase was not reached.
                QIPhaseControl qIPhaseControlPT = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 2, MsgType.ControlError);

                //Verify PT phase -QA perspective 
                if (qIPhaseControlPT != null)
                {
                    test1.UpdateTestResult(AppFrameWork.TestResult.PASS);
                    qITest.AddTest(test1);

                    //Verify timing between two ctrl error packets
                    QIMsg CE1 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlPT, MsgType.SignalStrength, 1);
                    // The first and second Signal_Strength packets in that phase are the pair
                    // whose spacing is timed.
                    QIMsg CE2 = ObjComm.objhelper.GetExpectedPacketfromPhase(qIPhaseControlPT, MsgType.SignalStrength, 2);

                    // If either packet is missing, test2 is added with no timing check applied.
                    if (CE1 != null && CE2 != null)
                        ObjComm.objhelper.validateTimingbetweenMsgs(test2, CE1, CE2, 0.7999, false, 0.00018, true);
                    qITest.AddTest(test2);
                }
                else
                {
                    test1.UpdateTestResult(AppFrameWork.TestResult.FAIL);
                    test1.UpdateTestDesc("Tester unable to send atleast two CE packets.", -1);
                    qITest.AddTest(test1);
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged, and sub-tests added before it stay in the result.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.BOTH, this.testCase.TestId + "--> ValidateTest()" + ex.ToString());
            }
            return flag;
        }

        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMsgElements = new List<StatusMessageElement>();

            StatusMessageElement statusMsgElement = new StatusMessageElement(MsgType.SignalStrength, false, 1);
            statusMsgElement.strReceivedExpData = "Tester establishes Communication with BSUT.";
            statusMsgElement.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusMsgElements.Add(statusMsgElement);

            // Tracks one expected element: the first Signal_Strength packet, which shows the link
            // is up.
            return new StatusMessage(statusMsgElements, 1); ;
        }
    }
}
