/*
 * Runs one extended-power transmitter compliance case in two passes that share the tester
 * configuration object and a list of captured-packet helpers. ExecuteTestcase first checks the
 * device profile and the potential power. Only an EPP device with a potential power of 7 or more
 * goes on to the operator prompts, tester setup on coil MP3 and a wait for the status messages
 * built by AddStatusMsgs_MP3, and a selected case then adds one captured helper to the list.
 * ValidateTest must run afterwards and hands the first helper to ValidateSubtestEPP4. That method
 * uses GetAppropiatePhasepackets to pick the packets of a long enough power-transfer phase, then
 * fills the case's result object with sub-results for each load step, each load change and the
 * final rectified voltage. An ineligible device gets a PASS with a note in ExecuteTestcase, and
 * ValidateTest leaves that PASS in place.
 */
using AppFrameWork;
using TeldeVio;
using QiDataModel;
using QiDataModel.QITestCases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Compliance step for an extended-power transmitter: a test receiver on coil MP3 steps its
    /// load from 192 down to 9.6 ohms, and the step records power and rectified voltage at each
    /// load and checks control error packets across each change.
    /// </summary>
    public class TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_15W_TC2 : iTestCase
    {
        #region custom Implementation for Interface
        /// <summary>
        /// The getter and setter read and write testObj, so testCase and testObj are the same
        /// object. It must be assigned before ExecuteTestcase or ValidateTest runs, since both
        /// dereference its TestResultObject and testObj starts as null.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// Filled by the constructor. ExecuteTestcase reaches it through the ObjComm property while
        /// ValidateSubtestEPP4 uses the field directly, so both see the same instance unless a
        /// caller replaces it through the setter.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Holds one helper for each selected run of ExecuteTestcase. A caller can replace it
        /// through qIvalidationhelpers; if the replacement is null, the Count check in ValidateTest
        /// throws, and its empty catch swallows the exception, leaving the result unchanged.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get
            {
                return _qivalidation;
            }
            set
            {
                _qivalidation = value;
            }
        }
        /// <summary>
        /// Fetches the shared tester configuration with false as its argument and starts the helper
        /// list empty. ValidateTest therefore finds a count of zero if ExecuteTestcase has captured
        /// nothing.
        /// </summary>
        public TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_15W_TC2()
            : base()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Ends in one of three ways. A profile other than EPP gets PASS with a not-applicable
        /// note, and an EPP device below the potential-power threshold gets PASS with a different
        /// note. Otherwise the service is started and stopped around the capture, and the capture
        /// itself runs only for a selected case.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool IsSuccessful = false;
            // _dutProfile is a static field read at call time, so it must already hold the
            // detected profile when this method runs. Any value other than EPP takes the
            // base-profile branch at the end.
            if (TeldeVio.QIHelper._dutProfile == DutProfile.EPP)
            {
                // Only a potential power of 7 or more runs the test; below that the case is marked
                // passed with a not-applicable note, and no packets are captured.
                if ((int)ModuleHelper.potentialPower >= 7)
                {
                    // The operator has to place the spacer before the service starts, because the
                    // capture that follows depends on this coil geometry.
                    FWAppObj.FWHost.ShowMessage("This Test case requires both TPR#MP3 coil and 1.5mm Spacer, Please keep 1.5mm spacer in between TPR#MP3 coil and BSUT", null, MessageBoxButtons.OK, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, true, null, false);

                    #region Step 1 - Start opertaion service and Wait for communication establishment
                    // The service has to be started here, before the test-case selection is
                    // checked, because the Stop_Service call below runs on both paths.
                    ObjComm.Start_Service(testObj.TestId);

                    CoilType currentCoil = CoilType.MP3;
                    // When the case is not selected, the service is started and stopped with
                    // nothing captured and the helper list stays empty. ValidateTest later marks
                    // the case NOT_EXECUTED unless a PASS is already recorded.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        
                        #region Step 2 - Wait for coil Establish Communication by prompting user

                        // This global flag is set before the tester is configured, and it stays
                        // set after this test case ends.
                        QIHelper.isFODWithNoLoadRamp = true;

                        // The tester is cleared and set up before StartTestCase, so the captured
                        // run uses only this coil, Q-factor and received-power offset.
                        ObjComm.objTester.ClearPrevTestCase();
                        // MP3 is chosen here and also passed to StartTestCase and to the operator
                        // prompt below. ValidateSubtestEPP4 uses MP3 again to get the coil voltage
                        // for the calibration load, so these uses go together.
                        ObjComm.objTester.CoilSelection(CoilType.MP3, true);
                        ObjComm.objTester.ConfigureRefQ_Factor(false, 10);
                        ObjComm.objTester.ConfigureReceivedPowerOffsetVal(true, 115, true, 0);

                        // StartTestCase comes after every configuration call and before either
                        // operator prompt, so the settings above are in force by the time the
                        // operator moves the device.
                        ObjComm.StartTestCase(27, 10, CoilType.MP3, true, false, true);
                        //Please adjust the DUT on #MP3 coil
                        ObjComm.Pol_UserInteractions(TestAction.REMOVE, CoilType.TPR, true);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions(TestAction.ADJUST, CoilType.MP3, true);
                        // Blocks for up to five minutes, until the eleven status messages from
                        // AddStatusMsgs_MP3 have arrived or the wait ends.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP3());
                        // When the operator skips the case, the result becomes TS_NA but the
                        // packets are still captured. ValidateTest sees TS_NA and reports the case
                        // as skipped rather than validating it.
                        if (ModuleHelper.IsSkip_testCase == true)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.NA);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // Exactly one helper is added for each run, and ValidateTest reads only
                        // index 0.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP3));
                        #endregion Capature QI packets

                    }
                    // Uses the same TestId as Start_Service and runs whether or not the case was
                    // selected, so on the normal path each started service is stopped.
                    ObjComm.Stop_Service(testObj.TestId);
                    #endregion Stop Service
                }
                else
                {
                    // Only the result and a note are written here. No service is started and no
                    // helper is added, so ValidateTest takes its empty-list path and keeps this
                    // PASS.
                    testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                    testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 15W", -1);
                }
            }
            else
            {
                // As in the potential-power branch, there is no prompt, no service and no capture.
                // The PASS recorded here is the final result for a base-profile device.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            // IsSuccessful is never set to true, so this method always returns false. The outcome
            // is carried by the test result object.
            return IsSuccessful;
        }

        /// <summary>
        /// With captured packets, this runs the load-step checks unless the case was skipped. With
        /// no packets, the case is marked not executed, except when an applicability check has
        /// already passed it.
        /// </summary>
        public bool ValidateTest()
        {
            // Stays false on every path. Callers must read the case's TestResultObject for the
            // outcome.
            bool IsSuccessful = false;
            try
            {
                // A helper is only added when the case was selected, so a count of zero covers
                // both an unselected case and an ineligible device.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Refers to the case's own result object. ValidateSubtestEPP4 adds its
                    // sub-results to it, so they appear under this case in the report.
                    QITestResult _TestResult = testCase.TestResultObject;

                    // NA can only have been set by the skip branch in ExecuteTestcase. SKIPPED is
                    // assigned to the property directly here rather than through UpdateTestResult,
                    // and no description is added on this path.
                    if (_TestResult.TestResult != TestResult.NA)
                        ValidateSubtestEPP4(_TestResult, qIvalidationhelpers[0]);
                    else
                        _TestResult.TestResult = TestResult.SKIPPED;
                }
                else
                {
                    // A pass here can only come from one of the not-applicable branches in
                    // ExecuteTestcase, and that pass must not be overwritten.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        // Reached when no helper was added, for example when the case was not
                        // selected or ExecuteTestcase never ran for this object.
                        testCase.TestResultObject.UpdateTestResult(TestResult.NOT_EXECUTED);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
            }
            catch (Exception)
            {
            }
            // The catch above is empty. An exception thrown part way through ValidateSubtestEPP4
            // leaves the sub-results already added in place, and the method still returns false.
            return IsSuccessful;
        }

        /// <summary>
        /// Builds the full sub-result tree for one capture. Each load step passes only when its
        /// load assertion is found, and each control error check needs both of the loads on either
        /// side of it. A missing load marks its dependent checks as not executed and does not stop
        /// the run.
        /// </summary>
        public bool ValidateSubtestEPP4(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // Never changed, so this method returns false. Its real result is the set of
            // sub-results added to testobj.
            bool IsSuccessful = false;
            // Each sub-result gets its report text and its number. Numbers 1 to 12 cover the 12 V
            // regulation, the ten load steps from 192 to 9.6 ohms, and the Vr measurement.
            QITestResult PowerSignallingwith12v = new QITestResult("TD 5_4_1_#MP3 : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            QITestResult PowerSignallingwith192ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 192ohms Load ", 2);
            QITestResult PowerSignallingwith96ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 96ohms Load", 3);
            QITestResult PowerSignallingwith82ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 82ohms Load", 4);
            QITestResult PowerSignallingwith42ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 42ohms Load", 5);
            QITestResult PowerSignallingwith27ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 27ohms Load", 6);
            QITestResult PowerSignallingwith20ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 20ohms Load", 7);
            QITestResult PowerSignallingwith16ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 16ohms Load", 8);
            QITestResult PowerSignallingwith13ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 13ohms Load", 9);
            QITestResult PowerSignallingwith11ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 11ohms Load", 10);
            QITestResult PowerSignallingwith9_6ohms = new QITestResult("TD 5_4_1_#MP3 : Set TPR to 9.6ohms Load", 11);
            // Created on every call but only updated once a settled run of control errors is found
            // after 9.6 ohms. On other paths it is either added as constructed or not added at
            // all.
            QITestResult ReceivedGuaranteedPowerIn9_6Ohms = new QITestResult("TD 5_4_1_#MP3 : Measure rectified voltage Vr", 12);

            // The numbers given to the sub-results decide how they are ordered in the report. The
            // check before 192 ohms is numbered 23 but is added first among the control error
            // checks.
            QITestResult ControlErrrorBefore192Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets before applying 192 ohms", 23);
            // The nine load-change checks are numbered 13 to 21 in step order, and the check after
            // 9.6 ohms is 22. All nine share the same report text, so only their number and
            // position tell them apart.
            QITestResult ControlErrrorthenMovingTo96Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 13);
            QITestResult ControlErrrorThenMovingTo82Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 14);
            QITestResult ControlErrrorThenMovingTo42Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 15);
            QITestResult ControlErrrorThenMovingTo27Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 16);
            QITestResult ControlErrrorThenMovingTo20Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 17);
            QITestResult ControlErrrorThenMovingTo16Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 18);
            QITestResult ControlErrrorThenMovingTo13Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 19);
            QITestResult ControlErrrorThenMovingTo11Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 20);
            QITestResult ControlErrrorThenMovingTo9_6Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets", 21);
            QITestResult ControlErrrorAfter9_6Ohms = new QITestResult("TD 5_4_1_#MP3 :Verify control error packets after applying 9.6 ohms", 22);
            // Every later check depends on the BSUT having first regulated Vr to 12 V, which is
            // checked here with 5 as the final argument.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(PowerSignallingwith12v, QiPktData.QIPhaseControl, 12, 5))
            {
                // On this path the 12 V sub-result is added as ValidateBSUT_PTC left it. It gets
                // no explicit PASS here.
                testobj.AddTest(PowerSignallingwith12v);
                // The result of this phase lookup is used only as a gate for the null check; the
                // packets are taken from GetAppropiatePhasepackets.
                QIPhaseControl _qiphasecontrol = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 70, MsgType.ControlError);
                // If that lookup returns null, the 12 V sub-result, already added above, is set to
                // NOT_EXECUTED and passed to AddTest again, and nothing else is reported.
                if (_qiphasecontrol != null)
                {
                    // Returns the packets from the first power-transfer phase that begins after
                    // the 9.6 ohm assertion and lasts at least 27 s (30 minus 10%). An empty list
                    // means the BSUT dropped power before the final load could be monitored.
                    List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 9.6, 30);
                    // When no qualifying phase is found, only the 9.6 ohm step is reported, as
                    // NOT_EXECUTED. None of the other load steps or control error checks are
                    // added.
                    if (qigarenteedpowermsgs.Count > 0)
                    {
                        // This list feeds every load-change check except the one before 192 ohms.
                        // Each item is cast directly, so an item in the ControlError category that
                        // is not a QIMsg throws, and ValidateTest's empty catch absorbs the
                        // exception.
                        List<QIMsg> ControlErrorMsgs = new List<QIMsg>();
                        foreach (var item in qigarenteedpowermsgs)
                        {
                            if (item.msgCategory == MsgCategory.ControlError)
                                ControlErrorMsgs.Add((QIMsg)item);
                        }

                        // The Cast throws if any item in the Loadassersion category is not an
                        // AssersionMsg.
                        List<AssersionMsg> loadAssersionMsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.Loadassersion).Cast<AssersionMsg>().ToList();

                        // Each step after this one passes the previous resistance as the last
                        // argument to GetloadMessage, so the steps are looked up as a chain from
                        // 192 down to 9.6.
                        AssersionMsg load192ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 192, EloadMode.MODEL_B);
                        // The 192 ohm lookup is the only one without a previous-resistance
                        // argument, since it starts the chain.
                        if (load192ohms != null)
                        {
                            // Channels 3 and 2 are read 1 s after the load assertion, with a 0.5
                            // averaging argument, so that the readings come from after the load
                            // change. The reported power is the product of the two averages.
                            double PowerDrawn192 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load192ohms.dStartTime + 1, 0.5);
                            double VRectified_in_192ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load192ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith192ohms.UpdateTestResult(TestResult.PASS);
                            // The note shows the time 1 s after the assertion, which is the
                            // sampling time of the two averages. It shows only their product, not
                            // either average on its own.
                            PowerSignallingwith192ohms.UpdateTestDesc("TPR_MP3 Switched its load to 192ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn192 * VRectified_in_192ohms) + "Measured time:" + ModuleHelper.FormatTime(load192ohms.dStartTime + 1), -1);
                            // The sub-result is tied to the assertion's packet index and to its
                            // own start and stop times, not to the later sampling time.
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith192ohms, load192ohms.GlobalPktIndex, load192ohms.dStartTime, load192ohms.dStopTime);
                            // The recorded time is the assertion's dStartTime, converted to text
                            // with the current culture and without the 1 s offset. The resistance
                            // is the literal "192", not a value read from the message.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load192ohms.dStartTime.ToString(),"192", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            // A missing 192 ohm assertion does not stop the chain. The 96 ohm
                            // lookup still runs, and both control error checks that involve 192
                            // ohms are marked NOT_EXECUTED.
                            PowerSignallingwith192ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith192ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 192ohms.verify setup and re-run.", -1);
                        }
                        // Each load step is added right after its own lookup and before its
                        // control error check is worked out. This keeps the steps in the report in
                        // descending resistance order.
                        testobj.AddTest(PowerSignallingwith192ohms);

                        // The default calibration load is 9.6 ohms. When half the coil voltage
                        // from the setup packet is below 15, it is replaced by V² / (coilVoltage /
                        // 2), where V is the MP3 coil voltage. For example, if V = 12 and
                        // coilVoltage = 20, the load is 144 / 10 = 14.4 ohms.
                        double calibrationload = 9.6;
                        // Find returns null when no setup packet was captured, and the next line
                        // dereferences the result without checking it.
                        QIMsg _setuppkt = QiPktData.qIMsgs.Find(x => x.msgType == MsgType.setup);
                        // DecodedVal is used as a plain number. It is halved both in the test
                        // below and in the formula, so the two uses must stay in step.
                        double coilVoltage = m_ObjComm.objhelper.GetQIdecodedElement(_setuppkt.iMsgElements, MsgDecodedEnum.CoilVoltage).DecodedVal;

                        // With coilVoltage = 30, half is 15, which is not below 15, so the 9.6 ohm
                        // default is kept. With coilVoltage = 29.8, half is 14.9 and the formula
                        // is used.
                        if ((coilVoltage / 2) < 15)
                        {
                            // double.Parse uses the current culture, so the string from
                            // GetCoilVoltageFromEnum must be in a format that culture can read.
                            calibrationload = (Math.Pow(double.Parse(EnumHelper.GetCoilVoltageFromEnum(CoilType.MP3)), 2) / (coilVoltage / 2));

                        }
                        //Control Error packets without load Calibration
                        AssersionMsg CE_Calibration_LoadRemoval = m_ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 192, calibrationload);
                        // The lookup above gets the full FWassersionMsgs list, its count, 192 and
                        // the calibration load. When it returns null, the check before 192 ohms is
                        // marked NOT_EXECUTED with a calibration-specific note, whatever happened
                        // to the 192 ohm step.
                        if (CE_Calibration_LoadRemoval != null)
                        {
                            // This is the only control error check that reads QiPktData.qIMsgs,
                            // the full capture. The other checks read ControlErrorMsgs, which
                            // starts at the qualifying phase.
                            if (load192ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorBefore192Ohms, QiPktData.qIMsgs, CE_Calibration_LoadRemoval, load192ohms);
                            else
                            {
                                // The two NOT_EXECUTED notes differ, so the report shows which end
                                // was absent. Here the calibration assertion was found but the 192
                                // ohm one was not.
                                ControlErrrorBefore192Ohms.UpdateTestDesc("Load 192 ohms was not applied", -1);
                                ControlErrrorBefore192Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorBefore192Ohms.UpdateTestDesc("Calibration load was not applied", -1);
                            ControlErrrorBefore192Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }

                        // Every step below has the same shape. It locates the assertion, records
                        // the power, voltage and resistance, adds the step result, and then checks
                        // the control errors between this load and the one before it.
                        AssersionMsg load96ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 96, EloadMode.MODEL_B, 192);
                        // Same shape as the 192 ohm step. Only the ohm value, the
                        // previous-resistance argument and the texts change, so an edit to one
                        // step usually has to be made to all ten.
                        if (load96ohms != null)
                        {
                            // Reads at dStartTime + 1 with 0.5 as the averaging argument, exactly
                            // as the 192 ohm step does, so each step samples one second after its
                            // own assertion.
                            double PowerDrawn96 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load96ohms.dStartTime + 1, 0.5);
                            double VRectified_in_96ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load96ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith96ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith96ohms.UpdateTestDesc("TPR_MP3 Switched its load to 96ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn96 * VRectified_in_96ohms) + "Measured time:" + ModuleHelper.FormatTime(load96ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith96ohms, load96ohms.GlobalPktIndex, load96ohms.dStartTime, load96ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load96ohms.dStartTime.ToString(),"96", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith96ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith96ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 96ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith96ohms);

                        // The outer test is on the earlier load, so when both 192 and 96 ohms are
                        // absent the note names 192 ohms. Each note names only one absent load.
                        if (load192ohms != null)
                        {
                            // ValidateCEbetweenLoad gets the earlier assertion before the later
                            // one, and every transition below uses the same order.
                            if (load96ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorthenMovingTo96Ohms, ControlErrorMsgs, load192ohms, load96ohms);
                            else
                            {
                                ControlErrrorthenMovingTo96Ohms.UpdateTestDesc("Load 96ohms was not applied", -1);
                                ControlErrrorthenMovingTo96Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorthenMovingTo96Ohms.UpdateTestDesc("Load 192ohms was not applied", -1);
                            ControlErrrorthenMovingTo96Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }


                        // The previous-resistance argument is the literal 96, not the result of
                        // the 96 ohm lookup, so this lookup still runs when the 96 ohm step was
                        // not found.
                        AssersionMsg load82ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 82, EloadMode.MODEL_B, 96);
                        // A step passes only when its assertion is found. The measured power goes
                        // into the note but is not compared against any limit.
                        if (load82ohms != null)
                        {
                            double PowerDrawn82 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load82ohms.dStartTime + 1, 0.5);
                            double VRectified_in_82ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load82ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith82ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith82ohms.UpdateTestDesc("TPR_MP3 Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn82 * VRectified_in_82ohms) + "Measured time:" + ModuleHelper.FormatTime(load82ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith82ohms, load82ohms.GlobalPktIndex, load82ohms.dStartTime, load82ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load82ohms.dStartTime.ToString(), "82",Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith82ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith82ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 82ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith82ohms);

                        // One absent load marks two checks NOT_EXECUTED: the change into it and
                        // the change out of it. For example, an absent 96 ohm assertion affects
                        // both the 192-to-96 and the 96-to-82 checks.
                        if (load96ohms != null)
                        {
                            if (load82ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo82Ohms, ControlErrorMsgs, load96ohms, load82ohms);
                            else
                            {
                                ControlErrrorThenMovingTo82Ohms.UpdateTestDesc("Load 82ohms was not applied", -1);
                                ControlErrrorThenMovingTo82Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo82Ohms.UpdateTestDesc("Load 96ohms was not applied", -1);
                            ControlErrrorThenMovingTo82Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }
                        // 42 ohms is looked up with 82 as the previous resistance. That value
                        // matches the EloadinOhms of the status element before it in
                        // AddStatusMsgs_MP3.
                        AssersionMsg load42ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 42, EloadMode.MODEL_B, 82);
                        if (load42ohms != null)
                        {
                            double PowerDrawn42 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load42ohms.dStartTime + 1, 0.5);
                            double VRectified_in_42ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load42ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith42ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith42ohms.UpdateTestDesc("TPR_MP3 Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn42 * VRectified_in_42ohms) + "Measured time:" + ModuleHelper.FormatTime(load42ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith42ohms, load42ohms.GlobalPktIndex, load42ohms.dStartTime, load42ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load42ohms.dStartTime.ToString(), "42", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith42ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith42ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 42ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith42ohms);


                        if (load82ohms != null)
                        {
                            if (load42ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo42Ohms, ControlErrorMsgs, load82ohms, load42ohms);
                            else
                            {
                                ControlErrrorThenMovingTo42Ohms.UpdateTestDesc("Load 42ohms was not applied", -1);
                                ControlErrrorThenMovingTo42Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo42Ohms.UpdateTestDesc("Load 82ohms was not applied", -1);
                            ControlErrrorThenMovingTo42Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }
                        // MODEL_B is passed for every lookup in the chain, including the one in
                        // GetAppropiatePhasepackets, so the load steps and the phase selection
                        // match assertions under the same mode.
                        AssersionMsg load27ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 27, EloadMode.MODEL_B,42);
                        if (load27ohms != null)
                        {
                            double PowerDrawn27 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load27ohms.dStartTime + 1, 0.5);
                            double VRectified_in_27ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load27ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith27ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith27ohms.UpdateTestDesc("TPR_MP3 Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn27 * VRectified_in_27ohms) + "Measured time:" + ModuleHelper.FormatTime(load27ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith27ohms, load27ohms.GlobalPktIndex, load27ohms.dStartTime, load27ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load27ohms.dStartTime.ToString(), "27", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith27ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith27ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 27ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith27ohms);


                        if (load42ohms != null)
                        {
                            if (load27ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo27Ohms, ControlErrorMsgs, load42ohms, load27ohms);
                            else
                            {
                                ControlErrrorThenMovingTo27Ohms.UpdateTestDesc("Load 27ohms was not applied", -1);
                                ControlErrrorThenMovingTo27Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo27Ohms.UpdateTestDesc("Load 42ohms was not applied", -1);
                            ControlErrrorThenMovingTo27Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }
                        // 20 ohms follows 27. Its assertion is also the later end of the 27-to-20
                        // check and the earlier end of the 20-to-16 check.
                        AssersionMsg load20ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 20, EloadMode.MODEL_B,27);
                        if (load20ohms != null)
                        {
                            double PowerDrawn20 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load20ohms.dStartTime + 1, 0.5);
                            double VRectified_in_20ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load20ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith20ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith20ohms.UpdateTestDesc("TPR_MP3 Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn20 * VRectified_in_20ohms) + "Measured time:" + ModuleHelper.FormatTime(load20ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith20ohms, load20ohms.GlobalPktIndex, load20ohms.dStartTime, load20ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load20ohms.dStartTime.ToString(), "20",Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith20ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith20ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 20ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith20ohms);

                        if (load27ohms != null)
                        {
                            if (load20ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo20Ohms, ControlErrorMsgs, load27ohms, load20ohms);
                            else
                            {
                                ControlErrrorThenMovingTo20Ohms.UpdateTestDesc("Load 20ohms was not applied", -1);
                                ControlErrrorThenMovingTo20Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo20Ohms.UpdateTestDesc("Load 27ohms was not applied", -1);
                            ControlErrrorThenMovingTo20Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }
                        // Each step's ohm value appears as a literal in the lookup, in both
                        // description texts and in the measurement string. Changing a load means
                        // changing all of them and the status element in AddStatusMsgs_MP3.
                        AssersionMsg load16ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 16, EloadMode.MODEL_B,20);
                        if (load16ohms != null)
                        {
                            double PowerDrawn16 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load16ohms.dStartTime + 1, 0.5);
                            double VRectified_in_16ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load16ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith16ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith16ohms.UpdateTestDesc("TPR_MP3 Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn16 * VRectified_in_16ohms) + "Measured time:" + ModuleHelper.FormatTime(load16ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith16ohms, load16ohms.GlobalPktIndex, load16ohms.dStartTime, load16ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load16ohms.dStartTime.ToString(), "16", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith16ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith16ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 16ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith16ohms);

                        if (load20ohms != null)
                        {
                            if (load16ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo16Ohms, ControlErrorMsgs, load20ohms, load16ohms);
                            else
                            {
                                ControlErrrorThenMovingTo16Ohms.UpdateTestDesc("Load 16ohms was not applied", -1);
                                ControlErrrorThenMovingTo16Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo16Ohms.UpdateTestDesc("Load 20ohms was not applied", -1);
                            ControlErrrorThenMovingTo16Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }

                        // 13 ohms is looked up after 16. Its assertion also becomes the earlier
                        // end of the 13-to-11 check below.
                        AssersionMsg load13ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 13, EloadMode.MODEL_B, 16);
                        if (load13ohms != null)
                        {
                            double PowerDrawn13 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load13ohms.dStartTime + 1, 0.5);
                            double VRectified_in_13ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load13ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith13ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith13ohms.UpdateTestDesc("TPR_MP3 Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn13 * VRectified_in_13ohms) + "Measured time:" + ModuleHelper.FormatTime(load13ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith13ohms, load13ohms.GlobalPktIndex, load13ohms.dStartTime, load13ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load13ohms.dStartTime.ToString(), "13", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith13ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith13ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 13ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith13ohms);

                        if (load16ohms != null)
                        {
                            if (load13ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo13Ohms, ControlErrorMsgs, load16ohms, load13ohms);
                            else
                            {
                                ControlErrrorThenMovingTo13Ohms.UpdateTestDesc("Load 13ohms was not applied", -1);
                                ControlErrrorThenMovingTo13Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo13Ohms.UpdateTestDesc("Load 16ohms was not applied", -1);
                            ControlErrrorThenMovingTo13Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }

                        // Despite the name, this variable holds the 11 ohm assertion.
                        AssersionMsg load1ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 11, EloadMode.MODEL_B, 13);
                        // The assertion found by the 11 ohm lookup above gates this step and also
                        // serves as the earlier end of the 11-to-9.6 check.
                        if (load1ohms != null)
                        {
                            double PowerDrawn11 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, load1ohms.dStartTime + 1, 0.5);
                            double VRectified_in_11ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, load1ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith11ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith11ohms.UpdateTestDesc("TPR_MP3 Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn11 * VRectified_in_11ohms) + "Measured time:" + ModuleHelper.FormatTime(load1ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith11ohms, load1ohms.GlobalPktIndex, load1ohms.dStartTime, load1ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", load1ohms.dStartTime.ToString(), "11", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith11ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith11ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 11ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith11ohms);

                        if (load13ohms != null)
                        {
                            if (load1ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo11Ohms, ControlErrorMsgs, load13ohms, load1ohms);
                            else
                            {
                                ControlErrrorThenMovingTo11Ohms.UpdateTestDesc("Load 11ohms was not applied", -1);
                                ControlErrrorThenMovingTo11Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo11Ohms.UpdateTestDesc("Load 13ohms was not applied", -1);
                            ControlErrrorThenMovingTo11Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }

                        // This 9.6 ohm lookup searches loadAssersionMsgs, taken from the
                        // qualifying phase onwards. GetAppropiatePhasepackets looked up the same
                        // load, with 11 as the previous value, in the full FWassersionMsgs list,
                        // so the two lookups search different lists.
                        AssersionMsg asr906ohms = m_ObjComm.objhelper.GetloadMessage(loadAssersionMsgs, 9.6, EloadMode.MODEL_B,11);
                        if (asr906ohms != null)
                        {
                            double PowerDrawn9_6 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, asr906ohms.dStartTime + 1, 0.5);
                            double VRectified_in_9_6ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, asr906ohms.dStartTime + 1, 0.5);
                            PowerSignallingwith9_6ohms.UpdateTestResult(TestResult.PASS);
                            PowerSignallingwith9_6ohms.UpdateTestDesc("TPR_MP3 Switched its load to 9.6ohms. Measured power is :" + ModuleHelper.FormatPower(PowerDrawn9_6 * VRectified_in_9_6ohms) + "Measured time:" + ModuleHelper.FormatTime(asr906ohms.dStartTime + 1), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(PowerSignallingwith9_6ohms, asr906ohms.GlobalPktIndex, asr906ohms.dStartTime, asr906ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr906ohms.dStartTime.ToString(), "9.6", Measurement_Unit.Ohms, "None"));
                        }
                        else
                        {
                            PowerSignallingwith9_6ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            PowerSignallingwith9_6ohms.UpdateTestDesc("TPR_MP3 could not switched its load to 9.6ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(PowerSignallingwith9_6ohms);
                        // This last transition needs both 11 and 9.6 ohms. An absent 11 ohm step
                        // gives a note naming 11 ohms even when 9.6 ohms was found.
                        if (load1ohms != null)
                        {
                            if (asr906ohms != null)
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(ControlErrrorThenMovingTo9_6Ohms, ControlErrorMsgs, load1ohms, asr906ohms);
                            else
                            {
                                ControlErrrorThenMovingTo9_6Ohms.UpdateTestDesc("Load 9.6ohms was not applied", -1);
                                ControlErrrorThenMovingTo9_6Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                            }
                        }
                        else
                        {
                            ControlErrrorThenMovingTo9_6Ohms.UpdateTestDesc("Load 11ohms was not applied", -1);
                            ControlErrrorThenMovingTo9_6Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        }
                        // The control error checks are added after all the load steps, so the
                        // report lists the steps first and then the transitions between them.
                        testobj.AddTest(ControlErrrorBefore192Ohms);
                        testobj.AddTest(ControlErrrorthenMovingTo96Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo82Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo42Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo27Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo20Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo16Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo13Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo11Ohms);
                        testobj.AddTest(ControlErrrorThenMovingTo9_6Ohms);
                        // When the 9.6 ohm assertion is absent, the Vr sub-result is never updated
                        // but is still added below, so it is reported in its constructed state.
                        if (asr906ohms != null)
                        {
                            // Only plain control error messages that start after the 9.6 ohm
                            // assertion are counted, up to the end of the last captured packet.
                            // Since the filter is a strict less-than on Last().dStopTime, a packet
                            // starting exactly at that time is left out.
                            List<QIMsg> cemsgsafterapplying9_6 = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.ControlError && x.dStartTime > asr906ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.msg);
                            // With fewer than 10 plain control error messages in the window, no
                            // run of 10 can exist, so the check fails without calling
                            // GetMaxConsitiveCEVal.
                            if (cemsgsafterapplying9_6.Count >= 10)
                            {
                                // This looks for the longest run of at least 10 consecutive
                                // control error values that are each -1, 0 or +1, which the code
                                // takes as a sign that Vr has settled.
                                List<QIMsg> maxconseqsequence = m_ObjComm.objhelper.GetMaxConsitiveCEVal(cemsgsafterapplying9_6, 10, new List<double>() { -1, 0, 1 });
                                if (maxconseqsequence != null)
                                {
                                    // Checked again because a non-null result from
                                    // GetMaxConsitiveCEVal is not taken on its own as proof of a
                                    // run of 10.
                                    if (maxconseqsequence.Count >= 10)
                                    {
                                        // This PASS concerns only the control errors. The voltage
                                        // result below is decided separately and can still be
                                        // FAIL.
                                        ControlErrrorAfter9_6Ohms.UpdateTestDesc("Tester sent Sequence of Control Error packets with 0, -1, +1 sent after applying 9.6ohm", -1);
                                        ControlErrrorAfter9_6Ohms.UpdateTestResult(TestResult.PASS);
                                        // Zero is only a starting value. Every path that shows
                                        // this value first replaces it with the average read
                                        // below.
                                        double receivedVoltageat9_6Ohms = 0;
                                        if (asr906ohms != null)
                                        {

                                            // Vr is sampled 50 ms after the first packet of the
                                            // settled run ends, with 0.010 as the averaging
                                            // argument. The reading must fall within 11.4 to 12.6
                                            // V, which is 12 V ± 5%.
                                            var timestamp = maxconseqsequence.First();
                                            // First on a list of at least 10 elements does not
                                            // throw, so this branch is skipped only when the
                                            // list's first element is itself null.
                                            if (timestamp != null)
                                            {
                                                // For example, if the first settled packet ends at
                                                // 45.200 s, Vr is read at 45.250 s with 0.010 as the
                                                // averaging argument. A reading of 11.9 then passes
                                                // and 12.7 fails.
                                                receivedVoltageat9_6Ohms = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, timestamp.dStopTime + 0.050, 0.010);
                                                // A reading outside the window fails the step.
                                                if ((receivedVoltageat9_6Ohms < 11.4) || (receivedVoltageat9_6Ohms > 12.6))
                                                    ReceivedGuaranteedPowerIn9_6Ohms.UpdateTestResult(TestResult.FAIL);
                                                else
                                                    ReceivedGuaranteedPowerIn9_6Ohms.UpdateTestResult(TestResult.PASS);
                                                // The note repeats the limits as fixed text, so a
                                                // change to 11.4 or 12.6 in the comparison above has
                                                // to be copied here too.
                                                ReceivedGuaranteedPowerIn9_6Ohms.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(receivedVoltageat9_6Ohms) + " ,at " + ModuleHelper.FormatTime(timestamp.dStopTime + 0.050) + " Limits[11.4v ~ 12.6v]", -1);
                                                // The same time is used as both start and stop when
                                                // mapping the sub-result. The report therefore marks
                                                // a single instant, tied to the first settled
                                                // packet's index.
                                                double recvvoltagetimestamp = timestamp.dStopTime + 0.050;
                                                ModuleHelper.Map_TestResult_Index_Timing(ReceivedGuaranteedPowerIn9_6Ohms, timestamp.GlobalPktIndex, recvvoltagetimestamp, recvvoltagetimestamp);
                                                // The voltage is recorded with ToString in the
                                                // current culture, while the description formats it
                                                // with FormatVolt.
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", recvvoltagetimestamp.ToString(),receivedVoltageat9_6Ohms.ToString() , Measurement_Unit.V, "None"));

                                            }
                                            else
                                            {
                                                ReceivedGuaranteedPowerIn9_6Ohms.UpdateTestDesc("BSUT could not regulate voltage at Final load", -1);
                                                ReceivedGuaranteedPowerIn9_6Ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                                            }

                                        }

                                    }
                                    else
                                    {
                                        // The same FAIL note is written for three causes: fewer
                                        // than 10 messages, a null result from
                                        // GetMaxConsitiveCEVal, or a run shorter than 10. The
                                        // report cannot tell them apart.
                                        ControlErrrorAfter9_6Ohms.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 9.6ohm", -1);
                                        ControlErrrorAfter9_6Ohms.UpdateTestResult(TestResult.FAIL);
                                    }
                                }
                                else
                                {
                                    ControlErrrorAfter9_6Ohms.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 9.6ohm", -1);
                                    ControlErrrorAfter9_6Ohms.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                ControlErrrorAfter9_6Ohms.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 9.6ohm", -1);
                                ControlErrrorAfter9_6Ohms.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {
                            // The Vr sub-result is not updated here, so it is reported in its
                            // constructed state next to this FAIL.
                            ControlErrrorAfter9_6Ohms.UpdateTestDesc("Tester failed to apply 9.6ohm", -1);
                            ControlErrrorAfter9_6Ohms.UpdateTestResult(TestResult.FAIL);
                        }
                        // Both are added on every path that finds a qualifying phase, whatever
                        // their outcome, and they are the last two entries in the report.
                        testobj.AddTest(ControlErrrorAfter9_6Ohms);
                        testobj.AddTest(ReceivedGuaranteedPowerIn9_6Ohms);
                    }
                    else
                    {
                        // The 9.6 ohm sub-result is reused here to carry the lost-power note. The
                        // 12 V sub-result added earlier stays in the report alongside it.
                        PowerSignallingwith9_6ohms.UpdateTestResult(TestResult.NOT_EXECUTED);
                        PowerSignallingwith9_6ohms.UpdateTestDesc("BSUT removed power signal before applying final 9.6 ohms load", -1);
                        testobj.AddTest(PowerSignallingwith9_6ohms);
                    }
                }
                else
                {
                    // Reached when GetExpectedQIphase returns null. The 12 V sub-result is then
                    // reported as NOT_EXECUTED.
                    PowerSignallingwith12v.UpdateTestResult(TestResult.NOT_EXECUTED);
                    PowerSignallingwith12v.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run", -1);
                    testobj.AddTest(PowerSignallingwith12v);
                }
            }
            else
            {
                // When regulation to 12 V is not confirmed, no other sub-result is built, and this
                // is the only one added to the report.
                PowerSignallingwith12v.UpdateTestResult(TestResult.NOT_EXECUTED);
                PowerSignallingwith12v.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ", -1);
                testobj.AddTest(PowerSignallingwith12v);
            }
            return IsSuccessful;
        }

        /// <summary>
        /// Endload is looked up with 11 as the previous load. If there is no such assertion, or no
        /// power-transfer phase qualifies, the list is empty. Because Startindex 0 is treated as
        /// "not found", a phase whose first packet has global index 0 is skipped.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            // Starts empty and stays empty unless both the Endload assertion and a qualifying
            // phase are found. Callers test Count, not null.
            List<iMsg> ExportingMsgs = new List<iMsg>();
            int Startindex = 0;
            // The search uses FWassersionMsgs, the full set of captured assertions, with 11 as the
            // previous resistance. This suits only a chain whose step before Endload is 11 ohms.
            AssersionMsg assStartmsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.MODEL_B, 11);
            if (assStartmsg != null)
            {

                // Phases are examined in list order and the loop stops at the first that
                // qualifies, so a later, longer phase is never picked over an earlier one that is
                // long enough.
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {

                        // A phase qualifies only if it contains a packet after the assertion. Its
                        // duration is still measured from its first packet, which can come before
                        // the assertion.
                        var startmsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (startmsg != null)
                        {
                            // If the first packet starts at 100.0 and the last stops at 128.5, the
                            // duration is 28.5, which meets the 27 s needed for 30. A last stop of
                            // 126.0 gives 26.0, and the phase is skipped.
                            double Phasedur = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            // The phase must last at least 90% of dmonitortime; for 30 s, that
                            // means at least 27 s.
                            if (Phasedur >= (dmonitortime - (dmonitortime * 10 / 100)))
                            {
                                // The start is the index of the phase's first packet, not of the
                                // packet found after the assertion. Packets from that phase before
                                // the assertion are therefore exported too.
                                Startindex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }
                        }
                    }
                }
                if (Startindex > 0)
                {
                    // Every message from the start of the qualifying phase onwards is returned,
                    // including messages from any phases after it.
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        // Messages are selected by GlobalPktIndex, not by position, so the result
                        // keeps the order of allmgs.
                        if (QiPktData.allmgs[i].GlobalPktIndex >= Startindex)
                            ExportingMsgs.Add(QiPktData.allmgs[i]);
                    }
                }
            }
            // A missing assertion and the lack of a qualifying phase both give the same empty
            // list, so callers cannot tell the two apart.
            return ExportingMsgs;
        }


        /// <summary>
        /// These are the eleven expected status messages that waitforvalidMsgs waits for:
        /// communication first, then the ten load assertions in descending order. The ohm values
        /// must be the same as the ones looked up in ValidateSubtestEPP4.
        /// </summary>
        public StatusMessage AddStatusMsgs_MP3()
        {
            // Elements are added in the order the test expects them: communication first, then
            // each load from 192 down to 9.6.
            List<StatusMessageElement> msgList = new List<StatusMessageElement>();

            // This is the only element built with MsgType.msg and false as its second argument,
            // and the only one given a not-received text. Every load element uses ELOAD_ASSERTION
            // and true.
            StatusMessageElement msg_Count_1 = new StatusMessageElement(MsgType.msg, false, 1, MsgDecodedEnum.FWValidationMessages);
            msg_Count_1.strReceivedExpData = "Tester established Communication with BSUT.";
            msg_Count_1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgList.Add(msg_Count_1);


            // The third constructor argument counts up from 1 and matches the element's position
            // in msgList. The next ten elements follow the same pattern, changing only the ohm
            // value and the text.
            StatusMessageElement msg_Count_2 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 2, MsgDecodedEnum.FWValidationMessages);
            msg_Count_2.EloadinOhms = 192;
            msg_Count_2.strReceivedExpData = "Tester draws Load of 192 ohms.";
            msgList.Add(msg_Count_2);

            StatusMessageElement msg_Count_3 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 3, MsgDecodedEnum.FWValidationMessages);
            msg_Count_3.EloadinOhms = 96;
            msg_Count_3.strReceivedExpData = "Tester draws Load of 96 ohms.";
            msgList.Add(msg_Count_3);

            StatusMessageElement msg_Count_4 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 4, MsgDecodedEnum.FWValidationMessages);
            msg_Count_4.EloadinOhms = 82;
            msg_Count_4.strReceivedExpData = "Tester draws Load of 82 ohms.";
            msgList.Add(msg_Count_4);

            StatusMessageElement msg_Count_5 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 5, MsgDecodedEnum.FWValidationMessages);
            msg_Count_5.EloadinOhms = 42;
            msg_Count_5.strReceivedExpData = "Tester draws Load of 42 ohms.";
            msgList.Add(msg_Count_5);


            StatusMessageElement msg_Count_6 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 6, MsgDecodedEnum.FWValidationMessages);
            msg_Count_6.EloadinOhms = 27;
            msg_Count_6.strReceivedExpData = "Tester draws Load of 27 ohms.";
            msgList.Add(msg_Count_6);


            StatusMessageElement msg_Count_7 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 7, MsgDecodedEnum.FWValidationMessages);
            msg_Count_7.EloadinOhms = 20;
            msg_Count_7.strReceivedExpData = "Tester draws Load of 20 ohms.";
            msgList.Add(msg_Count_7);

            StatusMessageElement msg_Count_8 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 8, MsgDecodedEnum.FWValidationMessages);
            msg_Count_8.EloadinOhms = 16;
            msg_Count_8.strReceivedExpData = "Tester draws Load of 16 ohms.";
            msgList.Add(msg_Count_8);

            StatusMessageElement msg_Count_9 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 9, MsgDecodedEnum.FWValidationMessages);
            msg_Count_9.EloadinOhms = 13;
            msg_Count_9.strReceivedExpData = "Tester draws Load of 13 ohms.";
            msgList.Add(msg_Count_9);


            StatusMessageElement msg_Count_10 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 10, MsgDecodedEnum.FWValidationMessages);
            msg_Count_10.EloadinOhms = 11;
            msg_Count_10.strReceivedExpData = "Tester draws Load of 11 ohms.";
            msgList.Add(msg_Count_10);

            StatusMessageElement msg_Count_11 = new StatusMessageElement(MsgType.ELOAD_ASSERTION, true, 11, MsgDecodedEnum.FWValidationMessages);
            // 9.6 is the only non-integer load and the last element. It is also the Endload that
            // ValidateSubtestEPP4 passes to GetAppropiatePhasepackets.
            msg_Count_11.EloadinOhms = 9.6;
            msg_Count_11.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            msgList.Add(msg_Count_11);

            // The count of 11 has to equal the number of elements added to msgList above.
            StatusMessage addstatus = new StatusMessage(msgList, 11);

            // A new list and StatusMessage are built on each call, so each run of ExecuteTestcase
            // gets a fresh object.
            return addstatus;
        }

        #endregion Validate Testcase
    }
}
