/*
 * Two compliance test cases share one pattern: ExecuteTestcase drives the tester through ObjComm
 * and stores what it captures, and ValidateTest later turns those captures into sub-results on
 * testCase.TestResultObject. The first case repeats a BSUT power-transfer run up to four times.
 * Each monitored, non-skipped run adds a message capture to qIvalidationhelpers, and each of those
 * captures is later checked against 8.5 V. The second case runs only for MatPad5W profiles. It
 * arms the scope, records a waveform file path in outloaction, and later reads that file to judge
 * modulation depth and frequency spread. ValidateTest depends on state left by an earlier
 * ExecuteTestcase call on the same instance.
 */
using TeldeVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using AppFrameWork;
using System.Threading;
using static TeldeVio.QIHelper;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// Runs up to four runs of the same sequence in ExecuteTestcase. After a run, the skip flag or
    /// a failed monitor stops any further runs. ValidateTest then checks the captures only in
    /// automatic mode; in manual mode the operator's Yes/No answers are the results.
    /// </summary>
    public class TD_5_2_1_Test_1 : iTestCase
    {
        /// <summary>
        /// Comm object obtained from QI_TesterCommCfg.GetTesterCommCfgObject in the constructor;
        /// every tester, service and message call in this class goes through it.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        private TestCaseDetails testObj = null;
        /// <summary>
        /// One entry per completed run, in run order. ValidateTest reads indices 0 to 3, so entries
        /// are position-sensitive. Nothing shown here clears the list, so a second ExecuteTestcase
        /// on the same instance appends after the earlier entries.
        /// </summary>
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_2_1_Test_1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Nested ifs chain the runs: a run proceeds only if the previous one was monitored and not
        /// skipped. The local result is never changed, so the method returns false. Outcomes live
        /// in TestResultObject and qIvalidationhelpers.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            // The service starts before the selection check, and Stop_Service at the end runs on
            // every path. An unselected test therefore still opens and closes the service.
            ObjComm.Start_Service(testObj.TestId.ToString());
            if (testCase.TestResultObject.m_IsSelected)
            {
                // This same prompt is shown in manual mode after each of the four runs.
                string msg = "Monitor Picoscope application and verify BSUT entered into Power Transfer Phase ot not," + Environment.NewLine + "Update PASS if enters. else FAIL" + Environment.NewLine;
                string conclusion = "Pass if enteres into Power Transfer Phase as FAIL ";

                //step1.
                ObjComm.StartTestCase(3, 1, CoilType.Reference_Coil_LB, false, true, true);/*BSTP*/
                
                // Each run switches TPR_1A off, waits 500, then powers the reference coil with
                // monitoring requested. This sequence is identical in all four runs, apart from
                // extra WaitFor arguments in the fourth.
                ObjComm.Pol_UserInteractions(TestAction.TurnOff, CoilType.TPR_1A);
                ObjComm.WaitFor(500);
                // When this returns false, no later branch runs, so no capture is stored for this
                // run. ValidateTest will then find fewer than four entries.
                bool isMonitored = ObjComm.Pol_UserInteractions(TestAction.TurnOn, CoilType.Reference_Coil_LB, true);
                if (isMonitored)
                {
                    //Pico Scope Monitoring
                    if (ModuleHelper.IsManualMode)
                    {
                        // Manual mode records one PASS/FAIL sub-result per run from the operator's
                        // answer; automatic mode instead waits for valid messages with the status
                        // list from AddStatusMsgs.
                        DialogResult dr = FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                        QITestResult obj = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                        obj.UpdateTestResult(dr == DialogResult.Yes ? TestResult.PASS : TestResult.FAIL);
                        obj.UpdateTestDesc(dr == DialogResult.Yes ? "BSUT entered into Power Transfer phase." : "BSUT did not enter into Power Transfer phase.");
                        testCase.TestResultObject.AddTest(obj);
                    }
                    else
                        //validation...
                        ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                    // Checked after every run; a skip marks the whole test SKIPPED with the run
                    // number and ends the chain. ValidateTest later maps SKIPPED to Skip_Sanity.
                    if (ModuleHelper.IsSkip_testCase)
                    {
                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped at 1st run");
                    }
                    else
                    {
                        //2-3.
                        StatusWindow.Status = "Repeat Test Case 3 more times!";
                        // Pauses the status window, giving time to reposition before the next run
                        // begins.
                        StatusWindow.RunTimertoPausestatus(10000);
                        // Stores run 1's messages as entry 0 before StartTestCase begins run 2 and
                        // the messages are updated again.
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.Reference_Coil_LB));
                        ObjComm.StartTestCase(3, 1, CoilType.Reference_Coil_LB, false, true, true);/*BSTP*/
                        
                        ObjComm.Pol_UserInteractions(TestAction.TurnOff, CoilType.TPR_1A);
                        ObjComm.WaitFor(500);
                        isMonitored = ObjComm.Pol_UserInteractions(TestAction.TurnOn, CoilType.Reference_Coil_LB, true);
                        if (isMonitored)
                        {
                            //Pico Scope Monitoring
                            if (ModuleHelper.IsManualMode)
                            {
                                DialogResult dr = FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                                QITestResult obj = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                                obj.UpdateTestResult(dr == DialogResult.Yes ? TestResult.PASS : TestResult.FAIL);
                                obj.UpdateTestDesc(dr == DialogResult.Yes ? "BSUT entered into Power Transfer phase." : "BSUT did not enter into Power Transfer phase.");
                                testCase.TestResultObject.AddTest(obj);
                            }
                            else
                                //validation...
                                ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                            if (ModuleHelper.IsSkip_testCase)
                            {
                                testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                                testCase.TestResultObject.UpdateTestDesc("Testcase is skipped at 2nd run");
                            }
                            else
                            {
                                //2-2.
                                StatusWindow.Status = "Repeat Test Case 2 more times!";
                                StatusWindow.RunTimertoPausestatus(10000);
                                // Stores run 2's messages as entry 1, again before the next
                                // StartTestCase.
                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.Reference_Coil_LB));
                                ObjComm.StartTestCase(3, 1, CoilType.Reference_Coil_LB, false, true, true);/*BSTP*/
                                
                                ObjComm.Pol_UserInteractions(TestAction.TurnOff, CoilType.TPR_1A);
                                ObjComm.WaitFor(500);
                                isMonitored = ObjComm.Pol_UserInteractions(TestAction.TurnOn, CoilType.Reference_Coil_LB, true);
                                if (isMonitored)
                                {
                                    //Pico Scope Monitoring
                                    if (ModuleHelper.IsManualMode)
                                    {
                                        DialogResult dr = FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                                        QITestResult obj = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                                        obj.UpdateTestResult(dr == DialogResult.Yes ? TestResult.PASS : TestResult.FAIL);
                                        obj.UpdateTestDesc(dr == DialogResult.Yes ? "BSUT entered into Power Transfer phase." : "BSUT did not enter into Power Transfer phase.");
                                        testCase.TestResultObject.AddTest(obj);
                                    }
                                    else
                                        //validation...
                                        ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                    if (ModuleHelper.IsSkip_testCase)
                                    {
                                        testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                                        testCase.TestResultObject.UpdateTestDesc("Testcase is skipped at 3rd run");
                                    }
                                    else
                                    {
                                        //2-1.
                                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.Reference_Coil_LB));
                                        // Run 3's messages were stored as entry 2 just above,
                                        // before the status update. Here the order differs from
                                        // runs 1 and 2, but the capture still precedes the next
                                        // StartTestCase.
                                        StatusWindow.Status = "Repeat Test Case 1 more time!";
                                        StatusWindow.RunTimertoPausestatus(10000);
                                        ObjComm.StartTestCase(3, 1, CoilType.Reference_Coil_LB, false, true, true);/*BSTP*/
                                        
                                        ObjComm.Pol_UserInteractions(TestAction.TurnOff, CoilType.TPR_1A);
                                        ObjComm.WaitFor(500, null, true);
                                        isMonitored = ObjComm.Pol_UserInteractions(TestAction.TurnOn, CoilType.Reference_Coil_LB, true);
                                        if (isMonitored)
                                        {
                                            //Pico Scope Monitoring
                                            if (ModuleHelper.IsManualMode)
                                            {
                                                DialogResult dr = FWAppObj.FWHost.ShowMessage(msg, testObj.TestCaseEnum.ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk);
                                                QITestResult obj = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1);
                                                obj.UpdateTestResult(dr == DialogResult.Yes ? TestResult.PASS : TestResult.FAIL);
                                                obj.UpdateTestDesc(dr == DialogResult.Yes ? "BSUT entered into Power Transfer phase." : "BSUT did not enter into Power Transfer phase.");
                                                testCase.TestResultObject.AddTest(obj);
                                            }
                                            else

                                                //validation...
                                                ObjComm.waitforvalidMsgs(30, ObjComm.QITimingParameters._3_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgs());

                                            // If the fourth run is not skipped, its capture
                                            // becomes entry 3. That completes the four entries
                                            // that ValidateTest(QITestResult) requires.
                                            if (ModuleHelper.IsSkip_testCase)
                                            {
                                                testCase.TestResultObject.UpdateTestResult(TestResult.SKIPPED);
                                                testCase.TestResultObject.UpdateTestDesc("Testcase is skipped at 4th run");
                                            }
                                            else
                                            {
                                                //2-0.
                                                qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_1, CoilType.Reference_Coil_LB));

                                            }

                                        }
                                    }

                                }
                            }

                        }
                    }

                }

            }
            // Reached on every path, whether the test was selected, skipped, or stopped by a
            // failed monitor.
            ObjComm.Stop_Service(testObj.TestId);
            return result;
        }
        /// <summary>
        /// Does nothing in manual mode, where results came from the dialogs in ExecuteTestcase.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            if (!ModuleHelper.IsManualMode)
            {
                // A test skipped during execution is relabelled Skip_Sanity rather than validated.
                if (testCase.TestResultObject.TestResult == TestResult.SKIPPED)
                    testCase.TestResultObject.TestResult = TestResult.Skip_Sanity;
                else
                {
                    result = ValidateTest(testCase.TestResultObject);
                    // Re-applies the current overall result through UpdateTestResult after the
                    // sub-tests have been added.
                    testCase.TestResultObject.UpdateTestResult(testCase.TestResultObject.TestResult);
                }
            }
            return result;
        }
        /// <summary>
        /// Builds one sub-result per run from the stored captures. Example: if run 3's monitor
        /// failed, only entries 0 and 1 exist, Count is 2, and the else branch reports
        /// Cannot_Determine.
        /// </summary>
        public bool ValidateTest(QITestResult qITest)
        {
            bool result = false;
            try
            {
                // Needs at least four captures; only the first four are used, even if more exist.
                if (qIvalidationhelpers.Count > 3)
                {
                    
                    QITestResult qITest1 = new QITestResult("TD_5.2.1(1): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 1 );
                    // Each capture's phase-control data is checked against 8.5, the voltage named
                    // in the sub-test title, together with the further arguments passed here.
                    m_ObjComm.objhelper.ValidateBSUT_PTC(qITest1, qIvalidationhelpers[(0)].QIPhaseControl, 8.5, 2, false);
                    qITest.AddTest(qITest1);
                    QITestResult qITest2 = new QITestResult("TD_5.2.1(2): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 2);
                    m_ObjComm.objhelper.ValidateBSUT_PTC(qITest2, qIvalidationhelpers[(1)].QIPhaseControl, 8.5, 2, false);
                    qITest.AddTest(qITest2);
                    QITestResult qITest3 = new QITestResult("TD_5.2.1(3): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 3);
                    m_ObjComm.objhelper.ValidateBSUT_PTC(qITest3, qIvalidationhelpers[(2)].QIPhaseControl, 8.5, 2, false);
                    qITest.AddTest(qITest3);
                    QITestResult qITest4 = new QITestResult("TD_5.2.1(4): Establish_Communication_with_BSUT_and_Regulate_Vr(8.5V)", 4);
                    m_ObjComm.objhelper.ValidateBSUT_PTC(qITest4, qIvalidationhelpers[(3)].QIPhaseControl, 8.5, 2, false);
                    qITest.AddTest(qITest4);

                }
                else
                {
                    // Reported when fewer than four runs were captured, for example after a failed
                    // monitor.
                    qITest.UpdateTestResult(TestResult.Cannot_Determine);
                    qITest.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DMT_Exceptions, testCase.TestId + " -> ValidateTest()" + ex); }
            // Exceptions are only logged, so sub-tests added before a failure stay attached, and
            // the method returns false.
            return result;
        }

        /// <summary>
        /// Builds a fresh status description for each waitforvalidMsgs call, with texts shown while
        /// a GeneralRequest message is awaited or after it arrives.
        /// </summary>
        public StatusMessage AddStatusMsgs()
        {
            //Add the data need to be shown in the status window 
            List<StatusMessageElement> MsgsList = new List<StatusMessageElement>();
            StatusMessageElement SM_obj = new StatusMessageElement(MsgType.GeneralRequest, false, 1, MsgDecodedEnum.Null);
            SM_obj.strReceivedExpData = "Tester establishes Communication with BSUT, keep coil atleast 30 Secs";
            SM_obj.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil";
            MsgsList.Add(SM_obj);
            return new StatusMessage(MsgsList, 4);
        }
    }
    /// <summary>
    /// Gated on the DUT profile: non-MatPad5W profiles are marked PASS as not applicable.
    /// ValidateTest relies on that PASS to skip analysis.
    /// </summary>
    public class TD_5_2_2_Test_MP_TX_COM_MOD_TC1 : iTestCase
    {
        private QI_TesterCommCfg m_ObjComm = null;
        /// <summary>
        /// Waveform path produced by ExecuteTestcase, either from SaveSignal or from the
        /// manual-copy fallback, and read by ValidateTest. Until ExecuteTestcase sets it,
        /// ValidateTest finds no file and reports Cannot_Determine.
        /// </summary>
        string outloaction = "";
        private TestCaseDetails testObj = null;
        private List<QIvalidationhelper> _qivalidation = null;
        public TestCaseDetails testCase { get { return testObj; } set { testObj = value; } }
        public QI_TesterCommCfg ObjComm { get { return m_ObjComm; } set { m_ObjComm = value; } }
        public List<QIvalidationhelper> qIvalidationhelpers { get { return _qivalidation; } set { _qivalidation = value; } }
        public TD_5_2_2_Test_MP_TX_COM_MOD_TC1()
        {
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject();
            _qivalidation = new List<QIvalidationhelper>();
        }
        /// <summary>
        /// Always returns false; results are set either here for non-MatPad5W profiles or later by
        /// ValidateTest. If the test is unselected or no scope is connected, nothing runs and the
        /// result is left untouched.
        /// </summary>
        public bool ExecuteTestcase()
        {
            bool result = false;
            if (QIHelper._dutProfile == DutProfile.MatPad5W)
            {
                if (testCase.TestResultObject.m_IsSelected)
                {
                    if (ScopeControl.ScopeConnectionStatus)
                    {
                        // Coil choice from potential power. Example: an integer value of 5 or 6
                        // keeps Reference_Coil_HB; 7 or higher selects Reference_Coil_MP_1.
                        CoilType cointype = CoilType.Reference_Coil_HB;
                        if ((int)ModuleHelper.potentialPower > 6)
                            cointype = CoilType.Reference_Coil_MP_1;

                        // The coil is selected before the service starts and before StartTestCase
                        // uses the same cointype.
                        ObjComm.objTester.CoilSelection(cointype, true);
                        ObjComm.Start_Service(testObj.TestId);
                        // Arms a single scope acquisition before the tester starts, so the capture
                        // can catch the start of the exchange.
                        ObjComm.ScopeObj.RunSingle();
                        ObjComm.ScopeObj.Wait();

                        // Sets the packet trigger for DigitalPing for this capture; it is switched
                        // to ASKIDTrigger once the waveform has been handled.
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.DigitalPing, false, GeneralRequest.ExitPowerTransfer, SpecificRequest._Null);

                        ObjComm.StartTestCase(4, 1, cointype, true, true, true); /*BAC*/
                        
                        ObjComm.Pol_UserInteractions(TestAction.TurnOff, CoilType.TPR_1A);
                        ObjComm.Pol_UserInteractions(TestAction.TurnOn, cointype, true, false);
                        // Waits for the DigitalPing status described by AddStatusMsgsTC2a, then
                        // stores the messages in qIvalidationhelpers. ValidateTest in this class
                        // does not read that list.
                        ObjComm.waitforvalidMsgs(10, ObjComm.QITimingParameters._5_MinutesDelay, ObjComm.iFWmsupdateCount, AddStatusMsgsTC2a());
                        qIvalidationhelpers.Add(new QIvalidationhelper(ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.NONE, cointype));
                        // The operator confirms the capture, and may reseat the coil first, before
                        // the waveform is saved.
                        FWAppObj.FWHost.ShowMessage("Verify scope acquired signal or not, if not yet acquired, remove and place the coil again." +
                            "\n once captured click OK");
                        // On a failed automatic save, the operator copies the file by hand. The
                        // path then assumes the file name TestId plus ".wfm" in
                        // ModuleHelper.DirSignalPath.
                        if (!ObjComm.ScopeObj.SaveSignal("1", testCase.TestId, out outloaction))
                        {
                            FWAppObj.FWHost.ShowMessage("Unable to Copy scope waveform automatically,"+
                            "\n please copy scope waveform file manually from scope Location \"C:\\brivatra\\grlqiC3\" " +
                            "to PC location \"" + FWAppObj.FWHost.AppDataFolder + "SignalFiles\" once copied click Ok");
                            outloaction = ModuleHelper.DirSignalPath + testCase.TestId + ".wfm";
                        }
                        ObjComm.ScopeObj.Wait();

                        // Switches the packet trigger to ASKIDTrigger before the service is
                        // stopped.
                        ObjComm.objTester.PicoScopepacketTrigger(false, MsgType.ASKIDTrigger, false, GeneralRequest.ExitPowerTransfer, SpecificRequest._Null);


                        ObjComm.Stop_Service(testObj.TestId);
                    }
                }
            }
            else
            {
                // Setting PASS here also makes ValidateTest skip all waveform analysis for this
                // profile.
                testObj.TestResultObject.UpdateTestResult(TestResult.PASS);
                testObj.TestResultObject.UpdateTestDesc("Test case is not Applicable to Base Power Profile BSUT's.");
            }
            return result;
        }
        /// <summary>
        /// Analyses the saved waveform into three sub-results unless the test is already PASS. It
        /// does not check manual mode.
        /// </summary>
        public bool ValidateTest()
        {
            bool result = false;
            try
            {
                if (testObj.TestResultObject.TestResult != TestResult.PASS)
                {
                    QITestResult qITest1 = new QITestResult("TD_5.2.2(1): Difference of the average cycle lengths", 1);
                    QITestResult qITest2 = new QITestResult("TD_5.2.2(2): standard deviation of f_op", 2);
                    QITestResult qITest3 = new QITestResult("TD_5.2.2(1): standard deviation of f_mod", 3);

                    if (File.Exists(outloaction))
                    {
                        QISignalLane tempSignalLane = new QISignalLane();

                        // Loads the waveform from outloaction, passing 45 to ReadSignal, into the
                        // lane's m_Signal.
                        tempSignalLane.ReadSignal(outloaction, 45);
                        // Edge crossings are computed over the whole buffer, from index 0 to its
                        // length, using the signal's own high and low values as thresholds.
                        tempSignalLane.UpdateEdgeCrossings(tempSignalLane.m_Signal.HighValue, tempSignalLane.m_Signal.LowValue, 0, tempSignalLane.m_Signal.DataChunkBuffer.Length);
                        double Modulationdeth = 0;
                        double freqOptstdev = 0;
                        double freqModstdev = 0;
                        // Produces the modulation depth and the standard deviations of f_op and
                        // f_mod in one call, passing -15 as its first argument.
                        tempSignalLane.GetFrequencyModulationDepth(-15, out Modulationdeth, out freqOptstdev, out freqModstdev);
                        // The value is negated before the limit check. Example: a returned 40
                        // becomes -40, inside [-63.25, -30.25], so PASS; a returned 20 becomes
                        // -20, above -30.25, so FAIL.
                        Modulationdeth = -Modulationdeth;
                        if (Modulationdeth >= -63.25 && Modulationdeth <= -30.25)
                            qITest1.UpdateTestResult(TestResult.PASS);
                        else
                            qITest1.UpdateTestResult(TestResult.FAIL);
                        qITest1.UpdateTestDesc("Difference of the average cycle lengths is :" + Modulationdeth.ToString("#0.0#") + "ns, Limit: [-63.25 ns ≤ 𝑇1 − 𝑇2 ≤ -30.25 ns]");
                        // Both standard deviations pass at 8 or less, with the limit inclusive,
                        // and are reported in ns.
                        if (freqOptstdev <= 8)
                            qITest2.UpdateTestResult(TestResult.PASS);
                        else
                            qITest2.UpdateTestResult(TestResult.FAIL);
                        qITest2.UpdateTestDesc("standard deviation of f_op is :" + freqOptstdev.ToString("#0.0#") + "ns Limit :[<=8ns]");
                        if (freqModstdev <= 8)
                            qITest3.UpdateTestResult(TestResult.PASS);
                        else
                            qITest3.UpdateTestResult(TestResult.FAIL);
                        qITest3.UpdateTestDesc("standard deviation of f_mod is :" + freqModstdev.ToString("#0.0#") + "ns Limit :[<=8ns]");
                    }
                    else if (testCase.TestResultObject.TestResult != TestResult.PASS)
                    {
                        // Reached only when the file is missing, since the repeated result check
                        // matches the outer one. All three sub-tests become Cannot_Determine, and
                        // the explanation is placed on the third.
                        qITest1.UpdateTestResult(TestResult.Cannot_Determine);
                        qITest2.UpdateTestResult(TestResult.Cannot_Determine);
                        qITest3.UpdateTestResult(TestResult.Cannot_Determine);
                        qITest3.UpdateTestDesc("Unable to find Scope captures, please verify setup and check once.");
                    }
                    // The three sub-tests are attached whether they were evaluated or marked
                    // Cannot_Determine. An exception before this point leaves none attached.
                    testObj.TestResultObject.AddTest(qITest1);
                    testObj.TestResultObject.AddTest(qITest2);
                    testObj.TestResultObject.AddTest(qITest3);
                }
            }
            catch (Exception ex) { FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.DMT_Exceptions, testObj.TestId + " -> ValidateTest()" + ex); }
            // Exceptions are logged and swallowed; the method returns false either way.
            return result;
        }
        
        /// <summary>
        /// One expected DigitalPing element, with texts shown while the tester has or has not yet
        /// sent the configuration message.
        /// </summary>
        public StatusMessage AddStatusMsgsTC2a()
        {
            //Add the data need to be shown in the status window 
            List<StatusMessageElement> MsgsList = new List<StatusMessageElement>();
            StatusMessageElement SM_obj = new StatusMessageElement(MsgType.DigitalPing, false, 1, MsgDecodedEnum.Null);
            SM_obj.strReceivedExpData = "Tester Sent Configuration Message";
            SM_obj.strNotreceivedExpData = "Tester yet to Send Configuration Message, please adjust the coil !";
            MsgsList.Add(SM_obj);
            return new StatusMessage(MsgsList, 1);
        }
    }
   
}
