/*
 * Runs and then scores one wireless-power transmitter test: the tester walks a load profile from
 * 192 down to 9.6 ohms, and the code checks how the base under test tracked it. ExecuteTestcase
 * runs only for extended-power-profile bases with potential power of at least 15 W. It drives the
 * tester session and stores the captured messages in qIvalidationhelpers. ValidateTest later reads
 * the first stored capture and hands it to ValidateSubtestEPP2, so Execute must run before
 * Validate on the same instance. ValidateSubtestEPP2 builds one result entry per load step and one
 * per load transition, then adds them to the test case's result object. GetAppropiatePhasepackets
 * and AddStatusMsgs_MP1B supply, in turn, the message window that is scored and the status lines
 * shown while the capture runs.
 */
using AppFrameWork;
using TelroTra;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// One test case implementing iTestCase. The caller is expected to assign testCase before
    /// calling ExecuteTestcase, because both Execute and Validate dereference its TestResultObject
    /// without a null check.
    /// </summary>
    public class TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_15W_TC1 : iTestCase
    {
        /// <summary>
        /// Tester communication object used for every session call, wait and helper lookup in this
        /// class. The constructor fills it, and it is never reassigned here except through the
        /// ObjComm setter.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;

        /// <summary>
        /// Backing field for testCase. It holds the test id passed to Start_Service and
        /// Stop_Service and the result object that all sub-test entries are added to.
        /// </summary>
        private TestCaseDetails testObj = null;

        /// <summary>
        /// Captures collected by ExecuteTestcase, one per selected run. ValidateTest only ever
        /// reads element 0, so a second Execute on the same instance appends a capture that is
        /// never scored.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        /// <summary>
        /// Exposes testObj; ExecuteTestcase reads it both as testCase and as testObj, and both
        /// names refer to the same object.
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
        /// Lets a caller replace the communication object created in the constructor; any
        /// replacement must be in place before ExecuteTestcase runs.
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
        /// Exposes the capture list; ValidateTest treats an empty list as a run that captured
        /// nothing.
        /// </summary>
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
        /// Constructor
        /// </summary>
        public TD_5_4_1_Test_MP_TX_PERF_POWGUARANT_15W_TC1()
        {
            // Gets the shared tester communication configuration once, at construction, so every
            // later call uses the same instance.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            // Starts the list empty rather than null, so the Count check in ValidateTest needs no
            // null guard.
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// ExecuteTestcase
        /// </summary>
        /// <returns></returns>
        public bool ExecuteTestcase()
        {
            // Stays false on every path; callers learn the outcome from TestResultObject, not from
            // this return value.
            bool bReturn = false;

            // Only extended-power-profile bases are tested; any other profile skips the whole
            // session and records NORESULT with an explanation.
            if (QIHelper._dutProfile == DutProfile.EXTENDED_POWER_PROFILE)
            {
                // The comparison relies on the ordering of PotentialPower values, so bases rated
                // at 15 W and above qualify and lower ratings are marked NORESULT.
                if (ModuleHelper.potentialPower >= PotentialPower.Power15W)
                {
                    //base:start_servce
                    m_ObjComm.Start_Service(testObj.TestId, null, false, 95);
                    // Start_Service has already run at this point, so Stop_Service still runs when
                    // the test is not selected; an unselected test stores no capture and later
                    // falls into ValidateTest's empty-list branch.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        // Opens the tester session on the MP1B coil. The enum arguments choose the
                        // receiver identity and charge capability that the tester presents to the
                        // base.
                        m_ObjComm.StartTestCase((int)REICDID.EPP1, (int)ChargeCapability.PS1_ColNode1U, CoilType.MP1B, true, true, true);

                        //Tune the Vrect(12V)
                        m_ObjComm.Pol_UserInteractions(TestAction.SEND_NOTIFICATION, CoilType.MP1B, true, true);

                        // Pauses 500 ms between the notification and the quit interaction, so the
                        // two actions reach the tester as separate steps.
                        m_ObjComm.WaitFor(500);

                        m_ObjComm.Pol_UserInteractions(TestAction.SEND_QUIT, CoilType.MP1B, true, true);

                        // WaitForMessage method will block all the messages / packets received from FW, and BSUT must send valid PROP: Renegotiate or SEND POWER within default timer i.e 300s
                        m_ObjComm.waitforvalidMsgs(10, m_ObjComm.QITimingParameters._5_MinutesDelay, m_ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1B());
                        // A skip raised during the wait marks the result SKIPPED, but the capture
                        // is still stored below; ValidateTest then sees the SKIPPED state and
                        // evaluates nothing.
                        if (ModuleHelper.IsSkip_testCase)
                        {
                            testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                            testCase.TestResultObject.UpdateTestDesc("Testcase is skipped", 1);
                        }
                        // Snapshots the messages the tester collected, with no compliance subtest,
                        // tagged with the MP1B coil; this is the single input that ValidateTest
                        // scores.
                        qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.MP1B));
                    }

                    //base:Stop_serevice
                    m_ObjComm.Stop_Service(testObj.TestId);

                }
                else
                {
                    // A base below the 15 W threshold gets NORESULT instead of a failure, and no
                    // tester session is started.
                    testObj.TestResultObject.UpdateTestResult(TestResult.NORESULT);
                    testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 15W", -1);
                }
            }
            else
            {
                // Non-extended profiles are reported the same way as underpowered bases: NORESULT
                // plus a description, with no session.
                testObj.TestResultObject.UpdateTestResult(TestResult.NORESULT);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.", -1);
            }
            // The result value is unused by this method's own logic; see the note on bReturn.
            return bReturn;
        }

        /// <summary>
        /// VlidateTest
        /// </summary>
        /// <returns></returns>
        public bool ValidateTest()
        {
            // Always returned as false; outcomes live in TestResultObject.
            bool bReturn = false;
            try
            {
                // With no capture, a result still at NORESULT (the applicability rejections in
                // ExecuteTestcase) is left unchanged. Any other state becomes ScriptError with a
                // re-run hint, for example an unselected test or one whose session produced
                // nothing.
                if (qIvalidationhelpers.Count > 0)
                {
                    QITestResult testobj = testCase.TestResultObject;
                    // A SKIPPED result is reset to RUNNING and no sub-tests are evaluated.
                    // Otherwise only the first capture is validated.
                    if (testobj.TestResult == TestResult.SKIPPED)
                    { testobj.TestResult = TestResult.RUNNING; }
                    else
                        ValidateSubtestEPP2(testobj, qIvalidationhelpers[0]);
                }
                else
                { if (testCase.TestResultObject.TestResult != TestResult.NORESULT) { testCase.TestResultObject.UpdateTestResult(TestResult.ScriptError); testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run", -1); } }
            }
            catch (Exception Ex)
            {
                // Any exception thrown while scoring, for example a parse failure of the coil
                // voltage string in ValidateSubtestEPP2, turns the whole test into ScriptError,
                // with the exception message appended to the description.
                testCase.TestResultObject.UpdateTestResult(TestResult.ScriptError);
                testCase.TestResultObject.UpdateTestDesc("Validation error: " + Ex.Message, -1);
            }
            // Always false; callers read the test result object instead.
            return bReturn;
        }

        /// <summary>
        /// Scores one capture. It first confirms the base regulated to 12 V and entered power
        /// transfer. It then finds the load-assertion message for each step of the profile 192, 96,
        /// 82, 42, 27, 20, 16, 13, 11 and 9.6 ohms, records a power reading per step, and checks
        /// control-error behaviour across each adjacent pair of loads. Finally it checks the
        /// control-error pattern and rectified voltage after the 9.6 ohm step. Each entry is added
        /// to testobj in a fixed order, so the report order is the order of the AddTest calls, not
        /// the numeric ids passed to the constructors.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {

            bool bReturn = false;
            // Every sub-test entry is created up front with a description and an index from 1 to
            // 23. Entries on branches that are never reached are simply never added to testobj.
            QITestResult TPR_PTC12V = new QITestResult("TD 5_4_1_#MP1B : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            QITestResult TPR_192 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to_192ohms Load ", 2);
            QITestResult TPR_96 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 96ohms Load", 3);
            QITestResult TPR_82 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 82ohms Load", 4);
            QITestResult TPR_42 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 42ohms Load", 5);
            QITestResult TPR_27 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 27ohms Load", 6);
            QITestResult TPR_20 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 20ohms Load", 7);
            QITestResult TPR_16 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 16ohms Load", 8);
            QITestResult TPR_13 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 13ohms Load", 9);
            QITestResult TPR_11 = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 11ohms Load", 10);
            QITestResult TPR_96L = new QITestResult("TD 5_4_1_#MP1B : Set TPR to 9.6ohms Load", 11);
            // Receives the voltage check made after the final 9.6 ohm load, with limits of 11.4 V
            // to 12.6 V, which is 12 V plus or minus 5 percent.
            QITestResult TPR_96LVOLOT = new QITestResult("TD 5_4_1_#MP1B : Measure rectified voltage Vr", 12);
            // The ten control-error entries from here to TPR_CE_11 each cover one adjacent pair of
            // loads, named after the first load of the pair: TPR_CE_192 covers 192 to 96, and
            // TPR_CE_11 covers 11 to 9.6.
            QITestResult TPR_CE_192 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 13);
            QITestResult TPR_CE_96 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 14);
            QITestResult TPR_CE_82 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 15);
            QITestResult TPR_CE_42 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 16);
            QITestResult TPR_CE_27 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 17);
            QITestResult TPR_CE_20 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 18);
            QITestResult TPR_CE_16 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 19);
            QITestResult TPR_CE_13 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 20);
            QITestResult TPR_CE_11 = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets", 21);
            // Scored separately at the end, from the control-error packets that follow the 9.6 ohm
            // assertion.
            QITestResult TPR_CE_96L = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets after applying 9.6 ohms", 22);
            // Covers the interval from an earlier assertion found by GetPrevAssertionMessage up to
            // the 192 ohm step. Unlike the pair checks, it searches the whole capture's QI
            // messages rather than the trimmed window.
            QITestResult TPR_CE_192_REV = new QITestResult("TD 5_4_1_#MP1B :Verify control error packets before applying 192 ohms", 23);
            // The first gate: if the phase data does not show the base regulating to the requested
            // 12 V, only TPR_PTC12V is reported and nothing else is evaluated.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(TPR_PTC12V, QiPktData.QIPhaseControl, 12, 5, true))
            {
                //Add result to Testobj
                testobj.AddTest(TPR_PTC12V);
                // The second gate: a matching power-transfer phase must exist in the capture. The
                // numeric arguments select it inside the helper, together with the SignalStrength
                // message type.
                QIPhaseControl ptc12vmsgs = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.Power_Transfer_Phase, 0, 70, MsgType.SignalStrength);
                if (ptc12vmsgs != null)
                {
                    // Limits scoring to the messages from the start of a power-transfer phase that
                    // follows the 9.6 ohm assertion and lasts at least 27 s, which is 90 percent
                    // of the 30 passed in. An empty result means no such phase was found.
                    List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 9.6, 30);
                    if (qigarenteedpowermsgs.Count > 0)
                    {
                        //findget Messages
                        List<QIMsg> qimsgs = new List<QIMsg>();
                        // Keeps only QI protocol messages from the window, cast to QIMsg. Each
                        // pair check below searches this list for control-error packets.
                        foreach (var item in qigarenteedpowermsgs)
                        {
                            if (item.msgCategory == MsgCategory.QI_Message)
                                qimsgs.Add((QIMsg)item);

                        }

                        // Load-assertion messages from the same window; every per-step lookup
                        // below searches only this list, so assertions before the window's start
                        // are not considered.
                        List<AssersionMsg> asslst = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.Load_Assersion_Message).Cast<AssersionMsg>().ToList();
                        // Each lookup passes the target load in ohms and, as its last argument,
                        // the load applied just before it in the sequence, with -1 for the first
                        // step. A lookup that finds nothing returns null, and that step is marked
                        // ScriptError.
                        AssersionMsg asr192ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 192, EloadMode.Static, -1);

                        if (asr192ohms != null)
                        {
                            // Both channel averages are taken from one second after the assertion
                            // started, which lets the load settle, with 0.5 as the averaging
                            // argument. Their product is what the description reports as watts.
                            var Vout_192 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr192ohms.dStartTime + 1, 0.5);
                            var Vrec_192 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr192ohms.dStartTime + 1, 0.5);
                            // A step that was found is logged as NORESULT, meaning information
                            // only: the measured power is reported but not judged against any
                            // limit.
                            TPR_192.UpdateTestResult(TestResult.NORESULT);
                            TPR_192.UpdateTestDesc("TPR_MP1B Switched its load to 192ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_192 * Vrec_192, Units.Watts) + "Measured time:" + ModuleHelper.FormatTime(asr192ohms.dStartTime + 1, Units.SECONDS), -1);
                            // Links the entry to the assertion's packet index and its start and
                            // stop times, so the report can point at where this step happened in
                            // the capture.
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_192, asr192ohms.GlobalPktIndex, asr192ohms.dStartTime, asr192ohms.dStopTime);
                            // Records the applied resistance as a measurement keyed by the
                            // assertion start time. Each later step that records a measurement
                            // adds one more item to the same shared list.
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr192ohms.dStartTime.ToString(), "192", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            // Failing to find the 192 ohm step is a setup problem, so ScriptError
                            // is used rather than FAIL; the later pair checks that involve 192
                            // ohms are also marked ScriptError.
                            TPR_192.UpdateTestResult(TestResult.ScriptError);
                            TPR_192.UpdateTestDesc("TPR_MP1B could not switched its load to 192ohms.verify setup and re-run.", -1);
                        }
                        // Load-step entries are added to testobj as each step is evaluated. The
                        // control-error entries are held back and added together after the 9.6 ohm
                        // step.
                        testobj.AddTest(TPR_192);

                        // Default value passed to GetPrevAssertionMessage when no usable message
                        // of type code 65329 is in the capture.
                        double RectVoltage = 9.6;
                        // Takes the first message in the whole capture whose type code is 65329;
                        // its decoded Vout element feeds the value calculation below.
                        QIMsg ctlerrmsg = QiPktData.qIMsgs.Find(x => (int)x.msgType == 65329);

                        // Without that message, vout is 0; the ctlerrmsg null test on the next
                        // line keeps the default in that case.
                        double vout = ctlerrmsg != null ? m_ObjComm.objhelper.GetQIdecodedElement(ctlerrmsg.iMsgElements, MsgDecodedEnum.Vout).DecodedVal : 0;
                        // The value is replaced only when half the decoded Vout is below 15. It
                        // becomes the square of the MP1B coil voltage divided by half of Vout. For
                        // example, a coil string parsed as 10 and a Vout of 20 give 100 / 10 = 10.
                        // A decoded Vout of 0 also passes the check and produces an infinite value
                        // when the coil voltage is non-zero.
                        if (ctlerrmsg != null && vout / 2 < 15)
                        {
                            //Calculatge RectVoltage
                            RectVoltage = Math.Pow(Double.Parse(EnumHelper.GetCoilVoltageFromEnum(CoilType.MP1B)), 2) / (vout / 2);
                        }
                        //Validate Control Error btw 192 and 96 o
                        AssersionMsg prevmsg = m_ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 192, RectVoltage, 2);
                        // Both ends are required for the reverse check; the description says which
                        // end was missing, and either gap is a ScriptError.
                        if (prevmsg != null)
                        {
                            if (asr192ohms != null)
                            {
                                // Checks control errors from the earlier assertion up to the 192
                                // ohm step, searching all QI messages of the capture.
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_192_REV, QiPktData.qIMsgs, prevmsg, asr192ohms);
                            }
                            else
                            {
                                TPR_CE_192_REV.UpdateTestDesc("Load 192 ohms was not applied", -1);
                                TPR_CE_192_REV.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_192_REV.UpdateTestDesc("Calibration load was not applied", -1);
                            TPR_CE_192_REV.UpdateTestResult(TestResult.ScriptError);
                        }

                        // The second step looks for 96 ohms preceded by 192. Each later lookup
                        // passes the load before it in the same way, so the profile must be
                        // applied in exactly this order to be found.
                        AssersionMsg asr96ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 96, EloadMode.Static, 192);
                        if (asr96ohms != null)
                        {
                            var Vout_96 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr96ohms.dStartTime + 1, 0.5);
                            var Vrec_96 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr96ohms.dStartTime + 1, 0.5);
                            TPR_96.UpdateTestResult(TestResult.NORESULT);
                            TPR_96.UpdateTestDesc("TPR_MP1B Switched its load to 96ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_96 * Vrec_96, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr96ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_96, asr96ohms.GlobalPktIndex, asr96ohms.dStartTime, asr96ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr96ohms.dStartTime.ToString(), "96", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_96.UpdateTestResult(TestResult.ScriptError);
                            TPR_96.UpdateTestDesc("TPR_MP1B could not switched its load to 96ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_96);

                        //Validate CE error b/w 96 and 192
                        if (asr192ohms != null)
                        {
                            // Every pair check needs both of its load steps. A missing first step
                            // is reported ahead of a missing second step, and either case gives
                            // ScriptError.
                            if (asr96ohms != null)
                            {
                                // Scores the control-error packets between the 192 and 96 ohm
                                // assertions and writes the verdict into TPR_CE_192.
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_192, qimsgs, asr192ohms, asr96ohms);
                            }

                            else
                            {
                                TPR_CE_192.UpdateTestDesc("Load 96ohms was not applied", -1);
                                TPR_CE_192.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_192.UpdateTestDesc("Load 192ohms was not applied", -1);
                            TPR_CE_192.UpdateTestResult(TestResult.ScriptError);
                        }


                        // 82 ohms following 96; it has the same measurement, mapping and reporting
                        // steps as the earlier loads.
                        AssersionMsg asr82ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 82, EloadMode.Static, 96);
                        if (asr82ohms != null)
                        {
                            var Vout_82 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr82ohms.dStartTime + 1, 0.5);
                            var Vrec_82 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr82ohms.dStartTime + 1, 0.5);
                            TPR_82.UpdateTestResult(TestResult.NORESULT);
                            TPR_82.UpdateTestDesc("TPR_MP1B Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_82 * Vrec_82, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr82ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_82, asr82ohms.GlobalPktIndex, asr82ohms.dStartTime, asr82ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr82ohms.dStartTime.ToString(), "82", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_82.UpdateTestResult(TestResult.ScriptError);
                            TPR_82.UpdateTestDesc("TPR_MP1B could not switched its load to 82ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_82);

                        //Validate CE error b/w 96 and 82
                        if (asr96ohms != null)
                        {
                            if (asr82ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_96, qimsgs, asr96ohms, asr82ohms);
                            }
                            else
                            {
                                TPR_CE_96.UpdateTestDesc("Load 82ohms was not applied", -1);
                                TPR_CE_96.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_96.UpdateTestDesc("Load 96ohms was not applied", -1);
                            TPR_CE_96.UpdateTestResult(TestResult.ScriptError);
                        }
                        // 42 ohms following 82.
                        AssersionMsg asr42ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 42, EloadMode.Static, 82);
                        if (asr42ohms != null)
                        {
                            var Vout_42 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr42ohms.dStartTime + 1, 0.5);
                            var Vrec_42 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr42ohms.dStartTime + 1, 0.5);
                            TPR_42.UpdateTestResult(TestResult.NORESULT);
                            TPR_42.UpdateTestDesc("TPR_MP1B Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_42 * Vrec_42, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr42ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_42, asr42ohms.GlobalPktIndex, asr42ohms.dStartTime, asr42ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr42ohms.dStartTime.ToString(), "42", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_42.UpdateTestResult(TestResult.ScriptError);
                            TPR_42.UpdateTestDesc("TPR_MP1B could not switched its load to 42ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_42);

                        //Validate CE error b/w 82 and 42
                        if (asr82ohms != null)
                        {
                            if (asr42ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_82, qimsgs, asr82ohms, asr42ohms);
                            }
                            else
                            {
                                TPR_CE_82.UpdateTestDesc("Load 42ohms was not applied", -1);
                                TPR_CE_82.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_82.UpdateTestDesc("Load 82ohms was not applied", -1);
                            TPR_CE_82.UpdateTestResult(TestResult.ScriptError);
                        }
                        // 27 ohms following 42.
                        AssersionMsg asr27ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 27, EloadMode.Static, 42);
                        if (asr27ohms != null)
                        {
                            var Vout_27 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr27ohms.dStartTime + 1, 0.5);
                            var Vrec_27 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr27ohms.dStartTime + 1, 0.5);
                            TPR_27.UpdateTestResult(TestResult.NORESULT);
                            TPR_27.UpdateTestDesc("TPR_MP1B Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_27 * Vrec_27, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr27ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_27, asr27ohms.GlobalPktIndex, asr27ohms.dStartTime, asr27ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr27ohms.dStartTime.ToString(), "27", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_27.UpdateTestResult(TestResult.ScriptError);
                            TPR_27.UpdateTestDesc("TPR_MP1B could not switched its load to 27ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_27);

                        //Validate CE error b/w 42 and 27
                        if (asr42ohms != null)
                        {
                            if (asr27ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_42, qimsgs, asr42ohms, asr27ohms);
                            }
                            else
                            {
                                TPR_CE_42.UpdateTestDesc("Load 27ohms was not applied", -1);
                                TPR_CE_42.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_42.UpdateTestDesc("Load 42ohms was not applied", -1);
                            TPR_CE_42.UpdateTestResult(TestResult.ScriptError);
                        }
                        // 20 ohms following 27.
                        AssersionMsg asr20ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 20, EloadMode.Static, 27);
                        if (asr20ohms != null)
                        {
                            var Vout_20 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr20ohms.dStartTime + 1, 0.5);
                            var Vrec_20 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr20ohms.dStartTime + 1, 0.5);
                            TPR_20.UpdateTestResult(TestResult.NORESULT);
                            TPR_20.UpdateTestDesc("TPR_MP1B Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_20 * Vrec_20, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr20ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_20, asr20ohms.GlobalPktIndex, asr20ohms.dStartTime, asr20ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr20ohms.dStartTime.ToString(), "20", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_20.UpdateTestResult(TestResult.ScriptError);
                            TPR_20.UpdateTestDesc("TPR_MP1B could not switched its load to 20ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_20);

                        //Validate CE error b/w 27 and 20
                        if (asr27ohms != null)
                        {
                            if (asr20ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_27, qimsgs, asr27ohms, asr20ohms);
                            }
                            else
                            {
                                TPR_CE_27.UpdateTestDesc("Load 20ohms was not applied", -1);
                                TPR_CE_27.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_27.UpdateTestDesc("Load 27ohms was not applied", -1);
                            TPR_CE_27.UpdateTestResult(TestResult.ScriptError);
                        }
                        // 16 ohms following 20.
                        AssersionMsg asr16ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 16, EloadMode.Static, 20);
                        if (asr16ohms != null)
                        {
                            var Vout_16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr16ohms.dStartTime + 1, 0.5);
                            var Vrec_16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr16ohms.dStartTime + 1, 0.5);
                            TPR_16.UpdateTestResult(TestResult.NORESULT);
                            TPR_16.UpdateTestDesc("TPR_MP1B Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_16 * Vrec_16, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr16ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_16, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr16ohms.dStartTime.ToString(), "16", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_16.UpdateTestResult(TestResult.ScriptError);
                            TPR_16.UpdateTestDesc("TPR_MP1B could not switched its load to 16ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_16);

                        //Validate CE error b/w 20 and 16
                        if (asr20ohms != null)
                        {
                            if (asr16ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_20, qimsgs, asr20ohms, asr16ohms);
                            }
                            else
                            {
                                TPR_CE_20.UpdateTestDesc("Load 16ohms was not applied", -1);
                                TPR_CE_20.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_20.UpdateTestDesc("Load 20ohms was not applied", -1);
                            TPR_CE_20.UpdateTestResult(TestResult.ScriptError);
                        }
                        // 13 ohms following 16.
                        AssersionMsg asr13ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 13, EloadMode.Static, 16);
                        if (asr13ohms != null)
                        {
                            var Vout_13 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr13ohms.dStartTime + 1, 0.5);
                            var Vrec_13 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr13ohms.dStartTime + 1, 0.5);
                            TPR_13.UpdateTestResult(TestResult.NORESULT);
                            TPR_13.UpdateTestDesc("TPR_MP1B Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_13 * Vrec_13, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr13ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_13, asr13ohms.GlobalPktIndex, asr13ohms.dStartTime, asr13ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr13ohms.dStartTime.ToString(), "13", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_13.UpdateTestResult(TestResult.ScriptError);
                            TPR_13.UpdateTestDesc("TPR_MP1B could not switched its load to 13ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_13);

                        //Validate CE error b/w 16 and 13
                        if (asr16ohms != null)
                        {
                            if (asr13ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_16, qimsgs, asr16ohms, asr13ohms);
                            }
                            else
                            {
                                TPR_CE_16.UpdateTestDesc("Load 13ohms was not applied", -1);
                                TPR_CE_16.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_16.UpdateTestDesc("Load 16ohms was not applied", -1);
                            TPR_CE_16.UpdateTestResult(TestResult.ScriptError);
                        }

                        // 11 ohms following 13.
                        AssersionMsg asr11ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 11, EloadMode.Static, 13);

                        // Unlike the other steps, the 11 ohm entry gets only its result and
                        // description here; no packet-index mapping and no resistance measurement
                        // are recorded for it.
                        if (asr11ohms != null)
                        {
                            var Vout_11 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr11ohms.dStartTime + 1, 0.5);
                            var Vrec_11 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr11ohms.dStartTime + 1, 0.5);
                            TPR_11.UpdateTestResult(TestResult.NORESULT);
                            TPR_11.UpdateTestDesc("TPR_MP1B Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_11 * Vrec_11, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr11ohms.dStartTime + 1, Units.SECONDS), -1);
                        }
                        else
                        {
                            TPR_11.UpdateTestResult(TestResult.ScriptError);
                            TPR_11.UpdateTestDesc("TPR_MP1B could not switched its load to 11ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_11);

                        //Validate CE error b/w 13 and 11
                        if (asr13ohms != null)
                        {
                            if (asr11ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_13, qimsgs, asr13ohms, asr11ohms);
                            }
                            else
                            {
                                TPR_CE_13.UpdateTestDesc("Load 11ohms was not applied", -1);
                                TPR_CE_13.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_13.UpdateTestDesc("Load 13ohms was not applied", -1);
                            TPR_CE_13.UpdateTestResult(TestResult.ScriptError);
                        }
                        // The final 9.6 ohm step following 11; it is the same load that
                        // GetAppropiatePhasepackets used to choose the window.
                        AssersionMsg asr906ohms = m_ObjComm.objhelper.GetloadMessage(asslst, 9.6, EloadMode.Static, 11);
                        if (asr906ohms != null)
                        {
                            var Vout_906 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.Power, asr906ohms.dStartTime + 1, 0.5);
                            var Vrec_906 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, asr906ohms.dStartTime + 1, 0.5);
                            TPR_96L.UpdateTestResult(TestResult.NORESULT);
                            TPR_96L.UpdateTestDesc("TPR_MP1B Switched its load to 9.6ohms. Measured power is :" + ModuleHelper.FormatPower(Vout_906 * Vrec_906, Units.Watts) + "Measured at:" + ModuleHelper.FormatTime(asr906ohms.dStartTime + 1, Units.SECONDS), -1);
                            ModuleHelper.Map_TestResult_Index_Timing(TPR_96L, asr906ohms.GlobalPktIndex, asr906ohms.dStartTime, asr906ohms.dStopTime);
                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr906ohms.dStartTime.ToString(), "9.6", Measurement_Unit.OHM, "None"));
                        }
                        else
                        {
                            TPR_96L.UpdateTestResult(TestResult.ScriptError);
                            TPR_96L.UpdateTestDesc("TPR_MP1B could not switched its load to 9.6ohms.verify setup and re-run.", -1);
                        }
                        testobj.AddTest(TPR_96L);

                        //Validate CE error b/w 11 and 9.6
                        if (asr11ohms != null)
                        {
                            if (asr906ohms != null)
                            {
                                m_ObjComm.objhelper.ValidateCEbetweenLoad(TPR_CE_11, qimsgs, asr11ohms, asr906ohms);
                            }
                            else
                            {
                                TPR_CE_11.UpdateTestDesc("Load 9.6ohms was not applied", -1);
                                TPR_CE_11.UpdateTestResult(TestResult.ScriptError);
                            }
                        }
                        else
                        {
                            TPR_CE_11.UpdateTestDesc("Load 11ohms was not applied", -1);
                            TPR_CE_11.UpdateTestResult(TestResult.ScriptError);
                        }
                        //Add ctlerr
                        testobj.AddTest(TPR_CE_192_REV);
                        // Pair checks appear in the report in load order, after the reverse check
                        // and before the final 9.6 ohm control-error entry.
                        testobj.AddTest(TPR_CE_192);
                        testobj.AddTest(TPR_CE_96);
                        testobj.AddTest(TPR_CE_82);
                        testobj.AddTest(TPR_CE_42);
                        testobj.AddTest(TPR_CE_27);
                        testobj.AddTest(TPR_CE_20);
                        testobj.AddTest(TPR_CE_16);
                        testobj.AddTest(TPR_CE_13);
                        testobj.AddTest(TPR_CE_11);

                        //TPR_CE_96L
                        if (asr906ohms != null)
                        {
                            // Control-error packets that start after the 9.6 ohm assertion and
                            // before the end of the last message in the window. The category
                            // filter runs before the cast, so only QI messages are converted to
                            // QIMsg.
                            List<QIMsg> _9_6ohmsqimsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.QI_Message && x.dStartTime > asr906ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.ControlError);

                            // At least ten such packets must exist before a consecutive run of ten
                            // can be searched; fewer gives FAIL.
                            if (_9_6ohmsqimsgs.Count >= 10)
                            {
                                // Asks for a run of at least ten consecutive control-error packets
                                // whose values are all -1, 0 or +1, meaning the base has settled.
                                // A null or short return is treated the same as too few packets.
                                List<QIMsg> ctlerr_0_to_neg1_rsp = m_ObjComm.objhelper.GetMaxConsitiveCEVal(_9_6ohmsqimsgs, 10, new List<double>() { -1, 0, 1 });
                                if (ctlerr_0_to_neg1_rsp != null)
                                {
                                    // Ten or more qualifying packets mark TPR_CE_96L as NORESULT
                                    // and lead to the voltage reading.
                                    if (ctlerr_0_to_neg1_rsp.Count >= 10)
                                    {
                                        TPR_CE_96L.UpdateTestDesc("Tester sent Sequence of Control Error packets with 0, -1, +1 sent after applying 9.6ohm", -1);
                                        TPR_CE_96L.UpdateTestResult(TestResult.NORESULT);
                                        double measuredvout = 0;
                                        if (asr906ohms != null)
                                        {
                                            QIMsg endmsg = ctlerr_0_to_neg1_rsp.First();
                                            if (endmsg != null)
                                            {
                                                // Samples TX1_AMP 50 ms after the end of the first
                                                // packet in the settled run, with 0.01 as the
                                                // averaging argument, and treats that value as the
                                                // rectified voltage.
                                                measuredvout = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)EnumChannels.TX1_AMP, endmsg.dStopTime + 0.05, 0.01);
                                                // Outside 11.4 to 12.6 V gives ScriptError, not
                                                // FAIL; inside the limits gives NORESULT. Examples:
                                                // 12.7 V is out of range and 12.0 V is in range.
                                                if (measuredvout < 11.4 || measuredvout > 12.6)
                                                    TPR_96LVOLOT.UpdateTestResult(TestResult.ScriptError);
                                                else
                                                    TPR_96LVOLOT.UpdateTestResult(TestResult.NORESULT);
                                                TPR_96LVOLOT.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(measuredvout, Units.Voltage) + " ,at " + ModuleHelper.FormatTime(endmsg.dStopTime + 0.05, Units.SECONDS) + " Limits[11.4v ~ 12.6v]", -1);
                                                // The same sample time is used for both the start
                                                // and the end of the mapping, so the report points
                                                // at one instant.
                                                double dtime = endmsg.dStopTime + 0.05;
                                                ModuleHelper.Map_TestResult_Index_Timing(TPR_96LVOLOT, endmsg.GlobalPktIndex, dtime, dtime);
                                                m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", dtime.ToString(), measuredvout.ToString(), Measurement_Unit.VOLT, "None"));
                                            }
                                            else
                                            {
                                                TPR_96LVOLOT.UpdateTestDesc("BSUT could not regulate voltage at Final load", -1);
                                                TPR_96LVOLOT.UpdateTestResult(TestResult.ScriptError);
                                            }

                                        }
                                    }
                                    else
                                    {
                                        // The search ran but returned fewer than ten settled
                                        // packets; this is a FAIL, unlike the ScriptError used for
                                        // missing load steps.
                                        TPR_CE_96L.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 9.6ohm", -1);
                                        TPR_CE_96L.UpdateTestResult(TestResult.FAIL);
                                    }
                                }
                                else
                                {
                                    TPR_CE_96L.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 9.6ohm", -1);
                                    TPR_CE_96L.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                // Fewer than ten control-error packets after the 9.6 ohm load, so
                                // the settled-run search is skipped.
                                TPR_CE_96L.UpdateTestDesc("Tester failed to send 10 Control Error packets with 0, -1, +1 after applying 9.6ohm", -1);
                                TPR_CE_96L.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {
                            // Without a 9.6 ohm assertion there is no window to check, so
                            // TPR_CE_96L fails outright.
                            TPR_CE_96L.UpdateTestDesc("Tester failed to apply 9.6ohm", -1);
                            TPR_CE_96L.UpdateTestResult(TestResult.FAIL);
                        }
                        testobj.AddTest(TPR_CE_96L);

                    }
                    else
                    {
                        // Reached when GetAppropiatePhasepackets returns nothing. Only this entry
                        // is added after the PTC result, and no per-load or control-error entries
                        // appear.
                        TPR_96L.UpdateTestResult(TestResult.ScriptError);
                        TPR_96L.UpdateTestDesc("BSUT removed power signal before applying final 9.6 ohms load", -1);
                        testobj.AddTest(TPR_96L);
                    }
                }
                else
                {
                    // The PTC entry was already added above with its validation result. It is
                    // updated to ScriptError here and passed to AddTest again.
                    TPR_PTC12V.UpdateTestResult(TestResult.ScriptError);
                    TPR_PTC12V.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run", -1);
                    //Add result to Testobj
                    testobj.AddTest(TPR_PTC12V);
                }
            }
            else
            {
                // The 12 V regulation check failed, so this single entry is the whole report for
                // the capture.
                TPR_PTC12V.UpdateTestResult(TestResult.ScriptError);
                TPR_PTC12V.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ", -1);

                //Add result to Testobj
                testobj.AddTest(TPR_PTC12V);
            }
            // Always false; the verdicts live in the entries added to testobj.
            return bReturn;
        }

        /// <summary>
        /// Returns every captured message from the first qualifying power-transfer phase onward. A
        /// phase qualifies when it has a message after the static Endload assertion whose previous
        /// load was 11, and when it lasts at least 90 percent of dmonitortime. Without that
        /// assertion, or without such a phase, the list comes back empty.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            // Starts empty, so callers can test Count instead of checking for null.
            List<iMsg> required_qimsgs = new List<iMsg>();
            // Zero means no phase was found; a qualifying phase whose first packet index is 0 is
            // therefore treated the same as none.
            int GlobalIndex = 0;
            // The previous-load argument is fixed at 11, so this lookup matches only an Endload
            // step that directly follows 11 ohms, whatever Endload is passed in.
            AssersionMsg assStartmsg = m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Static, 11);
            if (assStartmsg != null)
            {
                // Phases are scanned in capture order and the loop stops at the first match, so an
                // earlier long phase wins over later ones.
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Power_Transfer_Phase)
                    {
                        // A phase counts only if it holds at least one packet with a higher global
                        // index than the assertion, meaning it was still running after the load
                        // was applied.
                        QIMsg checkpwrmode = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (checkpwrmode != null)
                        {
                            // The duration runs from the start of the phase's first message to the
                            // end of its last. A phase with no messages would already have been
                            // rejected by the check above.
                            double Monitortime = QiPktData.QIPhaseControl[i].qIMsgs.Last().dStopTime - QiPktData.QIPhaseControl[i].qIMsgs.First().dStartTime;
                            // Allows 10 percent slack on the monitor time: with dmonitortime 30,
                            // any phase lasting 27 s or longer qualifies.
                            if (Monitortime >= dmonitortime - (dmonitortime * 0.1))
                            {
                                // Remembers where the qualifying phase begins; the window starts
                                // there, not at the assertion.
                                GlobalIndex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                                break;
                            }
                        }
                    }
                }

                // Only a non-zero start index fills the window, matching the sentinel described
                // above.
                if (GlobalIndex > 0)
                {
                    // Copies every captured message at or after that index, of any category, into
                    // the window; ValidateSubtestEPP2 then sorts them into QI messages and load
                    // assertions.
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= GlobalIndex)
                            required_qimsgs.Add(QiPktData.allmgs[i]);
                    }

                }
            }
            // Returned in allmgs order; an unmatched assertion or phase returns the empty list.
            return required_qimsgs;
        }

        //function to pass phase charge message loop count and status messages for periodic updates in report window
        public StatusMessage AddStatusMsgs_MP1B()
        {
            // Builds the progress descriptors that waitforvalidMsgs uses while the capture runs,
            // one per milestone, in the order the milestones are expected.
            List<StatusMessageElement> periodicstatusmsgs = new List<StatusMessageElement>();

            // First milestone: a ControlError packet, numbered 1, shows that communication is
            // established. Only this element also carries a not-received text, which asks the
            // operator to adjust the coil.
            StatusMessageElement Id = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MfrCode, null);
            Id.strReceivedExpData = "Tester established Communication with BSUT.";
            Id.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            periodicstatusmsgs.Add(Id);


            // Milestones 2 to 11 are EndPowerTransfer entries, each tagged with a load in ohms.
            // Their loads follow the same 192 to 9.6 sequence that ValidateSubtestEPP2 checks.
            StatusMessageElement aASS192 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 2, MsgDecodedEnum.MfrCode, null);
            aASS192.EloadinOhms = 192;
            aASS192.strReceivedExpData = "Tester draws Load of 192 ohms.";
            periodicstatusmsgs.Add(aASS192);

            StatusMessageElement aASS96 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 3, MsgDecodedEnum.MfrCode, null);
            aASS96.EloadinOhms = 96;
            aASS96.strReceivedExpData = "Tester draws Load of 96 ohms.";
            periodicstatusmsgs.Add(aASS96);

            StatusMessageElement aASS82 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 4, MsgDecodedEnum.MfrCode, null);
            aASS82.EloadinOhms = 82;
            aASS82.strReceivedExpData = "Tester draws Load of 82 ohms.";
            periodicstatusmsgs.Add(aASS82);

            StatusMessageElement aASS42 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 5, MsgDecodedEnum.MfrCode, null);
            aASS42.EloadinOhms = 42;
            aASS42.strReceivedExpData = "Tester draws Load of 42 ohms.";
            periodicstatusmsgs.Add(aASS42);

            StatusMessageElement aASS27 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 6, MsgDecodedEnum.MfrCode, null);
            aASS27.EloadinOhms = 27;
            aASS27.strReceivedExpData = "Tester draws Load of 27 ohms.";
            periodicstatusmsgs.Add(aASS27);
             
            StatusMessageElement aASS20 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 7, MsgDecodedEnum.MfrCode, null);
            aASS20.EloadinOhms = 20;
            aASS20.strReceivedExpData = "Tester draws Load of 20 ohms.";
            periodicstatusmsgs.Add(aASS20);

            StatusMessageElement aASS16 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 8, MsgDecodedEnum.MfrCode, null);
            aASS16.EloadinOhms = 16;
            aASS16.strReceivedExpData = "Tester draws Load of 16 ohms.";
            periodicstatusmsgs.Add(aASS16);

            StatusMessageElement aASS13 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 9, MsgDecodedEnum.MfrCode, null);
            aASS13.EloadinOhms = 13;
            aASS13.strReceivedExpData = "Tester draws Load of 13 ohms.";
            periodicstatusmsgs.Add(aASS13);

            StatusMessageElement aASS11 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 10, MsgDecodedEnum.MfrCode, null);
            aASS11.EloadinOhms = 11;
            aASS11.strReceivedExpData = "Tester draws Load of 11 ohms.";
            periodicstatusmsgs.Add(aASS11);

            // The last milestone, number 11, is the 9.6 ohm load, where the message also tells the
            // operator that the power signal is being monitored.
            StatusMessageElement aASS906 = new StatusMessageElement(MsgType.EndPowerTransfer, true, 11, MsgDecodedEnum.MfrCode, null);
            aASS906.EloadinOhms = 9.6;
            aASS906.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            periodicstatusmsgs.Add(aASS906);

            // The count of 11 matches the number of elements added above, so adding or removing a
            // milestone means updating this number too.
            return new StatusMessage(periodicstatusmsgs, 11);
        }

    }



}
