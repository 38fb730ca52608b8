/*
 * Runs one wireless power qualification test case in two phases that share the qIvalidationhelpers
 * list. ExecuteTestcase opens a tester session, checks the device's potential power, and then
 * drives the tester and operator through coil placement. It waits for the messages listed by
 * AddStatusMsgs and stores the captured messages as a validation helper. ValidateTest must run
 * afterwards, because it reads the first stored helper. Through ValidateSubtestEPP2 it turns that
 * helper into subtest results: one for communication, one for each load step from 84 down to 4.2
 * ohms, a rectified voltage check, and control error checks between consecutive load steps.
 */
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Implements iTestCase, so the caller sets testCase, then calls ExecuteTestcase and after it
    /// ValidateTest; the tester connection comes from the shared configuration object fetched in
    /// the constructor.
    /// </summary>
    class TD_6_2_14_MP_TXPERF_POWGUARANT_8W_TC1 : iTestCase
    {
        /// <summary>
        /// Filled in the constructor; the methods reach it both through this field and through the
        /// ObjComm property, and both paths give the same object unless the setter replaces it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Null until the caller assigns testCase; ExecuteTestcase and ValidateTest both
        /// dereference it, so it must be set before either runs.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Gets one entry each time ExecuteTestcase completes the capture path, but ValidateTest
        /// reads only index 0, so repeated runs on the same instance keep validating the first
        /// capture.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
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
        /// Replacing the list through this setter discards any capture already stored; ValidateTest
        /// then needs the new list to hold at least one entry.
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
        /// Fetches the tester communication object and starts with an empty helper list; no
        /// hardware is touched until ExecuteTestcase runs.
        /// </summary>
        public TD_6_2_14_MP_TXPERF_POWGUARANT_8W_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// The outcome of the run is written to testCase.TestResultObject; the returned flag stays
        /// at its initial false.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // Passed unchanged to Start_Service as its last argument.
            int MagnetPlacementDelay = 95;
            // The session starts before the selection check and Stop_Service runs after it, so
            // every call opens and closes a session even when the case is not selected.
            ObjComm.Start_Service(testCase.TestId.ToString(), null, false, MagnetPlacementDelay);
            if (testCase.TestResultObject.m_IsSelected)
            {
                // The potential power value is cast to int and compared with 3; below that the
                // case is failed with an explanatory description, the tester is not driven, and no
                // helper is added to the list.
                if ((int)ModuleHelper.potentialPower >= 3)
                {
                    // Starts the test case at the MP1_8W level with reference coil A9 in section
                    // ONE; this must happen before the operator prompts, which assume the test is
                    // running.
                    ObjComm.StartTestCase_V_1_3((int)EtestPowerlevel.MP1_8W, CoilType.REF_COIL_A9, SectionID.ONE, false, true);
                    // The operator prompts run in a fixed order: first a prompt to move the coil
                    // slowly toward the transmitter, then a short pause, then a prompt to place
                    // the coil.
                    ObjComm.Pol_UserInteractions(TeldeVio.TestAction.ACTION_ASK_OPERATOR_TO_MOVE_RX_COIL_SLOWLY_TOWARDS_TX_COIL, CoilType.REF_COIL_A11, true);
                    ObjComm.WaitFor(500);
                    ObjComm.Pol_UserInteractions(TeldeVio.TestAction.ACTION_ASK_OPERATOR_TO_PLACE_REF_COIL_A11, CoilType.REF_COIL_A9, true);
                    // Blocks until the messages in the checklist are seen or the wait ends; the
                    // arguments 60 and 600 are passed as given, together with the current firmware
                    // message update count and a checklist that is built fresh on each call.
                    ObjComm.waitforvalidMsgs(60, 600, ObjComm.iFWmsupdateCount, AddStatusMsgs());
                    // Takes a snapshot of the updated messages and wraps it in a helper tagged
                    // with ComplianceSubtestEnum.NONE and coil A9; this is the data that
                    // ValidateSubtestEPP2 later reads.
                    qIvalidationhelpers.Add(new QIvalidationhelper(m_ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, CoilType.REF_COIL_A9));
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to EPP devices with Potential Load Power is >= 8W");
                }
            }
            // Runs on every path, including the unselected and failed-power paths, so the session
            // opened at the start is always stopped.
            ObjComm.Stop_Service(testCase.TestId.ToString());
            return result;
        }

        /// <summary>
        /// In manual mode nothing is validated and the result is left as it is. Otherwise
        /// qIvalidationhelpers[0] must exist, or List indexing throws ArgumentOutOfRangeException.
        /// </summary>
        public bool ValidateTest()
        {
            bool isValidated = false;
            if (!ModuleHelper.IsManualMode)
            {
                ValidateSubtestEPP2(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Writes the aggregated TestResult back through UpdateTestResult after the
                // subtests have been added, so the case-level result goes through the same update
                // path as the subtests.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }
            return isValidated;
        }

        /// <summary>
        /// Checks the capture through three nested gates: the first steady-state phase, the
        /// power-transfer check, and the second steady-state phase. Each failing gate adds only the
        /// communication subtest, marked NA or FAIL. When all three gates pass, it adds the
        /// load-step subtests, the voltage check and the control error subtests, and it returns the
        /// local flag, which starts as false.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool isValidated = false;
            // All subtests are created up front with the numeric identifiers passed as the second
            // argument; which of them get added to testobj depends on which gates pass.
            QITestResult subtestEstablishCom = new QITestResult("TD_6_2_14 : Establish Communication with BSUT and Regulate Vr(5.8V ~ 5%) ",1);
            QITestResult subtestLod84 = new QITestResult("TD_6_2_14 : Set TPR to 84ohms Load", 4);
            QITestResult subtestLod42 = new QITestResult("TD_6_2_14 : Set TPR to 42ohms Load", 5);
            QITestResult subtestLod24 = new QITestResult("TD_6_2_14 : Set TPR to 24ohms Load", 6);
            QITestResult subtestLod11 = new QITestResult("TD_6_2_14 : Set TPR to 11ohms Load", 7);
            QITestResult subtestLod6_8 = new QITestResult("TD_6_2_14 : Set TPR to 6.8ohms Load", 8);
            QITestResult subtestLod5_1 = new QITestResult("TD_6_2_14 : Set TPR to 5.1hms Load",9);
            QITestResult subtestLod4_2 = new QITestResult("TD_6_2_14 : Set TPR to 4.2ohms Load",10);
            // Added only when the 4.2 ohm load message is found, so on that path the parent result
            // has no voltage subtest at all.
            QITestResult subtestStableV = new QITestResult("TD_6_2_14 : Measure rectified voltage Vr",12);
            // These seven subtests are added at the end in load order, whether or not their
            // control error check ran; a subtest whose check was skipped is added in the state it
            // was created in.
            QITestResult subtestCER_84 = new QITestResult("TD_6_2_14 : Verify control error packets",15);
            QITestResult subtestCER_42 = new QITestResult("TD_6_2_14 : Verify control error packets", 16);
            QITestResult subtestCER_24 = new QITestResult("TD_6_2_14 : Verify control error packets",17);
            QITestResult subtestCER_11 = new QITestResult("TD_6_2_14 : Verify control error packets",18);
            QITestResult subtestCER_6_8 = new QITestResult("TD_6_2_14 : Verify control error packets", 19);
            QITestResult subtestCER_5_1 = new QITestResult("TD_6_2_14 : Verify control error packets", 20);
            QITestResult subtestCER_4_2 = new QITestResult("TD_6_2_14 : Verify control error packets", 21);



            // First gate: looks for a steady-state power-transfer phase using the arguments 0 and
            // 10. If none is found, the communication subtest is marked NA with the message about
            // at least 10 CE packets.
            QIPhaseControl PowertransferPhaseMsgsAfterLoadSwitch = ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.QUAL_PT_STEADYSTATE_PHASE, 0, 10);
            if (PowertransferPhaseMsgsAfterLoadSwitch != null)
            {
                
                // Second gate: the arguments 5.8 and 5 match the subtest title's 5.8V and 5%. If
                // this check fails, the communication subtest is marked NA, and no load step is
                // checked.
                if (m_ObjComm.objhelper.ValidatePowerTransferPhase(subtestEstablishCom, PowertransferPhaseMsgsAfterLoadSwitch, 5.8, 5))
                {
                    
                    testobj.AddTest(subtestEstablishCom);
                    // Third gate: the same phase type is searched again with 70 instead of 10, and
                    // this phase is the message source for every control error window below.
                    QIPhaseControl PTPhaseMsgsAfterLodSwicth84 = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.QUAL_PT_STEADYSTATE_PHASE, 0, 70);
                    if (PTPhaseMsgsAfterLodSwicth84 != null)
                    {
                        //Extract 84 ohms message
                        AssersionMsg LdRes84 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 84, EloadMode.RESISTANCE);

                        // The load step passes as soon as its load message is found; the averaged
                        // readings only go into the description and never change the verdict.
                        if (LdRes84 != null)
                        {
                            // Both averages use a 0.5 window that starts 1 after the load
                            // message's dStartTime. One reads the VI_VOUT column and the other
                            // VI_VRECT_ID, and their product is formatted in mW. The time shown is
                            // dStartTime+1 formatted in microseconds.
                            double time = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VOUT, LdRes84.dStartTime + 1, 0.5);
                            double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes84.dStartTime + 1, 0.5);
                            subtestLod84.UpdateTestResult(TestResult.PASS);
                            subtestLod84.UpdateTestDesc("TPR_MP1B Switched its load to 84ohms. Measured power is :" + ModuleHelper.FormatPower((power * time), Units.mW) +
                                                             "Measured time:" + ModuleHelper.FormatTime(LdRes84.dStartTime + 1, Units.US));

                        }
                        else
                        {
                            subtestLod84.UpdateTestResult(TestResult.FAIL);
                            subtestLod84.UpdateTestDesc("TPR_MP1B could not switched its load to 84ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtestLod84);


                        // From here on, each lookup also passes the previous step's load, so the
                        // search follows the chain 84, 42, 24, 11, 6.8, 5.1, 4.2, the same order
                        // the AddStatusMsgs checklist uses.
                        AssersionMsg LdRes42 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42, EloadMode.RESISTANCE, 84);
                        if (LdRes42 != null)
                        {
                            double time = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VOUT, LdRes42.dStartTime + 1, 0.5);
                            double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes42.dStartTime + 1, 0.5);
                            subtestLod42.UpdateTestResult(TestResult.PASS);
                            subtestLod42.UpdateTestDesc("TPR_MP1B Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower((power * time), Units.mW) +
                                                             "Measured time:" + ModuleHelper.FormatTime(LdRes42.dStartTime + 1, Units.US));

                        }
                        else
                        {
                            subtestLod42.UpdateTestResult(TestResult.FAIL);
                            subtestLod42.UpdateTestDesc("TPR_MP1B could not switched its load to 42ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtestLod42);

                        // Checks the control error messages of the second steady-state phase
                        // between the message indices of two consecutive load steps, with 12, 0
                        // and 5 passed as given. The check is skipped when either load message is
                        // missing.
                        if (LdRes84 != null && LdRes42 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(subtestCER_84, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PTPhaseMsgsAfterLodSwicth84, LdRes84.iMsgInd, LdRes42.iMsgInd), 12, 0, 5);
                        AssersionMsg LdRes24 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 24, EloadMode.RESISTANCE, 42);
                        if (LdRes24 != null)
                        {
                            double time = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VOUT, LdRes24.dStartTime + 1, 0.5);
                            double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes24.dStartTime + 1, 0.5);
                            subtestLod24.UpdateTestResult(TestResult.PASS);
                            subtestLod24.UpdateTestDesc("TPR_MP1B Switched its load to 24ohms. Measured power is :" + ModuleHelper.FormatPower((power * time), Units.mW) +
                                                             "Measured time:" + ModuleHelper.FormatTime(LdRes24.dStartTime + 1, Units.US));

                        }
                        else
                        {
                            subtestLod24.UpdateTestResult(TestResult.FAIL);
                            subtestLod24.UpdateTestDesc("TPR_MP1B could not switched its load to 24ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtestLod24);

                        // Same window check for the 42 to 24 ohm interval; it reuses the phase
                        // from the third gate, not a new phase lookup.
                        if (LdRes42 != null && LdRes24 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(subtestCER_42, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PTPhaseMsgsAfterLodSwicth84, LdRes42.iMsgInd, LdRes24.iMsgInd), 12, 0, 5);
                        AssersionMsg LdRes11 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 11, EloadMode.RESISTANCE, 24);
                        if (LdRes11 != null)
                        {
                            double time = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VOUT, LdRes11.dStartTime + 1, 0.5);
                            double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes11.dStartTime + 1, 0.5);
                            subtestLod11.UpdateTestResult(TestResult.PASS);
                            subtestLod11.UpdateTestDesc("TPR_MP1B Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower((power * time), Units.mW) +
                                                             "Measured time:" + ModuleHelper.FormatTime(LdRes11.dStartTime + 1, Units.US));

                        }
                        else
                        {
                            subtestLod11.UpdateTestResult(TestResult.FAIL);
                            subtestLod11.UpdateTestDesc("TPR_MP1B could not switched its load to 20ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtestLod11);

                        if (LdRes24 != null && LdRes11 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(subtestCER_24, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PTPhaseMsgsAfterLodSwicth84, LdRes24.iMsgInd, LdRes11.iMsgInd), 12, 0, 5);
                        // The load 6.8 and the previous load 11 are passed as doubles, like the
                        // non-integer steps that follow.
                        AssersionMsg LdRes6_8 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 6.8, EloadMode.RESISTANCE, 11);
                        if (LdRes6_8 != null)
                        {
                            double time = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VOUT, LdRes6_8.dStartTime + 1, 0.5);
                            double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes6_8.dStartTime + 1, 0.5);
                            subtestLod6_8.UpdateTestResult(TestResult.PASS);
                            subtestLod6_8.UpdateTestDesc("TPR_MP1B Switched its load to 6.8ohms. Measured power is :" + ModuleHelper.FormatPower((power * time), Units.mW) +
                                                             "Measured time:" + ModuleHelper.FormatTime(LdRes6_8.dStartTime + 1, Units.US));

                        }
                        else
                        {
                            subtestLod6_8.UpdateTestResult(TestResult.FAIL);
                            subtestLod6_8.UpdateTestDesc("TPR_MP1B could not switched its load to 6.8ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtestLod6_8);
                        // The 11 to 6.8 ohm interval uses the same pairwise rule: both bounding
                        // load messages must be found for subtestCER_11 to be checked.
                        if (LdRes11 != null && LdRes6_8 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(subtestCER_11, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PTPhaseMsgsAfterLodSwicth84, LdRes11.iMsgInd, LdRes6_8.iMsgInd), 12, 0, 5);
                        AssersionMsg LdRes5_1 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 5.1, EloadMode.RESISTANCE, 6.8);
                        if (LdRes5_1 != null)
                        {
                            double time = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VOUT, LdRes5_1.dStartTime + 1, 0.5);
                            double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes5_1.dStartTime + 1, 0.5);
                            subtestLod5_1.UpdateTestResult(TestResult.PASS);
                            subtestLod5_1.UpdateTestDesc("TPR_MP1B Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower((power * time), Units.mW) +
                                                             "Measured time:" + ModuleHelper.FormatTime(LdRes5_1.dStartTime + 1, Units.US));

                        }
                        else
                        {
                            subtestLod5_1.UpdateTestResult(TestResult.FAIL);
                            subtestLod5_1.UpdateTestDesc("TPR_MP1B could not switched its load to 13ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtestLod5_1);
                        if (LdRes6_8 != null && LdRes5_1 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(subtestCER_6_8, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PTPhaseMsgsAfterLodSwicth84, LdRes6_8.iMsgInd, LdRes5_1.iMsgInd), 12, 0, 5);
                        AssersionMsg LdRes4_2 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 4.2, EloadMode.RESISTANCE, 5.1);
                        if (LdRes4_2 != null)
                        {
                            double time = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VOUT, LdRes4_2.dStartTime + 1, 0.5);
                            double power = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes4_2.dStartTime + 1, 0.5);
                            subtestLod4_2.UpdateTestResult(TestResult.PASS);
                            subtestLod4_2.UpdateTestDesc("TPR_MP1B Switched its load to 4.2ohms. Measured power is :" + ModuleHelper.FormatPower((power * time), Units.mW) +
                                                             "Measured time:" + ModuleHelper.FormatTime(LdRes4_2.dStartTime + 1, Units.US));

                        }
                        else
                        {
                            subtestLod4_2.UpdateTestResult(TestResult.FAIL);
                            subtestLod4_2.UpdateTestDesc("TPR_MP1B could not switched its load to 4.2ohms.verify setup and re-run.");
                        }
                        testobj.AddTest(subtestLod4_2);

                        if (LdRes5_1 != null && LdRes4_2 != null)
                            m_ObjComm.objhelper.ValidateControlErrormsg(subtestCER_5_1, m_ObjComm.objhelper.GetControlErrorMsgsFromphase(PTPhaseMsgsAfterLodSwicth84, LdRes5_1.iMsgInd, LdRes4_2.iMsgInd), 12, 0, 5);
                        // Stays 0.0 unless a zero control error message is found after the 4.2 ohm
                        // load message.
                        double dEndtime = 0.0;
                        if (LdRes4_2 != null)
                        {

                            // Searches all captured messages, starting from the 4.2 ohm load
                            // message's index, for a control error message with value 0. If none
                            // is found, the voltage subtest is marked NA and not judged on
                            // voltage.
                            QIMsg LastCEMsg = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, LdRes4_2.iMsgInd);
                            if (LastCEMsg != null)
                            {

                                // Averages the VI_VRECT_ID column over a 0.1 window that starts 5
                                // after the 4.2 ohm load switch.
                                dEndtime = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)Data_Column.VI_VRECT_ID, LdRes4_2.dStartTime + 5, 0.1);
                                // The window 11.4 to 12.6 is 12 ± 0.6, which is 12 within 5%. For
                                // example, 12.5 passes, while 12.7 or 11.3 fails.
                                if (dEndtime < 11.4 || dEndtime > 12.6)
                                {
                                    subtestStableV.UpdateTestDesc("BSUT failed to regulate voltage");
                                    subtestStableV.UpdateTestResult(TestResult.FAIL);
                                }
                                else
                                {
                                    subtestStableV.UpdateTestResult(TestResult.PASS);
                                }
                               
                            }
                            else
                            {
                                subtestStableV.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's");
                                subtestStableV.UpdateTestResult(TestResult.NA);
                            }

                            testobj.AddTest(subtestStableV);
                        }

                        // From this line on the order of AddTest calls sets the order of the
                        // control error subtests in the result, running from the 84 ohm step to
                        // the 4.2 ohm step.
                        testobj.AddTest(subtestCER_84);
                        testobj.AddTest(subtestCER_42);
                        testobj.AddTest(subtestCER_24);
                        testobj.AddTest(subtestCER_11);
                        testobj.AddTest(subtestCER_6_8);
                        testobj.AddTest(subtestCER_5_1);
                        testobj.AddTest(subtestCER_4_2);
                    }
                    else
                    {
                        // Reached when the first gates passed but the second steady-state lookup
                        // found nothing. The communication subtest was already added as passed, so
                        // it is updated to FAIL and added a second time.
                        subtestEstablishCom.UpdateTestResult(TestResult.FAIL);
                        subtestEstablishCom.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run");
                        testobj.AddTest(subtestEstablishCom);
                    }

                }
                else
                {
                    // The power-transfer check failed, so only the communication subtest is
                    // reported, and it is marked NA.
                    subtestEstablishCom.UpdateTestResult(TestResult.NA);
                    subtestEstablishCom.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ");
                    testobj.AddTest(subtestEstablishCom);
                }
                    
            }
            else
            {
                // No steady-state phase was found at all; as on the other gate failures, no load,
                // voltage or control error subtest is added.
                subtestEstablishCom.UpdateTestResult(TestResult.NA);
                subtestEstablishCom.UpdateTestDesc("BSUT could not able to enter into Power Trasnfer Phase with atleast 10 CE packets, Verify the setup and rerun.");
                testobj.AddTest(subtestEstablishCom);
            }
            return isValidated;
        }

        /// <summary>
        /// Builds the checklist that waitforvalidMsgs watches. It contains one element for
        /// establishing communication and seven load elements, each with its load in ohms and a
        /// sequential number from 2 to 8.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            List<StatusMessageElement> msgElements = new List<StatusMessageElement>();


            // The only element built with false and the only one given a not-received prompt; the
            // operator sees that prompt while the tester is still trying to establish
            // communication.
            StatusMessageElement collectMsg1 = new StatusMessageElement(MsgType.SIG_STRENGTH_1, false, 1);
            collectMsg1.strReceivedExpData = "Tester established Communication with BSUT.";
            collectMsg1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            msgElements.Add(collectMsg1);

            StatusMessageElement collectMsg2 = new StatusMessageElement(MsgType.XIDFROM_UPDATE_TX_ID_MSG, true, 2);
            // The load values set on these elements follow the same descending order that
            // ValidateSubtestEPP2 uses when searching for load messages.
            collectMsg2.EloadinOhms = 84;
            collectMsg2.strReceivedExpData = "Tester draws Load of 84 ohms.";
            msgElements.Add(collectMsg2);

            StatusMessageElement collectMsg3 = new StatusMessageElement(MsgType.XIDFROM_UPDATE_TX_ID_MSG, true, 3);
            collectMsg3.EloadinOhms = 42;
            collectMsg3.strReceivedExpData = "Tester draws Load of 42 ohms.";
            msgElements.Add(collectMsg3);

            StatusMessageElement collectMsg4 = new StatusMessageElement(MsgType.XIDFROM_UPDATE_TX_ID_MSG, true, 4);
            collectMsg4.EloadinOhms = 24;
            collectMsg4.strReceivedExpData = "Tester draws Load of 24 ohms.";
            msgElements.Add(collectMsg4);

            StatusMessageElement collectMsg5 = new StatusMessageElement(MsgType.XIDFROM_UPDATE_TX_ID_MSG, true, 5);
            collectMsg5.EloadinOhms = 11;
            collectMsg5.strReceivedExpData = "Tester draws Load of 11 ohms.";
            msgElements.Add(collectMsg5);

            StatusMessageElement collectMsg6 = new StatusMessageElement(MsgType.XIDFROM_UPDATE_TX_ID_MSG, true, 6);
            collectMsg6.EloadinOhms = 6.8;
            collectMsg6.strReceivedExpData = "Tester draws Load of 6.8 ohms.";
            msgElements.Add(collectMsg6);

            StatusMessageElement collectMsg7 = new StatusMessageElement(MsgType.XIDFROM_UPDATE_TX_ID_MSG, true, 7);
            collectMsg7.EloadinOhms = 5.1;
            collectMsg7.strReceivedExpData = "Tester draws Load of 5.1 ohms.";
            msgElements.Add(collectMsg7);

            StatusMessageElement collectMsg8 = new StatusMessageElement(MsgType.XIDFROM_UPDATE_TX_ID_MSG, true, 8);
            collectMsg8.EloadinOhms = 4.2;
            // The last load element's text tells the operator to keep watching the power signal,
            // because the voltage check is sampled after this final load switch.
            collectMsg8.strReceivedExpData = "Tester draws Load of 4.2 ohms, Monitor power signal for 120S.";
            msgElements.Add(collectMsg8);

            // Wraps the checklist together with the value 4, passed as given; the list is built
            // fresh on every call, so the elements from one run are not reused in the next.
            StatusMessage statusmessage = new StatusMessage(msgElements, 4);
            return statusmessage;
        }
    }

}
