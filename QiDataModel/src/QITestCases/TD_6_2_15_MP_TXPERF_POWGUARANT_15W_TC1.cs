/*
 * Runs one power-transfer test case in two stages over the shared tester connection.
 * ExecuteTestcase drives the tester through a session with a stepped resistive load and waits for
 * the expected status messages. It then stores the captured packets and the coil type as a
 * QIvalidationhelper in a list kept on the instance. ValidateTest later reads that stored entry
 * and, through ValidateSubtestEPP2, turns the packet log and averaged real-time current and
 * voltage into numbered subtest results on the test case's result object. In automatic mode,
 * ExecuteTestcase must complete its eligible path on the same instance before ValidateTest runs,
 * and AddStatusMsgs supplies the load sequence the capture waits for.
 */
using System.Collections.Generic;
using TeldeVio;
using AppFrameWork;
using System.Windows.Forms;
using System.Threading;
namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Power-guarantee test: steps the test load from 192 Ω down to 9.6 Ω at a nominal 12 V
    /// rectified voltage and records pass/fail for each step.
    /// </summary>
    class TD_6_2_15_MP_TXPERF_POWGUARANT_15W_TC1 : iTestCase
    {

        #region Data member
        /// <summary>
        /// Only the testCase setter assigns this, so it is null until the caller sets it.
        /// ExecuteTestcase reads its TestId, and both ExecuteTestcase and ValidateTest read its
        /// TestResultObject, so calling either before the setter throws.
        /// </summary>
        private TestCaseDetails testObj = null;
        /// <summary>
        /// Code in this class reaches this field both directly and through ObjComm. Both read the
        /// same field, so assigning ObjComm changes what ValidateSubtestEPP2 uses under either
        /// name.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// ExecuteTestcase fills this list and ValidateTest reads it. A second eligible
        /// ExecuteTestcase on the same instance appends another entry, but ValidateTest still reads
        /// the first one at index 0.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        #endregion

        #region Property member
        /// <summary>
        /// Plain pass-through to testObj. It must be set before ExecuteTestcase, which reads TestId
        /// first.
        /// </summary>
        public QiDataModel.TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }
        /// <summary>
        /// The constructor already fills the backing field from the shared tester object, so the
        /// setter is needed only to replace that object.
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
        /// Setting this to null makes the Add in ExecuteTestcase and the index read in ValidateTest
        /// throw. Setting a list that already holds entries makes ValidateTest use that list's
        /// first entry.
        /// </summary>
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }
        
        #endregion

        /// <summary>
        /// Each instance starts with its own empty helper list, so entries stored by another
        /// instance are not visible to ValidateTest here.
        /// </summary>
        public TD_6_2_15_MP_TXPERF_POWGUARANT_15W_TC1()
        {
            // Uses the shared tester communication object instead of creating a new one.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }

        /// <summary>
        /// Runs the tester side of the test. Start_Service and Stop_Service both receive the test
        /// id as text. Between them, a selected test either runs the session and captures packets,
        /// or is marked Fail when the potential-power check does not pass.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool flag = false;

            // Start_Service and Stop_Service are paired around the whole run. Stop_Service is
            // reached on every path, including unselected and ineligible ones.
            this.ObjComm.Start_Service(testCase.TestId.ToString(), null);

            // When the test is not selected, nothing between the two service calls runs. No helper
            // is added and no result is written here.
            if (testCase.TestResultObject.m_IsSelected)
            {
                AppFrameWork.CoilType coilttype = AppFrameWork.CoilType.MP_PTU_Class2;
                // Both sides are cast to int before comparing, so only the whole-number value of
                // the enum is compared.
                if ((int )(ModuleHelper.potentialPower) >= (int)(ModulePotentialPowerEnum.PotentialPower10W))
                {
                    coilttype = AppFrameWork.CoilType.MP_PTU_Class3;
                    // The coil type is switched to Class3 before StartTestCase_V_1_3 and the
                    // user-interaction calls, and the later validation uses that value.
                    ObjComm.StartTestCase_V_1_3(15, coilttype, SectionID.Power_Transfer);

                    // The BSUT step runs first without restore. The 500 ms wait separates it from
                    // the PTU step, which restores the setup.
                    ObjComm.Pol_UserInteractions(TestAction.InstructionWithoutRestore, AppFrameWork.CoilType.MP_BSUT, true);
                    ObjComm.WaitFor(500);
                    // This call passes the Class3 constant directly rather than coilttype. Both
                    // hold the same value on this path, so changing the coil type in one place
                    // means changing the other too.
                    ObjComm.Pol_UserInteractions(TestAction.InstructionWithRestore, AppFrameWork.CoilType.MP_PTU_Class3, true);

                    // Blocks until the status messages from AddStatusMsgs are seen or the wait
                    // ends. Only then are the collected messages copied into the helper.
                    this.ObjComm.waitforvalidMsgs(60, 600, this.ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // A helper is added only on this eligible path. Everything in ValidateTest
                    // reads index 0 of this list.
                    qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, coilttype));
                    

                }
                else
                {
                    // An ineligible device is marked Fail, not NotTested, and no packet data is
                    // collected.
                    testCase.TestResultObject.UpdateTestResult(TestResult.FAIL);
                    testCase.TestResultObject.UpdateTestDesc("Testcase is only applicable to EPP devices with Potential Load Power is >= 15W", -1);
                }
            }

            // Uses the same test id text as Start_Service, so both calls refer to the same test.
            this.ObjComm.Stop_Service(testCase.TestId.ToString(), null);

            return flag;
        }

        /// <summary>
        /// Builds the report from what ExecuteTestcase captured. The manual-mode flag is read here,
        /// at validation time, not during capture, so switching modes between the two calls changes
        /// whether anything is validated.
        /// </summary>
        public bool ValidateTest()
        {
            bool flag = false;

            // In manual mode nothing is validated. Otherwise qIvalidationhelpers must already hold
            // an entry, or indexing [0] throws.
            if (!ModuleHelper.IsManualMode)
            {
                // Passes the test case's own result object as the parent, so every subtest
                // ValidateSubtestEPP2 adds lands there. Only the first stored helper is used.
                ValidateSubtestEPP2(testCase.TestResultObject, qIvalidationhelpers[0]);
                // Writes the accumulated result back so the parent result is refreshed after the
                // subtests are added.
                testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
            }

            return flag;
        }


        /// <summary>
        /// The subtest ids are fixed: 1 is the phase check, 2–11 are the load steps, 12 is Vr, and
        /// 13–21 are the control-error checks between consecutive loads. Results are added in that
        /// order, so the report lists loads before the Vr and packet checks.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {
            bool flag = false;

            // Verify that BSUT enters Power Transfer phase

            QITestResult qiestResultobjPhase = new QITestResult("TD_6_2_15 : Establish Communication with BSUT and Regulate Vr(12V) ", 1);
            // All twenty-one subtest objects are created up front, but only those passed to
            // AddTest reach the report. On the early-exit paths below, only the phase result is
            // added.
            QITestResult qiestResultobjLoad2 = new QITestResult("TD_6_2_15 : Set TPR to 192ohms Load ", 2);


            // Loads 2–11 all share one shape: look up the load message, average current and
            // voltage after it, compare the current with a fixed window, then add the result.
            QITestResult qiestResultobjLoad3 = new QITestResult("TD_6_2_15 : Set TPR to 96ohms Load", 3);

            QITestResult qiestResultobjLoad4 = new QITestResult("TD_6_2_15 : Set TPR to 82ohms Load", 4);



            QITestResult qiestResultobjLoad5 = new QITestResult("TD_6_2_15 : Set TPR to 42ohms Load", 5);


            QITestResult qiestResultobjLoad6 = new QITestResult("TD_6_2_15 : Set TPR to 27ohms Load", 6);

            QITestResult qiestResultobjLoad7 = new QITestResult("TD_6_2_15 : Set TPR to 20ohms Load", 7);

            QITestResult qiestResultobjLoad8 = new QITestResult("TD_6_2_15 : Set TPR to 16ohms Load", 8);

            QITestResult qiestResultobjLoad9 = new QITestResult("TD_6_2_15 : Set TPR to 13ohms Load", 9);
            QITestResult qiestResultobjLoad10 = new QITestResult("TD_6_2_15 : Set_TPR to 11ohms Load", 10);
            QITestResult qiestResultobjLoad11 = new QITestResult("TD_6_2_15 : Set_TPR to 9.6ohms Load", 11);


            // Although its id is 12, this result is added after load 11 and before ids 13–21. It
            // is added only on the path where the 9.6 Ω message was found.
            QITestResult qiestResultobjVr = new QITestResult("TD_6_2_15 : Measure rectified voltage Vr", 12);

            // Ids 13–21 share one description, so the report tells them apart only by id. Id 13
            // covers the interval from 192 Ω to 96 Ω, and each next id moves one step down the
            // chain, so id 21 covers 11 Ω to 9.6 Ω.
            QITestResult qiestResultobjMsg1 = new QITestResult("TD_6_2_15 :Verify control error packets", 13);
            QITestResult qiestResultobjMsg2 = new QITestResult("TD_6_2_15 :Verify control error packets", 14);
            QITestResult qiestResultobjMsg3 = new QITestResult("TD_6_2_15 :Verify control error packets", 15);
            QITestResult qiestResultobjMsg4 = new QITestResult("TD_6_2_15 :Verify control error packets", 16);
            QITestResult qiestResultobjMsg5 = new QITestResult("TD_6_2_15 :Verify control error packets", 17);
            QITestResult qiestResultobjMsg6 = new QITestResult("TD_6_2_15 :Verify control error packets", 18);
            QITestResult qiestResultobjMsg7 = new QITestResult("TD_6_2_15 :Verify control error packets", 19);
            QITestResult qiestResultobjMsg8 = new QITestResult("TD_6_2_15 :Verify control error packets", 20);
            QITestResult qiestResultobjMsg9 = new QITestResult("TD_6_2_15 :Verify control error packets", 21);
          



            // The first phase lookup only gates entry. A second lookup with different arguments
            // supplies the packets for the control-error checks.
            QIPhaseControl PowerPhaseTransfer = ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, TeldeVio.Phase_Type.Power_transfer_phase, 0, 10);
            // When this first lookup is null, none of the load, Vr or control-error work runs. The
            // only result added is the phase result, marked NotTested.
            if (PowerPhaseTransfer != null)
            {
                // The phase result is added to the report only if this check passes. Every failure
                // branch adds it itself, so it appears exactly once.
                if (m_ObjComm.objhelper.ValidatePowerTransferPhase(qiestResultobjPhase, PowerPhaseTransfer, 12, 5))
                {

                    // This branch sets no result on qiestResultobjPhase. The report shows whatever
                    // state the object holds after ValidatePowerTransferPhase, which received it
                    // as an argument.
                    testobj.AddTest(qiestResultobjPhase);
                    QIPhaseControl PowerPhase12V = m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, TeldeVio.Phase_Type.Power_transfer_phase, 0, 70);
                    // A null second lookup ends validation with no load, Vr or control-error
                    // results, and the matching else branch rewrites the phase result to Fail.
                    if (PowerPhase12V != null)
                    {
                        #region validate 192 ohms load



                        // The 192 Ω step is looked up without a previous load. Every later step
                        // also passes the load before it, so the steps are matched as a chain.
                        TeldeVio.AssersionMsg msg1 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 192, EloadMode.RESISTANCE);
                        // A missing 192 Ω message fails this step. It also leaves msg1 null, which
                        // skips the 192 Ω to 96 Ω control-error check further down.
                        if (msg1 != null)
                        {
                            // Current and voltage are averaged over 0.5 s starting 1 s after the
                            // load message. This lets the load switch settle before sampling.
                            double currentLoadationUponreception192 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current,msg1.dStartTime+1, 0.5);
                            // The voltage average only feeds the power figure in the pass text.
                            // Pass or fail rests on current alone, so a voltage reading cannot
                            // fail a load step.
                            double voltageLoadationUponreception192 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage,msg1.dStartTime+1, 0.5);

                            // The bounds are exclusive. Each window is roughly 12 V / R ± 0.06 A.
                            // Here 12 / 192 = 0.0625 A, giving 0.0025–0.1225 A.
                            if(0.0025 <currentLoadationUponreception192 && currentLoadationUponreception192 <0.1225)
                            {
                                // The time shown is dStartTime + 1, the start of the averaging
                                // window, not the time of the load message itself.
                                qiestResultobjLoad2.UpdateTestResult(TestResult.PASS);
                                // The reported power is the product of the two averages. For
                                // example, 0.0625 A × 12 V = 0.75 W.
                                qiestResultobjLoad2.UpdateTestDesc("TPR_MP1B Switched its load to 192ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception192 * voltageLoadationUponreception192) + "Measured time:" + ModuleHelper.FormatTime(msg1.dStartTime + 1));


                            }
                            else
                            {
                                // A reading exactly on a bound also lands here, because both
                                // comparisons above are strict.
                                qiestResultobjLoad2.UpdateTestResult(TestResult.FAIL);
                                // The "##.##" format drops the leading zero and rounds to two
                                // places. So 0.0625 A prints as ".06", and a value below 0.005
                                // prints as an empty string.
                                qiestResultobjLoad2.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :"+ currentLoadationUponreception192.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg1.dStartTime + 1)+", Expected [0.0025A ~ 0.1225A]");


                            }

                        }
                        else
                        {
                            // A missing message fails the step just like an out-of-range current,
                            // but the text gives a setup hint and no reading.
                            qiestResultobjLoad2.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad2.UpdateTestDesc("TPR_MP1B could not switched its load to 192ohms.verify setup and re-run.");

                        }

                        // The result is added on both the pass and fail paths, so each load result
                        // appears once and in load order.
                        testobj.AddTest(qiestResultobjLoad2);
                        #endregion


                        // The previous load of 192 Ω is passed so that the 96 Ω message found is
                        // the one that follows it.
                        TeldeVio.AssersionMsg msg2 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 96, EloadMode.RESISTANCE, 192);
                        // msg2 is looked up even when msg1 is null. Its own pass or fail does not
                        // depend on msg1; only the control-error check between them does.
                        if (msg2 != null)
                        {
                            // Same sampling as the 192 Ω step, but anchored to msg2, so the window
                            // follows the 96 Ω switch rather than the previous load.
                            double currentLoadationUponreception96 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg2.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception96 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg2.dStartTime + 1, 0.5);

                                // 12 / 96 = 0.125 A, so the window is 0.065–0.185 A.
                                if(0.065< currentLoadationUponreception96 && currentLoadationUponreception96 <0.185 )
                            {
                                qiestResultobjLoad3.UpdateTestResult(TestResult.PASS);
                                // The power figure multiplies two separate averages over the same
                                // window. For 0.125 A and 12 V it reads 1.5 W.
                                qiestResultobjLoad3.UpdateTestDesc("TPR_MP1B Switched its load to 96ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception96 * voltageLoadationUponreception96) + "Measured time:" + ModuleHelper.FormatTime(msg2.dStartTime + 1));


                            }
                            else
                            {
                                qiestResultobjLoad3.UpdateTestResult(TestResult.FAIL);
                                // The bounds written in this text are separate literals from those
                                // in the comparison above, so the two must be kept equal by hand.
                                qiestResultobjLoad3.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception96.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg2.dStartTime + 1) + ", Expected [0.065A ~ 0.185A]");

                            }
                        }
                        else
                        {
                           
                            qiestResultobjLoad3.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad3.UpdateTestDesc("TPR_MP1B could not switched its load to 96ohms.verify setup and re-run.");

                        }
                        testobj.AddTest(qiestResultobjLoad3);

                        
                        // Checks the control-error packets that fall between the 192 Ω and 96 Ω
                        // load messages, using their message indices as bounds. This result is
                        // added to the report only near the end.
                        if (msg1 != null && msg2 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg1,
                                ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                msg1.iMsgInd, msg2.iMsgInd),
                                12,0,5
                                );



                        // Each lookup names the load before it. Inserting, removing or reordering
                        // a step therefore also means changing the previous-load argument of the
                        // step after it and the matching entry in AddStatusMsgs.
                        TeldeVio.AssersionMsg msg3 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 82, EloadMode.RESISTANCE, 96);
                        if (msg3 != null)
                        {
                            double currentLoadationUponreception82 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg3.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception82 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg3.dStartTime + 1, 0.5);

                                // 12 / 82 ≈ 0.146 A, so the window is 0.086–0.206 A.
                                if(0.086< currentLoadationUponreception82 && currentLoadationUponreception82 <0.206)
                            {
                                qiestResultobjLoad4.UpdateTestResult(TestResult.PASS);
                                // At the nominal 12 / 82 ≈ 0.146 A and 12 V, the reported power is
                                // about 1.76 W.
                                qiestResultobjLoad4.UpdateTestDesc("TPR_MP1B Switched its load to 82ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception82 * voltageLoadationUponreception82) + "Measured time:" + ModuleHelper.FormatTime(msg3.dStartTime + 1));


                            }
                            else
                            {
                                
                                qiestResultobjLoad4.UpdateTestResult(TestResult.FAIL);
                                
                                qiestResultobjLoad4.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception82.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg3.dStartTime + 1) + ", Expected [0.086A ~ 0.206A]");

                            }
                        }
                        else
                        {
                           
                            // As with every step, a missing 82 Ω message fails only this load
                            // result. Later steps are still looked up and judged on their own.
                            qiestResultobjLoad4.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad4.UpdateTestDesc("TPR_MP1B could not switched its load to 82ohms.verify setup and re-run.");

                        }
                        testobj.AddTest(qiestResultobjLoad4);


                        // Runs the control-error check for the 96 Ω to 82 Ω interval into id 14.
                        // It uses the same fixed arguments as every pair check and runs only when
                        // both bounding messages were found.
                        if (msg2 != null && msg3 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg2,
                                               ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                               msg2.iMsgInd, msg3.iMsgInd),
                                               12,0,5
                                               );


                        // The chain continues from 82 Ω to 42 Ω, and the current window below
                        // moves with it.
                        TeldeVio.AssersionMsg msg4 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42, EloadMode.RESISTANCE, 82);
                        if (msg4 != null)
                        {
                            double currentLoadationUponreception42 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg4.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception42 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg4.dStartTime + 1, 0.5);

                                // 12 / 42 ≈ 0.286 A, so the window is 0.225–0.345 A.
                                if(0.225< currentLoadationUponreception42 && currentLoadationUponreception42 <0.345)
                            {
                                qiestResultobjLoad5.UpdateTestResult(TestResult.PASS);
                                qiestResultobjLoad5.UpdateTestDesc("TPR_MP1B Switched its load to 42ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception42 * voltageLoadationUponreception42) + "Measured time:" + ModuleHelper.FormatTime(msg4.dStartTime + 1));


                            }
                            else
                            {
                                
                                qiestResultobjLoad5.UpdateTestResult(TestResult.FAIL);
                                
                                qiestResultobjLoad5.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception42.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg4.dStartTime + 1) + ", Expected [0.225A ~ 0.345A]");

                            }
                        }
                        else
                        {
                           
                            qiestResultobjLoad5.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad5.UpdateTestDesc("TPR_MP1B could not switched its load to 42ohms.verify setup and re-run.");

                        }
                        testobj.AddTest(qiestResultobjLoad5);




                        // Control-error check for the 82 Ω to 42 Ω interval, written into id 15.
                        if (msg3 != null && msg4 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg3,
                                               ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                               msg3.iMsgInd, msg4.iMsgInd),
                                               12, 0, 5
                                               );


                        // 27 Ω must follow 42 Ω, or this lookup's previous-load condition is not
                        // met.
                        TeldeVio.AssersionMsg msg5 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 27, EloadMode.RESISTANCE, 42);
                        if (msg5 != null)
                        {
                            double currentLoadationUponreception27 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg5.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception27 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg5.dStartTime + 1, 0.5);

                                // 12 / 27 ≈ 0.444 A, so the window is 0.385–0.505 A.
                                if(0.385< currentLoadationUponreception27 && currentLoadationUponreception27 <0.505)
                          
                            {
                                qiestResultobjLoad6.UpdateTestResult(TestResult.PASS);
                                qiestResultobjLoad6.UpdateTestDesc("TPR_MP1B Switched its load to 27ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception27 * voltageLoadationUponreception27) + "Measured time:" + ModuleHelper.FormatTime(msg5.dStartTime + 1));


                            }
                            else
                            {
                                                                
                                qiestResultobjLoad6.UpdateTestResult(TestResult.FAIL);
                               
                                qiestResultobjLoad6.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception27.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg5.dStartTime + 1) + ", Expected [0.385A ~ 0.505A]");

                            }
                        }
                        else
                        {
                            
                            qiestResultobjLoad6.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad6.UpdateTestDesc("TPR_MP1B could not switched its load to 27ohms.verify setup and re-run.");

                        }
                        testobj.AddTest(qiestResultobjLoad6);


                        // Control-error check for the 42 Ω to 27 Ω interval, written into id 16.
                        if (msg4 != null && msg5 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg4,
                                               ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                               msg4.iMsgInd, msg5.iMsgInd),
                                               12, 0, 5
                                               );

                        // 20 Ω must follow 27 Ω in the captured messages.
                        TeldeVio.AssersionMsg msg6 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 20, EloadMode.RESISTANCE, 27);
                        if (msg6 != null)
                        {
                            double currentLoadationUponreception20 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg6.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception20 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg6.dStartTime + 1, 0.5);

                                // 12 / 20 = 0.6 A, so the window is 0.54–0.66 A.
                                if(0.54< currentLoadationUponreception20 && currentLoadationUponreception20 <0.66)
                            {
                                qiestResultobjLoad7.UpdateTestResult(TestResult.PASS);
                                // At the nominal 0.6 A and 12 V, the reported power is 7.2 W.
                                qiestResultobjLoad7.UpdateTestDesc("TPR_MP1B Switched its load to 20ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception20 * voltageLoadationUponreception20) + "Measured time:" + ModuleHelper.FormatTime(msg6.dStartTime + 1));


                            }
                            else
                            {
                                
                                qiestResultobjLoad7.UpdateTestResult(TestResult.FAIL);
                                
                                qiestResultobjLoad7.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception20.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg6.dStartTime + 1) + ", Expected [0.54A ~ 0.66A]");

                            }
                        }
                        else
                        {
                            qiestResultobjLoad7.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad7.UpdateTestDesc("TPR_MP1B could not switched its load to 20ohms.verify setup and re-run.");

                        }
                        testobj.AddTest(qiestResultobjLoad7);

                        // Control-error check for the 27 Ω to 20 Ω interval, written into id 17.
                        if (msg5 != null && msg6 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg5,
                                               ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                               msg5.iMsgInd, msg6.iMsgInd),
                                               12, 0, 5
                                               );


                        // 16 Ω must follow 20 Ω in the captured messages.
                        TeldeVio.AssersionMsg msg7 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 16, EloadMode.RESISTANCE, 20);
                        if (msg7 != null)
                        {
                            double currentLoadationUponreception16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg7.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception16 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg7.dStartTime + 1, 0.5);

                                // 12 / 16 = 0.75 A, so the window is 0.69–0.81 A.
                                if(0.69< currentLoadationUponreception16 && currentLoadationUponreception16 <0.81)
                          
                            {
                                qiestResultobjLoad8.UpdateTestResult(TestResult.PASS);
                                qiestResultobjLoad8.UpdateTestDesc("TPR_MP1B Switched its load to 16ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception16 * voltageLoadationUponreception16) + "Measured time:" + ModuleHelper.FormatTime(msg7.dStartTime + 1));


                            }
                            else
                            {
                                
                                qiestResultobjLoad8.UpdateTestResult(TestResult.FAIL);
                               
                                qiestResultobjLoad8.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception16.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg7.dStartTime + 1) + ", Expected [0.69A ~ 0.81A]");

                            }
                        }
                        else
                        {
                            qiestResultobjLoad8.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad8.UpdateTestDesc("TPR_MP1B could not switched its load to 16ohms.verify setup and re-run.");

                        }
                        testobj.AddTest(qiestResultobjLoad8);

                        // Control-error check for the 20 Ω to 16 Ω interval, written into id 18.
                        if (msg6 != null && msg7 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg6,
                                               ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                               msg6.iMsgInd, msg7.iMsgInd),
                                               12, 0, 5
                                               );


                        // 13 Ω must follow 16 Ω in the captured messages.
                        TeldeVio.AssersionMsg msg8 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 13, EloadMode.RESISTANCE, 16);
                        if (msg8 != null)
                        {
                            double currentLoadationUponreception13 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg8.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception13 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg8.dStartTime + 1, 0.5);

                                // 12 / 13 ≈ 0.923 A, so the window is 0.86–0.98 A.
                                if(0.86< currentLoadationUponreception13 && currentLoadationUponreception13 <0.98)
                           
                            {
                                qiestResultobjLoad9.UpdateTestResult(TestResult.PASS);
                                qiestResultobjLoad9.UpdateTestDesc("TPR_MP1B Switched its load to 13ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception13 * voltageLoadationUponreception13) + "Measured time:" + ModuleHelper.FormatTime(msg8.dStartTime + 1));


                            }
                            else
                            {
                                
                                qiestResultobjLoad9.UpdateTestResult(TestResult.FAIL);
                               
                                qiestResultobjLoad9.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception13.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg8.dStartTime + 1) + ", Expected [0.86A ~ 0.98A]");

                            }
                        }
                        else
                        {
                            qiestResultobjLoad9.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad9.UpdateTestDesc("TPR_MP1B could not switched its load to 13ohms.verify setup and re-run.");

                        }
                        testobj.AddTest(qiestResultobjLoad9);


                        // Control-error check for the 16 Ω to 13 Ω interval, written into id 19.
                        if (msg7 != null && msg8 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg7,
                                               ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                               msg7.iMsgInd, msg8.iMsgInd),
                                               12, 0, 5
                                               );





                        // 11 Ω must follow 13 Ω in the captured messages.
                        TeldeVio.AssersionMsg msg9 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 11, EloadMode.RESISTANCE, 13);
                        if (msg9 != null)
                        {
                            double currentLoadationUponreception11 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg9.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception11 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg9.dStartTime + 1, 0.5);

                                // 12 / 11 ≈ 1.091 A, so the window is 1.03–1.15 A.
                                if(1.03< currentLoadationUponreception11 && currentLoadationUponreception11 <1.15)
                            {
                                qiestResultobjLoad10.UpdateTestResult(TestResult.PASS);
                                qiestResultobjLoad10.UpdateTestDesc("TPR_MP1B Switched its load to 11ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception11 * voltageLoadationUponreception11) + "Measured time:" + ModuleHelper.FormatTime(msg9.dStartTime + 1));


                            }
                            else
                            {
                               
                                qiestResultobjLoad10.UpdateTestResult(TestResult.FAIL);
                                
                                qiestResultobjLoad10.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception11.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg9.dStartTime + 1) + ", Expected [1.03A ~ 1.15A]");

                            }
                        }
                        else
                        {
                            qiestResultobjLoad10.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad10.UpdateTestDesc("TPR_MP1B could not switched its load to 11ohms.verify setup and re-run.");

                        }

                        // Load 10 is added before the control-error check for 13 Ω to 11 Ω runs,
                        // the same order as every other step.
                        testobj.AddTest(qiestResultobjLoad10);
                        // Control-error check for the 13 Ω to 11 Ω interval, written into id 20.
                        if (msg8 != null && msg9 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg8,
                                          ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                          msg8.iMsgInd, msg9.iMsgInd),
                                          12, 0, 5
                                          );

                        // Declared outside the msg10 check so they exist for the voltage region
                        // below. Each call starts them as null and 0.
                        TeldeVio.QIMsg ctrlerrorMsgwith0value = null;
                        // Stays 0 unless a zero-valued control-error packet is found. The band
                        // comparison runs only after this is replaced, so the 0 is never judged.
                        double dVrafterCtrl0 = 0;
                        // The last step, 9.6 Ω, must follow 11 Ω. Its message also anchors the
                        // voltage check below.
                        TeldeVio.AssersionMsg msg10 = ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 9.6, EloadMode.RESISTANCE, 11);

                      


                        // A missing 9.6 Ω message fails load 11, skips the id 21 check, and also
                        // leaves the Vr result out of the report entirely.
                        if (msg10 != null)
                        {
                            double currentLoadationUponreception9point6 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx1_Rx2_Current, msg10.dStartTime + 1, 0.5);
                            double voltageLoadationUponreception9point6 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg10.dStartTime + 1, 0.5);

                                // 12 / 9.6 = 1.25 A. This window starts at that value and reaches
                                // 1.36 A, so it is not centred like the others.
                                if(1.25< currentLoadationUponreception9point6 && currentLoadationUponreception9point6 <1.36)
                            {
                                qiestResultobjLoad11.UpdateTestResult(TestResult.PASS);
                                // At the nominal 1.25 A and 12 V, the reported power is 15 W.
                                qiestResultobjLoad11.UpdateTestDesc("TPR_MP1B Switched its load to 9.6ohms. Measured power is :" + ModuleHelper.FormatPower(currentLoadationUponreception9point6 * voltageLoadationUponreception9point6) + "Measured time:" + ModuleHelper.FormatTime(msg10.dStartTime + 1));

                            }
                            else
                            {

                                qiestResultobjLoad11.UpdateTestResult(TestResult.FAIL);

                                qiestResultobjLoad11.UpdateTestDesc("Tester Could not draw expected current, Measured Current is :" + currentLoadationUponreception9point6.ToString("##.##") + "A, at: " + ModuleHelper.FormatTime(msg10.dStartTime + 1) + ", Expected [1.25A ~ 1.36A]");

                            }
                        }
                        else
                        {

                            qiestResultobjLoad11.UpdateTestResult(TestResult.FAIL);
                            qiestResultobjLoad11.UpdateTestDesc("TPR_MP1B could not switched its load to 9.6ohms.verify setup and re-run.");

                        }
                        // Load 11 is the last load result. The Vr result, when present, comes
                        // right after it.
                        testobj.AddTest(qiestResultobjLoad11);

                      
                        // Control-error check for the last interval, 11 Ω to 9.6 Ω, written into
                        // id 21.
                        if (msg9 != null && msg10 != null)
                            ObjComm.objhelper.ValidateControlErrormsg(qiestResultobjMsg9,
                                                 ObjComm.objhelper.GetControlErrorMsgsFromphase(PowerPhase12V,
                                                 msg9.iMsgInd, msg10.iMsgInd),
                                                 12, 0, 5
                                                 );


                        #region voltage check

                        // The Vr result is added to the report only when the 9.6 Ω message exists.
                        // Otherwise result 12 is absent altogether.
                        if (msg10 != null)
                        {
                                // Looks for a control-error packet with value 0 after the 9.6 Ω
                                // message, taken from all packets rather than only the power-phase
                                // ones.
                                ctrlerrorMsgwith0value = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, msg10.iMsgInd);

                                // The zero packet only decides whether the voltage is checked; the
                                // sample time comes from the 9.6 Ω message, not from that packet.
                                // For a message at 100.0 s, the average covers 105.0 s to 105.1 s.
                                if (ctrlerrorMsgwith0value !=null)
                                {
                                    // Voltage is sampled later and over a shorter window than the
                                    // load checks: 0.1 s starting 5 s after the load message.
                                    dVrafterCtrl0 = FWAppObj.FWHost.RTDataManager.GetAverageValue((uint)GraphID.Rx_OverallVoltage, msg10.dStartTime + 5, 0.1);

                                    // The pass band is 12 V ± 5%, that is 11.4 V to 12.6 V. The
                                    // bounds themselves pass.
                                    if( dVrafterCtrl0 < (12* 0.95) || dVrafterCtrl0 > (12* 1.05))
                                    {
                                        // For example, 11.3 V fails and 12.0 V passes. The
                                        // measured voltage is not included in this failure text.
                                        qiestResultobjVr.UpdateTestDesc("BSUT failed to regulate voltage");
                                        qiestResultobjVr.UpdateTestResult(TestResult.FAIL);

                                    }
                                    else
                                    {
                                        // A pass leaves no description here, unlike the failing
                                        // branches.
                                        qiestResultobjVr.UpdateTestResult(TestResult.PASS);

                                    }
                                }
                                else
                                {
                                    qiestResultobjVr.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's");
                                    // No zero-valued control-error packet gives NotTested rather
                                    // than Fail.
                                    qiestResultobjVr.UpdateTestResult(TestResult.NOT_TESTED);
                                }

                            testobj.AddTest(qiestResultobjVr);
                        }

                        #endregion

                        // The nine control-error results are added only on this path, after the
                        // load and Vr results, whatever their outcome.
                        testobj.AddTest(qiestResultobjMsg1);
                        testobj.AddTest(qiestResultobjMsg2);
                        testobj.AddTest(qiestResultobjMsg3);
                        testobj.AddTest(qiestResultobjMsg4);
                        testobj.AddTest(qiestResultobjMsg5);
                        testobj.AddTest(qiestResultobjMsg6);
                        testobj.AddTest(qiestResultobjMsg7);
                        testobj.AddTest(qiestResultobjMsg8);
                        testobj.AddTest(qiestResultobjMsg9);

                    }
                    else
                    {
                        // Reached when the phase check passed but the second phase lookup returned
                        // null. The phase result is overwritten to Fail.
                        qiestResultobjPhase.UpdateTestResult(TestResult.FAIL);
                        qiestResultobjPhase.UpdateTestDesc("BSUT could not enter into Power transfer phase, Verify the setup and re-run");
                        testobj.AddTest(qiestResultobjPhase);


                    }
                }
                else
                {
                    // Reached when ValidatePowerTransferPhase returns false. The result is set to
                    // NotTested, replacing whatever that call wrote into it.
                    qiestResultobjPhase.UpdateTestResult(TestResult.NOT_TESTED);
                    qiestResultobjPhase.UpdateTestDesc("Tester could not establish communication with BSUT with Vr= 12V ");
                    testobj.AddTest(qiestResultobjPhase);

                }
            }
            else
            {

                // Reached when the first phase lookup is null. Nothing past the phase result is
                // validated.
                qiestResultobjPhase.UpdateTestResult(TestResult.NOT_TESTED);
                qiestResultobjPhase.UpdateTestDesc("BSUT could not able to enter into Power Trasnfer Phase with atleast 10 CE packets, Verify the setup and rerun.");
                testobj.AddTest(qiestResultobjPhase);

            }
            return flag;
        }


        /// <summary>
        /// Builds the status messages that waitforvalidMsgs watches for. Their ids and loads follow
        /// the same 192 → 9.6 Ω order as the load results 2–11, so the sequences must be changed
        /// together.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            // Entries are listed in the order they are added: the power-transfer entry first, then
            // the loads from 192 Ω down to 9.6 Ω.
            List<StatusMessageElement> lststmsg = new List<StatusMessageElement>();
            // Only the power-transfer entry passes false for the second argument and has a
            // not-received prompt. The load entries pass true and have none.
            StatusMessageElement stmsg0 = new StatusMessageElement(MsgType.Power_transfer_phase, false, 1);
            stmsg0.strReceivedExpData = "Tester established Communication with BSUT.";
            stmsg0.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            lststmsg.Add(stmsg0);




            // Each load entry uses the ControlError type with a resistance in EloadinOhms. The
            // power-transfer entry is the only one without a resistance.
            StatusMessageElement stmsg2 = new StatusMessageElement(MsgType.ControlError, true, 2);
            // Resistances are in ohms and match the values GetloadMessage looks up in
            // ValidateSubtestEPP2, here 192 as in the msg1 lookup.
            stmsg2.EloadinOhms = 192;
            stmsg2.strReceivedExpData = "Tester draws Load of 192 ohms.";
            lststmsg.Add(stmsg2);




            StatusMessageElement stmsg3 = new StatusMessageElement(MsgType.ControlError, true, 3);
            // 96 matches the msg2 lookup and the previous-load argument of the msg3 lookup.
            stmsg3.EloadinOhms = 96;
            stmsg3.strReceivedExpData = "Tester draws Load of 96 ohms.";
            lststmsg.Add(stmsg3);






            StatusMessageElement stmsg4 = new StatusMessageElement(MsgType.ControlError, true, 4);
            // 82 matches the msg3 lookup and the previous-load argument of the msg4 lookup.
            stmsg4.EloadinOhms = 82;
            stmsg4.strReceivedExpData = "Tester draws Load of 82 ohms.";
            lststmsg.Add(stmsg4);


            StatusMessageElement stmsg5 = new StatusMessageElement(MsgType.ControlError, true, 5);
            // 42 matches the msg4 lookup and the previous-load argument of the msg5 lookup.
            stmsg5.EloadinOhms = 42;
            stmsg5.strReceivedExpData = "Tester draws Load of 42 ohms.";
            lststmsg.Add(stmsg5);




            StatusMessageElement stmsg6 = new StatusMessageElement(MsgType.ControlError, true, 6);
            // 27 matches the msg5 lookup and the previous-load argument of the msg6 lookup.
            stmsg6.EloadinOhms = 27;
            stmsg6.strReceivedExpData = "Tester draws Load of 27 ohms.";
            lststmsg.Add(stmsg6);



            StatusMessageElement stmsg7 = new StatusMessageElement(MsgType.ControlError, true, 7);
            // 20 matches the msg6 lookup and the previous-load argument of the msg7 lookup.
            stmsg7.EloadinOhms = 20;
            stmsg7.strReceivedExpData = "Tester draws Load of 20 ohms.";
            lststmsg.Add(stmsg7);



            StatusMessageElement stmsg8 = new StatusMessageElement(MsgType.ControlError, true, 8);
            // 16 matches the msg7 lookup and the previous-load argument of the msg8 lookup.
            stmsg8.EloadinOhms = 16;
            stmsg8.strReceivedExpData = "Tester draws Load of 16 ohms.";
            lststmsg.Add(stmsg8);



            StatusMessageElement stmsg9 = new StatusMessageElement(MsgType.ControlError, true, 9);
            // 13 matches the msg8 lookup and the previous-load argument of the msg9 lookup.
            stmsg9.EloadinOhms = 13;
            stmsg9.strReceivedExpData = "Tester draws Load of 13 ohms.";
            lststmsg.Add(stmsg9);






            StatusMessageElement stmsg10 = new StatusMessageElement(MsgType.ControlError, true, 10);
            // 11 matches the msg9 lookup and the previous-load argument of the msg10 lookup.
            stmsg10.EloadinOhms = 11;
            stmsg10.strReceivedExpData = "Tester draws Load of 11 ohms.";
            lststmsg.Add(stmsg10);

            StatusMessageElement stmsg11 = new StatusMessageElement(MsgType.ControlError, true, 11);
            // The fractional 9.6 matches the value passed to the msg10 lookup, so both must change
            // together.
            stmsg11.EloadinOhms = 9.6;
            stmsg11.strReceivedExpData = "Tester draws Load of 9.6 ohms, Monitor power signal for 120S.";
            // Only this entry asks for 120 s of monitoring, and nothing in this class times those
            // 120 s itself.
            lststmsg.Add(stmsg11);

            // The status messages are passed in sequence order, along with the value 4.
            StatusMessage objstatusmsg = new StatusMessage(lststmsg, 4);
            return objstatusmsg;
        }
    }
}
