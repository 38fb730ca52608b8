/*
 * Runs a guaranteed-power performance test in which a TPR_MP3 tester coil steps its load from 192
 * ohms down to 9.6 ohms against a BSUT, then grades the captured messages. ExecuteTestcase checks
 * applicability, prompts the operator, starts the tester service and waits for the staged status
 * messages built by AddStatusMsgs_MP3. It stores one snapshot of the captured messages in
 * qIvalidationhelpers. ValidateTest must run afterwards, because it reads entry 0 of that list and
 * passes it to ValidateSubtestEPP4. That method uses GetAppropiatePhasepackets to cut out the
 * final-load window, then builds one sub-result per load step, per control-error transition and
 * for the final rectified voltage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using System.Windows.Forms;
using TeldeVio;


namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Test case driven through the iTestCase members; ObjComm, testCase and qIvalidationhelpers
    /// are the state that carries data from execution into validation.
    /// </summary>
    class TD_6_2_17_MP_TX_PERF_POWGUARANT_15W_TC2 : iTestCase
    {
        /// <summary>
        /// Tester communication object fetched once in the constructor; ValidateSubtestEPP4 uses
        /// this field directly while the other methods go through ObjComm, but both reach the same
        /// instance.
        /// </summary>
        QI_TesterCommCfg m_ObjComm = null;


        /// <summary>
        /// Setter lets a caller swap the tester object; every later call in ExecuteTestcase and
        /// validation then uses the replacement.
        /// </summary>
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        /// <summary>
        /// Test details and result holder, assigned from outside; ExecuteTestcase and ValidateTest
        /// dereference it without a null check, so it must be set before either runs.
        /// </summary>
        private TestCaseDetails testObj = null;

        public TestCaseDetails testCase
        {
            get { return testObj; }

            set { testObj = value; }
        }

        /// <summary>
        /// Captured message snapshots; ExecuteTestcase appends one per selected run, and
        /// ValidateTest only ever reads index 0, so snapshots appended by later runs on the same
        /// instance are never graded.
        /// </summary>
        List<QIvalidationhelper> _qivalidation = null;

        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Creates the list up front so ExecuteTestcase can Add to it and ValidateTest can read
        /// Count without null checks.
        /// </summary>
        public TD_6_2_17_MP_TX_PERF_POWGUARANT_15W_TC2()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }

        #region iTestcase Methods
        /// <summary>
        /// Result reporting goes through testObj.TestResultObject; the returned status is false on
        /// every path.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool status = false;
            // Only the BASE_POWER_TX_ENCL profile runs the measurement; any other profile is
            // marked CONDITIONALLY_PASSED with an explanatory description and no service is
            // started.
            if (QIHelper._dutProfile == DutProfile.BASE_POWER_TX_ENCL)
            {
                // The cast truncates potentialPower to an int before comparing with 7; lower
                // values skip the run and record CONDITIONALLY_PASSED with the description below.
                if ((int)ModuleHelper.potentialPower >= 7)
                {
                    // The operator prompt appears before Start_Service, so the coil and spacer
                    // placement is requested before any capture begins.
                    FWAppObj.FWHost.ShowMessage("This Test case requires both TPR#MP3 coil and 1.5mm Spacer, Please keep 1.5mm spacer in between TPR#MP3 coil and BSUT");

                    // Paired with Stop_Service below under the same TestId; both sit inside the
                    // applicable branch, so the skip branches neither start nor stop the service.
                    ObjComm.Start_Service(testObj.TestId);

                    #region Test case specific execution code
                    // The same coil value feeds the tester setup, the adjustment step and the
                    // stored validation helper, so changing it here changes all three.
                    CoilType testCoil = CoilType.TPR_MP3;

                    // When the test is not selected the service is still started and stopped, but
                    // nothing is captured; qIvalidationhelpers stays empty and ValidateTest later
                    // marks the result INCOMPLETE.
                    if (testCase.TestResultObject.m_IsSelected)
                    {
                        #region setup coils and stratup configuration

                        // Configures the tester for the PERF_POWGUARANT section with the chosen
                        // coil before any positioning step.
                        ObjComm.StartTestCase_V_1_3(17, testCoil, SectionID.PERF_POWGUARANT, true, true);
                        #endregion

                        #region Step-1
                        // Positioning runs in two stages: first with the RS232_Tester coil type,
                        // then, after WaitFor(500), with the test coil.
                        ObjComm.Pol_UserInteractions(TestAction.Position_1_Micro_Fractor, CoilType.RS232_Tester, true, true);
                        ObjComm.WaitFor(500);
                        ObjComm.Pol_UserInteractions(TestAction.Position_2_Micro_Adjustment, testCoil, true, true);

                        // Blocks until the expected status stages from AddStatusMsgs_MP3 are seen
                        // or the five-minute timing parameter runs out; the message count to
                        // follow comes from iFWmsupdateCount.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs_MP3());

                        // Snapshots the messages gathered so far; this entry becomes index 0,
                        // which ValidateTest passes to ValidateSubtestEPP4.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, testCoil));
                        #endregion

                    }
                    #endregion

                    // Stops the service even though the snapshot has already been taken, closing
                    // the pair opened by Start_Service.
                    ObjComm.Stop_Service(testObj.TestId);
                }
                else
                {
                    // Skip case for low potential power; ValidateTest later sees
                    // CONDITIONALLY_PASSED and leaves it untouched instead of overwriting it with
                    // INCOMPLETE.
                    testObj.TestResultObject.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                    testObj.TestResultObject.UpdateTestDesc("Testcase is applicable to BSUT's with Potential Power greater than 15W");
                }
            }

            else
            {
                // Skip case for non-matching profiles, preserved by ValidateTest in the same way.
                testObj.TestResultObject.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }

            return status;
        }

        /// <summary>
        /// Does nothing in manual mode; otherwise grades the first snapshot or reports INCOMPLETE.
        /// The returned status is false on every path.
        /// </summary>
        public bool ValidateTest()
        {
            bool status = false;
            if (!ModuleHelper.IsManualMode)
            {
                // A non-empty list guarantees that index 0 exists for the call below.
                if (qIvalidationhelpers.Count > 0)
                {
                    #region Validate Packets
                    // Sub-results are appended to the test's result object as a side effect; the
                    // boolean this returns is ignored.
                    ValidateSubtestEPP4(testCase.TestResultObject, qIvalidationhelpers[0]);
                    #endregion
                    // Passes the result object's current TestResult back through UpdateTestResult
                    // once the sub-results have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);

                }
                else
                {
                    // Keeps a CONDITIONALLY_PASSED verdict set by one of ExecuteTestcase's skip
                    // branches; any other state with no capture becomes INCOMPLETE.
                    if (testCase.TestResultObject.TestResult != TestResult.CONDITIONALLY_PASSED)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.INCOMPLETE);
                        testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, Verify the setup and rerun");
                    }
                }
            }
            return status;
        }
        #endregion

        #region Private/public Work functions
        /// <summary>
        /// Grades one captured snapshot and appends sub-results to testobj in a fixed order:
        /// communication, then each load switch, then the control-error checks, then the final
        /// control-error run and the Vr reading. A missing load switch marks that step INCOMPLETE
        /// and also marks INCOMPLETE both control-error checks that need it, without stopping later
        /// steps. Returns false on every path.
        /// </summary>
        public bool ValidateSubtestEPP4(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool status = false;
            #region Variables
            // Result objects are created up front and numbered 1 to 23 by their second argument;
            // only those reached by the branches below are added to testobj.
            var objtpr_TestResul = new QITestResult("TD 6_2_17 : Establish_Communication_with_BSUT_and_Regulate_Vr(12V) ", 1);
            var objtpr192_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 192ohms Load ", 2);
            var objtpr96_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 96ohms Load", 3);
            var objtpr82_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 82ohms Load", 4);
            var objtpr42_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 42ohms Load", 5);
            var objtpr27_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 27ohms Load", 6);
            var objtpr20_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 20ohms Load", 7);
            var objtpr16_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 16ohms Load", 8);
            var objtpr13_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 13ohms Load", 9);
            var objtpr11_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 11ohms Load", 10);
            var objtpr09_TestResul = new QITestResult("TD 6_2_17 : Set_TPR to 9.6ohms Load", 11);
            var objReadVr_TestResul = new QITestResult("TD 6_2_17 : Measure rectified voltage Vr", 12);

            //check CE
            var objCE_192ohm_96_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 13);
            // One control-error result per consecutive pair of loads; each is checked only when
            // both neighbouring load assertions were found.
            var objCE_96ohm_82_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 14);
            var objCE_82ohm_42_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 15);
            var objCE_42ohm_27_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 16);
            var objCE_27ohm_20_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 17);
            var objCE_20ohm_16_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 18);
            var objCE_16ohm_13_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 19);
            var objCE_13ohm_11_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 20);
            var objCE_11ohm_9v6_ohm_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets", 21);

            // Judges the control-error run after the final 9.6 ohm load; result 23 judges the
            // interval between the calibration load and 192 ohms.
            var objCE_96_ohm_59ms_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets after applying 9.6 ohms", 22);
            var objCE_192_ohm_60ms_TestResult = new QITestResult("TD 6_2_17 :Verify control error packets before applying 192 ohms", 23);
            
            #endregion
            #region Step-1
            // The communication and 12 V regulation check is the gate; if it fails only the
            // INCOMPLETE communication result is added and no load step is graded.
            if (m_ObjComm.objhelper.ValidateBSUT_PTC(objtpr_TestResul, QiPktData.QIPhaseControl, 12, 5, true))
            {
                testobj.AddTest(objtpr_TestResul);
                // Returns every message in the present-value phase after the 9.6 ohm load
                // assertion; an empty list means that phase was not found, and only the INCOMPLETE
                // 9.6 ohm result is added.
                List<iMsg> qigarenteedpowermsgs = GetAppropiatePhasepackets(QiPktData, 9.6, 30);
                if (qigarenteedpowermsgs.Count > 0)
                {
                    // temp keeps only QI-category messages from that window, cast to QIMsg; the
                    // control-error checks between consecutive loads search this list.
                    var temp = new List<QIMsg>();
                    foreach (var item in qigarenteedpowermsgs)
                        if (item.msgCategory == MsgCategory.QI) temp.Add((QIMsg)item);
                    // FW_Assert messages from the same window are the load-switch assertions that
                    // each GetloadMessage call searches.
                    var qigarenteedpowermsgsAssmsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.FW_Assert).Cast<AssersionMsg>().ToList<AssersionMsg>();

                    //192 ohms
                  AssersionMsg asr192ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 192, EloadMode.Constant_Power, -1);
                    // The last GetloadMessage argument is the load that precedes this one in the
                    // sequence (-1 for 192 ohms, 192 for 96 ohms and so on down to 11 for 9.6
                    // ohms).
                    if (asr192ohms != null)
                    {
                        //vr
                        double readvoltagevr192 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr192ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect192 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr192ohms.dStartTime + 1, 0.5);
                        // A detected load switch only earns CONDITIONALLY_PASSED here, never PASS.
                        objtpr192_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr192_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 192ohms at: " + ModuleHelper.FormatTime(asr192ohms.dStartTime));
                        // Links the result to the assertion's packet index and time span, and the
                        // measurement list gets a Load Resistance entry stamped with the switch
                        // time.
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr192_TestResul, asr192ohms.GlobalPktIndex, asr192ohms.dStartTime, asr192ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr192ohms.dStartTime.ToString(), "192", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr192_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr192_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 192ohms.verify setup and re-run.");
                    }
                    // Added whether or not the switch was found, so the report always lists this
                    // step.
                    testobj.AddTest(objtpr192_TestResul);

                    //reulator voltage
                    double vr_value = 9.6;
                    // Uses the first eAM_DATA_PACKET in the whole snapshot as the source of the
                    // IOUT reading.
                    var readvoltageqi = QiPktData.qIMsgs.Find(x => x.msgType == MsgType.eAM_DATA_PACKET);
                    var readion = m_ObjComm.objhelper.GetQIdecodedElement((readvoltageqi as QIMsg).iMsgElements, MsgDecodedEnum.QI_ITEM_IOUT).DecodedVal;
                    if ((readion / 2) < 15)
                    {
                        vr_value = (Math.Pow(Double.Parse(EnumHelper.GetCoilVoltageFromEnum(CoilType.TPR_MP3)), 2)) / (readion / 2);
                    }
                    // Looks up the assertion that precedes the 192 ohm step, starting from the
                    // list count and using vr_value; the INCOMPLETE text below calls that the
                    // calibration load.
                    var precalcassmsgQ1_Basic = m_ObjComm.objhelper.GetPrevAssertionMessage(QiPktData.FWassersionMsgs, QiPktData.FWassersionMsgs.Count, 192, vr_value);
                    if (precalcassmsgQ1_Basic != null)
                    {

                        if (asr192ohms != null)
                        {
                            // Searches the full snapshot's QI messages rather than temp, because
                            // this interval comes before the final-load window that temp covers.
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_192_ohm_60ms_TestResult, QiPktData.qIMsgs, precalcassmsgQ1_Basic, asr192ohms);
                        }
                        else
                        {
                            objCE_192_ohm_60ms_TestResult.UpdateTestDesc("Load 192 ohms was not applied");
                            objCE_192_ohm_60ms_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        // No preceding assertion was found, so the pre-192 check is INCOMPLETE
                        // whether or not 192 ohms was applied.
                        objCE_192_ohm_60ms_TestResult.UpdateTestDesc("Calibration load was not applied");
                        objCE_192_ohm_60ms_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }
                    //96 ohms
                    AssersionMsg asr96ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 96, EloadMode.Constant_Power, 192);
                    if (asr96ohms != null)
                    {
                        //vr
                        double readvoltagevr96 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr96ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect96 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr96ohms.dStartTime + 1, 0.5);
                        // Marked CONDITIONALLY_PASSED when found; no index mapping or measurement
                        // entry is added in this branch.
                        objtpr96_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr96_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 96ohms at: " + ModuleHelper.FormatTime(asr96ohms.dStartTime));
                    }
                    else
                    {
                        objtpr96_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr96_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 96ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr96_TestResul);

                    //check ce between 192 to 96
                    if (asr192ohms != null)
                    {
                        if (asr96ohms != null)
                        {
                            //check for ce values
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_192ohm_96_ohm_TestResult, temp, asr192ohms, asr96ohms);
                        }
                        else
                        {
                            objCE_192ohm_96_ohm_TestResult.UpdateTestDesc("Load 96ohms was not applied");
                            objCE_192ohm_96_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_192ohm_96_ohm_TestResult.UpdateTestDesc("Load 192ohms was not applied");
                        objCE_192ohm_96_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //82 ohms
                    AssersionMsg asr82ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 82, EloadMode.Constant_Power, 96);
                    if (asr82ohms != null)
                    {
                        //vr
                        double readvoltagevr82 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr82ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect82 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr82ohms.dStartTime + 1, 0.5);
                        objtpr82_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr82_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 82ohms at: " + ModuleHelper.FormatTime(asr82ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr82_TestResul, asr82ohms.GlobalPktIndex, asr82ohms.dStartTime, asr82ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr82ohms.dStartTime.ToString(), "82", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr82_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr82_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 82ohms.verify setup and re-run.");
                    }
                    // Load results are added as each step is evaluated; their control-error
                    // results are held back and added together after 9.6 ohms.
                    testobj.AddTest(objtpr82_TestResul);

                    //CE between 96 and 82
                    if (asr96ohms != null)
                    {
                        if (asr82ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_96ohm_82_ohm_TestResult, temp, asr96ohms, asr82ohms);
                        }
                        else
                        {
                            objCE_96ohm_82_ohm_TestResult.UpdateTestDesc("Load 82ohms was not applied");
                            objCE_96ohm_82_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_96ohm_82_ohm_TestResult.UpdateTestDesc("Load 96ohms was not applied");
                        objCE_96ohm_82_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //42 ohms
                    AssersionMsg asr42ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 42, EloadMode.Constant_Power, 82);
                    if (asr42ohms != null)
                    {
                        //vr
                        double readvoltagevr42 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr42ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect42 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr42ohms.dStartTime + 1, 0.5);
                        objtpr42_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr42_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 42ohms at: " + ModuleHelper.FormatTime(asr42ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr42_TestResul, asr42ohms.GlobalPktIndex, asr42ohms.dStartTime, asr42ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr42ohms.dStartTime.ToString(), "42", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr42_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr42_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 42ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr42_TestResul);
                    // Control errors between 82 and 42 ohms.
                    if (asr82ohms != null)
                    {
                        if (asr42ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_82ohm_42_ohm_TestResult, temp, asr82ohms, asr42ohms);
                        }
                        else
                        {
                            objCE_82ohm_42_ohm_TestResult.UpdateTestDesc("Load 42ohms was not applied");
                            objCE_82ohm_42_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_82ohm_42_ohm_TestResult.UpdateTestDesc("Load 82ohms was not applied");
                        objCE_82ohm_42_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //27ohms
                    AssersionMsg asr27ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 27, EloadMode.Constant_Power, 42);
                    if (asr27ohms != null)
                    {
                        //vr
                        double readvoltagevr27 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr27ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect27 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr27ohms.dStartTime + 1, 0.5);
                        objtpr27_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr27_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 27ohms at: " + ModuleHelper.FormatTime(asr27ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr27_TestResul, asr27ohms.GlobalPktIndex, asr27ohms.dStartTime, asr27ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr27ohms.dStartTime.ToString(), "27", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr27_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr27_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 27ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr27_TestResul);
                    // Control errors between 42 and 27 ohms.
                    if (asr42ohms != null)
                    {
                        if (asr27ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_42ohm_27_ohm_TestResult, temp, asr42ohms, asr27ohms);
                        }
                        else
                        {
                            objCE_42ohm_27_ohm_TestResult.UpdateTestDesc("Load 27ohms was not applied");
                            objCE_42ohm_27_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_42ohm_27_ohm_TestResult.UpdateTestDesc("Load 42ohms was not applied");
                        objCE_42ohm_27_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //20ohms
                    AssersionMsg asr20ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 20, EloadMode.Constant_Power, 27);
                    if (asr20ohms != null)
                    {
                        //vr
                        double readvoltagevr20 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr20ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect20 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr20ohms.dStartTime + 1, 0.5);
                        objtpr20_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr20_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 20ohms at: " + ModuleHelper.FormatTime(asr20ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr20_TestResul, asr20ohms.GlobalPktIndex, asr20ohms.dStartTime, asr20ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr20ohms.dStartTime.ToString(), "20", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr20_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr20_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 20ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr20_TestResul);
                    // Control errors between 27 and 20 ohms.
                    if (asr27ohms != null)
                    {
                        if (asr20ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_27ohm_20_ohm_TestResult, temp, asr27ohms, asr20ohms);
                        }
                        else
                        {
                            objCE_27ohm_20_ohm_TestResult.UpdateTestDesc("Load 20ohms was not applied");
                            objCE_27ohm_20_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_27ohm_20_ohm_TestResult.UpdateTestDesc("Load 27ohms was not applied");
                        objCE_27ohm_20_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //16ohms
                    AssersionMsg asr16ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 16, EloadMode.Constant_Power, 20);
                    if (asr16ohms != null)
                    {
                        //vr
                        double readvoltagevr16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr16ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr16ohms.dStartTime + 1, 0.5);
                        objtpr16_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr16_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 16ohms at: " + ModuleHelper.FormatTime(asr16ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr16_TestResul, asr16ohms.GlobalPktIndex, asr16ohms.dStartTime, asr16ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr16ohms.dStartTime.ToString(), "16", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr16_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr16_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 16ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr16_TestResul);
                    // Control errors between 20 and 16 ohms.
                    if (asr20ohms != null)
                    {
                        if (asr16ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_20ohm_16_ohm_TestResult, temp, asr20ohms, asr16ohms);
                        }
                        else
                        {
                            objCE_20ohm_16_ohm_TestResult.UpdateTestDesc("Load 16ohms was not applied");
                            objCE_20ohm_16_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_20ohm_16_ohm_TestResult.UpdateTestDesc("Load 20ohms was not applied");
                        objCE_20ohm_16_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //13ohms
                    AssersionMsg asr13ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 13, EloadMode.Constant_Power, 16);
                    if (asr13ohms != null)
                    {
                        //vr
                        double readvoltagevr13 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr13ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect13 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr13ohms.dStartTime + 1, 0.5);
                        objtpr13_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr13_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 13ohms at: " + ModuleHelper.FormatTime(asr13ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr13_TestResul, asr13ohms.GlobalPktIndex, asr13ohms.dStartTime, asr13ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr13ohms.dStartTime.ToString(), "13", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr13_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr13_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 13ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr13_TestResul);
                    // Control errors between 16 and 13 ohms.
                    if (asr16ohms != null)
                    {
                        if (asr13ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_16ohm_13_ohm_TestResult, temp, asr16ohms, asr13ohms);
                        }
                        else
                        {
                            objCE_16ohm_13_ohm_TestResult.UpdateTestDesc("Load 13ohms was not applied");
                            objCE_16ohm_13_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_16ohm_13_ohm_TestResult.UpdateTestDesc("Load 16ohms was not applied");
                        objCE_16ohm_13_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //11ohms
                    AssersionMsg asr11ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 11, EloadMode.Constant_Power, 13);
                    if (asr11ohms != null)
                    {
                        //vr
                        double readvoltagevr11 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr11ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect11 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr11ohms.dStartTime + 1, 0.5);
                        objtpr11_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr11_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 11ohms at: " + ModuleHelper.FormatTime(asr11ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr11_TestResul, asr11ohms.GlobalPktIndex, asr11ohms.dStartTime, asr11ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr11ohms.dStartTime.ToString(), "11", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr11_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr11_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 11ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr11_TestResul);
                    // Control errors between 13 and 11 ohms.
                    if (asr13ohms != null)
                    {
                        if (asr11ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_13ohm_11_ohm_TestResult, temp, asr13ohms, asr11ohms);
                        }
                        else
                        {
                            objCE_13ohm_11_ohm_TestResult.UpdateTestDesc("Load 11ohms was not applied");
                            objCE_13ohm_11_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_13ohm_11_ohm_TestResult.UpdateTestDesc("Load 13ohms was not applied");
                        objCE_13ohm_11_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    //9v6ohms
                    AssersionMsg asr906ohms = m_ObjComm.objhelper.GetloadMessage(qigarenteedpowermsgsAssmsgs, 9.6, EloadMode.Constant_Power, 11);
                    if (asr906ohms != null)
                    {
                        //vr
                        double readvoltagevr906 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.VREC_TPR, asr906ohms.dStartTime + 1, 0.5);
                        double readvoltagevrect906 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, asr906ohms.dStartTime + 1, 0.5);
                        objtpr09_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                        objtpr09_TestResul.UpdateTestDesc("TPR_MP3 Switched its load to 9.6ohms at: " + ModuleHelper.FormatTime(asr906ohms.dStartTime));
                        ModuleHelper.Map_TestResult_Index_Timing(objtpr09_TestResul, asr906ohms.GlobalPktIndex, asr906ohms.dStartTime, asr906ohms.dStopTime);
                        m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Load Resistance", asr906ohms.dStartTime.ToString(), "9.6", Measurement_Unit.Ohms, "None"));
                    }
                    else
                    {
                        objtpr09_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                        objtpr09_TestResul.UpdateTestDesc("TPR_MP3 could not switched its load to 9.6ohms.verify setup and re-run.");
                    }
                    testobj.AddTest(objtpr09_TestResul);
                    // Control errors between 11 and 9.6 ohms, the last transition in the sequence.
                    if (asr11ohms != null)
                    {
                        if (asr906ohms != null)
                        {
                            m_ObjComm.objhelper.ValidateCEbetweenLoad(objCE_11ohm_9v6_ohm_TestResult, temp, asr11ohms, asr906ohms);
                        }
                        else
                        {
                            objCE_11ohm_9v6_ohm_TestResult.UpdateTestDesc("Load 9.6ohms was not applied");
                            objCE_11ohm_9v6_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                        }
                    }
                    else
                    {
                        objCE_11ohm_9v6_ohm_TestResult.UpdateTestDesc("Load 11ohms was not applied");
                        objCE_11ohm_9v6_ohm_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    // Every control-error result is added in sequence order, including those left
                    // INCOMPLETE, so the report layout stays the same whichever loads were missed.
                    testobj.AddTest(objCE_192_ohm_60ms_TestResult);
                    testobj.AddTest(objCE_192ohm_96_ohm_TestResult);
                    testobj.AddTest(objCE_96ohm_82_ohm_TestResult);
                    testobj.AddTest(objCE_82ohm_42_ohm_TestResult);
                    testobj.AddTest(objCE_42ohm_27_ohm_TestResult);
                    testobj.AddTest(objCE_27ohm_20_ohm_TestResult);
                    testobj.AddTest(objCE_20ohm_16_ohm_TestResult);
                    testobj.AddTest(objCE_16ohm_13_ohm_TestResult);
                    testobj.AddTest(objCE_13ohm_11_ohm_TestResult);
                    testobj.AddTest(objCE_11ohm_9v6_ohm_TestResult);
                    // Without the 9.6 ohm switch the final run cannot be located; it is marked
                    // INCOMPLETE, and the Vr result is still added below without being set here.
                    if (asr906ohms != null)
                    {
                        // Control-error packets that start after the 9.6 ohm switch and before the
                        // stop time of the window's last message; the category filter runs before
                        // the cast, so only QI messages are cast to QIMsg.
                        var CE96Ohmsmsgs = qigarenteedpowermsgs.FindAll(x => x.msgCategory == MsgCategory.QI && x.dStartTime > asr906ohms.dStartTime && x.dStartTime < qigarenteedpowermsgs.Last().dStopTime).Cast<QIMsg>().ToList<QIMsg>().FindAll(x => x.msgType == MsgType.ControlError);
                        // Fewer than 10 control-error packets after the final load is an immediate
                        // FAIL.
                        if (CE96Ohmsmsgs.Count >= 10)
                        {
                            // Asks for a run of 10 consecutive control-error values drawn from -1,
                            // 0 and +1; null, or a run shorter than 10, counts as FAIL below.
                            var ceval = m_ObjComm.objhelper.GetMaxConsitiveCEVal(CE96Ohmsmsgs, 10, new List<double>() { -1, 0, 1 });
                            if (ceval != null)
                            {
                                if (ceval.Count >= 10)
                                {
                                    objCE_96_ohm_59ms_TestResult.UpdateTestDesc("Tester sent Sequence of Control Error packets with -1, 0, +1 sent after applying 9.6ohm");
                                    objCE_96_ohm_59ms_TestResult.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);

                                    // Stays 0 unless the last packet of the run is found.
                                    double vectoattx96ohm = 0;
                                    if (asr906ohms != null)
                                    {
                                        // The Vr reading is taken relative to the last packet of
                                        // the qualifying run, not relative to the load switch.
                                        var msgatfinalload = ceval.Last();
                                        if (msgatfinalload != null)
                                        {
                                            // Averages Vrect_TX over a 0.010 span that starts
                                            // 0.040 before that packet, in the units of
                                            // dStartTime.
                                            vectoattx96ohm = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)ANALYSIS_ITEM.Vrect_TX, msgatfinalload.dStartTime - 0.040, 0.010);
                                            // The rectified voltage must stay within 12 V ± 5%,
                                            // which is 11.4 to 12.6 V. A reading outside that
                                            // range is marked FAIL.
                                            if (vectoattx96ohm < 11.4 || vectoattx96ohm > 12.6)
                                                objReadVr_TestResul.UpdateTestResult(TestResult.FAIL);
                                            else
                                                objReadVr_TestResul.UpdateTestResult(TestResult.CONDITIONALLY_PASSED);
                                            // The description reports the same shifted start time
                                            // that the averaging window used.
                                            objReadVr_TestResul.UpdateTestDesc("Measured voltage is " + ModuleHelper.FormatVolt(vectoattx96ohm) + " ,at " + ModuleHelper.FormatTime(msgatfinalload.dStartTime-0.040) + " Limits[11.4v ~ 12.6v]");
                                            // Both the start and stop times of the mapped span are
                                            // shifted by 0.040, matching the reading.
                                            ModuleHelper.Map_TestResult_Index_Timing(objReadVr_TestResul, msgatfinalload.GlobalPktIndex, msgatfinalload.dStartTime - 0.040, msgatfinalload.dStopTime - 0.040);
                                            // The measurement entry is stamped with the packet's
                                            // unshifted start time, unlike the description and
                                            // mapping above.
                                            m_ObjComm.m_MeasurementObj.Add(ModuleHelper.UpdateMeasurementObj("Rectified voltage", msgatfinalload.dStartTime.ToString(), vectoattx96ohm.ToString(), Measurement_Unit.Volts, "None"));
                                        }
                                        else
                                        {
                                            // Only reached when the run's last element is null,
                                            // which leaves the Vr reading INCOMPLETE.
                                            objReadVr_TestResul.UpdateTestDesc("BSUT could not regulate voltage at Final load");
                                            objReadVr_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                                        }
                                    }
                                }
                                else
                                {
                                    // The helper returned a run, but with fewer than 10 packets.
                                    objCE_96_ohm_59ms_TestResult.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 9.6ohm");
                                    objCE_96_ohm_59ms_TestResult.UpdateTestResult(TestResult.FAIL);
                                }
                            }
                            else
                            {
                                objCE_96_ohm_59ms_TestResult.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 9.6ohm");
                                objCE_96_ohm_59ms_TestResult.UpdateTestResult(TestResult.FAIL);
                            }
                        }
                        else
                        {
                            objCE_96_ohm_59ms_TestResult.UpdateTestDesc("Tester failed to send 10 Control Error packets with -1, 0, +1 after applying 9.6ohm");
                            objCE_96_ohm_59ms_TestResult.UpdateTestResult(TestResult.FAIL);
                        }
                    }
                    else
                    {
                        objCE_96_ohm_59ms_TestResult.UpdateTestDesc("Tester failed to apply 9.6ohm");
                        objCE_96_ohm_59ms_TestResult.UpdateTestResult(TestResult.INCOMPLETE);
                    }

                    // Added last; the Vr result is added even on paths that never set it, in which
                    // case it keeps the state its constructor gave it.
                    testobj.AddTest(objCE_96_ohm_59ms_TestResult);
                    testobj.AddTest(objReadVr_TestResul);
                }
                else
                {
                    // An empty window means no present-value phase followed the 9.6 ohm assertion,
                    // so only this one load result is reported after the communication result.
                    objtpr09_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                    objtpr09_TestResul.UpdateTestDesc("BSUT removed power signal before applying final 9.6 ohms load");
                    testobj.AddTest(objtpr09_TestResul);
                }
            }
            else
            {
                // Communication failed, so this is the only sub-result the method adds.
                objtpr_TestResul.UpdateTestResult(TestResult.INCOMPLETE);
                objtpr_TestResul.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ");
                testobj.AddTest(objtpr_TestResul);

            }
            #endregion

            return status;
        }
        //it checks the present value is within the next assertion msgs start and stop time interval
        public List<iMsg> GetAppropiatePhasepackets(QIvalidationhelper QiPktData, double Endload, double dmonitortime)
        {
            // Finds the assertion for the end load (previous load 11), then the first
            // PRESENT_VALUE phase holding a QI message with a later packet index. It returns every
            // message of any category whose index falls within that phase's first-to-last range,
            // inclusive. Returns an empty list if the assertion or such a phase is missing.
            var tempresults = new List<iMsg>();
            int startindex = 0;
            int endindex = 0;
            // Searches the snapshot's full assertion list, not a pre-filtered window, because this
            // call defines the window.
            var assStartmsg = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, Endload, EloadMode.Constant_Power, 11);
            if (assStartmsg != null)
            {
                //get the present value of the 9v6
                for (int counter = 0; counter < QiPktData.QIPhaseControl.Count; counter++)
                {
                    // Phases of any other type are skipped; the first qualifying phase wins
                    // because of the break below.
                    if (QiPktData.QIPhaseControl[counter].PhaseType == Phase_Type.PRESENT_VALUE)
                    {
                        // Example: with the assertion at packet index 500 and a present-value
                        // phase spanning indices 480 to 900 that includes 501, the match sets the
                        // range to 480 through 900, so the window can begin before the assertion
                        // itself.
                        var objtimeStart = QiPktData.QIPhaseControl[counter].qIMsgs.Find(x => x.GlobalPktIndex > assStartmsg.GlobalPktIndex);
                        if (objtimeStart != null)
                        {
                            // First and Last cannot fail here because the Find above already
                            // returned an element from this list.
                            startindex = QiPktData.QIPhaseControl[counter].qIMsgs.First().GlobalPktIndex;
                            endindex = QiPktData.QIPhaseControl[counter].qIMsgs.Last().GlobalPktIndex;
                            break;
                        }
                    }
                }
                // An index of 0 counts as not found, so a phase starting at packet index 0 yields
                // an empty result.
                if ((startindex > 0) && (endindex > 0))
                {
                    for (int counter = 0; counter < QiPktData.allmgs.Count; counter++)
                    {
                        // Both bounds are inclusive and every category is kept, so the caller
                        // receives QI and FW_Assert messages together and separates them itself.
                        if ((QiPktData.allmgs[counter].GlobalPktIndex >= startindex) && (QiPktData.allmgs[counter].GlobalPktIndex <= endindex))
                            tempresults.Add(QiPktData.allmgs[counter]);
                    }
                }
            }
            return tempresults;
        }

        /// <summary>
        /// Builds the 11 status stages that waitforvalidMsgs tracks during ExecuteTestcase:
        /// communication established, then one load assertion per step from 192 down to 9.6 ohms.
        /// The load values and their order match the steps graded in ValidateSubtestEPP4, so a
        /// change to one list needs the same change to the other.
        /// </summary>
        public StatusMessage AddStatusMsgs_MP3()
        {
            var statusmsgs = new List<StatusMessageElement>();
            // Stage 1 is keyed on a ControlError message and is the only stage with a not-received
            // text, which prompts the operator to adjust the coil.
            var QModSettopulserID127 = new StatusMessageElement(MsgType.ControlError, false, 1, MsgDecodedEnum.ASSERTION_LOAD, null);
            QModSettopulserID127.strReceivedExpData = "Tester established Communication with BSUT.";
            QModSettopulserID127.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            statusmsgs.Add(QModSettopulserID127);

            //192ohms
            var TPR192ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 2, MsgDecodedEnum.ASSERTION_LOAD);
            TPR192ohms.EloadinOhms = 192;
            TPR192ohms.strReceivedExpData = "Tester draws Load of 192 ohms.";
            statusmsgs.Add(TPR192ohms);

            //96ohms
            var TPR96ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 3, MsgDecodedEnum.ASSERTION_LOAD);
            TPR96ohms.EloadinOhms = 96;
            TPR96ohms.strReceivedExpData = "Tester draws Load of 96 ohms.";
            statusmsgs.Add(TPR96ohms);

            //82ohms
            var TPR82ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 4, MsgDecodedEnum.ASSERTION_LOAD);
            TPR82ohms.EloadinOhms = 82;
            TPR82ohms.strReceivedExpData = "Tester draws Load of 82 ohms.";
            statusmsgs.Add(TPR82ohms);

            //42ohms
            var TPR42ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 5, MsgDecodedEnum.ASSERTION_LOAD);
            TPR42ohms.EloadinOhms = 42;
            TPR42ohms.strReceivedExpData = "Tester draws Load of 42 ohms.";
            statusmsgs.Add(TPR42ohms);

            //27ohms
            var TPR27ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 6, MsgDecodedEnum.ASSERTION_LOAD);
            TPR27ohms.EloadinOhms = 27;
            TPR27ohms.strReceivedExpData = "Tester draws Load of 27 ohms.";
            statusmsgs.Add(TPR27ohms);

            //20ohms
            var TPR20ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 7, MsgDecodedEnum.ASSERTION_LOAD);
            TPR20ohms.EloadinOhms = 20;
            TPR20ohms.strReceivedExpData = "Tester draws Load of 20 ohms.";
            statusmsgs.Add(TPR20ohms);

            //16ohms
            var TPR16ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 8, MsgDecodedEnum.ASSERTION_LOAD);
            TPR16ohms.EloadinOhms = 16;
            TPR16ohms.strReceivedExpData = "Tester draws Load of 16 ohms.";
            statusmsgs.Add(TPR16ohms);

            //13ohms
            var TPR13ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 9, MsgDecodedEnum.ASSERTION_LOAD);
            TPR13ohms.EloadinOhms = 13;
            TPR13ohms.strReceivedExpData = "Tester draws Load of 13 ohms.";
            statusmsgs.Add(TPR13ohms);

            //11ohms
            var TPR11ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 10, MsgDecodedEnum.ASSERTION_LOAD);
            TPR11ohms.EloadinOhms = 11;
            TPR11ohms.strReceivedExpData = "Tester draws Load of 11 ohms.";
            statusmsgs.Add(TPR11ohms);

            //9v6ohms
            var TPR9v6ohms = new StatusMessageElement(MsgType.eAM_ASSERTION_MESSAGE, true, 11, MsgDecodedEnum.ASSERTION_LOAD);
            // The last stage's text tells the operator to watch the power signal for 120 seconds
            // after the final load.
            TPR9v6ohms.EloadinOhms = 9.6;
            TPR9v6ohms.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            statusmsgs.Add(TPR9v6ohms);

            // The 11 passed here matches the number of stage elements added above.
            var msgs = new StatusMessage(statusmsgs, 11);
            return msgs;
        }
        #endregion
    }
}
