/*
 * Runs and checks a test in which an EPP base station under test is held at a 12 V rectified
 * target while the tester steps its load down through 240, 120, 82, 42, 27, 20, 16, 14.4 and 12
 * ohms. ExecuteTestcase first checks that the case applies. It then drives the tester through test
 * case 16, waits for the status sequence built by AddStatusMsgs_MP1C, and stores the captured
 * messages in qIvalidationhelpers. ValidateTest, which must run afterwards, passes the first
 * stored capture to ValidateSubtestEPP3. That method adds one sub-result each for communication,
 * every load step, control error between steps and the final rectified voltage.
 * GetAppropiatePhasepackets narrows the capture to the holdover phase that follows the 12 ohm
 * step, and all later checks read only that window.
 */
using AppFrameWork;
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase, so the framework sets testCase, then calls ExecuteTestcase and later
    /// ValidateTest on the same instance. The stored captures are the only state carried between
    /// those two calls.
    /// </summary>
    class TD_6_2_16_MP_TX_PERF_POWGUARANT_12W_TC1 : iTestCase
    {
        /// <summary>
        /// Shared tester communication object, fetched from QI_TesterCommCfg in the constructor.
        /// The field is read both directly and through the ObjComm property.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Backing field for testCase. It stays null until the framework assigns it, and
        /// ExecuteTestcase dereferences it without a check.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Captures appended by ExecuteTestcase, one per selected run. ValidateTest reads only the
        /// entry at index 0.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        /// <summary>
        /// Same object as testObj. ValidateTest reads it under this name, while ExecuteTestcase
        /// uses the field.
        /// </summary>
        public TestCaseDetails testCase
        {
            get { return this.testObj; }
            set { this.testObj = value; }
        }
        public QI_TesterCommCfg ObjComm
        {
            get { return this.m_ObjComm; }
            set { this.m_ObjComm = value; }
        }

        /// <summary>
        /// Exposes the capture list so it can be inspected or replaced from outside. Replacing it
        /// with null would make ValidateTest throw on Count.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return this._qivalidation; }
            set { this._qivalidation = value; }
        }
        /// <summary>
        /// Starts with an empty capture list, so ValidateTest can tell "nothing captured" by a
        /// count of zero.
        /// </summary>
        public TD_6_2_16_MP_TX_PERF_POWGUARANT_12W_TC1()
        {
            this.m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            this._qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Returns false on every path. Pass, fail and not-applicable outcomes are written into
        /// testObj.TestResultObject instead.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool retStatus = false;


            // Non-EPP profiles are marked PASS with a not-applicable description. Because that
            // result is PASS, ValidateTest later leaves it unchanged even though nothing was
            // captured.
            if (QIHelper._dutProfile == DutProfile.EPP)
            {
                // Compares the integer value of potentialPower with 5. Lower values take the
                // PASS/not-applicable path without starting the service.
                if ((int)ModuleHelper.potentialPower >= 5)
                {
                    // Opens the service for this test id. The matching Stop_Service runs whether
                    // or not the case is selected.
                    ObjComm.Start_Service(testObj.TestId);

                    CoilType coilToSelect = CoilType.OverVolt_12V;

                    // When the case is not selected, no capture is added. ValidateTest then finds
                    // an empty list and marks FAIL unless the result is already PASS.
                    if (this.testCase.TestResultObject.m_IsSelected)
                    {
                        
                        // Starts test case 16 with the 12 V coil selection and section 3 before
                        // any user interaction is requested.
                        ObjComm.StartTestCase_V_1_3(16, coilToSelect, SectionID.Section_3, true, true);
                        // Ping is requested with the named Litz coil, and the tester then pauses
                        // before asking for the move to the 12 V coil selection.
                        ObjComm.Pol_UserInteractions(TestAction.GoToPingPhase, CoilType.Coil_LITZ_350mm_40X7X0_1_15X10_QUASI);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions(TestAction.MoveCoil, CoilType.OverVolt_12V);
                        // Blocks until the ten-step status sequence from AddStatusMsgs_MP1C is
                        // seen or the five-minute timing parameter runs out. The 10 matches the
                        // highest sequence number in that list.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP1C());
                        // Whatever Getupdatedmsgs returns is stored even if the wait ended early.
                        // ValidateSubtestEPP3 then reports each missing step as its own failure.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.OverVolt_12V));
                       

                    }
                    this.ObjComm.Stop_Service(testObj.TestId);
                }
                else
                {
                    // Low potential power counts as PASS with an explanatory description, the same
                    // way the non-EPP branch does.
                    this.testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                    this.testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 12W");
                }
                }
                else
                {
                this.testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                this.testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
                }
            return retStatus;
        }
        /// <summary>
        /// Like ExecuteTestcase, it returns false on every path. In manual mode nothing here
        /// changes the result.
        /// </summary>
        public bool ValidateTest()
        {
            bool retStatus = false;

            if (!ModuleHelper.IsManualMode)
            {
                // Only the first capture is validated. Any later entries in the list are ignored.
                if (qIvalidationhelpers.Count > 0)
                {
                    // VALIDATE 6.2.1.6 *MP1C:2
                    ValidateSubtestEPP3(testCase.TestResultObject, qIvalidationhelpers[0]);
                    // Sends the aggregate result back through UpdateTestResult after
                    // ValidateSubtestEPP3 has added all its sub-results.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
                else
                {
                    // A PASS set by a not-applicable branch survives here. Any other result with
                    // no capture becomes FAIL.
                    if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }

            }
            return retStatus;
        }
        /// <summary>
        /// For Subtest 6.2.1.6 V2, for Final Vr = 12 V
        /// </summary>
        /// <param name="testobj"></param>
        /// <param name="QiPktData"></param>
        public bool ValidateSubtestEPP3(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool retStatus = false;
            // The second constructor argument is the sub-result number used for ordering. Numbers
            // 1 to 21 are used once each in this method.
            QITestResult subTest = new QITestResult("TD 6_2_16 : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);

            QITestResult loadValidation_240 = new QITestResult("TD 6_2_16 : Set TPR to 240ohms Load ", 2);
            QITestResult loadValidation_120 = new QITestResult("TD 6_2_16 : Set TPR to 120ohms Load", 3);
            QITestResult loadValidation_82 = new QITestResult("TD 6_2_16 : Set TPR to 82ohms Load", 4);
            QITestResult loadValidation_42 = new QITestResult("TD 6_2_16 : Set TPR to 42ohms Load", 5);
            QITestResult loadValidation_27 = new QITestResult("TD 6_2_16 : Set TPR to 27ohms Load", 6);
            QITestResult loadValidation_20 = new QITestResult("TD 6_2_16 : Set TPR to 20ohms Load", 7);
            QITestResult loadValidation_16 = new QITestResult("TD 6_2_16 : Set TPR to 16ohms Load", 8);
            QITestResult loadValidation_14d4 = new QITestResult("TD 6_2_16 : Set TPR to 14.4ohms Load", 9);
            QITestResult loadValidation_12 = new QITestResult("TD 6_2_16 : Set TPR to 12ohms Load", 10);
            QITestResult msg_val_rvrcET_0 = new QITestResult("TD 6_2_16 : Measure rectified voltage Vr", 11);

            QITestResult val_CE_Between_240_120 = new QITestResult("TD 6_2_16 :Verify control error packets", 12);
            QITestResult val_CE_Between_120_82 = new QITestResult("TD 6_2_16 :Verify control error packets", 13);
            QITestResult val_CE_Between_82_42 = new QITestResult("TD 6_2_16 :Verify control error packets", 14);
            QITestResult val_CE_Between_42_27 = new QITestResult("TD 6_2_16 :Verify control error packets", 15);
            QITestResult val_CE_Between_27_20 = new QITestResult("TD 6_2_16 :Verify control error packets", 16);

            QITestResult val_CE_Between_20_16 = new QITestResult("TD 6_2_16 :Verify control error packets", 17);
            QITestResult val_CE_Between_16_14d4 = new QITestResult("TD 6_2_16 :Verify control error packets", 18);
            QITestResult val_CE_Between_14d4_12 = new QITestResult("TD 6_2_16 :Verify control error packets", 19);
            QITestResult val_for_final_Loadpkt = new QITestResult("TD 6_2_16 :Verify control error packets after applying 12 ohms", 20);
            // Number 21 checks the control-error packets from the calibration load up to the 240
            // ohm step. The other comparisons each cover the span between two consecutive loads.
            QITestResult val_CE_Before_LoadApplied_240 = new QITestResult("TD 6_2_16 :Verify control error packets before applying 240 ohms", 21);


            // Checks the captured phase control against the 12 V target. On failure only subTest
            // is reported, and the load and control-error checks never run.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(subTest, QiPktData.QIPhaseControl, 12, 5, true))
            {
                testobj.AddTest(subTest);
                // The window is the holdover phase after the 12 ohm step. If that step or phase is
                // missing, the list is empty and only loadValidation_12 is reported, as a failure.
                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 12, 30);

                if (qigarenteedpowermsgs.Count > 0)
                {
                    // Collects every QI_MESSAGE item in the window, whatever its message type.
                    // ValidateCEbetweenLoad receives this list for the between-load checks.
                    List<QIMsg> CEpackets = new List<QIMsg>();
                    foreach (iMsg qimsg in qigarenteedpowermsgs)
                        if (qimsg.msgCategory == MsgCategory.QI_MESSAGE) CEpackets.Add((QIMsg)qimsg);
                    // Load-change assertions of category SW_ASR_GGP from the same window. Every
                    // GetloadMessage call below searches only this list.
                    List<AssersionMsg> eca = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.SW_ASR_GGP).Cast<AssersionMsg>().ToList();

                    // The last argument names the load expected just before this one, -1 for the
                    // first step. Each later lookup passes the previous load in the sequence, for
                    // example 120 is searched with 240.
                    AssersionMsg asr240ohms = ObjComm.objhelper.GetloadMessage(eca, 240, EloadMode.SetTo, -1);
                    if (asr240ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr240ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr240ohms.dStartTime + 1, 0.5);
                        // Finding the assertion is enough to pass the step. Its start time and
                        // packet index are mapped onto the result, and a "Load Resistance"
                        // measurement is recorded at that time.
                        loadValidation_240.UpdateTestResult(TestResult.PASS);
                        loadValidation_240.UpdateTestDesc("TPR_MP1C Switched its load to 240ohms at: " + ModuleHelper.FormatTime(asr240ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_240, asr240ohms.GlobalPktIndex, asr240ohms.dStartTime, asr240ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr240ohms.dStartTime.ToString(), "240", Measurement_Unit.RESISTANCE, "None"));
                    }
                    else
                    {
                        loadValidation_240.UpdateTestResult(TestResult.FAIL);
                        loadValidation_240.UpdateTestDesc("TPR_MP1C could not switched its load to 240ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_240);
                    // The calibration voltage defaults to 12 and changes only when half the
                    // decoded calibration value is below 12. For a decoded value of 8, half is 4,
                    // so calvoltage becomes V squared divided by 4, where V is parsed from the
                    // coil's voltage string. For a decoded value of 30, half is 15 and calvoltage
                    // stays 12.
                    double calvoltage = 12;
                    // Assumes a Specific_Power_Price message exists in the full QI list. Find
                    // returns null when none does, and the next line reads its elements.
                    QIMsg SPPMsg = QiPktData.qIMsgs.Find(x => x.msgType == MsgType.Specific_Power_Price);
                    double messagedElement = ObjComm.objhelper.GetQIdecodedElement(SPPMsg.iMsgElements, MsgDecodedEnum.SPP_Calibration_Ploss).DecodedVal;
                    if (messagedElement / 2 < 12)
                    {
                        calvoltage = Math.Pow(Double.Parse(EnumHelper.GetCoilVoltageFromEnum(CoilType.OverVolt_12V)), 2) / (messagedElement / 2);
                    }
                    // Searches the full firmware assertion list, using its count as the starting
                    // position, for the calibration-load assertion tied to 240 ohms and
                    // calvoltage. The result marks the start of the window checked by sub-result
                    // 21.
                    AssersionMsg asr240ohms_calibload = ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 240, calvoltage, 2);
                    if (asr240ohms_calibload != null)
                    {
                        // This check reads the full qIMsgs list rather than the windowed
                        // CEpackets, so packets before the holdover window are included.
                        if (asr240ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Before_LoadApplied_240, QiPktData.qIMsgs, asr240ohms_calibload, asr240ohms);
                        else
                        {
                            val_CE_Before_LoadApplied_240.UpdateTestDesc("Load 240ohms was not applied");
                            val_CE_Before_LoadApplied_240.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Before_LoadApplied_240.UpdateTestDesc("Calibration load was not applied");
                        val_CE_Before_LoadApplied_240.UpdateTestResult(TestResult.FAIL);
                    }

                    // Looked up with 240 as the previous load, so a 120 ohm assertion that does
                    // not follow the 240 ohm step is not matched.
                    AssersionMsg asr120ohms = ObjComm.objhelper.GetloadMessage(eca, 120, EloadMode.SetTo, 240);
                    if (asr120ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr120ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr120ohms.dStartTime + 1, 0.5);
                        loadValidation_120.UpdateTestResult(TestResult.PASS);
                        loadValidation_120.UpdateTestDesc("TPR_MP1C Switched its load to 120ohms at: " + ModuleHelper.FormatTime(asr120ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_120, asr120ohms.GlobalPktIndex, asr120ohms.dStartTime, asr120ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr120ohms.dStartTime.ToString(), "120", Measurement_Unit.RESISTANCE, "None"));
                    }
                    else
                    {
                        loadValidation_120.UpdateTestResult(TestResult.FAIL);
                        loadValidation_120.UpdateTestDesc("TPR_MP1C could not switched its load to 120ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_120);

                    // A between-load check needs both endpoint assertions. When both are missing,
                    // the description names the earlier load, because it is tested first.
                    if (asr240ohms != null)
                    {
                        if (asr120ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_240_120, CEpackets, asr240ohms, asr120ohms);
                        else
                        {
                            val_CE_Between_240_120.UpdateTestDesc("Load 120ohms was not applied");
                            val_CE_Between_240_120.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_240_120.UpdateTestDesc("Load 240ohms was not applied");
                        val_CE_Between_240_120.UpdateTestResult(TestResult.FAIL);
                    }

                    // The same pattern repeats for each remaining step: find the assertion with
                    // the previous load, record pass or fail, then compare control errors against
                    // the previous step.
                    AssersionMsg asr82ohms = ObjComm.objhelper.GetloadMessage(eca, 82, EloadMode.SetTo, 120);
                    if (asr82ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr82ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr82ohms.dStartTime + 1, 0.5);
                        loadValidation_82.UpdateTestResult(TestResult.PASS);
                        loadValidation_82.UpdateTestDesc("TPR_MP1C Switched its load to 82ohms at: " + ModuleHelper.FormatTime(asr82ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_82, asr82ohms.GlobalPktIndex, asr82ohms.dStartTime, asr82ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr82ohms.dStartTime.ToString(), "82", Measurement_Unit.RESISTANCE, "None"));

                    }
                    else
                    {
                        loadValidation_82.UpdateTestResult(TestResult.FAIL);
                        loadValidation_82.UpdateTestDesc("TPR_MP1C could not switched its load to 82ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_82);

                    // A missing 120 ohm step also fails the 120 to 82 comparison, so one lost
                    // assertion fails two control-error sub-results.
                    if (asr120ohms != null)
                    {
                        if (asr82ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_120_82, CEpackets, asr120ohms, asr82ohms);
                        else
                        {
                            val_CE_Between_120_82.UpdateTestDesc("Load 82ohms was not applied");
                            val_CE_Between_120_82.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_120_82.UpdateTestDesc("Load 120ohms was not applied");
                        val_CE_Between_120_82.UpdateTestResult(TestResult.FAIL);
                    }


                    // Step five of nine in the descending load sequence, searched with 82 as the
                    // previous load.
                    AssersionMsg asr42ohms = ObjComm.objhelper.GetloadMessage(eca, 42, EloadMode.SetTo, 82);
                    if (asr42ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr42ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr42ohms.dStartTime + 1, 0.5);
                        loadValidation_42.UpdateTestResult(TestResult.PASS);
                        loadValidation_42.UpdateTestDesc("TPR_MP1C Switched its load to 42ohms at: " + ModuleHelper.FormatTime(asr42ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_42, asr42ohms.GlobalPktIndex, asr42ohms.dStartTime, asr42ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr42ohms.dStartTime.ToString(), "42", Measurement_Unit.RESISTANCE, "None"));

                    }
                    else
                    {
                        loadValidation_42.UpdateTestResult(TestResult.FAIL);
                        loadValidation_42.UpdateTestDesc("TPR_MP1C could not switched its load to 42ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_42);

                    if (asr82ohms != null)
                    {
                        if (asr42ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_82_42, CEpackets, asr82ohms, asr42ohms);
                        else
                        {
                            val_CE_Between_82_42.UpdateTestDesc("Load 42ohms was not applied");
                            val_CE_Between_82_42.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_82_42.UpdateTestDesc("Load 82ohms was not applied");
                        val_CE_Between_82_42.UpdateTestResult(TestResult.FAIL);
                    }
                    // Searched with 42 as the previous load. If the 42 ohm step was missing, this
                    // lookup may still succeed, and the step pass is recorded on its own.
                    AssersionMsg asr27ohms = ObjComm.objhelper.GetloadMessage(eca, 27, EloadMode.SetTo, 42);
                    if (asr27ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr27ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr27ohms.dStartTime + 1, 0.5);
                        loadValidation_27.UpdateTestResult(TestResult.PASS);
                        loadValidation_27.UpdateTestDesc("TPR_MP1C Switched its load to 27ohms at: " + ModuleHelper.FormatTime(asr27ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_27, asr27ohms.GlobalPktIndex, asr27ohms.dStartTime, asr27ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr27ohms.dStartTime.ToString(), "27", Measurement_Unit.RESISTANCE, "None"));

                    }
                    else
                    {
                        loadValidation_27.UpdateTestResult(TestResult.FAIL);
                        loadValidation_27.UpdateTestDesc("TPR_MP1C could not switched its load to 27ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_27);

                    if (asr42ohms != null)
                    {
                        if (asr27ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_42_27, CEpackets, asr42ohms, asr27ohms);
                        else
                        {
                            val_CE_Between_42_27.UpdateTestDesc("Load 27ohms was not applied");
                            val_CE_Between_42_27.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_42_27.UpdateTestDesc("Load 42ohms was not applied");
                        val_CE_Between_42_27.UpdateTestResult(TestResult.FAIL);
                    }


                    // Searched with 27 as the previous load. The result feeds both the 27 to 20
                    // and the 20 to 16 comparisons.
                    AssersionMsg asr20ohms = ObjComm.objhelper.GetloadMessage(eca, 20, EloadMode.SetTo, 27);
                    if (asr20ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr20ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr20ohms.dStartTime + 1, 0.5);
                        loadValidation_20.UpdateTestResult(TestResult.PASS);
                        loadValidation_20.UpdateTestDesc("TPR_MP1C Switched its load to 20ohms at: " + ModuleHelper.FormatTime(asr20ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_20, asr20ohms.GlobalPktIndex, asr20ohms.dStartTime, asr20ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr20ohms.dStartTime.ToString(), "20", Measurement_Unit.RESISTANCE, "None"));
                    }
                    else
                    {
                        loadValidation_20.UpdateTestResult(TestResult.FAIL);
                        loadValidation_20.UpdateTestDesc("TPR_MP1C could not switched its load to 20ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_20);

                    if (asr27ohms != null)
                    {
                        if (asr20ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_27_20, CEpackets, asr27ohms, asr20ohms);
                        else
                        {
                            val_CE_Between_27_20.UpdateTestDesc("Load 20ohms was not applied");
                            val_CE_Between_27_20.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_27_20.UpdateTestDesc("Load 27ohms was not applied");
                        val_CE_Between_27_20.UpdateTestResult(TestResult.FAIL);
                    }

                    // Searched with 20 as the previous load.
                    AssersionMsg asr16ohms = ObjComm.objhelper.GetloadMessage(eca, 16, EloadMode.SetTo, 20);

                    if (asr16ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr16ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr16ohms.dStartTime + 1, 0.5);
                        loadValidation_16.UpdateTestResult(TestResult.PASS);
                        loadValidation_16.UpdateTestDesc("TPR_MP1C Switched its load to 16ohms at: " + ModuleHelper.FormatTime(asr16ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_16, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr16ohms.dStartTime.ToString(), "16", Measurement_Unit.RESISTANCE, "None"));
                    }
                    else
                    {
                        loadValidation_16.UpdateTestResult(TestResult.FAIL);
                        loadValidation_16.UpdateTestDesc("TPR_MP1C could not switched its load to 16ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_16);

                    if (asr20ohms != null)
                    {
                        if (asr16ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_20_16, CEpackets, asr20ohms, asr16ohms);
                        else
                        {
                            val_CE_Between_20_16.UpdateTestDesc("Load 16ohms was not applied");
                            val_CE_Between_20_16.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_20_16.UpdateTestDesc("Load 20ohms was not applied");
                        val_CE_Between_20_16.UpdateTestResult(TestResult.FAIL);
                    }


                    // The fractional 14.4 is passed as-is, both here and as the previous-load
                    // argument for the 12 ohm lookup and inside GetAppropiatePhasepackets.
                    AssersionMsg asr14d4ohms = ObjComm.objhelper.GetloadMessage(eca, 14.4, EloadMode.SetTo, 16);
                    if (asr14d4ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr14d4ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr14d4ohms.dStartTime + 1, 0.5);
                        loadValidation_14d4.UpdateTestResult(TestResult.PASS);
                        loadValidation_14d4.UpdateTestDesc("TPR_MP1C Switched its load to 14.4ohms at: " + ModuleHelper.FormatTime(asr14d4ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_14d4, asr14d4ohms.GlobalPktIndex, asr14d4ohms.dStartTime, asr14d4ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr14d4ohms.dStartTime.ToString(), "14.4", Measurement_Unit.RESISTANCE, "None"));
                    }
                    else
                    {
                        loadValidation_14d4.UpdateTestResult(TestResult.FAIL);
                        loadValidation_14d4.UpdateTestDesc("TPR_MP1C could not switched its load to 14.4ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_14d4);

                    if (asr16ohms != null)
                    {
                        if (asr14d4ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_16_14d4, CEpackets, asr16ohms, asr14d4ohms);
                        else
                        {
                            val_CE_Between_16_14d4.UpdateTestDesc("Load 14.4ohms was not applied");
                            val_CE_Between_16_14d4.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_16_14d4.UpdateTestDesc("Load 16ohms was not applied");
                        val_CE_Between_16_14d4.UpdateTestResult(TestResult.FAIL);
                    }

                    // The last step, 12 ohms, must follow 14.4. GetAppropiatePhasepackets makes
                    // the same lookup when it picks the window.
                    AssersionMsg asr12ohms = ObjComm.objhelper.GetloadMessage(eca, 12, EloadMode.SetTo, 14.4);
                    if (asr12ohms != null)
                    {
                        double measuredtxcurrent = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_CURRENT, asr12ohms.dStartTime + 1, 0.5);
                        double measuredtxvoltage = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.TX_INPUT_VOLTAGE, asr12ohms.dStartTime + 1, 0.5);
                        loadValidation_12.UpdateTestResult(TestResult.PASS);
                        loadValidation_12.UpdateTestDesc("TPR_MP1C Switched its load to 12ohms at: " + ModuleHelper.FormatTime(asr12ohms.dStartTime, Units.MILLI_SEC));
                        ModuleHelper.Map_TestResult_Index_Timing(loadValidation_12, asr12ohms.GlobalPktIndex, asr12ohms.dStartTime, asr12ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr12ohms.dStartTime.ToString(), "12", Measurement_Unit.RESISTANCE, "None"));
                    }
                    else
                    {
                        loadValidation_12.UpdateTestResult(TestResult.FAIL);
                        loadValidation_12.UpdateTestDesc("TPR_MP1C could not switched its load to 12ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(loadValidation_12);

                    if (asr14d4ohms != null)
                    {
                        if (asr12ohms != null)
                            ObjComm.objhelper.ValidateCEbetweenLoad(val_CE_Between_14d4_12, CEpackets, asr14d4ohms, asr12ohms);
                        else
                        {
                            val_CE_Between_14d4_12.UpdateTestDesc("Load 12ohms was not applied");
                            val_CE_Between_14d4_12.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        val_CE_Between_14d4_12.UpdateTestDesc("Load 14.4ohms was not applied");
                        val_CE_Between_14d4_12.UpdateTestResult(TestResult.FAIL);
                    }

                    // Control-error results are added only after all nine load results. Sub-result
                    // 21 goes first, then 12 to 19 in load order.
                    testobj.AddTest(val_CE_Before_LoadApplied_240);
                    testobj.AddTest(val_CE_Between_240_120);
                    testobj.AddTest(val_CE_Between_120_82);
                    testobj.AddTest(val_CE_Between_82_42);
                    testobj.AddTest(val_CE_Between_42_27);
                    testobj.AddTest(val_CE_Between_27_20);
                    testobj.AddTest(val_CE_Between_20_16);
                    testobj.AddTest(val_CE_Between_16_14d4);
                    testobj.AddTest(val_CE_Between_14d4_12);

                    // Without a 12 ohm assertion, the final sequence check fails, and the
                    // rectified voltage result is added without any branch here having set it.
                    if (asr12ohms != null)
                    {

                        // Keeps control-error packets that start after the 12 ohm assertion and
                        // before the stop time of the window's last message. Only QI messages are
                        // cast to QIMsg before filtering on type.
                        List<QIMsg> locval_CE_120 = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.QI_MESSAGE && x.dStartTime > asr12ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<QIMsg>().ToList().FindAll(x => x.msgType == MsgType.ControlError);
                        // At least 10 control-error packets are needed before searching for a run
                        // of values in {-1, 0, +1}. Fewer gives INFO rather than FAIL.
                        if (locval_CE_120.Count >= 10)
                        {
                            // Asks for a run of at least 10 consecutive control-error values
                            // within -1, 0 and +1. A null result or a shorter run is reported as
                            // INFO.
                            List<QIMsg> portioof_119CE = ObjComm.objhelper.GetMaxConsitiveCEVal(locval_CE_120, 10, new List<double> { -1, 0, 1 });
                            if (portioof_119CE != null)
                            {
                                if (portioof_119CE.Count >= 10)
                                {
                                    val_for_final_Loadpkt.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 12ohm");
                                    val_for_final_Loadpkt.UpdateTestResult(TestResult.PASS);
                                    double avevalvrpkt = 0;
                                    if (asr12ohms != null)
                                    {
                                        // The voltage is sampled relative to the last packet of
                                        // that run, so a longer run moves the sample point later.
                                        QIMsg lastmsgfromctrlerroppkt = portioof_119CE.Last();
                                        if (lastmsgfromctrlerroppkt != null)
                                        {
                                            // Averages Vrect over a 0.01 span starting 0.040
                                            // before the last run packet, in the same time units
                                            // as dStartTime.
                                            avevalvrpkt = FWAppObj.FWHost.RTDataManager.GetAverageValue(MeasurementType.Vrect, lastmsgfromctrlerroppkt.dStartTime - 0.040, 0.01);
                                            // Passes inside 12 V plus or minus 5 percent, with
                                            // both limits included. 11.4 and 12.6 pass, while
                                            // 11.39 and 12.61 fail.
                                            if (avevalvrpkt < 11.4 || avevalvrpkt > 12.6)
                                                msg_val_rvrcET_0.UpdateTestResult(TestResult.FAIL);
                                            else
                                                msg_val_rvrcET_0.UpdateTestResult(TestResult.PASS);

                                            // The description, the mapped timing and the packet
                                            // index all use the same 0.040 offset as the sample,
                                            // so the report points at the sampled span.
                                            msg_val_rvrcET_0.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(avevalvrpkt, Units.MILLI_SEC) + " ,at " + ModuleHelper.FormatTime(lastmsgfromctrlerroppkt.dStartTime - 0.040, Units.MILLI_SEC) + " Limits[11.4v ~ 12.6v]");
                                            ModuleHelper.Map_TestResult_Index_Timing(msg_val_rvrcET_0, lastmsgfromctrlerroppkt.GlobalPktIndex, lastmsgfromctrlerroppkt.dStartTime - 0.040, lastmsgfromctrlerroppkt.dStopTime - 0.040);
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", lastmsgfromctrlerroppkt.dStartTime.ToString(), avevalvrpkt.ToString(), Measurement_Unit.VOLTAGE, "None"));
                                        }
                                        else
                                        {
                                            // Reached only if the run's last element is null. The
                                            // voltage is then reported as not regulated.
                                            msg_val_rvrcET_0.UpdateTestDesc("BSUT could not regulate voltage at Final load");
                                            msg_val_rvrcET_0.UpdateTestResult(TestResult.FAIL);
                                        }
                                    }
                                }
                                else
                                {
                                    // A run shorter than 10 is INFO, matching the null case below,
                                    // so the final-load sequence never fails for too few in-range
                                    // values.
                                    val_for_final_Loadpkt.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 12ohm");
                                    val_for_final_Loadpkt.UpdateTestResult(TestResult.INFO);
                                }
                            }
                            else
                            {
                                val_for_final_Loadpkt.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 12ohm");
                                val_for_final_Loadpkt.UpdateTestResult(TestResult.INFO);
                            }
                        }
                        else
                        {
                            val_for_final_Loadpkt.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 12ohm");
                            val_for_final_Loadpkt.UpdateTestResult(TestResult.INFO);
                        }

                    }
                    else
                    {
                        // A missing 12 ohm step is a hard FAIL, unlike the INFO results for a
                        // short control-error run.
                        val_for_final_Loadpkt.UpdateTestDesc("Tester failed to apply 12ohm");
                        val_for_final_Loadpkt.UpdateTestResult(TestResult.FAIL);
                    }

                    // Both final results are added on every path that reaches here, even when
                    // msg_val_rvrcET_0 was never updated.
                    testobj.AddTest(val_for_final_Loadpkt);
                    testobj.AddTest(msg_val_rvrcET_0);

                }
                else
                {
                    // An empty window means no holdover phase followed the 12 ohm step. Only this
                    // single failure is reported, and none of the other load or control-error
                    // results are added.
                    loadValidation_12.UpdateTestResult(TestResult.FAIL);
                    loadValidation_12.UpdateTestDesc("BSUT removed power signal before applying final 12 ohms load");
                    testobj.AddTest(loadValidation_12);
                }
            }
            else
            {
                // Communication at 12 V failed, so the whole sequence is reported as this one
                // failed sub-result.
                subTest.UpdateTestResult(TestResult.FAIL);
                subTest.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ");
                testobj.AddTest(subTest);
            }

            return retStatus;
        }
        /// <summary>
        /// Returns every captured message, of any category, whose global packet index lies inside
        /// the first holdover phase that has a QI message after the Endload assertion. Returns an
        /// empty list when that assertion or phase is not found.
        /// </summary>
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            List<iMsg> retval = new List<iMsg>();
            int startindex = 0;
            int endindex = 0;

            // The previous load is fixed at 14.4, so this lookup matches only an Endload step that
            // directly follows 14.4 ohms, as 12 does here.
            AssersionMsg assStartmsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.SetTo, 14.4);

            if (assStartmsg != null)
            {
                for (int i = 0; i < QiPktData.QIPhaseControl.Count; i++)
                {
                    // Phases are scanned in order, and the first holdover phase containing any QI
                    // message indexed after the assertion is chosen.
                    if (QiPktData.QIPhaseControl[i].PhaseType == Phase_Type.Phase_HOLDOVER)
                    {
                        QIMsg CEpktValidation = QiPktData.QIPhaseControl[i].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (CEpktValidation != null)
                        {
                            // The phase's first and last QI message indices set the bounds. Find
                            // has already shown the list is not empty, so First and Last have an
                            // element to return.
                            startindex = QiPktData.QIPhaseControl[i].qIMsgs.First().GlobalPktIndex;
                            endindex = QiPktData.QIPhaseControl[i].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // A bound of 0 counts as not found, so a phase starting at global index 0 would
                // yield an empty list.
                if (startindex > 0 && endindex > 0)
                {
                    // Both bounds are inclusive. For a phase spanning indices 400 to 900, every
                    // message in allmgs with an index from 400 to 900 is returned, assertions
                    // included.
                    for (int i = 0; i < QiPktData.allmgs.Count; i++)
                    {
                        if (QiPktData.allmgs[i].GlobalPktIndex >= startindex)
                        {
                            if (QiPktData.allmgs[i].GlobalPktIndex <= endindex)
                                retval.Add(QiPktData.allmgs[i]);
                        }
                    }
                }
            }
            return retval;
        }
        /// <summary>
        /// Lists the ten steps the tester waits for, numbered 1 to 10. First comes communication
        /// detected through a control-error packet, then one SPP entry per load in the same
        /// descending order that ValidateSubtestEPP3 checks.
        /// </summary>
        public StatusMessage AddStatusMsgs_MP1C()
        {
            List<StatusMessageElement> _qiStatusMsgele = new List<StatusMessageElement>();
            // Only this entry carries a not-received text, which asks the operator to adjust the
            // coil until communication is established.
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.MsgType)
            {
                strReceivedExpData = "Tester established Communication with BSUT.",
                strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!"
            });
            // Each SPP entry carries the load in ohms for its step. The values and sequence
            // numbers must stay aligned with the GetloadMessage lookups in ValidateSubtestEPP3.
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 2, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 240,
                strReceivedExpData = "Tester draws Load of 240 ohms."
            });
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 3, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 120,
                strReceivedExpData = "Tester draws Load of 120 ohms."
            });
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 4, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 82,
                strReceivedExpData = "Tester draws Load of 82 ohms."
            });
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 5, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 42,
                strReceivedExpData = "Tester draws Load of 42 ohms."
            });
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 6, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 27,
                strReceivedExpData = "Tester draws Load of 27 ohms."
            });
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 7, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 20,
                strReceivedExpData = "Tester draws Load of 20 ohms."
            });
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 8, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 16,
                strReceivedExpData = "Tester draws Load of 16 ohms."
            });
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 9, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 14.4,
                strReceivedExpData = "Tester draws Load of 14.4 ohms."
            });
            // The last step mentions monitoring the power signal for 120 seconds.
            // ValidateSubtestEPP3 checks that span through the holdover window.
            _qiStatusMsgele.Add(new StatusMessageElement(MsgType.SPP, true, 10, MsgDecodedEnum.MsgType)
            {
                EloadinOhms = 12,
                strReceivedExpData = "Tester draws Load of 12 ohms, Monitor power signal for 120S."
            });
            // The count of 10 equals the number of elements and the highest sequence number.
            // ExecuteTestcase passes the same 10 to waitforvalidMsgs.
            return new StatusMessage(_qiStatusMsgele, 10);
        }
    }
}
