using System;
using System.Collections.Generic;

using AppFrameWork;
using TeldeVio;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    ///TD_8_3_12_TEST_PTX_CPX_NEG_S07_TIM_003
    ///</summary>
    /// <TestDescription> 
    /// Verify the behavior of the PTU if the PRU sends a GRQ Packet during Negotiation Phase.
    ///</TestDescription>
    /// <TestStepInfo>
    /// Adjust the coil and press the play button to send Digital Ping and start the test.
    /// Locate the PUT such that the Power Delivered to the Load at the PU receiver’s offtake node is exactly 5 W.
    /// Remove the load from the receiver to force a change in the level of the load- modulated signal received at the Power Transmitting Unit.
    /// Immediately place the receiver on the setup and start this test.
    /// The PTx wakes up, transmit Digital Ping at one of the allowed frequencies, and checks if there is a session with an authorized PRx.
    /// If the PTx detects an authorized PRx, the PTx enters the Configuration Phase.
    /// If the PRx does not send any message for 2 seconds, during this Configuration Phase, it causes the PTx to retry attempts for
    /// 65 – 120 seconds before the PTx returns in Ping Phase Once the PRx receives an expected packet like SRQ, it responds with GRQ or CAP.
    /// Wait for the PRx's response and verify the PTx behavior.
    /// ATP test depends on time taken to verify Negotiation Phase (in real time)
    /// There is no good way to determine how long BSUT has taken to dwell Identification/Configuration message.
    /// So, we will try to identify Negotiation Phase and then notify tester to send GRQ/CAP.
    ///</TestStepInfo>
    /// <TestExpResult>
    /// BSUT Detached after it receives CAP/GRQ packet in t_negotiate.
    ///</TestExpResult>
    /// <TestDefaultSetting>
    /// 
    ///</TestDefaultSetting>
    /// <TestCaseActualExec>
    /// Found in i2c \g2.0 methodology V23, section 4.4.11.
    ///</TestCaseActualExec>
    internal class TD_8_3_12_TEST_PTX_CPX_NEG_S07_TIM_003 : QITestCases.iTestCase
    {
        #region Class Members


        // For Tester
        // Configuration Variables
        private QI_TesterCommCfg m_ObjComm = null;
        //TestStep info.
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion
        #region Class Methods

        //Constructor for Class TD_8_3_12_TEST_PTX_CPX_NEG_S07_TIM_003
        public TD_8_3_12_TEST_PTX_CPX_NEG_S07_TIM_003()
        {
            // Initializing Protocol Controller Object.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion
        #region Class Properties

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
        #region TestCaseExecuteMethods

        /// <summary>
        /// Start the Test
        /// </summary_
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Always false; results are reported through TestResultObject.
            bool bFlag = false;
            ObjComm.Start_Service(testCase.TestId.ToString(), null);

            if (testCase.TestResultObject.m_IsSelected)
            {
                // Configure Tester
                ObjComm.StartTestCase_V_1_3(12, CoilType.Reference, SectionID.Reserved, false,true);

                ObjComm.Pol_UserInteractions(TestAction.MoveTo, CoilType.TPR_MP1);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.BeginWPT, CoilType.Reference);

                //Get Valid Messages With in the timeout for the Testcase
                ObjComm.waitforvalidMsgs(10, 180, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // Only one capture is stored per run; ValidateTest reads index 0 alone.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.Reference));
            }

            ObjComm.Stop_Service(testCase.TestId.ToString(), null);
            return bFlag;
        }


        /// <summary>
        /// Validate the TestCaseResult
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            bool bRetVal = false;
            // Manual mode skips automatic validation entirely.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    bRetVal = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result already aggregated from the sub-steps so the overall
                    // verdict reflects them.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.INVALID_TEST);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun", -1);
                }
            }
            return bRetVal;
        }

        /// <summary>
        /// Validate the TestCaseResult
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool bRetVal = false;
            try
            {
                QITestResult testResult1 = new QITestResult("TD_8_3_12 : Verify Negotiation Phase", 1);
                QITestResult testResult2 = new QITestResult("TD_8_3_12 : Verify GRQ Packet", 2);
                QITestResult testResult3 = new QITestResult("TD_8_3_12 : Verify Timings", 3);
                // t_Term and t_Neg are declared but never read; only t_Total_Actual is measured.
                double t_Total_Actual = 0;
                double t_Term = 0;
                double t_Neg = 0;

                 // The first Negotiation phase in the capture, searched from index 0, is taken as
                 // the one under test.
                 QIPhaseControl qiPhase1 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.Negotiate, 0, 0, MsgType.PowerControl);
                if (qiPhase1 != null)
                {
                    //Phase entered.
                    testResult1.UpdateTestResult(TestResult.Informational);
                    qITest.AddTest(testResult1);

                    //Get GRQ Packet
                    QIMsg qiMsg1 = ObjComm.objhelper.GetExpectedQIMessage(qiPhase1.qIMsgs, MsgType.GeneralRequest, MsgDecodedEnum.GroupRequestID, 49);

                    if (qiMsg1 != null)
                    {
                        QIMsg qiMsg2 = ObjComm.objhelper.GetQImessageResponse(qiPhase1.qIMsgs, qiMsg1, MsgDecodedEnum.PacketType);

                        // The response only counts if it came from the system under test, not from
                        // the tester.
                        if (qiMsg2 != null && qiMsg2.msgCategory == MsgCategory.TestSystem)
                        {
                            testResult2.UpdateTestResult(TestResult.Informational);
                            testResult2.UpdateTestDesc("Response received for GRQ packet is " + qiMsg2.msgType, -1);
                            ModuleHelper.Map_TestResult_Index_Timing(testResult2, qiMsg2.GlobalPktIndex, qiMsg2.dStartTime, qiMsg2.dStopTime);
                            qITest.AddTest(testResult2);

                            //Measure T_Total
                            QIPhaseControl qiPhase2 = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.FOD, qiPhase1.index, 0, MsgType.PowerControl);
                            // The CHR_OPR packet is looked up only when the later phase exists.
                            QIMsg qiMsg3 = qiPhase2 != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(qiPhase2, MsgType.CHR_OPR, 1) : null;
                            if (qiMsg3 != null)
                            {

                                // T_total runs from the end of the response to the start of
                                // CHR_OPR. For example, 12.0 minus 11.9 gives 0.1 in capture time
                                // units.
                                t_Total_Actual = qiMsg3.dStartTime - qiMsg2.dStopTime;

                                // The limit is t_Negotiate plus t_Terminate. Equality passes; only
                                // a strictly larger total fails.
                                if (t_Total_Actual > ObjComm.QITimingParameters.t_Negotiate + ObjComm.QITimingParameters.t_Terminate)
                                    testResult3.UpdateTestResult(TestResult.FAIL);
                                else
                                    testResult3.UpdateTestResult(TestResult.Informational);

                                testResult3.UpdateTestDesc("Measured T_total is" + ModuleHelper.FormatTime(t_Total_Actual, Units.MILLI_SEC), -1);
                                // The end time is passed before the start time here, unlike the
                                // other Map_TestResult_Index_Timing calls.
                                ModuleHelper.Map_TestResult_Index_Timing(testResult3, qiMsg2.GlobalPktIndex, qiMsg3.dStartTime, qiMsg2.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_total", qiMsg3.dStartTime.ToString(), t_Total_Actual.ToString(), Measurement_Unit.ms));
                                qITest.AddTest(testResult3);
                            }
                            else
                            {
                                testResult3.UpdateTestDesc("BSUT failed to Detach,Verify the setup and re run", -1);
                                testResult3.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(testResult3);
                            }
                        }
                        else
                        {
                            testResult2.UpdateTestDesc("No Response generated for GRQ/CAP packet,Verify the setup and re run", -1);
                            testResult2.UpdateTestResult(TestResult.INVALID_TEST);
                            qITest.AddTest(testResult2);
                        }
                    }
                    else
                    {
                        testResult2.UpdateTestDesc("Tester unable to send GRQ/CAP packet,Verify the setup and re run",-1);
                        testResult2.UpdateTestResult(TestResult.INVALID_TEST);
                        qITest.AddTest(testResult2);
                    }
                }
                else
                {
                    // T_total cannot be measured without a Negotiation phase, so the run is
                    // invalid rather than failed.
                    testResult1.UpdateTestDesc("Unable to measure T_total because BSUT could not enter into Negotiation phase,Verify the setup and re run",-1);
                    testResult1.UpdateTestResult(TestResult.INVALID_TEST);
                    qITest.AddTest(testResult1);
                }

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ERROR, testCase.TestId.ToString() + " --> ValidateTest()" + ex);
            }
            return bRetVal;
        }

        /// <summary>
        /// Adding messages for post validation
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> statusMessages = new List<StatusMessageElement>();
            StatusMessageElement statusMessageElement1 = new StatusMessageElement(MsgType.NEGO, false, 1, MsgDecodedEnum.PacketType);
            statusMessageElement1.strReceivedExpData = "BSUT entered into Negotiation Phase.";
            statusMessageElement1.strNotreceivedExpData = "BSUT yet to enter into Negotiation Phase, please adjust the coil!";
            statusMessages.Add(statusMessageElement1);
            // The second element waits for the tester's GRQ once negotiation has been seen. The
            // final 2 gives the number of expected elements.
            StatusMessageElement statusMessageElement2 = new StatusMessageElement(MsgType.GeneralRequest, false, 2, MsgDecodedEnum.PacketType);
            statusMessageElement2.strReceivedExpData = "Tester sent GRQ data packet.";
            statusMessageElement2.strNotreceivedExpData = "Tester yet to send GRQ data packet, please adjust the coil!";
            statusMessages.Add(statusMessageElement2);
            return new StatusMessage(statusMessages, 2);
        }
        #endregion
    }

}
