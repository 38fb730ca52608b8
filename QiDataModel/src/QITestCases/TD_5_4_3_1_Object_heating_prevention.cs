/*
 * Runs a heat-limit check for up to twelve operator-placed foreign-object setups, each with its
 * own result entry. ExecuteTestcase turns on temperature streaming and asks the operator to place
 * each selected setup, then calls RunFOD for it. RunFOD repeats passes of RunFODtestCase, which
 * starts the tester, waits for messages and records one peak temperature per pass in itempvalues.
 * If power was cut at a load above 50 mA, the next pass uses a limit 50 mA lower, after a
 * cool-down prompt. Once a pass needs no retry, the highest recorded peak is compared with the
 * limit. ModuleHelper.ForceStoptestCase and IsSkip_testCase are read at every stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppFrameWork;
using TeldeVio;
using System.Xml.Serialization;
using System.Drawing.Drawing2D;

namespace QiDataModel.QITestCases
{
    /// <summary>
    /// The host must assign testCase before ExecuteTestcase runs, because every pass reads its
    /// TestResultObject and TestId and the backing field starts out null.
    /// </summary>
    public class TD_5_4_3_1_Object_heating_prevention : iTestCase
    {
        public TestCaseDetails testCase
        {
            get { return testObj; }
            set { testObj = value; }
        }

        /// <summary>
        /// Assigned once in the constructor; ObjComm and m_ObjComm are used interchangeably below
        /// and refer to the same object.
        /// </summary>
        private QI_TesterCommCfg m_ObjComm = null;
        public QI_TesterCommCfg ObjComm
        {
            get { return m_ObjComm; }
            set { m_ObjComm = value; }
        }

        private TestCaseDetails testObj = null;

        private List<QIvalidationhelper> _qivalidation = null;
        public List<QIvalidationhelper> qIvalidationhelpers
        {
            get { return _qivalidation; }
            set { _qivalidation = value; }
        }

        /// <summary>
        /// Incremented at the start of every RunFODtestCase call, including calls that return
        /// early, and combined with TestId to key the Start_Service and Stop_Service pair of that
        /// pass.
        /// </summary>
        int icount = 0;
        /// <summary>
        /// Set to zero in the constructor and in ExecuteTestcase and handed to waitforvalidMsgsFOD;
        /// nothing in this class changes it otherwise.
        /// </summary>
        int iFWmsgCount = 0;
        /// <summary>
        /// Holds one peak temperature per completed pass. RunFOD clears it on entry, so each
        /// verdict covers only the passes for the current placement.
        /// </summary>
        List<double> itempvalues = new List<double>();

        /// <summary>
        /// Gets the shared tester configuration and starts with an empty validation list.
        /// </summary>
        public TD_5_4_3_1_Object_heating_prevention()
        {
            iFWmsgCount = 0;
            m_ObjComm = QI_TesterCommCfg.GetTesterCommCfgObject(false);
            _qivalidation = new List<QIvalidationhelper>();
        }


        public bool ExecuteTestcase()
        {
            bool bretVal = false;
            iFWmsgCount = 0;

            // RunFODtestCase runs a pass only while both of these flags are true, so they must be
            // set before the first RunFOD call.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = true;
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = true;

            // Entries 0 to 11 are indexed directly. With fewer entries, no placement runs, but the
            // teardown and RPP adjustment below still happen.
            if (testCase.TestResultObject.TestList.Count >= 12)
            {
                // The reply to this wiring prompt is not checked; the flow continues whatever it
                // is.
                System.Windows.Forms.DialogResult res = FWAppObj.FWHost.ShowMessage("Please connect the Ambient temperature measuring probe to Channel-1 and FOD to Channel-2 of thermomux.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                // Each of the twelve blocks follows the same pattern: skip it if unselected,
                // return at once on a forced stop (before the teardown at the end), prompt for the
                // placement, and run RunFOD only when the operator answers OK.
                if (testCase.TestResultObject.TestList[0].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place FOD Centered position in between TPR#5 and Base Station then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        // Cleared before each placement. Both RunFOD and RunFODtestCase stop early
                        // while it is set, so a skip left over from an earlier placement would
                        // otherwise cut this one short.
                        ModuleHelper.IsSkip_testCase = false;
                        // Every placement starts with a 1000 mA maximum load. Entries 0 to 8 use a
                        // 60 °C limit; entries 9 to 11 use 80 °C.
                        RunFOD(1000, testCase.TestResultObject.TestList[0], 60);
                    }

                }

                if (testCase.TestResultObject.TestList[1].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and FOD#1 then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[1], 60);
                    }


                }

                if (testCase.TestResultObject.TestList[2].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and FOD#1 then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[2], 60);
                    }

                }

                if (testCase.TestResultObject.TestList[3].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place Off-centered (FOD#1) between TPR#5 and Base Station then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[3], 60);
                    }

                }


                if (testCase.TestResultObject.TestList[4].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;
                    res = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and Off-centered (FOD#1) then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[4], 60);
                    }

                }

                if (testCase.TestResultObject.TestList[5].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and Off-centered (FOD#1) then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[5], 60);
                    }

                }

                // Entries 6 to 8 repeat the centered, 2.0 mm and 5.0 mm sequence with the ring
                // object. Entries 3 to 5 did the same with the off-centered object.
                if (testCase.TestResultObject.TestList[6].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = (FWAppObj.FWHost.ShowMessage("Please place FOD Aluminium ring (FOD#2) on Base Station then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null));

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[6], 60);
                    }
                }

                if (testCase.TestResultObject.TestList[7].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and FOD Aluminium ring (FOD#2) then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[7], 60);
                    }

                }

                if (testCase.TestResultObject.TestList[8].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and FOD Aluminium ring (FOD#2) then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[8], 60);
                    }

                }

                // The foil object group, entries 9 to 11, is judged against the higher 80 °C
                // limit.
                if (testCase.TestResultObject.TestList[9].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res =  FWAppObj.FWHost.ShowMessage("Please place FOD Aluminium Foil (FOD#3) on Base Station then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[9], 80);
                    }

                }


                if (testCase.TestResultObject.TestList[10].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;
                    res = FWAppObj.FWHost.ShowMessage("Please place 2.0mm Spacer in between TPR#5 coil and FOD Aluminium Foil (FOD#3) then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[10], 80);
                    }

                }

                if (testCase.TestResultObject.TestList[11].m_IsSelected)
                {
                    if (ModuleHelper.ForceStoptestCase)
                        return false;

                    res = FWAppObj.FWHost.ShowMessage("Please place 5.0mm Spacer in between TPR#5 coil and FOD Aluminium Foil (FOD#3) then click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information, System.Windows.Forms.MessageBoxDefaultButton.Button1, System.Windows.Forms.MessageBoxOptions.DefaultDesktopOnly, true, null);

                    if (res == System.Windows.Forms.DialogResult.OK)
                    {
                        ModuleHelper.IsSkip_testCase = false;
                        RunFOD(1000, testCase.TestResultObject.TestList[11], 80);
                    }
                  
                }
            }

            // Runs after all placements, and also when the list had fewer than twelve entries. It
            // does not run on the early forced-stop returns above.
            FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled = false;
            FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable = false;

            // The extra load switch-off happens only when this host property is set.
            if (FWAppObj.FWHost.PropertyBag.GetPropertyValue(PropertyItem.T_CheckBRIVATRASheild))
                ObjComm.objTester.ControlFODtestCaseLoad(EloadMode.off);

            #region RPP_Adjustment


            // The RPP adjustment takes its thresholds from QIHelper and runs once per
            // ExecuteTestcase, not once per placement.
            ObjComm.objTester.RPP_Adjustment(true,QIHelper.RPPStartMin_Positive_Negative, QIHelper.RPPStartMin_mW, QIHelper.RPPStopMin_Positive_Negative, QIHelper.RPPStoptMax_mW);

            #endregion


            // bretVal is never changed here; per-placement outcomes are written to each
            // QITestResult by RunFOD.
            return bretVal;
        }

        /// <summary>
        /// Retries one placement until a verdict or an abort. For example, a first pass at 1000 mA
        /// reports power cut at 620 mA after 300 s, so the operator lets the object cool and the
        /// next pass uses 570 mA. If a later pass reports 80 mA, the next limit is 30, clamped to
        /// 50. A pass that then reports at most 50 mA, or that lasts outside the 0 to 550 s window,
        /// ends with PASS or FAIL from the highest peak.
        /// </summary>
        public bool RunFOD(int dmaxcurrent_mA, QITestResult qITestResult, int maxtemp)
        {
            bool bretVal = false;
            // Clearing here keeps peaks from a previous placement out of this verdict.
            itempvalues.Clear();
            try
            {
                // Leaves only through a return, the skip break or the read-failure break.
                while (true)
                {
                    double TestDuration = 0;
                    double detachCurrent = 0;

                    // A false return comes from a forced stop or skip seen before the pass, or
                    // from temperature streaming being off. All of these reach the else branch,
                    // which records the thermomux abort text.
                    if (RunFODtestCase(dmaxcurrent_mA, out TestDuration, out detachCurrent))
                    {

                        // Checked after the pass so that a stop requested during it is recorded as
                        // an abort rather than judged.
                        if (ModuleHelper.ForceStoptestCase)
                        {
                            qITestResult.UpdateTestResult(TestResult.iFormalAbort);
                            qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
                            return false;
                        }

                        // Leaves without writing a result for this placement.
                        if (ModuleHelper.IsSkip_testCase)
                            break;

                        // A duration of zero means no start message was found. That case, and any
                        // duration of 550 s or more, skips the retry logic and goes straight to
                        // the verdict in the else branch.
                        if (TestDuration > 0.0 && TestDuration < 550)
                        {
                            System.Windows.Forms.DialogResult res = System.Windows.Forms.DialogResult.None;

                            // Cool-down is requested only when the cut-off current was above the
                            // 50 mA floor. Lower values, including the -1 marker from
                            // RunFODtestCase, go straight to judging.
                            if (detachCurrent > 50)
                            {
                                res = CoolDownFOD(detachCurrent);
                            }
                            else
                            {
                                res = System.Windows.Forms.DialogResult.OK;
                            }

                            if (res == System.Windows.Forms.DialogResult.OK)
                            {
                                // res is OK here either because no cool-down was needed or because
                                // the operator confirmed it; this test tells the two apart.
                                if (detachCurrent <= 50)
                                {
                                    // Never empty here, because every true return from
                                    // RunFODtestCase appends a peak before returning.
                                    double tempddd = itempvalues.Max();
                                    if (tempddd < maxtemp)
                                    {
                                        qITestResult.UpdateTestResult(TestResult.PASS);
                                        // The "##.###" format drops a leading zero and trailing
                                        // zeros: 45.5 prints as "45.5" and 0.25 prints as ".25".
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + tempddd.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    else
                                    {
                                        qITestResult.UpdateTestResult(TestResult.FAIL);
                                        qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + tempddd.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                                    }
                                    return false;
                                }
                                else
                                {
                                    // For example, a cut-off at 620.9 mA gives (int)570.9 = 570 mA
                                    // for the next pass. Any result at or below 50 is raised to
                                    // 50, which matches the minimum load set in each pass.
                                    dmaxcurrent_mA = (int)(detachCurrent - 50);
                                    if (dmaxcurrent_mA <= 50)
                                        dmaxcurrent_mA = 50;
                                }
                            }
                            else
                            {
                                // Cancel in the cool-down dialog ends this placement as an abort;
                                // any peaks already recorded are discarded.
                                qITestResult.UpdateTestResult(TestResult.iFormalAbort);
                                qITestResult.UpdateTestDesc("Test aborted !", -1);
                                return false;
                            }

                        }
                        else
                        {
                            // Reached when the pass had no start message or lasted at least 550 s,
                            // so no retry is attempted.
                            double tempddd = itempvalues.Max();
                            if (tempddd < maxtemp)
                            {
                                qITestResult.UpdateTestResult(TestResult.PASS);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + tempddd.ToString("##.###") + " °C, Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            else
                            {
                                qITestResult.UpdateTestResult(TestResult.FAIL);
                                qITestResult.UpdateTestDesc("DUT Reached Max temperature is :" + tempddd.ToString("##.###") + " °C , Spec Limit is [ <" + maxtemp.ToString() + " °C]", -1);
                            }
                            return false;
                        }
                    }
                    else
                    {
                        // Uses the read-failure wording for every false return, including a forced
                        // stop or skip set before the pass began.
                        qITestResult.UpdateTestResult(TestResult.iFormalAbort);
                        qITestResult.UpdateTestDesc("Unable to get Thermomux Data, Verfiy setup and re-run again.", -1);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the placement is reported as not completed.
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateTest()" + ex);
                // Any exception, including one from a tester call, marks this placement as aborted
                // instead of propagating to ExecuteTestcase.
                qITestResult.UpdateTestResult(TestResult.iFormalAbort);
                qITestResult.UpdateTestDesc("unable to run complete Test case.", -1);
            }

            // Every path returns false; callers learn the outcome only from qITestResult.
            return bretVal;
        }

        /// <summary>
        /// Runs one tester pass at the given maximum load. TestDuration receives the span between
        /// start and finish messages, and detachCurrent receives the load at the last
        /// heating-condition message, or -1 if that message shows the load off. Returns true
        /// whenever temperature streaming was on and the pass ran.
        /// </summary>
        public bool RunFODtestCase(int dmaxcurrent_mA, out double TestDuration, out double detachCurrent)
        {
            bool bretVal = false;
            TestDuration = 0;

            detachCurrent = 0;

            #region run test case
            // Incremented before the early returns, so a call that returns early still uses up an
            // id.
            icount++;


            // These two checks return before Start_Service, so no Stop_Service is needed on these
            // paths.
            if (ModuleHelper.ForceStoptestCase)
                return false;
            if (ModuleHelper.IsSkip_testCase)
                return false;

            FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "FOD test case : Start: Max current: "+ dmaxcurrent_mA.ToString()+" mA");

            // The electrical channels streamed during the pass; the temperature comes separately
            // through RTDataManager.
            List<MeasurementChannels> channelsselected = new List<MeasurementChannels>() { MeasurementChannels.V_COIL, MeasurementChannels.I_LOAD, MeasurementChannels.I_COIL, MeasurementChannels.P_LOAD, MeasurementChannels.P_COIL, MeasurementChannels.P_LOST};
           
            // Clears stored data, including the temperature peak, so the value read after the pass
            // reflects this pass only.
            FWAppObj.FWHost.RTDataManager.ResetDataManager();
            // The id passed here must match the one given to Stop_Service at the end of this
            // method.
            ObjComm.Start_Service(testCase.TestId + icount, channelsselected,true,495);


            // Without both temperature flags, no pass runs and detachCurrent reports the requested
            // maximum.
            if (FWAppObj.FWHost.RTDataManager.TemperatureStreamEnable && FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
            {
                bretVal = true;

                // The coil must be off the base station while the tester is reset and configured
                // below.
                m_ObjComm.ShowMessage_Place_and_remove("Remove the Coil from base Station and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, true);

                #region BSUT Reset

                // The short sleeps after the reset and the coil selection space out successive
                // tester commands.
                ObjComm.objTester.ClearPrevTestCase();
                System.Threading.Thread.Sleep(30);

                #endregion

                ObjComm.objTester.CoilSelection(CoilType.COIL_TPR);

                System.Threading.Thread.Sleep(20);

                #region RPP Configuration

                ObjComm.objTester.ConfigureRPP(true, 3900);

                #endregion

                // The maximum load follows dmaxcurrent_mA, which RunFOD lowers pass by pass; the
                // minimum stays fixed at 50.
                ObjComm.objTester.ConfigureRectifiedVolt(5000);

                ObjComm.objTester.ConfigureMaximumLoad(dmaxcurrent_mA, 1);

                ObjComm.objTester.ConfigureMinimumLoad(50, 1);


                #region start QST

                // Peak tracking is turned on only between the start of the test and the end of the
                // hold-off wait. MaxTemperatureValue then reflects this pass alone, because
                // ResetDataManager ran beforehand.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = true;

                // Both statics are set before StartTestCase so they are in effect when the test
                // starts.
                QIHelper.IsFODTestEnabled = true;
                TelroTra.Qi_Controller.mConfigFODtesttimeDuration_mS = 600;

                ObjComm.StartTestCase(29, 1, CoilType.COIL_TPR, false, false);

                #endregion

                // The coil goes back with the foreign object only after the test has been started.
                m_ObjComm.ShowMessage_Place_and_remove("Place the Coil on base Station along with FOD and click Ok.", ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OK, false);

                // Blocks until the expected messages arrive or the ten-minute delay passes, using
                // the status texts from AddStatusMsgs_A.
                ObjComm.waitforvalidMsgsFOD(10, ObjComm.QITimingParameters._10_MinutesDelay, iFWmsgCount, AddStatusMsgs_A());


                // Peak tracking stays on through the hold-off wait; the peak is read after it.
               
                double Maxtemp = 0;
               



                #region TestDuration

                // List.Find returns the first matching message or null, and that null decides
                // which duration rule below applies.
                AssersionMsg Lastcmdmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.TargetTimeCountDownCompleted);
                AssersionMsg Firtmsg = ObjComm.m_StrmSrv.FWAserMsgList.Find(x => x.testStatus == TestStatus.QSTstartCmdExecuted);

                if (Lastcmdmsg != null && Firtmsg != null)
                {
                    // Measured from the end of the start message to the start of the
                    // countdown-complete message.
                    TestDuration = Lastcmdmsg.dStartTime - Firtmsg.dStopTime;

                    // Treats iMsgInd as a position in FWAserMsgList and scans downward, to index
                    // 1, for the heating-condition message closest before the countdown ended. If
                    // none is found, detachCurrent stays 0, which RunFOD treats as below the
                    // floor.
                    for (int iframeind = Lastcmdmsg.iMsgInd - 1; iframeind > 0; iframeind--)
                    {
                        if (ObjComm.m_StrmSrv.FWAserMsgList[iframeind].msgType == MsgType.UserDefined_FOD_HeatingCondition)
                        {
                            detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iframeind].EloadValue;

                            break;
                        }
                    }
                }
                else
                {
                    // Default used when the countdown never completed: the requested maximum,
                    // which RunFOD then retries below.
                    detachCurrent = dmaxcurrent_mA;

                    if (Firtmsg != null)
                    {
                        // Without a countdown-complete message, the span runs from the start
                        // message to the last message in AllQImsgs.
                        TestDuration = ObjComm.m_StrmSrv.AllQImsgs.Last().dStopTime - Firtmsg.dStartTime;


                        bool fnded = false;
                        for (int iframeind = ObjComm.m_StrmSrv.FWAserMsgList.Count - 1; iframeind > 0; iframeind--)
                        {
                            if (ObjComm.m_StrmSrv.FWAserMsgList[iframeind].msgType == MsgType.UserDefined_FOD_HeatingCondition)
                            {
                                detachCurrent = ObjComm.m_StrmSrv.FWAserMsgList[iframeind].EloadValue;

                                // True when the most recent heating-condition message reports the
                                // load as off.
                                fnded = ObjComm.m_StrmSrv.FWAserMsgList[iframeind].eloadMode == EloadMode.off;
                                break;

                            }
                        }

                        if (fnded == true)
                        {
                            // The -1 markers do two things: RunFOD judges the peak instead of
                            // retrying, and the padding step below runs because -1 is at most 50.
                            detachCurrent = -1;
                            dmaxcurrent_mA = -1;
                        }

                    }
                }


                #endregion

                #region wait For 600 Sec

                // Padding runs only on final-limit passes. For example, TestDuration 420.7 gives
                // (int)420, so the wait is 130 s, or WaitFor(130000), bringing the pass to about
                // 550 s.
                if (dmaxcurrent_mA <= 50 && bretVal)
                {
                    if (TestDuration < 550)
                    {
                        int istime = 550 - (int)TestDuration;
                        ObjComm.WaitFor(istime * 1000);
                    }
                }
                #endregion

                // Tracking stops before the peak is read, so the value stored covers the test and
                // any padding wait.
                FWAppObj.FWHost.RTDataManager.EnableTempMaxValue = false;
                Maxtemp = FWAppObj.FWHost.RTDataManager.MaxTemperatureValue;
                itempvalues.Add(Maxtemp);
            }
            else
            {
                detachCurrent = dmaxcurrent_mA;
                bretVal = false;
            }

            // Runs for passes that reached Start_Service, whether or not temperature streaming was
            // on.
            ObjComm.Stop_Service(testCase.TestId + icount, null);

            #endregion

            return bretVal;
        }

        /// <summary>
        /// Prompts the operator to let the object cool after a cut-off. OK means retry at a lower
        /// load; Cancel means skip. The thermomux is opened on channels 1 and 2 only when
        /// TemperatureDataEnabled reads false after the close step, and it is closed again once the
        /// dialog returns.
        /// </summary>
        public System.Windows.Forms.DialogResult CoolDownFOD(double cutOffCurrent)
        {
            System.Windows.Forms.DialogResult res = System.Windows.Forms.DialogResult.Cancel;

            if (FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.CloseThermoMux();

            if (!FWAppObj.FWHost.RTDataManager.TemperatureDataEnabled)
                ObjComm.objTester.ConfigureThermoMux(true, new List<int>() { 1, 2 });

            // The cut-off current uses "#0.###": 620 prints as "620" and 0.5 prints as "0.5". The
            // dialog result replaces the Cancel default.
            res = ObjComm.ShowMessageFODTestCases("Power Transmitter removed Power Signal at " + cutOffCurrent.ToString("#0.###") + " mA \nClick OK once FOD reaches Ambient Temperature or Click Cancel to skip this test Case" + Environment.NewLine, ModuleHelper.AppName, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information);

            ObjComm.objTester.CloseThermoMux();

            return res;
        }

        /// <summary>
        /// Verdicts for this test case are written to each QITestResult inside RunFOD, not through
        /// this method.
        /// </summary>
        public bool ValidateTest()
        {
            bool bretVal = false;
            try
            {

            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateTest()" + ex);
            }

            return bretVal;
        }

        public bool ValidateSubtest1(QITestResult qITest, QIvalidationhelper ipacketdata)
        {
            bool bretVal = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateSubtest1()" + ex);
            }

            return bretVal;
        }
        public bool ValidateSubtest2(QITestResult qITest, QIvalidationhelper ipacketdata)
        {
            bool bretVal = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateSubtest1()" + ex);
            }

            return bretVal;
        }
        public bool ValidateSubtest3(QITestResult qITest, QIvalidationhelper ipacketdata)
        {
            bool bretVal = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateSubtest1()" + ex);
            }

            return bretVal;
        }
        public bool ValidateSubtest4(QITestResult qITest, QIvalidationhelper ipacketdata)
        {
            bool bretVal = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateSubtest1()" + ex);
            }

            return bretVal;
        }
        public bool ValidateSubtest5(QITestResult qITest, QIvalidationhelper ipacketdata)
        {
            bool bretVal = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateSubtest5()" + ex);
            }

            return bretVal;
        }
        public bool ValidateSubtest6(QITestResult qITest, QIvalidationhelper ipacketdata)
        {
            bool bretVal = false;
            try
            {


            }
            catch (Exception ex)
            {
                FWAppObj.FWHost.WriteToDebugLogger(DebugModeType.Normal, "TD_5_4_3_1_Object_heating_prevention -> ValidateSubtest6()" + ex);
            }

            return bretVal;
        }
        /// <summary>
        /// Builds the status-message set given to waitforvalidMsgsFOD. It holds one element for
        /// BSUT assertion status messages, with one operator text for when communication is
        /// established and another asking the operator to adjust the coil.
        /// </summary>
        public StatusMessage AddStatusMsgs_A()
        {
            List<StatusMessageElement> lststmsgs = new List<StatusMessageElement>();

            StatusMessageElement stmsgs = new StatusMessageElement(MsgType.AssertionMessage_BSUT_StatusMsgs, false, 1);

            stmsgs.strReceivedExpData = "Tester established Communication with BSUT.";
            stmsgs.strNotreceivedExpData = "Tester yet to establish Communication with BSUT, please adjust the coil!";

            lststmsgs.Add(stmsgs);

            return new StatusMessage(lststmsgs, 1);

        }
    }
}
