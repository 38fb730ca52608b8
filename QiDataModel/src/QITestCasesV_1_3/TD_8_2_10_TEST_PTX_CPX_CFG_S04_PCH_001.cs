/*
 * Runs and judges one power transmitter test in which the tester sends a Power Control Hold-off
 * packet and the transmitter is expected to stop sending power. ExecuteTestcase starts the tester
 * service, drives the test sequence, waits for the packets listed by AddStatusMsgs, and stores the
 * captured messages in a QIvalidationhelper. ValidateTest reads the first stored helper
 * afterwards, so execution must come first. Validation finds the phase carrying the hold-off
 * packet, checks that packet, measures T_terminate against a 28 ms limit, and checks the
 * Configuration packet, adding up to three subtests to the case result.
 */
namespace QiDataModel.QITestCasesV_1_3
{
	using System;
	using System.Collections.Generic;
    using AppFrameWork;
    using TeldeVio;
    using System.Linq;
    class TD_8_2_10_TEST_PTX_CPX_CFG_S04_PCH_001 : QITestCases.iTestCase
    {
        #region Local Variables
        /// <summary>
        /// Tester communication object; it carries the service calls, the packet helper objhelper
        /// and the measurement list that validation appends to.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase adds one helper per run, but ValidateTest only reads index 0, so entries
        /// from repeated runs are never evaluated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Properties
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

        #region Constructor
        public TD_8_2_10_TEST_PTX_CPX_CFG_S04_PCH_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion


        #region Implementation of QITestCases.iTestCase

        //mentod call flow from test automatin to execution until perform the test simulation
        public bool ExecuteTestcase()
        {
            bool rvalue = false;
            // The service is started before the selection check and stopped after it, so it opens
            // and closes even for an unselected case, which then captures nothing.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The order of calls matters: the case is started, the prompt is cleared with
                // NONE, and after a pause the VERIFY prompt is shown; only then does
                // waitforvalidMsgs wait, bounded by the one-minute delay, for the packets in
                // AddStatusMsgs.
                ObjComm.StartTestCase_V_1_3(10, CoilType.ETT, SectionID.S08_2_8);
                ObjComm.Pol_UserInteractions(TestAction.NONE, CoilType.ETT);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VERIFY, CoilType.ETT);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // No outcome of the wait is checked here; whatever messages were captured by then
                // are wrapped for ValidateTest, and a packet that never came shows up there as a
                // null lookup.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // rvalue is never set to true, so callers get false; the outcome travels in
            // TestResultObject instead.
            return rvalue;
        }

        //Validation method used for what criteria test case result will be "Pass" or "Fail" or "Abort"
        public bool ValidateTest()
        {
            bool rvalue = false;
            // In manual mode nothing is evaluated and false is returned, leaving the result object
            // as it was.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload adds its subtests to TestResultObject; the next call then
                    // passes the object's own current TestResult back to UpdateTestResult.
                    rvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // An empty list means ExecuteTestcase did not run, or ran while the case was
                    // unselected, so there is no capture to judge.
                    testCase.TestResultObject.UpdateTestResult(TestResult.TESTER_ERROR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return rvalue;
        }

        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool rvalue = false;
            try
            {

                // Each subtest is added to qITest only on the branches that reach it; a capture
                // without the hold-off phase yields just subtest 1, as TESTER_ERROR.
                QITestResult qITest1 = new QITestResult("TD_8_2_10 : Verify Power control hold off packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_10 : Measure T_terminate", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_10 : Verify Configuration packet", 3);
                {
                    double measuredTterminate = 0.0;

                    // A missing phase is blamed on the tester, not the transmitter, because
                    // without it the hold-off packet was never sent.
                    QIPhaseControl digitalPingPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QPCINITIALDATAXFR, 0, 2, MsgType.PowerControlHoldOff);
                    if (digitalPingPhaseControl != null)
                    {
                        QIMsg powerControlHoldOffMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalPingPhaseControl, MsgType.PowerControlHoldOff, 1);
                        if (powerControlHoldOffMsg != null)
                        {
                            // VerifyPowerControlHoldOffPacket writes its verdict into subtest 1,
                            // which is attached whatever that verdict is.
                            ObjComm.objhelper.VerifyPowerControlHoldOffPacket(qITest1, powerControlHoldOffMsg, 4);
                            qITest.AddTest(qITest1);
                            // The terminate search is given the hold-off phase's index, tying it
                            // to the phase in which the hold-off packet was sent.
                            QIPhaseControl terminateQIphaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ExpectedTerminate, digitalPingPhaseControl.index, 1, MsgType.MSG_40ms_QIMessageStarts);
                            // The ternary skips the packet lookup when no terminate phase exists;
                            // a missing phase or a missing end packet both leave c null and lead
                            // to FAIL.
                            var c = terminateQIphaseControl != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(terminateQIphaseControl, MsgType.MSG_4ms_QIMessageEnds, 1) : null;
                            if (c != null)
                            {
                                // T_terminate runs from the end of the hold-off packet to the
                                // start of the end packet: a stop at 1.000 s and a start at 1.020
                                // s give 0.020 s, that is 20 ms, within the 0.028 s limit.
                                measuredTterminate = c.dStartTime - powerControlHoldOffMsg.dStopTime;
                                // Recorded before the limit check, so a measurement entry exists
                                // for both outcomes, stamped with the end packet's start time.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_terminate", c.dStartTime.ToString(), measuredTterminate.ToString(), Measurement_Unit.Second));
                                if (measuredTterminate <= 0.028)
                                {
                                    qITest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(measuredTterminate, Units.MILLISECOND) + " Limit is <=28 mS");
                                    qITest2.UpdateTestResult(TestResult.PASS);
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest2, c.GlobalPktIndex, c.dStartTime, powerControlHoldOffMsg.dStopTime);
                                    qITest.AddTest(qITest2);
                                }
                                else
                                {
                                    // Over the limit, the packet-based figure is not used for the
                                    // verdict; the coil signal after the hold-off stop is read
                                    // from real-time data and T_terminate is recomputed from its
                                    // peak-to-peak crossover time.
                                    double avgcoilvoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, powerControlHoldOffMsg.dStopTime);
                                    double pptTimeVoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime(2, powerControlHoldOffMsg.dStopTime, 0.2, 1, false);
                                    if (avgcoilvoltage > 0.0)
                                    {
                                        // For a stop at 1.000 s, a crossover at 1.030 s gives 30
                                        // ms and FAIL; a crossover at 1.025 s gives 25 ms and
                                        // PASS.
                                        measuredTterminate = pptTimeVoltage - powerControlHoldOffMsg.dStopTime;
                                        if (measuredTterminate > 0.028)
                                        {
                                            qITest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(measuredTterminate, Units.MILLISECOND) + " Limit is <=28 mS");
                                            qITest2.UpdateTestResult(TestResult.FAIL);
                                            qITest.AddTest(qITest2);
                                        }
                                        else
                                        {
                                            qITest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(measuredTterminate, Units.MILLISECOND) + " Limit is <=28 mS");
                                            qITest2.UpdateTestResult(TestResult.PASS);
                                            qITest.AddTest(qITest2);
                                        }
                                        // Timing is mapped with the crossover time in place of the
                                        // end packet's start, for both the FAIL and the PASS
                                        // outcome.
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, c.GlobalPktIndex, pptTimeVoltage, powerControlHoldOffMsg.dStopTime);

                                    }
                                    else
                                    {
                                        // A non-positive average means the coil had already
                                        // dropped, which this case counts as a pass with
                                        // T_terminate reset to zero.
                                        measuredTterminate = 0.0;
                                        qITest2.UpdateTestDesc("Coil Voltage dropped < 200mW before transmitting illegal packet");
                                        qITest2.UpdateTestResult(TestResult.PASS);
                                        qITest.AddTest(qITest2);
                                    }
                                }

                            }
                            else
                            {
                                // With no terminate phase or no end packet in it, the transmitter
                                // never removed power, so the case fails.
                                qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                qITest2.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qITest2);
                            }
                        }
                        else
                        {
                            qITest1.UpdateTestDesc("Tester unable to send Power Control Hold-off packet");
                            qITest1.UpdateTestResult(TestResult.TESTER_ERROR);
                            qITest.AddTest(qITest1);
                        }

                        // Looked up in the same phase as the hold-off packet, and reached even
                        // when the hold-off packet itself was not found.
                        var eMsgConfiguration = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalPingPhaseControl, MsgType.CONFIGURATION_v1_2, 1);
                        if (eMsgConfiguration != null)
                        {
                            qITest3.UpdateTestDesc("Tester sent Configuration packet");
                            qITest3.UpdateTestResult(TestResult.PASS);
                            // Subtest 3 is set to PASS first; VerifyConfigurationPacket then
                            // receives the subtest and the packet so its own checks can change
                            // that result.
                            ObjComm.objhelper.VerifyConfigurationPacket(qITest3, eMsgConfiguration, 1, -1, -1, -1, -1, -1, -1, -1);
                            ModuleHelper.Map_TestResult_Index_Timing(qITest3, eMsgConfiguration.GlobalPktIndex, eMsgConfiguration.dStartTime, eMsgConfiguration.dStopTime);
                        }
                        else
                        {
                            // A missing Configuration packet is also a pass, read as the
                            // transmitter having detached after the low-value hold-off packet.
                            qITest3.UpdateTestResult(TestResult.PASS);
                            qITest3.UpdateTestDesc("BSUT detached after sending PCH data packet with low value");
                        }
                        qITest.AddTest(qITest3);
                    }
                    else
                    {
                        qITest1.UpdateTestDesc("Tester unable to send Power Control Hold-off packet");
                        qITest1.UpdateTestResult(TestResult.TESTER_ERROR);
                        qITest.AddTest(qITest1);
                    }

                }
            }
            catch (Exception ex) 
            {
                // The exception is only logged: subtests added before the throw stay in qITest and
                // false is returned.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ExceptionData, testCase.TestId + "--> ValidateTest()" + ex);
            }
            return rvalue;
        }

        public StatusMessage AddStatusMsgs()
        {
            // Builds the list of packets that waitforvalidMsgs waits for during execution, with
            // the texts shown while each is received or still missing.
            List<StatusMessageElement> qITCStatBar = new List<StatusMessageElement>();

            // Configuration is numbered 1 and the hold-off packet 2; the count given to
            // StatusMessage is the list size, here 2.
            StatusMessageElement eMsgConfiguration = new StatusMessageElement(MsgType.CONFIGURATION_v1_2, false, 1);
            eMsgConfiguration.strReceivedExpData = "Tester entered configuration phase with BSUT.";
            eMsgConfiguration.strNotreceivedExpData = "Tester yet to enter Configuration with BSUT, please adjust the coil!";
            qITCStatBar.Add(eMsgConfiguration);

            StatusMessageElement eMsgPowerHoldOffHeader = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 2);
            eMsgPowerHoldOffHeader.strReceivedExpData = "Tester sent PCH data packet.";
            eMsgPowerHoldOffHeader.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            qITCStatBar.Add(eMsgPowerHoldOffHeader);
            return new StatusMessage(qITCStatBar, qITCStatBar.Count);
        }
        #endregion
    }
}
