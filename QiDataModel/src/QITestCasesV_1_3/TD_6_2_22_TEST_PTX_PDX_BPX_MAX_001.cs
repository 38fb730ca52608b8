/*
 * Runs and judges a power-transfer test at an 8.7 ohm load on the TPR coil. ExecuteTestcase drives
 * the tester through one session and stores the captured messages as a QIvalidationhelper in
 * qIvalidationhelpers. ValidateTest later reads that capture, so ExecuteTestcase must run first or
 * validation reports NR. Validation checks, in order, that a power transfer phase with the 8.7 ohm
 * load exists, that the load switch appears, that at least 40 CE packets carry -1, 0 or 1, and
 * that the VR reading after each later CE packet stays at or below 7.5. AddStatusMsgs supplies the
 * messages that the wait step in ExecuteTestcase looks for.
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
    /// An instance keeps its own capture list, so a freshly built instance has nothing to validate
    /// until ExecuteTestcase has run on it.
    /// </summary>
    class TD_6_2_22_TEST_PTX_PDX_BPX_MAX_001 : iTestCase
    {
        #region Variable Declaration
        /// <summary>
        /// Tester communication object from the static factory in the constructor; ObjComm exposes
        /// the same field, so replacing it through the property also changes what validation uses.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Stays null until a caller assigns testCase; every public method except AddStatusMsgs
        /// dereferences it, so it must be set first.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// ExecuteTestcase appends one capture per selected run, but ValidateTest reads only index
        /// 0.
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
        /// Builds the capture list empty, so the Count check in ValidateTest gives NR if no run was
        /// captured.
        /// </summary>
        public TD_6_2_22_TEST_PTX_PDX_BPX_MAX_001()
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
            // Never changed below; the outcome is written to testCase.TestResultObject, so callers
            // always receive false here.
            bool result = false;
            #region Start Service
            // The service starts before the selection check and stops after it, so it runs even
            // when the test is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString());
            #endregion Start Service

            if (testCase.TestResultObject.m_IsSelected)
            {
                FWAppObj.FWHost.ShowMessage("If PT has External Power Supply, ensure to apply 10w or more rated external power.", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // Setup order: clear the previous case, select the TPR coil and enable fixed slow
                // CE increments, then StartTestCase_V_1_3 begins the session for this case in
                // section A15.
                ObjComm.objTester.ClearPrevTestCase();
                ObjComm.objTester.CoilSelection(CoilType.TPR_COIL);
                ObjComm.objTester.CEFixedSlowIncreamenetEnable(true);
                ObjComm.StartTestCase_V_1_3(23, CoilType.TPR_COIL, SectionID.QI_SectionA15);
                ObjComm.Pol_UserInteractions(TestAction.START, CoilType.PRMC_COIL);
                // WaitFor(500) separates the START and STOP user interactions.
                ObjComm.WaitFor(500);
                ObjComm.Pol_UserInteractions(TestAction.STOP, CoilType.TPR_COIL);

                // Blocks until the status messages built by AddStatusMsgs are seen, bounded by the
                // ten-minute timing parameter.
                ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._10_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                // The stored capture is tagged with the TPR coil and no compliance subtest, and
                // this is what the validation overload later reads.
                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_COIL));
            }

            // Runs whether or not the test was selected, so the slow-increment mode is switched
            // off before the service stops.
            ObjComm.objTester.CEFixedSlowIncreamenetEnable(false);
            #region Stop Service
            ObjComm.Stop_Service(testCase.TestId.ToString());
            #endregion Stop Service
            return result;
        }

        public bool ValidateTest()
        {
            bool result = false;
            // In manual mode nothing is recorded here.
            if (!ModuleHelper.IsManualMode)
            {
                if (qIvalidationhelpers.Count > 0)
                {
                    // Validates only the first stored capture and fills the sub-results under
                    // TestResultObject.
                    ValidateTest(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Re-applies the result already held by the object after its sub-results were
                    // added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // With no capture the whole test is marked NR, not FAIL.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NR);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            return result;
        }
        /// <summary>
        /// Adds up to four numbered sub-results to qITest, and each is added as soon as it is
        /// decided. An exception therefore keeps the earlier ones and drops the rest.
        /// </summary>
        public bool ValidateTest(QITestResult qITest, QIvalidationhelper qIvalidationhelper)
        {
            bool result = false;
            try
            {
                QITestResult qIPhase1750 = new QITestResult("TD 6_2_22 : Verify Power transfer Phase", 1);
                QITestResult qIVfvoltageMonitoring1750 = new QITestResult("TD 6_2_22 : Step to Target Load Power", 2);
                QITestResult qICEvalidationforTargetload = new QITestResult("TD 6_2_22 : Verify CE packets", 3);
                QITestResult qIloadVoltage = new QITestResult("TD 6_2_22 : Monitor Load Voltage", 4);


                // Looks up the power transfer phase with the 8.7 ohm load; if none is found, only
                // sub-result 1 is added, as NR.
                QIPhaseControl qiphase1750 = m_ObjComm.objhelper.GetExpectedQIphaseWithLoad(qIvalidationhelper, Phase_Type.Power_Transfer_Phase, 0, 70, 8.7);
                if (qiphase1750 != null)
                {
                    qIPhase1750.UpdateTestResult(TestResult.PASS);
                    qITest.AddTest(qIPhase1750);

                    //validateMsg in range
                    List<AssersionMsg> _fwv2MsgsInRange = qIvalidationhelper.FWassersionMsgs.FindAll(x => x.dStartTime > qiphase1750.qIMsgs.First().dStartTime);

                    //Validate Load Switching to 8.7 ohms
                    AssersionMsg qIResponseTime = m_ObjComm.objhelper.GetloadMessage(_fwv2MsgsInRange, 8.7, EloadMode.TIME, -1);
                    // qIResponseTime comes from GetloadMessage over assertion messages that start
                    // strictly after the phase's first message. If it is null, sub-result 2
                    // becomes NR and sub-results 3 and 4 are never added.
                    if (qIResponseTime != null)
                    {
                        //readings
                        double dVfVoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RTMeasType.VF, qIResponseTime.dStartTime, 0.001);
                        double dVvrecAvg = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RTMeasType.VR, qIResponseTime.dStartTime, 0.001);

                        qIVfvoltageMonitoring1750.UpdateTestResult(TestResult.PASS);
                        qIVfvoltageMonitoring1750.UpdateTestDesc("TPR_1B Switched its load to 8.7ohms at " + ModuleHelper.FormatTime(qIResponseTime.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(qIVfvoltageMonitoring1750, qIResponseTime.GlobalPktIndex, qIResponseTime.dStartTime, qIResponseTime.dStopTime);
                        // Records the load resistance with the switch time as its timestamp
                        // string.
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", qIResponseTime.dStartTime.ToString(), "8.7", Measurement_Unit.OHM, "None"));
                        qITest.AddTest(qIVfvoltageMonitoring1750);

                        //Message count validation
                        List<QIMsg> qiCEMsgs = ObjComm.objhelper.GetCEMsgswithExpectedValues(qiphase1750.qIMsgs, qIResponseTime.iMsgInd, new List<int> { -1, 0, 1 }, 40);

                        // The CE search starts at the load-switch message index. For example, 39
                        // matching packets gives NR, not FAIL.
                        if (qiCEMsgs.Count >= 40)
                        {
                            qICEvalidationforTargetload.UpdateTestResult(TestResult.PASS);
                            qICEvalidationforTargetload.UpdateTestDesc("Tester sent 40 CE packets containing -1,0,1");
                            // Maps the sub-result to the span from the first to the last counted
                            // packet.
                            ModuleHelper.Map_TestResult_Index_Timing(qICEvalidationforTargetload, qiCEMsgs.First().GlobalPktIndex, qiCEMsgs.First().dStartTime, qiCEMsgs.Last().dStopTime);
                        }
                        else
                        {
                            qICEvalidationforTargetload.UpdateTestResult(TestResult.NR);
                            qICEvalidationforTargetload.UpdateTestDesc("Tester unable to send atleast 40 CE packets containing -1,0,1");
                        }
                        qITest.AddTest(qICEvalidationforTargetload);


                        double dCompValue = 0;
                        // Takes the first CHARGE_CONTROL assertion message in list order whose
                        // start lies strictly between the starts of the phase's first and last
                        // messages.
                        AssersionMsg qICEmsginRange = qIvalidationhelper.FWassersionMsgs.Find(x => (int)x.msgType == (int)MsgType.CHARGE_CONTROL &&
                        x.dStartTime < qiphase1750.qIMsgs.Last().dStartTime && x.dStartTime > qiphase1750.qIMsgs.First().dStartTime);

                        if (qICEmsginRange != null)
                        {
                            // Less than 120 time units between that message and the end of the
                            // phase marks NR, but the loop below can still turn it into FAIL.
                            bool bDetached = false;
                            // Example: the last message stops at 500 and CHARGE_CONTROL starts at
                            // 420, so 80 < 120 and bDetached is set.
                            if (qiphase1750.qIMsgs.Last().dStopTime - qICEmsginRange.dStartTime < 120)
                            {
                                bDetached = true;
                                qIloadVoltage.UpdateTestResult(TestResult.NR);
                                qIloadVoltage.UpdateTestDesc("BSUT detached while regulating voltage in final step");
                            }

                            // Only CE packets of the phase that start after the CHARGE_CONTROL
                            // message are checked.
                            List<QIMsg> list = qiphase1750.qIMsgs.FindAll(x => x.msgType == MsgType.ControlError && x.dStartTime > qICEmsginRange.dStartTime);
                            foreach (QIMsg item in list)
                            {
                                // VR is sampled 0.1 after each packet's stop time.
                                dCompValue = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)RTMeasType.VR, item.dStopTime + 0.1, 0.01);
                                // A reading of 7.6 fails and stops the loop at that packet, while
                                // exactly 7.5 does not fail.
                                if (dCompValue > 7.5)
                                {
                                    qIloadVoltage.UpdateTestDesc("BSUT exceeded 7.5V measured Vr is " + dCompValue.ToString("0.0000") + "V" + " at " + ModuleHelper.FormatTime(item.dStopTime + 0.1));
                                    qIloadVoltage.UpdateTestResult(TestResult.FAIL);
                                    ModuleHelper.Map_TestResult_Index_Timing(qIloadVoltage, item.GlobalPktIndex, item.dStartTime, item.dStopTime);
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", item.dStopTime.ToString(), dCompValue.ToString(), Measurement_Unit.VOLT, "None"));
                                    break;
                                }
                            }
                            // PASS is not given when the 120 check above set NR.
                            if (!bDetached && qIloadVoltage.TestResult != TestResult.FAIL)
                            {
                                qIloadVoltage.UpdateTestResult(TestResult.PASS);
                                qIloadVoltage.UpdateTestDesc("BSUT does not exceeded 7.5V in Step5.");
                                // The measurement is recorded only when a CE packet followed the
                                // CHARGE_CONTROL message.
                                // dCompValue is the last sample taken.
                                if (list.Count > 0)
                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (list.Last().dStopTime + 0.1).ToString(), dCompValue.ToString(), Measurement_Unit.VOLT, "None"));
                            }
                        }
                        else
                        {
                            // With no CHARGE_CONTROL message inside the phase, sub-result 4 is NR.
                            qIloadVoltage.UpdateTestResult(TestResult.NR);
                            qIloadVoltage.UpdateTestDesc("TPR unable to send CE's with (0 ~ 3) for attempting Ul");
                        }
                        // Once the load switch is found, sub-result 4 is added on every path,
                        // whatever state it ends in.
                        qITest.AddTest(qIloadVoltage);
                    }
                    else
                    {
                        qIVfvoltageMonitoring1750.UpdateTestResult(TestResult.NR);
                        qIVfvoltageMonitoring1750.UpdateTestDesc("TPR_1B unable to switch its load to 8.7 ohms.verify setup and re-run.");
                        qITest.AddTest(qIVfvoltageMonitoring1750);
                    }
                }
                else
                {
                    qIPhase1750.UpdateTestResult(TestResult.NR);
                    qIPhase1750.UpdateTestDesc("BSUT could not enter into Power Transfer Phase with minimum CE packets and unable to switch to Target load power, Verify the setup and rerun");
                    qITest.AddTest(qIPhase1750);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the test id; the result stays as far as it had been
                // built.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DEBUG_MODE, testCase.TestId + "  --> ValidateTest()" + ex);
            }
            return result;
        }
        /// <summary>
        /// Builds the status expectations that waitforvalidMsgs watches during ExecuteTestcase.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgs = new List<StatusMessageElement>();
            // ControlError element with flag false and position 1; the two strings are the texts
            // for received and not-yet-received.
            StatusMessageElement qIElement1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.Search_String);
            qIElement1.strReceivedExpData = "Tester established Communication with BSUT, Monitor Load voltage.";
            qIElement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgs.Add(qIElement1);
            // POWER_TRANSFER_SETTING element with flag true and position 2, carrying the 8.7 ohm
            // load that the validation also looks for.
            StatusMessageElement qIElement2 = new StatusMessageElement(MsgType.POWER_TRANSFER_SETTING, true, 2, MsgDecodedEnum.Search_String);
            qIElement2.EloadinOhms = 8.7;
            qIElement2.strReceivedExpData = "Tester draws Load of 8.7 ohms.";
            msgs.Add(qIElement2);
            // The count passed, 2, matches the two elements added.
            return new StatusMessage(msgs, 2);
        }
    }
}
