/*
 * Runs and then grades one extended-profile power test at a 12 V coil setting. ExecuteTestcase
 * drives the tester through a load staircase from 240 ohms down to 12 ohms and stores the captured
 * messages; ValidateTest later reads that capture back to grade it. The two methods share the
 * tester object in m_ObjComm and the list of captured message sets, so ExecuteTestcase has to run
 * before ValidateTest for any sub-test to be graded. Grading first finds the power-transfer window
 * with GetAppropiatePhasepackets. For each load it checks the load assertion, records power and
 * resistance, and checks control errors against the previous load. It ends by requiring a run of
 * small control errors after the final load and a rectified voltage between 11.4 and 12.6 V.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TeldeVio;
using AppFrameWork;
using System.Runtime.Serialization.Json;
using QiDataModel;
using QiDataModel.QITestCases;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Class for Test case 1 of QI Validation test 5.4.1
    /// </summary>
    public class TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_12W_TC1 : iTestCase
    {
        #region Local Variables

        /// <summary>
        /// Tester communication object, filled by the constructor and replaceable through ObjComm.
        /// ExecuteTestcase uses it through the property and ValidateSubtestEPP3 uses the field
        /// directly, so any replacement has to happen before either method runs.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Details of the running test, supplied from outside through testCase. ExecuteTestcase
        /// reads its TestId and TestResultObject without a null check, so it must be assigned
        /// before execution.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Message sets captured by ExecuteTestcase, one entry per selected and applicable run.
        /// ValidateTest reads only the first entry and treats an empty list as meaning nothing was
        /// captured.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Constructor

        /// <summary>
        /// Leaves the capture list empty until ExecuteTestcase adds to it, which is what lets
        /// ValidateTest tell a captured run from a skipped or not-applicable one.
        /// </summary>
        public TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_12W_TC1()
        {
            // The false flag is passed straight to the factory; its effect is decided inside
            // QI_TesterCommCfg.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #endregion

        #region iTestCase Members

        /// <summary>
        /// TestCase or Subtest details
        /// </summary>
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

        /// <summary>
        /// Object to Driver functionality
        /// </summary>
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

        /// <summary>
        /// Exposes the capture list to callers. If null is assigned here, ExecuteTestcase throws
        /// when it adds a capture. ValidateTest's read of Count would also throw, and its catch
        /// block reports that as a non-conformance.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Execute test case
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // bRetVal is never changed, so this method returns false on every path; the outcome is
            // written to the test's result object instead.
            bool bRetVal = false;
            // Only extended-profile devices are exercised. Any other profile is marked PASS with a
            // not-applicable description and captures nothing. Because ValidateTest's no-capture
            // branch only acts when the result is not PASS, that result survives validation.
            if (QIHelper._dutProfile == DutProfile.Extended)
            {
                // The cast truncates before the comparison, so a potential power of 4.9 becomes 4
                // and takes the not-applicable branch, while 5.0 or more runs the test.
                if ((int)ModuleHelper.potentialPower >= 5)   // 5W BSUT can't complete the negotiation if we apply 12V
                {
                    // Start_Service and Stop_Service bracket the run with the same TestId.
                    // Stop_Service is reached whether or not the test is selected.
                    ObjComm.Start_Service(testObj.TestId);
                    // An unselected test still starts and stops the service but adds no capture,
                    // so ValidateTest falls into its no-capture branch for it.
                    if (testCase.TestResultObject.m_IsSelected == true)
                    {
                        // Starts the tester at the 12 V coil setting, passing 27, 9 and three true
                        // flags; their meaning lies inside StartTestCase.
                        ObjComm.StartTestCase(27, 9, CoilType.V_12, true, true, true);
                        // The dependent-device prompt is given at the 5 V setting first, then
                        // after a WaitFor(500) pause the base device detection prompt at 12 V.
                        ObjComm.Pol_UserInteractions(TestAction.Verify_dependantDUC, CoilType.V_5, true);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions(TestAction.Verify_BaseDUTDetection, CoilType.V_12);

                        // Waits for the status messages built by AddStatusMsgs_MP1C, using 10, the
                        // five-minute timing parameter and the firmware message count as its
                        // limits. The status list's load order has to match the loads that
                        // ValidateSubtestEPP3 later searches for.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1C());

                        // A skip raised during the wait marks the result DRIVER_SKIPPED_TEST, but
                        // the capture below is still stored. ValidateTest turns that skipped
                        // result into DRIVER_TEST_ABORT instead of grading the capture.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.DRIVER_SKIPPED_TEST);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // Stores the collected messages with no compliance sub-test and the 12 V
                        // coil tag. ValidateSubtestEPP3 later reads this entry's phase list,
                        // assertion list, Qi message list and full message list.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE,CoilType.V_12));
                    }
                    ObjComm.Stop_Service(testObj.TestId);
                }
                else
                {
                    // Devices below the power threshold are marked PASS rather than failed, so the
                    // empty capture list does not turn into a non-conformance in ValidateTest.
                    testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 12W", -1);
                }
            }
            else
            {
                // Same PASS-with-description handling as the low-power branch, here for devices
                // whose profile is not extended.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            return bRetVal;
        }

        /// <summary>
        /// Validate the test case results
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // bRetVal is never changed, so this returns false on every path; the grading is
            // written into testCase.TestResultObject.
            bool bRetVal = false;
            try
            {
                // A non-empty list means ExecuteTestcase reached the capture step for a selected,
                // applicable test. Only entry 0 is graded, even if repeated executions have added
                // more.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult objResult = testCase.TestResultObject;
                    // A skipped run is reported as an abort and its capture is not inspected at
                    // all; every other captured run goes to ValidateSubtestEPP3 with the first
                    // entry.
                    if (objResult.TestResult == TestResult.DRIVER_SKIPPED_TEST)
                        objResult.TestResult = TestResult.DRIVER_TEST_ABORT;
                    else
                        ValidateSubtestEPP3(objResult, qIvalidationhelpers[0]);
                }
                else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                {
                    // Reached when nothing was captured and the result is not PASS, for example an
                    // unselected test. The not-applicable paths set PASS earlier, so they skip
                    // this branch and keep their result.
                    testCase.TestResultObject.UpdateTestResult(TestResult.NON_CONFORMANCE);
                    testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while grading becomes a non-conformance whose description
                // carries the exception text. Sub-tests already added to the result before the
                // throw stay on it.
                testCase.TestResultObject.UpdateTestResult(TestResult.NON_CONFORMANCE);
                testCase.TestResultObject.UpdateTestDesc("Validation could not be completed: " + ex.Message, -1);
            }
            return bRetVal;
        }
        #endregion

        #region Additional Functions
        /// <summary>
        /// Grades one capture into sub-tests on testobj. It first checks communication at 12 V and
        /// entry into power transfer. Then, for each load from 240 down to 12 ohms, it checks the
        /// load assertion and the control errors between that load and the previous one. Last come
        /// the control-error run and rectified voltage after 12 ohms. A missing load fails its own
        /// sub-test and the control-error checks that involve it, while the other steps are still
        /// graded. bRetVal is never changed, so this returns false.
        /// </summary>
        public bool ValidateSubtestEPP3(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool bRetVal = false;
            // All sub-tests are created up front with fixed numbers 1 to 21. The numbers follow
            // the load sequence, but the sub-tests are handed to testobj in a different order, set
            // by the AddTest calls below.
            QITestResult subTestResult_1 = new QITestResult("TD 5_4_1_#MP1C : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            QITestResult subTestResult_2 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 240ohms_Load ", 2);
            QITestResult subTestResult_3 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 120ohms_Load", 3);
            QITestResult subTestResult_4 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 82ohms_Load", 4);
            QITestResult subTestResult_5 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 42ohms_Load", 5);
            QITestResult subTestResult_6 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 27ohms_Load", 6);
            QITestResult subTestResult_7 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 20ohms_Load", 7);
            QITestResult subTestResult_8 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 16ohms_Load", 8);
            QITestResult subTestResult_9 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 14.4ohms_Load", 9);
            QITestResult subTestResult_10 = new QITestResult("TD 5_4_1_#MP1C : Set TPR to 12ohms_Load", 10);
            // Sub-test 11 holds the rectified-voltage verdict, filled only on the path where a
            // good control-error run follows the 12 ohm load.
            QITestResult subTestResult_11 = new QITestResult("TD 5_4_1_#MP1C : Measure rectified voltage Vr", 11);
            QITestResult subTestResult_12 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 12);
            QITestResult subTestResult_13 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 13);
            QITestResult subTestResult_14 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 14);
            QITestResult subTestResult_15 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 15);
            QITestResult subTestResult_16 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 16);
            QITestResult subTestResult_17 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 17);
            QITestResult subTestResult_18 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 18);
            QITestResult subTestResult_19 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets", 19);
            // Sub-test 20 covers the control-error run after the final 12 ohm load. Sub-test 21
            // covers the control errors from the calibration load command up to the 240 ohm
            // assertion.
            QITestResult subTestResult_20 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets after applying 12 ohms", 20);
            QITestResult subTestResult_21 = new QITestResult("TD 5_4_1_#MP1C :Verify control error packets before applying 240 ohms", 21);
            // Checks the phase list for a 12 V link with 5 and true as the other arguments. If
            // this fails, only sub-test 1 is reported and none of the load steps are graded.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(subTestResult_1, QiPktData.QIPhaseControl, 12,5, true))
            {
                testobj.AddTest(subTestResult_1);
                // Looks for a power-transfer phase with 0 and 70 as bounds and CONFIGURATION_1 as
                // the message type. A null result means no matching power-transfer phase was
                // captured.
                QIPhaseControl power_trans_phase = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.TRANSFER_POWER, 0, 70, MsgType.CONFIGURATION_1);
                if (power_trans_phase != null)
                {
                    // Takes the messages from the power-transfer phase that follows the final 12
                    // ohm assertion and spans at least 27 in the capture's time units (30 less 10
                    // percent). An empty list is reported as the device removing power before the
                    // final load.
                    List<iMsg> validationpackets = GetAppropiatePhasepackets(QiPktData, 12, 30);

                    if (validationpackets.Count > 0)
                    {
                        // ce_msgs keeps only Qi1-category messages, so the load-to-load
                        // control-error checks ignore firmware assertions and any other category
                        // in the window.
                        List<QIMsg> ce_msgs = new List<QIMsg>();
                        foreach (iMsg im in validationpackets)
                        {
                            if (im.msgCategory == MsgCategory.Qi1)
                                ce_msgs.Add((QIMsg)im);
                        }
                        // Firmware assertions mark the tester's load changes, and every load
                        // search below runs over this list. The cast assumes each FW_Assert
                        // message is an AssersionMsg; if not, the exception ends up in
                        // ValidateTest's catch.
                        List<AssersionMsg> assersions = validationpackets.FindAll(x => x.msgCategory == MsgCategory.FW_Assert).Cast<AssersionMsg>().ToList();
                        // The 240 ohm search is the only one without a previous-load argument,
                        // because it is the first step of the staircase.
                        AssersionMsg asr240ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 240, EloadMode.Apply);
                        if (asr240ohms != null)
                        {
                            // Both averages start 1.0 after the assertion and cover 0.5, on
                            // channels 3 and 2. Their product is reported as the measured power;
                            // for example, averages of 2 and 12 show 24 formatted as power.
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr240ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr240ohms.dStartTime + 1.0, 0.5);

                            subTestResult_2.UpdateTestResult(TestResult.PASS);
                            subTestResult_2.UpdateTestDesc("TPR_MP1C Switched its load to 240ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr240ohms.dStartTime + 1.0, Units.Base), -1);
                            // Links the sub-test to the assertion's packet index and start and
                            // stop times, so the result points at the load event in the capture.
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_2, asr240ohms.GlobalPktIndex, asr240ohms.dStartTime, asr240ohms.dStopTime);
                            // Adds a load-resistance measurement keyed by the assertion's start
                            // time. Every later load step repeats this pattern with its own ohm
                            // value.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr240ohms.dStartTime.ToString(), "240", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            // A load that was not found is graded NON_CONFORMANCE, but the next
                            // steps still run, each with its own search.
                            subTestResult_2.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_2.UpdateTestDesc("TPR_MP1C could not switched its load to 240ohms.verify setup and re-run.", -1);
                        }
                        // Sub-tests 2 to 10 are added straight after their own load step, so they
                        // appear in load order ahead of the control-error group.
                        testobj.AddTest(subTestResult_2);
                        // endload is passed to the calibration command search below. It stays 12
                        // unless a CONFIGURATION_2 packet in the capture brings half of its
                        // field-11 power under 12.
                        double endload = 12;
                        // When the capture contains a CONFIGURATION_2 packet, its field 11
                        // supplies the maximum power that decides the end load.
                        QIMsg calibrationmsgs = QiPktData.qIMsgs.Find(x => ((int)x.msgType == (int)MsgType.CONFIGURATION_2));
                        // max_power becomes 0 when no CONFIGURATION_2 packet exists, but that 0 is
                        // never used, because the condition below also requires the packet.
                        double max_power = calibrationmsgs == null ? 0 : m_ObjComm.objhelper.GetQIdecodedElement(calibrationmsgs.iMsgElements, MsgDecodedEnum.CONFIGURATION_2_Field_11).DecodedVal;
                        // Half of max_power is compared with 12, so a field value of 24 or more
                        // keeps the default end load of 12.
                        if (calibrationmsgs != null && (max_power / 2) < 12)
                        {
                            // endload = V squared divided by half of max_power, with V parsed from
                            // the 12 V coil enum's text. If that text is "12" and max_power is 20,
                            // endload = 144 / 10 = 14.4 ohms.
                            endload = Math.Pow(Double.Parse(EnumHelper.GetCoilVoltageFromEnum(CoilType.V_12)), 2) / (max_power / 2);
                        }
                        // Searches the full assertion list, passing its count together with 240,
                        // endload and 2, for the calibration load command that sub-test 21 starts
                        // from.
                        AssersionMsg cmdload = m_ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 240, endload, 2);
                        if (cmdload != null)
                        {
                            if (asr240ohms != null)
                            {
                                // Sub-test 21 is checked against every Qi message in the capture,
                                // not the Qi1-only ce_msgs list, between the calibration command
                                // and the 240 ohm assertion.
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_21, QiPktData.qIMsgs, cmdload, asr240ohms);
                            }
                            else
                            {
                                // This message is used only when the calibration command was
                                // found. If the command is also missing, the calibration message
                                // below is reported instead.
                                subTestResult_21.UpdateTestDesc("Load 240ohms was not applied", -1);
                                subTestResult_21.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_21.UpdateTestDesc("Calibration load was not applied", -1);
                            subTestResult_21.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        // Each later search passes the previous load as a fourth argument: 240
                        // here, then 120, 82, 42, 27, 20, 16 and 14.4 for the following steps.
                        AssersionMsg asr120ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 120, EloadMode.Apply,240);
                        if (asr120ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr120ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr120ohms.dStartTime + 1.0, 0.5);

                            subTestResult_3.UpdateTestResult(TestResult.PASS);
                            subTestResult_3.UpdateTestDesc("TPR_MP1C Switched its load to 120ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr120ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_3, asr120ohms.GlobalPktIndex, asr120ohms.dStartTime, asr120ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr120ohms.dStartTime.ToString(), "120", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_3.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_3.UpdateTestDesc("TPR_MP1C could not switched its load to 120ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_3);
                        // Control errors between two loads are graded only when both assertions
                        // were found. If both are missing, the earlier load is named. For example,
                        // with 240 missing and 120 present, the description reads that 240 ohms
                        // was not applied.
                        if(asr240ohms!=null)
                        {
                            if(asr120ohms!=null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_12, ce_msgs, asr240ohms, asr120ohms);
                            }
                            else
                            {
                                subTestResult_12.UpdateTestDesc("Load 120ohms was not applied", -1);
                                subTestResult_12.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_12.UpdateTestDesc("Load 240ohms was not applied", -1);
                            subTestResult_12.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        AssersionMsg asr82ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 82, EloadMode.Apply, 120);
                        if (asr82ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr82ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr82ohms.dStartTime + 1.0, 0.5);

                            subTestResult_4.UpdateTestResult(TestResult.PASS);
                            subTestResult_4.UpdateTestDesc("TPR_MP1C Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr82ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_4, asr82ohms.GlobalPktIndex, asr82ohms.dStartTime, asr82ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr82ohms.dStartTime.ToString(), "82", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_4.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_4.UpdateTestDesc("TPR_MP1C could not switched its load to 82ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_4);
                        // Sub-test 13 pairs 120 and 82 ohms using the same rule: the earlier load
                        // is checked first and named if absent.
                        if (asr120ohms != null)
                        {
                            if (asr82ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_13, ce_msgs, asr120ohms, asr82ohms);
                            }
                            else
                            {
                                subTestResult_13.UpdateTestDesc("Load 82ohms was not applied", -1);
                                subTestResult_13.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_13.UpdateTestDesc("Load 120ohms was not applied", -1);
                            subTestResult_13.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }

                        AssersionMsg asr42ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 42, EloadMode.Apply, 82);
                        if (asr42ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr42ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr42ohms.dStartTime + 1.0, 0.5);
                            subTestResult_5.UpdateTestResult(TestResult.PASS);
                            subTestResult_5.UpdateTestDesc("TPR_MP1C Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr42ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_5, asr42ohms.GlobalPktIndex, asr42ohms.dStartTime, asr42ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr42ohms.dStartTime.ToString(), "42", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_5.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_5.UpdateTestDesc("TPR_MP1C could not switched its load to 42ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_5);
                        // Sub-test 14 pairs 82 and 42 ohms.
                        if (asr82ohms != null)
                        {
                            if (asr42ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_14, ce_msgs, asr82ohms, asr42ohms);
                            }
                            else
                            {
                                subTestResult_14.UpdateTestDesc("Load 42ohms was not applied", -1);
                                subTestResult_14.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_14.UpdateTestDesc("Load 82ohms was not applied", -1);
                            subTestResult_14.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        AssersionMsg asr27ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 27, EloadMode.Apply, 42);
                        if (asr27ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr27ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr27ohms.dStartTime + 1.0, 0.5);
                            subTestResult_6.UpdateTestResult(TestResult.PASS);
                            subTestResult_6.UpdateTestDesc("TPR_MP1C Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr27ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_6, asr27ohms.GlobalPktIndex, asr27ohms.dStartTime, asr27ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr27ohms.dStartTime.ToString(), "27", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_6.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_6.UpdateTestDesc("TPR_MP1C could not switched its load to 27ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_6);
                        // Sub-test 15 pairs 42 and 27 ohms.
                        if (asr42ohms != null)
                        {
                            if (asr27ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_15, ce_msgs, asr42ohms, asr27ohms);
                            }
                            else
                            {
                                subTestResult_15.UpdateTestDesc("Load 27ohms was not applied", -1);
                                subTestResult_15.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_15.UpdateTestDesc("Load 42ohms was not applied", -1);
                            subTestResult_15.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        AssersionMsg asr20ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 20, EloadMode.Apply, 27);
                        if (asr20ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr20ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr20ohms.dStartTime + 1.0, 0.5);
                            subTestResult_7.UpdateTestResult(TestResult.PASS);
                            subTestResult_7.UpdateTestDesc("TPR_MP1C Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr20ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_7, asr20ohms.GlobalPktIndex, asr20ohms.dStartTime, asr20ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr20ohms.dStartTime.ToString(), "20", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_7.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_7.UpdateTestDesc("TPR_MP1C could not switched its load to 20ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_7);
                        // Sub-test 16 pairs 27 and 20 ohms.
                        if (asr27ohms != null)
                        {
                            if (asr20ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_16, ce_msgs, asr27ohms, asr20ohms);
                            }
                            else
                            {
                                subTestResult_16.UpdateTestDesc("Load 20ohms was not applied", -1);
                                subTestResult_16.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_16.UpdateTestDesc("Load 27ohms was not applied", -1);
                            subTestResult_16.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        AssersionMsg asr16ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 16, EloadMode.Apply, 20);
                        if (asr16ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr16ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr16ohms.dStartTime + 1.0, 0.5);
                            subTestResult_8.UpdateTestResult(TestResult.PASS);
                            subTestResult_8.UpdateTestDesc("TPR_MP1C Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr16ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_8, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr16ohms.dStartTime.ToString(), "16", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_8.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_8.UpdateTestDesc("TPR_MP1C could not switched its load to 16ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_8);
                        // Sub-test 17 pairs 20 and 16 ohms.
                        if (asr20ohms != null)
                        {
                            if (asr16ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_17, ce_msgs, asr20ohms, asr16ohms);
                            }
                            else
                            {
                                subTestResult_17.UpdateTestDesc("Load 16ohms was not applied", -1);
                                subTestResult_17.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_17.UpdateTestDesc("Load 20ohms was not applied", -1);
                            subTestResult_17.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        // The 14.4 ohm step is the only non-integer load. The same value is the
                        // previous-load argument for the 12 ohm search here and inside
                        // GetAppropiatePhasepackets.
                        AssersionMsg asr14ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 14.4, EloadMode.Apply, 16);
                        if (asr14ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr14ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr14ohms.dStartTime + 1.0, 0.5);
                            subTestResult_9.UpdateTestResult(TestResult.PASS);
                            subTestResult_9.UpdateTestDesc("TPR_MP1C Switched its load to 14.4ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr14ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_9, asr14ohms.GlobalPktIndex, asr14ohms.dStartTime, asr14ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr14ohms.dStartTime.ToString(), "14.4", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_9.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_9.UpdateTestDesc("TPR_MP1C could not switched its load to 14.4ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_9);
                        // Sub-test 18 pairs 16 and 14.4 ohms.
                        if (asr16ohms != null)
                        {
                            if (asr14ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_18, ce_msgs, asr16ohms, asr14ohms);
                            }
                            else
                            {
                                subTestResult_18.UpdateTestDesc("Load 14.4ohms was not applied", -1);
                                subTestResult_18.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_18.UpdateTestDesc("Load 16ohms was not applied", -1);
                            subTestResult_18.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        // Searched with 14.4 as the previous load, the same arguments
                        // GetAppropiatePhasepackets used to place the validation window.
                        AssersionMsg asr12ohms = m_ObjComm.objhelper.GetloadMessage(assersions, 12, EloadMode.Apply, 14.4);
                        if (asr12ohms != null)
                        {
                            double power = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr12ohms.dStartTime + 1.0, 0.5);
                            double volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr12ohms.dStartTime + 1.0, 0.5);
                            subTestResult_10.UpdateTestResult(TestResult.PASS);
                            subTestResult_10.UpdateTestDesc("TPR_MP1C Switched its load to 12ohms. Measured power is :" + ModuleHelper.FormatPower((power * volt), Units.Base) + "Measured at:" + ModuleHelper.FormatTime(asr12ohms.dStartTime + 1.0, Units.Base), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(subTestResult_10, asr12ohms.GlobalPktIndex, asr12ohms.dStartTime, asr12ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr12ohms.dStartTime.ToString(), "12", Measurement_Unit.Ohm, "None"));
                        }
                        else
                        {
                            subTestResult_10.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            subTestResult_10.UpdateTestDesc("TPR_MP1C could not switched its load to 12ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(subTestResult_10);
                        // Sub-test 19 pairs 14.4 and 12 ohms, the last load-to-load check.
                        if (asr14ohms != null)
                        {
                            if (asr12ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(subTestResult_19, ce_msgs, asr14ohms, asr12ohms);
                            }
                            else
                            {
                                subTestResult_19.UpdateTestDesc("Load 12ohms was not applied", -1);
                                subTestResult_19.UpdateTestResult(TestResult.NON_CONFORMANCE);
                            }
                        }
                        else
                        {
                            subTestResult_19.UpdateTestDesc("Load 14.4ohms was not applied", -1);
                            subTestResult_19.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        }
                        // The control-error sub-tests are added as a group after all load
                        // sub-tests, in the order 21, then 12 to 19, then 20 further down.
                        testobj.AddTest(subTestResult_21);
                        testobj.AddTest(subTestResult_12);
                        testobj.AddTest(subTestResult_13);
                        testobj.AddTest(subTestResult_14);
                        testobj.AddTest(subTestResult_15);
                        testobj.AddTest(subTestResult_16);
                        testobj.AddTest(subTestResult_17);
                        testobj.AddTest(subTestResult_18);
                        testobj.AddTest(subTestResult_19);
                        if (asr12ohms != null)
                        {
                            // Keeps Qi1 ControlError packets that start after the 12 ohm assertion
                            // and before the last validation packet ends, so the final run is
                            // judged only on traffic under the final load.
                            List<QIMsg> validationpktsafter12ohms = validationpackets.FindAll(x => x.msgCategory == MsgCategory.Qi1
                                        && x.dStartTime > asr12ohms.dStartTime
                                        && x.dStartTime < validationpackets.Last().dStopTime)
                                    .Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.ControlError);
                            // Fewer than 10 such packets fails sub-test 20 straight away, without
                            // asking the helper for a consecutive run.
                            if (validationpktsafter12ohms.Count >= 10)
                            {
                                // Asks the helper for a run of at least 10 consecutive control
                                // errors whose values come from -1, 0 and +1. A null or shorter
                                // result fails sub-test 20.
                                List<QIMsg> ce_packets = m_ObjComm.objhelper.GetMaxConsitiveCEVal(validationpktsafter12ohms, 10, new List<double>() { -1, 0, 1 });
                                if (ce_packets != null)
                                {
                                    if (ce_packets.Count >= 10)
                                    {
                                        subTestResult_20.UpdateTestDesc("Tester sent Sequence of Control Error packets with 0, -1, +1 sent after applying 12ohm", -1);
                                        subTestResult_20.UpdateTestResult(TestResult.PASS);
                                        // Sub-test 20 spans from the first packet of the run to
                                        // the last one.
                                        ModuleHelper.Map_TestResult_Index_Timing(subTestResult_20, ce_packets.First().GlobalPktIndex, ce_packets.First().dStartTime, ce_packets.Last().dStopTime);
                                        double volt = 0;
                                        if (asr12ohms != null)
                                        {
                                            // ce_packets has at least 10 entries here, so First()
                                            // always returns a packet. The voltage is read
                                            // relative to that first packet of the run.
                                            QIMsg lastcepkt = ce_packets.First();
                                            if (lastcepkt != null)
                                            {
                                                // Averages channel 2 over 0.01, starting 0.05 after
                                                // the reference packet ends.
                                                volt = AppFrameWork.FWAppObj.FWHost.RTDataManager.GetAverageValue(2, lastcepkt.dStopTime + 0.05, 0.01);
                                                double time = lastcepkt.dStopTime + 0.05;
                                                // The limits are 12 V plus or minus 5 percent: 11.4
                                                // = 12 x 0.95 and 12.6 = 12 x 1.05. A reading of
                                                // 12.3 passes, while 11.3 or 12.7 gives
                                                // NON_CONFORMANCE.
                                                if (volt < 11.4 || volt > 12.6)
                                                    subTestResult_11.UpdateTestResult(TestResult.NON_CONFORMANCE);
                                                else
                                                    subTestResult_11.UpdateTestResult(TestResult.PASS);
                                                subTestResult_11.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(volt, Units.Base) + " ,at " + ModuleHelper.FormatTime(time, Units.Base) + " Limits[11.4v ~ 12.6v]", -1);
                                                // The voltage result is mapped to a single instant,
                                                // with the same time used for start and stop.
                                                ModuleHelper.Map_TestResult_Index_Timing(subTestResult_11, lastcepkt.GlobalPktIndex, time, time);
                                                // The measurement stores the raw voltage text; the
                                                // sub-test description above uses the formatted
                                                // value.
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", time.ToString(), volt.ToString(), Measurement_Unit.Volt, "None"));
                                            }
                                            else
                                            {
                                                subTestResult_11.UpdateTestDesc("BSUT could not regulate voltage at Final load", -1);
                                                subTestResult_11.UpdateTestResult(TestResult.NON_CONFORMANCE);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        subTestResult_20.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 12ohm", -1);
                                        subTestResult_20.UpdateTestResult(TestResult.FAIL);
                                    }
                                }
                                else
                                {
                                    subTestResult_20.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 12ohm", -1);
                                    subTestResult_20.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                // Missing or broken control-error runs are graded FAIL, unlike the
                                // load steps, which use NON_CONFORMANCE.
                                subTestResult_20.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 12ohm", -1);
                                subTestResult_20.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {
                            // Without a 12 ohm assertion there is nothing to inspect after the
                            // final load, so sub-test 20 fails and sub-test 11 gets no update.
                            subTestResult_20.UpdateTestDesc("Tester failed to apply 12ohm", -1);
                            subTestResult_20.UpdateTestResult(TestResult.FAIL);
                        }
                        testobj.AddTest(subTestResult_20);
                    }
                    else
                    {
                        // Sub-test 10 is reused to report an empty validation window. No other
                        // load or control-error sub-test is added on this path.
                        subTestResult_10.UpdateTestResult(TestResult.NON_CONFORMANCE);
                        subTestResult_10.UpdateTestDesc("BSUT removed power signal before applying final 12 ohms load", -1);
                        testobj.AddTest(subTestResult_10);
                    }
                }
                else
                {
                    // Sub-test 1 also reports the case where communication was confirmed but no
                    // power-transfer phase matched.
                    subTestResult_1.UpdateTestResult(TestResult.NON_CONFORMANCE);
                    subTestResult_1.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run", -1);
                    testobj.AddTest(subTestResult_1);
                }
            }
            else
            {
                subTestResult_1.UpdateTestResult(TestResult.NON_CONFORMANCE);
                subTestResult_1.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ", -1);
                testobj.AddTest(subTestResult_1);
            }
            return bRetVal;
        }

        /// <summary>
        /// Returns every captured message from the start of the power-transfer phase that carries
        /// the final load. A phase qualifies when one of its Qi messages has a higher packet index
        /// than the Endload assertion and its first-to-last span is at least 90 percent of
        /// dmonitortime. The first qualifying phase in list order wins. With dmonitortime 30 the
        /// span must reach 27, so a phase spanning 26.5 is skipped. The result is empty if the
        /// assertion or a qualifying phase is missing.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> retVal = new List<iMsg>();
            int indx = 0;
            // The previous-load argument is fixed at 14.4, whatever Endload is passed.
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Apply, 14.4);
            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.TRANSFER_POWER)
                    {
                        // A phase that ended before the assertion has no later packet and is
                        // skipped. An empty phase also gives null from Find, so the First and Last
                        // calls below always see at least one message.
                        QIMsg qiMsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (qiMsg != null)
                        {
                            double tmpduration = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            if (tmpduration >= (dmonitortime - (dmonitortime * 0.1)))
                            {
                                // The window starts at the phase's first packet, not at the
                                // assertion, so it also holds traffic from earlier loads within
                                // the same phase.
                                indx = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }
                        }
                    }
                }
                // indx stays 0 when no phase qualifies, and a qualifying phase whose first packet
                // index is 0 is handled the same way, giving an empty list.
                if (indx > 0)
                {
                    // Messages are kept by packet index alone, from the start index to the end of
                    // the capture and whatever their category. ValidateSubtestEPP3 splits them
                    // into Qi1 and FW_Assert afterwards.
                    for (int k = 0; k < QiPktData.allmgs.Count; k++)
                    {
                        if (QiPktData.allmgs[k].GlobalPktIndex >= indx)
                            retVal.Add(QiPktData.allmgs[k]);
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// Builds the ten status expectations that ExecuteTestcase passes to waitforvalidMsgs. The
        /// first is a ControlError entry for communication; then come nine COOLING entries numbered
        /// 2 to 10 for 240, 120, 82, 42, 27, 20, 16, 14.4 and 12 ohms. The loads follow the order
        /// that ValidateSubtestEPP3 grades, so a change to one sequence needs the same change to
        /// the other.
        /// </summary>
        public StatusMessage AddStatusMsgs_MP1C()
        {
            List<StatusMessageElement> Lstsms = new List<StatusMessageElement>();
            // This first entry is the only one with a not-received text, and it is built with
            // false where every load entry passes true.
            StatusMessageElement sms = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms.strReceivedExpData = "Tester established Communication with BSUT.";
            sms.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            Lstsms.Add(sms);
            StatusMessageElement sms2 = new StatusMessageElement(MsgType.COOLING, true, 2, MsgDecodedEnum.IDENTIFICATION_Field_1);
            // EloadinOhms carries each step's load, and the constructor's third argument counts up
            // from 2 in step with the loads.
            sms2.EloadinOhms = 240;
            sms2.strReceivedExpData = "Tester draws Load of 240 ohms.";
            Lstsms.Add(sms2);

            StatusMessageElement sms3 = new StatusMessageElement(MsgType.COOLING, true, 3, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms3.EloadinOhms = 120;
            sms3.strReceivedExpData = "Tester draws Load of 120 ohms.";
            Lstsms.Add(sms3);

            StatusMessageElement sms4 = new StatusMessageElement(MsgType.COOLING, true, 4, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms4.EloadinOhms = 82;
            sms4.strReceivedExpData = "Tester draws Load of 82 ohms.";
            Lstsms.Add(sms4);

            StatusMessageElement sms5 = new StatusMessageElement(MsgType.COOLING, true, 5, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms5.EloadinOhms = 42;
            sms5.strReceivedExpData = "Tester draws Load of 42 ohms.";
            Lstsms.Add(sms5);

            StatusMessageElement sms6 = new StatusMessageElement(MsgType.COOLING, true, 6, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms6.EloadinOhms = 27;
            sms6.strReceivedExpData = "Tester draws Load of 27 ohms.";
            Lstsms.Add(sms6);

            StatusMessageElement sms7 = new StatusMessageElement(MsgType.COOLING, true, 7, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms7.EloadinOhms = 20;
            sms7.strReceivedExpData = "Tester draws Load of 20 ohms.";
            Lstsms.Add(sms7);

            StatusMessageElement sms8 = new StatusMessageElement(MsgType.COOLING, true, 8, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms8.EloadinOhms = 16;
            sms8.strReceivedExpData = "Tester draws Load of 16 ohms.";
            Lstsms.Add(sms8);

            StatusMessageElement sms9 = new StatusMessageElement(MsgType.COOLING, true, 9, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms9.EloadinOhms = 14.4;
            sms9.strReceivedExpData = "Tester draws Load of 14.4 ohms.";
            Lstsms.Add(sms9);

            StatusMessageElement sms10 = new StatusMessageElement(MsgType.COOLING, true, 10, MsgDecodedEnum.IDENTIFICATION_Field_1);
            sms10.EloadinOhms = 12;
            // The final entry's text tells the operator to watch the power signal for 120 s once
            // the 12 ohm load is applied.
            sms10.strReceivedExpData = "Tester draws Load of 12 ohms, Monitor power signal for 120S.";
            Lstsms.Add(sms10);

            // The 10 passed with the list equals the number of entries added above; adding or
            // removing a step means changing both.
            return new StatusMessage(Lstsms, 10);
        }

        #endregion        
    }
}
