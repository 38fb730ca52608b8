/*
 * Runs and judges an 8.7 ohm power-transfer test on the TPR_EXTENTENDED coil, and only when the
 * device profile is EPP5. For any other profile, ExecuteTestcase touches no hardware and marks the
 * test PASS with an applicability note. For EPP5, ExecuteTestcase drives one session and stores
 * the capture in qIvalidationhelpers, and ValidateTest reads the first capture to build four
 * numbered sub-results: phase found, load switched, at least 40 CE packets carrying -1, 0 or 1,
 * and VR at or below 7.5 after later CE packets. AddStatusMsgs gives the single message the wait
 * step looks for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AppFrameWork;
using TeldeVio;
using QiDataModel.QITestCases;

namespace QiDataModel.QITestCasesV_1_3
{
    /// <summary>
    /// An instance keeps its own capture list, so validation needs the same instance that ran
    /// ExecuteTestcase.
    /// </summary>
    class TD_6_2_23_TEST_PTX_PDX_EP5_MAX_001 : iTestCase
    {
        #region Variable Declaration
        /// <summary>
        /// Set from the static factory in the constructor; the ObjComm property reads and writes
        /// this same field.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Must be assigned through testCase before ExecuteTestcase or ValidateTest, since both
        /// dereference it.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One capture is appended per selected EPP5 run, and only index 0 is validated.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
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

        /// <summary>
        /// Starts with an empty capture list, which ValidateTest uses to tell that nothing was
        /// captured.
        /// </summary>
        public TD_6_2_23_TEST_PTX_PDX_EP5_MAX_001()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// This method Executes the testcase.
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Never assigned again; results go to testCase.TestResultObject, so the method returns
            // false on every path.
            bool result = false;
            // The profile is read from static QIHelper state, so it must be set before this call.
            if (QIHelper._dutProfile == DutProfile.EPP5)
            {
                #region Start Service
                // Inside the EPP5 branch the service starts before the selection check, so it also
                // runs for an unselected test.
                ObjComm.Start_Service(testCase.TestId.ToString());
                #endregion Start Service

                if (testCase.TestResultObject.m_IsSelected)
                {
                    FWAppObj.FWHost.ShowMessage("If PT has External Power Supply, ensure to apply 10w or more rated external power.", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    CoilType targetCoil = CoilType.TPR_EXTENTENDED;

                    // Clear the previous case, select the coil and enable fixed slow CE increments
                    // before StartTestCase_V_1_3 starts this case's session in section A15.
                    ObjComm.objTester.ClearPrevTestCase();
                    ObjComm.objTester.CoilSelection(CoilType.TPR_EXTENTENDED);
                    ObjComm.objTester.CEFixedSlowIncreamenetEnable(true);
                    ObjComm.StartTestCase_V_1_3(24, targetCoil, SectionID.QI_SectionA15);
                    ObjComm.Pol_UserInteractions(TestAction.START, targetCoil);
                    // START and STOP user interactions on the same coil, separated by
                    // WaitFor(500).
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TestAction.STOP, targetCoil);

                    // Waits, bounded by the ten-minute parameter, for the status message from
                    // AddStatusMsgs before taking the updated messages.
                    ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, targetCoil));
                }

                // Runs even when the test was not selected, so slow-increment mode is turned off
                // before the service stops.
                ObjComm.objTester.CEFixedSlowIncreamenetEnable(false);
                #region Stop Service
                ObjComm.Stop_Service(testCase.TestId.ToString());
                #endregion Stop Service
            }
            else
            {
                // A non-EPP5 device passes here; ValidateTest keeps this result, as it marks NR
                // only for EPP5 runs with no stored capture.
                testCase.TestResultObject.UpdateTestResult(TestResult.PASS);
                testCase.TestResultObject.UpdateTestDesc("Test Case is applicable to EPP5 Transmitters.");
            }
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode this method records nothing.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates only the first capture and adds sub-results under
                    // TestResultObject.
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the object's current result after its sub-results were added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else if (QIHelper._dutProfile == DutProfile.EPP5)
                {
                    // An EPP5 run with no capture becomes NR, not FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        /// <summary>
        /// Sub-results are added to qITest one by one as they are decided, so an exception keeps
        /// those already added.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qIPhase1750 = new QITestResult("TD 6_2_23 : Verify Power transfer Phase", 1);
                QITestResult qIVfvoltageMonitoring1750 = new QITestResult("TD 6_2_23 : Step to Target Load Power", 2);
                QITestResult qICEvalidationforTargetload = new QITestResult("TD 6_2_23 : Verify CE packets", 3);
                QITestResult qIloadVoltage = new QITestResult("TD 6_2_23 : Monitor Load Voltage", 4);
                // If no power transfer phase with the 8.7 ohm load is found, only sub-result 1 is
                // added, as NR.
                QIPhaseControl qiphase1750 = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, 0, 70, 8.7);
                if (qiphase1750 != null)
                {

                    qIPhase1750.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIPhase1750);

                    //validateMsg in range
                    List<AssersionMsg> _fwv2MsgsInRange = qIvalidationhelper.FWassersionMsgs.FindAll(x => x.dStartTime > qiphase1750.qIMsgs.First().dStartTime);

                    //Validate Load Switching to 8.7 ohms
                    AssersionMsg qIResponseTime = m_ObjComm.objhelper.GetloadMessage(_fwv2MsgsInRange, 8.7, EloadMode.TIME, -1);
                    // The load-switch message is searched among assertion messages starting
                    // strictly after the phase's first message. If none is found, sub-result 2 is
                    // NR and sub-results 3 and 4 are not added.
                    if (qIResponseTime != null)
                    {
                        //readings
                        double dVfVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RTMeasType.VF, qIResponseTime.dStartTime, 0.001);
                        double dVvrecAvg = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RTMeasType.VR, qIResponseTime.dStartTime, 0.001);

                        qIVfvoltageMonitoring1750.UpdateTestResult(TestResult.PASS);
                        qIVfvoltageMonitoring1750.UpdateTestDesc("TPR_1F Switched its load to 8.7ohms at " + ModuleHelper.FormatTime(qIResponseTime.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qIVfvoltageMonitoring1750, qIResponseTime.GlobalPktIndex, qIResponseTime.dStartTime, qIResponseTime.dStopTime);
                        // Records the load resistance against the switch time string.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", qIResponseTime.dStartTime.ToString(), "8.7", Measurement_Unit.OHM, "None"));
                        qITest.AddTest(qIVfvoltageMonitoring1750);

                        //Message count validation
                        List<QIMsg> qiCEMsgs = ObjComm.objhelper.GetCEMsgswithExpectedValues(qiphase1750.qIMsgs, qiphase1750.qIMsgs.First().iMsgInd, new List<int> { -1, 0, 1 }, 40);
                        // Fewer than 40 matches, for example 39, gives NR rather than FAIL.
                        if (qiCEMsgs.Count >= 40)
                        {
                            qICEvalidationforTargetload.UpdateTestResult(TestResult.PASS);
                            qICEvalidationforTargetload.UpdateTestDesc("Tester sent 40 CE packets containing -1,0,1");
                            ModuleHelper.Map_TestResult_Index_Timing(qICEvalidationforTargetload, qiCEMsgs.First().GlobalPktIndex, qiCEMsgs.First().dStartTime, qiCEMsgs.Last().dStopTime);
                        }
                        else
                        {
                            qICEvalidationforTargetload.UpdateTestResult(TestResult.NR);
                            qICEvalidationforTargetload.UpdateTestDesc("Tester unable to send atleast 40 CE packets containing -1,0,1");
                        }
                        qITest.AddTest(qICEvalidationforTargetload);

                        double dCompValue = 0;
                        // Finds the first CHARGE_CONTROL assertion message, in list order, that
                        // starts strictly between the starts of the phase's first and last
                        // messages.
                        AssersionMsg qICEmsginRange = qIvalidationhelper.FWassersionMsgs.Find(x => (int)x.msgType == (int)MsgType.CHARGE_CONTROL &&
                        x.dStartTime < qiphase1750.qIMsgs.Last().dStartTime && x.dStartTime > qiphase1750.qIMsgs.First().dStartTime);

                        if (qICEmsginRange != null)
                        {
                            // A window under 120 gives NR, which only a FAIL from the loop below
                            // overwrites.
                            if (qiphase1750.qIMsgs.Last().dStopTime - qICEmsginRange.dStartTime < 120)
                            {
                                // Boundary example: a last stop at 500 and a CHARGE_CONTROL start
                                // at 380 give exactly 120, so this branch is skipped.
                                qIloadVoltage.UpdateTestResult(TestResult.NR);
                                qIloadVoltage.UpdateTestDesc("BSUT detached while regulating voltage in final step");
                            }

                            // Checks only the phase's CE packets that start after the
                            // CHARGE_CONTROL message.
                            List<QIMsg> list = qiphase1750.qIMsgs.FindAll(x => x.msgType == MsgType.ControlError && x.dStartTime > qICEmsginRange.dStartTime);
                            foreach (QIMsg item in list)
                            {
                                // VR is read 0.1 after each packet's stop time.
                                dCompValue = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RTMeasType.VR, item.dStopTime + 0.1, 0.01);
                                // The first reading above 7.5, such as 7.6, sets FAIL and ends the
                                // loop; exactly 7.5 passes.
                                if (dCompValue > 7.5)
                                {
                                    qIloadVoltage.UpdateTestDesc("BSUT exceeded 7.5V measured Vr is " + dCompValue.ToString("0.0000") + "V" + " at " + ModuleHelper.FormatTime(item.dStopTime + 0.1));
                                    qIloadVoltage.UpdateTestResult(TestResult.FAIL);
                                    ModuleHelper.Map_TestResult_Index_Timing(qIloadVoltage, item.GlobalPktIndex, item.dStartTime, item.dStopTime);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", item.dStopTime.ToString(), dCompValue.ToString(), Measurement_Unit.VOLT, "None"));
                                    break;
                                }
                            }
                            // Reaching this point without FAIL and with a full window gives PASS;
                            // an empty list throws at Last() and goes to the
                            // catch.
                            if (qIloadVoltage.TestResult != TestResult.FAIL && qiphase1750.qIMsgs.Last().dStopTime - qICEmsginRange.dStartTime >= 120)
                            {
                                qIloadVoltage.UpdateTestResult(TestResult.PASS);
                                qIloadVoltage.UpdateTestDesc("BSUT does not exceeded 7.5V in Step5.");
                                // Without a break, dCompValue holds the reading after the final CE
                                // packet, which is logged at that packet's stop time plus 0.1.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (list.Last().dStopTime + 0.1).ToString(), dCompValue.ToString(), Measurement_Unit.VOLT, "None"));
                            }
                        }
                        else
                        {
                            // No CHARGE_CONTROL message inside the phase gives NR for sub-result
                            // 4.
                            qIloadVoltage.UpdateTestResult(TestResult.NR);
                            qIloadVoltage.UpdateTestDesc("TPR unable to send CE's with (0 ~ 3) for attempting Ul");
                        }
                        // After a found load switch, sub-result 4 is added whatever state it ended
                        // in.
                        qITest.AddTest(qIloadVoltage);
                    }
                    else
                    {
                        qIVfvoltageMonitoring1750.UpdateTestResult(TestResult.NR);
                        qIVfvoltageMonitoring1750.UpdateTestDesc("TPR_1F unable to switch its load to 8.7 ohms.verify setup and re-run.");
                        qITest.AddTest(qIVfvoltageMonitoring1750);
                    }
                }
                else
                {
                    qIPhase1750.UpdateTestResult(TestResult.NR);
                    // The phase sub-result is the only one added on this path.
                    qIPhase1750.UpdateTestDesc("Power Transmitter not entered into power transfer phase.");
                    qITest.AddTest(qIPhase1750);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the test id, leaving the result as far as it was built.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE, testCase.TestId + "  --> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Builds the expectation that waitforvalidMsgs checks in ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgs = new List<StatusMessageElement>();

            // ControlError element with flag false and position 1, with texts for the received and
            // not-yet-received states.
            StatusMessageElement qIElement1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Search_String);
            qIElement1.strReceivedExpData = "Tester established Communication with BSUT, Monitor Load voltage.";
            qIElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            msgs.Add(qIElement1);
            // The count passed, 1, matches the single element.
            return new StatusMessage(msgs, 1);
        }
    }
}
