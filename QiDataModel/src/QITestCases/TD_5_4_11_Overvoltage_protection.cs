/*
 * Runs an overvoltage-protection compliance test on an extended power profile base station through
 * the tester communication object, then grades what was captured into child results.
 * ExecuteTestcase drives up to two selected runs. Each run starts the tester sequence, prompts the
 * coil swap, waits for the status messages built by AddStatusMsgs_1 or AddStatusMsgs_2, and stores
 * the captured messages in a validation helper tagged with its subtest enum. ValidateTest must run
 * after ExecuteTestcase, because it reads that shared helper list and routes each entry to
 * ValidateSubtestEPP2 or ValidateSubtestEPP3. Those validators find the power transfer phase, the
 * load-change messages and the rectified voltage averages, and append up to seven child results.
 * Outcomes are carried on TestResultObject, and the bool returns stay false.
 */
using System;
using System.Collections.Generic;
using AppFrameWork;
using PelvoTec;
using TelroTra;
using System.Diagnostics;
using TeldeVio;

#pragma warning disable IDE1006

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// testCase must be assigned before ExecuteTestcase or ValidateTest runs, since both
    /// dereference it with no null check.
    /// </summary>
    public class TD_5_4_11_Overvoltage_protection : iTestCase
    {
        #region Properities
        /// <summary>
        /// Filled by the constructor and exposed through ObjComm; the validators reach its
        /// objhelper through this field directly.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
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
        /// Backing field for testCase; the not-applicable branch of ExecuteTestcase writes through
        /// this field rather than the property.
        /// </summary>
        TestCaseDetails testObj = null;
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
        /// Shared hand-off between ExecuteTestcase, which appends one entry per run, and
        /// ValidateTest, which reads them. This file only ever adds to it, so a second
        /// ExecuteTestcase on the same instance keeps the earlier captures and ValidateTest grades
        /// them all.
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
        #endregion

        public TD_5_4_11_Overvoltage_protection()
        {
            // Takes the comm configuration through GetTesterCommCfgObject with false, and starts
            // with an empty capture list so ValidateTest can tell that nothing was recorded.
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            this._qivalidation = new List<QIvalidationhelper>();
        }

        public bool ExecuteTestcase()
        {
            bool iRes = false;
            // Only the extended power profile is exercised; any other profile is marked NA below
            // and nothing is captured.
            if (QIHelper._dutProfile == DutProfile.EXTENDED_POWER_PROFILE)
            {
                // An empty TestList skips the start and stop service calls and leaves the capture
                // list empty, so ValidateTest later reports eTbd.
                if (testCase.TestResultObject.TestList.Count > 0)
                {
                    // Start the testcase by sending the start conditions
                    this.ObjComm.Start_Service(testCase.TestId);
                    // The first entry selects the run that feeds ValidateSubtestEPP2, and the
                    // second entry selects the one that feeds ValidateSubtestEPP3.
                    if (testCase.TestResultObject.TestList[0].m_IsSelected)
                    {
                        double epptx = Qi_Helper.PotentialPowerValue;
                        // The first run passes subtest number 1 with the flag true; the second run
                        // passes 2 with false.
                        this.ObjComm.StartTestCase(41, 1, CoilType.eMP_1, true);

                        // The place prompt comes before the remove prompt.
                        this.ObjComm.Pol_UserInteractions(TestAction.ePlace, CoilType.eTPT, true);
                        this.ObjComm.Pol_UserInteractions(TestAction.eRemove, CoilType.eMP_1, true);

                        // Blocks until the expected status sequence is seen or the five-minute
                        // delay runs out, then the messages gathered so far are taken just below.
                        this.ObjComm.waitforvalidMsgs(10, this.ObjComm.QITimingParameters._5_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs_1());
                        // The enum tag, not the position in the list, decides which validator
                        // ValidateTest calls for these messages.
                        this.qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_ptx_pow_ovp_epp2, CoilType.eMP_1));
                    }
                    // Process Test #2

                    if (testCase.TestResultObject.TestList[1].m_IsSelected)
                    {
                        // Second run; its expected status sequence comes from AddStatusMsgs_2.
                        this.ObjComm.StartTestCase(41, 2, CoilType.eMP_1, false);

                        this.ObjComm.Pol_UserInteractions(TestAction.ePlace, CoilType.eTPT, true);
                        this.ObjComm.Pol_UserInteractions(TestAction.eRemove, CoilType.eMP_1, true);

                        this.ObjComm.waitforvalidMsgs(10, this.ObjComm.QITimingParameters._5_MinutesDelay, this.ObjComm.iFWmsupdateCount, AddStatusMsgs_2());
                        // Tagged epp3, so ValidateTest hands it to ValidateSubtestEPP3.
                        this.qIvalidationhelpers.Add(new QIvalidationhelper(this.ObjComm.Getupdatedmsgs(), ComplianceSubtestEnum.Test_ptx_pow_ovp_epp3, CoilType.eMP_1));
                    }

                    // Sent once after both runs, even when neither entry was selected.
                    this.ObjComm.Stop_Service(testCase.TestId);
                }
            }
            else
            {
                // The not-applicable path records NA with its reason and captures nothing.
                testObj.TestResultObject.UpdateTestResult(TestResult.NA);
                this.testObj.TestResultObject.UpdateTestDesc("Test Case is not applicable to Base Power Profile BSUT.");
            }
            // Stays false in every path; the real outcome is on TestResultObject.
            return iRes;
        }

        public bool ValidateTest()
        {
            bool iRes = false;
            try
            {
                // With no captures at all, the whole case is marked eTbd and no child results are
                // added.
                if (this.qIvalidationhelpers.Count > 0)
                {
                    // Each capture is checked against both enums independently; a helper carries
                    // one enum, so at most one validator runs per entry.
                    for (int k = 0; k < qIvalidationhelpers.Count; k++)
                    {
                        if (qIvalidationhelpers[k].CompSubtestEnum == ComplianceSubtestEnum.Test_ptx_pow_ovp_epp2)
                        {
                            // Find returns null when no TestList entry carries this enum. The
                            // validator then throws at its first AddTest, and the catch below ends
                            // the loop, so later captures go ungraded.
                            QITestResult Test1 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_ptx_pow_ovp_epp2);
                            ValidateSubtestEPP2(Test1, qIvalidationhelpers[k]);
                        }
                        if (qIvalidationhelpers[k].CompSubtestEnum == ComplianceSubtestEnum.Test_ptx_pow_ovp_epp3)
                        {
                            QITestResult Test2 = testCase.TestResultObject.TestList.Find(x => x.m_SubtestEnum == ComplianceSubtestEnum.Test_ptx_pow_ovp_epp3);
                            ValidateSubtestEPP3(Test2, qIvalidationhelpers[k]);
                        }
                    }
                }
                else
                {
                    testCase.TestResultObject.UpdateTestResult(TestResult.eTbd);
                    this.testCase.TestResultObject.UpdateTestDesc("Could not capture complete messages, verify setup and re-run");
                }
            }
            catch (Exception exp)
            {
                // Exceptions are only logged as information and swallowed; child results added
                // before the failure stay in place.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.LogAsInformation, "TD_5_4_11_Overvoltage_protection-> ValidateTest()" + exp);
            }
            return iRes;
        }

        /// <summary>
        /// Grades the epp2 capture. Results are added in the order 1, 3, 2, 4, 5, 6, 7. Results 4
        /// and 6 are added only when their load message exists, and only result 1 is added when the
        /// power transfer phase is missing.
        /// </summary>
        public bool ValidateSubtestEPP2(QITestResult testobj, QIvalidationhelper QiPktData)
        {

            bool iRes = false;
            // All seven results are built up front; only those passed to AddTest appear in the
            // report.
            QITestResult Subtest1 = new QITestResult("TD_5_4_11  : Verify Power Transfer Phase", (uint)1);
            QITestResult Subtest2 = new QITestResult("TD_5_4_11  : Verify control error packets ", (uint)2);
            QITestResult Subtest3 = new QITestResult("TD_5_4_11  : Verify Default load", (uint)3);
            QITestResult Subtest4 = new QITestResult("TD_5_4_11  : Measured Rectfied Voltage Before the load ", (uint)4);
            QITestResult Subtest5 = new QITestResult("TD_5_4_11  : set TPR to  2.4KOhms Load", (uint)5);
            QITestResult Subtest6 = new QITestResult("TD_5_4_11  : Measured Rectfied Voltage After the load", (uint)6);
            QITestResult Subtest7 = new QITestResult("TD_5_4_11  : Measured timing between the Loads", (uint)7);

            // Looks for the ePTx_ENA phase in the captured phase-control data, passing 0 and 20;
            // everything after depends on this being non-null.
            var QiPhase = this.m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.ePTx_ENA, 0, 20);

            if (QiPhase != null)
            {
                Subtest1.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(Subtest1);

                // The load value sought below is 100 divided by PotentialPowerValue, with a floor
                // of 11. For example, 5 gives 100 / 5 = 20, so 20 is used; 20 gives 100 / 20 = 5,
                // which is below 11, so 11 is used.
                double VRect = Qi_Helper.PotentialPowerValue;
                if (100 / Qi_Helper.PotentialPowerValue < 11)
                {
                    VRect = 11;
                }
                else
                    VRect = 100 / Qi_Helper.PotentialPowerValue;


                // The 42 load message marks the start of the control error window, and the
                // computed-value load message just below marks its end.
                var loadMsg = this.m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42.0, EloadMode.eSet, -1);
                var Loadmsg1 = this.m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, VRect, EloadMode.eSet, -1);
                // Subtest3 passes as soon as the message is found; the averages read inside the
                // block do not affect it.
                if (Loadmsg1 != null)
                {

                    double Fvalue1 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eFpingRectTime, Loadmsg1.dStartTime + 1);
                    double VrectMeas1 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, Loadmsg1.dStartTime + 1);
                    Subtest3.UpdateTestResult(TestResult.PASS);
                }
                else
                {

                    Subtest3.UpdateTestResult(TestResult.eTbd);
                    // Reports the computed value in ohms so the operator sees which load was
                    // expected.
                    Subtest3.UpdateTestDesc("TPR_MP1A could not switched its load to " + VRect + " ohms.verify setup and re-run.");
                }
                // Subtest3 is added ahead of Subtest2 so the load check appears before the control
                // error check.
                testobj.AddTest(Subtest3);

                if (loadMsg != null && Loadmsg1 != null)
                    this.m_ObjComm.objhelper.ValidateControlErrormsg(Subtest2, (this.m_ObjComm.objhelper.GetControlErrorMsgsFromphase(QiPhase, loadMsg.iMsgInd, Loadmsg1.iMsgInd)), (double)5.8, 0, 5);
                else
                    Subtest2.UpdateTestResult(TestResult.eTbd);
                // Subtest2 grades the control error packets inside the phase between the two load
                // message indices, using 5.8, 0 and 5, and is eTbd if either message is missing.
                testobj.AddTest(Subtest2);

                // Reused for both voltage readings and reset to 0 before the second one.
                double cerrrecd = 0;
                if (Loadmsg1 != null)
                {
                    // The voltage is read only if a control error message with value 0 is found
                    // using Loadmsg1's index.
                    var data2 = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, Loadmsg1.iMsgInd);
                    if (data2 != null)
                    {
                        // Averages Vrect starting five units after the load's start time, in the
                        // same units as the 1e-3 switching limit below, with 0.1 as the extra
                        // argument.
                        cerrrecd = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, Loadmsg1.dStartTime + 5, 0.1);
                        // The limit is exclusive: 20.5 gives eTbd, while exactly 20 or 19.8
                        // passes.
                        if (cerrrecd > 20)
                        {
                            Subtest4.UpdateTestDesc("BSUT failed to regulate voltage " + ModuleHelper.FormatVolt(cerrrecd, Units.VoltageUnits));
                            Subtest4.UpdateTestResult(TestResult.eTbd);
                        }
                        else
                        {
                            Subtest4.UpdateTestResult(TestResult.PASS);
                            Subtest4.UpdateTestDesc("Measured voltage is : " + ModuleHelper.FormatVolt(cerrrecd, Units.VoltageUnits));
                        }
                    }
                    else
                    {
                        // A missing zero control error is graded eImplementationUnderTest rather
                        // than eTbd.
                        Subtest4.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's");
                        Subtest4.UpdateTestResult(TestResult.eImplementationUnderTest);
                    }
                    // Subtest4 is added only inside this block, so it is absent when Loadmsg1 was
                    // not found.
                    testobj.AddTest(Subtest4);
                }

                //FPing2
                var loadMsg2 = this.m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 2400.0, EloadMode.eSet, VRect);
                // loadMsg2 is the 2400 load message, sought with the computed value as its last
                // argument, the same value Loadmsg1 was found with.
                if (loadMsg2 != null)
                {

                    double Fvalue = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eFpingRectTime, loadMsg2.dStartTime + 1);
                    double VrectMeas = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, loadMsg2.dStartTime + 1);
                    Subtest5.UpdateTestResult(TestResult.PASS);
                }
                else
                {
                    Subtest5.UpdateTestResult(TestResult.eTbd);
                    Subtest5.UpdateTestDesc("TPR_MP1A could not switched its load to 2.4Kohms.verify setup and re-run.");
                }
                testobj.AddTest(Subtest5);


                // Reset so a value from the first reading cannot leak into Subtest6.
                cerrrecd = 0;
                if (loadMsg2 != null)
                {

                    var data2 = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, loadMsg2.iMsgInd);
                    if (data2 != null)
                    {

                        cerrrecd = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, loadMsg2.dStartTime + 5, 0.1);
                        // After the 2400 load, the voltage limit is 16, tighter than the 20 used
                        // before it; a reading of 17 gives eTbd.
                        if (cerrrecd > 16)
                        {
                            Subtest6.UpdateTestDesc("BSUT failed to regulate voltage");
                            Subtest6.UpdateTestResult(TestResult.eTbd);
                        }
                        else
                        {
                            Subtest6.UpdateTestDesc("Measured voltage is : " + ModuleHelper.FormatVolt(cerrrecd, Units.VoltageUnits));
                            Subtest6.UpdateTestResult(TestResult.PASS);
                        }

                    }
                    else
                    {
                        Subtest6.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's");
                        Subtest6.UpdateTestResult(TestResult.eImplementationUnderTest);
                    }
                    // Like Subtest4, Subtest6 is added only when its load message was found.
                    testobj.AddTest(Subtest6);
                }

                if (loadMsg2 != null && Loadmsg1 != null)
                {
                    // The gap between the two load start times is tested against 1e-3, which the
                    // message equates to 1 ms. A gap of 0.0004 passes, while 0.002 gives eTbd with
                    // the measured time.
                    double vDiffStart = loadMsg2.dStartTime - Loadmsg1.dStartTime;
                    if (vDiffStart <= 1e-3)
                    {
                        Subtest7.UpdateTestResult(TestResult.PASS);
                        Subtest7.UpdateTestDesc("Took " + ModuleHelper.FormatTime(vDiffStart, Units.TimeUnits) + " ms  ,to switch between Loads");
                    }
                    else
                    {
                        Subtest7.UpdateTestDesc("Switching the loads took more than 1ms , It took " + ModuleHelper.FormatTime(vDiffStart, Units.TimeUnits));
                        Subtest7.UpdateTestResult(TestResult.eTbd);
                    }
                }
                else
                {
                    // Either load message missing makes the timing check eTbd.
                    Subtest7.UpdateTestDesc("Applied  Load is not proper");
                    Subtest7.UpdateTestResult(TestResult.eTbd);
                }
                testobj.AddTest(Subtest7);
            }
            else
            {
                // Without the power transfer phase, only Subtest1 is reported, as eTbd with a
                // setup hint.
                Subtest1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase , Verify the setup and re-run again");
                Subtest1.UpdateTestResult(TestResult.eTbd);
                testobj.AddTest(Subtest1);
            }
            // Always false; the grading lives in testobj.
            return iRes;
        }
        /// <summary>
        /// Checks the second subtest with a fixed load of 20 then 2.4 kOhm. Subtest2 is evaluated
        /// here and added to testobj after Subtest3.
        /// </summary>
        public bool ValidateSubtestEPP3(QITestResult testobj, QIvalidationhelper QiPktData)
        {

            bool iRes = false;

            QITestResult Subtest1 = new QITestResult("TD_5_4_11  : Verify Power Transfer Phase", (uint)1);
            QITestResult Subtest2 = new QITestResult("TD_5_4_11  : Verify control error packets ", (uint)2);
            QITestResult Subtest3 = new QITestResult("TD_5_4_11  : set TPR to  20 Ohms Load", (uint)3);
            QITestResult Subtest4 = new QITestResult("TD_5_4_11  : Measured Rectfied Voltage Before the load", (uint)4);
            QITestResult Subtest5 = new QITestResult("TD_5_4_11  : set TPR to  2.4KOhms Load", (uint)5);
            QITestResult Subtest6 = new QITestResult("TD_5_4_11  : Measured Rectfied Voltage After the load", (uint)6);
            QITestResult Subtest7 = new QITestResult("TD_5_4_11  : Measured timing between the Loads", (uint)7);
            // Same phase search as ValidateSubtestEPP2, with the same arguments.
            var QiPhase = this.m_ObjComm.objhelper.GetExpectedQIphase(QiPktData.QIPhaseControl, Phase_Type.ePTx_ENA, 0, 20);

            if (QiPhase != null)
            {
                Subtest1.UpdateTestResult(TestResult.PASS);
                testobj.AddTest(Subtest1);
                var loadMsg = this.m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 42.0, EloadMode.eSet, -1);
                // Unlike ValidateSubtestEPP2, the first load is a fixed 20 rather than a value
                // computed from PotentialPowerValue.
                var Loadmsg1 = this.m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 20.0, EloadMode.eSet, -1);
                if (Loadmsg1 != null)
                {
                    // Only this frequency average passes an extra 0.5; the other averages here use
                    // the two-argument form.
                    double Fvalue1 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eFpingRectTime, Loadmsg1.dStartTime + 1, 0.5);
                    double Vrect1 = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, Loadmsg1.dStartTime + 1);

                    Subtest3.UpdateTestResult(TestResult.PASS);

                }
                else
                {
                    Subtest3.UpdateTestResult(TestResult.eTbd);
                    Subtest3.UpdateTestDesc("TPR_MP1A could not switched its load to 20ohms.verify setup and re-run.");
                }
                // Subtest3 is added before Subtest2, the same order as in ValidateSubtestEPP2.
                testobj.AddTest(Subtest3);

                // The control error window again runs from the 42 load message to the first load
                // message, with the same 5.8, 0 and 5 limits.
                if (loadMsg != null && Loadmsg1 != null)
                {
                    this.m_ObjComm.objhelper.ValidateControlErrormsg(Subtest2, (this.m_ObjComm.objhelper.GetControlErrorMsgsFromphase(QiPhase, loadMsg.iMsgInd, Loadmsg1.iMsgInd)), (double)5.8, 0, 5);
                }
                else
                {
                    Subtest2.UpdateTestResult(TestResult.eTbd);
                }
                testobj.AddTest(Subtest2);
                double cerrrecd = 0;
                if (Loadmsg1 != null)
                {
                    var data2 = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, Loadmsg1.iMsgInd);
                    if (data2 != null)
                    {
                        // Read five units after the 20 load starts and held to the same exclusive
                        // 20 limit as in ValidateSubtestEPP2.
                        cerrrecd = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, Loadmsg1.dStartTime + 5, 0.1);
                        if (cerrrecd > 20)
                        {
                            Subtest4.UpdateTestDesc("BSUT failed to regulate voltage");
                            Subtest4.UpdateTestResult(TestResult.eTbd);
                        }
                        else
                        {
                            Subtest4.UpdateTestResult(TestResult.PASS);
                            Subtest4.UpdateTestDesc("Measured voltage is : " + ModuleHelper.FormatVolt(cerrrecd, Units.VoltageUnits));
                        }
                    }
                    else
                    {
                        // A missing zero control error is graded eImplementationUnderTest, as in
                        // ValidateSubtestEPP2.
                        Subtest4.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's");
                        Subtest4.UpdateTestResult(TestResult.eImplementationUnderTest);

                    }
                    testobj.AddTest(Subtest4);
                }

                //FPing2
                var loadMsg2 = this.m_ObjComm.objhelper.GetloadMessage(QiPktData.FWassersionMsgs, 2400.0, EloadMode.eSet, 20.0);
                // The 2400 load message is sought with 20.0 as its last argument, matching the
                // load Loadmsg1 was found with.
                if (loadMsg2 != null)
                {

                    double Fvalue = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eFpingRectTime, loadMsg2.dStartTime + 1);
                    double VrectMeas = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, loadMsg2.dStartTime + 1);
                    Subtest5.UpdateTestResult(TestResult.PASS);
                  
                }
                else
                {
                    Subtest5.UpdateTestResult(TestResult.eTbd);
                    Subtest5.UpdateTestDesc("TPR_MP1A could not switched its load to 2.4Kohms.verify setup and re-run.");
                }
                testobj.AddTest(Subtest5);


                cerrrecd = 0;
                if (loadMsg2 != null)
                {

                    var data2 = m_ObjComm.objhelper.GetControlErrormsgwithvalue0(QiPktData.allmgs, loadMsg2.iMsgInd);
                    if (data2 != null)
                    {
                        // Same five-unit offset and 0.1 argument as the first reading; the limit
                        // here is 16.
                        cerrrecd = FWAppObj.FWHost.RTDataManager.GetAverageValue((int)RTParamUserOrientedType.eVrectTime, loadMsg2.dStartTime + 5, 0.1);
                        if (cerrrecd > 16)
                        {
                            Subtest6.UpdateTestDesc("BSUT failed to regulate voltage");
                            Subtest6.UpdateTestResult(TestResult.eTbd);
                        }
                        else
                        {
                            Subtest6.UpdateTestDesc("Measured voltage is : " + ModuleHelper.FormatVolt(cerrrecd, Units.VoltageUnits));
                            Subtest6.UpdateTestResult(TestResult.PASS);
                        }

                    }
                    else
                    {
                        Subtest6.UpdateTestDesc("DUT could not regulate voltage and control error value were not 0's");
                        Subtest6.UpdateTestResult(TestResult.eImplementationUnderTest);
                    }
                    testobj.AddTest(Subtest6);
                }

                // Timing uses the same 1e-3 limit, but a pass here records no description, unlike
                // ValidateSubtestEPP2.
                if (loadMsg2 != null && Loadmsg1 != null)
                {
                    double vDiffStart = loadMsg2.dStartTime - Loadmsg1.dStartTime;
                    if (vDiffStart <= 1e-3)
                        Subtest7.UpdateTestResult(TestResult.PASS);
                    else
                    {
                        Subtest7.UpdateTestDesc("Switching the loads took more than 1ms , It took " + ModuleHelper.FormatTime(vDiffStart, Units.TimeUnits));
                        Subtest7.UpdateTestResult(TestResult.eTbd);
                    }

                }
                else
                {
                    // Either load message missing makes the timing check eTbd, as in
                    // ValidateSubtestEPP2.
                    Subtest7.UpdateTestDesc("Applied Load is not proper");
                    Subtest7.UpdateTestResult(TestResult.eTbd);

                }


                testobj.AddTest(Subtest7);
            }
            else
            {
                Subtest1.UpdateTestDesc("BSUT could not enter into Power Transfer Phase , Verify the setup and re-run again");
                Subtest1.UpdateTestResult(TestResult.eTbd);
                testobj.AddTest(Subtest1);
            }
            // Always false; the grading lives in testobj.
            return iRes;


        }

        #region EPP2
        /// <summary>
        /// Builds the expected status sequence for the first run. Two analog entries, flagged false
        /// with indices 1 and 3, carry both received and not-received text. Two 820-ohm load
        /// entries between them, both flagged true with index 2, carry received text only.
        /// </summary>
        public StatusMessage AddStatusMsgs_1()
        {
            List<StatusMessageElement> liststatuselement = new List<StatusMessageElement>();
            StatusMessageElement item1 = new StatusMessageElement(MsgType.eAnalog, false, 1);
            item1.strReceivedExpData = "Tester established Communication with BSUT.";
            item1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            liststatuselement.Add(item1);
            StatusMessageElement item2 = new StatusMessageElement(MsgType.eLoad, true, 2);
            item2.EloadinOhms = 820;
            item2.strReceivedExpData = "Tester draws Load of 820 ohms.";
            liststatuselement.Add(item2);
            StatusMessageElement item3 = new StatusMessageElement(MsgType.eLoad, true, 2);
            item3.EloadinOhms = 820;
            item3.strReceivedExpData = "Tester draws Load of 820 ohms.";
            liststatuselement.Add(item3);
            StatusMessageElement item4 = new StatusMessageElement(MsgType.eAnalog, false, 3);
            item4.strReceivedExpData = "Tester established Communication with BSUT after Load.";
            item4.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            liststatuselement.Add(item4);
            // The count passed here, 4, equals the number of elements added above.
            return new StatusMessage(liststatuselement, 4);
        }
        #endregion

        #region EPP3

        /// <summary>
        /// Builds the expected status sequence for the second run: one analog entry, then loads of
        /// 20 and 2400 ohms, which match the loads ValidateSubtestEPP3 searches for.
        /// </summary>
        public StatusMessage AddStatusMsgs_2()
        {
            List<StatusMessageElement> liststatuselement = new List<StatusMessageElement>();
            StatusMessageElement item1 = new StatusMessageElement(MsgType.eAnalog, false, 1);
            item1.strReceivedExpData = "Tester established Communication with BSUT.";
            item1.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";
            liststatuselement.Add(item1);
            StatusMessageElement item2 = new StatusMessageElement(MsgType.eLoad, true, 2);
            item2.EloadinOhms = 20;
            item2.strReceivedExpData = "Tester draws Load of 20 ohms.";
            liststatuselement.Add(item2);
            StatusMessageElement item3 = new StatusMessageElement(MsgType.eLoad, true, 2);
            item3.EloadinOhms = 2400;
            item3.strReceivedExpData = "Tester draws Load of 2400 ohms.";
            liststatuselement.Add(item3);
            // The count passed here, 3, equals the number of elements added above.
            return new StatusMessage(liststatuselement, 3);
        } 
        #endregion
    }
}
