/*
 * Runs and judges a second hold-off test, in which the tester sends a Power Control Hold-off
 * packet and the transmitter must stop power within 28 ms. ExecuteTestcase opens the tester
 * service, drives the sequence, waits for the packets listed by AddStatusMsgs and stores the
 * capture as a QIvalidationhelper. ValidateTest then evaluates only the first stored helper, so it
 * needs ExecuteTestcase to have run with the case selected. The evaluation adds up to three
 * subtests: the hold-off packet check, the T_terminate measurement and the Configuration packet
 * check; an exception during it marks the whole case TESTER_ERROR.
 */
namespace QiDataModel.QITestCasesV_1_3
{
    using System;
    using System.Collections.Generic;
    using AppFrameWork;
    using TeldeVio;
    class TD_8_2_11_TEST_PTX_CPX_CFG_S04_PCH_002 : QITestCases.iTestCase
    {
        #region Local Variables
        /// <summary>
        /// Shared tester communication object; validation uses its objhelper for phase and packet
        /// lookups and its measurement list for the T_terminate record.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One helper is appended per execution; validation reads only index 0.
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
        public TD_8_2_11_TEST_PTX_CPX_CFG_S04_PCH_002()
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
            // Start_Service and Stop_Service enclose the selection check, so the service is cycled
            // even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false);            
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The sequence starts test 11, clears the prompt with NONE, pauses, shows VERIFY,
                // then blocks in waitforvalidMsgs until the packets from AddStatusMsgs are seen or
                // the one-minute delay ends.
                ObjComm.StartTestCase_V_1_3(11,CoilType.ETT, SectionID.S08_2_8);
                ObjComm.Pol_UserInteractions(TestAction.NONE, CoilType.ETT);
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.VERIFY, CoilType.ETT);
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._1_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The capture is stored without checking whether the wait succeeded; missing
                // packets are caught later as null lookups.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs()));
            }
            ObjComm.Stop_Service(testCase.TestId.ToString(), null, false);
            // Always false here; the verdict is carried by TestResultObject.
            return rvalue;
        }

        //Validation method used for what criteria test case result will be "Pass" or "Fail" or "Abort"
        public bool ValidateTest()
        {
            bool rvalue = false;
            // Manual mode skips evaluation entirely and the result object keeps whatever it held.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // The overload fills TestResultObject with subtests, and the object's current
                    // TestResult is then passed back to UpdateTestResult.
                    rvalue = ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture stored, the case cannot be judged and is marked a tester
                    // error rather than a fail.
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
                // Subtests are attached only along the branches that reach them, so the number
                // added to qITest depends on what was captured.
                QITestResult qITest1 = new QITestResult("TD_8_2_11 : Verify Power control hold off packet", 1);
                QITestResult qITest2 = new QITestResult("TD_8_2_11 : Measure T_terminate", 2);
                QITestResult qITest3 = new QITestResult("TD_8_2_11 : Verify Configuration packet", 3);
                {
                    double measuredTterminate = 0.0;

                    // Locates the phase holding the hold-off packet; without it the tester, not
                    // the transmitter, is held at fault.
                    QIPhaseControl digitalPingPhaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.QPCINITIALDATAXFR, 0, 2, MsgType.PowerControlHoldOff);
                    if (digitalPingPhaseControl != null)
                    {
                        QIMsg powerControlHoldOffMsg = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalPingPhaseControl, MsgType.PowerControlHoldOff, 1);
                        if (powerControlHoldOffMsg != null)
                        {
                            // The packet check is given subtest 1 and the value 101, and records
                            // its verdict in that subtest before it is attached.
                            ObjComm.objhelper.VerifyPowerControlHoldOffPacket(qITest1, powerControlHoldOffMsg, 101);
                            qITest.AddTest(qITest1);
                            // Using the hold-off phase's index ties the terminate lookup to that
                            // phase.
                            QIPhaseControl terminateQIphaseControl = ObjComm.objhelper.GetExpectedQIphase(qIvalidationhelper.QIPhaseControl, Phase_Type.ExpectedTerminate, digitalPingPhaseControl.index, 1, MsgType.MSG_40ms_QIMessageStarts);
                            // c is null when either the terminate phase or its end packet is
                            // missing; both cases go to the FAIL branch.
                            var c = terminateQIphaseControl != null ? ObjComm.objhelper.GetExpectedPacketfromPhase(terminateQIphaseControl, MsgType.MSG_4ms_QIMessageEnds, 1) : null;
                            if (c != null)
                            {
                                // Example: a hold-off stop at 2.000 s and an end packet starting
                                // at 2.015 s give 0.015 s, that is 15 ms, within the 0.028 s
                                // limit.
                                measuredTterminate = c.dStartTime - powerControlHoldOffMsg.dStopTime;
                                if (measuredTterminate <= 0.028)
                                {
                                    qITest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(measuredTterminate, AppFrameWork.Units.MILLISECOND));
                                    qITest2.UpdateTestResult(TestResult.PASS);
                                    // In this branch the measurement is recorded with the end
                                    // packet's start time; the branch over the limit records it
                                    // separately.
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_terminate", c.dStartTime.ToString(), measuredTterminate.ToString(), Measurement_Unit.Second));
                                    ModuleHelper.Map_TestResult_Index_Timing(qITest2, c.GlobalPktIndex, c.dStartTime, powerControlHoldOffMsg.dStopTime);
                                    qITest.AddTest(qITest2);
                                }
                                else
                                {
                                    // Over the limit, the verdict is taken from the coil signal
                                    // instead: T_terminate is recomputed from the peak-to-peak
                                    // crossover time after the hold-off stop.
                                    double avgcoilvoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, powerControlHoldOffMsg.dStopTime);
                                    double pptTimeVoltage = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetpeaktoPeakCrossoverTime(2, powerControlHoldOffMsg.dStopTime, 0.2, 1, false);
                                    if (avgcoilvoltage > 0.0)
                                    {
                                        measuredTterminate = pptTimeVoltage - powerControlHoldOffMsg.dStopTime;
                                        // This record is stamped with the hold-off stop time
                                        // rather than the end packet's start, and no record is
                                        // made when the average is not positive.
                                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("T_terminate", powerControlHoldOffMsg.dStopTime.ToString(), measuredTterminate.ToString(), Measurement_Unit.Second));
                                        // Timing is mapped before the verdict, so both outcomes
                                        // carry the crossover time and the end packet index.
                                        ModuleHelper.Map_TestResult_Index_Timing(qITest2, c.GlobalPktIndex, pptTimeVoltage, powerControlHoldOffMsg.dStopTime);
                                        // For a stop at 2.000 s, a crossover at 2.040 s gives 40
                                        // ms and FAIL, while one at 2.020 s gives 20 ms and PASS.
                                        if (measuredTterminate > 0.028)
                                        {
                                            qITest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(measuredTterminate, AppFrameWork.Units.MILLISECOND));
                                            qITest2.UpdateTestResult(TestResult.FAIL);
                                            qITest.AddTest(qITest2);
                                        }
                                        else
                                        {
                                            qITest2.UpdateTestDesc("Measured T_terminate is " + ModuleHelper.FormatTime(measuredTterminate, AppFrameWork.Units.MILLISECOND));
                                            qITest2.UpdateTestResult(TestResult.PASS);
                                            qITest.AddTest(qITest2);
                                        }
                                    }
                                    else
                                    {
                                        // A non-positive average means the coil had already
                                        // dropped, which counts as a pass with T_terminate reset
                                        // to zero.
                                        measuredTterminate = 0.0;
                                        qITest2.UpdateTestDesc("Coil Voltage dropped < 200mW before transmitting illegal packet");
                                        qITest2.UpdateTestResult(TestResult.PASS);
                                        qITest.AddTest(qITest2);
                                    }
                                }

                            }
                            else
                            {
                                // No terminate phase after the hold-off phase, or no end packet
                                // in it, means power was never removed.
                                qITest2.UpdateTestDesc("BSUT failed to detach, Tterminate > 28ms");
                                qITest2.UpdateTestResult(TestResult.FAIL);
                                qITest.AddTest(qITest2);
                            }
                        }
                        else
                        {
                            qITest1.UpdateTestResult(TestResult.TESTER_ERROR);
                            qITest1.UpdateTestDesc("Tester unable to send Power Control Hold-off packet");
                            qITest.AddTest(qITest1);
                        }

                        // Searched in the hold-off phase even when the hold-off packet was not
                        // found, so subtest 3 is always attached once the phase exists.
                        var eMsgConfiguration = ObjComm.objhelper.GetExpectedPacketfromPhase(digitalPingPhaseControl, MsgType.CONFIGURATION_v1_2, 1);
                        if (eMsgConfiguration != null)
                        {
                            qITest3.UpdateTestDesc("Tester sent Configuration packet");
                            qITest3.UpdateTestResult(TestResult.PASS);
                            // The subtest starts as PASS and VerifyConfigurationPacket then
                            // receives it, so its checks can change that result.
                            ObjComm.objhelper.VerifyConfigurationPacket(qITest3, eMsgConfiguration, 1, -1, -1, -1, -1, -1, -1, -1);
                            ModuleHelper.Map_TestResult_Index_Timing(qITest3, eMsgConfiguration.GlobalPktIndex, eMsgConfiguration.dStartTime, eMsgConfiguration.dStopTime);
                        }
                        else
                        {
                            // No Configuration packet also passes, taken to mean the transmitter
                            // detached after the high-value hold-off packet.
                            qITest3.UpdateTestResult(TestResult.PASS);
                            qITest3.UpdateTestDesc("BSUT detached after sending PCH data packet with high value");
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
                // Unlike the plain log, the case result is also marked TESTER_ERROR, so a failed
                // evaluation is never left showing a partial pass.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.ExceptionData, testCase.TestId + " --> ValidateTest()" + ex);
                qITest.UpdateTestResult(TestResult.TESTER_ERROR);
                qITest.UpdateTestDesc("Validation could not be completed, verify setup and re-run");
            }
            return rvalue;
        }

        public StatusMessage AddStatusMsgs()
        {
            // Packets the execution step waits for, each with texts for the received and the
            // not-yet-received state.
            List<StatusMessageElement> qITCStatBar = new List<StatusMessageElement>();

            StatusMessageElement eMsgConfiguration = new StatusMessageElement(MsgType.CONFIGURATION_v1_2, false, 1);
            eMsgConfiguration.strReceivedExpData = "Tester entered configuration phase with BSUT.";
            eMsgConfiguration.strNotreceivedExpData = "Tester yet to enter Configuration with BSUT, please adjust the coil!";
            qITCStatBar.Add(eMsgConfiguration);

            // Numbered 2 after the Configuration element; StatusMessage is given the list size,
            // here 2.
            StatusMessageElement eMsgPowerHoldOffHeader = new StatusMessageElement(MsgType.PowerControlHoldOff, false, 2);
            eMsgPowerHoldOffHeader.strReceivedExpData = "Tester sent PCH data packet.";
            eMsgPowerHoldOffHeader.strNotreceivedExpData = "Tester yet to send PCH packet, please adjust the coil!";
            qITCStatBar.Add(eMsgPowerHoldOffHeader);
            return new StatusMessage(qITCStatBar, qITCStatBar.Count);
        }
        #endregion
    }
}
