/*
 * Runs one guaranteed-power capture on the TPR_MP1A coil and turns the recorded traffic into a
 * tree of pass, fail or incomplete subtests. ExecuteTestcase drives the tester between
 * Start_Service and Stop_Service and appends the captured messages to qIvalidationhelpers.
 * ValidateTest later reads the first entry and hands it to ValidateSubtestEPP1. That method picks
 * the qualifying power transfer window through GetAppropiatePhasepackets, finds each load
 * assertion with the tester's objhelper, and pairs neighbouring loads for control error checks.
 * testCase must be assigned before either entry point runs, and ExecuteTestcase must run before
 * ValidateTest, because the helper list and the test result object carry the state between them.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Guaranteed-power test for Extended-profile transmitters. The receiver steps down through 84,
    /// 42, 24, 11, 6.8, 5.1 and 4.2 ohms. The test checks that power transfer continues, that
    /// control error packets are handled between each pair of loads, and that Vr stays in range at
    /// the final load.
    /// </summary>
    public class TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_8W_TC1 : iTestCase
    {
        #region Properties    
        /// <summary>
        /// Tester calls, objhelper lookups and measurement records in this class all go through
        /// this object. The constructor fills it, and assigning another through ObjComm redirects
        /// every later call.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null; public QI_TesterCommCfg ObjComm
        { get { return m_ObjComm; } set { m_ObjComm = value; } }
        /// <summary>
        /// Not set by the constructor. Every branch of ExecuteTestcase reads TestId or
        /// TestResultObject from it, so it must be assigned through testCase first; a null value
        /// throws on the first such access.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// testCase and testObj are the same object, and the code uses both names for it, so a
        /// change made through one is seen through the other.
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
        /// Filled only by ExecuteTestcase, one entry per selected run. ValidateTest treats an empty
        /// list as a failed capture and otherwise reads only index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }

        #endregion

        #region Constructor  
        public TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_8W_TC1()
        {
            // The communication config comes from the shared tester object, so this test drives
            // the same hardware session as the other test cases.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            // Starting with an empty list lets ValidateTest read Count without a null check when
            // ExecuteTestcase never captured anything.
            _qivalidation = new List<QIvalidationhelper>();
        }
        #endregion

        #region Test Execution
        /// <summary>
        /// Runs the capture only for Extended-profile BSUTs whose potential power enum value is at
        /// least 3. Otherwise it records Pass with a not-applicable description. The return value
        /// is always false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            // Never changed below, so callers cannot use the return value to tell whether a
            // capture happened.
            bool bReturnVal = false;
            // The profile is read from shared static state at call time. Any profile other than
            // Extended takes the Base Power Profile not-applicable branch at the end of this
            // method.
            if (QIHelper._dutProfile == DutProfile.Extended)
            {
                // The enum is compared by its underlying integer, so renumbering or reordering
                // potentialPower members changes which BSUTs run the capture. Values below 3 take
                // the branch that records Pass with not-applicable text.
                if ((int)ModuleHelper.potentialPower >= 3)
                {
                    // The capture runs between Start_Service and Stop_Service. Stop_Service is
                    // reached whether or not the test case is selected.
                    m_ObjComm.Start_Service(testObj.TestId, null, false, 95);
                    // When the test is not selected, no helper is added, so ValidateTest later
                    // finds an empty list and sets Fail unless the result is already Pass.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        // Starts the tester sequence on TPR_MP1A, the same coil later passed to
                        // the FOD interaction, to the validation helper and to the coil voltage
                        // lookup in ValidateSubtestEPP1.
                        m_ObjComm.StartTestCase(27, 7, CoilType.TPR_MP1A);
                        // The digital ping is requested first, and the WaitFor call below puts a
                        // pause between it and the FOD request.
                        m_ObjComm.Pol_UserInteractions(TestAction.DigitalPing);
                        m_ObjComm.WaitFor(500);

                        #region Pol_UserInteractions
                        // The FOD interaction is issued on the same coil. The messages gathered
                        // from here on are what Getupdatedmsgs returns below.
                        m_ObjComm.Pol_UserInteractions(TestAction.FOD, CoilType.TPR_MP1A);
                        // Waits up to the five-minute delay for the status sequence built by
                        // AddStatusMsgs_MP1A.
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount,
                            AddStatusMsgs_MP1A());
                        // A skipped result set here is turned into NotApplicable later by
                        // ValidateTest.
                        if (ModuleHelper.IsSkip_testCase == true)
                        {
                            // Index 1 goes with the skip description, while both not-applicable
                            // branches pass -1. The helper is still added below, so ValidateTest
                            // sees a non-empty list and can turn the skip into NotApplicable.
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED); testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }

                        // Only the first helper is validated, so one capture per run is expected.
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.TPR_MP1A));

                        #endregion

                    }
                    // Stop_Service gets the same TestId as Start_Service, so the two calls bracket
                    // one service session.
                    m_ObjComm.Stop_Service(testObj.TestId);
                }
                else { testObj.TestResultObject.UpdateTestResult(TestResult.PASS); testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 8W", -1); }
            }
            else { testObj.TestResultObject.UpdateTestResult(TestResult.PASS); testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1); }
            // Always false. The outcome lives only in testObj.TestResultObject and in
            // qIvalidationhelpers.
            return bReturnVal;
        }

        #endregion

        #region Validate Test
        /// <summary>
        /// Every exception is swallowed here, so a failure inside ValidateSubtestEPP1 leaves only
        /// the subtests that were added before it. The method always returns false.
        /// </summary>
        public bool ValidateTest()
        {
            // Never set to true, which matches the fixed false return of ExecuteTestcase.
            bool bReturnval = false;
            // The try also covers the Count read. A null helper list therefore throws inside it
            // and is caught, which leaves the test result as it was.
            try
            {
                // An empty helper list means ExecuteTestcase did not capture data. In that case
                // the result becomes Fail, unless it was already set to Pass by a not-applicable
                // branch.
                if (qIvalidationhelpers.Count > 0)
                {
                    // Local alias for the same result object that ValidateSubtestEPP1 attaches
                    // every subtest to.
                    QITestResult tObject = testCase.TestResultObject;
                    // A Skipped result is reported as NotApplicable and no subtests are evaluated.
                    if (tObject.TestResult == TestResult.SKIPPED) { tObject.TestResult = TestResult.NA; }
                    else { ValidateSubtestEPP1(tObject, qIvalidationhelpers[0]); }
                }
                else
                {
                    // This keeps the Pass that ExecuteTestcase set for non-applicable BSUTs, so
                    // those cases are not overwritten with Fail.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        // Any result other than Pass is overwritten here, whatever it was before.
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1);
                    }
                }
            }
            catch (Exception)
            {
            }
            return bReturnval;
        }
        #endregion

        /// <summary>
        /// Builds the subtests in a fixed order. The second argument of each QITestResult is its
        /// index. Load subtests are added as each load is checked. All control error subtests are
        /// added together after the 4.2 ohm step, so report order differs from evaluation order.
        /// </summary>
        public bool ValidateSubtestEPP1(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            // Never set to true. Every outcome is recorded on the subtests added to testobj.
            bool bReturnVal = false;

            // The indices fix each subtest's place: 1 is regulation, 2 to 8 are loads, 9 is Vr, 10
            // to 15 are static control error checks, 16 is the final control error check and 17 is
            // the dynamic control error check.
            QITestResult TD04_TestObj_InitRVR5V8 = new QITestResult("TD 5_4_1_#MP1A : Establish_Communication_with_BSUT_and_Regulate_Vr(5.8V) ", 1);
            QITestResult TD04_TestObj_Set84LoadVal = new QITestResult("TD 5_4_1_#MP1A : Set TPR to 84ohms Load", 2);
            QITestResult TD04_TestObj_Set42LoadVal = new QITestResult("TD 5_4_1_#MP1A : Set TPR to 42ohms Load", 3);
            QITestResult TD04_TestObj_Set24LoadVal = new QITestResult("TD 5_4_1_#MP1A : Set TPR to 24ohms Load", 4);
            QITestResult TD04_TestObj_Set11LoadVal = new QITestResult("TD 5_4_1_#MP1A : Set TPR to 11ohms Load", 5);
            QITestResult TD04_TestObj_Set6_8LoadVal = new QITestResult("TD 5_4_1_#MP1A : Set TPR to 6.8ohms Load", 6);
            QITestResult TD04_TestObj_Set5_1LoadVal = new QITestResult("TD 5_4_1_#MP1A : Set TPR to 5.1ohms Load", 7);
            QITestResult TD04_TestObj_Set4_2LoadVal = new QITestResult("TD 5_4_1_#MP1A : Set TPR to 4.2ohms Load", 8);
            QITestResult TD04_TestObj_Rectified_Volt_Vr = new QITestResult("TD 5_4_1_#MP1A : Measured rectified voltage Vr", 9);
            // Subtests 10 to 15 share one title. They differ only by index and by the pair of load
            // assertions each is later given.
            QITestResult TD04_TestObj_84LoadStaticCE = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 10);
            QITestResult TD04_TestObj_42LoadStaticCE = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 11);
            QITestResult TD04_TestObj_24LoadStaticCE = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 12);
            QITestResult TD04_TestObj_11LoadStaticCE = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 13);
            QITestResult TD04_TestObj_6p8LoadStaticCE = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 14);
            QITestResult TD04_TestObj_5p1LoadStaticCE = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets", 15);
            QITestResult TD04_TestObj_ApplyingplusControlError = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets after applying 4.2 ohms", 16);
            // Index 17 is the highest, yet this is the first control error subtest added to the
            // report.
            QITestResult TD04_TestObj_84LoadDynamicCE = new QITestResult("TD 5_4_1_#MP1A :Verify control error packets before applying 84 ohms", 17);


            {
                // The later checks run only if the BSUT was brought to regulate Vr at 5.8 V.
                if (m_ObjComm.objhelper.ValidateBSUT_PTC(TD04_TestObj_InitRVR5V8, QiPktData.QIPhaseControl, 5.8, 5))
                {
                    // Added here only on success. The failure branch at the end adds this same
                    // object with Fail instead.
                    testobj.AddTest(TD04_TestObj_InitRVR5V8);

                    // Looks for a power transfer phase with control error messages, using the
                    // bounds 0 and 70. A null result is reported as a failure to enter power
                    // transfer.
                    QIPhaseControl _qiPtObj_3 = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 70, (MsgType)Msg.CE);
                    // _qiPtObj_3 serves only as a presence test, and its content is not read
                    // afterwards.
                    if (_qiPtObj_3 != null)
                    {
                        // Takes all packets from the first power transfer phase that lasted at
                        // least 27 s (90% of 30 s) and continued past the 4.2 ohm load. An empty
                        // list leads to the "removed power signal" failure branch.
                        List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 4.2, 30);
                        // The guaranteed-power window is chosen separately from _qiPtObj_3, so a
                        // phase can pass the check above and still leave this list empty.
                        if (qigarenteedpowermsgs.Count > 0)
                        {
                            // CEmsgs keeps every QI-category message in the window, whatever its
                            // message type, and the static control error checks receive it
                            // unfiltered by type.
                            List<QIMsg> CEmsgs = new List<QIMsg>();
                            foreach (iMsg mgs in qigarenteedpowermsgs)
                                if (mgs.msgCategory == MsgCategory.QIMsg)
                                    CEmsgs.Add((QIMsg)mgs);

                            // Assertion packets from the guaranteed-power window are the source
                            // for every static load lookup below.
                            List<AssersionMsg> Assertionpkts = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.FW_Assert).Cast<AssersionMsg>().ToList();
                            // Each lookup passes the previous load value as its last argument, so
                            // the steps are matched in descending order: 84, 42, 24, 11, 6.8, 5.1,
                            // 4.2.
                            AssersionMsg Assertionpktfor84ohms = m_ObjComm.objhelper.GetloadMessage(Assertionpkts, 84, EloadMode.Static);

                            // A missing 84 ohm assertion fails only this subtest. The lower loads
                            // are still looked up, and both control error checks that involve 84
                            // ohms report it as not applied.
                            if (Assertionpktfor84ohms != null)
                            {

                                // Voltage and current are averaged over 0.5 starting 1 after the
                                // load was asserted, so the reading is not taken at the switching
                                // edge. Their product is reported as power.
                                double Measeuredvoltageat84ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, Assertionpktfor84ohms.dStartTime + 1, 0.5);
                                double Measeuredcurrentat84ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Assertionpktfor84ohms.dStartTime + 1, 0.5);
                                // Pass depends only on finding the assertion. The measured power
                                // is reported but never compared with a limit.
                                TD04_TestObj_Set84LoadVal.UpdateTestResult(TestResult.PASS);
                                TD04_TestObj_Set84LoadVal.UpdateTestDesc("TPR_MP1A Switched its load to 84ohms. Measured power :" + ModuleHelper.FormatPower(Measeuredvoltageat84ohm1 * Measeuredcurrentat84ohm1, Units.MILLI) + " at: " + ModuleHelper.FormatTime(Assertionpktfor84ohms.dStartTime + 1, Units.MILLI));
                                // Links the subtest to the assertion packet's global index and
                                // time span, so the report can point at that packet.
                                ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Set84LoadVal, Assertionpktfor84ohms.GlobalPktIndex, Assertionpktfor84ohms.dStartTime, Assertionpktfor84ohms.dStopTime);
                                // The record's time is the assertion start, not the start plus 1
                                // used for the power reading. The load value is stored as text.
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Assertionpktfor84ohms.dStartTime.ToString(), "84", Measurement_Unit.Ohms, "None"));

                            }
                            else
                            {
                                TD04_TestObj_Set84LoadVal.UpdateTestResult(TestResult.FAIL);
                                TD04_TestObj_Set84LoadVal.UpdateTestDesc("TPR_MP1A could not switched its load to 84ohms.verify setup and re-run.");
                            }
                            // Each load subtest is added whether it passed or failed, so indices 2
                            // to 8 always appear once a window is found.
                            testobj.AddTest(TD04_TestObj_Set84LoadVal);

                            // The default ratio of 4.205 is replaced when half of the Set packet's
                            // TimeDemodvd2 value is below 8. For example, a coil voltage of 5 with
                            // a TimeDemodvd2 of 10 gives 25 / 5 = 5.
                            double prevcalratio = 4.205;
                            // Without a Set packet the default ratio is kept.
                            QIMsg SetMsg = QiPktData.qIMsgs.Find(x => (Msg)x.msgType == Msg.Set);
                            if (SetMsg != null)
                            {
                                // Only the first Set packet in the full qIMsgs list is used, and
                                // its decoded TimeDemodvd2 value is read directly.
                                double pkttdvd2 = m_ObjComm.objhelper.GetQIdecodedElement(SetMsg.iMsgElements, MsgDecodedEnum.TimeDemodvd2).DecodedVal;
                                // Halving means only TimeDemodvd2 values below 16 replace the
                                // default. For example, 16 gives 8, which is not below 8, so 4.205
                                // stays.
                                double pktrcvd2 = pkttdvd2/2;
                                if ((pktrcvd2) < 8)
                                {
                                    // The coil voltage comes back as a string and is parsed with
                                    // double.Parse under the current culture. When TimeDemodvd2 is
                                    // 0, pktrcvd2 is 0 and the double division yields an infinite
                                    // or NaN ratio rather than an exception.
                                    prevcalratio = (Math.Pow(double.Parse(EnumHelper.GetCoilVoltageFromEnum(CoilType.TPR_MP1A)), 2) / (pktrcvd2));
                                }
                            }

                            // Searches all firmware assertion messages backward from the end for
                            // the calibration load that preceded 84 ohms, using the derived ratio.
                            AssersionMsg Assertionpktfor84ohmswihcalibration = m_ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 84, prevcalratio, 2);
                            // The dynamic check needs both this calibration assertion and the 84
                            // ohm assertion. The nesting decides which missing one the description
                            // names.
                            if (Assertionpktfor84ohmswihcalibration != null)
                            {
                                if (Assertionpktfor84ohms != null)
                                {
                                    // The dynamic check validates control error packets between
                                    // the calibration load and the 84 ohm step. It uses every QI
                                    // message, not just those in the guaranteed-power window.
                                    m_ObjComm.objhelper.ValidateCEbetweenLoad(TD04_TestObj_84LoadDynamicCE, QiPktData.qIMsgs, Assertionpktfor84ohmswihcalibration, Assertionpktfor84ohms);
                                }
                                else
                                {
                                    // The calibration load was found but 84 ohms was not, so the
                                    // description names the missing 84 ohm step.
                                    TD04_TestObj_84LoadDynamicCE.UpdateTestDesc("Load 84 ohms was not applied"); TD04_TestObj_84LoadDynamicCE.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                // Reported whenever no calibration assertion is found, whether or
                                // not 84 ohms was applied.
                                TD04_TestObj_84LoadDynamicCE.UpdateTestDesc("Calibration load was not applied");
                                TD04_TestObj_84LoadDynamicCE.UpdateTestResult(TestResult.FAIL);
                            }

                            // This is the same lookup as for 84 ohms, but with 84 as the previous
                            // load, so the 42 ohm assertion is matched as the step after 84 ohms.
                            // It runs whether or not 84 ohms was found.
                            AssersionMsg Assertionpktfor42ohms = m_ObjComm.objhelper.GetloadMessage(Assertionpkts, 42, EloadMode.Static, 84);
                            if (Assertionpktfor42ohms != null)
                            {

                                double Measeuredvoltageat42ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, Assertionpktfor42ohms.dStartTime + 1, 0.5);
                                double Measeuredcurrentat42ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Assertionpktfor42ohms.dStartTime + 1, 0.5);
                                // As with 84 ohms, Pass rests only on finding the assertion, and
                                // the measured power is for information.
                                TD04_TestObj_Set42LoadVal.UpdateTestResult(TestResult.PASS);
                                TD04_TestObj_Set42LoadVal.UpdateTestDesc("TPR_MP1A Switched its load to 42ohms. Measured power :" + ModuleHelper.FormatPower(Measeuredvoltageat42ohm1 * Measeuredcurrentat42ohm1, Units.MILLI) + " at:" + ModuleHelper.FormatTime(Assertionpktfor42ohms.dStartTime + 1, Units.MILLI));
                                ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Set42LoadVal, Assertionpktfor42ohms.GlobalPktIndex, Assertionpktfor42ohms.dStartTime, Assertionpktfor42ohms.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Assertionpktfor42ohms.dStartTime.ToString(), "42", Measurement_Unit.Ohms, "None"));


                            }
                            else
                            {
                                TD04_TestObj_Set42LoadVal.UpdateTestResult(TestResult.FAIL);
                                TD04_TestObj_Set42LoadVal.UpdateTestDesc("TPR_MP1A could not switched its load to 42ohms.verify setup and re-run.");

                            }
                            // The load subtest is added before its control error check is
                            // evaluated, which keeps all load subtests ahead of the control error
                            // subtests.
                            testobj.AddTest(TD04_TestObj_Set42LoadVal);

                            // Each static control error check needs both the load and the next
                            // lower load. If either is missing, the check fails and the
                            // description names the load that is missing.
                            if (Assertionpktfor84ohms != null)
                            {
                                // Both assertions bound the interval of QI messages that
                                // ValidateCEbetweenLoad inspects, with 84 ohms as the start and 42
                                // ohms as the end.
                                if (Assertionpktfor42ohms != null)
                                {
                                    // The static checks use only the QI messages from the
                                    // guaranteed-power window.
                                    m_ObjComm.objhelper.ValidateCEbetweenLoad(TD04_TestObj_84LoadStaticCE, CEmsgs, Assertionpktfor84ohms, Assertionpktfor42ohms);
                                }
                                else
                                {
                                    // 84 ohms was applied but 42 ohms was not, so the description
                                    // names the missing lower load.
                                    TD04_TestObj_84LoadStaticCE.UpdateTestDesc("Load 42ohms was not applied");
                                    TD04_TestObj_84LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                // The higher load is tested first, so 84 ohms is named even when
                                // 42 ohms is missing too.
                                TD04_TestObj_84LoadStaticCE.UpdateTestDesc("Load 84ohms was not applied");
                                TD04_TestObj_84LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                            }

                            // Matched with 42 as the previous load, whether or not the 42 ohm
                            // assertion was found above.
                            AssersionMsg Assertionpktfor24ohms = m_ObjComm.objhelper.GetloadMessage(Assertionpkts, 24, EloadMode.Static, 42);
                            if (Assertionpktfor24ohms != null)
                            {

                                double Measeuredvoltageat24ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, Assertionpktfor24ohms.dStartTime + 1, 0.5);
                                double Measeuredcurrentat24ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Assertionpktfor24ohms.dStartTime + 1, 0.5);
                                TD04_TestObj_Set24LoadVal.UpdateTestResult(TestResult.PASS);
                                TD04_TestObj_Set24LoadVal.UpdateTestDesc("TPR_1A Switched its load to 24ohms. Measured power :" + ModuleHelper.FormatPower(Measeuredvoltageat24ohm1 * Measeuredcurrentat24ohm1, Units.MILLI) + " at:" + ModuleHelper.FormatTime(Assertionpktfor24ohms.dStartTime + 1, Units.MILLI));
                                ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Set24LoadVal, Assertionpktfor24ohms.GlobalPktIndex, Assertionpktfor24ohms.dStartTime, Assertionpktfor24ohms.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Assertionpktfor24ohms.dStartTime.ToString(), "24", Measurement_Unit.Ohms, "None"));

                            }
                            else
                            {
                                TD04_TestObj_Set24LoadVal.UpdateTestResult(TestResult.FAIL);
                                TD04_TestObj_Set24LoadVal.UpdateTestDesc("TPR_MP1A could not switched its load to 24ohms.verify setup and re-run.");
                            }
                            // Index 4 joins the report right after index 3, whatever the outcome.
                            testobj.AddTest(TD04_TestObj_Set24LoadVal);

                            // Each pair is evaluated on its own, so a missing 84 ohm step fails
                            // only the checks that involve 84 ohms, not this 42 to 24 check.
                            if (Assertionpktfor42ohms != null)
                            {
                                if (Assertionpktfor24ohms != null)
                                {
                                    m_ObjComm.objhelper.ValidateCEbetweenLoad(TD04_TestObj_42LoadStaticCE, CEmsgs, Assertionpktfor42ohms, Assertionpktfor24ohms);
                                }
                                else
                                {
                                    TD04_TestObj_42LoadStaticCE.UpdateTestDesc("Load 24ohms was not applied");
                                    TD04_TestObj_42LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                TD04_TestObj_42LoadStaticCE.UpdateTestDesc("Load 42ohms was not applied");
                                TD04_TestObj_42LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                            }

                            // 11 ohms is matched as the step after 24 ohms.
                            AssersionMsg Assertionpktfor11ohms = m_ObjComm.objhelper.GetloadMessage(Assertionpkts, 11, EloadMode.Static, 24);
                            if (Assertionpktfor11ohms != null)
                            {

                                double Measeuredvoltageat11ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, Assertionpktfor11ohms.dStartTime + 1, 0.5);
                                double Measeuredcurrentat11ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Assertionpktfor11ohms.dStartTime + 1, 0.5);
                                TD04_TestObj_Set11LoadVal.UpdateTestResult(TestResult.PASS);
                                TD04_TestObj_Set11LoadVal.UpdateTestDesc("TPR_MP1A Switched its load to 11ohms. Measured power :" + ModuleHelper.FormatPower(Measeuredvoltageat11ohm1 * Measeuredcurrentat11ohm1, Units.MILLI) + " at:" + ModuleHelper.FormatTime(Assertionpktfor11ohms.dStartTime + 1, Units.MILLI));
                                ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Set11LoadVal, Assertionpktfor11ohms.GlobalPktIndex, Assertionpktfor11ohms.dStartTime, Assertionpktfor11ohms.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Assertionpktfor11ohms.dStartTime.ToString(), "11", Measurement_Unit.Ohms, "None"));

                            }
                            else
                            {
                                TD04_TestObj_Set11LoadVal.UpdateTestResult(TestResult.FAIL);
                                TD04_TestObj_Set11LoadVal.UpdateTestDesc("TPR_MP1A could not switched its load to 11ohms.verify setup and re-run.");
                            }
                            // Index 5 is added whatever the outcome, as the fourth load subtest.
                            testobj.AddTest(TD04_TestObj_Set11LoadVal);

                            // The 24 to 11 pair follows the same nesting: the higher load is
                            // tested first, then the lower one.
                            if (Assertionpktfor24ohms != null)
                            {
                                if (Assertionpktfor11ohms != null)
                                {
                                    m_ObjComm.objhelper.ValidateCEbetweenLoad(TD04_TestObj_24LoadStaticCE, CEmsgs, Assertionpktfor24ohms, Assertionpktfor11ohms);
                                }
                                else
                                {
                                    // 24 ohms was applied but 11 ohms was not, so the lower load
                                    // is named.
                                    TD04_TestObj_24LoadStaticCE.UpdateTestDesc("Load 11ohms was not applied"); TD04_TestObj_24LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                TD04_TestObj_24LoadStaticCE.UpdateTestDesc("Load 24ohms was not applied");
                                TD04_TestObj_24LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                            }

                            // 6.8 ohms is matched as the step after 11 ohms.
                            AssersionMsg Assertionpktfor6p8ohms = m_ObjComm.objhelper.GetloadMessage(Assertionpkts, 6.8, EloadMode.Static, 11);
                            if (Assertionpktfor6p8ohms != null)
                            {

                                double Measeuredvoltageat6p8ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, Assertionpktfor6p8ohms.dStartTime + 1, 0.5);
                                double Measeuredcurrentat6p8ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Assertionpktfor6p8ohms.dStartTime + 1, 0.5);
                                TD04_TestObj_Set6_8LoadVal.UpdateTestResult(TestResult.PASS);
                                TD04_TestObj_Set6_8LoadVal.UpdateTestDesc("TPR_MP1A Switched its load to 6.8ohms. Measured power:" + ModuleHelper.FormatPower(Measeuredvoltageat6p8ohm1 * Measeuredcurrentat6p8ohm1, Units.MILLI) + " at:" + ModuleHelper.FormatTime(Assertionpktfor6p8ohms.dStartTime + 1, Units.MILLI));
                                ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Set6_8LoadVal, Assertionpktfor6p8ohms.GlobalPktIndex, Assertionpktfor6p8ohms.dStartTime, Assertionpktfor6p8ohms.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Assertionpktfor6p8ohms.dStartTime.ToString(), "6.8", Measurement_Unit.Ohms, "None"));

                            }
                            else
                            {
                                TD04_TestObj_Set6_8LoadVal.UpdateTestResult(TestResult.FAIL);
                                TD04_TestObj_Set6_8LoadVal.UpdateTestDesc("TPR_MP1A could not switched its load to 6.8ohms.verify setup and re-run.");
                            }
                            // Index 6 is added whatever the outcome.
                            testobj.AddTest(TD04_TestObj_Set6_8LoadVal);

                            // The 11 to 6.8 pair, evaluated on the window's QI messages like the
                            // other static pairs.
                            if (Assertionpktfor11ohms != null)
                            {
                                if (Assertionpktfor6p8ohms != null)
                                {
                                    m_ObjComm.objhelper.ValidateCEbetweenLoad(TD04_TestObj_11LoadStaticCE, CEmsgs, Assertionpktfor11ohms, Assertionpktfor6p8ohms);
                                }
                                else
                                {
                                    TD04_TestObj_11LoadStaticCE.UpdateTestDesc("Load 6.8ohms was not applied");
                                    TD04_TestObj_11LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                TD04_TestObj_11LoadStaticCE.UpdateTestDesc("Load 11ohms was not applied");
                                TD04_TestObj_11LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                            }

                            // 5.1 ohms is matched as the step after 6.8 ohms, and
                            // GetAppropiatePhasepackets also requires 5.1 ohms to precede the end
                            // load.
                            AssersionMsg Assertionpktfor5p1ohms = m_ObjComm.objhelper.GetloadMessage(Assertionpkts, 5.1, EloadMode.Static, 6.8);
                            if (Assertionpktfor5p1ohms != null)
                            {

                                double Measeuredvoltageat5p1ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, Assertionpktfor5p1ohms.dStartTime + 1, 0.5);
                                double Measeuredcurrentat5p1ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Assertionpktfor5p1ohms.dStartTime + 1, 0.5);
                                TD04_TestObj_Set5_1LoadVal.UpdateTestResult(TestResult.PASS);
                                TD04_TestObj_Set5_1LoadVal.UpdateTestDesc("TPR_1A Switched its load to 5.1ohms. Measured power is :" + ModuleHelper.FormatPower(Measeuredvoltageat5p1ohm1 * Measeuredcurrentat5p1ohm1, Units.MILLI) + " at:" + ModuleHelper.FormatTime(Assertionpktfor5p1ohms.dStartTime + 1, Units.MILLI));
                                ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Set5_1LoadVal, Assertionpktfor5p1ohms.GlobalPktIndex, Assertionpktfor5p1ohms.dStartTime, Assertionpktfor5p1ohms.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Assertionpktfor5p1ohms.dStartTime.ToString(), "5.1", Measurement_Unit.Ohms, "None"));

                            }
                            else
                            {

                                TD04_TestObj_Set5_1LoadVal.UpdateTestResult(TestResult.FAIL);
                                TD04_TestObj_Set5_1LoadVal.UpdateTestDesc("TPR_MP1A could not switched its load to 5.1ohms.verify setup and re-run.");

                            }
                            // Index 7 is added whatever the outcome.
                            testobj.AddTest(TD04_TestObj_Set5_1LoadVal);

                            // The 6.8 to 5.1 pair, evaluated like the other static pairs.
                            if (Assertionpktfor6p8ohms != null)
                            {
                                if (Assertionpktfor5p1ohms != null)
                                {
                                    m_ObjComm.objhelper.ValidateCEbetweenLoad(TD04_TestObj_6p8LoadStaticCE, CEmsgs, Assertionpktfor6p8ohms, Assertionpktfor5p1ohms);
                                }
                                else
                                {
                                    TD04_TestObj_6p8LoadStaticCE.UpdateTestDesc("Load 5.1ohms was not applied");
                                    TD04_TestObj_6p8LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                TD04_TestObj_6p8LoadStaticCE.UpdateTestDesc("Load 6.8ohms was not applied");
                                TD04_TestObj_6p8LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                            }


                            // The last static step is 4.2 ohms, matched after 5.1 ohms. It also
                            // defines the start of the final control error and Vr checks.
                            AssersionMsg Assertionpktfor4p2ohms = m_ObjComm.objhelper.GetloadMessage(Assertionpkts, 4.2, EloadMode.Static, 5.1);
                            if (Assertionpktfor4p2ohms != null)
                            {

                                double Measeuredvoltageat4p2ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, Assertionpktfor4p2ohms.dStartTime + 1, 0.5);
                                double Measeuredcurrentat4p2ohm1 = FWAppObj.FWHost.RTDataManager.GetAverageValue(2, Assertionpktfor4p2ohms.dStartTime + 1, 0.5);
                                TD04_TestObj_Set4_2LoadVal.UpdateTestResult(TestResult.PASS);
                                TD04_TestObj_Set4_2LoadVal.UpdateTestDesc("TPR_MP1A Switched its load to 4.2ohms. Measured power is :" + ModuleHelper.FormatPower(Measeuredvoltageat4p2ohm1 * Measeuredcurrentat4p2ohm1, Units.MILLI) + " at:" + ModuleHelper.FormatTime(Assertionpktfor4p2ohms.dStartTime + 1, Units.MILLI));
                                ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Set4_2LoadVal, Assertionpktfor4p2ohms.GlobalPktIndex, Assertionpktfor4p2ohms.dStartTime, Assertionpktfor4p2ohms.dStopTime);
                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", Assertionpktfor4p2ohms.dStartTime.ToString(), "4.2", Measurement_Unit.Ohms, "None"));

                            }
                            else
                            {
                                TD04_TestObj_Set4_2LoadVal.UpdateTestResult(TestResult.FAIL);
                                TD04_TestObj_Set4_2LoadVal.UpdateTestDesc("TPR_MP1A could not switched its load to 4.2ohms.verify setup and re-run.");

                            }
                            // Index 8 completes the load subtests in descending load order.
                            testobj.AddTest(TD04_TestObj_Set4_2LoadVal);

                            // This is the last static pair. The 4.2 ohm assertion also starts the
                            // interval for the final control error and Vr checks below.
                            if (Assertionpktfor5p1ohms != null)
                            {
                                if (Assertionpktfor4p2ohms != null)
                                {
                                    m_ObjComm.objhelper.ValidateCEbetweenLoad(TD04_TestObj_5p1LoadStaticCE, CEmsgs, Assertionpktfor5p1ohms, Assertionpktfor4p2ohms);
                                }
                                else
                                {
                                    TD04_TestObj_5p1LoadStaticCE.UpdateTestDesc("Load 4.2ohms was not applied");
                                    TD04_TestObj_5p1LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                TD04_TestObj_5p1LoadStaticCE.UpdateTestDesc("Load 5.1ohms was not applied");
                                TD04_TestObj_5p1LoadStaticCE.UpdateTestResult(TestResult.FAIL);
                            }

                            // The control error subtests are added here in load order, after all
                            // the load subtests.
                            testobj.AddTest(TD04_TestObj_84LoadDynamicCE);
                            // The static checks follow the dynamic check, so indices 10 to 15
                            // appear after index 17 in the report.
                            testobj.AddTest(TD04_TestObj_84LoadStaticCE);
                            testobj.AddTest(TD04_TestObj_42LoadStaticCE);
                            testobj.AddTest(TD04_TestObj_24LoadStaticCE);
                            testobj.AddTest(TD04_TestObj_11LoadStaticCE);
                            testobj.AddTest(TD04_TestObj_6p8LoadStaticCE);
                            testobj.AddTest(TD04_TestObj_5p1LoadStaticCE);

                            // Without the 4.2 ohm assertion, neither the run search nor the Vr
                            // measurement takes place, and subtest 9 is not added.
                            if (Assertionpktfor4p2ohms != null)
                            {
                                // Control error packets that start after the 4.2 ohm assertion and
                                // before the end of the captured window.
                                List<QIMsg> _qimsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.QIMsg
                            && x.dStartTime > Assertionpktfor4p2ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).FindAll(x => x.msgType == MsgType.ControlError).Cast<QIMsg>().ToList();
                                // At least 10 packets are needed before searching for a run of 10
                                // consecutive values in -1, 0, +1. Any shortfall is reported as
                                // Incomplete, not Fail.
                                if (_qimsgs.Count >= 10)
                                {
                                    // Asks for a run of 10 consecutive packets whose values are
                                    // -1, 0 or 1. The result is checked for null and for length,
                                    // and each shortfall gives Incomplete.
                                    List<QIMsg> _eppmsgs = m_ObjComm.objhelper.GetMaxConsitiveCEVal(_qimsgs, 10, new List<double>() { -1, 0, 1 });
                                    if (_eppmsgs != null)
                                    {
                                        if (_eppmsgs.Count >= 10)
                                        {
                                            // Pass here covers only the control error run. The Vr
                                            // check below is reported as its own subtest.
                                            TD04_TestObj_ApplyingplusControlError.UpdateTestDesc("Tester sent Sequence of Control Error packets with 0, -1, +1 sent after applying 4.2ohm");
                                            TD04_TestObj_ApplyingplusControlError.UpdateTestResult(TestResult.PASS);

                                            // Vr is measured only after a qualifying run has been
                                            // found.
                                            double TestobjVr4p2ohm = 0;
                                            if (Assertionpktfor4p2ohms != null)
                                            {
                                                // First cannot throw here, because the run holds at
                                                // least 10 packets. The first packet of the run sets
                                                // the Vr sampling time.
                                                QIMsg _qmsgs = _eppmsgs.First();
                                                if (_qmsgs != null)
                                                {
                                                    // Vr is averaged over 0.01, starting 0.05 after the
                                                    // first packet of the qualifying run ends.
                                                    TestobjVr4p2ohm = FWAppObj.FWHost.RTDataManager.GetAverageValue(3, _qmsgs.dStopTime + 0.05, 0.01);
                                                    // The limits are 5.8 V ±5%: 5.8 × 0.95 = 5.51 and
                                                    // 5.8 × 1.05 = 6.09.
                                                    if (TestobjVr4p2ohm < 5.51 || TestobjVr4p2ohm > 6.09)
                                                        TD04_TestObj_Rectified_Volt_Vr.UpdateTestResult(TestResult.FAIL);
                                                    else
                                                        TD04_TestObj_Rectified_Volt_Vr.UpdateTestResult(TestResult.PASS);

                                                    // The limits are written into the description as
                                                    // fixed text, so changing the thresholds above means
                                                    // changing this string as well.
                                                    TD04_TestObj_Rectified_Volt_Vr.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(TestobjVr4p2ohm, Units.MILLI) + " ,at " + ModuleHelper.FormatTime(_qmsgs.dStopTime + 0.05, Units.MILLI) + " Limits[5.51v ~ 6.09v]");
                                                    // _ctime is the same sampling instant used in the
                                                    // description and in the measurement record.
                                                    var _ctime = _qmsgs.dStopTime + 0.05;
                                                    // The start and stop time are both set to the single
                                                    // sampling instant.
                                                    ModuleHelper.Map_TestResult_Index_Timing(TD04_TestObj_Rectified_Volt_Vr, _qmsgs.GlobalPktIndex, _ctime, _ctime);
                                                    // Vr is recorded with its sampling time, and both
                                                    // are turned to text with ToString under the current
                                                    // culture.
                                                    m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", (_qmsgs.dStopTime + 0.05).ToString(), TestobjVr4p2ohm.ToString(), Measurement_Unit.Volts, "None"));
                                                }
                                                else
                                                {
                                                    // Reached only if the run's first element is null.
                                                    // Vr then fails without any reading.
                                                    TD04_TestObj_Rectified_Volt_Vr.UpdateTestDesc("BSUT could not regulate voltage at Final load");
                                                    TD04_TestObj_Rectified_Volt_Vr.UpdateTestResult(TestResult.FAIL);
                                                }
                                            }
                                            // Subtest 9 is added only when the run qualified, so
                                            // every Incomplete path leaves Vr out of the report.
                                            testobj.AddTest(TD04_TestObj_Rectified_Volt_Vr);
                                        }
                                        else
                                        {
                                            // The run search returned fewer than 10 packets.
                                            TD04_TestObj_ApplyingplusControlError.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 4.2ohm");
                                            TD04_TestObj_ApplyingplusControlError.UpdateTestResult(TestResult.INCOMPLETE);
                                        }
                                    }
                                    else
                                    {
                                        // The run search returned null, and this is reported the
                                        // same way as a short run.
                                        TD04_TestObj_ApplyingplusControlError.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 4.2ohm");
                                        TD04_TestObj_ApplyingplusControlError.UpdateTestResult(TestResult.INCOMPLETE);
                                    }

                                }
                                else
                                {
                                    // Fewer than 10 control error packets followed the 4.2 ohm
                                    // assertion inside the window, so no run search is attempted.
                                    TD04_TestObj_ApplyingplusControlError.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 4.2ohm");
                                    TD04_TestObj_ApplyingplusControlError.UpdateTestResult(TestResult.INCOMPLETE);
                                }

                            }
                            else
                            {
                                // The 4.2 ohm load subtest has already failed above, and this
                                // marks the final control error check Incomplete as well.
                                TD04_TestObj_ApplyingplusControlError.UpdateTestDesc("Tester failed to apply 4.2ohm");
                                TD04_TestObj_ApplyingplusControlError.UpdateTestResult(TestResult.INCOMPLETE);
                            }
                            // Added on every branch below the 4.2 ohm check, as the last subtest
                            // for a captured window.
                            testobj.AddTest(TD04_TestObj_ApplyingplusControlError);
                        }
                        else
                        {
                            // With no qualifying power transfer window, only the 4.2 ohm subtest
                            // is added, as a failure. The per-load and control error subtests are
                            // not reported.
                            TD04_TestObj_Set4_2LoadVal.UpdateTestResult(TestResult.FAIL);
                            // This description is used whenever GetAppropiatePhasepackets returns
                            // an empty list, whichever of its conditions was not met.
                            TD04_TestObj_Set4_2LoadVal.UpdateTestDesc("BSUT removed power signal before applying final 4.2 ohms load");
                            testobj.AddTest(TD04_TestObj_Set4_2LoadVal);
                        }
                    }
                    else
                    {
                        // Only Fail is ever assigned to tResult.
                        TestResult tResult = TestResult.FAIL;

                        // This object was already added after the regulation check passed. Here
                        // its result is changed to Fail and it is passed to AddTest a second time.
                        TD04_TestObj_InitRVR5V8.UpdateTestResult(tResult); TD04_TestObj_InitRVR5V8.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run");
                        testobj.AddTest(TD04_TestObj_InitRVR5V8);
                    }

                }

                else
                {
                    TestResult tResult = TestResult.FAIL;

                    // Reached only when the regulation check fails, so no window, load or control
                    // error subtest is reported.
                    TD04_TestObj_InitRVR5V8.UpdateTestResult(tResult); TD04_TestObj_InitRVR5V8.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 5.8V ");
                    testobj.AddTest(TD04_TestObj_InitRVR5V8);
                }
            }
            // Always false. Callers read the subtests attached to testobj instead.
            return bReturnVal;
        }

        /// <summary>
        /// Returns every message from the start of the first qualifying power transfer phase
        /// onward. Returns an empty list if the end load was never asserted after 5.1 ohms, or if
        /// no phase qualifies.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {

            // Returned empty unless a start packet is found, so callers test Count and never get
            // null.
            List<iMsg> lstREQpkts = new List<iMsg>();
            int startpacket = 0;
            // Searches every firmware assertion, not only those inside a phase, for Endload
            // applied after 5.1 ohms. The 5.1 is fixed, so it does not change when a different
            // Endload is passed.
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Static, 5.1);
            if (assStartmsg != null)
            {
                // Phases are scanned in capture order, and the break keeps the first one that
                // qualifies even if a later one lasts longer.
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        // A phase qualifies only if it contains a QI message after the end-load
                        // assertion, meaning power was still flowing after the final load was
                        // applied.
                        var assmsg = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        // A non-null match also means the phase's qIMsgs is not empty, so First
                        // and Last below cannot throw.
                        if (assmsg != null)
                        {
                            // The duration runs from the first message's start to the last
                            // message's stop in the phase.
                            double dphasestime = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            // The phase must last at least 90% of the monitor time. For example,
                            // with 30, the phase needs 27 or more.
                            if (dphasestime >= (dmonitortime - (dmonitortime * 0.1)))
                            {
                                // The window starts at this phase's first packet, which can come
                                // well before the end-load assertion.
                                startpacket = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex; break;
                            }
                        }
                    }
                }
                // A start packet index of 0 is treated as not found, so a phase whose first packet
                // has global index 0 never qualifies.
                if (startpacket > 0)
                {
                    // Messages of all categories are kept, so callers filter the list by category
                    // themselves.
                    for (int j = 0; j < QiPktData.allmgs.Count; j++)
                    { if (QiPktData.allmgs[j].GlobalPktIndex >= startpacket) { lstREQpkts.Add(QiPktData.allmgs[j]); } }
                }
            }
            // The list keeps the order of allmgs, so Last in the caller is the final message of
            // the capture.
            return lstREQpkts;
        }

        /// <summary>
        /// Status steps shown while waiting: communication first, then the seven loads in
        /// descending order. The load sequence here has to match the lookups in
        /// ValidateSubtestEPP1.
        /// </summary>
        public StatusMessage AddStatusMsgs_MP1A()
        {
            // The elements are listed in the order the status steps are shown while
            // waitforvalidMsgs runs.
            List<StatusMessageElement> statusmsgelements = new List<StatusMessageElement>();
            // The first step watches control error packets with MESSAGECOUNT. Unlike the load
            // steps, it is built with false and also has a not-received text.
            StatusMessageElement _stausmsgelement1 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement1.strReceivedExpData = "Tester established Communication with BSUT."; _stausmsgelement1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmsgelements.Add(_stausmsgelement1);

            // Load steps watch assertion messages and carry the expected load in EloadinOhms.
            // Their third constructor argument rises from 2 to 8 in step with the load order.
            StatusMessageElement _stausmsgelement2 = new StatusMessageElement(MsgType.AssersionMsg, true, 2, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement2.EloadinOhms = 84;
            _stausmsgelement2.strReceivedExpData = "Tester draws Load of 84 ohms.";
            statusmsgelements.Add(_stausmsgelement2);

            StatusMessageElement _stausmsgelement3 = new StatusMessageElement(MsgType.AssersionMsg, true, 3, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement3.EloadinOhms = 42;
            _stausmsgelement3.strReceivedExpData = "Tester draws Load of 42 ohms.";
            statusmsgelements.Add(_stausmsgelement3);

            StatusMessageElement _stausmsgelement4 = new StatusMessageElement(MsgType.AssersionMsg, true, 4, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement4.EloadinOhms = 24;
            _stausmsgelement4.strReceivedExpData = "Tester draws Load of 24 ohms.";
            statusmsgelements.Add(_stausmsgelement4);

            StatusMessageElement _stausmsgelement5 = new StatusMessageElement(MsgType.AssersionMsg, true, 5, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement5.EloadinOhms = 11;
            _stausmsgelement5.strReceivedExpData = "Tester draws Load of 11 ohms.";
            statusmsgelements.Add(_stausmsgelement5);

            StatusMessageElement _stausmsgelement6 = new StatusMessageElement(MsgType.AssersionMsg, true, 6, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement6.EloadinOhms = 6.8;
            _stausmsgelement6.strReceivedExpData = "Tester draws Load of 6.8 ohms.";
            statusmsgelements.Add(_stausmsgelement6);

            StatusMessageElement _stausmsgelement7 = new StatusMessageElement(MsgType.AssersionMsg, true, 7, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement7.EloadinOhms = 5.1;
            _stausmsgelement7.strReceivedExpData = "Tester draws Load of 5.1 ohms.";
            statusmsgelements.Add(_stausmsgelement7);

            StatusMessageElement _stausmsgelement8 = new StatusMessageElement(MsgType.AssersionMsg, true, 8, MsgDecodedEnum.MESSAGECOUNT);
            _stausmsgelement8.EloadinOhms = 4.2;
            _stausmsgelement8.strReceivedExpData = "Tester draws Load of 4.2 ohms, Monitor power signal for 120S.";
            statusmsgelements.Add(_stausmsgelement8);

            // The count of 8 matches the number of elements added above.
            StatusMessage _sMsg = new StatusMessage(statusmsgelements, 8);
            // A new StatusMessage is built on each call, so nothing is shared between waits.
            return _sMsg;
        }

    }
}
